/*
 * One parsed reward row: leaderboard name, raw rank text, and reward amounts keyed by reward key.
 */
using System.Collections.Generic;

public class LeaderboardRewardRecord
{
	public string leaderboard;

	public string rank;

	public Dictionary<int, int> rewards = new Dictionary<int, int>();

	public LeaderboardRewardRecord()
	{
	}
}
