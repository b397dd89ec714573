using System;

public static class StringUtils
{
	/// <summary>
	/// Countdown text: "hh:mm:ss", with "Nd " in front when a day or more remains. A negative span
	/// shows as zero.
	/// </summary>
	public static string ToTimeString(this TimeSpan span)
	{
		if (span < TimeSpan.Zero) {
			span = TimeSpan.Zero;
		}
		string time = string.Format("{0:00}:{1:00}:{2:00}", span.Hours, span.Minutes, span.Seconds);
		if (span.Days > 0) {
			return span.Days + "d " + time;
		}
		return time;
	}

	// 1 -> "1st", 2 -> "2nd", 3 -> "3rd", 11..13 -> "11th".."13th", 22 -> "22nd".
	public static string ToOrdinal(int number)
	{
		int lastTwo = Math.Abs(number) % 100;
		if (lastTwo >= 11 && lastTwo <= 13) {
			return number + "th";
		}
		switch (Math.Abs(number) % 10) {
		case 1: return number + "st";
		case 2: return number + "nd";
		case 3: return number + "rd";
		}
		return number + "th";
	}
}
