/*
 * Reads a POST body as UTF-8 form fields and keeps the parsed result in a per-thread slot, so
 * later code on the same thread, such as the login check, can read the command.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace VWC
{
    /// <summary>
    /// POST 请求的表单数据（application/x-www-form-urlencoded，UTF-8）
    /// </summary>
    public class BodyInfo
    {
        /// <summary>
        /// 本线程最近一次读取的请求数据，CurrentUser.CheckRequest 用来识别登录命令
        /// </summary>
        [ThreadStatic]
        internal static BodyInfo last;

        private NameValueCollection vals = new NameValueCollection();

        public void getInfo(HttpListenerRequest request)
        {
            using (StreamReader sr = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                vals = HttpUtility.ParseQueryString(sr.ReadToEnd(), Encoding.UTF8);
            }
            last = this;
        }

        public string getVal(string key)
        {
            // Null for a missing key; a key sent twice gives its values joined by commas.
            return vals[key];
        }
    }
}
