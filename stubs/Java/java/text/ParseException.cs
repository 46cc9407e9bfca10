// Stand-in for java.text (Java class library, as the IKVM runtime supplied it): ParseException.
namespace java.text
{
	public class ParseException : java.lang.Exception
	{
		public ParseException(string message, int errorOffset) : base(message) { }
	}
}
