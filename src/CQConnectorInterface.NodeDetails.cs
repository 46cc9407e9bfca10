/*
 * Builds version, dependency, checkout, search, metadata and parent-path reports for repository
 * nodes. Each method creates a CQNode for the given path with the user id taken from the session,
 * and then queries it or MyHttpClient. The three listing methods put one "node" element per entry
 * under a "root" element in a new DOM document. They write it as indented UTF-8 XML to a uniquely
 * named file under the TEMP directory and return that file's path. The listing and search methods
 * call ClearOperationState first; on an exception they log the stack, call SetErrorMessage and
 * return null. The yes/no and parent-path helpers only log their errors and return false or null.
 */
using System;
using java.io;
using java.util;
using javax.xml.parsers;
using org.w3c.dom;
using javax.xml.transform;
using javax.xml.transform.dom;
using javax.xml.transform.stream;

public partial class CQConnectorInterface : java.lang.Object
    {
        //======================================================== Functions
        /**
		 * This functions lists the different version of a node in the JCR
		 * */
        public virtual String CRXNodeShowVersion(String cmsSession, String nodePath)
        {
            // Resets the shared operation state before any work, so a message stored later by
            // SetErrorMessage in the catch block belongs to this call.
            ClearOperationState();
            File outputFile = null;
            try
            {
                String userId = MyHttpClient.GetUserID(cmsSession);
                CQNode node = new CQNode(cmsSession, null, nodePath, userId);
                /** Check If Node Exist * */
                if (!node.exists())
                {
                    // A missing node returns null without setting an error message, so the
                    // operation state stays as ClearOperationState left it.
                    return null;
                }
                /** Construct XML File Root R * */
                DocumentBuilderFactory docFactory = DocumentBuilderFactory.newInstance();
                DocumentBuilder docBuilder = docFactory.newDocumentBuilder();
                // The document is built fully in memory and only serialized at the end, so a
                // failure partway through leaves no partial file behind.
                Document doc = docBuilder.newDocument();
                Element rootElement = doc.createElement("root");
                Element node_2 = null;
                doc.appendChild(rootElement);
                /** COLLECT NODE VERSION INFORMATION * */
                CQConnectorUtil.WriteStringToLog("{ShowVersion} Get Node Name", nodePath);
                String nodeName = node.getName();
                CQConnectorUtil.WriteStringToLog("{ShowVersion} Get Node Name", nodePath, true);
                /** GET NODE PATH ON SERVER * */
                CQConnectorUtil.WriteStringToLog("{ShowVersion} Get Node Path", nodePath);
                String serverpath = node.getPath();
                CQConnectorUtil.WriteStringToLog("{ShowVersion} Get Node Path", nodePath, true);
                /** GET FILE TYPE * */
                int pos = nodeName.LastIndexOf('.');
                String fileType = nodeName.Substring(pos + 1);
                /** GET CURRENT NODE VERSION * */
                String currentVersion = node.getBaseVersion();
                /** WRITE CURRENT NODE INFO TO XML DOC* */
                node_2 = doc.createElement("node");
                // The first element always describes the current node, with version "latest". The
                // elements for older versions that follow are marked isLatestVersion "False".
                node_2.setAttribute("isLatestVersion", "True");
                node_2.setAttribute("serverpath", serverpath);
                node_2.setAttribute("name", nodeName);
                if (node.isCheckedOut())
                {
                    node_2.setAttribute("ischeckedout", "True");
                }
                else
                {
                    node_2.setAttribute("ischeckedout", "False");
                }
                node_2.setAttribute("version", "latest");
                node_2.setAttribute("filetype", fileType);

                if (node.isCheckedOutByCurrentUser())
                {
                    node_2.setAttribute("isCheckedOutByCurrentUser", "True");
                }
                else
                {
                    node_2.setAttribute("isCheckedOutByCurrentUser", "False");
                }

                rootElement.appendChild(node_2);
                /** WRITE VERSION INFO TO XML DOC* */
                String nodeVersionHistoryPath = MyHttpClient.GetAnyVersionNodePath(cmsSession, nodePath);
                List versionsNodes = null;
                // With the custom package installed, label data comes from the comments lookup on
                // the server. Otherwise it is read from the history node further down, and only if
                // that node exists and has children.
                if (CQIsCustomPackageInstalled(cmsSession))
                {
                    versionsNodes = MyHttpClient.GetAnyVersionCommentsNodePath(cmsSession, nodePath);
                }
                if (nodeVersionHistoryPath != null)
                {
                    CQNode versionHistoryNode = new CQNode(cmsSession, null, nodeVersionHistoryPath, userId);
                    // Walks up the path one segment at a time until it reaches a node whose type
                    // equals NT_VERSIONHISTORY or a path that does not exist. For example,
                    // ".../abc/1.0" is cut back to ".../abc". An exception thrown during the walk
                    // goes to the outer catch and makes the method return null.
                    while (versionHistoryNode.exists() && !versionHistoryNode.getNodeType().Equals(NT_VERSIONHISTORY))
                    {
                        versionHistoryNode = new CQNode(cmsSession, null,
                                versionHistoryNode.getPath().Substring(0,
                                        versionHistoryNode.getPath().LastIndexOf('/')),
                                userId);
                    }

                    // A history node that is missing or has no children adds no version elements,
                    // and the XML then holds only the "latest" entry.
                    if (versionHistoryNode.exists() && !(versionHistoryNode.getChildren().isEmpty()))
                    {
                        /** GET VERSION LABELS * */
                        if (!CQIsCustomPackageInstalled(cmsSession))
                        {
                            versionsNodes = getAllVersionLabels(cmsSession,
                                    versionHistoryNode);
                        }

                        // Each child name of the history node becomes the last segment of a
                        // version node path, and that name is also written as the element's
                        // version attribute.
                        Iterator versions = versionHistoryNode.getChildren().iterator();
                        while (versions.hasNext())
                        {
                            String version = (String)versions.next();
                            // Children named by JCR_VERSION_LABELS and JCR_VERSION_ROOT are
                            // skipped, so only the remaining children produce "node" elements.
                            if (version.Equals(JCR_VERSION_LABELS))
                            {
                                continue;
                            }
                            if (version.Equals(JCR_VERSION_ROOT))
                            {
                                continue;
                            }
                            // The version node is addressed as the history path plus "/" plus the
                            // child name. It supplies the created date and the UUID used to match
                            // labels.
                            CQNode versionNode = new CQNode(cmsSession, null, versionHistoryNode.getPath() + "/" + version, userId);
                            node_2 = doc.createElement("node");
                            node_2.setAttribute("isLatestVersion", "False");
                            node_2.setAttribute("serverpath", serverpath);
                            node_2.setAttribute("name", nodeName);
                            node_2.setAttribute("version", version);
                            CQConnectorUtil.WriteStringToLog("{ShowVersion} Version Node Property jcr:created",
                                    nodePath);
                            node_2.setAttribute("createdon", versionNode.getCreated());
                            CQConnectorUtil.WriteStringToLog("{ShowVersion} Version Node Property jcr:created",
                                    nodePath, true);
                            // The checked-out flags here are read from the current node, not from
                            // the version node, so every version element repeats the current
                            // node's values.
                            if (node.isCheckedOut())
                            {
                                node_2.setAttribute("ischeckedout", "True");
                            }
                            else
                            {
                                node_2.setAttribute("ischeckedout", "False");
                            }
                            // getVersionLabels matches this version's UUID against the label data
                            // gathered above, whichever of the two sources filled it.
                            node_2.setAttribute("versionlabel",
                                    getVersionLabels(versionsNodes, versionNode.getUUID()));
                            node_2.setAttribute("filetype", fileType);

                            /** GET VERSIONS CHECKED OUT BY * */
                            CQConnectorUtil.WriteStringToLog("{ShowVersion} Version Node Is CheckedOut By Current User",
                                    nodePath);
                            if (node.isCheckedOutByCurrentUser())
                            {
                                node_2.setAttribute("isCheckedOutByCurrentUser", "True");
                            }
                            else
                            {
                                node_2.setAttribute("isCheckedOutByCurrentUser", "False");
                            }
                            CQConnectorUtil
                                    .WriteStringToLog("{ShowVersion} Version Node Is CheckedOut By Current User",
                                            nodePath, true);

                            rootElement.appendChild(node_2);
                        }
                    }
                }
                /** SAVE XML DOC TO FILE* */
                TransformerFactory transformerFactory = TransformerFactory.newInstance();
                Transformer transformer = transformerFactory.newTransformer();
                // The output properties give UTF-8 text with an XML declaration and two-space
                // indentation. The indent width is set under both extension keys; a JAXP
                // transformer ignores namespaced keys it does not recognize instead of rejecting
                // them.
                transformer.setOutputProperty("encoding", "utf-8");
                transformer.setOutputProperty("omit-xml-declaration", "no");
                transformer.setOutputProperty("indent", "yes");
                transformer.setOutputProperty("{http://xml.apache.org/xalan}indent-amount", "2");
                transformer.setOutputProperty("{http://xml.apache.org/xslt}indent-amount", "2");
                DOMSource source = new DOMSource(doc);
                // The file is named through generateUniqueXmlFileName from the TEMP environment
                // directory. It is left on disk after the call, and the caller gets only its path.
                outputFile = new File(this.generateUniqueXmlFileName(java.lang.System
                        .getenv("TEMP")));
                StreamResult result = new StreamResult(outputFile);
                transformer.transform(source, result);
            }
            catch (java.lang.Exception e)
            {
                CQConnectorUtil.WriteStackToLog(e, nodePath);
                SetErrorMessage(e.getMessage());
                return null;
            }
            // Reaching this line means the transform succeeded, so outputFile has been assigned
            // and toString gives the file path.
            return outputFile.toString();
        }


        /**
		 * This functions lists the dependents of a node in the JCR
		 * [Returns the path of the XML file holding them]
		 * */
        public virtual String CRXNodeShowDependents(String cmsSession, String nodePath, bool allDependents)
        {
            // Unlike the version and checkout listings, this method does not check that the node
            // exists before collecting dependents.
            ClearOperationState();
            File outputFile = null;
            try
            {
                String userId = MyHttpClient.GetUserID(cmsSession);
                CQNode node = new CQNode(cmsSession, null, nodePath, userId);
                /** Construct XML File Root R * */
                DocumentBuilderFactory docFactory = DocumentBuilderFactory.newInstance();
                DocumentBuilder docBuilder = docFactory.newDocumentBuilder();
                Document doc = docBuilder.newDocument();
                Element rootElement = doc.createElement("root");
                doc.appendChild(rootElement);

                // get all dependent node
                CQConnectorUtil.WriteStringToLog("{ShowDependents} Get Dependency Data", nodePath);
                // getDependencyData fills this set with elements created from doc. They must come
                // from this same document, because DOM appendChild rejects nodes owned by another
                // document.
                ConcurrentHashSet nodeStrings = new ConcurrentHashSet();
                // initExecutor must run before getDependencyData and exitExecutor after it. The
                // set is read only once exitExecutor has returned.
                initExecutor();
                // allDependents is passed through unchanged. This method does not inspect it; it
                // only affects what getDependencyData collects.
                getDependencyData(node, cmsSession, doc, allDependents, nodeStrings);
                exitExecutor();
                // The collected elements are attached to the root only after collection is
                // finished, in the order the set's iterator returns them.
                Iterator it = nodeStrings.iterator();
                while(it.hasNext()){
                    Element element = (Element)it.next();
                    rootElement.appendChild(element);
                }
                CQConnectorUtil.WriteStringToLog("{ShowDependents} Get Dependency Data", nodePath, true);

                /** SAVE TO FILE * */
                TransformerFactory transformerFactory = TransformerFactory.newInstance();
                Transformer transformer = transformerFactory.newTransformer();
                transformer.setOutputProperty("encoding", "utf-8");
                transformer.setOutputProperty("omit-xml-declaration", "no");
                transformer.setOutputProperty("indent", "yes");
                transformer.setOutputProperty("{http://xml.apache.org/xalan}indent-amount", "2");
                transformer.setOutputProperty("{http://xml.apache.org/xslt}indent-amount", "2");
                DOMSource source = new DOMSource(doc);
                outputFile = new File(this.generateUniqueXmlFileName(java.lang.System
                        .getenv("TEMP")));
                StreamResult result = new StreamResult(outputFile);
                transformer.transform(source, result);
            }
            catch (java.lang.Exception e)
            {
                CQConnectorUtil.WriteStackToLog(e, nodePath);
                SetErrorMessage(e.getMessage());
                return null;
            }
            return outputFile.toString();
        }


        /**
		 * This functions lists the checked out files under a node in the JCR
		 *[ Returns the path of the XML file holding them]
		 * */
        public virtual String CRXNodeShowCheckout(String cmsSession, String nodePath)
        {
            ClearOperationState();
            File outputFile = null;
            try
            {
                String userId = MyHttpClient.GetUserID(cmsSession);
                CQNode node = new CQNode(cmsSession, null, nodePath, userId);
                /** Check If Node Exist * */
                if (!node.exists())
                {
                    return null;
                }
                /** Construct XML File Root R * */
                DocumentBuilderFactory docFactory = DocumentBuilderFactory.newInstance();
                DocumentBuilder docBuilder = docFactory.newDocumentBuilder();
                Document doc = docBuilder.newDocument();
                Element rootElement = doc.createElement("root");
                doc.appendChild(rootElement);

                /** COLLECT CHECK OUT INFORMATION * */
                CQConnectorUtil.WriteStringToLog("{ShowDependents} Get Checked Out Files", nodePath);
                // getCheckoutFiles appends its entries directly to rootElement, instead of
                // returning a collection the way the dependents listing does.
                getCheckoutFiles(cmsSession, node, doc, rootElement);
                CQConnectorUtil.WriteStringToLog("{ShowDependents} Get Checked Out Files", nodePath, true);

                /** SAVE XML DOC TO FILE* */
                TransformerFactory transformerFactory = TransformerFactory.newInstance();
                Transformer transformer = transformerFactory.newTransformer();
                transformer.setOutputProperty("encoding", "utf-8");
                transformer.setOutputProperty("omit-xml-declaration", "no");
                transformer.setOutputProperty("indent", "yes");
                transformer.setOutputProperty("{http://xml.apache.org/xalan}indent-amount", "2");
                transformer.setOutputProperty("{http://xml.apache.org/xslt}indent-amount", "2");
                DOMSource source = new DOMSource(doc);
                outputFile = new File(this.generateUniqueXmlFileName(java.lang.System
                        .getenv("TEMP")));
                StreamResult result = new StreamResult(outputFile);
                transformer.transform(source, result);
            }
            catch (java.lang.Exception e)
            {
                CQConnectorUtil.WriteStackToLog(e, nodePath);
                SetErrorMessage(e.getMessage());
                return null;
            }
            return outputFile.toString();
        }


        /// <summary>
        /// Runs a full-text search below a node and returns the output of createSearchResult. It
        /// returns null when either argument is null, when a file node's parent is missing, when
        /// the query yields no result file, or on an exception; only the exception case sets an
        /// error message.
        /// </summary>
        public virtual String CRXNodeShowResult(String cmsSession, String nodePath, String searchString)
        {
            ClearOperationState();
            String retValue = null;
            try
            {
                if (nodePath != null && searchString != null)
                {
                    java.lang.StringBuilder urlBuilder = new java.lang.StringBuilder();
                    String userId = MyHttpClient.GetUserID(cmsSession);
                    CQNode node = new CQNode(cmsSession, null, nodePath, userId);
                    // For a node of a file type, the search scope moves to the containing folder,
                    // found by cutting the path at its last '/'. For example,
                    // "/content/docs/a.pdf" is searched from "/content/docs".
                    if (IsValidFileNodeType(node.getNodeType()))
                    {
                        // get parent node
                        CQConnectorUtil.WriteStringToLog("{ShowResult} Get Parent", nodePath);
                        CQNode parentNode = new CQNode(cmsSession,
                                null,
                                nodePath.Substring(0, nodePath
                                        .LastIndexOf('/')), userId);
                        if (parentNode.exists())
                        {
                            node = parentNode;
                        }
                        else
                        {
                            return null;
                        }
                        CQConnectorUtil
                                .WriteStringToLog(
                                        "{ShowResult} Get Parent",
                                        nodePath, true);
                    }

                    // The query is built as "&"-joined key=value pairs. Without a DAM asset, the
                    // result is
                    // "p.hitwriter=full&orderby=path&path=/content/docs&fulltext=budget&p.limit=-1&p.offset=0".
                    urlBuilder.append("p.hitwriter=full&");
                    // check in case it has dam attribute
                    CQConnectorUtil.WriteStringToLog(
                            "{ShowResult} Node allows DAM",
                            nodePath);
                    // DAM asset nodes add two filters, mainasset=true and type=dam:Asset, that
                    // restrict hits to asset nodes.
                    if (node.isDamAsset())
                    {
                        urlBuilder.append("mainasset=true&");
                        urlBuilder.append("type=dam:Asset&");
                    }
                    CQConnectorUtil
                            .WriteStringToLog(
                                    "{ShowResult} Node allows DAM",
                                    nodePath, true);

                    // order by path
                    urlBuilder.append("orderby=path&");
                    // configure search name
                    urlBuilder.append("path=" + node.getPath() + "&");
                    // configure search content
                    urlBuilder.append("fulltext=" + searchString + "&");
                    // A limit of -1 together with offset 0 asks for every hit, starting at the
                    // first. The last pair is written without a trailing "&".
                    urlBuilder.append("p.limit=-1&");
                    urlBuilder.append("p.offset=0");
                    CQConnectorUtil.WriteStringToLog("{ShowResult} Execute Query", nodePath);
                    // executeQuery returns a result file name. An empty or null name skips result
                    // creation, and the method then returns null.
                    String resultFile = executeQuery(cmsSession, urlBuilder);
                    CQConnectorUtil.WriteStringToLog("{ShowResult} Execute Query",
                            nodePath, true);

                    if (!String.IsNullOrEmpty(resultFile))
                    {
                        CQConnectorUtil.WriteStringToLog("{ShowResult} Create search result",
                                nodePath);
                        String retValue1 = createSearchResult(cmsSession, resultFile);
                        CQConnectorUtil.WriteStringToLog(
                                "{ShowResult} Create search result",
                                nodePath, true);
                        return retValue1;
                    }
                }
                else
                {
                    retValue = null;
                }
            }
            catch (java.lang.Exception e)
            {
                CQConnectorUtil.WriteStackToLog(e, nodePath);
                SetErrorMessage(e.getMessage());
            }
            return retValue;
        }


        public virtual String CRXNodeShowMetadata(String cmsSession, String nodePath)
        {
            ClearOperationState();
            String jsonString = null;
            String retValue = null;
            try
            {
                String userId = MyHttpClient.GetUserID(cmsSession);
                CQNode node = new CQNode(cmsSession, null, nodePath, userId);
                // Metadata is fetched only for nodes that exist and are DAM assets. Any other node
                // returns null without setting an error message.
                if (node.exists()
                        && node.isDamAsset())
                {
                    CQConnectorUtil.WriteStringToLog("{ShowMetadata} Get Metadata Info",
                            nodePath);
                    // The metadata URL is the node path with CONTENT_METADATA_JSON appended, and
                    // the returned JSON text is passed through unchanged.
                    jsonString = MyHttpClient
                            .GetMetaDataInfo(cmsSession, nodePath
                                    + CONTENT_METADATA_JSON, MyHttpClient._METADATA_);
                    CQConnectorUtil.WriteStringToLog("{ShowMetadata} Get Metadata Info",
                                nodePath, true);
                    retValue =  jsonString;
                }
            } catch (java.lang.Exception e)
            {
                CQConnectorUtil.WriteStackToLog(e, nodePath);
                SetErrorMessage(e.getMessage());
            }
            return retValue;
        }


        public virtual String CRXNodeShowProperties(String cmsSession, String nodePath)
        {
            ClearOperationState();
            // Requests the node's JSON rendering at selector depth 0, which covers the node's own
            // properties but not its children. This method has no catch, so exceptions reach the
            // caller.
            return MyHttpClient
                    .GetMetaDataInfo(cmsSession, nodePath + ".0.json", "nodeProperties.json");
        }


        /**
		 * Get CQNode based on the path provided
		 * */
        public static Object CRXGetNode(String cmsSession, String cmsObjectPath)
        {
            // Returns the node without checking that it exists. Callers must check exists
            // themselves before relying on it.
            return new CQNode(cmsSession, null, cmsObjectPath, MyHttpClient.GetUserID(cmsSession));
        }


        /**
		 * Verify whether the node is a DAM asset
		 * */
        public virtual bool CQNodeSupportsDamAsset(String cmsSession, String nodePath)
        {
            try
            {
                // An exception only logs the stack and returns false, with no error message set.
                // This method and CRXIsNodeDamAsset give the same answer for the same path.
                return new CQNode(cmsSession,
                        null,
                        nodePath, MyHttpClient.GetUserID(cmsSession)).isDamAsset();
            }
            catch (java.lang.Exception e)
            {
                CQConnectorUtil.WriteStackToLog(e, nodePath);
                return false;
            }
        }


        /**
		 * Gets the parent node of the node and returns the path
		 * */
        public virtual String CQGetParentNode(String cmsSession, String nodePath)
        {
            try
            {
                String userId = MyHttpClient.GetUserID(cmsSession);
                String retValue = null;
                CQNode node = new CQNode(cmsSession, null, nodePath, userId);
                String nodeType = node.getNodeType();
                // These three types count as containers. A container that is not a DAM asset is
                // its own parent for this method, and every other node resolves to the path before
                // its last '/'.
                bool isContainer = nodeType.Equals(SLING_ORDERED_FOLDER) ||
                        nodeType.Equals(NT_FOLDER) ||
                        nodeType.Equals("rep:AuthorizableFolder");
                CQConnectorUtil.WriteStringToLog("{GetParentNode} Get Parent", nodePath);
                // For example, "/content/dam/a/b.pdf" gives "/content/dam/a" if that path exists,
                // and null if it does not. A plain folder "/content/dam/a" returns its own path.
                if (node.isDamAsset() ||
                        !isContainer)
                {
                    CQNode cqNode = new CQNode(cmsSession,
                            null,
                            nodePath.Substring(0, nodePath.LastIndexOf('/')), userId);
                    if (cqNode.exists())
                    {
                        retValue = cqNode.getPath();
                    }
                    else
                    {
                        retValue = null;
                    }
                }
                else
                {
                    retValue = node.getPath();
                }
                CQConnectorUtil.WriteStringToLog("{GetParentNode} Get Parent", nodePath, true);
                return retValue;
            }
            catch (System.Exception x)
            {
                // Errors return null and are only logged here. No error message is set, unlike the
                // listing methods. A missing node has no type, so the type check above throws a
                // .NET NullReferenceException, which is mapped to its Java counterpart here.
                java.lang.Exception e = IKVM.Runtime.ByteCodeHelper.MapException<java.lang.Exception>(x, IKVM.Runtime.ByteCodeHelper.MapFlags.None);
                // A .NET exception with no Java counterpart is rethrown unchanged, so only mapped
                // exceptions are turned into a logged null result.
                if (e == null)
                {
                    throw;
                }
                CQConnectorUtil.WriteStackToLog(e, nodePath);
                return null;
            }
        }


        /**
		 * Checks if a node is a DAM asset
		 * */
        public virtual bool CRXIsNodeDamAsset(String cmsSession, string nodePath)
        {
            try
            {
                // The log tag reads "Get Parent", but this method only builds the node at the
                // given path and asks whether it is a DAM asset.
                CQConnectorUtil.WriteStringToLog("{NodeIsDAMAsset} Get Parent", nodePath);
                String userId = MyHttpClient.GetUserID(cmsSession);
                CQNode node = new CQNode(cmsSession, null, nodePath, userId);
                CQConnectorUtil.WriteStringToLog("{NodeIsDAMAsset} Get Parent",
                            nodePath, true);
                // An exception from creating the node or from the check is logged and reported as
                // false, the same answer as for a node that is not a DAM asset.
                return node.isDamAsset();
            }
            catch (java.lang.Exception e)
            {
                CQConnectorUtil.WriteStackToLog(e, nodePath);
                return false;
            }
        }


        public virtual bool CQNodeRestoreVersion(javax.jcr.Session cmsSession, String nodePath, String version)
        {
            return false;
        }


        public virtual bool PathExist(String cmsSession, String cmsObjectPath)
        {
            try
            {
                CQConnectorUtil.WriteStringToLog("{PathExist} Get Parent", cmsObjectPath);
                // The existence check goes straight to MyHttpClient without building a CQNode. Any
                // exception is logged and reported as false, the same as a missing path.
                Boolean retValue = MyHttpClient.PathExists(cmsSession, cmsObjectPath);
                CQConnectorUtil.WriteStringToLog("{PathExist} Get Parent", cmsObjectPath, true);
                return retValue;
            }
            catch (java.lang.Exception e)
            {
                CQConnectorUtil.WriteStackToLog(e, cmsObjectPath);
                return false;
            }
        }
    }
