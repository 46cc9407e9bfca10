/*
 * Fetches and changes content and version data on a repository server over HTTP and WebDAV, one
 * session at a time. Each request method looks up the session's HttpRequestInfo in
 * m_SessionHttpClientMap to get the client, target host, optional request config and execution
 * context. It then appends the path to the host URI, encodes it, executes the request and counts
 * any status from 200 to 399 as success. The JSON readers parse the string returned by
 * GetMetaDataInfoAsString with json-simple and walk the parsed objects by key. Exceptions that map
 * to java.lang.Exception are logged and become null, false or a partly filled list; all other
 * exceptions propagate.
 */
using System;

public partial class MyHttpClient : global::java.lang.Object
{
	/// <summary>
	/// Returns the "renditionsPath" of the first entry in the node's "versions" array that has one.
	/// For example, versions [{"id":"1.0"},{"id":"1.1","renditionsPath":"/r"}] gives "/r". The
	/// result is null if there is no such entry, "versions" is missing or not an array, or a mapped
	/// exception occurs.
	/// </summary>
	public static string GetAnyVersionNodePath(string cmsSession, string nodePath)
	{
		string versionRenditionPath = null;
		try
		{
			// The version listing is read from the node path plus ".version.json", so
			// "/content/a.xml" is read as "/content/a.xml.version.json".
			string jsonStr = GetMetaDataInfoAsString(cmsSession, nodePath + ".version.json");
			global::CQConnectorUtil.WriteStringToLog("VersionJson:" + jsonStr);

			global::org.json.simple.parser.JSONParser jsonParser = new global::org.json.simple.parser.JSONParser();
			global::org.json.simple.JSONObject jsonObject = (global::org.json.simple.JSONObject)jsonParser.parse(jsonStr);
			object jsonParseList = jsonObject.get("versions");
			if (jsonParseList is global::org.json.simple.JSONArray)
			{
				global::org.json.simple.JSONArray jsonParseArray = (global::org.json.simple.JSONArray)jsonParseList;
				for (int i = 0; i < jsonParseArray.size(); i++)
				{
					// Array elements that are not JSON objects, such as bare strings or numbers,
					// are skipped without error.
					if (jsonParseArray.get(i) is global::org.json.simple.JSONObject)
					{
						global::org.json.simple.JSONObject handlerObj = (global::org.json.simple.JSONObject)jsonParseArray.get(i);
						if (handlerObj.containsKey("renditionsPath"))
						{
							versionRenditionPath = handlerObj.get("renditionsPath").ToString();
							global::CQConnectorUtil.WriteStringToLog("versionRenditionPath:" + versionRenditionPath);
							// Stops at the first match, so any later entries that also carry
							// renditionsPath are ignored.
							break;
						}
					}
				}
			}
		}
		catch (global::System.Exception x)
		{
			// MapException turns the caught .NET exception into a java.lang.Exception. A null
			// result means it is not of that kind and is rethrown unchanged. Otherwise the stack
			// is logged and the method falls through to its failure return.
			global::java.lang.Exception e = global::IKVM.Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(x, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
			if (e == null)
			{
				throw;
			}
			global::CQConnectorUtil.WriteStackToLog(e);
		}
		return versionRenditionPath;
	}

	/// <summary>
	/// Collects one BasicNameValuePair for each "versions" entry that has a "comment" key. Entries
	/// without that key are skipped, and the array's order is kept.
	/// </summary>
	public static global::java.util.List GetAnyVersionCommentsNodePath(string cmsSession, string nodePath)
	{
		string comment = null;
		global::java.util.ArrayList comments = null;
		try
		{
			string jsonStr = GetMetaDataInfoAsString(cmsSession, nodePath + ".version.json");
			global::CQConnectorUtil.WriteStringToLog("VersionJson:" + jsonStr);

			global::org.json.simple.parser.JSONParser jsonParser = new global::org.json.simple.parser.JSONParser();
			global::org.json.simple.JSONObject jsonObject = (global::org.json.simple.JSONObject)jsonParser.parse(jsonStr);
			object jsonParseList = jsonObject.get("versions");
			// The list is created only after the fetch and parse succeed. A mapped exception
			// before this point therefore returns null, while a later one returns the pairs
			// gathered so far.
			comments = new global::java.util.ArrayList();
			if (jsonParseList is global::org.json.simple.JSONArray)
			{
				global::org.json.simple.JSONArray jsonParseArray = (global::org.json.simple.JSONArray)jsonParseList;
				for (int i = 0; i < jsonParseArray.size(); i++)
				{
					if (jsonParseArray.get(i) is global::org.json.simple.JSONObject)
					{
						global::org.json.simple.JSONObject handlerObj = (global::org.json.simple.JSONObject)jsonParseArray.get(i);
						if (handlerObj.containsKey("comment"))
						{
							comment = handlerObj.get("comment").ToString();
							string version = handlerObj.get("id").ToString();
							global::CQConnectorUtil.WriteStringToLog("comment:" + comment + "id " + version);
							// The pair's name is the comment text and its value is the version
							// "id". For example, {"id":"1.2","comment":"fix"} becomes the name
							// "fix" with the value "1.2".
							comments.add(new global::org.apache.http.message.BasicNameValuePair(comment, version));
						}
					}
				}
			}
		}
		catch (global::System.Exception x)
		{
			global::java.lang.Exception e = global::IKVM.Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(x, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
			if (e == null)
			{
				throw;
			}
			global::CQConnectorUtil.WriteStackToLog(e);
		}
		return comments;
	}

	/// <summary>
	/// Downloads the body of the GET to a file named fileName in the TEMP directory and returns
	/// that file's full path. It returns null on a status outside 200–399, a missing body or a
	/// mapped exception.
	/// </summary>
	public static string GetMetaDataInfo(string cmsSession, string nodeuri, string fileName)
	{
		try
		{
			global::CQConnectorUtil.WriteStringToLog("Trying to get metadata", nodeuri);
			global::org.apache.http.impl.client.CloseableHttpClient httpClient;
			// The session key must already map to an HttpRequestInfo. Every later lookup in this
			// method uses the same entry for the host, config and context.
			httpClient = ((global::MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
			global::org.apache.http.HttpHost targetHost;
			targetHost = ((global::MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
			string encodeQuery;
			encodeQuery = global::org.apache.commons.httpclient.util.URIUtil.encodeQuery(targetHost.toURI() + nodeuri);
			global::org.apache.http.client.methods.HttpGet getHandler;
			// Any '+' left after encoding is rewritten as %2b, so a path such as "a+b.xml" is
			// requested as "a%2bb.xml" and the server does not read the '+' as a space.
			getHandler = new global::org.apache.http.client.methods.HttpGet(global::java.lang.String.instancehelper_replaceAll(encodeQuery, "\\+", "%2b"));
			global::org.apache.http.client.config.RequestConfig requestConfig;
			requestConfig = ((global::MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
			if (requestConfig != null)
			{
				getHandler.setConfig(requestConfig);
			}
			global::org.apache.http.HttpResponse webDavResponse;
			webDavResponse = httpClient.execute(targetHost, getHandler, ((global::MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
			int statusCode;
			statusCode = webDavResponse.getStatusLine().getStatusCode();
			global::CQConnectorUtil.WriteStringToLog("Response status is: " + statusCode, nodeuri);
			// Redirect codes count as success here, so a 302 response with a body is written to
			// the file like a 200.
			if (statusCode >= 200 && statusCode < 400)
			{
				global::org.apache.http.HttpEntity entity;
				entity = webDavResponse.getEntity();
				if (entity != null)
				{
					string filePath;
					// With TEMP set to C:\Temp and fileName "meta.json", the body is written to
					// C:\Temp\meta.json, replacing whatever WriteToFile leaves there.
					filePath = global::java.lang.System.getenv("TEMP") + "\\" + fileName;
					WriteToFile(entity.getContent(), filePath);
					global::org.apache.http.util.EntityUtils.consume(entity);
					global::CQConnectorUtil.WriteStringToLog("Response is OK", nodeuri);
					return filePath;
				}
			}
			// Reached on a non-success status or a null entity. The body is drained so the
			// connection is released before the method logs failure and returns null.
			global::org.apache.http.util.EntityUtils.consume(webDavResponse.getEntity());
		}
		catch (global::System.Exception x)
		{
			global::java.lang.Exception e = global::IKVM.Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(x, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
			if (e == null)
			{
				throw;
			}
			global::CQConnectorUtil.WriteStackToLog(e, nodeuri);
		}
		global::CQConnectorUtil.WriteStringToLog("!!! GetMetaDataInfo :: Response is BAD !!!", nodeuri);
		return null;
	}

	public static bool CreateFolder(string session, string parent, string folder, bool isDAM)
	{
		// Forwards to the five-argument overload with its last argument fixed to true.
		return global::MyHttpClient.CreateFolder(session, parent, folder, isDAM, true);
	}

	public static bool PutNodeContent(string cmsSession, string uri, string fileName, string comment, string type)
	{
		bool isCustomPackageInstalled;
		isCustomPackageInstalled = global::MyHttpClient.IsCustomPackageInstalled(cmsSession);
		// type is compared only when the custom package check returns true. Because of the
		// short-circuit, a null type is harmless when the package is absent.
		if (isCustomPackageInstalled && (type).Equals("checkin"))
		{
			// Only this branch passes comment on. The upload branch and the default branch call
			// the four-argument PutNodeContent, which takes no comment.
			return global::MyHttpClient.PutNodeContentAEM(cmsSession, uri, fileName, true, comment);
		}
		if (isCustomPackageInstalled && (type).Equals("upload"))
		{
			global::CQConnectorUtil.WriteStringToLog("!!! AEM Upload pt node content normal");
			return global::MyHttpClient.PutNodeContent(cmsSession, uri, fileName, true);
		}
		return global::MyHttpClient.PutNodeContent(cmsSession, uri, fileName, true);
	}

	public static bool UnlockNode(string cmsSession, string nodeName, string lockToken, bool ignoreLockTokens)
	{
		// When ignoreLockTokens is true, lockToken is never read and the plain HTTP unlock is
		// used. Otherwise the WebDAV unlock sends the given token.
		if (ignoreLockTokens)
		{
			return global::MyHttpClient.UnlockNodeHttp(cmsSession, nodeName);
		}
		else
		{
			return global::MyHttpClient.UnlockNodeWebdav(cmsSession, nodeName, lockToken);
		}
	}

	/// <summary>
	/// Sets a version label by posting a form to a fixed server endpoint instead of the node's own
	/// URI. It returns true only for a status from 200 to 399 and false on other statuses or mapped
	/// exceptions.
	/// </summary>
	public static bool SetNodeVersionLabelHttp(string cmsSession, string nodeName, string label)
	{
		global::CQConnectorUtil.WriteStringToLog("HTTP SET VERSION LABEL: ", nodeName);
		try
		{
			global::org.apache.http.impl.client.CloseableHttpClient httpClient;
			httpClient = ((global::MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
			global::org.apache.http.HttpHost targetHost;
			targetHost = ((global::MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
			string encodeQuery;
			encodeQuery = global::org.apache.commons.httpclient.util.URIUtil.encodeQuery(targetHost.toURI() + "/bin/fmdita/versioncontrol");
			global::org.apache.http.client.methods.HttpPost postRequest;
			postRequest = new global::org.apache.http.client.methods.HttpPost(encodeQuery);
			global::java.util.ArrayList postParameters;
			postParameters = new global::java.util.ArrayList();
			// The form fields are filePath=nodeName, operation=setVersionLabel and label, UTF-8
			// encoded. The extra _charset_ field declares that encoding to the server.
			postParameters.add(new global::org.apache.http.message.BasicNameValuePair("_charset_", "utf-8"));
			postParameters.add(new global::org.apache.http.message.BasicNameValuePair("filePath", nodeName));
			postParameters.add(new global::org.apache.http.message.BasicNameValuePair("operation", "setVersionLabel"));
			postParameters.add(new global::org.apache.http.message.BasicNameValuePair("label", label));
			global::org.apache.http.client.entity.UrlEncodedFormEntity rEntity;
			rEntity = new global::org.apache.http.client.entity.UrlEncodedFormEntity(postParameters, "UTF-8");
			postRequest.setEntity(rEntity);
			global::org.apache.http.client.config.RequestConfig requestConfig;
			requestConfig = ((global::MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
			if (requestConfig != null)
			{
				postRequest.setConfig(requestConfig);
			}
			global::org.apache.http.HttpResponse webDavResponse;
			webDavResponse = httpClient.execute(targetHost, postRequest, ((global::MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
			int statusCode;
			statusCode = webDavResponse.getStatusLine().getStatusCode();
			// The body is drained before the status is checked, so the connection is released on
			// both the success path and the failure path.
			global::org.apache.http.util.EntityUtils.consume(webDavResponse.getEntity());
			if (statusCode >= 200 && statusCode < 400)
			{
				global::CQConnectorUtil.WriteStringToLog("HTTP SET VERSION LABEL response is GOOD = " + statusCode, encodeQuery);
				return true;
			}
			else
			{
				global::CQConnectorUtil.WriteStringToLog("HTTP SET VERSION LABEL response is BAD = " + statusCode, encodeQuery);
				global::org.apache.http.util.EntityUtils.consume(webDavResponse.getEntity());
			}
		}
		catch (global::System.Exception x)
		{
			global::java.lang.Exception e = global::IKVM.Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(x, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
			if (e == null)
			{
				throw;
			}
			global::CQConnectorUtil.WriteStackToLog(e, nodeName);
		}
		return false;
	}

	/// <summary>
	/// Sets the label with a WebDAV LABEL request. On success it returns the value of the
	/// LOCK_TOKEN_HEADER response header with its angle brackets stripped, or "" without that header.
	/// It returns null on other statuses or on mapped exceptions.
	/// </summary>
	public static string SetNodeVersionLabelWebdav(string cmsSession, string nodeName, string label)
	{
		global::CQConnectorUtil.WriteStringToLog("HTTP SET VERSION LABEL: ", nodeName);
		try
		{
			global::org.apache.http.impl.client.CloseableHttpClient httpClient;
			httpClient = ((global::MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
			global::org.apache.http.HttpHost targetHost;
			targetHost = ((global::MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
			string encodeQuery;
			// Unlike the form-based variant, the LABEL request targets the node's own encoded URI,
			// with the label set carried in the XML body.
			encodeQuery = global::org.apache.commons.httpclient.util.URIUtil.encodeQuery(targetHost.toURI() + nodeName);
			global::MyHttpClient.LabelMethod postRequest;
			postRequest = new global::MyHttpClient.LabelMethod(global::java.net.URI.create(encodeQuery));
			string strXMLStr;
			// The label is escaped for the XML text, so a label containing '<' or '&' is sent as
			// it stands.
			strXMLStr = ("<?xml version=\"1.0\" encoding=\"utf-8\" ?>" + "<D:label xmlns:D='DAV:'>" + "<D:set>" + "<D:label-name>" + label.Replace("&", "&amp;").Replace("<", "&lt;") + "</D:label-name>" + "</D:set>" + "</D:label>");
			global::org.apache.http.entity.StringEntity strXMLBody;
			strXMLBody = new global::org.apache.http.entity.StringEntity(strXMLStr, "UTF-8");
			// The content type is set explicitly after the entity is built, so the header carries
			// application/xml.
			strXMLBody.setContentType("application/xml");
			postRequest.setEntity(strXMLBody);
			global::org.apache.http.client.config.RequestConfig requestConfig;
			requestConfig = ((global::MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
			if (requestConfig != null)
			{
				postRequest.setConfig(requestConfig);
			}
			global::org.apache.http.HttpResponse webDavResponse;
			webDavResponse = httpClient.execute(targetHost, postRequest, ((global::MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
			int statusCode;
			statusCode = webDavResponse.getStatusLine().getStatusCode();
			// Draining the body here does not affect the headers, which are read from the response
			// object afterwards.
			global::org.apache.http.util.EntityUtils.consume(webDavResponse.getEntity());
			if (statusCode >= 200 && statusCode < 400)
			{
				global::CQConnectorUtil.WriteStringToLog("HTTP SET VERSION LABEL response is GOOD, code = " + statusCode, nodeName);
				global::org.apache.http.message.BufferedHeader tokenHeader;
				tokenHeader = (global::org.apache.http.message.BufferedHeader)webDavResponse.getFirstHeader(LOCK_TOKEN_HEADER);
				// A header such as "<opaquelocktoken:abc>" becomes "opaquelocktoken:abc". A label
				// answer normally has no such header, and then the result is empty.
				return tokenHeader == null ? "" : tokenHeader.getValue().Replace("<", "").Replace(">", "");
			}
			else
			{
				global::CQConnectorUtil.WriteStringToLog("HTTP SET VERSION LABEL response is BAD, code = " + statusCode, nodeName);
			}
		}
		catch (global::System.Exception x)
		{
			global::java.lang.Exception e = global::IKVM.Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(x, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
			if (e == null)
			{
				throw;
			}
			global::CQConnectorUtil.WriteStackToLog(e, nodeName);
		}
		return null;
	}

	/// <summary>
	/// Downloads the node at nodeuri into the local path fileName. It returns true only when a
	/// 200–399 response has a body and that body has been written.
	/// </summary>
	public static bool GetNodeContent(string cmsSession, string nodeuri, string fileName)
	{
		try
		{
			global::CQConnectorUtil.WriteStringToLog("HTTP DOWNLOAD FILE: " + fileName, nodeuri);
			global::org.apache.http.impl.client.CloseableHttpClient httpClient;
			httpClient = ((global::MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
			global::org.apache.http.HttpHost targetHost;
			targetHost = ((global::MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
			string encodeQuery;
			encodeQuery = global::org.apache.commons.httpclient.util.URIUtil.encodeQuery(targetHost.toURI() + nodeuri);
			global::org.apache.http.client.methods.HttpGet getHandler;
			getHandler = new global::org.apache.http.client.methods.HttpGet(global::java.lang.String.instancehelper_replaceAll(encodeQuery, "\\+", "%2b"));
			global::org.apache.http.client.config.RequestConfig requestConfig;
			requestConfig = ((global::MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
			if (requestConfig != null)
			{
				getHandler.setConfig(requestConfig);
			}
			global::org.apache.http.HttpResponse webDavResponse;
			webDavResponse = httpClient.execute(targetHost, getHandler, ((global::MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
			int statusCode;
			statusCode = webDavResponse.getStatusLine().getStatusCode();
			if (statusCode >= 200 && statusCode < 400)
			{
				global::CQConnectorUtil.WriteStringToLog("HTTP DOWNLOAD FILE response is GOOD = " + statusCode, nodeuri);
				global::org.apache.http.HttpEntity entity;
				entity = webDavResponse.getEntity();
				global::java.io.File file;
				file = new global::java.io.File(fileName);
				bool deleteFile;
				// An existing file counts as blocked when renameTo cannot rename it onto itself.
				// In that case the body is drained and false is returned without touching the
				// file. A file that does not exist yet is never blocked.
				deleteFile = file.exists() && !file.renameTo(file);
				if (deleteFile)
				{
					global::org.apache.http.util.EntityUtils.consume(entity);
					global::CQConnectorUtil.WriteStringToLog("HTTP DOWNLOAD FILE not written to file PASS due to permissions", nodeuri);
					return false;
				}
				if (entity != null)
				{
					WriteToFile(entity.getContent(), fileName);
					global::org.apache.http.util.EntityUtils.consume(entity);
					global::CQConnectorUtil.WriteStringToLog("HTTP DOWNLOAD FILE written to file PASS", nodeuri);
					return true;
				}
				// A success status with no entity logs this failure and then falls through to the
				// "BAD" log and the drain below before returning false.
				global::CQConnectorUtil.WriteStringToLog("HTTP DOWNLOAD FILE written to file FAIL", nodeuri);
			}
			global::CQConnectorUtil.WriteStringToLog("HTTP DOWNLOAD FILE response is BAD = " + statusCode, nodeuri);
			global::org.apache.http.util.EntityUtils.consume(webDavResponse.getEntity());
		}
		catch (global::System.Exception x)
		{
			global::java.lang.Exception e = global::IKVM.Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(x, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
			if (e == null)
			{
				throw;
			}
			global::CQConnectorUtil.WriteStackToLog(e, nodeuri);
		}
		return false;
	}

	/// <summary>
	/// Reads the JSON object stored at nodePath and returns the entries under the key userId as
	/// strings. For example, {"u1":["g1","g2"]} gives [g1, g2] and {"u1":"g1"} gives [g1].
	/// </summary>
	public static global::java.util.List GetGroupPreferenceNodeInfo(string cmsSession, string nodePath, string userId)
	{
		// The list is created before the try block, so the method never returns null. A missing
		// key or an early failure gives an empty list.
		global::java.util.ArrayList groups = new global::java.util.ArrayList();
		try
		{
			string jsonStr;
			// Unlike the version readers, this method appends no suffix, so nodePath must already
			// name a JSON resource.
			jsonStr = GetMetaDataInfoAsString(cmsSession, nodePath);
			global::org.json.simple.parser.JSONParser jsonParser;
			jsonParser = new global::org.json.simple.parser.JSONParser();
			global::org.json.simple.JSONObject jsonParseList;
			jsonParseList = (global::org.json.simple.JSONObject)jsonParser.parse(jsonStr);
			if (jsonParseList.containsKey(userId))
			{
				object handlerObj;
				handlerObj = jsonParseList.get(userId);
				if (handlerObj is global::org.json.simple.JSONArray)
				{
					global::org.json.simple.JSONArray jsonParseArray = (global::org.json.simple.JSONArray)handlerObj;
					global::java.util.Iterator i = jsonParseArray.iterator();
					while (i.hasNext())
					{
						object item = i.next();
						// Each array element is cast to string, so the array is expected to hold
						// only strings. Elements added before a failing element stay in the
						// returned list.
						groups.add((string)item);
					}
				}
				else
				{
					// A non-array value, such as a single string or a number, is stored as its
					// string form as a single entry.
					groups.add(handlerObj.ToString());
				}
			}
		}
		catch (global::System.Exception x)
		{
			global::java.lang.Exception e = global::IKVM.Runtime.ByteCodeHelper.MapException<global::java.lang.Exception>(x, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
			if (e == null)
			{
				throw;
			}
			global::CQConnectorUtil.WriteStackToLog(e);
		}
		return groups;
	}
}
