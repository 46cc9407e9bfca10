// Stand-in for Apache HttpCore 4.x (org.apache.http): host, message and entity interfaces.
namespace org.apache.http
{
	/// <summary>
	/// Defines no equals or hashCode, unlike HttpClient's HttpHost, which compares scheme,
	/// lower-cased host name and port.
	/// </summary>
	public sealed class HttpHost : java.lang.Object
	{
		private readonly string hostname;
		private readonly int port;
		private readonly string schemeName;

		public HttpHost(string hostname, int port, string scheme)
		{
			if (hostname == null)
			{
				throw new java.lang.IllegalArgumentException("Host name may not be null");
			}
			this.hostname = hostname;
			this.port = port;
			schemeName = scheme == null ? "http" : scheme.ToLowerInvariant();
		}

		public string getHostName() => hostname;

		public int getPort() => port;

		internal string getSchemeName() => schemeName;

		// The port a connection really uses: the explicit one, else the scheme default.
		internal int getEffectivePort() => port >= 0 ? port : schemeName == "https" ? 443 : 80;

		public string toURI() => port == -1 ? schemeName + "://" + hostname : schemeName + "://" + hostname + ":" + port;

		public override string toString() => toURI();
	}

	public interface HttpRequest
	{
	}

	public interface HttpResponse
	{
		StatusLine getStatusLine();

		HttpEntity getEntity();

		Header getFirstHeader(string name);
	}

	public interface StatusLine
	{
		int getStatusCode();
	}

	public interface HttpEntity
	{
		java.io.InputStream getContent();
	}

	public interface Header
	{
		string getValue();
	}

	public interface NameValuePair
	{
		string getName();

		string getValue();
	}
}
