/*
 * Declares a parameterless Action delegate and IServiceHost, a disposable contract for reading
 * configuration, initializing, starting and stopping a service.
 */
namespace GALBERIX.Monitoring.Utility
{
    using System;
    using System.Security.Policy;
    using System.Security.Permissions;

    public delegate void Action();

    public interface IServiceHost : IDisposable
    {
        void ReadConfig();
        void Initialize();
        void Start();
        void Stop();
    }
}
