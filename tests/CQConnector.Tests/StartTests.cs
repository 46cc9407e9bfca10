// The program's own start, CQConnectorTest.main, run against the stand-in.
public class StartTests : IClassFixture<WithPackage>
{
    readonly WithPackage server;

    public StartTests(WithPackage server) => this.server = server;

    [Fact]
    public void MainLogsInAndUploadsTheFile()
    {
        string local = Stand.LocalFile("start/book.fm", "start bytes");

        CQConnectorTest.main(new[] { server.Url + "/crx/server", "admin", "admin", "/content/dam/book.fm", local });

        Assert.Equal("start bytes", server.Get("/content/dam/book.fm"));
        // The session made its working folder under the default user area.
        Assert.True(Directory.Exists(Stand.Unix(new CQConnectorInterface().GetCQApplicationDataDir("aemserver"))));
    }
}
