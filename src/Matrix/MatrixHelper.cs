/*
 * Loads every *.matrix file in a folder into its own dictionary, keyed by the file name without
 * extension. Both list methods serialise the same array of those names as JSON; they differ only
 * in the cmd field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace VWC.Matrix
{
    public class MatrixHelper
    {
        private Dictionary<string, Dictionary<string, string>> matrixs = new Dictionary<string, Dictionary<string, string>>();

        public MatrixHelper(string path)
        {
            foreach (string item in Directory.GetFiles(path, "*.matrix"))
            {
                Dictionary<string, string> lg = new Dictionary<string, string>();

                using (StreamReader sr = new StreamReader(item, Encoding.UTF8))
                {
                    while (!sr.EndOfStream)
                    {
                        // Splits on plain commas, and Trim('"') removes quotes only at the ends of
                        // each field. For example, "a","b","c" gives key a and value b, and the
                        // third field is dropped.
                        string[] line = sr.ReadLine().Split(new string[] { "," }, StringSplitOptions.None);

                        // A line without a comma maps its text to itself. A blank line adds the
                        // key "", so a second blank line, or any repeated key, makes Add throw
                        // ArgumentException out of the constructor.
                        if (line.Length < 2)
                        {
                            line[0] = line[0].Trim('"');
                            lg.Add(line[0], line[0]);
                        }
                        else
                        {
                            lg.Add(line[0].Trim('"'), line[1].Trim('"'));
                        }
                    }

                    matrixs.Add(Path.GetFileNameWithoutExtension(item), lg);
                }
            }
        }


        public string  GetList()
        {

            System.Web.Script.Serialization.JavaScriptSerializer oSerializer =
        new System.Web.Script.Serialization.JavaScriptSerializer();

            var team = new VWC.DB.Team() { Name = "matrix", state = "ok",cmd="matrixlist" };
            team.Data  = matrixs.Keys.ToArray();
     

            var result = oSerializer.Serialize(team);


            return result;
        }

        public string GetFactoryList()
        {

            System.Web.Script.Serialization.JavaScriptSerializer oSerializer =
        new System.Web.Script.Serialization.JavaScriptSerializer();

            var team = new VWC.DB.Team() { Name = "matrix", state = "ok", cmd = "matrixfactorylist" };
            team.Data = matrixs.Keys.ToArray();


            var result = oSerializer.Serialize(team);


            return result;
        }
    }
}
