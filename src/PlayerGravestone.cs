/*
 * Raises a player-named gravestone out of the ground over 3 s after Setup. It hides the name text
 * when the camera is more than 50 units away.
 */
using UnityEngine;

public class PlayerGravestone : MonoBehaviour
{
	public Renderer[] textRenderers;

	public TMPro.TextMeshPro[] playerNamesTexts;

	private Vector3 StartOffset = new Vector3(0f, -1f, 0f);

	private Vector3 startPosition;

	private Vector3 endPosition;

	private float age;

	private const float RiseDuration = 3f;

	private const float RiseDurationRecip = 1f / 3f;

	private bool rising;

	private bool renderingText = true;

	public void SetPlayerName(string playerName)
	{
		playerNamesTexts[0].text = playerName;
		playerNamesTexts[1].text = playerName;
	}

	public void Setup()
	{
		rising = true;
		// The ray starts 2 units up and runs 12 down; on a miss, endPosition keeps its previous
		// value.
		if (Physics.Raycast(base.transform.position + PrideTor.Vector3Up * 2f, PrideTor.Vector3Down, out var hitInfo, 12f, LayerManager.StaticDefaultMask))
		{
			endPosition = hitInfo.point;
		}
		startPosition = endPosition + StartOffset;
		base.transform.localPosition = startPosition;
	}

	private void Update()
	{
		if (rising)
		{
			age += Time.deltaTime;
			// This equals age / 3, so at age 1.5 the stone sits half a unit below its rest point.
			float riseProgress = age * RiseDurationRecip;
			if (riseProgress >= 1f)
			{
				rising = false;
				base.transform.localPosition = endPosition;
			}
			else
			{
				base.transform.localPosition = Vector3.LerpUnclamped(startPosition, endPosition, riseProgress);
			}
		}
		if (CameraManager.MainCameraTransform() != null)
		{
			// 2500 is 50 squared. renderingText records the last applied state, so the renderers
			// switch only when that distance is crossed.
			bool tooFar = PrideTor.DistanceSqr(CameraManager.MainCameraTransform().position, base.transform.localPosition) > 2500f;
			if (tooFar && !renderingText)
			{
				renderingText = true;
				textRenderers[0].enabled = false;
				textRenderers[1].enabled = false;
			}
			else if (!tooFar && renderingText)
			{
				renderingText = false;
				textRenderers[0].enabled = true;
				textRenderers[1].enabled = true;
			}
		}
	}
}
