/*
 * After a random delay from Start, destroys its GameObject, or releases it through Addressables
 * when addressable is set.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class DestroySelf : MonoBehaviour
{
	public float minLifetime = 1f;

	public float maxLifetime = 1f;

	public bool addressable;

	public void SetLifetime(float t)
	{
		minLifetime = t;
		maxLifetime = t;
	}

	private IEnumerator Start()
	{
		yield return new WaitForSeconds(Random.Range(minLifetime, maxLifetime));
		if (addressable)
		{
			// Instances created through Addressables are released rather than destroyed, so their
			// asset reference count drops.
			Addressables.ReleaseInstance(base.gameObject);
		}
		else
		{
			Object.Destroy(base.gameObject);
		}
	}
}
