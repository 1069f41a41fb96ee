/*
 * After time seconds of frame time, sets every listed behaviour and collider to doEnable, unless
 * this component was disabled in the meantime. A time of zero or less acts immediately in Start.
 */
using System.Collections;
using UnityEngine;

public class EnableComponentsAfterTime : MonoBehaviour
{
	public float time = 1f;

	public bool doEnable = true;

	public Behaviour[] behaviours;

	public Collider[] colliders;

	private IEnumerator Start()
	{
		for (float i = time; i > 0f; i -= Time.deltaTime)
		{
			yield return null;
		}
		if (base.enabled)
		{
			int behaviourCount = behaviours.Length;
			for (int j = 0; j < behaviourCount; j++)
			{
				behaviours[j].enabled = doEnable;
			}
			int colliderCount = colliders.Length;
			for (int k = 0; k < colliderCount; k++)
			{
				colliders[k].enabled = doEnable;
			}
		}
	}
}
