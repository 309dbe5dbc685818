namespace GALBERIX.Monitoring.Utility.Tasks
{
    /// <summary>
    /// The worker queue.
    /// </summary>
    public interface ITaskQueue
    {
        /// <summary>
        /// Get the name of task queue;
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Get the enqueue action.
        /// </summary>
        TaskEnqueueAction EnqueueAction { get; }

        /// <summary>
        /// Get the dequeue mode.
        /// </summary>
        TaskDequeueMode DequeueMode { get; }

        /// <summary>
        /// Get the execution mode.
        /// </summary>
        TasksExecutionMode ExecutionMode { get; }

        /// <summary>
        /// Get or set the max retry count.
        /// </summary>
        int MaxRetryCount { get; set; }

        /// <summary>
        /// Try to add a task to the queue.
        /// </summary>
        /// <param name="task">Tasks.</param>
        /// <returns>Return true if add successfully, otherwise return false.</returns>
        bool TryAdd(TaskBase task);
    }
}
