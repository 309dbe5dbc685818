/*
 * Writes one info log line at each lifecycle step of a service host. ReadConfig first checks that
 * the applicationServer configuration section exists and then logs its root URL; Initialize,
 * Start, Stop and Dispose each log only their own name.
 */
using System.Configuration;
using GALBERIX.Monitoring.Utility;
using GALBERIX.Monitoring.Utility.Configurations;
using GALBERIX.Monitoring.Utility.Log;

namespace ConsoleHost
{
    /// <summary>
    /// A service host as a back-end service hands it to ConsoleMode: each step writes one log line.
    /// </summary>
    public class ExampleHost : IServiceHost
    {
        private readonly Logger m_Logger = LogManager.GetLogger(LoggerType.ApplicationServer);

        public void ReadConfig()
        {
            ApplicationServerConfiguration config = ApplicationServerConfiguration.Instance;
            // A null instance and a section absent from the file are both treated as missing.
            // IsPresent is false when the section is not written in the configuration file, and
            // the throw stops the host before RootUrl is read.
            if (config == null || !config.ElementInformation.IsPresent)
            {
                throw new ConfigurationErrorsException("The applicationServer section is missing from the configuration file.");
            }
            m_Logger.InfoFormat("ReadConfig: root URL {0}", config.RootUrl);
        }

        public void Initialize()
        {
            m_Logger.Info("Initialize");
        }

        public void Start()
        {
            m_Logger.Info("Start");
        }

        public void Stop()
        {
            m_Logger.Info("Stop");
        }

        public void Dispose()
        {
            m_Logger.Info("Dispose");
        }
    }
}
