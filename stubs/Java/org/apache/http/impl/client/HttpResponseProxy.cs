// Stand-in for Apache HttpClient 4.x (org.apache.http.impl.client): the response and its streamed entity (internal).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using org.apache.http.client.methods;
using org.apache.http.message;

namespace org.apache.http.impl.client
{
	internal sealed class HttpResponseProxy : java.lang.Object, CloseableHttpResponse
	{
		private readonly StatusLine statusLine;
		private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
		private readonly ResponseEntity entity;

		// A response that cannot have a body (HEAD, 1xx, 204, 205, 304) has no entity and is released at once.
		internal HttpResponseProxy(HttpResponseMessage response, bool hasBody)
		{
			statusLine = new BasicStatusLine((int)response.StatusCode, response.ReasonPhrase);
			foreach (KeyValuePair<string, System.Net.Http.Headers.HeaderStringValues> header in response.Headers.NonValidated)
			{
				foreach (string value in header.Value)
				{
					headers.Add(new KeyValuePair<string, string>(header.Key, value));
				}
			}
			foreach (KeyValuePair<string, System.Net.Http.Headers.HeaderStringValues> header in response.Content.Headers.NonValidated)
			{
				foreach (string value in header.Value)
				{
					headers.Add(new KeyValuePair<string, string>(header.Key, value));
				}
			}
			if (hasBody)
			{
				entity = new ResponseEntity(response);
			}
			else
			{
				response.Dispose();
			}
		}

		public StatusLine getStatusLine() => statusLine;

		public HttpEntity getEntity() => entity;

		public Header getFirstHeader(string name)
		{
			foreach (KeyValuePair<string, string> header in headers)
			{
				if (header.Key.Equals(name, StringComparison.OrdinalIgnoreCase))
				{
					return new BufferedHeader(header.Value);
				}
			}
			return null;
		}

		public override string toString() => statusLine.ToString();
	}

	// The body as a stream read straight off the connection; consuming it releases the connection.
	internal sealed class ResponseEntity : java.lang.Object, HttpEntity
	{
		private readonly HttpResponseMessage response;
		private Stream stream;
		private java.io.InputStream content;
		private bool consumed;

		internal ResponseEntity(HttpResponseMessage response)
		{
			this.response = response;
		}

		public java.io.InputStream getContent()
		{
			if (content == null)
			{
				content = new java.io.InputStream(getStream());
			}
			return content;
		}

		// The charset of the Content-Type header, or null.
		internal Encoding getCharset() => Charsets.ofContentType(response.Content.Headers.ContentType?.ToString());

		// Reads what is left of the body and releases the connection; later calls do nothing.
		internal void consume()
		{
			if (consumed)
			{
				return;
			}
			consumed = true;
			try
			{
				getStream().CopyTo(Stream.Null);
			}
			catch (ObjectDisposedException)
			{
				// The caller closed the content stream already.
			}
			catch (java.lang.Throwable)
			{
				throw;
			}
			catch (Exception e)
			{
				throw java.io.IOException.From(e);
			}
			finally
			{
				response.Dispose();
			}
		}

		private Stream getStream()
		{
			if (stream == null)
			{
				try
				{
					stream = response.Content.ReadAsStream();
				}
				catch (Exception e)
				{
					throw java.io.IOException.From(e);
				}
			}
			return stream;
		}
	}
}
