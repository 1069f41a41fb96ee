/*
 * Drives an enemy that leaps in a straight line at a predicted spot near its target and deals
 * melee damage if it gets close enough during the leap. ChargeUpdate runs every frame through
 * SubclassUpdate. It decides when to start a leap and picks the landing point, then moves the nav
 * agent with a forced velocity along a progress value from 0 to 1. Landing is handed to
 * EndChargeAnimation and the end of the leap to EndCharge. In multiplayer the host sends charging,
 * moving-sound and end-of-animation flags through SyncSubState, which ClientSyncSubState replays,
 * while hits on remote players travel as a packet read by EnemyAttackPlayerSync. Hits taken by the
 * enemy blend four directional snap poses that EndImpactAnimation then fades out.
 */
using UnityEngine;

public class EnemyLeaper : EnemyBeneathMelee
{
	private const string SoundLeapLaunch = "LeaperLeapLaunch";

	private const string SoundHit = "LeaperLeapHit";

	private const string SoundLand = "LeaperLeapLand";

	/// <summary>
	/// Compared with the first byte in ClientPlaySound; only this index plays a sound there.
	/// </summary>
	private const byte SoundIndex_SoundLand = 2;

	/// <summary>
	/// Target position plus one second of flattened velocity, or half of it. It is drawn as a debug
	/// line, while lastValidTargetEstimate is the point actually used for the leap.
	/// </summary>
	protected Vector3 targetEstimate;

	[Header("CHARGE")]
	public float chargeDistance = 10f;

	public float chargeSpeed = 2f;

	/// <summary>
	/// Copied from chargeSpeed at late init and multiplied by the move curve to give the forced
	/// speed.
	/// </summary>
	protected float chargeSpeedXZ = 2f;

	/// <summary>
	/// Minimum number of seconds between the end of one leap and the start of the next, checked
	/// against lastChargeTimeComplete.
	/// </summary>
	public float chargeFrequency = 8f;

	public bool stopOnHit = true;

	public float prepareTime = 1f;

	protected Vector3 lastValidTargetEstimate;

	protected float timePreparing;

	protected float timeCharging;

	protected bool charging;

	/// <summary>
	/// Starts far in the past so the cooldown test lastChargeTimeComplete &lt; Time.time -
	/// chargeFrequency passes at once: with the defaults at time 0, -100 &lt; -8.
	/// </summary>
	protected float lastChargeTimeComplete = -100f;

	protected Vector3 chargeDirection;

	protected Quaternion startChargeRotation;

	protected Quaternion chargeRotation;

	/// <summary>
	/// Progress gained per second, set to chargeSpeed / chargeDistance. With the defaults 2 / 10 =
	/// 0.2, so a full leap takes 5 seconds.
	/// </summary>
	protected float chargeTSpeed = 1f;

	/// <summary>
	/// A leap counts as a hit when the 3D distance to the target position falls below this.
	/// </summary>
	public float chargeHitDistance = 1f;

	/// <summary>
	/// Evaluated on progress, and the result scales speed, not position. With the default
	/// ease-in-out the leap starts at zero speed and reaches chargeSpeedXZ near the end.
	/// </summary>
	public AnimationCurve chargeMoveCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

	[Header("LEAPER")]
	public GameObject chargeParticles;

	public Transform shotPoint;

	public Transform shotTarget;

	public GameObject shotPrefab;

	public Material emissiveMaterial;

	public Renderer emissiveRenderer;

	protected AnimationState animStateLeaperIdle;

	protected AnimationState animStateLeaperLeap;

	protected AnimationState animStateLeaperFly;

	protected AnimationState animStateLeaperLand;

	protected AnimationState animStateLeaperRotate;

	protected AnimationState animStateSnapLeft;

	protected AnimationState animStateSnapRight;

	protected AnimationState animStateSnapBack;

	protected AnimationState animStateSnapForward;

	public JALVIRIOSoundSource soundMoving;

	private bool soundMovingIsPlaying;

	/// <summary>
	/// Cleared when a leap starts. When set, the landing sound is skipped and repeat hit sounds are
	/// suppressed.
	/// </summary>
	private bool hitSomethingThisAttack;

	private const string AnimIdle = "idle";

	private const string AnimLeap = "leap";

	private const string AnimFly = "fly";

	private const string AnimLand = "land";

	public float leftWeight;

	public float rightWeight;

	public float forwardWeight;

	public float backWeight;

	/// <summary>
	/// Yaw from the last frame, used to turn rotation per frame into a yaw speed.
	/// </summary>
	private float previousYRotation;

	protected override void SubclassEnemyLateInit()
	{
		// The agent is kept on a zero forced velocity with avoidance off, so it only moves while a
		// leap sets a velocity.
		navMeshAgent.useForcedVelocity = true;
		rvoController.doAvoidance = false;
		navMeshAgent.forcedVelocity.Set(0f, 0f, 0f);
		chargeSpeedXZ = chargeSpeed;
		chargeTSpeed = chargeSpeed / chargeDistance;
		chasePlayer = true;
	}

	protected override void SubclassAnimatorSetup()
	{
		// Idle stays on layer 0, while leap, fly, land and rotate sit on layer 1 above it. Leap
		// and land clamp forever, so reaching normalizedTime 1 can be detected and the last pose
		// holds.
		animStateLeaperIdle = thisAnimation["idle"];
		animStateLeaperLeap = thisAnimation["leap"];
		animStateLeaperFly = thisAnimation["fly"];
		animStateLeaperLand = thisAnimation["land"];
		animStateLeaperRotate = thisAnimation["rotate"];
		animStateSnapLeft = thisAnimation["hit_reaction_left"];
		animStateSnapRight = thisAnimation["hit_reaction_right"];
		animStateSnapBack = thisAnimation["hit_reaction_back"];
		animStateSnapForward = thisAnimation["hit_reaction_front"];
		animStateLeaperIdle.layer = 0;
		animStateLeaperLeap.layer = 1;
		animStateLeaperFly.layer = 1;
		animStateLeaperLand.layer = 1;
		animStateLeaperRotate.layer = 1;
		animStateLeaperIdle.wrapMode = WrapMode.Loop;
		animStateLeaperFly.wrapMode = WrapMode.Loop;
		animStateLeaperLeap.wrapMode = WrapMode.ClampForever;
		animStateLeaperLand.wrapMode = WrapMode.ClampForever;
		animStateLeaperIdle.enabled = true;
		animStateLeaperIdle.speed = 1f;
	}

	protected override bool SubclassUpdate()
	{
		// Charge logic runs here, and the method always returns false.
		ChargeUpdate();
		return false;
	}

	protected override bool SubClassEnemyUpdateWithTarget()
	{
		// Routes the with-target update into the same charge logic, so leaps are checked in both
		// update paths.
		return SubclassUpdate();
	}

	protected override void SetMovementAnimation()
	{
		// Once the land clip has finished, its weight drops at 3 per second, fading from 1 in
		// about a third of a second. Idle takes the remainder until land is disabled at zero.
		if (animStateLeaperLand.enabled && animStateLeaperLand.normalizedTime >= 1f)
		{
			float landWeight = animStateLeaperLand.weight;
			landWeight -= Time.deltaTime * 3f;
			if (landWeight <= 0f)
			{
				landWeight = 0f;
				animStateLeaperLand.enabled = false;
			}
			animStateLeaperLand.weight = landWeight;
			animStateLeaperIdle.weight = 1f - landWeight;
		}
		else
		{
			// During a leap the leap and fly clips own the pose, so idle and rotate are left
			// alone.
			if (charging)
			{
				return;
			}
			// Rotation blending only happens for the closer LOD levels; further away the rotate
			// clip is switched off.
			if (lodDistance < 3)
			{
				float yRotation = base.transform.localEulerAngles.y;
				// Degrees turned since the last frame divided by the frame time gives yaw speed in
				// degrees per second.
				float yawSpeed = Mathf.Abs(yRotation - previousYRotation) / Time.deltaTime;
				animStateLeaperRotate.enabled = true;
				animStateLeaperRotate.speed = 1f;
				// Yaw speeds between 0.01 and 10 degrees per second give the target rotate weight,
				// which the next line eases toward at a rate of 2 per second.
				float rotateWeight = PrideTor.InverseLerpClamped(0.01f, 10f, yawSpeed);
				animStateLeaperRotate.weight = Mathf.Lerp(animStateLeaperRotate.weight, rotateWeight, Time.deltaTime * 2f);
				// Lerp only approaches its target, so the weight is snapped once it is within
				// 0.03.
				if (Mathf.Abs(animStateLeaperRotate.weight - rotateWeight) < 0.03f)
				{
					animStateLeaperRotate.weight = rotateWeight;
				}
				previousYRotation = yRotation;
			}
			else
			{
				animStateLeaperRotate.enabled = false;
				animStateLeaperRotate.weight = 0f;
				animStateLeaperRotate.speed = 0f;
			}
			animStateLeaperIdle.enabled = true;
			// Idle gets whatever weight rotate leaves, so the two always add up to 1.
			animStateLeaperIdle.weight = 1f - animStateLeaperRotate.weight;
		}
	}

	public override void AnimateImpact(bool impactHead, bool impactBody, float impactAnimationAmount, Vector3 hitFromPoint, float damage = 0f, int impactMeta = 0)
	{
		if (stunned)
		{
			return;
		}
		// On the host or in single player, a damaging hit pulls an idle enemy into combat.
		if (NetworkManager.IsSinglePlayerOrHost && !inCombat && damage > 0f)
		{
			StartCombat(0.3f, true, 15f);
		}
		if (!IsKnockedDown && bodyPartHead)
		{
			impactAnimating = true;
			// The hit origin in this enemy's local space; after flattening and normalizing, the
			// signs of x and z tell which side was hit.
			Vector3 localHitDirection = base.transform.InverseTransformPoint(hitFromPoint);
			localHitDirection.y = 0f;
			localHitDirection.Normalize();
			SetImpactAnimation(localHitDirection * impactAnimationAmount, impactHead, impactBody);
			StartCoroutine(EndImpactAnimation());
		}
	}

	protected override void SetImpactAnimation(Vector3 hitDirectionLocal, bool impactHead, bool impactBody)
	{
		// Scaled by 2.5 and clamped, so a local x of 0.3 gives weight 0.75 and 0.5 already gives
		// the full 1.
		hitDirectionLocal.x = Mathf.Clamp(hitDirectionLocal.x * 2.5f, -1f, 1f);
		hitDirectionLocal.z = Mathf.Clamp(hitDirectionLocal.z * 2.5f, -1f, 1f);
		// Negative x drives the right snap and positive x the left; negative z drives forward and
		// positive z back. At most one pose per axis gets weight.
		animStateSnapRight.weight = ((hitDirectionLocal.x < 0f) ? (0f - hitDirectionLocal.x) : 0f);
		animStateSnapLeft.weight = ((hitDirectionLocal.x > 0f) ? hitDirectionLocal.x : 0f);
		animStateSnapForward.weight = ((hitDirectionLocal.z < 0f) ? (0f - hitDirectionLocal.z) : 0f);
		animStateSnapBack.weight = ((hitDirectionLocal.z > 0f) ? hitDirectionLocal.z : 0f);
		animStateSnapLeft.layer = 2;
		animStateSnapRight.layer = 2;
		animStateSnapForward.layer = 2;
		animStateSnapBack.layer = 2;
		animStateSnapLeft.blendMode = AnimationBlendMode.Blend;
		animStateSnapRight.blendMode = AnimationBlendMode.Blend;
		animStateSnapForward.blendMode = AnimationBlendMode.Blend;
		animStateSnapBack.blendMode = AnimationBlendMode.Blend;
		animStateSnapLeft.wrapMode = WrapMode.ClampForever;
		animStateSnapRight.wrapMode = WrapMode.ClampForever;
		animStateSnapForward.wrapMode = WrapMode.ClampForever;
		animStateSnapBack.wrapMode = WrapMode.ClampForever;
		// Each pose is frozen on its last frame with speed 0, so its weight alone sets how far the
		// body snaps.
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

	protected override void ReduceImpactAnimationLayerWeight(float newWeight)
	{
		if (!isDead)
		{
			// Min only lowers the weights, capping each pose at the fade value. Nothing changes
			// once the enemy is dead.
			animStateSnapLeft.weight = Mathf.Min(animStateSnapLeft.weight, newWeight);
			animStateSnapRight.weight = Mathf.Min(animStateSnapRight.weight, newWeight);
			animStateSnapBack.weight = Mathf.Min(animStateSnapBack.weight, newWeight);
			animStateSnapForward.weight = Mathf.Min(animStateSnapForward.weight, newWeight);
		}
	}

	protected override bool IsAnimatorImpactLayerNotReadyToReduce()
	{
		// Always false, so EndImpactAnimation begins fading immediately.
		return false;
	}

	protected override System.Collections.IEnumerator EndImpactAnimation()
	{
		// Every hit raises the counter. An older coroutine sees iac < impactAnimationCount and
		// quits, leaving the newest one to fade the poses.
		impactAnimationCount++;
		int iac = impactAnimationCount;
		yield return null;
		while (IsAnimatorImpactLayerNotReadyToReduce())
		{
			yield return null;
			if (iac < impactAnimationCount || isDead)
			{
				yield break;
			}
		}
		float t = 1f;
		while (t >= 0f)
		{
			if (t < 0f)
			{
				t = 0f;
			}
			ReduceImpactAnimationLayerWeight(t);
			// Fades at 4 per second times stunnedSpeed, so at stunnedSpeed 1 the poses drop from 1
			// to 0 in about a quarter second.
			t -= Time.deltaTime * 4f * 1f * stunnedSpeed;
			yield return null;
			if (iac < impactAnimationCount || isDead)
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

	public override void DoLateUpdate()
	{
		hitForce.x = 0f;
		hitForce.y = 0f;
		hitForce.z = 0f;
		// Registration for reaction animation updates happens once and is guarded by the flag.
		if (!setToUpdateReactionAnimations && RequiresReactionAnimationUpdate())
		{
			setToUpdateReactionAnimations = true;
			EnemyManager.EnemiesRequiringReactionAnimationUpdate.Add(this);
		}
		if (navAgentActivated && !wasOnOffMeshLink)
		{
			Vector3 localPosition = navMeshAgentTransform.localPosition;
			// The visible transform follows the agent only after moving more than 0.01 on x or z.
			if (Mathf.Abs(previousPosition.x - localPosition.x) > 0.01f || Mathf.Abs(previousPosition.z - localPosition.z) > 0.01f)
			{
				if (snapToGround && lodIsVisible)
				{
					// Casts down from 0.75 above the agent for up to 2.5 units against default and
					// environment-only layers, then rests 0.025 above the hit point.
					localPosition.y += 0.75f;
					if (Physics.Raycast(localPosition, Enemy.Vector3Down, out var hitInfo, 2.5f, (1 << LayerManager.DefaultLayer) | (1 << LayerManager.EnvironmentOnlyLayer)))
					{
						localPosition.y = hitInfo.point.y + 0.025f;
					}
				}
				xform.localPosition = localPosition;
				previousPosition.x = localPosition.x;
				previousPosition.y = localPosition.y;
				previousPosition.z = localPosition.z;
			}
			// While charging, the rotation is set by ChargeUpdate, so the agent's rotation is not
			// copied here.
			if (!charging && (!stopped || target == null))
			{
				bool rotatingToPickup = !pickingUpWeapon && weaponToPickUp;
				// Turning toward a pickup is skipped if it would not change loadout: holding a
				// weapon when the pickup is not a shield, or holding a shield when it is one.
				if (rotatingToPickup && (weapon && !weaponToPickUp.isShield || (hasShield && weaponToPickUp.isShield)))
				{
					rotatingToPickup = false;
				}
				if (rotatingToPickup)
				{
					rotatingToPickup = RotateToFacePickup();
				}
				if (!rotatingToPickup && !pickingUpWeapon)
				{
					Quaternion localRotation = navMeshAgentTransform.localRotation;
					if (previousRotation.x != localRotation.x || previousRotation.z != localRotation.z || previousRotation.y != localRotation.y || previousRotation.w != localRotation.w)
					{
						xform.localRotation = localRotation;
						previousRotation.x = localRotation.x;
						previousRotation.y = localRotation.y;
						previousRotation.z = localRotation.z;
						previousRotation.w = localRotation.w;
						return;
					}
				}
			}
		}
		else
		{
			// With the agent inactive or coming off an off-mesh link, the copy runs the other way:
			// the agent is teleported to the visible transform.
			Teleport(xform.localPosition);
			navMeshAgentTransform.localRotation = xform.localRotation;
		}
	}

	public override void RotateWhileStoppedUpdate()
	{
		// Turns toward the target only while stopped, or while allowed to move and not stopped. It
		// does nothing while charging, lunging, without a target or while a pickup is pending.
		if (!(canMoveWhileStopped && !stopped || stopped) || charging || IsLunging || target == null || weaponToPickUp != null)
		{
			return;
		}
		Vector3 targetPosition = target.GetTargetPosition();
		Vector3 localPosition = base.transform.localPosition;
		dirToTarget.x = targetPosition.x - localPosition.x;
		dirToTarget.y = 0f;
		dirToTarget.z = targetPosition.z - localPosition.z;
		if (canRotate && (dirToTarget.x != 0f || dirToTarget.z != 0f))
		{
			// Normalizes on the XZ plane only; the zero check above keeps this from dividing by
			// zero.
			float inverseLength = 1f / Mathf.Sqrt(dirToTarget.x * dirToTarget.x + dirToTarget.z * dirToTarget.z);
			dirToTarget.x *= inverseLength;
			dirToTarget.z *= inverseLength;
			Quaternion localRotation = base.transform.localRotation;
			Quaternion to = Quaternion.LookRotation(dirToTarget, PrideTor.Vector3Up);
			// Turns only when more than 2 degrees off, easing by frame time times a fifth of the
			// agent's rotation speed.
			if (Quaternion.Angle(localRotation, to) > 2f)
			{
				Quaternion localRotation2 = Quaternion.Lerp(localRotation, to, Time.deltaTime * navMeshAgent.rotationSpeed * 0.2f * 1f);
				base.transform.localRotation = localRotation2;
			}
		}
	}

	protected override System.Collections.IEnumerator DoAttack(bool lunge)
	{
		// No separate attack runs; damage comes from the leap in ChargeUpdate.
		yield break;
	}

	public override void StopAttacking()
	{
		isAttacking = false;
		leftHandPunchWeapon.StopAttacking();
	}

	public void SyncSubState(bool endChargeAnimation = false)
	{
		if (NetworkManager.IsMultiplayerAndHost)
		{
			// One flag byte: 1 means charging, 2 means the moving sound is playing and 4 means the
			// landing animation should play. For example, charging with sound sends 3. Only the
			// host in multiplayer sends it.
			byte[] cachedByteArray = PTTRNet.GetCachedByteArray(1, true);
			if (charging)
			{
				cachedByteArray[0] |= 1;
			}
			if (soundMovingIsPlaying)
			{
				cachedByteArray[0] |= 2;
			}
			if (endChargeAnimation)
			{
				cachedByteArray[0] |= 4;
			}
			CharacterManager.SendEnemyPacket(reliable: true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemySubStateSync, cachedByteArray);
		}
	}

	public override void ClientSyncSubState(byte[] data)
	{
		// The charging flag is compared with the old local value before charging is overwritten at
		// the end, so the leap start runs once on the rising edge.
		bool isCharging = (data[0] & 1) == 1;
		if (isCharging && !charging)
		{
			EndChargePrepare();
		}
		bool isSoundMoving = (data[0] & 2) == 2;
		if ((data[0] & 4) == 4)
		{
			EndChargeAnimation();
		}
		// EndChargeAnimation has already cleared soundMovingIsPlaying, so an end message does not
		// stop the sound a second time here.
		if (isSoundMoving != soundMovingIsPlaying)
		{
			soundMovingIsPlaying = isSoundMoving;
			if (!soundMovingIsPlaying)
			{
				soundMoving.Stop(true, false);
			}
		}
		charging = isCharging;
	}

	public void ChargeUpdate()
	{
		IEnemyTarget target = Target;
		if (target != null)
		{
			Vector3 localPosition = xform.localPosition;
			Vector3 localPosition2 = navMeshAgentTransform.localPosition;
			Vector3 targetPosition = target.GetTargetPosition();
			// The range test uses horizontal distance from the agent, plus a height limit of 0.66
			// of chargeDistance: 6.6 units with the default 10.
			float distanceSqr = PrideTor.DistanceXZSqr(targetPosition, localPosition2);
			if (!target.IsInShop() && distanceSqr <= chargeDistance * chargeDistance && Mathf.Abs(targetPosition.y - localPosition2.y) < chargeDistance * 0.66f)
			{
				// The line-of-sight ray starts at the visible position and stops one unit short of
				// the target point.
				Vector3 direction = target.GetTargetPoint() - localPosition;
				float magnitude = direction.magnitude;
				direction /= magnitude;
				if (!charging && lastChargeTimeComplete < Time.time - chargeFrequency && IsFacingTargetForAttack() && !Physics.Raycast(localPosition, direction, magnitude - 1f, LayerManager.StaticAndDynamicDefaultAndDoorMask))
				{
					charging = true;
					SyncSubState();
					timePreparing = 0f;
					timeCharging = 0f;
					Vector3 velocity = target.GetVelocity();
					velocity.y = 0f;
					// Example: a target at (0,0,0) moving (4,0,0) gives an estimate of (4,0,0). If
					// that is not walkable and a horizontal speed component is above 0.5, (2,0,0)
					// is tried. Otherwise the current target position is used.
					targetEstimate = targetPosition + velocity;
					if (ModuleLevelGenerator.IsPointWalkable(targetEstimate))
					{
						lastValidTargetEstimate.Set(targetEstimate.x, targetEstimate.y, targetEstimate.z);
					}
					else if ((Mathf.Abs(velocity.x) > 0.5f || Mathf.Abs(velocity.z) > 0.5f) && ModuleLevelGenerator.IsPointWalkable(targetEstimate = targetPosition + velocity * 0.5f))
					{
						lastValidTargetEstimate.Set(targetEstimate.x, targetEstimate.y, targetEstimate.z);
					}
					else
					{
						lastValidTargetEstimate.Set(targetPosition.x, targetPosition.y, targetPosition.z);
					}
					// Using this enemy's own height keeps chargeDirection horizontal.
					lastValidTargetEstimate.y = xform.localPosition.y;
					chargeDirection = (lastValidTargetEstimate - localPosition).normalized;
					chargeRotation = Quaternion.LookRotation(chargeDirection, PrideTor.Vector3Up);
					StopMoving(clearPath: false);
					SetDestination(lastValidTargetEstimate);
					StartChargePrepare();
					navMeshAgent.useForcedVelocity = true;
					rvoController.doAvoidance = false;
					navMeshAgent.forcedVelocity.Set(0f, 0f, 0f);
					// Preparation ends on the same frame, so the leap animation and sounds start
					// at once.
					EndChargePrepare();
					isAttacking = true;
					lastAttackTime = Time.time;
					// Arms the left-hand punch weapon with this enemy's voxel weapons for the
					// duration of the leap.
					leftHandPunchWeapon.voxelWeapons = leftHandVoxelWeapons;
					leftHandPunchWeapon.isAttacking = true;
					leftHandPunchWeapon.StartAttackingEnemy();
				}
			}
			if (!charging)
			{
				return;
			}
			// Refreshed every charging frame, so the cooldown counts from the last frame of the
			// leap.
			lastChargeTimeComplete = Time.time;
			Debug.DrawLine(xform.localPosition, targetEstimate, Color.magenta, Time.deltaTime);
			xform.localRotation = Quaternion.RotateTowards(xform.localRotation, chargeRotation, Time.deltaTime * rotationSpeed);
			float previousTimeCharging = timeCharging;
			// Progress goes from 0 to 1; at the default 0.2 per second that takes 5 seconds.
			timeCharging += Time.deltaTime * chargeTSpeed * 1f;
			bool endCharge = false;
			if (timeCharging >= 1f)
			{
				timeCharging = 1f;
				endCharge = true;
				navMeshAgent.useForcedVelocity = true;
				rvoController.doAvoidance = false;
				navMeshAgent.forcedVelocity.Set(0f, 0f, 0f);
			}
			else
			{
				navMeshAgent.useForcedVelocity = true;
				rvoController.doAvoidance = false;
				// Example: with the default curve, at progress 0.5 the value is 0.5, so the speed
				// is 0.5 × 2 = 1 unit per second along chargeDirection.
				navMeshAgent.forcedVelocity = chargeDirection * chargeMoveCurve.Evaluate(timeCharging) * chargeSpeedXZ;
				if (animStateLeaperLeap.normalizedTime >= 1f)
				{
					// The leap clip clamps at its end, so after it finishes the looping fly clip
					// takes over.
					PlayAnimation("fly", PlayMode.StopAll, 0f, sync: true);
				}
				// Fires once, on the frame progress crosses 0.75, by
				// comparing against the progress from the previous frame (previousTimeCharging). This starts the
				// landing animation before the movement finishes.
				if (timeCharging >= 0.75f && previousTimeCharging < 0.75f)
				{
					EndChargeAnimation();
				}
			}
			// The visible transform takes the agent position read at the top of this call.
			xform.localPosition = localPosition2;
			if (Target != null && charging && Vector3.Distance(xform.localPosition, Target.GetTargetPosition()) < chargeHitDistance)
			{
				ChargeHitTarget();
				timeCharging = 1f;
				// A hit before 0.75 progress has not played the landing yet, so it plays now. A
				// later hit has already landed, so only the moving sound is stopped and synced.
				if (previousTimeCharging < 0.75f)
				{
					EndChargeAnimation();
				}
				else
				{
					soundMoving.Stop(true, false);
					soundMovingIsPlaying = false;
					SyncSubState();
				}
				endCharge = true;
			}
			if (endCharge)
			{
				// Order matters: clients learn charging is off before the attack is stopped, and
				// velocity is zeroed before the agent is aligned.
				charging = false;
				SyncSubState();
				StopAttacking();
				EndCharge();
				navMeshAgent.forcedVelocity.Set(0f, 0f, 0f);
				navMeshAgent.useForcedVelocity = true;
				Vector3 forward = xform.forward;
				forward.y = 0f;
				// The agent takes the flattened facing, so DoLateUpdate does not snap the body
				// back to an old rotation.
				navMeshAgentTransform.localRotation = Quaternion.LookRotation(forward, PrideTor.Vector3Up);
			}
		}
	}

	public virtual void ChargeHitTarget()
	{
		// Damage is decided only on the host or in single player, and never by an enemy that is
		// dead or about to die.
		if (!NetworkManager.IsSinglePlayerOrHost || target == null || IsDeadOrWillDie())
		{
			return;
		}
		float impactTime = 3f;
		float damage = leftHandPunchWeapon.damageAmountForEnemies;
		byte impactLiveGlove = 0;
		if (target.IsLocalPlayer())
		{
			if (EnemyAttackPlayer(damage, impactTime, target != null && target.IsAPlayer(), impactLiveGlove, null))
			{
				hitSomethingThisAttack = true;
				JALVIRIOSoundManager.PlayOneShot("LeaperLeapHit", base.transform.position, JALVIRIOSoundManager.SoundType.Effect);
			}
		}
		else if (NetworkManager.IsMultiplayer && target != null && target.IsAPlayer())
		{
			// Layout: bytes 0 to 3 hold the damage float, 4 to 7 the impact time float and byte 8
			// the live-glove value. EnemyAttackPlayerSync reads the same offsets.
			byte[] packet = new byte[9];
			System.Array.Copy(System.BitConverter.GetBytes(damage), 0, packet, 0, 4);
			System.Array.Copy(System.BitConverter.GetBytes(impactTime), 0, packet, 4, 4);
			packet[8] = impactLiveGlove;
			CharacterManager.SendEnemyPacket(reliable: true, NetworkManager.SendTarget.Specific, NetworkManager.Instance.GetNetPlayer(target.GetPlayerID()).implementationObject, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyAttackPlayer, packet);
		}
	}

	public override void EnemyAttackPlayerSync(byte[] data)
	{
		float damage = System.BitConverter.ToSingle(data, 0);
		float impactTime = System.BitConverter.ToSingle(data, 4);
		byte impactLiveGlove = data[8];
		// The client applies the hit locally, then plays the hit sound and reports back to the
		// host.
		if (EntityManager.MainPlayer && base.transform != null && EntityManager.MainPlayer.GetPunched(base.transform, damage, 1f, impactTime, (weapon != null) ? weapon : leftHandPunchWeapon, Vector3.zero, impactLiveGlove, baseImpactForce, this))
		{
			hitSomethingThisAttack = true;
			JALVIRIOSoundManager.PlayOneShot("LeaperLeapHit", base.transform.position, JALVIRIOSoundManager.SoundType.Effect);
			CharacterManager.SendEnemyPacket(reliable: true, NetworkManager.SendTarget.Host, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyAttackPlayer, CharacterManager.ByteArray1);
		}
	}

	public override void EnemyHitClientPlayer(byte[] data, int dataLength)
	{
		// Plays the hit sound only when the first byte is 1, and at most once per leap.
		if (dataLength >= 1 && data[0] == 1 && !hitSomethingThisAttack)
		{
			hitSomethingThisAttack = true;
			JALVIRIOSoundManager.PlayOneShot("LeaperLeapHit", base.transform.position, JALVIRIOSoundManager.SoundType.Effect);
		}
	}

	public override void ClientPlaySound(byte[] data, int dataLength)
	{
		if (data[0] == SoundIndex_SoundLand)
		{
			JALVIRIOSoundManager.PlayOneShot("LeaperLeapLand", base.transform.position, JALVIRIOSoundManager.SoundType.Effect);
		}
	}

	public virtual void StartChargePrepare()
	{
		allowAnimation = false;
	}

	public virtual bool ChargePrepareUpdate()
	{
		// Turns toward the leap rotation at 80 degrees per second and reports ready within 5
		// degrees.
		xform.localRotation = Quaternion.RotateTowards(xform.localRotation, chargeRotation, 80f * Time.deltaTime * 1f);
		return Quaternion.Angle(xform.localRotation, chargeRotation) < 5f;
	}

	public virtual void EndChargePrepare()
	{
		// Skipped when dead or without a transform; otherwise it starts the leap clip, launch and
		// attack sounds, and the looping moving sound if one is assigned.
		if (!isDead && base.transform != null)
		{
			allowAnimation = false;
			hitSomethingThisAttack = false;
			animStateLeaperRotate.enabled = false;
			animStateLeaperRotate.weight = 0f;
			PlayAnimation("leap", PlayMode.StopAll, 0.3f, sync: true);
			JALVIRIOSoundManager.PlayOneShot("LeaperLeapLaunch", base.transform.position, JALVIRIOSoundManager.SoundType.Effect);
			PlayAttackSound(3, sync: false);
			if (soundMoving)
			{
				soundMoving.Play();
				soundMovingIsPlaying = true;
			}
		}
	}

	public virtual void StartCharge()
	{
	}

	public virtual void EndCharge()
	{
	}

	public void EndChargeAnimation()
	{
		soundMoving.Stop(true, false);
		if (!hitSomethingThisAttack)
		{
			// The landing sound is skipped after a hit because the hit sound already played.
			JALVIRIOSoundManager.PlayOneShot("LeaperLeapLand", base.transform.position, JALVIRIOSoundManager.SoundType.Effect);
		}
		// StopSameLayer leaves idle on layer 0 running under the land clip, and animation control
		// is handed back.
		PlayAnimation("land", PlayMode.StopSameLayer, 0.3f, sync: true);
		allowAnimation = true;
		navMeshAgent.useForcedVelocity = true;
		// An end message goes out only while the moving sound is flagged as playing, so one leap
		// sends it once.
		if (soundMovingIsPlaying)
		{
			SyncSubState(endChargeAnimation: true);
		}
		soundMovingIsPlaying = false;
	}

	protected override string GetAnimationStringFromIndex(int animationIndex)
	{
		// Indices match GetAnimationIndexFromString: fly is 0, leap is 1 and land is 2. Any other
		// index gives an empty string.
		return animationIndex switch
		{
			0 => "fly", 
			1 => "leap", 
			2 => "land", 
			_ => "", 
		};
	}

	protected override int GetAnimationIndexFromString(string animationString)
	{
		// Any string other than leap or land maps to 0, the same as fly.
		if (animationString != "fly")
		{
			if (animationString == "leap")
			{
				return 1;
			}
			if (animationString == "land")
			{
				return 2;
			}
			return 0;
		}
		return 0;
	}
}
