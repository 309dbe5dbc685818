/*
 * Wraps a Dictionary behind a ReaderWriterLockSlim, running every read or write as a delegate
 * through DoReadOperation or DoWriteOperateion, which wait up to m_Timeout for the lock and throw
 * TimeoutException when it is not granted. Add and Remove methods collect the affected values
 * under the lock and raise AddValueChanged or RemoveValueChanged after releasing it, so handlers
 * can call back into the dictionary. The Update methods raise no event. After disposal the lock is
 * gone and operations silently do nothing, leaving results at their defaults. Enumeration holds
 * the read lock until the enumerator finishes or is disposed.
 */
namespace GALBERIX.Monitoring.Utility
{
    #region Using Directive

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using GALBERIX.Monitoring.Utility.ExceptionProcess;

    #endregion

    public class ThreadSafeDictionary<TKey, TValue> : IDisposable, IEnumerable<TValue>
    {
        #region Constructors and Destructors

        public ThreadSafeDictionary()
        {
        }

        /// <summary>
        /// From the finalizer only the lock is released; the entries are left untouched.
        /// </summary>
        ~ThreadSafeDictionary()
        {
            this.Dispose(false);
        }

        #endregion

        #region Delegates

        protected delegate void OperatitonDelegate();

        #endregion

        public event EventHandler AddValueChanged;

        public event EventHandler RemoveValueChanged;

        #region Fields

        /// <summary>
        /// Applies to every lock acquisition, so a writer holding the lock longer than this makes
        /// other callers throw TimeoutException.
        /// </summary>
        protected TimeSpan m_Timeout = TimeSpan.FromSeconds(5);

        private Dictionary<TKey, TValue> m_dict = new Dictionary<TKey, TValue>();

        /// <summary>
        /// Set only by DisposeLock; every operation checks it before touching the lock.
        /// </summary>
        protected bool m_disposed;

        /// <summary>
        /// Recursion is allowed so a delegate may call another read method while holding a read
        /// lock, or any method while holding the write lock, on the same thread.
        /// </summary>
        protected ReaderWriterLockSlim m_lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        #endregion

        /// <summary>
        /// The raw dictionary for subclasses; it is only safe to touch inside a DoReadOperation or
        /// DoWriteOperateion delegate.
        /// </summary>
        protected Dictionary<TKey, TValue> Values
        {
            get
            {
                return this.m_dict;
            }
        }

        #region Public Methods

        public void Dispose()
        {
            this.Dispose(true);
        }

        public virtual int Count()
        {
            int result = 0;

            this.DoReadOperation(() => { result = this.Values.Count; });

            return result;
        }

        public virtual bool IsContain(TKey key)
        {
            bool result = false;

            this.DoReadOperation(() => { result = this.Values.ContainsKey(key); });

            return result;
        }

        public virtual void Add(TKey key, TValue value)
        {
            bool isAdd = false;

            // The cheap read-locked check avoids taking the write lock for a key already present;
            // the check is repeated under the write lock because another thread may add the key in
            // between.
            if (this.IsContain(key) == false)
            {
                this.DoWriteOperateion(
                    () =>
                        {
                            if (this.Values.ContainsKey(key) == false)
                            {
                                this.Values.Add(key, value);
                                isAdd = true;
                            }
                        });
            }

            // A duplicate key is ignored without an exception and without an event.
            if (isAdd)
            {
                this.NotifyAddValueChanged(value);
            }
        }

        public virtual void Add(Dictionary<TKey, TValue> dic)
        {
            List<TValue> addValues = new List<TValue>();

            this.DoWriteOperateion(
                () =>
                    {
                        foreach (KeyValuePair<TKey, TValue> keyValuePair in dic)
                        {
                            // Keys already present are skipped and their values are not
                            // overwritten; one add event is raised per value actually inserted.
                            if (this.Values.ContainsKey(keyValuePair.Key) == false)
                            {
                                this.Values.Add(keyValuePair.Key, keyValuePair.Value);
                                addValues.Add(keyValuePair.Value);
                            }
                        }
                    });

            foreach (TValue value in addValues)
            {
                this.NotifyAddValueChanged(value);
            }
        }

        public virtual TValue Get(TKey key)
        {
            TValue value = default(TValue);

            // A missing key yields default(TValue), which cannot be told apart from a stored
            // default value.
            this.DoReadOperation(() => { this.Values.TryGetValue(key, out value); });

            return value;
        }

        public virtual TValue Get(Func<KeyValuePair<TKey, TValue>, bool> func)
        {
            TValue value = default(TValue);

            // With no match FirstOrDefault returns a default pair whose Value is default(TValue);
            // with several matches the one returned depends on the dictionary's enumeration order,
            // which is unspecified.
            this.DoReadOperation(() => { value = this.Values.FirstOrDefault(func).Value; });

            return value;
        }

        public virtual void Update(TKey key, TValue value)
        {
            this.DoWriteOperateion(
                () =>
                    {
                        TValue dicValue = default(TValue);

                        // Removing then adding makes this an insert-or-replace; it raises no event
                        // either way.
                        if (this.Values.TryGetValue(key, out dicValue))
                        {
                            this.Values.Remove(key);
                        }

                        this.Values.Add(key, value);
                    });
        }

        public void Update(
            Func<KeyValuePair<TKey, TValue>, bool> func, Action<KeyValuePair<TKey, TValue>> action)
        {
            this.DoWriteOperateion(
                () =>
                    {
                        // The matches are materialised first, so the action receives snapshot
                        // pairs while the write lock is still held.
                        var updateTmp = this.Values.Where(func).ToList();

                        updateTmp.ForEach(action);
                    });
        }

        public virtual void Remove(Func<KeyValuePair<TKey, TValue>, bool> func)
        {
            List<TValue> removeValues = new List<TValue>();

            this.DoWriteOperateion(
                () =>
                    {
                        // ToList snapshots the matches so the dictionary is not modified while
                        // Where is enumerating it.
                        var remove = this.Values.Where(func).ToList();

                        foreach (KeyValuePair<TKey, TValue> keyValuePair in remove)
                        {
                            this.Values.Remove(keyValuePair.Key);
                            removeValues.Add(keyValuePair.Value);
                        }
                    });

            if (removeValues.Count > 0)
            {
                // Every remove method passes the removed values as a List<TValue> in the sender
                // argument, even for a single key.
                this.NotifyRemoveValueChanged(removeValues);
            }
        }

        public virtual void Remove(TKey key)
        {
            List<TValue> removeValues = new List<TValue>();

            this.DoWriteOperateion(
                () =>
                    {
                        TValue dicValue = default(TValue);

                        if (this.Values.TryGetValue(key, out dicValue))
                        {
                            this.Values.Remove(key);
                            removeValues.Add(dicValue);
                        }
                    });

            if (removeValues.Count > 0)
            {
                this.NotifyRemoveValueChanged(removeValues);
            }
        }

        public virtual void Remove(List<TKey> keys)
        {
            List<TValue> removeValues = new List<TValue>();

            this.DoWriteOperateion(
                () =>
                    {
                        // Keys not present are skipped; one event carries all values removed by
                        // the call.
                        foreach (TKey key in keys)
                        {
                            TValue dicValue = default(TValue);

                            if (this.Values.TryGetValue(key, out dicValue))
                            {
                                this.Values.Remove(key);
                                removeValues.Add(dicValue);
                            }
                        }
                    });

            if (removeValues.Count > 0)
            {
                this.NotifyRemoveValueChanged(removeValues);
            }
        }

        public virtual void Clear()
        {
            List<TValue> removeValues = new List<TValue>();

            this.DoWriteOperateion(
                () =>
                    {
                        // Values are copied out before clearing so the remove event can report
                        // them.
                        removeValues.AddRange(this.Values.Values.ToList());
                        this.Values.Clear();
                    });

            if (removeValues.Count > 0)
            {
                this.NotifyRemoveValueChanged(removeValues);
            }
        }

        public virtual List<TValue> GetAll(Func<KeyValuePair<TKey, TValue>, bool> func)
        {
            // The returned list is new, so later changes to the dictionary do not alter it.
            List<TValue> values = new List<TValue>();

            this.DoReadOperation(
                () =>
                    {
                        var getAllTmp = this.Values.Where(func).ToList();

                        foreach (KeyValuePair<TKey, TValue> keyValuePair in getAllTmp)
                        {
                            values.Add(keyValuePair.Value);
                        }
                    });

            return values;
        }

        public virtual List<TValue> GetAll()
        {
            List<TValue> values = new List<TValue>();

            this.DoReadOperation(
                () =>
                    {
                        foreach (KeyValuePair<TKey, TValue> keyValuePair in this.Values)
                        {
                            values.Add(keyValuePair.Value);
                        }
                    });
            return values;
        }

        public Dictionary<TKey, TValue> GetDictionary()
        {
            Dictionary<TKey, TValue> result = new Dictionary<TKey, TValue>();

            this.DoReadOperation(
                () =>
                    {
                        foreach (KeyValuePair<TKey, TValue> keyValuePair in this.Values)
                        {
                            // Add cannot hit a duplicate here because the source keys are already
                            // unique.
                            result.Add(keyValuePair.Key, keyValuePair.Value);
                        }
                    });

            return result;
        }

        public Dictionary<TKey, TValue> GetDictionary(Func<KeyValuePair<TKey, TValue>, bool> func)
        {
            Dictionary<TKey, TValue> values = new Dictionary<TKey, TValue>();

            this.DoReadOperation(
                () =>
                    {
                        var getDictionaryTmp = this.Values.Where(func).ToList();

                        foreach (KeyValuePair<TKey, TValue> keyValuePair in getDictionaryTmp)
                        {
                            values.Add(keyValuePair.Key, keyValuePair.Value);
                        }
                    });

            return values;
        }

        /// <summary>
        /// With disposing true the entries are cleared under the write lock before DisposeLock
        /// marks the object disposed and releases the lock; SuppressFinalize runs on every path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.m_disposed)
            {
                if (disposing)
                {
                    this.DoWriteOperateion(
                        () =>
                            {
                                this.Values.Clear();
                            });
                }

                this.DisposeLock();
            }

            GC.SuppressFinalize(this);
        }

        protected void DisposeLock()
        {
            try
            {
                // Marks the object disposed before disposing the lock, and any exception from the
                // lock's Dispose is swallowed.
                if (!this.m_disposed && this.m_lock != null)
                {
                    this.m_disposed = true;

                    this.m_lock.Dispose();
                }
            }
            catch
            {
            }
        }

        protected virtual void NotifyAddValueChanged(object value)
        {
            if (!this.m_disposed && this.AddValueChanged != null)
            {
                // Each subscriber is invoked separately so one that throws is logged and the rest
                // still run; the sender argument is the added value, not the dictionary.
                Delegate[] delegates = this.AddValueChanged.GetInvocationList();

                foreach (Delegate @delegate in delegates)
                {
                    EventHandler handler = (EventHandler)@delegate;
                    try
                    {
                        handler(value, EventArgs.Empty);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(
                            LoggerType.ApplicationServer, "ThreadSafeDictionary NotifyAddValueChanged throw exception:{0} StackTrace:{1}", ex.Message, ex.StackTrace);
                    }
                }
            }
        }

        protected virtual void NotifyRemoveValueChanged(object value)
        {
            if (!this.m_disposed && this.RemoveValueChanged != null)
            {
                Delegate[] delegates = this.RemoveValueChanged.GetInvocationList();
                foreach (Delegate @delegate in delegates)
                {
                    EventHandler handler = (EventHandler)@delegate;
                    try
                    {
                        handler(value, EventArgs.Empty);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(
                            LoggerType.ApplicationServer,
                            "ThreadSafeDictionary NotifyAddValueChanged throw exception:{0} StackTrace:{1}", ex.Message, ex.StackTrace);
                    }
                }
            }
        }

        #endregion

        #region Methods

        protected void DoReadOperation(OperatitonDelegate operation)
        {
            // On a disposed instance the operation is skipped with no exception; the timeout
            // exception is thrown only while the instance is live.
            if (!this.m_disposed && this.m_lock.TryEnterReadLock(this.m_Timeout))
            {
                try
                {
                    operation();
                }
                finally
                {
                    // Exit is skipped once the lock has been disposed, because a disposed
                    // ReaderWriterLockSlim throws ObjectDisposedException.
                    if (!this.m_disposed && this.m_lock.IsReadLockHeld)
                    {
                        this.m_lock.ExitReadLock();
                    }
                }
            }
            else if (!this.m_disposed)
            {
                throw new TimeoutException("ThreadSafeDictionary read lock timeout.");
            }
        }

        protected void DoWriteOperateion(OperatitonDelegate operation)
        {
            if (!this.m_disposed && this.m_lock.TryEnterWriteLock(this.m_Timeout))
            {
                try
                {
                    operation();
                }
                finally
                {
                    // Same guard as the read path: no exit on a disposed lock, and only when this
                    // thread still holds it.
                    if (!this.m_disposed && this.m_lock.IsWriteLockHeld)
                    {
                        this.m_lock.ExitWriteLock();
                    }
                }
            }
            else if (!this.m_disposed)
            {
                throw new TimeoutException("ThreadSafeDictionary write lock timeout.");
            }
        }

        /// <summary>
        /// As an iterator this takes the read lock at the first MoveNext, not at the call, and
        /// keeps it across yields until the loop ends or the enumerator is disposed; the enumerator
        /// must finish on the same thread, and calling a write method inside the loop on that
        /// thread throws because a read lock cannot be upgraded to a write lock.
        /// </summary>
        public IEnumerator<TValue> GetEnumerator()
        {
            if (!this.m_lock.TryEnterReadLock(this.m_Timeout))
            {
                throw new TimeoutException("ThreadSafeDictionary read lock timeout.");
            }

            try
            {
                foreach (var item in this.Values)
                {
                    yield return item.Value;
                }
            }
            finally
            {
                this.m_lock.ExitReadLock();
            }
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion
    }
}
