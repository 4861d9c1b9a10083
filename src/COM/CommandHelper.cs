/*
 * Parses a protocol file with three kinds of lines: the first is a format string, the second holds
 * the read, write and count mode codes, and the rest are comma-separated name/code pairs. It then
 * builds outgoing command strings from five-field requests. Codes are upper-cased and indexed back
 * to names; when several names share a code, the first name stays in commandNames and later names
 * point to it through commandNamesHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VWC.COM {
    public class CommandHelper {
        public string fileName;
        public string cmdFormat;
        //read cmd
        public string readMode;
        //write cmd
        public string writeMode;
        //read num of people cmd
        public string numMode;

        public Dictionary<string, string> commands = new Dictionary<string, string>();
        public Dictionary<string, string> commandNames = new Dictionary<string, string>();
        public Dictionary<string, string> commandNamesHelper = new Dictionary<string, string>();

        public CommandHelper(String file) {
            fileName = file;
            string[] strline;
            using (System.IO.StreamReader sr = new System.IO.StreamReader(fileName, Encoding.UTF8))
            {
                if (!sr.EndOfStream)
                    cmdFormat = sr.ReadLine();
                if (!sr.EndOfStream) {
                    // The mode line needs at least three comma-separated fields, or indexing
                    // throws during construction.
                    strline = sr.ReadLine().Split(new String[] { "," }, StringSplitOptions.None);
                    readMode = strline[0];
                    writeMode = strline[1];
                    numMode = strline[2];
                }
                while (!sr.EndOfStream) {
                    strline = sr.ReadLine().Split(new string[] { "," }, StringSplitOptions.None);
                    if (strline.Length > 1 ) {
                        strline[0] = strline[0].Trim(new char[] { '"' });
                        strline[1] = strline[1].Trim(new char[] { '"' }).ToUpper();
                        // A repeated name makes Add throw, which ends the load.
                        commands.Add(strline[0], strline[1]);
                        if (!commandNames.Keys.Contains(strline[1]))
                        {
                            commandNames.Add(strline[1], strline[0]);
                        }
                        else {//has another  command with same name
                            // Links the later name to the first name that has the same code: if
                            // names a and b both have code 10, commandNames holds 10 to a and
                            // commandNamesHelper holds b to a.
                            commandNamesHelper.Add(strline[0], commandNames[strline[1]]);
                        }
                    }
                }
            }
        }

        public void Run(byte[] command) {
            // Only writes the frame length and its bytes as hyphenated hex to the console.
            Console.WriteLine("{0} {1}", command.Length, BitConverter.ToString(command));
        } 
        
        //new format command
        public string getCommand(string cmd) {
            // A request needs exactly five fields: a mode letter R, W or N (any other value passes
            // through unchanged), two values, a command name looked up in commands, and a last
            // value. Any other field count returns numMode, and an unknown name throws.
            string[] sc = cmd.Split(new string[]{","},StringSplitOptions.None);
            if (sc.Length !=5)
                return numMode;
            switch (sc[0])
            {
                case "R":
                    sc[0] = readMode; break;
                case "W":
                    sc[0] = writeMode; break;
                case "N":
                    sc[0] = numMode; break;
                default:
                    break;
            }
            return String.Format(cmdFormat, sc[0], sc[1], sc[2], commands[sc[3]], sc[4]);
        }

        public string getCmdName(string cmdCode)
        {
            if (commandNames.Keys.Contains(cmdCode))
                return commandNames[cmdCode];
            return null;
        }
        public string getCmdNameByName(string cmdName)
        {
            if (commandNamesHelper.Keys.Contains(cmdName))
                return commandNamesHelper[cmdName];
            return null;
        }
    }
}
