/*
 * Sends every client call to the game server as a Unity WWW request and hands the reply to a
 * callback. Each request method builds a URL with CreateBasicUrl and a header dictionary from
 * GetHeader or GetHeaderExtended. POST calls also build a JSON body and turn it into WWWForm data.
 * The method then starts WaitForResponseWithTimeout as a coroutine, which polls the request each
 * frame, raises a shared slow-connection flag after SIMPLE_TIMEOUT and stops waiting after
 * FULL_TIMEOUT. It then passes the request and the elapsed seconds to the callback, which usually
 * checks DidRequestError before parsing JSON into AccountManager. Callbacks that need the caller's
 * original arguments find them in dictionaries keyed by the WWW object, and
 * outstandingRequestCount lets OnNetworkActivityDone fire when the last request finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class ClientRequests : MonoBehaviour {

    /// <summary>
    /// Carries one SellItem call's arguments until its reply arrives, so SellItemCompleteCallback
    /// can hand itemId and count back to the caller's callback together with the server JSON.
    /// </summary>
    protected struct SellItemCompleteCallbackData {
        public int itemId;
        public int count;
        public OnSellItemCompleted callback;

        public SellItemCompleteCallbackData(int itemId, int count, OnSellItemCompleted callback) {
            this.itemId = itemId;
            this.count = count;
            this.callback = callback;
        }
    }

#region Request Lifetime Constants
    /// <summary>
    /// SIMPLE_TIMEOUT is how long a request may run before the shared slow-connection flag is
    /// raised and OnConnectionSpeedChange fires. FULL_TIMEOUT is when WaitForResponseWithTimeout
    /// stops waiting and hands the unfinished request to its callback. Both are compared against
    /// differences of Time.time.
    /// </summary>
    public const float SIMPLE_TIMEOUT = 3f; // These numbers are in seconds
    public const float FULL_TIMEOUT = 45f;
#endregion

#region URI constants
    private const string externalUrlNoSSL = "http://203.0.113.24:5001";
    private const string externalUrl = "https://203.0.113.24:5000";
    private const string serverUrl = "http://mobdev-server.example:5001";
    private const string liveServer = "https://api.game-service.example:5387";       // Used for Live
    private const string stagingServer = "https://api-stage.game-service.example:5385";  // Should mimic Live changes
    private const string stagingServerNoSSL = "http://api-stage.game-service.example:5387";  // Should mimic Live changes
    private const string developmentServer = "http://203.0.113.187:5001";
    private const string localUrl = "http://localhost:5000";
    private const string conventionUrl = "http://192.168.28.65:5001";
    // The server every request goes to: liveServer unless set otherwise (e.g. to a local stand-in).
    public static string serverUrlSetting = liveServer;
#endregion

#region Header
    /// <summary>
    /// Builds the base header that most requests send. DeviceID is always present. ClientAccountID
    /// is added only when the cookie account ID is nonzero, Version only when a client version has
    /// been loaded, and the session ID only once that analytics SDK has started; EventManager may
    /// add active-event entries. A fresh dictionary is returned on each call, so callers add their
    /// own keys to it, and Dictionary.Add throws if a caller adds a key that is already present.
    /// </summary>
    public static Dictionary<string, string> GetHeader() {
        Dictionary<string, string> header = new Dictionary<string, string>();
        header.Add("DeviceID", DeviceId);
        if ( AccountManager.Instance.CookieAccountID != 0 ) {
            header.Add("ClientAccountID", AccountManager.Instance.CookieAccountID.ToString());
        }
        if (StaticDataManager.clientAppVersion != null) {
            header.Add("Version", StaticDataManager.clientAppVersion.versionString);
        }
        EventManager.AddActiveEventsToHeader(header);
		
		if ( DeltaDNA.DDNA.Instance != null && DeltaDNA.DDNA.Instance.HasStarted ) {
			header.Add("deltaDnaSessionID", DeltaDNA.DDNA.Instance.SessionID);
		}
		
		return header;
    }

    /// <summary>
    /// Adds a device description on top of GetHeader; used by ServerUpdateRequest and
    /// UpdateSocialAutoLogins. The device name is sent as Base64 of its UTF-8 bytes, so any
    /// characters survive as a header value.
    /// </summary>
    public static Dictionary<string, string> GetHeaderExtended(bool includeSocialSys) {
        Dictionary<string, string> header = GetHeader();

        header.Add("DeviceModel", SystemInfo.deviceModel);
        header.Add("DeviceName", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(SystemInfo.deviceName)));
        header.Add("Platform", Application.platform.ToString());
        // TimeSpan.Hours is only the whole-hour part, so minutes are dropped: an offset of +5:30
        // is sent as "5" and one of -3:30 as "-3".
        System.TimeSpan UTCOffset = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
        header.Add("TimeZoneOffset", UTCOffset.Hours.ToString());

        // Google Play verification info is sent only when it is available. NewAccount is added
        // only when that info exists and includeSocialSys is false, as in
        // ServerUpdateRequest(callback, false). When there is no Google Play info, neither key
        // appears.
        JSONObject gpjson = SocialGooglePlay.Instance.GetGooglePlayVerificationInfo();
        if (gpjson != null) {
            header.Add("GooglePlay", gpjson.ToString());
            if ( !includeSocialSys ) {
                header.Add("NewAccount", "True");
            }
        }

        return header;
    }
#endregion


    /// <summary>
    /// Produces {"SelectedChar": id} from the currently selected character; request bodies attach
    /// it under "selections".
    /// </summary>
    public static JSONObject GetPlayerSelections() {
        JSONObject playerSelections = new JSONObject(JSONObject.Type.OBJECT);
        playerSelections.AddField("SelectedChar", CharacterManager.Instance.SelectedCharacter.Meta.id);
        return playerSelections;
    }

    /// <summary>
    /// Device description for account-linking bodies. It holds the same device fields as the
    /// extended header, but as JSON and without the platform or Google Play data.
    /// </summary>
    public static JSONObject GetDeviceInfo() {
        JSONObject playerInfo = new JSONObject(JSONObject.Type.OBJECT);
        playerInfo.AddField("DeviceID", DeviceId);
        playerInfo.AddField("DeviceModel", SystemInfo.deviceModel);
        playerInfo.AddField("DeviceName", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(SystemInfo.deviceName)));
        System.TimeSpan UTCOffset = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
        playerInfo.AddField("TimeZoneOffset", UTCOffset.Hours.ToString());

        return playerInfo;
    }

    /// <summary>
    /// Raised from WaitForResponseWithTimeout when outstandingRequestCount drops back to zero.
    /// </summary>
    public event OnNetworkActivityDoneDelegate OnNetworkActivityDone;
    /// <summary>
    /// Number of WaitForResponseWithTimeout coroutines still running; incremented when each starts
    /// and decremented after its callback returns.
    /// </summary>
    public int outstandingRequestCount = 0;
    /// <summary>
    /// Shared by all requests. It is set by the first request to pass SIMPLE_TIMEOUT or by
    /// StartSlowConnectionDialog. WaitForResponseWithTimeout and StopSlowConnectionDialog clear it
    /// only when no request is outstanding.
    /// </summary>
    public bool flagConnectionSpeedSlow = false;

    /// <summary>
    /// Fires with true when the slow flag is raised by a request and with false when it is cleared;
    /// it fires once per change, not once per slow request.
    /// </summary>
    public event OnConnectionSpeedSlowedDelegate OnConnectionSpeedChange;

    /// <summary>
    /// Remaining ClientTapjoy polls; GetUpdatedCurrencyAfterTapjoy sets it and ClientTapjoyCallback
    /// counts it down.
    /// </summary>
    int tapjoyRetrys = 0;

    /// <summary>
    /// Assigned only by Init and cleared by OnDestroy; SendBugReportToServer and
    /// FlushAnalyticQueueToServer start their coroutines through it.
    /// </summary>
    public static ClientRequests Instance { get; protected set; }

    public static string DeviceId {
        get {
            return AccountManager.Instance.DeviceID;
        }
    }

    /// <summary>
    /// Must run before anything reads Instance; a later Init on another component replaces the
    /// reference.
    /// </summary>
    public void Init() {
        Instance = this;
    }

    /// <summary>
    /// Clears Instance only if it still points at this component, so destroying an older copy after
    /// another Init does not null the newer one. Coroutines started on this component stop when it
    /// is destroyed, so callbacks of requests still in flight never run.
    /// </summary>
    void OnDestroy() {
        if ( Instance == this ) {
            Instance = null;
        }
    }
    #region Server Connective Utilities

    // For asking if communication is closed or things are being communicated.
    public bool IsWaitingOnResponses() {
        // Counts only requests waited on through WaitForResponseWithTimeout.
        return outstandingRequestCount > 0;
    }

    /// <summary>
    /// Every request goes to serverUrlSetting (liveServer by default), whatever the other URI
    /// constants hold. For example, CreateBasicUrl("GetPlayer") yields serverUrlSetting + "/GetPlayer".
    /// </summary>
    public static string CreateBasicUrl(string command) {

        string serverName = serverUrlSetting;

        return serverName + "/" + command;
    }

    /// <summary>
    /// Uses the same server root as CreateBasicUrl with the fixed command SendAnalytics.
    /// </summary>
    private static string CreateAnalyticUrl() {

        string serverName = serverUrlSetting;

        return serverName + "/SendAnalytics";
    }

    /// <summary>
    /// Appends the id as a path segment: ("UpdateCharacter", 42) gives serverUrlSetting +
    /// "/UpdateCharacter/character=42".
    /// </summary>
    private static string CreateBasicUrlWithCharacterId(string command, int characterId) {
        return CreateBasicUrl(command) + "/character=" + characterId;
    }

    /// <summary>
    /// Classifies a finished wait and returns true on timeout or error. isDone is checked first
    /// because WaitForResponseWithTimeout hands over an unfinished request after FULL_TIMEOUT, and
    /// that case is logged as a timeout. A finished request with a non-null error is logged with
    /// that error. Otherwise success is logged with the device ID. timer is the elapsed seconds
    /// given to the callback and appears only in the log text.
    /// </summary>
    public static bool DidRequestError(WWW request, float timer, string context = "Unknown ClientRequest") {

        if ( !request.isDone ) {
            Debug.LogError(context + " timed out after " + timer + " seconds.");
            return true;
        }
        if ( request.error != null ) {
            Debug.LogError(context + " encountered an error: " + request.error + ", after " + timer + " seconds.");
            return true;
        }
        Debug.Log(context + " succeeded in " + timer + ". " + DeviceId);
        return false;
    }

    /// <summary>
    /// Sends a GET with the extended header. Passing false for includeSocialSys marks the call as a
    /// new account when Google Play info exists.
    /// </summary>
    public void ServerUpdateRequest(WwwRequestArrivedOrTimedOut callback, bool includeSocialSys = true) {
        string URI = CreateBasicUrl("ServerUpdate");
        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, null, GetHeaderExtended(includeSocialSys)), callback));
    }

    public void UpdateSocialAutoLogins(WwwRequestArrivedOrTimedOut callback = null) {
        string URI = CreateBasicUrl("UpdateSocialAutoLogins");
        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, null, GetHeaderExtended(true)), callback));
    }

    /// <summary>
    /// Each pair in dataKeyArray becomes an extra header on a GET. A key that GetHeader already
    /// set, such as DeviceID, makes Add throw before the request starts.
    /// </summary>
    public void GetStaticDataFiles(Dictionary<string, string> dataKeyArray, WwwRequestArrivedOrTimedOut callback) {
        string URI = CreateBasicUrl("GetStaticDataFiles");

        Dictionary<string, string> header = GetHeader();
        foreach (KeyValuePair<string, string> keyValuePair in dataKeyArray) {
            header.Add(keyValuePair.Key, keyValuePair.Value);
        }

        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, null, header), callback));
    }

    public void PlayerRequest(WwwRequestArrivedOrTimedOut callback) {
        string URI = CreateBasicUrl("GetPlayer");
        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, null, GetHeader()), callback));
    }

    /// <summary>
    /// Sends a GET with the base header; OnAccountReset handles the reply.
    /// </summary>
    public void ResetAccount() {
        string URI = CreateBasicUrl("ResetAccount");
        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, null, GetHeader()), OnAccountReset));
    }

    /// <summary>
    /// On failure it shows a lost-connection message, logs an analytic and leaves local state
    /// untouched. On success it deletes every local ghost file before loading the account JSON that
    /// the server returned.
    /// </summary>
    public static void OnAccountReset(WWW request, float timer) {
        if (DidRequestError(request, timer, "OnAccountReset")) {
            MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_lost_con_failed_reset"),null,false);
            Analytics.LogAnalytic("Errors", "Type", "AccountResetFailed");
            return;
        }

        NetMovement.DeleteAllGhostFiles();
        AccountManager.Instance.FromJSON(new JSONObject(request.text, false));
    }

    /// <summary>
    /// Failed requests return at once. Otherwise it finds the "loot" array with
    /// JsonUtils.FindKeyInJSON. Each element that is an array whose first two entries are numbers
    /// becomes a LootResult built from those two numbers, so [5, 2] gives LootResult(5, 2). Arrays
    /// with non-numeric entries are skipped, and elements that are not arrays are passed to
    /// LogData.
    /// </summary>
    public static void ReceiveLootResults(WWW request, float timer) {
        if (DidRequestError(request, timer, "ReceiveLootResults")) {
            return;
        }
        List<LootTable.LootResult> results = new List<LootTable.LootResult>();

        JSONObject playerObject = new JSONObject(request.text, false);
        JSONObject lootArray = JsonUtils.FindKeyInJSON(playerObject, "loot", JSONObject.Type.ARRAY);
        if (lootArray != null) {
            foreach (JSONObject lootElem in lootArray.list) {
                if (lootElem.type == JSONObject.Type.ARRAY) {
                    // This is just in here to error catch a bug we are having
                    JSONObject player1Pair01 = lootElem.list[0];
                    JSONObject player1Pair02 = lootElem.list[1];
                    if (player1Pair01.type == JSONObject.Type.NUMBER && player1Pair02.type == JSONObject.Type.NUMBER) {
                        results.Add(new LootTable.LootResult((int)lootElem.list[0].n, (int)lootElem.list[1].n));
                    }
                }
                else {
                    LogData(lootElem);
                }
            }
        }
    }

    #endregion

#region Make Requests
    /// <summary>
    /// POSTs {"character": ..., "selections": ...} to UpdateCharacter, with the character id in the
    /// URL path.
    /// </summary>
    public void UpdateCharacter(CharacterJaltaria character) {
        string URI = CreateBasicUrlWithCharacterId("UpdateCharacter", character.Meta.id);

        JSONObject characterPlusSelections = new JSONObject(JSONObject.Type.OBJECT);
        characterPlusSelections.AddField("character", character.ToJSON());
        characterPlusSelections.AddField("selections", ClientRequests.GetPlayerSelections());

        // Assigning a JSONObject to a WWWForm compiles only through a conversion that JSONObject
        // defines. The form's data bytes become the POST body, and passing non-null data is what
        // makes WWW send a POST instead of a GET.
        WWWForm characterData = characterPlusSelections; // Fake casting

        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, characterData.data, GetHeader()), ReceiveUpdateCharacterResults));
    }

    public static void ReceiveUpdateCharacterResults(WWW request, float timer) {
        if ( DidRequestError(request, timer, "ReceiveUpdateCharacterResults") ) {
            return;
        }
        // Responses should be handled elsewhere
    }

    /// <summary>
    /// POSTs the global equipment JSON under "globalequipped".
    /// </summary>
    public void UpdateGlobalEquipped() {
        string URI = CreateBasicUrl("UpdateGlobalEquipped");

        JSONObject globalEquippedJSON = new JSONObject(JSONObject.Type.OBJECT);
        globalEquippedJSON.AddField("globalequipped", GlobalEquipManager.ToJSON());

        WWWForm characterData = globalEquippedJSON; // Fake casting

        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, characterData.data, GetHeader()), ReceiveUpdateGlobalEquippedResults));
    }

    public static void ReceiveUpdateGlobalEquippedResults(WWW request, float timer) {
        if ( DidRequestError(request, timer, "ReceiveUpdateGlobalEquippedResults") ) {
            return;
        }
        // Responses should be handled elsewhere
    }

    /// <summary>
    /// Sends the unlocked tier with the current selections, with the character id in the path; only
    /// the reply updates AccountManager.
    /// </summary>
    public void CharacterTierUnlocked(CharacterJaltaria character, int tier) {
        string URI = CreateBasicUrlWithCharacterId("CharacterTierUnlocked", character.Meta.id);

        JSONObject characterPlusSelections = new JSONObject(JSONObject.Type.OBJECT);
        characterPlusSelections.AddField("tier", tier);
        characterPlusSelections.AddField("selections", GetPlayerSelections());
        WWWForm characterData = characterPlusSelections;

        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, characterData.data, GetHeader()), ReceiveCharacterTierUnlockedResults));
    }

    /// <summary>
    /// On failure it shows a message and logs an analytic. On success it replaces account state
    /// with the returned JSON.
    /// </summary>
    public static void ReceiveCharacterTierUnlockedResults(WWW request, float timer) {
        if ( DidRequestError(request, timer, "ReceiveCharacterTierUnlockedResults") ) {
            MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_lost_con_failed_tier"),null,false);
            Analytics.LogAnalytic("Errors", "Type", "TierUnlockFailed");
            return;
        }

        JSONObject playerObject = new JSONObject(request.text, false);
        AccountManager.Instance.FromJSON(playerObject);
    }
#endregion

#region PayToRevive
    /// <summary>
    /// Only one revive callback is held. Calling PayToRevive again before a reply arrives replaces
    /// it, so every later reply goes to the newest callback.
    /// </summary>
    protected OnPayToReviveCompleted payToReviveCallback;


    /// <summary>
    /// Sends the current revive count taken from GameManager.
    /// </summary>
    public void PayToRevive(OnPayToReviveCompleted callback) {
        payToReviveCallback = callback;

        string URI = CreateBasicUrl("PayToRevive");

        JSONObject payToReviveRequest = new JSONObject(JSONObject.Type.OBJECT);
        payToReviveRequest.AddField("reviveCount", GameManager.Instance.ReviveCount);

        WWWForm payToReviveData = payToReviveRequest; // Fake casting

        WWW request = new WWW(URI, payToReviveData.data, GetHeader());
        StartCoroutine(WaitForResponseWithTimeout(request, PayToReviveCompleteCallback));
    }

    /// <summary>
    /// Account state is loaded only on success, but the callback runs in both cases. It receives
    /// true when the request errored or timed out.
    /// </summary>
    private void PayToReviveCompleteCallback(WWW request, float timer) {
        bool error = DidRequestError(request, timer, "PayToRevive");
        if (!error) {
            AccountManager.Instance.FromJSON(new JSONObject(request.text, false));
        }
        if (payToReviveCallback != null) {
            payToReviveCallback(error);
        }
    }
#endregion

#region SellItem
    /// <summary>
    /// Maps each in-flight SellItem request object to its arguments. Each WWW instance is its own
    /// key, so concurrent sales keep separate data.
    /// </summary>
    protected Dictionary<WWW, SellItemCompleteCallbackData> sellItemCompleteMap = new Dictionary<WWW, SellItemCompleteCallbackData>(); 

    public void SellItem(int itemId, int count, OnSellItemCompleted callback) {

        string URI = CreateBasicUrl("SellItem");

        JSONObject sellItemRequest = new JSONObject(JSONObject.Type.OBJECT);
        sellItemRequest.AddField("itemId", itemId);
        sellItemRequest.AddField("count", count);

        WWWForm sellItemPostData = sellItemRequest; // Yup.. that's fake casting.

        WWW request = new WWW(URI, sellItemPostData.data, GetHeader());
        // The entry is added before StartCoroutine because the coroutine runs synchronously up to
        // its first yield. If the request were already done at that point, the callback would look
        // up the entry at once.
        sellItemCompleteMap.Add(request, new SellItemCompleteCallbackData(itemId, count, callback));
        StartCoroutine(WaitForResponseWithTimeout(request, SellItemCompleteCallback));
    }

    /// <summary>
    /// On error it shows a message, logs an analytic and returns without reading the map. On
    /// success it looks up the stored arguments, passes itemId, count and the parsed reply to the
    /// caller's callback, and then removes the entry.
    /// </summary>
    private void SellItemCompleteCallback(WWW request, float timer) {
        if (DidRequestError(request, timer, "SellItem")) {
            MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_lost_con_failed_item_sale"),null,false);
            Analytics.LogAnalytic("Errors", "Type", "SellItemFailed");
            return;
        }
        SellItemCompleteCallbackData callbackData = sellItemCompleteMap[request];

        if (callbackData.callback != null) {
            callbackData.callback(callbackData.itemId, callbackData.count, new JSONObject(request.text, false));
        }
        sellItemCompleteMap.Remove(request);

        // AccountManager has already been updated from the Wallet and Cosmetics updates.
    }

#endregion
#region Purchase
    /// <summary>
    /// Purchase arguments plus separate success and failure callbacks, kept until the reply
    /// arrives.
    /// </summary>
    protected struct PurchaseCompleteCallbackData {
        public int itemId;
        public bool usedGameMoney;
        public OnPurchaseCompleted callback;
        public OnPurchaseCompleted callbackFail;

        public PurchaseCompleteCallbackData(int itemId, bool usedGameMoney, OnPurchaseCompleted callback, OnPurchaseCompleted callbackFail) {
            this.itemId = itemId;
            this.usedGameMoney = usedGameMoney;
            this.callback = callback;
            this.callbackFail = callbackFail;
        }
    }
    /// <summary>
    /// Shared by PurchaseItem and PurchaseItemFromVendor and keyed by request object, so both kinds
    /// of purchase can be in flight at once.
    /// </summary>
    protected Dictionary<WWW, PurchaseCompleteCallbackData> purchaseCompleteMap = new Dictionary<WWW, PurchaseCompleteCallbackData>();

    /// <summary>
    /// The money choice is sent as a number: true becomes 1 and false becomes 0.
    /// </summary>
    public void PurchaseItem(int itemId, bool purchaseWithGameMoney, OnPurchaseCompleted callback, OnPurchaseCompleted callbackFail) {

        string URI = CreateBasicUrl("PurchaseItem");

        JSONObject purchaseItemRequest = new JSONObject(JSONObject.Type.OBJECT);
        purchaseItemRequest.AddField("itemId", itemId);
        purchaseItemRequest.AddField("useGameMoney", purchaseWithGameMoney ? 1 : 0);

        WWWForm purchaseItemPostData = purchaseItemRequest; // Yup.. that's fake casting.

        WWW request = new WWW(URI, purchaseItemPostData.data, GetHeader());
        purchaseCompleteMap.Add(request, new PurchaseCompleteCallbackData(itemId, purchaseWithGameMoney, callback, callbackFail));
        StartCoroutine(WaitForResponseWithTimeout(request, PurchaseCompleteCallback));
    }

    /// <summary>
    /// Reads the map entry before the error check because the failure path also needs itemId,
    /// usedGameMoney and callbackFail. On failure callbackFail receives the reply text parsed as
    /// JSON. On success callback receives it and the entry is removed.
    /// </summary>
    private void PurchaseCompleteCallback(WWW request, float timer) {
        PurchaseCompleteCallbackData callbackData = purchaseCompleteMap[request];

        if (DidRequestError(request, timer, "PurchaseItem")) {
            MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_lost_con_failed_item_purchase"),null,false);
            Analytics.LogAnalytic("Errors", "Type", "PurchaseItemFailed");
            if ( callbackData.callbackFail != null ) {
                callbackData.callbackFail(callbackData.itemId, callbackData.usedGameMoney, new JSONObject(request.text, false));
            }
            return;
        }

        if (callbackData.callback != null) {
            callbackData.callback(callbackData.itemId, callbackData.usedGameMoney, new JSONObject(request.text, false));
        }
        purchaseCompleteMap.Remove(request);
    }

    /// <summary>
    /// Sends the same fields as PurchaseItem, plus the vendor ID, the flag index and the
    /// transaction time formatted by JsonUtils.ConvertToSimpleDateFormat. Tracking goes through the
    /// shared purchaseCompleteMap.
    /// </summary>
    public void PurchaseItemFromVendor(string vendorID, int itemId, int itemFlagIndex, DateTime transactionTime, bool purchaseWithGameMoney, OnPurchaseCompleted callback, OnPurchaseCompleted callbackFail) {

        string URI = CreateBasicUrl("PurchaseItemFromVendor");

        JSONObject purchaseItemRequest = new JSONObject(JSONObject.Type.OBJECT);
        purchaseItemRequest.AddField("vendorID", vendorID);
        purchaseItemRequest.AddField("itemId", itemId);
        purchaseItemRequest.AddField("flagIndex", itemFlagIndex);
        purchaseItemRequest.AddField("useGameMoney", purchaseWithGameMoney ? 1 : 0);
        purchaseItemRequest.AddField("purchaseTime", JsonUtils.ConvertToSimpleDateFormat(transactionTime));

        WWWForm purchaseItemPostData = purchaseItemRequest; // Yup.. that's fake casting.

        WWW request = new WWW(URI, purchaseItemPostData.data, GetHeader());
        purchaseCompleteMap.Add(request, new PurchaseCompleteCallbackData(itemId, purchaseWithGameMoney, callback, callbackFail));
        StartCoroutine(WaitForResponseWithTimeout(request, PurchaseCompleteVendorCallback));
    }

    /// <summary>
    /// Follows the same flow as PurchaseCompleteCallback; only the log context differs.
    /// </summary>
    private void PurchaseCompleteVendorCallback(WWW request, float timer) {
        PurchaseCompleteCallbackData callbackData = purchaseCompleteMap[request];

        if (DidRequestError(request, timer, "PurchaseItemFromVendor")) {
            MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_lost_con_failed_item_purchase"),null,false);
            Analytics.LogAnalytic("Errors", "Type", "PurchaseItemFailed");
            if ( callbackData.callbackFail != null ) {
                callbackData.callbackFail(callbackData.itemId, callbackData.usedGameMoney, new JSONObject(request.text, false));
            }
            return;
        }

        if (callbackData.callback != null) {
            callbackData.callback(callbackData.itemId, callbackData.usedGameMoney, new JSONObject(request.text, false));
        }
        purchaseCompleteMap.Remove(request);
    }

#endregion
#region Vendor
    /// <summary>
    /// POSTs {"vendorID": id}; the reply goes straight to the caller's callback.
    /// </summary>
    public void RefreshVendor(string vendorID, WwwRequestArrivedOrTimedOut callback)
    {
        string URI = CreateBasicUrl("RefreshVendor");

        JSONObject refreshVendorRequest = new JSONObject(JSONObject.Type.OBJECT);
        refreshVendorRequest.AddField("vendorID", vendorID);

        WWWForm refreshVendorPostData = refreshVendorRequest; // Yup.. that's fake casting.

        WWW request = new WWW(URI, refreshVendorPostData.data, GetHeader());
        StartCoroutine(WaitForResponseWithTimeout(request, callback));
    }

    /// <summary>
    /// Sends the vendor ID as a header on a GET rather than in a body; note that the callback is
    /// the first argument here.
    /// </summary>
    public void GetVendorInventory(WwwRequestArrivedOrTimedOut callback, string vendorID) {
        Dictionary<string, string> header = GetHeader();
        header.Add("vendorID", vendorID);

        string URI = CreateBasicUrl("GetVendorInventory");
        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, null, header), callback));
    }
#endregion
#region ConfirmInAppPurchase
    /// <summary>
    /// Holds the in-app purchase arguments so they can be returned to the caller with the server's
    /// verdict.
    /// </summary>
    protected struct ConfirmIAPCallbackData {
        public string productId;
        public string transactionId;
        public string receipt;
        public OnInAppPurchaseConfirmed callback;

        public ConfirmIAPCallbackData(string productId, string transactionId, string receipt, OnInAppPurchaseConfirmed callback) {
            this.productId = productId;
            this.transactionId = transactionId;
            this.receipt = receipt;
            this.callback = callback;
        }
    }
    protected Dictionary<WWW, ConfirmIAPCallbackData> confirmIAPMap = new Dictionary<WWW, ConfirmIAPCallbackData>();
    /// <summary>
    /// price and currencyCode are added only when InAppPurchaseManager knows the product; otherwise
    /// the body carries only product, transaction and receipt.
    /// </summary>
    public void ConfirmInAppPurchase(string productId, string transactionId, string receipt, OnInAppPurchaseConfirmed callback) {

        string URI = CreateBasicUrl("ConfirmIAP");

        JSONObject confirmPurchaseRequest = new JSONObject(JSONObject.Type.OBJECT);
        confirmPurchaseRequest.AddField("product", productId);
        confirmPurchaseRequest.AddField("transaction", transactionId);
        confirmPurchaseRequest.AddField("receipt", receipt);
        InAppPurchaseItem iapitem = InAppPurchaseManager.Instance.GetInAppPurchaseItem(productId);
        if (iapitem != null) {
            confirmPurchaseRequest.AddField("price", iapitem.PriceNum);
            confirmPurchaseRequest.AddField("currencyCode", iapitem.CurrencyCode);
        }

        WWWForm confirmPurchasePostData = confirmPurchaseRequest; // Fake casting

        WWW request = new WWW(URI, confirmPurchasePostData.data, GetHeader());
        confirmIAPMap.Add(request, new ConfirmIAPCallbackData(productId, transactionId, receipt, callback));
        StartCoroutine(WaitForResponseWithTimeout(request, ConfirmIAPCallback));
    }

    /// <summary>
    /// Unlike the purchase callbacks, the caller's callback runs on failure too, with isError true.
    /// The entry is removed in both cases.
    /// </summary>
    private void ConfirmIAPCallback(WWW request, float timer) {
        bool isError = false;

        if ( DidRequestError(request, timer, "ConfirmInAppPurchase" ) ) {
            MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_lost_con_failed_confirm_purchase"), null, false);
            Analytics.LogAnalytic("Errors", "Type", "InAppPurchaseFailed");
            isError = true;
        }
        ConfirmIAPCallbackData callbackData = confirmIAPMap[request];

        if (callbackData.callback != null) {
            callbackData.callback(callbackData.productId, callbackData.transactionId, callbackData.receipt, new JSONObject(request.text, false), isError );
        }

        confirmIAPMap.Remove(request);
    }

#endregion
#region sendAppleReceipt
    /// <summary>
    /// POSTs the Apple push token. With no callback, WaitForResponseWithTimeout only logs the
    /// outcome through DidRequestError.
    /// </summary>
    public void UpdateApplePushDeviceToken(string deviceToken, WwwRequestArrivedOrTimedOut callback = null) {
        string URI = CreateBasicUrl("UpdateApnToken");
        JSONObject pushTokenRequest = new JSONObject(JSONObject.Type.OBJECT);
        pushTokenRequest.AddField("ApplePushDeviceToken", deviceToken);
        WWWForm pushTokenData = pushTokenRequest; // Yup.. that's fake casting.
        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, pushTokenData.data, GetHeader()), callback));
    }

    /// <summary>
    /// Same as the Apple token call, but sends the Google token under "GooglePushDeviceToken" to
    /// UpdateGcmToken.
    /// </summary>
    public void UpdateGooglePushDeviceToken(string deviceToken, WwwRequestArrivedOrTimedOut callback = null) {
        string URI = CreateBasicUrl("UpdateGcmToken");
        JSONObject pushTokenRequest = new JSONObject(JSONObject.Type.OBJECT);
        pushTokenRequest.AddField("GooglePushDeviceToken", deviceToken);
        WWWForm pushTokenData = pushTokenRequest; // Yup.. that's fake casting.
        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, pushTokenData.data, GetHeader()), callback));
    }

    /// <summary>
    /// Base64-encodes the whole receipt byte array into "receipt-data".
    /// </summary>
    public void SendAppleReceipt(byte[] recFile, WwwRequestArrivedOrTimedOut callback) {
        string URI = CreateBasicUrl("ReceiptVerify");

        JSONObject appleRequest = new JSONObject(JSONObject.Type.OBJECT);
        appleRequest.AddField("receipt-data", Convert.ToBase64String(recFile,0, recFile.Length));
        WWWForm appleData = appleRequest; // Little fake casting.

        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, appleData.data, GetHeader()), callback));
    }
#endregion
#region Parsing Helper Coroutine magic
    /// <summary>
    /// Coroutine behind every request. It first flushes queued analytics and dispatches Google
    /// Analytics hits, then counts the request and checks it once per frame until it is done, has
    /// errored or reaches FULL_TIMEOUT. For a request that never answers, the shared slow flag
    /// rises at 3 s if it is not already set, the loop breaks at 45 s, and the callback receives
    /// the unfinished request with about 45 seconds elapsed. Without a callback, DidRequestError
    /// logs the outcome with the URL as context.
    /// </summary>
    public IEnumerator WaitForResponseWithTimeout(WWW request, WwwRequestArrivedOrTimedOut callback) {
        Analytics.FlushAnalyticQueueToServer();
        GoogleAnalyticsJaltaria.DispatchHits();
        float start = Time.time;
        outstandingRequestCount++;

        Debug.Log(request.url);
        while (!request.isDone && request.error == null) {
            float time = Time.time - start;
            // Raising the flag only while it is false means OnConnectionSpeedChange(true) fires
            // once, however many requests are slow.
            if ( time >= SIMPLE_TIMEOUT && flagConnectionSpeedSlow == false ) {
                flagConnectionSpeedSlow = true;
                if ( OnConnectionSpeedChange != null )
                    OnConnectionSpeedChange(flagConnectionSpeedSlow);
            }
            // The break leaves the request unfinished, which DidRequestError then reports as a
            // timeout.
            if (time >= FULL_TIMEOUT) {
                Debug.LogError("WWW request timed out!  Server not available!");
                break;
            }
            yield return null;
        }

        // The callback runs before the count drops, so inside a callback IsWaitingOnResponses
        // still counts this request.
        if (callback != null) {
            callback(request, Time.time - start);
        } else {
            DidRequestError(request, Time.time - start, request.url);
        }

        // Only the last outstanding request clears the slow flag and fires OnNetworkActivityDone.
        outstandingRequestCount--;
        if (outstandingRequestCount == 0) {
            if ( flagConnectionSpeedSlow == true ) {
                flagConnectionSpeedSlow = false;
                if ( OnConnectionSpeedChange != null )
                    OnConnectionSpeedChange(flagConnectionSpeedSlow);
            }
            // Lets fire off all event reactions that may rely on request done
            if ( outstandingRequestCount == 0 ) {
                // The repeated zero check matters when an OnConnectionSpeedChange handler starts a
                // request. StartCoroutine runs that request up to its first yield and increments
                // the count, so OnNetworkActivityDone is held back while it is pending.
                if ( OnNetworkActivityDone != null )
                    OnNetworkActivityDone();
            }
        }
    }


#endregion
#region Friends and Leaderboard
    // For searching friends
    public void GetUsersByNamePattern(WwwRequestArrivedOrTimedOut callback, string namePattern) {
        // The search text is Base64 of its UTF-8 bytes, nested as {"usr": {"FriendName": ...}}.
        string URI = CreateBasicUrl("FindFriendByName");

        JSONObject friendRequest = new JSONObject(JSONObject.Type.OBJECT);
        JSONObject reqInfo = new JSONObject(JSONObject.Type.OBJECT);
        reqInfo.AddField("FriendName", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(namePattern)));
        friendRequest.AddField("usr", reqInfo);
        WWWForm friendsData = friendRequest; // Little fake casting.

        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, friendsData.data, GetHeader()), callback));
    }

    // For adding friends via leaderboard
    public void AddFriendByUserAccountID(WwwRequestArrivedOrTimedOut callback, long userAccountID) {
        // POSTs {"usr": {"UserAccountID": id}}, with the id as a JSON number.
        string URI = CreateBasicUrl("AddFriendByUserID");

        JSONObject friendRequest = new JSONObject(JSONObject.Type.OBJECT);
        JSONObject reqInfo = new JSONObject(JSONObject.Type.OBJECT);
        reqInfo.AddField("UserAccountID", userAccountID);
        friendRequest.AddField("usr", reqInfo);
        WWWForm friendsData = friendRequest; // Little fake casting.

        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, friendsData.data, GetHeader()), callback));
    }

    // For removing friends via leaderboard
    public void RemoveFriendByUserAccountID(WwwRequestArrivedOrTimedOut callback, long userAccountID) {
        // Uses the same body shape as AddFriendByUserAccountID, sent to RemoveFriendByUserID.
        string URI = CreateBasicUrl("RemoveFriendByUserID");

        JSONObject friendRequest = new JSONObject(JSONObject.Type.OBJECT);
        JSONObject reqInfo = new JSONObject(JSONObject.Type.OBJECT);
        reqInfo.AddField("UserAccountID", userAccountID);
        friendRequest.AddField("usr", reqInfo);
        WWWForm friendsData = friendRequest; // Little fake casting.

        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, friendsData.data, GetHeader()), callback));
    }

    /// <summary>
    /// Joins the IDs with commas and no spaces, so [12, 34] gives "12,34". A null list leaves out
    /// the Friends header, while an empty list adds Friends with a null value.
    /// </summary>
    public void GetFriendsInfo(WwwRequestArrivedOrTimedOut callback, List<long> friendIdList = null ) {
        string URI = CreateBasicUrl("GetFriendInfo");

        Dictionary<string, string> header = GetHeader();
        if (friendIdList != null) {
            string idList = null;
            bool first = true;
            foreach (long id in friendIdList) {
                if (first) {
                    idList = id.ToString();
                    first = false;
                } else {
                    idList = idList + "," + id.ToString();
                }
            }
            header.Add("Friends", idList);
        }

        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, null, header), callback));
    }

    /// <summary>
    /// The booleans go through bool.ToString, which gives "True" or "False". SearchEncoded is
    /// Base64 of the search text and is added only when search is not null.
    /// </summary>
    public void GetLeaderboard(WwwRequestArrivedOrTimedOut callback, int numToRetrieve, bool userCentered = false, bool friendsOnly = false, string search = null ) {
        string URI = CreateBasicUrl("GetLeaderboard");

        Dictionary<string, string> header = GetHeader();
        header.Add("LeaderboardNum", numToRetrieve.ToString());
        header.Add("UserCentered", userCentered.ToString());
        header.Add("Friends", friendsOnly.ToString());
        if ( search != null ) header.Add("SearchEncoded", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(search)));

        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, null, header), callback));
    }

    /// <summary>
    /// Sends the same headers as GetLeaderboard, plus LevelKey for one level.
    /// </summary>
    public void GetLevelLeaderboard(WwwRequestArrivedOrTimedOut callback, int numToRetrieve, string levelKey, bool userCentered = false, bool friendsOnly = false, string search = null) {
        string URI = CreateBasicUrl("GetLevelLeaderboard");

        Dictionary<string, string> header = GetHeader();
        header.Add("LeaderboardNum", numToRetrieve.ToString());
        header.Add("LevelKey", levelKey);
        header.Add("UserCentered", userCentered.ToString());
        header.Add("Friends", friendsOnly.ToString());
        if (search != null) header.Add("SearchEncoded", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(search)));

        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, null, header), callback));
    }

    /// <summary>
    /// Sends the same headers as GetLeaderboard to the relay leaderboard command.
    /// </summary>
    public void GetRelayLeaderboard(WwwRequestArrivedOrTimedOut callback, int numToRetrieve, bool userCentered = false, bool friendsOnly = false, string search = null) {
        string URI = CreateBasicUrl("GetRelayLeaderboard");

        Dictionary<string, string> header = GetHeader();
        header.Add("LeaderboardNum", numToRetrieve.ToString());
        header.Add("UserCentered", userCentered.ToString());
        header.Add("Friends", friendsOnly.ToString());
        if (search != null) header.Add("SearchEncoded", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(search)));

        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, null, header), callback));
    }

    public void GetUserLevelRank(WwwRequestArrivedOrTimedOut callback, string levelKey) {
        string URI = CreateBasicUrl("GetUserLevelRank");

        Dictionary<string, string> header = GetHeader();
        header.Add("LevelKey", levelKey);

        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, null, header), callback));
    }

    /// <summary>
    /// IncludeUserData is sent as lowercase "true" or "false", unlike the leaderboard flags, which
    /// use bool.ToString's "True" and "False".
    /// </summary>
    public void GetReplayData(WwwRequestArrivedOrTimedOut callback, long opponentUserAccountID, string levelKey, bool includeUserData = false) {
        string URI = CreateBasicUrl("GetReplayData");

        Dictionary<string, string> header = GetHeader();
        header.Add("OpponentUserAccountID", opponentUserAccountID.ToString());
        header.Add("LevelKey", levelKey);
        header.Add("IncludeUserData", includeUserData ? "true" : "false");

        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, null, header), callback));
    }

    public void GetRandomReplayData(WwwRequestArrivedOrTimedOut callback, string levelKey) {
        string URI = CreateBasicUrl("GetRandomReplayData");

        Dictionary<string, string> header = GetHeader();
        header.Add("LevelKey", levelKey);

        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, null, header), callback));
    }

    /// <summary>
    /// Drops null or empty keys and joins the rest with commas: {"a", null, "", "b"} gives "a,b".
    /// When every key is empty, LevelKeys is sent as an empty string.
    /// </summary>
    public void GetRanks(WwwRequestArrivedOrTimedOut callback, string[] levelKeys) {
        string URI = CreateBasicUrl("GetRanks");

        Dictionary<string, string> header = GetHeader();
        string parsedKeys = string.Empty;
        foreach ( string key in levelKeys ) {
            if ( key != null && key.Length > 0 ) {
                if ( parsedKeys.Length > 0 ) {
                    parsedKeys += ",";
                }
                parsedKeys += key;
            }
        }
        header.Add("LevelKeys", parsedKeys);

        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, null, header), callback));
    }
#endregion
#region User Name
    /// <summary>
    /// The new name travels as Base64 of its UTF-8 bytes. When no callback is given,
    /// UpdateAccountNameCallback handles the reply.
    /// </summary>
    public void UpdateUserName(string newUserName, WwwRequestArrivedOrTimedOut callback = null) {
        string URI = CreateBasicUrl("UpdateUserName");

        JSONObject nameRequest = new JSONObject(JSONObject.Type.OBJECT);
        JSONObject reqInfo = new JSONObject(JSONObject.Type.OBJECT);
        reqInfo.AddField("NewUserName", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(newUserName)));
        nameRequest.AddField("usr", reqInfo);
        WWWForm nameData = nameRequest; // Little fake casting.

        if ( callback == null ) callback = UpdateAccountNameCallback;
        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, nameData.data, GetHeader()), callback));
    }

    /// <summary>
    /// Expects the reply to echo NewUserName as Base64. A missing field or Base64 that does not
    /// decode shows bad_user_name, logs an analytic and leaves the account unchanged. On success it
    /// updates premium money, ranking score and rank, each keeping its current value when its field
    /// is absent, and then applies the name. A failed request shows the same message.
    /// </summary>
    public void UpdateAccountNameCallback(WWW request, float timer) {
        if (!DidRequestError(request, timer, "UpdateUserName")) {
            JSONObject parsedData = new JSONObject(request.text, false);
            if (parsedData != null) {
                JSONObject newNameJson = parsedData.GetField("NewUserName");
                if (newNameJson == null) {
                    MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("bad_user_name"), null, false);
                    Analytics.LogAnalytic("Errors", "Type", "UserRenameFailed");
                    return;
                }
                string newName = null;
                try {
                    newName = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(JsonUtils.ConvertToString(newNameJson, "")));
                }
                catch {
                    MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("bad_user_name"), null, false);
                    Analytics.LogAnalytic("Errors", "Type", "UserRenameFailed");
                    return;
                }
                
                AccountManager.Instance.PremiumMoney = JsonUtils.GetFieldIntFromJSON(parsedData, "PremiumMoney", AccountManager.Instance.PremiumMoney);
                AccountManager.Instance.RankingScore = JsonUtils.GetFieldIntFromJSON(parsedData, "RankingScore", AccountManager.Instance.RankingScore);
                AccountManager.Instance.Rank = JsonUtils.GetFieldIntFromJSON(parsedData, "Rank", AccountManager.Instance.Rank);
                AccountManager.Instance.UpdateAccountName(newName);
            }
        } else {
            MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("bad_user_name"), null, false);
            Analytics.LogAnalytic("Errors", "Type", "UserRenameFailed");
        }
    }
#endregion
#region PromoCodes
    /// <summary>
    /// Sends the code as a header on a GET.
    /// </summary>
    public void RedeemPromoCode(string code, WwwRequestArrivedOrTimedOut callback) {
        string URI = CreateBasicUrl("PromoCode");

        Dictionary<string, string> header = GetHeader();
        header.Add("code", code);

        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, null, header), callback));
    }
#endregion
#region Facebook and User Attaching
    /// <summary>
    /// Adds the Facebook ID and access token to the base header and sends no body.
    /// </summary>
    public void AttachFacebook(WwwRequestArrivedOrTimedOut callback, string facebookID, string accessToken) {
        string URI = CreateBasicUrl("AttachFacebook");

        Dictionary<string, string> header = GetHeader();
        header.Add("facebookID", facebookID);
        header.Add("accessToken", accessToken);

        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, null, header), callback));
    }

    public void GetPlayerByFacebook(WwwRequestArrivedOrTimedOut callback, string facebookID, string accessToken) {
        string URI = CreateBasicUrl("GetPlayerByFacebook");

        // Builds the header from scratch, so this request carries only the Facebook credentials,
        // with no DeviceID, account, version or event keys.
        Dictionary<string, string> header = new Dictionary<string, string>();
        header.Add("facebookID", facebookID);
        header.Add("accessToken", accessToken);

        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, null, header), callback));
    }

    /// <summary>
    /// The Facebook credentials go in headers. The body carries the device info plus the target
    /// account ID, written as a string.
    /// </summary>
    public void AttachDeviceByFacebook(WwwRequestArrivedOrTimedOut callback, string facebookID, string accessToken, long userAccountID) {
        string URI = CreateBasicUrl("AttachDeviceByFacebook");

        Dictionary<string, string> header = GetHeader();
        header.Add("facebookID", facebookID);
        header.Add("accessToken", accessToken);

        JSONObject request = new JSONObject(JSONObject.Type.OBJECT);
        JSONObject userInfo = GetDeviceInfo();
        userInfo.AddField("UserAccountID", userAccountID.ToString());
        request.AddField("userInfo", userInfo);
        WWWForm fbAction = request; // fake casting?

        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, fbAction.data, header), callback));
    }

    /// <summary>
    /// Same credentials as AttachDeviceByFacebook, but the body carries device info without an
    /// account ID.
    /// </summary>
    public void CreateFacebookPlayer(WwwRequestArrivedOrTimedOut callback, string facebookID, string accessToken) {
        string URI = CreateBasicUrl("CreateFacebookPlayer");

        Dictionary<string, string> header = GetHeader();
        header.Add("facebookID", facebookID);
        header.Add("accessToken", accessToken);

        JSONObject request = new JSONObject(JSONObject.Type.OBJECT);
        request.AddField("userInfo", GetDeviceInfo());
        WWWForm fbAction = request; // fake casting?

        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, fbAction.data, header), callback));
    }

    /// <summary>
    /// The user, the password hash and the account ID go in the body, not the headers; passwordHash
    /// is sent exactly as given.
    /// </summary>
    public void AttachDeviceByZenleFenLogin(WwwRequestArrivedOrTimedOut callback, string user, string passwordHash, long userAccountID) {
        string URI = CreateBasicUrl("AttachDeviceByZenleFenLogin");

        Dictionary<string, string> header = GetHeader();

        JSONObject request = new JSONObject(JSONObject.Type.OBJECT);
        JSONObject userInfo = GetDeviceInfo();
        userInfo.AddField("UserAccountID", userAccountID.ToString());
        userInfo.AddField("zenlefenID", user);
        userInfo.AddField("passwordHash", passwordHash);
        request.AddField("userInfo", userInfo);
        WWWForm fbAction = request; // fake casting?

        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, fbAction.data, header), callback));
    }

    public void ConnectDeviceByZenlefenLogin(WwwRequestArrivedOrTimedOut callback, long newAccountID ) {
        string URI = CreateBasicUrl("ConnectDeviceByZenlefenLogin");

        Dictionary<string, string> header = GetHeader();

        // Assigning through the indexer instead of Add overwrites an existing NewAccountID entry
        // rather than throwing.
        header["NewAccountID"] = newAccountID.ToString();

        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, null, header), callback));
    }
#endregion
#region Crafting and Consumables

    /// <summary>
    /// Sends a GET with the recipe, character and count as headers; the count defaults to 1.
    /// </summary>
    public void CraftRecipe(WwwRequestArrivedOrTimedOut callback, string recipeName, int characterId, int craftCount = 1) {
        string URI = ClientRequests.CreateBasicUrl("CraftRecipe");

        Dictionary<string, string> header = ClientRequests.GetHeader();
        header.Add("RecipeName", recipeName);
        header.Add("CharacterID", characterId.ToString());
        header.Add("CraftCount", craftCount.ToString());

        StartCoroutine(this.WaitForResponseWithTimeout(new WWW(URI, null, header), callback));
    }

    /// <summary>
    /// Sends the item, its count and the character as headers on a GET.
    /// </summary>
    public void ConsumeItem(WwwRequestArrivedOrTimedOut callback, int itemId, int itemCount, int characterId) {
        string URI = ClientRequests.CreateBasicUrl("ConsumeItem");

        Dictionary<string, string> header = ClientRequests.GetHeader();
        header.Add("ItemID", itemId.ToString());
        header.Add("ItemCount", itemCount.ToString());
        header.Add("CharacterID", characterId.ToString());

        StartCoroutine(this.WaitForResponseWithTimeout(new WWW(URI, null, header), callback));
    }
#endregion
#region DailyRewards and Quests
    /// <summary>
    /// The claimed month and day come from the caller and are sent as headers next to the character
    /// ID.
    /// </summary>
    public void ClaimDailyReward(WwwRequestArrivedOrTimedOut callback, int characterId, int claimMonth, int claimDay) {
        string URI = ClientRequests.CreateBasicUrl("ClaimDailySignInReward");

        Dictionary<string, string> header = ClientRequests.GetHeader();
        header.Add("CharacterID", characterId.ToString());

        header.Add("ClaimMonth", claimMonth.ToString());
        header.Add("ClaimDay", claimDay.ToString());

        StartCoroutine(this.WaitForResponseWithTimeout(new WWW(URI, null, header), callback));
    }

    /// <summary>
    /// Sends the same headers as BuyLootChest but uses the OpenLootChest command.
    /// </summary>
    public void OpenLootChest(WwwRequestArrivedOrTimedOut callback, string lootChestName, int characterId) {
        string URI = ClientRequests.CreateBasicUrl("OpenLootChest");

        Dictionary<string, string> header = ClientRequests.GetHeader();
        header.Add("LootChestName", lootChestName);
        header.Add("CharacterID", characterId.ToString());

        StartCoroutine(this.WaitForResponseWithTimeout(new WWW(URI, null, header), callback));
    }

    /// <summary>
    /// Sends the same headers as OpenLootChest but uses the BuyLootChest command.
    /// </summary>
    public void BuyLootChest(WwwRequestArrivedOrTimedOut callback, string lootChestName, int characterId) {
        string URI = ClientRequests.CreateBasicUrl("BuyLootChest");

        Dictionary<string, string> header = ClientRequests.GetHeader();
        header.Add("LootChestName", lootChestName);
        header.Add("CharacterID", characterId.ToString());

        StartCoroutine(this.WaitForResponseWithTimeout(new WWW(URI, null, header), callback));
    }

    /// <summary>
    /// Sends the quest ID as a header; the reply goes to the caller's callback.
    /// </summary>
    public void ClaimDailyQuest(WwwRequestArrivedOrTimedOut callback, int questID ) {
        string URI = ClientRequests.CreateBasicUrl("ClaimDailyQuest");

        Dictionary<string, string> header = ClientRequests.GetHeader();
        header.Add("QuestID", questID.ToString());

        StartCoroutine(this.WaitForResponseWithTimeout(new WWW(URI, null, header), callback));
    }
#endregion

    /// <summary>
    /// Sends the achievement key as a header on a GET.
    /// </summary>
    public void ClaimAchievement(WwwRequestArrivedOrTimedOut callback, string achievementKey) {
        string URI = ClientRequests.CreateBasicUrl("ClaimAchievement");
        Dictionary<string, string> header = ClientRequests.GetHeader();
        header.Add("achievementKey", achievementKey);
        StartCoroutine(this.WaitForResponseWithTimeout(new WWW(URI, null, header), callback));
    }

    /// <summary>
    /// Sends the message ID as a header; MarkMailRead uses the same header with a different
    /// command.
    /// </summary>
    public void ClaimMail(WwwRequestArrivedOrTimedOut callback, int messageID) {
        string URI = ClientRequests.CreateBasicUrl("ClaimMail");
        Dictionary<string, string> header = ClientRequests.GetHeader();
        header.Add("messageID", messageID.ToString());
        StartCoroutine(this.WaitForResponseWithTimeout(new WWW(URI, null, header), callback));
    }

    public void MarkMailRead(WwwRequestArrivedOrTimedOut callback, int messageID) {
        string URI = ClientRequests.CreateBasicUrl("MarkMailRead");
        Dictionary<string, string> header = ClientRequests.GetHeader();
        header.Add("messageID", messageID.ToString());
        StartCoroutine(this.WaitForResponseWithTimeout(new WWW(URI, null, header), callback));
    }

    /// <summary>
    /// Carries only the base header, since the request has no arguments.
    /// </summary>
    public void BuyStamina(WwwRequestArrivedOrTimedOut callback) {
        string URI = ClientRequests.CreateBasicUrl("BuyStamina");
        Dictionary<string, string> header = ClientRequests.GetHeader();
        StartCoroutine(this.WaitForResponseWithTimeout(new WWW(URI, null, header), callback));
    }

    /// <summary>
    /// The number of stacks to buy is sent as GameMoneyBuyStackCount.
    /// </summary>
    public void BuyGameMoney(WwwRequestArrivedOrTimedOut callback, int stackCount) {
        string URI = ClientRequests.CreateBasicUrl("BuyGameMoney");
        Dictionary<string, string> header = ClientRequests.GetHeader();
        header.Add("GameMoneyBuyStackCount", stackCount.ToString());
        StartCoroutine(this.WaitForResponseWithTimeout(new WWW(URI, null, header), callback));
    }

    /// <summary>
    /// POSTs {"tutorials": status}. The callback only logs the outcome, so local tutorial state is
    /// not touched by the reply.
    /// </summary>
    public void UpdateTutorialStatus( JSONObject tutorialStatus ) {
        JSONObject request = new JSONObject(JSONObject.Type.OBJECT);
        request.AddField("tutorials", tutorialStatus);

        WWWForm wwwRequest = request; // fake casting?

        StartCoroutine(WaitForResponseWithTimeout(new WWW(ClientRequests.CreateBasicUrl("UpdateTutorialStatus"), wwwRequest.data, ClientRequests.GetHeader()), UpdateTutorialStatusCallback));
    }

    public void UpdateTutorialStatusCallback(WWW request, float timer) {
        if (DidRequestError(request, timer, "UpdateTutorialStatus")) {
            return;
        }
    }

    /// <summary>
    /// Shared body for mission updates: a "mission" object with the status, zone, level, difficulty
    /// cast to int and Arduousness from AccountManager, plus the current selections.
    /// </summary>
    JSONObject CreateMissionUpdateJson(string status, string zoneName, string levelKey) {
        JSONObject request = new JSONObject(JSONObject.Type.OBJECT);

        JSONObject mission = new JSONObject(JSONObject.Type.OBJECT);
        mission.AddField("MissionStatus", status);
        mission.AddField("ZoneName", zoneName);
        mission.AddField("LevelKey", levelKey);
        mission.AddField("Difficulty", (int)AccountManager.Instance.Difficulty);
        mission.AddField("Arduousness", AccountManager.Instance.Arduousness);

        request.AddField("mission", mission);
        request.AddField("selections", GetPlayerSelections());

        return request;
    }

    /// <summary>
    /// Sets MissionStatusUpdateInProgress before sending. UpdateMissionStatusCallback clears it on
    /// either outcome whenever GameManager exists.
    /// </summary>
    public void UpdateMissionStatus(string status, string zoneName, string levelKey) {
        if (GameManager.Instance != null) {
            GameManager.Instance.MissionStatusUpdateInProgress = true;
        }

        string URI = CreateBasicUrl("UpdateMissionStatus");

        JSONObject request = CreateMissionUpdateJson(status, zoneName, levelKey);


        WWWForm missionUpdateData = request; // Little fake casting.
        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, missionUpdateData.data, GetHeader()), UpdateMissionStatusCallback));
    }

    /// <summary>
    /// Extends the shared body with "levels", keyed by levelKey and holding the ghost data and
    /// score stats. It also adds the loot "rolls" and the challenge mode and opponent ID from
    /// AccountManager. It sets the same in-progress flag and uses the same callback as
    /// UpdateMissionStatus.
    /// </summary>
    public void UpdateMissionStatusSuccess(string status, string zoneName, string levelKey, string ghostData, Level.LevelStatus scoreStats, List<LootManager.SavedLootRecord> serverLootRecord) {
        if (GameManager.Instance != null) {
            GameManager.Instance.MissionStatusUpdateInProgress = true;
        }

        string URI = CreateBasicUrl("UpdateMissionStatus");

        JSONObject request = CreateMissionUpdateJson(status, zoneName, levelKey);

        JSONObject levelStats = new JSONObject(JSONObject.Type.OBJECT);
        JSONObject levelData = new JSONObject(JSONObject.Type.OBJECT);
        levelData.AddField("ghostData", ghostData);
        levelData.AddField("scoreStats", scoreStats.ToJson());
        levelStats.AddField(levelKey, levelData);
        request.AddField("levels", levelStats);

        JSONObject lootResults = new JSONObject(JSONObject.Type.ARRAY);
        // Each record becomes a two-element array [tableId, comboCount]: records (3, 2) and (7, 1)
        // give [[3,2],[7,1]], and an empty list sends an empty array.
        foreach (LootManager.SavedLootRecord rec in serverLootRecord) {
            JSONObject pair = new JSONObject(JSONObject.Type.ARRAY);
            pair.Add(rec.tableId);
            pair.Add(rec.comboCount);
            lootResults.Add(pair);
        }
        request.AddField("rolls", lootResults);

        request.AddField("challengeMode", AccountManager.Instance.ChallengeMode);
        request.AddField("challengeID", AccountManager.Instance.ChallengeOpponentID);

        WWWForm missionUpdateData = request; // Little fake casting.
        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, missionUpdateData.data, GetHeader()), UpdateMissionStatusCallback));
    }

    /// <summary>
    /// On success it loads the returned account JSON, updates the Tapjoy user cohort and clears the
    /// in-progress flag. On failure during a game it clears the flag, hides the waiting box and
    /// unpauses a paused game. It then shows a message whose confirmation returns to the menu
    /// through DoLoadMenuWrapper. With no GameManager it only warns that the results were not
    /// saved. Both failure paths log an analytic.
    /// </summary>
    public void UpdateMissionStatusCallback(WWW request, float timer) {
        if (!DidRequestError(request, timer, "UpdateMissionStatus")) {
            JSONObject accountJSON = new JSONObject(request.text, false);
            if (accountJSON != null) {
                AccountManager.Instance.FromJSON(accountJSON);

                TapJoyManager.SetUserCohort();
            }
            if (GameManager.Instance != null) {
                GameManager.Instance.MissionStatusUpdateInProgress = false;
            }

        } else {
            if (GameManager.Instance != null) {
                GameManager.Instance.MissionStatusUpdateInProgress = false;
                ModeManager.Instance.HideWaitingBox();
                if ( GameManager.Instance.CurrentGameState == GameManager.GameState.PAUSED) {
                    GameManager.Instance.UnpauseGame();
                }
                MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_lost_con_restart"),DoLoadMenuWrapper,false);
            } else {
                MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_lost_con_results_unsaved"),null,false);
            }
            Analytics.LogAnalytic("Errors", "Type", "UpdateMissionFailed");
        }
    }

    /// <summary>
    /// POSTs the zone and level inside a "mission" object, without the status or selections that
    /// mission updates carry.
    /// </summary>
    public void BuyMissionStock(string zoneName, string levelKey, WwwRequestArrivedOrTimedOut callback) {
        string URI = CreateBasicUrl("BuyMissionStock");

        JSONObject request = new JSONObject(JSONObject.Type.OBJECT);

        JSONObject mission = new JSONObject(JSONObject.Type.OBJECT);
        mission.AddField("ZoneName", zoneName);
        mission.AddField("LevelKey", levelKey);

        request.AddField("mission", mission);

        WWWForm missionUpdateData = request; // Little fake casting.

        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, missionUpdateData.data, GetHeader()), callback));
    }

    /// <summary>
    /// Sends only the base header, with no body.
    /// </summary>
    public void BuyRelayReset(WwwRequestArrivedOrTimedOut callback) {
        string URI = CreateBasicUrl("BuyRelayReset");

        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, null, GetHeader()), callback));
    }
#region Tapjoy
    /// <summary>
    /// Starts polling for up to ten ClientTapjoy requests; ClientTapjoyCallback decides whether to
    /// stop or poll again.
    /// </summary>
    public void GetUpdatedCurrencyAfterTapjoy() {
        tapjoyRetrys = 10;
        GetUpdatedCurrencyAfterTapjoy_internal();
    }

    public void GetUpdatedCurrencyAfterTapjoy_internal() {
        // Does nothing once tapjoyRetrys is zero, so a poll that was scheduled after a success
        // reset the count sends no request.
        if ( tapjoyRetrys > 0 ) {
            string URI = CreateBasicUrl("ClientTapjoy");
            StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, null, GetHeader()), ClientTapjoyCallback));
        }
    }

    /// <summary>
    /// A positive "currency" field ends polling and copies premium money, game money and stamina
    /// from the reply, keeping current values for absent fields. Otherwise the count drops and the
    /// next poll waits 10 - tapjoyRetrys seconds: 1 s after the first reply, then 2 s, and so on up
    /// to 9 s, or 45 s over nine waits. A failed request ends polling, because neither branch runs.
    /// </summary>
    public void ClientTapjoyCallback(WWW request, float timer) {
        if ( !DidRequestError(request, timer, "ClientTapjoy" ) ) {
            JSONObject accountJSON = new JSONObject(request.text, false);
            if ( accountJSON != null ) {
                int delta = JsonUtils.GetFieldIntFromJSON(accountJSON, "currency", 0);
                if ( delta > 0 ) {
                    tapjoyRetrys = 0;
                    AccountManager.Instance.PremiumMoney = JsonUtils.GetFieldIntFromJSON(accountJSON, "PremiumMoney", AccountManager.Instance.PremiumMoney);
                    AccountManager.Instance.GameMoney = JsonUtils.GetFieldIntFromJSON(accountJSON, "GameMoney", AccountManager.Instance.GameMoney);
                    AccountManager.Instance.Stamina = JsonUtils.GetFieldFloatFromJSON(accountJSON, "Stamina", AccountManager.Instance.Stamina);
                    return;
                }
            }

            tapjoyRetrys--;
            if ( tapjoyRetrys > 0 ) {
                // Invoke finds the method by its name string, so renaming
                // GetUpdatedCurrencyAfterTapjoy_internal needs this string changed too.
                Invoke("GetUpdatedCurrencyAfterTapjoy_internal", (float)(10-tapjoyRetrys));
            }
        }
    }
#endregion

    /// <summary>
    /// Takes no arguments, so it can be passed as the confirm action of the lost-connection message
    /// box.
    /// </summary>
    public void DoLoadMenuWrapper() {
        LevelLoader.LoadMenu(false);
    }

    /// <summary>
    /// Raises the flag from outside the request flow. Unlike the coroutine, it fires
    /// OnConnectionSpeedChange even when the flag is already set.
    /// </summary>
    public void StartSlowConnectionDialog() {
        flagConnectionSpeedSlow = true;
        if ( OnConnectionSpeedChange != null )
            OnConnectionSpeedChange(flagConnectionSpeedSlow);
    }
    public void StopSlowConnectionDialog() {
        // Leaves the flag up while requests are outstanding; WaitForResponseWithTimeout clears it
        // when the last one finishes.
        if ( outstandingRequestCount == 0 && flagConnectionSpeedSlow == true ) {
            flagConnectionSpeedSlow = false;
            if ( OnConnectionSpeedChange != null )
                OnConnectionSpeedChange(flagConnectionSpeedSlow);
        }
    }
#region Google Saves
    /// <summary>
    /// Sends a GET with the base header; the caller's callback reads the reply.
    /// </summary>
    public void CheckForAlternateGoogleSaves(WwwRequestArrivedOrTimedOut callback) {
        string URI = CreateBasicUrl("CheckForGoogleSaves");

        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, null, GetHeader()), callback));
    }

    /// <summary>
    /// UserAccountID is added to the device info only when the current AccountID is nonzero; the
    /// Google ID and auth token go in headers.
    /// </summary>
    public void AttachDeviceByGooglePlay(WwwRequestArrivedOrTimedOut callback, string googleID, string authToken) {
        Dictionary<string, string> header = GetHeader();
        header.Add("GoogleID", googleID);
        header.Add("AuthToken", authToken);

        JSONObject request = new JSONObject(JSONObject.Type.OBJECT);
        JSONObject userInfo = GetDeviceInfo();
        request.AddField("userInfo", userInfo);
        if (AccountManager.Instance.AccountID != 0) {
            userInfo.AddField("UserAccountID", AccountManager.Instance.AccountID.ToString());
        }
        string URI = CreateBasicUrl("AttachDeviceByGoogle");
        WWWForm fbAction = request; // fake casting?

        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, fbAction.data, header), callback));
    }

    /// <summary>
    /// Reads the Google ID and auth token from SocialGooglePlay instead of taking them as
    /// parameters. The connection account ID goes in both the header and the body.
    /// </summary>
    public void ConnectDeviceByGoogle(WwwRequestArrivedOrTimedOut callback, long connectionAccountID) {
        string URI = CreateBasicUrl("ConnectDeviceByGoogle");

        Dictionary<string, string> header = GetHeader();
        header.Add("GoogleID", SocialGooglePlay.Instance.playerInfo.playerId);
        header.Add("AuthToken", SocialGooglePlay.Instance.authToken);
        header.Add("ConnectionAccountID", connectionAccountID.ToString());

        JSONObject request = new JSONObject(JSONObject.Type.OBJECT);
        JSONObject userInfo = GetDeviceInfo();
        userInfo.AddField("UserAccountID", connectionAccountID.ToString());
        request.AddField("userInfo", userInfo);
        WWWForm fbAction = request; // fake casting?

        StartCoroutine(WaitForResponseWithTimeout(new WWW(URI, fbAction.data, header), callback));
    }
#endregion
#region Bug Report
    /// <summary>
    /// Title and body are Base64 of their UTF-8 bytes. The zipped game logs are always attached,
    /// while the zipped purchase transactions are attached only when saved transactions exist.
    /// </summary>
    public void SendBugReportToServer(WwwRequestArrivedOrTimedOut callback, string title, string body) {
        JSONObject request = new JSONObject(JSONObject.Type.OBJECT);
        JSONObject bug = new JSONObject(JSONObject.Type.OBJECT);

        bug.AddField("body", System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(body)));
        bug.AddField("title", System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(title)));

        bug.AddField("logzip", AccountManager.Instance.GameLogs.GetLogZippedStream());
        if ( InAppPurchaseManager.Instance.GetSavedTransactionsCount() > 0) {
            bug.AddField("transactionszip", InAppPurchaseManager.Instance.GetSavedTransactionsListZippedStream());
        }

        request.AddField("bug", bug);

        WWWForm reportData = request; // fake casting.

        string URI = CreateBasicUrl("ReportBug");
        StartCoroutine(Instance.WaitForResponseWithTimeout(new WWW(URI, reportData.data, GetHeader()), callback));
    }
#endregion

    /// <summary>
    /// Posts the given analytics entries unchanged to the SendAnalytics URL, starting the wait
    /// through Instance.
    /// </summary>
    public void FlushAnalyticQueueToServer(WwwRequestArrivedOrTimedOut callback, JSONObject entries) {

        WWWForm wrappedEntries = entries; // fake casting

        string URI = CreateAnalyticUrl();
        StartCoroutine(Instance.WaitForResponseWithTimeout(new WWW(URI, wrappedEntries.data, GetHeader()), callback));

    }

    public static void LogData(JSONObject obj) {
    }
    public delegate void OnNetworkActivityDoneDelegate();
    /// <summary>
    /// Callback shape for every request. It is invoked once per request, whether it succeeded,
    /// errored or timed out, with the elapsed seconds; DidRequestError tells the three cases apart.
    /// </summary>
    public delegate void WwwRequestArrivedOrTimedOut(WWW request, float timer);
    /// <summary>
    /// The argument is the new value of flagConnectionSpeedSlow.
    /// </summary>
    public delegate void OnConnectionSpeedSlowedDelegate(bool flaggedSlow);
}
