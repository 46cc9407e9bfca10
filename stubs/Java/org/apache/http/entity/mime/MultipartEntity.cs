// Stand-in for Apache HttpMime 4.x (org.apache.http.entity.mime.MultipartEntity): a multipart/form-data body.
using System.Collections.Generic;
using System.Net.Http;
using org.apache.http.entity.mime.content;

namespace org.apache.http.entity.mime
{
	public class MultipartEntity : java.lang.Object, HttpEntity, IHttpContentSource
	{
		private readonly List<KeyValuePair<string, ContentBody>> parts = new List<KeyValuePair<string, ContentBody>>();
		private readonly string boundary = global::System.Guid.NewGuid().ToString("N");

		public MultipartEntity()
		{
		}

		public void addPart(string name, ContentBody contentBody)
		{
			parts.Add(new KeyValuePair<string, ContentBody>(name, contentBody));
		}

		/// <summary>
		/// Gives the encoded body as a stream, where httpmime's MultipartEntity throws
		/// UnsupportedOperationException.
		/// </summary>
		public java.io.InputStream getContent() => new java.io.InputStream(((IHttpContentSource)this).createHttpContent().ReadAsStream());

		// Content-Type "multipart/form-data; boundary=..." (unquoted); part headers are written as UTF-8.
		HttpContent IHttpContentSource.createHttpContent()
		{
			MultipartFormDataContent content = new MultipartFormDataContent(boundary);
			content.Headers.Remove("Content-Type");
			content.Headers.TryAddWithoutValidation("Content-Type", "multipart/form-data; boundary=" + boundary);
			content.HeaderEncodingSelector = (_, _) => global::System.Text.Encoding.UTF8;
			foreach (KeyValuePair<string, ContentBody> part in parts)
			{
				content.Add(((IPartSource)part.Value).createPart(part.Key));
			}
			return content;
		}
	}
}
