namespace GALBERIX.Monitoring.Utility.Tasks
{
    /// <summary>
    /// Describe task queue execution mode.
    /// </summary>
    public enum TasksExecutionMode
    {
        /// <summary>
        /// Serial execute tasks in the queue. 
        /// </summary>
        Serial = 0,
        /// <summary>
        /// Parallel execute tasks in the queue.
        /// </summary>
        Parallel = 1
    }
}
