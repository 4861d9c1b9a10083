/*
 * Keeps plans (code, name, comment) in DoIt.db, and each operation opens and closes the file on
 * its own. Records are found by exact code. Add stores a new record without checking the code, so
 * Exist is the way to test for one.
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
    /// 预案：编号、名称、说明；预案的屏幕数据保存在 DBWallData
    /// </summary>
    public class DBDoIt : DBBase
    {
        public class DoIt
        {
            public string Code { get; set; }
            public string Name { get; set; }
            public string Comment { get; set; }
        }

        public override string getDBFile()
        {
            return "DoIt.db";
        }

        private List<DoIt> find(IOdb odb, string code)
        {
            IQuery query = odb.Query<DoIt>();
            query.Descend("Code").Constrain(code).Equal();
            // Every record with that code, so duplicates are all returned.
            return query.Execute<DoIt>().ToList();
        }

        public bool Exist(string code)
        {
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                return find(odb, code).Count > 0;
            }
        }

        public bool Add(string code, string name, string comment)
        {
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                odb.Store(new DoIt() { Code = code, Name = name, Comment = comment });
            }
            return true;
        }

        public bool Edit(string code, string name, string comment)
        {
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                // Changes every record that shares the code; an unknown code changes nothing and
                // still returns true.
                foreach (DoIt doit in find(odb, code))
                {
                    doit.Name = name;
                    doit.Comment = comment;
                    odb.Store(doit);
                }
            }
            return true;
        }

        public bool Del(string code)
        {
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                // Removes all records with this code; the screen data saved under the same code in
                // DBWallData is not touched here and has its own DBWallData.Del.
                foreach (DoIt doit in find(odb, code))
                {
                    odb.Delete(doit);
                }
            }
            return true;
        }

        public string GetList()
        {
            Team team = new Team() { Name = "doit", cmd = "doitlist", state = "ok" };
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                IQuery query = odb.Query<DoIt>();
                query.Descend("Code").OrderAscending();
                // JSON shape: {Name:"doit", cmd:"doitlist", state:"ok",
                // Data:[{Code,Name,Comment},...]}, sorted by code as strings, so "10" comes before
                // "2".
                team.Data = query.Execute<DoIt>().ToList();
            }
            return new JavaScriptSerializer().Serialize(team);
        }
    }
}
