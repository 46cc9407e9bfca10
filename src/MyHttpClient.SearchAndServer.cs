/*
 * Each request method fetches the per-session HTTP state (client, target host, optional request
 * config, execution context) from the shared static m_SessionHttpClientMap, keyed by the
 * cmsSession string. It builds a URL on that host, runs the request, and counts any status from
 * 200 to 399 as success. Response bodies are read or consumed so the connection can be reused.
 * Java exceptions are logged and swallowed, and the method then returns its default value. A
 * session must therefore be registered in the map before any of these methods is called;
 * SetProxyInfo only writes static proxy fields.
 */
using IKVM.Runtime;
using com.google.gson;
using java.lang;
using java.util;
using org.apache.commons.httpclient.util;
using org.apache.http;
using org.apache.http.client.config;
using org.apache.http.client.methods;
using org.apache.http.client.utils;
using org.apache.http.impl.client;
using org.apache.http.message;
using org.apache.http.util;

public partial class MyHttpClient : global::java.lang.Object
{
  /// <summary>
  /// Sends a GET with operation SEARCH_EX and parses the JSON reply as a list of strings. A query
  /// containing FM_SEP becomes an attribute search: "titleFM_SEPIntro" gives attrname=title and
  /// attrvalue=Intro. Any other query is sent as text. Only the first two split parts are used.
  /// </summary>
  public static List GetSearchResults(string cmsSession, string path, string query)
  {
    // The lookups happen outside the try, so an unregistered session fails here and the catch
    // below does not handle it.
    CloseableHttpClient closeableHttpClient = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
    HttpHost targetHost = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get((object) cmsSession)).getTargetHost();
    string responseJson = "";
    // Declared as object because Gson's fromJson returns object. It starts as an empty list so
    // that every failure path still returns a non-null List.
    object results = new ArrayList();
    try
    {
      // Only the base URL goes through encodeQuery. The parameters are form-encoded separately by
      // URLEncodedUtils.format, so their values are not encoded twice.
      string uriStr = URIUtil.encodeQuery(targetHost.toURI() + "/bin/publishlistener");
      ArrayList arrayList = new ArrayList();
      ((List) arrayList).add((object) new BasicNameValuePair("path", path));
      if (query.Contains("FM_SEP"))
      {
        string[] strArray = java.lang.String.instancehelper_split(query, "FM_SEP");
        ((List) arrayList).add((object) new BasicNameValuePair("attrname", strArray[0]));
        ((List) arrayList).add((object) new BasicNameValuePair("attrvalue", strArray[1]));
      }
      else
        ((List) arrayList).add((object) new BasicNameValuePair("text", query));
      ((List) arrayList).add((object) new BasicNameValuePair("operation", "SEARCH_EX"));
      // For example, path "a b" and query "x" append "path=a+b&text=x&operation=SEARCH_EX", with
      // spaces form-encoded as "+".
      string requestUrl = uriStr + "?" + URLEncodedUtils.format(arrayList, "utf-8");
      HttpGet request = new HttpGet(requestUrl);
      RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get((object) cmsSession)).getRequestConfig();
      if (requestConfig != null)
        request.setConfig(requestConfig);
      HttpResponse httpResponse = (HttpResponse) closeableHttpClient.execute(targetHost, (HttpRequest) request, ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get((object) cmsSession)).getContext());
      int statusCode = httpResponse.getStatusLine().getStatusCode();
      // Redirect codes from 300 to 399 also count as success here.
      if (statusCode >= 200 && statusCode < 400)
      {
        CQConnectorUtil.WriteStringToLog("HTTP GetSearchResults response is GOOD = " + statusCode, requestUrl);
        HttpEntity entity = httpResponse.getEntity();
        if (entity != null)
        {
          Gson gson = new Gson();
          responseJson = EntityUtils.toString(entity, "UTF-8");
          java.lang.reflect.Type type = new MyHttpClient.StringListTypeToken().getType();
          // Gson returns null for an empty body or a JSON null, so the check below swaps that
          // result back to an empty list.
          results = gson.fromJson(responseJson, type);
          if (results == null)
            results = new ArrayList();
          // EntityUtils.toString has already read the stream, and consume releases the underlying
          // connection.
          EntityUtils.consume(entity);
        }
      }
      else
      {
        CQConnectorUtil.WriteStringToLog("HTTP GetSearchResults response is BAD = " + statusCode, requestUrl);
        // EntityUtils.consume does nothing when the entity is null, so error responses without a
        // body are handled.
        EntityUtils.consume(httpResponse.getEntity());
      }
    }
    catch (global::System.Exception ex)
    {
      // MapException turns the .NET exception into its Java form. A null result means it is not a
      // java.lang.Exception, so it is rethrown instead of logged.
      java.lang.Exception exception = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
      if (exception == null)
        throw;
      else
        CQConnectorUtil.WriteStackToLog(exception);
    }
    return results as List;
  }

  /// <summary>
  /// Asks the publish listener for the review status of one topic and returns the first number of
  /// the reply as an int. The result is 0 on an error status, an empty body, or a caught exception.
  /// </summary>
  public static int IsUnderReview(string cmsSession, string nodePath)
  {
    CloseableHttpClient closeableHttpClient = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
    HttpHost targetHost = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get((object) cmsSession)).getTargetHost();
    int reviewStatus = 0;
    object statusList = new ArrayList();
    try
    {
      string uriStr = URIUtil.encodeQuery(targetHost.toURI() + "/bin/publishlistener");
      ArrayList arrayList = new ArrayList();
      ((List) arrayList).add((object) new BasicNameValuePair("topics", "[\"" + nodePath + "\"]"));
      ((List) arrayList).add((object) new BasicNameValuePair("operation", "REVIEWSTATUS"));
      string requestUrl = uriStr + "?" + URLEncodedUtils.format(arrayList, "utf-8");
      HttpGet request = new HttpGet(requestUrl);
      RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get((object) cmsSession)).getRequestConfig();
      if (requestConfig != null)
        request.setConfig(requestConfig);
      HttpResponse httpResponse = (HttpResponse) closeableHttpClient.execute(targetHost, (HttpRequest) request, ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get((object) cmsSession)).getContext());
      int statusCode = httpResponse.getStatusLine().getStatusCode();
      if (statusCode >= 200 && statusCode < 400)
      {
        CQConnectorUtil.WriteStringToLog("HTTP IsUnderReview response is GOOD = " + statusCode, requestUrl);
        HttpEntity entity = httpResponse.getEntity();
        if (entity != null)
        {
          Gson gson = new Gson();
          string json = EntityUtils.toString(entity, "UTF-8");
          java.lang.reflect.Type type = new MyHttpClient.LongListTypeToken().getType();
          statusList = gson.fromJson(json, type);
          // An empty reply list makes get(0) throw inside the try. reviewStatus then keeps 0, and
          // the catch logs the exception. intValue keeps only the low 32 bits of the Long.
          reviewStatus = ((Long) ((List) statusList).get(0)).intValue();
          EntityUtils.consume(entity);
        }
      }
      else
      {
        CQConnectorUtil.WriteStringToLog("HTTP IsUnderReview response is BAD = " + statusCode, requestUrl);
        EntityUtils.consume(httpResponse.getEntity());
      }
    }
    catch (global::System.Exception ex)
    {
      java.lang.Exception exception = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
      if (exception == null)
        throw;
      else
        CQConnectorUtil.WriteStackToLog(exception);
    }
    return reviewStatus;
  }

  /// <summary>
  /// Sends a comment status change as a POST. The server's reply is not parsed, so success is
  /// judged only by the status code.
  /// </summary>
  public static bool CommentStatusChange(string cmsSession, string nodePath, string commentId, string status)
  {
    CloseableHttpClient closeableHttpClient = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
    HttpHost targetHost = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get((object) cmsSession)).getTargetHost();
    java.lang.Boolean changed = java.lang.Boolean.valueOf(false);
    try
    {
      string uriStr = URIUtil.encodeQuery(targetHost.toURI() + "/bin/publishlistener");
      ArrayList arrayList = new ArrayList();
      ((List) arrayList).add((object) new BasicNameValuePair("source", nodePath));
      ((List) arrayList).add((object) new BasicNameValuePair("commentId", commentId));
      ((List) arrayList).add((object) new BasicNameValuePair("status", status));
      ((List) arrayList).add((object) new BasicNameValuePair(":operation", "COMMENTSTATUSCHANGE"));
      string requestUrl = uriStr + "?" + URLEncodedUtils.format(arrayList, "utf-8");
      // The parameters travel in the query string; the POST carries no body.
      HttpPost request = new HttpPost(requestUrl);
      RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get((object) cmsSession)).getRequestConfig();
      if (requestConfig != null)
        request.setConfig(requestConfig);
      HttpResponse httpResponse = (HttpResponse) closeableHttpClient.execute(targetHost, (HttpRequest) request, ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get((object) cmsSession)).getContext());
      int statusCode = httpResponse.getStatusLine().getStatusCode();
      if (statusCode >= 200 && statusCode < 400)
      {
        CQConnectorUtil.WriteStringToLog("HTTP CommentStatusChange response is GOOD = " + statusCode, requestUrl);
        changed = java.lang.Boolean.valueOf(true);
        HttpEntity entity = httpResponse.getEntity();
        if (entity != null)
          EntityUtils.consume(entity);
      }
      else
      {
        CQConnectorUtil.WriteStringToLog("HTTP CommentStatusChange response is BAD = " + statusCode, requestUrl);
        EntityUtils.consume(httpResponse.getEntity());
      }
    }
    catch (global::System.Exception ex)
    {
      java.lang.Exception exception = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
      if (exception == null)
        throw;
      else
        CQConnectorUtil.WriteStackToLog(exception);
    }
    // True only when the server returned a status from 200 to 399. Every failure path leaves the
    // changed flag false.
    return changed.booleanValue();
  }

  public static string GetServerURL(string cmsSession)
  {
    HttpHost targetHost = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get((object) cmsSession)).getTargetHost();
    return targetHost.toURI();
  }

  /// <summary>
  /// Probes the publish listener endpoint with a bare GET. Any status from 200 to 399 is taken to
  /// mean the package is installed, and false covers both error statuses and exceptions.
  /// </summary>
  public static bool IsCustomPackageInstalled(string cmsSession)
  {
    CloseableHttpClient closeableHttpClient = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
    HttpHost targetHost = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get((object) cmsSession)).getTargetHost();
    bool installed = false;
    try
    {
      string uriStr = URIUtil.encodeQuery(targetHost.toURI() + "/bin/publishlistener");
      // No parameters are added, so encodeQuery's output is the full request URL and is also what
      // gets logged.
      HttpGet request = new HttpGet(uriStr);
      RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get((object) cmsSession)).getRequestConfig();
      if (requestConfig != null)
        request.setConfig(requestConfig);
      HttpResponse httpResponse = (HttpResponse) closeableHttpClient.execute(targetHost, (HttpRequest) request, ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get((object) cmsSession)).getContext());
      int statusCode = httpResponse.getStatusLine().getStatusCode();
      if (statusCode >= 200 && statusCode < 400)
      {
        CQConnectorUtil.WriteStringToLog("HTTP IsCustomPackageInstalled response is GOOD = " + statusCode, uriStr);
        installed = true;
        HttpEntity entity = httpResponse.getEntity();
        if (entity != null)
          EntityUtils.consume(entity);
      }
      else
      {
        CQConnectorUtil.WriteStringToLog("HTTP IsCustomPackageInstalled response is BAD = " + statusCode, uriStr);
        EntityUtils.consume(httpResponse.getEntity());
      }
    }
    catch (global::System.Exception ex)
    {
      java.lang.Exception exception = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
      if (exception == null)
        throw;
      else
        CQConnectorUtil.WriteStackToLog(exception);
    }
    return installed;
  }

  /// <summary>
  /// Requests the lock status of a path from the version-control endpoint only to see whether that
  /// endpoint answers. The body is discarded, so the actual lock state never affects the result.
  /// </summary>
  public static bool IsVersionAPIPackageInstalled(string cmsSession, string path)
  {
    CloseableHttpClient closeableHttpClient = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
    HttpHost targetHost = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get((object) cmsSession)).getTargetHost();
    bool installed = false;
    try
    {
      string uriStr = URIUtil.encodeQuery(targetHost.toURI() + "/bin/fmdita/versioncontrol");
      ArrayList arrayList = new ArrayList();
      ((List) arrayList).add((object) new BasicNameValuePair("operation", "lockstatus"));
      ((List) arrayList).add((object) new BasicNameValuePair("filePath", path));
      string requestUrl = uriStr + "?" + URLEncodedUtils.format(arrayList, "utf-8");
      HttpGet request = new HttpGet(requestUrl);
      RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get((object) cmsSession)).getRequestConfig();
      if (requestConfig != null)
        request.setConfig(requestConfig);
      HttpResponse httpResponse = (HttpResponse) closeableHttpClient.execute(targetHost, (HttpRequest) request, ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get((object) cmsSession)).getContext());
      int statusCode = httpResponse.getStatusLine().getStatusCode();
      if (statusCode >= 200 && statusCode < 400)
      {
        CQConnectorUtil.WriteStringToLog("HTTP IsVersionAPIPackageInstalled response is GOOD = " + statusCode, requestUrl);
        installed = true;
        HttpEntity entity = httpResponse.getEntity();
        if (entity != null)
          EntityUtils.consume(entity);
      }
      else
      {
        CQConnectorUtil.WriteStringToLog("HTTP IsVersionAPIPackageInstalled response is BAD = " + statusCode, requestUrl);
        EntityUtils.consume(httpResponse.getEntity());
      }
    }
    catch (global::System.Exception ex)
    {
      java.lang.Exception exception = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
      if (exception == null)
        throw;
      else
        CQConnectorUtil.WriteStackToLog(exception);
    }
    return installed;
  }

  /// <summary>
  /// Stores proxy settings in static fields shared by every session.
  /// </summary>
  public static void SetProxyInfo(string proxyType, string server, string port)
  {
    CQConnectorUtil.WriteStringToLog("SetProxyInfo");
    MyHttpClient.m_proxyType = proxyType;
    CQConnectorUtil.WriteStringToLog("proxyType" + proxyType);
    MyHttpClient.m_proxyServer = server;
    CQConnectorUtil.WriteStringToLog("server" + server);
    // Integer.parseInt throws NumberFormatException for a non-numeric port. Because there is no
    // catch, the exception reaches the caller after m_proxyType and m_proxyServer have already
    // been changed.
    MyHttpClient.m_proxyPort = Integer.parseInt(port);
    CQConnectorUtil.WriteStringToLog("m_proxyPort" + MyHttpClient.m_proxyPort);
  }

  /// <summary>
  /// Issues an HTTP DELETE for a node path relative to the session host and returns true only for a
  /// status from 200 to 399.
  /// </summary>
  public static bool Delete(string cmsSession, string nodeuri)
  {
    try
    {
      // Unlike the other request methods here, the session lookups sit inside the try, so
      // exceptions they raise go through the same catch as the request itself.
      CloseableHttpClient closeableHttpClient = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
      HttpHost targetHost = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get((object) cmsSession)).getTargetHost();
      string uriStr = URIUtil.encodeQuery(targetHost.toURI() + nodeuri);
      // encodeQuery leaves "+" unchanged, and a server would read it as a space. Replacing it
      // keeps literal plus signs, so "/a+b.xml" becomes "/a%2bb.xml".
      string requestUrl = uriStr.Replace("+", "%2b");
      HttpDelete request = new HttpDelete(requestUrl);
      RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get((object) cmsSession)).getRequestConfig();
      if (requestConfig != null)
        request.setConfig(requestConfig);
      HttpResponse httpResponse = (HttpResponse) closeableHttpClient.execute(targetHost, (HttpRequest) request, ((MyHttpClient.HttpRequestInfo) MyHttpClient.m_SessionHttpClientMap.get((object) cmsSession)).getContext());
      int statusCode = httpResponse.getStatusLine().getStatusCode();
      CQConnectorUtil.WriteStringToLog("HTTP DELETE Response status is: " + statusCode, nodeuri);
      // The non-short-circuit & evaluates both comparisons, but the result is the same as && for
      // these two booleans.
      if (statusCode >= 200 & statusCode < 400)
      {
        EntityUtils.consume(httpResponse.getEntity());
        CQConnectorUtil.WriteStringToLog("HTTP DELETE Response is Ok", nodeuri);
        return true;
      }
      // A non-success status falls through to the BAD log line and the false return below.
      EntityUtils.consume(httpResponse.getEntity());
    }
    catch (global::System.Exception ex)
    {
      java.lang.Exception exception = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
      if (exception == null)
        throw;
      else
        CQConnectorUtil.WriteStackToLog(exception, nodeuri);
    }
    CQConnectorUtil.WriteStringToLog("HTTP DELETE: Response is BAD", nodeuri);
    return false;
  }
}
