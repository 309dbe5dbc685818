/*
 * Tests the task library, in which TaskScheduler hands posted Tasks to OptimizedTaskQueue
 * instances. Each queue's enqueue action, dequeue mode, execution mode and retry count decide
 * which tasks run, in what order and on how many workers. Run blocks a serial queue's worker with
 * a gated first task, so all the labelled tasks are queued before any of them runs and the
 * recorded order shows the queue's rules. Other tests cover results, retries, cancellation,
 * per-type queues, parallel workers, delayed execution and a post after a minute of idling. Task,
 * TaskScheduler and TaskStatus are aliased to the library's own types.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using GALBERIX.Monitoring.Utility.Tasks;
using Xunit;
using Task = GALBERIX.Monitoring.Utility.Tasks.Task;
using TaskScheduler = GALBERIX.Monitoring.Utility.Tasks.TaskScheduler;
using TaskStatus = GALBERIX.Monitoring.Utility.Tasks.TaskStatus;

namespace GALBERIX.Monitoring.Utility.Tests
{
    public class TaskTests
    {
        /// <summary>
        /// Holds the queue's worker with a first task, posts one task a label (its UniqueName is the
        /// label's first letter), releases the worker and returns the labels in the order they ran.
        /// </summary>
        private static List<string> Run(TaskEnqueueAction action, TaskDequeueMode mode, params string[] labels)
        {
            // A serial queue runs one task at a time, so while holder runs every later task waits
            // in the queue.
            TaskScheduler scheduler = new TaskScheduler(() => new OptimizedTaskQueue(action, mode, TasksExecutionMode.Serial));
            ManualResetEvent gate = new ManualResetEvent(false);
            Task holder = new Task(() => gate.WaitOne()) { UniqueName = "holder" };
            holder.Post(scheduler);
            // Waiting until holder is running takes it out of the queue, so it cannot affect how
            // the labelled tasks are placed.
            Wait.For(() => holder.Status == TaskStatus.Running);

            List<string> ran = new List<string>();
            // Only the first letter becomes the UniqueName, so "a1" and "a2" share "a", which is
            // the key the enqueue actions compare. The lock guards ran because tasks run off the
            // test thread.
            List<Task> tasks = labels.Select(label => new Task(() => { lock (ran) { ran.Add(label); } }) { UniqueName = label.Substring(0, 1) }).ToList();
            tasks.ForEach(t => t.Post(scheduler));
            gate.Set();
            // Waits for IsFinished rather than completion, because refused or replaced tasks never
            // run and are expected to count as finished.
            Wait.For(() => tasks.All(t => t.IsFinished));
            return ran;
        }

        [Fact]
        public void TasksRunInQueueOrder()
        {
            Assert.Equal(new[] { "a1", "a2", "b1" }, Run(TaskEnqueueAction.EnqueueDirectly, TaskDequeueMode.FIFO, "a1", "a2", "b1"));
            // LIFO takes the newest task first, which reverses the posting order.
            Assert.Equal(new[] { "b1", "a2", "a1" }, Run(TaskEnqueueAction.EnqueueDirectly, TaskDequeueMode.LIFO, "a1", "a2", "b1"));
        }

        [Fact]
        public void EnqueueActionsActAsDocumented()
        {
            // AfterIfQueued: a1 and b1 are queued, then a2 finds a queued "a" and goes right after
            // it, giving a1, a2, b1.
            Assert.Equal(new[] { "a1", "a2", "b1" }, Run(TaskEnqueueAction.AfterIfQueued, TaskDequeueMode.FIFO, "a1", "b1", "a2"));
            // BeforeIfQueued: b2 goes ahead of the queued b1, giving a1, b2, b1.
            Assert.Equal(new[] { "a1", "b2", "b1" }, Run(TaskEnqueueAction.BeforeIfQueued, TaskDequeueMode.FIFO, "a1", "b1", "b2"));
            // KeepIfQueued keeps the queued a1 and refuses a2.
            Assert.Equal(new[] { "a1", "b1" }, Run(TaskEnqueueAction.KeepIfQueued, TaskDequeueMode.FIFO, "a1", "a2", "b1"));
            // ReplaceIfQueued removes the queued a1 and adds a2 at the end rather than in a1's
            // place, giving b1, a2.
            Assert.Equal(new[] { "b1", "a2" }, Run(TaskEnqueueAction.ReplaceIfQueued, TaskDequeueMode.FIFO, "a1", "b1", "a2"));
            // KeepNoneIfQueued removes the queued a1 and refuses a2 as well, so only b1 runs.
            Assert.Equal(new[] { "b1" }, Run(TaskEnqueueAction.KeepNoneIfQueued, TaskDequeueMode.FIFO, "a1", "a2", "b1"));
        }

        [Fact]
        public void RefusedTaskIsMarkedInvalid()
        {
            TaskScheduler scheduler = new TaskScheduler(() => new OptimizedTaskQueue(TaskEnqueueAction.KeepIfQueued, TaskDequeueMode.FIFO, TasksExecutionMode.Serial));
            ManualResetEvent gate = new ManualResetEvent(false);
            new Task(() => gate.WaitOne()) { UniqueName = "holder" }.Post(scheduler);
            Task first = new Task(() => { }) { UniqueName = "same" };
            Task second = new Task(() => { }) { UniqueName = "same" };
            first.Post(scheduler);
            second.Post(scheduler);

            // Checked while holder still blocks the worker: first waits in the queue, and second,
            // with the same UniqueName, is refused at once as Invalid.
            Assert.Equal(TaskStatus.WaitingToRun, first.Status);
            Assert.Equal(TaskStatus.Invalid, second.Status);
            gate.Set();
            Wait.For(() => first.Status == TaskStatus.RanToCompletion);
        }

        [Fact]
        public void ResultReturnsTheValue()
        {
            TaskScheduler scheduler = new TaskScheduler(() => new OptimizedTaskQueue());
            Task<int> task = new Task<int>(() => { Thread.Sleep(150); return 6 * 7; });
            Stopwatch watch = Stopwatch.StartNew();
            task.Post(scheduler);
            int otherResult = 0;
            // A second thread reads Result at the same time, to show that both readers block and
            // then receive the same value.
            Thread reader = new Thread(() => otherResult = task.Result);
            reader.Start();

            // Every waiting reader gets the value as soon as the task has run to completion.
            Assert.Equal(42, task.Result);
            reader.Join();
            Assert.Equal(42, otherResult);
            // Result must have waited for at least the 150 ms sleep, and not much longer.
            Assert.InRange(watch.ElapsedMilliseconds, 150, 1000);
        }

        [Fact]
        public void FailingTaskRetriesUpToMaxRetryCountThenIsCastAway()
        {
            TaskScheduler scheduler = new TaskScheduler(() => new OptimizedTaskQueue { MaxRetryCount = 2 });
            Task<int> task = new Task<int>(() => { throw new InvalidOperationException("broken"); });
            ConcurrentQueue<TaskStatus> statuses = new ConcurrentQueue<TaskStatus>();
            task.StatusChanged += (s, e) => statuses.Enqueue(e.CurrentStatus);
            task.Post(scheduler);

            // Waits for the four changes listed in the assertion below. With MaxRetryCount 2,
            // RetryCount ends at 2 and the failure is kept in FaultException.
            Wait.For(() => statuses.Count == 4);
            Assert.Equal(TaskStatus.CastAway, task.Status);
            Assert.Equal(2, task.RetryCount);
            Assert.Equal("broken", task.FaultException.Message);
            Assert.Equal(new[] { TaskStatus.WaitingToRun, TaskStatus.Running, TaskStatus.Retrying, TaskStatus.CastAway }, statuses.ToArray());
            // Reading Result on a cast-away task throws InvalidOperationException instead of
            // returning a value.
            Assert.Throws<InvalidOperationException>(() => task.Result);

            // Without retries the task goes from Running to CastAway, reported once.
            scheduler = new TaskScheduler(() => new OptimizedTaskQueue { MaxRetryCount = 0 });
            task = new Task<int>(() => { throw new InvalidOperationException("broken"); });
            ConcurrentQueue<TaskStatusChangedEventArgs> changes = new ConcurrentQueue<TaskStatusChangedEventArgs>();
            task.StatusChanged += (s, e) => changes.Enqueue(e);
            task.Post(scheduler);

            Wait.For(() => task.IsFinished);
            // The pause lets any late StatusChanged event arrive before the list is compared, so a
            // duplicate report would fail the test.
            Thread.Sleep(100);
            Assert.Equal(new[] { "Created>WaitingToRun", "WaitingToRun>Running", "Running>CastAway" }, changes.Select(e => e.OrginalStatus + ">" + e.CurrentStatus));
        }

        [Fact]
        public void CancelStopsACreatedOrRunningTask()
        {
            TaskScheduler scheduler = new TaskScheduler(() => new OptimizedTaskQueue());
            Task created = new Task(() => { });
            // Cancelling a task that was never posted marks it Canceled, and posting it afterwards
            // throws.
            created.Cancel();
            Assert.Equal(TaskStatus.Canceled, created.Status);
            Assert.Throws<InvalidOperationException>(() => created.Post(scheduler));

            Task running = new Task(() => Thread.Sleep(Timeout.Infinite));
            Task queued = new Task(() => { });
            Task next = new Task(() => { });
            // queued and next are posted behind running, whose sleep never ends.
            running.Post(scheduler);
            queued.Post(scheduler);
            next.Post(scheduler);
            Wait.For(() => running.Status == TaskStatus.Running);
            ConcurrentQueue<TaskStatusChangedEventArgs> changes = new ConcurrentQueue<TaskStatusChangedEventArgs>();
            queued.StatusChanged += (s, e) => changes.Enqueue(e);
            // changes is checked straight away, so cancelling a waiting task must raise its single
            // WaitingToRun-to-Canceled event synchronously.
            queued.Cancel();
            Assert.Equal(new[] { "WaitingToRun>Canceled" }, changes.Select(e => e.OrginalStatus + ">" + e.CurrentStatus));
            // Cancelling the endlessly sleeping task is expected to free the queue, so that next
            // still runs to completion.
            running.Cancel();

            Assert.Equal(TaskStatus.Canceled, running.Status);
            Wait.For(() => next.Status == TaskStatus.RanToCompletion);
        }

        [Fact]
        public void PerTypeRuleGivesEachTaskTypeItsOwnQueue()
        {
            int created = 0;
            // created counts calls to the queue factory. Task types 1, 2 and 1 need two queues,
            // and the third task reuses type 1's queue.
            TaskScheduler scheduler = new TaskScheduler(TaskQueueRule.PerTypeInOneQueue, () => { created++; return new OptimizedTaskQueue(); });
            List<Task> tasks = new[] { 1, 2, 1 }.Select(type => new Task(() => { }) { TaskType = type }).ToList();
            tasks.ForEach(t => t.Post(scheduler));

            Wait.For(() => tasks.All(t => t.Status == TaskStatus.RanToCompletion));
            Assert.Equal(2, created);
        }

        [Fact]
        public void ParallelQueueAddsWorkers()
        {
            TaskScheduler scheduler = new TaskScheduler(() => new OptimizedTaskQueue(TaskEnqueueAction.EnqueueDirectly, TaskDequeueMode.FIFO, TasksExecutionMode.Parallel));
            ManualResetEvent gate = new ManualResetEvent(false);
            new Task(() => gate.WaitOne()).Post(scheduler);
            HashSet<int> threads = new HashSet<int>();
            // Each task records its thread id under a lock and then sleeps, which gives a parallel
            // queue time to add workers.
            List<Task> tasks = Enumerable.Range(0, 4).Select(i => new Task(() => { lock (threads) { threads.Add(Thread.CurrentThread.ManagedThreadId); } Thread.Sleep(200); })).ToList();
            tasks.ForEach(t => t.Post(scheduler));
            gate.Set();

            Wait.For(() => tasks.All(t => t.IsFinished));
            // More than one thread id shows that the tasks ran on several workers.
            Assert.True(threads.Count > 1);
        }

        [Fact]
        public void TimedTaskRunsAfterItsDelay()
        {
            TimingTaskExecutor executor = new TimingTaskExecutor(new TaskScheduler(() => new OptimizedTaskQueue()));
            Stopwatch watch = Stopwatch.StartNew();
            long ranAt = 0;
            Task task = new Task(() => ranAt = watch.ElapsedMilliseconds);
            // The TimeSpan overload runs the task after the delay, and ranAt records when it
            // actually started.
            executor.Execute(TimeSpan.FromMilliseconds(300), task);

            Wait.For(() => task.IsFinished);
            Assert.True(ranAt >= 300);
            // A DateTime in the past is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => executor.Execute(DateTime.Now.AddSeconds(-1), new Task(() => { })));
        }

        [Fact]
        public void TaskPostedAfterAMinuteIdleStillRuns()
        {
            TaskScheduler scheduler = new TaskScheduler(() => new OptimizedTaskQueue());
            Task first = new Task(() => { });
            first.Post(scheduler);
            Wait.For(() => first.IsFinished);

            // Idles for just over a minute before posting, so the queue must still accept and run
            // work after its worker has been idle that long.
            Thread.Sleep(TimeSpan.FromSeconds(65));
            Task second = new Task(() => { });
            second.Post(scheduler);
            Wait.For(() => second.IsFinished);
        }
    }
}
