// Stand-in for Apache Commons IO (org.apache.commons.io.IOUtils): stream and reader copying.
using System.IO;

namespace org.apache.commons.io
{
	public class IOUtils : java.lang.Object
	{
		private const int BufferSize = 8192;

		private IOUtils()
		{
		}

		// Copies all chars; returns the count, or -1 when it does not fit an int.
		public static int copy(java.io.Reader input, java.io.Writer output)
		{
			char[] buffer = new char[BufferSize];
			long count = 0;
			int n;
			while ((n = input.read(buffer, 0, buffer.Length)) != -1)
			{
				output.write(buffer, 0, n);
				count += n;
			}
			return count > int.MaxValue ? -1 : (int)count;
		}

		// Copies all bytes; returns the count.
		public static long copyLarge(java.io.InputStream input, java.io.OutputStream output)
		{
			byte[] buffer = new byte[BufferSize];
			long count = 0;
			int n;
			while ((n = input.read(buffer, 0, buffer.Length)) != -1)
			{
				output.write(buffer, 0, n);
				count += n;
			}
			return count;
		}

		// The rest of the stream decoded in the given charset (UTF-8 when null); the stream stays open.
		public static string toString(java.io.InputStream input, string encoding)
		{
			MemoryStream bytes = new MemoryStream();
			byte[] buffer = new byte[BufferSize];
			int n;
			while ((n = input.read(buffer, 0, buffer.Length)) != -1)
			{
				bytes.Write(buffer, 0, n);
			}
			return org.apache.http.Charsets.forName(encoding ?? "UTF-8").GetString(bytes.GetBuffer(), 0, (int)bytes.Length);
		}
	}
}
