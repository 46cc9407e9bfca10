// Stand-in for java.net (Java class library, as the IKVM runtime supplied it): the exceptions URL and URI throw.
namespace java.net
{
	public class MalformedURLException : java.io.IOException
	{
		public MalformedURLException() { }

		public MalformedURLException(string message) : base(message) { }
	}

	public class URISyntaxException : java.lang.Exception
	{
		private readonly string input;
		private readonly string reason;
		private readonly int index;

		public URISyntaxException(string input, string reason, int index) : base(reason)
		{
			this.input = input ?? throw new java.lang.NullPointerException();
			this.reason = reason ?? throw new java.lang.NullPointerException();
			this.index = index;
		}

		public URISyntaxException(string input, string reason) : this(input, reason, -1) { }

		// "Illegal character in path at index 7: a b/c", as in Java.
		public override string getMessage() => reason + (index > -1 ? " at index " + index : "") + ": " + input;
	}
}
