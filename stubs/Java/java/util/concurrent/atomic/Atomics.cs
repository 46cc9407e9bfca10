// Stand-in for java.util.concurrent.atomic.AtomicInteger and AtomicBoolean (Java class library).
using System.Threading;

namespace java.util.concurrent.atomic
{
	/// <summary>
	/// Java's AtomicInteger also has getAndIncrement, compareAndSet and more, absent here.
	/// </summary>
	public class AtomicInteger : java.lang.Object
	{
		private int value;

		public AtomicInteger(int initialValue)
		{
			value = initialValue;
		}

		public int get() => Volatile.Read(ref value);

		public void set(int newValue) => Volatile.Write(ref value, newValue);

		public int incrementAndGet() => Interlocked.Increment(ref value);

		public int getAndDecrement() => Interlocked.Decrement(ref value) + 1;
	}

	public class AtomicBoolean : java.lang.Object
	{
		private int value;

		public AtomicBoolean(bool initialValue)
		{
			value = initialValue ? 1 : 0;
		}

		public bool get() => Volatile.Read(ref value) != 0;

		public void set(bool newValue) => Volatile.Write(ref value, newValue ? 1 : 0);
	}
}
