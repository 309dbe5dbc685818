/*
 * Records recent pass or fail results in a FixedCollection created with size 10 and turns them
 * into an ObjectStatus; Reset clears them so analysis starts over.
 */
using System;
using GALBERIX.Monitoring.Utility.Collections;

namespace GALBERIX.Monitoring.Utility.StatusMonitor
{
    class StatusAnalyzer
    {
        FixedCollection<bool> m_States = new FixedCollection<bool>(10);
        internal void AddNewState(bool lastState)
        {
            m_States.Add(lastState);
        }

        internal ObjectStatus Analyze()
        {
            ObjectStatus status = ObjectStatus.Unknown;
            // Needs more than three recorded states: with three or fewer the result stays Unknown,
            // and four false states give Crash.
            if (m_States.Count > 3)
            {
                if(m_States.Contains(true))
                {
                    // A mix of passes and failures gives Fault; only passes give Okay, and
                    // only failures give Crash.
                    status = m_States.Contains(false) ? ObjectStatus.Fault : ObjectStatus.Okay ;
                }
                else
                {
                    status = ObjectStatus.Crash;
                }
            }
            return status;
        }

        internal void Reset()
        {
            m_States.Clear();
        }
    }
}
