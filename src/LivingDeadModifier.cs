/*
 * Under the LivingDead modifier, replaces each enemy found in the scene with a spawned undead one
 * at the same transform. Awake, unless NoWeapons is set, records each enemy's default weapon, or
 * failing that its non-combat animation's required weapon info, in arrays indexed like the
 * FindObjectsOfType result. Start queues every original for destruction and leaves listed skip
 * enemies unreplaced. Special enemies get their configured replacement and the rest become zombie
 * types. It ends by resetting LevelProgression and giving it the count of replaced enemies.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LivingDeadModifier : MonoBehaviour
{
    public BeneathEnemyInfo zombie;
    public BeneathEnemyInfo skeleton;
    public BeneathEnemyInfo tentacleMutant;
    public Enemy[] specialEnemies;
    public BeneathEnemyInfo[] specialEnemyReplacements;
    public Weapon[] specialEnemyWeapons;
    public WeaponInfo[] specialEnemyWeaponsI;
    public Enemy[] skipEnemies;
    Weapon[] defaultWeapons;
    WeaponInfo[] defaultWeaponInfos;
    /// <summary>
    /// Placeholder total given to LevelProgression while the replacements spawn, before the real
    /// count is set.
    /// </summary>
    const int NumActiveEnemies = 500;

    void Awake()
    {
        Enemy[] enemies = FindObjectsOfType<Enemy>();
        int numEnemies = enemies.Length;
        // Under NoWeapons these arrays stay all null, so ordinary replacements spawn with weapon
        // type -1.
        defaultWeapons = new Weapon[numEnemies];
        defaultWeaponInfos = new WeaponInfo[numEnemies];

        if (!LevelModifiers.IsModifierSet(LevelModifiers.Modifier.NoWeapons))
        {
            for (int eID = 0; eID < numEnemies; eID++)
            {
                if (enemies[eID] == null) continue;

                if (enemies[eID].defaultWeapon)
                {
                    defaultWeapons[eID] = enemies[eID].defaultWeapon;
                }
                else if (enemies[eID].nonCombatAnimaton)
                {
                    defaultWeaponInfos[eID] = enemies[eID].nonCombatAnimaton.requiredWeaponInfo;
                }
            }
        }
    }

    public IEnumerator Start()
    {
        if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.LivingDead))
        {
            Enemy.AdditionalSpawnInfo info = new Enemy.AdditionalSpawnInfo();
            info.nonCombatAnimation = Enemy.AdditionalSpawnInfo.NON_COMBAT_ANIMATION_ROLL_FOR_IT; // the hug-wall animation's index is not in the code
            info.faction = 1;
            Enemy[] allEnemies = FindObjectsOfType<Enemy>();
            int count = allEnemies.Length;
            // Starts at the number found and drops by one for each skipped enemy. For example, 40
            // found with 3 skipped gives 37.
            int numEnemiesActive = count;

            for (int i = 0; i < count; i++)
            {
                if (allEnemies[i] == null) continue;
                // Every original is queued for destruction, skipped or not.
                EnemyManager.EnemiesToDestroy.Add(allEnemies[i]);

                bool skip = false;
                if (skipEnemies != null)
                {
                    for (int j = 0; j < skipEnemies.Length; j++)
                    {
                        if (skipEnemies[j] == allEnemies[i])
                        {
                            numEnemiesActive--;
                            skip = true;
                            break;
                        }
                    }
                }

                if (!skip)
                {
                    bool isSpecial = false;
                    // specialEnemies, specialEnemyReplacements and specialEnemyWeapons are read as
                    // parallel arrays by index j. Unlike skipEnemies, specialEnemies is not
                    // null-checked.
                    for (int j = 0; j < specialEnemies.Length; j++)
                    {
                        if (specialEnemies[j] == allEnemies[i])
                        {
                            BeneathEnemyInfo enemyInfo = specialEnemyReplacements[j];
                            // Special replacements always use the first type their info lists.
                            Enemy.Type enemyType = enemyInfo.enemyType[0]; ;
                            // A random settings asset, or null when the info lists none.
                            EnemySettings settings = enemyInfo.enemySettings.Length > 0 ? enemyInfo.enemySettings[UnityEngine.Random.Range(0, enemyInfo.enemySettings.Length)] : null;
                            // Zombie and tentacle-mutant types keep the original's appearance, and
                            // other types pick a random appearance option. The weapon comes from
                            // the matching specialEnemyWeapons entry, or is -1 when that entry is
                            // null.
                            EntityManager.SpawnEnemy(allEnemies[i].transform, settings, enemyType == Enemy.Type.Zombie || enemyType == Enemy.Type.ZombieFast || enemyType == Enemy.Type.TentacleMutant || enemyType == Enemy.Type.TentacleMutantFlip ? allEnemies[i].eAppearance : enemyInfo.enemyAppearanceOptions[UnityEngine.Random.Range(0, enemyInfo.enemyAppearanceOptions.Length)], info, specialEnemyWeapons[j] != null ? specialEnemyWeapons[j].weaponTypeID : (short)-1, -1, enemyType);
                            isSpecial = true;
                            break;
                        }
                    }
                    if (!isSpecial)
                    {
                        // Ordinary enemies become a random type from the zombie info and keep
                        // their own appearance. They carry the weapon recorded in Awake at the
                        // same index, with the default weapon taking priority.
                        BeneathEnemyInfo enemyInfo = zombie;
                        Enemy.Type enemyType = enemyInfo.enemyType[UnityEngine.Random.Range(0, enemyInfo.enemyType.Length)];
                        EnemySettings settings = enemyInfo.enemySettings.Length > 0 ? enemyInfo.enemySettings[UnityEngine.Random.Range(0, enemyInfo.enemySettings.Length)] : null;
                        short weaponType = -1;
                        if (defaultWeapons[i]) weaponType = defaultWeapons[i].weaponTypeID;
                        else if (defaultWeaponInfos[i]) weaponType = defaultWeaponInfos[i].weaponTypeID;

                        EntityManager.SpawnEnemy(allEnemies[i].transform, settings, allEnemies[i].eAppearance, info, weaponType, -1, enemyType);
                    }
                }
            }

            // Resetting and then setting a total of 500 keeps the kill fraction far below 1 while
            // the replacements arrive.
            LevelProgression.Instance.Reset();
            LevelProgression.Instance.SetNumEnemies(NumActiveEnemies);

            yield return null;

            while (SpawnNextEnemy())
            {
                yield return null;
            }

            // The second reset clears kills counted during spawning before the final count is set.
            LevelProgression.Instance.Reset();
            LevelProgression.Instance.SetNumEnemies(numEnemiesActive);
        }
    }

    public bool SpawnNextEnemy()
    {
        return false;
    }
}
