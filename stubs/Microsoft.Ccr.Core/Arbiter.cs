// Stand-in for Microsoft.Ccr.Core (the Concurrency and Coordination Runtime), which no package
// registry serves here: ports, receivers and the interleave that schedules their handlers on a
// dispatcher queue, written from the calls and comments in src/Ccr.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Ccr.Core.Arbiters;

namespace Microsoft.Ccr.Core
{
    /// <summary>
    /// Keeps posted items until a receiver takes them.
    /// </summary>
    public class Port<T>
    {
        private readonly Queue<T> m_Items = new Queue<T>();
        private Receiver<T> m_Receiver;

        /// <summary>
        /// Items posted and not yet taken.
        /// </summary>
        public int ItemCount
        {
            get
            {
                lock (this.m_Items)
                {
                    return this.m_Items.Count;
                }
            }
        }

        public void Post(T item)
        {
            lock (this.m_Items)
            {
                this.m_Items.Enqueue(item);
            }
            this.Deliver();
        }

        internal void Attach(Receiver<T> receiver)
        {
            lock (this.m_Items)
            {
                this.m_Receiver = receiver;
            }
            this.Deliver();
        }

        internal void Detach(Receiver<T> receiver)
        {
            lock (this.m_Items)
            {
                if (this.m_Receiver == receiver)
                {
                    this.m_Receiver = null;
                }
            }
        }

        /// <summary>
        /// Hands the waiting items to the receiver; a receiver that does not persist takes one.
        /// </summary>
        private void Deliver()
        {
            while (true)
            {
                T item;
                Receiver<T> receiver;
                lock (this.m_Items)
                {
                    receiver = this.m_Receiver;
                    if (receiver == null || this.m_Items.Count == 0)
                    {
                        return;
                    }

                    item = this.m_Items.Dequeue();
                    if (!receiver.Persist)
                    {
                        this.m_Receiver = null;
                    }
                }
                receiver.Take(item);
            }
        }
    }

    /// <summary>
    /// Builds and activates receivers and interleaves.
    /// </summary>
    public static class Arbiter
    {
        /// <summary>
        /// Attaches the interleaves' receivers, whose handlers then run on the queue.
        /// </summary>
        public static void Activate(DispatcherQueue dispatcherQueue, params Interleave[] arbiters)
        {
            foreach (Interleave interleave in arbiters)
            {
                interleave.Activate(dispatcherQueue);
            }
        }

        public static Interleave Interleave(TeardownReceiverGroup teardown, ExclusiveReceiverGroup exclusive, ConcurrentReceiverGroup concurrent)
        {
            return new Interleave(teardown, exclusive, concurrent);
        }

        /// <summary>
        /// A receiver of the port's items; one that persists keeps taking, the other takes one item.
        /// </summary>
        public static Receiver<T> Receive<T>(bool persist, Port<T> port, Handler<T> handler)
        {
            return new Receiver<T>(persist, port, handler);
        }
    }

    /// <summary>
    /// Receivers of an interleave.
    /// </summary>
    public abstract class ReceiverGroup
    {
        protected ReceiverGroup(ReceiverTask[] receivers)
        {
            this.Receivers = receivers;
        }

        internal ReceiverTask[] Receivers { get; private set; }
    }

    /// <summary>
    /// Receivers whose handler runs alone, once, and ends the interleave.
    /// </summary>
    public class TeardownReceiverGroup : ReceiverGroup
    {
        public TeardownReceiverGroup(params ReceiverTask[] receivers)
            : base(receivers)
        {
        }
    }

    /// <summary>
    /// Receivers whose handlers run alone, never beside another handler of the interleave.
    /// </summary>
    public class ExclusiveReceiverGroup : ReceiverGroup
    {
        public ExclusiveReceiverGroup(params ReceiverTask[] receivers)
            : base(receivers)
        {
        }
    }

    /// <summary>
    /// Receivers whose handlers may run at once.
    /// </summary>
    public class ConcurrentReceiverGroup : ReceiverGroup
    {
        public ConcurrentReceiverGroup(params ReceiverTask[] receivers)
            : base(receivers)
        {
        }
    }

    /// <summary>
    /// Runs concurrent handlers side by side and exclusive and teardown handlers alone.
    /// </summary>
    public class Interleave
    {
        private readonly ReaderWriterLockSlim m_Gate = new ReaderWriterLockSlim();
        private readonly ReceiverGroup[] m_Groups;
        private bool m_TornDown;

        internal Interleave(TeardownReceiverGroup teardown, ExclusiveReceiverGroup exclusive, ConcurrentReceiverGroup concurrent)
        {
            this.m_Groups = new ReceiverGroup[] { teardown, exclusive, concurrent };
        }

        internal void Activate(DispatcherQueue queue)
        {
            foreach (ReceiverGroup group in this.m_Groups)
            {
                bool exclusive = !(group is ConcurrentReceiverGroup);
                bool teardown = group is TeardownReceiverGroup;
                foreach (ReceiverTask receiver in group.Receivers)
                {
                    receiver.Attach(queue, handler => this.Run(handler, exclusive, teardown));
                }
            }
        }

        private void Run(Action handler, bool exclusive, bool teardown)
        {
            if (exclusive)
            {
                this.m_Gate.EnterWriteLock();
            }
            else
            {
                this.m_Gate.EnterReadLock();
            }

            try
            {
                if (this.m_TornDown)
                {
                    return;
                }

                if (teardown)
                {
                    // After the teardown the ports keep their items.
                    this.m_TornDown = true;
                    foreach (ReceiverGroup group in this.m_Groups)
                    {
                        foreach (ReceiverTask receiver in group.Receivers)
                        {
                            receiver.Detach();
                        }
                    }
                }
                handler();
            }
            finally
            {
                if (exclusive)
                {
                    this.m_Gate.ExitWriteLock();
                }
                else
                {
                    this.m_Gate.ExitReadLock();
                }
            }
        }
    }
}

namespace Microsoft.Ccr.Core.Arbiters
{
    /// <summary>
    /// A receiver that an interleave attaches to a queue.
    /// </summary>
    public abstract class ReceiverTask
    {
        /// <summary>
        /// Starts taking items; each item's handler is scheduled on the queue through the gate.
        /// </summary>
        internal abstract void Attach(DispatcherQueue queue, Action<Action> gate);

        internal abstract void Detach();
    }

    /// <summary>
    /// Takes items from a port and schedules its handler for each.
    /// </summary>
    public class Receiver<T> : ReceiverTask
    {
        private readonly Port<T> m_Port;
        private readonly Handler<T> m_Handler;
        private DispatcherQueue m_Queue;
        private Action<Action> m_Gate;

        internal Receiver(bool persist, Port<T> port, Handler<T> handler)
        {
            this.Persist = persist;
            this.m_Port = port;
            this.m_Handler = handler;
        }

        internal bool Persist { get; private set; }

        internal override void Attach(DispatcherQueue queue, Action<Action> gate)
        {
            this.m_Queue = queue;
            this.m_Gate = gate;
            this.m_Port.Attach(this);
        }

        internal override void Detach()
        {
            this.m_Port.Detach(this);
        }

        internal void Take(T item)
        {
            this.m_Queue.Enqueue(() => this.m_Gate(() => this.m_Handler(item)));
        }
    }
}
