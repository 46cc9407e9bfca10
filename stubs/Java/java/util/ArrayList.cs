// Stand-in for java.util.ArrayList (Java class library); locked, because the code fills lists from worker threads.
using System.Collections.Generic;

namespace java.util
{
	public class ArrayList : AbstractCollection, List
	{
		private readonly List<object> items = new List<object>();

		public ArrayList() { }

		public override int size()
		{
			lock (items)
			{
				return items.Count;
			}
		}

		public override bool add(object o)
		{
			lock (items)
			{
				items.Add(o);
				return true;
			}
		}

		public virtual object get(int index)
		{
			lock (items)
			{
				Check(index);
				return items[index];
			}
		}

		public virtual object set(int index, object element)
		{
			lock (items)
			{
				Check(index);
				object old = items[index];
				items[index] = element;
				return old;
			}
		}

		public virtual object remove(int index)
		{
			lock (items)
			{
				Check(index);
				object old = items[index];
				items.RemoveAt(index);
				return old;
			}
		}

		public override bool contains(object o)
		{
			lock (items)
			{
				return items.Exists(item => Same(o, item));
			}
		}

		public override void clear()
		{
			lock (items)
			{
				items.Clear();
			}
		}

		/// <summary>Iterates over the elements present when it is created.</summary>
		public override Iterator iterator()
		{
			lock (items)
			{
				// Java's ArrayList iterator throws ConcurrentModificationException once the list
				// changes during iteration; this snapshot iterator never does.
				return new SnapshotIterator(items.ToArray());
			}
		}

		private void Check(int index)
		{
			if (index < 0 || index >= items.Count)
			{
				throw new java.lang.IndexOutOfBoundsException("Index: " + index + ", Size: " + items.Count);
			}
		}
	}
}
