/*
 * Nested background tasks for the connector: each captures its arguments in its constructor, and
 * its RunInternal override calls the static and owner methods of CQConnectorInterface that do the
 * real work. Upload tasks work out where a local file belongs in the repository and upload it.
 * Dependency tasks build XML "node" elements describing a file's dependents. The initiator tasks
 * start checkout or cancel-checkout on a path. Tasks share state through the ConcurrentHashSet
 * instances passed to them and through static fields such as m_executor and m_uploadMainNodePath.
 * Most RunInternal bodies convert a caught exception to its Java form and log it instead of
 * letting it escape.
 */
#pragma warning disable 109

using System;

public partial class CQConnectorInterface : java.lang.Object
{
    internal partial class UploadSingleNodeTask : CQTask
    {
        /// <summary>
        /// Only stores the arguments; the upload path itself is built when the task runs.
        /// </summary>
        internal UploadSingleNodeTask(string session, CQNode parentNode, string nodeName, string localFilePath, string[] dependency, bool isMainNode, string baseFilePath) : base("CQUploadTask")
        {
            this.session = session;
            this.parentNode = parentNode;
            this.nodeName = nodeName;
            this.localFilePath = localFilePath;
            this.dependency = dependency;
            this.isMainNode = isMainNode;
            this.baseFilePath = baseFilePath;
        }

        public override void RunInternal()
        {
            try
            {
                // The node path is the parent's path, a "/" and the node name, so "/content/dam"
                // and "a.txt" give "/content/dam/a.txt"; every other argument is passed on
                // unchanged.
                CQConnectorInterface.executeUploadTask(this.session, this.parentNode, new java.lang.StringBuilder().append(this.parentNode.getPath()).append("/").append(this.nodeName).toString(), this.nodeName, this.localFilePath, this.dependency, this.isMainNode, this.baseFilePath);
            }
            catch (Exception ex)
            {
                // MapException turns the caught .NET exception into a java.lang.Exception; when
                // that yields null, the original exception is rethrown untouched by the bare
                // throw.
                java.lang.Exception mapped = global::IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
                if (object.ReferenceEquals(mapped, null))
                    throw;
                // A mapped exception is only logged, so the task ends normally and nothing reaches
                // the caller.
                CQConnectorUtil.WriteStackToLog(CQConnectorInterface.getStackTrace(mapped));
            }
        }
    }

    /// <summary>
    /// Describes one dependent of a parent file as an XML "node" element and adds it to a
    /// collection that other tasks and recursive calls may share.
    /// </summary>
    internal class DependencyTask : CQTask
    {
        /// <summary>
        /// Dependency name as it is given, resolved against the folder of parentPath.
        /// </summary>
        private string dependent;

        internal string parentPath;

        internal string cmsSession;

        internal CQNode parentNode;

        internal org.w3c.dom.Document document;

        /// <summary>
        /// Collects the finished elements; recursive calls receive this same instance, so results
        /// accumulate in one place.
        /// </summary>
        internal ConcurrentHashSet dependencyElements;

        internal bool recursive;

        /// <summary>
        /// Supplies fileAlreadyProcessed and getDependencyData, which are instance methods.
        /// </summary>
        internal CQConnectorInterface owner;

        internal DependencyTask(CQConnectorInterface owner, string dependent, string parentPath, string cmsSession, CQNode parentNode, org.w3c.dom.Document document, ConcurrentHashSet dependencyElements, bool recursive) : base("DependencyTask")
        {
            this.owner = owner;
            this.parentPath = parentPath;
            this.cmsSession = cmsSession;
            this.parentNode = parentNode;
            this.document = document;
            this.dependencyElements = dependencyElements;
            this.recursive = recursive;
            this.dependent = dependent;
        }

        public override void RunInternal()
        {
            try
            {
                // The parent path is cut just after its last '/', so "/content/a/main.indd" yields
                // "/content/a/" before relativizing; with no '/' at all, LastIndexOf gives -1 and
                // the prefix is empty.
                string childPath = CQConnectorInterface.relativizeNodePath(this.parentPath.Substring(0, this.parentPath.LastIndexOf('/') + 1), this.dependent);
                CQConnectorUtil.WriteStringToLog("  {getDependencyData} Get Child Path", childPath);
                // When the owner reports childPath as already processed, no element is added and
                // no recursion happens.
                if (!this.owner.fileAlreadyProcessed(childPath))
                {
                    // The node is looked up by path only, with a null JCR node and the parent's
                    // user ID.
                    CQNode childNode = new CQNode(this.cmsSession, (javax.jcr.Node)null, childPath, this.parentNode.getUserID());
                    org.w3c.dom.Element element = this.document.createElement("node");
                    // The name is the last path segment, so "/content/a/img/x.png" gives "x.png";
                    // a path with no '/' uses the raw dependent string.
                    if (childPath.Contains("/"))
                    {
                        element.setAttribute("name", childPath.Substring(childPath.LastIndexOf('/') + 1));
                    }
                    else
                    {
                        element.setAttribute("name", this.dependent);
                    }
                    // Nodes that do not exist on the server get the missing-file message as their server
                    // path instead of childPath.
                    if (childNode.exists())
                    {
                        element.setAttribute("serverpath", childPath);
                    }
                    else
                    {
                        element.setAttribute("serverpath", CQConnectorInterface.m_missingFileMessage);
                    }
                    // Both branches read createdon the same way and differ only in version:
                    // "Latest" for versionable nodes, empty otherwise. The paired log calls, the
                    // second with true, bracket the getCreated call.
                    if (childNode.isVersionable())
                    {
                        element.setAttribute("version", "Latest");
                        CQConnectorUtil.WriteStringToLog("  {getDependencyData} Get Version jcr:created", childPath);
                        element.setAttribute("createdon", childNode.getCreated());
                        CQConnectorUtil.WriteStringToLog("  {getDependencyData} Get Version jcr:created", childPath, true);
                    }
                    else
                    {
                        element.setAttribute("version", "");
                        CQConnectorUtil.WriteStringToLog("  {getDependencyData} Get Version jcr:created", childPath);
                        element.setAttribute("createdon", childNode.getCreated());
                        CQConnectorUtil.WriteStringToLog("  {getDependencyData} Get Version jcr:created", childPath, true);
                    }
                    if (childNode.isCheckedOut())
                    {
                        element.setAttribute("ischeckedout", "True");
                    }
                    else
                    {
                        element.setAttribute("ischeckedout", "False");
                    }
                    // The file type comes from the dependent name, not childPath: "logo.png" gives
                    // "png". With no dot, -1 + 1 is 0 and the whole name is kept.
                    int dotIndex = this.dependent.LastIndexOf('.');
                    string fileType = this.dependent.Substring(dotIndex + 1);
                    // The file type is written only for nodes that exist; missing ones get an
                    // empty filetype.
                    if (childNode.exists())
                    {
                        element.setAttribute("filetype", fileType);
                    }
                    else
                    {
                        element.setAttribute("filetype", "");
                    }
                    if (childNode.isCheckedOutByCurrentUser())
                    {
                        element.setAttribute("isCheckedOutByCurrentUser", "True");
                    }
                    else
                    {
                        element.setAttribute("isCheckedOutByCurrentUser", "False");
                    }
                    // Every element produced here is marked as the latest version.
                    element.setAttribute("isLatestVersion", "True");
                    CQConnectorUtil.WriteStringToLog("  {getDependencyData} Add Elems", childPath);
                    this.dependencyElements.add((object)element);
                    CQConnectorUtil.WriteStringToLog("  {getDependencyData} Add Elems", childPath, true);
                    // Recursion into the child's own dependencies happens only when requested, and
                    // only when the fileAlreadyProcessed check above was false.
                    if (this.recursive)
                    {
                        // The same document and set are passed down, so the child's own dependents
                        // land in the same collection.
                        this.owner.getDependencyData(childNode, this.cmsSession, this.document, this.recursive, this.dependencyElements);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed dependency leaves its element out; the Java exception is logged and its
                // message kept. Unmapped exceptions are rethrown.
                java.lang.Exception mapped = global::IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
                if (object.ReferenceEquals(mapped, null))
                    throw;
                CQConnectorUtil.WriteStackToLog(mapped, this.dependent);
                CQConnectorInterface.SetErrorMessage(mapped.getMessage());
            }
        }
    }

    /// <summary>
    /// Uploads one local file. It places the file in a repository folder found by walking its path
    /// relative to the main file, creates that folder when needed, and records files it cannot
    /// place as missing.
    /// </summary>
    internal class UploadFileTask : CQTask
    {
        private CQFileNode fileNode;

        internal string parentPath;

        internal string mainFilePath;

        internal string baseFilePath;

        /// <summary>
        /// Folder paths already passed through EnsureExist, shared between tasks so each folder is
        /// ensured once.
        /// </summary>
        internal ConcurrentHashSet checkedPaths;

        internal string cmsSession;

        internal CQNode parentNode;

        internal string userId;

        internal CQConnectorInterface owner;

        internal UploadFileTask(CQConnectorInterface owner, CQFileNode fileNode, string parentPath, string mainFilePath, string baseFilePath, ConcurrentHashSet checkedPaths, string cmsSession, CQNode parentNode, string userId) : base("FileUploadWrapperTask")
        {
            this.owner = owner;
            this.parentPath = parentPath;
            this.mainFilePath = mainFilePath;
            this.baseFilePath = baseFilePath;
            this.checkedPaths = checkedPaths;
            this.cmsSession = cmsSession;
            this.parentNode = parentNode;
            this.userId = userId;
            this.fileNode = fileNode;
        }

        /// <summary>
        /// Uses the two-argument AddToMissingFile only when basePath is non-null and non-empty;
        /// otherwise the one-argument form.
        /// </summary>
        internal virtual void AddToMissingFileWrapper(string localPath, string basePath)
        {
            if (basePath != null && basePath.Length != 0)
            {
                CQConnectorInterface.AddToMissingFile(localPath, basePath);
            }
            else
            {
                CQConnectorInterface.AddToMissingFile(localPath);
            }
        }

        public override void RunInternal()
        {
            try
            {
                string targetPath = this.parentPath;
                // The main file is matched case-insensitively; it keeps targetPath equal to
                // parentPath and skips the relative-folder logic.
                bool isMainFile = string.Equals(this.mainFilePath, this.fileNode.getFile(), StringComparison.OrdinalIgnoreCase);
                // Literal '%' and '+' are escaped first because the later URLDecoder calls would
                // read "%xx" as an escape and '+' as a space: "a+b%.txt" becomes "a%2bb%25.txt"
                // and decodes back to itself.
                string localPath = this.fileNode.getFile().Replace("%", "%25").Replace("+", "%2b");
                if (!isMainFile)
                {
                    string parentMarker = "../";
                    string relativePath = CQConnectorUtil.getRelativePath(localPath, this.mainFilePath, "\\");
                    // A file with no relative path to the main file cannot be placed, so it is
                    // reported missing and not uploaded.
                    if (relativePath == null || relativePath.Length == 0)
                    {
                        this.AddToMissingFileWrapper(localPath, this.baseFilePath);
                        return;
                    }
                    // Backslashes become '/' so the "../" markers and repository separators match.
                    relativePath = java.net.URLDecoder.decode(relativePath.Replace('\\', '/'), "UTF-8");
                    // Each "../" removes one trailing segment from targetPath and drops everything
                    // through the first "../" in relativePath. "/content/dam/proj" with
                    // "../links/a.png" gives "/content/dam" and "links/a.png". Running out of '/'
                    // sets targetPath to null.
                    while (relativePath.Contains(parentMarker))
                    {
                        if (!targetPath.Contains("/"))
                        {
                            targetPath = null;
                            break;
                        }
                        targetPath = targetPath.Substring(0, targetPath.LastIndexOf('/'));
                        relativePath = relativePath.Substring(relativePath.IndexOf(parentMarker, StringComparison.Ordinal) + parentMarker.Length);
                    }
                    if (targetPath != null)
                    {
                        // The relative path is appended and its file name dropped, so
                        // "/content/dam" plus "links/a.png" gives the folder "/content/dam/links".
                        string fullPath = new java.lang.StringBuilder().append(targetPath).append("/").append(relativePath).toString();
                        targetPath = fullPath.Substring(0, fullPath.LastIndexOf('/'));
                        CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("CHECKING: ").append(targetPath).toString());
                        // EnsureExist runs only for folders not yet in the set; what is added is
                        // the path it returns, and nothing is added when it returns null.
                        if (!this.checkedPaths.contains((object)targetPath))
                        {
                            targetPath = CQConnectorInterface.EnsureExist(this.cmsSession, this.parentNode.isDamAsset(), targetPath);
                            if (targetPath != null)
                            {
                                CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("ADDING: ").append(targetPath).toString());
                                this.checkedPaths.add((object)targetPath);
                            }
                        }
                    }
                }
                // A null or empty folder, from climbing too far or a failed EnsureExist, means the
                // file is reported missing.
                if (targetPath == null || targetPath.Length == 0)
                {
                    this.AddToMissingFileWrapper(localPath, this.baseFilePath);
                    return;
                }
                // The parent node is reused only when the folder equals parentPath exactly; any
                // other folder gets a new CQNode for userId.
                CQNode targetNode = !targetPath.Equals(this.parentPath) ? new CQNode(this.cmsSession, (javax.jcr.Node)null, targetPath, this.userId) : this.parentNode;
                // The name is taken after the last backslash of the escaped path and then decoded,
                // so escaped characters come back intact.
                string fileName = java.net.URLDecoder.decode(localPath.Substring(localPath.LastIndexOf('\\') + 1), "UTF-8");
                string[] dependents = (string[])this.fileNode.getDependents().toArray(new string[this.fileNode.getDependents().size()]);
                string dependentsText = java.util.Arrays.toString((object[])dependents);
                CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("dependents list: ").append(dependentsText).toString());
                CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("local file path: ").append(localPath).toString());
                // The local path is decoded back to the real file path only after the name has
                // been extracted.
                localPath = java.net.URLDecoder.decode(localPath, "UTF-8");
                string currentNodePath = new java.lang.StringBuilder().append(targetNode.getPath()).append("/").append(fileName).toString();
                CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("currentNodePathInCQ: ").append(currentNodePath).toString());
                CQNode currentNode = new CQNode(this.cmsSession, (javax.jcr.Node)null, currentNodePath, targetNode.getUserID());
                // A node that exists and is checked out by another user is not overwritten; its
                // path plus the locked-node message goes to the missing list.
                if (currentNode.exists() && currentNode.isCheckedOut() && !currentNode.isCheckedOutByCurrentUser())
                {
                    this.AddToMissingFileWrapper(new java.lang.StringBuilder().append(currentNodePath).append(CQConnectorUtil.GetNodeIsLockedMessage()).toString(), this.baseFilePath);
                    return;
                }
                CQConnectorUtil.WriteStringToLog("  {UploadAllNodes} Upload file", localPath);
                bool uploaded = CQConnectorInterface.uploadSingleNode(this.cmsSession, targetNode, localPath, fileName, dependents, this.userId, isMainFile, this.baseFilePath);
                CQConnectorUtil.WriteStringToLog("  {UploadAllNodes} Upload file", localPath, true);
                // m_uploadMainNodePath is set only after a successful upload of the main file, to
                // the path of the node just written.
                if (uploaded && isMainFile)
                {
                    CQConnectorInterface.m_uploadMainNodePath = currentNode.getPath();
                }
            }
            catch (Exception ex)
            {
                java.lang.Exception mapped = global::IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
                if (object.ReferenceEquals(mapped, null))
                    throw;
                CQConnectorUtil.WriteStackToLog((Exception)mapped, this.fileNode.getFile());
            }
        }
    }

    /// <summary>
    /// Starts cancel-checkout on a path; RunInternal has no catch, so any exception leaves the
    /// task.
    /// </summary>
    internal class CancelCheckoutInit : CQTask
    {
        private string cmsSession;

        private bool revertAllFile;

        private bool ignoreLockTokens;

        private string nodePath;

        private bool revertUnchangedFile;

        private string userId;

        private java.util.List tokens;

        internal CQConnectorInterface owner;

        public CancelCheckoutInit(CQConnectorInterface owner, string cmsSession, string nodePath, bool revertAllFile, bool revertUnchangedFile, string userId, java.util.List tokens, bool ignoreLockTokens) : base("Cancel Checkout Initiator")
        {
            this.owner = owner;
            this.cmsSession = cmsSession;
            this.revertAllFile = revertAllFile;
            this.revertUnchangedFile = revertUnchangedFile;
            this.nodePath = nodePath;
            this.userId = userId;
            this.tokens = tokens;
            this.ignoreLockTokens = ignoreLockTokens;
        }

        public override void RunInternal()
        {
            CQNode node = new CQNode(this.cmsSession, (javax.jcr.Node)null, this.nodePath, this.userId);
            // All the cancel work is delegated to the owner along with the revert and lock-token
            // flags.
            bool cancelled = this.owner.allNodeCancelCheckout(this.cmsSession, node, this.nodePath, this.userId, this.revertAllFile, this.revertUnchangedFile, this.tokens, this.ignoreLockTokens);
            // The shared executor's status is set to true only on success; a false result leaves
            // it unchanged.
            if (cancelled)
            {
                CQConnectorInterface.m_executor.SetTaskStatus(true);
            }
        }
    }

    internal class CheckoutInitTask : CQTask
    {
        private string userId;

        private string cmsSession;

        private bool curDirIsViewOnly;

        private bool ignoreLockTokens;

        private string nodePath;

        private bool checkoutWithDependents;

        internal CQConnectorInterface owner;

        public CheckoutInitTask(CQConnectorInterface owner, string cmsSession, string nodePath, string userId, bool curDirIsViewOnly, bool checkoutWithDependents, bool ignoreLockTokens) : base("Checkout Initiator")
        {
            this.owner = owner;
            this.userId = userId;
            this.cmsSession = cmsSession;
            this.curDirIsViewOnly = curDirIsViewOnly;
            this.checkoutWithDependents = checkoutWithDependents;
            this.nodePath = nodePath;
            this.ignoreLockTokens = ignoreLockTokens;
        }

        /// <summary>
        /// Starts a checkout on a path, reporting it missing when the node does not exist.
        /// </summary>
        public override void RunInternal()
        {
            try
            {
                // Backslashes are normalized to '/' before the lookup, so Windows-style paths
                // resolve as repository paths.
                this.nodePath = this.nodePath.Replace('\\', '/');
                CQNode node = new CQNode(this.cmsSession, (javax.jcr.Node)null, this.nodePath, this.userId);
                // A missing node is added to the missing list, and no checkout is attempted.
                if (!node.exists())
                {
                    CQConnectorInterface.AddToMissingFile(this.nodePath);
                    return;
                }
                CQConnectorUtil.WriteStringToLog("{NodeCheckout} Download file(s)", this.nodePath);
                string result = this.owner.checkoutFiles(this.cmsSession, node, this.nodePath, this.curDirIsViewOnly, this.userId, this.checkoutWithDependents, this.ignoreLockTokens);
                // A non-null, non-empty result from checkoutFiles marks the executor status as
                // true.
                if (result != null && result.Length != 0)
                {
                    CQConnectorInterface.m_executor.SetTaskStatus(true);
                }
                // The closing log entry is written only when checkoutFiles returned without
                // throwing.
                CQConnectorUtil.WriteStringToLog("{NodeCheckout} Download file(s)", this.nodePath, true);
            }
            catch (Exception ex)
            {
                java.lang.Exception mapped = global::IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(ex, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
                if (object.ReferenceEquals(mapped, null))
                    throw;
                CQConnectorUtil.WriteStackToLog(CQConnectorInterface.getStackTrace(mapped));
            }
        }
    }

    internal partial class CQCheckoutTask : CQTask
    {
        /// <summary>
        /// Holds the arguments of one checkout request for the owner identified by cqci.
        /// </summary>
        private string cmsSession;

        private CQNode node;

        private bool isNodeDamAsset;

        private bool ignoreLockTokens;

        private string filePath;

        private bool curDirIsViewOnly;

        private bool checkoutWithDependents;

        internal CQConnectorInterface owner;

        /// <summary>
        /// Stores the arguments, assigning cqci to owner; downloadSuccess is not stored in any
        /// field.
        /// </summary>
        internal CQCheckoutTask(CQConnectorInterface cqci, string cmsSession, CQNode node, bool isNodeDamAsset, string filePath, bool curDirIsViewOnly, bool downloadSuccess, bool checkoutWithDependents, bool ignoreLockTokens) : base("Checkout")
        {
            owner = cqci;
            this.cmsSession = cmsSession;
            this.node = node;
            this.isNodeDamAsset = isNodeDamAsset;
            this.filePath = filePath;
            this.curDirIsViewOnly = curDirIsViewOnly;
            this.checkoutWithDependents = checkoutWithDependents;
            this.ignoreLockTokens = ignoreLockTokens;
        }
    }
}
