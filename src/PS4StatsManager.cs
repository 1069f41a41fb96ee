using UnityEngine;
using UnityEngine.SceneManagement;

public class PS4StatsManager : StatsManager
{
	/// <summary>
	/// Every query on this platform is a no-op. Stat reads return zero, and uploads and downloads
	/// report false, so callers see no stored stats and no leaderboard results.
	/// </summary>
	public override void Start()
	{
	}

	protected override void Setup()
	{
	}

	protected override bool DownloadStats()
	{
		return false;
	}

	protected override bool UploadStats()
	{
		return false;
	}

	protected override void DoSetStat(string statName, int statInt)
	{
	}

	protected override void DoSetStat(string statName, float statFloat)
	{
	}

	protected override int DoGetStatInt(string statName)
	{
		return 0;
	}

	protected override float DoGetStatFloat(string statName)
	{
		return 0f;
	}

	protected override void InstanceUpdate()
	{
	}

	protected override void ProcessLeaderboardJobs()
	{
	}

	protected override void FindLeaderboard(string leaderboardName)
	{
	}

	protected override bool UploadLeaderboardScore(int score)
	{
		return false;
	}

	protected override bool DownloadLeaderboardScores(int from, int to)
	{
		return false;
	}

	protected override bool DownloadLeaderboardScoresFriends()
	{
		return false;
	}

	protected override bool DownloadLeaderboardScoresAroundPlayer(int numBefore, int numAfter)
	{
		return false;
	}

	public override void UnlockAchievement(StatsManager.Achievement achievement)
	{
	}
}
