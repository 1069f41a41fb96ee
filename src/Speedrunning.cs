using System.Runtime.CompilerServices;
using Rewired;
using UnityEngine;

public class Speedrunning
{
	public static void Init()
	{
	}

	public static void UpdateValues()
	{
	}

	/// <summary>
	/// All values here are fixed: zero or false.
	/// </summary>
	public static int GetFrameCounter()
	{
		return 0;
	}

	public static float GetGameTime()
	{
		return 0f;
	}

	public static bool GetIsPaused()
	{
		return false;
	}
}
