/*
 * Applies the weapon level modifiers at start. With NoWeapons, any enemy holding a weapon drops
 * it, and then every Weapon in the scene is destroyed. With RandomWeapons, each weapon that is
 * neither held nor claimed is replaced, at the same pose, by one picked at random from weaponsI.
 * NoWeapons takes priority when both modifiers are set.
 */
using UnityEngine;

public class RandomWeapons : MonoBehaviour
{
    public Weapon[] weapons;
    public WeaponInfo[] weaponsI;
    void Start()
    {
        if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.NoWeapons))
        {
            // This local array hides the weapons field, which is not read here.
            Weapon[] weapons = FindObjectsOfType<Weapon>();
            for (int i = 0; i < weapons.Length; i++)
            {
                if (weapons[i].held)
                {
                    Enemy enemy = weapons[i].characterHolding.GetEnemy();
                    if (enemy) enemy.DropWeapon();
                }
                Destroy(weapons[i].gameObject);
            }
        }
        else if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.RandomWeapons))
        {
            Weapon[] weapons = FindObjectsOfType<Weapon>();
            for (int i = 0; i < weapons.Length; i++)
            {
                if (!weapons[i].held && !weapons[i].claimed)
                {
                    Vector3 position = weapons[i].transform.position;
                    Quaternion rotation = weapons[i].transform.rotation;
                    // The integer form of Random.Range excludes its upper bound, so any index from
                    // 0 to Length-1 can be picked.
                    EntityManager.CreateWeapon(weaponsI[UnityEngine.Random.Range(0, weaponsI.Length)].assetRef, position, rotation, Vector3.zero, 0UL, 0u, 0u, 0, false, false, false, true, false, false, false, false, false, 0, 0);
                    Destroy(weapons[i].gameObject);
                }
            }
        }
    }
}
