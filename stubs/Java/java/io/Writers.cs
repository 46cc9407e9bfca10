// Stand-in for java.io.Writer, StringWriter, FileWriter, BufferedWriter and PrintWriter (Java class library) over System.IO.TextWriter.
using System.IO;
using System.Text;

namespace java.io
{
	public abstract class Writer : java.lang.Object
	{
		private readonly TextWriter writer;

		internal Writer(TextWriter writer)
		{
			this.writer = writer;
		}

		/// <summary>The underlying .NET writer.</summary>
		internal TextWriter BaseWriter => writer;

		public virtual void write(string str)
		{
			if (str == null)
			{
				throw new java.lang.NullPointerException();
			}
			Run(() => writer.Write(str));
		}

		public virtual void write(char[] cbuf, int off, int len)
		{
			InputStream.CheckRange(cbuf, off, len);
			Run(() => writer.Write(cbuf, off, len));
		}

		public virtual void flush() => Run(writer.Flush);

		/// <summary>Flushes and closes; closing twice is harmless.</summary>
		public virtual void close() => Run(writer.Dispose);

		internal static void Run(global::System.Action action)
		{
			try
			{
				action();
			}
			catch (global::System.Exception e) when (!(e is java.lang.Throwable))
			{
				throw IOException.From(e);
			}
		}
	}

	public class StringWriter : Writer
	{
		public StringWriter() : base(new global::System.IO.StringWriter()) { }

		/// <summary>Everything written so far, also after close.</summary>
		public override string toString() => ((global::System.IO.StringWriter)BaseWriter).GetStringBuilder().ToString();
	}

	/// <summary>Writes text as UTF-8 (without a byte-order mark) to a file, appending or overwriting.</summary>
	public class FileWriter : Writer
	{
		public FileWriter(File file, bool append) : base(new StreamWriter(FileInputStream.Open(file, append ? FileMode.Append : FileMode.Create, FileAccess.Write), new UTF8Encoding(false))) { }
	}

	/// <summary>Writes through to the given writer; close closes it too.</summary>
	public class BufferedWriter : Writer
	{
		public BufferedWriter(Writer @out) : base(@out?.BaseWriter ?? throw new java.lang.NullPointerException()) { }
	}

	/// <summary>Writes straight into the given writer (no buffering of its own) and never throws IOException.</summary>
	public class PrintWriter : Writer
	{
		public PrintWriter(Writer @out) : base(@out?.BaseWriter ?? throw new java.lang.NullPointerException()) { }

		/// <summary>Writes x ("null" for null) and this machine's line separator.</summary>
		public virtual void println(string x) => Quietly(() => Run(() => BaseWriter.WriteLine(x ?? "null")));

		public override void write(string str) => Quietly(() => base.write(str));

		public override void flush() => Quietly(base.flush);

		public override void close() => Quietly(base.close);

		private static void Quietly(global::System.Action action)
		{
			try
			{
				action();
			}
			catch (IOException)
			{
				// Java's PrintWriter records the failure instead of throwing it.
			}
		}
	}
}
