// Stand-in for Apache HttpMime 4.x (org.apache.http.entity.mime.content): multipart part bodies.
using System.Net.Http;

namespace org.apache.http.entity.mime.content
{
	public interface ContentBody
	{
	}

	// Builds the part, with its Content-Disposition, for a multipart body (a fresh one per send).
	internal interface IPartSource
	{
		HttpContent createPart(string name);
	}

	// A text part, as httpmime sends it: US-ASCII (other characters become '?') unless a content type names
	// another charset.
	public class StringBody : java.lang.Object, ContentBody, IPartSource
	{
		private readonly byte[] text;
		private readonly org.apache.http.entity.ContentType contentType;

		public StringBody(string text) : this(text, org.apache.http.entity.ContentType.create("text/plain", "US-ASCII"))
		{
		}

		public StringBody(string text, org.apache.http.entity.ContentType contentType)
		{
			if (text == null)
			{
				throw new java.lang.IllegalArgumentException("Text may not be null");
			}
			this.contentType = contentType;
			this.text = contentType.Encoding.GetBytes(text);
		}

		HttpContent IPartSource.createPart(string name)
		{
			ByteArrayContent part = new ByteArrayContent(text);
			part.Headers.TryAddWithoutValidation("Content-Disposition", "form-data; name=\"" + name + "\"");
			part.Headers.TryAddWithoutValidation("Content-Type", contentType.toString());
			part.Headers.TryAddWithoutValidation("Content-Transfer-Encoding", "8bit");
			return part;
		}
	}

	// A file part: application/octet-stream, with the file's name as filename.
	public class FileBody : java.lang.Object, ContentBody, IPartSource
	{
		private readonly java.io.File file;

		public FileBody(java.io.File file)
		{
			if (file == null)
			{
				throw new java.lang.IllegalArgumentException("File may not be null");
			}
			this.file = file;
		}

		HttpContent IPartSource.createPart(string name)
		{
			StreamContent part = new StreamContent(new java.io.FileInputStream(file).BaseStream);
			part.Headers.TryAddWithoutValidation("Content-Disposition", "form-data; name=\"" + name + "\"; filename=\"" + file.getName() + "\"");
			part.Headers.TryAddWithoutValidation("Content-Type", "application/octet-stream");
			part.Headers.TryAddWithoutValidation("Content-Transfer-Encoding", "binary");
			return part;
		}
	}
}
