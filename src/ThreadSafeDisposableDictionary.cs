/*
 * Extends the thread-safe dictionary for disposable values, so that a value replaced by Update, or
 * removed by Remove with a key or key list or by Clear, is disposed while the write lock is held.
 * These overrides raise no RemoveValueChanged event, unlike the base versions. Remove with a
 * predicate is inherited, so it removes without disposing and still raises the event.
 * Dispose(true) goes through this Clear, disposing every stored value before releasing the lock.
 */
namespace GALBERIX.Monitoring.Utility
{
    using System;
    using System.Collections.Generic;

    public class ThreadSafeDisposableDictionary<TKey, TValue> : ThreadSafeDictionary<TKey, TValue>
        where TValue : class, IDisposable
    {
        public ThreadSafeDisposableDictionary()
        {
        }

        ~ThreadSafeDisposableDictionary()
        {
            this.Dispose(false);
        }

        public override void Update(TKey key, TValue value)
        {
            this.DoWriteOperateion(
                () =>
                    {
                        TValue dicValue;

                        // For a missing key TryGetValue leaves dicValue null, so nothing is
                        // disposed and the key is simply added.
                        this.Values.TryGetValue(key, out dicValue);

                        // The same instance stored again is kept, not disposed.
                        if (dicValue != null && dicValue != value)
                        {
                            dicValue.Dispose();
                        }

                        this.Values.Remove(key);
                        this.Values.Add(key, value);
                    });
        }

        public override void Remove(TKey key)
        {
            this.DoWriteOperateion(
                () =>
                    {
                        TValue dicValue;

                        this.Values.TryGetValue(key, out dicValue);
                        // Disposal comes before removal; a key that is not present is skipped
                        // silently.
                        if (dicValue != null)
                        {
                            dicValue.Dispose();
                            this.Values.Remove(key);
                        }
                    });
        }

        public override void Remove(List<TKey> keys)
        {
            this.DoWriteOperateion(
                () =>
                    {
                        foreach (TKey key in keys)
                        {
                            TValue dicValue;

                            this.Values.TryGetValue(key, out dicValue);
                            if (dicValue != null)
                            {
                                dicValue.Dispose();
                                this.Values.Remove(key);
                            }
                        }
                    });
        }

        public override void Clear()
        {
            this.DoWriteOperateion(
                () =>
                    {
                        foreach (KeyValuePair<TKey, TValue> valuePair in this.Values)
                        {
                            valuePair.Value.Dispose();
                        }

                        this.Values.Clear();
                    });
        }

        protected override void Dispose(bool disposing)
        {
            if (!this.m_disposed)
            {
                if (disposing)
                {
                    // Clear disposes every value under the write lock; from the finalizer, where
                    // disposing is false, values are not disposed and only the lock is released.
                    this.Clear();
                }

                this.DisposeLock();
            }

            GC.SuppressFinalize(this);
        }
    }
}
