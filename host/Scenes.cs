using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
	// The scene builders: for each scene the code loads, the root objects and project components
	// that the code requires the scene to hold, with the inspector references it dereferences set
	// to blank placeholders. No art, no layouts, no game logic.
	public static class Scenes
	{
		public const string First = "Launch";

		// The 3D menus MenuManager spawns from Resources/Menus (Autorun walks the last three names).
		public static readonly string[] MenuPrefabNames = { "Menu_Items", "Menu_Pets", "Menu_Missions", "Menu_Characters", "Menu_Map" };

		// The pages a 3D menu opens when it is entered (Menu.enableOnEnter): the store, the pets and
		// a plain swipe menu for the others, so every menu a swipe reaches takes swipes.
		static readonly Dictionary<string, System.Type> MenuPages = new Dictionary<string, System.Type> {
			{ "Menu_Items", typeof(MenuItemsUI) },
			{ "Menu_Pets", typeof(MenuPetsUI) },
			{ "Menu_Missions", typeof(SwipeMenu) },
			{ "Menu_Characters", typeof(SwipeMenu) },
			{ "Menu_Map", typeof(SwipeMenu) },
		};

		public static void Register()
		{
			EngineHost.RegisterScene("Launch", Launch);
			EngineHost.RegisterScene("Loading", Loading);
			EngineHost.RegisterScene("Menu", Menu);
			EngineHost.RegisterScene("Game", Game);
			Bundles.Install();
		}

		// Launch: the launch mode creates the managers; its LoadingScreen loads the master bundle
		// and hands on to the menu.
		static void Launch()
		{
			Mode<LaunchManager>("LaunchManager");
			new GameObject("LoadingScreen").AddComponent<LoadingScreen>();
		}

		static void Loading()
		{
			new GameObject("LoadingScreen").AddComponent<LoadingScreen>();
		}

		// Menu: MenuManager wakes first (script execution order) and finds the player.
		static void Menu()
		{
			GameObject pages = new GameObject("MenuPages");
			pages.AddComponent<Canvas>();
			foreach (string name in MenuPrefabNames) {
				MenuPrefab(name, pages.transform);
			}
			Common();
			GameObject player = Player();
			Floor(player);
			MenuManager menu = Mode<MenuManager>("MenuManager", go => {
				MenuManager m = go.GetComponent<MenuManager>();
				m.menuPrefabNames = MenuPrefabNames;
			});
			new GameObject("SocialFacebook").AddComponent<SocialFacebook>();
			Ui("Menu");
			new GameObject("PopupWindowSequencer").AddComponent<PopupWindowSequencer>().sceneKey = "Menu";
		}

		// Game: "The Game scene must contain a GameManager" (LevelLoader); the level it loads comes
		// from the level assets. The mission's music (woken once its sources are set, so it takes
		// the saved music volume) and panels (the loading screen, whose ready button starts the
		// countdown, the timer, the pause menu, the mission summaries and the level-up panel) wait
		// for the game's states; their references are blank.
		static void Game()
		{
			Levels.Provide();
			Common();
			Mode<GameManager>("GameManager");
			Ui("Game");
			GameObject music = new GameObject("MusicManager");
			music.SetActive(false);
			Placeholders.Fill(music.AddComponent<MusicManager>(), false);
			music.SetActive(true);
			GameObject panels = new GameObject("MissionPanels");
			panels.AddComponent<Canvas>();
			panels.SetActive(false);
			Placeholders.Fill(Child<LoadingScreenGame>(panels, "LoadingScreenGame"), false);
			Placeholders.Fill(Child<Text>(panels, "GameTimerLabel").gameObject.AddComponent<GameTimerLabel>(), false);
			Placeholders.Fill(Child<PauseMenu>(panels, "PauseMenu"), false);
			MissionSummary summary = Child<MissionSummary>(panels, "MissionSummary");
			VSMissionSummary versus = Child<VSMissionSummary>(panels, "VSMissionSummary");
			LevelUpPanels(panels, summary, versus);
			Placeholders.Fill(summary, false, 3);
			Placeholders.Fill(versus, false, 3);
			panels.SetActive(true);
		}

		// The level-up panel the summaries show on their Next (a panel of its own, as the
		// summaries hide theirs), with its widgets: the header, the new level and the XP gained;
		// and the loot summary they refer to, its chest's animator and its list's grid.
		static void LevelUpPanels(GameObject panels, MissionSummary summary, VSMissionSummary versus)
		{
			LootSummary loot = Child<LootSummary>(panels, "LootSummary");
			loot.gameObject.AddComponent<Animator>();
			Placeholders.Fill(loot, false, 3);
			Windows.Parts(loot);
			LevelUpUI levelUp = Child<LevelUpUI>(panels, "LevelUpPanel");
			levelUp.widgets = new BaseWidgetUI[] { Child<WindowHeaderWidgetUI>(levelUp.gameObject, "Header"), Child<LevelUpGadgetUI>(levelUp.gameObject, "LevelUpGadget"), Child<XPPanelUI>(levelUp.gameObject, "XPPanel") };
			foreach (BaseWidgetUI widget in levelUp.widgets) {
				Placeholders.Fill(widget, false);
			}
			levelUp.lootSummary = summary.lootSummary = versus.lootSummary = loot;
			summary.levelUpPanel = versus.levelUpPanel = levelUp;
		}

		// A 3D menu: the camera volume the player's camera moves into when the menu is current, and
		// its page.
		static void MenuPrefab(string name, Transform pages)
		{
			Menu menu = Resources.Load<Menu>("Menus/" + name);
			if (menu.GetComponentInChildren<CameraVolume>() == null) {
				GameObject volume = EngineHost.CreateAsset("CameraVolume");
				volume.AddComponent<BoxCollider>();
				volume.AddComponent<CameraVolume>();
				volume.transform.SetParent(menu.transform, false);
			}
			System.Type page;
			if (MenuPages.TryGetValue(name, out page)) {
				menu.enableOnEnter = new[] { Page(name + "Page", page, pages) };
			}
		}

		// A menu's page sits in the scene beside the 3D menus, not inside one: the three-menu
		// window destroys the menus it leaves behind, and a page's OnDestroy empties the whole menu
		// stack (MenuUIBase), which the code expects only as the app shuts down. The page comes
		// from its prefab, inactive until its menu opens it.
		static GameObject Page(string name, System.Type type, Transform parent)
		{
			MenuUIBase prefab = (MenuUIBase)Resources.Load("Pages/" + name, type);
			prefab.gameObject.SetActive(false);
			Placeholders.Fill(prefab, true);
			Windows.Parts(prefab);
			GameObject page = Object.Instantiate(prefab.gameObject);
			page.name = name;
			page.transform.SetParent(parent, false);
			return page;
		}

		static void Common()
		{
			GameObject camera = new GameObject("Main Camera");
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			new GameObject("EventSystem").AddComponent<EventSystem>();
			SoundManager sound = new GameObject("SoundManager").AddComponent<SoundManager>();
			sound.audioSourcePrefab = Resources.Load<AudioSource>("Sounds/AudioSource");
		}

		// The player object of the menu: MenuManager and MenuUIManager find it, and the camera
		// controller sits on it.
		static GameObject Player()
		{
			GameObject player = new GameObject("Player");
			player.SetActive(false);
			PlayerParts(player);
			player.SetActive(true);
			return player;
		}

		// The ground the menu's player stands on, its top at the player's feet, so that the player
		// stays at its start point.
		static void Floor(GameObject player)
		{
			float feet = player.transform.position.y - player.GetComponent<CharacterController>().height / 2f;
			GameObject floor = new GameObject("Floor");
			floor.transform.position = new Vector3(player.transform.position.x, feet - 0.5f, player.transform.position.z);
			floor.AddComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);
		}

		// What a player object carries: its mover, stats, camera controller, touch input (the
		// player and the map listen to it) and the controller.
		public static PlayerController PlayerParts(GameObject player)
		{
			player.AddComponent<CharacterController>();
			player.AddComponent<StatCharacterJaltaria>();
			player.AddComponent<CameraController>();
			player.AddComponent<SwipeManager>();
			return player.AddComponent<PlayerController>();
		}

		// The UI canvas: MenuUIManager with its message boxes, and the window factory of the scene.
		static void Ui(string sceneKey)
		{
			GameObject canvas = new GameObject("Canvas");
			canvas.AddComponent<Canvas>();
			canvas.SetActive(false);
			MenuUIManager ui = canvas.AddComponent<MenuUIManager>();
			ui.msgBox = Child<MessageBoxUI>(canvas, "MessageBox");
			ui.yesNoBox = Child<YesNoBoxUI>(canvas, "YesNoBox");
			// The canvas's menus, which MenuUIManager initialises: the message boxes, and in the
			// menu the name prompt, the rename popup, the purchase confirmation and the stamina
			// prompts.
			ui.menusToInit = new List<MenuUIBase> { ui.msgBox, ui.yesNoBox };
			if (sceneKey == "Menu") {
				ui.menusToInit.Add(Child<NamePromptDialogUI>(canvas, "NamePromptDialog"));
				ui.menusToInit.Add(Child<ChangeNamePopup>(canvas, "ChangeNamePopup"));
				ui.menusToInit.Add(Child<PurchaseConfirmationUI>(canvas, "PurchaseConfirmation"));
				// The prompt a mission preview's Go opens when the stamina is short, with its gems
				// prompt: the scene's, as it outlives the preview.
				NotEnoughStaminaUI stamina = Child<NotEnoughStaminaUI>(canvas, "NotEnoughStamina");
				stamina.notEnoughGemsPopup = Child<NotEnoughGemsUI>(canvas, "NotEnoughGems");
				ui.menusToInit.Add(stamina);
				ui.menusToInit.Add(stamina.notEnoughGemsPopup);
				Resources.Load<MissionPreviewPanelUI>("Windows/MissionPreviewPanelUI").notEnoughStaminaMenu = stamina;
			}
			foreach (MenuUIBase menu in ui.menusToInit) {
				Placeholders.Fill(menu, false);
			}
			RectTransform windows = new GameObject("Windows").AddComponent<RectTransform>();
			windows.SetParent(canvas.transform, false);
			Windows.Dress();
			BaseWindowFactory factory = canvas.AddComponent<BaseWindowFactory>();
			factory.sceneKey = sceneKey;
			factory.windowParent = windows;
			if (sceneKey == "Menu") {
				Hud(canvas, sceneKey);
				MapCamera();
				// What a map node or a daily quest's Go opens (the mission preview).
				Child<LevelMetaLoadLevelListener>(canvas, "LevelMetaLoadLevelListener").sceneKey = sceneKey;
				// The tutorials' overlay (ModeManager looks for it under this canvas, which wakes
				// after it) and the tooltips with the icon prefabs popups instantiate.
				TutorialManager.tutorialMenu = Child<TutorialMenu>(canvas, "TutorialMenu");
				ToolTipManager tips = Child<ToolTipManager>(canvas, "ToolTipManager");
				tips.characterIconPrefab = Placeholders.Prefab<CharacterIcon>("Placeholders/CharacterIcon").gameObject;
				tips.lootIconPrefab = Placeholders.Prefab<LootIcon>("Placeholders/LootIcon").gameObject;
				Placeholders.Fill(tips, false);
			}
			canvas.SetActive(true);
		}

		// The world map's camera (MenuMapUI finds it) and the anchor the map is put under.
		static void MapCamera()
		{
			GameObject camera = new GameObject("MapCamera");
			camera.AddComponent<Camera>();
			MenuCameraManager manager = camera.AddComponent<MenuCameraManager>();
			manager.meshAnchorParent = new GameObject("MapAnchor").transform;
		}

		// The menu's HUD: the buttons' handlers and the currency counters.
		static void Hud(GameObject canvas, string sceneKey)
		{
			GameObject hud = Child<SimpleMenuHUDController>(canvas, "HUD").gameObject;
			hud.AddComponent<MenuHUDButtonFuncs>().sceneKey = sceneKey;
			MenuCurrencyIndicatorMgr currency = hud.AddComponent<MenuCurrencyIndicatorMgr>();
			currency.energyText = Child<Text>(hud, "Stamina");
			currency.gameCurrencyText = Child<Text>(hud, "GameMoney");
			currency.premiumCurrencyText = Child<Text>(hud, "PremiumMoney");
			// The badges over the HUD's buttons, and the buttons of the endless, relay and daily
			// challenge modes.
			CallToActionButton.ActionType[] badges = {
				CallToActionButton.ActionType.LOOT_CHEST, CallToActionButton.ActionType.DAILY_REWARD, CallToActionButton.ActionType.MAIL,
				CallToActionButton.ActionType.CHARACTER_UNLOCK, CallToActionButton.ActionType.EQUIPABLE, CallToActionButton.ActionType.VENDOR };
			foreach (CallToActionButton.ActionType type in badges) {
				CallToActionButton badge = Child<CallToActionButton>(hud, type + "Button");
				badge.actionType = type;
				Placeholders.Fill(badge, false);
			}
			Placeholders.Fill(Child<EndlessButtonEnabler>(hud, "EndlessButton"), false);
			Placeholders.Fill(Child<RelayButtonUI>(hud, "RelayButton"), false);
			Placeholders.Fill(Child<DailyChallengeButtonUI>(hud, "DailyChallengeButton"), false);
			// The room titles MenuManager hides while a 3D menu is open.
			if (MenuManager.Instance != null && MenuManager.Instance.roomTitles == null) {
				MenuManager.Instance.roomTitles = new GameObject("RoomTitles");
			}
		}

		// A mode manager with the prefab references ModeManager.Awake dereferences.
		static T Mode<T>(string name, System.Action<GameObject> dress = null) where T : ModeManager
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			T mode = go.AddComponent<T>();
			mode.characterIconsPrefab = Resources.Load<SpriteList>("Placeholders/CharacterIcons");
			mode.itemIconsPrefab = Resources.Load<SpriteList>("Placeholders/ItemIcons");
			mode.statIconsPrefab = Resources.Load<SpriteList>("Placeholders/StatIcons");
			mode.botMetaDataPrefab = BotMetaData();
			mode.waitingBox = Child<WaitingBoxUI>(go, "WaitingBox");
			mode.waitingBox.messageText = Child<Text>(mode.waitingBox.gameObject, "Message");
			mode.precacheFontPrefabs = new GameObject[0];
			if (dress != null) {
				dress(go);
			}
			go.SetActive(true);
			return mode;
		}

		// The bots' reference data: an entry for each bot of the bot table (no sprite, no loot
		// table).
		static BotMetaData BotMetaData()
		{
			BotMetaData data = Resources.Load<BotMetaData>("Placeholders/BotMetaData");
			string bots = StaticDataManager.LoadDataFile("BotDb.json");
			if (data.metaDataEntries.Length == 0 && bots != null) {
				data.metaDataEntries = new JSONObject(bots, false).keys.Select(k => new BotMetaData.BotMetaDataEntry { name = k, lootTable = "" }).ToArray();
			}
			return data;
		}

		static T Child<T>(GameObject parent, string name) where T : Component
		{
			GameObject child = new GameObject(name);
			child.transform.SetParent(parent.transform, false);
			return child.AddComponent<T>();
		}
	}
}
