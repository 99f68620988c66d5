using System;

namespace FENVOTRO.Util
{
	public enum LogLevel
	{
		Normal,
		Trace,
		Error
	}

	/// <summary>
	/// Writes log lines to the console. LogAndReport logs the same way; there is no report service
	/// in this program.
	/// </summary>
	public static class Logger
	{
		public static void Log(string message, LogLevel level)
		{
			Console.WriteLine($"[{level}] {message}");
		}

		public static void Log(string message, Exception exception, LogLevel level)
		{
			Log($"{message} {exception}", level);
		}

		public static void LogAndReport(string message, LogLevel level)
		{
			Log(message, level);
		}

		public static void LogAndReport(string message, Exception exception, LogLevel level)
		{
			Log(message, exception, level);
		}

		public static void LogAndReport(Exception exception, LogLevel level)
		{
			Log(exception.ToString(), level);
		}
	}
}
