/*
 * Appends log entries to one file per day under the configured logging path and echoes them to the
 * console. Log uses local time and can add the exception and its inner exception. Both
 * ThreadLogger overloads use UTC and report a task's exception. Every file write holds one shared
 * static lock, and failures while writing are swallowed.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using CalvoMex.Data;
using MoreLinq;

namespace CalvoMex.Debugging
{
	public class Logger
	{
		public static object LogLock = new Object();

		public static void Log(string message, LogType type = LogType.Info, Exception ex = null)
		{
			// A new file starts with each local calendar day, named yyyy-MM-dd.log.
			string file = Path.Combine(Settings.CalvoMexLoggingPath, DateTime.Now.ToString("yyyy-MM-dd") + ".log");

			var msg = "" + Environment.NewLine + String.Format("@{0}", DateTime.Now) +
				String.Format(" - {0} v{1} ", type.ToString(), Assembly.GetExecutingAssembly().GetName().Version) +
				message + Environment.NewLine;
			if (ex != null)
			{
				// An exception with no inner exception logs "NULL" on the second line.
				msg += String.Format(" - Exception Info: {0}", ex != null ? ex.ToString() : null) + Environment.NewLine +
					String.Format("Inner Exception: {0}", ex?.InnerException?.ToString() ?? "NULL") + Environment.NewLine;
			}
			// The shared lock keeps entries from different threads from interleaving in the file,
			// and the empty catch stops a failed write from reaching the caller.
			lock (LogLock)
			{
				try
				{
					Console.WriteLine(msg);
					File.AppendAllText(file, msg);
				}
				catch (Exception)
				{
				}
			}
		}

		public static void ThreadLogger(string message, LogType type, Task<object> task)
		{
			// This uses the UTC date, so near midnight its entries can go to a different day's
			// file than Log's.
			string file = Path.Combine(Settings.CalvoMexLoggingPath, DateTime.UtcNow.ToString("yyyy-MM-dd") + ".log");

			// Format index 3 is the UTC time and 4 the assembly version, and a task without an
			// exception logs "None".
			var msg = string.Format("{0} @ {3} - {1} v{4} - Exception Info: {2}" + Environment.NewLine, type.ToString(), message, task.Exception?.ToString() ?? "None", DateTime.UtcNow, Assembly.GetExecutingAssembly().GetName().Version);
			Console.WriteLine(msg);
			lock (LogLock)
			{
				try
				{
					File.AppendAllText(file, msg);
				}
				catch (Exception)
				{
				}
			}
		}

		public static void ThreadLogger(string message, string appName, LogType type, Task task)
		{
			string file = Path.Combine(Settings.CalvoMexLoggingPath, DateTime.UtcNow.ToString("yyyy-MM-dd") + ".log");

			var msg = string.Format("{0} @ {3} - {1} v{4} - Exception Info: {2}" + Environment.NewLine, type.ToString(), message, task.Exception?.ToString() ?? "None", DateTime.UtcNow, Assembly.GetExecutingAssembly().GetName().Version);
			Console.WriteLine(msg);
			lock (LogLock)
			{
				try
				{
					File.AppendAllText(file, msg);
				}
				catch (Exception)
				{
				}
			}
		}
	}

	public class ErrorEventArgs : EventArgs
	{
		public string ErrorMessage;
		public string FunctionName;
		public string ErrorTitle;
		public Exception Exception;
	}
}
