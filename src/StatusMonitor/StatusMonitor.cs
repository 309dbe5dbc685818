/*
 * Timer-driven health monitoring of one target; nothing runs until Start. The check timer then
 * calls LoopCheck through TimeOutOperation.Run on every tick. LoopCheck feeds each check result to
 * StatusAnalyzer and compares the analyzed status with the last one reported. The delay timer
 * later delivers a held Crash, and m_ObjectCrashArgs is the hand-off between LoopCheck and that
 * timer's callback. Events raised while no handler is attached are lost.
 */
using System;
using System.Threading;

namespace GALBERIX.Monitoring.Utility.StatusMonitor
{
    /// <summary>
    /// Polls a target on a timer, smooths results through StatusAnalyzer and raises
    /// ObjectStatusChanged; a change to Crash is held back for ObjectCrashDelayTime and
    /// dropped if the target changes status again first.
    /// </summary>
    public class StatusMonitor<T>:IDisposable
    {
        private readonly Timer m_CheckStateTimer;
        private TimeSpan m_CheckInterval = new TimeSpan(0, 0, 2);
        private Func<T, bool> m_CheckStateFunc;
        private StatusAnalyzer m_StatusAnalyzer = new StatusAnalyzer();
        private Timer m_DelayTimer;
        /// <summary>
        /// Holds the last status that was reported or is being held. It starts as Unknown, so the
        /// first analyzed status other than Unknown counts as a change.
        /// </summary>
        private ObjectStatus m_OrginalStatus = ObjectStatus.Unknown;
        private TimeSpan m_ObjectCrashDelayTime = new TimeSpan(0, 0, 10);
        /// <summary>
        /// A Crash event waiting for the delay timer; null when nothing is held.
        /// </summary>
        private StatusChangedArgs<T> m_ObjectCrashArgs;
        private object m_CrashArgsLock = new object();

        public StatusMonitor(Func<T, bool> checkStateFunc, T remoteHost)
        {
            m_CheckStateFunc = checkStateFunc;
            Target = remoteHost;
            // Timers built with only a callback start with an infinite due time and period, so
            // neither fires before Start or a Change call.
            m_CheckStateTimer = new Timer(_ =>
            {
                TimeOutOperation.Run(LoopCheck, CheckInterval);
            });

            // Takes the held crash under the lock and clears it, so it is raised at most once, and
            // a recovery reported in the meantime stops it.
            m_DelayTimer = new Timer(_ =>
                                          {
                                              StatusChangedArgs<T> args = null;
                                              lock (m_CrashArgsLock)
                                              {
                                                  if (m_ObjectCrashArgs != null)
                                                  {
                                                      args = m_ObjectCrashArgs;
                                                      m_ObjectCrashArgs = null;
                                                  }
                                              }

                                              if (args != null)
                                              {
                                                  OnObjectStatusChanged(args);
                                              }
                                          });

        }

        public T Target { get; set; }

        public TimeSpan CheckInterval
        {
            get
            {
                return m_CheckInterval;
            }
            set
            {
                if (value.TotalMilliseconds < 0)
                {
                    throw new ArgumentOutOfRangeException("CheckInterval can not less than 0");
                }
                m_CheckInterval = value;
            }
        }

        public TimeSpan ObjectCrashDelayTime
        {
            get
            {
                return m_ObjectCrashDelayTime;
            }
            set
            {
                if (value.TotalMilliseconds < 0)
                {
                    throw new ArgumentOutOfRangeException("HostOfflineDelayTime can not less than 0");
                }
                m_ObjectCrashDelayTime = value;
            }
        }

        public void Start()
        {
            Start(new TimeSpan(0));
        }

        public void Start(TimeSpan delay)
        {
            // The tick period is copied from m_CheckInterval at this call. Changing CheckInterval
            // later alters what each tick passes to TimeOutOperation.Run, but not how often ticks
            // come until Start is called again.
            m_CheckStateTimer.Change(delay, m_CheckInterval);
        }

        public void Stop()
        {
            m_CheckStateTimer.Change(Timeout.Infinite, Timeout.Infinite);
            // m_OrginalStatus is kept, so after Start is called again the analyzed status is
            // compared with the last one reported before Stop.
            m_StatusAnalyzer.Reset();
        }

        private void LoopCheck()
        {
            // Checks run one at a time, even when a slow or aborted check overlaps the next tick.
            lock (m_StatusAnalyzer)
            {
                //当前对象状态
                // A check that throws counts as a failed check.
                bool currentState;
                try
                {
                    currentState = m_CheckStateFunc(Target);
                }
                catch (Exception)
                {
                    currentState = false;
                }

				// 添加检测状态到分析器并获取分析结果
                m_StatusAnalyzer.AddNewState(currentState);
                ObjectStatus currentStatus = m_StatusAnalyzer.Analyze();

				// 检查状态是否变化，并且激活事件
				if (currentStatus != m_OrginalStatus)
				{
					var arg = new StatusChangedArgs<T>
					{
						Target = Target,
						CurrentStatus = currentStatus,
                        OrginalStatus = m_OrginalStatus
					};
                    // Updated before the delay branch, so a status reported later is compared with
                    // Crash even while that crash is still held.
                    m_OrginalStatus = currentStatus;

                    // With the defaults of a 2-second check and a 10-second delay, a Crash found
                    // at t=0 is raised at t=10. If a check at t=4 reports another status, that
                    // change is raised at once with IsRecoverInCrashDelayTime set, and the delay
                    // timer finds nothing to raise. A zero delay raises Crash immediately.
                    if (currentStatus == ObjectStatus.Crash && m_ObjectCrashDelayTime.TotalMilliseconds > 0)
                    {
                        m_ObjectCrashArgs = arg;
                        // Change restarts the one-shot delay for each newly held crash.
                        m_DelayTimer.Change(ObjectCrashDelayTime, TimeSpan.FromMilliseconds(Timeout.Infinite));
                        return;
                    }

                    lock (m_CrashArgsLock)
                    {
                        if (m_ObjectCrashArgs != null)
                        {
                            m_ObjectCrashArgs = null;
                            arg.IsRecoverInCrashDelayTime = true;
                        }
                    }
                    OnObjectStatusChanged(arg);
				}
            }
        }

        public event EventHandler<StatusChangedArgs<T>> ObjectStatusChanged;

        private void OnObjectStatusChanged(StatusChangedArgs<T> args)
        {
            // ChangedTime is stamped only when a handler is attached, at the moment the event is
            // raised; for a delayed crash that is the end of the delay.
            if (ObjectStatusChanged != null)
            {
                args.ChangedTime = DateTime.Now;
                ObjectStatusChanged(this, args);
            }
        }

        public void Dispose()
        {
            if (m_CheckStateTimer != null)
            {
                m_CheckStateTimer.Dispose();
            }

            if (m_DelayTimer != null)
            {
                m_DelayTimer.Dispose();
            }
        }
    }
}
