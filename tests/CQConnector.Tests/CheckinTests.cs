/*
 * Checks the connector's check-in path against a server fixture. A file is uploaded with
 * CRXUploadFile, checked out with CRXNodeCheckout, edited locally and checked in with
 * CRXNodeCheckin, which takes an XML list of local paths and a label. CheckinJob holds all the
 * facts, and the two subclasses bind it to the WithPackage or WithoutPackage fixture with a
 * distinct folder name so their data stays apart. Results are read back from the server's JSON:
 * file content, jcr:lockOwner, fmDependents, the version list and the admin's preferences node.
 * Each helper works on the (cq, session) pair from server.Connect and calls ClearRenterantData
 * before the connector call it wraps.
 */
using System.Xml.Linq;
using System.Text.Json;

// Check-in with a version label, the version list and addVersionLabel, with and without the
// server's extension package (with it the label travels as the check-in comment).
public abstract class CheckinJob
{
    readonly Server server;
    readonly string name;
    readonly string folder;

    protected CheckinJob(Server server, string name)
    {
        this.server = server;
        this.name = name;
        // Each subclass gets its own DAM folder, for example "/content/dam/ciw" with the package
        // and "/content/dam/cio" without; Upload creates it with CRXAddFolder before uploading.
        folder = "/content/dam/" + name;
    }

    // Puts a file on the server through the connector's own upload; gives its repository path.
    string Upload((CQConnectorInterface cq, string session) c, string file)
    {
        c.cq.ClearRenterantData();
        c.cq.CRXAddFolder(c.session, "/content/dam", name, false);
        // The local file starts as "v1", so later asserts can tell an uploaded check-in ("v2")
        // from the original upload.
        string local = Stand.LocalFile(name + "/" + file, "v1");
        string list = Stand.LocalFile(name + "/up-" + file + ".xml", "<files><node>" + local + "</node></files>");
        // The list holds a single node element, and the connector must return the repository path
        // the file landed at.
        Assert.Equal(folder + "/" + file, c.cq.CRXUploadFile(c.session, folder, list));
        return folder + "/" + file;
    }

    // The local copy of a repository path in the session's working folder (Windows form).
    static string WorkingCopy((CQConnectorInterface cq, string session) c, string path, string text)
    {
        // The working copy mirrors the repository path under Stand.Root/area/<session>; for
        // example "/content/dam/cio/ci3.fm" becomes ".../area/<session>/content/dam/cio/ci3.fm".
        // It is returned in Windows form because that is the form the check-in list carries.
        string copy = Path.Combine(Stand.Root, "area", c.session) + path;
        Directory.CreateDirectory(Path.GetDirectoryName(copy));
        File.WriteAllText(copy, text);
        return Stand.Win(copy);
    }

    static string CheckOut((CQConnectorInterface cq, string session) c, string path)
    {
        c.cq.ClearRenterantData();
        string local = c.cq.CRXNodeCheckout(c.session, path, false);
        // A null result means the checkout was refused, so every test using this helper fails at
        // once rather than later.
        Assert.NotNull(local);
        return local;
    }

    static void CheckIn((CQConnectorInterface cq, string session) c, string label, string nodes)
    {
        c.cq.ClearRenterantData();
        // The list file is named after the session, so each check-in overwrites the previous list
        // for that session.
        c.cq.CRXNodeCheckin(c.session, Stand.LocalFile(c.session + "-ci.xml", "<files>" + nodes + "</files>"), label);
    }

    // The labels and comments of the node's versions, newest first.
    string[] Versions(string path) => JsonDocument.Parse(server.Get(path + ".version.json")).RootElement.GetProperty("versions")
        .EnumerateArray().Select(v => v.GetProperty("version").GetString() + ":" + v.GetProperty("comment").GetString() + ":"
            + string.Join(",", v.GetProperty("labels").EnumerateArray().Select(l => l.GetString()))).ToArray();

    [Fact]
    public void CheckinWritesDependentsUnlocksAndUploadsALabelledVersion()
    {
        var c = server.Connect();
        string path = Upload(c, "ci1.fm");
        string local = CheckOut(c, path);
        File.WriteAllText(Stand.Unix(local), "v2");

        // The dep child must end up in the node's jcr:content/fmDependents, as the assert below
        // checks.
        CheckIn(c, "L1", "<node>" + local + "<dep>img/p.png</dep></node>");

        Assert.True(c.cq.IsMissingFileListEmpty());
        Assert.Equal("v2", server.Get(path));
        // The ".1.json" selector includes one level of children, which is how jcr:content and its
        // fmDependents become readable.
        var node = JsonDocument.Parse(server.Get(path + ".1.json")).RootElement;
        Assert.False(node.TryGetProperty("jcr:lockOwner", out _));
        Assert.Contains("img/p.png", node.GetProperty("jcr:content").GetProperty("fmDependents").ToString());
        // With the package the label is the version's comment, without it a version label.
        Assert.Contains(Versions(path)[0], new[] { "1.0:L1:", "1.0::L1" });
        // After check-in the admin's preferences must no longer mention the path, so no lock
        // record is left behind.
        Assert.DoesNotContain(path, server.Get("/home/users/a/admin/preferences.1.json"));
        // The checked-in local copy is left read-only.
        Assert.True(new FileInfo(Stand.Unix(local)).IsReadOnly);
    }

    [Fact]
    public void CheckinUploadsNewFilesAndReportsFilesCheckedOutByAnother()
    {
        var c = server.Connect();
        var author = server.Connect("author");
        // Admin uploads the file, but author checks it out, so admin's own working copy of the
        // same path cannot be checked in.
        string theirs = Upload(c, "ci2.fm");
        CheckOut(author, theirs);
        string mine = WorkingCopy(c, theirs, "not mine to check in");
        // This path was never uploaded, so check-in must create it.
        string added = WorkingCopy(c, folder + "/ci3.fm", "new file");

        CheckIn(c, "L1", "<node>" + mine + "</node><node>" + added + "</node>");

        // In one run the refused file is reported in the missing-file alert, its content stays
        // "v1" with no version made, while the new file is still uploaded.
        Assert.Contains(mine, c.cq.GetMissingFileAlert());
        Assert.Equal("v1", server.Get(theirs));
        Assert.Empty(Versions(theirs));
        Assert.Equal("new file", server.Get(folder + "/ci3.fm"));
    }

    [Fact]
    public void NamesWithPlusPercentAndNonAsciiKeepThemThroughUploadAndCheckin()
    {
        var c = server.Connect();
        // The plus sign, percent sign and "ü" must survive encoding both on upload and on
        // check-in, and the label "Lä" must too.
        string path = Upload(c, "ü+1%.fm");
        string local = CheckOut(c, path);
        File.WriteAllText(Stand.Unix(local), "v2");

        CheckIn(c, "Lä", "<node>" + local + "</node>");

        Assert.True(c.cq.IsMissingFileListEmpty());
        Assert.Equal("v2", server.Get(path));
        Assert.Contains(Versions(path)[0], new[] { "1.0:Lä:", "1.0::Lä" });
    }

    [Fact]
    public void ShowVersionListsEveryVersionWithItsLabel()
    {
        var c = server.Connect();
        string path = Upload(c, "ci4.fm");
        foreach (string label in new[] { "L1", "L2" })
        {
            string local = CheckOut(c, path);
            File.WriteAllText(Stand.Unix(local), label);
            CheckIn(c, label, "<node>" + local + "</node>");
        }

        // CRXNodeShowVersion writes an XML file; each row becomes
        // "version:versionlabel:isLatestVersion".
        var rows = XDocument.Load(Stand.Unix(c.cq.CRXNodeShowVersion(c.session, path))).Root.Elements("node")
            .Select(n => (string)n.Attribute("version") + ":" + (string)n.Attribute("versionlabel") + ":" + (string)n.Attribute("isLatestVersion"));
        // The first row is "latest" with an empty label, followed by the versions oldest first,
        // which is the opposite order from the Versions helper.
        Assert.Equal(new[] { "latest::True", "1.0:L1:False", "1.1:L2:False" }, rows);
    }

    [Fact]
    public void AddVersionLabelLabelsTheBaseVersion()
    {
        var c = server.Connect();
        string path = Upload(c, "ci5.fm");
        string local = CheckOut(c, path);
        CheckIn(c, "L1", "<node>" + local + "</node>");

        c.cq.addVersionLabel(c.session, path, "Extra", false);

        // Versions(path)[0] is the base version from the single check-in, and its labels come last
        // in the string, so the new label shows as its ending.
        Assert.EndsWith("Extra", Versions(path)[0]);
    }
}

public class CheckinWithPackageTests : CheckinJob, IClassFixture<WithPackage>
{
    public CheckinWithPackageTests(WithPackage server) : base(server, "ciw") { }
}

public class CheckinWithoutPackageTests : CheckinJob, IClassFixture<WithoutPackage>
{
    public CheckinWithoutPackageTests(WithoutPackage server) : base(server, "cio") { }
}
