using System;
using System.Collections.Generic;
using System.IO;
using AlnoZa.Utils;

namespace AlnoZa.Utils
{
	/// <summary>
	/// A named log of the program.
	/// </summary>
	public interface ILogWriter
	{
		bool IsErrorEnabled { get; }
		bool IsInfoEnabled { get; }
		bool IsDebugEnabled { get; }
		bool IsTraceEnabled { get; }
		void Error(string message);
		void Info(string message);
		void Debug(string message);
		void Trace(string message);
	}
}

namespace AlnoZa.AppFx
{
	/// <summary>
	/// Hands out the program's logs. All of them append to one file in the user's application data folder.
	/// The level is read once from the registry (the value LogLevel under the key Logger of the company's
	/// root key, default 5): 0 writes nothing, 2 errors, 4 also information, 5 also debug lines, 6 also trace lines.
	/// </summary>
	public static class Logger
	{
		private const int ErrorLevel = 2;
		private const int InfoLevel = 4;
		private const int DebugLevel = 5;
		private const int TraceLevel = 6;

		private static readonly object fileLock = new object();
		private static readonly Dictionary<string, ILogWriter> logs = new Dictionary<string, ILogWriter>();
		private static int level = -1;
		private static string fileName;

		public static ILogWriter GetLogger(string name)
		{
			lock (logs)
			{
				// -1 means not read yet. The first GetLogger reads the level and file name once,
				// under the lock; a later change in the registry takes effect only after a
				// restart.
				if (level < 0)
				{
					// Levels between the named ones act as the one below: 3 logs errors only, and
					// 1 logs nothing.
					level = Regedit.ReadInt(false, Programs.DVS_REG_ROOT + "Logger", "LogLevel", DebugLevel);
					string appName = typeof(Logger).Assembly.GetName().Name;
					// Named after the assembly holding Logger: a folder and a .log file of that
					// name under the user's application data.
					fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), appName, appName + ".log");
				}
				ILogWriter log;
				// One writer per name; the same name always returns the same writer.
				if (!logs.TryGetValue(name, out log))
				{
					log = new LogWriter(name);
					logs.Add(name, log);
				}
				return log;
			}
		}

		private static void Write(string name, string levelName, string message)
		{
			string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}] {3}{4}", DateTime.Now, levelName, name, message, Environment.NewLine);
			// One lock for all writers keeps lines whole between threads of this process; other
			// processes are not held back by it.
			lock (fileLock)
			{
				try
				{
					// The folder is made on every write in case it was removed. File and access
					// errors are dropped, so an unwritable log does not throw into the caller.
					Directory.CreateDirectory(Path.GetDirectoryName(fileName));
					File.AppendAllText(fileName, line);
				}
				catch (IOException)
				{
				}
				catch (UnauthorizedAccessException)
				{
				}
			}
		}

		private class LogWriter : ILogWriter
		{
			private readonly string name;

			public LogWriter(string name)
			{
				this.name = name;
			}

			public bool IsErrorEnabled
			{
				get { return level >= ErrorLevel; }
			}

			public bool IsInfoEnabled
			{
				get { return level >= InfoLevel; }
			}

			public bool IsDebugEnabled
			{
				get { return level >= DebugLevel; }
			}

			public bool IsTraceEnabled
			{
				get { return level >= TraceLevel; }
			}

			public void Error(string message)
			{
				if (IsErrorEnabled)
				{
					Write(name, "ERROR", message);
				}
			}

			public void Info(string message)
			{
				if (IsInfoEnabled)
				{
					Write(name, "INFO", message);
				}
			}

			public void Debug(string message)
			{
				if (IsDebugEnabled)
				{
					Write(name, "DEBUG", message);
				}
			}

			public void Trace(string message)
			{
				if (IsTraceEnabled)
				{
					Write(name, "TRACE", message);
				}
			}
		}
	}
}
