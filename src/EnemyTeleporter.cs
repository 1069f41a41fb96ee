/*
 * Drives a hovering enemy that keeps away from its target, teleports off when the target gets
 * close, and alternates between a melee punch and a charged ranged shot. Each frame SubclassUpdate
 * counts down the attack, shot and teleport timers and chooses chase, avoid or hold by distance.
 * It returns whether an attack may start, and DoAttack then picks the melee or ranged branch.
 * DoTeleport starts TeleportRoutine, which fades the voxel elements, waits, moves the enemy and
 * makes it immune to damage around the move. The host packs flying, attack mode and teleporting
 * into one byte for clients, and mirrors sound indices and the fade effect the same way.
 */
using System;
using System.Collections;
using FMODUnity;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;

public class EnemyTeleporter : EnemyBeneathMelee
{
	/// <summary>
	/// Starts the enemy avoiding rather than chasing and makes it wait a full 3-second melee
	/// cooldown before its first attack. The gun is bound to this character here so DoAttack can
	/// fire it later.
	/// </summary>
	protected override void SubclassEnemyInit()
	{
		base.SubclassEnemyInit();
		this.chasePlayer = false;
		this.avoidPlayer = true;
		this.canMoveWhileStopped = true;
		this.timeUntilCanAttack = MinTimeBetweenMeleeAttacks;
		// Both animator references point at the same component, and hasAnimator guards the later
		// culling and sync calls against a missing one.
		this.thisAnimator = this.beAnimator;
		this.hasAnimator = (this.thisAnimator != null);
		this.forceAlwaysAnimate = true;
		if (this.shootyWeapon)
		{
			this.shootyWeapon.characterHolding = this;
			this.shootyWeapon.SetHeld(true);
		}
	}

	/// <summary>
	/// Sets the teleporter fade-on-separation flag on every non-null voxel element; null slots in
	/// the array are skipped.
	/// </summary>
	protected override void SubclassEnemyLateInit()
	{
		int elementCount = this.voxelElements.Length;
		for (int i = 0; i < elementCount; i++)
		{
			if (this.voxelElements[i])
			{
				this.voxelElements[i].teleporterFadeOnSeparation = true;
			}
		}
	}

	/// <summary>
	/// Left empty so this enemy skips the inherited animator setup.
	/// </summary>
	protected override void SubclassAnimatorSetup()
	{
	}

	/// <summary>
	/// Left empty, so culling-mode requests have no effect on this enemy's animator.
	/// </summary>
	public override void SetAnimatorCullingMode(AnimatorCullingMode cullingMode)
	{
	}

	/// <summary>
	/// Returns true only when the target is inside the current attackRange, no teleport is running,
	/// and the melee cooldown has reached zero or below.
	/// </summary>
	protected override bool SubclassUpdate()
	{
		if (this.Target != null)
		{
			// The teleport timer only ticks while a target exists, so the initial 10 seconds count
			// down only during combat.
			this.timeUntilAbleToTeleport -= Time.deltaTime;
		}
		bool subStateChanged = false;
		// The first movement switches the enemy to flying once and plays the lift-off sound;
		// nothing in this method turns flying off again.
		if (!this.flying && this.hasMoved)
		{
			this.flying = true;
			this.thisAnimator.SetBool(EnemyTeleporter.AnimationFlying, true);
			JALVIRIOSoundManager.PlayOneShot("TeleporterLiftOff", base.transform.position, JALVIRIOSoundManager.SoundType.Effect);
			subStateChanged = true;
		}
		// Attack mode follows whether a target exists, and each change is recorded so that it is
		// sent to clients once.
		if (!this.attackMode && this.Target != null)
		{
			this.attackMode = true;
			this.thisAnimator.SetBool(EnemyTeleporter.AnimationAttackMode, true);
			subStateChanged = true;
		}
		else if (this.attackMode && this.Target == null)
		{
			this.attackMode = false;
			this.thisAnimator.SetBool(EnemyTeleporter.AnimationAttackMode, false);
			subStateChanged = true;
		}
		bool inAttackRange = false;
		if (this.attackMode)
		{
			// The melee and shot cooldowns only count down in attack mode, so they pause while
			// there is no target.
			this.timeUntilCanAttack -= Time.deltaTime;
			this.timeUntilAbleToShoot -= Time.deltaTime;
			this.distanceToTarget = PrideTor.Distance(this.GetTargetPosition(), this.target.GetTargetPosition());
			// Distance bands: beyond 16 it chases, under 8 it backs off and teleports if the timer
			// allows, and between 8 and 16 it holds. At distance 6 with timeUntilAbleToTeleport at
			// -0.2, DoTeleport runs and resets that timer to 14.
			if (this.distanceToTarget > 16f)
			{
				this.avoidPlayer = false;
				this.chasePlayer = true;
			}
			else if (this.distanceToTarget < 8f)
			{
				if (this.timeUntilAbleToTeleport <= 0f)
				{
					this.DoTeleport();
				}
				this.avoidPlayer = true;
				this.chasePlayer = false;
			}
			else
			{
				this.avoidPlayer = false;
				this.chasePlayer = false;
			}
			// A ready shot against a target outside a shop widens the range to 25; otherwise only
			// melee range 3 counts. At distance 12 with the shot timer at 0 this returns in range;
			// with the shot timer at 5 it does not.
			this.attackRange = ((!this.target.IsInShop() && this.timeUntilAbleToShoot <= 0f) ? AttackRangeRanged : AttackRangeMelee);
			inAttackRange = (this.distanceToTarget < this.attackRange);
		}
		// Sending only on a change keeps the reliable sub-state packets to one per transition.
		if (subStateChanged)
		{
			this.SyncSubState();
		}
		// The moving loop is silenced for the whole of an attack or teleport, even if the body
		// still drifts.
		if (this.isAttacking || this.teleporting)
		{
			if (this.playingMovingSound)
			{
				this.soundMoving.Stop(true, false);
				this.playingMovingSound = false;
			}
		}
		else if (this.flying)
		{
			// The 0.1 threshold is on squared speed, so the loop starts or stops around 0.316
			// units per second.
			float sqrMagnitude = this.Velocity.sqrMagnitude;
			if (this.hasPlayedIdleSound)
			{
				this.loopSoundTypeParameterValues[4] = ((sqrMagnitude >= 0.1f) ? 1f : 0f);
				this.idleSound.FMODSetParameter(this.parameterLoopMovingId, this.loopSoundTypeParameterValues[4]);
			}
			if (!this.playingMovingSound && sqrMagnitude >= 0.1f)
			{
				this.soundMoving.Play();
				this.playingMovingSound = true;
			}
			else if (this.playingMovingSound && sqrMagnitude < 0.1f)
			{
				this.soundMoving.Stop(true, false);
				this.playingMovingSound = false;
			}
		}
		// The teleporting check keeps an attack from starting in the middle of the six-second
		// teleport sequence.
		return inAttackRange && !this.teleporting && this.timeUntilCanAttack <= 0f;
	}

	protected override bool SubClassEnemyUpdateWithTarget()
	{
		return false;
	}

	/// <summary>
	/// The teleporting guard stops repeated calls from restarting the sequence. Unity runs a
	/// coroutine synchronously up to its first yield, so teleporting is already true when this
	/// returns. Melee waits 3 seconds, while shooting and the next teleport both wait 14.
	/// </summary>
	[ContextMenu("Teleport")]
	public void DoTeleport()
	{
		if (!this.teleporting)
		{
			this.timeUntilCanAttack = MinTimeBetweenMeleeAttacks;
			this.timeUntilAbleToShoot = MinTimeBetweenTeleports;
			this.timeUntilAbleToTeleport = MinTimeBetweenTeleports;
			base.StartCoroutine(this.TeleportRoutine());
		}
	}

	/// <summary>
	/// The client-side entry point: fades only the living parts and sends nothing.
	/// </summary>
	public void ClientDoTeleportMaterialEffect()
	{
		this.DoTeleportMaterialEffect(false, false);
	}

	/// <summary>
	/// Only a multiplayer host forwards the effect. With destroyAll, every non-null element fades
	/// and is destroyed. Otherwise only elements that have an enemy and an unsevered body part, and
	/// are not driven by the combined mesh, fade; vemc fades as well when present.
	/// </summary>
	protected void DoTeleportMaterialEffect(bool sync, bool destroyAll = false)
	{
		if (sync && NetworkManager.IsMultiplayerAndHost)
		{
			CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, this.enemyIndex, PTTRNet.RFCEP_RELIABLE_TeleporterMaterialsEffect, CharacterManager.EmptyByteArray);
		}
		int elementCount = this.voxelElements.Length;
		for (int i = 0; i < elementCount; i++)
		{
			if (destroyAll)
			{
				if (this.voxelElements[i] != null)
				{
					this.voxelElements[i].TeleporterFadeAndDestroy();
				}
			}
			else if (this.voxelElements[i] != null && !this.voxelElements[i].controlledByCombinedMesh && this.voxelElements[i].enemy != null && this.voxelElements[i].bodyPart && !this.voxelElements[i].bodyPart.severed)
			{
				this.voxelElements[i].TeleporterFade(false);
			}
		}
		if (this.vemc)
		{
			this.vemc.TeleporterFade(this, 1f);
		}
	}

	/// <summary>
	/// Timeline: the prepare effects and destination are set at 0 seconds, the enemy becomes immune
	/// to damage at 2.5, moves at 4.5, becomes vulnerable again at 6, and then resumes moving.
	/// Death during the first two waits ends it without moving the enemy.
	/// </summary>
	protected IEnumerator TeleportRoutine()
	{
		this.teleporting = true;
		this.DoTeleportMaterialEffect(true, false);
		this.StopMoving(true);
		if (this.navSeeker)
		{
			this.navSeeker.ReleaseClaimedPath();
		}
		if (this.navMeshAgent)
		{
			this.navMeshAgent.ClearPath();
		}
		// Navigation is switched off so that the agent does not carry the body away while it
		// charges in place.
		this.navAgentActivated = false;
		this.canMove = false;
		this.SetAnimationTrigger(EnemyTeleporter.AnimationTeleport, true);
		EntityManager.CreateTeleporterExitEffect(this.GetTargetPosition(), Quaternion.Euler(0f, UnityEngine.Random.value * 360f, 0f), true);
		JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound("TeleporterTeleportPrepare"), base.transform.position, base.transform, 1f, 3f, 80f, 1f, true, JALVIRIOSoundManager.SoundType.Effect, true, false, null, null, true, false, false, null);
		this.SyncSound(SoundIndex_SoundPrepare);
		Vector3 newPosition;
		// Outside the arena each horizontal axis is offset by sign*5 plus component*Range(5,10), a
		// magnitude between 5 and 15. For example, offset (0.6,-0.3) with draws 8 and 6 gives x
		// +9.8 and z -6.8. The y value varies by up to 3, and the point is then snapped to
		// walkable ground.
		if (!GameManager.IsArena)
		{
			Vector3 position = base.transform.position;
			Vector2 randomOffset = UnityEngine.Random.insideUnitCircle;
			newPosition = ModuleLevelGenerator.GetNearestWalkablePoint(new Vector3(position.x + (Mathf.Sign(randomOffset.x) * 5f + randomOffset.x * UnityEngine.Random.Range(5f, 10f)), position.y + UnityEngine.Random.Range(-3f, 3f), position.z + (Mathf.Sign(randomOffset.y) * 5f + randomOffset.y * UnityEngine.Random.Range(5f, 10f))));
		}
		else
		{
			// In the arena the point is picked inside an ellipse around the world origin, 17.5
			// across x and 26 across z, at height 0 and with no walkability snap.
			Vector2 randomPoint = UnityEngine.Random.insideUnitCircle;
			newPosition = new Vector3(randomPoint.x * 17.5f, 0f, randomPoint.y * 26f);
		}
		// The entry effect appears at the destination at once, during the whole wait before the
		// enemy arrives.
		EntityManager.CreateTeleporterEntryEffect(newPosition, Quaternion.Euler(0f, UnityEngine.Random.value * 360f, 0f), true);
		float waitTime = 2.5f;
		while (waitTime > 0f)
		{
			waitTime -= Time.deltaTime;
			yield return null;
		}
		this.invincibleTeleport = true;
		waitTime = 2f;
		while (waitTime > 0f)
		{
			waitTime -= Time.deltaTime;
			yield return null;
		}
		// Leaves teleporting and movement as they are if the enemy died or will die before the
		// jump.
		if (this.IsDeadOrWillDie())
		{
			yield break;
		}
		this.Teleport(newPosition);
		if (this.navMeshAgent)
		{
			// The agent's path is rebuilt from its new position so that it does not keep steering
			// toward the old route.
			this.navMeshAgent.UpdatePath(this.navMeshAgentTransform.localPosition);
		}
		waitTime = 1.5f;
		while (waitTime > 0f)
		{
			waitTime -= Time.deltaTime;
			yield return null;
		}
		this.invincibleTeleport = false;
		// A death during the landing wait leaves movement disabled.
		if (this.isDead)
		{
			yield break;
		}
		this.canMove = true;
		this.navAgentActivated = true;
		this.StartMoving();
		// teleporting is cleared last, so SubclassUpdate keeps blocking attacks until movement has
		// been restored.
		this.teleporting = false;
		yield break;
	}

	/// <summary>
	/// Bit 1 means flying, 2 means attack mode and 4 means teleporting, so flying in attack mode
	/// sends 3. Only single-player or host instances send.
	/// </summary>
	public void SyncSubState()
	{
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			byte[] packet = new byte[1];
			if (this.flying)
			{
				packet[0] |= 1;
			}
			if (this.attackMode)
			{
				packet[0] |= 2;
			}
			if (this.teleporting)
			{
				packet[0] |= 4;
			}
			CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, this.enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemySubStateSync, packet);
		}
	}

	/// <summary>
	/// Applies each bit from the host, touching the animator only on a real transition. The
	/// lift-off sound plays only when flying first turns on. For example, 5 means flying, not in
	/// attack mode, and teleporting.
	/// </summary>
	public override void ClientSyncSubState(byte[] data)
	{
		if ((data[0] & 1) == 1)
		{
			if (!this.flying)
			{
				if (this.hasAnimator && this.thisAnimator)
				{
					this.thisAnimator.SetBool(EnemyTeleporter.AnimationFlying, true);
				}
				JALVIRIOSoundManager.PlayOneShot("TeleporterLiftOff", base.transform.position, JALVIRIOSoundManager.SoundType.Effect);
			}
			this.flying = true;
		}
		else
		{
			if (this.flying && this.hasAnimator && this.thisAnimator)
			{
				this.thisAnimator.SetBool(EnemyTeleporter.AnimationFlying, false);
			}
			this.flying = false;
		}
		if ((data[0] & 2) == 2)
		{
			if (!this.attackMode && this.hasAnimator && this.thisAnimator)
			{
				this.thisAnimator.SetBool(EnemyTeleporter.AnimationAttackMode, true);
			}
			this.attackMode = true;
		}
		else
		{
			if (this.attackMode && this.hasAnimator && this.thisAnimator)
			{
				this.thisAnimator.SetBool(EnemyTeleporter.AnimationAttackMode, false);
			}
			this.attackMode = false;
		}
		if ((data[0] & 4) == 4)
		{
			this.teleporting = true;
			return;
		}
		this.teleporting = false;
	}

	/// <summary>
	/// The animator is disabled while culled. On unculling, the flying and attack-mode bools are
	/// rebound because they may have changed while it was off.
	/// </summary>
	public override void AnimatorCull(bool cull)
	{
		this.animatorCulled = cull;
		if (this.hasAnimator)
		{
			this.thisAnimator.enabled = !this.animatorCulled;
			if (!cull)
			{
				this.SubclassAnimatorBinds();
			}
		}
	}

	/// <summary>
	/// Hit force is cleared every late update. The body follows the navmesh agent only when it has
	/// moved more than 0.01 on some axis. When the agent is disabled or was on an off-mesh link,
	/// the controller is instead moved to the body and the agent copies its rotation.
	/// </summary>
	public override void DoLateUpdate()
	{
		this.hitForce.x = 0f;
		this.hitForce.y = 0f;
		this.hitForce.z = 0f;
		if (this.navMeshAgent.enabled && !this.wasOnOffMeshLink)
		{
			Vector3 localPosition = this.navMeshAgentTransform.localPosition;
			if (Mathf.Abs(this.previousPosition.x - localPosition.x) > 0.01f || Mathf.Abs(this.previousPosition.z - localPosition.z) > 0.01f || Mathf.Abs(this.previousPosition.y - localPosition.y) > 0.01f)
			{
				this.previousPosition.x = localPosition.x;
				this.previousPosition.y = localPosition.y;
				this.previousPosition.z = localPosition.z;
				this.xform.localPosition = localPosition;
			}
			if (this.canRotate && (this.canMoveWhileStopped || !this.stopped || this.target == null))
			{
				this.RotateWhileStoppedUpdate();
				return;
			}
		}
		else
		{
			this.rvoController.Teleport(this.xform.localPosition);
			this.navMeshAgentTransform.localRotation = this.xform.localRotation;
		}
	}

	/// <summary>
	/// Turns toward the target on the horizontal plane only. The zero-length check avoids dividing
	/// by zero, and turns under 2 degrees are skipped to stop jitter.
	/// </summary>
	public override void RotateWhileStoppedUpdate()
	{
		if (!this.canMoveWhileStopped && this.stopped)
		{
			return;
		}
		if (!this.IsLunging && this.target != null && !(this.weaponToPickUp != null))
		{
			Vector3 targetPosition = this.target.GetTargetPosition();
			Vector3 localPosition = base.transform.localPosition;
			this.dirToTarget.x = targetPosition.x - localPosition.x;
			this.dirToTarget.y = 0f;
			this.dirToTarget.z = targetPosition.z - localPosition.z;
			if (this.dirToTarget.x != 0f || this.dirToTarget.z != 0f)
			{
				float inverseFlatLength = 1f / Mathf.Sqrt(this.dirToTarget.x * this.dirToTarget.x + this.dirToTarget.z * this.dirToTarget.z);
				this.dirToTarget.x = this.dirToTarget.x * inverseFlatLength;
				this.dirToTarget.z = this.dirToTarget.z * inverseFlatLength;
				Quaternion localRotation = base.transform.localRotation;
				Quaternion targetRotation = Quaternion.LookRotation(this.dirToTarget, PrideTor.Vector3Up);
				if (Quaternion.Angle(localRotation, targetRotation) > 2f)
				{
					// The lerp fraction is deltaTime times rotationSpeed times 0.2. With
					// rotationSpeed 120 at 60 fps this closes 40 percent of the gap each frame.
					Quaternion newRotation = Quaternion.Lerp(localRotation, targetRotation, Time.deltaTime * this.navMeshAgent.rotationSpeed * 0.2f * 1f);
					base.transform.localRotation = newRotation;
				}
			}
		}
	}

	/// <summary>
	/// Speeds with a squared magnitude under 0.01 (0.1 units per second) snap the velocity
	/// parameter to zero. Faster speeds are smoothed toward speed times MaxSpeedRCP and eased by
	/// 1-(1-v)^2, so a smoothed value of 0.5 becomes 0.75.
	/// </summary>
	protected override void SetMovementAnimation()
	{
		if (this.hasAnimator)
		{
			if (1f != this.thisAnimator.speed)
			{
				this.thisAnimator.speed = 1f;
			}
			Vector3 velocity = this.rvoController.hostVelocity;
			float sqrMagnitude = velocity.sqrMagnitude;
			if (sqrMagnitude < 0.01f)
			{
				if (this.thisAnimator.isInitialized)
				{
					this.animatorVelocity = 0f;
					this.thisAnimator.SetFloat(Enemy.AnimationVelocity, this.animatorVelocity);
				}
			}
			else
			{
				this.currentAnimationVelocity = Mathf.Lerp(this.currentAnimationVelocity, Mathf.Sqrt(sqrMagnitude) * this.MaxSpeedRCP, 10f * Time.deltaTime);
				if (this.thisAnimator.isInitialized)
				{
					this.animatorVelocity = 1f - Mathf.Pow(1f - this.currentAnimationVelocity, 2f);
					this.thisAnimator.SetFloat(Enemy.AnimationVelocity, this.animatorVelocity);
				}
			}
			if (this.attackMode)
			{
				// In attack mode SpeedZ is the forward part of the local move direction, negative
				// when backing away.
				velocity = base.transform.InverseTransformDirection(velocity.normalized);
				this.thisAnimator.SetFloat("SpeedZ", velocity.z);
			}
		}
	}

	protected override void SubclassAnimatorBinds()
	{
		this.thisAnimator.SetBool(EnemyTeleporter.AnimationFlying, this.flying);
		this.thisAnimator.SetBool(EnemyTeleporter.AnimationAttackMode, this.attackMode);
	}

	/// <summary>
	/// Sideways hits are tripled and then clamped, so 0.2 becomes -0.6 and 0.5 becomes -1. Both
	/// axes are negated so that the snap points away from the hit; the head and body flags are not
	/// used.
	/// </summary>
	protected override void SetImpactAnimation(Vector3 hitDirectionLocal, bool impactHead, bool impactBody)
	{
		hitDirectionLocal.x *= 3f;
		hitDirectionLocal.x = -Mathf.Clamp(hitDirectionLocal.x, -1f, 1f);
		hitDirectionLocal.z = -Mathf.Clamp(hitDirectionLocal.z, -1f, 1f);
		this.thisAnimator.SetFloat(EnemyTeleporter.AnimationImpactHeadLeftRight, hitDirectionLocal.x);
		this.thisAnimator.SetFloat(EnemyTeleporter.AnimationImpactHeadBackForward, hitDirectionLocal.z);
		this.SetAnimatorLayerWeight(AnimationLayerImpact, 1f);
	}

	protected override bool IsAnimatorImpactLayerNotReadyToReduce()
	{
		return false;
	}

	/// <summary>
	/// Any hit during the immunity window of a teleport deals zero damage.
	/// </summary>
	protected override float SubclassDamageResponse(float amount, Vector3 hitPoint, Vector3 hitDirectionLocal, Vector3 force)
	{
		if (this.invincibleTeleport)
		{
			amount = 0f;
		}
		return amount;
	}

	/// <summary>
	/// An animation event with positive damage releases the damage wait loop in DoAttack.
	/// </summary>
	[Beebyte.Obfuscator.SkipRenameAttribute]
	public override void DoAttackDamage(float damage)
	{
		if (damage > 0f)
		{
			this.waitingForAttackDamage = false;
		}
	}

	/// <summary>
	/// On a client only the knockdown and positive-sound checks apply. On the host the enemy and
	/// its punch weapon must both be attacking.
	/// </summary>
	[Beebyte.Obfuscator.SkipRenameAttribute]
	public override void DoWooshSound(float sound)
	{
		if ((this.isAttacking || NetworkManager.IsMultiplayerAndNotHost) && !this.IsKnockedDown && sound > 0f && (this.leftHandPunchWeapon.isAttacking || NetworkManager.IsMultiplayerAndNotHost))
		{
			this.leftHandPunchWeapon.StartAttackingEnemy();
		}
	}

	/// <summary>
	/// Only the melee and prepare sound indices play here; any other byte is ignored.
	/// </summary>
	public override void ClientPlaySound(byte[] data, int dataLength)
	{
		if (data[0] == SoundIndex_SoundMeleeAttack)
		{
			JALVIRIOSoundManager.PlayOneShot("TeleporterMeleeAttack", base.transform.position, JALVIRIOSoundManager.SoundType.Effect);
			return;
		}
		if (data[0] == SoundIndex_SoundPrepare)
		{
			JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound("TeleporterTeleportPrepare"), base.transform.position, base.transform, 1f, 3f, 80f, 1f, true, JALVIRIOSoundManager.SoundType.Effect, true, false, null, null, true, false, false, null);
		}
	}

	/// <summary>
	/// Melee runs when the target is in a shop or within 3 units. A multiplayer client always takes
	/// the ranged branch because the melee condition excludes it.
	/// </summary>
	protected override IEnumerator DoAttack(bool lunge)
	{
		this.isAttacking = true;
		this.lastAttackTime = Time.time;
		this.waitingForAttackDamage = true;
		if (((this.target != null && this.target.IsInShop()) || this.distanceToTarget <= AttackRangeMelee) && !NetworkManager.IsMultiplayerAndNotHost)
		{
			this.timeUntilCanAttack = MinTimeBetweenMeleeAttacks;
			float hitDamage = 0f;
			if (this.leftHandPunchWeapon)
			{
				this.leftHandPunchWeapon.isAttacking = true;
				hitDamage = this.leftHandPunchWeapon.damageAmountForEnemies;
			}
			// Without a punch weapon the damage stays zero.
			hitDamage *= this.attackDamageMultiplier;
			this.PlayAttackSound(4, true);
			this.SetAnimationTrigger(EnemyTeleporter.AnimationMelee, true);
			JALVIRIOSoundManager.PlayOneShot("TeleporterMeleeAttack", base.transform.position, JALVIRIOSoundManager.SoundType.Effect);
			this.SyncSound(SoundIndex_SoundMeleeAttack);
			float extraAttackRange = 0f;
			bool transitionedFromLocomotion = false;
			// Waits until damage is signalled, the attack stops, the enemy dies or
			// MaxAttackDamageWaitTime runs out. Coming back to locomotion after having left it
			// ends the attack early.
			float timeLeft = Enemy.MaxAttackDamageWaitTime;
			while (this.isAttacking && !this.isDead && this.waitingForAttackDamage && timeLeft > 0f)
			{
				yield return null;
				timeLeft -= Time.deltaTime * 1f;
				if (this.hasAnimator)
				{
					if (this.IsInLocomotion())
					{
						if (transitionedFromLocomotion)
						{
							this.StopAttacking();
						}
					}
					else
					{
						transitionedFromLocomotion = true;
					}
				}
			}
			if (timeLeft <= 0f && this.isAttacking)
			{
				this.StopAttacking();
			}
			this.waitingForAttackDamage = false;
			// Only the host or single player applies the hit, and only if the enemy is still
			// alive, attacking and standing. The reach adds the target's own attack distance to
			// the weapon and enemy range bonuses.
			if (NetworkManager.IsSinglePlayerOrHost && this.target != null && !this.IsDeadOrWillDie() && this.isAttacking && !this.IsKnockedDown)
			{
				float attackReach = this.target.GetTargetAttackDistance() + ((this.weapon != null) ? this.weapon.extraWeaponRangeForEnemies : 0f) + this.extraAttackRange + extraAttackRange;
				byte hitForce = byte.MaxValue;
				this.EnemyAttackPlayer(hitDamage, attackReach, this.target != null && this.target.IsAPlayer(), byte.MaxValue, null);
				if (NetworkManager.IsMultiplayer && this.target != null && this.target.IsAPlayer())
				{
					// Packet layout: damage as a float in bytes 0-3, reach as a float in bytes
					// 4-7, and hit force in byte 8, using BitConverter's native byte order.
					byte[] packet = new byte[9];
					Array.Copy(BitConverter.GetBytes(hitDamage), 0, packet, 0, 4);
					Array.Copy(BitConverter.GetBytes(attackReach), 0, packet, 4, 4);
					packet[8] = hitForce;
					CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, this.enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyAttackPlayer, packet);
				}
			}
			// Gives the animation up to 2 seconds to return to locomotion before the attack is
			// forced to stop.
			timeLeft = 2f;
			while (this.isAttacking && !this.isDead && !this.IsKnockedDown && timeLeft > 0f)
			{
				yield return null;
				timeLeft -= Time.deltaTime * 1f;
				if (this.hasAnimator && this.IsInLocomotion())
				{
					this.StopAttacking();
				}
			}
			if (this.isAttacking && timeLeft <= 0f)
			{
				this.StopAttacking();
			}
		}
		else
		{
			if (NetworkManager.IsMultiplayerAndHost)
			{
				CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, this.enemyIndex, PTTRNet.RFCEP_RELIABLE_SyncDoAttack, CharacterManager.EmptyByteArray);
			}
			// Ranged sequence: a 0.7-second wind-up, 1 second of charge effects, the shot, then 2
			// seconds before stopping; the next shot waits 12 seconds.
			this.timeUntilAbleToShoot = MinTimeBetweenShots;
			float rangedWaitTime = 0.7f;
			this.PlayAttackSound(3, false);
			if (this.hasAnimator && this.thisAnimator)
			{
				this.thisAnimator.SetTrigger(EnemyTeleporter.AnimationRanged);
			}
			JALVIRIOSoundManager.PlayOneShot("TeleporterRangedAttack", base.transform.position, JALVIRIOSoundManager.SoundType.Effect);
			while (rangedWaitTime > 0f)
			{
				rangedWaitTime -= Time.deltaTime;
				yield return null;
			}
			if (this.isDead)
			{
				yield break;
			}
			int chargeParticleCount = this.preShootParticles.Length;
			for (int i = 0; i < chargeParticleCount; i++)
			{
				if (this.preShootParticles[i])
				{
					ParticleSystem.EmissionModule emission = this.preShootParticles[i].emission;
					emission.enabled = true;
				}
			}
			int chargeObjectCount = this.preShootGameobjects.Length;
			for (int j = 0; j < chargeObjectCount; j++)
			{
				if (this.preShootGameobjects[j])
				{
					this.preShootGameobjects[j].SetActive(true);
				}
			}
			rangedWaitTime = 1f;
			while (rangedWaitTime > 0f)
			{
				rangedWaitTime -= Time.deltaTime;
				yield return null;
			}
			// A death during the charge switches the charge effects back off and fires nothing.
			if (this.isDead)
			{
				int deathParticleCount = this.preShootParticles.Length;
				for (int k = 0; k < deathParticleCount; k++)
				{
					if (this.preShootParticles[k])
					{
						ParticleSystem.EmissionModule emission = this.preShootParticles[k].emission;
						emission.enabled = false;
					}
				}
				int deathObjectCount = this.preShootGameobjects.Length;
				for (int l = 0; l < deathObjectCount; l++)
				{
					if (this.preShootGameobjects[l])
					{
						this.preShootGameobjects[l].SetActive(false);
					}
				}
				yield break;
			}
			if (this.shootyWeapon)
			{
				if (this.Target != null)
				{
					// The shoot point is aimed at the target only at the moment of firing, so
					// movement during the charge is tracked.
					this.shootyWeapon.shootPoint.LookAt(this.Target.GetTargetShootPosition());
				}
				this.shootyWeapon.currentHitForce = this.shootyWeapon.hitForce;
				this.shootyWeapon.StartAttacking();
			}
			// The charge effects are turned off right after firing.
			int shotParticleCount = this.preShootParticles.Length;
			for (int m = 0; m < shotParticleCount; m++)
			{
				if (this.preShootParticles[m])
				{
					ParticleSystem.EmissionModule emission = this.preShootParticles[m].emission;
					emission.enabled = false;
				}
			}
			int shotObjectCount = this.preShootGameobjects.Length;
			for (int n = 0; n < shotObjectCount; n++)
			{
				if (this.preShootGameobjects[n])
				{
					this.preShootGameobjects[n].SetActive(false);
				}
			}
			rangedWaitTime = 2f;
			while (rangedWaitTime > 0f)
			{
				rangedWaitTime -= Time.deltaTime;
				yield return null;
			}
			if (this.isAttacking)
			{
				this.StopAttacking();
			}
		}
		yield break;
	}

	/// <summary>
	/// Bullet hits use the gun's damage with a reach of 1 and a check mask of 0.
	/// </summary>
	public override void BulletHitPlayer(PTTRPlayer player)
	{
		byte checkMask = 0;
		this.EnemyAttackPlayer(this.shootyWeapon.damageAmountForEnemies, 1f, true, checkMask, this.shootyWeapon);
	}

	/// <summary>
	/// On death every voxel element fades and is destroyed, including severed and combined-mesh
	/// parts.
	/// </summary>
	protected override void SubclassKillVoxelElements()
	{
		this.DoTeleportMaterialEffect(false, true);
	}

	private const string SoundLiftOff = "TeleporterLiftOff";

	private const string SoundPrepare = "TeleporterTeleportPrepare";

	private const string SoundMeleeAttack = "TeleporterMeleeAttack";

	private const string SoundRangedAttack = "TeleporterRangedAttack";

	/// <summary>
	/// These byte codes go through SyncSound and are matched in ClientPlaySound, which acts on 1
	/// and 2.
	/// </summary>
	private const byte SoundIndex_SoundLiftOff = 0;

	private const byte SoundIndex_SoundPrepare = 1;

	private const byte SoundIndex_SoundMeleeAttack = 2;

	private const byte SoundIndex_SoundRangedAttack = 3;

	[Header("TELEPORTER")]
	public WeaponGun shootyWeapon;

	public ParticleSystem[] preShootParticles;

	public GameObject[] preShootGameobjects;

	/// <summary>
	/// The parameter hashes are computed once and shared by every instance.
	/// </summary>
	protected static readonly int AnimationImpactHeadLeftRight = Animator.StringToHash("SnapLeftRight");

	protected static readonly int AnimationImpactHeadBackForward = Animator.StringToHash("SnapBackForward");

	protected static readonly int AnimationSpeedZ = Animator.StringToHash("SpeedZ");

	protected static readonly int AnimationAttackMode = Animator.StringToHash("AttackMode");

	protected static readonly int AnimationMelee = Animator.StringToHash("AttackMelee");

	protected static readonly int AnimationRanged = Animator.StringToHash("AttackRanged");

	protected static readonly int AnimationTeleport = Animator.StringToHash("Teleport");

	protected static readonly int AnimationFlying = Animator.StringToHash("Flying");

	/// <summary>
	/// SubclassEnemyInit overwrites this with 3.
	/// </summary>
	private float timeUntilCanAttack = 1f;

	/// <summary>
	/// The first teleport can happen only after 10 seconds with a target.
	/// </summary>
	private float timeUntilAbleToTeleport = 10f;

	private bool flying;

	private bool attackMode;

	/// <summary>
	/// While set, this blocks attacks, silences the moving loop and stops DoTeleport from
	/// restarting.
	/// </summary>
	private bool teleporting;

	/// <summary>
	/// Set only between 2.5 and 6 seconds into TeleportRoutine, zeroing damage through
	/// SubclassDamageResponse.
	/// </summary>
	private bool invincibleTeleport;

	private const float MinTimeBetweenMeleeAttacks = 3f;

	private const float AttackRangeRanged = 25f;

	private const float AttackRangeMelee = 3f;

	private const float MinTimeBetweenTeleports = 14f;

	private const float MinTimeBetweenShots = 12f;

	/// <summary>
	/// Starts at zero, so the ranged range applies as soon as attack mode begins.
	/// </summary>
	private float timeUntilAbleToShoot;

	private float distanceToTarget;

	public JALVIRIOSoundSource soundMoving;

	private bool playingMovingSound;
}
