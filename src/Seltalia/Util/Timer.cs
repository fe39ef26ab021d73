using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Seltalia.Util
{
	public class Timer
	{
		/// <summary>
		/// Counter ticks per second, read once for the process in the static constructor.
		/// </summary>
		private static long frequency;

		private long first;
		private long lastMs;
		private long lastUs;

		/// <summary>
		/// Timer constructor
		/// </summary>
		/// <returns></returns>
		public Timer()
		{
			QueryPerformanceCounter(out first);
			lastMs = 0;
		}

		/// <summary>
		/// Timer static constructor (called only once)
		/// </summary>
		static Timer()
		{
			QueryPerformanceFrequency(out frequency);
		}

		/// <summary>
		/// Get performance time in milliseconds
		/// </summary>
		/// <returns>Performance time in milliseconds</returns>
		static public long Milliseconds
		{
			get
			{
				long current;
				QueryPerformanceCounter(out current);
				// The counter scaled to ms from an arbitrary origin. Only the difference between
				// two reads means anything.
				return current * 1000 / frequency;
			}
		}

		/// <summary>
		/// Get the number of milliseconds since the last time this method
		/// was called on this instance or since the timer was creted.
		/// </summary>
		/// <returns>milli seconds</returns>
		public long GetElapsed()
		{
			long value;
			QueryPerformanceCounter(out value);
			// Elapsed time is the total since construction minus the last total, so truncation
			// does not add up over calls. At 10,000,000 ticks/s, totals of 25,000 and 35,000 ticks
			// give 2 ms and then 3 − 2 = 1 ms.
			long ms = 1000 * (value - first) / frequency;
			// calculate the elapsed ms
			long elapsed = ms - lastMs;
			// remember the last time
			lastMs = ms;
			// return the number of ms that has elapsed since the last call
			return elapsed;
		}

		/// <summary>
		/// Get the number of microseconds since the last time this method
		/// was called on this instance or since the timer was creted.
		/// </summary>
		/// <returns>micro seconds</returns>
		public long GetElapsedMicroSeconds()
		{
			long value;
			QueryPerformanceCounter(out value);
			long us = 1000000 * (value - first) / frequency;
			// calculate the elapsed microseconds
			long elapsed = us - lastUs;
			// remember the last time
			lastUs = us;
			// return the number of microseconds that has elapsed since the last call
			return elapsed;
		}

		/// <summary>
		/// Get performance counter value
		/// </summary>
		/// <param name="perfcount"></param>
		/// <returns>Performance counter value</returns>
		[DllImport("Kernel32.dll", EntryPoint = "QueryPerformanceCounter"), SuppressUnmanagedCodeSecurity]
		public static extern Boolean QueryPerformanceCounter(out long perfcount);

		/// <summary>
		/// Get performance frequency
		/// </summary>
		/// <param name="freq">frequency</param>
		/// <returns>true if frequency supported</returns>
		[DllImport("Kernel32.dll", EntryPoint = "QueryPerformanceFrequency"), SuppressUnmanagedCodeSecurity]
		private static extern Boolean QueryPerformanceFrequency(out long freq);

		/// <summary>
		/// Matches the native two-halves layout. The 64-bit value is (high &lt;&lt; 32) | low.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct FILETIME
		{
			public UInt32 dwLowDateTime;
			public UInt32 dwHighDateTime;
		}

		[DllImport("kernel32.dll")]
		public static extern void GetSystemTimeAsFileTime(out FILETIME lpSystemTimeAsFileTime);
	}
}
