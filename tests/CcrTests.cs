/*
 * Tests queues made by QueueFactory: activation, suspension, depth and rate policies, dispatcher
 * sharing and draining. Most tests give the queue Handle, which records each item in m_Handled,
 * and then wait up to ten seconds for the expected count. HandlingThread runs one item in a new
 * application domain with its own config file, so the appSettings under test never reach this
 * domain. The class fixture disposes GlobalDispatcher after the last test.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using GALBERIX.Monitoring.Utility.Ccr;
using Microsoft.Ccr.Core;
using Xunit;

namespace GALBERIX.Monitoring.Utility.Tests
{
    /// <summary>
    /// Ends the dispatchers' threads once the queue tests are done.
    /// </summary>
    public sealed class DispatcherCleanup : IDisposable
    {
        public void Dispose()
        {
            GlobalDispatcher.Dispose();
        }
    }

    public class CcrTests : IClassFixture<DispatcherCleanup>
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test starts empty. All queues a test
        /// creates add to this one list, so counts grow across a test's halves. The lock is needed
        /// because dispatcher threads add while the test thread reads.
        /// </summary>
        private readonly List<int> m_Handled = new List<int>();

        private void Handle(int item)
        {
            lock (m_Handled)
            {
                m_Handled.Add(item);
            }
        }

        private int Handled
        {
            get
            {
                lock (m_Handled)
                {
                    return m_Handled.Count;
                }
            }
        }

        private static void Push(IQueue<int> queue, int count)
        {
            for (int i = 0; i < count; i++)
            {
                queue.Push(i);
            }
        }

        /// <summary>
        /// Handles one item from QueueFactory in an application domain whose config holds the given
        /// appSettings, and returns the name of the thread that ran it ("pool" for the thread pool).
        /// </summary>
        private static string HandlingThread(string appSettings)
        {
            string configFile = Path.GetTempFileName();
            File.WriteAllText(configFile, "<configuration><appSettings>" + appSettings + "</appSettings></configuration>");
            AppDomainSetup setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = configFile };
            AppDomain domain = AppDomain.CreateDomain("ccr", null, setup);
            try
            {
                // DoCallBack runs the static HandleOneItem inside the new domain. Its answer comes
                // back through the domain's data slot, which is read before the finally block
                // unloads the domain.
                domain.DoCallBack(HandleOneItem);
                return (string)domain.GetData("thread");
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(configFile);
            }
        }

        private static void HandleOneItem()
        {
            ManualResetEvent handled = new ManualResetEvent(false);
            IQueue<int> queue = QueueFactory<int>.CreateQueue(1, "ccr-domain", item =>
                {
                    AppDomain.CurrentDomain.SetData("thread", Thread.CurrentThread.IsThreadPoolThread ? "pool" : Thread.CurrentThread.Name);
                    handled.Set();
                });
            queue.Activate();
            queue.Push(1);
            // The wait is bounded, so a handler that never runs gives HandlingThread null and
            // fails its assertion instead of hanging.
            handled.WaitOne(TimeSpan.FromSeconds(10));
            GlobalDispatcher.Dispose();
        }

        [Fact]
        public void PushedItemsReachTheHandler()
        {
            // Nothing takes pushed items before Activate, so both stay in the port. Activate then
            // delivers those two and the third push, leaving the port empty.
            IQueue<int> queue = QueueFactory<int>.CreateQueue(2, "ccr-push", Handle);
            Push(queue, 2);
            Assert.Equal(2, queue.PortItemCount);

            queue.Activate();
            queue.Push(2);
            Wait.For(() => Handled == 3);
            Assert.Equal(0, queue.PortItemCount);
            queue.Dispose();
        }

        [Fact]
        public void ExclusiveActivationHandlesOneItemAtATime()
        {
            // running counts handlers in progress and most keeps its peak. The 50 ms sleep keeps
            // handlers overlapping long enough for concurrency to show.
            int running = 0;
            int most = 0;
            Handler<int> handler = item =>
                {
                    int now = Interlocked.Increment(ref running);
                    InterlockedMax(ref most, now);
                    Thread.Sleep(50);
                    Interlocked.Decrement(ref running);
                    Handle(item);
                };

            IQueue<int> exclusive = QueueFactory<int>.CreateQueue(4, "ccr-exclusive", handler);
            exclusive.ActivateExclusive();
            Push(exclusive, 8);
            Wait.For(() => Handled == 8);
            Assert.Equal(1, most);

            // most is not reset. The exclusive half left it at 1, so a value above 1 can only come
            // from this concurrent queue.
            IQueue<int> concurrent = QueueFactory<int>.CreateQueue(4, "ccr-concurrent", handler);
            concurrent.Activate();
            Push(concurrent, 8);
            Wait.For(() => Handled == 16);
            Assert.True(most > 1);
        }

        /// <summary>
        /// Retries when another thread changes target between the read and the exchange. With
        /// target 1 and value 2, the exchange stores 2 and returns 1, which ends the loop.
        /// </summary>
        private static void InterlockedMax(ref int target, int value)
        {
            int seen;
            while ((seen = target) < value && Interlocked.CompareExchange(ref target, value, seen) != seen)
            {
            }
        }

        [Fact]
        public void SuspendedQueueHoldsItemsUntilResume()
        {
            // Once activated, the receiver takes items from the port at once, so while the queue
            // is suspended they wait in the dispatcher queue. The 200 ms sleep gives the threads
            // time to run them, and the zero count rules that out.
            IQueue<int> queue = QueueFactory<int>.CreateQueue(2, "ccr-suspend", Handle);
            queue.Activate();
            queue.Suspend();
            Push(queue, 3);
            Thread.Sleep(200);
            Assert.Equal(0, Handled);
            Assert.Equal(3, queue.QueueItemCount);

            queue.Resume();
            Wait.For(() => Handled == 3);
        }

        [Fact]
        public void DepthPoliciesDropOrMakeThePosterWait()
        {
            // The queue is suspended with a depth of 2, so it keeps items 0 and 1 and drops the
            // other three pushes.
            IQueue<int> discard = QueueFactory<int>.CreateQueue(2, "ccr-depth", Handle, TaskExecutionPolicy.ConstrainQueueDepthDiscardTasks, 2);
            discard.Activate();
            discard.Suspend();
            Push(discard, 5);
            Assert.Equal(2, discard.QueueItemCount);
            discard.Resume();
            Wait.For(() => Handled == 2);

            // With a depth of 1, item 1 fills the suspended queue, so the poster's push stays
            // blocked until Resume. Handled reaches 2 + 2 = 4, and the pause checks that it does
            // not grow.
            IQueue<int> throttle = QueueFactory<int>.CreateQueue(2, "ccr-depth", Handle, TaskExecutionPolicy.ConstrainQueueDepthThrottleExecution, 1);
            throttle.Activate();
            throttle.Suspend();
            throttle.Push(1);
            Thread poster = new Thread(() => throttle.Push(2));
            poster.Start();
            Assert.False(poster.Join(300));
            throttle.Resume();
            Assert.True(poster.Join(5000));
            Wait.For(() => Handled == 4);
            Thread.Sleep(200);
            Assert.Equal(4, Handled);
        }

        [Fact]
        public void RatePoliciesDropOrThrottle()
        {
            // The ten pushes take far less than a second, so the test expects 3 scheduled and 7
            // dropped.
            IQueue<int> discard = QueueFactory<int>.CreateQueue(2, "ccr-rate", Handle, TaskExecutionPolicy.ConstrainSchedulingRateDiscardTasks, 3D);
            discard.Activate();
            Push(discard, 10);
            Wait.For(() => Handled == 3);
            Assert.Equal(3D, discard.CurrentSchedulingRate);

            // Items 0 to 4 go at once, and item 5 must wait until the first is a second old. The
            // 900 ms bound allows for timer slack, and Handled ends at 3 + 10 = 13.
            IQueue<int> throttle = QueueFactory<int>.CreateQueue(2, "ccr-rate", Handle, TaskExecutionPolicy.ConstrainSchedulingRateThrottleExecution, 5D);
            throttle.Activate();
            Stopwatch watch = Stopwatch.StartNew();
            Push(throttle, 10);
            Assert.True(watch.ElapsedMilliseconds >= 900);
            Wait.For(() => Handled == 13);
        }

        [Fact]
        public void AppSettingsPickTheSharedDispatcher()
        {
            ConcurrentQueue<string> threads = new ConcurrentQueue<string>();
            Handler<int> handler = item => threads.Enqueue(Thread.CurrentThread.Name);

            // The same dispatcher name makes both queues share one dispatcher, whose threads carry
            // that name.
            IQueue<int> first = QueueFactory<int>.CreateQueue(1, "ccr-shared", "first", handler);
            IQueue<int> second = QueueFactory<int>.CreateQueue(3, "ccr-shared", "second", handler);
            first.Activate();
            second.Activate();
            first.Push(1);
            second.Push(2);
            Wait.For(() => threads.Count == 2);
            Assert.Equal(new[] { "ccr-shared", "ccr-shared" }, threads.ToArray());
            Assert.True(GlobalDispatcher.Dispatchers.ContainsKey("ccr-shared"));

            // With no appSettings, the thread is named after the queue's dispatcher. With
            // globalthread set to true, the test expects Golbal, with or without threadCount.
            Assert.Equal("ccr-domain", HandlingThread(string.Empty));
            Assert.Equal("Golbal", HandlingThread("<add key='globalthread' value='true' />"));
            Assert.Equal("Golbal", HandlingThread("<add key='globalthread' value='true' /><add key='threadCount' value='2' />"));
        }

        [Fact]
        public void PrepareDisposeWaitsForADrainedQueue()
        {
            // Five items at 300 ms each on one exclusive handler take about 1.5 s. After
            // PrepareDispose, the last item may still be running.
            IQueue<int> queue = QueueFactory<int>.CreateQueue(1, "ccr-drain", item => { Thread.Sleep(300); Handle(item); });
            queue.ActivateExclusive();
            Push(queue, 5);

            queue.PrepareDispose(log4net.LogManager.GetLogger("ccr"), 30);
            Assert.Equal(0, queue.QueueItemCount + queue.PortItemCount);
            Assert.True(Handled >= 4);
            queue.Dispose();
        }
    }
}
