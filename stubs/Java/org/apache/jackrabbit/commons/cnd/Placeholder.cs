// Stand-in for Apache Jackrabbit JCR Commons (org.apache.jackrabbit.commons.cnd): the connector only imports this namespace, so it just has to exist.
namespace org.apache.jackrabbit.commons.cnd
{
	internal static class Placeholder
	{
	}
}
