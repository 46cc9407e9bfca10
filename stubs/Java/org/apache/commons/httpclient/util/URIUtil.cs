// Stand-in for Apache Commons HttpClient 3.x (org.apache.commons.httpclient.util.URIUtil): query escaping of whole URLs.
using System.Text;

namespace org.apache.commons.httpclient.util
{
	public class URIUtil : java.lang.Object
	{
		private URIUtil()
		{
		}

		public static string encodeQuery(string unescaped) => encodeQuery(unescaped, "UTF-8");

		// Escapes, as upper-case %XX bytes in charset, every character outside
		// A-Z a-z 0-9 - _ . ! ~ * ' ( ) ; / ? : @ & = + $ , (so '%', '#', space and non-ASCII are escaped).
		public static string encodeQuery(string unescaped, string charset)
		{
			Encoding encoding = org.apache.http.Charsets.forName(charset ?? "UTF-8");
			StringBuilder result = new StringBuilder(unescaped.Length);
			int i = 0;
			while (i < unescaped.Length)
			{
				if (isAllowed(unescaped[i]))
				{
					result.Append(unescaped[i++]);
					continue;
				}
				int start = i;
				while (i < unescaped.Length && !isAllowed(unescaped[i]))
				{
					i++;
				}
				foreach (byte b in encoding.GetBytes(unescaped.Substring(start, i - start)))
				{
					result.Append('%').Append(b.ToString("X2"));
				}
			}
			return result.ToString();
		}

		private static bool isAllowed(char c) =>
			(c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || "-_.!~*'();/?:@&=+$,".IndexOf(c) >= 0;
	}
}
