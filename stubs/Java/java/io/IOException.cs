// Stand-in for java.io.IOException and java.io.FileNotFoundException (Java class library).
namespace java.io
{
	public class IOException : java.lang.Exception
	{
		public IOException() { }
		public IOException(string message) : base(message) { }
		public IOException(string message, global::System.Exception cause) : base(message, cause) { }

		/// <summary>Turns a .NET failure of the underlying stream or file system into a Java IOException.</summary>
		internal static IOException From(global::System.Exception e)
		{
			return e as IOException ?? new IOException(Reason(e), e);
		}

		/// <summary>The text the Windows Java runtime reported for such a failure.</summary>
		internal static string Reason(global::System.Exception e)
		{
			switch (e)
			{
				case global::System.IO.FileNotFoundException _: return "The system cannot find the file specified";
				case global::System.IO.DirectoryNotFoundException _: return "The system cannot find the path specified";
				case global::System.UnauthorizedAccessException _: return "Access is denied";
				case global::System.ObjectDisposedException _: return "Stream closed";
				default: return e.Message;
			}
		}
	}

	public class FileNotFoundException : IOException
	{
		public FileNotFoundException() { }
		public FileNotFoundException(string message) : base(message) { }
	}
}
