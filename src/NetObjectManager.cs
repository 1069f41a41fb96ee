/*
 * Creates game objects in step across all machines and gives each networked part of them a
 * matching id. A local Instantiate call builds the object at once in single player; in multiplayer
 * it sends a request to the host. The host loads the prefab, counts how many ids the object needs,
 * draws them from its own counter and broadcasts them, and every machine then runs
 * NetInstantiateActual, which calls the creation function registered for the id and stamps the ids
 * onto root, child and extra TNObjects. The static id counters, the extra-object slot array and
 * the voxel scratch buffer are shared by all these paths. The class also relays voxel block
 * changes and decodes compact byte packets that spawn visual effects, and Awake must run before
 * any call that reads Instance or the cached TNObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using TNet;
using UnityEngine.AddressableAssets;
using Beebyte.Obfuscator;
using TriangulationLibrary;

/// <summary>
/// Instantiate creates an objects and forwards the call to all the other clients.
/// 
/// You can pass a path leading to an object following .Resources specification, a common string index, an object id or a weapon index.
/// 
/// </summary>
public class NetObjectManager : MonoBehaviour
{
    /// <summary>
    /// Dynamic object ids start at FirstDynamicNetObjectId. Ids from FirstExtraPredefinedNetObjectID up to the dynamic range are additional predefined ids,
    /// and ids from FirstDynamicCommonNetObjectID are handed out in the same order on every machine.
    /// </summary>
    public const uint BeneathAdditionalNetObjectIDStart = 32000;

    /// <summary>
    /// IsAdditionalPredefined counts ids from here up to FirstDynamicNetObjectId - 1 (32768 to
    /// 132767). That span also contains the common range, which begins at
    /// FirstDynamicCommonNetObjectID.
    /// </summary>
    public const uint FirstExtraPredefinedNetObjectID = 32768;

    /// <summary>
    /// Start value of the common counter. GetCommonUniqueIDForInstantiated increments before it
    /// returns, so the first id handed out after a reset is 37769. The counter wraps back to this
    /// value when it reaches FirstDynamicNetObjectId.
    /// </summary>
    public const uint FirstDynamicCommonNetObjectID = 37768;

    /// <summary>
    /// Lower bound for IsDynamic and for the ids drawn by GetUniqueIDForInstantiated and
    /// GetNextObjectID. Both start here and pre-increment, so the first id returned is 132769.
    /// </summary>
    public const uint FirstDynamicNetObjectId = 132768;

    /// <summary>
    /// Enemy packet ids (CharacterManager.SendEnemyPacket / EnemyNetworkPacket), the PTTRNet.RFCEP_* codes.
    /// </summary>
    public enum EnemyRFCs : byte
    {
        /// <summary>
        /// Each member takes its byte value from the matching PTTRNet code, so this enum gives
        /// typed names to values that go on the wire. Changing a PTTRNet constant changes the
        /// packet id that is sent.
        /// </summary>
        RFC_EnemyKill = PTTRNet.RFCEP_RELIABLE_EnemyKill,
        RFC_EnemySetAnimatorController = PTTRNet.RFCEP_RELIABLE_EnemySyncChangeAnimController,
        RFC_EnemyKnockdown = PTTRNet.RFCEP_RELIABLE_EnemyKnockdown,
        RFC_EnemySetState = PTTRNet.RFCEP_RELIABLE_SyncEnemyState,
        RFC_EnemyOnSetAnimationTrigger = PTTRNet.RFCEP_RELIABLE_EnemyAnimationTrigger,
        RFC_EnemyAttackOverNet = PTTRNet.RFCEP_RELIABLE_EnemyAttackPlayer,
        RFC_EnemyTarget = PTTRNet.RFCEP_RELIABLE_EnemySetTarget,
        /// <summary>
        /// RFC_EnemyTarget and RFC_EnemyNewTargetPlayer share one value. Once a byte is cast to
        /// this enum the two cannot be told apart, and ToString may return either name.
        /// </summary>
        RFC_EnemyNewTargetPlayer = PTTRNet.RFCEP_RELIABLE_EnemySetTarget,
        RFC_EnemyHealthHack = PTTRNet.RFCEP_RELIABLE_EnemySyncHealth,
        RFC_EnemyPlayerRelation = PTTRNet.RFCEP_RELIABLE_SyncEnemyPlayerRelation,
        RFC_EnemyStartedCombat = PTTRNet.RFCEP_RELIABLE_SyncStartCombat,
        RFC_EnemyPlayShieldStaggerReaction = PTTRNet.RFCEP_RELIABLE_SyncShieldStagger,
        RFC_CrystalUpdatePower = PTTRNet.RFCEP_RELIABLE_CrystalEntityPowerState,
        RFC_CrystalUpdatePowerPos = PTTRNet.RFCEP_RELIABLE_CrystalEntityPowerPos,
        RFC_EnemySetSubState = PTTRNet.RFCEP_RELIABLE_EnemySubStateSync,
        RFC_EnemyFakeClientDamage = PTTRNet.RFCEP_RELIABLE_EnemyDamage,
        RFC_EnemyStopRagdoll = PTTRNet.RFCEP_RELIABLE_EnemyDisableRagdoll,
        RFC_EnemyForce = PTTRNet.RFCEP_RELIABLE_EnemyApplyForce,
        RFC_PlayerPickup = PTTRNet.RFCEP_RELIABLE_EnemyPickupAnimation,
        RFC_EnemyPickupWeapon = PTTRNet.RFCEP_RELIABLE_EnemyPickUpWeapon,
        RFC_EnemyShock = PTTRNet.RFCEP_RELIABLE_EnemyShock,
        RFC_EnemyPlaySound = PTTRNet.RFCEP_RELIABLE_EnemySound,
        RFC_EnemyAnimationTrigger = PTTRNet.RFCEP_RELIABLE_EnemyAnimationPlay,
        RFC_EnemyTeleport = PTTRNet.RFCEP_RELIABLE_TeleporterMaterialsEffect,
        RFC_EnemyScionTeleport = PTTRNet.RFCEP_RELIABLE_ShardLordTeleporterMaterialsEffect,
        RFC_EnemyBeneathMeleeAttack = PTTRNet.RFCEP_RELIABLE_SyncAttackAnimation,
        RFC_EnemyAttack = PTTRNet.RFCEP_RELIABLE_SyncDoAttack,
        RFC_GiantMageCreatePortalRoutineA = PTTRNet.RFCEP_RELIABLE_GiantMageCreatePortalRoutineA,
        RFC_GiantMageCreatePortalRoutineB = PTTRNet.RFCEP_RELIABLE_GiantMageCreatePortalRoutineB,
        RFC_EnemyFloatingHeadChargePrepare = PTTRNet.RFCEP_RELIABLE_FloatingHeadChargePrepare,
        RFC_GiantMageInterruptPortal = PTTRNet.RFCEP_RELIABLE_GiantMageInterruptPortal,
        RFC_MinionShieldingState = PTTRNet.RFCEP_RELIABLE_MinionShielding,
        RFC_EnemyDoStateBreach = PTTRNet.RFCEP_RELIABLE_BoreWormBreach,
        RFC_EnemyDoStateDesceant = PTTRNet.RFCEP_RELIABLE_BoreWormDescend,
        RFC_EnemyDoStateMove = PTTRNet.RFCEP_RELIABLE_BoreWormMoving,
        RFC_EnemyAnimationInt = PTTRNet.RFCEP_RELIABLE_EnemyAnimationInt,
        RFC_EnemyBeneathData = PTTRNet.RFCEP_RELIABLE_SyncEnemyBeneathData,
        RFC_SyncPoison = PTTRNet.RFCEP_RELIABLE_SetPoisoned,
        RFC_SyncExplosive = PTTRNet.RFCEP_RELIABLE_SetToExplode,
        RFC_SyncAreaExplosive = PTTRNet.RFCEP_RELIABLE_ExplodeFromItem,
        RFC_SyncFlammable = PTTRNet.RFCEP_RELIABLE_SetOnFire,
        RFC_SyncEntangle = PTTRNet.RFCEP_RELIABLE_Entangle,
        RFC_EnemySyncZoneTrigger = PTTRNet.RFCEP_RELIABLE_ZoneTrigger,
        RFC_ObserverSyncTentacleAttackpoints = PTTRNet.RFCEP_RELIABLE_ObserverTentacleAttack,
        RFC_NecromancerCreatePortal = PTTRNet.RFCEP_RELIABLE_NecromancerCreatePortalRoutine,
        RFC_NecromancerInterruptPortal = PTTRNet.RFCEP_RELIABLE_NecromancerInterruptPortal,
        RFC_EnemyClientPlaySound = PTTRNet.RFCEP_RELIABLE_EnemyPlaySound,
        RFC_EnemyPlayChargeAttackVoice = PTTRNet.RFCEP_RELIABLE_EnemyCrystalEntityChargeSound,
        RFC_EnemyPlayDetectionSound = PTTRNet.RFCEP_RELIABLE_EnemyDetectionSound,
        RFC_EnemyHit = PTTRNet.RFCEP_RELIABLE_EnemyKnockback,
        RFC_EnemySetChaos = PTTRNet.RFCEP_RELIABLE_SetChaos,
        RFC_GuardPlayer = PTTRNet.RFCEP_RELIABLE_SetGuardingPlayer,
        RFC_OnAttack = PTTRNet.RFCEP_RELIABLE_SetLastAttackTime
    }

    /// <summary>
    /// Holds ids queued by NewObject or SetNewIDs, which NextID reads back in order through the
    /// index cursor. ClearNewObjects empties this list and rewinds the cursor together.
    /// </summary>
    static private System.Collections.Generic.List<uint> NewObjects = new System.Collections.Generic.List<uint>();

    /// <summary>
    /// The TNObject on the manager's own GameObject, captured in Awake. Every request and broadcast
    /// in this class is sent through it, so those sends depend on Awake having run.
    /// </summary>
    private static TNObject tnObject;

    /// <summary>
    /// Cached RCCs from reflection.
    /// </summary>

    static Dictionary<int, CachedFunc> CachedRCCs = new Dictionary<int, CachedFunc>();

    /// <summary>
    /// GetUniqueIDForInstantiated and GetNextObjectID both draw from this one counter. Two calls
    /// therefore return different ids unless the uint wraps around.
    /// </summary>
    private static uint NextObjectID = FirstDynamicNetObjectId;

    /// <summary>
    /// Only GetCommonUniqueIDForInstantiated advances this counter, and PrepareForNewLevelLoad
    /// resets it. Machines that make the same calls in the same order after a reset get the same
    /// ids.
    /// </summary>
    private static uint NextCommonObjectID = FirstDynamicCommonNetObjectID;

    /// <summary>
    /// Read cursor into NewObjects, used by NextID.
    /// </summary>
    private static int index = 0;

    /// <summary>
    /// Scratch buffer that all three voxel RFC handlers decompress into. It is passed by ref, so
    /// the decompressor may swap in a different array. Because the handlers share it, the data
    /// given to a VoxelElement lives in the same array the next handler decompresses into.
    /// </summary>
    private static byte[] NewBlocksUncompressed = new byte[0];
    private static byte[] NewBlockEffectsUncompressed = new byte[0];
    public static byte[] NewBlocksCompressed = new byte[0];
    public static byte[] NewBlockEffectsCompressed = new byte[0];

    /// <summary>
    /// The object created by the most recent network instantiation.
    /// </summary>
    public static GameObject LastInstantiatedObject = null;

    public const int BlockLZ4CompressionLevel = 8;

    /// <summary>
    /// Capacity of AdditionalNetObjectsCreated. AddAdditionalNetObject ignores registrations past
    /// 50 in one instantiation, so those objects receive no id.
    /// </summary>
    public const int MaxAdditionalNetObjectsPerObject = 50;

    /// <summary>
    /// References to the other objects not necessarily parented to the GameObject that is instantiated. Like "child objects", but not nececssarily children in the heirarchy, sort of like a loose coupling tactic.
    /// </summary>
    public static TNObject[] AdditionalNetObjectsCreated = new TNObject[MaxAdditionalNetObjectsPerObject];
    /// <summary>
    /// Number of filled slots for the instantiation in progress. The instantiate paths set it to 0
    /// before the creation function runs, and NetInstantiateActual reads it afterwards to know how
    /// many extra ids to hand out.
    /// </summary>
    public static int NumAdditionalNetObjectsCreated = 0;

	/// <summary>
	/// Entity effect types sent through SyncEntityEffect.
	/// </summary>

	public const byte EntityEffectType_BloodWound = 0;
	/// <summary>
	/// Each value travels as the type byte of a SyncEntityEffect packet: at offset 4 in the 5-byte
	/// form and at offset 10 otherwise. Values must stay distinct because the handler tests the
	/// byte against these constants one by one.
	/// </summary>
	public const byte EntityEffectType_BloodWoundMinor = 1;
	public const byte EntityEffectType_Shockwave = 2;
	public const byte EntityEffectType_SmiteBeam = 3;
	public const byte EntityEffectType_ResurrectEffect = 4;
	public const byte EntityEffectType_ResurrectSpawnEffect = 5;
	public const byte EntityEffectType_DamageMistAttack = 6;
	public const byte EntityEffectType_DamageMist = 7;
	public const byte EntityEffectType_AOEEntangle = 8;
	public const byte EntityEffectType_Entangle = 9;
	public const byte EntityEffectType_BoreWormExplosion = 10;
	public const byte EntityEffectType_BoreWormExplosionSimple = 11;
	public const byte EntityEffectType_Drain = 12;
	public const byte EntityEffectType_DrainAOE = 13;
	public const byte EntityEffectType_Heal = 14;
	public const byte EntityEffectType_HealAOE = 15;
	public const byte EntityEffectType_DamageTeleport = 16;
	public const byte EntityEffectType_DamageTeleportExplosion = 17;
	public const byte EntityEffectType_Stun = 18;
	public const byte EntityEffectType_StunnedEffect = 19;
	public const byte EntityEffectType_TeleporterExitEffect = 20;
	public const byte EntityEffectType_TeleporterEntryEffect = 21;
	public const byte EntityEffectType_GiantMageBeamEffect = 22;
	public const byte EntityEffectType_BloodWoundNoSpray = 23;
	public const byte EntityEffectType_BloodWoundMinorNoSpray = 24;
	public const byte EntityEffectType_GiantMageSlamEffect = 25;
	public const byte EntityEffectType_VendingMachine = 26;
	public const byte EntityEffectType_GiantMagePortalSky = 27;
	public const byte EntityEffectType_GiantMagePortalGround = 28;
	public const byte EntityEffectType_BloodWound_Blue = 29;
	public const byte EntityEffectType_BloodWoundMinor_Blue = 30;
	public const byte EntityEffectType_BloodWoundNoSpray_Blue = 31;
	public const byte EntityEffectType_BloodWoundMinorNoSpray_Blue = 32;
	public const byte EntityEffectType_BloodWound_Green = 33;
	public const byte EntityEffectType_BloodWoundMinor_Green = 34;
	public const byte EntityEffectType_BloodWoundNoSpray_Green = 35;
	public const byte EntityEffectType_BloodWoundMinorNoSpray_Green = 36;
	public const byte EntityEffectType_WarpOut = 37;
	public const byte EntityEffectType_WarpIn = 38;
	public const byte EntityEffectType_DestroyChestEffect = 39;
	public const byte EntityEffectType_BloodWound_Orange = 40;
	public const byte EntityEffectType_BloodWoundMinor_Orange = 41;
	public const byte EntityEffectType_BloodWoundNoSpray_Orange = 42;
	public const byte EntityEffectType_BloodWoundMinorNoSpray_Orange = 43;
	public const byte EntityEffectType_TeleporterExitShardLordEffect = 44;
	public const byte EntityEffectType_TeleporterEntryShardLordEffect = 45;
	public const byte EntityEffectType_ImpactEffect = 46;
	public const byte EntityEffectType_AcidRain = 47;
	public const byte EntityEffectType_HealAOEPlus = 48;
	public const byte EntityEffectType_InTheZone = 49;
	public const byte EntityEffectType_ExplosionEffect = 50;
	public const byte EntityEffectType_GremlinPortal = 51;
	public const byte EntityEffectType_LightBlastEffect = 52;
	public const byte EntityEffectType_AcidRainBig = 53;
	public const byte EntityEffectType_AOEEntangleBig = 54;
	public const byte EntityEffectType_ResurrectEffectBig = 55;
	public const byte EntityEffectType_LightBlastEffectBig = 56;
	public const byte EntityEffectType_ShockwaveBig = 57;
	public const byte EntityEffectType_DamageTeleportWraith = 58;
	public const byte EntityEffectType_GiantMagePortalSkyFriendly = 59;
	public const byte EntityEffectType_DeadPursuer = 60;
	public const byte EntityEffectType_TricksterSlamEffect = 61;
	public const byte EntityEffectType_Meteor = 62;
	public const byte EntityEffectType_TheEndExplosionEffect = 63;
	public const byte EntityEffectType_ExplosionEffectNoDamage = 64;
	public const byte EntityEffectType_TheEndSwordBeamEffect = 65;
	public const byte EntityEffectType_ExplosionEffectNoDamageRed = 66;
	public const byte EntityEffectType_ChunkBloodDrip = 67;
	public const byte EntityEffectType_ChunkBloodDripGreen = 68;
	public const byte EntityEffectType_ChunkBloodDripBlue = 69;
	public const byte EntityEffectType_ChunkBloodDripOrange = 70;
	public const byte EntityEffectType_HealFromDeath = 71;
	public const byte EntityEffectType_ClassChangeEffect = 72;
	public const byte EntityEffectType_BoreWormExplosionDirt = 73;
	public const byte EntityEffectType_BoreWormExplosionSimpleDirt = 74;

	/// <summary>
	/// Records an object that the creation function built outside the prefab's own child list. Call
	/// order decides which id from the tail of the id array the object gets in
	/// NetInstantiateActual. Calls past the 50-slot capacity are dropped without notice.
	/// </summary>
	public static void AddAdditionalNetObject(TNObject netObject)
    {
        if (NumAdditionalNetObjectsCreated < MaxAdditionalNetObjectsPerObject)
        {
            AdditionalNetObjectsCreated[NumAdditionalNetObjectsCreated] = netObject;
            NumAdditionalNetObjectsCreated++;
        }
    }

    /// <summary>
    /// Clears the singleton so the path and object-id Instantiate helpers, which check Instance,
    /// stop creating objects once this manager is gone.
    /// </summary>
    void OnDestroy()
    {
        Instance = null;
    }

    public static TNObject GetTNObject()
    {
        return tnObject;
    }

    /// <summary>
    /// Looks up a registered creation function by id. Ids outside 1..255, or ids never registered
    /// through AddRCCs, give null, and NetInstantiateActual treats null as a request for
    /// DefaultInstantiate1.
    /// </summary>
    static CachedFunc GetRCC(int rccID)
    {
        CachedFunc cf = null;

        if (rccID > 0 && rccID < 256) // rccIDs can not be less than 1 or above 255
        {
            if (!CachedRCCs.TryGetValue(rccID, out cf))
            {
				if (!CachedRCCs.TryGetValue(rccID, out cf)) CachedRCCs[rccID] = null;
			}
        }
        return cf;
    }

    /// <summary>
    /// Rewinds the common id counter so the next level hands out the same common ids on every
    /// machine, and empties every extra-object slot. The dynamic counter and
    /// NumAdditionalNetObjectsCreated are left untouched.
    /// </summary>
    public static void PrepareForNewLevelLoad()
    {
		NextCommonObjectID = FirstDynamicCommonNetObjectID;
        for (int i = AdditionalNetObjectsCreated.Length, j = 0 ; j < i ; ++j) AdditionalNetObjectsCreated[j] = null;
    }
    /// <summary>
    /// Drops the reference to the last created object and clears the prefab cache kept by
    /// UnityTools.
    /// </summary>
    public static void NewLevel()
    {
        LastInstantiatedObject = null;
		UnityTools.ClearPrefabCache();
    }
    /// <summary>
    /// This is important because ids[0] corresponds to the top most parent game object id, ids[1] corresponds to ChildTNObject.childTNObjects[0], ids[2] corresponds to ChildTNObjects.childTNObjects[1], etc. as defined in the Instantiate.
    /// </summary>
    /// <returns>TNObject uid corresponding to the next top most new object instantiated through an RCC in a manner that syncs for all clients on every client machine.</returns>
    public uint GetCommonUniqueIDForInstantiated()
    {
		// The counter is incremented first and then checked for the wrap. After a reset the first
		// result is 37769. When the counter reaches 132768 it returns to 37768 and that value is
		// returned, so results always stay within 37768..132767.
		if (++NextCommonObjectID == FirstDynamicNetObjectId)
		{
			NextCommonObjectID = FirstDynamicCommonNetObjectID;
		}

        return NextCommonObjectID;
    }

	public uint GetUniqueIDForInstantiated()
	{
		// Incremented before the zero check, so the first result is 132769. When the uint
		// overflows from 4294967295 to 0, the counter restarts at 132768, so ids below the dynamic
		// range are never returned.
		if (++NextObjectID == 0)
		{
			NextObjectID = FirstDynamicNetObjectId;
		}
		return NextObjectID;
	}

    /// <summary>
    /// Scans a type's static methods, public or not, for the RCC attribute and caches those that
    /// return GameObject under the attribute's id. An id outside 1..255 is logged and skipped, and
    /// another return type logs an error. A later method with an id already cached replaces the
    /// earlier one. This must run for a type before its functions can be reached by id, because
    /// GetRCC only reads the cache.
    /// </summary>
    static public void AddRCCs (Type type)
    {
        MethodInfo[] mis = type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

        for (int i = 0, imax = mis.Length; i < imax; ++i)
        {
            var mi = mis[i];

            if (mi.IsDefined(typeof(RCC), true))
            {
                // Inherited attributes are included, and only the first RCC attribute found on the
                // method is used.
                RCC attribute = (RCC)mi.GetCustomAttributes(typeof(RCC), true)[0];
                if (mi.ReturnType == typeof(GameObject))
                {
                    var cf = new CachedFunc();
                    cf.func = mi;
                    if (attribute.id > 0 && attribute.id < 256) CachedRCCs[attribute.id] = cf;
                    else Debug.Log("Invalid RCC ID " + attribute.id);

                }
                else Debug.LogError("RCC(" + attribute.id + ") function [" + mi.Name + "] must return an instantiated GameObject");
            }
        }
    }

	/// <summary>
	/// Convenience functions. Uses channel 0
	/// </summary>
	public static void Instantiate(string path, Vector3 position, Quaternion rotation)
	{
		// Position and rotation are sent as the extra arguments, so the creation function receives
		// (prefab, position, rotation). This matches the parameter list of DefaultInstantiate2.
		Instantiate(0, PTTRNet.DefaultInstantiate2, path, 0, false, position, rotation);
	}

	public static void Instantiate(int rccID, string path, bool persistent, params object[] objs)
	{
		// In multiplayer, a path found in the common string table of EntityManager is sent as its
		// ushort index with a null path. The lower overload turns that into an
		// RFC_InstantiateRequestID packet instead of one carrying the string. In single player the
		// string path is always used.
		ushort pathId;
		if (NetworkManager.IsMultiplayer && EntityManager.IndexForCommonString(path, out pathId))
		{
			Instantiate(0, rccID, null, pathId, persistent, objs);
		}
		else
		{
			Instantiate(0, rccID, path, 0, persistent, objs);
		}
	}

	public static void Instantiate(int rccID, ushort objectID, bool persistent, params object[] objs)
	{
		InstantiateDirect(0, rccID, objectID, persistent, objs);
	}

	public static void InstantiateWeapon(int rccID, short weaponIndex, bool persistent, params object[] objs)
	{
		// Runs as a coroutine on the singleton because the weapon prefab is loaded through an
		// AssetReference and may not be ready in the same frame.
		Instance.StartCoroutine(Instance.InstantiateWeaponDirect(0, rccID, weaponIndex, persistent, objs));
	}

	/// <summary>
	/// Asks the resource manager once per frame until it hands back a prefab, so creation happens
	/// at least one frame after the call. It then follows the same pattern as InstantiateDirect: it
	/// sends a request to the host in multiplayer, or draws ids locally and creates the weapon in
	/// single player.
	/// </summary>
	IEnumerator InstantiateWeaponDirect(int channelID, int rccID, short weaponIndex, bool persistent, params object[] objs)
	{
		GameObject goPrefab = null;
		AssetReference weaponRef = EntityManager.Instance.GetWeaponIndexReference(weaponIndex);

		while (goPrefab == null)
		{
			PTTRResourceManager.GetGameObject(weaponRef, out goPrefab);
			yield return null;
		}

		if (goPrefab != null && Instance != null)
		{
			CachedFunc rcc = GetRCC(rccID);

			if (NetworkManager.IsMultiplayer)
			{
				NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Host, false, null, tnObject, PTTRNet.RFC_InstantiateRequestWeaponIndex, (byte)rccID, weaponIndex, objs);
			}
			else if (goPrefab)
			{
				var ids = new uint[1];

				ChildTNObjects ctno = goPrefab.GetComponent<ChildTNObjects>();
				if (ctno)
				{
					// Example of the id count: a prefab with 3 child TNObjects and 2 additional
					// objects needs 3 + 1 + 2 = 6 ids. Index 0 is the root, indices 1 to 3 are the
					// children, and indices 4 to 5 are the additional objects.
					int numTNObjects = ctno.numChildTNObjects + 1 + ctno.additionalNumNetObjects; //1 for the top most parent that contianed the ChildTNObjects component
					ids = new uint[numTNObjects];
					for (int i = 0; i < numTNObjects; i++)
					{
						ids[i] = Instance.GetUniqueIDForInstantiated();
					}
				}
				else
				{
					ids = new uint[1];
					ids[0] = Instance.GetUniqueIDForInstantiated();
				}

				// In single player the RFC handler is called directly with the locally drawn ids,
				// so creation follows the same route a host broadcast would take.
				Instance.NetInstantiateWeapon((byte)rccID, ids, weaponIndex, objs);
			}
		}
	}

	/// <summary>
	/// Object-id version of Instantiate; the prefab comes from EntityManager.LoadPrefab(objectID).
	/// If no prefab is found, or the manager instance is missing, nothing is sent or created.
	/// </summary>
	internal static void InstantiateDirect(int channelID, int rccID, ushort objectID, bool persistent, params object[] objs)
	{
		GameObject goPrefab = EntityManager.Instance.LoadPrefab(objectID);
		if (goPrefab != null && Instance != null)
		{
			CachedFunc rcc = GetRCC(rccID);

			if (NetworkManager.IsMultiplayer)
			{
				NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Host, false, null, tnObject, PTTRNet.RFC_InstantiateRequestObjectID, (byte)rccID, objectID, objs);
			}
			else if (goPrefab)
			{
				var ids = new uint[1];

				ChildTNObjects ctno = goPrefab.GetComponent<ChildTNObjects>();
				if (ctno)
				{
					int numTNObjects = ctno.numChildTNObjects + 1 + ctno.additionalNumNetObjects; //1 for the top most parent that contianed the ChildTNObjects component
					ids = new uint[numTNObjects];
					for (int i = 0; i < numTNObjects; i++)
					{
						ids[i] = Instance.GetUniqueIDForInstantiated();
					}
				}
				else
				{
					ids = new uint[1];
					ids[0] = Instance.GetUniqueIDForInstantiated();
				}

				// NetInstantiateObjectID loads the prefab again by id and resets
				// NumAdditionalNetObjectsCreated before creating the object.
				Instance.NetInstantiateObjectID((byte)rccID, ids, objectID, objs);
			}
			goPrefab = null;
		}
	}

	/// <summary>
	/// Shared core of the path-based overloads. When LoadPrefab gives null, the prefab falls back
	/// to UnityTools.GetDummyObject. In multiplayer only a request goes to the host, using the
	/// index form when path is null and the string form otherwise; the object itself appears when
	/// the host's broadcast comes back. In single player, ids are drawn locally and
	/// NetInstantiateActual runs at once.
	/// </summary>
	internal static void Instantiate(int channelID, int rccID, string path, ushort pathID, bool persistent, params object[] objs)
    {
        GameObject goPrefab = (UnityTools.LoadPrefab(path) ?? UnityTools.GetDummyObject());

		if (goPrefab != null && Instance != null)
        {
            CachedFunc rcc = GetRCC(rccID);

            if (NetworkManager.IsMultiplayer)
            {
				if (path == null)
                {
                    NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Host, false, null, tnObject, PTTRNet.RFC_InstantiateRequestID, (byte)rccID, pathID, objs);
                }
                else
                {
                    NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Host, false, null, tnObject, PTTRNet.RFC_InstantiateRequest, (byte)rccID, path, objs);
                }
            }
            else if (goPrefab)
            {
				var ids = new uint[1];

				ChildTNObjects ctno = goPrefab.GetComponent<ChildTNObjects>();
				if (ctno)
				{
					int numTNObjects = ctno.numChildTNObjects + 1 + ctno.additionalNumNetObjects; //1 for the top most parent that contianed the ChildTNObjects component
					ids = new uint[numTNObjects];
					for (int i = 0; i < numTNObjects; i++)
					{
						ids[i] = Instance.GetUniqueIDForInstantiated();
					}
				}
				else
				{
					ids = new uint[1];
					ids[0] = Instance.GetUniqueIDForInstantiated();
				}

				// This path calls NetInstantiateActual directly rather than through an RFC
				// handler. It therefore sets the extra-object count to zero itself, before the
				// creation function can add objects.
				NumAdditionalNetObjectsCreated = 0;
				Instance.NetInstantiateActual((byte)rccID, ids, goPrefab, objs);
            }
            goPrefab = null;
        }
    }

    /// <summary>
    /// Draws from the same counter as GetUniqueIDForInstantiated and wraps to 132768 on overflow in
    /// the same way.
    /// </summary>
    public static uint GetNextObjectID()
    {
        if (++NextObjectID == 0)
        {
            NextObjectID = FirstDynamicNetObjectId; //Skip over static object ids and get to the dynamic range
        }

        return NextObjectID;
    }

    /// <summary>
    /// Syncs the Faction Relationships on multiplayer joins.
    /// </summary>
    [RFC(220)]
    public void SyncFactionRelations(byte[] relations = null)
    {
        // On the host the argument is ignored. Twenty-seven relation values are read from
        // CharacterManager.FactionRelations, narrowed to bytes and sent to the other players. The
        // receivers run the else branch and cast each byte back to Enemy.PlayerRelation, indexing
        // 27 entries, so the array must hold at least 27 bytes. Neither branch runs in single
        // player.
        if (NetworkManager.IsMultiplayerAndHost)
        {
            relations = new byte[27];
            for (int i = 0; i < 27; i++)
            {
                relations[i] = (byte)CharacterManager.FactionRelations[i];
            }

            NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_SyncFactionRelations, relations);
        }
        else if (NetworkManager.IsMultiplayerAndNotHost)
        {
            for (int i = 0; i < 27; i++)
            {
                CharacterManager.FactionRelations[i] = (Enemy.PlayerRelation)relations[i];
            }
        }
    }

    /// <summary>
    /// Host handler for a common-string request. It resolves the index to a path, draws ids from
    /// the host's counter and broadcasts them with the index. Every machine, the host included,
    /// then creates the object through NetInstantiateID. A machine that is not the host only logs
    /// an error.
    /// </summary>
    [SkipRename]
	[RFC(221)]
	void InstantiateRequestID(byte rccID, ushort pathId, object[] objs)
	{
		if (NetworkManager.IsHost)
		{
			var go = UnityTools.LoadPrefab(EntityManager.CommonStringsIDs[pathId]);
			if (go)
			{
				var ids = new uint[1];

				ChildTNObjects ctno = go.GetComponent<ChildTNObjects>();
				if (ctno)
				{
					// Repeats the sender's id count, but in multiplayer only the host's counter
					// supplies the ids. All machines therefore register the same uids from the
					// broadcast array.
					int numTNObjects = ctno.numChildTNObjects + 1 + ctno.additionalNumNetObjects; //1 for the top most parent that contianed the ChildTNObjects component
					ids = new uint[numTNObjects];
					for (int i = 0; i < numTNObjects; i++)
					{
						ids[i] = GetUniqueIDForInstantiated();
					}
				}
				else
				{
					ids = new uint[1];
					ids[0] = GetUniqueIDForInstantiated();
				}

				go = null;
				NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.All, false, null, tnObject, PTTRNet.RFC_InstantiateID, rccID, ids, pathId, objs);
			}
			else
			{
				Debug.Log("Unabled to find prefab " + EntityManager.CommonStringsIDs[pathId]);
			}
		}
		else
		{
			Debug.LogError("Only host should get InstantiateRequest");
		}
	}

	/// <summary>
	/// Host handler for object-id requests. It mirrors InstantiateRequestID but loads through
	/// EntityManager.LoadPrefab and broadcasts RFC_InstantiateObjectID.
	/// </summary>
	[SkipRename]
	[RFC(223)]
	void InstantiateRequestObjectID(byte rccID, ushort objectID, object[] objs)
	{ 
		if (NetworkManager.IsHost)
		{
			var go = EntityManager.Instance.LoadPrefab(objectID);
			if (go)
			{
				var ids = new uint[1];

				ChildTNObjects ctno = go.GetComponent<ChildTNObjects>();
				if (ctno)
				{
					int numTNObjects = ctno.numChildTNObjects + 1 + ctno.additionalNumNetObjects; //1 for the top most parent that contianed the ChildTNObjects component
					ids = new uint[numTNObjects];
					for (int i = 0; i < numTNObjects; i++)
					{
						ids[i] = GetUniqueIDForInstantiated();
					}
				}
				else
				{
					ids = new uint[1];
					ids[0] = GetUniqueIDForInstantiated();
				}

				go = null;
				NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.All, false, null, tnObject, PTTRNet.RFC_InstantiateObjectID, rccID, ids, objectID, objs);
			}
			else
			{
				Debug.Log("Unabled to find prefab " + objectID);
			}
		}
		else
		{
			Debug.LogError("Only host should get InstantiateRequest");
		}
	}

	/// <summary>
	/// Hands the work to a coroutine because the weapon prefab may take frames to load. The host
	/// check is made inside that coroutine.
	/// </summary>
	[SkipRename]
	[RFC(225)]
	void InstantiateRequestWeaponIndex(byte rccID, short weaponIndex, object[] objs)
	{
		StartCoroutine(InstantiateRequestWeaponIndexRoutine(rccID, weaponIndex, objs));
	}

	/// <summary>
	/// Host side of a weapon request. It waits frame by frame for the prefab from
	/// EntityManager.weaponReferences, draws ids and broadcasts RFC_InstantiateWeaponIndex. A
	/// machine that is not the host only logs an error.
	/// </summary>
	IEnumerator InstantiateRequestWeaponIndexRoutine(byte rccID, short weaponIndex, object[] objs)
	{
		if (NetworkManager.IsHost)
		{
			GameObject goPrefab = null;
			AssetReference goRef = EntityManager.Instance.weaponReferences[weaponIndex];

			while (goPrefab == null)
			{
				PTTRResourceManager.GetGameObject(goRef, out goPrefab);
				yield return null;
			}

			if (goPrefab)
			{
				var ids = new uint[1];

				ChildTNObjects ctno = goPrefab.GetComponent<ChildTNObjects>();
				if (ctno)
				{
					int numTNObjects = ctno.numChildTNObjects + 1 + ctno.additionalNumNetObjects; //1 for the top most parent that contianed the ChildTNObjects component
					ids = new uint[numTNObjects];
					for (int i = 0; i < numTNObjects; i++)
					{
						ids[i] = GetUniqueIDForInstantiated();
					}
				}
				else
				{
					ids = new uint[1];
					ids[0] = GetUniqueIDForInstantiated();
				}

				goPrefab = null;
				NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.All, false, null, tnObject, PTTRNet.RFC_InstantiateWeaponIndex, rccID, ids, weaponIndex, objs);
			}
			else
			{
				Debug.Log("Unabled to find prefab " + weaponIndex);
			}
		}
		else
		{
			Debug.LogError("Only host should get InstantiateRequest");
		}
	}

	/// <summary>
	/// Host handler for string-path requests. The path goes back unchanged with the ids, so every
	/// machine must be able to load that same path.
	/// </summary>
	[SkipRename]
	[RFC(215)]
    void InstantiateRequest(byte rccID, string path, object[] objs)
    {
        if (NetworkManager.IsHost)
        {
			ulong playerID = NetworkManager.Instance.CurrentPacketSender.playerID;

			var go = UnityTools.LoadPrefab(path);
			if (go)
			{
				var ids = new uint[1];

				ChildTNObjects ctno = go.GetComponent<ChildTNObjects>();
				if (ctno)
				{
					int numTNObjects = ctno.numChildTNObjects + 1 + ctno.additionalNumNetObjects; //1 for the top most parent that contianed the ChildTNObjects component
					ids = new uint[numTNObjects];
					for (int i = 0; i < numTNObjects; i++)
					{
						ids[i] = GetUniqueIDForInstantiated();
					}
				}
				else
				{
					ids = new uint[1];
					ids[0] = GetUniqueIDForInstantiated();
				}

				go = null;
				NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.All, false, null, tnObject, PTTRNet.RFC_Instantiate, rccID, ids, path, objs);
			}
			else
            {
                Debug.Log("Unabled to find prefab " + path);
            }
        }
        else
        {
            Debug.LogError("Only host should get InstantiateRequest");
        }
    }

	/// <summary>
	/// Runs on every machine after the host broadcast. It resets the extra-object count, turns the
	/// common string index back into a path and creates the object with the given ids.
	/// </summary>
	[SkipRename]
	[RFC(222)]
	void NetInstantiateID(byte rccID, uint[] objectID, ushort pathID, object[] objs)
	{
		NumAdditionalNetObjectsCreated = 0;

		var go = UnityTools.LoadPrefab(EntityManager.CommonStringsIDs[pathID]);
		NetInstantiateActual(rccID, objectID, go, objs);
	}

	/// <summary>
	/// Receiver for object-id broadcasts; it forwards the call to the ushort overload of
	/// NetInstantiate.
	/// </summary>
	[SkipRename]
	[RFC(224)]
	void NetInstantiateObjectID(byte rccID, uint[] objectID, ushort obID, object[] objs)
	{
		NetInstantiate(rccID, objectID, obID, objs);
	}

	/// <summary>
	/// Receiver for weapon broadcasts. The prefab may need frames to load, so creation runs in
	/// NetInstantiateWeaponRoutine.
	/// </summary>
	[SkipRename]
	[RFC(226)]
	void NetInstantiateWeapon(byte rccID, uint[] objectID, short weaponIndex, object[] objs)
	{
		StartCoroutine(NetInstantiateWeaponRoutine(rccID, objectID, weaponIndex, objs));
	}

	[SkipRename]
	void NetInstantiate(byte rccID, uint[] objectID, ushort obID, object[] objs)
    {
        NumAdditionalNetObjectsCreated = 0;

		var go = EntityManager.Instance.LoadPrefab(obID);
		NetInstantiateActual(rccID, objectID, go, objs);
    }

    /// <summary>
    /// Receiver for string-path broadcasts. It resets the extra-object count and loads the prefab
    /// through EntityManager.LoadPrefab(path) before creating the object.
    /// </summary>
    [SkipRename]
    [RFC(216)]
    void NetInstantiate(byte rccID, uint[] objectID, string path, object[] objs)
    {
        NumAdditionalNetObjectsCreated = 0;

		var go = EntityManager.LoadPrefab(path);
		NetInstantiateActual(rccID, objectID, go, objs);
    }

	/// <summary>
	/// Resets the extra-object count before waiting, then polls each frame until the prefab loads.
	/// LevelEditorPlay.LastCreatedItemID is set to -1 immediately before the object is created.
	/// </summary>
	IEnumerator NetInstantiateWeaponRoutine(byte rccID, uint[] objectID, short weaponIndex, object[] objs)
	{
		NumAdditionalNetObjectsCreated = 0;

		GameObject goPrefab = null;
		AssetReference weaponRef = EntityManager.Instance.GetWeaponIndexReference(weaponIndex);

		while (goPrefab == null)
		{
			PTTRResourceManager.GetGameObject(weaponRef, out goPrefab);
			yield return null;
		}

		LevelEditorPlay.LastCreatedItemID = -1;
		NetInstantiateActual(rccID, objectID, goPrefab, objs);
	}

	/// <summary>
	/// Final step on every machine. It passes the prefab, followed by the sent arguments, to the
	/// creation function for rccID, or clones the prefab with DefaultInstantiate1 when none is
	/// registered. Ids are then assigned from the array: index 0 to the root TNObject, 1..n to
	/// ChildTNObjects.childTNObjects in list order, and the rest to objects added through
	/// AddAdditionalNetObject in call order. Each TNObject is registered after its uid is set, and
	/// the result, even null, becomes LastInstantiatedObject.
	/// </summary>
	private void NetInstantiateActual(byte rccID, uint[] objectID, GameObject goPrefab, object[] objs)
	{
		if (objectID == null) objectID = new uint[0];

		// See if we have an RCC defined for this instantiation
		GameObject go = null;
		CachedFunc rcc = GetRCC(rccID);
		if (rcc != null)
		{
			// Example: objs of {position, rotation} give args of {prefab, position, rotation}. As
			// the parameter list of DefaultInstantiate2 shows, a creation function takes the
			// prefab first, followed by the sent arguments in order.
			object[] args = new object[objs.Length + 1];
			args[0] = goPrefab;
			Array.Copy(objs, 0, args, 1, objs.Length);
			go = rcc.Execute(args) as GameObject;
			UnityTools.Clear(args);
		}
		else
		{
			go = DefaultInstantiate1(goPrefab);
		}

		if (go != null)
		{
			// Every created object is activated here, whatever its creation function did.
			go.SetActive(true);

			ChildTNObjects ctno = go.GetComponent<ChildTNObjects>();

			if (ctno)
			{
				int numObjects = ctno.numChildTNObjects;
				// The loop stops when either the child count or the id array runs out. A short
				// array therefore leaves trailing children without ids instead of reading past its
				// end. Null entries in the child list are skipped as well.
				for (int i = 0; i < numObjects && i + 1 < objectID.Length; i++)
				{
					if (objectID[i + 1] != 0) //zero object id assignment used as a failsafe to skip assigning net object ids for objects that are iterated through redundantly during serialization for syncing state for new player joins
					{
						TNObject ctnoChild = ctno.childTNObjects[i];
						if (ctnoChild != null)
						{
							ctnoChild.uid = objectID[i + 1];
							ctnoChild.Register();
						}
					}
				}

				// Example: 2 children and 3 extra objects need 1 + 2 + 3 = 6 ids. If only 5
				// arrived, the error is logged and the loop below gives the last extra object no
				// id.
				if (NumAdditionalNetObjectsCreated + 1 + numObjects > objectID.Length)
				{
					Debug.LogError("Not enough additional object IDs for object: " + go.name);
				}

				// Each slot is set back to null after use, whether or not an id was available, so
				// the shared array keeps no references once this step ends. Extra ids are assigned
				// only when the root carries ChildTNObjects.
				for (int i = 0 ; i < NumAdditionalNetObjectsCreated ; ++i)
                {
                    int idIndex = i + 1 + numObjects;
                    if (idIndex < objectID.Length)
                    {
                        AdditionalNetObjectsCreated[i].uid = objectID[idIndex];
                        AdditionalNetObjectsCreated[i].Register();
                    }
                    AdditionalNetObjectsCreated[i] = null;
                }
			}

			// The root receives objectID[0] after the children and extra objects have theirs. An
			// empty array or a 0 leaves the root's uid as it was created.
			if (objectID.Length > 0 && objectID[0] != 0) //zero object id assignment used as a failsafe to skip assigning net object ids for objects that are iterated through redundantly during serialization for syncing state for new player joins
			{
				TNObject tno = go.GetComponent<TNObject>();
				if (tno != null)
				{
					tno.uid = objectID[0];
					tno.Register();
				}
			}
		}

		LastInstantiatedObject = go;
	}

	/// <summary>
	/// Used when no creation function is registered for the id. It clones the prefab with default
	/// placement and activates the clone.
	/// </summary>
	[SkipRename]
    [RCC(1)]
    static GameObject DefaultInstantiate1 (GameObject go)
    {
        go = GameObject.Instantiate(go);
        go.SetActive(true);
        return go;
    }

    /// <summary>
    /// Registered under id 2; the position and rotation come from the sent arguments.
    /// </summary>
    [SkipRename]
    [RCC(2)]
    static GameObject DefaultInstantiate2 (GameObject go, Vector3 pos, Quaternion rot)
    {
        go = GameObject.Instantiate(go, pos, rot);
        go.SetActive(true);
        return go;
    }

    /// <summary>
    /// Registered under id 3; it also applies an initial velocity and angular velocity through
    /// UnityTools.Instantiate.
    /// </summary>
    [SkipRename]
    [RCC(3)]
    static GameObject DefaultInstantiate3 (GameObject go, Vector3 pos, Quaternion rot, Vector3 velocity, Vector3 angularVelocity)
    {
        go = UnityTools.Instantiate(go, pos, rot, velocity, angularVelocity);
		go.SetActive(true);
		return go;
    }


	public static NetObjectManager Instance;

	/// <summary>
	/// Sets the singleton and caches the TNObject used for every send. A second manager that wakes
	/// later takes over both.
	/// </summary>
	void Awake()
	{
		Instance = this;
		NetObjectManager.tnObject = GetComponent<TNObject>();
	}

	/// <summary>
	/// Example: 132768 and above counts as dynamic; 132767 does not.
	/// </summary>
	static public bool IsDynamic(uint objectID)
    {
        return objectID >= FirstDynamicNetObjectId;
    }

    /// <summary>
    /// True for 32768..132767, a range that includes the common ids. For example, 40000 gives true,
    /// while 1000 and 132768 give false.
    /// </summary>
    static public bool IsAdditionalPredefined(uint objectID)
    {
        return objectID < FirstDynamicNetObjectId && objectID >= FirstExtraPredefinedNetObjectID;
    }

    public static int NumNewObjects
    {
        get { return NewObjects.Count; }
    }

    /// <summary>
    /// Returns a copy, so later NewObject calls do not change an array that has already been handed
    /// out.
    /// </summary>
    public static uint[] GetNewObjectIDs ()
    {
        int numNewObjects = NewObjects.Count;
        uint[] ids = new uint[numNewObjects];
        for (int i = 0; i < numNewObjects; ++i) ids[i] = NewObjects[i];
        return ids;
    }

    /// <summary>
    /// With assignNewID set, the TNObject first gets the next dynamic id. Either way its uid is
    /// queued for NextID.
    /// </summary>
    public static void NewObject (ref TNObject newTNObject, bool assignNewID = false)
    {
        if (assignNewID) newTNObject.uid = GetNextObjectID();
        NewObjects.Add(newTNObject.uid);
    }

    public static void ClearNewObjects()
    {
        NewObjects.Clear();
        index = 0;
    }

    /// <summary>
    /// Appends rather than replaces. Call ClearNewObjects first to start a fresh sequence at cursor
    /// 0.
    /// </summary>
    public static void SetNewIDs(uint[] ids)
    {
        NewObjects.AddRange(ids);
	}

	/// <summary>
	/// Returns queued ids in the order they were added. Past the end it logs an error and returns
	/// 0, and the cursor still moves forward, so every later call also returns 0 until
	/// ClearNewObjects runs.
	/// </summary>
	public static uint NextID ()
    {
        uint retVal = 0;

        if (index < NewObjects.Count) retVal = NewObjects[index];
        else Debug.LogError("NextID called beyond new object range");

        ++index;
	
	    return retVal;
    }

	/// <summary>
	/// Received a voxel block copy from the host.
	/// </summary>

	[RFC(85)]
	public void ClientSyncBlocks (uint tnID, byte[] newBlocks)
    {
        // Decompresses the host's packed blocks into the shared scratch buffer, finds the object
        // by its TNet id and hands the data to its VoxelElement. A missing object, or one without
        // a VoxelElement, is skipped silently; a failed decompression only logs an error.
        if (LZ4.decompressBuffer(newBlocks, ref NewBlocksUncompressed, true))
		{
            var ve = EntityManager.GetGameObjectFromTNetID(tnID);

            if (ve && VoxelElement.GetVoxelElementFromGameObject(ve, out VoxelElement voxElem)) voxElem.ClientSyncBlocks(NewBlocksUncompressed, null);
        }
        else
        {
            Debug.LogError("ClientSyncBlocks: Failed to decompress newBlocks data");
        }
    }

	[RFC(86)]
	public void ClientSyncNewChunks(uint tnID, byte[] newBlocks, uint[] newIDs)
	{
		// Same flow as ClientSyncBlocks, except that newIDs is also passed on to the VoxelElement
		// along with the blocks.
		if (LZ4.decompressBuffer(newBlocks, ref NewBlocksUncompressed, true))
		{
			var ve = EntityManager.GetGameObjectFromTNetID(tnID);

			if (ve && VoxelElement.GetVoxelElementFromGameObject(ve, out VoxelElement voxElem)) voxElem.ClientSyncNewChunks(NewBlocksUncompressed, null, newIDs);
		}
		else
		{
			Debug.LogError("ClientSyncBlocks: Failed to decompress newBlocks data");
		}
	}

	/// <summary>
	/// Receive a voxel change from some client.
	/// </summary>

	[RFC (87)]
	void HostReceiveVoxelObjectChange (uint tnID, byte[] newBlocks)
    {
        // Host-side counterpart of the client handlers. Unlike them, it logs the id when no object
        // matches.
        if (LZ4.decompressBuffer(newBlocks, ref NewBlocksUncompressed, true))
        {
            if (EntityManager.GetGameObjectFromTNetID(tnID) != null)
            {
                if (VoxelElement.GetVoxelElementFromGameObject(EntityManager.GetGameObjectFromTNetID(tnID), out VoxelElement voxelElem)) voxelElem.HostReceiveVoxelObjectChange(NewBlocksUncompressed, null);
            }
            else
            {
                Debug.LogError("HostReceiveVoxelObjectChange: Host does not have VoxelElement with ID: " + tnID);
            }
        }
        else
        {
            Debug.LogError("ClientSyncBlocks: Failed to decompress newBlocks data");
        }
    }

	/// <summary>
	/// Hurt and destroy effects
	/// </summary>

	[RFC(52)]
	public void SyncEntityEffect(byte[] data, int dataLength)
	{
		// Accepted lengths are 5, or 11 and above, and the buffer must hold at least dataLength
		// bytes. A null buffer, or a length of 6 to 10, is dropped without a message.
		if (data == null || dataLength < 5 || (dataLength > 5 && dataLength < 11) || data.Length < dataLength)
		{
			return;
		}

		bool reachedMaximumRange;
		byte type;
		// The type byte sits at offset 10 in every long form and at offset 4 in the 5-byte form.
		if (dataLength > 5)
		{
			type = data[10];
		}
		else
		{
			type = data[4];
		}

		Vector3 position, dir, up;
		uint parentID = 0;

		// Layout of the 13-byte form: position from offset 0, dir as a packed UInt16 at 8, type at
		// 10, and up as a packed UInt16 at 11. BitConverter reads the integers in machine byte
		// order.
		if (dataLength == 13)
		{
			position = PTTRNet.DecompressPosition(data, 0, out reachedMaximumRange);
			up = JALVIRIOCompression.DecompressDirectionVectorFromUInt16(BitConverter.ToUInt16(data, 11));
			dir = JALVIRIOCompression.DecompressDirectionVectorFromUInt16(BitConverter.ToUInt16(data, 8));
		}
		else if (dataLength == 15)
		{
			// Layout of the 15-byte form: position, dir at 8, type at 10, and a UInt32 parent id
			// at 11; up stays world up.
			position = PTTRNet.DecompressPosition(data, 0, out reachedMaximumRange);
			up = PrideTor.Vector3Up;
			dir = JALVIRIOCompression.DecompressDirectionVectorFromUInt16(BitConverter.ToUInt16(data, 8));
			parentID = BitConverter.ToUInt32(data, 11);
		}
		else if (dataLength == 17)
		{
			// Layout of the 17-byte form: the same as the 13-byte form, plus a UInt32 parent id at
			// 13.
			position = PTTRNet.DecompressPosition(data, 0, out reachedMaximumRange);
			up = JALVIRIOCompression.DecompressDirectionVectorFromUInt16(BitConverter.ToUInt16(data, 11));
			dir = JALVIRIOCompression.DecompressDirectionVectorFromUInt16(BitConverter.ToUInt16(data, 8));
			parentID = BitConverter.ToUInt32(data, 13);
		}
		else if (dataLength == 5)
		{
			// Layout of the 5-byte form: parent id at offset 0 and type at 4. With no position in
			// the packet, position is zero, dir is forward and up is world up.
			parentID = BitConverter.ToUInt32(data, 0);
			position = PrideTor.Vector3Zero;
			up = PrideTor.Vector3Up;
			dir = PrideTor.Vector3Forward;
		}
		else
		{
			// Any other accepted length (11, 12, 14, 16, or over 17) reads only position and dir;
			// any remaining bytes are ignored.
			position = PTTRNet.DecompressPosition(data, 0, out reachedMaximumRange);
			up = PrideTor.Vector3Up;
			dir = JALVIRIOCompression.DecompressDirectionVectorFromUInt16(BitConverter.ToUInt16(data, 8));
		}

		Transform parent = null;
		// A parent id of 0 means no parent. The lookup uses TNManager.lastChannelID, and an id
		// that is not found leaves parent null. VendingMachine and ImpactEffect reuse this id as a
		// selector, but the lookup still runs for them.
		if (parentID > 0)
		{
			TNObject parentTNO = TNObject.Find(TNManager.lastChannelID, parentID);
			if (parentTNO)
			{
				parent = parentTNO.transform;
			}
		}

		// A chain of type tests; a type with no branch, such as DamageMist, Entangle or DrainAOE,
		// creates nothing. The blood wound branches differ only in the spray flag and the
		// BloodType colour. The flag is true for the plain and Minor forms and false for the
		// NoSpray forms.
		if (type == EntityEffectType_BloodWound)
		{
			EntityManager.BluntWoundEffect(parent, position, dir, true, EntityManager.BloodType.Normal);
		}
		else if (type == EntityEffectType_BloodWoundMinor)
		{
			EntityManager.BluntWoundEffectMinor(parent, position, dir, true, EntityManager.BloodType.Normal);
		}
		else if (type == EntityEffectType_BloodWoundNoSpray)
		{
			EntityManager.BluntWoundEffect(parent, position, dir, false, EntityManager.BloodType.Normal);
		}
		else if (type == EntityEffectType_BloodWoundMinorNoSpray)
		{
			EntityManager.BluntWoundEffectMinor(parent, position, dir, false, EntityManager.BloodType.Normal);
		}
		else if (type == EntityEffectType_BloodWound_Blue)
		{
			EntityManager.BluntWoundEffect(parent, position, dir, true, EntityManager.BloodType.Blue);
		}
		else if (type == EntityEffectType_BloodWoundMinor_Blue)
		{
			EntityManager.BluntWoundEffectMinor(parent, position, dir, true, EntityManager.BloodType.Blue);
		}
		else if (type == EntityEffectType_BloodWoundNoSpray_Blue)
		{
			EntityManager.BluntWoundEffect(parent, position, dir, false, EntityManager.BloodType.Blue);
		}
		else if (type == EntityEffectType_BloodWoundMinorNoSpray_Blue)
		{
			EntityManager.BluntWoundEffectMinor(parent, position, dir, false, EntityManager.BloodType.Blue);
		}
		else if (type == EntityEffectType_BloodWound_Green)
		{
			EntityManager.BluntWoundEffect(parent, position, dir, true, EntityManager.BloodType.Green);
		}
		else if (type == EntityEffectType_BloodWoundMinor_Green)
		{
			EntityManager.BluntWoundEffectMinor(parent, position, dir, true, EntityManager.BloodType.Green);
		}
		else if (type == EntityEffectType_BloodWoundNoSpray_Green)
		{
			EntityManager.BluntWoundEffect(parent, position, dir, false, EntityManager.BloodType.Green);
		}
		else if (type == EntityEffectType_BloodWoundMinorNoSpray_Green)
		{
			EntityManager.BluntWoundEffectMinor(parent, position, dir, false, EntityManager.BloodType.Green);
		}
		else if (type == EntityEffectType_BloodWound_Orange)
		{
			EntityManager.BluntWoundEffect(parent, position, dir, true, EntityManager.BloodType.Orange);
		}
		else if (type == EntityEffectType_BloodWoundMinor_Orange)
		{
			EntityManager.BluntWoundEffectMinor(parent, position, dir, true, EntityManager.BloodType.Orange);
		}
		else if (type == EntityEffectType_BloodWoundNoSpray_Orange)
		{
			EntityManager.BluntWoundEffect(parent, position, dir, false, EntityManager.BloodType.Orange);
		}
		else if (type == EntityEffectType_BloodWoundMinorNoSpray_Orange)
		{
			EntityManager.BluntWoundEffectMinor(parent, position, dir, false, EntityManager.BloodType.Orange);
		}
		else if (type == EntityEffectType_Shockwave)
		{
			// The host or single player gets pushEffect, while a client gets pushEffectClient. The
			// sound plays in either case.
			var go = GameObject.Instantiate((NetworkManager.IsSinglePlayerOrHost ? EntityManager.Instance.pushEffect : EntityManager.Instance.pushEffectClient), position, Quaternion.LookRotation(dir, up));
			JALVIRIOSoundManager.PlayOneShot("PowerShockWaveFire", go.transform.position, JALVIRIOSoundManager.SoundType.Effect);
		}
		else if (type == EntityEffectType_SmiteBeam)
		{
			var go = GameObject.Instantiate(EntityManager.Instance.smiteBeam, position, Quaternion.LookRotation(dir, up));
			if (parent)
			{
				go.transform.parent = parent;
			}
		}
		else if (type == EntityEffectType_ShockwaveBig)
		{
			var go = GameObject.Instantiate((NetworkManager.IsSinglePlayerOrHost ? EntityManager.Instance.pushEffectBig : EntityManager.Instance.pushEffectClientBig), position, Quaternion.LookRotation(dir, up));
			JALVIRIOSoundManager.PlayOneShot("PowerShockWaveFire", go.transform.position, JALVIRIOSoundManager.SoundType.Effect);
		}
		else if (type == EntityEffectType_ResurrectEffect)
		{
			// Addressables.InstantiateAsync returns before loading ends, so the effect appears
			// later while the sound plays at once.
			Addressables.InstantiateAsync(EntityManager.Instance.ressurectEffectRef, position, Quaternion.LookRotation(dir, up));
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("ResurrectEffect"), position, null, false, null, null, false, false);
		}
		else if (type == EntityEffectType_ResurrectEffectBig)
		{
			Addressables.InstantiateAsync(EntityManager.Instance.ressurectEffectBigRef, position, Quaternion.LookRotation(dir, up));
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("ResurrectEffectBig"), position, null, false, null, null, false, false);
		}
		else if (type == EntityEffectType_ResurrectSpawnEffect)
		{
			Addressables.InstantiateAsync(EntityManager.Instance.ressurectSpawnEffectRef, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_AcidRain)
		{
			GameObject.Instantiate(EntityManager.Instance.acidRain, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_AcidRainBig)
		{
			GameObject.Instantiate(EntityManager.Instance.acidRainBig, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_AOEEntangle)
		{
			// Enemy.FirstEntangle is set before the entangle effect is created.
			Enemy.FirstEntangle = true;
			GameObject.Instantiate(EntityManager.Instance.aoeEntangle, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_AOEEntangleBig)
		{
			Enemy.FirstEntangle = true;
			GameObject.Instantiate(EntityManager.Instance.aoeEntangleBig, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_BoreWormExplosion)
		{
			GameObject.Instantiate(EntityManager.Instance.boreWormExplode, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_BoreWormExplosionSimple)
		{
			GameObject.Instantiate(EntityManager.Instance.boreWormExplodeSimple, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_BoreWormExplosionDirt)
		{
			GameObject.Instantiate(EntityManager.Instance.boreWormExplodeDirt, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_BoreWormExplosionSimpleDirt)
		{
			GameObject.Instantiate(EntityManager.Instance.boreWormExplodeSimpleDirt, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_Drain)
		{
			GameObject.Instantiate(EntityManager.Instance.drain, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_Heal)
		{
			// Does nothing without a parent. The effect starts at the parent's local position and
			// is then parented to it, so the packet's position is not used; only dir and up set
			// the rotation.
			if (parent)
			{
				var go = GameObject.Instantiate(EntityManager.Instance.heal, parent.localPosition, Quaternion.LookRotation(dir, up));
				go.transform.SetParent(parent);
			}
		}
		else if (type == EntityEffectType_HealAOE)
		{
			GameObject.Instantiate(EntityManager.Instance.healAOE, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_HealAOEPlus)
		{
			GameObject.Instantiate(EntityManager.Instance.healAOEPlus, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_InTheZone)
		{
			GameObject.Instantiate(EntityManager.Instance.inTheZoneAOE, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_DamageTeleport)
		{
			// Here dir is treated as a destination point, not a heading. The effect faces from
			// position toward that point, and RFX4_TransformMotion.Distance is set to the gap
			// between the two.
			var dest = new Vector3(dir.x, dir.y, dir.z);
			var go = GameObject.Instantiate(EntityManager.Instance.damageTeleport, position, Quaternion.LookRotation((dest - position).normalized));
			RFX4_TransformMotion tms = go.GetComponentInChildren<RFX4_TransformMotion>();
			tms.Distance = PrideTor.Distance(position, dest);
		}
		else if (type == EntityEffectType_DamageTeleportWraith)
		{
			var dest = new Vector3(dir.x, dir.y, dir.z);
			var go = GameObject.Instantiate(EntityManager.Instance.damageTeleportWraith, position, Quaternion.LookRotation((dest - position).normalized));
			RFX4_TransformMotion tms = go.GetComponentInChildren<RFX4_TransformMotion>();
			tms.Distance = PrideTor.Distance(position, dest);
		}
		else if (type == EntityEffectType_DamageTeleportExplosion)
		{
			Addressables.InstantiateAsync(EntityManager.Instance.damageTeleportExplosionRef, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_Stun)
		{
			GameObject.Instantiate(EntityManager.Instance.stun, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_StunnedEffect)
		{
			var go = GameObject.Instantiate(EntityManager.Instance.stunnedEffect, position, Quaternion.LookRotation(dir, up));
			// The enemy reference comes from the parent transform found above.
			go.GetComponent<StunnedEffect>().enemy = parent.GetComponent<Enemy>();
		}
		else if (type == EntityEffectType_TeleporterExitEffect)
		{
			Addressables.InstantiateAsync(EntityManager.Instance.teleporterExitEffectRef, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_TeleporterEntryEffect)
		{
			Addressables.InstantiateAsync(EntityManager.Instance.teleporterEntryEffectRef, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_TeleporterExitShardLordEffect)
		{
			Addressables.InstantiateAsync(EntityManager.Instance.teleporterExitShardLordEffectRef, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_TeleporterEntryShardLordEffect)
		{
			Addressables.InstantiateAsync(EntityManager.Instance.teleporterEntryShardLordEffectRef, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_GiantMageBeamEffect)
		{
			// The beam is spawned unrotated, and its position and dir are passed in through Setup.
			var go = GameObject.Instantiate(EntityManager.Instance.giantMagePortalBeamEffect, position, Quaternion.identity);
			go.GetComponent<GiantMagePortalBeam>().Setup(position, dir);
		}
		else if (type == EntityEffectType_GiantMageSlamEffect)
		{
			GameObject.Instantiate(EntityManager.Instance.giantMageSlamEffect, position, Quaternion.identity);
		}
		else if (type == EntityEffectType_TricksterSlamEffect)
		{
			GameObject.Instantiate(EntityManager.Instance.tricksterSlamEffect, position, Quaternion.identity);
		}
		else if (type == EntityEffectType_VendingMachine)
		{
			BeneathDisplayCase bdc = GameObject.Instantiate(EntityManager.Instance.vendingMachine, position, Quaternion.LookRotation(dir, up)).GetComponent<BeneathDisplayCase>();
			// Here parentID acts as a setup code. A value of 0 gives index -1 and turns on
			// randomSetup, and 1..5 select PowerUpType 0..4. A value of 6 or more passes NumTypes
			// plus index - 5: for example, parentID 8 gives index 7 and SetType(NumTypes, 2).
			int index = (int)parentID - 1;
			if (index >= 0)
			{
				if (index < 5)
				{
					bdc.SetType((Beneath.PowerUpType)index);
				}
				else
				{
					bdc.SetType(Beneath.PowerUpType.NumTypes, index - 5);
				}
			}
			else
			{
				bdc.randomSetup = true;
			}
		}
		else if (type == EntityEffectType_ImpactEffect)
		{
			// parentID - 1 is cast to EntityManager.ImpactEffect; for example, parentID 3 selects
			// value 2.
			int index = (int)parentID - 1;
			GameObject.Instantiate(EntityManager.Instance.GetImpactEffectForType((EntityManager.ImpactEffect)index), position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_GiantMagePortalSky)
		{
			GameObject.Instantiate(EntityManager.Instance.giantMagePortalSky, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_GiantMagePortalSkyFriendly)
		{
			GameObject.Instantiate(EntityManager.Instance.giantMagePortalSkyFriendly, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_GiantMagePortalGround)
		{
			GameObject.Instantiate(EntityManager.Instance.giantMagePortalGround, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_WarpOut)
		{
			var go = GameObject.Instantiate(EntityManager.Instance.warpOut, position, Quaternion.LookRotation(dir, up));
			if (parent)
			{
				go.transform.parent = parent;
			}
		}
		else if (type == EntityEffectType_WarpIn)
		{
			GameObject.Instantiate(EntityManager.Instance.warpIn, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_DestroyChestEffect)
		{
			GameObject.Instantiate(EntityManager.Instance.destroyChestEffect, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_ExplosionEffect)
		{
			GameObject.Instantiate(EntityManager.Instance.explosionEffect, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_GremlinPortal)
		{
			Addressables.InstantiateAsync(EntityManager.Instance.gremlinPortalRef, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_LightBlastEffect)
		{
			GameObject.Instantiate(EntityManager.Instance.lightBlastEffect, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_LightBlastEffectBig)
		{
			GameObject.Instantiate(EntityManager.Instance.lightBlastEffectBig, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_DeadPursuer)
		{
			GameObject.Instantiate(EntityManager.Instance.deadPursuer, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_Meteor)
		{
			var go = GameObject.Instantiate(EntityManager.Instance.meteor, position, Quaternion.identity);
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("EndBossMeteorShowerTarget"), position, null, false, null, null, false, false);
		}
		else if (type == EntityEffectType_TheEndExplosionEffect)
		{
			var go = GameObject.Instantiate(EntityManager.Instance.theEndExplosionEffect, position, Quaternion.identity);
			// When this flag is set, the AOEZone child is disabled at once and then destroyed.
			// Disabling it first stops the zone from acting before the end-of-frame destruction
			// takes effect.
			if (dir.x > 0) //notes if this explosion is a result of a meteor hit
			{
				AOEZone aoe = go.GetComponentInChildren<AOEZone>();
				aoe.enabled = false;
				Destroy(aoe);
			}
		}
		else if (type == EntityEffectType_ExplosionEffectNoDamage)
		{
			var go = GameObject.Instantiate(EntityManager.Instance.explosionEffectNoDamage, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_ExplosionEffectNoDamageRed)
		{
			var go = GameObject.Instantiate(EntityManager.Instance.explosionEffectNoDamageRed, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_TheEndSwordBeamEffect)
		{
			var go = GameObject.Instantiate(EntityManager.Instance.theEndSwordBeamEffect, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_ChunkBloodDrip)
		{
			var go = GameObject.Instantiate(EntityManager.Instance.chunkBloodDrip, position, Quaternion.identity);
			var stopper = go.AddComponent<StopParticleEmission>();
			// Here dir.x is used as a plain number, not a direction. Set receives it twice and
			// then dir.x + 10, so 2 gives Set(2, 2, 12).
			stopper.Set(dir.x, dir.x, dir.x + 10f);
		}
		else if (type == EntityEffectType_ChunkBloodDripGreen)
		{
			var go = GameObject.Instantiate(EntityManager.Instance.chunkBloodDripGreen, position, Quaternion.identity);
			var stopper = go.AddComponent<StopParticleEmission>();
			stopper.Set(dir.x, dir.x, dir.x + 10f);
		}
		else if (type == EntityEffectType_ChunkBloodDripBlue)
		{
			var go = GameObject.Instantiate(EntityManager.Instance.chunkBloodDripBlue, position, Quaternion.identity);
			var stopper = go.AddComponent<StopParticleEmission>();
			stopper.Set(dir.x, dir.x, dir.x + 10f);
		}
		else if (type == EntityEffectType_ChunkBloodDripOrange)
		{
			var go = GameObject.Instantiate(EntityManager.Instance.chunkBloodDripOrange, position, Quaternion.identity);
			var stopper = go.AddComponent<StopParticleEmission>();
			stopper.Set(dir.x, dir.x, dir.x + 10f);
		}
		else if (type == EntityEffectType_HealFromDeath)
		{
			GameObject.Instantiate(EntityManager.Instance.healFromDeath, position, Quaternion.LookRotation(dir, up));
		}
		else if (type == EntityEffectType_ClassChangeEffect)
		{
			Addressables.InstantiateAsync(EntityManager.Instance.classChangeEffectRef, position, Quaternion.LookRotation(dir, up));
		}
	}
}
