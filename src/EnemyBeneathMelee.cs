/*
 * Drives a melee enemy that can start frozen in a deployed pose, plays its intro clip when combat
 * begins, then chases targets and attacks them while blending legacy Animation states by hand-set
 * weights. Start is a coroutine holding the host's slow decision loop, which picks targets and
 * destinations roughly once a second. DoUpdate runs every tick for attack timing, stopping and
 * speed. SetMovementAnimation blends idle, walk and attack weights, and it shares attackAnimWeight
 * with DoAttack and CrossfadeToAttack, fading that weight back out once isAttacking is cleared.
 * Multiplayer clients leave Start early and only animate, following the host through small byte
 * packets.
 */
using System;
using System.Collections;
using UnityEngine;

public class EnemyBeneathMelee : Enemy
{
	protected override void SubclassEnemyInit()
	{
		// The Animator comes from the beAnimator field; hasAnimator then decides between Animator
		// and legacy Animation paths elsewhere, for example in AnimatorCull.
		this.thisAnimator = this.beAnimator;
		this.hasAnimator = (this.thisAnimator != null);
		this.isHuman = false;
		this.applyAppearance = false;
		this.getMaxSpeedFromDifficultyManager = false;
		if (!string.IsNullOrEmpty(this.moveSound))
		{
			this.moveSoundObject = SoundLibrary.GetSound(this.moveSound);
		}
		// The serialized startsDeployed overrides the field's default of true.
		// SubclassAnimatorSetup runs before SetDeployed, which writes the idle, walk and
		// pre-combat states.
		this.deployed = this.startsDeployed;
		this.SubclassAnimatorSetup();
		if (this.deployed)
		{
			this.SetDeployed();
		}
		if (this.leftHandPunchWeapon)
		{
			// Marks the built-in punch weapon as held by this enemy; DoAttack falls back to it
			// whenever weapon is unset, and CheckPlayerHit takes damage from it.
			this.leftHandPunchWeapon.characterHolding = this;
			this.leftHandPunchWeapon.held = true;
			this.leftHandPunchWeapon.hasBeenHeld = true;
		}
	}

	/// <summary>
	/// Hook for subclasses; empty here.
	/// </summary>
	protected virtual void SubclassAnimatorSetup()
	{
	}

	protected override void SetFace(byte faceType)
	{
	}

	protected override IEnumerator Start()
	{
		this.hasRunStart = true;
		int updateIndex;
		// On clients no AI runs: the interpolation buffer is filled with the current pose so early
		// network updates have a sane history, and the coroutine ends.
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			for (updateIndex = 0; updateIndex < Enemy.NetClientUpdatesBufferLength; updateIndex++)
			{
				this.netClientUpdates[updateIndex] = new Enemy.NetClientUpdate(Time.realtimeSinceStartup, base.transform.localPosition, base.transform.localRotation, Vector3.zero, false);
			}
			this.childColliders = base.GetComponentsInChildren<BoxCollider>();
			yield break;
		}
		this.startPosition = base.transform.position;
		// The random friendly-faction roll happens only when no forced target is set; a forced
		// target is assigned directly instead.
		if (this.attackImmediately == null && LevelModifiers.IsModifierSet(LevelModifiers.Modifier.RandomFriends, false))
		{
			if (UnityEngine.Random.value < Enemy.RandomFriendChance)
			{
				this.AddToSpecialFriendlyFaction();
			}
		}
		else if (this.attackImmediately != null)
		{
			CharacterManager.SetEnemyTarget(this, this.attackImmediately);
		}
		this.childColliders = base.GetComponentsInChildren<BoxCollider>();
		// The non-combat animation is removed when it needs a sitting weapon that is absent, or
		// when the NoWeapons or RandomWeapons modifier may have replaced that weapon.
		if (this.nonCombatAnimaton && this.nonCombatAnimaton.dontUseIfNoSittingWeapon && (!this.sittingOnWeapon || LevelModifiers.IsModifierSet(LevelModifiers.Modifier.NoWeapons, false) || LevelModifiers.IsModifierSet(LevelModifiers.Modifier.RandomWeapons, false)))
		{
			UnityEngine.Object.Destroy(this.nonCombatAnimaton);
			this.nonCombatAnimaton = null;
		}
		if (!this.willDoInitialNavSnap && GameManager.IsBeneath)
		{
			this.DoNavSnapDown();
		}
		// Combat starts only if enemies are allowed to, the enemy is not told to wait, and at
		// least one trigger applies: forced combat, a forced target, a global forced-combat flag
		// or everyone being angry.
		this.inCombat = (!this.dontStartCombatImmediately && EntityManager.EnemiesCanStartCombat && (this.forceStartCombat || this.attackImmediately != null || CharacterManager.ForcedCombat || EntityManager.EveryoneIsAngry));
		if (!this.inCombat)
		{
			this.StopCombat(0f);
		}
		else
		{
			// StartCombat does nothing while inCombat is already true, and inCombat was just set
			// above. StopCombat clears it first, so StartCombat then deploys, enables navigation
			// and alerts others.
			this.StopCombat(0f);
			this.StartCombat(0f, true, 15f);
		}
		if (this.instantAttack)
		{
			this.timeUntilNextAttack = 0f;
		}
		else if (this.emotionalState == Enemy.EmotionalState.Normal)
		{
			// The first attack delay is random within the normal range, or within the angry range
			// when the enemy is not in the Normal state; instantAttack skips it.
			this.timeUntilNextAttack = UnityEngine.Random.Range(Enemy.MinTimeBetweenAttacks, Enemy.MaxTimeBetweenAttacks);
		}
		else
		{
			this.timeUntilNextAttack = UnityEngine.Random.Range(Enemy.MinTimeBetweenAttacksAngry, Enemy.MaxTimeBetweenAttacksAngry);
		}
		this.SyncEnemyState();
		yield return null;
		// Repeats the nav snap after one frame has passed.
		if (!this.willDoInitialNavSnap && GameManager.IsBeneath)
		{
			this.willDoInitialNavSnap = false;
			this.DoNavSnapDown();
		}
		// Enemies spawned more than 3 s into the level wait a further random 0.3 to 1 s before
		// acting.
		if (Time.timeSinceLevelLoad > 3f)
		{
			float t = UnityEngine.Random.Range(0.3f, 1f);
			while (t > 0f)
			{
				yield return null;
				t -= Time.deltaTime;
			}
		}
		// A start target sends the enemy walking toward that transform with combat begun, without
		// syncing.
		if (this.startTarget)
		{
			this.StartCombat(0.3f, false, 15f);
			this.StartMoving();
			this.SetDestination(this.startTarget.localPosition);
		}
		this.SyncEnemyState();
		bool firstInCombatLoop = true;
		float timePrevious = Time.time;
		while (base.enabled)
		{
			// Each pass spans many frames, so the step is the larger of the frame delta and the
			// real time since the previous pass.
			float deltaTime = Mathf.Max(Time.deltaTime, Time.time - timePrevious) * 1f;
			float time = Time.time;
			timePrevious = time;
			// Without EveryoneIsAngry the loop only idles for about 1 s per pass. On the host it
			// drops combat once the enemy has reached its start target, meaning no path is pending
			// or held and under 0.01 units remain.
			if (!EntityManager.EveryoneIsAngry)
			{
				float stopCombatTimeLeft = 1f;
				this.inStartTargetStopCombatLoop = true;
				while (stopCombatTimeLeft > 0f)
				{
					if (NetworkManager.IsSinglePlayerOrHost && this.inCombat && this.startTarget && this.navMeshAgent && !this.navMeshAgent.WaitingForPathCalc && !this.navMeshAgent.hasPath && this.navMeshAgent.remainingDistance < 0.01f)
					{
						this.StopCombat(0.3f);
					}
					yield return null;
					stopCombatTimeLeft -= Time.deltaTime;
				}
				this.inStartTargetStopCombatLoop = false;
			}
			else if (!firstInCombatLoop)
			{
				// Targeting proper runs only with EveryoneIsAngry, and only from the second pass
				// on; the first pass just yields a frame. In any listed case where players should
				// be left alone, a player target is exchanged for another.
				if (this.LikesPlayerHost() || CharacterManager.EnemiesIgnorePlayer || this.forcedIgnorePlayer || this.HasChaos() || (GameManager.IsUGC && GameManager.HasWon && (this.target == null || this.target.GetTransform() == null || !this.target.IsDown())))
				{
					if (this.IsFightingAPlayer())
					{
						this.FindNewTarget(false);
					}
				}
				// A downed target is dropped only at random, with 0.15 used as the
				// probability, so some enemies keep hitting a downed target.
				if (!this.hasTarget || this.target == null || this.target.GetTransform() == null || !this.target.IsActive() || !this.target.InCombat() || (this.target.IsDown() && UnityEngine.Random.value < 0.15f))
				{
					this.FindNewTarget(true);
				}
				else if (this.target != null && this.target.IsFightingAPlayer() && this.target.IsDown())
				{
					CharacterManager.SetEnemyTarget(this, this.target.GetTarget());
				}
				bool likesPlayer = GameManager.IsBeneath && this.LikesPlayer();
				// With no target the enemy wanders: it picks a fresh destination when it has no
				// path or is within 0.5 units of the end. An enemy that likes the player also
				// repicks after 5 s without a follow update.
				if (!this.hasTarget && !this.pickingUpWeapon && this.navMeshAgent && (!this.navMeshAgent.hasPath || this.navMeshAgent.remainingDistance < 0.5f || (likesPlayer && this.previousClosestPlayerFollowTime < time - 5f)))
				{
					if (this.stopped)
					{
						this.StartMoving();
					}
					if (!likesPlayer)
					{
						if (!this.startTarget)
						{
							// Enemies that have a start target stay put rather than wander.
							this.SetDestination(Level.GetRandomPosition());
						}
					}
					else
					{
						IEnemyTarget closestPlayer;
						Vector3 playerPos;
						// A guarded player that still exists and is active takes precedence over
						// the nearest player. With no player at all, the enemy's own position is
						// used.
						if (this.isGuardingPlayer && !this.guardingPlayer.Equals(null) && this.guardingPlayer.IsActive())
						{
							closestPlayer = this.guardingPlayer;
							playerPos = this.guardingPlayer.GetTargetPosition();
						}
						else
						{
							closestPlayer = CharacterManager.GetClosestPlayer(base.transform.localPosition);
							if (closestPlayer != null && !closestPlayer.Equals(null))
							{
								playerPos = closestPlayer.GetTargetPosition();
							}
							else
							{
								playerPos = this.GetTargetPosition();
							}
						}
						// Follows only when the player has moved more than 10 units (100 squared)
						// since the last follow point, so small player moves do not repath.
						if (PrideTor.DistanceSqr(this.previousClosestPlayerPosForFollow, playerPos) > 100f)
						{
							// Aims 2 units behind the player along its facing, shifted sideways by
							// a random -3 to 3 units.
							Vector3 desiredPos = playerPos - closestPlayer.GetTransform().forward * 2f + closestPlayer.GetTransform().right * UnityEngine.Random.Range(-3f, 3f);
							if (this.isGuardingPlayer)
							{
								float distToBossSqr = PrideTor.DistanceSqr(playerPos, this.GetTargetPosition());
								// A guard also teleports, but only after the minimum time since
								// its last teleport and when farther than the minimum distance;
								// the warp point is 1.5 units below the follow point.
								if (Time.time - this.previousTeleportToPlayerFollowTime > Enemy.MinTimeBetweenTeleportToPlayerFollow && distToBossSqr > Enemy.MinDistanceSqrToTeleportToPlayerFollow)
								{
									this.previousTeleportToPlayerFollowTime = Time.time;
									this.WarpToPoint(desiredPos - Vector3.up * 1.5f, 1.2f);
								}
							}
							this.previousClosestPlayerFollowTime = time;
							this.previousClosestPlayerPosForFollow = playerPos;
							this.SetDestination(desiredPos);
						}
					}
				}
				else if (this.target != null && !this.target.Equals(null) && this.target.IsActive())
				{
					Vector3 targetPos = this.target.GetTargetPosition();
					Vector3 myPos = base.transform.localPosition;
					float distSqr = Vector3.SqrMagnitude(targetPos - myPos);
					// Optionally resumes walking when the target is beyond its attack distance.
					if (this.resumeMovingIfFarFromTarget && distSqr > this.target.GetTargetAttackDistanceSqr())
					{
						this.StartMoving();
					}
					if (this.target.IsAPlayer() && !this.hiding)
					{
						// A shard lord chasing a player warps to it when over 30 units away (900
						// squared), at most once per 20 s. This is skipped in arenas, in Beneath
						// area 5, and while stopped.
						if (this.inCombat && (!GameManager.IsBeneath || Beneath.CurrentArea != 5) && !GameManager.IsArena && !GameManager.IsEndlessArena && !this.stopped && this.shardLord && time - this.lastWarpTime > 20f && distSqr > 900f)
						{
							this.lastWarpTime = time;
							this.WarpToTarget(1.2f);
						}
						// While the player is over 20 units away (400 squared) the chase timer
						// runs down, and at zero the enemy looks for another target.
						if (this.stopChasingPlayerAfterTime >= 0f && distSqr > 400f)
						{
							this.timeUntilStopChasingPlayer -= deltaTime;
							if (this.timeUntilStopChasingPlayer <= 0f)
							{
								this.FindNewTarget(false);
							}
						}
						// Closing within 5 units (25 squared) marks the player as reached. After
						// that, a non-angry enemy more than 10 units away tries to retarget and,
						// on success, aims at the new target.
						if (!this.hasReachedPlayer && distSqr < 25f)
						{
							this.hasReachedPlayer = true;
						}
						else if (this.emotionalState != Enemy.EmotionalState.Angry && this.hasReachedPlayer && distSqr > 100f && this.FindNewTarget(false))
						{
							targetPos = this.target.GetTargetPosition();
						}
						// When the target stands almost directly above, within 0.5 units
						// horizontally and 0 to 3.5 units higher, the destination is jittered by
						// up to 1.5 units on x and z. fixingPosition then keeps DoUpdate from
						// stopping or restarting movement for range.
						if (this.hasReachedPlayer && PrideTor.DistanceXZSqr(targetPos, myPos) < 0.25f && targetPos.y > myPos.y && targetPos.y < myPos.y + 3.5f)
						{
							targetPos.x += UnityEngine.Random.Range(-1.5f, 1.5f);
							targetPos.z += UnityEngine.Random.Range(-1.5f, 1.5f);
							if (this.stopped)
							{
								this.StartMoving();
							}
							this.fixingPosition = true;
						}
						else
						{
							this.fixingPosition = false;
						}
					}
					// A target inside the shop is not chased; the enemy roams within 35 units of
					// the shop position instead.
					if (GameManager.IsBeneath && this.target.IsInShop() && ModuleLevelGenerator.Instance != null)
					{
						this.SetDestination(Level.GetRandomPositionWithinRange(Beneath.ShopPosition, 35f));
					}
					else if (this.chasePlayer)
					{
						if (this.moveToInFrontOfPlayer)
						{
							Vector3 targetVelocity = this.target.GetVelocity();
							// A target slower than 0.5 units/s gets a random direction, so the
							// in-front point still differs from its position.
							if (targetVelocity.sqrMagnitude < 0.25f)
							{
								targetVelocity.x = UnityEngine.Random.Range(-1f, 1f);
								targetVelocity.z = UnityEngine.Random.Range(-1f, 1f);
							}
							// Leads the target by its velocity times moveToInFrontOfPlayerDistance
							// and snaps that point to walkable ground.
							Vector3 inFrontPos = ModuleLevelGenerator.GetNearestWalkablePoint(targetPos + targetVelocity * this.moveToInFrontOfPlayerDistance);
							this.SetDestination(inFrontPos);
						}
						else
						{
							this.SetDestination(targetPos);
						}
					}
					else if (this.avoidPlayer)
					{
						// Flees by setting a destination 5 units directly away from the target.
						this.SetDestination(base.transform.localPosition + (base.transform.localPosition - targetPos).normalized * 5f);
					}
				}
				// Three waits of the same random 0.3 to 0.4 s give a pass of roughly 0.9 to 1.2 s.
				float waitTime = UnityEngine.Random.Range(0.3f, 0.4f);
				for (int i = 0; i < 3; i++)
				{
					for (float waitTimeLeft = waitTime; waitTimeLeft > 0f; waitTimeLeft -= Time.deltaTime)
					{
						yield return null;
					}
				}
				// Once a target exists, the one-off attackEnemyFirst choice is cleared.
				if (this.hasTarget)
				{
					this.attackEnemyFirst = null;
				}
			}
			else if (firstInCombatLoop)
			{
				firstInCombatLoop = false;
				yield return null;
			}
		}
		yield break;
	}

	public override void DoUpdatePreCombat(float deltaTime)
	{
		base.DoUpdatePreCombat(deltaTime);
		// Keeps blending locomotion animation before combat as well.
		this.SetMovementAnimation();
	}

	/// <summary>
	/// Subclass tick; returning false blocks attacks this frame.
	/// </summary>
	protected virtual bool SubclassUpdate()
	{
		return true;
	}

	public override void DoUpdate(float deltaTime)
	{
		// Entangled enemies skip the whole tick, including movement and animation.
		if (this.isEntangled)
		{
			return;
		}
		// A target that no longer exists is dropped before it is used below.
		if (this.target != null && !this.target.Equals(null) && !this.target.Exists())
		{
			this.target = null;
		}
		if (this.explodeTime > 0f)
		{
			this.ExplodeUpdate(deltaTime, true);
		}
		if (this.chaosTime > 0f)
		{
			this.chaosTime -= deltaTime;
			// Once chaos runs out, the target is cleared through the Target property.
			if (this.chaosTime <= 0f)
			{
				this.Target = null;
			}
		}
		bool canAttack = true;
		// A delayed hurt sound counts down here and plays when the timer crosses zero.
		if (this.timeUntilHurtSound > 0f)
		{
			this.timeUntilHurtSound -= deltaTime;
			if (this.timeUntilHurtSound <= 0f)
			{
				this.PlayHurtSoundInstant(this.hurtSoundDamageAmount);
			}
		}
		canAttack = this.SubclassUpdate();
		// Attack logic runs only while not deployed or deploying and while the target is alive.
		// Otherwise, a stopped enemy that may auto-start walks again.
		if (this.target != null && !this.target.Equals(null) && !this.deploying && !this.deployed && !this.target.IsDead())
		{
			if (canAttack && this.allowAttack)
			{
				// toTarget becomes the offset from this enemy to the aim point; a custom target
				// position overrides the target's own.
				Vector3 toTarget = this.hasCustomTargetPosition ? this.customTargetPosition : this.target.GetTargetPosition();
				Vector3 localPosition = this.xform.localPosition;
				toTarget.x -= localPosition.x;
				toTarget.y -= localPosition.y;
				toTarget.z -= localPosition.z;
				bool forcedSwing = false;
				// With swingEverySeconds set, a swing is forced on a fixed clock regardless of
				// range. Adding the period keeps the cadence: at a 2 s period, a timer at -0.1
				// becomes 1.9.
				if (!this.isAttacking && this.swingEverySeconds > 0f)
				{
					this.timeUntilForcedSwing -= deltaTime * UpdateTimeAlwaysMultiplier;
					if (this.timeUntilForcedSwing <= 0f)
					{
						this.timeUntilForcedSwing += this.swingEverySeconds;
						forcedSwing = true;
					}
				}
				// attack2Chance is the per-tick probability that an attack starting now uses the
				// second (lunge) animation.
				bool forceAttackHere = UnityEngine.Random.value < this.attack2Chance;
				float verticalGap = Mathf.Abs(toTarget.y);
				// Range is measured on the ground plane only; height is handled separately below.
				float flatDistanceSqr = toTarget.x * toTarget.x + toTarget.z * toTarget.z;
				float attackRangeSqr = this.attackRange * this.attackRange;
				// Stopping happens within attackRange scaled by the shared
				// StopMovingRangeMultiplier.
				float stopRange = this.attackRange * Enemy.StopMovingRangeMultiplier;
				// Height is checked only when ignoreHeightDifference is set; the limit is
				// 2.5.
				if (forcedSwing || ((!this.ignoreHeightDifference || verticalGap < 2.5f) && flatDistanceSqr < attackRangeSqr && this.IsFacingTargetForAttack()))
				{
					// In range the attack timer counts down at full rate; a forced swing zeroes
					// it.
					if (!this.isAttacking && !this.handleAttackTimingBySelf)
					{
						if (forcedSwing)
						{
							this.timeUntilNextAttack = 0f;
						}
						else
						{
							this.timeUntilNextAttack -= deltaTime * this.attackSpeedMultiplier * UpdateTimeAlwaysMultiplier;
						}
					}
					bool startAttack = !this.isAttacking && this.timeUntilNextAttack <= 0f;
					// Stops short only when not already stopped or unsticking, when allowed, and
					// within stop range. With onlyStopWhenAttacking set, it also waits for an
					// attack to start.
					if (!this.stopped && !this.fixingPosition && this.allowStopForAttack && (!this.onlyStopWhenAttacking || startAttack) && flatDistanceSqr < stopRange * stopRange)
					{
						this.StopMoving(true);
					}
					if (startAttack)
					{
						// The attack coroutine runs on its own, and the next delay is chosen at
						// once rather than after the swing.
						this.wasInRange = true;
						base.StartCoroutine(this.DoAttack(forceAttackHere));
						this.SetTimeUntilNextAttack();
					}
				}
				else
				{
					this.wasInRange = false;
					// Out of range, a stopped enemy resumes walking once beyond stop range, unless
					// it is mid-attack or fixing its position.
					if (!this.isAttacking && this.stopped && !this.fixingPosition && flatDistanceSqr > stopRange * stopRange)
					{
						this.StartMoving();
					}
					if (!this.isAttacking && !this.handleAttackTimingBySelf)
					{
						if (this.emotionalState == Enemy.EmotionalState.Angry)
						{
							this.timeUntilNextAttack -= deltaTime * this.attackSpeedMultiplier * UpdateTimeAlwaysMultiplier;
						}
						else
						{
							// Out of range, non-angry enemies tick the timer at a tenth of the
							// rate: with a multiplier of 1, a 0.1 s frame takes off 0.01.
							this.timeUntilNextAttack -= deltaTime * this.attackSpeedMultiplier * 0.1f * UpdateTimeAlwaysMultiplier;
						}
					}
				}
			}
		}
		else if (this.stopped && this.canAutoStartMoving)
		{
			this.StartMoving();
		}
		// Movement-blocked or deployed enemies get zero speed but may still turn toward the
		// target.
		if (!this.canMove || !this.allowMovement || this.deploying || this.deployed)
		{
			if (!this.stopped)
			{
				this.SetSpeed(0f);
			}
			if (this.canMoveWhileStopped)
			{
				this.RotateWhileStoppedUpdate();
			}
		}
		else if (this.impactAnimating)
		{
			// During an impact animation the enemy creeps at MinSpeedMod.
			if (!this.stopped)
			{
				this.SetSpeed(Enemy.MinSpeedMod);
			}
		}
		else
		{
			if (!this.stopped)
			{
				// Only with EveryoneIsAngry does speed depend on path length; otherwise the enemy
				// moves at MinSpeedMod.
				if (EntityManager.EveryoneIsAngry)
				{
					if (this.target != null && this.navMeshAgent.hasPath)
					{
						float remainingDistance = this.navMeshAgent.remainingDistance;
						if (remainingDistance > 5f)
						{
							// Beyond 5 units, speed rises from MinSpeedMod toward full with t = (d
							// - 5) * 0.05, so it is full at 25 units; at 15 units t is 0.5. It
							// never falls below speedMod.
							this.SetSpeed(Mathf.Max(this.speedMod, Mathf.Lerp(Enemy.MinSpeedMod, 1f, (remainingDistance - 5f) * 0.05f)));
						}
						else if (remainingDistance < 5f)
						{
							// Within 5 units, speed eases from CloseSpeedMod upward by distance
							// times the reciprocal close range, using the alternate acceleration,
							// and never below speedMod. Exactly 5 units keeps speedMod.
							this.SetSpeedAltAcceleration(Mathf.Max(this.speedMod, Mathf.Lerp(CloseSpeedMod, 1f, remainingDistance * CloseSlowMoveRangeRecip)), this.speedMod);
						}
						else
						{
							this.SetSpeed(this.speedMod);
						}
					}
					else
					{
						this.SetSpeed(this.speedMod);
					}
				}
				else
				{
					this.SetSpeed(Enemy.MinSpeedMod);
				}
			}
			this.RotateWhileStoppedUpdate();
		}
		this.SetMovementAnimation();
	}

	public override void DoUpdateMuliplayerClient()
	{
		// Marks the client's level as started on the first tick without a loading screen.
		if (!this.clientLevelHasBegun && !LoadingScreen.IsShowing())
		{
			this.clientLevelHasBegun = true;
		}
		if (this.explodeTime > 0f)
		{
			this.ExplodeUpdate(Time.deltaTime, false);
		}
		if (this.hasAnimator)
		{
			this.SetAnimatorVelocity(this.netClientVelocity.sqrMagnitude);
		}
		// Clients run locomotion animation only within 100 units (10000 squared) of the main
		// player.
		if (PrideTor.DistanceSqr(EntityManager.MainPlayerTransformPosition, base.transform.position) < 10000f)
		{
			this.SetMovementAnimation();
		}
		this.UpdateRelationIcon(this.playerRelation);
	}

	public override void RotateWhileStoppedUpdate()
	{
		// Runs when stopped, or while moving when canMoveWhileStopped is set.
		if ((this.canMoveWhileStopped && !this.stopped) || this.stopped)
		{
			// No turning during a lunge, without a target, or while heading for a weapon.
			if (!this.IsLunging && this.target != null && this.weaponToPickUp == null)
			{
				Vector3 targetPosition = this.target.GetTargetPosition();
				Vector3 localPosition = base.transform.localPosition;
				this.dirToTarget.x = targetPosition.x - localPosition.x;
				this.dirToTarget.y = 0f;
				this.dirToTarget.z = targetPosition.z - localPosition.z;
				// Direction is flattened to the ground plane; the zero check keeps the
				// normalisation below from dividing by zero.
				if (this.canRotate && (this.dirToTarget.x != 0f || this.dirToTarget.z != 0f))
				{
					float inverseFlatLength = 1f / Mathf.Sqrt(this.dirToTarget.x * this.dirToTarget.x + this.dirToTarget.z * this.dirToTarget.z);
					this.dirToTarget.x = this.dirToTarget.x * inverseFlatLength;
					this.dirToTarget.z = this.dirToTarget.z * inverseFlatLength;
					Quaternion localRotation = base.transform.localRotation;
					Quaternion targetRotation = Quaternion.LookRotation(this.dirToTarget, PrideTor.Vector3Up);
					// A dead zone of 2 degrees avoids endless tiny corrections.
					if (Quaternion.Angle(localRotation, targetRotation) > 2f)
					{
						// The turn rate follows the agent's rotation speed at one fifth, scaled
						// down further by rotationRatioWhileAttacking during attacks.
						Quaternion rotation = Quaternion.Lerp(localRotation, targetRotation, Time.deltaTime * this.navMeshAgent.rotationSpeed * 0.2f * (this.isAttacking ? this.rotationRatioWhileAttacking : 1f) * 1f);
						base.transform.localRotation = rotation;
					}
				}
			}
		}
	}

	protected virtual void SetMovementAnimation()
	{
		if (this.deploying)
		{
			this.animStateCombatStart.speed = (this.allowAnimation ? 1f : 0f);
			// Deploying ends when the combat-start clip reaches its end, and that state is then
			// switched off. deployed stays false, so normal locomotion takes over.
			if (this.animStateCombatStart.normalizedTime >= 1f)
			{
				this.deploying = false;
				this.animStateCombatStart.enabled = false;
				this.animStateCombatStart.weight = 0f;
				return;
			}
		}
		else if (!this.deployed && !this.isAttacking)
		{
			if (this.allowAnimation)
			{
				// Locomotion shares the blend with the attack pose and gets whatever weight the
				// attack does not hold.
				float locomotionWeight = 1f - this.attackAnimWeight;
				// Speed ratio is velocity over a reference speed capped at 2: with standardSpeed 3
				// the reference is 2, so a velocity of 1 gives 0.5.
				float speedRatio = Mathf.Clamp(this.Velocity.magnitude, 0f, Mathf.Min(2f, this.standardSpeed)) / Mathf.Min(2f, this.standardSpeed);
				if (speedRatio > 0.05f)
				{
					// lastWalkSound starts at -10, so the first step sound plays at once; after
					// that one plays at most every moveSoundFrequency seconds.
					if (Time.time - this.lastWalkSound > this.moveSoundFrequency)
					{
						this.lastWalkSound = Time.time;
						if (this.moveSoundObject != null)
						{
							JALVIRIOSoundManager.PlayOneShotSimple(this.moveSoundObject, this.xform.position, this.xform, false, null, null, false, false, null);
						}
					}
					this.animStateWalkForward.enabled = true;
					// Below 0.15 the idle state is enabled but eases to zero weight with walk, as
					// walkWeight is 1; weights move by at most 1 per second.
					if (speedRatio < 0.15f)
					{
						float walkWeight = 1f;
						this.animStateWalkForward.weight = Mathf.MoveTowards(this.animStateWalkForward.weight, walkWeight * locomotionWeight, Time.deltaTime);
						this.animStateIdle.enabled = true;
						this.animStateIdle.weight = Mathf.MoveTowards(this.animStateIdle.weight, (1f - walkWeight) * locomotionWeight, Time.deltaTime);
					}
					else
					{
						this.animStateWalkForward.weight = Mathf.MoveTowards(this.animStateWalkForward.weight, 1f * locomotionWeight, Time.deltaTime);
						this.animStateIdle.enabled = false;
						this.animStateIdle.weight = 0f;
					}
					// 1.0526316 is 1/0.95, so ratios 0.05 to 1 map onto 0 to 1 before smoothing
					// into playback speed.
					this.animStateWalkForward.speed = PrideTor.SmoothStep(0f, 1f, (speedRatio - 0.05f) * 1.0526316f);
				}
				else
				{
					// Standing still resets the walk clip to its start and lets idle carry the
					// full locomotion weight.
					this.animStateWalkForward.enabled = false;
					this.animStateWalkForward.weight = 0f;
					this.animStateWalkForward.speed = 0f;
					this.animStateWalkForward.time = 0f;
					this.animStateIdle.enabled = true;
					this.animStateIdle.weight = locomotionWeight;
					this.animStateIdle.speed = this.animationIdleSpeed;
				}
				if (this.attackAnimWeight > 0f)
				{
					// The attack weight fades at 1.5 * attackAnimFadeOutSpeed
					// per second. Both attack states are turned off once it reaches zero.
					this.attackAnimWeight -= Time.deltaTime * 1.5f * this.attackAnimFadeOutSpeed;
					if (this.attackAnimWeight <= 0f)
					{
						this.attackAnimWeight = 0f;
						this.animStateAttackMelee1.enabled = false;
						this.animStateAttackMelee2.enabled = false;
					}
					this.animStateAttackMelee1.weight = this.attackAnimWeight;
					this.animStateAttackMelee2.weight = this.attackAnimWeight;
					return;
				}
			}
			else
			{
				// With animation disallowed, locomotion clips freeze in place without changing
				// weights.
				this.animStateWalkForward.speed = 0f;
				this.animStateIdle.speed = 0f;
			}
		}
	}

	public virtual void SetDeployed()
	{
		// The deployed pose holds the pre-combat clip frozen on its first frame at full weight.
		this.deploying = false;
		this.deployed = true;
		if (!this.isDead && this.thisAnimation)
		{
			this.animStateIdle.enabled = false;
			this.animStateIdle.weight = 0f;
			this.animStateWalkForward.enabled = false;
			this.animStateWalkForward.weight = 0f;
			this.animStatePreCombat.enabled = true;
			this.animStatePreCombat.weight = 1f;
			this.animStatePreCombat.speed = 0f;
			this.animStatePreCombat.time = 0f;
		}
	}

	public virtual void Deploy()
	{
		// Starts the combat-start clip from the beginning; SetMovementAnimation clears deploying
		// when it ends. It freezes if animation is disallowed.
		this.deploying = true;
		this.deployed = false;
		if (!this.isDead && this.thisAnimation)
		{
			this.animStateIdle.enabled = false;
			this.animStateIdle.weight = 0f;
			this.animStateWalkForward.enabled = false;
			this.animStateWalkForward.weight = 0f;
			this.animStatePreCombat.enabled = false;
			this.animStatePreCombat.weight = 0f;
			this.animStateCombatStart.enabled = true;
			this.animStateCombatStart.normalizedTime = 0f;
			this.animStateCombatStart.weight = 1f;
			this.animStateCombatStart.speed = (this.allowAnimation ? 1f : 0f);
		}
	}

	public override void AnimatorCull(bool cull)
	{
		// An Animator, when present, takes precedence; the legacy Animation is toggled only
		// without one.
		this.animatorCulled = cull;
		if (this.hasAnimator)
		{
			this.thisAnimator.enabled = !this.animatorCulled;
			return;
		}
		if (this.thisAnimation)
		{
			this.thisAnimation.enabled = !this.animatorCulled;
		}
	}

	public override void StartCombat(float transitionTime = 0.3f, bool sync = true, float alertRange = 15f)
	{
		// Everything here runs only on the transition into combat, so repeated calls are harmless.
		// The warp clock resets so a shard lord cannot warp the instant it engages.
		if (!this.inCombat)
		{
			this.lastWarpTime = Time.time;
			CharacterManager.EnemyStartedCombat(this);
			if (this.deployed)
			{
				this.Deploy();
			}
			this.inCombat = true;
			if (this.hasPlayedIdleSound)
			{
				// Slot 3 of the loop-sound parameters is set to 1 to mark combat, but only if the
				// idle loop has started.
				this.loopSoundTypeParameterValues[3] = 1f;
				this.idleSound.FMODSetParameter(this.parameterLoopInCombatId, this.loopSoundTypeParameterValues[3]);
			}
			// Only the host drives navigation. Teleporting the avoidance controller and targeting
			// the current position start the agent without a jump or an old destination.
			if (NetworkManager.IsSinglePlayerOrHost && !this.navAgentActivated)
			{
				if (this.rvoController)
				{
					this.rvoController.enabled = true;
					this.rvoController.Teleport(base.transform.localPosition);
				}
				if (this.navMeshAgent)
				{
					this.navMeshAgent.enabled = true;
				}
				this.navAgentActivated = true;
				this.SetDestination(base.transform.localPosition);
			}
			if (sync)
			{
				this.SyncEnemyState();
			}
			// Beneath only, enemies within alertRange are alerted; ranges of 2 or less skip it.
			if (GameManager.IsBeneath && alertRange > 2f)
			{
				this.AlertEnemiesInRange(alertRange);
			}
		}
	}

	public override void StopCombat(float transitionTime = 0.3f)
	{
		// Unlike StartCombat this always runs. It disables navigation on the host and syncs state.
		this.inCombat = false;
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			if (this.navMeshAgent)
			{
				this.navMeshAgent.enabled = false;
			}
			if (this.rvoController)
			{
				this.rvoController.enabled = false;
			}
			this.navAgentActivated = false;
			this.SyncEnemyState();
		}
	}

	protected override IEnumerator DoAttack(bool lunge)
	{
		// Flags the attack on the enemy and on whichever weapon is in use, the held weapon or else
		// the built-in punch.
		this.isAttacking = true;
		this.lastAttackTime = Time.time;
		this.waitingForAttackDamage = true;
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
			// The flag sent means "first attack", which is the opposite of lunge;
			// SyncAttackAnimation reverses it to pick the same state.
			this.SendAttackAnimationSync(true, !lunge);
		}
		AnimationState attackAnimState = lunge ? this.animStateAttackMelee2 : this.animStateAttackMelee1;
		// At crossfade speed 3 the attack pose reaches full weight in about 1/3 s.
		base.StartCoroutine(this.CrossfadeToAttack(attackAnimState, 3f));
		IEnumerator specificWooshAndDamage = this.DoAttackWooshAndDamage(lunge);
		// Waits for the subclass hit routine; here it ends at once.
		yield return base.StartCoroutine(specificWooshAndDamage);
		if (!this.attackRoutineEndsAtAnimationEnd)
		{
			// Unless the subclass ends the routine itself, waits for the clip to finish, for
			// death, or for forceAttackEndDuration seconds, whichever comes first.
			float forceEndTime = Time.time + this.forceAttackEndDuration;
			while (!this.isDead && attackAnimState.normalizedTime < 1f && Time.time < forceEndTime)
			{
				yield return null;
			}
		}
		if (specificWooshAndDamage != null)
		{
			base.StopCoroutine(specificWooshAndDamage);
		}
		// Attacks are wrapped up only if the enemy lives and the attack was not already ended
		// elsewhere.
		if (!this.isDead && this.isAttacking)
		{
			this.StopAttacking();
		}
		yield break;
	}

	/// <summary>
	/// Override point for swing sounds and hit timing.
	/// </summary>
	protected virtual IEnumerator DoAttackWooshAndDamage(bool lunge)
	{
		yield break;
	}

	protected void SendAttackAnimationSync(bool isAttacking, bool attack1)
	{
		// Two-byte packet: byte 0 is 1 while attacking, byte 1 is 1 for the first attack.
		this.dataAttackAnimationSync[0] = (byte)(isAttacking ? 1 : 0);
		this.dataAttackAnimationSync[1] = (byte)(attack1 ? 1 : 0);
		CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, this.enemyIndex, PTTRNet.RFCEP_RELIABLE_SyncAttackAnimation, this.dataAttackAnimationSync);
	}

	public virtual void SyncAttackAnimation(byte[] data)
	{
		// Reads the two-byte layout from SendAttackAnimationSync; an end-of-attack packet only
		// clears the flag, leaving SetMovementAnimation to fade the pose.
		this.isAttacking = (data[0] == 1);
		bool attack = data[1] == 1;
		if (this.isAttacking)
		{
			base.StartCoroutine(this.CrossfadeToAttack(attack ? this.animStateAttackMelee1 : this.animStateAttackMelee2, 3f));
		}
	}

	protected virtual IEnumerator CrossfadeToAttack(AnimationState attackAnimState, float speed)
	{
		// Ramps attackAnimWeight from 0 to 1 at speed per second while every locomotion state gets
		// 1 minus it. Death stops the ramp where it is.
		this.attackAnimWeight = 0f;
		attackAnimState.enabled = true;
		attackAnimState.weight = 0f;
		attackAnimState.normalizedTime = 0f;
		attackAnimState.speed = 1f;
		while (this.attackAnimWeight < 1f)
		{
			this.attackAnimWeight += Time.deltaTime * speed;
			if (this.attackAnimWeight > 1f)
			{
				this.attackAnimWeight = 1f;
			}
			float locomotionWeight = 1f - this.attackAnimWeight;
			if (this.isDead)
			{
				yield break;
			}
			this.animStateWalkForward.weight = locomotionWeight;
			if (this.animStateWalkForwardCombat != null)
			{
				this.animStateWalkForwardCombat.weight = locomotionWeight;
			}
			if (this.animStateWalkBackward != null)
			{
				this.animStateWalkBackward.weight = locomotionWeight;
			}
			if (this.animStateWalkBackwardCombat != null)
			{
				this.animStateWalkBackwardCombat.weight = locomotionWeight;
			}
			this.animStateIdle.weight = locomotionWeight;
			attackAnimState.weight = this.attackAnimWeight;
			yield return null;
		}
		if (this.isDead)
		{
			yield break;
		}
		// At full attack weight, locomotion clips are zeroed, rewound and paused.
		this.animStateIdle.weight = 0f;
		this.animStateWalkForward.weight = 0f;
		this.animStateIdle.time = 0f;
		this.animStateWalkForward.time = 0f;
		this.animStateIdle.speed = 0f;
		this.animStateWalkForward.speed = 0f;
		yield break;
	}

	protected override void SubclassDoKill()
	{
		// On death the legacy Animation component is destroyed.
		if (this.thisAnimation)
		{
			UnityEngine.Object.Destroy(this.thisAnimation);
		}
	}

	public void PlayAnimation(string animationName, PlayMode playMode, float fadeLength = 0f, bool sync = true)
	{
		// Only the host or unsynced local calls play; clients get animations through
		// ClientPlayAnimation.
		if (NetworkManager.IsSinglePlayerOrHost || !sync)
		{
			if (this.thisAnimation)
			{
				if (fadeLength <= 0f)
				{
					this.thisAnimation.Play(animationName, playMode);
				}
				else
				{
					this.thisAnimation.CrossFade(animationName, fadeLength, playMode);
				}
				if (sync && NetworkManager.IsMultiplayerAndHost)
				{
					// Four-byte packet: animation index, play mode, then the fade length as a
					// 16-bit half float. The index is cast to a byte.
					byte[] packet = new byte[4];
					int animationIndexFromString = this.GetAnimationIndexFromString(animationName);
					packet[0] = (byte)animationIndexFromString;
					packet[1] = (byte)playMode;
					Array.Copy(BitConverter.GetBytes(Mathf.FloatToHalf(fadeLength)), 0, packet, 2, 2);
					CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, this.enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyAnimationPlay, packet);
				}
			}
		}
		else
		{
			Debug.Log("Client shouldnt be here");
		}
	}

	/// <summary>
	/// Index/name table hooks for subclasses; the defaults give an empty name and index 0.
	/// </summary>
	protected virtual string GetAnimationStringFromIndex(int animationIndex)
	{
		return "";
	}

	protected virtual int GetAnimationIndexFromString(string animationString)
	{
		return 0;
	}

	public override void ClientPlayAnimation(byte[] data)
	{
		if (this.thisAnimation)
		{
			// Decodes the PlayAnimation packet; an index with no name, as with the default table,
			// is ignored.
			string animationStringFromIndex = this.GetAnimationStringFromIndex(data[0]);
			if (!string.IsNullOrEmpty(animationStringFromIndex))
			{
				PlayMode playMode = (PlayMode)data[1];
				float fadeLength = Mathf.HalfToFloat(BitConverter.ToUInt16(data, 2));
				if (fadeLength <= 0f)
				{
					this.thisAnimation.Play(animationStringFromIndex, playMode);
					return;
				}
				this.thisAnimation.CrossFade(animationStringFromIndex, fadeLength, playMode);
			}
		}
	}

	protected virtual bool CheckPlayerHit(float damageMultiplier = 1f)
	{
		bool result = false;
		// Host only, with a live, attacking, upright enemy and a target.
		if (NetworkManager.IsSinglePlayerOrHost && this.target != null && !this.IsDeadOrWillDie() && this.isAttacking && !this.IsKnockedDown)
		{
			float damage = this.leftHandPunchWeapon.damageAmountForEnemies * damageMultiplier;
			// Reach is the target's attack distance plus any held weapon's extra enemy range plus
			// extraAttackRange.
			float attackReach = this.target.GetTargetAttackDistance() + (this.weapon ? this.weapon.extraWeaponRangeForEnemies : 0f) + this.extraAttackRange;
			byte hitPositionIndex = byte.MaxValue;
			result = this.EnemyAttackPlayer(damage, attackReach, this.target != null && this.target.IsAPlayer(), byte.MaxValue, null);
			if (NetworkManager.IsMultiplayer && this.target != null && this.target.IsAPlayer())
			{
				// Nine-byte packet: damage as a float in bytes 0 to 3, reach in 4 to 7, and byte 8
				// the hit position index, 255 here.
				byte[] packet = new byte[9];
				Array.Copy(BitConverter.GetBytes(damage), 0, packet, 0, 4);
				Array.Copy(BitConverter.GetBytes(attackReach), 0, packet, 4, 4);
				packet[8] = hitPositionIndex;
				CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, this.enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyAttackPlayer, packet);
			}
		}
		return result;
	}

	public override void StopAttacking()
	{
		this.isAttacking = false;
		// The host tells clients the attack has ended.
		if (NetworkManager.IsMultiplayerAndHost)
		{
			this.SendAttackAnimationSync(false, false);
		}
		this.leftHandPunchWeapon.StopAttacking();
		if (this.hasAnimator && this.requiresRebindAnimator)
		{
			this.RebindAnimator();
		}
		// Attacks stop movement in DoAttack, so ending one resumes walking.
		this.StartMoving();
	}

	[Header("BENEATH MELEE")]
	public Animator beAnimator;

	/// <summary>
	/// Legacy Animation whose states are driven directly by weight in this class.
	/// </summary>
	public Animation thisAnimation;

	/// <summary>
	/// Copied into deployed at init; a deployed enemy stays frozen until combat calls Deploy.
	/// </summary>
	public bool startsDeployed;

	public bool faceTargetNotDestination;

	public string moveSound;

	public string stepSound;

	public bool canRotate = true;

	public float deployTime = 1f;

	/// <summary>
	/// Minimum seconds between move sounds while walking.
	/// </summary>
	public float moveSoundFrequency = 1.2f;

	public float animationIdleSpeed = 1f;

	/// <summary>
	/// Probability from 0 to 1, tested every in-range tick, that a starting attack uses the second
	/// animation.
	/// </summary>
	public float attack2Chance;

	/// <summary>
	/// Ground-plane distance within which attacks start; stopping uses it times
	/// StopMovingRangeMultiplier.
	/// </summary>
	public float attackRange = 1.5f;

	/// <summary>
	/// Upper bound in seconds that DoAttack waits for the attack clip to finish.
	/// </summary>
	public float forceAttackEndDuration = 4f;

	protected float attackAnimFadeOutSpeed = 1f;

	protected float lastWalkSound = -10f;

	protected AnimationState animStatePreCombat;

	protected AnimationState animStateCombatStart;

	protected AnimationState animStateIdle;

	protected AnimationState animStateWalkForward;

	protected AnimationState animStateWalkBackward;

	protected AnimationState animStateIdleCombat;

	protected AnimationState animStateWalkForwardCombat;

	protected AnimationState animStateWalkBackwardCombat;

	protected AnimationState animStateAttackMelee1;

	protected AnimationState animStateAttackMelee2;

	protected AnimationState animStateAttackRanged;

	/// <summary>
	/// Current attack pose weight from 0 to 1, raised by CrossfadeToAttack and lowered by
	/// SetMovementAnimation.
	/// </summary>
	protected float attackAnimWeight;

	[NonSerialized]
	public bool deployed = true;

	protected SoundLibrary.Sound moveSoundObject;

	[NonSerialized]
	public bool hiding;

	protected bool allowAnimation = true;

	protected bool allowMovement = true;

	protected bool deploying;

	protected bool canAutoStartMoving = true;

	protected bool allowAttack = true;

	protected bool allowStopForAttack = true;

	protected bool onlyStopWhenAttacking;

	protected bool attackRoutineEndsAtAnimationEnd;

	/// <summary>
	/// Scales turn speed while attacking: 0.3 turns at 30 % of the normal rate.
	/// </summary>
	public float rotationRatioWhileAttacking = 0.3f;

	protected bool handleAttackTimingBySelf;

	protected bool resumeMovingIfFarFromTarget;

	protected bool forceStartCombat;

	/// <summary>
	/// Reused buffer for the two-byte attack sync packet.
	/// </summary>
	private byte[] dataAttackAnimationSync = new byte[2];
}
