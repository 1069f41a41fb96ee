using System;
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Stats
{
	/// <summary>
	/// Registers every stat before use. The names must match those built by the name getters below,
	/// or reads and writes miss their stat.
	/// </summary>
	public static void AddStats()
	{
		StatsManager.AddStat("FirstRunRevision", StatsManager.Stat.Type.Int);
		StatsManager.AddStat("LastRunRevision", StatsManager.Stat.Type.Int);
		StatsManager.AddStat("BikerBar-Challenge-Time", StatsManager.Stat.Type.Int);
		StatsManager.AddStat("Disco-Challenge-Time", StatsManager.Stat.Type.Int);
		StatsManager.AddStat("Prison-Challenge-Time", StatsManager.Stat.Type.Int);
		StatsManager.AddStat("PirateCove-Challenge-Time", StatsManager.Stat.Type.Int);
		StatsManager.AddStat("Saloon-Challenge-Time", StatsManager.Stat.Type.Int);
		StatsManager.AddStat("Kills", StatsManager.Stat.Type.Int);
		StatsManager.AddStat("Deaths", StatsManager.Stat.Type.Int);
		StatsManager.AddStat("Shockwaves", StatsManager.Stat.Type.Int);
		StatsManager.AddStat("Berserks", StatsManager.Stat.Type.Int);
		StatsManager.AddStat("Smite", StatsManager.Stat.Type.Int);
		StatsManager.AddStat(Stats.EndlessArenaTime, StatsManager.Stat.Type.Int);
		// Challenge numbers are 1-based, so this registers "Challenge-1" to "Challenge-25" and
		// "ChallengeProgress-1" to "ChallengeProgress-25".
		int i = 0;
		while (i < 25)
		{
			StatsManager.AddStat(Stats.GetStatNameForChallengeTime(i + 1), StatsManager.Stat.Type.Int);
			StatsManager.AddStat(Stats.GetStatNameForChallengeProgress(i + 1), StatsManager.Stat.Type.Int);
			i++;
		}
	}

	public static bool IsLevelIndexALeaderboardLevel(int levelIndex)
	{
		// Index 4 is deliberately not a leaderboard level, and neither is any index above 5.
		return levelIndex == 0 || levelIndex == 1 || levelIndex == 2 || levelIndex == 3 || levelIndex == 5;
	}

	public static float GetTimeStatForLevel(int levelIndex)
	{
		// -1 is returned for an invalid index, so callers can tell it apart from a 0 meaning no
		// recorded time.
		float result = -1f;
		if (Stats.IsLevelIndexALeaderboardLevel(levelIndex))
		{
			string statNameForLevelTime = Stats.GetStatNameForLevelTime(levelIndex);
			if (!string.IsNullOrEmpty(statNameForLevelTime))
			{
				// Times are stored as integer milliseconds, so 83450 becomes 83.45 seconds.
				result = StatsManager.GetStatInt(statNameForLevelTime) * 0.001f;
			}
			else
			{
				result = 0f;
			}
		}
		else
		{
			Debug.LogError("GetTimeStatForLevel: invalid levelIndex == " + levelIndex.ToString());
		}
		return result;
	}

	public static void SetTimeStatForLevelIfImproved(int levelIndex, float time)
	{
		// The cheating check comes first, so a flagged session writes no stat and uploads no
		// score.
		if (UAlyticsRec.Cheating(true))
		{
			return;
		}
		if (Stats.IsLevelIndexALeaderboardLevel(levelIndex))
		{
			string statNameForLevelTime = Stats.GetStatNameForLevelTime(levelIndex);
			if (!string.IsNullOrEmpty(statNameForLevelTime))
			{
				int statInt = StatsManager.GetStatInt(statNameForLevelTime);
				// 12.3456 seconds rounds to 12346 ms. Results of 0 or 1 ms are ignored as no real
				// run.
				int timeMs = Mathf.RoundToInt(time * 1000f);
				if (timeMs > 1)
				{
					// A stored value of 0 or less means no record yet. Otherwise a lower time
					// wins.
					if (statInt <= 0 || statInt > timeMs)
					{
						StatsManager.SetStat(statNameForLevelTime, timeMs);
					}
					// The score is uploaded on every valid run, not only when the local best
					// improves.
					Stats.SetLeaderboardScoreForLevel(levelIndex, timeMs);
				}
			}
			else
			{
				Debug.LogError("SetTimeStatForLevelIfImproved: null/empty level name");
			}
		}
		else
		{
			Debug.LogError("SetTimeStatForLevelIfImproved: invalid levelIndex == " + levelIndex.ToString());
		}
	}

	public static void SetTimeStatForChallengeIfImproved(int challengeNumber, float time)
	{
		if (UAlyticsRec.Cheating(true))
		{
			return;
		}
		if (challengeNumber > 0)
		{
			string statNameForChallengeTime = Stats.GetStatNameForChallengeTime(challengeNumber);
			int statInt = StatsManager.GetStatInt(statNameForChallengeTime);
			int timeMs = Mathf.RoundToInt(time * 1000f);
			if (timeMs > 1)
			{
				if (statInt <= 0 || statInt > timeMs)
				{
					StatsManager.SetStat(statNameForChallengeTime, timeMs);
				}
				Stats.SetLeaderboardScoreForChallenge(challengeNumber, timeMs);
			}
		}
		else
		{
			Debug.LogError("SetTimeStatForChallengeIfImproved: challengeNumber == 0");
		}
	}

	public static void SetTimeStatForEndlessArenaIfImproved(float time)
	{
		if (UAlyticsRec.Cheating(true))
		{
			return;
		}
		string statName = Stats.EndlessArenaTime;
		int statInt = StatsManager.GetStatInt(statName);
		int timeMs = Mathf.RoundToInt(time * 1000f);
		if (timeMs > 1)
		{
			// Unlike the level and challenge times, a longer endless-arena time counts as the
			// better one.
			if (statInt <= 0 || statInt < timeMs)
			{
				StatsManager.SetStat(statName, timeMs);
			}
			Stats.SetLeaderboardScoreForEndlessArena(timeMs);
		}
	}

	private static void SetTimeStatForChallenge(int challengeNumber, float time)
	{
		if (UAlyticsRec.Cheating(true))
		{
			return;
		}
		if (challengeNumber > 0)
		{
			string statName = Stats.GetStatNameForChallengeTime(challengeNumber);
			int timeMs = Mathf.RoundToInt(time * 1000f);
			// This overwrites the stored time unconditionally, even with a worse or zero value.
			StatsManager.SetStat(statName, timeMs);
		}
		else
		{
			Debug.LogError("SetTimeStatForChallenge: challengeNumber == 0");
		}
	}

	public static void SetProgressStatForChallengeIfImproved(int challengeNumber, int wavesCompleted)
	{
		if (UAlyticsRec.Cheating(true))
		{
			return;
		}
		if (challengeNumber > 0)
		{
			string statName = Stats.GetStatNameForChallengeProgress(challengeNumber);
			int statInt = StatsManager.GetStatInt(statName);
			// More waves completed is better. A stored value of 0 or less is always replaced.
			if (statInt <= 0 || wavesCompleted > statInt)
			{
				StatsManager.SetStat(statName, wavesCompleted);
			}
			// Only challenges 1 to 5 are also mirrored into local settings. Challenge 1 keeps the
			// default Arena1Progress key.
			if (challengeNumber < 6)
			{
				SettingsManager.SettingKeys settingKeys = SettingsManager.SettingKeys.Arena1Progress;
				if (challengeNumber == 2)
				{
					settingKeys = SettingsManager.SettingKeys.Arena2Progress;
				}
				else if (challengeNumber == 3)
				{
					settingKeys = SettingsManager.SettingKeys.Arena3Progress;
				}
				else if (challengeNumber == 4)
				{
					settingKeys = SettingsManager.SettingKeys.Arena4Progress;
				}
				else if (challengeNumber == 5)
				{
					settingKeys = SettingsManager.SettingKeys.Arena5Progress;
				}
				// A missing setting counts as 0 waves, so the first result is always saved.
				int savedWaves = (!SettingsManager.HasSetting(settingKeys)) ? 0 : SettingsManager.GetInt(settingKeys);
				if (savedWaves <= 0 || wavesCompleted > savedWaves)
				{
					SettingsManager.SaveSetting(settingKeys, wavesCompleted, false);
				}
			}
		}
		else
		{
			Debug.LogError("SetProgressStatForChallengeIfImproved: challengeNumber == 0");
		}
	}

	public static float GetTimeStatForChallenge(int challengeNumber)
	{
		float result = -1f;
		if (challengeNumber > 0)
		{
			result = StatsManager.GetStatInt(Stats.GetStatNameForChallengeTime(challengeNumber)) * 0.001f;
		}
		else
		{
			Debug.LogError("GetTimeStatForChallenge: challengeNumber == 0");
		}
		return result;
	}

	public static int GetProgressStatForChallenge(int challengeNumber)
	{
		int result = 0;
		if (challengeNumber > 0)
		{
			result = StatsManager.GetStatInt(Stats.GetStatNameForChallengeProgress(challengeNumber));
		}
		else
		{
			Debug.LogError("GetProgressStatForChallenge: challengeNumber == 0");
		}
		return result;
	}

	public static float GetTimeStatForEndlessArena()
	{
		SettingsManager.SettingKeys bestTimeEndlessArena = SettingsManager.SettingKeys.BestTimeEndlessArena;
		// This reads the local BestTimeEndlessArena setting rather than the endless-arena stat. A
		// missing setting yields 0 seconds.
		return ((!SettingsManager.HasSetting(bestTimeEndlessArena)) ? 0 : SettingsManager.GetInt(bestTimeEndlessArena)) * 0.001f;
	}

	public static bool HasCompletedArenaChallenge(int challengeNumber)
	{
		bool result = false;
		if (challengeNumber > 0)
		{
			// ChallengeWaves has five entries, so challengeNumber must be 1 to 5 here. A larger
			// value throws IndexOutOfRangeException.
			int minWavesToComplete = Stats.ChallengeWaves[challengeNumber - 1];
			int progressStatForChallenge = Stats.GetProgressStatForChallenge(challengeNumber);
			if (progressStatForChallenge >= minWavesToComplete)
			{
				result = true;
			}
		}
		return result;
	}

	protected static string GetStatNameForChallengeTime(int challengeNumber)
	{
		// Zero is only logged, and "Challenge-0" is still returned.
		if (challengeNumber == 0)
		{
			Debug.LogError("GetStatNameForChallengeTime: challengeNumber == 0");
		}
		return "Challenge-" + challengeNumber.ToString();
	}

	protected static string GetStatNameForChallengeProgress(int challengeNumber)
	{
		if (challengeNumber == 0)
		{
			Debug.LogError("GetStatNameForChallengeProgress: challengeNumber == 0");
		}
		return "ChallengeProgress-" + challengeNumber.ToString();
	}

	protected static string GetStatNameForLevelTime(int levelIndex)
	{
		// Null is returned for any index without a level-time stat; callers check with
		// IsNullOrEmpty.
		string result = null;
		if (levelIndex == 0)
		{
			result = "BikerBar-Challenge-Time";
		}
		else if (levelIndex == 1)
		{
			result = "Disco-Challenge-Time";
		}
		else if (levelIndex == 2)
		{
			result = "Prison-Challenge-Time";
		}
		else if (levelIndex == 3)
		{
			result = "PirateCove-Challenge-Time";
		}
		else if (levelIndex == 5)
		{
			result = "Saloon-Challenge-Time";
		}
		else
		{
			Debug.LogError("GetStatNameForLevelTime: invalid levelIndex == " + levelIndex.ToString());
		}
		return result;
	}

	public static void SetLeaderboardScoreForChallenge(int challengeNumber, int timeMS)
	{
		if (UAlyticsRec.Cheating(true))
		{
			return;
		}
		if (challengeNumber > 0)
		{
			// The upload completes asynchronously, and its callback only logs the outcome.
			StatsManager.UploadLeaderboardScore(Stats.GetLeaderboardNameForArenaChallenge(challengeNumber), timeMS, new StatsManager.LeaderboardJob.CompleteCallback(Stats.OnLeaderboardScoreUploaded));
		}
		else
		{
			Debug.LogError("SetLeaderboardScoreForChallenge: challengeNumber == 0");
		}
	}

	public static void SetLeaderboardScoreForEndlessArena(int timeMS)
	{
		if (UAlyticsRec.Cheating(true))
		{
			return;
		}
		StatsManager.UploadLeaderboardScore(Stats.GetLeaderboardNameForEndlessArena(), timeMS, new StatsManager.LeaderboardJob.CompleteCallback(Stats.OnLeaderboardScoreUploaded));
	}

	public static void SetLeaderboardScoreForLevel(int levelIndex, int timeMS)
	{
		if (UAlyticsRec.Cheating(true))
		{
			return;
		}
		if (Stats.IsLevelIndexALeaderboardLevel(levelIndex))
		{
			StatsManager.UploadLeaderboardScore(Stats.GetLeaderboardNameForLevel(levelIndex), timeMS, new StatsManager.LeaderboardJob.CompleteCallback(Stats.OnLeaderboardScoreUploaded));
		}
		else
		{
			Debug.LogError("SetLeaderboardScoreForLevel: invalid levelIndex == " + levelIndex.ToString());
		}
	}

	public static string GetLeaderboardNameForLevel(int levelIndex)
	{
		// Null is returned for non-leaderboard indexes, without logging.
		string result = null;
		if (levelIndex == 0)
		{
			result = Stats.LeaderboardBikerBarChallenge;
		}
		else if (levelIndex == 1)
		{
			result = Stats.LeaderboardDiscoChallenge;
		}
		else if (levelIndex == 2)
		{
			result = Stats.LeaderboardPrisonChallenge;
		}
		else if (levelIndex == 3)
		{
			result = Stats.LeaderboardPirateCoveChallenge;
		}
		else if (levelIndex == 5)
		{
			result = Stats.LeaderboardSaloonChallenge;
		}
		return result;
	}

	public static string GetLeaderboardNameForEndlessArena()
	{
		return Stats.LeaderboardEndlessArena;
	}

	public static string GetLeaderboardNameForArenaChallenge(int challengeNumber)
	{
		string result = null;
		if (challengeNumber == 0)
		{
			Debug.LogError("GetLeaderboardNameForArenaChallenge: challengeNumber == 0");
		}
		else
		{
			// Challenge 3, for example, maps to "3_ArenaChallenge-3".
			result = "3_ArenaChallenge-" + challengeNumber.ToString();
		}
		return result;
	}

	[SkipRename]
	private static void OnLeaderboardScoreUploaded(StatsManager.LeaderboardJob job, bool success)
	{
		// A failed upload is only logged; it is not retried.
		if (!success)
		{
			Debug.Log("Leaderboard score upload failed");
			return;
		}
		Debug.Log("Leaderboard score upload succeeded");
	}

	public const string FirstRunRevision = "FirstRunRevision";

	public const string LastRunRevision = "LastRunRevision";

	public const string BikerBarChallengeTime = "BikerBar-Challenge-Time";

	public const string DiscoChallengeTime = "Disco-Challenge-Time";

	public const string PrisonChallengeTime = "Prison-Challenge-Time";

	public const string PirateCoveChallengeTime = "PirateCove-Challenge-Time";

	public const string SaloonChallengeTime = "Saloon-Challenge-Time";

	public const string Kills = "Kills";

	public const string Deaths = "Deaths";

	public const string Shockwaves = "Shockwaves";

	public const string Berserks = "Berserks";

	public const string Smite = "Smite";

	/// <summary>
	/// The minimum waves that count as completing challenges 1 to 5, in order.
	/// </summary>
	private static int[] ChallengeWaves = new int[]
	{
		10,
		8,
		7,
		8,
		9
	};

	private const string ChallengeTimePrefix = "Challenge-";

	private const string ChallengeProgressPrefix = "ChallengeProgress-";

	private const string EndlessArenaTime = "EndlessArena-Challenge-Time";

	public const string LeaderboardBikerBarChallenge = "3_BikerBar";

	public const string LeaderboardDiscoChallenge = "3_Disco";

	public const string LeaderboardPrisonChallenge = "3_Prison";

	public const string LeaderboardPirateCoveChallenge = "3_PirateCove";

	public const string LeaderboardSaloonChallenge = "3_Saloon";

	public const string LeaderboardEndlessArena = "3_EndlessArena";

	private const string LeaderboardArenaChallengePrefix = "3_ArenaChallenge-";
}
