/*
 * Writes the current wave time and the total arena time as compact durations on two lines of a
 * single Text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EndOfArenaWaveStats : MonoBehaviour
{
	public Text leftSideText;

	public void ShowStats()
	{
		leftSideText.text = string.Format("{0}\n{1}", Formatting.FormatSecondsToDuration(Arena.WaveTime, Formatting.DurationFormat.Compact, false, true), Formatting.FormatSecondsToDuration(Arena.TotalTime, Formatting.DurationFormat.Compact, false, true));
	}
}
