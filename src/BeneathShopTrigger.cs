/*
 * While a player collider is inside this trigger, sets both the Beneath shop flag and the game's
 * non-combat zone flag; leaving clears both.
 */
using UnityEngine;

public class BeneathShopTrigger : MonoBehaviour
{
	private void OnTriggerEnter(Collider otherCollider)
	{
		if (otherCollider.GetComponent<PTTRPlayer>())
		{
			Beneath.InShop = true;
			GameManager.InNonCombatZone = true;
		}
	}

	private void OnTriggerExit(Collider otherCollider)
	{
		if (otherCollider.GetComponent<PTTRPlayer>())
		{
			Beneath.InShop = false;
			GameManager.InNonCombatZone = false;
		}
	}
}
