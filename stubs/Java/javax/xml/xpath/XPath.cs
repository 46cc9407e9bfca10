// Stand-in for javax.xml.xpath (JAXP, as the IKVM runtime supplied it): XPath, compiling XPath 1.0 with System.Xml.
namespace javax.xml.xpath
{
	public sealed class XPath : java.lang.Object
	{
		internal XPath()
		{
		}

		public XPathExpression compile(string expression)
		{
			if (expression == null)
				throw new java.lang.NullPointerException();
			try
			{
				return new XPathExpression(System.Xml.XPath.XPathExpression.Compile(expression));
			}
			catch (System.Xml.XPath.XPathException e)
			{
				throw new XPathExpressionException(e.Message);
			}
		}
	}
}
