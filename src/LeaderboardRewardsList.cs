/*
 * Holds the reward tiers for one leaderboard type and marks the tier that contains the user's
 * rank. UpdateList asks LeaderboardManager for the user's tier and for all tiers of the type. It
 * keeps only tiers whose rewards include filterItemdID, or all tiers when that is negative, then
 * calls the base UpdateList. InitListEntry hands each row its tier and a flag saying whether it is
 * the user's tier.
 */
using System.Collections.Generic;
using UnityEngine;

public class LeaderboardRewardsList : ListBase
{
    private LeaderboardManager.LeaderboardRewardRank userRewardRank;
    private List<LeaderboardManager.LeaderboardRewardRank> leaderboardRewardRanks = new List<LeaderboardManager.LeaderboardRewardRank>();
    /// <summary>
    /// The entry count is the filtered tier count, not the full tier list.
    /// </summary>
    public override int ListEntryCount { get { return leaderboardRewardRanks.Count; } }

    public void UpdateList(LeaderboardManager.LeaderboardType leaderboardType, int userRank, int leaderboardEntryCount, int filterItemdID = -1)
    {
        userRewardRank = LeaderboardManager.GetLeaderboardRewardsForRank(leaderboardType, userRank, leaderboardEntryCount);
        List<LeaderboardManager.LeaderboardRewardRank> ranks = LeaderboardManager.GetLeaderboardRewardsList(leaderboardType);
        // Clearing first lets repeated calls replace, rather than append to, the previous tiers.
        leaderboardRewardRanks.Clear();
        for (int i = 0; i < ranks.Count; i++)
        {
            LeaderboardManager.LeaderboardRewardRank rank = ranks[i];
            if (filterItemdID < 0 || rank.rewards.ContainsKey(filterItemdID))
            {
                leaderboardRewardRanks.Add(rank);
            }
        }
        UpdateList();
    }

    protected override void InitListEntry(ListItemBase listEntry, int index)
    {
        // Each row is flagged when its tier equals the one GetLeaderboardRewardsForRank returned
        // for the user.
        base.InitListEntry(listEntry, index);
        (listEntry as LeaderboardRewardsListItem).Init(leaderboardRewardRanks[index], leaderboardRewardRanks[index] == userRewardRank);
    }
}
