/*
 * Spawns random weapons and enemies in a SpawnArea on press, bounded by static caps shared by
 * every spawner. The counters only grow here; WorldButtonCleanUpSandbox resets the enemy count to
 * the number of live enemies.
 */
using UnityEngine;

public class WorldButtonSpawner : WorldButtonAction
{
	static public int MaxEnemySpawns = 100;
	static public int MaxWeaponSpawns = 100;

	static public int SpawnedEnemyCount = 0;
	static public int SpawnedWeaponCount = 0;

	public SpawnArea spawnArea;

	public int numWeaponsToSpawn;
	public Weapon[] weapons;

	public int numEnemiesToSpawn;
	public EnemySettings[] enemyTypes2;
	public Enemy.Type[] enemyTypes2BodyTypes;
	public int[] enemyTypes2Factions;
	public EnemyNonCombatAnimation[] enemyTypes2Animations;

	public override bool DoPressAction() {
		if(weapons != null && weapons.Length > 0) {
			// Each iteration checks the cap, so with 98 of 100 weapons spawned, a request for 5
			// adds only 2.
			for(int i = 0; i < numWeaponsToSpawn; ++i)
			{
				if (SpawnedWeaponCount < MaxWeaponSpawns) {
					spawnArea.SpawnWeapon(weapons[Random.Range(0, weapons.Length)]);
					SpawnedWeaponCount += 1;
				}
			}
		}

		if(enemyTypes2 != null && enemyTypes2.Length > 0) {
			for(int i = 0; i < numEnemiesToSpawn; ++i)
			{	
				if (SpawnedEnemyCount < MaxEnemySpawns) {
					// The other enemyTypes2 arrays are parallel and optional per index: a shorter
					// array leaves that value at its default, but each array must still be
					// non-null.
					int usedIndex = UnityEngine.Random.Range(0, enemyTypes2.Length);
                    Enemy.Type bodyType = Enemy.Type.Normal;
                    if (enemyTypes2BodyTypes.Length > usedIndex) {
                        bodyType = enemyTypes2BodyTypes[usedIndex];
                    }
					Enemy.AdditionalSpawnInfo info = new Enemy.AdditionalSpawnInfo();
					if(enemyTypes2Factions.Length > usedIndex) {
						info.faction = (short)enemyTypes2Factions[usedIndex];
					}
					if(enemyTypes2Animations.Length > usedIndex) {
						info.nonCombatAnimation = EntityManager.Instance.EnemyNonCombatAnimationIndex(enemyTypes2Animations[usedIndex]);
						// A lookup result of -1 is replaced with 32767.
						if(info.nonCombatAnimation == -1) info.nonCombatAnimation = 32767;
					}
					// In the sandbox, a spawn area below y -5 starts combat before the enemy is
					// spawned.
					if(GameManager.IsSandbox && spawnArea.transform.position.y < -5.0f) { // If in the void
						EntityManager.StartCombat();
					}
					spawnArea.SpawnEnemies(enemyTypes2[usedIndex], 1, info, bodyType);
					SpawnedEnemyCount += 1;
				}
			}
		}
		return true;
	}

	public override void DoUnpressAction() {
	}
}
