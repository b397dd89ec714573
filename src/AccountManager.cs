using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;
using profiling = UnityEngine.Profiler;

public class AccountManager : MonoBehaviour {

    public const int  GLOBAL_RESET_TIME = 8;
	public const float APPLICATION_RELAUNCH_DELAY_MINUTES = 30.0f;

	protected OnAccount OnAccountCookieChecked;
	protected OnAccount OnAccountReadyToLoad;
	protected OnAccount OnAccountLoaded;
	protected OnAccount OnAccountNameChanged;

	public OnMoneyChanged OnGameMoneyChanged;
	public OnMoneyChanged OnPremiumMoneyChanged;
	public OnMoneyChanged OnStaminaChanged;

	public OnDifficultyChanged OnGameDifficultyChanged;

	public OnItemMarkedSeen OnInventoryItemMarkedSeen;

	public OnVendorsVisited OnVendorsScreenVisited;

	public OnVendorVisited OnParticularVendorVisited;

	protected int	dailyRewardIndex;
	protected GameObject	opponentCharactersObject;
	public int	MissionCountThisRun;
	protected LevelDifficulty	difficulty;
	private float	stamina;
	private int	staminaPurchasedCount;
	private int	gameMoney;
	private int	gameMoneyPurchasedCount;
	private int	premiumMoney;
	private int	relayResetBuyCount;


	public enum AccountManagerState
	{
		ACCOUNTMGR_STATE_STARTING,
		ACCOUNTMGR_STATE_WAITING_FOR_SERVERUPDATE,
		ACCOUNTMGR_STATE_WAITING_FOR_NEW_USER,
		ACCOUNTMGR_STATE_READY_TO_LOAD,
		ACCOUNTMGR_STATE_LOADED,
		ACCOUNTMGR_STATE_COOKIE_CHECKED = ACCOUNTMGR_STATE_WAITING_FOR_NEW_USER,
	}

	public AccountManagerState	State { get; protected set; }
	public bool	FirstRun { get; protected set; }
	public bool	TemporaryUser { get { return AccountName.StartsWith( "^^TEMPUSER^^" ); } }
	public string	CookieAccountName { get; protected set; }
	public long	CookieAccountID { get; protected set; }
	public long AssetBundleVersion { get; protected set; }
	public string	AccountName { get; protected set; }
	public long	AccountID { get; protected set; }
	public string	DeviceID { get; protected set; }
	public Dictionary<StatItemJaltaria,int>	Inventory { get; protected set; }
	public HashSet<int>	NewItems { get; set; }
	public HashSet<int>	OuterLoopNewItems { get; set; }

	public int[]	CurrentLevelNums { get; protected set; }	// Is an array the size of the number of LevelMeta.LevelType.  The index is the level meta type, the value is the 'number' of the current level at that index.

	public Dictionary<string,Level.LevelStatus>	LevelScores { get; protected set; }
	public int	RankingScore { get; set; }
	public int	Rank { get; set; }
	public UInt64	DailyQuestMask { get; set; }
	public UInt64	DailyPvpCount { get; set; }
	public DateTime	LastLoginDateTime { get; set; }
	public HashSet<string>	Achievements { get; set; }

	public Dictionary<string,LootChestStatus>	LootChests { get; protected set; }
	public int DailyRewardIndex {
		get {
			DateTime best = Instance.UTCNowWithOffset();
			if (best.Month != LastDailyChestTime.Month){
				dailyRewardIndex = 0;
			}
			return dailyRewardIndex;
		}
		protected set {
			dailyRewardIndex = value;
		}
	}
	public DateTime	LastDailyChestTime { get; protected set; }
	public Dictionary<int,int>	LastLootChestResults { get; protected set; }	// Keys are item ids, values are quantities just obtained.

	public DateTime	LastVendorVisitTime { get; protected set; }
	public Dictionary<string,DateTime>	LastVendorVisitTimesByVendor { get; protected set; }
	public Dictionary<string,DateTime>	DailyVisitTimeCookies { get; protected set; }

	public DateTime		ServerTime { get; protected set; }
	public DateTime		VIPExpirationDate { get; protected set; }

	protected Dictionary<string,string>	DesignConstants { get; set; }
	protected Dictionary<string,float>	DesignConstantsAsNumber { get; set; }

	public Dictionary<int, CharacterJaltaria>	OpponentCharacters { get; protected set; }
	public CharacterJaltaria	ReplayCharacter { get; protected set; }

	public Dictionary<int,JSONObject>	LastCharacterUnlockResults { get; protected set; }

	protected string	GetNewDeviceID()
	{
		return SystemInfo.deviceUniqueIdentifier;
	}
	
	public string shortTimeFormat
	{
		get{
			return "h:mm tt";
		}
	}

    public int  TestCategory { get; protected set; }
	public enum LevelDifficulty {
		NORMAL,
		ELITE,
		GODLY,
		MAX_DIFF,
		MAIN_CAMPAIGN = NORMAL,
	}
	public enum LevelType {
		CAMPAIGN,
		ENDLESS,
		RELAY,
		EVENT,
	}
	public static string[] DiffKeys = { "", "Elite", "Godly"};
	
	public int	PushNotificationAskingState_Stamina { get; set; }
	public bool	PushNotificationAskingState_Mission17 { get; set; }
	public bool	PushNotificationAskingState_Mission31 { get; set; }
	public bool	PushNotificationAskingState_Challenge { get; set; }
	public bool	PushNotificationAskingState_EndlessLeaderboard { get; set; }
	public bool	PushNotificationAskingState_Done { get; set; }

	private GameLogs	gameLogs = new GameLogs();

	public GameLogs GameLogs { get { return gameLogs; } }

	private static string	saveFileName = "JALTARIACookie.json";
	private static string	gameLogsFileName = "GameLogs.txt";

	public LevelDifficulty	Difficulty
	{
		get { return difficulty; }
		set {
			if ( difficulty != value ) {
				difficulty = value;
				if ( OnGameDifficultyChanged != null )
					OnGameDifficultyChanged( difficulty );
			}
		}
	}

	public int Arduousness
	{
		get { return arduousness; }
		set { arduousness = value;}
	}

	public int UIArduousnessIndex
	{
		get { return Arduousness + 1; }
	}
	

	public bool	ChallengeMode { get; set; }
	public LeaderboardUserMeta	ChallengeLocalUserInfo { get; set; }
	public string	ChallengeLevelKey { get; set; }
	public long	ChallengeOpponentID { get; set; }

	public string	ChallengeOpponentData
	{
		get { return challengeOpponentData; }
		set {
			challengeOpponentData = value;
			
			JSONObject testObject = new JSONObject( challengeOpponentData, false );
			if ( testObject ) {
				JSONObject	level = testObject.GetField( "levels" );
				if ( level ) {
					if ( ChallengeOpponentLevelScores == null ) {
						ChallengeOpponentLevelScores = new Dictionary<string, Level.LevelStatus>();
					}
					UnpackLevelScores( level, ChallengeOpponentLevelScores, false );
				}
			}
		}
	}
	public Dictionary<string,Level.LevelStatus>	ChallengeOpponentLevelScores { get; set; }
	public bool	ReplayMode { get; set; }


	
	public static AccountManager	Instance { get; protected set; }
	
	public static void	Create()
	{ 
		if ( Instance == null ) {
			GameObject	go = new GameObject( "AccountManager" );
			Instance = go.AddComponent<AccountManager>();
			if ( null == FindObjectOfType<SocialGooglePlay>() ) {
				go.AddComponent<SocialGooglePlay>();
			}
			SocialIosGameCenter.StartIosGameCenter();
			DontDestroyOnLoad( go );
			Instance.Init();
		}
	}
	
	public void		OnDestroy()
	{
		gameLogs.AppendSessionEndedMessage();
		SaveGameLogs();
		Instance = null;
	}

	protected int	arduousness = -1;

	private int	staminaBuyInStockCount	=	1;	// Actually set by the server.

	public bool Init()
	{
		Analytics.LogAnalytic( "Startup" );

		if (Debug.isDebugBuild)
			profiling.maxNumberOfSamplesPerFrame = -1;

		State = AccountManagerState.ACCOUNTMGR_STATE_STARTING;
		ChallengeMode = false;
		ReplayMode =false;
		ClearChallengerScoreStats();

		AccountID = 0;
		CookieAccountID = 0;
        TestCategory = 0; 
		DeviceID = null;

		Achievements = new HashSet<string>();

		LastVendorVisitTime = new DateTime( 1970, 1, 1 );
		LastVendorVisitTimesByVendor = new Dictionary<string, DateTime>();
		DailyVisitTimeCookies = new Dictionary<string, DateTime>();

		Screen.sleepTimeout = UnityEngine.SleepTimeout.NeverSleep;

		// Tutorial tracking needs to load data so that it can be restored after a fresh download.
		TutorialManager.LoadTutorialData();
		
		Application.logMessageReceivedThreaded -= LogMessageReceived;
		Application.logMessageReceivedThreaded += LogMessageReceived;
		
		gameLogs.Load( GetGameLogsFileName() );
		gameLogs.AppendSessionStartedMessage();

		if ( null == DesignConstants ) {
			DesignConstants = new Dictionary<string, string>();
			DesignConstantsAsNumber = new Dictionary<string, float>();
		}
		// Load cookie, if it exists.
		bool	foundCookieFile	=	false;
		if ( File.Exists( GetSaveFileName() ) ) {
			foundCookieFile = LoadCookie();
		}
		if ( !foundCookieFile ) {
			Debug.LogWarning( "Could not load cookie text asset " + GetSaveFileName() + " must be a new user!" );
		}
		if ( !foundCookieFile || DeviceID == null ) {
			DeviceID = GetNewDeviceID();
		}
		if (DeviceID == "cd9e459ea708a948d5c2f5a6ca8838cf" || 
		    DeviceID == "21371d265b5711b289344b479f583909") {
			RNGCryptoServiceProvider cryptoProvider = new RNGCryptoServiceProvider();
			byte[] bytes = new byte[16];
			cryptoProvider.GetBytes(bytes);
			
			StringBuilder hash = new StringBuilder();
			hash.Append("CRND");
			for (int i=0;i<bytes.Length;i++) {
				hash.Append(bytes[i].ToString("X2"));
			}
			DeviceID = hash.ToString();
		}

		LocalPushServer.InitializePushServices();

		StaticDataManager.UpdateClientVersionsToInstalled( new JSONObject( ((TextAsset)Resources.Load( "DataVersions" )).text, false ) );

		LocalizationManager.Create();

		// If we haven't loaded the cookie, then this will be a new user signup flow triggered from the response to ServerUpdate.  Let's get things ready if we can.
		DoServerUpdate();

		return foundCookieFile;
	}

	public void OnNewVersionFirstRun( long oldVersion, long newVersion ) {
		if ( oldVersion < 1006000 && MusicManager.MusicVolume >= 1.0f ) {
			// If the music volume is max, bring it down to 50% by default, but only if they *HAD* set it to max.  Otherwise, leave it alone.
			MusicManager.MusicVolume = 0.5f;
		}
	}

	private void	LogMessageReceived( string condition, string stackTrace, LogType type )
	{
		if ( gameLogs.ProcessLogMessage( condition, stackTrace, type ) ) {
			SaveGameLogs();
		}
	}
	
	// We should have a new id.  Do the server update and hopefully we'll get it back.
	public void DoServerUpdate()
	{
		if ( Inventory != null ) {
			Inventory.Clear();
		}
		if ( NewItems != null ) {
			NewItems.Clear();
		}
		ChallengeMode = false;
		ReplayMode = false;
		ClearChallengerScoreStats();
		State = AccountManagerState.ACCOUNTMGR_STATE_WAITING_FOR_SERVERUPDATE;
		StartCoroutine( CollectDataAndDoServerUpdateRequest() );
	}

	// Wait for the AccountIDs, then call the server update.
	public IEnumerator CollectDataAndDoServerUpdateRequest()
	{
		SocialGooglePlay google = FindObjectOfType<SocialGooglePlay>();
		while ( Instance.AccountID == 0 && Instance.CookieAccountID == 0 ) {
			yield return new WaitForSeconds( 0.15f );
			if ( google != null ) {
				if ( google.playerInfo != null || google.anErrorHasOccured ) {
					Debug.Log( "Android: no account found, Google Play state: " + ( google.playerInfo == null ? "not authenticated" : google.playerInfo.playerId ) );
				}
				else {
					continue;
				}
            }
            
            break;
		}
		ClientRequests.Instance.ServerUpdateRequest( GetServerUpdateCallback, true );
	}
	
	public void	AddAccountCookieCheckedCallback( OnAccount callback )
	{
		OnAccountCookieChecked -= callback;
		OnAccountCookieChecked += callback;
		if ( State == AccountManagerState.ACCOUNTMGR_STATE_WAITING_FOR_NEW_USER ) {
			callback();
		}
	}
	
	public void	RemoveAccountCookieCheckedCallback( OnAccount callback )
	{
		OnAccountCookieChecked -= callback;
	}
	
	public void	AddAccountReadyToLoadCallback( OnAccount callback )
	{
		OnAccountReadyToLoad -= callback;
		OnAccountReadyToLoad += callback;
		if ( State == AccountManagerState.ACCOUNTMGR_STATE_READY_TO_LOAD ) {
			callback();
		}
	}
	
	public void	RemoveAccountReadyToLoadCallback( OnAccount callback )
	{
		OnAccountReadyToLoad -= callback;
	}
	
	public void	AddAccountLoadedCallback( OnAccount callback, bool allowImmediateCall = true )
	{
		OnAccountLoaded -= callback;
		OnAccountLoaded += callback;
		if ( allowImmediateCall && State == AccountManagerState.ACCOUNTMGR_STATE_LOADED ) {
			// Make sure the callback has the flexibility to not constantly execute, e.g. when something gets added a second time after we've already full-loaded the first time.
			callback();
		}
	}
	
	public void	RemoveAccountLoadedCallback( OnAccount callback )
	{
		OnAccountLoaded -= callback;
	}
	
	public void	AddAccountUserNameChangedCallback( OnAccount callback )
	{
		OnAccountNameChanged -= callback;
		OnAccountNameChanged += callback;
	}
	
	public void	RemoveAccountUserNameChangedCallback( OnAccount callback )
	{
		OnAccountNameChanged -= callback;
	}
	
	protected TimeSpan	localTimeOffset = TimeSpan.Zero;	// The difference between what our server thinks the UTC time should be, and what the device thinks it is.  The UTC time of the server is basically canon, we want all times to be in sync with the time the device says now - this offset.

	protected DateTime	pauseStartTime = System.DateTime.Now;
	void OnApplicationFocus( bool focusStatus )
	{
		if ( focusStatus ) {
			gameLogs.AppendApplicationGainedFocusMessage();
		}
		else {
			gameLogs.AppendApplicationLostFocusMessage();
		}
		OnApplicationPause( !focusStatus );
	}

	protected DateTime timeInFocus = DateTime.MinValue;

	protected bool attemptPause;
	void OnApplicationPause( bool pauseStatus )
	{
		if ( pauseStatus ) {
			// App is being paused - record the time.
            
            if ( timeInFocus != DateTime.MinValue ) {
                TimeSpan timeInAppSpan = DateTime.Now - timeInFocus;

                Analytics.LogAnalytic("AppFocusTime", new object[]{
                    "TimeSpan", timeInAppSpan.TotalSeconds
                    });
                
                timeInFocus = DateTime.MinValue;
            }
            
			Debug.LogWarning( "Paused application, saving timestamp!" );
			if (LevelLoader.Level != null && GameManager.Instance != null && GameManager.Instance.CurrentGameState != GameManager.GameState.NOT_PLAYING) {
				GameManager.Instance.PauseGame();
			}
			pauseStartTime = System.DateTime.Now;
		}
		else {
            timeInFocus = DateTime.Now;
            
			// App is resuming - if it's been more then APPLICATION_RELAUNCH_DELAY_MINUTES minutes, restart the app completely.
			System.DateTime resumeTime = System.DateTime.Now;
			System.TimeSpan pauseSpan = resumeTime - pauseStartTime;
			if ( pauseSpan.TotalMinutes > APPLICATION_RELAUNCH_DELAY_MINUTES ) {
				pauseStartTime = resumeTime;
				Debug.LogWarning( "Un-paused application, re-launching game!" );
                LevelLoader.ReLaunch();
			}
			else {
				Debug.LogWarning( "Un-paused application, did not exceed timeout!!" );
			}
		}
		attemptPause = pauseStatus;
	}

	// Accessors
	public bool	HasItemOfType( LootItem.ItemType itemType = LootItem.ItemType.UNKNOWN, LootItem.Rarity rarity = LootItem.Rarity.UNKNOWN, EquipableType equipType = EquipableType.NONE, int[] disregardItems = null )
	{
		return ( null != GetItemOfType( itemType, rarity, equipType, disregardItems ) );
	}
	
	public StatItemJaltaria	GetItemOfType( LootItem.ItemType itemType = LootItem.ItemType.UNKNOWN, LootItem.Rarity rarity = LootItem.Rarity.UNKNOWN, EquipableType equipType = EquipableType.NONE, int[] disregardItems = null )
	{
		List<int> disregard = new List<int>( disregardItems ?? new int[ 0 ] );
		foreach ( StatItemJaltaria item in Inventory.Keys ) {
			if ( !disregard.Contains( item.itemId ) ) {
				if ( itemType == LootItem.ItemType.UNKNOWN || item.LootItem.type == itemType ) {
					if ( rarity == LootItem.Rarity.UNKNOWN || item.LootItem.rarity == rarity ) {
						if ( equipType == EquipableType.NONE || EquipableJaltaria.IsEquipableOfType( item.itemId, equipType ) ) {
							return item;
						}
					}
				}
			}
		}
		return null;
	}
	
	// Equipment
	public void	AddToInventoryByItemId( int itemId, int amount )
	{
		StatItemJaltaria	item = InventoryManager.GetItemById( itemId );
		if ( Inventory.ContainsKey( item ) ) {
			Inventory[ item ] += amount;
		}
		else {
			Inventory.Add( item, amount );
		}
	}
	
	public int	GetInventoryQuantityByItemId( int itemId )
	{
		StatItemJaltaria	item = InventoryManager.GetItemById( itemId );
		int	amount = 0;
		if ( item != null ) {
			if ( item.LootItem != null && item.LootItem.type == LootItem.ItemType.MONEY ) {
				amount = GameMoney;
			}
			else if ( item.LootItem != null && item.LootItem.type == LootItem.ItemType.PREMIUM ) {
				amount = PremiumMoney;
			}
			else {
				Inventory.TryGetValue( item, out amount );
			}
		}
		return amount;
	}
	
	public void	ReduceInventoryQuantityByItemId( int itemId, int amount )
	{
		StatItemJaltaria	item = InventoryManager.GetItemById( itemId );
		if ( Inventory.ContainsKey( item ) ) {
			Inventory[ item ] -= amount;
		}
	}
	
	public void MarkNewItemSeen( int itemID )
	{
		if (NewItems != null && NewItems.Contains(itemID)) {
			NewItems.Remove(itemID);
			if ( OnInventoryItemMarkedSeen != null ) {
				OnInventoryItemMarkedSeen( itemID );
			}
		}
	}

	public bool ItemIsNew( int itemID )
	{
		return	NewItems != null && NewItems.Contains( itemID );
	}

	public void MarkOLNewItemSeen( int itemID )
	{
		if (OuterLoopNewItems != null && OuterLoopNewItems.Contains(itemID)) {
			OuterLoopNewItems.Remove(itemID);
			if ( OnInventoryItemMarkedSeen != null ) {
				OnInventoryItemMarkedSeen( itemID );
			}
		}
	}
	
	public bool ItemIsOLNew( int itemID )
	{
		return	OuterLoopNewItems != null && OuterLoopNewItems.Contains( itemID );
	}

	public string	GetSaveFileName()
	{
		return Application.persistentDataPath + "/" + saveFileName;
	}
	
	public string	GetGameLogsFileName()
	{
		return Application.persistentDataPath + "/" + gameLogsFileName;
	}

	private void	RetryServerUpdate()
	{
        ClientRequests.Instance.ServerUpdateRequest( GetServerUpdateCallback, true );
	}
	
	// Design Constants
	public static void LoadDesignConstants()
	{
		string jsonData = StaticDataManager.LoadDataFile( "DesignConstants.json" );
		if ( jsonData != null ) {
			Instance.LoadDesignConstantsFromString( jsonData );
		}
		else {
			StaticDataManager.OnDataReady -= LoadDesignConstantsCallback;
			StaticDataManager.OnDataReady += LoadDesignConstantsCallback;
		}
	}

	public static void LoadDesignConstantsCallback()
	{
		StaticDataManager.OnDataReady -= LoadDesignConstantsCallback;

		string jsonData = StaticDataManager.LoadDataFile( "DesignConstants.json" );
		if ( jsonData != null ) {
			Instance.LoadDesignConstantsFromString( jsonData );
		}
	}
	
	public void LoadDesignConstantsFromString( string jsonData )
	{
		JSONObject	data = new JSONObject( jsonData, false );
		for ( int i = 0; i < data.list.Count; i++ ) {
			string key = data.keys[ i ];
			string value = JsonUtils.ConvertToString( data.list[ i ] );
			if ( value != null ) {
				DesignConstants[ key ] = value;
				float val = 0.0f;
				if ( float.TryParse( value, out val ) ) {
					DesignConstantsAsNumber[ key ] = val;
				}
				else if (DesignConstantsAsNumber.ContainsKey( key ) ) {
					DesignConstantsAsNumber.Remove( key );
				}
			}
		}
		StaticDataManager.SetDataLoadedFlag( "DesignConstants" );
	}
	
	public static int GetDesignConstantInt( string key, int defaultValue )
	{
		int	designConstant = defaultValue;
		if ( Instance != null && Instance.DesignConstantsAsNumber != null && Instance.DesignConstants != null ) {
			if ( Instance.DesignConstantsAsNumber.ContainsKey( key ) ) {
				designConstant = (int)Instance.DesignConstantsAsNumber[ key ];
			}
			else if ( Instance.DesignConstants.ContainsKey( key ) ) {
				Debug.LogWarning( "Attempting to get design constant \"" + key + "\" as a int, but unable to cast as a int.  The string value of the design constant is: " + Instance.DesignConstants[ key ] );
			}
			else {
				Debug.LogWarning( "Unable to get design constant \"" + key + "\" as an int, as it's not in the dictionary" );
			}
		}
		else {
			Debug.LogWarning( "Unable to get design constant \"" + key + "\" as an int, as the design constants haven't been loaded yet." );
		}
		return designConstant;
	}
	
	public static float GetDesignConstantFloat( string key, float defaultValue )
	{
		float	designConstant = defaultValue;
		if ( Instance != null && Instance.DesignConstantsAsNumber != null && Instance.DesignConstants != null ) {
			if ( Instance.DesignConstantsAsNumber.ContainsKey( key ) ) {
				designConstant = Instance.DesignConstantsAsNumber[ key ];
			}
			else if ( Instance.DesignConstants.ContainsKey( key ) ) {
				Debug.LogWarning( "Attempting to get design constant \"" + key + "\" as a float, but unable to cast as a float.  The string value of the design constant is: " + Instance.DesignConstants[ key ] );
			}
			else {
				Debug.LogWarning( "Unable to get design constant \"" + key + "\" as a float, as it's not in the dictionary" );
			}
		}
		else {
			Debug.LogWarning( "Unable to get design constant \"" + key + "\" as a float, as the design constants haven't been loaded yet." );
		}
		return designConstant;
	}
	
	public static string GetDesignConstantString( string key, string defaultValue )
	{
		string	designConstant = defaultValue;
		if ( Instance != null && Instance.DesignConstants != null ) {
			if ( Instance.DesignConstants.ContainsKey( key ) ) {
				designConstant = Instance.DesignConstants[ key ];
			}
			else {
				Debug.LogWarning( "Unable to get design constant \"" + key + "\" as a string, as it's not in the dictionary" );
			}
		}
		else {
			Debug.LogWarning( "Unable to get design constant \"" + key + "\" as a string, as the design constants haven't been loaded yet." );
		}
		return designConstant;
	}
	
	public static bool	HasDesignConstant( string key )
	{
		return ( Instance != null && Instance.DesignConstants != null && Instance.DesignConstants.ContainsKey( key ) );
	}
	
	public static bool	OverrideDesignConstant( string key, string value )
	{
		bool exists = false;
		if ( Instance != null && Instance.DesignConstants != null ) {
			exists = Instance.DesignConstants.ContainsKey( key );
			Instance.DesignConstants[ key ] = value;
			float val = 0.0f;
			if ( float.TryParse( value, out val ) ) {
				Instance.DesignConstantsAsNumber[ key ] = val;
			}
			else if (Instance.DesignConstantsAsNumber.ContainsKey( key ) ) {
				Instance.DesignConstantsAsNumber.Remove( key );
			}
		}
		return exists;
	}

	public void GetServerUpdateCallback( WWW request, float timer )
	{
		if ( ClientRequests.DidRequestError( request, timer, "GetServerUpdateCallback" ) ) {
			// Show an alert on the main menu screen allowing the user to retry the server update.
			if ( MenuUIManager.Instance != null ) {
				MenuUIManager.Instance.ShowMsgBox( LocalizationManager.Instance.GetLocalizedString("msg_not_connect_server"), RetryServerUpdate, false );
				Analytics.LogAnalytic( "Errors", "Type", "ServerUpdateFailed" );	// Server not connecting - Network Connection Issue (most times)
			}
			
			return;
		}
		JSONObject	result = new JSONObject( request.text, false );
		JSONObject	user = result.GetField( "User" );	// If no user, either error, or new user request, depending on how many alt accounts exist.
		if (user == null) {
			JSONObject altAccounts = result.GetField( "AltAccounts" );
			if ( altAccounts ) {
				// No account for this device yet: waiting for a new user, the name prompt opens.
				State = AccountManagerState.ACCOUNTMGR_STATE_WAITING_FOR_NEW_USER;
				if ( OnAccountCookieChecked != null ) {
					OnAccountCookieChecked();
				}
				VerifyLogin.IterateThroughOldAccountsForNewUser( altAccounts, VerifyLogin.SocialSystem.GOOGLEPLAY );
			}
			else {
				MenuUIManager.Instance.ShowMsgBox( LocalizationManager.Instance.GetLocalizedString("msg_failed_talk_server"), RetryServerUpdate, false );
				Analytics.LogAnalytic( "Errors", "Type", "ServerUpdateFailed" );	// Server talk fail - Network Connection Issue (most times)
			}
		}
		else {
            JSONObject testCategoryJson = user.GetField( "TestCategory" );
            if (testCategoryJson != null) {
                TestCategory = JsonUtils.ConvertToInteger( testCategoryJson );
		    }
            
			LoadDesignConstants();
			StaticDataManager.ServerDataVersions = result.GetField( "DataVersions" );
			if ( StaticDataManager.MustUserUpgrade() ) {
				DisplayUpgradeMessage();
			}
			else {
				if ( SetAccountInfo( user ) ) {
					FromJSON( user );
					Analytics.LogAnalytic( "Login" );
				}
				else {
					MenuUIManager.Instance.ShowMsgBox( LocalizationManager.Instance.GetLocalizedString("msg_failed_talk_server"), RetryServerUpdate, false );
					Analytics.LogAnalytic( "Errors", "Type", "ServerUpdateFailed" );	// Server talk fail - Network Connection?? (most times)
				}
			}
		}
	}

	public void DisplayUpgradeMessage()
	{
		if ( MenuUIManager.Instance != null ) {
			MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_version_update"), DisplayUpgradeMessageOKClicked, false);
			Analytics.LogAnalytic( "Errors", "Type", "VersionUpdateNeeded" );	// We need to update the version
		}
	}

	void DisplayUpgradeMessageOKClicked()
	{
		DeviceUtils.OpenAppStoreURL();
		Application.Quit();
	}
	
	public void UpdateAssetBundleVersion()
	{
		AssetBundleVersion = StaticDataManager.clientAppVersion.versionCode;
		SaveCookie();
	}

	public void SaveCookie()
	{
		JSONObject cookieDict = new JSONObject( JSONObject.Type.OBJECT );
		cookieDict.AddField( "MusicVolume", MusicManager.MusicVolume );
		cookieDict.AddField( "SoundVolume", SoundManager.SoundVolume );
		cookieDict.AddField( "AccountName", AccountName );
		cookieDict.AddField( "AccountID", AccountID.ToString() );
		cookieDict.AddField( "AssetBundleVersion", AssetBundleVersion.ToString() );
		if ( null != StaticDataManager.ClientDataVersions ) {
			cookieDict.AddField( "DataVersions", StaticDataManager.ClientDataVersions);
		}
		if ( null != StaticDataManager.ClientLastDataServer ) {
			cookieDict.AddField( "LastDataServer", StaticDataManager.ClientLastDataServer);
		}
		cookieDict.AddField( "TestCategory", TestCategory );
		cookieDict.AddField( "LastVendorVisitTime", LastVendorVisitTime.ToString() );
		cookieDict.AddField( "LastVendorVisitTimesByVendor", GetVendorVisitJson() );
		cookieDict.AddField( "DailyVisitTimeCookies", GetDailyVisitTimeJson() );
		cookieDict.AddField( "DeviceID", DeviceID );
		int asking = PushNotificationAskingState_Stamina & 0x0F;
		if ( PushNotificationAskingState_Mission17 ) asking |= 0x10;
		if ( PushNotificationAskingState_Mission31 ) asking |= 0x20;
		if ( PushNotificationAskingState_Challenge ) asking |= 0x40;
		if ( PushNotificationAskingState_EndlessLeaderboard ) asking |= 0x80;
		if ( PushNotificationAskingState_Done ) asking |= 0x100;
		cookieDict.AddField( "PushNotificationAskingState", asking );
		cookieDict.AddField( "AndroidNotificationIds", string.Join( ",", LocalPushServer.scheduledNotifications.ToArray() ) );
		int craftingUIPrefs = 0;
		if ( MenuCraftingUI.filterOwnedBlueprints ) craftingUIPrefs |= 0x01;
		if ( MenuCraftingUI.filterRequiredLevel ) craftingUIPrefs |= 0x02;
		if ( MenuCraftingUI.filterHideAlreadyOwnedProducts ) craftingUIPrefs |= 0x04;
		if ( MenuCraftingUI.filterSortDescending ) craftingUIPrefs |= 0x08;
		cookieDict.AddField( "CraftingViewOptions", craftingUIPrefs );
		File.WriteAllText( GetSaveFileName(), cookieDict.ToString( true ) );
	}

	// return false if failed.  load the tmpdata and userName, and playerID so we can make a request to the server.
	public bool	LoadCookie()
	{
		try {
			string cookieString = File.ReadAllText( GetSaveFileName() );
			if ( cookieString != null ) {
				JSONObject cookieObject = new JSONObject( cookieString, false );
				if ( cookieObject != null ) {
					string	temp = null;
					DateTime date = System.DateTime.MinValue;
					MusicManager.MusicVolume = JsonUtils.GetFieldFloatFromJSON( cookieObject, "MusicVolume", MusicManager.MusicVolume );
					SoundManager.SoundVolume = JsonUtils.GetFieldFloatFromJSON( cookieObject, "SoundVolume", SoundManager.SoundVolume );
					StaticDataManager.ClientLastDataServer = JsonUtils.GetFieldStringFromJSON( cookieObject, "LastDataServer" );
                    StaticDataManager.ClientLastTestCategory = JsonUtils.GetFieldIntFromJSON( cookieObject, "TestCategory", 0 );
					StaticDataManager.ClientDataVersions = cookieObject.GetField( "DataVersions" );
                    
                    
					DeviceID = JsonUtils.GetFieldStringFromJSON( cookieObject, "DeviceID" );
					temp = JsonUtils.GetFieldStringFromJSON( cookieObject, "LastVendorVisitTime", null );
					if ( temp != null ) {
						if ( DateTime.TryParse( temp, out date ) ) LastVendorVisitTime = date;
					}
					JSONObject obj = cookieObject.GetField( "LastVendorVisitTimesByVendor" );
					if ( obj != null && obj.type == JSONObject.Type.OBJECT && obj.keys != null) {
						foreach ( string key in obj.keys ) {
							temp = JsonUtils.GetFieldStringFromJSON( obj, key, null );
							if ( temp != null ) {
								if ( DateTime.TryParse( temp, out date ) ) LastVendorVisitTimesByVendor[ key ] = date;
							}
						}
					}

					obj = cookieObject.GetField( "DailyVisitTimeCookies" );
					if ( obj != null && obj.type == JSONObject.Type.OBJECT && obj.keys != null) {
						foreach ( string key in obj.keys ) {
							temp = JsonUtils.GetFieldStringFromJSON( obj, key, null );
							if ( temp != null ) {
								if ( DateTime.TryParse( temp, out date ) ) DailyVisitTimeCookies[ key ] = date;
							}
						}
					}

					int asking = JsonUtils.GetFieldIntFromJSON( cookieObject, "PushNotificationAskingState", 0 );
					PushNotificationAskingState_Stamina = asking & 0x0F;
					PushNotificationAskingState_Mission17 = ( asking & 0x10 ) != 0;
					PushNotificationAskingState_Mission31 = ( asking & 0x20 ) != 0;
					PushNotificationAskingState_Challenge = ( asking & 0x40 ) != 0;
					PushNotificationAskingState_EndlessLeaderboard = ( asking & 0x80 ) != 0;
					PushNotificationAskingState_Done = ( asking & 0x100 ) != 0;
					int craftingUIPrefs = JsonUtils.GetFieldIntFromJSON( cookieObject, "CraftingViewOptions", 0 );
					MenuCraftingUI.filterOwnedBlueprints = ( craftingUIPrefs & 0x01 ) != 0;
					MenuCraftingUI.filterRequiredLevel = ( craftingUIPrefs & 0x02 ) != 0;
					MenuCraftingUI.filterHideAlreadyOwnedProducts = ( craftingUIPrefs & 0x04 ) != 0;
					MenuCraftingUI.filterSortDescending = ( craftingUIPrefs & 0x08 ) != 0;

					temp = JsonUtils.GetFieldStringFromJSON( cookieObject, "AndroidNotificationIds", null );
					if ( temp != null ) {
						LocalPushServer.scheduledNotifications = new List<string>( temp.Split( ',' ) );
					}
					
					string userName = JsonUtils.GetFieldStringFromJSON( cookieObject, "AccountName" );
					long userID = JsonUtils.GetFieldLongFromJSON( cookieObject, "AccountID" );
					if ( userName != null && userID != 0 ) {
						CookieAccountName = userName;
						CookieAccountID = userID;				
						AssetBundleVersion = JsonUtils.GetFieldLongFromJSON( cookieObject, "AssetBundleVersion", -1 );
						return true;
						
					}
				}
			}
		}
		catch( IOException ex ) {
			Debug.LogWarning( "IO Exception: " + ex.ToString() );
		}
		return false;
	}

	public JSONObject GetVendorVisitJson()
	{
		JSONObject temp = new JSONObject();
		foreach ( string key in LastVendorVisitTimesByVendor.Keys ) {
			temp.AddField( key, LastVendorVisitTimesByVendor[ key ].ToString() );
		}
		return temp;
	}

	public JSONObject GetDailyVisitTimeJson()
	{
		JSONObject temp = new JSONObject();
		foreach ( string key in DailyVisitTimeCookies.Keys ) {
			temp.AddField( key, DailyVisitTimeCookies[ key ].ToString() );
		}
		return temp;
	}

	public void	SaveGameLogs()
	{
		gameLogs.Save( GetGameLogsFileName() );
	}

	// Will set the member data and return true if matched account, return false if didnt load account from the json.
	public bool SetAccountInfo( JSONObject fromServerJson )
	{
		if ( fromServerJson == null ) return false;
		JSONObject userAccountIDJSON = fromServerJson.GetField( "UserAccountID" );
		if ( userAccountIDJSON != null && userAccountIDJSON.type != JSONObject.Type.NULL ) {
			if ( userAccountIDJSON.type == JSONObject.Type.NUMBER ) {
				AccountID = (long)userAccountIDJSON.n;
			}
			else if ( userAccountIDJSON.type == JSONObject.Type.STRING ) {
				AccountID = long.Parse( userAccountIDJSON.str );
			}
			else {
				return false;
			}		
			TapJoyManager.AccountLoaded();
			JSONObject userAccountNameJSON = fromServerJson.GetField( "UserAccountName" );
			if ( userAccountNameJSON != null && userAccountNameJSON.type == JSONObject.Type.STRING ) {
				try {
					AccountName = Encoding.UTF8.GetString( Convert.FromBase64String( JsonUtils.ConvertToString( userAccountNameJSON, string.Empty ) ) );
				}
				catch ( System.Exception ex ) {
					Debug.LogError( "Exception decoding mail subject: " + ex.ToString() );
					return false;
				}
				SaveCookie();
				State = AccountManagerState.ACCOUNTMGR_STATE_READY_TO_LOAD;
				if ( OnAccountReadyToLoad != null ) {
					OnAccountReadyToLoad();
				}
				return true;
			}
		}
		return false;
	}
	
	// Changing the account name.
	public void UpdateAccountName( string newAccountName )
	{
		if ( newAccountName != null ) {
			AccountName = newAccountName;
			CookieAccountName = newAccountName;
			SaveCookie();
			if ( OnAccountNameChanged != null ) {
				OnAccountNameChanged();
			}
			if ( State != AccountManagerState.ACCOUNTMGR_STATE_LOADED ) {
				// A new user's name: the server update loads the account the server made for it.
				DoServerUpdate();
			}
			else if ( OnAccountLoaded != null ) {
				OnAccountLoaded();
			}
		}
	}
	
	protected JSONObject lastSaveGameJSON = null;
	public void ForceReparseLastJSONSave()
	{
		if ( lastSaveGameJSON != null ) {
			FromJSON( lastSaveGameJSON );
		}
	}
	
	// Just takes the JSONObject and loads the member data.
	public void FromJSON( JSONObject json )
	{
		Debug.Log( "AccountManager.FromJSON was called!" );
		lastSaveGameJSON = json;
		
		if (StaticDataManager.IsDataLoaded("CharacterDb")
		    && StaticDataManager.IsDataLoaded("EquipableDb")
		    && StaticDataManager.IsDataLoaded("InventoryDb")
		    && StaticDataManager.IsDataLoaded("XPExport")) {
			FromJSON_DataLoaded(json);
		}
		else // Since the order that things are loaded are based off of the order they're defined in the prefab list, we cannot guarantee everything is loaded before the AccountManager loads inventory.
		{
			waitingToLoadJson = json;
			StaticDataManager.OnDataLoaded -= WaitingToLoadCallback;
			StaticDataManager.OnDataLoaded += WaitingToLoadCallback;
		}
	}
	
	private float GetDesignConstantTimeModForLootChestItem( LootChestRecord item )
	{
		float modifier = 1f;
		float divisor = 1f;
		if ( item.dailyChest ) {
			divisor = GetDesignConstantFloat( "DailyRewardTimeDivisor", divisor );
		}
		else {
			divisor = GetDesignConstantFloat( "LootChestTimeDivisor", divisor );
		}
		if ( divisor != 0.0f ) {
			modifier = 1f / divisor;
		}
		return modifier;
	}
	
	private JSONObject	waitingToLoadJson = null;
	protected void WaitingToLoadCallback()
	{
		if (State != AccountManagerState.ACCOUNTMGR_STATE_READY_TO_LOAD) return;
		if (StaticDataManager.IsDataLoaded("CharacterDb")
		    && StaticDataManager.IsDataLoaded("EquipableDb")
		    && StaticDataManager.IsDataLoaded("InventoryDb")
		    && StaticDataManager.IsDataLoaded("XPExport") )
		{
			StaticDataManager.OnDataLoaded -= WaitingToLoadCallback;
			if ( null != waitingToLoadJson ) {
				FromJSON_DataLoaded(waitingToLoadJson);
			
				waitingToLoadJson = null;
			}
		}
	}
	
	// Just takes the JSONObject and loads the member data.
	public void FromJSON_DataLoaded( JSONObject json )
	{
		int selectedCharIndex = 0;
		for ( int i = 0; i < json.list.Count; i++ ) {
			string	key = json.keys[ i ].ToLower();
			JSONObject	val = json.list[ i ];
			if ( key == "characters" ) {
				CharacterManager.Instance.FromJSON( val );
			}
			else if ( key == "globalequipped" && val.type == JSONObject.Type.ARRAY ) {
				GlobalEquipManager.FromJSON( val );
			}
			else if ( key == "selectedchar" && val.type == JSONObject.Type.NUMBER ) {
				selectedCharIndex = (int) val.n;
			}
			else if ( key == "gamemoney" && val.type == JSONObject.Type.NUMBER ) {
				GameMoney = (int) val.n;
			}
			else if ( key == "gamemoneybuyinstockcount" ) {
				int gameMoneyBuyPerInterval = GetDesignConstantInt( "GameMoneyBuyPerInterval", 1000 );
				gameMoneyPurchasedCount = gameMoneyBuyPerInterval - JsonUtils.ConvertToInteger( val );
			}
			else if ( key == "lastgamemoneybuyrestocktime" && val.type == JSONObject.Type.STRING ) {
				lastGameMoneyRestockTime = DateTime.Parse( val.str, null, System.Globalization.DateTimeStyles.AssumeUniversal ).ToUniversalTime();
			}
			else if ( key == "premiummoney" && val.type == JSONObject.Type.NUMBER ) {
				PremiumMoney = (int) val.n;
			}
			else if ( key == "rankingscore" ) {
				RankingScore = JsonUtils.ConvertToInteger( val );
			}
			else if ( key == "rank" ) {
				Rank = JsonUtils.ConvertToInteger( val );
			}
			else if ( key == "inventory" && val.type == JSONObject.Type.OBJECT ) {
				Dictionary<int, int> previousItemsWithQuantities = new System.Collections.Generic.Dictionary<int, int>();
				if ( Inventory != null ) {
					foreach ( KeyValuePair<StatItemJaltaria, int> item in Inventory ) { // Must do a deep copy, because we're resetting the inventory
						previousItemsWithQuantities[ item.Key.itemId ] = item.Value;
					}
				}
				Inventory = new Dictionary<StatItemJaltaria, int>();
				
				if ( NewItems == null ) {
					NewItems = new HashSet<int>();					
				}

				if ( OuterLoopNewItems == null ) {
					OuterLoopNewItems = new HashSet<int>();					
				}
				
				for ( int j = 0; j < val.list.Count; j++ ) { // The inventory arrives as a keyed object, so iterate over the contents yourself.
					if ( val.list[ j ].type == JSONObject.Type.NUMBER ) {
						int itemId;
						if ( int.TryParse( val.keys[ j ], out itemId ) ) {
							StatItemJaltaria item = InventoryManager.GetItemById( itemId );
							if ( item != null ) {
								int qty = (int)val.list[ j ].n;
								Inventory.Add( item, qty );
								if ( previousItemsWithQuantities.Count > 0 ) {
									if ( !previousItemsWithQuantities.ContainsKey( itemId ) || previousItemsWithQuantities[ itemId ] <= 0 ) {
										// The inventory wasn't loaded the last time we saved, and this item is *NEW*, so that should mean that we don't have to purge new items that are not in our inventory.
										NewItems.Add( itemId );
										OuterLoopNewItems.Add( itemId );
									}
								}
							}
						}
					}
				}
				NewItems.RemoveWhere( delegate(int x) { return !Inventory.ContainsKey( InventoryManager.GetItemById( x ) ); } );
				OuterLoopNewItems.RemoveWhere( delegate(int x) { return !Inventory.ContainsKey( InventoryManager.GetItemById( x ) ); } );
			}
			else if ( key == "levels" && val.type == JSONObject.Type.OBJECT ) {
				if ( LevelScores == null ) {
					LevelScores = new Dictionary<string, Level.LevelStatus>();
				}
				LevelScores.Clear();	// Allows force-reinitializations with no loss or corruption of data.
				UnpackLevelScores( val, LevelScores );
				CurrentLevelNums = GetCurrentLevelNums();
			}
			else if ( key == "seed" ) {
				MatchedRandom.FromJSON( val );
			}
			else if ( key == "lootchests" && val.type == JSONObject.Type.OBJECT ) {
				List<string>	previousLootChestKeys = new List<string>();
				if ( null != LootChests ) {
					foreach ( string lootChestKey in LootChests.Keys ) {
						previousLootChestKeys.Add( lootChestKey );
					}
				}
				
				LootChests = new Dictionary<string, LootChestStatus>();
				foreach ( string lootKey in val.keys ) {
					LootChestStatus	lootChestStatus = new LootChestStatus();
					JSONObject	looktChestStatusJSON = val.GetField( lootKey );
					lootChestStatus.lastOpenedTime = DateTime.Parse( looktChestStatusJSON.GetField( "lastOpenedTime" ).str, null, System.Globalization.DateTimeStyles.AssumeUniversal ).ToUniversalTime();
					lootChestStatus.lastRestockTime = DateTime.Parse( looktChestStatusJSON.GetField( "lastRestockTime" ).str, null, System.Globalization.DateTimeStyles.AssumeUniversal ).ToUniversalTime();
					lootChestStatus.inStockCount = (int)looktChestStatusJSON.GetField( "inStockCount" ).n;
					lootChestStatus.lastOpenWasFirstTime = !previousLootChestKeys.Contains( lootKey );
					LootChests[ lootKey ] = lootChestStatus;
				}
			}
			else if ( key == "lastdailychesttime" && val.type == JSONObject.Type.STRING ) {
				LastDailyChestTime = DateTime.Parse( val.str, null, System.Globalization.DateTimeStyles.AssumeUniversal ).ToUniversalTime();
			}
			else if ( key == "dailyrewardindex" ) {
				DailyRewardIndex = (int)val.n;
			}
			else if ( key == "stamina" ) {
				Stamina = JsonUtils.ConvertToFloat( val );
			}
			else if ( key == "staminabuyinstockcount" ) {
				// First calculate the purchased count from the server data
				int staminaBuyPerInterval = GetDesignConstantInt( "StaminaBuyPerInterval", 1000 );
				staminaBuyInStockCount = JsonUtils.ConvertToInteger( val, staminaBuyPerInterval );
				staminaPurchasedCount = staminaBuyPerInterval - staminaBuyInStockCount;
			}
			else if ( key == "laststaminabuyrestocktime" && val.type == JSONObject.Type.STRING ) {
				lastStaminaRestockTime = DateTime.Parse( val.str, null, System.Globalization.DateTimeStyles.AssumeUniversal ).ToUniversalTime();
			}
			else if ( key == "playerflags" ) {
				TutorialManager.FromJSON( val );
			}
			else if ( key == "currenttimeutc" && val.type == JSONObject.Type.STRING ) {
				//it's got Z or is UTC already
				DateTime serverTimeLocal = DateTime.Parse( val.str, null, System.Globalization.DateTimeStyles.AssumeUniversal );
				DateTime serverTimeUtc = serverTimeLocal.ToUniversalTime();
				DateTime localTimeUtc = System.DateTime.UtcNow;
				localTimeOffset = localTimeUtc - serverTimeUtc;
				ServerTime = serverTimeUtc;
			}
			else if ( key == "lastlootchestresults" && val.type == JSONObject.Type.OBJECT ) {
				LastLootChestResults = new Dictionary<int, int>();
				for ( int j = 0; j < val.list.Count; j++ ) {
					if ( val.list[ j ].type == JSONObject.Type.NUMBER ) {
						int itemId;
						if ( int.TryParse( val.keys[ j ], out itemId ) ) {
							StatItemJaltaria item = InventoryManager.GetItemById( itemId );
							if ( item != null ) {
								int qty = (int)val.list[ j ].n;
								LastLootChestResults.Add( itemId, qty );
							}
						}
					}
				}
			}
			else if ( key == "lastcharacterunlockresults" && val.type == JSONObject.Type.OBJECT ) {
				LastCharacterUnlockResults = new Dictionary<int, JSONObject>();
				for ( int j = 0; j < val.list.Count; j++ ) {
					if ( val.list[ j ].type == JSONObject.Type.OBJECT ) {
						int characterId;
						if ( int.TryParse( val.keys[ j ], out characterId ) ) {
							JSONObject lastCharacterUnlockStatus = val.list[ j ];
							lastCharacterUnlockStatus.SetField( "characterid", characterId );
							LastCharacterUnlockResults.Add( characterId, lastCharacterUnlockStatus );
						}
					}
				}
			}
			else if ( key == "dailyquestmask" ) {
				DailyQuestMask = JsonUtils.ConvertToULong( val );
			}
			else if ( key == "dailypvpcount" ) {
				DailyPvpCount = JsonUtils.ConvertToULong( val );
			}
			else if ( key == "lastlogindate" && val.type == JSONObject.Type.STRING ) {
				LastLoginDateTime = DateTime.Parse( val.str, null, System.Globalization.DateTimeStyles.AssumeUniversal ).ToUniversalTime();
			}
			else if ( key == "achievements" ) {
				Achievements = new HashSet<string>();
				if ( val.type == JSONObject.Type.ARRAY ) {
					for ( int j = 0; j < val.list.Count; j++ ) {
						Achievements.Add( JsonUtils.ConvertToString( val.list[ j ] ) );
					}
				}
			}
			else if ( key == "messages" ) {
				InGameMail.LoadMessages( val );
			}
			else if ( key == "testcategory" ) {
				TestCategory = JsonUtils.ConvertToInteger( val );
			}
			else if (key == "relaymode" ) {
				RelayManager.LoadPlayerState( val );
			}
			else if (key == "vendors" ) {
				Debug.LogWarning(val.ToString());
				VendorManager.LoadVendorState( val );
			}
			else if ( key == "relayresetbuycount" ) {
				relayResetBuyCount = JsonUtils.ConvertToInteger( val );
			}
			else if ( key == "lastrelayresetbuytime" && val.type == JSONObject.Type.STRING ) {
				lastRelayResetBuyTime = DateTime.Parse( val.str, null, System.Globalization.DateTimeStyles.AssumeUniversal ).ToUniversalTime();
			}
			else if ( key == "VIPExpirationDate".ToLower() && val.type == JSONObject.Type.STRING) {
				VIPExpirationDate = DateTime.Parse( val.str, null, System.Globalization.DateTimeStyles.AssumeUniversal ).ToUniversalTime();
			}
		}
		
		// Let's consider this the first run if city0 has no score yet
		FirstRun = ( GetScoreForLevel( "city0" ) <= 0 );
		
		if ( FirstRun ) {
			TutorialManager.ResetTutorialShown();
		}
		
		Level.LevelStatus	city1Status = null;
		if ( LevelScores == null || !LevelScores.TryGetValue( "city1", out city1Status ) || city1Status.score <= 0 ) {
			TutorialManager.ClearTutorialShown( TutorialId.MapCallToAction );
			TutorialManager.ClearTutorialShown(TutorialId.MissionPreview);
		}
		
		LocalPushServer.UpdateAllPushServices();
		CharacterManager.Instance.SetSelectedCharacterById( selectedCharIndex );
		State = AccountManagerState.ACCOUNTMGR_STATE_LOADED;
		Crafter.ClearCanCraftResursiveCache();
		if ( OnAccountLoaded != null ) {
			OnAccountLoaded();
		}
		
		StartCoroutine (GlobalEquipManager.SpawnEquipped ());
	}

	public DateTime	UTCNowWithOffset()
	{
		return GetTimeWithLocalOffset( System.DateTime.UtcNow );
	}

	public DateTime	GetTimeWithLocalOffset( DateTime theTime )
	{
		return theTime - localTimeOffset;
	}

	public static void	UnpackLevelScores( JSONObject levels, Dictionary<string,Level.LevelStatus> dict, bool unpackInter = true )
	{
		JSONObject	scored = levels.GetField( "Scored" );
		if ( null == scored ) { // Old account - fix it up!
			for ( int i = 0; i < levels.list.Count; i++ ) {
				string key = levels.keys[i];
				if ( !dict.ContainsKey( key ) ) {
					dict[key] = new Level.ScoredLevelStatus(levels.list[i]);	// Everything in the old format is Scored.
				}else{
					dict[key].FromJson(levels.list[i]);
				}
			}
		}
		else { // New Account - the new format is scalable to provide meta-data for each level.
			JsonUtils.LoadJsonRecord scoredRecord = delegate(JSONObject obj){
				string key = JsonUtils.GetFieldStringFromJSON( obj, "levelkey" , null);
				if ( key != null && key.Length > 0 ) {
	                if (!dict.ContainsKey(key)) {
						dict[key] = new Level.ScoredLevelStatus(obj);
					}else{
						dict[key].FromJson(obj);
					}
				}
				return true;
			};
			JsonUtils.ReadBulkJsonData( scored, scoredRecord );
			if ( unpackInter ) {
				JSONObject	inter = levels.GetField( "Inter" );
				if ( null != inter ) {
					JsonUtils.LoadJsonRecord interRecord = delegate(JSONObject obj){
						string key = JsonUtils.GetFieldStringFromJSON( obj, "levelkey" , null);
						if ( key != null && key.Length > 0 ) {
	                        if (!dict.ContainsKey(key)) {
								dict[key] = new Level.LevelStatus(obj);
							}else{
								dict[key].FromJson(obj);
							}
						}
						return true;
					};
					JsonUtils.ReadBulkJsonData( inter, interRecord );
				}
			}
		}
	}

	
	public void LoadOpponentCharactersFromJSON( JSONObject characters, JSONObject replayCharacter, int replayCharID )
	{
		if ( null != opponentCharactersObject ) {
			Destroy( opponentCharactersObject );
		}
		opponentCharactersObject = new GameObject( "opponents" );
		opponentCharactersObject.transform.parent = transform;
		OpponentCharacters = new Dictionary<int, CharacterJaltaria>();
		for ( int i = 0; i < characters.list.Count; i++ ) {
			int characterId = 0;
			if ( !int.TryParse( characters.keys[ i ], out characterId ) ) continue;
			CharacterJaltaria newCharacter = CharacterJaltaria.FromJSON( opponentCharactersObject, characters.list[ i ] );
			newCharacter.Meta = CharacterManager.masterCharacterMetaDict[ characterId ];
			OpponentCharacters.Add( characterId, newCharacter );
		}
		if ( replayCharacter != null && replayCharacter.type == JSONObject.Type.OBJECT && replayCharacter.list.Count > 0 ) { // Only load the replay opponent when its data arrived with parameters.
			ReplayCharacter = CharacterJaltaria.FromJSON( opponentCharactersObject, replayCharacter );
			ReplayCharacter.Meta = CharacterManager.masterCharacterMetaDict[ replayCharID ];
		}
	}
	
	protected void RecalculateRank()
	{
		RankingScore = 0;
		if ( LevelScores != null ) {
			foreach ( Level.LevelStatus levelStatus in LevelScores.Values ) {
				RankingScore += levelStatus.score;
			}
		}
	}
	
	// Called just after the mission is completed - updates the server with the mission status.  Returns whether this is a new record.
	public bool	MissionComplete( LevelDifficulty diff, Level level, LevelLoader.ZoneDetails zone, LevelDetails levelDetails, string ghostData )
	{
		bool	oldRecord = ( levelDetails != null );
		if ( oldRecord ) {
			string levelKey = levelDetails.key;
			Level.LevelStatus completeStatus = level.GetLevelStatus();
			
			if ( LevelScores != null ) {
				Level.LevelStatus match = null;
				if ( LevelScores.TryGetValue( levelKey, out match ) ) { if ( match.score > completeStatus.score ) oldRecord = false; }
			}
			else {
				LevelScores = new Dictionary<string, Level.LevelStatus>();
			}
			Debug.Log( string.Format( "Posting high score of {0} for {1}", levelKey, completeStatus.score ) );
			if ( oldRecord ) {
				LevelScores[ levelKey ] = completeStatus;
			}

			RecalculateRank();

			ClientRequests.Instance.UpdateMissionStatusSuccess( "complete", zone.name, levelKey, ghostData, completeStatus, LootManager.Instance.ServerLootRecord );

			#if UNITY_ANDROID
			if (Application.platform == RuntimePlatform.Android) {
				if (levelKey == "city20"){
					Debug.Log("GooglePlay acheivement City Normal");
					Prime31.PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_CITY_NORMAL", true);
				} else if (levelKey == "city20Elite"){
					Debug.Log("GooglePlay acheivement City Elite");
					Prime31.PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_CITY_ELITE", true);
				} else if (levelKey == "forest56"){
					Debug.Log("GooglePlay acheivement Forest Normal");
					Prime31.PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_FOREST_NORMAL", true);
				} else if (levelKey == "forest56Elite"){
					Debug.Log("GooglePlay acheivement Forest Elite");
					Prime31.PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_FOREST_ELITE", true);
				} else if (levelKey == "industrial20"){
					Debug.Log("GooglePlay acheivement Industrial Normal");
					Prime31.PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_INDUSTRIAL_NORMAL", true);
				} else if (levelKey == "industrial20Elite"){
					Debug.Log("GooglePlay acheivement Industrial Elite");
					Prime31.PlayGameServices.unlockAchievement("ACHIEVEMENT_ID_INDUSTRIAL_ELITE", true);
				}
			}
			#endif // UNITY_ANDROID
		}

		return (oldRecord);
	}
	
	public void	MissionStart( LevelLoader.ZoneDetails zone, LevelDetails level )
	{
		ClientRequests.Instance.UpdateMissionStatus( "start", zone.name, level.key );
	}

	public void	MissionFail( LevelLoader.ZoneDetails zone, LevelDetails level )
	{
		ClientRequests.Instance.UpdateMissionStatus( "fail", zone.name, level.key );
	}
	
	protected string tmpFacebookID;
	protected string tmpFacebookAccessToken;
	public void AddFacebook( string facebookId, string accessToken )
	{
		tmpFacebookID = facebookId;
		tmpFacebookAccessToken = accessToken;
		ClientRequests.Instance.GetPlayerByFacebook( GetPlayerByFacebookCallback, facebookId, accessToken );
	}
	
	public void AddFacebookCallback( WWW request, float timer )
	{
		if ( ClientRequests.DidRequestError( request, timer, "AddFacebookCallback" ) ) {
			if ( MenuUIManager.Instance != null ) {
				MenuUIManager.Instance.ShowMsgBox( LocalizationManager.Instance.GetLocalizedString("msg_failed_connect_facebook") );
				Analytics.LogAnalytic( "Errors", "Type", "FacebookFailed" );	// Failed to connect with facebook.  Is there a profile for this user?  Are they using the same email?
			}
			return;
		}
		
		
		string message = null;
		
		JSONObject result = new JSONObject( request.text, false );
		string facebookIdStatus = JsonUtils.GetFieldStringFromJSON( result, "facebookStatus" );
		if ( facebookIdStatus != null ) {
			string reason = JsonUtils.GetFieldStringFromJSON( result, "reason" );
			if ( reason == null ) reason = "Unknown";
			message = "Facebook login failed: " + reason;
		}
		else {
			int friendsFound = JsonUtils.GetFieldIntFromJSON( result, "FriendsFound" );
			if ( friendsFound > 1 ) {
				message = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("msg_connected_facebook_friend_multiple", string.Empty, friendsFound);
			}
			else if ( friendsFound == 1 ) {
				message = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("msg_connected_facebook_friend", string.Empty, friendsFound);
			}
			else {
				message = LocalizationManager.Instance.GetLocalizedString("msg_facebook_complete");
			}
		}
		
		if ( MenuUIManager.Instance != null ) {
			MenuUIManager.Instance.ShowMsgBox( message );
		}
	}
	
	protected JSONObject getFacebookPlayerResult = null;
	protected int getFacebookPlayerResultIndex = 0;
	protected long tmpFacebookUserAccountID;
	protected string tmpFacebookUserAccountName;
	public void GetPlayerByFacebookCallback( WWW request, float timer )
	{
		if ( ClientRequests.DidRequestError( request, timer, "GetPlayerByFacebookCallback" ) ) {
			if ( MenuUIManager.Instance != null ) {
				MenuUIManager.Instance.ShowMsgBox( LocalizationManager.Instance.GetLocalizedString("msg_failed_find_facebook") );
				Analytics.LogAnalytic( "Errors", "Type", "FacebookFailed" );	// Failed to connect with facebook.  Is there a profile for this user?  Are they using the same email?
			}
			return;
		}
		
		getFacebookPlayerResult = new JSONObject( request.text, false );
		getFacebookPlayerResultIndex = 0;
		JSONObject testField = getFacebookPlayerResult.GetField( "UserAccountID" );
		if ( testField ) {
			getFacebookPlayerResult = null;
		}
		IterateThroughTheFacebookAccounts();
	}
	
	protected void ClearFacebookTmps()
	{
		tmpFacebookID = null;
		tmpFacebookAccessToken = null;
		getFacebookPlayerResult = null;
	}
	
	protected void IterateThroughTheFacebookAccounts()
	{
		if ( tmpFacebookID == null ) { Debug.Log("IterateThroughTheFacebookAccounts - tmpFacebookID is null"); return; }
		if ( getFacebookPlayerResult != null && getFacebookPlayerResultIndex < getFacebookPlayerResult.list.Count ) {
			JSONObject	userJSON = getFacebookPlayerResult.list[ getFacebookPlayerResultIndex ];
			getFacebookPlayerResultIndex++;
			long userAccountID = JsonUtils.GetFieldLongFromJSON( userJSON, "UserAccountID" );
			string userAccountName = JsonUtils.GetFieldEncodedStringFromJSON( userJSON, "UserAccountName" );
			tmpFacebookUserAccountID = userAccountID;
			tmpFacebookUserAccountName = userAccountName;
			
			
			if ( State == AccountManagerState.ACCOUNTMGR_STATE_LOADED && tmpFacebookUserAccountID == AccountID ) {
				IterateThroughTheFacebookAccounts();
			}
			else {
				JSONObject devicesArrayJSON = userJSON.GetField( "Devices" );
				if ( userAccountID != 0L && userAccountName != null ) {
					if ( devicesArrayJSON != null && devicesArrayJSON.type == JSONObject.Type.ARRAY && 0 < devicesArrayJSON.list.Count ) {
						string devicesString = string.Empty;
						foreach ( JSONObject deviceIDJSON in devicesArrayJSON.list ) {
							string deviceIDEncoded = JsonUtils.ConvertToString( deviceIDJSON );
							if ( deviceIDEncoded != null ) {
								if ( devicesString.Length > 0 ) {
									devicesString += ", ";
								}
								devicesString += Encoding.UTF8.GetString( Convert.FromBase64String( deviceIDEncoded ) );
							}
						}
						string yesNoMessage = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("msg_connect_account_devices", string.Empty, userAccountName, devicesString);
						MenuUIManager.Instance.ShowYesNoBox(yesNoMessage, AskToConnectToExistingFacebookAccount, IterateThroughTheFacebookAccounts );
					}
					else {
						string yesNoMessage = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("msg_connect_account", string.Empty, userAccountName);
						MenuUIManager.Instance.ShowYesNoBox(yesNoMessage, AskToConnectToExistingFacebookAccount, IterateThroughTheFacebookAccounts );
					}
				}
				else {
					if ( MenuUIManager.Instance != null ) {
						MenuUIManager.Instance.ShowMsgBox( LocalizationManager.Instance.GetLocalizedString("msg_facebook_failed") );
						Analytics.LogAnalytic( "Errors", "Type", "FacebookFailed" );	// Facebook failed, did you have our app linked to your account?
					}
					ClearFacebookTmps();
				}
			}
		}
		else {
			tmpFacebookUserAccountName = null;
			if ( State == AccountManagerState.ACCOUNTMGR_STATE_LOADED && !TemporaryUser ) {
				ClientRequests.Instance.AttachFacebook( AddFacebookCallback, tmpFacebookID, tmpFacebookAccessToken );
			}
			else if ( State == AccountManagerState.ACCOUNTMGR_STATE_WAITING_FOR_NEW_USER || TemporaryUser ) {
				ClientRequests.Instance.CreateFacebookPlayer( CreateFacebookPlayerCallback, tmpFacebookID, tmpFacebookAccessToken );
			}
			ClearFacebookTmps();
		}
	}
	
	public void AskToConnectToExistingFacebookAccount() {
		ClientRequests.Instance.AttachDeviceByFacebook( AttachDeviceByFacebookCallback, tmpFacebookID, tmpFacebookAccessToken, tmpFacebookUserAccountID );
		ClearFacebookTmps();
	}

	public void CreateFacebookPlayerCallback( WWW request, float timer )
	{
		if ( ClientRequests.DidRequestError( request, timer, "CreateFacebookPlayerCallback" ) ) {
			if ( MenuUIManager.Instance != null ) {
				MenuUIManager.Instance.ShowMsgBox( LocalizationManager.Instance.GetLocalizedString("msg_failed_create_facebook") );
				Analytics.LogAnalytic( "Errors", "Type", "FacebookFailed" );	// Unable ot create facebook account, is there a profile already made with this email?  Might be a CreateProfile failure...
			}
			return;
		}
		
		JSONObject result = new JSONObject( request.text, false );
		if ( SetAccountInfo( result ) ) {
			JSONObject user = result.GetField( "User" );
			if ( null != user ) { // A user may exist on the CreateFacebookPlayer, so we may require parsing of the data present
				FromJSON( user );
			}
			else { // Or there may be none, and we don't wish to crash from a null reference exception
				State = AccountManagerState.ACCOUNTMGR_STATE_LOADED;
				if ( OnAccountLoaded != null ) {
					OnAccountLoaded();
				}
			}
		}
		tmpFacebookUserAccountName = null;
	}

	public void AttachDeviceByFacebookCallback( WWW request, float timer )
	{
		if ( ClientRequests.DidRequestError( request, timer, "AttachDeviceByFacebookCallback" ) ) {
			if ( MenuUIManager.Instance != null ) {
				MenuUIManager.Instance.ShowMsgBox( LocalizationManager.Instance.GetLocalizedString("msg_failed_link_facebook") );
				Analytics.LogAnalytic( "Errors", "Type", "FacebookFailed" );	// Failed to link this device to an existing facebook account - reason is unknown
			}
			return;
		}
		
		JSONObject result = new JSONObject( request.text, false );
		result.AddField("UserAccountName",Convert.ToBase64String (Encoding.UTF8.GetBytes(tmpFacebookUserAccountName)));
		if ( SetAccountInfo( result ) ) {
			JSONObject user = result.GetField( "User" );
			if ( null != user ) { // A user may exist on the CreateFacebookPlayer, so we may require parsing of the data present
				FromJSON( user );
			}
			else { // Or there may be none, and we don't wish to crash from a null reference exception
				State = AccountManagerState.ACCOUNTMGR_STATE_LOADED;
				if ( OnAccountLoaded != null ) {
					OnAccountLoaded();
				}
			}
		}
		tmpFacebookUserAccountName = null;
	}
	
	
	
	
	private int[]	GetCurrentLevelNums()
	{
		int[]	max = new int[ 3 ];
		
		foreach ( LevelLoader.ZoneDetails zone in LevelLoader.Zones ) {
			foreach ( LevelDetails level in zone.levels ) {
				int playerScore = 0;
				bool played = false;
				
				for ( int i = 0; i < 3; i++ ) {
					if ( LevelMeta.CheckLevelAvailability( level, out playerScore, out played, -1 ) == (int)LevelMeta.AvailabilityCode.Available ) {
						if ( level.levelNum > max[ i ] ) max[ i ] = level.levelNum;
					}
				}
			}
		}
		
		return max;
	}
	
	public int	GetScoreForLevel( string lvlKey )
	{//for normal missions as opposed to endless
		if ( LevelScores != null ) {
			Level.LevelStatus status = null;
			if ( LevelScores.TryGetValue( lvlKey, out status ) ) {
				return status.score;
			}
		}
		return -1;
	}
	
	public bool	HasUserPlayedLevel( string lvlKey )
	{
		if ( LevelScores != null ) {
			Level.LevelStatus status = null;
			if ( LevelScores.TryGetValue( lvlKey, out status ) ) {
				return ( status.score >= 0 );
			}
		}
		return false;
	}
	
	public int	GetChallengerScoreForLevel( string lvlKey )
	{
		if ( ChallengeOpponentLevelScores != null ) {
			Level.LevelStatus status = null;
			if ( ChallengeOpponentLevelScores.TryGetValue( lvlKey, out status ) ) {
				return status.score;
			}
		}
		return -1;
	}
	
	public Level.LevelStatus	GetLevelStatusForLevel( string lvlKey )
	{
		if ( LevelScores != null ) {
			Level.LevelStatus status = null;
			if ( LevelScores.TryGetValue( lvlKey, out status ) ) {
				return status;
			}
		}
		return null;
	}
	
	public Level.ScoredLevelStatus	GetScoredLevelStatusForLevel( string lvlKey )
	{
		Level.LevelStatus status = GetLevelStatusForLevel( lvlKey );
		if ( status != null ) {
			return status as Level.ScoredLevelStatus;
		}
		return null;
	}
	
	public void	SetChallengerScoreStats(JSONObject scoreData, byte[] replaySaveData)
	{
		NetMovement.ControllerVariables saveInfo = null;//for replay data
		JSONObject replayCharacter = null;

		if (replaySaveData != null) {
			saveInfo = NetMovement.DeserializeMovementStreamHeaderOnly (replaySaveData);
			if (saveInfo != null) {
				replayCharacter = new JSONObject (saveInfo.characterJson, false);
				ChallengeOpponentID = saveInfo.accountID;
			}
		}

		string lvlKey = ChallengeLevelKey;
		if (ChallengeOpponentLevelScores == null) {
			ChallengeOpponentLevelScores = new Dictionary<string, Level.LevelStatus>();
		}
		ChallengeOpponentLevelScores[lvlKey] = new Level.ScoredLevelStatus (scoreData);
		
		JSONObject chars = scoreData.GetField( "characters" );
		if (chars!=null && replayCharacter!=null && saveInfo!=null) {//postpone until we have all the information
			LoadOpponentCharactersFromJSON (chars, replayCharacter, saveInfo.charId);
		}
	}

	public Level.ScoredLevelStatus GetChallengerLevelStatus (string lvlKey)
	{
		Level.LevelStatus	status = null;
		if (!ChallengeOpponentLevelScores.TryGetValue (lvlKey, out status))
			return null;
		return status as Level.ScoredLevelStatus;
	}

	public void ClearChallengerScoreStats()
	{
		if ( null != opponentCharactersObject ) {
			if ( ChallengeOpponentLevelScores != null ) {
				ChallengeOpponentLevelScores.Clear();
			}
			Destroy( opponentCharactersObject );
			OpponentCharacters = null;
			ReplayCharacter = null;
		}
	}
	
	protected string challengeOpponentData;
	
	
	public bool	LootChestAvailable( bool dailyChests )
	{
		bool foundAvailableChest = false;
		LootChestStatus	status;
		DateTime	nextOpenTime;
		foreach ( LootChestRecord loot in LootChest.masterLootChestList ) {
			if ( loot.dailyChest == dailyChests ) {
				if ( GetLootChestInfo( loot, out status, out nextOpenTime ) ) {
					foundAvailableChest = true;
					break;
				}
			}
		}
		return foundAvailableChest;
	}
	
	public bool	NewEquipableAvailable( EquipableType equipType = EquipableType.NONE )
	{
		string equipTypeString = equipType.ToString();
		
		foreach( int itemId in OuterLoopNewItems ) {
			JSONObject equipJSON = EquipableJaltaria.GetEquipableJSONById( itemId );
			if ( equipJSON != null ) {
				string type = JsonUtils.GetFieldStringFromJSON( equipJSON, "type", string.Empty );
				if ( ((equipType == EquipableType.NONE) || (type == equipTypeString))) {
					return true;
				}
			}
		}
		
		return false;
	}
	
	public bool	NewItemTypeAvailable( LootItem.ItemType filterType )
	{
		foreach( int itemId in OuterLoopNewItems ) {
			StatItemJaltaria item = InventoryManager.GetItemById( itemId );
			if ( item.LootItem.type == filterType ) {
				return true;
			}
		}
		
		return false;
	}
	
	public bool	CharacterTierUnlockAvailable( CharacterJaltaria character, bool considerMoney = true )
	{
		int owned = Instance.GetInventoryQuantityByItemId( character.Meta.characterCardItemId );
		int required = 0;
		int cost = 0;
		if ( character.UnlockedTier < 0 ) {
			required = character.Meta.tier1UnlockRequirement;
			cost = character.Meta.tier1UnlockCost;
		}
		else if ( character.UnlockedTier == 0 ) {
			required = character.Meta.tier2UnlockRequirement;
			cost = character.Meta.tier2UnlockCost;
		}
		else if ( character.UnlockedTier == 1 ) {
			required = character.Meta.tier3UnlockRequirement;
			cost = character.Meta.tier3UnlockCost;
		}
		else {
			return false;
		}
		return ( ( owned >= required ) && ( !considerMoney || ( Instance.GameMoney >= cost ) ) );
	}
	
	public bool AnyCharacterTierUnlockAvailable( bool considerMoney = true )
	{
		foreach ( CharacterJaltaria character in CharacterManager.Instance.characters.Values ) {
			if ( Instance.CharacterTierUnlockAvailable( character, considerMoney ) ) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Used for comparisons, e.g. when you want to test a time stamp, and see which interval/restock/refresh time occurred more recently, and also which is relative to the same time zone (so you should apply the UTC to local offset always that you call this method).
	/// </summary>
	/// <returns>the Unix Timestamp (in local time zone).</returns>
	public static DateTime	GetEpoch()
	{
        return new DateTime( 1970, 1, 1, 8, 0, 0, DateTimeKind.Unspecified );
	}
	
	public void	VisitedVendor()
	{
		LastVendorVisitTime = System.DateTime.Now;
		SaveCookie();
		if ( OnVendorsScreenVisited != null ) {
			OnVendorsScreenVisited();
		}
	}
	
	public void	VisitedParticularVendor(string vendorID)
	{
		LastVendorVisitTimesByVendor[vendorID] = System.DateTime.Now;
		SaveCookie();
		if ( OnParticularVendorVisited != null ) {
			OnParticularVendorVisited( vendorID );
		}
	}
	
	public DateTime	LastVisitToParticularVendor( string vendorID )
	{
		DateTime	lastVisit = GetEpoch();
		LastVendorVisitTimesByVendor.TryGetValue( vendorID, out lastVisit );
		return lastVisit;
	}
	
	public void	VisitedCookie(string cookie)
	{
		DailyVisitTimeCookies[ cookie ] = System.DateTime.Now;
		SaveCookie();
	}

	// True if testTime falls in a later interval (counted from the epoch) than lastTime.
	public static bool	TimeStampIsInNewInterval( DateTime testTime, DateTime lastTime, float intervalInSeconds )
	{
		DateTime epoch = GetEpoch();
		TimeSpan testSpan = testTime - epoch;
		TimeSpan lastSpan = lastTime - epoch;
		long testIntervalIndex = (long)testSpan.TotalSeconds / (long)intervalInSeconds;
		long lastIntervalIndex = (long)lastSpan.TotalSeconds / (long)intervalInSeconds;
		return ( testIntervalIndex > lastIntervalIndex );
	}

	public static DateTime	GetThisIntervalStartTime( DateTime testTime, TimeSpan interval )
	{
		DateTime epoch = GetEpoch();
		TimeSpan testSpan = testTime - epoch;
		long intervalIndex = (long)testSpan.TotalSeconds / (long)interval.TotalSeconds;
		return epoch.AddSeconds( interval.TotalSeconds * intervalIndex );
	}

	public static DateTime	GetNextIntervalStartTime( DateTime testTime, TimeSpan interval )
	{
		DateTime nextTime = testTime + interval;
		DateTime epoch = GetEpoch();
		TimeSpan nextSpan = nextTime - epoch;
		long intervalIndex = (long)nextSpan.TotalSeconds / (long)interval.TotalSeconds;
		return epoch.AddSeconds( interval.TotalSeconds * intervalIndex );
	}

	public bool	GetLootChestInfo( LootChestRecord item, out LootChestStatus lcs, out DateTime nextOpenTime )
	{
		float timeMod = GetDesignConstantTimeModForLootChestItem( item );
		if ( LootChests != null && LootChests.TryGetValue( item.name, out lcs ) ) {
			if ( TimeStampIsInNewInterval( UTCNowWithOffset(), lcs.lastRestockTime, timeMod * (float)item.restockDelay.TotalSeconds ) ) {
				lcs.inStockCount = item.restockCount;
				if ( item.dailyChest && item.orderIndex == 0 ) {
					DailyRewardIndex = 0;
					Debug.Log( "OpenLootChest DAILY player reward index reset to zero by restock." );
				}
			}
			TimeSpan openDelay = new TimeSpan( 0, 0, Mathf.FloorToInt( timeMod * (float)item.openDelay.TotalSeconds ) );
			if ( ( item.openDelay.TotalSeconds <= 0 && TimeStampIsInNewInterval( lcs.lastOpenedTime, UTCNowWithOffset(), timeMod * 24f * 60f * 60f ) ) || lcs.inStockCount <= 0 ) {
				TimeSpan restockDelay = new TimeSpan( 0, 0, Mathf.FloorToInt( timeMod * (float)item.restockDelay.TotalSeconds ) );
				nextOpenTime = GetNextIntervalStartTime( UTCNowWithOffset(), restockDelay );
				DateTime delayedOpenTime = lcs.lastOpenedTime.Add( openDelay );
				if ( delayedOpenTime > nextOpenTime ) {
					nextOpenTime = delayedOpenTime;
				}
			}
			else {
				nextOpenTime = lcs.lastOpenedTime.Add( openDelay );
			}
		}
		else {
			lcs = null;
			nextOpenTime = UTCNowWithOffset();
		}
		if ( item.dailyChest ) {
			return ( item.orderIndex == DailyRewardIndex && TimeStampIsInNewInterval( UTCNowWithOffset(), LastDailyChestTime, timeMod * 24f * 60f * 60f ) );
		}
		return ( nextOpenTime <= UTCNowWithOffset() && ( lcs == null || lcs.inStockCount > 0 ) );
	}
	
	public int	StaminaPurchasedCount
	{
		get { 
			TimeSpan interval = new TimeSpan( 0, GetDesignConstantInt( "StaminaBuyInterval", 1440 ), 0 );
			DateTime current = Instance.UTCNowWithOffset();
			if ( TimeStampIsInNewInterval( current, lastStaminaRestockTime, (float)interval.TotalSeconds ) ) {
				staminaPurchasedCount = 0;
			}
			return staminaPurchasedCount;
		}
	}
	
	public int	StaminaBuyInStockCount
	{
		get {
			TimeSpan interval = new TimeSpan( 0, GetDesignConstantInt( "StaminaBuyInterval", 1440 ), 0 );
			DateTime current = Instance.UTCNowWithOffset();
			if ( TimeStampIsInNewInterval( current, lastStaminaRestockTime, (float)interval.TotalSeconds ) ) {
				staminaBuyInStockCount = GetDesignConstantInt( "StaminaBuyPerInterval", 1000 );
			}
			return staminaBuyInStockCount;
		}
	}
	
	public int	StaminaBuyCost
	{ // The cost is read from a comma separated list of design constants, indexed by the purchases made in this interval.
		get {
			string designConstant = GetDesignConstantString( "StaminaBuyCost", "30" );
			string[] designConstants = designConstant.Split( new char[] { ',' } );
			int cost = int.Parse( designConstants[ Mathf.Min( StaminaPurchasedCount, designConstants.Length - 1 ) ] );
			return cost;
		}
	}
	
	public int	GameMoneyPurchasedCount
	{
		get { 
			TimeSpan interval = new TimeSpan( 0, GetDesignConstantInt( "GameMoneyBuyInterval", 1440 ), 0 );
			DateTime current = Instance.UTCNowWithOffset();
			if ( TimeStampIsInNewInterval( current, lastGameMoneyRestockTime, (float)interval.TotalSeconds ) ) {
				gameMoneyPurchasedCount = 0;
			}
			return gameMoneyPurchasedCount;
		}
	}
	
	public int	GameMoneyBuyCost
	{
		get {
			string designConstant = GetDesignConstantString( "GameMoneyBuyCost", "30" );
			string[] designConstants = designConstant.Split( new char[] { ',' } );
			int cost = int.Parse( designConstants[ Mathf.Min( GameMoneyPurchasedCount, designConstants.Length - 1 ) ] );
			return cost;
		}
	}
	
	public float MaxStamina
	{
		get {
			return GetDesignConstantFloat( "StaminaMax", 100 );
		}
	}
	
	public float StaminaRechargeIntervalMinutes
	{
		get {
			return GetDesignConstantFloat( "StaminaRechargeIntervalMinutes", 10 );
		}
	}
	
	public float	Stamina
	{
		get {
			TimeSpan diff = System.DateTime.UtcNow - ( LastLoginDateTime + localTimeOffset );
			float staminaAdd = (float)diff.TotalSeconds / ( 60.0f * StaminaRechargeIntervalMinutes ); // Stamina is only recharged while we're under our limit.
			float calcStamina = stamina;
			if ( calcStamina <= MaxStamina && staminaAdd > 0 ) {
				calcStamina += staminaAdd;
				if ( calcStamina > MaxStamina ) {
					calcStamina = MaxStamina;
				}
			}
			return calcStamina;
		}
		set {
			float previousValue = Stamina;
			stamina = value;
			if ( OnStaminaChanged != null ) {
				OnStaminaChanged( (int)Stamina, (int)Stamina - (int)previousValue );
			}
		}
	}
	
	public	int	GameMoney
	{
		get { return gameMoney; }
		set {
			int previousVal = gameMoney;
			gameMoney = value;
			if ( OnGameMoneyChanged != null ) {
				OnGameMoneyChanged( gameMoney, gameMoney - previousVal );
			}
		}
	}
	
	public	int	PremiumMoney
	{
		get { return premiumMoney; }
		set {
			int previousVal = premiumMoney;
			premiumMoney = value;
			if ( OnPremiumMoneyChanged != null ) {
				OnPremiumMoneyChanged( premiumMoney, premiumMoney - previousVal );
			}
		}
	}
	
	public	int	UpdateUserNameGemsCost
	{
		get {
			int cost = 0;
			if ( !Instance.TemporaryUser ) {
				cost = GetDesignConstantInt( "UpdateUserNameGemsCost", 250 );
			}
			return cost;
		}
	}

	public int	ResetRelayBuyCount {
		get {
			TimeSpan interval = new TimeSpan ( 0, 60 * 24, 0 ); // 24 hours in minutes
			DateTime current = Instance.UTCNowWithOffset();
			if ( TimeStampIsInNewInterval( current, lastRelayResetBuyTime, (float)interval.TotalSeconds ) ) {
				relayResetBuyCount = 0;
			}
			return relayResetBuyCount;
		}
	}

	public int	ResetRelayGemsCost
	{ // The cost is read from a comma separated list of design constants, indexed by the resets bought in this interval.
		get {
			string designConstant = GetDesignConstantString( "RelayRestockGemsCost", "200" );
			string[] designConstants = designConstant.Split( new char[] { ',' } );
			int cost = int.Parse( designConstants[ Mathf.Min( ResetRelayBuyCount, designConstants.Length - 1 ) ] );
			return cost;
		}
	}
	
	private DateTime lastStaminaRestockTime = default(DateTime); // Set while parsing server data
	private DateTime lastGameMoneyRestockTime = default(DateTime);  // Set while parsing server data
	private DateTime lastRelayResetBuyTime = default(DateTime); // Set while parsing server data
	
	public bool IsDailyRewardAvailable
	{
		get {
			float modifier = 1f;
			float divisor = 1f;
			divisor = GetDesignConstantFloat( "DailyRewardTimeDivisor", divisor );
			if ( divisor != 0.0f ) {
				modifier = 1f / divisor;
			}
			return AccountManager.TimeStampIsInNewInterval( UTCNowWithOffset(), LastDailyChestTime, modifier * 24.0f * 60.0f * 60.0f );
		}
	}
	public bool IsLootChestAvailable
	{
		get {
			return LootChestAvailable( false );
		}
	}
	
	public bool IsNewEquipableAvailable
	{
		get{ return NewEquipableAvailable (); }
	}
	
	public DateTime ServerDay
	{
		get{ //the timezone is always the server's since it's fed in UTC+0 (with local offset), so no need to consider users's timezones
			DateTime now = ServerTime;
			return new DateTime( now.Year, ServerTime.Month, ServerTime.Day );
		}
	}

	public void CheckForFighterDisksTutorial()
	{
		if(!TutorialManager.IsInTutorial() && MenuManager.Instance != null){
			//Even though CF is counted in this default list, what's in inventory should not be
			int[] disregardItems = CharacterManager.GetCharacterMetaById(0).tier1DefaultEquippedIds;
			StatItemJaltaria cardItem = AccountManager.Instance.GetItemOfType(LootItem.ItemType.CARD, LootItem.Rarity.UNKNOWN, EquipableType.NONE, disregardItems);
			if(cardItem != null){
				TutorialManager.ShowTutorialIfNeeded(TutorialId.FighterDiscs, null, false);
			}
		}
	}

	public void CheckForFighterUnlockTutorial()
	{
		if(!TutorialManager.IsInTutorial() && MenuManager.Instance != null && !TutorialManager.HasTutorialShown(TutorialId.FighterUnlock)){
			StatItemJaltaria cookie = InventoryManager.GetItemById( 70004 );
			CharacterMeta uiAssault = CharacterManager.GetCharacterMetaById( 6 );
			CharacterJaltaria uiAssaultBuild = ( CharacterManager.Instance.characters.ContainsKey( 6 ) ? CharacterManager.Instance.characters[ 6 ] : null );
			if (cookie != null && uiAssault != null && uiAssaultBuild != null ) {
				if (uiAssaultBuild.UnlockedTier < 0
				    && AccountManager.Instance.Inventory.ContainsKey(cookie) // Double-check that collection has the item, because if not then accessing the dictionary nonexistent key will cause a crash
				    && AccountManager.Instance.Inventory[cookie] >= uiAssault.GetUnlockRequirement(0)
				    && AccountManager.Instance.GameMoney >= uiAssault.GetUnlockCost(0)){
					TutorialManager.ShowTutorialIfNeeded(TutorialId.FighterUnlock, SimpleMenuHUDController.Instance.transform.parent, false);
				}
			}
		}
	}
	
	public void CheckForIosGameCenterSaves()
	{
	}
	
	public void CheckForIosGameCenterSavesCallback( WWW request, float timer )
	{
		if ( ClientRequests.DidRequestError( request, timer, "CheckForIosGameCenterSavesCallback" ) ) {
			if ( MenuUIManager.Instance != null ) {
				MenuUIManager.Instance.ShowMsgBox( LocalizationManager.Instance.GetLocalizedString("msg_failed_connect_game_center") );
				Analytics.LogAnalytic( "Errors", "Type", "GameCenterFailed" );	// GameCenter Failed.  Did you log into the game center?  You may need to repair your game center account.
			}
			return;
		}

		getIosGameCenterPlayerResult = new JSONObject( request.text, false );
		getIosGameCenterPlayerResultIndex = 0;
		
		JSONObject testField = getIosGameCenterPlayerResult.GetField( "UserAccountID" );
		if ( testField == null ) {
			iPhoneNotAndroidMode = true;
			IterateThroughTheIosGameCenterAccounts();
		}
		else {
			if ( MenuUIManager.Instance != null ) {
				MenuUIManager.Instance.ShowMsgBox( LocalizationManager.Instance.GetLocalizedString("msg_no_saves_game_center") );
			}
		}
	}

	public void AttachByIosGameCenterCallback( WWW request, float timer )
	{
		if ( ClientRequests.DidRequestError( request, timer, "AttachByIosGameCenterCallback" ) ) {
			if ( MenuUIManager.Instance != null ) {
				MenuUIManager.Instance.ShowMsgBox( LocalizationManager.Instance.GetLocalizedString("msg_failed_link_game_center") );
				Analytics.LogAnalytic( "Errors", "Type", "GameCenterFailed" );	// Could not link device to a game center account, is there a profile created already in the database with this email?
			}
			SocialIosGameCenter.FinishIosGameCenter();
			return;
		}
		
		JSONObject result = new JSONObject( request.text, false );
		JSONObject gameCenterResult = result.GetField( "gameCenterResult" );
		if ( gameCenterResult != null ) {
			SocialIosGameCenter.FinishIosGameCenter();
			string temp = JsonUtils.GetFieldEncodedStringFromJSON( result, "UserAccountName" );
			if ( temp != null ) {
				AccountName = temp;
			}
			if ( gameCenterResult.type == JSONObject.Type.BOOL && gameCenterResult.b ) {
				int friendsFound = JsonUtils.GetFieldIntFromJSON( result, "FriendsFound" );
				string message;
				if ( friendsFound > 1 ) {
					message = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("msg_connected_game_center_friend_multiple", string.Empty, friendsFound);
				}
				else if ( friendsFound == 1 ) {
					message = LocalizationManager.Instance.GetLocalizedString("msg_connected_game_center_friend");
				}
				else {
					return;
				}
				
				if ( MenuUIManager.Instance != null ) {
					MenuUIManager.Instance.ShowMsgBox( message );
				}
			}
			else {
				if ( MenuUIManager.Instance != null ) {
					string reason = JsonUtils.GetFieldStringFromJSON( result, "reason" );
					string message = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("msg_failed_connect_game", string.Empty, reason);
					MenuUIManager.Instance.ShowMsgBox( message );
					Analytics.LogAnalytic( "Errors", "Type", "GameCenterFailed" );	// Game Center Failed: with Apple lately.  Repair your Apple Game Center Account.
				}
			}
		}
		else {
			JSONObject testField = result.GetField( "UserAccountID" );
			if ( testField != null ) {
				if ( SetAccountInfo( result ) ) {
					JSONObject user = result.GetField( "User" );
					if ( null != user ) { // A user may exist in the result, so we may require parsing of the data present
						FromJSON( user );
					}
					else { // Or there may be none, and we don't wish to crash from a null reference exception
						State = AccountManagerState.ACCOUNTMGR_STATE_LOADED;
						if ( OnAccountLoaded != null ) {
							OnAccountLoaded();
						}
					}
				}
				SocialIosGameCenter.FinishIosGameCenter();
			}
			else {
				getIosGameCenterPlayerResult = result;
				getIosGameCenterPlayerResultIndex = 0;
				iPhoneNotAndroidMode = true;
				IterateThroughTheIosGameCenterAccounts();
			}
		}
	}
	
	protected JSONObject getIosGameCenterPlayerResult = null;
	protected int getIosGameCenterPlayerResultIndex = 0;
	private bool iPhoneNotAndroidMode;
	protected long tmpIosGameCenterAccountID;
	protected string tmpIosGameCenterAccountName;
	protected void ClearIosGameCenterTmps()
	{
		getIosGameCenterPlayerResult = null;
	}
	
	protected void IterateThroughTheIosGameCenterAccounts()
	{
		if ( getIosGameCenterPlayerResult != null && getIosGameCenterPlayerResultIndex < getIosGameCenterPlayerResult.list.Count ) {
			JSONObject	userJSON = getIosGameCenterPlayerResult.list[ getIosGameCenterPlayerResultIndex ];
			getIosGameCenterPlayerResultIndex++;
			long userAccountID = JsonUtils.GetFieldLongFromJSON( userJSON, "UserAccountID" );
			string userAccountName = JsonUtils.GetFieldEncodedStringFromJSON( userJSON, "UserAccountName" );
			tmpIosGameCenterAccountID = userAccountID;
			tmpIosGameCenterAccountName = userAccountName;
			if ( State == AccountManagerState.ACCOUNTMGR_STATE_LOADED && tmpIosGameCenterAccountID == AccountID ) {
				IterateThroughTheIosGameCenterAccounts();
			}
			else {
				JSONObject devicesArrayJSON = userJSON.GetField( "Devices" );
				if ( userAccountID != 0L && userAccountName != null ) {
					if ( devicesArrayJSON != null && devicesArrayJSON.type == JSONObject.Type.OBJECT && 0 < devicesArrayJSON.list.Count ) {
						string devicesString = string.Empty;
						foreach ( JSONObject deviceIDJSON in devicesArrayJSON.list ) {
							string deviceIDEncoded = JsonUtils.ConvertToString( deviceIDJSON );
							if ( deviceIDEncoded != null ) {
								if ( devicesString.Length > 0 ) {
									devicesString += ", ";
								}
								devicesString += Encoding.UTF8.GetString( Convert.FromBase64String( deviceIDEncoded ) );
							}
						}
					}
				}
				else {
					if ( MenuUIManager.Instance != null ) {
						MenuUIManager.Instance.ShowMsgBox( !iPhoneNotAndroidMode ? LocalizationManager.Instance.GetLocalizedString("msg_google_login_failed") : LocalizationManager.Instance.GetLocalizedString("msg_game_login_failed") );
						Analytics.LogAnalytic( "Errors", "Type", "GameCenterFailed" );	// Failed to discover user's save profile or authenticated user did not have an Apple/Google Account
					}
					ClearIosGameCenterTmps();
					SocialIosGameCenter.FinishIosGameCenter();
				}
			}
		}
		else {
			if ( MenuUIManager.Instance != null ) {
				MenuUIManager.Instance.ShowMsgBox( !iPhoneNotAndroidMode ? LocalizationManager.Instance.GetLocalizedString("msg_no_google_plus_discovered") : LocalizationManager.Instance.GetLocalizedString("msg_no_game_center_discovered") );
				Analytics.LogAnalytic( "Errors", "Type", "GameCenterFailed" );	// User could not connect to the Apple Game Center
			}
			ClearIosGameCenterTmps();
			SocialIosGameCenter.FinishIosGameCenter();
		}
	}
}
