/*
 * Fills one reward-tier row: a rank label, an indicator for the user's own tier, and an inventory
 * list of the tier's rewards. Each part is skipped when its reference is not assigned.
 */
using UnityEngine.UI;
using UnityEngine;

public class LeaderboardRewardsListItem : ListItemBase
{
    public Text rankText;
    public GameObject userRankIndicator;
    public InventoryList rewardList;

    public void Init(LeaderboardManager.LeaderboardRewardRank rank, bool isUserRank)
    {
        if (rankText != null)
        {
            // A rankPercent of -1 means the tier is defined by ranks. Otherwise the label is a
            // percentage, such as "Top 10%".
            if(rank.rankPercent != -1)
            {
                rankText.text = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("key_top_percent","Top {0}%", rank.rankPercent.ToString());
            }
            else if (rank.rankMin != rank.rankMax)
            {
                // A range shows both ends as ordinals joined by " - ". Equal ends fall through to
                // a single ordinal.
                rankText.text = StringUtils.ToOrdinal(rank.rankMin) + " - " + StringUtils.ToOrdinal(rank.rankMax);
            }
            else
            {
                rankText.text = StringUtils.ToOrdinal(rank.rankMin);
            }
        }
        if (userRankIndicator != null)
        {
            userRankIndicator.SetActive(isUserRank);
        }
        if (rewardList != null)
        {
            rewardList.UpdateList(rank.rewards, EquipSlot.NONE, false, false);
        }
    }
}
