using System;
using System.Diagnostics;

namespace Seltalia.Util.LogSystem
{
	/// <summary>
	/// Per-thread front end for logging. Every method forwards to InternalThreadLog.Log with a
	/// level, a message, four fixed argument slots and an optional array, and passes null for the
	/// unused slots.
	/// </summary>
	public class ThreadLog
	{
		/// <summary>
		/// Receives every call. This class adds no formatting or level filtering of its own.
		/// </summary>
		private Logging.InternalThreadLog internalThreadLog;

		/// <summary>
		/// Internal, so instances are created only inside this assembly, which supplies the backing
		/// log.
		/// </summary>
		internal ThreadLog(Logging.InternalThreadLog internalThreadLog)
		{
			// Must not be null, since every method dereferences it without a check.
			this.internalThreadLog = internalThreadLog;
		}

		#region Normal logging methods
		/// <overloads>Log a debug loggin message.</overloads>
		/// <summary>
		/// Log a debug loggin message. 
		/// </summary>
		/// <param name="message">The message to log.</param>
		[Conditional("LOGLEVEL_DEBUG"), Conditional("DEBUG")]
		public void Debug(String message)
		{
			// Calls to the Debug overloads are removed at compile time, along with the evaluation
			// of their arguments, unless the calling code defines LOGLEVEL_DEBUG or DEBUG. Keep
			// side effects out of the arguments.
			internalThreadLog.Log(LogLevel.Debug, message, null, null, null, null, null);
		}

		/// <summary>
		/// Log a debug loggin message.
		/// </summary>
		/// <example>log.Debug("My parameter is {0}", myParam);</example>
		/// <param name="message">The format string which specifies the message.</param>
		/// <param name="param1">The first parameter to embed into the message.</param>
		[Conditional("LOGLEVEL_DEBUG"), Conditional("DEBUG")]
		public void Debug(String message, Object param1)
		{
			// The fixed overloads for one to four arguments let common calls skip allocating a
			// params array.
			internalThreadLog.Log(LogLevel.Debug, message, param1, null, null, null, null);
		}

		/// <summary>
		/// Log a debug loggin message.
		/// </summary>
		/// <example>log.Debug("My parameter is {0} and my other parameters were {1}", myFirstParam, mySecondParam);</example>
		/// <param name="message">The format string which specifies the message.</param>
		/// <param name="param1">The first parameter to embed into the message.</param>
		/// <param name="param2">The second parameter to embed into the message.</param>
		[Conditional("LOGLEVEL_DEBUG"), Conditional("DEBUG")]
		public void Debug(String message, Object param1, Object param2)
		{
			internalThreadLog.Log(LogLevel.Debug, message, param1, param2, null, null, null);
		}

		/// <summary>
		/// Log a debug loggin message.
		/// </summary>
		/// <param name="message">The format string which specifies the message to log.</param>
		/// <param name="param1">The first parameter to embed into the message.</param>
		/// <param name="param2">The second parameter to embed into the message.</param>
		/// <param name="param3">The thrid parameter to embed into the message.</param>
		[Conditional("LOGLEVEL_DEBUG"), Conditional("DEBUG")]
		public void Debug(String message, Object param1, Object param2, Object param3)
		{
			internalThreadLog.Log(LogLevel.Debug, message, param1, param2, param3, null, null);
		}

		/// <summary>
		/// Log a debug loggin message.
		/// </summary>
		/// <param name="message">The format string which specifies the message to log.</param>
		/// <param name="param1">The first parameter to embed into the message.</param>
		/// <param name="param2">The second parameter to embed into the message.</param>
		/// <param name="param3">The thrid parameter to embed into the message.</param>
		/// <param name="param4">The fourth parameter to embed into the message.</param>
		[Conditional("LOGLEVEL_DEBUG"), Conditional("DEBUG")]
		public void Debug(String message, Object param1, Object param2, Object param3, Object param4)
		{
			internalThreadLog.Log(LogLevel.Debug, message, param1, param2, param3, param4, null);
		}

		/// <summary>
		/// Log a debug loggin message.
		/// </summary>
		/// <param name="message">The format string which specifies the message to log.</param>
		/// <param name="parameters">A set of parameters to embed into the message.</param>
		[Conditional("LOGLEVEL_DEBUG"), Conditional("DEBUG")]
		public void Debug(String message, params Object[] parameters)
		{
			// Arguments go only into the array slot and the four single slots stay null. Calls
			// with five or more arguments land here.
			internalThreadLog.Log(LogLevel.Debug, message, null, null, null, null, parameters);
		}

		/// <overloads>Log a info level log message.</overloads>
		/// <summary>
		/// Log a info level log message.
		/// </summary>
		/// <param name="message">The message to log.</param>
		[Conditional("LOGLEVEL_INFO"), Conditional("LOGLEVEL_DEBUG"), Conditional("DEBUG")]
		public void Info(String message)
		{
			// Info calls survive compilation when the caller defines LOGLEVEL_INFO, LOGLEVEL_DEBUG
			// or DEBUG, so a debug build keeps both Debug and Info.
			internalThreadLog.Log(LogLevel.Info, message, null, null, null, null, null);
		}

		/// <summary>
		/// Log a info level log message.
		/// </summary>
		/// <param name="message">The format string which specifies the message to log.</param>
		/// <param name="param1">The first parameter to embed into the message.</param>
		[Conditional("LOGLEVEL_INFO"), Conditional("LOGLEVEL_DEBUG"), Conditional("DEBUG")]
		public void Info(String message, Object param1)
		{
			internalThreadLog.Log(LogLevel.Info, message, param1, null, null, null, null);
		}

		/// <summary>
		/// Log a info level log message.
		/// </summary>
		/// <param name="message">The format string which specifies the message to log.</param>
		/// <param name="param1">The first parameter to embed into the message.</param>
		/// <param name="param2">The second parameter to embed into the message.</param>
		[Conditional("LOGLEVEL_INFO"), Conditional("LOGLEVEL_DEBUG"), Conditional("DEBUG")]
		public void Info(String message, Object param1, Object param2)
		{
			internalThreadLog.Log(LogLevel.Info, message, param1, param2, null, null, null);
		}

		/// <summary>
		/// Log a info level log message.
		/// </summary>
		/// <param name="message">The format string which specifies the message to log.</param>
		/// <param name="param1">The first parameter to embed into the message.</param>
		/// <param name="param2">The second parameter to embed into the message.</param>
		/// <param name="param3">The thrid parameter to embed into the message.</param>
		[Conditional("LOGLEVEL_INFO"), Conditional("LOGLEVEL_DEBUG"), Conditional("DEBUG")]
		public void Info(String message, Object param1, Object param2, Object param3)
		{
			internalThreadLog.Log(LogLevel.Info, message, param1, param2, param3, null, null);
		}

		/// <summary>
		/// Log a info level log message.
		/// </summary>
		/// <param name="message">The format string which specifies the message to log.</param>
		/// <param name="param1">The first parameter to embed into the message.</param>
		/// <param name="param2">The second parameter to embed into the message.</param>
		/// <param name="param3">The thrid parameter to embed into the message.</param>
		/// <param name="param4">The fourth parameter to embed into the message.</param>
		[Conditional("LOGLEVEL_INFO"), Conditional("LOGLEVEL_DEBUG"), Conditional("DEBUG")]
		public void Info(String message, Object param1, Object param2, Object param3, Object param4)
		{
			internalThreadLog.Log(LogLevel.Info, message, param1, param2, param3, param4, null);
		}

		/// <summary>
		/// Log a info level log message.
		/// </summary>
		/// <param name="message">The format string which specifies the message to log.</param>
		/// <param name="parameters">A set of parameters to embed into the message.</param>
		[Conditional("LOGLEVEL_INFO"), Conditional("LOGLEVEL_DEBUG"), Conditional("DEBUG")]
		public void Info(String message, params Object[] parameters)
		{
			internalThreadLog.Log(LogLevel.Info, message, null, null, null, null, parameters);
		}

		/// <overloads>Log a warning level log message.</overloads>
		/// <summary>
		/// Log a warning level log message.
		/// </summary>
		/// <param name="exception">The exception to log.</param>
		public void Warn(Exception exception)
		{
			// The exception is passed as the argument to "{0}" rather than as the format string,
			// so braces in its text cannot upset formatting.
			internalThreadLog.Log(LogLevel.Warn, "{0}", exception, null, null, null, null);
		}

		/// <summary>
		/// Log a warning level log message.
		/// </summary>
		/// <param name="message">The message to log.</param>
		public void Warn(String message)
		{
			// Warn and Error carry no Conditional attribute, so they are always compiled in,
			// whatever symbols are defined.
			internalThreadLog.Log(LogLevel.Warn, message, null, null, null, null, null);
		}

		/// <summary>
		/// Log a warning level log message.
		/// </summary>
		/// <param name="message">The format string which specifies the message to log.</param>
		/// <param name="param1">The first parameter to embed into the message.</param>
		public void Warn(String message, Object param1)
		{
			internalThreadLog.Log(LogLevel.Warn, message, param1, null, null, null, null);
		}

		/// <summary>
		/// Log a warning level log message.
		/// </summary>
		/// <param name="message">The format string which specifies the message to log.</param>
		/// <param name="param1">The first parameter to embed into the message.</param>
		/// <param name="param2">The second parameter to embed into the message.</param>
		public void Warn(String message, Object param1, Object param2)
		{
			internalThreadLog.Log(LogLevel.Warn, message, param1, param2, null, null, null);
		}

		/// <summary>
		/// Log a warning level log message.
		/// </summary>
		/// <param name="message">The format string which specifies the message to log.</param>
		/// <param name="param1">The first parameter to embed into the message.</param>
		/// <param name="param2">The second parameter to embed into the message.</param>
		/// <param name="param3">The thrid parameter to embed into the message.</param>
		public void Warn(String message, Object param1, Object param2, Object param3)
		{
			internalThreadLog.Log(LogLevel.Warn, message, param1, param2, param3, null, null);
		}

		/// <summary>
		/// Log a warning level log message.
		/// </summary>
		/// <param name="message">The format string which specifies the message to log.</param>
		/// <param name="param1">The first parameter to embed into the message.</param>
		/// <param name="param2">The second parameter to embed into the message.</param>
		/// <param name="param3">The thrid parameter to embed into the message.</param>
		/// <param name="param4">The fourth parameter to embed into the message.</param>
		public void Warn(String message, Object param1, Object param2, Object param3, Object param4)
		{
			internalThreadLog.Log(LogLevel.Warn, message, param1, param2, param3, param4, null);
		}

		/// <summary>
		/// Log a warning level log message.
		/// </summary>
		/// <param name="message">The format string which specifies the message to log.</param>
		/// <param name="parameters">A set of parameters to embed into the message.</param>
		public void Warn(String message, params Object[] parameters)
		{
			// Like the other params overloads, this one leaves the four single slots null.
			internalThreadLog.Log(LogLevel.Warn, message, null, null, null, null, parameters);
		}

		/// <overloads>Log a error level log message.</overloads>
		/// <summary>
		/// Log a error level log message.
		/// </summary>
		/// <param name="message">The message to log.</param>
		public void Error(String message)
		{
			internalThreadLog.Log(LogLevel.Error, message, null, null, null, null, null);
		}

		/// <summary>
		/// Log a error level log message.
		/// </summary>
		/// <param name="message">The format string which specifies the message to log.</param>
		/// <param name="param1">The first parameter to embed into the message.</param>
		public void Error(String message, Object param1)
		{
			internalThreadLog.Log(LogLevel.Error, message, param1, null, null, null, null);
		}

		/// <summary>
		/// Log a error level log message.
		/// </summary>
		/// <param name="message">The format string which specifies the message to log.</param>
		/// <param name="param1">The first parameter to embed into the message.</param>
		/// <param name="param2">The second parameter to embed into the message.</param>
		public void Error(String message, Object param1, Object param2)
		{
			internalThreadLog.Log(LogLevel.Error, message, param1, param2, null, null, null);
		}

		/// <summary>
		/// Log a error level log message.
		/// </summary>
		/// <param name="message">The format string which specifies the message to log.</param>
		/// <param name="param1">The first parameter to embed into the message.</param>
		/// <param name="param2">The second parameter to embed into the message.</param>
		/// <param name="param3">The thrid parameter to embed into the message.</param>
		public void Error(String message, Object param1, Object param2, Object param3)
		{
			internalThreadLog.Log(LogLevel.Error, message, param1, param2, param3, null, null);
		}

		/// <summary>
		/// Log a error level log message.
		/// </summary>
		/// <param name="message">The format string which specifies the message to log.</param>
		/// <param name="param1">The first parameter to embed into the message.</param>
		/// <param name="param2">The second parameter to embed into the message.</param>
		/// <param name="param3">The thrid parameter to embed into the message.</param>
		/// <param name="param4">The fourth parameter to embed into the message.</param>
		public void Error(String message, Object param1, Object param2, Object param3, Object param4)
		{
			internalThreadLog.Log(LogLevel.Error, message, param1, param2, param3, param4, null);
		}

		/// <summary>
		/// Log a error level log message.
		/// </summary>
		/// <param name="message">The format string which specifies the message to log.</param>
		/// <param name="parameters">A set of parameters to embed into the message.</param>
		public void Error(String message, params Object[] parameters)
		{
			internalThreadLog.Log(LogLevel.Error, message, null, null, null, null, parameters);
		}

		/// <overloads>Log an assertion log message.</overloads>
		[DebuggerHidden]
		[Conditional("LOGASSERTIONS"), Conditional("DEBUG")]
		public void Assert(Boolean assertion, String message)
		{
			if (!assertion) AssertionFailed(message);
		}

		/// <summary>
		/// DebuggerHidden keeps the debugger from stepping into these methods. As with the others
		/// here, calls vanish unless LOGASSERTIONS or DEBUG is defined.
		/// </summary>
		[DebuggerHidden]
		[Conditional("LOGASSERTIONS"), Conditional("DEBUG")]
		public void Assert(Boolean assertion, String message, Object param1)
		{
			if (!assertion) AssertionFailed(message, param1);
		}

		[DebuggerHidden]
		[Conditional("LOGASSERTIONS"), Conditional("DEBUG")]
		public void Assert(Boolean assertion, String message, Object param1, Object param2)
		{
			if (!assertion) AssertionFailed(message, param1, param2);
		}

		[DebuggerHidden]
		[Conditional("LOGASSERTIONS"), Conditional("DEBUG")]
		public void Assert(Boolean assertion, String message, Object param1, Object param2, Object param3)
		{
			if (!assertion) AssertionFailed(message, param1, param2, param3);
		}

		[DebuggerHidden]
		[Conditional("LOGASSERTIONS"), Conditional("DEBUG")]
		public void Assert(Boolean assertion, String message, Object param1, Object param2, Object param3, Object param4)
		{
			if (!assertion) AssertionFailed(message, param1, param2, param3, param4);
		}

		[DebuggerHidden]
		[Conditional("LOGASSERTIONS"), Conditional("DEBUG")]
		public void Assert(Boolean assertion, String message, params Object[] parameters)
		{
			if (!assertion) AssertionFailed(message, parameters);
		}
		#endregion
		#region Assertion logging methods
		/// <overloads>Log an assertion log message.</overloads>
		[DebuggerHidden]
		[Conditional("LOGASSERTIONS"), Conditional("DEBUG")]
		public void Fail(String message)
		{
			AssertionFailed(message);
		}

		[DebuggerHidden]
		[Conditional("LOGASSERTIONS"), Conditional("DEBUG")]
		public void Fail(String message, Object param1)
		{
			AssertionFailed(message, param1);
		}

		[DebuggerHidden]
		[Conditional("LOGASSERTIONS"), Conditional("DEBUG")]
		public void Fail(String message, Object param1, Object param2)
		{
			AssertionFailed(message, param1, param2);
		}

		[DebuggerHidden]
		[Conditional("LOGASSERTIONS"), Conditional("DEBUG")]
		public void Fail(String message, Object param1, Object param2, Object param3)
		{
			AssertionFailed(message, param1, param2, param3);
		}

		[DebuggerHidden]
		[Conditional("LOGASSERTIONS"), Conditional("DEBUG")]
		public void Fail(String message, Object param1, Object param2, Object param3, Object param4)
		{
			AssertionFailed(message, param1, param2, param3, param4);
		}

		[DebuggerHidden]
		[Conditional("LOGASSERTIONS"), Conditional("DEBUG")]
		public void Fail(String message, params Object[] parameters)
		{
			AssertionFailed(message, parameters);
		}

		[DebuggerHidden]
		[Conditional("LOGASSERTIONS"), Conditional("DEBUG")]
		private void AssertionFailed(String message, params Object[] parameters)
		{
			internalThreadLog.Log(LogLevel.Error, message, null, null, null, null, parameters);
		}
		#endregion
	}
}
