// Stand-in for javax.xml.transform (JAXP, as the IKVM runtime supplied it): TransformerException, what a failed transform throws.
namespace javax.xml.transform
{
	public class TransformerException : java.lang.Exception
	{
		public TransformerException(string message) : base(message)
		{
		}
	}
}
