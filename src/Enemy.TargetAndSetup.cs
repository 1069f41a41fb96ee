/*
 * Enemy's side of the targeting interface, its warp and teleport movement, and its setup on
 * enable. The position and state queries read fields that OnEnable fills, such as the head, hips
 * and shoot transforms, the hit ranges and the nav agent. OnEnable uses static fields shared by
 * every enemy, namely the cached sound objects, instanceSettings with readFromInstanceSettings,
 * EnemyRandomSeed and EnemyRequestedIndex. It consumes those values and resets the flag, seed and
 * index afterwards. SetupRandomSeed runs before the gold, scale, extra-object, appearance and
 * voice rolls, so a given seed leads to the same results in the same order. Warps run as
 * coroutines that finish with Teleport, which only acts on the host or in single player.
 */
using FMODUnity;
using Pathfinding;
using Pathfinding.RVO;
using System;
using System.Collections;
using System.Collections.Generic;
using TNet;
using UnityEngine;

public partial class Enemy : MonoBehaviour, IEnemyTarget
{
	/// <summary>
	/// Returns the local position, which equals the world position only when the enemy has no
	/// parent; other queries here compare it with world-space points such as head or hip positions.
	/// </summary>
	public Vector3 GetTargetPosition()
	{
		return base.transform.localPosition;
	}

	/// <summary>
	/// Fallback order is hipsTransform, then headTransform, then the hips object, then the enemy's
	/// own local position. Unity's bool conversion treats destroyed objects as missing, so a
	/// destroyed bone falls through to the next choice.
	/// </summary>
	public Vector3 GetBestPosition()
	{
		if (this.hipsTransform)
		{
			return this.hipsTransform.position;
		}
		if (this.headTransform)
		{
			return this.headTransform.position;
		}
		if (this.hips)
		{
			return this.hips.transform.position;
		}
		return base.transform.localPosition;
	}

	/// <summary>
	/// Follows the same order as GetBestPosition so the transform and the position agree. The last
	/// fallback returns the root transform, whose position is in world space rather than the local
	/// position GetBestPosition returns.
	/// </summary>
	public Transform GetBestPositionTransform()
	{
		if (this.hipsTransform)
		{
			return this.hipsTransform;
		}
		if (this.headTransform)
		{
			return this.headTransform;
		}
		if (this.hips)
		{
			return this.hips.transform;
		}
		return base.transform;
	}

	/// <summary>
	/// Without a shoot point, one unit above the target position is used; for example, (3, 0, 5)
	/// becomes (3, 1, 5).
	/// </summary>
	public Vector3 GetTargetShootPosition()
	{
		if (this.shootPosition)
		{
			return this.shootPosition.position;
		}
		Vector3 result = this.GetTargetPosition();
		result.y += 1f;
		return result;
	}

	public Transform GetTargetShootPointTransform()
	{
		if (this.shootPosition)
		{
			return this.shootPosition;
		}
		return base.transform;
	}

	/// <summary>
	/// Falls back to the root local position when no head is assigned, so the look-at point is then
	/// at foot level rather than head height.
	/// </summary>
	public Vector3 GetTargetLookAtPosition()
	{
		if (this.headTransform != null)
		{
			return this.headTransform.position;
		}
		return base.transform.localPosition;
	}

	public Vector3 GetLookDirection()
	{
		if (this.headTransform != null)
		{
			return this.headTransform.forward;
		}
		return base.transform.forward;
	}

	public float GetTargetAttackDistance()
	{
		return this.hitEnemyRange;
	}

	/// <summary>
	/// Returns the cached square of the hit range. OnEnable sets both values together for big
	/// enemies, so the two must stay consistent.
	/// </summary>
	public float GetTargetAttackDistanceSqr()
	{
		return this.hitEnemyRangeSqr;
	}

	/// <summary>
	/// The squared distance avoids a square root. Callers compare it with
	/// GetTargetAttackDistanceSqr, not with the plain range.
	/// </summary>
	public float DistanceToPointSqr(Vector3 point)
	{
		return (point - base.transform.localPosition).sqrMagnitude;
	}

	public Enemy GetEnemy()
	{
		return this;
	}

	/// <summary>
	/// The null check uses Unity's overloaded equality, so a destroyed component reports false even
	/// before the destroyed flag is set.
	/// </summary>
	public bool Exists()
	{
		return this != null && !this.destroyed;
	}

	public bool IsActive()
	{
		return !this.isDead;
	}

	/// <summary>
	/// Also true for enemies that are still alive but knocked down, unlike IsDead.
	/// </summary>
	public bool IsDown()
	{
		return this.isDead || this.IsKnockedDown;
	}

	public bool IsDead()
	{
		return this.isDead;
	}

	public bool InCombat()
	{
		return this.inCombat && !this.isDead;
	}

	/// <summary>
	/// Multiplayer clients read the clientIsFightingAPlayer flag instead of checking their own
	/// target. The host checks that the target is the local player by reference, using the cast to
	/// object. target.Equals(null) catches a destroyed Unity object behind the interface reference.
	/// </summary>
	public bool IsFightingPlayer()
	{
		return NetworkManager.IsMultiplayerAndNotHost ? this.clientIsFightingAPlayer : (this.target != null && !this.target.Equals(null) && this.target == (object)CharacterManager.player);
	}

	/// <summary>
	/// Unlike IsFightingPlayer, any player counts, not only the local one.
	/// </summary>
	public bool IsFightingAPlayer()
	{
		return this.target != null && !this.target.Equals(null) && this.target.IsAPlayer();
	}

	/// <summary>
	/// Looks up the TNObject lazily and caches it; an enemy with no TNObject reports id 0.
	/// </summary>
	public uint GetNetworkID()
	{
		if (this.tnObject == null)
		{
			this.tnObject = base.GetComponent<TNObject>();
			if (this.tnObject == null)
			{
				return 0U;
			}
		}
		return this.tnObject.uid;
	}

	/// <summary>
	/// Fixed answers that mark an enemy, as opposed to a player, through the target interface.
	/// </summary>
	public ulong GetPlayerID()
	{
		return 0UL;
	}

	public bool IsLocalPlayer()
	{
		return false;
	}

	public bool IsAPlayer()
	{
		return false;
	}

	public bool IsInShop()
	{
		return false;
	}

	public bool HasSetup()
	{
		return true;
	}

	public Vector3 GetVelocity()
	{
		return this.Velocity;
	}

	public virtual Vector3 GetTargetPoint()
	{
		Vector3 localPosition = this.xform.localPosition;
		// The target point is raised 1.5 above the position, the same height offset used in
		// the warp routines.
		localPosition.y += 1.5f;
		return localPosition;
	}

	/// <summary>
	/// Because OnEnable sets xform to this same transform, the result is (0, 1.5, 0) unless a
	/// subclass overrides GetTargetPoint.
	/// </summary>
	public Vector3 GetOffsetTargetPointToTargetPositionOffset()
	{
		return this.GetTargetPoint() - this.GetTargetPosition();
	}

	/// <summary>
	/// Counts as stuck as long as at least one body part is counted as stuck.
	/// </summary>
	public bool IsStuck()
	{
		return this.numStuckBodyparts > 0;
	}

	/// <summary>
	/// Does nothing without a target. The target's position is captured once here, so the landing
	/// point does not follow the target's later movement.
	/// </summary>
	public void WarpToTarget(float travelTime = 1.2f)
	{
		if (this.Target != null)
		{
			base.StartCoroutine(this.WarpToTargetRoutine(travelTime, this.Target.GetTargetPosition()));
		}
	}

	public void WarpToPoint(Vector3 point, float travelTime = 1.2f)
	{
		base.StartCoroutine(this.WarpToPointRoutine(travelTime, point));
	}

	/// <summary>
	/// On multiplayer clients the routine ends at once; only the host or single player runs the
	/// effects and moves the enemy. With the default travel time of 1.2, the warp-out appears at
	/// once. The warp-in appears once travelTime drops to 0.7, about 0.5 s later, and the teleport
	/// follows about 0.7 s after that. If travelTime starts at 0.7 or less, the warp-in appears
	/// without waiting.
	/// </summary>
	public IEnumerator WarpToTargetRoutine(float travelTime, Vector3 targetPosition)
	{
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			EntityManager.CreateWarpOut(base.transform.position + PrideTor.Vector3Up, PrideTor.QuaternionIdentity, this, true);
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("WarpOut"), base.transform.position + PrideTor.Vector3Up, null, false, null, null, false, false, null);
			Vector3 landingPosition = targetPosition;
			// The random offset of up to ±4 on x and z is snapped back onto the nearest walkable
			// point. The lift of 1 here plus 1.5 before teleporting puts the enemy 2.5 units above
			// that point.
			landingPosition.x += UnityEngine.Random.Range(-4f, 4f);
			landingPosition.z += UnityEngine.Random.Range(-4f, 4f);
			landingPosition = ModuleLevelGenerator.GetNearestWalkablePoint(landingPosition);
			landingPosition.y += 1f;
			while (travelTime > 0.7f)
			{
				travelTime -= Time.deltaTime;
				yield return null;
			}
			EntityManager.CreateWarpIn(landingPosition, PrideTor.QuaternionIdentity, true);
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("WarpIn"), targetPosition, null, false, null, null, false, false, null);
			while (travelTime > 0f)
			{
				travelTime -= Time.deltaTime;
				yield return null;
			}
			// An enemy that died or is about to die during the delay keeps its place, but the warp
			// effects have already played.
			if (!this.IsDeadOrWillDie())
			{
				landingPosition.y += 1.5f;
				this.Teleport(landingPosition);
			}
		}
		yield break;
	}

	/// <summary>
	/// Works like WarpToTargetRoutine with the same 0.7 timing split and the same 2.5 total lift.
	/// It has no host check, no random offset and no sounds.
	/// </summary>
	public IEnumerator WarpToPointRoutine(float travelTime, Vector3 targetPosition)
	{
		EntityManager.CreateWarpOut(base.transform.position + PrideTor.Vector3Up, PrideTor.QuaternionIdentity, this, true);
		Vector3 landingPosition = targetPosition;
		landingPosition = ModuleLevelGenerator.GetNearestWalkablePoint(landingPosition);
		landingPosition.y += 1f;
		while (travelTime > 0.7f)
		{
			travelTime -= Time.deltaTime;
			yield return null;
		}
		EntityManager.CreateWarpIn(landingPosition, PrideTor.QuaternionIdentity, true);
		while (travelTime > 0f)
		{
			travelTime -= Time.deltaTime;
			yield return null;
		}
		if (!this.IsDeadOrWillDie())
		{
			landingPosition.y += 1.5f;
			this.Teleport(landingPosition);
		}
		yield break;
	}

	/// <summary>
	/// Only the host or single player acts. The current path is cleared first. The transform itself
	/// moves only while in combat, while the RVO controller moves whenever one is present. A
	/// guarding enemy then resumes heading to the last recorded player position.
	/// </summary>
	public virtual void Teleport(Vector3 position)
	{
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			this.ClearPath();
			if (this.InCombat())
			{
				base.transform.localPosition = position;
			}
			if (this.rvoController)
			{
				this.rvoController.Teleport(position);
			}
			if (this.isGuardingPlayer)
			{
				this.SetDestination(this.previousClosestPlayerPosForFollow);
			}
		}
	}

	/// <summary>
	/// Uses navMeshAgent, which OnEnable assigns from the nav agent it spawns, so this property and
	/// the path queries below only work after OnEnable.
	/// </summary>
	public bool ApplyGravityToNavAgent
	{
		get
		{
			return this.navMeshAgent.applyGravity;
		}
		set
		{
			this.navMeshAgent.applyGravity = value;
		}
	}

	public bool HasPath()
	{
		return this.navMeshAgent.hasPath;
	}

	public float RemainingPathDistance()
	{
		return this.navMeshAgent.remainingDistance;
	}

	/// <summary>
	/// Both the flag and an actual shield object are needed.
	/// </summary>
	public bool HasShield()
	{
		return this.hasShield && this.shield != null;
	}

	public virtual bool WillMoveBeforeCombat()
	{
		// In the arena, every enemy counts as moving before combat, whatever its own settings are.
		return this.followPreCombatMovePoints || this.randomlyMoveBeforeCombat || this.hasStartTarget || this.externallyControlledPreCombatMovement || GameManager.IsArena;
	}

	/// <summary>
	/// Runs once per enemy, guarded by hasSetupRandomSeed. In multiplayer, an enemy with no default
	/// seed uses the shared static seed, drawing 0 to 19999 if none is set. It adds the offset and
	/// resets the static seed to -1, so the next enemy rolls a new one. Otherwise the seed is
	/// defaultRandomSeed times the session seed plus the offset, for example 3 * 100 + 0 = 300.
	/// </summary>
	protected void SetupRandomSeed(int offset = 0)
	{
		if (this.hasSetupRandomSeed)
		{
			return;
		}
		this.hasSetupRandomSeed = true;
		if (NetworkManager.IsMultiplayer)
		{
			if (this.defaultRandomSeed < 0)
			{
				if (Enemy.EnemyRandomSeed < 0)
				{
					Enemy.EnemyRandomSeed = UnityEngine.Random.Range(0, 20000);
				}
				this.usedRandomSeed = Enemy.EnemyRandomSeed + offset;
				UnityEngine.Random.InitState(this.usedRandomSeed);
				Enemy.EnemyRandomSeed = -1;
				return;
			}
			this.usedRandomSeed = this.defaultRandomSeed * NetworkManager.SessionRandomSeed + offset;
			UnityEngine.Random.InitState(this.usedRandomSeed);
			return;
		}
		else
		{
			// In single player, a pending static seed is used once and then cleared. Otherwise
			// defaultRandomSeed is only recorded and Unity's random state is left as it is.
			if (Enemy.EnemyRandomSeed >= 0)
			{
				this.usedRandomSeed = Enemy.EnemyRandomSeed + offset;
				UnityEngine.Random.InitState(this.usedRandomSeed);
				Enemy.EnemyRandomSeed = -1;
				return;
			}
			this.usedRandomSeed = this.defaultRandomSeed;
			return;
		}
	}

	protected virtual void OnEnable()
	{
		// Only the code inside this block needs play mode; the steps from the LivingDead check
		// onward run on every enable.
		if (Application.isPlaying)
		{
			// The shared sound objects are looked up only for the first enemy enabled and then
			// reused by every later enemy.
			if (!Enemy.HasGotCommonSoundObjects)
			{
				Enemy.enemyHurtSoundObject = SoundLibrary.GetSound(Enemy.EnemyHurtSound);
				Enemy.enemyDieSoundObject = SoundLibrary.GetSound(Enemy.EnemyDieSound);
				Enemy.enemyAttackSoundObject = SoundLibrary.GetSound(Enemy.EnemyAttackSound);
				Enemy.enemyDetectSoundObject = SoundLibrary.GetSound(Enemy.EnemyDetectSound);
				Enemy.enemyLoopSoundObject = SoundLibrary.GetSound(Enemy.EnemyLoopSound);
				Enemy.enemyFireStartSoundObject = SoundLibrary.GetSound(Enemy.EnemyFireStartSound);
				Enemy.enemyFireSoundObject = SoundLibrary.GetSound(Enemy.EnemyFireSound);
				Enemy.enemyFireEndSoundObject = SoundLibrary.GetSound(Enemy.EnemyFireEndSound);
				Enemy.HasGotCommonSoundObjects = true;
			}
			this.xform = base.transform;
			this.capsuleCollider = base.GetComponent<CapsuleCollider>();
			this.hasCapsuleCollider = (this.capsuleCollider != null);
			// Converted once here; for example, 90 degrees becomes about 1.5708 radians.
			this.maxAttackAngleRads = this.maxAttackAngle * Mathf.Deg2Rad;
			if (NetworkManager.IsMultiplayerAndNotHost && this.netClientUpdates == null)
			{
				// Clients allocate the update buffer once and keep it across later enables.
				this.netClientUpdates = new Enemy.NetClientUpdate[NetClientUpdatesBufferLength];
			}
			if (GameManager.IsUGC && this.shardLord && LevelModifiers.IsModifierSet(LevelModifiers.Modifier.NoWeapons, false))
			{
				this.defaultWeapon = null;
				this.defaultShield = null;
			}
			// Humans waiting in a shrink-capsule non-combat pose get a capsule 0.5 high. The
			// original height is kept so it can be restored.
			if (this.hasCapsuleCollider && this.isHuman && !this.inCombat && this.nonCombatAnimaton != null && this.nonCombatAnimaton.shrinkCapsule)
			{
				this.originalCapsuleHeight = this.capsuleCollider.height;
				this.capsuleCollider.height = 0.5f;
			}
			this.vemc = base.GetComponent<VoxelElementMeshCombined>();
			// A combined mesh component that is disabled is treated as absent.
			if (this.vemc && !this.vemc.enabled)
			{
				this.vemc = null;
			}
			this.SubclassEnemyInit();
			this.animatorControllerNonCombat = this.animatorControllerComplete;
			this.lastReceivedPosition = base.transform.localPosition;
			this.lastReceivedRotation = base.transform.localRotation;
			// MaxSpeedRCP is 1 / maxSpeed. A maxSpeed of 0 gives infinity as a float result rather
			// than an exception.
			if (this.getMaxSpeedFromDifficultyManager)
			{
				this.maxSpeed = DifficultyManager.GetStandardMaxSpeedForMode();
			}
			this.standardSpeed = this.maxSpeed;
			this.MaxSpeedRCP = 1f / this.maxSpeed;
			DynamicOptimiser.IgnoreFrame = true;
			// instanceSettings is static. Unless readFromInstanceSettings is set, it is rebuilt
			// from this enemy's own settings. If that flag is false and enemySettings is null, the
			// settings left from the previously enabled enemy are applied.
			if (!Enemy.readFromInstanceSettings && this.enemySettings != null)
			{
				Enemy.instanceSettings = new Enemy.EnemyInstanceSettings();
				EnemySettings.Copy(ref this.enemySettings.enemyInstanceSettings, ref Enemy.instanceSettings);
			}
			bool customScaleOn = false;
			float customMin = 0.925f;
			float customMax = 1.03f;
			// Most fields are overwritten outright. The non-combat animation, appearance,
			// emotional state and faction keep values already set on the instance, and several
			// boolean flags are ORed, so the instance or the settings can turn them on.
			if (Enemy.instanceSettings != null)
			{
				if (this.nonCombatAnimaton == null)
				{
					this.nonCombatAnimaton = Enemy.instanceSettings.nonCombatAnimaton;
				}
				if (this.eAppearance == EnemyAppearance.EnumEnemyAppearance.None)
				{
					this.eAppearance = Enemy.instanceSettings.eAppearance;
				}
				this.health = Enemy.instanceSettings.health;
				this.overrideSpeed = Enemy.instanceSettings.overrideSpeed;
				this.attackDamageMultiplier = Enemy.instanceSettings.attackDamageMultiplier;
				this.attackSpeedMultiplier = Enemy.instanceSettings.attackSpeedMultiplier;
				this.thrownDamageMultiplier = Enemy.instanceSettings.thrownDamageMultiplier;
				this.enemyReceivedDamageMultiplier = Enemy.instanceSettings.enemyReceivedDamageMultiplier;
				this.extraAttackRange = Enemy.instanceSettings.extraAttackRange;
				this.fireDamageReceivedMultiplier = Enemy.instanceSettings.fireDamageReceivedMultiplier;
				this.poisonDamageReceivedMultiplier = Enemy.instanceSettings.poisonDamageReceivedMultiplier;
				this.canBeKnockedDown = Enemy.instanceSettings.canBeKnockedDown;
				this.knockbackMultiplier = Enemy.instanceSettings.knockbackMultiplier;
				this.dropsWeaponOnKnockDown = Enemy.instanceSettings.dropsWeaponOnKnockDown;
				this.bonesCantBreakWhileAlive = Enemy.instanceSettings.bonesCantBreakWhileAlive;
				this.survivesBrainDamage = Enemy.instanceSettings.survivesBrainDamage;
				this.canPickUpWeapons = Enemy.instanceSettings.canPickUpWeapons;
				this.emotionalState = ((this.emotionalState != Enemy.EmotionalState.Normal) ? this.emotionalState : Enemy.instanceSettings.emotionalState);
				this.addPowerOnDeath = Enemy.instanceSettings.addPowerOnDeath;
				this.swingEverySeconds = Enemy.instanceSettings.swingEverySeconds;
				this.stopChasingPlayerAfterTime = Enemy.instanceSettings.stopChasingPlayerAfterTime;
				this.boxer = Enemy.instanceSettings.boxer;
				this.boxerGloves = Enemy.instanceSettings.boxerGloves;
				this.explodeOnHits = Enemy.instanceSettings.explodeOnHits;
				this.explodeChance = Enemy.instanceSettings.explodeChance;
				this.goldDropMin = Enemy.instanceSettings.goldDropMin;
				this.goldDropMax = Enemy.instanceSettings.goldDropMax;
				this.energyDropChance = Enemy.instanceSettings.energyDropChance;
				this.energyDropMin = Enemy.instanceSettings.energyDropMin;
				this.energyDropMax = Enemy.instanceSettings.energyDropMax;
				this.koTimeMin = Enemy.instanceSettings.koTimeMin;
				this.koTimeMax = Enemy.instanceSettings.koTimeMax;
				this.powerToAddOnDeath = Enemy.instanceSettings.powerToAddOnDeath;
				this.useVisionCone = Enemy.instanceSettings.useVisionCone;
				this.visionConeRange = Enemy.instanceSettings.visionConeRange;
				this.visionConeActiveBeforeCombat = Enemy.instanceSettings.visionConeActiveBeforeCombat;
				this.useProximitySphere = Enemy.instanceSettings.useProximitySphere;
				this.proximitySphereRange = Enemy.instanceSettings.proximitySphereRange;
				this.proximitySphereActiveBeforeCombat = Enemy.instanceSettings.proximitySphereActiveBeforeCombat;
				this.canFaceHold = Enemy.instanceSettings.canFaceHold;
				this.canArmCutReact = Enemy.instanceSettings.canArmCutReact;
				this.extraObjects = Enemy.instanceSettings.extraObjects;
				this.quickPrepareAttackOutsideRange = Enemy.instanceSettings.quickPrepareAttackOutsideRange;
				this.slowWhenNotFacingTarget = Enemy.instanceSettings.slowWhenNotFacingTarget;
				this.rotationSpeed = Enemy.instanceSettings.rotationSpeed;
				this.randomlyMoveBeforeCombat = (this.randomlyMoveBeforeCombat || Enemy.instanceSettings.randomlyMoveBeforeCombat);
				this.baseImpactForce = Enemy.instanceSettings.baseImpactForce;
				this.weakToPowerAttacks = Enemy.instanceSettings.weakToPowerAttacks;
				this.beneathIntensity = Enemy.instanceSettings.beneathIntensity;
				this.beneathIntensityTier = Enemy.instanceSettings.beneathIntensityTier;
				this.canPlantBombExplode = Enemy.instanceSettings.canPlantBombExplode;
				this.canKnockdownFromImpacter = Enemy.instanceSettings.canKnockdownFromImpacter;
				this.isPursuerTrickster = Enemy.instanceSettings.isPursuerTrickster;
				customScaleOn = Enemy.instanceSettings.useCustomScale;
				customMin = Enemy.instanceSettings.customScaleMin;
				customMax = Enemy.instanceSettings.customScaleMax;
				if (Enemy.instanceSettings.overrideSoundType)
				{
					this.thisSoundType = Enemy.instanceSettings.soundType;
				}
				if (Enemy.instanceSettings.overrideSubSoundType)
				{
					this.thisSubSoundType = Enemy.instanceSettings.subSoundType;
				}
				this.faction = ((this.faction >= 0) ? this.faction : Enemy.instanceSettings.faction);
				this.attackPlayerFirst = (this.attackPlayerFirst || Enemy.instanceSettings.attackPlayerFirst);
				this.ragdolledAtStart = (this.ragdolledAtStart || Enemy.instanceSettings.ragdolledAtStart);
				this.targetsTargetThis = (this.targetsTargetThis || Enemy.instanceSettings.targetsTargetThis);
			}
			else
			{
				Debug.Log("instanceSettings is null for enemy " + base.name);
			}
			// Applied after the settings copy so it overrides any faction read from them.
			if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.EveryoneHatesMe, false))
			{
				this.faction = 1;
			}
			// The flag is reset so that the next enemy rebuilds the static settings from its own
			// data.
			Enemy.readFromInstanceSettings = false;
			this.SetupPlayerTriggers();
			if (GameManager.IsArena)
			{
				this.nonCombatAnimaton = null;
				this.sittingOnWeapon = null;
			}
			if (GameManager.IsBeneath && NetworkManager.IsMultiplayer)
			{
				// Indexed by player count minus one; for example, two players use entry 1. The
				// table needs an entry for every possible player count.
				this.health *= Enemy.BeneathMultiplayerHealthModifier[NetworkManager.Instance.numPlayers - 1];
			}
			// Recorded after the multiplayer scaling, so it is the health this enemy actually
			// starts with.
			this.originalHealth = this.health;
			this.hasStartTarget = (this.startTarget != null);
			this.voxelElements = base.GetComponentsInChildren<VoxelElement>();
			// The punch weapon must hold at least two voxel weapons: entry 0 is used for the left
			// hand and entry 1 for the right.
			if (this.leftHandPunchWeapon)
			{
				this.leftHandVoxelWeapons = new VoxelWeapon[]
				{
					this.leftHandPunchWeapon.voxelWeapons[0]
				};
				this.rightHandVoxelWeapons = new VoxelWeapon[]
				{
					this.leftHandPunchWeapon.voxelWeapons[1]
				};
			}
			int voxelElementCount = this.voxelElements.Length;
			// headTransform must be assigned here. If the head has its own voxel element, only
			// that element is marked alive and managing. Otherwise every element is marked alive,
			// and each character-base element manages the enemy. If none is a character base, the
			// first element manages it.
			VoxelElement headVoxelElement = this.headTransform.GetComponent<VoxelElement>();
			if (headVoxelElement)
			{
				headVoxelElement.manageEnemy = true;
				headVoxelElement.hasAliveEnemy = true;
			}
			else
			{
				bool foundCharacterBase = false;
				for (int i = 0; i < voxelElementCount; i++)
				{
					this.voxelElements[i].hasAliveEnemy = true;
					if (this.voxelElements[i].characterBase)
					{
						this.voxelElements[i].manageEnemy = true;
						foundCharacterBase = true;
					}
				}
				if (!foundCharacterBase && voxelElementCount > 0 && this.voxelElements[0] != null)
				{
					this.voxelElements[0].manageEnemy = true;
				}
			}
			this.SetupRandomSeed(0);
			// Integer Random.Range excludes its maximum, so the +1 makes the range inclusive; min
			// 2 and max 5 give 2 to 5. Random.value can return exactly 1, so an energy chance of 1
			// always drops energy.
			this.goldDropAmount = UnityEngine.Random.Range(this.goldDropMin, this.goldDropMax + 1);
			if (this.energyDropChance > 0f && UnityEngine.Random.value <= this.energyDropChance)
			{
				this.energyDropAmount = UnityEngine.Random.Range(this.energyDropMin, this.energyDropMax + 1);
			}
			for (int j = 0; j < voxelElementCount; j++)
			{
				this.voxelElements[j].originalVoxelElement = true;
			}
			// Priority is the non-combat animation's limits, then the custom range, then the
			// defaults of 0.925 to 1.03.
			float minScale;
			float maxScale;
			if (customScaleOn)
			{
				minScale = customMin;
				maxScale = customMax;
			}
			else
			{
				minScale = 0.925f;
				maxScale = 1.03f;
			}
			if (!LevelModifiers.IsModifierSet(LevelModifiers.Modifier.LivingDead, false) && this.nonCombatAnimaton != null)
			{
				// Array.Resize allocates a new array, so appending the non-combat extras does not
				// change the array shared through the settings. extraObjects must be non-null
				// here.
				if (this.nonCombatAnimaton.extraObjects != null && this.nonCombatAnimaton.extraObjects.Length != 0)
				{
					int oldExtraObjectCount = this.extraObjects.Length;
					int nonCombatExtraObjectCount = this.nonCombatAnimaton.extraObjects.Length;
					Array.Resize<Enemy.ExtraObject>(ref this.extraObjects, oldExtraObjectCount + nonCombatExtraObjectCount);
					for (int k = 0; k < nonCombatExtraObjectCount; k++)
					{
						this.extraObjects[oldExtraObjectCount + k] = this.nonCombatAnimaton.extraObjects[k];
					}
				}
				if (this.nonCombatAnimaton.limitScale)
				{
					minScale = this.nonCombatAnimaton.scaleMin;
					maxScale = this.nonCombatAnimaton.scaleMax;
				}
			}
			if (this.thisEnemyType == Enemy.Type.Normal || this.thisEnemyType == Enemy.Type.Muscles || this.thisEnemyType == Enemy.Type.BigGuy || this.thisEnemyType == Enemy.Type.PegLeg || this.thisEnemyType == Enemy.Type.HookHand)
			{
				float randomScale;
				// Big guys use 1.3 to 1.35, multiplied by the custom bounds when those are on;
				// custom bounds of 1.0 and 1.0 keep 1.3 to 1.35.
				if (this.thisEnemyType == Enemy.Type.BigGuy)
				{
					if (customScaleOn)
					{
						randomScale = PrideTor.Lerp(1.3f * minScale, 1.35f * maxScale, SmoothCos(UnityEngine.Random.value));
					}
					else
					{
						randomScale = PrideTor.Lerp(1.3f, 1.35f, SmoothCos(UnityEngine.Random.value));
					}
				}
				else
				{
					randomScale = PrideTor.Lerp(minScale, maxScale, SmoothCos(UnityEngine.Random.value));
				}
				// Scale is uniform. A resulting y scale above 1.1 later marks the enemy
				// as a big guy.
				base.transform.localScale = new Vector3(randomScale, randomScale, randomScale);
			}
			// Each extra object passes its chance roll independently. It is then attached to every
			// voxel element whose name matches its body part.
			int extraObjectCount = this.extraObjects.Length;
			if (extraObjectCount > 0)
			{
				for (int l = 0; l < extraObjectCount; l++)
				{
					if (UnityEngine.Random.value < this.extraObjects[l].chance)
					{
						string value = ExtraEnemyObject.BodyPartNames[(int)this.extraObjects[l].extraEnemyObject.bodypart];
						for (int m = 0; m < voxelElementCount; m++)
						{
							if (value == this.voxelElements[m].name)
							{
								if (this.voxelElements[m].extraObjects == null)
								{
									this.voxelElements[m].extraObjects = new System.Collections.Generic.List<Enemy.ExtraObject>(1);
								}
								if (this.voxelElements[m].randomExtraObjectNumbers == null)
								{
									// The index array is sized once, on the element's first match,
									// to the existing count plus all candidates. The option index
									// is stored at the list's current count before Add, so index
									// and list entry line up. Objects without options get index 0.
									this.voxelElements[m].randomExtraObjectNumbers = new int[this.voxelElements[m].extraObjects.Count + extraObjectCount];
								}
								this.voxelElements[m].randomExtraObjectNumbers[this.voxelElements[m].extraObjects.Count] = ((this.extraObjects[l].extraEnemyObjectOptions == null) ? 0 : UnityEngine.Random.Range(0, this.extraObjects[l].extraEnemyObjectOptions.Length));
								this.voxelElements[m].extraObjects.Add(this.extraObjects[l]);
							}
						}
					}
				}
			}
		}
		// Under LivingDead, no enemy uses a non-combat animation. The host or single player
		// replaces the reference with its own copy. A client keeps the original in
		// nonCombatAnimaton and stores its copy separately.
		if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.LivingDead, false))
		{
			this.nonCombatAnimaton = null;
		}
		else if (this.nonCombatAnimaton && NetworkManager.IsSinglePlayerOrHost)
		{
			this.nonCombatAnimaton = UnityEngine.Object.Instantiate<EnemyNonCombatAnimation>(this.nonCombatAnimaton);
		}
		else if (this.nonCombatAnimaton && NetworkManager.IsMultiplayerAndNotHost)
		{
			this.nonCombatAnimatonClient = UnityEngine.Object.Instantiate<EnemyNonCombatAnimation>(this.nonCombatAnimaton);
		}
		else
		{
			this.nonCombatAnimaton = null;
		}
		// A requested slot is consumed once and reset. Without one, the enemy only registers if it
		// has no index yet, so enabling it again does not add it twice.
		if (Enemy.EnemyRequestedIndex >= 0)
		{
			this.enemyIndex = CharacterManager.AddEnemy(this, (short)Enemy.EnemyRequestedIndex);
		}
		else if (this.enemyIndex < 0)
		{
			this.enemyIndex = CharacterManager.AddEnemy(this, -1);
		}
		Enemy.EnemyRequestedIndex = -1;
		int node = 0;
		// Only the Human, Zombie, TentacleMutant and Gremlin sound types with a Default or Female
		// subtype get a voice variant. Gremlins ignore the female subtype.
		bool picksVoiceVariant = false;
		if ((this.thisSoundType == Enemy.SoundType.Human || this.thisSoundType == Enemy.SoundType.Zombie || this.thisSoundType == Enemy.SoundType.TentacleMutant || this.thisSoundType == Enemy.SoundType.Gremlin) && (this.thisSubSoundType == Enemy.SubSoundType.Default || this.thisSubSoundType == Enemy.SubSoundType.Female))
		{
			picksVoiceVariant = true;
		}
		if (this.applyAppearance)
		{
			// The appearance seed is drawn before the voice roll. Turning applyAppearance on or
			// off therefore changes which variant the same seed produces.
			this.appearanceRNG.SetSeed(UnityEngine.Random.Range(0, 4096));
			this.ApplyAppearance();
		}
		if (picksVoiceVariant)
		{
			if (this.thisSoundType == Enemy.SoundType.Human)
			{
				if (this.thisSubSoundType == Enemy.SubSoundType.Female)
				{
					node = UnityEngine.Random.Range(0, SoundSettings.NumHumanFemaleSoundVariants);
				}
				else
				{
					node = UnityEngine.Random.Range(0, SoundSettings.NumHumanSoundVariants);
				}
			}
			else if (this.thisSoundType == Enemy.SoundType.Zombie)
			{
				if (this.thisSubSoundType == Enemy.SubSoundType.Female)
				{
					node = UnityEngine.Random.Range(0, SoundSettings.NumZombieFemaleSoundVariants);
				}
				else
				{
					node = UnityEngine.Random.Range(0, SoundSettings.NumZombieSoundVariants);
				}
			}
			else if (this.thisSoundType == Enemy.SoundType.TentacleMutant)
			{
				if (this.thisSubSoundType == Enemy.SubSoundType.Female)
				{
					node = UnityEngine.Random.Range(0, SoundSettings.NumTentacleMutantFemaleSoundVariants);
				}
				else
				{
					node = UnityEngine.Random.Range(0, SoundSettings.NumTentacleMutantSoundVariants);
				}
			}
			else if (this.thisSoundType == Enemy.SoundType.Gremlin)
			{
				node = UnityEngine.Random.Range(0, SoundSettings.GremlinSoundVariants);
			}
		}
		// The remap happens after the variant is picked, so Beneath humans draw from the human
		// variant counts.
		if (this.thisSoundType == Enemy.SoundType.Human && GameManager.IsBeneath)
		{
			this.thisSoundType = Enemy.SoundType.BeneathHuman;
		}
		// Each parameter set starts as sound type, subtype and variant. The loop set also holds an
		// in-combat flag in slot 3 and a moving flag in slot 4, which default to 1 and 0.
		this.soundTypeParameterValues[0] = (int)this.thisSoundType;
		this.soundTypeParameterValues[1] = (int)this.thisSubSoundType;
		this.soundTypeParameterValues[2] = node;
		this.killedSoundTypeParameterValues[0] = (int)this.thisSoundType;
		this.killedSoundTypeParameterValues[1] = (int)this.thisSubSoundType;
		this.killedSoundTypeParameterValues[2] = node;
		this.attackSoundTypeParameterValues[0] = (int)this.thisSoundType;
		this.attackSoundTypeParameterValues[1] = (int)this.thisSubSoundType;
		this.attackSoundTypeParameterValues[2] = node;
		this.loopSoundTypeParameterValues[0] = (int)this.thisSoundType;
		this.loopSoundTypeParameterValues[1] = (int)this.thisSubSoundType;
		this.loopSoundTypeParameterValues[2] = node;
		this.loopSoundTypeParameterValues[3] = 1f;
		this.loopSoundTypeParameterValues[4] = 0f;
		this.tnObject = base.GetComponent<TNObject>();
		this.thisRigidbody = base.GetComponent<Rigidbody>();
		if (!this.thisAnimator)
		{
			this.thisAnimator = base.GetComponent<Animator>();
		}
		this.ragdoll = base.GetComponent<Ragdoll>();
		this.hasRagdoll = (this.ragdoll != null);
		this.hasAnimator = (this.thisAnimator != null);
		if (this.hasAnimator && this.doAnimatorControllerChanges)
		{
			this.ChangeAnimatorController(this.animatorControllerNonCombat, false);
			this.SetAnimatorLayerWeight(2, 1f);
			this.SetAnimatorLayerWeight(3, 1f);
		}
		// Only the multiplayer host allocates ragdoll sync buffers. Each synced body gets one
		// position and two ushorts each for rotation, velocity and angular velocity; 10 bodies
		// give 20 ushorts per array.
		if (this.hasRagdoll && NetworkManager.IsMultiplayerAndHost)
		{
			int syncedBodyCount = this.ragdoll.ragdollRigidbodiesToSync.Length;
			this.netRagdollPositions = new Vector3[syncedBodyCount];
			this.netRagdollRotations = new ushort[syncedBodyCount * 2];
			this.netRagdollVelocities = new ushort[syncedBodyCount * 2];
			this.netRagdollAngularVelocities = new ushort[syncedBodyCount * 2];
		}
		if (this.thisRigidbody)
		{
			this.rigidbodyMass = this.thisRigidbody.mass;
			this.thisRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
		}
		this.SetFace((this.emotionalState == Enemy.EmotionalState.Normal) ? Face.Normal : Face.Angry);
		if (this.leftHandPunchWeapon)
		{
			this.leftHandPunchWeapon.characterHolding = this;
		}
		if (this.boxerGloves)
		{
			// Needs thisAnimator. GetBoneTransform returns null for a non-humanoid rig, which is
			// why each hand is checked.
			Transform leftHand = this.thisAnimator.GetBoneTransform(HumanBodyBones.LeftHand);
			Transform rightHand = this.thisAnimator.GetBoneTransform(HumanBodyBones.RightHand);
			if (leftHand)
			{
				leftHand.localScale = Enemy.BoxerHandScale;
			}
			if (rightHand)
			{
				rightHand.localScale = Enemy.BoxerHandScale;
			}
		}
		// The RichAI agent and RVO controller live on a separately instantiated object that starts
		// at the enemy's pose. Each enable spawns a fresh copy from the prefab.
		GameObject navAgentObject = UnityEngine.Object.Instantiate<GameObject>((this.customNavAgentPrefab != null) ? this.customNavAgentPrefab : EntityManager.Instance.enemyNavAgentPrefab);
		this.navMeshAgentTransform = navAgentObject.transform;
		this.navMeshAgentTransform.localPosition = base.transform.localPosition;
		this.navMeshAgentTransform.localRotation = base.transform.localRotation;
		this.navMeshAgent = navAgentObject.GetComponent<RichAI>();
		this.rvoController = navAgentObject.GetComponent<RVOController>();
		this.rvoController.locked = GameManager.IsBeneath;
		this.navMeshAgent.useTargetPosition = true;
		this.navMeshAgent.raycastingForGroundPlacement = false;
		this.navMeshAgent.slowWhenNotFacingTarget = this.slowWhenNotFacingTarget;
		this.navMeshAgent.rotationSpeed = this.rotationSpeed;
		this.navMeshAgent.tnObject = this.tnObject;
		this.rvoController.tnObject = this.tnObject;
		// Clients turn the agent off; movement there comes from network updates instead.
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			this.navMeshAgent.enabled = false;
			this.rvoController.enabled = false;
			this.navAgentActivated = false;
		}
		// Without an override, speedMod is drawn between MinSpeedMod and 1. An override replaces
		// the standard speed and fixes speedMod at 1.
		if (this.overrideSpeed <= 0f)
		{
			this.speedMod = Mathf.LerpUnclamped(MinSpeedMod, 1f, UnityEngine.Random.Range(0f, 1f));
		}
		else
		{
			this.standardSpeed = this.overrideSpeed;
			this.speedMod = 1f;
		}
		if (this.randomlyMoveBeforeCombat)
		{
			// The random-move box is centred on the start position. Start (10, 0, 10) with an XZ
			// distance of 5 and a Y distance of 1 gives (5, -1, 5) to (15, 1, 15).
			Vector3 localPosition = base.transform.localPosition;
			this.randomMoveBoundsMin.Set(localPosition.x - this.randomMoveDistanceXZFromStart, localPosition.y - this.randomMoveDistanceYFromStart, localPosition.z - this.randomMoveDistanceXZFromStart);
			this.randomMoveBoundsMax.Set(localPosition.x + this.randomMoveDistanceXZFromStart, localPosition.y + this.randomMoveDistanceYFromStart, localPosition.z + this.randomMoveDistanceXZFromStart);
		}
		// Any y scale above 1.1 counts, including a big scale from the Normal-type roll. The
		// radius and stopping-distance multipliers apply to the fresh agent, so they do not
		// compound across enables, and clients skip them.
		if (base.transform.localScale.y > 1.1f)
		{
			this.bigGuy = true;
			this.hitEnemyRange = Enemy.HitEnemyRangeBigGuy;
			this.hitEnemyRangeSqr = Enemy.HitEnemyRangeBigGuySqr;
			if (NetworkManager.IsSinglePlayerOrHost)
			{
				this.rvoController.radius *= 1.33f;
				this.navMeshAgent.endReachedDistance *= 1.3f;
			}
		}
		if (this.boxer)
		{
			// Boxers deal a fixed jab damage, because min, max and damage to enemies are all set
			// to the same value.
			this.leftHandPunchWeapon.minDamage = Enemy.BoxerJabDamage;
			this.leftHandPunchWeapon.maxDamage = Enemy.BoxerJabDamage;
			this.leftHandPunchWeapon.damageAmountForEnemies = Enemy.BoxerJabDamage;
		}
		// Missing foot bones fall back to the root transform so later foot queries still get a
		// transform.
		if (this.leftFootTransform == null)
		{
			this.leftFootTransform = base.transform;
		}
		if (this.rightFootTransform == null)
		{
			this.rightFootTransform = base.transform;
		}
		this.SetSpeed(this.standardSpeed);
		this.TimeNormal();
		// The centre point sits one unit above the spawn position and is the point registered for
		// LOD culling.
		this.centerPoint = base.transform.localPosition;
		this.centerPoint.y += 1f;
		if (GameManager.IsBeneath)
		{
			this.Cull(true);
		}
		this.lodIndex = LODCullingManager.RegisterLODObject(this.centerPoint, 1f, new LODCullingManager.StateChangedCallback(this.LODStateChanged));
		this.forceCheckLOD = true;
		// Only humanoid types with a sub sound type other than Default or Female enable idle
		// sounds. UGC levels always disable them. In other cases canPlayIdle keeps whatever value
		// it already had.
		if (this.thisEnemyType == Enemy.Type.Normal || this.thisEnemyType == Enemy.Type.Muscles || this.thisEnemyType == Enemy.Type.BigGuy || this.thisEnemyType == Enemy.Type.PegLeg || this.thisEnemyType == Enemy.Type.HookHand)
		{
			if (this.thisSubSoundType != Enemy.SubSoundType.Default && this.thisSubSoundType != Enemy.SubSoundType.Female)
			{
				this.canPlayIdle = true;
			}
		}
		if (GameManager.IsUGC)
		{
			this.canPlayIdle = false;
		}
		if (this.canPlayIdle)
		{
			this.loopSoundTypeParameterValues[3] = this.InCombat() ? 1 : 0;
			// The enemy counts as moving when its squared host velocity is at least 0.1, which is
			// a speed of about 0.316.
			this.loopSoundTypeParameterValues[4] = ((this.VelocityHost.sqrMagnitude < 0.1f) ? 0f : 1f);
			this.CreateIdleSound();
		}
		this.SubclassEnemyLateInit();
	}

	/// <summary>
	/// An empty default that OnEnable calls after caching the transform and collider and before
	/// reading the settings; subclasses override it for their own setup.
	/// </summary>
	protected virtual void SubclassEnemyInit()
	{
	}
}
