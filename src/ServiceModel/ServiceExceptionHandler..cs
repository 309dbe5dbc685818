/*
 * Exception raised on the client for an error a service reported in its reply, carrying that
 * error's message and SoapExceptionType.
 */
using System;

namespace GALBERIX.Monitoring.Utility.ServiceModel
{
    [Serializable]
    public class ServiceException : Exception
    {
        public ServiceException() { }

        public ServiceException(string msg) : base(msg) { }

        public ServiceException(string msg, SoapExceptionType type)
            : base(msg)
        {
            ExceptionType = type;
        }

        public SoapExceptionType ExceptionType { get; set; }
    }
}
