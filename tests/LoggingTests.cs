/*
 * Tests the logging utilities against a log4net MemoryAppender. LogCapture configures log4net
 * once, and each test empties the appender with Take before acting, then reads back only the
 * events its own calls produced. The tests check logger names, levels and rendered messages from
 * LogManager, UtilityLog and ExceptionManager, and the exception text built from the resource
 * strings. A last test writes an entry through SysLogManager to the system event log and reads it
 * back.
 */
using System;
using System.Diagnostics;
using System.Linq;
using GALBERIX.Monitoring.Utility.Configurations;
using GALBERIX.Monitoring.Utility.ExceptionProcess;
using GALBERIX.Monitoring.Utility.Log;
using GALBERIX.Monitoring.Utility.MultiLanguage;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using Xunit;

namespace GALBERIX.Monitoring.Utility.Tests
{
    /// <summary>
    /// log4net set up as a caller would, writing to memory.
    /// </summary>
    internal static class LogCapture
    {
        /// <summary>
        /// Initialised once, the first time LogCapture is touched, so every test in the process
        /// shares this appender and log4net is configured only once.
        /// </summary>
        private static readonly MemoryAppender m_Appender = Configure();

        private static MemoryAppender Configure()
        {
            MemoryAppender appender = new MemoryAppender();
            BasicConfigurator.Configure(appender);
            return appender;
        }

        /// <summary>
        /// Returns the events buffered since the last call and clears the buffer. A Take before
        /// acting discards leftovers, and a Take afterwards returns just what the test logged.
        /// </summary>
        public static LoggingEvent[] Take()
        {
            LoggingEvent[] events = m_Appender.GetEvents();
            m_Appender.Clear();
            return events;
        }
    }

    public class LoggingTests
    {
        [Fact]
        public void MessagesReachLog4NetUnderTheLoggersName()
        {
            // Discards events left by earlier tests; without it the Select below would see extra
            // logger names.
            LogCapture.Take();
            LogManager.GetLogger(LoggerType.WebServer).InfoFormat("started {0}", 3);
            UtilityLog.Current.Warn("queue idle");

            LoggingEvent[] events = LogCapture.Take();
            // Events come back in the order they were logged, so index 0 is the InfoFormat call
            // and index 1 is the Warn.
            Assert.Equal(new[] { "WebServer", "Utility" }, events.Select(e => e.LoggerName));
            Assert.Equal("started 3", events[0].RenderedMessage);
            Assert.Equal(Level.Warn, events[1].Level);
        }

        [Fact]
        public void ExceptionManagerThrowsTheMessageAndLogsUnderTheLoggerType()
        {
            // ProcessException is expected to throw an exception that carries the outer message
            // but is not the FormatException itself.
            Exception thrown = Assert.ThrowsAny<Exception>(() => ExceptionManager.ProcessException(new FormatException("bad format", new Exception("inner"))));
            Assert.Equal("bad format", thrown.Message);
            Assert.IsNotType<FormatException>(thrown);

            LogCapture.Take();
            ExceptionManager.LogException(LoggerType.Report, "report {0} failed", "daily");
            // Single fails if LogException produced anything other than exactly one event.
            LoggingEvent logged = LogCapture.Take().Single();
            Assert.Equal("Report", logged.LoggerName);
            Assert.Equal(Level.Error, logged.Level);
            Assert.Equal("report daily failed", logged.RenderedMessage);
        }

        [Fact]
        public void ExceptionMessagesComeFromTheResourceText()
        {
            // The resource text must hold a {0} placeholder, which the message builders are
            // expected to fill with the exception description.
            Assert.Contains("{0}", MultiLanguageManager.Current["CommonExceptionMessage"]);

            Exception error = new InvalidOperationException("outer", new TimeoutException("slow"));
            string common = CustomExceptions.GetCommonExceptionMessage(error);
            // Each exception is expected to appear as Type:Message, and the inner exception is
            // expected to follow an InnerException marker.
            Assert.Contains("InvalidOperationException:outer", common);
            Assert.Contains("InnerException", common);
            Assert.Contains("TimeoutException:slow", common);

            string operation = CustomExceptions.GetOperationExceptionMessage(error, "Save", "7", "Room 1");
            Assert.Contains("Save", operation);
            Assert.Contains("Room 1", operation);
            Assert.Contains("TimeoutException:slow", operation);
        }

        [Fact]
        public void SystemEventLogEntryIsReadBack()
        {
            // A fresh GUID makes the message unique, so the match below cannot hit an entry from
            // an earlier run.
            string message = "utility test " + Guid.NewGuid();
            EventLog logger = SysLogManager.GetLogger("GalberixUtilityTests");
            logger.WriteEntry(message);

            // LogNameFromSourceName on the local machine (".") finds the log the source writes to,
            // so the entries are read from that same log.
            EventLog log = new EventLog(EventLog.LogNameFromSourceName("GalberixUtilityTests", "."));
            Assert.Contains(log.Entries.Cast<EventLogEntry>(), e => e.Message == message);
        }
    }
}
