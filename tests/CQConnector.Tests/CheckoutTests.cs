/*
 * Checks check-out, cancel of checkout and the batch forms of both, with and without the extension
 * package. Setup uploads a main file that depends on a second file, so checking out or cancelling
 * the main file must act on both. Results are read from each node's jcr:lockOwner and from the
 * admin's preferences node, where a lock token is stored as "<path>::opaquelocktoken:...". The
 * tokens field tells whether such entries are expected, and prefix keeps each subclass's files
 * apart.
 */
using System.Xml.Linq;

// Check out and cancel checkout, run against a server with and without the extension
// package. Without it the connector locks over WebDAV and keeps the lock token in the user's
// preferences node (fmPreference); with it the lock is taken without a token.
public abstract class CheckoutTests
{
    readonly Server server;
    readonly bool tokens;
    readonly string prefix;

    protected CheckoutTests(Server server, bool tokens, string prefix)
    {
        this.server = server;
        this.tokens = tokens;
        this.prefix = prefix;
    }

    // Uploads /content/dam/<prefix><name>.fm with the dependent <prefix><name>-ch.fm.
    protected (CQConnectorInterface cq, string s, string main, string dep) Setup(string name)
    {
        var (cq, s) = server.Connect();
        // For prefix "coo" and name "a" this gives main "cooa.fm" and dependent "cooa-ch.fm",
        // stored directly under /content/dam.
        string main = prefix + name + ".fm", dep = prefix + name + "-ch.fm";
        DownloadTests.Upload(cq, s, DownloadTests.Node("co/" + main, "main", dep) + DownloadTests.Node("co/" + dep, "dep"));
        return (cq, s, "/content/dam/" + main, "/content/dam/" + dep);
    }

    /// <summary>
    /// ".0.json" gives only the node's own properties; no jcr:lockOwner means the node is unlocked,
    /// shown here as null.
    /// </summary>
    protected string LockOwner(string path) => System.Text.Json.JsonDocument.Parse(server.Get(path + ".0.json")).RootElement
        .TryGetProperty("jcr:lockOwner", out var owner) ? owner.GetString() : null;

    protected string Preferences() => server.Get("/home/users/a/admin/preferences.0.json");

    protected static string Text(string winPath) => File.ReadAllText(Stand.Unix(winPath));

    [Fact]
    public void CheckoutLocksAndCancelPutsTheServerCopyBack()
    {
        var (cq, s, main, dep) = Setup("a");

        string local = cq.CRXNodeCheckout(s, main, true);
        // The returned local path must be the same one CQNodeGetLocalFilePath reports for the
        // node.
        Assert.Equal(cq.CQNodeGetLocalFilePath(s, main), local);
        Assert.Equal("main", Text(local));
        Assert.Equal("dep", Text(cq.CQNodeGetLocalFilePath(s, dep)));
        Assert.Equal("admin", LockOwner(main));
        Assert.Equal("admin", LockOwner(dep));
        // Each of these is true only when tokens is true, that is without the package.
        Assert.Equal(tokens, Preferences().Contains(main + "::opaquelocktoken:"));
        Assert.Equal(tokens, Preferences().Contains(dep + "::opaquelocktoken:"));

        cq.ClearRenterantData();
        // CRXNodeShowCheckout writes an XML file of checked-out nodes under the given path, each
        // with a serverpath attribute.
        var listed = XDocument.Load(Stand.Unix(cq.CRXNodeShowCheckout(s, "/content/dam"))).Root.Elements().Select(e => (string)e.Attribute("serverpath")).ToList();
        Assert.Contains(main, listed);
        Assert.Contains(dep, listed);

        File.WriteAllText(Stand.Unix(local), "edited");
        cq.ClearRenterantData();
        // Cancelling must unlock main and its dependent, remove their preference entries and
        // overwrite the local edit with the server copy ("main").
        Assert.True(cq.CRXNodeCancelCheckout(s, main, true, false));
        Assert.Null(LockOwner(main));
        Assert.Null(LockOwner(dep));
        // prefix + "a" is a prefix of both file names, so this one check covers main and
        // dependent.
        Assert.DoesNotContain(prefix + "a", Preferences());
        Assert.Equal("main", Text(local));
    }

    [Fact]
    public void NodeHeldByAnotherUserIsReportedMissing()
    {
        var (cq, s, main, dep) = Setup("b");
        var (other, otherSession) = server.Connect("author");
        other.ClearRenterantData();
        // Author checks out the dependent first, so admin's checkout of it must fail.
        Assert.NotNull(other.CRXNodeCheckout(otherSession, dep, false));

        cq.ClearRenterantData();
        Assert.Null(cq.CRXNodeCheckout(s, dep, false));
        // The refusal is reported with this exact wording, the lock stays with author and admin's
        // preferences gain no entry.
        Assert.Contains("checked out by other user: " + dep, cq.GetMissingFileAlert());
        Assert.Equal("author", LockOwner(dep));
        Assert.DoesNotContain(dep, Preferences());
    }

    [Fact]
    public void BatchCheckoutAndCancelReportTheirOwnRun()
    {
        var (cq, s, main, dep) = Setup("c");

        // Marking the main file queues it; the batch call then checks out the marked nodes
        // together with the dependent.
        cq.CQMarkNodeForOperation(s, main, false, true);
        Assert.True(cq.CQCheckoutAndDownloadAllNodes(s, true));
        Assert.Equal("admin", LockOwner(main));
        Assert.Equal("admin", LockOwner(dep));
        Assert.Equal(tokens, Preferences().Contains(dep + "::opaquelocktoken:"));

        cq.ClearRenterantData();
        cq.CQMarkNodeForOperation(s, main, false, true);
        Assert.True(cq.CQCancelCheckoutAllNodes(s, true, false));
        Assert.Null(LockOwner(main));
        Assert.Null(LockOwner(dep));
        Assert.DoesNotContain(prefix + "c", Preferences());

        // A batch that checks nothing out reports failure, not the earlier run's success.
        cq.ClearRenterantData();
        cq.CQMarkNodeForOperation(s, "/content/dam/co-none.fm", false, false);
        Assert.False(cq.CQCheckoutAndDownloadAllNodes(s, false));
        Assert.Contains("/content/dam/co-none.fm", cq.GetMissingFileAlert());
    }
}

public class CheckoutWithPackageTests : CheckoutTests, IClassFixture<WithPackage>
{
    public CheckoutWithPackageTests(WithPackage server) : base(server, false, "cow") { }
}

public class CheckoutWithoutPackageTests : CheckoutTests, IClassFixture<WithoutPackage>
{
    /// <summary>
    /// tokens is true here: without the package the lock token is kept in preferences.
    /// </summary>
    public CheckoutWithoutPackageTests(WithoutPackage server) : base(server, true, "coo") { }

    // The stored token's time tells an edited file from an unchanged one.
    [Fact]
    public void CancelRevertUnchangedKeepsEditedFilesCheckedOut()
    {
        var (cq, s, main, dep) = Setup("d");
        string local = cq.CRXNodeCheckout(s, main, true);
        File.WriteAllText(Stand.Unix(local), "edited");
        // The write time is set one minute ahead so the edited file counts as newer than the
        // stored token's time.
        File.SetLastWriteTime(Stand.Unix(local), DateTime.Now.AddMinutes(1));

        cq.ClearRenterantData();
        // The last argument selects reverting unchanged files only: the edited main stays locked
        // with its token, while the unchanged dependent is released and its entry removed.
        Assert.True(cq.CRXNodeCancelCheckout(s, main, true, true));
        Assert.Equal("edited", Text(local));
        Assert.Equal("admin", LockOwner(main));
        Assert.Contains(main + "::opaquelocktoken:", Preferences());
        Assert.Null(LockOwner(dep));
        Assert.DoesNotContain(dep, Preferences());
    }
}
