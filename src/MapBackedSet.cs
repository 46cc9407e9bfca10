/*
 * Presents the keys of a supplied map as a java Set, storing Boolean.TRUE as every value. Each
 * operation delegates to the map, so the set takes on the map's ordering, null handling and
 * concurrency behaviour, and direct changes to the map show through. Serialization is handed to
 * the runtime's Java-style object serialization.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Security;
using IKVM.Attributes;
using IKVM.Runtime;

	[Serializable]
	[Implements(new string[] { "java.io.Serializable" })]
	[Signature("<E:Ljava/lang/Object;>Ljava/util/AbstractSet<TE;>;Ljava/io/Serializable;")]
	[SourceFile("ConcurrentHashSet.java")]
	public class MapBackedSet : global::java.util.AbstractSet, global::java.io.Serializable.__Interface, ISerializable
	{
		[LineNumberTable((ushort)42)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override int size()
		{
			return this.map.size();
		}

		[LineNumberTable((ushort)47)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool contains(object o)
		{
			return this.map.containsKey(o);
		}

		[Signature("()Ljava/util/Iterator<TE;>;")]
		[LineNumberTable((ushort)52)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override global::java.util.Iterator iterator()
		{
			// Iterates the map's key-set view, so removing through the iterator, where the map
			// allows it, removes the map entry.
			return this.map.keySet().iterator();
		}

		[Signature("(TE;)Z")]
		[LineNumberTable((ushort)57)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool add(object o)
		{
			// put returns the previous value, which is null only when the element was new, so
			// adding a duplicate returns false.
			return this.map.put(o, global::java.lang.Boolean.TRUE) == null;
		}

		[LineNumberTable((ushort)62)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool remove(object o)
		{
			// True only when an entry was actually removed, since every stored value is non-null.
			return this.map.remove(o) != null;
		}

		[LineNumberTable(new byte[] { 159, 126, 162, 108 })]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void clear()
		{
			this.map.clear();
		}

		[Signature("(Ljava/util/Map<TE;Ljava/lang/Boolean;>;)V")]
		[LineNumberTable(new byte[] { 159, 135, 162, 105, 104 })]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public MapBackedSet(global::java.util.Map map)
		{
			this.map = map;
		}

		[Signature("(Ljava/util/Map<TE;Ljava/lang/Boolean;>;Ljava/util/Collection<TE;>;)V")]
		[LineNumberTable(new byte[] { 159, 134, 162, 105, 104, 105 })]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public MapBackedSet(global::java.util.Map map, global::java.util.Collection collection)
		{
			// map must be assigned before addAll, because addAll calls add, which writes into map.
			this.map = map;
			this.addAll(collection);
		}

		[HideFromJava]
		[SecurityCritical]
		protected virtual void GetObjectData(SerializationInfo serializationInfo, StreamingContext streamingContext)
		{
			ikvm.@internal.Serialization.writeObject(this, serializationInfo);
		}

		[HideFromJava]
		protected MapBackedSet(SerializationInfo serializationInfo, StreamingContext streamingContext)
		{
			ikvm.@internal.Serialization.readObject(this, serializationInfo);
		}

		void ISerializable.GetObjectData(SerializationInfo p0, StreamingContext p1)
		{
			// Forwards to the virtual method so that a subclass override of GetObjectData is the
			// one used.
			this.GetObjectData(p0, p1);
		}

		[Modifiers(Modifiers.Protected | Modifiers.Final)]
		[Signature("Ljava/util/Map<TE;Ljava/lang/Boolean;>;")]
		protected internal global::java.util.Map map;

		private const long serialVersionUID = -8347878570391674042L;
	}
