/*
 * Fills one leaderboard row; Set treats time as milliseconds, so 65000 is formatted as 65 seconds
 * in compact form.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardEntryUI : MonoBehaviour
{
	public Text textNumber;
	public Text textName;
	public Text textTime;

	/// <summary>
	/// Set the information to display for this leaderboard entry
	/// </summary>
	public void Set(int rank, string name, int time)
	{
		textNumber.text = rank.ToString();
		textName.text = name;
		textTime.text = Formatting.FormatSecondsToDuration(time * 0.001f, Formatting.DurationFormat.Compact, false, true, true);
	}

	public void SetColour(Color colour)
	{
		textNumber.color = colour;
		textName.color = colour;
		textTime.color = colour;
	}
}
