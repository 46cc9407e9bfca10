using java.util;
using java.util.concurrent;
using java.util.concurrent.atomic;

/// <summary>
/// Interface CQ Connector
/// </summary>
public partial class CQConnectorInterface : java.lang.Object
{
    public static readonly string FM_DEPENDENTS = "fmDependents";
    private static readonly string CONTENT_METADATA_JSON = "/jcr:content/metadata.infinity.json";
    private static readonly string NT_FILE = "nt:file";
    public static readonly string NT_FOLDER = "nt:folder";
    public static readonly string NT_UNSTRUCTURED = "nt:unstructured";
    private static readonly string NT_VERSIONHISTORY = "nt:versionHistory";
    public static readonly string SLING_ORDERED_FOLDER = "sling:OrderedFolder";
    public static readonly string SLING_FOLDER = "sling:Folder";
    public static readonly string MIX_VERSIONABLE = "mix:versionable";
    public static readonly string MIX_LOCKABLE = "mix:lockable";
    public static readonly string DAM_ASSET = "dam:Asset";
    private static readonly string JCR_CONTENT = "jcr:content";
    public static readonly string JCR_CREATED = "jcr:created";
    public static readonly string JCR_LASTMODIFIED = "jcr:lastModified";
    public static readonly string JCR_PRIMARY_TYPE = "jcr:primaryType";
    private static readonly string COMMON_EVERYONE_FOLDER = "/home/groups/e/everyone";
    private static readonly string USER_AREA_FOLDER = "/home/users/";
    private static readonly string COMMON_PREFERENCE_FILE = "preferences";
    public static readonly string SLING_REOURCE_TYPE = "sling:resourceType";
    private static readonly string JCR_VERSION_STORAGE = "/jcr:system/jcr:versionStorage";
    public static readonly string JCR_VERSION_HISTORY = "jcr:versionHistory";
    public static readonly string JCR_BASE_VERSION = "jcr:baseVersion";
    private static readonly string JCR_VERSION_LABELS = "jcr:versionLabels";
    private static readonly string JCR_VERSION_ROOT = "jcr:rootVersion";
    public static readonly string JCR_UUID = "jcr:uuid";
    /// <summary>
    /// Mutable static state is shared by every instance and every session.
    /// </summary>
    private static int m_prefix = 1;
    private static readonly HashMap m_SearchFileTypeFmDocumentsMap = new HashMap();
    private static readonly HashMap m_SearchFileTypeImagesMap = new HashMap();
    private static readonly HashMap m_SearchFileTypeMultimediaMap = new HashMap();
    private static readonly HashMap m_SearchFileTypeDocumentsMap = new HashMap();
    private static readonly HashMap m_SearchFileTypeOthersMap = new HashMap();
    private static readonly HashMap m_SearchTagBusinessMap = new HashMap();
    private static readonly HashMap m_SearchTagIndustryMap = new HashMap();
    private static readonly HashMap m_SearchTagLifeStyleMap = new HashMap();
    private static readonly HashMap m_SearchTagNatureMap = new HashMap();
    private static readonly HashMap m_SearchTagVectorsMap = new HashMap();
    private static readonly HashMap m_SearchTagOtherMap = new HashMap();
    private static readonly ConcurrentHashMap m_SessionUserPrefNodeMap = new ConcurrentHashMap();
    /// <summary>
    /// Thread count intended for the parallel delete, upload and version-label tasks.
    /// </summary>
    public static int MYTHREADS = 40;
    private static readonly CQExecutorService m_executor = new CQExecutorService();
    internal static string m_uploadMainNodePath = null;
    /// <summary>
    /// These sets are shared across worker threads, hence the concurrent types. The plain HashMap
    /// fields are not synchronized, so they must be touched only from one thread at a time.
    /// </summary>
    private static readonly ConcurrentHashSet m_nodePathSet = new ConcurrentHashSet();
    private static readonly ConcurrentHashSet m_newNodePathSet = new ConcurrentHashSet();
    private static readonly HashMap m_markNodePathMap = new HashMap();
    private static readonly ConcurrentHashMap m_propertyMap = new ConcurrentHashMap();

    /// <summary>
    /// Unlocks a node.
    /// </summary>
    /// <param name="cmsSession">the session of the CMS</param>
    /// <param name="nodePath">the path of the node to be unlocked</param>
    /// <returns>true if the unlock was successful</returns>
    public virtual bool UnlockNode(string cmsSession, string nodePath)
    {
        m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
        try
        {
            var userID = MyHttpClient.GetUserID(cmsSession);
            // When tokens are ignored, no lock-token lookup is made and the unlock is sent without
            // a token. In that case no CQNodeToken is recorded and RemoveToken is not called.
            var shouldIgnoreToken = CQShouldIgnoreLockTokens(cmsSession, nodePath);
            var lockTokens = shouldIgnoreToken ? new java.util.ArrayList() : getLockTokenInfo(cmsSession, userID);
            string lockTokenID = null;
            if (!shouldIgnoreToken)
            {
                // A token is looked up for this node among the user's tokens. If none is found,
                // the method falls through and returns false without attempting the unlock.
                lockTokenID = getTokenInfoFromList(cmsSession, nodePath, lockTokens);
                if (lockTokenID != null && unlockNode(cmsSession, nodePath, lockTokenID, shouldIgnoreToken))
                {
                    // The token is recorded with a zero timestamp after a successful unlock, and
                    // only then are the user's stored tokens removed.
                    var cqNodeToken = new CQNodeToken(nodePath, lockTokenID, userID, 0L);
                    CQNodeToken.GetNodeTokenList()
                        .add(cqNodeToken);
                    // After an unlock the local copy is made read-only under m_currentDir plus the
                    // repository path, so the file cannot be edited while the lock is no longer
                    // held.
                    CQConnectorUtil.makeLocalFileReadOnly(
                        new java.lang.StringBuilder().append(m_currentDir).append(nodePath).toString());
                    RemoveToken(cmsSession, userID);
                    return true;
                }
            }
            else
            {
                if (unlockNode(cmsSession, nodePath, null, shouldIgnoreToken))
                {
                    CQConnectorUtil.makeLocalFileReadOnly(
                        new java.lang.StringBuilder().append(m_currentDir).append(nodePath).toString());
                    return true;
                }
            }
        }
        catch (System.Exception ex)
        {
            // MapException turns the .NET exception into its Java counterpart. A null result means
            // it is not a java.lang.Exception, for example an Error, and it is rethrown unchanged.
            var ex2 = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
            if (ex2 == null)
            {
                throw;
            }

            var ex3 = ex2;
            CQConnectorUtil.WriteStackToLog(ex3, nodePath);
            // Failures are logged and reported through SetErrorMessage, and the method returns
            // false instead of throwing.
            SetErrorMessage(java.lang.Throwable.instancehelper_getMessage((System.Exception)ex3));
        }

        return false;
    }

    /// <summary>
    /// Returns the path for Local File System
    /// </summary>
    /// <param name="cmsSession">current session</param>
    /// <param name="nodePath">path of the node</param>
    /// <returns>the local file path</returns>
    public virtual string CQNodeGetLocalFilePath(string cmsSession, string nodePath)
    {
        var appDirPath = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
        // Repository paths use '/', so the combined path is changed to Windows separators.
        // Example: a directory "C:\\app" plus "/content/a.fm" gives "C:\\app\\content\\a.fm".
        return java.lang.String.instancehelper_replace(
            new java.lang.StringBuilder().append(appDirPath).append(nodePath).toString(), '/', '\\');
    }

    /// <summary>
    /// Returns the path for Local View only File System
    /// </summary>
    /// <param name="cmsSession">current session</param>
    /// <param name="nodePath">path of the node</param>
    /// <returns>the local file path</returns>
    public virtual string CQNodeGetLocalFilePathViewOnly(string cmsSession, string nodePath)
    {
        var appDirPath = CQConnectorUtil.getViewOnlyApplicationDir(cmsSession);
        return java.lang.String.instancehelper_replace(
            new java.lang.StringBuilder().append(appDirPath).append(nodePath).toString(), '/', '\\');
    }

    /// <summary>
    /// Fetch the json review comments.
    /// </summary>
    /// <param name="cmsSession">current session</param>
    /// <param name="filePath">file path of node</param>
    /// <returns>the json review comments</returns>
    public virtual string CQGetReviewComments(string cmsSession, string filePath)
    {
        // An empty mapped path means the local file has no repository counterpart. The review
        // methods below then return "", false or 0 without contacting the server.
        string cmsFilePath = getCmsFilePathFromFilePath(cmsSession, filePath);
        string result;
        if (java.lang.String.instancehelper_length(cmsFilePath) == 0)
        {
            result = "";
        }
        else
        {
            result = MyHttpClient.GetReviewComments(cmsSession, cmsFilePath);
        }

        return result;
    }

    /// <summary>
    /// Starts the review comments.
    /// </summary>
    /// <param name="cmsSession">current session</param>
    /// <param name="filePath">file path of node</param>
    /// <returns>success or not</returns>
    public virtual bool CQStartReviewComments(string cmsSession, string filePath)
    {
        string cmsFilePath = getCmsFilePathFromFilePath(cmsSession, filePath);
        bool result;
        if (java.lang.String.instancehelper_length(cmsFilePath) == 0)
        {
            result = false;
        }
        else
        {
            result = MyHttpClient.StartReviewComments(cmsSession, cmsFilePath);
        }

        return result;
    }

    /// <summary>
    /// Creates a new review comment.
    /// </summary>
    /// <param name="cmsSession">current session</param>
    /// <param name="filePath">file path of node</param>
    /// <param name="comment">the review comment</param>
    /// <returns>success or not</returns>
    public virtual bool CQAddReviewComment(string cmsSession, string filePath, string comment)
    {
        string cmsFilePath = getCmsFilePathFromFilePath(cmsSession, filePath);
        bool result;
        if (java.lang.String.instancehelper_length(cmsFilePath) == 0)
        {
            result = false;
        }
        else
        {
            result = MyHttpClient.AddReviewComment(cmsSession, cmsFilePath, comment);
        }

        return result;
    }

    /// <summary>
    /// Creates a new review reply.
    /// </summary>
    /// <param name="cmsSession">current session</param>
    /// <param name="filePath">file path of node</param>
    /// <param name="commentId">the comment id</param>
    /// <param name="reply">the reply</param>
    /// <returns>success or not</returns>
    public virtual bool CQAddReviewReply(string cmsSession, string filePath, string commentId, string reply)
    {
        string cmsFilePath = getCmsFilePathFromFilePath(cmsSession, filePath);
        bool result;
        if (java.lang.String.instancehelper_length(cmsFilePath) == 0)
        {
            result = false;
        }
        else
        {
            result = MyHttpClient.AddReviewReply(cmsSession, cmsFilePath, commentId, reply);
        }

        return result;
    }

    /// <summary>
    /// Executes a search query.
    /// </summary>
    /// <param name="cmsSession">current session</param>
    /// <param name="path">the path to search under</param>
    /// <param name="query">the search query</param>
    /// <returns>the search results</returns>
    public virtual java.util.List CQGetSearchResults(string cmsSession, string path, string query)
    {
        return MyHttpClient.GetSearchResults(cmsSession, path, query);
    }

    /// <summary>
    /// Checks if a file is under review.
    /// </summary>
    /// <param name="cmsSession">current session</param>
    /// <param name="filePath">file path of node</param>
    /// <returns>the review state of the file, 0 if the file is not known on the server</returns>
    public virtual int CQIsUnderReview(string cmsSession, string filePath)
    {
        string cmsFilePath = getCmsFilePathFromFilePath(cmsSession, filePath);
        int result;
        if (java.lang.String.instancehelper_length(cmsFilePath) == 0)
        {
            result = 0;
        }
        else
        {
            result = MyHttpClient.IsUnderReview(cmsSession, cmsFilePath);
        }

        return result;
    }

    /// <summary>
    /// Changes the comment status.
    /// </summary>
    /// <param name="cmsSession">current session</param>
    /// <param name="filePath">file path of node</param>
    /// <param name="commentId">comment id</param>
    /// <param name="status">new status</param>
    /// <returns>true if successful</returns>
    public virtual bool CQCommentStatusChange(string cmsSession, string filePath, string commentId, string status)
    {
        string cmsFilePath = getCmsFilePathFromFilePath(cmsSession, filePath);
        bool result;
        if (java.lang.String.instancehelper_length(cmsFilePath) == 0)
        {
            result = false;
        }
        else
        {
            result = MyHttpClient.CommentStatusChange(cmsSession, cmsFilePath, commentId, status);
        }

        return result;
    }

    /// <summary>
    /// Gets the server URL.
    /// </summary>
    /// <param name="cmsSession">current session</param>
    /// <returns>the server url</returns>
    public virtual string CQGetServerURL(string cmsSession)
    {
        return MyHttpClient.GetServerURL(cmsSession);
    }

    /// <summary>
    /// Returns 1, 0, or -1 if str1 is greater than, equal to, or less than str2, respectively.
    /// </summary>
    /// <param name="str1">a version string</param>
    /// <param name="str2">a version string</param>
    /// <returns>an integer as specified above</returns>
    private static int versionCompare(string str1, string str2)
    {
        // Splits on literal dots; the pattern is a regex, so the dot must be escaped or every
        // character would count as a separator. Example: "1.10.2" gives ["1","10","2"].
        string[] vals1 = java.lang.String.instancehelper_split(str1, "\\.");
        var vals2 = java.lang.String.instancehelper_split(str2, "\\.");
        // Skips the leading segments that match exactly as strings, so "1.2.x" and "1.2.y" stop at
        // index 2.
        var i = 0;
        while (i < vals1.Length && i < vals2.Length &&
               java.lang.String.instancehelper_equals(vals1[i], vals2[i]))
        {
            i++;
        }

        int result;
        // The first differing segment is compared as an integer, not as text, so "1.10" is greater
        // than "1.9". A segment that is not a number makes Integer.valueOf throw, and the caller
        // receives that exception.
        if (i < vals1.Length && i < vals2.Length)
        {
            var fraction = java.lang.Integer.valueOf(vals1[i]).compareTo(java.lang.Integer.valueOf(vals2[i]));
            result = java.lang.Integer.signum(fraction);
        }
        else
        {
            // One version is a prefix of the other, or both are equal, so the one with more
            // segments counts as greater. Example: "1.2" against "1.2.0" gives signum(2 - 3) = -1,
            // and equal strings give 0.
            result = java.lang.Integer.signum(vals1.Length - vals2.Length);
        }

        return result;
    }

    /// <summary>
    /// Returns the default user area of the application.
    /// </summary>
    /// <returns>the default user area</returns>
    public virtual string GetCQApplicationDataDir()
    {
        string defaultUserArea = null;
        CQConnectorUtil.WriteStringToLog(
            new java.lang.StringBuilder().append("GetDefaultUserArea")
                .append(CQConnectorUtil.GetDefaultUserArea()).toString());
        defaultUserArea = CQConnectorUtil.GetDefaultUserArea();
        return defaultUserArea;
    }

    /// <summary>
    /// Configures the HTTP proxy used for server calls. Nothing is set when the type or server is
    /// null or empty.
    /// </summary>
    public virtual void SetupProxySettings(string proxyType, string server, string port)
    {
        try
        {
            // write a session break in the log
            CQConnectorUtil.WriteStringToLog("================================================================STARTING SESSION ================================================================================================");

            CQConnectorUtil.WriteStringToLog("SetupProxySettings");
            CQConnectorUtil.WriteStringToLog(proxyType);
            CQConnectorUtil.WriteStringToLog(server);
            CQConnectorUtil.WriteStringToLog(port);
            if (proxyType == null || server == null)
            {
                CQConnectorUtil.WriteStringToLog("proxyType or server is null");
                return;
            }

            if (java.lang.String.instancehelper_length(proxyType) == 0 || 
                java.lang.String.instancehelper_length(server) == 0) 
            {
                CQConnectorUtil.WriteStringToLog("proxyType or server length =0");
                return;
            }

            // A null port falls back to 80, but an empty port string is passed on as is.
            if (port == null)
            {
                CQConnectorUtil.WriteStringToLog("checking port");
                port = "80";
            }

            CQConnectorUtil.WriteStringToLog("SetupProxySettings");
            CQConnectorUtil.WriteStringToLog(
                new java.lang.StringBuilder().append("proxyType  ").append(proxyType).toString());
            CQConnectorUtil.WriteStringToLog(
                new java.lang.StringBuilder().append("server ").append(server).toString());
            CQConnectorUtil.WriteStringToLog(
                new java.lang.StringBuilder().append("port ").append(port).toString());
            MyHttpClient.SetProxyInfo(proxyType, server, port);
        }
        catch (System.Exception ex)
        {
            var ex2 = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
            if (ex2 == null)
            {
                throw;
            }

            var ex3 = ex2;
            // Exceptions are only logged here, so a failed proxy setup leaves the caller unaware
            // of it.
            CQConnectorUtil.WriteStackToLog(ex3);
        }
    }

    /// <summary>
    /// A wrapper so threads can call addVersionLabel.
    /// </summary>
    /// <param name="owner">a reference to the CQConnectorInterface</param>
    /// <param name="nodePath">the path of the node</param>
    /// <param name="session">the current session</param>
    /// <param name="versionLabel">the version label</param>
    /// <param name="moveLabel">whether to move the label from previous version</param>
    internal class AddVersionLabelTask : CQTask
    {
        private readonly string nodePath;

        internal readonly string session;

        internal readonly string versionLabel;

        internal readonly bool moveLabel;

        internal readonly CQConnectorInterface owner;

        /// <summary>
        /// Captures its arguments so addVersionLabel can run later on an executor thread, for
        /// example m_executor.
        /// </summary>
        internal AddVersionLabelTask(CQConnectorInterface owner, string nodePath, string session, string versionLabel, bool moveLabel) : base(
            "AddVersionLabelTask")
        {
            this.owner = owner;
            this.session = session;
            this.versionLabel = versionLabel;
            this.moveLabel = moveLabel;
            this.nodePath = nodePath;
        }

        public override void RunInternal()
        {
            this.owner.addVersionLabel(this.session, this.nodePath, this.versionLabel, this.moveLabel);
        }
    }

    /// <summary>
    /// A wrapper so threads can call removeFilesFromCQ.
    /// </summary>
    /// <param name="owner">a reference to the CQConnectorInterface</param>
    /// <param name="dependent">the next dependency node</param>
    /// <param name="session">the session</param>
    /// <param name="node">the node</param>
    /// <param name="includeDependents">whether or not the dependents are deleted too</param>
    /// <param name="success">whether or not the delete succeeded</param>
    internal class DeleteDependentTask : CQTask
    {
        private readonly string dependent;

        internal readonly string session;

        internal readonly CQNode node;

        internal readonly bool includeDependents;

        internal readonly AtomicBoolean success;

        internal readonly CQConnectorInterface owner;

        /// <summary>
        /// All tasks of one delete share the same AtomicBoolean, so any worker can clear the
        /// overall result without locking.
        /// </summary>
        internal DeleteDependentTask(CQConnectorInterface owner, string dependent, string session, CQNode node, bool includeDependents, AtomicBoolean success) : base(
            "CQDeleteDependentTask")
        {
            this.owner = owner;
            this.session = session;
            this.node = node;
            this.includeDependents = includeDependents;
            this.success = success;
            this.dependent = dependent;
        }

        public override void RunInternal()
        {
            CQConnectorUtil.WriteStringToLog("DELETE NODE: Trying to get absolute path", this.dependent);
            // A fresh CQNode is built for each dependent path, reusing the parent node's user ID.
            // Each dependent is then deleted recursively through removeFilesFromCQ.
            var dependentNode = new CQNode(this.session, null, this.dependent, this.node.getUserID());
            this.owner.removeFilesFromCQ(this.session, dependentNode, this.includeDependents, this.success);
        }
    }

    /// <summary>
    /// A wrapper so threads can delete a node.
    /// </summary>
    /// <param name="owner">a reference to the CQConnectorInterface</param>
    /// <param name="nodePath">path of node to be deleted</param>
    /// <param name="session">current session</param>
    /// <param name="requestedNodePath">path of the node of the original delete call</param>
    /// <param name="success">whether or not the original delete call succeeded</param>
    internal class DeleteNodeTask : CQTask
    {
        private readonly string nodePath;

        internal readonly string session;

        internal readonly string requestedNodePath;

        internal readonly AtomicBoolean success;

        internal readonly CQConnectorInterface owner;

        internal DeleteNodeTask(CQConnectorInterface owner, string nodePath, string session, string requestedNodePath, AtomicBoolean success) : base(
            "CQDeleteNodeTask")
        {
            this.owner = owner;
            this.session = session;
            this.requestedNodePath = requestedNodePath;
            this.success = success;
            this.nodePath = nodePath;
        }

        public override void RunInternal()
        {
            // A failed delete is always recorded as a missing file. It clears the shared success
            // flag only when the failed path is the one originally requested, so failures on other
            // nodes do not change the reported result.
            if (!MyHttpClient.Delete(this.session, this.nodePath))
            {
                if (java.lang.String.instancehelper_equals(this.nodePath, this.requestedNodePath))
                {
                    this.success.@set(false);
                }

                CQConnectorInterface.AddToMissingFile(this.nodePath);
            }
        }
    }

    /// <summary>
    /// A task that uploads a single node.
    /// </summary>
    internal partial class UploadSingleNodeTask : CQTask
    {
        private readonly string session;

        private readonly CQNode parentNode;

        private readonly string nodeName;

        private readonly string localFilePath;

        private readonly string[] dependency;

        private readonly bool isMainNode;

        private readonly string baseFilePath;
    }
}
