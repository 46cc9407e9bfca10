// LockNode / UnlockNode, with and without the server's extension package.
public abstract class LockJob
{
    readonly Server server;
    readonly string folder;
    /// <summary>
    /// Chooses the token check in the first test: a lock token is expected in the user's
    /// preferences only when the server lacks the package.
    /// </summary>
    readonly bool withPackage;

    protected LockJob(Server server, string name, bool withPackage)
    {
        this.server = server;
        this.withPackage = withPackage;
        // Each subclass gets its own repository folder (lkw, lko); Upload strips the leading slash
        // to place local files under the same relative path.
        folder = "/content/dam/" + name;
    }

    // Puts a file on the server through the connector's own upload; gives its repository path.
    string Upload((CQConnectorInterface cq, string session) c, string name)
    {
        c.cq.ClearRenterantData();
        // Creates the folder under /content/dam before every upload, taking its name from the last
        // path segment, e.g. lkw from /content/dam/lkw.
        c.cq.CRXAddFolder(c.session, "/content/dam", folder.Substring(folder.LastIndexOf('/') + 1), false);
        string local = Stand.LocalFile(folder.Substring(1) + "/" + name, "text of " + name);
        string list = Stand.LocalFile(folder.Substring(1) + "/up-" + name + ".xml", "<files><node>" + local + "</node></files>");
        // The upload must return the file's repository path, the folder plus the file name.
        Assert.Equal(folder + "/" + name, c.cq.CRXUploadFile(c.session, folder, list));
        return folder + "/" + name;
    }

    /// <summary>
    /// Reads the node's one-level JSON and gives null when it has no jcr:lockOwner property, which
    /// the tests read as unlocked.
    /// </summary>
    string Owner(string path) => System.Text.Json.JsonDocument.Parse(server.Get(path + ".1.json")).RootElement
        .TryGetProperty("jcr:lockOwner", out var owner) ? owner.GetString() : null;

    /// <summary>
    /// User homes sit under /home/users/&lt;first letter&gt;/&lt;user&gt;, e.g. /home/users/a/admin
    /// for admin; the raw JSON text is searched for token entries.
    /// </summary>
    string Tokens(string user) => server.Get("/home/users/" + user[0] + "/" + user + "/preferences.1.json");

    [Fact]
    public void LockNodeLocksAndUnlockNodeReleases()
    {
        var c = server.Connect();
        string path = Upload(c, "lk1.fm");
        // A local copy at area/<session>/<repository path>, the node's place in the working
        // folder, lets the test see that unlocking leaves it read-only.
        string copy = Path.Combine(Stand.Root, "area", c.session) + path;
        Directory.CreateDirectory(Path.GetDirectoryName(copy));
        File.WriteAllText(copy, "local copy");

        c.cq.ClearRenterantData();
        Assert.True(c.cq.LockNode(c.session, path));
        Assert.Equal("admin", Owner(path));
        // Without the package the token is kept in the user's preferences node.
        Assert.Equal(!withPackage, Tokens("admin").Contains(path + "::opaquelocktoken:"));

        c.cq.ClearRenterantData();
        Assert.True(c.cq.UnlockNode(c.session, path));
        Assert.Null(Owner(path));
        Assert.DoesNotContain(path, Tokens("admin"));
        Assert.True(new FileInfo(copy).IsReadOnly);
    }

    [Fact]
    public void AnotherUsersLockStaysTheirs()
    {
        var admin = server.Connect();
        var author = server.Connect("author");
        string path = Upload(admin, "lk2.fm");
        author.cq.ClearRenterantData();
        // author locks first; admin then can neither lock nor unlock, both calls return false,
        // author keeps the lock, and no token is stored for admin.
        Assert.True(author.cq.LockNode(author.session, path));

        admin.cq.ClearRenterantData();
        Assert.False(admin.cq.LockNode(admin.session, path));
        Assert.Equal("author", Owner(path));
        admin.cq.ClearRenterantData();
        Assert.False(admin.cq.UnlockNode(admin.session, path));
        Assert.Equal("author", Owner(path));
        Assert.DoesNotContain(path, Tokens("admin"));
    }
}

/// <summary>
/// Binds LockJob's tests to a server with the package, using folder lkw.
/// </summary>
public class LockWithPackageTests : LockJob, IClassFixture<WithPackage>
{
    public LockWithPackageTests(WithPackage server) : base(server, "lkw", true) { }
}

/// <summary>
/// Binds the same tests to a server without the package, using folder lko.
/// </summary>
public class LockWithoutPackageTests : LockJob, IClassFixture<WithoutPackage>
{
    public LockWithoutPackageTests(WithoutPackage server) : base(server, "lko", false) { }
}
