// Stand-in for java.lang (Java class library, as the IKVM runtime supplied it): Thread.
namespace java.lang
{
	public class Thread : Object
	{
		[global::System.ThreadStatic]
		private static Thread current;

		private readonly long id;

		private Thread(long id)
		{
			this.id = id;
		}

		public static Thread currentThread() => current ??= new Thread(global::System.Environment.CurrentManagedThreadId);

		public long getId() => id;

		// Throws java.lang.InterruptedException when the sleeping thread is interrupted.
		public static void sleep(long millis)
		{
			if (millis < 0)
				throw new IllegalArgumentException("timeout value is negative");
			try
			{
				global::System.Threading.Thread.Sleep(global::System.TimeSpan.FromMilliseconds(millis));
			}
			catch (global::System.Threading.ThreadInterruptedException e)
			{
				throw new InterruptedException(e.Message);
			}
		}
	}
}
