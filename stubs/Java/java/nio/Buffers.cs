// Stand-in for java.nio (Java class library, as the IKVM runtime supplied it): compile-only buffer types for dead code.
namespace java.nio
{
	public abstract class ByteBuffer : java.lang.Object
	{
		internal ByteBuffer() { }
	}

	public abstract class MappedByteBuffer : ByteBuffer
	{
		internal MappedByteBuffer() { }
	}

	public abstract class CharBuffer : java.lang.Object
	{
		internal CharBuffer() { }
	}
}
