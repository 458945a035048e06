// Stand-in for UnityEngine's Debug: writes to stdout and raises Application.logMessageReceived.
using System;

namespace UnityEngine
{
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug
	{
		public static void Log(object message) => Write(LogType.Log, message, null);
		/// <summary>
		/// The context object is dropped here, whereas Unity uses it to link the message to that
		/// object in the Editor.
		/// </summary>
		public static void Log(object message, Object context) => Log(message);
		public static void LogWarning(object message) => Write(LogType.Warning, message, null);
		public static void LogWarning(object message, Object context) => LogWarning(message);
		public static void LogError(object message) => Write(LogType.Error, message, null);
		public static void LogError(object message, Object context) => LogError(message);
		public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);

		static void Write(LogType type, object message, string stackTrace)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.WriteLine(type == LogType.Log ? text : type + ": " + text + (stackTrace == null ? "" : "\n" + stackTrace));
			Application.Log(text, stackTrace ?? "", type);
		}
	}
}
