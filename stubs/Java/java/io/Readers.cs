// Stand-in for java.io.Reader, InputStreamReader, BufferedReader and StringReader (Java class library) over System.IO.TextReader.
using System.IO;
using System.Text;

namespace java.io
{
	public abstract class Reader : java.lang.Object
	{
		private readonly TextReader reader;

		internal Reader(TextReader reader)
		{
			this.reader = reader;
		}

		/// <summary>The underlying .NET reader.</summary>
		internal TextReader BaseReader => reader;

		/// <summary>Up to len chars into cbuf at off; -1 at the end.</summary>
		public virtual int read(char[] cbuf, int off, int len)
		{
			InputStream.CheckRange(cbuf, off, len);
			if (len == 0)
			{
				return 0;
			}
			int n = Run(() => reader.Read(cbuf, off, len));
			return n == 0 ? -1 : n;
		}

		/// <summary>Closing twice is harmless.</summary>
		public virtual void close() => Run(() =>
		{
			reader.Dispose();
			return 0;
		});

		internal static T Run<T>(global::System.Func<T> action)
		{
			try
			{
				return action();
			}
			catch (global::System.Exception e) when (!(e is java.lang.Throwable))
			{
				throw IOException.From(e);
			}
		}
	}

	/// <summary>Decodes an InputStream; the default charset is UTF-8. A byte-order mark is kept as a character, as in Java.</summary>
	public class InputStreamReader : Reader
	{
		public InputStreamReader(InputStream @in) : this(@in, "UTF-8") { }

		public InputStreamReader(InputStream @in, string charsetName) : base(new StreamReader(Source(@in), Charset(charsetName), false)) { }

		private static Stream Source(InputStream @in) => @in?.BaseStream ?? throw new java.lang.NullPointerException();

		private static Encoding Charset(string name)
		{
			if (name == null)
			{
				throw new java.lang.NullPointerException("charsetName");
			}
			try
			{
				Encoding encoding = Encoding.GetEncoding(name);
				return encoding is UTF8Encoding ? new UTF8Encoding(false) : encoding;
			}
			catch (global::System.ArgumentException)
			{
				throw new IOException(name);
			}
		}
	}

	public class BufferedReader : Reader
	{
		public BufferedReader(Reader @in) : base(@in?.BaseReader ?? throw new java.lang.NullPointerException()) { }

		/// <summary>The next line without its "\n", "\r\n" or "\r"; null at the end.</summary>
		public virtual string readLine() => Run(BaseReader.ReadLine);
	}

	public class StringReader : Reader
	{
		public StringReader(string s) : base(new global::System.IO.StringReader(s ?? throw new java.lang.NullPointerException())) { }
	}
}
