/*
 * A thread-safe set whose elements are stored as keys of a ConcurrentHashMap.
 */
using System;
using java.io;
using java.util;

[Serializable]
public class ConcurrentHashSet : MapBackedSet
{
    private const long serialVersionUID = 8518578988740277828L;

    public ConcurrentHashSet() : base(new java.util.concurrent.ConcurrentHashMap())
    {
    }

    public ConcurrentHashSet(Collection c) : base(new java.util.concurrent.ConcurrentHashMap(), c)
    {
    }

    public override bool add(object o)
    {
        // putIfAbsent atomically returns the previous value, so add returns true only for the
        // caller that first inserts o.
        java.lang.Boolean v = (java.lang.Boolean)((java.util.concurrent.ConcurrentMap)map).putIfAbsent(o, java.lang.Boolean.TRUE);
        return (v == null);
    }
}
