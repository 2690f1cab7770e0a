/*
 * Exports folders, documents and their metadata from an HCP namespace through a REST wrapper
 * (HCPRestAPI) and exposes them to the exporter framework as Folder, Document, ACL and
 * property-set objects. Connect must run first: it reads the namespace address and credentials
 * from the custom options, selects the time zone used for date conversion and, if asked, loads the
 * custom-metadata property sets that CreateDocument later uses. Browsing starts from the single
 * root returned by GetRootFolders, walks down with GetSubFolders and collects documents with
 * GetFolderItems, which builds each document, optionally with every stored version. Every long
 * loop checks the shared pause indicator and blocks in WaitOne while a pause is signalled. The
 * analysis methods total item counts and sizes, either by walking folders or by paging through a
 * metadata query.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Text;
using System.Globalization;
using System.Xml;
using System.IO;
using System.Xml.XPath;

using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Config.CustomFilter;
using Talnelio.Common.EcmExporterWizard;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Branding;
using System.Web;
using RestSharp;
using Talnelio.Common.EcmExporter.Interfaces;

namespace Talnelio.Common.EcmHCPExporter
{
    public partial class HCPExporter : PauseAndResume, IEcmXmlStoreExporter, IFilterAnalyze
    {
        /// <summary>
        /// Process image that RunningApps looks for; HCPProcessName is the label reported when it
        /// is running.
        /// </summary>
        const string HCPProcess = "hcp.exe";
        const string HCPProcessName = "HCP Exporter";
        internal const string LogName = "HCPExporter";

        /// <summary>
        /// Collects errors reported while folders and items are read; callers receive it through
        /// ExecutionReport.
        /// </summary>
        readonly IExecutionReport _report = new EcmExecutionReport();
        bool _isConnected = false;

        /// <summary>
        /// Shared pause state: Pause and Resume set it under a lock, and every enumeration loop
        /// polls PausedSignaled and then blocks in WaitOne until resumed.
        /// </summary>
        readonly ProgressStatusIndicator _psi = new ProgressStatusIndicator();

        protected System.Windows.Forms.ImageList _foldersIconsImageList;

        public bool _analyzerShowHideStatus;

        CustomOptions _customOptions;

        /// <summary>
        /// Cache of users built from ACL entry names, read in GetEntityDetails and filled in
        /// AddUser; each access takes a lock on the dictionary itself.
        /// </summary>
        Dictionary<string, User> _users = new Dictionary<string, User>();

        /// <summary>
        /// Exact formats for date parsing, read once in the constructor; it stays null if the app
        /// setting cannot be read.
        /// </summary>
        readonly string[] DateTimeFormats;

        string ServerVersion = "1.0";
        readonly string WebTopUrl = "";

        /// <summary>
        /// Maps each custom property set to the XPath-based properties that fill it; built by
        /// GetPropertySetsToBeExtractedFromCustomMetadataConfig and read when a document's set is
        /// chosen and filled.
        /// </summary>
        Dictionary<PropertySet, List<PropertyToBeExtractedFromCustomMetadata>> _propertySetToProperties = new Dictionary<PropertySet, List<PropertyToBeExtractedFromCustomMetadata>>();
        /// <summary>
        /// Custom property sets keyed by their configured name; GetPropertySet uses its count to
        /// tell whether any custom sets exist, and GetPropertiesSets adds them to the built-in
        /// ones.
        /// </summary>
        Dictionary<string, PropertySet> _customPropertySetsForDocuments = new Dictionary<string, PropertySet>();

        public HCPExporter()
        {

            // The static property, property-set, permission and role tables are filled before
            // anything else so later members can refer to them.
            HCPProperties.InitializeProperties();
            HCPPropertySets.InitializePropertySets();
            HCPPermissions.InitializePermissions();
            HCPRoles.InitializeRoles();
            InitImageList();
            try
            {
                // Reads a comma-separated list, trims each entry and drops empty ones, so "a, ,b"
                // gives ["a","b"]. If the setting is missing, Split runs on null and throws; the
                // catch then logs a warning, DateTimeFormats stays null and WebTopUrl is never
                // read, keeping its empty value.
                DateTimeFormats = ConfigurationManager.AppSettings["DateTimeFormats"]
                                                      .Split(",".ToCharArray())
                                                      .Select(s => s.Trim())
                                                      .Where(d => !string.IsNullOrEmpty(d))
                                                      .ToArray();
                WebTopUrl = ConfigurationManager.AppSettings["WebTopUrl"];
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, LogName, "Failed reading date formats from app config.", ex);
            }
        }


        #region IEcmXmlStoreExporter
        #region Public Properties

        public Dictionary<string, List<string>> SkippedGroupsWithTheirSubGroupCount { get; set; }

        public Dictionary<string, int> GroupWithMaximumUsers { get; set; }

        public string Name => "HCP";

        public bool IsDBConnected => true;

        /// <summary>
        /// Gets whether an analyzer supports analyzing a given folder or not.
        /// </summary>
        public bool IsFolderAnalyzable => true;

        public string Version => ServerVersion;

        public bool IsConnected => _isConnected;

        public bool RequiresAuthentication => false;
        public bool RequiresStaThreadModelExport => false;
        public bool RequiresOpenAuthentication => false;
        public bool SupportsRemoteAccess => false;

        public bool SupportLiteExport => false;

        public bool SupportFullExport => true;
        public bool SupportOrFilteringCondition => true;

        public bool SupportsFiltering => false;

        public bool SupplyFilters => true;
        public bool SupportsCounting => false;
        public bool SupportsThreads => false;

        public IExecutionReport ExecutionReport => _report;

        public bool AppsRunning => false;

        /// <summary>
        /// Reports the HCP process by its display name when an hcp.exe process is found, otherwise
        /// returns an empty array.
        /// </summary>
        public string[] RunningApps
        {
            get
            {
                List<string> runningApps = new List<string>();
                if (Talnelio.Common.Sys.Process.CheckProcesses(HCPProcess))
                    runningApps.Add(HCPProcessName);
                return runningApps.ToArray();
            }
        }

        public bool SupportsCustomOptions => true;
        public bool HasUniqueVersionComments => false;
        public event PauseAndResumeDelegate pauseAndResumeEvent;

        /// <summary>
        /// Carries the options as Base64 text of their UTF-8 XML serialization, so the value can be
        /// stored and handed back as a plain string.
        /// </summary>
        public string CustomOptionsData
        {
            get
            {
                string xml = Utils.SerializeToXml(_customOptions);
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(xml));
            }
            set
            {
                // A null value is ignored, and text that is not valid Base64 or does not
                // deserialize is swallowed by the empty catch, so the options already held stay
                // unchanged.
                if (value == null)
                    return;
                try
                {
                    byte[] bytes = Convert.FromBase64String(value);
                    string xml = Encoding.UTF8.GetString(bytes);
                    _customOptions = (CustomOptions)Utils.DeserializeFromXml(xml, typeof(CustomOptions));
                }
                catch
                {
                }
            }
        }

        public string ExportSpecData { get; set; }
        public object CustomOptions
        {
            get
            {
                return _customOptions;
            }
            set
            {
                // A null value fails this test as well, so null also raises ArgumentException.
                if (!(value is CustomOptions))
                    throw new ArgumentException("Value is not of type CustomOptions", "value");
                _customOptions = (CustomOptions)value;
            }
        }

        public string TypePropertyName
        {
            get { return "object_type"; }
        }

        #endregion

        #region Public Methods

        public void Close()
        {
        }

        public CustomOptionsWizardPanel[] GetCustomOptionsPanels(object options)
        {
            return new CustomOptionsWizardPanel[]
            {
                new EcmHPCExporter.WizardPanelCustomOptions(this, (CustomOptions)options)
            };
        }

        public bool Init()
        {
            return true;
        }

        /// <summary>
        /// Holds only the folder bitmap at index 0, which is why both GetImageListIconIndex
        /// overloads return 0.
        /// </summary>
        public ImageList IconsImageList => _foldersIconsImageList;

        public bool SupportsPauseResume => true;
        public bool SuportsPartialMigration => false;
        public string[] FoldersToExport { get; set; }
        public string PreviousRePortLoacation { get; set; }
        public bool IsPartialMigration { get; set; }

        protected void InitImageList()
        {
            try
            {
                _foldersIconsImageList = new ImageList();
                _foldersIconsImageList.ColorDepth = ColorDepth.Depth16Bit;

                Bitmap bm = EmbeddedResourcesManager.GetBitmap(typeof(HCPExporter), "Folder");
                // Fuchsia is passed as the mask colour, so pixels of that colour in the bitmap
                // show as transparent.
                _foldersIconsImageList.Images.Add(bm, Color.Fuchsia);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, this, "Failed to load icon image list", ex);
            }
        }

        public int GetImageListIconIndex(Item item)
        {
            return 0;
        }

        public int GetImageListIconIndex(int itemType)
        {
            return 0;
        }

        /// <summary>
        /// The arguments are not used; address and credentials come from _customOptions, so the
        /// options must be set beforehand or the first access fails with a NullReferenceException.
        /// On success it also records the server version, picks the time zone for date conversion
        /// and, when custom metadata is exported, builds the custom property sets that
        /// CreateDocument relies on. A failure while reading that configuration is only logged, so
        /// Connect can still return true.
        /// </summary>
        public bool Connect(string connection, string username, string password, bool runAsCommandLine)
        {
            _isConnected = HCPRestAPI.Connect(_customOptions.NamespaceUrl,
                                           _customOptions.Username,
                                           _customOptions.Password);
            if (_isConnected)
            {
                ServerVersion = HCPRestAPI.ServerVersion;
                SetTimeZoneConverterZoneName();
                if (_customOptions.ExportCustomMetadata)
                {
                    try
                    {
                        GetPropertySetsToBeExtractedFromCustomMetadataConfig();
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Info, LogName, "Error reading custom property from configuration file.", ex);
                    }
                }
            }
            return _isConnected;
        }
        /// <summary>
        /// Does not contact the server; it only reports the result of the last Connect call.
        /// </summary>
        public bool TestConnection(out string errorMessage)
        {
            errorMessage = string.Empty;
            if (_isConnected)
                return true;
            errorMessage = "Fail to connect the Server";
            return false;
        }

        /// <summary>
        /// Casts the item to Document, so any other Item type fails here. With ExportVersions on,
        /// the request asks for the specific version, for example "/rest/a/f.txt?version=3", so
        /// each exported version downloads its own content; otherwise the latest content at the
        /// rest path is fetched. A null content logs the REST error and returns false instead of
        /// writing a file.
        /// </summary>
        public bool DownloadItem(Folder parent, Item item, string destinationPath, string filename, out string errorMessage)
        {
            errorMessage = string.Empty;
            if (parent == null)
                throw new ArgumentNullException("parent");
            if (item == null)
                throw new ArgumentNullException("item");
            if (destinationPath == null)
                throw new ArgumentNullException("destinationPath");
            if (filename == null)
                throw new ArgumentNullException("filename");

            string errorMsg;
            byte[] content = HCPRestAPI.DownloadFile(_customOptions.ExportVersions ? ((Document)item).GetPropertyValue(HCPProperties.RestPath).ToString() + "?version=" + ((Document)item).GetPropertyValue(HCPProperties.Version) : ((Document)item).GetPropertyValue(HCPProperties.RestPath).ToString(), out errorMsg);
            if (content != null)
                return HCPUtils.SaveFile(content, item.Name, destinationPath, filename);
            else
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed downloading Item '{0}', Error message: '{1}'", item.Name, errorMsg);
                return false;
            }
        }

        /// <summary>
        /// Returns a cached user when the id is present; otherwise GetSecurityEntity builds a User
        /// from the id and caches it, so the fallback return null is reached only if that result is
        /// not a User.
        /// </summary>
        public SecurityEntity GetEntityDetails(string id)
        {
            User user;
            lock (_users)
            {
                if (_users.TryGetValue(id, out user))
                    return user;
            }

            user = GetSecurityEntity(id, true) as User;
            if (user != null)
                return user;
            return null;
        }

        /// <summary>
        /// Folder permissions are not read from the server; every folder gets an empty list.
        /// </summary>
        public AccessControlList GetFolderACL(Folder folder)
        {
            return new AccessControlList();
        }

        /// <summary>
        /// Returns an empty list when ACL export is off or the document's HasACL value is false;
        /// HasACL is set in CreateDocument, and the unboxing cast assumes it is a bool. Otherwise
        /// each ACL grant from the server becomes one entry whose role reflects the strongest
        /// permission listed.
        /// </summary>
        public AccessControlList GetItemACL(Item item)
        {
            if (!_customOptions.ExportACL)
                return new AccessControlList();

            Log.WriteLine(LogLevel.Trace, LogName, "GetItemACL(): Name: '{0}'", item.Name);
            AccessControlList acl = new AccessControlList();

            if ((bool)item.GetPropertyValue(HCPProperties.HasACL))
            {
                string errmsg;
                List<APIResponseDocGrantDetail> ACLs = HCPRestAPI.GetDocumentACL(item.Name, item.GetPropertyValue(HCPProperties.RestPath).ToString(), LogName, out errmsg);
                foreach (APIResponseDocGrantDetail aclEntry in ACLs)
                {
                    if (_psi.PausedSignaled)
                        WaitOne();

                    // Roles are tried from strongest to weakest: a grant listing "READ" and
                    // "WRITE" becomes WriteRole, because the comparison is on lower-cased names
                    // and delete is tested first. A grant with none of the three keeps NoneRole.
                    Role role = HCPRoles.NoneRole;
                    if (HasPermission(aclEntry.Permissions, "delete"))
                    {
                        role = HCPRoles.DeleteRole;
                    }
                    else if (HasPermission(aclEntry.Permissions, "write"))
                    {
                        role = HCPRoles.WriteRole;
                    }
                    else if (HasPermission(aclEntry.Permissions, "read"))
                    {
                        role = HCPRoles.ReadRole;
                    }
                    // The grantee is turned into a User by its name and added to the user cache,
                    // so later GetEntityDetails calls for that name are answered from the cache.
                    AccessControlEntry aceItem = new AccessControlEntry(role.Mask, GetSecurityEntity(aclEntry.Name, true));
                    acl.AddEntry(aceItem);
                }
            }
            return acl;
        }

        bool HasPermission(List<string> permissions, string permissionName)
        {
            foreach (var per in permissions)
            {
                // Only the stored permission is lower-cased, so permissionName must be passed in
                // lower case.
                if (per.ToLower() == permissionName)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Always builds a User whose constructor receives the id for all three arguments, whatever
        /// isUser says, and registers it in the cache before returning it.
        /// </summary>
        SecurityEntity GetSecurityEntity(string entityId, bool isUser)
        {
            SecurityEntity entity = new User(entityId, entityId, entityId);
            AddUser(entity as User);
            return entity;
        }
        /// <summary>
        /// Keyed by FullName; an existing key keeps the first user stored, so a repeated name adds
        /// nothing.
        /// </summary>
        void AddUser(User user)
        {
            lock (_users)
            {
                if (!_users.ContainsKey(user.FullName))
                    _users.Add(user.FullName, user);
            }
        }

        public Permission[] GetPermissions()
        {
            return HCPPermissions.Permissions;
        }

        public Role[] GetRoles()
        {
            return HCPRoles.AllRoles;
        }

        /// <summary>
        /// Always returns exactly one root: a namespace folder with rest path "/rest", named after
        /// the namespace URL or "HCP Root" when no name can be derived. A failure while adding its
        /// properties is logged, and the folder is still returned.
        /// </summary>
        public Folder[] GetRootFolders()
        {
            Log.WriteLine(LogLevel.Info, LogName, "Getting root folders.");
            string name = HCPUtils.GetRootFolderName(_customOptions.NamespaceUrl);
            if (string.IsNullOrEmpty(name))
                name = "HCP Root";
            List<Folder> rootFolders = new List<Folder>();
            string restpath = "/rest";
            Folder folder = new Folder(null,
                                       name,
                                       restpath,
                                       HCPPropertySets.NamespacePropertySet);

            try
            {
                folder.AddPropertyValue(HCPProperties.TitleProperty, name);
                folder.AddPropertyValue(HCPProperties.Type, "namespaceFolder");
                folder.AddPropertyValue(HCPProperties.RestPath, restpath);
                folder.AddPropertyValue(HCPProperties.URLPathOnHCP, _customOptions.NamespaceUrl);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, LogName, string.Format("Failed adding property to folder {0}.", name), ex);
            }

            rootFolders.Add(folder);
            return rootFolders.ToArray();
        }

        /// <summary>
        /// Folders that already hold child folders return them directly without a REST call.
        /// Otherwise each entry from the server becomes a child Folder; a failure on one entry is
        /// logged and reported and the loop moves to the next, while a failure of the listing
        /// itself returns whatever was collected so far.
        /// </summary>
        public Folder[] GetSubFolders(Folder parent)
        {
            Log.WriteLine(LogLevel.Info, LogName, "Extracting Subfolders.");
            if (parent.HasChildFolders)
            {
                return parent.ChildFolders.ToArray();
            }

            List<Folder> childfolders = new List<Folder>();
            try
            {
                string errmsg;
                List<APIResponseEntryDetail> folders = HCPRestAPI.GetSubFolders(parent.Name, parent.GetPropertyValue(HCPProperties.RestPath).ToString(), LogName, out errmsg);
                foreach (APIResponseEntryDetail fd in folders)
                {
                    try
                    {
                        if (_psi.PausedSignaled)
                            WaitOne();
                        // Builds the child's rest path from the parent's, for example "/rest" plus
                        // "docs" gives "/rest/docs"; dropping "/rest" then gives the namespace
                        // path "/docs", which is URL-encoded into the browser link and stored
                        // decoded as FolderPath.
                        string restpath = parent.GetPropertyValue(HCPProperties.RestPath).ToString() + "/" + fd.EntryUrl;
                        string folderpath = restpath.Replace("/rest", string.Empty);
                        string url = _customOptions.NamespaceUrl.TrimEnd('/') + "/browser/content_input.action?fileName=" + HttpUtility.UrlEncode(folderpath);
                        Folder childFolder = new Folder(parent,
                                                   fd.EntryName,
                                                   url,
                                                   HCPPropertySets.FolderPropertySet);
                        try
                        {
                            // Change time passes through SetItemPropertyValue so it is parsed and
                            // converted to UTC; the other properties are stored as the raw
                            // attribute strings.
                            SetItemPropertyValue(childFolder, HCPProperties.ChangeTimeProperty, fd.Attributes["changeTimeString"], false);
                            childFolder.AddPropertyValue(HCPProperties.Type, fd.Attributes["type"]);
                            childFolder.AddPropertyValue(HCPProperties.TitleProperty, fd.EntryName);
                            childFolder.AddPropertyValue(HCPProperties.RestPath, restpath);
                            childFolder.AddPropertyValue(HCPProperties.URLPathOnHCP, url);
                            childFolder.AddPropertyValue(HCPProperties.FolderPath, HttpUtility.UrlDecode(folderpath));
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(LogLevel.Warning, LogName, string.Format("Failed adding property to folder {0} of {1}.", fd.EntryName, parent.Name), ex);
                        }
                        childfolders.Add(childFolder);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Error, LogName, string.Format("Failed retrieving folder {0} of {1}.", fd.EntryName, parent.Name), ex);
                        _report.AddEntry(ExecutionReportEntryType.Error, string.Format("Failed retrieving folder {0} of {1}. See logs for details.", fd.EntryName, parent.Name));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, this, string.Format("Failed retrieving folders of {0}.", parent.Name), ex);
                _report.AddEntry(ExecutionReportEntryType.Error, string.Format("Failed retrieving folders of {0}.See logs for details.", parent.Name), ex);
            }
            return childfolders.ToArray();
        }

        /// <summary>
        /// Uses the same full listing as GetSubFolders.
        /// </summary>
        public Folder[] GetSubFoldersLite(Folder parent)
        {
            return GetSubFolders(parent);
        }

        /// <summary>
        /// Lists the folder's documents, checking for pause before each entry, then applies the
        /// filters when FilterVersions is on and filters are given. numberOfItems is not used. Any
        /// exception in the listing is logged and reported, and the items gathered up to that point
        /// still go through filtering.
        /// </summary>
        public Item[] GetFolderItems(Folder parent, PropertyValuePair[] filters, bool useORcondtion, int numberOfItems)
        {
            Log.WriteLine(LogLevel.Info, LogName, "Extracting items of folder {0} ", parent.Name);
            List<Item> items = new List<Item>();
            try
            {
                string errmsg;
                List<APIResponseEntryDetail> documents = HCPRestAPI.GetFolderDocuments(parent.Name, parent.GetPropertyValue(HCPProperties.RestPath).ToString(), LogName, out errmsg);

                foreach (APIResponseEntryDetail docentry in documents)
                {
                    if (_psi.PausedSignaled)
                        WaitOne();

                    // CheckServerVersion is false only once Request has found versioning disabled;
                    // this branch then keeps ExportVersions off for every later entry and folder.
                    if (HCPRestAPI.CheckServerVersion == false)
                    {
                        Log.WriteLine(LogLevel.Info, LogName, "Versioning is disabled on this namespace so export version option is set to false.");
                        _customOptions.ExportVersions = false;
                    }
                    // While versions are requested, each entry is checked against the server; the
                    // first reply saying versioning is disabled turns ExportVersions off in the
                    // shared options, so that entry and every later one, in this and other
                    // folders, is exported as a single version.
                    if (_customOptions.ExportVersions && HCPRestAPI.CheckServerVersion == true)
                    {
                        string restpath = parent.GetPropertyValue(HCPProperties.RestPath).ToString() + "/" + docentry.EntryUrl;
                        HCPRestAPI.CheckNameSpaceVersioning(docentry.EntryUrl, restpath, out errmsg);
                        if (errmsg == "Versioning is disabled on this namespace")
                        {
                            Log.WriteLine(LogLevel.Info, LogName, errmsg);
                            _customOptions.ExportVersions = false;
                        }
                    }
                    // With versions, one Document is created per stored version; without, the
                    // current object becomes one Document with version "1".
                    if (_customOptions.ExportVersions)
                    {
                        List<Item> docVersions = GetDocumentVersions(parent, docentry.EntryUrl, filters, useORcondtion);
                        if (docVersions.Count > 0)
                            items.AddRange(docVersions);
                    }
                    else
                    {
                        Document item = CreateDocument(parent, docentry, "1");
                        if (item != null)
                            items.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, this, string.Format("Failed retrieving folder items of {0}.", parent.Name), ex);
                _report.AddEntry(ExecutionReportEntryType.Error, string.Format("Failed retrieving folder items of {0}. See logs for details.", parent.Name), ex);
            }
            if (_customOptions.FilterVersions && filters != null && filters.Length > 0)
            {
                List<Item> filteredItems = new List<Item>();
                foreach (Item item in items)
                {
                    if (_psi.PausedSignaled)
                        WaitOne();

                    if (FilterHelpers.FilterItem(item, useORcondtion, filters, this))
                        filteredItems.Add(item);
                    else
                    {
                        Log.WriteLine(LogLevel.Info, this, "Ignoring item '{0}' : '{0}' failed to pass the provided filter conditions.", item.Name);
                    }
                }
                return filteredItems.ToArray();
            }
            return items.ToArray();
        }

        /// <summary>
        /// Builds one Document from a listing entry: the rest path comes from the entry's URL part,
        /// the displayed URL from its name. Custom metadata is fetched only when the entry reports
        /// it, and it decides the property set. A failure while adding properties is logged as a
        /// warning and the partly filled document is still returned; a failure before the document
        /// exists is reported and gives null, which callers skip.
        /// </summary>
        Document CreateDocument(Folder parent, APIResponseEntryDetail docEntry, string version)
        {
            try
            {
                string rest = parent.GetPropertyValue(HCPProperties.RestPath).ToString() + "/" + docEntry.EntryUrl;
                string url = _customOptions.NamespaceUrl.TrimEnd('/') + parent.GetPropertyValue(HCPProperties.RestPath).ToString() + "/" + docEntry.EntryName;
                bool hascustommeta = Convert.ToBoolean(docEntry.Attributes["customMetadata"]);
                string custommetaAnotations = docEntry.Attributes["customMetadataAnnotations"];
                XmlDocument custommeta = null;
                string docname = docEntry.EntryName;

                if (hascustommeta)
                    custommeta = GetCustomMetaData(docname, custommetaAnotations, rest);

                PropertySet prtySet = GetPropertySet(custommeta);

                Document hcpdoc = new Document(parent, docname, url, prtySet, "", version, null, false, false, DocumentType.MainDocument);
                try
                {
                    // FolderPath is copied from the parent, so a document's value is whatever
                    // GetSubFolders stored for its folder.
                    hcpdoc.AddPropertyValue(HCPProperties.FolderPath, hcpdoc.Parent.GetPropertyValue(HCPProperties.FolderPath));
                    hcpdoc.AddPropertyValue(HCPProperties.URLPathOnHCP, url);
                    hcpdoc.AddPropertyValue(HCPProperties.RestPath, rest);
                    hcpdoc.AddPropertyValue(HCPProperties.TitleProperty, docname);
                    SetItemPropertyValue(hcpdoc, HCPProperties.Ingested, docEntry.Attributes["ingestTimeString"], false);
                    SetItemPropertyValue(hcpdoc, HCPProperties.ChangeTimeProperty, docEntry.Attributes["changeTimeString"], false);
                    SetItemPropertyValue(hcpdoc, HCPProperties.ModifiedProperty, docEntry.Attributes["changeTimeString"], false);
                    hcpdoc.AddPropertyValue(HCPProperties.OwnerProperty, docEntry.Attributes["owner"]);
                    hcpdoc.AddPropertyValue(HCPProperties.Retention, docEntry.Attributes["retentionString"]);
                    hcpdoc.AddPropertyValue(HCPProperties.RetentionClass, docEntry.Attributes["retentionClass"]);
                    hcpdoc.AddPropertyValue(HCPProperties.FileSizeProperty, docEntry.Attributes["size"]);
                    hcpdoc.AddPropertyValue(HCPProperties.Hash, docEntry.Attributes["hash"]);
                    hcpdoc.AddPropertyValue(HCPProperties.Domain, docEntry.Attributes["domain"]);
                    hcpdoc.AddPropertyValue(HCPProperties.Dpl, docEntry.Attributes["dpl"]);
                    hcpdoc.AddPropertyValue(HCPProperties.Version, docEntry.Attributes["version"]);
                    hcpdoc.AddPropertyValue(HCPProperties.Replicated, docEntry.Attributes["replicated"]);
                    hcpdoc.AddPropertyValue(HCPProperties.Name, docEntry.Attributes["utf8Name"]);
                    hcpdoc.AddPropertyValue(HCPProperties.Type, docEntry.Attributes["type"]);
                    hcpdoc.AddPropertyValue(HCPProperties.HashScheme, docEntry.Attributes["hashScheme"]);
                    hcpdoc.AddPropertyValue(HCPProperties.Hold, docEntry.Attributes["hold"]);
                    hcpdoc.AddPropertyValue(HCPProperties.Shred, docEntry.Attributes["shred"]);
                    hcpdoc.AddPropertyValue(HCPProperties.Index, docEntry.Attributes["index"]);
                    hcpdoc.AddPropertyValue(HCPProperties.State, docEntry.Attributes["state"]);
                    hcpdoc.AddPropertyValue(HCPProperties.CustomMetadataAnotations, custommetaAnotations);
                    hcpdoc.AddPropertyValue(HCPProperties.HasCustomMetadata, hascustommeta);
                    if (_customOptions.ExportCustomMetadata && custommeta != null)
                    {
                        // The raw XML is stored wrapped in a CDATA section, and the configured
                        // XPath properties are then extracted into the document's own fields.
                        hcpdoc.AddPropertyValue(HCPProperties.CustomMetadata, "<![CDATA[" + custommeta.OuterXml + "]]>");
                        AddCustomMetaDataPropertyValue(hcpdoc, custommeta);
                    }
                    bool hasaclgrant = false;
                    // A missing or unparsable hasAcl value leaves hasaclgrant false, which makes
                    // GetItemACL skip the server call for this document.
                    bool.TryParse(docEntry.Attributes["hasAcl"], out hasaclgrant);
                    hcpdoc.AddPropertyValue(HCPProperties.HasACL, hasaclgrant);
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogLevel.Warning, this, "Failed creating/adding property of document item '{0}' for version '{1}' of '{2}'", docEntry.EntryName, version, parent.Name, ex);
                }
               return hcpdoc;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, this, "Failed creating document item '{0}' for version '{1}' of '{2}'", docEntry.EntryName, version, parent.Name, ex);
                _report.AddEntry(ExecutionReportEntryType.Error, "Failed creating document item '{0}' for version '{1}' of '{2}'. See logs for details.", docEntry.EntryName, version, parent.Name);
            }
            return null;
        }

        /// <summary>
        /// Asks the server for every version of one document and numbers them by position in the
        /// reply: the first entry gets "1", the second "2", and so on. Entries that CreateDocument
        /// cannot build are left out, so numbers can skip.
        /// </summary>
        private List<Item> GetDocumentVersions(Folder parent, string itemName, PropertyValuePair[] filters, bool useORcondtion)
        {
            try
            {
                Log.WriteLine(LogLevel.Trace, LogName, "Getting versions of Document '{0}'", itemName);
                List<Item> items = new List<Item>();
                string errmsg;
                string restpath = parent.GetPropertyValue(HCPProperties.RestPath).ToString() + "/" + itemName;
                List<APIResponseEntryDetail> documents = HCPRestAPI.GetDocumentVersions(itemName, restpath, LogName, out errmsg);
                for (int i = 0; i < documents.Count; i++)
                {
                    if (_psi.PausedSignaled)
                        WaitOne();
                    Document item = CreateDocument(parent, documents[i], (i + 1).ToString());
                    if (item != null)
                        items.Add(item);
                }
                return items;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the built-in sets plus any custom sets loaded at Connect; before Connect, or
        /// with custom metadata export off, only the built-in ones are returned.
        /// </summary>
        public PropertySet[] GetPropertiesSets()
        {
            List<PropertySet> allpropsets = new List<PropertySet>(HCPPropertySets.AllPropertySets);

            allpropsets.AddRange(_customPropertySetsForDocuments.Values);

            return allpropsets.ToArray();
        }

        /// <summary>
        /// Empty or null values add nothing. Dates go through TimeZoneConverter to UTC, and
        /// "nulldate" or an unparsable date adds nothing, the latter with a log line. Bool
        /// properties accept "t" and "f" in any case; any other text, such as "true", is stored as
        /// the original string. Every shown caller passes false for useDateTimeFormat, so
        /// DateTimeFormats is not used on those paths.
        /// </summary>
        void SetItemPropertyValue(Item item, Property property, string value, bool useDateTimeFormat, bool trimNewLineCharacters = false)
        {
            try
            {

                if (string.IsNullOrEmpty(value))
                    return;
                if (property.PropertyType == PropertyType.DateTime)
                {
                    if (value == "nulldate")
                        return;
                    DateTime date;
                    bool succeeded = false;
                    if (useDateTimeFormat)
                        succeeded = DateTime.TryParseExact(value, DateTimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
                    else
                        succeeded = DateTime.TryParse(value, out date);

                    if (succeeded == true)
                        item.AddPropertyValue(property, TimeZoneConverter.ConvertToUtc(date));
                    else
                        Log.WriteLine(LogLevel.Info, this, "Failed parsing datetime property '{0}' value '{1}' of document '{2}' of '{3}'", property.Title, value, item.Name, item.Parent.Name);
                }
                else if (property.PropertyType == PropertyType.Bool)
                {
                    if (value.ToLower() == "f")
                    {
                        item.AddPropertyValue(property, false);
                    }
                    else if (value.ToLower() == "t")
                    {
                        item.AddPropertyValue(property, true);
                    }
                    else
                    {
                        item.AddPropertyValue(property, value);
                    }
                }
                else
                {
                    // Trimming removes the characters of Environment.NewLine from both ends only,
                    // so "abc\r\n" becomes "abc" while inner line breaks stay.
                    item.AddPropertyValue(property, trimNewLineCharacters ? value.Trim(Environment.NewLine.ToCharArray()) : value);
                }
            }
            catch (Exception)
            {
                Log.WriteLine(LogLevel.Info, this, "Failed to set property value '{0}' of document '{1}' of '{2}'", value, item.Name, item.Parent.Name);
            }
        }



        /// <summary>
        /// Only the first annotation of the semicolon-separated list is read: "default;other"
        /// fetches "default". Entity references are not resolved because XmlResolver is null. Any
        /// download or parse error is logged and yields null, which leaves the document on the
        /// default property set.
        /// </summary>
        XmlDocument GetCustomMetaData(string docName, string customMetadataAnotations, string restPath)
        {
            try
            {
                string errmsg;
                string metadata = HCPRestAPI.GetDocumentCustomMetadata(restPath, customMetadataAnotations.Split(";".ToCharArray())[0], out errmsg);
                if (metadata != null)
                {
                    XmlDocument custommeta = new XmlDocument();
                    custommeta.XmlResolver = null;
                    custommeta.LoadXml(metadata);
                    return custommeta;
                }
                return null;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Info, LogName, "Failed getting Custom metadata of item '{0}', Error message: '{1}'", docName, ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// A document stays on the default set when it has no custom metadata or no custom sets
        /// were loaded. Otherwise each custom set is recognised only by its first configured
        /// property: the first pair, in enumeration order, whose XPath expression selects a node in
        /// the metadata decides the set.
        /// </summary>
        PropertySet GetPropertySet(XmlDocument customMetadata)
        {
            if (customMetadata == null)
                return HCPPropertySets.DocumentPropertySet;

            if (_customPropertySetsForDocuments.Count == 0)
                return HCPPropertySets.DocumentPropertySet;

            foreach (var pair in _propertySetToProperties)
            {
                if (_psi.PausedSignaled)
                    WaitOne();
                PropertyToBeExtractedFromCustomMetadata property = pair.Value.FirstOrDefault();
                if (customMetadata.SelectSingleNode(property.Expression) != null)
                    return pair.Key;
            }
            return HCPPropertySets.DocumentPropertySet;
        }

        /// <summary>
        /// Fills the document's custom fields only when its property set is one of the custom sets.
        /// The XML is saved to a stream and reloaded as an XPathDocument for evaluation; the stream
        /// position is reset to 0 because Save leaves it at the end.
        /// </summary>
        void AddCustomMetaDataPropertyValue(Document ecmDoc, XmlDocument customMetadata)
        {
            try
            {

                //Add CustomMetaData property values for AllCustom properties of same Ecmdoc.;
                if (_propertySetToProperties.ContainsKey(ecmDoc.PropertySet))
                {
                    List<PropertyToBeExtractedFromCustomMetadata> properties = _propertySetToProperties[ecmDoc.PropertySet];

                    if (properties != null)
                    {
                        MemoryStream stream = new MemoryStream();
                        customMetadata.Save(stream);
                        stream.Position = 0;
                        XPathDocument xpathDoc = new XPathDocument(stream);
                        XPathNavigator nav = xpathDoc.CreateNavigator();

                        foreach (var property in properties)
                        {
                            try
                            {
                                if (_psi.PausedSignaled)
                                    WaitOne();
                                // Wrapping the expression in string() makes Evaluate return text
                                // instead of a node set; for "/meta/author" it yields the text of
                                // the first matching node, or an empty string when none match,
                                // which is then skipped.
                                XPathExpression xPathExpression = XPathExpression.Compile(string.Format("string({0})", property.Expression));
                                string val = nav.Evaluate(xPathExpression).ToString();
                                if (!string.IsNullOrEmpty(val))
                                {
                                    // Properties were created with their name as id, so looking up
                                    // the set by property.Name finds the matching Property;
                                    // newline characters are trimmed from the extracted text. A
                                    // failure on one property is logged and the rest are still
                                    // processed.
                                    SetItemPropertyValue(ecmDoc, ecmDoc.PropertySet.GetPropertyById(property.Name), val, false, true);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLine(LogLevel.Info, LogName, "Failed adding Custom metadata of item '{0}' with metadata '{1}', Error message: '{2}'", ecmDoc.Name, property.Name, ex.Message, ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Info, LogName, "Failed adding Custom metadata of item '{0}' and metadata '{1}'", ecmDoc.Name, customMetadata.OuterXml, ex);
            }
        }

        public EcmView[] GetViews()
        {
            return null;
        }

        /// <summary>
        /// Offers five built-in fields for filtering, plus any fields declared in the
        /// "customFilterPropertySection" config section; a missing section adds nothing, and a
        /// failure while reading it is logged and the fields collected so far are returned.
        /// </summary>
        public PropertySet GetFilterFields()
        {
            PropertySet filter = new PropertySet("filter", "Filter", false);
            filter.AddProperty(HCPProperties.Name);
            filter.AddProperty(HCPProperties.Ingested);
            filter.AddProperty(HCPProperties.OwnerProperty);
            filter.AddProperty(HCPProperties.Hold);
            filter.AddProperty(HCPProperties.State);

            try
            {
                var settings = ConfigurationManager.GetSection("customFilterPropertySection") as CustomFilterSection;
                if (settings != null)
                {
                    foreach (FilterPropertyElement element in settings.FilterProperties)
                    {
                        if (_psi.PausedSignaled)
                            WaitOne();
                        Property filterProperty = CreateCustomFilterProperty(element);
                        if (filterProperty != null)
                            filter.AddProperty(filterProperty);
                    }
                }

            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Info, LogName, "Failed to load the custom filter in Exporter.", ex);
            }
            return filter;
        }

        public string GetFilterXmlForItem(Item item)
        {
            return string.Empty;
        }

        /// <summary>
        /// The Type text must name a PropertyType member exactly, since Enum.Parse is
        /// case-sensitive here. Choices, when present, become the property's allowed values. Any
        /// failure is logged and yields null, which GetFilterFields skips.
        /// </summary>
        Property CreateCustomFilterProperty(FilterPropertyElement element)
        {
            try
            {
                PropertyType type = (PropertyType)Enum.Parse(typeof(PropertyType), element.Type);
                if (element.Choices.Count > 0)
                {
                    List<object> choicesValues = new List<object>();
                    foreach (ChoiceElement choice in element.Choices)
                    {
                        choicesValues.Add(choice.choice);
                    }
                    return new Property(element.Id, element.Name, type, choicesValues.ToArray());
                }
                return new Property(element.Id, element.Name, type);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Info, LogName, "Failed to create Custom Property {0} for the filter.", element.Name, ex);
            }
            return null;
        }
        /// <summary>
        /// Finds the IANA zone paired with the Windows zone id in the options and makes it the
        /// converter's zone, stopping at the first match. With no match, the converter keeps
        /// whatever zone it already had.
        /// </summary>
        void SetTimeZoneConverterZoneName()
        {
            foreach (var zone in TimeZoneConverter.ZoneStandardMaps)
            {
                if (_psi.PausedSignaled)
                    WaitOne();
                if (zone.WindowsTimeZone == _customOptions.TimeZoneInfoId)
                {
                    TimeZoneConverter.SelectedStandardTimeZone = zone.IANATimeZone;
                    return;
                }
            }
        }
        /// <summary>
        /// The analyzer helpers fill the lists with size strings, one per object found, which are
        /// parsed as long and summed into the report. The current-version walk adds to the size and
        /// count without versions, and the all-versions walk to the versioned ones. Only the branch
        /// for a folder without loaded child folders adds to FolderCount. Any entry that is not a
        /// valid number makes long.Parse throw.
        /// </summary>
        public void GetFoldersize(Folder folder, Talnelio.Common.EcmExporter.AnalysisReport analysisReport)
        {

            List<string> uniqueFoldersForCurrentVersion = new List<string>();

            List<string> uniqueItemsForCurrentversion = new List<string>();

            List<string> uniqueItemsForAllversions = new List<string>();
            if (folder.HasChildFolders)
            {
                HCPAnalyzer.RecursiveObjectAndSubFolderOfFoldersUsingRestApiForCurrentVersion(folder.Name, folder.GetPropertyValue(HCPProperties.RestPath).ToString(), uniqueFoldersForCurrentVersion, uniqueItemsForCurrentversion, folder.HasChildFolders);

                foreach (var item in uniqueItemsForCurrentversion)
                {
                    if (_psi.PausedSignaled)
                        WaitOne();

                    analysisReport.SizeWithOutVersion += long.Parse(item);
                }
                analysisReport.ItemCountWithoutVersion += uniqueItemsForCurrentversion.Count();

                HCPAnalyzer.RecursiveAllVersionsObjectsOfFoldersUsingRestApiForAllVersions(folder.Name, folder.GetPropertyValue(HCPProperties.RestPath).ToString(), uniqueItemsForAllversions, folder.HasChildFolders);
                analysisReport.ItemCountWithVersion += uniqueItemsForAllversions.Count;
                foreach (var item in uniqueItemsForAllversions)
                {
                    analysisReport.SizeWithVersion += long.Parse(item);
                }
            }

            //singleFolder
            else
            {
                HCPAnalyzer.RecursiveObjectAndSubFolderOfFoldersUsingRestApiForCurrentVersion(folder.Name, folder.GetPropertyValue(HCPProperties.RestPath).ToString(), uniqueFoldersForCurrentVersion, uniqueItemsForCurrentversion, false);
                {
                    analysisReport.FolderCount += uniqueFoldersForCurrentVersion.Count;

                    foreach (var item in uniqueItemsForCurrentversion)
                    {
                        if (_psi.PausedSignaled)
                            WaitOne();
                        analysisReport.SizeWithOutVersion += long.Parse(item);
                    }
                    analysisReport.ItemCountWithoutVersion += uniqueItemsForCurrentversion.Count();

                    HCPAnalyzer.RecursiveAllVersionsObjectsOfFoldersUsingRestApiForAllVersions(folder.Name, folder.GetPropertyValue(HCPProperties.RestPath).ToString(), uniqueItemsForAllversions, false);
                    analysisReport.ItemCountWithVersion += uniqueItemsForAllversions.Count;
                    foreach (var item in uniqueItemsForAllversions)
                    {
                        if (_psi.PausedSignaled)
                            WaitOne();
                        analysisReport.SizeWithVersion += long.Parse(item);
                    }
                }
            }
        }
        /// <summary>
        /// Turns each filter into a clause of one query string: negative conditions
        /// (DoesNotContain, NotEqual) get " -" and the others " +". For example, an Ingested filter
        /// yields " +ingestTimeString" followed by the analyzer's value text. Ingested and Name map
        /// to the server's field names, Owner and Hold use the property id, and any other non-State
        /// property becomes a custom-metadata clause.
        /// </summary>
        public void GetAnalysisReportWithFilter(Folder folder, Talnelio.Common.EcmExporter.AnalysisReport analysisReport, PropertyValuePair[] filters, bool userOrCondition)
        {
            string basicQuery = string.Empty;
            foreach (PropertyValuePair pair in filters)
            {
                if (_psi.PausedSignaled)
                    WaitOne();
                FilterValue filtervalue = (FilterValue)pair.Value;
                Array processValues = (Array)filtervalue.ProcessesValues;
                ConditionOperator conditionOperator = filtervalue.Condition;
                string queryOperator;
                if (conditionOperator == ConditionOperator.DoesNotContain || conditionOperator == ConditionOperator.NotEqual)
                    queryOperator = " -";
                else
                    queryOperator = " +";

                if (pair.Property.Id == HCPProperties.Ingested.Id)
                    basicQuery += queryOperator + "ingestTimeString" + HCPAnalyzer.CreateBasicPropertiesQuery(pair.Property.PropertyType, processValues, conditionOperator);
                else if (pair.Property.Id == HCPProperties.Name.Id)
                    basicQuery += queryOperator + "utf8Name" + HCPAnalyzer.CreateBasicPropertiesQuery(pair.Property.PropertyType, processValues, conditionOperator);
                else if (pair.Property.Id == HCPProperties.OwnerProperty.Id || pair.Property.Id == HCPProperties.Hold.Id)
                    basicQuery += queryOperator + pair.Property.Id + HCPAnalyzer.CreateBasicPropertiesQuery(pair.Property.PropertyType, processValues, conditionOperator);
                else if (pair.Property.Id == HCPProperties.State.Id)
                {
                    // A State filter is not sent to the server: unless its first value is
                    // "created", ignoring case, the method returns at once and adds nothing to the
                    // report.
                    if (!string.Equals((string)processValues.GetValue(0), "created", StringComparison.OrdinalIgnoreCase))
                        return;
                }
                else
                    basicQuery += HCPAnalyzer.CreateCustomMetaDataQuery(processValues, conditionOperator, queryOperator, pair.Property.Id);
            }

            JsonArray jArray;
            JsonArray result = new JsonArray();
            long queryToken = 0;
            string processQuery = string.Empty;
            long size = 0;
            long itemCount = 0;
            long count = 0;
            string requestUrl;

            // Ensures exactly one slash before "query", so a namespace URL written with or without
            // a trailing slash gives the same request URL.
            if (!_customOptions.NamespaceUrl.EndsWith("/"))
                requestUrl = _customOptions.NamespaceUrl + "/query?prettyprint";
            else
                requestUrl = _customOptions.NamespaceUrl + "query?prettyprint";

            // Pages through the results: after each non-empty page the token becomes the last
            // entry's updateTime plus one, so the next page starts after it, and paging continues
            // while the server's status is "INCOMPLETE".
            do
            {
                if (_psi.PausedSignaled)
                    WaitOne();
                IRestResponse response = HCPRestAPI.GetMetaDataRequest(requestUrl, folder, basicQuery, queryToken.ToString());
                // An empty response body or an empty page ends the paging, as the same token would
                // only bring the same answer again.
                processQuery = string.Empty;
                if (response.Content != "")
                {
                    JsonObject queryobject = SimpleJson.DeserializeObject<JsonObject>(response.Content)["queryResult"] as JsonObject;
                    jArray = queryobject["resultSet"] as JsonArray;
                    processQuery = ((JsonObject)queryobject["status"])["code"].ToString();

                    if (jArray.Count > 0)
                    {
                        result.AddRange(jArray);
                        queryToken = long.Parse(((JsonObject)jArray[jArray.Count - 1])["updateTime"].ToString());
                        queryToken++;
                    }
                    else
                        processQuery = string.Empty;

                }
            }
            while (processQuery == "INCOMPLETE");
            // Entries whose operation is DELETED or NOT_FOUND are left out; each other entry
            // counts once and adds its size.
            foreach (JsonObject documentObject in result.Cast<JsonObject>().Where(documentObject => documentObject["operation"].ToString() != "DELETED" && documentObject["operation"].ToString() != "NOT_FOUND"))
            {
                if (_psi.PausedSignaled)
                    WaitOne();
                count++;
                size += long.Parse(documentObject["size"].ToString());
            }
            // FolderCount is overwritten with 0 rather than increased, while sizes and counts are
            // added to what the report already holds.
            analysisReport.FolderCount = 0;
            analysisReport.SizeWithVersion += size;
            analysisReport.ItemCountWithVersion += count;
            analysisReport.ItemCountWithoutVersion += itemCount;
        }

        /// <summary>
        /// Rebuilds both custom-set dictionaries from the embedded CustomMetadataConfig.xml: each
        /// PropertySet element becomes a set holding all default document properties plus its
        /// configured ones, each of which also records its XPath expression. The dictionaries are
        /// replaced first, so a failed read leaves them empty or partly filled, never mixed with an
        /// earlier load. An error inside the loop stops reading but keeps the sets already built.
        /// </summary>
        void GetPropertySetsToBeExtractedFromCustomMetadataConfig()
        {
            try
            {
                Log.WriteLine(LogLevel.Info, LogName, "Reading CustomMetadataConfig for creating propertysets");
                _customPropertySetsForDocuments = new Dictionary<string, PropertySet>();
                _propertySetToProperties = new Dictionary<PropertySet, List<PropertyToBeExtractedFromCustomMetadata>>();
                XmlDocument doc = new XmlDocument();


                using (var stream = EmbeddedResourcesManager.GetStream(typeof(HCPExporter), "CustomMetadataConfig.xml"))
                {
                    doc.Load(stream);
                    XmlNodeList propertySets = doc.SelectNodes("PropertySets/PropertySet");
                    if (propertySets != null)
                    {
                        try
                        {
                            foreach (XmlNode propertySetNode in propertySets)
                            {
                                if (_psi.PausedSignaled)
                                    WaitOne();
                                string propertySetName = propertySetNode.Attributes["name"]?.Value;
                                PropertySet propertySet = new PropertySet(propertySetName, $"Properties of {propertySetName}", false);
                                propertySet.AddProperties(HCPPropertySets.DocumentPropertySet.Properties);
                                // A later set with the same name replaces the earlier one in this
                                // name-keyed dictionary.
                                _customPropertySetsForDocuments[propertySetName] = propertySet;

                                List<PropertyToBeExtractedFromCustomMetadata> properties = new List<PropertyToBeExtractedFromCustomMetadata>();
                                _propertySetToProperties[propertySet] = properties;

                                foreach (XmlNode node in propertySetNode.SelectNodes("Property"))
                                {
                                    if (_psi.PausedSignaled)
                                        WaitOne();
                                    string propertyName = node.SelectSingleNode("name")?.InnerText;
                                    string expression = node.SelectSingleNode("expression")?.InnerText;
                                    string _type = node.SelectSingleNode("type")?.InnerText;
                                    PropertyType type = PropertyType.Unknown;
                                    // The property type comes from the "type" text via
                                    // Enum.TryParse, and its result is used whether or not the
                                    // parse succeeds.
                                    Enum.TryParse(_type, out type);
                                    Property property = new Property(propertyName, propertyName, type);
                                    propertySet.AddProperty(property);
                                    PropertyToBeExtractedFromCustomMetadata customProperty = new PropertyToBeExtractedFromCustomMetadata()
                                    {
                                        Name = propertyName,
                                        Expression = expression,
                                        Type = type,
                                    };
                                    properties.Add(customProperty);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(LogLevel.Info, LogName, "Failed to read propertyset", ex);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Info, LogName, "Failed to read CustommetadataConfig", ex);
            }

        }
        /// <summary>
        /// Ignores the folders passed in and always marks the analyzer as shown.
        /// </summary>
        public void IsAnalyzableFolder(Folder[] folder)
        {
            _analyzerShowHideStatus = true;
        }

        /// <summary>
        /// Signals the shared indicator under its lock, so loops here block at their next check,
        /// and then pauses the tasks managed by the base class.
        /// </summary>
        public new void Pause()
        {
            lock (_psi)
            {
                _psi.SignalPause();
            }
            base.PauseAll();
        }
        /// <summary>
        /// Clears the pause signal under the same lock, then resumes the base class's tasks so
        /// waiting loops continue.
        /// </summary>
        public new void Resume()
        {
            lock (_psi)
            {
                _psi.SignalResume();
            }
            base.ResumeAll();
        }
        public new void PauseAndResumeDelegate()
        {
            pauseAndResumeEvent?.Invoke();
        }
        /// <summary>
        /// Passes the reset event to the base class, which the pause and resume handling in the
        /// base class relies on.
        /// </summary>
        void IEcmXmlStoreExporter.SetMRE(System.Threading.ManualResetEvent mre)
        {
            base.SetMRE(mre);
        }
        #endregion



        #endregion
    }
}
