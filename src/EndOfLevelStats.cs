/*
 * Fills the end-of-level panel: translated TIME and KILLS labels in one Text, with their values
 * line by line in another.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EndOfLevelStats : MonoBehaviour
{
	public Text leftSideText;

	public Text leftSideValuesText;

	public void ShowStats(float levelTime = -1f)
	{
		// Any negative value, including the default -1, means the time spent in combat is used
		// instead.
		if (levelTime < 0f)
		{
			levelTime = GameManager.LevelTimeInCombat;
		}
		string arg = Formatting.FormatSecondsToDuration(levelTime, Formatting.DurationFormat.Compact, false, true);
		string arg2;
		// Kills show as "killed / total" only when a LevelProgression exists and the mode is not
		// endless arena; otherwise only the kill count is shown.
		if (Object.FindObjectOfType<LevelProgression>() != null && !GameManager.IsEndlessArena)
		{
			arg2 = $"{CharacterManager.EnemiesKilled} / {LevelProgression.TotalEnemies}";
		}
		else
		{
			arg2 = $"{CharacterManager.EnemiesKilled}";
		}
		leftSideText.text = LocalisationManager.Translate("TIME") + ":\n" + LocalisationManager.Translate("KILLS") + ":";
		leftSideValuesText.text = $"{arg}\n{arg2}";
	}
}
