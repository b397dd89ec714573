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

	/// <summary>
	/// Parses "key:amount" pairs separated by '|'. A missing amount defaults to 1, so "101:5|102"
	/// gives (101,5),(102,1). A non-numeric key or amount makes int.Parse throw.
	/// </summary>
	public List<KeyValuePair<int, int>> ParseStringArray(string strArr)
	{
		List<KeyValuePair<int, int>> list = new List<KeyValuePair<int, int>>();
		string[] array = strArr.Split(new char[]
		{
			'|'
		});
		string[] array2 = array;
		for (int i = 0; i < array2.Length; i++)
		{
			string text = array2[i];
			string[] array3 = text.Split(new char[]
			{
				':'
			});
			list.Add(new KeyValuePair<int, int>(int.Parse(array3[0]), (array3.Length != 2) ? 1 : int.Parse(array3[1])));
		}
		return list;
	}

	public List<LeaderboardRewardRecord> Process()
	{
		List<LeaderboardRewardRecord> list = new List<LeaderboardRewardRecord>();
		int num = 0;
		while (!base.EOF)
		{
			string[] array = base.ReadRow();
			// Row 0 is the header row and is skipped.
			if (num != 0)
			{
				if (array != null && array.Length >= 1)
				{
					LeaderboardRewardRecord leaderboardRewardRecord = new LeaderboardRewardRecord();
					leaderboardRewardRecord.leaderboard = array[0];
					leaderboardRewardRecord.rank = array[1];
					List<KeyValuePair<int, int>> list2 = this.ParseStringArray(array[2]);
					foreach (KeyValuePair<int, int> current in list2)
					{
						// When a key repeats in one row, the later amount wins.
						leaderboardRewardRecord.rewards[current.Key] = current.Value;
					}
					list.Add(leaderboardRewardRecord);
				}
			}
			num++;
		}
		return list;
	}
}
