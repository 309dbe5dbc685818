using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using GALBERIX.Monitoring.Utility.ServiceModel;

namespace GALBERIX.Monitoring.Service.Core
{
    /// <summary>
    /// Endpoint behaviour of the WCF protocol: a client sends the user header and turns a service's
    /// error header into a ServiceException; a service reads the user header, validates the token
    /// and writes its errors into the error header.
    /// </summary>
    public class ServiceContractImpAttribute : Attribute, IEndpointBehavior
    {
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>
        /// Adds the client's message inspector.
        /// </summary>
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            clientRuntime.MessageInspectors.Add(new ClientMessageInspector());
        }

        /// <summary>
        /// Adds the service's message inspector and its error handler, made with the service's type.
        /// </summary>
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(new ServerMessageInspector());
            endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(new ServiceErrorHandler(endpointDispatcher.DispatchRuntime.Type));
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
