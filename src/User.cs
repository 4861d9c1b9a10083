/*
 * Holds one user's id, password and group code, maps three known group codes to display
 * placeholders and formats the user as text.
 */
using System;

namespace VWC
{
    public sealed class User:IUser
    {
        public User(string id, string pwd, string group)
        {
            this.Id = id;
            this.Password = pwd;
            this.Group = group;
        }
        public string Id { get; set; }
        public string Password { get; set; }
        public string Group { get; set; }
        public string GroupName {
            get { 
                switch (Group) { 
                    case "G01": return "<%=系统管理员>";
                    case "G02": return "<%=一般管理员>";
                    case "G03": return "<%=操作员>"; 
                }
                // Any other code, null included, is returned as is, so GroupName equals Group for
                // unknown groups.
                return Group;
            }
        }

        public override string ToString()
        {
            return String.Format("[User] Id: {0}, Password: {1}, Group: {2}", Id, Password, Group);
        }
    }
}
