/*
 * Hands out one cached Logger wrapper per log4net logger name, so repeated requests for a name
 * return the same instance; the enum overload uses the LoggerType member name.
 */
using System.Collections.Generic;
using log4net.Config;
using Common.Logging;
using Common.Logging.Configuration;



namespace GALBERIX.Monitoring.Utility.Log
{
    public static class LogManager
    {
        private static Dictionary<string, Logger> loggers = new Dictionary<string, Logger>();

        public static Logger GetLogger(LoggerType logType)
        {
            var logTypeName = logType.ToString();
            return GetLogger(logTypeName);
        }

        public static Logger GetLogger(string logTypeName)
        {
            // The lock keeps concurrent first requests for one name from adding it twice.
            lock (loggers)
            {
                if (!loggers.ContainsKey(logTypeName))
                {
                    loggers.Add(logTypeName, new Logger(log4net.LogManager.GetLogger(logTypeName)));
                }

                return loggers[logTypeName];
            }
        }
    }
}
