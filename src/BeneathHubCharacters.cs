/*
 * Plays an optional clip on start and swaps face materials for a hub character. Setup must supply
 * the head group and renderer before either routine runs, then either keeps the eyes closed or
 * starts blinking.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class BeneathHubCharacters : MonoBehaviour
{
	public bool blink = true;

	public AnimationClip clip;

	public bool eyesClosed;

	private Animator thisAnimator;

	private bool mad;

	private bool wince;

	private Renderer faceRenderer;

	private Enemy.HeadMaterialGroupInstance headGroup;

	private void OnEnable()
	{
		thisAnimator = GetComponent<Animator>();
	}

	private void Start()
	{
		if (clip)
		{
			thisAnimator.Play(clip.name, 0);
		}
	}

	public void Setup(Enemy.HeadMaterialGroupInstance headGroup, Renderer faceRenderer, bool wince, bool mad)
	{
		this.wince = wince;
		this.mad = mad;
		this.headGroup = headGroup;
		this.faceRenderer = faceRenderer;

		if (eyesClosed)
		{
			StartCoroutine(CloseEyes());
			return;
		}

		if (blink)
		{
			StartCoroutine(BlinkRoutine());
		}
	}

	private IEnumerator CloseEyes()
	{
		yield return null;
		// Applies the blink material on each of the first two frames after Setup.
		faceRenderer.sharedMaterial = headGroup.faceBlink;

		yield return null;
		faceRenderer.sharedMaterial = headGroup.faceBlink;
	}

	private IEnumerator BlinkRoutine()
	{
		float blinkTime = UnityEngine.Random.Range(3f, 6f);
		float t = blinkTime;
		while (enabled)
		{
			while (t > 0f)
			{
				t -= Time.deltaTime;
				yield return null;
			}

			faceRenderer.sharedMaterial = headGroup.faceBlink;
			// Shows the blink for 3 to 6 frames, as Unity's integer Range excludes 7. It then
			// restores wince first, mad second, else the plain face.
			for (int blinkLength = UnityEngine.Random.Range(3, 7); blinkLength > 0; blinkLength--)
			{
				yield return null;
			}

			faceRenderer.sharedMaterial = wince ? headGroup.faceWince : (mad ? headGroup.faceMad : headGroup.face);

			// A wait over 3 seconds is followed by one of 0.3 to 5 seconds, otherwise by one of 3
			// to 6.
			if (blinkTime > 3f)
			{
				blinkTime = UnityEngine.Random.Range(0.3f, 5f);
			}
			else
			{
				blinkTime = UnityEngine.Random.Range(3f, 6f);
			}
			t = blinkTime;
		}
	}
}
