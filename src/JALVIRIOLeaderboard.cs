/*
 * Builds a LeaderboardScore holding the player's identity. The Steam ID is used when Steam is
 * initialised; otherwise the username and ID come from GameManager. UploadScore and DownloadScores
 * have empty bodies.
 */
using System;
using UnityEngine;
using Steamworks;

public class JALVIRIOLeaderboard
{
	public JALVIRIOLeaderboard.LeaderboardScore PrepareLeaderboardScore()
	{
		JALVIRIOLeaderboard.LeaderboardScore leaderboardScore = new JALVIRIOLeaderboard.LeaderboardScore();

		if (SteamManager.Initialized)
		{
			// On the Steam path the username field is left null.
			leaderboardScore.steamID = SteamUser.GetSteamID().ToString();
		}
		else
		{
			leaderboardScore.username = GameManager.GetUsername();
			leaderboardScore.steamID = GameManager.GetUserID();
		}

		return leaderboardScore;
	}

	public void UploadScore(JALVIRIOLeaderboard.LeaderboardScore score)
	{
	}

	public void DownloadScores(string leaderboard)
	{
	}

	/// <summary>
	/// Serializable, so its public fields are included when Unity serializes the record.
	/// </summary>
	[Serializable]
	public class LeaderboardScore
	{
		public string leaderboard;

		public string username;

		public string steamID;

		public float score;

		public float time;

		public int kills;

		public int deaths;

		public string userData1;

		public string userData2;

		public string userData3;
	}
}
