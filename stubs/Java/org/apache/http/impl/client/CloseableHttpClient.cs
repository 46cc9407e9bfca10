// Stand-in for Apache HttpClient 4.x (org.apache.http.impl.client.CloseableHttpClient): the client the builder makes.
using org.apache.http.client.methods;
using org.apache.http.protocol;

namespace org.apache.http.impl.client
{
	public abstract class CloseableHttpClient : java.lang.Object, org.apache.http.client.HttpClient
	{
		internal CloseableHttpClient()
		{
		}

		// Sends the request and returns whatever status comes back; transport failures are java.io.IOException.
		public abstract CloseableHttpResponse execute(HttpHost target, HttpRequest request, HttpContext context);

		HttpResponse org.apache.http.client.HttpClient.execute(HttpHost target, HttpRequest request, HttpContext context) => execute(target, request, context);
	}
}
