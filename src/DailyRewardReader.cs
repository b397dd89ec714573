/*
 * Parses a daily reward CSV into records holding an item ID, a quantity, a month-of-year index and
 * a day-of-month index, kept in file order. The first row is skipped as the header.
 */
using System.Collections.Generic;
using UnityEngine;

public class DailyRewardRecord
{
	public int itemID;
	public int quantity;
	public int monthOfYearIndex;
	public int dayOfMonthIndex;
}

public class DailyRewardReader : CsvReader
{
	private const int ITEMID_COL = 0;
	private const int QUANTITY_COL = 1;
	private const int MONTH_OF_YEAR_COL = 2;
	private const int DAY_OF_MONTH_COL = 3;
	
	public DailyRewardReader(string fileAsText) : base(fileAsText)
	{
	}
	
	public List<DailyRewardRecord> Process()
	{
		List<DailyRewardRecord> loadingList = new List<DailyRewardRecord>();

		int currentLine = 0;
		for (; !EOF; ++currentLine)
		{
			string[] row = ReadRow();
			
			if (0 == currentLine) // ignore the row defining headers
				continue;

			// A row with fewer than four columns or a non-integer cell throws, since nothing here
			// is caught.
			if (row != null && row.Length >= 1)
			{
				DailyRewardRecord dr = new DailyRewardRecord();
				dr.itemID = int.Parse(row[ITEMID_COL]);
				dr.quantity = int.Parse(row[QUANTITY_COL]);
				dr.monthOfYearIndex = int.Parse (row[MONTH_OF_YEAR_COL]);
				dr.dayOfMonthIndex = int.Parse (row[DAY_OF_MONTH_COL]);
				
				loadingList.Add(dr);
			}
		}

		return loadingList;
	}
};
