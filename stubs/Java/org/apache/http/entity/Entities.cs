// Stand-in for Apache HttpCore 4.x (org.apache.http.entity): request entities.
using System.Net.Http;
using System.Text;

namespace org.apache.http.entity
{
	// Turns a request entity into the System.Net.Http content that carries it (a fresh one per send).
	internal interface IHttpContentSource
	{
		HttpContent createHttpContent();
	}

	// A MIME type with its charset, e.g. "text/plain; charset=UTF-8".
	public sealed class ContentType : java.lang.Object
	{
		private readonly string mimeType;
		internal readonly Encoding Encoding;

		private ContentType(string mimeType, Encoding encoding)
		{
			this.mimeType = mimeType;
			Encoding = encoding;
		}

		public static ContentType create(string mimeType, string charset) => new ContentType(mimeType, Charsets.forName(charset));

		public override string toString() => mimeType + "; charset=" + Charsets.canonicalName(Encoding);
	}

	public abstract class AbstractHttpEntity : java.lang.Object, HttpEntity, IHttpContentSource
	{
		private string contentType;

		internal AbstractHttpEntity()
		{
		}

		public abstract java.io.InputStream getContent();

		// The value is sent as given, e.g. "application/xml" replaces "text/plain; charset=UTF-8".
		public void setContentType(string contentType)
		{
			this.contentType = contentType;
		}

		internal string getContentType() => contentType;

		internal abstract HttpContent createBody();

		HttpContent IHttpContentSource.createHttpContent()
		{
			HttpContent content = createBody();
			if (contentType != null)
			{
				content.Headers.TryAddWithoutValidation("Content-Type", contentType);
			}
			return content;
		}
	}

	public class StringEntity : AbstractHttpEntity
	{
		private readonly byte[] content;

		public StringEntity(string @string, string charset) : this(@string, Charsets.forName(charset ?? "ISO-8859-1"))
		{
		}

		private StringEntity(string @string, Encoding encoding)
			: this(encoding.GetBytes(@string ?? throw new java.lang.IllegalArgumentException("Source string may not be null")), "text/plain; charset=" + Charsets.canonicalName(encoding))
		{
		}

		internal StringEntity(byte[] content, string contentType)
		{
			this.content = content;
			setContentType(contentType);
		}

		public override java.io.InputStream getContent() => new java.io.InputStream(new global::System.IO.MemoryStream(content, false));

		internal override HttpContent createBody() => new ByteArrayContent(content);
	}

	// The raw file as the body, with a Content-Length and no Content-Type.
	public class FileEntity : AbstractHttpEntity
	{
		private readonly java.io.File file;

		public FileEntity(java.io.File file)
		{
			if (file == null)
			{
				throw new java.lang.IllegalArgumentException("File may not be null");
			}
			this.file = file;
		}

		public override java.io.InputStream getContent() => new java.io.FileInputStream(file);

		internal override HttpContent createBody() => new StreamContent(new java.io.FileInputStream(file).BaseStream);
	}
}
