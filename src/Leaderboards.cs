using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Cached leaderboards by name and scope over StatsManager's leaderboard jobs: the menus register a
/// callback and ask for scores, which arrive when the platform finishes the queued download job.
/// </summary>
public static class Leaderboards
{
	/// <summary>
	/// Same order as FinalMenuLeaderboardUI.DisplayType and LeaderboardMenu.DisplayType (cast by value).
	/// </summary>
	public enum Type
	{
		Global,
		Friends,
		Player
	}

	public class Leaderboard
	{
		public delegate void CompleteCallback(Leaderboard leaderboard, bool success);

		/// <summary>
		/// Downloaded scores are reused for this many seconds before a new download is queued.
		/// </summary>
		private const float CacheSeconds = 60f;

		public string name;
		public Type type;
		public StatsManager.LeaderboardEntry[] entries;

		private CompleteCallback callbacks;
		private bool downloading;
		private float downloadedTime = -1f;

		public Leaderboard(string name, Type type)
		{
			this.name = name;
			this.type = type;
		}

		public void RegisterCallback(CompleteCallback callback)
		{
			callbacks -= callback;
			callbacks += callback;
		}

		public void UnregisterCallback(CompleteCallback callback)
		{
			callbacks -= callback;
		}

		/// <summary>
		/// Fresh cached scores call back at once; otherwise one job is queued (a download already under
		/// way is not queued twice) and the callbacks run when it completes.
		/// </summary>
		public void DownloadScores()
		{
			if (downloading)
			{
				return;
			}
			if (entries != null && downloadedTime >= 0f && Time.realtimeSinceStartup - downloadedTime < CacheSeconds)
			{
				if (callbacks != null)
				{
					callbacks(this, true);
				}
				return;
			}
			downloading = true;
			if (type == Type.Friends)
			{
				StatsManager.DownloadLeaderboardScoresFriends(name, JobComplete);
			}
			else if (type == Type.Player)
			{
				StatsManager.DownloadLeaderboardScoresAroundPlayer(name, -MaxEntries / 2, MaxEntries / 2, JobComplete);
			}
			else
			{
				StatsManager.DownloadLeaderboardScores(name, 1, MaxEntries, JobComplete);
			}
		}

		private void JobComplete(StatsManager.LeaderboardJob job, bool success)
		{
			downloading = false;
			if (success)
			{
				entries = job.leaderboardEntries;
				downloadedTime = Time.realtimeSinceStartup;
			}
			if (callbacks != null)
			{
				callbacks(this, success);
			}
		}
	}

	/// <summary>
	/// The platform layer keeps at most 100 entries of a download.
	/// </summary>
	private const int MaxEntries = 100;

	private static readonly Dictionary<string, Leaderboard> Boards = new Dictionary<string, Leaderboard>();

	/// <summary>
	/// Null for a null or empty name (levels without a leaderboard).
	/// </summary>
	public static Leaderboard GetLeaderboard(string name, Type type)
	{
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}
		string key = (int)type + ":" + name;
		Leaderboard leaderboard;
		if (!Boards.TryGetValue(key, out leaderboard))
		{
			leaderboard = new Leaderboard(name, type);
			Boards[key] = leaderboard;
		}
		return leaderboard;
	}

	/// <summary>
	/// Fetches scores ahead of time, so a menu opened later finds them cached.
	/// </summary>
	public static void DownloadScores(string name, Type type)
	{
		Leaderboard leaderboard = GetLeaderboard(name, type);
		if (leaderboard != null)
		{
			leaderboard.DownloadScores();
		}
	}
}
