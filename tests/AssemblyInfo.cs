using System;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GALBERIX.Monitoring.Utility.Tests
{
    internal static class Wait
    {
        /// <summary>
        /// Fails the test unless the condition holds within ten seconds.
        /// </summary>
        public static void For(Func<bool> condition)
        {
            Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(10)));
        }
    }
}
