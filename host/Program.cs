using System;
using System.Globalization;
using UnityEngine;

namespace Host
{
	// The start: does the engine's part. It starts the game-server stand-in (unless --server names
	// one), points the client at it, registers the scene builders, loads the first scene and runs
	// frames until Application.Quit or the limit given on the command line.
	public static class Program
	{
		public static int Main(string[] args)
		{
			int frames = 0;
			float seconds = 60f;
			string serverUrl = null;
			for (int i = 0; i < args.Length; i++) {
				if (args[i] == "--frames" && i + 1 < args.Length) {
					frames = int.Parse(args[++i], CultureInfo.InvariantCulture);
				}
				else if (args[i] == "--seconds" && i + 1 < args.Length) {
					seconds = float.Parse(args[++i], CultureInfo.InvariantCulture);
				}
				else if (args[i] == "--server" && i + 1 < args.Length) {
					serverUrl = args[++i];
				}
				else if (args[i] == "--data" && i + 1 < args.Length) {
					// the device's storage (Application.persistentDataPath), kept between starts
					EngineHost.PersistentDataPath = System.IO.Path.GetFullPath(args[++i]);
					System.IO.Directory.CreateDirectory(EngineHost.PersistentDataPath);
				}
			}

			GameServer.Server server = null;
			if (serverUrl == null) {
				server = new GameServer.Server(0, RepoRoot());
				server.Start();
				serverUrl = server.Url;
			}
			Console.WriteLine("host: game server at " + serverUrl);
			ClientRequests.serverUrlSetting = serverUrl;

			Trace trace = new Trace();
			Scenes.Register();
			EngineHost.LoadFirstScene(Scenes.First);
			trace.Frame();
			int frame = 0;
			EngineHost.RunUntil(() => {
				trace.Frame();
				return frames > 0 && frame++ >= frames;
			}, frames > 0 ? float.MaxValue : seconds);
			Console.WriteLine("host: stopped at frame " + Time.frameCount + ", game time " + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + " s" + (EngineHost.QuitRequested ? ", the game quit" : ""));
			if (server != null) {
				server.Dispose();
			}
			return 0;
		}

		// The folder that holds Resources/ and src/, above the program's folder.
		public static string RepoRoot()
		{
			return System.IO.Path.GetDirectoryName(EngineHost.ResourcesRoot);
		}
	}
}
