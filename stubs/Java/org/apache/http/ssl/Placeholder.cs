// Stand-in for Apache HttpCore 4.x (org.apache.http.ssl): the namespace is imported but none of its types is used.
namespace org.apache.http.ssl
{
	internal static class Placeholder
	{
	}
}
