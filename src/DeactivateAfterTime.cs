/*
 * Deactivates the assigned object after a random delay between minLifetime and maxLifetime, timed
 * from Start.
 */
using System.Collections;
using UnityEngine;

public class DeactivateAfterTime : MonoBehaviour
{
	public float minLifetime = 1f;

	public float maxLifetime = 1f;

	public GameObject go;

	/// <summary>
	/// The delay is drawn when Start runs, so this only has an effect if called before then.
	/// </summary>
	public void SetLifetime(float t)
	{
		minLifetime = t;
		maxLifetime = t;
	}

	private IEnumerator Start()
	{
		yield return new WaitForSeconds(Random.Range(minLifetime, maxLifetime));
		go.SetActive(value: false);
	}
}
