/*
 * Defines a SOAP message header that carries a token and a language string, written as two child
 * elements and parsed back by FromReader. Also defines a configuration extension element that lets
 * a ServiceContractImpAttribute behavior be added from configuration.
 */
using System;
using System.Linq;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.Xml;
using System.ServiceModel.Configuration;
using GALBERIX.Monitoring.Utility.Security;
using GALBERIX.Monitoring.Service.Core;


namespace GALBERIX.Monitoring.Utility.ServiceModel
{
    /// <summary>
    /// 权限信息
    /// </summary>
    [Serializable]
    public class UserSoapHeader : MessageHeader
    {
        public const string HeaderName = "UserSoapHeader";

        /// <summary>
        /// token
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// lan
        /// </summary>
        public string Lan { get; set; }

        public override string Name
        {
            get { return HeaderName; }
        }

        public override string Namespace
        {
            get { return CustomHeaderNames.HeaderNamespace; }
        }

        /// <summary>
        /// Writes token before lan inside the header element named by Name and Namespace.
        /// </summary>
        protected override void OnWriteHeaderContents(XmlDictionaryWriter writer, MessageVersion messageVersion)
        {
            writer.WriteElementString("token", Token);
            writer.WriteElementString("lan", Lan);
        }

        public static UserSoapHeader FromReader(XmlDictionaryReader reader)
        {
            UserSoapHeader soapHeader = new UserSoapHeader();
 
            while (!reader.EOF)
            {
                // Names are matched by substring, so prefixed names such as h:token also match.
                // ReadElementContentAsString moves past the element, so these branches do not call
                // reader.Read(). Scanning stops at SOAP-ENV:Body or at the end of input; an
                // element that is never found leaves its property null.
                if (reader.Name == "token" || reader.Name.Contains("token"))
                {
                    soapHeader.Token = reader.ReadElementContentAsString();
                }
                else if (reader.Name == "lan" || reader.Name.Contains("lan"))
                {
                     soapHeader.Lan = reader.ReadElementContentAsString();
                }
                else if (reader.Name == "SOAP-ENV:Body")
                {      
                       break;
                }
                else
                    reader.Read();
            }           
            return soapHeader;
        }
    }

    public class ClientMessageBehaviorElement : BehaviorExtensionElement
    {
        public override Type BehaviorType
        {
            get
            {
                // Configuration uses BehaviorType to check the behavior's type, and CreateBehavior
                // returns a new instance on each call.
                return typeof(ServiceContractImpAttribute);
            }
        }

        protected override object CreateBehavior()
        {
            return new ServiceContractImpAttribute();
        }
    }
}
