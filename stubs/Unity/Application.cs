// Stand-in for the Unity engine API (UnityEngine.Application).
namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceivedThreaded;

		public static bool isPlaying
		{
			get { return true; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static bool isLoadingLevel
		{
			get { return false; }
		}

		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.LinuxPlayer; }
		}

		public static SystemLanguage systemLanguage
		{
			get { return SystemLanguage.English; }
		}

		public static string persistentDataPath
		{
			get { return EngineHost.PersistentDataPath; }
		}

		public static string streamingAssetsPath
		{
			get { return EngineHost.StreamingAssetsPath; }
		}

		public static void Quit()
		{
			EngineHost.RequestQuit();
		}

		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}

		internal static void ClearLogListeners()
		{
			logMessageReceivedThreaded = null;
		}

		internal static bool HasLogListeners
		{
			get { return logMessageReceivedThreaded != null; }
		}

		internal static void SendLog(string condition, string stackTrace, LogType type)
		{
			LogCallback handler = logMessageReceivedThreaded;
			if (handler == null)
				return;
			try
			{
				handler(condition, stackTrace, type);
			}
			catch (System.Exception e)
			{
				System.Console.WriteLine("Exception in a log handler: " + e);
			}
		}
	}
}
