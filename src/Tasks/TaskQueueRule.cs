namespace GALBERIX.Monitoring.Utility.Tasks
{
    /// <summary>
    /// Queue name generator rule.
    /// </summary>
    public enum TaskQueueRule
    {
        /// <summary>
        /// Zero is the enum default, so an unset rule puts all tasks in one queue.
        /// </summary>
        AllInOneQueue = 0, // Queue all tasks in one queue.
        PerTypeInOneQueue = 1 // One queue for one task type.
    }
}
