// Stand-in for ikvm.runtime (the IKVM runtime's Java-visible helpers): Util.
namespace ikvm.runtime
{
	public static class Util
	{
		// The Java exception standing for x (see IKVM.Runtime.ByteCodeHelper.MapException); never null.
		public static global::System.Exception mapException(global::System.Exception x) => global::IKVM.Runtime.ByteCodeHelper.Remap(x);
	}
}
