// Stand-in for java.util.AbstractCollection and java.util.AbstractSet (Java class library).
using System.Collections.Generic;

namespace java.util
{
	public abstract class AbstractCollection : java.lang.Object, Collection
	{
		protected AbstractCollection() { }

		public abstract int size();
		public abstract Iterator iterator();

		public virtual bool isEmpty() => size() == 0;

		public virtual bool contains(object o)
		{
			for (Iterator it = iterator(); it.hasNext();)
			{
				if (Same(o, it.next()))
				{
					return true;
				}
			}
			return false;
		}

		public virtual bool add(object o) => throw new java.lang.UnsupportedOperationException();

		public virtual bool remove(object o) => throw new java.lang.UnsupportedOperationException();

		public virtual void clear() => throw new java.lang.UnsupportedOperationException();

		/// <summary>Adds each element through the (possibly overridden) add.</summary>
		public virtual bool addAll(Collection c)
		{
			if (c == null)
			{
				throw new java.lang.NullPointerException();
			}
			bool changed = false;
			for (Iterator it = c.iterator(); it.hasNext();)
			{
				changed |= add(it.next());
			}
			return changed;
		}

		/// <summary>
		/// Fills and returns a when the elements fit (a null follows the last one when there is room),
		/// otherwise returns a new array of a's element type.
		/// </summary>
		public virtual object[] toArray(object[] a)
		{
			if (a == null)
			{
				throw new java.lang.NullPointerException();
			}
			List<object> items = new List<object>();
			for (Iterator it = iterator(); it.hasNext();)
			{
				items.Add(it.next());
			}
			object[] result = a.Length >= items.Count ? a : (object[])global::System.Array.CreateInstance(a.GetType().GetElementType(), items.Count);
			items.CopyTo(result, 0);
			if (result.Length > items.Count)
			{
				result[items.Count] = null;
			}
			return result;
		}

		/// <summary>Java equality: both null, or equals.</summary>
		internal static bool Same(object a, object b) => a == null ? b == null : a.Equals(b);
	}

	public abstract class AbstractSet : AbstractCollection, Set
	{
		protected AbstractSet() { }
	}

	/// <summary>Iterates over a snapshot, so it never fails when the source changes meanwhile.</summary>
	internal sealed class SnapshotIterator : java.lang.Object, Iterator
	{
		private readonly object[] items;
		private int position;

		internal SnapshotIterator(object[] items)
		{
			this.items = items;
		}

		public bool hasNext() => position < items.Length;

		public object next()
		{
			if (position >= items.Length)
			{
				throw new NoSuchElementException();
			}
			return items[position++];
		}
	}
}
