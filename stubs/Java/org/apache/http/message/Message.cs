// Stand-in for Apache HttpCore 4.x (org.apache.http.message): name/value pairs, headers and status lines.
namespace org.apache.http.message
{
	public class BasicNameValuePair : java.lang.Object, NameValuePair
	{
		private readonly string name;
		private readonly string value;

		// The value may be null (form encoding then writes the bare name).
		public BasicNameValuePair(string name, string value)
		{
			if (name == null)
			{
				throw new java.lang.IllegalArgumentException("Name may not be null");
			}
			this.name = name;
			this.value = value;
		}

		public string getName() => name;

		public string getValue() => value;
	}

	// The header type responses hand out (callers cast getFirstHeader's result to it).
	public class BufferedHeader : java.lang.Object, Header
	{
		private readonly string value;

		internal BufferedHeader(string value)
		{
			this.value = value;
		}

		public string getValue() => value;
	}

	internal sealed class BasicStatusLine : java.lang.Object, StatusLine
	{
		private readonly int statusCode;
		private readonly string reasonPhrase;

		internal BasicStatusLine(int statusCode, string reasonPhrase)
		{
			this.statusCode = statusCode;
			this.reasonPhrase = reasonPhrase;
		}

		public int getStatusCode() => statusCode;

		public override string toString() => "HTTP/1.1 " + statusCode + " " + reasonPhrase;
	}
}
