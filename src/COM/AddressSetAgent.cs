/*
 * Walks an operator through screen addresses one at a time. It tells the screen at the current
 * address to show its information and clears that before moving on. Start builds the address list,
 * either from replies to a query or as every pair from "11" to "FF", and shows the first entry.
 * Next and Pre step through the list. Replies arrive through the ScreenCOM event, so SetScreenCOM
 * has to run before Start, and Stop detaches the handler.
 */
using VWC;
using System;
using System.Collections.Generic;
using System.Linq;
using VWC.COM;

namespace VWC.COM
{
    internal class AddressSetAgent
    {
        const string SHOWINFO = "N,Information,01";
        const string CLEARINFO = "W,Menu_Dis,01";
        const string GETACTIVED = "R,SOURCE_Wall,00";
        public VWC.COM.ScreenCOM sc;
        /// <summary>
        /// Holds the address now on display after a successful move, or the failure text from
        /// ScreenCOM or from the reply wait.
        /// </summary>
        public string msg;

        /// <summary>
        /// Addresses as two hex characters; the read-back path adds each address only once.
        /// </summary>
        private List<string> canUsedAddr = new List<string>();
        /// <summary>
        /// Position of the displayed address in canUsedAddr; Start resets it to 0.
        /// </summary>
        int index;

        public void SetScreenCOM(VWC.COM.ScreenCOM sc)
        {
            // Detaching from the previous port first stops a replaced ScreenCOM from still adding
            // addresses to this list.
            if (this.sc != null)
                this.sc.OnDataReceived -= new EventHandler(sc_OnDataReceived);
            this.sc = sc;
            sc.OnDataReceived += new EventHandler(sc_OnDataReceived);
        }
        /// <summary>
        /// Only a reply that splits into four '-' parts adds its first part as an address, and an
        /// address already listed is skipped.
        /// </summary>
        void sc_OnDataReceived(object sender, EventArgs e)
        {
            ScreenCOMBase.DataReceivedEventArgs edr = (ScreenCOMBase.DataReceivedEventArgs)e;
            string Data = edr.data;

            Console.WriteLine("received Address Data: {0}", Data);
            string[] rep = Data.Split(new char[] { '-' });
            Console.WriteLine("received Address: {0}", rep[0]);

            if (rep.Length == 4 && !canUsedAddr.Contains(rep[0]))
                canUsedAddr.Add(rep[0]);
        }

        public bool Start(string wallName, bool haveReadBackStatus)
        {
            canUsedAddr.Clear();
            index = 0;
            if (haveReadBackStatus)
            {
                // Send waits only for the first reply, so the two-second sleep gives the other
                // screens time to answer before the list is read.
                Send(GETACTIVED, null, wallName, null,1, true,true);
                System.Threading.Thread.Sleep(2000);
            }
            else 
            {
                // Without read-back, every position of a 15 by 15 wall is offered, 225 entries; i
                // 10 with j 3 gives "A3".
                for (int i = 1; i <= 15; i++)
                {
                    for (int j = 1; j <= 15; j++)
                    {
                        canUsedAddr.Add(i.ToString("X") + j.ToString("X"));
                    }
                }
            }
            // If no screen answered, the list is empty: msg keeps the no-reply message of the query.
            if (!checkCount(index))
                return false;
            msg = canUsedAddr[index];
            return Send(SHOWINFO, null, wallName, canUsedAddr[index],1);
        }

        public bool Stop()
        {
            // Removing a newly built delegate works because delegates for the same method and
            // target compare equal.
            sc.OnDataReceived -= new EventHandler(sc_OnDataReceived);
            return true;
        }

        bool checkCount(int index)
        {
            if (index < 0)
                return false;
            if (index >= canUsedAddr.Count)
                return false;
            return true;
        }
        public bool Next(string wallName)
        {
            // At the last entry, or with an empty list, it sends nothing and still returns true.
            if (!checkCount(index) || !checkCount(index + 1))
                return true;
            Send(CLEARINFO, null, wallName, canUsedAddr[index], 1);
            // This pause separates the clear command from the next show command.
            System.Threading.Thread.Sleep(300);
            index++;
            msg = canUsedAddr[index];
            return Send(SHOWINFO, null, wallName, canUsedAddr[index], 1);
        }

        public bool Pre(string wallName)
        {
            // At the first entry it sends nothing and still returns true.
            if (!checkCount(index) || !checkCount(index - 1))
                return true;


            Send(CLEARINFO, null, wallName, canUsedAddr[index], 1);
            System.Threading.Thread.Sleep(300);
            index--;
            msg = canUsedAddr[index];
            return Send(SHOWINFO, null, wallName, canUsedAddr[index], 1);
        }

        /// <summary>
        /// 发送指令
        /// </summary>
        public bool Send(string cmd, string wgn, string wn, string sn, int selectType, bool wait = false, bool forceAll = false)
        {
            // With no ScreenCOM set, nothing is sent and the result is true.
            if (sc != null)
            {
                if (!sc.Send(cmd, sn, forceAll))
                {
                    msg = sc.msg;
                    return false;
                }
                // Polls sc.haveDataRecieved every 10 ms for up to one second; on timeout msg gets
                // the no-reply text.
                if (wait)
                {
                    DateTime s = DateTime.Now;
                    int maxCost = 1000;

                    //更改等待方式， 不用判断时间，而用 状态指示
                    while (!sc.haveDataRecieved)
                    {
                        if ((DateTime.Now - s).TotalMilliseconds > maxCost)
                        {
                            msg = "<%=命令无应答>";
                            return false;
                        }
                        System.Threading.Thread.Sleep(10);
                    }

                }
            }
            return true;
        }
    }
}
