/*
 * Drives the endless-mode menu button every frame. Update re-picks an event when none is cached or
 * the cached one stops being displayable. It takes the first event, in sorted order, that is in
 * its time window and whose level and zone both resolve, then caches that event, level, zone and
 * level status. OnAccountLoaded clears the cached event so a newly loaded account forces a fresh
 * pick. LevelMeta availability then chooses between the unlocked look, with its call-to-action,
 * and the locked look, with a prerequisite tip. Countdown and stock texts come from the cached
 * status, and OnEndlessClick loads the cached level.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class EndlessButtonEnabler : MonoBehaviour
{
    public Button myButton;
    public Image myButtonTitleBG;
    public Text myButtonTitle;
    public Image CTAImage;
    public Material lockedMaterial;
    public GameObject CTAGlow;

    public Color lockColor = Color.grey;
    public Color unlockColor = Color.white;

    public RectTransform lockedIndicator;
    public Text lockedTipText;
    public Text countdownUIText;
    public Text stockText;

    protected EventManager.DisplayEvent currentEndlessEvent = null;
    protected LevelLoader.ZoneDetails zone;
    protected LevelDetails level;
    protected Level.LevelStatus levelStatus;
    protected string zoneKey;
    protected string levelKey;

    void OnEnable()
    {
        // The callback is registered on enable and removed on disable, so it is only attached
        // while the button is active.
        AccountManager.Instance.AddAccountLoadedCallback(OnAccountLoaded, true);
    }

    void OnDisable()
    {
        AccountManager.Instance.RemoveAccountLoadedCallback(OnAccountLoaded);
    }

    void OnAccountLoaded()
    {
        // Clearing the cached event makes the next Update call GetCurrentEndlessAndRefresh,
        // because the cached level and status belong to the account that was loaded before.
        currentEndlessEvent = null;
    }

    /// <summary>
    /// The cached fields are only overwritten when a match is found; if no event qualifies, the
    /// previous values stay as they were.
    /// </summary>
    void GetCurrentEndlessAndRefresh()
    {
        var events = EventManager.GetDisplayReadyEvents((int)EventManager.EventMode.ENDLESS);
        // The list is sorted in place, so the first qualifying event is the one CompareEvents
        // ranks first.
        events.Sort(DailyEventList.CompareEvents);

        foreach (var evt in events)
        {
            if (evt.eventType == EventManager.EventMode.ENDLESS && evt.IsInTimeWindow())
            {
                // Levels are looked up at MAX_DIFF, and an event whose key resolves to no level or
                // no zone is skipped.
                var levelDetails = LevelLoader.GetLevelDetailsByKey(evt.levelKey, AccountManager.LevelDifficulty.MAX_DIFF);
                if (levelDetails != null)
                {
                    var zd = LevelLoader.GetZoneDetailsFromLevel( levelDetails );
                    if (zd != null)
                    {
                        // This cached status feeds UpdateCountdownDisplay and UpdateStockDisplay,
                        // while the call-to-action check below fetches a fresh status every frame.
                        levelStatus = AccountManager.Instance.GetLevelStatusForLevel(levelDetails.key);
                        currentEndlessEvent = evt;
                        this.levelKey = levelDetails.key;
                        this.zoneKey = zd.name;
                        this.level = levelDetails;
                        this.zone = zd;
                        break;
                    }
                }
            }
        }
    }

    void Update()
    {
        // A refresh is needed when nothing is cached or the cached event no longer passes
        // ShouldDisplay for endless mode.
        var bRefresh = (currentEndlessEvent == null) || (currentEndlessEvent.ShouldDisplay((int)EventManager.EventMode.ENDLESS) == false);

        if (bRefresh) GetCurrentEndlessAndRefresh();

        int playerScore;
        bool played;
        // The button counts as available only with a cached event and level and an Available code
        // for the account's current Arduousness; the score and played outputs are ignored.
        var isAvailable = (currentEndlessEvent != null && level != null) && ((LevelMeta.AvailabilityCode)LevelMeta.CheckLevelAvailability(level, out playerScore, out played, AccountManager.Instance.Arduousness) == LevelMeta.AvailabilityCode.Available);
        if (isAvailable)
        {
            if (lockedIndicator != null)
                lockedIndicator.gameObject.SetActive(false);
            if (lockedTipText != null)
                lockedTipText.text = string.Empty;

            if (myButtonTitleBG != null)
                myButtonTitleBG.color = unlockColor;

            if (level != null)
            {
                var status = AccountManager.Instance.GetLevelStatusForLevel(level.key);
                if (status != null)
                {
                    int inStockCount = status.inStockCount;
                    int restockCount = level.restockCount;

                    // The call-to-action and glow are switched on only when stock is full, for
                    // example 3 of 3. Nothing in this branch hides them, so with partial stock
                    // they keep the state an earlier frame left.
                    if (inStockCount == restockCount)
                    {
                        CTAImage.gameObject.SetActive(true);
                        CTAGlow.SetActive(true);

                        myButtonTitleBG.material = null;
                    }
                }
            }
        }
        else
        {
            if ( myButtonTitleBG != null )
                myButtonTitleBG.color = lockColor;
            CTAImage.gameObject.SetActive(false);
            CTAGlow.SetActive(false);
            myButtonTitleBG.material = null;

            // The tip and lock indicator are handled only when both references are set. Both are
            // cleared first and then shown again as the prerequisite check decides.
            if (lockedIndicator != null && lockedTipText != null)
            {
                lockedIndicator.gameObject.SetActive(false);
                lockedTipText.text = string.Empty;

                if ((currentEndlessEvent != null && level != null) && !string.IsNullOrEmpty(level.prereqKey))
                {
                    var prereqLevel = LevelLoader.GetLevelDetailsByKey(level.prereqKey, AccountManager.LevelDifficulty.MAX_DIFF);
                    if (prereqLevel != null)
                    {
                        // When the display name has a colon, only the text before the first colon
                        // is shown; "Zone 2: Caves" gives "Zone 2".
                        string[] words = prereqLevel.displayName.Split(':');

                        if (words.Length >= 2)
                        {
                            lockedTipText.text = words[0];
                        }
                        else
                        {
                            lockedTipText.text = prereqLevel.displayName;
                        }
                    }

                    // The lock indicator and locked material appear only while the prerequisite is
                    // unplayed. Once it has been played, the button keeps lockColor and the tip
                    // but loses the lock graphics.
                    if ( AccountManager.Instance.HasUserPlayedLevel(level.prereqKey) == false )
                    {
                        lockedIndicator.gameObject.SetActive(true);
                        myButtonTitleBG.material = lockedMaterial;
                    }
                }
                else
                {
                    // With no event or level, or a level that has no prerequisite key, the button
                    // is shown fully locked.
                    lockedIndicator.gameObject.SetActive(true);
                    myButtonTitleBG.material = lockedMaterial;
                }
            }
        }

        if (countdownUIText != null)
            UpdateCountdownDisplay();

        if (stockText != null)
            UpdateStockDisplay();
    }

    public void OnEndlessClick()
    {
        if (currentEndlessEvent != null && level != null)
        {
            LevelMeta.LoadLevel(level);
        }
        else
        {
            MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_no_endless_available", "No endless levels are currently available to play!"), null, false);
        }
    }
    /// <summary>
    /// Starts as available with "00:00:00", so with no cached status the countdown text is hidden.
    /// Otherwise GetLevelStatusInfo gives availability and a target time, and the text shows the
    /// time left until that target.
    /// </summary>
    public void UpdateCountdownDisplay()
    {
        bool isAvailable = true;
        string countdownString = "00:00:00";

        if( levelStatus != null )
        {
            DateTime levelCountdown;
            isAvailable = levelStatus.GetLevelStatusInfo( level, out levelCountdown );

            if (isAvailable == false)// to prevent negative value
                countdownString = StringUtils.ToTimeString(levelCountdown - AccountManager.Instance.UTCNowWithOffset());
        }

        if (countdownUIText != null)
        {
            countdownUIText.text = countdownString;
            // The countdown is only visible while the level is unavailable.
            countdownUIText.gameObject.SetActive(!isAvailable);
        }
    }

    /// <summary>
    /// Shows stock as "in/restock" from the cached status; with no status, stock is shown as full.
    /// </summary>
    public void UpdateStockDisplay()
    {
        if (stockText != null && level != null)
        {
            int restockCount = level.restockCount;

            if (levelStatus != null)
            {
                int inStockCount = levelStatus.inStockCount;

                if(inStockCount == 0)
                {
                    // An empty stock turns the count red with rich text; 0 of 3 gives
                    // "<color=#FD0000FF>0</color>/3".
                    stockText.text = "<color=#FD0000FF>" + inStockCount.ToString() + "</color>/" + restockCount.ToString();
                }
                else
                {
                    stockText.text = inStockCount.ToString() + "/" + restockCount.ToString();
                }
            }
            else
            {
                // With no status the level is assumed fully stocked, for example "3/3".
                stockText.text = restockCount.ToString() + "/" + restockCount.ToString();
            }

            int playerScore;
            bool played;
            var availability = LevelMeta.CheckLevelAvailability(level, out playerScore, out played, AccountManager.Instance.Arduousness);
            bool isAvailable = ((LevelMeta.AvailabilityCode)availability == LevelMeta.AvailabilityCode.Available);
            // Stock is shown only for a replayable level that has a positive restock or play delay
            // and whose availability is not NotReady.
            if ( level.replayable &&
                 ( level.restockDelay.TotalSeconds > 0.0 || level.playDelay.TotalSeconds > 0.0 ) &&
                  (LevelMeta.AvailabilityCode)availability != LevelMeta.AvailabilityCode.NotReady )
            {
                stockText.gameObject.SetActive( true );
            }
            else
            {
                stockText.gameObject.SetActive( false );
            }
        }
    }
}
