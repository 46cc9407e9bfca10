// Stand-in for javax.xml.xpath (JAXP, as the IKVM runtime supplied it): XPathFactory.
namespace javax.xml.xpath
{
	public sealed class XPathFactory : java.lang.Object
	{
		private XPathFactory()
		{
		}

		public static XPathFactory newInstance() => new XPathFactory();

		public XPath newXPath() => new XPath();
	}
}
