// Stand-in for org.w3c.dom (the W3C DOM of JAXP, as the IKVM runtime supplied it): NamedNodeMap, an element's attributes.
namespace org.w3c.dom
{
	public sealed class NamedNodeMap : java.lang.Object
	{
		private readonly Node element;

		internal NamedNodeMap(Node element)
		{
			this.element = element;
		}

		// The attribute node, whose getNodeValue() is the value; null when there is no such attribute.
		public Node getNamedItem(string name)
		{
			lock (element.Lock)
				return Node.Of(element.Xml.Attributes[name]);
		}
	}
}
