/*
 * Animates a two-leaf gate between anchor positions, with openAmount tracking progress from 0
 * (closed) to 1 (open). Open and Close only set the direction, start a looping sound and toggle
 * colliders and the navmesh cut. Update then moves openAmount by speed times frame time, lerps
 * both leaves and, on reaching either end, stops the loop and plays a stop sound. SetOpen and
 * SetClosed jump straight to an end state. Every state change flags the level generator to rebuild
 * the navmesh.
 */
using UnityEngine;

public class ChallengeGate : MonoBehaviour
{
	public Transform topGate;

	public Transform bottomGate;

	public Collider collision;

	public Collider meshCollider;

	public Pathfinding.NavmeshCut navmeshCut;

	public bool startsOpen = true;

	public float openSpeed = 1f;

	public float closeSpeed = 1f;

	public bool dontSetOnStart;

	/// <summary>
	/// Starts at 1, so a SetOpen from Start finds the gate already open and plays no stop sound.
	/// </summary>
	private float openAmount = 1f;

	private bool opening = true;

	/// <summary>
	/// Time at which Update snaps the leaves open; -1 means no snap is pending.
	/// </summary>
	private float forceOpenTime = -1f;

	public Transform topGateOpenPosition;

	public Transform topGateClosedPosition;

	public Transform bottomGateOpenPosition;

	public Transform bottomGateClosedPosition;

	public bool isNecroFightGate;

	private JALVIRIOSoundSource loopSound;

	/// <summary>
	/// Kept apart from the loopSound reference, which is also tested because a destroyed Unity
	/// object compares false.
	/// </summary>
	private bool hasLoopSound;

	private void Start()
	{
		if(!this.dontSetOnStart)
		{
			if(this.startsOpen)
			{
				this.SetOpen();
			}
			else
			{
				this.SetClosed();
			}
		}
	}

	private void OnDestroy()
	{
		this.StopLoopSound();
	}

	private void StopLoopSound()
	{
		if(this.hasLoopSound)
		{
			if(this.loopSound)
			{
				this.loopSound.Stop(true, true);
				this.loopSound = null;
			}
			this.hasLoopSound = false;
		}
	}

	public void Open()
	{
		// The loop starts only if there is distance left to travel; an already open gate gets no
		// loop.
		if(!this.hasLoopSound && this.openAmount < 1f)
		{
			this.loopSound = JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound("ChallengeGateLoop"), this.collision.transform.position, null, 1f, 1f, 200f, 1f, true, JALVIRIOSoundManager.SoundType.Effect, true, false, null, null, true, false, false, null);
			this.hasLoopSound = true;
		}
		this.opening = true;
		// Update only moves the gate while openAmount is below 1. Nudging a full value to 0.99
		// makes it run one more frame, which clamps back to 1, plays the stop sound, turns off
		// colliders a Close may have enabled and resets the leaves.
		if(this.openAmount >= 1f)
		{
			this.openAmount = 0.99f;
		}
		// The navmesh cut goes off as opening begins, while the colliders stay on until the gate
		// is 60% open.
		this.navmeshCut.enabled = false;
		ModuleLevelGenerator.RequiresNavmeshUpdate = true;
	}

	public void ForceOpen()
	{
		this.forceOpenTime = Time.time + 5f;
	}

	public void Close()
	{
		if(!this.hasLoopSound && this.openAmount > 0f)
		{
			this.loopSound = JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound("ChallengeGateLoop"), this.collision.transform.position, null, 1f, 1f, 200f, 1f, true, JALVIRIOSoundManager.SoundType.Effect, true, false, null, null, true, false, false, null);
			this.hasLoopSound = true;
		}
		this.opening = false;
		// Colliders go on at once, before the leaves start to move.
		this.collision.enabled = true;
		this.meshCollider.enabled = true;
		this.navmeshCut.enabled = true;
		ModuleLevelGenerator.RequiresNavmeshUpdate = true;
	}

	public void SetOpen()
	{
		// The stop sound plays only if the gate was not already fully open.
		if(this.openAmount < 1f)
		{
			this.StopLoopSound();
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("ChallengeGateStop"), this.collision.transform.position, null, false, null, null, false, false, null);
		}
		this.openAmount = 1f;
		this.collision.enabled = false;
		this.meshCollider.enabled = false;
		this.opening = true;
		this.topGate.localPosition = this.topGateOpenPosition.localPosition;
		this.bottomGate.localPosition = this.bottomGateOpenPosition.localPosition;
		this.navmeshCut.enabled = false;
		ModuleLevelGenerator.RequiresNavmeshUpdate = true;
	}

	public void SetClosed()
	{
		if(this.openAmount > 0f)
		{
			this.StopLoopSound();
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("ChallengeGateStop"), this.collision.transform.position, null, false, null, null, false, false, null);
		}
		this.openAmount = 0f;
		this.collision.enabled = true;
		this.meshCollider.enabled = true;
		this.opening = false;
		this.topGate.localPosition = this.topGateClosedPosition.localPosition;
		this.bottomGate.localPosition = this.bottomGateClosedPosition.localPosition;
		this.navmeshCut.enabled = true;
		ModuleLevelGenerator.RequiresNavmeshUpdate = true;
	}

	private void Update()
	{
		// The snap changes neither openAmount, opening nor the navmesh cut, so a gate still in
		// motion is repositioned by the branches below in the same frame.
		if(this.forceOpenTime > 0f && Time.time > this.forceOpenTime)
		{
			this.forceOpenTime = -1f;
			this.collision.enabled = false;
			this.meshCollider.enabled = false;
			this.topGate.localPosition = this.topGateOpenPosition.localPosition;
			this.bottomGate.localPosition = this.bottomGateOpenPosition.localPosition;
		}
		if(this.opening && this.openAmount < 1f)
		{
			// With openSpeed 1 at 60 fps this adds about 0.0167 a frame, so a full opening takes
			// about one second.
			this.openAmount += Time.deltaTime * this.openSpeed;
			if(this.openAmount >= 1f)
			{
				this.openAmount = 1f;
				this.StopLoopSound();
				JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("ChallengeGateStop"), this.collision.transform.position, null, false, null, null, false, false, null);
			}
			// At openSpeed 1 the colliders drop about 0.6 s into the opening.
			if(this.collision.enabled && this.openAmount > 0.6f)
			{
				this.collision.enabled = false;
				this.meshCollider.enabled = false;
			}
			this.topGate.localPosition = Vector3.LerpUnclamped(this.topGateClosedPosition.localPosition, this.topGateOpenPosition.localPosition, this.openAmount);
			this.bottomGate.localPosition = Vector3.LerpUnclamped(this.bottomGateClosedPosition.localPosition, this.bottomGateOpenPosition.localPosition, this.openAmount);
			// Returning keeps the closing branch from also running in this frame.
			return;
		}
		if(!this.opening && this.openAmount > 0f)
		{
			// Closing leaves the colliders alone; Close already enabled them.
			this.openAmount -= Time.deltaTime * this.closeSpeed;
			if(this.openAmount <= 0f)
			{
				this.openAmount = 0f;
				this.StopLoopSound();
				JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("ChallengeGateStop"), this.collision.transform.position, null, false, null, null, false, false, null);
			}
			this.topGate.localPosition = Vector3.LerpUnclamped(this.topGateClosedPosition.localPosition, this.topGateOpenPosition.localPosition, this.openAmount);
			this.bottomGate.localPosition = Vector3.LerpUnclamped(this.bottomGateClosedPosition.localPosition, this.bottomGateOpenPosition.localPosition, this.openAmount);
		}
	}
}
