/*
 * Sends session-scoped HTTP requests to a content server: it posts preference values to a node
 * path, routes lock requests to one of two lock methods, and calls /bin/publishlistener to read
 * review comments, start a review, add a comment or add a reply. Each request method looks up the
 * session's HttpRequestInfo in m_SessionHttpClientMap by cmsSession and reuses its client, target
 * host, optional request config and context, so a session must be registered there before any
 * call. Each request is built from the target host's URI plus a path, gets the session config when
 * one exists, is executed, and has its response entity consumed so the connection can be reused. A
 * status from 200 to 399 counts as success, and exceptions raised inside the try blocks are
 * logged, not rethrown.
 */
using System;
using System.Collections;
using System.Net.Security;
using java.io;
using java.util;
using java.security;
using System.Security.Cryptography.X509Certificates;
using org.apache.commons.io;
using org.apache.commons.httpclient.util;
using org.apache.http;
using org.apache.http.client;
using org.apache.http.client.config;
using org.apache.http.client.entity;
using org.apache.http.client.methods;
using org.apache.http.client.utils;
using org.apache.http.conn;
using org.apache.http.conn.socket;
using org.apache.http.conn.ssl;
using org.apache.http.entity;
using org.apache.http.entity.mime;
using org.apache.http.entity.mime.content;
using org.apache.http.impl.client;
using org.apache.http.cookie;
using org.apache.http.message;
using org.apache.http.protocol;
using org.apache.http.ssl;
using org.apache.http.util;
using java.util.concurrent;

public partial class MyHttpClient : java.lang.Object
{
    /* Updates the fmPreference property of a node through an HTTP POST to the server.
     * One fmPreference value is sent for each non-empty lock token; when the list is empty,
     * a single empty fmPreference value is sent.
     * */
    public static void SetUserFMPreferneceInfo(string cmsSession, string nodePath, java.util.List lockTokenList)
    {
        // The try also covers the session lookup, so an unregistered session (a null
        // HttpRequestInfo) ends in a logged exception and the method returns without sending
        // anything.
        try
        {
            // The same map entry is fetched again for each getter; the client, host, config and
            // context all come from one HttpRequestInfo.
            CloseableHttpClient client = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
            HttpHost targetHost = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
            string urlStr;

            // HttpHost.toURI yields scheme, host and port with no trailing slash, so nodePath must
            // begin with "/"; encodeQuery escapes characters that are not allowed in a URI, such
            // as a space becoming %20.
            urlStr = URIUtil.encodeQuery((targetHost.toURI() + nodePath));

            HttpPost httppost = new HttpPost(urlStr);

            java.util.List urlParameters = new java.util.ArrayList();
            // Announces UTF-8 to the server, matching the encoding the form entity uses below.
            urlParameters.add(new BasicNameValuePair("_charset_", "utf-8"));
            // A null list throws here; the exception is caught and logged, and no request is sent.
            if (!lockTokenList.isEmpty())
            {
                java.util.Iterator it = lockTokenList.iterator();

                while(it.hasNext())
                {
                    // A null element throws at the Length check, which abandons the whole request
                    // rather than just skipping that element.
                    string lockToken = (string) it.next();

                    // Both checks skip the same empty strings. For tokens ["a", "", "b"] the body
                    // becomes _charset_=utf-8&fmPreference=a&fmPreference=b, and a list holding
                    // only empty strings sends just _charset_.
                    if (lockToken.Length == 0) continue;
                    if (lockToken.Equals("")) continue;

                    urlParameters.add(new BasicNameValuePair("fmPreference", lockToken));
                }

            }
            else
            {
                // A pair with a null value is formatted as the bare name, so the body is
                // _charset_=utf-8&fmPreference, which differs from the case where every token is
                // empty and fmPreference is left out altogether.
                urlParameters.add(new BasicNameValuePair("fmPreference", null));
            }

            // The pairs go in the request body as application/x-www-form-urlencoded, not in the
            // URL.
            UrlEncodedFormEntity formEntity = new UrlEncodedFormEntity(urlParameters, "UTF-8");
            httppost.setEntity(formEntity);

            RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();

            // Without a session config, the client's own defaults apply to this request.
            if (requestConfig != null)
            {
                httppost.setConfig(requestConfig);
            }

            // Passing the session's context keeps state such as cookies shared across all requests
            // made for the same session.
            HttpResponse response = client.execute(targetHost, httppost, ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());

            int status = response.getStatusLine().getStatusCode();

            // The body is discarded, and consuming it releases the connection back to the client
            // for reuse.
            org.apache.http.util.EntityUtils.consume(response.getEntity());
            CQConnectorUtil.WriteStringToLog("HTTP UPDATE PROPERTIES: Response status is: " + status);

            // Nothing is returned, so a 4xx or 5xx status shows up only as the logged status line
            // above.
            if (status >= 200 && status < 400)
            { 
                CQConnectorUtil.WriteStringToLog("HTTP UPDATE PROPERTIES: Response is OK");
            }
        }
        catch (System.Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e);
        }
    }

    // Overloaded function that lets caller specify the name of the user.
    public static void SetUserFMPreferneceInfo(string cmsSession, string nodePath, string userName, java.util.List lockTokenList)
    {
        // Same flow as the two-list-argument version; the only difference is the form field name.
        try
        {
            CloseableHttpClient client = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
            HttpHost targetHost = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
            string urlStr;

            urlStr = URIUtil.encodeQuery((targetHost.toURI() + nodePath));

            HttpPost httppost = new HttpPost(urlStr);

            java.util.List urlParameters = new java.util.ArrayList();
            urlParameters.add(new BasicNameValuePair("_charset_", "utf-8"));
            if (!lockTokenList.isEmpty())
            {
                java.util.Iterator it = lockTokenList.iterator();

                while(it.hasNext())
                {
                    string lockToken = (string) it.next();

                    if (lockToken.Length == 0) continue;
                    if (lockToken.Equals("")) continue;

                    // Each non-empty token is sent under the caller's userName as the field name;
                    // for userName "u1" and tokens ["x", "y"] the body is
                    // _charset_=utf-8&u1=x&u1=y.
                    urlParameters.add(new BasicNameValuePair(userName, lockToken));
                }

            }
            else
            {
                // As in the other overload, a null value makes the body end in the bare field name
                // with no "=".
                urlParameters.add(new BasicNameValuePair(userName, null));
            }

            UrlEncodedFormEntity formEntity = new UrlEncodedFormEntity(urlParameters, "UTF-8");
            httppost.setEntity(formEntity);

            RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();

            if (requestConfig != null)
            {
                httppost.setConfig(requestConfig);
            }

            HttpResponse response = client.execute(targetHost, httppost, ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());

            int status = response.getStatusLine().getStatusCode();

            org.apache.http.util.EntityUtils.consume(response.getEntity());
            CQConnectorUtil.WriteStringToLog("HTTP UPDATE PROPERTIES: Response status is: " + status);

            if (status >= 200 && status < 400)
            { 
                CQConnectorUtil.WriteStringToLog("HTTP UPDATE PROPERTIES: Response is OK");
            }
        }
        catch (System.Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e);
        }
    }

    /// <summary>
    /// With ignoreLockTokens false, the WebDAV lock is used and owner is passed on; with true, the
    /// HTTP lock is used and owner is not used. The chosen method's string result is returned
    /// unchanged.
    /// </summary>
    public static string LockNode(string cmsSession, string nodeName, string owner, bool ignoreLockTokens)
    {
        if (ignoreLockTokens == false)
        {
            return MyHttpClient.LockNodeWebdav(cmsSession, nodeName, owner);
        }
        return MyHttpClient.LockNodeHttp(cmsSession, nodeName);
    }

    public static bool UpdateMixinProperties(string session, string path)
    {
        // Calls the three-argument overload with true as its third argument.
        return MyHttpClient.UpdateMixinProperties(session, path, true);
    }

    /* Requests the review comments of a node from bin/publishlistener. */
    public static string GetReviewComments(string cmsSession, string nodePath)
    {
        // This lookup is outside the try, so an unregistered session throws to the caller instead
        // of being logged.
        CloseableHttpClient client = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
        HttpHost targetHost = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
        // The empty string is returned on a failing status, a missing entity or a caught
        // exception, so callers cannot tell "no comments" from a failed call.
        string responseString = "";

        try
        {
            string urlStr;

            urlStr = URIUtil.encodeQuery((targetHost.toURI() + "/bin/publishlistener"));

            // Create the work request parameters.
            java.util.List urlParameters = new java.util.ArrayList();
            urlParameters.add(new BasicNameValuePair("source", nodePath));
            urlParameters.add(new BasicNameValuePair("operation", "COMMENTS"));

            // Parameters go in the query string; for nodePath "/content/a b" the query is
            // source=%2Fcontent%2Fa+b&operation=COMMENTS, which is appended after the
            // already-encoded base URL.
            urlStr = (urlStr + "?" + URLEncodedUtils.format(urlParameters, "utf-8"));

            HttpGet getRequest = new HttpGet(urlStr); 

            RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();

            if (requestConfig != null)
            {
                getRequest.setConfig(requestConfig);
            }

            HttpResponse response = client.execute(targetHost, getRequest, ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());

            int status = response.getStatusLine().getStatusCode();

            // Redirect statuses (3xx) are treated as success here, in the same way as 2xx.
            if (status >= 200 && status < 400)
            {
                CQConnectorUtil.WriteStringToLog("HTTP GetReviewComments response is GOOD = " + status, urlStr); 

                HttpEntity entity = response.getEntity();

                if (entity != null)
                {
                    // The whole body is read as UTF-8 text; the consume call afterwards drains
                    // anything left so the connection can be released.
                    responseString = IOUtils.toString(entity.getContent(), "UTF-8");  

                    org.apache.http.util.EntityUtils.consume(entity);
                }
            }
            else
            {
                CQConnectorUtil.WriteStringToLog("HTTP GetReviewComments response is BAD = " + status, urlStr); 
                
                // The body of a failed response is discarded unread, so only the status reaches
                // the log.
                org.apache.http.util.EntityUtils.consume(response.getEntity());
            }
        }
        catch (System.Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e);
        }

        return responseString;
    }

    /* Starts a review of a node through bin/publishlistener. */
    public static bool StartReviewComments(string cmsSession, string nodePath)
    {
        // As in GetReviewComments, the session lookup is outside the try and a missing session
        // propagates to the caller.
        CloseableHttpClient client = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
        HttpHost targetHost = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
        bool returnValue = false;

        try
        {
            string urlStr;

            urlStr = URIUtil.encodeQuery((targetHost.toURI() + "/bin/publishlistener"));

            // Create the work request parameters.
            java.util.List urlParameters = new java.util.ArrayList();
            urlParameters.add(new BasicNameValuePair("source", nodePath));
            // This is the same endpoint and parameter layout as the comment fetch, and only the
            // operation value selects the action.
            urlParameters.add(new BasicNameValuePair("operation", "REVIEW"));

            urlStr = (urlStr + "?" + URLEncodedUtils.format(urlParameters, "utf-8"));

            HttpGet getRequest = new HttpGet(urlStr); 

            RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();

            if (requestConfig != null)
            {
                getRequest.setConfig(requestConfig);
            }

            HttpResponse response = client.execute(targetHost, getRequest, ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());

            int status = response.getStatusLine().getStatusCode();

            if (status >= 200 && status < 400)
            {
                CQConnectorUtil.WriteStringToLog("HTTP StartReviewComments response is GOOD = " + status, urlStr); 
                // The flag is set before the entity is consumed, so an exception while consuming
                // is logged but the method still returns true.
                returnValue = true;

                HttpEntity entity = response.getEntity();

                if (entity != null)
                {
                    org.apache.http.util.EntityUtils.consume(entity);
                }
            }
            else
            {
                CQConnectorUtil.WriteStringToLog("HTTP StartReviewComments response is BAD = " + status, urlStr); 

                org.apache.http.util.EntityUtils.consume(response.getEntity());
            }
        }
        catch (System.Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e);
        }

        return returnValue;
    }  

    /* Adds a review comment to a node through bin/publishlistener. */
    public static bool AddReviewComment(string cmsSession, string nodePath, string comment)
    {
        // The session lookup is outside the try, so a missing session throws to the caller.
        CloseableHttpClient client = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
        HttpHost targetHost = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
        bool returnValue = false;

        try
        {
            string urlStr;

            urlStr = URIUtil.encodeQuery((targetHost.toURI() + "/bin/publishlistener"));

            // Create the work request parameters.
            java.util.List urlParameters = new java.util.ArrayList();
            urlParameters.add(new BasicNameValuePair("source", nodePath));
            // The comment text travels URL-encoded in the query string, for example "ok?" becomes
            // ok%3F, so a long comment lengthens the request URL.
            urlParameters.add(new BasicNameValuePair("comment", comment));
            // This name carries a leading colon, unlike the "operation" parameter sent by the GET
            // calls; the endpoint receives exactly this name.
            urlParameters.add(new BasicNameValuePair(":operation", "ADDCOMMENT"));

            urlStr = (urlStr + "?" + URLEncodedUtils.format(urlParameters, "utf-8"));

            // The POST carries no entity; all data rides in the query string built above.
            HttpPost httppost = new HttpPost(urlStr);

            RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();

            if (requestConfig != null)
            {
                httppost.setConfig(requestConfig);
            }

            HttpResponse response = client.execute(targetHost, httppost, ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());

            int status = response.getStatusLine().getStatusCode();

            if (status >= 200 && status < 400)
            {
                CQConnectorUtil.WriteStringToLog("HTTP AddReviewComment response is GOOD = " + status, urlStr); 
                // As in StartReviewComments, true is already set when the entity is consumed, so a
                // failure there is logged while the result stays true.
                returnValue = true;


                HttpEntity entity = response.getEntity();

                if (entity != null)
                {
                    org.apache.http.util.EntityUtils.consume(entity);
                }
            }
            else
            {
                CQConnectorUtil.WriteStringToLog("HTTP AddReviewComment response is BAD = " + status, urlStr); 
                
                org.apache.http.util.EntityUtils.consume(response.getEntity());
            }
        }
        catch (System.Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e);
        }


        return returnValue;
    }

    /* Adds a reply to a review comment of a node through bin/publishlistener. */
    public static bool AddReviewReply(string cmsSession, string nodePath, string commentId, string reply)
    {
        // The session lookup is outside the try, as in the other publishlistener calls.
        CloseableHttpClient client = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getClient();
        HttpHost targetHost = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
        bool returnValue = false;

        try
        {
            string urlStr;

            urlStr = URIUtil.encodeQuery((targetHost.toURI() + "/bin/publishlistener"));

            // Create the web request parameters.
            java.util.List urlParameters = new java.util.ArrayList();
            urlParameters.add(new BasicNameValuePair("source", nodePath));
            // commentId is passed through as given and selects which existing comment the reply
            // attaches to.
            urlParameters.add(new BasicNameValuePair("commentId", commentId));
            urlParameters.add(new BasicNameValuePair("reply", reply));
            urlParameters.add(new BasicNameValuePair(":operation", "ADDREPLY"));

            // The query string carries all four parameters, each URL-encoded, so the reply text is
            // limited only by what the URL can hold.
            urlStr = (urlStr + "?" + URLEncodedUtils.format(urlParameters, "utf-8"));

            // As with AddReviewComment, this POST has no body.
            HttpPost httppost = new HttpPost(urlStr);

            RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();

            if (requestConfig != null)
            {
                httppost.setConfig(requestConfig);
            }

            HttpResponse response = client.execute(targetHost, httppost, ((MyHttpClient.HttpRequestInfo)MyHttpClient.m_SessionHttpClientMap.get(cmsSession)).getContext());

            int status = response.getStatusLine().getStatusCode();

            if (status >= 200 && status < 400)
            {
                CQConnectorUtil.WriteStringToLog("HTTP AddReviewReply response is GOOD = " + status, urlStr); 
                // The result becomes true before the entity is consumed, so a later exception does
                // not turn it back to false.
                returnValue = true;


                HttpEntity entity = response.getEntity();

                if (entity != null)
                {
                    org.apache.http.util.EntityUtils.consume(entity);
                }
            }
            else
            {
                CQConnectorUtil.WriteStringToLog("HTTP AddReviewReply response is BAD = " + status, urlStr); 

                // A failing status returns false with only the status and URL logged; the response
                // body is dropped.
                org.apache.http.util.EntityUtils.consume(response.getEntity());
            }
        }
        catch (System.Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e);
        }

        return returnValue;
    }
}
