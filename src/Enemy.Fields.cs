using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using Pathfinding.RVO;
using FMODUnity;
using System.Collections;

/// <summary>
/// This is the base class for characters that the player can interact with.
/// ex. Enemies, Captains, and NPCs.
/// </summary>
public partial class Enemy : MonoBehaviour, IEnemyTarget
{
    /// <summary>
    /// Used to limit the number of sounds playing at the same time.
    /// </summary>
    public const int MaxLODDistanceForAttackSound = 3;

    public const float AttackSoundFrequency = 0.3f;


    //Sounds
    protected const string EnemyDieSound = "EnemyDie";
    protected const string EnemyHurtSound = "EnemyHurt";
    protected const string EnemyAttackSound = "EnemyAttack";
    protected const string EnemyLoopSound = "EnemyLoop";
    protected const string EnemyDetectSound = "EnemyDetect";
    protected const string EnemyFireStartSound = "EnemyFireStart";
    protected const string EnemyFireSound = "EnemyFire";
    protected const string EnemyFireEndSound = "EnemyFireEnd";
    protected static SoundLibrary.Sound enemyHurtSoundObject;
    protected static SoundLibrary.Sound enemyDieSoundObject;
    protected static SoundLibrary.Sound enemyAttackSoundObject;
    protected static SoundLibrary.Sound enemyDetectSoundObject;
    protected static SoundLibrary.Sound enemyLoopSoundObject;
    protected static SoundLibrary.Sound enemyFireStartSoundObject;
    protected static SoundLibrary.Sound enemyFireSoundObject;
    protected static SoundLibrary.Sound enemyFireEndSoundObject;

    protected FMOD.Studio.PARAMETER_ID parameterLoopInCombatId;
    protected FMOD.Studio.PARAMETER_ID parameterLoopMovingId;

    protected const string EnemyKilledSound = "EnemyKilled";
    protected const string EnemyShockedSound = "Shock";


    protected const int MonsterAttackType0 = 3;
    protected const int MonsterAttackType1 = 4;
    protected const int MonsterAttackType2 = 5;
    protected const int MonsterAttackType3 = 6;
    protected const int MonsterAttackType4 = 7;


    protected const float RandomFriendChance = 0.4f;

    // We support 16 different voxel objects on a single weapon. If you want more, well, probably performance issues.
    protected const int MaxVoxelObjects = 16;
    public const ObstacleAvoidanceType DefaultObstacleAvoidanceQuality = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
    public const float NavNeighbourDistance = 6f;

    // Movement speed
    protected const float MinSpeedMod = 0.39f;
    protected const float CloseSpeedMod = 0.7f;
    /// <summary>
    /// 1 / (1 - 0.39) = 1 / 0.61, which maps the speed modifier range MinSpeedMod..1 onto 0..1 with
    /// a multiply. Keep it in step with MinSpeedMod.
    /// </summary>
    protected const float SpeedRangeRecip = 1.6393442f;
    protected const float MinSpeedAcceleration = 6.5f;
    protected const float MaxSpeedAcceleration = 14f;
    protected const float FastChaseMinDistance = 5f;
    protected const float FastChaseMaxDistance = 25f;
    /// <summary>
    /// Squares of FastChaseMinDistance and FastChaseMaxDistance (5 * 5 = 25, 25 * 25 = 625), so
    /// distance checks can skip the square root. Change them together.
    /// </summary>
    protected const float FastChaseMinDistanceSqr = 25f;
    protected const float FastChaseMaxDistanceSqr = 625f;
    /// <summary>
    /// 1 / (25 - 5) = 0.05. A target 15 units away gives (15 - 5) * 0.05 = 0.5 of the fast chase
    /// range.
    /// </summary>
    protected const float FastChaseRangeRecip = 0.05f;
    protected const float CloseSlowMoveRange = 5f;
    /// <summary>
    /// 1 / CloseSlowMoveRange (1 / 5).
    /// </summary>
    protected const float CloseSlowMoveRangeRecip = 0.2f;

    // Attack ranges
    protected const float BaseAttackRangeAddition = 0.5f;
    protected const float StopMovingRangeMultiplier = 0.75f;
    public const float HitPlayerRange = 1.3333334f;
    /// <summary>
    /// HitPlayerRange squared: 1.3333334 * 1.3333334 = 1.7777779.
    /// </summary>
    public const float HitPlayerRangeSqr = 1.7777779f;
    public const float HitEnemyRange = 1.1f;
    /// <summary>
    /// HitEnemyRange squared: 1.1 * 1.1 = 1.21.
    /// </summary>
    public const float HitEnemyRangeSqr = 1.21f;
    /// <summary>
    /// HitEnemyRange scaled by 1.32 (1.1 * 1.32 = 1.452). The Sqr value below is 1.452 squared.
    /// Keep all three in step.
    /// </summary>
    public const float HitEnemyRangeBigGuy = 1.4520001f;
    public const float HitEnemyRangeBigGuySqr = 2.1083045f;

    // Wincing
    protected const float WinceTimeMin = 0.3f;
    protected const float WinceTimeMax = 0.6f;
    protected const float WincePainTimeMin = 1f;
    protected const float WincePainTimeMax = 1.2f;

    protected const float MaxAttackDamageWaitTime = 1.5f;
    protected const float MaxAfterAttackDamageWaitTime = 2f;
    protected const float MinVelocityForAnimation = 0.01f;
    protected const float UpdateTimeAlwaysMultiplier = 1f;
    protected const float AnimationVelocityChangeSpeed = 10f;

    // Weapon pick up
    protected const float chanceToPickUpWeaponNormal = 0.2f;
    protected const float chanceToPickUpWeaponAngry = 0.6f;
    protected const float CheckForWeaponRange = 5f;
    protected const float SearchForWeaponFrequency = 5f;
    protected const float SearchForWeaponFrequencyMad = 3f;
    protected const float PickUpWeaponDelayLow = 0.7f;
    protected const float PickUpWeaponDelayMedium = 0.5f;
    protected const float PickUpWeaponDelayHigh = 0.7f;
    protected const float MaxTimeTryingToPickUpWeapon = 5f;
    /// <summary>
    /// 2 units squared.
    /// </summary>
    protected const float DistanceToStartLookingAtWeaponSqr = 4f;
    /// <summary>
    /// 1.75 units squared (1.75 * 1.75 = 3.0625).
    /// </summary>
    protected const float MinDistanceBeforePickingUpWeaponSqr = 3.0625f;

    // Chasing
    protected const float DistanceToStopChasingPlayerXZSqr = 100f;
    /// <summary>
    /// 5 units squared.
    /// </summary>
    protected const float DistanceToPlayerBeforeCanStopChasingSqr = 25f;
    /// <summary>
    /// 3 units squared.
    /// </summary>
    protected const float StopChasingDistanceSqr = 9f;

    // Anger
    protected const float MaxHealthBeforeAngry = 0.4f;
    /// <summary>
    /// 1 / MaxHealthBeforeAngry (1 / 0.4). At 20% health, 0.2 * 2.5 = 0.5 of the way into the anger
    /// range.
    /// </summary>
    protected const float MaxHealthBeforeAngryRecip = 2.5f;
    protected const float AngerChanceAtMax = 0.3f;
    protected const float AngerChangeAtZero = 1f;

    // Boxer
    protected const float BoxerJabChance = 0.67f;
    protected const float ExtraBoxerWeaponRange = 0.25f;
    protected const float BoxerJabDamage = 0.15f;
    protected const float BoxerStraightDamage = 0.25f;
    protected const float BoxerMinInRangeTimeBeforeAttack = 0.5f;
    protected const float BoxerTimeBetweenAttacksMod = 0.9f;

    // Face
    protected const float BlinkTime = 0.05f;
    protected const float BlinkFrequencyMin = 1f;
    protected const float BlinkFrequencyMax = 5f;
    protected const byte FaceNormal = 0;
    protected const byte FaceWince = 1;
    protected const byte FaceMad = 2;
    protected const byte FaceDead = 3;
    protected const byte FaceBlink = 4;
    protected const byte FacePain = 5;

    // Animation layers
    public const int AnimationLayerCombat = 0;
    public const int AnimationLayerImpact = 1;
    public const int AnimationLayerShieldPose = 2;
    public const int AnimationLayerCompleteNonCombat = 2;
    public const int AnimationLayerCompleteNonCombatAdditive = 3;
    public const int AnimationLayerNonCombat = 2;
    public const int AnimationLayerNonCombatAdditive = 3;
    protected const float MaxAnimationLayerWeightShieldPose = 0.7f;

    public EnemySettings enemySettings;

    public EnemyAppearance.EnumEnemyAppearance eAppearance;

    // Attack settings and flags
    public bool ragdolledAtStart;
    public bool attackPlayerFirst;
    public bool attackTriggerer;
    public Enemy attackEnemyFirst;
    public Enemy killShotOnEnemy;

    public bool ambientMusicOnStartCombat;
    public bool enterCombatOnceHit;



    // Enemy only settings
    [System.NonSerialized]
    public float extraAttackRange;
    [System.NonSerialized]
    public bool bonesCantBreakWhileAlive;
    [System.NonSerialized]
    public bool survivesBrainDamage;
    [System.NonSerialized]
    public bool boxer;
    [System.NonSerialized]
    public bool boxerGloves;
    [System.NonSerialized]
    public bool explodeOnHits;
    [System.NonSerialized]
    public float explodeChance;
    [System.NonSerialized]
    public int goldDropMin;
    [System.NonSerialized]
    public int goldDropMax;
    [System.NonSerialized]
    public float energyDropChance;
    [System.NonSerialized]
    public bool useVisionCone;
    [System.NonSerialized]
    public bool visionConeActiveBeforeCombat;
    [System.NonSerialized]
    public bool useProximitySphere;
    [System.NonSerialized]
    public bool proximitySphereActiveBeforeCombat;
    [System.NonSerialized]
    public bool quickPrepareAttackOutsideRange;
    [System.NonSerialized]
    public bool slowWhenNotFacingTarget;
    [System.NonSerialized]
    public float baseImpactForce;
    [System.NonSerialized]
    public bool weakToPowerAttacks;
    [System.NonSerialized]
    public float beneathIntensity;
    [System.NonSerialized]
    public bool isPursuerTrickster;
    [System.NonSerialized]
    public ExtraObject[] extraObjects;
    [System.NonSerialized]
    public bool alwaysExplodeOnDeath;


    protected bool explodeInsteadOfDeFlesh;

    public Weapon defaultWeapon;
    public Shield defaultShield;
    public WeaponInfo defaultWeaponInfo; // Used before the weapon is actually assigned for the UI.
    public WeaponInfo defaultShieldInfo;
    [System.NonSerialized]
    public string defaultWeaponString;
    [System.NonSerialized]
    public string defaultShieldString;



    [System.NonSerialized]
    public bool runtimeCreated;

    public bool onFire;
    public bool stunned;
    public float stunTime;
    public bool poisoned;

    private float blinkTimer; // Time until next blink, different between characters.
    public float thisPlayerDamage;



    // Hidden/Advanced Settings Start

    public bool forcePositionReset;

    protected bool wasSpawnedIn;

    protected Vector3 sittingOnWeaponPosition;
    protected Vector3 sittingOnWeaponForward;

    [System.NonSerialized]
    public bool forcedIgnorePlayer;
    public PlayerRelation playerRelation = PlayerRelation.Angry;


    public Transform startTarget;
    private bool hasStartTarget;
    protected bool doAvoidance;
    /// <summary>
    /// Gets or sets whether to use the avoidance system.
    /// </summary>
    public bool DoAvoidance
    {
        get
        {
            return doAvoidance;
        }
        set
        {
            doAvoidance = value;
            // The value is mirrored to the RVO controller only if one exists when it is set.
            if (rvoController)
            rvoController.doAvoidance = doAvoidance;
        }
    }
    public bool ignoreHeightDifference;


    protected bool hasCustomTargetPosition;
    protected Vector3 customTargetPosition;

    // Entanglement
    protected float entangleTime;
    [System.NonSerialized]
    public bool isEntangled;
    protected const int NumEntangleSpears = 5;
    protected GameObject[] entangleSpears;
    // Hidden/Advanced Settings End


    /// <summary>
    /// If this is enabled, all non-secret enemies ignore this guy.
    /// </summary>
    public bool everyoneIgnoresThisGuy;

    /// <summary>
    /// Enums used to sync enemy types over network.
    /// </summary>
    [Header("Shouldnt have anything modified below")]
    public Enemy.Type thisEnemyType;
    /// <summary>
    /// Used for figuring out which sounds to play.
    /// </summary>
    public Enemy.SoundType thisSoundType;
    /// <summary>
    /// More detail as to which sounds to play.
    /// </summary>
    public Enemy.SubSoundType thisSubSoundType;
    protected bool forceFootstepSound;
    public bool checkFemaleAppearance;
    public GameObject customNavAgentPrefab;
    public Enemy.Type[] cantBeHurtByFriendlyEnemiesOfType;

    public Transform shootPosition;
    public Transform hipsTransform;

    public Transform spineTransform;
    public Transform headTransform;
    public Transform handTransformRight;
    public Transform leftFootTransform;
    public Transform rightFootTransform;

    public Transform handTransformLeft;
    public Transform fingerTransformRight;
    public Transform fingerTransformLeft;


    public bool leftHanded; // Guy will be left handed in combat.

    /// <summary>
    /// The hand that holds the weapon.
    /// </summary>
    public Transform HandTransform
    {
        get
        {
            // Left-handed enemies hold the weapon in the left hand. OffHandTransform always
            // returns the other hand.
            if (leftHanded)
                return handTransformLeft;
            return handTransformRight;
        }
    }
    /// <summary>
    /// The hand that does not hold the weapon.
    /// </summary>
    public Transform OffHandTransform
    {
        get
        {
            if (!leftHanded)
                return handTransformLeft;
            return handTransformRight;
        }
    }

    protected bool leftArmCut;
    protected bool rightArmCut;
    protected int hadSeverOrDamage;

    protected bool headExploded;

    [System.NonSerialized]
    public Transform extraObjectWeaponParent;

    public bool forceLeftHand;
    public bool forceRightHand;


    protected bool forceBlinkFace;



    protected CapsuleCollider capsuleCollider;
    [System.NonSerialized]
    public bool hasCapsuleCollider;
    [System.NonSerialized]
    public float lastVoxelUpdateTime;
    [System.NonSerialized]
    public bool usesCombinedMesh;

    protected Animator thisAnimator;
    protected Rigidbody thisRigidbody;
    [System.NonSerialized]
    public RichAI navMeshAgent;
    [System.NonSerialized]
    public RVOController rvoController;
    protected bool _navAgentActivated;
    /// <summary>
    /// Gets or sets whether the nav agent is active. Setting it moves the enemy to the nearest walkable point on the host.
    /// </summary>
    public virtual bool navAgentActivated
    {
        get
        {
            return _navAgentActivated;
        }
        set
        {
            _navAgentActivated = value;
            // Every set, true or false, snaps the enemy to the nearest walkable point, but only on
            // the host or in single player.
            if (NetworkManager.IsSinglePlayerOrHost)
            {
                Vector3 nearestWalkablePoint = ModuleLevelGenerator.GetNearestWalkablePoint(transform.position);
                Teleport(nearestWalkablePoint);
            }
        }
    }
    protected Seeker navSeeker;
    [System.NonSerialized]
    public Transform navMeshAgentTransform;
    protected Ragdoll ragdoll;

    protected EnemyKnockedDownImpacter enemyKnockedDownImpacter;

    // Network
    protected TNet.TNObject tnObject;

    protected bool hasSetupRandomSeed;

    public bool outsideMoveRange;
    public bool inCombat;
    public float knockedDownTime;
    public bool isDead;
    protected bool impactAnimating;

    [System.NonSerialized]
    public bool usingCombatAnimator;
    private bool destroyed;

    /// <summary>
    /// This will not start combat until target is specifically assigned.
    /// </summary>
    [System.NonSerialized]
    public bool dontStartCombatImmediately;

    protected float fireTimeRemaining;
    protected const float FireBurnFrequency = 1f;
    protected float poisonTimeRemaining;
    protected const float PoisonBurnFrequency = 1f;


    protected float winceTimeRemaining;
    protected bool isWincing;
    protected bool isWincingWithSound;
    protected float timeUntilNextAttack;

    protected bool wasInRange;

    public Bodypart bodyPartHead;

    public GameObject hips;

    protected Rigidbody hipsRigidbody;

    protected bool playedKillSound;
    protected JALVIRIOSoundSource deathSoundSource;


    protected bool hasPlayedDetectionSound;


    protected bool hasPlayedIdleSound;
    protected bool isPlayingIdleSound;
    protected JALVIRIOSoundSource idleSound;

    protected JALVIRIOSoundSource attackSoundSource;
    protected float attackSoundLastPlayedTime;

    protected float timeUntilHurtSound;
    protected float hurtSoundDamageAmount;
    /// <summary>
    /// Used if the enemy is burning.
    /// </summary>
    protected JALVIRIOSoundSource fireLoopSound;


    [System.NonSerialized]
    public float lastChildCollisionTriggerTime;
    [System.NonSerialized]
    public float lastChildCollisionTriggerSize;

    protected float nextCheckForWeaponTime;

    protected bool setToUpdateReactionAnimations;

    [System.NonSerialized]
    public bool inArmCutAnimation;
    [System.NonSerialized]
    public bool inFaceClutchAnimation;
    [System.NonSerialized]
    public bool inShieldStaggerAnimation;
    [System.NonSerialized]
    public bool inSpecialAnimation;
    [System.NonSerialized]
    public bool isInKnockdownAnimation;
    protected bool requiresFaceClutchAnimation;

    protected float forceStopFaceClutchAnimationTime;
    protected float forceStopArmCutAnimationTime;
    protected float forceStopShieldStaggerAnimationTime;
    protected float forceStopSpecialAnimationTime;

    /// <summary>
    /// The value used to change the animator variable. Does not directly change the actual animator velocity.
    /// </summary>
    protected float currentAnimationVelocity;
    /// <summary>
    /// The velocity the animator is currently using. We are not creating a new property to read this.
    /// </summary>
    [System.NonSerialized]
    public float animatorVelocity;

    [System.NonSerialized]
    public Vector3 hitPoint;
    [System.NonSerialized]
    public Vector3 hitForce;

    [System.NonSerialized]
    public bool requiresKnockdown;

    [System.NonSerialized]
    public int numLateUpdates;
    [System.NonSerialized]
    public bool hasWeapon;
    [System.NonSerialized]
    public bool hasShield;
    [System.NonSerialized]
    public bool hasRagdoll;
    [System.NonSerialized]
    public bool hasAnimator;
    [System.NonSerialized]
    public bool hasAnimationComponent;
    [System.NonSerialized]
    public float timeSpawned;

    protected bool hasAura;
    protected GameObject aura;


    [System.NonSerialized]
    public Weapon weapon;
    [System.NonSerialized]
    public Shield shield;

    public Weapon weaponToPickUp;
    protected bool pickingUpWeapon;

    protected float stopTryingToPickUpWeaponTime;
    protected bool facingWeapon;

    public WeaponBase leftHandPunchWeapon;

    protected bool avoidPlayer;
    protected bool moveToInFrontOfPlayer;

    protected bool snapToGround;
    protected bool hasPreFootstepSound;

    protected Vector3 startPosition;
    protected bool wasOnOffMeshLink;
    protected bool hasReachedPlayer;
    protected bool fixingPosition;

    public IEnemyTarget specificPlayerToTarget;

    public GameObject emotionIconFriendy;
    public GameObject emotionIconFriendyUnsure;
    protected GameObject emotionIconFriendyInstance;
    protected GameObject emotionIconFriendyUnsureInstance;

    protected bool hasEmotionIconFriendy;
    protected bool hasEmotionIconUnsure;

    protected int timesSearchedForTarget;


    [System.NonSerialized]
    public bool targetTarget;
    public Enemy forceTarget;
    protected bool inStartTargetStopCombatLoop;

    // Adds movement pauses every time the path is changed for some reason, since last check.
    protected Vector3 previousClosestPlayerPosForFollow;
    protected float previousClosestPlayerFollowTime;
    protected float previousTeleportToPlayerFollowTime;
    protected const float MinTimeToRepathPlayerFollow = 5f;
    /// <summary>
    /// 10 units squared.
    /// </summary>
    protected const float MinDistanceSqrToRepathPlayerFollow = 100f;
    /// <summary>
    /// 200 units squared.
    /// </summary>
    protected const float MinDistanceSqrToTeleportToPlayerFollow = 40000f;
    protected const float MinTimeBetweenTeleportToPlayerFollow = 30f;



    [System.NonSerialized]
    public bool hasWeaponToAssign;
    [System.NonSerialized]
    public uint weaponToAssign;


    [System.NonSerialized]
    public bool hasShownTitle;
    public bool shardLord;


    public float chaosTime;
    /// <summary>
    /// A client does not set chaos itself. It only sends a ChaosUpdate request to the host and
    /// returns. The value changes only on the host or in single player.
    /// </summary>
    public void SetChaosTime(float newTime)
    {
        if (NetworkManager.IsMultiplayerAndNotHost)
        {
            CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Host, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_SetChaos, CharacterManager.EmptyByteArray);
            return;
        }

        // The target is dropped only when chaos starts fresh. Refreshing an active chaos time
        // keeps the current target.
        if (chaosTime <= 0f)
            Target = null;

        chaosTime = newTime;
    }
    public bool HasChaos()
    {
        return chaosTime > 0f;
    }

    protected bool isGuardingPlayer;
    protected IEnemyTarget guardingPlayer;
    protected IEnemyTarget attackImmediately;
    protected bool changingTargetWhileAttacking;
    /// <summary>
    /// The host sends the guarded player's ID as the 8 bytes of a ulong. SyncGuardPlayer reads it
    /// back from offset 0, so both sides must keep this layout.
    /// </summary>
    public void GuardPlayer(IEnemyTarget player)
    {
        isGuardingPlayer = true;
        guardingPlayer = player;
        if (NetworkManager.IsMultiplayerAndHost)
            CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_SetGuardingPlayer, System.BitConverter.GetBytes(player.GetPlayerID()));
    }
    public void SyncGuardPlayer(byte[] data)
    {
        ulong playerID = System.BitConverter.ToUInt64(data, 0);
        // An ID matching this machine maps to the local player object rather than a network model.
        if (playerID == NetworkManager.PlayerID)
        {
            GuardPlayer(CharacterManager.player);
            return;
        }
        NetworkManager.NetPlayer player = NetworkManager.Instance.GetNetPlayer(playerID);
        // An unknown player, or one with no model yet, is ignored and the guard state stays
        // unchanged.
        if (player != null && player.netPlayerModel != null)
            GuardPlayer(player.netPlayerModel);
    }

    /// <summary>
    /// Call this between sessions. The buffers are static and outlive every enemy, so leftover
    /// entries would keep old characters alive. The arrays are emptied, not resized.
    /// </summary>
    public static void CleanupStaticData()
    {
        // Clearing arrays as some of them will be holding strong references to other characters.
        // Add any additional array below.
        for (int i = 0, c = AlertEnemiesBuffer.Length; i < c; i++)
        {
            AlertEnemiesBuffer[i] = null;
        }
        for (int i = 0, c = foundWeapons.Length; i < c; i++)
        {
            foundWeapons[i] = null;
        }
        instanceSettings = null;
    }



    public bool hasTarget;
    protected IEnemyTarget target;
    /// <summary>
    /// Gets or sets the thing that the enemy is targeting.
    /// </summary>
    public virtual IEnemyTarget Target
    {
        get
        {
            return target;
        }
        set
        {
            // Assigning the same target again does nothing, so no packet is sent and no culling
            // changes.
            if (target != value)
            {
                if (isAttacking)
                    changingTargetWhileAttacking = true;

                // The Equals(null) check catches a destroyed Unity object behind the interface,
                // which plain != null does not. The old player target is released before the field
                // is overwritten.
                if (target != null && !target.Equals(null) && target.IsAPlayer())
                    CharacterManager.RemoveAsTargetingPlayer(this, value);

                target = value;
                hasTarget = target != null && !target.Equals(null);

                // Having a target always un-culls the animator. Losing one culls it only when the
                // LOD is not visible.
                if (hasTarget && animatorCulled)
                    AnimatorCull(false);
                else if (!hasTarget && !lodIsVisible && !animatorCulled)
                    AnimatorCull(true);

                fixingPosition = false;
                if (target == CharacterManager.player)
                {
                    // We are targetting the player, force them to always animate.
                    if (hasAnimator)
                        thisAnimator.cullingMode = isHuman || forceAlwaysAnimate || isAttacking ? UnityEngine.AnimatorCullingMode.AlwaysAnimate : Enemy.EnemyFullCullMode;
                }
                else
                {
                    if (hasAnimator)
                        thisAnimator.cullingMode = !isHuman && !forceAlwaysAnimate && !isAttacking ? Enemy.EnemyFullCullMode : UnityEngine.AnimatorCullingMode.AlwaysAnimate;

                    // Only host controls all.
                    if (NetworkManager.IsSinglePlayerOrHost && target != null && !target.Equals(null))
                    {
                        Enemy enemyTarget = target.GetEnemy();
                        // Host only: makes an enemy of another faction target this one back. The
                        // enemyTarget.target != this check stops the two setters from calling each
                        // other forever, because our own target is already assigned before this
                        // line.
                        if (targetsTargetThis && enemyTarget && enemyTarget.faction != faction && enemyTarget.target != this)
                            target.GetEnemy().Target = this;
                    }
                }
                // The detection sound plays at most once, and only for a player target once in
                // combat.
                if (!hasPlayedDetectionSound && inCombat && !isDead && hasTarget && target.IsAPlayer())
                    PlayDetectionSound();

                // Called after every real change. Clients only receive non-null targets (see
                // SyncTarget).
                SyncTarget();
            }
        }
    }
    protected void SyncTarget()
    {
        if (NetworkManager.IsMultiplayerAndHost && target != null && !target.Equals(null))
        {
            // Enemies are sent by network ID and players by player ID, both packed as bytes. A
            // null target sends nothing.
            if (!target.IsAPlayer())
                CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemySetTarget, System.BitConverter.GetBytes(target.GetNetworkID()));
            else
                CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemySetTarget, System.BitConverter.GetBytes(target.GetPlayerID()));
        }
    }

    protected Vector3 destination;
    protected Vector3 lastDestinationUsed;
    [System.NonSerialized]
    public bool stopped;
    protected bool hasMoved;
    public int numAttackers;

    protected int timesHit;
    /// <summary>
    /// Gets or sets the last time the enemy attacked something.
    /// Only host value is used.
    /// </summary>
    public float lastAttackTime
    {
        get
        {
            return _lastAttackTime;
        }
        set
        {
            _lastAttackTime = value;
            // Every write on the host tells clients to recalculate state, even when the value is
            // unchanged.
            if (NetworkManager.IsMultiplayerAndHost)
                CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_SetLastAttackTime, CharacterManager.EmptyByteArray);
        }
    }
    protected bool waitingForAttackDamage;

    protected byte currentFaceType;

    public Renderer[] headRenderers;
    public Renderer[] bodyRenderers;
    public Renderer[] bodyNonVoxelRenderers;

    /// <summary>
    /// Gets the percentage of health that the enemy has left.
    /// </summary>
    public float HealthPercentage
    {
        get
        {
            // The 0.01 floor avoids dividing by zero. For example, health 50 and originalHealth
            // 200 give 0.25.
            return health / Mathf.Max(0.01f, originalHealth);
        }
    }

    protected HeadMaterialGroupInstance headMaterialGroup;
    protected VoxelElement[] voxelElements;
    protected VoxelElementMeshCombined vemc;
    public VoxelElementMeshCombined VoxelMeshCombined
    {
        get
        {
            return vemc;
        }
    }
    /// <summary>
    /// Temporarily enables the voxel element colliders while the enemy is alive and standing.
    /// </summary>
    public void SetTempVoxelElementCollision(float time = 1f)
    {
        // Dead or knocked-down enemies are skipped.
        if (isDead || IsKnockedDown)
            return;

        // Colliders are switched on only on the first call. Later calls just reset the timer to
        // the given time and do not add to it.
        if (!voxelElementCollisionActive)
            ragdoll.SetVoxelElementColliders(true);

        voxelElementCollisionActive = true;
        voxelElementCollisionActiveTime = time;
    }
    [System.NonSerialized]
    public float lastStickToWound;
    protected float explodeTime;
    protected float explodeFlash;
    protected bool hasExplodedFromItem;
    protected const float ExplodeTime = 5f;
    /// <summary>
    /// 1 / ExplodeTime (1 / 5), turning elapsed fuse time into a 0..1 fraction.
    /// </summary>
    protected const float ExplodeTimeRecip = 0.2f;

    protected JALVIRIOSoundSource explosionLoopSound;
    private const string ExplosionSoundParamName_BombTime = "bombTime";
    private const string ExplosionSoundParamName_BombFlash = "bombFlash";
    protected FMOD.Studio.PARAMETER_ID ExplosionSoundParamID_BombTime;
    protected FMOD.Studio.PARAMETER_ID ExplosionSoundParamID_BombFlash;
    protected bool hasExplosionLoopSound;


    protected bool isAttacking;

    [System.NonSerialized]
    public bool hasCustomMaterials;
    protected const int MaxCustomMaterials = 24;
    protected int customMaterialIndex;
    protected Material[] customMaterialOriginals;
    protected Material[] customMaterials;


    public Renderer[] lodRenderers;


    public GameObject visionConeParent;
    public EnemyTriggerZone visionCone;

    public GameObject proximitySphereParent;
    public EnemyTriggerZone proximitySphere;
    [System.NonSerialized]
    public bool waitForTrigger;

    protected IEnumerator enumeratorTransitionToCombatAnimation;
    protected IEnumerator enumeratorTransitionToNonCombatAnimation;

    [System.NonSerialized]
    public Vector3 centerPoint;


    [System.NonSerialized]
    public bool forceCheckLOD;

    protected bool fullCulled;
    protected bool animatorCulled;
    protected int lodIndex;
    [System.NonSerialized]
    public int lodDistance;
    protected Collider[] childColliders;
    protected VoxelWeapon[] leftHandVoxelWeapons;
    protected VoxelWeapon[] rightHandVoxelWeapons;
    protected BodypartFire[] bodypartFires;
    protected BodypartFire[] bodypartPoisons;

    protected bool thisPlayerIsRagdollController;



    /// <summary>
    /// Size of the netClientUpdates ring buffer. The write index wraps, so older entries are
    /// overwritten.
    /// </summary>
    protected const int NetClientUpdatesBufferLength = 12;
    public NetClientUpdate[] netClientUpdates;
    [System.NonSerialized]
    public int netClientUpdateBufferIndex;
    /// <summary>
    /// We have to use a separate index as our main buffer index is always advancing.
    /// </summary>
    protected int netClientLastUpdateBufferIndex;
    protected int numClientUpdatesReceived;
    protected Vector3 netClientVelocity;
    protected bool netIgnoreRotation;
    protected bool netClientLastUpdateHadRagdoll;
    /// <summary>
    /// The group that this monster belongs to. Monster groupings are organised by what the player is likely to have in their view at any time. This allows us to get away with far less updates from the server, and lets us risk missing packets as each grouping have a message index which keeps track of late messages.
    /// </summary>
    [System.NonSerialized]
    public byte netClientUpdateGroup;


    protected Vector3 lastReceivedPosition;

    protected uint netUpdateIndexPositionChanged;
    protected uint netUpdateIndexRotationChanged;
    protected uint netUpdateIndexVelocityChanged;
    protected uint netUpdateIndexHipsChanged;

    protected float netTimeLastSentRotation;
    protected bool netClientNoHeadLookAnim;

    protected Transform xform;
    protected bool bigGuy;
    protected bool syncFullRotation;

    protected bool clientLevelHasBegun;
    protected bool clientDontUseNonCombatHold;


    private bool hasChangedToCombatAnimation;
    /// <summary>
    /// Makes the animator culling mode play regardless of if LOD is off.
    /// </summary>
    [System.NonSerialized]
    public bool forceAlwaysAnimate;
    public RuntimeAnimatorController animatorControllerComplete;
    public RuntimeAnimatorController animatorControllerCombat;
    public RuntimeAnimatorController animatorControllerNonCombat;
    public RuntimeAnimatorController animatorControllerCombatShield;
    protected RuntimeAnimatorController animatorControllerToChangeTo;
    protected bool requiresRebindAnimator;
    public bool canRebind;

    /// <summary>
    /// Encounter room specific settings
    /// </summary>
    public bool followPreCombatMovePoints;
    public bool loopPreCombatMovePoints;
    public int loopPreCombatMovePointsIndex;
    protected int preCombatMoveIndex;
    protected float minPauseBetweenPreCombatMoves;
    protected float maxPauseBetweenPreCombatMoves;
    protected float preCombatMovePauseTimeRemaining;
    protected bool canMoveWhileStopped;
    public bool randomlyMoveBeforeCombat;
    protected Vector3 randomMoveBoundsMin;
    protected Vector3 randomMoveBoundsMax;
    public bool externallyControlledPreCombatMovement;
    protected bool setupPreCombatMove;
    [System.NonSerialized]
    public bool willDoInitialNavSnap;

    /// <summary>
    /// Amount of gold the enemy wants to drop on death.
    /// </summary>
    [System.NonSerialized]
    public int goldDropAmount;
    /// <summary>
    /// Amount of energy the enemy wants to drop on death.
    /// </summary>
    [System.NonSerialized]
    public int energyDropAmount;

    /// <summary>
    /// Amount of gold dropped so far from multiple attackers.
    /// </summary>
    [System.NonSerialized]
    public int goldAlreadyDropped;
    /// <summary>
    /// Amount of energy dropped so far from multiple attackers.
    /// </summary>
    [System.NonSerialized]
    public int energyAlreadyDropped;

    [System.NonSerialized]
    public bool killedByPursuer;


    [System.NonSerialized]
    public bool voxelElementCollisionActive;
    protected float voxelElementCollisionActiveTime;


    public AnimationCurve lungeMovement;
    protected const float LungeMovementTime = 1.02f;
    protected const float LungeMovementSpeed = 0.98039216f; // 1 / 1.02 - This is a force "fix" variable as the distance never reaches 3.5 with the curve otherwise. So our lunging speed varies based on the frame rate, but we try to correct it as much as possible at 60 fps.
    protected const float LungeDistance = 3.5f;
    /// <summary>
    /// Squared lunge and range values are derived from the constants above, so editing the base
    /// distance updates them too.
    /// </summary>
    protected const float LungeDistanceSqr = LungeDistance * LungeDistance;
    protected const float LungeRequiredAngle = 10f;
    protected const float LungeExtraAttackRange = 0.4f;
    protected const float LungeAttackRangeMin = 3f;
    protected const float LungeAttackRangeMax = 3.5f;
    /// <summary>
    /// 0.01 is 0.1 squared, so changes shorter than 0.1 units count as no movement.
    /// </summary>
    protected const float LungeAttackRangeMinSqr = LungeAttackRangeMin * LungeAttackRangeMin;
    protected const float LungeAttackRangeMaxSqr = LungeAttackRangeMax * LungeAttackRangeMax;
    protected bool allowLungeNextAttack;
    protected Vector3 lungeAmountLastFrame;
    protected float lungeTLastFrame;
    protected Vector3 lungeDirection; // Current attack direction
    public bool IsLunging
    {
        get
        {
            // Anything below 1 means a lunge is still in progress. At 1 or more it has finished.
            return lungeTime < 1f;
        }
    }


    [System.NonSerialized]
    public bool hasRunStart;


    private bool clientIsFightingAPlayer;

    /// <summary>
    /// The number of body parts that are currently stuck to the enemy.
    /// </summary>
    public int numStuckBodyparts;
    private const string String_Female = "Female";
    /// <summary>
    /// Single-bit flags packed into one state byte. Each must stay a distinct power of two within
    /// 1..128, or two states would read back as each other.
    /// </summary>
    protected const byte EnemyStateBools1_InCombat = 1;
    protected const byte EnemyStateBools1_LeftHanded = 2;
    protected const byte EnemyStateBools1_CombatHoldInNonCombat = 4;
    protected const byte EnemyStateBools1_DoNonCombatAnimation = 8;
    protected const byte EnemyStateBools1_OnFire = 16;
    protected const byte EnemyStateBools1_TargettingPlayer = 32;
    protected const byte EnemyStateBools1_InNoHeadLookAnim = 64;
    protected const byte EnemyStateBools1_Poisoned = 128;

    protected Vector3 previousPosition;
    protected Quaternion previousRotation;
    protected const float MinDifForPositionUpdate = 0.01f; // Only update position if the change in the last position is this magnitude.
    /// <summary>
    /// Matching negative bound for MinDifForPositionUpdate, for comparing signed differences.
    /// </summary>
    protected const float MinDifForPositionUpdateNeg = -0.01f;

    protected static Vector3 weaponToEnemy;
    protected int impactAnimationCount;
    private const string String_LoopSound = "LoopSound";
    /// <summary>
    /// 0.49 is 0.7 squared: the enemy must move faster than about 0.7 units per second to count as
    /// clumsy.
    /// </summary>
    protected const float MinVelocityMagSqrForRecover = 0.48999998f; // How fast the enemy needs to be moving before we consider him to be clumsy and recover it's balance naturally.
    private Coroutine winceRoutine;
    protected Coroutine recoverFromKnockdownRoutine;
    protected const float MinPositionChangeSqr = 0.010000001f;
    protected const float MinDestinationChangeSqr = 0.010000001f;
    protected Vector3 dirToTarget;


    public EmotionalState emotionalState;

    protected bool applyingAppearance;

    [System.NonSerialized]
    public Enemy.HeadMaterialGroup[] overrideHeadMaterial;
    [System.NonSerialized]
    public Material overrideBodyMaterial;
    [System.NonSerialized]
    public Material overrideBodyMaterialNonVoxel;

    // Appearance
    [System.NonSerialized]
    public EnemyAppearance appearance;
    private EnemyNonCombatAnimation nonCombatAnimatonClient;

    /// <summary>
    /// When the encounter starts, the enemy will start combat with the assigned enemies once the setup weapons are picked up.
    /// </summary>
    public Weapon weaponToPickUpWhenStartingCombat;
    public bool mustPickUpStartingWeapon;
    public Enemy[] enterCombatWithOthers;
    public Weapon[] enterCombatWhenWeaponPickedUp;


    [Header("Override Settings")]
    public EnemyNonCombatAnimation nonCombatAnimaton;
    public GameObject nonCombatStaticWeapon;
    public Weapon sittingOnWeapon;

    public bool targetsTargetThis;


    public bool instantAttack;

    public bool IsKnockedDown
    {
        get
        {
            return knockedDownTime > 0f;
        }
    }
    public bool CanKnockdownFromImpacter
    {
        get
        {
            return canKnockdownFromImpacter;
        }
    }
    /// <summary>
    /// Gets whether the enemy is currently allowed to look around with its head.
    /// </summary>
    public bool AllowHeadLook
    {
        get
        {
            // Head look needs the base flag, no arm-cut animation, alive and not ragdolled.
            // Outside combat, a client-side no-head-look animation or a non-combat animation that
            // disallows it also blocks it.
            if (allowHeadLook && !inArmCutAnimation && !isDead && !ragdoll.Ragdolled)
            {
                if (inCombat || !netClientNoHeadLookAnim)
                    return inCombat || !nonCombatAnimaton || nonCombatAnimaton.canHeadLook;
            }
            return false;
        }
    }
    public bool CapableOfMovingHead
    {
        get
        {
            // Without a ragdoll, only being alive matters.
            return !isDead && (!ragdoll || (!ragdoll.Ragdolled && !ragdolledAtStart));
        }
    }
    /// <summary>
    /// Gets the enemy faction. -1 is the player faction.
    /// </summary>
    /// <returns></returns>
    public int GetFaction()
    {
        return faction;
    }
    /// <summary>
    /// The main transform component of the GameObject that this character class is on. Extra handy with this characters being placed in different hierarchies. Yay.
    /// </summary>
    /// <returns></returns>
    public Transform GetTransform()
    {
        return gameObject.transform;
    }
    public IEnemyTarget GetTarget()
    {
        return target;
    }
}
