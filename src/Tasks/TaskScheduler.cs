/*
 * Sends each scheduled task to a queue chosen by the TaskQueueRule. Queues are created on first
 * use through the supplied TaskPoolCreator delegate and kept in a dictionary for reuse.
 */
using System;
using System.Collections.Generic;

namespace GALBERIX.Monitoring.Utility.Tasks
{
    public sealed class TaskScheduler
    {
        private Dictionary<Int32, ITaskQueue> m_Queues = new Dictionary<Int32, ITaskQueue>();
        public TaskQueueRule TaskQueueRule { get; private set; }
        private TaskPoolCreator m_TaskQueueCreator;

        public delegate ITaskQueue TaskPoolCreator();

        /// <summary>
        /// Defaults to AllInOneQueue.
        /// </summary>
        public TaskScheduler(TaskPoolCreator taskPoolCreator)
            : this(TaskQueueRule.AllInOneQueue, taskPoolCreator)
        { }

        public TaskScheduler(TaskQueueRule taskQueueRule, TaskPoolCreator taskPoolCreator)
        {
            this.TaskQueueRule = taskQueueRule;
            m_TaskQueueCreator = taskPoolCreator;
        }

        internal void Schedule(TaskBase task)
        {
            ITaskQueue taskQueue = GetTaskQueue(task);
            taskQueue.TryAdd(task);
        }

        private ITaskQueue GetTaskQueue(TaskBase task)
        {
            // Key 0 is used for every task unless the rule is PerTypeInOneQueue. Example: tasks of
            // types 3 and 5 share queue 0 under AllInOneQueue, but get queues 3 and 5 under
            // PerTypeInOneQueue.
            int taskType = 0;
            if (this.TaskQueueRule == TaskQueueRule.PerTypeInOneQueue)
            {
                taskType = task.TaskType;
            }

            ITaskQueue retQueue;
            // Lookup and creation happen under one lock, so concurrent first calls for the same
            // key create only one queue.
            lock (m_Queues)
            {
                if (!m_Queues.ContainsKey(taskType))
                {
                    retQueue = m_TaskQueueCreator();
                    m_Queues[taskType] = retQueue;
                }

                retQueue = m_Queues[taskType];
            }

            return retQueue;
        }
    }
}
