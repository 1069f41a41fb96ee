/*
 * Catalogue of weapon prefabs grouped by theme, each with a parallel WeaponInfo array, plus
 * flattened arrays under "Auto-Filled". proxies is parallel to all, so proxies[i] belongs to
 * all[i]. indicesShields maps a position in shields to its index in all, so every shield lookup
 * passes through that table to reach a proxy.
 */
using UnityEngine;

public class LevelEditorWeapons : MonoBehaviour
{
    public GameObject[] bikerBar;
    public GameObject[] disco;
    public GameObject[] prison;
    public GameObject[] pirateCove;
    public GameObject[] saloon;
    public GameObject[] arena;
    public GameObject[] beneath;
    public GameObject[] other;
    public GameObject[] shields;

    public WeaponInfo[] bikerBarI;
    public WeaponInfo[] discoI;
    public WeaponInfo[] prisonI;
    public WeaponInfo[] pirateCoveI;
    public WeaponInfo[] saloonI;
    public WeaponInfo[] arenaI;
    public WeaponInfo[] beneathI;
    public WeaponInfo[] otherI;
    public WeaponInfo[] shieldsI;

    [Header("Auto-Filled")]
    public GameObject[] all;
    public WeaponInfo[] allI;
    public Texture2D[] icons;
    public GameObject[] proxies;

    public int[] indicesAll;
    public int[] indicesAllNoShields;
    public int[] indicesBikerBar;
    public int[] indicesDisco;
    public int[] indicesPrison;
    public int[] indicesPirateCove;
    public int[] indicesSaloon;
    public int[] indicesArena;
    public int[] indicesBeneath;
    public int[] indicesOther;
    public int[] indicesShields;

    public GameObject GetProxyForWeapon(GameObject weapon)
    {
        // Linear search by reference. Returns null when the object is not in all.
        for (int i = all.Length, j = 0; j < i; j++)
        {
            if (all[j] == weapon)
            {
                return proxies[j];
            }
        }
        return null;
    }

    public GameObject GetProxyForWeapon(int weaponIndex)
    {
        int length = all.Length;
        if (weaponIndex >= 0 && weaponIndex < length)
        {
            return proxies[weaponIndex];
        }
        return null;
    }

    /// <summary>
    /// Reverse of indicesShields. If it holds {12, 15}, then 15 gives 1 and any other value gives
    /// -1.
    /// </summary>
    public int GetShieldIndex(int index)
    {
        for (int i = 0; i < indicesShields.Length; i++)
        {
            if (indicesShields[i] == index)
            {
                return i;
            }
        }
        return -1;
    }

    public int GetIndexFromShieldIndex(int index)
    {
        // No range check, so an index outside indicesShields throws IndexOutOfRangeException.
        return indicesShields[index];
    }

    public GameObject GetShield(int index)
    {
        if (index >= 0 && index < shields.Length)
        {
            return shields[index];
        }
        return null;
    }

    public GameObject GetProxyForShield(GameObject shield)
    {
        for (int i = shields.Length, j = 0; j < i; j++)
        {
            if (shields[j] == shield)
            {
                // Relies on shields[j] and indicesShields[j] referring to the same shield.
                return proxies[indicesShields[j]];
            }
        }
        return null;
    }

    public GameObject GetProxyForShield(int shieldIndex)
    {
        int length = shields.Length;
        if (shieldIndex >= 0 && shieldIndex < length)
        {
            return proxies[indicesShields[shieldIndex]];
        }
        return null;
    }
}
