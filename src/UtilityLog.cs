/*
 * Gives the logger named "Utility", looked up from LogManager each time Current is read.
 */
using GALBERIX.Monitoring.Utility.Log;

namespace GALBERIX.Monitoring.Utility
{
    /// <summary>
    /// 工具日志
    /// </summary>
    public static class UtilityLog
    {
        public static Logger Current
        {
            get
            {
                return LogManager.GetLogger("Utility");
            }
        }
    }
}
