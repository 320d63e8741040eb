/*
 * Buffers log lines in memory, keyed by log name, and a timer flushes them into per-day files
 * under the Logging folder. Log and the flush share a lock on Queue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MoreLinq;
using CalvoMex.Data;

namespace CalvoMex.Debugging
{
	public static class UltimateSupremeOverlordLogger
	{
		public static List<KeyValuePair<string, string>> Queue = new List<KeyValuePair<string, string>>();

		/// <summary>
		/// The first flush runs after 5 seconds, then every 2 seconds.
		/// </summary>
		private static Timer FileWriteTimer = new Timer(WriteQueueToFile, null, 5000, 2000);

		private static void WriteQueueToFile(object state)
		{
			try
			{
				// Log adds under the same lock, so no entry arrives between the copy and the removal below.
				lock (Queue)
				while (Queue.Any())
				{
					var log = Queue.First().Key;
					// The name uses a two-digit year and zero-padded month and day, for example
					// "General_<yy>_03_05.log".
					var filename = log + "_" + DateTime.Now.Year.ToString().Substring(2) + "_" + DateTime.Now.Month.ToString().PadLeft(2, '0') + "_" +
					               DateTime.Now.Day.ToString().PadLeft(2, '0') + ".log";

					IEnumerable<string> strings = Queue.Where(k => k.Key == log).Select(k => k.Value);

					List<string> ActuallyWritten = new List<string>();
					strings.ForEach(s =>
						{
							// The timestamp records flush time, not the time Log was called.
							s += " - " +
							     DateTime.Now.Hour.ToString().PadLeft(2, '0') + ":" +
							     DateTime.Now.Minute.ToString().PadLeft(2, '0') + ":" +
							     DateTime.Now.Second.ToString().PadLeft(2, '0');

							ActuallyWritten.Add(s);
						}
					);

					// Entries are removed before the write, so a failed append drops them.
					Queue.RemoveAll(k => k.Key == log);

					try
					{
						File.AppendAllLines(Path.Combine(Settings.AppFullPath + @"\Logging", filename), ActuallyWritten);
					}
					catch
					{
					}
				}
			}
			catch
			{
			}
		}

		public static void Log(string stringToLog, string logFile = "General")
		{
			var pair = new KeyValuePair<string, string>(logFile, stringToLog);
			lock (Queue)
			{
				Queue.Add(pair);
			}
		}
	}
}
