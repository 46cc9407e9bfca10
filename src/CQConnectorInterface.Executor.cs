/*
 * Coordinates the connector's content operations through one shared static executor. Folders are
 * created through MyHttpClient. Downloads and uploads are wrapped as CQTask objects and queued
 * with ExecuteTask, which runs Prerun first. A node download walks its dependents recursively, and
 * dependents or upload sources that cannot be found are recorded as missing files. Per-operation
 * and reentrant state lives in static collections and in the executor, which ClearOperationState
 * and ClearRenterantData reset. exitExecutor waits for the CQTask counter to drain before it shuts
 * the executor down, so it belongs after all tasks are submitted.
 */
using System;
using java.io;
using java.lang;
using java.util;
using IKVM.Attributes;
using Runtime = IKVM.Runtime;

#pragma warning disable 1591

public partial class CQConnectorInterface : global::java.lang.Object
{
    /// <summary>
    /// Builds the target path as parent path + "/" + folderName, so parent "/content/a" and name
    /// "b" give "/content/a/b". Returns that path on success, or null when the name is blank,
    /// creation fails or an exception is caught; the last two cases also set the error message.
    /// When alreadyExistAsError is false, an existing folder counts as success and its path is
    /// returned without a create call. When it is true, creation is always attempted.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    [LineNumberTable(new byte[] { 157, 76, 65, 67, 127, 8, 159, 1, 177, 107, 168, 100, 112, 108, 105, 173, 140, 121, 116, 191, 34, 127, 1, 133, 140, 127, 1, 159, 6, 99, 105, 173 })]
    private static string addFolderName(string cmsSession, global::CQNode node, string folderName, bool alreadyExistAsError)
    {
        // The path is built before the try block so the catch handler can pass it to
        // WriteStackToLog along with the stack trace.
        string cmsObjectPath = new global::java.lang.StringBuilder().append(node.getPath()).append("/").append(folderName).toString();
        global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("{addFolderName}: cmsObjectPath").append(cmsObjectPath).toString());
        try
        {
            // The name is trimmed before the emptiness test, so a whitespace-only name counts as
            // empty; the null test runs first, so trim is never called on null.
            if (folderName == null || global::java.lang.String.instancehelper_isEmpty(global::java.lang.String.instancehelper_trim(folderName)))
            {
                global::CQConnectorUtil.WriteStringToLog("{addFolderName}: folder name empty");
                return null;
            }
            // Existence probe: a CQNode is built for the full target path with the session's user
            // ID, and if it exists the server's path for it is returned.
            if (!alreadyExistAsError)
            {
                global::CQNode cqnode = new global::CQNode(cmsSession, null, cmsObjectPath, global::MyHttpClient.GetUserID(cmsSession));
                global::CQConnectorUtil.WriteStringToLog("  {addFolderName} Folder already exists", folderName);
                if (cqnode.exists())
                {
                    return cqnode.getPath();
                }
            }
            global::CQConnectorUtil.WriteStringToLog("  {addFolderName} Trying to create folder", folderName);
            // CreateFolder gets the parent path and the bare name separately, plus the parent's
            // DAM flag.
            if (!global::MyHttpClient.CreateFolder(cmsSession, node.getPath(), folderName, node.isDamAsset()))
            {
                // On failure, a check for the "add_node" permission on the parent chooses between
                // an access-denied message and a generic one; null is returned either way.
                if (!CQConnectorInterface.checkPermission(cmsSession, node.getPath(), "add_node"))
                {
                    CQConnectorInterface.SetErrorMessage(new global::java.lang.StringBuilder().append("Creation failed : ").append(folderName).append(" (Access denied in ").append(node.getPath()).append(")").toString());
                }
                else
                {
                    CQConnectorInterface.SetErrorMessage(new global::java.lang.StringBuilder().append("Creation failed: ").append(folderName).toString());
                }
                return null;
            }
            global::CQConnectorUtil.WriteStringToLog("  {addFolder} Folder created", folderName);
            global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("{addFolderName}:return value ").append(cmsObjectPath).toString());
            return cmsObjectPath;
        }
        catch (global::System.Exception ex) when (ex is global::java.lang.Exception || ex is global::System.Exception)
        {
            // The caught exception is mapped to a Java exception; if mapping yields null the
            // original is rethrown, otherwise it is logged with the target path, its message
            // becomes the error message and null is returned.
            global::java.lang.Exception ex2 = Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(ex, Runtime.ByteCodeHelper.MapFlags.None);
            if (ex2 == null)
            {
                throw;
            }
            global::java.lang.Exception ex3 = ex2;
            global::CQConnectorUtil.WriteStackToLog(ex3, cmsObjectPath);
            CQConnectorInterface.SetErrorMessage(ex3.getMessage());
            return null;
        }
    }

    /// <summary>
    /// Resets per-operation state: the internal error code goes back to 0, and the count map,
    /// new-node path set, property map, executor task status, upload main node path, node token
    /// list and log stack are cleared. Visited node paths, marks, missing files and task messages
    /// are cleared only when clearRenterantData is true, so they can carry over between calls.
    /// </summary>
    [LineNumberTable(new byte[]
    {
        158, 144, 65, 67, 107, 104, 103, 107, 139, 
        100, 103, 103, 102, 102
    })]
    private void ClearOperationState(bool clearRenterantData)
    {
        global::CQConnectorUtil.WriteStringToLog("CLEARED DATA");
        this.setInternalError(0);
        this.clearCountMap();
        global::CQConnectorInterface.m_newNodePathSet.clear();
        global::CQConnectorInterface.m_propertyMap.clear();
        global::CQConnectorInterface.m_executor.SetTaskStatus(false);
        if (clearRenterantData)
        {
            this.ClearRenterantData();
        }
        global::CQConnectorInterface.m_uploadMainNodePath = null;
        global::CQNodeToken.ClearNodeTokenList();
        global::CQConnectorUtil.ClearLogStack();
    }

    /// <summary>
    /// Delegates to initCQExecutor on the static executor, so it acts for every instance at once.
    /// </summary>
    [LineNumberTable(new byte[]
    {
        154, 168, 162, 107
    })]
    public virtual void initExecutor()
    {
        global::CQConnectorInterface.m_executor.initCQExecutor();
    }

    /// <summary>
    /// Queues one UploadFileTask for each file that exists on disk. All tasks share the parent's
    /// path, its user ID and a single ConcurrentHashSet seeded with the parent path, so tasks
    /// running in parallel see the same set. Files that are missing locally are not uploaded but
    /// recorded as missing. The method returns at once for an empty list, which also keeps get(0)
    /// from failing.
    /// </summary>
    [LineNumberTable(new byte[]
    {
        157, 64, 162, 105, 130, 115, 104, 136, 103, 
        233, 160, 110, 127, 4, 106, 111, 184, 141, 
        110, 140, 136, 102
    })]
    private void uploadAllNodes(
      string session,
      global::CQNode parentNode,
      global::java.util.ArrayList files,
      string baseFilePath)
    {
        if (files.size() == 0)
            return;
        // Read only after the size check; every task receives this first file's path as well as
        // its own node.
        string file = ((global::CQFileNode)files.@get(0)).getFile();
        string path = parentNode.getPath();
        string userID = parentNode.getUserID();
        global::ConcurrentHashSet concurrentHashSet = new global::ConcurrentHashSet();
        concurrentHashSet.add((object)path);
        global::java.util.Iterator iterator = files.iterator();
        while (iterator.hasNext())
        {
            global::CQFileNode cqFileNode = (global::CQFileNode)iterator.next();
            string file1 = cqFileNode.getFile();
            // Existence is checked at queue time, before the task runs.
            if (new global::java.io.File(file1).exists())
            {
                ExecuteTask(new global::CQConnectorInterface.UploadFileTask(this, cqFileNode, path, file, baseFilePath, concurrentHashSet, session, parentNode, userID));
            }
            else
            {
                global::CQConnectorUtil.WriteStringToLog("  {UploadAllNodes} File doesn't exists: ", file1);
                // A null or empty baseFilePath selects the one-argument AddToMissingFile overload.
                if (baseFilePath != null && !global::java.lang.String.instancehelper_isEmpty(baseFilePath))
                {
                    AddToMissingFile(file1, baseFilePath);
                }
                else
                {
                    AddToMissingFile(file1);
                }
            }
        }
    }

    /// <summary>
    /// Waits in two stages. First it polls every 10 ms until CQTask's concurrent-task counter
    /// reaches zero. Then it shuts the executor down and waits in 5-second slices until
    /// isTerminated reports true. Interruptions are caught and the loops continue, so the method
    /// returns only after both conditions hold.
    /// </summary>
    [LineNumberTable(new byte[]
    {
        154, 166, 66, 142, 219, 3, 130, 163, 139, 
        141, 191, 6, 3, 130, 131
    })]
    public virtual void exitExecutor()
    {
        while (true)
        {
            if (global::CQTask.getConcurrentTasks().@get() > 0)
            {
                try
                {
                    global::java.lang.Thread.sleep(10L);
                }
                catch (global::java.lang.InterruptedException ex) when (ex is global::java.lang.InterruptedException || ex is global::System.Exception)
                {
                    // The mapped interrupt is dropped and the loop polls the counter again.
                    global::java.lang.InterruptedException interruptedException = Runtime.ByteCodeHelper.MapException<global::java.lang.InterruptedException>((global::System.Exception)ex, Runtime.ByteCodeHelper.MapFlags.NoRemapping);
                }
            }
            else
                break;
        }
        // Shutdown is reached only after the task counter has been seen at zero.
        CQConnectorInterface.m_executor.shutdown();
        while (true)
        {
            if (!CQConnectorInterface.m_executor.isTerminated())
            {
                try
                {
                    // The boolean result of awaitTermination is ignored; the enclosing loop
                    // re-checks isTerminated instead.
                    CQConnectorInterface.m_executor.awaitTermination(5L, global::java.util.concurrent.TimeUnit.SECONDS);
                }
                catch (global::java.lang.InterruptedException ex) when (ex is global::java.lang.InterruptedException || ex is global::System.Exception)
                {
                    global::java.lang.InterruptedException interruptedException = Runtime.ByteCodeHelper.MapException<global::java.lang.InterruptedException>((global::System.Exception)ex, Runtime.ByteCodeHelper.MapFlags.NoRemapping);
                }
            }
            else
                break;
        }
    }

    /// <summary>
    /// Passes the property map, whose Java signature maps names to lists of string values, straight
    /// to MyHttpClient.UpdateProperties and returns its success flag.
    /// </summary>
    [LineNumberTable((ushort)1298)]
    [Signature("(Ljava/lang/String;Ljava/lang/String;Ljava/util/concurrent/ConcurrentHashMap<Ljava/lang/String;Ljava/util/ArrayList<Ljava/lang/String;>;>;)Z")]
    private bool updateProperties(
      string cmsSession,
      string nodePath,
      global::java.util.concurrent.ConcurrentHashMap propsMap)
    {
        return global::MyHttpClient.UpdateProperties(cmsSession, nodePath, propsMap);
    }

    /// <summary>
    /// Logs each key of the map, then one line for each string value in that key's list. A null map
    /// logs nothing. An exception is mapped, logged and stored as the error message rather than
    /// propagated, unless mapping returns null, in which case the original is rethrown.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    [LineNumberTable(new byte[]
    {
        159, 97, 98, 135, 127, 5, 109, 109, 127,
        11, 141, 159, 1, 127, 18, 163, 253, 72, 227,
        60, 131, 104, 141
    })]
    public static void printStringPropertyMap(global::java.util.concurrent.ConcurrentHashMap currentMap)
    {
        try
        {
            if (currentMap != null)
            {
                global::java.util.Iterator iterator1 = currentMap.entrySet().iterator();
                while (iterator1.hasNext())
                {
                    global::java.util.Map.Entry entry = (global::java.util.Map.Entry)iterator1.next();
                    string key = (string)entry.getKey();
                    global::java.util.ArrayList arrayList = (global::java.util.ArrayList)entry.getValue();
                    global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("printStringPropertyMap: key").append(key).append(" ").toString());
                    // A key with a null or empty list still gets its key line above, just no value
                    // lines.
                    if (arrayList != null && arrayList.size() > 0)
                    {
                        global::java.util.Iterator iterator2 = arrayList.iterator();
                        while (iterator2.hasNext())
                        {
                            string value = (string)iterator2.next();
                            global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("printStringPropertyMap : key").append(key).append(" values").append(value).toString());
                        }
                    }
                }
            }
        }
        catch (global::System.Exception ex) when (ex is global::java.lang.Exception || ex is global::System.Exception)
        {
            global::java.lang.Exception ex1 = Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(ex, Runtime.ByteCodeHelper.MapFlags.None);
            if (ex1 == null)
            {
                throw;
            }
            global::java.lang.Exception ex2 = ex1;
            global::CQConnectorUtil.WriteStackToLog(ex2);
            CQConnectorInterface.SetErrorMessage(ex2.getMessage());
        }
    }

    /// <summary>
    /// Uses the same logging pattern for a list of map entries from a key to a CQFileNode list,
    /// logging each node's file path. The list is walked by index, so output follows list order.
    /// </summary>
    [LineNumberTable(new byte[]
    {
        159, 90, 130, 147, 111, 110, 109, 109, 
        127, 11, 144, 159, 1, 127, 23, 227, 
        54, 255, 2, 85, 227, 60, 131, 104, 141
    })]
    [Signature("(Ljava/util/List<Ljava/util/Map$Entry<Ljava/lang/String;Ljava/util/ArrayList<LCQFileNode;>;>;>;)V")]
    public static void printStringOfFolderDependency(global::java.util.List currentMap)
    {
        try
        {
            if (currentMap != null && currentMap.size() > 0)
            {
                for (int index1 = 0; index1 < currentMap.size(); ++index1)
                {
                    global::java.util.Map.Entry entry = (global::java.util.Map.Entry)currentMap.@get(index1);
                    string key = (string)entry.getKey();
                    global::java.util.ArrayList arrayList = (global::java.util.ArrayList)entry.getValue();
                    global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("printStringOfFolderDependency: key").append(key).append(" ").toString());
                    if (arrayList != null && arrayList.size() > 0)
                    {
                        global::java.util.Iterator iterator = arrayList.iterator();
                        while (iterator.hasNext())
                        {
                            global::CQFileNode cqFileNode = (global::CQFileNode)iterator.next();
                            global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("printStringOfFolderDependency : key").append(key).append(" values").append(cqFileNode.getFile()).toString());
                        }
                    }
                }
            }
        }
        catch (global::System.Exception ex) when (ex is global::java.lang.Exception || ex is global::System.Exception)
        {
            global::java.lang.Exception ex1 = Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(ex, Runtime.ByteCodeHelper.MapFlags.None);
            if (ex1 == null)
            {
                throw;
            }
            global::java.lang.Exception ex2 = ex1;
            global::CQConnectorUtil.WriteStackToLog(ex2);
            CQConnectorInterface.SetErrorMessage(ex2.getMessage());
        }
    }

    /// <summary>
    /// Returns the local file path (m_currentDir + objectNodePath with every '/' turned into '\'),
    /// or null on an exception. A node that fileAlreadyProcessed reports as done returns that path
    /// at once, without fetching. Otherwise the node is downloaded and each name in its
    /// getFmDependents list is resolved against the folder of objectNodePath. Missing dependents
    /// are recorded with AddToMissingFile; existing ones are processed recursively with the same
    /// view-only flag.
    /// </summary>
    [LineNumberTable(new byte[]
    {
        156, 171, 97, 68, 127, 6, 143, 107, 127,
        36, 159, 7, 131, 107, 109, 127, 1, 104, 107,
        157, 127, 2, 131, 103, 119, 127, 2, 105, 105,
        127, 2, 109, 127, 6, 127, 2, 110, 127, 7,
        109, 119, 110, 159, 2, 106, 127, 2, 170, 110,
        127, 7, 142, 134, 127, 1, 159, 3, 99, 142,
        173
    })]
    private string downloadNodeAndDependents(
      string cmsSession,
      global::CQNode node,
      string objectNodePath,
      bool curDirIsViewOnly)
    {
        global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("{downloadNodeAndDependents}node path ").append(node.getPath()).toString());
        if (fileAlreadyProcessed(node.getPath()))
        {
            global::CQConnectorUtil.WriteStringToLog("{downloadNodeAndDependents}file already processed");
            global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("{downloadNodeAndDependents}file already processed").append(global::java.lang.String.instancehelper_replace(new global::java.lang.StringBuilder().append((object)this.m_currentDir).append(objectNodePath).toString(), '/', '\\')).toString());
            // The replace covers the whole string, so m_currentDir "C:\work" and "/docs/x.xml"
            // give "C:\work\docs\x.xml".
            return global::java.lang.String.instancehelper_replace(new global::java.lang.StringBuilder().append((object)this.m_currentDir).append(objectNodePath).toString(), '/', '\\');
        }
        string cmsObjectPath = (string)null;
        try
        {
            global::CQConnectorUtil.WriteStringToLog("{downloadNodeAndDependents}file not already processed");
            // isReadOnly is passed as true, so the file ends up read-only unless the current user
            // has the node checked out. downloadContent may only queue the transfer, and it
            // returns null for a node that does not exist, which this method then returns.
            cmsObjectPath = this.downloadContent(cmsSession, node, objectNodePath, true, curDirIsViewOnly);
            global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("{downloadNodeAndDependents}node path ").append(cmsObjectPath).toString());
            global::java.util.List fmDependents = node.getFmDependents();
            global::CQConnectorUtil.WriteStringToLog("{downloadNodeAndDependents}list of dependants ");
            global::java.util.Iterator iterator1 = fmDependents.iterator();
            while (iterator1.hasNext())
            {
                string dependent = (string)iterator1.next();
                global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("{downloadNodeAndDependents}list of dependants ").append(dependent).toString());
            }
            if (fmDependents != null)
            {
                // Keeps everything up to and including the last '/', so "/docs/book/main.fm"
                // yields "/docs/book/". A path without '/' yields "", because lastIndexOf returns
                // -1 and substring(0, 0) is empty.
                string parentNodePath = global::java.lang.String.instancehelper_substring(objectNodePath, 0, global::java.lang.String.instancehelper_lastIndexOf(objectNodePath, "/") + 1);
                global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("{downloadNodeAndDependents}parentNodePath").append(parentNodePath).toString());
                global::java.util.Iterator iterator2 = fmDependents.iterator();
                // The user ID is fetched once and reused for every dependent node.
                string userID = global::MyHttpClient.GetUserID(cmsSession);
                global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("{downloadNodeAndDependents}userId").append(userID).toString());
                while (iterator2.hasNext())
                {
                    string path = new global::java.lang.StringBuilder().append(parentNodePath).append((string)iterator2.next()).toString();
                    global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("{downloadNodeAndDependents}depPath").append(path).toString());
                    global::CQNode dependentNode = new global::CQNode(cmsSession, null, path, userID);
                    global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("{downloadNodeAndDependents}cqChildNode").append(dependentNode.getPath()).toString());
                    global::CQConnectorUtil.WriteStringToLog("  {downloadNodeAndDependents} Get Path", path);
                    // Uses the server's path when the dependent exists, otherwise the path built
                    // from the parent folder.
                    string absDepPath = !dependentNode.exists() ? path : dependentNode.getPath();
                    global::CQConnectorUtil.WriteStringToLog("  {downloadNodeAndDependents} Get Path", path, true);
                    global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("{downloadNodeAndDependents}absDepPath").append(absDepPath).toString());
                    if (!dependentNode.exists())
                    {
                        global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("{downloadNodeAndDependents}missing child node").append(path).toString());
                        AddToMissingFile(path);
                    }
                    else
                    {
                        global::CQNode cqDepNode = new global::CQNode(cmsSession, null, absDepPath, userID);
                        global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("{downloadNodeAndDependents}downloadNodeAndDependents").append(cqDepNode.getPath()).toString());
                        // The recursive result is discarded; only this node's path is returned to
                        // the caller.
                        this.downloadNodeAndDependents(cmsSession, cqDepNode, absDepPath, curDirIsViewOnly);
                    }
                }
            }
            global::CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("{downloadNodeAndDependents}nodeDownloadedFilePath").append(cmsObjectPath).toString());
            return cmsObjectPath;
        }
        catch (global::System.Exception ex) when (ex is global::java.lang.Exception || ex is global::System.Exception)
        {
            global::java.lang.Exception ex1 = Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(ex, Runtime.ByteCodeHelper.MapFlags.None);
            if (ex1 == null)
            {
                throw;
            }
            global::java.lang.Exception ex2 = ex1;
            global::CQConnectorUtil.WriteStackToLog(ex2, node.getPath());
            CQConnectorInterface.SetErrorMessage(ex2.getMessage());
            return (string)null;
        }
    }

    /// <summary>
    /// Forwards to the executor's missing-file list, which AddToMissingFile entries end up in.
    /// </summary>
    [LineNumberTable(new byte[]
    {
        155, 223, 130, 107
    })]
    private void ClearMissingFile()
    {
        global::CQConnectorInterface.m_executor.ClearMissingFileList();
    }

    /// <summary>
    /// Clears the task message held by the executor.
    /// </summary>
    [LineNumberTable(new byte[]
    {
        155, 233, 162, 107
    })]
    private void ResetErrorMessage()
    {
        global::CQConnectorInterface.m_executor.ClearTaskMessage();
    }

    /// <summary>
    /// Stores the internal error code on the shared executor; ClearOperationState sets it to 0.
    /// </summary>
    [LineNumberTable(new byte[]
    {
        154, 225, 66, 108
    })]
    private void setInternalError(int value)
    {
        global::CQConnectorInterface.m_executor.SetInternalError(value);
    }

    /// <summary>
    /// Clears the executor's count map.
    /// </summary>
    [LineNumberTable(new byte[]
    {
        154, 224, 98, 107
    })]
    private void clearCountMap()
    {
        global::CQConnectorInterface.m_executor.ClearCountMap();
    }

    /// <summary>
    /// Clears the reentrant state: the static node-path set, the mark map, and the executor's
    /// missing-file list and task message. It is public, so callers can reset this without clearing
    /// the rest of the operation state.
    /// </summary>
    [LineNumberTable(new byte[]
    {
        158, 146, 66, 107, 107, 107, 103, 103
    })]
    public virtual void ClearRenterantData()
    {
        global::CQConnectorUtil.WriteStringToLog("CLEARED REENTRANT DATA");
        global::CQConnectorInterface.m_nodePathSet.clear();
        global::CQConnectorInterface.m_markNodePathMap.clear();
        this.ClearMissingFile();
        this.ResetErrorMessage();
    }

    /// <summary>
    /// Answers per session whether lock tokens can be ignored, based on whether the version API
    /// package is installed for the given path. Only a true result is stored in the shared session
    /// map, so a false answer leads to a fresh server check on each call, while a cached true is
    /// returned whatever path is passed later.
    /// </summary>
    [LineNumberTable(new byte[]
    {
        154, 79, 162, 135, 138, 179, 137, 100, 143
    })]
    public virtual bool CQShouldIgnoreLockTokens(string cmsSession, string path)
    {
        global::java.util.HashMap sessionIgnoreLockTokensMap = global::CQConnectorUtil.m_sessionIgnoreLockTokensMap;
        if (sessionIgnoreLockTokensMap.containsKey((object)cmsSession))
        {
            return ((global::java.lang.Boolean)sessionIgnoreLockTokensMap.@get((object)cmsSession)).booleanValue();
        }
        int num = global::MyHttpClient.IsVersionAPIPackageInstalled(cmsSession, path) ? 1 : 0;
        if (num != 0)
        {
            sessionIgnoreLockTokensMap.put((object)cmsSession, (object)global::java.lang.Boolean.valueOf(num != 0));
        }
        return num != 0;
    }

    /// <summary>
    /// Merges the current node tokens into the stored lock-token list for the session and user,
    /// then writes the list back. Entries have the form "nodePath::lockToken::modTime", so a token
    /// "t1" on "/a/b" with time 1000 becomes "/a/b::t1::1000". An entry whose text before the first
    /// "::" equals the token's node path is overwritten; otherwise a new entry is appended. Does
    /// nothing when there are no tokens, and exceptions are only logged.
    /// </summary>
    [LineNumberTable(new byte[]
    {
        155, 30, 130, 103, 105, 134, 105, 105, 135,
        127, 0, 100, 115, 123, 127, 5, 127, 64, 134,
        127, 60, 115, 127, 65, 228, 57, 236, 75, 101,
        159, 59, 230, 72, 255, 23, 72, 3, 99, 141
    })]
    private void WriteTokenInfo(string cmsSession, string userId)
    {
        try
        {
            global::ConcurrentHashSet nodeTokenList = global::CQNodeToken.GetNodeTokenList();
            if (nodeTokenList.isEmpty())
                return;
            global::java.util.List tokenInfo = getLockTokenInfo(cmsSession, userId);
            // A null list from storage is treated as empty, so every token is appended.
            if (tokenInfo == null)
                tokenInfo = new global::java.util.ArrayList();
            global::java.util.Iterator iterator = nodeTokenList.iterator();
            while (iterator.hasNext())
            {
                global::CQNodeToken cqNodeToken = (global::CQNodeToken)iterator.next();
                bool flag = false;
                global::java.io.File file = new global::java.io.File(cqNodeToken.getFilePath());
                // Takes the modification time from the local file when it exists, otherwise the
                // time recorded on the token.
                long num = !file.exists() ? cqNodeToken.getFileModTime() : file.lastModified();
                // The scan does not stop at a match, so every entry for the same node path is
                // rewritten.
                for (int index = 0; index < tokenInfo.size(); ++index)
                {
                    string entry = (string)tokenInfo.@get(index);
                    if (!global::java.lang.String.instancehelper_isEmpty(entry))
                    {
                        if (!global::java.lang.String.instancehelper_equals(entry, ""))
                        {
                            string str = global::java.lang.String.instancehelper_substring(entry, 0, global::java.lang.String.instancehelper_indexOf(entry, "::"));
                            if (global::java.lang.String.instancehelper_equals(str, cqNodeToken.getNodePath()))
                            {
                                tokenInfo.@set(index, new global::java.lang.StringBuilder().append(cqNodeToken.getNodePath()).append("::").append(cqNodeToken.getLockToken()).append("::").append(num).toString());
                                flag = true;
                            }
                        }
                    }
                }
                if (!flag)
                    tokenInfo.add((object)new global::java.lang.StringBuilder().append(cqNodeToken.getNodePath()).append("::").append(cqNodeToken.getLockToken()).append("::").append(num).toString());
            }
            // The whole list is written back, including untouched entries for nodes with no
            // current token.
            setLockTockenInfo(cmsSession, userId, tokenInfo);
        }
        catch (global::System.Exception ex) when (ex is global::java.lang.Exception || ex is global::System.Exception)
        {
            global::java.lang.Exception ex1 = Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(ex, Runtime.ByteCodeHelper.MapFlags.None);
            if (ex1 == null)
            {
                throw;
            }
            global::java.lang.Exception ex2 = ex1;
            global::CQConnectorUtil.WriteStackToLog(getStackTrace(ex2));
        }
    }

    /// <summary>
    /// Returns the local path, m_currentDir + nodePath with backslashes, or null if the node does
    /// not exist on the server. The local copy is reused, with only its writable flag adjusted,
    /// when the current user has the node checked out or the server time is not newer than the
    /// file's. Otherwise a CQDownloadTask is queued and the path is returned at once, so the file
    /// may not be written yet.
    /// </summary>
    [LineNumberTable(new byte[]
    {
        156, 154, 129, 71, 127, 7, 168, 105, 131,
        132, 112, 164, 137, 137, 112, 163, 148, 112,
        227, 75, 108, 112, 141
    })]
    private string downloadContent(
      string cmsSession,
      global::CQNode cmsObjectNode,
      string nodePath,
      bool isReadOnly,
      bool curDirIsViewOnly)
    {
        string fileName = global::java.lang.String.instancehelper_replace(new global::java.lang.StringBuilder().append((object)this.m_currentDir).append(nodePath).toString(), '/', '\\');
        global::java.io.File file = new global::java.io.File(fileName);
        if (!cmsObjectNode.exists())
            return (string)null;
        bool readOnly = false;
        // The file is read-only when the current directory is view-only, or when read-only was
        // asked for and the user has not checked the node out. A checkout overrides isReadOnly but
        // not curDirIsViewOnly.
        if (curDirIsViewOnly || isReadOnly && !cmsObjectNode.isCheckedOutByCurrentUser())
            readOnly = true;
        if (file.exists())
        {
            if (cmsObjectNode.isCheckedOutByCurrentUser())
            {
                file.setWritable(!readOnly);
                return fileName;
            }
            // Both times are milliseconds since the epoch; equal times count as up to date, so no
            // download is queued.
            if (cmsObjectNode.getLastModified().getTime() <= file.lastModified())
            {
                file.setWritable(!readOnly);
                return fileName;
            }
        }
        global::CQConnectorUtil.WriteStringToLog("  {downloadContent} Get content", nodePath);
        global::CQConnectorInterface.ExecuteTask(new global::CQConnectorInterface.CQDownloadTask(cmsSession, nodePath, fileName, readOnly));
        global::CQConnectorUtil.WriteStringToLog("  {downloadContent} Get content", nodePath, true);
        return fileName;
    }

    /// <summary>
    /// Prerun runs on the calling thread before the task is handed to the shared executor, so its
    /// work finishes before the task can start on a worker thread. The method is static, so every
    /// caller feeds the same queue.
    /// </summary>
    [LineNumberTable(new byte[]
    {
        157,
        80,
        66,
        103,
        108
    })]
    public static void ExecuteTask(global::CQTask task)
    {
        task.Prerun();
        global::CQConnectorInterface.m_executor.execute(task);
    }
}
