/*
 * Exercises the collection helpers, the object pool, dispose-once behaviour and the shared
 * sequence-number generator through xunit facts. Two small helper types feed them: Resource counts
 * how often its dispose hook runs, and NamedCollection keys strings by their first character. Each
 * fact except the sequence test builds its own objects and checks contents, events or disposals
 * after a fixed series of calls. The sequence test works on one process-wide instance, so it
 * resets that instance before its checks. The dictionary and sequence facts also start extra
 * threads to probe locking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GALBERIX.Monitoring.Utility.Collections;
using GALBERIX.Monitoring.Utility.ObjectPool;
using QueueSender;
using Xunit;

namespace GALBERIX.Monitoring.Utility.Tests
{
    /// <summary>
    /// Counts its own disposals, so a test can tell whether a container disposed a value exactly
    /// once, not zero or twice.
    /// </summary>
    public class Resource : DisposableBase
    {
        public int Disposals { get; private set; }

        protected override void OnDispose()
        {
            // Each call of the hook adds one, so a Disposals of 1 after two Dispose calls shows
            // the base class ran the hook only once.
            Disposals++;
        }
    }

    /// <summary>
    /// Keyed by the first character, so "beta" and "bravo" share key "b", a collision the
    /// keyed-collection test relies on.
    /// </summary>
    public class NamedCollection : FixedKeyedCollection<string, string>
    {
        protected override string GetKeyForItem(string item)
        {
            return item.Substring(0, 1);
        }
    }

    public class CollectionTests
    {
        [Fact]
        public void FixedCollectionDropsTheOldestPastCapacity()
        {
            // With capacity 3, adding 1 to 5 pushes out 1 and then 2, leaving 3, 4, 5 in insertion
            // order.
            FixedCollection<int> items = new FixedCollection<int>(3);
            Enumerable.Range(1, 5).ToList().ForEach(items.Add);
            Assert.Equal(new[] { 3, 4, 5 }, items);

            // Lowering the capacity trims the oldest items at once rather than on the next add: 3
            // goes, and 4 and 5 stay.
            items.Capacity = 2;
            Assert.Equal(new[] { 4, 5 }, items);
            // A capacity of -1 lifts the bound: the two kept items plus the five added, 6 to 10,
            // give 7.
            items.Capacity = -1;
            Enumerable.Range(6, 5).ToList().ForEach(items.Add);
            Assert.Equal(7, items.Count);
            // Any negative capacity other than -1 is out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => items.Capacity = -2);
        }

        [Fact]
        public void FixedKeyedCollectionDropsTheOldestAndItsKey()
        {
            // With capacity 2, the third add evicts the first item.
            NamedCollection items = new NamedCollection { Capacity = 2 };
            items.Add("alpha");
            items.Add("beta");
            items.Add("gamma");

            Assert.Equal(new[] { "beta", "gamma" }, items);
            // Evicting "alpha" also drops its key "a", so the key lookup stays in step with the
            // items.
            Assert.False(items.Contains("a"));
            Assert.Equal("gamma", items["g"]);
            // "bravo" has key "b", which "beta" already holds, so the add is refused.
            Assert.Throws<ArgumentException>(() => items.Add("bravo"));
            // The refused add evicts nothing, so the duplicate-key check runs before any trimming.
            Assert.Equal(new[] { "beta", "gamma" }, items);
            Assert.Throws<ArgumentOutOfRangeException>(() => items.Capacity = -2);
        }

        [Fact]
        public void SafeDictionaryAddsGetsUpdatesRemovesAndFilters()
        {
            SafeDictionary<string, int> dictionary = new SafeDictionary<string, int>();
            dictionary.Add("a", 1);
            dictionary["b"] = 2;
            // Setting the indexer on an existing key replaces the value where Add would throw.
            dictionary["a"] = 10;

            int value;
            Assert.True(dictionary.TryGetValue("a", out value));
            Assert.Equal(10, value);
            // GetAll returns the values of the matching pairs, and GetDictionary returns the
            // matching pairs as a dictionary: only "a" qualifies, since 10 > 5 and 2 is not.
            Assert.Equal(new[] { 2 }, dictionary.GetAll(p => p.Key == "b"));
            Assert.Equal(new[] { "a" }, dictionary.GetDictionary(p => p.Value > 5).Keys);
            Assert.True(dictionary.Remove("a"));
            Assert.False(dictionary.ContainsKey("a"));
            Assert.Single(dictionary);

            // Keys and Values are copies, which a later write leaves as they were.
            ICollection<string> keys = dictionary.Keys;
            ICollection<int> values = dictionary.Values;
            dictionary.Add("c", 3);
            Assert.Equal(new[] { "b" }, keys.ToArray());
            Assert.Equal(new[] { 2 }, values.ToArray());

            // A write that cannot take the lock while an enumeration holds it fails instead of
            // being lost.
            Exception error = null;
            using (IEnumerator<KeyValuePair<string, int>> reader = dictionary.GetEnumerator())
            {
                reader.MoveNext();
                // The writer runs on its own thread so that it is not the thread holding the lock,
                // and it stores its exception because an exception thrown on another thread would
                // not reach the assertions.
                Thread writer = new Thread(() => { try { dictionary["d"] = 4; } catch (Exception ex) { error = ex; } });
                writer.Start();
                // Joining inside the using block keeps the enumerator alive for the whole write
                // attempt, so the test waits out the writer's timeout before the enumerator is
                // disposed.
                writer.Join();
            }
            Assert.IsType<TimeoutException>(error);
        }

        [Fact]
        public void ThreadSafeDictionaryRaisesAddAndRemoveEvents()
        {
            ThreadSafeDictionary<string, string> dictionary = new ThreadSafeDictionary<string, string>();
            List<object> added = new List<object>();
            List<object> removed = new List<object>();
            dictionary.AddValueChanged += (value, e) => added.Add(value);
            dictionary.RemoveValueChanged += (value, e) => removed.Add(value);

            dictionary.Add("a", "alpha");
            // A second Add for key "a" keeps "alpha" and raises no event, as the added list and
            // the later GetAll show.
            dictionary.Add("a", "again");
            dictionary.Add("b", "beta");
            // Update changes the stored value without raising the add event.
            dictionary.Update("b", "bravo");
            Assert.Equal(new object[] { "alpha", "beta" }, added);
            Assert.Equal("bravo", dictionary.Get("b"));
            Assert.Equal(new[] { "alpha" }, dictionary.GetAll(p => p.Key == "a"));

            dictionary.Remove("a");
            Assert.False(dictionary.IsContain("a"));
            // The remove event carries a List<string> of the removed values, and a Remove call for
            // one key raises one event.
            Assert.Equal(new[] { "alpha" }, (List<string>)removed.Single());
            // Clear raises a single remove event holding every value still stored, here only
            // "bravo".
            dictionary.Clear();
            Assert.Equal(0, dictionary.Count());
            Assert.Equal(new[] { "bravo" }, (List<string>)removed.Last());

            // A bulk add reports each value it added, and only those.
            dictionary.Add("c", "charlie");
            // Key "c" is already present, so only "delta" is added and reported; "charlie" came
            // from the single Add above.
            dictionary.Add(new Dictionary<string, string> { { "c", "again" }, { "d", "delta" } });
            Assert.Equal(new object[] { "alpha", "beta", "charlie", "delta" }, added);

            // A stored null is updated and removed like any value.
            dictionary.Update("d", null);
            dictionary.Update("d", "delta");
            dictionary.Update("d", null);
            dictionary.Remove("d");
            Assert.False(dictionary.IsContain("d"));

            // Removing a missing key of a struct-valued dictionary reports nothing.
            ThreadSafeDictionary<string, int> numbers = new ThreadSafeDictionary<string, int>();
            numbers.RemoveValueChanged += (value, e) => removed.Add(value);
            // The count is taken first so that any event raised by the next two calls would show
            // as growth.
            int removals = removed.Count;
            numbers.Remove("missing");
            // Removing by a list of keys reports nothing either when none of the keys is present.
            numbers.Remove(new List<string> { "missing" });
            Assert.Equal(removals, removed.Count);
        }

        [Fact]
        public void DisposableDictionaryDisposesRemovedReplacedAndClearedValues()
        {
            ThreadSafeDisposableDictionary<string, Resource> dictionary = new ThreadSafeDisposableDictionary<string, Resource>();
            Resource removed = new Resource();
            Resource replaced = new Resource();
            Resource cleared = new Resource();
            dictionary.Add("removed", removed);
            dictionary.Add("kept", replaced);
            // Remove disposes "removed", Update then disposes the value it replaces, and Clear
            // disposes "cleared", each exactly once.
            dictionary.Remove("removed");
            dictionary.Update("kept", cleared);
            dictionary.Clear();

            Assert.Equal(1, removed.Disposals);
            Assert.Equal(1, replaced.Disposals);
            Assert.Equal(1, cleared.Disposals);
            Assert.Equal(0, dictionary.Count());
        }

        [Fact]
        public void ObjectPoolReusesObjectsAndDisposesThemWithThePool()
        {
            int created = 0;
            // The factory counts its calls so the test can tell a reused object from a fresh one.
            ObjectPool<Resource> pool = new ObjectPool<Resource>(() => { created++; return new Resource(); });
            Resource first = pool.GetObject();
            pool.PutObject(first);
            // A returned object comes back out instead of a new one, so the factory ran only once.
            Assert.Same(first, pool.GetObject());
            Assert.Equal(1, created);

            // The object is put back so the pool holds it when disposed, and disposing the pool
            // disposes the objects it holds.
            pool.PutObject(first);
            pool.Dispose();
            Assert.Equal(1, first.Disposals);
            Assert.Throws<ObjectDisposedException>(() => pool.GetObject());
        }

        [Fact]
        public void OnDisposeRunsOnce()
        {
            Resource resource = new Resource();
            resource.Dispose();
            resource.Dispose();
            Assert.Equal(1, resource.Disposals);
        }

        [Fact]
        public void SequenceNumbersIncrementWrapAndReset()
        {
            // The instance is shared by the whole process; Reset makes the first number 1 whatever
            // happened to it before.
            SequenceNumberGenerator generator = SequenceNumberGenerator.Instance;
            generator.Reset();
            Assert.Equal(1, generator.Gennerate());
            Assert.Equal(2, generator.Gennerate());

            // Drives the counter to its maximum; the next number wraps to 1, not 0.
            while (generator.SequenceNumber < SequenceNumberGenerator.MAX_SEQUENCE_NUM)
            {
                generator.Gennerate();
            }
            Assert.Equal(1, generator.Gennerate());
            generator.Reset();
            // After Reset the counter reads 0 again, so the threaded run below starts from 1.
            Assert.Equal(0, generator.SequenceNumber);

            // Callers on several threads each get their own number.
            List<ushort> numbers = new List<ushort>();
            // Three threads draw 20000 numbers each, and 60000 distinct values means no two calls
            // got the same number. Because the counter starts at 0 after Reset, a wrap during this
            // run would repeat values and fail the count.
            List<Thread> threads = Enumerable.Range(0, 3).Select(i => new Thread(() =>
            {
                ushort[] own = Enumerable.Range(0, 20000).Select(n => generator.Gennerate()).ToArray();
                // List<T> has no locking of its own, so each thread appends its whole batch under
                // a lock.
                lock (numbers)
                {
                    numbers.AddRange(own);
                }
            })).ToList();
            threads.ForEach(t => t.Start());
            threads.ForEach(t => t.Join());
            Assert.Equal(60000, numbers.Distinct().Count());
        }
    }
}
