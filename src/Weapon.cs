/*
 * Runs the physical life of a holdable weapon or shield: pickup and drop, throwing, attacking,
 * damaging enemies, losing durability, sticking into bodies or static geometry, and breaking into
 * pieces or a replacement. OnEnable caches hand-hold rotations and physics settings. PickUp, Drop
 * and the throw methods then move the object between held, thrown and loose states by changing its
 * parent, collision layer and rigidbody settings. While registered with VoxelWeaponManager,
 * PhysicsUpdate ends settled throws and no-collide windows and unregisters. Hit and HitSimple
 * compute enemy damage, apply wear through DamageWeapon, then roll stick-in and CheckForBreak;
 * clients forward breaks to the host over TNet RFCs and the host rebroadcasts them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TNet;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
/// <summary>
/// Extends WeaponBase, whose fields (held, thrown, health, hitCount, voxelWeapons, characterHolding
/// and others) this class reads and writes. The held and thrown flags, doingFixedUpdate and the
/// current collision layer make up the state that the entry points below have to keep consistent
/// with each other.
/// </summary>
public class Weapon : WeaponBase {

    /// <summary>
    /// Durability-loss multipliers indexed by the local player's durabilityUpgrade level in
    /// DamageWeapon: level 0 takes full wear, level 3 only 20%, so 10 points of wear become 2 at
    /// level 3. The table has four entries, so valid levels are 0 to 3.
    /// </summary>
    public static float[] WeaponDurabilityUpgradeAmounts = new float[]{1, 0.75f, 0.5f, 0.2f};

    public enum WeaponHoldType {
        OneHanded,
        TwoHandedThin,
        TwoHandedThick
    }
    /// <summary>
    /// Chance that a hit by a non-player holder spawns the minor wound effect in Hit; player hits
    /// always spawn the full blunt wound effect, within the per-frame cap.
    /// </summary>
    public const float NonPlayerBloodChance = 0.5f;
    
    /// <summary>
    /// Floor on the mass that Throw divides the force by, so a very light weapon is not launched
    /// too fast: with mass 0.5 the divisor is still 0.8.
    /// </summary>
    protected const float MinThrowMass = 0.8f;
    protected const float MinTimeBetweenHitBreakChecks = 1f;

    public short weaponTypeID = -1;
    public short shieldTypeID = -1;

    public Transform handHold; // rifleR | sectionSpine1
    public Transform handHoldEnemy; // rifleR | sectionSpine1
    public Transform handHoldEnemyRight; // rifleR | sectionSpine1

    // This is only used if the player isn't holding a shield, and if there isn't a non combat specific hold type on the weapon
    public Transform handHoldNonCombat; // rifleR | sectionSpine1
    public Transform handHoldNonCombatRight; // rifleR | sectionSpine1

    public Transform handHoldTwoHandedRight; // The right hand when 2 handing for the player, if null will default to handHold

    public Transform handHoldBendGoal; // bendGoalL1 | sectionSpine3
    public Transform handHoldRightIK; // its bendGoal when its on the right hand
    public Transform handHoldTwoHandRightIK; // its handHoldTwoHandedRight

    /// <summary>
    /// The hold chosen by SetHandHold, and the inverse of its local rotation. SetHandHoldPosition
    /// reads both to place the weapon, so SetHandHold must run first; OnEnable makes sure it does.
    /// </summary>
    protected Transform useHandHold;
    /// <summary>
    /// Inverses of each hold's localRotation, cached once in OnEnable. Moving or rotating a hold
    /// transform at runtime has no effect on them until the component is enabled again.
    /// </summary>
    protected Quaternion handHoldLocalRotationInverse;
    protected Quaternion handHoldEnemyLocalRotationInverse;
    protected Quaternion handHoldEnemyRightLocalRotationInverse;
    protected Quaternion handHoldNonCombatLocalRotationInverse;
    protected Quaternion handHoldNonCombatRightLocalRotationInverse;
    protected Quaternion useHandHoldLocalRotationInverse;
    protected Quaternion handHoldRightTwoLocalRotationInverse;

    public bool sliceSwing;

    public bool playerUseTwoHandsWithoutShield = false;
    public WeaponHoldType weaponHoldType = WeaponHoldType.OneHanded;

    /// <summary>
    /// Stick-in chances for Hit: the plain value applies at low weapon health and the FullHealth
    /// value at full health, blended by the curved health ratio near the end of Hit.
    /// </summary>
    public float stickInChanceOnThrust;
    public float stickInChanceOnSwing;
    public float stickInChanceOnThrow;
    public float stickInChanceOnThrustFullHealth;
    public float stickInChanceOnSwingFullHealth;
    public float stickInChanceOnThrowFullHealth;
    /// <summary>
    /// When set, a thrown weapon that hits a collider on LayerManager.StaticDefaultLayer tries
    /// AttemptToStickIntoPoint.
    /// </summary>
    public bool stickInStaticGeometry = false;

    /// <summary>
    /// Points that must end up behind the hit surface for AttemptToStickIntoPoint to succeed.
    /// </summary>
    public Transform[] stickInPoints;
    /// <summary>
    /// Points that must stay in front of the surface. If any of them is nearer the contact than the
    /// nearest stickInPoint, the stick attempt gives up at once.
    /// </summary>
    public Transform[] externalStickInPoints;
    public EnemyStickTo enemyStickTo;

    /// <summary>
    /// Two-slot buffer of rigidbody velocity samples written by PhysicsUpdate. The index flips on
    /// every update, so the other slot holds the sample from one update earlier; collision and hit
    /// code read that older slot as the incoming velocity.
    /// </summary>
    private int lastKnownThrowVelocitiesIndex = 0;
    private Vector3[] lastKnownThrowVelocities = new Vector3[2];

    /// <summary>
    /// Set when AttemptToStickIntoPoint pins the weapon. PhysicsUpdate ends the throw 0.2 s after
    /// stuckInWorldTime, and PickUp clears the flag.
    /// </summary>
    private bool isStuckInWorld = false;
    private float stuckInWorldTime = 0f;
    
    /// <summary>
    /// Last enemy this weapon damaged, and when. If a world stick-in follows within 0.2 s,
    /// enemyStickTo checks a ray against that enemy.
    /// </summary>
    private Enemy mostRecentlyHitEnemy;
    private float mostRecentEnemyHitTime = 0f;

    /// <summary>
    /// Durability is untouched until hitCount (or blockCount when blocking) reaches these counts.
    /// With the default of 1, the first player hit costs nothing, because hitCount is still 0 when
    /// DamageWeapon checks it, and the second hit starts wearing the weapon.
    /// </summary>
    public int numHitsBeforeDamage = 1;
    public int numBlocksBeforeDamage = 1;

    [Header("Breaking and Sticking In")]

    public float breakChanceOnThrust;
    public float breakChanceOnSwing;
    public float breakChanceOnThrow;
    public float breakChanceOnBlock;
    public float breakChanceOnThrustFullHealth;
    public float breakChanceOnSwingFullHealth;
    public float breakChanceOnThrowFullHealth;
    public float breakChanceOnBlockFullHealth;

    /// <summary>
    /// Range for the break chance when another weapon strikes this one: CheckForBreak picks
    /// uniformly between Min and Max and uses Max as the gate value. A positive Min is what lets
    /// OnCollisionEnter on the striking weapon call BreakFromHit.
    /// </summary>
    public float breakChanceWhenHitFromOtherWeaponMin;
    public float breakChanceWhenHitFromOtherWeaponMax;
    /// <summary>
    /// Divisor on the striking weapon's maxDamage that gives the chance multiplier passed to the
    /// struck weapon's BreakFromHit: a maxDamage of 1.5 gives 2.
    /// </summary>
    protected float breakChanceWhenHitFromOtherWeaponByDamageMod = 0.75f;
    /// <summary>
    /// Range for the break chance when shot; picked uniformly, with Max as the gate value.
    /// </summary>
    public float breakChanceWhenShotMin;
    public float breakChanceWhenShotMax;

    /// <summary>
    /// A positive Min turns on environment break checks in OnCollisionEnter; the chance is picked
    /// uniformly between Min and Max.
    /// </summary>
    public float breakChanceOnHitIntoEnvironmentMin;
    /// <summary>
    /// Divisor on the impact speed in OnCollisionEnter: hitting the environment at 10 m/s doubles
    /// the environment break chance, and at 2.5 m/s halves it.
    /// </summary>
    protected float breakChanceOnHitIntoEnvironmentVelocityMod = 5f;
    public float breakChanceOnHitIntoEnvironmentMax;
    
    /// <summary>
    /// Chance that DoBreak spawns replaceWithOnBreakRef, unless the caller passes
    /// ignoreReplaceChance.
    /// </summary>
    public float breakReplaceChance;

    public bool canBreakOnHitFromWeapon;
    public bool breakWhenShot;
    public bool breakOnAttack;
    /// <summary>
    /// Prefab spawned at the break point, facing the break force; with createOnBreakOnlyOnHost set,
    /// clients skip it.
    /// </summary>
    public GameObject createOnBreak;
    public bool createOnBreakOnlyOnHost;
    public Weapon replaceWithOnBreak;
    /// <summary>
    /// Addressable replacement for a broken weapon; DoBreak spawns it only when RuntimeKeyIsValid
    /// returns true.
    /// </summary>
    public AssetReference replaceWithOnBreakRef;
    /// <summary>
    /// Child that stays stuck in a body when StabInto breaks the weapon. When ignoreStickInChild is
    /// set, DoBreak leaves it, its children and its grandchildren attached.
    /// </summary>
    public Transform breakStickInChild;
    public int numBreakStickInChildren = 0;
    /// <summary>
    /// Transforms that DoBreak detaches and turns into loose physics pieces;
    /// FillChildBreakablesArray fills this from every collider.
    /// </summary>
    public Transform[] breakChildren;
    /// <summary>
    /// Activated and unparented when the weapon breaks, so it is not destroyed along with the
    /// weapon.
    /// </summary>
    public GameObject activateAndReparentOnBreak;
    public bool attemptToFixStabPosition = true;
    /// <summary>
    /// Local translation applied to breakStickInChild after a stab, only when the position pull at
    /// the top of StabInto is turned off.
    /// </summary>
    public Vector3 localOffsetOnStab;

    [Header("Throwing")]
    public float minThrowDamage = 0.5f;
    public float maxThrowDamage = 0.5f;
    /// <summary>
    /// Extra offset in the main player's local space, added to a throw's start point on top of the
    /// per-kind offsets below.
    /// </summary>
    public Vector3 cameraRelativePositionOffsetOnThrow;
    /// <summary>
    /// Per-kind throw offsets in the player's local space: weapons start 0.3 to the player's -x
    /// side, guns 0.1, and shields 0.3 to +x and 0.7 down.
    /// </summary>
    protected static Vector3 WeaponThrowOffset = new Vector3(-0.3f, 0, 0);
    protected static Vector3 GunThrowOffset = new Vector3(-0.1f, 0, 0);
    protected static Vector3 ShieldThrowOffset = new Vector3(0.3f, -0.7f, 0);
    /// <summary>
    /// Shared zero vector, used for cleared velocities and zero break forces.
    /// </summary>
    protected static Vector3 Vector3Zero = default;

    /// <summary>
    /// When set, Throw turns the weapon so that its forward and up match these camera-space
    /// directions.
    /// </summary>
    public bool setToCameraRelativeRotationOnThrow;
    public Vector3 cameraRelativeForwardDirectionOnThrow;
    public Vector3 cameraRelativeUpDirectionOnThrow;

    /// <summary>
    /// Bounds for the spin given on Throw. One random value blends all three axes at once, so with
    /// the defaults and a roll of 0.75 every axis gets 22.5.
    /// </summary>
    public Vector3 randomTorqueOnThrowMin = new Vector3(-45,-45,-45);
    public Vector3 randomTorqueOnThrowMax = new Vector3(45,45,45);
    /// <summary>
    /// Speed below which a thrown weapon counts as settling. OnEnable recomputes the squared value
    /// from it, so a change made later takes effect on the next enable.
    /// </summary>
    public float minThrowVelocity = 2f;
    protected float minThrowVelocitySqr = 4f;
    /// <summary>
    /// Rigidbody mass cached in OnEnable, so that a rigidbody destroyed on pickup can be recreated
    /// with the same mass by Drop and the throw methods.
    /// </summary>
    protected float mass = 1f;

    /// <summary>
    /// When set, throws give this second rigidbody the same launch velocity as the weapon.
    /// </summary>
    public bool doExtraRigidbodyForThrow;
    public Rigidbody extraRigidbodyForThrow;

    /// <summary>
    /// When set, PickUp destroys the rigidbody if the caller also asks for it, and Reparent
    /// destroys it in every case.
    /// </summary>
    public bool destroyRigidbodyOnPickup = true;
    public bool canDamage = true;
    public bool canBePickedUpByEnemies = true;

    /// <summary>
    /// Seconds the thrown weapon has spent below minThrowVelocity, and the sign of its last
    /// vertical velocity; PhysicsUpdate uses both to decide when a throw has ended.
    /// </summary>
    protected float timeBelowMinThrowVelocityThreshold = 0;
    protected float previousVelocityYSign = 0;
    /// <summary>
    /// A throw ends after 0.3 s of continuous slow movement, counted only from 0.5 s after release.
    /// </summary>
    protected const float TimeUnderThresholdUntilStopThrow = 0.3f;

    [Header("Misc")]
    public UnityEngine.AI.NavMeshObstacle navMeshObstacle;
    /// <summary>
    /// RVO obstacle found next to the NavMeshObstacle in OnEnable; PickUp disables it.
    /// </summary>
    private Pathfinding.RVO.RVOObstacle rvoObstacle;
    public bool food;

    /// <summary>
    /// Set by PickUp, and cleared by Drop and the throw methods.
    /// </summary>
    [System.NonSerialized]
    public bool claimed;
    [System.NonSerialized]
    public bool existsInScene;

    /// <summary>
    /// Time.time at the last throw; PhysicsUpdate skips the settling checks during the first 0.5 s
    /// after it.
    /// </summary>
    protected float throwTime;

    /// <summary>
    /// Whether a player-held weapon that keeps its rigidbody is made kinematic; enemy-held weapons
    /// are made kinematic in every case.
    /// </summary>
    public bool kinematicWhenHeld;

    public WeaponEffect weaponEffect;
    /// <summary>
    /// True when a WeaponEffect was assigned, or was found on the same object in OnEnable.
    /// </summary>
    private bool hasWeaponEffect;

    /// <summary>
    /// Countdown set to 5 s by Drop, during which the weapon stays on UnusedWeaponNoCollideLayer.
    /// PhysicsUpdate decrements it and, once it drops below zero, puts back a layer the weapon can
    /// be picked up from. Zero means no countdown is running.
    /// </summary>
    protected float noCollideTime;

    [System.NonSerialized]
    public float interpolationTimeout;

    /// <summary>
    /// Makes only the first player pickup count toward StatsManager.CurrentLevelWeaponsUsed.
    /// </summary>
    protected bool hasBeenHeldByPlayer;

    public bool hasHighlightMesh;
    public Mesh[] highlightMeshes;

    /// <summary>
    /// Frame stamp and counter that limit this weapon to three wound effects per frame.
    /// </summary>
    protected int bloodWoundsFrame = -1;
    protected int bloodWoundsThisFrame = 0;
    protected const int MaxBloodWoundsPerFrame = 3;
    
    /// <summary>
    /// When set, DoBreak moves the object far away and destroys it 8 s later instead of at once.
    /// </summary>
    protected bool delayedDestroy;
    /// <summary>
    /// Time.time at enable. Environment impacts and strikes from other weapons cannot break the
    /// weapon during the first 0.2 s after it.
    /// </summary>
    protected float creationTime;
    
    protected float environmentCollisionTime = -10f;
    
    [System.NonSerialized]
    public Transform xform;
    /// <summary>
    /// Stops OnEnable from adding a JALVIRIOSyncRigidbody in multiplayer.
    /// </summary>
    public bool dontApplyRigidbodySync;

    public bool isLaserKatana;
    
    /// <summary>
    /// Seconds of PhysicsUpdate calls so far. The 5 s mark sets collision detection back to
    /// Discrete and, for a weapon without a rigidbody, ends its physics updates.
    /// </summary>
    protected float timeAlive;

    /// <summary>
    /// Caches components and settings, fills unassigned hand holds with fallbacks, and puts the
    /// weapon on its idle layer. Runs on every enable, not only when the object is created.
    /// </summary>
    protected virtual void OnEnable() {
        thisTNObject = GetComponent<TNObject>();
        xform = transform;
        creationTime = Time.time;
        // In multiplayer each weapon gets a JALVIRIOSyncRigidbody; Start sets
        // hasJALVIRIOSyncRigidbody again from the same conditions.
        if (NetworkManager.IsMultiplayer && !dontApplyRigidbodySync) {
            jalvirioSyncRigidbody = gameObject.AddComponent<JALVIRIOSyncRigidbody>();
            hasJALVIRIOSyncRigidbody = true;
        }

        // Applies the serialized instance settings: adds the FixedJoint if requested, and makes
        // the body kinematic until its first pickup.
        SetFixedJoint(useFixedJoint);
        SetKinematicBeforePickup(rigidbodyKinematicBeforePickup);

        existsInScene = true;
        
        // Voxel weapon parts learn their parent weapon and stay disabled until the weapon is
        // picked up or force-thrown.
        for(int i = 0, len = voxelWeapons.Length; i < len; i++) {
            voxelWeapons[i].parentWeapon = this;
            voxelWeapons[i].hasParentWeapon = true;
            voxelWeapons[i].enabled = false;
        }

        // The NavMeshObstacle component is destroyed at once; only the RVO obstacle on the same
        // object is kept, and PickUp disables it later.
        if (navMeshObstacle) {
            rvoObstacle = navMeshObstacle.GetComponent<Pathfinding.RVO.RVOObstacle>();
            Object.Destroy(navMeshObstacle);
            navMeshObstacle = null;
        }

        impactEffects = GetComponent<ImpactEffects>();
        // If no WeaponEffect is assigned, looks one up on this object and stores it; the flag is
        // true when either one exists.
        hasWeaponEffect = weaponEffect ? true : (weaponEffect = GetComponent<WeaponEffect>());

        var isKinematic = false;
        thisRigidbody = GetComponent<Rigidbody>();
        if (thisRigidbody) {
            isKinematic = thisRigidbody.isKinematic;
            // UGC levels use ContinuousDynamic collision from the start; elsewhere a resting
            // weapon uses Discrete until something moves it.
            if (GameManager.IsUGC) {
                thisRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            }
            else {
                thisRigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
            }
            mass = thisRigidbody.mass;
        }
        
        // Fallback chain for unassigned holds: the combat hold falls back to the weapon root, the
        // enemy holds to the combat hold, the non-combat holds to the enemy holds, and the
        // right-hand variants to their left-hand counterparts. After this every hold is non-null,
        // which the rotation inverses below depend on.
        if (handHold == null) {
            handHold = transform;
        }
        if (handHoldEnemy == null) {
            handHoldEnemy = handHold;
        }
        if (handHoldEnemyRight == null) {
            handHoldEnemyRight = handHoldEnemy;
        }
        if (handHoldNonCombat == null) { //No Non Combat holds
            handHoldNonCombat = handHoldEnemy ?? handHold;
            if (handHoldNonCombatRight == null) { //No specific Right Non Combat Hold, of which there probably aren't many
                handHoldNonCombatRight = handHoldEnemyRight ?? handHoldEnemy ?? handHoldNonCombat;
            }
        } else if (handHoldNonCombatRight == null) {
            handHoldNonCombatRight = handHoldNonCombat ?? handHoldEnemyRight ?? handHoldEnemy;
        }

        if (handHoldTwoHandedRight == null) {
            handHoldTwoHandedRight = handHold; // in case we forget to assign this on any weapons, we can just fall back to handHold, same as default if its null
        }
        if (handHoldRightIK == null) {
            handHoldRightIK = handHold;
        }
        if (handHoldTwoHandRightIK == null) {
            handHoldTwoHandRightIK = handHoldTwoHandedRight;
        }

        // These inverses let SetHandHoldPosition rotate the weapon so that a hold, rather than the
        // root, faces the requested direction.
        handHoldLocalRotationInverse = Quaternion.Inverse(handHold.localRotation);
        handHoldEnemyLocalRotationInverse = Quaternion.Inverse(handHoldEnemy.localRotation);
        handHoldEnemyRightLocalRotationInverse = Quaternion.Inverse(handHoldEnemyRight.localRotation);
        handHoldNonCombatLocalRotationInverse = Quaternion.Inverse(handHoldNonCombat.localRotation);
        handHoldNonCombatRightLocalRotationInverse = Quaternion.Inverse(handHoldNonCombatRight.localRotation);
        handHoldRightTwoLocalRotationInverse = Quaternion.Inverse(handHoldTwoHandedRight.localRotation);
        // handHold converts to true here because it is non-null, so this selects the player's
        // left-hand combat hold as the starting hold.
        SetHandHold(handHold, false, false);

        // Squared once, so PhysicsUpdate can compare against sqrMagnitude without a square root;
        // the default speed of 2 gives 4.
        minThrowVelocitySqr = minThrowVelocity * minThrowVelocity;

        // Kinematic or jointed weapons go on UnusedWeaponCollidableLayer, and free bodies go on
        // UnusedWeaponLayer.
        SetLayerRecursive(isKinematic || useFixedJoint ? LayerManager.UnusedWeaponCollidableLayer : LayerManager.UnusedWeaponLayer);

        if (findChildColliders) {
            childColliders = GetComponentsInChildren<Collider>();
        }

        // Each child collider that is neither a VoxelWeapon nor a ShieldHitCollider gets a
        // WeaponChild pointing back here; OnCollisionEnter uses it to find the Weapon behind a
        // struck collider.
        for (int i = 0, len = childColliders.Length; i < len; i++) {
            if (!childColliders[i].GetComponent<VoxelWeapon>() && !childColliders[i].GetComponent<ShieldHitCollider>()) {
                childColliders[i].gameObject.AddComponent<WeaponChild>().Setup(this);
            }
        }
        
        // Periodic pruning of enemyHits; see CheckEnemyHitTimings.
        StartCoroutine(CheckEnemyHitTimings());
        
        // Interpolation stays off for resting weapons; Drop and the throw methods turn it on and
        // register an interpolation check.
        if (thisRigidbody) {
            thisRigidbody.interpolation = RigidbodyInterpolation.None;
        }
        
        if (hasWeaponEffect) {
            weaponEffect.Init();
        }
    }

    /// <summary>
    /// Handles impacts of weapons last held by a player: damps bouncing after throws or in the
    /// arena, rolls environment breaks, tries to stick into static geometry, and can break other
    /// loose weapons it strikes. A weapon last held by an enemy returns at once.
    /// </summary>
    protected void OnCollisionEnter(Collision collision) {

        if (!wasLastHeldByPlayer) {
            return;
        }

        // Authoritative side only: compares the height at this collision with the height at the
        // previous one. A vertical speed between them below 0.15 m/s, such as a fall from 1.0 to
        // 0.9 over 0.5 s (-0.2), zeroes the spin and restarts tracking; otherwise this collision
        // becomes the new reference.
        if (!NetworkManager.IsMultiplayerAndNotHost) {
            if (thrown || (GameManager.IsArena && thisRigidbody.IsSleeping() == false)) {
                if (previousThrowCollideTime > 0) {
                    var currentY = thisRigidbody.position.y;
                    var yDif = currentY - previousThrowCollideY;
                    var timeDif = Time.time - previousThrowCollideTime;
                    var yVel = yDif / timeDif;
                    if (yVel < 0.15f) {
                        thisRigidbody.angularVelocity = Vector3Zero;
                        previousThrowCollideTime = -1f;
                    }
                    else {
                        previousThrowCollideTime = Time.time;
                        previousThrowCollideY = currentY;
                    }
                }
                else {
                    previousThrowCollideTime = Time.time;
                    previousThrowCollideY = thisRigidbody.position.y;
                }
            }
        }

        // Break and stick checks run when this player's weapon is thrown or in the middle of a
        // stab or swing, or, on single player or host, when any loose weapon hits at more than 1.5
        // m/s.
        var relativeVelocity = collision.relativeVelocity;

        // If we are the last person to hold it, and the weapon was thrown or was swinging we attempt to break/stick in
        if (((wasLastHeldByThisPlayer && (thrown || (weaponAttack && (weaponAttack.isStabbing || weaponAttack.isSwinging)))) 
             || (NetworkManager.IsSinglePlayerOrHost && !held && relativeVelocity.sqrMagnitude > MinVelMagSqrForBreakCheck)) // Last held by weapon hit version of collision check
             ) {
            var c = collision.collider;
            int layer = c.gameObject.layer;
            var cp = collision.GetContact(0);
            // Holds for this collision only; once one attempt below succeeds, the later ones are
            // skipped.
            bool stuckInWorld = false;

            // break which can happen at any point after an arbitrary short delay after this object was created
            if (!stuckInWorld && Time.time - creationTime > 0.2f) {

                // Environment break: the pieces fly against the relative velocity at 7 m/s, and
                // the chance scales with impact speed, so 10 m/s doubles it. A break counts as
                // stuck, so no stick-in is tried after it.
                if (breakChanceOnHitIntoEnvironmentMin > 0f) {
                    environmentCollisionTime = Time.time;
                    var relVelMag = relativeVelocity.magnitude;
                    var breakDir = -(relativeVelocity / relVelMag) * 7f;
                    if (CheckForBreak(breakDir, false, relVelMag / breakChanceOnHitIntoEnvironmentVelocityMod, true, false, true)) {
                        stuckInWorld = true;
                    }
                }

                // Sticking uses the older velocity sample, one update before the latest, as the
                // incoming direction.
                if (!stuckInWorld && thrown && stickInStaticGeometry && layer == LayerManager.StaticDefaultLayer) {
                    var normalizedVelocity = lastKnownThrowVelocities[lastKnownThrowVelocitiesIndex == 0 ? 1 : 0].normalized;
                    if (AttemptToStickIntoPoint(cp.point, cp.normal, normalizedVelocity)) {
                        stuckInWorld = true;
                    }
                }
                else if (stopAttackIfHitEnvironment && isAttacking && Time.time > startAttackTime + 0.12f && !EntityManager.MainPlayer.IsLookingDown()) {
                    // Reached when the stick-in branch does not apply: a weapon still attacking
                    // more than 0.12 s after the attack began is stopped through HitSomething,
                    // unless the main player is looking down.
                    HitSomething(false);
                }
            }

            // Striking another loose weapon, directly or through its WeaponChild, may break that
            // weapon. Its pieces are pushed away from the contact at 10 m/s, with a chance
            // multiplier of this weapon's maxDamage / 0.75.
            if ((layer == LayerManager.UnusedWeaponLayer || layer == LayerManager.UnusedWeaponCollidableLayer)) { // Break when hit other weapon
                var w = c.GetComponent<Weapon>();
                if (!w) {
                    var wChild = c.GetComponent<WeaponChild>();
                    if (wChild) {
                        w = wChild.parentWeapon;
                    }
                }
                if (w && w.breakChanceWhenHitFromOtherWeaponMin > 0f) {
                    w.BreakFromHit(-cp.normal * 10f, maxDamage / breakChanceWhenHitFromOtherWeaponByDamageMod);
                }
            }
        }

        // In the Beneath hub, a thrown weapon that hits a JerkCollider makes the scene's Jerk
        // splatter at the player's target position.
        if (thrown && !held && GameManager.IsBeneathHub && collision.collider.GetComponent<JerkCollider>() != null) {
            GameObject.FindObjectOfType<Jerk>().DoSplatterFromThrow(CharacterManager.player.GetTargetPosition());
        }
    }

    /// <summary>
    /// Takes the weapon out of VoxelWeaponManager so it gets no PhysicsUpdate calls while disabled,
    /// and resets its layer.
    /// </summary>
    protected virtual void OnDisable() {
        if (doingFixedUpdate) {
            SetLayerRecursive(LayerManager.UnusedWeaponLayer);
            VoxelWeaponManager.RemoveWeaponForPhysicsUpdate(this);
            doingFixedUpdate = false;
        }
    }

    protected virtual void Start() {

        // May as well copy this to here to improve frame time since it needs to be called OnEnable anyway, just delaying locally should be good for loading times
        hasJALVIRIOSyncRigidbody = NetworkManager.IsMultiplayer && jalvirioSyncRigidbody;
        var hasRigidbody = thisRigidbody;
        if (hasJALVIRIOSyncRigidbody && hasRigidbody) {
            // Starts the sync component's desired kinematic state from the body's current state.
            jalvirioSyncRigidbody.desiredKinematic = thisRigidbody.isKinematic;
        }
        if (!doingFixedUpdate && hasRigidbody) {
            if (GameManager.IsUGC || GameManager.LevelTime > 1f) {//Give some time to scale the weapons before doing fixed update, probably not too important
                VoxelWeaponManager.AddWeaponForPhysicsUpdate(this);
                doingFixedUpdate = true;
            }
        }
        // When SuperhotMaterials.DoSuperhot is on, swaps in the EntityManager's black material.
        if (SuperhotMaterials.DoSuperhot && EntityManager.Instance) {
            SuperhotMaterials.ReplaceMaterials(gameObject, EntityManager.Instance.superhotBlack);
        }
    }

    [Header("Instance Stuff")]
    public bool mustBePickedUpByEnemyFirst = false;
    /// <summary>
    /// Pins the weapon with a FixedJoint until pickup; see SetFixedJoint.
    /// </summary>
    public bool useFixedJoint;
    public bool rigidbodyKinematicBeforePickup = false;
    /// <summary>
    /// Skips all durability loss in DamageWeapon.
    /// </summary>
    public bool unbreakable;
    /// <summary>
    /// Set for stored weapons by SyncSetStored; ThrowStyleForceDamage ignores weapons with it set.
    /// </summary>
    public bool isStaticNonWeapon;
    private JALVIRIOSyncRigidbody jalvirioSyncRigidbody;
    private bool hasJALVIRIOSyncRigidbody;
    /// <summary>
    /// When set, PickUp removes the rigidbody constraints.
    /// </summary>
    public bool freezePositionAndRotation;
    
    /// <summary>
    /// Passes spawn completion on to the WeaponEffect, if there is one.
    /// </summary>
    public virtual void PostSpawn() {
        if (hasWeaponEffect) {
            weaponEffect.PostSpawn(this);
        }
    }

    /// <summary>
    /// Whether this weapon is registered with VoxelWeaponManager for PhysicsUpdate calls. Each add
    /// and remove in this class checks and updates it, so the weapon is registered at most once.
    /// </summary>
    private bool doingFixedUpdate;

    /// <summary>
    /// Clears only the flag and does not call VoxelWeaponManager; the next Drop or throw registers
    /// the weapon again.
    /// </summary>
    public void RemovePhysicsUpdate() {
        doingFixedUpdate = false;
    }

    /// <summary>
    /// Per-step update while registered: flips the velocity buffer slot, ages the weapon, ends
    /// throws that have settled, runs the post-drop no-collide countdown, and sets collision
    /// detection during the first 5 s. currentTime is only compared with throwTime; timeAlive
    /// advances by Time.deltaTime.
    /// </summary>
    public virtual void PhysicsUpdate(float currentTime) {
        // Flips first, so this step writes the slot that the previous step did not.
        lastKnownThrowVelocitiesIndex = lastKnownThrowVelocitiesIndex == 0 ? 1 : 0;

        var oldTimeAlive = timeAlive;
        
        bool hasRigidbody = true;
        if (!thisRigidbody) {
            hasRigidbody = false;
            // If this weaponbase doesn't have a rigidbody, 
            // we want to periodically turn off physics updates for performance, 
            // since it will never do anything here again
            if (timeAlive >= 5f) {
                // If it was thrown, stop throwing it
                if (thrown) {
                    StopThrow(false);
                }
                // Otherwise set the layer to unused as soon as we reach TimeAlive >= 5f
                else if (!held) {
                    SetLayerRecursive(LayerManager.UnusedWeaponLayer);
                }
                if (doingFixedUpdate) {
                    VoxelWeaponManager.RemoveWeaponForPhysicsUpdate(this);
                    doingFixedUpdate = false;
                }
            }
        }

        timeAlive += Time.deltaTime;

        // For when a weapon lays still and stops being recognized as thrown after a certain amount of time
        if (thrown) {
            bool doThrowStop = false;
            // No settling checks during the first 0.5 s after the throw.
            if (currentTime - throwTime > 0.5f) {
                    // A weapon pinned by AttemptToStickIntoPoint ends its throw 0.2 s later; until
                    // then it still counts as thrown, so a hit in that window can still run the
                    // enemyStickTo check in Hit.
                    if (isStuckInWorld && Time.time - stuckInWorldTime > 0.2f) {
                    doThrowStop = true;
                }
                else if (hasRigidbody) {
                    var velocity = thisRigidbody.velocity;
                    lastKnownThrowVelocities[lastKnownThrowVelocitiesIndex] = velocity;
                    // Below minThrowVelocity the slow timer runs, and 0.3 s of it ends the throw;
                    // a change of vertical direction restarts the timer, at most three times per
                    // throw.
                    if (lastKnownThrowVelocities[lastKnownThrowVelocitiesIndex].sqrMagnitude < minThrowVelocitySqr) {
                        // Occasionally weapons get stopped in mid-air, pretty sure this will fix that, and slightly increases the time it takes for weapons to stop on the ground
                        // This requires the velocity Y sign to change before the weapon can stop, however this means that timeBelowMinThrowVelocityThreshold could become very large
                        // So to avoid that with ensure that that variable is reset whenever the sign changes, allowing it to begin counting from 0 again tocheck
                        var currentVelocityYSign = Mathf.Sign(velocity.y);
                        if (thrownYVelocityChecks < 3 && previousVelocityYSign != currentVelocityYSign) {
                            timeBelowMinThrowVelocityThreshold = 0;
                            thrownYVelocityChecks++;
                        }
                        previousVelocityYSign = currentVelocityYSign;
                        timeBelowMinThrowVelocityThreshold += Time.deltaTime;
                        if (timeBelowMinThrowVelocityThreshold >= TimeUnderThresholdUntilStopThrow) {
                            doThrowStop = true;
                        }
                    }
                    else {
                        // Any fast sample restarts the 0.3 s count.
                        timeBelowMinThrowVelocityThreshold = 0;
                    }
                }
                else {
                    // A thrown weapon without a rigidbody ends its throw as soon as the first 0.5
                    // s have passed.
                    doThrowStop = true;
                }
            }
            if (doThrowStop) {
                StopThrow(hasRigidbody);
            }
        }
        // After a weapon has been held (noCollideTime can be 0 if weapon hasn't been held)
        else if (!held && noCollideTime > 0) {
            // Counts down only while the weapon is loose and not thrown; any throw sets it to
            // zero.
            noCollideTime -= Time.deltaTime;
            // If noCollideTime reaches 0, change layer to collidable unused layer so that weapon be possibly picked up again
            if (noCollideTime < 0d) {
                // Kinematic or jointed weapons return to UnusedWeaponCollidableLayer and others to
                // UnusedWeaponLayer. The weapon then stops receiving physics updates until it is
                // dropped or thrown again.
                var shouldBeKinematic = useFixedJoint;
                if (hasRigidbody) {
                    var isKinematic = thisRigidbody.isKinematic;
                    shouldBeKinematic |= isKinematic;
                    if (thisRigidbody) {
                        thisRigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
                    }
                }
                SetLayerRecursive(shouldBeKinematic ? LayerManager.UnusedWeaponCollidableLayer : LayerManager.UnusedWeaponLayer);
                if (doingFixedUpdate) {
                    VoxelWeaponManager.RemoveWeaponForPhysicsUpdate(this);
                    doingFixedUpdate = false;
                }
            }
        }
        else if (timeAlive < 5f) {
            // During the first 5 s of life a moving body uses ContinuousDynamic so that fast
            // motion does not pass through colliders; kinematic bodies stay Discrete.
            if (thisRigidbody) {
                if (thisRigidbody.isKinematic) {
                    thisRigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
                }
                else {
                    thisRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
                }
            }
        }
        else if (oldTimeAlive < 5f && thisRigidbody) {
            // Runs once, on the step where timeAlive crosses 5 s.
            thisRigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
        }
    }
    
    /// <summary>
    /// Returns a thrown weapon to rest: idle layer, no throw sound or hit force, voxel parts and
    /// child collision off, Discrete collision, and no more physics updates. A kinematic body, such
    /// as one pinned by a stick-in, goes to UnusedWeaponCollidableLayer.
    /// </summary>
    private void StopThrow(bool hasRigidbody = true) {
        var isKinematic = hasRigidbody && thisRigidbody && thisRigidbody.isKinematic;
        SetLayerRecursive(isKinematic ? LayerManager.UnusedWeaponCollidableLayer : LayerManager.UnusedWeaponLayer);
        StopThrowSound();
        thrown = false;
        thrownViaForce = false;
        timeBelowMinThrowVelocityThreshold = 0;
        if (voxelWeapons != null) {
            for (int i = 0, len = voxelWeapons.Length; i < len; i++) {
                if (voxelWeapons[i]) {
                    voxelWeapons[i].enabled = false;
                }
            }
        } 
        currentHitForce = 0f;
        SetChildCollision(false);
        if (hasRigidbody && thisRigidbody) {
            thisRigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
        }
        if (doingFixedUpdate) {
            VoxelWeaponManager.RemoveWeaponForPhysicsUpdate(this);
            doingFixedUpdate = false;
        }
    }

    /// <summary>
    /// Adds a FixedJoint with a break force of 20, but only when the object has no Joint yet.
    /// Passing false only clears the flag; PickUp is what destroys the joint.
    /// </summary>
    public void SetFixedJoint(bool fixedJoint) {
        useFixedJoint = fixedJoint;
        if (useFixedJoint && !GetComponent<Joint>()) {
            var fj = gameObject.AddComponent<FixedJoint>();
            fj.breakForce = 20f;
        }
    }

    /// <summary>
    /// Makes the body kinematic until pickup. Collision detection drops from ContinuousDynamic to
    /// Discrete first, because Unity kinematic bodies support only Discrete or
    /// ContinuousSpeculative.
    /// </summary>
    public void SetKinematicBeforePickup(bool doKinematic) {
        rigidbodyKinematicBeforePickup = doKinematic;
        // If doKinematic == false, rigidbody.isKinematic will already be setup if the weapon has been picked up once before
        if (rigidbodyKinematicBeforePickup) {
            var rbody = GetComponent<Rigidbody>();
            if (rbody) {
                if (rbody.collisionDetectionMode == CollisionDetectionMode.ContinuousDynamic) {
                    rbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
                }
                rbody.isKinematic = true;
                if (hasJALVIRIOSyncRigidbody) {
                    jalvirioSyncRigidbody.desiredKinematic = true;
                }
            }
        }
    }

    
    /// <summary>
    /// Freezes every axis of the rigidbody; PickUp removes the constraints.
    /// </summary>
    public void FreezePositionAndRotation() {
        freezePositionAndRotation = true;
        var rbody = GetComponent<Rigidbody>();
        if (rbody) {
            rbody.constraints = RigidbodyConstraints.FreezeAll;
        }
    }
    
    /// <summary>
    /// Static bodies become kinematic with Discrete collision. Non-static ones get
    /// ContinuousSpeculative and become non-kinematic. The sync component is told the same
    /// kinematic state.
    /// </summary>
    public void SetStatic(bool doStatic) {
        var rbody = GetComponent<Rigidbody>();
        if (rbody) {
            if (doStatic) {
                rbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
            }
            else {
                rbody.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
            }
            rbody.isKinematic = doStatic;
            if (hasJALVIRIOSyncRigidbody) {
                jalvirioSyncRigidbody.desiredKinematic = doStatic;
            }
        }
    }

    /// <summary>
    /// Coroutine started by OnEnable. Every 1 to 2 s it removes enemyHits entries older than 0.1 s;
    /// the offset is random per weapon, which spreads weapons across different frames. The index
    /// steps back after each removal so no entry is skipped. The loop ends once the component is
    /// disabled.
    /// </summary>
    protected virtual IEnumerator CheckEnemyHitTimings() {
        var r = Random.Range(0f, 1f);
        var wfs = new WaitForSeconds(1f + r);
        while(enabled) {
            yield return wfs;
            for (int i = 0, len = enemyHits.Count; i < len; i++) {
                if (Time.time - enemyHits[i].hitTime > 0.1f) {
                    enemyHits.RemoveAt(i);
                    i--;
                    len = enemyHits.Count;
                }
            }
        }
    }

	/// <summary>
	/// Puts the weapon into the held state for a player or an enemy: ends any throw, releases
	/// joints, constraints and stick-ins, picks the hand hold, sets ownership flags and effects,
	/// reparents it, and switches the body and layer to held settings. wasLastHeldByThisPlayer ends
	/// up true only for the local player.
	/// </summary>
	public override void PickUp(IEnemyTarget characterPickingUp, Transform newParent, WeaponAttack weaponAttack, bool removeRigidbody, bool rightHand = false) {
        mustBePickedUpByEnemyFirst = false;
        if (thrown) {
            StopThrow(true);
        }
        if (useFixedJoint) {
            var fj = gameObject.GetComponent<FixedJoint>();
            if (fj) {
                Destroy(fj);
            }
            useFixedJoint = false;
        }
        if (freezePositionAndRotation) {
            if (thisRigidbody) {
                thisRigidbody.constraints = RigidbodyConstraints.None;
            }
        }
        isStuckInWorld = false;
        isInShop = false;
        if (enemyStickTo) {
            enemyStickTo.Disable();
        }
        // heldByPlayer is read only after this assignment.
        characterHolding = characterPickingUp;
        // The local player uses the combat hold for the left or right hand, and the first pickup
        // of this weapon counts toward the level's weapons-used stat.
        if (characterPickingUp == CharacterManager.player) {
            SetHandHold(true, false, rightHand);
            if (!hasBeenHeldByPlayer) {
                StatsManager.CurrentLevelWeaponsUsed++;
            }
            hasBeenHeldByPlayer = true;
            wasLastHeldByThisPlayer = true;
        }
        else if (characterPickingUp.IsAPlayer()) {
            // This will just set non combat holds which is what we want if, for example, the coop player picks it up and throws it with us
            // Rotations are wrong though, for some reason
            SetHandHold(true, false, !isShield);
            wasLastHeldByThisPlayer = false;
        }
        else {
            wasLastHeldByThisPlayer = false;
        }
        // No pickup sound while a level is loading, or in Beneath before the fade into the level
        // has started.
        if (!GameManager.LoadingNewLevel && !NetSceneManager.BeginningLevel) {
            if (!GameManager.IsBeneath || ModuleLevelGenerator.StartedFadingIntoLevel) {
                PlayPickupSound();
            }
        }
        if (heldByPlayer) {
            wasLastHeldByPlayer = true;
            if (hasWeaponEffect && weaponEffect) {
                weaponEffect.PlayerPickUp();
            }
        }
        else {
            wasLastHeldByPlayer = false;
            if (hasWeaponEffect && weaponEffect) {
                weaponEffect.EnemyPickUp();
            }
        }
        claimed = true;
        if (navMeshObstacle) {
            navMeshObstacle.enabled = false;
        }
        if (rvoObstacle) {
            rvoObstacle.enabled = false;
        }
        this.weaponAttack = weaponAttack;
        if (impactEffects) {
            impactEffects.enabled = false;
        }
        held = true;
        hasBeenHeld = true;
        transform.SetParent(newParent);
        // The rigidbody is destroyed only if both the weapon and the caller allow it; Drop and the
        // throw methods rebuild it from the cached mass.
        if (destroyRigidbodyOnPickup && removeRigidbody) {
            if (thisRigidbody) {
                Destroy(thisRigidbody);
            }
        }
        else  if (thisRigidbody) {
            // A kept body loses gravity. Player-held bodies follow kinematicWhenHeld and
            // enemy-held ones are kinematic, and the sync component is given the same desired
            // state.
            thisRigidbody.useGravity = false;
            if (heldByPlayer) {
                thisRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative; // Some weapons should move until contacting objects, like sickle attached to shield, Mostly for momentary weapons like shields
                thisRigidbody.isKinematic = kinematicWhenHeld;
                if (hasJALVIRIOSyncRigidbody && jalvirioSyncRigidbody) {
                    jalvirioSyncRigidbody.desiredKinematic = kinematicWhenHeld;
                }
            }
            else {
                thisRigidbody.isKinematic = true;
                if (hasJALVIRIOSyncRigidbody && jalvirioSyncRigidbody) {
                    jalvirioSyncRigidbody.desiredKinematic = true;
                }
            }
        }
        // Cancels any pending no-collide countdown from an earlier Drop.
        noCollideTime = 0;
        SetLayerRecursive(LayerManager.HeldWeaponLayer);
        if (voxelWeapons != null) {
            for (int i = 0, len = voxelWeapons.Length; i < len; i++) {
                if (voxelWeapons[i]) {
                    voxelWeapons[i].enabled = true;
                }
            }
        }
        // Body syncing is paused while the weapon is held; Drop and the throw methods turn it back
        // on.
        if (hasJALVIRIOSyncRigidbody && jalvirioSyncRigidbody) {
            jalvirioSyncRigidbody.isActive = false;
        }
    }

    /// <summary>
    /// Sets held without any of PickUp's side effects; hasBeenHeld is never cleared here.
    /// </summary>
    public void SetHeld(bool setHeld) {
        held = setHeld;
        if (setHeld) {
            hasBeenHeld = true;
        }
    }
    
    /// <summary>
    /// Releases the weapon as a loose body: clears the holder links and keeps it on
    /// UnusedWeaponNoCollideLayer for 5 s, after which PhysicsUpdate restores a pickable layer. It
    /// also registers for physics updates, rebuilds the rigidbody if pickup removed it, and
    /// unparents the weapon in place. With takeTempOwnership, TakeTemporaryOwnership(false) is
    /// called on the sync component.
    /// </summary>
    public override void Drop(bool takeTempOwnership = true) {
        weaponAttack = null;
        characterHolding = null;
        claimed = false;
        StopWooshSound();
        StopThrowSound();
        if (impactEffects) {
            impactEffects.enabled = true;
        }
        // EnemyPickup sound stops the weapon effect, I want them to persist for when they have it back
        // This is because breakable weapons are always being dropped and picked up for skill realignment damage
        // I couldn't think of a way to track Drop() calls and avoid playing pickup effects, so this is an alternative
        if (hasWeaponEffect && weaponEffect) {
            weaponEffect.Drop();
        }
        held = false;
        SetLayerRecursive(LayerManager.UnusedWeaponNoCollideLayer);
        noCollideTime = 5f;
        if (!doingFixedUpdate) {
            VoxelWeaponManager.AddWeaponForPhysicsUpdate(this);
            doingFixedUpdate = true;
        }
        if (thisRigidbody == null) {
            thisRigidbody = gameObject.AddComponent<Rigidbody>();
            thisRigidbody.mass = mass;
            thisRigidbody.interpolation = RigidbodyInterpolation.Interpolate;
            VoxelWeaponManager.AddWeaponForInterpolationCheck(this, 5f);
        }
        if (hasJALVIRIOSyncRigidbody && jalvirioSyncRigidbody) {
            jalvirioSyncRigidbody.mRb = thisRigidbody;
            if (takeTempOwnership) {
                jalvirioSyncRigidbody.TakeTemporaryOwnership(false);
            }
            jalvirioSyncRigidbody.desiredKinematic = false;
        }
        if (thisRigidbody) {
            // Velocity is cleared, so a dropped weapon falls from rest, using ContinuousDynamic
            // while it moves.
            thisRigidbody.velocity = default;
            thisRigidbody.useGravity = true;
            thisRigidbody.isKinematic = false;
            thisRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        }
        transform.SetParent(null, true);
        if (voxelWeapons != null) {
            for (int i = 0, len = voxelWeapons.Length; i < len; i++) {
                if (voxelWeapons[i]) {
                    voxelWeapons[i].enabled = false;
                }
            }
        }
        if (hasJALVIRIOSyncRigidbody && jalvirioSyncRigidbody) {
            jalvirioSyncRigidbody.isActive = true;
        }
    }

    /// <summary>
    /// Attaches the weapon to another transform as an inert prop: not held, impact effects off,
    /// DefaultLayer, and no no-collide countdown. StabInto uses this to leave the weapon inside a
    /// body part. The rigidbody is destroyed only when destroyRigidbodyOnPickup is set.
    /// </summary>
    public override void Reparent(Transform newParent) {
        weaponAttack = null;
        held = false;
        if (impactEffects) {
            impactEffects.enabled = false;
        }
        if (destroyRigidbodyOnPickup) {
            Destroy(thisRigidbody);
        }
        SetLayerRecursive(LayerManager.DefaultLayer);
        noCollideTime = 0;
        transform.SetParent(newParent);
    }

    /// <summary>
    /// Makes sure a client sends at most one break request to the host.
    /// </summary>
    protected bool hasSendBreakPacket;
    
    /// <summary>
    /// Time and height of the previous collision during a throw, used by the bounce damping in
    /// OnCollisionEnter; -1 means nothing is recorded yet.
    /// </summary>
    private float previousThrowCollideTime = -1f;
    private float previousThrowCollideY;
    private const float MinVelMagSqrForBreakCheck = 2.25f; // 2.25 because we check square magnitude
    /// <summary>
    /// StabInto moves the weapon to sit 0.2 from the hit point; the second constant is the
    /// squared-distance threshold that triggers the move.
    /// </summary>
    protected const float MinDistanceForFixPosition = 0.2f;
    protected const float MinDistanceForFixPositionSqr = 0.2f;

    /// <summary>
    /// Launches a held weapon from throwPosition: enters the thrown state and the attack layer,
    /// rebuilds a rigidbody if needed, sets the velocity from force and mass, adds a per-kind
    /// offset and an optional camera-relative rotation, adds random spin, and turns on hit force.
    /// On multiplayer clients it also adds a NetPhysicsOwnTrigger.
    /// </summary>
    public override void Throw(Vector3 force, float damageMultiplier, Vector3 throwPosition) {
        held = false;
        thrown = true;
        thrownYVelocityChecks = 0;
        thrownViaForce = false;
        if (!doingFixedUpdate) {
            VoxelWeaponManager.AddWeaponForPhysicsUpdate(this);
            doingFixedUpdate = true;
        }
        // Restarts the bounce damping in OnCollisionEnter for this throw.
        previousThrowCollideTime = -1f;
        
        PlayThrowSound();
        if (GameManager.IsArena) {
            PTTRMusicManager.IncrementMusicAction(2f);
        }
        
		noCollideTime = 0;
        // Player-held weapons fly on PlayerWeaponLayer and others on EnemyWeaponLayer;
        // heldByPlayer is read here, before characterHolding is cleared below.
        SetLayerRecursive(heldByPlayer ? LayerManager.PlayerWeaponLayer : LayerManager.EnemyWeaponLayer);
        weaponAttack = null;
        characterHolding = null;
        claimed = false;
        if (impactEffects) {
            impactEffects.enabled = true;
        }
        if (hasWeaponEffect) {
            weaponEffect.Throw();
        }
        throwTime = Time.time;
        transform.SetParent(null);
        transform.position = throwPosition;
        if (thisRigidbody == null) {
            thisRigidbody = gameObject.AddComponent<Rigidbody>();
            thisRigidbody.mass = mass;
        }
        if (hasJALVIRIOSyncRigidbody) {
            jalvirioSyncRigidbody.mRb = thisRigidbody;
            jalvirioSyncRigidbody.TakeTemporaryOwnership(true);
            jalvirioSyncRigidbody.desiredKinematic = false;
        }
        thisRigidbody.useGravity = true;
        thisRigidbody.isKinematic = false;
        thisRigidbody.interpolation = RigidbodyInterpolation.Interpolate;
        VoxelWeaponManager.AddWeaponForInterpolationCheck(this, 10f);
        thisRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        if (NetworkManager.IsMultiplayerAndNotHost) {
            gameObject.AddComponent<NetPhysicsOwnTrigger>().Setup(1.5f, 6f, 4f, 5f);
        }
        // The force acts as momentum: velocity = force / max(0.8, mass). A force of 10 gives 12.5
        // m/s at mass 0.5 and 5 m/s at mass 2. Both buffer slots start with this velocity, so
        // early collisions see the launch direction.
        var newForce = force / Mathf.Max(MinThrowMass, thisRigidbody.mass);
        thisRigidbody.velocity = newForce;
        lastKnownThrowVelocities[0] = newForce;
        lastKnownThrowVelocities[1] = newForce;
        if (doExtraRigidbodyForThrow && extraRigidbodyForThrow) {
            extraRigidbodyForThrow.velocity = newForce;
        }
        // Offsets go through the main player's TransformVector, so they follow the player's
        // rotation and scale.
        Vector3 throwOffset = cameraRelativePositionOffsetOnThrow;
        if (isShield) {
            throwOffset.x += ShieldThrowOffset.x;
            throwOffset.y += ShieldThrowOffset.y;
            throwOffset.z += ShieldThrowOffset.z;
        }
        else if (IsGun()) {
            throwOffset.x += GunThrowOffset.x;
            throwOffset.y += GunThrowOffset.y;
            throwOffset.z += GunThrowOffset.z;
        }
        else {
            throwOffset.x += WeaponThrowOffset.x;
            throwOffset.y += WeaponThrowOffset.y;
            throwOffset.z += WeaponThrowOffset.z;
        }
        transform.position += EntityManager.MainPlayerTransform.TransformVector(throwOffset);
        if (setToCameraRelativeRotationOnThrow) {
            transform.rotation = Quaternion.LookRotation(CameraManager.MainCameraTransform().TransformDirection(cameraRelativeForwardDirectionOnThrow), CameraManager.MainCameraTransform().TransformDirection(cameraRelativeUpDirectionOnThrow));
        }
        // One random value interpolates all three axes, and TransformVector then maps the spin
        // onto the weapon's own axes in world space.
        Vector3 r = Vector3.Lerp(randomTorqueOnThrowMin,randomTorqueOnThrowMax,Random.value);
        thisRigidbody.angularVelocity = transform.TransformVector(r);
        // A positive hitForce turns on child collision for the flight; StopThrow turns it off
        // again.
        currentHitForce = hitForce;
        SetChildCollision(currentHitForce > 0);
        if (hasJALVIRIOSyncRigidbody) {
            jalvirioSyncRigidbody.isActive = true;
        }
	}

    /// <summary>
    /// Repeats on this peer a throw made on another peer. It does the same thrown-state bookkeeping
    /// as Throw, but the pose comes from the message and no temporary ownership is taken.
    /// </summary>
    public override void ThrowFromOther(Vector3 position, Quaternion rotation, Vector3 velocity, Vector3 angularVelocity) {
        held = false;
        thrown = true;
        thrownYVelocityChecks = 0;
        thrownViaForce = false;
        if (!doingFixedUpdate) {
            VoxelWeaponManager.AddWeaponForPhysicsUpdate(this);
            doingFixedUpdate = true;
        }
        previousThrowCollideTime = -1f;
        noCollideTime = 0;
        weaponAttack = null;
        characterHolding = null;
        claimed = false;
        // The state flags above are already cleared when this early exit is taken.
        if (transform == null) {
            return;
        }
        PlayThrowSound();
        SetLayerRecursive(heldByPlayer ? LayerManager.PlayerWeaponLayer : LayerManager.EnemyWeaponLayer);
        if (impactEffects) {
            impactEffects.enabled = true;
        }
        if (hasWeaponEffect) {
            weaponEffect.Throw();
        }
        throwTime = Time.time;
        transform.SetParent(null);
        if (thisRigidbody == null) {
            thisRigidbody = gameObject.AddComponent<Rigidbody>();
            thisRigidbody.mass = mass;
        }
        if (hasJALVIRIOSyncRigidbody) {
            jalvirioSyncRigidbody.mRb = thisRigidbody;
            jalvirioSyncRigidbody.desiredKinematic = false;
        }
        thisRigidbody.useGravity = true;
        thisRigidbody.interpolation = RigidbodyInterpolation.Interpolate;
        VoxelWeaponManager.AddWeaponForInterpolationCheck(this, 5f);
        thisRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        transform.position = position;
        transform.rotation = rotation;
        currentHitForce = hitForce;
        SetChildCollision(currentHitForce > 0);
        if (hasJALVIRIOSyncRigidbody) {
            jalvirioSyncRigidbody.isActive = true;
        }
    }
    
    /// <summary>
    /// Turns a loose weapon pushed by a force into a thrown one without setting its velocity: the
    /// buffer and any extra rigidbody take the velocity the body already has. Held, stored or
    /// already force-thrown weapons are skipped, so repeated pushes do not restart the throw.
    /// Force-thrown hits do half damage in HitSimple.
    /// </summary>
    public override void ThrowStyleForceDamage(float damageMultiplier, float hitForceMultiplier, bool playerInitiated) {
        if (held || isStaticNonWeapon || thrownViaForce) {
            return;
        }
        thrown = true;
        thrownYVelocityChecks = 0;
        thrownViaForce = true;
        for (int i = 0, len = voxelWeapons.Length; i < len; i++) {
            voxelWeapons[i].enabled = true;
        }
        // playerInitiated marks the weapon as last held by a player, which OnCollisionEnter
        // requires and the damage checks in the hit methods accept.
        if (playerInitiated) {
            wasLastHeldByPlayer = true;
        }
        if (!doingFixedUpdate) {
            VoxelWeaponManager.AddWeaponForPhysicsUpdate(this);
            doingFixedUpdate = true;
        }
        previousThrowCollideTime = -1f;
        noCollideTime = 0;
        SetLayerRecursive(playerInitiated ? LayerManager.PlayerWeaponLayer : LayerManager.EnemyWeaponLayer);
        weaponAttack = null;
        if (impactEffects) {
            impactEffects.enabled = true;
        }
        if (hasWeaponEffect) {
            weaponEffect.Throw();
        }
        throwTime = Time.time;
        transform.SetParent(null);
        if (thisRigidbody == null) {
            thisRigidbody = gameObject.AddComponent<Rigidbody>();
            thisRigidbody.mass = mass;
        }
        if (hasJALVIRIOSyncRigidbody) {
            jalvirioSyncRigidbody.mRb = thisRigidbody;
            jalvirioSyncRigidbody.TakeTemporaryOwnership(true);
            jalvirioSyncRigidbody.isActive = true;
            jalvirioSyncRigidbody.desiredKinematic = false;
        }
        thisRigidbody.useGravity = true;
        thisRigidbody.isKinematic = false;
        thisRigidbody.interpolation = RigidbodyInterpolation.Interpolate;
        VoxelWeaponManager.AddWeaponForInterpolationCheck(this, 5f);
        thisRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        var velocity = thisRigidbody.velocity;
        lastKnownThrowVelocities[0] = velocity;
        lastKnownThrowVelocities[1] = velocity;
        if (doExtraRigidbodyForThrow && extraRigidbodyForThrow) {
            extraRigidbodyForThrow.velocity = velocity;
        }
        // Hit force scales with the push strength; zero turns child collision off.
        currentHitForce = hitForce * hitForceMultiplier;
        SetChildCollision(currentHitForce > 0);
    }

    public override void AddTorque(Vector3 torque) {
        thisRigidbody.AddTorque(torque);
    }

	/// <summary>
	/// Strips the weapon behaviour but leaves the GameObject in the scene. It stops sounds, moves
	/// the object to EnvironmentOnlyLayer or DefaultLayer, removes WeaponChild components and
	/// destroys the voxel weapon objects. On single player or host it also removes this component.
	/// </summary>
	public override void DestroyWeapon(bool environmentOnlyCollision = false) {
        StopWooshSound();
        StopThrowSound();
        SetLayerRecursive(environmentOnlyCollision ? LayerManager.EnvironmentOnlyLayer : LayerManager.DefaultLayer);
        WeaponChild[] wChildren = GetComponentsInChildren<WeaponChild>();
        for (int i = 0, len = wChildren.Length; i < len; i++) {
            if (wChildren[i]) {
                Destroy(wChildren[i]);
            }
        }
        if (voxelWeapons != null)
        {
            for (int i = 0, len = voxelWeapons.Length; i < len; i ++)
            {
                if (voxelWeapons[i]) {
                    Destroy(voxelWeapons[i].gameObject);
                }
            }
        }
        if (NetworkManager.IsSinglePlayerOrHost) {
            Destroy(this);
        }
    }

    /// <summary>
    /// Unparents while keeping the world pose, chooses the hold, then restores the parent, which
    /// again keeps the world pose.
    /// </summary>
    public void ResetHandHold(bool combatHold, bool enemy, bool rightHand = false) {
        var op = transform.parent;
        transform.SetParent(null, true);
        SetHandHold(combatHold, enemy, rightHand);
        transform.SetParent(op);
    }

    /// <summary>
    /// Chooses the hold transform and cached rotation inverse that SetHandHoldPosition uses. Player
    /// combat holds use handHold, with the two-handed right rotation when rightHand is set. Enemy
    /// combat holds use handHoldEnemy or handHoldEnemyRight. Non-combat holds ignore the enemy flag
    /// and pick the left or right non-combat hold.
    /// </summary>
    public void SetHandHold(bool combatHold, bool enemy, bool rightHand = false) {
        if (combatHold) {
            useHandHold = enemy ? (rightHand ? handHoldEnemyRight : handHoldEnemy) : handHold;
            if (!enemy) {
                if (!rightHand) {
                    useHandHoldLocalRotationInverse = handHoldLocalRotationInverse;
                }
                else {
                    useHandHoldLocalRotationInverse = handHoldRightTwoLocalRotationInverse;
                }
            }
            else {
                if (!rightHand) {
                    useHandHoldLocalRotationInverse = handHoldEnemyLocalRotationInverse;
                }
                else {
                    useHandHoldLocalRotationInverse = handHoldEnemyRightLocalRotationInverse;
                }
            }
        }
        else {
            if (!rightHand) {
                useHandHold = handHoldNonCombat;
                useHandHoldLocalRotationInverse = handHoldNonCombatLocalRotationInverse;
            }
            else {
                useHandHold = handHoldNonCombatRight;
                useHandHoldLocalRotationInverse = handHoldNonCombatRightLocalRotationInverse;
            }
        }
    }

    /// <summary>
    /// Places the weapon so that the selected hold sits at position, facing forward and up. The
    /// rotation is set first, so useHandHold.position already reflects it when the hold-to-root
    /// offset is measured; the root is then shifted by that offset. Example: if the hold ends 0.1
    /// above the root, the root goes 0.1 below position.
    /// </summary>
    public override void SetHandHoldPosition(Vector3 position, Vector3 forward, Vector3 up) {
        transform.rotation = Quaternion.LookRotation(forward, up) * useHandHoldLocalRotationInverse;
        var localPos = useHandHold.position;
        var myPos = transform.position;
        position.x -= localPos.x - myPos.x;
        position.y -= localPos.y - myPos.y;
        position.z -= localPos.z - myPos.z;
        transform.position = position;
    }

    /// <summary>
    /// Player attack start: records the time that OnCollisionEnter measures its 0.12 s grace from,
    /// fires the effect and optional attack sound, moves to the attack layer, and turns on hit
    /// force.
    /// </summary>
    public override void StartAttacking() {
        isAttacking = true;
        startAttackTime = Time.time;
        if (hasWeaponEffect) {
            weaponEffect.Attack();
        }
        if (playHitSoundOnAttack && transform) {
            PlayHitSound(transform.position, false);
        }
        SetLayerRecursive(heldByPlayer ? LayerManager.PlayerWeaponLayer : LayerManager.EnemyWeaponLayer);
        currentHitForce = hitForce;
        SetChildCollision(currentHitForce > 0);
    }

    /// <summary>
    /// Enemy version of StartAttacking: same effects, layer and hit force, but isAttacking and
    /// startAttackTime are left unchanged.
    /// </summary>
    public override void StartAttackingEnemy() {
        if (hasWeaponEffect && weaponEffect) {
            weaponEffect.Attack();
        }
        if (playHitSoundOnAttack && transform) {
            PlayHitSound(transform.position, false);
        }
        SetLayerRecursive(heldByPlayer ? LayerManager.PlayerWeaponLayer : LayerManager.EnemyWeaponLayer);
        currentHitForce = hitForce;
        SetChildCollision(currentHitForce > 0);
    }

    /// <summary>
    /// Ends hit force and child collision. The held layer comes back only if the weapon is still
    /// held, and the woosh sound stops only for non-player holders.
    /// </summary>
    public override void StopAttacking() {
        isAttacking = false;
        if (!heldByPlayer) {
            StopWooshSound();
        }
        if (held) {
            SetLayerRecursive(LayerManager.HeldWeaponLayer);
        }
        currentHitForce = 0f;
        SetChildCollision(false);
    }
    
    /// <summary>
    /// Tries to pin a thrown weapon into static geometry at a contact point. It gives up if an
    /// external stick-in point is nearer the contact than every own stick-in point. Otherwise, for
    /// up to 10 rounds, it tests whether some stickInPoint lies behind the surface while every
    /// external point lies in front; on success it moves the weapon, makes it kinematic and marks
    /// it stuck. Returns whether it stuck. The Debug.DrawLine calls only draw debug markers.
    /// </summary>
    private bool AttemptToStickIntoPoint(Vector3 point, Vector3 normal, Vector3 velocityDirection) {
    
        const int maxIterations = 10;
        
        bool success = false;

        var originalPos = transform.position;

        var posIncrement = 0.02f;

        // The plane passes through the contact along the surface normal. Plane.GetSide is true on
        // the normal's side, so a point for which it returns false lies behind the surface.
        Plane planeAlongVelocity = new Plane(normal, point);

        int len = stickInPoints.Length;
        int externalLen = externalStickInPoints.Length;

        // Squared distance from the contact to the nearest stickInPoint. With no stickInPoints it
        // stays infinite, and any external point then makes the attempt fail.
        float closestStickInPoint = Mathf.Infinity;
        for (int i = 0; i < len; i++) {
            var distSqr = PrideTor.DistanceSqr(stickInPoints[i].position, point);
            if (distSqr < closestStickInPoint) {
                closestStickInPoint = distSqr;
            }
        }
        for (int i = 0; i < externalLen; i++) {
            if (PrideTor.DistanceSqr(externalStickInPoints[i].position, point) < closestStickInPoint) {
                return false;
            }
        }
        
        Vector3 posIncAccum = default;
        Vector3 posIncAccumMove = default;

        // scale only sizes the debug markers.
        float originalScale = 0.15f;
        float scale = originalScale;
        
        // If we are not intersecting the plane, then the stick in point is not actually stuck in the world
        // In order to increase the,chance of it intersecting the plane, we move it backwards and forwards along the velocity of it's initial hit
        // until it is intersecting the plane
        for (int i = 0; i < maxIterations; i++) {

            bool foundPositiveSide = false;
            bool lastSideWasNegative = true;

            for (int j = 0; j < len; j++) {
                if (!planeAlongVelocity.GetSide(stickInPoints[j].position)) {
                    foundPositiveSide = true;
                    break;
                }
            }
            
            for (int j = 0; j < externalLen; j++) {
                if (!planeAlongVelocity.GetSide(externalStickInPoints[j].position)) {
                    lastSideWasNegative = false;
                    break;
                }
            }
            
            // Success: the weapon moves by posIncAccumMove through both MovePosition and
            // transform.position, its motion is zeroed, and it becomes kinematic on
            // UnusedWeaponCollidableLayer. Collision detection is set to Discrete before
            // isKinematic, because kinematic bodies support only Discrete or
            // ContinuousSpeculative.
            if (foundPositiveSide && lastSideWasNegative) {
                var pos = transform.position + posIncAccumMove;
                thisRigidbody.MovePosition(pos);
                transform.position = pos;
                thisRigidbody.velocity = PrideTor.Vector3Zero;
                thisRigidbody.angularVelocity = PrideTor.Vector3Zero;
                thisRigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
                thisRigidbody.isKinematic = true;
                if (hasJALVIRIOSyncRigidbody) {
                    jalvirioSyncRigidbody.desiredKinematic = true;
                }
                SetLayerRecursive(LayerManager.UnusedWeaponCollidableLayer);
                
                isStuckInWorld = true;

                // If this weapon damaged an enemy within the last 0.2 s, enemyStickTo checks a ray
                // against that enemy. Hit runs the same check the other way round, so the pairing
                // works whichever event comes second.
                if (enemyStickTo && mostRecentlyHitEnemy && Time.time - mostRecentEnemyHitTime < 0.2f) {
                    enemyStickTo.CheckRayWithEnemy(mostRecentlyHitEnemy);
                }

                stuckInWorldTime = Time.time;

                stuckOnFrame = Time.frameCount;

                success = true;

                Debug.DrawLine(point + posIncAccum + Vector3.up * -scale, point + posIncAccum + Vector3.up * scale, Color.yellow, 10f);
                Debug.DrawLine(point + posIncAccum + Vector3.forward * -scale, point + posIncAccum + Vector3.forward * scale, Color.yellow, 10f);
                Debug.DrawLine(point + posIncAccum + Vector3.right * -scale, point + posIncAccum + Vector3.right * scale, Color.yellow, 10f);

                Debug.DrawLine(point + posIncAccum, point + posIncAccum + normal * 0.5f, Color.magenta, 10f);
                break;
            }
            
            // While no external point is behind the surface, the test plane slides 0.02 back along
            // the velocity, as if the weapon had gone deeper, and the planned move grows by 0.024
            // forward; otherwise both step the other way. After 10 rounds the plane can have moved
            // at most 0.2 and the weapon's move 0.24, so the move is always a fifth larger than
            // the tested shift.
            if (lastSideWasNegative) {
                posIncAccum += velocityDirection * posIncrement;
                posIncAccumMove += velocityDirection * (posIncrement * 1.2f);
            }
            else {
                posIncAccum -= velocityDirection * posIncrement;
                posIncAccumMove -= velocityDirection * (posIncrement * 1.2f);
            }
            
            
            planeAlongVelocity.SetNormalAndPosition(normal, point - posIncAccum);
            
            scale -= 0.005f;
            Debug.DrawLine(point + posIncAccum + Vector3.up * -scale, point + posIncAccum + Vector3.up * scale, Color.yellow, 1f);
            Debug.DrawLine(point + posIncAccum + Vector3.forward * -scale, point + posIncAccum + Vector3.forward * scale, Color.yellow, 1f);
            Debug.DrawLine(point + posIncAccum + Vector3.right * -scale, point + posIncAccum + Vector3.right * scale, Color.yellow, 1f);

            Debug.DrawLine(point + posIncAccum, point + posIncAccum + normal * 0.5f, Color.blue, 1f);
        }

        // On failure the weapon keeps its position and its motion.
        if (!success) {
            transform.position = originalPos;
            Debug.DrawLine(point + Vector3.up * -scale, point + Vector3.up * scale, Color.yellow, 1f);
            Debug.DrawLine(point + Vector3.forward * -scale, point + Vector3.forward * scale, Color.yellow, 1f);
            Debug.DrawLine(point + Vector3.right * -scale, point + Vector3.right * scale, Color.yellow, 1f);
            Debug.DrawLine(point, point + normal * 0.5f, Color.red, 1f);
        }

        return success;
    }

    /// <summary>
    /// Applies durability loss unless cheats or unbreakable prevent it, and only once the hit or
    /// block count has reached its threshold. For the local player, wear is halved while charged,
    /// or scaled by the enchant multiplier, then scaled by the durability upgrade, the class's
    /// weapon-health reciprocal and the conservation items. Example: 10 wear, upgrade level 2
    /// (0.5), reciprocal 1, WeaponConservationII (0.5) gives 2.5. Returns true when wear was
    /// applied; callers consider sticking or breaking only then.
    /// </summary>
    public override bool DamageWeapon(float amount, bool wasBlocking = false) {
        bool setStatic = false;
        if (!CheatsManager.UnbreakableWeapons && !unbreakable) {
            if (wasBlocking ? blockCount >= numBlocksBeforeDamage : hitCount >= numHitsBeforeDamage) {
                if (heldByThisPlayer) {
                    if (chargeWeaponTime > 0f) {
                        amount *= 0.5f;
                    }
                    else if (enchantedWeapon) {
                        amount *= EnchantWeaponOwnDamageMultiplier;
                    }
                    amount *= WeaponDurabilityUpgradeAmounts[CharacterManager.player.durabilityUpgrade];
                    amount *= CharacterManager.player.playerClassObj.weaponHealthMultiplierRecip;
                    if (CharacterManager.player.HasItem(Beneath.Item.WeaponConservationII)) {
                        amount *= 0.5f;
                    }
                    else if (CharacterManager.player.HasItem(Beneath.Item.WeaponConservationI)) {
                        amount *= 0.67f;
                    }
                }
                SetHealth(health - amount);
                setStatic = true;
            }
        }

        return setStatic;
    }

    /// <summary>
    /// Leaves the weapon embedded in otherTransform: pulls it toward the hit point if it sits too
    /// far off, takes it out of the attacker's hands, then reparents it, or only its
    /// breakStickInChild piece, to the body part and strips its weapon behaviour.
    /// </summary>
    public override void StabInto(Transform otherTransform, Vector3 hitOffset, Vector3 normal, Vector3 hitPoint, Vector3 hitFromPoint) {
        // We do this here because if the position has been stored after a hit, and the extra offset amount is screwing up the position of the weapons, we need to get back the original
        // Because of this, JALVIRIOSyncRigidbody will actually set the weapon back to this position of the other client's game as soon as they stab, which makes it not visual on their end
        // So, if the offset amount is too large, we want to move the weapon back
        // Originally I was just checking for the range this made it, but after too much movement it causes the weapon to drop or not display for other players, so this just fixes that jank
        if (attemptToFixStabPosition) {
            // If the squared distance to the hit point is over 0.2 (distance about 0.45), the
            // weapon moves along the line to the hit point until it is 0.2 away: from 0.5 away it
            // moves 0.3 closer.
            var toHitPoint = hitPoint - transform.position;

            var dist = toHitPoint.sqrMagnitude; // we use the squared distance here, thus the change of the whole condition
            if (dist > MinDistanceForFixPositionSqr) {
                // since we moved it back, we actually need to get non-squared distance now, so we add the square root function
                var magnitude = Mathf.Sqrt(dist);
                var off = magnitude - MinDistanceForFixPosition;
                transform.position = transform.position + toHitPoint * (off / magnitude);
            }
        }

        bool isHeld = held;
        if (isHeld && weaponAttack) {
            if (isShield) {
                weaponAttack.DropShield(false);
            }
            else {
                weaponAttack.DropWeapon(false);
            }
        }

        if (breakStickInChild) { // Used by world's smallest sword, so that the broken piece actually gets stuck instead of the whole blade going into the monster
            // The child is kept aside, the weapon is unparented and broken with ignoreStickInChild
            // so the child stays attached, and only then does the child move onto the body.
            // Unity's Destroy takes effect at the end of the frame, so on single player or host
            // the child is already under otherTransform when the weapon object is destroyed.
            var stickChild = breakStickInChild;
            Reparent(null);
            Break(Vector3Zero, true, false, false);
            stickChild.SetParent(otherTransform);
            DestroyWeapon();
            if (!attemptToFixStabPosition) { // We just assume this is used in conjunction with `attemptToFixStabPosition` because with it the offset is not needed and actually would reintroduce floating
                stickChild.Translate(localOffsetOnStab, Space.Self);
            }
        } else {
            // Without a stick-in child, the whole weapon becomes an inert child of the body part.
            Reparent(otherTransform);
            DestroyWeapon();
        }
    }

    /// <summary>
    /// Damage path for an enemy hit that has no body part. A player hit counts only if this player
    /// last held the weapon, and only guns, held weapons or thrown weapons can hit at all. Returns
    /// true whenever those checks pass, even when HitEnemy turns the enemy down.
    /// </summary>
    public override bool HitSimple(Enemy enemy, float damageModifier, Vector3 point, Vector3 farPoint, Vector3 normal, Vector3 hitFromPoint, bool playerHitting) {
        bool hit = false;
        
        // wasLastHeldByThisPlayer && was hit;
        if (playerHitting && !wasLastHeldByThisPlayer) {
            return hit;
        }

        if (!isGun && !held && !thrown) {
            hit = false;
        }
        else {
            bool setStatic = false;
            bool stickIn = false;
            bool doDrop = false;
            StopWooshSound();
            StopThrowSound();
            // Captured before the damage, so that wear and the arena sting are skipped for enemies
            // that were already dead.
            bool alreadyDead = enemy.isDead;

            if (HitEnemy(enemy, null)) {
                mostRecentlyHitEnemy = enemy;
                mostRecentEnemyHitTime = Time.time;
                
                var holdingEnemy = characterHolding == null ? null : characterHolding.GetEnemy();
                var wasHeldByEnemy = holdingEnemy != null;
                var hardHit = playerHitting && (CharacterManager.player.HasItem( Beneath.Item.HardHitter) || LevelModifiers.IsModifierSet(LevelModifiers.Modifier.HardHitter));
                var hardHitterMultiplier = SuperhotMaterials.DoSuperhot ? 1.5f : SuperHotHardHitterForceMultiplier;

                // Base damage: the regular range for enemy holders; for throws, the throw range
                // times the enemy's thrownDamageMultiplier; otherwise the regular range, or the
                // BoomHands formula. Example: a throw range of 0.5 to 0.5 with a multiplier of 2
                // gives 1, halved to 0.5 when force-thrown.
                float damageAmount;
                if (wasHeldByEnemy) {
                    damageAmount = Random.Range(minDamage, maxDamage);
                }
                else if (thrown) {
                    damageAmount = Random.Range(minThrowDamage, maxThrowDamage) * enemy.thrownDamageMultiplier;
                }
                else {
                    if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.BoomHands)) {
                        // BoomHands damage is at least 1 and at least maxDamage. It is also at
                        // least the enemy's original health times 1.1 for enemies weak to power
                        // attacks, or times 0.25 for others.
                        damageAmount = Mathf.Max(1, enemy.originalHealth * (enemy.weakToPowerAttacks ? 1.1f : 0.25f), maxDamage);
                    }
                    else {
                        damageAmount = Random.Range(minDamage, maxDamage);
                    }
                }
                if (thrown && thrownViaForce) {
                    damageAmount *= 0.5f;
                }

                // Multipliers stack in this order: for players, the downed-enemy bonus, class
                // multiplier, damage upgrade and zone boost; for enemy holders, their attack
                // multiplier; then x2 when charged or else x3 when enchanted; then damageModifier.
                if (playerHitting) {
                    if (enemy.IsKnockedDown) {
                        damageAmount *= damageMultiplierForDownedEnemies;
                    }
                    damageAmount *= CharacterManager.player.playerClassObj.damageMultiplier;
                    damageAmount *= CharacterManager.player.DamageUpgradeMultiplier;
                    damageAmount *= CharacterManager.player.ZoneDamageBoostMultiplier;
                }
                if (wasHeldByEnemy) {
                    damageAmount *= holdingEnemy.attackDamageMultiplier;
                }
                if (chargeWeaponTime > 0f) {
                    damageAmount *= 2f;
                }
                else if (enchantedWeapon) {
                    damageAmount *= 3f;
                }
                
                damageAmount *= damageModifier; // Usually 1, but on certain attacks the weapon does more damage than it normally would

                // Player melee hits on living enemies wear the weapon, while guns never do; the
                // result decides whether the break check below runs.
                if (playerHitting && canDamage && !alreadyDead && !IsGun()) {
                    doDrop = DamageWeapon(weaponDamageAmountOnHit);
                }

                if (playerHitting && !enemy.isDead) {
                    CharacterManager.player.PlayerHitItemEvaluation(enemy);
                }

                if (isHammer && enemy.hammerDamageMultiplier != 1f) {
                    damageAmount *= enemy.hammerDamageMultiplier;
                }
                
                if (shock) {
                    enemy.Shock(2.3f);
                }

                if (thrown && enemyStickTo && isStuckInWorld && Time.time - stuckInWorldTime < 0.2f) {
                    enemyStickTo.CheckRayWithEnemy(enemy);
                }
                
                // Hard hits raise knockback to (knockbackForce + 150) times the multiplier: 50
                // becomes 300 with a multiplier of 1.5.
                var modifiedKnockbackForce = knockbackForce;
                if (hardHit) {
                    modifiedKnockbackForce = (knockbackForce + 150) * hardHitterMultiplier; // hardhitter + super hot stack
                }

                // Deal with real damage
                if (wasLastHeldByPlayer || IsGun() || CharacterManager.EnemiesKillEachother || enemy.LikesPlayer() || (characterHolding != null && characterHolding.GetEnemy().LikesPlayer())) {
                    // The attacker passed on is the holder, or the local player when nobody holds
                    // the weapon.
                    enemy.Damage(damageAmount, point, -normal, -normal * modifiedKnockbackForce, characterHolding == null ? CharacterManager.player : characterHolding, true);
                }

                if (!playHitSoundOnAttack && !isGun) {
                    PlayHitSound(point, false);
                    if (playerHitting && NetworkManager.IsMultiplayer) {
                        NetSendHitSound(point);
                    }
                    
                    if (!alreadyDead && playerHitting && GameManager.IsArena) {
                        Arena.ArenaSting(enemy.HealthPercentage);
                    }
                }

                // Knockdown roll: with knockdownChance 0.25, a roll of 0.2 knocks down because 0.2
                // - 0.25 <= 0. Enemies that cannot be knocked down are pushed instead when
                // knockbackIfCantKO is set.
                if (!enemy.IsDeadOrWillDie()) {
                    var knockdownChanceRand = Random.value;
                    // Player should always KO enemies with a hard hit
                    if (hardHit || knockdownChanceRand - knockdownChance <= 0) {
                        if (enemy.canBeKnockedDown) {
                            enemy.requiresKnockdown = true;
                        }
                        else if (knockbackIfCantKO) {
                            var knockbackAmount = hardHit ? actualKnockbackForce * hardHitterMultiplier : actualKnockbackForce;
                            
                            enemy.Knockback(-normal * knockbackAmount);
                        }
                    }
                }
                else {
                    // Kills made with an enemy-held weapon do not add power on death.
                    if (wasHeldByEnemy) {
                        enemy.addPowerOnDeath = false;
                    }
                }

                if (!stickIn) {
                    setStatic = true;
                }
                if (weaponAttack) {
                    if ((weaponAttack.isStabbing || weaponAttack.isSwinging || thrown) && replaceWithOnBreakRef != null && replaceWithOnBreakRef.RuntimeKeyIsValid()) {
                        setStatic = true;
                    }
                }

                // A break roll follows only when DamageWeapon applied wear and the weapon is
                // thrown or in the middle of a swing or stab; hitting a dead enemy cuts the chance
                // to a tenth.
                if ((doDrop && !stickIn) && setStatic) {
                    if (thrown || (weaponAttack && (weaponAttack.isSwinging || weaponAttack.isStabbing))) { // Check for break when swing or stab hit, or thrown
                        CheckForBreak(-normal * 7f, false, alreadyDead ? 0.1f : 1f, false, false, false);
                    }
                }
                // hitCount advances after the wear check, so it counts earlier hits only; see
                // numHitsBeforeDamage.
                if (playerHitting) {
                    hitCount++;
                }
            }
            hit = true;
        }

        return hit;
    }

    /// <summary>
    /// Full damage path for a hit on an enemy body part, shared by melee, throws and guns. It
    /// computes damage as HitSimple does, applies wear, hits the part, spawns wounds and impact
    /// effects, rolls knockdown or explosion, and may stick the weapon in or break it. outKOForce
    /// returns the knockback vector, or zero when no enemy is hit.
    /// </summary>
    public override bool Hit(Bodypart bodyPart, Vector3 point, Vector3 farPoint, Vector3 normal, Vector3 hitFromPoint, bool playerHitting, VoxelWeapon voxelWeapon, bool hasBlood, float damageMultiplier, out Vector3 outKOForce) {
        // Don't know why I need to make this visual outside of whether we don't get return true, but we do it here so we can't return early
        outKOForce = new Vector3(0f, 0f, 0f);

        bool hit = false;

        // wasLastHeldByThisPlayer && was hit;
        if (playerHitting && !wasLastHeldByThisPlayer) {
            return hit;
        }

        if (!isGun && !held && !thrown) {
            hit = false;
        }
        else {
            bool setStatic = false;
            bool stickIn = false;
            bool doDrop = false;
            StopWooshSound();
            StopThrowSound();
            bool alreadyDead = bodyPart && bodyPart.enemy.isDead;
            if (bodyPart && HitEnemy(bodyPart.enemy, voxelWeapon)) {
                Enemy enemy = bodyPart.enemy;
                
                mostRecentlyHitEnemy = enemy;
                mostRecentEnemyHitTime = Time.time;
                
                var holdingEnemy = characterHolding == null ? null : characterHolding.GetEnemy();
                var wasHeldByEnemy = holdingEnemy != null;
                var hardHit = playerHitting && (CharacterManager.player.HasItem( Beneath.Item.HardHitter) || LevelModifiers.IsModifierSet(LevelModifiers.Modifier.HardHitter));
                var hardHitterMultiplier = SuperhotMaterials.DoSuperhot ? 1.5f : SuperHotHardHitterForceMultiplier;
                
                float damageAmount;
                if (wasHeldByEnemy) {
                    damageAmount = Random.Range(minDamage, maxDamage);
                }
                else if (thrown) {
                    damageAmount = Random.Range(minThrowDamage, maxThrowDamage) * enemy.thrownDamageMultiplier;
                }
                else {
                    if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.BoomHands)) {
                        damageAmount = Mathf.Max(1, enemy.originalHealth * (enemy.weakToPowerAttacks ? 1.1f : 0.25f), maxDamage);
                    }
                    else {
                        damageAmount = Random.Range(minDamage, maxDamage);
                    }
                }
                // Guns skip the player-class damage multiplier; other weapons apply it.
                if (playerHitting) {
                    if (IsGun()) {
                        if (enemy.IsKnockedDown) {
                            damageAmount *= damageMultiplierForDownedEnemies;
                        }
                        damageAmount *= CharacterManager.player.DamageUpgradeMultiplier;
                        damageAmount *= CharacterManager.player.ZoneDamageBoostMultiplier;
                    }
                    else {
                        if (enemy.IsKnockedDown) {
                            damageAmount *= damageMultiplierForDownedEnemies;
                        }
                        damageAmount *= CharacterManager.player.playerClassObj.damageMultiplier;
                        damageAmount *= CharacterManager.player.DamageUpgradeMultiplier;
                        damageAmount *= CharacterManager.player.ZoneDamageBoostMultiplier;
                    }
                }
                if (wasHeldByEnemy) {
                    damageAmount *= holdingEnemy.attackDamageMultiplier;
                }

                // Unlike HitSimple, the caller's multiplier is applied before the charge and
                // enchant factors, and force-thrown hits are not halved.
                damageAmount *= damageMultiplier;
                if (chargeWeaponTime > 0f) {
                    damageAmount *= 2f;
                }
                else if (enchantedWeapon) {
                    damageAmount *= 3f;
                }

                // Player melee hits wear the weapon unless the part is already severed or the
                // enemy already dead.
                if(playerHitting && canDamage && !bodyPart.severed && !alreadyDead && !IsGun()) {
                    doDrop = DamageWeapon(weaponDamageAmountOnHit);
                }

                if(isHammer && enemy.hammerDamageMultiplier != 1f) {
                    damageAmount *= enemy.hammerDamageMultiplier;
                }
                
                if(!bodyPart.severed) {
                    if(playerHitting && !enemy.isDead) {
                        CharacterManager.player.PlayerHitItemEvaluation(enemy);
                    }
                    if (shock) {
                        enemy.Shock(2.3f);
                    }
                }
                else {
                    // so the swordfish whip still shocks on hitting the body
                    if (shock && VoxelElement.GetVoxelElementFromGameObject(bodyPart.gameObject, out var element)) {
                        element.Shock(2.3f, true);
                    }
                }

                if (thrown && enemyStickTo && isStuckInWorld && Time.time - stuckInWorldTime < 0.2f) {
                    enemyStickTo.CheckRayWithEnemy(enemy);
                }
                
                var modifiedKnockbackForce = knockbackForce;
                if (hardHit) {
                    modifiedKnockbackForce = (knockbackForce + 150) * hardHitterMultiplier; // hardhitter + super hot stack
                }
                
                // Returned even when the body part is severed.
                outKOForce = -normal * modifiedKnockbackForce;
                
                if (!bodyPart.severed) {
                    // The animation amount is randomised between half and all of
                    // impactAnimationAmount: Random.value 0 gives 0.5x and 1 gives 1x.
                    bodyPart.Hit(damageAmount, hitFromPoint, point, -normal, modifiedKnockbackForce, impactAnimationAmount + (Random.value * 0.5f - 0.5f) * impactAnimationAmount, this);
                }
                
                if (hasBlood && bodyPart.blood) {
                    // A new frame resets the counter, allowing at most three wound effects per
                    // frame from this weapon; non-player hits spawn the minor effect only half of
                    // the time.
                    if (bloodWoundsFrame < Time.frameCount) {
                        bloodWoundsFrame = Time.frameCount;
                        bloodWoundsThisFrame = 0;
                    }
                    if (bloodWoundsThisFrame < MaxBloodWoundsPerFrame) {
                        if (playerHitting) {
                            EntityManager.BluntWoundEffect(bodyPart.transform, point, normal, bodyPart.ShouldSprayBlood(), bodyPart.bloodType, NetworkManager.IsMultiplayerAndHost, false);
                        }
                        else if (Random.value < NonPlayerBloodChance) {
                            EntityManager.BluntWoundEffectMinor(bodyPart.transform, point, normal, bodyPart.ShouldSprayBlood(), bodyPart.bloodType, NetworkManager.IsMultiplayerAndHost);
                        }
                        bloodWoundsThisFrame++;
                    }
                }

                // Melee and thrown weapons use the part's impact effect, and guns its bullet
                // impact effect.
                if (bodyPart.doImpactEffect && !IsGun()) {
                    EntityManager.CreateImpactEffect(point, Quaternion.LookRotation(normal), bodyPart.impactEffect, NetworkManager.IsMultiplayerAndHost);
                }
                else if (bodyPart.doImpactEffectFromBullets && IsGun()) {
                    EntityManager.CreateImpactEffect(point, Quaternion.LookRotation(normal), bodyPart.impactEffectFromBullets, NetworkManager.IsMultiplayerAndHost);
                }

                // When no sound plays on attack, melee hits and thrown guns play a hit sound that
                // differs for head hits, and player hits send it to other peers.
                if (!playHitSoundOnAttack) {
                    if (!isGun) {
                        PlayHitSound(point, bodyPart.isHead);
                        if (playerHitting && NetworkManager.IsMultiplayer) {
                            NetSendHitSound(point);
                        }
                        
                        if (!alreadyDead && playerHitting && GameManager.IsArena) {
                            Arena.ArenaSting(enemy.HealthPercentage);
                        }
                    }
                    else if (isGun && thrown) {
                        PlayHitSound(point, bodyPart.isHead);
                        if(playerHitting && NetworkManager.IsMultiplayer) {
                            NetSendHitSound(point);
                        }
                        
                        if (!alreadyDead && playerHitting && GameManager.IsArena) {
                            Arena.ArenaSting(enemy.HealthPercentage);
                        }
                    }
                }

                if (held || thrown) {
                    if (wasLastHeldByThisPlayer) {
                        if (doDrop) {
                            // Stick-in roll: healthRatio = 1 - (1 - health fraction)^2.5 stays
                            // high until health is low, so half health gives about 0.82. The roll
                            // 1 - (1 - r)^1.5 leans toward high values, so r = 0.5 gives about
                            // 0.65. The chance blends the low-health and full-health values by
                            // healthRatio for the current kind of attack.
                            var healthRatio = 1 - Mathf.Pow(1 - health * healthRecip, 2.5f);
                            var randomChance = 1 - Mathf.Pow(1 - Random.value, 1.5f);
                            float chance = 0f;
                            float thresholdChance = 1f;
                            if (weaponAttack != null && weaponAttack.isStabbing) {
                                chance = Mathf.Lerp(stickInChanceOnThrust, stickInChanceOnThrustFullHealth, healthRatio);
                                thresholdChance = stickInChanceOnThrustFullHealth;
                            }
                            else if (weaponAttack != null && weaponAttack.isSwinging) {
                                chance = Mathf.Lerp(stickInChanceOnSwing, stickInChanceOnSwingFullHealth, healthRatio);
                                thresholdChance = stickInChanceOnSwingFullHealth;
                            }
                            else if (thrown) {
                                chance = Mathf.Lerp(stickInChanceOnThrow, stickInChanceOnThrowFullHealth, healthRatio);
                                thresholdChance = stickInChanceOnThrowFullHealth;
                            }
                            // The 0.3 here serves as a chance
                            // threshold, not as a time. A stick-in can only happen when the
                            // full-health chance exceeds 0.3 or when the weapon's healthRatio has
                            // fallen below 0.75.
                            if (thresholdChance > 0.3f || healthRatio < 0.75f) {
                                if (randomChance - chance <= 0) {
                                    stickIn = true;
                                }
                            }
                        }
                    }
                }

                // Living enemies with intact parts roll knockdown as in HitSimple; otherwise the
                // part may explode.
                if (!bodyPart.severed && !enemy.IsDeadOrWillDie()) {
                    var knockdownChanceRand = Random.value;
                    // Player should always KO enemies with a hard hit
                    if (hardHit || knockdownChanceRand - knockdownChance <= 0) {
                        if (enemy.canBeKnockedDown) {
                            enemy.requiresKnockdown = true;
                        }
                        else if (knockbackIfCantKO) {
                            var knockbackAmount = hardHit ? actualKnockbackForce * hardHitterMultiplier : actualKnockbackForce;
                            enemy.Knockback(-normal * knockbackAmount);
                        }
                    }
                }
                else {
                    // Explosion: enemies marked alwaysExplodeOnDeath explode with forces raised to
                    // at least 300 and 400. Kills with an enemy-held weapon explode if the holder
                    // explodes on hits or the enemy's own roll passes, and only then cancel
                    // stick-in. Other kills use the rule in GetRandomExplosionChance and cancel
                    // stick-in whether or not they explode.
                    var splatterChanceRand = Random.value;
                    if (enemy.alwaysExplodeOnDeath) {
                        // I know severing should mean this, but just for sanity
                        bodyPart.Explode(Mathf.Max(explodeVoxelForceMin, 300), Mathf.Max(explodeVoxelForceMax, 400), hitFromPoint, false, false, 0.5f);
                    }
                    else if (wasHeldByEnemy) {
                        enemy.addPowerOnDeath = false;
                        if (holdingEnemy.explodeOnHits || splatterChanceRand - enemy.explodeChance <= 0) {
                            bodyPart.Explode(explodeVoxelForceMin, explodeVoxelForceMax, hitFromPoint, Random.value < 0.2f, false, explodeVoxelSize);
                            stickIn = false;
                        }
                    }
                    else {
                        var realExplodeVoxelChance = explodeVoxelChance;
                        if (SuperhotMaterials.DoSuperhot) {
                            realExplodeVoxelChance = Mathf.Max(0.7f, realExplodeVoxelChance);
                        }
                        if (splatterChanceRand - realExplodeVoxelChance <= 0 || (realExplodeVoxelChance > 0f && enemy.explodeChance > 0 && (realExplodeVoxelChance >= 0.1f || enemy.explodeChance >= splatterChanceRand))) {
                            bodyPart.Explode(explodeVoxelForceMin, explodeVoxelForceMax, hitFromPoint, Random.value < 0.2f, false, explodeVoxelSize);
                        }
                        stickIn = false;
                    }
                }

                // A stick-in hands over to StabInto: the weapon's own when it was thrown,
                // otherwise the holder's WeaponAttack.
                if (!stickIn) {
                    setStatic = true;
                }
                else if (thrown) {
                    StabInto(bodyPart.transform, point - farPoint, normal, point, hitFromPoint);
                }
                else {
                    weaponAttack.StabInto(bodyPart.transform, point - farPoint, normal, point, hitFromPoint);
                }

                if (weaponAttack) {
                    if ((weaponAttack.isStabbing || weaponAttack.isSwinging || thrown) && replaceWithOnBreakRef != null && replaceWithOnBreakRef.RuntimeKeyIsValid()) {
                        setStatic = true;
                    }
                }
                if ((doDrop && !stickIn) && setStatic) {
                    if (thrown || (weaponAttack && (weaponAttack.isSwinging || weaponAttack.isStabbing))) { // Check for break when swing or stab hit, or thrown
                        // Thrown breaks fly along the older velocity sample at 50 to 80% of its
                        // speed. If the weapon does not break and its hit force is below 1, it
                        // bounces: the velocity is reflected about the normal at a tenth of the
                        // speed, so 10 m/s becomes 1 m/s.
                        if (thrown) {
                            int vIndex = lastKnownThrowVelocitiesIndex == 0 ? 1 : 0;
                            if (!CheckForBreak(lastKnownThrowVelocities[vIndex] * Random.Range(0.5f, 0.8f), false, alreadyDead ? 0.1f : 1f) && currentHitForce < 1f) { // Bounce off enemies if it didn't break and not a forced throw
                                var magnitude = lastKnownThrowVelocities[vIndex].magnitude;
                                if (magnitude > 0.0f) {
                                    Vector3 reflectVelocity = Vector3.Reflect(lastKnownThrowVelocities[vIndex] / magnitude, normal);
                                    thisRigidbody.velocity = reflectVelocity * magnitude * 0.1f;
                                }
                            }
                        }
                        else {
                            // Melee breaks push the pieces away from the hit at 7 m/s.
                            CheckForBreak(-normal * 7f, false, alreadyDead ? 0.1f : 1f);
                        }
                    }
                }
                if (playerHitting) {
                    hitCount++;
                }
            }
            hit = true;
        }

        return hit;
    }

    /// <summary>
    /// Rolls whether a kill explodes. It does when the roll is at or below the weapon's
    /// explodeVoxelChance (at least 0.7 when SuperhotMaterials.DoSuperhot is on). It also does when
    /// both chances are positive and either the weapon's chance is at least 0.1 or the roll is at
    /// or below enemyExplodeChange. Example: weapon 0.05, enemy 0.3, roll 0.2 explodes through the
    /// enemy's chance.
    /// </summary>
    public override bool GetRandomExplosionChance(float enemyExplodeChange) {
        var splatterChance = Random.value;
        var realExplodeVoxelChance = explodeVoxelChance;
        if (SuperhotMaterials.DoSuperhot) {
            realExplodeVoxelChance = Mathf.Max(0.7f, realExplodeVoxelChance);
        }
        var shouldExplode =  splatterChance - realExplodeVoxelChance <= 0;
        if (!shouldExplode) {
            shouldExplode = realExplodeVoxelChance > 0f && enemyExplodeChange > 0 &&
                   (realExplodeVoxelChance >= 0.1f || enemyExplodeChange >= splatterChance);
        }
        return shouldExplode;
    }

    /// <summary>
    /// Break attempt when another weapon strikes this one, ignored in the first 0.2 s after enable;
    /// the replace chance is skipped.
    /// </summary>
    public void BreakFromHit(Vector3 hitDirection, float hittingWeaponDamage) {
        if (Time.time - creationTime > 0.2f) {
            CheckForBreak(hitDirection, true, hittingWeaponDamage, true);
        }
    }

    /// <summary>
    /// Break attempt when shot, using the shot chance range and skipping the replace chance.
    /// </summary>
    public void BreakFromShot(Vector3 shotDirection) {
        CheckForBreak(shotDirection, false, 1f, true, true);
    }

    /// <summary>
    /// Rolls one break and, on success, breaks the weapon and may replace it. The chance source
    /// goes in priority order: stab, swing, throw (these three only when the call is not for an
    /// environment impact), then another weapon's strike, environment impact, shot, and finally
    /// block. Attack and block chances blend low- and full-health values by the curved health
    /// ratio; the other three pick uniformly between Min and Max. chanceMod scales the result.
    /// Returns true if it broke; an already broken weapon returns false.
    /// </summary>
    public override bool CheckForBreak(Vector3 breakDir, bool otherWeaponHit = false, float chanceMod = 1f, bool ignoreReplaceChance = false, bool breakFromShot = false, bool breakFromHitEnviroment = false) {
        if (hasBroken) {
            return false;
        }

        float breakChance = 0f;
        float thresholdChance = 1f;

        // healthRatio is 1 at full health and 0 at none; the exponent keeps it high until health
        // is low, so half health gives about 0.82.
        var healthRatio = 1 - Mathf.Pow(1 - (health * healthRecip), 2.5f);

        if (weaponAttack && weaponAttack.isStabbing && !breakFromHitEnviroment) {
            breakChance = Mathf.Lerp(breakChanceOnThrust, breakChanceOnThrustFullHealth, healthRatio);
            thresholdChance = breakChanceOnThrustFullHealth;
        }
        else if (weaponAttack && weaponAttack.isSwinging && !breakFromHitEnviroment) {
            breakChance = Mathf.Lerp(breakChanceOnSwing, breakChanceOnSwingFullHealth, healthRatio);
            thresholdChance = breakChanceOnSwingFullHealth;
        }
        else if (thrown && !breakFromHitEnviroment) {
            breakChance = Mathf.Lerp(breakChanceOnThrow, breakChanceOnThrowFullHealth, healthRatio);
            thresholdChance = breakChanceOnThrowFullHealth;
        }
        else if (otherWeaponHit) {
            breakChance = Mathf.Lerp(breakChanceWhenHitFromOtherWeaponMin, breakChanceWhenHitFromOtherWeaponMax, Random.value);
            thresholdChance = breakChanceWhenHitFromOtherWeaponMax;
        }
        else if (breakFromHitEnviroment) {
            breakChance = Mathf.Lerp(breakChanceOnHitIntoEnvironmentMin, breakChanceOnHitIntoEnvironmentMax, Random.value);
            thresholdChance = breakChanceOnHitIntoEnvironmentMax;
        }
        else if (breakFromShot) {
            breakChance = Mathf.Lerp(breakChanceWhenShotMin, breakChanceWhenShotMax, Random.value);
            thresholdChance = breakChanceWhenShotMax;
        }
        else {
            breakChance = Mathf.Lerp(breakChanceOnBlock, breakChanceOnBlockFullHealth, healthRatio);
            thresholdChance = breakChanceOnBlockFullHealth;
        }

        breakChance *= chanceMod;

        var random = Random.value;
        // If the breakchance is too low, or the health ratio increased above a certain point, ignore the check
        if (thresholdChance >= 0.3f || healthRatio < 0.75f) {
            // Example: thrust chances of 0.05 and 0.1 pass the gate only below about 43% health,
            // where healthRatio drops under 0.75. A break happens when the roll is at or below the
            // scaled chance.
            if (random - breakChance <= 0) {
                BreakAndReplace(breakDir, ignoreReplaceChance);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Asks DoBreak to consider a replacement every time.
    /// </summary>
    public void BreakAndReplace(Vector3 breakDir, bool ignoreReplaceChance) {
        Break(breakDir, false, true, ignoreReplaceChance);
    }

    /// <summary>
    /// Single player and host break at once. A client takes the weapon out of its hands and sends
    /// one break request to the host, with its pose and whether it owns the synced body, and waits
    /// for the host's broadcast to run the break.
    /// </summary>
    public override void Break(Vector3 force, bool ignoreStickInChild, bool checkReplace, bool ignoreReplaceChance) {
        if (NetworkManager.IsSinglePlayer) {
            DoBreak(force, ignoreStickInChild, checkReplace, ignoreReplaceChance);
        }
        else if (NetworkManager.IsMultiplayerAndHost) {
            DoBreak(force, ignoreStickInChild, checkReplace, ignoreReplaceChance);
        }
        else if (NetworkManager.IsMultiplayerAndNotHost && !hasSendBreakPacket) {
            hasSendBreakPacket = true;
            
            if (held && weaponAttack) {
                if (isShield) {
                    weaponAttack.DropShield(false);
                }
                else {
                    weaponAttack.DropWeapon(false);
                }
            }
            
            NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Host, false, null, tnObject, PTTRNet.RFC_SyncWeaponBreak, force, ignoreStickInChild, checkReplace, ignoreReplaceChance, hasJALVIRIOSyncRigidbody && jalvirioSyncRigidbody.OwnedByLocalPlayer(), transform.position, transform.rotation);
        }
    }

    /// <summary>
    /// Tells other peers to enchant their copies through EnchantWeaponFromOther; this peer's copy
    /// is not changed here.
    /// </summary>
    public void SyncEnchant() {
        NetworkManager.Instance.TNObjectSendMessage(true,NetworkManager.SendTarget.Others, false,null, tnObject, PTTRNet.RFC_SyncWeaponEnchant);
    }

    [TNet.RFC(PTTRNet.RFC_SyncWeaponEnchant)]
    [Beebyte.Obfuscator.SkipRename]
    public void EnchantWeaponFromOther() {
        EntityManager.EnchantWeapon(this, true);
    }
    
    /// <summary>
    /// Tells other peers to charge their copies through ChargeWeaponFromOther; this peer's copy is
    /// not changed here.
    /// </summary>
    public void SyncCharge() {
        NetworkManager.Instance.TNObjectSendMessage(true,NetworkManager.SendTarget.Others, false,null, tnObject, PTTRNet.RFC_SyncWeaponCharge);
    }

    [TNet.RFC(PTTRNet.RFC_SyncWeaponCharge)]
    [Beebyte.Obfuscator.SkipRename]
    public void ChargeWeaponFromOther() {
        EntityManager.ChargeWeapon(this, true);
    }

    /// <summary>
    /// Tells other peers to store (non-zero) or unstore (zero) their copies; this peer's copy is
    /// not changed here.
    /// </summary>
    public void NetSetStored(byte data) {
        NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject,
            PTTRNet.RFC_SyncSetStored, data);
    }

    /// <summary>
    /// Zero makes it a normal dynamic weapon again; any other value makes it static and moves it to
    /// (5000, 5000, 5000).
    /// </summary>
    [TNet.RFC(PTTRNet.RFC_SyncSetStored)]
    [Beebyte.Obfuscator.SkipRename]
    public void SyncSetStored(byte data) {
        if (data == 0) {
            isStaticNonWeapon = false;
            SetStatic(false);
        }
        else {
            isStaticNonWeapon = true;
            SetStatic(true);
            transform.position = new Vector3(5000, 5000, 5000);
        }
    }

    /// <summary>
    /// Runs for a received break message. Only a client's request can carry netOtherOwns true,
    /// because host broadcasts always send false, so only the host takes on a client's pose. On the
    /// host, when a replacement is checked and the weapon is not thrown, the break treats it as
    /// held by the sender.
    /// </summary>
    [TNet.RFC(PTTRNet.RFC_SyncWeaponBreak)]
    [Beebyte.Obfuscator.SkipRename]
    public void SyncDoBreak(Vector3 force, bool ignoreStickInChild, bool checkReplace, bool ignoreReplaceChance, bool netOtherOwns, Vector3 position, Quaternion rotation) {
        if (netOtherOwns) {
            transform.position = position;
            transform.rotation = rotation;
        }
        DoBreak(force, ignoreStickInChild, checkReplace, ignoreReplaceChance, NetworkManager.IsMultiplayerAndHost & checkReplace && !thrown); // held set by picked up
    }

    /// <summary>
    /// Carries out the break. The host first broadcasts it, so every peer runs DoBreak; receivers
    /// are not the host and do not broadcast again. It marks the weapon broken, removes the
    /// enchantment, works out the holder and takes the weapon from them, spawns a replacement on
    /// single player or host, frees breakChildren as loose pieces, spawns createOnBreak, updates
    /// stats and effects, and destroys the object.
    /// </summary>
    public void DoBreak(Vector3 force, bool ignoreStickInChild, bool checkReplace, bool ignoreReplaceChance, bool netForceHeld = false) {
        if (NetworkManager.IsMultiplayerAndHost) {
            NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_SyncWeaponBreak, force, ignoreStickInChild, checkReplace, ignoreReplaceChance, false, PrideTor.Vector3Zero, PrideTor.QuaternionIdentity);
        }
        hasBroken = true;
        
        // The enchantment state is passed to CreateWeapon for the replacement.
        var checkSetEnchant = enchantedWeapon;
        if (enchantedWeapon) {
            EntityManager.UnenchantWeapon(this);
        }

        IEnemyTarget holding;
        // Equals(null) catches a destroyed Unity object behind the interface, which a plain null
        // comparison misses.
        if (characterHolding != null && characterHolding.Equals(null)) {
            characterHolding = null;
        }
        // netForceHeld makes the host treat a client's weapon as held, with the packet sender's
        // player model as the holder.
        var actuallyHeld = held || netForceHeld;
        if (!netForceHeld || NetworkManager.Instance.CurrentPacketSender == null) {
            holding = characterHolding;
        }
        else {
            holding = NetworkManager.Instance.CurrentPacketSender.netPlayerModel;
        }

        // On the host, a missing holder falls back to the sender of the current packet, if there
        // is one.
        if (NetworkManager.IsMultiplayerAndHost) {
            // Check for null holding player?
            if (characterHolding == null || characterHolding.Equals(null)) {
                if (NetworkManager.Instance.CurrentPacketSender != null) {
                    holding = NetworkManager.Instance.CurrentPacketSender.netPlayerModel;
                }
            }
        }

        // A held weapon leaves the attacker's hands first, and a broken held weapon also calls
        // HeldWeaponBroke.
        if (actuallyHeld && weaponAttack) {
            if (isShield) {
                weaponAttack.DropShield(false);
            }
            else {
                weaponAttack.HeldWeaponBroke();
                weaponAttack.DropWeapon(false);
            }
        }

        // An enemy holder also drops it on its own side.
        if (actuallyHeld && holding != null && !holding.Equals(null)) {
            if (!holding.IsAPlayer() && holding.GetEnemy()) {
                if (isShield) {
                    holding.GetEnemy().DropShield();
                }
                else {
                    holding.GetEnemy().DropWeapon();
                }
            }
        }

        // Replacement spawn, single player or host only: always with ignoreReplaceChance,
        // otherwise with breakReplaceChance. A held weapon's replacement goes to the same player
        // id or enemy index; a loose one appears at this pose and carries the break force.
        if (NetworkManager.IsSinglePlayerOrHost && checkReplace && replaceWithOnBreakRef != null && replaceWithOnBreakRef.RuntimeKeyIsValid()) {
            if (ignoreReplaceChance || Random.value - breakReplaceChance <= 0) {
                if (actuallyHeld && holding != null) {
                    if (holding.IsAPlayer()) {
                        EntityManager.CreateWeapon(replaceWithOnBreakRef, transform.position, new Quaternion(0,0,0,0), Vector3Zero, holding.GetPlayerID(), 0, 0, 0, wasLastHeldByPlayer, false, false, true, false, false, false, false, checkSetEnchant, 0, 0);
                    }
                    else if (holding.GetEnemy()) {
                        EntityManager.CreateWeapon(replaceWithOnBreakRef, transform.position, new Quaternion(0,0,0,0), Vector3Zero, 0, (uint)holding.GetEnemy().enemyIndex, 0, 0, false, false, false, true, false, false, false, false, checkSetEnchant, 0, 0);
                    }
                }
                else {
                    EntityManager.CreateWeapon(replaceWithOnBreakRef, transform.position, transform.rotation, force, 0, 0, 0, 0, wasLastHeldByPlayer, false, false, true, false, false, false, false, checkSetEnchant, 0, 0);
                }
            }
        }

        StopAttacking();

        // This weapon already broke?
        if (this == null) {
            Debug.Log("Null");
            return;
        }

        // Unparented so that it is not destroyed together with the weapon below.
        if (activateAndReparentOnBreak) {
            activateAndReparentOnBreak.SetActive(true);
            activateAndReparentOnBreak.transform.SetParent(null);
        }

        if (breakChildren != null) {
            var bSecLen = breakChildren.Length;
            if(bSecLen > 0) {
                // Before any piece is freed, every pair of childCollidersToIgnore is set to ignore
                // collisions with each other.
                for(int c = childCollidersToIgnore.Length, i = 0; i < c; i++) {
                    if(childCollidersToIgnore[i]) {
                        for(int j = i + 1; j < c; j++) {
                            if(childCollidersToIgnore[j]) {
                                Physics.IgnoreCollision(childCollidersToIgnore[i], childCollidersToIgnore[j], true);
                            }
                        }
                    }
                }
                for(int i = 0; i < bSecLen; i++) {
                    var t = breakChildren[i];
                    
                    if(t) {
                        
                        // A piece is detached unless ignoreStickInChild is set and the piece is
                        // breakStickInChild, its child or its grandchild. Each detached piece gets
                        // a rigidbody launched by the break force as a velocity change,
                        // DefaultLayer, no Animation, Joint or WeaponChild, impact effects of its
                        // own, an enabled renderer, and a RemovePhysicsAndCollision component.
                        if(!ignoreStickInChild || breakStickInChild != t && (bSecLen < 1 || breakStickInChild != t.parent) && (bSecLen < 2 || breakStickInChild != t.parent.parent)) {
                            
                            t.SetParent(null, true);
                                    
                            var tRigidbody = t.GetComponent<Rigidbody>();
                            
                            if (!tRigidbody) {
                                tRigidbody = t.gameObject.AddComponent<Rigidbody>();
                            }
                            tRigidbody.AddForce(force, ForceMode.VelocityChange);
                            tRigidbody.interpolation = RigidbodyInterpolation.Interpolate;
                            t.gameObject.layer = LayerManager.DefaultLayer;

                            var animation = t.GetComponent<Animation>();
                            if (animation) {
                                Destroy(animation);
                            }
                            var joint = t.GetComponent<Joint>();
                            if (joint) {
                                Destroy(joint);
                            }
                            var wc = t.GetComponent<WeaponChild>();
                            if (wc) {
                                Destroy(wc);
                            }
                            var ic = t.GetComponent<ImpactEffectsChild>();
                            if (ic) {
                                ic.ConvertToImpactEffects();
                            }
                            var r = t.GetComponent<Renderer>();
                            if (r) {
                                r.enabled = true;
                            }

                            var removeComponent = t.gameObject.AddComponent<RemovePhysicsAndCollision>();
                            removeComponent.rbody = tRigidbody;
                            removeComponent.resetRigidbody = true;
                        }
                        // In the arena, every listed piece gets the "TWB" tag, whether detached or
                        // not.
                        if (GameManager.IsArena) {
                            t.tag = "TWB";
                        }
                    }
                }
            }
        }


        // The break sound plays except for a gun whose replacement reference is set but invalid;
        // such a gun with no ammo left also skips createOnBreak.
        var breakAndReplaceGun = IsGun();
        if((!breakAndReplaceGun || replaceWithOnBreakRef == null || replaceWithOnBreakRef.RuntimeKeyIsValid())) {
            PlayBreakSound();
        }
        else if(breakAndReplaceGun && ((WeaponGun) this).ammo <= 0) {
            createOnBreak = null;
        }
        
        if (createOnBreak) {
            // Clients skip the break prefab when createOnBreakOnlyOnHost is set.
            if (NetworkManager.IsSinglePlayerOrHost || !createOnBreakOnlyOnHost) {
                var breakObj = Instantiate(createOnBreak, transform.position, Quaternion.LookRotation(force.normalized));
                // Set the material on the weaponbreakhandler to the current weapon to avoid reference to assets
                if (rendererObjects != null && rendererObjects.Length > 0 && rendererObjects[0]) {
                    var weaponBreakHandler = breakObj.GetComponent<WeaponBreakHandler>();
                    if (weaponBreakHandler) {
                        weaponBreakHandler.SetMaterial(rendererObjects[0].GetComponent<Renderer>().sharedMaterial);
                    }
                }
                // Pieces of the break prefab take on this weapon's impact effects unless they are
                // marked dontReplaceWithWeaponSound.
                var thisImpactEffect = GetComponent<ImpactEffects>();
                if (thisImpactEffect) {
                    var brokenParts = breakObj.GetComponentsInChildren<ImpactEffects>();
                    if (brokenParts != null && brokenParts.Length > 0) {
                        for (int i = 0; i < brokenParts.Length; i++) {
                            ImpactEffects brokenImpactEffect = brokenParts[i];
                            if (brokenImpactEffect.dontReplaceWithWeaponSound) {
                                continue;
                            }
                            thisImpactEffect.Copy(brokenImpactEffect);
                        }
                    }
                }
                // Every rigidbody in the prefab is launched with the break force as a velocity
                // change.
                var rgbodies = breakObj.GetComponentsInChildren<Rigidbody>();
                
                for (int i = 0, len = rgbodies.Length; i < len; i++) {
                    if (rgbodies[i]) {
                        rgbodies[i].AddForce(force, ForceMode.VelocityChange);
                    }
                }

                if (GameManager.IsArena) {
                    var ts = breakObj.GetComponentsInChildren<Transform>();
                    for (int i = 0, len = ts.Length; i < len; i++) {
                        ts[i].tag = "TWB";
                    }
                }

                if (SuperhotMaterials.DoSuperhot && EntityManager.Instance) {
                    SuperhotMaterials.ReplaceMaterials(breakObj, EntityManager.Instance.superhotBlack);
                }
            }
        }
        // Counts breaks of the local player's weapons toward the level stats.
        if (wasLastHeldByThisPlayer) {
            StatsManager.CurrentLevelWeaponsBroken++;
        }
        if (hasWeaponEffect && weaponEffect) {
            weaponEffect.Break();
        }

        // This delayed destroy is the only fix I could make for a will-not-fix issue, I didn't want to make the weapon positions in UGC levels update since the position is one of the first synced items in the message, so the position was triggering the trigger in nettriggerhit before the message was actually being sent
        if (delayedDestroy) {
            if (jalvirioSyncRigidbody) {
                Destroy(jalvirioSyncRigidbody);
            }
            jalvirioSyncRigidbody = null;
            transform.position = new Vector3(500, 100, 500);
            Destroy(gameObject, 8f);
        }
        else {
            Destroy(gameObject);
        }
        // Disabling the component also ends the CheckEnemyHitTimings loop, which runs only while
        // enabled.
        enabled = false;
    }

    /// <summary>
    /// Adds the force only when a rigidbody exists; otherwise it does nothing.
    /// </summary>
    public void ApplyForce(Vector3 force, ForceMode forceMode) {
        if (thisRigidbody) {
            thisRigidbody.AddForce(force, forceMode);
        }
    }

    /// <summary>
    /// Editor menu helper: stores the GameObject of every renderer under the weapon, including its
    /// own. DoBreak takes the break prefab's material from the first entry.
    /// </summary>
    [ContextMenu("Find Child Renderers")]
    protected void FillChildRendererArray() {
        Renderer[] allRenderers = GetComponentsInChildren<Renderer>();

        rendererObjects = new GameObject[allRenderers.Length];
        for (int i = 0; i < allRenderers.Length; i++) {
            rendererObjects[i] = allRenderers[i].gameObject;
        }
    }

    /// <summary>
    /// Editor menu helper: fills breakChildren with the transform of every collider under the
    /// weapon, including the root's if it has a collider.
    /// </summary>
    [ContextMenu("Find Child Breakables")]
    protected void FillChildBreakablesArray() {
        Collider[] allColliders = GetComponentsInChildren<Collider>();

        breakChildren = new Transform[allColliders.Length];
        for (int i = 0; i < allColliders.Length; i++) {
            breakChildren[i] = allColliders[i].transform;
        }
    }
}
