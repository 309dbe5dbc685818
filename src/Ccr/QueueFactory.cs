/*
 * Creates CCR-backed queues whose handler runs on a Dispatcher thread pool. When
 * GlobalDispatcher.UseGlobalThread is set, every overload puts the queue on the one shared
 * GlobalDispatcher.Dispatcher and ignores threadCount. Otherwise dispatchers are cached in
 * GlobalDispatcher.Dispatchers by name, so queues created with the same name or threadName share
 * one pool. The overloads differ only in how the queue is named and whether a TaskExecutionPolicy
 * and rate are passed through to CcrQueue.
 */
using System;
using Microsoft.Ccr.Core;

namespace GALBERIX.Monitoring.Utility.Ccr
{
    public static class QueueFactory<T>
    {
        public static IQueue<T> CreateQueue(int threadCount, string name, Handler<T> handler)
        {
            if (GlobalDispatcher.UseGlobalThread)
            {
                // Appending a new Guid gives each queue a distinct name even when many queues
                // share one dispatcher name.
                return new CcrQueue<T>(GlobalDispatcher.Dispatcher, string.Format("{0}({1})",name,Guid.NewGuid()), handler);
            }

            Dispatcher dispatcher;
            // The lookup and the Add must happen under one lock; otherwise two callers racing on a
            // new name would both create a Dispatcher, and the second Add would throw on the
            // duplicate key.
            lock (GlobalDispatcher.Dispatchers)
            {
                if (!GlobalDispatcher.Dispatchers.TryGetValue(name, out dispatcher))
                {
                    // Only the first caller for a name sets the pool size: CreateQueue(4, "Poll",
                    // h) followed by CreateQueue(8, "Poll", h) puts both queues on one 4-thread
                    // dispatcher named Poll.
                    dispatcher = new Dispatcher(threadCount, name);
                    GlobalDispatcher.Dispatchers.Add(name, dispatcher);
                }
            }

            return new CcrQueue<T>(dispatcher, string.Format("{0}({1})",name,Guid.NewGuid()), handler);
        }

        public static IQueue<T> CreateQueue(int threadCount, string name, Handler<T> handler, TaskExecutionPolicy policy, double rate)
        {
            if (GlobalDispatcher.UseGlobalThread)
            {
                return new CcrQueue<T>(GlobalDispatcher.Dispatcher, string.Format("{0}({1})", name, Guid.NewGuid()), handler, policy, rate);
            }

            Dispatcher dispatcher;
            lock (GlobalDispatcher.Dispatchers)
            {
                if (!GlobalDispatcher.Dispatchers.TryGetValue(name, out dispatcher))
                {
                    dispatcher = new Dispatcher(threadCount, name);
                    GlobalDispatcher.Dispatchers.Add(name, dispatcher);
                }
            }

            return new CcrQueue<T>(dispatcher, string.Format("{0}({1})", name, Guid.NewGuid()), handler, policy, rate);
        }

        public static IQueue<T> CreateQueue(int threadCount, string threadName, string queueName, Handler<T> handler)
        {
            if (GlobalDispatcher.UseGlobalThread)
            {
                // In this branch the queue is named Global(queueName), and threadName is not used.
                return new CcrQueue<T>(GlobalDispatcher.Dispatcher, string.Format("Global({0})", queueName), handler);
            }

            Dispatcher dispatcher;
            lock (GlobalDispatcher.Dispatchers)
            {
                if (!GlobalDispatcher.Dispatchers.TryGetValue(threadName, out dispatcher))
                {
                    dispatcher = new Dispatcher(threadCount, threadName);
                    GlobalDispatcher.Dispatchers.Add(threadName, dispatcher);
                }
            }

            return new CcrQueue<T>(dispatcher, string.Format("{0}({1})", threadName, queueName), handler);
        }

        public static IQueue<T> CreateQueue(int threadCount, string threadName, string queueName, Handler<T> handler, TaskExecutionPolicy policy, double rate)
        {
            if (GlobalDispatcher.UseGlobalThread)
            {
                return new CcrQueue<T>(GlobalDispatcher.Dispatcher, string.Format("Global({0})", queueName), handler, policy, rate);
            }

            Dispatcher dispatcher;
            lock (GlobalDispatcher.Dispatchers)
            {
                if (!GlobalDispatcher.Dispatchers.TryGetValue(threadName, out dispatcher))
                {
                    dispatcher = new Dispatcher(threadCount, threadName);
                    GlobalDispatcher.Dispatchers.Add(threadName, dispatcher);
                }
            }

            return new CcrQueue<T>(dispatcher, string.Format("{0}({1})", threadName, queueName), handler, policy, rate);
        }
    }
}
