/*
 * Writes timestamped lines to a daily log file named after the calling assembly, and removes log
 * files created more than seven days ago. Init must run first to set the folder. A static mutex
 * serializes writers within this process.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace mdaTool
{
    public static class LogSystem
    {
        private static string logDir;
        private static Mutex mtx = new Mutex();

        public static void Init()
        {
            logDir = Util.MdaFolderPath + "log";
            if (!Directory.Exists(logDir))
            {
                Directory.CreateDirectory(logDir);
            }
            deleteDatedLog();
        }

        public static void writeLine(string msg)
        {
            // Adding the current date to the name starts a new file each day.
            string path = logDir + "\\" + Assembly.GetCallingAssembly().GetName().Name + DateTime.Now.ToString("-yyyy-MM-dd") + ".log";
            mtx.WaitOne();
            try
            {
                if (!File.Exists(path))
                {
                    File.Create(path).Close();

                    // Old logs are pruned whenever a new day's file is created, not only at Init.
                    deleteDatedLog();
                }

                msg = DateTime.Now.ToString("HH:mm:ss.fff ") + msg;
                using (StreamWriter sw = File.AppendText(path))
                {
                    sw.WriteLine(msg);
                }
            }
            finally
            {
                mtx.ReleaseMutex();
            }
        }

        private static void deleteDatedLog()
        {
            System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(logDir);
            foreach(FileInfo file in dir.GetFiles("*.log"))
            {
                FileInfo fi = new FileInfo(file.FullName);
                // A file's age is judged by its creation time against seven days before now.
                if (fi.CreationTime < DateTime.Now.AddDays(-7))
                {
                    fi.Delete();
                }
            }
        }
    }
}
