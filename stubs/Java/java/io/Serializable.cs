// Stand-in for java.io.Serializable (Java class library, IKVM ghost-interface shape).
namespace java.io
{
	public struct Serializable
	{
		public interface __Interface
		{
		}
	}
}
