/*
 * Wraps a function returning TResult, with or without a state object, as a TaskBase, and lets
 * callers block on Result until the task finishes. RunImpl stores the function's return value in
 * m_Result. Each constructor subscribes PulseResultReaders to StatusChanged, so any finished
 * status wakes the threads waiting in Result. Waiters sleep on m_ResultLock in three-second slices
 * and give up when a slice passes without the task finishing.
 */
namespace GALBERIX.Monitoring.Utility.Tasks
{
    using System;
    using System.Threading;

    /// <summary>
    /// Task with a TResult.
    /// </summary>
    /// <typeparam name="TResult">Return result type.</typeparam>
    public class Task<TResult> : TaskBase
    {
        private readonly object m_Operation;
        private TResult m_Result;
        private object m_ResultLock = new Object();

        public Task(Func<TResult> func)
        {
            this.m_Operation = func;
            this.StatusChanged += this.PulseResultReaders;
        }

        public Task(Func<object, TResult> func, object state)
        {
            this.m_Operation = func;
            this.State = state;
            this.StatusChanged += this.PulseResultReaders;
        }

        /// <summary>
        /// Blocks until IsFinished, waiting at most 3000 ms at a time. If a wait times out and the
        /// task is still unfinished, it throws FaultException when the status is Retrying and
        /// otherwise a TimeoutException naming the status. Once the task has finished, only
        /// RanToCompletion returns the value; any other finished status throws
        /// InvalidOperationException.
        /// </summary>
        public TResult Result
        {
            get
            {
                lock (this.m_ResultLock)
                {
                    while (!this.IsFinished)
                    {
                        // IsFinished is checked again after a timed-out wait, so a finish that
                        // lands just after the timeout still returns normally.
                        if (!Monitor.Wait(this.m_ResultLock, 3000) && !this.IsFinished)
                        {
                            if (this.Status == TaskStatus.Retrying)
                            {
                                throw this.FaultException;
                            }
                            else
                            {
                                throw new TimeoutException(string.Format(
                                    "Return result timeout, task status is {0}.",
                                    this.Status));
                            }
                        }
                    }
                }

                if (this.Status == TaskStatus.RanToCompletion)
                {
                    return this.m_Result;
                }
                else
                {
                    throw new InvalidOperationException(string.Format(
                        "Task Status is {0}, can not return result.",
                        this.Status));
                }
            }
        }

        protected override void RunImpl()
        {
            // The Func<TResult> cast is tried first; when it fails, the stored delegate is the
            // state-taking form from the second constructor.
            Func<TResult> func = this.m_Operation as Func<TResult>;
            if (func != null)
            {
                this.m_Result = func();
            }
            else
            {
                Func<object, TResult> funcWithState =
                    this.m_Operation as Func<object, TResult>;
                this.m_Result = funcWithState(this.State);
            }
        }

        /// <summary>
        /// Wakes the readers of <see cref="Result"/> once the task is finished, which the queue
        /// marks only after <see cref="RunImpl"/> has returned.
        /// </summary>
        private void PulseResultReaders(object sender, TaskStatusChangedEventArgs e)
        {
            if (TaskBase.IsFinishedStatus(e.CurrentStatus))
            {
                lock (this.m_ResultLock)
                {
                    Monitor.PulseAll(this.m_ResultLock);
                }
            }
        }
    }
}
