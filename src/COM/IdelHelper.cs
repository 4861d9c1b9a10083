using System;
using System.Threading;

namespace VWC.COM
{
    public static class IdelHelper
    {
        /// <summary>
        /// Blocks until more than waitMilliseconds have passed since the given time, polling in
        /// tenths of that span. Below 10 the sleep is 0, which only yields the thread.
        /// </summary>
        public static void WaitTo(DateTime since, int waitMilliseconds)
        {
            while (true)
            {
                if ((DateTime.Now - since).TotalMilliseconds > waitMilliseconds)
                {
                    return;
                }
                System.Threading.Thread.Sleep(waitMilliseconds / 10);
            }
        }
    }
}
