using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Configuration;
using System.ServiceModel.Dispatcher;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;


using System.ServiceModel;
using System.Xml.XPath;
using System.Web;

namespace GALBERIX.Monitoring.Utility.Repeated
{
    /// <summary>
    /// 重复请求包结构
    /// </summary>
    [DataContract]
    class RepeatedPackage
    {
        /// <summary>
        /// 重复计数器
        /// </summary>
        [DataMember]
        public int RepatedCounter { get; set; }

        /// <summary>
        /// 最后保留时间点
        /// </summary>
        [DataMember]
        public DateTime Timestamp { get; set; }
    }
}
