// Stand-in for java.net (Java class library, as the IKVM runtime supplied it): URL, parsed as Java does (not System.Uri).
namespace java.net
{
	public sealed class URL : java.lang.Object
	{
		/// <summary>
		/// Only these protocols parse here. java.net.URL also has built-in handlers such as mailto,
		/// which this stub rejects as an unknown protocol. Java's jar handler also applies its own
		/// rules (an absolute jar spec needs "!/"), whereas here jar goes through the generic
		/// parsing below.
		/// </summary>
		private static readonly string[] protocols = { "http", "https", "ftp", "file", "jar" };

		private string protocol;
		private string authority;
		private string host;
		private int port = -1;
		private string path;
		private string query;
		private string @ref;

		public URL(string spec) : this(null, spec) { }

		// Resolves spec against context the way java.net.URL does: raw characters are kept, "." and ".." are
		// resolved only in relative paths, and a ".." that climbs above the root stays in the path.
		public URL(URL context, string spec)
		{
			string original = spec;
			try
			{
				Parse(context, spec ?? throw new java.lang.NullPointerException());
			}
			catch (MalformedURLException)
			{
				throw;
			}
			catch (java.lang.Exception e)
			{
				// Java's constructor also sets the caught exception as the cause of the
				// MalformedURLException; this stub passes on only its message.
				throw new MalformedURLException(e.getMessage());
			}
			if (protocol == null)
				throw new MalformedURLException("no protocol: " + original);
		}

		// -1 when the URL names no port.
		public int getPort() => port;

		public string getProtocol() => protocol;

		public string getHost() => host;

		public string getPath() => path;

		public override string toString()
		{
			var text = new global::System.Text.StringBuilder(protocol).Append(':');
			if (!string.IsNullOrEmpty(authority))
				text.Append("//").Append(authority);
			text.Append(path);
			if (query != null)
				text.Append('?').Append(query);
			if (@ref != null)
				text.Append('#').Append(@ref);
			return text.ToString();
		}

		private void Parse(URL context, string spec)
		{
			int limit = spec.Length;
			while (limit > 0 && spec[limit - 1] <= ' ')
				limit--;
			int start = 0;
			while (start < limit && spec[start] <= ' ')
				start++;
			if (string.Compare(spec, start, "url:", 0, 4, global::System.StringComparison.OrdinalIgnoreCase) == 0)
				start += 4;

			string newProtocol = null;
			bool isRef = start < spec.Length && spec[start] == '#';
			for (int i = start; !isRef && i < limit && spec[i] != '/'; i++)
			{
				if (spec[i] == ':')
				{
					string candidate = spec.Substring(start, i - start).ToLowerInvariant();
					if (IsValidProtocol(candidate))
					{
						newProtocol = candidate;
						start = i + 1;
					}
					break;
				}
			}

			protocol = newProtocol;
			bool isRelative = false;
			if (context != null && (newProtocol == null || newProtocol == context.protocol))
			{
				if (context.path != null && context.path.StartsWith("/", global::System.StringComparison.Ordinal))
					newProtocol = null;
				if (newProtocol == null)
				{
					protocol = context.protocol;
					authority = context.authority;
					host = context.host;
					port = context.port;
					path = context.path;
					isRelative = true;
				}
			}
			if (protocol == null)
				return;
			if (global::System.Array.IndexOf(protocols, protocol) < 0)
				throw new MalformedURLException("unknown protocol: " + protocol);

			int hash = spec.IndexOf('#', start);
			if (hash >= 0 && hash < limit)
			{
				@ref = spec.Substring(hash + 1, limit - hash - 1);
				limit = hash;
			}
			if (isRelative && start == limit)
			{
				query = context.query;
				if (@ref == null)
					@ref = context.@ref;
			}
			ParseUrl(spec, start, limit);
		}

		private void ParseUrl(string spec, int start, int limit)
		{
			bool isRelPath = false;
			bool queryOnly = false;
			if (start < limit)
			{
				int queryStart = spec.IndexOf('?');
				queryOnly = queryStart == start;
				if (queryStart != -1 && queryStart < limit)
				{
					query = spec.Substring(queryStart + 1, limit - queryStart - 1);
					limit = queryStart;
					spec = spec.Substring(0, queryStart);
				}
			}

			bool isUncName = start <= limit - 4 && spec[start] == '/' && spec[start + 1] == '/' && spec[start + 2] == '/' && spec[start + 3] == '/';
			if (!isUncName && start <= limit - 2 && spec[start] == '/' && spec[start + 1] == '/')
			{
				start += 2;
				int end = spec.IndexOf('/', start);
				if (end < 0 || end > limit)
				{
					end = spec.IndexOf('?', start);
					if (end < 0 || end > limit)
						end = limit;
				}
				host = authority = spec.Substring(start, end - start);
				int at = authority.IndexOf('@');
				if (at != -1)
					host = at != authority.LastIndexOf('@') ? null : authority.Substring(at + 1);
				if (host != null)
					ParseHostAndPort();
				else
					host = "";
				if (port < -1)
					throw new java.lang.IllegalArgumentException("Invalid port number :" + port);
				start = end;
				if (authority.Length > 0)
					path = "";
			}
			if (host == null)
				host = "";

			if (start < limit)
			{
				if (spec[start] == '/')
				{
					path = spec.Substring(start, limit - start);
				}
				else if (!string.IsNullOrEmpty(path))
				{
					isRelPath = true;
					int slash = path.LastIndexOf('/');
					string separator = slash == -1 && authority != null ? "/" : "";
					path = path.Substring(0, slash + 1) + separator + spec.Substring(start, limit - start);
				}
				else
				{
					path = (authority != null ? "/" : "") + spec.Substring(start, limit - start);
				}
			}
			else if (queryOnly && path != null)
			{
				int slash = path.LastIndexOf('/');
				path = path.Substring(0, global::System.Math.Max(slash, 0)) + "/";
			}
			if (path == null)
				path = "";
			if (isRelPath)
				path = Normalize(path);
		}

		// host is "name", "name:port", "[v6]" or "[v6]:port"; an explicit port may be -1, as Java accepts it.
		private void ParseHostAndPort()
		{
			port = -1;
			int colon;
			if (host.Length > 0 && host[0] == '[')
			{
				// Java also requires at least two characters between the brackets and checks that
				// they form a valid IPv6 literal, throwing "Invalid host" otherwise; this stub
				// only checks that a "]" is present.
				int close = host.IndexOf(']');
				if (close < 0)
					throw new java.lang.IllegalArgumentException("Invalid host: " + host);
				colon = close + 1 < host.Length && host[close + 1] == ':' ? close + 1 : -1;
				if (colon < 0 && close + 1 < host.Length)
					throw new java.lang.IllegalArgumentException("Invalid authority field: " + authority);
			}
			else
			{
				colon = host.IndexOf(':');
			}
			if (colon >= 0)
			{
				if (host.Length > colon + 1)
					port = java.lang.Integer.parseInt(host.Substring(colon + 1));
				host = host.Substring(0, colon);
			}
		}

		private static string Normalize(string path)
		{
			int i;
			while ((i = path.IndexOf("/./", global::System.StringComparison.Ordinal)) >= 0)
				path = path.Substring(0, i) + path.Substring(i + 2);

			i = 0;
			while ((i = path.IndexOf("/../", i, global::System.StringComparison.Ordinal)) >= 0)
			{
				int limit;
				if (i > 0 && (limit = path.LastIndexOf('/', i - 1)) >= 0 && path.IndexOf("/../", limit, global::System.StringComparison.Ordinal) != 0)
				{
					path = path.Substring(0, limit) + path.Substring(i + 3);
					i = 0;
				}
				else
				{
					i += 3;
				}
			}

			while (path.EndsWith("/..", global::System.StringComparison.Ordinal))
			{
				i = path.IndexOf("/..", global::System.StringComparison.Ordinal);
				int limit = i > 0 ? path.LastIndexOf('/', i - 1) : -1;
				if (limit < 0)
					break;
				path = path.Substring(0, limit + 1);
			}

			if (path.StartsWith("./", global::System.StringComparison.Ordinal) && path.Length > 2)
				path = path.Substring(2);
			if (path.EndsWith("/.", global::System.StringComparison.Ordinal))
				path = path.Substring(0, path.Length - 1);
			return path;
		}

		private static bool IsValidProtocol(string protocol)
		{
			if (protocol.Length < 1 || !IsAsciiLetter(protocol[0]))
				return false;
			foreach (char c in protocol)
			{
				if (!IsAsciiLetter(c) && !(c >= '0' && c <= '9') && c != '.' && c != '+' && c != '-')
					return false;
			}
			return true;
		}

		private static bool IsAsciiLetter(char c) => (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
	}
}
