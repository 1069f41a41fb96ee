using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SuperhotIntroUI : MonoBehaviour
{
	public CanvasGroup canvasGroup;
	public GameObject child1;
	public GameObject child2;

	private void Awake()
	{
		#if !PTTR_PAID_ONLY
		if(!SuperhotMaterials.DoSuperhot)
		{
			Destroy(gameObject);
			return;
		}

		child1.gameObject.SetActive(true);
		child2.gameObject.SetActive(true);
		#endif
	}

	private IEnumerator Start()
	{
		// wait 3 seconds
		float t = 3f;
		while(t > 0f)
		{
			if(!GameManager.LoadingNewLevel)
			{
				t -= Time.unscaledDeltaTime;
			}

			yield return null;
		}

		//fade in
		t = 0.0f;
		while(t < 1f)
		{
			t = Mathf.Clamp01(t + (Time.unscaledDeltaTime * 3f));
			canvasGroup.alpha = t * t;

			yield return null;
		}

		// wait 4 sec
		t = 4f;
		while(t > 0f)
		{
			t -= Time.unscaledDeltaTime;
			yield return null;
		}

		// fade out
		t = 1f;
		while(t > 0f)
		{
			t = Mathf.Clamp01(t - (Time.unscaledDeltaTime * 2f));
			canvasGroup.alpha = t * t;

			yield return null;
		}
	}
}
