/*
 * Sends serial-port commands to the screens of one display wall, addressing each screen by the
 * address strings that AddrHelper builds. The constructor reads the port, baud rate and wall name
 * from a dynamic info record, sets the protocol, and loads the wall's address list into
 * addrHelper. A command string may hold several sub-commands separated by ";". Each sub-command
 * opens the port if needed, is expanded into one line per address, and is passed to the inherited
 * single-line Send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using VWC.DB;
using System.Windows;

namespace VWC.COM
{
    public class ScreenCOM  : ScreenCOMBase
    {
        /// <summary>
        /// Write-only property that forwards the list to addrHelper. getAddr calls depend on it
        /// having been set, which the constructor does.
        /// </summary>
        public List<DB.DBScreenAddr.AddrConfig> lstAddress {
            set { addrHelper.lstAddress = value; }
        }

        /// <summary>
        /// 显示屏分地址
        /// </summary>
        public AddrHelper addrHelper = new AddrHelper();

        /// <summary>
        /// info must expose "Port", "Hz" and "WallName" entries. The screen-list overload also
        /// reads "X" and "Y" as decimal integer strings.
        /// </summary>
        public ScreenCOM(dynamic info, byte s, byte e,string protocolFile=null)
        {
            this.info = info; start = s; end = e;
            this.portName = info["Port"];
            this.portBaudRate = info["Hz"];

            setProtocol(protocolFile);

            lstAddress = DBHelper.dbScreenAddr.GetListObj(info["WallName"]);
        }

        /// <summary>
        /// 按显示屏地址方式发送
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="screen"></param>
        /// <param name="forceAll"></param>
        /// <returns></returns>
        public bool Send(string cmd,string screen,bool forceAll=false)
        {
            // Sub-commands are sent in order, and the loop stops at the first one whose SendOne
            // returns false. The later sub-commands are then not sent.
            string[] cmds = cmd.Split(new string[] { ";" }, StringSplitOptions.None);
            foreach (string c in cmds)
            {
                if (!SendOne(c, screen, forceAll))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 按显示屏地址方式发送
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="firstAdress"></param>
        /// <param name="lastAdress"></param>
        /// <param name="forceAll"></param>
        /// <returns></returns>
        public bool Send(string cmd, string firstAdress,string lastAdress,bool forceAll = false)
        {
            string[] cmds = cmd.Split(new string[] { ";" }, StringSplitOptions.None);
            foreach (string c in cmds)
            {
                if (!SendOne(c, firstAdress,lastAdress,forceAll))
                {
                    return false;
                }
            }
            return true;
        }
        private bool SendOne(string cmd, string firstAdress, string lastAdress,bool forceAll = false)
        {
            List<string> lsend = new List<string>();

            // The port is opened lazily on first use. False is returned only when this open fails.
            if (!ph.isOpen())
            {
                if (!Open(portName, portBaudRate))
                {
                    return false;
                }
            }

            // Each sub-command must have at least three comma-separated parts. Fewer parts throw
            // an IndexOutOfRangeException when the line is built.
            string[] cmds = cmd.Split(new string[] { "," }, StringSplitOptions.None); //[0]指令体 [1]返回数据长度 [2]返回数据值

            // 组合atrrs
            string[] atrs = addrHelper.getAddr(firstAdress,lastAdress);
            foreach (string a in atrs)
            {
                // The address is inserted between the command body and the two reply fields. For
                // example, "A1,2,00" with address "12" becomes "A1,12,2,00".
                lsend.Add(cmds[0] + "," + a + "," + cmds[1] + "," + cmds[2]);
            }


            foreach (string atr in lsend)
            {
                Send(atr);
            }
            // True means only that the port was open. The results of the per-line Send calls are
            // not checked.
            return true;
        } 
        private bool SendOne(string cmd, string screen, bool forceAll = false)
        {
            List<string> lsend = new List<string>();

            if (!ph.isOpen())
            {
                if (!Open(portName, portBaudRate))
                {
                    return false;
                }
            }

            string[] cmds = cmd.Split(new string[] { "," }, StringSplitOptions.None); //[0]指令体 [1]返回数据长度 [2]返回数据值
            // With no screen given, the range runs from "11" to a code made of hex Y followed by
            // hex X. For example, Y=2, X=3 gives "23", and Y=10, X=12 gives "AC".
            if (string.IsNullOrEmpty(screen))
            {
                // 组合atrrs
                string[] atrs = addrHelper.getAddr("11", int.Parse(info["Y"]).ToString("X") + int.Parse(info["X"]).ToString("X"));
                if (forceAll)
                {
                    // forceAll replaces the per-screen lines with a single line addressed "11,FF".
                    // This takes the place of one line per address in the range.
                    lsend.Add(cmds[0] + "," + "11" + ",FF" + "," + cmds[1] + "," + cmds[2]);
                }
                else
                {
                    foreach (string a in atrs)
                    {
                        lsend.Add(cmds[0] + "," + a + "," + cmds[1] + "," + cmds[2]);
                    }
                }
            }
            else
            {
                // A single named screen is passed as both ends of the range.
                string[] atrs = addrHelper.getAddr(screen, screen);
                foreach (string a in atrs)
                {
                    lsend.Add(cmds[0] + "," + a + "," + cmds[1] + "," + cmds[2]);
                }
            }

            foreach (string atr in lsend)
            {
                Send(atr);
            }
            return true;
        }
        /// <summary>
        /// Produces the wall name and port joined by a space, for example "Wall1 COM3".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(info["WallName"]);
            sb.Append(" ");
            sb.Append(info["Port"]);
            return sb.ToString();
        }
    }
}
