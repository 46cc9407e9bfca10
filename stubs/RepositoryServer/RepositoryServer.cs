// Stand-in for the content-repository server that the connector keeps the authoring program's files
// in. The real server cannot be had here, so this is a small in-memory repository on Kestrel that
// answers what the client sends (shared/notes/repository-server.md), with Basic auth on every request:
//  - Sling-style JSON: {node}.0.json / .1.json / .infinity.json, property resources, .version.json;
//    file content (also of a version's original rendition); PUT of files; Sling POST (types,
//    properties, mixins, absolute property paths, multi-values, removal, copy and move); DELETE;
//  - WebDAV: LOCK/UNLOCK with Lock-Token under /crx/server/{workspace}/jcr:root{path}, LABEL on a
//    version node, and the repository-descriptors REPORT;
//  - version storage under /jcr:system/jcr:versionStorage, with labels and comments;
//  - /bin/security/authorizables.json and /bin/querybuilder.json;
//  - the extension package's servlets under /bin: publishlistener, referencelistener and
//    fmdita/versioncontrol. Started without the package, these three answer 404.
// Command line: dotnet run --project stubs/RepositoryServer -- --urls http://127.0.0.1:4502 [--without-package]
// In-process:   var app = RepositoryServer.Start("http://127.0.0.1:0", withPackage: true);
//               var url = app.Urls.First(); ... await app.StopAsync(); await app.DisposeAsync();
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public static class RepositoryServer
{
    // Starts the server on url ("http://127.0.0.1:0" picks a free port; app.Urls then holds the
    // bound address). The caller stops it with StopAsync and DisposeAsync.
    public static WebApplication Start(string url, bool withPackage)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls(url);
        builder.WebHost.ConfigureKestrel(options => options.Limits.MaxRequestBodySize = null);
        var app = builder.Build();
        app.Run(new RequestHandler(new Repository(), withPackage).Handle);
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    public static void Main(string[] args)
    {
        string url = "http://127.0.0.1:4502";
        bool withPackage = true;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--urls" && i + 1 < args.Length)
                url = args[++i];
            else if (args[i].StartsWith("--urls="))
                url = args[i]["--urls=".Length..];
            else if (args[i] == "--without-package")
                withPackage = false;
        }
        var app = Start(url, withPackage);
        Console.WriteLine($"Repository stand-in listening on {string.Join(", ", app.Urls)} ({(withPackage ? "with" : "without")} the extension package)");
        app.WaitForShutdown();
    }
}

internal sealed class RequestHandler(Repository repo, bool withPackage)
{
    const string JsonType = "application/json; charset=utf-8";
    const string XmlType = "application/xml; charset=utf-8";
    static readonly XNamespace Dav = "DAV:";
    static readonly JsonSerializerOptions JsonOptions = new()
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };
    static readonly FileExtensionContentTypeProvider MimeTypes = new();

    // Body holds the raw body, or the uploaded file of a multipart form.
    sealed record Request(string Method, string Path, IQueryCollection Query, IFormCollection Form, byte[] Body, string User, string LockToken)
    {
        public string Param(string name) => (Form?[name] is { Count: > 0 } values ? values : Query[name]).FirstOrDefault();
    }

    sealed record Reply(int Status, object Body = null, string ContentType = JsonType, string LockToken = null);

    public async Task Handle(HttpContext context)
    {
        var http = context.Request;
        var target = context.Features.Get<IHttpRequestFeature>().RawTarget;
        if (!target.StartsWith('/'))
            target = http.Path + http.QueryString;
        int query = target.IndexOf('?');
        // The client percent-encodes the path (UTF-8); '+' in a path stays a plus.
        var path = Uri.UnescapeDataString(query < 0 ? target : target[..query]);
        IFormCollection form = null;
        byte[] body;
        using (var buffer = new MemoryStream())
        {
            if (http.Method == "POST" && http.HasFormContentType)
            {
                form = await http.ReadFormAsync();
                if (form.Files.Count > 0)
                    await form.Files[0].CopyToAsync(buffer);
            }
            else
                await http.Body.CopyToAsync(buffer);
            body = buffer.ToArray();
        }
        var request = new Request(http.Method, path, http.Query, form, body, UserOf(http), http.Headers["Lock-Token"].ToString());
        Reply reply;
        lock (repo.Gate)
            reply = Route(request);
        await Write(context.Response, reply);
    }

    string UserOf(HttpRequest http)
    {
        var header = http.Headers.Authorization.ToString();
        if (!header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            return null;
        try
        {
            var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header[6..].Trim()));
            int colon = pair.IndexOf(':');
            return colon > 0 && repo.Passwords.TryGetValue(pair[..colon], out var password) && password == pair[(colon + 1)..] ? pair[..colon] : null;
        }
        catch (FormatException)
        {
            return null;
        }
    }

    static async Task Write(HttpResponse response, Reply reply)
    {
        response.StatusCode = reply.Status;
        if (reply.Status == 401)
            response.Headers.WWWAuthenticate = "Basic realm=\"Sling\"";
        if (reply.LockToken != null)
            response.Headers["Lock-Token"] = reply.LockToken;
        if (reply.Body == null)
            return;
        var bytes = reply.Body as byte[] ?? Encoding.UTF8.GetBytes((string)reply.Body);
        response.ContentType = reply.ContentType;
        response.ContentLength = bytes.Length;
        await response.Body.WriteAsync(bytes);
    }

    static Reply Json(object value, int status = 200) => new(status, JsonSerializer.Serialize(value, JsonOptions));

    static Reply Fail(int status, string detail) =>
        new(status, $"{status} {ReasonPhrases.GetReasonPhrase(status)}: {detail}", "text/plain; charset=utf-8");

    static string MimeType(string path) => MimeTypes.TryGetContentType(path, out var type) ? type : "application/octet-stream";

    Reply Route(Request r)
    {
        // The client's server probe (R43) sends no credentials; only the descriptors are given then.
        if (r.Method == "REPORT")
            return Report(r);
        if (r.User == null)
            return Fail(401, "Basic authentication required");
        if (r.Path.StartsWith("/bin/"))
        {
            return r.Path switch
            {
                "/bin/security/authorizables.json" => Authorizables(r),
                "/bin/querybuilder.json" => QueryBuilder(r),
                "/bin/publishlistener" when withPackage => PublishListener(r),
                "/bin/referencelistener" when withPackage => ReferenceListener(r),
                "/bin/fmdita/versioncontrol" when withPackage => VersionControl(r),
                _ => Fail(404, r.Path),
            };
        }
        if (r.Path.StartsWith("/crx/server/"))
            return WebDav(r);
        return r.Method switch
        {
            "GET" => Get(r.Path),
            "PUT" => Put(r),
            "POST" => Post(r),
            "DELETE" => Delete(r),
            "LABEL" => Label(r),
            _ => Fail(405, r.Method),
        };
    }

    // ---- Node resources (Sling GET, PUT, POST, DELETE) ----

    Reply Get(string path)
    {
        var node = repo.Find(path);
        if (node != null)
            return Repository.Binary(node) is byte[] data ? new Reply(200, data, "application/octet-stream") : Fail(404, "no content at " + path);
        // Strip "selectors.extension" from the last segment, right to left, until a node or property is found.
        int slash = path.LastIndexOf('/');
        string dir = path[..Math.Max(slash, 0)], segment = path[(slash + 1)..];
        for (int dot = segment.LastIndexOf('.'); dot >= 0; dot = dot > 0 ? segment.LastIndexOf('.', dot - 1) : -1)
        {
            string name = segment[..dot], suffix = segment[(dot + 1)..];
            if (name.Length == 0 && dir.Length > 0)
                continue;
            if (repo.Find(dir + "/" + name) is RepoNode target)
                return Render(target, suffix);
            if (repo.Find(dir) is RepoNode owner && owner.Props.TryGetValue(name, out var value) && suffix.EndsWith("json"))
                return Json(Repository.ToJson(owner, 0).Where(p => p.Key == name || p.Key == ":" + name).ToDictionary());
        }
        return Fail(404, path);
    }

    Reply Render(RepoNode node, string suffix)
    {
        var selectors = suffix.Split('.');
        if (selectors[^1] != "json")
            return Fail(404, node.Path + "." + suffix);
        int depth = 0;
        foreach (var selector in selectors[..^1])
        {
            if (selector == "version")
                return VersionList(node);
            if (selector == "infinity")
                depth = -1;
            else if (selector != "tidy" && !int.TryParse(selector, out depth))
                return Fail(404, node.Path + "." + suffix);
        }
        return Json(Repository.ToJson(node, depth));
    }

    // {node}.version.json: the node's versions, newest first (the root version is left out).
    Reply VersionList(RepoNode node)
    {
        var history = repo.HistoryOf(node);
        var versions = (history == null ? [] : Repository.Versions(history)).Reverse().Select(version =>
        {
            var entry = new Dictionary<string, object>
            {
                ["id"] = version.Text("jcr:uuid"),
                ["version"] = version.Name,
                ["comment"] = version.Text("comment") ?? "",
                ["created"] = Repository.FormatDate((DateTimeOffset)version.Props["jcr:created"]),
                ["labels"] = Repository.LabelsOf(version).ToArray(),
            };
            var renditions = version.Path + "/jcr:frozenNode/jcr:content/renditions";
            if (repo.Find(renditions) != null)
                entry["renditionsPath"] = renditions;
            return entry;
        });
        return Json(new { versions });
    }

    Reply Put(Request r)
    {
        int status = repo.WriteFile(r.Path, r.Body, MimeType(r.Path), r.User, out var node);
        if (status >= 300)
            return Fail(status, r.Path);
        // Replacing the content of a versionable file checks in a new version. Without the extension
        // package the client's check-in is this PUT, and its label then goes on that version.
        if (status == 200 && node.Mixins.Contains("mix:versionable"))
            repo.CreateVersion(node, "");
        return Json(new { path = node.Path, status = status == 201 ? "created" : "modified" }, status);
    }

    Reply Post(Request r)
    {
        var node = repo.Find(r.Path);
        if (r.Param(":operation") is "copy" or "move")
            return CopyOrMove(r, node, r.Param(":operation") == "move");
        bool created = node == null;
        if (!created && Repository.LockedByOther(node, r.User))
            return Fail(423, node.Path);
        node ??= repo.Ensure(r.Path, "nt:unstructured");
        foreach (var (key, values) in r.Form ?? FormCollection.Empty)
        {
            if (key == "_charset_" || key.StartsWith(':'))
                continue;
            var name = key.StartsWith("./") ? key[2..] : key;
            var propertyPath = name.StartsWith('/') ? name : (node.Parent == null ? "" : node.Path) + "/" + name;
            var owner = repo.Ensure(Repository.ParentPath(propertyPath), "nt:unstructured");
            if (Repository.LockedByOther(owner, r.User))
                return Fail(423, owner.Path);
            repo.SetProperty(owner, propertyPath[(propertyPath.LastIndexOf('/') + 1)..], values.ToArray());
        }
        return Json(new { path = node.Path, status = created ? "created" : "modified" }, created ? 201 : 200);
    }

    // Sling's :operation=copy|move on the source node: :dest is the new node's path, or its parent
    // when it ends with '/'. A copy gets its own uuids and version histories; a move keeps them.
    Reply CopyOrMove(Request r, RepoNode node, bool move)
    {
        if (node == null || node.Parent == null)
            return Fail(node == null ? 404 : 409, "no source at " + r.Path);
        var dest = r.Param(":dest") ?? "";
        if (dest.EndsWith('/'))
            dest += node.Name;
        var parent = repo.Find(Repository.ParentPath(dest));
        if (!dest.StartsWith('/') || parent == null || repo.Find(dest) != null)
            return Fail(412, $"cannot {(move ? "move" : "copy")} {node.Path} to {dest}");
        if (dest == node.Path || dest.StartsWith(node.Path + "/"))
            return Fail(409, dest + " is inside " + node.Path);
        if (move && node.Descendants().Prepend(node).Any(n => Repository.LockedByOther(n, r.User)))
            return Fail(423, node.Path);
        var name = dest[(dest.LastIndexOf('/') + 1)..];
        if (move)
        {
            node.Parent.Children.Remove(node);
            node.Parent = parent;
            node.Name = name;
            parent.Children.Add(node);
        }
        else
            repo.Copy(node, parent, name);
        return Json(new { path = dest, status = "created" }, 201);
    }

    Reply Delete(Request r)
    {
        var node = repo.Find(r.Path);
        if (node == null || node.Parent == null)
            return Fail(node == null ? 404 : 409, r.Path);
        if (node.Descendants().Prepend(node).Any(n => Repository.LockedByOther(n, r.User)))
            return Fail(423, node.Path);
        var path = node.Path;
        node.Parent.Children.Remove(node);
        foreach (var source in repo.Reviews.Keys.Where(k => k == path || k.StartsWith(path + "/")).ToList())
            repo.Reviews.Remove(source);
        return new Reply(204);
    }

    // ---- WebDAV ----

    // LOCK and UNLOCK on /crx/server/{workspace}/jcr:root{path}.
    Reply WebDav(Request r)
    {
        var rest = r.Path["/crx/server/".Length..];
        var inWorkspace = rest.Contains('/') ? rest[rest.IndexOf('/')..] : "";
        if (inWorkspace != "/jcr:root" && !inWorkspace.StartsWith("/jcr:root/"))
            return Fail(404, r.Path);
        var path = inWorkspace["/jcr:root".Length..];
        var node = repo.Find(path);
        if (node == null)
            return Fail(404, path);
        switch (r.Method)
        {
            case "LOCK":
                if (node.Lock != null)
                    return Fail(423, node.Path);
                // Unlike a WebDAV server under RFC 4918, this stub ignores the request's lockinfo
                // body, Depth and Timeout headers. The server there treats a LOCK without a Depth
                // header as depth infinity and reports the client-supplied owner element. This
                // stub always grants an exclusive write lock, reports depth 0 and an Infinite
                // timeout, and puts the authenticated user name in the owner element.
                node.Lock = new LockInfo(r.User, "opaquelocktoken:" + Repository.NewUuid());
                var discovery = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><D:prop xmlns:D=\"DAV:\"><D:lockdiscovery><D:activelock>"
                    + "<D:locktype><D:write/></D:locktype><D:lockscope><D:exclusive/></D:lockscope><D:depth>0</D:depth>"
                    + $"<D:owner>{SecurityElement.Escape(node.Lock.Owner)}</D:owner><D:timeout>Infinite</D:timeout>"
                    + $"<D:locktoken><D:href>{node.Lock.Token}</D:href></D:locktoken></D:activelock></D:lockdiscovery></D:prop>";
                return new Reply(200, discovery, XmlType, "<" + node.Lock.Token + ">");
            case "UNLOCK":
                // RFC 4918: the header is a Coded-URL, the token in angle brackets.
                if (node.Lock == null || r.LockToken.Trim() != "<" + node.Lock.Token + ">")
                    return Fail(409, "no lock with this token on " + node.Path);
                node.Lock = null;
                return new Reply(204);
            default:
                return Fail(405, r.Method);
        }
    }

    // LABEL on a version node: <D:set|add|remove><D:label-name>L</D:label-name>.
    Reply Label(Request r)
    {
        var version = repo.Find(r.Path);
        if (version?.PrimaryType != "nt:version" || version.Parent.PrimaryType != "nt:versionHistory")
            return Fail(404, "no version at " + r.Path);
        XElement operation;
        try
        {
            // RFC 3253 requires the LABEL body to be a DAV:label element holding one set, add or
            // remove. This stub does not check the root element's name and reads only its first
            // child.
            operation = XDocument.Parse(Encoding.UTF8.GetString(r.Body)).Root.Elements().First();
        }
        catch (Exception e) when (e is XmlException or InvalidOperationException)
        {
            return Fail(400, e.Message);
        }
        var label = operation.Element(Dav + "label-name")?.Value;
        if (string.IsNullOrEmpty(label))
            return Fail(400, "label-name missing");
        var labels = version.Parent.Child("jcr:versionLabels").Props;
        var uuid = version.Text("jcr:uuid");
        var current = labels.GetValueOrDefault(label) as string;
        switch (operation.Name.LocalName)
        {
            case "set":
                labels[label] = uuid;
                break;
            case "add" when current == null || current == uuid:
                labels[label] = uuid;
                break;
            case "remove" when current == uuid:
                labels.Remove(label);
                break;
            default:
                return Fail(409, $"cannot {operation.Name.LocalName} label {label}");
        }
        return new Reply(200);
    }

    Reply Report(Request r)
    {
        if (!Encoding.UTF8.GetString(r.Body).Contains("repositorydescriptors"))
            return Fail(r.User == null ? 401 : 400, "only the repository-descriptors report is supported");
        var xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><dcr:repositorydescriptors-report xmlns:dcr=\"http://www.day.com/jcr/webdav/1.0\">");
        foreach (var (key, value) in repo.Descriptors)
            xml.Append($"<dcr:descriptor><dcr:descriptorkey>{SecurityElement.Escape(key)}</dcr:descriptorkey><dcr:descriptorvalue dcr:type=\"String\">{SecurityElement.Escape(value)}</dcr:descriptorvalue></dcr:descriptor>");
        return new Reply(200, xml.Append("</dcr:repositorydescriptors-report>").ToString(), XmlType);
    }

    // ---- /bin servlets of the repository ----

    Reply Authorizables(Request r)
    {
        var filter = r.Param("filter") ?? "";
        var found = repo.Find("/home").Descendants()
            .Where(n => n.PrimaryType is "rep:User" or "rep:Group" && n.Text("rep:authorizableId").Contains(filter, StringComparison.OrdinalIgnoreCase))
            .Select(n => new
            {
                id = n.Text("rep:authorizableId"),
                principal = n.Text("rep:principalName"),
                type = n.PrimaryType == "rep:User" ? "user" : "group",
                home = n.Path,
                name = n.Text("rep:authorizableId"),
            })
            .ToList();
        return Json(new { authorizables = found, total = found.Count });
    }

    // The query-builder predicates the client builds: path, type, mainasset, fulltext,
    // N_daterange.*, N_group.property(.K_value), orderby=path, p.limit, p.offset, p.hitwriter.
    Reply QueryBuilder(Request r)
    {
        string P(string name) => r.Query[name].FirstOrDefault() ?? "";
        var hits = repo.Find(P("path") is { Length: > 0 } path ? path : "/")?.Descendants() ?? [];
        if (P("type") is { Length: > 0 } type)
            hits = hits.Where(n => n.PrimaryType == type);
        if (P("mainasset") == "true")
            hits = hits.Where(n => !Repository.InsideAsset(n));
        if (P("fulltext") is { Length: > 0 } text)
            hits = hits.Where(n => Repository.ContainsText(n, text));
        foreach (var key in r.Query.Keys.Where(k => Regex.IsMatch(k, @"^(\d+_)?(daterange|group)\.property$")))
        {
            var relPath = P(key);
            var prefix = key[..^"property".Length];
            if (key.Contains("daterange"))
            {
                DateTimeOffset? lower = ParseDate(P(prefix + "lowerBound")), upper = ParseDate(P(prefix + "upperBound"));
                if (lower != null || upper != null)
                    hits = hits.Where(n => Repository.PropertyAt(n, relPath) is DateTimeOffset date && !(date <= lower) && !(date >= upper));
            }
            else
            {
                var values = r.Query.Keys.Where(k => Regex.IsMatch(k, "^" + Regex.Escape(key) + @"\.(\d+_)?value$")).Select(P).Where(v => v.Length > 0).ToHashSet();
                if (values.Count > 0)
                    hits = hits.Where(n => Repository.Strings(Repository.PropertyAt(n, relPath)).Any(values.Contains));
            }
        }
        if (P("orderby") == "path")
            hits = hits.OrderBy(n => n.Path, StringComparer.Ordinal);
        var all = hits.ToList();
        int offset = int.TryParse(P("p.offset"), out var o) ? Math.Max(o, 0) : 0;
        int limit = int.TryParse(P("p.limit"), out var l) ? l : 10;
        var page = all.Skip(offset).Take(limit < 0 ? int.MaxValue : limit).ToList();
        bool full = P("p.hitwriter") == "full";
        var hitJson = page.Select(n => full
            ? Repository.ToJson(n, 0).Prepend(new("jcr:path", n.Path)).ToDictionary()
            : new Dictionary<string, object> { ["path"] = n.Path, ["name"] = n.Name });
        return Json(new { success = true, results = page.Count, total = all.Count, more = offset + page.Count < all.Count, offset, hits = hitJson });
    }

    static DateTimeOffset? ParseDate(string text) =>
        DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var date) ? date : null;

    // ---- The extension package's servlets ----

    Reply PublishListener(Request r)
    {
        var operation = r.Param("operation") ?? r.Param(":operation");
        switch (operation)
        {
            case null:
                return Json(new { status = "ok", servlet = "publishlistener" });
            case "REVIEWSTATUS":
                string[] topics;
                try
                {
                    topics = JsonSerializer.Deserialize<string[]>(r.Param("topics") ?? "") ?? [];
                }
                catch (JsonException e)
                {
                    return Fail(400, e.Message);
                }
                return Json(topics.Select(t => repo.Reviews.TryGetValue(t, out var review) ? review.UnderReview : 0));
            case "SEARCH_EX":
                return Search(r);
        }
        var source = r.Param("source") ?? "";
        if (repo.Find(source) == null)
            return Fail(404, "no node at " + source);
        var record = repo.ReviewOf(source);
        var comment = record.Comments.Find(c => c.Id == r.Param("commentId"));
        switch (operation)
        {
            case "COMMENTS":
                return Json(record);
            case "REVIEW":
                record.UnderReview = 1;
                return Json(record);
            case "ADDCOMMENT":
                comment = new ReviewComment { Id = repo.NextReviewId("c"), Author = r.User, Comment = r.Param("comment") ?? "", Status = "open", Created = Repository.FormatDate(DateTimeOffset.Now), Replies = new() };
                record.Comments.Add(comment);
                return Json(new { id = comment.Id });
            case "ADDREPLY" when comment != null:
                var reply = new ReviewComment { Id = repo.NextReviewId("r"), Author = r.User, Comment = r.Param("reply") ?? "", Created = Repository.FormatDate(DateTimeOffset.Now) };
                comment.Replies.Add(reply);
                return Json(new { id = reply.Id });
            case "COMMENTSTATUSCHANGE" when comment != null:
                comment.Status = r.Param("status") ?? comment.Status;
                return Json(comment);
            case "ADDREPLY" or "COMMENTSTATUSCHANGE":
                return Fail(404, "no comment " + r.Param("commentId"));
            default:
                return Fail(400, "unknown operation " + operation);
        }
    }

    // SEARCH_EX: paths of the files under path whose text matches, or whose attribute equals a value.
    Reply Search(Request r)
    {
        var files = (repo.Find(r.Param("path") is { Length: > 0 } path ? path : "/")?.Descendants() ?? [])
            .Where(n => n.IsFile && !Repository.InsideAsset(n));
        var name = r.Param("attrname")?.Trim();
        var value = r.Param("attrvalue")?.Trim();
        files = string.IsNullOrEmpty(name)
            ? files.Where(n => Repository.ContainsText(n, r.Param("text") ?? ""))
            : files.Where(n => new[] { "", "jcr:content/", "jcr:content/metadata/" }.Any(at => Repository.Strings(Repository.PropertyAt(n, at + name)).Contains(value)));
        return Json(files.Select(n => n.Path));
    }

    // Check-in: stores the file like PUT, then makes a version carrying the comment.
    Reply ReferenceListener(Request r)
    {
        var path = r.Param("path");
        if (r.Method != "POST" || r.Param("operation") != "postdita" || r.Form?.Files["file"] == null || string.IsNullOrEmpty(path))
            return Fail(400, "expected a multipart POST with operation=postdita, path and file");
        int status = repo.WriteFile(path, r.Body, MimeType(path), r.User, out var node);
        if (status >= 300)
            return Fail(status, path);
        var version = r.Param("createrev") == "true" ? repo.CreateVersion(node, r.Param("comment")) : null;
        return Json(new { status = "success", path = node.Path, version = version?.Name });
    }

    // lockstatus, lockfile, unlockfile and setVersionLabel. The client casts every lockstatus value
    // to a string, so isOwner is "true"/"false" there.
    Reply VersionControl(Request r)
    {
        var operation = r.Param("operation");
        var path = r.Param("filePath") ?? r.Param("files") ?? "";
        var node = repo.Find(path);
        if (node == null)
            return operation == "lockstatus" ? Json(new { status = "error", message = "no node at " + path }) : Fail(404, "no node at " + path);
        switch (operation)
        {
            case "lockstatus":
                var owner = node.Lock?.Owner ?? "";
                return Json(new { status = node.Lock == null ? "unlocked" : "locked", owner, currentuser = r.User, isOwner = owner == r.User ? "true" : "false" });
            case "lockfile" or "unlockfile" when Repository.LockedByOther(node, r.User):
                return Fail(423, node.Path);
            case "lockfile":
                node.Lock ??= new LockInfo(r.User, "opaquelocktoken:" + Repository.NewUuid());
                return Json(new { status = "locked", path = node.Path, owner = r.User });
            case "unlockfile":
                node.Lock = null;
                return Json(new { status = "unlocked", path = node.Path });
            case "setVersionLabel":
                var history = repo.HistoryOf(node);
                var label = r.Param("label");
                if (history == null || string.IsNullOrEmpty(label))
                    return Fail(409, "no version history or no label for " + node.Path);
                history.Child("jcr:versionLabels").Props[label] = node.Text("jcr:baseVersion");
                return Json(new { status = "success", path = node.Path, label });
            default:
                return Fail(400, "unknown operation " + operation);
        }
    }
}
