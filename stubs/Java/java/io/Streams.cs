// Stand-in for java.io.InputStream, OutputStream, FileInputStream and FileOutputStream (Java class library) over System.IO.Stream.
using System.IO;

namespace java.io
{
	/// <summary>Reads from a .NET stream; other stand-ins build one with new InputStream(stream).</summary>
	public class InputStream : java.lang.Object
	{
		private readonly Stream stream;

		internal InputStream(Stream stream)
		{
			this.stream = stream;
		}

		/// <summary>The underlying .NET stream.</summary>
		internal Stream BaseStream => stream;

		/// <summary>Up to len bytes into b at off; -1 at the end of the stream.</summary>
		public virtual int read(byte[] b, int off, int len)
		{
			CheckRange(b, off, len);
			if (len == 0)
			{
				return 0;
			}
			try
			{
				int n = stream.Read(b, off, len);
				return n == 0 ? -1 : n;
			}
			catch (global::System.Exception e) when (!(e is java.lang.Throwable))
			{
				throw IOException.From(e);
			}
		}

		/// <summary>Closing twice is harmless.</summary>
		public virtual void close()
		{
			try
			{
				stream.Dispose();
			}
			catch (global::System.Exception e) when (!(e is java.lang.Throwable))
			{
				throw IOException.From(e);
			}
		}

		internal static void CheckRange(global::System.Array b, int off, int len)
		{
			if (b == null)
			{
				throw new java.lang.NullPointerException();
			}
			if (off < 0 || len < 0 || len > b.Length - off)
			{
				throw new java.lang.IndexOutOfBoundsException();
			}
		}
	}

	/// <summary>Writes to a .NET stream; other stand-ins build one with new OutputStream(stream).</summary>
	public class OutputStream : java.lang.Object
	{
		private readonly Stream stream;

		internal OutputStream(Stream stream)
		{
			this.stream = stream;
		}

		/// <summary>The underlying .NET stream.</summary>
		internal Stream BaseStream => stream;

		public virtual void write(byte[] b, int off, int len)
		{
			InputStream.CheckRange(b, off, len);
			Run(() => stream.Write(b, off, len));
		}

		public virtual void flush() => Run(stream.Flush);

		/// <summary>Closing twice is harmless.</summary>
		public virtual void close() => Run(stream.Dispose);

		private static void Run(global::System.Action action)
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

	public class FileInputStream : InputStream
	{
		public FileInputStream(string name) : this(new File(name ?? throw new java.lang.NullPointerException())) { }

		public FileInputStream(File file) : base(Open(file, FileMode.Open, FileAccess.Read)) { }

		/// <summary>Memory-mapped reading is not supported by this stand-in.</summary>
		public virtual java.nio.channels.FileChannel getChannel() => throw new java.lang.UnsupportedOperationException("getChannel");

		/// <summary>Opens the file's machine path; failures become FileNotFoundException with the Windows reason, e.g. "x.fm (Access is denied)".</summary>
		internal static FileStream Open(File file, FileMode mode, FileAccess access)
		{
			if (file == null)
			{
				throw new java.lang.NullPointerException();
			}
			file.CheckValid();
			string target = file.MachinePath;
			try
			{
				// As on Windows, a read-only file cannot be opened for writing.
				if (access != FileAccess.Read && global::System.IO.File.Exists(target) && File.IsReadOnly(target))
				{
					throw new global::System.UnauthorizedAccessException();
				}
				return new FileStream(target, mode, access, FileShare.ReadWrite | FileShare.Delete);
			}
			catch (global::System.Exception e) when (!(e is java.lang.Throwable))
			{
				throw new FileNotFoundException(file.getPath() + " (" + IOException.Reason(e) + ")");
			}
		}
	}

	/// <summary>Creates or overwrites the file.</summary>
	public class FileOutputStream : OutputStream
	{
		public FileOutputStream(File file) : base(FileInputStream.Open(file, FileMode.Create, FileAccess.Write)) { }
	}
}
