// Stand-in for java.util.HashSet (Java class library).
namespace java.util
{
	public class HashSet : AbstractSet
	{
		private static readonly object Present = new object();
		private readonly HashMap map = new HashMap();

		public HashSet() { }

		public override int size() => map.size();

		public override bool contains(object o) => map.containsKey(o);

		public override Iterator iterator() => map.keySet().iterator();

		/// <summary>False when the element is already present.</summary>
		public override bool add(object o) => map.put(o, Present) == null;

		public override bool remove(object o) => map.remove(o) != null;

		public override void clear() => map.clear();
	}
}
