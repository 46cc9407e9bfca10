// Stand-in for java.util.HashMap (Java class library); locked, because the code writes shared maps from worker threads.
using System.Collections.Generic;

namespace java.util
{
	/// <summary>Null keys and values are allowed; get of a missing key gives null; put returns the previous value.</summary>
	public class HashMap : AbstractMap
	{
		private static readonly object NullKey = new object();
		private readonly Dictionary<object, object> items = new Dictionary<object, object>();

		public HashMap() { }

		public override object get(object key)
		{
			lock (items)
			{
				return items.TryGetValue(key ?? NullKey, out object value) ? value : null;
			}
		}

		public override object put(object key, object value)
		{
			lock (items)
			{
				items.TryGetValue(key ?? NullKey, out object old);
				items[key ?? NullKey] = value;
				return old;
			}
		}

		public override bool containsKey(object key)
		{
			lock (items)
			{
				return items.ContainsKey(key ?? NullKey);
			}
		}

		public override object remove(object key)
		{
			lock (items)
			{
				return items.Remove(key ?? NullKey, out object old) ? old : null;
			}
		}

		public override void clear()
		{
			lock (items)
			{
				items.Clear();
			}
		}

		public override int size()
		{
			lock (items)
			{
				return items.Count;
			}
		}

		internal override SimpleEntry[] Entries()
		{
			lock (items)
			{
				SimpleEntry[] result = new SimpleEntry[items.Count];
				int i = 0;
				foreach (KeyValuePair<object, object> pair in items)
				{
					result[i++] = new SimpleEntry(pair.Key == NullKey ? null : pair.Key, pair.Value);
				}
				return result;
			}
		}
	}
}
