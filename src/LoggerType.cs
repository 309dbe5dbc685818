namespace GALBERIX.Monitoring.Utility
{
    /// <summary>
    /// Values are explicit and several names look alike but stay distinct: ApplicationServer (1)
    /// and AppServer (8), RealtimeSystem (7) and RealtimeExplorer (12). Renumbering or merging them
    /// changes the integer that any caller stores or compares.
    /// </summary>
    public enum LoggerType
    {
        /// <summary>
        /// Zero is the enum default, so an unset LoggerType reads as Unknown.
        /// </summary>
        Unknown = 0,    //未知服务
        /// <summary>
        /// ApplicationServer Log.
        /// </summary>
        ApplicationServer = 1,
        /// <summary>
        /// ASConsole Log.
        /// </summary>
        ASConsole = 2,
        /// <summary>
        /// WebServer Log.
        /// </summary>
        WebServer = 3,
        /// <summary>
        /// ConfigService Log.
        /// </summary>
        ConfigService = 4,
        /// <summary>
        /// ConfigurationTool Log.
        /// </summary>
        ConfigurationTool = 5,
        /// <summary>
        /// Report Log.
        /// </summary>
        Report = 6,
        /// <summary>
        /// Realtime Explorer Log.
        /// </summary>
        RealtimeSystem = 7,
        /// <summary>
        /// Application Server Log.
        /// </summary>
        AppServer = 8,
        /// <summary>
        /// Device and service control Log.
        /// </summary>
        DSController = 9,
        /// <summary>
        /// DataServer Log.
        /// </summary>
        DataServer = 10,
        /// <summary>
        /// Storage server log.
        /// </summary>
        StorageServer = 11,
        /// <summary>
        /// Realtime Explorer log
        /// </summary>
        RealtimeExplorer = 12,
        /// <summary>
        /// Config-Graphic log.
        /// </summary>
        ConfigGraphic = 13,
        /// <summary>
        /// Notification provider log.
        /// </summary>
        NotificationProvider = 14,
        /// <summary>
        /// Notification server log.
        /// </summary>
        NotificationServer = 15,
        /// <summary>
        /// Notification host log.
        /// </summary>
        NotificationHost = 16,
        /// <summary>
        /// Client log.
        /// </summary>
        Client = 17,
        /// <summary>
        /// Event management system
        /// </summary>
        EomsResourceSynServiceDaemon = 18,// Event management system
        /// <summary>
        /// ASProcess Log.
        /// </summary>
        ASProcess = 19,

        /// <summary>
        /// GTWebAppConsole Log.
        /// </summary>
        GtWebAppConsole = 20,

        /// <summary>
        /// SignalServiceHost Log.
        /// </summary>
        SignalServiceHost = 21,

        /// <summary>
        /// Permission Log.
        /// </summary>
        Permission = 22,

        /// <summary>
        /// DoorConfigCommand Log.
        /// </summary>
        DoorConfigCommand = 23

    }
}
