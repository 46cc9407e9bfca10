// Stand-in for java.lang (Java class library, as the IKVM runtime supplied it): System.
namespace java.lang
{
	public static class System
	{
		private static readonly global::System.Collections.Generic.Dictionary<string, string> properties =
			new global::System.Collections.Generic.Dictionary<string, string>();

		public static readonly java.io.PrintStream @out = new java.io.PrintStream(global::System.Console.Out);

		// Null when the variable is not set.
		public static string getenv(string name) => global::System.Environment.GetEnvironmentVariable(name ?? throw new NullPointerException());

		// Records the property and returns its previous value; nothing in .NET reads these properties.
		public static string setProperty(string key, string value)
		{
			if (key == null || value == null)
				throw new NullPointerException();
			lock (properties)
			{
				properties.TryGetValue(key, out string previous);
				properties[key] = value;
				return previous;
			}
		}

		public static long currentTimeMillis() => global::System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
	}
}
