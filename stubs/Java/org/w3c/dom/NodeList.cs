// Stand-in for org.w3c.dom (the W3C DOM of JAXP, as the IKVM runtime supplied it): NodeList.
using System.Collections.Generic;

namespace org.w3c.dom
{
	public sealed class NodeList : java.lang.Object
	{
		private readonly List<Node> nodes;

		internal NodeList(List<Node> nodes)
		{
			this.nodes = nodes;
		}

		public int getLength() => nodes.Count;

		// Null when the index is out of range.
		public Node item(int index) => index >= 0 && index < nodes.Count ? nodes[index] : null;
	}
}
