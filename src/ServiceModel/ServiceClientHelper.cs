/*
 * Builds WCF client proxies and channel factories for contract T. The target comes either from a
 * binding type code and a URL, or from the first client endpoint in the executable's configuration
 * whose contract equals T's full name. GetBinding maps the type code through ProtocolType to a
 * named NetTcpBinding, NetMsmqBinding or BasicHttpBinding with larger message limits, and gives
 * null for an unknown code. The URL-based paths raise MaxItemsInObjectGraph on every operation,
 * while GetClientWithToken instead adds a ServiceContractImpAttribute behaviour to the endpoint.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.Configuration;
using System.ServiceModel.Description;
using GALBERIX.Monitoring.Service.Core;

namespace GALBERIX.Monitoring.Utility.ServiceModel
{
    public static class ServiceClientHelper
	{
		public static T GetClientService<T>(int bindingType, string url)
		{
            Binding binding = GetBinding(bindingType);

            // The binding configuration name here is chosen by GetBinding(int) from the type code.
            return GetClientService<T>(url, binding);
		}

        public static T GetClientService<T>(int bindingType,string bindingName, string url)
        {
            Binding binding = GetBinding(bindingType, bindingName);

            return GetClientService<T>(url, binding);
        }

        /// <summary>
        /// The behaviours are changed before CreateChannel, because creating a channel opens the
        /// factory, and its description can no longer be modified after that.
        /// </summary>
        public static T GetClientService<T>(string url, Binding binding)
        {
            EndpointAddress address = new EndpointAddress(url);
            ChannelFactory<T> clientChannelFactory = new ChannelFactory<T>(binding, address);

            foreach (OperationDescription op in clientChannelFactory.Endpoint.Contract.Operations)
            {
                // Reuses the operation's existing DataContractSerializer behaviour and adds one
                // only when there is none.
                DataContractSerializerOperationBehavior dataContractBehavior =
                    op.Behaviors.Find<DataContractSerializerOperationBehavior>() as DataContractSerializerOperationBehavior;
                if (dataContractBehavior == null)
                {
                    dataContractBehavior = new DataContractSerializerOperationBehavior(op);
                    op.Behaviors.Add(dataContractBehavior);
                }
                // int.MaxValue lifts the limit on how many objects one message's graph may hold.
                dataContractBehavior.MaxItemsInObjectGraph = int.MaxValue;
            }

            return clientChannelFactory.CreateChannel();
        }

        public static T GetClientWithToken<T>()
        {
            // Reads the executable's own configuration file without per-user settings.
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            ServiceModelSectionGroup group = ServiceModelSectionGroup.GetSectionGroup(config);
            ChannelEndpointElement endpoint = null;
            foreach (ChannelEndpointElement element in group.Client.Endpoints)
            {
                // Compares with typeof(T).ToString(), the namespace-qualified name, so the
                // contract attribute must be written that way; the first match wins.
                if (element.Contract == typeof(T).ToString())
                {
                    endpoint = element;
                    break;
                }
            }
            // With no matching endpoint or an empty address, the empty address is refused at once
            // with UriFormatException.
            if ((endpoint != null) && (endpoint.Address.AbsoluteUri != string.Empty))
            {
                ProtocolType protocol = ProtocolType.BasicHttpBinding;
                // Any binding other than netTcpBinding, for example wsHttpBinding, ends up as
                // BasicHttpBinding, because the variable starts with that value.
                switch (endpoint.Binding)
                {
                    case "basicHttpBinding":
                        protocol = ProtocolType.BasicHttpBinding;
                        break;
                    case "netTcpBinding":
                        protocol = ProtocolType.TCP;
                        break;
                }

                // Only the kind of binding comes from the endpoint; its settings come from the
                // fixed names in GetBinding(int), and the endpoint's bindingConfiguration is not
                // read.
                Binding binding = GetBinding((int)protocol);
                EndpointAddress address = new EndpointAddress(endpoint.Address.AbsoluteUri);

                ChannelFactory<T> clientChannelFactory = new ChannelFactory<T>(binding, address);

                // The Find check keeps the endpoint to a single instance of the behaviour.
                if (clientChannelFactory.Endpoint.Behaviors.Find<ServiceContractImpAttribute>() == null)
                {
                    clientChannelFactory.Endpoint.Behaviors.Add(new ServiceContractImpAttribute());
                }

                return clientChannelFactory.CreateChannel();
            }
            else
            {
                return ChannelFactory<T>.CreateChannel(GetBinding(1), new EndpointAddress(""));
            }
        }

        /// <summary>
        /// Applies the same serializer setup as GetClientService(url, binding), but returns the
        /// factory itself, so callers create channels and close the factory themselves.
        /// </summary>
        public static ChannelFactory<T> GetChannelFactory<T>(int type, string url)
        {
            Binding binding = GetBinding(type);
            EndpointAddress address = new EndpointAddress(url);
            ChannelFactory<T> clientChannelFactory = new ChannelFactory<T>(binding, address);
            foreach (OperationDescription op in clientChannelFactory.Endpoint.Contract.Operations)
            {
                DataContractSerializerOperationBehavior dataContractBehavior =
                    op.Behaviors.Find<DataContractSerializerOperationBehavior>() as DataContractSerializerOperationBehavior;
                if (dataContractBehavior == null)
                {
                    dataContractBehavior = new DataContractSerializerOperationBehavior(op);
                    op.Behaviors.Add(dataContractBehavior);
                }
                dataContractBehavior.MaxItemsInObjectGraph = int.MaxValue;
            }

            return clientChannelFactory;
        }

        public static T GetClientService<T>()
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            ServiceModelSectionGroup group = ServiceModelSectionGroup.GetSectionGroup(config);
            ChannelEndpointElement endpoint = null;
            foreach (ChannelEndpointElement element in group.Client.Endpoints)
            {
                if (element.Contract == typeof(T).ToString())
                {
                    endpoint = element;
                    break;
                }
            }
            if ((endpoint != null) && (endpoint.Address.AbsoluteUri != string.Empty))
            {
                ProtocolType protocol = ProtocolType.BasicHttpBinding;
                switch (endpoint.Binding)
                {
                    case "basicHttpBinding":
                        protocol = ProtocolType.BasicHttpBinding;
                        break;
                    case "netTcpBinding":
                        protocol = ProtocolType.TCP;
                        break;
                }
                // Goes through GetClientService(int, string), so this endpoint gets the
                // MaxItemsInObjectGraph setup rather than the token behaviour.
                return GetClientService<T>((int)protocol, endpoint.Address.AbsoluteUri);
            }
            else
            {
                return ChannelFactory<T>.CreateChannel(GetBinding(1), new EndpointAddress(""));
            }
        }

        public static Binding GetBinding(int type)
        {
            // A code that matches no branch keeps the empty name, and GetBinding(type, name) then
            // returns null for that code anyway.
            string bindingName = string.Empty;
            if (type == (int)ProtocolType.TCP)
            {
                bindingName = "tcpBinding";
            }
            else if (type == (int)ProtocolType.MSMQ)
            {
                bindingName = "msmq";
            }
            else if (type == (int)ProtocolType.BasicHttpBinding)
            {
                bindingName = "httpBinding";
            }

            return GetBinding(type, bindingName);
        }

        public static Binding GetBinding(int type, string bindingName)
        {
            if (type == (int)ProtocolType.TCP)
            {
                // The named constructor loads that binding section from configuration, so the
                // section tcpBinding, msmq or httpBinding must exist there when it is reached
                // through GetBinding(int).
                NetTcpBinding binding = new NetTcpBinding(bindingName);
                binding.MaxReceivedMessageSize = int.MaxValue;
                // A TimeSpan of 0 hours, 30 minutes and 0 seconds gives a 30-minute send and
                // receive timeout, which replaces any value set in configuration.
                TimeSpan timeout = new TimeSpan(0, 30, 0);
                binding.SendTimeout = timeout;
                binding.ReceiveTimeout = timeout;
                return binding;
            }
            else if (type == (int)ProtocolType.MSMQ)
            {
                NetMsmqBinding local = new NetMsmqBinding(bindingName);
                // Security is turned off and Active Directory lookup disabled in code, whatever
                // the named section says.
                local.Security.Mode = NetMsmqSecurityMode.None;
                local.UseActiveDirectory = false;
                return local;
            }
            else if (type == (int)ProtocolType.BasicHttpBinding)
            {
                BasicHttpBinding binding = new BasicHttpBinding(bindingName);
                binding.MaxReceivedMessageSize = int.MaxValue;
                return binding;
            }
            else
            {
                // Callers in this class pass the null binding on to ChannelFactory unchanged.
                return null;
            }
        }
	}
}
