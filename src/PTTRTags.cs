/*
 * Holds the player's tag string as a shared static field.
 */
using UnityEngine;
using UnityEngine.AI;


public class PTTRTags
{
	public PTTRTags()
	{
	}

	public static string Player = "Player";
}
