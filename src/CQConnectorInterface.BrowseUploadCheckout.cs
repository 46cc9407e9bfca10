/*
 * Exposes the repository operations for one HTTP session identified by cmsSession: running a
 * search, listing child nodes, logging out, adding folders, uploading files or folder trees,
 * checking for dependents, and opening or checking out nodes. Most entry points first call
 * ClearOperationState and then delegate to helpers such as CQNode, MyHttpClient and CQXmlParser. A
 * caught Java exception is logged and its message is stored with SetErrorMessage, and the method
 * returns null or false instead of throwing. Uploads and downloads run between initExecutor and
 * exitExecutor. Upload results come from the static fields m_propertyMap and m_uploadMainNodePath,
 * so every instance shares them.
 */
using System;
using IKVM.Runtime;
using java = global::java;

public partial class CQConnectorInterface : global::java.lang.Object
{
	/// <summary>
	/// Builds a query from queryFile, runs it with executeQuery, and turns the raw result into the
	/// returned search result. ClearOperationState runs before the try, so an error left by an
	/// earlier call is cleared even when this call fails early.
	/// </summary>
	public virtual string CQAdvanceSearchQueryExec(string cmsSession, string queryFile)
	{
		this.ClearOperationState();
		try
		{
			global::java.lang.StringBuilder stringBuilder = null;
			CQConnectorUtil.WriteStringToLog("{AdvanceSearch} Query Builder");
			stringBuilder = this.buildQuery(queryFile);
			CQConnectorUtil.WriteStringToLog("{AdvanceSearch} Query Builder", true);
			// A null or zero-length query skips execution, and the method returns null without
			// setting an error message.
			if (stringBuilder != null && stringBuilder.length() != 0)
			{
				CQConnectorUtil.WriteStringToLog("{AdvanceSearch} Query Execute");
				string queryResult = this.executeQuery(cmsSession, stringBuilder);
				CQConnectorUtil.WriteStringToLog("{AdvanceSearch} Query Execute", true);
				// An empty raw result also ends in a null return with no error message.
				if (!global::java.lang.String.instancehelper_isEmpty(queryResult))
				{
					CQConnectorUtil.WriteStringToLog("{AdvanceSearch} Query - Search Result");
					string result = this.createSearchResult(cmsSession, queryResult);
					CQConnectorUtil.WriteStringToLog("{AdvanceSearch} Query - Search Result", true);
					return result;
				}
			}
		}
		catch (global::System.Exception ex)
		{
			// MapException returns null when the caught .NET exception does not map to
			// java.lang.Exception; that exception is rethrown unchanged, and only mapped ones are
			// logged and turned into an error message.
			global::java.lang.Exception mapped = ByteCodeHelper.MapException<global::java.lang.Exception>(ex, 0);
			if (mapped == null)
			{
				throw;
			}
			global::java.lang.Exception exception = mapped;
			CQConnectorUtil.WriteStackToLog(exception);
			SetErrorMessage(global::java.lang.Throwable.instancehelper_getMessage(exception));
		}
		return null;
	}

	/// <summary>
	/// Returns the fixed path "/:/" and does not use cmsSession, apart from the state reset.
	/// </summary>
	public virtual string GetRootNode(string cmsSession)
	{
		this.ClearOperationState();
		return "/:/";
	}

	/// <summary>
	/// Fetches the parent's metadata as JSON, converts it with parseJson into children of a "root"
	/// XML element, and writes the document to a uniquely named file under the TEMP directory. The
	/// caller receives that file's path and must read and remove the file itself.
	/// </summary>
	public virtual string GetChildrenNode(string cmsSession, string parentNodePath)
	{
		this.ClearOperationState();
		try
		{
			// The ".1.json" suffix is appended directly to parentNodePath, so the path must not
			// already end with a separator or extension.
			string metaDataInfoAsString = MyHttpClient.GetMetaDataInfoAsString(cmsSession, parentNodePath + ".1.json");
			global::java.io.File file = null;
			CQConnectorUtil.WriteStringToLog("GetChildrenNode GetMetaDataInfoAsString result " + metaDataInfoAsString);
			global::javax.xml.parsers.DocumentBuilderFactory documentBuilderFactory = global::javax.xml.parsers.DocumentBuilderFactory.newInstance();
			global::javax.xml.parsers.DocumentBuilder documentBuilder = documentBuilderFactory.newDocumentBuilder();
			global::org.w3c.dom.Document document = documentBuilder.newDocument();
			global::org.w3c.dom.Element element = document.createElement("root");
			document.appendChild(element);
			// This is set after the root element is added, so it affects only the nodes parseJson
			// adds later.
			document.setStrictErrorChecking(false);
			string userID = MyHttpClient.GetUserID(cmsSession);
			// JSONParser.parse returns null for the JSON literal null, which leads to the log line
			// below and a null return without an error message. Malformed JSON throws, and the
			// catch turns that into an error message.
			object parsedJson = new global::org.json.simple.parser.JSONParser().parse(metaDataInfoAsString);
			CQConnectorUtil.WriteStringToLog("GetChildrenNode GetMetaDataInfoAsString result " + metaDataInfoAsString);
			if (parsedJson != null)
			{
				global::org.json.simple.JSONObject rootJson = (global::org.json.simple.JSONObject)parsedJson;
				this.parseJson(cmsSession, rootJson, element, document, parentNodePath, userID, null, false, false);
				global::javax.xml.transform.TransformerFactory transformerFactory = global::javax.xml.transform.TransformerFactory.newInstance();
				global::javax.xml.transform.Transformer transformer = transformerFactory.newTransformer();
				transformer.setOutputProperty("encoding", "utf-8");
				transformer.setOutputProperty("omit-xml-declaration", "no");
				transformer.setOutputProperty("standalone", "no");
				transformer.setOutputProperty("indent", "yes");
				// Two vendor-specific keys carry the same two-space indent width, so whichever of
				// these processors is installed can apply it.
				transformer.setOutputProperty("{http://xml.apache.org/xalan}indent-amount", "2");
				transformer.setOutputProperty("{http://xml.apache.org/xslt}indent-amount", "2");
				global::javax.xml.transform.dom.DOMSource source = new global::javax.xml.transform.dom.DOMSource(document);
				file = new global::java.io.File(generateUniqueXmlFileName(global::java.lang.System.getenv("TEMP")));
				global::javax.xml.transform.stream.StreamResult result = new global::javax.xml.transform.stream.StreamResult(file);
				transformer.transform(source, result);
				return file.ToString();
			}
			CQConnectorUtil.WriteStringToLog("GetChildrenNode GetMetaDataInfoAsString result empty and object null");
		}
		catch (global::System.Exception ex)
		{
			global::java.lang.Exception mapped = ByteCodeHelper.MapException<global::java.lang.Exception>(ex, 0);
			if (mapped == null)
			{
				throw;
			}
			global::java.lang.Exception exception = mapped;
			CQConnectorUtil.WriteStackToLog(exception);
			// Unlike the other methods, this one wraps the message in parentheses.
			SetErrorMessage("(" + global::java.lang.Throwable.instancehelper_getMessage(exception) + ")");
		}
		return null;
	}

	public virtual void CRXSessionLogout(string cmsSession)
	{
		this.ClearOperationState();
		try
		{
			// Logout and cleanUp share one try, so if logout throws, cleanUp for this session does
			// not run.
			MyHttpClient.LogoutHttpClient(cmsSession);
			CQConnectorUtil.cleanUp(cmsSession);
		}
		catch (global::System.Exception ex)
		{
			global::java.lang.Exception mapped = ByteCodeHelper.MapException<global::java.lang.Exception>(ex, 0);
			if (mapped == null)
			{
				throw;
			}
			global::java.lang.Exception exception = mapped;
			CQConnectorUtil.WriteStackToLog(exception, "!!! COULD NOT LOGOUT GRACEFULLY !!!");
			SetErrorMessage(global::java.lang.Throwable.instancehelper_getMessage(exception));
		}
	}

	/// <summary>
	/// Returns the path of the folder named folderName under nodePath, creating it when needed. An
	/// existing folder is either returned or reported as "Folder already exists", depending on
	/// alreadyExistAsError. A missing parent returns null without an error message.
	/// </summary>
	public virtual string CRXAddFolder(string cmsSession, string nodePath, string folderName, bool alreadyExistAsError)
	{
		CQConnectorUtil.WriteStringToLog("{CRXAddFolder}: Add Folder");
		this.ClearOperationState();
		try
		{
			// An invalid name is rejected through nodeInternalError before any server request is
			// made.
			if (!checkIfNodeNameIsValid(folderName, false))
			{
				CQConnectorUtil.WriteStringToLog("{CRXAddFolder}: Name invallid");
				nodeInternalError();
				return null;
			}
			string userID = MyHttpClient.GetUserID(cmsSession);
			CQConnectorUtil.WriteStringToLog("{CRXAddFolder}: userid " + userID);
			CQNode parentNode = new CQNode(cmsSession, null, nodePath, userID);
			CQConnectorUtil.WriteStringToLog("{CRXAddFolder}: cqroot " + parentNode.getPath());
			if (parentNode.exists())
			{
				// Literal "%" and "+" are escaped before decoding, so URLDecoder does not turn "+"
				// into a space or read "%xx" as an escape. "%" must be escaped first, or the "%"
				// in "%2b" would be escaped again. For "a+b%20c", the first step gives
				// "a+b%2520c", the second gives "a%2bb%2520c", and decoding returns "a+b%20c".
				folderName = global::java.lang.String.instancehelper_replaceAll(global::java.lang.String.instancehelper_replaceAll(folderName, "%", "%25"), "\\+", "%2b");
				folderName = global::java.net.URLDecoder.decode(folderName, "UTF-8");
				CQConnectorUtil.WriteStringToLog("{CRXAddFolder}: foldername " + folderName);
				// The child path is formed by plain concatenation with "/", so nodePath should not
				// end in a slash.
				CQNode folderNode = new CQNode(cmsSession, null, nodePath + "/" + folderName, userID);
				CQConnectorUtil.WriteStringToLog("{CRXAddFolder}: folderNode " + folderNode.getPath());
				if (folderNode.exists())
				{
					if (alreadyExistAsError)
					{
						CQConnectorUtil.WriteStringToLog("{CRXAddFolder}: folder already exists");
						SetErrorMessage("Folder already exists");
						return null;
					}
					CQConnectorUtil.WriteStringToLog("{CRXAddFolder}: return value" + folderNode.getPath());
					return folderNode.getPath();
				}
				// A null result from addFolderName falls through to the final return null.
				string folderNodePath = addFolderName(cmsSession, parentNode, folderName, alreadyExistAsError);
				CQConnectorUtil.WriteStringToLog("{CRXAddFolder}: folderNodePath" + folderNodePath);
				if (folderNodePath != null)
				{
					return folderNodePath;
				}
			}
		}
		catch (global::System.Exception ex)
		{
			global::java.lang.Exception mapped = ByteCodeHelper.MapException<global::java.lang.Exception>(ex, 0);
			if (mapped == null)
			{
				throw;
			}
			global::java.lang.Exception exception = mapped;
			CQConnectorUtil.WriteStackToLog(exception, nodePath);
			SetErrorMessage(global::java.lang.Throwable.instancehelper_getMessage(exception));
		}
		return null;
	}

	/// <summary>
	/// Parses xmlFileName into a list of CQFileNode, uploads them under nodePath with the executor
	/// running, and then applies the collected static m_propertyMap to nodePath. The return value
	/// is the static m_uploadMainNodePath. If the target node does not exist, the method returns
	/// null without an error message.
	/// </summary>
	public virtual string CRXUploadFile(string cmsSession, string nodePath, string xmlFileName)
	{
		this.ClearOperationState(false);
		try
		{
			CQConnectorUtil.WriteStringToLog("{Pre Upload}", nodePath);
			CQNode rootNode = new CQNode(cmsSession, null, nodePath, MyHttpClient.GetUserID(cmsSession));
			if (rootNode.exists())
			{
				global::java.util.ArrayList arrayList = CQXmlParser.parseXML(xmlFileName);
				CQConnectorUtil.WriteStringToLog("{Upload} files list");
				// A null or empty list only skips the logging loop; uploadAllNodes still receives
				// the same list.
				if (arrayList != null && arrayList.size() > 0)
				{
					global::java.util.Iterator it = arrayList.iterator();
					while (it.hasNext())
					{
						CQFileNode fileNode = (CQFileNode)it.next();
						CQConnectorUtil.WriteStringToLog("{Upload} files list" + fileNode.getFile() + "\n");
					}
				}
				CQConnectorUtil.WriteStringToLog("{Upload}", nodePath);
				CQConnectorUtil.WriteStringToLog("{Upload} init executor");
				this.initExecutor();
				CQConnectorUtil.WriteStringToLog("{Upload} upload all nodes");
				this.uploadAllNodes(cmsSession, rootNode, arrayList, null);
				CQConnectorUtil.WriteStringToLog("{Upload} upload all nodes endd");
				this.exitExecutor();
				CQConnectorUtil.WriteStringToLog("{Upload} exist executor");
				CQConnectorUtil.WriteStringToLog("{Upload}", nodePath, true);
				CQConnectorUtil.WriteStringToLog("{Upload}: Update Properties");
				this.updateProperties(cmsSession, nodePath, CQConnectorInterface.m_propertyMap);
				CQConnectorUtil.WriteStringToLog("{Upload} printing property map");
				printStringPropertyMap(CQConnectorInterface.m_propertyMap);
				// m_uploadMainNodePath is static and is not reset in this method, so the value
				// returned is whatever the shared field holds after the upload steps above.
				if (CQConnectorInterface.m_uploadMainNodePath != null)
				{
					CQConnectorUtil.WriteStringToLog("{Upload} return value " + CQConnectorInterface.m_uploadMainNodePath);
					return CQConnectorInterface.m_uploadMainNodePath;
				}
			}
		}
		catch (global::System.Exception ex)
		{
			global::java.lang.Exception mapped = ByteCodeHelper.MapException<global::java.lang.Exception>(ex, 0);
			if (mapped != null)
			{
				global::java.lang.Exception exception = mapped;
				CQConnectorUtil.WriteStackToLog(exception, nodePath);
				SetErrorMessage(global::java.lang.Throwable.instancehelper_getMessage(exception));
				return null;
			}
			throw;
		}
		return null;
	}

	/// <summary>
	/// parseFolderXML yields entries keyed by node path, each holding a list of CQFileNode. Each
	/// existing node gets its files uploaded in list order, and a node that does not exist is
	/// skipped silently. Properties are then applied once, to the first path seen.
	/// </summary>
	public virtual string CRXUploadFolder(string cmsSession, string xmlFileName)
	{
		CQConnectorUtil.WriteStringToLog("{CRXUploadFolder} clear state");
		CQConnectorUtil.WriteStringToLog("{CRXUploadFolder} xml filename " + xmlFileName);
		this.ClearOperationState(false);
		string pathCopy = "";
		try
		{
			global::java.util.List list = CQXmlParser.parseFolderXML(xmlFileName);
			CQConnectorUtil.WriteStringToLog("{CRXUploadFolder} dependency list");
			printStringOfFolderDependency(list);
			CQConnectorUtil.WriteStringToLog("{CRXUploadFolder} init executor");
			this.initExecutor();
			global::java.util.Iterator iterator = list.iterator();
			while (iterator.hasNext())
			{
				global::java.util.Map.Entry entry = (global::java.util.Map.Entry)iterator.next();
				string currentNodePath = (string)entry.getKey();
				CQConnectorUtil.WriteStringToLog("{CRXUploadFolder} current node path " + currentNodePath);
				// Only the first non-empty key is kept. For entries "/a" and then "/a/b", pathCopy
				// stays "/a", and it is used both for updateProperties and for the error log.
				if (global::java.lang.String.instancehelper_isEmpty(pathCopy))
				{
					pathCopy = currentNodePath;
				}
				global::java.util.ArrayList arrayList = (global::java.util.ArrayList)entry.getValue();
				CQConnectorUtil.WriteStringToLog("{Upload}", currentNodePath);
				CQNode rootNode = new CQNode(cmsSession, null, currentNodePath, MyHttpClient.GetUserID(cmsSession));
				CQConnectorUtil.WriteStringToLog("{CRXUploadFolder} rootNode " + rootNode.getPath());
				if (rootNode.exists())
				{
					// The first file of each entry is also passed to uploadAllNodes as its fourth
					// argument. An empty list for an existing node makes get(0) throw, which ends
					// the whole folder upload in the catch with an error message.
					CQConnectorUtil.WriteStringToLog("{CRXUploadFolder} start uploading all files" + ((CQFileNode)arrayList.get(0)).getFile());
					this.uploadAllNodes(cmsSession, rootNode, arrayList, ((CQFileNode)arrayList.get(0)).getFile());
					CQConnectorUtil.WriteStringToLog("{Upload}", currentNodePath, true);
				}
			}
			CQConnectorUtil.WriteStringToLog("{CRXUploadFolder} exit executor");
			this.exitExecutor();
			CQConnectorUtil.WriteStringToLog("{CRXUploadFolder}: Update Properties");
			this.updateProperties(cmsSession, pathCopy, CQConnectorInterface.m_propertyMap);
			printStringPropertyMap(CQConnectorInterface.m_propertyMap);
			if (CQConnectorInterface.m_uploadMainNodePath != null)
			{
				return CQConnectorInterface.m_uploadMainNodePath;
			}
		}
		catch (global::System.Exception ex)
		{
			global::java.lang.Exception mapped = ByteCodeHelper.MapException<global::java.lang.Exception>(ex, 0);
			if (mapped != null)
			{
				global::java.lang.Exception exception = mapped;
				CQConnectorUtil.WriteStackToLog(exception, pathCopy);
				SetErrorMessage(global::java.lang.Throwable.instancehelper_getMessage(exception));
				return null;
			}
			throw;
		}
		return null;
	}

	/// <summary>
	/// Unlike its neighbours, this method neither clears the operation state nor records an error
	/// message. A Java exception only gets logged, and the result is false.
	/// </summary>
	public virtual bool CRXNodeContainsFMDependents(string cmsSession, string nodePath)
	{
		try
		{
			CQConnectorUtil.WriteStringToLog("{NodeContainsFMDependents} Get content node", nodePath);
			CQNode contentNode = new CQNode(cmsSession, null, nodePath, MyHttpClient.GetUserID(cmsSession));
			CQConnectorUtil.WriteStringToLog("{NodeContainsFMDependents} Get content node", nodePath, true);
			CQConnectorUtil.WriteStringToLog("{NodeContainsFMDependents} Get FM_DEPENDENTS property", nodePath);
			// The result is true only when the dependents collection is non-null and has at least
			// one element; getFmDependents is called twice for this check.
			bool hasDependents = contentNode.getFmDependents() != null && contentNode.getFmDependents().size() > 0;
			CQConnectorUtil.WriteStringToLog("{NodeContainsFMDependents} Get FM_DEPENDENTS property", nodePath, true);
			return hasDependents;
		}
		catch (global::System.Exception ex)
		{
			global::java.lang.Exception mapped = ByteCodeHelper.MapException<global::java.lang.Exception>(ex, 0);
			if (mapped == null)
			{
				throw;
			}
			global::java.lang.Exception exception = mapped;
			CQConnectorUtil.WriteStackToLog(exception, nodePath);
		}
		return false;
	}

	/// <summary>
	/// Downloads the node and its dependents into either the working directory or the view-only
	/// directory, and returns the local path. m_currentDir is set before the try, so it changes
	/// even when the node turns out to be missing.
	/// </summary>
	public virtual string CRXNodeOpenReadOnly(string cmsSession, string nodePath, bool viewOnlyDir)
	{
		this.ClearOperationState();
		this.m_currentDir = (!viewOnlyDir ? CQConnectorUtil.getWorkingApplicationDir(cmsSession) : CQConnectorUtil.getViewOnlyApplicationDir(cmsSession));
		string downloadedPath = null;
		try
		{
			// Backslashes are converted to forward slashes first, so Windows-style paths such as
			// "a\\b" become "a/b" before the node lookup.
			nodePath = global::java.lang.String.instancehelper_replace(nodePath, '\\', '/');
			string userID = MyHttpClient.GetUserID(cmsSession);
			CQNode rootNode = new CQNode(cmsSession, null, nodePath, userID);
			if (!rootNode.exists())
			{
				// A missing node is recorded with AddToMissingFile instead of with an error
				// message.
				AddToMissingFile(nodePath);
				return null;
			}
			CQConnectorUtil.WriteStringToLog("{OpenReadOnly} Download file(s)", nodePath);
			this.initExecutor();
			downloadedPath = this.downloadNodeAndDependents(cmsSession, rootNode, nodePath, viewOnlyDir);
			this.exitExecutor();
			CQConnectorUtil.WriteStringToLog("{OpenReadOnly} Download file(s)", nodePath, true);
		}
		catch (global::System.Exception ex)
		{
			global::java.lang.Exception mapped = ByteCodeHelper.MapException<global::java.lang.Exception>(ex, 0);
			if (mapped == null)
			{
				throw;
			}
			global::java.lang.Exception exception = mapped;
			CQConnectorUtil.WriteStackToLog(exception, nodePath);
			SetErrorMessage(global::java.lang.Throwable.instancehelper_getMessage(exception));
		}
		// A path is returned only if it exists on local disk. If exitExecutor throws after a
		// successful download, the assigned path can still be returned here while an error message
		// is also set.
		if (downloadedPath != null && new global::java.io.File(downloadedPath).exists())
		{
			return downloadedPath;
		}
		return null;
	}

	/// <summary>
	/// Checks out nodePath into the working directory, with or without dependents. Lock tokens are
	/// written afterwards unless CQShouldIgnoreLockTokens said to ignore them. A missing root node
	/// returns null at once and skips the missing-file check below.
	/// </summary>
	public virtual string CRXNodeCheckout(string cmsSession, string nodePath, bool checkoutWithDependents)
	{
		CQConnectorUtil.WriteStringToLog("{NodeCheckout} clearing operation state");
		this.ClearOperationState(false);
		this.m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
		CQConnectorUtil.WriteStringToLog("{NodeCheckout} appdir " + this.m_currentDir);
		string result = null;
		try
		{
			string userID = MyHttpClient.GetUserID(cmsSession);
			CQConnectorUtil.WriteStringToLog("{NodeCheckout} userid " + userID);
			// This decision is made before the checkout, and the same flag both controls
			// checkoutFiles and decides whether WriteTokenInfo runs.
			bool ignoreLockTokens = this.CQShouldIgnoreLockTokens(cmsSession, nodePath);
			CQNode rootNode = new CQNode(cmsSession, null, nodePath, userID);
			CQConnectorUtil.WriteStringToLog("{NodeCheckout} rootnode " + rootNode.getName());
			if (!rootNode.exists())
			{
				return null;
			}
			CQConnectorUtil.WriteStringToLog("{NodeCheckout} rootnode exists");
			CQConnectorUtil.WriteStringToLog("{NodeCheckout} Download file(s)", nodePath);
			CQConnectorUtil.WriteStringToLog("{NodeCheckout} starting executor");
			this.initExecutor();
			CQConnectorUtil.WriteStringToLog("{NodeCheckout} calling checkout files");
			result = this.checkoutFiles(cmsSession, rootNode, nodePath, false, userID, checkoutWithDependents, ignoreLockTokens);
			CQConnectorUtil.WriteStringToLog("{NodeCheckout} finidhed checkout files");
			this.exitExecutor();
			CQConnectorUtil.WriteStringToLog("{NodeCheckout} exit executror");
			CQConnectorUtil.WriteStringToLog("{NodeCheckout} Download file(s)", nodePath, true);
			if (!ignoreLockTokens)
			{
				CQConnectorUtil.WriteStringToLog("{NodeCheckout} writing token info");
				this.WriteTokenInfo(cmsSession, userID);
			}
		}
		catch (global::System.Exception ex)
		{
			global::java.lang.Exception mapped = ByteCodeHelper.MapException<global::java.lang.Exception>(ex, 0);
			if (mapped == null)
			{
				throw;
			}
			global::java.lang.Exception exception = mapped;
			CQConnectorUtil.WriteStackToLog(exception, nodePath);
			SetErrorMessage(global::java.lang.Throwable.instancehelper_getMessage(exception));
		}
		// This check also runs after an exception. It is a substring test on the static executor's
		// missing-file text, so "/a/b" also matches when the list holds "/a/bc", and the result is
		// discarded.
		if (global::java.lang.String.instancehelper_contains(CQConnectorInterface.m_executor.GetMissingFileList(), nodePath))
		{
			CQConnectorUtil.WriteStringToLog("{NodeCheckout} contains missing files");
			return null;
		}
		CQConnectorUtil.WriteStringToLog("{NodeCheckout} return value" + result);
		return result;
	}
}
