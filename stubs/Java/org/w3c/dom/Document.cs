// Stand-in for org.w3c.dom (the W3C DOM of JAXP, as the IKVM runtime supplied it): Document.
using System.Xml;

namespace org.w3c.dom
{
	public class Document : Node
	{
		internal Document(XmlDocument xml) : base(xml)
		{
		}

		public Element createElement(string tagName)
		{
			lock (Lock)
			{
				try
				{
					return (Element)Of(((XmlDocument)Xml).CreateElement(tagName));
				}
				catch (System.Exception e) when (e is XmlException || e is System.ArgumentException)
				{
					throw new DOMException(DOMException.INVALID_CHARACTER_ERR, "INVALID_CHARACTER_ERR: An invalid or illegal XML character is specified.");
				}
			}
		}

		public NodeList getElementsByTagName(string tagname) => ElementsByTagName(tagname);

		// Names are always checked. The connector turns the checks off only for elements whose names are
		// constants, so this changes nothing for it.
		public void setStrictErrorChecking(bool strictErrorChecking)
		{
		}
	}
}
