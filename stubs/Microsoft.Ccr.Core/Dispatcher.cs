// Stand-in for Microsoft.Ccr.Core (the Concurrency and Coordination Runtime), which no package
// registry serves here: dispatchers with threads of their own and the queues that feed them,
// written from the calls and comments in src/Ccr.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Ccr.Core
{
    /// <summary>
    /// Handles one item taken from a port.
    /// </summary>
    public delegate void Handler<T>(T parameter);

    /// <summary>
    /// How a dispatcher queue treats new tasks when it is over its depth or rate.
    /// </summary>
    public enum TaskExecutionPolicy
    {
        Unconstrained,
        ConstrainQueueDepthDiscardTasks,
        ConstrainQueueDepthThrottleExecution,
        ConstrainSchedulingRateDiscardTasks,
        ConstrainSchedulingRateThrottleExecution
    }

    /// <summary>
    /// Options of a dispatcher's threads.
    /// </summary>
    [Flags]
    public enum DispatcherOptions
    {
        None = 0,
        UseBackgroundThreads = 1
    }

    /// <summary>
    /// Runs the tasks of its queues on threads of its own.
    /// </summary>
    public class Dispatcher : IDisposable
    {
        private readonly object m_Sync = new object();
        private readonly List<DispatcherQueue> m_Queues = new List<DispatcherQueue>();
        private int m_NextQueue;
        private bool m_Disposed;

        /// <summary>
        /// Starts threadCount foreground threads (0: one per processor) of normal priority.
        /// </summary>
        public Dispatcher(int threadCount, string name)
            : this(threadCount, ThreadPriority.Normal, DispatcherOptions.None, name)
        {
        }

        /// <summary>
        /// Starts threadCount threads (0: one per processor) named after the dispatcher.
        /// </summary>
        public Dispatcher(int threadCount, ThreadPriority priority, DispatcherOptions options, string name)
        {
            if (threadCount == 0)
            {
                threadCount = Environment.ProcessorCount;
            }

            for (int i = 0; i < threadCount; i++)
            {
                Thread thread = new Thread(this.Work);
                thread.Name = name;
                thread.Priority = priority;
                thread.IsBackground = (options & DispatcherOptions.UseBackgroundThreads) != 0;
                thread.Start();
            }
        }

        /// <summary>
        /// Ends the threads once their current tasks return.
        /// </summary>
        public void Dispose()
        {
            lock (this.m_Sync)
            {
                this.m_Disposed = true;
                Monitor.PulseAll(this.m_Sync);
            }
        }

        internal void Register(DispatcherQueue queue)
        {
            lock (this.m_Sync)
            {
                this.m_Queues.Add(queue);
            }
        }

        internal void Unregister(DispatcherQueue queue)
        {
            lock (this.m_Sync)
            {
                this.m_Queues.Remove(queue);
            }
        }

        /// <summary>
        /// Wakes the threads to look for tasks.
        /// </summary>
        internal void Signal()
        {
            lock (this.m_Sync)
            {
                Monitor.PulseAll(this.m_Sync);
            }
        }

        /// <summary>
        /// Runs a task; a failing task does not end the thread that runs it.
        /// </summary>
        internal static void Run(Action task)
        {
            try
            {
                task();
            }
            catch (Exception)
            {
            }
        }

        private void Work()
        {
            while (true)
            {
                Action task = null;
                lock (this.m_Sync)
                {
                    while (!this.m_Disposed && !this.TryTake(out task))
                    {
                        Monitor.Wait(this.m_Sync);
                    }

                    if (this.m_Disposed)
                    {
                        return;
                    }
                }

                Run(task);
            }
        }

        /// <summary>
        /// Takes the next task, going round the queues so that a busy one does not starve the others.
        /// </summary>
        private bool TryTake(out Action task)
        {
            int count = this.m_Queues.Count;
            for (int i = 0; i < count; i++)
            {
                int index = (this.m_NextQueue + i) % count;
                if (this.m_Queues[index].TryDequeue(out task))
                {
                    this.m_NextQueue = (index + 1) % count;
                    return true;
                }
            }

            task = null;
            return false;
        }
    }

    /// <summary>
    /// Holds tasks in order until a thread of its dispatcher takes them; with no dispatcher they run
    /// on the CLR thread pool.
    /// </summary>
    public class DispatcherQueue : IDisposable
    {
        private readonly Queue<Action> m_Tasks = new Queue<Action>();
        /// <summary>
        /// When each task of the last second was scheduled.
        /// </summary>
        private readonly Queue<DateTime> m_Scheduled = new Queue<DateTime>();
        private readonly Dispatcher m_Dispatcher;
        private readonly TaskExecutionPolicy m_Policy;
        private bool m_Disposed;

        public DispatcherQueue(string name, Dispatcher dispatcher)
            : this(dispatcher, TaskExecutionPolicy.Unconstrained, 0, 0D)
        {
        }

        public DispatcherQueue(string name, Dispatcher dispatcher, TaskExecutionPolicy policy, double schedulingRate)
            : this(dispatcher, policy, 0, schedulingRate)
        {
        }

        public DispatcherQueue(string name, Dispatcher dispatcher, TaskExecutionPolicy policy, int maximumQueueDepth)
            : this(dispatcher, policy, maximumQueueDepth, 0D)
        {
        }

        private DispatcherQueue(Dispatcher dispatcher, TaskExecutionPolicy policy, int maximumQueueDepth, double schedulingRate)
        {
            this.m_Dispatcher = dispatcher;
            this.m_Policy = policy;
            this.MaximumQueueDepth = maximumQueueDepth;
            this.MaximumSchedulingRate = schedulingRate;
            if (dispatcher != null)
            {
                dispatcher.Register(this);
            }
        }

        /// <summary>
        /// Tasks waiting to run.
        /// </summary>
        public int Count
        {
            get
            {
                lock (this.m_Tasks)
                {
                    return this.m_Tasks.Count;
                }
            }
        }

        public int MaximumQueueDepth { get; set; }

        public double MaximumSchedulingRate { get; set; }

        /// <summary>
        /// Tasks scheduled in the last second.
        /// </summary>
        public double CurrentSchedulingRate
        {
            get
            {
                lock (this.m_Tasks)
                {
                    DateTime since = DateTime.UtcNow.AddSeconds(-1);
                    while (this.m_Scheduled.Count > 0 && this.m_Scheduled.Peek() <= since)
                    {
                        this.m_Scheduled.Dequeue();
                    }
                    return this.m_Scheduled.Count;
                }
            }
        }

        public bool IsSuspended { get; private set; }

        /// <summary>
        /// Holds the tasks until Resume.
        /// </summary>
        public void Suspend()
        {
            lock (this.m_Tasks)
            {
                this.IsSuspended = true;
            }
        }

        public void Resume()
        {
            int count;
            lock (this.m_Tasks)
            {
                this.IsSuspended = false;
                count = this.m_Tasks.Count;
            }
            this.Dispatch(count);
        }

        /// <summary>
        /// Drops the waiting tasks and takes no more.
        /// </summary>
        public void Dispose()
        {
            lock (this.m_Tasks)
            {
                this.m_Disposed = true;
                this.m_Tasks.Clear();
                Monitor.PulseAll(this.m_Tasks);
            }
            if (this.m_Dispatcher != null)
            {
                this.m_Dispatcher.Unregister(this);
            }
        }

        /// <summary>
        /// Queues a task under the policy: past the depth or rate a Discard policy drops it and a
        /// Throttle policy makes the caller wait.
        /// </summary>
        internal void Enqueue(Action task)
        {
            bool depthPolicy = this.m_Policy == TaskExecutionPolicy.ConstrainQueueDepthDiscardTasks
                || this.m_Policy == TaskExecutionPolicy.ConstrainQueueDepthThrottleExecution;
            bool ratePolicy = this.m_Policy == TaskExecutionPolicy.ConstrainSchedulingRateDiscardTasks
                || this.m_Policy == TaskExecutionPolicy.ConstrainSchedulingRateThrottleExecution;
            bool discard = this.m_Policy == TaskExecutionPolicy.ConstrainQueueDepthDiscardTasks
                || this.m_Policy == TaskExecutionPolicy.ConstrainSchedulingRateDiscardTasks;

            lock (this.m_Tasks)
            {
                while (true)
                {
                    if (this.m_Disposed)
                    {
                        return;
                    }

                    TimeSpan wait = TimeSpan.Zero;
                    double rate = ratePolicy ? this.CurrentSchedulingRate : 0D;
                    if (depthPolicy && this.m_Tasks.Count >= this.MaximumQueueDepth)
                    {
                        wait = Timeout.InfiniteTimeSpan;
                    }
                    else if (rate > 0 && rate + 1 > this.MaximumSchedulingRate)
                    {
                        wait = this.m_Scheduled.Peek().AddSeconds(1) - DateTime.UtcNow;
                        if (wait <= TimeSpan.Zero)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        break;
                    }

                    if (discard)
                    {
                        return;
                    }
                    Monitor.Wait(this.m_Tasks, wait);
                }

                this.m_Tasks.Enqueue(task);
                this.m_Scheduled.Enqueue(DateTime.UtcNow);
            }
            this.Dispatch(1);
        }

        internal bool TryDequeue(out Action task)
        {
            lock (this.m_Tasks)
            {
                if (this.IsSuspended || this.m_Tasks.Count == 0)
                {
                    task = null;
                    return false;
                }

                task = this.m_Tasks.Dequeue();
                Monitor.PulseAll(this.m_Tasks);
                return true;
            }
        }

        private void Dispatch(int count)
        {
            if (this.m_Dispatcher != null)
            {
                this.m_Dispatcher.Signal();
                return;
            }

            for (int i = 0; i < count; i++)
            {
                ThreadPool.QueueUserWorkItem(state =>
                    {
                        Action task;
                        if (this.TryDequeue(out task))
                        {
                            Dispatcher.Run(task);
                        }
                    });
            }
        }
    }
}
