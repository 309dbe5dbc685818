using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace GALBERIX.Monitoring.Utility.Configurations
{
    /// <summary>
    /// Application Server Configuration
    /// </summary>
    public partial class ApplicationServerConfiguration : ConfigurationSection
    {
        /// <summary>
        /// Gets or sets the http exposure address.
        /// </summary>
        /// <value>The http exposure address.</value>
        [ConfigurationProperty("httpExposureAddress")]
        public string HttpExposureAddress
        {
            // Convert.ToString gives an empty string for a missing attribute, so the string
            // properties of this section never return null.
            get { return Convert.ToString(this["httpExposureAddress"]); }
            set { this["httpExposureAddress"] = value; }
        }

        /// <summary>
        /// Gets or sets the extend http exposure address.
        /// </summary>
        /// <value>The extend http exposure address.</value>
        [ConfigurationProperty("extendHttpExposureAddress")]
        public string ExtendHttpExposureAddress
        {
            get { return Convert.ToString(this["extendHttpExposureAddress"]); }
            set { this["extendHttpExposureAddress"] = value; }
        }

        /// <summary>
        /// Gets or sets the private exposure address.
        /// </summary>
        /// <value>The private exposure address.</value>
        [ConfigurationProperty("privateExposureAddress")]
        public string PrivateExposureAddress
        {
            get { return Convert.ToString(this["privateExposureAddress"]); }
            set { this["privateExposureAddress"] = value; }
        }

        /// <summary>
        /// Gets or sets the privatePort.
        /// </summary>
        /// <value>The privatePort.</value>
        [ConfigurationProperty("privatePort")]
        public int PrivatePort
        {
            // An attribute declared without a default holds null when absent from the config, so
            // the int casts here throw when the attribute is missing.
            get { return (int)this["privatePort"]; }
            set { this["privatePort"] = value; }
        }
        /// <summary>
        /// Gets or sets the private extend address.
        /// </summary>
        /// <value>The private extend address.</value>
        [ConfigurationProperty("privateExtendAddress")]
        public string PrivateExtendAddress
        {
            get { return Convert.ToString(this["privateExtendAddress"]); }
            set { this["privateExtendAddress"] = value; }
        }

        /// <summary>
        /// Gets or sets the private extend port.
        /// </summary>
        /// <value>The private extend port.</value>
        [ConfigurationProperty("privateExtendPort")]
        public int PrivateExtendPort
        {
            get { return (int)this["privateExtendPort"]; }
            set { this["privateExtendPort"] = value; }
        }

        /// <summary>
        /// Gets or sets the extend port.
        /// </summary>
        /// <value>The extend port.</value>
        [ConfigurationProperty("extendPort")]
        public int ExtendPort
        {
            get { return (int)this["extendPort"]; }
            set { this["extendPort"] = value; }
        }
        /// <summary>
        /// Gets or sets the provider critical time span.
        /// </summary>
        /// <value>The provider critical time span.</value>
        [ConfigurationProperty("providerCriticalTimeSpan")]
        public int ProviderCriticalTimeSpan
        {
            // The unit is not stated here; check the consumer before changing the value.
            get { return (int)this["providerCriticalTimeSpan"]; }
            set { this["providerCriticalTimeSpan"] = value; }
        }

        /// <summary>
        /// Gets or sets the configuration file version.
        /// </summary>
        /// <value>The version.</value>
        [ConfigurationProperty("configurationFileVersion")]
        public string Version
        {
            get { return Convert.ToString(this["configurationFileVersion"]); }
            set { this["configurationFileVersion"] = value; }
        }

        /// <summary>
        /// 图片根目录
        /// </summary>
        [ConfigurationProperty("imageRootUrl")]
        public string ImageRootUrl
        {
            // ImageCombiner strips this prefix from status image URLs to build the name of the
            // combined file, so it must match the start of those URLs exactly, trailing slash
            // included.
            get { return Convert.ToString(this["imageRootUrl"]); }
            set { this["imageRootUrl"] = value; }
        }

        /// <summary>
        /// 图片根目录
        /// </summary>
        [ConfigurationProperty("imageOutRootUrl")]
        public string ImageOutRootUrl
        {
            get { return Convert.ToString(this["imageOutRootUrl"]); }
            set { this["imageOutRootUrl"] = value; }
        }

        /// <summary>
        /// 图片根目录
        /// </summary>
        [ConfigurationProperty("mapImageRootUrl")]
        public string MapImageRootUrl
        {
            get { return Convert.ToString(this["mapImageRootUrl"]); }
            set { this["mapImageRootUrl"] = value; }
        }
        /// <summary>
        /// 图片根目录-之前网连成功的时候用的IP
        /// </summary>
        [ConfigurationProperty("mapImageRootUrlCaches")]
        public string MapImageRootUrlCaches
        {
            get { return Convert.ToString(this["mapImageRootUrlCaches"]); }
            set { this["mapImageRootUrlCaches"] = value; }
        }

        /// <summary>
        /// 图片根目录物理地址
        /// </summary>
        [ConfigurationProperty("imageRootPath")]
        public string ImageRootPath
        {
            // Folder on disk where ImageCombiner reads source images and writes combined and
            // greyed images; the process needs write access to it.
            get { return Convert.ToString(this["imageRootPath"]); }
            set { this["imageRootPath"] = value; }
        }
        /// <summary>
        /// 图片根目录地址
        /// </summary>
        [ConfigurationProperty("mapImageRootPath")]
        public string MapImageRootPath
        {
            get { return Convert.ToString(this["mapImageRootPath"]); }
            set { this["mapImageRootPath"] = value; }
        }

        /// <summary>
        /// 自定义目录图片地址
        /// </summary>
        [ConfigurationProperty("customPictureUrl")]
        public string CustomPictureUrl
        {
            get { return Convert.ToString(this["customPictureUrl"]); }
            set { this["customPictureUrl"] = value; }
        }

        /// <summary>
        /// 实时状态
        /// </summary>
        [ConfigurationProperty("timRefresh")]
        public int TimRefresh
        {
            // Refresh interval for the live status view; the unit is set by the consumer.
            get { return (int)this["timRefresh"]; }
            set { this["timRefresh"] = value; }
        }
        /// <summary>
        /// 地图根目录
        /// </summary>
        [ConfigurationProperty("mapRootUrl")]
        public string MapRootUrl
        {
            get { return Convert.ToString(this["mapRootUrl"]); }
            set { this["mapRootUrl"] = value; }
        }
        /// <summary>
        /// 地图根目录
        /// </summary>
        [ConfigurationProperty("mapMaskRootUrl")]
        public string MapMaskRootUrl
        {
            get { return Convert.ToString(this["mapMaskRootUrl"]); }
            set { this["mapMaskRootUrl"] = value; }
        }
        /// <summary>
        /// 地图路径
        /// </summary>
        [ConfigurationProperty("mapRootPath")]
        public string MapRootPath
        {
            get { return Convert.ToString(this["mapRootPath"]); }
            set { this["mapRootPath"] = value; }
        }

        /// <summary>
        /// 关系doc存储路径
        /// </summary>
        [ConfigurationProperty("docRootPath")]
        public string DocRootPath
        {
            get { return Convert.ToString(this["docRootPath"]); }
            set { this["docRootPath"] = value; }
        }
        /// <summary>
        /// 跨域插件映射文件路径
        /// </summary>
        [ConfigurationProperty("plugInFlashUrl")]
        public string PlugInFlashUrl
        {
            get { return Convert.ToString(this["plugInFlashUrl"]); }
            set { this["plugInFlashUrl"] = value; }
        }


        /// <summary>
        /// 转化地图路径
        /// </summary>
        [ConfigurationProperty("mapTranslateUrl")]
        public string MapTranslateUrl
        {
            get { return Convert.ToString(this["mapTranslateUrl"]); }
            set { this["mapTranslateUrl"] = value; }
        }

        /// <summary>
        /// 自定义地图路径
        /// </summary>
        [ConfigurationProperty("mapCustomDrawingUrl")]
        public string MapCustomDrawingUrl
        {
            get { return Convert.ToString(this["mapCustomDrawingUrl"]); }
            set { this["mapCustomDrawingUrl"] = value; }
        }
        /// <summary>
        /// 视频地图路径
        /// </summary>
        [ConfigurationProperty("videoMapPath")]
        public string VideoMapPath
        {
            get { return Convert.ToString(this["videoMapPath"]); }
            set { this["videoMapPath"] = value; }
        }
        /// <summary>
        /// 数据报表自定义地图路径
        /// </summary>
        [ConfigurationProperty("mapReportUrl")]
        public string MapReportUrl
        {
            get { return Convert.ToString(this["mapReportUrl"]); }
            set { this["mapReportUrl"] = value; }
        }
    }
}
