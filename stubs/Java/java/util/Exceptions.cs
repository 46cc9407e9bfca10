// Stand-in for java.util.NoSuchElementException and java.util.EmptyStackException (Java class library).
namespace java.util
{
	public class NoSuchElementException : java.lang.RuntimeException
	{
		public NoSuchElementException() { }
		public NoSuchElementException(string message) : base(message) { }
	}

	public class EmptyStackException : java.lang.RuntimeException
	{
		public EmptyStackException() { }
	}
}
