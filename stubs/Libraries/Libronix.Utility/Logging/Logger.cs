// Stand-in for Libronix.Utility.Logging: a named logger that writes to standard error.
using System;

namespace Libronix.Utility.Logging
{
	public sealed class Logger
	{
		internal Logger(string name) => m_name = name;

		public void Error(string message) => Write("ERROR", message);

		public void Warn(string message) => Write("WARN", message);

		public void Info(string message) => Write("INFO", message);

		private void Write(string level, string message) => Console.Error.WriteLine(StringUtility.FormatInvariant("{0} {1}: {2}", level, m_name, message));

		private readonly string m_name;
	}

	public static class LogManager
	{
		public static Logger GetLogger(string name) => new Logger(name);
	}
}
