/*
 * Runs two kinds of queued CQTask work against a CMS session: checking out a node together with
 * its dependents, and downloading one node's content to a local file. CQCheckoutTask checks out
 * the node through its owner, then resolves each dependent name against the node's parent folder.
 * It hands each existing dependent back to the owner's checkoutFiles and records missing ones with
 * AddToMissingFile. CQDownloadTask fetches content through MyHttpClient and can mark the saved
 * file read-only. Both tasks report problems through the connector's static missing-file list and
 * error message rather than throwing.
 */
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
				// A node already checked out by this user skips the checkout call and goes
				// straight to dependent handling.
				if (!this.node.isCheckedOutByCurrentUser())
				{
					if (this.node.isCheckedOut())
					{
						CQConnectorInterface.AddToMissingFile("File is already checked out by other user: " + path);
						return;
					}
					if (!this.owner.NodeTryCheckout(this.cmsSession, this.node, path, this.isNodeDamAsset, this.node.getUserID(), this.filePath, this.ignoreLockTokens))
					{
						return;
					}
				}
				// Returning here also leaves the node's checked-out-by-current-user flag unset; it
				// is only set when dependents are requested.
				if (!this.checkoutWithDependents)
				{
					return;
				}
				this.node.setCheckedOutByCurrentUser(true);
				List fmDependents = this.node.getFmDependents();
				if (fmDependents != null)
				{
					// Dependent names are relative to the node's folder, so "/a/b/x.fm" gives
					// "/a/b/". A path with no "/" gives index -1 + 1 = 0, an empty prefix.
					string parentFolder = path.Substring(0, path.LastIndexOf("/") + 1);
					Iterator iterator = fmDependents.iterator();
					string userID = this.node.getUserID();
					while (iterator.hasNext())
					{
						string dependentPath = parentFolder + (string)iterator.next();
						CQNode dependentNode = new CQNode(this.cmsSession, null, dependentPath, userID);
						CQConnectorUtil.WriteStringToLog("  {downloadNodeAndDependents} Get Path", dependentPath);
						// The resolved node path is used only when the dependent exists; otherwise
						// the built path is what gets reported as missing.
						string dependentNodePath = (!dependentNode.exists()) ? dependentPath : dependentNode.getPath();
						CQConnectorUtil.WriteStringToLog("  {downloadNodeAndDependents} Get Path", dependentPath, true);
						if (!dependentNode.exists())
						{
							CQConnectorInterface.AddToMissingFile(dependentNodePath);
						}
						else
						{
							CQNode node = new CQNode(this.cmsSession, null, dependentNodePath, userID);
							// Each dependent is passed on with the same user, view-only,
							// dependents and lock-token flags as this task.
							this.owner.checkoutFiles(this.cmsSession, node, dependentNodePath, this.curDirIsViewOnly, userID, this.checkoutWithDependents, this.ignoreLockTokens);
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				// Only exceptions that map to java.lang.Exception are logged and stored as the
				// error message; anything else is rethrown unchanged.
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
			// The local file is touched only when the content fetch reports success; a failure
			// just adds the node path, with a prefix, to the missing-file list.
			if (MyHttpClient.GetNodeContent(this.cmsSession, this.nodePath, this.filePath))
			{
				java.io.File file = new java.io.File(this.filePath);
				if (this.readOnly)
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
