/*
 * Exception type derived from SystemException that carries no extra data; its three constructors
 * only pass the message and inner exception to the base class.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Security;

namespace GALBERIX.Monitoring.Utility.Security
{
    public class UnauthenticatedExeception : System.SystemException
    {
        public UnauthenticatedExeception()
            : base()
        {
        }

        public UnauthenticatedExeception(string message)
            : base(message)
        {
        }

        public UnauthenticatedExeception(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
