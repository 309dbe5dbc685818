/*
 * Holds process-wide CCR dispatchers: a general pool built on first access and sized from the
 * threadCount app setting, a name-keyed dictionary that callers fill themselves, and a pool for
 * work done after a service has been obtained. UseGlobalThread reads the globalthread setting on
 * every access instead of caching it. Dispose releases the dictionary entries and then whichever
 * of the two lazily built dispatchers exist. It clears neither the dictionary nor the fields, so a
 * later access to Dispatcher or ActiveObjectProviderDispatcher returns the same, already disposed,
 * instance.
 */
using System.Collections.Generic;
using System.Configuration;
using Microsoft.Ccr.Core;
using System.Threading;

namespace GALBERIX.Monitoring.Utility.Ccr
{
    public static class GlobalDispatcher
    {
        /// <summary>
        /// Thread count for the global dispatcher when threadCount cannot be used.
        /// </summary>
        public const int DEFAULT_THREAD_COUNT = 20;

        /// <summary>
        /// 是否使用全局线程池
        /// </summary>
        public static bool UseGlobalThread
        {
            get
            {
                // bool.Parse accepts only true or false, in any letter case, so values such as yes
                // or 1 throw and are caught as false.
                string useGBThreadValue = ConfigurationSettings.AppSettings["globalthread"];
                bool bUseGBThread = false;
                if (!string.IsNullOrEmpty(useGBThreadValue))
                {
                    try
                    {
                        bUseGBThread = bool.Parse(useGBThreadValue);
                    }
                    catch
                    {
                        bUseGBThread = false;
                    }
                }
                else
                {
                    return false;
                }

                return bUseGBThread;
            }
        }

        private static Dispatcher m_globalDispatcher = null;
        /// <summary>
        /// 全局线程池
        /// </summary>
        public static Dispatcher Dispatcher
        {
            get
            {
                // Built on first access and kept for the rest of the process; later changes to
                // threadCount have no effect.
                if (m_globalDispatcher == null)
                {
                    string threadCount = ConfigurationSettings.AppSettings["threadCount"];
                    // A missing, empty or unparsable threadCount gives the default of 20 threads.
                    if (!string.IsNullOrEmpty(threadCount))
                    {
                        try
                        {
                            // For example, "8" gives an 8-thread dispatcher, while "99999999999"
                            // overflows int, throws, and the catch below gives the default count.
                            int count = int.Parse(threadCount);
                            m_globalDispatcher = new Dispatcher(count, "Golbal");
                        }
                        catch
                        {
                            m_globalDispatcher = new Dispatcher(DEFAULT_THREAD_COUNT, "Golbal");
                        }
                    }
                    else
                    {
                        m_globalDispatcher = new Dispatcher(DEFAULT_THREAD_COUNT, "Golbal");
                    }
                }
                return m_globalDispatcher;
            }
        }

        /// <summary>
        /// The field is readonly, but the dictionary itself is handed out through Dispatchers, so
        /// callers add and remove entries; Dispose disposes whatever it holds at that moment.
        /// </summary>
        private static readonly Dictionary<string, Dispatcher> m_dispatchers = new Dictionary<string, Dispatcher>();
        /// <summary>
        /// 线程池,以name为键值
        /// </summary>
        public static Dictionary<string, Dispatcher> Dispatchers
        {
            get
            {
                return m_dispatchers;
            }
        }

        private static Dispatcher m_activeObjectProviderDispatcher;
        /// <summary>
        /// 用来执行已经获取到服务后的操作
        /// </summary>
        public static Dispatcher ActiveObjectProviderDispatcher
        {
            get
            {
                if (m_activeObjectProviderDispatcher == null)
                {
                    // Uses background threads at normal priority, so these threads do not keep the
                    // process alive on their own.
                    m_activeObjectProviderDispatcher = new Dispatcher(0,
                        ThreadPriority.Normal,
                        DispatcherOptions.UseBackgroundThreads,
                        "ActiveObjectProviderDispatcher");
                }
                return m_activeObjectProviderDispatcher;
            }
        }

        public static void Dispose()
        {
            // Dictionary entries are disposed first, then the two fields, each only if it was ever
            // created.
            foreach (Dispatcher dp in m_dispatchers.Values)
            {
                dp.Dispose();
            }

            if (m_globalDispatcher != null)
            {
                m_globalDispatcher.Dispose();
            }

            if (m_activeObjectProviderDispatcher != null)
            {
                m_activeObjectProviderDispatcher.Dispose();
            }
        }
    }
}
