/*
 * Hands out one EventLog writer per event source name, first registering the source, in a log
 * named after it with Log appended, if the machine does not have it yet.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace GALBERIX.Monitoring.Utility.Log
{
    public static class SysLogManager
    {
        /// <summary>
        /// Read and written only under its own lock.
        /// </summary>
        private static Dictionary<string, EventLog> m_loggers = new Dictionary<string, EventLog>();

        public static EventLog GetLogger(string eventSourceName)
        {
            if (!EventLog.SourceExists(eventSourceName))
            {
                EventLog.CreateEventSource(eventSourceName, eventSourceName + "Log");
            }

            EventLog logger = null;

            // The lock makes the check and the add one step, so concurrent callers for the same
            // name get the same cached EventLog.
            lock (m_loggers)
            {
                if (!m_loggers.TryGetValue(eventSourceName, out logger))
                {
                    logger = new EventLog();
                    logger.Source = eventSourceName;
                    m_loggers.Add(eventSourceName, logger);
                }
            }
            return logger;
        }
    }
}
