/*
 * Runs batch operations on repository nodes and holds connector settings. Nodes are first recorded
 * by CQMarkNodeForOperation in the static m_markNodePathMap, keyed by node path, with a
 * CQFileCache that holds the local path, the read-only and dependents flags and a visited flag.
 * The batch methods clear operation state, walk that map, and either hand per-node tasks to the
 * shared m_executor between initExecutor and exitExecutor or do the work inline. They then report
 * m_executor.GetTaskStatus(), and the error-message and missing-file getters read from that same
 * executor. Exceptions that map to java.lang.Exception are logged, and any others are rethrown.
 */
using System;
using IKVM.Runtime;
using String = java.lang.String;
using StringBuilder = java.lang.StringBuilder;
using Throwable = java.lang.Throwable;

public partial class CQConnectorInterface
{
    /// <summary>
    /// Copies or moves a node through one properties update on srcPath, with ":operation" set to
    /// "move" or "copy" and ":dest" set to destPath. It returns false with an error message when
    /// the update reports failure or a Java exception is raised, and true otherwise.
    /// </summary>
    public virtual bool CRXCopyNode(string cmsSession, string srcPath, string destPath, bool toMove)
    {
        try
        {
            // The server copies or moves the node (with its subtree) to destPath.
            java.util.concurrent.ConcurrentHashMap operation = new java.util.concurrent.ConcurrentHashMap();
            // Each value is wrapped in a single-element list, the form UpdateProperties is given
            // for every property here.
            java.util.ArrayList operationName = new java.util.ArrayList();
            operationName.add(toMove ? "move" : "copy");
            java.util.ArrayList destination = new java.util.ArrayList();
            destination.add(destPath);
            operation.put(":operation", operationName);
            operation.put(":dest", destination);
            if (!MyHttpClient.UpdateProperties(cmsSession, srcPath, operation))
            {
                SetErrorMessage(new StringBuilder().append(srcPath).append(" can't be copied to ").append(destPath).toString());
                return false;
            }
            // A move returns as soon as its log lines are written, so the guarded logging below
            // only runs for copies.
            if (toMove)
            {
                CQConnectorUtil.WriteStringToLog("{MoveNode}", srcPath);
                CQConnectorUtil.WriteStringToLog("{MoveNode}", srcPath, true);
                CQConnectorUtil.WriteStringToLog("{MoveNode} Session save");
                CQConnectorUtil.WriteStringToLog("{MoveNode} Session save", true);
                return true;
            }
            // The copy has already succeeded by this point, so a failure while logging is only
            // recorded and the method still returns true.
            try
            {
                CQConnectorUtil.WriteStringToLog("{CopyNode}", srcPath);
                CQConnectorUtil.WriteStringToLog("{CopyNode}", srcPath, true);
            }
            catch (Exception ex)
            {
                java.lang.Exception ex3 = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
                if (ex3 == null)
                {
                    throw;
                }
                CQConnectorUtil.WriteStackToLog(ex3, srcPath);
                CQConnectorUtil.WriteStringToLog("{CopyNode}", srcPath);
                CQConnectorUtil.WriteStringToLog("{CopyNode}", srcPath, true);
            }
            CQConnectorUtil.WriteStringToLog("{CopyNode} Session save");
            CQConnectorUtil.WriteStringToLog("{CopyNode} Session save", true);
            return true;
        }
        catch (Exception ex4)
        {
            // MapException yields null when the caught exception is not a Java exception, and such
            // exceptions are rethrown unchanged instead of becoming a false result.
            java.lang.Exception ex5 = ByteCodeHelper.MapException<java.lang.Exception>(ex4, ByteCodeHelper.MapFlags.None);
            if (ex5 == null)
            {
                throw;
            }
            CQConnectorUtil.WriteStackToLog(ex5);
            SetErrorMessage(Throwable.instancehelper_getMessage(ex5));
            return false;
        }
    }

    /// <summary>
    /// An entry that is already marked and visited is left alone, so a node handled in a batch is
    /// not queued again by a later mark. An unvisited entry is replaced with a new cache that
    /// carries the new flags.
    /// </summary>
    public virtual void CQMarkNodeForOperation(string cmsSession, string nodePath, bool readOnly, bool withDeps)
    {
        if (CQConnectorInterface.m_markNodePathMap.containsKey(nodePath) && ((CQFileCache)CQConnectorInterface.m_markNodePathMap.get(nodePath)).isVisited())
        {
            return;
        }
        // The local path is the working directory plus the node path, with forward slashes turned
        // into backslashes. For example, "C:\work" and "/content/a.txt" give
        // "C:\work\content\a.txt".
        string localPath = new StringBuilder().append(CQConnectorUtil.getWorkingApplicationDir(cmsSession)).append(nodePath).toString();
        localPath = String.instancehelper_replace(localPath, '/', '\\');
        CQFileCache fileCache = new CQFileCache(cmsSession, localPath, readOnly, withDeps);
        CQConnectorInterface.m_markNodePathMap.put(nodePath, fileCache);
        CQConnectorUtil.WriteStringToLog(new StringBuilder().append("Marked! Size is ").append(CQConnectorInterface.m_markNodePathMap.size()).toString(), nodePath);
    }

    /// <summary>
    /// Queues a cancel-checkout task for every marked entry. Unlike the checkout and download
    /// loops, this loop neither checks nor sets the visited flag. Failures are logged but not
    /// stored as the error message, and the result is whatever status the executor holds.
    /// </summary>
    public virtual bool CQCancelCheckoutAllNodes(string cmsSession, bool revertAllFile, bool revertUnchangedFile)
    {
        ClearOperationState(false);
        m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
        try
        {
            string userId = MyHttpClient.GetUserID(cmsSession);
            bool lockSettingsRead = false;
            bool ignoreLockTokens = false;
            initExecutor();
            object lockTokens = new java.util.ArrayList();
            CQConnectorUtil.WriteStringToLog("{CQCancelCheckoutAllNodes} Cancel Checkout File");
            java.util.Iterator iterator = CQConnectorInterface.m_markNodePathMap.entrySet().iterator();
            while (iterator.hasNext())
            {
                java.util.Map.Entry entry = (java.util.Map.Entry)iterator.next();
                // The lock-token setting is read only once, from the first entry the iterator
                // returns, and then applies to the whole batch. When tokens are ignored, an empty
                // list is passed to the tasks instead of the user's token info.
                if (!lockSettingsRead)
                {
                    ignoreLockTokens = CQShouldIgnoreLockTokens(cmsSession, (string)entry.getKey());
                    lockTokens = ignoreLockTokens ? new java.util.ArrayList() : getLockTokenInfo(cmsSession, userId);
                    lockSettingsRead = true;
                }
                // Dependents are reverted only when the entry was marked with dependents and
                // revertAllFile is set. For example, a withDeps entry with revertAllFile false
                // gives false.
                bool revertDependents = ((CQFileCache)entry.getValue()).withDeps() && revertAllFile;
                ExecuteTask(new CQConnectorInterface.CancelCheckoutInit(this, cmsSession, (string)entry.getKey(), revertDependents, revertUnchangedFile, userId, (java.util.List)lockTokens, ignoreLockTokens));
            }
            CQConnectorUtil.WriteStringToLog("{CQCancelCheckoutAllNodes} Cancel Checkout File");
            exitExecutor();
            // With an empty map, ignoreLockTokens stays false, so the user's token info is still
            // removed.
            if (!ignoreLockTokens)
            {
                RemoveToken(cmsSession, userId);
            }
        }
        catch (Exception ex4)
        {
            java.lang.Exception ex5 = ByteCodeHelper.MapException<java.lang.Exception>(ex4, ByteCodeHelper.MapFlags.None);
            if (ex5 == null)
            {
                throw;
            }
            CQConnectorUtil.WriteStackToLog(ex5);
        }
        return CQConnectorInterface.m_executor.GetTaskStatus();
    }

    /// <summary>
    /// Processes each unvisited marked entry once. Writable entries get a checkout task, and
    /// read-only entries are recorded as new nodes and queued for download only. Java exceptions
    /// are logged and stored as the error message.
    /// </summary>
    public virtual bool CQCheckoutAndDownloadAllNodes(string cmsSession, bool checkoutWithDependents)
    {
        ClearOperationState(false);
        m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
        try
        {
            string userId = MyHttpClient.GetUserID(cmsSession);
            bool ignoreSettingRead = false;
            bool ignoreLockTokens = false;
            // The tasks are told whether the working directory is the view-only application
            // directory.
            bool curDirIsViewOnly = m_currentDir.equals(CQConnectorUtil.getViewOnlyApplicationDir(cmsSession));
            initExecutor();
            CQConnectorUtil.WriteStringToLog("MARKED ENTRIES: Loop start...");
            java.util.Iterator iterator = CQConnectorInterface.m_markNodePathMap.entrySet().iterator();
            while (iterator.hasNext())
            {
                java.util.Map.Entry entry = (java.util.Map.Entry)iterator.next();
                CQFileCache cqFileCache = (CQFileCache)entry.getValue();
                if (cqFileCache.isVisited())
                {
                    CQConnectorUtil.WriteStringToLog("MARKED ENTRIES: Already visited", cqFileCache.getFilePath());
                }
                else
                {
                    CQConnectorUtil.WriteStringToLog("MARKED ENTRIES: Now visiting", cqFileCache.getFilePath());
                    bool readOnly = cqFileCache.isReadOnly();
                    // The entry is marked visited before its task is queued, so later passes and
                    // CQMarkNodeForOperation skip it.
                    cqFileCache.setVisited(true);
                    if (!ignoreSettingRead)
                    {
                        ignoreLockTokens = CQShouldIgnoreLockTokens(cmsSession, (string)entry.getKey());
                        ignoreSettingRead = true;
                    }
                    if (!readOnly)
                    {
                        ExecuteTask(new CQConnectorInterface.CheckoutInitTask(this, cmsSession, (string)entry.getKey(), userId, curDirIsViewOnly, checkoutWithDependents, ignoreLockTokens));
                    }
                    else
                    {
                        CQConnectorInterface.m_newNodePathSet.add(entry.getKey());
                        CQConnectorUtil.WriteStringToLog(new StringBuilder().append("UNMARKED ENTRIES: new size is: ").append(CQConnectorInterface.m_newNodePathSet.size()).toString(), (string)entry.getKey());
                        ExecuteTask(new CQConnectorInterface.CQDownloadTask(cmsSession, (string)entry.getKey(), cqFileCache.getFilePath(), readOnly));
                    }
                }
            }
            CQConnectorUtil.WriteStringToLog("Exiting Checkout Executor");
            exitExecutor();
            CQConnectorUtil.WriteStringToLog("Exited Checkout Executor");
            // As in the cancel path, token info is still written when no entry was processed,
            // because ignoreLockTokens then keeps its false default.
            if (!ignoreLockTokens)
            {
                WriteTokenInfo(cmsSession, userId);
            }
            CQConnectorUtil.WriteStringToLog("After ignore lock tokens in checkout");
        }
        catch (Exception ex5)
        {
            java.lang.Exception ex4 = ByteCodeHelper.MapException<java.lang.Exception>(ex5, ByteCodeHelper.MapFlags.None);
            if (ex4 == null)
            {
                throw;
            }
            CQConnectorUtil.WriteStackToLog(ex4);
            SetErrorMessage(Throwable.instancehelper_getMessage(ex4));
        }
        CQConnectorUtil.WriteStringToLog("Checkout trying to return status");
        return CQConnectorInterface.m_executor.GetTaskStatus();
    }

    /// <summary>
    /// Downloads every unvisited marked entry and its dependents on the calling thread through
    /// downloadNodeAndDependents, not through ExecuteTask. Each such entry is added to
    /// m_newNodePathSet whether it is read-only or not.
    /// </summary>
    public virtual bool CQDownloadAllNodes(string cmsSession)
    {
        ClearOperationState(false);
        m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
        try
        {
            string userId = MyHttpClient.GetUserID(cmsSession);
            initExecutor();
            CQConnectorUtil.WriteStringToLog("MARKED ENTRIES: Loop start...");
            java.util.Iterator iterator = CQConnectorInterface.m_markNodePathMap.entrySet().iterator();
            while (iterator.hasNext())
            {
                java.util.Map.Entry entry = (java.util.Map.Entry)iterator.next();
                CQFileCache cqFileCache = (CQFileCache)entry.getValue();
                if (cqFileCache.isVisited())
                {
                    CQConnectorUtil.WriteStringToLog("MARKED ENTRIES: Already visited", cqFileCache.getFilePath());
                }
                else
                {
                    CQConnectorUtil.WriteStringToLog("MARKED ENTRIES: Now visiting", cqFileCache.getFilePath());
                    bool readOnly = cqFileCache.isReadOnly();
                    cqFileCache.setVisited(true);
                    CQConnectorInterface.m_newNodePathSet.add(entry.getKey());
                    CQConnectorUtil.WriteStringToLog(new StringBuilder().append("UNMARKED ENTRIES: new size is: ").append(CQConnectorInterface.m_newNodePathSet.size()).toString(), (string)entry.getKey());
                    // Backslashes in the key become forward slashes before the CQNode is built
                    // from it.
                    string nodePath = String.instancehelper_replace((string)entry.getKey(), '\\', '/');
                    CQNode node = new CQNode(cmsSession, null, nodePath, userId);
                    // A non-null result sets the executor status to true, and a null result leaves
                    // the status as it was.
                    if (downloadNodeAndDependents(cmsSession, node, nodePath, readOnly) != null)
                        CQConnectorInterface.m_executor.SetTaskStatus(true);
                }
            }
            exitExecutor();
        }
        catch (Exception ex4)
        {
            java.lang.Exception ex5 = ByteCodeHelper.MapException<java.lang.Exception>(ex4, ByteCodeHelper.MapFlags.None);
            if (ex5 == null)
            {
                throw;
            }
            CQConnectorUtil.WriteStackToLog(ex5);
        }
        return CQConnectorInterface.m_executor.GetTaskStatus();
    }

    /// <summary>
    /// Returns true when the node, taken as a folder, contains locked nodes. After a Java exception
    /// it logs and returns false, so the cut is then treated as allowed.
    /// </summary>
    public virtual bool CutIsNotAllowedOnNode(string cmsSession, string nodePath)
    {
        try
        {
            CQNode node = new CQNode(cmsSession, null, nodePath, MyHttpClient.GetUserID(cmsSession));
            return folderHasLockedNodes(cmsSession, node);
        }
        catch (Exception ex)
        {
            java.lang.Exception ex3 = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
            if (ex3 == null)
            {
                throw;
            }
            CQConnectorUtil.WriteStackToLog(ex3, nodePath);
            return false;
        }
    }

    /// <summary>
    /// This pair and the getters below read the shared executor, so they describe the most recent
    /// batch. The overloads narrow the result to one local file path.
    /// </summary>
    public virtual string GetErrorMessage()
    {
        return CQConnectorInterface.m_executor.GetTaskMessage();
    }

    public virtual string GetErrorMessage(string nodeLocalPath)
    {
        return CQConnectorInterface.m_executor.GetTaskMessage(nodeLocalPath);
    }

    public virtual bool IsMissingFileListEmpty()
    {
        return CQConnectorInterface.m_executor.IsMissingFileListEmpty();
    }

    public virtual bool IsMissingFileListEmpty(string nodeLocalPath)
    {
        return CQConnectorInterface.m_executor.IsMissingFileListEmpty(nodeLocalPath);
    }

    public virtual string GetMissingFileAlert()
    {
        return CQConnectorInterface.m_executor.GetMissingFileList();
    }

    public virtual string GetMissingFileAlert(string nodeLocalPath)
    {
        return CQConnectorInterface.m_executor.GetMissingFileList(nodeLocalPath);
    }

    /// <summary>
    /// Reads the user's stored token list and looks up the entry for nodePath in it.
    /// </summary>
    private static string getTokenInfo(string cmsSession, string nodePath, string userId)
    {
        java.util.List list = CQConnectorInterface.readTokenInfo(cmsSession, userId);
        return CQConnectorInterface.getTokenInfoFromList(cmsSession, nodePath, list);
    }

    /// <summary>
    /// Folders arrive as one comma-separated string, split with Java's regex split. For example,
    /// "a,b," gives ["a","b"], since trailing empty parts are dropped. A null or empty string
    /// clears the folder list.
    /// </summary>
    public virtual void SetShowDamFilesOnly(bool value, string folders)
    {
        CQConnectorInterface.m_ShowDamFilesOnly = value;
        if (folders != null && !String.instancehelper_isEmpty(folders))
            CQConnectorInterface.m_DamFolders = String.instancehelper_split(folders, ",");
        else
        {
            CQConnectorInterface.m_DamFolders = null;
        }
    }

    public virtual void SetSortChildren(bool value)
    {
        CQConnectorInterface.m_SortChildren = value;
    }

    /// <summary>
    /// Stores both values as given; they are not checked against each other.
    /// </summary>
    public virtual void SetAllowedChar(int iAllowedChar, string allowedChars)
    {
        CQConnectorInterface.m_iAllowedChar = iAllowedChar;
        CQConnectorInterface.m_allowedChars = allowedChars;
    }

    /// <summary>
    /// True means the executor reports an internal error code of 0, that is, no internal error.
    /// </summary>
    public virtual bool GetNodeInternalErrorStatus()
    {
        return CQConnectorInterface.m_executor.GetInternalError() == 0;
    }

    public virtual bool GetNodeInternalErrorStatus(string localFilePath)
    {
        return CQConnectorInterface.m_executor.GetInternalError(localFilePath) == 0;
    }

    public virtual void SetNodeIsLockedMsg(string msg)
    {
        CQConnectorUtil.SetNodeIsLockedMessage(msg);
    }

    public virtual void SetLogging(bool value)
    {
        CQConnectorUtil.m_enableLogging = value;
    }

    /// <summary>
    /// Clamps the thread count to the range 1 to 100. For example, 0 becomes 1, 250 becomes 100,
    /// and 8 stays 8.
    /// </summary>
    public virtual void SetMaxThreads(int value)
    {
        CQConnectorUtil.WriteStackToLog(new StringBuilder().append("SETTING MAX THREADS VALUE TO: ").append(value).toString());
        if (value < 1)
        {
            CQConnectorInterface.MYTHREADS = 1;
        }
        else if (value > 100)
        {
            CQConnectorInterface.MYTHREADS = 100;
        }
        else
        {
            CQConnectorInterface.MYTHREADS = value;
        }
    }

    /// <summary>
    /// Copies the new-node set into an array and logs each path. When a Java exception occurs, the
    /// error message is set and the array assigned so far is returned, which is null if the copy
    /// itself failed.
    /// </summary>
    public static string[] GetNewNodeSetAsStringList()
    {
        string[] array = null;
        try
        {
            array = (string[])CQConnectorInterface.m_newNodePathSet.toArray(new string[CQConnectorInterface.m_newNodePathSet.size()]);
            for (int i = 0; i < array.Length; i++)
            {
                string nodePath = array[i];
                CQConnectorUtil.WriteStringToLog(new StringBuilder().append("GetNewNodeSetAsStringList: ").append(nodePath).append(" ").toString());
            }
            return array;
        }
        catch (Exception ex)
        {
            java.lang.Exception ex2 = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
            if (ex2 == null)
            {
                throw;
            }
            CQConnectorUtil.WriteStackToLog(ex2);
            SetErrorMessage(Throwable.instancehelper_getMessage(ex2));
            return array;
        }
    }

    public virtual void SetNodeNameHasInvalidCharsMsg(string msg)
    {
        CQConnectorUtil.SetNodeNameHasInvalidCharsMsg(msg);
    }

    /// <summary>
    /// Walks the node's dependents and resolves each one whose text contains depNodeName against
    /// the node's parent folder. It returns the first resolved path that does not exist on the
    /// server, or null when there is none.
    /// </summary>
    public virtual string CQGetMissingNodePath(string cmsSession, string nodePath, string depNodeName)
    {
        CQNode node = new CQNode(cmsSession, null, nodePath, MyHttpClient.GetUserID(cmsSession));
        java.util.Iterator iterator = node.getFmDependents().iterator();
        while (iterator.hasNext())
        {
            string dependent = (string)iterator.next();
            if (dependent.Contains(depNodeName))
            {
                // The base is nodePath up to and including its last slash. For example,
                // "/content/a/b.txt" gives "/content/a/".
                string relativePath = relativizeNodePath(String.instancehelper_substring(nodePath, 0, String.instancehelper_lastIndexOf(nodePath, "/") + 1), dependent);
                if (!MyHttpClient.PathExists(cmsSession, relativePath))
                {
                    return relativePath;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Builds the node for the current session user and asks it whether that user holds the
    /// checkout.
    /// </summary>
    public virtual bool IsNodeIsCheckedOutByCurrentUser(string cmsSession, string nodePath)
    {
        CQNode node = new CQNode(cmsSession, null, nodePath, MyHttpClient.GetUserID(cmsSession));
        return node.isCheckedOutByCurrentUser();
    }

    public virtual void SetMissingFileMessage(string message)
    {
        CQConnectorInterface.m_missingFileMessage = message;
    }

    public virtual void SetExplicitLockUnlockMenus(bool value)
    {
        CQConnectorUtil.m_enableExplicitLockUnlockMenus = value;
    }

    /// <summary>
    /// Locks one node and returns true only when lockNode yields a token. Unless token handling is
    /// ignored for this node, the token is added under nodePath and the user's token info is
    /// written at once. A Java exception is logged, stored as the error message, and gives false.
    /// </summary>
    public virtual bool LockNode(string cmsSession, string nodePath)
    {
        try
        {
            string userId = MyHttpClient.GetUserID(cmsSession);
            bool ignoreLockTokens = CQShouldIgnoreLockTokens(cmsSession, nodePath);
            string lockToken = lockNode(cmsSession, nodePath, userId, ignoreLockTokens);
            if (lockToken != null)
            {
                if (!ignoreLockTokens)
                {
                    appendLockToken(nodePath, lockToken, userId, nodePath);
                    WriteTokenInfo(cmsSession, userId);
                }
                return true;
            }
            return false;
        }
        catch (Exception ex)
        {
            java.lang.Exception ex5 = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
            if (ex5 == null)
            {
                throw;
            }
            CQConnectorUtil.WriteStackToLog(ex5, nodePath);
            SetErrorMessage(Throwable.instancehelper_getMessage(ex5));
            return false;
        }
    }
}
