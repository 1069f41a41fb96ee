/*
 * Each time its object is enabled, counts down flareTime seconds of frame time and then
 * deactivates that object again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MuzzleFlareGun : MonoBehaviour
{
	public float flareTime = 0.15f;

	private void OnEnable()
	{
		StartCoroutine(HideFlare());
	}

	private IEnumerator HideFlare()
	{
		float timer = flareTime;

		while (timer > 0f)
		{
			timer -= Time.deltaTime;

			yield return null;
		}

		gameObject.SetActive(false);
	}
}
