/*
 * Maps a custom configuration section with an optional siteName attribute and three child
 * collections: service addresses, swf names per service, and users per service. Each collection
 * names the XML element used for its entries, creates the matching element class, and keys entries
 * by ServiceName. Every property reads and writes the ConfigurationElement indexer under the name
 * declared in its ConfigurationProperty attribute, so each indexer string must match that declared
 * name exactly.
 */
using System.Configuration;

namespace GALBERIX.Monitoring.Utility.Configurations
{
    public class CustomByXian : ConfigurationSection 
    {
        #region 属性
        /// <summary>
        /// Optional, so a missing attribute gives the property default instead of a load error.
        /// </summary>
        [ConfigurationProperty("siteName", IsRequired = false)]
        public string SiteName
        {
            get { return (string)this["siteName"]; }
            set
            {
                this["siteName"] = value;
            }
        }
        /// <summary>
        /// Child element holding the ServiceAddress entries; CustomSWF and SWFUsers below follow
        /// the same pattern.
        /// </summary>
        [ConfigurationProperty("CustomServers")]
        public CustomServers CustomServers
        {
            get { return (CustomServers)this["CustomServers"]; }
        }

        [ConfigurationProperty("CustomSWF")]
        public CustomSWF CustomSWF
        {
            get { return (CustomSWF)this["CustomSWF"]; }
        }

        [ConfigurationProperty("SWFUsers")]
        public SWFUsers SWFUsers
        {
            get { return (SWFUsers)this["SWFUsers"]; }
        }


        #endregion
    }
     #region  属性
    /// <summary>
    /// 服务地址
    /// </summary>
    public class ServiceAddress : ConfigurationElement
    {
        #region 属性

        [ConfigurationProperty("ServiceName", IsRequired = true)]
        public string ServiceName
        {
            // Uses ToString rather than a cast; because the attribute is required, a file that
            // omits it fails to load before this getter is reached.
            get { return this["ServiceName"].ToString(); }
            set
            {
                this["ServiceName"] = value;
            }
        }


        [ConfigurationProperty("Address")]
        public string Address
        {
            get { return (string)this["Address"]; }
            set
            {
                this["Address"] = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// 服务对应SWF
    /// </summary>
    public class swf : ConfigurationElement
    {
        #region 属性

        [ConfigurationProperty("ServiceName", IsRequired = true)]
        public string ServiceName
        {
            get { return this["ServiceName"].ToString(); }
            set
            {
                this["ServiceName"] = value;
            }
        }


        /// <summary>
        /// Returns the whole attribute as one string; this class does no splitting of the names.
        /// </summary>
        [ConfigurationProperty("swfNames")]
        public string swfNames
        {
            get { return (string)this["swfNames"]; }
            set
            {
                this["swfNames"] = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// 用户对应SWF
    /// </summary>
    public class swfUser : ConfigurationElement
    {
        #region 属性

        [ConfigurationProperty("ServiceName", IsRequired = true)]
        public string ServiceName
        {
            get { return this["ServiceName"].ToString(); }
            set
            {
                this["ServiceName"] = value;
            }
        }


        /// <summary>
        /// Holds the user value for a service as one string, just as stored in the file.
        /// </summary>
        [ConfigurationProperty("user")]
        public string user
        {
            get { return (string)this["user"]; }
            set
            {
                this["user"] = value;
            }
        }
        #endregion
    }
    /// <summary>
    /// 基地址集合
    /// </summary>
    public class CustomServers : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ServiceAddress();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // The as-cast relies on CreateNewElement, which only produces ServiceAddress, so every
            // element reaching this point has that type.
            ServiceAddress sa = element as ServiceAddress;
            return sa.ServiceName;
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            get
            {
                // BasicMap means that entries appear directly as ServiceAddress elements, with no
                // add, remove or clear tags.
                return ConfigurationElementCollectionType.BasicMap;
            }
        }

        protected override string ElementName
        {
            get
            {
                // The XML tag for each entry; an element with any other name inside CustomServers
                // is not read as an entry.
                return "ServiceAddress";
            }
        }
    }

    /// <summary>
    /// 服务对应SWF集合
    /// </summary>
    public class CustomSWF : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new swf();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            swf sa = element as swf;
            // Keyed by ServiceName, so each service has one swf entry in this collection.
            return sa.ServiceName;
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
                return "swf";
            }
        }
    }

    /// <summary>
    /// 用户对应SWF集合
    /// </summary>
    public class SWFUsers : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new swfUser();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            swfUser sa = element as swfUser;
            // Keyed by ServiceName too, which gives one user entry per service in this collection.
            return sa.ServiceName;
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
                return "swfUser";
            }
        }
    }   
    #endregion
}
