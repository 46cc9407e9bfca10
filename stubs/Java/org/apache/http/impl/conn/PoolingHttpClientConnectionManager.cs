// Stand-in for Apache HttpClient 4.x (org.apache.http.impl.conn.PoolingHttpClientConnectionManager): pool limits.
namespace org.apache.http.impl.conn
{
	public class PoolingHttpClientConnectionManager : java.lang.Object, org.apache.http.conn.HttpClientConnectionManager
	{
		private int maxTotal = 20;
		private int defaultMaxPerRoute = 2;

		public PoolingHttpClientConnectionManager()
		{
		}

		public void setMaxTotal(int max)
		{
			maxTotal = max;
		}

		public void setDefaultMaxPerRoute(int max)
		{
			defaultMaxPerRoute = max;
		}

		// The limit for one server, as SocketsHttpHandler.MaxConnectionsPerServer takes it.
		internal int getMaxPerServer() => global::System.Math.Max(1, global::System.Math.Min(maxTotal, defaultMaxPerRoute));
	}
}
