/*
 * Collects the outcome of concurrent work: a status flag, an error counter, a set of error
 * messages and a set of strings, each kept once globally and once per node path in maps keyed by
 * that path. Initialize must run first, since it creates every store, and calling it again resets
 * them all. The global and per-node stores are separate, so writing one never touches the other;
 * callers that want both must call both overloads. The per-node writers create a path's entry on
 * first use, and the readers give 0, an empty string or true for a path that was never written.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Concurrent;
using java.util.concurrent;
using java.util.concurrent.atomic;

public class CQErrorHandling : java.lang.Object
{

    private ConcurrentHashSet errorMessage;
    private ConcurrentHashSet stringList;
    private AtomicBoolean status;
    private AtomicInteger count;
    /// <summary>
    /// Keyed by node path; the casts in the readers show that errorMessageMap and stringListMap
    /// hold a ConcurrentHashSet per path and countMap holds an AtomicInteger.
    /// </summary>
    private ConcurrentHashMap errorMessageMap;
    private ConcurrentHashMap stringListMap;
    private ConcurrentHashMap countMap;

    public virtual void Initialize()
    {
        // New objects replace the old ones rather than clearing them, which resets status to false
        // and count to 0 in the same pass.
        this.errorMessage = new ConcurrentHashSet();
        this.stringList = new ConcurrentHashSet();
        this.status = new AtomicBoolean(false);
        this.count = new AtomicInteger(0);
        this.errorMessageMap = new ConcurrentHashMap();
        this.stringListMap = new ConcurrentHashMap();
        this.countMap = new ConcurrentHashMap();
    }

    public virtual void SetStatus(bool status)
    {
        this.status.set(status);
    }

    public virtual bool GetStatus()
    {
        return this.status.get();
    }

    public virtual void SetCount(int value)
    {
        this.count.set(value);
    }

    public virtual void ClearCountMap()
    {
        // Drops the per-node counters only; the global count set by SetCount and IncrementCount()
        // keeps its value.
        this.countMap.clear();
    }

    public virtual int GetCount()
    {
        return this.count.get();
    }

    public virtual int GetCount(string nodeLocalPath)
    {
        // A path that was never incremented reads as 0.
        if (this.countMap.containsKey(nodeLocalPath))
        {
            AtomicInteger nodeCount = (AtomicInteger)this.countMap.get(nodeLocalPath);
            return nodeCount.get();
        }
        return 0;
    }

    public virtual void IncrementCount()
    {
        this.count.incrementAndGet();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public virtual void IncrementCount(string nodeLocalPath)
    {
        // The check and the put are two steps, so the method is synchronized: otherwise two
        // threads that both find the key absent would each store a new counter and lose one
        // increment.
        if (this.countMap.containsKey(nodeLocalPath))
        {
            AtomicInteger nodeCount = (AtomicInteger)this.countMap.get(nodeLocalPath);
            nodeCount.incrementAndGet();
        }
        else
        {
            // A new path starts at 0 and is incremented at once, so its first call leaves the
            // counter at 1 and the second at 2.
            AtomicInteger nodeCount = new AtomicInteger(0);
            nodeCount.incrementAndGet();
            this.countMap.put(nodeLocalPath, nodeCount);
        }
    }

    public virtual void ClearErrorMessage()
    {
        // Empties the global set and every per-node set in one call.
        this.errorMessage.clear();
        this.errorMessageMap.clear();
    }

    public virtual void AddErrorMessage(string errMsg)
    {
        // Null, empty and the literal text "null" are skipped.
        if (string.IsNullOrEmpty(errMsg) || errMsg == "null")
        {
            return;
        }
        this.errorMessage.add(errMsg);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public virtual void AddErrorMessage(string errMsg, string nodeLocalPath)
    {
        // Applies the same filter as the global overload, and a rejected message creates no entry
        // for the path.
        if (string.IsNullOrEmpty(errMsg) || errMsg == "null")
        {
            return;
        }
        // The per-node set is created in the same synchronized check-then-put way as the
        // counters.
        if (this.errorMessageMap.containsKey(nodeLocalPath))
        {
            ConcurrentHashSet messages = (ConcurrentHashSet)this.errorMessageMap.get(nodeLocalPath);
            messages.add(errMsg);
        }
        else
        {
            ConcurrentHashSet messages = new ConcurrentHashSet();
            messages.add(errMsg);
            this.errorMessageMap.put(nodeLocalPath, messages);
        }
    }

    public virtual string GetErrorMessage()
    {
        // Each message is followed by a newline, so messages "a" and "b" come back as "a\nb\n" in
        // the set's iteration order, and an empty set gives "".
        StringBuilder builder = new StringBuilder();
        java.util.Iterator iterator = this.errorMessage.iterator();
        while (iterator.hasNext())
        {
            string message = (string)iterator.next();
            builder.Append(message);
            builder.Append("\n");
        }
        return builder.ToString();
    }

    public virtual string GetErrorMessage(string nodeLocalPath)
    {
        StringBuilder builder = new StringBuilder();
        // An unknown path yields an empty string.
        if (this.errorMessageMap.containsKey(nodeLocalPath))
        {
            ConcurrentHashSet messages = (ConcurrentHashSet)this.errorMessageMap.get(nodeLocalPath);
            java.util.Iterator iterator = messages.iterator();
            while (iterator.hasNext())
            {
                string message = (string)iterator.next();
                builder.Append(message);
                builder.Append("\n");
            }
        }
        return builder.ToString();
    }

    public virtual void ClearStringList()
    {
        this.stringList.clear();
        this.stringListMap.clear();
    }

    public virtual void AddToStringList(string @string)
    {
        // Unlike AddErrorMessage, this applies no filter, so empty strings are stored as well.
        this.stringList.add(@string);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public virtual void AddToStringList(string @string, string nodeLocalPath)
    {
        if (this.stringListMap.containsKey(nodeLocalPath))
        {
            ConcurrentHashSet strings = (ConcurrentHashSet)this.stringListMap.get(nodeLocalPath);
            strings.add(@string);
        }
        else
        {
            ConcurrentHashSet strings = new ConcurrentHashSet();
            strings.add(@string);
            this.stringListMap.put(nodeLocalPath, strings);
        }
    }

    public virtual string GetStringListAsString()
    {
        // Items are joined with no separator, so "x" and "y" come back as "xy" or "yx" depending
        // on the set's order.
        StringBuilder builder = new StringBuilder();
        java.util.Iterator iterator = this.stringList.iterator();
        while (iterator.hasNext())
        {
            string item = (string)iterator.next();
            builder.Append(item);
        }
        return builder.ToString();
    }

    public virtual string GetStringListAsString(string nodeLocalPath)
    {
        StringBuilder builder = new StringBuilder();
        if (this.stringListMap.containsKey(nodeLocalPath))
        {
            ConcurrentHashSet strings = (ConcurrentHashSet)this.stringListMap.get(nodeLocalPath);
            java.util.Iterator iterator = strings.iterator();
            while (iterator.hasNext())
            {
                string item = (string)iterator.next();
                builder.Append(item);
            }
        }
        return builder.ToString();
    }

    public virtual bool IsStringListEmpty()
    {
        // Also reports empty while Initialize has not run and the field is still null.
        return this.stringList == null || this.stringList.isEmpty();
    }

    public virtual bool IsStringListEmpty(string nodeLocalPath)
    {
        // A path that has no entry counts as empty.
        if (this.stringListMap.containsKey(nodeLocalPath))
        {
            ConcurrentHashSet strings = (ConcurrentHashSet)this.stringListMap.get(nodeLocalPath);
            return strings == null || strings.isEmpty();
        }
        return true;
    }
}
