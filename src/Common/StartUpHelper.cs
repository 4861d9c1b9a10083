/*
 * Adds or removes a value named VWC, holding the executing assembly's path, under the machine-wide
 * Run key, so that Windows starts it when a user logs on.
 */
using System;
using Microsoft.Win32;
using System.Reflection;

namespace VWC.Common
{
    public static class StartUpHelper
    {
        /// <summary>
        /// 写入HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Run\上住，开机自动运行
        /// </summary>
        /// <param name="del">true写入，false删除</param>
        public static void RegStartRun(bool del = false)
        {
            string path = Assembly.GetExecutingAssembly().Location; //获取程序路径
            Console.WriteLine(path);
            RegistryKey rk = Registry.LocalMachine;  //获取注册表中计算机配置

            // CreateSubKey opens the key or creates it, and needs write access to
            // HKEY_LOCAL_MACHINE. It sits outside the try, so a failure here reaches the caller,
            // while write or delete errors are only logged.
            RegistryKey rk2 = rk.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"); //指定Run路径，这是开机时自动允许的的程序

            try
            {
                // Passing false to DeleteValue makes deleting a missing value do nothing instead
                // of throwing.
                if (!del)
                    rk2.SetValue("VWC", path); //在Run路径写入字符串
                else
                    rk2.DeleteValue("VWC", false);

                rk2.Close();
                rk.Close();
                Console.WriteLine("RegStartRun:{0}", "OK");
            }
            catch (Exception err)
            {
                Console.WriteLine("RegStartRun:{0}", err.Message);
            }
        }
    }
}
