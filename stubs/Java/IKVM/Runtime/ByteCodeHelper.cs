// Stand-in for IKVM.Runtime (the IKVM runtime's helpers for converted bytecode): ByteCodeHelper.
namespace IKVM.Runtime
{
	public static class ByteCodeHelper
	{
		public enum MapFlags
		{
			None = 0,
			NoRemapping = 1,
		}

		// Remaps x to its Java exception (unless NoRemapping) and returns it if it is a T, else null (the caller rethrows).
		public static T MapException<T>(global::System.Exception x, MapFlags mode) where T : global::System.Exception
		{
			return ((mode & MapFlags.NoRemapping) != 0 ? x : Remap(x)) as T;
		}

		// The Java exception standing for a .NET one; Java exceptions and unmapped .NET exceptions come back unchanged.
		internal static global::System.Exception Remap(global::System.Exception x)
		{
			global::java.lang.Throwable mapped;
			switch (x)
			{
				case null:
					return new global::java.lang.NullPointerException();
				case global::java.lang.Throwable _:
					return x;
				case global::System.NullReferenceException _:
					mapped = new global::java.lang.NullPointerException();
					break;
				case global::System.IndexOutOfRangeException _:
					mapped = new global::java.lang.ArrayIndexOutOfBoundsException(x.Message);
					break;
				case global::System.InvalidCastException _:
					mapped = new global::java.lang.ClassCastException(x.Message);
					break;
				case global::System.ArithmeticException _:
					mapped = new global::java.lang.ArithmeticException(x.Message);
					break;
				case global::System.ArrayTypeMismatchException _:
					mapped = new global::java.lang.ArrayStoreException(x.Message);
					break;
				case global::System.Threading.ThreadInterruptedException _:
					mapped = new global::java.lang.InterruptedException(x.Message);
					break;
				case global::System.Threading.SynchronizationLockException _:
					mapped = new global::java.lang.IllegalMonitorStateException(x.Message);
					break;
				case global::System.OutOfMemoryException _:
					mapped = new global::java.lang.OutOfMemoryError(x.Message);
					break;
				case global::System.IO.FileNotFoundException _:
				case global::System.IO.DirectoryNotFoundException _:
					mapped = new global::java.io.FileNotFoundException(x.Message);
					break;
				case global::System.IO.IOException _:
				case global::System.UnauthorizedAccessException _:
					mapped = new global::java.io.IOException(x.Message);
					break;
				case global::System.ArgumentNullException _:
					mapped = new global::java.lang.NullPointerException(x.Message);
					break;
				case global::System.ArgumentOutOfRangeException _:
					mapped = new global::java.lang.StringIndexOutOfBoundsException(x.Message);
					break;
				case global::System.ArgumentException _:
				case global::System.UriFormatException _:
					mapped = new global::java.lang.IllegalArgumentException(x.Message);
					break;
				case global::System.FormatException _:
					mapped = new global::java.lang.NumberFormatException(x.Message);
					break;
				default:
					return x;
			}
			mapped.mappedFrom = x;
			return mapped;
		}
	}
}
