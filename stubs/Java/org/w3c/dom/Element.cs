// Stand-in for org.w3c.dom (the W3C DOM of JAXP, as the IKVM runtime supplied it): Element.
using System.Xml;

namespace org.w3c.dom
{
	public class Element : Node
	{
		internal Element(XmlElement xml) : base(xml)
		{
		}

		// A null value is stored as "".
		public void setAttribute(string name, string value)
		{
			lock (Lock)
			{
				try
				{
					((XmlElement)Xml).SetAttribute(name, value ?? "");
				}
				catch (System.Exception e) when (e is XmlException || e is System.ArgumentException)
				{
					throw new DOMException(DOMException.INVALID_CHARACTER_ERR, "INVALID_CHARACTER_ERR: An invalid or illegal XML character is specified.");
				}
			}
		}

		// "" when the attribute is missing.
		public string getAttribute(string name)
		{
			lock (Lock)
				return ((XmlElement)Xml).GetAttribute(name);
		}

		public NodeList getElementsByTagName(string name) => ElementsByTagName(name);
	}
}
