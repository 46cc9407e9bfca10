/*
 * Keeps per-user lock tokens, version labels, checked-out file listings and queued property
 * changes for a repository connector that reaches the server through MyHttpClient and CQNode. Lock
 * tokens are held as "path::token::time" strings in a preference list: getLockTokenInfo reads the
 * list, getTokenInfoFromList and getCreationTimeInfo split single entries, and RemoveToken prunes
 * it and writes it back. Version labels come from matchVersionHistoryNode, which picks a node from
 * saved search JSON, then getAllVersionLabels and getVersionLabels. Property changes collect in
 * the shared static m_propertyMap, and per-node errors and missing files go to the shared
 * m_executor.
 */
using System;
using java.io;
using java.lang;
using java.net;
using java.util;
using org.apache.commons.io;
using org.apache.http;
using org.apache.http.client.methods;
using org.apache.http.message;
using org.apache.jackrabbit.commons.cnd;
using org.apache.jackrabbit.webdav.client.methods;
using org.json.simple;
using org.json.simple.parser;
using org.w3c.dom;
using org.xml.sax;

public partial class CQConnectorInterface
{
	/// <summary>
	/// Returns the user's own preference node list when it exists and is non-empty, otherwise the
	/// list at the everyone folder's "&lt;userId&gt;.1.json". Any exception is logged and yields
	/// null, so callers must treat null as "no tokens".
	/// </summary>
	public static List getLockTokenInfo(string cmsSession, string userId)
	{
		try
		{
			CQNode cQNode = userPrefNode(cmsSession, userId);
			CQConnectorUtil.WriteStringToLog("Get User Lock TOKEN preference", userId);
			if (cQNode != null && cQNode.exists() && !cQNode.getFmPreference().isEmpty())
			{
				return cQNode.getFmPreference();
			}
			CQConnectorUtil.WriteStringToLog("Get Everyone Lock TOKEN preference");
			return MyHttpClient.GetGroupPreferenceNodeInfo(cmsSession, COMMON_EVERYONE_FOLDER + "/" + COMMON_PREFERENCE_FILE + "/" + userId + ".1.json", userId);
		}
		catch (System.Exception o)
		{
			CQConnectorUtil.WriteStackToLog(o);
			return null;
		}
	}

	/// <summary>
	/// Finds, for each token in the global token set, the first preference entry with the same node
	/// path and token, and removes it. Then it writes the pruned list back. An empty token set or a
	/// null preference list returns before any write.
	/// </summary>
	private void RemoveToken(string cmsSession, string userId)
	{
		try
		{
			ConcurrentHashSet nodeTokenList = CQNodeToken.GetNodeTokenList();
			if (nodeTokenList.isEmpty())
			{
				return;
			}
			List lockTokenInfo = getLockTokenInfo(cmsSession, userId);
			if (lockTokenInfo == null)
			{
				return;
			}
			Iterator iterator = nodeTokenList.iterator();
			while (iterator.hasNext())
			{
				CQNodeToken cQNodeToken = (CQNodeToken)iterator.next();
				// The break right after remove(i) ends the scan once the list has shifted, so no
				// index is skipped or read out of range. Each held token removes at most one
				// entry.
				for (int i = 0; i < lockTokenInfo.size(); i++)
				{
					string nodePath = ((string)lockTokenInfo.get(i)).Substring(0, ((string)lockTokenInfo.get(i)).IndexOf("::"));
					string lockToken = cQNodeToken.getLockToken();
					if (nodePath.Equals(cQNodeToken.getNodePath()))
					{
						string entry = (string)lockTokenInfo.get(i);
						int startIndex = entry.IndexOf("::");
						string storedToken = entry.Substring(startIndex + 2);
						// The trailing "::time" part is dropped, so "/a/b.fm::tok::1700" compares
						// "tok" against the held token. An entry with no third part keeps the
						// whole text after the first "::".
						int lastSeparator = storedToken.LastIndexOf("::");
						if (lastSeparator != -1)
						{
							storedToken = storedToken.Substring(0, lastSeparator);
						}
						if (storedToken.Equals(lockToken))
						{
							lockTokenInfo.remove(i);
							break;
						}
					}
				}
			}
			setLockTockenInfo(cmsSession, userId, lockTokenInfo);
		}
		catch (System.Exception t)
		{
			CQConnectorUtil.WriteStackToLog(getStackTrace(t));
		}
	}

	/// <summary>
	/// Runs one AddVersionLabelTask per path in m_newNodePathSet. initExecutor must run before the
	/// tasks are queued and exitExecutor after them.
	/// </summary>
	private void addVersionLabelOnAllNodes(string cmsSession, string versionLabel, bool ignoreLockTokens)
	{
		initExecutor();
		Iterator iterator = m_newNodePathSet.iterator();
		while (iterator.hasNext())
		{
			string nodePath = (string)iterator.next();
			ExecuteTask(new AddVersionLabelTask(this, nodePath, cmsSession, versionLabel, ignoreLockTokens));
		}
		exitExecutor();
	}

	/// <summary>
	/// For a file-type node, the parent folder is searched instead, and a parent that no longer
	/// exists returns false. Query hits go to checkSearchResultHasCheckedOutNodes. An empty result
	/// or any exception gives false, and an exception also records its message.
	/// </summary>
	public virtual bool folderHasLockedNodes(string cmsSession, CQNode cqNode)
	{
		try
		{
			java.lang.StringBuilder stringBuilder = new java.lang.StringBuilder();
			string userID = MyHttpClient.GetUserID(cmsSession);
			string path = cqNode.getPath();
			if (IsValidFileNodeType(cqNode.getNodeType()))
			{
				CQConnectorUtil.WriteStringToLog("{ShowResult} Get Parent", path);
				// The parent path is everything before the last "/", so "/content/dam/x/a.fm"
				// becomes "/content/dam/x".
				CQNode cQNode = new CQNode(cmsSession, null, path.Substring(0, path.LastIndexOf("/")), userID);
				if (cQNode.exists())
				{
					cqNode = cQNode;
				}
				else
				{
					return false;
				}
				CQConnectorUtil.WriteStringToLog("{ShowResult} Get Parent", path, true);
			}
			stringBuilder.append("p.hitwriter=full&");
			CQConnectorUtil.WriteStringToLog("{ShowResult} Node allows DAM", path);
			// DAM assets narrow the search to main dam:Asset nodes, so renditions and other
			// sub-nodes are not counted.
			if (cqNode.isDamAsset())
			{
				stringBuilder.append("mainasset=true&");
				stringBuilder.append("type=dam:Asset&");
			}
			CQConnectorUtil.WriteStringToLog("{ShowResult} Node allows DAM", path, true);
			stringBuilder.append("orderby=path&");
			stringBuilder.append("path=" + cqNode.getPath() + "&");
			// p.limit=-1 with p.offset=0 asks the query for every hit from the start, not just one
			// page.
			stringBuilder.append("p.limit=-1&");
			stringBuilder.append("p.offset=0");
			CQConnectorUtil.WriteStringToLog("{ShowResult} Execute Query", path);
			string queryResult = executeQuery(cmsSession, stringBuilder);
			CQConnectorUtil.WriteStringToLog("{ShowResult} Execute Query", path, true);
			if (queryResult.Length != 0)
			{
				return checkSearchResultHasCheckedOutNodes(cmsSession, queryResult);
			}
			return false;
		}
		catch (System.Exception exception)
		{
			CQConnectorUtil.WriteStackToLog(exception, cqNode.getPath());
			SetErrorMessage(java.lang.Throwable.instancehelper_getMessage(exception));
			return false;
		}
	}

	/// <summary>
	/// Reads the whole file as UTF-8 text. The stream is closed on both success and failure, and
	/// null on failure tells the caller the read failed.
	/// </summary>
	private string readJsonFile(string fileName)
	{
		FileInputStream fileInputStream = null;
		try
		{
			fileInputStream = new FileInputStream(fileName);
			InputStreamReader @in = new InputStreamReader(fileInputStream, "UTF-8");
			StringWriter stringWriter = new StringWriter();
			IOUtils.copy(@in, stringWriter);
			fileInputStream.close();
			return stringWriter.toString();
		}
		catch (System.Exception o)
		{
			CQConnectorUtil.WriteStackToLog(getStackTrace(o));
			if (fileInputStream != null)
			{
				fileInputStream.close();
			}
			return null;
		}
	}

	/// <summary>
	/// Parses saved search results and returns the first hit whose "jcr:path" still exists on the
	/// server. It returns null when "total" is zero or less, when no hit exists, or on a read or
	/// parse error.
	/// </summary>
	private CQNode matchVersionHistoryNode(string cmsSession, string jsonName)
	{
		try
		{
			JSONParser jSONParser = new JSONParser();
			string jsonText = readJsonFile(jsonName);
			JSONObject jSONObject = (JSONObject)jSONParser.parse(jsonText);
			long total = ((java.lang.Long)jSONObject.get("total")).longValue();
			if (total <= 0)
			{
				return null;
			}
			string userID = MyHttpClient.GetUserID(cmsSession);
			JSONArray jSONArray = (JSONArray)jSONObject.get("hits");
			Iterator iterator = jSONArray.iterator();
			while (iterator.hasNext())
			{
				object current = iterator.next();
				JSONObject hit = (JSONObject)current;
				string path = (string)hit.get("jcr:path");
				CQNode cQNode = new CQNode(cmsSession, null, path, userID);
				if (cQNode.exists())
				{
					return cQNode;
				}
			}
			return null;
		}
		catch (System.Exception exception)
		{
			CQConnectorUtil.WriteStackToLog(exception);
			return null;
		}
	}

	/// <summary>
	/// Reads the label property of a version history node as a brace-wrapped string of quoted
	/// name/value pairs and returns them as name-value pairs. Null or empty input, or any parse
	/// error, gives null.
	/// </summary>
	private List getAllVersionLabels(string cmsSession, CQNode versionHistoryNode)
	{
		try
		{
			string labels = MyHttpClient.GetNodeVersionLabels(cmsSession, versionHistoryNode.getPath() + "/" + JCR_VERSION_LABELS);
			if (labels == null || labels.Length == 0)
			{
				return null;
			}
			labels = labels.Replace('{', ' ').Replace('}', ' ').Trim();
			// With input {"v1":"1.0","rel":"1.1"}, the braces are stripped, and splitting on ","
			// between quotes gives two entries. Splitting each on ":" between quotes and removing
			// quotes gives (v1, 1.0) and (rel, 1.1).
			string[] entries = (labels.Length == 0) ? null : labels.Split(new string[] { "\",\"" }, StringSplitOptions.None);
			ArrayList versionLabels = new ArrayList();
			foreach (string entry in entries)
			{
				string[] pair = entry.Split(new string[] { "\":\"" }, StringSplitOptions.None);
				pair[0] = pair[0].Replace('"', ' ').Trim();
				pair[1] = pair[1].Replace('"', ' ').Trim();
				versionLabels.add(new BasicNameValuePair(pair[0], pair[1]));
			}
			return versionLabels;
		}
		catch (System.Exception exception)
		{
			CQConnectorUtil.WriteStackToLog(exception);
			return null;
		}
	}

	/// <summary>
	/// Joins, with commas, the names of every label that points at versionNode. With pairs
	/// (v1,1.0), (rel,1.0), (v2,1.1) and versionNode "1.0", it returns "v1,rel". No match gives "".
	/// </summary>
	private string getVersionLabels(List versionLabels, string versionNode)
	{
		java.lang.StringBuilder stringBuilder = new java.lang.StringBuilder();
		Iterator iterator = versionLabels.iterator();
		while (iterator.hasNext())
		{
			NameValuePair nameValuePair = (NameValuePair)iterator.next();
			if (nameValuePair.getValue().Equals(versionNode))
			{
				stringBuilder.append(nameValuePair.getName() + ",");
			}
		}
		if (stringBuilder.length() > 0)
		{
			return stringBuilder.deleteCharAt(stringBuilder.lastIndexOf(",")).toString();
		}
		return stringBuilder.toString();
	}

	/// <summary>
	/// Walks the tree below node depth-first and appends a "node" element to root for each
	/// checked-out node of a valid file type. jcr:content nodes and their subtrees are skipped. An
	/// exception stops only the current branch, because each child is loaded and recursed on
	/// separately.
	/// </summary>
	private void getCheckoutFiles(string cmsSession, CQNode node, org.w3c.dom.Document document, Element root)
	{
		try
		{
			Element element = null;
			if (node == null)
			{
				return;
			}
			string path = node.getPath();
			CQConnectorUtil.WriteStringToLog("  {getCheckoutFiles} Get Name", path);
			string name = path.Substring(path.LastIndexOf('/') + 1);
			CQConnectorUtil.WriteStringToLog("  {getCheckoutFiles} Get Name", path, true);
			if (name.Equals(JCR_CONTENT))
			{
				return;
			}
			if (node.isCheckedOut() && IsValidFileNodeType(node.getNodeType()))
			{
				element = document.createElement("node");
				element.setAttribute("name", name);
				element.setAttribute("serverpath", path);
				if (node.isVersionable())
				{
					CQConnectorUtil.WriteStringToLog("  {getCheckoutFiles} Get Base Version", path);
					element.setAttribute("version", "latest");
					CQConnectorUtil.WriteStringToLog("  {getCheckoutFiles} Get Base Version", path, true);
				}
				else
				{
					element.setAttribute("version", "");
				}
				CQConnectorUtil.WriteStringToLog("  {getCheckoutFiles} Get Node Property jcr:created", path);
				element.setAttribute("createdon", node.getCreated());
				CQConnectorUtil.WriteStringToLog("  {getCheckoutFiles} Get Node Property jcr:created", path, true);
				if (node.isCheckedOut())
				{
					element.setAttribute("ischeckedout", "True");
				}
				else
				{
					element.setAttribute("ischeckedout", "False");
				}
				// The file type is the text after the last dot, so "guide.fm" gives "fm". A name
				// without a dot gives the whole name, because LastIndexOf returns -1.
				int lastDot = name.LastIndexOf(".");
				string fileType = name.Substring(lastDot + 1);
				element.setAttribute("filetype", fileType);
				if (node.isCheckedOutByCurrentUser())
				{
					element.setAttribute("isCheckedOutByCurrentUser", "True");
				}
				else
				{
					element.setAttribute("isCheckedOutByCurrentUser", "False");
				}
				element.setAttribute("isLatestVersion", "True");
				root.appendChild(element);
			}
			CQConnectorUtil.WriteStringToLog("  {getCheckoutFiles} Get Child Nodes", path);
			List children = node.getChildren();
			CQConnectorUtil.WriteStringToLog("  {getCheckoutFiles} Get Child Nodes", path, true);
			Iterator iterator = children.iterator();
			while (iterator.hasNext())
			{
				string childName = (string)iterator.next();
				CQNode childNode = new CQNode(cmsSession, null, node.getPath() + "/" + childName, node.getUserID());
				getCheckoutFiles(cmsSession, childNode, document, root);
			}
		}
		catch (System.Exception exception)
		{
			CQConnectorUtil.WriteStackToLog(exception, node.getPath());
		}
	}

	private static bool checkPermission(string session, string nodePath, string action)
	{
		return true;
	}

	/// <summary>
	/// Records the canonical local path when file parses as a file URI. Otherwise the raw string is
	/// recorded. Either way a newline is appended before it goes into the executor's missing-file
	/// list.
	/// </summary>
	public static void AddToMissingFile(string file, string nodeLocalPath)
	{
		try
		{
			URI uRI = new URI(file);
			File localFile = new File(uRI);
			m_executor.AddToMissingFileList(localFile.getCanonicalPath() + "\n", nodeLocalPath);
		}
		catch (System.Exception)
		{
			m_executor.AddToMissingFileList(file + "\n", nodeLocalPath);
		}
	}

	/// <summary>
	/// Queues the versionable and lockable mixins for the node in m_propertyMap. put replaces any
	/// list queued earlier under the same key.
	/// </summary>
	private static void queueEnableLocking(string session, string nodePath)
	{
		ArrayList arrayList = new ArrayList();
		arrayList.add(MIX_VERSIONABLE);
		arrayList.add(MIX_LOCKABLE);
		m_propertyMap.put(nodePath + "/jcr:mixinTypes", arrayList);
	}

	/// <summary>
	/// Adds each dependency to the queued list under
	/// "&lt;newNodesPath&gt;/jcr:content/&lt;FM_DEPENDENTS&gt;", creating the list on first use.
	/// Nothing is queued when the node is null or missing. Repeated values are kept, since the list
	/// is appended to as is.
	/// </summary>
	private static void setFMDependentProperty(string session, CQNode node, string newNodesPath, string[] dependency, bool isNodeDamAsset)
	{
		try
		{
			if (node == null || !node.exists())
			{
				return;
			}
			string dependentsKey = newNodesPath + "/" + JCR_CONTENT + "/" + FM_DEPENDENTS;
			if (dependency != null && dependency.Length > 0)
			{
				for (int i = 0; i < dependency.Length; i++)
				{
					if (!m_propertyMap.containsKey(dependentsKey))
					{
						m_propertyMap.put(dependentsKey, new ArrayList());
					}
					ArrayList arrayList = (ArrayList)m_propertyMap.get(dependentsKey);
					arrayList.add(dependency[i]);
				}
			}
		}
		catch (System.Exception t)
		{
			CQConnectorUtil.WriteStackToLog(getStackTrace(t));
		}
	}

	/// <summary>
	/// Renders the exception's full stack trace into a string for the text log.
	/// </summary>
	public static string getStackTrace(System.Exception t)
	{
		StringWriter stringWriter = new StringWriter();
		java.lang.Throwable.instancehelper_printStackTrace(t, new PrintWriter(stringWriter));
		return stringWriter.toString();
	}

	private static void dumpNodeMap()
	{
	}

	private static void nodeInternalError(string nodeLocalPath)
	{
		m_executor.InternalError(nodeLocalPath);
	}

	public static void SetErrorMessage(string errMsg, string nodeLocalPath)
	{
		m_executor.AddTaskMessage(errMsg, nodeLocalPath);
	}

	/// <summary>
	/// Returns the token part of the first entry whose path equals nodePath. "/a.fm::tok::1700"
	/// gives "tok", and "/a.fm::tok" gives "tok". Null is returned when the list is null or nothing
	/// matches.
	/// </summary>
	private static string getTokenInfoFromList(string cmsSession, string nodePath, List tockenInfos)
	{
		if (tockenInfos == null)
		{
			return null;
		}
		for (int i = 0; i < tockenInfos.size(); i++)
		{
			string entry = (string)tockenInfos.get(i);
			int startIndex = entry.IndexOf("::");
			string entryPath = entry.Substring(0, startIndex);
			if (entryPath.Equals(nodePath))
			{
				entry = entry.Substring(startIndex + 2);
				int lastSeparator = entry.LastIndexOf("::");
				if (lastSeparator != -1)
				{
					return entry.Substring(0, lastSeparator);
				}
				return entry;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the number after the last "::" of the matching entry, so "/a.fm::tok::1700" gives
	/// 1700. It returns 0 when the list is null, no entry matches, or the entry has no time part.
	/// Text after the separator that is not a number throws.
	/// </summary>
	private long getCreationTimeInfo(string cmsSession, string nodePath, List tockenInfos)
	{
		if (tockenInfos == null)
		{
			return 0L;
		}
		for (int i = 0; i < tockenInfos.size(); i++)
		{
			string entry = (string)tockenInfos.get(i);
			int startIndex = entry.IndexOf("::");
			string entryPath = entry.Substring(0, startIndex);
			if (entryPath.Equals(nodePath))
			{
				entry = entry.Substring(startIndex + 2);
				int lastSeparator = entry.LastIndexOf("::");
				if (lastSeparator != -1)
				{
					return java.lang.Long.parseLong(entry.Substring(lastSeparator + 2), 10);
				}
				return 0L;
			}
		}
		return 0L;
	}
}
