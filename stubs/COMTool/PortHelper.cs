// Stand-in for the COMTool serial-port helper (not available here): only the members VWC calls.
// Mono never raises SerialPort.DataReceived on Linux, so a reader thread watches the open port and
// raises the handlers that the code adds; Close drops them with the port.
using System.IO.Ports;
using System.Threading;

namespace COMTool
{
    public class PortHelper
    {
        public Port _serialPort = new Port();
        Thread watcher;

        public class Port : SerialPort
        {
            public new event SerialDataReceivedEventHandler DataReceived;

            internal void Raise()
            {
                if (BytesToRead > 0 && DataReceived != null)
                    DataReceived(this, null);
            }

            internal void Forget()
            {
                DataReceived = null;
            }
        }

        /// <summary>
        /// Does nothing when the port is already open: devices on one port share one helper.
        /// </summary>
        public void Open(string name, int baud)
        {
            if (isOpen())
                return;
            _serialPort.PortName = name;
            _serialPort.BaudRate = baud;
            _serialPort.Open();
            watcher = new Thread(Watch) { IsBackground = true };
            watcher.Start();
        }

        void Watch()
        {
            while (_serialPort.IsOpen && watcher == Thread.CurrentThread)
            {
                try
                {
                    _serialPort.Raise();
                }
                catch (System.Exception)
                {
                }
                Thread.Sleep(10);
            }
        }

        public bool isOpen()
        {
            return _serialPort.IsOpen;
        }

        public void Write(string text)
        {
            _serialPort.Write(text);
        }

        public void Write(byte[] bytes)
        {
            _serialPort.Write(bytes, 0, bytes.Length);
        }

        public void Close()
        {
            _serialPort.Close();
            _serialPort.Forget();
        }
    }
}
