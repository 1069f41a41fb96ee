/*
 * Trigger volume that starts its owning Trap when something enters, provided combat has begun or
 * the game is outside arena modes. Clients forward player contacts to the host. The host itself
 * accepts enemies, players, weapons and body parts of living enemies.
 */
using UnityEngine;

public class TrapPressurePlate : MonoBehaviour
{
	public Trap trap;

	void OnTriggerEnter(Collider other)
	{
		if (Arena.CombatStarted || !GameManager.IsArena && !GameManager.IsEndlessArena)
		{
			if (NetworkManager.IsMultiplayerAndNotHost)
			{
				var thisPlayer = other.GetComponent<PTTRPlayer>();
				if (thisPlayer)
				{
					trap.ClientTriggerTrap(false);
				}
			}
			else
			{
				bool trigger = false;
				var enemy = other.GetComponentInParent<Enemy>();
				if (enemy)
				{
					trigger = true;
				}
				if (!trigger)
				{
					var thisPlayer = other.GetComponent<PTTRPlayer>();
					if (thisPlayer)
					{
						trigger = true;
					}
				}
				if (!trigger)
				{
					var weapon = other.GetComponentInParent<Weapon>();
					if (weapon)
					{
						trigger = true;
					}
				}
				if (!trigger)
				{
					var bodyPart = other.GetComponent<Bodypart>();
					if (bodyPart && bodyPart.enemy && !bodyPart.enemy.isDead)
					{
						trigger = true;
					}
				}
				
				if (trigger)
				{
					// Timed traps are not fired directly. Setting progress to 1 makes the host's
					// next Update activate them through the normal path.
					if (trap.timedActivation)
					{
						if (!trap.activated)
						{
							trap.nextStateProgress = 1f;
						}
					}
					else
					{
						trap.ActivateTrap(false);
						trap.activated = true;
					}
				}
			}
		}
	}
}
