/*
 * Damages a player passed to DoDamage by a fixed amount, marking fire as the death cause. One
 * cooldown of timeBetweenDamage is shared by every player touching this zone.
 */
using UnityEngine;

public class FireZoneConstantDamage : MonoBehaviour
{
	public float damage = 0.2f;
	public float timeBetweenDamage = 1f;
	private PTTRPlayer player;
	private float lastHitTime = -10f;

	public void DoDamage(PTTRPlayer player)
	{
		if (this.lastHitTime < Time.time - this.timeBetweenDamage)
		{
			this.lastHitTime = Time.time;
			player.deathMethod = PTTRPlayer.DeathMethod.Fire;
			player.FireDamage();
			player.SubtractHealth(this.damage);
		}
	}
}
