using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.AspNetCore.Builder;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// What the tests share: a scratch folder handed to the connector in the Windows form its host uses
// (APPDATA and TEMP point into it), and the repository-server stand-in started in-process.
public static class Stand
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "cqtests-" + Environment.ProcessId);
    static int sessions;

    [ModuleInitializer]
    internal static void Init()
    {
        Directory.CreateDirectory(Path.Combine(Root, "temp"));
        Environment.SetEnvironmentVariable("APPDATA", Win(Path.Combine(Root, "appdata")));
        Environment.SetEnvironmentVariable("TEMP", Win(Path.Combine(Root, "temp")));
    }

    public static string Win(string path) => path.Replace('/', '\\');

    public static string Unix(string path) => path.Replace('\\', '/');

    // Writes a local file under the scratch folder and gives its Windows-form path.
    public static string LocalFile(string relativePath, string text)
    {
        string path = Path.Combine(Root, "files", relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        return Win(path);
    }

    public static string NewSessionName() => "session" + Interlocked.Increment(ref sessions);
}

// One repository-server stand-in for a test class; IClassFixture<WithPackage> or <WithoutPackage>.
public abstract class Server : IDisposable
{
    readonly WebApplication app;
    public readonly string Url;

    protected Server(bool withPackage)
    {
        app = RepositoryServer.Start("http://127.0.0.1:0", withPackage);
        Url = app.Urls.First();
    }

    // A connector logged in as the user, with a fresh session name and user area.
    public (CQConnectorInterface cq, string session) Connect(string user = "admin")
    {
        var cq = new CQConnectorInterface();
        string session = Stand.NewSessionName();
        Assert.True(cq.CreateCRXSession(session, Url + "/crx/server", user, user, "crx.default", Stand.Win(Path.Combine(Stand.Root, "area"))));
        return (cq, session);
    }

    // Reads what the server holds, as the given user, apart from the connector.
    public HttpResponseMessage Send(HttpMethod method, string path, string user = "admin")
    {
        using var client = new HttpClient();
        var request = new HttpRequestMessage(method, Url + path);
        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + user)));
        return client.Send(request);
    }

    public string Get(string path) => Send(HttpMethod.Get, path).Content.ReadAsStringAsync().Result;

    public void Dispose()
    {
        app.StopAsync().GetAwaiter().GetResult();
        app.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }
}

public sealed class WithPackage : Server { public WithPackage() : base(true) { } }

public sealed class WithoutPackage : Server { public WithoutPackage() : base(false) { } }
