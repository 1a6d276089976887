using System;
using System.IO;

namespace VALLEMEX.util
{
    /// <summary>
    /// Appends time-stamped messages to log.txt beside the program; the window's thread and the
    /// socket reader thread both write, so writes are serialised.
    /// </summary>
    class LogSave
    {
        private static readonly object fileLock = new object();
        private static readonly String logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt");

        public static void saveMsg(String msg)
        {
            lock (fileLock)
            {
                File.AppendAllText(logPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + msg + Environment.NewLine);
            }
        }
    }
}
