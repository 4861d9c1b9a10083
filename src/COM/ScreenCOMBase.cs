/*
 * Drives a serial-port device: it opens the port through PortHelper, turns text requests into
 * bytes through a CommandHelper loaded by setProtocol, and writes them. Incoming bytes arrive
 * through the port's DataReceived event and are gathered across reads. They are then cut into
 * frames bounded by the start and end bytes. Each complete frame goes to CommandHelper.Run and is
 * raised through OnDataReceived as hyphenated hex text. setProtocol must run before any command
 * lookup, because ch stays null until then.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;

using COMTool;

namespace VWC.COM {
    public class ScreenCOMBase
    {
        /// <summary>
        /// Handlers of OnDataReceived get this type through the plain EventArgs parameter and must
        /// cast it to read data.
        /// </summary>
        public class DataReceivedEventArgs : EventArgs {
            public string data { get; set; }
        }

        public event EventHandler OnDataReceived;

        Thread _readThread;
        /// <summary>
        /// Set by dataReceived before each read loop; nothing in this class clears it.
        /// </summary>
        bool _keepReading;

        public string portName;
        public int portBaudRate;
        public string msg;

        /// <summary>
        /// Holds a dictionary-like record; XNumber and YNumber read it, so they fail when the
        /// string-pair constructor left it unset, and ScreenID is then null.
        /// </summary>
        protected dynamic info;
        public string ScreenID { get { return info == null ? null : info["WallName"]; } }
        public string XNumber { get { return info["X"]; } }
        public string YNumber { get { return info["Y"]; } }

        /// <summary>
        /// Frame delimiters used by getCommand; this class never assigns them, so both stay zero
        /// unless a derived class sets them.
        /// </summary>
        protected byte start;
        protected byte end;

        /// <summary>
        /// Holds the bytes of a partial frame between reads, so a frame split across two
        /// DataReceived events is still completed.
        /// </summary>
        List<Byte> lstCommand = new List<Byte>();
        public Boolean haveDataRecieved = false;
        public int SendIdelTime = 20;

        public PortHelper ph = new PortHelper();
        CommandHelper ch;
        DateTime dtLastSend;

        public ScreenCOMBase() { }

        public ScreenCOMBase(dynamic info)
        {
            this.info = info;
            this.portName = info["Port"];
            this.portBaudRate = info["Hz"];
        }

        public ScreenCOMBase(string portName, int portBaudRate)
        {
            this.portName = portName;
            this.portBaudRate = portBaudRate;
        }

        public void setProtocol(String protocolFile) {
            // A null or empty path falls back to the relative default protocol file.
            if (String.IsNullOrEmpty(protocolFile))
                ch = new CommandHelper("protocol\\Screen.protocol");
            else
                ch = new CommandHelper(protocolFile);
        }

        public Boolean Open() {
            return Open(portName, portBaudRate);
        }

        public Boolean Open(string portName, int portBaudRate)
        {
            try
            {
                ph.Open(portName, portBaudRate);
                // Any exception from opening the port or attaching the handler is returned as
                // false, with its text in msg.
                ph._serialPort.DataReceived += new SerialDataReceivedEventHandler(dataReceived);
            }
            catch (Exception e)
            {
                msg = e.Message;
                return false;
            }
            return true;
        }
        public virtual Boolean Send(string cmd)
        {
            try
            {
                // Cleared before each write, so a later true from getCommand marks a reply that
                // arrived after this send.
                haveDataRecieved = false;
                if (!ph.isOpen())
                {
                    ph.Open(portName, portBaudRate);
                }
                IdelHelper.WaitTo(dtLastSend, SendIdelTime);
                // Without setProtocol, ch is null and the exception is caught below, which returns
                // false with the message in msg. getCommand runs twice here: once for the log and
                // once for the write.
                Console.WriteLine("Send {0} to [{1}({2})]", ch.getCommand(cmd), ScreenID, portName);
                ph.Write(getCmdBytes(ch.getCommand(cmd)));
                // Recorded only after a successful write, so a failed send leaves the earlier time
                // for the next wait.
                dtLastSend = DateTime.Now;
            }
            catch (Exception e)
            {
                msg = e.Message;
                return false;
            }
            return true;
        }

        public virtual Boolean SendBytes(byte[] cmd)
        {
            try
            {
                haveDataRecieved = false;
                if (!ph.isOpen())
                {
                    ph.Open(portName, portBaudRate);
                }
                IdelHelper.WaitTo(dtLastSend, SendIdelTime);
                Console.WriteLine("SendBytes {0} to [{1}({2})]", cmd, ScreenID, portName);
                ph.Write(cmd);
                dtLastSend = DateTime.Now;
            }
            catch (Exception e)
            {
                msg = e.Message;
                return false;
            }
            return true;
        }

        public String[] GetAllCommands() {
            return ch.commands.Keys.ToArray();
        }

        public string getCmdName(string cmdCode)
        {
            return ch.getCmdName(cmdCode);
        }
        public string getCmdNameByName(string cmdName)
        {
            return ch.getCmdNameByName(cmdName);
        }

        /// <summary>
        /// Parses hyphen-separated hex text into bytes: "AA-01-FF" becomes 0xAA, 0x01, 0xFF. Any
        /// part that is not a single hex byte throws.
        /// </summary>
        private byte[] getCmdBytes(String cmd) {
            List<Byte> lstBytes = new List<Byte>();
            string[] strBytes = cmd.Split(new String[] { "-" }, StringSplitOptions.None);
            foreach (var item in strBytes)
            {
                lstBytes.Add(Convert.ToByte("0x" + item, 16));
            }
            return lstBytes.ToArray();
        }

        public void dataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            Console.WriteLine("++++++++++++++++++++++++++++dataReceived ScreenCOMBase");
            _keepReading = true;
            ReadPort();
        }

        void ReadPort()
        {
            SerialPort com = ph._serialPort;
            Byte[] readBuffer = new Byte[1024 * 4];
            int Count = 0;
            // Loops while the port reports unread bytes, reading up to that many into the
            // 4096-byte buffer on each pass.
            while (_keepReading && ((Count = com.BytesToRead) > 0))
            {
                if (com.IsOpen)
                {
                    try
                    {
                        Count = com.Read(readBuffer, 0, Count);

                        if (Count != 0)
                        {
                            lstCommand.AddRange(readBuffer.Take(Count).ToArray());
                            // getCommand hands off every complete frame and returns the unfinished
                            // tail, which then replaces the buffer contents.
                            var data = getCommand(lstCommand.ToArray());
                            lstCommand.Clear();
                            lstCommand.AddRange(data);
                        }
                    }
                    catch (TimeoutException)
                    {
                    }
                }
                else
                {
                    Console.WriteLine("!com.IsOpen");
                    TimeSpan waitTime = new TimeSpan(0, 0, 0, 0, 50);
                    Thread.Sleep(waitTime);
                }
            }
        }
        protected void runCmd(byte[] cmd)
        {
            ch.Run(cmd);
        }
        /// <summary>
        /// Scans the bytes in order. A start byte is added without resetting the frame. An end byte
        /// closes the frame, dispatches it, raises OnDataReceived, then clears it. With start 0x02
        /// and end 0x03, input 02 41 03 02 42 delivers 02-41-03 and returns 02 42.
        /// </summary>
        protected virtual byte[] getCommand(byte[] cmd)
        {
            List<Byte> tmpBytes = new List<byte>();

            foreach (var item in cmd)
            {
                if (item.Equals(start))
                {
                    tmpBytes.Add(item);
                }
                else if (item.Equals(end))
                {
                    tmpBytes.Add(item);
                    runCmd(tmpBytes.ToArray());
                    if (OnDataReceived != null)
                        OnDataReceived(this, new DataReceivedEventArgs() { data = BitConverter.ToString(tmpBytes.ToArray()) });
                    tmpBytes.Clear();
                    haveDataRecieved = true;
                }
                else
                {
                    tmpBytes.Add(item);
                }
            }
            return tmpBytes.ToArray();
        }
        public void Close()
        {
            ph.Close();
        }
    }
}
