// Stand-in for javax.xml.xpath (JAXP, as the IKVM runtime supplied it): XPathExpression, evaluated on a DOM node.
namespace javax.xml.xpath
{
	public sealed class XPathExpression : java.lang.Object
	{
		private readonly System.Xml.XPath.XPathExpression compiled;

		internal XPathExpression(System.Xml.XPath.XPathExpression compiled)
		{
			this.compiled = compiled;
		}

		// Only XPathConstants.NODESET is offered; the result is an org.w3c.dom.NodeList in document order.
		public object evaluate(object item, javax.xml.@namespace.QName returnType)
		{
			if (!XPathConstants.NODESET.equals(returnType))
				throw new java.lang.IllegalArgumentException("Only XPathConstants.NODESET is supported");
			if (!(item is org.w3c.dom.Node node))
				throw new XPathExpressionException("The context item is not a DOM node");
			try
			{
				return node.Select(compiled);
			}
			catch (System.Xml.XPath.XPathException e)
			{
				throw new XPathExpressionException(e.Message);
			}
		}
	}
}
