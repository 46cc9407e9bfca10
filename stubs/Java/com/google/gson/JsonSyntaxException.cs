// Stand-in for Gson (com.google.gson): JsonSyntaxException, for JSON that is malformed or does not fit the requested type.
namespace com.google.gson
{
	public class JsonSyntaxException : java.lang.RuntimeException
	{
		public JsonSyntaxException(string message) : base(message)
		{
		}
	}
}
