/*
 * Holds the settings of one cached file entry: a session string, a path, a read-only flag, a
 * dependency flag and a visited marker. The session, path and dependency flag are fixed at
 * construction; the read-only flag and visited marker can change later through their setters.
 */
using System;
using IKVM.Attributes;

public class CQFileCache : java.lang.Object
{
	private String cmsSession;
	
	private String filePath;
	
	private bool readOnly;
	
	private bool visited;
	
	private bool deps;

	[LineNumberTable((ushort)43)]
	public virtual bool isVisited()
	{
		return visited;
	}

	[LineNumberTable(new byte[]
	{
		159,
		140,
		129,
		70,
		105,
		104,
		104,
		104,
		104,
		104
	})]
	public CQFileCache(String cmsSession, String filePath, bool readOnly, bool deps)
	{
		this.cmsSession = cmsSession;
		this.filePath = filePath;
		this.readOnly = readOnly;
		this.deps = deps;
		// Every new entry starts unvisited; only setVisited changes the marker afterward.
		this.setVisited(false);
	}

	[LineNumberTable((ushort)27)]
	public virtual String getFilePath()
	{
		return this.filePath;
	}

	[LineNumberTable((ushort)31)]
	public virtual bool isReadOnly()
	{
		return readOnly;
	}

	[LineNumberTable(new byte[]
	{
		159,
		133,
		161,
		67,
		104
	})]
	public virtual void setVisited(bool visited)
	{
		this.visited = visited;
	}

	[LineNumberTable((ushort)19)]
	public virtual bool withDeps()
	{
		// Returns the deps value given to the constructor, which no method changes later.
		return deps;
	}

	[LineNumberTable((ushort)23)]
	public virtual String getCmsSession()
	{
		return this.cmsSession;
	}

	[LineNumberTable(new byte[]
	{
		159,
		134,
		161,
		67,
		104
	})]
	public virtual void setReadOnly(bool value)
	{
		this.readOnly = value;
	}
}
