/*
 * Tests folder creation and uploads against the shared fixture server, then reads the nodes back
 * over HTTP to check their content, mixins and recorded dependents. Each test connects to get a
 * connector and session, writes a local XML file list with List, and passes that list's path to an
 * upload call. The upload tests call ClearRenterantData afterwards. The folder test restores the
 * allowed-character setting in a finally block, so later tests still see the default name rules.
 */
using System.Net;
// Adding folders and uploading files with their dependents (CRXAddFolder, CRXUploadFile, CRXUploadFolder).
public class UploadTests : IClassFixture<WithPackage>
{
    readonly WithPackage server;

    public UploadTests(WithPackage server) => this.server = server;

    // The host's file list: <node>file<dep>relative dependent</dep>...</node>, with an optional target folder.
    static string List(params (string target, string file, string[] deps)[] nodes) =>
        Stand.LocalFile("upload/list" + Guid.NewGuid().ToString("N") + ".xml", "<files>" + string.Concat(nodes.Select(n =>
            (n.target == null ? "<node>" : "<node target=\"" + n.target + "\">") + n.file + string.Concat(n.deps.Select(d => "<dep>" + d + "</dep>")) + "</node>")) + "</files>");

    [Fact]
    public void UploadFileSendsTheMainFileAndItsDependentsToTheirFolders()
    {
        var (cq, s) = server.Connect();
        string folder = cq.CRXAddFolder(s, "/content/dam", "upload1", false);
        Assert.Equal("/content/dam/upload1", folder);
        string main = Stand.LocalFile("upload/u1/book.fm", "book");
        string chapter = Stand.LocalFile("upload/u1/chap/ch1.fm", "chapter");
        string picture = Stand.LocalFile("upload/img1/a.png", "picture");
        // This path is listed but never written to disk, so the upload records it as missing and
        // does not fail.
        string gone = Stand.Win(Path.Combine(Stand.Root, "files/upload/u1/gone.fm"));

        // Dependents are given relative to the main file's folder with backslashes, so
        // ..\img1\a.png resolves from /content/dam/upload1 to /content/dam/img1/a.png.
        string result = cq.CRXUploadFile(s, folder, List((null, main, new[] { "chap\\ch1.fm", "..\\img1\\a.png", "gone.fm" }),
            (null, chapter, new string[0]), (null, picture, new string[0]), (null, gone, new string[0])));

        Assert.Equal("/content/dam/upload1/book.fm", result);
        Assert.Equal("book", server.Get("/content/dam/upload1/book.fm"));
        Assert.Equal("chapter", server.Get("/content/dam/upload1/chap/ch1.fm"));
        Assert.Equal("picture", server.Get("/content/dam/img1/a.png"));
        // The intermediate folder chap was created on the server as its own node with a
        // jcr:content child.
        Assert.Contains("\"jcr:content\"", server.Get("/content/dam/upload1/chap.1.json"));
        foreach (var node in new[] { "upload1/book.fm", "upload1/chap/ch1.fm", "img1/a.png" })
        {
            string json = server.Get("/content/dam/" + node + ".0.json");
            Assert.Contains("mix:versionable", json);
            Assert.Contains("mix:lockable", json);
        }
        // The dependents are stored on the main file's jcr:content with forward slashes, keeping
        // their relative form.
        string dependents = server.Get("/content/dam/upload1/book.fm/jcr:content.0.json");
        Assert.Contains("chap/ch1.fm", dependents);
        Assert.Contains("../img1/a.png", dependents);
        Assert.False(cq.IsMissingFileListEmpty());
        Assert.Contains("gone.fm", cq.GetMissingFileAlert());
        cq.ClearRenterantData();
    }

    [Fact]
    public void AddFolderKeepsAnExistingFolderAndRefusesBadNames()
    {
        var (cq, s) = server.Connect();
        Assert.Equal("/content/dam/upload2", cq.CRXAddFolder(s, "/content/dam", "upload2", true));
        Assert.Contains("\"jcr:content\"", server.Get("/content/dam/upload2.1.json"));

        // When the last argument is false, an existing folder is returned as is; when it is true,
        // the call returns null and sets the error message.
        Assert.Equal("/content/dam/upload2", cq.CRXAddFolder(s, "/content/dam", "upload2", false));
        Assert.Null(cq.CRXAddFolder(s, "/content/dam", "upload2", true));
        Assert.Equal("Folder already exists", cq.GetErrorMessage().Trim());

        // Allowing an underscore lets ok_1 pass, while the space in "bad name" is still refused.
        cq.SetAllowedChar(2, "_");
        try
        {
            Assert.Equal("/content/dam/upload2/ok_1", cq.CRXAddFolder(s, "/content/dam/upload2", "ok_1", false));
            Assert.Null(cq.CRXAddFolder(s, "/content/dam/upload2", "bad name", false));
            // The refusal comes from the name check and not from a node error, and no node is
            // created on the server.
            Assert.False(cq.GetNodeInternalErrorStatus());
            Assert.Equal(HttpStatusCode.NotFound, server.Send(HttpMethod.Get, "/content/dam/upload2/bad name.0.json").StatusCode);
        }
        finally
        {
            cq.SetAllowedChar(0, "");
        }
    }

    [Fact]
    public void UploadFolderSendsEachGroupToItsTarget()
    {
        var (cq, s) = server.Connect();
        cq.CRXAddFolder(s, "/content/dam", "upload3", false);
        cq.CRXAddFolder(s, "/content/dam", "upload3b", false);
        string a = Stand.LocalFile("upload/u3/a.fm", "a");
        string b = Stand.LocalFile("upload/u3/sub/b.fm", "b");
        string c = Stand.LocalFile("upload/u3b/c.fm", "c");

        // b has no target, so it joins the group before it and lands under upload3 as a's
        // dependent sub\b.fm.
        string result = cq.CRXUploadFolder(s, List(("/content/dam/upload3", a, new[] { "sub\\b.fm" }), (null, b, new string[0]),
            ("/content/dam/upload3b", c, new string[0])));
        cq.ClearRenterantData();

        // Each group's first file is a main file; the call gives one of them.
        Assert.Contains(result, new[] { "/content/dam/upload3/a.fm", "/content/dam/upload3b/c.fm" });
        Assert.Equal("a", server.Get("/content/dam/upload3/a.fm"));
        Assert.Equal("b", server.Get("/content/dam/upload3/sub/b.fm"));
        Assert.Equal("c", server.Get("/content/dam/upload3b/c.fm"));
        Assert.Contains("sub/b.fm", server.Get("/content/dam/upload3/a.fm/jcr:content.0.json"));
    }
}
