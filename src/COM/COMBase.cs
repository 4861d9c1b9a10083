/*
 * Wraps a serial port for sending commands and splitting received bytes into frames. Outgoing
 * commands are either raw text or '-'-separated hex byte strings, some of them built by the
 * CommandBase given to setProtocol. Before every write, the previous send time and SendIdelTime go
 * to IdelHelper.WaitTo. Incoming bytes are buffered and cut into frames running from a start byte
 * to an end byte; each frame goes to the CommandBase, and an unfinished tail waits for the next
 * read. Open has to run before anything is received, and setProtocol has to run before the
 * parameter sends or the first frame.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;

using COMTool;

namespace VWC.COM
{
    public class COMBase
    {
        private Thread _readThread;
        private Boolean _keepReading;

        public string portName;
        public int portBaudRate;

        /// <summary>
        /// Settings read through dynamic indexing; the constructor expects "Port" and "Hz" entries.
        /// </summary>
        protected dynamic info;
        /// <summary>
        /// 电视机发送帧头
        /// </summary>
        protected byte start;
        /// <summary>
        /// 电视机发送帧尾
        /// </summary>
        protected byte end;

        /// <summary>
        /// Milliseconds handed to IdelHelper.WaitTo, together with the last send time, before each
        /// write.
        /// </summary>
        public int SendIdelTime = 100;

        private DateTime dtLastSend;
        protected CommandBase ch;

        public PortHelper ph = new PortHelper();

        /// <summary>
        /// Received bytes not yet closed by an end byte, carried over from one read to the next.
        /// </summary>
        List<byte> lstCommand = new List<byte>();

        public COMBase() { }

        public COMBase(object info)
        {
            this.info = info;
            // Both lookups are bound at run time, so a missing key or a wrong value type fails
            // here and not at compile time.
            portName = ((dynamic)info)["Port"];
            portBaudRate = ((dynamic)info)["Hz"];
        }

        public COMBase(string portName, int portBaudRate)
        {
            this.portName = portName;
            this.portBaudRate = portBaudRate;
        }

        public void setProtocol(CommandBase cb)
        {
            ch = cb;
        }

        /// <summary>
        /// 打开串口
        /// </summary>
        /// <returns></returns>
        public bool Open()
        {

            return Open(portName, portBaudRate);
        }

        public bool Open(string portName, int portBaudRate)
        {
            // Each call subscribes dataReceived to ph._serialPort again. The result is true
            // whenever ph.Open returns without throwing.
            ph.Open(portName, portBaudRate);
            ph._serialPort.DataReceived += new SerialDataReceivedEventHandler(dataReceived);
            return true;
        }

        /// <summary>
        /// 发送
        /// </summary>
        /// <param name="cmd">十六进制或空格分隔的命令字符串</param>
        public void SendASCII(string cmd)
        {
            try
            {
                // Only this send reopens a closed port; the byte sends write to ph as it is.
                if (!ph.isOpen())
                    ph.Open(portName, portBaudRate);
                IdelHelper.WaitTo(dtLastSend, SendIdelTime);

                ph.Write(cmd);
                dtLastSend = DateTime.Now;

                Console.WriteLine("SendASCII {0} to {1}", cmd, portName);
            }
            catch (Exception err)
            {
                // Any failure, including one from opening the port, is rethrown as a plain
                // Exception that carries the original message.
                throw new Exception("<%=发送命令失败:>" + err.Message);
            }
        }

        public void Send(string cmd)
        {
            try
            {
                IdelHelper.WaitTo(dtLastSend, SendIdelTime);

                ph.Write(getCmdBytes(cmd));
                dtLastSend = DateTime.Now;
            }
            catch (Exception)
            {
                // The original exception is replaced by one without its message; this includes a
                // FormatException from getCmdBytes.
                throw new Exception("<%=发送命令失败>");
            }
        }

        /// <summary>
        /// 发送到电视机
        /// </summary>
        /// <param name="cmd">需要组合 "header:id:33"</param>
        public void Send(string cmd, string[] paras)
        {
            IdelHelper.WaitTo(dtLastSend, SendIdelTime);
            // ch must already be set through setProtocol. Its getCommand result must use the
            // '-'-separated hex form that getCmdBytes reads.
            ph.Write(getCmdBytes(ch.getCommand(cmd, paras)));
            dtLastSend = DateTime.Now;
        }

        public void Send(string cmd, string paras)
        {
            IdelHelper.WaitTo(dtLastSend, SendIdelTime);
            ph.Write(getCmdBytes(ch.getCommand(cmd, paras)));
            dtLastSend = DateTime.Now;
        }

        /// <summary>
        /// Reads each '-'-separated part as base 16 with a 0x prefix, so "AA-01-FF" gives the bytes
        /// AA, 01 and FF. A non-hex part, or a value above FF, throws.
        /// </summary>
        byte[] getCmdBytes(string cmd)
        {
            List<byte> back = new List<byte>();
            string[] strs = cmd.Split(new string[] { "-" }, StringSplitOptions.None);
            foreach (string one in strs)
            {
                back.Add(Convert.ToByte("0x" + one,16));
            }
            return back.ToArray();
        }


        /// <summary>
        /// SerialPort raises this event on a secondary thread, so framing and ch.Run both run there
        /// rather than on the sending thread.
        /// </summary>
        private void dataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            _keepReading = true;

            ReadPort();
        }
        /// <summary>
        /// 接收数据
        /// </summary>
        void ReadPort()
        {
            SerialPort port = ph._serialPort;

            byte[] readBuffer = new byte[4096];
 
            int count=0;
            // Reading continues as long as bytes are waiting, so a burst that arrives during
            // processing is handled within the same event.
            while ((_keepReading) && ((count = port.BytesToRead) > 0))
            {
                if (port.IsOpen)
                {
                    try
                    {
                        // Read the available bytes from the port
                        count = port.Read(readBuffer, 0, count);
                        //收到的字符添加到缓存
                        if (count != 0)
                        {
                            lstCommand.AddRange(readBuffer.Take(count).ToArray<byte>());
                            // getCommand runs the complete frames itself and returns only the
                            // unfinished tail, which then replaces the buffer.
                            byte[] reCMD = getCommand(lstCommand.ToArray());
                            lstCommand.Clear();
                            lstCommand.AddRange(reCMD);
                        }
                    }
                    catch (TimeoutException)
                    {
                    }
                }
                else
                {
                    TimeSpan waitTime = new TimeSpan(0, 0, 0, 0, 50);
                    Thread.Sleep(waitTime);
                }//end if-else

               
            }

        }

        /// <summary>
        /// 执行收到的完整命令
        /// </summary>
        /// <param name="cmd"></param>
        protected void runCmd(byte[] cmd)
        {
            // Frames go to the CommandBase set through setProtocol; with none set, this call
            // throws a NullReferenceException.
            ch.Run(cmd);
        }

        /// <summary>
        /// 检查从电视机返回的命令
        /// </summary>
        /// <param name="cmd"></param>
        protected virtual byte[] getCommand(Byte[] cmd)
        {
            // A start byte drops whatever has been collected and begins a new frame, and an end
            // byte closes the frame and runs it. With start S and end E, the input x S a b E S c
            // runs S a b E and returns S c. Bytes seen before any start byte are kept, so an end
            // byte with no start byte runs them as a frame.
            List<byte> tmp = new List<byte>();
            foreach (byte one in cmd)
            {
                if (one.Equals(start))
                {
                    tmp.Clear(); //帧头之前的残余数据丢弃
                    tmp.Add(one);
                }
                else if (one.Equals(end))
                {
                    tmp.Add(one);
                    runCmd(tmp.ToArray());
                    tmp.Clear(); //命令提取后 清空
                }
                else
                {
                    tmp.Add(one);
                }
            }
            return tmp.ToArray();
        }



        /// <summary>
        /// 关闭串口
        /// </summary>
        public void Close()
        {
            ph.Close();
        }
    }
}
