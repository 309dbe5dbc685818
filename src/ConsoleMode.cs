/*
 * Runs a service host interactively from a console window. It creates TApplication, then calls
 * ReadConfig, Initialize and Start in that order, and loops on key presses to start, stop or exit.
 * If config or initialization throws, it prints the message, waits for a key, disposes the host
 * and returns without starting.
 */
using System;

namespace GALBERIX.Monitoring.Utility
{
    /// <summary>
    /// TApplication needs a public parameterless constructor, or Activator throws from the
    /// ConsoleMode constructor.
    /// </summary>
    public sealed class ConsoleMode<TApplication> where TApplication : IServiceHost
    {
        /// <summary>
        /// 服务宿主
        /// </summary>
        public IServiceHost ServiceHost { get; private set; } 
        /// <summary>
        /// 是否正在运行
        /// </summary>
        public bool Running { get;  set; }

        /// <summary>
        /// 控制台模式
        /// </summary>
        public ConsoleMode()
        {
            // The instance is built through reflection with no arguments and kept only as
            // IServiceHost.
            ServiceHost =(IServiceHost)(TApplication)Activator.CreateInstance(typeof(TApplication));
        }

        /// <summary>
        /// 运行
        /// </summary>
        public void Run()
        {
            Console.ForegroundColor = ConsoleColor.Green;

            try
            {
                // Initialize is reached only if configuration loads without throwing.
                ServiceHost.ReadConfig();
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.Message);
                // ReadKey(true) keeps the window open until a key is pressed and does not echo
                // that key.
                Console.ReadKey(true);
                ServiceHost.Dispose();
                return;
            }

            try
            {
                // Both catch branches below handle a failure the same way: print the message, wait
                // for a key, dispose and return.
                ServiceHost.Initialize();
            }
            catch (ArgumentException exc)
            {                
                Console.WriteLine("Initialize: {0}", exc.Message);
                Console.ReadKey(true);
                ServiceHost.Dispose();
                return;
            }
            catch (Exception exc)
            {
                Console.WriteLine("Initialize: {0}", exc.Message);
                Console.ReadKey(true);
                ServiceHost.Dispose();
                return;
            }
            ServiceHost.Start();
            Running = true;

            // Running has a public setter, but ReadKey blocks, so setting it to false from
            // elsewhere ends the loop only after the next key press.
            while (Running)
            {
                Console.WriteLine("Esc: Exit, S: Start, T: Stop, I: Show Information");
                ConsoleKeyInfo info = Console.ReadKey(true);
                switch (info.Key)
                {
                    case ConsoleKey.S:
                        ServiceHost.Start();
                        break;
                    case ConsoleKey.T:
                        ServiceHost.Stop();
                        break;
                    // Escape stops the host, disposes it and leaves the loop. Any other unlisted
                    // key just prints the prompt again.
                    case ConsoleKey.Escape:
                        ServiceHost.Stop();
                        ServiceHost.Dispose();
                        this.Running = false;
                        break;
                }
            }
        }
    }
}
