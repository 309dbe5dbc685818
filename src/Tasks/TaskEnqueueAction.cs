namespace GALBERIX.Monitoring.Utility.Tasks
{
    /// <summary>
    /// Describe the enqueue action.
    /// </summary>
    public enum TaskEnqueueAction
    {
        /// <summary>
        /// Simply enqueue the task.
        /// </summary>
        EnqueueDirectly = 0,

        /// <summary>
        /// If the task exists in the queue just do nothing, otherwise
        /// enqueue the task after the last task existing in the queue.
        /// </summary>
        AfterIfQueued = 1,

        /// <summary>
        /// If the task exists in the queue just do nothing, otherwise
        /// enqueue the task before the first task existing in the queue.
        /// </summary>
        BeforeIfQueued = 2,

        /// <summary>
        /// If the task exists in the queue, replace it;
        /// If not exists, enqueue the task directly.
        /// </summary>
        ReplaceIfQueued = 10,

        /// <summary>
        /// If the task exists in the queue, do nothing, otherwise
        /// enqueue it directly.
        /// </summary>
        KeepIfQueued = 11,

        /// <summary>
        /// Remove existing tasks if queued, if not exists,
        /// enqueue it directly.
        /// </summary>
        KeepNoneIfQueued = 12
    }
}
