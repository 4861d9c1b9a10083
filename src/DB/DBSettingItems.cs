/*
 * Lists, for each settings group, the keys a page may edit and the label to show for each, taken
 * from SettingItems.db. A new file gets one item for group 7 and one for group 11, the same pairs
 * that DBSetting seeds; the labels hold <%=...> placeholders that stay plain text here.
 */
using System.Linq;
using System.Web.Script.Serialization;
using NDatabase;
using NDatabase.Api.Query;

namespace VWC.DB
{
    /// <summary>
    /// 每个设置组可以设置的项及其名称
    /// </summary>
    public class DBSettingItems : DBBase
    {
        public class Item
        {
            public string Group { get; set; }
            public string Key { get; set; }
            public string Label { get; set; }
        }

        public override string getDBFile()
        {
            return "SettingItems.db";
        }

        public override void OnCreateDB()
        {
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                odb.Store(new Item() { Group = "7", Key = "settinglist", Label = "<%=屏幕协议>" });
                odb.Store(new Item() { Group = "11", Key = "key3", Label = "<%=回读状态>" });
            }
        }

        public string GetList(string group, string name, string cmd)
        {
            Team team = new Team() { Name = name, cmd = cmd, state = "ok" };
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                IQuery query = odb.Query<Item>();
                // Exact group match only; the Team name and command come from the caller.
                query.Descend("Group").Constrain(group).Equal();
                team.Data = query.Execute<Item>().ToList();
            }
            return new JavaScriptSerializer().Serialize(team);
        }
    }
}
