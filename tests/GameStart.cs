using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

// Starts the game the way the program does: the host's scene builders, a game-server stand-in
// on 127.0.0.1, a fresh device (no cookie, no account on the server), LevelLoader.ReLaunch to the
// Launch scene; then runs frames until the menu's player holds the loaded account's character.
public static class GameStart
{
	static GameServer.Server server;

	// The checkout: Resources/ beside src/, found from this file's place.
	public static readonly string RepoRoot = Path.GetDirectoryName(Path.GetDirectoryName(ThisFile()));

	static string ThisFile([CallerFilePath] string path = "")
	{
		return path;
	}

	// The server stand-in of the current test: each test's device gets a server of its own, so no
	// account of an earlier test is found under the machine's device id.
	public static GameServer.Server Server
	{
		get { return server; }
	}

	// A new engine and a new device: nothing of an earlier test is left.
	public static void Fresh()
	{
		EngineHost.Reset();
		EngineHost.ResourcesRoot = Path.Combine(RepoRoot, "Resources");
		EngineHost.PersistentDataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(EngineHost.PersistentDataPath);
		if (server != null) {
			server.Dispose();
		}
		server = new GameServer.Server(0, RepoRoot);
		server.Start();
		ClientRequests.serverUrlSetting = Server.Url;
		Host.Scenes.Register();
	}

	public static void ToMenu()
	{
		Fresh();
		LevelLoader.ReLaunch();
		ToLoadedMenu();
	}

	// The README's start on a new device: the first scene loaded once, no relaunch. As in a new
	// process, no level is chosen and the loads an earlier test's engine cut off are dropped (what
	// a relaunch resets).
	public static void FirstStart()
	{
		Fresh();
		Start();
		ToLoadedMenu();
	}

	// The same device (its cookie kept) started again as a new process, its server at the url
	// given; the first scene is loaded, nothing run.
	public static void Restart(string serverUrl)
	{
		EngineHost.Reset();
		ClientRequests.serverUrlSetting = serverUrl;
		Start();
	}

	static void Start()
	{
		typeof(LevelLoader).GetProperty("Zone").SetValue(null, null);
		typeof(LevelLoader).GetProperty("Level").SetValue(null, null);
		LootItem.OnRelaunch();
		GlobalEquipManager.OnRelaunch();
		BundleLoader.OnRelaunch();
		AsyncAssetRequest.OnRelaunch();
		EngineHost.LoadFirstScene(Host.Scenes.First);
	}

	public static void ToLoadedMenu()
	{
		// ReLaunch asks the menu for a server update of its own: wait for its reply too.
		bool ready = EngineHost.RunUntil(() => AccountManager.Instance != null
			&& AccountManager.Instance.State == AccountManager.AccountManagerState.ACCOUNTMGR_STATE_LOADED
			&& !LevelLoader.NeedsServerUpdate && !ClientRequests.Instance.IsWaitingOnResponses()
			&& MenuManager.Instance != null && MenuManager.Instance.Player != null
			&& MenuManager.Instance.Player.CurrentCharacter != null, 20f);
		if (!ready) {
			throw new InvalidOperationException("the menu did not load an account:\n" + string.Join("\n", EngineHost.Log));
		}
	}

	// Frames until the mission runs: the loading screen's ready button is pressed once it shows.
	public static void Running()
	{
		Until(() => {
			GameManager game = GameManager.Instance;
			LoadingScreenGame loading = LoadingScreenGame.Instance;
			if (game != null && game.CurrentGameState == GameManager.GameState.LOADING && loading != null && loading.readyButton.gameObject.activeInHierarchy) {
				loading.OnReadyButtonTouched();
			}
			return game != null && game.CurrentGameState == GameManager.GameState.RUNNING;
		});
	}

	// Runs frames until the condition holds; fails the test with the log when it doesn't.
	public static void Until(Func<bool> condition, float seconds = 20f)
	{
		if (!EngineHost.RunUntil(condition, seconds)) {
			throw new TimeoutException("condition not reached in " + seconds + " s:\n" + string.Join("\n", EngineHost.Log));
		}
	}
}
