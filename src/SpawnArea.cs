/*
 * Spawns enemies or weapons at random points just above the top of this object's Renderer bounds,
 * which are cached when the component is enabled.
 */
using UnityEngine;

public class SpawnArea : MonoBehaviour
{
    private Bounds bounds;

    void OnEnable()
    {
        // The bounds are captured once per enable, so if the object moves, spawns use the old area
        // until it is enabled again.
        bounds = GetComponent<Renderer>().bounds;
    }

    /// <summary>
    /// Each enemy gets its own random position and yaw. A count of zero or less spawns nothing.
    /// </summary>
    public void SpawnEnemies(EnemySettings enemyType, int count, Enemy.AdditionalSpawnInfo additionalInfo, Enemy.Type bodyType = Enemy.Type.Normal)
    {
        for (int i = 0; i < count; i++)
        {
            EntityManager.SpawnEnemy(GetRandomPosition(), Quaternion.Euler(0.0f, Random.Range(0.0f, 360.0f), 0.0f), enemyType, EnemyAppearance.EnumEnemyAppearance.None, additionalInfo, -1, -1, bodyType, -1, -1, -1);
        }
    }

    public void SpawnWeapon(Weapon weaponType, int count = 1)
    {
        for (int i = 0; i < count; i++)
        {
            // Weapons get a fully random orientation on all three axes, not just yaw.
            Instantiate(weaponType, GetRandomPosition(), Quaternion.Euler(Random.Range(0.0f, 360.0f), Random.Range(0.0f, 360.0f), Random.Range(0.0f, 360.0f)));
        }
    }

    public Vector3 GetRandomPosition()
    {
        // X and z are uniform within the bounds, and y is 0.1 above the top face; for example, a
        // centre y of 1 with an extent of 0.5 gives 1.6.
        return new Vector3(bounds.center.x + Random.Range(-bounds.extents.x, bounds.extents.x), bounds.center.y + bounds.extents.y + 0.1f, bounds.center.z + Random.Range(-bounds.extents.z, bounds.extents.z));
    }
}
