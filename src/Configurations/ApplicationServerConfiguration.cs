/*
 * Maps the applicationServer section of the application configuration file onto typed properties,
 * exposed through one lazily loaded static instance. Most properties read straight through the
 * section's indexer on every access. The server token, user limit, root path and root URL are
 * cached in private fields that their setters clear, and the PC info flag is cached once. Root
 * path and URL values are normalized to end in a backslash or slash, and the derived folder and
 * URL properties rely on that when they append sub-folder names. Two nested collections, culture
 * mappings and starting services, are read from child elements keyed by culture name and service
 * name.
 */
using System;
using System.Configuration;
using System.IO;

namespace GALBERIX.Monitoring.Utility.Configurations
{
    /// <summary>
    /// Configuration instance
    /// </summary>
    public partial class ApplicationServerConfiguration : ConfigurationSection
    {
        /// <summary>
        /// Caches for the four string settings below; a null or empty field means the getter must
        /// read the section again.
        /// </summary>
        private string m_RootPath;
        private string m_RootUrl;
        private string m_MaxConcurrentUsers;
        private string m_ServerAuthToken;

        //Server ID
        public int ApplicationServerId { get; set; }

        /// <summary>
        /// Holds the loaded section once GetSection has returned a non-null result.
        /// </summary>
        private static ApplicationServerConfiguration m_Instance = null;

        /// <summary>
        /// Not public, so code outside this assembly reaches the section through Instance rather
        /// than constructing it.
        /// </summary>
        internal ApplicationServerConfiguration()
        {
        }

        public static ApplicationServerConfiguration Instance
        {
            get
            {
                // The lookup repeats on each access until it succeeds: if the applicationServer
                // section is absent or is not of this type, the as cast yields null, nothing is
                // cached and null goes back to the caller.
                if (m_Instance == null)
                {
                    m_Instance = ConfigurationManager.GetSection("applicationServer") as ApplicationServerConfiguration;

                }
                return m_Instance;
            }
        }

        [ConfigurationProperty("serverAuthToken")]
        public string ServerAuthToken
        {
            get
            {
                // The cache check uses IsNullOrEmpty, so a setting that is missing or empty in the
                // file is read from the section again on every access instead of being remembered.
                if (string.IsNullOrEmpty(m_ServerAuthToken))
                {
                    m_ServerAuthToken = (string)this["serverAuthToken"];
                }
                return m_ServerAuthToken;
            }
            // Writing the section value and then clearing the cache makes the next get read the
            // new value back rather than return the old cached one.
            set { this["serverAuthToken"] = value; m_ServerAuthToken = null; }
        }

        [ConfigurationProperty("maxConcurrentUsers")]
        public string MaxConcurrentUsers
        {
            get
            {
                // Same read-once pattern as ServerAuthToken; the value stays a string, so any
                // numeric parsing is left to the caller.
                if (string.IsNullOrEmpty(m_MaxConcurrentUsers))
                {
                    m_MaxConcurrentUsers = (string)this["maxConcurrentUsers"];
                }
                return m_MaxConcurrentUsers;
            }
            set { this["maxConcurrentUsers"] = value; m_MaxConcurrentUsers = null; }
        }
        [ConfigurationProperty("rootPath")]
        public string RootPath
        {
            get
            {
                // Normalized through CheckPath before caching, so the cached value is never empty
                // and the section is read only once until the setter clears it; an absent rootPath
                // becomes the application base directory plus a backslash.
                if (string.IsNullOrEmpty(m_RootPath))
                {
                    m_RootPath = CheckPath((string)this["rootPath"]);
                }
                return m_RootPath;
            }
            // The stored value is already normalized, and the getter normalizes again on reload;
            // CheckPath leaves a path that already ends in a backslash unchanged, so the second
            // pass adds nothing.
            set { this["rootPath"] = CheckPath(value); m_RootPath = null; }
        }

        [ConfigurationProperty("rootUrl")]
        public string RootUrl
        {
            get
            {
                // Unlike RootPath there is no fallback for a missing value; an empty string passes
                // through CheckUrl unchanged, so an empty rootUrl stays uncached and is read on
                // every access.
                if (string.IsNullOrEmpty(m_RootUrl))
                {
                    m_RootUrl = CheckUrl((string)this["rootUrl"]);
                }
                return m_RootUrl;
            }
            set { this["rootUrl"] = CheckUrl(value); m_RootUrl = null; }
        }

        /// <summary>
        /// Unlike the cached properties above, this and the plain properties that follow read the
        /// section indexer on every call, so a set is seen at once.
        /// </summary>
        [ConfigurationProperty("mapVersion")]
        public string MapVersion
        {
            get { return (string)this["mapVersion"]; }
            set { this["mapVersion"] = value; }
        }

        [ConfigurationProperty("soapTimeFormatter")]
        public string SoapTimeFormatter
        {
            get { return (string)this["soapTimeFormatter"]; }
            set { this["soapTimeFormatter"] = value; }
        }
        [ConfigurationProperty("activeEventHandleThread")]
        public int ActiveEventHandleThread
        {
            get { return (int)this["activeEventHandleThread"]; }
            set { this["activeEventHandleThread"] = value; }
        }

        [ConfigurationProperty("handshakeProtocolType")]
        public int HandshakeProtocolType
        {
            get { return (int)this["handshakeProtocolType"]; }
            set { this["handshakeProtocolType"] = value; }
        }

        [ConfigurationProperty("handshakeProtocolName")]
        public string HandshakeProtocolName
        {
            get { return (string)this["handshakeProtocolName"]; }
            set { this["handshakeProtocolName"] = value; }
        }

        [ConfigurationProperty("startMode")]
        public int StartMode
        {
            get { return (int)this["startMode"]; }
            set { this["startMode"] = value; }
        }

        [ConfigurationProperty("remoteServerFaultCount")]
        public int RemoteServerFaultCount
        {
            get { return (int)this["remoteServerFaultCount"]; }
            set { this["remoteServerFaultCount"] = value; }
        }
        [ConfigurationProperty("specialVersion")]
        public int SpecialVersion
        {
            get { return (int)this["specialVersion"]; }
            set { this["specialVersion"] = value; }
        }

        /// <summary>
        /// Read-only: the collection is filled from cultureMapping child elements, and callers
        /// change its contents through its own Add and Remove methods.
        /// </summary>
        [ConfigurationProperty("cultureMappings")]
        public CultureMappingCollection CultureMappings
        {
            get { return (CultureMappingCollection)this["cultureMappings"]; }
        }

        [ConfigurationProperty("NotificationServerAddress")]
        public string NotificationServerAddress
        {
            get { return (string)this["NotificationServerAddress"]; }
            set { this["NotificationServerAddress"] = value; }
        }

        /// <summary>
        /// Same pattern for startingService child elements, keyed by service name.
        /// </summary>
        [ConfigurationProperty("startingServices")]
        public StartingServiceCollection StartingServices
        {
            get { return (StartingServiceCollection)this["startingServices"]; }
        }
        [ConfigurationProperty("videoServerAddress")]
        public string VideoServerAddress
        {
            get { return this["videoServerAddress"].ToString(); }
            set { this["videoServerAddress"] = value; }
        }
        [ConfigurationProperty("videoServerPort")]
        public int VideoServerPort
        {
            get { return (int)this["videoServerPort"]; }
            set { this["videoServerPort"] = value; }
        }
        [ConfigurationProperty("historyImageServerAddress")]
        public string HistoryImageServerAddress
        {
            get { return this["historyImageServerAddress"].ToString(); }
            set { this["historyImageServerAddress"] = value; }
        }
        [ConfigurationProperty("historyVideoPath")]
        public string HistoryVideoPath
        {
            get { return this["historyVideoPath"].ToString(); }
            set { this["historyVideoPath"] = value; }
        }
        [ConfigurationProperty("historyVideoUrl")]
        public string HistoryVideoUrl
        {
            get { return this["historyVideoUrl"].ToString(); }
            set { this["historyVideoUrl"] = value; }
        }
        [ConfigurationProperty("collocateServerAddress")]
        public string CollocateServerAddress
        {
            get { return this["collocateServerAddress"].ToString(); }
            set { this["collocateServerAddress"] = value; }
        }
        
        /// <summary>
        /// The DefaultValue applies when the attribute is missing from the file; the other
        /// properties with a DefaultValue below follow the same rule.
        /// </summary>
        [ConfigurationProperty("multilevelCheckPeriod", DefaultValue = 10000)]
        public int MultilevelCheckPeriod
        {
            get { return (int)this["multilevelCheckPeriod"]; }
            set { this["multilevelCheckPeriod"] = value; }
        }
        [ConfigurationProperty("highLowVolDistributeEquipmentPrivilege")]
        public string HighLowVolDistributeEquipmentPrivilege
        {
            get { return this["highLowVolDistributeEquipmentPrivilege"].ToString(); }
            set { this["highLowVolDistributeEquipmentPrivilege"] = value; }
        }
        [ConfigurationProperty("validateToken")]
        public bool ValidateToken
        {
            get { return (bool)this["validateToken"]; }
            set { this["validateToken"] = value; }
        }
        [ConfigurationProperty("tokenTimeout")]
        public int TokenTimeout
        {
            get { return (int)this["tokenTimeout"]; }
            set { this["tokenTimeout"] = value; }
        }
        [ConfigurationProperty("garbageCollectionTimeSpan", DefaultValue = 60)]
        public int GarbageCollectionTimeSpan
        {
            get { return (int)this["garbageCollectionTimeSpan"]; }
            set { this["garbageCollectionTimeSpan"] = value; }
        }

        [ConfigurationProperty("garbageCollectionMinSize", DefaultValue = 1024)]
        public int GarbageCollectionMinSize
        {
            get { return (int)this["garbageCollectionMinSize"]; }
            set { this["garbageCollectionMinSize"] = value; }
        }

        [ConfigurationProperty("serverOfflineTime", DefaultValue = 30)]
        public int ServerOfflineTime
        {
            get { return (int)this["serverOfflineTime"]; }
            set { this["serverOfflineTime"] = value; }
        }
        [ConfigurationProperty("maxSubscribePerIp", DefaultValue = 30)]
        public int MaxSubscribePerIp
        {
            get { return (int)this["maxSubscribePerIp"]; }
            set { this["maxSubscribePerIp"] = value; }
        }

        /// <summary>
        /// Nullable so that false can be cached: HasValue tells a value not yet read apart from a
        /// false that was read.
        /// </summary>
        private bool? m_showPCInfoDetail = null;
        [ConfigurationProperty("showPCInfoDetail", DefaultValue = true)]
        public bool ShowPCInfoDetail
        {
            // There is no setter, and after the first read the cached value is returned for the
            // life of this section object, even if the underlying indexer value changes.
            get 
            {
                if (!m_showPCInfoDetail.HasValue)
                {
                    m_showPCInfoDetail = (bool)this["showPCInfoDetail"];
                }
                return m_showPCInfoDetail.Value;
            }
            
        }

        /// <summary>
        /// Depends on RootPath ending in a backslash, which CheckPath guarantees; a rootPath of
        /// D:\srv gives D:\srv\app_data\.
        /// </summary>
        public string AppDataPath 
        { 
            get { return RootPath + "app_data\\"; }
        }

        /// <summary>
        /// Path.Combine keeps the trailing backslash of the second part, so the result is a folder
        /// path such as D:\srv\app_data\lucent_index\.
        /// </summary>
        public string LuncentIndexFolder
        {
            get { return Path.Combine(AppDataPath, "lucent_index\\"); }
        }

        public string LuceneDictionaryFolder
        {
            get { return Path.Combine(AppDataPath, "luncent_data\\"); }
        }


        #region Image resource

        /// <summary>
        /// Relies on the trailing slash from CheckUrl: a rootUrl of /app is stored as /app/ and
        /// this yields /app/sounds/.
        /// </summary>
        public string SoundRootUrl
        {
            get { return RootUrl + "sounds/"; }
        }

        public string SoundRootPath
        {
            get { return RootPath + "sounds\\"; }
        }
        #endregion

        /// <summary>
        /// Ensures a trailing backslash so callers can append names directly; C:\data becomes
        /// C:\data\, while C:\data\ is returned as it is.
        /// </summary>
        public static string CheckPath(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return AppDomain.CurrentDomain.BaseDirectory + "\\";
            }
            else
            {
                // The last backslash must sit at the final index; otherwise one is appended,
                // including when the value has no backslash at all and LastIndexOf returns -1.
                if (value.LastIndexOf("\\") != value.Length - 1)
                {
                    return value + "\\";
                }
                return value;
            }
        }

        /// <summary>
        /// Same check with a forward slash but no null or empty branch: for an empty string
        /// LastIndexOf returns -1 and Length - 1 is also -1, so the empty string comes back
        /// unchanged.
        /// </summary>
        public static string CheckUrl(string value)
        {
            if (value.LastIndexOf("/") != value.Length - 1)
            {
                return value + "/";
            }
            return value;
        }



    }

    /// <summary>
    /// Cuture mapping collection
    /// </summary>
    public class CultureMappingCollection : ConfigurationElementCollection
    {
        public CultureMappingCollection()
        {
            CultureMapping setting = (CultureMapping)CreateNewElement();
            Add(setting);
        }

        /// <summary>
        /// BasicMap means each entry appears in the file as a child element named by ElementName,
        /// with no add, remove or clear directives.
        /// </summary>
        public override ConfigurationElementCollectionType CollectionType
        {
            get
            {
                return ConfigurationElementCollectionType.BasicMap;
            }
        }

        protected override string ElementName
        {
            get
            {
                return "cultureMapping";
            }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new CultureMapping();
        }

        /// <summary>
        /// CultureName is the key, so lookup by name and Remove by name go through it;
        /// CultureMapping marks it required.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((CultureMapping)element).CultureName;
        }

        public CultureMapping this[int index]
        {
            get
            {
                return (CultureMapping)BaseGet(index);
            }
            set
            {
                // The setter replaces: any element already at the index is removed first, and the
                // new one is inserted at the same position.
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }
                BaseAdd(index, value);
            }
        }

        /// <summary>
        /// Hides the base string indexer with a typed lookup by CultureName.
        /// </summary>
        new public CultureMapping this[string Name]
        {
            get
            {
                return (CultureMapping)BaseGet(Name);
            }
        }

        public int IndexOf(CultureMapping mapping)
        {
            return BaseIndexOf(mapping);
        }

        /// <summary>
        /// Mappings with a null or empty CultureName are skipped without error, since the name is
        /// the collection key.
        /// </summary>
        public void Add(CultureMapping mapping)
        {
            if (!string.IsNullOrEmpty(mapping.CultureName))
            {
                BaseAdd(mapping);
            }
        }

        /// <summary>
        /// Looks the mapping up first and removes it by its key only when it is present; an absent
        /// mapping is ignored.
        /// </summary>
        public void Remove(CultureMapping mapping)
        {
            if (BaseIndexOf(mapping) >= 0)
            {
                BaseRemove(mapping.CultureName);
            }
        }

        public void RemoveAt(int index)
        {
            BaseRemoveAt(index);
        }

        public void Remove(string name)
        {
            BaseRemove(name);
        }

        public void Clear()
        {
            BaseClear();
        }
    }

    /// <summary>
    /// One cultureMapping element pairing a culture name with a property name; both attributes are
    /// required.
    /// </summary>
    public class CultureMapping : ConfigurationElement
    {
        [ConfigurationProperty("cultureName", IsRequired = true)]
        public string CultureName
        {
            get { return (string)this["cultureName"]; }
            set { this["cultureName"] = value; }
        }

        [ConfigurationProperty("propertyName", IsRequired = true)]
        public string PropertyName
        {
            get { return (string)this["propertyName"]; }
            set { this["propertyName"] = value; }
        }
    }

    /// <summary>
    /// One startingService element; ServiceName is its required key in StartingServiceCollection.
    /// </summary>
    public class StartingService : ConfigurationElement
    {
        [ConfigurationProperty("serviceName", IsRequired = true)]
        public string ServiceName
        {
            get { return (string)this["serviceName"]; }
            set { this["serviceName"] = value; }
        }
    }

    /// <summary>
    /// Mirrors CultureMappingCollection for startingService child elements keyed by ServiceName:
    /// Add skips entries without a name, and the int indexer setter replaces in place.
    /// </summary>
    public class StartingServiceCollection : ConfigurationElementCollection
    {
        public StartingServiceCollection()
        {
            StartingService setting = (StartingService)CreateNewElement();
            Add(setting);
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            get
            {
                return ConfigurationElementCollectionType.BasicMap;
            }
        }

        protected override string ElementName
        {
            get
            {
                return "startingService";
            }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new StartingService();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((StartingService)element).ServiceName;
        }

        public StartingService this[int index]
        {
            get
            {
                return (StartingService)BaseGet(index);
            }
            set
            {
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }
                BaseAdd(index, value);
            }
        }

        new public StartingService this[string Name]
        {
            get
            {
                return (StartingService)BaseGet(Name);
            }
        }

        public int IndexOf(StartingService mapping)
        {
            return BaseIndexOf(mapping);
        }

        public void Add(StartingService mapping)
        {
            if (!string.IsNullOrEmpty(mapping.ServiceName))
            {
                BaseAdd(mapping);
            }
        }

        public void Remove(StartingService mapping)
        {
            if (BaseIndexOf(mapping) >= 0)
            {
                BaseRemove(mapping.ServiceName);
            }
        }

        public void RemoveAt(int index)
        {
            BaseRemoveAt(index);
        }

        public void Remove(string name)
        {
            BaseRemove(name);
        }

        public void Clear()
        {
            BaseClear();
        }
    }
}
