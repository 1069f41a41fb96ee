/*
 * Marks the game as a sandbox when enabled and keeps two world text labels showing the spawned
 * enemy and weapon counts against their limits.
 */
using UnityEngine;
using TMPro;

public class SandboxLevel : MonoBehaviour
{
    public TextMeshPro enemiesSpawnedText;
    public TextMeshPro weaponsSpawnedText;

    void OnEnable()
    {
        GameManager.IsSandbox = true;
    }
    void Start()
    {

    }

    /// <summary>
    /// Starting at -1 makes the first Update write both labels, unless a count is itself -1.
    /// </summary>
    int previousNumSpawnedEnemies = -1;
    int previousNumSpawnedWeapons = -1;
    void Update()
    {
        // A label's text is rebuilt only when its count changes. For example, 3 enemies with a
        // limit of 10 gives "3/10" followed by the translated label text.
        if (previousNumSpawnedEnemies != WorldButtonSpawner.SpawnedEnemyCount)
        {
            previousNumSpawnedEnemies = WorldButtonSpawner.SpawnedEnemyCount;
            enemiesSpawnedText.text = string.Format("{0}/{1}", previousNumSpawnedEnemies, WorldButtonSpawner.MaxEnemySpawns) + " " + LocalisationManager.Translate("ENEMIES SPAWNED");
        }
        if (previousNumSpawnedWeapons != WorldButtonSpawner.SpawnedWeaponCount)
        {
            previousNumSpawnedWeapons = WorldButtonSpawner.SpawnedWeaponCount;
            weaponsSpawnedText.text = string.Format("{0}/{1}", previousNumSpawnedWeapons, WorldButtonSpawner.MaxWeaponSpawns) + " " + LocalisationManager.Translate("WEAPONS SPAWNED");
        }
    }
}
