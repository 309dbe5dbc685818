using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Configuration;
using System.Web;
using System.Web.Security;

namespace GALBERIX.Monitoring.Utility.Configurations
{
    /// <summary>
    /// Web Server Configuration
    /// </summary>
    public class WebServerConfiguration : ConfigurationSection
    {
        /// <summary>
        /// Same lazy cache as ApplicationServerConfiguration: the section is read once, and a
        /// missing "webServer" section leaves Instance null.
        /// </summary>
        private static WebServerConfiguration m_instance;
        /// <summary>
        /// Initializes a new instance of the <see cref="WebServerConfiguration"/> class.
        /// </summary>
        internal WebServerConfiguration()
        {
        }

        /// <summary>
        /// Instance
        /// </summary>
        public static WebServerConfiguration Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = ConfigurationManager.GetSection("webServer") as WebServerConfiguration;
                }
                return m_instance;
            }
        }

        /// <summary>
        /// Gets or sets the root domain.
        /// </summary>
        /// <value>The root domain.</value>
        [ConfigurationProperty("rootUrl")]
        public string RootUrl
        {
            // ToString on a missing attribute throws NullReferenceException, unlike the
            // Convert.ToString used in ApplicationServerConfiguration, so every string attribute
            // here must be present in the config.
            get { return this["rootUrl"].ToString(); }
            set { this["rootUrl"] = value; }
        }

        /// <summary>
        /// 本连局域网URL
        /// </summary>
        [ConfigurationProperty("basicSerivceAddress")]
        public string BasicSerivceAddress
        {
            // The attribute name is spelled "basicSerivceAddress", and the config file must use
            // that exact spelling.
            get { return this["basicSerivceAddress"].ToString(); }
            set { this["basicSerivceAddress"] = value; }
        }

        /// <summary>
        /// 本连广域网URL
        /// </summary>
        [ConfigurationProperty("httpPrivateAddress")]
        public string HttpPrivateAddress
        {
            get { return this["httpPrivateAddress"].ToString(); }
            set { this["httpPrivateAddress"] = value; }
        }

        /// <summary>
        /// 本连广域网URL扩展,预留不子后台使用
        /// </summary>
        [ConfigurationProperty("httpExtendAddress")]
        public string HttpExtendAddress
        {
            get { return this["httpExtendAddress"].ToString(); }
            set { this["httpExtendAddress"] = value; }
        }

        /// <summary>
        /// Gets or sets the private service address.
        /// </summary>
        /// <value>The private service address.</value>
        [ConfigurationProperty("privateServiceAddress")]
        public string PrivateServiceAddress
        {
            get { return this["privateServiceAddress"].ToString(); }
            set { this["privateServiceAddress"] = value; }
        }

        /// <summary>
        /// 报表服务器地址
        /// </summary>
        [ConfigurationProperty("reportServerUrl")]
        public string ReportServerUrl
        {
            get { return this["reportServerUrl"].ToString(); }
            set { this["reportServerUrl"] = value; }
        }

        /// <summary>
        /// Gets or sets the service binding.
        /// </summary>
        /// <value>The service binding.</value>
        [ConfigurationProperty("serviceBinding")]
        public int ServiceBinding
        {
            // Stored as an int; the meaning of each value is set by the code that reads it.
            get { return (int)this["serviceBinding"]; }
            set { this["serviceBinding"] = value; }
        }

        /// <summary>
        /// Gets or sets the root path.
        /// </summary>
        /// <value>The root path.</value>
        [ConfigurationProperty("rootPath")]
        public string RootPath
        {
            get { return this["rootPath"].ToString(); }
            set { this["rootPath"] = value; }
        }

        /// <summary>
        /// Gets the image root path.
        /// </summary>
        /// <value>The image root path.</value>
        public string ImageRootUrl
        {
            get { return RootUrl + "images/"; }
        }

        /// <summary>
        /// 锁屏时间
        /// </summary>
        [ConfigurationProperty("screenLockTime")]
        public int ScreenLockTime
        {
            // Unit not stated here; the value is passed on as read.
            get { return (int)this["screenLockTime"]; }
            set { this["screenLockTime"] = value; }
        }

        /// <summary>
        /// 图元操作密码验证:0为不进行密码模式验证,非0使用密码验证提交
        /// </summary>
        [ConfigurationProperty("commandByPassword")]
        public bool CommandByPassword
        {
            // A bool attribute, so the config must say true or false; the 0 and non-0 wording in
            // the summary does not parse.
            get { return (bool)this["commandByPassword"]; }
            set { this["commandByPassword"] = value; }
        }

        /// <summary>
        /// 视频服务器地址,site名在系统中不能存在,视频目录上启动的进程,视频进程标记
        /// </summary>
        [ConfigurationProperty("videoServerAddress")]
        public string VideoServerAddress
        {
            get { return this["videoServerAddress"].ToString(); }
            set { this["videoServerAddress"] = value; }
        }

        /// <summary>
        /// 视频服务器端口
        /// </summary>
        [ConfigurationProperty("videoServerPort")]
        public string VideoServerPort
        {
            // Kept as a string, not an int, so it is not range-checked on load.
            get { return this["videoServerPort"].ToString(); }
            set { this["videoServerPort"] = value; }
        }

        /// <summary>
        /// 发电机定时调度地址:可以是本地地址,可以是远程地址
        /// </summary>
        [ConfigurationProperty("generatorScheduleUrl")]
        public string generatorScheduleUrl
        {
            // The lower-case property name must stay as it is for existing callers.
            get { return this["generatorScheduleUrl"].ToString(); }
            set { this["generatorScheduleUrl"] = value; }
        }

        /// <summary>
        /// 配置文件的项目地址projectName
        /// </summary>
        [ConfigurationProperty("projectName")]
        public string ProjectName
        {
            get { return this["projectName"].ToString(); }
            set { this["projectName"] = value; }
        }

        /// <summary>
        /// 地图默认中心经度coordinateX
        /// </summary>
        [ConfigurationProperty("mapDefaultLongitude")]
        public string MapDefaultLongitude
        {
            get { return this["mapDefaultLongitude"].ToString(); }
            set { this["mapDefaultLongitude"] = value; }
        }


        /// <summary>
        /// 地图默认中心纬度coordinateY
        /// </summary>
        [ConfigurationProperty("mapDefaultLatitude")]
        public string MapDefaultLatitude
        {
            get { return this["mapDefaultLatitude"].ToString(); }
            set { this["mapDefaultLatitude"] = value; }
        }

        /// <summary>
        /// 地图默认显示比例
        /// </summary>
        [ConfigurationProperty("mapDefaultZoom")]
        public string MapDefaultZoom
        {
            get { return this["mapDefaultZoom"].ToString(); }
            set { this["mapDefaultZoom"] = value; }
        }

        /// <summary>
        /// Gets or sets the DefaultShowBaseType.
        /// </summary>
        /// <value>The DefaultShowBaseType.</value>
        [ConfigurationProperty("defaultShowBaseType")]
        public bool DefaultShowBaseType
        {
            get { return (bool)this["defaultShowBaseType"]; }
            set { this["defaultShowBaseType"] = value; }
        }

        /// <summary>
        /// Gets or sets the enablePasswordValidTime.
        /// </summary>
        /// <value>The enablePasswordValidTime.</value>
        [ConfigurationProperty("enablePasswordValidTime")]
        public bool EnablePasswordValidTime
        {
            get { return (bool)this["enablePasswordValidTime"]; }
            set { this["enablePasswordValidTime"] = value; }
        }

        /// <summary>
        /// kpi曲线等查询展示数据时的最大数据量。
        /// </summary>
        [ConfigurationProperty("kpiLimitCount")]
        public int KPILimitCount
        {
            // Upper bound on the rows returned by KPI queries; a missing attribute makes the cast
            // throw.
            get { return (int)this["kpiLimitCount"]; }
            set { this["kpiLimitCount"] = value; }
        }



        /// <summary>
        /// Gets or sets the configuration file version.
        /// </summary>
        /// <value>The version.</value>
        [ConfigurationProperty("version")]
        public string Version
        {
            get { return this["version"].ToString(); }
            set { this["version"] = value; }
        }

        /// <summary>
        /// Gets or sets the defaultShowConfigure.
        /// </summary>
        /// <value>The defaultShowConfigure.</value>
        [ConfigurationProperty("defaultShowConfigure")]
        public bool DefaultShowConfigure
        {
            get { return (bool)this["defaultShowConfigure"]; }
            set { this["defaultShowConfigure"] = value; }
        }

        /// <summary>
        /// Gets or sets the defaultShowCenterConfigureKpi.
        /// </summary>
        /// <value>The defaultShowCenterConfigureKpi.</value>
        [ConfigurationProperty("defaultShowCenterConfigureKpi")]
        public bool DefaultShowCenterConfigureKpi
        {
            get { return (bool)this["defaultShowCenterConfigureKpi"]; }
            set { this["defaultShowCenterConfigureKpi"] = value; }
        }

        /// <summary>
        /// Gets or sets the showConfigGraphic.
        /// </summary>
        /// <value>The showConfigGraphic.</value>
        [ConfigurationProperty("showConfigGraphic")]
        public bool ShowConfigGraphic
        {
            get { return (bool)this["showConfigGraphic"]; }
            set { this["showConfigGraphic"] = value; }
        }
    }
}
