/*
 * Holds per-weapon data as an asset: an addressable reference, hold type, shield and gun flags,
 * and type IDs.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

public class WeaponInfo : ScriptableObject
{
	public AssetReference assetRef;

	public Weapon.WeaponHoldType weaponHoldType;

	public bool isShield;

	public bool isGun;

	public short weaponTypeID = -1;

	public short shieldTypeID = -1;

	public bool canHoldWithShield = true;

	public bool canHoldWithShieldPlayer = true;
}
