// Stand-in for Apache HttpClient 4.x (org.apache.http.client.protocol.HttpClientContext): per-request auth state.
namespace org.apache.http.client.protocol
{
	/// <summary>
	/// Holds only two fields, unlike the library's context, which is an attribute map of any
	/// values.
	/// </summary>
	public class HttpClientContext : java.lang.Object, org.apache.http.protocol.HttpContext
	{
		private CredentialsProvider credentialsProvider;
		private AuthCache authCache;

		private HttpClientContext()
		{
		}

		public static HttpClientContext create() => new HttpClientContext();

		public void setCredentialsProvider(CredentialsProvider credentialsProvider)
		{
			this.credentialsProvider = credentialsProvider;
		}

		internal CredentialsProvider getCredentialsProvider() => credentialsProvider;

		public void setAuthCache(AuthCache authCache)
		{
			this.authCache = authCache;
		}

		internal AuthCache getAuthCache() => authCache;
	}
}
