/*
 * Handles per-level bookkeeping and effect spawning for the entity manager singleton. Level
 * changes call NewLevel, UnloadingLevel and EndLevel, which empty the static weapon queues, the
 * highlight arrays and the player references. LateUpdate runs the queued weapon assignments and
 * counts down charged weapons every frame. CreateCustomAppearances allocates shared materials and
 * appearance assets, and OnDestroy later destroys them using the same counts of 20 and 12. Weapon
 * spawns and entity effects go out through the network layer as parameter arrays or hand-packed
 * byte packets, and blood effects come from a pool first, with a prefab chosen by blood type
 * instantiated only when the pool yields nothing.
 */
using System;
using TNet;
using UnityEngine;
using UnityEngine.AddressableAssets;

public partial class EntityManager : MonoBehaviour
{
	/// <summary>
	/// Destroys the materials and appearance assets created in CreateCustomAppearances, releases
	/// the random-face and static weapon data, and clears the singleton so static helpers stop
	/// reaching this instance.
	/// </summary>
	private void OnDestroy()
	{
		// Uses Unity's object truthiness, so a material that was already destroyed is skipped as
		// well as a null one.
		if (SkeletonFlashMaterial)
		{
			UnityEngine.Object.DestroyImmediate(SkeletonFlashMaterial);
		}
		// The bound of 20 must match the material loop in CreateCustomAppearances, or some
		// materials would stay allocated.
		for (int i = 0; i < 20; i++)
		{
			if (customAppearancesHeadMaterials[i] != null)
			{
				UnityEngine.Object.DestroyImmediate(customAppearancesHeadMaterials[i]);
			}
			if (customAppearancesAngryMaterials[i] != null)
			{
				UnityEngine.Object.DestroyImmediate(customAppearancesAngryMaterials[i]);
			}
			if (customAppearancesBlinkMaterials[i] != null)
			{
				UnityEngine.Object.DestroyImmediate(customAppearancesBlinkMaterials[i]);
			}
			if (customAppearancesWinceMaterials[i] != null)
			{
				UnityEngine.Object.DestroyImmediate(customAppearancesWinceMaterials[i]);
			}
			if (customAppearancesPainMaterials[i] != null)
			{
				UnityEngine.Object.DestroyImmediate(customAppearancesPainMaterials[i]);
			}
			if (customAppearancesDeadMaterials[i] != null)
			{
				UnityEngine.Object.DestroyImmediate(customAppearancesDeadMaterials[i]);
			}
			if (customAppearancesBodyMaterials[i] != null)
			{
				UnityEngine.Object.DestroyImmediate(customAppearancesBodyMaterials[i]);
			}
			if (customAppearancesBodyNonVoxelMaterials[i] != null)
			{
				UnityEngine.Object.DestroyImmediate(customAppearancesBodyNonVoxelMaterials[i]);
			}
		}
		// The bound of 12 matches the number of custom appearance assets created in
		// CreateCustomAppearances.
		for (int j = 0; j < 12; j++)
		{
			if (customAppearances[j] != null)
			{
				UnityEngine.Object.DestroyImmediate(customAppearances[j]);
			}
		}
		EntityManager.UnloadRandomFace();
		EntityManager.CleanStaticWeaponData();
		// Cleared last, because UnloadRandomFace and CleanStaticWeaponData run while the instance
		// is still registered.
		EntityManager.Instance = null;
	}

	/// <summary>
	/// Runs after every Update, so weapon assignments queued during the frame are applied once all
	/// scripts have moved. The list is then emptied so no assignment runs twice.
	/// </summary>
	private void LateUpdate()
	{
		int assignmentCount = EntityManager.WeaponAssignments.Count;
		for (int i = 0; i < assignmentCount; i++)
		{
			EntityManager.WeaponAssignments[i].Assign();
		}
		EntityManager.WeaponAssignments.Clear();
		// Charged weapons count down by frame time, and each one is uncharged and removed when its
		// timer reaches zero or below.
		int chargedCount = EntityManager.ChargedWeapons.Count;
		for (int j = 0; j < chargedCount; j++)
		{
			EntityManager.ChargedWeapons[j].chargeWeaponTime -= Time.deltaTime;
			if (EntityManager.ChargedWeapons[j].chargeWeaponTime <= 0f)
			{
				EntityManager.UnchargeWeapon(EntityManager.ChargedWeapons[j]);
				// Removing at j moves the next entry into slot j. Decrementing j and the cached
				// count makes the loop check that entry next. Example: with [A, B, C], if B
				// expires at j = 1, then j drops to 0, the loop advances it to 1, and C is checked
				// with a count of 2.
				EntityManager.ChargedWeapons.RemoveAt(j);
				j--;
				chargedCount--;
			}
		}
	}

	/// <summary>
	/// Builds a two-way table between network object paths and their array index as a ushort. With
	/// a duplicate path, the string-to-ID entry keeps the later index, while both IDs map back to
	/// the same string. Indices above 65535 would wrap when cast to ushort.
	/// </summary>
	private void BuildCommonStringMap()
	{
		int pathCount = this.allNetObjectPaths.Length;
		for (int i = 0; i < pathCount; i++)
		{
			EntityManager.CommonStrings[this.allNetObjectPaths[i]] = (ushort)i;
			EntityManager.CommonStringsIDs[(ushort)i] = this.allNetObjectPaths[i];
		}
	}

	/// <summary>
	/// Fills parallel arrays in which entry i holds the string hash of the name of enemySettings[i]
	/// or enemyAppearances[i], so lookups can compare ints instead of names. The arrays are
	/// reallocated on each call, so their lengths always match the source arrays.
	/// </summary>
	private void BuildArrayNamesHashesArrays()
	{
		int settingsCount = this.enemySettings.Length;
		this.enemySettingsNamesHashes = new int[settingsCount];
		for (int i = 0; i < settingsCount; i++)
		{
			this.enemySettingsNamesHashes[i] = this.enemySettings[i].name.GetHashCode();
		}
		int appearanceCount = this.enemyAppearances.Length;
		this.enemyAppearancesNamesHashes = new int[appearanceCount];
		for (int j = 0; j < appearanceCount; j++)
		{
			this.enemyAppearancesNamesHashes[j] = this.enemyAppearances[j].name.GetHashCode();
		}
	}

	/// <summary>
	/// Keys each item info by its itemType. If two infos share a type, the later one in the array
	/// wins. The map is not cleared first, so entries from an earlier call stay unless overwritten.
	/// </summary>
	public void BuildItemInfoMap()
	{
		int itemInfoCount = this.itemInfos.Length;
		for (int i = 0; i < itemInfoCount; i++)
		{
			this.itemInfoMap[this.itemInfos[i].itemType] = this.itemInfos[i];
		}
	}

	/// <summary>
	/// Allocates 20 sets of head, expression and body materials from the standard shaders, and 12
	/// blank EnemyAppearance assets marked isCustom. Everything created here is owned by the
	/// manager and destroyed in OnDestroy.
	/// </summary>
	private void CreateCustomAppearances()
	{
		// The six head-expression materials all share the head shader; only the two body variants
		// use their own shaders.
		for (int i = 0; i < 20; i++)
		{
			EntityManager.customAppearancesHeadMaterials[i] = new Material(this.standardHeadShader);
			EntityManager.customAppearancesAngryMaterials[i] = new Material(this.standardHeadShader);
			EntityManager.customAppearancesBlinkMaterials[i] = new Material(this.standardHeadShader);
			EntityManager.customAppearancesWinceMaterials[i] = new Material(this.standardHeadShader);
			EntityManager.customAppearancesPainMaterials[i] = new Material(this.standardHeadShader);
			EntityManager.customAppearancesDeadMaterials[i] = new Material(this.standardHeadShader);
			EntityManager.customAppearancesBodyMaterials[i] = new Material(this.standardBodyShader);
			EntityManager.customAppearancesBodyNonVoxelMaterials[i] = new Material(this.standardBodyNonVoxelShader);
		}
		for (int j = 0; j < 12; j++)
		{
			EntityManager.customAppearances[j] = ScriptableObject.CreateInstance<EnemyAppearance>();
			// The index in the name tells the appearance assets apart, for example
			// "CustomAppearance 3" for slot 3.
			EntityManager.customAppearances[j].name = "CustomAppearance " + j.ToString();
			EntityManager.customAppearances[j].isCustom = true;
		}
		EntityManager.LoadRandomFace(this.standardHeadShader, this.standardBodyShader, this.standardBodyNonVoxelShader);
	}

	/// <summary>
	/// Drops every static reference to the current level's player, highlighted and outlined
	/// weapons, and highlight and outline objects. Array lengths are kept; only their slots are
	/// nulled.
	/// </summary>
	public static void EndLevel()
	{
		EntityManager.MainPlayer = null;
		EntityManager.MainPlayerCollider = null;
		EntityManager.MainPlayerTransform = null;
		EntityManager.HighlightedWeapon = null;
		int outlinedCount = EntityManager.OutlinedWeapon.Length;
		for (int i = 0; i < outlinedCount; i++)
		{
			EntityManager.OutlinedWeapon[i] = null;
		}
		EntityManager.HighlightedButton = null;
		// The slots are nulled before Clear empties the list.
		int highlightedCount = EntityManager.HighlightedWeapons.Count;
		for (int j = 0; j < highlightedCount; j++)
		{
			EntityManager.HighlightedWeapons[j] = null;
		}
		EntityManager.HighlightedWeapons.Clear();
		// Each inner array is emptied slot by slot before its list entry is nulled, and the list
		// itself is then cleared.
		for (int k = 0; k < EntityManager.HighlightedWeaponsObjects.Count; k++)
		{
			for (int l = 0; l < EntityManager.HighlightedWeaponsObjects[k].Length; l++)
			{
				EntityManager.HighlightedWeaponsObjects[k][l] = null;
			}
			EntityManager.HighlightedWeaponsObjects[k] = null;
		}
		EntityManager.HighlightedWeaponsObjects.Clear();
		int highlightObjectCount = EntityManager.HighlightObjects.Length;
		for (int m = 0; m < highlightObjectCount; m++)
		{
			EntityManager.HighlightObjects[m] = null;
		}
		int outlineObjectCount = EntityManager.OutlineObjects.Length;
		for (int n = 0; n < outlineObjectCount; n++)
		{
			EntityManager.OutlineObjects[n] = null;
		}
	}

	/// <summary>
	/// Empties the charged-weapon list without uncharging its weapons. Each pending assignment gets
	/// Clear called on it before the list is emptied, so none of them runs in the next LateUpdate.
	/// </summary>
	public static void UnloadingLevel()
	{
		EntityManager.ChargedWeapons.Clear();
		for (int i = 0; i < EntityManager.WeaponAssignments.Count; i++)
		{
			EntityManager.WeaponAssignments[i].Clear();
		}
		EntityManager.WeaponAssignments.Clear();
	}

	/// <summary>
	/// Prepares static state for a new level: empties the highlight array, stops combat, resets the
	/// voxel weapons and blood pool, and clears the weapon queues the same way UnloadingLevel does.
	/// It also resets spawn flags and counters and sets the fog keyword.
	/// </summary>
	public static void NewLevel()
	{
		EntityManager.HighlightObjects = new GameObject[0];
		EntityManager.StopCombat();
		VoxelWeaponManager.Clear();
		EntityManager.ResetBloodPool();
		EntityManager.CleanStaticWeaponData();
		EntityManager.ChargedWeapons.Clear();
		for (int i = 0; i < EntityManager.WeaponAssignments.Count; i++)
		{
			EntityManager.WeaponAssignments[i].Clear();
		}
		EntityManager.WeaponAssignments.Clear();
		// Spawning of enemies and weapons is turned off at level start, while enemies are allowed
		// to start combat.
		EntityManager.CanSpawnEnemies = false;
		EntityManager.CanSpawnWeapons = false;
		EntityManager.EnemiesCanStartCombat = true;
		WorldButtonSpawner.SpawnedEnemyCount = 0;
		WorldButtonSpawner.SpawnedWeaponCount = 0;
		// USEFOGTEX is a global shader keyword, so it is turned on or off for every material at
		// once depending on GameManager.IsBeneath.
		if (GameManager.IsBeneath)
		{
			Shader.EnableKeyword("USEFOGTEX");
			return;
		}
		Shader.DisableKeyword("USEFOGTEX");
	}

	/// <summary>
	/// Spawns a weapon over the network from an addressable reference that is first resolved to a
	/// short index. A zero position together with an identity rotation marks a spawn without a
	/// placed transform.
	/// </summary>
	public static void CreateWeapon(AssetReference weapon, Vector3 position, Quaternion rotation, Vector3 startVelocity, ulong playerID = 0UL, uint enemyNetworkID = 0U, uint parentID = 0U, ushort gold = 0, bool wasHeldByAPlayer = false, bool fixedJoint = false, bool kinematicBeforePickup = false, bool canBePickedUpByEnemies = true, bool unbreakable = false, bool staticWeaponProp = false, bool shop = false, bool freezePositionAndRotation = false, bool enchanted = false, ushort metaData = 0, ushort metaData2 = 0)
	{
		short weaponReferenceIndex = EntityManager.Instance.GetWeaponReferenceIndex(weapon);
		if (position.x == 0f && position.y == 0f && position.z == 0f && rotation == PrideTor.QuaternionIdentity)
		{
			// With no player, no parent and metaData below 65435, the shorter enemy-spawn call is
			// used, sending only the enemy network ID and the two flag masks; position, gold,
			// velocity and metaData are not sent.
			if (playerID == 0UL && parentID == 0U && metaData < 65435)
			{
				NetObjectManager.InstantiateWeapon(PTTRNet.RCC_WeaponSpawnForEnemy, weaponReferenceIndex, false, new object[]
				{
					enemyNetworkID,
					EntityManager.CreateWeaponInstanceBoolsMask(fixedJoint, kinematicBeforePickup, false, canBePickedUpByEnemies, unbreakable, staticWeaponProp, shop, freezePositionAndRotation),
					EntityManager.CreateWeaponInstanceBoolsMask2(enchanted)
				});
				return;
			}
			// A zero transform with a player, a parent or a high metaData uses the full spawn call
			// with the zero position and identity rotation unchanged.
			NetObjectManager.InstantiateWeapon(PTTRNet.RCC_WeaponSpawn, weaponReferenceIndex, false, new object[]
			{
				position,
				rotation,
				playerID,
				enemyNetworkID,
				parentID,
				gold,
				startVelocity,
				wasHeldByAPlayer,
				EntityManager.CreateWeaponInstanceBoolsMask(fixedJoint, kinematicBeforePickup, false, canBePickedUpByEnemies, unbreakable, staticWeaponProp, shop, freezePositionAndRotation),
				EntityManager.CreateWeaponInstanceBoolsMask2(enchanted),
				metaData,
				metaData2
			});
			return;
		}
		else
		{
			// When a player ID is given, the rotation is overwritten with x = -1000, y = 0, z = 0,
			// w = -1, and position.z with 0, before being sent in the full spawn call.
			if (playerID != 0UL)
			{
				rotation.x = -1000f;
				rotation.y = 0f;
				rotation.z = 0f;
				rotation.w = -1f;
				position.z = 0f;
			}
			NetObjectManager.InstantiateWeapon(PTTRNet.RCC_WeaponSpawn, weaponReferenceIndex, false, new object[]
			{
				position,
				rotation,
				playerID,
				enemyNetworkID,
				parentID,
				gold,
				startVelocity,
				wasHeldByAPlayer,
				EntityManager.CreateWeaponInstanceBoolsMask(fixedJoint, kinematicBeforePickup, false, canBePickedUpByEnemies, unbreakable, staticWeaponProp, shop, freezePositionAndRotation),
				EntityManager.CreateWeaponInstanceBoolsMask2(enchanted),
				metaData,
				metaData2
			});
			return;
		}
	}

	/// <summary>
	/// Path-based overload that always uses the full spawn call. The weapon index is resolved from
	/// weaponpath instead of an addressable reference.
	/// </summary>
	public static void CreateWeapon(string weaponpath, Vector3 position, Quaternion rotation, Vector3 startVelocity, ulong playerID = 0UL, uint enemyNetworkID = 0U, uint parentID = 0U, ushort gold = 0, bool wasHeldByAPlayer = false, bool fixedJoint = false, bool kinematicBeforePickup = false, bool canBePickedUpByEnemies = true, bool unbreakable = false, bool staticWeaponProp = false, bool shop = false, float health = 0f, int hitCount = 0, int blockCount = 0, int ammo = 0, bool store = false, bool freezePositionAndRotation = false, bool enchanted = false, ushort metaData = 0, ushort metaData2 = 0)
	{
		// A non-zero health takes over the rotation and position.z fields to carry state. For
		// example, health 50, hitCount 3, blockCount 1, store true and ammo 6 send rotation (50,
		// 3, 1, 1) and position.z = 6. With zero health, the caller's transform is sent unchanged.
		if (health != 0f)
		{
			rotation.x = health;
			rotation.y = hitCount;
			rotation.z = blockCount;
			rotation.w = (store ? 1f : -1f);
			position.z = ammo;
		}
		NetObjectManager.InstantiateWeapon(PTTRNet.RCC_WeaponSpawn, EntityManager.Instance.WeaponIndexFromPath(weaponpath), false, new object[]
		{
			position,
			rotation,
			playerID,
			enemyNetworkID,
			parentID,
			gold,
			startVelocity,
			wasHeldByAPlayer,
			EntityManager.CreateWeaponInstanceBoolsMask(fixedJoint, kinematicBeforePickup, false, canBePickedUpByEnemies, unbreakable, staticWeaponProp, shop, freezePositionAndRotation),
			EntityManager.CreateWeaponInstanceBoolsMask2(enchanted),
			metaData,
			metaData2
		});
	}

	/// <summary>
	/// Returns a random prefab from the array for the given impact type, because Random.Range with
	/// int arguments excludes the upper bound. Each array used must have at least one element.
	/// Types without a case return null.
	/// </summary>
	public GameObject GetImpactEffectForType(EntityManager.ImpactEffect impactEffect)
	{
		switch (impactEffect)
		{
		case EntityManager.ImpactEffect.Dirt:
			return this.impactEffect_Dirt[UnityEngine.Random.Range(0, this.impactEffect_Dirt.Length)];
		case EntityManager.ImpactEffect.Rock:
			return this.impactEffect_Rock[UnityEngine.Random.Range(0, this.impactEffect_Rock.Length)];
		case EntityManager.ImpactEffect.Generic:
			return this.impactEffect_Generic[UnityEngine.Random.Range(0, this.impactEffect_Generic.Length)];
		case EntityManager.ImpactEffect.Golem:
			return this.impactEffect_Golem[UnityEngine.Random.Range(0, this.impactEffect_Golem.Length)];
		case EntityManager.ImpactEffect.CrystalEntity:
			return this.impactEffect_CrystalEntity[UnityEngine.Random.Range(0, this.impactEffect_CrystalEntity.Length)];
		case EntityManager.ImpactEffect.BloodSplatter:
			return this.impactEffect_BloodSplatter[UnityEngine.Random.Range(0, this.impactEffect_BloodSplatter.Length)];
		case EntityManager.ImpactEffect.MouthBlood:
			return this.impactEffect_MouthBlood[UnityEngine.Random.Range(0, this.impactEffect_MouthBlood.Length)];
		case EntityManager.ImpactEffect.Hydra:
			return this.impactEffect_Hydra[UnityEngine.Random.Range(0, this.impactEffect_Hydra.Length)];
		case EntityManager.ImpactEffect.Bone:
			return this.impactEffect_Bone[UnityEngine.Random.Range(0, this.impactEffect_Bone.Length)];
		case EntityManager.ImpactEffect.BoneDark:
			return this.impactEffect_BoneDark[UnityEngine.Random.Range(0, this.impactEffect_BoneDark.Length)];
		case EntityManager.ImpactEffect.Dust:
			return this.impactEffect_Dust[UnityEngine.Random.Range(0, this.impactEffect_Dust.Length)];
		default:
			return null;
		}
	}

	/// <summary>
	/// Stores the player in both CharacterManager and EntityManager and caches its transform and
	/// collider, which EndLevel later clears. The collider is null if the player object has none.
	/// </summary>
	public static void SetPlayer(PTTRPlayer player)
	{
		UnityEngine.Debug.Log("Set Player " + GameManager.CurrentLevel);
		CharacterManager.player = player;
		EntityManager.MainPlayer = player;
		EntityManager.MainPlayerTransform = player.transform;
		EntityManager.MainPlayerCollider = player.GetComponent<Collider>();
	}

	/// <summary>
	/// Builds an 18-byte effect packet: the compressed position in bytes 0–7, the compressed
	/// forward in 8–9, the effect type in 10, the compressed up in 11–12, the parent ID in 13–16,
	/// and the message type with the level bit in 17. A parent ID of 0 falls back to the 14-byte
	/// form without a parent.
	/// </summary>
	public static byte[] PrepareEntityEffectPacket(uint parentID, Vector3 position, Vector3 forward, Vector3 up, byte effectType)
	{
		if (parentID == 0U)
		{
			return EntityManager.PrepareEntityEffectPacket(position, forward, up, effectType);
		}
		byte[] packet = new byte[18];
		PTTRNet.CompressPosition(position, ref packet, 0, false);
		Array.Copy(BitConverter.GetBytes(JALVIRIOCompression.CompressDirectionVectorToUInt16(forward)), 0, packet, 8, 2);
		packet[10] = effectType;
		Array.Copy(BitConverter.GetBytes(JALVIRIOCompression.CompressDirectionVectorToUInt16(up)), 0, packet, 11, 2);
		// BitConverter writes the uint in the machine's byte order.
		Array.Copy(BitConverter.GetBytes(parentID), 0, packet, 13, 4);
		packet[17] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeSyncEntityEffect);
		return packet;
	}

	/// <summary>
	/// A 16-byte variant without an up vector: position in 0–7, forward in 8–9, effect type in 10,
	/// parent ID in 11–14, and message byte in 15. A parent ID of 0 falls back to the 12-byte form.
	/// </summary>
	public static byte[] PrepareEntityEffectPacket(uint parentID, Vector3 position, Vector3 forward, byte effectType)
	{
		if (parentID == 0U)
		{
			return EntityManager.PrepareEntityEffectPacket(position, forward, effectType);
		}
		byte[] packet = new byte[16];
		PTTRNet.CompressPosition(position, ref packet, 0, false);
		Array.Copy(BitConverter.GetBytes(JALVIRIOCompression.CompressDirectionVectorToUInt16(forward)), 0, packet, 8, 2);
		packet[10] = effectType;
		Array.Copy(BitConverter.GetBytes(parentID), 0, packet, 11, 4);
		packet[15] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeSyncEntityEffect);
		return packet;
	}

	/// <summary>
	/// A 14-byte variant with no parent: position in 0–7, forward in 8–9, effect type in 10, up in
	/// 11–12, and message byte in 13. The shockwave effects send this form.
	/// </summary>
	public static byte[] PrepareEntityEffectPacket(Vector3 position, Vector3 forward, Vector3 up, byte effectType)
	{
		byte[] packet = new byte[14];
		PTTRNet.CompressPosition(position, ref packet, 0, false);
		Array.Copy(BitConverter.GetBytes(JALVIRIOCompression.CompressDirectionVectorToUInt16(forward)), 0, packet, 8, 2);
		packet[10] = effectType;
		Array.Copy(BitConverter.GetBytes(JALVIRIOCompression.CompressDirectionVectorToUInt16(up)), 0, packet, 11, 2);
		packet[13] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeSyncEntityEffect);
		return packet;
	}

	/// <summary>
	/// The smallest positioned form, 12 bytes: position in 0–7, forward in 8–9, effect type in 10,
	/// and message byte in 11.
	/// </summary>
	public static byte[] PrepareEntityEffectPacket(Vector3 position, Vector3 forward, byte effectType)
	{
		byte[] packet = new byte[12];
		PTTRNet.CompressPosition(position, ref packet, 0, false);
		Array.Copy(BitConverter.GetBytes(JALVIRIOCompression.CompressDirectionVectorToUInt16(forward)), 0, packet, 8, 2);
		packet[10] = effectType;
		packet[11] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeSyncEntityEffect);
		return packet;
	}

	/// <summary>
	/// A 6-byte form tied only to a parent: the parent ID in bytes 0–3, the effect type in 4, and
	/// the message byte in 5; no position or direction is sent.
	/// </summary>
	public static byte[] PrepareEntityEffectPacket(uint parentID, byte effectType)
	{
		byte[] packet = new byte[6];
		Array.Copy(BitConverter.GetBytes(parentID), 0, packet, 0, 4);
		packet[4] = effectType;
		packet[5] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeSyncEntityEffect);
		return packet;
	}

	/// <summary>
	/// Maps the blood colour and spray flag to the network effect type for a full wound. Any blood
	/// type other than Normal, Blue or Orange uses the Green codes.
	/// </summary>
	public static byte BloodEffectType(bool arterialSpray, EntityManager.BloodType bloodType)
	{
		if (bloodType == EntityManager.BloodType.Normal)
		{
			if (!arterialSpray)
			{
				return NetObjectManager.EntityEffectType_BloodWoundNoSpray;
			}
			return NetObjectManager.EntityEffectType_BloodWound;
		}
		else if (bloodType == EntityManager.BloodType.Blue)
		{
			if (!arterialSpray)
			{
				return NetObjectManager.EntityEffectType_BloodWoundNoSpray_Blue;
			}
			return NetObjectManager.EntityEffectType_BloodWound_Blue;
		}
		else if (bloodType == EntityManager.BloodType.Orange)
		{
			if (!arterialSpray)
			{
				return NetObjectManager.EntityEffectType_BloodWoundNoSpray_Orange;
			}
			return NetObjectManager.EntityEffectType_BloodWound_Orange;
		}
		else
		{
			if (!arterialSpray)
			{
				return NetObjectManager.EntityEffectType_BloodWoundNoSpray_Green;
			}
			return NetObjectManager.EntityEffectType_BloodWound_Green;
		}
	}

	/// <summary>
	/// Local counterpart of BloodEffectType: it picks the matching prefab from the singleton, with
	/// the same fallback to Green.
	/// </summary>
	public static GameObject BloodEffectGameObject(bool arterialSpray, EntityManager.BloodType bloodType)
	{
		if (bloodType == EntityManager.BloodType.Normal)
		{
			if (!arterialSpray)
			{
				return EntityManager.Instance.bluntHitNoSprayParticles;
			}
			return EntityManager.Instance.bluntHitParticles;
		}
		else if (bloodType == EntityManager.BloodType.Blue)
		{
			if (!arterialSpray)
			{
				return EntityManager.Instance.bluntHitNoSprayParticlesBlue;
			}
			return EntityManager.Instance.bluntHitParticlesBlue;
		}
		else if (bloodType == EntityManager.BloodType.Orange)
		{
			if (!arterialSpray)
			{
				return EntityManager.Instance.bluntHitNoSprayParticlesOrange;
			}
			return EntityManager.Instance.bluntHitParticlesOrange;
		}
		else
		{
			if (!arterialSpray)
			{
				return EntityManager.Instance.bluntHitNoSprayParticlesGreen;
			}
			return EntityManager.Instance.bluntHitParticlesGreen;
		}
	}

	/// <summary>
	/// Same mapping as BloodEffectType, but for the minor wound codes.
	/// </summary>
	public static byte BloodEffectTypeMinor(bool arterialSpray, EntityManager.BloodType bloodType)
	{
		if (bloodType == EntityManager.BloodType.Normal)
		{
			if (!arterialSpray)
			{
				return NetObjectManager.EntityEffectType_BloodWoundMinorNoSpray;
			}
			return NetObjectManager.EntityEffectType_BloodWoundMinor;
		}
		else if (bloodType == EntityManager.BloodType.Blue)
		{
			if (!arterialSpray)
			{
				return NetObjectManager.EntityEffectType_BloodWoundMinorNoSpray_Blue;
			}
			return NetObjectManager.EntityEffectType_BloodWoundMinor_Blue;
		}
		else if (bloodType == EntityManager.BloodType.Orange)
		{
			if (!arterialSpray)
			{
				return NetObjectManager.EntityEffectType_BloodWoundMinorNoSpray_Orange;
			}
			return NetObjectManager.EntityEffectType_BloodWoundMinor_Orange;
		}
		else
		{
			if (!arterialSpray)
			{
				return NetObjectManager.EntityEffectType_BloodWoundMinorNoSpray_Green;
			}
			return NetObjectManager.EntityEffectType_BloodWoundMinor_Green;
		}
	}

	/// <summary>
	/// Picks the minor wound prefab by colour and spray flag. Anything other than Normal, Blue or
	/// Orange falls back to Green.
	/// </summary>
	public static GameObject BloodEffectGameObjectMinor(bool arterialSpray, EntityManager.BloodType bloodType)
	{
		if (bloodType == EntityManager.BloodType.Normal)
		{
			if (!arterialSpray)
			{
				return EntityManager.Instance.bluntHitMinorNoSprayParticles;
			}
			return EntityManager.Instance.bluntHitMinorParticles;
		}
		else if (bloodType == EntityManager.BloodType.Blue)
		{
			if (!arterialSpray)
			{
				return EntityManager.Instance.bluntHitMinorNoSprayParticlesBlue;
			}
			return EntityManager.Instance.bluntHitMinorParticlesBlue;
		}
		else if (bloodType == EntityManager.BloodType.Orange)
		{
			if (!arterialSpray)
			{
				return EntityManager.Instance.bluntHitMinorNoSprayParticlesOrange;
			}
			return EntityManager.Instance.bluntHitMinorParticlesOrange;
		}
		else
		{
			if (!arterialSpray)
			{
				return EntityManager.Instance.bluntHitMinorNoSprayParticlesGreen;
			}
			return EntityManager.Instance.bluntHitMinorParticlesGreen;
		}
	}

	/// <summary>
	/// Maps a pool type to its prefab for pool misses in CreateLocalBloodPoolObject. Any type not
	/// listed, including Regular and Minor, returns bloodSpurtWide2.
	/// </summary>
	public static GameObject BloodEffectGameObjectFromType(BloodSpurtSoundBasic.BloodPoolType bloodPoolType)
	{
		if (bloodPoolType == BloodSpurtSoundBasic.BloodPoolType.SpurtWide1)
		{
			return EntityManager.Instance.bloodSpurtWide1;
		}
		if (bloodPoolType == BloodSpurtSoundBasic.BloodPoolType.SpurtWide2)
		{
			return EntityManager.Instance.bloodSpurtWide2;
		}
		if (bloodPoolType == BloodSpurtSoundBasic.BloodPoolType.SpurtWide1_Blue)
		{
			return EntityManager.Instance.bloodSpurtWide1Blue;
		}
		if (bloodPoolType == BloodSpurtSoundBasic.BloodPoolType.SpurtWide2_Blue)
		{
			return EntityManager.Instance.bloodSpurtWide2Blue;
		}
		if (bloodPoolType == BloodSpurtSoundBasic.BloodPoolType.SpurtWide1_Green)
		{
			return EntityManager.Instance.bloodSpurtWide1Green;
		}
		if (bloodPoolType == BloodSpurtSoundBasic.BloodPoolType.SpurtWide2_Green)
		{
			return EntityManager.Instance.bloodSpurtWide2Green;
		}
		if (bloodPoolType == BloodSpurtSoundBasic.BloodPoolType.SpurtWide1_Orange)
		{
			return EntityManager.Instance.bloodSpurtWide1Orange;
		}
		if (bloodPoolType == BloodSpurtSoundBasic.BloodPoolType.SpurtWide2_Orange)
		{
			return EntityManager.Instance.bloodSpurtWide2Orange;
		}
		if (bloodPoolType == BloodSpurtSoundBasic.BloodPoolType.MouthBlood)
		{
			return EntityManager.Instance.mouthBloodParticles;
		}
		if (bloodPoolType == BloodSpurtSoundBasic.BloodPoolType.MouthBlood_Orange)
		{
			return EntityManager.Instance.mouthBloodParticlesOrange;
		}
		if (bloodPoolType == BloodSpurtSoundBasic.BloodPoolType.MouthBlood_Black)
		{
			return EntityManager.Instance.mouthBloodParticlesBlack;
		}
		return EntityManager.Instance.bloodSpurtWide2;
	}

	/// <summary>
	/// Shows a full wound effect at a point: it optionally tells other peers, reuses a pooled
	/// effect when one is available, and attaches it to the hit object.
	/// </summary>
	public static void BluntWoundEffect(Transform parent, Vector3 position, Vector3 direction, bool arterialSpray, EntityManager.BloodType bloodType, bool sync = false, bool removeCollision = false)
	{
		// The packet carries the parent's TNObject uid. If the parent has no TNObject, the uid
		// stays 0 and the 12-byte form without a parent is sent.
		if (sync)
		{
			TNObject parentTnObject = parent.GetComponent<TNObject>();
			uint parentUid = 0U;
			if (parentTnObject != null)
			{
				parentUid = parentTnObject.uid;
			}
			NetworkManager.Instance.SendBasicMessage(false, NetworkManager.SendTarget.Others, null, EntityManager.PrepareEntityEffectPacket(parentUid, position, direction, EntityManager.BloodEffectType(arterialSpray, bloodType)), 52);
		}
		GameObject bloodEffect = null;
		// Spray and no-spray wounds come from separate pools. The colour is passed so the pool can
		// return a matching effect.
		if (!EntityManager.GetBloodEffectFromPool(arterialSpray ? BloodSpurtSoundBasic.BloodPoolType.Regular : BloodSpurtSoundBasic.BloodPoolType.RegularNoSpray, bloodType, out bloodEffect))
		{
			// The effect is pushed 0.1 units along the direction and faces it. For example, a hit
			// at (0, 1, 0) with direction (0, 0, 1) places the effect at (0, 1, 0.1).
			bloodEffect = UnityEngine.Object.Instantiate<GameObject>(EntityManager.BloodEffectGameObject(arterialSpray, bloodType), position + direction * 0.1f, Quaternion.LookRotation(direction));
		}
		else
		{
			bloodEffect.transform.SetPositionAndRotation(position + direction * 0.1f, Quaternion.LookRotation(direction));
		}
		if (removeCollision)
		{
			// Destroy takes effect at the end of the frame, so the collision component is still
			// present for the rest of this frame.
			BloodCollision bloodCollision = bloodEffect.GetComponent<BloodCollision>();
			if (bloodCollision)
			{
				UnityEngine.Object.Destroy(bloodCollision);
			}
		}
		// The effect is parented so it follows the hit object. A voxel element also records the
		// effect's transform in attachedBloodWouldEffect.
		if (parent)
		{
			VoxelElement voxelElement;
			if (VoxelElement.GetVoxelElementFromGameObject(parent.gameObject, out voxelElement))
			{
				voxelElement.attachedBloodWouldEffect = bloodEffect.transform;
			}
			bloodEffect.transform.parent = parent;
		}
	}

	/// <summary>
	/// Minor-wound version of BluntWoundEffect. It uses the Minor pools and prefabs and has no
	/// option to remove collision.
	/// </summary>
	public static void BluntWoundEffectMinor(Transform parent, Vector3 position, Vector3 direction, bool arterialSpray, EntityManager.BloodType bloodType, bool sync = false)
	{
		if (sync)
		{
			TNObject parentTnObject = parent.GetComponent<TNObject>();
			uint parentUid = 0U;
			if (parentTnObject != null)
			{
				parentUid = parentTnObject.uid;
			}
			NetworkManager.Instance.SendBasicMessage(false, NetworkManager.SendTarget.Others, null, EntityManager.PrepareEntityEffectPacket(parentUid, position, direction, EntityManager.BloodEffectTypeMinor(arterialSpray, bloodType)), 52);
		}
		GameObject bloodEffect = null;
		if (!EntityManager.GetBloodEffectFromPool(arterialSpray ? BloodSpurtSoundBasic.BloodPoolType.Minor : BloodSpurtSoundBasic.BloodPoolType.MinorNoSpray, bloodType, out bloodEffect))
		{
			bloodEffect = UnityEngine.Object.Instantiate<GameObject>(EntityManager.BloodEffectGameObjectMinor(arterialSpray, bloodType), position + direction * 0.1f, Quaternion.LookRotation(direction));
		}
		else
		{
			bloodEffect.transform.SetPositionAndRotation(position + direction * 0.1f, Quaternion.LookRotation(direction));
		}
		if (parent)
		{
			VoxelElement voxelElement;
			if (VoxelElement.GetVoxelElementFromGameObject(parent.gameObject, out voxelElement))
			{
				voxelElement.attachedBloodWouldEffect = bloodEffect.transform;
			}
			bloodEffect.transform.parent = parent;
		}
	}

	/// <summary>
	/// Places a blood pool or spurt locally without sending anything. The pool lookup always passes
	/// Normal, because the pool type itself carries the colour.
	/// </summary>
	public static void CreateLocalBloodPoolObject(BloodSpurtSoundBasic.BloodPoolType bloodPoolType, Vector3 position, Quaternion rotation)
	{
		GameObject bloodPool = null;
		if (!EntityManager.GetBloodEffectFromPool(bloodPoolType, EntityManager.BloodType.Normal, out bloodPool))
		{
			// On a pool miss, the prefab is instantiated and the method returns; pooled objects
			// are only moved.
			bloodPool = UnityEngine.Object.Instantiate<GameObject>(EntityManager.BloodEffectGameObjectFromType(bloodPoolType), position, rotation);
			return;
		}
		bloodPool.transform.SetPositionAndRotation(position, rotation);
	}

	/// <summary>
	/// Instantiates a non-pooled blood burst facing the world default, choosing the head or body
	/// prefab for each colour. Normal and any other type use the default prefabs.
	/// </summary>
	public static void BloodExplosionEffect(Vector3 position, bool head = false, EntityManager.BloodType bloodType = EntityManager.BloodType.Normal)
	{
		if (bloodType == EntityManager.BloodType.Blue)
		{
			UnityEngine.Object.Instantiate<GameObject>((!head) ? EntityManager.Instance.bloodExplosionBlue : EntityManager.Instance.bloodExplosionHeadBlue, position, Quaternion.identity);
			return;
		}
		if (bloodType == EntityManager.BloodType.Green)
		{
			UnityEngine.Object.Instantiate<GameObject>((!head) ? EntityManager.Instance.bloodExplosionGreen : EntityManager.Instance.bloodExplosionHeadGreen, position, Quaternion.identity);
			return;
		}
		if (bloodType == EntityManager.BloodType.Orange)
		{
			UnityEngine.Object.Instantiate<GameObject>((!head) ? EntityManager.Instance.bloodExplosionOrange : EntityManager.Instance.bloodExplosionHeadOrange, position, Quaternion.identity);
			return;
		}
		UnityEngine.Object.Instantiate<GameObject>((!head) ? EntityManager.Instance.bloodExplosion : EntityManager.Instance.bloodExplosionHead, position, Quaternion.identity);
	}

	/// <summary>
	/// Same choice as BloodExplosionEffect, but the burst is rotated to face the given direction.
	/// </summary>
	public static void BloodExplosionEffectDirectional(Vector3 position, Vector3 direction, bool head = false, EntityManager.BloodType bloodType = EntityManager.BloodType.Normal)
	{
		if (bloodType == EntityManager.BloodType.Blue)
		{
			UnityEngine.Object.Instantiate<GameObject>((!head) ? EntityManager.Instance.bloodExplosionDirectionalBlue : EntityManager.Instance.bloodExplosionHeadDirectionalBlue, position, Quaternion.LookRotation(direction));
			return;
		}
		if (bloodType == EntityManager.BloodType.Green)
		{
			UnityEngine.Object.Instantiate<GameObject>((!head) ? EntityManager.Instance.bloodExplosionDirectionalGreen : EntityManager.Instance.bloodExplosionHeadDirectionalGreen, position, Quaternion.LookRotation(direction));
			return;
		}
		if (bloodType == EntityManager.BloodType.Orange)
		{
			UnityEngine.Object.Instantiate<GameObject>((!head) ? EntityManager.Instance.bloodExplosionDirectionalOrange : EntityManager.Instance.bloodExplosionHeadDirectionalOrange, position, Quaternion.LookRotation(direction));
			return;
		}
		UnityEngine.Object.Instantiate<GameObject>((!head) ? EntityManager.Instance.bloodExplosionDirectional : EntityManager.Instance.bloodExplosionHeadDirectional, position, Quaternion.LookRotation(direction));
	}

	/// <summary>
	/// Optionally sends a 14-byte shockwave packet to other peers, with forward and up taken from
	/// the rotation so the receiver can rebuild the orientation. Unless syncOnly is set, it also
	/// spawns the local effect.
	/// </summary>
	public static void CreateShockwaveEffect(Vector3 position, Quaternion rotation, bool sync = true, bool syncOnly = false)
	{
		if (sync)
		{
			Vector3 forward = rotation * Vector3.forward;
			Vector3 up = rotation * Vector3.up;
			NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, EntityManager.PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_Shockwave), 52);
		}
		if (!syncOnly)
		{
			// The single-player or host build spawns pushEffect, while a client spawns
			// pushEffectClient.
			UnityEngine.Object.Instantiate<GameObject>(NetworkManager.IsSinglePlayerOrHost ? EntityManager.Instance.pushEffect : EntityManager.Instance.pushEffectClient, position, rotation);
		}
	}

	/// <summary>
	/// Same flow as CreateShockwaveEffect, but with the big shockwave effect type and prefabs.
	/// </summary>
	public static void CreateShockwaveEffectBig(Vector3 position, Quaternion rotation, bool sync = true, bool syncOnly = false)
	{
		if (sync)
		{
			Vector3 forward = rotation * Vector3.forward;
			Vector3 up = rotation * Vector3.up;
			NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, EntityManager.PrepareEntityEffectPacket(position, forward, up, NetObjectManager.EntityEffectType_ShockwaveBig), 52);
		}
		if (!syncOnly)
		{
			UnityEngine.Object.Instantiate<GameObject>(NetworkManager.IsSinglePlayerOrHost ? EntityManager.Instance.pushEffectBig : EntityManager.Instance.pushEffectClientBig, position, rotation);
		}
	}
}
