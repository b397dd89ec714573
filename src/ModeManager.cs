using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using Prime31;
using DeltaDNA;
using Debug = UnityEngine.Debug;

/// <summary>
/// Abstract base for play modes. Awake sets up shared data, and OnDestroy clears Instance only
/// while it still refers to this object.
/// </summary>
public abstract class ModeManager : MonoBehaviour
{
	public SpriteList characterIconsPrefab;
	public SpriteList itemIconsPrefab;
	public SpriteList statIconsPrefab;
	public BotMetaData botMetaDataPrefab;
	public WaitingBoxUI waitingBox;

	// All fonts instantiated as objects inside these prefabs will be precached to prevent texture hitching when used in the game.
	public GameObject[] precacheFontPrefabs;

	public PlayerController Player { get; protected set; }
	public static ModeManager Instance { get; protected set; }
	
	protected virtual void Awake()
	{
		// ClientRequests is added to this GameObject, so it is destroyed along with the mode
		// manager.
		ClientRequests crComp = gameObject.AddComponent<ClientRequests>();
		crComp.Init();

		// Tutorial Menu
		MenuUIManager menuManager = FindObjectOfType<MenuUIManager>();
		TutorialManager.tutorialMenu = SceneUtils.GetComponentInChildren<TutorialMenu>(menuManager);

		BotDatabase.botMetaData = GameObject.Instantiate(botMetaDataPrefab) as BotMetaData;

		//only if the account manager is not in the scene.
		if(AccountManager.Instance == null)
		{
			CharacterMeta.masterCharacterIconList = characterIconsPrefab.spriteList;
			LootItem.masterItemIconList = itemIconsPrefab.spriteList;
			StatListItem.InitIconsFromPrefab(statIconsPrefab);
			CharacterJaltaria.LoadXPDb();
			StoreManager.Create();
			VendorManager.Create();
			InventoryManager.Create();
			LootManager.LoadRecipes();
			LootManager.LoadLootChests();
			EquipableJaltaria.LoadEquipableDb();
			AccountManager.Create();
			CharacterManager.Create();
			BotDatabase.Load();
			WidgetDB.Load();
			WindowDB.Load();
			DailyQuests.InitializeDailyQuests();
			DailyQuests.InitializeAchievements();
			UIStateManager.Create();
			// This must stay after AccountManager.Create(), because SignIntoRemoteNotifications
			// returns early while AccountManager.Instance is null.
			SignIntoRemoteNotifications();
		}

		// Fonts are precached in every case, spread over frames by the coroutine.
		StartCoroutine( PrecacheFonts() );
	}
	
	public void AskForPushNotification()
	{
		MenuUIManager.Instance.ShowYesNoBox(LocalizationManager.Instance.GetLocalizedString("msg_ask_pushNotification", "Would you like notifications turned on?"), AcceptPushNotification);
	}
	
	public void AcceptPushNotification()
	{
		// The flag is set and saved before signing in, because SignIntoRemoteNotifications only
		// registers once PushNotificationAskingState_Done is true.
		AccountManager.Instance.PushNotificationAskingState_Done = true;
		AccountManager.Instance.SaveCookie();
		SignIntoRemoteNotifications();
	}
	
	public void SignIntoRemoteNotifications()
	{
		if(AccountManager.Instance == null)
		{
			Debug.Log ("SignIntoRemoteNotifications failed because it tried to run before there was an AccountManager instance.");
			return;
		}
		
		if(AccountManager.Instance.PushNotificationAskingState_Done == true)
		{
			Debug.Log ("SignIntoRemoteNotifications");
			GoogleCloudMessagingManager.registrationSucceededEvent += remoteRegistrationSucceeded;
			GoogleCloudMessaging.register( "YOUR_GCM_SENDER_ID" );
		}
	}
		
	/// <summary>
	/// Starts analytics once per account. isDeltaDnaStarted holds the account ID the SDK was last
	/// started for, and a different ID restarts the SDK. An account ID of 0 matches the initial
	/// value, so it never starts the SDK.
	/// </summary>
	public static void DeltaDNA()
	{
		if( 
			AccountManager.Instance == null ||
			isDeltaDnaStarted == AccountManager.Instance.AccountID
		)
		{
			return;
		}
		
		isDeltaDnaStarted = AccountManager.Instance.AccountID;
		
		// A running session is stopped first so that later events are attributed to the new
		// account ID.
		if (DDNA.Instance.HasStarted) 
		{
			DDNA.Instance.StopSDK( );
		}
		
		DDNA.Instance.ClientVersion = StaticDataManager.clientAppVersion.versionString;
		
		DDNA.Instance.StartSDK(	"YOUR_DELTADNA_ENVIRONMENT_KEY" ,	
								"http://collect.analytics.example/collect/api",	
								"http://engage.analytics.example", 
								AccountManager.Instance.AccountID.ToString()
		);

		// Event timestamps use AccountManager's server-offset UTC clock, which is read when each
		// event is stamped.
		DDNA.Instance.SetTimestampFunc( GetServerAdjustedTime ); 
	}
	
	private static DateTime? GetServerAdjustedTime()
	{
		return AccountManager.Instance.UTCNowWithOffset();
	}
	
	/// <summary>
	/// 0 means not started. Otherwise it holds the account ID the SDK was started with.
	/// </summary>
	protected static long isDeltaDnaStarted = 0;

	protected ModeManager()
	{
	}

	protected virtual void OnDestroy()
	{
		// The registration event is static, so the handler is removed here to stop it from
		// reaching a destroyed manager.
		GoogleCloudMessagingManager.registrationSucceededEvent -= remoteRegistrationSucceeded;
		if( Instance == this )
		{
			Instance = null;
		}
	}

	/// <summary>
	/// Deduplication key. The same font at another size or style needs its glyphs rasterised
	/// separately.
	/// </summary>
	private struct FontCacheEntry
	{
		public Font font;
		public int fontSize;
		public FontStyle fontStyle;

		public FontCacheEntry(Font font, int fontSize, FontStyle fontStyle)
		{
			this.font = font;
			this.fontSize = fontSize;
			this.fontStyle = fontStyle;
		}
	}

	/// <summary>
	/// Collects unique font/size/style triples, one prefab per frame, then requests one glyph row
	/// per frame. For example, 3 unique entries × 4 rows take 12 frames. Text under inactive
	/// children is not found.
	/// </summary>
	private IEnumerator PrecacheFonts()
	{
		// First go through all of the prefabs that need to precache fonts and find the unique entries
		List<FontCacheEntry> fontEntries = new List<FontCacheEntry>();
		foreach( GameObject prefab in precacheFontPrefabs )
		{
			UnityEngine.UI.Text[] textObjects = prefab.GetComponentsInChildren<UnityEngine.UI.Text>();
			foreach( UnityEngine.UI.Text textObject in textObjects )
			{
				if( textObject.font != null )
				{
					bool found = false;
					foreach( FontCacheEntry fontEntry in fontEntries )
					{
						if( fontEntry.font == textObject.font &&
							fontEntry.fontSize == textObject.fontSize &&
							fontEntry.fontStyle == textObject.fontStyle )
						{
							found = true;
							break;
						}
					}

					if( !found )
					{
						fontEntries.Add( new FontCacheEntry( textObject.font, textObject.fontSize, textObject.fontStyle ) );
					}
				}
			}

			yield return null;
		}

		// Now process all of the unique entries we found
		string[] glyphs = {
			"abcdefghijklmnopqrstuvwxyz",
			"ABCDEFGHIJKLMNOPQRSTUVWXYZ",
			"0123456789!@#$%^&*()-_+=",
			"~`[]{}|\\:;\"'<>,.?/ ",
		};
		foreach( FontCacheEntry fontEntry in fontEntries )
		{
			for( int i = 0; i < glyphs.Length; ++i )
			{
				fontEntry.font.RequestCharactersInTexture( glyphs[i], fontEntry.fontSize, fontEntry.fontStyle );
				yield return null;
			}
		}
	}

	public void AddPlayerSpawnedCallback( OnPlayerSpawned callback )
	{
		// Add the callback but ensure that only one instance of the callback exists
		OnPlayerSpawned -= callback;
		OnPlayerSpawned += callback;

		// If the player has already spawned, then trigger the callback right away
		if( Player != null )
		{
			callback( Player );
		}
	}

	public void RemovePlayerSpawnedCallback( OnPlayerSpawned callback )
	{
		OnPlayerSpawned -= callback;
	}

	/// <summary>
	/// Moves the camera-volume subscription from the old player to the new one before notifying
	/// listeners.
	/// </summary>
	protected void PlayerSpawned( PlayerController player )
	{
		// if we are replacing the player, then unregister the old player for proper cleanup
		if( Player != null && Player.CameraVolumeController != null )
		{
			Player.CameraVolumeController.OnCameraVolumeChanged -= OnPlayerCameraVolumeChanged;
		}

		// assign and register the new player
		Player = player;
		player.CameraVolumeController.OnCameraVolumeChanged += OnPlayerCameraVolumeChanged;

		// trigger any callbacks for the player being spawned
		if( OnPlayerSpawned != null ) { OnPlayerSpawned( player ); }
	}

	protected virtual void OnPlayerCameraVolumeChanged( CameraVolume oldCamVol, CameraVolume newCamVol )
	{
		// left for derived classes to implement
	}

	/// <summary>
	/// Loads the default save and rebuilds each known character's "equipped" array from its default
	/// equipment for its unlockedTier. Top-level keys are compared in lowercase. Character ids not
	/// found by CharacterManager are left untouched. Character keys must parse as integers, or
	/// int.Parse throws.
	/// </summary>
	public JSONObject LoadDefaultSaveGame()
	{
		TextAsset defaultSaveText = Resources.Load<TextAsset>("DefaultSaveGame");
		JSONObject JSONatom = new JSONObject(defaultSaveText.ToString());

		for(int i=0;i<JSONatom.list.Count;i++)
		{
			string key = JSONatom.keys[i].ToLower();
			JSONObject val = JSONatom.list[i];

			if(key == "characters")
			{
				for(int j=0;j<val.list.Count;j++)
				{
					CharacterMeta cm = CharacterManager.GetCharacterMetaById( int.Parse(val.keys[j]) );

					if(cm == null)
					{continue;}
					
					int tierNum = JsonUtils.GetFieldIntFromJSON(val.list[j],"unlockedTier");

					JSONObject eja = new JSONObject(JSONObject.Type.ARRAY);
					int[] equippedIds = cm.GetDefaultEquippedIds(tierNum);
					foreach(int equipId in equippedIds)
						eja.Add(equipId);

					val.list[j].SetField("equipped", eja);
				}
			}
		}
		return JSONatom;
	}

	/************
	 * Assuming class does not know about the difficulty of levels and only a LevelDetails class pointer, 
	 * this function returns the # of stars earned for the given level based off of your level status for 
	 * the level that requires no tier information.
	 * 
	 * @param LevelDetails level to return star count
	 */
	public static int GetStarCountForLevel( LevelDetails level )
	{
		if(level != null)
		{
			Level.LevelStatus ls = AccountManager.Instance.GetLevelStatusForLevel( level.key );
			if(ls != null)
			{
				return ls.GetStarCount( level );
			}
		}

		// Returns 0 for a null level or a level with no recorded status.
		return 0;
	}
	
	/// <summary>
	/// Does nothing when no waitingBox is assigned.
	/// </summary>
	public void ShowWaitingBox(string msg, float textDelay = 3f)
	{
		if(waitingBox != null)
			waitingBox.Display(msg, textDelay);
	}

	public void HideWaitingBox()
	{
		if(waitingBox != null)
			waitingBox.Hide();
	}

	private void remoteRegistrationSucceeded( string deviceToken )
	{	
		Debug.Log( "remoteRegistrationSucceeded" );
		ClientRequests.Instance.UpdateGooglePushDeviceToken(deviceToken, null);
	}

	protected OnPlayerSpawned OnPlayerSpawned;
	protected string postLoginScreenDestination;
}
