// Stand-in for Apache HttpCore 4.x (org.apache.http.util.EntityUtils): reading and releasing entities.
using System.IO;
using System.Text;

namespace org.apache.http.util
{
	public sealed class EntityUtils : java.lang.Object
	{
		private EntityUtils()
		{
		}

		// Reads the rest of a response body and releases its connection; null and repeated calls are fine.
		public static void consume(HttpEntity entity)
		{
			(entity as org.apache.http.impl.client.ResponseEntity)?.consume();
		}

		// The whole body as text, in the entity's charset, else defaultCharset, else ISO-8859-1.
		public static string toString(HttpEntity entity, string defaultCharset)
		{
			if (entity == null)
			{
				throw new java.lang.IllegalArgumentException("HTTP entity may not be null");
			}
			Encoding encoding = charsetOf(entity) ?? Charsets.forName(defaultCharset ?? "ISO-8859-1");
			java.io.InputStream content = entity.getContent();
			if (content == null)
			{
				return null;
			}
			try
			{
				MemoryStream bytes = new MemoryStream();
				content.BaseStream.CopyTo(bytes);
				return encoding.GetString(bytes.GetBuffer(), 0, (int)bytes.Length);
			}
			catch (java.lang.Throwable)
			{
				throw;
			}
			catch (global::System.Exception e)
			{
				throw java.io.IOException.From(e);
			}
			finally
			{
				content.close();
			}
		}

		private static Encoding charsetOf(HttpEntity entity)
		{
			switch (entity)
			{
				case org.apache.http.impl.client.ResponseEntity response:
					return response.getCharset();
				case org.apache.http.entity.AbstractHttpEntity request:
					return Charsets.ofContentType(request.getContentType());
				default:
					return null;
			}
		}
	}
}
