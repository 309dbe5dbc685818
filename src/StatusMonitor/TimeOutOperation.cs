/*
 * Runs a delegate on a new background thread while the caller waits for it, but only up to a given
 * time. The worker signals an AutoResetEvent when it finishes. If the signal does not arrive in
 * time, the worker is aborted and Run returns without raising anything. An exception thrown by the
 * operation is stored and thrown again on the calling thread.
 */
using System;
using System.Threading;


namespace GALBERIX.Monitoring.Utility.StatusMonitor
{
    /// <summary>
    /// 超时操作类
    /// </summary>
    public static class TimeOutOperation
     {
         /// <summary>
         /// 在指定超时时间内运行指定的操作
         /// </summary>
         /// <param name="operation">待运行的指定操作</param>
         /// <param name="timeout"> 指定的超时时间</param>
         public static void Run( ThreadStart operation, TimeSpan timeout)
         {
             AutoResetEvent autoReset = new AutoResetEvent(false);
             Exception error = null;

             // An exception of the operation is caught on the worker thread and thrown again here.
             Thread thread = new Thread(() => { try { operation(); } catch (Exception ex) when (!(ex is ThreadAbortException)) { error = ex; } autoReset.Set(); });
             // Background, so a worker that is still running does not keep the process alive.
             thread.IsBackground = true;
             thread.Start();

             //如果超时，则强制关闭当前线程
             if (!autoReset.WaitOne(timeout))
             {
                 // Example: with a 2-second timeout and an operation taking 5 seconds, WaitOne
                 // returns false after 2 seconds, the thread is aborted and Run returns normally.
                 thread.Abort();
             }

             autoReset.Close();

             if (error != null)
             {
                 throw error;
             }
         }

         /// <summary>
         /// 在指定超时时间内运行指定的操作
         /// </summary>
         /// <param name="operation">待运行的指定操作(带参的)</param>
         /// <param name="state">操作中参数</param>
         /// <param name="timeout">指定的超时时间</param>
         public static void Run(ParameterizedThreadStart operation, object state, TimeSpan timeout)
         {
             AutoResetEvent autoReset = new AutoResetEvent(false);          
             // The worker fills error before it signals, so after a successful wait error holds
             // the operation's exception, if there was one. The when filter keeps a
             // ThreadAbortException from being stored as the operation's error.
             Exception error = null;

             //操作入口
             Thread thread = new Thread(() => { try { operation(state); } catch (Exception ex) when (!(ex is ThreadAbortException)) { error = ex; } autoReset.Set(); } );
             thread.IsBackground = true;
             thread.Start();

             //如果超时，则强制关闭当前线程
             if (!autoReset.WaitOne(timeout))
             {
                 thread.Abort();
             }

             autoReset.Close();

             if (error != null)
             {
                 throw error;
             }
         }
     }
}
