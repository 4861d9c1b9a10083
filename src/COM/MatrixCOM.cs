/*
 * Drives a matrix switch over a serial port, using the port name and baud rate taken from the
 * dynamic info record. Routing rows are loaded from the database by factory and name, and each is
 * sent as ASCII commands built from a protocol file, with 100 ms pauses between sends.
 */
using System.Linq;
using System.Text;

namespace VWC.COM
{
    public class MatrixCOM : COMBase
    {
        //构造函数
        public MatrixCOM(dynamic info, byte s, byte e, string protocolFile = null)
        {
            this.info = info;
            this.start = s;
            this.end = e;
            this.portName = info["COM"];
            // A missing or non-numeric "Hz" value yields a baud rate of 0.
            this.portBaudRate = getInt(info["Hz"]);
            setProtocol(new MatrixCommand(protocolFile));
        }

        private int getInt(dynamic val)
        {
            int number = 0;
            // int.TryParse binds at runtime on the dynamic value, so "9600" gives 9600 and "abc"
            // gives 0.
            if (int.TryParse(val, out number))
                return number;
            return 0;
        }

        /// <summary>
        /// 所有前缀关闭
        /// </summary>
        public void CloseAllChannel()
        {
                string command = ch.getCommand("CloseAll");
                System.Threading.Thread.Sleep(100);
                SendASCII(command);
        }

        /// <summary>
        /// 运行矩阵开关
        /// </summary>
        public void Run()
        {
            // Each row sends three commands in order: SetGroupVidio with "0", SetGroup from input
            // to output, then SetGroupVidio with the input itself.
            foreach (var item in VWC.DB.JsonHelper.getVals(DBHelper.dbMatrix.GetOneNameList(info["Factory"], info["Name"])))
            {
                string command = ch.getCommand("SetGroupVidio", item["ChannelInput"], "0");
                System.Threading.Thread.Sleep(100);
                SendASCII(command);

                command = ch.getCommand("SetGroup", item["ChannelInput"], item["ChannelOutput"]);
                System.Threading.Thread.Sleep(100);
                SendASCII(command);

                command = ch.getCommand("SetGroupVidio", item["ChannelInput"], item["ChannelInput"]);
                System.Threading.Thread.Sleep(100);
                SendASCII(command);
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // A factory "A", name "M1" and port "COM3" give "A-M1 COM3".
            sb.Append(info["Factory"]);
            sb.Append("-");
            sb.Append(info["Name"]);
            sb.Append(" ");
            sb.Append(info["COM"]);

            return sb.ToString();
        }
    }
}
