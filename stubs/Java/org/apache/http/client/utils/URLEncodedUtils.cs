// Stand-in for Apache HttpClient 4.x (org.apache.http.client.utils.URLEncodedUtils): form encoding of name/value pairs.
using System.Text;

namespace org.apache.http.client.utils
{
	public class URLEncodedUtils : java.lang.Object
	{
		private URLEncodedUtils()
		{
		}

		// "a=1&b=x+y&c": a null value gives the bare name.
		public static string format(java.util.List parameters, string charset) => format(parameters, Charsets.forName(charset ?? "UTF-8"));

		internal static string format(java.util.List parameters, Encoding encoding)
		{
			StringBuilder result = new StringBuilder();
			java.util.Iterator iterator = parameters.iterator();
			while (iterator.hasNext())
			{
				NameValuePair pair = (NameValuePair)iterator.next();
				if (result.Length > 0)
				{
					result.Append('&');
				}
				encode(result, pair.getName(), encoding);
				if (pair.getValue() != null)
				{
					result.Append('=');
					encode(result, pair.getValue(), encoding);
				}
			}
			return result.ToString();
		}

		// Keeps A-Z a-z 0-9 - _ . *, turns a space into '+' and everything else into upper-case %XX bytes.
		private static void encode(StringBuilder result, string text, Encoding encoding)
		{
			foreach (byte b in encoding.GetBytes(text))
			{
				char c = (char)b;
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '*')
				{
					result.Append(c);
				}
				else if (c == ' ')
				{
					result.Append('+');
				}
				else
				{
					result.Append('%').Append(b.ToString("X2"));
				}
			}
		}
	}
}
