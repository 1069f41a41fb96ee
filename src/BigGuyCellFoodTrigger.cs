/*
 * Makes the big guy's faction friendly when a loose, unheld food weapon enters this trigger, and
 * starts combat for any weapon that enters. Only the host or single player runs it, and it removes
 * itself once the big guy is in combat or has been befriended.
 */
using UnityEngine;

public class BigGuyCellFoodTrigger : MonoBehaviour
{
    /// <summary>
    /// The faction that big guy belongs to.
    /// </summary>
    private const int BugGuyFaction = 10;
	public Enemy bigGuy;

	private void OnEnable ()
	{
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			Destroy(this);
		}
	}

	private void Update()
	{
		if (bigGuy.inCombat)
		{
			Destroy(this);
		}
	}

	private void OnTriggerEnter (Collider other)
	{
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			return;
		}

		if (other.attachedRigidbody)
		{
			Weapon weapon = other.attachedRigidbody.GetComponent<Weapon>();

			if (weapon)
			{
				if (weapon.food &&
					weapon.held == false)
				{
					// Fruit, and it's not being held
					bigGuy.attackPlayerFirst = false;
                    CharacterManager.FactionRelations[BugGuyFaction] = Enemy.PlayerRelation.Friendly;
					EnemyManager.RequiresRelationIconUpdate = true;

                    Destroy(this);
				}
				// This still runs in the food case, because Destroy above only takes effect at the
				// end of the frame.
				EntityManager.StartCombat();
			}
		}
	}
}
