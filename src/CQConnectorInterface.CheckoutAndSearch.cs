/*
 * Covers the checkout and search operations of the connector. Cancel checkout walks a node and,
 * optionally, its dependents, using the static m_nodePathSet to skip paths already handled.
 * Checkout records the path in m_newNodePathSet, downloads the content and runs a CQCheckoutTask
 * on it. Search runs in stages: readPreference turns a preference XML into an AdvanceSearch
 * document saved to the app data file, buildQuery turns a query XML into querybuilder parameters,
 * executeQuery saves the JSON result under TEMP, and createSearchResult turns the hits into a
 * node-list XML file. Most methods catch exceptions, log them, and return false or null instead of
 * throwing.
 */
using java.io;
using java.lang;
using java.util;
using javax.xml.parsers;
using javax.xml.transform;
using javax.xml.transform.dom;
using javax.xml.transform.stream;
using org.json.simple;
using org.json.simple.parser;
using org.w3c.dom;

#nullable disable

public partial class CQConnectorInterface : Object
{
    /// <summary>
    /// Cancels the checkout of one node and, when revertAllFile is set, recursively of its
    /// dependents. m_nodePathSet is checked and filled before any work so a path is handled at most
    /// once, which also stops cycles among dependents from recursing forever. Returns false only
    /// when an exception is caught; the path then stays in the map.
    /// </summary>
    private bool allNodeCancelCheckout(string cmsSession, CQNode cmsNode, string cmsNodePath, string userId, bool revertAllFile, bool revertUnchangedFiles, List tokens, bool ignoreLockTokens)
    {
        try
        {
            // The check and the add are done together under the lock so two concurrent calls
            // cannot both miss the cache for the same path.
            lock (CQConnectorInterface.m_nodePathSet)
            {
                if (CQConnectorInterface.m_nodePathSet.contains(cmsNodePath))
                {
                    CQConnectorUtil.WriteStringToLog("  {allNodeCancelCheckout} Cache Hit Successful", cmsNodePath);
                    return true;
                }
                CQConnectorInterface.m_nodePathSet.add(cmsNodePath);
                dumpNodeMap();
                CQConnectorUtil.WriteStringToLog("  {allNodeCancelCheckout} Cache not hit. Adding...", cmsNodePath);
            }
            // The cancel itself runs outside the lock, so other paths can be processed while this
            // node's request is in progress.
            executeCancelCheckout(cmsSession, cmsNode, cmsNodePath, revertUnchangedFiles, userId, tokens, ignoreLockTokens);
            if (revertAllFile)
            {
                List fmDependents = cmsNode.getFmDependents();
                if (fmDependents != null && fmDependents.size() != 0)
                {
                    Iterator iterator = fmDependents.iterator();
                    while (iterator.hasNext())
                    {
                        // A dependent is looked up in the same folder as this node. For example,
                        // "/content/dam/a/b.fm" with the dependent "c.fm" gives
                        // "/content/dam/a/c.fm". A path with no "/" gives -1 + 1 = 0, so the
                        // dependent name is used alone.
                        string dependentPath = cmsNodePath.Substring(0, cmsNodePath.LastIndexOf("/") + 1) + (string)iterator.next();
                        CQNode dependentNode = new CQNode(cmsSession, null, dependentPath, userId);
                        // Dependents that no longer exist on the server are skipped without error.
                        if (dependentNode.exists())
                        {
                            // The recursive result is not checked. A failing dependent logs its
                            // own error and returns false, but the loop goes on with the next
                            // dependent and this call still returns true.
                            allNodeCancelCheckout(cmsSession, dependentNode, dependentPath, userId, revertAllFile, revertUnchangedFiles, tokens, ignoreLockTokens);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(ex, cmsNodePath);
            SetErrorMessage(ex.Message);
            return false;
        }
        return true;
    }

    private string checkoutFiles(string cmsSession, CQNode node, string objectNodePath, bool curDirIsViewOnly, string userId, bool checkoutWithDependents, bool ignoreLockTokens)
    {
        // For a path already handled, nothing is downloaded and no task runs. The local path is
        // rebuilt by joining m_currentDir and the server path and turning every "/" into "\". For
        // example, "C:\work" and "/content/a.fm" give "C:\work\content\a.fm".
        if (fileAlreadyProcessed(objectNodePath))
        {
            return (new StringBuilder().append(m_currentDir).append(objectNodePath).toString()).Replace('/', '\\');
        }
        // The path is recorded before the download, so a failure below still leaves it marked in
        // m_newNodePathSet.
        CQConnectorInterface.m_newNodePathSet.add(objectNodePath);
        CQConnectorUtil.WriteStringToLog($"UNMARKED ENTRIES: new size is: {CQConnectorInterface.m_newNodePathSet.size()}", objectNodePath);
        bool isDamAsset = node.isDamAsset();
        // The download runs first because the checkout task is given the local path it returns.
        string localPath = downloadContent(cmsSession, node, objectNodePath, isReadOnly: false, curDirIsViewOnly);
        CQCheckoutTask task = new CQCheckoutTask(this, cmsSession, node, isDamAsset, localPath, curDirIsViewOnly, true, checkoutWithDependents, ignoreLockTokens);
        ExecuteTask(task);
        return localPath;
    }

    private void ClearOperationState()
    {
        // Shorthand for the overload, always passing true.
        ClearOperationState(true);
    }

    private void RepositoryIsCQ(string session)
    {
        // The flag is reset first, so an exception while reading the root node leaves it false.
        CQConnectorInterface.m_RepositoryIsCQ = false;
        try
        {
            CQConnectorUtil.WriteStringToLog("  {RepositoryIsCQ} Get NodeTypeManager");
            // The repository root "/" is opened without a user id, just to ask whether DAM is
            // supported.
            CQNode cQNode = new CQNode(session, null, "/", null);
            CQConnectorInterface.m_RepositoryIsCQ = cQNode.supportDam();
            CQConnectorUtil.WriteStringToLog("  {RepositoryIsCQ} Get NodeTypeManager", true);
        }
        catch (Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(getStackTrace(ex));
        }
    }

    public virtual bool CRXSessionRefresh(string cmsSession)
    {
        try
        {
            // Only logs; cmsSession is not used, so true is returned unless logging itself throws.
            CQConnectorUtil.WriteStringToLog("{SessionRefresh}");
            CQConnectorUtil.WriteStringToLog("{SessionRefresh}", true);
            return true;
        }
        catch (Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(ex);
            SetErrorMessage(ex.Message);
            return false;
        }
    }

    private bool readPreference(string prefFileName, string appDataPrefFile)
    {
        try
        {
            File file = new File(prefFileName);
            // Acts as a success flag: it starts at 1 and drops to 0 once any section read fails.
            int result = 1;
            if (!file.exists())
            {
                // A missing preference file returns false and leaves m_document and m_element as
                // they were.
                return false;
            }
            DocumentBuilderFactory documentBuilderFactory = DocumentBuilderFactory.newInstance();
            DocumentBuilder documentBuilder = documentBuilderFactory.newDocumentBuilder();
            // The output document is rebuilt from scratch on each call and kept in the static
            // m_document: a root AdvanceSearch element holding FileTypes and later Tags.
            CQConnectorInterface.m_document = documentBuilder.newDocument();
            Element element = CQConnectorInterface.m_document.createElement("AdvanceSearch");
            CQConnectorInterface.m_document.appendChild(element);
            CQConnectorInterface.m_element = null;
            // m_element is the current parent in the output document. The four file-type sections
            // below are read while it points at FileTypes.
            CQConnectorInterface.m_element = CQConnectorInterface.m_document.createElement("FileTypes");
            element.appendChild(CQConnectorInterface.m_element);
            // The input file is parsed with a separate factory that has external general and
            // parameter entities turned off.
            DocumentBuilderFactory parserFactory = DocumentBuilderFactory.newInstance();
            parserFactory.setFeature("http://xml.org/sax/features/external-general-entities", false);
            parserFactory.setFeature("http://xml.org/sax/features/external-parameter-entities", false);
            DocumentBuilder parser = parserFactory.newDocumentBuilder();
            Document document = parser.parse(file);
            // Every section is read even after a failure, because readSection runs before the flag
            // test; a failure only sets result to 0.
            result = (readSection(document, "FmDocuments", CQConnectorInterface.m_SearchFileTypeFmDocumentsMap) ? result : 0);
            result = (readSection(document, "Images", CQConnectorInterface.m_SearchFileTypeImagesMap) ? result : 0);
            result = (readSection(document, "Documents", CQConnectorInterface.m_SearchFileTypeDocumentsMap) ? result : 0);
            result = (readSection(document, "Multimedia", CQConnectorInterface.m_SearchFileTypeMultimediaMap) ? result : 0);
            CQConnectorInterface.m_element = null;
            // m_element now points at Tags for the five tag sections. It is set to null
            // afterwards, so it is only valid while this method runs.
            CQConnectorInterface.m_element = CQConnectorInterface.m_document.createElement("Tags");
            element.appendChild(CQConnectorInterface.m_element);
            result = (readSection(document, "Business", CQConnectorInterface.m_SearchTagBusinessMap) ? result : 0);
            result = (readSection(document, "Industry", CQConnectorInterface.m_SearchTagIndustryMap) ? result : 0);
            result = (readSection(document, "Lifestyle", CQConnectorInterface.m_SearchTagLifeStyleMap) ? result : 0);
            result = (readSection(document, "Nature", CQConnectorInterface.m_SearchTagNatureMap) ? result : 0);
            result = (readSection(document, "Vectors", CQConnectorInterface.m_SearchTagVectorsMap) ? result : 0);
            CQConnectorInterface.m_element = null;
            // The output file is written only when all nine sections succeed. On any failure
            // m_document still holds the partial tree, but nothing is saved.
            if (result == 1)
            {
                TransformerFactory transformerFactory = TransformerFactory.newInstance();
                Transformer transformer = transformerFactory.newTransformer();
                transformer.setOutputProperty(OutputKeys.ENCODING, "utf-8");
                transformer.setOutputProperty(OutputKeys.OMIT_XML_DECLARATION, "no");
                transformer.setOutputProperty(OutputKeys.INDENT, "yes");
                transformer.setOutputProperty("{http://xml.apache.org/xalan}indent-amount", "2");
                transformer.setOutputProperty("{http://xml.apache.org/xslt}indent-amount", "2");
                DOMSource source = new DOMSource(CQConnectorInterface.m_document);
                File outputTarget = new File(appDataPrefFile);
                StreamResult streamResult = new StreamResult(outputTarget);
                transformer.transform(source, streamResult);
            }
            return result != 0;
        }
        catch (Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(getStackTrace(ex));
        }
        return false;
    }

    private StringBuilder buildQuery(string queryFile)
    {
        try
        {
            File file = new File(queryFile);
            if (!file.exists())
            {
                // A missing query file returns null, the same as a parse failure.
                return null;
            }
            DocumentBuilderFactory documentBuilderFactory = DocumentBuilderFactory.newInstance();
            documentBuilderFactory.setFeature("http://xml.org/sax/features/external-general-entities", false);
            documentBuilderFactory.setFeature("http://xml.org/sax/features/external-parameter-entities", false);
            DocumentBuilder documentBuilder = documentBuilderFactory.newDocumentBuilder();
            Document document = documentBuilder.parse(file);
            StringBuilder stringBuilder = new StringBuilder();
            int sectionIndex = 0;
            // Parameters are joined as key=value& pairs. If the helpers add nothing, the result is
            // "p.hitwriter=full&mainasset=true&type=dam:Asset&orderby=path&p.limit=-1&p.offset=0".
            stringBuilder.append("p.hitwriter=full&");
            stringBuilder.append("mainasset=true&");
            stringBuilder.append("type=dam:Asset&");
            readNodeAttribute(document, "FullText", "fulltext", "label", stringBuilder);
            readNodeAttribute(document, "Path", "path", "path", stringBuilder);
            stringBuilder.append("orderby=path&");
            // The date section gets index 0. The post-increment then passes 1 to the type and tag
            // section.
            readDateBetweenSection(document, stringBuilder, sectionIndex++);
            readSearchTypeAndTagSection(document, stringBuilder, sectionIndex);
            // p.offset=0 comes last with no trailing "&", so each earlier piece must end in "&".
            stringBuilder.append("p.limit=-1&");
            stringBuilder.append("p.offset=0");
            return stringBuilder;
        }
        catch (Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(ex);
        }
        return null;
    }

    private string executeQuery(string cmsSession, StringBuilder queryBuilder)
    {
        try
        {
            // The result file name under TEMP is fixed, so each query overwrites the previous
            // result.
            string resultFile = System.Environment.GetEnvironmentVariable("TEMP") + "\\searchResult.json";
            CQConnectorUtil.WriteStringToLog("  {executeQuery} Get Node Content");
            // The query string is added to the URL as built, with no further encoding here. A
            // false result from the HTTP call returns null, so the caller cannot tell it apart
            // from an exception.
            if (!MyHttpClient.GetNodeContent(cmsSession, $"/bin/querybuilder.json?{queryBuilder.ToString()}", resultFile))
            {
                CQConnectorUtil.WriteStringToLog("  {executeQuery} Get Node Content", true);
                return null;
            }
            CQConnectorUtil.WriteStringToLog("  {executeQuery} Get Node Content", true);
            return resultFile;
        }
        catch (Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(ex);
        }
        return null;
    }

    private string createSearchResult(string cmsSession, string jsonName)
    {
        // Compared with nodeIsFolder below, so folders are dropped and only files make it into the
        // result.
        bool isFolder = true;
        HashSet seenPaths = new HashSet();
        try
        {
            JSONParser parser = new JSONParser();
            string json = readJsonFile(jsonName);
            JSONObject searchResult = (JSONObject)parser.parse(json);
            // A missing or non-integer "total" throws and ends in null. A total of zero or less
            // also returns null, and no XML file is written.
            long total = ((Long)searchResult.get("total")).longValue();
            if (total <= 0)
            {
                return null;
            }
            DocumentBuilderFactory documentBuilderFactory = DocumentBuilderFactory.newInstance();
            DocumentBuilder documentBuilder = documentBuilderFactory.newDocumentBuilder();
            Document document = documentBuilder.newDocument();
            Element rootElement = document.createElement("root");
            document.appendChild(rootElement);
            // The user id is fetched once and shared by all nodes built for the hits.
            string userId = MyHttpClient.GetUserID(cmsSession);
            JSONArray hits = (JSONArray)searchResult.get("hits");
            Iterator iterator = hits.iterator();
            while (iterator.hasNext())
            {
                JSONObject hit = (JSONObject)iterator.next();
                string nodePath = (string)hit.get("jcr:path");
                CQNode cQNode = new CQNode(cmsSession, null, nodePath, userId);
                // The || short-circuits, so seenPaths.add only runs for existing non-folder nodes.
                // It returns false on a repeat path, which skips duplicate hits.
                if (!cQNode.exists() || nodeIsFolder(cmsSession, cQNode) == isFolder || !seenPaths.add(nodePath))
                {
                    continue;
                }
                Element nodeElement = null;
                CQConnectorUtil.WriteStringToLog("  {createSearchResult} Get Path", nodePath);
                string path = cQNode.getPath();
                CQConnectorUtil.WriteStringToLog("  {createSearchResult} Get Path", nodePath, true);
                CQConnectorUtil.WriteStringToLog("  {createSearchResult} Get Name", nodePath);
                string name = cQNode.getName();
                CQConnectorUtil.WriteStringToLog("  {createSearchResult} Get Name", nodePath, true);
                nodeElement = document.createElement("node");
                nodeElement.setAttribute("name", name);
                nodeElement.setAttribute("serverpath", path);
                if (cQNode.isVersionable())
                {
                    CQConnectorUtil.WriteStringToLog("  {createSearchResult} Get Base Version", nodePath);
                    // Versionable nodes are labelled "latest" rather than with a real version
                    // name. The other nodes get an empty string.
                    nodeElement.setAttribute("version", "latest");
                    CQConnectorUtil.WriteStringToLog("  {createSearchResult} Get Base Version", nodePath, true);
                }
                else
                {
                    nodeElement.setAttribute("version", "");
                }
                CQConnectorUtil.WriteStringToLog("  {createSearchResult} Get jcr:created", nodePath);
                nodeElement.setAttribute("createdon", cQNode.getCreated());
                CQConnectorUtil.WriteStringToLog("  {createSearchResult} Get jcr:created", nodePath, true);
                if (cQNode.isCheckedOut())
                {
                    nodeElement.setAttribute("ischeckedout", "True");
                }
                else
                {
                    nodeElement.setAttribute("ischeckedout", "False");
                }
                int dotIndex = name.LastIndexOf(".");
                // The file type is the text after the last dot: "report.indd" gives "indd". A name
                // with no dot gives -1 + 1 = 0, so the whole name is used.
                string fileType = name.Substring(dotIndex + 1);
                nodeElement.setAttribute("filetype", fileType);
                if (cQNode.isCheckedOutByCurrentUser())
                {
                    nodeElement.setAttribute("isCheckedOutByCurrentUser", "True");
                }
                else
                {
                    nodeElement.setAttribute("isCheckedOutByCurrentUser", "False");
                }
                // Every listed node is marked as the latest version.
                nodeElement.setAttribute("isLatestVersion", "True");
                rootElement.appendChild(nodeElement);
            }
            TransformerFactory transformerFactory = TransformerFactory.newInstance();
            Transformer transformer = transformerFactory.newTransformer();
            transformer.setOutputProperty(OutputKeys.ENCODING, "utf-8");
            transformer.setOutputProperty(OutputKeys.OMIT_XML_DECLARATION, "no");
            transformer.setOutputProperty(OutputKeys.INDENT, "yes");
            transformer.setOutputProperty("{http://xml.apache.org/xalan}indent-amount", "2");
            transformer.setOutputProperty("{http://xml.apache.org/xslt}indent-amount", "2");
            DOMSource source = new DOMSource(document);
            // Unlike executeQuery, each result goes to a newly generated file name under TEMP. If
            // all hits were filtered out, the file holds only an empty root element.
            File outputTarget = new File(generateUniqueXmlFileName(System.Environment.GetEnvironmentVariable("TEMP")));
            StreamResult result = new StreamResult(outputTarget);
            transformer.transform(source, result);
            return outputTarget.ToString();
        }
        catch (Exception ex)
        {
            CQConnectorUtil.WriteStackToLog(ex);
        }
        return null;
    }
}
