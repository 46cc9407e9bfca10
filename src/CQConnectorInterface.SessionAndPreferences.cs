/*
 * Builds search query strings from an XML search document, finds per-user preference nodes and
 * lock tokens, locks repository nodes, and opens or checks sessions with the server. The read
 * helpers append "key=value&" pairs to a shared StringBuilder. They number groups by their index
 * argument and number properties through the shared m_prefix counter, which
 * readSearchTypeAndTagSection resets between its two groups. CreateCRXSession caches each
 * session's preference folder path in m_SessionUserPrefNodeMap, and userPrefNode consults that
 * cache before probing home-folder paths. Most methods log mapped Java exceptions and return a
 * default instead of throwing.
 */
using IKVM.Runtime;
using java.lang;
using java.net;
using java.util;
using org.apache.jackrabbit.jcr2dav;
using org.w3c.dom;

public partial class CQConnectorInterface : java.lang.Object
{
	/// <summary>
	/// Splits the comma-separated "mimetypes" attribute of every element with the given tag and
	/// appends each trimmed value as its own property of the group, numbered from m_prefix, which
	/// advances once per value. Example: group_prefix 1, m_prefix 3 and mimetypes "a, b" append
	/// "1_group.property.3_value=a&amp;1_group.property.4_value=b&amp;" and leave m_prefix at 5.
	/// </summary>
	private void readOtherSection(Document doc, string section, HashMap map, StringBuilder queryString, int group_prefix)
	{
		try
		{
			NodeList elementsByTagName = doc.getElementsByTagName(section);
			for (int i = 0; i < elementsByTagName.getLength(); i++)
			{
				Node item = elementsByTagName.item(i);
				if (item.getNodeType() == Node.__Fields.ELEMENT_NODE)
				{
					Element element = (Element)item;
					string[] mimeTypes = java.lang.String.instancehelper_split(element.getAttribute("mimetypes"), ",");
					foreach (string value in mimeTypes)
					{
						queryString.append(group_prefix.ToString()).append("_group.property.").append(m_prefix++)
							.append("_value=")
							.append(java.lang.String.instancehelper_trim(value))
							.append("&");
					}
				}
			}
		}
		catch (System.Exception x)
		{
			// Only exceptions that map to java.lang.Exception are logged and swallowed, and
			// anything else is rethrown; either way, pairs appended before the failure stay in
			// queryString.
			Exception obj = ByteCodeHelper.MapException<Exception>(x, ByteCodeHelper.MapFlags.None);
			if (obj == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(getStackTrace(obj));
		}
	}

	/// <summary>
	/// Reads only the first element named nodeName. When no such element exists, the key is still
	/// appended with an empty value, so the parameter is present in both cases.
	/// </summary>
	private void readNodeAttribute(Document doc, string nodeName, string queryPrefix, string attribute, StringBuilder queryBuilder)
	{
		try
		{
			NodeList elementsByTagName = doc.getElementsByTagName(nodeName);
			if (elementsByTagName.getLength() > 0)
			{
				string attributeValue = ((Element)elementsByTagName.item(0)).getAttribute(attribute);
				queryBuilder.append(queryPrefix).append("=").append(attributeValue)
					.append("&");
			}
			else
			{
				// Example: queryPrefix "path" with no matching node appends "path=&".
				queryBuilder.append(queryPrefix).append("=").append("&");
			}
		}
		catch (System.Exception x)
		{
			Exception obj = ByteCodeHelper.MapException<Exception>(x, ByteCodeHelper.MapFlags.None);
			if (obj == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(getStackTrace(obj));
		}
	}

	/// <summary>
	/// Every DateModified element adds a date range on jcr:content/jcr:lastModified, using its
	/// "from" and "to" attributes as lower and upper bounds. Several such elements all use the same
	/// index, so their keys repeat in the string.
	/// </summary>
	private void readDateBetweenSection(Document doc, StringBuilder queryBuilder, int index)
	{
		try
		{
			NodeList elementsByTagName = doc.getElementsByTagName("DateModified");
			for (int i = 0; i < elementsByTagName.getLength(); i++)
			{
				Node item = elementsByTagName.item(i);
				if (item.getNodeType() == Node.__Fields.ELEMENT_NODE)
				{
					Element element = (Element)item;
					string fromDate = element.getAttribute("from");
					string toDate = element.getAttribute("to");
					queryBuilder.append(index.ToString()).append("_daterange.property=jcr:content/jcr:lastModified&");
					queryBuilder.append(index.ToString()).append("_daterange.lowerBound=").append(fromDate)
						.append("&");
					queryBuilder.append(index.ToString()).append("_daterange.upperBound=").append(toDate)
						.append("&");
				}
			}
		}
		catch (System.Exception x)
		{
			Exception obj = ByteCodeHelper.MapException<Exception>(x, ByteCodeHelper.MapFlags.None);
			if (obj == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(getStackTrace(obj));
		}
	}

	/// <summary>
	/// Emits two OR groups. Group index matches the file-type sections against dc:format, and group
	/// index+1 matches the tag sections against cq:tags; "p.or=true" lets any one listed value
	/// satisfy its group.
	/// </summary>
	private void readSearchTypeAndTagSection(Document doc, StringBuilder queryString, int index)
	{
		try
		{
			readSection(doc, "FmDocuments", m_SearchFileTypeFmDocumentsMap, queryString, index);
			readSection(doc, "Images", m_SearchFileTypeImagesMap, queryString, index);
			readSection(doc, "Multimedia", m_SearchFileTypeMultimediaMap, queryString, index);
			readSection(doc, "Documents", m_SearchFileTypeDocumentsMap, queryString, index);
			readOtherSection(doc, "Others", m_SearchFileTypeOthersMap, queryString, index);
			queryString.append(index.ToString()).append("_group.property=jcr:content/metadata/dc:format&");
			queryString.append(index.ToString()).append("_group.p.or=true&");
			// The increment is local, so the caller's index is unchanged even though this method
			// uses two group numbers.
			index++;
			// Restarts property numbering at 1 so the tag group's properties are numbered
			// independently of the file-type group.
			m_prefix = 1;
			readSection(doc, "Business", m_SearchTagBusinessMap, queryString, index);
			readSection(doc, "Industry", m_SearchTagIndustryMap, queryString, index);
			readSection(doc, "Lifestyle", m_SearchTagLifeStyleMap, queryString, index);
			readSection(doc, "Nature", m_SearchTagNatureMap, queryString, index);
			readSection(doc, "Vectors", m_SearchTagVectorsMap, queryString, index);
			readOtherSection(doc, "OtherTags", m_SearchTagOtherMap, queryString, index);
			queryString.append(index.ToString()).append("_group.property=jcr:content/metadata/cq:tags&");
			queryString.append(index.ToString()).append("_group.p.or=true&");
		}
		catch (System.Exception x)
		{
			Exception obj = ByteCodeHelper.MapException<Exception>(x, ByteCodeHelper.MapFlags.None);
			if (obj == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(getStackTrace(obj));
		}
	}

	private bool nodeIsFolder(string session, CQNode node)
	{
		bool result = true;
		try
		{
			string nodeType = node.getNodeType();
			// Because result is true here, each comparison is a plain equality test. The node
			// counts as a folder when its type equals any one of the four folder types.
			if (java.lang.String.instancehelper_equals(nodeType, "rep:AuthorizableFolder") == result || java.lang.String.instancehelper_equals(nodeType, NT_FOLDER) == result || java.lang.String.instancehelper_equals(nodeType, SLING_FOLDER) == result || java.lang.String.instancehelper_equals(nodeType, SLING_ORDERED_FOLDER) == result)
			{
				return true;
			}
		}
		catch (System.Exception x)
		{
			Exception obj = ByteCodeHelper.MapException<Exception>(x, ByteCodeHelper.MapFlags.None);
			if (obj == null)
			{
				throw;
			}
			// A failure reading the node type is logged and the method reports false, not a
			// folder.
			CQConnectorUtil.WriteStackToLog(getStackTrace(obj));
		}
		return false;
	}

	/// <summary>
	/// Returns the first preference node that exists, checked in a fixed order: the cached path for
	/// the session, then home paths split by the user id's leading characters. Example: "alice"
	/// tries ".../a/alice/", then ".../a/al/alice/", then ".../a/al/ali/alice/". Returns null when
	/// none exists or a mapped exception occurs.
	/// </summary>
	private static CQNode userPrefNode(string cmsSession, string userId)
	{
		try
		{
			string cachedPrefPath = (string)m_SessionUserPrefNodeMap.get(cmsSession);
			if (cachedPrefPath != null)
			{
				CQNode cachedPrefNode = new CQNode(cmsSession, null, cachedPrefPath + "/" + COMMON_PREFERENCE_FILE, userId);
				if (cachedPrefNode.exists())
				{
					return cachedPrefNode;
				}
			}
			CQNode prefNode = new CQNode(cmsSession, null, USER_AREA_FOLDER + userId[0] + "/" + userId + "/" + COMMON_PREFERENCE_FILE, userId);
			if (prefNode.exists())
			{
				return prefNode;
			}
			// The two-character layer is tried only for ids longer than two characters; a
			// two-character id gets just the first form.
			if (userId.Length > 2)
			{
				prefNode = new CQNode(cmsSession, null, USER_AREA_FOLDER + userId[0] + "/" + userId[0] + userId[1] + "/" + userId + "/" + COMMON_PREFERENCE_FILE, userId);
				if (prefNode.exists())
				{
					return prefNode;
				}
			}
			if (userId.Length > 3)
			{
				prefNode = new CQNode(cmsSession, null, USER_AREA_FOLDER + userId[0] + "/" + userId[0] + userId[1] + "/" + userId[0] + userId[1] + userId[2] + "/" + userId + "/" + COMMON_PREFERENCE_FILE, userId);
				if (prefNode.exists())
				{
					return prefNode;
				}
			}
		}
		catch (System.Exception x)
		{
			Exception throwable = ByteCodeHelper.MapException<Exception>(x, ByteCodeHelper.MapFlags.None);
			if (throwable == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(throwable);
		}
		return null;
	}

	/// <summary>
	/// Writes the lock token list to the user's own preference node when one is found. Otherwise it
	/// writes to the shared everyone preference file and passes userId along with the list.
	/// </summary>
	private static void setLockTockenInfo(string cmsSession, string userId, List lockTokenList)
	{
		try
		{
			CQNode prefNode = userPrefNode(cmsSession, userId);
			CQConnectorUtil.WriteStringToLog("Set Lock TOKEN preference");
			if (prefNode != null && prefNode.exists())
			{
				MyHttpClient.SetUserFMPreferneceInfo(cmsSession, prefNode.getPath(), lockTokenList);
			}
			else
			{
				CQNode everyonePrefNode = new CQNode(cmsSession, null, CQConnectorInterface.COMMON_EVERYONE_FOLDER + "/" + CQConnectorInterface.COMMON_PREFERENCE_FILE, userId);
				MyHttpClient.SetUserFMPreferneceInfo(cmsSession, everyonePrefNode.getPath(), userId, lockTokenList);
			}
		}
		catch (System.Exception x)
		{
			Exception t = ByteCodeHelper.MapException<Exception>(x, ByteCodeHelper.MapFlags.None);
			if (t == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(t);
		}
	}

	private static List readTokenInfo(string cmsSession, string userId)
	{
		return getLockTokenInfo(cmsSession, userId);
	}

	/// <summary>
	/// The result counts as a lock only under these rules. Without ignoreLockTokens, a null or
	/// empty token means failure. With ignoreLockTokens, any non-null result, even an empty one,
	/// counts as success. Failure is always returned as null.
	/// </summary>
	private static string lockNode(string cmsSession, string nodePath, string userId, bool ignoreLockTokens)
	{
		CQConnectorUtil.WriteStringToLog("Trying to lock node", nodePath);
		string lockToken = MyHttpClient.LockNode(cmsSession, nodePath, userId, ignoreLockTokens);
		if (!ignoreLockTokens)
		{
			if (lockToken != null && lockToken.Length != 0)
			{
				CQConnectorUtil.WriteStringToLog("Lock Succeded with token: " + lockToken, nodePath);
			}
			else
			{
				CQConnectorUtil.WriteStringToLog("Lock Failed", nodePath);
				lockToken = null;
			}
		}
		else if (lockToken != null)
		{
			CQConnectorUtil.WriteStringToLog("Lock Succeded without token", nodePath);
		}
		else
		{
			CQConnectorUtil.WriteStringToLog("Lock Failed", nodePath);
			lockToken = null;
		}
		return lockToken;
	}

	private string getCmsFilePathFromFilePath(string cmsSession, string filePath)
	{
		HashMap hashMap = CQConnectorUtil.m_sessionUserAreaList;
		if (java.lang.String.instancehelper_startsWith(filePath, (string)hashMap.get(cmsSession)))
		{
			string cmsPath = java.lang.String.instancehelper_substring(filePath, ((string)CQConnectorUtil.m_sessionUserAreaList.get(cmsSession)).Length);
			cmsPath = cmsPath.Replace('\\', '/');
			string[] pathSegments = java.lang.String.instancehelper_split(cmsPath, "/");
			cmsPath = "";
			for (int i = 2; i < pathSegments.Length; i++)
			{
				cmsPath += "/";
				cmsPath += pathSegments[i];
			}
			return cmsPath;
		}
		return "";
	}

	public static void printStringMap(ConcurrentHashSet currentMap)
	{
		try
		{
			if (currentMap != null && currentMap.size() > 0)
			{
				// Copies the set into an array before iterating so logging works on a snapshot of
				// its contents.
				string[] array = (string[])currentMap.toArray(new string[currentMap.size()]);
				foreach (string text in array)
				{
					CQConnectorUtil.WriteStringToLog("printStringMap: " + text + " ");
				}
			}
		}
		catch (System.Exception x)
		{
			Exception ex = ByteCodeHelper.MapException<Exception>(x, ByteCodeHelper.MapFlags.None);
			if (ex == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(ex);
			// Besides logging, the message is stored as the operation's error so callers can read
			// it.
			SetErrorMessage(ex.getMessage());
		}
	}

	public virtual bool CreateCRXSession(string name, string server, string userName, string password, string workSpace, string userArea)
	{
		// Clears the state of the previous operation before any step can record a new error.
		ClearOperationState();
		try
		{
			CQConnectorUtil.WriteStringToLog("{CreateSession} Login");
			CQConnectorUtil.WriteStringToLog("{CreateSession} Login", true);
			CQConnectorUtil.createCRXApplicationDir(name, userArea, java.lang.String.instancehelper_toLowerCase(name));
			URL uRL = new URL(server);
			int port = uRL.getPort();
			// Keeps only protocol, host and port, so any path or query in the server URL is
			// dropped from m_server.
			m_server = uRL.getProtocol() + "://" + uRL.getHost() + ":" + Integer.toString(port);
			CQConnectorUtil.WriteStringToLog("{CreateSession} Init HttpClient");
			// Each step is logged twice, once on entry and once with the flag set after it
			// finishes; an HTTP client that fails to initialize ends the login with false.
			if (!MyHttpClient.InitHttpClient(name, m_server, userName, password, workSpace))
			{
				CQConnectorUtil.WriteStringToLog("{CreateSession} Init HttpClient", true);
				return false;
			}
			CQConnectorUtil.WriteStringToLog("{CreateSession} Init HttpClient", true);
			CQConnectorUtil.WriteStringToLog("{CreateSession} Repository is CQ");
			RepositoryIsCQ(name);
			CQConnectorUtil.WriteStringToLog("{CreateSession} Repository is CQ", true);
			m_rep = null;
			m_SortChildren = false;
			// A user whose home is not found keeps no entry; userPrefNode then tries the sharded paths.
			string preferenceNodePath = MyHttpClient.GetPreferenceNodePath(name, userName);
			if (preferenceNodePath != null)
			{
				m_SessionUserPrefNodeMap.put(name, preferenceNodePath);
			}
			return true;
		}
		catch (System.Exception x)
		{
			Exception ex = ByteCodeHelper.MapException<Exception>(x, ByteCodeHelper.MapFlags.None);
			if (ex == null)
			{
				throw;
			}
			// On a mapped exception, both the repository handle and the server address are cleared
			// so no half-opened session state remains.
			m_rep = null;
			m_server = null;
			SetErrorMessage(ex.getMessage());
			CQConnectorUtil.WriteStackToLog(ex);
			return false;
		}
	}

	public virtual bool CheckIfServerIsRunning(string server)
	{
		try
		{
			// Treats a successful remote repository lookup at the given URI as proof that the
			// server is running. As a side effect it stores the handle in m_rep, which
			// CreateCRXSession later sets back to null.
			Jcr2davRepositoryFactory jcr2davRepositoryFactory = new Jcr2davRepositoryFactory();
			HashMap hashMap = new HashMap();
			hashMap.put("org.apache.jackrabbit.repository.uri", server);
			CQConnectorUtil.WriteStringToLog("{Get Repository}");
			m_rep = jcr2davRepositoryFactory.getRepository(hashMap);
			CQConnectorUtil.WriteStringToLog("{Get Repository}", true);
			return m_rep != null;
		}
		catch (System.Exception x)
		{
			Exception throwable = ByteCodeHelper.MapException<Exception>(x, ByteCodeHelper.MapFlags.None);
			if (throwable == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(throwable);
			return false;
		}
	}

	public virtual bool CRXNodeRefresh(string cmsSession, string nodePath)
	{
		try
		{
			CQNode cQNode = new CQNode(cmsSession, null, nodePath, MyHttpClient.GetUserID(cmsSession));
			return cQNode.exists();
		}
		catch (System.Exception x)
		{
			Exception ex = ByteCodeHelper.MapException<Exception>(x, ByteCodeHelper.MapFlags.None);
			if (ex == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(ex, nodePath);
			// If checking the node throws a mapped exception, the result falls back to whether the
			// session refresh succeeded, so true does not prove the node exists.
			return CRXSessionRefresh(cmsSession);
		}
	}

	public virtual bool CRXIsNode(string cmsSession, string nodePath)
	{
		try
		{
			// Existence is checked over HTTP, and a mapped exception is reported as false.
			return MyHttpClient.PathExists(cmsSession, nodePath);
		}
		catch (System.Exception x)
		{
			Exception ex = ByteCodeHelper.MapException<Exception>(x, ByteCodeHelper.MapFlags.None);
			if (ex == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(ex, nodePath);
			return false;
		}
	}

	public virtual bool CQReadPreference(string prefFileName, string appDataPrefFile)
	{
		try
		{
			// Drops the cached preference document and element first so a failed read cannot leave
			// an earlier document in use.
			m_document = null;
			m_element = null;
			CQConnectorUtil.WriteStringToLog("{Read Preference}");
			bool result = readPreference(prefFileName, appDataPrefFile);
			CQConnectorUtil.WriteStringToLog("{Read Preference}", true);
			return result;
		}
		catch (System.Exception x)
		{
			Exception ex = ByteCodeHelper.MapException<Exception>(x, ByteCodeHelper.MapFlags.None);
			if (ex == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(ex);
			SetErrorMessage(ex.getMessage());
			return false;
		}
	}

	public CQConnectorInterface()
	{
		// Sets the Java default locale to en-US for the whole process, which affects
		// locale-dependent formatting everywhere, not just in this instance.
		Locale.setDefault(new Locale("en", "US"));
	}

	public virtual string GetCQApplicationDataDir(string session)
	{
		// Returns the filesystem path of the session's working application directory.
		return CQConnectorUtil.getWorkingApplicationDir(session).getPath();
	}
}
