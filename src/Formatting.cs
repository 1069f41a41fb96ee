/*
 * Formats durations given in seconds as text, either spelled out or colon-separated, starting from
 * the largest non-zero unit. It also converts positive integers below 3999 to Roman numerals by
 * greedy subtraction.
 */
using System;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

public class Formatting
{
	/// <summary>
	/// Clear produces text like 1h 2m 5s 400ms; Compact produces 01:02:05.400.
	/// </summary>
	public enum DurationFormat
	{
		Clear,
		Compact
	}

	private const float SecondsInMinute = 60;
	private const float SecondsInHour = SecondsInMinute * 60;
	private const float SecondsInDay = SecondsInHour * 24;

	/// <summary>
	/// Reciprocals, so the splitting below multiplies instead of dividing.
	/// </summary>
	private const float SecondsToDays = 1.0f / SecondsInDay;
	private const float SecondsToHours = 1.0f / SecondsInHour;
	private const float SecondsToMinutes = 1.0f / SecondsInMinute;

	const string DurationFormatClear_Days = "{0}d {1}h {2}m {3}s {4}ms";
	const string DurationFormatClear_Hours = "{0}h {1}m {2}s {3}ms";
	const string DurationFormatClear_Minutes = "{0}m {1}s {2}ms";
	const string DurationFormatClear_Seconds = "{0}s {1}ms";

	const string DurationFormatCompact_Days = "{0}:{1}:{2}:{3}.{4}";
	const string DurationFormatCompact_Hours = "{0}:{1}:{2}.{3}";
	const string DurationFormatCompact_Minutes = "{0}:{1}.{2}";
	const string DurationFormatCompact_Seconds = "{0}.{1}";

	/// <summary>
	/// Peels off each unit in turn by flooring and subtracting. Example: 3725.4 s gives 0 days, 1
	/// hour (125.4 left), 2 minutes (5.4 left), 5 seconds and 400 ms.
	/// </summary>
	public static string FormatSecondsToDuration(float secondsDuration, DurationFormat format = DurationFormat.Clear, bool includeDays = true, bool skipEmptyLargeValues = true, bool skipLeadingZeros = false)
	{
		int days = 0;
		if (includeDays)
		{
			// Without includeDays the hours are not capped at 24, so 90000 s gives 25 hours.
			days = (int)Mathf.Floor(secondsDuration * SecondsToDays);
			secondsDuration -= days * SecondsInDay;
		}

		int hours = (int)Mathf.Floor(secondsDuration * SecondsToHours);
		secondsDuration -= hours * SecondsInHour;

		int minutes = (int)Mathf.Floor(secondsDuration * SecondsToMinutes);
		secondsDuration -= minutes * SecondsInMinute;

		int seconds = (int)Mathf.Floor(secondsDuration);
		secondsDuration -= seconds;

		// The fraction is rounded rather than floored, so a 0.4 stored slightly low still gives
		// 400; a fraction of 0.9995 or more rounds to 1000.
		int milliseconds = Mathf.RoundToInt(secondsDuration * 1000);

		string dayString = days.ToString();
		string hourString = hours.ToString();
		if (!skipLeadingZeros && format == DurationFormat.Compact && hourString.Length < 2)
			hourString = "0" + hourString;

		string minuteString = minutes.ToString();
		if (!skipLeadingZeros && format == DurationFormat.Compact && minuteString.Length < 2)
			minuteString = "0" + minuteString;

		string secondString = seconds.ToString();
		// In Compact, seconds are padded even when skipLeadingZeros is set, and milliseconds are
		// padded to three digits, so 5 ms prints as 005.
		if (format == DurationFormat.Compact && secondString.Length < 2)
			secondString = "0" + secondString;

		string mSecondString = milliseconds.ToString();
		if (format == DurationFormat.Compact && mSecondString.Length < 3)
			mSecondString = mSecondString.PadLeft(3, '0');

		string value;
		// With skipEmptyLargeValues false the full day layout is always used. Otherwise the
		// largest non-zero unit picks the layout, so zero seconds prints as 0s 0ms.
		if (days > 0 || !skipEmptyLargeValues)
		{
			if (format == DurationFormat.Clear)
				value = string.Format("{0}d {1}h {2}m {3}s {4}ms", dayString, hourString, minuteString, secondString, mSecondString);
			else
				value = string.Format("{0}:{1}:{2}:{3}.{4}", dayString, hourString, minuteString, secondString, mSecondString);
		}
		else if (hours > 0)
		{
			if (format == DurationFormat.Clear)
				value = string.Format("{0}h {1}m {2}s {3}ms", hourString, minuteString, secondString, mSecondString);
			else
				value = string.Format("{0}:{1}:{2}.{3}", hourString, minuteString, secondString, mSecondString);
		}
		else if (minutes > 0)
		{
			if (format == DurationFormat.Clear)
				value = string.Format("{0}m {1}s {2}ms", minuteString, secondString, mSecondString);
			else
				value = string.Format("{0}:{1}.{2}", minuteString, secondString, mSecondString);
		}
		else
		{
			if (format == DurationFormat.Clear)
				value = string.Format("{0}s {1}ms", secondString, mSecondString);
			else
				value = string.Format("{0}.{1}", secondString, mSecondString);
		}

		return value;
	}

	const char Roman1000 = 'M';
	const string Roman900 = "CM";
	const char Roman500 = 'D';
	const string Roman400 = "CD";
	const char Roman100 = 'C';
	const string Roman90 = "XC";
	const char Roman50 = 'L';
	const string Roman40 = "XL";
	const char Roman10 = 'X';
	const string Roman9 = "IX";
	const char Roman5 = 'V';
	const string Roman4 = "IV";
	const char Roman1 = 'I';
	public static string ToRomanNumeral(int number)
	{
		// For 3999 or more only the warning is logged; the loop condition then fails immediately
		// and an empty string is returned, just as for zero or negative input.
		if (number >= 3999)
			Debug.LogWarning("Number must be below 3999 for Roman Number conversion");

		StringBuilder builder = new StringBuilder();

		while (number >= 1 && number < 3999)
		{
			// Each subtractive pair is checked between its two neighbours, so 1994 yields M, CM,
			// XC, IV, giving MCMXCIV.
			if (number >= 1000)
			{
				builder.Append(Roman1000);
				number -= 1000;
			}
			else if (number >= 900)
			{
				builder.Append(Roman900);
				number -= 900;
			}
			else if (number >= 500)
			{
				builder.Append(Roman500);
				number -= 500;
			}
			else if (number >= 400)
			{
				builder.Append(Roman400);
				number -= 400;
			}
			else if (number >= 100)
			{
				builder.Append(Roman100);
				number -= 100;
			}
			else if (number >= 90)
			{
				builder.Append(Roman90);
				number -= 90;
			}
			else if (number >= 50)
			{
				builder.Append(Roman50);
				number -= 50;
			}
			else if (number >= 40)
			{
				builder.Append(Roman40);
				number -= 40;
			}
			else if (number >= 10)
			{
				builder.Append(Roman10);
				number -= 10;
			}
			else if (number >= 9)
			{
				builder.Append(Roman9);
				number -= 9;
			}
			else if (number >= 5)
			{
				builder.Append(Roman5);
				number -= 5;
			}
			else if (number >= 4)
			{
				builder.Append(Roman4);
				number -= 4;
			}
			else if (number >= 1)
			{
				builder.Append(Roman1);
				number -= 1;
			}
		}

		return builder.ToString();
	}
}
