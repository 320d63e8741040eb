/*
 * Audit's log: each entry is one CSV line (time, type, message, exception) appended to today's
 * EZAnythingLog.CSV in the Logging folder under Settings.AppFullPath, the file the crash handler
 * gathers into its bundle. A failed write is dropped so that logging never stops the caller.
 */
using System;
using System.IO;
using CalvoMex.Data;

namespace Audit.Data
{
    public enum LogType
    {
        Debug,
        Info,
        Warning,
        Error,
        Fatal,
        Exception
    }

    public static class Logger
    {
        private static readonly object LogLock = new object();

        public static void Log(string message, LogType type, Exception ex = null)
        {
            var line = string.Join(",", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), type, Quote(message),
                Quote(ex?.ToString() ?? ""));
            lock (LogLock)
            {
                try
                {
                    Console.WriteLine(line);
                    var folder = Path.Combine(Settings.AppFullPath, "Logging");
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd") + " EZAnythingLog.CSV"),
                        line + Environment.NewLine);
                }
                catch (Exception)
                {
                }
            }
        }

        private static string Quote(string text)
        {
            return "\"" + (text ?? "").Replace("\"", "\"\"") + "\"";
        }
    }
}
