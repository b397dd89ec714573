/*
 * Parses the leaderboard reward CSV into one LeaderboardRewardRecord per data row. Process skips
 * the first row as a header and reads the leaderboard name and rank text from the first two
 * columns. ParseStringArray expands the third column into the record's reward dictionary.
 */
using System.Collections.Generic;

public class LeaderboardRewardReader : CsvReader
{
	private const int LEADERBOARD_COL = 0;

	private const int RANK_COL = 1;

	private const int REWARDS_COL = 2;

	private const int MESSAGE_COL = 3;

	public LeaderboardRewardReader(string fileAsText) : base(fileAsText)
	{
	}

	public List<KeyValuePair<int, int>> ParseStringArray(string strArr)
	{
		List<KeyValuePair<int, int>> rewards = new List<KeyValuePair<int, int>>();
		string[] pairs = strArr.Split(new char[]
		{
			'|'
		});
		for (int i = 0; i < pairs.Length; i++)
		{
			string pair = pairs[i];
			string[] keyAndAmount = pair.Split(new char[]
			{
				':'
			});
			// Pairs are '|'-separated key:amount, and the amount defaults to 1 when absent:
			// "5:100|7" gives (5,100) and (7,1). Non-numeric parts make int.Parse throw.
			rewards.Add(new KeyValuePair<int, int>(int.Parse(keyAndAmount[0]), (keyAndAmount.Length != 2) ? 1 : int.Parse(keyAndAmount[1])));
		}
		return rewards;
	}

	public List<LeaderboardRewardRecord> Process()
	{
		List<LeaderboardRewardRecord> records = new List<LeaderboardRewardRecord>();
		int rowIndex = 0;
		while (!base.EOF)
		{
			string[] row = base.ReadRow();
			if (rowIndex != 0)
			{
				if (row != null && row.Length >= 1)
				{
					LeaderboardRewardRecord leaderboardRewardRecord = new LeaderboardRewardRecord();
					leaderboardRewardRecord.leaderboard = row[0];
					leaderboardRewardRecord.rank = row[1];
					List<KeyValuePair<int, int>> rewards = this.ParseStringArray(row[2]);
					foreach (KeyValuePair<int, int> reward in rewards)
					{
						// Assigning by index means a repeated key keeps its last amount.
						leaderboardRewardRecord.rewards[reward.Key] = reward.Value;
					}
					records.Add(leaderboardRewardRecord);
				}
			}
			rowIndex++;
		}
		return records;
	}
}
