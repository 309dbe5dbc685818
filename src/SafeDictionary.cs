/*
 * Wraps a private Dictionary behind a ReaderWriterLockSlim so that many threads can read at once
 * while writers get exclusive access. Most members pass their dictionary access as a delegate to
 * DoReadOperation or DoWriteOperateion, which take the shared or exclusive lock for at most
 * m_Timeout and throw TimeoutException when it is not granted. Once m_disposed is set, those
 * helpers skip the delegate without throwing, so later calls return their starting values (false,
 * null or default). Keys, Values, GetAll and GetDictionary copy the data into new collections
 * while the lock is held, so callers can use the results without locking. GetEnumerator instead
 * holds the read lock for the whole enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace GALBERIX.Monitoring.Utility
{
    /// <summary>
    /// 带安全锁的词典
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    public class SafeDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        /// <summary>
        /// 操作执行回调类
        /// </summary>
        protected delegate void OperatitonDelegate();

        /// <summary>
        /// 是否已释放标识
        /// </summary>
        protected bool m_disposed = false;

        /// <summary>
        /// 待操作超时时间
        /// </summary>
        protected TimeSpan m_Timeout = TimeSpan.FromSeconds(5);

        /// <summary>
        /// 读写锁
        /// </summary>
        protected ReaderWriterLockSlim m_lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// 待封装的安全词典
        /// </summary>
        private Dictionary<TKey, TValue> m_dict = new Dictionary<TKey, TValue>();

        /// <summary>
        /// 构造器
        /// </summary>
        public SafeDictionary() { }

        /// <summary>
        /// 释放资源
        /// </summary>
        ~SafeDictionary()
        {
            // Passes false: the finalizer must not wait on a lock that an abandoned enumerator
            // may still hold.
            Dispose(false);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Clears the entries under the write lock, then disposes the lock and sets m_disposed.
            // A second call finds m_disposed set and only suppresses finalization again.
            Dispose(true);
        }

        /// <summary>
        /// 是否包含指定的键
        /// </summary>
        /// <param name="key">待取得的键值</param>
        /// <returns>true:包含;false:不包含</returns>
        public virtual bool IsContain(TKey key)
        {
            bool ret = false;

            // After dispose the operation is skipped and ret stays false; a lock not taken within
            // 5 seconds throws TimeoutException.
            DoReadOperation(() => { ret = m_dict.ContainsKey(key); });

            return ret;
        }

        /// <summary>
        /// 清空数据
        /// </summary>
        public virtual void Clear()
        {
            // After dispose this does nothing and throws nothing.
            DoWriteOperateion(() => { m_dict.Clear(); });
        }

        /// <summary>
        /// 取得满足指定函数条件的值
        /// </summary>
        /// <param name="func">pred</param>
        /// <returns></returns>
        public virtual List<TValue> GetAll(Func<KeyValuePair<TKey, TValue>, bool> func)
        {
            List<TValue> retList = new List<TValue>();

            DoReadOperation(() =>
            {
                // The predicate runs while the read lock is held. It must not write to this
                // dictionary: ReaderWriterLockSlim does not allow taking the write lock while a
                // read lock is held and throws LockRecursionException. Values come back in the
                // order the dictionary enumerates them.
                List<KeyValuePair<TKey, TValue>> filterResults = m_dict.Where(func).ToList();
                foreach (KeyValuePair<TKey, TValue> item in filterResults)
                {
                    retList.Add(item.Value);
                }
            });

            return retList;
        }

        /// <summary>
        /// 取得所有值
        /// </summary>
        /// <returns></returns>
        public virtual List<TValue> GetAll()
        {
            // Builds a snapshot; after dispose the list comes back empty rather than null.
            List<TValue> retList = new List<TValue>();

            DoReadOperation(() =>
            {
                foreach (KeyValuePair<TKey, TValue> item in m_dict)
                {
                    retList.Add(item.Value);
                }
            });

            return retList;
        }

        /// <summary>
        /// 返回一个与当前词典内容完成一致的词典类
        /// </summary>
        /// <returns>词典类</returns>
        public Dictionary<TKey, TValue> GetDictionary()
        {
            // The copy uses the default key comparer, the same one m_dict is built with, so Add
            // cannot meet a duplicate key here.
            Dictionary<TKey, TValue> retDict = new Dictionary<TKey, TValue>();

            DoReadOperation(() =>
            {
                foreach (KeyValuePair<TKey, TValue> item in m_dict)
                {
                    retDict.Add(item.Key, item.Value);
                }
            });

            return retDict;
        }

        /// <summary>
        /// 返回一个与当前词典内容完成一致的词典类
        /// </summary>
        /// <param name="func">筛选的条件</param>
        /// <returns>词典类</returns>
        public Dictionary<TKey, TValue> GetDictionary(Func<KeyValuePair<TKey, TValue>, bool> func)
        {
            Dictionary<TKey, TValue> retDict = new Dictionary<TKey, TValue>();

            DoReadOperation(() =>
            {
                // Only pairs for which func returns true are copied; as in GetAll, func runs under
                // the read lock.
                List<KeyValuePair<TKey, TValue>> filterResults = m_dict.Where(func).ToList();
                foreach (KeyValuePair<TKey, TValue> item in filterResults)
                {
                    retDict.Add(item.Key, item.Value);
                }
            });

            return retDict;
        }

        /// <summary>
        /// 比较器
        /// </summary>
        public IEqualityComparer<TKey> Comparer
        {
            // Read without the lock; m_dict is assigned only once, so its comparer does not
            // change.
            get { return m_dict.Comparer; }
        }

        // 释放相关的非托管资源
        protected virtual void Dispose(bool disposing)
        {
            // Guards against running the clear and the lock disposal twice.
            if (!m_disposed)
            {
                if (disposing)
                {
                    // Only an explicit Dispose clears the entries. From the finalizer (disposing
                    // false) the lock is still disposed, but the dictionary is left alone.
                    DoWriteOperateion(() => { m_dict.Clear(); });                    
                }

                // 释放非托管资源               
                DisposeLock();
            }

            // 禁止GC再调用Finalize方法对已释放的资源进行释放
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        protected void DisposeLock()
        {
            try
            {
                // m_disposed is set before the lock is disposed, so the helpers' checks stop
                // touching the lock. Any exception from ReaderWriterLockSlim.Dispose, such as the
                // one it raises while a lock is still held, is swallowed by the empty catch, and
                // m_disposed stays true.
                if (!m_disposed && m_lock != null)
                {
                    m_disposed = true;
                    m_lock.Dispose();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// 读操作
        /// </summary>
        /// <param name="operation"></param>
        protected void DoReadOperation(OperatitonDelegate operation)
        {
            // The disposed check comes first, so short-circuit evaluation never calls
            // TryEnterReadLock on a disposed lock. Example: with the default m_Timeout of 5
            // seconds, a writer holding the lock for 6 seconds makes this call throw
            // TimeoutException after 5.
            if (!m_disposed && m_lock.TryEnterReadLock(m_Timeout))
            {
                try
                {
                    operation();
                }
                finally
                {
                    // If the instance was disposed while operation ran, the exit is skipped
                    // because the lock may already be disposed; IsReadLockHeld refers to the
                    // current thread only.
                    if (!m_disposed && m_lock.IsReadLockHeld)
                    {
                        m_lock.ExitReadLock();
                    }
                }
            }
            else if (!m_disposed)
            {
                // Reached only when the lock was not granted in time; a disposed instance returns
                // quietly instead.
                throw new TimeoutException("SafeDictionary read lock timeout.");
            }
        }

        /// <summary>
        /// 写操作
        /// </summary>
        /// <param name="operation"></param>
        protected void DoWriteOperateion(OperatitonDelegate operation)
        {
            // Same pattern as DoReadOperation, but with the exclusive lock: it waits, up to
            // m_Timeout, until every reader and any writer has let go.
            if (!m_disposed && m_lock.TryEnterWriteLock(m_Timeout))
            {
                try
                {
                    operation();
                }
                finally
                {
                    if (!m_disposed && m_lock.IsWriteLockHeld)
                    {
                        m_lock.ExitWriteLock();
                    }
                }
            }
            else if (!m_disposed)
            {
                throw new TimeoutException("SafeDictionary write lock timeout.");
            }
        }

        /// <summary>
        /// 是否包含指定的键
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool ContainsKey(TKey key)
        {
            // Goes through the virtual IsContain, so a subclass override of IsContain also changes
            // ContainsKey.
            return IsContain(key);
        }

        /// <summary>
        /// 取得所有键
        /// </summary>
        public ICollection<TKey> Keys
        {
            get 
            {
                List<TKey> keys = null;

                // Returns a copy of the keys, so enumerating it later needs no lock.
                DoReadOperation(() => { keys = new List<TKey>(m_dict.Keys); });
             
                // Null after dispose, since the delegate never ran.
                return keys; 
            }
        }

        /// <summary>
        /// 为词典添加键值对
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Add(TKey key, TValue value)
        {
            // Dictionary.Add throws ArgumentException for a key already present; the exception
            // leaves DoWriteOperateion after its finally releases the lock. The indexer setter
            // overwrites instead.
            DoWriteOperateion(() => { m_dict.Add(key, value); });
        }

        /// <summary>
        /// 移除指定的键值对
        /// </summary>
        /// <param name="key"></param>
        /// <returns>true:成功；false:失败</returns>
        public bool Remove(TKey key)
        {
            bool ret = false;

            // False both when the key is absent and after dispose.
            DoWriteOperateion(() => { ret = m_dict.Remove(key); });

            return ret;
        }

        /// <summary>
        /// 尝试取得指定键的值
        /// </summary>
        /// <param name="key">待取得的键</param>
        /// <param name="value">输出的键值</param>
        /// <returns>true:成功；false:失败</returns>
        public bool TryGetValue(TKey key, out TValue value)
        {
            bool ret = false;

            // Written out instead of using DoReadOperation because a lambda cannot capture an out
            // parameter. value is set first so it is assigned on every path, including after
            // dispose.
            value = default(TValue);
            if (!m_disposed && m_lock.TryEnterReadLock(m_Timeout))
            {
                try
                {
                    ret = m_dict.TryGetValue(key, out value);
                }
                finally
                {
                    if (!m_disposed && m_lock.IsReadLockHeld)
                    {
                        m_lock.ExitReadLock();
                    }
                }
            }
            else if (!m_disposed)
            {
                throw new TimeoutException("SafeDictionary read lock timeout.");
            }
            
            return ret;
        }

        /// <summary>
        /// 取得所有值
        /// </summary>
        public ICollection<TValue> Values
        {
            get 
            {
                List<TValue> values = null;

                // Copied the same way as Keys; null after dispose.
                DoReadOperation(() => { values = new List<TValue>(m_dict.Values); });

                return values; 
            }
        }

        /// <summary>
        /// 取得或设置指定键的值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public TValue this[TKey key]
        {
            get 
            {
                TValue temp = default(TValue);              

                // A missing key throws KeyNotFoundException from inside the lock.
                DoReadOperation(() => { temp = m_dict[key]; });

                // After dispose this returns default(TValue) instead of throwing.
                return temp;
            }
            set 
            {
                // Adds the key or overwrites its value, unlike Add.
                DoWriteOperateion(() => { m_dict[key] = value; });
            }
        }

        /// <summary>
        /// 添加一对键值
        /// </summary>
        /// <param name="item"></param>
        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
        {
            // The explicit ICollection members forward to m_dict's own implementation through the
            // cast, under the same locks. This Add throws for a duplicate key, as Add(key, value)
            // does.
            DoWriteOperateion(() =>{ (m_dict as ICollection<KeyValuePair<TKey, TValue>>).Add(item); });
        }

        /// <summary>
        /// 判断是否存在指定的键值对
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
        {
            bool ret = false;

            // True only when the key exists and its value equals item.Value under the default
            // equality comparer for TValue.
            DoReadOperation(() => { ret = (m_dict as ICollection<KeyValuePair<TKey, TValue>>).Contains(item); });

            return ret;
        }

        /// <summary>
        /// 拷贝到数组
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            // Throws ArgumentException inside the lock when array lacks room for Count items
            // starting at arrayIndex.
            DoReadOperation(() => { (m_dict as ICollection<KeyValuePair<TKey, TValue>>).CopyTo(array, arrayIndex); });
        }

        /// <summary>
        /// 词典大小
        /// </summary>
        public int Count
        {            
            // Unlike the other members, Count takes no lock and can still be read after dispose;
            // Dispose(true) has cleared it to 0 by then.
            get { return m_dict.Count; }
        }

        /// <summary>
        /// 获取词典是否只读
        /// </summary>
        bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// 移除指定的键值对
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
        {
            bool ret = false;

            // Removes the key only when its current value also equals item.Value.
            DoWriteOperateion(() => { ret = (m_dict as ICollection<KeyValuePair<TKey, TValue>>).Remove(item); });

            return ret;
        }

        /// <summary>
        /// 遍历键值对
        /// </summary>
        /// <returns></returns>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // Iterator body: the read lock is taken on the first MoveNext, not when GetEnumerator
            // is called, and with no timeout. It is released in the finally when the enumeration
            // ends or the enumerator is disposed, as foreach does; an enumerator left unfinished
            // and undisposed keeps holding it. The lock is thread-affine, so the enumeration must
            // finish on the thread that started it. Writes from that thread during the enumeration
            // throw LockRecursionException.
            m_lock.EnterReadLock();

            try
            {
                foreach (KeyValuePair<TKey, TValue> item in m_dict)
                {
                    yield return item;
                }
            }
            finally
            {
                m_lock.ExitReadLock();
            }
        }

        /// <summary>
        /// 遍历键值对
        /// </summary>
        /// <returns></returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // Non-generic callers get the same locking iterator.
            return GetEnumerator();
        }
    }
}
