/*
 * WCF client message inspector that adds a user header to outgoing requests and turns an exception
 * header in a reply into a thrown ServiceException.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Threading;

namespace GALBERIX.Monitoring.Utility.ServiceModel
{
    internal class ClientMessageInspector : IClientMessageInspector
    {
        #region IClientMessageInspector Members

        void IClientMessageInspector.AfterReceiveReply(ref Message reply, object correlationState)
        {
            int idx = reply.Headers.FindHeader("ExceptionSoapHeader", CustomHeaderNames.HeaderNamespace);
            if (idx >= 0)
            {
                var reader = reply.Headers.GetReaderAtHeader(idx);
                ExceptionSoapHeader header = ExceptionSoapHeader.FromReader(reader);
                if (header != null)
                {
                    // Throwing here makes an error that the server reported in a header surface at
                    // the proxy call instead of arriving as a normal reply.
                    throw new ServiceException(header.Message, header.ExceptionType);
                }
            }
        }

        object IClientMessageInspector.BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            // Threads whose identity name is empty send no user header.
            if (!(String.IsNullOrEmpty(Thread.CurrentPrincipal.Identity.Name)))
            {
                UserSoapHeader header = new UserSoapHeader();
                header.Token = Thread.CurrentPrincipal.Identity.Name;
                header.Lan = Thread.CurrentThread.CurrentUICulture.Name;
                request.Headers.Add(header);
            }

            // No correlation state is needed, and AfterReceiveReply ignores it.
            return null;
        }

        #endregion
    }
}
