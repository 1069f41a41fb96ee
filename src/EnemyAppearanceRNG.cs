/*
 * Seedable random source that needs SetSeed before any Range call. Integer Range excludes max;
 * float Range scales NextDouble onto min to max.
 */
using System;
using UnityEngine;

public class EnemyAppearanceRNG
{
	public System.Random random;

	public void SetSeed(int seed)
	{
		random = new System.Random(seed);
	}

	public int Range(int min, int max)
	{
		return random.Next(min, max);
	}

	public float Range(float min, float max)
	{
		return (float)(random.NextDouble() * (max - min) + min);
	}
}
