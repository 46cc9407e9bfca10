using IKVM.Attributes;
using IKVM.Runtime;
using System;
using System.Runtime.CompilerServices;
using java.util;

public partial class CQConnectorInterface : java.lang.Object
{
	internal partial class CQCheckoutTask : CQTask
	{
		[LineNumberTable(new byte[]
		{
			154, 187, 98, 109, 113, 110, 127, 1, 134, 127,
			25, 134, 105, 102, 109, 109, 103, 118, 104, 142,
			108, 127, 4, 147, 109, 119, 142, 106, 170, 115,
			159, 12, byte.MaxValue, 1, 70, 227, 61, 99, 109, 141
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void RunInternal()
		{
			try
			{
				string path = this.node.getPath();
				bool flag = !this.node.isCheckedOutByCurrentUser();
				if (flag)
				{
					bool flag2 = this.node.isCheckedOut();
					if (flag2)
					{
						CQConnectorInterface.AddToMissingFile("File is already checked out by other user: " + path);
						return;
					}
					bool flag3 = !this.owner.NodeTryCheckout(this.cmsSession, this.node, path, this.isNodeDamAsset, this.node.getUserID(), this.filePath, this.ignoreLockTokens);
					if (flag3)
					{
						return;
					}
				}
				bool flag4 = !this.checkoutWithDependents;
				if (flag4)
				{
					return;
				}
				this.node.setCheckedOutByCurrentUser(true);
				List fmDependents = this.node.getFmDependents();
				bool flag5 = fmDependents != null;
				if (flag5)
				{
					string text = path.Substring(0, path.LastIndexOf("/") + 1);
					Iterator iterator = fmDependents.iterator();
					string userID = this.node.getUserID();
					while (iterator.hasNext())
					{
						string text2 = text + (string)iterator.next();
						CQNode cQNode = new CQNode(this.cmsSession, null, text2, userID);
						CQConnectorUtil.WriteStringToLog("  {downloadNodeAndDependents} Get Path", text2);
						string path2 = (!cQNode.exists()) ? text2 : cQNode.getPath();
						CQConnectorUtil.WriteStringToLog("  {downloadNodeAndDependents} Get Path", text2, true);
						bool flag6 = !cQNode.exists();
						if (flag6)
						{
							CQConnectorInterface.AddToMissingFile(path2);
						}
						else
						{
							CQNode node = new CQNode(this.cmsSession, null, path2, userID);
							this.owner.checkoutFiles(this.cmsSession, node, path2, this.curDirIsViewOnly, userID, this.checkoutWithDependents, this.ignoreLockTokens);
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				java.lang.Exception exception = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
				if (exception == null)
				{
					throw;
				}
				CQConnectorUtil.WriteStackToLog(CQConnectorInterface.getStackTrace(exception));
				CQConnectorInterface.SetErrorMessage(exception.getMessage());
			}
		}
	}

	[InnerClass(null, Modifiers.Private | Modifiers.Static)]
	internal class CQDownloadTask : CQTask
	{
		[LineNumberTable(new byte[]
		{
			154, 175, 161, 68, 110, 104, 104, 104, 104
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal CQDownloadTask(string cmsSession, string nodePath, string filePath, bool readOnly) : base("Download")
		{
			this.nodePath = nodePath;
			this.filePath = filePath;
			this.cmsSession = cmsSession;
			this.readOnly = readOnly;
		}

		[LineNumberTable(new byte[]
		{
			154, 172, 66, 123, 146, 106, 136, 99, 159, 6
		})]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void RunInternal()
		{
			bool flag = MyHttpClient.GetNodeContent(this.cmsSession, this.nodePath, this.filePath);
			if (flag)
			{
				java.io.File file = new java.io.File(this.filePath);
				bool flag2 = this.readOnly;
				if (flag2)
				{
					file.setReadOnly();
				}
			}
			else
			{
				CQConnectorInterface.AddToMissingFile("Download failed: " + this.nodePath);
			}
		}

		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private string nodePath;

		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private string filePath;

		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private string cmsSession;

		[Modifiers(Modifiers.Private | Modifiers.Final)]
		private bool readOnly;
	}
}
