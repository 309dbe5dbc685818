/*
 * Tests the WCF service-model utilities against EchoService, which the EchoHost fixture hosts once
 * for the whole class on HTTP and TCP endpoints. Both endpoints carry ServiceContractImpAttribute.
 * Clients come from ServiceClientHelper, ChannelPool or a configured ChannelFactory. AsUser sets
 * the thread principal for a single call, and the tests expect that name to travel as the token;
 * the service accepts the call only when UserCacheManager holds a user with that token.
 * EchoService.Calls counts the calls that reached the service, which tells a refused call from one
 * that ran.
 */
using System;
using System.Security.Principal;
using System.ServiceModel;
using System.Threading;
using GALBERIX.Monitoring.Service.Core;
using GALBERIX.Monitoring.Utility.Security;
using GALBERIX.Monitoring.Utility.ServiceModel;
using Xunit;

namespace GALBERIX.Monitoring.Utility.Tests
{
    [ServiceContract]
    public interface IEchoService
    {
        [OperationContract]
        string WhoAmI();

        /// <summary>
        /// Shares its SOAP action with ILoginService.Login. The tests call it outside AsUser and
        /// expect "welcome".
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/IAuthorityService/Login", ReplyAction = "*")]
        string Login();

        [OperationContract]
        void Fail(string message);
    }

    [ServiceContract]
    public interface ILoginService
    {
        [OperationContract(Action = "http://tempuri.org/IAuthorityService/Login", ReplyAction = "*")]
        string Login();
    }

    public class EchoService : IEchoService
    {
        /// <summary>
        /// Static and incremented atomically, because service calls run on WCF threads while the
        /// tests read the value on their own.
        /// </summary>
        public static int Calls;

        public string WhoAmI()
        {
            Interlocked.Increment(ref Calls);
            // Returns the principal name seen on the service side, which the tests compare with
            // the token that was sent.
            return Thread.CurrentPrincipal.Identity.Name;
        }

        public string Login()
        {
            return "welcome";
        }

        public void Fail(string message)
        {
            // Thrown on the service side; ServiceErrorsArriveAsServiceException expects it to
            // reach the client as a ServiceException of type UnAuthorized with the same message.
            throw new UnauthorizedAccessException(message);
        }
    }

    /// <summary>
    /// Hosts EchoService on 127.0.0.1 over BasicHttpBinding and NetTcpBinding, with the protocol's
    /// behaviour on both endpoints.
    /// </summary>
    public sealed class EchoHost : IDisposable
    {
        /// <summary>
        /// Fixed loopback ports that must be free when the fixture opens the host.
        /// </summary>
        public const string HttpUrl = "http://127.0.0.1:18231/echo";
        public const string TcpUrl = "net.tcp://127.0.0.1:18232/echo";
        private readonly ServiceHost m_Host = new ServiceHost(typeof(EchoService));

        public EchoHost()
        {
            // Each endpoint gets its own ServiceContractImpAttribute instance as an endpoint
            // behaviour.
            m_Host.AddServiceEndpoint(typeof(IEchoService), new BasicHttpBinding(), HttpUrl).Behaviors.Add(new ServiceContractImpAttribute());
            m_Host.AddServiceEndpoint(typeof(IEchoService), new NetTcpBinding(SecurityMode.None), TcpUrl).Behaviors.Add(new ServiceContractImpAttribute());
            // Opened in the constructor, so both endpoints are listening before any test in the
            // class runs; Dispose closes them after the last test.
            m_Host.Open();
        }

        public void Dispose()
        {
            m_Host.Close();
        }
    }

    /// <summary>
    /// IClassFixture makes xUnit create one EchoHost for all the tests in this class and dispose it
    /// after them.
    /// </summary>
    public class ServiceModelTests : IClassFixture<EchoHost>
    {
        private static T AsUser<T>(string name, Func<T> call)
        {
            // The previous principal is restored in finally, so a failing call does not leave the
            // test thread signed in as someone else.
            IPrincipal original = Thread.CurrentPrincipal;
            Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity(name), new string[0]);
            try
            {
                return call();
            }
            finally
            {
                Thread.CurrentPrincipal = original;
            }
        }

        [Fact]
        public void TokenHeaderReachesTheServicesPrincipal()
        {
            UserCacheManager.Instance.AddUser(new UserOnline { Token = "alice", LogonId = "alice" });
            IEchoService client = ServiceClientHelper.GetClientWithToken<IEchoService>();

            // The token is the principal name at the time of the call, so alice must be in the
            // user cache before the call is made.
            Assert.Equal("alice", AsUser("alice", () => client.WhoAmI()));
        }

        [Fact]
        public void UnknownTokensAreRefusedUntilTheUserIsOnline()
        {
            IEchoService client = ServiceClientHelper.GetClientWithToken<IEchoService>();
            // Read before the refused call, so the check below shows the call never reached
            // EchoService.
            int calls = EchoService.Calls;

            // Mono's dispatcher does not hand an inspector's exception to the error handlers, so
            // the refused call fails without the ServiceException that .NET would carry back.
            Assert.ThrowsAny<Exception>(() => AsUser("mallory", () => client.WhoAmI()));
            Assert.Equal(calls, EchoService.Calls);

            UserCacheManager.Instance.AddUser(new UserOnline { Token = "mallory", LogonId = "mallory" });
            // The same client works once mallory is online, so refusal depends on the cache at
            // call time and not on the channel.
            Assert.Equal("mallory", AsUser("mallory", () => client.WhoAmI()));
            Assert.Equal("welcome", client.Login());
        }

        [Fact]
        public void ServiceErrorsArriveAsServiceException()
        {
            UserCacheManager.Instance.AddUser(new UserOnline { Token = "carol", LogonId = "carol" });
            IEchoService client = ServiceClientHelper.GetClientWithToken<IEchoService>();

            // The lambda returns 0 only so that it fits AsUser's Func<T>.
            ServiceException error = Assert.Throws<ServiceException>(() => AsUser("carol", () => { client.Fail("no access"); return 0; }));
            Assert.Equal("no access", error.Message);
            Assert.Equal(SoapExceptionType.UnAuthorized, error.ExceptionType);
        }

        [Fact]
        public void ClientHelpersAndChannelPoolReachTheService()
        {
            Assert.Equal("welcome", ServiceClientHelper.GetClientService<IEchoService>().Login());
            // The overload taking 1 and TcpUrl is expected to reach the service over the net.tcp
            // endpoint.
            Assert.Equal("welcome", ServiceClientHelper.GetClientService<IEchoService>(1, EchoHost.TcpUrl).Login());

            IEchoService first = ChannelPool.Pop<IEchoService>(ProtocolType.BasicHttpBinding, EchoHost.HttpUrl);
            Assert.Equal("welcome", first.Login());
            // Push hands the channel back to the pool, and the next Pop for the same contract,
            // protocol and url must again yield a working channel.
            ChannelPool.Push((ICommunicationObject)first);
            IEchoService second = ChannelPool.Pop<IEchoService>(ProtocolType.BasicHttpBinding, EchoHost.HttpUrl);
            Assert.Equal("welcome", second.Login());
            ChannelPool.Push((ICommunicationObject)second);

            // Another contract on the same protocol and url gets a factory of its own.
            ILoginService login = ChannelPool.Pop<ILoginService>(ProtocolType.BasicHttpBinding, EchoHost.HttpUrl);
            Assert.Equal("welcome", login.Login());
            ChannelPool.Push((ICommunicationObject)login);
        }

        [Fact]
        public void ConfiguredBehaviourExtensionSendsTheToken()
        {
            UserCacheManager.Instance.AddUser(new UserOnline { Token = "dave", LogonId = "dave" });
            // The "*" name takes the client endpoint from the configuration file. Its behaviour
            // extension must send the token for WhoAmI to return dave.
            ChannelFactory<IEchoService> factory = new ChannelFactory<IEchoService>("*");

            Assert.Equal("dave", AsUser("dave", () => factory.CreateChannel().WhoAmI()));
        }
    }
}
