/*
 * Turns a Team JSON string back into its Data items, each a string-keyed dictionary, and converts
 * dates to local time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;

namespace VWC.DB
{
    public static class JsonHelper
    {
        /// <summary>
        /// Team JSON 中 Data 的每一项（字典）；时间按本地时间返回
        /// </summary>
        public static List<dynamic> getVals(string json)
        {
            var team = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(json);
            List<dynamic> back = new List<dynamic>();
            foreach (Dictionary<string, object> item in (object[])team["Data"])
            {
                // The keys are copied first because values are replaced inside the loop.
                foreach (string key in item.Keys.ToList())
                {
                    // JavaScriptSerializer gives dates back as UTC, so times listed by
                    // DBDoItWithTimer would otherwise be off by the zone offset.
                    if (item[key] is DateTime)
                        item[key] = ((DateTime)item[key]).ToLocalTime();
                }
                back.Add(item);
            }
            return back;
        }
    }
}
