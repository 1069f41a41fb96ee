/*
 * Counts finished levels in a static counter and maps that count to an area prefix in blocks of
 * three levels.
 */
using UnityEngine;

public class BeneathLevelManager : MonoBehaviour
{
	public static void LevelFinished()
	{
		BeneathLevelManager.LevelNumber++;
	}

	/// <summary>
	/// Levels 0-2 give CAVE, 3-5 RUIN, 6-8 ICE, 9-11 JUNGLE, 12-14 LAVA, and 15 onward OBSIDIAN.
	/// </summary>
	public static string CurrentLevelPrefix()
	{
		if (BeneathLevelManager.LevelNumber < 3)
		{
			return BeneathLevelManager.LevelPrefix_Cave;
		}
		if (BeneathLevelManager.LevelNumber < 6)
		{
			return BeneathLevelManager.LevelPrefix_Ruin;
		}
		if (BeneathLevelManager.LevelNumber < 9)
		{
			return BeneathLevelManager.LevelPrefix_Ice;
		}
		if (BeneathLevelManager.LevelNumber < 12)
		{
			return BeneathLevelManager.LevelPrefix_Jungle;
		}
		if (BeneathLevelManager.LevelNumber < 15)
		{
			return BeneathLevelManager.LevelPrefix_Lava;
		}
		return BeneathLevelManager.LevelPrefix_Obsidian;
	}

	/// <summary>
	/// Static and never reset in this class, so it keeps counting across scenes.
	/// </summary>
	public static int LevelNumber = 0;

	public static string LevelPrefix_Cave = "CAVE";

	public static string LevelPrefix_Ruin = "RUIN";

	public static string LevelPrefix_Lava = "LAVA";

	public static string LevelPrefix_Ice = "ICE";

	public static string LevelPrefix_Jungle = "JUNGLE";

	public static string LevelPrefix_Obsidian = "OBSIDIAN";
}
