namespace GALBERIX.Monitoring.Utility.StatusMonitor
{
    using System;

    /// <summary>
    /// 描述被监控对象状态变化的参数。
    /// </summary>
    /// <typeparam name="T">被监控对象的类型。</typeparam>
    public class StatusChangedArgs<T> : EventArgs
    {
        /// <summary>
        /// 获取或设置变化对象。
        /// </summary>
        public T Target { get; set; }

        /// <summary>
        /// 获取或设置状态变化时间。
        /// </summary>
        public DateTime ChangedTime { get; set; }

        /// <summary>
        /// 获取或设置前一种状态。
        /// </summary>
        public ObjectStatus OrginalStatus { get; set; }

        /// <summary>
        /// 获取或设置当前状态。
        /// </summary>
        public ObjectStatus CurrentStatus { get; set; }

        /// <summary>
        /// 获取或设置是否为可恢复的状态。
        /// </summary>
        public bool IsRecoverInCrashDelayTime { get; set; }
    }
}
