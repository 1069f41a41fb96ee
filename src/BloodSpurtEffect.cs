/*
 * Holds tuning values for a spurt of small blood cubes and, on enable, derives the size of the
 * cube budget from them.
 */
using System.Collections;
using UnityEngine;

public class BloodSpurtEffect : MonoBehaviour
{
	public int minBloodCubes = 20;

	public int maxBloodCubes = 40;

	public float minSplurtFrequency = 1f;

	public float maxSplurtFrequency = 1.5f;

	public float minCubeSize = 0.05f;

	public float maxCubeSize = 0.1f;

	public float maxEmissionAngle = 20f;

	public float minSpurtLifetime = 2f;

	public float maxSpurtLifetime = 4f;

	public float cubeLifetime = 4f;

	private int maxCubes;

	private Transform[] cubes;

	private void OnEnable()
	{
		// The cube count covers the largest spurt plus those still alive over the cube lifetime:
		// 40*(1+4/1) = 200.
		maxCubes = Mathf.CeilToInt(maxBloodCubes * (1f + cubeLifetime / minSplurtFrequency));
	}

	public void Spurt(Transform position, Transform forward)
	{
	}

	private IEnumerator SpurtRoutine()
	{
		yield break;
	}
}
