/*
 * Wraps CQ server operations: downloading a node (with dependents, alone, or at a version),
 * cancelling a checkout, mapping node paths to local working-folder paths, checking in files
 * listed in an XML file, and deleting nodes. Each public operation clears operation state, points
 * the shared m_currentDir field at the session's working folder, builds a CQNode and checks that
 * it exists. It then brackets its work between initExecutor and exitExecutor, handing units of
 * work to ExecuteTask. Failures are caught, logged with WriteStackToLog and stored through
 * SetErrorMessage instead of being thrown, so callers see null, false or the executor status.
 */
using System;

using java.util.concurrent.atomic;

using org.apache.jackrabbit.webdav.xml;
using org.apache.commons.io;

using java.lang;
using java.util;
using java.io;

public partial class CQConnectorInterface : java.lang.Object
{
    /*
    // Method: CRXNodeDownloadDependents
    // This method is used for downloading the node and its dependents from CQ Server
    // Input Params: cmsSession,nodePath
    // Return: CMS File
    */
	public virtual string CRXNodeDownloadDependents(string cmsSession, string nodePath) {
		CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadDependents} clearing state");
		// ClearOperationState runs before m_currentDir is set, the same order every state-changing
		// operation in this class uses.
		ClearOperationState();

		m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
		CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadDependents} current dir " + m_currentDir);
		string downloadNodePath = null;
		try {
			string userId = MyHttpClient.GetUserID(cmsSession);
			CQNode cqRootNode = new CQNode(cmsSession, null, nodePath, userId);
			CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadDependents} root node " + cqRootNode.getName());

			// A missing root node is recorded through AddToMissingFile and the method returns
			// before initExecutor runs, so there is no executor to close on this path.
			if (!cqRootNode.exists()) {
				AddToMissingFile(nodePath);
				return null;
			}
			
			CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadDependents} root node exists");

			CQConnectorUtil.WriteStringToLog("{NodeDownloadDependents} Download file(s)", nodePath);
			CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadDependents} init executror");
			initExecutor();

			CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadDependents} downloading dependants");
			downloadNodePath = downloadNodeAndDependents(cmsSession, cqRootNode, nodePath, false);
			CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadDependents} dependants result = " + downloadNodePath);
			CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadDependents} end downloading dependants");

			exitExecutor();
			CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadDependents} end exetor");
			CQConnectorUtil.WriteStringToLog("{NodeDownloadDependents} Download file(s)", nodePath, true);
		} catch (java.lang.Exception e) {
            CQConnectorUtil.WriteStackToLog(  e, nodePath);
            SetErrorMessage(e.getMessage());
		}

		// The returned path must also exist on disk. If the download path is null, missing, or the
		// try block threw, the method returns null.
		if (downloadNodePath != null && new File(downloadNodePath).exists()) {
			CQConnectorUtil.WriteStringToLog("{CRXNodeDownloadDependents}return node exists and returning file");
			return downloadNodePath;
		}
		
		return null;
	}

	/*
    // Method: CRXNodeDownload
    // This method is used for downloading the node from CQ Server
    // Input Params: cmsSession,nodePath
    // Return: CMS File
    */
	public virtual string CRXNodeDownload(string cmsSession, string nodePath) {
		ClearOperationState();

		m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
		CQConnectorUtil.WriteStringToLog("{NodeDownload} appdir" + m_currentDir);
		string downloadNodePath = null;
		try {
			string userId = MyHttpClient.GetUserID(cmsSession);
			CQConnectorUtil.WriteStringToLog("{NodeDownload} userid" + userId);

			CQNode cqRootNode = new CQNode(cmsSession, null, nodePath, userId);
			CQConnectorUtil.WriteStringToLog("{NodeDownload} cqRootNode" + cqRootNode.getPath());

			if (!cqRootNode.exists()) {
				AddToMissingFile(nodePath);
				return null;
			}

			CQConnectorUtil.WriteStringToLog("{NodeDownload} Download file", nodePath);
			initExecutor();
			// Unlike CRXNodeDownloadDependents, the path from downloadContent is returned without
			// checking that the file exists.
			downloadNodePath = downloadContent(cmsSession, cqRootNode, nodePath, true, false);
			exitExecutor();

			CQConnectorUtil.WriteStringToLog("{NodeDownload} Download file returnnode", downloadNodePath);
			CQConnectorUtil.WriteStringToLog("{NodeDownload} Download file", nodePath, true);
		} catch (java.lang.Exception e) {
            CQConnectorUtil.WriteStackToLog(  e, nodePath);
            SetErrorMessage(e.getMessage());
		}

		return downloadNodePath;
	}

	/*
    // Method: CRXNodeDownloadVersion
    // This method is used for downloading a version of the node from CQ Server
    // Input Params: cmsSession,nodePath,version
    // Return: CMS File
    */
    public virtual string CRXNodeDownloadVersion(string cmsSession, string nodePath,
			string version) {
		ClearOperationState();
		m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
		string downloadNodePath = null;

		try {
			string userId = MyHttpClient.GetUserID(cmsSession);
			CQNode cqRootNode = new CQNode(cmsSession, null, nodePath, userId);

			if (!cqRootNode.exists()) {
				AddToMissingFile(nodePath);
				return null;
			}

			// The version is appended to the local file name and separators are flipped. For
			// example, working folder C:\work, nodePath /content/a.txt and version 1.2 give
			// C:\work\content\a.txt_1.2.
			downloadNodePath = (m_currentDir + nodePath + "_" + version).Replace('/', '\\');
			// nodePath and version come from the caller, so a ".." segment could point outside the
			// working folder. Such paths are logged and null is returned before anything is
			// written.
			if (!isInsideWorkingDir(m_currentDir.getPath(), downloadNodePath)) {
				CQConnectorUtil.WriteStringToLog("{NodeDownloadVersion} Path outside working folder", downloadNodePath);
				return null;
			}
			string downloadPath = null;
			string relativeDloadPath = null;
			// "latest" downloads the live node itself. Any other label is first resolved to a
			// version node, and that node's "/original" child is fetched.
			if (version.Equals("latest")) {
				relativeDloadPath = nodePath;
			} else {
				downloadPath = MyHttpClient.GetVersionNodePath(cmsSession, nodePath, version);
				// If the version lookup returns null or an empty path, the method returns null
				// before the executor is started.
				if (downloadPath == null || string.IsNullOrEmpty(downloadPath)) {
					return null;
				}
				relativeDloadPath = downloadPath + "/original";
			}

			CQConnectorUtil.WriteStringToLog("{NodeDownloadVersion} Download file version", downloadNodePath);
			initExecutor();
            ExecuteTask(new CQDownloadTask(cmsSession, relativeDloadPath, downloadNodePath, false));

			File nodeFile = new File(downloadNodePath);
			exitExecutor();
			// File existence is tested only after exitExecutor returns. A file that is not there
			// turns the result into null, even though the path was built.
			if (!nodeFile.exists()) {
				downloadNodePath = null;
			}
			CQConnectorUtil.WriteStringToLog("{NodeDownloadVersion} Download file version", downloadNodePath, true);
		} catch (java.lang.Exception e) {
            CQConnectorUtil.WriteStackToLog(  e, nodePath + "_" + version);
            SetErrorMessage(e.getMessage());
		}

		return downloadNodePath;
	}

	/*
	 * Method: CRXNodeCancelCheckout Parameters: cmsSession - used for cm
	 * communication nodePath - CQ Path of the file or Directory revertAllFile -
	 * Reverts all files revertUnchangedFiles - Reverts all folders/files with
	 * unchanged properties Tries to cancel the checkout of a file or folder from
	 * the CQ server. Return: True if file is successfully cancelled, else returns
	 * False
	 */
    public virtual bool CRXNodeCancelCheckout(string cmsSession, string nodePath,
			bool revertAllFile,  bool revertUnchangedFiles) {

		ClearOperationState();
		int ret = 0;
		m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);

		try {
			string userId = MyHttpClient.GetUserID(cmsSession);
			// The lock-token decision is made once. When set, it supplies an empty token list to
			// the cancel task and skips RemoveToken afterwards.
			int ignoreLockTokens = CQShouldIgnoreLockTokens(cmsSession, nodePath) ? 1 : 0;

			CQNode cqRootNode = new CQNode(cmsSession, null, nodePath, userId);

			if (!cqRootNode.exists()) {
				// ret is still 0 here, so a missing node yields false.
				return ret != 0;
			}

			// The shared node-token list is emptied before the cancel task runs.
			CQNodeToken.ClearNodeTokenList();

			CQConnectorUtil.WriteStringToLog("{NodeCancelCheckout} Cancel Checkout File");
			initExecutor();

			object lockTokenList = (ignoreLockTokens != 0) ? new ArrayList() : getLockTokenInfo(cmsSession, userId);
			ExecuteTask(new CancelCheckoutInit(this, cmsSession, nodePath, revertAllFile, revertUnchangedFiles, userId,
					(List) lockTokenList, ignoreLockTokens != 0));

			exitExecutor();
			CQConnectorUtil.WriteStringToLog("{NodeCancelCheckout} Cancel Checkout File", true);
			if (ignoreLockTokens != 0) {
				// do not remove locktokens
			} else {
				RemoveToken(cmsSession, userId);
			}
		} catch (java.lang.Exception e) {
                CQConnectorUtil.WriteStackToLog(  e, nodePath);
                SetErrorMessage(e.getMessage());
		}
		
		// The result comes from the executor's task status, not from ret. The catch path returns
		// the status as well.
		return m_executor.GetTaskStatus();
	}


	/*
    // Method: CQNodeGetCheckedOutFilePath
    // This method is used for getting the path of node checked out from CQ Server
    // Input Params: cmsSession,Node Path
    // Return: Full File path on File system
    */
	public virtual string CQNodeGetCheckedOutFilePath(string cmsSession,  string nodePath ) {
		// Pure path arithmetic: the server is not contacted and no existence check is made.
		// Forward slashes become backslashes, so /content/x under the working folder C:\work gives
		// C:\work\content\x.
		string nodeFullPath = CQConnectorUtil.getWorkingApplicationDir(cmsSession) + nodePath;
		return nodeFullPath.Replace('/', '\\');
	}

	/*
	 * Method: CMSNodeCheckinGetNode Parameters: cmsSession - used for cm
	 * communication nodePath - Relative path of file from the workspace directory
	 * Method used to get node for checkin. This method 1. finds the passed NodePath
	 * 2. returns the full file system path of the node
	 */
	public virtual string CMSNodeCheckinGetNode(string cmsSession,  string nodePath ) {
		m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
		string nodeFullPath = null;

		try {
			CQConnectorUtil.WriteStringToLog("{NodeGetPath} Get Node", nodePath);
			CQNode cqNode = new CQNode(cmsSession, null, nodePath, MyHttpClient.GetUserID(cmsSession));
			CQConnectorUtil.WriteStringToLog("{NodeGetPath} Get Node", nodePath, true);

			// A node that does not exist yields null. An exception also ends with null, because
			// nodeFullPath is still unset when the catch runs.
			if (!cqNode.exists()) {
				return null;
			}

			// The path comes from cqNode.getPath() rather than the nodePath argument.
			nodeFullPath = m_currentDir + cqNode.getPath();
			nodeFullPath = nodeFullPath.Replace('/', '\\');

			return nodeFullPath;
		} catch (java.lang.Exception e) {
                CQConnectorUtil.WriteStackToLog(  e, nodePath);
		}

		return nodeFullPath;
	}

	/*
	 * Method: CRXNodeCheckin Parameters: String cmsSession,String xmlFileName -
	 * XML Filename
	 */
	public virtual void CRXNodeCheckin(string cmsSession,  string xmlFileName, string versionLabel ) {
		ClearOperationState();
		m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);

		try {
			ArrayList CQXMLFileNodes = CQXmlParser.parseXML(xmlFileName);

			CQConnectorUtil.WriteStringToLog("{NodeCheckin} Checkin file(s)");
			initExecutor();

			int isAsset = 0;
			string nodePath = null;
			string userId = MyHttpClient.GetUserID(cmsSession);
			string workingDir = m_currentDir.getPath();

			// Only the first file in the XML list decides nodePath and whether every file in this
			// checkin is treated as a DAM asset. An empty list leaves nodePath null and isAsset 0.
			if (CQXMLFileNodes.size() > 0 )
			{
				nodePath = CQConnectorUtil.getRelativePath(((CQFileNode) CQXMLFileNodes.@get(0)).getFile(), workingDir, "\\");
				// A relative path starting with ".." means the first file lies outside the working
				// folder. The executor is already running here, so it is closed before returning.
				if (nodePath == null || string.IsNullOrEmpty(nodePath) || nodePath.StartsWith("..")) {
				  AddToMissingFile("Checkin failed (Cannot resolve node): " + nodePath);
				  exitExecutor();
				  return;
				}
				// The relative path uses backslashes, as requested in the call above, and is
				// turned into a server path with forward slashes.
				nodePath = nodePath.Replace('\\', '/');
				isAsset = new CQNode(cmsSession, null, nodePath, userId).isDamAsset() ? 1 : 0;
			}

			// When the XML list is empty, nodePath is still null at this point.
			int ignoreLockTokens = CQShouldIgnoreLockTokens(cmsSession, nodePath) ? 1 : 0;

			object lockTokenList = (ignoreLockTokens != 0) ? new ArrayList() : getLockTokenInfo(cmsSession, userId);

			Iterator fileNodeIter = CQXMLFileNodes.iterator();
			while (fileNodeIter.hasNext()) {
				CQFileNode cqXMLFileNode = (CQFileNode) fileNodeIter.next();
				// Entries for files that were already processed are skipped, so duplicates in the
				// XML produce no second task.
				if (fileAlreadyProcessed(cqXMLFileNode.getFile())) {
					CQConnectorUtil.WriteStringToLog("CHECKIN: Already processed: " + cqXMLFileNode.getFile());
					continue;
				}

				CQConnectorUtil.WriteStringToLog("CHECKIN: Now processing: " + cqXMLFileNode.getFile());
				ExecuteTask(new CheckinOrUploadTask(cmsSession, cqXMLFileNode, versionLabel, userId, workingDir,
						isAsset != 0, (List) lockTokenList, ignoreLockTokens != 0));
			}


			exitExecutor();

			CQConnectorUtil.WriteStringToLog("CHECKIN: Update Properties");
			// Property updates, token removal and version labelling run only after exitExecutor,
			// in that order. All of them use the nodePath derived from the first file.
			updateProperties(cmsSession, nodePath, m_propertyMap);

            if (ignoreLockTokens == 0) {
				CQConnectorUtil.WriteStringToLog("CHECKIN: Removing tokens");
				RemoveToken(cmsSession, userId);
			}

			CQConnectorUtil.WriteStringToLog("CHECKIN: Add Version Labels");
			// Version labels are added from here only when the custom package is not installed on
			// the server.
			if (!CQIsCustomPackageInstalled(cmsSession)) {
				addVersionLabelOnAllNodes(cmsSession, versionLabel, ignoreLockTokens != 0);
			}
		} catch (java.lang.Exception e) {
                CQConnectorUtil.WriteStackToLog(  e );
                SetErrorMessage(e.getMessage());
		}
	}

	/*
	 * Method: CRXNodeDelete Parameters: cmsSession - used for cm communication
	 * cmsNodePath - Path of the node to be deleted includeDependents - Deletes the
	 * dependent nodes of the node to be deleted
	 */
	public virtual bool CRXNodeDelete(string cmsSession,  string cmsNodePath,
			bool includeDependents ) {

		ClearOperationState();
		// The flag starts true and is shared with the delete tasks, which can set it to false.
		// Because it starts true, a node that does not exist reports success.
		AtomicBoolean returnVal = new AtomicBoolean(true);
		m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);

		try {
			string userId = MyHttpClient.GetUserID(cmsSession);
			CQNode cqNode = new CQNode(cmsSession, null, cmsNodePath, userId);

			if (!cqNode.exists()) {
				return returnVal.@get();
			}
			CQConnectorUtil.WriteStringToLog("{NodeDelete} Delete file(s)", cmsNodePath);
			initExecutor();

			// Without dependents, a folder holding locked nodes is refused outright and nothing is
			// removed.
			if (!includeDependents && folderHasLockedNodes(cmsSession, cqNode)) {
				returnVal.set(false);
				SetErrorMessage("Check permissions, and lock status.");
			} else {
				removeFilesFromCQ(cmsSession, cqNode, includeDependents, returnVal);
				if (!returnVal.@get()) {
					SetErrorMessage("Check file permissions, and lock status.");
				}
			}

			exitExecutor();

			// The second phase runs only if the first phase left the flag true. Each path in
			// m_nodePathSet gets its own DeleteNodeTask, and all of them share returnVal.
			if (returnVal.@get()) {
				initExecutor();

				Iterator iter = m_nodePathSet.iterator();
				while (iter.hasNext()) {
					string path = (string) iter.next();
					ExecuteTask(new DeleteNodeTask(this, path, cmsSession, cmsNodePath, returnVal));
				}

				exitExecutor();
			} else {
				CQConnectorUtil.WriteStringToLog("{NodeDelete} Delete failed, refreshingsession");
			}
		} catch (java.lang.Exception e) {
                CQConnectorUtil.WriteStackToLog(  e, cmsNodePath);
                SetErrorMessage(e.getMessage());
                // Any exception reports failure, even if some deletions had already succeeded.
                return false;
		}

		return returnVal.@get();
	}

	/// <summary>
	/// Canonical paths resolve ".." segments, so a traversal is compared by where it really lands.
	/// </summary>
	private static bool isInsideWorkingDir(string baseDir, string path) {
		string basePath = new File(baseDir).getCanonicalPath();
		string targetPath = new File(path).getCanonicalPath();
		// Appending the separator stops a sibling such as C:\work2 from matching the base C:\work.
		string prefix = basePath.EndsWith(File.separator) ? basePath : basePath + File.separator;
		// The comparison is ordinal and ignores case, so C:\Work\a is accepted under C:\work.
		return targetPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
	}

	/*
	 * Method: getVersionHistoryNode Parameters: versionHistory - Version History
	 * name Method is used to get the CQ Node present in versionHistory node on CQ
	 */
	private  CQNode getVersionHistoryNode(string cmsSession, string versionHistory) {
		try {
            // Builds a query-builder request body: full hit output, ordered by path, limited to
            // JCR_VERSION_STORAGE, matching the version-history name as full text. p.limit=-1
            // removes the result cap and the offset starts at 0.
            StringBuilder body = new StringBuilder();
            body.append("p.hitwriter=full&");
            body.append("orderby=path&");
            body.append("path=" + JCR_VERSION_STORAGE + "&");
            body.append("fulltext=" + versionHistory + "&");
            body.append("p.limit=-1&");
            body.append("p.offset=0");

        string response = executeQuery(cmsSession, body);
        // An empty response yields null. Otherwise matchVersionHistoryNode picks the node out of
        // the response.
        return string.IsNullOrEmpty(response) ? null : matchVersionHistoryNode(cmsSession, response);
        } catch (java.lang.Exception e) {
            // On error the stack trace is logged, the message is stored, and the method falls
            // through to return null.
            CQConnectorUtil.WriteStackToLog(e);
            SetErrorMessage(e.getMessage());
        }
        return null;
    }
}
