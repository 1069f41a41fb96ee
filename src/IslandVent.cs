/*
 * Spurts vent effects at random intervals. Each pass waits a random 0.01 to 1 s in 0.01 s steps,
 * then spawns a random prefab at a random point with a sound. Both arrays must be non-empty.
 */
using System.Collections;
using UnityEngine;

public class IslandVent : MonoBehaviour
{
	public GameObject[] particleSystems;

	public Transform[] points;

	private int numSystems;

	private int numEmitters;

	private float minFrequency = 0.01f;

	private float maxFrequency = 1f;

	private void Awake()
	{
		numSystems = particleSystems.Length;
		numEmitters = points.Length;
	}

	private IEnumerator Start()
	{
		WaitForSeconds wfs = new WaitForSeconds(minFrequency);
		while (enabled)
		{
			float t = Random.Range(minFrequency, maxFrequency);
			// For example, 0.35 s takes 35 waits.
			while (t > 0f)
			{
				t -= minFrequency;
				yield return wfs;
			}
			Transform emitPoint = points[Random.Range(0, numEmitters)];
			Object.Instantiate(particleSystems[Random.Range(0, numSystems)], emitPoint.position, emitPoint.rotation);
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("IslandVentSpurt"), emitPoint.position);
		}
	}
}
