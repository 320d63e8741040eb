/*
 * Times labelled code sections with stopwatches held in two parallel static lists that are kept in
 * step by index, without locking.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace CalvoMex.Debugging
{
	public class PerformanceGauge
	{
		private static readonly List<Stopwatch> Timers = new List<Stopwatch>();
		private static readonly List<string> TimerText = new List<string>();

		public static void Start(string text)
		{
			var timer = new Stopwatch();
			Timers.Add(timer);
			TimerText.Add(text);
			timer.Start();
		}

		/// <summary>
		/// The text must match a label that was started and not yet stopped. With duplicate labels,
		/// the earliest one is stopped first; its elapsed time is printed to the console and both
		/// entries are removed.
		/// </summary>
		public static void Stop(string text)
		{
			var index = TimerText.IndexOf(text);
			Timers[index].Stop();
			Console.WriteLine("{0}: {1}", TimerText[index], Timers[index].Elapsed);
			Timers.RemoveAt(index);
			TimerText.RemoveAt(index);
		}
	}
}
