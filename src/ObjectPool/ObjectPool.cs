/*
 * Keeps returned instances of T in a first-in, first-out queue, each stamped with the time it was
 * returned. GetObject hands out the oldest queued instance, or calls the generator when the queue
 * is empty. A timer created in the constructor fires every m_LiveTime on a thread-pool thread and
 * runs CleanUp, which disposes instances idle longer than m_LiveTime while keeping at least ten.
 * Every queue access locks the queue itself. Dispose stops the timer and disposes the queued
 * instances; instances currently handed out are not tracked.
 */
namespace GALBERIX.Monitoring.Utility.ObjectPool
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    public sealed class ObjectPool<T> : IDisposable where T : class, IDisposable
    {
        /// <summary>
        /// Serves both as the timer period and as the idle age past which CleanUp may dispose a
        /// queued object.
        /// </summary>
        private TimeSpan m_LiveTime = TimeSpan.FromMinutes(10);

        private Func<T> m_Generator;

        private Queue<QueueItem> m_Objects;

        private System.Threading.Timer m_Timer;

        private bool m_disposed;

        public ObjectPool(Func<T> generator)
        {
            this.m_Generator = generator;
            this.m_Objects = new Queue<QueueItem>();
            this.m_Timer = new Timer(o => { this.CleanUp(); }, null, m_LiveTime, m_LiveTime);
        }

        public T GetObject()
        {
            this.ThrowIfDisposed();

            T obj = null;
            lock (this.m_Objects)
            {
                if (this.m_Objects.Count > 0)
                {
                    obj = m_Objects.Dequeue().Value;
                }
            }

            if (obj == null)
            {
                // The generator runs after the lock is released, so a slow factory does not block
                // other threads taking or returning objects.
                obj = this.m_Generator();
            }

            return obj;
        }

        public void PutObject(T value)
        {
            this.ThrowIfDisposed();

            lock (this.m_Objects)
            {
                this.m_Objects.Enqueue(new QueueItem(value, DateTime.Now));
            }
        }

        private void ThrowIfDisposed()
        {
            if (this.m_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        private void CleanUp()
        {
            int retainCount = 10;
            lock (this.m_Objects)
            {
                // Example: with 14 queued items deleteCount is 4, so at most the 4 oldest are
                // disposed and 10 stay; with 10 or fewer it is zero or negative and the loop does
                // not run.
                int deleteCount = this.m_Objects.Count - retainCount;

                for (int i = 0; i < deleteCount; i++)
                {
                    QueueItem item = this.m_Objects.Peek();
                    // Items are only enqueued at the tail, so the head is the oldest; the first
                    // one younger than m_LiveTime ends the pass because every item behind it was
                    // returned later.
                    if (DateTime.Now - item.EnqueTime < this.m_LiveTime)
                    {
                        break;
                    }

                    T val = this.m_Objects.Dequeue().Value;
                    val.Dispose();
                }
            }
        }

        public void Dispose()
        {
            if (!this.m_disposed)
            {
                this.m_disposed = true;
                this.m_Timer.Dispose();

                lock (this.m_Objects)
                {
                    while (this.m_Objects.Count > 0)
                    {
                        T val = this.m_Objects.Dequeue().Value;
                        val.Dispose();
                    }
                }
            }
        }

        private class QueueItem
        {
            public QueueItem(T value, DateTime enqueTime)
            {
                this.Value = value;
                this.EnqueTime = enqueTime;
            }

            public DateTime EnqueTime { get; set; }

            public T Value { get; set; }
        }
    }
}
