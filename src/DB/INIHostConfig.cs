/*
 * Reports and updates host connection settings as JSON. getList wraps the address from GetHostIP
 * and the "port" value from DBHelper.iniHelper in a Team named "hostInfo" holding one HostConfig,
 * then serializes it. Edit writes the port back through the same helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.Services;
using System.Net;
using VWC.DB;

namespace VWC.DB
{
    public class INIHostConfig
    {
        private class HostConfig
        {
            public string IP { get; set; }
            public string Port { get; set; }
            public HostConfig(string ip, string port) { IP = ip; Port = port; }
        }
        public string getList()
        {
            System.Web.Script.Serialization.JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();
            VWC.DB.Team tr = new VWC.DB.Team { Name = "hostInfo" };
            tr.Data = new List<HostConfig>();
            tr.state = "ok";
            HostConfig hc = new HostConfig(GetHostIP(), DBHelper.iniHelper.GetVal("port").ToString());
            tr.Data.Add(hc);

            return js.Serialize(tr);

        }

        /// <summary>
        /// Persists the port under the same "port" key that getList reads, so the next getList call
        /// reports it.
        /// </summary>
        public bool Edit(string ip, string port)
        {
            DBHelper.iniHelper.SetVal("port", port);
            return true;
        }

        public static string GetHostIP()
        {
            string hostname = Dns.GetHostName();
            System.Net.IPHostEntry localhost = Dns.GetHostEntry(hostname);

            string ip = localhost.AddressList[0].ToString();

            int i = 1;
            while (ip.Contains(":"))
            {
                if (i == localhost.AddressList.Length)
                {
                    ip = "";
                    break;
                }
                ip = localhost.AddressList[i].ToString();
                if (!ip.Contains(":"))
                {
                    break;
                }
                i++;
            }
            return ip;
        }

    }
}
