/*
 * Hands out WCF client channels and keeps their ChannelFactory objects in a static dictionary of
 * stacks, keyed by contract type, protocol type and url. Pop locks the stack for its key and
 * reuses the pooled factory or builds one through ServiceClientHelper. It then creates a channel,
 * hooks Faulted so that a faulted channel is closed, and returns the factory to the stack only
 * while it is Opened. If channel creation throws, it falls back to
 * ServiceClientHelper.GetClientService and aborts the factory. Push does not pool channels; it
 * closes them.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using GALBERIX.Monitoring.Utility.Log;

namespace GALBERIX.Monitoring.Utility.ServiceModel
{
    /// <summary>
    /// 客户端Channel池
    /// </summary>
    /// <remarks>
    /// Stack 是后进先出
    /// </remarks>
    public class ChannelPool
    {
        /// <summary>
        /// 通道集合
        /// </summary>
        private  static Dictionary<string, Stack<ChannelFactory>> m_channels = new Dictionary<string, Stack<ChannelFactory>>();
        private static Logger m_logger;
        /// <summary>
        /// This string is used only as the lock around m_channels.
        /// </summary>
        private static string m_factoryLock = "factoryLock";
        static ChannelPool()
        {
            m_logger = LogManager.GetLogger(LoggerType.ApplicationServer);
        }

        /// <summary>
        /// 获取协议通道
        /// </summary>
        /// <typeparam name="TChannel">协议</typeparam>
        /// <param name="type">协议类型 1 Wcf(生产环境不建议使)，2Http(WebService),3 Tcp</param>
        /// <param name="url">Url 或路径</param>
        /// <returns></returns>
        public static TChannel Pop<TChannel>(int type, string url)
        {
            // The cast does not check the value, so an int outside the enum's members still passes
            // through.
            ProtocolType protocolType = (ProtocolType)type;
            return Pop<TChannel>(protocolType, url);
        }

        /// <summary>
        /// 获取协议通道
        /// </summary>
        /// <typeparam name="TChannel">协议</typeparam>
        /// <param name="type">协议类型，请参考 ProtocolType </param>
        /// <param name="url">Url 或路径</param>
        /// <returns></returns>
        public static TChannel Pop<TChannel>(ProtocolType type, string url)
        {
            #region Key

            // The key joins the contract's full name, the enum member name and the url with no
            // separator.
            string key = typeof(TChannel).FullName + type.ToString () + url;
       
            #endregion

            // Each key has its own stack, and locking that stack lets different keys proceed in
            // parallel.
            Stack<ChannelFactory> storage = GetChannelFactoryStorage(key);
            ChannelFactory<TChannel> factory;
            TChannel channel;
            lock (storage)
            {
                // Under this lock a call pops at most one factory and pushes at most one back, so
                // each stack holds at most one factory.
                if (storage.Count > 0)
                {
                    // The key holds the contract type, so the pooled factory is of this TChannel.
                    factory = (ChannelFactory<TChannel>)storage.Pop();
                }
                else
                {
                    factory = ServiceClientHelper.GetChannelFactory<TChannel>((int)type, url);
                }
               
                try
                {
                    //Create new channels.
                    channel = factory.CreateChannel();
                    ((ICommunicationObject)(object)channel).Faulted += new EventHandler(channel_Faulted);
                }
                catch (Exception exc)
                {
                    // The fallback channel gets no Faulted handler.
                    channel =ServiceClientHelper.GetClientService<TChannel>((int)type,url);
                    m_logger.ErrorFormat("Create Channel {0} error.Message:{1}", key,exc.ToString ());
                    // An aborted factory is not Opened, so the check below drops it from the pool.
                    factory.Abort();
                }

                // CreateChannel opens a fresh factory, so after a successful call the factory is
                // pooled again.
                if (factory.State == CommunicationState.Opened)
                {
                    storage.Push(factory);
                }
            }
            return channel;
        }

        /// <summary>
        /// Returning a channel closes and disposes it; only factories are reused.
        /// </summary>
        public static void Push(ICommunicationObject channel)
        {
            DisposeChannel(channel);
        }

        /// <summary>
        /// 获取协议通道存储
        /// </summary>
        /// <param name="key">获取Key</param>
        /// <returns></returns>
        private static Stack<ChannelFactory> GetChannelFactoryStorage(string key)
        {
            Stack<ChannelFactory> factoryStorage;
            lock (m_factoryLock)
            {
                if (!m_channels.ContainsKey(key))
                {
                    factoryStorage = new Stack<ChannelFactory>();
                    m_channels.Add(key, factoryStorage);
                }
                else
                {
                    factoryStorage = m_channels[key];
                }
            }
            return factoryStorage;
        }

        /// <summary>
        /// Faulted fires once a channel faults, and the handler tears it down.
        /// </summary>
        private static void channel_Faulted(object sender, EventArgs e)
        {
            ICommunicationObject channel = (ICommunicationObject)sender;
            DisposeChannel(channel);
        }

        private static void DisposeChannel(ICommunicationObject channel)
        {
            // Close is tried only on an Opened channel, with Abort if Close throws. Any other
            // state is aborted directly.
            if (channel.State == CommunicationState.Opened)
            {
                try
                {
                    channel.Close();
                }
                catch(Exception)
                {
                    channel.Abort();
                }
            }
            else
            {
                channel.Abort();
            }

            // Channels that also implement IClientChannel are disposed after being closed or
            // aborted.
            if (channel is IClientChannel && channel!=null)
            {
                ((IClientChannel)channel).Dispose();
            }
        }
    }
}
