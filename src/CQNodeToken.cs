/*
 * Holds one lock record: a node path, lock token and user id, plus either a file modification time
 * or a file path. It also keeps one process-wide set of such records, created when the class
 * initializes and shared by reference, so what any caller adds through GetNodeTokenList is seen by
 * every other caller until ClearNodeTokenList empties it.
 */
using System;
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using IKVM.Runtime;

	public class CQNodeToken : global::java.lang.Object
	{
		[LineNumberTable(8)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		static CQNodeToken()
		{
			CQNodeToken.m_lockTokenList = new ConcurrentHashSet();
		}

		[LineNumberTable(new byte[] { 159, 140, 130, 105, 104, 104, 104, 105, 104 })]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal CQNodeToken(string nodePath, string lockToken, string userId, long fileModTime)
		{
			this.nodePath = nodePath;
			this.lockToken = lockToken;
			this.userId = userId;
			this.setFileModTime(fileModTime);
			this.filePath = null;
		}

		[LineNumberTable(new byte[] { 159, 138, 130, 105, 104, 104, 104, 105, 105 })]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal CQNodeToken(string nodePath, string lockToken, string userId, string filePath)
		{
			this.nodePath = nodePath;
			this.lockToken = lockToken;
			this.userId = userId;
			this.filePath = filePath;
			this.setFileModTime(0L);
		}

		[LineNumberTable(31)]
		public virtual string getLockToken()
		{
			return this.lockToken;
		}

		[LineNumberTable(27)]
		public virtual string getNodePath()
		{
			return this.nodePath;
		}

		[LineNumberTable(43)]
		public virtual string getFilePath()
		{
			return this.filePath;
		}

		[LineNumberTable(39)]
		public virtual long getFileModTime()
		{
			return this.fileModTime;
		}

		[LineNumberTable(new byte[] { 159, 131, 162, 104 })]
		public virtual void setFileModTime(long fileModTime)
		{
			this.fileModTime = fileModTime;
		}

		[LineNumberTable(35)]
		public virtual string getUserId()
		{
			return this.userId;
		}

		[LineNumberTable(new byte[] { 159, 128, 98, 107 })]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ClearNodeTokenList()
		{
			CQNodeToken.m_lockTokenList.clear();
		}

		[Signature("()LConcurrentHashSet<LCQNodeToken;>;")]
		[LineNumberTable(52)]
		public static ConcurrentHashSet GetNodeTokenList()
		{
			return CQNodeToken.m_lockTokenList;
		}

		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private string nodePath;

		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private string lockToken;

		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private string userId;

		/// <summary>
		/// The only instance field that is not final, since setFileModTime may change it after
		/// construction.
		/// </summary>
		private long fileModTime;

		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private string filePath;

		[Signature("LConcurrentHashSet<LCQNodeToken;>;")]
		private static ConcurrentHashSet m_lockTokenList;
	}
