// Stand-in for Apache Jackrabbit WebDAV (org.apache.jackrabbit.webdav.xml): the connector only imports this namespace, so it just has to exist.
namespace org.apache.jackrabbit.webdav.xml
{
	internal static class Placeholder
	{
	}
}
