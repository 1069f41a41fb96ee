/*
 * A coroutine loops while the component is enabled. If GameManager.IsUserAuthorized returns true,
 * it hides the overlay and stops. Otherwise it waits 55 seconds, shows the overlay at 0.4 alpha
 * for 5 seconds, hides it, and checks again. Timing uses unscaled time, so pausing does not
 * stretch it.
 */
using System.Collections;
using UnityEngine;

public class PiracyUI : MonoBehaviour
{
	private IEnumerator Start()
	{
		while (base.enabled)
		{
			if (GameManager.IsUserAuthorized())
			{
				this.canvasGroup.alpha = 0f;
				yield break;
			}
			float t = 0f;
			while (t < 55f)
			{
				t += Time.unscaledDeltaTime;
				yield return null;
			}
			this.canvasGroup.alpha = 0.4f;
			t = 0f;
			while (t < 5f)
			{
				t += Time.unscaledDeltaTime;
				yield return null;
			}
			this.canvasGroup.alpha = 0f;
		}
		yield break;
	}

	private const float ShowTime = 5f;
	private const float Frequency = 55f;
	public CanvasGroup canvasGroup;
}
