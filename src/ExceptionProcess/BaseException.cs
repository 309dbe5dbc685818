/*
 * Exception type carrying only a message, passed straight to the base Exception.
 */
namespace GALBERIX.Monitoring.Utility.ExceptionProcess
{
    using System;

    internal class BaseException : Exception
    {
        public BaseException(string message) : base(message)
        {
        }
    }
}
