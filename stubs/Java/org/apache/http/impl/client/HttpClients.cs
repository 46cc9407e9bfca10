// Stand-in for Apache HttpClient 4.x (org.apache.http.impl.client): client factory, builder and basic auth stores.
using System.Collections.Generic;
using org.apache.http.auth;
using org.apache.http.client;

namespace org.apache.http.impl.client
{
	public class HttpClients : java.lang.Object
	{
		private HttpClients()
		{
		}

		public static HttpClientBuilder custom() => new HttpClientBuilder();
	}

	public class HttpClientBuilder : java.lang.Object
	{
		private org.apache.http.conn.HttpClientConnectionManager connectionManager;

		internal HttpClientBuilder()
		{
		}

		public HttpClientBuilder setConnectionManager(org.apache.http.conn.HttpClientConnectionManager connectionManager)
		{
			this.connectionManager = connectionManager;
			return this;
		}

		/// <summary>
		/// Any manager other than a PoolingHttpClientConnectionManager is ignored here, whereas the
		/// library's builder uses whichever manager it is given.
		/// </summary>
		public CloseableHttpClient build()
		{
			org.apache.http.impl.conn.PoolingHttpClientConnectionManager pool = connectionManager as org.apache.http.impl.conn.PoolingHttpClientConnectionManager
				?? new org.apache.http.impl.conn.PoolingHttpClientConnectionManager();
			return new InternalHttpClient(pool.getMaxPerServer());
		}
	}

	/// <summary>
	/// Lookup returns the newest covering entry, where the library tries an exact scope match first
	/// and then the best-scoring one.
	/// </summary>
	public class BasicCredentialsProvider : java.lang.Object, CredentialsProvider
	{
		private readonly List<KeyValuePair<AuthScope, Credentials>> entries = new List<KeyValuePair<AuthScope, Credentials>>();

		public BasicCredentialsProvider()
		{
		}

		public void setCredentials(AuthScope authscope, Credentials credentials)
		{
			lock (entries)
			{
				entries.Insert(0, new KeyValuePair<AuthScope, Credentials>(authscope, credentials));
			}
		}

		// The most recently set credentials whose scope covers the given one, or null.
		public Credentials getCredentials(AuthScope authscope)
		{
			lock (entries)
			{
				foreach (KeyValuePair<AuthScope, Credentials> entry in entries)
				{
					if (entry.Key.covers(authscope))
					{
						return entry.Value;
					}
				}
			}
			return null;
		}
	}

	public class BasicAuthCache : java.lang.Object, AuthCache
	{
		private readonly Dictionary<string, AuthScheme> schemes = new Dictionary<string, AuthScheme>();

		public BasicAuthCache()
		{
		}

		public void put(HttpHost host, AuthScheme authScheme)
		{
			lock (schemes)
			{
				schemes[key(host)] = authScheme;
			}
		}

		public AuthScheme get(HttpHost host)
		{
			lock (schemes)
			{
				return schemes.TryGetValue(key(host), out AuthScheme scheme) ? scheme : null;
			}
		}

		// Hosts are equal by scheme, host name (ignoring case) and effective port.
		private static string key(HttpHost host) =>
			host.getSchemeName() + "://" + host.getHostName().ToLowerInvariant() + ":" + host.getEffectivePort();
	}
}
