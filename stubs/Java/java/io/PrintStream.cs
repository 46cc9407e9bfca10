// Stand-in for java.io.PrintStream (Java class library), the type of System.out.
using System.IO;

namespace java.io
{
	public class PrintStream : java.lang.Object
	{
		private readonly TextWriter writer;

		/// <summary>Prints to a .NET writer, e.g. new PrintStream(System.Console.Out).</summary>
		internal PrintStream(TextWriter writer)
		{
			this.writer = writer;
		}

		public virtual void println(string x) => writer.WriteLine(x ?? "null");

		/// <summary>Prints String.valueOf(x): "null" for null.</summary>
		public virtual void println(object x) => writer.WriteLine(x == null ? "null" : x.ToString());
	}
}
