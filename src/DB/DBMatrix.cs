/*
 * Keeps matrix records in an NDatabase object file and hands them to callers as JSON. Each method
 * opens the database at the base class's dbFileWithPath and closes it when its using block ends,
 * so no connection is held between calls. Write methods find records by Factory and Name, and Del
 * also matches the two channel fields. Read methods fill a Team envelope with state "ok" and a
 * Data list, then return it through JavaScriptSerializer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;

namespace VWC.DB
{
    using NDatabase;
    using NDatabase.Api;
    using NDatabase.Api.Query;

    public class DBMatrix : DBBase
    {
        /// <summary>
        /// Returns only a bare file name. The methods below open the path held in dbFileWithPath.
        /// </summary>
        public override string getDBFile()
        {
            return "MatrixSetting.db";
        }

        /// <summary>
        /// Changes Controled on at most one record: the first match for factory and name, even if
        /// several records share that pair. It returns true whether or not a record was found.
        /// </summary>
        public bool EditControled(string fac, string name, bool controled)
        {
            Matrix matrix = null;
            using (var odb = OdbFactory.Open(this.dbFileWithPath))
            {
                IQuery query = odb.Query<Matrix>();
                // And joins the two constraints, so a record must match both Factory and Name.
                query.Descend("Factory").Constrain(fac).Equal().And(query.Descend("Name").Constrain(name).Equal());
                IList<Matrix> allCorrespondingMatrix = query.Execute<Matrix>().ToList();
                foreach (Matrix m in allCorrespondingMatrix)
                {
                    // string.Equals checks the query's matches again with an ordinal,
                    // case-sensitive comparison. A fac or name of null would throw here once a
                    // record is returned.
                    if (fac.Equals(m.Factory) &&
                        name.Equals(m.Name))
                    {
                        matrix = m;
                        matrix.Controled = controled;
                        break;
                    }
                }

                // Store runs only when a match was found, so an unknown factory and name pair
                // never creates a new record.
                if (matrix != null)
                {
                    odb.Store(matrix);
                }
            }
            return true;
        }

        /// <summary>
        /// Stores a new record without looking for an existing one, so two calls with the same
        /// arguments leave two records. Controled is not set and stays false. The method always
        /// returns true.
        /// </summary>
        public bool Add(string fac, string name, string chnInput, string chnOutput, string com, string hz)
        {
            IMatrix matrix = new Matrix()
                                 {
                                     Factory = fac,
                                     Name = name,
                                     ChannelInput = chnInput,
                                     ChannelOutput = chnOutput,
                                     COM = com,
                                     Hz = hz
                                 };
            using (var odb = OdbFactory.Open(this.dbFileWithPath))
            {
                odb.Store(matrix);
            }

            return true;
        }

        /// <summary>
        /// Unlike EditControled, this updates COM and Hz on every record that matches factory and
        /// name. For example, if factory "A" and name "M1" have two rows with different channels,
        /// both get the new port and rate.
        /// </summary>
        public bool EditCom(string fac, string name, string com, string hz)
        {
            IMatrix mm = null;
            using (var odb = OdbFactory.Open(this.dbFileWithPath))
            {
                IQuery q = odb.Query<Matrix>();
                q.Descend("Factory").Constrain(fac).Equal().And(q.Descend("Name").Constrain(name).Equal());
                // The query is built on Matrix but its results are read as IMatrix, the interface
                // Matrix implements.
                IList<IMatrix> objects = q.Execute<IMatrix>().ToList();
                foreach (var m in objects)
                {
                    mm = m;
                    mm.COM = com;
                    mm.Hz = hz;
                    odb.Store(mm);
                }
            }

            return true;
        }

        /// <summary>
        /// Deletes only the records whose Factory, Name, ChannelInput and ChannelOutput all match.
        /// DelOneName deletes every channel pair under a factory and name.
        /// </summary>
        public bool Del(string fac, string name, string chnInput, string chnOutput)
        {
            using (var odb = OdbFactory.Open(this.dbFileWithPath))
            {
                IQuery q = odb.Query<Matrix>();
                q.Descend("Factory").Constrain(fac).Equal()
                    .And(q.Descend("Name").Constrain(name).Equal())
                    .And(q.Descend("ChannelInput").Constrain(chnInput).Equal())
                    .And(q.Descend("ChannelOutput").Constrain(chnOutput).Equal());

                // ToList copies the results into a list first, so the loop walks that list while
                // Delete changes the store.
                IList<Matrix> objects = q.Execute<Matrix>().ToList();

                foreach (var m in objects)
                {
                    odb.Delete(m);
                }
            }

            return true;
        }

        public bool DelOneName(string fac, string name)
        {
            using (var odb = OdbFactory.Open(this.dbFileWithPath))
            {
                IQuery q = odb.Query<Matrix>();
                q.Descend("Factory").Constrain(fac).Equal()
                    .And(q.Descend("Name").Constrain(name).Equal());

                IList<Matrix> objects = q.Execute<Matrix>().ToList();

                foreach (var m in objects)
                {
                    odb.Delete(m);
                }
            }

            return true;
        }

        /// <summary>
        /// Returns every stored record, ordered by Factory and then by Name, under cmd
        /// "matrixGetAllList". An empty file still gives state "ok" and an empty Data array.
        /// </summary>
        public string GetAllList()
        {
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Team team = new Team()
            {
                Name = "MatrixSetting",
                cmd = "matrixGetAllList",
            };

            using (var odb = OdbFactory.Open(this.dbFileWithPath))
            {
                IQuery query = odb.Query<Matrix>();
                query.Descend("Factory").OrderAscending();
                query.Descend("Name").OrderAscending();
                IObjectSet<Matrix> objects = query.Execute<Matrix>();
                team.Data = new List<Matrix>();
                team.state = "ok";
                foreach (Matrix matrix in objects)
                {
                    team.Data.Add(matrix);
                }
            }

            return jss.Serialize(team);
        }

        /// <summary>
        /// Returns one record for each distinct Factory and Name pair. If the stored rows are
        /// (A,M1,in1), (A,M1,in2) and (B,M1,in1), Data holds one A/M1 row and one B/M1 row.
        /// </summary>
        public string GetAllNameList()
        {
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Team team = new Team()
            {
                Name = "MatrixSetting",
                cmd = "matrixonefactorylist",
            };

            using (var odb = OdbFactory.Open(this.dbFileWithPath))
            {
                IQuery query = odb.Query<Matrix>();
                query.Descend("Factory").OrderAscending();
                query.Descend("Name").OrderAscending();
                IObjectSet<Matrix> objects = query.Execute<Matrix>();
                List<string> nameList = new List<string>();
                team.Data = new List<Matrix>();
                team.state = "ok";
                foreach (Matrix matrix in objects)
                {
                    // The key joins factory and name with "@", for example "A@M1". Any later
                    // record with the same key is skipped, so the first record the query yields
                    // stands for the pair.
                    string one = matrix.Factory + "@" + matrix.Name;
                    if (!nameList.Contains(one))
                    {
                        team.Data.Add(matrix);
                        nameList.Add(one);
                    }
                }
            }

            return jss.Serialize(team);
        }

        /// <summary>
        /// Narrows to one factory and returns one record per distinct Name, ordered by Name. It
        /// uses the same cmd value as GetAllNameList and GetOneNameList.
        /// </summary>
        public string GetOneFactoryList(string factory)
        {
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Team team = new Team()
            {
                Name = "MatrixSetting",
                cmd = "matrixonefactorylist",
            };

            using (var odb = OdbFactory.Open(this.dbFileWithPath))
            {
                IQuery query = odb.Query<Matrix>();
                query.Descend("Factory").Constrain(factory).Equal();
                query.Descend("Name").OrderAscending();
                IObjectSet<Matrix> objects = query.Execute<Matrix>();
                List<string> nameList = new List<string>();

                team.Data = new List<Matrix>();
                team.state = "ok";
                foreach (Matrix matrix in objects)
                {
                    // Names alone are enough to tell records apart here, because the query has
                    // already fixed Factory.
                    if (!nameList.Contains(matrix.Name))
                    {
                        team.Data.Add(matrix);
                        nameList.Add(matrix.Name);
                    }
                }
            }

            return jss.Serialize(team);
        }

        /// <summary>
        /// Returns every record for one factory and name, one for each channel pair, with no
        /// removal of duplicates.
        /// </summary>
        public string GetOneNameList(string factory, string name)
        {
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Team team = new Team()
            {
                Name = "MatrixSetting",
                cmd = "matrixonefactorylist",
            };

            using (var odb = OdbFactory.Open(this.dbFileWithPath))
            {
                IQuery query = odb.Query<Matrix>();
                query.Descend("Factory").Constrain(factory).Equal().And(query.Descend("Name").Constrain(name).Equal());
                query.Descend("Name").OrderAscending();
                IObjectSet<Matrix> objects = query.Execute<Matrix>();
                team.Data = new List<Matrix>();
                team.state = "ok";
                foreach (Matrix matrix in objects)
                {
                    team.Data.Add(matrix);
                }
            }

            return jss.Serialize(team);
        }


        /// <summary>
        /// 获取控制列表
        /// </summary>
        public string GetMatrixList()
        {
            // Opens no database. The envelope always carries cmd "matrixlist", state "ok" and an
            // empty list of DBSetting.Setting.
            JavaScriptSerializer jss = new JavaScriptSerializer();
            Team team = new Team()
            {
                Name = " setting",
                cmd = "matrixlist",
            };

            team.Data = new List<DBSetting.Setting>();
            team.state = "ok";

            return jss.Serialize(team);
        }

        /// <summary>
        /// The persisted record type. JavaScriptSerializer writes all seven public properties into
        /// the JSON, including COM and Hz, which are kept as strings.
        /// </summary>
        public class Matrix : IMatrix
        {
            public string Factory { get; set; }
            public string Name { get; set; }
            public string ChannelInput { get; set; }
            public string ChannelOutput { get; set; }
            public string COM { get; set; }
            public string Hz { get; set; }
            public bool Controled { get; set; }
        }

        /// <summary>
        /// The contract Matrix implements. Add declares its new record with this type, and EditCom
        /// reads its query results as this type.
        /// </summary>
        public interface IMatrix
        {
            string Factory { get; set; }
            string Name { get; set; }
            string ChannelInput { get; set; }
            string ChannelOutput { get; set; }
            string COM { get; set; }
            string Hz { get; set; }
            bool Controled { get; set; }
        }
    }
}
