/*
 * Holds the global difficulty mode as two opposite flags, plus the standard and challenge tuning
 * values for enemies. SetMode keeps StandardMode and ChallengeMode opposite and copies the
 * matching attack-timing set into Enemy's static timings. Move speed is not copied; callers read
 * it through GetStandardMaxSpeedForMode. Enemy's timings change only when SetMode runs, not from
 * the default field values here.
 */
using UnityEngine;

[Beebyte.Obfuscator.Skip]
public class DifficultyManager 
{
	public static bool StandardMode = true;
	public static bool ChallengeMode = false;
	public static bool ChallengeModeChosen = false;
	
	public static float StandardEnemyMoveSpeed = 4.0f;
	public static float StandardMinTimeBetweenAttacks = 0.4f;
	public static float StandardMaxTimeBetweenAttacks = 2.8f;
	/// <summary>
	/// Angry ranges are shorter than the calm ones: standard angry is 0.1 to 2.0 against calm 0.4
	/// to 2.8, and challenge narrows both to 0.07 to 1.2 and 0.32 to 2.3.
	/// </summary>
	public static float StandardMinTimeBetweenAttacksAngry = 0.1f;
	public static float StandardMaxTimeBetweenAttacksAngry = 2.0f;

	public static float ChallengeEnemyMoveSpeed = 5.5f;
	public static float ChallengeMinTimeBetweenAttacks = 0.32f;
	public static float ChallengeMaxTimeBetweenAttacks = 2.3f;
	public static float ChallengeMinTimeBetweenAttacksAngry = 0.07f;
	public static float ChallengeMaxTimeBetweenAttacksAngry = 1.2f;
	
	public static int GetMode()
	{
		// Encodes the mode as 0 for standard and 1 for challenge, based on StandardMode alone.
		return StandardMode ? 0 : 1;
	}

	public static void SetMode(bool challenge)
	{
		ChallengeMode = challenge;
		StandardMode = !challenge;

		if (StandardMode)
		{
			Enemy.MinTimeBetweenAttacks = StandardMinTimeBetweenAttacks;
			Enemy.MaxTimeBetweenAttacks = StandardMaxTimeBetweenAttacks;
			Enemy.MinTimeBetweenAttacksAngry = StandardMinTimeBetweenAttacksAngry;
			Enemy.MaxTimeBetweenAttacksAngry = StandardMaxTimeBetweenAttacksAngry;
		}
		else
		{
			Enemy.MinTimeBetweenAttacks = ChallengeMinTimeBetweenAttacks;
			Enemy.MaxTimeBetweenAttacks = ChallengeMaxTimeBetweenAttacks;
			Enemy.MinTimeBetweenAttacksAngry = ChallengeMinTimeBetweenAttacksAngry;
			Enemy.MaxTimeBetweenAttacksAngry = ChallengeMaxTimeBetweenAttacksAngry;
		}
	}

	public static float GetStandardMaxSpeedForMode()
	{
		// Returns 4.0 in standard mode and 5.5 in challenge mode, following the last SetMode call.
		return StandardMode ? StandardEnemyMoveSpeed : ChallengeEnemyMoveSpeed;
	}
}
