/*
 * Checks a local file into the repository, or creates and uploads it when no node exists yet, as
 * one task run. RunInternal turns the file path into a path relative to curDirPath, builds a
 * CQNode from it and branches on whether that node exists. A new node gets its parent folder
 * ensured and the file uploaded beneath it. An existing node is checked in with the file's
 * dependents and lock tokens only if the current user holds its checkout or the lock menu is
 * disabled. Problems are reported through CQConnectorInterface's missing-file list or error
 * message instead of propagating.
 */
using java.lang;
using System.Collections.Generic;

public class CheckinOrUploadTask : CQTask
{
    private string cmsSession;
    private string versionLabel;
    private CQFileNode fileNode;
    private string userId;
    private string curDirPath;
    private bool isDAM;
    private bool ignoreLockTokens;
    private java.util.List lockTokenInfos;

    public CheckinOrUploadTask(string cmsSession, CQFileNode file, string versionLabel, string userId, string curDirPath, bool isDAM, java.util.List lockTokenInfos, bool ignoreLockTokens) : base("CheckinOrUploadTask")
    {
        this.cmsSession = cmsSession;
        this.fileNode = file;
        this.versionLabel = versionLabel;
        this.userId = userId;
        this.curDirPath = curDirPath;
        this.isDAM = isDAM;
        this.lockTokenInfos = lockTokenInfos;
        this.ignoreLockTokens = ignoreLockTokens;
    }

    public override void RunInternal()
    {
        string relativeFilePath = null;
        string original_localFilePath = null;

        try
        {
            // URLDecoder.decode later turns '+' into a space and '%xx' into a decoded byte, so
            // literal '%' and '+' are escaped first to survive that round trip.
            string encodedFilePath = fileNode.getFile().Replace("%", "%25").Replace("+", "%2b"); //escape '%' and '+' characters
            original_localFilePath = encodedFilePath;
            CQConnectorUtil.WriteStringToLog("localFilePath: " + original_localFilePath);
            relativeFilePath = CQConnectorUtil.getRelativePath(original_localFilePath, curDirPath, "\\");
            // An empty result or one starting with ".." cannot be mapped to a node, so the file is
            // listed as missing and nothing is uploaded.
            if (relativeFilePath == null || relativeFilePath.Length == 0 || relativeFilePath.StartsWith("..", System.StringComparison.Ordinal))
            {
                CQConnectorInterface.AddToMissingFile("Checkin failed (Cannot resolve node): " + original_localFilePath);
                return;
            }
            // Both paths are decoded here, so the node path and both branches below use the real
            // name: "a%2bb%25" is the file "a+b%".
            relativeFilePath = java.net.URLDecoder.decode(relativeFilePath.Replace('\\', '/'), "UTF-8");
            original_localFilePath = java.net.URLDecoder.decode(original_localFilePath, "UTF-8");

            CQNode node = new CQNode(cmsSession, null, relativeFilePath, userId);

            if (!node.exists())
            {
                // Node does not exist.
                // Create node and Upload Content then Checkin
                string parentPath = CQConnectorInterface.EnsureExist(cmsSession, isDAM, relativeFilePath.Substring(0, relativeFilePath.LastIndexOf('/')));
                if (parentPath != null)
                {
                    CQNode parentNode = new CQNode(cmsSession, null, parentPath, userId);
                    parentNode.setComment(versionLabel);
                    string fileName = relativeFilePath.Substring(relativeFilePath.LastIndexOf('/') + 1);
                    CQConnectorUtil.WriteStringToLog("  {uploadAllNodesContent} upload single file", original_localFilePath);CQConnectorInterface.uploadSingleNode(cmsSession, parentNode, original_localFilePath, fileName, null, userId, false, null);
                    CQConnectorUtil.WriteStringToLog("  {uploadAllNodesContent} upload single file", original_localFilePath, true);
                }
                return;
            }

            // Without the current user's checkout the task stops here, and only a checkout held by
            // someone else is reported as a missing file. When the lock menu is disabled this gate
            // is skipped entirely.
            if (!node.isCheckedOutByCurrentUser() && !CQConnectorUtil.IsLockUnLockMenuDisabled())
            {
                if (node.isCheckedOut())
                {
                    CQConnectorInterface.AddToMissingFile(original_localFilePath);
                }
                return;
            }

            // Node already exists.
            // Update node Metadata and upload updated content then checkin
            var dependentsArray = (string[])fileNode.getDependents().toArray(new string[fileNode.getDependents().size()]);
            CQConnectorUtil.WriteStringToLog("  {uploadAllNodesContent} Upload Content", relativeFilePath);
            // A checkin failure is logged and its message kept, and the closing log line still
            // runs.
            try
            {
                CQConnectorInterface.ExecuteCheckin(cmsSession, node
                                        , original_localFilePath, node.getPath(), versionLabel
                                        , dependentsArray, lockTokenInfos, ignoreLockTokens);
            }
            catch (System.Exception e)
            {
                CQConnectorUtil.WriteStackToLog(e);
                CQConnectorInterface.SetErrorMessage(java.lang.Throwable.instancehelper_getMessage(e));
            }

            CQConnectorUtil.WriteStringToLog("  {uploadAllNodesContent} Upload Content", relativeFilePath, true);
        }
        catch (System.Exception e) when (e is java.lang.StringIndexOutOfBoundsException || e is System.ArgumentOutOfRangeException)
        {
            CQConnectorInterface.SetErrorMessage(original_localFilePath + " cannot be resolved.");
        }
        catch (System.Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e);
            CQConnectorInterface.SetErrorMessage(e.Message);
        }
    }
}
