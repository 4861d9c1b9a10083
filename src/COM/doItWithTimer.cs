/*
 * Polls a stored list of scheduled actions on a timer and runs those whose time matches the clock.
 * getCmds loads the rows into lstData, both in Run and whenever OnDBChanged fires. On each tick,
 * checkTask compares every row's time with now and queues matching ActionName strings in
 * CommandsTodo. doItThread then starts one worker that runs the queued commands through hs and
 * removes the ones that finished. hs must be assigned before a command runs, since doIt calls it
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using VWC.DB;

namespace VWC.COM
{
    public class DoItWithTimer    
    {
        /// <summary>
        /// Rows from the last getCmds call; checkTask iterates them every tick, which is why Run
        /// loads them before starting the timer.
        /// </summary>
        private List<object> lstData;
        public HttpServer hs;
        private System.Timers.Timer tmTask;
        
        /// <summary>
        /// Shared between timer callbacks and the worker thread, so it is locked whenever it is
        /// changed or copied.
        /// </summary>
        private List<string> CommandsTodo = new List<string>();
        private Thread trdDoit;
        /// <summary>
        /// Width of the seconds window a row's time must fall in, measured from its stored second.
        /// </summary>
        private int matchSeconds = 2;

        public DoItWithTimer()
        {
            tmTask = new System.Timers.Timer();
            tmTask.Elapsed += tmTask_Elapsed;
        }

        private void tmTask_Elapsed(object sender, ElapsedEventArgs e)
        {
            checkTask();            
        }

        public void OnDBChanged(object sender, EventArgs e)
        {
            getCmds();
        }

        public void getCmds()
        {
            // Clearing first drops names queued from the previous list before the new rows replace
            // it.
            lock (CommandsTodo) CommandsTodo.Clear();
            lstData = JsonHelper.getVals(DBHelper.doItWithTimer.GetList());

            // This pass only logs each row's Type; nothing is queued here.
            foreach (dynamic i in lstData)
            {
                switch ((string)i["Type"])
                {
                    case "0":
                        //开机
                        Console.WriteLine("开机");
                        continue;
                    case "1":
                        //关机
                        Console.WriteLine("关机");
                        continue;
                    case "2":
                        //预案
                        Console.WriteLine("预案");
                        continue;
                }
            }
        }

        public void Run()
        {
            getCmds();
            // Keep this interval in step with the field matchSeconds, which sizes the window each
            // tick tests.
            tmTask.Interval = 2000;
            tmTask.Start();
        }

        public void Stop()
        {
            tmTask.Stop();
        }

        private void doItThread()
        {
            if (CommandsTodo.Count < 1) return;
            // At most one worker runs at a time; anything queued while it is busy waits for a
            // later tick.
            if (trdDoit == null || !trdDoit.IsAlive)
            {
                trdDoit = new Thread(doIt);
                trdDoit.Start();
            }
        }

        private void doIt()
        {
            List<string> lstDone = new List<string>();
            try
            {
                List<string> lstTodo;
                // Working on a copy lets the timer keep adding under the lock while commands run;
                // names added meanwhile are picked up on a later pass.
                lock (CommandsTodo) lstTodo = CommandsTodo.ToList();
                foreach (string cmd in lstTodo)
                {
                    switch (cmd)
                    {
                        case "开机":
                            hs.Boot();
                            break;
                        case "关机":
                            hs.ShutDown();
                            break;
                        default:
                            // Any other name runs a plan keyed by the text before its first
                            // hyphen, e.g. "12-x" gives "12"; a name without a hyphen is passed
                            // whole.
                            string id = cmd.Split('-')[0];
                            hs.getPlaneHelper().runVals(id);
                            break;
                    }
                    Console.WriteLine("done : {0}", cmd);
                    lstDone.Add(cmd);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error:{0}", e.Message);
            }
            finally
            {
                // Only completed commands are removed, so if one throws, it and the rest of the
                // list stay queued.
                lock (CommandsTodo)
                    foreach (string cmd in lstDone)
                        CommandsTodo.Remove(cmd);
            }
        }

        public void checkTask()
        {
            DateTime now = DateTime.Now;
            Console.WriteLine("checkTask {0}", now);

            foreach (dynamic i in lstData)
            {
                DateTime dt = i["time"];

                // These are differences of clock components, not of whole spans. For example, with
                // time 08:30:10 and now 09:30:11, minute is 0 and second is 1.
                int day = now.Day - dt.Day;
                int hour = now.Hour - dt.Hour;
                int minute = now.Minute - dt.Minute;
                int second = now.Second - dt.Second;

                lock (CommandsTodo)
                switch ((int)i["loop"])
                {
                    case 1: //每秒
                        // Loops 1 and 2 use the same test, so both fire once a minute when now's
                        // second is 0 or 1 past the stored second (with matchSeconds 2); e.g.
                        // stored :10 matches at :10 or :11.
                        if (second >= 0 && second < matchSeconds) CommandsTodo.Add(i["ActionName"]);
                        break;
                    case 2: //每分
                        if (second >= 0 && second < matchSeconds) CommandsTodo.Add(i["ActionName"]);
                        break;
                    case 3: //每时
                        // Each larger loop adds one more component that must be equal: minute for
                        // 3, hour for 4, day for 5.
                        if (minute == 0 && second >= 0 && second < matchSeconds) CommandsTodo.Add(i["ActionName"]);
                        break;
                    case 4: //每天
                        if (hour == 0 && minute == 0 && second >= 0 && second < matchSeconds) CommandsTodo.Add(i["ActionName"]);
                        break;
                    case 5: //每月
                        if (day == 0 && hour == 0 && minute == 0 && second >= 0 && second < matchSeconds) CommandsTodo.Add(i["ActionName"]);
                        break;
                }

                switch ((string)i["Type"])
                {
                    case "0":
                        //开机
                        Console.WriteLine("{0} {1}", "开机", i["time"]);
                        continue;
                    case "1":
                        //关机
                        Console.WriteLine("{0} {1}", "关机", i["time"]);
                        continue;
                    case "2":
                        //预案
                        Console.WriteLine("{0} {1}", "预案", i["time"]);
                        continue;
                }
            }            
            showTodo();
            //执行任务
            doItThread();            
        }
        
        private void showTodo()
        {
            lock (CommandsTodo)
            foreach (string cmd in CommandsTodo)
            {
                Console.WriteLine("todo : {0}", cmd);
            }
        }
    }
}
