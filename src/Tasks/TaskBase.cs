/*
 * Gives a unit of work a lifecycle status that is swapped atomically, raising StatusChanged with
 * the old and new status on each actual change. Post hands a task in Created status to a
 * TaskScheduler; Run acts only when the status is Running or Retrying, recording the executing
 * thread or counting the retry before calling the subclass's RunImpl. Cancel moves the status to
 * Canceled and, for a task that is executing, aborts the thread recorded by Run, waiting on m_Lock
 * up to one second for that thread to be recorded. Subscribers are dropped once a finished status
 * has been reported.
 */
namespace GALBERIX.Monitoring.Utility.Tasks
{
    #region Using Directives

    using System;
    using System.Threading;

    #endregion

    public class TaskStatusChangedEventArgs : EventArgs
    {
        #region Public Properties

        public string UniqueName { get; set; }

        public TaskStatus? OrginalStatus { get; set; }

        public TaskStatus CurrentStatus { get; set; }
        #endregion
    }

    public abstract class TaskBase
    {
        /// <summary>
        /// Held as an int so Interlocked can swap it atomically; Status casts it back to
        /// TaskStatus.
        /// </summary>
        private int m_Status = (int)TaskStatus.Created;

        private object m_Lock = new object();

        #region Events and Delegates

        public event EventHandler<TaskStatusChangedEventArgs> StatusChanged;

        #endregion

        #region Constructors and Destructors

        public TaskBase()
        {
            this.CreationTime = DateTime.Now;
        }
        #endregion

        #region Public Properties

        public string UniqueName { get; set; }

        public int TaskType { get; set; }

        public TaskStatus Status
        {
            get
            {
                return (TaskStatus)this.m_Status;
            }
        }

        public object State { get; set; }

        private Thread WorkingThread { get; set; }

        public Exception FaultException { get; set; }

        public int RetryCount { get; private set; }

        public bool IsFinished
        {
            get
            {
                return TaskBase.IsFinishedStatus(this.Status);
            }
        }

        public DateTime CreationTime { get; private set; }

        #endregion

        #region Public Methods

        public void Post(TaskScheduler scheduler)
        {
            if (this.Status == TaskStatus.Created)
            {
                scheduler.Schedule(this);
            }
            else
            {
                throw new InvalidOperationException(string.Format("Task {0}'s Status is {1}, can't post to scheduler.", this.UniqueName, this.Status));
            }
        }

        public void Cancel()
        {
            TaskStatus orginalStatus = this.CompareExchangeStatus(TaskStatus.Canceled, TaskStatus.Created);
            // First tries Created to Canceled atomically, which raises the event; if the task was
            // Created or already finished there is nothing more to do, e.g. a task at
            // RanToCompletion stays there.
            if (orginalStatus == TaskStatus.Created || TaskBase.IsFinishedStatus(orginalStatus))
            {
                return;
            }

            // Any other status, such as Running or Retrying, is replaced by Canceled
            // unconditionally, and the returned old status decides whether a thread must be
            // stopped.
            orginalStatus = this.ExchangeStatus(TaskStatus.Canceled);

            if (orginalStatus == TaskStatus.Running || orginalStatus == TaskStatus.Retrying)
            {
                lock (this.m_Lock)
                {
                    if (this.WorkingThread == null)
                    {
                        // Wait releases m_Lock until Run pulses it; after one second without a
                        // pulse Cancel returns, leaving the status Canceled without aborting any
                        // thread.
                        bool isSucceed = Monitor.Wait(this.m_Lock, TimeSpan.FromSeconds(1));
                        if (!isSucceed)
                        {
                            return;
                        }
                    }
                }

                this.WorkingThread.Abort();
            }
        }

        #endregion

        #region Methods

        internal TaskStatus CompareExchangeStatus(TaskStatus value, TaskStatus comparand)
        {
            TaskStatus orginalStatus = (TaskStatus)Interlocked.CompareExchange(ref this.m_Status, (int)value, (int)comparand);

            // The event fires only when the swap happened and actually changed the value; e.g.
            // Canceled over comparand Created with a current Running swaps nothing and returns
            // Running.
            if (orginalStatus == comparand && orginalStatus != value)
            {
                this.FireStatusChangedEvent(value, orginalStatus);
            }

            return orginalStatus;
        }

        internal TaskStatus ExchangeStatus(TaskStatus value)
        {
            TaskStatus orginalStatus = (TaskStatus)Interlocked.Exchange(ref this.m_Status, (int)value);
            if (orginalStatus != value)
            {
                this.FireStatusChangedEvent(value, orginalStatus);
            }

            return orginalStatus;
        }

        private void FireStatusChangedEvent(TaskStatus currentStatus, TaskStatus orginalStatus)
        {
            this.OnStatusChanged(new TaskStatusChangedEventArgs { UniqueName = this.UniqueName, CurrentStatus = currentStatus, OrginalStatus = orginalStatus });
        }

        protected void OnStatusChanged(TaskStatusChangedEventArgs args)
        {
            EventHandler<TaskStatusChangedEventArgs> handler = this.StatusChanged;
            if (handler != null)
            {
                // Handlers run synchronously on whichever thread changed the status.
                handler(this, args);

                // After a finished status has been reported the subscriber list is cleared, so no
                // further events are raised and the handlers are released.
                if (this.IsFinished)
                {
                    this.StatusChanged = null;
                }
            }
        }

        internal void Run()
        {
            // Status is read once per branch and not locked against Cancel, which may change it
            // right after this check.
            if (this.Status == TaskStatus.Running)
            {
                lock (this.m_Lock)
                {
                    this.WorkingThread = Thread.CurrentThread;
                    Monitor.Pulse(this.m_Lock);
                }
            }
            else if (this.Status == TaskStatus.Retrying)
            {
                this.RetryCount += 1;
            }
            else
            {
                return;
            }

            this.RunImpl();
        }

        protected abstract void RunImpl();

        public static bool IsFinishedStatus(TaskStatus status)
        {
            // Relies on the enum order: RanToCompletion and every value declared after it count as
            // finished.
            return status >= TaskStatus.RanToCompletion;
        }
        #endregion
    }
}
