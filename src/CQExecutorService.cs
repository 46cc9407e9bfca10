/*
 * Wraps a fixed-size java.util.concurrent thread pool and forwards the executor calls it
 * implements to that pool. It also exposes a status flag, task messages, a missing-file list and
 * an internal-error count, all kept in one static CQErrorHandling that every instance shares. The
 * static constructor creates that shared object, and each instance constructor reinitializes it,
 * so building a second CQExecutorService wipes whatever was recorded through the first. The pool
 * exists only after initCQExecutor, which sizes it from CQConnectorInterface.MYTHREADS; submit,
 * execute, invokeAll, invokeAny and the shutdown and termination methods need that call first.
 */
using java.util;
using java.util.concurrent;
using java.util.concurrent.atomic;

public class CQExecutorService : java.lang.Object, java.util.concurrent.ExecutorService, java.util.concurrent.Executor
{

    private java.util.concurrent.ExecutorService target;
    /// <summary>
    /// Static, so every instance reads and writes the same store.
    /// </summary>
    private static CQErrorHandling taskStatus;

    public virtual string GetMissingFileList()
    {
        // The logged text and the returned text come from two separate calls that build the list.
        // Items are joined with no separator.
        CQConnectorUtil.WriteStringToLog("{GetMissingFileList} : " + taskStatus.GetStringListAsString());
        return taskStatus.GetStringListAsString();
    }

    public virtual bool GetTaskStatus()
    {
        CQConnectorUtil.WriteStringToLog("GetTaskStatus: Value " + (taskStatus.GetStatus() == false ? "False" : "True"));
        return taskStatus.GetStatus();
    }

    public virtual void execute(java.lang.Runnable command)
    {
        this.target.execute(command);
    }

    public virtual void ClearTaskMessage()
    {
        taskStatus.ClearErrorMessage();
    }

    public virtual void AddTaskMessage(string message)
    {
        // CQErrorHandling drops null, empty and "null" messages.
        taskStatus.AddErrorMessage(message);
    }

    public virtual void AddTaskMessage(string message, string nodeLocalPath)
    {
        taskStatus.AddErrorMessage(message, nodeLocalPath);
    }

    public virtual string GetTaskMessage()
    {
        return taskStatus.GetErrorMessage();
    }

    public virtual string GetTaskMessage(string nodeLocalPath)
    {
        return taskStatus.GetErrorMessage(nodeLocalPath);
    }

    public virtual void ClearMissingFileList()
    {
        taskStatus.ClearStringList();
    }

    public virtual void AddToMissingFileList(string file)
    {
        taskStatus.AddToStringList(file);
    }

    public virtual void AddToMissingFileList(string file, string nodeLocalPath)
    {
        taskStatus.AddToStringList(file, nodeLocalPath);
    }

    public virtual bool IsMissingFileListEmpty()
    {
        return taskStatus.IsStringListEmpty();
    }

    public virtual bool IsMissingFileListEmpty(string nodeLocalPath)
    {
        return taskStatus.IsStringListEmpty(nodeLocalPath);
    }

    public virtual string GetMissingFileList(string nodeLocalPath)
    {
        return taskStatus.GetStringListAsString(nodeLocalPath);
    }

    public virtual int GetInternalError()
    {
        // Returns only the global counter, which InternalError() and SetInternalError feed; the
        // per-node count comes from the overload.
        return CQExecutorService.taskStatus.GetCount();
    }

    public virtual int GetInternalError(string nodeLocalPath)
    {
        return CQExecutorService.taskStatus.GetCount(nodeLocalPath);
    }

    public virtual void InternalError()
    {
        // Raises the global count only. InternalError(nodeLocalPath) keeps a separate per-node
        // counter, so a caller who wants both must call both.
        taskStatus.IncrementCount();
    }

    public virtual void InternalError(string nodeLocalPath)
    {
        taskStatus.IncrementCount(nodeLocalPath);
    }

    public virtual void SetInternalError(int value)
    {
        taskStatus.SetCount(value);
    }

    public virtual void ClearCountMap()
    {
        taskStatus.ClearCountMap();
    }

    public virtual void initCQExecutor()
    {
        // Each call builds a new pool and replaces the reference; this method does not shut down
        // any pool created earlier.
        this.target = java.util.concurrent.Executors.newFixedThreadPool(CQConnectorInterface.MYTHREADS);
    }

    public virtual void shutdown()
    {
        this.target.shutdown();
    }

    public virtual bool isTerminated()
    {
        return this.target.isTerminated();
    }

    public virtual bool awaitTermination(long timeout, TimeUnit unit)
    {
        return this.target.awaitTermination(timeout, unit);
    }

    public CQExecutorService() : base()
    {
        // The static constructor has already created taskStatus, so this call resets the shared
        // store: status becomes false, count 0, and every set and map is new.
        InitTaskStatus();
    }

    public virtual void SetTaskStatus(bool status)
    {
        taskStatus.SetStatus(status);
    }

    public virtual void InitTaskStatus()
    {
        taskStatus.Initialize();
    }

    public virtual java.util.List invokeAll(java.util.Collection tasks)
    {
        return this.target.invokeAll(tasks);
    }

    public virtual java.util.List invokeAll(java.util.Collection tasks, long timeout, java.util.concurrent.TimeUnit unit)
    {
        return this.target.invokeAll(tasks, timeout, unit);
    }

    public virtual object invokeAny(java.util.Collection tasks)
    {
        return this.target.invokeAny(tasks);
    }

    public virtual object invokeAny(java.util.Collection tasks, long timeout, java.util.concurrent.TimeUnit unit)
    {
        return this.target.invokeAny(tasks, timeout, unit);
    }

    public virtual bool isShutdown()
    {
        return this.target.isShutdown();
    }

    public virtual java.util.List shutdownNow()
    {
        return this.target.shutdownNow();
    }

    public virtual java.util.concurrent.Future submit(java.util.concurrent.Callable task)
    {
        return this.target.submit(task);
    }

    public virtual java.util.concurrent.Future submit(java.lang.Runnable task)
    {
        return this.target.submit(task);
    }

    public virtual java.util.concurrent.Future submit(java.lang.Runnable task, object result)
    {
        return this.target.submit(task, result);
    }

    static CQExecutorService()
    {
        // Runs once, before the first instance is built or any static member is used, so
        // taskStatus is non-null by the time any instance method runs.
        taskStatus = new CQErrorHandling();
    }
}
