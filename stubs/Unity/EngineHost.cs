// Stand-in for the Unity engine API (the player: what the host program and the tests drive in place of the engine's own loop).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace UnityEngine
{
	public static class EngineHost
	{
		static readonly List<string> s_Log = new List<string>();
		static volatile bool s_QuitRequested;
		static string s_ResourcesRoot;
		static string s_PersistentDataPath;
		static string s_StreamingAssetsPath;
		internal static int s_PendingRequests;

		// Destroys every object and drops all pending work (coroutines, invokes, destroys, scene load),
		// the DontDestroyOnLoad set, the loaded placeholder assets, the log handlers, the quit flag, the
		// log, the touches and the exception count; Time starts at 0. Registered scene builders and the
		// folders are kept.
		public static void Reset()
		{
			Engine.Reset();
			Resources.ClearCache();
			Application.ClearLogListeners();
			Input.s_Touches.Clear();
			s_QuitRequested = false;
			lock (s_Log)
				s_Log.Clear();
		}

		// A GameObject that is an asset, like a Resources prefab: in no scene, it receives no
		// messages until it is instantiated. The host builds the parts of placeholder prefabs with it.
		public static GameObject CreateAsset(string name)
		{
			return new GameObject(name, true);
		}

		// Called when an asset of a loaded bundle is first made: the host puts on the blank
		// placeholder prefab the components the code expects it to carry.
		public static Action<string, GameObject> BundleAssetDresser;

		// The builder creates the scene's root objects.
		public static void RegisterScene(string name, Action build)
		{
			Engine.s_SceneBuilders[name] = build;
		}

		// Creates the scene now (runs its builder), like the player starting.
		public static void LoadFirstScene(string name)
		{
			Engine.LoadSceneNow(name, false);
		}

		// Each frame: Time advances by deltaTime * timeScale (unscaled by deltaTime); FixedUpdate (per
		// fixedDeltaTime of game time), Start, Update, coroutines, Invoke, LateUpdate, end of frame
		// (WaitForEndOfFrame, pending Destroy, pending scene load).
		public static void RunFrames(int count, float deltaTime = 1f / 60f)
		{
			for (int i = 0; i < count; i++)
				Engine.Step(deltaTime);
		}

		// A finger's touch (screen pixels) for the next frame's Input.touches.
		public static void Touch(int fingerId, Vector2 position, TouchPhase phase)
		{
			Input.s_Touches.Add(new Touch(fingerId, position, phase));
		}

		// Steps until the condition holds (true) or maxGameSeconds of frame time have passed or quit
		// was requested (false). Sleeps ~1 ms a frame while a web request is pending.
		public static bool RunUntil(Func<bool> condition, float maxGameSeconds, float deltaTime = 1f / 60f)
		{
			double elapsed = 0;
			while (true)
			{
				if (condition())
					return true;
				if (s_QuitRequested || elapsed >= maxGameSeconds)
					return false;
				if (s_PendingRequests > 0)
					Thread.Sleep(1);
				Engine.Step(deltaTime);
				elapsed += deltaTime;
			}
		}


		// The name of the scene loaded last.
		public static string ActiveScene
		{
			get { return Engine.s_ActiveScene; }
		}

		// Set by Application.Quit.
		public static bool QuitRequested
		{
			get { return s_QuitRequested; }
		}

		internal static void RequestQuit()
		{
			s_QuitRequested = true;
		}

		// The folder that holds the Resources files.
		public static string ResourcesRoot
		{
			get
			{
				if (s_ResourcesRoot == null)
					s_ResourcesRoot = FindResourcesRoot();
				return s_ResourcesRoot;
			}
			set { s_ResourcesRoot = value; }
		}

		static string FindResourcesRoot()
		{
			foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
			{
				for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				{
					if (Directory.Exists(Path.Combine(dir.FullName, "Resources")) && Directory.Exists(Path.Combine(dir.FullName, "src")))
						return Path.Combine(dir.FullName, "Resources");
				}
			}
			return Path.Combine(AppContext.BaseDirectory, "Resources");
		}

		// Application.persistentDataPath; by default a fresh temporary folder for this process.
		public static string PersistentDataPath
		{
			get
			{
				if (s_PersistentDataPath == null)
					s_PersistentDataPath = MakeTempFolder("persistent");
				return s_PersistentDataPath;
			}
			set { s_PersistentDataPath = value; }
		}

		// Application.streamingAssetsPath; by default an empty temporary folder.
		public static string StreamingAssetsPath
		{
			get
			{
				if (s_StreamingAssetsPath == null)
					s_StreamingAssetsPath = MakeTempFolder("streaming");
				return s_StreamingAssetsPath;
			}
		}

		static string MakeTempFolder(string kind)
		{
			string path = Path.Combine(Path.GetTempPath(), "unity-standin-" + Environment.ProcessId + "-" + Guid.NewGuid().ToString("N").Substring(0, 8), kind);
			Directory.CreateDirectory(path);
			return path;
		}

		public static void SendApplicationPause(bool paused)
		{
			Engine.SendApplicationMessage("OnApplicationPause", paused);
		}

		public static void SendApplicationFocus(bool focused)
		{
			Engine.SendApplicationMessage("OnApplicationFocus", focused);
		}

		// Every Debug.Log*/LogException line ("Log: ...", "Warning: ...", "Error: ...", "Exception: ..."), also written to the console.
		public static List<string> Log
		{
			get { return s_Log; }
		}

		// Exceptions caught by the loop (thrown inside a message, coroutine, Invoke or scene builder).
		public static int ExceptionCount
		{
			get { return Engine.s_ExceptionCount; }
		}

		internal static void AddLog(LogType type, string message, string detail)
		{
			string line = type + ": " + message;
			lock (s_Log)
				s_Log.Add(line);
			Console.WriteLine(detail == null ? line : line + "\n" + detail);
		}
	}
}
