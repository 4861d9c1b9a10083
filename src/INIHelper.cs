/*
 * Keeps a flat key=value text file in a dictionary. The constructor loads the file once, GetVal
 * reads from memory, and every SetVal rewrites the whole file from the dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

public class INIHelper
{
    private string fileName = null; //INI文件名  
    private Dictionary<string, string> dic = new Dictionary<string, string>();

    //构造方法  
    public INIHelper(string file)
    {
        fileName = file;
        Read();
    }

    private void Read()
    {
        dic.Clear();
        using (StreamReader reader = new StreamReader(fileName, Encoding.Default))
        {
            string s = "";
            string[] arr = null;
            while (!reader.EndOfStream)
            {

                s = reader.ReadLine();
                // Given "a = b = c", the key is "a" and the value is "b", and the rest is dropped.
                // Lines with no '=' are skipped, such as section headers, and Save does not write
                // them back.
                arr = s.Split('=');

                if (arr.Length > 1)
                {
                    // A repeated key makes Add throw ArgumentException and stops the load.
                    dic.Add(arr[0].Trim(), arr[1].Trim());
                }
            }
        }
    }

    private void Save()
    {
        using (StreamWriter writer = new StreamWriter(fileName, false, Encoding.Default))
        {
            foreach (string k in dic.Keys)
            {
                writer.WriteLine("{0}={1}", k, dic[k]);
            }
        }
    }

    public object GetVal(string key)
    {
        // A key that is not present throws KeyNotFoundException.
        return dic[key];
    }

    public void SetVal(string key, string val)
    {
        if (dic.ContainsKey(key))
        {
            dic[key] = val;
        }
        else
        {
            dic.Add(key, val);
        }

        Save();
    }
}
