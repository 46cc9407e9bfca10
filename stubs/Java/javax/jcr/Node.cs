// Stand-in for the JCR 2.0 API (javax.jcr): Node, a repository node.
namespace javax.jcr
{
	public interface Node
	{
		bool isNodeType(string nodeTypeName);

		Node getParent();
	}
}
