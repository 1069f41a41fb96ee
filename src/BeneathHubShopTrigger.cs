/*
 * Switches the music manager to the Shop state while a player collider is inside this trigger, and
 * back to Arrival when one leaves.
 */
using UnityEngine;

public class BeneathHubShopTrigger : MonoBehaviour
{
	private void OnTriggerEnter(Collider otherCollider)
	{
		if (otherCollider.GetComponent<PTTRPlayer>())
		{
			PTTRMusicManager.SetState(PTTRMusicManager.State.Shop);
		}
	}

	private void OnTriggerExit(Collider otherCollider)
	{
		if (otherCollider.GetComponent<PTTRPlayer>())
		{
			PTTRMusicManager.SetState(PTTRMusicManager.State.Arrival);
		}
	}
}
