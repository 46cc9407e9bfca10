// Stand-in for java.nio.channels (Java class library, as the IKVM runtime supplied it): compile-only FileChannel for dead code.
namespace java.nio.channels
{
	public abstract class FileChannel : java.lang.Object
	{
		internal FileChannel() { }

		public abstract java.nio.MappedByteBuffer map(MapMode mode, long position, long size);

		public abstract long size();

		public sealed class MapMode : java.lang.Object
		{
			public static readonly MapMode READ_ONLY = new MapMode();

			private MapMode() { }
		}
	}
}
