/*
 * Each call appends one timestamped line to a daily log file in a Logs folder beside the
 * executable, and the folder is created when it is absent.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace BridaVio.Utils
{
    public static class Log
    {
        private static string path = Application.StartupPath + "/Logs";


        /// <summary>
        /// 写入日志
        /// </summary>
        /// <param name="className">类名</param>
        /// <param name="content">日志内容</param>
        /// <param name="isError">是否是错误。默认：true</param>
        public static void WriteLog(string className, string content, bool isError = true)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            // The millisecond timestamp goes on the line, while only the date part names the file,
            // so all entries from one day share a file.
            string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            string file = path + "/" + DateTime.Now.ToString("yyyy-MM-dd") + ".log";
            StreamWriter sw = File.AppendText(file);
            // Each line holds the time, then " ERROR " when isError is true (the default) or a
            // single space otherwise, then the class name, " : " and the content.
            string str = time + (isError ? " ERROR " : " ") + className + " : " + content;
            sw.WriteLine(str);
            sw.Close();
        }
    }
}
