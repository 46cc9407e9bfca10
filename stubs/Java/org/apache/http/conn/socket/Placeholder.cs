// Stand-in for Apache HttpClient 4.x (org.apache.http.conn.socket): the namespace is imported but none of its types is used.
namespace org.apache.http.conn.socket
{
	internal static class Placeholder
	{
	}
}
