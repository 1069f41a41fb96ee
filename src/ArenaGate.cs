/*
 * Slides a gate between an open and a closed position and keeps a NavmeshCut in step, so
 * pathfinding treats the gate as blocking while it is closed. Awake fixes both positions by adding
 * the offsets to the gate's starting position. Open and Close each play a sound at the closed
 * position, wait for their delay, then move the gate along their curve over their length in
 * seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

public class ArenaGate : MonoBehaviour
{
	public bool startClosed = true;
	public Vector3 openPositionOffset;
	public Vector3 closedPositionOffset;
	public float openDelay = 1f;
	public float openLength = 5f;
	public AnimationCurve openCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	public float closeDelay = 1f;
	public float closeLength = 5f;
	public AnimationCurve closeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	public string openSound;
	public string closeSound;
	private Vector3 openPosition;
	private Vector3 closedPosition;
	private NavmeshCut navmeshCut;

	private void Awake()
	{
		navmeshCut = GetComponent<NavmeshCut>();
		openPosition = base.transform.position + openPositionOffset;
		closedPosition = base.transform.position + closedPositionOffset;
		if (startClosed)
		{
			SnapClosed();
		}
		else
		{
			SnapOpen();
		}
	}

	[ContextMenu("Open")]
	public void Open()
	{
		StartCoroutine(OpenRoutine());
	}

	[ContextMenu("Close")]
	public void Close()
	{
		StartCoroutine(CloseRoutine());
	}

	public void SnapOpen()
	{
		base.transform.position = openPosition;
		navmeshCut.enabled = false;
	}

	public void SnapClosed()
	{
		base.transform.position = closedPosition;
		navmeshCut.enabled = true;
	}

	private IEnumerator OpenRoutine()
	{
		JALVIRIOSoundManager.PlayOneShot(openSound, closedPosition, null, 1f, 1f, 200f, 1f, true, JALVIRIOSoundManager.SoundType.Effect, requireSoundSource: false);
		float t = openDelay;
		while (t > 0f)
		{
			t -= Time.deltaTime;
			yield return null;
		}
		// With openLength at 5 the step is 0.2 per second, so the move takes 5 seconds; a length
		// of 0 gives an infinite speed, which the clamp turns into a jump to the end in a single
		// frame.
		float openSpeed = 1f / openLength;
		t = 0f;
		while (t < 1f)
		{
			t += Time.deltaTime * openSpeed;
			if (t > 1f)
			{
				t = 1f;
			}
			// LerpUnclamped lets curve values outside 0 to 1 carry the gate past either end
			// position.
			base.transform.position = Vector3.LerpUnclamped(closedPosition, openPosition, openCurve.Evaluate(t));
			yield return null;
		}
		// The cut is removed only once the gate is fully open, while CloseRoutine restores it
		// before the gate starts to move, so paths stay blocked whenever the gate is not fully
		// open.
		navmeshCut.enabled = false;
	}

	private IEnumerator CloseRoutine()
	{
		JALVIRIOSoundManager.PlayOneShot(closeSound, closedPosition, null, 1f, 1f, 200f, 1f, true, JALVIRIOSoundManager.SoundType.Effect, requireSoundSource: false);
		float t = closeDelay;
		while (t > 0f)
		{
			t -= Time.deltaTime;
			yield return null;
		}
		navmeshCut.enabled = true;
		float closeSpeed = 1f / closeLength;
		t = 0f;
		while (t < 1f)
		{
			t += Time.deltaTime * closeSpeed;
			if (t > 1f)
			{
				t = 1f;
			}
			base.transform.position = Vector3.LerpUnclamped(openPosition, closedPosition, closeCurve.Evaluate(t));
			yield return null;
		}
	}
}
