// Stand-in for Apache HttpClient 4.x (org.apache.http.conn.HttpClientConnectionManager): connection manager interface.
namespace org.apache.http.conn
{
	public interface HttpClientConnectionManager
	{
	}
}
