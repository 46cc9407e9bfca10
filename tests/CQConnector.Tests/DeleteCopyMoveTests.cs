/*
 * Checks delete, the cut check and copy or move through the connector. The generic base runs its
 * shared test against either server fixture, adding typeof(T).Name to folder names so the two
 * fixtures never share a folder. Prepare uploads main.fm, which depends on dep.fm, into a new DAM
 * folder, and Status reads the HTTP status of a node's ".0.json": 200 while it exists, 404 once it
 * is gone.
 */
using System.Net;

// Deleting, copying and moving nodes (CRXNodeDelete, CutIsNotAllowedOnNode, CRXCopyNode). The other
// user's lock is taken over HTTP with the extension package and over WebDAV without it.
public abstract class DeleteCopyMoveBase<T> where T : Server
{
    protected readonly T server;

    protected DeleteCopyMoveBase(T server) => this.server = server;

    // Makes the folder /content/dam/<name> and uploads main.fm (depending on dep.fm) and dep.fm into it, as the host does.
    protected (CQConnectorInterface cq, string s, string folder) Prepare(string name)
    {
        var (cq, s) = server.Connect();
        string folder = cq.CRXAddFolder(s, "/content/dam", name, false);
        string main = Stand.LocalFile(name + "/main.fm", "main of " + name);
        string dep = Stand.LocalFile(name + "/dep.fm", "dep of " + name);
        // The dependency is named relative to the folder ("dep.fm"), and dep.fm is also listed as
        // its own node so it is uploaded.
        string list = Stand.LocalFile(name + "/list.xml", $"<files><node>{main}<dep>dep.fm</dep></node><node>{dep}</node></files>");
        Assert.Equal(folder + "/main.fm", cq.CRXUploadFile(s, folder, list));
        cq.ClearRenterantData();
        return (cq, s, folder);
    }

    protected HttpStatusCode Status(string path) => server.Send(HttpMethod.Get, path + ".0.json").StatusCode;

    [Fact]
    public void NodesCheckedOutByAnotherUserAreNeitherDeletedNorCut()
    {
        // With the WithoutPackage fixture this gives the folder "dcm2WithoutPackage".
        var (cq, s, folder) = Prepare("dcm2" + typeof(T).Name);
        var (author, authorSession) = server.Connect("author");
        Assert.True(author.LockNode(authorSession, folder + "/dep.fm"));

        // A child locked by another user makes cutting the folder not allowed.
        Assert.True(cq.CutIsNotAllowedOnNode(s, folder));
        Assert.False(cq.CRXNodeDelete(s, folder, false));
        Assert.Contains("lock status", cq.GetErrorMessage());
        Assert.False(cq.CRXNodeDelete(s, folder + "/dep.fm", true));
        Assert.Contains("lock status", cq.GetErrorMessage());
        // main.fm itself is not locked, but deleting it with its dependents fails because dep.fm
        // is; main.fm still answers 200 below.
        Assert.False(cq.CRXNodeDelete(s, folder + "/main.fm", true));
        Assert.Equal(HttpStatusCode.OK, Status(folder + "/main.fm"));
        Assert.Equal(HttpStatusCode.OK, Status(folder + "/dep.fm"));

        // A second folder with no locks shows that cut is allowed when nothing inside is held.
        var (_, _, free) = Prepare("dcm2b" + typeof(T).Name);
        Assert.False(cq.CutIsNotAllowedOnNode(s, free));
    }
}

public class DeleteCopyMoveWithoutPackageTests : DeleteCopyMoveBase<WithoutPackage>, IClassFixture<WithoutPackage>
{
    public DeleteCopyMoveWithoutPackageTests(WithoutPackage server) : base(server) { }
}

public class DeleteCopyMoveTests : DeleteCopyMoveBase<WithPackage>, IClassFixture<WithPackage>
{
    public DeleteCopyMoveTests(WithPackage server) : base(server) { }

    [Fact]
    public void DeleteRemovesTheNodeAndOnRequestItsDependents()
    {
        var (cq, s, folder) = Prepare("dcm1");

        // With false only main.fm goes and its dependent stays; with true (second folder) both go.
        Assert.True(cq.CRXNodeDelete(s, folder + "/main.fm", false));
        Assert.Equal(HttpStatusCode.NotFound, Status(folder + "/main.fm"));
        Assert.Equal(HttpStatusCode.OK, Status(folder + "/dep.fm"));

        (cq, s, folder) = Prepare("dcm1b");
        Assert.True(cq.CRXNodeDelete(s, folder + "/main.fm", true));
        Assert.Equal(HttpStatusCode.NotFound, Status(folder + "/main.fm"));
        Assert.Equal(HttpStatusCode.NotFound, Status(folder + "/dep.fm"));
    }

    [Fact]
    public void CopyAndMovePutTheNodeAtTheDestination()
    {
        var (cq, s, folder) = Prepare("dcm3");
        string target = cq.CRXAddFolder(s, "/content/dam", "dcm3target", false);

        Assert.True(cq.CRXCopyNode(s, folder + "/main.fm", target + "/copy.fm", false));
        Assert.Equal("main of dcm3", server.Get(target + "/copy.fm"));
        Assert.Equal("main of dcm3", server.Get(folder + "/main.fm"));
        string uuid(string path) => System.Text.Json.JsonDocument.Parse(server.Get(path + ".0.json")).RootElement.GetProperty("jcr:uuid").GetString();
        // The copy is a new node, so its jcr:uuid differs from the source's.
        Assert.NotEqual(uuid(folder + "/main.fm"), uuid(target + "/copy.fm"));

        // A destination ending in "/" keeps the file name, and true makes this a move, so the
        // source is gone afterwards.
        Assert.True(cq.CRXCopyNode(s, folder + "/dep.fm", target + "/", true));
        Assert.Equal("dep of dcm3", server.Get(target + "/dep.fm"));
        Assert.Equal(HttpStatusCode.NotFound, Status(folder + "/dep.fm"));

        // A missing source fails, the error message names it and nothing is created.
        Assert.False(cq.CRXCopyNode(s, folder + "/none.fm", target + "/none.fm", false));
        Assert.Contains("none.fm", cq.GetErrorMessage());
        Assert.Equal(HttpStatusCode.NotFound, Status(folder + "/none.fm"));
    }
}
