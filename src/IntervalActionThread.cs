/*
 * Runs an action repeatedly on a dedicated background thread, sleeping Interval seconds after each
 * run finishes, so the real period is the action's run time plus the interval. The action and the
 * interval can be swapped while the thread runs; both properties lock one static object shared by
 * every instance.
 */
using System;
using System.Threading;

namespace GALBERIX.Monitoring.Utility
{
    public class IntervalActionThread : IDisposable
    {
        private static object m_Sync = new object();
        private Action m_Action;
        private int m_Interval = 5;
        private Thread m_Thread;

        /// <summary>
        /// The thread is only created here; nothing runs until Start, and Thread.Start allows that
        /// only once.
        /// </summary>
        public IntervalActionThread(int interval, string name, Action action)
        {
            Interval = interval;
            IntervalAction = action;
            m_Thread = new Thread(ThreadProc);
            m_Thread.IsBackground = true;
            m_Thread.Name = name;
        }

        public Action IntervalAction
        {
            get
            {
                lock (m_Sync)
                {
                    return m_Action;
                }
            }
            set
            {
                lock (m_Sync)
                {
                    m_Action = value;
                }
            }
        }

        public int Interval
        {
            get
            {
                lock (m_Sync)
                {
                    return m_Interval;
                }
            }
            set
            {
                lock (m_Sync)
                {
                    // Negative values are ignored, so new IntervalActionThread(-1, ...) keeps the
                    // default of 5 seconds, while 0 runs the action back to back.
                    if (value >= 0)
                    {
                        m_Interval = value;
                    }
                }
            }
        }

        public void Start()
        {
            m_Thread.Start();
        }


        public void Dispose()
        {
            m_Thread.Abort();
        }

        private void ThreadProc()
        {
            while (true)
            {
                try
                {
                    // A null action skips the run but the loop still sleeps, and exceptions are
                    // swallowed so the loop keeps going.
                    if (IntervalAction != null)
                        IntervalAction();
                }
                catch (Exception)
                {
                }

                Thread.Sleep(TimeSpan.FromSeconds(Interval));
            }
        }
    }
}
