/*
 * Sends lines written through this TextWriter to a WPF TextBox, running each append on the
 * dispatcher's thread through a blocking Invoke. The dispatcher field is public and is not set by
 * the constructor. Until it is assigned, each call fails inside the try and the line is silently
 * dropped.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Controls;
using System.Windows.Threading;

namespace VWC.log
{
    public class LogHelper : TextWriter
    {

        public Dispatcher dispatcher;
        TextBox _textbox;

        public override void WriteLine(string format, params object[] arg)
        {
            try
            {
                // base.WriteLine would format and call the WriteLine(string) below, which appends
                // the line a second time.
                base.Write(format, arg);
                dispatcher.Invoke(new Action(() =>
                {
                    _textbox.AppendText(string.Format(format, arg) + Environment.NewLine);
                }));
            }
            catch { }
        }

        public LogHelper(TextBox textbox)
        {
            _textbox = textbox;
        }

        public override Encoding Encoding { get { return Encoding.UTF8; } }


        /// <summary>
        /// Appends the line and scrolls the box to its end. The format overload above appends
        /// without scrolling.
        /// </summary>
        public override void WriteLine(string value)
        {
            try
            {
                base.WriteLine(value);
                dispatcher.Invoke(new Action(() =>
                {                
                    _textbox.AppendText(value + Environment.NewLine);
                    _textbox.ScrollToEnd();
                }));
            }
            catch { }
        }


    }
}
