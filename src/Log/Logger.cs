/*
 * Thin wrapper around the log4net ILog passed to its constructor. Each level's plain, exception
 * and format call goes to that ILog unchanged, so the log4net configuration decides level
 * filtering and output. A null ILog is stored as given and only fails when a method is first
 * called.
 */
using System;

using log4net;

namespace GALBERIX.Monitoring.Utility.Log
{
    public class Logger
    {
        private ILog m_log;
        public Logger(ILog log)
        {
            this.m_log = log;
        }

        public void Debug(object message)
        { m_log.Debug(message); }


        public void Info(object message)
        { m_log.Info(message); }


        public void Warn(object message)
        { m_log.Warn(message); }


        public void Error(object message)
        { m_log.Error(message); }

        /// <summary>
        /// Only Error has an overload that passes an exception on to log4net.
        /// </summary>
        public void Error(object message, Exception ex)
        { m_log.Error(message, ex); }


        public void Fatal(object message)
        { m_log.Fatal(message); }


        /// <summary>
        /// The Format methods hand the message and args straight to log4net's format variants,
        /// which fill string.Format placeholders such as {0}.
        /// </summary>
        public void DebugFormat(string message, params object[] args)
        { m_log.DebugFormat(message, args); }


        public void InfoFormat(string message, params object[] args)
        { m_log.InfoFormat(message, args); }


        public void WarnFormat(string message, params object[] args)
        { m_log.WarnFormat(message, args); }


        public void ErrorFormat(string message, params object[] args)
        { m_log.ErrorFormat(message, args); }


        public void FatalFormat(string message, params object[] args)
        { m_log.FatalFormat(message, args); }
    }
}
