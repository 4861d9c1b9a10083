/*
 * Stores scheduled tasks in DoItWithTimer.db, each one identified by the pair of action name and
 * time. Add, Edit and Del raise OnChanged after the file is closed, so a listener that reloads the
 * list sees the new data, and they return true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using NDatabase;
using NDatabase.Api;
using NDatabase.Api.Query;

namespace VWC.DB
{
    /// <summary>
    /// 定时任务：Type 0 开机，1 关机，2 预案（ActionName 为 "预案编号-名称"）；
    /// loop 1 每秒，2 每分，3 每时，4 每天，5 每月
    /// </summary>
    public class DBDoItWithTimer : DBBase
    {
        public class DoItWithTimer
        {
            public string Type { get; set; }
            public string ActionName { get; set; }
            /// <summary>
            /// Part of the key together with ActionName; lookups compare it for equality, so a time
            /// that is off by a second finds nothing.
            /// </summary>
            public DateTime time { get; set; }
            public int loop { get; set; }
            public bool Flag { get; set; }
        }

        /// <summary>
        /// 任务增加、修改、删除之后
        /// </summary>
        public event EventHandler OnChanged;

        public override string getDBFile()
        {
            return "DoItWithTimer.db";
        }

        private List<DoItWithTimer> find(IOdb odb, string name, DateTime time)
        {
            IQuery query = odb.Query<DoItWithTimer>();
            // Both conditions must hold: the task with this name at exactly this time.
            query.Descend("ActionName").Constrain(name).Equal().And(query.Descend("time").Constrain(time).Equal());
            return query.Execute<DoItWithTimer>().ToList();
        }

        private bool changed()
        {
            // Nothing is raised when no handler is attached; handlers run on the caller's thread
            // before Add, Edit or Del returns.
            if (OnChanged != null)
                OnChanged(this, EventArgs.Empty);
            return true;
        }

        public bool Exist(string name, DateTime time)
        {
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                return find(odb, name, time).Count > 0;
            }
        }

        public bool Add(string type, string name, DateTime time, int loop, bool flag)
        {
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                odb.Store(new DoItWithTimer() { Type = type, ActionName = name, time = time, loop = loop, Flag = flag });
            }
            return changed();
        }

        public bool Edit(string type, string name, DateTime time, int loop, bool flag)
        {
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                // Name and time form the key, so only Type, loop and Flag change; to move a task
                // to another time it has to be deleted and added again.
                foreach (DoItWithTimer item in find(odb, name, time))
                {
                    item.Type = type;
                    item.loop = loop;
                    item.Flag = flag;
                    odb.Store(item);
                }
            }
            return changed();
        }

        public bool Del(string name, DateTime time)
        {
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                foreach (DoItWithTimer item in find(odb, name, time))
                {
                    odb.Delete(item);
                }
            }
            // OnChanged is raised even when no task matched.
            return changed();
        }

        public string GetList()
        {
            Team team = new Team() { Name = "doitwithtimer", cmd = "doitwithtimerlist", state = "ok" };
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                IQuery query = odb.Query<DoItWithTimer>();
                query.Descend("time").OrderAscending();
                // Earliest time first.
                team.Data = query.Execute<DoItWithTimer>().ToList();
            }
            return new JavaScriptSerializer().Serialize(team);
        }
    }
}
