// The local player character, written from what its callers use (it was missing from the scripts):
// health and damage, death, power meter and class powers, kick stamina, held weapons, Beneath class,
// items and boosts, look and teleport helpers, input gates and its network messages.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The local player keeps health as a 0 to 1 fraction of a bar whose size comes from its class,
/// boosts and upgrades. A 0 to 60 power meter pays for three tiered class powers, and Update counts
/// down their timed effects. Beneath items are the bits of HeldItems0. In multiplayer its pose,
/// health, items and actions go out through NetPlayerManager and NetworkManager.
/// </summary>
public class PTTRPlayer : MonoBehaviour, IEnemyTarget
{
	/// <summary>
	/// Values index classes and PlayerClassEnumNames directly, so the order must match both tables.
	/// None shares 0 with Default and Shadow shares 4 with Spectre, so each alias reads the same
	/// entry. Classes 6 to 10 are the upgraded forms of 1 to 5, five apart, which GetClassUpgrade
	/// relies on. NotAssigned and NumClasses have no entry, and SetPlayerClass turns them into
	/// Default.
	/// </summary>
	public enum PlayerClass
	{
		NotAssigned = -1,
		Default = 0,
		None = 0,
		Brawler = 1,
		Warlock = 2,
		Corrupted = 3,
		Spectre = 4,
		Vanguard = 5,
		Mauler = 6,
		Sorcerer = 7,
		Necromancer = 8,
		Wraith = 9,
		Guardian = 10,
		NumClasses = 11,
		Shadow = Spectre
	}

	public enum Gender { Male, Female }

	public enum SkinColour { White, Black, Asian }

	public enum DeathMethod
	{
		Enemy, Pursuer, IronMaiden, SacrificialChest, TricksterWater, BloodLava, ISLFall, TRIFall, Explosion, Fire,
		CeilingTurret, CeilingTurretOtherPlayer, BEN_HEART, BEN_HEART_NET
	}

	/// <summary>
	/// NewPower builds each power's display name from the value's spelling with Big removed.
	/// Renaming a value therefore changes the name shown and looked up for translation, and a Big
	/// value shows the same name as its base.
	/// </summary>
	public enum PowerType
	{
		Shockwave, Berserk, Smite, SlowTime, StoneSkin, Fireball, ExplosiveFireball, Chaos, Drain, AcidRain,
		Entangle, RaiseDead, Dash, Shield, Stun, DamageTeleport, Speed, Charge, Heal, EnchantWeapon,
		ChargeWeapon, LightBlast, Restoration, Seeker, ShockwaveBig, AcidRainBig, EntangleBig, RaiseDeadBig, RestorationPlus, LightBlastBig
	}

	/// <summary>
	/// NewClass creates fresh Power objects for every class, so changing one class's power leaves
	/// the others as they are.
	/// </summary>
	[System.Serializable]
	public class Power
	{
		public string name;
		public PowerType powerType;
		/// <summary>
		/// The meter needed to start the power: 20, 40 or 60 for tiers 1 to 3. powerUsage starts
		/// equal to it; DoPower takes it off, and a DamageTeleport with no target gives it back.
		/// </summary>
		public float powerRequirement;
		public float powerUsage;

		/// <summary>
		/// Translated on every read, so a language change shows the next time the name is read.
		/// </summary>
		public string NameTranslated => LocalisationManager.Translate(name);

		public Power(string name, PowerType powerType, float powerRequirement)
		{
			this.name = name;
			this.powerType = powerType;
			this.powerRequirement = powerRequirement;
			powerUsage = powerRequirement;
		}
	}

	/// <summary>
	/// Stat multipliers are relative to the Default class's 1. powers holds the tier 1, 2 and 3
	/// powers in that order, which is how CanDoPower and DoPower index them.
	/// </summary>
	[System.Serializable]
	public class Class
	{
		public string name;
		public string abilityName;
		public float healthMultiplier;
		public float damageMultiplier;
		public float speedMultiplier;
		public float attackSpeedMultiplier;
		public float weaponHealthMultiplier;
		public Power[] powers;

		/// <summary>
		/// The reciprocal of weaponHealthMultiplier: 1/1.5 ≈ 0.667 for Vanguard and Guardian, and
		/// 1/0.9 ≈ 1.111 for Warlock. Every entry in classes has a non-zero value.
		/// </summary>
		public float weaponHealthMultiplierRecip => 1f / weaponHealthMultiplier;

		public Class(string name, string abilityName, float health, float damage, float speed, float attackSpeed, float weaponHealth, params Power[] powers)
		{
			this.name = name;
			this.abilityName = abilityName;
			healthMultiplier = health;
			damageMultiplier = damage;
			speedMultiplier = speed;
			attackSpeedMultiplier = attackSpeed;
			weaponHealthMultiplier = weaponHealth;
			this.powers = powers;
		}
	}

	// Power bits: 60 in all, 20 per tier; each power needs and spends its tier.
	public const float MaxPower = 60f;
	private const float PowerTier = 20f;

	/// <summary>
	/// One name per value from 0 to 10, in enum order, so (int)playerClass indexes it. Slot 0
	/// serves both Default and None.
	/// </summary>
	public static readonly string[] PlayerClassEnumNames = { "Default", "Brawler", "Warlock", "Corrupted", "Spectre", "Vanguard", "Mauler", "Sorcerer", "Necromancer", "Wraith", "Guardian" };
	public static readonly string[] GenderNames = { "Male", "Female" };
	public static readonly string[] SkinColourNames = { "White", "Black", "Asian" };

	// Indexed by (int)PlayerClass. Each upgrade keeps its base class's stats and gets the stronger powers.
	public static Class[] classes =
	{
		NewClass("Default", "kick", 1f, 1f, 1f, 1f, 1f, PowerType.Shockwave, PowerType.Berserk, PowerType.Smite),
		NewClass("Brawler", "kick", 1.25f, 1.2f, 0.95f, 1f, 1f, PowerType.Shockwave, PowerType.StoneSkin, PowerType.Berserk),
		NewClass("Warlock", "fireball", 0.85f, 0.9f, 1f, 1f, 0.9f, PowerType.Seeker, PowerType.ExplosiveFireball, PowerType.Chaos),
		NewClass("Corrupted", "drain", 1f, 1f, 1f, 1f, 1f, PowerType.AcidRain, PowerType.Entangle, PowerType.RaiseDead),
		NewClass("Spectre", "dash", 0.9f, 1f, 1.15f, 1.15f, 0.9f, PowerType.Speed, PowerType.SlowTime, PowerType.DamageTeleport),
		NewClass("Vanguard", "charge weapon", 1.1f, 0.9f, 0.95f, 0.95f, 1.5f, PowerType.LightBlast, PowerType.Restoration, PowerType.Smite),
		NewClass("Mauler", "kick", 1.25f, 1.2f, 0.95f, 1f, 1f, PowerType.ShockwaveBig, PowerType.StoneSkin, PowerType.Berserk),
		NewClass("Sorcerer", "fireball", 0.85f, 0.9f, 1f, 1f, 0.9f, PowerType.Seeker, PowerType.ExplosiveFireball, PowerType.Chaos),
		NewClass("Necromancer", "drain", 1f, 1f, 1f, 1f, 1f, PowerType.AcidRainBig, PowerType.EntangleBig, PowerType.RaiseDeadBig),
		NewClass("Wraith", "dash", 0.9f, 1f, 1.15f, 1.15f, 0.9f, PowerType.Speed, PowerType.SlowTime, PowerType.DamageTeleport),
		NewClass("Guardian", "charge weapon", 1.1f, 0.9f, 0.95f, 0.95f, 1.5f, PowerType.LightBlastBig, PowerType.RestorationPlus, PowerType.Smite)
	};

	/// <summary>
	/// These take extremes over classes 1 to 10 only (see Range), so Default's row of 1s never
	/// counts. From the table: health 0.85 to 1.25, damage 0.9 to 1.2, speed 0.95 to 1.15, weapon
	/// health 0.9 to 1.5.
	/// </summary>
	public static float LowestBaseHealth => Range(c => c.healthMultiplier, false);
	public static float HighestBaseHealth => Range(c => c.healthMultiplier, true);
	public static float LowestBaseDamage => Range(c => c.damageMultiplier, false);
	public static float HighestBaseDamage => Range(c => c.damageMultiplier, true);
	public static float LowestBaseSpeed => Range(c => c.speedMultiplier, false);
	public static float HighestBaseSpeed => Range(c => c.speedMultiplier, true);
	public static float LowestBaseWeaponHealth => Range(c => c.weaponHealthMultiplier, false);
	public static float HighestBaseWeaponHealth => Range(c => c.weaponHealthMultiplier, true);

	// Input gates. Chat typing (UIPreventingMovement) also takes control away.
	private static bool canControl = true;
	/// <summary>
	/// Reads false while UIPreventingMovement is set, whatever canControl holds. The setter writes
	/// only canControl, so setting it true does not lift a UI block.
	/// </summary>
	public static bool CanControl { get => canControl && !UIPreventingMovement; set => canControl = value; }
	public static bool UIPreventingMovement;
	public static bool UseGravity = true;
	public static bool SlowBo;
	// Ladder.OnTriggerStay stamps the frame every physics step; the ladder counts while it is fresh.
	public static int InLadderFrame = -10;
	/// <summary>
	/// Stays true while the last stamp is at most two frames old: a stamp at frame 100 keeps it
	/// true through frame 102. The -10 start keeps it false from the first frame.
	/// </summary>
	public static bool InLadder => Time.frameCount - InLadderFrame <= 2;
	// A sacrificial chest holds the player still while it is being used (about a second).
	public static float SacrificialChestTime = -100f;
	/// <summary>
	/// Measured in scaled time, so under slow motion the hold lasts longer in real seconds. The
	/// -100 start keeps it false at load.
	/// </summary>
	public static bool StoppedByChest => Time.time - SacrificialChestTime < 1f;

	/// <summary>
	/// Adds 5 to a base class from Brawler to Vanguard, so Warlock (2) becomes Sorcerer (7).
	/// Default, already upgraded classes and any other value come back unchanged.
	/// </summary>
	public static PlayerClass GetClassUpgrade(PlayerClass baseClass)
	{
		return (baseClass >= PlayerClass.Brawler && baseClass <= PlayerClass.Vanguard) ? baseClass + 5 : baseClass;
	}

	[Header("Scene references")]
	public Camera mainCamera;
	public Camera highlightCamera;
	public Transform lookAtTransform;
	public WeaponAttack weaponAttack;
	public NetPlayerModel thirdPersonModel;
	public AOEZone chaosAOEZone;
	public Renderer[] leftArmRenderers = new Renderer[0];
	public Renderer[] rightArmRenderers = new Renderer[0];
	public LayerMask snipeLayerMask;
	public EnemySettings bodyguardISettings;
	public EnemySettings bodyguardIISettings;

	[Header("State")]
	public float health = 1f;
	public DeathMethod deathMethod;
	public Enemy.Type lastEnemyHitBy;
	/// <summary>
	/// The meter runs from 0 to MaxPower. AddSpecial and SetSpecial clamp it, DoPower subtracts a
	/// power's cost, and Update fills it under the unlimited power cheat.
	/// </summary>
	public float power;
	public PlayerClass playerClass;
	public Class playerClassObj;
	public Gender gender;
	public SkinColour skinColour;
	public byte randomAppearanceIndex;
	/// <summary>
	/// 1 means full. Update refills it at 0.5 per second times the stamina factor, so from empty it
	/// takes 2 seconds at base stamina.
	/// </summary>
	public float kickCooldown = 1f;
	/// <summary>
	/// Refills like kickCooldown but at 0.125 per second, which is 8 seconds from empty at base
	/// stamina.
	/// </summary>
	public float staminaPowerCooldown = 1f;
	public int numKicks;
	public float speedPowerTime;
	public bool raging;
	public float rageIntensity;
	public float rageTime;
	public bool sniping;
	public bool stoneSkin;
	public bool inPowerEffect;
	public bool blocking;
	public bool canRun = true;
	public bool slowMoRun;
	public bool hideArms;
	public bool cantBeHurt;
	public bool inAOEZone;
	public bool hasBodyguard;
	/// <summary>
	/// Seconds since CombatInfluence last zeroed it, counted in scaled time; it starts at 100.
	/// </summary>
	public float timeSinceCombat = 100f;
	public float lastThrowTime = -10f;
	/// <summary>
	/// Falls by 25 per second in Update. ApplyImpactForce keeps the larger of the current and new
	/// force, while the direction is always replaced by the newest.
	/// </summary>
	public float impactForceMagnitude;
	public Vector3 impactForceDirection;
	public int numEnemiesDetected;
	public List<Enemy> nearbyEnemies = new List<Enemy>();
	public NearbyEnemyTrigger nearbyEnemyTrigger;

	[Header("Beneath")]
	public ulong HeldItems0;
	public int healthBoost;
	public int staminaBoost;
	public int speedBoost;
	public float assimilationHealthBoost;
	public int speedUpgrade;
	public int durabilityUpgrade;
	public int ammoUpgrade;
	/// <summary>
	/// 1 plus 0.05 per unlocked damage upgrade level, so 1.00 to 1.15; GetUpgradeStatus sets it.
	/// </summary>
	public float DamageUpgradeMultiplier = 1f;
	/// <summary>
	/// Indexed by (int)LevelEditorDoor.KeyColour, one slot per colour. AddDoorKey fills it together
	/// with doorKeys and bumps keyUpdateCount.
	/// </summary>
	public int[] doorKeyStyle = new int[3];
	public int keyUpdateCount;

	/// <summary>
	/// The zone boosts hold while inTheZoneTime is above 0. EnemyKilled sets it to 10 seconds, and
	/// Update lowers it by scaled deltaTime, unlike the power timers.
	/// </summary>
	public float ZoneDamageBoostMultiplier => inTheZoneTime > 0f ? 1.5f : 1f;
	public float ZoneSpeedBoostMultiplier => inTheZoneTime > 0f ? 1.25f : 1f;

	// Durations in seconds; the power timers run in unscaled time so slow-motion powers last as long.
	private const float BerserkTime = 10f, StoneSkinTime = 15f, SmiteTime = 10f, SpeedTime = 10f, SlowTimeTime = 8f, ChaosTime = 12f, InTheZoneTime = 10f;
	/// <summary>
	/// Refill per second before stamina scaling: a full kick takes 2 seconds, a full stamina power
	/// 8.
	/// </summary>
	private const float KickRefillSpeed = 0.5f, StaminaPowerRefillSpeed = 0.125f;
	/// <summary>
	/// Each health boost or health upgrade level adds 0.1 to the max-health multiplier.
	/// </summary>
	private const float BoostAmount = 0.1f, UpgradeAmount = 0.1f;

	private PTTRFirstPersonController controller;
	private CharacterController characterController;
	private bool dead;
	private bool[] doorKeys = new bool[3];
	private int healthUpgrade;
	private int staminaUpgrade;
	/// <summary>
	/// Look angles are kept here and written out by ApplyLook. Pitch stays within ±85 degrees, and
	/// positive pitch looks down.
	/// </summary>
	private float yaw;
	private float pitch;
	/// <summary>
	/// Seconds left on each effect; 0 or less means off. Update lowers all of these except
	/// inTheZoneTime by unscaled, unpaused time and calls the matching End method when a timer
	/// crosses 0.
	/// </summary>
	private float berserkTime, stoneSkinTime, smiteTime, slowTime, chaosTime, inTheZoneTime;
	private float nextBodyguardTime;
	/// <summary>
	/// hasBodyguard as it was in the previous Update, so UpdateBodyguard can catch the frame the
	/// bodyguard is lost.
	/// </summary>
	private bool hadBodyguard;
	/// <summary>
	/// The last multiplier handed to the HUD bar. -1 never matches a real multiplier, so the first
	/// Update always sends one.
	/// </summary>
	private float barSize = -1f;
	/// <summary>
	/// The last position where the character controller stood on the ground, or the last teleport
	/// target; ResetToMostRecentValidPosition returns here.
	/// </summary>
	private Vector3 lastValidPosition;
	private float nextTransformSendTime;
	/// <summary>
	/// Rises by one for each transform send and wraps from 255 to 0 as a byte.
	/// </summary>
	private byte transformUpdateCounter;
	/// <summary>
	/// A result list reused by every SpatialPartitioning query here. TouchItem and
	/// FindTargetsInFrontOfPlayer both refill it, so its contents hold only until the next query.
	/// </summary>
	private List<Enemy> enemySearch = new List<Enemy>();

	/// <summary>
	/// Gives the class its three powers at tiers 1, 2 and 3, costing 20, 40 and 60.
	/// </summary>
	private static Class NewClass(string name, string ability, float health, float damage, float speed, float attackSpeed, float weaponHealth, PowerType p1, PowerType p2, PowerType p3)
	{
		return new Class(name, ability, health, damage, speed, attackSpeed, weaponHealth, NewPower(p1, 1), NewPower(p2, 2), NewPower(p3, 3));
	}

	/// <summary>
	/// ExplosiveFireball becomes "Explosive Fireball". ShockwaveBig loses Big first and reads
	/// "Shockwave", the same name as its base power.
	/// </summary>
	private static Power NewPower(PowerType type, int tier)
	{
		// The name is the type spelt out, e.g. "Acid Rain", "Restoration Plus".
		string name = System.Text.RegularExpressions.Regex.Replace(type.ToString().Replace("Big", ""), "(?<=[a-z])([A-Z])", " $1");
		// The cost is 20 times the tier, so a tier 3 power needs the full meter of 60.
		return new Power(name, type, PowerTier * tier);
	}

	/// <summary>
	/// Seeds from classes[1] and folds indexes 2 to 10 with Max or Min; index 0 (Default) is never
	/// read.
	/// </summary>
	private static float Range(System.Func<Class, float> value, bool highest)
	{
		float result = value(classes[1]);
		for (int i = 2; i < (int)PlayerClass.NumClasses; i++)
		{
			result = highest ? Mathf.Max(result, value(classes[i])) : Mathf.Min(result, value(classes[i]));
		}
		return result;
	}

	/// <summary>
	/// Registers with EntityManager, then picks the starting class. Beneath and its hub take the
	/// saved class and looks. Elsewhere the first class modifier that is set wins, checked in the
	/// order Brawler, Vanguard, Warlock, Spectre, Corrupted; with none set the class is Default.
	/// SetPlayerClass runs with save false, so Beneath.CurrentClass is not written back.
	/// </summary>
	private void Awake()
	{
		if (!weaponAttack)
		{
			weaponAttack = GetComponent<WeaponAttack>();
		}
		if (!mainCamera)
		{
			mainCamera = GetComponentInChildren<Camera>();
		}
		controller = GetComponent<PTTRFirstPersonController>();
		characterController = GetComponent<CharacterController>();
		EntityManager.SetPlayer(this);

		PlayerClass startClass = PlayerClass.Default;
		if (GameManager.IsBeneath || GameManager.IsBeneathHub)
		{
			startClass = Beneath.CurrentClass;
			gender = Beneath.CurrentGender;
			skinColour = Beneath.CurrentSkinColour;
			randomAppearanceIndex = Beneath.RandomAppearanceIndex;
		}
		else if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.Brawler)) startClass = PlayerClass.Brawler;
		else if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.Vanguard)) startClass = PlayerClass.Vanguard;
		else if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.Warlock)) startClass = PlayerClass.Warlock;
		else if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.Spectre)) startClass = PlayerClass.Spectre;
		else if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.Corrupted)) startClass = PlayerClass.Corrupted;
		SetPlayerClass(startClass, false);
		slowMoRun = LevelModifiers.IsModifierSet(LevelModifiers.Modifier.SlowMoRun);
		// yaw and lastValidPosition start from the spawn pose, so ApplyLook and any reset before
		// the first grounded frame use the spawn pose.
		yaw = transform.eulerAngles.y;
		lastValidPosition = transform.position;
	}

	private void Start()
	{
		// Level set-up (CharacterManager.NewLevel) may have cleared the player after Awake.
		if (CharacterManager.player != this)
		{
			EntityManager.SetPlayer(this);
		}
		// Upgrade levels are read here and change only when GetUpgradeStatus runs again.
		GetUpgradeStatus();
	}

	/// <summary>
	/// Each frame runs, in order: look input, impact decay, cooldown refills, power timers, Beneath
	/// recovery and the bodyguard while alive, the health bar, then the network pose. Cooldowns,
	/// regeneration and impact decay use scaled time. Power timers use the unscaled, unpaused
	/// delta, so slow motion from a power does not stretch its duration.
	/// </summary>
	private void Update()
	{
		float dt = Time.deltaTime;
		float unscaled = TimeScaleManager.UnscaledUnPausedDeltaTime;
		UpdateLook();
		timeSinceCombat += dt;
		if (impactForceMagnitude > 0f)
		{
			// A force of 10 decays to 0 in 0.4 seconds; Max keeps it from going negative.
			impactForceMagnitude = Mathf.Max(0f, impactForceMagnitude - dt * 25f);
		}

		// Each stamina boost or upgrade level adds 15% to both refill rates. Two levels give 1.3,
		// and a kick then refills from empty in 2 / 1.3 ≈ 1.54 seconds.
		float stamina = 1f + 0.15f * (staminaBoost + staminaUpgrade);
		kickCooldown = Mathf.Min(1f, kickCooldown + dt * KickRefillSpeed * stamina);
		staminaPowerCooldown = Mathf.Min(1f, staminaPowerCooldown + dt * StaminaPowerRefillSpeed * stamina);
		if (CheatsManager.UnlimitedPower)
		{
			power = MaxPower;
		}

		// A timer is lowered only while positive, and its End method runs on the frame it reaches
		// 0 or below. End sets the timer to 0, so it fires once.
		if (speedPowerTime > 0f && (speedPowerTime -= unscaled) <= 0f) EndSpeed();
		if (berserkTime > 0f)
		{
			// Rage builds up over the first half second; rageTime marks when it became full.
			if (rageIntensity < 1f && (rageIntensity = Mathf.Min(1f, rageIntensity + unscaled * 2f)) >= 1f) rageTime = Time.unscaledTime;
			if ((berserkTime -= unscaled) <= 0f) EndBerserk();
		}
		if (stoneSkinTime > 0f && (stoneSkinTime -= unscaled) <= 0f) EndStoneSkin();
		if (smiteTime > 0f && (smiteTime -= unscaled) <= 0f) EndSmite();
		if (slowTime > 0f && (slowTime -= unscaled) <= 0f) EndSlowTime();
		if (chaosTime > 0f && (chaosTime -= unscaled) <= 0f) EndChaos();
		// Not clamped: it keeps falling below 0, which the zone multipliers treat as off.
		inTheZoneTime -= dt;
		// Recomputed every frame, so it clears on the frame the last timed effect ends; CanDoPower
		// refuses any power while it is true.
		inPowerEffect = raging || sniping || stoneSkin || speedPowerTime > 0f || slowTime > 0f || chaosTime > 0f;

		if (!dead)
		{
			// Recovery items regenerate health slowly, up to their cap.
			float recoveryMax = HasItem(Beneath.Item.RecoveryII) ? Beneath.Item_RecoveryIIMax : (HasItem(Beneath.Item.RecoveryI) ? Beneath.Item_RecoveryIMax : 0f);
			// Regeneration only fills up to the item's cap, using II's cap when both are held, at
			// Item_RecoveryISpeed per second for either level. Above the cap, health is left
			// alone.
			if (health < recoveryMax)
			{
				health = Mathf.Min(recoveryMax, health + Beneath.Item_RecoveryISpeed * dt);
			}
			if (characterController && characterController.isGrounded)
			{
				// Only grounded positions are saved, so a reset does not put the player back in
				// mid-air.
				lastValidPosition = transform.position;
			}
			UpdateBodyguard();
		}

		float maxHealth = MaxHealthMultiplier();
		// The HUD bar is resized only when the multiplier changes, for example from 1.0 to 1.1
		// after a health boost pickup.
		if (maxHealth != barSize)
		{
			barSize = maxHealth;
			NewHealthHUD hud = NewHealthHUD.Instance;
			if (hud)
			{
				hud.SetBarSize(maxHealth);
			}
		}
		UpdateNetworkTransform();
	}

	// ----- Look and movement -----

	private void UpdateLook()
	{
		// No look input is applied while control is taken away, while dead or paused, in the
		// radial menu, in top-down mode or with the free camera.
		if (!CanControl || dead || GameManager.Paused || GameManager.UsingRadialMenu || CameraManager.TopDownMode || DebugManager.FreeCam)
		{
			return;
		}
		float x = InputSystem.GetAxis(InputSystem.ActionLookLeftRight);
		float y = InputSystem.GetAxis(InputSystem.ActionLookUpDown);
		if (InputSystem.ControllerFocused)
		{
			// Unless linear mode is chosen, stick input is squared with its sign kept: 0.5 turns
			// at a quarter of the speed, while full deflection is unchanged.
			if (!InputSystem.LookSensitivityModeLinear)
			{
				x *= Mathf.Abs(x);
				y *= Mathf.Abs(y);
			}
			// At sensitivity 1, full deflection turns 180 degrees per unscaled second, so slow
			// motion does not slow the view. Mouse input is used as a per-frame delta with no time
			// factor.
			float speed = InputSystem.LookSensitivity * 180f * Time.unscaledDeltaTime;
			x *= speed;
			y *= speed;
		}
		else
		{
			x *= InputSystem.MouseSensitivity;
			y *= InputSystem.MouseSensitivity;
		}
		if (InputSystem.ControlsInverted)
		{
			y = -y;
		}
		if (x != 0f || y != 0f)
		{
			// Yaw builds on the body's current heading, so rotations set from outside are kept.
			// Pitch subtracts y, so upward input lowers pitch and looks up.
			yaw = transform.eulerAngles.y + x;
			pitch = Mathf.Clamp(pitch - y, -85f, 85f);
			ApplyLook();
		}
	}

	/// <summary>
	/// The body turns only about y. Pitch goes to the camera's local rotation, and only while the
	/// camera has a parent, so a camera unparented by SeparateCameraAndHide is left alone.
	/// </summary>
	private void ApplyLook()
	{
		transform.rotation = Quaternion.Euler(0f, yaw, 0f);
		if (mainCamera && mainCamera.transform.parent)
		{
			mainCamera.transform.localRotation = Quaternion.Euler(pitch, 0f, 0f);
		}
	}

	public void SetRotation(Quaternion rotation)
	{
		Vector3 euler = rotation.eulerAngles;
		yaw = euler.y;
		// Euler x arrives in the range 0 to 360. DeltaAngle maps it to -180 to 180 first, so 350
		// becomes -10 instead of clamping to 85.
		pitch = Mathf.Clamp(Mathf.DeltaAngle(0f, euler.x), -85f, 85f);
		ApplyLook();
	}

	public bool IsLookingDown()
	{
		// True more than 40 degrees below level, since positive pitch looks down.
		return pitch > 40f;
	}

	public void CorrectiveTeleport(Vector3 position)
	{
		// The controller would override a position set while it is enabled.
		bool wasEnabled = characterController && characterController.enabled;
		if (characterController) characterController.enabled = false;
		transform.position = position;
		if (characterController) characterController.enabled = wasEnabled;
		if (controller)
		{
			controller.ForcePositionChecksTo(position);
			controller.ResetGravity();
		}
		// A teleport target counts as valid, so a later reset returns to it even before the player
		// lands.
		lastValidPosition = position;
	}

	/// <summary>
	/// A coroutine for the caller to start. It covers the path in 0.5 seconds (t gains 2 per scaled
	/// second), eased with SmoothStep and placed each frame by CorrectiveTeleport. At the end it
	/// sends one reliable teleport of the final position.
	/// </summary>
	public IEnumerator TeleportOverTime(Vector3 position)
	{
		Vector3 start = transform.position;
		for (float t = 0f; t < 1f;)
		{
			t = Mathf.Min(1f, t + Time.deltaTime * 2f);
			CorrectiveTeleport(Vector3.Lerp(start, position, PrideTor.SmoothStep(0f, 1f, t)));
			yield return null;
		}
		SendPositionAsTeleport();
	}

	public void ResetToMostRecentValidPosition()
	{
		impactForceMagnitude = 0f;
		// Clears impact force and lifts the target by 0.1, so the player is placed just above the
		// saved spot.
		CorrectiveTeleport(lastValidPosition + Vector3.up * 0.1f);
	}

	public void ApplyImpactForce(Vector3 direction, float force)
	{
		impactForceDirection = direction;
		impactForceMagnitude = Mathf.Max(impactForceMagnitude, force);
	}

	public void ApplyImpulseForce(Vector3 force)
	{
		if (controller) controller.ApplyImpulseForce(force);
	}

	public bool IsJumping()
	{
		return controller && controller.IsJumping();
	}

	public Vector3 GetFeetPosition()
	{
		// The same point as GetTargetPosition, 1 below the transform.
		return GetTargetPosition();
	}

	public void DisableCharacterController(bool stopMovement)
	{
		// With stopMovement false, the movement controller keeps running while the collider is
		// off.
		if (characterController) characterController.enabled = false;
		if (controller && stopMovement) controller.enabled = false;
	}

	public void EnableCharacterController()
	{
		if (characterController) characterController.enabled = true;
		if (controller) controller.enabled = true;
	}

	public void Dash(bool wraith)
	{
		StartCoroutine(DashRoutine(wraith));
	}

	private IEnumerator DashRoutine(bool wraith)
	{
		// The Wraith uses its own dash weapon. Without weaponAttack there is no dash weapon, and
		// only the movement and messages run.
		ArmsWeapon dashWeapon = weaponAttack ? (wraith ? weaponAttack.dashWeaponWraith : weaponAttack.dashWeapon) : null;
		if (dashWeapon) dashWeapon.StartAttacking();
		SendAction(NetPlayerModel.Action_Dash);
		// The dash moves along the input (or facing) through the controller, so walls stop it.
		const float duration = 0.2f;
		float distance = wraith ? 9f : 6f;
		// Each frame feeds the controller its share of the distance over 0.2 scaled seconds. At 60
		// fps that is 12 frames of 0.5, making the 6 units (9 for the Wraith).
		for (float t = 0f; t < duration; t += Time.deltaTime)
		{
			if (controller) controller.inputTeleportDistance = distance * Time.deltaTime / duration;
			yield return null;
		}
		if (dashWeapon) dashWeapon.StopAttacking();
		SendAction(NetPlayerModel.Action_DashEnd);
	}

	// ----- Camera -----

	public void RemovePhysicsFromCamera()
	{
		if (!mainCamera) return;
		Rigidbody body = mainCamera.GetComponent<Rigidbody>();
		if (body) Destroy(body);
		Collider cameraCollider = mainCamera.GetComponent<Collider>();
		if (cameraCollider) Destroy(cameraCollider);
	}

	public void SeparateCameraAndHide()
	{
		// Unparents while keeping the world pose, which also stops ApplyLook from turning the
		// camera.
		if (mainCamera) mainCamera.transform.SetParent(null, true);
		if (weaponAttack)
		{
			weaponAttack.SetArmVisibility(false);
			weaponAttack.SetLegVisibility(false);
		}
		HideThirdPersonModel();
	}

	public void HideThirdPersonModel()
	{
		if (thirdPersonModel) thirdPersonModel.Hide();
	}

	public void BlackScreen()
	{
		FadeScreen.SnapToValue(1f);
		// Holding the target at 1 keeps the screen black after the snap.
		FadeScreen.CrossFadeTarget = 1f;
	}

	// ----- Health, damage and death -----

	// Boosts, upgrades and assimilation widen the health bar; health itself stays 0..1.
	private float MaxHealthMultiplier()
	{
		// For a Warlock (0.85) with two health boosts and one health upgrade: 0.85 + 0.2 + 0.1 =
		// 1.15.
		return playerClassObj.healthMultiplier + BoostAmount * healthBoost + UpgradeAmount * healthUpgrade + assimilationHealthBoost;
	}

	/// <summary>
	/// Incoming damage is in base-health units and is divided by the bar size, so health stays
	/// between 0 and 1: 0.3 damage at a multiplier of 1.5 takes 0.2. Stone skin keeps 20%. One-hit
	/// kills are applied last and raise the damage to at least current health, so they kill
	/// whatever the earlier factors did.
	/// </summary>
	private float ScaleIncomingDamage(float damage)
	{
		damage /= MaxHealthMultiplier();
		if (CheatsManager.WeakPlayer) damage *= 2f;
		if (stoneSkin) damage *= 0.2f;
		if (CheatsManager.OneHitKills || LevelModifiers.IsModifierSet(LevelModifiers.Modifier.OneHitKills)) damage = Mathf.Max(damage, health);
		return damage;
	}

	/// <summary>
	/// Returns true when the damage is passed to LoseHealth, which may still ignore it. Returns
	/// false when the player is dead, out of reach, behind the attacker, or blocks the hit in full.
	/// </summary>
	public bool GetPunched(Transform attacker, float damage, float blockModifier, float attackRange, WeaponBase weapon, Vector3 direction, byte checkMask, float impactForce, Enemy enemy)
	{
		if (dead || attacker == null)
		{
			return false;
		}
		// Mask bit 0: the attack must still reach; bit 1: it can be blocked; bit 2: the player must be in
		// front of the attacker. Melee sends all bits, shots and charges none.
		Vector3 toPlayer = transform.position - attacker.position;
		// Reach and facing are tested on the horizontal plane only.
		toPlayer.y = 0f;
		// Reach allows 0.5 of slack: with attackRange 2, a player 2.4 away is hit and one 2.6 away
		// is not. The facing test rejects players behind the attacker.
		if (((checkMask & 1) != 0 && toPlayer.magnitude > attackRange + 0.5f) || ((checkMask & 4) != 0 && Vector3.Dot(attacker.forward, toPlayer) < 0f))
		{
			return false;
		}
		// The direction falls back from the given one to attacker-to-player, then to the player's
		// back, so it is never zero. angleFromFront is 0 for a hit from straight ahead.
		Vector3 hitDirection = direction.sqrMagnitude > 0f ? direction : toPlayer;
		hitDirection.y = 0f;
		hitDirection = hitDirection.sqrMagnitude > 0f ? hitDirection.normalized : -transform.forward;
		float angleFromFront = Vector3.Angle(transform.forward, -hitDirection);
		if (enemy)
		{
			lastEnemyHitBy = enemy.thisEnemyType;
		}
		CombatInfluence();

		// Blocking needs a blockable hit that arrives within 90 degrees of the front.
		if ((checkMask & 2) != 0 && blocking && angleFromFront < 90f && weaponAttack)
		{
			// The shield takes the block when one is held, else the current weapon. With neither,
			// blocker is null and only the damage cut applies.
			WeaponBase blocker = weaponAttack.currentShield ? weaponAttack.currentShield : (WeaponBase)weaponAttack.currentWeapon;
			// A shield blocks 100%, a weapon 75% and bare hands 50%, times blockModifier and the
			// Deflector factor. A weapon at modifier 0.8 blocks 60% and lets 40% through. Clamp01
			// keeps the result between none and all.
			float blockAmount = weaponAttack.currentShield ? 1f : (weaponAttack.currentWeapon ? 0.75f : 0.5f);
			if (HasItem(Beneath.Item.Deflector)) blockAmount *= Beneath.Item_DeflectorBlockMultiplier;
			damage *= Mathf.Clamp01(1f - blockAmount * blockModifier);
			impactForce *= 0.5f;
			if (blocker)
			{
				blocker.PlayBlockSound();
				// Blocking costs the blocker durability; CheckForBreak runs only when DamageWeapon
				// returns true.
				if (blocker.DamageWeapon(blocker.weaponDamageAmountOnBlock, wasBlocking: true))
				{
					blocker.CheckForBreak(hitDirection);
				}
			}
			// A full block, such as a shield at modifier 1, only pushes the player back at half
			// force and returns false.
			if (damage <= 0f)
			{
				ApplyImpactForce(hitDirection, impactForce);
				return false;
			}
		}
		// Back items cut hits that arrive more than Item_WoodenBackAngle from the front; steel
		// takes priority over wooden.
		if (angleFromFront > Beneath.Item_WoodenBackAngle)
		{
			if (HasItem(Beneath.Item.SteelBack)) damage *= Beneath.Item_SteelBackAmount;
			else if (HasItem(Beneath.Item.WoodenBack)) damage *= Beneath.Item_WoodenBackAmount;
		}
		if (enemy && !enemy.isDead)
		{
			// Thorny skin always reflects damage, times its amount; Retribution reflects at its
			// chance when thorny skin is not held. Both reflect the damage left after blocking and
			// back items, before bar scaling.
			if (HasItem(Beneath.Item.ThornySkin) || (HasItem(Beneath.Item.Retribution) && Random.value < Beneath.Item_RetributionChance))
			{
				enemy.Damage(damage * (HasItem(Beneath.Item.ThornySkin) ? Beneath.Item_ThornySkinAmount : 1f), enemy.transform.position, Vector3.zero, -hitDirection, this);
			}
			// Spring II takes priority over I. The enemy is knocked away from the player by 10
			// times the amount.
			float spring = HasItem(Beneath.Item.SpringofRetaliationII) ? Beneath.Item_SpringOfRetaliationIIAmount : (HasItem(Beneath.Item.SpringofRetaliationI) ? Beneath.Item_SpringOfRetaliationIAmount : 0f);
			if (spring > 0f)
			{
				enemy.Knockback(-hitDirection * (10f * spring));
			}
		}
		// Set before the damage, so a killing blow here records an enemy as the cause.
		deathMethod = DeathMethod.Enemy;
		ApplyImpactForce(hitDirection, impactForce);
		LoseHealth(ScaleIncomingDamage(damage));
		return true;
	}

	public void SubtractHealth(float amount)
	{
		// The amount is a raw fraction of the bar, not divided by the multiplier the way
		// GetPunched and FallDamage divide it.
		LoseHealth(amount);
	}

	public void FallDamage(float airTime)
	{
		// Beneath only. The first 1.2 seconds of air are free, then 0.5 base health per second: 2
		// seconds in the air costs 0.4 before bar scaling.
		if (GameManager.IsBeneath && airTime > 1.2f)
		{
			LoseHealth(ScaleIncomingDamage((airTime - 1.2f) * 0.5f));
		}
	}

	public void FireDamage()
	{
		// Only marks combat and blurs the view; no health is taken here.
		CombatInfluence();
		CameraEffects.VignetteBlur(0.5f, 0.5f, 0.3f);
	}

	private void LoseHealth(float amount)
	{
		// Ignores zero or negative amounts, and all damage while dead, unhurtable or invincible.
		if (dead || amount <= 0f || cantBeHurt || CheatsManager.Invincibility)
		{
			return;
		}
		if (NetworkManager.IsMultiplayer)
		{
			// Sends the hurt sound with the amount as an integer from 0 to 100000, so 0.25 becomes
			// 25000.
			NetPlayerManager.Instance.SendPlayerActionWithData(NetPlayerModel.Action_HurtSound, (uint)(Mathf.Clamp01(amount) * 100000f));
		}
		SetHealth(health - amount);
	}

	public void AddHealth(float amount)
	{
		// Negative amounts go through LoseHealth with its guards. Healing caps at 1 and never
		// revives a dead player.
		if (amount < 0f)
		{
			LoseHealth(-amount);
		}
		else if (!dead)
		{
			SetHealth(Mathf.Min(1f, health + amount));
		}
	}

	/// <summary>
	/// Every health change ends here. The value is clamped to 0 to 1 and, unless sync is false,
	/// sent as health × 100000. Reaching 0 calls Die once. A value above 0 while dead is the only
	/// revival path, and it restores the arms unless in a non-combat zone or hidden.
	/// </summary>
	public void SetHealth(float value, bool sync = true)
	{
		health = Mathf.Clamp01(value);
		if (sync && NetworkManager.IsMultiplayer)
		{
			NetPlayerManager.Instance.SendPlayerActionWithData(NetPlayerModel.Action_Damage, (uint)(health * 100000f));
		}
		if (health <= 0f && !dead)
		{
			Die();
		}
		else if (health > 0f && dead)
		{
			dead = false;
			GameManager.IsDead = false;
			deathMethod = DeathMethod.Enemy;
			if (weaponAttack) weaponAttack.SetArmVisibility(!GameManager.InNonCombatZone && !hideArms);
		}
	}

	private void Die()
	{
		dead = true;
		GameManager.IsDead = true;
		// Powers end before the weapons drop, so each effect shuts off through its own End method.
		// In Beneath, BeneathDeathRoutine then shows the death screen.
		StopPowers();
		if (weaponAttack)
		{
			weaponAttack.StopAttacking();
			DropAllWeaponsAndShields();
			weaponAttack.SetArmVisibility(false);
		}
		if (GameManager.IsBeneath || GameManager.IsBeneathHub)
		{
			StartCoroutine(BeneathDeathRoutine());
		}
	}

	// The death method is read after a pause, since some hazards set it just after the killing blow.
	private IEnumerator BeneathDeathRoutine()
	{
		yield return new WaitForSecondsRealtime(2f);
		// After the 2-second pause it waits until every player is dead. A revival in the meantime
		// ends the wait, and no screen is shown.
		while (dead && !GameManager.AllDead)
		{
			yield return null;
		}
		if (dead && BeneathDeathUI.Instance)
		{
			BeneathDeathUI.Display();
		}
	}

	public bool IsDead()
	{
		return dead;
	}

	public void CombatInfluence()
	{
		timeSinceCombat = 0f;
	}

	public float HitEnemy(Enemy enemy, float amount)
	{
		CombatInfluence();
		float critChance = HasItem(Beneath.Item.CriticalStrikeII) ? Beneath.Item_CriticalStrikeIIChance : (HasItem(Beneath.Item.CriticalStrikeI) ? Beneath.Item_CriticalStrikeIChance : 0f);
		// A critical hit doubles the amount. Level II's chance takes priority over I, and with
		// neither item there is no critical chance.
		return Random.value < critChance ? amount * 2f : amount;
	}

	public void PlayerHitItemEvaluation(Enemy enemy)
	{
		// Without any items there is nothing to do, so the common case returns before any roll.
		if (!enemy || enemy.isDead || HeldItems0 == 0)
		{
			return;
		}
		// Touch items are tried as shock, then fire, then poison, and the first that triggers
		// stops the rest, so one hit brings at most one effect.
		if (TouchItem(enemy, Beneath.Item.ShockingTouchI, Beneath.Item.ShockingTouchII, Beneath.Item_ShockingTouchIChance, Beneath.Item_ShockingTouchIIRange, 0)) return;
		if (TouchItem(enemy, Beneath.Item.FlamingTouchI, Beneath.Item.FlamingTouchII, Beneath.Item_FlamingTouchIChance, Beneath.Item_FlamingTouchIIRange, 1)) return;
		TouchItem(enemy, Beneath.Item.PoisonTouchI, Beneath.Item.PoisonTouchII, Beneath.Item_PoisonTouchIChance, Beneath.Item_PoisonTouchIIRange, 2);
	}

	// Level I affects the enemy hit, level II every enemy within range of it.
	private bool TouchItem(Enemy enemy, Beneath.Item itemI, Beneath.Item itemII, float chance, float range, int effect)
	{
		bool two = HasItem(itemII);
		if ((!two && !HasItem(itemI)) || Random.value >= chance)
		{
			return false;
		}
		int count = 1;
		if (two)
		{
			// Level II hits every enemy SpatialPartitioning finds within range of the struck one;
			// the count it returns bounds the reused list.
			count = SpatialPartitioning.GetEnemies(enemy.transform.position, range, ref enemySearch);
		}
		for (int i = 0; i < count; i++)
		{
			Enemy target = two ? enemySearch[i] : enemy;
			// Dead enemies and enemies that like the player are skipped.
			if (!target || target.isDead || target.LikesPlayer()) continue;
			if (effect == 0) target.Shock(two ? Beneath.Item_ShockingTouchIIShockTime : Beneath.Item_ShockingTouchIShockTime);
			else if (effect == 1) target.SetOnFire();
			else target.SetPoisoned();
		}
		return true;
	}

	public void EnemyKilled(Enemy enemy)
	{
		if (dead || !enemy)
		{
			return;
		}
		if (HasItem(Beneath.Item.Rejuvenate) && Random.value < Beneath.Item_RejuvenateChance)
		{
			EntityManager.CreateHealFromDeath(enemy.transform.position, Quaternion.identity);
			// Rejuvenate's heal is a raw 0.25 of the bar, not scaled by the multiplier.
			AddHealth(0.25f);
		}
		if (HasItem(Beneath.Item.InTheZone) && Random.value < Beneath.Item_InTheZoneChance)
		{
			EntityManager.CreateInTheZone(GetTargetPosition(), transform.rotation);
			inTheZoneTime = InTheZoneTime;
		}
	}

	// ----- Power meter and class powers -----

	public void AddSpecial(float amount, bool fromKill)
	{
		if (dead) return;
		// A kill worth 10 gives 15 with PowerHungry; the total is clamped to 0 to 60.
		if (fromKill && HasItem(Beneath.Item.PowerHungry)) amount *= 1.5f;
		power = Mathf.Clamp(power + amount, 0f, MaxPower);
	}

	public void SetSpecial(float value)
	{
		power = Mathf.Clamp(value, 0f, MaxPower);
	}

	public bool CanDoPower(int index)
	{
		// With 40 in the meter, powers 0 and 1 (20 and 40) are allowed and power 2 (60) is not.
		return !dead && !inPowerEffect && index >= 0 && index < playerClassObj.powers.Length && power >= playerClassObj.powers[index].powerRequirement;
	}

	public bool CanDoPower1() { return CanDoPower(0); }
	public bool CanDoPower2() { return CanDoPower(1); }
	public bool CanDoPower3() { return CanDoPower(2); }

	public void Power1()
	{
		if (DoPower(0) && weaponAttack) weaponAttack.Power1Animation(playerClass);
	}

	public void Power2()
	{
		if (DoPower(1) && weaponAttack) weaponAttack.Power2Animation(playerClass);
	}

	public void Power3()
	{
		if (DoPower(2) && weaponAttack) weaponAttack.Power3Animation(playerClass);
	}

	/// <summary>
	/// Returns whether the power went off; Power1 to Power3 play their animation only then. The
	/// cost is charged before the effect runs.
	/// </summary>
	private bool DoPower(int index)
	{
		if (!CanDoPower(index))
		{
			return false;
		}
		Power used = playerClassObj.powers[index];
		// Classes from Mauler up are the upgrades and use stronger forms of the powers they share
		// with their base.
		bool upgraded = playerClass >= PlayerClass.Mauler;
		if (!CheatsManager.UnlimitedPower)
		{
			// The unlimited power cheat skips the charge.
			power = Mathf.Max(0f, power - used.powerUsage);
		}
		CombatInfluence();
		Vector3 feet = GetTargetPosition();
		NewPowerHUD hud = NewPowerHUD.Instance;
		switch (used.powerType)
		{
		case PowerType.Shockwave:
		case PowerType.ShockwaveBig:
			if (used.powerType == PowerType.ShockwaveBig) EntityManager.CreateShockwaveEffectBig(transform.position, transform.rotation);
			else EntityManager.CreateShockwaveEffect(transform.position, transform.rotation);
			JALVIRIOSoundManager.PlayOneShot("PowerShockWaveWoosh", transform.position, transform);
			SendAction(NetPlayerModel.Action_Shockwave);
			break;
		case PowerType.Berserk:
			raging = true;
			rageIntensity = 0f;
			berserkTime = BerserkTime;
			if (weaponAttack)
			{
				weaponAttack.DropOrStoreWeapon(onlyStoreIfNoneStored: true);
				weaponAttack.DropShield();
			}
			JALVIRIOSoundManager.PlayOneShot("PowerBerserkStart", transform.position, transform);
			JALVIRIOSoundManager.StartPowerBerserkSnapshot();
			SetSlowMotion(0.2f);
			SendAction(NetPlayerModel.Action_Berserk);
			break;
		case PowerType.Smite:
			sniping = true;
			smiteTime = SmiteTime;
			if (weaponAttack) weaponAttack.StartSniping();
			JALVIRIOSoundManager.PlayOneShot("PowerSmiteStart", transform.position, transform);
			JALVIRIOSoundManager.StartPowerSmiteSnapshot();
			SetSlowMotion(0.1f);
			SendAction(NetPlayerModel.Action_Smite);
			break;
		case PowerType.StoneSkin:
			stoneSkin = true;
			stoneSkinTime = StoneSkinTime;
			if (weaponAttack) weaponAttack.ShowStoneSkinRenderers();
			JALVIRIOSoundManager.PlayOneShot("PowerStoneSkin", transform.position, transform);
			SendAction(NetPlayerModel.Action_StoneSkin);
			SendAction(NetPlayerModel.Action_StoneSkinEffectStart);
			break;
		case PowerType.Seeker:
			// Seeker and light blast set no timed flag, so they mark their HUD slot themselves.
			if (hud) hud.SetPowerActive(index, true);
			if (upgraded) weaponAttack.SorcererSeeker();
			else weaponAttack.WarlockSeeker();
			break;
		case PowerType.ExplosiveFireball:
			weaponAttack.BigFireball(upgraded);
			break;
		case PowerType.Chaos:
			// The upgraded class's chaos lasts 18 seconds instead of 12.
			chaosTime = upgraded ? ChaosTime * 1.5f : ChaosTime;
			CharacterManager.StartChaos(chaosTime);
			JALVIRIOSoundManager.PlayOneShot("PowerChaosStart", transform.position, transform);
			JALVIRIOSoundManager.StartPowerChaosSnapshot();
			SendAction(NetPlayerModel.Action_Chaos);
			break;
		case PowerType.AcidRain:
		case PowerType.AcidRainBig:
			// The rain lands where the view first meets static geometry within 12 units, or else
			// 12 units ahead of the eye.
			Vector3 rainPoint = PointInFront(12f);
			if (used.powerType == PowerType.AcidRainBig) EntityManager.CreateAcidRainBig(rainPoint, Quaternion.identity);
			else EntityManager.CreateAcidRain(rainPoint, Quaternion.identity);
			SendAction(NetPlayerModel.Action_AcidRain);
			break;
		case PowerType.Entangle:
		case PowerType.EntangleBig:
			if (used.powerType == PowerType.EntangleBig) EntityManager.CreateAOEEntangleBig(feet, Quaternion.identity);
			else EntityManager.CreateAOEEntangle(feet, Quaternion.identity);
			SendAction(NetPlayerModel.Action_Entangle);
			break;
		case PowerType.RaiseDead:
		case PowerType.RaiseDeadBig:
			bool big = used.powerType == PowerType.RaiseDeadBig;
			// Single player and host raise at once. A client's request carries the big flag in
			// byte 0, then the feet position, which ClientRaiseDead reads back.
			if (NetworkManager.IsSinglePlayerOrHost)
			{
				RaiseDeadAt(feet, big);
			}
			else
			{
				// Only the host owns enemies, so a client asks it to raise them (message 30).
				NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Host, null, PTTRNet.PosByteArray(big ? (byte)1 : (byte)0, feet, PTTRNet.MessageTypeClientResurrect), PTTRNet.MessageTypeClientResurrect);
			}
			SendAction(NetPlayerModel.Action_RaiseDead);
			break;
		case PowerType.Speed:
			speedPowerTime = SpeedTime;
			JALVIRIOSoundManager.PlayOneShot("PowerSpeedStart", transform.position, transform);
			JALVIRIOSoundManager.StartPowerSpeedSnapshot();
			if (CameraEffects.Instance) CameraEffects.Instance.SmoothSetSpeedEffectAmount(1f);
			SendAction(NetPlayerModel.Action_Speed);
			break;
		case PowerType.SlowTime:
			slowTime = SlowTimeTime;
			EnemyManager.EnemySlowTime = true;
			SetSlowMotion(0.4f);
			SendAction(NetPlayerModel.Action_SlowTime);
			break;
		case PowerType.DamageTeleport:
			// With no target in front, the charged cost is added back and false is returned, so no
			// animation plays.
			if (!DamageTeleport(upgraded))
			{
				power += CheatsManager.UnlimitedPower ? 0f : used.powerUsage;
				return false;
			}
			SendAction(NetPlayerModel.Action_DamageTeleport);
			break;
		case PowerType.LightBlast:
		case PowerType.LightBlastBig:
			if (hud) hud.SetPowerActive(index, true);
			weaponAttack.LightBlast(used.powerType == PowerType.LightBlastBig);
			break;
		case PowerType.Restoration:
		case PowerType.RestorationPlus:
			bool plus = used.powerType == PowerType.RestorationPlus;
			if (plus) EntityManager.CreateHealAOEPlus(feet, Quaternion.identity);
			else EntityManager.CreateHealAOE(feet, Quaternion.identity);
			JALVIRIOSoundManager.PlayOneShot(plus ? "PowerRestorationPlusStart" : "PowerRestorationStart", transform.position, transform);
			SendAction(NetPlayerModel.Action_AOEHeal);
			break;
		}
		// Recomputed now, so a new timed effect blocks further powers this frame instead of from
		// the next Update.
		inPowerEffect = raging || sniping || stoneSkin || speedPowerTime > 0f || slowTime > 0f || chaosTime > 0f;
		if (hud && inPowerEffect)
		{
			hud.SetPowerActive(index, true);
		}
		return true;
	}

	private Vector3 PointInFront(float range)
	{
		Transform eye = mainCamera ? mainCamera.transform : transform;
		if (Physics.Raycast(eye.position, eye.forward, out RaycastHit hit, range, LayerManager.StaticDefaultMask))
		{
			return hit.point;
		}
		return eye.position + eye.forward * range;
	}

	private bool DamageTeleport(bool wraith)
	{
		// Takes the single best-aimed enemy within 20 units that is in sight.
		Enemy[] targets = FindTargetsInFrontOfPlayer(1, 20f, out int count, true, true);
		if (count == 0)
		{
			return false;
		}
		Enemy enemy = targets[0];
		Vector3 start = transform.position;
		Vector3 enemyPosition = enemy.GetTargetPosition();
		Vector3 away = start - enemyPosition;
		away.y = 0f;
		// Lands 1.5 units from the enemy on the player's side horizontally, and 1 up. From 10
		// units away along x, the player ends 1.5 short of the enemy.
		Vector3 end = enemyPosition + away.normalized * 1.5f + Vector3.up;
		// The end point travels to the effect in the quaternion's x, y and z, with w set to 0.
		Quaternion packedTarget = new Quaternion(end.x, end.y, end.z, 0f);
		if (wraith) EntityManager.CreateDamageTeleportWraith(start, packedTarget);
		else EntityManager.CreateDamageTeleport(start, packedTarget);
		CorrectiveTeleport(end);
		SendPositionAsTeleport();
		// Hits for 2, or 3 for the Wraith, pushing the enemy away from where the player came from.
		enemy.Damage(wraith ? 3f : 2f, enemy.transform.position, Vector3.zero, -away.normalized * 10f, this);
		EntityManager.CreateDamageTeleportExplosion(enemyPosition, Quaternion.identity);
		return true;
	}

	private void RaiseDeadAt(Vector3 position, bool big)
	{
		CharacterManager.ResurrectEnemies(1f, position, big ? 20f : 15f, big ? 8 : 5);
		if (big) EntityManager.CreateRessurectEffectBig(position, Quaternion.identity);
		else EntityManager.CreateRessurectEffect(position, Quaternion.identity);
	}

	public void ClientRaiseDead(byte[] message, int length)
	{
		// Runs only in single player or on the host. Byte 0 is the big flag and bytes 1 to 6 are
		// the compressed position, so at least 7 bytes are needed.
		if (NetworkManager.IsSinglePlayerOrHost && length >= 7)
		{
			RaiseDeadAt(JALVIRIOCompression.DecompressVector3From6Bytes(message, 1), message[0] == 1);
		}
	}

	// Slow motion powers slow the world only in single player, and never with the NoSlowMo modifier.
	private static void SetSlowMotion(float timeScale)
	{
		if (!NetworkManager.IsMultiplayer && !LevelModifiers.IsModifierSet(LevelModifiers.Modifier.NoSlowMo))
		{
			TimeScaleManager.SetTimeScale(timeScale);
		}
	}

	private void PowerEnded()
	{
		// Clears every HUD slot, then falls back to whichever slow effect is still on: berserk 0.2
		// first, then smite 0.1, then slow time 0.4, else 1. Ending speed during berserk therefore
		// keeps 0.2.
		NewPowerHUD hud = NewPowerHUD.Instance;
		if (hud)
		{
			for (int i = 0; i < playerClassObj.powers.Length; i++) hud.SetPowerActive(i, false);
		}
		SetSlowMotion(raging ? 0.2f : (sniping ? 0.1f : (slowTime > 0f ? 0.4f : 1f)));
	}

	private void EndBerserk()
	{
		berserkTime = 0f;
		rageIntensity = 0f;
		raging = false;
		if (weaponAttack) weaponAttack.HideGlowRenderers();
		JALVIRIOSoundManager.StopPowerBerserkSnapshot();
		SendAction(NetPlayerModel.Action_BerserkEnd);
		PowerEnded();
	}

	private void EndSmite()
	{
		smiteTime = 0f;
		sniping = false;
		if (weaponAttack) weaponAttack.StopSniping();
		JALVIRIOSoundManager.StopPowerSmiteSnapshot();
		SendAction(NetPlayerModel.Action_SmiteEnd);
		PowerEnded();
	}

	private void EndStoneSkin()
	{
		stoneSkinTime = 0f;
		stoneSkin = false;
		if (weaponAttack) weaponAttack.HideStoneSkinRenderers();
		SendAction(NetPlayerModel.Action_StoneSkinEffectEnd);
		PowerEnded();
	}

	private void EndSpeed()
	{
		speedPowerTime = 0f;
		JALVIRIOSoundManager.StopPowerSpeedSnapshot();
		if (CameraEffects.Instance) CameraEffects.Instance.SmoothSetSpeedEffectAmount(0f);
		SendAction(NetPlayerModel.Action_SpeedEnd1);
		SendAction(NetPlayerModel.Action_SpeedEnd2);
		PowerEnded();
	}

	private void EndSlowTime()
	{
		slowTime = 0f;
		EnemyManager.EnemySlowTime = false;
		SendAction(NetPlayerModel.Action_SlowTimeEnd);
		PowerEnded();
	}

	private void EndChaos()
	{
		chaosTime = 0f;
		CharacterManager.EndChaos();
		JALVIRIOSoundManager.StopPowerChaosSnapshot();
		SendAction(NetPlayerModel.Action_ChaosStop);
		PowerEnded();
	}

	public void StopPowers()
	{
		// Each running effect ends through its own End method, so its sound, messages and HUD
		// reset run just as they do on timeout.
		if (raging) EndBerserk();
		if (sniping) EndSmite();
		if (stoneSkin) EndStoneSkin();
		if (speedPowerTime > 0f) EndSpeed();
		if (slowTime > 0f) EndSlowTime();
		if (chaosTime > 0f) EndChaos();
		inPowerEffect = false;
	}

	public void StopAllPowerSounds()
	{
		// Stops every power sound snapshot whether or not it is running, including the shockwave
		// one, which no End method here stops.
		JALVIRIOSoundManager.StopPowerChaosSnapshot();
		JALVIRIOSoundManager.StopPowerSpeedSnapshot();
		JALVIRIOSoundManager.StopPowerBerserkSnapshot();
		JALVIRIOSoundManager.StopPowerSmiteSnapshot();
		JALVIRIOSoundManager.StopPowerShockwaveSnapshot();
	}

	public Enemy[] FindTargetsInFrontOfPlayer(int maxTargets, float range, out int count, bool lineOfSight, bool sortByAim)
	{
		// Enemies are gathered around the body but judged from the eye. They must be alive, not
		// friendly, with their shoot point within range and within 60 degrees of the view, and,
		// when asked, with no static geometry in between.
		Transform eye = mainCamera ? mainCamera.transform : transform;
		Vector3 origin = eye.position;
		int found = SpatialPartitioning.GetEnemies(transform.position, range, ref enemySearch);
		List<KeyValuePair<float, Enemy>> candidates = new List<KeyValuePair<float, Enemy>>();
		for (int i = 0; i < found; i++)
		{
			Enemy enemy = enemySearch[i];
			if (!enemy || enemy.IsDeadOrWillDie() || enemy.LikesPlayer()) continue;
			Vector3 aimPoint = enemy.GetTargetShootPosition();
			Vector3 toEnemy = aimPoint - origin;
			float distance = toEnemy.magnitude;
			// In front means within 60 degrees of where the player looks.
			float dot = distance > 0.01f ? Vector3.Dot(eye.forward, toEnemy / distance) : 1f;
			if (distance > range || dot < 0.5f) continue;
			// Any static hit between the eye and the shoot point hides the enemy; the 0.01
			// distance floor avoids dividing by zero.
			if (lineOfSight && Physics.Raycast(origin, toEnemy / Mathf.Max(distance, 0.01f), distance, LayerManager.StaticDefaultMask)) continue;
			// With sortByAim the key is -dot, so the most centred enemy comes first: dot 0.99 (key
			// -0.99) sorts before 0.8. Otherwise the nearest comes first.
			candidates.Add(new KeyValuePair<float, Enemy>(sortByAim ? -dot : distance, enemy));
		}
		candidates.Sort((a, b) => a.Key.CompareTo(b.Key));
		// count is capped by maxTargets. With no candidates it is 0, and the array still has one
		// null slot.
		count = Mathf.Min(maxTargets, candidates.Count);
		// Seekers cycle through the array, so it holds exactly the targets, or one empty slot (fly straight).
		Enemy[] targets = new Enemy[Mathf.Max(1, count)];
		for (int i = 0; i < count; i++)
		{
			targets[i] = candidates[i].Value;
		}
		return targets;
	}

	// ----- Weapons -----

	public Weapon CurrentWeapon() { return weaponAttack ? weaponAttack.currentWeapon : null; }
	public Shield CurrentShield() { return weaponAttack ? weaponAttack.currentShield : null; }
	public Weapon StoredWeapon() { return weaponAttack ? weaponAttack.storedWeapon : null; }
	public bool HasWeapon() { return CurrentWeapon() != null; }
	public bool HasStoredWeapon() { return StoredWeapon() != null; }
	public bool HasHeldWeapons() { return HasWeapon() || HasStoredWeapon() || CurrentShield() != null; }
	public float ThrowCharge() { return weaponAttack ? weaponAttack.throwCharge : 0f; }

	public Sprite GetStoredWeaponSprite()
	{
		return HasStoredWeapon() ? StoredWeapon().spriteIcon : null;
	}

	public bool HeldWeaponsAreEnchanted()
	{
		// False with nothing held; otherwise every held weapon and shield must be enchanted.
		return HasHeldWeapons() && (!HasWeapon() || CurrentWeapon().enchantedWeapon) && (!HasStoredWeapon() || StoredWeapon().enchantedWeapon) && (CurrentShield() == null || CurrentShield().enchantedWeapon);
	}

	public void EnchantHeldWeapons()
	{
		// Each held item is enchanted once per call; the sound and message go out even with
		// nothing held.
		if (HasWeapon()) EntityManager.EnchantWeapon(CurrentWeapon());
		if (HasStoredWeapon()) EntityManager.EnchantWeapon(StoredWeapon());
		if (CurrentShield() != null) EntityManager.EnchantWeapon(CurrentShield());
		JALVIRIOSoundManager.PlayOneShot("PowerEnchantWeapon", transform.position, transform);
		SendAction(NetPlayerModel.Action_EnchantWeapon);
	}

	public void DropWeapon(bool takeTempOwnership)
	{
		if (weaponAttack) weaponAttack.DropWeapon(takeTempOwnership);
	}

	public void DropShield(bool takeTempOwnership)
	{
		if (weaponAttack) weaponAttack.DropShield(takeTempOwnership);
	}

	public void DropAllWeaponsAndShields()
	{
		if (!weaponAttack) return;
		weaponAttack.DropWeapon();
		weaponAttack.DropStoredWeapon();
		weaponAttack.DropShield();
	}

	// ----- Class, items, boosts, upgrades, keys -----

	public void SetPlayerClass(PlayerClass newClass, bool save)
	{
		// Out-of-range values such as NotAssigned or NumClasses fall back to Default, so classes
		// is never indexed outside 0 to 10.
		if (newClass < PlayerClass.Default || newClass >= PlayerClass.NumClasses)
		{
			newClass = PlayerClass.Default;
		}
		playerClass = newClass;
		playerClassObj = classes[(int)newClass];
		if (save)
		{
			Beneath.CurrentClass = newClass;
		}
		if (NetworkManager.IsMultiplayer && NetPlayerManager.Instance)
		{
			// Other players get the class, looks and current health on each class change.
			NetPlayerManager.Instance.SendPlayerBeneathSync((ushort)playerClass, (byte)gender, (byte)skinColour, randomAppearanceIndex, health);
		}
	}

	public bool HasItem(Beneath.Item item)
	{
		return (HeldItems0 & (1UL << (int)item)) != 0;
	}

	public void AddItem(Beneath.Item item)
	{
		HeldItems0 |= 1UL << (int)item;
		ItemsChanged();
	}

	public void AddItemFromInfo(BeneathItemInfo info)
	{
		if (info) AddItem(info.itemType);
	}

	public void RemoveItem(Beneath.Item item)
	{
		HeldItems0 &= ~(1UL << (int)item);
		ItemsChanged();
	}

	private void ItemsChanged()
	{
		if (BeneathItemsUI.Instance) BeneathItemsUI.Instance.UpdateIcons();
		if (NetworkManager.IsMultiplayer)
		{
			// Nine bytes: the item bits in BitConverter's machine byte order, then the message
			// type with the level packet id in its top bit.
			byte[] bytes = new byte[9];
			System.Array.Copy(System.BitConverter.GetBytes(HeldItems0), bytes, 8);
			bytes[8] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeBeneathItems);
			NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, bytes, PTTRNet.MessageTypeBeneathItems);
		}
	}

	/// <summary>
	/// Half a bar of health, or one power tier (20) of meter, raw and unscaled.
	/// </summary>
	public void PickupHealth() { AddHealth(0.5f); }
	public void PickupPower() { AddSpecial(PowerTier, false); }
	public void PickupHealthBoost() { SetHealthBoost(healthBoost + 1); }
	public void PickupStaminaBoost() { SetStaminaBoost(staminaBoost + 1); }
	public void PickupSpeedBoost() { SetSpeedBoost(speedBoost + 1); }
	/// <summary>
	/// These setters floor at 0; each pickup adds one level.
	/// </summary>
	public void SetHealthBoost(int value) { healthBoost = Mathf.Max(0, value); }
	public void SetStaminaBoost(int value) { staminaBoost = Mathf.Max(0, value); }
	public void SetSpeedBoost(int value) { speedBoost = Mathf.Max(0, value); }
	public void SetAssimilationHealthBoost(float value) { assimilationHealthBoost = Mathf.Max(0f, value); }
	public void AddAssimilationHealthBoost(float value) { assimilationHealthBoost += value; }

	// Re-reads the persistent Beneath upgrades; outside Beneath none apply.
	public void GetUpgradeStatus()
	{
		// Needs Beneath or its hub and progression data; otherwise every upgrade is 0 and the
		// damage multiplier is 1.
		bool beneath = (GameManager.IsBeneath || GameManager.IsBeneathHub) && Beneath.progression != null;
		speedUpgrade = beneath ? UpgradeLevel(Beneath.ProgressionUpgrades.SpeedUpgrade1) : 0;
		durabilityUpgrade = beneath ? UpgradeLevel(Beneath.ProgressionUpgrades.DurabilityUpgrade1) : 0;
		ammoUpgrade = beneath ? UpgradeLevel(Beneath.ProgressionUpgrades.AmmoUpgrade1) : 0;
		healthUpgrade = beneath ? UpgradeLevel(Beneath.ProgressionUpgrades.HealthUpgrade1) : 0;
		staminaUpgrade = beneath ? UpgradeLevel(Beneath.ProgressionUpgrades.StaminaUpgrade1) : 0;
		// Two damage levels unlocked give 1.10.
		DamageUpgradeMultiplier = 1f + 0.05f * (beneath ? UpgradeLevel(Beneath.ProgressionUpgrades.IncreasedDamage1) : 0);
	}

	// Upgrades come in three consecutive levels; this counts those unlocked.
	private static int UpgradeLevel(Beneath.ProgressionUpgrades first)
	{
		int level = 0;
		for (int i = 0; i < 3; i++)
		{
			// Checks first, first + 1 and first + 2, so each upgrade's three levels must sit next
			// to each other in the enum.
			if (Beneath.IsUpgradeUnlocked(first + i)) level++;
		}
		return level;
	}

	private void UpdateBodyguard()
	{
		if (hadBodyguard && !hasBodyguard)
		{
			// Losing a bodyguard starts the respawn wait, which is Item_BodyguardIRespawnTime for
			// either level.
			nextBodyguardTime = Time.time + Beneath.Item_BodyguardIRespawnTime;
		}
		hadBodyguard = hasBodyguard;
		bool two = HasItem(Beneath.Item.BodyguardII);
		// No spawn outside Beneath, in the shop, without control, before the wait ends, with a
		// bodyguard present, or without either item. Level II takes priority over I.
		if (!GameManager.IsBeneath || hasBodyguard || Beneath.InShop || !CanControl || Time.time < nextBodyguardTime || (!two && !HasItem(Beneath.Item.BodyguardI)))
		{
			return;
		}
		Vector3 position = GetTargetPosition() + transform.forward * 2f;
		if (two) Beneath.SpawnBodyguard2(position, transform.rotation);
		else Beneath.SpawnBodyguard1(position, transform.rotation);
		// This class only ever sets hasBodyguard true, so the next spawn waits until something
		// else clears it.
		hasBodyguard = hadBodyguard = true;
	}

	public bool HasDoorKey(LevelEditorDoor.KeyColour colour)
	{
		// Indexed by (int)colour; doorKeys has room for three colours.
		return doorKeys[(int)colour];
	}

	public void AddDoorKey(LevelEditorDoor.KeyColour colour, int style)
	{
		doorKeys[(int)colour] = true;
		doorKeyStyle[(int)colour] = style;
		keyUpdateCount++;
	}

	// ----- Network -----

	private void SendAction(ushort action)
	{
		if (NetworkManager.IsMultiplayer && NetPlayerManager.Instance)
		{
			NetPlayerManager.Instance.SendPlayerAction(action);
		}
	}

	public void SendSoundClassSelector(uint soundIndex)
	{
		if (NetworkManager.IsMultiplayer && NetPlayerManager.Instance)
		{
			NetPlayerManager.Instance.SendPlayerActionWithData(NetPlayerModel.Action_ClassSelectorTrigger, soundIndex);
		}
	}

	public void SendPositionAsTeleport()
	{
		SendTransform(true, true);
	}

	// The body's pose goes to the other players 20 times a second, and feeds the local top-down model.
	private void UpdateNetworkTransform()
	{
		// In top-down mode the local third-person model copies the pose each frame.
		if (CameraManager.TopDownMode && thirdPersonModel)
		{
			Vector3 velocity = GetVelocity();
			thirdPersonModel.SetTransform(transform.position, transform.rotation, LookUpAmount(), controller ? controller.standAmount : 1f, velocity.x, velocity.z);
		}
		if (NetworkManager.IsMultiplayer && Time.unscaledTime >= nextTransformSendTime)
		{
			// Sends every 0.05 seconds of unscaled time, 20 times a second, unaffected by slow
			// motion; these regular sends are unreliable.
			nextTransformSendTime = Time.unscaledTime + 0.05f;
			SendTransform(false, false);
		}
	}

	private void SendTransform(bool reliable, bool teleport)
	{
		if (!NetworkManager.IsMultiplayer || !NetPlayerManager.Instance)
		{
			return;
		}
		Vector3 velocity = GetVelocity();
		transformUpdateCounter++;
		NetPlayerManager.Instance.SendPlayerTransform(reliable, transformUpdateCounter, transform.position, transform.eulerAngles.y, LookUpAmount(), controller ? controller.standAmount : 1f, velocity.x, velocity.z, teleport);
	}

	// 0.5 looks level, 1 straight up, 0 straight down.
	private float LookUpAmount()
	{
		// Dividing by 170, the full ±85 pitch range, maps -85 to 1 and 85 to 0; the clamp covers
		// values outside that range.
		return Mathf.Clamp01(0.5f - pitch / 170f);
	}

	// ----- IEnemyTarget -----

	public bool IsAPlayer() { return true; }
	public bool IsLocalPlayer() { return true; }
	public Enemy GetEnemy() { return null; }
	public ulong GetPlayerID() { return NetworkManager.PlayerID; }
	public bool IsInShop() { return Beneath.InShop; }
	/// <summary>
	/// IsActive and IsDown are opposites, both read from dead.
	/// </summary>
	public bool IsActive() { return !dead; }
	public bool IsDown() { return dead; }
	public bool InCombat() { return true; }
	public bool IsFightingPlayer() { return false; }
	public bool IsFightingAPlayer() { return false; }
	public bool HasSetup() { return true; }
	public int GetFaction() { return 0; }
	public bool Exists() { return this != null; }
	public Transform GetTransform() { return transform; }
	public IEnemyTarget GetTarget() { return null; }
	public float GetTargetAttackDistance() { return 4f / 3f; }
	/// <summary>
	/// The square of 4/3, kept in step with GetTargetAttackDistance.
	/// </summary>
	public float GetTargetAttackDistanceSqr() { return 16f / 9f; }
	public Transform GetTargetShootPointTransform() { return transform; }
	public Vector3 GetTargetShootPosition() { return transform.position; }
	public Vector3 GetVelocity() { return characterController ? characterController.velocity : Vector3.zero; }
	public Vector3 GetLookDirection() { return mainCamera ? mainCamera.transform.forward : transform.forward; }

	public uint GetNetworkID()
	{
		TNet.TNObject tnObject = GetComponent<TNet.TNObject>();
		// 0 when the object has no network object component.
		return tnObject ? tnObject.uid : 0u;
	}

	// The body's centre sits 1 unit above the feet.
	public Vector3 GetTargetPosition()
	{
		Vector3 position = transform.position;
		position.y -= 1f;
		return position;
	}

	public Vector3 GetTargetLookAtPosition()
	{
		return mainCamera ? mainCamera.transform.position : transform.position + Vector3.up * 0.6f;
	}

	public Vector3 GetTargetPoint()
	{
		// 1.7 above the target position, which puts it 0.7 above the transform.
		return GetTargetPosition() + Vector3.up * 1.7f;
	}

	public Vector3 GetOffsetTargetPointToTargetPositionOffset()
	{
		// Always (0, 1.7, 0), since both points come from the same position.
		return GetTargetPoint() - GetTargetPosition();
	}

	public float DistanceToPointSqr(Vector3 point)
	{
		// Measured from the transform itself, not from GetTargetPosition.
		return (point - transform.position).sqrMagnitude;
	}
}
