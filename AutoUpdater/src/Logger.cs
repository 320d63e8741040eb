/*
 * Appends one formatted entry per call to a log file named from a fixed base path plus the current
 * date, so each day gets its own file; write errors are discarded.
 */
using System;
using System.IO;

namespace AutoUpdater
{
    public enum LogType { Debug, Info, Warning, Error, Fatal }

    public class Logger
    {
        private static readonly string basePath = @"C:\Users\Public\Documents\CalvoMex\updater_";

        public static void Log(string message, LogType type, string softwareName, Exception ex = null)
        {
            // In the date part the day comes before the month, and the month has no leading zero.
            string filePath = Path.Combine($"{basePath + DateTime.Now.ToString("yyyy-dd-M")}.log");

            string logMessage = string.Format("{4}: {0} @ {3} - {1} - Exception Info: {2}{5}", type, message, ex != null ? ex.ToString() : "None", DateTime.Now, softwareName, Environment.NewLine);
            try
            {
                File.AppendAllText(filePath, logMessage);
            }
            catch(Exception)
            {
            }
        }
    }
}
