namespace GALBERIX.Monitoring.Utility.Tasks
{
    /// <summary>
    /// Specifies the current status of this task.
    /// </summary>
    public enum TaskStatus
    {
        /// <summary>
        /// Specifies that a task has been initialized.
        /// </summary>
        Created = 1,

        /// <summary>
        /// Specifies that the task has been queued.
        /// </summary>
        WaitingToRun = 10,

        /// <summary>
        /// Specifies that the task is running.
        /// </summary>
        Running = 20,

        /// <summary>
        /// The task is crashed, re-run it later.
        /// </summary>
        Retrying = 21,

        /// <summary>
        /// Specifies that the task has finished executing.
        /// </summary>
        RanToCompletion = 30,

        /// <summary>
        /// Specifies that the task has been canceled.
        /// </summary>
        Canceled = 31,

        /// <summary>
        /// Specifies that the task is invalid. Invalid tasks have been
        /// retried many times.
        /// </summary>
        Invalid = 32,

        /// <summary>
        /// Specifies that the task cast away.
        /// </summary>
        CastAway = 33
    }
}
