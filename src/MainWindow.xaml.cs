/*
 * Starts the app: it routes Console output into the log box, runs the HTTP server on a background
 * thread at the configured port, and starts or stops the timer tasks when the server or the task
 * database reports a change.
 */
using System;
using System.Threading;
using System.Windows;
using VWC.COM;
using VWC.log;

namespace VWC
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑：显示日志，启动 Web 服务和定时任务
    /// </summary>
    public partial class MainWindow : Window
    {
        private HttpServer hs;
        private DoItWithTimer doItWithTimer = new DoItWithTimer();

        public MainWindow()
        {
            InitializeComponent();
            LogHelper log = new LogHelper(txtLog);
            log.dispatcher = this.Dispatcher;
            // From here on every Console.WriteLine, including the server error below, shows up in
            // the window.
            Console.SetOut(log);

            // The + host in an HttpListener prefix listens on every host name at that port.
            hs = new HttpServer("http://+:" + DBHelper.iniHelper.GetVal("port") + "/", Environment.CurrentDirectory);
            doItWithTimer.hs = hs;
            hs.OnTimerStateChanged += hs_OnTimerStateChanged;
            DBHelper.doItWithTimer.OnChanged += doItWithTimer.OnDBChanged;
            // Timer tasks start at launch only when the stored switch is "1"; DBSetting seeds it
            // as "0".
            if ("1".Equals(DBHelper.dbSetting.GetItem("system", "doittimerstate")))
            {
                doItWithTimer.Run();
            }
            new Thread(() =>
            {
                try
                {
                    hs.Start(null);
                }
                catch (Exception err)
                {
                    // 端口被占用，或者关闭窗口时停止了服务
                    Console.WriteLine("HttpServer: {0}", err.Message);
                }
            }) { IsBackground = true }.Start();
        }

        private void hs_OnTimerStateChanged(object sender, EventArgs e)
        {
            if (((HttpServer.TimerStateChangedEventArgs)e).state.Equals("1"))
                doItWithTimer.Run();
            else
                doItWithTimer.Stop();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            hs.Stop();
        }
    }
}
