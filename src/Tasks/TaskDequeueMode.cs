namespace GALBERIX.Monitoring.Utility.Tasks
{
    /// <summary>
    /// Describe the dequeue mode.
    /// </summary>
    public enum TaskDequeueMode
    {
        /// <summary>
        /// Dequeue by FIFO. The next item will be the one added first.
        /// </summary>
        FIFO = 0,    // first in first out
        /// <summary>
        /// Dequeue by LIFO. The next item will be the one added last.
        /// </summary>
        LIFO = 1 // last in first out
    }
}
