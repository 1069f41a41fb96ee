/*
 * Asset pairing a weapon info and a melee weapon info with a next upgrade, unlock requirement,
 * chance, gold cost and shop display offsets.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions.Must;

public class BeneathWeaponInfo : ScriptableObject
{
    public WeaponInfo weaponInfo;
    public WeaponInfo weaponMeleeInfo;
    public BeneathWeaponInfo upgradeWeapon;
    public Beneath.ProgressionUpgrades upgrade;
    public bool isShield;
    public float chance = 1;
    [NonSerialized] public float chanceUsed = 1;
    public int goldCost = 500;

    public bool isDefault => upgrade == Beneath.ProgressionUpgrades.StaminaUpgrade1;
    public bool unlockedUpgrade => Beneath.IsUpgradeUnlocked(upgrade);

    public Vector3 shopOffsetPosition;
    /// <summary>
    /// Defaults to the identity rotation, since an all-zero quaternion is not a valid rotation.
    /// </summary>
    public Quaternion shopOffsetRotation = new Quaternion(0, 0, 0, 1);

}
