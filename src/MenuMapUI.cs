using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public delegate void OnMenuMapFriendDataLoaded(List<MenuMapFriendProgress> friendInfo);

/// <summary>
/// Implements game logic for a UI overlay that shows the world map and handles touches
/// to that map.
/// </summary>
public class MenuMapUI : BaseWindow
{
	/// <summary>
	/// A level key; once it has been played, elite mode becomes selectable.
	/// </summary>
	static public string eliteModeUnlockLevelKey = "city20";
	
	/// <summary>
	/// The map of the world.
	/// </summary>
	public GameObject worldMapPrefab;
	protected Transform worldMapLocationMarker;
	protected MenuCameraManager menuCamera;
	
	public ButtonBase normalModeButton;
	public ButtonBase eliteModeButton;
	public Image eliteModeLockIcon;
	public Text eliteModeTipText;
	public ButtonBase godModeButton;

	public Transform overlayParent;
	public RawImage mapRenderImage;
	
	public GameObject missionHacksRoot;
	public MissionHacksList missionHacksList;
	public Text missionHacksFilterText;
	public string lastFilterText = string.Empty;

	public RectTransform[] mapExclusionRects;
	
	[HideInInspector] public List<MenuMapFriendProgress> friendsProgress;
	protected OnMenuMapFriendDataLoaded OnFriendDataLoaded;

	public static MenuMapUI Instance { get; protected set; }

	protected List<TouchEvent> touchEvents = new List<TouchEvent>();
	/// <summary>
	/// A touch position stamped with the frame time, used to estimate release velocity.
	/// </summary>
	protected struct TouchEvent
	{
		public Vector3 touchPos;
		public float touchTime;
		
		public TouchEvent(Vector3 _touchPos)
		{
			touchPos = _touchPos;
			touchTime = Time.time;
		}
	}
	
	protected bool touchStarted;
	protected Collider touchStartCollider;
	protected Vector3 lastTouchPos;
	
	public GameObject mapObject;
	protected Vector3    velocity       = Vector3.zero;

	public  float  minMapXLocalPosition          = -64.0f;
	public  float  maxMapXLocalPosition          =   4.0f;
	/// <summary>
	/// Distance past minMapXPosition or maxMapXPosition over which drag damping falls from 1 to 0.
	/// </summary>
	public  float  maxMapXSoftLimit              =   1.0f; // x coordinates past min and max positions at which velocity damps to zero
	/// <summary>
	/// Scales averaged pixel-per-second release speed into world-unit velocity for the fling.
	/// </summary>
	public  float  postUntouchVelocityMultiplier = 0.01666f; // multiply the calculated velocity by this value to make it fit us
	public  float  postUntouchVelocityTimeFrame = 0.2f; // take this many seconds in the past for velocity calculation
	protected float  minMapXPosition;
	protected float  maxMapXPosition;
	public Transform levelIndicatorPrefab;
	protected Transform levelIndicator;

	public ZoneSeekButton[] zoneButtons;
	public Text zoneNameText;

	public Color unselectedColor = Color.grey;
	public Color selectedColor = Color.yellow;
	public Color lockedColor = Color.black;

	/// <summary>
	/// A null unlock level means the zone is always unlocked. Keys must match
	/// ZoneSeekButton.zoneName and the "&lt;zone&gt;Node" child names.
	/// </summary>
	static public Dictionary<string, string> zoneUnlockLevels = new Dictionary<string, string>() {
		{ "City", null },
		{ "Forest", "forest01" },
		{ "Industrial", "industrial01" }
	};
	protected bool centeringOnNode = false;
	protected bool openPreviewWhenCentered;
	protected Transform targetNode;

	private void Awake()
	{
		Instance = this;
	}
	
	#region BaseUI overrides
	
	/// <summary>
	/// Overridden from UIBase.
	/// </summary>
	/// <param name="factory">Object factory to use for loading prefabs.</param>
	public override void Init(BaseWindowFactory f, WindowStackEntry w, bool editorMode = false)
	{
		// If the EventDb isn't loaded, go ahead and load the event data.  We need it for the HAP meter!
		if(!StaticDataManager.IsDataLoaded("EventDb"))
		{
			EventManager.LoadEventData();
		}
		// Without the menu camera the window closes itself and returns before base.Init.
		menuCamera = FindObjectOfType(typeof(MenuCameraManager)) as MenuCameraManager;
		if (menuCamera == null)
		{
			Debug.LogError("No MenuCameraManager found, cannot open map!!");
			OnClose();
			return;
		}
		else
		{
			worldMapLocationMarker = menuCamera.meshAnchorParent;
		}
		
		Instance = this;
		menuCamera.Init();
		
		// Removing before adding keeps a repeated Init from registering the handlers twice.
		SwipeManager.Instance.OnTouch -= OnTouch;
		SwipeManager.Instance.OnTouch += OnTouch;
		
		SwipeManager.Instance.OnTouchMove -= OnTouchMove;
		SwipeManager.Instance.OnTouchMove += OnTouchMove;
		
		SwipeManager.Instance.OnUntouch -= OnUntouch;
		SwipeManager.Instance.OnUntouch += OnUntouch;
		UpdateModeButtons();

		// turn off the mission hacking
		if (missionHacksRoot != null)
		{
			missionHacksRoot.SetActive(false);
		}

		if(!StaticDataManager.IsDataLoaded("EventDb"))
		{
			EventManager.LoadEventData();
		}
		
		base.Init(f, w, editorMode);
	}
	
	/// <summary>
	/// Called after we've been pushed and are on top of the UIStateManager stack.
	/// </summary>
	public override void OnWindowPostInit()
	{
		// show the map
		ShowMap();
	
		base.OnWindowPostInit();
	}

	private void Update()
	{
		if (centeringOnNode)
		{
			Vector3 hitPos = menuCamera.GetComponent<Camera>().ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 0));
			// Each frame the map moves 3 × dt of the remaining gap, with dt capped at 0.05 so a
			// slow frame can't overshoot. For example, a gap of 2 units at dt 0.05 moves 0.3.
			MoveMap(new Vector3((hitPos.x - targetNode.position.x) * 3 * Mathf.Clamp(Time.deltaTime, 0, 0.05f), 0, 0), true, false);
			// Approximately is very strict, so centering keeps running for many frames. Apart from
			// this line, only a new touch clears it.
			centeringOnNode = !Mathf.Approximately(hitPos.x, targetNode.position.x);
			
			if(openPreviewWhenCentered)
			{
				// The preview opens once the node is within 0.3 units of centre, before centering
				// has finished.
				if(Mathf.Abs(hitPos.x - targetNode.position.x) <= 0.3f)
				{
					openPreviewWhenCentered = false;
					
					LoadLevelButton loadLevelButtonScript = targetNode.GetComponent<LoadLevelButton>();
					
					if (loadLevelButtonScript != null)
					{
						loadLevelButtonScript.HandleButtonClick();
					}
				}
			}
		}
		else if (!Mathf.Approximately(velocity.x, 0))
		{
			// Momentum is clamped, so a fling stops dead at the bounds rather than overshooting.
			MoveMap(velocity * Time.deltaTime, true, false);
			// The decay is geometric. At 60 fps the factor is about (1 - 0.0167) × 0.925 ≈ 0.91
			// per frame.
			velocity *= (1 - Time.deltaTime) * 0.925f;
		}
		else if (!touchStarted && mapObject != null)
		{
			if (mapObject.transform.position.x < minMapXPosition)
			{
				// Snap-back runs only when there is no centering, no momentum and no finger down.
				// Each frame it closes 3 × dt of the overshoot.
				MoveMap(new Vector3((minMapXPosition - mapObject.transform.position.x) * 3 * Time.deltaTime, 0, 0), false, false);
			}
			else if (mapObject.transform.position.x > maxMapXPosition)
			{
				MoveMap(new Vector3((maxMapXPosition - mapObject.transform.position.x) * 3 * Time.deltaTime, 0, 0), false, false);
			}
		}
	}

	private void UpdateModeButtons()
	{
		ColorBlock unselected = new ColorBlock(); // use to set NORMAL and ELITE to unselected
		ColorBlock selected = new ColorBlock(); // use to set NORMAL or ELITE to selected
		
		selected.normalColor = selectedColor;
		unselected.normalColor = unselectedColor;
		
		selected.highlightedColor = selected.normalColor;
		unselected.highlightedColor = unselected.normalColor;
		
		// Pressed and disabled both use lockedColor, so a locked elite button shows lockedColor.
		selected.pressedColor = selected.disabledColor = unselected.pressedColor = unselected.disabledColor = lockedColor;
		selected.colorMultiplier = unselected.colorMultiplier = 1.0f;
		selected.fadeDuration = unselected.fadeDuration = 0.1f;
		
		bool eliteAvailable = AccountManager.Instance.HasUserPlayedLevel(eliteModeUnlockLevelKey);
		
		if (normalModeButton != null)
		{
			normalModeButton.gameObject.SetActive(true);
			normalModeButton.colors = (AccountManager.Instance.Difficulty == AccountManager.LevelDifficulty.NORMAL) ? selected : unselected;
		}
		
		if (eliteModeButton != null)
		{
			eliteModeButton.gameObject.SetActive(true);
			eliteModeButton.interactable = eliteAvailable;
			eliteModeButton.colors = (AccountManager.Instance.Difficulty == AccountManager.LevelDifficulty.ELITE) ? selected : unselected;
		}
		
		if (eliteModeTipText != null)
		{
			eliteModeTipText.text = string.Empty;
			
			LevelDetails unlockLevel = LevelLoader.GetLevelDetailsByKey(eliteModeUnlockLevelKey, AccountManager.LevelDifficulty.MAX_DIFF);
			
			if (unlockLevel != null)
			{
				// Shows only the text before the first ':' of the unlock level's name. For
				// example, "A: B" shows "A".
				string[] parts = unlockLevel.displayName.Split(':');
				
				if (parts.Length >= 2)
				{
					eliteModeTipText.text = parts[0];
				}
				else
				{
					eliteModeTipText.text = unlockLevel.displayName;
				}
			}
		}
		
		if (eliteModeLockIcon != null)
		{
			eliteModeLockIcon.gameObject.SetActive(!eliteAvailable);
		}
		
		if (godModeButton != null)
		{
			godModeButton.gameObject.SetActive(false);
			godModeButton.colors = (AccountManager.Instance.Difficulty == AccountManager.LevelDifficulty.GODLY) ? selected : unselected;
		}
		
		// Mode changes re-send cached friend data so listeners can redraw for the new difficulty.
		if (friendsProgress != null && OnFriendDataLoaded != null)
		{
			OnFriendDataLoaded(friendsProgress);
		}
	}
	
	private void UpdateZoneButtons()
	{
		// look up unlock status by zone
		Dictionary<string, bool> unlockStatuses = new Dictionary<string, bool>();
		
		ZoneSeekButton closestZoneButton = null; // the button for the best node to be at center screen
		ZoneSeekButton curZoneButton = null; // the button for the node actually at center screen
		
		float closestZoneDistance = float.MaxValue;


		foreach (ZoneSeekButton zoneSeek in zoneButtons)
		{
			string zoneName = zoneSeek.zoneName;
			
			// a zone is unlocked when its unlock level is available or already played at the current difficulty
			bool bUnlocked = false;
			// A zone missing from zoneUnlockLevels stays locked.
			if (zoneUnlockLevels.ContainsKey(zoneName))
			{
				if (zoneUnlockLevels[zoneName] != null)
				{
					LevelDetails unlockLevel = LevelLoader.GetLevelDetailsByKey(zoneUnlockLevels[zoneName], AccountManager.Instance.Difficulty);
					
					if (unlockLevel != null)
					{
                        int playerScore;
                        bool played;
                        CantPlayLevelResults availability = (CantPlayLevelResults)LevelMeta.CheckLevelAvailability(unlockLevel, 
                                                             out playerScore, 
                                                             out played, 
                                                             AccountManager.Instance.Arduousness);
						bUnlocked = availability == CantPlayLevelResults.CAN_PLAY || availability == CantPlayLevelResults.HAS_PLAYED; // actually unlocked
					}
				}
				else
				{
					bUnlocked = true; // no unlock level means unlocked
				}
			}
			
			// Two zoneButtons with the same zoneName would make Dictionary.Add throw.
			unlockStatuses.Add(zoneName, bUnlocked);
			
			Transform zonePos = GetZoneNode(zoneName);
			if (zonePos != null)
			{
				// While centering, distances are measured from the target node, so the highlight
				// and zone name jump ahead to the destination.
				Vector3 screenCenter = centeringOnNode ? targetNode.position : menuCamera.GetComponent<Camera>().ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 0));
				float dist = screenCenter.x - zonePos.position.x;
				
				// Only nodes at most 0.6 units right of centre count, and the smallest distance
				// wins. closestZoneDistance tightens only for unlocked zones, so a locked zone can
				// become curZoneButton while the highlight stays on the nearest unlocked one. The
				// result depends on the order of zoneButtons.
				if (dist >= -0.6f && dist < closestZoneDistance)
				{
					if (bUnlocked)
					{
						closestZoneButton = zoneSeek;
						closestZoneDistance = dist;
					}
					curZoneButton = zoneSeek;
				}
			}
		}
		
		// override the text at the bottom
		foreach (ZoneSeekButton zoneSeek in zoneButtons)
		{
			string zoneName = zoneSeek.zoneName;
			
			if (zoneSeek == curZoneButton)
			{
				// For example, "Forest" looks up "key_zone_forest", falling back to "Zone:
				// Forest".
				string locKey = "key_zone_" + zoneName.ToLower();
				zoneNameText.text = LocalizationManager.Instance.GetLocalizedString(locKey, "Zone: " + zoneName);
			}
			
			zoneSeek.UpdateState(unlockStatuses.ContainsKey(zoneName) && unlockStatuses[zoneName], zoneSeek == closestZoneButton);
		}
	}

	/// <summary>
	/// Called when this object is about to be destroyed.
	/// </summary>
	protected override void OnDestroy()
	{
		SwipeManager.Instance.OnTouch -= OnTouch;
		SwipeManager.Instance.OnTouchMove -= OnTouchMove;
		SwipeManager.Instance.OnUntouch -= OnUntouch;
		
		base.OnDestroy();

		// Only clears Instance if no newer window has taken it over.
		if (Instance == this)
		{
			Instance = null;
		}
	}
	
	public override void OnWindowActivate()
	{
		menuCamera.FreezeCamera = false;
		menuCamera.UnzoomCamera(0.001f);
		velocity = Vector3.zero;
		touchStarted = false;
		
		// --- Query friends progress so we can display it on the map ---
		ClientRequests.Instance.GetFriendsInfo(FriendsRequestCallback, null);

		base.OnWindowActivate();
	}
	
	/// <summary>
	/// Updates display of this UI element.
	/// </summary>
	/// <param name="sceneKey">Name of the new scene if passed, empty otherwise.</param>
	public override void UpdateDisplay(string sceneKey)
	{
		UpdateModeButtons();
		UpdateZoneButtons();

		base.UpdateDisplay(sceneKey);
	}

	/// <summary>
	/// Called to do some window-level processing.
	/// </summary>
	public override void OnWindowShown()
	{
		// Always default to non-team mode
		AccountManager.Instance.ChallengeMode = false;
		
		// If we came here intending to show us in a specific difficulty, default to that difficulty.
		string mapOpenDifficulty = UIStateManager.Instance.GetCurrentSceneVar("MapOpenDifficulty");
		if (mapOpenDifficulty != null && mapOpenDifficulty != string.Empty)
		{
			// Enum.Parse throws for a name that isn't a LevelDifficulty member. Values other than
			// NORMAL and ELITE are consumed without changing difficulty.
			AccountManager.LevelDifficulty difficulty = (AccountManager.LevelDifficulty)System.Enum.Parse(typeof(AccountManager.LevelDifficulty), mapOpenDifficulty);
			if (difficulty == AccountManager.LevelDifficulty.NORMAL)
			{
				OnNormalDifficulty();
			}
			else if (difficulty == AccountManager.LevelDifficulty.ELITE)
			{
				OnEliteDifficulty();
			}
			
			// Popping the variable means the requested difficulty applies only to this opening.
			UIStateManager.Instance.PopCurrentSceneVar("MapOpenDifficulty");
		}

		base.OnWindowShown();
		
		if (mapObject != null)
		{
			mapObject.SetActive(true);
		}

		// force an update of the ngui widget buttons
		normalModeButton.gameObject.SetActive(false);
		normalModeButton.gameObject.SetActive(true);
		eliteModeButton.gameObject.SetActive(false);
		eliteModeButton.gameObject.SetActive(true);
	}

	/// <summary>
	/// Called to do some window-level processing.
	/// </summary>
	public override void OnWindowHidden()
	{
		base.OnWindowHidden();

		if (mapObject != null && mapObject.activeInHierarchy)
		{
			mapObject.SetActive(false);
		}
	}

	/// <summary>
	/// Overridden by child classes to define what they do when: the close button is hit.
	/// </summary>
	public override void OnClose()
	{
		// Undoes the fog switch-off done in ShowMap.
		RenderSettings.fog = true;
		if (mapObject != null)
		{
			Destroy(mapObject);
			mapObject = null;
		}
		
		if (levelIndicator != null)
		{
			Destroy(levelIndicator.gameObject);
			levelIndicator = null;
		}
		
		base.OnClose();
	}
	#endregion
	
	#region Map Touch Event Callbacks
	/// <summary>
	/// Checks if this particular instance of the Map UI is the one capturing touches.
	/// </summary>
	/// <returns><c>true</c>, if this instance of the map is on top of the UIStateManager's stack, <c>false</c> otherwise.</returns>
	private bool MapIsOnTop()
	{
		return UIStateManager.Instance != null && UIStateManager.Instance.IsAnyWindowOpen() && UIStateManager.Instance.PeekWindow(UIStateManager.Instance.CurrentSceneName).uid == window.uid;
	}
	
	private void OnTouch(Vector2 touchPos, int fingerId)
	{
		// Only finger 0 is tracked, and only while this window is on top of the stack.
		if (fingerId == 0 && MapIsOnTop())
		{
			lastTouchPos = touchPos;
			// A touch that starts outside the map image doesn't drag yet. OnTouchMove can start
			// the drag when the finger slides onto the map, but touchStartCollider stays null, so
			// no button fires on release.
			touchStarted = InputUtils.CheckForRectInput(mapRenderImage.GetComponent<RectTransform>(), touchPos);
			touchStartCollider = touchStarted ? GetHitCollider(touchPos) : null;
			
			velocity = Vector3.zero;
			
			centeringOnNode = false;
			
			touchEvents.Clear();
			if (!touchStarted)
			{
				touchEvents.Add(new TouchEvent(touchPos));
			}
		}
	}
	
	private void OnTouchMove(Vector2 touchPos, int fingerId)
	{
		if (fingerId == 0 && MapIsOnTop())
		{
			if (!touchStarted)
			{
				touchStarted = InputUtils.CheckForRectInput(mapRenderImage.GetComponent<RectTransform>(), touchPos);
			}
			if (touchStarted)
			{
				// A drag moves 0.01 world units per pixel (100 px gives 1 unit). It is unclamped
				// but soft-limited, so pulling past an edge slows down.
				MoveMap(new Vector3((touchPos.x - lastTouchPos.x) * 0.01f, 0, 0), false, true);
				lastTouchPos = touchPos;
				
				touchEvents.Add(new TouchEvent(touchPos));
				// Keeps at most 50 samples, which is enough to cover the velocity time frame.
				if (touchEvents.Count > 50)
				{
					touchEvents.RemoveAt(0);
				}
			}
		}
	}
	
	private void OnUntouch(Vector2 touchPos, int fingerId)
	{
		if (touchStarted && !Application.isLoadingLevel && fingerId == 0)
		{
			touchEvents.Add(new TouchEvent(touchPos));
			
			// A fling only starts when the map is strictly inside its bounds. When released past
			// an edge, velocity stays zero, so Update eases the map back instead.
			if (mapObject.transform.position.x > minMapXPosition && mapObject.transform.position.x < maxMapXPosition)
			{
				float cleanupTime = 0;
				float sampleXVelocityTotal = 0;
				int sampleCount = 0;
				// Walks the history newest to oldest and averages the per-step velocities, not
				// total distance over total time, stopping once postUntouchVelocityTimeFrame
				// seconds are covered. At least one step is always counted when two or more events
				// exist.
				for (int touchIndex = touchEvents.Count - 1; touchIndex >= 1; touchIndex--)
				{
					float sampleTouchTime = touchEvents[touchIndex].touchTime - touchEvents[touchIndex - 1].touchTime;
	
					float sampleXPosition = touchEvents[touchIndex].touchPos.x;
					float sampleXPreviousPosition = touchEvents[touchIndex - 1].touchPos.x;
					
					float sampleXDistance = sampleXPosition - sampleXPreviousPosition;
					float sampleXVelocity = sampleXDistance / sampleTouchTime;
	
					cleanupTime       += sampleTouchTime;
					sampleXVelocityTotal += sampleXVelocity;
					sampleCount++;
					
					if (cleanupTime >= postUntouchVelocityTimeFrame) break;
				}
				if (sampleCount > 0)
				{
					// Converts screen pixels per second into world units per second. For example,
					// steps of 10 px every 1/60 s average 600 px/s, which becomes about 10
					// units/s.
					velocity.x = (sampleXVelocityTotal / sampleCount) * postUntouchVelocityMultiplier;
				}
			}
			
			if (InputUtils.CheckForRectInput(mapRenderImage.GetComponent<RectTransform>(), touchPos))
			{
				// Check if a collider at touch position that matches the touchStartCollider exists at time of untouch.				
				Collider touchEndCollider = GetHitCollider(touchPos);
				// A map button fires only if the same collider is under the finger at both press
				// and release.
				if (touchStartCollider != null && touchStartCollider == touchEndCollider)
				{
					ButtonBase buttonScript = touchStartCollider.GetComponent<ButtonBase>();
					if (buttonScript != null)
					{
						buttonScript.OnTouch();
					}
				}
			}
		}
		
		// Cleared on every release, including other fingers and releases during level loading.
		touchStarted = false;
	}
	#endregion
	
	#region MapUI Public API
	
	/// <summary>
	/// Gets the collider of the object under the touch -- as if it were passed to Physics.Raycast.
	/// </summary>
	/// <returns>The hit collider.</returns>
	/// <param name="touchPos">Touch position.</param>
	private Collider GetHitCollider(Vector3 touchPos)
	{
		if (menuCamera != null && menuCamera.GetComponent<Camera>() != null)
		{
			RaycastHit hit;
			Vector3 normCoord = Vector3.zero;
			if (mapRenderImage != null)
			{
				Rect rect = mapRenderImage.GetPixelAdjustedRect();
				Vector3 localPos = mapRenderImage.rectTransform.InverseTransformPoint(touchPos);
				
				if(rect.Contains(new Vector2(localPos.x, localPos.y)))
				{
					// Maps the touch inside the RawImage to 0..1 viewport coordinates for the
					// camera that renders the map. For example, with xMin -200 and width 400,
					// local x 100 gives 0.75.
					normCoord.x = (localPos.x - rect.xMin) / (rect.xMax - rect.xMin);
					normCoord.y = (localPos.y - rect.yMin) / (rect.yMax - rect.yMin);
				}
				else
				{
					return null;
				}
			}
			else
			{
				normCoord = new Vector3(touchPos.x / menuCamera.GetComponent<Camera>().pixelWidth, touchPos.y / menuCamera.GetComponent<Camera>().pixelHeight, 0.0f);
			}
	
			// Only colliders on the "UI" layer within 100 units are hit.
			if (Physics.Raycast(menuCamera.GetComponent<Camera>().ViewportPointToRay(normCoord), out hit, 100, 1 << LayerMask.NameToLayer("UI")))
			{
				return hit.collider;
			}
		}
		return null;
	}
	
	public Vector3 GetScreenPositionFromWorldPosition(Vector3 worldPosition)
	{
		if (menuCamera != null && menuCamera.GetComponent<Camera>() != null)
		{
			if(mapRenderImage != null)
			{
				Vector3 position = menuCamera.GetComponent<Camera>().WorldToViewportPoint(worldPosition);
				Rect rect = mapRenderImage.GetPixelAdjustedRect();
				Vector3 screenPoint = Vector3.zero;
				// The inverse of the mapping in GetHitCollider. It treats the rect as centred on
				// its pivot, so viewport 0.75 on a width of 400 gives local x 100.
				screenPoint.x = position.x * rect.width - rect.width * 0.5f;
				screenPoint.y = position.y * rect.height - rect.height * 0.5f;
				return mapRenderImage.rectTransform.TransformPoint(screenPoint);
			}
			
			return menuCamera.GetComponent<Camera>().WorldToScreenPoint(worldPosition);
		}
		
		return Vector3.zero;
	}
	
	/// <summary>
	/// Called by a UIButtonMessage widget object when in the editor when a widget is clicked.
	/// Sets the difficulty to "Normal".
	/// </summary>
	public void OnNormalDifficulty()
	{
		AccountManager.Instance.Difficulty = AccountManager.LevelDifficulty.NORMAL;
		UpdateModeButtons();
		UpdateZoneButtons();
	}
	
	/// <summary>
	/// Called by a UIButtonMessage widget object when in the editor when a widget is clicked.
	/// Sets the difficulty to "Elite".
	/// </summary>
	public void OnEliteDifficulty()
	{
		AccountManager.Instance.Difficulty = AccountManager.LevelDifficulty.ELITE;
		UpdateModeButtons();
		UpdateZoneButtons();
	}

	/// <summary>
	/// Called by a UIButtonMessage widget object when in the editor when a widget is clicked.
	/// Sets the difficulty to "Godly".
	/// </summary>
	public void OnGodlyDifficulty()
	{
		Debug.LogWarning("Godly difficulty is not implemented yet.");

		AccountManager.Instance.Difficulty = AccountManager.LevelDifficulty.GODLY;
		
		UpdateModeButtons();
		UpdateZoneButtons();
	}

	public void OnMenuClose()
	{
		OnClose();
	}

	/// <summary>
	/// Shows the map prefab loading it if necessary.
	/// </summary>
	protected void ShowMap()
	{
		// The map is instantiated once. Later calls do nothing until OnClose destroys it.
		if (worldMapPrefab != null && mapObject == null)
		{
			mapObject = GameObject.Instantiate(worldMapPrefab) as GameObject;
			
			if (mapObject == null)
			{
				Debug.LogError(string.Format("MenuMapUI.UpdateMapObject() failed to load the prefab: '{0}'.", worldMapPrefab.ToString()));
				return;
			}
			
			// Force the map position to follow the map (simpleton icon) in the scene.
			worldMapLocationMarker.gameObject.SetActive(true);
			menuCamera.gameObject.SetActive(true);
			
			mapObject.transform.parent        = worldMapLocationMarker;
			mapObject.transform.localPosition = worldMapPrefab.transform.localPosition;
			mapObject.transform.localRotation = worldMapPrefab.transform.localRotation;
			mapObject.transform.localScale    = worldMapPrefab.transform.localScale;
	
			// World-space bounds are fixed when the map is created. Moving the marker afterwards
			// does not update them.
			minMapXPosition = worldMapLocationMarker.transform.position.x + minMapXLocalPosition;
			maxMapXPosition = worldMapLocationMarker.transform.position.x + maxMapXLocalPosition;
	
			RenderSettings.fog = false;
				
			worldMapLocationMarker.gameObject.SetActive(true); // Must be activated for X to actually slide or OnTouch to fire.
			menuCamera.gameObject.SetActive(true);     // Must be activated for raytracing for touch when the MapUI opens.
		}
	}
	
	/// <summary>
	/// Takes a vector and moves the map in the world by that amount, damping near the edges and clamping if requested.
	///
	/// @param move         The vector that you wish to move that map by
	/// @param clamp        Whether or not to clamp the map at the edges, defaults to true
	/// @param useSoftLimit Whether or not to damp the movement past the edges, defaults to true
	/// </summary>
	private void MoveMap(Vector3 move, bool clamp = true, bool useSoftLimit = true)
	{
		float damping = 1.0f;
		if (useSoftLimit)
		{
			if (mapObject.transform.position.x < minMapXPosition)
			{
				// Damping falls linearly with overshoot. With maxMapXSoftLimit at 1.0, 0.25 past
				// the edge gives 0.75, and 1.0 or more past gives 0, which stops the drag.
				// maxMapXSoftLimit must be positive.
				damping = Mathf.Clamp01(1 - (minMapXPosition - mapObject.transform.position.x) / maxMapXSoftLimit);
			}
			else if (mapObject.transform.position.x > maxMapXPosition)
			{
				damping = Mathf.Clamp01(1 - (mapObject.transform.position.x - maxMapXPosition) / maxMapXSoftLimit);
			}
		}
		Vector3 newPos = mapObject.transform.position + move * damping;
		if (clamp)
		{
			newPos.x = Mathf.Clamp(newPos.x, minMapXPosition, maxMapXPosition);
		}
		mapObject.transform.position = newPos;
		
		UpdateZoneButtons();
	}

	

	/// <summary>
	/// Centers the map on the passed in node transform.
	/// </summary>
	/// <param name='node'>
	/// The centered node transform
	/// </param>
	/// <param name='openPreviewWhenCentered'>
	/// Should we open the preview window when the node is centered.
	/// </param>
	/// <param name='isZoneNode'>
	/// Is this a "Zone Center" node instead of a level node?
	/// </param>
	public void HandleOnLevelMetaCenter(Transform node, bool _openPreviewWhenCentered, bool isZoneNode)
	{
	}

	/// <summary>
	/// Centers the on node.
	/// </summary>
	/// <param name='node'>
	/// The centered node transform
	/// </param>
	/// <param name='_openPreviewWhenCentered'>
	/// Should we open the preview window when the node is centered.
	/// </param>
	/// <param name='isZoneNode'>
	/// Is this a "Zone Center" node instead of a level node?
	/// </param>
	public void CenterOnNode(Transform node, bool _openPreviewWhenCentered, bool isZoneNode = false)
	{
		centeringOnNode = true;
		openPreviewWhenCentered = _openPreviewWhenCentered;
		targetNode = node;
		
		if(!isZoneNode)
		{
			if (levelIndicator != null)
			{
				Destroy(levelIndicator.gameObject);
			}
			// Only one indicator exists at a time. It is parented to the node, so it scrolls with
			// the map.
			levelIndicator = (Transform)GameObject.Instantiate(levelIndicatorPrefab);
			levelIndicator.parent = node;
			levelIndicator.localPosition = Vector3.zero;
			levelIndicator.localRotation = Quaternion.identity;
		}
	}
	
	public void AddFriendDataLoadedCallback(OnMenuMapFriendDataLoaded callback)
	{
		// Removing first keeps a callback from being registered twice. It fires at once if data
		// has already arrived.
		OnFriendDataLoaded -= callback;
		OnFriendDataLoaded += callback;
		
		// If we've already got the friend info, fire off the callback.
		if(friendsProgress != null)
		{
			callback(friendsProgress);
		}
	}
	
	public void RemoveFriendDataLoadedCallback(OnMenuMapFriendDataLoaded callback)
	{
		OnFriendDataLoaded -= callback;
	}
	#endregion
	
	#region CASH CALLBACKS
	
	private void FriendsRequestCallback(WWW request, float timer)
	{
		if (ClientRequests.DidRequestError(request, timer, "GetFriendInfo")) 
		{
			// Failed to get friends info.  Sorry!
			return;
		}
		
		JSONObject serverResponse = new JSONObject(request.text);
		// Each successful response replaces the list. On error, the previous list is kept.
		friendsProgress = new List<MenuMapFriendProgress>();
		
		if (serverResponse != null)
		{
			// Loop through all the users we got back and insert them into the list of friends.
			int userCount = (int)serverResponse.GetField("Count").n;
			
			if (userCount > 0)
			{
				// Loop through the returned users and find their levels, then add them to the list.
				for (int infoIndex = 0; infoIndex < serverResponse.keys.Count; infoIndex++)
				{
					// Not a number?  Skip this entry!
					long userId = -1;
					// Keys that aren't numeric account ids, such as "Count", are skipped.
					if (!long.TryParse(serverResponse.keys[infoIndex], out userId))
					{
						continue;
					}
					
					// Hold on to the JSON object for the user.
					JSONObject user = serverResponse.list[infoIndex];
					
					// Make a new MenuMapFriendProgress object.
					MenuMapFriendProgress newFriendProgress = new MenuMapFriendProgress();
					
					// Store the data in the new object.
					newFriendProgress.userAccountId = userId;		
					newFriendProgress.name = JsonUtils.GetFieldEncodedStringFromJSON(user, "accountName", string.Empty);
					user.GetField(ref newFriendProgress.facebookId, "facebookID", string.Empty);
					
					// Unpack all of the missions this user has played, look up the level details, and keep the furthest one per difficulty.
					JSONObject levelData = user.GetField("levels");
					Dictionary<string, Level.LevelStatus> tempLevelDataDictionary = new Dictionary<string, Level.LevelStatus>();
					if (levelData)
					{
						AccountManager.UnpackLevelScores(levelData, tempLevelDataDictionary, false);
						foreach (string key in tempLevelDataDictionary.Keys)
						{
							LevelDetails levelDetails = LevelLoader.GetLevelDetailsByKey(key, AccountManager.LevelDifficulty.MAX_DIFF);
							if (levelDetails != null)
							{
								// currentMissions is indexed by the difficulty enum value and
								// keeps the highest levelNum seen for each difficulty.
								int difficultyIndex = (int)levelDetails.difficulty;
								// Make sure current level is set if we haven't set it before, or this is further ahead than we've ever gotten.
								if (newFriendProgress.currentMissions[difficultyIndex] == null || levelDetails.levelNum > newFriendProgress.currentMissions[difficultyIndex].levelNum)
								{
									newFriendProgress.currentMissions[difficultyIndex] = levelDetails;
								}
							}
						}
					}
	
					// We did it!  We can add this new friend progress object to list.
					friendsProgress.Add(newFriendProgress);
				}
			}
			
			// We're done processing our friends' progress!
			if (OnFriendDataLoaded != null)
			{
				// Listeners are notified even when no users came back, and then receive an empty
				// list.
				OnFriendDataLoaded(friendsProgress);
			}
		}
	}
	#endregion
	
	public void OnMissionHacksCloseButton()
	{
		if (missionHacksRoot != null)
		{
			missionHacksRoot.SetActive(false);
		}
	}
	
	public void OnMissionHacksGoButton()
	{
		if (missionHacksList != null && missionHacksList.selectedItem != null)
		{
			MissionHacksListItem item = missionHacksList.selectedItem;
			LevelLoader.LoadLevel(item.ZoneDetails, item.LevelDetails, CharacterManager.Instance.SelectedCharacter);
		}
	}
	
	// Find the map node for a zone, e.g. "CityNode".
	public Transform GetZoneNode(string zoneName)
	{
		// Look for the transform and log an error if we can't find it
		string nodeName = zoneName + "Node";
		Transform zoneNode = null;
		
		// Before the map exists this returns null without logging.
		if (mapObject != null)
		{
			zoneNode = SceneUtils.GetChildByName(mapObject.transform, nodeName, true);
			if (zoneNode == null)
			{
				Debug.LogError("Unable to find map node named " + nodeName + " for zone " + zoneName);
			}
		}
		
		return zoneNode;
	}
	
	public void ScrollToZone(string zoneName)
	{
		Transform zoneNode = GetZoneNode(zoneName);
		if (zoneNode != null)
		{
			CenterOnNode(zoneNode, false, true);
		}		
	}
}
