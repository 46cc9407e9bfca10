/*
 * Sends file uploads, node locks and unlocks, and version-label posts to a remote server, each on
 * behalf of a session key. Every method looks up that key's HttpRequestInfo in
 * m_SessionHttpClientMap and takes its client, target host, optional RequestConfig and context
 * from it. The request URI is built from the target host and then encoded, and the request is
 * executed. Any status from 200 to 399 counts as success. Failures are logged through
 * CQConnectorUtil and come back as false or null rather than as exceptions. LockNodeWebdav
 * produces the token that UnlockNodeWebdav later sends back, and LockNodeHttp pairs with
 * UnlockNodeHttp through the same servlet path.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using java.io;
using java.net;
using java.util;
using org.apache.http;
using org.apache.http.auth;
using org.apache.http.client.config;
using org.apache.http.client.entity;
using org.apache.http.client.methods;
using org.apache.http.config;
using org.apache.http.entity;
using org.apache.http.impl.client;
using org.apache.http.impl.conn;
using org.apache.http.protocol;
using org.apache.http.util;
using System.IO;
using java.lang;

public partial class MyHttpClient
{
    /// <summary>
    /// Uploads the local file fileName as the body of a PUT to targetHost + uri and returns true
    /// for a 2xx or 3xx reply. It returns false when the file is absent, when the status is outside
    /// that range, or when any exception is caught. When a NoSuchElementException is thrown and
    /// retry is true, it calls itself once with retry false, so a call makes at most two attempts.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool PutNodeContent(string cmsSession, string uri, string fileName, bool retry)
    {
        try
        {
            // The session entry is fetched again for the client, the host, the config and the
            // context. All four come from the same HttpRequestInfo, so the session key must
            // already be in the map before any method here runs.
            org.apache.http.impl.client.CloseableHttpClient client = ((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getClient();
            org.apache.http.HttpHost targetHost = ((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getTargetHost();
            string encodedUriString = org.apache.commons.httpclient.util.URIUtil.encodeQuery(targetHost.toURI() + uri);
            // After encoding, every remaining '+' is rewritten as "%2b". For example, "/a+b.xml"
            // becomes "/a%2bb.xml", so the server gets a literal plus instead of one it could read
            // as a space.
            org.apache.http.client.methods.HttpPut put = new org.apache.http.client.methods.HttpPut(encodedUriString.Replace("+", "%2b"));
            java.io.File file = new java.io.File(fileName);
            // The existence check happens before any entity or request is sent. A missing file is
            // logged and returns false without touching the network.
            if (!file.exists())
            {
                CQConnectorUtil.WriteStringToLog("!!! Put Content: File not exist !!!", file.getPath());
                return false;
            }

            // FileEntity uses the file itself as the request body, so the content is not copied
            // into a string first.
            org.apache.http.entity.FileEntity reqEntity = new org.apache.http.entity.FileEntity(file);
            put.setEntity(reqEntity);
            org.apache.http.client.config.RequestConfig requestConfig = ((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getRequestConfig();
            // The session's RequestConfig is applied only when one is set. Without it, the request
            // uses the client's defaults.
            if (requestConfig != null)
                put.setConfig(requestConfig);
            // Passing the session's stored context means every request in one session runs against
            // the same context object.
            org.apache.http.HttpResponse response = client.execute(targetHost, put, (((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getContext()));
            int statusCode = response.getStatusLine().getStatusCode();
            CQConnectorUtil.WriteStringToLog("Put Content response = " + statusCode, uri);
            // The success range also accepts redirects. For example, 201 or 302 returns true,
            // while 404 or 500 falls through to the failure log.
            if (statusCode >= 200 && statusCode < 400)
            {

                org.apache.http.HttpEntity resEntity = response.getEntity();
                if (resEntity != null)
                {
                    // The body is read in full and printed, then consumed, so nothing is left
                    // unread on the connection.
                    System.Console.WriteLine(ConvertStreamToString(resEntity.getContent()));
                    org.apache.http.util.EntityUtils.consume(resEntity);
                }
                else
                {
                    // When the reply has no entity, the response object itself is printed instead.
                    System.Console.WriteLine(response);
                    put.expectContinue();
                }
                CQConnectorUtil.WriteStringToLog("Put Content Success", uri);
                return true;
            }
            else
            {
                // On a bad status, the body is consumed so the connection can be reused. Control
                // then leaves the try block and reaches the shared failure log below.
                org.apache.http.HttpEntity entity = response.getEntity();
                org.apache.http.util.EntityUtils.consume(entity);

            }
        }
        catch (java.util.NoSuchElementException ex) //Cms session invalid
        {
            // A second NoSuchElementException, on the call made with retry false, is swallowed
            // here and ends at the failure log with false.
            if (retry)
            {
                CQConnectorUtil.WriteStringToLog("Retry Put Content: ", uri);
                return PutNodeContent(cmsSession, uri, fileName, false);
            }
        }
        catch (System.Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(ex, uri);
        }
        // Every failing path reaches this line: a bad status, an exception, or a session error
        // with no retry left. The only exception is the missing-file case, which has already
        // returned.
        CQConnectorUtil.WriteStringToLog("!!! Put Content Failed: Response is BAD !!!", uri);
        return false;
    }

    /// <summary>
    /// Reads the whole stream line by line and ends each line with "\n". Line breaks are therefore
    /// normalised, and a final newline is always added. For example, "a\r\nb" becomes "a\nb\n". On
    /// any exception it prints the message and returns null.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string ConvertStreamToString(InputStream @is)
    {
        try
        {
            BufferedReader br = new BufferedReader(new InputStreamReader(@is));
            StringBuilder sb = new StringBuilder();
            string line = null;
            // readLine returns null at end of stream, which ends the loop. An empty stream
            // therefore yields "".
            while ((line = br.readLine()) != null)
            {
                sb.append(line + "\n");
            }
            // The stream is closed only after a full read succeeds. On the exception path it is
            // left for the caller's consume call.
            @is.close();

            return sb.toString();
        }
        catch (System.Exception ex)
        {
            System.Console.WriteLine(java.lang.Throwable.instancehelper_getMessage(ex));
        }
        return null;
    }

    /// <summary>
    /// Builds the repository root path for the session's workspace. A workspace "ws" gives
    /// "/crx/server/ws/jcr:root", and callers append a node path such as "/content/x" to that.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string getServerRootPath(string cmsSession)
    {
        return "/crx/server/" + ((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getWorkspace() + "/jcr:root";
    }

    /// <summary>
    /// Sends a WebDAV LOCK for an exclusive write lock on the node and returns the lock token with
    /// its angle brackets removed. It returns null on a bad status or any exception. A null owner
    /// throws on Replace, so it is caught here and also gives null.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string LockNodeWebdav(string cmsSession, string nodeName, string owner)
    {
        CQConnectorUtil.WriteStringToLog("HTTP LOCK TOKEN: ", nodeName);
        try
        {
            org.apache.http.impl.client.CloseableHttpClient client = ((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getClient();
            org.apache.http.HttpHost targetHost = ((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getTargetHost();
            // The node path is joined to the repository root without adding a separator. nodeName
            // must therefore begin with '/'.
            string encodedUriString = org.apache.commons.httpclient.util.URIUtil.encodeQuery(targetHost.toURI() + getServerRootPath(cmsSession) + nodeName); //中文要转码
            LockMethod method = new LockMethod(URI.create(encodedUriString));
            // owner is escaped for the XML text, so a value that contains '<' or '&' keeps the
            // lockinfo body valid.
            string bodyString = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><D:lockinfo xmlns:D='DAV:'><D:lockscope><D:exclusive/></D:lockscope><D:locktype><D:write/></D:locktype><D:owner>" + owner.Replace("&", "&amp;").Replace("<", "&lt;") + "</D:owner>" + "</D:lockinfo>";
            org.apache.http.entity.StringEntity reqBody = new org.apache.http.entity.StringEntity(bodyString, "UTF-8");
            reqBody.setContentType("application/xml");
            method.setEntity(reqBody);
            org.apache.http.client.config.RequestConfig requestConfig = ((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getRequestConfig();
            if (requestConfig != null)
                method.setConfig(requestConfig);
            org.apache.http.HttpResponse response = client.execute(targetHost, method, (((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getContext()));
            int statusCode = response.getStatusLine().getStatusCode();
            // The entity is consumed before the header is read. Headers are not part of the
            // entity, so they stay readable after the body has been released.
            org.apache.http.util.EntityUtils.consume(response.getEntity());
            if (statusCode >= 200 && statusCode < 400)
            {
                CQConnectorUtil.WriteStringToLog("HTTP LOCK TOKEN response is GOOD, code = " + statusCode, nodeName);
                // Replace strips every '<' and '>' in the header value. For example, "<abc>"
                // becomes "abc". UnlockNodeWebdav adds the brackets back.
                org.apache.http.message.BufferedHeader header = ((org.apache.http.message.BufferedHeader)response.getFirstHeader(LOCK_TOKEN_HEADER));
                return header.getValue().Replace("<", "").Replace(">", "");
            }
            else
            {
                CQConnectorUtil.WriteStringToLog("HTTP LOCK TOKEN response is BAD, code = " + statusCode, nodeName);
            }
        }
        catch (System.Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(ex, nodeName);
        }
        return null;
    }

    /// <summary>
    /// Locks a node through a form POST to the versioncontrol servlet instead of WebDAV. On success
    /// it returns "" and on failure it returns null, so callers must test for null, not for an
    /// empty string. No token is produced, and UnlockNodeHttp needs only the path.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string LockNodeHttp(string cmsSession, string nodeName)
    {
        CQConnectorUtil.WriteStringToLog("HTTP LOCK NODE", nodeName);
        try
        {
            org.apache.http.impl.client.CloseableHttpClient client = ((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getClient();
            org.apache.http.HttpHost targetHost = ((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getTargetHost();
            string encodedUriString = org.apache.commons.httpclient.util.URIUtil.encodeQuery(targetHost.toURI() + "/bin/fmdita/versioncontrol");
            org.apache.http.client.methods.HttpPost httpPost = new org.apache.http.client.methods.HttpPost(encodedUriString);

            // The form carries three fields: a declared charset, the node path, and the operation
            // name. The operation name "lockfile" is what separates this request from the unlock
            // request.
            ArrayList formparams = new ArrayList();
            formparams.add(new org.apache.http.message.BasicNameValuePair("_charset_", "utf-8"));
            formparams.add(new org.apache.http.message.BasicNameValuePair("filePath", nodeName));
            formparams.add(new org.apache.http.message.BasicNameValuePair("operation", "lockfile"));
            // The form is URL-encoded as UTF-8, which matches the "_charset_" value sent in the
            // form.
            org.apache.http.client.entity.UrlEncodedFormEntity reqEntity = new org.apache.http.client.entity.UrlEncodedFormEntity(formparams, "UTF-8");
            httpPost.setEntity(reqEntity);
            org.apache.http.client.config.RequestConfig requestConfig = ((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getRequestConfig();
            if (requestConfig != null)
                httpPost.setConfig(requestConfig);
            org.apache.http.HttpResponse response = client.execute(targetHost, httpPost, (((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getContext()));
            int statusCode = response.getStatusLine().getStatusCode();
            org.apache.http.util.EntityUtils.consume(response.getEntity());
            if (statusCode >= 200 && statusCode < 400)
            {
                CQConnectorUtil.WriteStringToLog("HTTP LOCK NODE response is GOOD, code = " + statusCode, nodeName);
                return "";
            }
            else
            {
                CQConnectorUtil.WriteStringToLog("HTTP LOCK NODE response is BAD, code = " + statusCode, nodeName);
            }
        }
        catch (System.Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(ex, nodeName);
        }
        return null;
    }

    /// <summary>
    /// Releases a WebDAV lock on the node by sending the token as a header. remoteURI must be the
    /// same path that was locked, because the URI is built with the same root prefix. It returns
    /// true for a 2xx or 3xx status and false otherwise, including on any exception.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool UnlockNodeWebdav(string cmsSession, string remoteURI, string lockToken)
    {
        try
        {
            org.apache.http.impl.client.CloseableHttpClient client = ((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getClient();
            org.apache.http.HttpHost targetHost = ((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getTargetHost();
            string encodedUriString = org.apache.commons.httpclient.util.URIUtil.encodeQuery(targetHost.toURI() + getServerRootPath(cmsSession) + remoteURI);  //如果中文，需要转码，否则request error(400)
            // The log records the encoded URI, so non-ASCII paths appear in their percent-encoded
            // form.
            CQConnectorUtil.WriteStringToLog("HTTP UNLOCK TOKEN ", encodedUriString);
            UnlockMethod method = new UnlockMethod(URI.create(encodedUriString));
            // Sends back the token that LockNodeWebdav returned, in the angle brackets that
            // LockNodeWebdav removed.
            method.addHeader(LOCK_TOKEN_HEADER, "<" + lockToken + ">");
            org.apache.http.client.config.RequestConfig requestConfig = ((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getRequestConfig();
            if (requestConfig != null)
                method.setConfig(requestConfig);
            org.apache.http.HttpResponse response = client.execute(targetHost, method, (((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getContext()));
            int statusCode = response.getStatusLine().getStatusCode();
            org.apache.http.util.EntityUtils.consume(response.getEntity());
            if (statusCode >= 200 && statusCode < 400)
            {
                CQConnectorUtil.WriteStringToLog("HTTP UNLOCK TOKEN response is good, code = " + statusCode, encodedUriString);
                return true;
            }
            else
            {
                CQConnectorUtil.WriteStringToLog("HTTP UNLOCK TOKEN response is bad, code = " + statusCode, encodedUriString);
            }
        }
        catch (System.Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(ex, remoteURI);
        }
        return false;
    }

    /// <summary>
    /// Counterpart of LockNodeHttp: it posts operation "unlockfile" for remoteURI to the same
    /// servlet. It returns true for a 2xx or 3xx status and false on a bad status or any exception.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool UnlockNodeHttp(string cmsSession, string remoteURI)
    {
        try
        {
            org.apache.http.impl.client.CloseableHttpClient client = ((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getClient();
            org.apache.http.HttpHost targetHost = ((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getTargetHost();
            // Only the servlet path goes into the URI. The node path travels in the form body as
            // filePath.
            string encodedUriString = org.apache.commons.httpclient.util.URIUtil.encodeQuery(targetHost.toURI() + "/bin/fmdita/versioncontrol");
            org.apache.http.client.methods.HttpPost httpPost = new org.apache.http.client.methods.HttpPost(encodedUriString);

            CQConnectorUtil.WriteStringToLog("HTTP UNLOCK NODE", encodedUriString);
            ArrayList formparams = new ArrayList();
            formparams.add(new org.apache.http.message.BasicNameValuePair("_charset_", "utf-8"));
            formparams.add(new org.apache.http.message.BasicNameValuePair("filePath", remoteURI));
            formparams.add(new org.apache.http.message.BasicNameValuePair("operation", "unlockfile"));
            org.apache.http.client.entity.UrlEncodedFormEntity reqEntity = new org.apache.http.client.entity.UrlEncodedFormEntity(formparams, "UTF-8");
            httpPost.setEntity(reqEntity);
            org.apache.http.client.config.RequestConfig requestConfig = ((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getRequestConfig();
            if (requestConfig != null)
                httpPost.setConfig(requestConfig);
            org.apache.http.HttpResponse response = client.execute(targetHost, httpPost, (((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getContext()));
            int statusCode = response.getStatusLine().getStatusCode();
            org.apache.http.util.EntityUtils.consume(response.getEntity());
            if (statusCode >= 200 && statusCode < 400)
            {
                CQConnectorUtil.WriteStringToLog("HTTP UNLOCK NODE response is GOOD = " + statusCode, encodedUriString);
                return true;
            }
            else
            {
                CQConnectorUtil.WriteStringToLog("HTTP UNLOCK NODE response is BAD = " + statusCode, encodedUriString);
                org.apache.http.util.EntityUtils.consume(response.getEntity());
            }
        }
        catch (System.Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(ex, remoteURI);
        }
        return false;
    }

    /// <summary>
    /// Posts versionLabels unchanged as a UTF-8 string body to targetHost + uri and returns true
    /// for a 2xx or 3xx status. Unlike the other builders, it passes "utf-8" to encodeQuery
    /// explicitly. It also rewrites '+' as "%2b", as PutNodeContent does.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool SetNodeVersionLabels(string cmsSession, string uri, string versionLabels)
    {
        try
        {
            org.apache.http.impl.client.CloseableHttpClient client = ((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getClient();
            org.apache.http.HttpHost targetHost = ((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getTargetHost();
            string encodedUriString = org.apache.commons.httpclient.util.URIUtil.encodeQuery(targetHost.toURI() + uri, "utf-8");
            org.apache.http.client.methods.HttpPost post = new org.apache.http.client.methods.HttpPost(encodedUriString.Replace("+", "%2b"));
            // StringEntity sends the labels exactly as given. Any format the server expects has to
            // be built by the caller.
            org.apache.http.entity.StringEntity reqEntity = new org.apache.http.entity.StringEntity(versionLabels, "UTF-8");
            post.setEntity(reqEntity);
            org.apache.http.client.config.RequestConfig requestConfig = ((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getRequestConfig();
            if (requestConfig != null)
                post.setConfig(requestConfig);
            org.apache.http.HttpResponse response = client.execute(targetHost, post, (((HttpRequestInfo)(m_SessionHttpClientMap.get(cmsSession))).getContext()));
            int statusCode = response.getStatusLine().getStatusCode();
            CQConnectorUtil.WriteStringToLog("Put Content response = " + statusCode, uri);
            if (statusCode >= 200 && statusCode < 400)
            {
                org.apache.http.HttpEntity resEntity = response.getEntity();
                // The null check only guards the consume call here, because the reply body is not
                // read or printed.
                if (resEntity != null)
                {
                    org.apache.http.util.EntityUtils.consume(resEntity);
                }
                CQConnectorUtil.WriteStringToLog("Put Content Success", uri);
                return true;
            }
            else
            {
                org.apache.http.HttpEntity entity = response.getEntity();
                org.apache.http.util.EntityUtils.consume(entity);

            }
        }
        catch (java.util.NoSuchElementException ex) //Cms session invalid
        {
            CQConnectorUtil.WriteStackToLog(ex, uri);
        }
        catch (System.Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(ex, uri);
        }
        // Reached after a bad status or any caught exception. This method shares its log texts
        // with PutNodeContent.
        CQConnectorUtil.WriteStringToLog("!!! Put Content Failed: Response is BAD !!!", uri);
        return false;
    }
}
