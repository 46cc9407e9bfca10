// Stand-in for java.util.AbstractMap and java.util.AbstractMap.SimpleEntry (Java class library).
namespace java.util
{
	public abstract class AbstractMap : java.lang.Object, Map
	{
		protected AbstractMap() { }

		public abstract object get(object key);
		public abstract object put(object key, object value);
		public abstract bool containsKey(object key);
		public abstract object remove(object key);
		public abstract void clear();
		public abstract int size();

		public virtual bool isEmpty() => size() == 0;

		/// <summary>A live view: size and contains ask the map, iteration walks the keys present when it starts.</summary>
		public virtual Set keySet() => new View(this, false);

		/// <summary>A live view whose iteration yields SimpleEntry copies of the entries present when it starts.</summary>
		public virtual Set entrySet() => new View(this, true);

		/// <summary>A consistent copy of the current entries.</summary>
		internal abstract SimpleEntry[] Entries();

		public class SimpleEntry : java.lang.Object, Map.Entry
		{
			private readonly object key;
			private readonly object value;

			public SimpleEntry(object key, object value)
			{
				this.key = key;
				this.value = value;
			}

			public virtual object getKey() => key;

			public virtual object getValue() => value;
		}

		private sealed class View : AbstractSet
		{
			private readonly AbstractMap map;
			private readonly bool entries;

			internal View(AbstractMap map, bool entries)
			{
				this.map = map;
				this.entries = entries;
			}

			public override int size() => map.size();

			public override Iterator iterator()
			{
				SimpleEntry[] current = map.Entries();
				if (entries)
				{
					return new SnapshotIterator(current);
				}
				object[] keys = new object[current.Length];
				for (int i = 0; i < current.Length; i++)
				{
					keys[i] = current[i].getKey();
				}
				return new SnapshotIterator(keys);
			}
		}
	}
}
