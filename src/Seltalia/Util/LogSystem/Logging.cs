using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Seltalia.Util.LogSystem
{
	/// <summary>
	/// Process-wide (per application domain) log. Entries go to the named writers, each of which
	/// takes the entries that its level lets through. The static methods log through the calling
	/// thread's InternalThreadLog, as its ThreadLog does.
	/// </summary>
	public static class Logging
	{
		private const String CONSOLE_WRITER_NAME = "console";

		private class OutWriter
		{
			public String Name;
			public TextWriter Writer;
			public LogLevel Level;
		}

		/// <summary>
		/// The writers in the order they were added; a writer added again under its name keeps its place.
		/// </summary>
		private static readonly List<OutWriter> writers = new List<OutWriter>();

		[ThreadStatic]
		private static InternalThreadLog internalThreadLog;

		[ThreadStatic]
		private static ThreadLog threadLog;

		/// <summary>
		/// Flushes the writers after each entry.
		/// </summary>
		public static Boolean AutoFlush { get; set; }

		/// <summary>
		/// The calling thread's log.
		/// </summary>
		public static ThreadLog ThreadLog
		{
			get { return threadLog ?? (threadLog = new ThreadLog(Current)); }
		}

		private static InternalThreadLog Current
		{
			get { return internalThreadLog ?? (internalThreadLog = new InternalThreadLog()); }
		}

		/// <summary>
		/// Registers the writer under the name, replacing the one already there.
		/// </summary>
		public static void AddOutWriter(String name, TextWriter writer, LogLevel level)
		{
			lock (writers)
			{
				OutWriter outWriter = writers.Find(w => w.Name == name);
				if (outWriter == null)
					writers.Add(new OutWriter { Name = name, Writer = writer, Level = level });
				else
				{
					outWriter.Writer = writer;
					outWriter.Level = level;
				}
			}
		}

		/// <summary>
		/// Adds the console as a writer of all entries, once.
		/// </summary>
		public static void AddConsoleOutWriter()
		{
			lock (writers)
			{
				if (!writers.Exists(w => w.Name == CONSOLE_WRITER_NAME))
					AddOutWriter(CONSOLE_WRITER_NAME, Console.Out, LogLevel.Debug);
			}
		}

		/// <summary>
		/// Flushes, closes and drops the writers. The console is flushed, not closed.
		/// </summary>
		public static void Close()
		{
			lock (writers)
			{
				foreach (OutWriter outWriter in writers)
				{
					outWriter.Writer.Flush();
					if (outWriter.Name != CONSOLE_WRITER_NAME)
						outWriter.Writer.Close();
				}
				writers.Clear();
			}
		}

		// The overloads with arguments hand them on as an array, so a null argument is formatted too.
		public static void Info(String message)
		{
			Current.Log(LogLevel.Info, message, null, null, null, null, null);
		}

		public static void Info(String message, Object param1)
		{
			Current.Log(LogLevel.Info, message, null, null, null, null, new Object[] { param1 });
		}

		public static void Info(String message, Object param1, Object param2)
		{
			Current.Log(LogLevel.Info, message, null, null, null, null, new Object[] { param1, param2 });
		}

		public static void Info(String message, Object param1, Object param2, Object param3)
		{
			Current.Log(LogLevel.Info, message, null, null, null, null, new Object[] { param1, param2, param3 });
		}

		public static void Error(Exception exception)
		{
			Current.Log(LogLevel.Error, "{0}", null, null, null, null, new Object[] { exception });
		}

		public static void Error(String message)
		{
			Current.Log(LogLevel.Error, message, null, null, null, null, null);
		}

		public static void Error(String message, Object param1)
		{
			Current.Log(LogLevel.Error, message, null, null, null, null, new Object[] { param1 });
		}

		/// <summary>
		/// One thread's backing log: makes the entries and hands them to the writers.
		/// </summary>
		internal class InternalThreadLog
		{
			private readonly String threadName;

			internal InternalThreadLog()
			{
				Thread thread = Thread.CurrentThread;
				threadName = thread.Name ?? thread.ManagedThreadId.ToString();
			}

			/// <summary>
			/// Makes one entry. The message is formatted with the array when it holds arguments, else
			/// with the four slots; a message without arguments is written as it is. An IOException
			/// from a writer reaches the caller.
			/// </summary>
			internal void Log(LogLevel level, String message, Object param1, Object param2, Object param3, Object param4, Object[] parameters)
			{
				String text = parameters != null && parameters.Length > 0 ? String.Format(message, parameters)
					: param1 == null && param2 == null && param3 == null && param4 == null ? message
					: String.Format(message, param1, param2, param3, param4);
				String entry = String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2,-5} {3}",
					DateTime.Now, threadName, level.ToString().ToUpperInvariant(), text);

				lock (writers)
				{
					foreach (OutWriter outWriter in writers)
					{
						if (level == LogLevel.None || level > outWriter.Level)
							continue;
						outWriter.Writer.WriteLine(entry);
						if (AutoFlush)
							outWriter.Writer.Flush();
					}
				}
			}
		}
	}
}
