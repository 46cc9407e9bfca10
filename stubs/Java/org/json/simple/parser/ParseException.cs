// Stand-in for json-simple 1.1 (org.json.simple.parser): ParseException, what parsing malformed JSON throws.
namespace org.json.simple.parser
{
	public class ParseException : java.lang.Exception
	{
		public ParseException(string message) : base(message)
		{
		}
	}
}
