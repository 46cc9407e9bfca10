// Stand-in for org.w3c.dom (the W3C DOM of JAXP, as the IKVM runtime supplied it): Node, kept over a System.Xml node.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.XPath;

namespace org.w3c.dom
{
	// Each System.Xml node has exactly one Node, so the connector can keep nodes in sets and hand them back
	// to appendChild/insertBefore. Element and Document add their own members.
	public class Node : java.lang.Object
	{
		public static class __Fields
		{
			public const short ELEMENT_NODE = 1;
		}

		private const short TEXT_NODE = 3;

		private static readonly ConditionalWeakTable<XmlNode, Node> Nodes = new ConditionalWeakTable<XmlNode, Node>();

		internal readonly XmlNode Xml;

		internal Node(XmlNode xml)
		{
			Xml = xml;
		}

		// System.Xml is not safe for concurrent use, and the connector creates and fills the elements of one
		// document on several threads, so every access goes through the owning document's lock.
		internal object Lock => Xml.OwnerDocument ?? Xml;

		internal static Node Of(XmlNode xml) => xml == null ? null : Nodes.GetValue(xml, Create);

		private static Node Create(XmlNode xml)
		{
			if (xml is XmlDocument document)
				return new Document(document);
			if (xml is XmlElement element)
				return new Element(element);
			return new Node(xml);
		}

		public Node getFirstChild()
		{
			lock (Lock)
				return Of(Xml.FirstChild);
		}

		public Node getParentNode()
		{
			lock (Lock)
				return Of(Xml.ParentNode);
		}

		public Node getNextSibling()
		{
			lock (Lock)
				return Of(Xml.NextSibling);
		}

		// Null for elements and documents; the text of text, attribute, comment and similar nodes.
		public string getNodeValue()
		{
			lock (Lock)
				return Xml.Value;
		}

		// System.Xml numbers the node types 1 to 12 as the DOM does; its white-space nodes are DOM text nodes.
		public short getNodeType()
		{
			XmlNodeType type = Xml.NodeType;
			return type == XmlNodeType.Whitespace || type == XmlNodeType.SignificantWhitespace ? TEXT_NODE : (short)type;
		}

		public Node appendChild(Node newChild) => insertBefore(newChild, null);

		public Node insertBefore(Node newChild, Node refChild)
		{
			if (newChild == null)
				throw new java.lang.NullPointerException();
			lock (Lock)
			{
				if (refChild != null && refChild.Xml.ParentNode != Xml)
					throw new DOMException(DOMException.NOT_FOUND_ERR, "NOT_FOUND_ERR: An attempt is made to reference a node in a context where it does not exist.");
				try
				{
					if (refChild == null)
						Xml.AppendChild(newChild.Xml);
					else
						Xml.InsertBefore(newChild.Xml, refChild.Xml);
				}
				catch (System.Exception e) when (e is System.ArgumentException || e is System.InvalidOperationException)
				{
					if (newChild.Lock != Lock)
						throw new DOMException(DOMException.WRONG_DOCUMENT_ERR, "WRONG_DOCUMENT_ERR: A node is used in a different document than the one that created it.");
					throw new DOMException(DOMException.HIERARCHY_REQUEST_ERR, "HIERARCHY_REQUEST_ERR: An attempt was made to insert a node where it is not permitted.");
				}
			}
			return newChild;
		}

		// Null for anything but an element.
		public NamedNodeMap getAttributes() => Xml is XmlElement ? new NamedNodeMap(this) : null;

		// Null for documents; for an element the text of all its descendant text nodes, without comments.
		public string getTextContent()
		{
			if (Xml.NodeType == XmlNodeType.Document || Xml.NodeType == XmlNodeType.DocumentType || Xml.NodeType == XmlNodeType.Notation)
				return null;
			lock (Lock)
				return Xml.InnerText;
		}

		// All descendant elements with that tag name ("*" for any), in document order. Unlike the JDK's live
		// list, this is a snapshot taken now.
		internal NodeList ElementsByTagName(string name)
		{
			var found = new List<Node>();
			lock (Lock)
				Collect(Xml, name, found);
			return new NodeList(found);
		}

		private static void Collect(XmlNode parent, string name, List<Node> found)
		{
			for (XmlNode child = parent.FirstChild; child != null; child = child.NextSibling)
			{
				if (child.NodeType == XmlNodeType.Element && (name == "*" || child.Name == name))
					found.Add(Of(child));
				Collect(child, name, found);
			}
		}

		// The nodes an XPath expression selects from this node, in document order (for javax.xml.xpath).
		internal NodeList Select(System.Xml.XPath.XPathExpression expression)
		{
			var found = new List<Node>();
			lock (Lock)
			{
				XPathNodeIterator matches = Xml.CreateNavigator().Select(expression);
				while (matches.MoveNext())
					found.Add(Of(((IHasXmlNode)matches.Current).GetNode()));
			}
			return new NodeList(found);
		}
	}
}
