/*
 * Base MonoBehaviour for weapons: it holds shared tuning values, weapon health and throttled sound
 * playback, and it handles weapon contact with shields and hard colliders. Awake copies
 * weaponHealth into the working health and caches the child objects used for layer changes.
 * HitShield and HitHardElement share one order of steps: a per-frame guard, a bounce-back for
 * thrown weapons, starting combat, HitSomething (which stops the swoosh and throw loops), then
 * self-damage and a break check. The action methods are empty virtuals here, so DamageWeapon and
 * CheckForBreak return false unless a derived type such as ArmsWeapon replaces them. Hit, block
 * and custom sounds can be mirrored to other peers through TNet RFCs or a compact byte message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class WeaponBase : MonoBehaviour
{
	public enum Type
	{
		Melee,
		Ranged
	}

	/// <summary>
	/// Remembers when one enemy was last hit, so HitEnemy can space out repeated hits on the same
	/// enemy.
	/// </summary>
	public class EnemyHit
	{
		public float hitTime;

		public Enemy enemy;
	}

	/// <summary>
	/// Static, so one break-sound throttle is shared by every weapon instance.
	/// </summary>
	protected static float LastWeaponBreakSoundTime;

	protected const float WeaponBreakSoundFrequency = 0.2f;

	/// <summary>
	/// Static frame stamp: across all weapons, at most one pickup sound plays per rendered frame.
	/// </summary>
	protected static int LastPickupSoundFrame;

	public static float LastWeaponBounceSoundTime;

	public const float WeaponBounceSoundFrequency = 0.1f;

	public WeaponSoundData.WeaponType soundWeaponType;

	public WeaponSoundData.SwooshSound soundSwoosh;

	public WeaponSoundData.BounceSound soundBounce;

	public WeaponSoundData.ThrowSound soundThrow;

	public WeaponSoundData.BreakSound soundBreak;

	public WeaponSoundData.PickupSound soundPickup;

	public WeaponSoundData.BlockSound soundBlock;

	[NonSerialized]
	public WeaponSoundData.SwingType soundSwing;

	public WeaponSoundData.WeaponType soundWeaponTypeGunThrown;

	public bool hasCustomHitSound;

	public string customHitSound;

	protected const float HardHitterForceMultiplier = 1.5f;

	protected const float SuperHotHardHitterForceMultiplier = 1.3f;

	/// <summary>
	/// Same 0.1 second spacing that HitEnemy applies as a literal.
	/// </summary>
	protected const float TimeBetweenEnemyHits = 0.1f;

	public float minDamage = 0.1f;

	public float maxDamage = 0.4f;

	public float damageMultiplierForDownedEnemies = 1f;

	public float damageAmountForEnemies = 0.05f;

	public float extraWeaponRangeForEnemies = 0.2f;

	public float weaponHealth = 1f;

	public float weaponDamageAmountOnHit = 0.2f;

	public float weaponDamageAmountOnBlock = 0.2f;

	public const float StandardBlockStrength = 0.129f;

	public float blockStrength = 0.129f;

	/// <summary>
	/// Working health, seeded from weaponHealth in Awake and clamped to zero or more by SetHealth
	/// and SyncWeaponHealth.
	/// </summary>
	protected float health = 1f;

	protected float healthRecip = 1f;

	public float throwForceMod = 1f;

	public bool canCutHair;

	public bool canLungeStab = true;

	public bool canLungeSwing;

	public float impactForce;

	public bool isShield;

	public bool isHammer;

	public bool playHitSoundOnAttack;

	[NonSerialized]
	public int stuckOnFrame = -10;

	public bool canHoldWithShield = true;

	public bool canHoldWithShieldPlayer = true;

	public bool held;

	public bool hasBeenHeld;

	public bool thrown;

	public bool thrownViaForce;

	protected int thrownYVelocityChecks;

	protected const int ThrownYVelocityChecksLimit = 3;

	protected bool hasBroken;

	[NonSerialized]
	public bool isAttacking;

	protected float startAttackTime = -1f;

	[NonSerialized]
	public IEnemyTarget characterHolding;

	[NonSerialized]
	public bool wasLastHeldByPlayer;

	[NonSerialized]
	public bool wasLastHeldByThisPlayer;

	protected bool hasHadCollision;

	public GameObject[] rendererObjects;

	public Collider[] childCollidersToIgnore;

	public float hitForce = 10f;

	public float deadHitForceMod = 1f;

	/// <summary>
	/// HitShield and HitHardElement stop processing when this is negative and reset it to 0 after a
	/// hit, so one swing applies its force once.
	/// </summary>
	public float currentHitForce;

	public VoxelWeapon[] voxelWeapons;

	public float knockdownChance;

	public float knockbackForce;

	public bool knockbackIfCantKO;

	public float actualKnockbackForce;

	public float hitVolume = 1f;

	public float explodeVoxelChance;

	public float explodeVoxelForceMin = 200f;

	public float explodeVoxelForceMax = 500f;

	public float explodeVoxelSize = 1f;

	public bool stopAttackIfHitEnvironment;

	public bool shock;

	public bool hurtsFace;

	public bool flaming;

	protected float flamingAsFloat;

	public float impactAnimationAmount = 1f;

	private float lastHitSoundTime;

	private float lastBlockSoundTime;

	public bool isGun;

	public bool isInShop;

	public ushort gold;

	public Sprite spriteIcon;

	protected WeaponAttack weaponAttack;

	protected ImpactEffects impactEffects;

	/// <summary>
	/// One entry per enemy touched; HitEnemy updates an entry in place rather than adding a second
	/// one for the same enemy.
	/// </summary>
	protected List<EnemyHit> enemyHits = new List<EnemyHit>(8);

	protected JALVIRIOSoundSource wooshSoundSource;

	/// <summary>
	/// Play count recorded when wooshSoundSource was started; it must still match the source's
	/// playCount before this weapon destroys that sound.
	/// </summary>
	protected int wooshSourcePlayCount;

	protected JALVIRIOSoundSource throwSoundSource;

	protected int throwSourcePlayCount;

	[NonSerialized]
	public int hitShieldFrame = -1;

	private float hitShieldDamageForFrame = 0f;

	[NonSerialized]
	public int hitHardElementFrame = -1;

	public bool findChildColliders = true;

	public Collider[] childColliders;

	/// <summary>
	/// Filled in Awake with every child object except those carrying a VoxelWeapon or
	/// ShieldHitCollider; skipped entries stay null.
	/// </summary>
	protected GameObject[] nonVoxelWeaponChildren;

	protected int numNonVoxelWeaponChildren;

	[NonSerialized]
	public bool isHighlighted;

	[NonSerialized]
	public int nearbyHighlightCountId;

	[NonSerialized]
	public int hitCount;

	[NonSerialized]
	public int blockCount = 0;

	public const float ChargeWeaponDamageMultiplier = 2f;

	public const float EnchantWeaponDamageMultiplier = 3f;

	public const float ChargeWeaponOwnDamageMultiplier = 0.5f;

	public const float EnchantWeaponOwnDamageMultiplier = 0.25f;

	public const float ChargeWeaponBlockMultiplier = 1.5f;

	public const float EnchantWeaponBlockMultiplier = 2.2f;

	public const float ChargeWeaponTime = 30f;

	[NonSerialized]
	public float chargeWeaponTime;

	[NonSerialized]
	public bool enchantedWeapon;

	[NonSerialized]
	public GameObject[] outlineObjects;

	[NonSerialized]
	public Rigidbody thisRigidbody;

	public bool canKillPursuers;

	protected TNet.TNObject thisTNObject;

	/// <summary>
	/// True if either kind of lunge is allowed; stab is checked first.
	/// </summary>
	public bool CanLunge()
	{
		if (!canLungeStab)
		{
			return canLungeSwing;
		}
		return true;
	}

	public bool heldByPlayer
	{
		get
		{
			if (characterHolding != null)
			{
				return characterHolding.IsAPlayer();
			}
			return false;
		}
	}

	public bool heldByThisPlayer
	{
		get
		{
			if (characterHolding != null)
			{
				// The cast to object makes this a plain reference comparison with the main player,
				// bypassing any overloaded equality operator.
				return characterHolding == (object)EntityManager.MainPlayer;
			}
			return false;
		}
	}

	public bool IsGun()
	{
		return isGun;
	}

	/// <summary>
	/// Only the highest unlocked shop tier applies, because the checks are chained with else-if.
	/// For gold 25: tier 3 gives floor(20) = 20, tier 2 gives floor(22.5) = 22, tier 1 gives
	/// floor(23.75) = 23. A held coupon then overrides any tier and makes the cost 0.
	/// </summary>
	public ushort ModifiedCost()
	{
		ushort cost = gold;
		if (Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.CheaperShop3))
		{
			cost = (ushort)Mathf.FloorToInt(cost * 0.8f);
		}
		else if (Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.CheaperShop2))
		{
			cost = (ushort)Mathf.FloorToInt(cost * 0.9f);
		}
		else if (Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.CheaperShop1))
		{
			cost = (ushort)Mathf.FloorToInt(cost * 0.95f);
		}
		if (CharacterManager.player.HasItem(Beneath.Item.Coupon))
		{
			cost = 0;
		}
		return cost;
	}

	public TNet.TNObject tnObject => thisTNObject;

	public uint GetNetworkID()
	{
		return thisTNObject.uid;
	}

	public float GetHealth()
	{
		return health;
	}

	/// <summary>
	/// These virtual members do nothing in this class; a plain WeaponBase can therefore be picked
	/// up, thrown or broken without any visible effect.
	/// </summary>
	public virtual void PickUp(IEnemyTarget characterPickingUp, Transform newParent, WeaponAttack weaponAttack, bool removeRigidbody, bool rightHand = false)
	{
	}

	public virtual void Drop(bool takeTempOwnership = true)
	{
	}

	public virtual void Reparent(Transform newParent)
	{
	}

	public virtual void Throw(Vector3 force, float damageMultiplier, Vector3 throwPosition)
	{
	}

	public virtual void ThrowFromOther(Vector3 position, Quaternion rotation, Vector3 velocity, Vector3 angularVelocity)
	{
	}

	public virtual void ThrowStyleForceDamage(float damageMultiplier, float hitForceMultiplier, bool playerInitiated)
	{
	}

	public virtual void Break(Vector3 force, bool ignoreStickInChild, bool checkReplace, bool ignoreReplaceChance)
	{
	}

	public virtual void AddTorque(Vector3 torque)
	{
	}

	public virtual void DestroyWeapon(bool environmentOnlyCollision = false)
	{
	}

	public virtual void SetHandHoldPosition(Vector3 position, Vector3 forward, Vector3 up)
	{
	}

	public virtual bool CanAttack()
	{
		return true;
	}

	public virtual void StartAttacking()
	{
	}

	public virtual void StopAttacking()
	{
	}

	public virtual void StartAttackingEnemy()
	{
	}

	public virtual void StabInto(Transform otherTransform, Vector3 hitOffset, Vector3 normal, Vector3 hitPoint, Vector3 hitFromPoint)
	{
	}

	/// <summary>
	/// Returning false here means HitShield and HitHardElement skip their CheckForBreak call for a
	/// plain WeaponBase.
	/// </summary>
	public virtual bool DamageWeapon(float amount, bool wasBlocking = false)
	{
		return false;
	}

	/// <summary>
	/// Health is assigned and read back at once. If the new value differs from the old one but the
	/// read-back still equals the old value, with a gap above 0.0025, UAlyticsRec.CheatDetected is
	/// called. In multiplayer the value is sent to the other peers before the clamp to zero, so the
	/// receivers apply their own clamp in SyncWeaponHealth.
	/// </summary>
	public virtual void SetHealth(float newHealth)
	{
		float num = health;
		float num2 = (health = newHealth);
		float num3 = health;
		if (num2 != num && num3 == num && Mathf.Abs(num2 - num3) > 0.0025f)
		{
			UAlyticsRec.CheatDetected();
		}
		if (NetworkManager.IsMultiplayer)
		{
			NetworkManager.Instance.TNObjectSendMessage(reliable: true, NetworkManager.SendTarget.Others, bufferTCP: false, null, tnObject, PTTRNet.RFC_SyncWeaponDamage, num2);
		}
		if (health < 0f)
		{
			health = 0f;
		}
	}

	[TNet.RFC(70)]
	protected void SyncWeaponHealth(float newHealth)
	{
		float num = health;
		float num2 = (health = newHealth);
		float num3 = health;
		if (num2 != num && num3 == num && Mathf.Abs(num2 - num3) > 0.0025f)
		{
			UAlyticsRec.CheatDetected();
		}
		if (health < 0f)
		{
			health = 0f;
		}
	}

	public virtual bool CheckForBreak(Vector3 breakDir, bool otherWeaponHit = false, float chanceMod = 1f, bool ignoreReplaceChance = false, bool breakFromShot = false, bool breakFromHitEnviroment = false)
	{
		return false;
	}

	/// <summary>
	/// Forwards a bounce-sound payload from the network to the ImpactEffects component cached on
	/// this weapon, if there is one.
	/// </summary>
	public void PlayNetBounceSound(byte[] data)
	{
		if (impactEffects)
		{
			impactEffects.PlayNetBounceSound(data);
		}
	}

	/// <summary>
	/// Must run before any hit handling, because it seeds health and healthRecip from weaponHealth
	/// and turns the flaming flag into the 0 or 1 value that is passed to the sound parameters.
	/// </summary>
	protected virtual void Awake()
	{
		health = weaponHealth;
		healthRecip = 1f / health;
		flamingAsFloat = (flaming ? 1f : 0f);
		ImpactEffects impactEffectsComponent = GetComponent<ImpactEffects>();
		if (impactEffectsComponent)
		{
			impactEffectsComponent.SetSound(this, soundBounce, flamingAsFloat);
		}
		// GetComponentsInChildren includes this object's own transform. The array keeps one slot
		// per transform, so excluded children leave null gaps that SetLayerRecursive skips.
		Transform[] childTransforms = GetComponentsInChildren<Transform>();
		numNonVoxelWeaponChildren = childTransforms.Length;
		nonVoxelWeaponChildren = new GameObject[numNonVoxelWeaponChildren];
		int childIndex;
		for (childIndex = 0; childIndex < numNonVoxelWeaponChildren; childIndex++)
		{
			if (!childTransforms[childIndex].GetComponent<VoxelWeapon>() && !childTransforms[childIndex].GetComponent<ShieldHitCollider>())
			{
				nonVoxelWeaponChildren[childIndex] = childTransforms[childIndex].gameObject;
			}
		}
		// After the loop childIndex equals the transform count, so this assignment keeps the full
		// array length rather than the number of non-null entries.
		numNonVoxelWeaponChildren = childIndex;
	}

	/// <summary>
	/// Common follow-up to any contact: it ends the swoosh and the looping throw sound, gives
	/// controller vibration and an optional camera shake only when a player holds the weapon, then
	/// notifies the cached WeaponAttack.
	/// </summary>
	public virtual void HitSomething(bool allowCameraShake = true)
	{
		StopWooshSound();
		StopThrowSound();
		if (heldByPlayer)
		{
			InputSystem.Vibrate(0.5f, 0.5f, 0.2f);
			if (allowCameraShake)
			{
				CameraEffects.Shake(0.0075f, 0.0075f, 0.2f);
			}
		}
		if (weaponAttack)
		{
			weaponAttack.HitSomething();
		}
	}

	/// <summary>
	/// Throttled per instance by real time using SoundSettings.WeaponBlockSoundMinFrequency. The
	/// player's weapon uses a separate sound event from other weapons' block sounds.
	/// </summary>
	public virtual void PlayBlockSound(bool canSync = true)
	{
		if (soundBlock != 0 && Time.realtimeSinceStartup > lastBlockSoundTime + SoundSettings.WeaponBlockSoundMinFrequency)
		{
			lastBlockSoundTime = Time.realtimeSinceStartup;
			JALVIRIOSoundManager.PlayOneShotSimple(wasLastHeldByThisPlayer ? WeaponSoundData.SoundPlayerWeaponBlock : WeaponSoundData.SoundWeaponBlock, base.transform.position, base.transform, hasParams: true, WeaponSoundData.WeaponBlockParams, WeaponSoundData.GetBlockValues(soundBlock, flamingAsFloat, wasLastHeldByThisPlayer));
			if (canSync && NetworkManager.IsMultiplayer)
			{
				NetSendPlayBlockSound();
			}
		}
	}

	public virtual void NetSendPlayBlockSound()
	{
		if (tnObject)
		{
			NetworkManager.Instance.TNObjectSendMessage(reliable: false, NetworkManager.SendTarget.Others, bufferTCP: false, null, tnObject, PTTRNet.RFC_SyncWeaponBlockSound);
		}
	}

	[TNet.RFC(119)]
	public void RecNetSendHitSound()
	{
		PlayBlockSound(canSync: false);
	}

	public virtual bool HitSimple(Enemy enemy, float damageModifier, Vector3 point, Vector3 farPoint, Vector3 normal, Vector3 hitFromPoint, bool playerHitting)
	{
		return false;
	}

	public virtual bool Hit(Bodypart bodyPart, Vector3 point, Vector3 farPoint, Vector3 normal, Vector3 hitFromPoint, bool playerHitting, VoxelWeapon voxelWeapon, bool hasBlood, float damageMultiplier, out Vector3 outKOForce)
	{
		outKOForce = default(Vector3);
		return false;
	}

	/// <summary>
	/// Rate-limits hits per enemy. If the enemy was hit at t=1.00, a call at 1.05 returns false and
	/// leaves the time alone, while a call at 1.12 returns true and stores 1.12. An enemy not yet
	/// in the list is added and counts as a hit at once.
	/// </summary>
	public virtual bool HitEnemy(Enemy enemy, VoxelWeapon voxelWeapon = null)
	{
		int count = enemyHits.Count;
		for (int i = 0; i < count; i++)
		{
			if (enemyHits[i].enemy == enemy)
			{
				if (Time.time - enemyHits[i].hitTime > 0.1f)
				{
					enemyHits[i].hitTime = Time.time;
					return true;
				}
				return false;
			}
		}
		EnemyHit enemyHit = new EnemyHit();
		enemyHit.enemy = enemy;
		enemyHit.hitTime = Time.time;
		enemyHits.Add(enemyHit);
		return true;
	}

	/// <summary>
	/// With skipFrameCheck false, only the first call in a frame is processed. With it true,
	/// repeated calls in the same frame keep adding to hitShieldDamageForFrame, which feeds the
	/// stagger threshold below.
	/// </summary>
	public void HitShield(Shield shield, float damage, bool skipFrameCheck)
	{
		int frameCount = Time.frameCount;
		if (!skipFrameCheck && hitShieldFrame == frameCount)
		{
			return;
		}
		if (hitShieldFrame < frameCount)
		{
			hitShieldDamageForFrame = 0f;
		}
		hitShieldDamageForFrame += damage;
		hitShieldFrame = Time.frameCount;
		// A thrown weapon bounces back off the shield at a fifth of its speed, in the reverse
		// direction.
		if (thrown && thisRigidbody)
		{
			Vector3 incomingVelocity = thisRigidbody.velocity;
			thisRigidbody.velocity = incomingVelocity * -0.2f;
		}
		if (!(currentHitForce < 0f))
		{
			ArmsWeapon armsWeapon = null;
			if (this is ArmsWeapon)
			{
				armsWeapon = (ArmsWeapon)this;
				// While the main player rages, this call's contribution to the frame total is
				// replaced by 2.1. That alone passes the 0.78 stagger threshold.
				if (armsWeapon.heldByThisPlayer && EntityManager.MainPlayer && EntityManager.MainPlayer.raging)
				{
					hitShieldDamageForFrame -= damage;
					hitShieldDamageForFrame += 2.1f;
				}
			}
			Enemy enemy = null;
			if (shield.characterHolding != null)
			{
				enemy = shield.characterHolding.GetEnemy();
			}
			// A stagger needs all four conditions: hit force above 0.1; knockback above 150 or
			// frame damage above 0.78; a kick whose cooldown has reached 1, or a 20% random roll;
			// and an enemy holding the shield.
			if (currentHitForce > 0.1f && (knockbackForce > 150f || hitShieldDamageForFrame > 0.78f) && ((armsWeapon && armsWeapon.isKick && CharacterManager.player.kickCooldown >= 1f) || UnityEngine.Random.value < 0.2f) && enemy)
			{
				// A kick that staggers resets the player's kick cooldown, unless the
				// always-KO-kick cheat is on.
				if (!CheatsManager.AlwaysKOKick && armsWeapon && armsWeapon.isKick)
				{
					CharacterManager.player.kickCooldown = 0f;
				}
				enemy.ShieldStaggerReaction();
			}
			if (enemy)
			{
				// A client without host authority starts combat with no delay, using the client
				// variant for enemies that began ragdolled. The host uses a 0.3 delay unless the
				// enemy began ragdolled.
				if (NetworkManager.IsMultiplayerAndNotHost)
				{
					if (enemy.ragdolledAtStart)
					{
						enemy.StartCombatFromClient(0f, sync: true, 15f, startGlobalCombat: true);
					}
					else
					{
						enemy.StartCombat(0f, sync: true, 15f);
					}
				}
				else if (enemy.ragdolledAtStart)
				{
					enemy.StartCombat(0f, sync: true, 15f);
				}
				else
				{
					enemy.StartCombat(0.3f, sync: true, 15f);
				}
			}
			EntityManager.StartCombat();
			// Zeroing the hit force here lets later checks in the same swing see no force above
			// 0.1, so the swing cannot stagger again.
			currentHitForce = 0f;
			shield.PlayBlockSound();
			int numBlocksCounted = 1 + Mathf.FloorToInt(damage % 0.75f);
			shield.blockCount += numBlocksCounted;
			// The shield takes weaponDamageAmountOnBlock scaled by the blocked damage. If
			// DamageWeapon reports true, the break check uses a direction opposite to this
			// weapon's forward.
			if (shield.DamageWeapon(shield.weaponDamageAmountOnBlock * damage, wasBlocking: true))
			{
				shield.CheckForBreak(-base.transform.forward, otherWeaponHit: false, 1f);
			}
			HitSomething();
			hitCount++;
			// Guns skip self-damage. Other weapons lose weaponDamageAmountOnHit and are checked
			// for breaking with a zero direction.
			if (!IsGun() && DamageWeapon(weaponDamageAmountOnHit))
			{
				CheckForBreak(PrideTor.Vector3Zero, otherWeaponHit: false, 1f);
			}
		}
	}

	/// <summary>
	/// Same sequence as HitShield, but with a strict one-call-per-frame guard and no damage
	/// accumulation. An element tied to an enemy routes into HitSimple. It uses the impact
	/// component's damage modifier when one exists, otherwise the element's damageMod, and passes
	/// the hit point as the far point and origin too.
	/// </summary>
	public void HitHardElement(HardElementHitCollider hardElement, float damage, Vector3 point, Vector3 normal)
	{
		WeaponBase weaponBase = this;
		if (hitHardElementFrame == Time.frameCount)
		{
			return;
		}
		hitHardElementFrame = Time.frameCount;
		if (thrown && thisRigidbody)
		{
			Vector3 incomingVelocity = thisRigidbody.velocity;
			thisRigidbody.velocity = incomingVelocity * -0.2f;
		}
		if (currentHitForce < 0f)
		{
			return;
		}
		if (this is ArmsWeapon && ((ArmsWeapon)weaponBase).heldByThisPlayer && EntityManager.MainPlayer.raging)
		{
			damage = 2.1f;
		}
		Enemy enemy = hardElement.enemy;
		if (enemy)
		{
			if (NetworkManager.IsMultiplayerAndNotHost)
			{
				if (enemy.ragdolledAtStart)
				{
					enemy.StartCombatFromClient(0f, sync: true, 15f, startGlobalCombat: true);
				}
				else
				{
					enemy.StartCombat(0f, sync: true, 15f);
				}
			}
			else if (enemy.ragdolledAtStart)
			{
				enemy.StartCombat(0f, sync: true, 15f);
			}
			else
			{
				enemy.StartCombat(0.3f, sync: true, 15f);
			}
			HitSimple(enemy, hardElement.weaponHitImpact ? hardElement.weaponHitImpact.hitDamageModifier : hardElement.damageMod, point, point, normal, point, heldByPlayer);
		}
		else if (hardElement.ghost && canKillPursuers)
		{
			hardElement.ghost.Die(-normal);
		}
		EntityManager.StartCombat();
		currentHitForce = 0f;
		if (hardElement.weaponHitImpact)
		{
			hardElement.weaponHitImpact.SpawnImpact(point, normal);
		}
		HitSomething();
		hitCount++;
		// Guns play no hit sound and take no self-damage from hard elements.
		if (!isGun)
		{
			PlayHitSound(point);
		}
		if (!isGun && DamageWeapon(weaponDamageAmountOnHit))
		{
			CheckForBreak(PrideTor.Vector3Zero, otherWeaponHit: false, 1f);
		}
	}

	/// <summary>
	/// Replaces any swoosh this weapon still owns, then plays a new one from the first voxel
	/// weapon's transform, or from this transform as a fallback. Nothing plays beyond 10 units from
	/// the listener. The local player's swing also feeds arena music, and its sound parameters use
	/// the current attack speed; other holders use a speed of 1.
	/// </summary>
	public void PlayWooshSound(WeaponSoundData.SwingType swingType)
	{
		if (soundSwoosh == WeaponSoundData.SwooshSound.None)
		{
			return;
		}
		if (wooshSoundSource && wooshSoundSource.playCount == wooshSourcePlayCount)
		{
			wooshSoundSource.DestroySound();
			wooshSoundSource = null;
		}
		Transform soundTransform;
		if (voxelWeapons != null)
		{
			VoxelWeapon voxelWeapon = voxelWeapons[0];
			if (voxelWeapon)
			{
				soundTransform = voxelWeapon.transform;
			}
			else
			{
				soundTransform = base.transform;
			}
		}
		else
		{
			soundTransform = base.transform;
		}
		if (!(soundTransform && JALVIRIOSoundManager.IsWithinRangeOfListener(soundTransform.position, 10f)))
		{
			return;
		}
		if (wasLastHeldByThisPlayer)
		{
			if (GameManager.IsArena)
			{
				PTTRMusicManager.IncrementMusicAction(2f);
			}
			if (CharacterManager.player && CharacterManager.player.weaponAttack && WeaponSoundData.SoundPlayerWeaponSwoosh != null)
			{
				wooshSoundSource = JALVIRIOSoundManager.PlayOneShot(WeaponSoundData.SoundPlayerWeaponSwoosh, soundTransform.position, soundTransform, 1f, 1f, 200f, 1f, soundOcclusion: true, JALVIRIOSoundManager.SoundType.Effect, requireSoundSource: true, hasParams: true, WeaponSoundData.WeaponSwooshParams, WeaponSoundData.GetSwooshValues(soundSwoosh, swingType, flamingAsFloat, wasLastHeldByThisPlayer, CharacterManager.player.weaponAttack.currentAttackSpeed));
			}
		}
		else if (WeaponSoundData.SoundWeaponSwoosh != null)
		{
			wooshSoundSource = JALVIRIOSoundManager.PlayOneShot(WeaponSoundData.SoundWeaponSwoosh, soundTransform.position, soundTransform, 1f, 1f, 200f, 1f, soundOcclusion: true, JALVIRIOSoundManager.SoundType.Effect, requireSoundSource: true, hasParams: true, WeaponSoundData.WeaponSwooshParams, WeaponSoundData.GetSwooshValues(soundSwoosh, swingType, flamingAsFloat, wasLastHeldByThisPlayer, 1f));
		}
		// Records the play count so a later StopWooshSound or replay only destroys the sound if
		// this source is still playing it.
		if (wooshSoundSource)
		{
			wooshSourcePlayCount = wooshSoundSource.playCount;
		}
	}

	/// <summary>
	/// Clears the reference even when the source has moved on to another sound, but destroys the
	/// sound only when the play counts still match.
	/// </summary>
	public void StopWooshSound()
	{
		if (soundSwoosh != 0)
		{
			if (wooshSoundSource && wooshSoundSource.playCount == wooshSourcePlayCount)
			{
				wooshSoundSource.DestroySound();
			}
			wooshSoundSource = null;
		}
	}

	/// <summary>
	/// The throw sound loops, so it keeps playing until StopThrowSound runs, for example through
	/// HitSomething. Unlike PlayWooshSound, it reads voxelWeapons[0] without checking the array
	/// first.
	/// </summary>
	public void PlayThrowSound()
	{
		if (soundThrow == WeaponSoundData.ThrowSound.None)
		{
			return;
		}
		if (throwSoundSource && throwSoundSource.playCount == throwSourcePlayCount)
		{
			throwSoundSource.DestroySound();
			throwSoundSource = null;
		}
		Transform soundTransform;
		VoxelWeapon voxelWeapon = voxelWeapons[0];
		if (voxelWeapon)
		{
			soundTransform = voxelWeapon.transform;
		}
		else
		{
			soundTransform = base.transform;
		}
		if (soundTransform)
		{
			throwSoundSource = JALVIRIOSoundManager.PlayOneShot(wasLastHeldByThisPlayer ? WeaponSoundData.SoundPlayerWeaponThrow : WeaponSoundData.SoundWeaponThrow, soundTransform.position, soundTransform, 1f, 1f, 200f, 1f, soundOcclusion: true, JALVIRIOSoundManager.SoundType.Effect, requireSoundSource: true, hasParams: true, WeaponSoundData.WeaponThrowParams, WeaponSoundData.GetThrowValues(soundThrow, flamingAsFloat), looping: true, false);
			throwSourcePlayCount = throwSoundSource.playCount;
		}
	}

	public void StopThrowSound()
	{
		if (soundThrow == WeaponSoundData.ThrowSound.None)
		{
			return;
		}
		if (throwSoundSource && throwSoundSource.playCount == throwSourcePlayCount)
		{
			throwSoundSource.DestroySound();
		}
		throwSoundSource = null;
	}

	/// <summary>
	/// Uses the static frame stamp, so when many weapons are picked up in one frame only the first
	/// one in range (10 units) makes a sound.
	/// </summary>
	public void PlayPickupSound()
	{
		if (soundPickup != 0)
		{
			int frameCount = Time.frameCount;
			if (frameCount != LastPickupSoundFrame && JALVIRIOSoundManager.IsWithinRangeOfListener(base.transform.position, 10f))
			{
				LastPickupSoundFrame = frameCount;
				JALVIRIOSoundManager.PlayOneShotSimple(wasLastHeldByThisPlayer ? WeaponSoundData.SoundPlayerWeaponPickup : WeaponSoundData.SoundWeaponPickup, base.transform.position, base.transform, hasParams: true, WeaponSoundData.WeaponPickupParams, WeaponSoundData.GetPickupValues(soundPickup, flamingAsFloat, wasLastHeldByThisPlayer), false);
			}
		}
	}

	/// <summary>
	/// Same as the parameterless overload, but plays at the given world position and is not
	/// parented to a transform.
	/// </summary>
	public void PlayPickupSound(Vector3 position)
	{
		if (soundPickup != 0)
		{
			int frameCount = Time.frameCount;
			if (frameCount != LastPickupSoundFrame && JALVIRIOSoundManager.IsWithinRangeOfListener(position, 10f))
			{
				LastPickupSoundFrame = frameCount;
				JALVIRIOSoundManager.PlayOneShotSimple(wasLastHeldByThisPlayer ? WeaponSoundData.SoundPlayerWeaponPickup : WeaponSoundData.SoundWeaponPickup, position, null, hasParams: true, WeaponSoundData.WeaponPickupParams, WeaponSoundData.GetPickupValues(soundPickup, flamingAsFloat, wasLastHeldByThisPlayer), false);
			}
		}
	}

	/// <summary>
	/// Shares one static 0.2 second window across all weapons and uses a larger 15 unit listener
	/// range than pickup or swoosh sounds.
	/// </summary>
	public void PlayBreakSound()
	{
		float time = Time.time;
		if (LastWeaponBreakSoundTime < time - 0.2f && JALVIRIOSoundManager.IsWithinRangeOfListener(base.transform.position, 15f))
		{
			LastWeaponBreakSoundTime = time;
			JALVIRIOSoundManager.PlayOneShotSimple(wasLastHeldByThisPlayer ? WeaponSoundData.SoundPlayerWeaponBreak : WeaponSoundData.SoundWeaponBreak, base.transform.position, base.transform, hasParams: true, WeaponSoundData.WeaponBreakParams, WeaponSoundData.GetBreakValues(soundBreak, flamingAsFloat, wasLastHeldByThisPlayer));
		}
	}

	/// <summary>
	/// Toggles collision on each non-null voxel weapon part.
	/// </summary>
	protected void SetChildCollision(bool collisionActive)
	{
		int numVoxelWeapons = voxelWeapons.Length;
		for (int i = 0; i < numVoxelWeapons; i++)
		{
			if (voxelWeapons[i])
			{
				voxelWeapons[i].SetCollision(collisionActive);
			}
		}
	}

	/// <summary>
	/// Changes layers only on the children cached in Awake, so VoxelWeapon and ShieldHitCollider
	/// objects keep their own layers.
	/// </summary>
	protected void SetLayerRecursive(int layer)
	{
		for (int i = 0; i < numNonVoxelWeaponChildren; i++)
		{
			if (nonVoxelWeaponChildren[i])
			{
				nonVoxelWeaponChildren[i].layer = layer;
			}
		}
	}

	/// <summary>
	/// When playHitSoundOnAttack is set, or the weapon is a gun, this plays nothing.
	/// </summary>
	public virtual void HitASeveredElement(Vector3 point)
	{
		if (!playHitSoundOnAttack && !isGun)
		{
			PlayHitSound(point);
		}
	}

	/// <summary>
	/// Returns byte.MaxValue (255) when the part is not found. GetVoxelWeaponFromIndex turns that
	/// value into null whenever the array has fewer than 256 entries.
	/// </summary>
	public byte GetIndexOfVoxelWeapon(VoxelWeapon weapon)
	{
		int numVoxelWeapons = voxelWeapons.Length;
		for (byte weaponIndex = 0; weaponIndex < numVoxelWeapons; weaponIndex++)
		{
			if (voxelWeapons[weaponIndex] == weapon)
			{
				return weaponIndex;
			}
		}
		return byte.MaxValue;
	}

	public VoxelWeapon GetVoxelWeaponFromIndex(byte index)
	{
		if (index < voxelWeapons.Length)
		{
			return voxelWeapons[index];
		}
		return null;
	}

	public virtual void NetSendHitSound(Vector3 position)
	{
		if (tnObject)
		{
			NetworkManager.Instance.TNObjectSendMessage(reliable: false, NetworkManager.SendTarget.Others, bufferTCP: false, null, tnObject, PTTRNet.RFC_SyncWeaponHitSound, position);
		}
	}

	[TNet.RFC(118)]
	public void RecNetSendHitSound(Vector3 position)
	{
		PlayHitSound(position, isHead: true, 0.3f);
	}

	/// <summary>
	/// Builds a 12-byte message: bytes 0-5 hold the compressed position, 6-7 the sound index as a
	/// short in BitConverter byte order, 8 the weapon type, 9 the swing type, 10 the flaming flag
	/// (1 or 0), and 11 the message type with the level packet ID placed in its upper bit.
	/// </summary>
	public void SendCustomHitSound(Vector3 position, string soundName)
	{
		byte[] cachedByteArray = PTTRNet.GetCachedByteArray(12);
		cachedByteArray[11] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypePlayCustomHitSound);
		JALVIRIOCompression.CompressVector3To6Bytes(position, ref cachedByteArray, 0);
		byte[] bytes = BitConverter.GetBytes((short)SoundLibrary.SoundIndexFromName(soundName));
		cachedByteArray[6] = bytes[0];
		cachedByteArray[7] = bytes[1];
		cachedByteArray[8] = (byte)soundWeaponType;
		cachedByteArray[9] = (byte)soundSwing;
		cachedByteArray[10] = (flaming ? ((byte)1) : ((byte)0));
		NetworkManager.Instance.SendBasicMessage(reliable: false, NetworkManager.SendTarget.Others, null, cachedByteArray, PTTRNet.MessageTypePlayCustomHitSound);
	}

	/// <summary>
	/// Decodes the layout written by SendCustomHitSound. It needs at least 11 bytes so that the
	/// flaming flag at index 10 can be read; shorter data is ignored.
	/// </summary>
	public static void RecNetSendCustomHitSound(byte[] data, int dataLength)
	{
		if (dataLength <= 10)
		{
			return;
		}
		Vector3 position = JALVIRIOCompression.DecompressVector3From6Bytes(data, 0);
		short soundIndex = BitConverter.ToInt16(data, 6);
		byte weaponTypeByte = data[8];
		byte swingTypeByte = data[9];
		bool flaming = data[10] == 1;
		RecNetPlayCustomHitSound(position, SoundLibrary.SoundNameFromIndex(soundIndex), (WeaponSoundData.WeaponType)weaponTypeByte, (WeaponSoundData.SwingType)swingTypeByte, flaming);
	}

	/// <summary>
	/// Plays an unattached head-hit sound by name and returns false, playing nothing, when the name
	/// resolved from the index is null or empty.
	/// </summary>
	public static bool RecNetPlayCustomHitSound(Vector3 position, string soundName, WeaponSoundData.WeaponType weaponType, WeaponSoundData.SwingType swingType, bool flaming)
	{
		if (!string.IsNullOrEmpty(soundName))
		{
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(soundName), position, null, hasParams: true, WeaponSoundData.WeaponAttackParams, WeaponSoundData.GetAttackValues(weaponType, swingType, flaming ? 1f : 0f, headHit: true));
			return true;
		}
		return false;
	}

	/// <summary>
	/// Per-instance throttle by real time. The timestamp is stored before the sound type is
	/// checked, so a call that returns false because the type is None still delays the next hit
	/// sound.
	/// </summary>
	public virtual bool PlayHitSound(Vector3 position, bool isHead = false, float volume = 1f, Transform attachT = null, bool calcHitPoint = false, bool attachToAttachT = false, bool skipFrequencyCheck = false, bool canSync = false)
	{
		float realtimeSinceStartup = Time.realtimeSinceStartup;
		if (!skipFrequencyCheck && realtimeSinceStartup < lastHitSoundTime + SoundSettings.WeaponHitSoundMinFrequency)
		{
			return false;
		}
		lastHitSoundTime = realtimeSinceStartup;
		// calcHitPoint replaces the passed position with the first voxel weapon's position, or
		// this weapon's own position, and sets attachT to match. That transform is used only when
		// attachToAttachT is also true.
		if (calcHitPoint)
		{
			VoxelWeapon voxelWeapon = voxelWeapons[0];
			if (voxelWeapon)
			{
				attachT = voxelWeapon.transform;
			}
			else
			{
				attachT = base.transform;
			}
			position = attachT.position;
		}
		// A custom sound is played unattached and synced under its own name. Otherwise the
		// standard attack event is used, and a thrown gun swaps in soundWeaponTypeGunThrown.
		if (hasCustomHitSound)
		{
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(customHitSound), position, null, hasParams: true, WeaponSoundData.WeaponAttackParams, WeaponSoundData.GetAttackValues(soundWeaponType, soundSwing, flamingAsFloat, isHead, wasLastHeldByThisPlayer));
			if (canSync)
			{
				SendCustomHitSound(position, customHitSound);
			}
			return true;
		}
		if (soundWeaponType == WeaponSoundData.WeaponType.None)
		{
			return false;
		}
		JALVIRIOSoundManager.PlayOneShotSimple(wasLastHeldByThisPlayer ? WeaponSoundData.SoundPlayerWeaponAttack : WeaponSoundData.SoundWeaponAttack, position, attachToAttachT ? attachT : null, hasParams: true, WeaponSoundData.WeaponAttackParams, WeaponSoundData.GetAttackValues(isGun && thrown ? soundWeaponTypeGunThrown : soundWeaponType, soundSwing, flamingAsFloat, isHead, wasLastHeldByThisPlayer));
		if (canSync)
		{
			// The standard sound is synced by name, so receivers resolve it through SoundLibrary.
			SendCustomHitSound(position, wasLastHeldByThisPlayer ? "player_weapon_attack" : "weapon_attack");
		}
		return true;
	}

	/// <summary>
	/// Plays from the first voxel weapon, or from this transform; it plays nothing when
	/// soundWeaponType is None.
	/// </summary>
	public virtual bool PlayReloadSound(Vector3 position, float volume = 1f)
	{
		if (soundWeaponType == WeaponSoundData.WeaponType.None)
		{
			return false;
		}
		Transform soundTransform;
		VoxelWeapon voxelWeapon = voxelWeapons[0];
		if (voxelWeapon)
		{
			soundTransform = voxelWeapon.transform;
		}
		else
		{
			soundTransform = base.transform;
		}
		JALVIRIOSoundManager.PlayOneShotSimple(wasLastHeldByThisPlayer ? WeaponSoundData.SoundPlayerWeaponReload : WeaponSoundData.SoundWeaponReload, soundTransform.position, soundTransform, hasParams: true, WeaponSoundData.WeaponReloadParams, WeaponSoundData.GetReloadValues(soundWeaponType, flamingAsFloat));
		return true;
	}

	/// <summary>
	/// The base implementation never reports an explosion.
	/// </summary>
	public virtual bool GetRandomExplosionChance(float enemyExplodeChange)
	{
		return false;
	}
}
