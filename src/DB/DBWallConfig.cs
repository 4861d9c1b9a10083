/*
 * Stores wall-configuration records of one class in an NDatabase file and returns lists of them as
 * JSON. Type tells three kinds apart: "0" is a wall with position, port and Hz. "1" is a point
 * named "L" or "R" whose GroupId holds its wall's object id as text. "2" is a group whose GroupId
 * holds a caller-supplied walls string. Each method opens the database only for its own call and
 * closes it when the using block ends, so no state is kept between calls. Lookups by name act on
 * the first matching record.
 */
using NDatabase;
using NDatabase.Api;
using NDatabase.Api.Query;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VWC.DB
{
    public class DBWallConfig : DBBase
    {

        /// <summary>
        /// The persisted record for all three kinds. It is private, so callers reach the data only
        /// as JSON or through this class's methods. Controled is set only by EditGroupControled,
        /// and only on group records.
        /// </summary>
        private class WallConfig : IWallConfig
        {
            public string Type { get; set; }
            public string WallName { get; set; }
            public string GroupId { get; set; }
            public string X { get; set; }
            public string Y { get; set; }
            public string Port { get; set; }
            public int Hz { get; set; }
            public string ScreenInfo { get; set; }

            public bool Controled { get; set; }

            public WallConfig()
            {

            }
            /// <summary>
            /// A wall screen (Type "0") with its port; wallId has no field and is not stored.
            /// </summary>
            public WallConfig(string wallId, string wallName, string port, int hz)
            {              
                Type = "0";
                WallName = wallName;
                Port = port;
                Hz = hz;
            }
            public WallConfig(string wallName, string x, string y)
            {             
                WallName = wallName;             
                X = x;
                Y = y;
            }
        }

        /// <summary>
        /// A flattened view that GetWallList builds for each wall. It holds the wall's own fields,
        /// the coordinates of its "L" and "R" points as LX/LY and RX/RY, and the wall's object id
        /// as text in oid.
        /// </summary>
        public class WallItem
        {
            public string Type { get; set; }
            public string WallName { get; set; }
            public string GroupId { get; set; }
            public string X { get; set; }
            public string Y { get; set; }
            public string LX { get; set; }
            public string LY { get; set; }
            public string RX { get; set; }
            public string RY { get; set; }
            public string Port { get; set; }
            public int Hz { get; set; }
            public string ScreenInfo { get; set; }
            public string oid { get; set; }
        }


        public interface IWallConfig
        {
            string Type { get; set; }
            string WallName { get; set; }
            string GroupId { get; set; }
            string X { get; set; }
            string Y { get; set; }
            string Port { get; set; }
            int Hz { get; set; }
            string ScreenInfo { get; set; }
            bool Controled { get; set; }

        }






        public override string getDBFile()
        {
            return "WallConfig.db";
        }

        public override void OnCreateDB()
        {
            base.OnCreateDB();

        }



        /// <summary>
        /// Returns every record of every Type, unfiltered and unsorted, in Data with state "ok".
        /// </summary>
        public string GetList()
        {
            System.Web.Script.Serialization.JavaScriptSerializer oSerializer =
        new System.Web.Script.Serialization.JavaScriptSerializer();

            Team team = new Team() { Name = "config" };
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                IQuery query = odb.Query<WallConfig>();
                IObjectSet<WallConfig> objects = query.Execute<WallConfig>();
                team.Data = new List<WallConfig>();
                team.state = "ok";

                foreach (var item in objects)
                {
                    team.Data.Add(item);
                }
                     
            }

            return oSerializer.Serialize(team);
        }


        /// <summary>
        /// Returns only walls (Type "0"), sorted by name, and runs one extra query per wall to find
        /// its points. For example, a wall whose id text is "5", with points "L"(10,20) and
        /// "R"(30,40) both having GroupId "5", gives LX "10", LY "20", RX "30", RY "40". Points
        /// with other names are ignored, and if two points share a name the later one's values
        /// remain.
        /// </summary>
        public string GetWallList()
        {

            System.Web.Script.Serialization.JavaScriptSerializer oSerializer =
      new System.Web.Script.Serialization.JavaScriptSerializer();

            Team team = new Team() { Name = "GetWallList",cmd= "wallsettinglist" };
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                IQuery query = odb.Query<WallConfig>();
                query.Descend("Type").Constrain("0").Equal();
                query.Descend("WallName").OrderAscending();
                IObjectSet<WallConfig> objects = query.Execute<WallConfig>();
                team.Data = new List<WallItem>();
                team.state = "ok";

                foreach (var item in objects)
                {
                    WallItem wall = new WallItem();
                    wall.WallName = item.WallName;
                    wall.X = item.X;
                    wall.Y = item.Y;
                    // The points were linked in Add with the text of the id that Store returned,
                    // so this text has to come out the same for query2 below to find them.
                    wall.oid = odb.GetObjectId<WallConfig>(item).ToString();
                    // A null Port is sent as "" in the JSON.
                    wall.Port = string.IsNullOrEmpty(item.Port) ? "" : item.Port;
                    wall.Hz = item.Hz;

                    IQuery query2 = odb.Query<WallConfig>();
                    query2.Descend("Type").Constrain("1").Equal().And(query2.Descend("GroupId").Constrain(odb.GetObjectId<WallConfig>(item).ToString()).Equal());
                    IObjectSet<WallConfig> objects2 = query2.Execute<WallConfig>();
                    foreach(var c in objects2)
                    {
                        switch(c.WallName)
                        {
                            case "L":
                                wall.LX = c.X;
                                wall.LY = c.Y;
                                break;
                            case "R":
                                wall.RX = c.X;
                                wall.RY = c.Y;
                                break;
                        }
                    }

                    team.Data.Add(wall);
                }

            }

            return oSerializer.Serialize(team);
        }



        /// <summary>
        /// Matches WallName across every Type, not just walls. For example, Exist("L") is true as
        /// soon as any wall has an "L" point.
        /// </summary>
        public bool Exist(string gId)
        {
            bool flag = false;
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                IQuery query = odb.Query<WallConfig>();
                query.Descend("WallName").Constrain(gId).Equal();
                IObjectSet<WallConfig> objects = query.Execute<WallConfig>();
                flag = objects.Count > 0;
            }

            return flag;
        }

        /// <summary>
        /// Expects three rows of [name, x, y]: row 0 is the wall and rows 1 and 2 are its points.
        /// GetWallList and Edit recognise points only by the names "L" and "R", so rows 1 and 2
        /// must carry those names for the points to show. Fewer rows or cells throw
        /// IndexOutOfRangeException.
        /// </summary>
        public bool Add(string[][] data)
        {
            IWallConfig wall = null;
            using (var odb =OdbFactory.Open(dbFileWithPath))
            {
                // The new wall starts with Hz 9600 and a null Port.
                wall=new WallConfig(){Type="0",  WallName=data[0][0],X=data[0][1],Y=data[0][2],Hz=9600 };
                // Store returns the new wall's object id. Its text becomes the GroupId of both
                // points, which is the link every later point query relies on.
                var id = odb.Store<IWallConfig>(wall);

                wall= new WallConfig() { Type = "1", GroupId = id.ToString(),WallName = data[1][0], X = data[1][1], Y = data[1][2] };
                odb.Store<IWallConfig>(wall);
                wall = new WallConfig() { Type = "1", GroupId=id.ToString(), WallName = data[2][0], X = data[2][1], Y = data[2][2] };
                odb.Store<IWallConfig>(wall);
            }

            return true;
        }

      

        /// <summary>
        /// Uses the same row layout as Add, but only data[0][0] is used as a name, and only to find
        /// the wall. The wall moves to row 0's x/y, its "L" point to row 1's and its "R" point to
        /// row 2's. Returns false when no wall has that name.
        /// </summary>
        public bool Edit(string [][] data)
        {

            IWallConfig wall = null;
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                IQuery query = odb.Query<WallConfig>();
                query.Descend("WallName").Constrain(data[0][0]).Equal().And(query.Descend("Type").Constrain("0").Equal());
                IList<WallConfig> objects = query.Execute<WallConfig>().ToList();

                foreach (var item in objects)
                {
                    if (data[0][0].Equals(item.WallName))
                    {
                        IQuery query2 = odb.Query<WallConfig>();
                        query2.Descend("Type").Constrain("1").Equal().And(query2.Descend("GroupId").Constrain(odb.GetObjectId<WallConfig>(item).ToString()).Equal());
                        IObjectSet<WallConfig> objects2 = query2.Execute<WallConfig>();
                        foreach (var c in objects2)
                        {
                            switch (c.WallName)
                            {
                                case "L":
                                    c.X = data[1][1];
                                    c.Y = data[1][2];
                                    break;
                                case "R":
                                    c.X = data[2][1];
                                    c.Y = data[2][2];
                                    break;
                            }
                            // Every linked point is stored back, including one whose name matched
                            // neither case and so is unchanged.
                            odb.Store<WallConfig>(c);
                        }
                        wall = item;
                        // Only the first wall with this name is edited.
                        break;
                    }
                }
                if (wall != null)
                {
                    wall.X = data[0][1];
                    wall.Y = data[0][2];
                    // wall is the instance loaded in this session, so storing it writes back to
                    // its existing record rather than adding a new one.
                    odb.Store<IWallConfig>(wall);
                }
                else
                {
                    return false;
                }

                
            }
            return true;
        }

       

        /// <summary>
        /// Finds the wall by data[0][0], deletes every Type "1" point linked to it, then deletes
        /// the wall. Returns false when no wall matches. Only data[0][0] decides what is removed.
        /// data still needs rows 1 and 2 when the wall has "L" or "R" points, because their cells
        /// are read before each delete.
        /// </summary>
        public bool Del(string[][] data)
        {


            IWallConfig wall = null;
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                IQuery query = odb.Query<WallConfig>();
                query.Descend("WallName").Constrain(data[0][0]).Equal().And(query.Descend("Type").Constrain("0").Equal());
                IList<WallConfig> objects = query.Execute<WallConfig>().ToList();

                foreach (var item in objects)
                {
                    if (data[0][0].Equals(item.WallName))
                    {
                        IQuery query2 = odb.Query<WallConfig>();
                        query2.Descend("Type").Constrain("1").Equal().And(query2.Descend("GroupId").Constrain(odb.GetObjectId<WallConfig>(item).ToString()).Equal());
                        IObjectSet<WallConfig> objects2 = query2.Execute<WallConfig>();
                        foreach (var c in objects2)
                        {
                            switch (c.WallName)
                            {
                                case "L":
                                    c.X = data[1][1];
                                    c.Y = data[1][2];
                                    break;
                                case "R":
                                    c.X = data[2][1];
                                    c.Y = data[2][2];
                                    break;
                            }
                            odb.Delete<WallConfig>(c);
                        }
                        wall = item;
                        break;
                    }
                }
                if (wall != null)
                {
                    wall.X = data[0][1];
                    wall.Y = data[0][2];
                    odb.Delete<IWallConfig>(wall);
                }
                else
                {
                    return false;
                }


            }
            return true;
        }

        /// <summary>
        /// Does not check for an existing name, so two calls create two groups with the same name.
        /// The edit and delete methods then act on the first one found.
        /// </summary>
        public bool AddGroup(string wallName, string walls)
        {
            IWallConfig wall = new WallConfig() { Type="2", WallName=wallName,  GroupId = walls };
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                odb.Store<IWallConfig>(wall);
            }

            return true;
        }

        /// <summary>
        /// Sets the Controled flag of the first group with this name. Returns true whether or not a
        /// group was found.
        /// </summary>
        public bool EditGroupControled(string wallName, bool controled)
        {

            WallConfig wall = null;
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                IQuery query = odb.Query<WallConfig>();
                query.Descend("WallName").Constrain(wallName).Equal().And(query.Descend("Type").Constrain("2").Equal());
                IList<WallConfig> objects = query.Execute<WallConfig>().ToList();
         
                foreach (var item in objects)
                {
                    if (wallName.Equals(item.WallName))
                    {
                        wall = item;
                        wall.WallName = wallName;
                        wall.Controled = controled;
                        break;
                    }
                }
                if (wall != null)
                {

                    odb.Store<WallConfig>(wall);
                }

            }
            return true;
        }
        /// <summary>
        /// If a group with this name exists, only its GroupId is replaced. Otherwise the record
        /// built on the next line is stored as a new group, so the method works as add-or-update.
        /// </summary>
        public bool EditGroup(string wallName, string walls)
        {
            WallConfig wall = new WallConfig() { Type = "2", WallName = wallName, GroupId = walls };
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                IQuery query = odb.Query<WallConfig>();
                query.Descend("WallName").Constrain(wallName).Equal().And(query.Descend("Type").Constrain("2").Equal());
                IList<WallConfig> objects = query.Execute<WallConfig>().ToList();
         
                foreach (var item in objects)
                {
                    if (wallName.Equals(item.WallName))
                    {
                        wall = item;
                        wall.WallName = wallName;
                        wall.GroupId = walls;                 
                        break;
                    }
                }
               
                    odb.Store<WallConfig>(wall);
               

            }
            return true;
        }

        /// <summary>
        /// Deletes the first group with this name and returns true even when none matched.
        /// </summary>
        public bool DelGroup(string wallName, string walls)
        {

            WallConfig wall = new WallConfig() { Type = "2", WallName = wallName, GroupId = walls };
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                IQuery query = odb.Query<WallConfig>();
                query.Descend("WallName").Constrain(wallName).Equal().And(query.Descend("Type").Constrain("2").Equal());
                IList<WallConfig> objects = query.Execute<WallConfig>().ToList();
         
                foreach (var item in objects)
                {
                    if (wallName.Equals(item.WallName))
                    {
                        wall = item;           
                        odb.Delete<WallConfig>(wall);
                        break;
                    }
                }
      

            }
            return true;
        }



        /// <summary>
        /// Returns group records (Type "2") sorted by name, as whole records including Controled.
        /// </summary>
        public string GetGroupList()
        {
            System.Web.Script.Serialization.JavaScriptSerializer oSerializer =
        new System.Web.Script.Serialization.JavaScriptSerializer();

            Team team = new Team() { Name = "config", cmd = "wallgrouplist" };
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                IQuery query = odb.Query<WallConfig>();
                query.Descend("Type").Constrain("2").Equal();
                query.Descend("WallName").OrderAscending();
                IObjectSet<WallConfig> objects = query.Execute<WallConfig>();
                team.Data = new List<WallConfig>();
                team.state = "ok";

                foreach (var item in objects)
                {
                    team.Data.Add(item);
                }
            }

            return oSerializer.Serialize(team);
        }



        /// <summary>
        /// Stores whatever Type it is given, with no GroupId. A Type "1" record added here is
        /// therefore linked to no wall, and GetWallList never shows it.
        /// </summary>
        public bool Add(string type, string wallName, string x, string y)
        {
            IWallConfig wall = new WallConfig( ) { Type=type,  WallName = wallName, X = x, Y = y };
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                odb.Store<IWallConfig>(wall);
            }

            return true;
        }

        /// <summary>
        /// Adds a wall (Type "0") with a port and Hz but no X/Y.
        /// </summary>
        public bool Add(string wallId,string wallName, string port, int hz)
        {
            IWallConfig wall = new WallConfig(wallId,wallName, port, hz);
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                odb.Store<IWallConfig>(wall);
            }

            return true;
        }

        /// <summary>
        /// Deletes the first record with this name, of any Type, and returns true even when none
        /// matched. Deleting a wall this way leaves its points. Because "L" and "R" names repeat
        /// across walls, Del("L") removes one point belonging to whichever wall comes first.
        /// </summary>
        public bool Del(string wallName)
        {
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                IQuery query = odb.Query<WallConfig>();
                query.Descend("WallName").Constrain(wallName).Equal();
                IList<WallConfig> objects = query.Execute<WallConfig>().ToList();

                foreach (var item in objects)
                {
                    if (wallName.Equals(item.WallName))
                    {
                        odb.Delete<WallConfig>(item);
                        break;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Changes only Port and Hz of the first record with this name, of any Type. Returns false
        /// when none matches.
        /// </summary>
        public bool Edit(string wallId, string wallName, string port, int hz)
        {

            WallConfig wall = null;
            using (var odb = OdbFactory.Open(dbFileWithPath))
            {
                IQuery query = odb.Query<WallConfig>();
                query.Descend("WallName").Constrain(wallName).Equal();
                IList<WallConfig> objects = query.Execute<WallConfig>().ToList();

                foreach (var item in objects)
                {
                    if (wallName.Equals(item.WallName))
                    {
                        wall = item;
                        break;
                    }
                }
                if (wall != null)
                {
   
                    wall.Port = port;
                    wall.Hz = hz;
                    odb.Store<WallConfig>(wall);
                }
                else
                {
                    return false;
                }

            }
            return true;
        }


    }
}
