/*
 * Central exception helpers that forward to ExceptionHandler. ProcessException hands the
 * exception's Message to ExceptionHandler.ThrowMessage, and LogException passes a typed, formatted
 * log entry to ExceptionHandler.SaveLog.
 */
using System;

namespace GALBERIX.Monitoring.Utility.ExceptionProcess
{
    public class ExceptionManager
    {
        public static void ProcessException(Exception e)
        {
            // e must not be null, since its InnerException is read before anything else.
            for (Exception inner = e.InnerException; inner != null; inner = inner.InnerException)
            {
            }

            if (e is DivideByZeroException)
            {
                ExceptionHandler.ThrowMessage(e.Message);
            }
            else if (e is FormatException)
            {
                ExceptionHandler.ThrowMessage(e.Message);
            }
            else
            {
                ExceptionHandler.ThrowMessage(e.Message);
            }
        }

        public static void LogException(LoggerType logType, string message, params object[] args)
        {
            ExceptionHandler.SaveLog(logType, message, args);
        }
    }
}
