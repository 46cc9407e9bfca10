// Stand-in for Apache HttpClient 4.x (org.apache.http.cookie): the namespace is imported but none of its types is used.
namespace org.apache.http.cookie
{
	internal static class Placeholder
	{
	}
}
