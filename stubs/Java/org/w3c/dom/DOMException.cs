// Stand-in for org.w3c.dom (the W3C DOM of JAXP, as the IKVM runtime supplied it): DOMException.
namespace org.w3c.dom
{
	public class DOMException : java.lang.RuntimeException
	{
		internal const short HIERARCHY_REQUEST_ERR = 3;
		internal const short WRONG_DOCUMENT_ERR = 4;
		internal const short INVALID_CHARACTER_ERR = 5;
		internal const short NOT_FOUND_ERR = 8;

		public short code;

		public DOMException(short code, string message) : base(message)
		{
			this.code = code;
		}
	}
}
