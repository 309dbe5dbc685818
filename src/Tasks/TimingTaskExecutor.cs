/*
 * Runs tasks once after a delay by posting them to the given TaskScheduler from a one-shot timer.
 * Each pending timer is held in m_Tasks with its task until it fires, which keeps it referenced so
 * it is not collected before it runs.
 */
using System;
using System.Threading;
using System.Collections.Generic;

namespace GALBERIX.Monitoring.Utility.Tasks
{
    public class TimingTaskExecutor
    {
        private TaskScheduler m_Scheduler;
        private List<TimingTask> m_Tasks;

        public TimingTaskExecutor(TaskScheduler scheduler)
        {
            m_Scheduler = scheduler;
            m_Tasks = new List<TimingTask>();
        }

        public void Execute(DateTime time, TaskBase task)
        {
            // A time already in the past throws; otherwise the delay is measured from a fresh
            // reading of the clock.
            if (time < DateTime.Now)
            {
                throw new ArgumentException("time can not less than now.");
            }

            Execute(time - DateTime.Now, task);
        }

        public void Execute(TimeSpan timeSpan, TaskBase task)
        {
            TimingTask timingTask = new TimingTask();
            timingTask.Task = task;
            // The period argument disables repeating, so Do runs once per task.
            timingTask.Timer = new Timer(Do, timingTask, timeSpan, new TimeSpan(-1));
            lock (m_Tasks)
            {
                m_Tasks.Add(timingTask);
            }
        }

        class TimingTask
        {
            public Timer Timer { get; set; }

            public TaskBase Task { get; set; }
        }

        private void Do(object state)
        {
            var task = (TimingTask)state;

            // Timer and list entry are released only after posting.
            task.Task.Post(m_Scheduler);
            task.Timer.Dispose();
            lock (m_Tasks)
            {
                m_Tasks.Remove(task);
            }
        }


        
    }
}
