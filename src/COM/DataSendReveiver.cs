/*
 * Sends query commands to screens and keeps the latest value each reply carried, keyed by command
 * name. Replies arrive through the overridden handler, which records the replying address. It
 * stores the value under the name sc.getCmdName gives for the reply code. getVal sends a query,
 * waits for a reply, and reads the stored value back, checking the replying address when a screen
 * is named.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VWC.DB;

namespace VWC.COM
{
    public class DataSendReveiver:SendHelper 
    {
        public Dictionary<string, string> commandVals = new Dictionary<string, string>();
        const int SLEEP = 100;

        /// <summary>
        /// Address from the most recent four-part reply; getVal compares it with the screen it
        /// asked.
        /// </summary>
        string screenAddr;

        protected override void sc_OnDataReceived(object sender, EventArgs e)
        {
            ScreenCOMBase.DataReceivedEventArgs edr = (ScreenCOMBase.DataReceivedEventArgs)e;
            string Data = edr.data;
            string[] rep = Data.Split(new char[] { '-' });
            // A reply holds address, command code and value as its first three '-' parts, and
            // replies of any other length are ignored. This override does not raise SendHelper's
            // OnDataReceived.
            if (rep.Length == 4)
            {
                screenAddr = rep[0];
                string cmdName = sc.getCmdName(rep[1]);
                if(this.commandVals.Keys.Contains(cmdName))
                    commandVals[cmdName] = rep[2];
                else
                  commandVals.Add(cmdName,rep[2]);
            }
        }
        /// <summary>
        /// Queries each ';'-separated command in turn and returns null as soon as one gives no
        /// value, so a partial array is never returned.
        /// </summary>
        public string []  getVals(string cmd)
        {
            List<string> back = new List<string>();
            string[] rst = cmd.Split(new char[] { ';' });
            foreach (string one in rst)
            {
                string t = getVal(one);
                if (string.IsNullOrEmpty(t))
                    return null;
                back.Add(t);
            }
            return back.ToArray();
        }

        /// <summary>
        /// cmd needs at least one comma, because the part after the first comma is the command
        /// name. A value stored by an earlier reply is returned if no newer reply has replaced it.
        /// </summary>
        public string getVal(string cmd, string screen = null)
        {
            string back = null;
            Console.WriteLine("getVal {0}", cmd);
            if (string.IsNullOrEmpty(cmd))
                return null;
            string cmdName = cmd.Split(new char[] { ',' })[1];
            bool rst = Send(cmd,null, sc.ScreenID, screen, 1,true,true);
            if (rst)
            {
                bool sameName = string.IsNullOrEmpty(screen);
                if (!sameName)
                {
                    // The screen is mapped as a one-cell range. With no table, "23" gives "23,23",
                    // and "23" is then compared with the replying address.
                    string[] cfg = sc.addrHelper.getAddr(screen, screen);
                    if (cfg.Length > 0)
                        sameName = cfg[0].Split(new char[] { ',' })[0].Equals(screenAddr);
                }
                if (sameName)
                {
                    Console.WriteLine("cmdName {0}", cmdName);
                    // When the name is not a key, the name returned by sc.getCmdNameByName is
                    // tried as the key instead.
                    if (!this.commandVals.Keys.Contains(cmdName))
                        cmdName = sc.getCmdNameByName(cmdName);
                    if (((!string.IsNullOrEmpty(cmdName)) && this.commandVals.Keys.Contains(cmdName)))
                        back = commandVals[cmdName];
                }
            }
            return back;
        }

        /// <summary>
        /// Reads only the values stored from earlier replies, sending nothing; returns null when
        /// none was stored.
        /// </summary>
        public string getValWithoutSend(string cmd)
        {
            if (string.IsNullOrEmpty(cmd))
                return null;
            string cmdName = cmd.Split(new char[] { ',' })[1];
            if (!this.commandVals.Keys.Contains(cmdName))
                cmdName = sc.getCmdNameByName(cmdName);
            if (((!string.IsNullOrEmpty(cmdName)) && this.commandVals.Keys.Contains(cmdName)))
                return commandVals[cmdName];
            return null;
        }

    }
}
