// Stand-in for java.lang (Java class library, as the IKVM runtime supplied it): the exceptions the library throws.
namespace java.lang
{
	public class Error : Throwable
	{
		public Error() { }

		public Error(string message) : base(message) { }

		public Error(string message, global::System.Exception cause) : base(message, cause) { }
	}

	/// <summary>
	/// Derives straight from Error in this stub, while Java's OutOfMemoryError derives from
	/// VirtualMachineError, so code catching VirtualMachineError has no counterpart here.
	/// </summary>
	public class OutOfMemoryError : Error
	{
		public OutOfMemoryError() { }

		public OutOfMemoryError(string message) : base(message) { }
	}

	public class InterruptedException : Exception
	{
		public InterruptedException() { }

		public InterruptedException(string message) : base(message) { }
	}

	public class NullPointerException : RuntimeException
	{
		public NullPointerException() { }

		public NullPointerException(string message) : base(message) { }
	}

	public class IllegalArgumentException : RuntimeException
	{
		public IllegalArgumentException() { }

		public IllegalArgumentException(string message) : base(message) { }

		public IllegalArgumentException(string message, global::System.Exception cause) : base(message, cause) { }
	}

	public class NumberFormatException : IllegalArgumentException
	{
		public NumberFormatException() { }

		public NumberFormatException(string message) : base(message) { }

		internal static NumberFormatException forInputString(string s) => new NumberFormatException("For input string: \"" + s + "\"");
	}

	public class IllegalStateException : RuntimeException
	{
		public IllegalStateException() { }

		public IllegalStateException(string message) : base(message) { }

		public IllegalStateException(string message, global::System.Exception cause) : base(message, cause) { }
	}

	public class IllegalMonitorStateException : RuntimeException
	{
		public IllegalMonitorStateException() { }

		public IllegalMonitorStateException(string message) : base(message) { }
	}

	public class IndexOutOfBoundsException : RuntimeException
	{
		public IndexOutOfBoundsException() { }

		public IndexOutOfBoundsException(string message) : base(message) { }
	}

	public class StringIndexOutOfBoundsException : IndexOutOfBoundsException
	{
		public StringIndexOutOfBoundsException() { }

		public StringIndexOutOfBoundsException(string message) : base(message) { }
	}

	public class ArrayIndexOutOfBoundsException : IndexOutOfBoundsException
	{
		public ArrayIndexOutOfBoundsException() { }

		public ArrayIndexOutOfBoundsException(string message) : base(message) { }
	}

	public class ArrayStoreException : RuntimeException
	{
		public ArrayStoreException() { }

		public ArrayStoreException(string message) : base(message) { }
	}

	public class ClassCastException : RuntimeException
	{
		public ClassCastException() { }

		public ClassCastException(string message) : base(message) { }
	}

	public class ArithmeticException : RuntimeException
	{
		public ArithmeticException() { }

		public ArithmeticException(string message) : base(message) { }
	}

	public class UnsupportedOperationException : RuntimeException
	{
		public UnsupportedOperationException() { }

		public UnsupportedOperationException(string message) : base(message) { }

		public UnsupportedOperationException(string message, global::System.Exception cause) : base(message, cause) { }
	}
}
