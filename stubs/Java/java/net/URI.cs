// Stand-in for java.net (Java class library, as the IKVM runtime supplied it): URI, validated as RFC 2396 like Java.
namespace java.net
{
	/// <summary>
	/// Equality and hashCode come from Object by reference here, so two URIs from the same text are
	/// unequal, unlike Java, which compares their components.
	/// </summary>
	public sealed class URI : java.lang.Object
	{
		private const string Mark = "-_.!~*'()";
		private const string SchemeChars = "+-.";
		private const string UricChars = Mark + ";/?:@&=+$,[]";
		private const string PathChars = Mark + ":@&=+$,;/";
		private const string AuthorityChars = Mark + "$,;:@&=+[]";

		private readonly string input;
		private string scheme;
		private string authority;
		private string path;
		private string query;
		private string fragment;

		// Throws URISyntaxException for characters Java rejects (spaces, backslashes, bad "%" escapes, ...).
		public URI(string str)
		{
			input = str ?? throw new java.lang.NullPointerException();
			Parse();
		}

		public static URI create(string str)
		{
			try
			{
				return new URI(str);
			}
			catch (URISyntaxException e)
			{
				throw new java.lang.IllegalArgumentException(e.getMessage(), e);
			}
		}

		public string getScheme() => scheme;

		public bool isAbsolute() => scheme != null;

		public bool isOpaque() => path == null;

		// The decoded components; null when absent.
		public string getAuthority() => Decode(authority);

		public string getPath() => Decode(path);

		public string getQuery() => Decode(query);

		public string getFragment() => Decode(fragment);

		public override string toString() => input;

		private void Parse()
		{
			int n = input.Length;
			int p = Scan(0, n, "/?#", ':');
			if (p >= 0 && p < n && input[p] == ':')
			{
				if (p == 0)
					throw Fail("Expected scheme name", 0);
				if (!IsAlpha(input[0]))
					throw Fail("Illegal character in scheme name", 0);
				CheckChars(1, p, SchemeChars, false, "scheme name");
				scheme = input.Substring(0, p);
				p++;
				if (p < n && input[p] == '/')
				{
					p = ParseHierarchical(p, n);
				}
				else
				{
					int q = Scan(p, n, "", '#');
					if (q <= p)
						throw Fail("Expected scheme-specific part", p);
					CheckChars(p, q, UricChars, true, "opaque part");
					p = q;
				}
			}
			else
			{
				p = ParseHierarchical(0, n);
			}
			if (p < n && input[p] == '#')
			{
				CheckChars(p + 1, n, UricChars, true, "fragment");
				fragment = input.Substring(p + 1);
				p = n;
			}
			if (p < n)
				throw Fail("Expected end of URI", p);
		}

		private int ParseHierarchical(int start, int n)
		{
			int p = start;
			if (p + 1 < n && input[p] == '/' && input[p + 1] == '/')
			{
				p += 2;
				int q = Scan(p, n, "", "/?#");
				if (q > p)
				{
					CheckChars(p, q, AuthorityChars, true, "authority");
					// Kept as one string; Java also parses a server-based authority into user
					// info, host and port and offers getHost and getPort, which this stub lacks.
					authority = input.Substring(p, q - p);
					p = q;
				}
				else if (q >= n)
				{
					throw Fail("Expected authority", p);
				}
			}
			int end = Scan(p, n, "", "?#");
			CheckChars(p, end, PathChars, true, "path");
			path = input.Substring(p, end - p);
			p = end;
			if (p < n && input[p] == '?')
			{
				p++;
				end = Scan(p, n, "", '#');
				CheckChars(p, end, UricChars, true, "query");
				query = input.Substring(p, end - p);
				p = end;
			}
			return p;
		}

		// The index of the first char of stops at or after start, or n; -1 if a char of errors comes first.
		private int Scan(int start, int n, string errors, string stops)
		{
			for (int p = start; p < n; p++)
			{
				if (errors.IndexOf(input[p]) >= 0)
					return -1;
				if (stops.IndexOf(input[p]) >= 0)
					return p;
			}
			return n;
		}

		private int Scan(int start, int n, string errors, char stop) => Scan(start, n, errors, stop.ToString());

		private void CheckChars(int start, int end, string allowed, bool escapedAndOther, string what)
		{
			for (int p = start; p < end; p++)
			{
				char c = input[p];
				if (IsAlpha(c) || (c >= '0' && c <= '9') || allowed.IndexOf(c) >= 0)
					continue;
				if (escapedAndOther && c == '%')
				{
					if (p + 2 < end && IsHex(input[p + 1]) && IsHex(input[p + 2]))
					{
						p += 2;
						continue;
					}
					throw Fail("Malformed escape pair", p);
				}
				if (escapedAndOther && c > 128 && !char.IsControl(c) && !IsSpaceChar(c))
					continue;
				throw Fail("Illegal character in " + what, p);
			}
		}

		private URISyntaxException Fail(string reason, int index) => new URISyntaxException(input, reason, index);

		private static bool IsAlpha(char c) => (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');

		private static bool IsHex(char c) => (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');

		private static bool IsSpaceChar(char c)
		{
			var category = char.GetUnicodeCategory(c);
			return category == global::System.Globalization.UnicodeCategory.SpaceSeparator
				|| category == global::System.Globalization.UnicodeCategory.LineSeparator
				|| category == global::System.Globalization.UnicodeCategory.ParagraphSeparator;
		}

		// Percent-escapes are decoded as UTF-8; invalid sequences become U+FFFD, as in Java.
		private static string Decode(string s)
		{
			if (s == null || s.IndexOf('%') < 0)
				return s;
			var result = new global::System.Text.StringBuilder(s.Length);
			var bytes = new global::System.Collections.Generic.List<byte>();
			for (int i = 0; i < s.Length;)
			{
				if (s[i] != '%')
				{
					result.Append(s[i++]);
					continue;
				}
				bytes.Clear();
				// Every '%' was checked to start a complete escape.
				while (i < s.Length && s[i] == '%')
				{
					bytes.Add(global::System.Convert.ToByte(s.Substring(i + 1, 2), 16));
					i += 3;
				}
				result.Append(global::System.Text.Encoding.UTF8.GetString(bytes.ToArray()));
			}
			return result.ToString();
		}
	}
}
