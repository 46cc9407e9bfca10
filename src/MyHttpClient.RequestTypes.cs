/*
 * Sends authenticated HTTP requests over a per-session server connection. Each static method looks
 * up an HttpRequestInfo in m_SessionHttpClientMap by session key and builds the URI from that
 * entry's target host plus a path. It applies the entry's RequestConfig when one is present, then
 * executes with a newly built context that carries Basic credentials. Status codes 200 through 399
 * count as success; other codes and Java exceptions are logged or printed and end in false or
 * null. The nested classes provide custom request verbs, Gson type tokens and the fixed connection
 * record these requests use.
 */
using IKVM.Attributes;
using IKVM.Runtime;
using org.apache.commons.httpclient.util;
using org.apache.http;
using org.apache.http.auth;
using org.apache.http.client;
using org.apache.http.client.entity;
using org.apache.http.client.methods;
using org.apache.http.client.protocol;
using org.apache.http.entity;
using org.apache.http.impl.auth;
using org.apache.http.impl.client;
using org.apache.http.message;
using org.apache.http.protocol;
using org.apache.http.util;
using System;
using System.Runtime.CompilerServices;

public partial class MyHttpClient : java.lang.Object
{
	/// <summary>
	/// Posts one URL-encoded form field to the node at path: the field's name is versionLabel and
	/// its value is baseVersion, so versionLabel="label", baseVersion="1.2" sends the body
	/// label=1.2. Returns true only for a 2xx or 3xx reply; other replies and Java exceptions fall
	/// through to the BAD log line and false.
	/// </summary>
	[LineNumberTable(new byte[]
	{
		159, 7, 98, 119, 119, 127,
		3, 136, 104, 144, 111, 137,
		120, 101, 137, 159, 1, 111,
		159, 3, 115, 109, 108, 134,
		byte.MaxValue, 24, 72, 227, 58, 131,
		201, 3, 99, 169, 140
	})]
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static bool SetNodeVersionLabels(string session, string path, string baseVersion, string versionLabel)
	{
		try
		{
			CloseableHttpClient client = ((HttpRequestInfo)m_SessionHttpClientMap.get(session)).getClient();
			HttpHost targetHost = ((HttpRequestInfo)m_SessionHttpClientMap.get(session)).getTargetHost();
			// The path is appended to the host URI as raw text before encoding, so it must start
			// with a slash or it merges into the port or host.
			string encodedUri = URIUtil.encodeQuery(new java.lang.StringBuilder().append(targetHost.toURI()).append(path).toString());
			HttpPost httpPost = new HttpPost(encodedUri);
			java.util.ArrayList nameValuePairs = new java.util.ArrayList();
			nameValuePairs.add(new BasicNameValuePair(versionLabel, baseVersion));
			UrlEncodedFormEntity formEntity = new UrlEncodedFormEntity(nameValuePairs, "utf-8");
			httpPost.setEntity(formEntity);
			org.apache.http.client.config.RequestConfig requestConfig = ((HttpRequestInfo)m_SessionHttpClientMap.get(session)).getRequestConfig();
			if (requestConfig != null)
			{
				httpPost.setConfig(requestConfig);
			}
			HttpResponse httpResponse = client.execute(targetHost, httpPost, ((HttpRequestInfo)m_SessionHttpClientMap.get(session)).getContext());
			int statusCode = httpResponse.getStatusLine().getStatusCode();
			CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("Set FMDependency Property: Response status is: ").append(statusCode).toString(), path);
			if (statusCode >= 200 && statusCode < 400)
			{
				// The reply body is consumed on both branches so the pooled connection can be
				// reused.
				EntityUtils.consume(httpResponse.getEntity());
				CQConnectorUtil.WriteStringToLog("Set FMDependency Property: Response is OK", path);
				return true;
			}
			EntityUtils.consume(httpResponse.getEntity());
		}
		catch (Exception ex2)
		{
			// Only exceptions that map to java.lang.Exception are logged and turned into false;
			// anything else is rethrown unchanged.
			java.lang.Exception ex = ByteCodeHelper.MapException<java.lang.Exception>(ex2, ByteCodeHelper.MapFlags.None);
			if (ex == null)
			{
				throw;
			}
			java.lang.Exception ex3 = ex;
			CQConnectorUtil.WriteStackToLog(ex3, path);
		}
		CQConnectorUtil.WriteStringToLog("!!! Set FMDependency Property: Response is BAD !!!", path);
		return false;
	}

	/// <summary>
	/// Delegates to the four-argument overload with the final flag set to true.
	/// </summary>
	[LineNumberTable(582)]
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static bool SetFMDependencyProperty(string session, string path, string[] dependents)
	{
		return SetFMDependencyProperty(session, path, dependents, true);
	}

	/// <summary>
	/// Uploads the file named jsonFileName as the raw PUT body to nodeName under the session's
	/// host. It returns true for any 2xx or 3xx status and false otherwise; exceptions only print
	/// their message to standard output and do not reach the connector log.
	/// </summary>
	[LineNumberTable(new byte[]
	{
		158, 171, 162, 119, 151, 127, 3, 119,
		105, 138, 137, 120, 101, 137, 159, 1,
		143, 115, 106, 101, 170, 136, 134, 223,
		10, 3, 99, 146
	})]
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static bool PutMetadataInfo(string cmsSession, string nodeName, string jsonFileName)
	{
		int statusCode;
		try
		{
			CloseableHttpClient client = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
			HttpHost targetHost = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
			string encodedUri = URIUtil.encodeQuery(new java.lang.StringBuilder().append(targetHost.toURI()).append(nodeName).toString());
			// encodeQuery leaves '+' as it is, so each plus is rewritten to %2b. This sends a
			// literal plus percent-encoded: a node named "a+b" is requested as "a%2bb".
			HttpPut httpPut = new HttpPut(java.lang.String.instancehelper_replaceAll(encodedUri, "\\+", "%2b"));
			// The file is read when the request is executed, so a missing file shows up as an
			// exception caught below, not here.
			FileEntity httpEntity = new FileEntity(new java.io.File(jsonFileName));
			httpPut.setEntity(httpEntity);
			org.apache.http.client.config.RequestConfig requestConfig = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
			if (requestConfig != null)
			{
				httpPut.setConfig(requestConfig);
			}
			HttpResponse httpResponse = client.execute(
				targetHost, httpPut, ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext()
			);
			statusCode = httpResponse.getStatusLine().getStatusCode();
			if (statusCode >= 200 && statusCode < 400)
			{
				HttpEntity entity = httpResponse.getEntity();
				if (entity != null)
				{
					EntityUtils.consume(entity);
				}
				else
				{
					httpPut.expectContinue();
				}
				return true;
			}
			EntityUtils.consume(httpResponse.getEntity());
		}
		catch (Exception ex2)
		{
			java.lang.Exception ex = ByteCodeHelper.MapException<java.lang.Exception>(ex2, ByteCodeHelper.MapFlags.None);
			if (ex == null)
			{
				throw;
			}
			java.lang.Exception ex3 = ex;
			java.lang.System.@out.println(java.lang.Throwable.instancehelper_getMessage(ex3));
		}
		return false;
	}

	/// <summary>
	/// Lists packages through the package manager's ls command and passes the UTF-8 XML reply to
	/// CQXmlParser.GetVersionFromCQPackageList. Returns null for a non-2xx/3xx status, for a
	/// success with no entity, or after a logged Java exception.
	/// </summary>
	[LineNumberTable(new byte[]
	{
		157, 152, 66, 119, 215, 127, 7, 136,
		120, 101, 137, 159, 1, 143, 118, 159,
		3, 106, 133, 111, 104, 140, 163, 127,
		3, byte.MaxValue, 10, 72, 227, 61, 131, 168
	})]
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static string GetCustomPackageInstalledVersion(string cmsSession)
	{
		// The session lookup sits outside the try, so a failure here goes straight to the caller
		// and is not logged.
		CloseableHttpClient client = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
		HttpHost targetHost = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
		try
		{
			string encodedUri = URIUtil.encodeQuery(new java.lang.StringBuilder().append(targetHost.toURI()).append("/crx/packmgr/service.jsp?cmd=ls").toString());
			HttpGet httpGet = new HttpGet(encodedUri);
			org.apache.http.client.config.RequestConfig requestConfig = ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
			if (requestConfig != null)
			{
				httpGet.setConfig(requestConfig);
			}
			org.apache.http.HttpResponse httpResponse = client.execute(targetHost, httpGet, ((HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
			int statusCode = httpResponse.getStatusLine().getStatusCode();
			if (statusCode >= 200 && statusCode < 400)
			{
				CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("HTTP GetCustomPackageInstalledVersion response is GOOD = ").append(statusCode).toString(), encodedUri);
				HttpEntity entity = httpResponse.getEntity();
				if (entity != null)
				{
					// toString reads the whole stream; the consume that follows only makes sure
					// the entity is fully released.
					string xmlResp = EntityUtils.toString(entity, "UTF-8");
					EntityUtils.consume(entity);
					return CQXmlParser.GetVersionFromCQPackageList(xmlResp);
				}
			}
			else
			{
				CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder().append("HTTP GetCustomPackageInstalledVersion response is BAD = ").append(statusCode).toString(), encodedUri);
				EntityUtils.consume(httpResponse.getEntity());
			}
		}
		catch (Exception ex2)
		{
			java.lang.Exception ex = ByteCodeHelper.MapException<java.lang.Exception>(ex2, ByteCodeHelper.MapFlags.None);
			if (ex == null)
			{
				throw;
			}
			java.lang.Exception ex3 = ex;
			CQConnectorUtil.WriteStackToLog(ex3);
		}
		return null;
	}

	/// <summary>
	/// An empty subclass that fixes the generic type List&lt;String&gt; so Gson can deserialize a
	/// JSON array into strings; the attribute ties it to GetSearchResults.
	/// </summary>
	[Signature("Lcom/google/gson/reflect/TypeToken<Ljava/util/List<Ljava/lang/String;>;>;")]
	[EnclosingMethod(null, "GetSearchResults", "(Ljava.lang.String;Ljava.lang.String;Ljava.lang.String;)Ljava.util.List;")]
	internal sealed class StringListTypeToken : global::com.google.gson.reflect.TypeToken
	{
		[LineNumberTable(1785)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal StringListTypeToken()
		{
		}
	}

	/// <summary>
	/// The same technique as StringListTypeToken, but for List&lt;Long&gt;; the attribute ties it
	/// to IsUnderReview.
	/// </summary>
	[Signature("Lcom/google/gson/reflect/TypeToken<Ljava/util/List<Ljava/lang/Long;>;>;")]
	[EnclosingMethod(null, "IsUnderReview", "(Ljava.lang.String;Ljava.lang.String;)I")]
	internal sealed class LongListTypeToken : global::com.google.gson.reflect.TypeToken
	{
		[LineNumberTable(1838)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal LongListTypeToken()
		{
		}
	}

	/// <summary>
	/// A connection record that is set once in the constructor and never changed. The client and
	/// RequestConfig are shared by every request made for the session, and a request context is
	/// rebuilt from the credentials on each call.
	/// </summary>
	public class HttpRequestInfo : java.lang.Object
	{
		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private CloseableHttpClient client;

		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private HttpHost targetHost;

		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private UsernamePasswordCredentials credentials;

		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private string workspace;

		/// <summary>
		/// May be null; callers then leave the client's default configuration in place.
		/// </summary>
		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private org.apache.http.client.config.RequestConfig requestConfig;

		[LineNumberTable(new byte[]
		{
			159, 117, 66, 105, 104, 104,
			104, 105, 105
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public HttpRequestInfo(CloseableHttpClient client, HttpHost targetHost, UsernamePasswordCredentials credentials, string workspace, org.apache.http.client.config.RequestConfig requestConfig)
		{
			this.client = client;
			this.targetHost = targetHost;
			this.credentials = credentials;
			this.workspace = workspace;
			this.requestConfig = requestConfig;
		}

		[LineNumberTable(141)]
		public virtual UsernamePasswordCredentials getUserCredentials()
		{
			return credentials;
		}

		[LineNumberTable(109)]
		public virtual CloseableHttpClient getClient()
		{
			return client;
		}

		[LineNumberTable(132)]
		public virtual HttpHost getTargetHost()
		{
			return targetHost;
		}

		[LineNumberTable(146)]
		public virtual org.apache.http.client.config.RequestConfig getRequestConfig()
		{
			return requestConfig;
		}

		/// <summary>
		/// Builds a new context on each call. The credentials are scoped to the target host name
		/// and port. Because a BasicScheme is stored in the auth cache for that host, the first
		/// request sends the Authorization header straight away and does not wait for a 401
		/// challenge. Callers call this once per execute, so no state carries over between
		/// requests.
		/// </summary>
		[LineNumberTable(new byte[]
		{
			159, 114, 98, 103, byte.MaxValue, 14, 69, 135,
			103, 174, 103, 104, 104
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual HttpClientContext getContext()
		{
			CredentialsProvider credentialsProvider = new BasicCredentialsProvider();
			AuthScope authScope = new AuthScope(targetHost.getHostName(), targetHost.getPort());
			credentialsProvider.setCredentials(authScope, credentials);
			AuthCache authCache = new BasicAuthCache();
			BasicScheme authScheme = new BasicScheme();
			authCache.put(targetHost, authScheme);
			HttpClientContext httpClientContext = HttpClientContext.create();
			httpClientContext.setCredentialsProvider(credentialsProvider);
			httpClientContext.setAuthCache(authCache);
			return httpClientContext;
		}

		[LineNumberTable(136)]
		public virtual string getWorkspace()
		{
			// Stored and returned as is; nothing in this class reads it.
			return workspace;
		}
	}

	/// <summary>
	/// A request with the custom verb LABEL that can carry a body. Every instance gets the same
	/// fixed headers: XML content, Depth 0 and an infinite Timeout.
	/// </summary>
	[InnerClass(null, Modifiers.Private | Modifiers.Static)]
	internal class LabelMethod : HttpEntityEnclosingRequestBase
	{
		[LineNumberTable(new byte[]
		{
			158, 145, 66, 105, 168, 113,
			113, 113, 113, 145, 113, 113
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public LabelMethod(java.net.URI uri)
		{
			this.setURI(uri);
			// addHeader appends rather than replaces, so calling it again for one of these names
			// sends the header twice.
			this.addHeader("Accept-Encoding", "gzip,deflate,sdch");
			this.addHeader("Accept-Language", "en");
			this.addHeader("Content-Type", "application/xml");
			this.addHeader("Accept", "*/*");
			this.addHeader("Connection", "keep-alive");
			this.addHeader("Depth", "0");
			this.addHeader("Timeout", "Infinite");
		}

		[LineNumberTable(1027)]
		public override string getMethod()
		{
			return "LABEL";
		}
	}

	/// <summary>
	/// A LOCK request that can carry a body, with the same fixed header set as LabelMethod; the
	/// caller supplies the XML lock body.
	/// </summary>
	[InnerClass(null, Modifiers.Private | Modifiers.Static)]
	internal class LockMethod : HttpEntityEnclosingRequestBase
	{
		[LineNumberTable(new byte[]
		{
			158, 115, 130, 105, 168, 113,
			113, 113, 113, 145, 113, 113
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public LockMethod(java.net.URI uri)
		{
			this.setURI(uri);
			this.addHeader("Accept-Encoding", "gzip,deflate,sdch");
			this.addHeader("Accept-Language", "en");
			this.addHeader("Content-Type", "application/xml");
			this.addHeader("Accept", "*/*");
			this.addHeader("Connection", "keep-alive");
			this.addHeader("Depth", "0");
			this.addHeader("Timeout", "Infinite");
		}

		[LineNumberTable(1149)]
		public override string getMethod()
		{
			return "LOCK";
		}
	}

	/// <summary>
	/// An UNLOCK request that sets only the URI. Any lock-token header has to be added by the
	/// caller before it is executed.
	/// </summary>
	[InnerClass(null, Modifiers.Protected | Modifiers.Static)]
	public class UnlockMethod : HttpEntityEnclosingRequestBase
	{
		[LineNumberTable(new byte[]
		{
			158, 108, 98, 105, 104
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public UnlockMethod(java.net.URI uri)
		{
			this.setURI(uri);
		}

		[LineNumberTable(1166)]
		public override string getMethod()
		{
			return "UNLOCK";
		}
	}

	/// <summary>
	/// Supplies a fresh InputStream on request. Implementations may throw IOException, which
	/// callers must handle.
	/// </summary>
	public interface InputStreamProvider
	{
		[Throws(new string[] { "java.io.IOException" })]
		java.io.InputStream getInputStream();
	}
}
