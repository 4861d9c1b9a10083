/*
 * Sends a command through a ScreenCOM to one screen or a rectangle of screens, and can block until
 * the port reports a reply. SetScreenCOM moves the reply handler to the new port. The handler
 * re-raises replies as this class's OnDataReceived unless a subclass overrides it. After a false
 * result, msg holds the ScreenCOM message or a timeout or no-port text.
 */
using System;
using VWC.DB;
namespace VWC.COM
{
    public class SendHelper
    {
        public event EventHandler OnDataReceived;
        public VWC.COM.ScreenCOM sc;
        public string msg;

        public void SetScreenCOM(VWC.COM.ScreenCOM sc)
        {
            // A null port is ignored and the current binding stays in place.
            if (sc == null)
                return;
            if (this.sc != null)
                this.sc.OnDataReceived -= new EventHandler(sc_OnDataReceived);
            this.sc = sc;
            this.sc.OnDataReceived += new EventHandler(sc_OnDataReceived);
        }


        /// <summary>
        /// 视频数据来源响应
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void sc_OnDataReceived(object sender, EventArgs e)
        {
            // An override that does not call this base method stops OnDataReceived from firing.
            if (OnDataReceived != null)
                OnDataReceived(sender, e);
        }

        /// <summary>
        /// 发送指令
        /// </summary>
        public bool Send(string cmd, string wgn, string wn, string sn, int selectType, bool wait = false, bool forceAll = false)
        {
            if (sc != null)
            {
                // An sn with two ';'-separated parts is a range of decimal "a-b" pairs. Anything
                // else, including null, is passed to sc.Send unchanged.
                bool single = string.IsNullOrEmpty(sn);
                if (!single)
                {
                    string[] cfg = sn.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                    single = cfg.Length < 2;
                    if (!single)
                    {
                        // Each number is turned into hex and each pair is joined, so "1-2;3-12"
                        // sends from "12" to "3C". A part lacking either number makes the index
                        // throw.
                        string[] frm = cfg[0].Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
                        frm[0] = int.Parse(frm[0]).ToString("X");
                        frm[1] = int.Parse(frm[1]).ToString("X");
                        string[] to = cfg[1].Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);
                        to[0] = int.Parse(to[0]).ToString("X");
                        to[1] = int.Parse(to[1]).ToString("X");
                        if (!sc.Send(cmd, frm[0] + frm[1], to[0] +to [1], forceAll))
                        {
                            msg = sc.msg;
                            return false;
                        }
                    }
                }
                if (single)
                {
                    if (!sc.Send(cmd, sn, forceAll))
                    {
                        msg = sc.msg;
                        return false;
                    }
                }
                
                // Polls sc.haveDataRecieved every 10 ms for at most 150 ms; on timeout it logs the
                // elapsed time and sets msg to "timeout : " plus the command.
                if (wait)
                {
                    DateTime s = DateTime.Now;
                    int maxCost = 150;

                    //更改等待方式， 不用判断时间，而用 状态指示
                    while (!sc.haveDataRecieved)
                    {
                        TimeSpan cost = DateTime.Now - s;
                       
                        if (cost.TotalMilliseconds > maxCost)
                        {
                            Console.WriteLine("timeout {0} {1}", cmd, cost.TotalMilliseconds);
                            msg = "timeout : " + cmd;
                            return false;
                        }
                        System.Threading.Thread.Sleep(10);
                    }
                }
            }
            else
            {
                msg = "<%=不能向未使用的串口发送命令>";
                return false;
            }
            return true;
        }
    }
}
