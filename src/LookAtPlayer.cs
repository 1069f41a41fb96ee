/*
 * Turns this object to face the player's target shoot position every LateUpdate.
 */
using UnityEngine;

public class LookAtPlayer : MonoBehaviour
{
	private void LateUpdate()
	{
		PTTRPlayer player = CharacterManager.player;
		if (player)
		{
			base.transform.LookAt(player.GetTargetShootPosition());
		}
	}
}
