// Stand-in for java.util.Stack (Java class library); synchronized like the Java class.
using System.Collections.Generic;

namespace java.util
{
	public class Stack : java.lang.Object
	{
		private readonly List<object> items = new List<object>();

		public Stack() { }

		public virtual object push(object item)
		{
			lock (items)
			{
				items.Add(item);
				return item;
			}
		}

		/// <summary>Throws EmptyStackException when empty.</summary>
		public virtual object pop()
		{
			lock (items)
			{
				if (items.Count == 0)
				{
					throw new EmptyStackException();
				}
				object top = items[items.Count - 1];
				items.RemoveAt(items.Count - 1);
				return top;
			}
		}

		public virtual void clear()
		{
			lock (items)
			{
				items.Clear();
			}
		}
	}
}
