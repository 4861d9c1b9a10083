/*
 * Moves and resizes a PIP window on a screen wall by sending text commands through sh and reading
 * its current position and size back. The Get* methods send the read commands, and replies come
 * back through the OnDataReceived event, whose handler stores them in PIPLeft, PIPTop, PIPWidth
 * and PIPHeight; the calculating methods then read those fields. Set commands are built by
 * appending an uppercase hex value to a SET prefix and are sent through Send, with a SLEEP pause
 * between consecutive commands. DragIt and DragItWithoutReadBack turn target percentages into
 * command values with a ScreenHelper configured from the wall's grid counts. GetSizeAndLocation
 * turns the read values back into percentages and returns them as JSON.
 */
using System;
using VWC.ScreenLocation;

namespace VWC.COM
{
    public class DragHelper
    {
        /// <summary>
        /// Pause in milliseconds between consecutive commands to the wall.
        /// </summary>
        const int SLEEP = 250;
        const string SHOWINFO = "N,Information,01";
        const string CLEARINFO = "W,Menu_Dis,01";

        /// <summary>
        /// Read commands. The Get* methods do not return the value; it reaches the PIP fields only
        /// through sh_OnDataReceived.
        /// </summary>
        const string GETLEFT = "R,MANYOU_PIPHPos,00";
        const string GETTOP = "R,MANYOU_PIPVPos,00";
        const string GETWIDTH = "R,MANYOU_PIPHSize,00";
        const string GETHEIGHT = "R,MANYOU_PIPVSize,00";

        /// <summary>
        /// Set-command prefixes. Callers append the value as uppercase hex with no padding, so 200
        /// gives "N,MANYOU_PIPHSize,C8".
        /// </summary>
        const string SETLEFT = "N,MANYOU_PIPHPos,";
        const string SETTOP = "N,MANYOU_PIPVPos,";
        const string SETWIDTH = "N,MANYOU_PIPHSize,";
        const string SETHEIGHT = "N,MANYOU_PIPVSize,";

        /// <summary>
        /// Last error text, copied from sh.msg when a send or read fails. It is never cleared on
        /// success, so it can still hold an earlier error.
        /// </summary>
        public string msg;
        public SendHelper sh = new SendHelper();
        ScreenHelper screenHelper = new ScreenHelper();
        /// <summary>
        /// Address passed with every command. Only DragIt and DragItWithoutReadBack set it, so
        /// GetSizeAndLocation and DragItOld02 use the value from the latest of those calls, or null
        /// before any.
        /// </summary>
        string addressFrmTo;

        /// <summary>
        /// Last values parsed from replies by sh_OnDataReceived. DragIt and GetSizeAndLocation
        /// handle a left or top of exactly 100 as a special case.
        /// </summary>
        public int PIPLeft;
        public int PIPTop;
        public int PIPWidth;
        public int PIPHeight;

        /// <summary>
        /// Percentages written by GetSizeAndLocation from the PIP fields. They stay 0 until it
        /// first completes its reads.
        /// </summary>
        public int PIPLeftPercent;
        public int PIPTopPercent;
        public int PIPWidthPercent;
        public int PIPHeightPercent;

        /// <summary>
        /// The handler is attached here for the object's whole lifetime, and nothing detaches it.
        /// </summary>
        public DragHelper() 
        {
            sh.OnDataReceived += sh_OnDataReceived;
        }
        /// <summary>
        /// Hands the ScreenCOM to sh. Every method below reads the wall id and grid counts from
        /// sh.sc.
        /// </summary>
        public void SetScreenCOM(ScreenCOM sc)
        {
            sh.SetScreenCOM(sc);
        }
        /// <summary>
        /// Sends a set command with the sixth argument false, where the Get* methods pass true. On
        /// failure, the error text is copied to msg.
        /// </summary>
        bool Send(string wallName,string cmd)
        {
            bool sendok = sh.Send(cmd, null, wallName, addressFrmTo, 1, false, true);
            if (!sendok)
            {
                msg = sh.msg;
            }
            return sendok;
        }

        /// <summary>
        /// Parses a bare hex string, so "1F" gives 31. A "0x" prefix, an empty string or a non-hex
        /// character throws FormatException, and null throws ArgumentNullException.
        /// </summary>
        int getFrmHex(string val)
        {
            return int.Parse(val, System.Globalization.NumberStyles.HexNumber);
        }

        /// <summary>
        /// Parses the four hex percentages and picks a path. With canReadBack, the current window
        /// is read first and each axis is adjusted from it. Otherwise only type decides which pair
        /// of values is sent.
        /// </summary>
        public bool DragIt(string lr, string wr, string tr, string hr, string addressFrmTo,bool canReadBack,string type)
        {
            // The address is stored before the hex parse, so a parse failure still leaves the new
            // address in place.
            this.addressFrmTo = addressFrmTo;
            if (canReadBack)
            {
                return DragIt(getFrmHex(lr), getFrmHex(wr), getFrmHex(tr), getFrmHex(hr), addressFrmTo);
            }
            return DragItWithoutReadBack(getFrmHex(lr), getFrmHex(wr), getFrmHex(tr), getFrmHex(hr), addressFrmTo,type);
        }
        /// <summary>
        /// Sends the size pair or the position pair computed from the target percentages, without
        /// reading the window first. "size" sends width then height, "drag" sends left then top,
        /// and any other type sends nothing and returns true. Both sends of a pair always run, and
        /// the result is true only if both succeed.
        /// </summary>
        public bool DragItWithoutReadBack(int lp, int wp, int tp, int hp, string addressFrmTo,string type)
        {
            bool sendok = true;
            // The grid counts are set before setCalculateHelper, in the same order DragIt uses.
            // int.Parse throws if either count is not a decimal number.
            screenHelper.XNumber = int.Parse(sh.sc.XNumber);
            screenHelper.YNumber = int.Parse(sh.sc.YNumber);
            string wallName = sh.sc.ScreenID;
            screenHelper.setCalculateHelper();

            this.addressFrmTo = addressFrmTo;
            System.Console.WriteLine("DragItWithoutReadBack lp:{0} wp:{1} tp:{2} hp:{3} type:{4}", lp, wp, tp, hp, type);

            int iTargetLeft = 0;
            int iTargetWidth = 0;
            int iTargetTop = 0;
            int iTargetHeight =0 ;

            // Integer scaling truncates: with a Width of 1920 and lp of 33, 1920*33 is 63360, and
            // dividing by 100 gives 633.
            iTargetLeft =  screenHelper.Width * lp / 100;
            iTargetWidth =  screenHelper.Width * wp / 100;
            iTargetTop =  screenHelper.Height * tp / 100;
            iTargetHeight =  screenHelper.Height * hp / 100;

            switch (type)
            {
                case "size":
                    {
                        double iw = 0;
                        // The ScreenHelper fills iw and ih through ref parameters. The width is
                        // computed with the target left, and the height with the target top.
                        screenHelper.getWidthR(iTargetLeft, iTargetWidth, ref iw);
                        double ih = 0;
                        screenHelper.getHeightR(iTargetTop, iTargetHeight, ref ih);
                        sendok = Send(wallName, SETWIDTH + VWC.Common.Converter.getInt(iw).ToString("X"));
                        System.Threading.Thread.Sleep(SLEEP);
                        // &= keeps a failure of the first send in the result while still sending
                        // the second command.
                        sendok &= Send(wallName, SETHEIGHT + VWC.Common.Converter.getInt(ih).ToString("X"));
                    }
                    break;
                case "drag":
                    {
                        
                        double ix = 0;
                        // The position calls take the size first and the coordinate second, the
                        // reverse of the argument order in the size calls above.
                        screenHelper.getLeftR(iTargetWidth, iTargetLeft, ref ix);
                        double iy = 0;
                        screenHelper.getTopR(iTargetHeight, iTargetTop, ref iy);
                        sendok = Send(wallName, SETLEFT + VWC.Common.Converter.getInt(ix).ToString("X"));
                        System.Threading.Thread.Sleep(SLEEP);
                        sendok &= Send(wallName, SETTOP + VWC.Common.Converter.getInt(iy).ToString("X"));
                    }
                    break;
                default:
                    break;
            }
            return sendok;
        }
        /// <summary>
        /// Reads the window's current left, width, top and height, then sends new values for each
        /// axis in an order set by where the current edge lies relative to the target. A read left
        /// or top of 100 is first replaced by sending 0 and recording 0 locally. The reads stop at
        /// the first failure, and then nothing is sent.
        /// </summary>
        public bool DragIt(int lp, int wp, int tp, int hp, string addressFrmTo)
        {
            this.addressFrmTo = addressFrmTo;

            System.Console.WriteLine("DragIt lp:{0} wp:{1} tp:{2} hp:{3}", lp, wp, tp, hp);

            screenHelper.XNumber = int.Parse(sh.sc.XNumber);
            screenHelper.YNumber = int.Parse(sh.sc.YNumber);
            string wallName = sh.sc.ScreenID;            

            bool sendok = true;

            // Each read updates its PIP field only through sh_OnDataReceived. The checks below use
            // whatever value the handler has stored by then.
            sendok = GetPIPLeft(wallName);
            // A left of 100 is reset to 0 on the wall and in PIPLeft. The width read next and the
            // later conversion then start from 0.
            if (sendok && PIPLeft == 100)
            {
                sendok = Send(wallName, SETLEFT + 0.ToString("X"));
                if (sendok)
                {
                    PIPLeft = 0;
                }
            }
            if (sendok)
            {
                System.Threading.Thread.Sleep(SLEEP);
                sendok = GetPIPWidth(wallName);
            }
            if (sendok)
            {
                sendok = GetPIPTop(wallName);
            }
            // Same reset for top as for left above, so the height read and the vertical conversion
            // start from 0.
            if (sendok&&PIPTop == 100)
            {
                sendok = Send(wallName, SETTOP + 0.ToString("X"));
                if (sendok)
                {
                    PIPTop = 0;
                }                
            }
            if (sendok)
            {
                System.Threading.Thread.Sleep(SLEEP);
                sendok = GetPIPHeight(wallName);
            }

            if (sendok)
            {
                // setCalculateHelper runs after XNumber and YNumber are set and before any
                // conversion below.
                screenHelper.setCalculateHelper();

                // These come from the target percentages alone. Each is the second value sent for
                // its axis.
                double sLeft = screenHelper.getLeftR(lp, wp);
                double sWidth = screenHelper.getWidthR(lp, wp);
                double sTop = screenHelper.getTopR(tp, hp);
                double sHeight = screenHelper.getHeightR(tp, hp);

                int L = 0;
                int W = 0;


                int T = 0;
                int H = 0;


                // Values as read from the wall. ConvertLWToReal and ConvertTHToReal turn them into
                // L, W, T and H for comparison with the targets.
                double RelaLeft = PIPLeft;
                double RelaWidth = PIPWidth;
                double RelaTop = PIPTop;
                double RelaHeight = PIPHeight;

                int TargetLeft = 0;
                int TargetWidth = 0;
                int TargetTop = 0;
                int TargetHeight = 0;

                TargetLeft = screenHelper.Width * lp / 100;
                TargetWidth = screenHelper.Width * wp / 100;


                screenHelper.ConvertLWToReal(RelaLeft, RelaWidth, ref L, ref W);

                TargetTop = screenHelper.Height * tp / 100;
                TargetHeight = screenHelper.Height * hp / 100;

                screenHelper.ConvertTHToReal(RelaTop, RelaHeight, ref T, ref H);


                System.Console.WriteLine("DragIt want {0} {1} -> {2} {3}", RelaLeft, RelaWidth, sLeft, sWidth);
                System.Console.WriteLine("DragIt want {0} {1} -> {2} {3}", L, W, TargetLeft, TargetWidth);

                // When the current real left L is at or before TargetLeft, the width is sent
                // first, computed by getWidthR from L and TargetWidth, and then the left from
                // sLeft. Otherwise the left is sent first, computed by getLeftR from W and
                // TargetLeft, and then the width from sWidth. For example, L 100 and TargetLeft
                // 300 take the first branch. In either branch, the first value depends on the
                // window's current state and the second only on the target.
                if (L <= TargetLeft)
                {
                    double ResultWidth = 0;
                    screenHelper.getWidthR(L, TargetWidth, ref ResultWidth);
                    sendok = Send(wallName, SETWIDTH + VWC.Common.Converter.getInt(ResultWidth).ToString("X"));
                    System.Console.WriteLine(" DragIt w {0} -> {1}", RelaWidth, ResultWidth, TargetWidth, W);
                    System.Console.WriteLine(" DragIt w {2} -> {3}", RelaWidth, ResultWidth, W, TargetWidth);
                    System.Threading.Thread.Sleep(SLEEP);
                    // Re-reads the width between the two sends. Its result is not folded into
                    // sendok, and PIPWidth changes only if the handler receives the reply.
                    GetPIPWidth(wallName);
                    // &= keeps a failed width send in the result, though the left is still sent.
                    sendok &= Send(wallName, SETLEFT + VWC.Common.Converter.getInt(sLeft).ToString("X"));
                    System.Console.WriteLine(" DragIt l {0} -> {1}", RelaLeft, sLeft);
                    System.Console.WriteLine(" DragIt l {0} -> {1}", L, TargetLeft);
                }
                else
                {
                    double ResultLeft = 0;
                    screenHelper.getLeftR(W, TargetLeft, ref ResultLeft);

                    sendok = Send(wallName, SETLEFT + VWC.Common.Converter.getInt(ResultLeft).ToString("X"));
                    System.Console.WriteLine(" DragIt l {0} -> {1}", RelaLeft, ResultLeft);
                    System.Console.WriteLine(" DragIt l {0} -> {1}", L, TargetLeft);

                    System.Threading.Thread.Sleep(SLEEP);
                    sendok &= Send(wallName, SETWIDTH + VWC.Common.Converter.getInt(sWidth).ToString("X"));
                    System.Console.WriteLine(" DragIt w {0} -> {1}", RelaWidth, sWidth);
                    System.Console.WriteLine(" DragIt w {0} -> {1}", W, TargetWidth);

                }

                // The vertical axis follows the same rule with T, TargetTop, H and TargetHeight.
                // Every send here uses &=, so a horizontal failure stays in the result, and the
                // vertical commands are sent regardless.
                if (T <= TargetTop)
                {
                    double ResultHeight = 0;
                    screenHelper.getHeightR(T, TargetHeight, ref ResultHeight);
                    // This pause separates the first vertical command from the last horizontal
                    // one.
                    System.Threading.Thread.Sleep(SLEEP);
                    sendok &= Send(wallName, SETHEIGHT + VWC.Common.Converter.getInt(ResultHeight).ToString("X"));
                    System.Threading.Thread.Sleep(SLEEP);
                    sendok &= Send(wallName, SETTOP + VWC.Common.Converter.getInt(sTop).ToString("X"));
   
                }
                else
                {
                    double ResultTop = 0;
                    screenHelper.getTopR(H, TargetTop, ref ResultTop);
                    System.Threading.Thread.Sleep(SLEEP);
                    sendok &= Send(wallName, SETTOP + VWC.Common.Converter.getInt(ResultTop).ToString("X"));
                    System.Threading.Thread.Sleep(SLEEP);
                    sendok &= Send(wallName, SETHEIGHT + VWC.Common.Converter.getInt(sHeight).ToString("X"));
                }
    
                System.Console.WriteLine();
            }

            return sendok;
        }

        /// <summary>
        /// Sets left and top to 0, then converts the four hex percentages through ScreenHelper's
        /// relative getters. It then sends width, height, left and top in that order, each only if
        /// the previous send succeeded, with a pause before it and a width read after it. The
        /// percentages are parsed even when the zeroing sends fail, and an invalid hex string
        /// throws.
        /// </summary>
        public bool DragItOld02(string left, string width, string top, string height)
        {
            screenHelper.XNumber = int.Parse(sh.sc.XNumber);
            screenHelper.YNumber = int.Parse(sh.sc.YNumber);
            string wallName = sh.sc.ScreenID;
            bool sendok = Send(wallName, SETLEFT + "00");
            if (sendok)
            {
                System.Threading.Thread.Sleep(SLEEP);
                sendok = Send(wallName, SETTOP + "00");
            }
            // The four percentages are assigned before the Get*Relative calls that follow, which
            // take no arguments.
            screenHelper.WidthPercent = int.Parse(width, System.Globalization.NumberStyles.HexNumber);
            screenHelper.LeftPercent = int.Parse(left, System.Globalization.NumberStyles.HexNumber);
            screenHelper.HeightPercent = int.Parse(height, System.Globalization.NumberStyles.HexNumber);
            screenHelper.TopPercent = int.Parse(top, System.Globalization.NumberStyles.HexNumber);
            int wr = screenHelper.GetWidthRelative();
            int lr = screenHelper.GetLeftRelative();
            int tr = screenHelper.GetTopRelative();
            int hr = screenHelper.GetHeightRelative();
            if (sendok)
            {
                System.Threading.Thread.Sleep(SLEEP);
                sendok = Send(wallName, SETWIDTH + wr.ToString("X"));
                System.Threading.Thread.Sleep(SLEEP);
                GetPIPWidth(wallName);
            }
            if (sendok)
            {
                System.Threading.Thread.Sleep(SLEEP);
                sendok = Send(wallName, SETHEIGHT + hr.ToString("X"));
                System.Threading.Thread.Sleep(SLEEP);
                GetPIPWidth(wallName);
            }
            if (sendok)
            {
                System.Threading.Thread.Sleep(SLEEP);
                sendok = Send(wallName, SETLEFT + lr.ToString("X"));
                System.Threading.Thread.Sleep(SLEEP);
                GetPIPWidth(wallName);
            }
            if (sendok)
            {
                System.Threading.Thread.Sleep(SLEEP);
                sendok = Send(wallName, SETTOP + tr.ToString("X"));
                System.Threading.Thread.Sleep(SLEEP);
                GetPIPWidth(wallName);
            }

            return sendok;
        }

        /// <summary>
        /// Handles reply text with exactly four '-'-separated parts. The second part chooses the
        /// field, and the third is parsed as hex, so "x-67-1F-y" sets PIPWidth to 31. Other part
        /// counts or codes are ignored. A non-hex third part, or event args of another type, throws
        /// inside the handler.
        /// </summary>
        void sh_OnDataReceived(object sender, EventArgs e)
        {
            ScreenCOMBase.DataReceivedEventArgs evArgs = (ScreenCOMBase.DataReceivedEventArgs)e;
            string data = evArgs.data;
            
            string[] result = data.Split(new char[] { '-' });
            if (result.Length == 4)
            {
                if (result[1].Equals("65"))
                {
                    PIPLeft = int.Parse(result[2], System.Globalization.NumberStyles.AllowHexSpecifier);
                    System.Console.WriteLine("DragHelper PIPLeft: {0}",PIPLeft);
                }
                else if (result[1].Equals("66"))
                {
                    PIPTop = int.Parse(result[2], System.Globalization.NumberStyles.AllowHexSpecifier);
                }
                else if (result[1].Equals("67"))
                {
                    PIPWidth = int.Parse(result[2], System.Globalization.NumberStyles.AllowHexSpecifier);
                    System.Console.WriteLine("DragHelper PIPWidth: {0}", PIPWidth);
                }
                else if (result[1].Equals("68"))
                {
                    PIPHeight = int.Parse(result[2], System.Globalization.NumberStyles.AllowHexSpecifier);
                }
            }
        }

        /// <summary>
        /// Reads left, width, top and height, stores them as percentages in the Percent fields, and
        /// returns them as JSON in size, such as
        /// {"leftPercent":"70","topPercent":"0","widthPercent":"30","heightPercent":"100"}. The
        /// reads stop at the first failure. The JSON is still built from what the Percent fields
        /// hold, which may come from an earlier call or be 0.
        /// </summary>
        public bool GetSizeAndLocation(out string size)
        {
            string wallName = sh.sc.ScreenID;
            bool sendok = GetPIPLeft(wallName);
            if (sendok)
            {
                // As in DragIt, a left of 100 is set to 0 on the wall before the width is read.
                // Here PIPLeft is not reset, and its value is sent back as the left afterwards.
                if (PIPLeft == 100)
                {
                    System.Threading.Thread.Sleep(SLEEP);
                    sendok = Send(wallName, SETLEFT + 0.ToString("X"));
                    if (sendok)
                    {
                        System.Threading.Thread.Sleep(SLEEP);
                        sendok = GetPIPWidth(wallName);
                    }
                    if (sendok)
                    {
                        System.Threading.Thread.Sleep(SLEEP);
                        sendok = Send(wallName, SETLEFT + PIPLeft.ToString("X"));
                    }
                }
                else
                {
                    System.Threading.Thread.Sleep(SLEEP);
                    sendok = GetPIPWidth(wallName);
                }
            }
            if (sendok)
            {
                System.Threading.Thread.Sleep(SLEEP);
                sendok = GetPIPTop(wallName);
            }
            // Same handling for top: 0 is sent before the height read, and PIPTop is sent back
            // afterwards.
            if (sendok && PIPTop == 100)
            {
                System.Threading.Thread.Sleep(SLEEP);
                sendok = Send(wallName, SETTOP + 0.ToString("X"));
                if (sendok)
                {
                    System.Threading.Thread.Sleep(SLEEP);
                    sendok = GetPIPHeight(wallName);
                }

                if (sendok)
                {
                    System.Threading.Thread.Sleep(SLEEP);
                    sendok = Send(wallName, SETTOP + PIPTop.ToString("X"));
                }
            }
            else if (sendok)
            {
                System.Threading.Thread.Sleep(SLEEP);
                sendok = GetPIPHeight(wallName);
            }

            if (sendok)
            {
                screenHelper.XNumber = int.Parse(sh.sc.XNumber);
                screenHelper.YNumber = int.Parse(sh.sc.YNumber);

                // The ScreenHelper gets the raw read values before the percent getters run.
                screenHelper.LeftRelative = PIPLeft;
                screenHelper.WidthRelative = PIPWidth;
                screenHelper.TopRelative = PIPTop;
                screenHelper.HeightRelative = PIPHeight;

                // With a left of 100, the width percent is computed as if the left were 0, and the
                // left percent is its complement: a width of 30 percent gives a left of 70.
                if (PIPLeft == 100)
                {
                    PIPWidthPercent = screenHelper.GetWidthPercent(0,PIPWidth);
                    PIPLeftPercent = 100 - PIPWidthPercent;
                }
                else
                {
                    PIPWidthPercent = screenHelper.GetWidthPercent(PIPLeft, PIPWidth);
                    PIPLeftPercent = screenHelper.GetLeftPercent(PIPLeft, PIPWidth);
                }

                if (PIPTop == 100)
                {
                    PIPHeightPercent = screenHelper.GetHeightPercent(0,PIPHeight);
                    PIPTopPercent = 100 - PIPHeightPercent;
                }
                else
                {
                    PIPHeightPercent =  screenHelper.GetHeightPercent(PIPTop, PIPHeight);
                    PIPTopPercent = screenHelper.GetTopPercent(PIPTop, PIPHeight);
                }

                System.Console.WriteLine("PIPLeftPercent : {0}", PIPLeftPercent);
                System.Console.WriteLine("PIPWidthPercent : {0}", PIPWidthPercent);
                System.Console.WriteLine("PIPTopPercent : {0}", PIPTopPercent);
                System.Console.WriteLine("PIPHeightPercent : {0}", PIPHeightPercent);
            }


            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            SizeAndLocation resault = new SizeAndLocation();
            resault.leftPercent = PIPLeftPercent.ToString();
            resault.topPercent = PIPTopPercent.ToString();
            resault.widthPercent = PIPWidthPercent.ToString();
            resault.heightPercent = PIPHeightPercent.ToString();

            size = serializer.Serialize(resault);
            return sendok;
        }

        /// <summary>
        /// Result shape for GetSizeAndLocation. Its string fields are serialized by the
        /// JavaScriptSerializer above, so the percentages appear as JSON strings.
        /// </summary>
        public class SizeAndLocation
        {
            public string leftPercent;
            public string topPercent;
            public string widthPercent;
            public string heightPercent;
        }
        /// <summary>
        /// Sends the read with the read-back flag true. Success means only that the send succeeded.
        /// The PIPLeft printed is whatever the handler has stored at that moment.
        /// </summary>
        public bool GetPIPLeft(string wallName)
        {
            bool sendok = sh.Send(GETLEFT, null, wallName, addressFrmTo, 1, true, true);
            if (!sendok)
            {
                msg = sh.msg;
            }
            else
            {

                System.Console.WriteLine("GetPIPLeft:{0}", PIPLeft);
            }
            return sendok;
        }

        public bool GetPIPTop(string wallName)
        {
            bool sendok = sh.Send(GETTOP, null, wallName, addressFrmTo, 1, true, true);
            if (!sendok)
            {
                msg = sh.msg;
            }
            return sendok;
        }

        public bool GetPIPHeight(string wallName)
        {
            
            bool sendok = sh.Send(GETHEIGHT, null, wallName, addressFrmTo, 1, true, true);
            if (!sendok)
            {
                msg = sh.msg;
            }
            return sendok;
        }

        /// <summary>
        /// Works like GetPIPLeft for the width. DragIt and DragItOld02 also call it after a change
        /// to read the width back.
        /// </summary>
        public bool GetPIPWidth(string wallName)
        {
            
            bool sendok = sh.Send(GETWIDTH, null, wallName, addressFrmTo, 1, true, true);
            if (!sendok)
            {
                msg = sh.msg;
            }
            else
            {
                System.Console.WriteLine("GETWIDTH:{0}", PIPWidth);
            }
            return sendok;
            
        }
    }
}
