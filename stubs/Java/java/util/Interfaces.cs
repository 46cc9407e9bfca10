// Stand-in for the java.util collection interfaces (Java class library): Iterator, Collection, Set, List, Map, Map.Entry.
namespace java.util
{
	public interface Iterator
	{
		bool hasNext();
		object next();
	}

	public interface Collection
	{
		bool add(object o);
		void clear();
		bool isEmpty();
		int size();
		Iterator iterator();
	}

	public interface Set : Collection
	{
	}

	public interface List : Collection
	{
		object get(int index);
		object set(int index, object element);
		object remove(int index);
	}

	public interface Map
	{
		object get(object key);
		object put(object key, object value);
		bool containsKey(object key);
		object remove(object key);
		void clear();
		int size();
		Set keySet();
		Set entrySet();

		public interface Entry
		{
			object getKey();
			object getValue();
		}
	}
}
