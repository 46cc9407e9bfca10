// Stand-in for Apache HttpClient 4.x (org.apache.http.impl.client): the client implementation, on System.Net.Http (internal).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using org.apache.http.client.methods;
using org.apache.http.client.protocol;
using org.apache.http.protocol;

namespace org.apache.http.impl.client
{
	internal sealed class InternalHttpClient : CloseableHttpClient
	{
		private const int MaxRedirects = 50;

		private readonly int maxConnectionsPerServer;
		private readonly CookieContainer cookies = new CookieContainer();
		// One System.Net.Http client per proxy setting ("" for direct); they share the cookies.
		private readonly ConcurrentDictionary<string, Lazy<System.Net.Http.HttpClient>> clients = new ConcurrentDictionary<string, Lazy<System.Net.Http.HttpClient>>();

		internal InternalHttpClient(int maxConnectionsPerServer)
		{
			this.maxConnectionsPerServer = maxConnectionsPerServer;
		}

		// Sends the request (a relative URI is resolved against target) with preemptive Basic auth
		// from the context. Redirects are followed for GET and HEAD only; any status is returned.
		public override CloseableHttpResponse execute(HttpHost target, HttpRequest request, HttpContext context)
		{
			HttpRequestBase requestBase = (HttpRequestBase)request;
			string method = requestBase.getMethod();
			Uri uri = toUri(target, requestBase.getURI());
			HttpHost proxy = requestBase.getConfig()?.getProxy();
			System.Net.Http.HttpClient client = clients.GetOrAdd(proxy == null ? "" : proxy.toURI(), key => new Lazy<System.Net.Http.HttpClient>(() => createClient(proxy))).Value;
			// Unlike HttpClient, a 303 after POST or PUT is returned as is instead of being
			// followed as a GET.
			bool redirectable = method == "GET" || method == "HEAD";
			for (int redirects = 0; ; redirects++)
			{
				HttpResponseMessage response = send(client, method, uri, requestBase, context as HttpClientContext);
				int status = (int)response.StatusCode;
				Uri location = response.Headers.Location;
				if (!redirectable || location == null || (status != 301 && status != 302 && status != 303 && status != 307))
				{
					bool hasBody = method != "HEAD" && status >= 200 && status != 204 && status != 205 && status != 304;
					return new HttpResponseProxy(response, hasBody);
				}
				response.Dispose();
				if (redirects == MaxRedirects)
				{
					throw new java.io.IOException("Maximum redirects (" + MaxRedirects + ") exceeded");
				}
				uri = location.IsAbsoluteUri ? location : new Uri(uri, location);
			}
		}

		private System.Net.Http.HttpClient createClient(HttpHost proxy)
		{
			SocketsHttpHandler handler = new SocketsHttpHandler
			{
				AllowAutoRedirect = false,
				AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
				UseCookies = true,
				CookieContainer = cookies,
				MaxConnectionsPerServer = maxConnectionsPerServer,
				UseProxy = proxy != null,
				Proxy = proxy == null ? null : new WebProxy(new Uri(proxy.toURI())),
			};
			return new System.Net.Http.HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
		}

		// The request URI as given (escapes are not canonicalized); a relative one is taken against target.
		private static Uri toUri(HttpHost target, java.net.URI requestUri)
		{
			string text = requestUri.toString();
			UriCreationOptions options = new UriCreationOptions { DangerousDisablePathAndQueryCanonicalization = true };
			if (Uri.TryCreate(text, options, out Uri uri) && uri.IsAbsoluteUri && (uri.Scheme == "http" || uri.Scheme == "https"))
			{
				return uri;
			}
			if (target != null && Uri.TryCreate(target.toURI() + (text.StartsWith('/') ? "" : "/") + text, options, out uri))
			{
				return uri;
			}
			throw new java.io.IOException("Invalid request URI: " + text);
		}

		private static HttpResponseMessage send(System.Net.Http.HttpClient client, string method, Uri uri, HttpRequestBase request, HttpClientContext context)
		{
			HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), uri);
			try
			{
				if (method != "GET" && method != "HEAD")
				{
					message.Content = createContent((request as HttpEntityEnclosingRequestBase)?.getEntity());
				}
				// Content headers such as Content-Type go to the content, replacing the entity's own.
				HashSet<string> replaced = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				foreach (KeyValuePair<string, string> header in request.getAllHeaders())
				{
					if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
					{
						if (replaced.Add(header.Key))
						{
							message.Content.Headers.Remove(header.Key);
						}
						message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
				}
				// Only preemptive: a 401 is returned as is, while HttpClient answers the challenge
				// with the context's credentials.
				string authorization = preemptiveAuthorization(uri, context);
				if (authorization != null && !message.Headers.Contains("Authorization"))
				{
					message.Headers.TryAddWithoutValidation("Authorization", authorization);
				}
				return client.Send(message, HttpCompletionOption.ResponseHeadersRead);
			}
			catch (java.lang.Throwable)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new java.io.IOException(describe(e), e);
			}
			finally
			{
				message.Content?.Dispose();
			}
		}

		private static HttpContent createContent(HttpEntity entity)
		{
			switch (entity)
			{
				case null:
					return null;
				case org.apache.http.entity.IHttpContentSource source:
					return source.createHttpContent();
				default:
					return new StreamContent(entity.getContent().BaseStream);
			}
		}

		// "Basic ..." when the context's auth cache holds a Basic scheme for the host and its
		// credentials provider has credentials for it; otherwise null.
		private static string preemptiveAuthorization(Uri uri, HttpClientContext context)
		{
			org.apache.http.client.AuthCache authCache = context?.getAuthCache();
			org.apache.http.client.CredentialsProvider credentialsProvider = context?.getCredentialsProvider();
			if (authCache == null || credentialsProvider == null)
			{
				return null;
			}
			if (!(authCache.get(new HttpHost(uri.Host, uri.Port, uri.Scheme)) is org.apache.http.impl.auth.BasicScheme))
			{
				return null;
			}
			org.apache.http.auth.UsernamePasswordCredentials credentials = credentialsProvider.getCredentials(new org.apache.http.auth.AuthScope(uri.Host, uri.Port)) as org.apache.http.auth.UsernamePasswordCredentials;
			return credentials == null ? null : org.apache.http.impl.auth.BasicScheme.authenticate(credentials);
		}

		// The innermost message says most (e.g. "Connection refused").
		private static string describe(Exception e)
		{
			if (e is OperationCanceledException)
			{
				return "Request canceled or timed out";
			}
			while (e.InnerException != null)
			{
				e = e.InnerException;
			}
			return e.Message;
		}
	}
}
