namespace GALBERIX.Monitoring.Utility.ServiceModel
{
    using System.ServiceModel;

    /// <summary>
    /// Provides services for managing WCF services.
    /// </summary>
    public interface IServiceManager
    {
        /// <summary>
        /// Start all WCF Services.
        /// </summary>
        void StartService();

        /// <summary>
        /// Stop all WCF Services.
        /// </summary>
        void StopService();

        /// <summary>
        /// Indicates whether all WCF Services have been started.
        /// </summary>
        bool Started { get; }
    }
}
