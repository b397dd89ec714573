// Stand-in for the Unity engine API (UnityEngine.Debug).
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static bool isDebugBuild
		{
			// Always false here; Unity gives true in the editor and in development builds.
			get { return false; }
		}

		public static void Log(object message)
		{
			Write(LogType.Log, message);
		}

		public static void Log(object message, Object context)
		{
			Write(LogType.Log, message);
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, message);
		}

		public static void LogWarning(object message, Object context)
		{
			Write(LogType.Warning, message);
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, message);
		}

		public static void LogError(object message, Object context)
		{
			Write(LogType.Error, message);
		}

		public static void LogException(Exception exception)
		{
			if (exception == null)
				return;
			Emit(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", exception.ToString());
		}

		/// <summary>
		/// Empty here: unlike Unity, no line is drawn.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
		{
		}

		public static void Break()
		{
		}

		static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			Emit(type, text, Application.HasLogListeners ? Environment.StackTrace : "", null);
		}

		static void Emit(LogType type, string condition, string stackTrace, string detail)
		{
			EngineHost.AddLog(type, condition, detail);
			Application.SendLog(condition, stackTrace, type);
		}
	}
}
