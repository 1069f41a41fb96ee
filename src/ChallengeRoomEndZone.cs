/*
 * When a player is inside the trigger, the host or single-player game tells the parent
 * ChallengeRoom once. After the player leaves again, the component disables itself.
 */
using UnityEngine;

public class ChallengeRoomEndZone : MonoBehaviour
{
	private bool playerIsInZone;

	private bool hasTriggered;

	public void Update()
	{
		if(NetworkManager.IsSinglePlayerOrHost)
		{
			if(!this.hasTriggered && this.playerIsInZone)
			{
				// hasTriggered is never reset, so ReachedEndZone fires at most once.
				this.hasTriggered = true;
				base.GetComponentInParent<ChallengeRoom>().ReachedEndZone();
				return;
			}
			if(this.hasTriggered && !this.playerIsInZone)
			{
				base.enabled = false;
			}
		}
	}

	private void OnTriggerEnter(Collider otherCollider)
	{
		if(otherCollider.GetComponent<PTTRPlayer>())
		{
			this.playerIsInZone = true;
		}
	}

	private void OnTriggerExit(Collider otherCollider)
	{
		if(otherCollider.GetComponent<PTTRPlayer>())
		{
			this.playerIsInZone = false;
		}
	}
}
