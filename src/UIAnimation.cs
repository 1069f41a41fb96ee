using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIAnimation : MonoBehaviour
{
	[Header("Colour and Alpha")]
	public CanvasGroup canvasGroup;
	public Graphic graphic;
	public bool playOnStart = true;
	public Color startColour = new Color(1f, 1f, 1f, 1f);
	public Color endColour = new Color(1f, 1f, 1f, 1f);
	public float startCanvasAlpha = 1f;
	public float endCanvasAlpha = 1f;
	public float endTime = 1f;

	[Header("Translation")]
	public RectTransform translateXform;
	public Vector2 translation;
	public AnimationCurve curve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

	[Header("Timing")]
	public float startTime;
	public bool unscaledTime;

	[Header("Misc")]
	public bool playSoundAtStart;
	public string startSound;
	public GameObject[] activateAfter;
	public GameObject[] deactivateAfter;

	#if !PTTR_PAID_ONLY
	private Coroutine animationRoutine;

	private IEnumerator Start()
	{
		if(playOnStart)
		{
			// if beneath, wait until we start fading into the level
			while(GameManager.IsBeneath && !ModuleLevelGenerator.StartedFadingIntoLevel)
			{
				yield return null;
			}

			animationRoutine = StartCoroutine(RunAnimation());
		}
	}

	public void ResetAndRun()
	{
		if(animationRoutine != null)
		{
			StopCoroutine(animationRoutine);
		}

		animationRoutine = StartCoroutine(RunAnimation());
	}

	private IEnumerator RunAnimation()
	{
		float t = 0f;
		while(t < startTime && enabled)
		{
			t += unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
			yield return null;
		}

		if(playSoundAtStart)
		{
			JALVIRIOSoundManager.PlayOneShotSimple(
				SoundLibrary.GetSound(startSound),
				CameraManager.GetCameraPosition());
		}

		t = 0f;
		float tSpeed = 1f / (endTime - startTime);

		Vector2 anchoredPositionStart = translateXform ? translateXform.anchoredPosition : default(Vector2);
		Vector2 anchoredPositionEnd = anchoredPositionStart + translation;

		while(t < 1f && enabled)
		{
			t += (unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * tSpeed;
			if(t > 1f)
			{
				t = 1f;
			}

			if(graphic)
			{
				graphic.color = Color.LerpUnclamped(startColour, endColour, t);
			}

			if(canvasGroup)
			{
				canvasGroup.alpha = Mathf.LerpUnclamped(startCanvasAlpha, endCanvasAlpha, t);
			}

			if(translateXform)
			{
				translateXform.anchoredPosition = Vector2.LerpUnclamped(anchoredPositionStart, anchoredPositionEnd, t);
			}

			yield return null;
		}

		for(int i = 0; i < activateAfter.Length; i++)
		{
			activateAfter[i].SetActive(true);
		}

		for(int i = 0; i < deactivateAfter.Length; i++)
		{
			deactivateAfter[i].SetActive(false);
		}
	}
	#endif
}
