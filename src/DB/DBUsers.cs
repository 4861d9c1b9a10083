/*
 * Keeps login accounts (User objects) in Users.db, seeded with one admin in group G01 when the
 * file is new. Lookups are by exact Id. CheckUser returns null for a wrong id or password, the
 * case that CurrentUser.CheckUser answers with 1.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using NDatabase;
using NDatabase.Api.Query;

namespace VWC.DB
{
    public class DBUsers : DBBase
    {
        public override string getDBFile()
        {
            return "Users.db";
        }

        /// <summary>
        /// 初始的系统管理员 admin/admin
        /// </summary>
        public override void OnCreateDB()
        {
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                odb.Store(new User("admin", "admin", "G01"));
            }
        }

        private List<User> find(NDatabase.Api.IOdb odb, string id)
        {
            IQuery query = odb.Query<User>();
            query.Descend("Id").Constrain(id).Equal();
            return query.Execute<User>().ToList();
        }

        public User CheckUser(string id, string pwd)
        {
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                // Plain string comparison with the stored password; if several records share the
                // id, the first one with that password is returned.
                return find(odb, id).FirstOrDefault(u => u.Password == pwd);
            }
        }

        public bool UserExist(string id)
        {
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                return find(odb, id).Count > 0;
            }
        }

        public string GetList()
        {
            Team team = new Team() { Name = "users", cmd = "userlist", state = "ok" };
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                IQuery query = odb.Query<User>();
                query.Descend("Id").OrderAscending();
                // Sorted by Id.
                team.Data = query.Execute<User>().ToList();
            }
            return new JavaScriptSerializer().Serialize(team);
        }

        public bool AddUser(string id, string pwd, string group)
        {
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                // No duplicate check: calling AddUser with an existing id adds a second record;
                // UserExist is the test for that.
                odb.Store(new User(id, pwd, group));
            }
            return true;
        }

        public bool EditUser(string id, string pwd, string group)
        {
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                foreach (User user in find(odb, id))
                {
                    user.Password = pwd;
                    user.Group = group;
                    odb.Store(user);
                }
            }
            return true;
        }

        public bool DelUser(string id, string pwd, string group)
        {
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                // Deletes every record with that id and returns true even when none matched.
                foreach (User user in find(odb, id))
                {
                    odb.Delete(user);
                }
            }
            return true;
        }
    }
}
