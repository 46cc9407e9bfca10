/*
 * Sends requests to a content server on behalf of a CMS session, and writes streams to disk. Each
 * request method looks up that session's entry in m_SessionHttpClientMap and uses the entry's
 * client, target host, optional request config and context. It builds an encoded URI from the host
 * plus a path, attaches a multipart or URL-encoded form body, executes the request, and counts
 * status 200–399 as success. A NoSuchElementException triggers a single retry, with the repeated
 * call passing retry as false. Other mapped Java exceptions are logged and end in the failure
 * result. WriteToFile is a standalone helper that copies a stream into a local file.
 */
using System;
using java.io;
using java.util;
using org.apache.commons.io;
using org.apache.http;
using org.apache.http.client.config;
using org.apache.http.client.entity;
using org.apache.http.client.methods;
using org.apache.http.entity.mime;
using org.apache.http.entity.mime.content;
using org.apache.http.impl.client;
using org.apache.http.message;
using org.apache.http.protocol;
using org.apache.http.util;

public partial class MyHttpClient : java.lang.Object
{
    /// <summary>
    /// Uploads fileName as multipart form data to /bin/referencelistener on the session's host,
    /// sending the target node path in the "path" part. Returns true for status 200–399, and false
    /// for a missing file, a bad status or a logged exception.
    /// </summary>
    public static bool PutNodeContentAEM(string cmsSession, string uri, string fileName, bool retry, string comment)
    {
        CloseableHttpClient closeableHttpClient;
        HttpHost targetHost;
        HttpPost httpPost;
        try
        {
            closeableHttpClient = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
            targetHost = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
            // encodeQuery escapes the URI as UTF-8 but leaves plus signs alone. The replace below
            // turns each one into %2b, so a path a+b.dita is sent as a%2bb.dita.
            string encodedUri = org.apache.commons.httpclient.util.URIUtil.encodeQuery(targetHost.toURI() + "/bin/referencelistener", "utf-8");
            httpPost = new HttpPost(encodedUri.Replace("+", "%2b"));
            File file = new File(fileName);
            // A missing local file ends the call before any request is made, and this case is
            // never retried.
            if (!file.exists())
            {
                CQConnectorUtil.WriteStringToLog("!!! [AEM]Put Content: File not exist !!!", file.getPath());
                return false;
            }
            // A null or empty comment falls back to a fixed label, so the comment part is never
            // blank.
            if (comment == null || comment.Length == 0)
            {
                comment = "FrameMaker";
            }
            CQConnectorUtil.WriteStringToLog("[AEM] uri: " + encodedUri);
            FileBody fileBody = new FileBody(file);
            MultipartEntity multipartEntity = new MultipartEntity();
            // The comment and path parts are declared as UTF-8 text so non-ASCII names reach the
            // server intact. The operation and createrev parts are plain ASCII and use
            // StringBody's default.
            multipartEntity.addPart("comment", new StringBody(comment, org.apache.http.entity.ContentType.create("text/plain", "UTF-8")));
            multipartEntity.addPart("operation", new StringBody("postdita"));
            multipartEntity.addPart("createrev", new StringBody("true"));
            multipartEntity.addPart("path", new StringBody(uri, org.apache.http.entity.ContentType.create("text/plain", "UTF-8")));
            multipartEntity.addPart("file", fileBody);
            httpPost.setEntity(multipartEntity);
            // The request config is optional per session. When it is null, the client's own
            // defaults govern the request.
            RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
            if (requestConfig != null)
            {
                httpPost.setConfig(requestConfig);
            }
            // The request runs against the session's own target host and context.
            HttpResponse httpResponse = closeableHttpClient.execute(targetHost, httpPost, ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
            CQConnectorUtil.WriteStringToLog("[AEM] Response status is: " + httpResponse);
            int statusCode = httpResponse.getStatusLine().getStatusCode();
            CQConnectorUtil.WriteStringToLog("[AEM]Put Content response = " + statusCode, uri);
            // Redirect codes (300–399) count as success here, the same as 2xx.
            if (statusCode >= 200 && statusCode < 400)
            {
                HttpEntity entity = httpResponse.getEntity();
                if (entity != null)
                {
                    // After the body is printed, consume releases whatever is left of the entity
                    // so the connection can be reused.
                    java.lang.System.@out.println(ConvertStreamToString(entity.getContent()));
                    EntityUtils.consume(entity);
                }
                else
                {
                    java.lang.System.@out.println(httpResponse);
                    httpPost.expectContinue();
                }
                CQConnectorUtil.WriteStringToLog("[AEM]Put Content Success", uri);
                return true;
            }
            // A status outside 200–399 still has its entity consumed, then falls through to the
            // failure log and false.
            EntityUtils.consume(httpResponse.getEntity());
        }
        catch (NoSuchElementException e)
        {
            // The retry passes false, so a NoSuchElementException causes at most two attempts in
            // total. With retry already false, the method falls through and returns false.
            CQConnectorUtil.WriteStackToLog(e, uri);
            if (retry)
            {
                CQConnectorUtil.WriteStringToLog("[AEM]Retry Put Content: ", uri);
                return MyHttpClient.PutNodeContentAEM(cmsSession, uri, fileName, false, comment);
            }
        }
        catch (Exception e2)
        {
            // mapException gives the Java form of a caught .NET exception. Anything that does not
            // map to java.lang.Exception is rethrown unchanged; everything else is logged and the
            // method returns false.
            java.lang.Exception ex = ikvm.runtime.Util.mapException(e2) as java.lang.Exception;
            if (ex == null)
            {
                throw;
            }
            CQConnectorUtil.WriteStackToLog(ex, uri);
        }
        CQConnectorUtil.WriteStringToLog("!!![AEM] Put Content Failed: Response is BAD !!!", uri);
        return false;
    }

    /// <summary>
    /// Overwrites fileName with the whole stream, creating missing parent folders first. Errors are
    /// printed to the Java console, both streams are closed, and the error is passed back to the
    /// caller.
    /// </summary>
    public static void WriteToFile(InputStream instream, string fileName)
    {
        FileOutputStream fileOutputStream = null;
        try
        {
            File file = new File(fileName);
            // A new file gets its folders and an empty file created first. An existing file is
            // deleted, and the FileOutputStream below recreates it.
            if (!file.exists())
            {
                // A bare file name with no folder part has its parent in the working directory.
                file.getAbsoluteFile().getParentFile().mkdirs();
                file.createNewFile();
            }
            else
            {
                file.delete();
            }
            fileOutputStream = new FileOutputStream(file);
            // copyLarge copies in buffered chunks and counts bytes as a long, so streams over 2 GB
            // are handled.
            IOUtils.copyLarge(instream, fileOutputStream);
            // On success the input is closed before the output is flushed and closed.
            instream.close();
            fileOutputStream.flush();
            fileOutputStream.close();
        }
        catch (Exception ex)
        {
            java.lang.Exception ex2 = ikvm.runtime.Util.mapException(ex) as java.lang.Exception;
            if (ex2 == null)
            {
                // Exceptions with no java.lang.Exception mapping are rethrown at once, before
                // either stream is closed.
                throw;
            }
            java.lang.System.@out.println(ex2.getMessage());
            // Closing the input stream also gives the response's connection back.
            instream.close();
            // The output stream is still null if the failure happened before it was opened, for
            // example when the folders could not be created.
            if (fileOutputStream != null)
            {
                fileOutputStream.close();
            }
            // A bare throw rethrows the original exception with its stack intact.
            throw;
        }
    }

    /// <summary>
    /// GETs targetHost plus nodeuri and returns the response body decoded as UTF-8. It returns null
    /// for a bad status, a missing entity or a logged exception.
    /// </summary>
    public static string GetMetaDataInfoAsString(string cmsSession, string nodeuri, bool retry)
    {
        try
        {
            CQConnectorUtil.WriteStringToLog("{GetMetaDataInfoAsString}");
            CloseableHttpClient closeableHttpClient = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getClient();
            HttpHost targetHost = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getTargetHost();
            // Unlike the upload, encodeQuery is called here without a charset argument. The
            // plus-sign replacement that follows is the same.
            string encodedUri = org.apache.commons.httpclient.util.URIUtil.encodeQuery(targetHost.toURI() + nodeuri);
            HttpGet httpGet = new HttpGet(encodedUri.Replace("+", "%2b"));
            CQConnectorUtil.WriteStringToLog("uri " + encodedUri);
            RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getRequestConfig();
            if (requestConfig != null)
            {
                httpGet.setConfig(requestConfig);
            }
            HttpResponse httpResponse = closeableHttpClient.execute(targetHost, httpGet, ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(cmsSession)).getContext());
            CQConnectorUtil.WriteStringToLog("response=" + httpResponse);
            int statusCode = httpResponse.getStatusLine().getStatusCode();
            CQConnectorUtil.WriteStringToLog("Response status is[info as string]: " + statusCode, nodeuri);
            // The non-short-circuit & gives the same result as && here, because both operands are
            // plain comparisons.
            if (statusCode >= 200 & statusCode < 400)
            {
                HttpEntity entity = httpResponse.getEntity();
                // A 2xx or 3xx response with no entity is not treated as success. It drops to the
                // failure path and returns null.
                if (entity != null)
                {
                    string body = EntityUtils.toString(entity, "UTF-8");
                    EntityUtils.consume(entity);
                    CQConnectorUtil.WriteStringToLog("Response is Ok", nodeuri);
                    return body;
                }
            }
            // consume does nothing when the entity is null, so this line is safe to reach with or
            // without a body.
            EntityUtils.consume(httpResponse.getEntity());
        }
        catch (NoSuchElementException e)
        {
            CQConnectorUtil.WriteStackToLog(e, nodeuri);
            if (retry)
            {
                CQConnectorUtil.WriteStringToLog("Retry getting metadata [info as string]: ", nodeuri);
                return MyHttpClient.GetMetaDataInfoAsString(cmsSession, nodeuri, false);
            }
        }
        catch (Exception ex2)
        {
            java.lang.Exception ex = ikvm.runtime.Util.mapException(ex2) as java.lang.Exception;
            if (ex == null)
            {
                throw;
            }
            CQConnectorUtil.WriteStackToLog(ex, nodeuri);
        }
        CQConnectorUtil.WriteStringToLog("!!! GetMetaDataInfoAsString :: Response is BAD !!!", nodeuri);
        return null;
    }

    /// <summary>
    /// Posts a form to path that sets the FM_DEPENDENTS property from dependents. Returns true for
    /// status 200–399.
    /// </summary>
    public static bool SetFMDependencyProperty(string session, string path, string[] dependents, bool retry)
    {
        CloseableHttpClient closeableHttpClient;
        HttpHost targetHost;
        string encodedUri;
        HttpPost httpPost;
        ArrayList arrayList;
        try
        {
            closeableHttpClient = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(session)).getClient();
            targetHost = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(session)).getTargetHost();
            encodedUri = org.apache.commons.httpclient.util.URIUtil.encodeQuery(targetHost.toURI() + path);
            // This URI does not get the plus-sign replacement used by the upload and metadata
            // requests.
            httpPost = new HttpPost(encodedUri);
            arrayList = new ArrayList();
            // The _charset_ field tells the Sling POST handler to decode the form as UTF-8, which
            // matches the encoding of the form entity below.
            arrayList.add(new BasicNameValuePair("_charset_", "utf-8"));
            if (dependents != null && dependents.Length > 0)
            {
                // Each dependent becomes its own pair under the same name. For example, {"a.dita",
                // "b.dita"} is sent as two FM_DEPENDENTS fields.
                for (int i = 0; i < dependents.Length; i++)
                {
                    arrayList.add(new BasicNameValuePair(CQConnectorInterface.FM_DEPENDENTS, dependents[i]));
                }
            }
            else
            {
                // A null or empty array sends one FM_DEPENDENTS pair with a null value.
                // UrlEncodedFormEntity writes such a pair as the bare name with no "=".
                arrayList.add(new BasicNameValuePair(CQConnectorInterface.FM_DEPENDENTS, null));
            }
            UrlEncodedFormEntity urlEncodedFormEntity = new UrlEncodedFormEntity(arrayList, "UTF-8");
            httpPost.setEntity(urlEncodedFormEntity);
            RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(session)).getRequestConfig();
            if (requestConfig != null)
            {
                httpPost.setConfig(requestConfig);
            }
            HttpResponse httpResponse = closeableHttpClient.execute(targetHost, httpPost, ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(session)).getContext());
            int statusCode = httpResponse.getStatusLine().getStatusCode();
            CQConnectorUtil.WriteStringToLog("Set FMDependency Property: Response status is: " + statusCode, path);
            if (statusCode >= 200 && statusCode < 400)
            {
                EntityUtils.consume(httpResponse.getEntity());
                CQConnectorUtil.WriteStringToLog("Set FMDependency Property: Response is OK", path);
                return true;
            }
            EntityUtils.consume(httpResponse.getEntity());
        }
        catch (NoSuchElementException e)
        {
            CQConnectorUtil.WriteStackToLog(e, path);
            if (retry)
            {
                CQConnectorUtil.WriteStringToLog("Retry Set FMDependency Property: ", path);
                return MyHttpClient.SetFMDependencyProperty(session, path, dependents, false);
            }
        }
catch (Exception ex2)
{
   java.lang.Exception ex = ikvm.runtime.Util.mapException(ex2) as java.lang.Exception;
   if (ex == null)
   {
       throw;
   }
   CQConnectorUtil.WriteStackToLog(ex, path);
}
CQConnectorUtil.WriteStringToLog("!!! Set FMDependency Property: Response is BAD !!!", path);
return false;
}

/// <summary>
/// Posts two jcr:mixinTypes values to path, mix:lockable and mix:versionable. Returns true for
/// status 200–399.
/// </summary>
public static bool UpdateMixinProperties(string session, string path, bool retry)
{
CloseableHttpClient closeableHttpClient;
HttpHost targetHost;
string encodedUri;
HttpPost httpPost;
ArrayList arrayList;
try
{
    closeableHttpClient = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(session)).getClient();
    targetHost = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(session)).getTargetHost();
    encodedUri = org.apache.commons.httpclient.util.URIUtil.encodeQuery(targetHost.toURI() + path);
    httpPost = new HttpPost(encodedUri);
    arrayList = new ArrayList();
    // Repeating the same field name sends both mixin types in one request.
    arrayList.add(new BasicNameValuePair("./jcr:mixinTypes", "mix:lockable"));
    arrayList.add(new BasicNameValuePair("./jcr:mixinTypes", "mix:versionable"));
    // This form has no _charset_ field and uses UrlEncodedFormEntity's default charset, not UTF-8.
    httpPost.setEntity(new UrlEncodedFormEntity(arrayList));
    RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(session)).getRequestConfig();
    if (requestConfig != null)
    {
        httpPost.setConfig(requestConfig);
    }
    HttpResponse httpResponse = closeableHttpClient.execute(targetHost, httpPost, ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(session)).getContext());
    int statusCode = httpResponse.getStatusLine().getStatusCode();
    CQConnectorUtil.WriteStringToLog("Update Mixin Properties: Response status is: " + statusCode, path);
    if (statusCode >= 200 && statusCode < 400)
    {
        EntityUtils.consume(httpResponse.getEntity());
        CQConnectorUtil.WriteStringToLog("Update Mixin Properties: Response is OK", path);
        return true;
    }
    EntityUtils.consume(httpResponse.getEntity());
}
catch (NoSuchElementException e)
{
    CQConnectorUtil.WriteStackToLog(e, path);
    if (retry)
    {
        CQConnectorUtil.WriteStringToLog("Retry Update Mixin Properties: ", path);
        return MyHttpClient.UpdateMixinProperties(session, path, false);
    }
}
catch (Exception ex2)
{
    java.lang.Exception ex = ikvm.runtime.Util.mapException(ex2) as java.lang.Exception;
    if (ex == null)
    {
        throw;
    }
    CQConnectorUtil.WriteStackToLog(ex, path);
}
CQConnectorUtil.WriteStringToLog("!!! Update Mixin Properties: Response is BAD !!!", path);
return false;
}

/// <summary>
/// Creates the node parent/folder on the session's host. isDAM chooses the node types, and the
/// method returns true for status 200–399.
/// </summary>
public static bool CreateFolder(string session, string parent, string folder, bool isDAM, bool retry)
{
try
{
    CloseableHttpClient closeableHttpClient = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(session)).getClient();
    HttpHost targetHost = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(session)).getTargetHost();
    // The node path is parent, a slash and folder joined as given. For example,
    // "/content/dam/docs" and "guides" post to host + "/content/dam/docs/guides".
    string encodedUri = org.apache.commons.httpclient.util.URIUtil.encodeQuery(targetHost.toURI() + parent + "/" + folder);
    HttpPost httpPost = new HttpPost(encodedUri);
    ArrayList arrayList = new ArrayList();
    arrayList.add(new BasicNameValuePair("_charset_", "utf-8"));
    // The DAM branch sets SLING_ORDERED_FOLDER as the folder type and also creates a jcr:content
    // child of type NT_UNSTRUCTURED. The other branch sets only NT_FOLDER.
    if (isDAM)
    {
        arrayList.add(new BasicNameValuePair("./jcr:primaryType", CQConnectorInterface.SLING_ORDERED_FOLDER));
        arrayList.add(new BasicNameValuePair("./jcr:content/jcr:primaryType", CQConnectorInterface.NT_UNSTRUCTURED));
    }
    else
    {
        arrayList.add(new BasicNameValuePair("./jcr:primaryType", CQConnectorInterface.NT_FOLDER));
    }
    // The form is encoded with UrlEncodedFormEntity's default charset, even though _charset_
    // declares utf-8.
    httpPost.setEntity(new UrlEncodedFormEntity(arrayList));
    RequestConfig requestConfig = ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(session)).getRequestConfig();
    if (requestConfig != null)
    {
        httpPost.setConfig(requestConfig);
    }
    HttpResponse httpResponse = closeableHttpClient.execute(targetHost, httpPost, ((MyHttpClient.HttpRequestInfo)m_SessionHttpClientMap.get(session)).getContext());
    int statusCode = httpResponse.getStatusLine().getStatusCode();
    CQConnectorUtil.WriteStringToLog("Create Folder: Response status is: " + statusCode, parent + "/" + folder);
    if (statusCode >= 200 && statusCode < 400)
    {
        EntityUtils.consume(httpResponse.getEntity());
        CQConnectorUtil.WriteStringToLog("Create Folder: Response is OK", parent + "/" + folder);
        return true;
    }
    EntityUtils.consume(httpResponse.getEntity());
}
catch (NoSuchElementException e)
{
    // The retry path logs only the folder name, while the other log lines use parent/folder.
    CQConnectorUtil.WriteStackToLog(e, folder);
    if (retry)
    {
        CQConnectorUtil.WriteStringToLog("Retry Create Folder: ", folder);
        return MyHttpClient.CreateFolder(session, parent, folder, isDAM, false);
    }
}
catch (Exception ex2)
{
    // Exceptions with no java.lang.Exception mapping are rethrown. Mapped ones are logged with the
    // full path, and the method returns false.
    java.lang.Exception ex = ikvm.runtime.Util.mapException(ex2) as java.lang.Exception;
    if (ex == null)
    {
        throw;
    }
    CQConnectorUtil.WriteStackToLog(ex, parent + "/" + folder);
}
CQConnectorUtil.WriteStringToLog("!!! Create Folder: Response is BAD !!!", parent + "/" + folder);
return false;
}
}
