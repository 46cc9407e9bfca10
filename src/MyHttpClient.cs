/*
 * Keeps one pooled Apache HttpClient per session id in a static concurrent map and uses it to read
 * JSON node data and post form updates to the server set for that session. InitHttpClient must run
 * first. It builds the client, target host, credentials and optional proxy config, stores them as
 * an HttpRequestInfo under the session id, and keeps the entry only if a probe read returns data.
 * Every later call looks that entry up again by session id, so removing it in LogoutHttpClient
 * ends the session for all of them. Reads go through GetMetaDataInfoAsString and are parsed with
 * json-simple, while writes are url-encoded POSTs run with the entry's context and, when set, its
 * proxy config. Exceptions that map to Java exceptions are logged and turned into null, false or a
 * default string.
 */
using IKVM.Runtime;
using java.util.concurrent;
using org.apache.http;
using org.apache.http.util;
using org.apache.http.auth;
using org.apache.http.client.config;
using org.apache.http.client.methods;
using org.apache.http.client.entity;
using org.apache.http.@impl.client;
using org.apache.http.impl.conn;
using org.apache.http.message;
using org.apache.commons.httpclient.util;
using org.json.simple;
using org.json.simple.parser;

public partial class MyHttpClient : java.lang.Object
{
	public static string _METADATA_ = "metadata.json";
	/// <summary>
	/// Batch limit for UpdateProperties: a POST is sent once the pending form list, counting its
	/// leading _charset_ pair, grows past this count.
	/// </summary>
	static int MAX_PROPS = 100;
	const string LOCK_TOKEN_HEADER = "Lock-Token";

	/// <summary>
	/// Maps session id to HttpRequestInfo. It is written by InitHttpClient, removed by
	/// LogoutHttpClient and read by the other per-session methods here.
	/// </summary>
	static ConcurrentHashMap m_SessionHttpClientMap = new ConcurrentHashMap(); // String -> HttpRequestInfo

	/// <summary>
	/// Empty means no proxy. Only "http" or "https", in any case, makes InitHttpClient attach
	/// m_proxyServer and m_proxyPort as a proxy; any other value also leaves the proxy off.
	/// </summary>
	static string m_proxyType = "";
	static string m_proxyServer;
	static int m_proxyPort;

	/// <summary>
	/// Returns true only when the session is registered and the probe read of "/.0.json" gives a
	/// non-null string. On a null result or a logged Java exception, the entry is removed and false
	/// is returned.
	/// </summary>
	public static bool InitHttpClient(string cmsSession, string server, string userName, string password, string workspace)
	{
		try
		{
			var url = new java.net.URL(server);

			// This sets a JVM-wide system property, so it reaches every HTTPS connection in the
			// process, not only this client.
			java.lang.System.setProperty("https.protocols", "TLSv1,TLSv1.1,TLSv1.2");

			// Total and per-route limits are both MYTHREADS, so every pooled connection can go to
			// the single target host at once.
			var cm = new PoolingHttpClientConnectionManager();
			cm.setMaxTotal(CQConnectorInterface.MYTHREADS);
			cm.setDefaultMaxPerRoute(CQConnectorInterface.MYTHREADS);

			CloseableHttpClient client = HttpClients.custom()
					.setConnectionManager(cm)
					.build();

			var myHost = new HttpHost(url.getHost(), url.getPort(), url.getProtocol());

			CQConnectorUtil.WriteStringToLog("url host  " + url.getHost());
			CQConnectorUtil.WriteStringToLog("url port " + url.getPort());
			CQConnectorUtil.WriteStringToLog("url.getProtocol() " + url.getProtocol());

			RequestConfig requestConfig = null;

			if(!java.lang.String.instancehelper_isEmpty(m_proxyType))
			{
				if (java.lang.String.instancehelper_equalsIgnoreCase(m_proxyType, "http"))
				{
					CQConnectorUtil.WriteStringToLog("proxy type is http" + m_proxyType);
					var proxy = new HttpHost(m_proxyServer, m_proxyPort, "http");
					// Requests get this config only when it is non-null; with no proxy type set,
					// each request runs on the client defaults.
					requestConfig = RequestConfig.custom().setProxy(proxy).build();
				}
				else if (java.lang.String.instancehelper_equalsIgnoreCase(m_proxyType,"https"))
				{
					CQConnectorUtil.WriteStringToLog("proxy type is https" + m_proxyType);
					var proxy = new HttpHost(m_proxyServer, m_proxyPort, "https");
					requestConfig = RequestConfig.custom().setProxy(proxy).build();
				}
			}

			var httpRequestInfo = new HttpRequestInfo(client, myHost, new UsernamePasswordCredentials(userName, password), workspace, requestConfig);

			// The entry is stored before the probe below, since the probe is addressed only by the
			// session id. A second init with the same id replaces the earlier entry.
			m_SessionHttpClientMap.put(cmsSession, httpRequestInfo);

			//Trying to Get MetaData
			string Info;

			Info = GetMetaDataInfoAsString(cmsSession, "/.0.json");

			if ((Info != null))
			{
				java.lang.System.@out.println(Info);
				return true;
			}
			else
			{
				LogoutHttpClient(cmsSession);
			}
		}
		catch (System.Exception ex)
		{
			// A non-null mapping is logged and the session is dropped; when the mapping gives
			// null, the original exception propagates unchanged. The same pattern recurs in the
			// methods below.
			java.lang.Exception ex1 = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
			if (ex1 == null)
			{
				throw;
			}
			java.lang.Exception ex2 = ex1;
			CQConnectorUtil.WriteStackToLog(ex2);
			LogoutHttpClient(cmsSession);
		}
		return false;
	}

	/// <summary>
	/// Searches the authorizables listing filtered by username and returns the home value of the
	/// first entry whose principal equals username ignoring case and whose type is "user". With no
	/// match or a logged error, it logs a bad response and returns null.
	/// </summary>
	public static string GetPreferenceNodePath(string cmsSession, string username)
	{
		var preferencesPath = "/bin/security/authorizables.json?filter=" + username;

		string homepath = null;

		try
		{
			CQConnectorUtil.WriteStringToLog("Trying to get user preference node", "nodeuri");

			string returnString = GetMetaDataInfoAsString(cmsSession, preferencesPath);

			JSONParser parser = new JSONParser();
			// A response that is not a JSON object makes the parse or the cast throw, which is
			// logged before the null return.
			object parsedJson = parser.parse(returnString);

			JSONObject jsonObject = (JSONObject)parsedJson;

			//get user preference node
			if (jsonObject.containsKey("authorizables"))
			{
				object auth = jsonObject.get("authorizables");
				if (auth is JSONArray)
				{
					JSONArray auths = (JSONArray)(auth);

					for (int x = 0; x < auths.size(); x++)
					{
						if (auths.get(x) is JSONObject)
						{
							object res = auths.get(x);
							// Entries lacking any of principal, type or home are skipped rather
							// than ending the search.
							if (((JSONObject)res).containsKey("principal") && ((JSONObject)res).containsKey("type") && ((JSONObject)res).containsKey("home"))
							{
								object principal = ((JSONObject)res).get("principal");
								object type = ((JSONObject)res).get("type");
								if (java.lang.String.instancehelper_equalsIgnoreCase(principal.ToString(), username) && java.lang.String.instancehelper_equalsIgnoreCase(type.ToString(), "user"))
								{
									object home = ((JSONObject)res).get("home");
									homepath = home.ToString();
									return (homepath);
								}
							}
						}
					}
				}
			}
		}
		catch (System.Exception ex)
		{
			java.lang.Exception ex1 = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
			if (ex1 == null)
			{
				throw;
			}
			java.lang.Exception ex2 = ex1;
			CQConnectorUtil.WriteStackToLog(ex2, preferencesPath);
		}

		CQConnectorUtil.WriteStringToLog("!!! GetPreferenceNodePath :: Response is BAD !!!", preferencesPath);
		return null;
	}

	/// <summary>
	/// Reads the user name from the credentials stored at init; if the lookup or call throws a Java
	/// exception, it is logged and null is returned.
	/// </summary>
	public static string GetUserID(string cmsSession)
	{
		try
		{
			var userID = ((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getUserCredentials().getUserName();
			return userID;
		}
		catch (System.Exception ex2)
		{
			java.lang.Exception ex1 = ByteCodeHelper.MapException<java.lang.Exception>(ex2, ByteCodeHelper.MapFlags.None);
			if (ex1 == null)
			{
				throw;
			}
			java.lang.Exception fieldWithException = ex1;
			CQConnectorUtil.WriteStackToLog(fieldWithException);
		}
		return null;
	}

	/// <summary>
	/// A null read of path plus ".1.json" is taken as absent; any non-null string counts as
	/// existing.
	/// </summary>
	public static bool PathExists(string session, string path)
	{
		if (GetMetaDataInfoAsString(session, (path + ".1.json")) == null)
			return false;
		return true;
	}

	public static string GetMetaDataInfoAsString(string cmsSession, string nodeuri)
	{
		return GetMetaDataInfoAsString(cmsSession, nodeuri, true);
	}

	/// <summary>
	/// Posts a lockstatus operation for path and returns owner, separator, status. The
	/// NULLSTRING-separator-NULLSTRING default is kept when the code is outside 200-399, the body
	/// reports an error, neither rule below matches, or an exception is logged.
	/// </summary>
	public static string GetOwnerAndFileStatus(string cmsSession, string path)
	{
		CloseableHttpClient client = ((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getClient();
		HttpHost targetHost = ((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getTargetHost();
		var ownerAndFileStatus = (CQConnectorUtil.NULLSTRING + CQConnectorUtil.OWNERSTATUSSEPARATOR + CQConnectorUtil.NULLSTRING);
		
		try
		{
			var versionMaintentancePath = java.lang.String.instancehelper_concat("", URIUtil.encodeQuery(new java.lang.StringBuilder().append(targetHost.toURI()).append("/bin/fmdita/versioncontrol").toString()));
			HttpPost httpPost = new HttpPost(versionMaintentancePath);
			java.util.ArrayList nvps = new java.util.ArrayList();
			nvps.add(new BasicNameValuePair("_charset_", "utf-8"));
			nvps.add(new BasicNameValuePair("operation", "lockstatus"));
			nvps.add(new BasicNameValuePair("files", path));
			UrlEncodedFormEntity logInFormEntity = new UrlEncodedFormEntity(nvps, "UTF-8");
			httpPost.setEntity(logInFormEntity);
			RequestConfig requestConfig = ((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getRequestConfig();
			if (requestConfig != null)
			{
				httpPost.setConfig(requestConfig);
			}
			HttpResponse response = client.execute(targetHost, httpPost, ((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getContext());
			CQConnectorUtil.WriteStringToLog("GetOwnerAndFileStatus response=" + response);

			int sc = response.getStatusLine().getStatusCode();

			// Any 2xx or 3xx code counts as success here, as in UpdateProperties.
			if (sc >= 200 && sc < 400)
			{
				CQConnectorUtil.WriteStringToLog("HTTP getFileLockStatusAndOwner response is GOOD = " + sc, versionMaintentancePath);
				CQConnectorUtil.WriteStringToLog("HTTP getFileLockStatusAndOwner response is GOOD for path= ", path);

				HttpEntity entity = response.getEntity();
				string ownerAndLockStatusResponse = EntityUtils.toString(response.getEntity(), "UTF-8");
				CQConnectorUtil.WriteStringToLog("response", ownerAndLockStatusResponse);

				if(!ownerAndLockStatusResponse.Contains("\"status\":\"error\""))
				{
				// Cuts the body to the span from its last '{' to its first '}'. For example,
				// {"a":[{"status":"unlocked"}]} yields {"status":"unlocked"}; this works only when
				// that innermost object has no braces inside it.
				var firstIndex = java.lang.String.instancehelper_lastIndexOf(ownerAndLockStatusResponse, "{");
                var endTagIndex = java.lang.String.instancehelper_indexOf(ownerAndLockStatusResponse, "}");
                ownerAndLockStatusResponse = java.lang.String.instancehelper_substring(ownerAndLockStatusResponse, firstIndex, endTagIndex + 1);

				JSONParser parser = new JSONParser();
            	JSONObject jsonObject = (JSONObject) parser.parse(ownerAndLockStatusResponse);

				
				var fileStatus = CQConnectorUtil.EMPTYSTRING;
				var currentUser = CQConnectorUtil.NULLSTRING;
				var isOwner = "no";
				var owner = CQConnectorUtil.NULLSTRING;

				fileStatus = (string)(jsonObject.get("status"));

				currentUser = (string)(jsonObject.get("currentuser"));
				isOwner = (string)(jsonObject.get("isOwner"));
				owner = (string)(jsonObject.get("owner"));
				// A non-empty owner wins. With no owner, only an unlocked status falls back to the
				// current user, so a locked file with an empty owner keeps the default result.
				if(!owner.Equals(CQConnectorUtil.EMPTYSTRING))
				{
					ownerAndFileStatus = owner + CQConnectorUtil.OWNERSTATUSSEPARATOR + fileStatus;
				}
				else if(fileStatus.Equals(CQConnectorUtil.FILEUNLOCKEDSTRING) && owner.Equals(CQConnectorUtil.EMPTYSTRING))
				{					
					ownerAndFileStatus = currentUser + CQConnectorUtil.OWNERSTATUSSEPARATOR + fileStatus;
				}

				CQConnectorUtil.WriteStringToLog("fileInfo current user is  ", currentUser);

				CQConnectorUtil.WriteStringToLog("HTTP getFileLockStatusAndOwner response is = " + ownerAndLockStatusResponse, versionMaintentancePath);

				if (entity != null)
				{
					EntityUtils.consume(entity);
				}
				}
				else
				{
				if (entity != null)
				{
					EntityUtils.consume(entity);
				}

					CQConnectorUtil.WriteStringToLog("response", ownerAndLockStatusResponse);
					CQConnectorUtil.WriteStringToLog("response has status error");

				}


			}
			else
			{
				CQConnectorUtil.WriteStringToLog("HTTP getFileLockStatusAndOwner response is BAD = " + sc, versionMaintentancePath);
				CQConnectorUtil.WriteStringToLog("HTTP getFileLockStatusAndOwner response is BAD for path= ", path);
			}


			EntityUtils.consume(response.getEntity());
		}
		catch (System.Exception ex5)
		{
			java.lang.Exception ex4 = ByteCodeHelper.MapException<java.lang.Exception>(ex5, ByteCodeHelper.MapFlags.None);
			if (ex4 == null)
			{
				throw;
			}
			java.lang.Exception fieldWithException = ex4;
			CQConnectorUtil.WriteStackToLog(fieldWithException);
		}
		return ownerAndFileStatus;
	}

	/// <summary>
	/// Only drops the map entry; later calls with this id find no HttpRequestInfo.
	/// </summary>
	public static void LogoutHttpClient(string cmsSession)
	{
		try
		{
			m_SessionHttpClientMap.remove(cmsSession);
		}
		catch (System.Exception ex2)
		{
			java.lang.Exception ex1 = ByteCodeHelper.MapException<java.lang.Exception>(ex2, ByteCodeHelper.MapFlags.None);
			if (ex1 == null)
			{
				throw;
			}
			java.lang.Exception fieldWithException = ex1;
			CQConnectorUtil.WriteStackToLog(fieldWithException);
		}
	}

	/// <summary>
	/// Reads nodePath's version listing and returns renditionsPath from the first entry whose
	/// version string equals version exactly, case included. The search stops at that entry, so a
	/// match without renditionsPath gives null, as does no match or a logged error.
	/// </summary>
	public static string GetVersionNodePath(string cmsSession, string nodePath, string version)
	{
		string returnString = null;
		try
		{
			var result = GetMetaDataInfoAsString(cmsSession, nodePath + ".version.json");

			JSONParser parser = new JSONParser();
			object parsedJson = parser.parse(result);
			JSONObject jsonObject = (JSONObject)parsedJson;
			var versionsObj = jsonObject.get("versions");
			if(versionsObj is JSONArray)
			{
				var versionsArray = (JSONArray)(versionsObj);
				

				for(int x = 0; x < versionsArray.size(); x++)
				{
					if(versionsArray.get(x) is JSONObject)
					{
						var verObj = versionsArray.get(x);
						if(((JSONObject)verObj).containsKey("version"))
						{
							string verCom = ((JSONObject)verObj).get("version").ToString();
							if (java.lang.String.instancehelper_equals(verCom, version))
							{

								if(!((JSONObject)verObj).containsKey("renditionsPath"))
									break;

								returnString = ((JSONObject)verObj).get("renditionsPath").ToString();
								break;
							}
						}
					}
				}
		    }
		}
		catch (System.Exception ex)
		{
			java.lang.Exception ex1 = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
			if (ex1 == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(ex1);
		}

		return returnString;
	}

	/// <summary>
	/// Posts propsMap to nodePath as url-encoded form pairs in batches. It returns true only if
	/// every batch and the final POST get a 2xx or 3xx code.
	/// </summary>
	public static bool UpdateProperties(string cmsSession, string nodePath, ConcurrentHashMap propsMap)
	{
		try
		{
			CloseableHttpClient client = ((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getClient();
			HttpHost targetHost = ((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getTargetHost();

			var uri = java.lang.String.instancehelper_concat("", URIUtil.encodeQuery(new java.lang.StringBuilder().append(targetHost.toURI()).append(nodePath).toString()));
			var httpPost = new HttpPost(uri);
			var nvps = new java.util.ArrayList();
			nvps.add(new BasicNameValuePair("_charset_", "utf-8"));

			// Map iteration order is not fixed, so which properties share a batch can differ
			// between calls. Each value must be an ArrayList of strings; otherwise the cast throws
			// and the method logs it and returns false.
			java.util.Iterator entries = propsMap.entrySet().iterator();
			while (entries.hasNext())
			{
				java.util.Map.Entry entry = (java.util.Map.Entry)entries.next();

				//empty array inidcates property is to be removed
				if (((java.util.ArrayList)(entry.getValue())).size() == 0)
				{
					nvps.add(new BasicNameValuePair((string) entry.getKey(), null));
					CQConnectorUtil.WriteStringToLog("HTTP UPDATE REMOVING PROPERTY", (string) entry.getKey());
				}
				else
				{
					java.util.Iterator values = ((java.util.ArrayList)(entry.getValue())).iterator();
					while (values.hasNext())
					{
						string value = (string)values.next();
						nvps.add(new BasicNameValuePair((string) entry.getKey(), value));
						CQConnectorUtil.WriteStringToLog("HTTP UPDATE PROPERTIES: value = " + value, (string) entry.getKey());
					}  
				}

				// The limit is checked only after a whole property is added, so a batch can exceed
				// it. With 90 pairs pending and a property of 20 values, 111 pairs (charset
				// included) go in one POST. The same HttpPost is reused with a fresh entity each
				// time.
				if(nvps.size() > MAX_PROPS)
				{
					UrlEncodedFormEntity logInFormEntity = new UrlEncodedFormEntity(nvps, "UTF-8");

					httpPost.setEntity(logInFormEntity);

					RequestConfig requestConfig = ((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getRequestConfig();
					if (requestConfig != null)
					{
						httpPost.setConfig(requestConfig);
					}

					HttpResponse response = client.execute(targetHost, httpPost, ((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getContext());

					int sc = response.getStatusLine().getStatusCode();

					EntityUtils.consume(response.getEntity());

					CQConnectorUtil.WriteStringToLog("HTTP UPDATE PROPERTIES: Response status is: " + sc);

					if (sc >= 200 && sc < 400)
					{
						CQConnectorUtil.WriteStringToLog("HTTP UPDATE PROPERTIES: Response is OK");
						
					}
					else
					{
						// A refused batch fails the whole update; the later batches are not sent.
						CQConnectorUtil.WriteStringToLog("HTTP UPDATE PROPERTIES: Response is BAD");
						return false;
					}
					// Each new batch starts again with the charset pair, so the server decodes
					// every batch the same way.
					nvps = new java.util.ArrayList();
					nvps.add(new BasicNameValuePair("_charset_", "utf-8"));
				}

			}

			// The remainder is always posted, even when it holds only the charset pair, as happens
			// when the last property triggered a batch.
			UrlEncodedFormEntity logInForm = new UrlEncodedFormEntity(nvps, "UTF-8");

			httpPost.setEntity(logInForm);

			RequestConfig requestConfig1 = ((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getRequestConfig();
			if (requestConfig1 != null)
			{
				httpPost.setConfig(requestConfig1);
			}

			HttpResponse response1 = client.execute(targetHost, httpPost, ((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getContext());

			int sc1 = response1.getStatusLine().getStatusCode();

			EntityUtils.consume(response1.getEntity());

			CQConnectorUtil.WriteStringToLog("HTTP UPDATE PROPERTIES: Response status is: " + sc1);

			// A final status outside 200-399 falls through to the false return below.
			if (sc1 >= 200 && sc1 < 400)
			{
				CQConnectorUtil.WriteStringToLog("HTTP UPDATE PROPERTIES: Response is OK");
				return true;
			}
		}
		catch (System.Exception ex)
		{
			java.lang.Exception ex1 = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
			if (ex1 == null)
			{
				throw;
			}
			CQConnectorUtil.WriteStackToLog(ex1);
		}

		CQConnectorUtil.WriteStringToLog("HTTP UPDATE PROPERTIES: Response is BAD");
		return false;

	}

	/// <summary>
	/// Returns the raw, unparsed string read for path plus ".0.json", the same request form
	/// InitHttpClient uses as its probe.
	/// </summary>
	public static string GetNodeVersionLabels(string session, string path)
	{
		return MyHttpClient.GetMetaDataInfoAsString(session, (path + ".0.json"));
	}
}
