// Open read-only and download, against the stand-in with the extension package.
public class DownloadTests : IClassFixture<WithPackage>
{
    /// <summary>
    /// The fixture is shared by every test of the class, so uploads persist between tests; each
    /// test uses its own file names (dla, dlb, dlv, dlc/dld) to stay apart.
    /// </summary>
    readonly WithPackage server;

    public DownloadTests(WithPackage server) => this.server = server;

    // A <node> entry of an upload list: writes the local file (rel under Stand's files) and names its dependents.
    internal static string Node(string rel, string text, params string[] deps) =>
        $"<node>{Stand.LocalFile(rel, text)}{string.Concat(deps.Select(d => $"<dep>{d}</dep>"))}</node>";

    // Puts the listed files into /content/dam through the connector's own upload.
    internal static void Upload(CQConnectorInterface cq, string s, string nodes)
    {
        // ClearRenterantData resets the error and missing-file state the connector keeps between
        // calls, so the upload neither inherits an earlier report nor leaves one behind.
        cq.ClearRenterantData();
        // A GUID name per list file keeps repeated uploads in one run from overwriting an earlier
        // list.
        Assert.NotNull(cq.CRXUploadFile(s, "/content/dam", Stand.LocalFile("lists/" + Guid.NewGuid() + ".xml", "<files>" + nodes + "</files>")));
        cq.ClearRenterantData();
    }

    /// <summary>
    /// Paths come back in Windows form; Stand.Unix turns backslashes into slashes so the file can
    /// be opened on the test host.
    /// </summary>
    static string Text(string winPath) => File.ReadAllText(Stand.Unix(winPath));

    static bool ReadOnly(string winPath) => new FileInfo(Stand.Unix(winPath)).IsReadOnly;

    [Fact]
    public void OpenReadOnlyAndDownloadFetchTheServerBytesWithDependents()
    {
        var (cq, s) = server.Connect();
        // dla.fm names dla-ch.fm as its dependent, so fetching the main file must also bring the
        // child down.
        Upload(cq, s, Node("dl/dla.fm", "main a", "dla-ch.fm") + Node("dl/dla-ch.fm", "dep a"));
        const string main = "/content/dam/dla.fm", dep = "/content/dam/dla-ch.fm";

        // Opening read-only writes a view-only copy at the path the view-only lookup gives,
        // fetches the dependent alongside it, and marks both copies read-only.
        string viewOnly = cq.CRXNodeOpenReadOnly(s, main, true);
        Assert.Equal(cq.CQNodeGetLocalFilePathViewOnly(s, main), viewOnly);
        Assert.Equal("main a", Text(viewOnly));
        Assert.Equal("dep a", Text(cq.CQNodeGetLocalFilePathViewOnly(s, dep)));
        Assert.True(ReadOnly(viewOnly) && ReadOnly(cq.CQNodeGetLocalFilePathViewOnly(s, dep)));

        cq.ClearRenterantData();
        // Downloading with dependents writes to the working path instead, which is also what the
        // checked-out and check-in lookups return for the node.
        string working = cq.CRXNodeDownloadDependents(s, main);
        Assert.Equal(cq.CQNodeGetLocalFilePath(s, main), working);
        Assert.Equal(working, cq.CQNodeGetCheckedOutFilePath(s, main));
        Assert.Equal(working, cq.CMSNodeCheckinGetNode(s, main));
        Assert.Equal("main a", Text(working));
        Assert.Equal("dep a", Text(cq.CQNodeGetLocalFilePath(s, dep)));

        cq.ClearRenterantData();
        // With the local dependent deleted, the single download must fetch its bytes from the
        // server again, and a found file leaves the missing list empty.
        File.Delete(Stand.Unix(cq.CQNodeGetLocalFilePath(s, dep)));
        Assert.Equal("dep a", Text(cq.CRXNodeDownload(s, dep)));
        Assert.True(cq.IsMissingFileListEmpty());

        // A CQNode built directly reports one dependent, dla-ch.fm, and still one after forceInit,
        // so initialising again does not add duplicates.
        var node = new CQNode(s, null, main, "admin");
        Assert.Equal(1, node.getFmDependents().size());
        node.forceInit();
        Assert.Equal(1, node.getFmDependents().size());
    }

    [Fact]
    public void MissingPathGivesNullAndMissingDependentIsListed()
    {
        var (cq, s) = server.Connect();
        Upload(cq, s, Node("dl/dlb.fm", "main b", "dlb-gone.fm"));

        // Each of the three fetch calls gives null for an absent path and reports it; the reset
        // between them makes each check see only its own call's alert.
        Assert.Null(cq.CRXNodeOpenReadOnly(s, "/content/dam/dl-none.fm", false));
        Assert.Contains("/content/dam/dl-none.fm", cq.GetMissingFileAlert());
        cq.ClearRenterantData();
        Assert.Null(cq.CRXNodeDownload(s, "/content/dam/dl-none.fm"));
        Assert.Contains("/content/dam/dl-none.fm", cq.GetMissingFileAlert());
        cq.ClearRenterantData();
        Assert.Null(cq.CRXNodeDownloadVersion(s, "/content/dam/dl-none.fm", "latest"));
        Assert.Contains("/content/dam/dl-none.fm", cq.GetMissingFileAlert());

        cq.ClearRenterantData();
        // The main file still downloads although its named dependent dlb-gone.fm was never
        // uploaded; the absent dependent only shows in the alert.
        Assert.Equal("main b", Text(cq.CRXNodeDownloadDependents(s, "/content/dam/dlb.fm")));
        Assert.Contains("/content/dam/dlb-gone.fm", cq.GetMissingFileAlert());
    }

    [Fact]
    public void DownloadVersionGivesThatVersionsBytes()
    {
        var (cq, s) = server.Connect();
        // The upload makes the file versionable; each later upload of new bytes checks in 1.0, 1.1, ...
        foreach (var text in new[] { "first", "second", "third" })
            Upload(cq, s, Node("dl/dlv.fm", text));

        string latest = cq.CRXNodeDownloadVersion(s, "/content/dam/dlv.fm", "latest");
        // The latest version is written beside the working path with a "_latest" suffix and holds
        // the third upload's bytes.
        Assert.Equal(cq.CQNodeGetLocalFilePath(s, "/content/dam/dlv.fm") + "_latest", latest);
        Assert.Equal("third", Text(latest));
        cq.ClearRenterantData();
        // Version 1.0 holds "second": the first upload only made the file versionable, so the
        // second one checked in 1.0.
        Assert.Equal("second", Text(cq.CRXNodeDownloadVersion(s, "/content/dam/dlv.fm", "1.0")));
        cq.ClearRenterantData();
        // A version label the node does not have gives null.
        Assert.Null(cq.CRXNodeDownloadVersion(s, "/content/dam/dlv.fm", "9.9"));
    }

    [Fact]
    public void DownloadAllNodesFetchesEveryMarkedNodeAndReportsSuccess()
    {
        var (cq, s) = server.Connect();
        Upload(cq, s, Node("dl/dlc.fm", "main c", "dlc-ch.fm") + Node("dl/dlc-ch.fm", "dep c") + Node("dl/dld.fm", "main d"));

        cq.CQMarkNodeForOperation(s, "/content/dam/dl-none.fm", true, false);
        // A single marked node that does not exist makes the whole batch report false.
        Assert.False(cq.CQDownloadAllNodes(s));

        cq.ClearRenterantData();
        // dlc.fm, marked with true, true, brings its dependent dlc-ch.fm down read-only; dld.fm,
        // marked false, false, still downloads.
        cq.CQMarkNodeForOperation(s, "/content/dam/dlc.fm", true, true);
        cq.CQMarkNodeForOperation(s, "/content/dam/dld.fm", false, false);
        Assert.True(cq.CQDownloadAllNodes(s));
        Assert.Equal("main c", Text(cq.CQNodeGetLocalFilePath(s, "/content/dam/dlc.fm")));
        Assert.Equal("dep c", Text(cq.CQNodeGetLocalFilePath(s, "/content/dam/dlc-ch.fm")));
        Assert.Equal("main d", Text(cq.CQNodeGetLocalFilePath(s, "/content/dam/dld.fm")));
        Assert.True(ReadOnly(cq.CQNodeGetLocalFilePath(s, "/content/dam/dlc-ch.fm")));
    }
}
