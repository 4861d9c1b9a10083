/*
 * Reads a file of colon-separated key/value lines into a dictionary. It then builds command
 * strings by putting the given parameters into the format stored for a key; a key that is not in
 * the file yields an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VWC.COM {
    public class CommandBase {
        public string fileName;
        public string cmdFormat;

        public Dictionary<string, string> commands = new Dictionary<string, string>();

        public CommandBase() { }

        public CommandBase(String file) {
            fileName = file;

            using (System.IO.StreamReader sr = new System.IO.StreamReader(fileName, Encoding.UTF8)) {
                string[] strs;
                while (!sr.EndOfStream) {
                    // Lines without a colon are skipped, only the first two parts are kept, and a
                    // repeated key makes Add throw.
                    strs = sr.ReadLine().Split(new string[] { ":" }, StringSplitOptions.None);
                    if (strs.Length > 1) {
                        commands.Add(strs[0].Trim(new char[] {'"'}), strs[1].Trim(new char[] { '"' }));
                    }
                }
            }
        }

        public void Run(Byte[] command) { 
        
        } 
        
        public String getCommand(String cmd, params String[] paras) {
            if (commands.Keys.Contains(cmd)) {
                return String.Format(commands[cmd], paras);
            }
            return "";
        }

        public String getCommand(String cmd, String paras) {
            // The parameter string is split on commas, so "1,2" fills {0} and {1} of the stored
            // format.
            String[] ps = paras.Split(new String[] { "," }, StringSplitOptions.None);
            if (commands.Keys.Contains(cmd)) {
                return String.Format(commands[cmd], ps);
            }
            return "";
        }
    }
}
