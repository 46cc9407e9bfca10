// Stand-in for java.lang (Java class library, as the IKVM runtime supplied it): String, as static helpers over System.String.
namespace java.lang
{
	public static class String
	{
		public static string valueOf(object o) => o == null ? "null" : Object.instancehelper_toString(o);

		public static char instancehelper_charAt(string s, int index)
		{
			if (index < 0 || index >= NotNull(s).Length)
				throw new StringIndexOutOfBoundsException("index " + index + ", length " + s.Length);
			return s[index];
		}

		// Compares with each char folded to upper case and then lower case, as Java does.
		public static int instancehelper_compareToIgnoreCase(string s, string other)
		{
			NotNull(s);
			NotNull(other);
			int n = global::System.Math.Min(s.Length, other.Length);
			for (int i = 0; i < n; i++)
			{
				char a = s[i];
				char b = other[i];
				if (a == b)
					continue;
				a = char.ToLowerInvariant(char.ToUpperInvariant(a));
				b = char.ToLowerInvariant(char.ToUpperInvariant(b));
				if (a != b)
					return a - b;
			}
			return s.Length - other.Length;
		}

		public static string instancehelper_concat(string s, string other) => NotNull(s) + NotNull(other);

		public static bool instancehelper_contains(string s, string sequence) => NotNull(s).Contains(NotNull(sequence), global::System.StringComparison.Ordinal);

		public static bool instancehelper_equals(string s, object o) => NotNull(s).Equals(o as string, global::System.StringComparison.Ordinal);

		public static bool instancehelper_equalsIgnoreCase(string s, string other) =>
			other != null && instancehelper_compareToIgnoreCase(s, other) == 0;

		public static int instancehelper_indexOf(string s, string str) => NotNull(s).IndexOf(NotNull(str), global::System.StringComparison.Ordinal);

		public static bool instancehelper_isEmpty(string s) => NotNull(s).Length == 0;

		public static int instancehelper_lastIndexOf(string s, string str)
		{
			NotNull(s);
			return NotNull(str).Length == 0 ? s.Length : s.LastIndexOf(str, global::System.StringComparison.Ordinal);
		}

		public static int instancehelper_lastIndexOf(string s, int ch)
		{
			NotNull(s);
			if (ch >= char.MinValue && ch <= char.MaxValue)
				return s.LastIndexOf((char)ch);
			return ch >= 0x10000 && ch <= 0x10FFFF ? s.LastIndexOf(char.ConvertFromUtf32(ch), global::System.StringComparison.Ordinal) : -1;
		}

		public static int instancehelper_length(string s) => NotNull(s).Length;

		public static string instancehelper_replace(string s, char oldChar, char newChar) => NotNull(s).Replace(oldChar, newChar);

		// Java regex and Java replacement syntax ("$1", "${name}", "\$" for a literal).
		public static string instancehelper_replaceAll(string s, string regex, string replacement)
		{
			NotNull(s);
			var pattern = java.util.regex.Pattern.Compile(regex);
			return pattern.Replace(s, ToNetReplacement(NotNull(replacement), pattern.GetGroupNumbers().Length - 1));
		}

		// Java split with limit 0: leading empty strings stay, trailing ones are removed, no match gives the input.
		public static string[] instancehelper_split(string s, string regex)
		{
			NotNull(s);
			var parts = new global::System.Collections.Generic.List<string>();
			int index = 0;
			for (var m = java.util.regex.Pattern.Compile(regex).Match(s); m.Success; m = m.NextMatch())
			{
				if (m.Index == 0 && m.Length == 0)
					continue;
				parts.Add(s.Substring(index, m.Index - index));
				index = m.Index + m.Length;
			}
			if (parts.Count == 0)
				return new[] { s };
			parts.Add(s.Substring(index));
			int count = parts.Count;
			while (count > 0 && parts[count - 1].Length == 0)
				count--;
			return parts.GetRange(0, count).ToArray();
		}

		public static bool instancehelper_startsWith(string s, string prefix) => NotNull(s).StartsWith(NotNull(prefix), global::System.StringComparison.Ordinal);

		public static string instancehelper_substring(string s, int beginIndex) => instancehelper_substring(s, beginIndex, NotNull(s).Length);

		public static string instancehelper_substring(string s, int beginIndex, int endIndex)
		{
			if (beginIndex < 0 || endIndex > NotNull(s).Length || beginIndex > endIndex)
				throw new StringIndexOutOfBoundsException("begin " + beginIndex + ", end " + endIndex + ", length " + s.Length);
			return s.Substring(beginIndex, endIndex - beginIndex);
		}

		// The default locale is en_US, whose case mapping is the invariant one.
		public static string instancehelper_toLowerCase(string s) => NotNull(s).ToLowerInvariant();

		// Removes every char <= U+0020 from both ends, control characters included.
		public static string instancehelper_trim(string s)
		{
			int start = 0;
			int end = NotNull(s).Length;
			while (start < end && s[start] <= ' ')
				start++;
			while (end > start && s[end - 1] <= ' ')
				end--;
			return start == 0 && end == s.Length ? s : s.Substring(start, end - start);
		}

		private static string NotNull(string s) => s ?? throw new NullPointerException();

		private static string ToNetReplacement(string replacement, int groupCount)
		{
			var result = new global::System.Text.StringBuilder();
			for (int i = 0; i < replacement.Length; i++)
			{
				char c = replacement[i];
				if (c == '\\')
				{
					if (++i == replacement.Length)
						throw new IllegalArgumentException("character to be escaped is missing");
					result.Append(replacement[i] == '$' ? "$$" : replacement[i].ToString());
				}
				else if (c == '$')
				{
					if (++i == replacement.Length)
						throw new IllegalArgumentException("Illegal group reference: group index is missing");
					if (replacement[i] == '{')
					{
						int close = replacement.IndexOf('}', i);
						if (close < 0)
							throw new IllegalArgumentException("named capturing group is missing trailing '}'");
						// Passed on as .NET's ${name}, which stays literal text when no such group
						// exists, where Java throws IllegalArgumentException.
						result.Append('$').Append(replacement, i, close - i + 1);
						i = close;
					}
					else if (replacement[i] >= '0' && replacement[i] <= '9')
					{
						int group = replacement[i] - '0';
						if (group > groupCount)
							throw new IndexOutOfBoundsException("No group " + group);
						while (i + 1 < replacement.Length && replacement[i + 1] >= '0' && replacement[i + 1] <= '9'
							&& group * 10 + (replacement[i + 1] - '0') <= groupCount)
							group = group * 10 + (replacement[++i] - '0');
						result.Append("${").Append(group).Append('}');
					}
					else
					{
						throw new IllegalArgumentException("Illegal group reference");
					}
				}
				else
				{
					result.Append(c);
				}
			}
			return result.ToString();
		}
	}
}
