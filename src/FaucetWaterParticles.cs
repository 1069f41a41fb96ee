/*
 * Tilts the object by a random amount of up to 10 degrees on local x and y, unparents it, then
 * removes this component.
 */
using System;
using UnityEngine;

public class FaucetWaterParticles : MonoBehaviour
{
	private void OnEnable()
	{
		base.transform.Rotate(UnityEngine.Random.Range(-10f, 10f), UnityEngine.Random.Range(-10f, 10f), 0f, Space.Self);
		base.transform.parent = null;
		UnityEngine.Object.Destroy(this);
	}
}
