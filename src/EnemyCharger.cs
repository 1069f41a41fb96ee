/*
 * An enemy that rushes at its target instead of chasing it. Each frame SubclassUpdate runs
 * ChargeUpdate. When the target is close, visible and the cooldown has passed, ChargeUpdate starts
 * a charge in two phases. In the prepare phase it turns toward a predicted target point. In the
 * charge phase it drives the nav agent with a forced velocity, and it damages the target on
 * contact. DoLateUpdate copies the agent's position and rotation onto the visible transform, and
 * hits play additive snap poses that EndImpactAnimation fades out. The host applies a charge hit
 * directly or sends a packet that EnemyAttackPlayerSync decodes, and SyncSound codes 2 and 3 start
 * and stop the charge sound on clients through ClientPlaySound.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;
using UnityEngine.UI;

public class EnemyCharger : EnemyBeneathMelee
{
	private const string SoundCharge = "ChargerCharge";

	private const string SoundChargeHit = "ChargerHit";

	private const int SoundIndex_ChargerCharge = 2;

	private const int SoundIndex_ChargerChargeEnd = 3;

	private SoundLibrary.Sound ChargerChargeOb;

	private SoundLibrary.Sound ChargerHitOb;

	/// <summary>
	/// Handle of the looping charge sound, so EndCharge, SubclassDoKill and ClientPlaySound can
	/// stop it before it finishes.
	/// </summary>
	private JALVIRIOSoundSource chargeSound;

	public float chargeDistance = 10f;

	public float chargeSpeed = 2f;

	protected float chargeSpeedXZ = 2f;

	/// <summary>
	/// Cooldown in seconds, measured from lastChargeTimeComplete. That value is refreshed every
	/// frame while charging, so the cooldown effectively counts from the end of the last charge.
	/// </summary>
	public float chargeFrequency = 8f;

	public bool stopOnHit = true;

	public float prepareTime = 1f;

	/// <summary>
	/// Starts far in the past so the first charge is not held back by chargeFrequency unless that
	/// cooldown exceeds 100 seconds.
	/// </summary>
	protected float lastChargeTimeComplete = -100f;

	[Header("CHARGE")]
	private const float ChargeImpactForce = 10f;

	protected Vector3 targetEstimate;

	/// <summary>
	/// Last predicted target point that passed the walkability check. The charge aims here, so an
	/// unwalkable prediction never becomes the destination.
	/// </summary>
	protected Vector3 lastValidTargetEstimate;

	protected float timePreparing;

	protected float timeCharging;

	protected bool charging;

	protected Vector3 chargeDirection;

	protected Quaternion startChargeRotation;

	protected Quaternion chargeRotation;

	public float chargeHitDistance = 1f;

	public float chargeHitDamage = 2f;

	private const string AnimationChargerAlert = "alert";

	private const string AnimationChargerIdle = "idle";

	private const string AnimationChargerCharge = "charger_charge";

	private const string AnimationChargerWalk = "charger_walk";

	private float stopAttackingTime = -1f;

	/// <summary>
	/// Fraction of the charge completed per second, set to chargeSpeed / chargeDistance. With the
	/// defaults 2 / 10 = 0.2, a charge lasts 5 seconds.
	/// </summary>
	protected float chargeTSpeed = 1f;

	protected AnimationState animStateSnapLeft;

	protected AnimationState animStateSnapRight;

	protected AnimationState animStateSnapBack;

	protected AnimationState animStateSnapForward;

	/// <summary>
	/// Marks the punch weapon as held by this enemy so it can be passed as the weapon in
	/// EnemyAttackPlayer and started and stopped with the charge.
	/// </summary>
	protected override void SubclassEnemyInit()
	{
		base.SubclassEnemyInit();
		hasPreFootstepSound = true;
		ChargerChargeOb = SoundLibrary.GetSound("ChargerCharge");
		ChargerHitOb = SoundLibrary.GetSound("ChargerHit");
		forceFootstepSound = true;
		if (leftHandPunchWeapon)
		{
			leftHandPunchWeapon.characterHolding = this;
			leftHandPunchWeapon.held = true;
			leftHandPunchWeapon.hasBeenHeld = true;
		}
	}

	protected override void SubclassAnimatorSetup()
	{
		animStatePreCombat = thisAnimation["idle"];
		animStateCombatStart = thisAnimation["alert"];
		animStateIdle = thisAnimation["idle"];
		animStateWalkForward = thisAnimation["charger_walk"];
		animStateIdleCombat = thisAnimation["idle"];
		animStateWalkForwardCombat = thisAnimation["charger_walk"];
		animStateAttackMelee1 = thisAnimation["charger_charge"];
		animStateAttackMelee2 = thisAnimation["charger_charge"];
		animStateSnapLeft = thisAnimation["charger_SnapLeft"];
		animStateSnapRight = thisAnimation["charger_SnapRight"];
		animStateSnapBack = thisAnimation["charger_SnapBack"];
		animStateSnapForward = thisAnimation["charger_SnapForward"];
		// A deployed charger is frozen on the first frame of its pre-combat idle pose at full
		// weight.
		if (deployed)
		{
			animStatePreCombat.enabled = true;
			animStatePreCombat.weight = 1f;
			animStatePreCombat.time = 0f;
			animStatePreCombat.speed = 0f;
		}
	}

	/// <summary>
	/// Entangling stops movement, finishes any off-mesh link and releases the path, then disables
	/// the agent, avoidance and animation. SubclassUnentangle turns them back on.
	/// </summary>
	protected override void SubclassEntangle()
	{
		StopMoving();
		if (navMeshAgent)
		{
			if (wasOnOffMeshLink)
			{
				navMeshAgent.CompleteLinkTraversal();
				wasOnOffMeshLink = false;
			}
			if (navSeeker)
			{
				navSeeker.ReleaseClaimedPath();
			}
			navMeshAgent.ClearPath();
			navMeshAgent.enabled = false;
			navAgentActivated = false;
		}
		if (rvoController)
		{
			rvoController.enabled = false;
		}
		thisAnimation.enabled = false;
	}

	protected override void SubclassUnentangle()
	{
		thisAnimation.enabled = true;
		StartMoving();
		if (rvoController)
		{
			rvoController.enabled = true;
		}
		if (navMeshAgent)
		{
			navMeshAgent.enabled = true;
		}
		navAgentActivated = true;
	}

	protected override bool SubclassUpdate()
	{
		ChargeUpdate();
		chasePlayer = false;
		if (stopAttackingTime > 0f)
		{
			stopAttackingTime -= Time.deltaTime;
			if (stopAttackingTime <= 0f)
			{
				StopAttacking();
			}
		}
		// 64 is 8 squared, so within 8 horizontal units the charger avoids the player except while
		// charging. Farther away it wanders instead of chasing.
		if (Target != null && PrideTor.DistanceXZSqr(base.transform.localPosition, Target.GetTargetPosition()) < 64f)
		{
			avoidPlayer = !charging;
		}
		else
		{
			avoidPlayer = false;
			// Once the current path is done, it picks a random point within ±10 units on x and z
			// and ±1 on y of its own position.
			if (!navMeshAgent.hasPath || navMeshAgent.remainingDistance < 0.5f)
			{
				Vector3 localPosition = base.transform.localPosition;
				localPosition.x += UnityEngine.Random.Range(-10f, 10f);
				localPosition.y += UnityEngine.Random.Range(-1f, 1f);
				localPosition.z += UnityEngine.Random.Range(-10f, 10f);
				SetDestination(localPosition);
			}
		}
		return false;
	}

	protected override bool SubClassEnemyUpdateWithTarget()
	{
		return SubclassUpdate();
	}

	public override void DoLateUpdate()
	{
		// The nav agent owns movement. The visible transform only copies the agent's position when
		// any axis moved more than 0.01.
		hitForce.x = 0f;
		hitForce.y = 0f;
		hitForce.z = 0f;
		if (navMeshAgent.enabled && !wasOnOffMeshLink)
		{
			Vector3 localPosition = navMeshAgentTransform.localPosition;
			if (Mathf.Abs(previousPosition.x - localPosition.x) > 0.01f || Mathf.Abs(previousPosition.z - localPosition.z) > 0.01f || Mathf.Abs(previousPosition.y - localPosition.y) > 0.01f)
			{
				previousPosition.x = localPosition.x;
				previousPosition.y = localPosition.y;
				previousPosition.z = localPosition.z;
				xform.localPosition = localPosition;
			}
			// Rotation is not copied while charging, because ChargeUpdate sets it to
			// chargeRotation. It is also not copied while stopped with a target, since
			// RotateWhileStoppedUpdate turns the body directly then.
			if (!charging && (!stopped || target == null))
			{
				Quaternion localRotation = navMeshAgentTransform.localRotation;
				if (previousRotation.x != localRotation.x || previousRotation.z != localRotation.z || previousRotation.y != localRotation.y || previousRotation.w != localRotation.w)
				{
					xform.localRotation = localRotation;
					previousRotation.x = localRotation.x;
					previousRotation.y = localRotation.y;
					previousRotation.z = localRotation.z;
					previousRotation.w = localRotation.w;
				}
			}
		}
		else
		{
			// With the agent disabled or on an off-mesh link, sync runs the other way: avoidance
			// is teleported to the visible transform and the agent takes its rotation.
			rvoController.Teleport(xform.localPosition);
			navMeshAgentTransform.localRotation = xform.localRotation;
		}
	}

	protected override IEnumerator DoAttack(bool lunge)
	{
		yield break;
	}

	/// <summary>
	/// While stopped and not charging, turns the body toward the target in the XZ plane. The turn
	/// is capped each frame by the agent's rotation speed and the stationary and stun multipliers,
	/// and it is skipped within 2 degrees.
	/// </summary>
	public override void RotateWhileStoppedUpdate()
	{
		if (stopped && !charging && !IsLunging && target != null && weaponToPickUp == null)
		{
			Vector3 targetPosition = target.GetTargetPosition();
			Vector3 localPosition = base.transform.localPosition;
			dirToTarget.x = targetPosition.x - localPosition.x;
			dirToTarget.y = 0f;
			dirToTarget.z = targetPosition.z - localPosition.z;
			if (dirToTarget.x != 0f || dirToTarget.z != 0f)
			{
				float invLength = 1f / Mathf.Sqrt(dirToTarget.x * dirToTarget.x + dirToTarget.z * dirToTarget.z);
				dirToTarget.x *= invLength;
				dirToTarget.z *= invLength;
				Quaternion localRotation = base.transform.localRotation;
				Quaternion targetRotation = Quaternion.LookRotation(dirToTarget, PrideTor.Vector3Up);
				if (stopped)
				{
					if (Quaternion.Angle(localRotation, targetRotation) > 2f)
					{
						Quaternion rotatedRotation = Quaternion.RotateTowards(localRotation, targetRotation, Time.deltaTime * navMeshAgent.rotationSpeed * stationaryRotationSpeedMultiplier * 1f * stunnedSpeed);
						base.transform.localRotation = rotatedRotation;
					}
				}
				else
				{
					Quaternion lerpedRotation = Quaternion.Lerp(localRotation, targetRotation, Time.deltaTime * navMeshAgent.rotationSpeed * 0.2f * 1f);
					navMeshAgentTransform.localRotation = lerpedRotation;
				}
			}
		}
	}

	public override void AnimateImpact(bool impactHead, bool impactBody, float impactAnimationAmount, Vector3 hitFromPoint, float damage = 0f, int impactMeta = 0)
	{
		if (!(isDead || stunned || isEntangled))
		{
			if (NetworkManager.IsSinglePlayerOrHost && !inCombat && damage > 0f)
			{
				StartCombat(0.3f, sync: true, 15f);
			}
			if (!IsKnockedDown && bodyPartHead)
			{
				impactAnimating = true;
				// The hit point is pulled 0.1 units toward the back before converting to local
				// space, then flattened and normalized, so only the horizontal side of the hit
				// matters.
				Vector3 hitDirection = base.transform.InverseTransformPoint(hitFromPoint - base.transform.forward * 0.1f);
				hitDirection.y = 0f;
				hitDirection.Normalize();
				SetImpactAnimation(hitDirection * impactAnimationAmount, impactHead, impactBody);
				StartCoroutine(EndImpactAnimation());
			}
		}
	}

	protected override void SetImpactAnimation(Vector3 hitDirectionLocal, bool impactHead, bool impactBody)
	{
		if (!(isDead || isEntangled))
		{
			// Each axis is scaled by 2.5 and clamped to [-1, 1], then split into opposite snap
			// poses. For example, local x = -0.3 becomes -0.75, so SnapRight gets weight 0.75 and
			// SnapLeft 0. Negative z drives SnapForward and positive z drives SnapBack.
			hitDirectionLocal.x = Mathf.Clamp(hitDirectionLocal.x * 2.5f, -1f, 1f);
			hitDirectionLocal.z = Mathf.Clamp(hitDirectionLocal.z * 2.5f, -1f, 1f);
			animStateSnapRight.weight = ((!(hitDirectionLocal.x < 0f)) ? 0f : (0f - hitDirectionLocal.x));
			animStateSnapLeft.weight = ((!(hitDirectionLocal.x > 0f)) ? 0f : hitDirectionLocal.x);
			animStateSnapForward.weight = ((!(hitDirectionLocal.z < 0f)) ? 0f : (0f - hitDirectionLocal.z));
			animStateSnapBack.weight = ((!(hitDirectionLocal.z > 0f)) ? 0f : hitDirectionLocal.z);
			animStateSnapLeft.blendMode = AnimationBlendMode.Additive;
			animStateSnapRight.blendMode = AnimationBlendMode.Additive;
			animStateSnapForward.blendMode = AnimationBlendMode.Additive;
			animStateSnapBack.blendMode = AnimationBlendMode.Additive;
			animStateSnapLeft.wrapMode = WrapMode.ClampForever;
			animStateSnapRight.wrapMode = WrapMode.ClampForever;
			animStateSnapForward.wrapMode = WrapMode.ClampForever;
			animStateSnapBack.wrapMode = WrapMode.ClampForever;
			// The snap clips are held on their last frame with zero speed, so as additive layers
			// their weight alone sets how far the body is pushed.
			animStateSnapLeft.normalizedTime = 1f;
			animStateSnapLeft.speed = 0f;
			animStateSnapRight.normalizedTime = 1f;
			animStateSnapRight.speed = 0f;
			animStateSnapBack.normalizedTime = 1f;
			animStateSnapBack.speed = 0f;
			animStateSnapForward.normalizedTime = 1f;
			animStateSnapForward.speed = 0f;
			animStateSnapRight.enabled = true;
			animStateSnapLeft.enabled = true;
			animStateSnapForward.enabled = true;
			animStateSnapBack.enabled = true;
		}
	}

	protected override void ReduceImpactAnimationLayerWeight(float newWeight)
	{
		// Min only ever lowers the weights, so a fade cannot raise a pose that a newer, weaker hit
		// set.
		animStateSnapLeft.weight = Mathf.Min(animStateSnapLeft.weight, newWeight);
		animStateSnapRight.weight = Mathf.Min(animStateSnapRight.weight, newWeight);
		animStateSnapBack.weight = Mathf.Min(animStateSnapBack.weight, newWeight);
		animStateSnapForward.weight = Mathf.Min(animStateSnapForward.weight, newWeight);
	}

	protected override bool IsAnimatorImpactLayerNotReadyToReduce()
	{
		return false;
	}

	protected override IEnumerator EndImpactAnimation()
	{
		// The counter acts as a generation token. A later impact bumps it, and this coroutine then
		// exits so only the newest fade runs.
		impactAnimationCount++;
		int iac = impactAnimationCount;
		yield return null;
		while (IsAnimatorImpactLayerNotReadyToReduce())
		{
			yield return null;
			if (iac < impactAnimationCount)
			{
				yield break;
			}
		}
		float newWeight = 1f;
		while (newWeight >= 0f)
		{
			if (newWeight < 0f)
			{
				newWeight = 0f;
			}
			ReduceImpactAnimationLayerWeight(newWeight);
			// The weight drops by 4 × stunnedSpeed per second, so at stunnedSpeed 1 the snap fades
			// out in about 0.25 s.
			newWeight -= Time.deltaTime * 4f * 1f * stunnedSpeed;
			yield return null;
			if (iac < impactAnimationCount)
			{
				yield break;
			}
		}
		ReduceImpactAnimationLayerWeight(0f);
		impactAnimating = false;
		animStateSnapRight.enabled = false;
		animStateSnapLeft.enabled = false;
		animStateSnapForward.enabled = false;
		animStateSnapBack.enabled = false;
	}

	public override void StopAttacking()
	{
		isAttacking = false;
		if (hasAnimator && requiresRebindAnimator)
		{
			RebindAnimator();
		}
		// Reached through stopAttackingTime half a second after a charge ends.
		leftHandPunchWeapon.StopAttacking();
	}

	public virtual void ChargeUpdate()
	{
		IEnemyTarget enemyTarget = Target;
		bool hasTarget = enemyTarget != null;
		// Runs while a charge is in progress even if the target is lost, so the charge can finish
		// or be cut short below.
		if (charging || hasTarget)
		{
			Vector3 bodyCenter = xform.localPosition;
			Vector3 agentPosition = navMeshAgentTransform.localPosition;
			float distanceSqr = 0f;
			if (hasTarget)
			{
				Vector3 targetPosition = enemyTarget.GetTargetPosition();
				distanceSqr = PrideTor.DistanceXZSqr(targetPosition, agentPosition);
				// A charge needs the target outside a shop, within chargeDistance horizontally
				// (squared distances compared), and within 0.66 × chargeDistance vertically (6.6
				// units with the default 10).
				if (!enemyTarget.IsInShop() && distanceSqr <= chargeDistance * chargeDistance && Mathf.Abs(targetPosition.y - agentPosition.y) < chargeDistance * 0.66f)
				{
					Vector3 toTargetPoint = enemyTarget.GetTargetPoint() - bodyCenter;
					float distanceToTargetPoint = toTargetPoint.magnitude;
					toTargetPoint /= distanceToTargetPoint;
					Vector3 velocity = enemyTarget.GetVelocity();
					velocity.y = 0f;
					// Predicts one second ahead using horizontal velocity. If that point is
					// unwalkable and the target moves faster than 0.5 on x or z, it retries half a
					// second ahead. If both fail, the previous walkable estimate is kept.
					targetEstimate = targetPosition + velocity;
					bool estimateWalkable = ModuleLevelGenerator.IsPointWalkable(targetEstimate);
					if (estimateWalkable)
					{
						lastValidTargetEstimate.Set(targetEstimate.x, targetEstimate.y, targetEstimate.z);
					}
					else if (Mathf.Abs(velocity.x) > 0.5f || Mathf.Abs(velocity.z) > 0.5f)
					{
						targetEstimate = targetPosition + velocity * 0.5f;
						estimateWalkable = ModuleLevelGenerator.IsPointWalkable(targetEstimate);
						if (estimateWalkable)
						{
							lastValidTargetEstimate.Set(targetEstimate.x, targetEstimate.y, targetEstimate.z);
						}
					}
					Debug.DrawLine(bodyCenter, targetEstimate, estimateWalkable ? Color.magenta : Color.yellow, Time.deltaTime);
					// The ray stops 1 unit short of the target point so the target itself does not
					// block it. Any static, dynamic, default or door geometry in between prevents
					// the charge.
					if (!charging && lastChargeTimeComplete < Time.time - chargeFrequency && !Physics.Raycast(bodyCenter, toTargetPoint, distanceToTargetPoint - 1f, LayerManager.StaticAndDynamicDefaultAndDoorMask))
					{
						charging = true;
						timePreparing = 0f;
						timeCharging = 0f;
						startChargeRotation = navMeshAgentTransform.localRotation;
						StopMoving(clearPath: false);
						StartChargePrepare();
					}
					// While preparing, the aim is recomputed every frame so it tracks the target.
					// Once preparation ends, direction and speed stay fixed for the rest of the
					// charge.
					if (timePreparing < prepareTime)
					{
						// The facing rotation uses the direction from the body center. If the
						// estimate lies exactly there, the flattened forward vector is used
						// instead of dividing by zero.
						chargeDirection = lastValidTargetEstimate - bodyCenter;
						float chargeDirectionLength = chargeDirection.magnitude;
						if (chargeDirectionLength == 0f)
						{
							chargeDirection = base.transform.forward;
							chargeDirection.y = 0f;
							chargeDirectionLength = chargeDirection.magnitude;
						}
						chargeDirection /= chargeDirectionLength;
						chargeRotation = Quaternion.LookRotation(chargeDirection, PrideTor.Vector3Up);
						chargeTSpeed = chargeSpeed / chargeDistance;
						// The movement direction is measured from the agent's position to the
						// estimate, corrected by the target's point-to-position offset. It can
						// therefore differ slightly from the facing direction.
						chargeDirection = lastValidTargetEstimate - enemyTarget.GetOffsetTargetPointToTargetPositionOffset() - agentPosition;
						chargeDirectionLength = chargeDirection.magnitude;
						chargeDirection /= chargeDirectionLength;
						// Equals chargeSpeed, so at the defaults the charger covers 10 units in 5
						// seconds, reaching about chargeDistance when timeCharging hits 1.
						chargeSpeedXZ = chargeDistance * chargeTSpeed;
					}
				}
			}
			if (charging)
			{
				// Refreshed every frame of the charge, so the cooldown starts only once charging
				// stops.
				lastChargeTimeComplete = Time.time;
				Debug.DrawLine(xform.localPosition, targetEstimate, Color.magenta, Time.deltaTime);
				if (timePreparing < prepareTime)
				{
					if (!isEntangled)
					{
						timePreparing += Time.deltaTime * 1f;
					}
					bool prepareDone = false;
					if (timePreparing > prepareTime)
					{
						timePreparing = prepareTime;
						prepareDone = true;
					}
					// If the body is not yet within 5 degrees of chargeRotation, this frame's time
					// is taken back. Preparation then lasts at least prepareTime and continues
					// until the charger is facing its target.
					if (!ChargePrepareUpdate() && prepareDone)
					{
						prepareDone = false;
						if (!isEntangled)
						{
							timePreparing -= Time.deltaTime * 1f;
						}
					}
					if (prepareDone)
					{
						StartMoving();
						SetDestination(lastValidTargetEstimate);
						PlayAttackSound(4);
						// Preparation ends by giving the agent a normal destination with avoidance
						// on. The forced velocity only takes over from the next frame, in the
						// charge branch.
						navMeshAgent.useForcedVelocity = false;
						rvoController.doAvoidance = true;
						navMeshAgent.forcedVelocity.Set(0f, 0f, 0f);
						EndChargePrepare();
						isAttacking = true;
						lastAttackTime = Time.time;
						leftHandPunchWeapon.StartAttackingEnemy();
					}
				}
				else
				{
					xform.localRotation = chargeRotation;
					if (!isEntangled)
					{
						// Entanglement freezes the charge timer but does not end the charge.
						timeCharging += Time.deltaTime * chargeTSpeed * 1f;
					}
					bool chargeDone = false;
					// timeCharging runs from 0 to 1. Below 1 the agent is pushed along
					// chargeDirection with avoidance off; at 1 normal steering returns.
					if (timeCharging >= 1f)
					{
						timeCharging = 1f;
						chargeDone = true;
						navMeshAgent.useForcedVelocity = false;
						rvoController.doAvoidance = true;
						navMeshAgent.forcedVelocity.Set(0f, 0f, 0f);
					}
					else
					{
						navMeshAgent.useForcedVelocity = true;
						rvoController.doAvoidance = false;
						navMeshAgent.forcedVelocity = chargeDirection * chargeSpeedXZ;
					}
					xform.localPosition = agentPosition;
					// Contact uses the full 3D distance to the target position. A hit ends the
					// charge at once, and losing the target also ends it.
					if (hasTarget && charging && Vector3.Distance(xform.localPosition, Target.GetTargetPosition()) < chargeHitDistance)
					{
						ChargeHitTarget();
						timeCharging = 1f;
						chargeDone = true;
					}
					else if (charging && !hasTarget)
					{
						timeCharging = 1f;
						chargeDone = true;
					}
					if (chargeDone)
					{
						charging = false;
						stopAttackingTime = 0.5f;
						EndCharge();
						navMeshAgent.useForcedVelocity = false;
						Vector3 forward = xform.forward;
						forward.y = 0f;
						// The agent gets the flattened charge facing, so DoLateUpdate does not
						// snap the body back to the agent's older rotation.
						navMeshAgentTransform.localRotation = Quaternion.LookRotation(forward, PrideTor.Vector3Up);
					}
				}
			}
		}
	}

	public virtual void ChargeHitTarget()
	{
		// Only the host or a single-player game resolves hits. A local player is damaged directly,
		// and a remote player is sent the hit to resolve on its own machine.
		if (NetworkManager.IsSinglePlayerOrHost && target != null && !IsDeadOrWillDie())
		{
			float attackRange = 3f;
			byte checkMask = 0;
			if (target.IsLocalPlayer())
			{
				EnemyAttackPlayer(chargeHitDamage, attackRange, target != null && target.IsAPlayer(), checkMask);
			}
			else if (NetworkManager.IsMultiplayer && target != null && target.IsAPlayer())
			{
				// Packet layout is damage as a 4-byte float, range as a 4-byte float, then the
				// check mask byte. EnemyAttackPlayerSync reads the same offsets.
				byte[] packet = new byte[9];
				Array.Copy(BitConverter.GetBytes(chargeHitDamage), 0, packet, 0, 4);
				Array.Copy(BitConverter.GetBytes(attackRange), 0, packet, 4, 4);
				packet[8] = checkMask;
				CharacterManager.SendEnemyPacket(reliable: true, NetworkManager.SendTarget.Specific, NetworkManager.Instance.GetNetPlayer(target.GetPlayerID()).implementationObject, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyAttackPlayer, packet);
			}
		}
	}

	public override bool EnemyAttackPlayer(float attackDamage, float attackRange, bool targetIsPlayer, byte checkMask = byte.MaxValue, WeaponBase forceWeapon = null)
	{
		// Returns false without a main player, without a transform, or when the target is not a
		// player. Otherwise it returns the result of GetPunched.
		return EntityManager.MainPlayer && base.transform != null && targetIsPlayer && EntityManager.MainPlayer.GetPunched(base.transform, attackDamage, 1f, attackRange, leftHandPunchWeapon, base.transform.forward, checkMask, 10f, this);
	}

	public override void EnemyAttackPlayerSync(byte[] data)
	{
		float damage = BitConverter.ToSingle(data, 0);
		float range = BitConverter.ToSingle(data, 4);
		byte checkMask = data[8];
		if (EntityManager.MainPlayer && base.transform != null)
		{
			EntityManager.MainPlayer.GetPunched(base.transform, damage, 1f, range, leftHandPunchWeapon, base.transform.forward, checkMask, 10f, this);
		}
	}

	/// <summary>
	/// Indices 0 to 2 map to the three animations. Any other index gives an empty string.
	/// </summary>
	protected override string GetAnimationStringFromIndex(int animationIndex)
	{
		return animationIndex switch
		{
			0 => "alert", 
			1 => "charger_charge", 
			2 => "idle", 
			_ => "", 
		};
	}

	protected override int GetAnimationIndexFromString(string animationString)
	{
		if (animationString == "alert")
		{
			return 0;
		}
		if (animationString == "charger_charge")
		{
			return 1;
		}
		if (animationString == "idle")
		{
			return 2;
		}
		// Unknown names map to 0, the same index as "alert".
		return 0;
	}

	public virtual void StartChargePrepare()
	{
		allowAnimation = false;
		PlayAnimation("alert", PlayMode.StopAll, 0.3f);
		PlayAttackSound(3);
	}

	public virtual bool ChargePrepareUpdate()
	{
		if (!isEntangled)
		{
			// Turns at 80 degrees per second and reports done within 5 degrees. A target 90
			// degrees off takes about 1.07 s, longer than the default prepareTime of 1, so
			// preparation is stretched. While entangled it neither turns nor reports done.
			xform.localRotation = Quaternion.RotateTowards(xform.localRotation, chargeRotation, 80f * Time.deltaTime * 1f);
		}
		else
		{
			return false;
		}
		return Quaternion.Angle(xform.localRotation, chargeRotation) < 5f;
	}

	public virtual void EndChargePrepare()
	{
		allowAnimation = false;
		PlayAnimation("charger_charge", PlayMode.StopAll, 0.3f);
		chargeSound = JALVIRIOSoundManager.PlayOneShot(ChargerChargeOb, base.transform.localPosition, headTransform);
		// Code 2 makes clients start the same charge sound in ClientPlaySound. EndCharge and
		// SubclassDoKill send code 3 to stop it.
		SyncSound(2);
	}

	public override void ClientPlaySound(byte[] data, int dataLength)
	{
		if (data[0] == 2)
		{
			chargeSound = JALVIRIOSoundManager.PlayOneShot(ChargerChargeOb, base.transform.localPosition, headTransform);
		}
		else if (data[0] == 3 && chargeSound)
		{
			chargeSound.Stop();
			chargeSound = null;
		}
	}

	public virtual void StartCharge()
	{
	}

	/// <summary>
	/// Returns control of animation to the base class and stops the charge sound locally and on
	/// clients.
	/// </summary>
	public virtual void EndCharge()
	{
		PlayAnimation("idle", PlayMode.StopAll, 0.3f);
		allowAnimation = true;
		navMeshAgent.useForcedVelocity = false;
		if (chargeSound)
		{
			chargeSound.Stop();
			chargeSound = null;
		}
		SyncSound(3);
	}

	protected override void SubclassDoKill()
	{
		if (chargeSound)
		{
			chargeSound.Stop();
			chargeSound = null;
		}
		SyncSound(3);
	}
}
