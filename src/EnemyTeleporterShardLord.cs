/*
 * A flying enemy that holds a preferred distance from its target, picks a melee punch or a charged
 * ranged shot, and teleports while spawning decoy copies of itself. SubclassUpdate runs each
 * frame: it ticks cooldowns, picks chase or avoid from distance bands, sets attackRange, starts
 * DoTeleport when the target is close, and returns whether an attack may begin; DoAttack then
 * picks melee or ranged. The host packs the flying, attack-mode and teleporting flags into a
 * one-byte packet that ClientSyncSubState unpacks on clients. Instances with `fake` set act as
 * decoys that die on any hit or after an attack windup.
 */
using UnityEngine;
using System.Collections;
using Pathfinding;

public class EnemyTeleporterShardLord : EnemyBeneathMelee
{
	protected static readonly int AnimationSpeedZ = Animator.StringToHash("SpeedZ");
	protected static readonly int AnimationAttackMode = Animator.StringToHash("AttackMode");
	protected static readonly int AnimationMelee = Animator.StringToHash("AttackMelee");
	protected static readonly int AnimationRanged = Animator.StringToHash("AttackRanged");
	protected static readonly int AnimationTeleport = Animator.StringToHash("Teleport");
	protected static readonly int AnimationFlying = Animator.StringToHash("Flying");

	protected static readonly int AnimationImpactHeadLeftRight = Animator.StringToHash("SnapLeftRight");
	protected static readonly int AnimationImpactHeadBackForward = Animator.StringToHash("SnapBackForward");

	private const string SoundLiftOff = "TeleporterLiftOff";
	private const string SoundPrepare = "TeleporterTeleportPrepare";
	private const string SoundMeleeAttack = "TeleporterMeleeAttack";
	private const string SoundRangedAttack = "TeleporterRangedAttack";
	private const string SoundFakeVanish = "ShardLordTeleporterFakeVanish";

	private const string SoundLiftOffShardLord = "ShardLordTeleporterLiftOff";
	private const string SoundPrepareShardLord = "ShardLordTeleporterTeleportPrepare";
	private const string SoundMeleeAttackShardLord = "ShardLordTeleporterMeleeAttack";
	private const string SoundRangedAttackShardLord = "ShardLordTeleporterRangedAttack";
	private const byte SoundIndex_SoundLiftOff = 0;
	private const byte SoundIndex_SoundPrepare = 1;
	private const byte SoundIndex_SoundMeleeAttack = 2;
	private const byte SoundIndex_SoundRangedAttack = 3;

	private const byte SoundIndex_SoundPrepareShardLord = 4;
	private const byte SoundIndex_SoundMeleeAttackShardLord = 5;

	[Header("TELEPORTER SHARD LORD")]
	public WeaponGun shootyWeapon;
	public ParticleSystem[] preShootParticles;
	public GameObject[] preShootGameobjects;
	public bool fake;
	/// <summary>
	/// Counts down only while attackMode is on, and gates SubclassUpdate's return; init resets it
	/// to 4.
	/// </summary>
	private float timeUntilCanAttack = 1f;
	private bool flying;
	private bool attackMode;

	private bool teleporting;

	private bool invincibleTeleport;
	private const float AttackRangeRanged = 25f;
	private const float AttackRangeMelee = 3f;
	/// <summary>
	/// A decoy stays stopped for its first 0.75 seconds of updates and then starts moving.
	/// </summary>
	private float fakeTime = 0.75f;

	/// <summary>
	/// Counts down only while a Target exists; DoTeleport resets it to 14.
	/// </summary>
	private float timeUntilAbleToTeleport = 10f;
	private const float MinTimeBetweenTeleports = 14f;

	private const float MinTimeBetweenShots = 12f;
	/// <summary>
	/// Starts at 0, so a ranged shot is available as soon as attack mode begins. A ranged attack
	/// sets it to 12 and a teleport sets it to 14.
	/// </summary>
	private float timeUntilAbleToShoot;

	private float distanceToTarget;

	public JALVIRIOSoundSource soundMoving;
	private bool playingMovingSound;

	protected override void SubclassEnemyInit()
	{
		base.SubclassEnemyInit();
		// Starting values only; SubclassUpdate overwrites chasePlayer and avoidPlayer every frame
		// from the distance bands.
		chasePlayer = false;
		avoidPlayer = true;
		canMoveWhileStopped = true;
		// A decoy starts already flying with hasMoved set, so the lift-off branch in
		// SubclassUpdate never fires for it. Play("Movement") runs before thisAnimator is replaced
		// with beAnimator below, so it acts on the earlier animator reference.
		if (fake)
		{
			canExplode = false;
			hasMoved = true;
			flying = true;
			thisAnimator.Play("Movement");
			StopMoving(true);
		}
		// Delays the first attack by 4 seconds after init.
		timeUntilCanAttack = 4f;
		thisAnimator = beAnimator;
		hasAnimator = thisAnimator != null;
		forceAlwaysAnimate = true;
		if (shootyWeapon)
		{
			shootyWeapon.characterHolding = this;
			shootyWeapon.SetHeld(true);
		}
	}

	protected override void SubclassEnemyLateInit()
	{
		// Walks the array from the last index down to 0 and skips null entries.
		for (int index = voxelElements.Length; index-- > 0; )
		{
			if (voxelElements[index])
			{
				voxelElements[index].teleporterFadeOnSeparation = true;
			}
		}
	}

	protected override void SubclassAnimatorSetup()
	{
	}

	public override void SetAnimatorCullingMode(AnimatorCullingMode cullingMode)
	{
	}

	protected override bool SubclassUpdate()
	{
		if (Target != null)
		{
			timeUntilAbleToTeleport -= Time.deltaTime;
			// Pinned at 1 every frame, so a decoy never reaches the teleport threshold.
			if (fake)
			{
				timeUntilAbleToTeleport = 1f;
			}
		}
		if (fake)
		{
			fakeTime -= Time.deltaTime;
			if (fakeTime > 0f)
			{
				if (!stopped)
				{
					StopMoving(true);
				}
			}
			else if (fakeTime <= 0f && stopped)
			{
				StartMoving();
			}
		}
		bool stateChanged = false;
		// The first update after hasMoved becomes true switches to flying once. The host path
		// never clears flying again.
		if (!flying && hasMoved)
		{
			flying = true;
			thisAnimator.SetBool(AnimationFlying, true);
			JALVIRIOSoundManager.PlayOneShot(!shardLord ? SoundLiftOff : SoundLiftOffShardLord, base.transform.position);
			stateChanged = true;
		}
		// attackMode follows whether a target exists, and each switch marks the state for a
		// network sync below.
		if (!attackMode && Target != null)
		{
			attackMode = true;
			thisAnimator.SetBool(AnimationAttackMode, true);
			stateChanged = true;
		}
		else if (attackMode && Target == null)
		{
			attackMode = false;
			thisAnimator.SetBool(AnimationAttackMode, false);
			stateChanged = true;
		}
		bool result = false;
		if (attackMode)
		{
			timeUntilCanAttack -= Time.deltaTime;
			timeUntilAbleToShoot -= Time.deltaTime;
			distanceToTarget = PrideTor.Distance(GetTargetPosition(), target.GetTargetPosition());
			// Distance bands: beyond 16 the enemy chases, under 8 it backs away, and between 8 and
			// 16 it holds. For example, at distance 5 with the teleport cooldown at 0 or below, it
			// also starts a teleport.
			if (distanceToTarget > 16f)
			{
				avoidPlayer = false;
				chasePlayer = true;
			}
			else if (distanceToTarget < 8f)
			{
				if (timeUntilAbleToTeleport <= 0f)
				{
					DoTeleport();
				}
				avoidPlayer = true;
				chasePlayer = false;
			}
			else
			{
				avoidPlayer = false;
				chasePlayer = false;
			}
			// The ranged range of 25 applies only when the shot cooldown is over and the target is
			// not in a shop. For example, at distance 20 with 3 seconds of cooldown left,
			// attackRange is 3 and result is false.
			bool canShoot = !target.IsInShop() && timeUntilAbleToShoot <= 0f;
			if (canShoot)
			{
				attackRange = AttackRangeRanged;
			}
			else
			{
				attackRange = AttackRangeMelee;
			}
			result = this.distanceToTarget < attackRange;
		}
		if (stateChanged)
		{
			SyncSubState();
		}
		// The moving loop is silenced during attacks and teleports. Otherwise it toggles at a
		// squared speed of 0.1, which is a speed of about 0.316.
		if (isAttacking || teleporting)
		{
			if (playingMovingSound)
			{
				soundMoving.Stop();
				playingMovingSound = false;
			}
		}
		else if (flying)
		{
			float sqrMagnitude = Velocity.sqrMagnitude;
			if (hasPlayedIdleSound)
			{
				loopSoundTypeParameterValues[4] = ((!(sqrMagnitude >= 0.1f)) ? 0f : 1f);
				idleSound.FMODSetParameter(parameterLoopMovingId, loopSoundTypeParameterValues[4]);
			}
			if (!playingMovingSound && sqrMagnitude >= 0.1f)
			{
				soundMoving.Play();
				playingMovingSound = true;
			}
			else if (playingMovingSound && sqrMagnitude < 0.1f)
			{
				soundMoving.Stop();
				playingMovingSound = false;
			}
		}
		// An attack starts only when the target is in range, no teleport is running and the attack
		// delay has expired.
		return result && !teleporting && timeUntilCanAttack <= 0f;
	}

	protected override bool SubClassEnemyUpdateWithTarget()
	{
		return false;
	}

	[ContextMenu("Teleport")]
	public void DoTeleport()
	{
		// The guard prevents overlapping routines. Setting the shot cooldown to 14 also blocks a
		// ranged attack right after a teleport.
		if (!teleporting)
		{
			timeUntilAbleToShoot = MinTimeBetweenTeleports;
			timeUntilAbleToTeleport = MinTimeBetweenTeleports;
			StartCoroutine(TeleportRoutine());
		}
	}

	public void ClientDoTeleportMaterialEffect()
	{
		DoTeleportMaterialEffect(false);
	}

	/// <summary>
	/// Only the host broadcasts; clients enter through ClientDoTeleportMaterialEffect with sync
	/// false, so they don't re-send. With destroyAll, every non-null element fades and is
	/// destroyed. Otherwise only attached, non-severed body-part elements outside the combined mesh
	/// fade.
	/// </summary>
	protected void DoTeleportMaterialEffect(bool sync, bool destroyAll = false)
	{
		if (sync && NetworkManager.IsMultiplayerAndHost)
		{
			CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_ShardLordTeleporterMaterialsEffect, CharacterManager.EmptyByteArray);
		}
		for (int index = 0; index < voxelElements.Length; index++)
		{
			if (destroyAll)
			{
				if (voxelElements[index] != null)
				{
					voxelElements[index].TeleporterFadeAndDestroy();
				}
			}
			else if (voxelElements[index] != null && !voxelElements[index].controlledByCombinedMesh && voxelElements[index].enemy != null && voxelElements[index].bodyPart && !voxelElements[index].bodyPart.severed)
			{
				voxelElements[index].TeleporterFade(false);
			}
		}
		if (vemc)
		{
			vemc.TeleporterFade(this, 2f);
		}
	}

	/// <summary>
	/// Timeline: a 1.25 s windup, then 1 s invincible, then six decoys spawn, the enemy moves to
	/// slot 0, and 0.75 s more invincibility follows before movement resumes. Both death checks
	/// exit without restoring canMove or clearing teleporting.
	/// </summary>
	public IEnumerator TeleportRoutine()
	{
		teleporting = true;
		DoTeleportMaterialEffect(true);
		StopMoving(true);
		if (navSeeker)
		{
			navSeeker.ReleaseClaimedPath();
		}
		if (navMeshAgent)
		{
			navMeshAgent.ClearPath();
		}
		navAgentActivated = false;
		canMove = false;
		SetAnimationTrigger(AnimationTeleport);
		EntityManager.CreateTeleporterExitShardLordEffect(GetTargetPosition(), Quaternion.Euler(0f, Random.value * 360f, 0f));
		JALVIRIOSoundManager.PlayOneShot(!shardLord ? SoundPrepare : SoundPrepareShardLord, base.transform.position);
		// Sends index 4, which clients map in ClientPlaySound to the ShardLord prepare sound.
		SyncSound(SoundIndex_SoundPrepareShardLord);
		Vector3 selfPosition = base.transform.position;
		// Slot 0 is the real destination and slots 1–6 are decoys. Each slot gets an entry effect
		// now, so seven possible arrivals appear at once.
		Vector3[] newPositions = new Vector3[7];
		for (int index = 0; index < 7; index++)
		{
			if (!GameManager.IsArena)
			{
				Vector2 randomUnit = Random.insideUnitCircle;
				// Each horizontal offset is sign*5 + component*Random(5,10), so its size falls
				// between 5 and 15. For example, x=0.5 and r=8 give 5+4=9. Height varies by ±3,
				// and the point is snapped to the nearest walkable spot.
				newPositions[index] = ModuleLevelGenerator.GetNearestWalkablePoint(new Vector3(selfPosition.x + Mathf.Sign(randomUnit.x) * 5f + randomUnit.x * Random.Range(5f, 10f), selfPosition.y + Random.Range(-3f, 3f), selfPosition.z + Mathf.Sign(randomUnit.y) * 5f + randomUnit.y * Random.Range(5f, 10f)));
			}
			else
			{
				Vector2 randomUnit = Random.insideUnitCircle;
				// In the arena, points fill an ellipse around the world origin with radii 17.5 on
				// x and 26 on z, regardless of the current position.
				newPositions[index] = new Vector3(randomUnit.x * 17.5f, 0f, randomUnit.y * 26f);
			}
			EntityManager.CreateTeleporterEntryShardLordEffect(newPositions[index], Quaternion.Euler(0f, Random.value * 360f, 0f));
		}
		float timer = 1.25f;
		while (timer > 0f)
		{
			timer -= Time.deltaTime;
			yield return null;
		}
		// While this flag is set, SubclassDamageResponse zeroes incoming damage.
		invincibleTeleport = true;
		timer = 1f;
		while (timer > 0f)
		{
			timer -= Time.deltaTime;
			yield return null;
		}
		if (IsDeadOrWillDie())
		{
			yield break;
		}
		for (int i = 1; i < 7; i++)
		{
			Enemy.AdditionalSpawnInfo spawnInfo = new Enemy.AdditionalSpawnInfo();
			// The faction is copied so the decoys share this enemy's allegiance.
			spawnInfo.nonCombatAnimation = short.MaxValue;
			spawnInfo.faction = (short)faction;
			EntityManager.SpawnEnemy(newPositions[i], Quaternion.Euler(0f, Random.Range(0f, 360f), 0f), null, EnemyAppearance.EnumEnemyAppearance.None, spawnInfo, -1, -1, Enemy.Type.ShardLordTeleporterFake);
		}
		Teleport(newPositions[0]);
		if (navMeshAgent)
		{
			// Refreshes the nav agent's path from its position after the jump.
			navMeshAgent.UpdatePath(navMeshAgentTransform.localPosition);
		}
		timer = 0.75f;
		while (timer > 0f)
		{
			timer -= Time.deltaTime;
			yield return null;
		}
		invincibleTeleport = false;
		if (isDead)
		{
			yield break;
		}
		canMove = true;
		navAgentActivated = true;
		StartMoving();
		teleporting = false;
	}

	/// <summary>
	/// Bit layout: 1 is flying, 2 is attackMode, 4 is teleporting. For example, flying while
	/// attacking gives 3.
	/// </summary>
	public void SyncSubState()
	{
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			byte[] packet = new byte[1];
			if (flying)
			{
				packet[0] |= 1;
			}
			if (attackMode)
			{
				packet[0] |= 2;
			}
			if (teleporting)
			{
				packet[0] |= 4;
			}
			CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemySubStateSync, packet);
		}
	}

	public override void ClientSyncSubState(byte[] data)
	{
		// Animator bools change only on transitions, and the lift-off sound plays only on a
		// false-to-true change. It is always the ShardLord variant, whatever shardLord is.
		if ((data[0] & 1) == 1)
		{
			if (!flying)
			{
				if (hasAnimator && thisAnimator)
				{
					thisAnimator.SetBool(AnimationFlying, true);
				}
				JALVIRIOSoundManager.PlayOneShot(SoundLiftOffShardLord, base.transform.position);
			}
			flying = true;
		}
		else
		{
			if (flying && hasAnimator && thisAnimator)
			{
				thisAnimator.SetBool(AnimationFlying, false);
			}
			flying = false;
		}
		if ((data[0] & 2) == 2)
		{
			if (!attackMode && hasAnimator && thisAnimator)
			{
				thisAnimator.SetBool(AnimationAttackMode, true);
			}
			attackMode = true;
		}
		else
		{
			if (attackMode && hasAnimator && thisAnimator)
			{
				thisAnimator.SetBool(AnimationAttackMode, false);
			}
			attackMode = false;
		}
		// Clients only store teleporting; the host's routine does the actual movement.
		if ((data[0] & 4) == 4)
		{
			teleporting = true;
		}
		else
		{
			teleporting = false;
		}
	}

	public override void AnimatorCull(bool cull)
	{
		animatorCulled = cull;
		if (hasAnimator)
		{
			// Disabling the Animator when culled drops its parameter state. On unculling,
			// SubclassAnimatorBinds reapplies the flying and attack-mode bools.
			thisAnimator.enabled = !animatorCulled;
			if (!cull)
			{
				SubclassAnimatorBinds();
			}
		}
	}

	public override void DoLateUpdate()
	{
		// Accumulated hit force is cleared every late update.
		hitForce.x = 0f;
		hitForce.y = 0f;
		hitForce.z = 0f;
		if (navMeshAgent.enabled && !wasOnOffMeshLink)
		{
			Vector3 localPosition = navMeshAgentTransform.localPosition;
			// The nav agent's position is copied onto xform only when an axis moved more than
			// 0.01. Otherwise the agent is re-seated at xform's position.
			if (Mathf.Abs(previousPosition.x - localPosition.x) > 0.01f || Mathf.Abs(previousPosition.z - localPosition.z) > 0.01f || Mathf.Abs(previousPosition.y - localPosition.y) > 0.01f)
			{
				previousPosition.x = localPosition.x;
				previousPosition.y = localPosition.y;
				previousPosition.z = localPosition.z;
				xform.localPosition = localPosition;
			}
			if (canRotate && (canMoveWhileStopped || !stopped || target == null))
			{
				RotateWhileStoppedUpdate();
			}
		}
		else
		{
			rvoController.Teleport(xform.localPosition);
			navMeshAgentTransform.localRotation = xform.localRotation;
		}
	}

	public override void RotateWhileStoppedUpdate()
	{
		// Rotation is skipped when stopped without canMoveWhileStopped, while lunging, with no
		// target, or while heading for a weapon.
		if ((!canMoveWhileStopped && stopped) || IsLunging || target == null || weaponToPickUp != null)
		{
			return;
		}
		Vector3 targetPosition = target.GetTargetPosition();
		Vector3 localPosition = base.transform.localPosition;
		dirToTarget.x = targetPosition.x - localPosition.x;
		dirToTarget.y = 0f;
		dirToTarget.z = targetPosition.z - localPosition.z;
		if (dirToTarget.x != 0f || dirToTarget.z != 0f)
		{
			// Normalizes on the XZ plane. For example, (3,0,4) gives an inverse length of 0.2 and
			// a direction of (0.6,0,0.8).
			float inverseLength = 1f / Mathf.Sqrt(dirToTarget.x * dirToTarget.x + dirToTarget.z * dirToTarget.z);
			dirToTarget.x *= inverseLength;
			dirToTarget.z *= inverseLength;
			Quaternion localRotation = base.transform.localRotation;
			Quaternion targetRotation = Quaternion.LookRotation(dirToTarget, PrideTor.Vector3Up);
			// Turns only past 2 degrees, easing by deltaTime*rotationSpeed*0.2 per frame.
			if (Quaternion.Angle(localRotation, targetRotation) > 2f)
			{
				Quaternion newRotation = Quaternion.Lerp(localRotation, targetRotation, Time.deltaTime * navMeshAgent.rotationSpeed * 0.2f);
				base.transform.localRotation = newRotation;
			}
		}
	}

	protected override void SetMovementAnimation()
	{
		if (!hasAnimator)
		{
			return;
		}
		if (thisAnimator.speed != 1f)
		{
			thisAnimator.speed = 1f;
		}
		Vector3 hostVelocity = rvoController.hostVelocity;
		float sqrMagnitude = hostVelocity.sqrMagnitude;
		if (!(sqrMagnitude < 0.01f))
		{
			// Speed times MaxSpeedRCP is smoothed, then eased as 1-(1-v)^2. For example, v=0.5
			// gives 0.75. Below a squared speed of 0.01 the value is forced to 0.
			currentAnimationVelocity = Mathf.Lerp(currentAnimationVelocity, Mathf.Sqrt(sqrMagnitude) * MaxSpeedRCP, 10f * Time.deltaTime);
			if (thisAnimator.isInitialized)
			{
				animatorVelocity = 1f - Mathf.Pow(1f - currentAnimationVelocity, 2f);
				thisAnimator.SetFloat(AnimationVelocity, animatorVelocity);
			}
		}
		else if (thisAnimator.isInitialized)
		{
			animatorVelocity = 0f;
			thisAnimator.SetFloat(AnimationVelocity, animatorVelocity);
		}
		if (attackMode)
		{
			// SpeedZ is the local forward part of the movement direction: +1 forward, -1 backward,
			// and 0 when not moving.
			hostVelocity = base.transform.InverseTransformDirection(hostVelocity.normalized);
			thisAnimator.SetFloat("SpeedZ", hostVelocity.z);
		}
	}

	protected override void SubclassAnimatorBinds()
	{
		thisAnimator.SetBool(AnimationFlying, flying);
		thisAnimator.SetBool(AnimationAttackMode, attackMode);
	}

	protected override void SetImpactAnimation(Vector3 hitDirectionLocal, bool impactHead, bool impactBody)
	{
		// x is tripled before clamping, so small side hits still snap hard. For example, x=0.2
		// gives -0.6 and x=0.5 gives -1.
		hitDirectionLocal.x *= 3f;
		hitDirectionLocal.x = -Mathf.Clamp(hitDirectionLocal.x, -1f, 1f);
		hitDirectionLocal.z = -Mathf.Clamp(hitDirectionLocal.z, -1f, 1f);
		thisAnimator.SetFloat(AnimationImpactHeadLeftRight, hitDirectionLocal.x);
		thisAnimator.SetFloat(AnimationImpactHeadBackForward, hitDirectionLocal.z);
		SetAnimatorLayerWeight(AnimationLayerImpact, 1f);
	}

	protected override bool IsAnimatorImpactLayerNotReadyToReduce()
	{
		return false;
	}

	protected override float SubclassDamageResponse(float amount, Vector3 hitPoint, Vector3 hitDirectionLocal, Vector3 force)
	{
		// A decoy dies from any hit and passes the amount through. The real enemy takes zero
		// damage during its teleport invincibility.
		if (fake)
		{
			Kill();
		}
		else if (invincibleTeleport)
		{
			amount = 0f;
		}
		return amount;
	}

	[Beebyte.Obfuscator.SkipRename]
	public override void DoAttackDamage(float damage)
	{
		// A positive event value ends the melee wait loop in DoAttack.
		if (damage > 0f)
		{
			waitingForAttackDamage = false;
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public override void DoWooshSound(float sound)
	{
		// On the host or in single player this acts only mid-attack; clients always pass the first
		// check.
		if (!isAttacking && !NetworkManager.IsMultiplayerAndNotHost)
		{
			return;
		}
		if (!IsKnockedDown && sound > 0f && (leftHandPunchWeapon.isAttacking || NetworkManager.IsMultiplayerAndNotHost))
		{
			leftHandPunchWeapon.StartAttackingEnemy();
		}
	}

	public override void ClientPlaySound(byte[] data, int dataLength)
	{
		// Only indices 5 and 4 are handled; other indices play nothing.
		if (data[0] == SoundIndex_SoundMeleeAttackShardLord)
		{
			JALVIRIOSoundManager.PlayOneShot(SoundMeleeAttackShardLord, base.transform.position);
		}
		else if (data[0] == SoundIndex_SoundPrepareShardLord)
		{
			JALVIRIOSoundManager.PlayOneShot(SoundPrepareShardLord, base.transform.position);
		}
	}

	protected override IEnumerator DoAttack(bool lunge)
	{
		isAttacking = true;
		lastAttackTime = Time.time;
		waitingForAttackDamage = true;
		float attackDamageAmount;
		// Melee runs when the target is in a shop or within 3 units. Clients always fall through
		// to the ranged sequence below.
		if ((target.IsInShop() || distanceToTarget <= AttackRangeMelee) && !NetworkManager.IsMultiplayerAndNotHost)
		{
			// A decoy's melee swing deals no damage; the decoy vanishes after one second.
			if (fake)
			{
				SetAnimationTrigger(AnimationMelee);
				float timer3 = 1f;
				while (timer3 > 0f)
				{
					timer3 -= Time.deltaTime;
					yield return null;
				}
				Kill();
				yield break;
			}
			leftHandPunchWeapon.isAttacking = true;
			attackDamageAmount = leftHandPunchWeapon.damageAmountForEnemies;
			attackDamageAmount *= attackDamageMultiplier;
			PlayAttackSound(4, true);
			SetAnimationTrigger(AnimationMelee);
			JALVIRIOSoundManager.PlayOneShot(!shardLord ? SoundMeleeAttack : SoundMeleeAttackShardLord, base.transform.position);
			SyncSound(SoundIndex_SoundMeleeAttackShardLord);
			float additionalAttackRange = 0f;
			bool transitionedFromLocomotion = false;
			// Waits for the damage event, a stop, death or timeout. Once the animator has left
			// locomotion, returning to it ends the attack.
			float timer = MaxAttackDamageWaitTime;
			while (isAttacking && !isDead && waitingForAttackDamage && timer > 0f)
			{
				yield return null;
				timer -= Time.deltaTime * 1f;
				if (!hasAnimator)
				{
					continue;
				}
				if (IsInLocomotion())
				{
					if (transitionedFromLocomotion)
					{
						StopAttacking();
					}
				}
				else
				{
					transitionedFromLocomotion = true;
				}
			}
			if (timer <= 0f && isAttacking)
			{
				StopAttacking();
			}
			waitingForAttackDamage = false;
			if (NetworkManager.IsSinglePlayerOrHost && target != null && !IsDeadOrWillDie() && isAttacking && !IsKnockedDown)
			{
				// Reach is the target's attack distance plus the weapon's extra range and
				// extraAttackRange; additionalAttackRange stays 0.
				float attackDistance = target.GetTargetAttackDistance() + (weapon ? weapon.extraWeaponRangeForEnemies : 0f) + extraAttackRange + additionalAttackRange;
				byte checkMask = byte.MaxValue;
				EnemyAttackPlayer(attackDamageAmount, attackDistance, target != null && target.IsAPlayer());
				if (NetworkManager.IsMultiplayer && target != null && target.IsAPlayer())
				{
					// Layout: bytes 0–3 hold the damage float, bytes 4–7 the distance float, and
					// byte 8 the mask 255, in BitConverter's machine byte order.
					byte[] packet = new byte[9];
					System.Array.Copy(System.BitConverter.GetBytes(attackDamageAmount), 0, packet, 0, 4);
					System.Array.Copy(System.BitConverter.GetBytes(attackDistance), 0, packet, 4, 4);
					packet[8] = checkMask;
					CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyAttackPlayer, packet);
				}
			}
			// Recovery lasts up to 2 seconds, or less if the animator returns to locomotion first.
			timer = 2f;
			while (isAttacking && !isDead && !IsKnockedDown && timer > 0f)
			{
				yield return null;
				timer -= Time.deltaTime * 1f;
				if (hasAnimator && IsInLocomotion())
				{
					StopAttacking();
				}
			}
			if (isAttacking && timer <= 0f)
			{
				StopAttacking();
			}
			yield break;
		}
		if (NetworkManager.IsMultiplayerAndHost)
		{
			CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_SyncDoAttack, CharacterManager.EmptyByteArray);
		}
		// The ranged branch has a 0.7 s windup and starts the 12 s shot cooldown.
		timeUntilAbleToShoot = MinTimeBetweenShots;
		float timer2 = 0.7f;
		PlayAttackSound(3, false);
		thisAnimator.SetTrigger(AnimationRanged);
		JALVIRIOSoundManager.PlayOneShot(!shardLord ? SoundRangedAttack : SoundRangedAttackShardLord, base.transform.position);
		while (timer2 > 0f)
		{
			timer2 -= Time.deltaTime;
			yield return null;
		}
		// A decoy waits one more second and vanishes without firing.
		if (fake)
		{
			timer2 = 1f;
			while (timer2 > 0f)
			{
				timer2 -= Time.deltaTime;
				yield return null;
			}
			Kill();
			yield break;
		}
		// Charge visuals show for 1 second. Then the weapon aims at the target's shoot position
		// and fires, and the visuals turn off.
		for (int j = 0; j < preShootParticles.Length; j++)
		{
			ParticleSystem.EmissionModule emission = preShootParticles[j].emission;
			emission.enabled = true;
		}
		for (int i = 0; i < preShootGameobjects.Length; i++)
		{
			preShootGameobjects[i].SetActive(true);
		}
		timer2 = 1f;
		while (timer2 > 0f)
		{
			timer2 -= Time.deltaTime;
			yield return null;
		}
		if (!isDead)
		{
			if (Target != null)
			{
				shootyWeapon.shootPoint.LookAt(Target.GetTargetShootPosition());
			}
			shootyWeapon.currentHitForce = shootyWeapon.hitForce;
			shootyWeapon.StartAttacking();
			for (int k = 0; k < preShootParticles.Length; k++)
			{
				ParticleSystem.EmissionModule emission2 = preShootParticles[k].emission;
				emission2.enabled = false;
			}
			for (int l = 0; l < preShootGameobjects.Length; l++)
			{
				preShootGameobjects[l].SetActive(false);
			}
			timer2 = 2f;
			while (timer2 > 0f)
			{
				timer2 -= Time.deltaTime;
				yield return null;
			}
			if (isAttacking)
			{
				StopAttacking();
			}
		}
	}

	public override void BulletHitPlayer(PTTRPlayer player)
	{
		bool flag = false;
		bool pullFromPlayer = false;
		bool doKnockDown = false;
		// All three flags are false here, so eventResponseFlag is 0.
		byte eventResponseFlag = (byte)(flag ? 1 : 0);
		if (pullFromPlayer)
		{
			eventResponseFlag |= 2;
		}
		if (doKnockDown)
		{
			eventResponseFlag |= 4;
		}
		EnemyAttackPlayer(shootyWeapon.damageAmountForEnemies, 1f, true, eventResponseFlag, shootyWeapon);
	}

	protected override void DoKill(bool playerBenefitDeath, Vector3 hitPoint, Vector3 applyForce)
	{
		if (fake)
		{
			// A decoy's death still runs the faction and combat bookkeeping before the isDead
			// check. It then vanishes: it destroys the nav agent object and the rigidbody,
			// disables itself, and queues itself for destruction. playedKillSound is set without
			// any kill sound playing.
			if (onSaveTargetMakeFactionFriendly >= 0 && attackEnemyFirst && !attackEnemyFirst.isDead)
			{
				CharacterManager.FactionRelations[onSaveTargetMakeFactionFriendly] = PlayerRelation.Friendly;
				EnemyManager.RequiresRelationIconUpdate = true;
			}
			EntityManager.StartCombat();
			if (weaponToPickUp)
			{
				weaponToPickUp.claimed = false;
				weaponToPickUp = null;
			}
			if (isDead)
			{
				return;
			}
			JALVIRIOSoundManager.PlayOneShot(SoundFakeVanish, base.transform.position);
			health = 0f;
			isDead = true;
			if (navMeshAgent)
			{
				Object.Destroy(navMeshAgent.gameObject);
			}
			if (thisRigidbody)
			{
				Object.Destroy(thisRigidbody);
			}
			base.enabled = false;
			EnemyManager.EnemiesToDestroy.Add(this);
			if (hasPlayedIdleSound && ((bool)idleSound))
			{
				Object.Destroy(idleSound);
			}
			if (!playedKillSound)
			{
				playedKillSound = true;
			}
		}
		else
		{
			base.DoKill(playerBenefitDeath, hitPoint, applyForce);
		}
	}

	protected override void SubclassKillVoxelElements()
	{
		// Only the real enemy fades and destroys all of its voxel elements on death.
		if (!fake)
		{
			DoTeleportMaterialEffect(false, true);
		}
	}
}
