// Stand-in for org.xml.sax (SAX of JAXP, as the IKVM runtime supplied it): SAXException, what parsing malformed XML throws.
namespace org.xml.sax
{
	public class SAXException : java.lang.Exception
	{
		public SAXException(string message) : base(message)
		{
		}
	}
}
