using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace GALBERIX.Monitoring.Utility.Configurations
{
    /// <summary>
    /// Image constants
    /// </summary>
    public static class CustomPictures
    {
        /// <summary>
        /// The house
        /// </summary>
        public static readonly string House = "House.png";
        /// <summary>
        /// The monitoring center
        /// </summary>
        public static readonly string MonitoringCenter = "MonitoringCenter.png";
        /// <summary>
        /// The station group
        /// </summary>
        public static readonly string StationGroup = "StationGroup.png";
        /// <summary>
        /// The equipment
        /// </summary>
        public static readonly string Equipment = "Equipment.png";
        /// <summary>
        /// The port
        /// </summary>
        public static readonly string Port = "Port.png";
        /// <summary>
        /// The sampler unit
        /// </summary>
        public static readonly string SamplerUnit = "SamplerUnit.png";
        /// <summary>
        /// The station
        /// </summary>
        public static readonly string Station = "Station.png";
        /// <summary>
        /// The alarm picture
        /// </summary>
        public static readonly string AllEventSeverity = "AllEventSeverity.png";
        /// <summary>
        /// The masking
        /// </summary>
        public static readonly string Masking = "Masking.png";
        /// <summary>
        /// The unregister picture
        /// </summary>
        public static readonly string UnRegister = "ApplicationServer.png";
        /// <summary>
        /// The equipment category
        /// </summary>
        public static readonly string EquipmentCategory = "EquipmentCategory.png";
        /// <summary>
        /// The building
        /// </summary>
        public static readonly string Building = "Building.png";
    }
}
