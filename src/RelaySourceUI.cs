/*
 * Displays one relay entry as a card: relay name, leg number, available weekdays, difficulty and
 * the prerequisite shown in the lock tip. Init stores the relay, level, arduousness and leg and
 * fills the static text. Update re-evaluates the Go button, lock indicator and countdown every
 * frame. Clicking Go pushes the zero-based leg index as "RelayPanelInitialLegIndex", the variable
 * RelayModeWindow.FetchData pops, and then opens "RelayMissionPanel".
 */
using UnityEngine;
using UnityEngine.UI;

public class RelaySourceUI : MonoBehaviour
{
	public Text modeNameText;
	public Text legText;
	public GameObject lockIndicator;
	public Text lockTipText;
    public Text relayDayText;

	public GameObject missionLevelNonCampaign;
	public Image difficultyImage;
	public Sprite[] difficultySprites;
    public Text difficultyDescription;
    public string[] difficultyDescriptionKeys;

    public Button goButton;
	public Text countdownText;
	public GameObject countdownTextContainer;

	protected RelayManager.RelayInstance relay;
	protected LevelDetails level;
	protected int arduousness;
	protected int leg;
	protected int legIndex;

	void Update()
	{
		UpdateGoButton();
		UpdateCountdown();
	}

	/// <summary>
	/// The level counts as locked only for PrereqNotMet, and any other availability code leaves the
	/// lock hidden. Go is shown only when the relay is active today and the level is not locked.
	/// </summary>
	void UpdateGoButton()
	{
		if (relay != null && level != null)
		{
            int playerScore;
            bool played;
			LevelMeta.AvailabilityCode availabilityCode = (LevelMeta.AvailabilityCode) LevelMeta.CheckLevelAvailability(level, out playerScore, out played, arduousness);

			bool isLocked = (availabilityCode == LevelMeta.AvailabilityCode.PrereqNotMet);

			goButton.gameObject.SetActive(relay.ActiveToday() && !isLocked);
			lockIndicator.SetActive(isLocked);
		}
	}

	/// <summary>
	/// Counts days forward from weekday now to weekday then, using values 0 to 6. The table lists
	/// the week twice so the forward search can wrap past the end of the week. For example, now 5
	/// and then 1 gives nowIdx 5 and thenIdx 8, so it returns 3. When then matches nothing, thenIdx
	/// ends at 14.
	/// </summary>
	int DaysUntil(int now, int then)
	{
		if (now == then)
		{
			return 0;
		}

		int[] daysOfWeek = new int[]{ 0, 1, 2, 3, 4, 5, 6, 0, 1, 2, 3, 4, 5, 6 };

		int nowIdx = 0;
		foreach(int d in daysOfWeek)
		{
			if (d == now)
			{
				break;
			}

			nowIdx++;
		}

		int thenIdx = 0;
		foreach(int d in daysOfWeek)
		{
			if (thenIdx > nowIdx && d == then)
			{
				break;
			}

			thenIdx++;
		}

		return thenIdx - nowIdx;
	}

	void UpdateCountdown()
	{
		if (relay != null)
		{
			System.DateTime currDateTime = System.DateTime.UtcNow;

			// 8 is above any real result, which is at most 6. With no available days it stays 8
			// and is shown as "8 days".
			int minDaysUntilAvailable = 8;

			foreach(System.DayOfWeek day in relay.daysAvailable)
			{
				int d = (int)day;
				int daysUntilAvailable = DaysUntil((int) currDateTime.DayOfWeek, d);
				if (daysUntilAvailable < minDaysUntilAvailable)
				{
					minDaysUntilAvailable = daysUntilAvailable;
				}
			}

			countdownTextContainer.SetActive(true);

			// Two or more days are shown as a day count. Exactly one day shows the time left until
			// the next one-day boundary. Zero means available today, and the countdown is hidden.
			if (minDaysUntilAvailable > 1)
			{
				countdownText.text = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("key_days", "{0} days", minDaysUntilAvailable);
			}
			else if (minDaysUntilAvailable == 1)
			{
				System.DateTime tomorrow = AccountManager.GetNextIntervalStartTime(currDateTime, new System.TimeSpan(1, 0, 0, 0));
				countdownText.text = StringUtils.ToTimeString(tomorrow - currDateTime);
			}
			else
			{
				countdownTextContainer.SetActive(false);
			}
		}
	}
	
	public void Init(RelayManager.RelayInstance rly, LevelDetails lvl, int ard, int lg)
	{
		relay = rly;
		level = lvl;
		arduousness = ard;
		// leg is the one-based number shown to the player. legIndex stays zero-based for the scene
		// variable pushed in OnGoButtonClick.
		leg = lg+1;
		legIndex = lg;

		modeNameText.text = LocalizationManager.Instance.GetLocalizedString(relay.nameKey, string.Empty);
		legText.text = leg.ToString();

        string days = string.Empty;
        int i = 0;
        // Joins the weekday enum names with ", ", for example "Monday, Thursday".
        foreach (int dayInfo in relay.daysAvailable)
        {
            var dow = (System.DayOfWeek)dayInfo;
            if (i != 0)
            {
                days += ", ";
            }
            days += dow;
            i++;
        }
        relayDayText.text = days;

		UpdateGoButton();
		UpdateCountdown();

		// Difficulty visuals appear only for levels with selectable arduousness. If arduousness is
		// outside an array's range, that sprite or text keeps its previous value.
		missionLevelNonCampaign.SetActive(level.selectableArduousness);
		if(level.selectableArduousness)
		{
            // Show the difficulty image depending on arduousness.
            if (arduousness < difficultySprites.Length && arduousness >= 0)
            {
                Sprite arduousnessTex = difficultySprites[arduousness];
                if (arduousnessTex != null)
                {
                    difficultyImage.gameObject.SetActive(true);
                    difficultyImage.sprite = arduousnessTex;
                }
                else
                {
                    difficultyImage.gameObject.SetActive(false);
                }
            }

            // Set difficulty description
            if (arduousness < difficultyDescriptionKeys.Length && arduousness >= 0)
            {
                string locKey = difficultyDescriptionKeys[arduousness];
                // Falls back to the arduousness number when the key has no translation.
                difficultyDescription.text = LocalizationManager.Instance.GetLocalizedString(locKey, arduousness.ToString());
            }
		}

		// Figure out the key of the prereq level.
		LevelDetails prereqLevel = null;

		LevelDetails.ArduousnessEntry ardEntry;
		// The entry index is one below arduousness. An entry's override prerequisite key takes
		// precedence over the level's general prereqKey.
		bool hasArduousnessEntry = level.TryGetArduousnessEntryByIndex(arduousness - 1, out ardEntry);
		if (hasArduousnessEntry)
		{
			if (ardEntry != null && ardEntry.overridePrereqKey != null)
				prereqLevel = LevelLoader.GetLevelDetailsByKey(ardEntry.overridePrereqKey, AccountManager.LevelDifficulty.MAX_DIFF );
			else if (level.prereqKey != null)
				prereqLevel = LevelLoader.GetLevelDetailsByKey(level.prereqKey, AccountManager.LevelDifficulty.MAX_DIFF );
		}
		else
		{
			// No ardEntry, but might have a general prereq for the level.
			prereqLevel = LevelLoader.GetLevelDetailsByKey(level.prereqKey, AccountManager.LevelDifficulty.MAX_DIFF );
		}

		// Retrieve the prereq level's name for the lock prompt.
		if (prereqLevel != null)
		{
			// When the name contains a colon, only the part before the first colon is kept. For
			// example, "Stage 3: The Pit" becomes "Stage 3".
			string[] displayName = prereqLevel.displayName.Split(':');
			if (displayName.Length >= 2)
			{
				// Format: "STAGE TITLE: STAGE SUBTITLE"
				lockTipText.text = displayName[0];
			}
			else
			{
				// Format: "STAGE TITLE"
				lockTipText.text = prereqLevel.displayName;
			}
		}
	}

	public void OnGoButtonClick()
	{
		// Does nothing unless the relay is active today, which matches the condition that shows
		// the button.
		if ( relay != null && level != null && relay.ActiveToday())
		{
			UIStateManager.Instance.PushCurrentSceneVar("RelayPanelInitialLegIndex", legIndex.ToString() );
			UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "RelayMissionPanel");
		}
	}
}
