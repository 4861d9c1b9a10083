/*
 * Polls the walls on a thread-pool thread until one answers a POWER read, then sets boot and ends
 * the poll. Run starts a poll only when none is running, and Stop asks the loop to end. Callers
 * read boot to learn whether any wall has answered.
 */
using System;
using System.Threading;

namespace VWC.COM
{
    public class WatchDog
    {
        public VWC.SysInfo.SystemInfo si; 
        DataSendReveiver dsr;
        /// <summary>
        /// Cleared by each Run that starts a poll, and set only when a POWER reply is non-empty.
        /// </summary>
        public bool boot = false;
        bool runing = false;
        bool stop = false;
       

        public void Run()
        {
            // runing is cleared by the poll itself when it exits, so a Run after a finished poll
            // starts a new one.
            if (!runing)
            {
                boot = false;
                runing = true;
                stop = false;
                ThreadPool.QueueUserWorkItem(new WaitCallback(Boot), null);
            }
        }

        public void Stop()
        {
            stop = true;
        }

        public void Boot(object para)
        {
            // Created on the first poll and reused by later ones.
            if (dsr == null)
            {
                dsr = new DataSendReveiver();
            }
            // Exceptions are swallowed and the loop starts over after a pause. Stop ends the loop
            // at the next check with boot left false, and a later Run starts a new poll.
            while (!stop)
            {
                try
                {
                    foreach (string group in si.GroupInfo.Keys)
                    {
                        foreach (string wall in si.GroupInfo[group])
                        {
                            System.Console.WriteLine(wall);
                            ScreenCOM sc = si.findSCOM(wall);
                            if (sc != null)
                            {
                                dsr.SetScreenCOM(sc);
                                string sPower = dsr.getVal("R,POWER,00", null);
                                System.Console.WriteLine("Send Boot {0}", sPower);
                                // The first non-empty reply from any wall ends the poll at once,
                                // so walls after it are not asked.
                                if (!string.IsNullOrEmpty(sPower))
                                {
                                    boot = true;
                                    runing = false;
                                    return;
                                }
                            }
                        }
                        // Pauses after each group, so one pass over n groups takes at least 5n
                        // seconds.
                        Thread.Sleep(5000);
                    }
                    // With no group the pause above never comes.
                    if (si.GroupInfo.Count == 0)
                        Thread.Sleep(5000);
                }
                catch
                { Thread.Sleep(5000); }
                    
            }
            runing = false;
        }
    }
}
