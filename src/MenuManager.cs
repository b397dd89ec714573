/*
 * Runs a menu scene that keeps a window of up to three spawned menus over the ordered list of menu
 * prefab names, switches the current menu on horizontal swipes and moves the camera to that menu's
 * volume. Awake waits for account data, and the player is initialized once it loads. Start spawns
 * the first two menus and counts their spawn callbacks until OnMenuStoppedEvent can be raised. The
 * player controller asks here whether a touch or swipe belongs to the player or to a menu, and
 * opening or closing a menu hides or shows the player and the room titles.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuManager : ModeManager
{
	public delegate void MenuManagerEvent();
	public delegate void OnMenuStopped();
	protected PlayerController player;
	protected CameraController cameraController;
    public MessageBoxUI msgBox;
	public YesNoBoxUI yesNoBox;
	public GameObject roomTitles;
	public MenuFactory MenuFactory { get; protected set; }
	[HideInInspector]
	public string[] menuPrefabNames;

	/// <summary>
	/// Slots 0, 1 and 2 hold the menus left of, at and right of the window's middle; slot 0 holds
	/// prefab leftMenuPrefabIndex, which Start sets to -1 because slot 0 begins empty.
	/// </summary>
	protected Menu[] spawnedMenus;
	protected int leftMenuPrefabIndex;
	public static event MenuManagerEvent OnUpdatePreviews;
	public event OnMenuStopped OnMenuStoppedEvent;
	
	protected static MenuManager instance;
	public static MenuManager Instance 
	{
		get 
		{ 
			return instance; 
		}

		private set
		{
			// The setter also registers this object as the base ModeManager instance.
			ModeManager.Instance = value;
			instance = value;
		}
	}

	public bool StoreMode{ get; set; }

	/// <summary>
	/// Spawn requests not yet answered by OnMenuSpawned; when it reaches zero, OnMenuStoppedEvent
	/// is raised.
	/// </summary>
	int outstandingSpawnEvents;
	Menu currentMenu;
	public Menu CurrentMenu 
	{ 
		get{ return currentMenu; }
		// Deactivate and activate run only when the menu changes, but the camera transition runs
		// on every assignment, so reassigning the same menu snaps the camera back to its volume.
		set 
		{
			if (currentMenu != value)
			{
				if (currentMenu != null)
				{
					currentMenu.OnMenuDeactivate();
				}
				currentMenu = value;
				if (currentMenu != null)
				{
					currentMenu.OnMenuActivate();
				}
			}
			TransitionToMenu(currentMenu);
		}
	}

	protected override void Awake()
	{
		StoreMode = false;
		player = FindObjectOfType<PlayerController>();
		// Subscribed before base Awake so the player's initialization is not missed.
		player.OnPlayerInitialized += OnPlayerInitialized;

		base.Awake();
	
		Instance = this;

		// firstRun is true only when an account name exists and the account is neither on its
		// first run nor temporary.
		bool firstRun = AccountManager.Instance.AccountName != null && !AccountManager.Instance.FirstRun && !AccountManager.Instance.TemporaryUser;
		AccountManager.Instance.AddAccountLoadedCallback(OnAccountLoaded, true);

		cameraController = player.gameObject.GetComponent<CameraController>();

		//Make sure we didn't leave a time scale set when we returned to the lodge from a course.
		TimeScaleManager.Clear();

        // Any state other than waiting for a new user or loaded means account data is still
        // pending, so a waiting box is shown; OnAccountLoaded hides it.
        if (AccountManager.Instance.State != AccountManager.AccountManagerState.ACCOUNTMGR_STATE_WAITING_FOR_NEW_USER && AccountManager.Instance.State != AccountManager.AccountManagerState.ACCOUNTMGR_STATE_LOADED)
        {
            ShowWaitingBox(LocalizationManager.Instance.GetLocalizedString("key_waiting_for_account_data", "Waiting for account data"), 3f);
        }
        else if (firstRun)
        {
            // Force reparse after a successfull connection to the main server, we might have pulled in saves from json
            AccountManager.Instance.ForceReparseLastJSONSave();
        }
        if (waitingBox)
        {
            waitingBox.InitForSlowConnections();
        }
	}

	void Start()
	{
        LevelLoader.OnMenuSceneLoaded();
        MenuFactory = new MenuFactory();

        spawnedMenus = new Menu[3];
        // With two or fewer names nothing is spawned, the counter stays at zero and no stop event
        // fires. Prefab 0 goes to the middle slot and prefab 1 to the right slot.
        if (menuPrefabNames.Length > 2)
        {
            leftMenuPrefabIndex = -1;
            outstandingSpawnEvents += 2;
            MenuFactory.SpawnMenu(menuPrefabNames[0], OnMenuSpawned, 1);
            MenuFactory.SpawnMenu(menuPrefabNames[1], OnMenuSpawned, 2);
        }
		
		DownloadOBB();
	}

	void DownloadOBB()
	{
		// On Android, when an expansion path exists but either the main or the patch OBB is
		// missing, a fetch is started.
		if(GooglePlayDownloader.RunningOnAndroid())
		{
			var expPath = GooglePlayDownloader.GetExpansionFilePath();
	    	if(expPath != null)
		    {
		    	if(GooglePlayDownloader.GetMainOBBPath(expPath) == null || GooglePlayDownloader.GetPatchOBBPath(expPath) == null)
		    	{
					GooglePlayDownloader.FetchOBB();
				}
			}
		}
	}

	void Update()
	{
		EventManager.ActivateGlobalEvents();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (AccountManager.Instance != null)
		{
			AccountManager.Instance.RemoveAccountLoadedCallback(OnAccountLoaded);
		}
        // Clears the static reference only if no other instance has replaced it.
        if (instance == this)
        {
            instance = null;
        }
	}

	/// <summary>
	/// Account load leads to player.Init, whose completion arrives in OnPlayerInitialized. That
	/// method removes this callback, so later account loads don't initialize the player again.
	/// </summary>
	void OnAccountLoaded()
	{
		HideWaitingBox();
		player.Init(CharacterManager.Instance.SelectedCharacter);
	}

	void OnPlayerInitialized(PlayerController player)
	{
		AccountManager.Instance.RemoveAccountLoadedCallback(OnAccountLoaded);
		PlayerSpawned(player);
	}

	public bool ShouldPlayerControllerIgnoreTouch(Vector3 touchPos)
	{
		// The touch goes to the player only when no movement node has control, the first touch is
		// not over UI and the root menu accepts swipes.
		return player.ControllingMovementNode != null
			|| IsTouchOverUIElement(touchPos)
			|| !MenuUIBase.RootMenuAcceptsSwipes();
	}

	public bool ShouldPlayerControllerIgnoreSwipe(Vector3 swipeDirection)
	{
		// While a movement node has control, every swipe is kept from the player, and an open menu
		// is closed when the node takes the swipe.
		if(player.ControllingMovementNode != null)
		{
			bool handled = player.ControllingMovementNode.HandleSwipe(swipeDirection);
			if(handled)
			{
				//Also close the vert menu if it was open...
				if(MenuManager.Instance.CurrentMenu != null)
				{
					CloseCurrentMenu();
				}
			}	
			return true;	
		}
		
		// Otherwise, while a 3D menu is current the player (hidden behind it) gets only a swipe the menu
		// takes; one it declines is kept from the player, so it can't dash into another menu's volume.
		// With no menu current, a swipe over the UI is kept from the player.
		if(MenuManager.Instance.CurrentMenu != null)
		{
			if(!HandleSwipe(swipeDirection))
			{
				return true;
			}
		}
		else if(IsTouchOverUIElement())
		{
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// The position argument is not read; the check uses the finger id of the first active touch
	/// and returns false when there are no touches.
	/// </summary>
	public bool IsTouchOverUIElement(Vector3? touchPos = null)
	{
		//First check the place where the swipe began to try and avoid triggering cameras for HUD movement
		if(Input.touchCount > 0)
			{
            return UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(Input.touches[0].fingerId);
			}

		return false;
	}

	public bool HandleSwipe(Vector3 swipeDirection)
	{
        // Requires a current menu. A loading menu takes no swipes, so the caller keeps them from
        // the player.
        if (CurrentMenu.Loading)
        {
            return false;
        }
        // Vertical wins only when |y| is strictly greater, so (3,-5) is vertical and (4,4) is
        // horizontal. A horizontal swipe is offered to the menu first and moves between menus only
        // if the menu declines it.
        if (Mathf.Abs(swipeDirection.y) > Mathf.Abs(swipeDirection.x))
		{
			return CurrentMenu.OnSwipeVertical(swipeDirection.y);
		}
		else
		{
			if(!CurrentMenu.OnSwipeHorizontal(swipeDirection.x))
			{
				// Horizontal swipe so move
				if (swipeDirection.x < 0)
				{
					// Example with four names, starting from [empty, P0, P1] and index -1: a left
					// swipe makes P1 current, sets the index to 0 and spawns P2 into slot 2,
					// giving [P0, P1, P2]. At the last prefab nothing is spawned; the window
					// shifts left and leaves slot 2 empty, which stops further left swipes.
					if (spawnedMenus[2] != null)
					{
						CurrentMenu = spawnedMenus[2];
						leftMenuPrefabIndex++;
						if (leftMenuPrefabIndex <= menuPrefabNames.Length - 3)
						{
							outstandingSpawnEvents++;
							MenuFactory.SpawnMenu(menuPrefabNames[(leftMenuPrefabIndex+2)], OnMenuSpawned, 2);
						}
						else
						{
							GameObject.Destroy(spawnedMenus[0].gameObject);
							spawnedMenus[0] = spawnedMenus[1];
							spawnedMenus[1] = spawnedMenus[2];
							spawnedMenus[2] = null;
						}
						return true;	
					}
				}
				else
				{
					// Mirrors the left swipe. When the index drops below 0, the rightmost menu is
					// destroyed and slot 0 is left empty, as at start.
					if (spawnedMenus[0] != null)
					{
						CurrentMenu = spawnedMenus[0];
						leftMenuPrefabIndex--;
						if (leftMenuPrefabIndex >= 0)
						{
							outstandingSpawnEvents++;
							MenuFactory.SpawnMenu(menuPrefabNames[leftMenuPrefabIndex], OnMenuSpawned, -1);
						}
						else
						{
							GameObject.Destroy(spawnedMenus[2].gameObject);
							spawnedMenus[2] = spawnedMenus[1];
							spawnedMenus[1] = spawnedMenus[0];
							spawnedMenus[0] = null;
						}
						return true;	
					}
				}
			}
			else
			{
				return true;
			}
		}

		return false;
	}

	void OnMenuSpawned(Menu menu, int index)
	{
		// The first menu that arrives becomes current, which activates it and moves the camera to
		// it.
		if (CurrentMenu == null)
		{
			CurrentMenu = menu;
		}
		if (index >= 0)
		{
			// An occupied target slot means the window is advancing. Slot 0 is despawned, and the
			// slots up to the target shift one place left before the new menu takes it.
			if (spawnedMenus[index] != null)
			{
				if (spawnedMenus[0] != null)
				{
					MenuFactory.DespawnMenu(spawnedMenus[0]);
				}
				
				for (int i=0; i<index && i<spawnedMenus.Length-1; i++)
				{
					spawnedMenus[i] = spawnedMenus[i+1];
				}
			}

			spawnedMenus[index] = menu;

			// Placed to the right of its left neighbour.
			if (index > 0 && spawnedMenus[index-1] != null)
			{
				PositionMenu(menu, spawnedMenus[index-1], 0.5f);
			}
		}
		else
		{
			// A negative index adds a menu on the left. The rightmost menu is despawned and the
			// others shift right. After the shift, slot 0 still holds the old left menu, which
			// serves as the neighbour to place against before slot 0 is overwritten.
			int i = spawnedMenus.Length-1;
			if (spawnedMenus[i] != null)
			{
				MenuFactory.DespawnMenu(spawnedMenus[i]);
			}
			
			for (; i>0; i--)
			{
				spawnedMenus[i] = spawnedMenus[i-1];
			}
			
			
			if (index < spawnedMenus.Length-1 && spawnedMenus[index+1] != null)
			{
				PositionMenu(menu, spawnedMenus[index+1], -0.5f);
			}
			
			spawnedMenus[0] = menu;
		}
		
		cameraController.UpdateCameraVolume();

		outstandingSpawnEvents--;
		
		// All needed menus spawned for the prefab config, so notify that stopping is acceptable...
		if (outstandingSpawnEvents == 0)
		{
			NotifyStopped();
		}
	}

	public void NotifyStopped()
	{
		if (OnMenuStoppedEvent != null )
		{
			OnMenuStoppedEvent();
		}
	}
	
	private void PositionMenu(Menu menu, Menu relativeTo, float offsetScale)
	{
		// Example: offsetSize values (10,2,0) and (6,4,0) with scale 0.5 give an offset of
		// (8,0,0). Zeroing y keeps both menus at the same height.
		Vector3 offset = (menu.offsetSize + relativeTo.offsetSize) * offsetScale;
		offset.y = 0;
		menu.transform.position = relativeTo.transform.position + offset;
	}

	public void TransitionToMenu(Menu menu)
	{
		cameraController.ForceToNewCameraVolume(menu.CameraVolume);
	}

	protected override void OnPlayerCameraVolumeChanged(CameraVolume oldCamVol, CameraVolume newCamVol)
	{
		// A camera volume that is not under a menu leaves the current menu unchanged.
		Menu menu = SceneUtils.GetComponentInParent<Menu>(newCamVol);
		if (menu != null)
		{
			// The field is assigned directly. This skips the property's deactivate call and the
			// forced camera move, because the camera is already at this volume. It is assigned after
			// opening, because reopening an active menu closes it, which clears the current menu.
			OpenParticularMenu(menu);
			currentMenu = menu;
		}
	}

	public void OpenParticularMenu(Menu mnu)
	{
		// Reopening an active menu closes it first, so it is deactivated before being activated
		// again. This method does not set the current menu.
		if (mnu.Active)
		{
			CloseParticularMenu(mnu);
		}

		mnu.OnMenuActivate();

		// Hide the player and debug rooms...
		player.IsVisible = false;
		roomTitles.SetActive(false);
	}

	public void CloseParticularMenu(Menu mnu)
	{
		if (mnu.Active)
		{
			mnu.OnMenuDeactivate();

			// Show the player and debug rooms...
			if(!player.CheckUpdateCharacter(CharacterManager.Instance.SelectedCharacter))
			{
				player.IsVisible = true;
			}
			roomTitles.SetActive(true);
			if (currentMenu == mnu)
			{
				// The field is cleared directly, so no camera transition or second deactivation
				// runs.
				currentMenu = null;
			}
		}
	}
	
	public void CloseCurrentMenu()
	{
		if (currentMenu != null)
		{
			CloseParticularMenu (currentMenu);
		}
	}

	public bool SelectButtonByName(string gameObjectName)
	{
		// Returns false when no menu is current.
		return CurrentMenu != null && CurrentMenu.SelectButtonByName(gameObjectName);
	}
	
	public void ShowMsgBox(string msg, MsgBoxCallback okCB)
	{
		// Does nothing when no box is assigned, and the callbacks are then never called.
		if (msgBox != null)
		{
			msgBox.Display( msg, okCB, false );
		}
	}
	
	public void ShowYesNoBox(string msg, MsgBoxCallback yesCB, MsgBoxCallback noCB)
	{
		if (yesNoBox != null)
		{
			yesNoBox.Display(msg, yesCB, noCB);
		}
	}

	public void RefreshPreviews()
	{
		// The event is static, so subscribers registered against any instance are notified.
		if(OnUpdatePreviews != null)
		{
			OnUpdatePreviews();
		}
	}
}
