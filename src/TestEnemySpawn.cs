/*
 * Test helper that spawns weapons for manual checks. It waits each frame until GameManager reports
 * no level is loading, then spawns weaponSpawns sets of five arena weapons in a row along x, two
 * units above the world origin, and removes itself.
 */
using UnityEngine;

public class TestEnemySpawn:MonoBehaviour {
    public int numInterceptors = 1;
    public int numFloatingHeads = 1;
    
    public int weaponSpawns = 1;
    // Update is called once per frame
    void Update () {
        // While a level is loading nothing happens, so the spawn is retried on later frames.
        if (!GameManager.LoadingNewLevel) {
            Vector3 spawnPos = Vector3.zero;
            Vector3 offset = Vector3.right;
            for (int i = 0; i < weaponSpawns; i++) {
                // The five prefabs sit at x offsets 0, 0.5, -0.5, 1 and -1. Every iteration reuses
                // the same positions, so a weaponSpawns value of 2 stacks two weapons at each
                // spot.
                EntityManager.CreateWeapon("NetObjects/Weapons/Arena/Axe", spawnPos + Vector3.up * 2,
                    Quaternion.identity, default, 0, 0, 0, 0, false, false, false, false, true, false, false);
                EntityManager.CreateWeapon("NetObjects/Weapons/Arena/FistSpikes", spawnPos + Vector3.up * 2 + offset * 0.5f,
                    Quaternion.identity, default, 0, 0, 0, 0, false, false, false, false, true, false, false);
                EntityManager.CreateWeapon("NetObjects/Weapons/Arena/Gladius", spawnPos + Vector3.up * 2- offset * 0.5f,
                    Quaternion.identity, default, 0, 0, 0, 0, false, false, false, false, true, false, false);
                EntityManager.CreateWeapon("NetObjects/Weapons/Arena/Spear", spawnPos + Vector3.up * 2+ offset * 1,
                    Quaternion.identity, default, 0, 0, 0, 0, false, false, false, false, true, false, false);
                EntityManager.CreateWeapon("NetObjects/Weapons/Arena/SpikedClub", spawnPos + Vector3.up * 2- offset * 1,
                    Quaternion.identity, default, 0, 0, 0, 0, false, false, false, false, true, false, false);

            }
            // Removes only this component, not its GameObject, so spawning happens exactly once.
            Destroy(this);
        }
    }
}    
