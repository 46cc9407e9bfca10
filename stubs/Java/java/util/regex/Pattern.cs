// Stand-in for java.util.regex (Java class library, as the IKVM runtime supplied it): Pattern.
namespace java.util.regex
{
	public sealed class Pattern : java.lang.Object
	{
		private static readonly global::System.Collections.Concurrent.ConcurrentDictionary<string, global::System.Text.RegularExpressions.Regex> cache =
			new global::System.Collections.Concurrent.ConcurrentDictionary<string, global::System.Text.RegularExpressions.Regex>();

		private Pattern() { }

		// Java's quoting: "\Q...\E", with each embedded "\E" written as "\E\\E\Q".
		public static string quote(string s) => "\\Q" + s.Replace("\\E", "\\E\\\\E\\Q") + "\\E";

		// Compiles a Java regex as a .NET one. The syntax the project uses is shared except \Q...\E, translated here.
		internal static global::System.Text.RegularExpressions.Regex Compile(string regex)
		{
			if (regex == null)
				throw new java.lang.NullPointerException();
			return cache.GetOrAdd(regex, r =>
			{
				try
				{
					return new global::System.Text.RegularExpressions.Regex(Translate(r));
				}
				catch (global::System.ArgumentException e)
				{
					throw new java.lang.IllegalArgumentException(e.Message);
				}
			});
		}

		private static string Translate(string regex)
		{
			var result = new global::System.Text.StringBuilder();
			int i = 0;
			while (i < regex.Length)
			{
				if (regex[i] == '\\' && i + 1 < regex.Length && regex[i + 1] == 'Q')
				{
					int end = regex.IndexOf("\\E", i + 2, global::System.StringComparison.Ordinal);
					if (end < 0)
						end = regex.Length;
					result.Append(global::System.Text.RegularExpressions.Regex.Escape(regex.Substring(i + 2, end - i - 2)));
					i = end + 2;
				}
				else if (regex[i] == '\\' && i + 1 < regex.Length)
				{
					result.Append(regex, i, 2);
					i += 2;
				}
				else
				{
					result.Append(regex[i]);
					i++;
				}
			}
			return result.ToString();
		}
	}
}
