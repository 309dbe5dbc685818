using GALBERIX.Monitoring.Utility.Log;

namespace GALBERIX.Monitoring.Utility.ExceptionProcess
{
    /// <summary>
    /// Throws and logs on behalf of ExceptionManager.
    /// </summary>
    internal static class ExceptionHandler
    {
        /// <summary>
        /// Throws a BaseException with the message.
        /// </summary>
        public static void ThrowMessage(string message)
        {
            throw new BaseException(message);
        }

        /// <summary>
        /// Writes the formatted message as an error to the logger of the log type.
        /// </summary>
        public static void SaveLog(LoggerType logType, string message, params object[] args)
        {
            LogManager.GetLogger(logType).ErrorFormat(message, args);
        }
    }
}
