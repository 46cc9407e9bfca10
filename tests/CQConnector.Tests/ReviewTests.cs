/*
 * Tests review comments that are addressed by a local file path rather than by a repository path.
 * The connector maps a file inside the session's working folder, at area/<session>/<repository
 * path>, to its node, and only such files reach the server. Each test writes and uploads such a
 * file, then starts review, adds comments and replies, changes status, and reads the comments back
 * as JSON, with a comment, a status and a replies array for each entry.
 */
using System.Text.Json;
using System.Xml.Linq;

// Review comments: a file of the session's working folder maps to its node.
public class ReviewTests : IClassFixture<WithPackage>
{
    readonly WithPackage server;

    public ReviewTests(WithPackage server) => this.server = server;

    // Writes the file in the working folder at its repository path and uploads it there.
    static string WorkingFile(CQConnectorInterface cq, string s, string folder, string name)
    {
        Assert.NotNull(cq.CRXAddFolder(s, "/content/dam", folder, false));
        // The local path mirrors the repository path inside the session's area, e.g.
        // area/<session>/content/dam/rv1/topic.fm for /content/dam/rv1/topic.fm, which is what
        // lets the review calls find the node from the file.
        string path = Path.Combine(Stand.Root, "area", s, "content/dam", folder, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, "review me");
        // The list names the file by its Windows-form path, the form the connector is given
        // everywhere in these tests.
        string list = Stand.LocalFile("rv/" + folder + ".xml", new XElement("files", new XElement("node", Stand.Win(path))).ToString());
        cq.ClearRenterantData();
        Assert.Equal("/content/dam/" + folder + "/" + name, cq.CRXUploadFile(s, "/content/dam/" + folder, list));
        return Stand.Win(path);
    }

    [Fact]
    public void ReviewCommentsRepliesAndStatus()
    {
        var (cq, s) = server.Connect();
        string file = WorkingFile(cq, s, "rv1", "topic.fm");

        // CQIsUnderReview returns an int rather than a bool: 0 before review starts and 1 after.
        Assert.Equal(0, cq.CQIsUnderReview(s, file));
        Assert.True(cq.CQStartReviewComments(s, file));
        Assert.Equal(1, cq.CQIsUnderReview(s, file));
        // The ampersand checks that text containing XML- or URL-special characters comes back
        // unchanged from CQGetReviewComments.
        Assert.True(cq.CQAddReviewComment(s, file, "first & last"));
        Assert.True(cq.CQAddReviewComment(s, file, "second"));
        // Comment ids are made by the server, so they are read back from the JSON rather than
        // assumed; ids[1] is the "second" comment.
        var ids = JsonDocument.Parse(cq.CQGetReviewComments(s, file)).RootElement.GetProperty("comments").EnumerateArray().Select(c => c.GetProperty("id").GetString()).ToArray();
        Assert.Equal(2, ids.Length);
        Assert.True(cq.CQAddReviewReply(s, file, ids[1], "a reply"));
        Assert.True(cq.CQCommentStatusChange(s, file, ids[1], "resolved"));

        var comments = JsonDocument.Parse(cq.CQGetReviewComments(s, file)).RootElement.GetProperty("comments").EnumerateArray().ToArray();
        Assert.Equal(new[] { "first & last", "second" }, comments.Select(c => c.GetProperty("comment").GetString()));
        Assert.Equal(new[] { "open", "resolved" }, comments.Select(c => c.GetProperty("status").GetString()));
        // Replies hang under their own comment: only the second comment, the one replied to and
        // resolved, has one.
        Assert.Equal(new[] { 0, 1 }, comments.Select(c => c.GetProperty("replies").GetArrayLength()));
        Assert.Equal("a reply", comments[1].GetProperty("replies")[0].GetProperty("comment").GetString());
    }

    [Fact]
    public void UnknownCommentOrFileOutsideTheWorkingFolderFails()
    {
        var (cq, s) = server.Connect();
        string file = WorkingFile(cq, s, "rv2", "topic.fm");
        Assert.True(cq.CQStartReviewComments(s, file));

        // Ids the server does not know make both reply and status change return false, even though
        // review has started on the file.
        Assert.False(cq.CQAddReviewReply(s, file, "no-such-id", "reply"));
        Assert.False(cq.CQCommentStatusChange(s, file, "no-such-id", "resolved"));
        // A file outside the working folder has no node: nothing is asked of the server.
        string outside = Stand.LocalFile("rv/topic.fm", "not in the working folder");
        Assert.False(cq.CQStartReviewComments(s, outside));
        Assert.False(cq.CQAddReviewComment(s, outside, "lost"));
        Assert.Equal(0, cq.CQIsUnderReview(s, outside));
        // For a file without a node the comments query gives an empty string, not null.
        Assert.Equal("", cq.CQGetReviewComments(s, outside));
    }
}
