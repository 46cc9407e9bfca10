// Stand-in for Apache Jackrabbit WebDAV (org.apache.jackrabbit.webdav.client.methods): the connector only imports this namespace, so it just has to exist.
namespace org.apache.jackrabbit.webdav.client.methods
{
	internal static class Placeholder
	{
	}
}
