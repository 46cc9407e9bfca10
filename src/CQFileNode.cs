/*
 * Pairs a file string with a list of dependent strings, both given to the constructor and never
 * replaced.
 */
using System;
using IKVM.Attributes;

public class CQFileNode : java.lang.Object
{
	private String file;
	
	[Signature("Ljava/util/ArrayList<Ljava/lang/String;>;")]
	private java.util.ArrayList dependents;

	[LineNumberTable((ushort)15)]
	public virtual String getFile()
	{
		return file;
	}

	[Signature("()Ljava/util/ArrayList<Ljava/lang/String;>;")]
	[LineNumberTable((ushort)19)]
	public virtual java.util.ArrayList getDependents()
	{
		return this.dependents;
	}

	[Signature("(Ljava/lang/String;Ljava/util/ArrayList<Ljava/lang/String;>;)V")]
	[LineNumberTable(new byte[]
	{
		159,
		140,
		98,
		105,
		104,
		104
	})]
	public CQFileNode(String file, java.util.ArrayList dependents)
	{
		this.file = file;
		// Keeps the caller's list object itself, not a copy, so changes made by the caller or
		// through getDependents are shared.
		this.dependents = dependents;
	}
}
