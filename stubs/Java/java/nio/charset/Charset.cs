// Stand-in for java.nio.charset (Java class library, as the IKVM runtime supplied it): compile-only Charset for dead code.
namespace java.nio.charset
{
	public abstract class Charset : java.lang.Object
	{
		internal Charset() { }

		public static Charset defaultCharset() => throw new java.lang.UnsupportedOperationException("java.nio.charset.Charset is not supported");

		public java.nio.CharBuffer decode(java.nio.ByteBuffer bb) => throw new java.lang.UnsupportedOperationException("java.nio.charset.Charset is not supported");
	}
}
