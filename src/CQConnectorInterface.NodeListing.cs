/*
 * Turns a JSON listing of a repository path into an XML DOM tree of "node" elements. parseJson
 * walks each key of a JSON object. Arrays go to getArray, which feeds their object entries back
 * into parseJson. Child objects become new "node" elements, filled by a recursive parseJson call
 * and attached to the parent only by a non-nested call. Scalar properties set the type and lock
 * state written as attributes on the current element. The remaining methods support this walk with
 * sorted insertion, a per-session package cache, DAM filtering, name checks and unique output file
 * names.
 */
using System;
using System.IO;
using ikvm.runtime;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Linq;
using org.json.simple;
using org.xml.sax;
using org.w3c.dom;

public partial class CQConnectorInterface : java.lang.Object
{
    /// <summary>
    /// Fills root's attributes from jsonObject and adds its children, returning whether root should
    /// be kept: false for a null root, otherwise true unless the DAM-only filter rejects it.
    /// parentNodePath is the path of the node root describes. nodeType and isFile pass to children
    /// as they stand at that point in the key iteration, and a child's own jcr:primaryType replaces
    /// the type.
    /// </summary>
    bool parseJson(string cmsSession, JSONObject jsonObject, org.w3c.dom.Element root, Document document, string parentNodePath, string userId, string nodeType, bool isFile, bool nested) {
        try
        {
            org.w3c.dom.Element element = null;
            string lockOwner = null;
            bool checkedOut = false;
            bool checkedOutByCurrentUser = false;
            // A null root returns false, so a caller's attach step is skipped.
            if (root == null)
            {
                return false;
            }
            java.util.Set set = jsonObject.keySet();
            java.util.Iterator iterator = set.iterator();
            while (iterator.hasNext())
            {
                object key = iterator.next();
                if (jsonObject.get(key) is JSONArray)
                {
                    getArray(cmsSession, java.lang.Object.instancehelper_toString(key), jsonObject.get(key), root, document, parentNodePath, userId, nodeType, isFile);
                }
                else if (jsonObject.get(key) is JSONObject)
                {
                    string childName = java.lang.Object.instancehelper_toString(key);
                    // The jcr:content child is not listed as a node of its own.
                    if (java.lang.String.instancehelper_equals(childName, JCR_CONTENT))
                    {
                        continue;
                    }
                    string childPath;
                    // Avoids a doubled slash at the root: "/" + "content" gives "/content", while
                    // "/content" + "/" + "dam" gives "/content/dam".
                    if (java.lang.String.instancehelper_equals(parentNodePath, "/"))
                    {
                        childPath = parentNodePath + childName;
                    }
                    else
                    {
                        childPath = parentNodePath + "/" + childName;
                    }
                    element = document.createElement("node");
                    element.setAttribute("name", childName);
                    element.setAttribute("serverpath", childPath);
                    JSONObject childJson = (JSONObject)jsonObject.get(key);
                    // An empty child object holds none of the child's properties, so its own JSON
                    // is fetched from the server at childPath + ".0.json". On failure the error is
                    // logged and recorded, and the empty object is parsed, which leaves the child
                    // with default attributes.
                    if (childJson.isEmpty())
                    {
                        try
                        {
                            string childJsonText = MyHttpClient.GetMetaDataInfoAsString(cmsSession, childPath + ".0.json");
                            CQConnectorUtil.WriteStringToLog("parse json GetMetaDataInfoAsString result " + childJsonText);
                            org.json.simple.parser.JSONParser parser = new org.json.simple.parser.JSONParser();
                            if ((childJsonText != null) && (!java.lang.String.instancehelper_isEmpty(childJsonText)))
                            {
                                childJson = (JSONObject)parser.parse(childJsonText);
                            }
                        }
                        catch (java.lang.Exception exception)
                        {
                            CQConnectorUtil.WriteStackToLog(exception);
                            SetErrorMessage("(" + java.lang.Throwable.instancehelper_getMessage(exception) + ")");
                        }
                    }
                    // The recursive call passes nested as true, so inside it grandchild elements
                    // get their attributes but are never attached. Only a non-nested call attaches
                    // children, and only those that pass the filter.
                    if (parseJson(cmsSession, childJson, element, document, childPath, userId, nodeType, isFile, true) && !nested)
                    {
                        // With sorting on, this keeps siblings in case-insensitive name order.
                        // Otherwise the null result appends the element at the end.
                        var nextSibling = this.findNodeToInsertBefore(root, childName);
                        if (nextSibling == null)
                        {
                            root.appendChild(element);
                        }
                        else
                        {
                            root.insertBefore(element, nextSibling);
                        }
                    }
                    continue;
                }
                else
                {
                    string propertyName = java.lang.Object.instancehelper_toString(key);
                    if (java.lang.String.instancehelper_equals(propertyName, "jcr:primaryType"))
                    {
                        nodeType = java.lang.Object.instancehelper_toString(jsonObject.get(key));
                    }
                    else if (java.lang.String.instancehelper_equals(propertyName, "jcr:isCheckedOut"))
                    {
                        // Comparing the string form treats both a boolean true and the text "true"
                        // as checked out.
                        if (java.lang.String.instancehelper_equals(java.lang.Object.instancehelper_toString(jsonObject.get(key)), "true"))
                        {
                            checkedOut = true;
                        }
                    }
                    else if (java.lang.String.instancehelper_equals(propertyName, "jcr:lockOwner"))
                    {
                        lockOwner = java.lang.Object.instancehelper_toString(jsonObject.get(key));
                    }
                }
            }
            string fileStatus = CQConnectorUtil.EMPTYSTRING;
            string owner = CQConnectorUtil.EMPTYSTRING;
            // When the custom package answers, its reply is split into owner and status. It is
            // used only if it has exactly two non-null parts, neither equal to NULLSTRING and with
            // a non-empty owner. A locked status then overrides the JCR properties with checked
            // out by that owner.
            if (CQIsCustomPackageInstalled(cmsSession))
            {
                string ownerAndFileStatus = MyHttpClient.GetOwnerAndFileStatus(cmsSession, parentNodePath);
                string[] strArray = java.lang.String.instancehelper_split(ownerAndFileStatus, CQConnectorUtil.OWNERSTATUSSEPARATOR);
                if ((strArray != null) && (strArray.Length == 2) && (!java.lang.String.instancehelper_equals(strArray[0], CQConnectorUtil.NULLSTRING)) && (!java.lang.String.instancehelper_equals(strArray[1], CQConnectorUtil.NULLSTRING)) && (!java.lang.String.instancehelper_equals(strArray[0], CQConnectorUtil.EMPTYSTRING)) && (strArray[0] != null) && (strArray[1] != null))
                {
                    owner = strArray[0];
                    fileStatus = strArray[1];
                    if (java.lang.String.instancehelper_equals(fileStatus, CQConnectorUtil.FILELOCKEDSTRING))
                    {
                        checkedOut = true;
                        lockOwner = owner;
                    }
                }
            }
            // For DAM assets the lock owner alone decides: any owner means checked out, and no
            // owner means not checked out even if jcr:isCheckedOut was true. Other nodes need both
            // the checked-out flag and an owner equal to userId.
            if (IsNodeDamAsset(nodeType))
            {
                if (lockOwner != null)
                {
                    if (java.lang.String.instancehelper_equals(lockOwner, userId))
                    {
                        checkedOutByCurrentUser = true;
                    }
                    checkedOut = true;
                }
                else
                {
                    checkedOut = false;
                }
            }
            else if (checkedOut && (lockOwner != null) && (java.lang.String.instancehelper_equals(lockOwner, userId)))
            {
                checkedOutByCurrentUser = true;
            }
            // isFile is only ever switched on here, so a true value passed in by the caller stays
            // true.
            if (this.IsValidFileNodeType(nodeType))
            {
                isFile = true;
            }
            if (checkedOut)
            {
                root.setAttribute("ischeckedout", "True");
            }
            else
            {
                root.setAttribute("ischeckedout", "False");
            }
            if (!isFile)
            {
                root.setAttribute("iscontainer", "True");
            }
            else
            {
                root.setAttribute("iscontainer", "False");
            }
            if (isFile)
            {
                root.setAttribute("type", "File");
            }
            else if ((nodeType != null) && ((java.lang.String.instancehelper_equals(nodeType, "rep:AuthorizableFolder")) || (java.lang.String.instancehelper_equals(nodeType, NT_FOLDER)) || (java.lang.String.instancehelper_equals(nodeType, SLING_FOLDER)) || (java.lang.String.instancehelper_equals(nodeType, SLING_ORDERED_FOLDER))))
            {
                root.setAttribute("type", "Folder");
            }
            else
            {
                root.setAttribute("type", "General");
            }
            if (isFile)
            {
                // The file type is the text after the last dot of the path, so
                // "/content/dam/a.pdf" gives "pdf". With no dot, lastIndexOf returns -1 and the
                // whole path is used.
                int lastDot = java.lang.String.instancehelper_lastIndexOf(parentNodePath, ".");
                string fileType = java.lang.String.instancehelper_substring(parentNodePath, lastDot + 1, java.lang.String.instancehelper_length(parentNodePath));
                root.setAttribute("filetype", fileType);
            }
            else
            {
                root.setAttribute("filetype", "General");
            }
            if (checkedOutByCurrentUser)
            {
                root.setAttribute("isCheckedOutByCurrentUser", "True");
            }
            else
            {
                root.setAttribute("isCheckedOutByCurrentUser", "False");
            }
            // The dependents menu is only offered for files checked out by the current user. It is
            // shown when the CQNode built for this path reports one or more dependents.
            if ((isFile && checkedOut) && checkedOutByCurrentUser)
            {
                CQNode fileNode = new CQNode(cmsSession, null, parentNodePath, userId);
                if ((fileNode.getFmDependents() != null) && (fileNode.getFmDependents().size() > 0))
                {
                    root.setAttribute("showDownloadDepMenu", "True");
                }
                else
                {
                    root.setAttribute("showDownloadDepMenu", "False");
                }
            }
            else
            {
                root.setAttribute("showDownloadDepMenu", "False");
            }
            // With the DAM-only setting off every node is kept. With it on, isDamFolder decides.
            return !showDamFileOnly() || isDamFolder(parentNodePath, nodeType, isFile);
        }
        catch (DOMException throwable)
        {
            // A DOM error falls through to return true, so the caller still attaches the partly
            // filled element.
            CQConnectorUtil.WriteStringToLog(java.lang.Throwable.instancehelper_getMessage(throwable));
        }
        return true;
    }

    /// <summary>
    /// Each object entry is parsed into the same element with the same path and nested as false.
    /// Its child objects are therefore attached to element, and its properties overwrite element's
    /// attributes. Any exception is logged and ends the loop, skipping the remaining entries.
    /// </summary>
    void getArray(string cmsSession, string propName, object value, org.w3c.dom.Element element, Document document, string parentNodePath, string userId, string nodeType, bool isFile) {
        try
        {
            JSONArray entries = (JSONArray)value;
            for (int i = 0; i < entries.size(); i++)
            {
                if (entries.get(i) is JSONObject)
                {
                    parseJson(cmsSession, (JSONObject)entries.get(i), element, document, parentNodePath, userId, nodeType, isFile, false);
                }
                else if (java.lang.String.instancehelper_equals(propName, "jcr:mixinTypes") && java.lang.String.instancehelper_equals(java.lang.Object.instancehelper_toString(entries.get(i)), MIX_VERSIONABLE))
                {
                    element.setAttribute("version", "Latest");
                }
            }
        }
        catch (java.lang.Exception throwable)
        {
            CQConnectorUtil.WriteStackToLog(throwable);
        }
    }

    /// <summary>
    /// Returns the first "node" child whose name sorts after str, ignoring case, or null when
    /// sorting is off. getElementsByTagName searches all descendants, so deeper ones are skipped.
    /// </summary>
    org.w3c.dom.Element findNodeToInsertBefore(org.w3c.dom.Element element, string str) {
        try {
            if (!m_SortChildren) {
                return null;
            }
            org.w3c.dom.NodeList elementsByTagName = element.getElementsByTagName("node");
            for (int i = 0; i < elementsByTagName.getLength(); ++i) {
                org.w3c.dom.Element child = (org.w3c.dom.Element)elementsByTagName.item(i);
                // Every "node" element built by parseJson carries a name attribute, so
                // getNamedItem finds it here.
                string nodeValue = child.getAttributes().getNamedItem("name").getNodeValue();
                // Returns the first direct child whose name sorts after str. For existing children
                // "beta" and "delta", inserting "Charlie" returns "delta", so the new node lands
                // between them as long as the children are already in order.
                if (child.getParentNode() == element && java.lang.String.instancehelper_compareToIgnoreCase(nodeValue, str) > 0) {
                    return child;
                }
            }
        } catch (java.lang.Exception throwable) {
            // On any error null is returned, so the caller appends at the end.
            CQConnectorUtil.WriteStackToLog(throwable);
        }
        return null;
    }

    /// <summary>
    /// Caches the answer per session in the shared static map. Only the first call for a session
    /// asks the server, and later calls return the stored Boolean.
    /// </summary>
    public static bool CQIsCustomPackageInstalled(string cmsSession)
    {
        java.util.HashMap sessionCustomPackageInstalledMap = CQConnectorUtil.m_sessionCustomPackageInstalledMap;
        if (sessionCustomPackageInstalledMap.containsKey(cmsSession))
        {
            return ((java.lang.Boolean)sessionCustomPackageInstalledMap.get(cmsSession)).booleanValue();
        }
        bool installed = MyHttpClient.IsCustomPackageInstalled(cmsSession);
        sessionCustomPackageInstalledMap.put(cmsSession, java.lang.Boolean.valueOf(installed));
        return installed;
    }

    /// <summary>
    /// True only when the repository is CQ and the type equals DAM_ASSET. A null type or any
    /// exception gives false.
    /// </summary>
    public static bool IsNodeDamAsset(string nodeType) {
        int num;
        try {
            if (m_RepositoryIsCQ && ((nodeType != null) && java.lang.String.instancehelper_equals(nodeType, DAM_ASSET))) {
                num = 1;
            } else {
                return false;
            }
        } catch (java.lang.Exception throwable) {
            var exception2 = throwable;
            CQConnectorUtil.WriteStackToLog(getStackTrace(exception2));
            return false;
        }
        return num != 0;
    }

    /// <summary>
    /// On CQ both NT_FILE and DAM_ASSET count as files. Elsewhere only NT_FILE does, and a null
    /// type never does.
    /// </summary>
    bool IsValidFileNodeType(string nodeType) {
        try
        {
            if (m_RepositoryIsCQ && (nodeType != null))
            {
                return java.lang.String.instancehelper_equals(nodeType, NT_FILE) || java.lang.String.instancehelper_equals(nodeType, DAM_ASSET);
            }
            return (nodeType != null) && java.lang.String.instancehelper_equals(nodeType, NT_FILE);
        }
        catch (java.lang.Exception throwable)
        {
            var exception3 = throwable;
            CQConnectorUtil.WriteStackToLog(getStackTrace(exception3));
        }
        return false;
    }

    bool showDamFileOnly() {
        return m_ShowDamFilesOnly;
    }

    /// <summary>
    /// Applies two checks, both of which must pass. First, the node must be a file or one of three
    /// folder types; rep:AuthorizableFolder is not among them. Second, when DAM folders are
    /// configured, the path must relate to at least one of them. An exception is logged and the
    /// result so far is returned.
    /// </summary>
    bool isDamFolder(string nodePath, string nodeType, bool isFile) {
        bool passes = true;
        try
        {
            bool matched;
            int num4;
            if ((nodeType == null) || (!java.lang.String.instancehelper_equals(nodeType, SLING_FOLDER) && !java.lang.String.instancehelper_equals(nodeType, SLING_ORDERED_FOLDER) && !java.lang.String.instancehelper_equals(nodeType, NT_FOLDER) && !isFile))
            {
                passes = false;
            }
            if ((passes && (m_DamFolders != null)) && (m_DamFolders.Length > 0))
            {
                matched = false;
                num4 = 0;
                while (num4 < m_DamFolders.Length)
                {
                    string damFolder = java.lang.String.instancehelper_trim(m_DamFolders[num4]);
                    // A node passes if its path contains a trimmed configured folder, or if it is
                    // shorter and that folder contains its path. With "/content/dam" configured,
                    // both "/content/dam/x" and its ancestor "/content" pass, while "/etc" fails.
                    if ((java.lang.String.instancehelper_length(damFolder) <= java.lang.String.instancehelper_length(nodePath)) && (nodePath.Contains(damFolder)))
                    {
                        matched = true;
                    }
                    else if ((java.lang.String.instancehelper_length(damFolder) > java.lang.String.instancehelper_length(nodePath)) && (damFolder.Contains(nodePath)))
                    {
                        matched = true;
                    }
                    num4++;
                }
                if (!matched)
                {
                    passes = false;
                }
            }
        }
        catch (java.lang.Exception throwable)
        {
            var exception2 = throwable;
            CQConnectorUtil.WriteStackToLog(getStackTrace(exception2));
        }
        return passes;
    }

    /// <summary>
    /// Builds the name from the directory, a backslash, the GMT date text with spaces and colons
    /// removed, an underscore, the current milliseconds and ".xml". It loops with a fresh time
    /// until no file exists at that path.
    /// </summary>
    string generateUniqueXmlFileName(string directory) {
        bool unique = false;
        string path = "";
        while (!unique)
        {
            long milliseconds = java.lang.System.currentTimeMillis();
            string gmtString = new java.util.Date().toGMTString();
            gmtString = gmtString.Replace(" ", "");
            gmtString = gmtString.Replace(":", "");
            path = directory + "\\" + gmtString + "_" + milliseconds + ".xml";
            CQConnectorUtil.WriteStringToLog(path);
            if (!new java.io.File(path).exists())
            {
                unique = true;
            }
        }
        return path;
    }

    /// <summary>
    /// With updateFileName set, the extension after the last dot is left out of the check. Names
    /// are only checked when m_iAllowedChar is above 1, bit 1 is clear and bit 2 is set. For
    /// example, the value 3 skips the check, so every name passes.
    /// </summary>
    static bool checkIfNodeNameIsValid(string name, bool updateFileName) {
        string baseName;
        if (updateFileName && name.Contains("."))
        {
            baseName = java.lang.String.instancehelper_substring(name, 0, java.lang.String.instancehelper_lastIndexOf(name, "."));
        }
        else
        {
            baseName = name;
        }
        if ((m_iAllowedChar > 1) && ((m_iAllowedChar & 1) != 1))
        {
            if ((m_iAllowedChar & 2) == 2)
            {
                for (int i = 0; i < java.lang.String.instancehelper_length(baseName); i++)
                {
                    int ch = java.lang.String.instancehelper_charAt(baseName, i);
                    // Characters outside ASCII a-z, A-Z and 0-9 must appear in m_allowedChars, and
                    // a null or empty list rejects them all. With "-_" as the list, "my-file"
                    // passes and "my file" fails on the space.
                    if (((ch < 97) || (ch > 122)) && ((ch < 65) || (ch > 90)) && ((ch < 48) || (ch > 57)))
                    {
                        if ((m_allowedChars != null) && !java.lang.String.instancehelper_isEmpty(m_allowedChars))
                        {
                            bool allowed = false;
                            for (int j = 0; j < java.lang.String.instancehelper_length(m_allowedChars); j++)
                            {
                                if (ch == java.lang.String.instancehelper_charAt(m_allowedChars, j))
                                {
                                    allowed = true;
                                    break;
                                }
                            }
                            if (!allowed)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Forwards the call to the shared executor's InternalError.
    /// </summary>
    static void nodeInternalError() {
        m_executor.InternalError();
    }
}
