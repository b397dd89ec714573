// Stand-in for the Unity engine API (UnityEngine.Application).
using System.Globalization;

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

		// The game is an Android build.
		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.Android; }
		}

		// The machine's language setting (LANG, LC_MESSAGES, LC_ALL, as .NET reads it into the UI
		// culture); English when it names none of the SystemLanguage values.
		public static SystemLanguage systemLanguage
		{
			get
			{
				CultureInfo culture = CultureInfo.CurrentUICulture;
				SystemLanguage language;
				return System.Enum.TryParse((culture.IsNeutralCulture ? culture : culture.Parent).EnglishName, out language) ? language : SystemLanguage.English;
			}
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
