// Stand-in for javax.xml.xpath (JAXP, as the IKVM runtime supplied it): XPathConstants, the XPath result types.
namespace javax.xml.xpath
{
	public static class XPathConstants
	{
		public static readonly javax.xml.@namespace.QName NODESET = new javax.xml.@namespace.QName("http://www.w3.org/1999/XSL/Transform", "NODESET");
	}
}
