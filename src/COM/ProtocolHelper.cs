/*
 * Lists the protocol files found in a folder. The constructor adds one empty dictionary per
 * *.protocol file, keyed by the file name without its extension. GetList returns those names as
 * JSON inside a Team whose name, state and cmd are fixed.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace VWC.COM
{
    public class ProtocolHelper
    {

        private Dictionary<string, Dictionary<string, string>> matrixs = new Dictionary<string, Dictionary<string, string>>();
        public ProtocolHelper(string path)
        {
            foreach (string file in Directory.GetFiles(path, "*.protocol"))
            {
                Dictionary<string, string> lst = new Dictionary<string, string>();
                matrixs.Add(Path.GetFileNameWithoutExtension(file), lst);
            }
        }
        public string GetList()
        {
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            VWC.DB.Team team = new VWC.DB.Team();
            team.Name = "protocol";
            team.state = "ok";
            team.cmd = "protocollist";
            team.Data = matrixs.Keys.ToArray<string>();
            
            string lst = serializer.Serialize(team);
            return lst;
        }
    }
}
