/*
 * Exercises the connector's read-only queries on uploaded assets: dependent listings, metadata and
 * property dumps, full-text and advanced searches, and search preferences. SearchJobs holds the
 * tests that run against both server fixtures, and a helper that uploads a local folder layout
 * with dependents. SearchTests and SearchWithoutPackageTests add the CQGetSearchResults cases,
 * whose results differ with the package. Most query methods write an XML listing to a file and
 * return its path, or null when nothing matched; Listed reads such a listing back as sorted
 * name=attribute pairs, so comparisons never depend on listing order.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Xml.Linq;

// Show dependents, metadata and properties; search; search preferences, with and without
// the extension package.
public abstract class SearchJobs
{
    readonly Server server;

    protected SearchJobs(Server server) => this.server = server;

    // Uploads local files (name -> its relative dependents) into a new folder under /content/dam,
    // as the host's upload list does; the first file is the main one.
    protected static string Upload(CQConnectorInterface cq, string s, string folder, params (string name, string[] deps)[] files)
    {
        cq.ClearRenterantData();
        Assert.NotNull(cq.CRXAddFolder(s, "/content/dam", folder, false));
        // Local files go to a fresh 8-character folder under sr/, so tests that reuse file names
        // do not overwrite each other's local files; names such as chap/ch1.fm keep their
        // subfolder.
        string dir = "sr/" + Guid.NewGuid().ToString("N")[..8];
        var list = new XElement("files");
        foreach (var (name, deps) in files)
            list.Add(new XElement("node", Stand.LocalFile(dir + "/" + name, "text of " + Path.GetFileName(name)), deps.Select(d => new XElement("dep", d))));
        // Returns what the upload returns; the sr1 test shows this is the first (main) file's
        // repository path.
        return cq.CRXUploadFile(s, "/content/dam/" + folder, Stand.LocalFile(dir + "/list.xml", list.ToString()));
    }

    // The nodes of a listing written under TEMP, as "name=serverpath" (the order is not kept).
    protected static string[] Listed(string xmlFile, string attribute = "serverpath") =>
        XElement.Load(Stand.Unix(xmlFile)).Elements("node").Select(n => n.Attribute("name").Value + "=" + n.Attribute(attribute).Value).Order().ToArray();

    // Sets a property apart from the connector, by a form POST to the node.
    protected void SetProperty(string path, string name, params string[] values)
    {
        using var client = new HttpClient();
        // Each value becomes its own form field under the same name, so two values give the
        // property two entries, as for c.png's cq:tags.
        var request = new HttpRequestMessage(HttpMethod.Post, server.Url + path)
        {
            Content = new FormUrlEncodedContent(values.Select(v => new KeyValuePair<string, string>(name, v))),
        };
        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:admin")));
        Assert.True(client.Send(request).IsSuccessStatusCode);
    }

    [Fact]
    public void ShowDependentsListsDirectOrAllWithMissingOnesAndLocks()
    {
        var (cq, s) = server.Connect();
        // The message set here replaces the server path of any dependent that is not on the
        // server, as gone.fm shows below.
        cq.SetMissingFileMessage("MISSING");
        string main = Upload(cq, s, "sr1", ("book.fm", new[] { "chap/ch1.fm", "gone.fm" }), ("chap/ch1.fm", new[] { "../img/a.png" }), ("img/a.png", new string[0]));
        Assert.Equal("/content/dam/sr1/book.fm", main);
        // author locks ch1.fm through the server's /crx/server path, so it counts as checked out,
        // but not by the current user, admin.
        Assert.True(server.Send(new HttpMethod("LOCK"), "/crx/server/crx.default/jcr:root/content/dam/sr1/chap/ch1.fm", "author").IsSuccessStatusCode);

        cq.ClearRenterantData();
        string direct = cq.CRXNodeShowDependents(s, main, false);
        // With false the listing holds only book.fm's own dependents; gone.fm was never uploaded,
        // so its server path reads MISSING.
        Assert.Equal(new[] { "ch1.fm=/content/dam/sr1/chap/ch1.fm", "gone.fm=MISSING" }, Listed(direct));
        Assert.Equal(new[] { "ch1.fm=True", "gone.fm=False" }, Listed(direct, "ischeckedout"));
        Assert.Equal(new[] { "ch1.fm=False", "gone.fm=False" }, Listed(direct, "isCheckedOutByCurrentUser"));

        cq.ClearRenterantData();
        // With true the listing also follows ch1.fm's dependent a.png, while still listing gone.fm
        // as MISSING.
        Assert.Equal(new[] { "a.png=/content/dam/sr1/img/a.png", "ch1.fm=/content/dam/sr1/chap/ch1.fm", "gone.fm=MISSING" },
            Listed(cq.CRXNodeShowDependents(s, main, true)));
    }

    [Fact]
    public void ShowMetadataAndPropertiesSaveTheNodesJson()
    {
        var (cq, s) = server.Connect();
        string main = Upload(cq, s, "sr2", ("pic.png", new string[0]));

        // Both calls save the node's JSON to a file and return its path: the metadata holds the
        // detected dc:format, the properties the asset's primary type.
        string metadata = cq.CRXNodeShowMetadata(s, main);
        Assert.Contains("\"dc:format\":\"image/png\"", File.ReadAllText(Stand.Unix(metadata)));
        string properties = cq.CRXNodeShowProperties(s, main);
        Assert.Contains("\"jcr:primaryType\":\"dam:Asset\"", File.ReadAllText(Stand.Unix(properties)));
        // A folder is no asset: no metadata; a missing node has no properties.
        Assert.Null(cq.CRXNodeShowMetadata(s, "/content/dam/sr2"));
        Assert.Null(cq.CRXNodeShowProperties(s, "/content/dam/sr2/none.png"));
    }

    [Fact]
    public void ShowResultSearchesTheTextUnderTheFolderOfAFile()
    {
        var (cq, s) = server.Connect();
        string main = Upload(cq, s, "sr3", ("guide.fm", new string[0]), ("sub/part.fm", new string[0]), ("sub/other.fm", new string[0]));

        // Every uploaded file's text is "text of <name>", so "of part" matches only part.fm below
        // the folder.
        Assert.Equal(new[] { "part.fm=/content/dam/sr3/sub/part.fm" }, Listed(cq.CRXNodeShowResult(s, "/content/dam/sr3", "of part")));
        // From a file the search runs in its folder, which lists files only.
        Assert.Equal(new[] { "guide.fm=/content/dam/sr3/guide.fm", "other.fm=/content/dam/sr3/sub/other.fm", "part.fm=/content/dam/sr3/sub/part.fm" },
            Listed(cq.CRXNodeShowResult(s, main, "text")));
        // A search that matches nothing gives null rather than an empty listing.
        Assert.Null(cq.CRXNodeShowResult(s, "/content/dam/sr3", "nowhere"));
    }

    [Fact]
    public void AdvancedSearchUsesThePreferenceLabels()
    {
        var (cq, s) = server.Connect();
        Upload(cq, s, "sr4", ("a.fm", new string[0]), ("b.fm", new string[0]), ("c.png", new string[0]));
        SetProperty("/content/dam/sr4/b.fm/jcr:content/metadata", "cq:tags", "lifestyle:sport");
        SetProperty("/content/dam/sr4/c.png/jcr:content/metadata", "cq:tags", "nature:tree", "x:y");
        // The Bad entry has no mimetypes, and the written catalogue keeps Book only; Sport carries
        // its tag value in the mimetypes attribute.
        string pref = Stand.LocalFile("sr/pref.xml", "<Preferences><FileTypes><FmDocuments><Type label='Book' mimetypes='application/octet-stream, application/x-mif'/><Type label='Bad'/></FmDocuments>"
            + "<Images><Type label='PNG' mimetypes='image/png'/></Images></FileTypes><Tags><Lifestyle><Tag label='Sport' mimetypes='lifestyle:sport'/></Lifestyle></Tags></Preferences>");
        string written = Stand.Win(Path.Combine(Stand.Root, "sr-advancesearch.xml"));

        // A preference file that does not exist makes the call return false.
        Assert.False(cq.CQReadPreference(Stand.Win(Path.Combine(Stand.Root, "none.xml")), written));
        Assert.True(cq.CQReadPreference(pref, written));
        var catalogue = XElement.Load(Stand.Unix(written));
        Assert.Equal(new[] { "Book" }, catalogue.Element("FileTypes").Element("FmDocuments").Elements("Entry").Select(e => e.Attribute("label").Value));
        Assert.Equal(new[] { "Sport" }, catalogue.Element("Tags").Element("Lifestyle").Elements("Entry").Select(e => e.Attribute("label").Value));

        // Every query shares the full-text term "text of", which all files contain, and the sr4
        // path; only the extra filters vary.
        string Query(string name, string body) =>
            cq.CQAdvanceSearchQueryExec(s, Stand.LocalFile("sr/" + name, "<Query><FullText label='text of'/><Path path='/content/dam/sr4'/>" + body + "</Query>"));
        // File type by label, tag by label: book files tagged Sport.
        Assert.Equal(new[] { "b.fm=/content/dam/sr4/b.fm" },
            Listed(Query("q1.xml", "<FileTypes><FmDocuments><Type label='Book'/></FmDocuments></FileTypes><Tags><Lifestyle><Tag label='Sport'/></Lifestyle></Tags>")));
        // Others/OtherTags carry their own values; the date range bounds the last modification.
        string today = DateTime.UtcNow.ToString("yyyy-MM-dd"), tomorrow = DateTime.UtcNow.AddDays(1).ToString("yyyy-MM-dd");
        // c.png is image/png and tagged nature:tree, and it was modified today, inside the range;
        // b.fm's only tag is lifestyle:sport, so it is left out.
        Assert.Equal(new[] { "c.png=/content/dam/sr4/c.png" },
            Listed(Query("q2.xml", $"<DateModified from='{today}' to='{tomorrow}'/><Others mimetypes='image/png, image/gif'/><OtherTags mimetypes='nature:tree'/>")));
        // A range in 2000 excludes files modified during the test, so nothing matches and the
        // result is null.
        Assert.Null(Query("q3.xml", "<DateModified from='2000-01-01' to='2000-12-31'/>"));
    }
}

public class SearchTests : SearchJobs, IClassFixture<WithPackage>
{
    readonly WithPackage server;

    public SearchTests(WithPackage server) : base(server) => this.server = server;

    /// <summary>
    /// Converts the Java list the connector returns into a string array, reading indexes 0 to
    /// size() - 1.
    /// </summary>
    static string[] Paths(java.util.List list) => Enumerable.Range(0, list.size()).Select(i => (string)list.get(i)).ToArray();

    [Fact]
    public void SearchResultsByTextOrByAttribute()
    {
        var (cq, s) = server.Connect();
        Upload(cq, s, "sr5", ("one.fm", new string[0]), ("two.png", new string[0]));

        Assert.Equal(new[] { "/content/dam/sr5/one.fm" }, Paths(cq.CQGetSearchResults(s, "/content/dam/sr5", "of one")));
        // The query can also be an attribute name and a value joined by " FM_SEP ", here matching
        // the asset whose dc:format is image/png.
        Assert.Equal(new[] { "/content/dam/sr5/two.png" }, Paths(cq.CQGetSearchResults(s, "/content/dam/sr5", "dc:format FM_SEP image/png")));
        // No match gives an empty list, not null.
        Assert.Equal(0, cq.CQGetSearchResults(s, "/content/dam/sr5", "missing").size());
    }
}

public class SearchWithoutPackageTests : SearchJobs, IClassFixture<WithoutPackage>
{
    readonly WithoutPackage server;

    public SearchWithoutPackageTests(WithoutPackage server) : base(server) => this.server = server;

    [Fact]
    public void SearchResultsAreEmptyWithoutThePackage()
    {
        var (cq, s) = server.Connect();
        // Each fixture has its own server, so sr5 here holds only one.fm.
        Upload(cq, s, "sr5", ("one.fm", new string[0]));

        // The same query that finds one.fm with the package returns an empty list without it.
        Assert.Equal(0, cq.CQGetSearchResults(s, "/content/dam/sr5", "of one").size());
    }
}
