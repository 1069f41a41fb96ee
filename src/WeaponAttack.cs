/*
 * Drives the first-person player's hands in combat. Each frame, Update reads input and chooses one
 * action: blocking, a bare-hand jab or punch, a weapon stab or swing, a throw, a drop or store, a
 * kick or class power, or a snipe. It also finds the weapon or world button under the crosshair so
 * it can highlight it or pick it up. Bare-hand moves fire handsAnimator triggers and arm a child
 * hit volume after a delay, while weapon stabs and swings are coroutines that step
 * weaponAnimationT through windup, strike and recovery phases. LateUpdate turns those phases, the
 * throw charge, the block amount and the non-combat blend into a target pose for the weapon and
 * shield, and sets the FinalIK arm and shoulder effectors. Writing isAttacking also sets
 * attackStoppingBlock and stamps a timeout clock, and SetArmsIKForCurrentWeapons must run after
 * every change to currentWeapon or currentShield so hand targets, animator layer weights and arm
 * visibility follow what is held.
 */
using System;
using System.Collections;
using Rewired;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.Rendering;

public class WeaponAttack : MonoBehaviour
{
	
	/// <summary>
	/// Recomputed whenever an attack or kick starts, as the speed-power multiplier times the class
	/// attack-speed multiplier times AttackSpeedFromItem; e.g. speed power (1.6) with a class
	/// multiplier of 1 and HyperI (1.25) gives 2.
	/// </summary>
	[NonSerialized]
	public float currentAttackSpeed = 1f;
	
	/// <summary>
	/// Layer indices for handsAnimator. SetArmsIKForCurrentWeapons writes the same indices as
	/// literals: layer 1 gets full weight with only a shield, layer 2 with a one-handed weapon, and
	/// layer 3 with a weapon plus shield or a two-handed grip.
	/// </summary>
	private const int HandsAnimatorLayer_Normal = 0;
	
	private const int HandsAnimatorLayer_LeftArmNoAnimate = 1;
	
	private const int HandsAnimatorLayer_RightArmNoAnimate = 2;
	
	private const int HandsAnimatorLayer_BothArmsNoAnimate = 3;
	
	private const int HandsAnimatorLayer_Additive = 4;
	
	private const float StabAttackReleaseTime = 0.2f;
	
	private const float AnimationSpeed = 1.5f;
	
	private const float JabAnimationSpeed = 1.9f;
	
	private const float AttackExitTransitionDuration = 0.05f;
	
	/// <summary>
	/// timeBlocking rises at 12 per second while blocking and falls at 24 per second after release.
	/// A full raise therefore takes about 0.083 s and a full lowering about 0.042 s, measured in
	/// unscaled time during enemy slow time.
	/// </summary>
	private const float BlockSpeed = 12f;
	
	private const float BlockSpeedStopping = 24f;
	
	/// <summary>
	/// Update keeps isAttacking true while timeSinceJab, timeSincePunch or timeSinceKick is below
	/// the matching length. Those timers advance at the combined attack speed, so faster attacks
	/// finish sooner in real time. With Superhot materials active, the jab and punch lengths shrink
	/// by 0.15.
	/// </summary>
	private const float JabLength = 0.33052632f;
	
	private const float PunchLength = 0.75f;
	
	private const float KickLength = 0.63666666f;
	
	/// <summary>
	/// While the move's timer is below these values, attackStoppingBlock stays true and Update
	/// skips block handling. For example, a punch can turn into a block from 0.6166667 onward but
	/// only counts as finished at 0.75.
	/// </summary>
	private const float JabLengthBeforeCanBlock = 0.2868421f;
	
	private const float PunchLengthBeforeCanBlock = 0.6166667f;
	
	private const float KickLengthBeforeCanBlock = 0.55f;
	
	/// <summary>
	/// Wait in seconds through WaitForSeconds between starting each move and arming its hit volume
	/// or firing its projectile. That wait runs on scaled time, unlike the move timers in Update,
	/// which use unscaled time during enemy slow time.
	/// </summary>
	private const float JabDamageStart = 0.033333335f;
	
	private const float PunchDamageStart = 0.16666667f;
	
	private const float KickDamageStart = 0.23333333f;
	
	private const float FireballDamageStart = 0.33333334f;
	
	/// <summary>
	/// Extra wait after firing, before the coroutine restores the arm IK and clears isAttacking and
	/// isDoingAttackAnimation.
	/// </summary>
	private const float FireballDuration = 0.53333336f;
	
	private const float BigFireballDamageStart = 0.4f;
	
	private const float BigFireballDuration = 0.06666667f;
	
	private const float LightBlastDamageStart = 0.06666667f;
	
	private const float LightBlastDuration = 0.6666667f;
	
	private const float WarlockSeekerDamageStart = 0.59999996f;
	
	private const float WarlockSeekerDuration = 0.06666667f;
	
	private const float UppercutChance = 0.1f;
	
	/// <summary>
	/// Smite kills outright any enemy whose health is at or below this value, or any enemy flagged
	/// weakToPowerAttacks. Other enemies instead take the larger of 1.5 and 30% of their original
	/// health.
	/// </summary>
	private const float MaxHealthForSniperKill = 1.5f;
	
	/// <summary>
	/// Update enforces the smite spacing with a literal one-second check against
	/// enemy.lastSmiteTime.
	/// </summary>
	private const float TimeBetweenSmites = 1f;
	
	/// <summary>
	/// A throw lerps its force from 10 to 30 and its damage multiplier from 0.3 to 1 by
	/// throwCharge. For example, a charge of 0.5 gives a force of 20 times throwForceMod and a
	/// multiplier of 0.65.
	/// </summary>
	private const float ThrowWeaponForceMin = 10f;
	
	private const float ThrowWeaponForceMax = 30f;
	
	private const float ThrowDamageMultiplierMin = 0.3f;
	
	private const float ThrowDamageMultiplierMax = 1f;
	
	/// <summary>
	/// throwCharge fills at 1.3 per second and is capped at 1, so it reaches full after about 0.77
	/// s of holding.
	/// </summary>
	private const float ThrowChargeSpeed = 1.3f;
	
	private const float DropChargeSpeed = 1.3f;
	
	/// <summary>
	/// Applied while pttrPlayer.speedPowerTime is positive, both to handsAnimator.speed and to
	/// every attack timer and weapon phase rate.
	/// </summary>
	private const float SpeedPowerAttackMultiplier = 1.6f;
	
	/// <summary>
	/// Animator state and trigger names. Awake hashes the same text from string literals rather
	/// than from these constants, so renaming a state means changing both places.
	/// </summary>
	private const string AnimationBlock = "Block";
	
	private const string AnimationJab = "Jab";
	
	private const string AnimationPunch = "Punch";
	
	private const string AnimationUppercut = "Uppercut";
	
	private const string AnimationKick = "Kick";
	
	private const string AnimationIdle = "Idle";
	
	private const string AnimationIdleCombat = "IdleCombat";
	
	private const string AnimationIdleSprint = "Sprint";
	
	private const string AnimationShoot = "Shoot";
	
	private const string AnimationFlex = "Flex";
	
	private const string AnimationBerserk = "Berserk";
	
	private const string AnimationSmiteHandDrop = "SmiteHandDrop";
	
	private const string AnimationSmiteFinished = "SmiteFinished";
	
	private const string AnimationRiseUp = "RiseUp";
	
	private const string AnimationLowerDown = "LowerDown";
	
	private const string AnimationSlowTime = "SlowTime";
	
	private const string AnimationStoneSkin = "StoneSkin";
	
	private const string AnimationFireball = "Fireball";
	
	private const string AnimationFireballMirror = "FireballMirror";
	
	private const string AnimationExplosiveFireball = "ExplosiveFireball";
	
	private const string AnimationChaos = "Chaos";
	
	private const string AnimationDamageMist = "DamageMist";
	
	private const string AnimationDrain = "Drain";
	
	private const string AnimationAOEEntangle = "AOEEntangle";
	
	private const string AnimationRaiseDead = "RaiseDead";
	
	private const string AnimationDash = "Dash";
	
	private const string AnimationSpeedPower = "Speed";
	
	private const string AnimationStun = "Stun";
	
	private const string AnimationDamageTeleport = "DamageTeleport";
	
	private const string AnimationLightBlast = "LightBlast";
	
	private const string AnimationLightBlastMirror = "LightBlastMirror";
	
	private const string AnimationAOEHeal = "AOEHeal";
	
	private const string AnimationSymbol = "Symbol";
	
	/// <summary>
	/// Parameter hashes are filled once in Awake, so the per-frame SetTrigger, SetFloat and SetBool
	/// calls pass ints instead of hashing strings.
	/// </summary>
	private int animationHashIdleCombat;
	
	private int animationHashSprint;
	
	private int animationHashBlock;
	
	private int animationHashJab;
	
	private int animationHashPunch;
	
	private int animationHashUppercut;
	
	private int animationHashKick;
	
	private int animationHashShoot;
	
	private int animationHashFlex;
	
	private int animationHashBerserk;
	
	private int animationHashSmiteHandDrop;
	
	private int animationHashSmiteFinished;
	
	private int animationHashRiseUp;
	
	private int animationHashLowerDown;
	
	private int animationHashSlowTime;
	
	private int animationHashStoneSkin;
	
	private int animationHashFireball;
	
	private int animationHashFireballMirror;
	
	private int animationHashExplosiveFireball;
	
	private int animationHashChaos;
	
	private int animationHashDamageMist;
	
	private int animationHashDrain;
	
	private int animationHashAOEEntangle;
	
	private int animationHashRaiseDead;
	
	private int animationHashDash;
	
	private int animationHashSpeedPower;
	
	private int animationHashStun;
	
	private int animationHashDamageTeleport;
	
	private int animationHashLightBlast;
	
	private int animationHashAOEHeal;
	
	private int animationHashSymbol;
	
	/// <summary>
	/// Chosen when a weapon swing starts, from forceOverheadSwingAttack or a held block button.
	/// Swing reads it to pick its speeds and sounds, and LateUpdate reads it to pick the overhead
	/// poses and shoulder goals.
	/// </summary>
	private bool overheadSwing;
	
	/// <summary>
	/// Set in Start from GameManager.IsBeneath. When true, the drop button swaps between the held
	/// and stored weapon instead of dropping.
	/// </summary>
	[NonSerialized]
	public bool canStoreWeapons;
	
	/// <summary>
	/// Last visibility passed to SetLeftArmVisibilty and SetRightArmVisibilty. SetGlowRenderers and
	/// ShowStoneSkinRenderers show their overlays only on limbs flagged visible here.
	/// </summary>
	private bool showingLeftArm = true;
	
	private bool showingRightArm = true;
	
	/// <summary>
	/// World position passed to Weapon.Throw as the release point.
	/// </summary>
	public Transform throwPosition;
	
	public Transform shootPoint;
	
	/// <summary>
	/// Rest pose for melee weapons. LateUpdate re-derives its local position every frame from
	/// weaponHoldPos plus a vertical bob.
	/// </summary>
	public Transform weaponHold;
	
	/// <summary>
	/// The original local positions of the bobbing points are cached in OnEnable. LateUpdate adds
	/// the bob to these fixed values each frame, so the offset never accumulates.
	/// </summary>
	private Vector3 weaponHoldPos;
	
	public Transform weaponGunHold;
	
	private Vector3 weaponGunHoldPos;
	
	/// <summary>
	/// Pose markers for stab states 1 to 3. The weapon lerps from the hold point to stab1 during
	/// windup, then from stab1 to stab2 during the strike.
	/// </summary>
	public Transform stab1;
	
	public Transform stab2;
	
	/// <summary>
	/// Swing markers for states 4 to 6. Weapons with sliceSwing use the swingSlice set instead, and
	/// overhead swings use overhead1 to overhead3.
	/// </summary>
	public Transform swing1;
	
	public Transform swing2;
	
	public Transform swing3;
	
	public Transform swingSlice1;
	
	public Transform swingSlice2;
	
	public Transform swingSlice3;
	
	public Transform overhead1;
	
	public Transform overhead2;
	
	public Transform overhead3;
	
	/// <summary>
	/// Block pose for melee weapons without a shield. Guns use blockPointAlt, and weapons held with
	/// a shield use weaponsShieldBlockPoint.
	/// </summary>
	public Transform blockPoint;
	
	private Vector3 blockPointPos;
	
	public Transform blockPointAlt;
	
	private Vector3 blockPointAltPos;
	
	public Transform weaponsShieldBlockPoint;
	
	private Vector3 weaponsShieldBlockPointPos;
	
	/// <summary>
	/// Pose the weapon blends toward by timeNotInCombat in non-combat zones or when control is
	/// lost.
	/// </summary>
	public Transform nonCombatPoint;
	
	private Vector3 nonCombatPointPos;
	
	public Transform shieldHold;
	
	private Vector3 shieldHoldPos;
	
	/// <summary>
	/// Shield counterparts of the weapon pose markers. LateUpdate lerps the shield between them
	/// with the phase progress squared, so the shield eases in behind the weapon.
	/// </summary>
	public Transform shieldStab1;
	
	public Transform shieldStab2;
	
	public Transform shieldSwing1;
	
	public Transform shieldSwing2;
	
	public Transform shieldSwing3;
	
	public Transform shieldOverhead1;
	
	public Transform shieldOverhead2;
	
	public Transform shieldOverhead3;
	
	public Transform shieldBash1;
	
	public Transform shieldBash2;
	
	public Transform shieldBash3;
	
	public Transform shieldBlockPoint;
	
	private Vector3 shieldBlockPointPos;
	
	public Transform shieldBlockPointAlt;
	
	private Vector3 shieldBlockPointAltPos;
	
	/// <summary>
	/// Wind-up targets for a charging throw. throwPose1TwoHanded is used for weapons gripped in
	/// both hands, and throwPose1Shield when only a shield is held.
	/// </summary>
	public Transform throwPose1;
	
	public Transform throwPose1TwoHanded;
	
	public Transform throwPose1Shield;
	
	/// <summary>
	/// Null when bare-handed. Start passes any inspector-assigned weapon and shield through
	/// PickUpWeapon so they are attached like any other pickup.
	/// </summary>
	public Weapon currentWeapon;
	
	public Shield currentShield;
	
	/// <summary>
	/// Second weapon hidden by SwapStoreWeapon while canStoreWeapons is set. hasStoredWeapon
	/// mirrors whether the slot is filled.
	/// </summary>
	public Weapon storedWeapon;
	
	[NonSerialized]
	public bool hasStoredWeapon;
	
	/// <summary>
	/// Last value given to SetLegVisibility, before top-down mode forces the foot renderers off.
	/// </summary>
	private bool showingLegs;

	
	
	
	public GameObject hands;
	
	/// <summary>
	/// Limb meshes shown for bare-hand and kick moves. InitGlowRenderers builds one glow child and
	/// one stone-skin child for each entry in these arrays.
	/// </summary>
	public Renderer[] feetRenderers;
	
	public Renderer[] armRenderers;
	
	public Renderer[] armRenderersRight;
	
	public Collider[] feetColliders;
	
	public Collider[] armColliders;
	
	public Collider[] armCollidersRight;
	
	public Animator handsAnimator;
	
	/// <summary>
	/// Child hit volumes: armsWeapon is armed by jabs, punchWeapon by punches and footWeapon by
	/// kicks. OnEnable moves them and enlarges their damage radius in top-down mode.
	/// </summary>
	public ArmsWeapon armsWeapon;
	
	public ArmsWeapon punchWeapon;
	
	public ArmsWeapon footWeapon;
	
	public ArmsWeapon dashWeapon;
	
	public ArmsWeapon dashWeaponWraith;
	
	/// <summary>
	/// Projectile emitters fired by the fireball, big fireball and seeker coroutines.
	/// </summary>
	public WeaponGun fireballWeapon;
	
	public WeaponGun bigFireballWeapon;
	
	public WeaponGun bigFireballWeaponSorcerer;
	
	public WeaponGun warlockSeekerWeapon;
	
	public WeaponGun necromancerSeekerWeapon;
	
	public WeaponGun lightBlastWeapon;
	
	/// <summary>
	/// Target pose that LateUpdate builds through SetWeaponPosition and hands to
	/// currentWeapon.SetHandHoldPosition at its end. The shield fields do the same for
	/// currentShield.
	/// </summary>
	private Vector3 weaponForward = Vector3.forward;
	
	private Vector3 weaponUp = Vector3.up;
	
	private Vector3 shieldForward = Vector3.forward;
	
	private Vector3 shieldUp = Vector3.up;
	
	/// <summary>
	/// Which bare-hand move is running. Update clears both flags and stops both hit volumes once
	/// the move's length has passed.
	/// </summary>
	private bool jabbing;
	
	private bool punching;
	
	/// <summary>
	/// Static, so shared by every instance, and reset in Awake. timesSwung counts weapon swings and
	/// punches, and timeSinceSwing runs on unscaled time.
	/// </summary>
	public static float timeSinceSwing = 0f;
	
	public static int timesSwung = 0;
	
	/// <summary>
	/// True while the last SetGlowRenderers intensity was above 0.0001. Limb visibility changes
	/// re-show or hide the glow overlays only while this is set.
	/// </summary>
	private bool showingGlowRenderers;
	
	/// <summary>
	/// Overlay renderers parallel to armRenderers, armRenderersRight and feetRenderers. They are
	/// created disabled and toggled by the Show and Hide helpers.
	/// </summary>
	private Renderer[] glowRenderersLeft;
	
	private Renderer[] glowRenderersRight;
	
	private Renderer[] glowRenderersFeet;
	
	private bool showingStoneSkinRenderers;
	
	private Renderer[] stoneSkinRenderersLeft;
	
	private Renderer[] stoneSkinRenderersRight;
	
	private Renderer[] stoneSkinRenderersFeet;
	
	public GameObject fingerGun;
	
	public Animator fingerGunAnimator;
	
	public Material glowInner;
	
	public Material glowOuter;
	
	public Material stoneSkinOuter;
	
	/// <summary>
	/// Material copies made in InitGlowRenderers and destroyed in OnDestroy. There is one fewer
	/// than EntityManager.Instance.HightlightMaterials, because the last slot reuses the shared
	/// material.
	/// </summary>
	private Material[] glowOuterInstances;
	
	private Material[] stoneSkinOuterInstances;
	
	/// <summary>
	/// Shader property ID for "_Intensity", resolved in Awake and used to drive glow strength.
	/// </summary>
	private int GlowIntensityProperty;
	
	/// <summary>
	/// Parent handed to Weapon.PickUp; weaponParentTopDown replaces it in top-down mode.
	/// </summary>
	public Transform weaponParent;
	
	public Transform weaponParentTopDown;
	
	public Transform shieldParent;
	
	/// <summary>
	/// weaponPickupMask is used by every targeting ray and the top-down overlap, and can return
	/// buttons too. weaponOnlyPickupMask is used by the sphere casts that look for weapons
	/// specifically.
	/// </summary>
	public LayerMask weaponPickupMask;
	
	public LayerMask weaponOnlyPickupMask;

	/// <summary>
	/// Backing field. Write it through the isAttacking property so attackStoppingBlock and the
	/// timeout stamp stay in step.
	/// </summary>
	private bool isAttackingval;
	
	private bool isKicking;
	
	/// <summary>
	/// True while a fireball, big fireball, seeker or light blast coroutine runs. While it is set,
	/// LateUpdate holds any weapon and shield at their rest points.
	/// </summary>
	private bool isDoingAttackAnimation;
	
	/// <summary>
	/// Time of the last isAttacking write. Update forces every attack flag off once more than 10
	/// seconds pass after the last write while isAttacking is still true.
	/// </summary>
	private float isAttackingStartTime;
	
	private const float AttackingTimeout = 10f;
	
	/// <summary>
	/// Set by other code to simulate input for one attack. Update clears forceSwingAttack,
	/// forceStabAttack and forceOverheadSwingAttack when an attack starts, and clears
	/// forceThrowHeld at the end of every frame.
	/// </summary>
	[NonSerialized]
	public bool forceSwingAttack;
	
	[NonSerialized]
	public bool forceOverheadSwingAttack;
	
	[NonSerialized]
	public bool forceStabAttack;
	
	[NonSerialized]
	public bool forceThrowHeld;
	
	/// <summary>
	/// While true, Update skips block handling entirely, freezing timeBlocking and the blocking
	/// state. Bare-hand moves release it at their can-block time, and Stab and Swing release it
	/// after recovery.
	/// </summary>
	private bool attackStoppingBlock;
	
	/// <summary>
	/// isStabbing is true only during a stab's strike phase; isSwinging stays true for a whole
	/// swing.
	/// </summary>
	[NonSerialized]
	public bool isStabbing;
	
	[NonSerialized]
	public bool isSwinging;
	
	/// <summary>
	/// Set by HitSomething. Stab and Swing end their strike phase early once it is true, then reset
	/// it.
	/// </summary>
	public bool hitSomething;
	
	public bool dontSetLayer;
	
	/// <summary>
	/// True between StartSniping and StopSniping. It suppresses blocking, new attacks and pickups,
	/// and makes the attack button fire Smite instead.
	/// </summary>
	private bool isSniping;
	
	private Camera mainCamera;
	
	/// <summary>
	/// Current world position the weapon is placed at. LateUpdate writes it through
	/// SetWeaponPosition, and DropStoredWeapon reuses it to place a stored weapon at the hand.
	/// </summary>
	private Vector3 weaponPosition;
	
	private Vector3 shieldPosition;
	
	/// <summary>
	/// Phase codes written to weaponAnimationState as literals. Stab uses 1 for windup, 2 for
	/// strike and 3 for recovery; Swing uses 4 for windup, 5 and 6 for the two strike halves and 7
	/// for recovery. LateUpdate chooses poses from these codes.
	/// </summary>
	private const int WeaponAnimationState_None = 0;
	
	private const int WeaponAnimationState_Stab1 = 1;
	
	private const int WeaponAnimationState_Stab2 = 2;
	
	private const int WeaponAnimationState_Stab3 = 3;
	
	private const int WeaponAnimationState_Swing1 = 4;
	
	private const int WeaponAnimationState_Swing2 = 5;
	
	private const int WeaponAnimationState_Swing3 = 6;
	
	private const int WeaponAnimationState_Swing4 = 7;
	
	/// <summary>
	/// 0 means no weapon move is running. Combined with no throw charge and no block, that lets
	/// LateUpdate use the rest pose.
	/// </summary>
	private int weaponAnimationState;
	
	/// <summary>
	/// Progress from 0 to 1 within the current phase, clamped at 1 and reset to 0 at the start of
	/// each phase.
	/// </summary>
	private float weaponAnimationT;
	
	/// <summary>
	/// Realtime of the last attack-button press. A hold longer than 0.2 s turns the attack into a
	/// swing.
	/// </summary>
	private float attackStartTime;
	
	/// <summary>
	/// Attack lockout counted down in Update; HeldWeaponBroke sets it to 0.5 s.
	/// </summary>
	private float delayAttackTime;
	
	/// <summary>
	/// Reused buffer for the top-down overlap query. Only the first 16 overlapping colliders are
	/// examined.
	/// </summary>
	private Collider[] colliderCache = new Collider[16];
	
	/// <summary>
	/// These timers advance by the scaled attack delta at the end of each Update, and the move
	/// lengths are compared against them.
	/// </summary>
	private float timeSinceJab;
	
	private float timeSincePunch;
	
	[NonSerialized]
	public float timeSinceKick;
	
	/// <summary>
	/// Block blend from 0 to 1 that LateUpdate uses to lerp the weapon and shield toward their
	/// block points.
	/// </summary>
	private float timeBlocking;
	
	/// <summary>
	/// Blend from 0 to 1 toward the non-combat pose. It rises at 1.5 per second inside a non-combat
	/// zone and falls at 3 per second outside. Any positive value blocks attacking, blocking,
	/// throwing and kicks.
	/// </summary>
	private float timeNotInCombat;
	
	/// <summary>
	/// Animator blend values. Update eases the idle-combat value toward its target at 2 per second
	/// and the sprint value at 5 per second.
	/// </summary>
	[NonSerialized]
	public float animIdleCombatCurrent;
	
	[NonSerialized]
	public float animIdleCombatDesired;
	
	[NonSerialized]
	public float animSprintCurrent;
	
	[NonSerialized]
	public float animSprintDesired;
	
	/// <summary>
	/// Charge from 0 to 1 of a held throw. While it is positive, normal attacks cannot start.
	/// </summary>
	[NonSerialized]
	public float throwCharge;

	
	[NonSerialized]
	public float dropCharge;
	 
	public LayerMask amplifyMotionEffectMaskNormal;
	
	public LayerMask amplifyMotionEffectMaskPunching;
	
	/// <summary>
	/// Pose captured when a recovery phase begins. States 3 and 7 can then blend from wherever the
	/// strike ended, including an early stop on a hit, back to the hold point.
	/// </summary>
	private Vector3 weaponLerpFromPos;
	
	private Vector3 weaponLerpFromForward;
	
	private Vector3 weaponLerpFromUp;
	
	private Vector3 shieldLerpFromPos;
	
	private Vector3 shieldLerpFromForward;
	
	private Vector3 shieldLerpFromUp;
	
	/// <summary>
	/// Set by SetArmVisibility. While it is false and nothing is held, Update re-shows the bare
	/// arms.
	/// </summary>
	private bool armsVisible;
	
	/// <summary>
	/// Subtracted from the shield's position when it is thrown, so the throw starts 0.3 units
	/// higher.
	/// </summary>
	private static Vector3 AddShieldPosWhenThrow = new Vector3(0f, -0.3f, 0f);
	
	/// <summary>
	/// Sibling PTTRPlayer and child FullBodyBipedIK, both found once in Awake and used throughout.
	/// </summary>
	private PTTRPlayer pttrPlayer;
	
	private FullBodyBipedIK fullBodyIk;
	
	/// <summary>
	/// Targets for the right shoulder effector that LateUpdate assigns while a shield is held,
	/// matched to the stab, swing, overhead or block pose.
	/// </summary>
	public Transform rightShoulderGoalStabbing;
	
	public Transform rightShoulderGoalSwinging;
	
	public Transform rightShoulderGoalOverhead;
	
	public Transform rightShoulderGoalBlocking;
	
	public Transform rightShoulderGoalStabbingWithoutShield;
	
	public Transform rightShoulderGoalSwingingWithoutShield;
	
	public Transform rightShoulderGoalOverheadWithoutShield;
	
	public Transform rightShoulderGoalBlockingWithoutShield;
	
	private const string _GrowVectorXS = "_GrowVectorX";
	
	private const string _GrowVectorYS = "_GrowVectorY";
	
	private const string _GrowVectorZS = "_GrowVectorZ";
	
	/// <summary>
	/// Counts pickup-button presses. Together with lastPickUpDownCount it lets a release pick
	/// something up only when the matching press did not already pick something up.
	/// </summary>
	private int numPickUpDowns;

	
	
	/// <summary>
	/// Reused screen-centre point for the crosshair and snipe rays. Its z is the camera's near clip
	/// plane.
	/// </summary>
	private Vector3 screenPos;
	
	private const float MinDistanceForFixPosition = 0.3f;
	
	private const float MinDistanceForFixPositionSqr = 0.3f;

	private const float GlobalWeaponSpeedMod = 0.85f;
	
	private const float StabSpeedMod = 0.85f;
	
	private const float SwingSpeedMod = 0.85f;
	
	private const float OverheadSpeedMod = 0.85f;
	
	/// <summary>
	/// Phase durations in seconds at base speed. The coroutines advance with the matching Speed
	/// constants, which are the reciprocals; e.g. 1 / 0.18887 ≈ 5.2946 for the stab windup.
	/// </summary>
	private const float StabWindupTime = 0.18887001f;
	
	private const float StabAttackTime = 0.141661f;
	
	private const float StabEndTime = 0.17f;
	
	private const float SwingWindupTime = 0.18887001f;
	
	private const float SwingAttack1Time = 0.085f;
	
	private const float SwingAttack2Time = 0.10625f;
	
	private const float SwingEndTime = 0.17f;
	
	private const float OverheadWindupTime = 0.141661f;
	
	private const float OverheadAttack1Time = 0.141661f;
	
	private const float OverheadAttack2Time = 0.141661f;
	
	private const float OverheadEndTime = 0.17f;
	
	/// <summary>
	/// Progress per second for each phase before the attack-speed multipliers. For example, at a
	/// combined multiplier of 2, a stab strike at 7.059106 per second takes about 0.071 s.
	/// </summary>
	private const float StabWindupSpeed = 5.2946467f;
	
	private const float StabAttackSpeed = 7.059106f;
	
	private const float StabEndSpeed = 5.882353f;
	
	/// <summary>
	/// Windup progress after which the woosh sound plays. If the windup ends first, the sound plays
	/// when the strike starts instead.
	/// </summary>
	private const float StabWindupWooshTime = 0.47053534f;
	
	private const float SwingWindupSpeed = 5.2946467f;
	
	private const float SwingAttack1Speed = 11.764706f;
	
	private const float SwingAttack2Speed = 9.411764f;
	
	private const float SwingEndSpeed = 5.882353f;
	
	private const float SwingWindupWooshTime = 0.47053534f;
	
	private const float OverheadWindupSpeed = 7.059106f;
	
	private const float OverheadAttack1Speed = 7.059106f;
	
	private const float OverheadAttack2Speed = 7.059106f;
	
	private const float OverheadEndSpeed = 5.882353f;
	
	private const float OverheadWindupWooshTime = 0.29408938f;
	
	/// <summary>
	/// Handles for the running stab and swing coroutines. A new stab stops the old stab, and a new
	/// swing stops the old swing, before starting.
	/// </summary>
	private Coroutine stabRoutine;
	
	private Coroutine swingCoroutine;
	
	/// <summary>
	/// Press count that last triggered a pickup; it starts at -1 so the first release can act.
	/// </summary>
	private int lastPickUpDownCount = -1;

	/// <summary>
	/// Writing this property also sets attackStoppingBlock to the same value and restamps
	/// isAttackingStartTime. Clearing it therefore frees blocking, and setting it restarts the
	/// timeout clock.
	/// </summary>
	private bool isAttacking
	{
		get
		{
			return isAttackingval;
		}
		set
		{
			isAttackingval = value;
			attackStoppingBlock = value;
			isAttackingStartTime = Time.time;
		}
	}
	
	public bool IsAttacking()
	{
		return isAttackingval;
	}

	
	/// <summary>
	/// Runs once. It hashes every animator parameter, resolves the glow property, resets the shared
	/// static swing counters and caches the PTTRPlayer and IK components that later callbacks rely
	/// on.
	/// </summary>
	private void Awake()
	{
		animationHashIdleCombat = Animator.StringToHash("IdleCombat");
		animationHashSprint = Animator.StringToHash("Sprint");
		animationHashBlock = Animator.StringToHash("Block");
		animationHashJab = Animator.StringToHash("Jab");
		animationHashPunch = Animator.StringToHash("Punch");
		animationHashUppercut = Animator.StringToHash("Uppercut");
		animationHashKick = Animator.StringToHash("Kick");
		animationHashShoot = Animator.StringToHash("Shoot");
		animationHashFlex = Animator.StringToHash("Flex");
		animationHashBerserk = Animator.StringToHash("Berserk");
		animationHashRiseUp = Animator.StringToHash("RiseUp");
		animationHashLowerDown = Animator.StringToHash("LowerDown");
		animationHashSmiteHandDrop = Animator.StringToHash("SmiteHandDrop");
		animationHashSmiteFinished = Animator.StringToHash("SmiteFinished");
		animationHashSlowTime = Animator.StringToHash("SlowTime");
		animationHashStoneSkin = Animator.StringToHash("StoneSkin");
		animationHashFireball = Animator.StringToHash("Fireball");
		animationHashFireballMirror = Animator.StringToHash("FireballMirror");
		animationHashExplosiveFireball = Animator.StringToHash("ExplosiveFireball");
		animationHashChaos = Animator.StringToHash("Chaos");
		animationHashDamageMist = Animator.StringToHash("DamageMist");
		animationHashDrain = Animator.StringToHash("Drain");
		animationHashAOEEntangle = Animator.StringToHash("AOEEntangle");
		animationHashRaiseDead = Animator.StringToHash("RaiseDead");
		animationHashDash = Animator.StringToHash("Dash");
		animationHashSpeedPower = Animator.StringToHash("Speed");
		animationHashStun = Animator.StringToHash("Stun");
		animationHashDamageTeleport = Animator.StringToHash("DamageTeleport");
		animationHashLightBlast = Animator.StringToHash("LightBlast");
		animationHashAOEHeal = Animator.StringToHash("AOEHeal");
		animationHashSymbol = Animator.StringToHash("Symbol");
		GlowIntensityProperty = Shader.PropertyToID("_Intensity");
		timeSinceSwing = 0f;
		timesSwung = 0;
		pttrPlayer = GetComponent<PTTRPlayer>();
		fullBodyIk = GetComponentInChildren<FullBodyBipedIK>();
	}
	
	/// <summary>
	/// Starts with arms, legs and finger gun hidden. It also caches the local positions of the
	/// bobbing points, which LateUpdate needs before its first run.
	/// </summary>
	private void OnEnable()
	{
		mainCamera = Camera.main;
		SetArmVisibility(false);
		SetLegVisibility(false);
		fingerGun.SetActive(false);
		footWeapon.isKick = true;
		// dontSetLayer keeps the object's existing layer; otherwise it goes on the VoxelWeapon
		// layer.
		if (!dontSetLayer)
		{
			base.gameObject.layer = LayerMask.NameToLayer("VoxelWeapon");
		}
		// The overlay renderers are built here, before anything can call the glow or stone-skin
		// helpers.
		InitGlowRenderers();
		weaponHoldPos = weaponHold.localPosition;
		weaponGunHoldPos = weaponGunHold.localPosition;
		blockPointPos = blockPoint.localPosition;
		blockPointAltPos = blockPointAlt.localPosition;
		weaponsShieldBlockPointPos = weaponsShieldBlockPoint.localPosition;
		nonCombatPointPos = nonCombatPoint.localPosition;
		shieldHoldPos = shieldHold.localPosition;
		shieldBlockPointPos = shieldBlockPoint.localPosition;
		shieldBlockPointAltPos = shieldBlockPointAlt.localPosition;
		// First-person arm renderers are set to cast no shadows.
		for (int i = 0; i < pttrPlayer.leftArmRenderers.Length; i++)
		{
			pttrPlayer.leftArmRenderers[i].shadowCastingMode = ShadowCastingMode.Off;
		}
		for (int j = 0; j < pttrPlayer.rightArmRenderers.Length; j++)
		{
			pttrPlayer.rightArmRenderers[j].shadowCastingMode = ShadowCastingMode.Off;
		}
		// Top-down mode moves the hit volumes and enlarges their damage radius: 2.5 times for the
		// kick and 2 times for the jab and punch. It also pulls the stab and swing markers toward
		// their parent by scaling their local positions.
		if (CameraManager.TopDownMode)
		{
			if (footWeapon && footWeapon.voxelWeapons != null && footWeapon.voxelWeapons.Length != 0)
			{
				footWeapon.voxelWeapons[0].transform.localPosition -= new Vector3(0.2f, 0f, 0f);
				footWeapon.voxelWeapons[0].damageRadius *= 2.5f;
			}
			if (armsWeapon && armsWeapon.voxelWeapons != null && armsWeapon.voxelWeapons.Length != 0)
			{
				armsWeapon.voxelWeapons[0].transform.localPosition = new Vector3(armsWeapon.voxelWeapons[0].transform.localPosition.x, -0.15f, armsWeapon.voxelWeapons[0].transform.localPosition.z);
				armsWeapon.voxelWeapons[0].damageRadius *= 2f;
			}
			if (punchWeapon && punchWeapon.voxelWeapons != null && punchWeapon.voxelWeapons.Length != 0)
			{
				punchWeapon.voxelWeapons[0].transform.localPosition = new Vector3(punchWeapon.voxelWeapons[0].transform.localPosition.x, -0.15f, 0f);
				punchWeapon.voxelWeapons[0].damageRadius *= 2f;
			}
			swing2.localPosition *= 0.6f;
			stab1.localPosition *= 0.1f;
			stab2.localPosition *= 0.6f;
			shieldSwing2.localPosition *= 0.6f;
			shieldStab1.localPosition *= 0.1f;
			shieldStab2.localPosition *= 0.6f;
		}
	}
	
	/// <summary>
	/// Destroys only the material copies made in InitGlowRenderers. The shared highlight material
	/// in the last slot belongs to EntityManager and is left alone.
	/// </summary>
	private void OnDestroy()
	{
		if (glowOuterInstances != null && glowOuterInstances.Length != 0)
		{
			for (int i = 0; i < glowOuterInstances.Length; i++)
			{
				DestroyImmediate(glowOuterInstances[i]);
			}
		}
		if (stoneSkinOuterInstances != null && stoneSkinOuterInstances.Length != 0)
		{
			for (int j = 0; j < stoneSkinOuterInstances.Length; j++)
			{
				DestroyImmediate(stoneSkinOuterInstances[j]);
			}
		}
	}
	
	/// <summary>
	/// Builds overlay materials from EntityManager.Instance.HightlightMaterials. Every slot except
	/// the last gets fresh copies of glowOuter and stoneSkinOuter carrying that slot's grow vector,
	/// and the last slot keeps the shared material. For example, with 3 highlight materials, 2
	/// copies of each kind are made and slot 2 is shared.
	/// </summary>
	private void InitGlowRenderers()
	{
		int growVectorXId = Shader.PropertyToID("_GrowVectorX");
		int growVectorYId = Shader.PropertyToID("_GrowVectorY");
		int growVectorZId = Shader.PropertyToID("_GrowVectorZ");
		Material[] glowMaterials = new Material[EntityManager.Instance.HightlightMaterials.Length];
		Material[] stoneSkinMaterials = new Material[EntityManager.Instance.HightlightMaterials.Length];
		int materialCount = glowMaterials.Length;
		int instanceCount = materialCount - 1;
		glowOuterInstances = new Material[instanceCount];
		stoneSkinOuterInstances = new Material[instanceCount];
		for (int i = 0; i < instanceCount; i++)
		{
			Material material = EntityManager.Instance.HightlightMaterials[i];
			glowOuterInstances[i] = new Material(glowOuter);
			glowOuterInstances[i].SetFloat(growVectorXId, material.GetFloat(growVectorXId));
			glowOuterInstances[i].SetFloat(growVectorYId, material.GetFloat(growVectorYId));
			glowOuterInstances[i].SetFloat(growVectorZId, material.GetFloat(growVectorZId));
			// Glow starts at intensity 0, so it stays invisible until SetGlowRenderers raises it.
			// Stone skin is fixed at intensity 1 with a grow vector 1.5 times larger.
			glowOuterInstances[i].SetFloat(GlowIntensityProperty, 0f);
			glowMaterials[i] = glowOuterInstances[i];
			stoneSkinOuterInstances[i] = new Material(stoneSkinOuter);
			stoneSkinOuterInstances[i].SetFloat(growVectorXId, material.GetFloat(growVectorXId) * 1.5f);
			stoneSkinOuterInstances[i].SetFloat(growVectorYId, material.GetFloat(growVectorYId) * 1.5f);
			stoneSkinOuterInstances[i].SetFloat(growVectorZId, material.GetFloat(growVectorZId) * 1.5f);
			stoneSkinOuterInstances[i].SetFloat(GlowIntensityProperty, 1f);
			stoneSkinMaterials[i] = stoneSkinOuterInstances[i];
		}
		// The final slot is filled after the loop, because the loop stops one short of
		// materialCount.
		glowMaterials[materialCount - 1] = EntityManager.Instance.HightlightMaterials[materialCount - 1];
		stoneSkinMaterials[materialCount - 1] = EntityManager.Instance.HightlightMaterials[materialCount - 1];
		int leftCount = armRenderers.Length;
		int rightCount = armRenderersRight.Length;
		int feetCount = feetRenderers.Length;
		glowRenderersLeft = new Renderer[leftCount];
		glowRenderersRight = new Renderer[rightCount];
		glowRenderersFeet = new Renderer[feetCount];
		stoneSkinRenderersLeft = new Renderer[leftCount];
		stoneSkinRenderersRight = new Renderer[rightCount];
		stoneSkinRenderersFeet = new Renderer[feetCount];
		// Each limb renderer gets two overlay children, one glow and one stone skin, both sharing
		// its mesh.
		for (int j = 0; j < leftCount; j++)
		{
			glowRenderersLeft[j] = CreateHighlightMeshRenderer(armRenderers[j], glowMaterials);
			stoneSkinRenderersLeft[j] = CreateHighlightMeshRenderer(armRenderers[j], stoneSkinMaterials);
		}
		for (int k = 0; k < rightCount; k++)
		{
			glowRenderersRight[k] = CreateHighlightMeshRenderer(armRenderersRight[k], glowMaterials);
			stoneSkinRenderersRight[k] = CreateHighlightMeshRenderer(armRenderersRight[k], stoneSkinMaterials);
		}
		for (int l = 0; l < feetCount; l++)
		{
			glowRenderersFeet[l] = CreateHighlightMeshRenderer(feetRenderers[l], glowMaterials);
			stoneSkinRenderersFeet[l] = CreateHighlightMeshRenderer(feetRenderers[l], stoneSkinMaterials);
		}
	}
	
	/// <summary>
	/// Creates a child object under the source renderer, at zero local offset and rotation and on
	/// the weapon highlight layer, sharing the source mesh. Shadows and light probes are off, and
	/// the renderer is returned disabled. The source needs a MeshFilter for the mesh lookup to
	/// work.
	/// </summary>
	private MeshRenderer CreateHighlightMeshRenderer(Renderer copyRenderer, Material[] mats)
	{
		GameObject highlightObject = new GameObject
		{
			layer = LayerManager.WeaponHighlightLayer,
			transform = 
			{
				parent = copyRenderer.transform
			}
		};
		highlightObject.transform.localPosition = default(Vector3);
		highlightObject.transform.localRotation = Quaternion.identity;
		highlightObject.AddComponent<MeshFilter>().sharedMesh = copyRenderer.GetComponent<MeshFilter>().sharedMesh;
		MeshRenderer meshRenderer = highlightObject.AddComponent<MeshRenderer>();
		meshRenderer.sharedMaterials = mats;
		meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
		meshRenderer.receiveShadows = false;
		meshRenderer.lightProbeUsage = LightProbeUsage.Off;
		meshRenderer.enabled = false;
		return meshRenderer;
	}
	
	/// <summary>
	/// Sets whether weapons can be stored, then attaches any inspector-assigned items.
	/// </summary>
	private IEnumerator Start()
	{
		canStoreWeapons = GameManager.IsBeneath;
		// Each preset item is cleared from its field before being passed to PickUpWeapon.
		// Otherwise PickUpWeapon would see it as the old held item and drop it. With no preset
		// items, the arms are shown unless the player is in a non-combat zone.
		if (currentWeapon || currentShield)
		{
			if (currentWeapon)
			{
				Weapon weapon = currentWeapon;
				currentWeapon = null;
				PickUpWeapon(weapon);
			}
			if (currentShield)
			{
				Weapon startShield = currentShield;
				currentShield = null;
				PickUpWeapon(startShield);
			}
		}
		else
		{
			SetArmVisibility(!GameManager.InNonCombatZone);
		}
		yield return null;
	}
	
	/// <summary>
	/// Runs the per-frame input and state machine. It first updates animator speed and blends, then
	/// resolves blocking, then either starts a new action or advances the running one. It ends by
	/// advancing the move timers.
	/// </summary>
	private void Update()
	{
		// Counts down the lockout set by HeldWeaponBroke; attacks start only once it is at or
		// below zero.
		if (delayAttackTime > 0f)
		{
			delayAttackTime -= Time.deltaTime;
		}
		// Animator speed is 1.6 under speed power and 1 otherwise. During enemy slow time at speed
		// 1 it becomes 1 / DesiredTimeScale, so a time scale of 0.25 gives speed 4. Speed power
		// takes precedence over slow time.
		if (pttrPlayer.speedPowerTime > 0f)
		{
			handsAnimator.speed = SpeedPowerAttackMultiplier;
		}
		else
		{
			handsAnimator.speed = 1f;
		}
		if (EnemyManager.EnemySlowTime && handsAnimator.speed == 1f)
		{
			handsAnimator.speed = 1f / TimeScaleManager.DesiredTimeScale;
		}
		else if (!EnemyManager.EnemySlowTime && handsAnimator.speed != 1f && !(pttrPlayer.speedPowerTime > 0f))
		{
			handsAnimator.speed = 1f;
		}
		// The combat idle pose is wanted while the player is controllable and within 10 s of
		// combat. Jumping forces it on and sprint off, and losing control forces sprint off.
		animIdleCombatDesired = ((PTTRPlayer.CanControl && pttrPlayer.timeSinceCombat < 10f) ? 1f : 0f);
		float sprintDesired = animSprintDesired;
		float idleCombatDesired = animIdleCombatDesired;
		if (!PTTRPlayer.CanControl)
		{
			sprintDesired = 0f;
		}
		else if (pttrPlayer.IsJumping() && PTTRPlayer.CanControl)
		{
			sprintDesired = 0f;
			idleCombatDesired = 1f;
		}
		// Eases toward the target at 2 per second, clamped so it never overshoots. The animator
		// parameter is written only on frames where the value moves.
		if (animIdleCombatCurrent < idleCombatDesired)
		{
			animIdleCombatCurrent += Time.deltaTime * 2f;
			if (animIdleCombatCurrent > idleCombatDesired)
			{
				animIdleCombatCurrent = idleCombatDesired;
			}
			handsAnimator.SetFloat(animationHashIdleCombat, animIdleCombatCurrent);
		}
		else if (animIdleCombatCurrent > idleCombatDesired)
		{
			animIdleCombatCurrent -= Time.deltaTime * 2f;
			if (animIdleCombatCurrent < idleCombatDesired)
			{
				animIdleCombatCurrent = idleCombatDesired;
			}
			handsAnimator.SetFloat(animationHashIdleCombat, animIdleCombatCurrent);
		}
		if (animSprintCurrent < sprintDesired)
		{
			animSprintCurrent += Time.deltaTime * 5f;
			if (animSprintCurrent > sprintDesired)
			{
				animSprintCurrent = sprintDesired;
			}
			handsAnimator.SetFloat(animationHashSprint, animSprintCurrent);
		}
		else if (animSprintCurrent > sprintDesired)
		{
			animSprintCurrent -= Time.deltaTime * 5f;
			if (animSprintCurrent < sprintDesired)
			{
				animSprintCurrent = sprintDesired;
			}
			handsAnimator.SetFloat(animationHashSprint, animSprintCurrent);
		}
		if (PTTRPlayer.CanControl)
		{
			// The attack button is index 2, or 5 when SwapAttackThrow is set; the throw button is
			// the other one.
			if ((InputSystem.SwapAttackThrow ? InputSystem.GetButtonDown(5) : InputSystem.GetButtonDown(2)))
			{
				attackStartTime = Time.realtimeSinceStartup;
			}
		}
		// Every pickup press is counted, whether or not anything is targeted.
		bool pickUpPressed = PTTRPlayer.CanControl && InputSystem.GetButtonDown(3);
		if (pickUpPressed)
		{
			numPickUpDowns++;
		}
		// A hold past 0.2 s keeps swingAttack true every frame, so a new swing starts as soon as
		// the previous one clears isAttacking. A quicker release instead starts a stab or jab.
		float attackHeldTime = Time.realtimeSinceStartup - attackStartTime;
		bool swingAttack = PTTRPlayer.CanControl && throwCharge <= 0f && (forceSwingAttack || (attackHeldTime > 0.2f && (InputSystem.SwapAttackThrow ? InputSystem.GetButton(5) : InputSystem.GetButton(2))));
		bool doAttack = false;
		// An attack needs no throw charge, no lockout, not being in the Beneath hub and being
		// fully in combat.
		if (swingAttack || forceStabAttack || (PTTRPlayer.CanControl && (InputSystem.SwapAttackThrow ? InputSystem.GetButtonUp(5) : InputSystem.GetButtonUp(2))))
		{
			if (throwCharge <= 0f && delayAttackTime <= 0f && !GameManager.IsBeneathHub && !(timeNotInCombat > 0f))
			{
				doAttack = true;
			}
		}
		// The block button is index 7, or 10 when SwapBlockRun is set. A forced swing overrides
		// blocking.
		bool blockHeld = PTTRPlayer.CanControl && !forceSwingAttack && ((!InputSystem.SwapBlockRun) ? InputSystem.GetButton(7) : InputSystem.GetButton(10)) && !GameManager.IsBeneathHub && !(timeNotInCombat > 0f);
		bool blocking = false;
		// Skipped while an attack holds attackStoppingBlock or while sniping. Otherwise, an attack
		// this frame takes priority over a held block.
		if (!attackStoppingBlock && !isSniping)
		{
			blocking = !doAttack && blockHeld;
			// Start and end actions are sent only on the edge where timeBlocking crosses zero, so
			// each block produces one pair of messages.
			if (NetworkManager.IsMultiplayer)
			{
				if (timeBlocking <= 0f && blocking)
				{
					NetPlayerManager.Instance.SendPlayerAction(NetPlayerModel.Action_BlockStart);
				}
				else if (timeBlocking > 0f && !blocking)
				{
					NetPlayerManager.Instance.SendPlayerAction(NetPlayerModel.Action_BlockEnd);
				}
			}
			if (CameraManager.TopDownMode)
			{
				if (timeBlocking <= 0f && blocking)
				{
					pttrPlayer.thirdPersonModel.HandleAction(NetPlayerModel.Action_BlockStart);
				}
				else if (timeBlocking > 0f && !blocking)
				{
					pttrPlayer.thirdPersonModel.HandleAction(NetPlayerModel.Action_BlockEnd);
				}
			}
			// Uses unscaled time during enemy slow time, so block speed stays tied to real time.
			if (blocking && timeBlocking < 1f)
			{
				timeBlocking += ((EnemyManager.EnemySlowTime ? Time.unscaledDeltaTime : Time.deltaTime) * BlockSpeed);
			}
			else if (!blocking && timeBlocking > 0f)
			{
				timeBlocking -= ((EnemyManager.EnemySlowTime ? Time.unscaledDeltaTime : Time.deltaTime) * BlockSpeedStopping);
			}
			// Clamped to 0..1 because the increments can overshoot either end.
			timeBlocking = Mathf.Clamp01(timeBlocking);
			EntityManager.MainPlayer.blocking = blocking;
			// With a shield, the Block animator bool is left untouched; LateUpdate's shield block
			// pose handles it.
			if (!currentShield && handsAnimator.isActiveAndEnabled)
			{
				handsAnimator.SetBool(animationHashBlock, blocking);
			}
		}
		// New actions, pickups and highlights are only considered when no attack is running and
		// the player is not sniping. The else branch below instead advances running moves.
		if (!isAttacking && !isSniping)
		{
			if (!GameManager.IsDead)
			{
				if (!GameManager.IsArena || !GameManager.ArenaEnd)
				{
					// Re-shows bare arms that something else hid, unless the player is in a
					// non-combat zone or pttrPlayer.hideArms is set.
					if (!armsVisible && currentWeapon == null && !isKicking)
					{
						SetArmVisibility(!GameManager.InNonCombatZone && !pttrPlayer.hideArms);
						SetLegVisibility(false);
					}
				}
			}
			// Weapon pickup is off while raging or under the PunchingOnly modifier. World buttons
			// stay usable either way.
			bool canPickUpWeapons = !isSniping && !EntityManager.MainPlayer.raging && !LevelModifiers.IsModifierSet(LevelModifiers.Modifier.PunchingOnly, skipCheck: false);
			bool canUseButtons = true;
			if (canPickUpWeapons || canUseButtons)
			{
				bool highlighted = false;
				WeaponChild weaponChild = null;
				WorldButton worldButton = null;
				if (!CameraManager.TopDownMode)
				{
					// First-person targeting starts from a direct raycast out of the screen
					// centre, reaching 3 units.
					screenPos.x = Screen.width * 0.5f;
					screenPos.y = Screen.height * 0.5f;
					screenPos.z = mainCamera.nearClipPlane;
					Ray ray = mainCamera.ScreenPointToRay(screenPos);
					if (Physics.Raycast(ray, out var hitInfo, 3f, weaponPickupMask))
					{
						if (canPickUpWeapons)
						{
							weaponChild = hitInfo.collider.GetComponent<WeaponChild>();
						}
						if (!weaponChild)
						{
							worldButton = hitInfo.collider.GetComponent<WorldButton>();
						}
					}
					// Wider sphere casts run only while no weapon with a parentWeapon has been
					// found and no button is targeted. The two narrow casts (radius 0.075 and
					// 0.15) accept a weapon only if a cast against weaponPickupMask hits within
					// 0.075 units of the weapon-only hit.
					if (canPickUpWeapons && worldButton == null && ((weaponChild == null || weaponChild.parentWeapon == null) && Physics.SphereCast(ray, 0.075f, out hitInfo, 3f, weaponOnlyPickupMask) && Physics.SphereCast(ray, 0.075f, out var smallPickupHit, 3f, weaponPickupMask) && Mathf.Abs(hitInfo.distance - smallPickupHit.distance) < 0.075f))
					{
						weaponChild = hitInfo.collider.GetComponent<WeaponChild>();
						if (!weaponChild)
						{
							worldButton = hitInfo.collider.GetComponent<WorldButton>();
						}
					}
					if (canPickUpWeapons && worldButton == null && ((weaponChild == null || weaponChild.parentWeapon == null) && Physics.SphereCast(ray, 0.15f, out hitInfo, 3f, weaponOnlyPickupMask) && Physics.SphereCast(ray, 0.15f, out var mediumPickupHit, 3f, weaponPickupMask) && Mathf.Abs(hitInfo.distance - mediumPickupHit.distance) < 0.075f))
					{
						weaponChild = hitInfo.collider.GetComponent<WeaponChild>();
						if (!weaponChild)
						{
							worldButton = hitInfo.collider.GetComponent<WorldButton>();
						}
					}
					// The 0.3 and 0.6 casts re-aim a raycast at a point 0.05 inside the hit
					// collider, starting from the collider's closest point to the camera. They
					// keep only what that ray finds on weaponPickupMask, then restore the ray
					// direction for the next cast.
					if (canPickUpWeapons && worldButton == null && ((weaponChild == null || weaponChild.parentWeapon == null) && Physics.SphereCast(ray, 0.3f, out hitInfo, 3f, weaponOnlyPickupMask)))
					{
						weaponChild = hitInfo.collider.GetComponent<WeaponChild>();
						if (weaponChild)
						{
							Vector3 originalDirection = ray.direction;
							Vector3 closestPoint = hitInfo.collider.ClosestPoint(ray.origin);
							closestPoint += (hitInfo.collider.bounds.center - closestPoint).normalized * 0.05f;
							ray.direction = (closestPoint - ray.origin).normalized;
							if (Physics.Raycast(ray, out hitInfo, 3f, weaponPickupMask))
							{
								weaponChild = hitInfo.collider.GetComponent<WeaponChild>();
							}
							else
							{
								weaponChild = null;
							}
							ray.direction = originalDirection;
						}
					}
					if (canPickUpWeapons && worldButton == null && ((weaponChild == null || weaponChild.parentWeapon == null) && Physics.SphereCast(ray, 0.6f, out hitInfo, 3f, weaponOnlyPickupMask)))
					{
						weaponChild = hitInfo.collider.GetComponent<WeaponChild>();
						if (weaponChild)
						{
							Vector3 originalDirection = ray.direction;
							Vector3 closestPoint = hitInfo.collider.ClosestPoint(ray.origin);
							closestPoint += (hitInfo.collider.bounds.center - closestPoint).normalized * 0.05f;
							ray.direction = (closestPoint - ray.origin).normalized;
							if (Physics.Raycast(ray, out hitInfo, 3f, weaponPickupMask))
							{
								weaponChild = hitInfo.collider.GetComponent<WeaponChild>();
							}
							else
							{
								weaponChild = null;
							}
							ray.direction = originalDirection;
						}
					}
				}
				else
				{
					// Top-down targeting instead overlaps a capsule one unit ahead of the player,
					// 1 unit in radius, with end points one unit above and below. The scan stops
					// at the first collider carrying a WorldButton, or, when pickup is allowed, a
					// WeaponChild.
					Vector3 capsuleCenter = EntityManager.MainPlayerTransform.position + EntityManager.MainPlayerTransform.forward;
					int hitCount = Physics.OverlapCapsuleNonAlloc(capsuleCenter + Vector3.down, capsuleCenter + Vector3.up, 1f, colliderCache, weaponPickupMask);
					for (int i = 0; i < hitCount; i++)
					{
						Collider collider = colliderCache[i];
						worldButton = collider.GetComponent<WorldButton>();
						if (worldButton != null)
						{
							break;
						}
						if (!canPickUpWeapons || worldButton)
						{
							continue;
						}
						weaponChild = collider.GetComponent<WeaponChild>();
						if (weaponChild != null)
						{
							break;
						}
					}
				}
				// Items reserved for enemies or marked as static non-weapons are ignored. The
				// stored weapon is marked that way by SwapStoreWeapon.
				if (weaponChild != null && weaponChild.parentWeapon != null && !weaponChild.parentWeapon.mustBePickedUpByEnemyFirst && !weaponChild.parentWeapon.isStaticNonWeapon)
				{
					// A press picks up at once and records its count. A release picks up only if
					// that press did not already pick something up, e.g. when the button was
					// pressed before aiming at the item.
					bool buttonUp = InputSystem.GetButtonUp(3);
					if (pickUpPressed || buttonUp)
					{
						bool doPickUp = false;
						if (pickUpPressed)
						{
							lastPickUpDownCount = numPickUpDowns;
							doPickUp = true;
						}
						else if (buttonUp && lastPickUpDownCount != numPickUpDowns)
						{
							doPickUp = true;
						}
						if (doPickUp)
						{
							// Beneath items go into the inventory and their pickup object is
							// destroyed. A shop item must be bought first, and if BuyItem returns
							// false nothing happens.
							if (weaponChild.parentWeapon is BeneathItemPickup)
							{
								BeneathItemPickup beneathItemPickup = (BeneathItemPickup)(object)weaponChild.parentWeapon;
								BeneathItemInfo itemInfo = Beneath.GetItemInfo(beneathItemPickup.item);
								if (!beneathItemPickup.isInShop || Beneath.BuyItem(itemInfo.itemType))
								{
									if (beneathItemPickup.isInShop)
									{
										JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("ItemBuy"), EntityManager.MainPlayerTransformPosition, EntityManager.MainPlayerTransform);
									}
									else
									{
										JALVIRIOSoundManager.PlayOneShot("ItemPickup", weaponChild.parentWeapon.transform.position);
									}
									pttrPlayer.AddItemFromInfo(itemInfo);
									beneathItemPickup.DestroyItem();
								}
							}
							else if (!weaponChild.parentWeapon.isInShop || Beneath.BuyWeapon(weaponChild.parentWeapon))
							{
								// With storage available and the slot empty, the held weapon is
								// stored rather than dropped before a non-shield weapon is taken.
								if (canStoreWeapons && !hasStoredWeapon && currentWeapon && !weaponChild.parentWeapon.isShield)
								{
									SwapStoreWeapon();
								}
								PickUpWeapon(weaponChild.parentWeapon);
							}
						}
					}
					else
					{
						// With no press or release this frame, the target is highlighted and its
						// prompt shown. Shop prompts include the gold cost.
						highlighted = true;
						bool isItem = weaponChild.parentWeapon is BeneathItemPickup;
						if (!weaponChild.parentWeapon.isInShop)
						{
							EntityManager.HighlightWeapon(weaponChild.parentWeapon, shop: false, isItem);
							if (isItem)
							{
								BeneathItemInfo itemInfo = Beneath.GetItemInfo(((BeneathItemPickup)(object)weaponChild.parentWeapon).item);
								InteractUI.ShowInteract(LocalisationManager.TranslateAndReplace("collect {REPLITEM}", "{REPLITEM}", itemInfo.name), false, itemInfo.description, true);
							}
						}
						else if (isItem)
						{
							EntityManager.HighlightWeapon(weaponChild.parentWeapon, shop: true, isItem: true);
							BeneathItemInfo itemInfo = Beneath.GetItemInfo(((BeneathItemPickup)(object)weaponChild.parentWeapon).item);
							InteractUI.ShowInteract(LocalisationManager.TranslateAndReplace("buy {REPLITEM} for {REPLCOST}", "{REPLITEM}", itemInfo.name, "{REPLCOST}", "<color=#" + Beneath.GoldColourHex + ">" + Beneath.GetItemCost() + " Gold</color>"), false, itemInfo.description, true);
						}
						else
						{
							EntityManager.HighlightWeapon(weaponChild.parentWeapon, shop: true, isItem: false);
							InteractUI.ShowInteract(LocalisationManager.TranslateAndReplace("buy for {REPLCOST}", "{REPLCOST}", "<color=#" + Beneath.GoldColourHex + ">" + weaponChild.parentWeapon.ModifiedCost() + " Gold</color>"), false, null, true);
						}
					}
				}
				else if (worldButton && !worldButton.tempCantUse)
				{
					// Pressing activates the button, otherwise it is highlighted. Buttons flagged
					// tempCantUse are neither pressed nor highlighted.
					if (PTTRPlayer.CanControl && InputSystem.GetButtonDown(3))
					{
						worldButton.PressButton();
					}
					else
					{
						highlighted = true;
						EntityManager.HighlightButton(worldButton);
					}
				}
				// Clears any highlight from an earlier frame when nothing was targeted this frame.
				if (!highlighted)
				{
					EntityManager.HighlightWeapon(null, shop: false, isItem: false);
					EntityManager.HighlightButton(null);
				}
			}
			// Fills in about 0.67 s inside a non-combat zone and drains in about 0.33 s outside,
			// clamped to 0..1.
			if (GameManager.InNonCombatZone)
			{
				if (timeNotInCombat < 1f)
				{
					timeNotInCombat += Time.deltaTime * 1.5f;
					if (timeNotInCombat > 1f)
					{
						timeNotInCombat = 1f;
					}
				}
			}
			else if (timeNotInCombat > 0f)
			{
				timeNotInCombat -= Time.deltaTime * 3f;
				if (timeNotInCombat < 0f)
				{
					timeNotInCombat = 0f;
				}
			}
			if (doAttack)
			{
				// Attack speed is fixed for this attack. A held block button, or
				// forceOverheadSwingAttack, makes weapon swings overhead and bare-hand swings
				// uppercuts.
				currentAttackSpeed = (((pttrPlayer.speedPowerTime > 0f) ? SpeedPowerAttackMultiplier : 1f) * pttrPlayer.playerClassObj.attackSpeedMultiplier) * AttackSpeedFromItem();
				forceSwingAttack = false;
				forceStabAttack = false;
				// Zeroing timeBlocking lets LateUpdate leave the block pose immediately.
				timeBlocking = 0f;
				bool _overheadSwing = forceOverheadSwingAttack || blockHeld;
				forceOverheadSwingAttack = false;
				if (currentWeapon != null)
				{
					// Guns fire through StartAttacking, and breakOnAttack weapons break and are
					// replaced. Other weapons stab on a quick press or swing on a hold, restarting
					// any coroutine of the same kind.
					if (currentWeapon.IsGun())
					{
						currentWeapon.StartAttacking();
						pttrPlayer.CombatInfluence();
					}
					else if (currentWeapon.breakOnAttack)
					{
						currentWeapon.BreakAndReplace(base.transform.forward, true);
					}
					else if (!swingAttack)
					{
						if (stabRoutine != null)
						{
							StopCoroutine(stabRoutine);
						}
						stabRoutine = StartCoroutine(Stab());
					}
					else
					{
						timesSwung++;
						timeSinceSwing = 0f;
						pttrPlayer.CombatInfluence();
						overheadSwing = _overheadSwing;
						if (swingCoroutine != null)
						{
							StopCoroutine(swingCoroutine);
						}
						swingCoroutine = StartCoroutine(Swing());
					}
				}
				else
				{
					// Bare hands: holding a shield turns every attack into a punch or uppercut.
					// isAttacking is set before the trigger, so Update's else branch times the
					// move from the next frame.
					if (currentShield)
					{
						swingAttack = true;
					}
					isAttacking = true;
					if (!swingAttack)
					{
						timeSinceJab = 0f;
						jabbing = true;
						pttrPlayer.CombatInfluence();
						handsAnimator.SetTrigger(animationHashJab);
						if (NetworkManager.IsMultiplayer)
						{
							NetPlayerManager.Instance.SendPlayerAction(NetPlayerModel.Action_Stab);
						}
						StartCoroutine(JabAttack());
					}
					else
					{
						timesSwung++;
						timeSinceSwing = 0f;
						timeSincePunch = 0f;
						punching = true;
						pttrPlayer.CombatInfluence();
						// A held block button turns the punch into an uppercut, with its own
						// trigger and network action.
						bool isPunch = !blockHeld;
						handsAnimator.SetTrigger(isPunch ? animationHashPunch : animationHashUppercut);
						if (NetworkManager.IsMultiplayer)
						{
							if (isPunch)
							{
								NetPlayerManager.Instance.SendPlayerAction(NetPlayerModel.Action_Swing);
							}
							else
							{
								NetPlayerManager.Instance.SendPlayerAction(NetPlayerModel.Action_Uppercut);
							}
						}
						StartCoroutine(PunchAttack());
					}
				}
			}
			else if (!canStoreWeapons && currentWeapon != null && PTTRPlayer.CanControl && InputSystem.GetButtonDown(4))
			{
				// When storing is off, the drop button (4) drops the weapon first; a shield is
				// dropped only when no weapon is held.
				DropWeapon();
			}
			else if (!canStoreWeapons && currentShield != null && PTTRPlayer.CanControl && InputSystem.GetButtonDown(4))
			{
				DropShield();
			}
			else
			{
				// When storing is on, the drop button swaps the held and stored weapons. It plays
				// the pickup sound of whichever weapon is being moved; with only a shield held,
				// the shield is dropped.
				if (canStoreWeapons && (storedWeapon != null || currentWeapon != null || currentShield != null) && !pttrPlayer.raging && PTTRPlayer.CanControl && InputSystem.GetButtonDown(4))
				{
					if (storedWeapon || currentWeapon)
					{
						if (currentWeapon)
						{
							currentWeapon.PlayPickupSound();
						}
						else
						{
							storedWeapon.PlayPickupSound(base.transform.position);
						}
						SwapStoreWeapon();
					}
					else
					{
						if (currentShield)
						{
							DropShield();
						}
					}
				}
				else if ((currentWeapon != null || currentShield != null) && PTTRPlayer.CanControl && (forceThrowHeld || ((!InputSystem.SwapAttackThrow) ? InputSystem.GetButton(5) : InputSystem.GetButton(2))) && !(timeNotInCombat > 0f))
				{
					// Holding the throw button, or forceThrowHeld, fills the charge. It uses
					// unscaled time during enemy slow time or Superhot mode.
					throwCharge += ((EnemyManager.EnemySlowTime || SuperhotMaterials.DoSuperhot) ? Time.unscaledDeltaTime : Time.deltaTime) * ThrowChargeSpeed;
					if (throwCharge > 1f)
					{
						throwCharge = 1f;
					}
				}
				else if (currentWeapon != null && throwCharge > 0f)
				{
					// Releasing the throw button with charge throws along the camera's forward, or
					// the player's forward in top-down mode. A full charge gives force 30 times
					// throwForceMod and damage multiplier 1. The release time is recorded on the
					// player.
					if ((InputSystem.SwapAttackThrow ? (!InputSystem.GetButton(2)) : (!InputSystem.GetButton(5))) && !(timeNotInCombat > 0f))
					{
						if (CameraManager.TopDownMode)
						{
							ThrowWeapon(base.transform.forward * (Mathf.Lerp(ThrowWeaponForceMin, ThrowWeaponForceMax, throwCharge) * currentWeapon.throwForceMod), Mathf.Lerp(ThrowDamageMultiplierMin, ThrowDamageMultiplierMax, throwCharge));
						}
						else
						{
							ThrowWeapon(mainCamera.transform.forward * (Mathf.Lerp(ThrowWeaponForceMin, ThrowWeaponForceMax, throwCharge) * currentWeapon.throwForceMod), Mathf.Lerp(ThrowDamageMultiplierMin, ThrowDamageMultiplierMax, throwCharge));
						}
						throwCharge = 0f;
						pttrPlayer.lastThrowTime = Time.realtimeSinceStartup;
					}
				}
				else if (currentShield != null && throwCharge > 0f && (InputSystem.SwapAttackThrow ? (!InputSystem.GetButton(2)) : (!InputSystem.GetButton(5))) && !(timeNotInCombat > 0f))
				{
					// Shield throws use the same charge curves with the shield's own
					// throwForceMod.
					ThrowShield((CameraManager.TopDownMode ? base.transform.forward : mainCamera.transform.forward) * (Mathf.Lerp(ThrowWeaponForceMin, ThrowWeaponForceMax, throwCharge) * currentShield.throwForceMod), Mathf.Lerp(ThrowDamageMultiplierMin, ThrowDamageMultiplierMax, throwCharge));
					throwCharge = 0f;
					pttrPlayer.lastThrowTime = Time.realtimeSinceStartup;
				}
				else if (PTTRPlayer.CanControl && Time.frameCount > GameManager.PausedFrame + 30 && InputSystem.GetButton(6) && !LevelModifiers.IsModifierSet(LevelModifiers.Modifier.PunchingOnly, skipCheck: false) && !GameManager.IsBeneathHub && !(timeNotInCombat > 0f))
				{
					// The kick button (6) acts only more than 30 frames after
					// GameManager.PausedFrame, and never under PunchingOnly, in the hub or while
					// not fully in combat. What it does depends on the class.
					pttrPlayer.numKicks++;
					currentAttackSpeed = (((pttrPlayer.speedPowerTime > 0f) ? SpeedPowerAttackMultiplier : 1f) * pttrPlayer.playerClassObj.attackSpeedMultiplier) * AttackSpeedFromItem();
					// Default, Brawler and Mauler kick: the legs are shown, the foot volume is
					// armed after KickDamageStart, and Update ends the kick at KickLength.
					if (pttrPlayer.playerClass == PTTRPlayer.PlayerClass.Default || pttrPlayer.playerClass == PTTRPlayer.PlayerClass.Brawler || pttrPlayer.playerClass == PTTRPlayer.PlayerClass.Mauler)
					{
						isAttacking = true;
						isKicking = true;
						timeSinceKick = 0f;
						SetLegVisibility(show: true);
						handsAnimator.SetTrigger(animationHashKick);
						StartCoroutine(FootAttack());
						if (NetworkManager.IsMultiplayer)
						{
							NetPlayerManager.Instance.SendPlayerAction(NetPlayerModel.Action_Kick);
						}
						if (CameraManager.TopDownMode)
						{
							pttrPlayer.thirdPersonModel.HandleAction(NetPlayerModel.Action_Kick);
						}
					}
					else if ((pttrPlayer.playerClass == PTTRPlayer.PlayerClass.Warlock || pttrPlayer.playerClass == PTTRPlayer.PlayerClass.Sorcerer) && timeSinceKick > 0.5f && CharacterManager.player.kickCooldown >= 0.33333334f && fireballWeapon.CanAttack())
					{
						// Warlock and Sorcerer fireballs need 0.5 s since the last one, a
						// kickCooldown of at least one third and a fireball weapon ready to fire.
						// Each shot spends a third of kickCooldown.
						CharacterManager.player.kickCooldown -= 0.33333334f;
						isAttacking = true;
						timeSinceKick = 0f;
						if (currentShield)
						{
							DropShield();
						}
						// Drops any shield and shows the left arm so the fireball animation has a
						// free hand.
						SetArmsIKForCurrentWeapons(leftArmAnimation: true);
						handsAnimator.SetTrigger(animationHashFireball);
						StartCoroutine(FireballAttack());
						if (NetworkManager.IsMultiplayer)
						{
							NetPlayerManager.Instance.SendPlayerAction(NetPlayerModel.Action_Fireball);
						}
					}
					else if ((pttrPlayer.playerClass == PTTRPlayer.PlayerClass.Vanguard || pttrPlayer.playerClass == PTTRPlayer.PlayerClass.Guardian) && CharacterManager.player.staminaPowerCooldown >= 1f && (currentWeapon || currentShield))
					{
						// Vanguard and Guardian charge the held weapon and shield when
						// staminaPowerCooldown is full, emptying both cooldowns.
						JALVIRIOSoundManager.PlayOneShot("PowerChargeWeapon", base.transform.position);
						timeSinceKick = 0f;
						CharacterManager.player.kickCooldown = 0f;
						CharacterManager.player.staminaPowerCooldown = 0f;
						if (currentWeapon)
						{
							EntityManager.ChargeWeapon(currentWeapon);
						}
						if (currentShield)
						{
							EntityManager.ChargeWeapon(currentShield);
						}
						if (NetworkManager.IsMultiplayer)
						{
							NetPlayerManager.Instance.SendPlayerAction(NetPlayerModel.Action_ChargeWeapon);
						}
					}
					else if ((pttrPlayer.playerClass == PTTRPlayer.PlayerClass.Spectre || pttrPlayer.playerClass == PTTRPlayer.PlayerClass.Wraith) && timeSinceKick > 0.5f && CharacterManager.player.kickCooldown >= 0.5f && (!GameManager.IsBeneath || Beneath.CurrentArea != 5 || Beneath.CurrentLevel != 1 || Beneath.InBossFight || Beneath.InBossFightIntro))
					{
						// Spectre and Wraith dash for half of kickCooldown. It is blocked on
						// Beneath area 5 level 1 unless the boss fight or its intro is running.
						CharacterManager.player.kickCooldown -= 0.5f;
						timeSinceKick = 0f;
						JALVIRIOSoundManager.PlayOneShot("PowerDash", base.transform.position, base.transform);
						handsAnimator.SetTrigger("Dash");
						pttrPlayer.Dash(pttrPlayer.playerClass == PTTRPlayer.PlayerClass.Wraith);
					}
					else if ((pttrPlayer.playerClass == PTTRPlayer.PlayerClass.Corrupted || pttrPlayer.playerClass == PTTRPlayer.PlayerClass.Necromancer) && CharacterManager.player.staminaPowerCooldown >= 1f)
					{
						// Corrupted and Necromancer need a full staminaPowerCooldown and empty
						// both cooldowns. They spawn a drain area 0.4 below the look target.
						CharacterManager.player.kickCooldown = 0f;
						CharacterManager.player.staminaPowerCooldown = 0f;
						timeSinceKick = 0f;
						JALVIRIOSoundManager.PlayOneShot("PowerDrainFire", base.transform.position, base.transform);
						handsAnimator.SetTrigger(animationHashDrain);
						Vector3 position = pttrPlayer.GetTargetLookAtPosition();
						position.y -= 0.4f;
						EntityManager.CreateDrainAOE(position);
						if (NetworkManager.IsMultiplayer)
						{
							NetPlayerManager.Instance.SendPlayerAction(NetPlayerModel.Action_Drain);
						}
					}
				}
			}
			// Charge is reset when nothing is held, e.g. after a drop part-way through charging.
			if (currentWeapon == null && currentShield == null)
			{
				throwCharge = 0f;
			}
		}
		else
		{
			// A move or snipe is running: clear the highlight, then decide whether bare-hand moves
			// and kicks have ended.
			EntityManager.HighlightWeapon(null);
			if (!isKicking && currentWeapon == null)
			{
				bool wasAttacking = isAttacking;
				float jabLength = JabLength;
				float punchLength = PunchLength;
				if (SuperhotMaterials.DoSuperhot)
				{
					jabLength -= 0.15f;
					punchLength -= 0.15f;
				}
				// Rewriting isAttacking each frame also re-sets attackStoppingBlock, which the
				// next step narrows to the can-block window. For a punch, blocking is held off
				// until 0.6167 and the attack ends at 0.75.
				isAttacking = (jabbing && timeSinceJab < jabLength) || (punching && timeSincePunch < punchLength);
				if (isAttacking && attackStoppingBlock)
				{
					attackStoppingBlock = (jabbing && timeSinceJab < JabLengthBeforeCanBlock) || (punching && timeSincePunch < PunchLengthBeforeCanBlock);
				}
				else if (wasAttacking && !isAttacking)
				{
					jabbing = false;
					punching = false;
					armsWeapon.StopAttacking();
					punchWeapon.StopAttacking();
				}
			}
			if (isKicking)
			{
				// Kicks follow the same pattern with KickLength and KickLengthBeforeCanBlock. At
				// the end, the foot volume stops and the legs are hidden.
				bool wasKicking = isAttacking;
				isAttacking = timeSinceKick < KickLength;
				if (isAttacking && attackStoppingBlock)
				{
					attackStoppingBlock = timeSinceKick < KickLengthBeforeCanBlock;
				}
				else if (wasKicking && !isAttacking)
				{
					isKicking = false;
					footWeapon.StopAttacking();
					SetLegVisibility(show: false);
				}
			}
			// While sniping, an attack-button press fires only once the finger gun has returned to
			// its Idle state.
			if (isSniping && PTTRPlayer.CanControl && ((InputSystem.SwapAttackThrow ? InputSystem.GetButtonDown(5) : InputSystem.GetButtonDown(2)) && FingerGunIsIdle()))
			{
				screenPos.x = Screen.width * 0.5f;
				screenPos.y = Screen.height * 0.5f;
				screenPos.z = mainCamera.nearClipPlane;
				// The ray comes from the screen centre, or along the player's forward in top-down
				// mode, and reaches 100 units.
				Ray snipeRay = ((!CameraManager.TopDownMode) ? mainCamera.ScreenPointToRay(screenPos) : new Ray(base.transform.position, base.transform.forward));
				Debug.DrawRay(base.transform.position, base.transform.forward, Color.green, 3f);
				if (Physics.Raycast(snipeRay, out var snipeHit, 100f, EntityManager.MainPlayer.snipeLayerMask))
				{
					// A hit on a loose body part counts only if the part is still attached and its
					// enemy is not dead or about to die.
					Enemy enemy = snipeHit.collider.GetComponentInParent<Enemy>();
					if (!enemy)
					{
						Bodypart bodypart = snipeHit.collider.GetComponent<Bodypart>();
						if (bodypart && !bodypart.severed && bodypart.enemy && !bodypart.enemy.IsDeadOrWillDie())
						{
							enemy = bodypart.enemy;
						}
					}
					// The target must be alive and must not have been smitten within the last
					// second.
					if (enemy && !enemy.IsDeadOrWillDie() && enemy.lastSmiteTime < Time.time - 1f)
					{
						fingerGunAnimator.SetTrigger(animationHashShoot);
						JALVIRIOSoundManager.PlayOneShot("PowerSmiteFire", base.transform.position, base.transform);
						if (NetworkManager.IsMultiplayer)
						{
							NetPlayerManager.Instance.SendPlayerAction(NetPlayerModel.Action_SmiteShoot);
						}
						if (CameraManager.TopDownMode)
						{
							pttrPlayer.thirdPersonModel.HandleAction(NetPlayerModel.Action_SmiteShoot);
						}
						StartCoroutine(Smite(enemy));
					}
				}
			}
			// Safety net: if isAttacking was last written more than 10 s ago, all attack flags are
			// forced off.
			if (isAttacking && Time.time - isAttackingStartTime > 10f)
			{
				isAttacking = false;
				isSwinging = false;
				isStabbing = false;
				isKicking = false;
			}
		}
		// Move timers advance at the same combined rate as the weapon phases. For example, 1.6 × 1
		// × 1.5 = 2.4 makes the 0.75 punch length pass in about 0.31 s.
		float attackDelta = ((EnemyManager.EnemySlowTime ? Time.unscaledDeltaTime : Time.deltaTime) * ((pttrPlayer.speedPowerTime > 0f) ? SpeedPowerAttackMultiplier : 1f) * pttrPlayer.playerClassObj.attackSpeedMultiplier) * AttackSpeedFromItem();
		timeSinceJab += attackDelta;
		timeSincePunch += attackDelta;
		timeSinceKick += attackDelta;
		timeSinceSwing += Time.unscaledDeltaTime;
		// forceThrowHeld lasts one frame, so callers must set it every frame to keep charging.
		forceThrowHeld = false;
	}
	
	/// <summary>
	/// Clears isKicking after the given seconds of scaled time.
	/// </summary>
	private IEnumerator StopKicking(float time)
	{
		float t = 0f;
		while (t < time)
		{
			t += Time.deltaTime;
			yield return null;
		}
		isKicking = false;
	}
	
	public void PlaySymbolAnimation()
	{
		handsAnimator.SetTrigger(animationHashSymbol);
	}
	
	/// <summary>
	/// Only applies in Beneath. HyperII takes precedence over HyperI, so holding both gives 1.5,
	/// not 1.875.
	/// </summary>
	public float AttackSpeedFromItem()
	{
		if (GameManager.IsBeneath)
		{
			if (pttrPlayer.HasItem(Beneath.Item.HyperII))
			{
				return 1.5f;
			}
			if (pttrPlayer.HasItem(Beneath.Item.HyperI))
			{
				return 1.25f;
			}
			return 1f;
		}
		return 1f;
	}
	
	/// <summary>
	/// These checks read the current state on base layer 0 of their animator by name.
	/// </summary>
	public bool FingerGunIsIdle()
	{
		return fingerGunAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle");
	}
	
	public bool FingerGunRisingUp()
	{
		return fingerGunAnimator.GetCurrentAnimatorStateInfo(0).IsName("RiseUp");
	}
	
	public bool BerserkAnimationPlaying()
	{
		return handsAnimator.GetCurrentAnimatorStateInfo(0).IsName("Berserk");
	}
	
	/// <summary>
	/// Freezes the enemy and stamps lastSmiteTime immediately, so Update cannot retarget it during
	/// the beam. It then waits Beam.SmiteSpeedRecip seconds and applies an explosion and damage at
	/// the enemy's position.
	/// </summary>
	public IEnumerator Smite(Enemy enemy)
	{
		enemy.canMove = false;
		enemy.lastSmiteTime = Time.time;
		// Aims at the hips when present, but never higher than the enemy's root.
		Vector3 enemyPosition = ((!(enemy.hipsTransform != null)) ? enemy.transform.position : enemy.hipsTransform.position);
		enemyPosition.y = Mathf.Min(enemyPosition.y, enemy.transform.position.y);
		// The beam is rotated to face the player on the horizontal plane only.
		Vector3 toPlayer = base.transform.position - enemyPosition;
		toPlayer.y = 0f;
		EntityManager.CreateSmiteBeamEffect(enemyPosition, Quaternion.LookRotation(toPlayer), enemy, true);
		float t = 1f * Beam.SmiteSpeedRecip;
		while (t > 0f)
		{
			yield return null;
			// The wait uses unscaled time during enemy slow time.
			t -= ((EnemyManager.EnemySlowTime ? Time.unscaledDeltaTime : Time.deltaTime));
		}
		if (NetworkManager.IsMultiplayer)
		{
			NetworkManager.Instance.SendBasicMessage(reliable: true, NetworkManager.SendTarget.Others, null, PTTRNet.PosByteArray(1, enemyPosition, PTTRNet.MessageTypePlaySound), PTTRNet.MessageTypePlaySound);
		}
		JALVIRIOSoundManager.PlayOneShot("PowerSmiteExplode", enemyPosition);
		// If the enemy was destroyed during the wait, the sound still plays but no damage or
		// explosion follows.
		if (enemy == null)
		{
			yield break;
		}
		enemy.Shock(0.5f);
		EntityManager.GeneralExplosion(enemyPosition, 6f, ko: true, knockback: true, generalObjects: true, weapons: true, 300f, 20f, 20f);
		// Hydras always die and burst their heads. The Trickster boss only takes max(1.5, 30% of
		// original health) and can move again; an original health of 10 gives 3 damage. Other
		// enemies die if at or below 1.5 health or weak to power attacks, otherwise they take the
		// same partial damage.
		if (enemy.thisEnemyType == Enemy.Type.Hydra)
		{
			enemy.Damage(0.001f, enemy.transform.position, Vector3.zero, Vector3.zero, CharacterManager.player);
			if (NetworkManager.IsSinglePlayerOrHost)
			{
				enemy.Kill(playerBenefitDeath: true);
			}
			else
			{
				enemy.KillByClient();
			}
			((EnemyHydra)enemy).ExplodeHeads();
		}
		else if (enemy.thisEnemyType == Enemy.Type.BossTrickster)
		{
			enemy.Damage(Mathf.Max(1.5f, enemy.originalHealth * 0.3f), enemy.transform.position, Vector3.zero, Vector3.zero, CharacterManager.player, doHurtSound: true);
			enemy.Explode(500f, 500f, Vector3.zero, true, true, 0.75f, 0.7f);
			enemy.canMove = true;
		}
		else if (enemy.health <= MaxHealthForSniperKill || enemy.weakToPowerAttacks)
		{
			enemy.Damage(0.001f, enemy.transform.position, Vector3.zero, Vector3.zero, CharacterManager.player);
			if (NetworkManager.IsSinglePlayerOrHost)
			{
				enemy.Kill(playerBenefitDeath: true);
			}
			else
			{
				enemy.KillByClient();
			}
			enemy.Explode(500f, 500f, Vector3.zero, UnityEngine.Random.value > 0.5f, false, 1f, 0f);
		}
		else
		{
			enemy.Damage(Mathf.Max(1.5f, enemy.originalHealth * 0.3f), enemy.transform.position, Vector3.zero, Vector3.zero, CharacterManager.player, doHurtSound: true);
			enemy.Explode(500f, 500f, Vector3.zero, true, true, 0.75f, 0.7f);
			enemy.canMove = true;
		}
	}
	
	/// <summary>
	/// Maps each class to the hand trigger for its first power. Classes share triggers in pairs,
	/// and any unlisted class flexes.
	/// </summary>
	public void Power1Animation(PTTRPlayer.PlayerClass powerClass)
	{
		switch (powerClass)
		{
		case PTTRPlayer.PlayerClass.Default:
			handsAnimator.SetTrigger(animationHashFlex);
			break;
		case PTTRPlayer.PlayerClass.Brawler:
			handsAnimator.SetTrigger(animationHashFlex);
			break;
		case PTTRPlayer.PlayerClass.Warlock:
			handsAnimator.SetTrigger(animationHashStun);
			break;
		case PTTRPlayer.PlayerClass.Corrupted:
			handsAnimator.SetTrigger(animationHashDamageMist);
			break;
		case PTTRPlayer.PlayerClass.Spectre:
			handsAnimator.SetTrigger(animationHashSpeedPower);
			break;
		case PTTRPlayer.PlayerClass.Vanguard:
			handsAnimator.SetTrigger(animationHashSlowTime);
			break;
		case PTTRPlayer.PlayerClass.Mauler:
			handsAnimator.SetTrigger(animationHashFlex);
			break;
		case PTTRPlayer.PlayerClass.Sorcerer:
			handsAnimator.SetTrigger(animationHashStun);
			break;
		case PTTRPlayer.PlayerClass.Necromancer:
			handsAnimator.SetTrigger(animationHashDamageMist);
			break;
		case PTTRPlayer.PlayerClass.Wraith:
			handsAnimator.SetTrigger(animationHashSpeedPower);
			break;
		case PTTRPlayer.PlayerClass.Guardian:
			handsAnimator.SetTrigger(animationHashSlowTime);
			break;
		default:
			handsAnimator.SetTrigger(animationHashFlex);
			break;
		}
	}
	
	/// <summary>
	/// Second-power triggers. Spectre and Wraith deliberately set none, while unlisted classes fall
	/// back to Berserk.
	/// </summary>
	public void Power2Animation(PTTRPlayer.PlayerClass powerClass)
	{
		switch (powerClass)
		{
		case PTTRPlayer.PlayerClass.Default:
			handsAnimator.SetTrigger(animationHashBerserk);
			break;
		case PTTRPlayer.PlayerClass.Brawler:
			handsAnimator.SetTrigger(animationHashStoneSkin);
			break;
		case PTTRPlayer.PlayerClass.Warlock:
			handsAnimator.SetTrigger(animationHashExplosiveFireball);
			break;
		case PTTRPlayer.PlayerClass.Corrupted:
			handsAnimator.SetTrigger(animationHashAOEEntangle);
			break;
		case PTTRPlayer.PlayerClass.Vanguard:
			handsAnimator.SetTrigger(animationHashAOEHeal);
			break;
		case PTTRPlayer.PlayerClass.Mauler:
			handsAnimator.SetTrigger(animationHashStoneSkin);
			break;
		case PTTRPlayer.PlayerClass.Sorcerer:
			handsAnimator.SetTrigger(animationHashExplosiveFireball);
			break;
		case PTTRPlayer.PlayerClass.Necromancer:
			handsAnimator.SetTrigger(animationHashAOEEntangle);
			break;
		case PTTRPlayer.PlayerClass.Guardian:
			handsAnimator.SetTrigger(animationHashAOEHeal);
			break;
		case PTTRPlayer.PlayerClass.Spectre:
		case PTTRPlayer.PlayerClass.Wraith:
			break;
		default:
			handsAnimator.SetTrigger(animationHashBerserk);
			break;
		}
	}
	
	/// <summary>
	/// Third-power triggers. Default and any unlisted class set none.
	/// </summary>
	public void Power3Animation(PTTRPlayer.PlayerClass powerClass)
	{
		switch (powerClass)
		{
		case PTTRPlayer.PlayerClass.Brawler:
			handsAnimator.SetTrigger(animationHashBerserk);
			break;
		case PTTRPlayer.PlayerClass.Warlock:
			handsAnimator.SetTrigger(animationHashChaos);
			break;
		case PTTRPlayer.PlayerClass.Corrupted:
			handsAnimator.SetTrigger(animationHashRaiseDead);
			break;
		case PTTRPlayer.PlayerClass.Spectre:
			handsAnimator.SetTrigger(animationHashDamageTeleport);
			break;
		case PTTRPlayer.PlayerClass.Mauler:
			handsAnimator.SetTrigger(animationHashBerserk);
			break;
		case PTTRPlayer.PlayerClass.Sorcerer:
			handsAnimator.SetTrigger(animationHashChaos);
			break;
		case PTTRPlayer.PlayerClass.Necromancer:
			handsAnimator.SetTrigger(animationHashRaiseDead);
			break;
		case PTTRPlayer.PlayerClass.Wraith:
			handsAnimator.SetTrigger(animationHashDamageTeleport);
			break;
		}
	}
	
	/// <summary>
	/// Plays the woosh at once, using the berserk variant while raging, then arms armsWeapon after
	/// JabDamageStart. Update stops the volume when the jab ends.
	/// </summary>
	private IEnumerator JabAttack()
	{
		armsWeapon.soundSwing = WeaponSoundData.SwingType.Stab;
		if (!pttrPlayer.raging)
		{
			armsWeapon.PlayWooshSound(WeaponSoundData.SwingType.Stab);
		}
		else
		{
			JALVIRIOSoundManager.PlayOneShot("BerserkSwooshJab", punchWeapon.transform.position, punchWeapon.transform);
		}
		yield return new WaitForSeconds(JabDamageStart);
		armsWeapon.StartAttacking();
	}
	
	/// <summary>
	/// Same shape as JabAttack, but uses punchWeapon and PunchDamageStart.
	/// </summary>
	private IEnumerator PunchAttack()
	{
		armsWeapon.soundSwing = WeaponSoundData.SwingType.Swing;
		if (!pttrPlayer.raging)
		{
			punchWeapon.PlayWooshSound(WeaponSoundData.SwingType.Swing);
		}
		else
		{
			JALVIRIOSoundManager.PlayOneShot("BerserkSwooshPunch", punchWeapon.transform.position, punchWeapon.transform);
		}
		yield return new WaitForSeconds(PunchDamageStart);
		punchWeapon.StartAttacking();
	}
	
	/// <summary>
	/// Same shape for kicks: footWeapon is armed after KickDamageStart, and Update stops it at
	/// KickLength.
	/// </summary>
	private IEnumerator FootAttack()
	{
		armsWeapon.soundSwing = WeaponSoundData.SwingType.Stab;
		if (!pttrPlayer.raging)
		{
			footWeapon.PlayWooshSound(WeaponSoundData.SwingType.Swing);
		}
		else
		{
			JALVIRIOSoundManager.PlayOneShot("BerserkSwooshKick", punchWeapon.transform.position, punchWeapon.transform);
		}
		yield return new WaitForSeconds(KickDamageStart);
		footWeapon.StartAttacking();
	}
	
	/// <summary>
	/// isDoingAttackAnimation holds the weapon and shield at rest during the cast. After the fire
	/// delay plus FireballDuration, the IK is restored and the attack ends.
	/// </summary>
	private IEnumerator FireballAttack()
	{
		isDoingAttackAnimation = true;
		JALVIRIOSoundManager.PlayOneShot("PowerFireball", base.transform.position, base.transform);
		yield return new WaitForSeconds(FireballDamageStart);
		fireballWeapon.StartAttacking();
		yield return new WaitForSeconds(FireballDuration);
		SetArmsIKForCurrentWeapons();
		isDoingAttackAnimation = false;
		isAttacking = false;
	}
	
	/// <summary>
	/// Frees the left hand by dropping any shield and showing the left arm, then fires after
	/// BigFireballDamageStart. A true sorcerer argument selects bigFireballWeaponSorcerer.
	/// </summary>
	public void BigFireball(bool sorcerer)
	{
		if (currentShield)
		{
			DropShield();
		}
		SetArmsIKForCurrentWeapons(leftArmAnimation: true);
		JALVIRIOSoundManager.PlayOneShot("PowerFireBomb", base.transform.position, base.transform);
		isAttacking = true;
		StartCoroutine(BigFireballAttack(sorcerer));
		if (NetworkManager.IsMultiplayer)
		{
			NetPlayerManager.Instance.SendPlayerAction(NetPlayerModel.Action_ExplosiveFireball);
		}
	}
	
	private IEnumerator BigFireballAttack(bool sorcerer)
	{
		isDoingAttackAnimation = true;
		yield return new WaitForSeconds(BigFireballDamageStart);
		if (!sorcerer)
		{
			bigFireballWeapon.StartAttacking();
		}
		else
		{
			bigFireballWeaponSorcerer.StartAttacking();
		}
		yield return new WaitForSeconds(BigFireballDuration);
		SetArmsIKForCurrentWeapons();
		isDoingAttackAnimation = false;
		isAttacking = false;
	}
	
	/// <summary>
	/// Same setup as BigFireball, with the seeker sound and network action.
	/// </summary>
	public void WarlockSeeker()
	{
		if (currentShield)
		{
			DropShield();
		}
		SetArmsIKForCurrentWeapons(leftArmAnimation: true);
		JALVIRIOSoundManager.PlayOneShot("PowerSeeker", base.transform.position, base.transform);
		isAttacking = true;
		StartCoroutine(WarlockSeekerAttack());
		if (NetworkManager.IsMultiplayer)
		{
			NetPlayerManager.Instance.SendPlayerAction(NetPlayerModel.Action_Seeker);
		}
	}
	
	/// <summary>
	/// After WarlockSeekerDamageStart, the result of FindTargetsInFrontOfPlayer with a count of 3
	/// becomes the seeker's target list before firing. At the end it deactivates power slot 0 in
	/// NewPowerHUD.
	/// </summary>
	private IEnumerator WarlockSeekerAttack()
	{
		isDoingAttackAnimation = true;
		yield return new WaitForSeconds(WarlockSeekerDamageStart);
		int targetCount;
		Enemy[] targets = pttrPlayer.FindTargetsInFrontOfPlayer(3, 20f, out targetCount, true, true);
		warlockSeekerWeapon.seekerTargets = targets;
		warlockSeekerWeapon.StartAttacking();
		yield return new WaitForSeconds(WarlockSeekerDuration);
		SetArmsIKForCurrentWeapons();
		isDoingAttackAnimation = false;
		isAttacking = false;
		NewPowerHUD.Instance.SetPowerActive(0, false);
		NewPowerHUD.Instance.UnHighlightAllBits();
	}
	
	/// <summary>
	/// Identical setup to WarlockSeeker. The coroutine differs only in target count and weapon.
	/// </summary>
	public void SorcererSeeker()
	{
		if (currentShield)
		{
			DropShield();
		}
		SetArmsIKForCurrentWeapons(leftArmAnimation: true);
		JALVIRIOSoundManager.PlayOneShot("PowerSeeker", base.transform.position, base.transform);
		isAttacking = true;
		StartCoroutine(SorcererSeekerAttack());
		if (NetworkManager.IsMultiplayer)
		{
			NetPlayerManager.Instance.SendPlayerAction(NetPlayerModel.Action_Seeker);
		}
	}
	
	/// <summary>
	/// Same timing as the warlock seeker, but it asks for 5 targets and fires
	/// necromancerSeekerWeapon.
	/// </summary>
	private IEnumerator SorcererSeekerAttack()
	{
		isDoingAttackAnimation = true;
		yield return new WaitForSeconds(WarlockSeekerDamageStart);
		int targetCount;
		Enemy[] targets = pttrPlayer.FindTargetsInFrontOfPlayer(5, 20f, out targetCount, true, true);
		necromancerSeekerWeapon.seekerTargets = targets;
		necromancerSeekerWeapon.StartAttacking();
		yield return new WaitForSeconds(WarlockSeekerDuration);
		SetArmsIKForCurrentWeapons();
		isDoingAttackAnimation = false;
		isAttacking = false;
		NewPowerHUD.Instance.SetPowerActive(0, false);
		NewPowerHUD.Instance.UnHighlightAllBits();
	}
	
	/// <summary>
	/// Same setup as the other spells. guardian selects the stronger blast in LightBlastAttack.
	/// </summary>
	public void LightBlast(bool guardian)
	{
		if (currentShield)
		{
			DropShield();
		}
		SetArmsIKForCurrentWeapons(leftArmAnimation: true);
		JALVIRIOSoundManager.PlayOneShot("PowerLightBlastFire", base.transform.position, base.transform);
		isAttacking = true;
		StartCoroutine(LightBlastAttack(guardian));
		if (NetworkManager.IsMultiplayer)
		{
			NetPlayerManager.Instance.SendPlayerAction(NetPlayerModel.Action_LightBlast);
		}
	}
	
	/// <summary>
	/// After LightBlastDamageStart, strikes enemies measured from 0.75 below the player. Only
	/// enemies within 8 units are hit, with closeness = 1 − distance / 8. An enemy 2 units away
	/// gets closeness 0.75, a knockdown force of 470, and a fallback knockback of 8.75.
	/// </summary>
	private IEnumerator LightBlastAttack(bool guardian)
	{
		isDoingAttackAnimation = true;
		yield return new WaitForSeconds(LightBlastDamageStart);
		Vector3 blastOrigin = base.transform.position;
		blastOrigin.y -= 0.75f;
		int targetCount;
		// Guardian searches with 20 and 11 instead of 16 and 8 and deals 0.4 damage instead of
		// 0.3; the 8-unit hit cutoff applies to both.
		Enemy[] targets = pttrPlayer.FindTargetsInFrontOfPlayer(guardian ? 20 : 16, guardian ? 11f : 8f, out targetCount, false, false);
		for (int i = 0; i < targetCount; i++)
		{
			Enemy enemy = targets[i];
			if (enemy == null)
			{
				continue;
			}
			Vector3 enemyPosition;
			// Aims at the hips, or one unit above the root when the enemy has none.
			if (enemy.hipsTransform)
			{
				enemyPosition = enemy.hipsTransform.position;
			}
			else
			{
				enemyPosition = enemy.transform.position;
				enemyPosition.y += 1f;
			}
			Vector3 direction = enemyPosition - blastOrigin;
			float distance = direction.magnitude;
			direction /= distance;
			if (distance < 8f)
			{
				float closeness = 1f - distance / 8f;
				float knockbackForce = Mathf.Lerp(5f, 10f, closeness);
				// Knockback along the direction is applied only when Knockdown returns false.
				if (!enemy.Knockdown(direction * (600f * closeness + 20f), blastOrigin, true))
				{
					enemy.Knockback(direction * knockbackForce);
				}
				Vector3 cameraForward = pttrPlayer.mainCamera.transform.forward;
				float damage = guardian ? 0.4f : 0.3f;
				enemy.Damage(damage, pttrPlayer.mainCamera.transform.position, enemy.transform.InverseTransformDirection(pttrPlayer.mainCamera.transform.forward), cameraForward * knockbackForce, pttrPlayer, true, false, false);
				JALVIRIOSoundManager.PlayOneShot("PowerLightBlastHit", enemy.transform.position, enemy.transform);
			}
		}
		// The visual effect is spawned one unit ahead of the camera, or of the player in top-down
		// mode.
		Vector3 effectPosition = CameraManager.TopDownMode ? pttrPlayer.transform.localPosition : pttrPlayer.mainCamera.transform.position;
		Vector3 effectForward = CameraManager.TopDownMode ? pttrPlayer.transform.forward : pttrPlayer.mainCamera.transform.forward;
		Quaternion effectRotation = CameraManager.TopDownMode ? pttrPlayer.transform.rotation : pttrPlayer.mainCamera.transform.rotation;
		if (!guardian)
		{
			EntityManager.CreateLightBlastEffect(effectPosition + effectForward, effectRotation, true);
		}
		else
		{
			EntityManager.CreateLightBlastEffectBig(effectPosition + effectForward, effectRotation, true);
		}
		yield return new WaitForSeconds(LightBlastDuration);
		SetArmsIKForCurrentWeapons();
		isDoingAttackAnimation = false;
		isAttacking = false;
		NewPowerHUD.Instance.SetPowerActive(0, false);
		NewPowerHUD.Instance.UnHighlightAllBits();
	}
	
	/// <summary>
	/// Called when the held weapon connects; Stab and Swing end their strike phase on the next
	/// frame.
	/// </summary>
	public void HitSomething()
	{
		hitSomething = true;
	}
	
	/// <summary>
	/// While a shield is held, the left arm's renderers and colliders are left as they are, and
	/// only the right side follows show.
	/// </summary>
	public void SetArmVisibility(bool show)
	{
		armsVisible = show;
		if (!currentShield)
		{
			SetLeftArmVisibilty(show);
		}
		SetRightArmVisibilty(show);
		if (!currentShield)
		{
			int i = 0;
			int count = armColliders.Length;
			for (; i < count; i++)
			{
				armColliders[i].enabled = show;
			}
		}
		int j = 0;
		for (int rightCount = armCollidersRight.Length; j < rightCount; j++)
		{
			armCollidersRight[j].enabled = show;
		}
	}
	
	/// <summary>
	/// In top-down mode the third-person model shows the arm exactly when the first-person arm is
	/// hidden. Overlays follow the arm only while their effect is active.
	/// </summary>
	public void SetLeftArmVisibilty(bool show)
	{
		showingLeftArm = show;
		for (int i = 0; i < pttrPlayer.leftArmRenderers.Length; i++)
		{
			pttrPlayer.leftArmRenderers[i].enabled = show;
		}
		if (CameraManager.TopDownMode && pttrPlayer.thirdPersonModel)
		{
			pttrPlayer.thirdPersonModel.SetLeftArmVisibility(!show);
		}
		if (show)
		{
			if (showingGlowRenderers)
			{
				ShowGlowRenderersLeft();
			}
			if (showingStoneSkinRenderers)
			{
				ShowStoneSkinRenderersLeft();
			}
		}
		else
		{
			if (showingGlowRenderers)
			{
				HideGlowRenderersLeft();
			}
			if (showingStoneSkinRenderers)
			{
				HideStoneSkinRenderersLeft();
			}
		}
	}
	
	/// <summary>
	/// Right-arm mirror of SetLeftArmVisibilty.
	/// </summary>
	public void SetRightArmVisibilty(bool show)
	{
		showingRightArm = show;
		for (int i = 0; i < pttrPlayer.rightArmRenderers.Length; i++)
		{
			pttrPlayer.rightArmRenderers[i].enabled = show;
		}
		if (CameraManager.TopDownMode && pttrPlayer.thirdPersonModel)
		{
			pttrPlayer.thirdPersonModel.SetRightArmVisibility(!show);
		}
		if (show)
		{
			if (showingGlowRenderers)
			{
				ShowGlowRenderersRight();
			}
			if (showingStoneSkinRenderers)
			{
				ShowStoneSkinRenderersRight();
			}
		}
		else
		{
			if (showingGlowRenderers)
			{
				HideGlowRenderersRight();
			}
			if (showingStoneSkinRenderers)
			{
				HideStoneSkinRenderersRight();
			}
		}
	}
	
	/// <summary>
	/// Colliders follow show even in top-down mode, where foot renderers and overlays are always
	/// off.
	/// </summary>
	public void SetLegVisibility(bool show)
	{
		showingLegs = show;
		int i = 0;
		int colliderCount = feetColliders.Length;
		for (; i < colliderCount; i++)
		{
			feetColliders[i].enabled = show;
		}
		if (CameraManager.TopDownMode)
		{
			show = false;
		}
		int j = 0;
		for (int rendererCount = feetRenderers.Length; j < rendererCount; j++)
		{
			feetRenderers[j].enabled = show;
		}
		if (show)
		{
			if (showingGlowRenderers)
			{
				ShowGlowRenderersFeet();
			}
			if (showingStoneSkinRenderers)
			{
				ShowStoneSkinRenderersFeet();
			}
		}
		else
		{
			if (showingGlowRenderers)
			{
				HideGlowRenderersFeet();
			}
			if (showingStoneSkinRenderers)
			{
				HideStoneSkinRenderersFeet();
			}
		}
	}
	
	/// <summary>
	/// Stores the held weapon if storing is on and the slot is empty, otherwise drops it. It then
	/// hides the hands and raises the finger gun.
	/// </summary>
	public void StartSniping()
	{
		DropOrStoreWeapon(onlyStoreIfNoneStored: true);
		isSniping = true;
		StartCoroutine(StartSnipingRoutine());
	}
	
	/// <summary>
	/// Plays the hand drop, waits one second (unscaled during enemy slow time), then raises the
	/// finger gun unless the game is over or won. Guardian raises it at speed 1.25.
	/// </summary>
	private IEnumerator StartSnipingRoutine()
	{
		handsAnimator.SetBool(animationHashSmiteFinished, value: false);
		handsAnimator.SetTrigger(animationHashSmiteHandDrop);
		if (CameraManager.TopDownMode)
		{
			SetArmVisibility(show: false);
		}
		float t = 1f;
		while (t > 0f)
		{
			t -= ((EnemyManager.EnemySlowTime ? Time.unscaledDeltaTime : Time.deltaTime));
			yield return null;
		}
		if (!GameManager.DeadOrWon)
		{
			if (CameraManager.TopDownMode)
			{
				// In top-down mode the finger gun object is activated but its renderers are
				// switched off.
				Renderer[] componentsInChildren = fingerGun.GetComponentsInChildren<Renderer>();
				int i = 0;
				for (int count = componentsInChildren.Length; i < count; i++)
				{
					componentsInChildren[i].enabled = false;
				}
			}
			fingerGun.SetActive(value: true);
			fingerGunAnimator.speed = ((pttrPlayer.playerClass != PTTRPlayer.PlayerClass.Guardian) ? 1f : 1.25f);
			fingerGunAnimator.SetTrigger(animationHashRiseUp);
			// A tiny manual step makes the animator act on the new trigger this frame.
			fingerGunAnimator.Update(Mathf.Epsilon);
		}
		SetArmVisibility(show: false);
		SetLegVisibility(show: false);
	}
	
	/// <summary>
	/// isSniping is cleared first, so Update resumes normal handling while the gun lowers.
	/// </summary>
	public void StopSniping()
	{
		isSniping = false;
		StartCoroutine(StopSnipingRoutine());
	}
	
	/// <summary>
	/// Lowers the finger gun for 0.35 s, skipped if the game is over, then hides it. Unless the
	/// game is over, it also restores the arms and sets SmiteFinished.
	/// </summary>
	private IEnumerator StopSnipingRoutine()
	{
		if (!GameManager.DeadOrWon)
		{
			fingerGunAnimator.speed = 1f;
			fingerGunAnimator.SetTrigger(animationHashLowerDown);
			float t = 0.35f;
			while (t > 0f)
			{
				t -= ((EnemyManager.EnemySlowTime ? Time.unscaledDeltaTime : Time.deltaTime));
				yield return null;
			}
		}
		fingerGun.SetActive(value: false);
		if (!GameManager.DeadOrWon)
		{
			SetArmVisibility(!GameManager.InNonCombatZone && !pttrPlayer.hideArms);
			handsAnimator.Update(Mathf.Epsilon);
			handsAnimator.SetBool(animationHashSmiteFinished, value: true);
		}
	}
	
	/// <summary>
	/// Refuses any weapon already held by a character, and cancels any running attack first. A new
	/// shield replaces the old one and drops a weapon that cannot share the hands; a new weapon
	/// replaces the old one and drops a shield it cannot share with. In multiplayer, the host
	/// assigns ownership directly and a client asks for it.
	/// </summary>
	public void PickUpWeapon(Weapon weapon)
	{
		bool canPickUp = true;
		if (weapon.characterHolding != null)
		{
			Debug.Log("Attempted to pickup a weapon someone else is holding. Not an issue, just a debugging note");
			canPickUp = false;
		}
		if (canPickUp && weapon != null)
		{
			weapon.isInShop = false;
			if (isAttacking)
			{
				StopAttacking();
				isAttacking = false;
			}
			if (weapon.isShield)
			{
				Shield shield = (Shield)weapon;
				if (currentShield != null)
				{
					currentShield.Drop(takeTempOwnership: true);
				}
				if (currentWeapon != null && !currentWeapon.canHoldWithShieldPlayer)
				{
					currentWeapon.Drop(takeTempOwnership: true);
					currentWeapon = null;
				}
				currentShield = shield;
				shield.PickUp(CharacterManager.player, shieldParent, this, false);
				SetArmsIKForCurrentWeapons();
				if (NetworkManager.IsMultiplayer)
				{
					if (NetworkManager.IsHost)
					{
						NetPlayerManager.Instance.HostForceWeaponToPlayer(shield.tnObject.uid, NetworkManager.PlayerID);
					}
					else
					{
						NetPlayerManager.Instance.SendPlayerActionWithData(NetPlayerModel.Action_PickUp, shield.tnObject.uid, true);
					}
				}
			}
			else
			{
				if (currentWeapon != null)
				{
					currentWeapon.Drop(takeTempOwnership: true);
				}
				if (currentShield != null && !weapon.canHoldWithShieldPlayer)
				{
					currentShield.Drop(takeTempOwnership: true);
					currentShield = null;
				}
				// The weapon is gripped two-handed when it cannot be held with a shield, or when
				// it prefers two hands and no shield is held.
				bool twoHanded = !weapon.canHoldWithShieldPlayer || (weapon.playerUseTwoHandsWithoutShield && currentShield == null);
				currentWeapon = weapon;
				weapon.PickUp(CharacterManager.player, CameraManager.TopDownMode ? weaponParentTopDown : weaponParent, this, removeRigidbody: false, twoHanded);
				SetArmsIKForCurrentWeapons();
				if (NetworkManager.IsMultiplayer)
				{
					if (NetworkManager.IsHost)
					{
						NetPlayerManager.Instance.HostForceWeaponToPlayer(weapon.tnObject.uid, NetworkManager.PlayerID);
					}
					else
					{
						NetPlayerManager.Instance.SendPlayerActionWithData(NetPlayerModel.Action_PickUp, weapon.tnObject.uid, true);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Exchanges the held and stored weapons. The held weapon is dropped, frozen as a static
	/// non-weapon and moved to a fixed distant position, while the previously stored one is
	/// unfrozen and picked up. Either may be absent; with nothing stored, the call simply stashes
	/// the held weapon.
	/// </summary>
	public void SwapStoreWeapon()
	{
		// The old stored weapon is kept in a local, because storedWeapon is overwritten with the
		// held weapon below.
		Weapon weapon = storedWeapon;
		hasStoredWeapon = false;
		storedWeapon = null;
		if (currentWeapon)
		{
			storedWeapon = currentWeapon;
			DropWeapon();
			storedWeapon.isStaticNonWeapon = true;
			storedWeapon.SetStatic(doStatic: true);
			storedWeapon.transform.position = new Vector3(5000f, -5000f, 5000f);
			if (NetworkManager.IsMultiplayer)
			{
				storedWeapon.NetSetStored(1);
			}
			hasStoredWeapon = true;
		}
		// The stored weapon is unfrozen before PickUpWeapon, so it is not skipped as a static
		// non-weapon.
		if (weapon)
		{
			if (NetworkManager.IsMultiplayer)
			{
				weapon.NetSetStored(0);
			}
			weapon.isStaticNonWeapon = false;
			weapon.SetStatic(doStatic: false);
			PickUpWeapon(weapon);
		}
		if (BeneathHeldWeaponUI.Instance)
		{
			BeneathHeldWeaponUI.Instance.UpdateSprite();
		}
	}
	
	/// <summary>
	/// Does nothing when bare-handed. With onlyStoreIfNoneStored, a filled storage slot makes the
	/// weapon drop instead of swapping.
	/// </summary>
	public void DropOrStoreWeapon(bool onlyStoreIfNoneStored = false, bool takeTempOwnership = true)
	{
		if (currentWeapon)
		{
			if (canStoreWeapons && (!onlyStoreIfNoneStored || !storedWeapon))
			{
				SwapStoreWeapon();
			}
			else
			{
				DropWeapon(takeTempOwnership);
			}
		}
	}
	
	/// <summary>
	/// In multiplayer, the host clears ownership to player 0 directly and a client sends a drop
	/// request. The weapon is then released and the IK is reset to empty hands.
	/// </summary>
	public void DropWeapon(bool takeTempOwnership = true)
	{
		if (currentWeapon == null)
		{
			return;
		}
		if (NetworkManager.IsMultiplayer)
		{
			if (NetworkManager.IsHost)
			{
				NetPlayerManager.Instance.HostForceWeaponToPlayer(currentWeapon.tnObject.uid, 0uL);
			}
			else
			{
				NetPlayerManager.Instance.SendPlayerAction(NetPlayerModel.Action_Drop, true);
			}
		}
		if (CameraManager.TopDownMode)
		{
			pttrPlayer.thirdPersonModel.HandleAction(NetPlayerModel.Action_Drop);
		}
		currentWeapon.Drop(takeTempOwnership);
		currentWeapon = null;
		SetArmsIKForCurrentWeapons();
	}
	
	/// <summary>
	/// Unfreezes the stored weapon, places it at the current hand pose, then drops it and empties
	/// the slot.
	/// </summary>
	public void DropStoredWeapon(bool takeTempOwnership = true)
	{
		if (storedWeapon != null)
		{
			if (NetworkManager.IsMultiplayer)
			{
				storedWeapon.NetSetStored(0);
			}
			storedWeapon.isStaticNonWeapon = false;
			storedWeapon.SetStatic(doStatic: false);
			storedWeapon.SetHandHoldPosition(weaponPosition, weaponForward, weaponUp);
			storedWeapon.Drop(takeTempOwnership);
			hasStoredWeapon = false;
			storedWeapon = null;
		}
	}
	
	/// <summary>
	/// Locks out new attacks for half a second.
	/// </summary>
	public void HeldWeaponBroke()
	{
		delayAttackTime = 0.5f;
	}
	
	/// <summary>
	/// The network message carries the weapon's transform and rigidbody velocities after Throw has
	/// set them, and is sent before the reference is cleared. ThrowShield passes 1 instead of 0 as
	/// the last argument.
	/// </summary>
	private void ThrowWeapon(Vector3 force, float damageMultiplier)
	{
		if (currentWeapon == null)
		{
			return;
		}
		currentWeapon.Throw(force, damageMultiplier, throwPosition.position);
		pttrPlayer.CombatInfluence();
		if (NetworkManager.IsMultiplayer)
		{
			NetPlayerManager.Instance.SendPlayerThrowAction(currentWeapon.transform.position, currentWeapon.transform.rotation, currentWeapon.GetComponent<Rigidbody>().velocity, currentWeapon.GetComponent<Rigidbody>().angularVelocity, 0);
		}
		currentWeapon = null;
		SetArmsIKForCurrentWeapons();
	}
	
	/// <summary>
	/// Network handling matches DropWeapon; afterwards the IK is recomputed for what remains held.
	/// </summary>
	public void DropShield(bool takeTempOwnership = true)
	{
		if (currentShield == null)
		{
			return;
		}
		if (NetworkManager.IsMultiplayer)
		{
			if (NetworkManager.IsHost)
			{
				NetPlayerManager.Instance.HostForceWeaponToPlayer(currentShield.tnObject.uid, 0uL);
			}
			else
			{
				NetPlayerManager.Instance.SendPlayerAction(NetPlayerModel.Action_DropShield, true);
			}
		}
		currentShield.Drop(takeTempOwnership);
		currentShield = null;
		SetArmsIKForCurrentWeapons();
	}
	
	/// <summary>
	/// Releases the shield 0.3 units above its current position and clears it from the hand.
	/// </summary>
	private void ThrowShield(Vector3 force, float damageMultiplier)
	{
		if (currentShield == null)
		{
			return;
		}
		currentShield.Throw(force, damageMultiplier, currentShield.transform.position - AddShieldPosWhenThrow);
		if (NetworkManager.IsMultiplayer)
		{
			NetPlayerManager.Instance.SendPlayerThrowAction(currentShield.transform.position, currentShield.transform.rotation, currentShield.GetComponent<Rigidbody>().velocity, currentShield.GetComponent<Rigidbody>().angularVelocity, 1);
		}
		currentShield = null;
		SetArmsIKForCurrentWeapons();
	}
	
	/// <summary>
	/// First resets the hand effectors, the left bend constraint, the left shoulder and layers 1–3,
	/// then rebuilds them for what is held. Weapon plus shield pins the right hand to the weapon
	/// and the left hand to the shield. A one-handed weapon pins only the right hand, and a lone
	/// shield only the left. Arms stay hidden while the player is dead.
	/// </summary>
	public void SetArmsIKForCurrentWeapons(bool leftArmAnimation = false, bool rightArmAnimation = false)
	{
		fullBodyIk.solver.rightHandEffector.target = null;
		fullBodyIk.solver.rightHandEffector.positionWeight = 0f;
		fullBodyIk.solver.rightHandEffector.rotationWeight = 0f;
		fullBodyIk.solver.rightArmChain.bendConstraint.weight = 0f;
		fullBodyIk.solver.leftHandEffector.target = null;
		fullBodyIk.solver.leftHandEffector.positionWeight = 0f;
		fullBodyIk.solver.leftHandEffector.rotationWeight = 0f;
		fullBodyIk.solver.leftArmChain.bendConstraint.bendGoal = null;
		fullBodyIk.solver.leftArmChain.bendConstraint.weight = 0f;
		fullBodyIk.solver.leftShoulderEffector.positionWeight = 0f;
		handsAnimator.SetLayerWeight(1, 0f);
		handsAnimator.SetLayerWeight(2, 0f);
		handsAnimator.SetLayerWeight(3, 0f);
		if (currentShield && currentWeapon)
		{
			fullBodyIk.solver.rightHandEffector.target = currentWeapon.handHoldRightIK;
			fullBodyIk.solver.rightHandEffector.positionWeight = 1f;
			fullBodyIk.solver.rightHandEffector.rotationWeight = 1f;
			fullBodyIk.solver.leftHandEffector.target = currentShield.handHold;
			fullBodyIk.solver.leftHandEffector.positionWeight = 1f;
			fullBodyIk.solver.leftHandEffector.rotationWeight = 1f;
			fullBodyIk.solver.leftArmChain.bendConstraint.bendGoal = currentShield.handHoldBendGoal;
			fullBodyIk.solver.leftArmChain.bendConstraint.weight = 1f;
			currentWeapon.ResetHandHold(true, false, false);
			SetRightArmVisibilty(!pttrPlayer.IsDead());
			SetLeftArmVisibilty(!pttrPlayer.IsDead());
			handsAnimator.SetLayerWeight(1, 0f);
			handsAnimator.SetLayerWeight(2, 0f);
			handsAnimator.SetLayerWeight(3, 1f);
		}
		else if (currentWeapon)
		{
			// The two-handed grip is used only when leftArmAnimation is not requested; the
			// fireball, seeker and light-blast starts request it to free the left hand.
			if (!leftArmAnimation && currentWeapon.playerUseTwoHandsWithoutShield)
			{
				fullBodyIk.solver.rightHandEffector.target = currentWeapon.handHoldTwoHandRightIK;
				fullBodyIk.solver.rightHandEffector.positionWeight = 1f;
				fullBodyIk.solver.rightHandEffector.rotationWeight = 1f;
				fullBodyIk.solver.leftHandEffector.target = currentWeapon.handHoldBendGoal;
				fullBodyIk.solver.leftHandEffector.positionWeight = 1f;
				fullBodyIk.solver.leftHandEffector.rotationWeight = 1f;
				fullBodyIk.solver.rightHandEffector.target = currentWeapon.handHoldRightIK;
				fullBodyIk.solver.rightHandEffector.positionWeight = 1f;
				fullBodyIk.solver.rightHandEffector.rotationWeight = 1f;
				currentWeapon.ResetHandHold(true, false, true);
				SetRightArmVisibilty(!pttrPlayer.IsDead());
				SetLeftArmVisibilty(!pttrPlayer.IsDead());
				handsAnimator.SetLayerWeight(1, 0f);
				handsAnimator.SetLayerWeight(2, 0f);
				handsAnimator.SetLayerWeight(3, 1f);
			}
			else
			{
				fullBodyIk.solver.rightHandEffector.target = currentWeapon.handHoldRightIK;
				fullBodyIk.solver.rightHandEffector.positionWeight = 1f;
				fullBodyIk.solver.rightHandEffector.rotationWeight = 1f;
				currentWeapon.ResetHandHold(true, false, false);
				SetRightArmVisibilty(!pttrPlayer.IsDead());
				SetLeftArmVisibilty(leftArmAnimation);
				handsAnimator.SetLayerWeight(1, 0f);
				handsAnimator.SetLayerWeight(2, 1f);
				handsAnimator.SetLayerWeight(3, 0f);
			}
			// The left bend goal is cleared for every weapon-only case.
			fullBodyIk.solver.leftArmChain.bendConstraint.bendGoal = null;
			fullBodyIk.solver.leftArmChain.bendConstraint.weight = 0f;
		}
		else if (currentShield)
		{
			fullBodyIk.solver.leftHandEffector.target = currentShield.handHold;
			fullBodyIk.solver.leftHandEffector.positionWeight = 1f;
			fullBodyIk.solver.leftHandEffector.rotationWeight = 1f;
			fullBodyIk.solver.leftArmChain.bendConstraint.bendGoal = currentShield.handHoldBendGoal;
			fullBodyIk.solver.leftArmChain.bendConstraint.weight = 1f;
			SetLeftArmVisibilty(!pttrPlayer.IsDead());
			handsAnimator.SetLayerWeight(1, 1f);
			handsAnimator.SetLayerWeight(2, 0f);
			handsAnimator.SetLayerWeight(3, 0f);
		}
		else
		{
			// Bare hands: both arms are shown unless the player is dead, with no IK targets.
			SetRightArmVisibilty(!pttrPlayer.IsDead());
			SetLeftArmVisibilty(!pttrPlayer.IsDead());
		}
	}
	
	/// <summary>
	/// Stops every hit volume that is currently active and clears the bare-hand move flags. It does
	/// not stop running stab or swing coroutines.
	/// </summary>
	public void StopAttacking()
	{
		if (armsWeapon && armsWeapon.isAttacking)
		{
			armsWeapon.StopAttacking();
		}
		if (punchWeapon && punchWeapon.isAttacking)
		{
			punchWeapon.StopAttacking();
		}
		if (footWeapon && footWeapon.isAttacking)
		{
			footWeapon.StopAttacking();
		}
		if (currentWeapon && currentWeapon.isAttacking)
		{
			currentWeapon.StopAttacking();
		}
		jabbing = false;
		punching = false;
	}
	
	/// <summary>
	/// The weapon is handed over to stick into the target, leaving the player empty-handed.
	/// </summary>
	public void StabInto(Transform otherTransform, Vector3 hitOffset, Vector3 normal, Vector3 hitPoint, Vector3 hitFromPoint)
	{
		if (currentWeapon)
		{
			currentWeapon.StabInto(otherTransform, hitOffset, normal, hitPoint, hitFromPoint);
			currentWeapon = null;
		}
		SetArmsIKForCurrentWeapons();
	}
	
	/// <summary>
	/// Three phases, each running weaponAnimationT from 0 to 1 at its speed times the combined
	/// attack multiplier: windup (state 1), strike (state 2, which arms the weapon and ends early
	/// on a hit) and recovery (state 3). At base speed these last about 0.19, 0.14 and 0.17 s. If
	/// the weapon is gone after windup or strike, all flags reset and the coroutine exits.
	/// </summary>
	private IEnumerator Stab()
	{
		isAttacking = true;
		hitSomething = false;
		if (NetworkManager.IsMultiplayer)
		{
			NetPlayerManager.Instance.SendPlayerAction(NetPlayerModel.Action_Stab);
		}
		bool startedWoosh = false;
		weaponAnimationT = 0f;
		while (weaponAnimationT < 1f)
		{
			// Uses unscaled time during enemy slow time, like every phase below.
			weaponAnimationT += (EnemyManager.EnemySlowTime ? Time.unscaledDeltaTime : Time.deltaTime) * StabWindupSpeed * (pttrPlayer.speedPowerTime > 0f ? SpeedPowerAttackMultiplier : 1f) * pttrPlayer.playerClassObj.attackSpeedMultiplier * AttackSpeedFromItem();
			if (!startedWoosh && weaponAnimationT > StabWindupWooshTime)
			{
				startedWoosh = true;
				if (currentWeapon != null)
				{
					currentWeapon.PlayWooshSound(WeaponSoundData.SwingType.Stab);
				}
			}
			if (weaponAnimationT > 1f)
			{
				weaponAnimationT = 1f;
			}
			weaponAnimationState = 1;
			// The left arm is hidden during windup unless the weapon is gripped two-handed without
			// a shield.
			if (currentShield != null || (currentWeapon != null && !currentWeapon.playerUseTwoHandsWithoutShield))
			{
				SetLeftArmVisibilty(show: false);
			}
			yield return null;
		}
		isStabbing = true;
		if (currentWeapon == null)
		{
			isStabbing = false;
			isSwinging = false;
			isAttacking = false;
			if (currentShield)
			{
				SetLeftArmVisibilty(show: true);
			}
			weaponAnimationState = 0;
			yield break;
		}
		currentWeapon.soundSwing = WeaponSoundData.SwingType.Stab;
		if (!startedWoosh)
		{
			currentWeapon.PlayWooshSound(WeaponSoundData.SwingType.Stab);
		}
		currentWeapon.StartAttacking();
		hitSomething = false;
		weaponAnimationT = 0f;
		while (weaponAnimationT < 1f)
		{
			// A hit reported through HitSomething ends the strike, leaving weaponAnimationT
			// wherever it stopped.
			if (hitSomething)
			{
				break;
			}
			weaponAnimationT += (EnemyManager.EnemySlowTime ? Time.unscaledDeltaTime : Time.deltaTime) * StabAttackSpeed * (pttrPlayer.speedPowerTime > 0f ? SpeedPowerAttackMultiplier : 1f) * pttrPlayer.playerClassObj.attackSpeedMultiplier * AttackSpeedFromItem();
			if (weaponAnimationT > 1f)
			{
				weaponAnimationT = 1f;
			}
			weaponAnimationState = 2;
			yield return null;
		}
		if (currentWeapon == null)
		{
			isStabbing = false;
			isSwinging = false;
			isAttacking = false;
			if (currentShield)
			{
				SetLeftArmVisibilty(show: true);
			}
			weaponAnimationState = 0;
			yield break;
		}
		currentWeapon.StopAttacking();
		// Captures the current pose so recovery blends back from where the strike actually ended.
		weaponLerpFromPos = weaponPosition;
		weaponLerpFromForward = weaponForward;
		weaponLerpFromUp = weaponUp;
		shieldLerpFromPos = shieldPosition;
		shieldLerpFromForward = shieldForward;
		shieldLerpFromUp = shieldUp;
		hitSomething = false;
		isStabbing = false;
		weaponAnimationT = 0f;
		while (weaponAnimationT < 1f)
		{
			weaponAnimationT += (EnemyManager.EnemySlowTime ? Time.unscaledDeltaTime : Time.deltaTime) * StabEndSpeed * (pttrPlayer.speedPowerTime > 0f ? SpeedPowerAttackMultiplier : 1f) * pttrPlayer.playerClassObj.attackSpeedMultiplier * AttackSpeedFromItem();
			if (weaponAnimationT > 1f)
			{
				weaponAnimationT = 1f;
			}
			weaponAnimationState = 3;
			yield return null;
		}
		// Blocking is allowed again once recovery finishes. The arm and isAttacking follow after
		// two short scaled delays of 0.01 and 0.14 s.
		attackStoppingBlock = false;
		float delay = 0.01f;
		while (delay > 0f)
		{
			delay -= ((EnemyManager.EnemySlowTime ? Time.unscaledDeltaTime : Time.deltaTime) * (pttrPlayer.speedPowerTime > 0f ? SpeedPowerAttackMultiplier : 1f) * pttrPlayer.playerClassObj.attackSpeedMultiplier * AttackSpeedFromItem());
			yield return null;
		}
		if (currentShield)
		{
			SetLeftArmVisibilty(show: true);
		}
		delay = 0.14f;
		while (delay > 0f)
		{
			delay -= ((EnemyManager.EnemySlowTime ? Time.unscaledDeltaTime : Time.deltaTime) * (pttrPlayer.speedPowerTime > 0f ? SpeedPowerAttackMultiplier : 1f) * pttrPlayer.playerClassObj.attackSpeedMultiplier * AttackSpeedFromItem());
			yield return null;
		}
		isAttacking = false;
		weaponAnimationState = 0;
	}
	
	/// <summary>
	/// Same structure as Stab, with two strike halves (states 5 and 6) and overhead speeds when
	/// overheadSwing is set. Every loop exits early once currentWeapon stops being the weapon the
	/// swing began with, e.g. after a throw or pickup mid-swing.
	/// </summary>
	private IEnumerator Swing()
	{
		isAttacking = true;
		isSwinging = true;
		hitSomething = false;
		// Remembered so a weapon change mid-swing can be detected.
		Weapon weaponBeingUsed = currentWeapon;
		if (NetworkManager.IsMultiplayer)
		{
			NetPlayerManager.Instance.SendPlayerAction(overheadSwing ? NetPlayerModel.Action_Overhead : NetPlayerModel.Action_Swing);
		}
		bool startedWoosh = false;
		weaponAnimationT = 0f;
		float speed = (overheadSwing ? OverheadWindupSpeed : SwingWindupSpeed);
		float wooshTime = (overheadSwing ? OverheadWindupWooshTime : SwingWindupWooshTime);
		while (weaponAnimationT < 1f)
		{
			if (weaponBeingUsed != currentWeapon)
			{
				break;
			}
			weaponAnimationT += (EnemyManager.EnemySlowTime ? Time.unscaledDeltaTime : Time.deltaTime) * speed * (pttrPlayer.speedPowerTime > 0f ? SpeedPowerAttackMultiplier : 1f) * pttrPlayer.playerClassObj.attackSpeedMultiplier * AttackSpeedFromItem();
			if (!startedWoosh && weaponAnimationT > wooshTime)
			{
				startedWoosh = true;
				if (currentWeapon != null)
				{
					currentWeapon.PlayWooshSound((overheadSwing ? WeaponSoundData.SwingType.Overhead : WeaponSoundData.SwingType.Swing));
				}
			}
			if (weaponAnimationT > 1f)
			{
				weaponAnimationT = 1f;
			}
			weaponAnimationState = 4;
			if (currentShield != null || (currentWeapon != null && !currentWeapon.playerUseTwoHandsWithoutShield))
			{
				SetLeftArmVisibilty(show: false);
			}
			yield return null;
		}
		// If the weapon was lost or changed during windup, the coroutine resets the flags and
		// stops.
		if (currentWeapon == null || weaponBeingUsed != currentWeapon)
		{
			isStabbing = false;
			isSwinging = false;
			isAttacking = false;
			if (currentShield)
			{
				SetLeftArmVisibilty(show: true);
			}
			weaponAnimationState = 0;
			yield break;
		}
		currentWeapon.soundSwing = (overheadSwing ? WeaponSoundData.SwingType.Overhead : WeaponSoundData.SwingType.Swing);
		if (!startedWoosh)
		{
			currentWeapon.PlayWooshSound((overheadSwing ? WeaponSoundData.SwingType.Overhead : WeaponSoundData.SwingType.Swing));
		}
		currentWeapon.StartAttacking();
		hitSomething = false;
		speed = (overheadSwing ? OverheadAttack1Speed : SwingAttack1Speed);
		weaponAnimationT = 0f;
		while (weaponAnimationT < 1f)
		{
			if (hitSomething || weaponBeingUsed != currentWeapon)
			{
				break;
			}
			weaponAnimationT += (EnemyManager.EnemySlowTime ? Time.unscaledDeltaTime : Time.deltaTime) * speed * (pttrPlayer.speedPowerTime > 0f ? SpeedPowerAttackMultiplier : 1f) * pttrPlayer.playerClassObj.attackSpeedMultiplier * AttackSpeedFromItem();
			if (weaponAnimationT > 1f)
			{
				weaponAnimationT = 1f;
			}
			weaponAnimationState = 5;
			yield return null;
		}
		// hitSomething is not cleared between halves, so a hit in the first half also ends the
		// second half on its first frame.
		speed = (overheadSwing ? OverheadAttack2Speed : SwingAttack2Speed);
		weaponAnimationT = 0f;
		while (weaponAnimationT < 1f)
		{
			if (hitSomething || weaponBeingUsed != currentWeapon)
			{
				break;
			}
			weaponAnimationT += (EnemyManager.EnemySlowTime ? Time.unscaledDeltaTime : Time.deltaTime) * speed * (pttrPlayer.speedPowerTime > 0f ? SpeedPowerAttackMultiplier : 1f) * pttrPlayer.playerClassObj.attackSpeedMultiplier * AttackSpeedFromItem();
			if (weaponAnimationT > 1f)
			{
				weaponAnimationT = 1f;
			}
			weaponAnimationState = 6;
			yield return null;
		}
		// The same weapon check is repeated after the strike, before the weapon is touched.
		if (currentWeapon == null || weaponBeingUsed != currentWeapon)
		{
			isStabbing = false;
			isSwinging = false;
			isAttacking = false;
			if (currentShield)
			{
				SetLeftArmVisibilty(show: true);
			}
			weaponAnimationState = 0;
			yield break;
		}
		currentWeapon.StopAttacking();
		weaponLerpFromPos = weaponPosition;
		weaponLerpFromForward = weaponForward;
		weaponLerpFromUp = weaponUp;
		shieldLerpFromPos = shieldPosition;
		shieldLerpFromForward = shieldForward;
		shieldLerpFromUp = shieldUp;
		hitSomething = false;
		speed = (overheadSwing ? OverheadEndSpeed : SwingEndSpeed);
		weaponAnimationT = 0f;
		while (weaponAnimationT < 1f)
		{
			if (weaponBeingUsed != currentWeapon)
			{
				break;
			}
			weaponAnimationT += (EnemyManager.EnemySlowTime ? Time.unscaledDeltaTime : Time.deltaTime) * speed * (pttrPlayer.speedPowerTime > 0f ? SpeedPowerAttackMultiplier : 1f) * pttrPlayer.playerClassObj.attackSpeedMultiplier * AttackSpeedFromItem();
			if (weaponAnimationT > 1f)
			{
				weaponAnimationT = 1f;
			}
			weaponAnimationState = 7;
			yield return null;
		}
		attackStoppingBlock = false;
		float delay = 0.01f;
		while (delay > 0f)
		{
			if (weaponBeingUsed != currentWeapon)
			{
				break;
			}
			delay -= ((EnemyManager.EnemySlowTime ? Time.unscaledDeltaTime : Time.deltaTime) * (pttrPlayer.speedPowerTime > 0f ? SpeedPowerAttackMultiplier : 1f) * pttrPlayer.playerClassObj.attackSpeedMultiplier * AttackSpeedFromItem());
			yield return null;
		}
		if (currentShield)
		{
			SetLeftArmVisibilty(show: true);
		}
		delay = 0.14f;
		while (delay > 0f)
		{
			if (weaponBeingUsed != currentWeapon)
			{
				break;
			}
			delay -= ((EnemyManager.EnemySlowTime ? Time.unscaledDeltaTime : Time.deltaTime) * (pttrPlayer.speedPowerTime > 0f ? SpeedPowerAttackMultiplier : 1f) * pttrPlayer.playerClassObj.attackSpeedMultiplier * AttackSpeedFromItem());
			yield return null;
		}
		// Unlike Stab, the swing clears isSwinging here at the very end.
		isSwinging = false;
		isAttacking = false;
		if (currentShield)
		{
			SetLeftArmVisibilty(show: true);
		}
		weaponAnimationState = 0;
	}
	
	/// <summary>
	/// Adds a slow bob to the hold points, then picks the hand pose by priority. The order is: bare
	/// hands, no control or non-combat blend, rest, throw wind-up, block, then the weapon phase
	/// states. The chosen pose is pushed to the held items at the end.
	/// </summary>
	private void LateUpdate()
	{
		// SmoothCos of Time.time × 0.2 repeats every 5 s. The weapon bobs up to 0.03 units and the
		// shield up to 0.02 units, a quarter second behind.
		Vector3 weaponBob = new Vector3(0f, SmoothCos(Time.time * 0.2f % 1f) * 0.03f, 0f);
		Vector3 shieldBob = new Vector3(0f, SmoothCos((Time.time * 0.2f + 0.05f) % 1f) * 0.02f, 0f);
		weaponHold.localPosition = weaponHoldPos + weaponBob;
		weaponGunHold.localPosition = weaponGunHoldPos + weaponBob;
		blockPoint.localPosition = blockPointPos + weaponBob;
		blockPointAlt.localPosition = blockPointAltPos + weaponBob;
		weaponsShieldBlockPoint.localPosition = weaponsShieldBlockPointPos + weaponBob;
		nonCombatPoint.localPosition = nonCombatPointPos + weaponBob;
		shieldHold.localPosition = shieldHoldPos + shieldBob;
		shieldBlockPoint.localPosition = shieldBlockPointPos + shieldBob;
		shieldBlockPointAlt.localPosition = shieldBlockPointAltPos + shieldBob;
		// Bare hands: arm reach and shoulder pull are switched off, and while raging the arm glow
		// follows rage intensity.
		if (currentWeapon == null && currentShield == null)
		{
			if (EntityManager.MainPlayer.raging)
			{
				float rageIntensity = EntityManager.MainPlayer.rageIntensity;
				// Raising to the 10th power keeps the glow faint until rage is nearly full. At 0.9
				// it gives about 0.35, for a steady glow of about 70; at full rage the glow pulses
				// up to 200 with a 5 s period.
				rageIntensity = Mathf.Pow(rageIntensity, 10f);
				float pulse = ((rageIntensity < 1f) ? 1f : Mathf.PingPong((Time.unscaledTime - EntityManager.MainPlayer.rageTime) * 2f * 0.2f, 1f));
				pulse = Mathf.Pow(pulse, 3f);
				SetGlowRenderers(pulse * 200f * rageIntensity);
			}
			fullBodyIk.solver.leftArmChain.reach = 0f;
			fullBodyIk.solver.rightArmChain.reach = 0f;
			fullBodyIk.solver.leftShoulderEffector.positionWeight = 0f;
			fullBodyIk.solver.rightShoulderEffector.positionWeight = 0f;
			return;
		}
		// Without control, or while blending out of combat, the weapon lerps from its hold point
		// toward nonCombatPoint by timeNotInCombat. When control is lost in combat the blend is 0,
		// so the weapon sits at rest.
		if (!PTTRPlayer.CanControl || (timeNotInCombat > 0f && throwCharge <= 0f))
		{
			if (currentWeapon)
			{
				if (currentWeapon.IsGun())
				{
					LerpHandHoldPosition(weaponGunHold, nonCombatPoint, timeNotInCombat);
				}
				else
				{
					LerpHandHoldPosition(weaponHold, nonCombatPoint, timeNotInCombat);
				}
			}
			if (currentShield)
			{
				SetShieldPosition(shieldHold.position, shieldHold.forward, shieldHold.up);
			}
			fullBodyIk.solver.leftArmChain.reach = 0f;
			fullBodyIk.solver.rightArmChain.reach = 0f;
			fullBodyIk.solver.leftShoulderEffector.positionWeight = 0f;
			fullBodyIk.solver.rightShoulderEffector.positionWeight = 0f;
			fullBodyIk.solver.leftArmChain.pull = 1f;
		}
		else if (isKicking || isDoingAttackAnimation || (!isAttacking && throwCharge <= 0f && timeBlocking == 0f && weaponAnimationState == 0))
		{
			// Rest pose: used while kicking, while a spell animation runs, or when nothing is
			// happening.
			if (currentWeapon && currentWeapon.IsGun())
			{
				SetWeaponPosition(weaponGunHold.position, weaponGunHold.forward, weaponGunHold.up);
			}
			else if (currentWeapon)
			{
				SetWeaponPosition(weaponHold.position, weaponHold.forward, weaponHold.up);
			}
			if (currentShield)
			{
				SetShieldPosition(shieldHold.position, shieldHold.forward, shieldHold.up);
			}
			fullBodyIk.solver.leftArmChain.reach = 0f;
			fullBodyIk.solver.rightArmChain.reach = 0f;
			fullBodyIk.solver.leftShoulderEffector.positionWeight = 0f;
			fullBodyIk.solver.rightShoulderEffector.positionWeight = 0f;
			fullBodyIk.solver.leftArmChain.pull = 1f;
		}
		else if (throwCharge > 0f)
		{
			// Squaring the doubled charge reaches the full pose at half charge; a charge of 0.25
			// gives 0.25.
			float throwPose = Mathf.Pow(Mathf.Clamp01(throwCharge * 2f), 2f);
			if (currentWeapon)
			{
				// Uses the two-handed throw pose exactly when PickUpWeapon would have chosen a
				// two-handed grip.
				bool use = !currentWeapon.canHoldWithShieldPlayer || (currentWeapon.playerUseTwoHandsWithoutShield && currentShield == null);
				if (currentWeapon.IsGun())
				{
					LerpHandHoldPosition(weaponGunHold, use ? throwPose1TwoHanded : throwPose1, throwPose);
				}
				else
				{
					LerpHandHoldPosition(weaponHold, use ? throwPose1TwoHanded : throwPose1, throwPose);
				}
				fullBodyIk.solver.leftArmChain.reach = 0f;
				fullBodyIk.solver.rightArmChain.reach = 0f;
				fullBodyIk.solver.leftShoulderEffector.positionWeight = 0f;
				fullBodyIk.solver.rightShoulderEffector.positionWeight = 0f;
				fullBodyIk.solver.leftArmChain.pull = 1f;
				if (currentShield)
				{
					SetShieldPosition(shieldHold.position, shieldHold.forward, shieldHold.up);
				}
			}
			else if (currentShield)
			{
				// A lone shield winds back with right-arm reach and shoulder weights scaled by the
				// throw pose.
				LerpShieldHandHoldPosition(shieldHold, throwPose1Shield, throwPose);
				fullBodyIk.solver.rightArmChain.reach = 0.37f * throwPose;
				fullBodyIk.solver.leftShoulderEffector.positionWeight = 0.241f * throwPose;
				fullBodyIk.solver.rightShoulderEffector.target = rightShoulderGoalBlocking;
				fullBodyIk.solver.rightShoulderEffector.positionWeight = throwPose;
				fullBodyIk.solver.leftArmChain.pull = 1f;
			}
		}
		else if (timeBlocking > 0f)
		{
			// With a shield, the weapon follows by timeBlocking cubed, so it lags behind the
			// shield; 0.5 gives 0.125.
			if (currentShield)
			{
				if (currentWeapon && currentWeapon.IsGun())
				{
					LerpHandHoldPosition(weaponGunHold, weaponsShieldBlockPoint, Mathf.Pow(timeBlocking, 3f));
				}
				else if (currentWeapon)
				{
					LerpHandHoldPosition(weaponHold, weaponsShieldBlockPoint, Mathf.Pow(timeBlocking, 3f));
				}
				LerpShieldHandHoldPosition(shieldHold, shieldBlockPoint, timeBlocking);
				fullBodyIk.solver.rightArmChain.reach = 0.37f * timeBlocking;
				fullBodyIk.solver.leftShoulderEffector.positionWeight = 0.241f * timeBlocking;
				fullBodyIk.solver.rightShoulderEffector.target = rightShoulderGoalBlocking;
				fullBodyIk.solver.rightShoulderEffector.positionWeight = timeBlocking;
				fullBodyIk.solver.leftArmChain.pull = 1f;
			}
			else if (currentWeapon)
			{
				// Without a shield, guns block at blockPointAlt and melee weapons at blockPoint.
				if (currentWeapon.IsGun())
				{
					LerpHandHoldPosition(weaponGunHold, blockPointAlt, timeBlocking);
				}
				else
				{
					LerpHandHoldPosition(weaponHold, blockPoint, timeBlocking);
				}
				fullBodyIk.solver.leftArmChain.reach = 0f;
				fullBodyIk.solver.rightArmChain.reach = 0f;
				fullBodyIk.solver.leftShoulderEffector.positionWeight = 0f;
				fullBodyIk.solver.rightShoulderEffector.positionWeight = 0f;
				fullBodyIk.solver.leftArmChain.pull = 1f;
			}
		}
		else
		{
			// Resets the IK extras each frame before the phase states set what they need.
			fullBodyIk.solver.leftArmChain.reach = 0f;
			fullBodyIk.solver.rightArmChain.reach = 0f;
			fullBodyIk.solver.leftShoulderEffector.positionWeight = 0f;
			fullBodyIk.solver.rightShoulderEffector.positionWeight = 0f;
			fullBodyIk.solver.leftArmChain.pull = 1f;
			// State 1, stab windup: hold point to stab1, with the shield easing to shieldStab1.
			if (weaponAnimationState == 1)
			{
				if (currentWeapon && currentWeapon.IsGun())
				{
					LerpHandHoldPosition(weaponGunHold, stab1, weaponAnimationT);
				}
				else if (currentWeapon)
				{
					LerpHandHoldPosition(weaponHold, stab1, weaponAnimationT);
				}
				if (currentShield)
				{
					// The shield eases by progress squared in every phase, so it trails the
					// weapon.
					LerpShieldHandHoldPosition(shieldHold, shieldStab1, weaponAnimationT * weaponAnimationT);
				}
				if (currentShield)
				{
					fullBodyIk.solver.rightShoulderEffector.target = rightShoulderGoalBlocking;
					fullBodyIk.solver.rightShoulderEffector.positionWeight = 1f;
				}
			}
			else if (weaponAnimationState == 2)
			{
				if (currentWeapon)
				{
					// State 2, stab strike: stab1 to stab2.
					LerpHandHoldPosition(stab1, stab2, weaponAnimationT);
				}
				if (currentShield)
				{
					LerpShieldHandHoldPosition(shieldStab1, shieldStab2, weaponAnimationT * weaponAnimationT);
				}
				if (currentShield)
				{
					// The shoulder switches to the stabbing goal for the last 30% of the strike.
					if (weaponAnimationT > 0.7f)
					{
						fullBodyIk.solver.rightShoulderEffector.target = rightShoulderGoalStabbing;
						fullBodyIk.solver.rightShoulderEffector.positionWeight = 1f;
					}
					else
					{
						fullBodyIk.solver.rightShoulderEffector.target = rightShoulderGoalBlocking;
						fullBodyIk.solver.rightShoulderEffector.positionWeight = 1f;
					}
				}
			}
			else if (weaponAnimationState == 3)
			{
				if (currentWeapon && currentWeapon.IsGun())
				{
					// States 3 and 7 blend from the pose captured at the start of recovery back to
					// the hold point.
					LerpHandHoldPosition(weaponLerpFromPos, weaponLerpFromForward, weaponLerpFromUp, weaponGunHold, weaponAnimationT);
				}
				else if (currentWeapon)
				{
					LerpHandHoldPosition(weaponLerpFromPos, weaponLerpFromForward, weaponLerpFromUp, weaponHold, weaponAnimationT);
				}
				if (currentShield)
				{
					LerpShieldHandHoldPosition(shieldLerpFromPos, shieldLerpFromForward, shieldLerpFromUp, shieldHold, weaponAnimationT * weaponAnimationT);
				}
				if (currentShield)
				{
					fullBodyIk.solver.rightShoulderEffector.target = rightShoulderGoalStabbing;
					// Shoulder weight fades out as progress squared; at 0.5 it is 0.75.
					fullBodyIk.solver.rightShoulderEffector.positionWeight = 1f - weaponAnimationT * weaponAnimationT;
				}
			}
			else if (weaponAnimationState == 4)
			{
				if (currentWeapon && currentWeapon.IsGun())
				{
					// State 4, swing windup: the hold point moves toward the first overhead, slice
					// or swing marker.
					LerpHandHoldPosition(weaponGunHold, overheadSwing ? overhead1 : (currentWeapon.sliceSwing ? swingSlice1 : swing1), weaponAnimationT);
				}
				else if (currentWeapon)
				{
					LerpHandHoldPosition(weaponHold, overheadSwing ? overhead1 : (currentWeapon.sliceSwing ? swingSlice1 : swing1), weaponAnimationT);
				}
				if (currentShield)
				{
					LerpShieldHandHoldPosition(shieldHold, overheadSwing ? shieldOverhead1 : shieldSwing1, weaponAnimationT * weaponAnimationT);
				}
				if (currentShield)
				{
					fullBodyIk.solver.rightShoulderEffector.target = rightShoulderGoalBlocking;
					fullBodyIk.solver.rightShoulderEffector.positionWeight = 1f;
				}
				else if (!overheadSwing)
				{
					// Without a shield on a side swing, the left arm's bend is half-weighted and
					// its pull is released.
					fullBodyIk.solver.leftArmChain.bendConstraint.weight = 0.5f;
					fullBodyIk.solver.leftArmChain.pull = 0f;
				}
			}
			else if (weaponAnimationState == 5)
			{
				if (!overheadSwing)
				{
					if (currentWeapon)
					{
						LerpHandHoldPosition(currentWeapon.sliceSwing ? swingSlice1 : swing1, currentWeapon.sliceSwing ? swingSlice2 : swing2, weaponAnimationT);
					}
					if (currentShield)
					{
						LerpShieldHandHoldPosition(shieldSwing1, shieldSwing2, weaponAnimationT * weaponAnimationT);
					}
					if (currentShield)
					{
						if (weaponAnimationT > 0.3f)
						{
							fullBodyIk.solver.rightShoulderEffector.target = rightShoulderGoalSwinging;
							// Shoulder weight ramps from 0 at progress 0.3 to 1 at progress 1;
							// 0.65 gives 0.5.
							fullBodyIk.solver.rightShoulderEffector.positionWeight = (weaponAnimationT - 0.3f) / 0.7f;
						}
						else
						{
							fullBodyIk.solver.rightShoulderEffector.target = rightShoulderGoalBlocking;
							fullBodyIk.solver.rightShoulderEffector.positionWeight = 1f;
						}
					}
					else
					{
						// Same left-arm settings as the windup for shieldless side swings.
						fullBodyIk.solver.leftArmChain.bendConstraint.weight = 0.5f;
						fullBodyIk.solver.leftArmChain.pull = 0f;
					}
				}
				else
				{
					if (currentWeapon)
					{
						LerpHandHoldPosition(overhead1, overhead2, weaponAnimationT);
					}
					if (currentShield)
					{
						LerpShieldHandHoldPosition(shieldOverhead1, shieldOverhead2, weaponAnimationT * weaponAnimationT);
					}
					if (currentShield)
					{
						if (weaponAnimationT > 0.3f)
						{
							fullBodyIk.solver.rightShoulderEffector.target = rightShoulderGoalOverhead;
							fullBodyIk.solver.rightShoulderEffector.positionWeight = (weaponAnimationT - 0.3f) / 0.7f;
						}
						else
						{
							fullBodyIk.solver.rightShoulderEffector.target = rightShoulderGoalBlocking;
							fullBodyIk.solver.rightShoulderEffector.positionWeight = 1f;
						}
					}
					else
					{
						fullBodyIk.solver.leftArmChain.bendConstraint.weight = 0.5f;
						fullBodyIk.solver.leftArmChain.pull = 0f;
					}
				}
			}
			else if (weaponAnimationState == 6)
			{
				if (!overheadSwing)
				{
					if (currentWeapon)
					{
						LerpHandHoldPosition(currentWeapon.sliceSwing ? swingSlice2 : swing2, currentWeapon.sliceSwing ? swingSlice3 : swing3, weaponAnimationT);
					}
					if (currentShield)
					{
						LerpShieldHandHoldPosition(shieldSwing2, shieldSwing3, weaponAnimationT * weaponAnimationT);
					}
					if (currentShield)
					{
						fullBodyIk.solver.rightShoulderEffector.target = rightShoulderGoalSwinging;
						fullBodyIk.solver.rightShoulderEffector.positionWeight = 1f;
					}
					else
					{
						fullBodyIk.solver.leftArmChain.bendConstraint.weight = 0.5f;
						fullBodyIk.solver.leftArmChain.pull = 0f;
					}
				}
				else
				{
					if (currentWeapon)
					{
						LerpHandHoldPosition(overhead2, overhead3, weaponAnimationT);
					}
					if (currentShield)
					{
						LerpShieldHandHoldPosition(shieldOverhead2, shieldOverhead3, weaponAnimationT * weaponAnimationT);
					}
					if (currentShield)
					{
						fullBodyIk.solver.rightShoulderEffector.target = rightShoulderGoalOverhead;
						fullBodyIk.solver.rightShoulderEffector.positionWeight = 1f;
					}
				}
			}
			else if (weaponAnimationState == 7)
			{
				if (currentWeapon && currentWeapon.IsGun())
				{
					LerpHandHoldPosition(weaponLerpFromPos, weaponLerpFromForward, weaponLerpFromUp, weaponGunHold, weaponAnimationT);
				}
				else if (currentWeapon)
				{
					LerpHandHoldPosition(weaponLerpFromPos, weaponLerpFromForward, weaponLerpFromUp, weaponHold, weaponAnimationT);
				}
				if (currentShield)
				{
					LerpShieldHandHoldPosition(shieldLerpFromPos, shieldLerpFromForward, shieldLerpFromUp, shieldHold, weaponAnimationT * weaponAnimationT);
				}
				if (currentShield)
				{
					if (!overheadSwing)
					{
						// During recovery, shoulder weight holds at 1 until progress 0.1, then
						// falls linearly to 0 at 1.
						if (weaponAnimationT > 0.1f)
						{
							fullBodyIk.solver.rightShoulderEffector.target = rightShoulderGoalSwinging;
							fullBodyIk.solver.rightShoulderEffector.positionWeight = 1f - (weaponAnimationT - 0.1f) / 0.9f;
						}
						else
						{
							fullBodyIk.solver.rightShoulderEffector.target = rightShoulderGoalSwinging;
							fullBodyIk.solver.rightShoulderEffector.positionWeight = 1f;
						}
					}
					else if (weaponAnimationT > 0.1f)
					{
						fullBodyIk.solver.rightShoulderEffector.target = rightShoulderGoalOverhead;
						fullBodyIk.solver.rightShoulderEffector.positionWeight = 1f - (weaponAnimationT - 0.1f) / 0.9f;
					}
					else
					{
						fullBodyIk.solver.rightShoulderEffector.target = rightShoulderGoalOverhead;
						fullBodyIk.solver.rightShoulderEffector.positionWeight = 1f;
					}
				}
				else if (!overheadSwing)
				{
					// Bend weight and pull return to 0 and 1 over recovery, the values used
					// outside swings.
					fullBodyIk.solver.leftArmChain.bendConstraint.weight = 0.5f * (1f - weaponAnimationT);
					fullBodyIk.solver.leftArmChain.pull = weaponAnimationT;
				}
			}
			else if (currentShield)
			{
				// State 0 with nothing else active: only the shield needs a pose here.
				SetShieldPosition(shieldHold.position, shieldHold.forward, shieldHold.up);
			}
		}
		// Every branch above leaves its result in the position fields, which are applied to the
		// held items here.
		if (currentWeapon)
		{
			currentWeapon.SetHandHoldPosition(weaponPosition, weaponForward, weaponUp);
		}
		if (currentShield)
		{
			currentShield.SetHandHoldPosition(shieldPosition, shieldForward, shieldUp);
		}
	}

	/// <summary>
	/// Blends position, forward and up separately between two markers and stores them as the weapon
	/// target.
	/// </summary>
	private void LerpHandHoldPosition(Transform t1, Transform t2, float t)
	{
		SetWeaponPosition(Vector3.Lerp(t1.position, t2.position, t), Vector3.Lerp(t1.forward, t2.forward, t), Vector3.Lerp(t1.up, t2.up, t));
	}
	
	/// <summary>
	/// Variant that starts from a captured pose instead of a marker.
	/// </summary>
	private void LerpHandHoldPosition(Vector3 t1pos, Vector3 t1for, Vector3 t1up, Transform t2, float t)
	{
		SetWeaponPosition(Vector3.Lerp(t1pos, t2.position, t), Vector3.Lerp(t1for, t2.forward, t), Vector3.Lerp(t1up, t2.up, t));
	}
	
	private void SetWeaponPosition(Vector3 position, Vector3 forward, Vector3 up)
	{
		weaponPosition = position;
		weaponForward = forward;
		weaponUp = up;
	}
	
	private void LerpShieldHandHoldPosition(Transform t1, Transform t2, float t)
	{
		SetShieldPosition(Vector3.Lerp(t1.position, t2.position, t), Vector3.Lerp(t1.forward, t2.forward, t), Vector3.Lerp(t1.up, t2.up, t));
	}
	
	private void LerpShieldHandHoldPosition(Vector3 t1pos, Vector3 t1for, Vector3 t1up, Transform t2, float t)
	{
		SetShieldPosition(Vector3.Lerp(t1pos, t2.position, t), Vector3.Lerp(t1for, t2.forward, t), Vector3.Lerp(t1up, t2.up, t));
	}
	
	/// <summary>
	/// Stores the shield target applied at the end of LateUpdate.
	/// </summary>
	private void SetShieldPosition(Vector3 position, Vector3 forward, Vector3 up)
	{
		shieldPosition = position;
		shieldForward = forward;
		shieldUp = up;
	}
	
	/// <summary>
	/// Maps t from 0 to 1 onto a cosine hump: 0 at t = 0, 1 at t = 0.5, back to 0 at t = 1.
	/// </summary>
	private static float SmoothCos(float t)
	{
		return 1f - (Mathf.Cos((t + 1f) * (float)Math.PI * 2f) + 1f) * 0.5f;
	}
	
	/// <summary>
	/// Turns the stone-skin effect off, so later limb visibility changes will not re-show it.
	/// </summary>
	public void HideStoneSkinRenderers()
	{
		showingStoneSkinRenderers = false;
		HideStoneSkinRenderersLeft();
		HideStoneSkinRenderersRight();
		HideStoneSkinRenderersFeet();
	}
	
	private void HideStoneSkinRenderersLeft()
	{
		int i = 0;
		int count = stoneSkinRenderersLeft.Length;
		for (; i < count; i++)
		{
			stoneSkinRenderersLeft[i].enabled = false;
		}
	}
	
	private void HideStoneSkinRenderersRight()
	{
		int i = 0;
		int count = stoneSkinRenderersRight.Length;
		for (; i < count; i++)
		{
			stoneSkinRenderersRight[i].enabled = false;
		}
	}
	
	private void HideStoneSkinRenderersFeet()
	{
		int i = 0;
		int count = stoneSkinRenderersFeet.Length;
		for (; i < count; i++)
		{
			stoneSkinRenderersFeet[i].enabled = false;
		}
	}

	
	/// <summary>
	/// Zeroes glow intensity on every material copy before hiding, so a later show stays dark until
	/// SetGlowRenderers sets a level.
	/// </summary>
	public void HideGlowRenderers()
	{
		showingGlowRenderers = false;
		int i = 0;
		int count = glowOuterInstances.Length;
		for (; i < count; i++)
		{
			glowOuterInstances[i].SetFloat(GlowIntensityProperty, 0f);
		}
		HideGlowRenderersLeft();
		HideGlowRenderersRight();
		HideGlowRenderersFeet();
	}
	
	private void HideGlowRenderersLeft()
	{
		int i = 0;
		int count = glowRenderersLeft.Length;
		for (; i < count; i++)
		{
			glowRenderersLeft[i].enabled = false;
		}
	}
	
	private void HideGlowRenderersRight()
	{
		int i = 0;
		int count = glowRenderersRight.Length;
		for (; i < count; i++)
		{
			glowRenderersRight[i].enabled = false;
		}
	}
	
	private void HideGlowRenderersFeet()
	{
		int i = 0;
		int count = glowRenderersFeet.Length;
		for (; i < count; i++)
		{
			glowRenderersFeet[i].enabled = false;
		}
	}
	
	/// <summary>
	/// Intensities at or below 0.0001 count as off and hide every glow overlay. Otherwise all
	/// copies get the intensity, and only limbs currently visible show their overlays.
	/// </summary>
	public void SetGlowRenderers(float intensity)
	{
		showingGlowRenderers = intensity > 0.0001f;
		int i = 0;
		int count = glowOuterInstances.Length;
		for (; i < count; i++)
		{
			glowOuterInstances[i].SetFloat(GlowIntensityProperty, intensity);
		}
		if (showingGlowRenderers)
		{
			if (showingLeftArm)
			{
				ShowGlowRenderersLeft();
			}
			if (showingRightArm)
			{
				ShowGlowRenderersRight();
			}
			if (showingLegs)
			{
				ShowGlowRenderersFeet();
			}
		}
		else
		{
			HideGlowRenderersLeft();
			HideGlowRenderersRight();
			HideGlowRenderersFeet();
		}
	}
	
	/// <summary>
	/// Turns the stone-skin effect on for visible limbs. Limbs shown later pick it up through their
	/// visibility setters.
	/// </summary>
	public void ShowStoneSkinRenderers()
	{
		showingStoneSkinRenderers = true;
		if (showingLeftArm)
		{
			ShowStoneSkinRenderersLeft();
		}
		if (showingRightArm)
		{
			ShowStoneSkinRenderersRight();
		}
		if (showingLegs)
		{
			ShowStoneSkinRenderersFeet();
		}
	}
	
	private void ShowStoneSkinRenderersLeft()
	{
		int i = 0;
		int count = stoneSkinRenderersLeft.Length;
		for (; i < count; i++)
		{
			stoneSkinRenderersLeft[i].enabled = true;
		}
	}
	
	private void ShowStoneSkinRenderersRight()
	{
		int i = 0;
		int count = stoneSkinRenderersRight.Length;
		for (; i < count; i++)
		{
			stoneSkinRenderersRight[i].enabled = true;
		}
	}
	
	private void ShowStoneSkinRenderersFeet()
	{
		int i = 0;
		int count = stoneSkinRenderersFeet.Length;
		for (; i < count; i++)
		{
			stoneSkinRenderersFeet[i].enabled = true;
		}
	}
	
	private void ShowGlowRenderersLeft()
	{
		int i = 0;
		int count = glowRenderersLeft.Length;
		for (; i < count; i++)
		{
			glowRenderersLeft[i].enabled = true;
		}
	}
	
	private void ShowGlowRenderersRight()
	{
		int i = 0;
		int count = glowRenderersRight.Length;
		for (; i < count; i++)
		{
			glowRenderersRight[i].enabled = true;
		}
	}
	
	private void ShowGlowRenderersFeet()
	{
		int i = 0;
		int count = glowRenderersFeet.Length;
		for (; i < count; i++)
		{
			glowRenderersFeet[i].enabled = true;
		}
	}
}
