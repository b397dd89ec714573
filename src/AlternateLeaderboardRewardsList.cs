using System.Collections.Generic;

/// <summary>
/// Reward tiers of a leaderboard given as a list (LeaderboardRewardsList looks them up itself).
/// The tier that holds the user's rank is marked.
/// </summary>
public class AlternateLeaderboardRewardsList : ListBase
{
	private LeaderboardManager.LeaderboardRewardRank userRewardRank;
	private List<LeaderboardManager.LeaderboardRewardRank> leaderboardRewardRanks = new List<LeaderboardManager.LeaderboardRewardRank>();

	public override int ListEntryCount { get { return leaderboardRewardRanks.Count; } }

	public void UpdateList(List<LeaderboardManager.LeaderboardRewardRank> ranks, LeaderboardManager.LeaderboardType leaderboardType, int userRank, int leaderboardEntryCount)
	{
		Init();
		userRewardRank = LeaderboardManager.GetLeaderboardRewardsForRank(leaderboardType, userRank, leaderboardEntryCount);
		leaderboardRewardRanks = ranks != null ? new List<LeaderboardManager.LeaderboardRewardRank>(ranks) : new List<LeaderboardManager.LeaderboardRewardRank>();
		UpdateList();
	}

	protected override void InitListEntry(ListItemBase listEntry, int index)
	{
		base.InitListEntry(listEntry, index);
		(listEntry as LeaderboardRewardsListItem).Init(leaderboardRewardRanks[index], leaderboardRewardRanks[index] == userRewardRank);
	}
}
