/*
 * Saves the values of every screen on every wall into the database under a code, and sends them
 * back to the screens later. Save and Run each start a thread that walks si.GroupInfo group by
 * group and wall by wall, visiting every screen in the wall's grid. Save reads the commands listed
 * in protocol\canRead.data through pd and stores the non-empty values with DBWallData. Run loads
 * the rows for the code and sends back those listed in protocol\canWrite.data. Both share
 * _SaveThread, sstatus and msg, which getStatus reports from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using VWC.DB;

namespace VWC.COM
{
    public class PlaneHelper
    {
        public VWC.SysInfo.SystemInfo si;
        public DataSendReveiver dsr;
        public PlaneData pd;

        /// <summary>
        /// Command names loaded line by line from the two protocol files. They are compared exactly
        /// as read, without trimming.
        /// </summary>
        List<string> canReaed = new List<string>();
        List<string> canWrite = new List<string>();

        Thread _SaveThread;
        SaveStatus sstatus;
        string msg;
        /// <summary>
        /// Starts getVals on a new thread and returns at once; poll getStatus for the outcome. A
        /// second call starts another thread that shares sstatus, msg and pd with the first.
        /// </summary>
        public void Save(string code)
        {
            msg = "";
            sstatus = SaveStatus.RUNNING;
            _SaveThread = new Thread(new ParameterizedThreadStart(SaveThread));
            _SaveThread.Start(code);
        }
        /// <summary>
        /// A fresh PlaneData per run keeps cached values from carrying over between runs. If
        /// getVals throws, sstatus is never set and stays RUNNING.
        /// </summary>
        public void SaveThread(object code)
        {
            this.pd = new PlaneData();
            this.pd.dsr = dsr;            
            bool bRest = getVals((string)code);
            sstatus = bRest ? SaveStatus.OK : SaveStatus.NG;
        }
        public void Run(string code)
        {
            msg = "";
            sstatus = SaveStatus.RUNNING;
            _SaveThread = new Thread(new ParameterizedThreadStart(RunThread));
            _SaveThread.Start(code);
        }
        public void RunThread(object code)
        {
            this.pd = new PlaneData();
            this.pd.dsr = dsr;
            bool bRest = runVals((string)code);
            sstatus = bRest ? SaveStatus.OK : SaveStatus.NG;
        }

        /// <summary>
        /// Returns "OK" after a successful run. Otherwise it returns msg: null before any run,
        /// empty right after Save or Run, and the progress text while a save reads screens. Run
        /// never sets progress text.
        /// </summary>
        public string getStatus()
        {
            if (sstatus == SaveStatus.OK)
            {
                return sstatus.ToString();
            }
            else
            {
                return msg;
            }
        }

        /// <summary>
        /// The file path is relative to the working directory, and a missing file throws. Blank
        /// lines are added as empty names.
        /// </summary>
        void getCanRead()
        {
            canReaed.Clear();
            using (System.IO.StreamReader sw = new System.IO.StreamReader("protocol\\canRead.data"))
            {
                while (!sw.EndOfStream)
                {

                    string cmd = sw.ReadLine();

                    canReaed.Add(cmd);
                }
            }
        }
        void getCanWrite()
        {
            canWrite.Clear();
            using (System.IO.StreamReader sw = new System.IO.StreamReader("protocol\\canWrite.data"))
            {
                while (!sw.EndOfStream)
                {

                    string cmd = sw.ReadLine();

                    canWrite.Add(cmd);
                }
            }
        }
        /// <summary>
        /// Deletes the existing rows for code before reading anything. A run that fails partway
        /// therefore leaves only the screens saved so far.
        /// </summary>
        public bool getVals(string code)
        {
            DBWallData dbWallData = new DBWallData();
            dbWallData.Del(code);
            getCanRead();
            foreach (string group in si.GroupInfo.Keys)
            {
                foreach (string wall in si.GroupInfo[group])
                {
                    System.Console.WriteLine("PlaneHelper {0}", wall);
                    ScreenCOM sc = si.findSCOM(wall);
                    if (sc != null)
                    {
                        dsr.SetScreenCOM(sc);
                        int sTotal = int.Parse(sc.XNumber) * int.Parse(sc.YNumber);
                        int sIndex = 0;
                        for (int y = 1; y <= int.Parse(sc.YNumber); y++)
                        {
                            for (int x = 1; x <= int.Parse(sc.XNumber); x++)
                            {
                                // The screen id is the row then the column, each in uppercase hex
                                // with no padding: y 1 and x 10 give "1A", and y 2 and x 3 give
                                // "23".
                                string screen = y.ToString("X") + x.ToString("X");
                                foreach (string cmd in sc.GetAllCommands())
                                {
                                    // Only commands listed in canRead.data are read, each sent as
                                    // "R,<cmd>,00".
                                    if (!string.IsNullOrEmpty(cmd) && canReaed.Contains(cmd))
                                    {
                                        msg = string.Format("<%=读屏幕数据（{2} {0}/{1}）>", sIndex, sTotal, wall);
                                        string val = pd.getVal(group, wall, screen, "R," + cmd + ",00");
                                        // An empty POWER reply ends reading for this screen.
                                        // Commands after POWER in GetAllCommands are skipped,
                                        // while values already read for it are still saved.
                                        if (cmd.Equals("POWER") && string.IsNullOrEmpty(val))
                                        {
                                            break;
                                        }
                                    }
                                }
                                // The screen is saved even when nothing was read for it, in which
                                // case no row is added.
                                saveDB(code, group, wall, screen, dbWallData);
                                // sIndex counts finished screens and appears in msg as
                                // sIndex/sTotal.
                                sIndex++;
                            }
                        }
                    }
                }  
                System.Console.WriteLine();
                System.Console.WriteLine("---------------------------------------------");
            }

            return true;
        }

        /// <summary>
        /// Sends stored values back to every screen of every wall. It always returns true when it
        /// finishes.
        /// </summary>
        public bool runVals(string code)
        {
            getCanWrite();

            foreach (string group in si.GroupInfo.Keys)
            {
                foreach (string wall in si.GroupInfo[group])
                {
                    System.Console.WriteLine("PlaneHelper {0}", wall);
                    ScreenCOM sc = si.findSCOM(wall);
                    if (sc != null)
                    {
                        dsr.SetScreenCOM(sc);

                        for (int y = 1; y <= int.Parse(sc.YNumber); y++)
                        {
                            for (int x = 1; x <= int.Parse(sc.XNumber); x++)
                            {
                                string screen = y.ToString("X") + x.ToString("X");
                                readDBAndRun(code, group, wall, screen, sc);
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Looks up every readable command in the cache for this screen and adds only non-empty
        /// values to the database. It always returns true.
        /// </summary>
        private bool saveDB(string code, string group, string wall, string screen,DBWallData data)
        {
            System.Console.WriteLine("PlaneHelper saveDB");
            bool saveSuccess = true;
            foreach (string cmd in canReaed)
            {
                string val = pd.readVal(group, wall, screen, "R," + cmd + ",00");
                if (!string.IsNullOrEmpty(val))
                {
                    data.Add(code, group, wall, screen, cmd, val);
                    System.Console.WriteLine("{0} {1} {2} {3} {4} {5}", code, group, wall, screen, cmd, val);
                }
            }
            return saveSuccess;
        }

        /// <summary>
        /// Sends only rows whose command appears in canWrite.data, as
        /// "N,&lt;cmd&gt;,&lt;value&gt;", waiting 500 ms after each.
        /// </summary>
        private bool readDBAndRun(string code, string group, string wall, string screen, ScreenCOM sc)
        {
            bool saveSuccess = true;

            DBWallData dbWallData = new DBWallData();
            DBWallData.Item[] items = dbWallData.GetList(code, group, wall, screen);

            foreach (DBWallData.Item item in items)
            {
                if (!string.IsNullOrEmpty(item.Value))
                {
                    System.Console.WriteLine("cmd {0} val : {1} ", item.Command, item.Value);
                    string cmd = item.Command;
                    if (canWrite.Contains(cmd)&&!string.IsNullOrEmpty(item.Value))
                    {
                        cmd = "N," + cmd + "," + item.Value;
                        System.Console.WriteLine("send {0} ", cmd);
                        sc.Send(cmd,screen ,screen, false);
                        Thread.Sleep(500);
                    }
                }
            }
            return saveSuccess;
        }
        /// <summary>
        /// Writes one "command:value" line per readable command to
        /// plansData\&lt;code&gt;\&lt;group&gt;\&lt;wall&gt;\&lt;screen&gt;.data, creating the
        /// folder if needed. A missing value leaves nothing after the colon.
        /// </summary>
        private bool saveFile(string code, string group, string wall, string screen)
        {            
            bool saveSuccess = true;
            string path = System.IO.Path.Combine("plansData", code,group, wall);
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(System.IO.Path.Combine(path, screen + ".data")))
            {

                foreach (string cmd in canReaed)
                {
                    string val = pd.readVal(group, wall, screen, "R," + cmd + ",00");
                    System.Console.WriteLine("cmd {0} val : {1} ", cmd,val); 
                    sw.WriteLine("{0}:{1}", cmd, val);
                }
            }
            return saveSuccess;
        }

        /// <summary>
        /// NONE is the status field's default before any run.
        /// </summary>
        private enum SaveStatus
        {
            NONE,
            RUNNING,
            OK,
            NG
        }
    }
}
