// Stand-in for java.lang (Java class library, as the IKVM runtime supplied it): StackTraceElement.
namespace java.lang
{
	public sealed class StackTraceElement : Object
	{
		private readonly string declaringClass;
		private readonly string methodName;
		private readonly string fileName;
		private readonly int lineNumber;

		private StackTraceElement(string declaringClass, string methodName, string fileName, int lineNumber)
		{
			this.declaringClass = declaringClass;
			this.methodName = methodName;
			this.fileName = fileName;
			this.lineNumber = lineNumber;
		}

		// Java text: "Class.method(File.cs:12)", "Class.method(File.cs)" or "Class.method(Unknown Source)".
		public override string toString()
		{
			string location = fileName == null ? "Unknown Source" : lineNumber > 0 ? fileName + ":" + lineNumber : fileName;
			return declaringClass + "." + methodName + "(" + location + ")";
		}

		internal static StackTraceElement[] Of(global::System.Exception x)
		{
			var frames = new global::System.Diagnostics.StackTrace(x, true).GetFrames();
			var result = new global::System.Collections.Generic.List<StackTraceElement>();
			foreach (var frame in frames)
			{
				var method = frame.GetMethod();
				if (method == null)
					continue;
				string file = frame.GetFileName();
				// Constructors keep .NET's ".ctor" name, where Java shows "<init>".
				result.Add(new StackTraceElement(
					method.DeclaringType?.FullName ?? "",
					method.Name,
					file == null ? null : global::System.IO.Path.GetFileName(file),
					frame.GetFileLineNumber()));
			}
			return result.ToArray();
		}
	}
}
