// Stand-in for ikvm.internal (the IKVM runtime's internal helpers): Serialization.
namespace ikvm.@internal
{
	// Java serialization bridged to ISerializable; no-ops, since .NET no longer runs binary serialization.
	public static class Serialization
	{
		public static void writeObject(object obj, global::System.Runtime.Serialization.SerializationInfo info) { }

		public static void readObject(object obj, global::System.Runtime.Serialization.SerializationInfo info) { }
	}
}
