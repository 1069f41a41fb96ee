/*
 * Animates a terminal. On enable, there is a 35% chance it hides its props and removes itself;
 * otherwise it shows one random article. A coroutine then loops: it waits 5 to 13 s, triggers the
 * press animation and the roller turn, swaps to a new random article and flickers that article's
 * scale before settling. The article and origScale fields are shared between OnEnable and this
 * loop.
 */
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

public class MichroficheTerminal : MonoBehaviour
{
	public Transform[] articles;
	public Animator characterAnimator;

	public Transform roller1;
	public Transform roller2;

	private Transform article;
	private Vector3 origScale;

	public GameObject[] hideWhenNotUsed;

	private const string StringMicrofichePress = "MicrofichePress";

	private void OnEnable()
	{
        if (Random.value < 0.35f)
        {
            ObjectUtils.DeactivateGameobjects(hideWhenNotUsed);
            enabled = false;
            // Besides hiding the listed objects, the component destroys itself so no article
            // cycling happens.
            Destroy(this);
            return;
        }

        for (var index = 0; index < articles.Length; ++index)
			articles[index].gameObject.SetActive(false);
		
        // The integer Random.Range can return any index, including the article already shown.
        article = articles[Random.Range(0, articles.Length)];
		article.gameObject.SetActive(true);
		origScale = article.localScale;
	}

	private IEnumerator Start()
	{
        while (this.enabled)
		{
			var waitDelay = Random.Range(5f, 13f);

			while (waitDelay > 0.0)
			{
				waitDelay -= Time.deltaTime;
				yield return null;
			}
			
			characterAnimator.SetTrigger(StringMicrofichePress);

			waitDelay = 0.8f;

			while (waitDelay > 0.0)
			{
				waitDelay -= Time.deltaTime;
				yield return null;
			}

			StartCoroutine(Roll());

			waitDelay = 0.2f;

			while (waitDelay > 0.0)
			{
				waitDelay -= Time.deltaTime;
				yield return null;
			}

			article.gameObject.SetActive(false);
			article = articles[Random.Range(0, articles.Length)];
			article.gameObject.SetActive(true);
			origScale = article.localScale;
			var startScale = 1f;
			// Runs 3 to 5 scale steps. Each eases from the previous scale to a random 0.9 to 1.1
			// over 0.1 to 0.3 s, and the last step ends at exactly 1, which restores origScale.
			var flickerScale = Random.Range(3, 6);
			for (var index = 0; index < flickerScale; ++index)
			{
				waitDelay = Random.Range(0.1f, 0.3f);
				var tRecip = 1f / waitDelay;
				var endScale = index < flickerScale - 1 ? Random.Range(0.9f, 1.1f) : 1f;

				while (waitDelay > 0.0)
				{
					waitDelay -= Time.deltaTime;
					if (waitDelay < 0.0)
						waitDelay = 0.0f;
					// waitDelay * tRecip falls from 1 to 0 over the step and is clamped at 0 on
					// the final frame.
					article.localScale = origScale * PrideTor.SmoothStep(endScale, startScale, waitDelay * tRecip);
					yield return null;
				}
				startScale = endScale;
			}
		}
	}

	/// <summary>
	/// Turns the two rollers 90 degrees in opposite directions about local Y over 0.5 s, as t rises
	/// by 2 per second.
	/// </summary>
	private IEnumerator Roll()
	{
		var start1 = roller1.localRotation;
		var start2 = roller2.localRotation;
		var end1 = start1 * Quaternion.Euler(0.0f, 90f, 0.0f);
		var end2 = start2 * Quaternion.Euler(0.0f, -90f, 0.0f);
		
		var t = 0.0f;

		while (t < 1.0)
		{
			t += Time.deltaTime * 2f;
			if (t > 1.0)
				t = 1f;
			roller1.localRotation = Quaternion.Lerp(start1, end1, t);
			roller2.localRotation = Quaternion.Lerp(start2, end2, t);
			yield return null;
		}
	}
}
