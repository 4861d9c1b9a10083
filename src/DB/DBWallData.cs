/*
 * Stores the screen values saved for each plan in WallData.db, one record for each combination of
 * plan code, group, wall, screen and command. Add appends without looking for an existing record,
 * Del clears a whole plan by its code, and GetList returns one screen's records as an array, not
 * as JSON.
 */
using System.Linq;
using NDatabase;
using NDatabase.Api.Query;

namespace VWC.DB
{
    /// <summary>
    /// 预案保存的屏幕数据：每个屏幕每个命令一条
    /// </summary>
    public class DBWallData : DBBase
    {
        public class Item
        {
            public string Code { get; set; }
            public string Group { get; set; }
            public string Wall { get; set; }
            public string Screen { get; set; }
            public string Command { get; set; }
            public string Value { get; set; }
        }

        public override string getDBFile()
        {
            return "WallData.db";
        }

        public bool Add(string code, string group, string wall, string screen, string cmd, string val)
        {
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                // Saving the same screen and command twice keeps both records, and GetList then
                // returns both.
                odb.Store(new Item() { Code = code, Group = group, Wall = wall, Screen = screen, Command = cmd, Value = val });
            }
            return true;
        }

        public bool Del(string code)
        {
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                IQuery query = odb.Query<Item>();
                query.Descend("Code").Constrain(code).Equal();
                foreach (Item item in query.Execute<Item>().ToList())
                {
                    odb.Delete(item);
                }
            }
            return true;
        }

        public Item[] GetList(string code, string group, string wall, string screen)
        {
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                IQuery query = odb.Query<Item>();
                // All four must match, which leaves one record per saved command of that screen.
                query.Descend("Code").Constrain(code).Equal()
                    .And(query.Descend("Group").Constrain(group).Equal())
                    .And(query.Descend("Wall").Constrain(wall).Equal())
                    .And(query.Descend("Screen").Constrain(screen).Equal());
                return query.Execute<Item>().ToArray();
            }
        }
    }
}
