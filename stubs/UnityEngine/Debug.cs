// Stand-in for UnityEngine.Debug (headless engine): Log to stdout; warnings, errors and exceptions to stderr; errors counted.
using System;
using UnityEngine.Headless;

namespace UnityEngine
{
	public static class Debug
	{
		internal static int sErrors;

		public static void Log(object message) { Write(LogType.Log, message); }
		public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception); }
		/// <summary>
		/// The context object is ignored in this stub; Unity uses it to pick out that object when
		/// the message is selected in the Editor console.
		/// </summary>
		public static void LogException(Exception exception, Object context) { Write(LogType.Exception, exception); }

		static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message is Exception ex ? ex.GetType().FullName + ": " + ex.Message : message.ToString();
			string line;
			switch (type)
			{
				case LogType.Log: line = text; break;
				case LogType.Warning: line = "Warning: " + text; break;
				case LogType.Exception: line = message.ToString(); break;
				default: line = type + ": " + text; break;
			}
			if (type == LogType.Log) Console.Out.WriteLine(line);
			else Console.Error.WriteLine(line);
			if (type != LogType.Log && type != LogType.Warning) sErrors++;
			HeadlessEngine.RaiseLogged(line);
			Application.RaiseLog(text, message is Exception e ? e.StackTrace ?? "" : "", type);
		}
	}

	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
}
