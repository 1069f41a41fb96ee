/*
 * Damages each enemy once when a sticking object reports it, and ignores repeat reports until
 * EnemyUnstuck removes the enemy, after which the next report damages it again.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyStickToDamager : MonoBehaviour
{
	public float damageAmount = 0.4f;

	private List<Enemy> damagedEnemies = new List<Enemy>(10);

	public void EnemyStuck(Enemy enemy, Vector3 point)
	{
		if (!damagedEnemies.Contains(enemy))
		{
			damagedEnemies.Add(enemy);
			enemy.Damage(damageAmount, point, PrideTor.Vector3Zero, PrideTor.Vector3Zero, null, true, false);
		}
	}

	public void EnemyUnstuck(Enemy enemy)
	{
		int listIndex = damagedEnemies.IndexOf(enemy);
		if (listIndex >= 0)
		{
			damagedEnemies.RemoveAt(listIndex);
		}
	}
}
