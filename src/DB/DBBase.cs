/*
 * Base for each single-file store: the subclass names the file, which is resolved against the
 * current working directory, and the constructor seeds it once through OnCreateDB when it is
 * missing.
 */
using System;
using System.IO;
using NDatabase;

namespace VWC.DB
{
    /// <summary>
    /// 数据库文件基类：文件放在工作目录，第一次创建时由 OnCreateDB 写入默认数据
    /// </summary>
    public abstract class DBBase
    {
        public abstract string getDBFile();

        public string dbFileWithPath
        {
            get { return Path.Combine(Environment.CurrentDirectory, getDBFile()); }
        }

        public DBBase()
        {
            if (!File.Exists(dbFileWithPath))
            {
                OnCreateDB();
            }
        }

        public virtual void OnCreateDB()
        {
            using (OdbFactory.Open(dbFileWithPath))
            {
            }
        }
    }
}
