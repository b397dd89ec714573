/*
 * One row in the list of leaderboards. Init stores the type, level key, event and rank, then sets
 * trophy art and title, the countdown and the rank or ready-to-play group, and the icon and count
 * of the first rank-1 reward. Update re-runs SetRank every frame so the countdown keeps moving.
 * GetLeaderboardModeTitle is static and also gives LeaderboardWindow its title, so both show the
 * same name for a given type and level.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class LeaderboardsListItem : ListItemBase 
{
    public Image trophyImage;
    public Text titleText;
    public Text playerRankText;
    public Text countdownText;

    public GameObject rewardGroup;
    public Text rewardCount;
    public Image callToActionImage;

    public GameObject countdownGroup;

    public GameObject rankGroup;
    public GameObject readyToPlayGroup;

    public RectTransform itemIconFrame;
    public GameObject lootIconPrefab;
    /// <summary>
    /// Created from the prefab on the first SetReward that needs it and reused by later calls.
    /// </summary>
    protected LootIcon lootIcon;

    public Sprite campaignTrophySprite;
    public Sprite challengeTrophySprite;
    public Sprite relayTrophySprite;

    public Sprite cityEndlessTrophySprite;
    public Sprite forestEndlessTrophySprite;
    public Sprite industrialEndlessTrophySprite;

    public string levelKey;
    public EventManager.DisplayEvent evt;
    public LeaderboardManager.LeaderboardType type = LeaderboardManager.LeaderboardType.INVALID;
    /// <summary>
    /// Zero or below shows the ready-to-play group instead of the rank.
    /// </summary>
    public int rank = -1;

    public void Init(LeaderboardManager.LeaderboardType _type, string _levelKey, EventManager.DisplayEvent _evt = null, int _rank = -1)
    {
        type = _type;
        levelKey = _levelKey;
        evt = _evt;
        rank = _rank;

        SetModeArt(type, levelKey);

        SetRank(type, levelKey, evt);

        SetReward(type);
    }

    /// <summary>
    /// Looks up the rank-1 tier with an entry count of 100000 and takes the first pair the rewards
    /// enumeration yields as item ID and amount. When no tier or no item is found, the reward group
    /// is hidden.
    /// </summary>
    protected void SetReward(LeaderboardManager.LeaderboardType type)
    {
        int lootId = -1;
        int amount = -1;
        LeaderboardManager.LeaderboardRewardRank rewardsRank = LeaderboardManager.GetLeaderboardRewardsForRank(type, 1, 100000);
        if (rewardsRank != null)
        {
            foreach (KeyValuePair<int, int> pair in rewardsRank.rewards)
            {
                lootId = pair.Key;
                amount = pair.Value;
                break;
            }
        }

        LootItem loot = LootItem.GetItemById(lootId);

        if (loot != null)
        {
            // The group is shown only if an icon already exists or can be made from the prefab.
            rewardGroup.SetActive(lootIcon != null || lootIconPrefab != null);

            if (lootIcon != null)
            {
                lootIcon.Init(loot, itemIconFrame);
            }
            else if (lootIconPrefab != null)
            {
                GameObject lootIconInst = (GameObject)Instantiate(lootIconPrefab);

                lootIcon = lootIconInst.GetComponent<LootIcon>();

                lootIcon.Init(loot, itemIconFrame);
            }

            // Shown as "x" plus the amount, e.g. 250 becomes "x250".
            rewardCount.text = "x" + amount;
        }
        else
        {
            rewardGroup.SetActive(false);
        }
    }

    /// <summary>
    /// Hides the countdown first, then shows it by type: relay always, daily challenge and endless
    /// only while evt is inside its time window, campaign never. Then the rank text is set from the
    /// rank field, not a parameter, and one of the rank and ready-to-play groups is shown.
    /// </summary>
    protected void SetRank(LeaderboardManager.LeaderboardType type, string levelKey, EventManager.DisplayEvent evt)
    {
        countdownGroup.SetActive(false);
        switch (type)
        {
            case LeaderboardManager.LeaderboardType.CAMPAIGN:
                {
                }
                break;
            case LeaderboardManager.LeaderboardType.DAILY_CHALLENGE:
                {
                    if (evt.IsInTimeWindow())
                    {
                        countdownText.text = StringUtils.ToTimeString(evt.TimeTillEnding());
                        countdownGroup.SetActive(true);
                    }
                }
                break;
            case LeaderboardManager.LeaderboardType.RELAY:
                {
                    System.TimeSpan timeLeft = AccountManager.GetNextIntervalStartTime(System.DateTime.UtcNow, System.TimeSpan.FromDays(1)) - System.DateTime.UtcNow;
                    countdownText.text = StringUtils.ToTimeString(timeLeft);
                    countdownGroup.SetActive(true);
                }
                break;
            case LeaderboardManager.LeaderboardType.ENDLESS:
                {
                    if (evt.IsInTimeWindow())
                    {
                        countdownText.text = StringUtils.ToTimeString(evt.TimeTillEnding());
                        countdownGroup.SetActive(true);
                    }
                }
                break;
        }

        // The text is set even for an unranked row, but its group is hidden below.
        playerRankText.text = rank.ToString();

        if (rank > 0)
        {
            rankGroup.SetActive(true);
            readyToPlayGroup.SetActive(false);
        }
        else
        {
            rankGroup.SetActive(false);
            readyToPlayGroup.SetActive(true);
        }
    }

    /// <summary>
    /// Campaign, daily challenge and relay have fixed sprites. Endless chooses by zone name,
    /// lowercased so "Forest" also matches: forest, industrial, and city for any other name.
    /// Without level details or a zone the sprite is left unchanged.
    /// </summary>
    protected void SetModeArt(LeaderboardManager.LeaderboardType type, string levelKey)
    {
        LevelDetails levelDetails = LevelLoader.GetLevelDetailsByKey(levelKey, AccountManager.LevelDifficulty.MAX_DIFF);
        switch (type)
        {
            case LeaderboardManager.LeaderboardType.CAMPAIGN:
                {
                    trophyImage.sprite = campaignTrophySprite;
                }
                break;
            case LeaderboardManager.LeaderboardType.DAILY_CHALLENGE:
                {
                    trophyImage.sprite = challengeTrophySprite;
                }
                break;
            case LeaderboardManager.LeaderboardType.RELAY:
                {
                    trophyImage.sprite = relayTrophySprite;
                }
                break;
            case LeaderboardManager.LeaderboardType.ENDLESS:
                {
                    if (levelDetails != null)
                    {
                        LevelLoader.ZoneDetails zoneDetails = LevelLoader.GetZoneDetailsFromLevel(levelDetails);

                        if (zoneDetails != null)
                        {
                            if (zoneDetails.name.ToLower() == "forest")
                            {
                                trophyImage.sprite = forestEndlessTrophySprite;
                            }
                            else if(zoneDetails.name.ToLower() == "industrial")
                            {
                                trophyImage.sprite = industrialEndlessTrophySprite;
                            }
                            else
                            {
                                trophyImage.sprite = cityEndlessTrophySprite;
                            }
                        }
                    }
                }
                break;
        }

        titleText.text = GetLeaderboardModeTitle(type, levelKey);
    }

    /// <summary>
    /// Returns a localized title; the second argument where given is the fallback text. Endless
    /// picks by zone name, or the generic endless key when no level details exist. Endless with
    /// details but no zone, and any other type, return "--".
    /// </summary>
    static public string GetLeaderboardModeTitle(LeaderboardManager.LeaderboardType type, string levelKey)
    {
        LevelDetails levelDetails = LevelLoader.GetLevelDetailsByKey(levelKey, AccountManager.LevelDifficulty.MAX_DIFF);
        switch (type)
        {
            case LeaderboardManager.LeaderboardType.CAMPAIGN:
                {
                    return LocalizationManager.Instance.GetLocalizedString("global_user_list");
                }
            case LeaderboardManager.LeaderboardType.DAILY_CHALLENGE:
                {
                    return LocalizationManager.Instance.GetLocalizedString("key_daily_challenges");
                }
            case LeaderboardManager.LeaderboardType.RELAY:
                {
                    return LocalizationManager.Instance.GetLocalizedString("auto_key_relay");
                }
            case LeaderboardManager.LeaderboardType.ENDLESS:
                {
                    if (levelDetails != null)
                    {
                        LevelLoader.ZoneDetails zoneDetails = LevelLoader.GetZoneDetailsFromLevel(levelDetails);

                        if (zoneDetails != null)
                        {
                            if (zoneDetails.name.ToLower() == "forest")
                            {
                                return LocalizationManager.Instance.GetLocalizedString("key_forest_endless", "Forest Endless");
                            }
                            else if (zoneDetails.name.ToLower() == "industrial")
                            {
                                return LocalizationManager.Instance.GetLocalizedString("key_industrial_endless", "Industrial Endless");
                            }
                            else
                            {
                                return LocalizationManager.Instance.GetLocalizedString("key_city_endless", "City Endless");
                            }
                        }
                    }
                    else
                    {
                        return LocalizationManager.Instance.GetLocalizedString("key_endless");
                    }
                }
                break;
        }

        return "--";
    }

    /// <summary>
    /// Refreshes the countdown and rank groups every frame before the base update.
    /// </summary>
    protected override void Update()
    {
        SetRank(type, levelKey, evt);

        base.Update();
    }

    public void OnPanelClick()
    {
        Selected();
    }
}
