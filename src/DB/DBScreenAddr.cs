/*
 * Keeps screen address mappings for each wall in an NDatabase object file, where each record ties
 * a wall name and an (X, Y) position to an address pair. Each public method opens its own
 * connection on dbFileWithPath and queries the AddrConfig records whose WallName equals the given
 * name. It then lists them, serializes them, inserts or updates them, or deletes them. The JSON
 * AddOrEdit passes every entry to the overload that takes a connection, so one open database
 * handles all of that call's writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using NDatabase;
using NDatabase.Api;
using NDatabase.Api.Query;
using System.Web.Script.Serialization;

namespace VWC.DB
{
    public class DBScreenAddr : DBBase
    {
        private interface IAddrConfig
        {
            string WallName { get; set; }
            int X { get; set; }
            int Y { get; set; }
            int addrX { get; set; }
            int addrY { get; set; }
        }

        /// <summary>
        /// This is the stored record type. Queries find its fields by the string "WallName", so
        /// renaming that property would make every lookup here match nothing.
        /// </summary>
        public class AddrConfig : IAddrConfig
        {
            public string WallName { get; set; }
            public int X { get; set; }
            public int Y { get; set; }
            public int addrX { get; set; }
            public int addrY { get; set; }
        }

        public override string getDBFile()
        {
            return "ScreenAddrConfig.db";
        }

        public override void OnCreateDB()
        {
            base.OnCreateDB();
        }
        public List<AddrConfig> GetListObj(string name)
        {
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                var query = odb.Query<AddrConfig>();
                query.Descend("WallName").Constrain(name).Equal();

                return query.Execute<AddrConfig>().ToList();
            }
        }

        /// <summary>
        /// Wraps the matching records in a Team envelope with state "ok" and returns it as JSON. If
        /// no records match, Data is an empty list.
        /// </summary>
        public string GetList(string name)
        {
            var jss = new JavaScriptSerializer();
            var team = new VWC.DB.Team()
            {
                Name = "config",
                cmd = "screenaddrlist"
            };

            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                var query = odb.Query<AddrConfig>();
                query.Descend("WallName").Constrain(name).Equal();

                IObjectSet<AddrConfig> adrObjSet = query.Execute<AddrConfig>();
                team.Data = new List<AddrConfig>();
                team.state = "ok";
                foreach (var adr in adrObjSet)
                {
                    team.Data.Add(adr);
                }
            }

            return jss.Serialize(team);
        }

        /// <summary>
        /// Expects JSON shaped like {"Name": ..., "Data": [{"x", "y", "addrX", "addrY"}, ...]}.
        /// With afterDel set, Del runs first and closes its own connection before this one opens.
        /// The query below then finds nothing, so every entry is stored as a new record.
        /// </summary>
        public bool AddOrEdit(string json, bool afterDel = false)
        {
            var jss = new JavaScriptSerializer();
            dynamic obj = jss.DeserializeObject(json);
            if (afterDel)
            {
                Del((string)obj["Name"]);
            }
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                var query = odb.Query<AddrConfig>();
                query.Descend("WallName").Constrain((string)obj["Name"]).Equal();

                // The existing records are loaded once, before the loop. Records stored during the
                // loop are not in this list, so two Data entries with the same x and y each create
                // their own record.
                IList<AddrConfig> adrObjSet = query.Execute<AddrConfig>().ToList();
                foreach (var item in obj["Data"])
                {
                    AddOrEdit(odb, adrObjSet, obj["Name"], item["x"], item["y"], item["addrX"], item["addrY"]);
                }
            }
            return true;
        }

        /// <summary>
        /// Starts with a fresh record, but if an entry in AddrConfigs has the same name, X and Y,
        /// that loaded object is updated in place. Store then overwrites it instead of adding a new
        /// record. When several entries match, the last one is used. The caller owns odb and
        /// disposes of it.
        /// </summary>
        public bool AddOrEdit(IOdb odb, dynamic AddrConfigs, string name, int x, int y, int addrx, int addry)
        {
            var adr = new AddrConfig()
            {
                WallName = name,
                X = x,
                Y = y,
                addrX = addrx,
                addrY = addry
            };
            foreach (var item in AddrConfigs)
            {
                if (name.Equals(item.WallName) && item.X == x && item.Y == y)
                {
                    adr = item;
                    adr.X = x;
                    adr.Y = y;
                    adr.addrX = addrx;
                    adr.addrY = addry;
                }
            }
            odb.Store(adr);
            return true;
        }

        /// <summary>
        /// Uses the same name-and-position matching as the overload above, but opens its own
        /// connection and runs its own query.
        /// </summary>
        public bool AddOrEdit(string name, int x, int y, int addrx, int addry)
        {
            var adr = new AddrConfig()
            {
                WallName = name,
                X = x,
                Y = y,
                addrX = addrx,
                addrY = addry
            };
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                var query = odb.Query<AddrConfig>();
                query.Descend("WallName").Constrain(name).Equal();

                var adrObjSet = query.Execute<AddrConfig>().ToList();
                foreach (var item in adrObjSet)
                {
                    if (name.Equals(item.WallName) && item.X == x && item.Y == y)
                    {
                        adr = item;
                        adr.X = x;
                        adr.Y = y;
                        adr.addrX = addrx;
                        adr.addrY = addry;
                    }
                }
                odb.Store(adr);
            }
            return true;
        }

        /// <summary>
        /// Removes every record for the named wall. A name with no records deletes nothing and
        /// still returns true.
        /// </summary>
        public bool Del(string name)
        {
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                var query = odb.Query<AddrConfig>();
                query.Descend("WallName").Constrain(name).Equal();

                IList<AddrConfig> adrObjSet = query.Execute<AddrConfig>().ToList();
                foreach (var adr in adrObjSet)
                {
                    odb.Delete<AddrConfig>(adr);
                }
            }
            return true;
        }

    }
}
