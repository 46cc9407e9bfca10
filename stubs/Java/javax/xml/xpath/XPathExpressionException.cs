// Stand-in for javax.xml.xpath (JAXP, as the IKVM runtime supplied it): XPathExpressionException, for a bad expression.
namespace javax.xml.xpath
{
	public class XPathExpressionException : java.lang.Exception
	{
		public XPathExpressionException(string message) : base(message)
		{
		}
	}
}
