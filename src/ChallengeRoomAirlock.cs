/*
 * Pairs an outer and an inner ChallengeGate and starts the linked captive or challenge room once
 * all players stand in the entrance trigger. Most methods forward to one or both gates.
 */
using UnityEngine;

public class ChallengeRoomAirlock : MonoBehaviour
{
	public ChallengeGate outerGate;

	public ChallengeGate innerGate;

	public CaptiveRoom captiveRoom;

	public ChallengeRoom challengeRoom;

	public ChallengeRoomEntranceTrigger airlockTrigger;

	/// <summary>
	/// Called by the entrance trigger. Either room reference may be unset; if both are set, both
	/// rooms begin.
	/// </summary>
	public void AllPlayersInEntrance()
	{
		if(this.captiveRoom)
		{
			this.captiveRoom.Begin();
		}
		if(this.challengeRoom)
		{
			this.challengeRoom.Begin();
		}
	}

	public void AllPlayersThroughEntrance()
	{
	}

	public void OpenBothGates(bool instant = false)
	{
		if(instant)
		{
			this.innerGate.SetOpen();
			this.outerGate.SetOpen();
			// Setting dontSetOnStart stops each gate's own Start from overriding this state if it
			// runs later.
			this.innerGate.dontSetOnStart = true;
			this.outerGate.dontSetOnStart = true;
			return;
		}
		this.innerGate.Open();
		this.outerGate.Open();
	}

	public void SetToInitial()
	{
		// Initial layout: the inner gate is closed and the outer gate is open.
		this.innerGate.SetClosed();
		this.outerGate.SetOpen();
		this.innerGate.dontSetOnStart = true;
		this.outerGate.dontSetOnStart = true;
	}

	public void OpenInnerGate()
	{
		this.innerGate.Open();
	}

	public void CloseInnerGate()
	{
		this.innerGate.Close();
	}

	public void OpenOuterGate()
	{
		this.outerGate.Open();
	}

	public void CloseOuterGate()
	{
		this.outerGate.Close();
	}

	public void ForceOpen()
	{
		this.innerGate.ForceOpen();
		this.outerGate.ForceOpen();
	}
}
