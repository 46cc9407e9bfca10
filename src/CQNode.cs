/*
 * Represents one content-repository node by path and loads its metadata lazily over HTTP, so that
 * construction itself makes no request. Getters that call ensureInit trigger a single getNodeInfo,
 * which fetches the node as JSON, and parseJson then fills the lock, checkout, type, version,
 * uuid, dependent, preference and child-name fields. When a custom package is installed, a second
 * request can override the checkout state and lock owner. isDamAsset prefers the parsed type and
 * otherwise asks the attached JCR Node and its parent. forceInit empties the accumulated lists and
 * reloads.
 */
using java.lang;

using java.text;
using javax.jcr;

/// <summary>
/// Fields hold constructor defaults until the first ensureInit; setters called before then are
/// overwritten by that first load.
/// </summary>
public class CQNode : Object {
  private Node node;
  private bool checkOut;
  private bool lockedByUser;
  /// <summary>
  /// Set true after the first load attempt, even a failed one, so ensureInit does not retry.
  /// </summary>
  private bool init;
  private bool lockable;
  private bool versionable;
  /// <summary>
  /// Filled by appending from jcr:content/fmDependents; never reset except by forceInit.
  /// </summary>
  private java.util.List fmDependents;
  /// <summary>
  /// Names of immediate child nodes taken from the JSON keys; also only appended to.
  /// </summary>
  private java.util.List children;
  private string lockOwner;
  private string userId;
  private string nodeType;
  private readonly string cmsSession;
  private string nodePath;
  private string created;
  /// <summary>
  /// Raw string from jcr:content, parsed only when getLastModified is called; stays null if
  /// jcr:content is absent.
  /// </summary>
  private string lastModified;
  private bool exist;
  private java.util.List fmPreference;
  /// <summary>
  /// Set true only when sling:resourceType equals "sling:redirect" exactly.
  /// </summary>
  private bool isDam;
  private string baseVersion;
  private string versionHistory;
  private string uuid;
  private string comment;

  [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public CQNode (string cmsSession, Node node, string nodePath, string userId) {
    this.cmsSession = cmsSession;
    this.node = node;
    this.nodePath = nodePath;
    this.userId = userId;

    // The lock flags start false and are only raised by parseJson or the setters.
    checkOut = lockedByUser = false;
    lockOwner = null;
    fmDependents = new java.util.ArrayList();

    this.init = false;
    setLockable(false);
    setNodeType(null);
    children = new java.util.ArrayList();
    versionable = false;
    setCreated(null);
    exist = false;
    this.fmPreference = new java.util.ArrayList();
    this.isDam = false;
    this.baseVersion = null;
    this.versionHistory = null;
    this.uuid = null;
    // Runs last so that every later request built from nodePath uses the normalized form.
    updatePathToAbsolutePath();
  }

  [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public virtual bool exists () {
    ensureInit();
    return exist;
  }

  public virtual void setComment (string comment) {
    this.comment = comment;
  }

  [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public virtual bool isCheckedOutByCurrentUser () {
    ensureInit();
    return lockedByUser;
  }

  public virtual string getPath () {
    return nodePath;
  }

  [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public virtual bool isCheckedOut () {
    ensureInit();
    return checkOut;
  }

  [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public virtual java.util.List getFmDependents () {
    ensureInit();
    return fmDependents;
  }

  [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public virtual string getName () {
    // A slash at index 0 does not count, so "/content/dam/a.pdf" gives "a.pdf" but "/a" is
    // returned whole; a trailing slash gives an empty name.
    if (nodePath.LastIndexOf ("/") > 0) {
      return nodePath.Substring (nodePath.LastIndexOf ("/") + 1);
    }

    return nodePath;
  }

  [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public virtual bool isDamAsset () {
    ensureInit();

    //If we didn't parse the node type include DAM types..
    if (nodeType == null) {
      //..check if this node is node type
      if(node ==null) {
        //Node is present in Metadata, but not in the CMCS. Not extracted yet!
        CQConnectorUtil.WriteStringToLog("!!! Node is NULL !!!", nodePath);
        return false;
      }

      try {
        if (isNodeDamType(node)) {
          return true;
        }
      } catch (RepositoryException e) {
        CQConnectorUtil.WriteStringToLog("!!! COULD NOT DETERMINE NODE TYPE !!!", nodePath);
        return false;
      }

      //this node is not of DAM type - check if parent node is..
      Node parentNode;
      try {
        parentNode = node.getParent();
        if(parentNode == null) {
          return false;
        }
        if (isNodeDamType(parentNode)) {
          return true;
        }
      } catch (RepositoryException e) {
        CQConnectorUtil.WriteStringToLog("!!! COULD NOT DETERMINE NODE TYPE !!!", nodePath);
        return false;
      }

      //no parent node of this node is DAM type..
      return false;
    }

    //The node type is parsed, so use this instead..
    return isStringDamType(nodeType);
  }

  [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public virtual string getBaseVersion () {
    ensureInit();
    return baseVersion;
  }

  [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public virtual string getNodeType () {
    ensureInit();
    return nodeType;
  }

  [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public virtual java.util.List getChildren () {
    ensureInit();
    return children;
  }

  [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public virtual string getCreated () {
    ensureInit();
    return created;
  }

  [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public virtual string getUUID () {
    ensureInit();
    return uuid;
  }

  public virtual string getUserID () {
    return userId;
  }

  public virtual string getComment () {
    return comment;
  }

  public virtual void setCheckOut (bool value) {
    checkOut = value;
  }

  public virtual void setCheckedOutByCurrentUser (bool value) {
    lockedByUser = value;
  }

  [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public virtual bool isLockable () {
    ensureInit();
    return lockable;
  }

  [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public virtual string getLockOwner () {
    ensureInit();
    return lockOwner;
  }

  [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public virtual java.util.Date getLastModified () {
    ensureInit();
    try {
      //Get date in standard format
      java.util.Date date = new SimpleDateFormat ("EEE MMM dd yyyy HH:mm:ss 'GMT'z", java.util.Locale.getDefault()).parse (lastModified);

      if (date != null) {
        return date;
      }
    } catch (System.Exception ex) {
    }
    // Any parse failure is swallowed and logged here, and the current time is returned, so callers
    // never get null.
    CQConnectorUtil.WriteStringToLog("!!! DATE NOT IN STANDARD FORMAT " + lastModified + "!!!", nodePath);

    return new java.util.Date();
  }

  [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public virtual bool isVersionable () {
    ensureInit();
    return versionable;
  }

  [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public virtual bool supportDam () {
    ensureInit();
    return isDam;
  }

  /// <summary>
  /// Does not call ensureInit, so the list stays empty until some other getter has triggered the
  /// load.
  /// </summary>
  public virtual java.util.List getFmPreference () {
    return fmPreference;
  }

  private void setLockable (bool lockable) {
    this.lockable = lockable;
  }

  public virtual void setNodeType (string nodeType) {
    this.nodeType = nodeType;
  }

  public virtual void setCreated (string created) {
    this.created = created;
  }

  [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private void updatePathToAbsolutePath () {
    //Convert sep character to '/'
    try {
      CQConnectorUtil.WriteStringToLog("{Pre updatePathToAbsolutePath}", nodePath);
      // FilenameUtils.normalize collapses "." and ".." segments and uses the system separator,
      // which is why backslashes are converted next.
      nodePath = org.apache.commons.io.FilenameUtils.normalize(nodePath);
      // On Windows a path such as "\content\dam\a" becomes "/content/dam/a", the form the HTTP
      // requests need.
      nodePath = nodePath.Replace("\\", "/");
      CQConnectorUtil.WriteStringToLog("{Post updatePathToAbsolutePath}", nodePath);
    } catch(System.Exception e) {
      // If anything throws, the exception is logged and construction continues with whatever
      // nodePath then holds.
      CQConnectorUtil.WriteStackToLog(e);
    }
  }

  [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private void ensureInit () {
    if (!init) {
      getNodeInfo();
    }
    // Marking init after getNodeInfo rather than before still blocks retries, because getNodeInfo
    // catches its own exceptions; forceInit is the only way to reload.
    init = true;
  }

  // Crude way of constructing parsing without proper json xml serializer
  // NO EXCEPTION are recoverable
  [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private void parseJson(org.json.simple.JSONObject jsonObject, string parentNodePath) {
    lockOwner = getStringProperty(jsonObject, "jcr:lockOwner");
    string primType = getStringProperty(jsonObject, "jcr:primaryType");
    string isCheckedOut = getStringProperty(jsonObject, "jcr:isCheckedOut");
    // Only the text "true", in any letter case, counts as checked out; a missing property means
    // false.
    checkOut = isCheckedOut != null ? isCheckedOut.Equals("true", System.StringComparison.OrdinalIgnoreCase) : false;
    nodeType = getStringProperty(jsonObject, CQConnectorInterface.JCR_PRIMARY_TYPE);
    setCreated (getStringProperty (jsonObject, CQConnectorInterface.JCR_CREATED));
    string reourceType = getStringProperty (jsonObject, CQConnectorInterface.SLING_REOURCE_TYPE);
    // The Length test is redundant with the Equals test but harmless.
    this.isDam = reourceType != null && reourceType.Length != 0 && reourceType.Equals ("sling:redirect");
    this.versionHistory = getStringProperty (jsonObject, CQConnectorInterface.JCR_VERSION_HISTORY);
    this.baseVersion = getStringProperty (jsonObject, CQConnectorInterface.JCR_BASE_VERSION);
    this.uuid = getStringProperty (jsonObject, CQConnectorInterface.JCR_UUID);

    // An array contributes each element as a string; a single non-array value is added as text
    // unless it is exactly a newline.
    if (jsonObject.containsKey ("fmPreference")) {
      object fmPreferenceArrayObj = jsonObject.get ("fmPreference");

      if (fmPreferenceArrayObj is org.json.simple.JSONArray) {
        org.json.simple.JSONArray fmPreferenceArray = (org.json.simple.JSONArray)fmPreferenceArrayObj;

        java.util.Iterator preferenceIterator = fmPreferenceArray.iterator();
        while (preferenceIterator.hasNext()) {
          string dependent = (string)preferenceIterator.next();
          fmPreference.add (dependent);
        }
      } else if (!"\n".Equals(fmPreferenceArrayObj)) {
        fmPreference.add (fmPreferenceArrayObj.ToString());
      }
    }

    if (jsonObject.containsKey ("jcr:mixinTypes")) {
      CQConnectorUtil.WriteStringToLog("Found MIXIN", parentNodePath);
      // The cast assumes an array; any other value throws out to getNodeInfo, which logs it and
      // marks the node as not existing.
      org.json.simple.JSONArray mixArray = (org.json.simple.JSONArray) jsonObject.get ("jcr:mixinTypes");

      if (mixArray.contains (CQConnectorInterface.MIX_LOCKABLE)) {
        CQConnectorUtil.WriteStringToLog("Node is lockable", parentNodePath);
        setLockable (true);
      } else {
        CQConnectorUtil.WriteStringToLog("Node is NOT lockable", parentNodePath);
      }

      if (mixArray.contains (CQConnectorInterface.MIX_VERSIONABLE)) {
        CQConnectorUtil.WriteStringToLog("Node is versionable", parentNodePath);
        this.versionable = true;
      } else {
        CQConnectorUtil.WriteStringToLog("Node is NOT versionable", parentNodePath);
      }
    } else {
      CQConnectorUtil.WriteStringToLog("Did NOT find MIXIN", parentNodePath);
    }

    //The content is also a node..
    if (jsonObject.containsKey ("jcr:content")) {
      // jcr:content must be a JSON object for the same reason; its lastModified is the only source
      // of the modification date.
      org.json.simple.JSONObject content = (org.json.simple.JSONObject) jsonObject.get ("jcr:content");

      if (content.containsKey ("fmDependents")) {
        object dependentsArrayObj = content.get ("fmDependents");

        if (dependentsArrayObj is org.json.simple.JSONArray) {
          org.json.simple.JSONArray dependents = (org.json.simple.JSONArray)dependentsArrayObj;

          java.util.Iterator dependentsIterator = dependents.iterator();
          while (dependentsIterator.hasNext()) {
            string dependent = (string)dependentsIterator.next();
            fmDependents.add (dependent);
          }
        } else {
          // A scalar fmDependents value is kept as one entry rather than dropped.
          fmDependents.add (dependentsArrayObj.ToString());
        }
      }

      lastModified = getStringProperty (content, CQConnectorInterface.JCR_LASTMODIFIED);
    }
    
    //Check if new FM Versioning package is installed
    string ownerAndStatus = CQConnectorUtil.EMPTYSTRING;
    string ownerOfLock = CQConnectorUtil.EMPTYSTRING;
    // The status request uses parentNodePath, which getNodeInfo passes as the node's own path.
    if (CQConnectorInterface.CQIsCustomPackageInstalled(cmsSession)) {
      ownerAndStatus = MyHttpClient.GetOwnerAndFileStatus(cmsSession, parentNodePath);
      
      // Uses Java's String.split, so the separator is treated as a regular expression.
      string[] ownerStatusArray = java.lang.String.instancehelper_split(ownerAndStatus, CQConnectorUtil.OWNERSTATUSSEPARATOR);
      
      // The reply is used only when it splits into exactly two parts, neither equal to NULLSTRING
      // and the owner not empty.
      if(ownerStatusArray != null && ownerStatusArray.Length == 2 && !ownerStatusArray[0].Equals(CQConnectorUtil.NULLSTRING) && !ownerStatusArray[1].Equals(CQConnectorUtil.NULLSTRING)
         && !ownerStatusArray[0].Equals(CQConnectorUtil.EMPTYSTRING) && ownerStatusArray[0] != null && ownerStatusArray[1] != null) {
        ownerOfLock = ownerStatusArray[0];
        ownerAndStatus = ownerStatusArray[1];
        
        // Only the locked status changes state; any other status leaves checkOut and lockOwner as
        // read from the JSON.
        if(ownerAndStatus.Equals(CQConnectorUtil.FILELOCKEDSTRING)) {
          this.checkOut = true;
          this.lockOwner = ownerOfLock;
        }
      }
    }
    
    //Check if assetType
    if(isStringDamType(primType)) {
      //We have a dam node - check if we have a lockOwner..
      if(lockOwner != null) {
        //the asset is a type of dam node - the jcr:isCheckedOut is not used. Only lockOwner instead..
        if (lockOwner.Equals (userId)) {
          lockedByUser = true;
        }
        //Reset the checkOut flag..
        checkOut = true;

      } else {
        checkOut = false;
      }
    } else {
      //We have a non dam node..
      if (checkOut && lockOwner != null && lockOwner.Equals (userId)) {
        lockedByUser = true;
      }
    }

    //Get all sub nodes..
    java.util.Set set = jsonObject.keySet();
    java.util.Iterator iterator = set.iterator();

    while (iterator.hasNext()) {
      object o = iterator.next();
      if ((jsonObject.get (o) is org.json.simple.JSONObject) && !o.ToString().Equals ("jcr:content")) {
        children.add (o.ToString());
      }
    }
  }

  [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private void getNodeInfo() {
    try {
      // The ".1.json" suffix asks the Sling JSON rendering for the node plus one level of
      // children, which is what the child scan relies on.
      string metaDataInfo = MyHttpClient.GetMetaDataInfoAsString (cmsSession, nodePath + ".1.json");

      // A null or empty reply means the node is absent; nothing is parsed, so the other fields
      // keep their defaults.
      if (metaDataInfo == null || metaDataInfo.Length == 0) {
        exist = false;
        return;
      }

      exist = true;

      org.json.simple.parser.JSONParser jsonParser = new org.json.simple.parser.JSONParser();
      object jsonObj = jsonParser.parse (metaDataInfo);
      org.json.simple.JSONObject jsonObject = (org.json.simple.JSONObject) jsonObj;

      //Parse it..
      parseJson (jsonObject, nodePath);
    } catch(System.Exception e) {
      // Any failure, including partial parsing, sets exist false, but fields filled before the
      // throw keep their values.
      CQConnectorUtil.WriteStackToLog(e, nodePath);
      exist = false;
    }
  }
 
  [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private string getStringProperty(org.json.simple.JSONObject jsonObject, string property) {
    try {
      // A missing key returns null; a key with a JSON null value throws on ToString, which is
      // logged and also yields null.
      if(jsonObject.containsKey(property)) {
        return jsonObject.get(property).ToString();
      }
    }
    catch(System.Exception e) {
      CQConnectorUtil.WriteStringToLog(e.Message);
    }
    return null;
  }

  [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private bool isStringDamType(string str) {
    if(str.Equals(CQConnectorInterface.DAM_ASSET, System.StringComparison.OrdinalIgnoreCase) 
       || str.Equals(CQConnectorInterface.SLING_ORDERED_FOLDER, System.StringComparison.OrdinalIgnoreCase) 
       || str.Equals(CQConnectorInterface.SLING_FOLDER, System.StringComparison.OrdinalIgnoreCase)
       || str.Equals(CQConnectorInterface.NT_FOLDER, System.StringComparison.OrdinalIgnoreCase)
       ) {
      return true;
    }
    return false;
  }

  [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  private bool isNodeDamType(Node node) {
    // JCR isNodeType also matches subtypes and mixins; a RepositoryException propagates to
    // isDamAsset, which logs it and returns false.
    if(node.isNodeType(CQConnectorInterface.DAM_ASSET) 
       || node.isNodeType(CQConnectorInterface.SLING_ORDERED_FOLDER) 
       || node.isNodeType(CQConnectorInterface.SLING_FOLDER)
       || node.isNodeType(CQConnectorInterface.NT_FOLDER)
       ) {
      return true;
    }
    return false;
  }

  public virtual string getSession () {
    return cmsSession;
  }

  [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public virtual void forceInit () {
    // The lists and the lock flag are only ever added to by parseJson, so they are emptied before
    // the fresh read, and init keeps ensureInit from reading a second time.
    children.clear();
    fmDependents.clear();
    fmPreference.clear();
    lockedByUser = false;
    // Unlike ensureInit this always fetches; lockable and versionable are not reset first, so a
    // true from an earlier load survives.
    getNodeInfo();
    init = true;
  }

  public virtual Node getNode () {
    return node;
  }

  public virtual void setNode (Node newNode) {
    node = newNode;
  }

  [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public virtual bool hasNode (string folderName) {
    ensureInit();
    java.util.Iterator iter = getChildren().iterator();

    while (iter.hasNext()) {
      // Matches child names exactly and case-sensitively, not paths.
      if ( ((string)iter.next()).Equals (folderName)) {
        return true;
      }
    }
    return false;
  }

  [System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public virtual string getVersionHistory () {
    ensureInit();
    return versionHistory;
  }
}
