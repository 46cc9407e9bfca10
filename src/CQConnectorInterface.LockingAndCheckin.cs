using System;
using System.Collections;
using System.Text;
using org.json.simple;
using org.json.simple.parser;

public partial class CQConnectorInterface : java.lang.Object
{
    #region { All methods })

    /// <summary>
    /// Unlock the selected node
    /// </summary>
    /// <param name="cmsSession"></param>
    /// <param name="nodePath"></param>
    /// <param name="lockToken"></param>
    /// <param name="ignoreLockTokens"></param>
    /// <returns></returns>
    private static bool unlockNode(string cmsSession, string nodePath, string lockToken, bool ignoreLockTokens)
    {
        if (!ignoreLockTokens)
        {
            // When tokens are required, a null or empty token fails at once without any server
            // request.
            if (lockToken == null || lockToken.Length == 0)
            {
                return false;
            }
            CQConnectorUtil.WriteStringToLog("Unlocking using token: " + lockToken, nodePath);
        }
        else
        {
            CQConnectorUtil.WriteStringToLog("Unlocking without using token", nodePath);
        }
        // With ignoreLockTokens set, lockToken may be null and is passed through unchanged.
        bool ret = MyHttpClient.UnlockNode(cmsSession, nodePath, lockToken, ignoreLockTokens);
        if (ret)
        {
            CQConnectorUtil.WriteStringToLog("Unlocking Success", nodePath);
        }
        else
        {
            CQConnectorUtil.WriteStringToLog("Unlocking Failure", nodePath);
        }
        return (ret);
    }

    /// <summary>
    /// Cancel the checkout (revert from checkout) status of the selected node
    /// </summary>
    /// <param name="cmsSession"></param>
    /// <param name="cmsNodePath"></param>
    /// <param name="revertUnchangedFiles"></param>
    private void executeCancelCheckout(
        String cmsSession, CQNode cmsNode, String cmsNodePath, bool revertUnchangedFiles, String userId, java.util.List tokens, bool ignoreLockTokens)
    {
        try
        {
            bool isDelete = false;
            bool isUnlocked = false;


            String localFilePath = m_currentDir + cmsNodePath;

            String lockToken = null;
            if (!ignoreLockTokens)
            {
                lockToken = getTokenInfoFromList(cmsSession, cmsNodePath, tokens);
                CQConnectorUtil.WriteStringToLog("  {executeCancelCheckout} Get token = " + lockToken, cmsNodePath);
                if (lockToken == null)
                {
                    CQConnectorUtil.WriteStringToLog("  {executeCancelCheckout} !!! No Lock Token Supplied !!! ", cmsNodePath);

                    // With no token and the lock menu disabled, the local copy is refreshed
                    // without any unlock call, because no token exists to unlock with; if the menu
                    // is enabled, execution falls through and the unlock is attempted with a null
                    // token, which unlockNode rejects.
                    if (CQConnectorUtil.IsLockUnLockMenuDisabled())
                    {
                        CQConnectorUtil.WriteStringToLog("  {executeCancelCheckout} Delete local file", cmsNodePath);
                        CQConnectorUtil.deleteLocalFile(m_currentDir + cmsNodePath);
                        CQConnectorUtil.WriteStringToLog("  {executeCancelCheckout} Update local file", cmsNodePath);
                        // Force download
                        cmsNode.setCheckedOutByCurrentUser(false);
                        // Force download even when Lock Menu is greyed out
                        downloadContent(cmsSession, cmsNode, cmsNodePath, true, false);
                        return;
                    }
                }
            }

            if (revertUnchangedFiles)
            {
                java.io.File tmpLocalFile = new java.io.File(localFilePath);
                long creationTimeLocal = getCreationTimeInfo(cmsSession, cmsNodePath, tokens);
                long lastWriteTimeLocal = tmpLocalFile.exists() ? tmpLocalFile.lastModified() : 0;
                // The local file counts as changed only when its last-write time is later than the
                // recorded creation time; a missing file yields 0, so it never counts as changed
                // and the cancel goes ahead.
                if (creationTimeLocal < lastWriteTimeLocal)
                {
                    isDelete = true;
                }
            }


            // When revertUnchangedFiles is set and the local file was modified after creation,
            // nothing is unlocked, deleted or re-downloaded, so the local edits are kept and the
            // checkout stays in place.
            if (!isDelete)
            {
                CQConnectorUtil.WriteStringToLog("  {executeCancelCheckout} Is checked out by current user?", cmsNodePath);
                if (cmsNode.isCheckedOutByCurrentUser())
                {
                    CQConnectorUtil.WriteStringToLog("  {executeCancelCheckout} Trying to unlock", cmsNodePath);
                    if (unlockNode(cmsSession, cmsNode.getPath(), lockToken, ignoreLockTokens))
                    {
                        if (!ignoreLockTokens)
                        {
                            // After a successful unlock the token is still appended to the shared
                            // token list with a zero value in the last argument; this only happens
                            // when tokens are in use.
                            CQNodeToken.GetNodeTokenList().add(new CQNodeToken(cmsNodePath, lockToken, userId, 0L));
                        }
                        isUnlocked = true;
                    }
                }
                // The local file is deleted and downloaded again only after a successful unlock,
                // so a failed unlock leaves the user's local copy untouched.
                if (isUnlocked)
                {
                    CQConnectorUtil.WriteStringToLog("  {executeCancelCheckout} Delete local file", cmsNodePath);
                    CQConnectorUtil.deleteLocalFile(m_currentDir + cmsNodePath);
                    CQConnectorUtil.WriteStringToLog("  {executeCancelCheckout} Update local file", cmsNodePath);
                    // Force download
                    cmsNode.setCheckedOutByCurrentUser(false);
                    downloadContent(cmsSession, cmsNode, cmsNodePath, true, false);
                }
            }
        }
        catch (System.Exception exp)
        {
            CQConnectorUtil.WriteStackToLog(exp, cmsNodePath);
        }
    }

    /// <summary>
    /// This method calls the CQ service method to enable version control and locking for the given node.
    /// </summary>
    /// <param name="session"></param>
    /// <param name="nodePath"></param>
    /// <returns></returns>
    private static bool enableLocking(String session, String nodePath)
    {
        try
        {
            return (MyHttpClient.UpdateMixinProperties(session, nodePath));
        }
        catch (System.Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e, nodePath);
        }
        return (false);
    }

    /// <summary>
    /// Lock the given CQ node so that some changes can be made 
    /// without the danger of multiple users make changes on the same node simultaneously.
    /// </summary>
    /// <param name="cmsSession"></param>
    /// <param name="nodePath"></param>
    /// <param name="userId"></param>
    /// <param name="IsLockMenuEnabled"></param>
    /// <param name="ignoreLockTokens"></param>
    /// <returns></returns>
    private static string lockNode(string cmsSession, string nodePath, string userId, bool IsLockMenuEnabled, bool ignoreLockTokens)
    {
        //Disable lock/unlock menu: no lock is taken here
        if (!IsLockMenuEnabled) return null;

        // Goes to the four-argument overload, which takes the actual lock; when ignoreLockTokens
        // is set it locks without a token.
        return (lockNode(cmsSession, nodePath, userId, ignoreLockTokens));
    }

    /// <summary>
    /// This method appends a given token to a token list.
    /// </summary>
    /// <param name="nodePath"></param>
    /// <param name="lockToken"></param>
    /// <param name="userId"></param>
    /// <param name="filePath"></param>
    private void appendLockToken(String nodePath, String lockToken, String userId, String filePath)
    {
        CQNodeToken.GetNodeTokenList().add(new CQNodeToken(nodePath, lockToken, userId, filePath));
    }



    private static void setListOfMissingFile(String initString)
    {
        m_executor.AddToMissingFileList(initString);
    }

    /// <summary>
    /// This method issues a HTTP request to the CQ server to update the content of a given node.
    /// It also involves locking and unlocking of the concerned node.
    /// </summary>
    /// <param name="cmsSession"></param>
    /// <param name="cmsObjectNode"></param>
    /// <param name="localFilePath"></param>
    /// <param name="nodePath"></param>
    /// <param name="versionLabel"></param>
    /// <param name="dependency"></param>
    /// <returns></returns>
    private static bool updateContentOfNode(
    string cmsSession, CQNode cmsObjectNode, string localFilePath, string nodePath, string versionLabel, String[] dependency, java.util.List lockTokenInfos, bool ignoreLockTokens)
    {
        try
        {
            string userId = cmsObjectNode.getUserID();
            string lockToken = null;
            if (!ignoreLockTokens)
            {
                /* Get Lock Token from JSON returned from server */
                CQConnectorUtil.WriteStringToLog("  {updateContentOfNode} Get Token Info", nodePath);
                lockToken = getTokenInfoFromList(cmsSession, nodePath, lockTokenInfos);
                CQConnectorUtil.WriteStringToLog("  {updateContentOfNode} Get Token Info", nodePath, true);

                // Without a token the update stops here unless the lock menu is disabled, in which
                // case it goes on with a null token.
                if ((lockToken == null) && !CQConnectorUtil.IsLockUnLockMenuDisabled())
                {
                    CQConnectorUtil.WriteStringToLog("!!! Could not acquire token !!!", nodePath);
                    return false;
                }
            }

            CQConnectorUtil.WriteStringToLog("  {updateContentOfNode} Set FM_DEPENDENTS Property", nodePath); 
            setFMDependentProperty(cmsSession, cmsObjectNode, nodePath, dependency, cmsObjectNode.isDamAsset());
            CQConnectorUtil.WriteStringToLog("  {updateContentOfNode} Set FM_DEPENDENTS Property", nodePath, true);
            // Order matters: dependents are written while the node is still locked, then it is
            // unlocked, and only after that is the content uploaded as a check-in.
            if (!unlockNode(cmsSession, nodePath, lockToken, ignoreLockTokens))
            {
                // An unlock failure aborts the check-in only while the lock menu is enabled; with
                // it disabled the upload is tried anyway.
                if (CQConnectorUtil.IsLockUnLockMenuDisabled() == false)
                {
                    return false;
                }
            }
            else
            {
                if (!ignoreLockTokens)
                {
                    CQNodeToken.GetNodeTokenList().add(new CQNodeToken(nodePath, lockToken, userId, localFilePath));
                }
            }

            if (checkinSingleNode(cmsSession, cmsObjectNode, nodePath, localFilePath, versionLabel))
            {
                // Only nodes whose upload succeeded are recorded in m_newNodePathSet.
                m_newNodePathSet.add(nodePath);
                return (true);
            }
            return false;
        }
        catch (System.Exception exp)
        {
            CQConnectorUtil.WriteStackToLog(getStackTrace(exp));
            SetErrorMessage(exp.Message);
            return false;
        }
    }

    /// <summary>
    /// This method sets the version label of the latest version of a content node. This method does not create any new version.
    /// </summary>
    /// <param name="cmsSession"></param>
    /// <param name="nodePath"></param>
    /// <param name="versionLabel"></param>
    public virtual void addVersionLabelWebdav(String cmsSession, String nodePath, String versionLabel)
    {
        CQConnectorUtil.WriteStringToLog("  {addVersionLabel} Setting verion to: " + versionLabel, nodePath);

        try
        {
            String userId = MyHttpClient.GetUserID(cmsSession);
            CQNode cmsObjectNode = new CQNode(cmsSession, null, nodePath, userId);
            if (!cmsObjectNode.exists())
            {
                return;
            }

            String jcrVersionHistoryPath = MyHttpClient.GetAnyVersionNodePath(cmsSession, nodePath);
            if (jcrVersionHistoryPath != null)
            {
                CQNode versionHistoryNode = new CQNode(cmsSession, null, jcrVersionHistoryPath, userId);
                // Walks up one path segment at a time until a node of type NT_VERSIONHISTORY is
                // found; the loop ends once a path no longer exists, so it cannot climb forever.
                while (versionHistoryNode.exists() && !versionHistoryNode.getNodeType().Equals(NT_VERSIONHISTORY))
                {
                    String parentPath = versionHistoryNode.getPath().Substring(0, versionHistoryNode.getPath().LastIndexOf('/'));
                    versionHistoryNode = new CQNode(cmsSession, null, parentPath, userId);
                }
                // Without an existing version history that has children there is no version to
                // label, so the method returns quietly.
                if (!versionHistoryNode.exists() || versionHistoryNode.getChildren().isEmpty())
                {
                    return;
                }

                CQConnectorUtil.WriteStringToLog("  {addVersionLabel} Add Version Label", nodePath);
                String versionNode = getBaseVersionNode(cmsSession, versionHistoryNode, cmsObjectNode.getBaseVersion());
                // If no version's UUID matches the base version, no label is set and no error is
                // raised.
                if (versionNode != null)
                {
                    MyHttpClient.SetNodeVersionLabelWebdav(cmsSession, versionNode, versionLabel);
                }
                CQConnectorUtil.WriteStringToLog("  {addVersionLabel} Add Version Label", nodePath, true);
            }
        }
        catch (System.Exception exp)
        {
            CQConnectorUtil.WriteStackToLog(exp);
            SetErrorMessage(exp.Message);
        }
    }


    /// <summary>
    /// This method handles version labeling for a given content node. This method does not create any new version.
    /// </summary>
    /// <param name="cmsSession"></param>
    /// <param name="nodePath"></param>
    /// <param name="versionLabel"></param>
    public virtual void addVersionLabelHttp(String cmsSession, String nodePath, String versionLabel)
    {
        CQConnectorUtil.WriteStringToLog("  {addVersionLabel} Setting verion to: " + versionLabel, nodePath);

        try
        {
            String userId = MyHttpClient.GetUserID(cmsSession);
            CQNode cmsObjectNode = new CQNode(cmsSession, null, nodePath, userId);
            if (!cmsObjectNode.exists())
            {
                return;
            }

            CQConnectorUtil.WriteStringToLog("  {addVersionLabel} Add Version Label", nodePath);
			// The label is set over HTTP only when CQIsCustomPackageInstalled returns false;
			// otherwise this method just logs.
			if (!CQIsCustomPackageInstalled(cmsSession))
			{
				MyHttpClient.SetNodeVersionLabelHttp(cmsSession, nodePath, versionLabel);
			}
            CQConnectorUtil.WriteStringToLog("  {addVersionLabel} Add Version Label", nodePath, true);

        }
        catch (System.Exception exp)
        {
            CQConnectorUtil.WriteStackToLog(exp);
            SetErrorMessage(exp.Message);
        }
    }


    /// <summary>
    /// This method retrieves the path of the version node whose uuid matches the base version from a given version history node.
    /// If no such version node exists, null is returned.
    /// </summary>
    /// <param name="cmsSession"></param>
    /// <param name="versionHistoryNode"></param>
    /// <param name="baseVersion"></param>
    /// <returns></returns>
    private String getBaseVersionNode(String cmsSession, CQNode versionHistoryNode, String baseVersion)
    {
        try
        {
            String userId = MyHttpClient.GetUserID(cmsSession);

            java.util.Iterator it = versionHistoryNode.getChildren().iterator();
            while (it.hasNext())
            {
                String childNode = (String)it.next();
                // The JCR_VERSION_LABELS child is not a version node, so it is skipped before the
                // UUID comparison.
                if (childNode.Equals(JCR_VERSION_LABELS))
                {
                    continue;
                }

                CQNode versionNode = new CQNode(cmsSession, null, versionHistoryNode.getPath() + "/" + childNode, userId);
                // The first existing child whose UUID equals the base version wins; children that
                // no longer exist are skipped.
                if (versionNode.exists() && versionNode.getUUID().Equals(baseVersion))
                {
                    return versionNode.getPath();
                }
            }
        }
        catch (System.Exception exp)
        {
            CQConnectorUtil.WriteStackToLog(exp);
        }
        return null;
    }

    /// <summary>
    /// This method issues a HTTP request to the server to upload the content associated with a node. This methods executes in a synchronous fashion.
    /// </summary>
    /// <param name="cmsSession"></param>
    /// <param name="cmsObjectNode"></param>
    /// <param name="nodePath"></param>
    /// <param name="localFilePath"></param>
    /// <param name="comment"></param>
    /// <returns></returns>
    private static bool checkinSingleNode(string cmsSession, CQNode cmsObjectNode, String nodePath, String localFilePath, string comment)
    {
        try
        {
            CQConnectorUtil.WriteStringToLog("  {checkinSingleNode} Upload Content", nodePath);
            // The comment argument is sent as the check-in comment with the "checkin" action;
            // callers pass the version label here.
            if (!MyHttpClient.PutNodeContent(cmsSession, nodePath, localFilePath, comment, "checkin"))
            {
                CQConnectorUtil.WriteStringToLog("  {checkinSingleNode} Upload Content failed", nodePath, true);
                return false;
            }
            CQConnectorUtil.WriteStringToLog("  {checkinSingleNode} Upload Content", nodePath, true);
            return true;
        }
        catch (System.Exception exp)
        {
            CQConnectorUtil.WriteStackToLog(exp, nodePath);
            return false;
        }
    }

    /// <summary>
    /// This method checks whether a search result contains the paths of checked out objects. The results
    /// should not contain any folder node.
    /// </summary>
    /// <param name="cmsSession"></param>
    /// <param name="jsonName"></param>
    /// <returns></returns>
    private bool checkSearchResultHasCheckedOutNodes(String cmsSession, String jsonName)
    {
        try
        {
            JSONParser parser = new JSONParser();
            String rawJsonString = readJsonFile(jsonName);
            JSONObject rootJson = (JSONObject)parser.parse(rawJsonString);
            // A missing "total" key makes the cast or the unboxing throw, and the catch below then
            // returns false.
            long nResult = ((java.lang.Long)rootJson.get("total")).longValue();
            // A zero or negative total means no hits, so the hit list is not read.
            if (nResult <= 0)
            {
                return false;
            }
            String userId = MyHttpClient.GetUserID(cmsSession);
            JSONArray searchResults = (JSONArray)rootJson.get("hits");
            java.util.Iterator it = searchResults.iterator();
            while (it.hasNext())
            {
                JSONObject jsonHitElement = (JSONObject)it.next();
                String nodePath = (String)jsonHitElement.get("jcr:path");
                CQNode resultNode = new CQNode(cmsSession, null, nodePath, userId);
                // Hits that no longer exist on the server are skipped rather than treated as
                // errors.
                if (!resultNode.exists())
                {
                    continue;
                }
                // Folders are skipped so that only content nodes can report a checkout.
                if (nodeIsFolder(cmsSession, resultNode) == true)
                {
                    continue;
                }
                // Returns on the first checked-out node; the rest of the hits are not examined.
                if (resultNode.isCheckedOut())
                {
                    return (true);
                }
            }
        }
        catch (System.Exception exp)
        {
            CQConnectorUtil.WriteStackToLog(exp);
        }
        return (false);
    }
    
    /// <summary>
    /// This method reads a section in the XML configuration file.
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="section"></param>
    /// <param name="map"></param>
    /// <returns></returns>
    private bool readSection(org.w3c.dom.Document doc, String section, java.util.HashMap map)
    {
        try
        {
            org.w3c.dom.NodeList list = doc.getElementsByTagName(section);
            org.w3c.dom.Element groupElement = null;
            // The group element is appended to m_element even when the section is missing or has
            // no valid entries, so the output always holds one element per section read.
            groupElement = m_document.createElement(section);
            m_element.appendChild(groupElement);

            for (int i = 0; i < list.getLength(); i++)
            {
                org.w3c.dom.Node itemNode = list.item(i);
                org.w3c.dom.Node childNode = itemNode.getFirstChild();
                while (childNode != null)
                {
                    if (childNode.getNodeType() == org.w3c.dom.Node.__Fields.ELEMENT_NODE)
                    {
                        org.w3c.dom.Element childElement = (org.w3c.dom.Element)childNode;
                        String mimeTypes = childElement.getAttribute("mimetypes");
                        String entrylabel = childElement.getAttribute("label");

                        // An entry is kept only when both label and mimetypes are non-empty;
                        // getAttribute returns an empty string for a missing attribute, never
                        // null.
                        if (!(mimeTypes.Length == 0) && !(entrylabel.Length == 0))
                        {
                            org.w3c.dom.Element entryElement = null;
                            entryElement = m_document.createElement("Entry");
                            entryElement.setAttribute("label", entrylabel);
                            // Every entry starts excluded; the include flag is always written as
                            // "false" here.
                            entryElement.setAttribute("include", "false");
                            groupElement.appendChild(entryElement);

                            // A repeated label overwrites the earlier mime types in the map,
                            // although both Entry elements stay in the output.
                            map.put(entrylabel, mimeTypes);
                        }
                    }

                    childNode = childNode.getNextSibling();
                }
            }
            return true;
        }
        catch (System.Exception exp)
        {
            CQConnectorUtil.WriteStackToLog(getStackTrace(exp));
            return false;
        }
    }

    /// <summary>
    /// This method reads a section in the XML configuration file.
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="section"></param>
    /// <param name="map"></param>
    /// <param name="queryString"></param>
    /// <param name="group_prefix"></param>
    private void readSection(org.w3c.dom.Document doc, String section, java.util.HashMap map,
    java.lang.StringBuilder queryString, int group_prefix)
    {
        try
        {
            org.w3c.dom.NodeList list = doc.getElementsByTagName(section);

            for (int i = 0; i < list.getLength(); i++)
            {
                org.w3c.dom.Node itemNode = list.item(i);
                org.w3c.dom.Node childNode = itemNode.getFirstChild();
                while (childNode != null)
                {
                    if (childNode.getNodeType() == org.w3c.dom.Node.__Fields.ELEMENT_NODE)
                    {
                        org.w3c.dom.Element childElement = (org.w3c.dom.Element)childNode;

                        String entrylabel = childElement.getAttribute("label");

                        // Labels not present in the map filled by the other overload add nothing
                        // to the query.
                        if (!(entrylabel.Length == 0) && map.containsKey(entrylabel))
                        {
                            // The mime types are comma separated and each one is trimmed; for
                            // example, with group_prefix 2, m_prefix 5 and "a/b, c/d", this
                            // appends
                            // "2_group.property.5_value=a/b&2_group.property.6_value=c/d&".
                            String[] mimeTypes = ((String)map.get(entrylabel)).Split(',');
                            for (int j = 0; j < mimeTypes.Length; j++)
                            {
                                String mimeType = mimeTypes[j];
                                // m_prefix is a shared counter that is never reset here, so
                                // property indexes keep growing across sections and calls, and
                                // each value gets a unique index.
                                queryString.append(group_prefix + "_group.property." + m_prefix++ + "_value=" + mimeType.Trim() + "&");
                            }
                        }
                    }
                    childNode = childNode.getNextSibling();
                }
            }
        }
        catch (System.Exception exp)
        {
            CQConnectorUtil.WriteStackToLog(getStackTrace(exp));
        }
    }

    #endregion { All methods }
}
