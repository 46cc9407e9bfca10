// The in-memory content tree behind the repository stand-in: nodes with their properties, locks,
// version histories under /jcr:system/jcr:versionStorage, users, and the review records of the
// extension package. Callers hold Gate while they read or change anything here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

internal sealed class RepoNode
{
    public string Name = "";
    public RepoNode Parent;
    public string PrimaryType;
    public readonly List<string> Mixins = new();
    // Values are string, string[], long, bool, DateTimeOffset or byte[] (a binary).
    public readonly Dictionary<string, object> Props = new();
    public readonly List<RepoNode> Children = new();
    public LockInfo Lock;

    public string Path => Parent == null ? "/" : (Parent.Parent == null ? "" : Parent.Path) + "/" + Name;
    public bool IsFile => PrimaryType is "dam:Asset" or "nt:file";
    public RepoNode Child(string name) => Children.Find(c => c.Name == name);
    public RepoNode ChildOrAdd(string name, string type) => Child(name) ?? Add(name, type);

    public RepoNode Add(string name, string type)
    {
        var node = new RepoNode { Name = name, Parent = this };
        Children.Add(node);
        Repository.SetType(node, type);
        return node;
    }

    public IEnumerable<RepoNode> Descendants()
    {
        foreach (var child in Children)
        {
            yield return child;
            foreach (var node in child.Descendants())
                yield return node;
        }
    }

    public string Text(string name) => Props.TryGetValue(name, out var value) ? value as string : null;
}

internal sealed record LockInfo(string Owner, string Token);

internal sealed class Review
{
    public string Source { get; set; }
    public int UnderReview { get; set; }
    public List<ReviewComment> Comments { get; set; } = new();
}

internal sealed class ReviewComment
{
    public string Id { get; set; }
    public string Author { get; set; }
    public string Comment { get; set; }
    public string Status { get; set; }
    public string Created { get; set; }
    public List<ReviewComment> Replies { get; set; }
}

internal sealed class Repository
{
    public const string VersionStorage = "/jcr:system/jcr:versionStorage";
    static readonly HashSet<string> TypesWithCreated = new() { "nt:folder", "sling:Folder", "sling:OrderedFolder", "nt:file", "dam:Asset", "nt:version" };
    static readonly HashSet<string> ProtectedProps = new() { "jcr:uuid", "jcr:created", "jcr:baseVersion", "jcr:versionHistory", "jcr:predecessors", "jcr:isCheckedOut", "jcr:lockOwner", "jcr:lockIsDeep" };

    public readonly object Gate = new();
    public readonly RepoNode Root = new() { PrimaryType = "rep:root" };
    public readonly Dictionary<string, string> Passwords = new() { ["admin"] = "admin", ["author"] = "author" };
    public readonly Dictionary<string, Review> Reviews = new();
    public readonly Dictionary<string, string> Descriptors = new()
    {
        ["jcr.specification.name"] = "Content Repository for Java Technology API",
        ["jcr.specification.version"] = "2.0",
        ["jcr.repository.name"] = "In-memory repository stand-in",
        ["option.locking.supported"] = "true",
        ["option.versioning.supported"] = "true",
    };
    int _nextReviewId;

    public Repository()
    {
        Root.Props["sling:resourceType"] = "sling:redirect";
        Root.Props["sling:target"] = "/index.html";
        Ensure("/content", "sling:Folder");
        Ensure("/content/dam", "sling:OrderedFolder").Add("jcr:content", "nt:unstructured");
        foreach (var user in Passwords.Keys)
        {
            var home = Ensure($"/home/users/{user[0]}/{user}", "rep:AuthorizableFolder");
            SetType(home, "rep:User");
            home.Props["rep:authorizableId"] = user;
            home.Props["rep:principalName"] = user;
            home.Add("preferences", "nt:unstructured");
        }
        var everyone = Ensure("/home/groups/e/everyone", "rep:AuthorizableFolder");
        SetType(everyone, "rep:Group");
        everyone.Props["rep:authorizableId"] = "everyone";
        everyone.Props["rep:principalName"] = "everyone";
        everyone.Add("preferences", "nt:unstructured");
        Ensure("/jcr:system", "rep:system");
        Ensure(VersionStorage, "rep:versionStorage");
    }

    public static string NewUuid() => Guid.NewGuid().ToString();

    // The Sling date format the client parses: "EEE MMM dd yyyy HH:mm:ss 'GMT'Z".
    public static string FormatDate(DateTimeOffset date) =>
        date.ToString("ddd MMM dd yyyy HH:mm:ss", CultureInfo.InvariantCulture) + " GMT" + date.ToString("zzz", CultureInfo.InvariantCulture).Replace(":", "");

    public static string ParentPath(string path)
    {
        int slash = path.LastIndexOf('/');
        return slash <= 0 ? "/" : path[..slash];
    }

    public static void SetType(RepoNode node, string type)
    {
        node.PrimaryType = type;
        if (TypesWithCreated.Contains(type) && !node.Props.ContainsKey("jcr:created"))
            node.Props["jcr:created"] = DateTimeOffset.Now;
    }

    public static bool LockedByOther(RepoNode node, string user) => node.Lock != null && node.Lock.Owner != user;

    public RepoNode Find(string path)
    {
        var node = Root;
        // Segments are matched literally: ".", ".." and same-name indexes such as "[2]" are not
        // resolved, unlike in a JCR repository.
        foreach (var name in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
            if ((node = node.Child(name)) == null)
                return null;
        return node;
    }

    // Returns the node at path, creating it and any missing ancestors with the given type.
    public RepoNode Ensure(string path, string type)
    {
        var node = Root;
        foreach (var name in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
            node = node.ChildOrAdd(name, type);
        return node;
    }

    // Sling POST semantics for one parameter: empty removes, repeated names give a multi-value.
    public void SetProperty(RepoNode node, string name, string[] values)
    {
        values = values.Where(v => !string.IsNullOrEmpty(v)).ToArray();
        if (name == "jcr:primaryType")
        {
            if (values.Length > 0)
                SetType(node, values[0]);
        }
        else if (name == "jcr:mixinTypes")
        {
            foreach (var mixin in values)
                AddMixin(node, mixin);
        }
        else if (ProtectedProps.Contains(name))
        {
            // Protected properties are maintained by the repository itself.
        }
        else if (values.Length == 0)
            node.Props.Remove(name);
        else if (values.Length == 1 && !(node.Props.GetValueOrDefault(name) is string[]))
            node.Props[name] = values[0];
        else
            node.Props[name] = values;
    }

    public void AddMixin(RepoNode node, string mixin)
    {
        if (!node.Mixins.Contains(mixin))
            node.Mixins.Add(mixin);
        if (mixin is "mix:referenceable" or "mix:versionable" && !node.Props.ContainsKey("jcr:uuid"))
            node.Props["jcr:uuid"] = NewUuid();
        if (mixin != "mix:versionable" || node.Props.ContainsKey("jcr:versionHistory"))
            return;
        var historyId = NewUuid();
        var history = Ensure(HistoryParentPath(historyId), "rep:versionStorage").Add(historyId, "nt:versionHistory");
        history.Props["jcr:uuid"] = historyId;
        history.Props["jcr:versionableUuid"] = node.Props["jcr:uuid"];
        var rootVersion = history.Add("jcr:rootVersion", "nt:version");
        rootVersion.Props["jcr:uuid"] = NewUuid();
        rootVersion.Add("jcr:frozenNode", "nt:frozenNode");
        history.Add("jcr:versionLabels", "nt:versionLabels");
        node.Props["jcr:versionHistory"] = historyId;
        node.Props["jcr:baseVersion"] = rootVersion.Props["jcr:uuid"];
        node.Props["jcr:predecessors"] = new[] { (string)rootVersion.Props["jcr:uuid"] };
    }

    // Copies the subtree under parent as name. The copy gets new uuids, creation dates and version
    // histories (through AddMixin); locks are not copied.
    public RepoNode Copy(RepoNode source, RepoNode parent, string name)
    {
        var copy = parent.Add(name, source.PrimaryType);
        foreach (var (key, value) in source.Props)
            if (!ProtectedProps.Contains(key))
                copy.Props[key] = value;
        foreach (var mixin in source.Mixins)
            AddMixin(copy, mixin);
        foreach (var child in source.Children)
            Copy(child, copy, child.Name);
        return copy;
    }

    static string HistoryParentPath(string id) => $"{VersionStorage}/{id[..2]}/{id[2..4]}/{id[4..6]}";

    public RepoNode HistoryOf(RepoNode node) =>
        node.Text("jcr:versionHistory") is string id ? Find($"{HistoryParentPath(id)}/{id}") : null;

    public static IEnumerable<RepoNode> Versions(RepoNode history) =>
        history.Children.Where(c => c.PrimaryType == "nt:version" && c.Name != "jcr:rootVersion");

    // Checks in the node's current state as a new version (1.0, 1.1, ...) and moves the base version to it.
    public RepoNode CreateVersion(RepoNode node, string comment)
    {
        AddMixin(node, "mix:versionable");
        var history = HistoryOf(node);
        var version = history.Add("1." + Versions(history).Count(), "nt:version");
        var uuid = NewUuid();
        version.Props["jcr:uuid"] = uuid;
        version.Props["jcr:predecessors"] = new[] { node.Text("jcr:baseVersion") };
        version.Props["comment"] = comment ?? "";
        Freeze(node, version, "jcr:frozenNode");
        node.Props["jcr:baseVersion"] = uuid;
        node.Props["jcr:predecessors"] = new[] { uuid };
        return version;
    }

    static void Freeze(RepoNode source, RepoNode parent, string name)
    {
        var frozen = parent.Add(name, "nt:frozenNode");
        frozen.Props["jcr:frozenPrimaryType"] = source.PrimaryType;
        if (source.Mixins.Count > 0)
            frozen.Props["jcr:frozenMixinTypes"] = source.Mixins.ToArray();
        foreach (var (key, value) in source.Props)
            if (key is not ("jcr:versionHistory" or "jcr:baseVersion" or "jcr:predecessors"))
                frozen.Props[key == "jcr:uuid" ? "jcr:frozenUuid" : key] = value;
        foreach (var child in source.Children)
            Freeze(child, frozen, child.Name);
    }

    public static IEnumerable<string> LabelsOf(RepoNode version)
    {
        var labels = version.Parent.Child("jcr:versionLabels");
        return labels.Props.Where(p => p.Key != "jcr:primaryType" && (p.Value as string) == version.Text("jcr:uuid")).Select(p => p.Key);
    }

    // Creates a dam:Asset (original rendition plus metadata) or replaces its binary. Returns the HTTP status.
    public int WriteFile(string path, byte[] data, string mimeType, string user, out RepoNode node)
    {
        node = Find(path);
        int status = 200;
        if (node == null)
        {
            var parent = Find(ParentPath(path));
            if (parent == null || path == "/")
                return 409;
            node = parent.Add(path[(path.LastIndexOf('/') + 1)..], "dam:Asset");
            node.Props["jcr:createdBy"] = user;
            status = 201;
        }
        else if (!node.IsFile)
            return 409;
        else if (LockedByOther(node, user))
            return 423;
        var now = DateTimeOffset.Now;
        var content = node.ChildOrAdd("jcr:content", node.PrimaryType == "dam:Asset" ? "dam:AssetContent" : "nt:resource");
        var resource = content;
        if (node.PrimaryType == "dam:Asset")
        {
            resource = content.ChildOrAdd("renditions", "nt:folder").ChildOrAdd("original", "nt:file").ChildOrAdd("jcr:content", "nt:resource");
            content.ChildOrAdd("metadata", "nt:unstructured").Props["dc:format"] = mimeType;
            content.Props["jcr:lastModified"] = now;
            content.Props["jcr:lastModifiedBy"] = user;
        }
        resource.Props["jcr:data"] = data;
        resource.Props["jcr:mimeType"] = mimeType;
        resource.Props["jcr:lastModified"] = now;
        resource.Props["jcr:lastModifiedBy"] = user;
        return status;
    }

    // The binary of a file, of a rendition, or of a frozen copy of either.
    public static byte[] Binary(RepoNode node)
    {
        if (node.Props.GetValueOrDefault("jcr:data") is byte[] data)
            return data;
        var content = node.Child("jcr:content");
        if (content == null)
            return null;
        if (content.Props.GetValueOrDefault("jcr:data") is byte[] contentData)
            return contentData;
        var original = content.Child("renditions")?.Child("original");
        return original == null ? null : Binary(original);
    }

    // Sling JSON of a node down to depth levels of children (-1 for all).
    public static Dictionary<string, object> ToJson(RepoNode node, int depth)
    {
        var json = new Dictionary<string, object> { ["jcr:primaryType"] = node.PrimaryType };
        if (node.Mixins.Count > 0)
            json["jcr:mixinTypes"] = node.Mixins.ToArray();
        foreach (var (key, value) in node.Props)
        {
            if (value is byte[] binary)
                json[":" + key] = (long)binary.Length;
            else
                json[key] = value is DateTimeOffset date ? FormatDate(date) : value;
        }
        // jcr:isCheckedOut shows the lock, not JCR versioning state: the client reads it as "checked out".
        if (node.Lock != null)
        {
            json["jcr:lockOwner"] = node.Lock.Owner;
            json["jcr:lockIsDeep"] = false;
            json["jcr:isCheckedOut"] = true;
        }
        else if (node.Mixins.Contains("mix:versionable"))
            json["jcr:isCheckedOut"] = false;
        if (depth != 0)
            foreach (var child in node.Children)
                json[child.Name] = ToJson(child, depth - 1);
        return json;
    }

    // Property value at a path relative to the node, such as "jcr:content/metadata/dc:format".
    public static object PropertyAt(RepoNode node, string relPath)
    {
        var parts = relPath.Split('/', StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < parts.Length - 1 && node != null; i++)
            node = node.Child(parts[i]);
        return node == null || parts.Length == 0 ? null : node.Props.GetValueOrDefault(parts[^1]);
    }

    public static IEnumerable<string> Strings(object value) => value switch
    {
        null => Array.Empty<string>(),
        string[] values => values,
        DateTimeOffset date => new[] { FormatDate(date) },
        byte[] => Array.Empty<string>(),
        bool flag => new[] { flag ? "true" : "false" },
        _ => new[] { Convert.ToString(value, CultureInfo.InvariantCulture) },
    };

    // Case-insensitive text search over the node's name and strings and its jcr:content subtree,
    // including binaries that look like text (no NUL byte).
    public static bool ContainsText(RepoNode node, string text)
    {
        var content = node.Child("jcr:content");
        var nodes = new[] { node }.Concat(content == null ? Array.Empty<RepoNode>() : new[] { content }.Concat(content.Descendants()));
        return node.Name.Contains(text, StringComparison.OrdinalIgnoreCase)
            || nodes.SelectMany(n => n.Props.Values).Any(value => value is byte[] data
                ? Array.IndexOf(data, (byte)0) < 0 && Encoding.UTF8.GetString(data).Contains(text, StringComparison.OrdinalIgnoreCase)
                : Strings(value).Any(s => s.Contains(text, StringComparison.OrdinalIgnoreCase)));
    }

    public static bool InsideAsset(RepoNode node)
    {
        for (var parent = node.Parent; parent != null; parent = parent.Parent)
            if (parent.PrimaryType == "dam:Asset")
                return true;
        return false;
    }

    public Review ReviewOf(string path) =>
        Reviews.TryGetValue(path, out var review) ? review : Reviews[path] = new Review { Source = path };

    public string NextReviewId(string prefix) => prefix + ++_nextReviewId;
}
