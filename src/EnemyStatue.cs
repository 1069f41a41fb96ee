/*
 * Drives a statue enemy that freezes while any living player within 30 units is looking toward it,
 * and moves and attacks only while unwatched. Being hit, having hit a player within the last 45
 * seconds, and a few spawn or faction conditions switch this look test off. Each update recomputes
 * the allowAnimation, allowMovement and allowAttack flags. SyncSubState broadcasts them as one
 * bitmask byte from single player or the host, and ClientSyncSubState applies that byte on other
 * peers. The looping move sound is started and stopped alongside movement and mirrored on clients
 * through one-byte sound indices. Attacks are coroutines whose timed hit checks pause during
 * entanglement, and on death the voxel pieces detach and explode after a height-based delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using Pathfinding;
using Pathfinding.RVO;
using Rewired;
using UnityEngine;
using FMOD.Studio.Unity;

public class EnemyStatue : EnemyBeneathMelee
{
	protected override void SubclassAnimatorSetup()
	{
		this.SetupRandomSeed(0);
		// Random.Range with int bounds excludes the upper bound, so this picks one of idle1 to
		// idle6, and the matching "_transition" clip becomes the combat-start animation.
		int idleIndex = UnityEngine.Random.Range(1, 7);
		string idleName = "idle" + idleIndex.ToString();
		this.animStatePreCombat = this.thisAnimation[idleName];
		this.animStateCombatStart = this.thisAnimation[idleName + "_transition"];
		// ClampForever holds the transition on its last frame after it finishes instead of looping
		// or snapping back.
		this.animStateCombatStart.wrapMode = WrapMode.ClampForever;
		this.animStateIdle = this.thisAnimation["active_idle"];
		this.animStateWalkForward = this.thisAnimation["Statue_walk_withEvents"];
		this.animStateIdleCombat = this.thisAnimation["active_idle"];
		this.animStateWalkForwardCombat = this.thisAnimation["Statue_walk_withEvents"];
		this.animStateAttackMelee1 = this.thisAnimation["attack1"];
		this.animStateAttackMelee2 = this.thisAnimation["attack2"];
		this.animStateAttackMelee1.wrapMode = WrapMode.Once;
		this.animStateAttackMelee2.wrapMode = WrapMode.Once;
		this.attackAnimFadeOutSpeed = 0.7f;
		// The shard lord variant gets its own hit sound event names; DoAttackWooshAndDamage
		// assigns one of these to the punch weapon before each attack.
		this.soundStatuePunchHit = ((!this.shardLord) ? "StatuePunchHit" : "ShardLordStatuePunchHit");
		this.soundStatueSlamHit = ((!this.shardLord) ? "StatueSlamHit" : "ShardLordStatueSlamHit");
		this.hammerDamageMultiplier = 2f;
		this.hasPreFootstepSound = true;
		this.resumeMovingIfFarFromTarget = true;
		this.attackRoutineEndsAtAnimationEnd = true;
		// Statues that cannot deploy never start in the frozen pre-combat pose.
		if (this.CannotDeploy())
		{
			this.deployed = false;
		}
		// A deployed statue shows the first frame of its idle clip: full weight, time 0 and speed
		// 0 hold the pose, and allowAnimation false keeps it there until Deploy runs.
		if (this.deployed)
		{
			this.animStatePreCombat.enabled = true;
			this.animStatePreCombat.weight = 1f;
			this.animStatePreCombat.time = 0f;
			this.animStatePreCombat.speed = 0f;
			this.allowAnimation = false;
		}
		this.forceFootstepSound = true;
	}

	/// <summary>
	/// True for statues spawned in mid-play, in Beneath area 5, or in the endless arena;
	/// SubclassUpdate also uses it to skip the look test.
	/// </summary>
	private bool CannotDeploy()
	{
		return this.wasSpawnedIn || (GameManager.IsBeneath && Beneath.CurrentArea == 5) || GameManager.IsEndlessArena;
	}

	/// <summary>
	/// Remembers whether the statue was already stopped so SubclassUnentangle restarts movement
	/// only when it had been moving. Any off-mesh link traversal is completed and the claimed path
	/// released before the path is cleared and the agent disabled, then avoidance and animation are
	/// turned off so the statue freezes in place.
	/// </summary>
	protected override void SubclassEntangle()
	{
		this.wasStoppedBeforeEntangle = this.stopped;
		if (!this.stopped)
		{
			this.StopMoving(true);
		}
		if (this.navMeshAgent)
		{
			if (this.wasOnOffMeshLink)
			{
				this.navMeshAgent.CompleteLinkTraversal();
				this.wasOnOffMeshLink = false;
			}
			if (this.navSeeker)
			{
				this.navSeeker.ReleaseClaimedPath();
			}
			this.navMeshAgent.ClearPath();
			this.navMeshAgent.enabled = false;
			this.navAgentActivated = false;
		}
		if (this.rvoController)
		{
			this.rvoController.enabled = false;
		}
		this.thisAnimation.enabled = false;
	}

	/// <summary>
	/// Undoes SubclassEntangle: animation comes back first, movement restarts only if it was
	/// running before entanglement, and avoidance and the nav agent are re-enabled;
	/// navAgentActivated is set true even when there is no agent.
	/// </summary>
	protected override void SubclassUnentangle()
	{
		this.thisAnimation.enabled = true;
		if (!this.wasStoppedBeforeEntangle)
		{
			this.StartMoving();
		}
		if (this.rvoController)
		{
			this.rvoController.enabled = true;
		}
		if (this.navMeshAgent)
		{
			this.navMeshAgent.enabled = true;
		}
		this.navAgentActivated = true;
	}

	public override void Deploy()
	{
		// Three seconds of forced move sound after deploying, counted down in SubclassUpdate only
		// while the statue may move and animate, so the grinding sound plays even before velocity
		// reaches the 0.2 threshold.
		this.forceMoveSoundTime = 3f;
		base.Deploy();
	}

	/// <summary>
	/// Recomputes the three allow flags from the target and the looking players, then starts or
	/// stops the move sound to match. The sub-state is synced only when allowAnimation actually
	/// changed. Always returns true.
	/// </summary>
	protected override bool SubclassUpdate()
	{
		bool subStateChanged = false;
		if (this.target != null && this.target.IsAPlayer())
		{
			// These conditions skip the look test and keep the statue active. For example, after a
			// player hit at time 100, lastHitPlayerTime stays within ActiveTimeAfterHitPlayer
			// until time 145, so the statue ignores being watched until then.
			if (this.faction == CharacterManager.SpecialFriendlyFaction || this.shardLord || this.CannotDeploy() || Time.time - this.lastHitTime < EnemyStatue.ActiveTimeAfterHit || Time.time - this.lastHitPlayerTime < EnemyStatue.ActiveTimeAfterHitPlayer)
			{
				if (this.deployed)
				{
					this.Deploy();
				}
				if (!this.allowAnimation)
				{
					this.allowAnimation = true;
					subStateChanged = true;
				}
				this.allowMovement = true;
				this.allowAttack = true;
			}
			else
			{
				bool wasAnimating = this.allowAnimation;
				// Up to four lookers are tested. Single player fills only slot 0; in multiplayer
				// each slot is cleared and then set to the local player or that peer's network
				// model, so slots without either stay null and are skipped.
				int numLookers = 1;
				if (NetworkManager.IsSinglePlayer)
				{
					this.charactersToTestViewOf[0] = EntityManager.MainPlayer;
				}
				else
				{
					numLookers = NetworkManager.Instance.numPlayers;
					for (int i = 0; i < numLookers; i++)
					{
						this.charactersToTestViewOf[i] = null;
						if (NetworkManager.Instance.connectedPlayers[i].self)
						{
							this.charactersToTestViewOf[i] = EntityManager.MainPlayer;
						}
						else if (NetworkManager.Instance.connectedPlayers[i].netPlayerModel)
						{
							this.charactersToTestViewOf[i] = NetworkManager.Instance.connectedPlayers[i].netPlayerModel;
						}
					}
				}
				// This is the statue's own look-at point, which every looker vector below starts
				// from.
				Vector3 targetLookAtPosition = this.GetTargetLookAtPosition();
				bool seen = false;
				for (int j = 0; j < numLookers; j++)
				{
					IEnemyTarget enemyTarget = this.charactersToTestViewOf[j];
					if (enemyTarget == null)
					{
						continue;
					}
					Vector3 lookerLookAtPosition = enemyTarget.GetTargetLookAtPosition();
					// Only living lookers whose eye point lies within 30 units (900 is 30 squared)
					// of the statue can freeze it.
					if (!enemyTarget.IsDead() && PrideTor.DistanceSqr(targetLookAtPosition, lookerLookAtPosition) <= EnemyStatue.MinDistanceForLookerRelevanceSqr)
					{
						Vector3 lookDirection = enemyTarget.GetLookDirection();
						// toLooker is the unit vector from the statue to the looker's eye. For a
						// unit look direction, a dot below 0.02 means the looker faces roughly 90
						// degrees or more away from that vector, that is, toward the statue:
						// facing straight at it gives -1 and facing sideways gives 0, and both
						// count as seen.
						Vector3 toLooker = lookerLookAtPosition - targetLookAtPosition;
						float magnitude = toLooker.magnitude;
						toLooker /= magnitude;
						if (Vector3.Dot(lookDirection, toLooker) < 0.02f)
						{
							seen = true;
							break;
						}
						// The second probe repeats the test from the looker's target position
						// instead of its eye point.
						Vector3 targetPosition = enemyTarget.GetTargetPosition();
						toLooker = targetPosition - targetLookAtPosition;
						magnitude = toLooker.magnitude;
						toLooker /= magnitude;
						if (Vector3.Dot(lookDirection, toLooker) < 0.02f)
						{
							seen = true;
							break;
						}
						// The third and fourth probes use the midpoint between the looker's two
						// points, shifted one unit each way along the statue's right axis, so a
						// glance that just clears the centre line still counts.
						Vector3 right = base.transform.right;
						Vector3 lookerCenter = targetPosition * 0.5f + lookerLookAtPosition * 0.5f;
						toLooker = lookerCenter + right - targetLookAtPosition;
						magnitude = toLooker.magnitude;
						toLooker /= magnitude;
						if (Vector3.Dot(lookDirection, toLooker) < 0.02f)
						{
							seen = true;
							break;
						}
						toLooker = lookerCenter - right - targetLookAtPosition;
						magnitude = toLooker.magnitude;
						toLooker /= magnitude;
						if (Vector3.Dot(lookDirection, toLooker) < 0.02f)
						{
							seen = true;
							break;
						}
						seen = false;
					}
				}
				// Being seen clears all three flags. subStateChanged is set only when
				// allowAnimation flips, which keeps the network sync to real changes.
				if (seen)
				{
					if (this.allowAnimation)
					{
						this.allowAnimation = false;
						subStateChanged = true;
					}
					this.allowMovement = false;
					this.allowAttack = false;
				}
				else
				{
					if (!this.allowAnimation)
					{
						this.allowAnimation = true;
						subStateChanged = true;
					}
					this.allowMovement = true;
					this.allowAttack = true;
				}
				// On the frame the statue freezes, the move sound stops at once. The pre-step
				// sound is cut only if it started less than 0.5 seconds ago, since an older one
				// has already played out.
				if (wasAnimating && !this.allowAnimation && this.moveSoundPlaying)
				{
					this.soundMoving.Stop(true, false);
					if (this.footPreStepTime > Time.time - 0.5f)
					{
						this.footPreStepSound.Stop(true);
					}
					this.moveSoundPlaying = false;
					this.SyncSound(SoundIndex_StopMoving);
				}
			}
		}
		else if (this.target != null)
		{
			// A non-player target never freezes the statue; it deploys if still deployed and may
			// animate, move and attack.
			if (this.deployed)
			{
				this.Deploy();
			}
			if (!this.allowAnimation)
			{
				this.allowAnimation = true;
				subStateChanged = true;
			}
			this.allowMovement = true;
			this.allowAttack = true;
		}
		// sqrMagnitude 0.04 is a speed of 0.2. The sound starts when the statue may move and
		// animate and is either that fast or still inside the forced window, and it stops as soon
		// as any of these conditions fails.
		if (!this.moveSoundPlaying && this.allowMovement && this.allowAnimation && (this.Velocity.sqrMagnitude >= 0.04f || this.forceMoveSoundTime > 0f))
		{
			this.soundMoving.Play();
			this.moveSoundPlaying = true;
			this.footPreStepSound = JALVIRIOSoundManager.PlayFootPreStepAudio(base.transform.position, JALVIRIOSoundManager.FootstepMoveState.Walk, this.thisSoundType, this.thisSubSoundType, true);
			this.footPreStepTime = Time.time;
			this.SyncSound(SoundIndex_StartMoving);
		}
		else if (this.moveSoundPlaying && (!this.allowMovement || !this.allowAnimation || (this.Velocity.sqrMagnitude < 0.04f && this.forceMoveSoundTime <= 0f)))
		{
			this.soundMoving.Stop(true, false);
			if (this.footPreStepTime > Time.time - 0.5f)
			{
				this.footPreStepSound.Stop(true);
			}
			this.moveSoundPlaying = false;
			this.SyncSound(SoundIndex_StopMoving);
		}
		if (this.allowMovement && this.allowAnimation)
		{
			// The forced window runs down only while the statue is free, so time spent frozen does
			// not use it up.
			this.forceMoveSoundTime -= Time.deltaTime;
		}
		if (subStateChanged)
		{
			this.SyncSubState();
		}
		return true;
	}

	/// <summary>
	/// Applies the host's move sound events on clients: data[0] is SoundIndex_StopMoving or
	/// SoundIndex_StartMoving. It mirrors the host's stop and start steps without re-syncing, and
	/// it ignores a stop while silent and a start while already playing.
	/// </summary>
	public override void ClientPlaySound(byte[] data, int dataLength)
	{
		if (data[0] == SoundIndex_StopMoving)
		{
			if (this.moveSoundPlaying)
			{
				this.soundMoving.Stop(true, false);
				if (this.footPreStepTime > Time.time - 0.5f)
				{
					this.footPreStepSound.Stop(true);
				}
				this.moveSoundPlaying = false;
				return;
			}
		}
		else if (data[0] == SoundIndex_StartMoving && !this.moveSoundPlaying)
		{
			this.soundMoving.Play();
			this.moveSoundPlaying = true;
			this.footPreStepSound = JALVIRIOSoundManager.PlayFootPreStepAudio(base.transform.position, JALVIRIOSoundManager.FootstepMoveState.Walk, this.thisSoundType, this.thisSubSoundType, true);
			this.footPreStepTime = Time.time;
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public override void LeftFootSound(AnimationEvent evt)
	{
		// A lodDistance of 4 or more skips footsteps, pre-steps and camera shake entirely.
		if (this.lodDistance >= 4)
		{
			return;
		}
		// Legacy events always play; animator events play only from a clip weighted above 0.5, so
		// a blend between two walk clips does not double the step.
		if (evt.isFiredByLegacy || evt.animatorClipInfo.weight > 0.5f)
		{
			Vector3 position = this.leftFootTransform.position;
			JALVIRIOSoundManager.PlayFootStepAudio(position, JALVIRIOSoundManager.FootstepMoveState.Walk, this.thisSoundType, this.thisSubSoundType, false);
			// The pre-step for the opposite foot plays only if none started in the last 0.5
			// seconds, which avoids stacking on the one SubclassUpdate starts with the move sound.
			if (this.footPreStepTime < Time.time - 0.5f)
			{
				this.footPreStepSound = JALVIRIOSoundManager.PlayFootPreStepAudio(this.rightFootTransform.position, JALVIRIOSoundManager.FootstepMoveState.Walk, this.thisSoundType, this.thisSubSoundType, true);
				this.footPreStepTime = Time.time;
			}
			// The shard lord shakes the camera harder, 0.03 against 0.02, around the foot that
			// landed.
			float shakeAmount = this.shardLord ? 0.03f : 0.02f;
			CameraEffects.ProximityShake(shakeAmount, shakeAmount, 0.3f, 20f, position);
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public override void RightFootSound(AnimationEvent evt)
	{
		if (this.lodDistance >= 4)
		{
			return;
		}
		if (evt.isFiredByLegacy || evt.animatorClipInfo.weight > 0.5f)
		{
			Vector3 position = this.rightFootTransform.position;
			JALVIRIOSoundManager.PlayFootStepAudio(this.rightFootTransform.position, JALVIRIOSoundManager.FootstepMoveState.Walk, this.thisSoundType, this.thisSubSoundType, false);
			if (this.footPreStepTime < Time.time - 0.5f)
			{
				this.footPreStepSound = JALVIRIOSoundManager.PlayFootPreStepAudio(this.leftFootTransform.position, JALVIRIOSoundManager.FootstepMoveState.Walk, this.thisSoundType, this.thisSubSoundType, true);
				this.footPreStepTime = Time.time;
			}
			float shakeAmount = this.shardLord ? 0.03f : 0.02f;
			CameraEffects.ProximityShake(shakeAmount, shakeAmount, 0.3f, 20f, position);
		}
	}

	/// <summary>
	/// Packs the flags into one byte: 1 animation, 2 attack, 4 movement, 8 deployed. For example, a
	/// deployed statue being watched sends 8, and a free statue that has deployed sends 7.
	/// </summary>
	public void SyncSubState()
	{
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			byte[] array = new byte[1];
			if (this.allowAnimation)
			{
				array[0] |= 1;
			}
			if (this.allowAttack)
			{
				array[0] |= 2;
			}
			if (this.allowMovement)
			{
				array[0] |= 4;
			}
			if (this.deployed)
			{
				array[0] |= 8;
			}
			CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, this.enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemySubStateSync, array);
		}
	}

	/// <summary>
	/// Decodes the SyncSubState byte. A clear deployed bit does not just clear the local flag: a
	/// statue still deployed locally calls Deploy, so clients leave the frozen pose the same way
	/// the host does.
	/// </summary>
	public override void ClientSyncSubState(byte[] data)
	{
		if ((data[0] & 1) == 1)
		{
			this.allowAnimation = true;
		}
		else
		{
			this.allowAnimation = false;
		}
		if ((data[0] & 2) == 2)
		{
			this.allowAttack = true;
		}
		else
		{
			this.allowAttack = false;
		}
		if ((data[0] & 4) == 4)
		{
			this.allowMovement = true;
		}
		else
		{
			this.allowMovement = false;
		}
		if ((data[0] & 8) == 8)
		{
			this.deployed = true;
			return;
		}
		if (this.deployed)
		{
			this.Deploy();
		}
	}

	/// <summary>
	/// The host broadcasts the attack and its lunge flag first, then the statue stops moving and
	/// crossfades to attack2 for a lunge or attack1 otherwise, while the crossfade runs as its own
	/// coroutine. The woosh-and-damage coroutine is awaited in full. With
	/// attackRoutineEndsAtAnimationEnd set in SubclassAnimatorSetup, the wait on normalizedTime is
	/// skipped. StopAttacking runs only if the statue is alive and still attacking.
	/// </summary>
	protected override IEnumerator DoAttack(bool lunge)
	{
		if (NetworkManager.IsMultiplayerAndHost)
		{
			CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, this.enemyIndex, PTTRNet.RFCEP_RELIABLE_SyncDoAttack, lunge ? CharacterManager.ByteArray1 : CharacterManager.ByteArray0);
		}
		this.isAttacking = true;
		this.lastAttackTime = Time.time;
		this.waitingForAttackDamage = true;
		// An armed statue flags its weapon, otherwise the left-hand punch weapon carries the
		// attack.
		if (this.weapon)
		{
			this.weapon.isAttacking = true;
		}
		else
		{
			this.leftHandPunchWeapon.isAttacking = true;
		}
		this.StopMoving(true);
		if (NetworkManager.IsMultiplayerAndHost)
		{
			this.SendAttackAnimationSync(true, !lunge);
		}
		AnimationState attackAnimState = lunge ? this.animStateAttackMelee2 : this.animStateAttackMelee1;
		base.StartCoroutine(this.CrossfadeToAttack(attackAnimState, 3f));
		IEnumerator attackEnumerator = this.DoAttackWooshAndDamage(lunge);
		yield return base.StartCoroutine(attackEnumerator);
		if (!this.attackRoutineEndsAtAnimationEnd)
		{
			float forceEndTime = Time.time + this.forceAttackEndDuration;
			while (!this.isDead && attackAnimState.normalizedTime < 1f && Time.time < forceEndTime)
			{
				yield return null;
			}
		}
		if (attackEnumerator != null)
		{
			base.StopCoroutine(attackEnumerator);
		}
		if (this.isDead)
		{
			yield break;
		}
		if (this.isAttacking)
		{
			this.StopAttacking();
		}
		yield break;
	}

	/// <summary>
	/// t advances only while the statue is not entangled, so entanglement pauses the attack
	/// timeline, and death aborts it at any step. A lunge wooshes at 0.63 seconds and checks a hit
	/// at 1.0; a punch wooshes at 0.5, checks at 0.6, wooshes at 1.0 and checks again at 1.16. Hit
	/// checks run only in single player or on the host, and a hit sets lastHitPlayerTime, which
	/// keeps the statue active for 45 seconds.
	/// </summary>
	protected override IEnumerator DoAttackWooshAndDamage(bool lunge)
	{
		float t = 0f;
		// Both clips start at full speed because the previous attack ended them at half speed for
		// its slow recovery.
		this.animStateAttackMelee1.speed = 1f;
		this.animStateAttackMelee2.speed = 1f;
		if (lunge)
		{
			this.leftHandPunchWeapon.customHitSound = this.soundStatueSlamHit;
			this.PlayAttackSound(3, false);
			JALVIRIOSoundManager.PlayOneShot("StatueAttackSlam", base.transform.position, JALVIRIOSoundManager.SoundType.Effect);
			while (t < 0.63f)
			{
				if (!this.isEntangled)
				{
					t += Time.deltaTime;
				}
				if (this.isDead)
				{
					yield break;
				}
				yield return null;
			}
			if (this.isDead)
			{
				yield break;
			}
			this.DoWooshSound(1f);
			while (t < 1f)
			{
				if (!this.isEntangled)
				{
					t += Time.deltaTime;
				}
				if (this.isDead)
				{
					yield break;
				}
				yield return null;
			}
			if (this.isDead)
			{
				yield break;
			}
			if (NetworkManager.IsSinglePlayerOrHost && this.CheckPlayerHit(1f))
			{
				this.lastHitPlayerTime = Time.time;
			}
			this.animStateAttackMelee1.speed = 0.5f;
			this.animStateAttackMelee2.speed = 0.5f;
			yield break;
		}
		this.leftHandPunchWeapon.customHitSound = this.soundStatuePunchHit;
		this.PlayAttackSound(4, false);
		JALVIRIOSoundManager.PlayOneShot("StatueAttackPunch", base.transform.position, JALVIRIOSoundManager.SoundType.Effect);
		while (t < 0.5f)
		{
			if (!this.isEntangled)
			{
				t += Time.deltaTime;
			}
			if (this.isDead)
			{
				yield break;
			}
			yield return null;
		}
		if (this.isDead)
		{
			yield break;
		}
		this.DoWooshSound(1f);
		while (t < 0.6f)
		{
			if (!this.isEntangled)
			{
				t += Time.deltaTime;
			}
			if (this.isDead)
			{
				yield break;
			}
			yield return null;
		}
		if (this.isDead)
		{
			yield break;
		}
		if (NetworkManager.IsSinglePlayerOrHost && this.CheckPlayerHit(0.5f))
		{
			this.lastHitPlayerTime = Time.time;
		}
		while (t < 1f)
		{
			if (!this.isEntangled)
			{
				t += Time.deltaTime;
			}
			if (this.isDead)
			{
				yield break;
			}
			yield return null;
		}
		if (this.isDead)
		{
			yield break;
		}
		this.DoWooshSound(1f);
		while (t < 1.16f)
		{
			if (!this.isEntangled)
			{
				t += Time.deltaTime;
			}
			if (this.isDead)
			{
				yield break;
			}
			yield return null;
		}
		if (this.isDead)
		{
			yield break;
		}
		if (NetworkManager.IsSinglePlayerOrHost && this.CheckPlayerHit(0.5f))
		{
			this.lastHitPlayerTime = Time.time;
		}
		this.animStateAttackMelee1.speed = 0.5f;
		this.animStateAttackMelee2.speed = 0.5f;
		yield break;
	}

	/// <summary>
	/// In single player or on the host, each remaining piece is removed from the combined mesh,
	/// stripped of its base blocks, unparented and given a clear time 15 seconds later. Every peer
	/// then explodes the pieces with a delay of 2 seconds plus half their height above the root,
	/// clamped to 0 to 2; for example, a piece 1.2 units up waits 2 + 0.6 = 2.6 seconds.
	/// </summary>
	protected override void SubclassKillVoxelElements()
	{
		float now = Time.time;
		int count = this.voxelElements.Length;
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			for (int i = 0; i < count; i++)
			{
				VoxelElement voxelElement = this.voxelElements[i];
				if (voxelElement)
				{
					voxelElement.RemoveFromCombinedMesh();
					voxelElement.hasAliveEnemy = false;
					voxelElement.RemoveBaseBlocksAndConnections(0f);
					voxelElement.transform.SetParent(null, true);
					voxelElement.clearTime = now + 15f;
				}
			}
		}
		float maxDelay = 0f;
		for (int j = 0; j < count; j++)
		{
			VoxelElement voxelElement2 = this.voxelElements[j];
			if (voxelElement2)
			{
				float delay = Mathf.Max(0f, 2f + Mathf.Clamp(voxelElement2.transform.position.y - base.transform.position.y, 0f, 2f) * 0.5f);
				maxDelay = Mathf.Max(delay, maxDelay);
				if (!voxelElement2.controllingCombinedMesh)
				{
					voxelElement2.ExplodeDelayed(delay, 5f, 40f, voxelElement2.transform.position, false, false, 0.5f, 0f, true, true);
				}
			}
		}
		// Pieces that control a combined mesh explode last, at the longest delay given to any
		// piece.
		for (int k = 0; k < count; k++)
		{
			VoxelElement voxelElement3 = this.voxelElements[k];
			if (voxelElement3 && voxelElement3.controllingCombinedMesh)
			{
				voxelElement3.ExplodeDelayed(maxDelay, 5f, 40f, voxelElement3.transform.position, false, false, 0.5f, 0f, true, true);
			}
		}
	}

	protected override void OnDrawGizmos()
	{
		base.OnDrawGizmos();
		// In the editor a 5-unit upward line shows the state: blue while the statue may animate,
		// red while frozen.
		Gizmos.color = (this.allowAnimation ? Color.blue : Color.red);
		Gizmos.DrawLine(base.transform.position, base.transform.position + base.transform.up * 5f);
	}

	/// <summary>
	/// Looping move sound, started and stopped together with moveSoundPlaying on host and clients.
	/// </summary>
	public JALVIRIOSoundSource soundMoving;

	/// <summary>
	/// Seconds of move sound still forced after Deploy; positive values play the sound regardless
	/// of velocity.
	/// </summary>
	private float forceMoveSoundTime;

	private JALVIRIOSoundSourceOneShot footPreStepSound;

	private bool moveSoundPlaying;

	public const string SoundMove = "StatueMove";

	public const string SoundSlam = "StatueAttackSlam";

	public const string SoundPunch = "StatueAttackPunch";

	private const string SoundStatuePunchHit = "StatuePunchHit";

	private const string SoundStatueSlamHit = "StatueSlamHit";

	private const string SoundShardLordStatuePunchHit = "ShardLordStatuePunchHit";

	private const string SoundShardLordStatueSlamHit = "ShardLordStatueSlamHit";

	/// <summary>
	/// Values of data[0] sent through SyncSound and read by ClientPlaySound.
	/// </summary>
	private const byte SoundIndex_StopMoving = 0;

	private const byte SoundIndex_StartMoving = 1;

	private string soundStatuePunchHit;

	private string soundStatueSlamHit;

	/// <summary>
	/// Starts far in the past so the 45-second active window after hitting a player is closed at
	/// spawn.
	/// </summary>
	protected float lastHitPlayerTime = -1000f;

	private bool wasStoppedBeforeEntangle;

	/// <summary>
	/// Seconds the statue ignores lookers after being hit, or after hitting a player.
	/// </summary>
	protected const float ActiveTimeAfterHit = 45f;

	protected const float ActiveTimeAfterHitPlayer = 45f;

	/// <summary>
	/// One slot per tested looker, filled again on each update that runs the look test.
	/// </summary>
	private IEnemyTarget[] charactersToTestViewOf = new IEnemyTarget[4];

	/// <summary>
	/// 30 units, squared for comparison with DistanceSqr.
	/// </summary>
	private const float MinDistanceForLookerRelevanceSqr = 900f;

	/// <summary>
	/// When the last pre-step sound started; compared against the 0.5-second window before a
	/// pre-step is stopped or replaced.
	/// </summary>
	private float footPreStepTime;

	private const float MaxFootPreStepTime = 0.5f;
}
