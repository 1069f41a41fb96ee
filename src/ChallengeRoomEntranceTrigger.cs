/*
 * Tracks players entering the airlock's trigger volume. On the host or in single player,
 * CheckEntrance calls AllPlayersInEntrance once every living player is inside this collider's
 * bounds. After the zone is left, it calls AllPlayersThroughEntrance and disables itself. Clients
 * send enter and exit messages to the host instead. netCheck lets a caller skip the local presence
 * test.
 */
using UnityEngine;

public class ChallengeRoomEntranceTrigger : MonoBehaviour
{
	public ChallengeRoomAirlock airlock;

	private bool playerIsInZone;

	private bool hasTriggered;

	private Collider thisCollider;

	private void OnEnable()
	{
		this.thisCollider = base.GetComponent<Collider>();
		// Registers with the airlock on every enable, so airlock must be assigned before this
		// runs.
		this.airlock.airlockTrigger = this;
	}

	public void Update()
	{
		this.CheckEntrance(false);
	}

	public void CheckEntrance(bool netCheck = false)
	{
		if(NetworkManager.IsSinglePlayerOrHost)
		{
			if(!this.hasTriggered && (this.playerIsInZone || netCheck))
			{
				// Every living player must be inside the bounds; one player alone in the zone does
				// not trigger it.
				if(CharacterManager.AreAllLivingPlayersInsideBounds(this.thisCollider.bounds))
				{
					if(this.airlock)
					{
						this.airlock.AllPlayersInEntrance();
					}
					this.hasTriggered = true;
					return;
				}
			}
			else if(this.hasTriggered && (!this.playerIsInZone || netCheck))
			{
				if(this.airlock)
				{
					this.airlock.AllPlayersThroughEntrance();
				}
				base.enabled = false;
			}
		}
	}

	private void OnTriggerEnter(Collider otherCollider)
	{
		if(otherCollider.GetComponent<PTTRPlayer>())
		{
			this.playerIsInZone = true;
			if(NetworkManager.IsMultiplayerAndNotHost && this.airlock)
			{
				if(this.airlock.challengeRoom)
				{
					// The last payload byte before the type is 1 for enter and 0 for exit. A
					// challenge room takes priority over a captive room, and its index is sent as
					// a single byte.
					NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Host, null, PTTRNet.TwoByteArray((byte)this.airlock.challengeRoom.index, 1, PTTRNet.MessageTypeChallengeAirlockTrigger), PTTRNet.MessageTypeChallengeAirlockTrigger);
					return;
				}
				if(this.airlock.captiveRoom)
				{
					NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Host, null, PTTRNet.OneByteArray(1, PTTRNet.MessageTypeCaptiveAirlockTrigger), PTTRNet.MessageTypeCaptiveAirlockTrigger);
				}
			}
		}
	}

	private void OnTriggerExit(Collider otherCollider)
	{
		if(otherCollider.GetComponent<PTTRPlayer>())
		{
			this.playerIsInZone = false;
			if(NetworkManager.IsMultiplayerAndNotHost && this.airlock)
			{
				if(this.airlock.challengeRoom)
				{
					NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Host, null, PTTRNet.TwoByteArray((byte)this.airlock.challengeRoom.index, 0, PTTRNet.MessageTypeChallengeAirlockTrigger), PTTRNet.MessageTypeChallengeAirlockTrigger);
					return;
				}
				if(this.airlock.captiveRoom)
				{
					NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Host, null, PTTRNet.OneByteArray(0, PTTRNet.MessageTypeCaptiveAirlockTrigger), PTTRNet.MessageTypeCaptiveAirlockTrigger);
				}
			}
		}
	}
}
