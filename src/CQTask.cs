/*
 * Base for runnable jobs that log a start and an end line with a shared count of tasks in flight.
 * Subclasses supply RunInternal, and run wraps it so that a java exception is logged instead of
 * escaping, then calls PostRun to decrement the counter. The counter stays balanced only if
 * Prerun, which increments it, is called once for each run.
 */
using System;
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using IKVM.Runtime;

	public abstract class CQTask : global::java.lang.Object, global::java.lang.Runnable
	{
		[LineNumberTable(4)]
		static CQTask()
		{
			CQTask.concurrentTasks = new global::java.util.concurrent.atomic.AtomicInteger(0);
		}

		[LineNumberTable(33)]
		public static global::java.util.concurrent.atomic.AtomicInteger getConcurrentTasks()
		{
			return CQTask.concurrentTasks;
		}

		[LineNumberTable(new byte[] { 159, 138, 130, 127, 31 })]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual void PostRun()
		{
			// getAndDecrement logs the count before this task leaves it: with 3 tasks running,
			// this logs 3 and leaves 2.
			CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("End ").append(this.taskName).append(": NUMBER OF CONCURRENT TASKS: ").append(CQTask.getConcurrentTasks().getAndDecrement()).toString());
		}

		[LineNumberTable(new byte[] { 159, 141, 162, 105, 104 })]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public CQTask(string taskName)
		{
			this.taskName = taskName;
		}

		[LineNumberTable(new byte[] { 159, 139, 98, 127, 31 })]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual void Prerun()
		{
			// incrementAndGet logs the count after this task is added: going from 2 to 3 logs 3.
			CQConnectorUtil.WriteStringToLog(new global::java.lang.StringBuilder().append("START ").append(this.taskName).append(": NUMBER OF CONCURRENT TASKS: ").append(CQTask.getConcurrentTasks().incrementAndGet()).toString());
		}

		[LineNumberTable(new byte[] { 159, 136, 98, 190, 3, 98, 159, 7, 103 })]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual void run()
		{
			try
			{
				this.RunInternal();
			}
			catch (Exception ex)
			{
				// Exceptions that don't map to java.lang.Exception are rethrown, so PostRun is
				// skipped and the counter is not decremented.
				global::java.lang.Exception ex2 = ByteCodeHelper.MapException<global::java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
				if (ex2 == null)
				{
					throw;
				}
				CQConnectorUtil.WriteStackToLog(ex2, new global::java.lang.StringBuilder().append("!!! Task Failed !!! Task name is: ").append(this.taskName).toString());
			}
			this.PostRun();
		}

		public abstract void RunInternal();

		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private string taskName;

		public static global::java.util.concurrent.atomic.AtomicInteger concurrentTasks;
	}
