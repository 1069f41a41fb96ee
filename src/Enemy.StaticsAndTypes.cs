/*
 * Holds the static data and nested types shared by the Enemy partial class: cached animator and
 * shader hashes, sound parameter name lists, class-wide tuning values and scratch buffers, the
 * enemy Type enum with its parallel name table, and serializable settings types. Nearly every
 * field is static, so each value is one copy shared by every Enemy and is not reset per enemy. The
 * material group instance classes fill their material slots through coroutines that poll
 * PTTRResourceManager.GetMaterial once per frame until every slot is filled. NetClientUpdate holds
 * one snapshot of position, rotation and velocity, and its Set methods let a caller refill an
 * existing instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using FMODUnity;
using RootMotion;
using RootMotion.FinalIK;
using HighlightPlus;
using Beebyte.Obfuscator;
using RewiredConsts;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public partial class Enemy : MonoBehaviour, IEnemyTarget
{
    /// <summary>
    /// Both fields are static, so every Enemy reads and writes the same attack sound timestamp and
    /// the same common sound flag.
    /// </summary>
    public static float MostRecentAttackSoundTime = 0;
    protected static bool HasGotCommonSoundObjects = false;

    /// <summary>
    /// Each list starts with the same three names. Loop sounds add InCombat and Moving, hurt sounds
    /// add Damage, and attack sounds add AttackType.
    /// </summary>
    protected static string[] SoundTypeParameterNames = new string[] { "CharacterType", "SubCharacterType", "Variant" };
    protected static string[] LoopSoundTypeParameterNames = new string[] { "CharacterType", "SubCharacterType", "Variant", "InCombat", "Moving" };
    protected static string[] HurtSoundTypeParameterNames = new string[] { "CharacterType", "SubCharacterType", "Variant", "Damage" };
    protected static string[] AttackSoundTypeParameterNames = new string[] { "CharacterType", "SubCharacterType", "Variant", "AttackType" };

    /// <summary>
    /// Shader parameter names.
    /// </summary>
    protected static int
        ShaderParam_ExplodeTime = Shader.PropertyToID("_ExplodeTime");
    #region Animation Reference Names
    /// <summary>
    /// StringToHash runs once here, so animator calls use a cached int instead of hashing a string
    /// on every call. Each string must exactly match a parameter or state name in the animator
    /// controller, or the hash matches nothing.
    /// </summary>
    protected static readonly int AnimationAttackTrigger = Animator.StringToHash("Attack");
    protected static readonly int AnimationAttackStandard = Animator.StringToHash("AttackStandard");
    protected static readonly int AnimationAttackLunge = Animator.StringToHash("Lunge");
    protected static readonly int AnimationAttackType1 = Animator.StringToHash("AttackType1");
    protected static readonly int AnimationAttackType2 = Animator.StringToHash("AttackType2");
    protected static readonly int AnimationImpactTrigger = Animator.StringToHash("Impact");
    protected static readonly int AnimationImpactBodyTrigger = Animator.StringToHash("ImpactBody");
    protected static readonly int AnimationImpactX = Animator.StringToHash("ImpactX");
    protected static readonly int AnimationImpactZ = Animator.StringToHash("ImpactZ");
    protected static readonly int AnimationArmCutReactionLeft = Animator.StringToHash("ArmCutReactionLeft");
    protected static readonly int AnimationArmCutReactionRight = Animator.StringToHash("ArmCutReactionRight");
    protected static readonly int AnimationFaceClutchReactionLeftHand = Animator.StringToHash("FaceClutchReactionLeftHand");
    protected static readonly int AnimationFaceClutchReactionRightHand = Animator.StringToHash("FaceClutchReactionRightHand");
    protected static readonly int AnimationFaceClutchReactionBothHands = Animator.StringToHash("FaceClutchReactionBothHands");
    protected static readonly int AnimationShieldStagger = Animator.StringToHash("ShieldStagger");
    protected static readonly int AnimationVelocity = Animator.StringToHash("Velocity");
    protected static readonly int AnimationJump = Animator.StringToHash("JumpDown");
    protected static readonly int AnimationPickUpLow = Animator.StringToHash("PickUpLow");
    protected static readonly int AnimationPickUpMedium = Animator.StringToHash("PickUpMedium");
    protected static readonly int AnimationPickUpHigh = Animator.StringToHash("PickUpHigh");
    protected static readonly int AnimationBoxer = Animator.StringToHash("Boxer");
    protected static readonly int AnimationZombie = Animator.StringToHash("Zombie");
    protected static readonly int AnimationZombieFast = Animator.StringToHash("ZombieFast");
    protected static readonly int AnimationTentacleMutant = Animator.StringToHash("TentacleMutant");
    protected static readonly int AnimationTentacleMutantFlip = Animator.StringToHash("TentacleMutantFlip");
    protected static readonly int AnimationInCombat = Animator.StringToHash("InCombat");
    protected static readonly int AnimationZombieClimb = Animator.StringToHash("ZombieClimb");
    protected static readonly int AnimationInKnockdown = Animator.StringToHash("InKnockdown");
    #endregion
    #region Animator References
    /// <summary>
    /// The field is public and static, so changing it affects every enemy that reads it. With
    /// CullUpdateTransforms, Unity skips writing animated transforms, retargeting and IK while the
    /// renderers are invisible, but the state machine keeps running.
    /// </summary>
    public static AnimatorCullingMode EnemyFullCullMode = AnimatorCullingMode.CullUpdateTransforms;
    #endregion
    #region instancing
    /// <summary>
    /// These are static, so the whole class has one pending value each. They start at -1, false and
    /// null.
    /// </summary>
    public static int EnemyRandomSeed = -1;
    public static int EnemyRequestedIndex = -1;
    public static bool PortalSpawn = false;
    public static IEnemyTarget SpawnStartTarget = null;

    /// <summary>
    /// Four entries, indexed 0 to 3 as the inline labels show, rising from 1 to 1.5. An index
    /// outside 0 to 3 has no entry.
    /// </summary>
    protected static float[] BeneathMultiplayerHealthModifier = new float[]
    {
        1f, //host
        1.15f, //multiplayer
        1.30f, //team up 2
        1.50f //team up 3
    };
    #endregion
    #region Type enum

    /// <summary>
    /// Holds one string per named Type value, in the same order, so TypeEnumNames[(int)Type.Leaper]
    /// is "Leaper". Type.None is -1 and has no entry, so it cannot be used as an index. Any new
    /// Type member needs its string at the same position here.
    /// </summary>
    public static readonly string[] TypeEnumNames =
    {
         "Normal"
        ,"BigGuy"
        ,"Muscles"
        ,"TentacleMutant"
        ,"TentacleMutantFlip"
        ,"CrystalCrab"
        ,"Leaper"
        ,"PegLeg"
        ,"HookHand"
        ,"FloatingHead"
        ,"Zombie"
        ,"Statue"
        ,"Teleporter"
        ,"Interceptor"
        ,"BoreWorm"
        ,"CrystalEntity"
        ,"Charger"
        ,"GiantMage"
        ,"Minion"
        ,"ZombieFast"
        ,"CrystalCrabBlue"
        ,"ShardLordCrystalCrab"
        ,"ShardLordTeleporter"
        ,"ShardLordMinion"
        ,"ShardLordGiantMage"
        ,"ShardLordTentacleMutant"
        ,"ShardLordHuman"
        ,"ShardLordStatue"
        ,"BossNecromancer"
        ,"TentacleMelee"
        ,"TentacleRanged"
        ,"ShardLordTeleporterFake"
        ,"TricksterDJ"
        ,"TricksterPimp"
        ,"TricksterKatanaBoss"
        ,"TricksterBlackbeard"
        ,"TricksterBigGuy"
        ,"TricksterSteakMan"
        ,"TricksterSkeleton"
        ,"GoldenGloves"
        ,"BossTrickster"
        ,"BossTheEnd"
        ,"KatanaPursuer"
        ,"Hydra"
        ,"BeneathHuman"
        ,"Gremlin"
        ,"Observer"
        ,"Skeleton"
        ,"SkeletonDark"
        ,"BossNecromancerNoHelmet"
    };

    /// <summary>
    /// Named members take 0, 1, 2 and so on in declaration order, and None is set to -1 outside
    /// that run. Unity stores serialized enum fields by their integer value. A member inserted
    /// between existing ones would shift every later value, and saved data would then name the
    /// wrong type, so new members belong at the end.
    /// </summary>
    [Skip]
    public enum Type
    {
        Normal,
        BigGuy,
        Muscles,
        TentacleMutant,
        TentacleMutantFlip,
        CrystalCrab,
        Leaper,
        PegLeg,
        HookHand,
        FloatingHead,
        Zombie,
        Statue,
        Teleporter,
        Interceptor,
        BoreWorm,
        CrystalEntity,
        Charger,
        GiantMage,
        Minion,
        ZombieFast,
        CrystalCrabBlue,
        ShardLordCrystalCrab,
        ShardLordTeleporter,
        ShardLordMinion,
        ShardLordGiantMage,
        ShardLordTentacleMutant,
        ShardLordHuman,
        ShardLordStatue,
        BossNecromancer,
        TentacleMelee,
        TentacleRanged,
        ShardLordTeleporterFake,
        TricksterDJ,
        TricksterPimp,
        TricksterKatanaBoss,
        TricksterBlackbeard,
        TricksterBigGuy,
        TricksterSteakMan,
        TricksterSkeleton,
        GoldenGloves,
        BossTrickster,
        BossTheEnd,
        KatanaPursuer,
        Hydra,
        BeneathHuman,
        Gremlin,
        Observer,
        Skeleton,
        SkeletonDark,
        BossNecromancerNoHelmet,
        None = -1 // no type: Arena falls back to bodyType; as a skip type, skips nothing
    }
    #endregion

    /// <summary>
    /// These ranges are static and shared by all enemies. The angry pair is shorter at both ends:
    /// 0.07 to 1.2 against 0.32 to 2.3.
    /// </summary>
    public static float MinTimeBetweenAttacks = 0.32f;
    public static float MaxTimeBetweenAttacks = 2.3f;
    public static float MinTimeBetweenAttacksAngry = 0.07f;
    public static float MaxTimeBetweenAttacksAngry = 1.2f;

    #region animator parameter references
    /// <summary>
    /// These are cached hashes of the weapon-holding animator parameters. The same name-matching
    /// rule applies as for the animation hashes above.
    /// </summary>
    protected static readonly int AnimatorParamRightHanded = Animator.StringToHash("RightHanded");
    protected static readonly int AnimatorParamHasWeapon = Animator.StringToHash("HasWeapon");
    protected static readonly int AnimatorParamTwoHandedWeaponThin = Animator.StringToHash("TwoHandedWeaponThin");
    protected static readonly int AnimatorParamTwoHandedWeaponThick = Animator.StringToHash("TwoHandedWeaponThick");
    #endregion

    /// <summary>
    /// This is a uniform scale, 1.65 on every axis.
    /// </summary>
    protected static Vector3 BoxerHandScale = new Vector3(1.65f, 1.65f, 1.65f);
    /// <summary>
    /// This flag and the settings object next to it are static, so they hold one
    /// EnemyInstanceSettings for the whole class, not one per enemy.
    /// </summary>
    public static bool readFromInstanceSettings = false;
    public static EnemyInstanceSettings instanceSettings = null;
    protected static string[] PlantBombLoopParamNames = new string[] { "bombTime", "bombFlash" };

    /// <summary>
    /// Only three body shapes exist, and their names repeat the first three Type values.
    /// </summary>
    [Skip]
    public enum BodyType { Normal, BigGuy, Muscles }

    public enum EmotionalState { Normal, Angry }

    public enum PlayerRelation { Angry, Neutral, FriendlyUnsure, Friendly }

    /// <summary>
    /// This enum is separate from Type and cannot be swapped with it by integer value. Type members
    /// such as BigGuy, Muscles and PegLeg have no SoundType of the same name, and SoundType adds
    /// Player and MultiplayerPlayer.
    /// </summary>
    [Skip]
    public enum SoundType
    {
        Human,
        Zombie,
        TentacleMutant,
        CrystalCrab,
        FloatingHead,
        Minion,
        BoreWorm,
        CrystalEntity,
        Hydra,
        Leaper,
        Statue,
        Teleporter,
        Interceptor,
        Charger,
        GiantMage,
        ShardLordCrystalCrab,
        ShardLordTeleporter,
        ShardLordMinion,
        ShardLordGiantMage,
        ShardLordTentacleMutant,
        ShardLordHuman,
        ShardLordStatue,
        TentacleMelee,
        TentacleRanged,
        ShardLordTeleporterFake,
        BossNecromancer,
        BossTrickster,
        BossTheEnd,
        Player,
        MultiplayerPlayer,
        Gremlin,
        Observer,
        BeneathHuman,
        Skeleton
    }

    [Skip]
    public enum SubSoundType
    {
        Default,
        Female,
        Boxer,
        BikerBoss,
        KatanaBoss,
        Pimp,
        BigGuy,
        Blackbeard
    }

    /// <summary>
    /// Pairs a single ExtraEnemyObject with an array of alternatives and a chance value. It is
    /// serializable, so the fields can be set in the inspector.
    /// </summary>
    [Serializable]
    public struct ExtraObject
    {
        public ExtraEnemyObject extraEnemyObject;
        public ExtraEnemyObject[] extraEnemyObjectOptions;
        public float chance;
    }

    /// <summary>
    /// Each field is a short that defaults to -1 when not given.
    /// </summary>
    [Serializable]
    public class AdditionalSpawnInfo
    {
        public short faction = -1;
        public short nonCombatAnimation = -1;
        public short bodyguard = -1;
        public const short NON_COMBAT_ANIMATION_ROLL_FOR_IT = -1; // not set: the enemy keeps its own

        /// <summary>
        /// A plain `new AdditionalSpawnInfo()` binds to this constructor. A constructor whose
        /// parameters are all optional does not count as parameterless to reflection or to a new()
        /// constraint. The field initializers still set all three fields to -1.
        /// </summary>
        public AdditionalSpawnInfo()
        {
        }

        /// <summary>
        /// Each parameter defaults to -1, which matches the field initializers, so omitted
        /// arguments leave those fields at -1.
        /// </summary>
        public AdditionalSpawnInfo(short faction = -1, short nonCombatAnimation = -1, short bodyguard = -1)
        {
            this.faction = faction;
            this.nonCombatAnimation = nonCombatAnimation;
            this.bodyguard = bodyguard;
        }
    }

    /// <summary>
    /// A serializable set of per-enemy tuning values with their defaults. The static
    /// readFromInstanceSettings and instanceSettings fields hold one of these at class level.
    /// </summary>
    [Serializable]
    public class EnemyInstanceSettings
    {
        /// <summary>
        /// Health defaults to 1, and overrideSpeed defaults to -1, not 0.
        /// </summary>
        public float health = 1;
        public float overrideSpeed = -1;
        public float extraAttackRange = 0;
        public float attackDamageMultiplier = 1;
        public float attackSpeedMultiplier = 1;
        public float thrownDamageMultiplier = 1;
        public float enemyReceivedDamageMultiplier = 1f;
        public float fireDamageReceivedMultiplier = 1f;
        public float poisonDamageReceivedMultiplier = 1f;
        public bool bonesCantBreakWhileAlive;
        public bool survivesBrainDamage;
        public bool canBeKnockedDown = true;
        public float knockbackMultiplier = 1f;
        public bool dropsWeaponOnKnockDown = true;
        public bool canPickUpWeapons = true;
        /// <summary>
        /// An initializer covers only the name it follows. addPowerOnDeath starts true, while
        /// attackPlayerFirst gets the bool default, false.
        /// </summary>
        public bool attackPlayerFirst, addPowerOnDeath = true;
        /// <summary>
        /// Both fields start at -1 here, because each name has its own initializer.
        /// </summary>
        public float swingEverySeconds = -1, stopChasingPlayerAfterTime = -1;
        /// <summary>
        /// Defaults are given as min and max pairs: gold 15 to 20, and energy 1 to 1, so energy has
        /// a single value by default.
        /// </summary>
        public int goldDropMin = 15, goldDropMax = 20, energyDropMin = 1, energyDropMax = 1;
        /// <summary>
        /// The KO time range defaults to 4 to 7.
        /// </summary>
        public float koTimeMin = 4, koTimeMax = 7;
        public int powerToAddOnDeath = 2;
        /// <summary>
        /// Unassigned enum fields take their first member, so this starts as EmotionalState.Normal.
        /// </summary>
        public EmotionalState emotionalState;
        public bool ragdolledAtStart;

        public EnemyNonCombatAnimation nonCombatAnimaton;
        public EnemyAppearance.EnumEnemyAppearance eAppearance;

        /// <summary>
        /// Neither flag has an initializer, so both start false. The range defaults to 20.
        /// </summary>
        public bool useVisionCone, visionConeActiveBeforeCombat;
        public float visionConeRange = 20;

        public bool useProximitySphere, proximitySphereActiveBeforeCombat;
        public float proximitySphereRange = 5f;

        public bool quickPrepareAttackOutsideRange;
        public bool slowWhenNotFacingTarget;

        public bool targetsTargetThis;

        public bool randomlyMoveBeforeCombat;

        public bool boxer, boxerGloves;

        public bool explodeOnHits;
        public float explodeChance;

        public float energyDropChance = 0f;

        public float baseImpactForce;
        public bool weakToPowerAttacks;
        public bool canFaceHold = true;
        public bool canArmCutReact = true;
        public float rotationSpeed = 120f;
        public bool isPursuerTrickster;
        public float beneathIntensity = 1f;
        public int beneathIntensityTier = 3;

        public bool canPlantBombExplode = true;

        public bool canKnockdownFromImpacter = true;

        /// <summary>
        /// Each override is a flag paired with a value. An unset enum field reads as its first
        /// member (Human, or Default), so only the flag tells an explicit choice apart from an
        /// untouched one.
        /// </summary>
        public bool overrideSoundType;
        public SoundType soundType;
        public bool overrideSubSoundType;
        public SubSoundType subSoundType;

        /// <summary>
        /// The custom scale range defaults to 0.925 to 1.03, and useCustomScale starts true.
        /// </summary>
        public bool useCustomScale = true;
        public float customScaleMin = 0.925f;
        public float customScaleMax = 1.03f;

        public ExtraObject[] extraObjects;

        /// <summary>
        /// This is an int defaulting to -1, while AdditionalSpawnInfo.faction is a short with the
        /// same default.
        /// </summary>
        public int faction = -1;
    }

    /// <summary>
    /// Holds one snapshot of a client's transform and velocity, stamped with a time. The Set
    /// overloads overwrite an existing instance, so a caller can reuse it without allocating a new
    /// one.
    /// </summary>
    public class NetClientUpdate
    {
        public float time;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 velocity;
        public bool hasRagdollData;

        /// <summary>
        /// No constructor or Set assigns hasBasicRagdollData, so it keeps its earlier value until a
        /// caller writes the field directly. A new instance starts at false.
        /// </summary>
        public bool hasBasicRagdollData;
        public Vector3 ragdollPosition;

        public NetClientUpdate(float time, Vector3 position, Quaternion rotation, Vector3 velocity, bool hasRagdollData)
        {
            this.time = time;
            this.position = position;
            this.rotation = rotation;
            this.velocity = velocity;
            this.hasRagdollData = hasRagdollData;
        }

        /// <summary>
        /// This overload leaves ragdollPosition unchanged. On a reused instance, the previous
        /// ragdollPosition stays in place.
        /// </summary>
        public void Set(float time, Vector3 position, Quaternion rotation, Vector3 velocity, bool hasRagdollData)
        {
            this.time = time;
            this.position = position;
            this.rotation = rotation;
            this.velocity = velocity;
            this.hasRagdollData = hasRagdollData;
        }

        public NetClientUpdate(float time, Vector3 position, Quaternion rotation, Vector3 velocity, bool hasRagdollData, Vector3 ragdollPosition)
        {
            this.time = time;
            this.position = position;
            this.rotation = rotation;
            this.velocity = velocity;
            this.hasRagdollData = hasRagdollData;
            this.ragdollPosition = ragdollPosition;
        }

        public void Set(float time, Vector3 position, Quaternion rotation, Vector3 velocity, bool hasRagdollData, Vector3 ragdollPosition)
        {
            this.time = time;
            this.position = position;
            this.rotation = rotation;
            this.velocity = velocity;
            this.hasRagdollData = hasRagdollData;
            this.ragdollPosition = ragdollPosition;
        }
    }

    /// <summary>
    /// Four one-byte arrays holding the distinct values 0 to 3, allocated once so using one needs
    /// no allocation. They are static and shared, so their contents must not be changed.
    /// </summary>
    protected static byte[] AnimatorControllerCompleteByte = new byte[] { 0 };
    protected static byte[] AnimatorControllerCombatByte = new byte[] { 1 };
    protected static byte[] AnimatorControllerNonCombatByte = new byte[] { 2 };
    protected static byte[] AnimatorControllerCombatShieldByte = new byte[] { 3 };

    protected static Vector3 Vector3UpHalf = new Vector3(0f, 0.5f, 0f);
    protected static Vector3 Vector3Down = new Vector3(0f, -1f, 0f);
    public static bool FirstEntangle = false;
    /// <summary>
    /// Static scratch buffers with fixed capacities of 100 and 256. Any query that fills one can
    /// hold no more entries than that. Every Enemy shares them, so their contents are valid only
    /// until the next use.
    /// </summary>
    protected static Weapon[] foundWeapons = new Weapon[100];
    protected static Collider[] AlertEnemiesBuffer = new Collider[256];
    /// <summary>
    /// Holds seven colours.
    /// </summary>
    protected static Color[] DebugColours = new Color[] { Color.red, Color.green, Color.blue, Color.cyan, Color.gray, Color.black, Color.magenta };

    /// <summary>
    /// Holds loaded material references for one head variant. The LoadMaterials methods fill the
    /// slots, and Clear empties the face slots.
    /// </summary>
    public class HeadMaterialGroupInstance
    {
        public Material face, faceWince, faceDead, faceMad, faceBlink, facePain;
        public Material bodyVoxel, bodyNonVoxel;
        /// <summary>
        /// Coroutine. On each pass, it requests only the slots that are still null, so materials
        /// gathered on earlier passes are not requested again. It ends on the first pass where
        /// every request returns true, and otherwise yields one frame. If a reference never loads,
        /// the coroutine keeps yielding without ending.
        /// </summary>
        public IEnumerator LoadMaterials(HeadMaterialGroup headMaterialGroup)
        {
            while (true)
            {
                // The flag is ANDed with each call's result using `&=`, which evaluates both
                // operands. Every pending slot is therefore requested on the same pass, even after
                // an earlier request has failed.
                bool complete = true;
                if (face == null)
                {
                    complete &= PTTRResourceManager.GetMaterial(headMaterialGroup.faceRef, out face);
                }
                if (faceWince == null)
                {
                    complete &= PTTRResourceManager.GetMaterial(headMaterialGroup.faceWinceRef, out faceWince);
                }
                if (faceDead == null)
                {
                    complete &= PTTRResourceManager.GetMaterial(headMaterialGroup.faceDeadRef, out faceDead);
                }
                if (faceMad == null)
                {
                    complete &= PTTRResourceManager.GetMaterial(headMaterialGroup.faceMadRef, out faceMad);
                }
                if (faceBlink == null)
                {
                    complete &= PTTRResourceManager.GetMaterial(headMaterialGroup.faceBlinkRef, out faceBlink);
                }
                if (facePain == null)
                {
                    complete &= PTTRResourceManager.GetMaterial(headMaterialGroup.facePainRef, out facePain);
                }
                if (complete)
                {
                    break;
                }
                else
                {
                    yield return null;
                }
            }
        }
        /// <summary>
        /// Works like LoadMaterials, but also fills bodyVoxel and bodyNonVoxel from
        /// randomBodyMaterials[randomBodyIndex]. The array must be non-null, and the index must be
        /// in range, or that element access throws.
        /// </summary>
        public IEnumerator LoadMaterialsPlusBody(HeadMaterialGroup headMaterialGroup, int randomBodyIndex)
        {
            while (true)
            {
                bool complete = true;
                if (face == null)
                {
                    complete &= PTTRResourceManager.GetMaterial(headMaterialGroup.faceRef, out face);
                }
                if (faceWince == null)
                {
                    complete &= PTTRResourceManager.GetMaterial(headMaterialGroup.faceWinceRef, out faceWince);
                }
                if (faceDead == null)
                {
                    complete &= PTTRResourceManager.GetMaterial(headMaterialGroup.faceDeadRef, out faceDead);
                }
                if (faceMad == null)
                {
                    complete &= PTTRResourceManager.GetMaterial(headMaterialGroup.faceMadRef, out faceMad);
                }
                if (faceBlink == null)
                {
                    complete &= PTTRResourceManager.GetMaterial(headMaterialGroup.faceBlinkRef, out faceBlink);
                }
                if (facePain == null)
                {
                    complete &= PTTRResourceManager.GetMaterial(headMaterialGroup.facePainRef, out facePain);
                }
                if (bodyVoxel == null)
                {
                    // The struct arrives by value, but randomBodyMaterials is an array, so the
                    // element read here comes from the same array the caller holds.
                    complete &= PTTRResourceManager.GetMaterial(headMaterialGroup.randomBodyMaterials[randomBodyIndex].voxelMaterialRef, out bodyVoxel);
                }
                if (bodyNonVoxel == null)
                {
                    complete &= PTTRResourceManager.GetMaterial(headMaterialGroup.randomBodyMaterials[randomBodyIndex].nonVoxelMaterialRef, out bodyNonVoxel);
                }
                if (complete)
                {
                    break;
                }
                else
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Resets the six face slots, so the next LoadMaterials pass requests them again. bodyVoxel
        /// and bodyNonVoxel are left as they are.
        /// </summary>
        public void Clear()
        {
            face = null;
            faceWince = null;
            faceDead = null;
            faceMad = null;
            faceBlink = null;
            facePain = null;
        }
    }
    /// <summary>
    /// Each face slot has both a direct Material and an AssetReference. The instance classes load
    /// only the AssetReference fields.
    /// </summary>
    [Serializable]
    public struct HeadMaterialGroup
    {
        public Material face, faceWince, faceDead, faceMad, faceBlink, facePain;
        public AssetReference faceRef, faceWinceRef, faceDeadRef, faceMadRef, faceBlinkRef, facePainRef;
        public BodyMaterialGroup[] randomBodyMaterials;

        /// <summary>
        /// Copies every field. Material and AssetReference fields copy references, so the copy
        /// points to the same objects.
        /// </summary>
        public HeadMaterialGroup(HeadMaterialGroup copy)
        {
            face = copy.face;
            faceWince = copy.faceWince;
            faceDead = copy.faceDead;
            faceMad = copy.faceMad;
            faceBlink = copy.faceBlink;
            facePain = copy.facePain;

            faceRef = copy.faceRef;
            faceWinceRef = copy.faceWinceRef;
            faceDeadRef = copy.faceDeadRef;
            faceMadRef = copy.faceMadRef;
            faceBlinkRef = copy.faceBlinkRef;
            facePainRef = copy.facePainRef;

            // Only the array reference is copied, so the copy and the source share one
            // randomBodyMaterials array. Changing an element through either one shows in both.
            randomBodyMaterials = copy.randomBodyMaterials;
        }
    }

    /// <summary>
    /// Holds voxel and non-voxel body materials, each as a direct Material and as an
    /// AssetReference.
    /// </summary>
    [Serializable]
    public struct BodyMaterialGroup
    {
        public Material voxelMaterial, nonVoxelMaterial;
        public AssetReference voxelMaterialRef, nonVoxelMaterialRef;

    }
    /// <summary>
    /// The body-only version of HeadMaterialGroupInstance, using the same polling pattern.
    /// </summary>
    public class BodyMaterialGroupInstance
    {
        public Material voxelMaterial, nonVoxelMaterial;
        /// <summary>
        /// Requests each null slot, ends on the first pass where every request succeeds, and
        /// otherwise yields one frame.
        /// </summary>
        public IEnumerator LoadMaterials(BodyMaterialGroup bodyMaterialGroup)
        {
            while (true)
            {
                bool complete = true;
                if (voxelMaterial == null)
                {
                    complete &= PTTRResourceManager.GetMaterial(bodyMaterialGroup.voxelMaterialRef, out voxelMaterial);
                }
                if (nonVoxelMaterial == null)
                {
                    complete &= PTTRResourceManager.GetMaterial(bodyMaterialGroup.nonVoxelMaterialRef, out nonVoxelMaterial);
                }
                if (complete)
                {
                    break;
                }
                else
                {
                    yield return null;
                }
            }
        }
        /// <summary>
        /// Nulls both slots, so the next LoadMaterials call requests both materials again.
        /// </summary>
        public void Clear()
        {
            voxelMaterial = null;
            nonVoxelMaterial = null;
        }
    }
}
