/*
 * Checks the logging, text and timer helpers by driving them directly and asserting on what they
 * produce. Logging keeps its writers in static state across calls, so the logging tests register
 * StringWriters or files as named outputs, write entries at several levels, and then read back
 * what each writer received. The text tests pin down natural filename ordering and line splitting,
 * and the timer test compares the timer with the thread's sleep time and with the system clock.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Seltalia.Util.IO;
using Seltalia.Util.LogSystem;
using Seltalia.Util.Text;
using Xunit;
using Timer = Seltalia.Util.Timer;

namespace Tests
{
	/// <summary>
	/// xUnit creates a new instance for each test and disposes it afterwards, so the Close in
	/// Dispose clears the static writer list before the next logging test starts.
	/// </summary>
	public class LoggingTests : IDisposable
	{
		public void Dispose()
		{
			Logging.Close();
		}

		[Fact]
		public void EntriesReachNamedWritersThatTheirLevelLetsThrough()
		{
			var errors = new StringWriter();
			var all = new StringWriter();
			var replaced = new StringWriter();
			Logging.AddOutWriter("errors", errors, LogLevel.Error);
			// Adding a writer under a name that is already registered replaces the earlier one, so
			// the 'replaced' writer must stay empty even though its Debug level would let
			// everything through.
			Logging.AddOutWriter("all", replaced, LogLevel.Debug);
			Logging.AddOutWriter("all", all, LogLevel.Info);
			Logging.AddOutWriter("none", TextWriter.Null, LogLevel.None);

			// A null format argument is expected to print as nothing, which gives "started 1 of "
			// followed by the end of the entry.
			Logging.Info("started {0} of {1}", 1, null);
			// A message with no arguments must be written as it stands, with no format pass, so
			// the braces survive.
			Logging.Error("braces {kept}");
			Logging.Error(new InvalidOperationException("failed {0}"));

			Assert.Equal("", replaced.ToString());
			Assert.Contains("INFO  started 1 of ", all.ToString());
			Assert.DoesNotContain("started", errors.ToString());
			Assert.Contains("ERROR braces {kept}", errors.ToString());
			Assert.Contains("InvalidOperationException: failed {0}", errors.ToString());
		}

		[Fact]
		public void CloseDropsTheWritersAndLaterEntriesGoNowhere()
		{
			var writer = new StringWriter();
			Logging.AddOutWriter("file", writer, LogLevel.Debug);
			Logging.Close();

			Logging.Info("after close");

			Assert.Equal("", writer.ToString());
			// Close is expected to dispose each registered writer as well as drop it, which is why
			// writing to the StringWriter afterwards throws.
			Assert.Throws<ObjectDisposedException>(() => writer.Write("x"));
		}

		[Fact]
		public void ABusyFileFailsTheEntryWithIOException()
		{
			string path = Path.GetTempFileName();
			// The temp file already exists, and holding it with FileShare.None makes any other
			// open fail until this using block ends.
			using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
			{
				Logging.AddOutWriter("file", new LazyStreamWriter(path), LogLevel.Info);
				// The lazy writer only opens the file when the first entry arrives, so the sharing
				// failure appears here as an IOException from Logging.Info.
				Assert.Throws<IOException>(() => Logging.Info("Hello"));
			}
			File.Delete(path);
		}

		[Fact]
		public void LazyStreamWriterOpensTheFileAtItsFirstWrite()
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
			using (var writer = new LazyStreamWriter(path))
			{
				Assert.False(File.Exists(path));
				writer.WriteLine("first line");
			}
			// Disposing the writer at the end of the using block flushes the line, which is why
			// the file is read only after the block.
			Assert.Equal("first line" + Environment.NewLine, File.ReadAllText(path));
			File.Delete(path);
		}

		[Fact]
		public void ThreadLogEntriesAndFailedAssertionsReachTheWriters()
		{
			var writer = new StringWriter();
			Logging.AddOutWriter("all", writer, LogLevel.Debug);
			ThreadLog log = Logging.ThreadLog;

			log.Debug("debug {0}", 1);
			log.Info("info {0} {1}", 1, 2);
			log.Warn("warn {0} {1} {2} {3} {4}", 1, 2, 3, 4, 5);
			log.Error("error {0} {1} {2}", 1, 2, 3);
			log.Assert(true, "holds {0}", 1);
			log.Assert(false, "broken {0}", 2);
			log.Fail("failed {0} {1}", 3, 4);

			// Every entry starts with a prefix ending in "] "; cutting just past it leaves the
			// level, padded to five characters, and the message.
			string[] lines = TextUtil30.SplitAtLineBreaks(writer.ToString().TrimEnd());
			// Assert(true) writes nothing, while Assert(false) and Fail are both logged at ERROR,
			// which makes six lines from seven calls.
			Assert.Equal(new[] { "DEBUG debug 1", "INFO  info 1 2", "WARN  warn 1 2 3 4 5", "ERROR error 1 2 3", "ERROR broken 2", "ERROR failed 3 4" },
				lines.Select(l => l.Substring(l.IndexOf("] ") + 2)).ToArray());
		}
	}

	public class TextUtil30Tests
	{
		[Fact]
		public void NaturalFilenameComparisonComparesDigitRunsByValue()
		{
			string[] names = { "img_15.png", "img_2.png", "img_1.png" };
			Array.Sort(names, TextUtil30.NaturalFilenameComparison);
			Assert.Equal(new[] { "img_1.png", "img_2.png", "img_15.png" }, names);

			// The names differ at a space against a letter, and the space must sort first in both
			// argument orders.
			Assert.True(TextUtil30.NaturalFilenameComparison("x 5", "xa") < 0);
			Assert.True(TextUtil30.NaturalFilenameComparison("xa", "x 5") > 0);
		}

		[Fact]
		public void SplitAtLineBreaksSplitsAtCrLfAndCrLfPairs()
		{
			Assert.Equal(new[] { "First line", "Second line" }, TextUtil30.SplitAtLineBreaks("First line\nSecond line"));
			// "\n\r" counts as two separate breaks with an empty line between them, whereas "\r\n"
			// in the next case counts as one.
			Assert.Equal(new[] { "First line", "", "Second line" }, TextUtil30.SplitAtLineBreaks("First line\n\rSecond line"));
			Assert.Equal(new[] { "a", "b", "c" }, TextUtil30.SplitAtLineBreaks("a\r\nb\rc"));
			Assert.Empty(TextUtil30.SplitAtLineBreaks(null));
		}
	}

	public class TimerTests
	{
		[Fact]
		public void ElapsedTimeAndSystemTimeAreSensible()
		{
			var timer = new Timer();
			Thread.Sleep(50);
			// The upper bound is wide so that a slow machine does not fail the test; only the
			// lower bound of 50 from the sleep is strict.
			Assert.InRange(timer.GetElapsed(), 50, 5000);

			Timer.FILETIME fileTime;
			Timer.GetSystemTimeAsFileTime(out fileTime);
			// FILETIME splits one 64-bit count into two 32-bit halves; shifting the high half up
			// and ORing in the low half rebuilds the count, which can then be compared with
			// ToFileTimeUtc within one second.
			long ticks = ((long) fileTime.dwHighDateTime << 32) | fileTime.dwLowDateTime;
			Assert.InRange(ticks - DateTime.UtcNow.ToFileTimeUtc(), -TimeSpan.TicksPerSecond, TimeSpan.TicksPerSecond);
		}
	}
}
