/*
 * WCF error handler that logs service exceptions through the application server logger and
 * attaches the error to the outgoing fault as a SOAP header.
 */
using System;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using GALBERIX.Monitoring.Utility.Configurations;
using System.ServiceModel;
using GALBERIX.Monitoring.Utility;

namespace GALBERIX.Monitoring.Utility.ServiceModel
{
    public class ServiceErrorHandler : IErrorHandler
    {
        private Log.Logger m_Logger = Log.LogManager.GetLogger(LoggerType.ApplicationServer);
        private Type m_ServiceType;

        public ServiceErrorHandler(Type serviceType)
        {
            m_ServiceType = serviceType;
        }

        #region Hanlde fault
        /// <summary>
        /// Every exception except TokenInvalidCountOverFlowException is logged with its inner
        /// chain; returning true tells WCF the error is handled, so the session and instance
        /// context are not aborted.
        /// </summary>
        bool IErrorHandler.HandleError( Exception error )
        {
            if ( !(error is TokenInvalidCountOverFlowException ) )
            {
                string message = CustomExceptions.GetCommonExceptionMessage(error);
                m_Logger.Error(message);   
            }
            return true;
        }
        
        #endregion

        void IErrorHandler.ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            // WCF calls ProvideFault before HandleError; when no fault message exists yet, one is
            // created with the request's message version before ExceptionSoapHeader.WriteHeader
            // adds the error to it.
            if (fault == null)
            {
                fault = Message.CreateMessage(version, "GALBERIX Service Access Error.");
            }

            ExceptionSoapHeader.WriteHeader(fault, error);
        }
    }
}
