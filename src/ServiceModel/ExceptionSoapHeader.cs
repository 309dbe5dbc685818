/*
 * Carries a server-side exception to the peer as a WCF message header in the custom header
 * namespace. WriteHeader sorts the exception into a SoapExceptionType, copies its message into a
 * new header and adds that header to a message. OnWriteHeaderContents then writes type, message,
 * stack and appversion as child elements. FromReader rebuilds a header by scanning a reader for
 * those same element names.
 */
namespace GALBERIX.Monitoring.Utility.ServiceModel
{
    using System;
    using System.Data;
    using System.Security.Authentication;
    using System.Xml;
    using System.ServiceModel.Channels;

    /// <summary>
    /// 描述基于WCF服务端异常交互JSON Soap Header.
    /// </summary>
    [Serializable]
    public class ExceptionSoapHeader : MessageHeader
    {
        /// <summary>
        /// 获取异常SoapHeader节点名
        /// </summary>
        public const string HeaderName = "ExceptionSoapHeader";

        /// <summary>
        /// 获取或设置异常类型。
        /// </summary>
        public SoapExceptionType ExceptionType { get; set; }

        /// <summary>
        /// 获取或设置异常消息。
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 获取或设置异常堆栈消息。
        /// </summary>
        public string Stack { get; set; }

        /// <summary>
        /// 客户端版本
        /// </summary>
        public string AppVersion { get; set; }


        public override string Name
        {
            get { return HeaderName; }
        }

        public override string Namespace
        {
            get { return CustomHeaderNames.HeaderNamespace; }
        }

        public ExceptionSoapHeader() { }
        /// <summary>
        /// These element names must match the ones FromReader looks for; the type is written as the
        /// enum member name, which Enum.Parse reads back.
        /// </summary>
        protected override void OnWriteHeaderContents(XmlDictionaryWriter writer, MessageVersion messageVersion)
        {
            writer.WriteElementString("type", this.ExceptionType.ToString());
            writer.WriteElementString("message", this.Message);
            writer.WriteElementString("stack", this.Stack);
            writer.WriteElementString("appversion", this.AppVersion);
        }

        /// <summary>
        /// Reads until EOF, handling known start elements by name and stepping past any other node
        /// with Read. An unknown type name makes Enum.Parse throw, and elements missing from the
        /// reader leave their properties at their default values.
        /// </summary>
        public static ExceptionSoapHeader FromReader(XmlDictionaryReader reader)
        {
            ExceptionSoapHeader qbc = new ExceptionSoapHeader();

            while (!reader.EOF)
            {
                if (reader.Name == "type" && reader.IsStartElement())
                    qbc.ExceptionType = (SoapExceptionType)Enum.Parse(
                        typeof(SoapExceptionType), reader.ReadElementContentAsString());
                else if (reader.Name == "message" && reader.IsStartElement())
                    qbc.Message = reader.ReadElementContentAsString();
                else if (reader.Name == "stack" && reader.IsStartElement())
                    qbc.Stack = reader.ReadElementContentAsString();
                else if (reader.Name == "appversion" && reader.IsStartElement())
                    qbc.AppVersion = reader.ReadElementContentAsString();
                else
                    reader.Read();
            }
            return qbc;
        }

        /// <summary>
        /// 向Soap报文头部添加异常信息。
        /// </summary>
        /// <param name="msg">SoapMessage</param>
        /// <param name="error">Exception</param>
        public static void WriteHeader(Message msg, Exception error)
        {
            ExceptionSoapHeader header = new ExceptionSoapHeader();

            // Exceptions matching none of the listed types fall back to Application; the checks
            // use is and run in order, so a subclass maps to its base type's category.
            SoapExceptionType exType = SoapExceptionType.Application;

            if (error is AuthenticationException)
            {
                exType = SoapExceptionType.UnAuthenticated;
            }
            else if (error is UnauthorizedAccessException)
            {
                exType = SoapExceptionType.UnAuthorized;
            }
            else if (error is DataException)
            {
                exType = SoapExceptionType.DataAccess;
            }
            else if (error is TimeoutException)
            {
                exType = SoapExceptionType.TimeOut;
            }

            header.ExceptionType = exType;
            header.Message = error.Message;
            msg.Headers.Add(header);
        }
    }
}
