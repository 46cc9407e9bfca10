/*
 * Uploads, checks in, locks and deletes repository nodes that mirror local files, talking to the
 * server through MyHttpClient and CQNode. Work that can run in parallel (uploads, dependency
 * lookups, dependent deletions) is wrapped in task objects and passed to ExecuteTask. The shared
 * set m_nodePathSet, locked on itself, records the node paths already handled in a run so that
 * each path is processed once. Failures are rarely thrown to the caller: they are logged and
 * recorded through m_executor as missing-file lines or task messages, and the methods return false
 * or null instead.
 */
using System;

public partial class CQConnectorInterface : global::java.lang.Object
{
	#region Fields
	private static global::javax.jcr.Repository m_rep;
	private static string m_server;
	private global::java.io.File m_currentDir;
	private static string m_missingFileMessage;
	private static global::org.w3c.dom.Document m_document;
	private static global::org.w3c.dom.Element m_element;
	private static bool m_RepositoryIsCQ;
	private static bool m_ShowDamFilesOnly;
	private static bool m_SortChildren;
	private static string[] m_DamFolders;
	private static int m_iAllowedChar;
	private static string m_allowedChars;
	#endregion
	/// <summary>
	/// Records a missing-file line. The argument is first read as a URI and written as its
	/// canonical local path. If that fails, the raw string is written as it is, which happens for
	/// text such as "Checkin failed: /x" that is not a valid file URI.
	/// </summary>
	public static void AddToMissingFile(string file)
	{
		try
		{
			global::java.io.File localFile = new global::java.io.File(new global::java.net.URI(file));
			m_executor.AddToMissingFileList(new global::java.lang.StringBuilder().append(localFile.getCanonicalPath()).append("\n").toString());
		}
		catch (global::System.Exception _x)
		{
			// A null mapping means the exception is not a java.lang.Exception, so it is rethrown
			// unchanged; only Java exceptions fall through to the handler.
			global::java.lang.Exception ex = global::IKVM.Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(_x, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
			if (null == ex)
			{
				throw;
			}
			m_executor.AddToMissingFileList(new global::java.lang.StringBuilder().append(file).append("\n").toString());
		}
	}
	/// <summary>
	/// Returns path once it exists on the server, creating any missing folders from the top down,
	/// or null if it can't. For example, with only "a" present, "a/b/c" recurses to "a/b", which
	/// recurses to "a"; that returns "a", then "b" is created under it and "a/b" is returned, then
	/// "c" is created. A path with no slash that does not exist gives null.
	/// </summary>
	public static string EnsureExist(string cmsSession, bool isDAM, string path)
	{
		string existingPath = null;
		if (MyHttpClient.PathExists(cmsSession, path))
		{
			existingPath = path;
		}
		else if (global::java.lang.String.instancehelper_indexOf(path, "/") != -1)
		{
			// 47 is the character code of '/', so this takes the parent part before the last
			// slash.
			string parentPath = EnsureExist(cmsSession, isDAM, global::java.lang.String.instancehelper_substring(path, 0, global::java.lang.String.instancehelper_lastIndexOf(path, 47)));
			if (null != parentPath)
			{
				if (MyHttpClient.CreateFolder(cmsSession, parentPath, global::java.lang.String.instancehelper_substring(path, global::java.lang.String.instancehelper_lastIndexOf(path, 47) + 1), isDAM))
				{
					existingPath = path;
				}
				else if (MyHttpClient.PathExists(cmsSession, path))
				{
					existingPath = path;
				}
			}
		}
		return existingPath;
	}
	/// <summary>
	/// Returns true only on a cache hit for the target path; otherwise it queues the upload and
	/// returns false whether or not that upload later succeeds.
	/// </summary>
	public static bool uploadSingleNode(string session, CQNode node, string localFilePath, string nodeName, string[] dependency, string userId, bool isMainNode, string baseFilePath)
	{
		try
		{
			string text = new global::java.lang.StringBuilder().append(node.getPath()).append("/").append(nodeName).toString();
			// The membership check and the add happen under one lock, so two threads can never
			// both claim the same path. Because the path is added before the name is validated, a
			// later call for a rejected path returns true from the cache.
			lock (m_nodePathSet)
			{
				if (m_nodePathSet.contains((object)text))
				{
					CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("  {uploadSingleNode} CACHE HIT").append(text).toString());
					return true;
				}
				CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("  {uploadSingleNode} Adding").append(text).toString());
				m_nodePathSet.add((object)text);
				dumpNodeMap();
				if (!checkIfNodeNameIsValid(nodeName, true))
				{
					// With a non-empty baseFilePath, the error is filed under that base file;
					// otherwise the overloads without it are used.
					if (null != baseFilePath && !global::java.lang.String.instancehelper_isEmpty(baseFilePath))
					{
						AddToMissingFile(new global::java.lang.StringBuilder().append(text).append(" (").append(CQConnectorUtil.GetNodeNameHasInvalidCharsMsg()).append(")").toString(), baseFilePath);
						nodeInternalError(baseFilePath);
					}
					else
					{
						AddToMissingFile(new global::java.lang.StringBuilder().append(text).append(" (").append(CQConnectorUtil.GetNodeNameHasInvalidCharsMsg()).append(")").toString());
						nodeInternalError();
					}
					return false;
				}
			}
			ExecuteTask(new CQConnectorInterface.UploadSingleNodeTask(session, node, nodeName, localFilePath, dependency, isMainNode, baseFilePath));
		}
		catch (global::System.Exception _x)
		{
			global::java.lang.Exception ex = global::IKVM.Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(_x, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
			if (null == ex)
			{
				throw;
			}
			global::java.lang.Exception ex8 = ex;
			CQConnectorUtil.WriteStackToLog(getStackTrace(ex8));
			if (null != baseFilePath && !global::java.lang.String.instancehelper_isEmpty(baseFilePath))
			{
				SetErrorMessage(global::java.lang.Throwable.instancehelper_getMessage((global::System.Exception)ex8), baseFilePath);
			}
			else
			{
				SetErrorMessage(global::java.lang.Throwable.instancehelper_getMessage((global::System.Exception)ex8));
			}
		}
		return false;
	}
	/// <summary>
	/// Uploads new content only when the local file is present. On success the local copy is made
	/// read-only; on failure a "Checkin failed" line is recorded. An exception is logged and
	/// reported as a task message, and the result keeps the value it had at that point.
	/// </summary>
	public static bool ExecuteCheckin(string cmsSession, CQNode node, string localFilePath, string nodePath, string versionLabel, string[] dependency, global::java.util.List lockTokenInfos, bool ignoreLockTokens)
	{
		bool checkedIn = false;
		try
		{
			global::java.io.File file = new global::java.io.File(localFilePath);
			if (file.exists())
			{
				CQConnectorUtil.WriteStringToLog("CHECKIN: Uploading file", localFilePath);
				checkedIn = updateContentOfNode(cmsSession, node, localFilePath, nodePath, versionLabel, dependency, lockTokenInfos, ignoreLockTokens);
			}
			else
			{
				SetErrorMessage(new global::java.lang.StringBuilder().append("Cannot Checkin File: ").append(localFilePath).append(" (File is missing from the disk)").toString());
			}
			if (!checkedIn)
			{
				AddToMissingFile(new global::java.lang.StringBuilder().append("Checkin failed: ").append(nodePath).toString());
			}
			else
			{
				CQConnectorUtil.makeLocalFileReadOnly(localFilePath);
				CQConnectorUtil.WriteStringToLog("CHECKIN: Marked local file read only", localFilePath);
			}
		}
		catch (global::System.Exception _x)
		{
			global::java.lang.Exception ex = global::IKVM.Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(_x, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
			if (null == ex)
			{
				throw;
			}
			global::java.lang.Exception ex2 = ex;
			CQConnectorUtil.WriteStackToLog((global::System.Exception)ex2, nodePath);
			SetErrorMessage(global::java.lang.Throwable.instancehelper_getMessage((global::System.Exception)ex2));
		}
		return checkedIn;
	}
	public static void SetErrorMessage(string errMsg)
	{
		m_executor.AddTaskMessage(errMsg);
	}
	/// <summary>
	/// When lock tokens are ignored, the label is added over plain HTTP rather than WebDAV.
	/// </summary>
	public virtual void addVersionLabel(string cmsSession, string nodePath, string versionLabel, bool ignoreLockTokens)
	{
		if (!ignoreLockTokens)
		{
			addVersionLabelWebdav(cmsSession, nodePath, versionLabel);
		}
		else
		{
			addVersionLabelHttp(cmsSession, nodePath, versionLabel);
		}
	}
	/// <summary>
	/// Locking is enabled on the node first if it is not lockable. The fourth argument to lockNode
	/// is true only when the lock/unlock menu is enabled.
	/// </summary>
	private bool NodeTryCheckout(string cmsSession, CQNode node, string nodePath, bool isNodeDamAsset, string userId, string filePath, bool ignoreLockTokens)
	{
		try
		{
			if (!node.isLockable())
			{
				enableLocking(cmsSession, nodePath);
			}
			string lockToken = lockNode(cmsSession, nodePath, userId, !CQConnectorUtil.IsLockUnLockMenuDisabled(), ignoreLockTokens);
			if (null != lockToken)
			{
				// The token is kept for later calls only when lock tokens are in use.
				if (!ignoreLockTokens)
				{
					appendLockToken(nodePath, lockToken, userId, filePath);
				}
			}
			else
			{
				// With the lock menu disabled, a missing token is not an error and checkout counts
				// as done.
				if (CQConnectorUtil.IsLockUnLockMenuDisabled())
				{
					return true;
				}
				setListOfMissingFile(new global::java.lang.StringBuilder().append(nodePath).append(" can't be locked.").toString());
			}
			return null != lockToken;
		}
		catch (global::System.Exception _x)
		{
			global::java.lang.Exception ex = global::IKVM.Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(_x, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
			if (null == ex)
			{
				throw;
			}
			global::java.lang.Exception ex2 = ex;
			CQConnectorUtil.WriteStackToLog(getStackTrace(ex2));
			// If another user holds the lock, the message names that owner; otherwise the
			// exception text is used.
			string lockOwner = node.getLockOwner();
			if (null != lockOwner && !global::java.lang.String.instancehelper_equals(lockOwner, (object)MyHttpClient.GetUserID(cmsSession)))
			{
				setListOfMissingFile(new global::java.lang.StringBuilder().append(nodePath).append(" is locked by ").append(lockOwner).toString());
			}
			else
			{
				setListOfMissingFile(global::java.lang.Throwable.instancehelper_getMessage((global::System.Exception)ex2));
			}
		}
		return false;
	}
	/// <summary>
	/// Queues one DependencyTask per dependent of the node, all sharing document and elems. Errors
	/// while listing or queueing are only logged.
	/// </summary>
	private void getDependencyData(CQNode node, string cmsSession, global::org.w3c.dom.Document document, bool allDependents, ConcurrentHashSet elems)
	{
		string path = node.getPath();
		try
		{
			global::java.util.List dependents = node.getFmDependents();
			global::java.util.Iterator iterator = dependents.iterator();
			while (iterator.hasNext())
			{
				string dependent = (string)iterator.next();
				ExecuteTask(new CQConnectorInterface.DependencyTask(this, dependent, path, cmsSession, node, document, elems, allDependents));
			}
		}
		catch (global::System.Exception _x)
		{
			global::java.lang.Exception ex = global::IKVM.Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(_x, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
			if (null == ex)
			{
				throw;
			}
			global::java.lang.Exception ex2 = ex;
			CQConnectorUtil.WriteStackToLog((global::System.Exception)ex2);
		}
	}
	/// <summary>
	/// Atomic check-and-mark: the first call for a path returns false and marks it, and every later
	/// call returns true.
	/// </summary>
	private bool fileAlreadyProcessed(string absDepPath)
	{
		lock (m_nodePathSet)
		{
			if (m_nodePathSet.contains((object)absDepPath))
			{
				CQConnectorUtil.WriteStringToLog("  {syncronizeMap} CACHE HIT ", absDepPath);
				return true;
			}
			m_nodePathSet.add((object)absDepPath);
			dumpNodeMap();
		}
		return false;
	}
	/// <summary>
	/// Resolves depPath against basePath as file URLs and returns the resulting path. For example,
	/// base "/content/dam/a/" with "b/c.xml" gives "/content/dam/a/b/c.xml". Any result still
	/// containing "..", even within a name, is rejected with null, as is any parse error.
	/// </summary>
	private static string relativizeNodePath(string basePath, string depPath)
	{
		string text = null;
		try
		{
			global::java.net.URL baseUrl = new global::java.net.URL(new global::java.lang.StringBuilder().append("file://").append(basePath).toString());
			global::java.net.URL url = new global::java.net.URL(baseUrl, depPath);
			text = url.getPath();
			if (text.Contains(".."))
			{
				CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("Could not relativize: ").append(depPath).toString(), basePath);
				text = null;
			}
		}
		catch (global::System.Exception _x)
		{
			global::java.lang.Exception ex = global::IKVM.Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(_x, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
			if (null == ex)
			{
				throw;
			}
			global::java.lang.Exception ex2 = ex;
			CQConnectorUtil.WriteStackToLog((global::System.Exception)ex2, new global::java.lang.StringBuilder().append("Could not relativize: ").append(depPath).append(" for: ").append(basePath).toString());
			text = null;
		}
		return text;
	}
	/// <summary>
	/// Walks a node and, if asked, its dependents, all sharing one status flag. Once any step sets
	/// status to false, every pending step stops at its next check. The node is marked processed
	/// before anything else, so revisits end at once.
	/// </summary>
	private void removeFilesFromCQ(string cmsSession, CQNode cmsNode, bool includeDependents, global::java.util.concurrent.atomic.AtomicBoolean status)
	{
		if (!status.get())
		{
			return;
		}
		if (fileAlreadyProcessed(cmsNode.getPath()))
		{
			return;
		}
		string path = cmsNode.getPath();
		CQConnectorUtil.WriteStringToLog("DELETE NODE: started...", path);
		// A node that no longer exists counts as success and leaves status unchanged.
		if (!cmsNode.exists())
		{
			CQConnectorUtil.WriteStringToLog("DELETE NODE: Node already deleted. Success", path);
			return;
		}
		// A checked-out node stops the whole operation by clearing the shared flag.
		if (cmsNode.isCheckedOut())
		{
			CQConnectorUtil.WriteStringToLog("DELETE NODE: Node already checkedout. Failure", path);
			status.set(false);
			return;
		}
		if (includeDependents)
		{
			global::java.util.List dependents = cmsNode.getFmDependents();
			global::java.util.Iterator iterator = dependents.iterator();
			while (iterator.hasNext())
			{
				string dependent = (string)iterator.next();
				if (!status.get())
				{
					return;
				}
				// Dependents are resolved relative to the node's folder: for
				// "/content/dam/a/main.xml" the base is "/content/dam/a/". Those that can't be
				// resolved are skipped.
				string dependentPath = relativizeNodePath(global::java.lang.String.instancehelper_substring(path, 0, global::java.lang.String.instancehelper_lastIndexOf(path, "/") + 1), dependent);
				if (null != dependentPath)
				{
					ExecuteTask(new CQConnectorInterface.DeleteDependentTask(this, dependentPath, cmsSession, cmsNode, includeDependents, status));
				}
			}
		}
	}
	/// <summary>
	/// Puts the local file's content at newNodesPath. On failure it records a "Creation failed"
	/// line. On success it queues locking, sets the dependents property on a new CQNode for that
	/// path and, if isMainNode, stores the path in m_uploadMainNodePath. Exceptions are only
	/// logged.
	/// </summary>
	private static void executeUploadTask(string session, CQNode node, string newNodesPath, string nodeName, string localFilePath, string[] dependency, bool isMainNode, string baseFilePath)
	{
		try
		{
			bool isDamAsset = node.isDamAsset();
			CQConnectorUtil.WriteStringToLog("  {executeUploadTask} Upload Content", newNodesPath);
			if (!MyHttpClient.PutNodeContent(session, newNodesPath, localFilePath, node.getComment(), "upload"))
			{
				CQConnectorUtil.WriteStringToLog("  {executeUploadTask} Upload Content failed", newNodesPath, true);
				if (null != baseFilePath && !global::java.lang.String.instancehelper_isEmpty(baseFilePath))
				{
					AddToMissingFile(new global::java.lang.StringBuilder().append("Creation failed: ").append(newNodesPath).toString(), baseFilePath);
				}
				else
				{
					AddToMissingFile(new global::java.lang.StringBuilder().append("Creation failed: ").append(newNodesPath).toString());
				}
			}
			else
			{
				CQConnectorUtil.WriteStringToLog("  {executeUploadTask} Upload Content", newNodesPath, true);
				queueEnableLocking(session, newNodesPath);
				CQNode cQNode = new CQNode(session, null, newNodesPath, node.getUserID());
				// Non-DAM nodes are checked out around the property write and checked back in
				// afterwards; DAM assets are written without checkout.
				if (!isDamAsset && !cQNode.isCheckedOut())
				{
					cQNode.setCheckOut(true);
				}
				setFMDependentProperty(session, cQNode, newNodesPath, dependency, isDamAsset);
				if (!isDamAsset && cQNode.isCheckedOut())
				{
					cQNode.setCheckOut(false);
				}
				if (isMainNode)
				{
					m_uploadMainNodePath = newNodesPath;
				}
			}
		}
		catch (global::System.Exception _x)
		{
			global::java.lang.Exception ex = global::IKVM.Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(_x, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
			if (null == ex)
			{
				throw;
			}
			global::java.lang.Exception ex2 = ex;
			CQConnectorUtil.WriteStackToLog((global::System.Exception)ex2, newNodesPath);
		}
	}
}
