/*
 * Holds one login session in static fields: CheckUser admits a user and issues a fresh cookie id,
 * and CheckRequest passes a request only if it is public or carries that id.
 */
using System;
using System.Net;

namespace VWC
{
    /// <summary>
    /// 当前登录的用户，同一时间只允许一个用户登录
    /// </summary>
    public static class CurrentUser
    {
        public static User User;
        public static bool HaveLogin;
        public static string CookieId;

        private static bool sameCookie(HttpListenerRequest request)
        {
            Cookie cookie = request.Cookies["cookieid"];
            // Fails on a missing cookie or on any other id; before the first login CookieId is
            // null, so no cookie matches.
            return cookie != null && cookie.Value.Equals(CookieId);
        }

        /// <summary>
        /// 0 登录成功，1 用户名或密码错误，2 已经有其他用户登录
        /// </summary>
        public static int CheckUser(User user, object context)
        {
            if (user == null)
                return 1;
            // While someone is logged in, only the same browser may log in again, and it then gets
            // a new id.
            if (HaveLogin && !sameCookie(((HttpListenerContext)context).Request))
                return 2;
            User = user;
            CookieId = Guid.NewGuid().ToString("N");
            HaveLogin = true;
            return 0;
        }

        /// <summary>
        /// 登录命令、登录页面、图片、css、js 不需要登录，其他请求必须带有当前登录的 cookieid
        /// </summary>
        public static bool CheckRequest(object context)
        {
            HttpListenerRequest request = ((HttpListenerContext)context).Request;
            string path = request.Url.LocalPath;
            if (request.HttpMethod.Equals("POST") && BodyInfo.last != null && "login".Equals(BodyInfo.last.getVal("cmd")))
                return true;
            // Any GET not ending in .html passes, e.g. /js/app.js; of the .html pages only
            // /pages/index.html does.
            if (request.HttpMethod.Equals("GET") && (!path.EndsWith(".html") || path.Equals("/pages/index.html")))
                return true;
            return HaveLogin && sameCookie(request);
        }
    }
}
