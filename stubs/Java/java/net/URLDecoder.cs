// Stand-in for java.net (Java class library, as the IKVM runtime supplied it): URLDecoder.
namespace java.net
{
	public static class URLDecoder
	{
		// "+" becomes a space and runs of "%xx" are decoded as bytes in the given charset; bad escapes throw IllegalArgumentException.
		public static string decode(string s, string enc)
		{
			if (s == null || enc == null)
				throw new java.lang.NullPointerException();
			// Java throws UnsupportedEncodingException, a subclass of IOException, for both an
			// empty and an unknown charset name; this stub throws plain IOException with the same
			// messages.
			if (enc.Length == 0)
				throw new java.io.IOException("URLDecoder: empty string enc parameter");
			global::System.Text.Encoding encoding;
			try
			{
				encoding = global::System.Text.Encoding.GetEncoding(enc);
			}
			catch (global::System.Exception e) when (e is global::System.ArgumentException || e is global::System.NotSupportedException)
			{
				throw new java.io.IOException(enc);
			}

			var result = new global::System.Text.StringBuilder(s.Length);
			var bytes = new global::System.Collections.Generic.List<byte>();
			int i = 0;
			while (i < s.Length)
			{
				char c = s[i];
				if (c == '+')
				{
					result.Append(' ');
					i++;
				}
				else if (c == '%')
				{
					bytes.Clear();
					while (i + 2 < s.Length && s[i] == '%')
					{
						int v;
						try
						{
							v = (int)java.lang.Long.parse(s.Substring(i + 1, 2), 16, int.MinValue, int.MaxValue);
						}
						catch (java.lang.NumberFormatException e)
						{
							throw new java.lang.IllegalArgumentException("URLDecoder: Illegal hex characters in escape (%) pattern - " + e.getMessage());
						}
						if (v < 0)
							throw new java.lang.IllegalArgumentException("URLDecoder: Illegal hex characters in escape (%) pattern - negative value");
						bytes.Add((byte)v);
						i += 3;
					}
					if (i < s.Length && s[i] == '%')
						throw new java.lang.IllegalArgumentException("URLDecoder: Incomplete trailing escape (%) pattern");
					result.Append(encoding.GetString(bytes.ToArray()));
				}
				else
				{
					result.Append(c);
					i++;
				}
			}
			return result.ToString();
		}
	}
}
