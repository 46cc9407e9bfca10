// Stand-in for Apache HttpCore 4.x (org.apache.http.config): the namespace is imported but none of its types is used.
namespace org.apache.http.config
{
	internal static class Placeholder
	{
	}
}
