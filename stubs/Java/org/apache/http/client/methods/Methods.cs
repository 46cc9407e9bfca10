// Stand-in for Apache HttpClient 4.x (org.apache.http.client.methods): request classes.
using System.Collections.Generic;
using org.apache.http.client.config;

namespace org.apache.http.client.methods
{
	/// <summary>
	/// Has no close(), unlike the library's CloseableHttpResponse, which is Closeable.
	/// </summary>
	public interface CloseableHttpResponse : HttpResponse
	{
	}

	public abstract class HttpRequestBase : java.lang.Object, HttpRequest
	{
		private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
		private java.net.URI uri;
		private RequestConfig config;

		public abstract string getMethod();

		public void setURI(java.net.URI uri)
		{
			this.uri = uri;
		}

		/// <summary>
		/// This getter is internal here, as are getConfig and getEntity, while the library makes
		/// them public.
		/// </summary>
		internal java.net.URI getURI() => uri;

		public void setConfig(RequestConfig config)
		{
			this.config = config;
		}

		internal RequestConfig getConfig() => config;

		// Headers are sent in the order they were added; several with the same name are all sent.
		public void addHeader(string name, string value)
		{
			headers.Add(new KeyValuePair<string, string>(name, value));
		}

		internal List<KeyValuePair<string, string>> getAllHeaders() => headers;

		internal string getFirstHeaderValue(string name)
		{
			foreach (KeyValuePair<string, string> header in headers)
			{
				if (header.Key.Equals(name, global::System.StringComparison.OrdinalIgnoreCase))
				{
					return header.Value;
				}
			}
			return null;
		}
	}

	public abstract class HttpEntityEnclosingRequestBase : HttpRequestBase
	{
		private HttpEntity entity;

		public HttpEntityEnclosingRequestBase()
		{
		}

		public void setEntity(HttpEntity entity)
		{
			this.entity = entity;
		}

		internal HttpEntity getEntity() => entity;

		// Only reads the Expect header; it has no side effect.
		public bool expectContinue()
		{
			string expect = getFirstHeaderValue("Expect");
			return expect != null && expect.Equals("100-continue", global::System.StringComparison.OrdinalIgnoreCase);
		}
	}

	public class HttpGet : HttpRequestBase
	{
		// The string is parsed as by java.net.URI.create (IllegalArgumentException when malformed).
		public HttpGet(string uri)
		{
			setURI(java.net.URI.create(uri));
		}

		public override string getMethod() => "GET";
	}

	public class HttpDelete : HttpRequestBase
	{
		public HttpDelete(string uri)
		{
			setURI(java.net.URI.create(uri));
		}

		public override string getMethod() => "DELETE";
	}

	public class HttpPost : HttpEntityEnclosingRequestBase
	{
		public HttpPost(string uri)
		{
			setURI(java.net.URI.create(uri));
		}

		public override string getMethod() => "POST";
	}

	public class HttpPut : HttpEntityEnclosingRequestBase
	{
		public HttpPut(string uri)
		{
			setURI(java.net.URI.create(uri));
		}

		public override string getMethod() => "PUT";
	}
}
