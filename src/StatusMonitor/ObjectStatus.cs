namespace GALBERIX.Monitoring.Utility.StatusMonitor
{
    /// <summary>
    /// 描述对象状态。
    /// </summary>
    public enum ObjectStatus
    {
        /// <summary>
        /// 未知对象
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// 对象崩溃
        /// </summary>
        Crash = 0,

        /// <summary>
        /// 正常系统
        /// </summary>
        Okay = 1,

        /// <summary>
        /// 对象故障
        /// </summary>
        Fault = 2
    }
}
