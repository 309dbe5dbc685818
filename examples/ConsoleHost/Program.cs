using GALBERIX.Monitoring.Utility;
using log4net.Config;

namespace ConsoleHost
{
    /// <summary>
    /// Runs the example host in the console.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            XmlConfigurator.Configure();
            new ConsoleMode<ExampleHost>().Run();
        }
    }
}
