/*
 * Spawns enemies, weapons and explosions through the EntityManager singleton, and converts between
 * assets and the small indices that travel over the network. Enemy spawns are allowed only on the
 * host or in single player: each SpawnEnemy entry point reduces settings, appearance, weapon and
 * shield to indices and hands them to NetObjectManager. OnNetEnemySpawn, a remote creation call,
 * rebuilds the enemy from those indices. It stages static values on Enemy and this class before
 * Instantiate, lets the active game mode set up the enemy, then resets its flags. The two weapon
 * creation handlers decode bit flags into weapon properties and queue WeaponAssignment entries for
 * pickup, and client explosions are packed into a 22-byte message for the host that
 * GeneralExplosionFromClient unpacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using Beebyte.Obfuscator;
using TNet;
using UnityEngine.AddressableAssets;

/// Script Description
///
/// Helps spawn entities that are nested deeply in this project's architecture
/// Also spawns Networked Objects, adding information that is only available here in the project
///
/// Notes:
/// * This class is a singleton. An instance is accessible through EntityManager.Instance
/// 
/// @script EntityManager
public partial class EntityManager : MonoBehaviour
{
	/// <summary>
	/// Takes position and rotation from a scene Transform and passes the settings and appearance
	/// indices through unchanged. On a multiplayer client it only logs an error and creates
	/// nothing.
	/// </summary>
	public static void SpawnEnemy(Transform copyTransform, short enemySettingsIndex, short enemyAppearancesIndex, Enemy.AdditionalSpawnInfo additionalSpawnInfo, short weapon = -1, short shield = -1, Enemy.Type bodyType = Enemy.Type.Normal, int enemyIndex = -1, int randomSeed = -1, short originalIndex = -1)
	{
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			//non networked enemy
			NetEnemySpawn(EnemyPrefabIndexForType(bodyType), copyTransform.position, copyTransform.rotation, enemySettingsIndex, enemyAppearancesIndex, PackWeaponAndShield(weapon, shield), additionalSpawnInfo, enemyIndex, randomSeed, originalIndex);
		}
		else
		{
			Debug.LogError("Attempted to spawn enemy from multiplayer client (C)");
		}
	}
	
	/// <summary>
	/// Takes the settings asset and appearance enum instead. EnemySettingsIndex turns the asset
	/// into its table position by name hash, giving -1 when the asset is null or unknown, which
	/// EnemySettingsFromIndex later reads as no settings; the appearance enum is cast straight to a
	/// short.
	/// </summary>
	public static void SpawnEnemy(Vector3 position, Quaternion rotation, EnemySettings enemySettings, EnemyAppearance.EnumEnemyAppearance enemyAppearance, Enemy.AdditionalSpawnInfo additionalSpawnInfo, short weapon = -1, short shield = -1, Enemy.Type bodyType = Enemy.Type.Normal, int enemyIndex = -1, int randomSeed = -1, short originalIndex = -1)
	{
		if (NetworkManager.IsSinglePlayerOrHost)
		{	
			NetEnemySpawn(EnemyPrefabIndexForType(bodyType), position, rotation, Instance.EnemySettingsIndex(enemySettings), Instance.EnemyAppearanceIndex(enemyAppearance), PackWeaponAndShield(weapon, shield), additionalSpawnInfo, enemyIndex, randomSeed, originalIndex);
		}
		else
		{
			Debug.LogError("Attempted to spawn enemy from multiplayer client (B)");
		}
	}

	/// <summary>
	/// Takes settings and appearance indices directly; it differs from the Transform overload only
	/// in receiving position and rotation as values.
	/// </summary>
	public static void SpawnEnemy(Vector3 position, Quaternion rotation, short enemySettingsIndex, short enemyAppearanceIndex, Enemy.AdditionalSpawnInfo additionalSpawnInfo, short weapon = -1, short shield = -1, Enemy.Type bodyType = Enemy.Type.Normal, int enemyIndex = -1, int randomSeed = -1, short originalIndex = -1)
	{
		if (NetworkManager.IsSinglePlayerOrHost)
		{	
			NetEnemySpawn(EnemyPrefabIndexForType(bodyType), position, rotation, enemySettingsIndex, enemyAppearanceIndex, PackWeaponAndShield(weapon, shield), additionalSpawnInfo, enemyIndex, randomSeed, originalIndex);
		}
		else
		{
			Debug.LogError("Attempted to spawn enemy from multiplayer client (D)");
		}
	}

    /// <summary>
    /// Runs the wait as a coroutine on the singleton, so the delay does not block the caller. The
    /// host check is done here and again inside SpawnEnemy when the routine finishes.
    /// </summary>
    public static void SpawnEnemyDelayed(float delay, bool resurrectEffect, Vector3 position, Quaternion rotation, EnemySettings enemySettings, EnemyAppearance.EnumEnemyAppearance enemyAppearance, Enemy.AdditionalSpawnInfo additionalSpawnInfo, short weapon = -1, short shield = -1, Enemy.Type bodyType = Enemy.Type.Normal, int enemyIndex = -1, int randomSeed = -1, short originalIndex = -1)
    {
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            Instance.StartCoroutine(Instance.SpawnEnemyDelayedRoutine(delay, resurrectEffect, position, rotation, enemySettings, enemyAppearance, additionalSpawnInfo, weapon, shield, bodyType, enemyIndex, randomSeed, originalIndex));
        }
        else
        {
            Debug.LogError("Attempted to spawn enemy from multiplayer client (C)");
        }
    }

    /// <summary>
    /// Splits the delay into a quiet wait, then the resurrect effect, then a final wait of at most
    /// half a second before the enemy appears. For delay 2.0: nonEffectDelay is 1.5 and
    /// totalEffecyDelay is 0.5. For delay 0.3: nonEffectDelay is -0.2, clamped to 0, and
    /// totalEffecyDelay is -0.2 + 0.5 = 0.3. For any delay of zero or more, the two waits add up to
    /// the requested delay.
    /// </summary>
    public IEnumerator SpawnEnemyDelayedRoutine(float delay, bool resurrectEffect, Vector3 position, Quaternion rotation, EnemySettings enemySettings, EnemyAppearance.EnumEnemyAppearance enemyAppearance, Enemy.AdditionalSpawnInfo additionalSpawnInfo, short weapon = -1, short shield = -1, Enemy.Type bodyType = Enemy.Type.Normal, int enemyIndex = -1, int randomSeed = -1, short originalIndex = -1)
    {
        // The level load counter is compared after each step, so a level load during the wait
        // cancels the spawn instead of putting the enemy into the new level.
        int storedLoadCount = GameManager.NumLevelLoads;
        float nonEffectDelay = delay - 0.5f;
        // Computed from the unclamped value: it is 0.5 for any delay of at least 0.5, and the
        // whole delay below that.
        float totalEffecyDelay = Mathf.Min(nonEffectDelay, 0.0f) + 0.5f;

        nonEffectDelay = Mathf.Max(0.0f, delay - 0.5f);
        yield return new WaitForSeconds(nonEffectDelay);
        if (storedLoadCount != GameManager.NumLevelLoads)
        {
            yield break;
        }

        CreateRessurectSpawnEffect(position, Quaternion.identity, true);
        if (storedLoadCount != GameManager.NumLevelLoads)
        {
            yield break;
        }

        yield return new WaitForSeconds(totalEffecyDelay);
        if (storedLoadCount != GameManager.NumLevelLoads)
        {
            yield break;
        }

        // Goes back through the public SpawnEnemy, so the host-or-single-player check runs again
        // at spawn time.
        SpawnEnemy(position, rotation, enemySettings, enemyAppearance, additionalSpawnInfo, weapon, shield, bodyType, enemyIndex, randomSeed, originalIndex);
    }

    public static void SpawnVendingMachine(Vector3 position, Vector3 rotation)
    {
        if (!NetworkManager.IsSinglePlayerOrHost)
        {
            Debug.LogError("Attempted to spawn enemy from multiplayer client");
        }
    }

    /// <summary>
    /// Packs the explosion into 22 bytes. Bytes 0-5 hold the position, 6-7 the range, byte 8 the
    /// boolean flags, bytes 9-20 six more half floats, and byte 21 the message type. ignoreEnemy is
    /// not sent, so the host runs the explosion with no enemy excluded.
    /// </summary>
    public static void ClientGeneralExplosion(Vector3 position, float range, bool ko, bool knockback, bool generalObjects, bool weapons, float koForce, float knockbackForce, float generalForce, Enemy ignoreEnemy = null, bool shock = false, float shockTime = 2.3f, bool fire = false, bool poison = false, float playerDamageClose = 0, float playerDamageFar = 0) //for LevelEditor ONLY
    {
        byte[] data = new byte[22];
        JALVIRIOCompression.CompressVector3To6Bytes(position, ref data, 0);
        // Half floats keep only about three significant decimal digits, so the range and forces
        // the host uses can differ slightly from the client's values.
        JALVIRIOCompression.FloatToHalf(range, ref data, 6); //half = 2 bytes
        // Each flag gets its own bit: ko 1, knockback 2, generalObjects 4, weapons 8, shock 16,
        // fire 32, poison 64. For example, ko with fire gives 1 | 32 = 33.
        // GeneralExplosionFromClient tests the same masks, so both sides must change together.
        data[8] = (byte)((ko ? 1 : 0) | (knockback ? 2 : 0) | (generalObjects ? 4 : 0) | (weapons ? 8 : 0) | (shock ? 16 : 0) | (fire ? 32 : 0) | (poison ? 64 : 0));
        JALVIRIOCompression.FloatToHalf(koForce, ref data, 9); //half = 2 bytes
        JALVIRIOCompression.FloatToHalf(knockbackForce, ref data, 11); //half = 2 bytes
        JALVIRIOCompression.FloatToHalf(generalForce, ref data, 13); //half = 2 bytes
        JALVIRIOCompression.FloatToHalf(shockTime, ref data, 15); //half = 2 bytes
        JALVIRIOCompression.FloatToHalf(playerDamageClose, ref data, 17); //half = 2 bytes
        JALVIRIOCompression.FloatToHalf(playerDamageFar, ref data, 19); //half = 2 bytes

        // The final byte holds the message type after NetworkManager merges the level packet ID
        // into its upper bit.
        data[21] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeGeneralExplosionFromClient);

        // Only the host is targeted; this method does not run the explosion on the sending client.
        NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Host, null, data, PTTRNet.MessageTypeGeneralExplosionFromClient); //send as reliable
    }

    /// <summary>
    /// Reads the fields back at the same offsets ClientGeneralExplosion wrote them to. A payload
    /// shorter than 21 bytes is ignored without any message. 21 bytes cover offsets 0-20, the last
    /// field read here; the type byte at 21 is not needed.
    /// </summary>
    public static void GeneralExplosionFromClient(byte[] data, int dataLength)
    {
        if (dataLength >= 21)
        {
            Vector3 position = JALVIRIOCompression.DecompressVector3From6Bytes(data, 0);
            float range = Mathf.HalfToFloat(BitConverter.ToUInt16(data, 6)); //half = 2 bytes
            byte bools = data[8];
            float koForce = Mathf.HalfToFloat(BitConverter.ToUInt16(data, 9)); //half = 2 bytes
            float knockbackForce = Mathf.HalfToFloat(BitConverter.ToUInt16(data, 11)); //half = 2 bytes
            float generalForce = Mathf.HalfToFloat(BitConverter.ToUInt16(data, 13)); //half = 2 bytes
            float shockTime = Mathf.HalfToFloat(BitConverter.ToUInt16(data, 15)); //half = 2 bytes
            float playerDamageClose = Mathf.HalfToFloat(BitConverter.ToUInt16(data, 17)); //half = 2 bytes
            float playerDamageFar = Mathf.HalfToFloat(BitConverter.ToUInt16(data, 19)); //half = 2 bytes

            // The flags map back in the order they were packed. ignoreEnemy is always null here
            // because the client never sends one.
            GeneralExplosion(position, range, JALVIRIOCompression.BitSet(bools, 1), JALVIRIOCompression.BitSet(bools, 2), JALVIRIOCompression.BitSet(bools, 4), JALVIRIOCompression.BitSet(bools, 8),
                koForce, knockbackForce, generalForce, null, JALVIRIOCompression.BitSet(bools, 16), shockTime, JALVIRIOCompression.BitSet(bools, 32), JALVIRIOCompression.BitSet(bools, 64), 
                playerDamageClose, playerDamageFar);
        }
    }

    /// <summary>
    /// Instantiates the generalExplosion prefab at the position with identity rotation and copies
    /// each argument onto its GeneralExplosion component. The prefab must carry that component for
    /// these assignments to work.
    /// </summary>
    public static void GeneralExplosion(Vector3 position, float range, bool ko, bool knockback, bool generalObjects, bool weapons, float koForce, float knockbackForce, float generalForce, Enemy ignoreEnemy = null, 
        bool shock = false, float shockTime = 2.3f, bool fire = false, bool poison = false, float playerDamageClose = 0, float playerDamageFar = 0)
	{
		GameObject explosionObject = Instantiate(Instance.generalExplosion, position, Quaternion.identity);
		GeneralExplosion explosion = explosionObject.GetComponent<GeneralExplosion>();
		explosion.runOnAwake = true;
		explosion.radius = range;
		explosion.knockdown = ko;
		explosion.knockback = knockback;
		explosion.generalPhysics = generalObjects;
		explosion.weapons = weapons;
        
        explosion.shock = shock;
        explosion.shockTime = shockTime;
        explosion.fire = fire;
        explosion.poison = poison;

        explosion.koForce = koForce;
		explosion.knockbackForce = knockbackForce;
		explosion.generalForce = generalForce;
		explosion.ignoreEnemy = ignoreEnemy;

        explosion.playerDamageClose = playerDamageClose;
        explosion.playerDamageFar = playerDamageFar;
    }
    
    public static string GetMachete()
	{
		return Instance.macheteString;
	}

    //used by arena
	public EnemyAppearance.EnumEnemyAppearance GetAppearanceForEnemyType(Arena.ChallengeEnemy.Type type)
	{
		// A Random type is first resolved to one of four basic types. Any type without a case
		// below leaves the result as None.
		EnemyAppearance.EnumEnemyAppearance appearance = EnemyAppearance.EnumEnemyAppearance.None;
        if (type == Arena.ChallengeEnemy.Type.Random)
        {
            type = GetRandomBasicAppearance();
        }


        switch (type)
		{
            case Arena.ChallengeEnemy.Type.Biker:
                appearance = EnemyAppearance.EnumEnemyAppearance.Biker;
                break;
            case Arena.ChallengeEnemy.Type.BikerBoss:
                appearance = EnemyAppearance.EnumEnemyAppearance.BikerBoss;
                break;
			case Arena.ChallengeEnemy.Type.Boxer:
				appearance = EnemyAppearance.EnumEnemyAppearance.Boxer;
				break;
            case Arena.ChallengeEnemy.Type.Disco:
                appearance = EnemyAppearance.EnumEnemyAppearance.Disco;
                break;
            case Arena.ChallengeEnemy.Type.DiscoBouncer:
                appearance = EnemyAppearance.EnumEnemyAppearance.DiscoBouncer;
                break;
            case Arena.ChallengeEnemy.Type.DiscoBoss:
                appearance = EnemyAppearance.EnumEnemyAppearance.DiscoBoss;
                break;
            case Arena.ChallengeEnemy.Type.Prisoner:
                appearance = EnemyAppearance.EnumEnemyAppearance.Prisoner;
                break;
            case Arena.ChallengeEnemy.Type.PrisonGuard:
                appearance = EnemyAppearance.EnumEnemyAppearance.PrisonGuard;
                break;
            case Arena.ChallengeEnemy.Type.PrisonRiotGuard:
                appearance = EnemyAppearance.EnumEnemyAppearance.Specials_PrisonRiotGuard;
                break;
            case Arena.ChallengeEnemy.Type.MusclePrisoner:
                appearance = EnemyAppearance.EnumEnemyAppearance.MusclePrisoner;
                break;
            case Arena.ChallengeEnemy.Type.BigPrisoner:
                appearance = EnemyAppearance.EnumEnemyAppearance.PrisonerBig;
                break;
            case Arena.ChallengeEnemy.Type.Pirate:
                appearance = EnemyAppearance.EnumEnemyAppearance.Pirate;
                break;
            case Arena.ChallengeEnemy.Type.PirateCaptain:
                appearance = EnemyAppearance.EnumEnemyAppearance.PirateCaptain;
                break;
            case Arena.ChallengeEnemy.Type.DarkPirate:
                appearance = EnemyAppearance.EnumEnemyAppearance.DarkPirate;
                break;
            case Arena.ChallengeEnemy.Type.Blackbeard:
                appearance = EnemyAppearance.EnumEnemyAppearance.Blackbeard;
                break;
            case Arena.ChallengeEnemy.Type.Chef:
                appearance = EnemyAppearance.EnumEnemyAppearance.Chef;
                break;
            case Arena.ChallengeEnemy.Type.Cook:
                appearance = EnemyAppearance.EnumEnemyAppearance.Cook;
                break;
            case Arena.ChallengeEnemy.Type.Pimp:
                appearance = EnemyAppearance.EnumEnemyAppearance.Pimp;
                break;
        }

        return appearance;
	}

    public static Arena.ChallengeEnemy.Type GetRandomBasicAppearance()
    {
        // Random.Range with integer bounds excludes the upper bound, so rnd runs from 0 to 3 and
        // each of the four types has a one-in-four chance. The final return exists only so every
        // code path returns a value.
        int rnd = UnityEngine.Random.Range(0, 4);
        
        if (rnd == 0)
            return Arena.ChallengeEnemy.Type.Biker;
        if (rnd == 1)
            return Arena.ChallengeEnemy.Type.Disco;
        if (rnd == 2)
            return Arena.ChallengeEnemy.Type.Prisoner;
        if (rnd == 3)
            return Arena.ChallengeEnemy.Type.Pirate;

        return Arena.ChallengeEnemy.Type.Biker;
    }

    public static GameObject GetGameObjectFromTNetID(uint id)
    {
        // Searches only the channel in TNManager.lastChannelID and returns null when nothing
        // matches. Callers treat that null as an object this peer has not created yet.
        TNObject tnObject = TNObject.Find(TNManager.lastChannelID, id);
        if (tnObject)
        {
            return tnObject.gameObject;
        }

        return null;

    }

    public static TNObject GetTNObjectFromTNetID(uint id)
    {
        // Same lookup as GetGameObjectFromTNetID, but returns the TNObject itself rather than its
        // GameObject.
        return TNObject.Find(TNManager.lastChannelID, id);
    }

    private static void NetEnemySpawn(ushort enemyTypeIndex, Vector3 position, Quaternion rotation, short enemySettingsIndex, short enemyAppearanceIndex, ushort weaponAndShieldIndex, Enemy.AdditionalSpawnInfo additionalSpawnInfo, int enemyIndex, int randomSeed = -1, short originalIndex = -1)
    {
        // After the prefab type, position and rotation, the values go in the same order as
        // OnNetEnemySpawn's parameters. Adding or moving a value here needs the same change there.
        NetObjectManager.Instantiate(PTTRNet.RCC_EnemySpawn, enemyTypeIndex, false, position, rotation, enemySettingsIndex, enemyAppearanceIndex, weaponAndShieldIndex, additionalSpawnInfo, enemyIndex, randomSeed, originalIndex); //special NetGroup for enemies
    }

    [RCC(40)]
	[SkipAttribute]
	public static GameObject OnNetEnemySpawn(GameObject goPrefab, Vector3 pos, Quaternion rot, short enemySettingsIndex, short enemyAppearanceIndex, ushort weaponAndShieldIndex, Enemy.AdditionalSpawnInfo additionalSpawnInfo, int enemyIndex, int randomSeed, short originalIndex)
	{
        // The remote creation entry point only forwards to OnNetEnemySpawnActual with the same
        // arguments.
        return OnNetEnemySpawnActual(goPrefab, pos, rot, enemySettingsIndex, enemyAppearanceIndex, weaponAndShieldIndex, additionalSpawnInfo, enemyIndex, randomSeed, originalIndex);
    }
    private static GameObject OnNetEnemySpawnActual(GameObject goPrefab, Vector3 pos, Quaternion rot, short enemySettingsIndex, short enemyAppearanceIndex, ushort weaponAndShieldIndex, Enemy.AdditionalSpawnInfo additionalSpawnInfo, int enemyIndex, int randomSeed, short originalIndex)
    {
        // Static fields on Enemy and this class act as hidden parameters for the new enemy. They
        // are set before Instantiate because Unity runs the new object's Awake inside that call,
        // and the flags are reset afterwards. A missing prefab returns null before any static is
        // touched.
        if (goPrefab == null)
        {
            Debug.LogError("Could not find object to create");
            return null;
        }

        // Set for the whole build-up and cleared again just before returning.
        DontSyncEnemy = true;

        Enemy.EnemyInstanceSettings instanceSettings = new Enemy.EnemyInstanceSettings();

        //enemy settings and appearance
        EnemySettings settings = Instance.EnemySettingsFromIndex(enemySettingsIndex);
        // An index outside the settings table gives null. That skips this block, leaves
        // Enemy.readFromInstanceSettings as it was, and the prefab keeps its own settings.
        if (settings != null)
        {
            Enemy.readFromInstanceSettings = true;
            EnemySettings.Copy(ref settings.enemyInstanceSettings, ref instanceSettings);
            Enemy.instanceSettings = instanceSettings;

            EnemyAppearance.EnumEnemyAppearance appearance = Instance.EnemyAppearanceFromIndex(enemyAppearanceIndex);
            if (appearance != EnemyAppearance.EnumEnemyAppearance.None) //new for Level Editor Gold stuff, other maps will just pick up None as 0, which is an invalid value
            {
                Enemy.instanceSettings.eAppearance = appearance;
            }
        }
        bool customFaction = false;
        // The faction comes from the spawn info. The special friendly faction is remembered as
        // customFaction so generated Beneath levels receive it in their setup call below.
        if (additionalSpawnInfo != null)
        {
            Enemy.instanceSettings.faction = additionalSpawnInfo.faction;

            if (Enemy.instanceSettings.faction == CharacterManager.SpecialFriendlyFaction)
            {
                customFaction = true;
            }

            // short.MaxValue removes any non-combat animation. A non-negative value selects one
            // from the table, or null when it is past the end. Any other negative value keeps what
            // the settings copy provided.
            if (additionalSpawnInfo.nonCombatAnimation == short.MaxValue)
            {
                Enemy.instanceSettings.nonCombatAnimaton = null;
            }
            else if (additionalSpawnInfo.nonCombatAnimation >= 0)
            {
                Enemy.instanceSettings.nonCombatAnimaton = Instance.EnemyNonCombatAnimationFromIndex(additionalSpawnInfo.nonCombatAnimation);
            }
        }


        // Arena and level editor play reseed Unity's shared random generator with the spawn's seed
        // before their setup, so the same seed repeats the same random choices. Generated Beneath
        // levels do not reseed here.
        if (GameManager.IsArena)
        {
            UnityEngine.Random.InitState(randomSeed);

            if (Arena.Instance)
            {
                Arena.Instance.SetupSettingsForEnemy(enemyIndex);
            }
        }
        else if (GameManager.IsUGC)
        {
            UnityEngine.Random.InitState(randomSeed);

            LevelEditorPlay.SetupSettingsForEnemy(enemyIndex, originalIndex);
        }
        else if (GameManager.IsBeneath)
        {
            ModuleLevelGenerator.SetupSettingsForEnemy(enemyIndex, customFaction);
        }

        // Both values are staged for the Instantiate call. EnemyRequestedIndex is checked against
        // the new enemy's own index right after and then set back to -1.
        Enemy.EnemyRandomSeed = randomSeed;
        Enemy.EnemyRequestedIndex = enemyIndex;
        GameObject enemyObject = Instantiate(goPrefab, pos, rot);
        Enemy enemy = enemyObject.GetComponent<Enemy>();

        // When the new enemy did not adopt a non-negative requested index, both values are logged
        // and the editor is paused with Debug.Break. A negative requested index skips the check.
        if (Enemy.EnemyRequestedIndex >= 0 && enemy.enemyIndex != Enemy.EnemyRequestedIndex)
        {
            Debug.LogError("enemy.enemyIndex != Enemy.EnemyRequestedIndex, " + enemy.enemyIndex + " != " + Enemy.EnemyRequestedIndex);
            Debug.Break();
        }
        Enemy.EnemyRequestedIndex = -1;
        enemy.runtimeCreated = true;

        //multiplayer bodyguard needs only server to know
        if (NetworkManager.IsSinglePlayerOrHost && additionalSpawnInfo != null && additionalSpawnInfo.bodyguard >= 0)
        {
            // In multiplayer the target to guard comes from LastBodyguardSpawner; in single player
            // the enemy guards the local player. A negative bodyguard value means no bodyguard.
            if (NetworkManager.IsMultiplayer)
            {
                enemy.GuardPlayer(LastBodyguardSpawner.GetEnemyTarget());
            }
            else
            {
                enemy.GuardPlayer(CharacterManager.player);
            }
        }

        if (settings != null)
        {
            // When settings is null, the enemy keeps whatever settings its prefab already had.
            enemy.enemySettings = settings;
        }

        //wepaon and shield
        UnpackWeaponAndShield(weaponAndShieldIndex, out short weaponIndex, out short shieldIndex);
        // Weapon and shield are looked up separately. An index outside a path table gives null,
        // and the enemy keeps that default weapon or shield string.
        string weaponPath = Instance.WeaponFromIndex(weaponIndex);
        if (weaponPath != null)
        {
            enemy.defaultWeaponString = weaponPath;
        }

        string shieldPath = Instance.ShieldFromIndex(shieldIndex);
        if (shieldPath != null)
        {
            enemy.defaultShieldString = shieldPath;
        }

        if (GameManager.IsSandbox)
        {
            // In sandbox, enemies spawned below a height of -5, or through a portal, ignore the
            // player. Enemy.PortalSpawn is cleared further down so it affects only this spawn.
            if (pos.y < -5.0f || Enemy.PortalSpawn)
            {
                enemy.forcedIgnorePlayer = true;
            }
        }

        //kill ChallengeEntity on enemy death
        if (GameManager.IsArena && Arena.Instance)
        {
            // At most one game mode registers the enemy, checked in order: arena when its instance
            // exists, then endless arena, then level editor play, then generated levels.
            Arena.Instance.SetupEnemy(enemyIndex, enemy);
        }
        else if (GameManager.IsEndlessArena && EndlessArena.Instance)
        {
            EndlessArena.Instance.SetupEnemy(enemyIndex, enemy);
        }
        else if (GameManager.IsUGC)
        {
            LevelEditorPlay.SetupEnemy(enemyIndex, enemy, originalIndex);
        }
        else if (GameManager.IsBeneath)
        {
            ModuleLevelGenerator.SetupEnemy(enemyIndex, enemy);
        }

        // Clears the sync suppression, the portal flag and the start target so they do not carry
        // over to the next spawn.
        DontSyncEnemy = false;
        Enemy.PortalSpawn = false;

        Enemy.SpawnStartTarget = null;

        // Requests a relation icon refresh from EnemyManager after each enemy created here.
        EnemyManager.RequiresRelationIconUpdate = true;

        return enemyObject;
    }

#pragma warning disable
    [RCC(43)]
	[SkipAttribute]
	public static GameObject OnNetWeaponSpawnForEnemy(GameObject goPrefab, uint enemyIDToPickUp, byte instanceBools1, byte instanceBools2)
    {
        if (goPrefab == null)
        {
            Debug.LogError("Could not find object to create");
            return null;
        }

		// -1 means no level editor item ID, unlike OnNetWeaponSpawn, which may set one from
		// metaData.
		LevelEditorPlay.LastCreatedItemID = -1;
        GameObject weaponObject = Instantiate(goPrefab, PrideTor.Vector3Zero, PrideTor.QuaternionIdentity) as GameObject;
        Weapon weapon = weaponObject.GetComponent<Weapon>();
        if (weapon != null)
        {
            weapon.SetFixedJoint((instanceBools1 & 1) == 1);
            weapon.SetKinematicBeforePickup((instanceBools1 & 2) == 2);
            weapon.canBePickedUpByEnemies = (instanceBools1 & 8) == 8;
            weapon.unbreakable = (instanceBools1 & 16) == 16;
            weapon.isStaticNonWeapon = (instanceBools1 & 64) == 64;
            if ((instanceBools1 & 128) == 128)
            {
                weapon.FreezePositionAndRotation();
            }

            if ((instanceBools2 & 1) == 1)
            {
                EnchantWeapon(weapon, false);
            }

            WeaponAssignment assignment = new WeaponAssignment(weapon, 0, enemyIDToPickUp);
			WeaponAssignments.Add(assignment);

            // On non-host clients the weapon is given to its enemy at once; the assignment is
            // queued either way.
            if (NetworkManager.IsMultiplayerAndNotHost)
            {
                EnemyManager.AssignNewWeaponToAppropriateEnemy(weapon);
            }
		}
        else
        {
            Debug.LogError("weapon is null in OnNewWeaponSpawn " + goPrefab.name);
        }

        return weaponObject;
    }
    #pragma warning restore
	
	[RCC(41)]
	[SkipAttribute]
	public static GameObject OnNetWeaponSpawn(GameObject goPrefab, Vector3 pos, Quaternion rot, ulong playerIDToPickUp, uint enemyIDToPickUp, uint parentID, ushort gold, Vector3 startVelocity, bool wasHeldByAPlayer
        , byte instanceBools1, byte instanceBools2, ushort metaData, ushort metaData2)
    {
        if (goPrefab == null)
        {
            Debug.LogError("Could not find object to create");
            return null;
        }

        // Static non-weapons are honoured only in level editor play. Elsewhere bit 64 is ignored
        // and the object becomes an ordinary weapon.
        bool isStaticNonWeapon = GameManager.IsUGC && (instanceBools1 & 64) == 64;

        // When CreateRecordedStaticWeapon reports success, no object is instantiated and the
        // caller receives null.
        if (isStaticNonWeapon && CreateRecordedStaticWeapon(goPrefab, pos, rot))
        {
            return null;
        }
        else
        {
            GameObject weaponObject;
            if (isStaticNonWeapon)
            {
                // Static objects start at the origin; the spawn's pos and rot go to
                // CreateStaticWeaponMesh further down.
                weaponObject = Instantiate(goPrefab, PrideTor.Vector3Zero, PrideTor.QuaternionIdentity);
            }
            else
            {
                LevelEditorPlay.LastCreatedItemID = -1;

                if (metaData > 0 && metaData != 65435) //65435 is used to assign a non-editor weapon to an enemy (such as in endlessarena)
                {
                    // Any other positive metaData is stored as the level editor item ID, with
                    // metaData2 as its index. Zero leaves the ID at -1.
                    LevelEditorPlay.LastCreatedItemID = metaData;
                    LevelEditorPlay.LastCreatedItemIndex = metaData2;
                }

                bool idRequiredAbort = false;
                GameObject enemyToPickUp = null;
                // If the weapon is meant for an enemy this peer cannot find, nothing is created
                // and null is returned. Endless arena shop weapons skip the lookup, because there
                // enemyIDToPickUp holds a shop slot rather than a network ID.
                if (enemyIDToPickUp > 0)
                {
                    if (!GameManager.IsEndlessArena || (instanceBools1 & 32) != 32)
                    {
                        enemyToPickUp = GetGameObjectFromTNetID(enemyIDToPickUp); //may not be created before this item and assigned
                        if (enemyToPickUp == null)
                        {
                            idRequiredAbort = true;
                        }
                    }
                }

                if (idRequiredAbort)
                {
                    return null;
                }


                weaponObject = Instantiate(goPrefab, pos, rot);

                // With a parent, pos and rot are reapplied as local values, so they must be given
                // relative to that parent. A missing parent is logged, and the weapon stays at pos
                // and rot in world space.
                if (parentID != 0)
                {
                    GameObject parentObject = GetGameObjectFromTNetID(parentID);
                    if (parentObject)
                    {
                        weaponObject.transform.parent = parentObject.transform;
                        weaponObject.transform.localPosition = pos;
                        weaponObject.transform.localRotation = rot;
                    }
                    else
                    {
                        Debug.LogError("Could not for parent for weapon on spawn with ID: " + parentID);
                    }
                }
                else if (metaData == 65435 && enemyIDToPickUp > 0)
                {

                    // With the 65435 marker, the weapon is attached to the enemy's
                    // extraObjectWeaponParent using pos and rot as local values. enemyIDToPickUp
                    // is then cleared so no enemy assignment is queued below.
                    if (enemyToPickUp != null)
                    {
                        Enemy enemy = enemyToPickUp.GetComponent<Enemy>();
                        if (enemy != null)
                        {
                            Transform trans = enemy.extraObjectWeaponParent;
                            if (trans != null)
                            {
                                weaponObject.transform.SetParent(trans);
                                weaponObject.transform.localPosition = pos;
                                weaponObject.transform.localRotation = rot;
                            }
                        }
                    }

                    enemyIDToPickUp = 0; //only allow weapon to be picked up by player
                }
            }


            Weapon weapon = weaponObject.GetComponent<Weapon>();

            // For endless arena shop weapons, enemyIDToPickUp is a one-based slot: a value of 3
            // registers the weapon for slot 2. It is then zeroed so no pickup assignment is
            // queued.
            if (GameManager.IsEndlessArena && (instanceBools1 & 32) == 32 && enemyIDToPickUp > 0)
            {
                EndlessArena arena = FindObjectOfType<EndlessArena>();
                if (arena)
                {
                    arena.SetWeaponToBuy((int)enemyIDToPickUp - 1, weapon);
                }
                enemyIDToPickUp = 0;
            }

            if (weapon != null)
            {
                weapon.isStaticNonWeapon = isStaticNonWeapon;
                weapon.wasLastHeldByPlayer = wasHeldByAPlayer;
                // Static objects never get a fixed joint or kinematic state, whatever bits 1 and 2
                // say.
                weapon.SetFixedJoint(!weapon.isStaticNonWeapon && (instanceBools1 & 1) == 1);
                weapon.SetKinematicBeforePickup(!weapon.isStaticNonWeapon && (instanceBools1 & 2) == 2);
                weapon.mustBePickedUpByEnemyFirst = (instanceBools1 & 4) == 4;
                weapon.canBePickedUpByEnemies = (instanceBools1 & 8) == 8;
                weapon.unbreakable = (instanceBools1 & 16) == 16;
                weapon.isInShop = (instanceBools1 & 32) == 32;
                weapon.gold = gold;
                if (!weapon.isStaticNonWeapon)
				{ 
					if ((instanceBools1 & 128) == 128)
					{
						weapon.FreezePositionAndRotation();
					}

					weapon.ApplyForce(startVelocity, ForceMode.Force);

					// An assignment is queued only when a player or an enemy should pick the
					// weapon up. The sign of rot.w becomes the assignment's extra boolean.
					if (playerIDToPickUp != 0 || enemyIDToPickUp != 0)
					{
						WeaponAssignment assignment = new WeaponAssignment(weapon, playerIDToPickUp, enemyIDToPickUp, (rot.w > 0.0f));
						// When a player picks it up in Beneath, rotation and position also carry
						// weapon state. rot.x sets health (skipped when negative), rot.y and rot.z
						// round to hit and block counts, and pos.z rounds to gun ammo. For
						// example, rot (0.75, 3.4, 1.6) gives health 0.75, hitCount 3 and
						// blockCount 2.
						if (playerIDToPickUp != 0 && GameManager.IsBeneath)	//only valid for underbelly, though it shouldn't be harmful to do it elsewhere
						{
							if (rot.x >= 0)
							{
								weapon.SetHealth(rot.x);
							}
							weapon.hitCount = Mathf.RoundToInt(rot.y);
							weapon.blockCount = Mathf.RoundToInt(rot.z);
							if (weapon.IsGun())
							{
                                ((WeaponGun)weapon).ammo = Mathf.RoundToInt(pos.z);
							}
						}
						WeaponAssignments.Add(assignment);
                    }
					
					// Runs after flags, force and any assignment are set, and before enchanting.
					weapon.PostSpawn();

                    if ((instanceBools2 & 1) == 1)
                    {
                        EnchantWeapon(weapon, false);
                    }
                }
                else if (GameManager.IsUGC)
                {
                    // Static objects in level editor play get a mesh built from the weapon type
                    // ID, placed at the spawn's pos and rot.
                    CreateStaticWeaponMesh((ushort)weapon.weaponTypeID, goPrefab, weaponObject, pos, rot, true);
                }
            }
            else
            {
                Debug.LogError("weapon is null in OnNewWeaponSpawn " + goPrefab.name);
            }

            return weaponObject;
        }
    }
    
    public short EnemySettingsIndex(EnemySettings enemySetting)
	{
		// Finds the asset by comparing its name's hash with enemySettingsNamesHashes while looping
		// to enemySettings.Length, so the two arrays must be parallel and equally long. The first
		// matching hash wins. A null asset or no match gives -1.
		short index = -1;
		if (enemySetting != null)
		{
			int hash = enemySetting.name.GetHashCode();
			int length = enemySettings.Length;
			for (short i = 0; i < length; i++)
			{
				if (enemySettingsNamesHashes[i] == hash)
				{
					index = i;
					break;
				}
			}
		}
			
		return index;
	}

	public short EnemyAppearanceIndex(EnemyAppearance.EnumEnemyAppearance enemyAppearance)
	{
		// The enum value itself is the index. EnemyAppearanceFromIndex casts it back, so any value
		// that fits in a short round-trips.
		return (short)enemyAppearance;
	}
	
	public short EnemyNonCombatAnimationIndex(EnemyNonCombatAnimation enemyNonCombatAnimation)
	{
		// Compares entries by equality and returns the first matching position, or -1 when absent.
		// EnemyNonCombatAnimationFromIndex is the reverse lookup.
		short index = -1;
		int length = allNonCombatAnimations.Length;
		for (short i = 0; i < length; i++)
		{
			if (allNonCombatAnimations[i] == enemyNonCombatAnimation)
			{
				index = i;
				break;
			}
		}

		return index;
	}

	public EnemySettings EnemySettingsFromIndex(short enemySettingsIndex)
	{
		// Reverse of EnemySettingsIndex: -1, or any index past the table end, yields null rather
		// than an exception.
		EnemySettings settings = null;
		if (enemySettingsIndex >= 0 && enemySettingsIndex < enemySettings.Length)
		{
			settings = enemySettings[enemySettingsIndex];
		}
		return settings;
	}

	public EnemyAppearance.EnumEnemyAppearance EnemyAppearanceFromIndex(short enemyAppearanceIndex)
	{
		return (EnemyAppearance.EnumEnemyAppearance)enemyAppearanceIndex;
	}
	
	public EnemyAppearance.EnumEnemyAppearance EnemyEditorAppearanceFromIndex(short enemyAppearanceIndex)
    {
        // Indices inside enemyAppearancesForEditorEnums read from that table. Past it, an index of
        // CustomAppearanceStart - 1 gives CustomAppearance0, the next index CustomAppearance1, and
        // so on. Anything else gives None.
        EnemyAppearance.EnumEnemyAppearance enumEnemyAppearance = EnemyAppearance.EnumEnemyAppearance.None;
        if (enemyAppearanceIndex >= 0 && enemyAppearanceIndex < enemyAppearancesForEditorEnums.Length)
        {
            enumEnemyAppearance = enemyAppearancesForEditorEnums[enemyAppearanceIndex];
        }
        else if (enemyAppearanceIndex + 1 >= LevelEditor.CustomAppearanceStart)
        {
            enumEnemyAppearance = (EnemyAppearance.EnumEnemyAppearance)((int)EnemyAppearance.EnumEnemyAppearance.CustomAppearance0 + (enemyAppearanceIndex + 1 - LevelEditor.CustomAppearanceStart));
        }
        return enumEnemyAppearance;
    }


	public string WeaponFromIndex(short weaponIndex)
	{
		// Negative or too-large indices give null, which OnNetEnemySpawnActual treats as keeping
		// the enemy's default weapon.
		string weaponPath = null;
		if (weaponIndex >= 0 && weaponIndex < allWeaponPaths.Length)
		{
			weaponPath = allWeaponPaths[weaponIndex];
		}
		return weaponPath;
	}
    

	public string ShieldFromIndex(short shieldIndex)
	{
		// Same range rule as WeaponFromIndex, applied to the shield path table.
		string shieldPath = null;
		if (shieldIndex >= 0 && shieldIndex < allShieldPaths.Length)
		{
			shieldPath = allShieldPaths[shieldIndex];
		}
		return shieldPath;
	}

	public string GetWeaponResourcePath(short weaponTypeID)
	{
		// Returns null when weaponTypeID is at or past the end of allWeaponPaths.
		string weaponPath = null;

		if (weaponTypeID < allWeaponPaths.Length)
		{
			weaponPath = allWeaponPaths[weaponTypeID];
		}

		return weaponPath;
	}

    public short GetWeaponReferenceIndex(AssetReference weaponRef)
    {
        // Looks up the reference's short index by its asset GUID string. The reference must be
        // present in weaponReferenceToIndex.
        return weaponReferenceToIndex[weaponRef.AssetGUID];
    }

	public short WeaponIndexFromPath(string weaponPath)
	{
		// Linear search for an exact path match. An unknown path returns 0, the same result as a
		// match at the first entry, so callers cannot tell the two apart.
		for (int i = 0; i < allWeaponPaths.Length; i++)
		{
			if (allWeaponPaths[i] == weaponPath)
			{
				return (short)i;
			}
		}
		
		return 0;
	}
    
    public AssetReference GetWeaponIndexReference(short index)
    {
        // The index must lie inside weaponReferences.
        return weaponReferences[index];
    }

    public static bool IndexForCommonString(string findString, out ushort stringId) //server only
    {
        // Returns true with the stored ID when the string is in CommonStrings, and false
        // otherwise.
        stringId = 0;

        bool success = false;
    	if (CommonStrings.TryGetValue(findString, out stringId))
        {
            success = true;
        }

        return success;
    }

    public EnemyNonCombatAnimation EnemyNonCombatAnimationFromIndex(int enemyNonCombatAnimationIndex)
	{
		// Returns null for negative or out-of-range indices, which OnNetEnemySpawnActual relies on
		// when choosing the non-combat animation.
		EnemyNonCombatAnimation enemyNonCombatAnimation = null;
		if (enemyNonCombatAnimationIndex >= 0 && enemyNonCombatAnimationIndex < allNonCombatAnimations.Length)
		{
			enemyNonCombatAnimation = allNonCombatAnimations[enemyNonCombatAnimationIndex];
		}
		
		return enemyNonCombatAnimation;
	}

	public static void Shockwave(Vector3 position, float forceMin, float forceMax, float range, IEnemyTarget targetThisIfHit)
	{
	}
}
