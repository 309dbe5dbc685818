/*
 * Wraps a CCR DispatcherQueue and a message port so that items handed to Push reach ExecuteHandler
 * on the dispatcher's threads. The constructor picks the DispatcherQueue form from the execution
 * policy. Activate or ActivateExclusive must be called before any item is handled, because it
 * registers the receiver that drains the port. A one-shot teardown receiver on the stop port ends
 * that receiver when Dispose posts to it. PrepareDispose can be called first to wait, up to a
 * timeout, for the port and the queue to empty.
 */
using System;
using Microsoft.Ccr.Core;
using Microsoft.Ccr.Core.Arbiters;
using log4net;

namespace GALBERIX.Monitoring.Utility.Ccr
{
    /// <summary>
    /// CCR队列
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class CcrQueue<T>:IQueue<T>, IReport, IDisposable
    {
        /// <summary>
        /// 队列
        /// </summary>
        private readonly DispatcherQueue m_queue;
        /// <summary>
        /// 消息端口
        /// </summary>
        private readonly Port<T> m_messagePort = new Port<T>();
        /// <summary>
        /// 停止端口
        /// </summary>
        private readonly Port<int> m_stopPort = new Port<int>();
        /// <summary>
        /// 端口项数量
        /// </summary>
        public int PortItemCount
        {
            // Items posted to the port that the receiver has not yet turned into tasks, for
            // example everything pushed before Activate is called.
            get { return m_messagePort.ItemCount; }
        }

        /// <summary>
        /// 队列项数量
        /// </summary>
        public int QueueItemCount
        {
            // Tasks already handed to the dispatcher queue that are still waiting for a thread.
            get { return m_queue.Count; }
        }

        /// <summary>
        /// 任务派发器
        /// </summary>
        public Dispatcher Dispatcher { get; private set; }

        /// <summary>
        /// 队列名称
        /// </summary>
        public string QueueName { get; private set; }

        /// <summary>
        /// 最大队列深度
        /// </summary>
        public int MaximumQueueDepth
        {
            get { return m_queue.MaximumQueueDepth; }
            set { m_queue.MaximumQueueDepth = value; }
        }

        /// <summary>
        /// 最大调度率
        /// </summary>
        public double MaximumSchedulingRate
        {
            get { return m_queue.MaximumSchedulingRate; }
            set { m_queue.MaximumSchedulingRate = value; }
        }

        /// <summary>
        /// 当前调度率
        /// </summary>
        public double CurrentSchedulingRate
        {
            get { return m_queue.CurrentSchedulingRate; }
        }

        /// <summary>
        /// 当前调度步
        /// </summary>
        public double CurrentSchedulingVelocity
        {
            get
            {
                // A rate of zero would make the division below return infinity, so zero is
                // returned instead.
                if (m_queue.CurrentSchedulingRate == 0D)
                {
                    return 0D;
                }
                // The reciprocal of the current rate: a rate of 20 gives 0.05, a rate of 4 gives
                // 0.25.
                return (1D / m_queue.CurrentSchedulingRate);
            }
        }

        /// <summary>
        /// 执行处理
        /// </summary>
        public Handler<T> ExecuteHandler { get; private set; }

        /// <summary>
        /// 执行策略
        /// </summary>
        public TaskExecutionPolicy ExecutionPolicy { get; private set; }
 

        /// <summary>
        /// 构造函数
        /// </summary>
        public CcrQueue(Dispatcher dispatcher, string name, Handler<T> handler):this (dispatcher,name,handler,TaskExecutionPolicy.Unconstrained,0D)
        {
            
        }

        /// <summary>
        /// maxCount is read as a scheduling rate under the two rate policies and as a queue depth
        /// under the two depth policies. Under any other policy it is not used.
        /// </summary>
        public CcrQueue(Dispatcher dispatcher, string name, Handler<T> handler, TaskExecutionPolicy policy, double maxCount)
        {
            QueueName = name;
            ExecuteHandler = handler;
            ExecutionPolicy = policy;

            if (ExecutionPolicy == TaskExecutionPolicy.ConstrainSchedulingRateDiscardTasks
                || ExecutionPolicy == TaskExecutionPolicy.ConstrainSchedulingRateThrottleExecution)
            {
                // The rate policies take maxCount unchanged as a double.
                m_queue = new DispatcherQueue(name, dispatcher, ExecutionPolicy, maxCount);
            }
            else if (ExecutionPolicy == TaskExecutionPolicy.ConstrainQueueDepthDiscardTasks
                || ExecutionPolicy == TaskExecutionPolicy.ConstrainQueueDepthThrottleExecution)
            {
                // Convert.ToInt32 rounds to the nearest integer and sends ties to the even one, so
                // 10.6 becomes 11 and 2.5 becomes 2.
                m_queue = new DispatcherQueue(name, dispatcher, ExecutionPolicy, Convert.ToInt32(maxCount));
            }
            else
            {
                // Unconstrained and any other policy get a plain queue, and maxCount is dropped.
                m_queue = new DispatcherQueue(name, dispatcher);
            }
        }

        /// <summary>
        /// 激活队列
        /// </summary>
        public void Activate()
        {
            // The message receiver is persistent (true) and sits in the concurrent group, so the
            // handler can run for several items at once. The teardown receiver is one-shot
            // (false), and a single stop message ends the whole interleave.
            Arbiter.Activate(m_queue,
                             Arbiter.Interleave(new TeardownReceiverGroup(
                                                        Arbiter.Receive(false, m_stopPort, OnStop)),
                                                new ExclusiveReceiverGroup(),
                                                new ConcurrentReceiverGroup(
                                                        Arbiter.Receive(true, m_messagePort, ExecuteHandler))));
        }

        /// <summary>
        /// 激活队列,让其他任务无法进入
        /// </summary>
        public void ActivateExclusive()
        {
            // The same wiring, except that the handler sits in the exclusive group, so items are
            // handled one at a time and never overlap.
            Arbiter.Activate(m_queue,
                             Arbiter.Interleave(new TeardownReceiverGroup(
                                                        Arbiter.Receive(false, m_stopPort, OnStop)),
                                                new ExclusiveReceiverGroup(
                                                        Arbiter.Receive(true, m_messagePort, ExecuteHandler)),
                                                new ConcurrentReceiverGroup()));
        }

        /// <summary>
        /// 向队列添加一个项
        /// </summary>
        /// <param name="value"></param>
        public void Push(T value)
        {
            // Posting only queues the item. The handler runs later on a dispatcher thread, and
            // only once a receiver is active.
            m_messagePort.Post(value);
        }

        /// <summary>
        /// 暂停队列
        /// </summary>
        public void Suspend()
        {
            // Suspend is called only when the queue is not already suspended, so repeated calls do
            // nothing. Resume below follows the same rule.
            if (!m_queue.IsSuspended)
            {
                m_queue.Suspend();
            }
        }

        /// <summary>
        /// 恢复队列
        /// </summary>
        public void Resume()
        {
            if (m_queue.IsSuspended)
            {
                m_queue.Resume();
            }
        }

        /// <summary>
        /// 为队列处理项进行扫尾
        /// </summary>
        /// <param name="timeout"></param>
        /// <param name="logger"></param>
        public void PrepareDispose(ILog logger, int timeout)
        {
            // timer counts seconds waited so far. interval is the seconds slept per poll.
            int timer = 0;
            int interval = 5;

            logger.InfoFormat("{0}, Timeout: {1}", QueueName, timeout);
            // The method returns at once if the port and the queue are both empty.
            while (QueueItemCount > 0 || PortItemCount > 0)
            { 
                // The timeout is in seconds, and the wait rounds up to a multiple of 5. With a
                // timeout of 12, timer goes 0, 5, 10, 15 and the loop breaks at 15, after 15
                // seconds of sleep.
                if (timer < timeout)
                { 
                    logger.InfoFormat("{0}, Items in Queue: {1:N0}, Ticks(s): {2}", 
						QueueName, QueueItemCount, timer); 
                    timer += interval; 
                    System.Threading.Thread.Sleep(interval * 1000);
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// 释放队列
        /// </summary>
        public void Dispose()
        {
            // The stop message fires the teardown receiver, so no further port items reach the
            // handler. After that the queue is disposed, and any exception from that is swallowed.
            m_stopPort.Post(0);

            if (m_queue != null)
            {
                try
                {
                    m_queue.Dispose();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// 队列停止
        /// </summary>
        /// <param name="state"></param>
        private void OnStop(int state)
        {
        }
    }
}
