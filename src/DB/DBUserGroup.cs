/*
 * Stores the menu entries each user group sees in UserGroup.db and returns them as Team JSON.
 * Desktop and mobile menus are separate records, told apart by Mobile.
 */
using System.Linq;
using System.Web.Script.Serialization;
using NDatabase;
using NDatabase.Api.Query;

namespace VWC.DB
{
    /// <summary>
    /// 各用户组可见的菜单
    /// </summary>
    public class DBUserGroup : DBBase
    {
        public class Menu
        {
            public string Group { get; set; }
            public bool Mobile { get; set; }
            public int Order { get; set; }
            public string Name { get; set; }
            public string Url { get; set; }
        }

        public override string getDBFile()
        {
            return "UserGroup.db";
        }

        /// <summary>
        /// G01 所有页面，G02 除用户管理外，G03 控制和预案；手机版只有控制
        /// </summary>
        public override void OnCreateDB()
        {
            // Each row holds the label, the page, and the groups that see it as a space-separated
            // list.
            string[][] pages = new string[][]{
                new[]{"<%=用户管理>", "users.html", "G01"},
                new[]{"<%=幕墙设置>", "walls.html", "G01 G02"},
                new[]{"<%=矩阵设置>", "matrix.html", "G01 G02"},
                new[]{"<%=系统设置>", "settings.html", "G01 G02"},
                new[]{"<%=控制>", "control.html", "G01 G02 G03"},
                new[]{"<%=预案>", "plans.html", "G01 G02 G03"}
            };
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                foreach (string group in new[] { "G01", "G02", "G03" })
                {
                    for (int i = 0; i < pages.Length; i++)
                    {
                        // A substring test on the group list: "G02" is in "G01 G02", so G02 gets
                        // walls, matrix, settings, control and plans (Order 1 to 5) but not users.
                        if (pages[i][2].Contains(group))
                            odb.Store(new Menu() { Group = group, Order = i, Name = pages[i][0], Url = pages[i][1] });
                    }
                    // One mobile entry per group, the control page from row 4, with Order left at
                    // 0.
                    odb.Store(new Menu() { Group = group, Mobile = true, Name = pages[4][0], Url = pages[4][1] });
                }
            }
        }

        public string GroupList(string groupId, bool mobile)
        {
            Team team = new Team() { Name = "menu", cmd = "menulist", state = "ok" };
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                IQuery query = odb.Query<Menu>();
                // Group and Mobile must both match, and the result is sorted by Order.
                query.Descend("Group").Constrain(groupId).Equal().And(query.Descend("Mobile").Constrain(mobile).Equal());
                query.Descend("Order").OrderAscending();
                team.Data = query.Execute<Menu>().ToList();
            }
            return new JavaScriptSerializer().Serialize(team);
        }
    }
}
