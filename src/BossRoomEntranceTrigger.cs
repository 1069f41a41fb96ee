/*
 * Works out, in single player or on the host, when all living players have entered a boss room
 * entrance and later when all have passed out of it. It passes each of these moments to whichever
 * of the necromancer, ISL or FIR room setups is assigned. OnEnable registers this trigger with
 * those setups, and Update polls CheckEntrance every frame. Clients only report their own enter
 * and exit to the host, and netCheck lets a check go ahead without a local player in the zone.
 */
using System;
using UnityEngine;

public class BossRoomEntranceTrigger : MonoBehaviour
{
	public NecromancerBossSetup necromancerRoom;

	public ISLBossSetup islRoom;

	public FIRBossSetup firRoom;

	private bool playerIsInZone;

	[NonSerialized]
	public bool hasTriggered;

	private Collider thisCollider;

	private void OnEnable()
	{
		this.thisCollider = base.GetComponent<Collider>();
		if (this.necromancerRoom)
		{
			this.necromancerRoom.bossRoomEntranceTrigger = this;
		}
		if (this.islRoom)
		{
			this.islRoom.bossRoomEntranceTrigger = this;
		}
		if (this.firRoom)
		{
			this.firRoom.bossRoomEntranceTrigger = this;
		}
	}

	public void Update()
	{
		this.CheckEntrance(false);
	}

	public void CheckEntrance(bool netCheck = false)
	{
		// Before triggering, the bounds checks run while a local player is in the zone or netCheck
		// is set. After triggering, they run once the local player is out of the zone, or on a
		// netCheck while GameManager.IsDead is true.
		if (NetworkManager.IsSinglePlayerOrHost && ((!this.hasTriggered && (this.playerIsInZone || netCheck)) || (this.hasTriggered && (!this.playerIsInZone || (netCheck && (!this.playerIsInZone || GameManager.IsDead))))))
		{
			// Completion needs every living player outside the collider bounds; the component then
			// disables itself, which ends the polling.
			if (this.hasTriggered && CharacterManager.AreAllLivingPlayersOutsideBounds(this.thisCollider.bounds))
			{
				if (this.necromancerRoom)
				{
					this.necromancerRoom.AllPlayersThroughEntrance();
				}
				if (this.islRoom)
				{
					this.islRoom.AllPlayersThroughEntrance();
				}
				if (this.firRoom)
				{
					this.firRoom.AllPlayersThroughEntrance();
				}
				base.enabled = false;
				return;
			}
			if (!this.hasTriggered && CharacterManager.AreAllLivingPlayersInsideBounds(this.thisCollider.bounds))
			{
				if (this.necromancerRoom)
				{
					this.necromancerRoom.AllPlayersInEntrance();
					// On entry the necromancer room widens this trigger's local x scale by 5, and
					// the ISL room by 10.
					base.transform.localScale = new Vector3(base.transform.localScale.x + 5f, base.transform.localScale.y, base.transform.localScale.z);
				}
				if (this.islRoom)
				{
					this.islRoom.AllPlayersInEntrance();
					base.transform.localScale = new Vector3(base.transform.localScale.x + 10f, base.transform.localScale.y, base.transform.localScale.z);
				}
				if (this.firRoom)
				{
					this.firRoom.AllPlayersInEntrance();
				}
				// Set after the setups are notified, so later checks wait for all players to
				// leave.
				this.hasTriggered = true;
			}
		}
	}

	private void OnTriggerEnter(Collider otherCollider)
	{
		if (otherCollider.GetComponent<PTTRPlayer>())
		{
			this.playerIsInZone = true;
			// Clients send 1 to the host on enter and 0 on exit.
			if (NetworkManager.IsMultiplayerAndNotHost)
			{
				NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Host, null, PTTRNet.OneByteArray(1, PTTRNet.MessageTypeBossRoomEntranceTrigger), PTTRNet.MessageTypeBossRoomEntranceTrigger);
			}
		}
	}

	private void OnTriggerExit(Collider otherCollider)
	{
		if (otherCollider.GetComponent<PTTRPlayer>())
		{
			this.playerIsInZone = false;
			if (NetworkManager.IsMultiplayerAndNotHost)
			{
				NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Host, null, PTTRNet.OneByteArray(0, PTTRNet.MessageTypeBossRoomEntranceTrigger), PTTRNet.MessageTypeBossRoomEntranceTrigger);
			}
		}
	}
}
