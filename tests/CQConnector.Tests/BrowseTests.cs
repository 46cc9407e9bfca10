using System.Net.Http.Headers;
using System.Text;
using System.Xml.Linq;

// Browsing the repository tree: the listing written under TEMP and the node facts.
public sealed class BrowseTests(WithPackage server) : BrowseCases(server), IClassFixture<WithPackage>;

// Without the extension package, the checked-out state is read from the node's JSON alone.
public sealed class BrowseWithoutPackageTests(WithoutPackage server) : BrowseCases(server), IClassFixture<WithoutPackage>;

public abstract class BrowseCases(Server server)
{
    // Sends a request to the stand-in apart from the connector, to lay out a test's data.
    internal static void Call(Server server, string method, string path, string user = "admin", params string[] form)
    {
        using var client = new HttpClient();
        var request = new HttpRequestMessage(new HttpMethod(method), server.Url + path);
        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + user)));
        if (method == "PUT")
            request.Content = new StringContent("bytes of " + path);
        else if (form.Length > 0)
            request.Content = new FormUrlEncodedContent(form.Chunk(2).Select(p => new KeyValuePair<string, string>(p[0], p[1])));
        Assert.True(client.Send(request).IsSuccessStatusCode, method + " " + path);
    }

    // A DAM folder /content/dam/{name} holding the files.
    internal static string Folder(Server server, string name, params string[] files)
    {
        string folder = "/content/dam/" + name;
        Call(server, "POST", folder, "admin", "./jcr:primaryType", "sling:OrderedFolder");
        foreach (var file in files)
            Call(server, "PUT", folder + "/" + file);
        return folder;
    }

    // A folder holding a sub-folder, a plain node, a.fm, b.fm (depends on a.fm and gone.fm, checked
    // out by admin) and c.fm (checked out by author).
    string Seed(string name)
    {
        string folder = Folder(server, name, "c.fm", "a.fm", "b.fm");
        Call(server, "POST", folder + "/zeta", "admin", "./jcr:primaryType", "sling:OrderedFolder");
        Call(server, "POST", folder + "/misc", "admin", "./jcr:primaryType", "nt:unstructured");
        Call(server, "POST", folder + "/b.fm/jcr:content", "admin", "fmDependents", "a.fm", "fmDependents", "gone.fm");
        Call(server, "LOCK", "/crx/server/crx.default/jcr:root" + folder + "/b.fm", "admin");
        Call(server, "LOCK", "/crx/server/crx.default/jcr:root" + folder + "/c.fm", "author");
        return folder;
    }

    static Dictionary<string, XElement> Listing(string xmlFile) =>
        XDocument.Load(Stand.Unix(xmlFile)).Root.Elements("node").ToDictionary(n => (string)n.Attribute("name"));

    [Fact]
    public void ListsTheChildrenWithTheirAttributes()
    {
        string folder = Seed("browse");
        var (cq, s) = server.Connect();

        Assert.Equal("/:/", cq.GetRootNode(s));
        string xml = cq.GetChildrenNode(s, folder);

        Assert.StartsWith(Stand.Unix(Environment.GetEnvironmentVariable("TEMP")), Stand.Unix(xml));
        var nodes = Listing(xml);
        Assert.Equal(new[] { "a.fm", "b.fm", "c.fm", "misc", "zeta" }, nodes.Keys.Order());
        string Attrs(string name) => string.Join(" ", new[] { "serverpath", "type", "iscontainer", "ischeckedout", "isCheckedOutByCurrentUser", "filetype", "showDownloadDepMenu" }
            .Select(a => (string)nodes[name].Attribute(a)));
        Assert.Equal(folder + "/zeta Folder True False False General False", Attrs("zeta"));
        Assert.Equal(folder + "/misc General True False False General False", Attrs("misc"));
        Assert.Equal(folder + "/a.fm File False False False fm False", Attrs("a.fm"));
        Assert.Equal(folder + "/b.fm File False True True fm True", Attrs("b.fm"));
        Assert.Equal(folder + "/c.fm File False True False fm False", Attrs("c.fm"));
    }

    [Fact]
    public void SortsAndFiltersTheListing()
    {
        string folder = Seed("browse-sort");
        var (cq, s) = server.Connect();
        try
        {
            cq.SetSortChildren(true);
            Assert.Equal(new[] { "a.fm", "b.fm", "c.fm", "misc", "zeta" }, XDocument.Load(Stand.Unix(cq.GetChildrenNode(s, folder))).Root.Elements("node").Select(n => (string)n.Attribute("name")));

            // DAM files only: files and folders pass, other nodes do not; with a folder list, only paths within it.
            cq.SetShowDamFilesOnly(true, null);
            Assert.Equal(new[] { "a.fm", "b.fm", "c.fm", "zeta" }, Listing(cq.GetChildrenNode(s, folder)).Keys.Order());
            cq.SetShowDamFilesOnly(true, "/content/dam/elsewhere," + folder + "/zeta");
            Assert.Equal(new[] { "zeta" }, Listing(cq.GetChildrenNode(s, folder)).Keys);
        }
        finally
        {
            cq.SetSortChildren(false);
            cq.SetShowDamFilesOnly(false, null);
        }
    }

    [Fact]
    public void TellsTheFactsOfFolderFileAndMissingPath()
    {
        string folder = Seed("browse-facts");
        var (cq, s) = server.Connect();
        string file = folder + "/b.fm", missing = folder + "/none.fm";
        string[] paths = { folder, file, folder + "/misc", folder + "/c.fm", missing };

        Assert.Equal(new[] { true, true, true, true, false }, paths.Select(p => cq.CRXIsNode(s, p)));
        Assert.Equal(new[] { true, true, true, true, false }, paths.Select(p => cq.PathExist(s, p)));
        // A folder that can hold DAM assets counts as one and gives its parent, as a file does; a
        // folder of another type is its own parent.
        Assert.Equal(new[] { "/content/dam", folder, folder, folder, null }, paths.Select(p => cq.CQGetParentNode(s, p)));
        Assert.Equal("/home/users", cq.CQGetParentNode(s, "/home/users"));
        Assert.Equal(new[] { true, true, false, true, false }, paths.Select(p => cq.CRXIsNodeDamAsset(s, p)));
        Assert.Equal(new[] { true, true, false, true, false }, paths.Select(p => cq.CQNodeSupportsDamAsset(s, p)));
        Assert.Equal(new[] { false, true, false, false, false }, paths.Select(p => cq.IsNodeIsCheckedOutByCurrentUser(s, p)));
        Assert.Equal(new[] { false, true, false, false, false }, paths.Select(p => cq.CRXNodeContainsFMDependents(s, p)));
        Assert.Equal(folder + "/gone.fm", cq.CQGetMissingNodePath(s, file, "gone"));
        Assert.Null(cq.CQGetMissingNodePath(s, file, "a.fm"));
        Assert.Null(cq.CQGetMissingNodePath(s, missing, "gone"));
        Assert.Equal(file, ((CQNode)CQConnectorInterface.CRXGetNode(s, file)).getPath());
        Assert.True(((CQNode)CQConnectorInterface.CRXGetNode(s, file)).exists());
    }
}
