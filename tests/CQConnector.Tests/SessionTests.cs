/*
 * Tests connector-wide behaviour: login and logout, server checks, where the working folder goes,
 * proxy settings, upload and naming settings, missing-file and internal-error reporting per file,
 * and logging. Some settings outlive the connector instance that set them (the proxy type is a
 * static field), so tests that change them reset them in finally blocks. Test parallelization is
 * off for the assembly, so these changes cannot reach tests running at the same time.
 */
using System.Reflection;
using System.Xml.Linq;

// Session, settings and error reporting.
public class SessionTests(WithPackage server) : IClassFixture<WithPackage>
{
    /// <summary>
    /// Windows-form user area passed to Login by default; each session gets a subfolder named after
    /// the session.
    /// </summary>
    static readonly string Area = Stand.Win(Path.Combine(Stand.Root, "session"));

    // A server URL at a local port where nothing listens.
    const string Closed = "http://127.0.0.1:1/crx/server";

    /// <summary>
    /// area ?? Area: null picks the default above, while an empty string is passed through
    /// unchanged, which is how the test reaches the APPDATA fallback.
    /// </summary>
    static bool Login(CQConnectorInterface cq, string session, string url, string user, string password, string area = null) =>
        cq.CreateCRXSession(session, url, user, password, "crx.default", area ?? Area);

    [Fact]
    public void LogsInWorksAndLogsOut()
    {
        var cq = new CQConnectorInterface();
        // True for the running server, false for port 1, where nothing listens.
        Assert.True(cq.CheckIfServerIsRunning(server.Url + "/crx/server"));
        Assert.False(cq.CheckIfServerIsRunning(Closed));

        string s = Stand.NewSessionName();
        Assert.True(Login(cq, s, server.Url + "/crx/server", "admin", "admin"));
        // The data folder is the area, a backslash and the session name, e.g. <Area>\session3, and
        // it is created on disk at login.
        Assert.Equal(Area + "\\" + s, cq.GetCQApplicationDataDir(s));
        Assert.True(Directory.Exists(Stand.Unix(cq.GetCQApplicationDataDir(s))));
        // The returned URL is the server's base, without the /crx/server suffix passed at login.
        Assert.Equal(server.Url, cq.CQGetServerURL(s));
        Assert.True(cq.CRXSessionRefresh(s));
        Assert.True(cq.CRXNodeRefresh(s, "/content/dam"));
        // Refreshing a node that does not exist returns false.
        Assert.False(cq.CRXNodeRefresh(s, "/content/dam/session-none"));
        Assert.True(CQConnectorInterface.CQIsCustomPackageInstalled(s));
        Assert.True(cq.CQShouldIgnoreLockTokens(s, "/content/dam"));

        // After logout, calls on the session fail quietly, giving false and null, and leave an
        // error message that stays until ClearRenterantData empties it.
        cq.CRXSessionLogout(s);
        Assert.False(cq.CRXIsNode(s, "/content/dam"));
        Assert.Null(cq.GetChildrenNode(s, "/content/dam"));
        Assert.NotEmpty(cq.GetErrorMessage());
        cq.ClearRenterantData();
        Assert.Empty(cq.GetErrorMessage());

        // An empty user area puts the working folder under the default one, in APPDATA.
        string s2 = Stand.NewSessionName();
        Assert.True(Login(cq, s2, server.Url + "/crx/server", "author", "author", ""));
        // Without a session argument the data folder is the default one, under the APPDATA that
        // Stand points into the scratch folder.
        Assert.StartsWith(Stand.Win(Path.Combine(Stand.Root, "appdata")), cq.GetCQApplicationDataDir());
        Assert.True(Directory.Exists(Stand.Unix(cq.GetCQApplicationDataDir() + "\\" + s2)));
    }

    [Fact]
    public void LoginFailsOnAWrongPasswordButNotForAUserWithoutAHome()
    {
        var cq = new CQConnectorInterface();
        Assert.False(Login(cq, Stand.NewSessionName(), server.Url + "/crx/server", "admin", "wrong"));

        // Deletes author's home node on the server; login must still succeed, and the session can
        // still read /content/dam.
        server.Send(HttpMethod.Delete, "/home/users/a/author");
        string s = Stand.NewSessionName();
        Assert.True(Login(cq, s, server.Url + "/crx/server", "author", "author"));
        Assert.True(cq.CRXIsNode(s, "/content/dam"));
    }

    [Fact]
    public void ProxyReachesTheRequests()
    {
        var cq = new CQConnectorInterface();
        // The server URL is a closed port: only a proxy can carry the login to the stand-in.
        string port = new Uri(server.Url).Port.ToString();
        try
        {
            // A null proxy type, or an empty host, leaves the login to the closed URL failing;
            // only the full setting below carries it.
            cq.SetupProxySettings(null, "127.0.0.1", port);
            cq.SetupProxySettings("http", "", port);
            Assert.False(Login(cq, Stand.NewSessionName(), Closed, "admin", "admin"));

            cq.SetupProxySettings("http", "127.0.0.1", port);
            string s = Stand.NewSessionName();
            Assert.True(Login(cq, s, Closed, "admin", "admin"));
            Assert.True(cq.CRXIsNode(s, "/content/dam"));
        }
        finally
        {
            // No call of the connector takes a proxy away again; later tests need none.
            typeof(MyHttpClient).GetField("m_proxyType", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "");
        }
    }

    // A folder upload on one thread: a refused name and a file locked by another user are reported,
    // with the messages set, against the folder's first local file.
    [Fact]
    public void UploadTakesTheSettingsAndReportsPerFile()
    {
        var (cq, s) = server.Connect();
        string folder = BrowseCases.Folder(server, "session-upload", "locked.fm");
        BrowseCases.Call(server, "LOCK", "/crx/server/crx.default/jcr:root" + folder + "/locked.fm", "author");
        string main = Stand.LocalFile("session/main.fm", "main"), other = Stand.LocalFile("session/other.fm", "other");
        // Only the first node names a target folder; the later nodes land in the same folder,
        // since their reports carry that folder's path.
        string list = Stand.LocalFile("session/folder.xml", $"<root><node target=\"{folder}\">{main}</node>"
            + $"<node>{Stand.LocalFile("session/bad name.fm", "bad")}</node><node>{Stand.LocalFile("session/locked.fm", "mine")}</node></root>");
        try
        {
            // Restored in finally to 40 threads and allowed characters (0, null), so later tests
            // use the connector's usual upload settings.
            cq.SetMaxThreads(0);
            // With '._' allowed, "bad name.fm" is refused for its space.
            cq.SetAllowedChar(2, "._");
            cq.SetNodeNameHasInvalidCharsMsg("name refused");
            cq.SetNodeIsLockedMsg(" is locked");

            // The upload still returns the first file's repository path, although two of the other
            // files fail.
            Assert.Equal(folder + "/main.fm", cq.CRXUploadFolder(s, list));
        }
        finally
        {
            cq.SetMaxThreads(40);
            cq.SetAllowedChar(0, null);
        }
        // Both problems are filed under main: the refused name followed by its message in
        // parentheses, the locked file with the locked message appended.
        Assert.Equal(new[] { folder + "/bad name.fm (name refused)", folder + "/locked.fm is locked" }, cq.GetMissingFileAlert(main).Split('\n', StringSplitOptions.RemoveEmptyEntries).Order());
        // For main both the empty-list check and the error status are false; for other and for the
        // no-argument form both are true.
        Assert.Equal((false, true, true), (cq.IsMissingFileListEmpty(main), cq.IsMissingFileListEmpty(other), cq.IsMissingFileListEmpty()));
        Assert.Equal((false, true, true), (cq.GetNodeInternalErrorStatus(main), cq.GetNodeInternalErrorStatus(other), cq.GetNodeInternalErrorStatus()));

        cq.ClearRenterantData();
        Assert.True(cq.IsMissingFileListEmpty(main));
        Assert.Empty(cq.GetMissingFileAlert(main));
    }

    // The missing-file message in the dependents listing, the explicit lock menus in checkout,
    // and the paths a download of marked nodes brought new.
    [Fact]
    public void DependentsCheckoutAndDownloadTakeTheSettings()
    {
        var (cq, s) = server.Connect();
        string folder = BrowseCases.Folder(server, "session-deps", "a.fm", "b.fm", "c.fm");
        // Writes b.fm's fmDependents directly on the server: a.fm exists, gone.fm does not.
        BrowseCases.Call(server, "POST", folder + "/b.fm/jcr:content", "admin", "fmDependents", "a.fm", "fmDependents", "gone.fm");

        cq.SetMissingFileMessage("(not on the server)");
        var listed = XDocument.Load(Stand.Unix(cq.CRXNodeShowDependents(s, folder + "/b.fm", true))).Root.Elements("node");
        // The absent dependent's serverpath is the message set just above.
        Assert.Equal(new[] { "(not on the server)", folder + "/a.fm" }, listed.Select(n => (string)n.Attribute("serverpath")).Order());

        try
        {
            // With explicit lock menus on, checkout of a.fm takes no lock; once they are off,
            // checkout of b.fm leaves admin as its lock owner.
            cq.SetExplicitLockUnlockMenus(true);
            cq.ClearRenterantData();
            Assert.NotNull(cq.CRXNodeCheckout(s, folder + "/a.fm", false));
            Assert.DoesNotContain("jcr:lockOwner", server.Get(folder + "/a.fm.0.json"));
        }
        finally
        {
            cq.SetExplicitLockUnlockMenus(false);
        }
        cq.ClearRenterantData();
        Assert.NotNull(cq.CRXNodeCheckout(s, folder + "/b.fm", false));
        Assert.Contains("\"jcr:lockOwner\":\"admin\"", server.Get(folder + "/b.fm.0.json"));

        cq.ClearRenterantData();
        cq.CQMarkNodeForOperation(s, folder + "/c.fm", true, false);
        cq.CQDownloadAllNodes(s);
        // The static new-node list holds only c.fm, the one node the download of marked nodes
        // brought.
        Assert.Equal(new[] { folder + "/c.fm" }, CQConnectorInterface.GetNewNodeSetAsStringList());
    }

    [Fact]
    public void LoggingCanBeTurnedOff()
    {
        var (cq, s) = server.Connect();
        var log = new FileInfo(Stand.Unix(cq.GetCQApplicationDataDir() + "\\cqconnectorj.log"));
        // Measures how much the log grows over one GetChildrenNode call with logging set as given,
        // then turns logging back on, so it is left on whichever case ran.
        long Grows(bool logging)
        {
            cq.SetLogging(logging);
            log.Refresh();
            long before = log.Length;
            cq.GetChildrenNode(s, "/content/dam");
            cq.SetLogging(true);
            log.Refresh();
            return log.Length - before;
        }
        Assert.Equal(0, Grows(false));
        Assert.True(Grows(true) > 0);
    }
}

public class SessionWithoutPackageTests(WithoutPackage server) : IClassFixture<WithoutPackage>
{
    [Fact]
    public void TellsThePackageIsMissing()
    {
        var (cq, s) = server.Connect();
        // Without the package both the package check and the lock-token check return false.
        Assert.False(CQConnectorInterface.CQIsCustomPackageInstalled(s));
        Assert.False(cq.CQShouldIgnoreLockTokens(s, "/content/dam"));
    }
}
