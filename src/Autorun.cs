/*
 * Drives the menus automatically through a fixed script of orders, then starts a replay of
 * recorded movement for the current level. Each menu stop reported by the menu manager, and each
 * switch of a game manager into RUNNING from any state but GAME_OVER, runs the order at
 * progressIndex. PAUSE orders call OnMenuStopped again after a delay, so the script chains itself.
 * The object survives scene loads, so the index keeps its place across them.
 */
using System.IO;
using UnityEngine;

public class Autorun : MonoBehaviour
{
	public enum AutorunCommandType {
		MENU_SELECT,
		BUTTON_SELECT,
		PAUSE,
		PLAY_GHOST_MODE,
	}
	struct MenuOrder
	{
		public AutorunCommandType type;
		/// <summary>
		/// For PAUSE orders this holds the delay in seconds as text, not a name.
		/// </summary>
		public string gameObjectName;
		public MenuOrder(AutorunCommandType t, string gon=null)
		{
			type = t;
			gameObjectName = gon;
		}
	};
	/// <summary>
	/// Index of the next order to run; once it reaches orders.Length, further triggers do nothing.
	/// </summary>
	private int progressIndex = 0;
	private MenuOrder[] orders = {
		new MenuOrder(AutorunCommandType.PAUSE, "1.0"),       // run the app for a second or two
		new MenuOrder(AutorunCommandType.MENU_SELECT, "Menu_Missions"),
		new MenuOrder(AutorunCommandType.PAUSE, "1.0"),
		new MenuOrder(AutorunCommandType.MENU_SELECT, "Menu_Characters"),
		new MenuOrder(AutorunCommandType.PAUSE, "1.0"),
		new MenuOrder(AutorunCommandType.MENU_SELECT, "Menu_Missions"),
		new MenuOrder(AutorunCommandType.PAUSE, "1.0"),
		new MenuOrder(AutorunCommandType.MENU_SELECT, "Menu_Map"),
		new MenuOrder(AutorunCommandType.PAUSE, "1.0"),
		new MenuOrder(AutorunCommandType.BUTTON_SELECT, "CampaignLevelButton1"),
		new MenuOrder(AutorunCommandType.PAUSE, "1.0"),
		new MenuOrder(AutorunCommandType.PLAY_GHOST_MODE, null),
	};

	private static MenuUIManager menuHud;
	private static MenuUIBase[] menuList;

	private void Awake()
	{
		DontDestroyOnLoad(gameObject);

		MenuManager menuManager = FindObjectOfType<MenuManager>();
		// Removing before adding keeps a repeated Awake from subscribing the handler twice.
		menuManager.OnMenuStoppedEvent -= OnMenuStopped;
		menuManager.OnMenuStoppedEvent += OnMenuStopped;
	}

	public void NewGameManager(GameManager gm)
	{
		// Must be called for each new game manager so its state changes reach the script.
		gm.OnGameStateChanged -= OnGameStateChanged;
		gm.OnGameStateChanged += OnGameStateChanged;
	}

	public void OnGameStateChanged(GameManager.GameState oldState, GameManager.GameState newState)
	{
		if (newState == GameManager.GameState.RUNNING && oldState != GameManager.GameState.GAME_OVER)
			OnMenuStopped();
	}

	public static void ActivateMenu(string name)
	{
		// find all the menu objects when we first run
		if (menuHud == null || menuList == null) {
			menuHud = FindObjectOfType<MenuUIManager>();
			Debug.Log(string.Format("ActivateMenu1 {0}", menuHud));
			if (menuHud != null) {
				menuList = menuHud.GetComponentsInChildren<MenuUIBase>(true);
				Debug.Log(string.Format("ActivateMenu2 {0}", menuList.ToString()));
			}
		}
		// If no MenuUIManager was found, nothing opens, and the lookup is tried again on the next
		// call.
		if (menuList == null)
			return;
		Debug.Log(string.Format("ActivateMenu3 {0}", menuList.Length.ToString()));

		foreach (MenuUIBase mb in menuList) {
			Debug.Log(string.Format("ActivateMenu4 {0}", mb.name));
			// Every child menu with a matching name that is closed gets opened; open ones are left
			// alone.
			if (mb.name == name && !mb.IsOpen) {
				mb.Open();
			}
		}
	}

	private void OnMenuStopped()
	{
		if (progressIndex < orders.Length) {
			MenuOrder mo = orders[progressIndex];
			switch (mo.type) {
				case AutorunCommandType.MENU_SELECT:
					// Advances, so the next menu stop runs the following order.
					ActivateMenu(mo.gameObjectName);
					++progressIndex;
					break;
				case AutorunCommandType.BUTTON_SELECT:
					Debug.Log("Autorun BUTTON_SELECT: " + mo.gameObjectName);
					// On failure the index stays put, so the same button is tried again at the
					// next menu stop.
					if (MenuManager.Instance.SelectButtonByName(mo.gameObjectName)) {
						++progressIndex;
					} else {
						Debug.LogError(string.Format("Autorun is pressing a menu button that is not in context: {0}", mo.gameObjectName));
					}
					break;
				case AutorunCommandType.PAUSE:
					float time;
					// "1.0" gives a one second wait; text that fails to parse falls back to 0.5
					// seconds.
					if (!float.TryParse(orders[progressIndex].gameObjectName, out time)) {
						time = 0.5f;
					}
					Debug.Log("Autorun pausing for: " + time);
					++progressIndex;
					// progressIndex already points past this pause, so the delayed call runs the
					// following order.
					Invoke("OnMenuStopped", time);
					break;
				case AutorunCommandType.PLAY_GHOST_MODE:
					// find the GhostMode replay filename for the current level
					Debug.Log("Going into Ghost Mode play!");
					// Advances, so a later trigger doesn't add another replay controller.
					++progressIndex;
					PlayerController pc = GameManager.Instance.Player;
					Level level = GameManager.Instance.level;
					if (pc != null && level != null) {
						string replayFilename = level.GhostModeFilename();
						if (File.Exists(replayFilename)) {
							// create an AutorunController attached to the player's GameObject
							GameObject clientPlayerObject = pc.gameObject;
							AutorunController ac = clientPlayerObject.AddComponent<AutorunController>();
							NetMovement netMovement = clientPlayerObject.GetComponent<NetMovement>();
							if (netMovement == null) {
								netMovement = clientPlayerObject.AddComponent<NetMovement>();
							}
							// If the stream fails to load, the controller is removed and the
							// replay file deleted; a NetMovement added above stays on the player.
							if (!netMovement.DeserializeMovementStream(replayFilename)) {
								DestroyImmediate (ac);
								File.Delete(replayFilename);
							} else {
								ac.Init();
								ac.InitFromPlayerController(pc);
							}
						}
					}
					break;
			}
		}
	}
}
