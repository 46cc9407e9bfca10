// Stand-in for java.lang (Java class library, as the IKVM runtime supplied it): Object and the Throwable roots.
namespace java.lang
{
	public class Object
	{
		public virtual string toString() => GetType().FullName + "@" + hashCode().ToString("x");

		public virtual bool equals(object o) => ReferenceEquals(this, o);

		public virtual int hashCode() => global::System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

		public override string ToString() => toString();

		public override bool Equals(object o) => equals(o);

		public override int GetHashCode() => hashCode();

		// Java's String.valueOf / toString() on any reference, including .NET values that stand for Java boxes.
		public static string instancehelper_toString(object o)
		{
			switch (o)
			{
				case null: throw new NullPointerException();
				case string s: return s;
				case bool b: return b ? "true" : "false";
				case char c: return c.ToString();
				case double d: return Double.toString(d);
				// Other numbers use .NET invariant text: integers match Java, but 1f gives "1"
				// where Java's Float.toString gives "1.0".
				case global::System.IFormattable n: return n.ToString(null, global::System.Globalization.CultureInfo.InvariantCulture);
				default: return o.ToString();
			}
		}
	}

	public class Throwable : global::System.Exception
	{
		private readonly string detailMessage;

		// The .NET exception this one was remapped from by ByteCodeHelper; its stack trace is the real one.
		internal global::System.Exception mappedFrom;

		public Throwable() { }

		public Throwable(string message) : base(message) { detailMessage = message; }

		public Throwable(string message, global::System.Exception cause) : base(message, cause) { detailMessage = message; }

		protected Throwable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) { }

		public override string Message => getMessage() ?? "";

		public virtual string getMessage() => detailMessage;

		/// <summary>
		/// Frames run from the .NET throw to its catch, so an exception never thrown gives none;
		/// Java records them at construction.
		/// </summary>
		public virtual StackTraceElement[] getStackTrace() => StackTraceElement.Of(mappedFrom ?? this);

		public static string instancehelper_getMessage(global::System.Exception x) => x is Throwable t ? t.getMessage() : x.Message;

		// Writes "class: message", the "\tat ..." lines and the "Caused by: ..." chain; never throws.
		public static void instancehelper_printStackTrace(global::System.Exception x, java.io.PrintWriter s)
		{
			try
			{
				string prefix = "";
				// Prints every frame of each cause, up to 20 causes; Java shortens frames shared
				// with the enclosing trace to "... n more".
				for (int depth = 0; x != null && depth < 20; depth++)
				{
					s.println(prefix + Describe(x));
					var original = x is Throwable t && t.mappedFrom != null ? t.mappedFrom : x;
					foreach (StackTraceElement e in StackTraceElement.Of(original))
						s.println("\tat " + e.toString());
					x = original.InnerException;
					prefix = "Caused by: ";
				}
			}
			catch (global::System.Exception)
			{
			}
		}

		private static string Describe(global::System.Exception x)
		{
			string message = instancehelper_getMessage(x);
			return message == null ? x.GetType().FullName : x.GetType().FullName + ": " + message;
		}
	}

	public class Exception : Throwable
	{
		public Exception() { }

		public Exception(string message) : base(message) { }

		public Exception(string message, global::System.Exception cause) : base(message, cause) { }

		protected Exception(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
	}

	public class RuntimeException : Exception
	{
		public RuntimeException() { }

		public RuntimeException(string message) : base(message) { }

		public RuntimeException(string message, global::System.Exception cause) : base(message, cause) { }

		protected RuntimeException(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
	}
}
