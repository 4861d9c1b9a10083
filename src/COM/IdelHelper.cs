using System;
using System.Threading;

namespace VWC.COM
{
    public static class IdelHelper
    {
        /// <summary>
        /// Blocks until more than waitSeconds milliseconds have passed since now, polling in tenths
        /// of that span. Below 10 the sleep is 0, which only yields the thread.
        /// </summary>
        public static void WaitTo(DateTime now, int waitSeconds)
        {
            while (true)
            {
                if ((DateTime.Now - now).TotalMilliseconds > waitSeconds)
                {
                    return;
                }
                System.Threading.Thread.Sleep(waitSeconds / 10);
            }
        }
    }
}
