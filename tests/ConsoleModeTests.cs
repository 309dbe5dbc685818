/*
 * Runs ConsoleMode with a host whose ReadConfig throws a configuration error, then checks that the
 * error message reaches the console and that the host is disposed without being initialised,
 * started or stopped. Calls is static because the test passes ConsoleMode no host instance, so
 * shared state is the only way to see what happened to the host.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using Xunit;

namespace GALBERIX.Monitoring.Utility.Tests
{
    public class BrokenHost : IServiceHost
    {
        public static readonly List<string> Calls = new List<string>();

        public void ReadConfig()
        {
            Calls.Add("ReadConfig");
            // The host fails on the first step, so any later step appears in Calls only if
            // ConsoleMode goes on after the error.
            throw new ConfigurationErrorsException("section missing");
        }

        public void Initialize()
        {
            Calls.Add("Initialize");
        }

        public void Start()
        {
            Calls.Add("Start");
        }

        public void Stop()
        {
            Calls.Add("Stop");
        }

        public void Dispose()
        {
            Calls.Add("Dispose");
        }
    }

    public class ConsoleModeTests
    {
        [Fact]
        public void ConfigErrorShowsItsMessageAndDisposesTheHost()
        {
            TextWriter original = Console.Out;
            StringWriter output = new StringWriter();
            // Console output is captured to look for the message, and restoring it in finally
            // keeps later tests writing to the real console even if Run throws.
            Console.SetOut(output);
            try
            {
                new ConsoleMode<BrokenHost>().Run();
            }
            finally
            {
                Console.SetOut(original);
            }

            Assert.Contains("section missing", output.ToString());
            // Only ReadConfig and Dispose appear: the configuration error ends the run before
            // Initialize, Start or Stop.
            Assert.Equal(new[] { "ReadConfig", "Dispose" }, BrokenHost.Calls);
        }
    }
}
