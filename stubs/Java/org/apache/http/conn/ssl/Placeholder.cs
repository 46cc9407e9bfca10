// Stand-in for Apache HttpClient 4.x (org.apache.http.conn.ssl): the namespace is imported but none of its types is used.
namespace org.apache.http.conn.ssl
{
	internal static class Placeholder
	{
	}
}
