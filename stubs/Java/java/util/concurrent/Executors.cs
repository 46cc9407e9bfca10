// Stand-in for java.util.concurrent executors (Java class library): Executor, ExecutorService, Executors, Future, Callable, TimeUnit, RejectedExecutionException.
using System.Collections.Generic;
using System.Threading;

namespace java.util.concurrent
{
	public interface Executor
	{
		void execute(java.lang.Runnable command);
	}

	public interface ExecutorService : Executor
	{
		void shutdown();
		java.util.List shutdownNow();
		bool isShutdown();
		bool isTerminated();
		bool awaitTermination(long timeout, TimeUnit unit);
		Future submit(Callable task);
		Future submit(java.lang.Runnable task);
		Future submit(java.lang.Runnable task, object result);
		java.util.List invokeAll(java.util.Collection tasks);
		java.util.List invokeAll(java.util.Collection tasks, long timeout, TimeUnit unit);
		object invokeAny(java.util.Collection tasks);
		object invokeAny(java.util.Collection tasks, long timeout, TimeUnit unit);
	}

	/// <summary>
	/// No members are declared, unlike Java's Future, which has get, cancel, isCancelled and
	/// isDone.
	/// </summary>
	public interface Future
	{
	}

	/// <summary>
	/// No call method is declared, unlike Java's Callable.
	/// </summary>
	public interface Callable
	{
	}

	public sealed class TimeUnit : java.lang.Object
	{
		/// <summary>
		/// Only SECONDS exists here, while Java's TimeUnit enum runs from NANOSECONDS to DAYS.
		/// </summary>
		public static readonly TimeUnit SECONDS = new TimeUnit(1000L);

		private readonly long millis;

		private TimeUnit(long millis)
		{
			this.millis = millis;
		}

		internal long ToMillis(long duration) => duration > long.MaxValue / millis ? long.MaxValue : duration < long.MinValue / millis ? long.MinValue : duration * millis;
	}

	public class RejectedExecutionException : java.lang.RuntimeException
	{
		public RejectedExecutionException() { }
		public RejectedExecutionException(string message) : base(message) { }
	}

	public static class Executors
	{
		/// <summary>A pool of up to nThreads background worker threads that take tasks in FIFO order.</summary>
		public static ExecutorService newFixedThreadPool(int nThreads)
		{
			if (nThreads <= 0)
			{
				throw new java.lang.IllegalArgumentException();
			}
			return new FixedThreadPool(nThreads);
		}
	}

	/// <summary>
	/// Workers start on demand up to the limit and live until shutdown. A task that throws is reported
	/// on standard error and the worker goes on. submit, invokeAll and invokeAny are not supported.
	/// </summary>
	internal sealed class FixedThreadPool : java.lang.Object, ExecutorService
	{
		private static int poolCount;

		private readonly Queue<java.lang.Runnable> queue = new Queue<java.lang.Runnable>();
		private readonly int limit;
		private readonly int poolNumber = Interlocked.Increment(ref poolCount);
		private int workers;
		private int threadCount;
		private bool shut;

		internal FixedThreadPool(int limit)
		{
			this.limit = limit;
		}

		public void execute(java.lang.Runnable command)
		{
			if (command == null)
			{
				throw new java.lang.NullPointerException();
			}
			lock (queue)
			{
				if (shut)
				{
					throw new RejectedExecutionException("Task " + command + " rejected from " + this);
				}
				queue.Enqueue(command);
				if (workers < limit)
				{
					workers++;
					// Background threads do not keep the process alive. Java's default thread
					// factory makes non-daemon threads, which do.
					Thread thread = new Thread(Work) { IsBackground = true, Name = "pool-" + poolNumber + "-thread-" + ++threadCount };
					thread.Start();
				}
				else
				{
					Monitor.Pulse(queue);
				}
			}
		}

		public void shutdown()
		{
			lock (queue)
			{
				shut = true;
				Monitor.PulseAll(queue);
			}
		}

		/// <summary>Stops taking tasks and returns the queued ones that never started; running tasks go on.</summary>
		public java.util.List shutdownNow()
		{
			java.util.ArrayList pending = new java.util.ArrayList();
			lock (queue)
			{
				shut = true;
				while (queue.Count > 0)
				{
					pending.add(queue.Dequeue());
				}
				Monitor.PulseAll(queue);
			}
			return pending;
		}

		public bool isShutdown()
		{
			lock (queue)
			{
				return shut;
			}
		}

		public bool isTerminated()
		{
			lock (queue)
			{
				return shut && workers == 0;
			}
		}

		/// <summary>False when the pool has not terminated within the timeout.</summary>
		public bool awaitTermination(long timeout, TimeUnit unit)
		{
			long deadline = global::System.Environment.TickCount64 + unit.ToMillis(timeout);
			try
			{
				lock (queue)
				{
					while (!(shut && workers == 0))
					{
						long left = deadline - global::System.Environment.TickCount64;
						if (left <= 0)
						{
							return false;
						}
						Monitor.Wait(queue, (int)global::System.Math.Min(left, int.MaxValue));
					}
					return true;
				}
			}
			catch (ThreadInterruptedException)
			{
				throw new java.lang.InterruptedException();
			}
		}

		public Future submit(Callable task) => throw Unsupported();

		public Future submit(java.lang.Runnable task) => throw Unsupported();

		public Future submit(java.lang.Runnable task, object result) => throw Unsupported();

		public java.util.List invokeAll(java.util.Collection tasks) => throw Unsupported();

		public java.util.List invokeAll(java.util.Collection tasks, long timeout, TimeUnit unit) => throw Unsupported();

		public object invokeAny(java.util.Collection tasks) => throw Unsupported();

		public object invokeAny(java.util.Collection tasks, long timeout, TimeUnit unit) => throw Unsupported();

		private void Work()
		{
			while (true)
			{
				java.lang.Runnable task;
				lock (queue)
				{
					while (queue.Count == 0 && !shut)
					{
						Monitor.Wait(queue);
					}
					if (queue.Count == 0)
					{
						workers--;
						Monitor.PulseAll(queue);
						return;
					}
					task = queue.Dequeue();
				}
				try
				{
					task.run();
				}
				catch (global::System.Exception e)
				{
					global::System.Console.Error.WriteLine("Exception in thread \"" + Thread.CurrentThread.Name + "\" " + e);
				}
			}
		}

		private static java.lang.UnsupportedOperationException Unsupported() => new java.lang.UnsupportedOperationException("not supported by this executor");
	}
}
