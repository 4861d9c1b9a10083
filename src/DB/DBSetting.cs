/*
 * Stores settings as group/key/value triples in Setting.db. Edit creates a record on the first
 * write of a pair and overwrites it after that. A new file is seeded with the screen protocol, the
 * read-back state and the timer switch set to "0". Lists go to pages as Team JSON.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using NDatabase;
using NDatabase.Api;
using NDatabase.Api.Query;

namespace VWC.DB
{
    /// <summary>
    /// 分组的设置项：7 屏幕协议，11 回读状态(key3)，system 定时任务开关
    /// </summary>
    public class DBSetting : DBBase
    {
        public class Setting
        {
            public string Group { get; set; }
            public string Key { get; set; }
            public string Val { get; set; }
        }

        public override string getDBFile()
        {
            return "Setting.db";
        }

        public override void OnCreateDB()
        {
            // Runs from the base constructor when the file is missing; each Edit opens the file
            // and writes it, which creates it.
            Edit("7", "settinglist", "Screen");
            Edit("11", "key3", "0");
            Edit("system", "doittimerstate", "0");
        }

        private List<Setting> find(IOdb odb, string group, string key)
        {
            IQuery query = odb.Query<Setting>();
            query.Descend("Group").Constrain(group).Equal();
            // A null key selects the whole group; GetList and Del rely on this.
            if (key != null)
                query.Descend("Key").Constrain(key).Equal();
            // Keeps GetList output in key order; when a key is given, all matches share it.
            query.Descend("Key").OrderAscending();
            return query.Execute<Setting>().ToList();
        }

        public bool Edit(string group, string key, string val)
        {
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                // The first matching record is updated, otherwise a new one is made; if a pair
                // occurs twice, only the first is changed.
                Setting setting = find(odb, group, key).FirstOrDefault() ?? new Setting() { Group = group, Key = key };
                setting.Val = val;
                odb.Store(setting);
            }
            return true;
        }

        public string GetItem(string group, string key)
        {
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                Setting setting = find(odb, group, key).FirstOrDefault();
                // Null when the pair was never set.
                return setting == null ? null : setting.Val;
            }
        }

        public string GetVal(string group, string key)
        {
            return GetItem(group, key);
        }

        public string GetList(string group, string cmd)
        {
            Team team = new Team() { Name = "setting", cmd = cmd, state = "ok" };
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                team.Data = find(odb, group, null);
            }
            return new JavaScriptSerializer().Serialize(team);
        }

        /// <summary>
        /// key 为空时删除整个组
        /// </summary>
        public bool Del(string group, string key)
        {
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                // An empty string counts as null here, so Del("7", "") deletes every key of group
                // 7.
                foreach (Setting setting in find(odb, group, string.IsNullOrEmpty(key) ? null : key))
                {
                    odb.Delete(setting);
                }
            }
            return true;
        }

        /// <summary>
        /// 组名以 text 开头的设置
        /// </summary>
        public string GetListLike(string text, string cmd, bool flag)
        {
            Team team = new Team() { Name = "setting", cmd = cmd, state = "ok" };
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                IQuery query = odb.Query<Setting>();
                query.Descend("Group").OrderAscending();
                // The prefix is matched in memory after every setting is loaded, sorted by group:
                // text "1" picks groups "1", "11" and "12", not "21".
                team.Data = query.Execute<Setting>().Where(s => s.Group != null && s.Group.StartsWith(text)).ToList();
            }
            return new JavaScriptSerializer().Serialize(team);
        }
    }
}
