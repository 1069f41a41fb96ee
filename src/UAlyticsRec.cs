using UnityEngine;

/// <summary>
/// The cheat record: once tampering is detected (SecureInt, WeaponBase health), stats, leaderboard
/// and store writes are refused for the rest of the session.
/// </summary>
public static class UAlyticsRec
{
	private static bool cheatDetected;
	private static bool logged;

	public static void Init()
	{
		logged = false;
	}

	public static void CheatDetected()
	{
		cheatDetected = true;
	}

	public static bool Cheating(bool log)
	{
		if (cheatDetected && log && !logged)
		{
			logged = true;
			Debug.LogWarning("Cheat detected: stats are not recorded this session.");
		}
		return cheatDetected;
	}
}
