/*
 * Runs TaskBase items on background threads, taking them from a waiting list guarded by one lock.
 * TryAdd uses the enqueue action to decide whether a new task is appended, placed beside a queued
 * task of the same name, swapped in for it, or dropped; it then pulses a waiting worker. A default
 * thread started in the constructor waits without limit. In non-serial mode, workers start
 * assistant threads up to the processor count while the backlog exceeds the workers, and
 * assistants exit after a minute idle. Task status moves from Created to WaitingToRun, Running and
 * RanToCompletion, with Retrying, Invalid and CastAway as side exits; each step goes through
 * CompareExchangeStatus, and the code checks its result before acting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GALBERIX.Monitoring.Utility.Collections;
using GALBERIX.Monitoring.Utility;

namespace GALBERIX.Monitoring.Utility.Tasks
{
    public class OptimizedTaskQueue : ITaskQueue
    {
        public string Name { get; private set; }

        public TaskEnqueueAction EnqueueAction { get; private set; }  

        public TaskDequeueMode DequeueMode { get; private set; }  

        public TasksExecutionMode ExecutionMode { get; private set; }

        /// <summary>
        /// A failed task is retried while its RetryCount is below this value; -1 removes the limit.
        /// </summary>
        private int m_MaxRetryCount = -1;
        public int MaxRetryCount
        {
            get { return m_MaxRetryCount; }
            set { m_MaxRetryCount = value; }
        }

        /// <summary>
        /// Shared by all instances, so queue names run OptimizedTaskQueue0, OptimizedTaskQueue1,
        /// and so on.
        /// </summary>
        private static int m_QueueIndex = 0;
        /// <summary>
        /// Either a plain FixedCollection or the keyed TaskCollection, chosen by the constructor;
        /// TryAdd and the worker loop touch it only under m_TaskLock.
        /// </summary>
        private IFixedCollection<TaskBase> m_WaitingTasks;
        /// <summary>
        /// Keyed by UniqueName so the enqueue actions from ReplaceIfQueued on can find an already
        /// queued task by name; a duplicate key cannot be inserted.
        /// </summary>
        private class TaskCollection : FixedKeyedCollection<string, TaskBase>
        {
            public TaskCollection(int capacity)
            {
                Capacity = capacity;
            }

            protected override string GetKeyForItem(TaskBase item)
            {
                return item.UniqueName;
            }
        }

        public int MaxWaitingTasks
        {
            // Starts at -1, meaning no bound; past a bound, an insert drops the task at index 0,
            // and this class does not change that task's status.
            get { return m_WaitingTasks.Capacity; }
            set { m_WaitingTasks.Capacity = value; }
        }

        /// <summary>
        /// Counts the default thread plus the live assistants and is compared with the backlog to
        /// decide when to add an assistant.
        /// </summary>
        private int m_WorkThreadCount = 0;
        private Thread m_DefaultThread;
        private object m_TaskLock = new object();
        
        public OptimizedTaskQueue()
            : this( TaskEnqueueAction.EnqueueDirectly, TaskDequeueMode.FIFO, TasksExecutionMode.Serial)
        { }

        public OptimizedTaskQueue(TaskEnqueueAction enqueueAction, 
                                    TaskDequeueMode dequeueMode,
                                    TasksExecutionMode executionMode)
        {
            // Set before the thread starts, because CreateThread writes this name to the log.
            Name = "OptimizedTaskQueue" + m_QueueIndex++;

            DequeueMode = dequeueMode;
            ExecutionMode = executionMode;
            EnqueueAction = enqueueAction;

            // EnqueueDirectly, AfterIfQueued and BeforeIfQueued allow duplicate names and use a
            // plain list; ReplaceIfQueued and the actions after it need the keyed collection.
            if (EnqueueAction < TaskEnqueueAction.ReplaceIfQueued)
            {
                m_WaitingTasks = new FixedCollection<TaskBase>(-1);
            }
            else
            {
                m_WaitingTasks = new TaskCollection(-1);
            }

            // The default thread is started here, so every queue holds one background thread for
            // as long as the process runs.
            Thread thread = this.CreateThread(true);
            thread.Start();
        }

        public bool TryAdd(TaskBase task)
        {
            lock (m_TaskLock)
            {
                bool enqueue = true;
                // Example under KeepNoneIfQueued with task A already queued: the queued A is
                // marked Invalid if still WaitingToRun and removed, the new A is marked Invalid
                // and not queued, and TryAdd returns false.
                if (EnqueueAction >= TaskEnqueueAction.ReplaceIfQueued)
                {
                    string uniqueName = task.UniqueName;
                    TaskCollection taskCollection = m_WaitingTasks as TaskCollection;
                    if (taskCollection.Contains(uniqueName))
                    {
                        if (
                            EnqueueAction == TaskEnqueueAction.ReplaceIfQueued
                            || EnqueueAction == TaskEnqueueAction.KeepNoneIfQueued
                            )
                        {
                            TaskBase t = taskCollection[uniqueName];
                            t.CompareExchangeStatus(TaskStatus.Invalid, TaskStatus.WaitingToRun);
                            // Removal by key has to come before the insert below, because the
                            // keyed collection refuses a second item with the same name.
                            taskCollection.Remove(uniqueName);
                            UtilityLog.Current.DebugFormat(@"Task {0} whih {2} status removed from {3} by {1}.", 
                                t.UniqueName, Thread.CurrentThread.Name,t.Status,Name);
                        }

                        if (EnqueueAction == TaskEnqueueAction.KeepIfQueued
                            || EnqueueAction == TaskEnqueueAction.KeepNoneIfQueued)
                        {
                            enqueue = false;
                        }
                    }
                }

                if (enqueue)
                {
                    // The position is taken while the lock is held, so no other thread can shift
                    // the list before the insert.
                    int pos = GetPosition(task);

                    // Only a task still in Created is queued; a task already queued, running or
                    // finished leaves the list unchanged and TryAdd returns false.
                    if (task.CompareExchangeStatus(TaskStatus.WaitingToRun, TaskStatus.Created) ==
                        TaskStatus.Created)
                    {
                        m_WaitingTasks.Insert(pos, task);
                        UtilityLog.Current.DebugFormat(@"Task {0} whih {2} status added to {3} by {1}.", 
                            task.UniqueName, Thread.CurrentThread.Name,task.Status,Name);
                        // Wakes one waiting worker, default or assistant; it resumes once this
                        // lock block ends.
                        Monitor.Pulse(m_TaskLock);
                        return true;
                    }
                }
                else
                {
                    // A new task turned away by a Keep action is marked Invalid if it is still
                    // Created.
                    task.CompareExchangeStatus(TaskStatus.Invalid, TaskStatus.Created);
                }
            }

            return false;
        }

        /// <summary>
        /// AfterIfQueued places the task after the last queued task with the same name,
        /// BeforeIfQueued before the first, and any other action appends it. Example with [A, B, A,
        /// C] and a new A: AfterIfQueued gives position 3, so [A, B, A, A, C]; BeforeIfQueued gives
        /// position 0, so [A, A, B, A, C].
        /// </summary>
        private int GetPosition(TaskBase task)
        {
            int pos = m_WaitingTasks.Count;
            if (EnqueueAction == TaskEnqueueAction.AfterIfQueued)
            {
                for (int i = m_WaitingTasks.Count - 1; i >= 0; i--)
                {
                    if (m_WaitingTasks[i].UniqueName == task.UniqueName)
                    {
                        pos = i + 1;
                        break;
                    }
                }
            }
            else if (EnqueueAction == TaskEnqueueAction.BeforeIfQueued)
            {
                for (int i = 0; i < m_WaitingTasks.Count; i++)
                {
                    if (m_WaitingTasks[i].UniqueName == task.UniqueName)
                    {
                        pos = i;
                        break;
                    }
                }
            }

            return pos;
        }

        /// <summary>
        /// Worker loop: under the lock it waits for a task, maybe starts an assistant and takes one
        /// task; it then runs the task outside the lock, so TryAdd and the other workers are not
        /// blocked while it runs.
        /// </summary>
        private void WaitingForTasks()
        {
            while (true)
            {
                TaskBase task;
                Thread assistantThread;

                lock (m_TaskLock)
                {
                    while (m_WaitingTasks.Count == 0)
                    {
                        // Only the default thread, the one CreateThread(true) made, waits without
                        // timeout.
                        if (Thread.CurrentThread == m_DefaultThread)
                        {
                            Monitor.Wait(m_TaskLock);
                        }
                        else
                        {
                            // Wait returns false when no pulse arrives within one minute, and the
                            // assistant then ends. The surrounding while rechecks Count after
                            // every wake, because another worker may already have taken the task.
                            if (!Monitor.Wait(m_TaskLock, TimeSpan.FromMinutes(1)))
                            {
                                /* 
                                 * Timeouted, then exit the current thread.
                                 */
                                m_WorkThreadCount--;
                                UtilityLog.Current.DebugFormat(@"Thread {0} finished in OptimizedTaskQueue.", 
                                Thread.CurrentThread.Name);
                                return;
                            }
                        }
                    }

                    // Example in non-serial mode with 4 waiting, 2 workers and 8 processors: 4 - 2
                    // = 2 > 1 and 2 < 8, so one assistant is added. In Serial mode only the
                    // default thread ever runs tasks.
                    if (ExecutionMode != TasksExecutionMode.Serial &&
                        m_WaitingTasks.Count - m_WorkThreadCount > 1 &&
                        m_WorkThreadCount < Environment.ProcessorCount
                        )
                    {
                        /*
                         * Create a assistant thread to run the tasks.
                         */
                        assistantThread = CreateThread(false);
                        assistantThread.Start();
                    }

                    // FIFO takes the oldest task at index 0; any other mode takes the newest task
                    // at the end.
                    int pos = (DequeueMode == TaskDequeueMode.FIFO) ? 0 : m_WaitingTasks.Count - 1;
                    task = m_WaitingTasks[pos];
                    m_WaitingTasks.Remove(task);
                    UtilityLog.Current.DebugFormat(@"Task {0} with {2} status removed from {3} by {1}.", 
                        task.UniqueName, Thread.CurrentThread.Name, task.Status, Name);
                }

                if (task != null)
                {
                    // Only a task still WaitingToRun is run; one whose status changed since it was
                    // queued is dropped without running.
                    if (
                        task.CompareExchangeStatus(TaskStatus.Running, TaskStatus.WaitingToRun) ==
                        TaskStatus.WaitingToRun
                        )
                    {
                        RunTask(task);
                    }
                }
            }
        }

        private Thread CreateThread(bool isDefault)
        {
            // Raised before the thread starts, so the next backlog check already counts this
            // thread.
            m_WorkThreadCount++;
            Thread thread = new Thread(WaitingForTasks);
            thread.IsBackground = true;
            thread.Name = "OTQ_Thread_" + thread.ManagedThreadId;
            if (isDefault)
            {
                m_DefaultThread = thread;
            }
            UtilityLog.Current.DebugFormat(@"Thread {0} created in {1} as {2}.", 
                thread.Name,Name,isDefault ? "default" : "assistant");
            return thread;
        }

        /// <summary>
        /// Runs a task and, on an exception, repeats on the same thread while retries remain.
        /// Before each rerun it sleeps for RetryCount × 200 ms; for example, a RetryCount of 3
        /// waits 600 ms.
        /// </summary>
        private void RunTask(TaskBase task)
        {
            bool retry;
            do
            {
                retry = false;
                try
                {
                    if (task.Status == TaskStatus.Running)
                    {
                        task.Run();
                        task.CompareExchangeStatus(TaskStatus.RanToCompletion, TaskStatus.Running);
                    }
                    else if (task.Status == TaskStatus.Retrying)
                    {
                        Thread.Sleep(task.RetryCount * 200);
                        task.Run();
                        task.CompareExchangeStatus(TaskStatus.RanToCompletion, TaskStatus.Retrying);
                    }
                }
                catch (ThreadAbortException)
                {
                    // ResetAbort cancels the abort, so the worker thread survives; the task keeps
                    // its Running or Retrying status and is not retried.
                    Thread.ResetAbort();
                }
                catch (Exception ex)
                {
                    task.FaultException = ex;
                    // Retries loop on the same thread, so unlimited retries of a task that always
                    // fails keep this worker busy.
                    if (MaxRetryCount == -1 
                        || task.RetryCount < MaxRetryCount)
                    {
                        // On a first failure the task moves from Running to Retrying. On later
                        // failures the swap does not apply and the status stays Retrying, which
                        // still gives a retry; only a Canceled task stops here.
                        if (task.CompareExchangeStatus(TaskStatus.Retrying, TaskStatus.Running) != TaskStatus.Canceled)
                        {
                            retry = true;
                        }
                    }
                    else
                    {
						// Limit reached: a Retrying task becomes CastAway, and a task that never
						// retried (for example with MaxRetryCount 0) moves there from Running
						// instead.
						if(task.CompareExchangeStatus(TaskStatus.CastAway,TaskStatus.Retrying) != TaskStatus.Retrying)
						{
							task.CompareExchangeStatus(TaskStatus.CastAway,TaskStatus.Running);
						}
                    }
                }
            }
            while (retry);
        }
    }
}
