/*
 * Appends timestamped lines to one of two log files; one lock serialises writes from all threads
 * of this process, and each write creates the log folder if it is missing.
 */
using System;
using System.IO;

namespace RenreVia.Utility
{
    /// <summary>
    /// Appends dated lines to the logs under CommonApplicationData/RenreVia/Log.
    /// </summary>
    public static class LogService
    {
        private static readonly object locker = new object();

        public static void HttpRequest(string text)
        {
            Write("http.log", text);
        }

        public static void PageLog(string text)
        {
            Write("page.log", text);
        }

        private static void Write(string fileName, string text)
        {
            string folder = Path.Combine(DriverUtil.PragramData_RenreVia, "Log");
            lock (locker)
            {
                FileAccessHelper.CreateDirectory(folder);
                // DateTime.Now is local time; File.AppendAllText creates the file when absent and
                // writes UTF-8.
                File.AppendAllText(Path.Combine(folder, fileName), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + text + Environment.NewLine);
            }
        }
    }
}
