using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GALBERIX.Monitoring.Utility.Security
{
    /// <summary>
    /// 在线用户
    /// </summary>
    public class UserOnline
    {
        /// <summary>
        /// Defaults to an empty string, so Description is never null unless set that way.
        /// </summary>
        string m_Description="";
        /// <summary>
        /// 模块类型（1：EST终端；2：GLS；3：WM；4：PM；5：OMT）
        /// </summary>
        [XmlElement("businessModuleType")]
        public int BusinessModuleType { get; set; }

        /// <summary>
        /// 登陆用户名
        /// </summary>
        [XmlElement("logonId")]
        public string LogonId { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        [XmlElement("userId")]
        public int UserId { get; set; }

        /// <summary>
        /// 用户姓名
        /// </summary>
        [XmlElement("userName")]
        public string UserName { get; set; }

        /// <summary>
        /// 用户登陆时间
        /// </summary>
        [XmlElement("loginTime")]
        public string LoginTime { get; set; }

        /// <summary>
        /// 最近修改时间
        /// </summary>
        [XmlElement("lastUpdateTime")]
        public DateTime LastUpdateTime { get; set; }

        /// <summary>
        /// 登陆IP
        /// </summary>
        [XmlElement("loginIP")]
        public string loginIP { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [XmlElement("description")]
        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; }
        }

        /// <summary>
        /// 种类（0正常 1有作业）
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 角色权限
        /// </summary>
        [XmlElement("roles")]
        public List<int> Roles { get; set; }

        /// <summary>
        /// 权限相关执行文件集合
        /// </summary>
        [XmlElement("files")]
        public List<string> Files { get; set; }

        /// <summary>
        /// token
        /// </summary>
        public string Token { get; set; }
    }
}
