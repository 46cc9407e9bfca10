// Stand-in for java.util.concurrent.ConcurrentMap and ConcurrentHashMap (Java class library).
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace java.util.concurrent
{
	public interface ConcurrentMap : Map
	{
		/// <summary>
		/// Only putIfAbsent is declared here, while Java's ConcurrentMap also declares remove(key,
		/// value) and both replace methods.
		/// </summary>
		object putIfAbsent(object key, object value);
	}

	/// <summary>Null keys and values throw NullPointerException; iteration never fails while other threads write.</summary>
	public class ConcurrentHashMap : AbstractMap, ConcurrentMap
	{
		private readonly ConcurrentDictionary<object, object> items = new ConcurrentDictionary<object, object>();

		public ConcurrentHashMap() { }

		public override object get(object key) => items.TryGetValue(NotNull(key), out object value) ? value : null;

		public override object put(object key, object value)
		{
			NotNull(key);
			NotNull(value);
			while (true)
			{
				if (items.TryGetValue(key, out object old))
				{
					if (items.TryUpdate(key, value, old))
					{
						return old;
					}
				}
				else if (items.TryAdd(key, value))
				{
					return null;
				}
			}
		}

		/// <summary>Atomic: returns the value already present, or null after adding value.</summary>
		public virtual object putIfAbsent(object key, object value)
		{
			NotNull(key);
			NotNull(value);
			while (true)
			{
				if (items.TryAdd(key, value))
				{
					return null;
				}
				if (items.TryGetValue(key, out object old))
				{
					return old;
				}
			}
		}

		public override bool containsKey(object key) => items.ContainsKey(NotNull(key));

		public override object remove(object key) => items.TryRemove(NotNull(key), out object old) ? old : null;

		public override void clear() => items.Clear();

		public override int size() => items.Count;

		public override bool isEmpty() => items.IsEmpty;

		internal override SimpleEntry[] Entries()
		{
			KeyValuePair<object, object>[] pairs = items.ToArray();
			SimpleEntry[] result = new SimpleEntry[pairs.Length];
			for (int i = 0; i < pairs.Length; i++)
			{
				result[i] = new SimpleEntry(pairs[i].Key, pairs[i].Value);
			}
			return result;
		}

		private static object NotNull(object o) => o ?? throw new java.lang.NullPointerException();
	}
}
