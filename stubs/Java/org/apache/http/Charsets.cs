// Stand-in for Apache HttpCore 4.x (org.apache.http): charset lookup shared by the HTTP stand-ins (internal).
using System.Text;

namespace org.apache.http
{
	internal static class Charsets
	{
		// Java's Charset.forName: an unknown name is an IllegalArgumentException (UnsupportedCharsetException).
		internal static Encoding forName(string name)
		{
			try
			{
				Encoding encoding = Encoding.GetEncoding(name);
				return encoding is UTF8Encoding ? new UTF8Encoding(false) : encoding;
			}
			catch (global::System.ArgumentException)
			{
				throw new java.lang.IllegalArgumentException(name);
			}
		}

		// Java's canonical charset name, e.g. "UTF-8" for "utf-8".
		internal static string canonicalName(Encoding encoding) => encoding.WebName.ToUpperInvariant();

		// The charset parameter of a Content-Type value, or null.
		internal static Encoding ofContentType(string contentType)
		{
			if (contentType == null)
			{
				return null;
			}
			foreach (string parameter in contentType.Split(';'))
			{
				string[] pair = parameter.Split('=', 2);
				if (pair.Length == 2 && pair[0].Trim().Equals("charset", global::System.StringComparison.OrdinalIgnoreCase))
				{
					try
					{
						return forName(pair[1].Trim().Trim('"'));
					}
					catch (java.lang.IllegalArgumentException)
					{
						return null;
					}
				}
			}
			return null;
		}
	}
}
