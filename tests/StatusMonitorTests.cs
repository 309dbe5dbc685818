/*
 * Tests StatusMonitor, which runs a check on a target every CheckInterval and raises
 * ObjectStatusChanged when the resulting status changes. It also tests the helpers
 * TimeOutOperation and IntervalActionThread. Watch subscribes before Start and gathers events in a
 * ConcurrentQueue, because they are raised off the test thread; the tests then poll that queue
 * with Wait.For. Short intervals keep the runs fast, while the crash-delay tests depend on
 * measured elapsed time.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using GALBERIX.Monitoring.Utility.StatusMonitor;
using Xunit;

namespace GALBERIX.Monitoring.Utility.Tests
{
    public class StatusMonitorTests
    {
        private static ConcurrentQueue<StatusChangedArgs<string>> Watch(StatusMonitor<string> monitor)
        {
            ConcurrentQueue<StatusChangedArgs<string>> changes = new ConcurrentQueue<StatusChangedArgs<string>>();
            // Handlers are added before Start is called, so the first change, the one from
            // Unknown, is not missed.
            monitor.ObjectStatusChanged += (sender, e) => changes.Enqueue(e);
            return changes;
        }

        [Fact]
        public void PassingChecksGiveOkayAndAMixGivesFault()
        {
            bool healthy = true;
            // A check that throws counts as a failed check.
            using (StatusMonitor<string> monitor = new StatusMonitor<string>(host => healthy ? true : throw new TimeoutException("probe"), "host") { CheckInterval = TimeSpan.FromMilliseconds(50) })
            {
                ConcurrentQueue<StatusChangedArgs<string>> changes = Watch(monitor);
                monitor.Start();
                // The first passing check moves the status from Unknown to Okay. Further passes
                // raise nothing, so the count stays at 1 until healthy changes.
                Wait.For(() => changes.Count == 1);
                StatusChangedArgs<string> okay = changes.ToArray()[0];
                Assert.Equal(ObjectStatus.Unknown, okay.OrginalStatus);
                Assert.Equal(ObjectStatus.Okay, okay.CurrentStatus);
                Assert.Equal("host", okay.Target);

                // After a run of passing checks, failing checks are expected to report Fault
                // rather than Crash.
                healthy = false;
                Wait.For(() => changes.Count == 2);
                Assert.Equal(ObjectStatus.Fault, changes.ToArray()[1].CurrentStatus);
                monitor.Stop();
            }
        }

        [Fact]
        public void CrashIsReportedOnlyAfterTheDelay()
        {
            // Every check fails, so the only change expected is to Crash, once the 800 ms delay
            // has run out.
            using (StatusMonitor<string> monitor = new StatusMonitor<string>(host => false, "host") { CheckInterval = TimeSpan.FromMilliseconds(50), ObjectCrashDelayTime = TimeSpan.FromMilliseconds(800) })
            {
                ConcurrentQueue<StatusChangedArgs<string>> changes = Watch(monitor);
                Stopwatch watch = Stopwatch.StartNew();
                monitor.Start();
                Wait.For(() => changes.Count == 1);

                // 950 ms is the 800 ms delay plus three 50 ms check intervals; the monitor is
                // expected to take at least that long before reporting.
                Assert.True(watch.ElapsedMilliseconds >= 950);
                StatusChangedArgs<string> crash = changes.ToArray()[0];
                Assert.Equal(ObjectStatus.Crash, crash.CurrentStatus);
                // False because no passing check came within the delay.
                Assert.False(crash.IsRecoverInCrashDelayTime);
            }
        }

        [Fact]
        public void RecoveryWithinTheDelayIsFlaggedAndTheCrashDropped()
        {
            bool healthy = false;
            int checks = 0;
            using (StatusMonitor<string> monitor = new StatusMonitor<string>(host => { Interlocked.Increment(ref checks); return healthy; }, "host") { CheckInterval = TimeSpan.FromMilliseconds(50), ObjectCrashDelayTime = TimeSpan.FromSeconds(2) })
            {
                ConcurrentQueue<StatusChangedArgs<string>> changes = Watch(monitor);
                monitor.Start();
                // Five 50 ms checks all fail inside the 2 s delay, and no event is expected yet.
                Wait.For(() => checks >= 5);
                Assert.Empty(changes);

                healthy = true;
                // Recovering inside the delay gives a single change from Crash to Fault, flagged
                // with IsRecoverInCrashDelayTime.
                Wait.For(() => changes.Count == 1);
                StatusChangedArgs<string> recovery = changes.ToArray()[0];
                Assert.Equal(ObjectStatus.Crash, recovery.OrginalStatus);
                Assert.Equal(ObjectStatus.Fault, recovery.CurrentStatus);
                Assert.True(recovery.IsRecoverInCrashDelayTime);

                // Waiting past the 2 s delay shows that the pending crash report is dropped rather
                // than raised late.
                Thread.Sleep(2500);
                Assert.DoesNotContain(changes, c => c.CurrentStatus == ObjectStatus.Crash);
            }
        }

        [Fact]
        public void TimeOutOperationReturnsAtItsTimeout()
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The 5 s operation is left running; Run is expected to return near its 200 ms
            // timeout.
            TimeOutOperation.Run(() => Thread.Sleep(5000), TimeSpan.FromMilliseconds(200));
            Assert.True(watch.ElapsedMilliseconds < 2000);

            object seen = null;
            // The state overload passes "done" to the operation, and the assignment shows the
            // operation ran before Run returned.
            TimeOutOperation.Run(state => seen = state, "done", TimeSpan.FromSeconds(5));
            Assert.Equal("done", seen);

            // The operation's exception reaches the caller.
            Assert.Throws<InvalidOperationException>(() => TimeOutOperation.Run(() => { throw new InvalidOperationException("probe"); }, TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void IntervalActionRepeatsUntilDisposed()
        {
            int runs = 0;
            // With 1 as the interval, expecting three runs after 2.5 s implies a run at start and
            // then one each second.
            IntervalActionThread thread = new IntervalActionThread(1, "interval", () => Interlocked.Increment(ref runs));
            thread.Start();
            Thread.Sleep(2500);
            Assert.Equal(3, runs);

            // After Dispose the count must stay at 3 for longer than a full interval.
            thread.Dispose();
            Thread.Sleep(1500);
            Assert.Equal(3, runs);
        }
    }
}
