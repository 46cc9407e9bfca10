// Stand-in for Apache HttpClient 4.x (org.apache.http.client): client, credentials provider and auth cache interfaces.
namespace org.apache.http.client
{
	public interface HttpClient
	{
		HttpResponse execute(HttpHost target, HttpRequest request, org.apache.http.protocol.HttpContext context);
	}

	public interface CredentialsProvider
	{
		void setCredentials(auth.AuthScope authscope, auth.Credentials credentials);

		auth.Credentials getCredentials(auth.AuthScope authscope);
	}

	public interface AuthCache
	{
		void put(HttpHost host, auth.AuthScheme authScheme);

		auth.AuthScheme get(HttpHost host);
	}
}
