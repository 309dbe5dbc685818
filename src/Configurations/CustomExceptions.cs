/*
 * Builds log messages for exceptions and failed operations from localized templates fetched from
 * MultiLanguageManager.Current by key, filling them with the exception type and message, the stack
 * trace and, for operations, the operation, id and location.
 */
using System;
using GALBERIX.Monitoring.Utility.MultiLanguage;

namespace GALBERIX.Monitoring.Utility.Configurations
{
    public static class CustomExceptions
    {
        public static string GetCommonExceptionMessage(Exception e)
        {
            string commonMessage = MultiLanguageManager.Current["CommonExceptionMessage"];
            string exceptionMessage = e.GetType().Name + ":" + e.Message;
            string message = string.Format(commonMessage, exceptionMessage, e.StackTrace);
            if (e.InnerException != null)
            {
                // Each inner exception is formatted with the common template and appended under an
                // InnerException heading, recursing down the whole chain, so an error wrapping one
                // inner error yields two formatted blocks.
                message = string.Format("{0} \r\n InnerException:\r\n{1}", message, GetCommonExceptionMessage(e.InnerException));
            }
            return message;
        }

        public static string GetOperationExceptionMessage(Exception e, string operation, string id, string location)
        {
            string commonMessage = MultiLanguageManager.Current["OperationExceptionMessage"];
            string exceptionMessage = e.GetType().Name + ":" + e.Message;
            string message = string.Format(commonMessage, operation, id, location, exceptionMessage, e.StackTrace);
            if (e.InnerException != null)
            {
                message = string.Format("{0} \r\n InnerException:\r\n{1}", message, GetCommonExceptionMessage(e.InnerException));
            }
            return message;
        }

        public static string GetOperationErrorMessage(string reason, string operation, string id, string location)
        {
            string commonMessage = MultiLanguageManager.Current["OperationExceptionMessage"];
            // With no exception to read, the reason fills the message slot and
            // Environment.StackTrace supplies the stack at the point of this call.
            return string.Format(commonMessage, operation, id, location, reason, Environment.StackTrace);
        }
    }
}
