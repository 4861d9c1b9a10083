/*
 * Runs a small HTTP server that serves the web pages of a screen-wall controller and answers the
 * commands those pages POST back. Start sets up the idle, login-idle and boot-watch timers, then
 * loops forever. Each request it takes from the HttpListener goes to ProcessRequest on a
 * thread-pool thread. ProcessRequest applies the language and request checks and serves static
 * files by extension. Anything else is dispatched on the body's cmd value to DBHelper tables and
 * to serial-port helpers built on the shared SystemInfo. Every string reply passes through
 * responseData, which replaces <%=...> markers with translated text before writing UTF-8 bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Timers;
using System.Net;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Data;
using System.IO;
using System.Web.Script.Serialization;
using VWC.COM;
using VWC.Common;

namespace VWC
{
    /// <summary>
    /// All request threads share one instance's state: the lazily created serial helpers, the
    /// read-back flag and the watchdog. The three timers are static, so every instance shares them
    /// as well.
    /// </summary>
    public class HttpServer
    {
        /// <summary>
        /// Mirrors setting group 11, key3 being "1". Start loads it and the setting command changes
        /// it. It decides whether the watchdog and boot polling run, and it is passed to the
        /// address-setting and drag helpers.
        /// </summary>
        private bool haveReadBackStatus;
        /// <summary>
        /// Created on the first screenaddrstart and then kept, so one address-setting session spans
        /// several requests: start, next, pre and stop.
        /// </summary>
        private VWC.COM.AddressSetAgent addressSetAgent;
        /// <summary>
        /// Created by the first drag or dragInit request and re-pointed at the requested wall's
        /// screen port on every such request.
        /// </summary>
        private VWC.COM.DragHelper dragHelper;
        /// <summary>
        /// Shared by getscreendata and the plane helper; whichever path runs first creates it, and
        /// the other reuses it.
        /// </summary>
        private VWC.COM.DataSendReveiver dsr;
        /// <summary>
        /// Built either by getPlaneHelper or inline by the planeSave and adddoitProcess cases,
        /// always wired to this server's si and dsr.
        /// </summary>
        private VWC.COM.PlaneHelper planeHelper;

        /// <summary>
        /// Event data for OnTimerStateChanged; state carries the raw state string posted with the
        /// doittimer command.
        /// </summary>
        public class TimerStateChangedEventArgs : System.EventArgs
        {
            public string state
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Raised by the doittimer command after the new state has been stored, with a
        /// TimerStateChangedEventArgs as its argument.
        /// </summary>
        public event System.EventHandler OnTimerStateChanged;

        public event System.EventHandler OnError;


        /// <summary>
        /// Builds the protocol file path from the value stored under group 7 of settinglist. For
        /// example, a stored value abc gives protocol\abc.protocol, resolved against the current
        /// directory.
        /// </summary>
        static private String getProtocol()
        {
            String fileName= DBHelper.dbSetting.GetVal("7", "settinglist");
            fileName = Path.Combine("protocol\\", fileName + ".protocol");
            return fileName;
        }

        /// <summary>
        /// True only when group 11, key3 holds exactly the string "1"; any other value reads as
        /// read-back off.
        /// </summary>
        static private bool getReadBackStatus()
        {
            String haveRB=DBHelper.dbSetting.GetItem("11", "key3");
            return haveRB.Equals("1");
        }
        /// <summary>
        /// A second gate on the watchdog. Every place that runs or stops wd also requires this to
        /// be true, so clearing it keeps the watchdog idle even with read-back on.
        /// </summary>
        public bool watchDogRun=true;
        /// <summary>
        /// Created when the server object is built, so the protocol setting is read at
        /// construction. Later protocol or wall changes reach it only through the initScreenCOMs
        /// calls in the command handlers.
        /// </summary>
        public VWC.SysInfo.SystemInfo si=new VWC.SysInfo.SystemInfo(getProtocol());
        public System.Net.HttpListener listener;
        /// <summary>
        /// Start assigns its si before the first Run. The boot-watch timer, bootStatus and idel
        /// read its boot flag, and a power-off screen command clears it.
        /// </summary>
        private VWC.COM.WatchDog  wd=new VWC.COM.WatchDog();
        /// <summary>
        /// Static and shared by all instances; when it runs out, the user is logged out. Login and
        /// every idel command restart it. Start sets a 6000 ms interval, which the first idel
        /// raises to 10000 ms.
        /// </summary>
        static private System.Timers.Timer timerIdle = new System.Timers.Timer();
        /// <summary>
        /// Logs the user out after LoginIdleTime minutes. Any POST carrying the logged-in cookie
        /// restarts it, except idel.
        /// </summary>
        static private System.Timers.Timer timerLoginIdle = new System.Timers.Timer();
        /// <summary>
        /// Ticks every 3000 ms while the watchdog waits for boot, and stops itself once wd.boot is
        /// true.
        /// </summary>
        static private System.Timers.Timer timerCheckBooting = new System.Timers.Timer();
        private string baseFolder;
        private bool running;
        /// <summary>
        /// Minutes read from the ini key timerLoginIdle. Zero or less leaves the login-idle timer
        /// with no handler and no interval.
        /// </summary>
        private int LoginIdleTime;
     
        /// <summary>
        /// Sets the thread-pool limits, registers the single URI prefix and prints the registered
        /// prefixes; the listener itself is not started until Start.
        /// </summary>
        public HttpServer(String uriPrefix, string baseFolder)
        
        {
            // Raising the pool minimum to 50 worker and 50 I/O threads lets up to 50 requests run
            // at once without waiting for the pool's gradual thread injection. Some handlers block
            // in Thread.Sleep.
            System.Threading.ThreadPool.SetMaxThreads(50, 1000);
            System.Threading.ThreadPool.SetMinThreads(50, 50);
            
            listener = new HttpListener();
            
            listener.Prefixes.Add(uriPrefix);
            foreach (var url in listener.Prefixes)
            {
                Console.WriteLine(url);
            }
            this.baseFolder = baseFolder;
        }

        /// <summary>
        /// Sends the power-on command with 99 as the last argument, then starts the watchdog and
        /// boot polling when read-back is on. haveReadBackStatus is only loaded in Start, so before
        /// Start this sends the command without watching for boot.
        /// </summary>
        public void Boot()
        {
            si.COMsSend("N,POWER,01",null,null,null, 99,false);
            if (haveReadBackStatus && watchDogRun)
            {
                wd.Run();
                timerCheckBooting.Start();
            }
        }

        /// <summary>
        /// Whether idel has already reported boot since the last boot-watch tick. The boot timer
        /// clears it and idel sets it, so exactly one idel reply says boot after boot completes.
        /// </summary>
        private bool haveSendBoot = false;
        /// <summary>
        /// Sends power-off in the same form and with the same last argument as Boot; the watchdog
        /// is left as it is.
        /// </summary>
        public void ShutDown()
        {
            si.COMsSend("N,POWER,00", null, null, null, 99, false);
        }
        /// <summary>
        /// Loads the read-back flag, wires the timers, starts the listener and then blocks forever,
        /// so it needs a thread of its own. Each accepted context is queued to ProcessRequest on
        /// the pool, so requests run concurrently and share this object's fields and the static
        /// timers.
        /// </summary>
        public void Start(object listenerContext)
        {
            haveReadBackStatus = getReadBackStatus();
            timerIdle.Elapsed += new ElapsedEventHandler(timer_Elapsed);
            timerIdle.Interval = 6000;

            // Assigned before the Run below, so the watchdog starts with this server's SystemInfo.
            wd.si = this.si;
            timerCheckBooting.Elapsed += new ElapsedEventHandler(timerCheckBooting_Elapsed);
            timerCheckBooting.Interval = 3000;
            // With read-back on and watchDogRun true, the watchdog runs and the 3000 ms boot poll
            // starts.
            if (haveReadBackStatus && watchDogRun)
            {
                wd.Run();
                timerCheckBooting.Start();
            }

            // A non-numeric ini value throws here, and Start then never opens the listener. For
            // example, 5 minutes gives 5 * 60000 = 300000 ms.
            LoginIdleTime = int.Parse(DBHelper.iniHelper.GetVal("timerLoginIdle").ToString());
            // The login-idle timer is only configured here; it first starts when a logged-in POST
            // restarts it in ProcessRequest.
            if (LoginIdleTime > 0)
            {
                timerLoginIdle.Elapsed += new ElapsedEventHandler(timerLoginIdle_Elapsed);
                timerLoginIdle.Interval = LoginIdleTime * 60000;
            }
            running = true;
            listener.Start();
            // GetContext blocks until a request arrives; the loop has no exit of its own, so Start
            // ends only through an exception.
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(ProcessRequest), context);
            }
        }

        /// <summary>
        /// Creates dsr and planeHelper on first use and hands the helper this server's si and dsr;
        /// later calls return the same helper.
        /// </summary>
        public PlaneHelper getPlaneHelper()
        {
            if (this.dsr == null)
            {
                this.dsr = new DataSendReveiver();
            }
            if (planeHelper == null)
            {
                planeHelper = new PlaneHelper();
                planeHelper.si = this.si;
                planeHelper.dsr = this.dsr;
            }
            return planeHelper;
        }


        /// <summary>
        /// Runs every 3000 ms on a pool thread. Clearing haveSendBoot on each tick lets the next
        /// idel reply report boot once. When wd.boot is set the timer stops, so that tick's reset
        /// is the last until polling restarts.
        /// </summary>
        private void timerCheckBooting_Elapsed(object sender, ElapsedEventArgs e)
        {
            haveSendBoot = false;
            System.Console.WriteLine("Boot watching...");
            if (wd.boot)
            {
                Console.WriteLine("Boot finished...");
                timerCheckBooting.Stop();
            }
        }

        /// <summary>
        /// Ends the login session after the idle period and stops itself; the next qualifying POST
        /// starts it again.
        /// </summary>
        private void timerLoginIdle_Elapsed(object sender, ElapsedEventArgs e)
        {
            CurrentUser.HaveLogin = false;
            timerLoginIdle.Stop();
        }

        /// <summary>
        /// Stops accepting requests on the listener that Start is blocked on.
        /// </summary>
        public void Stop()
        {
            running = false;
            listener.Stop();
        }

        /// <summary>
        /// Maps a URL path to a file under the current directory, or under its mobile subfolder,
        /// and refuses any path that resolves outside that root. With root C:\app, /css/a.css
        /// becomes C:\app\css\a.css and passes. /../x.css resolves to C:\x.css and throws
        /// UnauthorizedAccessException.
        /// </summary>
        private string getPath(string file, bool mobile = false)
        {
            // Leading slashes are removed so Path.Combine treats the path as relative; a rooted
            // second argument would make Combine drop the root.
            file = file.TrimStart(new char[] { '/' });
            string root = System.Environment.CurrentDirectory;
            if(mobile){
                root = Path.Combine(System.Environment.CurrentDirectory, "mobile");
            }
            // GetFullPath collapses .. segments, so the prefix check below compares the real
            // target.
            string fullRoot = Path.GetFullPath(root);
            string fullPath = Path.GetFullPath(Path.Combine(fullRoot, file));
            // A trailing separator is ensured so that a sibling folder such as C:\app2 is not
            // accepted as being inside C:\app.
            string prefix = fullRoot.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? fullRoot
                : fullRoot + Path.DirectorySeparatorChar;
            // Case is ignored because Windows file paths are case-insensitive.
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("Requested path is outside of the base folder.");
            }
            return fullPath;
        }

        /// <summary>
        /// Handles one request on a pool thread. The steps run in order: language setup, request
        /// validation, login-idle renewal, static files by extension, and then a GET page or POST
        /// command dispatch. Any exception ends in the catch at the bottom with a 500 JSON reply.
        /// </summary>
        private void ProcessRequest(object listenerContext)
        {
            try
            {
                // code and msg are the reply defaults. A POST command that matches no case, or a
                // login result other than 0, 1 or 2, leaves this JSON as the answer.
                HttpStatusCode code = HttpStatusCode.OK;
                string msg = "{\"state\":\"ng\",\"msg\":\"错误的请求\",\"url\":\"\"}";
                HttpListenerContext h = (HttpListenerContext)listenerContext;
                HttpListenerRequest request = h.Request;
                #region cookie and lang
                //没有语言版本信息时先设置为中文
                if (string.IsNullOrEmpty(DBHelper.languageHelper.lang))
                {
                    // The language is one process-wide value in DBHelper, not per request. The
                    // first request sets it to zh, and any later request can change it for
                    // everyone.
                    setLang(h, "zh");
                }
                //从请求的cookie中加载语言版本
                Cookie langCookie = request.Cookies["lang"];
                // A non-empty lang cookie overrides the global language for this request and later
                // ones; no cookie is written back at this point.
                if ((langCookie != null) && (!(string.IsNullOrEmpty(langCookie.Value))))
                {
                    DBHelper.languageHelper.lang = langCookie.Value;
                }
                #endregion
                #region 检查请求是否有效
                //POST请求中取出数据
                BodyInfo bodyInfo = null;
                // Only POST bodies are parsed. For any other method bodyInfo stays null, and the
                // code below only reads it under a null-conditional or after a POST check.
                if (h.Request.HttpMethod.Equals("POST"))
                {
                    bodyInfo = new BodyInfo();
                    bodyInfo.getInfo(request);
                }
                //GET请求中获取修带语言的请求
                else
                {
                    // A non-empty lang query value on a GET switches the language and sets the
                    // lang cookie on the response.
                    if (!(string.IsNullOrEmpty(request.QueryString["lang"])))
                    {
                        setLang(h, request.QueryString["lang"]);
                    }
                }

                //判断是否由合法途径获得的请求
                if (!CurrentUser.CheckRequest(listenerContext))
                {
                    // A rejected request gets a reply shaped for its method. A GET receives a tiny
                    // HTML page that shows an alert and sends the top window to /. Anything else
                    // gets a JSON ack whose cmd is null when there was no POST body.
                    StringBuilder sb = new StringBuilder();
                    //GET 请求
                    if (h.Request.HttpMethod.Equals("GET"))
                    {
                        // responseData replaces the <%=...> marker in this page with the
                        // translated text before sending.
                        sb.Append("<head><meta charset=\"utf-8\"/><script type=\"text/javascript\">alert(\"<%=错误的请求>\");window.top.location = '/';</script>");
                        msg = sb.ToString();
                    }
                    else
                    {
                        msg = "错误的请求";
                        msg = makeAck(bodyInfo?.getVal("cmd"), "ng", msg);
                    }
                    // Replies and returns at once, so neither static files nor commands are
                    // reached for a rejected request.
                    responseData(h, code, msg);
                    return;
                }
                #endregion
                #region  检查登录是否超时并延时时间
                //检查登录是否超时
                Cookie idCookie = h.Request.Cookies["cookieid"];
                // Only a POST whose cookieid matches the logged-in session restarts the login-idle
                // countdown. idel polls are excluded, so polling alone does not keep the login
                // alive.
                if ((idCookie != null) && CurrentUser.HaveLogin && idCookie.Value.Equals(CurrentUser.CookieId)
                    && (bodyInfo != null)
                    && (!bodyInfo.getVal("cmd").Equals("idel")))
                {
                    // Stop followed by Start restarts the countdown from the full interval.
                    timerLoginIdle.Stop();
                    timerLoginIdle.Start();
                }
                #endregion
                #region 请求资源
                // LocalPath is the decoded path without the query string, so /a.css?v=2 is matched
                // as /a.css.
                String relativeFilePath = request.Url.LocalPath;
                //image/"jpg gif png ico
                if (relativeFilePath.EndsWith(".gif")
                    || relativeFilePath.EndsWith(".jpg")
                    || relativeFilePath.EndsWith(".png")
                    || relativeFilePath.EndsWith(".ico")
                    )
                {
                    code = HttpStatusCode.OK;
                    // Images always come from the desktop root, never from the mobile folder.
                    byte[] imgFile = getFileImg(getPath(relativeFilePath,false));
                    string imgType = Path.GetExtension(relativeFilePath).Substring(1);
                    // The MIME subtype is the extension without its dot, except that jpg becomes
                    // image/jpeg and ico becomes image/x-icon; png and gif give image/png and
                    // image/gif.
                    responseData(h, code, imgFile, "image/" + (imgType == "jpg" ? "jpeg" : imgType == "ico" ? "x-icon" : imgType));
                }
                //CSS
                else if (relativeFilePath.EndsWith(".css"))
                {
                    code = HttpStatusCode.OK;
                    // CSS is read as text and sent through the string responseData, so any <%=...>
                    // markers inside it are translated too.
                    msg = getFile(getPath(relativeFilePath, false));
                    responseData(h, code, msg, "text/css");
                }
                //html/js
                else if (relativeFilePath.EndsWith(".html")
                    || relativeFilePath.EndsWith(".js")
                    )
                {
                    code = HttpStatusCode.OK;
                    // Only .html files honour the mobile cookie; .js files always come from the
                    // desktop root.
                    bool mobile = false;
                    if (relativeFilePath.EndsWith(".html")){
                        string mobileVal = getCookieVal(request, "mobile");
                            if(!string.IsNullOrEmpty(mobileVal)){
                                // bool.Parse accepts true or false in any letter case. Any other
                                // cookie value throws, and the request ends with the 500 reply
                                // from the catch.
                                mobile=bool.Parse(mobileVal);
                            }
                        }
                    msg = getFile(getPath(relativeFilePath, mobile));
                    // Both html and js are sent with an empty content type.
                    responseData(h, code, msg, "");
                }
                #endregion
                #region 请求
                else
                {
                    switch (h.Request.HttpMethod)
                    {
                        case "GET":
                            // Declared here because the screencomcmd case assigns and uses this
                            // same variable; all sections of a switch share one scope.
                            string cmmand = request.QueryString["cmd"];
                            code = HttpStatusCode.OK;
                            // Any other GET path, including /, returns this page. The path
                            // bypasses getPath and resolves directly against the process's current
                            // directory.
                            msg = getFile("pages\\index.html");
                            responseData(h, code, msg, "");
                            break;
                        case "POST":
                            // A POST with no body gets a plain-text note, still with status 200.
                            if (!request.HasEntityBody)
                            {
                                code = HttpStatusCode.OK;
                                msg = "No client data was sent with the request.";
                                responseData(h, code, msg);
                                return;
                            }
                            // Each case sets code and msg, and a single responseData after this
                            // switch sends the reply. Most data cases answer with the refreshed
                            // list from DBHelper rather than a bare ack.
                            switch (bodyInfo.getVal("cmd"))
                            {
                                case "login":
                                    #region login
                                    //更改请求的数值在页面显示语言版本
                                    if (!string.IsNullOrEmpty(bodyInfo.getVal("lang")))
                                    {
                                        // A lang value sent with the login form switches the
                                        // language before the reply is translated.
                                        setLang(h, bodyInfo.getVal("lang"));
                                    }
                                    //根据请求结果响应不同的页面
                                    switch (CurrentUser.CheckUser(DBHelper.CheckUser(bodyInfo.getVal("id"), bodyInfo.getVal("pwd")), listenerContext))
                                    {
                                        // Result 0 is a successful login. The cookieid cookie
                                        // carries the session id that later requests are compared
                                        // against. The idle timer restarts, so the client must
                                        // keep sending idel.
                                        case 0:
                                            code = HttpStatusCode.OK;
                                            msg = "{\"state\":\"ok\",\"msg\":\"<%=登录成功>\",\"url\":\"test.html\"}";
                                            //根据登录的ID生成Cookie
                                            Cookie cookieId = new Cookie("cookieid", CurrentUser.CookieId);
                                            //生成的Cookie中保存ID,页面根据Cookie区分权限
                                            h.Response.AppendCookie(cookieId);
                                            //将cookie赋值响应本地 前端可以读取cookie
                                            h.Response.AppendCookie(cookieId);
                                            //用户登录Timer开始计时
                                            timerIdle.Stop();
                                            timerIdle.Start();
                                            break;
                                        // Result 1 is a wrong id or password; no cookie is set.
                                        case 1:
                                            code = HttpStatusCode.OK;
                                            msg = "{\"state\":\"ng\",\"msg\":\"<%=错误的用户名或者密码>\",\"url\":\"\"}";
                                            break;
                                        // Result 2 means another user is already logged in;
                                        // CurrentUser holds a single session and cookie id.
                                        case 2:
                                            code = HttpStatusCode.OK;
                                            msg = "{\"state\":\"ng\",\"msg\":\"<%=已经有用户登录>\",\"url\":\"\"}";
                                            break;
                                    }
                                    break;
                                    #endregion
                                // Clears the login flag and stops the login-idle timer. msg is
                                // left at its initial value, so the reply is the default JSON set
                                // at the top of this method.
                                case "logout":
                                    #region logout
                                    CurrentUser.HaveLogin = false;
                                    timerLoginIdle.Stop();
                                    #endregion
                                    break;
                                case "menulist":
                                    #region menulist
                                    code = HttpStatusCode.OK;
                                    // Same mobile cookie rule as for .html files: any value other
                                    // than true or false throws.
                                    bool mobile = false;
                                    string mobileVal = getCookieVal(request, "mobile");
                                    if (!string.IsNullOrEmpty(mobileVal))
                                    {
                                        mobile = bool.Parse(mobileVal);
                                    }
                                    // The menu depends on the group of the user held in
                                    // CurrentUser.
                                    msg = DBHelper.MenuList(CurrentUser.User.Group,mobile);
                                    // Escaped angle brackets are turned back into < and > so the
                                    // <%=...> markers in the menu data can be found by the
                                    // translator.
                                    msg = msg.Replace(@"\u003c", "<");
                                    msg = msg.Replace(@"\u003e", ">");
                                    #endregion
                                    break;
                                case "wallconfiglist":
                                    #region wallconfiglist
                                    code = HttpStatusCode.OK;
                                    msg = DBHelper.WallConfigList();
                                    #endregion
                                    break;
                                case "addwallconfig":
                                    #region addwallconfig
                                    // The wall name must not exist yet. After the add,
                                    // initScreenCOMs rebuilds the screen serial ports using the
                                    // current protocol file.
                                    if (!DBHelper.WallConfigExist(bodyInfo.getVal("wallname")))
                                    {
                                        // hz must parse as an int, or the request ends with the
                                        // 500 reply; the first argument is passed as the fixed
                                        // string 100.
                                        DBHelper.AddWallConfig("100", bodyInfo.getVal("wallname"),
                                                bodyInfo.getVal("com"), int.Parse(bodyInfo.getVal("hz")));
                                        this.si.initScreenCOMs(getProtocol());
                                        code = HttpStatusCode.OK;
                                        msg = DBHelper.dbWallConfig.GetWallList();
                                    }
                                    else
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ng", "<%={0} 已经存在>");
                                    }
                                    #endregion
                                    break;
                                case "wallsettinglist":
                                    #region wallsettinglist
                                    code = HttpStatusCode.OK;
                                    msg = DBHelper.dbWallConfig.GetWallList();
                                    // Writes the reply text to the console before it is sent.
                                    Console.WriteLine("<------{0}", msg);
                                    #endregion
                                    break;
                                case "addwallsetting":
                                    #region addwallsetting
                                    if (!DBHelper.WallConfigExist(bodyInfo.getVal("wallname")))
                                    {
                                        // A wall setting is three rows in this order: the wall
                                        // name with screenX and screenY, then an L row and an R
                                        // row, each with its own X and Y values.
                                        string[][] sets = new string[][]{
                                             new[]{bodyInfo.getVal("wallname"),bodyInfo.getVal("screenX"),bodyInfo.getVal("screenY")},
                                             new[]{"L",bodyInfo.getVal("LScreenX"),bodyInfo.getVal("LScreenY")},
                                             new[]{"R",bodyInfo.getVal("RScreenX"),bodyInfo.getVal("RScreenY")}
                                         };
                                        DBHelper.dbWallConfig.Add(sets);
                                        this.si.initScreenCOMs(getProtocol());
                                        code = HttpStatusCode.OK;
                                        msg = DBHelper.dbWallConfig.GetWallList();
                                    }
                                    else
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ng", "<%={0} 已经存在>");
                                    }
                                    #endregion
                                    break;
                                case "editwallsetting":
                                    #region editwallsetting
                                    // Editing requires the wall to exist and uses the same
                                    // three-row layout as addwallsetting, then rebuilds the screen
                                    // ports.
                                    if (DBHelper.WallConfigExist(bodyInfo.getVal("wallname")))
                                    {
                                        string[][] sets = new string[][]{
                                             new[]{bodyInfo.getVal("wallname"),bodyInfo.getVal("screenX"),bodyInfo.getVal("screenY")},
                                             new[]{"L",bodyInfo.getVal("LScreenX"),bodyInfo.getVal("LScreenY")},
                                             new[]{"R",bodyInfo.getVal("RScreenX"),bodyInfo.getVal("RScreenY")}
                                         };
                                        DBHelper.dbWallConfig.Edit(sets);
                                        this.si.initScreenCOMs(getProtocol());
                                        code = HttpStatusCode.OK;
                                        msg = DBHelper.dbWallConfig.GetWallList();
                                    }
                                    else
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ng", "<%={0} 不存在>");
                                    }
                                    #endregion
                                    break;
                                case "delwallsetting":
                                    #region delwallsetting
                                    // Deletion also sends the full three-row layout and, like the
                                    // other wall changes, rebuilds the screen ports afterwards.
                                    if (DBHelper.WallConfigExist(bodyInfo.getVal("wallname")))
                                    {
                                        string[][] sets = new string[][]{
                                             new[]{bodyInfo.getVal("wallname"),bodyInfo.getVal("screenX"),bodyInfo.getVal("screenY")},
                                             new[]{"L",bodyInfo.getVal("LScreenX"),bodyInfo.getVal("LScreenY")},
                                             new[]{"R",bodyInfo.getVal("RScreenX"),bodyInfo.getVal("RScreenY")}
                                         };
                                        DBHelper.dbWallConfig.Del(sets);
                                        this.si.initScreenCOMs(getProtocol());
                                        code = HttpStatusCode.OK;
                                        msg = DBHelper.dbWallConfig.GetWallList();
                                    }
                                    else
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ng", "<%={0} 不存在>");
                                    }
                                    #endregion
                                    break;
                                case "addwallgroup":
                                    #region addwallgroup
                                    // Uses the same existence check as single walls. walls is
                                    // passed to AddGroup exactly as posted, and the reply is the
                                    // group list rather than the wall list.
                                    if (!DBHelper.WallConfigExist(bodyInfo.getVal("wallname")))
                                    {
                                        DBHelper.dbWallConfig.AddGroup(bodyInfo.getVal("wallname"), bodyInfo.getVal("walls"));
                                        code = HttpStatusCode.OK;
                                        this.si.initScreenCOMs(getProtocol());
                                        msg = DBHelper.dbWallConfig.GetGroupList();
                                    }
                                    else
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ng", "<%={0} 已经存在>");
                                    }
                                    #endregion
                                    break;
                                case "editwallgroup":
                                    #region editwallgroup
                                    if (DBHelper.WallConfigExist(bodyInfo.getVal("wallname")))
                                    {
                                        DBHelper.dbWallConfig.EditGroup(bodyInfo.getVal("wallname"), bodyInfo.getVal("walls"));
                                        code = HttpStatusCode.OK;
                                        this.si.initScreenCOMs(getProtocol());
                                        msg = DBHelper.dbWallConfig.GetGroupList();
                                    }
                                    else
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ng", "<%={0} 不存在>");
                                    }
                                    #endregion
                                    break;
                                case "delwallgroup":
                                    #region delwallgroup
                                    if (DBHelper.WallConfigExist(bodyInfo.getVal("wallname")))
                                    {
                                        DBHelper.dbWallConfig.DelGroup(bodyInfo.getVal("wallname"), bodyInfo.getVal("walls"));
                                        code = HttpStatusCode.OK;
                                        this.si.initScreenCOMs(getProtocol());
                                        msg = DBHelper.dbWallConfig.GetGroupList();
                                    }
                                    else
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ng", "<%={0} 不存在>");
                                    }
                                    #endregion
                                    break;
                                case "wallgrouplist":
                                    #region wallgrouplist
                                    code = HttpStatusCode.OK;
                                    msg = DBHelper.dbWallConfig.GetGroupList();
                                    #endregion
                                    break;
                                case "wallgroupcontroled":
                                    #region wallgroupcontroled
                                    // checked must be exactly the lowercase string true to enable
                                    // control; any other value, including True, disables it.
                                    if (DBHelper.WallConfigExist(bodyInfo.getVal("name")))
                                    {
                                        DBHelper.dbWallConfig.EditGroupControled(bodyInfo.getVal("name"), bodyInfo.getVal("checked").Equals("true"));
                                        code = HttpStatusCode.OK;
                                        this.si.initScreenCOMs(getProtocol());
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ok", "OK");
                                    }
                                    else
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ng", "<%={0} 不存在>");
                                    }
                                    #endregion
                                    break;

                                case "editwallconfig":
                                    #region editwallconfig
                                    if (DBHelper.WallConfigExist(bodyInfo.getVal("wallname")))
                                    {
                                        DBHelper.EditWallConfig("100", bodyInfo.getVal("wallname"),
                                                bodyInfo.getVal("com"), int.Parse(bodyInfo.getVal("hz")));
                                        this.si.initScreenCOMs(getProtocol());
                                        code = HttpStatusCode.OK;
                                        msg = DBHelper.dbWallConfig.GetWallList();
                                    }
                                    else
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ng", "<%={0} 不存在>");
                                    }
                                    #endregion
                                    break;
                                case "delwallconfig":
                                    #region delwallconfig
                                    // With an existing wall the reply comes from WallConfigList.
                                    // When the wall does not exist, the reply is the current wall
                                    // list rather than an ng ack.
                                    if (DBHelper.WallConfigExist(bodyInfo.getVal("wallname")))
                                    {
                                        DBHelper.DelWallConfig("100", bodyInfo.getVal("wallname"),
                                                bodyInfo.getVal("com"), int.Parse(bodyInfo.getVal("hz")));
                                        this.si.initScreenCOMs(getProtocol());
                                        code = HttpStatusCode.OK;
                                        msg = DBHelper.WallConfigList();
                                    }
                                    else
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = DBHelper.dbWallConfig.GetWallList();
                                    }
                                    #endregion
                                    break;
                                case "screenaddrlist":
                                    #region
                                    code = HttpStatusCode.OK;
                                    msg = DBHelper.dbScreenAddr.GetList(bodyInfo.getVal("name"));
                                    #endregion
                                    break;
                                case "editscreenaddr":
                                    #region
                                    // Saves the posted info string through AddOrEdit with true,
                                    // then rebuilds the screen ports so the addresses take effect
                                    // in si.
                                    DBHelper.dbScreenAddr.AddOrEdit(bodyInfo.getVal("info"), true);
                                    this.si.initScreenCOMs(getProtocol());
                                    code = HttpStatusCode.OK;
                                    msg = makeAck(bodyInfo.getVal("cmd"), "ok", msg);
                                    #endregion
                                    break;
                                case "screenaddrstart":
                                    #region screenaddrstart
                                    // The agent is created once and kept, so the later next, pre
                                    // and stop requests act on the same session.
                                    if (this.addressSetAgent == null)
                                    {
                                        this.addressSetAgent = new AddressSetAgent();
                                    }
                                    // Before starting, the agent is pointed at the serial port
                                    // that si finds for the posted wall name.
                                    this.addressSetAgent.SetScreenCOM(this.si.findSCOM(bodyInfo.getVal("wallname")));
                                    bool started = this.addressSetAgent.Start(bodyInfo.getVal("wallname"), haveReadBackStatus);
                                    if (started)
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ok", this.addressSetAgent.msg);
                                    }
                                    else
                                    {
                                        // A failed start calls Stop on the agent; the ng reply
                                        // carries the agent's msg.
                                        this.addressSetAgent.Stop();
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ng", this.addressSetAgent.msg);
                                    }
                                    #endregion
                                    break;
                                case "screenaddrstop":
                                    #region screenaddrstop
                                    // Without an agent, stop counts as failed and the reply takes
                                    // its text from si.msg.
                                    bool stopped = this.addressSetAgent != null && this.addressSetAgent.Stop();
                                    if (stopped)
                                    {
                                        // Waits one second after a successful stop before
                                        // replying.
                                        System.Threading.Thread.Sleep(1000);
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ok", "OK");
                                    }
                                    else
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ng", this.si.msg);
                                    }
                                    #endregion
                                    break;
                                case "screenaddrnext":
                                    #region screenaddrnext
                                    // Steps the address session forward for the wall. With no
                                    // agent, or when Next fails, the reply carries si.msg rather
                                    // than the agent's msg.
                                    if (this.addressSetAgent != null && this.addressSetAgent.Next(bodyInfo.getVal("wallname")))
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ok", this.addressSetAgent.msg);
                                    }
                                    else
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ng", this.si.msg);
                                    }
                                    #endregion
                                    break;
                                case "screenaddrpre":
                                    #region screenaddrpre
                                    // Steps the session back. The failure reply follows the same
                                    // rule as next.
                                    if (this.addressSetAgent != null && this.addressSetAgent.Pre(bodyInfo.getVal("wallname")))
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ok", this.addressSetAgent.msg);
                                    }
                                    else
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ng", this.si.msg);
                                    }
                                    #endregion
                                    break;
                                case "edithost":
                                    #region edithost
                                    // Stores the posted ip and port as the host setting and
                                    // replies with the host list.
                                    DBHelper.EditHostConfig(bodyInfo.getVal("ip"),
                                            bodyInfo.getVal("port"));
                                    code = HttpStatusCode.OK;
                                    msg = DBHelper.HostConfigList();
                                    #endregion
                                    break;
                                case "hostconfiglist":
                                    #region
                                    code = HttpStatusCode.OK;
                                    msg = DBHelper.HostConfigList();
                                    #endregion
                                    break;
                                case "title":
                                    #region title
                                    code = HttpStatusCode.OK;
                                    // Replies with the logged-in user's group name and id joined
                                    // by @, for example group Admin and id op1 give Admin@op1.
                                    msg = CurrentUser.User.GroupName + "@" + CurrentUser.User.Id;
                                    msg = makeAck(bodyInfo.getVal("cmd"), "ok", msg);
                                    #endregion
                                    break;
                                case "userlist":
                                    #region userlist
                                    code = HttpStatusCode.OK;
                                    msg = DBHelper.UserList();
                                    #endregion
                                    break;
                                case "adduser":
                                    #region adduser
                                    // A user id may be added only once. Delete and edit below
                                    // require the id to exist, and each success returns the full
                                    // user list.
                                    if (!DBHelper.dbUsers.UserExist(bodyInfo.getVal("id")))
                                    {
                                        DBHelper.AddUser(bodyInfo.getVal("id"),
                                                bodyInfo.getVal("pwd"), bodyInfo.getVal("group"));
                                        code = HttpStatusCode.OK;
                                        msg = DBHelper.UserList();
                                    }
                                    else
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ng", "<%=用户 {0} 已经存在>");
                                    }
                                    #endregion
                                    break;
                                case "deluser":
                                    #region deluser
                                    if (DBHelper.dbUsers.UserExist(bodyInfo.getVal("id")))
                                    {
                                        DBHelper.DelUser(bodyInfo.getVal("id"),
                                                bodyInfo.getVal("pwd"), bodyInfo.getVal("group"));
                                        code = HttpStatusCode.OK;
                                        msg = DBHelper.UserList();
                                    }
                                    else
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ng", "<%=用户 {0} 不存在>");
                                    }
                                    #endregion
                                    break;
                                case "edituser":
                                    #region edituser
                                    if (DBHelper.dbUsers.UserExist(bodyInfo.getVal("id")))
                                    {
                                        DBHelper.EditUser(bodyInfo.getVal("id"),
                                                bodyInfo.getVal("pwd"), bodyInfo.getVal("group"));
                                        code = HttpStatusCode.OK;
                                        msg = DBHelper.UserList();
                                    }
                                    else
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ng", "<%=用户 {0} 不存在>");
                                    }
                                    #endregion
                                    break;
                                case "register":
                                    #region register
                                    // The wall group and wall names come from URL-encoded cookies
                                    // and are decoded as UTF-8. A missing cookie leaves null,
                                    // which is passed on as is.
                                    String wallGroupName = getCookieVal(request.Cookies, "wallGroupName");
                                    if (!string.IsNullOrEmpty(wallGroupName))
                                    {
                                        wallGroupName = System.Web.HttpUtility.UrlDecode(wallGroupName, System.Text.Encoding.GetEncoding("UTF-8"));
                                    }
                                    String wallName = getCookieVal(request.Cookies, "wallName");
                                    if (!string.IsNullOrEmpty(wallName))
                                    {
                                        wallName = System.Web.HttpUtility.UrlDecode(wallName, System.Text.Encoding.GetEncoding("UTF-8"));
                                    }
                                    // The selectType cookie is required. If it is absent, .Value
                                    // on null throws and the request ends with the 500 reply.
                                    int selectType = int.Parse(request.Cookies["selectType"].Value);
                                    String sn = bodyInfo.getVal("sn");

                                    // Sends the posted sn with COMsSendBytes to the targets named
                                    // by the cookies; the bool result picks an ok or an ng ack.
                                    bool registerbool = this.si.COMsSendBytes(sn, wallGroupName, wallName, selectType, false);
                                    code = HttpStatusCode.OK;
                                    if (registerbool)
                                    {
                                        msg = "<%=发送完成>";
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ok", msg);
                                    }
                                    else
                                    {
                                        msg = "<%=发送失败>";
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ng", msg);
                                    }

                                    #endregion
                                    break;
                                case "protocollist":
                                    #region protocollist
                                    code = HttpStatusCode.OK;
                                    msg = DBHelper.protocolHelper.GetList();
                                    #endregion
                                    break;
                                case "setting":
                                    #region setting
                                    // leng gives the number of key/value pairs, so a leng of 2
                                    // visits n = 1 and n = 2. For pair n, the key is the posted
                                    // keyn value when present, otherwise the literal name keyn,
                                    // and valn is stored under it.
                                    for (int n = 1; n <= int.Parse(bodyInfo.getVal("leng")); n++)
                                    {
                                        string key = "key" + n.ToString();
                                        string group = bodyInfo.getVal("group");
                                        if (!string.IsNullOrEmpty(bodyInfo.getVal("key" + n.ToString())))
                                        {
                                            key = bodyInfo.getVal(key);
                                        }
                                        DBHelper.dbSetting.Edit(group, key,
                                                bodyInfo.getVal("val" + n.ToString()));
                                        // Saving group 11, key3 switches read-back at once. A
                                        // value of 1 runs the watchdog and boot polling, and any
                                        // other value stops both, in each case only when
                                        // watchDogRun is true. The flag itself changes either way.
                                        if (key.Equals("key3") && group.Equals("11"))
                                        {
                                            //是否回读
                                            if (bodyInfo.getVal("val" + n.ToString()).Equals("1"))
                                            {
                                                haveReadBackStatus = true;
                                                if (watchDogRun)
                                                {
                                                    wd.Run();
                                                    timerCheckBooting.Start();
                                                }
                                            }
                                            else
                                            {
                                                haveReadBackStatus = false;
                                                if (watchDogRun)
                                                {
                                                    wd.Stop();
                                                    timerCheckBooting.Stop();
                                                }
                                            }
                                        }
                                    }
                                    code = HttpStatusCode.OK;
                                    msg = DBHelper.dbSetting.GetList(bodyInfo.getVal("group"), bodyInfo.getVal("cmd"));
                                    // Group 7 holds the protocol name that getProtocol reads, so
                                    // saving it rebuilds the screen ports with the new protocol
                                    // file.
                                    if (bodyInfo.getVal("group") == "7")
                                    {
                                        this.si.initScreenCOMs(getProtocol());
                                    }
                                    #endregion
                                    break;
                                case "delsetting":
                                    #region delsetting
                                    // With key1 set, that one key is deleted and the group's list
                                    // is returned. With key1 empty, the group is split on @ and
                                    // the reply lists everything under its first two parts, so
                                    // a@b@c gives a@b@. A group without @ throws on gs[1] and ends
                                    // with the 500 reply.
                                    string mainKey=bodyInfo.getVal("key1");
                                    DBHelper.dbSetting.Del(bodyInfo.getVal("group"), mainKey);
                                    code = HttpStatusCode.OK;
                                    if (!String.IsNullOrEmpty(mainKey))
                                    {
                                        msg = DBHelper.dbSetting.GetList(bodyInfo.getVal("group"), bodyInfo.getVal("cmd"));
                                    }
                                    else
                                    {
                                        var gs=bodyInfo.getVal("group").Split(new char[] { '@' });
                                        msg = DBHelper.dbSetting.GetListLike(
                                            gs[0] + "@" + gs[1]+"@", bodyInfo.getVal("cmd"), true);
                                    }
                                    #endregion
                                    break;
                                case "settinglist":
                                    #region settinglist
                                    code = HttpStatusCode.OK;
                                    bool like = false;
                                    // A non-empty like value selects the pattern lookup
                                    // GetListLike; otherwise the exact group list is returned.
                                    if (!string.IsNullOrEmpty(bodyInfo.getVal("like")))
                                    {
                                        msg = DBHelper.dbSetting.GetListLike(bodyInfo.getVal("group"),
                                                    bodyInfo.getVal("cmd"),like);
                                    }
                                    else
                                    {
                                        msg = DBHelper.dbSetting.GetList(bodyInfo.getVal("group"),
                                                bodyInfo.getVal("cmd"));
                                    }
                                    #endregion
                                    break;
                                case "matrixfactorylist":
                                    #region matrixfactorylist
                                    code = HttpStatusCode.OK;
                                    msg = DBHelper.matrixHelper.GetFactoryList();
                                    #endregion
                                    break;
                                case "matrixonefactorylist":
                                    #region matrixonefactorylist
                                    code = HttpStatusCode.OK;
                                    msg = DBHelper.dbMatrix.GetOneFactoryList(bodyInfo.getVal("factory"));
                                    #endregion
                                    break;
                                case "matrixonenamelist":
                                    #region matrixonenamelist
                                    code = HttpStatusCode.OK;
                                    msg = DBHelper.dbMatrix.GetOneNameList(bodyInfo.getVal("factory"), bodyInfo.getVal("name"));
                                    #endregion
                                    break;
                                case "matrixsetting":
                                    #region matrixsetting
                                    // Adds one input-to-output channel entry for the named matrix
                                    // and replies with that matrix's entries. The delete below
                                    // removes a single entry and replies the same way.
                                    DBHelper.dbMatrix.Add(bodyInfo.getVal("factory"), bodyInfo.getVal("name"),
                                            bodyInfo.getVal("channelinput"), bodyInfo.getVal("channeloutput"), "", "");
                                    code = HttpStatusCode.OK;
                                    msg = DBHelper.dbMatrix.GetOneNameList(bodyInfo.getVal("factory"), bodyInfo.getVal("name"));
                                    #endregion
                                    break;
                                case "matrixdelsetting":
                                    #region matrixdelsetting
                                    DBHelper.dbMatrix.Del(bodyInfo.getVal("factory"), bodyInfo.getVal("name"),
                                            bodyInfo.getVal("channelinput"), bodyInfo.getVal("channeloutput"));
                                    code = HttpStatusCode.OK;
                                    msg = DBHelper.dbMatrix.GetOneNameList(bodyInfo.getVal("factory"), bodyInfo.getVal("name"));
                                    #endregion
                                    break;
                                case "matrixdelonename":
                                    #region matrixdelonename
                                    // Removes every entry of the named matrix and replies with the
                                    // remaining names for that factory.
                                    DBHelper.dbMatrix.DelOneName(bodyInfo.getVal("factory"), bodyInfo.getVal("name"));
                                    code = HttpStatusCode.OK;
                                    msg = DBHelper.dbMatrix.GetOneFactoryList(bodyInfo.getVal("factory"));
                                    #endregion
                                    break;
                                case "matrixallname":
                                    #region matrixallname
                                    code = HttpStatusCode.OK;
                                    msg = DBHelper.dbMatrix.GetAllNameList();
                                    #endregion
                                    break;
                                case "editmatrixcomconfig":
                                    #region editmatrixcomconfig
                                    // After the port and rate are stored, the matrix serial ports
                                    // are rebuilt. The reply is the full name list whatever
                                    // initMatrixCOMs returns.
                                    DBHelper.dbMatrix.EditCom(bodyInfo.getVal("factory"), bodyInfo.getVal("name"),
                                            bodyInfo.getVal("com"), bodyInfo.getVal("hz"));
                                    this.si.initMatrixCOMs();
                                    code = HttpStatusCode.OK;
                                    msg = DBHelper.dbMatrix.GetAllNameList();
                                    #endregion
                                    break;
                                case "matrixcontroled":
                                    #region matrixcontroled
                                    // Uses the same exact-true rule for checked. The reply reports
                                    // whether initMatrixCOMs succeeded, carrying si.msg on
                                    // failure.
                                    DBHelper.dbMatrix.EditControled(bodyInfo.getVal("factory"), bodyInfo.getVal("name"),
                                            bodyInfo.getVal("checked").Equals("true"));
                                    if (this.si.initMatrixCOMs())
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ok", "OK");
                                    }
                                    else
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ng", this.si.msg);
                                    }
                                    #endregion
                                    break;
                                case "matrixlist":
                                    #region matrixlist
                                    code = HttpStatusCode.OK;
                                    msg = DBHelper.dbMatrix.GetMatrixList();
                                    #endregion
                                    break;
                                case "settingitemslist":
                                    #region settingitemslist
                                    code = HttpStatusCode.OK;
                                    // Looks up the items list of the posted group, passing the
                                    // command name along as the third argument.
                                    msg = DBHelper.dbSettingItems.GetList(bodyInfo.getVal("group"),
                                            "items", bodyInfo.getVal("cmd"));
                                    #endregion
                                    break;
                                case "getscreendata":
                                    #region getscreendata
                                    // The target wall comes from the wallName cookie, URL-decoded
                                    // as UTF-8.
                                    String getscreendataWallName = getCookieVal(request.Cookies, "wallName");
                                    if (!string.IsNullOrEmpty(getscreendataWallName))
                                    {
                                        getscreendataWallName = System.Web.HttpUtility.UrlDecode(getscreendataWallName, System.Text.Encoding.GetEncoding("UTF-8"));
                                    }
                                    // dsr is shared with the plane helper; if this creates it
                                    // first, a later getPlaneHelper reuses this instance.
                                    if (this.dsr == null)
                                    {
                                        this.dsr = new DataSendReveiver();
                                    }
                                    this.dsr.SetScreenCOM(this.si.findSCOM(getscreendataWallName));
                                    // The posted command is read from the field named command, not
                                    // cmd; the helper is first re-pointed at the wall's screen
                                    // port.
                                    string[] vals = this.dsr.getVals(bodyInfo.getVal("command"));
                                    // A null array, or any null or empty element, counts as
                                    // failure. For example, values 12 and 34 give an ok reply with
                                    // 12;34, while 12 and an empty value give ng with dsr.msg.
                                    bool haveVals = (vals != null);
                                    if (haveVals)
                                    {
                                        foreach (string val in vals)
                                        {
                                            if (string.IsNullOrEmpty(val))
                                            {
                                                haveVals = false;
                                                break;
                                            }
                                        }
                                    }
                                    if (haveVals)
                                    {
                                        code = HttpStatusCode.OK;
                                        StringBuilder sb = new StringBuilder();
                                        foreach (string val in vals)
                                        {
                                            sb.Append(val);
                                            sb.Append(";");
                                        }
                                        // Values keep their order, and TrimEnd removes only the
                                        // trailing separator.
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ok", sb.ToString().TrimEnd(new char[] { ';' }));
                                    }
                                    else
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ng", this.dsr.msg);
                                    }
                                    #endregion
                                    break;
                                case "drag":
                                    #region drag
                                    String dragWallName = getCookieVal(request.Cookies, "wallName");
                                    if (!string.IsNullOrEmpty(dragWallName))
                                    {
                                        dragWallName = System.Web.HttpUtility.UrlDecode(dragWallName, System.Text.Encoding.GetEncoding("UTF-8"));
                                    }
                                    if (this.dragHelper == null)
                                    {
                                        this.dragHelper = new DragHelper();
                                    }
                                    // One drag helper serves every wall, so it is re-pointed at
                                    // the cookie's wall on each request.
                                    this.dragHelper.SetScreenCOM(this.si.findSCOM(dragWallName));
                                    // The geometry values are passed as the posted strings,
                                    // together with the read-back flag and the posted type.
                                    bool dragged = this.dragHelper.DragIt(bodyInfo.getVal("left"), bodyInfo.getVal("width"),
                                            bodyInfo.getVal("top"), bodyInfo.getVal("height"), bodyInfo.getVal("addressFrmTo"),
                                            haveReadBackStatus, bodyInfo.getVal("type"));
                                    if (dragged)
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ok", "OK");
                                    }
                                    else
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ng", this.dragHelper.msg);
                                    }
                                    #endregion
                                    break;
                                case "dragInit":
                                    #region drag
                                    String dragInitWallName = getCookieVal(request.Cookies, "wallName");
                                    if (!string.IsNullOrEmpty(dragInitWallName))
                                    {
                                        dragInitWallName = System.Web.HttpUtility.UrlDecode(dragInitWallName, System.Text.Encoding.GetEncoding("UTF-8"));
                                    }
                                    if (this.dragHelper == null)
                                    {
                                        this.dragHelper = new DragHelper();
                                    }
                                    this.dragHelper.SetScreenCOM(this.si.findSCOM(dragInitWallName));
                                    String sizeAndLocation;
                                    // GetSizeAndLocation fills sizeAndLocation through its out
                                    // parameter; on success that text becomes the ack's msg.
                                    bool haveSize = this.dragHelper.GetSizeAndLocation(out sizeAndLocation);
                                    if (haveSize)
                                    {  
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ok", sizeAndLocation);
                                    }
                                    else
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ng", this.dragHelper.msg);
                                    }
                                    #endregion
                                    break;
                                case "screencomcmd":
                                    #region screencomcmd
                                    String siCOMWallGroupName = getCookieVal(request.Cookies, "wallGroupName");
                                    if (!string.IsNullOrEmpty(siCOMWallGroupName))
                                    {
                                        siCOMWallGroupName = System.Web.HttpUtility.UrlDecode(siCOMWallGroupName, System.Text.Encoding.GetEncoding("UTF-8"));
                                    }
                                    String siCOMWallName = getCookieVal(request.Cookies, "wallName");
                                    if (!string.IsNullOrEmpty(siCOMWallName))
                                    {
                                        siCOMWallName = System.Web.HttpUtility.UrlDecode(siCOMWallName, System.Text.Encoding.GetEncoding("UTF-8"));
                                    }
                                    String address = bodyInfo.getVal("address");
                                    // Writes the command and targeting values to the console; the
                                    // two raw cookies print as name=value, or as nothing when
                                    // absent.
                                    System.Console.WriteLine("////////////////////screencomcmd-{0} {1} {2} {3} {4}",
                                        bodyInfo.getVal("cmmand"),
                                        siCOMWallGroupName,
                                        siCOMWallName,
                                        h.Request.Cookies["screenName"],
                                        h.Request.Cookies["selectType"]);
                                    bool sent = false;
                                    // With no explicit address, the targets come from cookies.
                                    // selectType is required on this path, and a missing cookie
                                    // throws.
                                    if (string.IsNullOrEmpty(address))
                                    {
                                        int selectType1 = int.Parse(h.Request.Cookies["selectType"].Value);
                                        // Assigns the cmmand variable declared in the GET section,
                                        // which is in scope because a switch shares one block
                                        // across its sections.
                                        cmmand = bodyInfo.getVal("cmmand");
                                        // For selectType 99, a power command also drives the
                                        // watchdog. N,POWER,01 splits into N, POWER and 01, and
                                        // starts boot watching when read-back is on; any other
                                        // POWER value clears wd.boot. A command with fewer than
                                        // two parts throws on [1]; a POWER command without a third
                                        // part throws on [2].
                                        if (selectType1 == 99)
                                        {
                                            if (cmmand.Split(new char[] { ',' })[1].Equals("POWER"))
                                            {
                                                if (cmmand.Split(new char[] { ',' })[2].Equals("01"))
                                                {
                                                    if (haveReadBackStatus && watchDogRun)
                                                    {
                                                        wd.Run();
                                                        timerCheckBooting.Start();
                                                    }
                                                }
                                                else
                                                {
                                                    wd.boot = false;
                                                }
                                            }
                                        }
                                        String addressFrmTo = bodyInfo.getVal("addressFrmTo");
                                        // An empty addressFrmTo, or selectType 2 whatever
                                        // addressFrmTo holds, sends to the screenName cookie with
                                        // the cookie's selectType. Otherwise the posted address
                                        // range is sent with 200 as the last argument.
                                        if (string.IsNullOrEmpty(addressFrmTo) || selectType1 == 2)
                                        {
                                            
                                            sent = this.si.COMsSend(cmmand,
                                                siCOMWallGroupName,
                                                siCOMWallName,
                                                getCookieVal(request.Cookies, "screenName"), selectType1);
                                        }
                                        else
                                        {
                                            sent = this.si.COMsSend(cmmand, siCOMWallGroupName, siCOMWallName, addressFrmTo, 200);
                                        }
                                    }
                                    else
                                    {
                                        // An explicit address containing a semicolon, such as 1;2
                                        // or even 1;, is sent with 100 as the last argument; a
                                        // single address such as 1 is sent with 0.
                                        if (address.Split(new char[] { ';' }).Length > 1)
                                        {
                                            sent = this.si.COMsSend(bodyInfo.getVal("cmmand")
                                            , siCOMWallGroupName
                                            , siCOMWallName
                                            , address,100);
                                        }
                                        else
                                        {
                                            sent = this.si.COMsSend(bodyInfo.getVal("cmmand")
                                            , siCOMWallGroupName
                                            , siCOMWallName
                                            , address, 0);
                                        }
                                        
                                    }
                                    // si.msg explains a failed send in the ng reply.
                                    if (sent)
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ok", "OK");
                                    }
                                    else
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ng", this.si.msg);
                                    }

                                    #endregion
                                    break;
                                case "doittimer":
                                    #region doittimer
                                    // A non-empty state is stored under system/doittimerstate and
                                    // announced through OnTimerStateChanged; an empty one only
                                    // reads back the stored state. Either way the reply's msg is
                                    // that state.
                                    String timerState = bodyInfo.getVal("state");
                                    if (!string.IsNullOrEmpty(timerState))
                                    {
                                        DBHelper.dbSetting.Edit("system", "doittimerstate", timerState);
                                        this.OnTimerStateChanged(this, new HttpServer.TimerStateChangedEventArgs
                                        {
                                            state = timerState
                                        });
                                    }
                                    else
                                    {
                                        timerState = DBHelper.dbSetting.GetItem("system", "doittimerstate");
                                    }
                                    code = HttpStatusCode.OK;
                                    msg = makeAck(bodyInfo.getVal("cmd"), "ok", timerState);
                                    #endregion
                                    break;
                                case "adddoitwithtimer":
                                    #region adddoitwithtimer
                                    // time must parse as a DateTime and loop as an int, or the
                                    // request ends with the 500 reply. The same name at the same
                                    // time counts as a duplicate.
                                    DateTime addTime = DateTime.Parse(bodyInfo.getVal("time"));
                                    if (!DBHelper.doItWithTimer.Exist(bodyInfo.getVal("name"), addTime))
                                    {
                                        int addLoop = int.Parse(bodyInfo.getVal("loop"));
                                        DBHelper.doItWithTimer.Add(bodyInfo.getVal("type"), bodyInfo.getVal("name"), addTime, addLoop, false);
                                        code = HttpStatusCode.OK;
                                        msg = DBHelper.doItWithTimer.GetList();
                                    }
                                    else
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ng", "<%={0} 已经存在>");
                                    }
                                    #endregion
                                    break;
                                case "editdoitwithtimer":
                                    #region editdoitwithtimer
                                    // Name and time identify the scheduled entry; type and loop
                                    // are the values that change.
                                    DateTime editTime = DateTime.Parse(bodyInfo.getVal("time"));
                                    if (DBHelper.doItWithTimer.Exist(bodyInfo.getVal("name"), editTime))
                                    {
                                        int editLoop = int.Parse(bodyInfo.getVal("loop"));
                                        DBHelper.doItWithTimer.Edit(bodyInfo.getVal("type"), bodyInfo.getVal("name"), editTime, editLoop, false);
                                        code = HttpStatusCode.OK;
                                        msg = DBHelper.doItWithTimer.GetList();
                                    }
                                    else
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ng", "<%={0} 不存在>");
                                    }
                                    #endregion
                                    break;
                                case "deldoitwithtimer":
                                    #region deldoitwithtimer
                                    // Deletes the entry matching both name and time and replies
                                    // with the remaining schedule list.
                                    DateTime delTime = DateTime.Parse(bodyInfo.getVal("time"));
                                    if (DBHelper.doItWithTimer.Exist(bodyInfo.getVal("name"), delTime))
                                    {
                                        DBHelper.doItWithTimer.Del(bodyInfo.getVal("name"), delTime);
                                        code = HttpStatusCode.OK;
                                        msg = DBHelper.doItWithTimer.GetList();
                                    }
                                    else
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ng", "<%={0} 不存在>");
                                    }
                                    #endregion
                                    break;
                                case "doitwithtimerlist":
                                    #region doitwithtimerlist
                                    code = HttpStatusCode.OK;
                                    msg = DBHelper.doItWithTimer.GetList();
                                    #endregion
                                    break;
                                case "adddoitStart":
                                    #region adddoitStart
                                    // For a new code, the plane helper saves under that code.
                                    // getPlaneHelper is called first only so that planeHelper
                                    // exists and is wired.
                                    String code_Start = bodyInfo.getVal("code");
                                    if (!DBHelper.dbDoIt.Exist(code_Start))
                                    {
                                        getPlaneHelper();
                                        planeHelper.Save(code_Start);
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ok", "OK");
                                    }
                                    else
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ng", "<%={0} 已经存在>");
                                    }
                                    #endregion
                                    break;
                                case "adddoit":
                                    #region adddid
                                    // Codes are unique: add requires a new code, while edit and
                                    // delete require an existing one, and each success returns the
                                    // full list.
                                    if (!DBHelper.dbDoIt.Exist(bodyInfo.getVal("code")))
                                    {
                                        DBHelper.dbDoIt.Add(
                                                bodyInfo.getVal("code"),
                                                bodyInfo.getVal("name"),
                                                bodyInfo.getVal("comment"));
                                        code = HttpStatusCode.OK;
                                        msg = DBHelper.dbDoIt.GetList();
                                    }
                                    else
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ng", "<%={0} 已经存在>");
                                    }
                                    #endregion
                                    break;
                                case "editdoit":
                                    #region editdoit
                                    if (DBHelper.dbDoIt.Exist(bodyInfo.getVal("code")))
                                    {
                                        DBHelper.dbDoIt.Edit(bodyInfo.getVal("code"),
                                                bodyInfo.getVal("name"),
                                                bodyInfo.getVal("comment"));
                                        code = HttpStatusCode.OK;
                                        msg = DBHelper.dbDoIt.GetList();
                                    }
                                    else
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ng", "<%={0} 不存在>");
                                    }
                                    #endregion
                                    break;
                                case "deldoit":
                                    #region deldoit
                                    if (DBHelper.dbDoIt.Exist(bodyInfo.getVal("code")))
                                    {
                                        DBHelper.dbDoIt.Del(bodyInfo.getVal("code"));
                                        code = HttpStatusCode.OK;
                                        msg = DBHelper.dbDoIt.GetList();
                                    }
                                    else
                                    {
                                        code = HttpStatusCode.OK;
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ng", "<%={0} 不存在>");
                                    }
                                    #endregion
                                    break;
                                case "doitlist":
                                    #region doitlist
                                    code = HttpStatusCode.OK;
                                    msg = DBHelper.dbDoIt.GetList();
                                    #endregion
                                    break;
                                case "systeminfo":
                                    #region systeminfo
                                    code = HttpStatusCode.OK;
                                    // The reply's msg is whatever si's ToString produces.
                                    msg = makeAck(bodyInfo.getVal("cmd"), "ok", this.si.ToString());
                                    #endregion
                                    break;
                                case "bootStatus":
                                    #region bootStatus
                                    code = HttpStatusCode.OK;
                                    // bool.ToString gives True or False with a capital letter, and
                                    // that is what the client receives.
                                    msg = makeAck(bodyInfo.getVal("cmd"), "ok", this.wd.boot.ToString());
                                    #endregion
                                    break;
                                case "idel":
                                    #region idel
                                     // Every idel sets the logout timer to 10000 ms and restarts
                                     // it, so a client must poll more often than every 10 seconds
                                     // to stay logged in.
                                     timerIdle.Interval = 10000;
                                     timerIdle.Stop();
                                     timerIdle.Start();
                                    code = HttpStatusCode.OK;
                                    // The first idel after boot completes answers boot.
                                    // haveSendBoot then holds later replies at ack until the boot
                                    // timer clears it again.
                                    if (wd.boot && !haveSendBoot)
                                    {
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ok", "boot");
                                        haveSendBoot = true;
                                    }
                                    else
                                    {
                                        msg = makeAck(bodyInfo.getVal("cmd"), "ok", "ack");
                                    }
                                    #endregion
                                    break;
                                case "idelpause":
                                    #region idel
                                    // Stops the logout timer without restarting it; the next idel
                                    // or login starts it again.
                                    timerIdle.Stop();
                                    code = HttpStatusCode.OK;
                                    msg = makeAck(bodyInfo.getVal("cmd"), "ok", "ack");
                                    #endregion
                                    break;
                                case "startup":
                                    #region startup
                                    Console.WriteLine(bodyInfo.getVal("status"));
                                    // A status of true calls RegStartRun(false), and any other
                                    // value calls RegStartRun(true).
                                    if (bodyInfo.getVal("status").Equals("true"))
                                    {
                                        StartUpHelper.RegStartRun(false);
                                    }else{
                                        StartUpHelper.RegStartRun(true);
                                    }
                                    code = HttpStatusCode.OK;
                                    msg = makeAck(bodyInfo.getVal("cmd"), "ok", "OK");
                                    #endregion
                                    break;
                                case "planeSave":
                                    #region planeSave
                                    // Builds dsr and planeHelper exactly as getPlaneHelper does,
                                    // then saves with an empty code.
                                    if (this.dsr == null)
                                    {
                                        this.dsr = new DataSendReveiver();
                                    }
                                    if (planeHelper == null)
                                    {
                                        planeHelper = new PlaneHelper();
                                        planeHelper.si = this.si;
                                        planeHelper.dsr = this.dsr;
                                    }
                                    planeHelper.Save("");
                                    code = HttpStatusCode.OK;
                                    msg = makeAck(bodyInfo.getVal("cmd"), "ok", "OK");
                                    #endregion
                                    break;
                                case "adddoitProcess":
                                    #region adddoitProcess
                                    if (this.dsr == null)
                                    {
                                        this.dsr = new DataSendReveiver();
                                    }
                                    if (planeHelper == null)
                                    {
                                        planeHelper = new PlaneHelper();
                                        planeHelper.si = this.si;
                                        planeHelper.dsr = this.dsr;
                                    }
                                    // Waits 100 ms, then replies with the plane helper's current
                                    // status text.
                                    System.Threading.Thread.Sleep(100);
                                    code = HttpStatusCode.OK;
                                    msg = makeAck(bodyInfo.getVal("cmd"), "ok", planeHelper.getStatus());
                                    #endregion
                                    break;
                                default:
                                    code = HttpStatusCode.OK;
                                    break;
                            }
                            // Sends the command reply; every case above leaves code at OK.
                            responseData(h, code, msg);
                            break;
                        default:
                            break;
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any failure in parsing, file reading or a helper call is logged and answered
                // with a 500 JSON ack whose cmd is null. The inner catch ignores a second failure,
                // for example when the connection is already gone.
                Console.WriteLine("Request error: " + ex);
                try
                {
                    responseData((HttpListenerContext)listenerContext, HttpStatusCode.InternalServerError, makeAck(null, "ng", "<%=错误的请求>"));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Changes the process-wide language and sets a lang cookie on this response. The browser
        /// sends the cookie back, and the cookie check at the top of ProcessRequest then reapplies
        /// it.
        /// </summary>
        private static void setLang(HttpListenerContext context, string lang)
        {
            //cookies中保存语言版本
            DBHelper.languageHelper.lang = lang;
            Cookie cookie = new Cookie("lang", DBHelper.languageHelper.lang);
            context.Response.AppendCookie(cookie);
        }

        /// <summary>
        /// Logs the user out when the idle timer runs out and stops itself until the next login or
        /// idel restarts it.
        /// </summary>
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            CurrentUser.HaveLogin = false;
            timerIdle.Stop();
        }

        /// <summary>
        /// MatchEvaluator for responseData. Group 1 is the text between &lt;%= and &gt;, which is
        /// looked up through DBHelper.GetLang, and the returned text replaces the whole marker.
        /// </summary>
        private static String changeLanguage(Match match)
        {
            String word = match.Groups[1].Value;
            string s = DBHelper.GetLang(word);
            return s;
        }

        /// <summary>
        /// Reads a whole text file. StreamReader given only a path decodes UTF-8 and honours a
        /// byte-order mark. A missing file throws, which leads to the 500 reply.
        /// </summary>
        private string getFile(string file)
        {
            string s = "";
            using (StreamReader sr = new StreamReader(file))
            {
                s = sr.ReadToEnd();
                return s;
            }
        }

        private byte[] getFileImg(string file)
        {
            using (FileStream fi = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // The buffer is sized from the stream length and filled by a single Read call.
                byte[] buf = new byte[fi.Length];
                fi.Read(buf, 0, buf.Length);
                fi.Close();
                return buf;
            }
        }

        /// <summary>
        /// Serialized by makeAck; the field names become the JSON keys cmd, state and msg.
        /// </summary>
        private class Ack
        {
            public String cmd;
            public String state;
            public String msg;
        }

        private string makeAck(string cmd, string state, string msg)
        {
            JavaScriptSerializer JSON = new JavaScriptSerializer();
            Ack ack = new Ack { cmd = cmd, state = state, msg = msg };
            string result = JSON.Serialize(ack);
            return result;
        }

        /// <summary>
        /// Status, content type and length are set before writing because the headers go out with
        /// the first body byte. Disposing the output stream ends the response. A write failure,
        /// such as a closed connection, is ignored, and the buffer is still returned.
        /// </summary>
        private static byte[] responseData(HttpListenerContext context, HttpStatusCode status, byte[] msg, string contentType = "")
        {
            context.Response.StatusCode = (int)status;
            context.Response.ContentType = contentType;
            byte[] buf = msg;
            context.Response.ContentLength64 = buf.Length;
            try
            {
                using (Stream output = context.Response.OutputStream)
                {
                    output.Write(buf, 0, buf.Length);
                }
            }
            catch
            {
           
            }
            return buf;
        }
        private static byte[] responseData(HttpListenerContext context, HttpStatusCode status, string msg, string contentType = "")
        {
            clearStr(ref msg);
            // The non-greedy (.*?) stops at the first >, so two markers on one line are translated
            // separately, and a marker's text cannot itself contain >.
            msg = Regex.Replace(msg, @"<%=(.*?)>", new MatchEvaluator(changeLanguage), RegexOptions.IgnoreCase|RegexOptions.Compiled);
            return responseData(context, status, System.Text.Encoding.UTF8.GetBytes(msg), contentType);
        }

        /// <summary>
        /// Reverses JavaScriptSerializer's escaping of angle brackets so that markers inside JSON
        /// replies match the translation pattern.
        /// </summary>
        private static void clearStr(ref string msg)
        {
            msg = msg.Replace(@"\u003c", "<");
            msg = msg.Replace(@"\u003e", ">");
        }

        /// <summary>
        /// Returns null for an absent cookie instead of throwing; callers treat null and empty
        /// alike through IsNullOrEmpty.
        /// </summary>
        private static string getCookieVal(CookieCollection cc, string name)
        {
            if (cc[name] == null)
            {
                return null;
            }
            return cc[name].Value;
        }
        /// <summary>
        /// Same lookup as the collection overload, taken straight from the request's cookies.
        /// </summary>
        private static string getCookieVal(HttpListenerRequest request, string name)
        {
            Cookie cookies = request.Cookies[name];
            if (cookies != null)
            {
                return cookies.Value;
            }
            return null;
        }
    }
}
