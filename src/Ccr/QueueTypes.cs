namespace GALBERIX.Monitoring.Utility.Ccr
{
    using log4net;
    using Microsoft.Ccr.Core;
    using System;

    /// <summary>
    /// Interface to queue.
    /// </summary>
    /// <typeparam name="T">The item type.</typeparam>
    public interface IQueue<T> : IReport, IDisposable
    {
        /// <summary>
        /// Push the item to the queue.
        /// </summary>
        /// <param name="value">The item type.</param>
        void Push(T value);

        /// <summary>
        /// Activate the queue so the empty queue
        /// will block on the port.
        /// </summary>
        void Activate();

        /// <summary>
        /// Exclusive counterpart of Activate. IReport documents that MaximumSchedulingRate and
        /// MaximumQueueDepth throw under ExclusiveTaskExecution, so a queue activated this way
        /// should not have those rate-limit setters called. Activate is documented to make an empty
        /// queue block on the port, and PrepareDispose takes its timeout in milliseconds.
        /// </summary>
        void ActivateExclusive();

        /// <summary>
        /// Suspend the queue.
        /// </summary>
        void Suspend();

        /// <summary>
        /// Resume the queue.
        /// </summary>
        void Resume();

        /// <summary>
        /// Prepare to dispose the queue.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="timeout">The time out time in millionseconds.</param>
        void PrepareDispose(ILog logger, int timeout);
    }

    /// <summary>
    /// Provide some queue properties for verifying
    /// and performance report.
    /// </summary>
    public interface IReport
    {
        /// <summary>
        /// Get the item count on the port.
        /// </summary>
        int PortItemCount { get; }

        /// <summary>
        /// Get the item count in the queue.
        /// </summary>
        int QueueItemCount { get; }

        /// <summary>
        /// Get the task execution policy of the queue.
        /// </summary>
        TaskExecutionPolicy ExecutionPolicy { get; }

        /// <summary>
        /// Get the current scheduling rate.
        /// </summary>
        double CurrentSchedulingRate { get; }

        /// <summary>
        /// Get the current scheduling velocity.
        /// </summary>
        double CurrentSchedulingVelocity { get; }

        /// <summary>
        /// Get or set the port schedule rate limit.
        /// Would throw exceptions when the excecution policy is ExclusiveTaskExecution.
        /// </summary>
        double MaximumSchedulingRate { get; set; }

        /// <summary>
        /// Get or set the maximum queue depth for port under schedule rate limit.
        /// Would throw exceptions when the excecution policy is ExclusiveTaskExecution.
        /// </summary>
        int MaximumQueueDepth { get; set; }
    }
}
