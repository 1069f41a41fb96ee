/*
 * An interceptor melee enemy that either fights on its own or escorts a protected giant caster by
 * standing at an assigned slot with its shield raised. SubclassUpdate runs a four-state machine
 * (Idle, Moving, Positioning, Shielding) whose branch depends on whether protectInfo is set.
 * SetState applies each state's speed, chase, attack-stop and animation settings, then sends a
 * one-byte shielding flag that ClientSyncSubState replays on clients. Entangle and unentangle
 * freeze and restore navigation and animation. DoAttack is a coroutine that picks a punch or a
 * bite, waits for the damage moment, applies damage on the host and then waits for the animation
 * to end.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class EnemyInterceptor : EnemyBeneathMelee
{
	private const string SoundInterceptorPunchHit = "InterceptorPunchHit";

	private const string SoundInterceptorBiteHit = "InterceptorBiteHit";

	private const string SoundInterceptorDeployShield = "InterceptorDeployShield";

	private const string SoundInterceptorMeleePunch = "InterceptorMeleePunch";

	/// <summary>
	/// Byte sent through SyncSound for the punch sound; ClientPlaySound compares the first incoming
	/// byte against this same value, so both sides stay matched.
	/// </summary>
	private const byte SoundIndex_SoundInterceptorMeleePunch = 3;

	/// <summary>
	/// Animator layer indices used by SetImpactAnimation and ReduceImpactAnimationLayerWeight; they
	/// have to match the layer order in the animator controller.
	/// </summary>
	protected const int AnimationLayerImpactBody = 1;

	protected const int AnimationLayerImpactHead = 2;

	protected static readonly int AnimationShield = Animator.StringToHash("Shield");

	protected static readonly int AnimationBite = Animator.StringToHash("AttackBite");

	protected static readonly int AnimationMelee = Animator.StringToHash("AttackMelee");

	protected static readonly int AnimationImpactHeadLeftRight = Animator.StringToHash("HeadLeftRight");

	protected static readonly int AnimationImpactHeadBack = Animator.StringToHash("HeadBack");

	protected static readonly int AnimationImpactBodyLeftRight = Animator.StringToHash("BodyLeftRight");

	protected static readonly int AnimationImpactBodyBack = Animator.StringToHash("BodyBack");

	[Header("INTERCEPTOR")]
	public State currentState;

	public Renderer leftHandRenderer;

	/// <summary>
	/// Non-null puts SubclassUpdate into escort mode, where occupierPositions[protectorIndex] of
	/// this object is the movement destination.
	/// </summary>
	public InterceptorTargets protectInfo;

	/// <summary>
	/// Index into protectInfo.occupierPositions, so it has to be a valid slot while protectInfo is
	/// set.
	/// </summary>
	public int protectorIndex;

	/// <summary>
	/// Countdown to the next giant-caster search; it starts at 0, so the first eligible update
	/// searches at once.
	/// </summary>
	private float timeUntilCheckForGiantMage;

	/// <summary>
	/// speedMod stays 1 while the remaining path is under 6 units, then rises linearly and reaches
	/// 2 at 6 + 15 = 21 units.
	/// </summary>
	private const float SlowSpeedMod = 1f;

	private const float FastSpeedMod = 2f;

	private const float SlowSpeedRange = 6f;

	private const float FastSpeedRange = 15f;

	/// <summary>
	/// Filled at init from shieldElementsObs; an entry is null when its object had no VoxelElement.
	/// </summary>
	private VoxelElement[] shieldElements;

	public GameObject[] shieldElementsObs;

	public VoxelWeapon[] punchVoxelWeapons;

	/// <summary>
	/// Client-side copy of the shielding flag, used so the deploy sound and hand hiding run once
	/// per transition rather than on every packet.
	/// </summary>
	private bool clientShielding;

	public bool runningInFromPortal;

	private float timeUntilStopRunningInFromPortal;

	/// <summary>
	/// Lets SubclassUnentangle leave the enemy stopped if it was already stopped when entangled.
	/// </summary>
	private bool wasStoppedBeforeEntangle;

	public enum State
	{
		Idle = 0,
		Moving = 1,
		Positioning = 2,
		Shielding = 3
	}

	/// <summary>
	/// Starts a 3-second forward run, handled at the top of SubclassUpdate, which skips all state
	/// logic until the timer expires.
	/// </summary>
	public void RunInFromPortal()
	{
		runningInFromPortal = true;
		timeUntilStopRunningInFromPortal = 3f;
	}

	protected override void SubclassEnemyInit()
	{
		base.SubclassEnemyInit();
		thisAnimator = beAnimator;
		// Shield elements are made indestructible so they survive until SubclassKillVoxelElements
		// detaches and explodes them.
		int numShieldElements = shieldElementsObs.Length;
		shieldElements = new VoxelElement[numShieldElements];
		for (int i = 0; i < numShieldElements; i++)
		{
			shieldElements[i] = shieldElementsObs[i].GetComponent<VoxelElement>();
			if (shieldElements[i])
			{
				shieldElements[i].indestructible = true;
			}
		}
		// The object array is no longer read after this point; only the resolved VoxelElement
		// array is kept.
		shieldElementsObs = null;
		chasePlayer = true;
		explodeInsteadOfDeFlesh = true;
		// Portal-spawned enemies enter combat immediately and start the forced run-in.
		if (Enemy.PortalSpawn)
		{
			forceStartCombat = true;
			RunInFromPortal();
			StartCombat(0f, sync: true, 15f);
		}
	}

	public void LookForMageToShield()
	{
		// The search is passed this enemy's position and faction; on a hit this enemy registers as
		// an interceptor and takes the caster's current target as its own.
		MinionShieldable nearbyGiantMageForInterceptor = CharacterManager.GetNearbyGiantMageForInterceptor(base.transform.position, faction);
		if (nearbyGiantMageForInterceptor != null)
		{
			nearbyGiantMageForInterceptor.InterceptorTargets().AddInterceptor(this);
			Enemy enemyObject = nearbyGiantMageForInterceptor.GetEnemyObject();
			CharacterManager.SetEnemyTarget(this, enemyObject.GetTarget());
		}
	}

	protected override void SubclassEntangle()
	{
		// Stopped state is recorded before StopMoving changes it, so unentangle can restore it.
		wasStoppedBeforeEntangle = stopped;
		if (!stopped)
		{
			StopMoving(true);
		}
		if (navMeshAgent)
		{
			// An off-mesh link in progress is completed before the path is cleared and the agent
			// disabled, and any claimed path is released.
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
		// Animator speed 0 freezes the current pose for the duration of the entangle.
		thisAnimator.speed = 0f;
	}

	protected override void SubclassUnentangle()
	{
		// Undoes SubclassEntangle in reverse: animation resumes, movement restarts only if it was
		// running before, then avoidance and the agent are re-enabled.
		thisAnimator.speed = 1f;
		if (!wasStoppedBeforeEntangle)
		{
			StartMoving();
		}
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

	/// <summary>
	/// Returns true while Moving or Shielding and false in Idle, Positioning and during the portal
	/// run-in.
	/// </summary>
	protected override bool SubclassUpdate()
	{
		if (runningInFromPortal)
		{
			if (stopped)
			{
				StartMoving();
			}
			if (!hasTarget)
			{
				FindNewTarget(attackPlayerIfFewEnemies: true);
			}
			speedMod = 2f;
			// Setting the destination 5 units straight ahead every frame keeps the enemy running
			// forward at double speed.
			SetDestination(base.transform.position + base.transform.forward * 5f);
			timeUntilStopRunningInFromPortal -= Time.deltaTime;
			if (timeUntilStopRunningInFromPortal <= 0f)
			{
				// When the run-in ends the agent's forced velocity is cleared and normal state
				// logic resumes next update.
				navMeshAgent.useForcedVelocity = false;
				navMeshAgent.forcedVelocity = default(Vector3);
				runningInFromPortal = false;
			}
			return false;
		}
		if (!protectInfo)
		{
			// Without a protect target, Positioning and Shielding fall back to Idle, and Idle and
			// Moving toggle on whether a target exists.
			if (currentState == State.Positioning || currentState == State.Shielding)
			{
				SetState(State.Idle);
			}
			else if (currentState == State.Idle && Target != null)
			{
				SetState(State.Moving);
			}
			else if (currentState == State.Moving && Target == null)
			{
				SetState(State.Idle);
			}
			// Caster searches run every 10 seconds, only while not attacking and not in the
			// special friendly faction.
			if (!isAttacking && faction != CharacterManager.SpecialFriendlyFaction)
			{
				if (timeUntilCheckForGiantMage <= 0f)
				{
					timeUntilCheckForGiantMage = 10f;
					LookForMageToShield();
				}
				timeUntilCheckForGiantMage -= Time.deltaTime;
			}
			if (currentState == State.Moving && target != null)
			{
				// Example: 13.5 units remaining gives (13.5 - 6) / 15 = 0.5, so speedMod = 1.5;
				// anything past 21 units clamps to 2.
				float remainingDistance = RemainingPathDistance();
				if (remainingDistance < SlowSpeedRange)
				{
					speedMod = SlowSpeedMod;
				}
				else
				{
					speedMod = Mathf.LerpUnclamped(SlowSpeedMod, FastSpeedMod, Mathf.Clamp01((remainingDistance - SlowSpeedRange) / FastSpeedRange));
				}
			}
		}
		else
		{
			if (faction == CharacterManager.SpecialFriendlyFaction)
			{
				// Friendly minions drop their protect target. The rest of the protect branch is
				// skipped this frame, and the enemy falls back to Idle on the next update.
				protectInfo = null;
			}
			else if (currentState == State.Idle || currentState == State.Moving)
			{
				// Gaining a protect target while Idle or Moving always goes through Positioning
				// before Shielding.
				SetState(State.Positioning);
			}
			else if (currentState == State.Positioning)
			{
				speedMod = 2f;
				SetDestination(protectInfo.occupierPositions[protectorIndex]);
				// Shielding starts once the agent has a path and is within 2 units of the slot.
				if (navMeshAgent.hasPath && navMeshAgent.remainingDistance < 2f)
				{
					SetState(State.Shielding);
				}
			}
			else if (currentState == State.Shielding)
			{
				// If speedMod was zeroed while not attacking, speed and movement are restored; the
				// slot is re-set every update so the shield follows a moving caster.
				if (!isAttacking && speedMod == 0f)
				{
					speedMod = 2f;
					StartMoving();
				}
				SetDestination(protectInfo.occupierPositions[protectorIndex]);
			}
		}
		if (currentState != State.Moving)
		{
			return currentState == State.Shielding;
		}
		return true;
	}

	/// <summary>
	/// Positioning and Shielding turn off player chasing and attack stops at double speed; Idle and
	/// Moving restore speed 1, chasing and attack stops. The left hand is hidden only while
	/// shielding. Every call ends in SyncSubState, even if the state did not change.
	/// </summary>
	private void SetState(State state)
	{
		currentState = state;
		if (state == State.Positioning)
		{
			chasePlayer = false;
			speedMod = 2f;
			StartMoving();
			thisAnimator.SetBool(AnimationShield, value: false);
			if (leftHandRenderer)
			{
				leftHandRenderer.enabled = true;
			}
			allowStopForAttack = false;
		}
		else if (state == State.Shielding)
		{
			chasePlayer = false;
			speedMod = 2f;
			thisAnimator.SetBool(AnimationShield, value: true);
			// Host-side deploy sounds; clients play the same pair from ClientSyncSubState on their
			// own transition.
			PlayAttackSound(5);
			JALVIRIOSoundManager.PlayOneShot("InterceptorDeployShield", base.transform.localPosition, JALVIRIOSoundManager.SoundType.Effect);
			if (leftHandRenderer)
			{
				leftHandRenderer.enabled = false;
			}
			allowStopForAttack = false;
		}
		else if (state == State.Idle)
		{
			chasePlayer = true;
			speedMod = 1f;
			thisAnimator.SetBool(AnimationShield, value: false);
			if (leftHandRenderer)
			{
				leftHandRenderer.enabled = true;
			}
			allowStopForAttack = true;
		}
		else if (state == State.Moving)
		{
			chasePlayer = true;
			speedMod = 1f;
			thisAnimator.SetBool(AnimationShield, value: false);
			if (leftHandRenderer)
			{
				leftHandRenderer.enabled = true;
			}
			allowStopForAttack = true;
		}
		SyncSubState();
	}

	public void SyncSubState()
	{
		// Only single player or host sends; bit 0 of the single byte means Shielding, and the
		// packet is reliable to all other peers.
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			byte[] packet = new byte[1];
			if (currentState == State.Shielding)
			{
				packet[0] |= 1;
			}
			CharacterManager.SendEnemyPacket(reliable: true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemySubStateSync, packet);
		}
	}

	public override void ClientSyncSubState(byte[] data)
	{
		// The shield animator bool is set on every shielding packet, but the sounds and hand
		// hiding run only when clientShielding was false.
		if ((data[0] & 1) == 1)
		{
			if (!clientShielding)
			{
				PlayAttackSound(5);
				JALVIRIOSoundManager.PlayOneShot("InterceptorDeployShield", base.transform.localPosition, JALVIRIOSoundManager.SoundType.Effect);
				if (leftHandRenderer)
				{
					leftHandRenderer.enabled = false;
				}
			}
			thisAnimator.SetBool(AnimationShield, value: true);
			clientShielding = true;
		}
		else
		{
			thisAnimator.SetBool(AnimationShield, value: false);
			if (leftHandRenderer)
			{
				leftHandRenderer.enabled = true;
			}
			clientShielding = false;
		}
	}

	public override void RotateWhileStoppedUpdate()
	{
		// Rotation runs whenever shielding, or when stopped with a target and not stunned, lunging
		// or handling a weapon.
		if (currentState == State.Shielding || (!stunned && stopped && !IsLunging && hasTarget && !pickingUpWeapon && !mustPickUpStartingWeapon))
		{
			Vector3 targetPosition;
			targetPosition = (hasTarget ? target.GetTargetPosition() : default(Vector3));
			Vector3 lookTo = targetPosition;
			Vector3 lookFrom = base.transform.localPosition;
			// While shielding the direction runs from the protected caster to this enemy, so the
			// enemy turns to face away from the caster.
			if (currentState == State.Shielding)
			{
				lookTo = base.transform.localPosition;
				lookFrom = protectInfo.transform.localPosition;
			}
			// The direction is flattened to the XZ plane and normalised by hand; a zero-length
			// direction skips rotation.
			dirToTarget.x = lookTo.x - lookFrom.x;
			dirToTarget.y = 0f;
			dirToTarget.z = lookTo.z - lookFrom.z;
			if (dirToTarget.x != 0f || dirToTarget.z != 0f)
			{
				float inverseLength = 1f / Mathf.Sqrt(dirToTarget.x * dirToTarget.x + dirToTarget.z * dirToTarget.z);
				dirToTarget.x *= inverseLength;
				dirToTarget.z *= inverseLength;
				Quaternion localRotation = base.transform.localRotation;
				Quaternion to = Quaternion.LookRotation(dirToTarget, PrideTor.Vector3Up);
				if (stopped)
				{
					float dot = Quaternion.Dot(localRotation, to);
					// Quaternions with dot near +1 or -1 describe almost the same rotation, so no
					// turn is applied when within that band.
					if (dot < 0.9998f && dot > -0.9998f)
					{
						// Turn step in degrees is deltaTime × agent rotationSpeed × stationary
						// multiplier × attack ratio × stunnedSpeed.
						Quaternion turnedRotation = Quaternion.RotateTowards(localRotation, to, Time.deltaTime * navMeshAgent.rotationSpeed * stationaryRotationSpeedMultiplier * (isAttacking ? rotationRatioWhileAttacking : 1f) * 1f * stunnedSpeed);
						base.transform.localRotation = turnedRotation;
					}
				}
				else
				{
					Quaternion turnedRotation = Quaternion.RotateTowards(localRotation, to, Time.deltaTime * navMeshAgent.rotationSpeed * stationaryRotationSpeedMultiplier * (isAttacking ? rotationRatioWhileAttacking : 1f) * 1f * stunnedSpeed);
					// While moving, the navmesh agent's transform is rotated instead of this
					// transform.
					navMeshAgentTransform.localRotation = turnedRotation;
				}
			}
		}
	}

	protected override void SetMovementAnimation()
	{
		if (!hasAnimator)
		{
			return;
		}
		if (1f != thisAnimator.speed)
		{
			thisAnimator.speed = 1f;
		}
		Vector3 velocity = Velocity;
		float sqrMagnitude = velocity.sqrMagnitude;
		// Speeds below 0.1 units/s snap the velocity parameter to 0; faster speeds are smoothed
		// toward speed × MaxSpeedRCP at a rate of 10 per second.
		if (sqrMagnitude < 0.01f)
		{
			if (thisAnimator.isInitialized)
			{
				animatorVelocity = 0f;
				thisAnimator.SetFloat(Enemy.AnimationVelocity, animatorVelocity);
			}
		}
		else
		{
			currentAnimationVelocity = Mathf.Lerp(currentAnimationVelocity, Mathf.Sqrt(sqrMagnitude) * MaxSpeedRCP, 10f * Time.deltaTime);
			if (thisAnimator.isInitialized)
			{
				animatorVelocity = currentAnimationVelocity;
				thisAnimator.SetFloat(Enemy.AnimationVelocity, animatorVelocity);
			}
		}
		if (currentState == State.Shielding)
		{
			// While shielding, the movement direction in local space drives SpeedX and SpeedZ for
			// the shield movement blend.
			velocity = base.transform.InverseTransformDirection(velocity.normalized);
			thisAnimator.SetFloat("SpeedX", velocity.x);
			thisAnimator.SetFloat("SpeedZ", velocity.z);
		}
	}

	protected override void SetImpactAnimation(Vector3 hitDirectionLocal, bool impactHead, bool impactBody)
	{
		// Sideways hit direction is amplified 5× then clamped and negated, so x = 0.1 becomes
		// -0.5; z is clamped to 0..1, keeping only the backward part.
		hitDirectionLocal.x *= 5f;
		hitDirectionLocal.x = 0f - Mathf.Clamp(hitDirectionLocal.x, -1f, 1f);
		hitDirectionLocal.z = Mathf.Clamp(hitDirectionLocal.z, 0f, 1f);
		thisAnimator.SetFloat(AnimationImpactHeadLeftRight, hitDirectionLocal.x);
		thisAnimator.SetFloat(AnimationImpactHeadBack, hitDirectionLocal.z);
		thisAnimator.SetFloat(AnimationImpactBodyLeftRight, hitDirectionLocal.x);
		thisAnimator.SetFloat(AnimationImpactBodyBack, hitDirectionLocal.z);
		if (impactHead)
		{
			// Head hits fully weight the head layer and add a quarter-weight body layer.
			SetAnimatorLayerWeight(AnimationLayerImpactHead, 1f);
			SetAnimatorLayerWeight(AnimationLayerImpactBody, 0.25f);
		}
		else if (impactBody)
		{
			SetAnimatorLayerWeight(AnimationLayerImpactBody, 1f);
		}
	}

	protected override void ReduceImpactAnimationLayerWeight(float newWeight)
	{
		// Using Mathf.Min means these calls only lower layer weights, never raise them.
		SetAnimatorLayerWeight(AnimationLayerImpactHead, Mathf.Min(thisAnimator.GetLayerWeight(AnimationLayerImpactHead), newWeight));
		SetAnimatorLayerWeight(AnimationLayerImpactBody, Mathf.Min(thisAnimator.GetLayerWeight(AnimationLayerImpactBody), newWeight));
	}

	protected override bool IsAnimatorImpactLayerNotReadyToReduce()
	{
		return false;
	}

	public override void ClientPlaySound(byte[] data, int dataLength)
	{
		// Only the punch sound index is handled; any other index is ignored.
		if (data[0] == SoundIndex_SoundInterceptorMeleePunch)
		{
			JALVIRIOSoundManager.PlayOneShot("InterceptorMeleePunch", base.transform.localPosition, JALVIRIOSoundManager.SoundType.Effect);
		}
	}

	protected override IEnumerator DoAttack(bool lunge)
	{
		isAttacking = true;
		lastAttackTime = Time.time;
		waitingForAttackDamage = true;
		// The lunge argument is replaced by a coin flip: false plays the punch with
		// punchVoxelWeapons, true plays the bite with rightHandVoxelWeapons, both delivered
		// through leftHandPunchWeapon with different hit sounds.
		lunge = UnityEngine.Random.value < 0.5f;
		leftHandPunchWeapon.isAttacking = true;
		float attackDamage = leftHandPunchWeapon.damageAmountForEnemies;
		// Damage is fixed at attack start from the weapon's enemy damage times the attack
		// multiplier.
		attackDamage *= attackDamageMultiplier;
		if (!lunge)
		{
			leftHandPunchWeapon.customHitSound = "InterceptorPunchHit";
			PlayAttackSound(3, sync: true);
			JALVIRIOSoundManager.PlayOneShot("InterceptorMeleePunch", base.transform.localPosition, JALVIRIOSoundManager.SoundType.Effect);
			SyncSound(SoundIndex_SoundInterceptorMeleePunch);
			SetAnimationTrigger(AnimationMelee, true);
			leftHandPunchWeapon.voxelWeapons = punchVoxelWeapons;
		}
		else
		{
			leftHandPunchWeapon.customHitSound = "InterceptorBiteHit";
			PlayAttackSound(4, sync: true);
			JALVIRIOSoundManager.PlayOneShot("InterceptorMeleePunch", base.transform.localPosition, JALVIRIOSoundManager.SoundType.Effect);
			SyncSound(SoundIndex_SoundInterceptorMeleePunch);
			SetAnimationTrigger(AnimationBite, true);
			leftHandPunchWeapon.voxelWeapons = rightHandVoxelWeapons;
		}
		float extraAttackRange2 = 0f;
		// An attack is aborted on returning to locomotion only after the animator has left
		// locomotion once, so frames before the attack animation starts do not cancel it.
		bool transitionedFromLocomotion = false;
		float t = MaxAttackDamageWaitTime;
		// First phase waits up to MaxAttackDamageWaitTime for waitingForAttackDamage to be cleared
		// elsewhere; the timer pauses while entangled.
		while (isAttacking && !isDead && waitingForAttackDamage && t > 0f)
		{
			yield return null;
			if (!isEntangled)
			{
				t -= Time.deltaTime * 1f;
			}
			if (isDead)
			{
				break;
			}
			if (hasAnimator)
			{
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
		}
		if (t <= 0f && isAttacking)
		{
			StopAttacking();
		}
		waitingForAttackDamage = false;
		// Damage is applied only on the host, and only if the enemy is still attacking, has a
		// target and is neither dying nor knocked down.
		if (NetworkManager.IsSinglePlayerOrHost && target != null && !IsDeadOrWillDie() && isAttacking && !IsKnockedDown)
		{
			float attackDistance = target.GetTargetAttackDistance() + (weapon ? weapon.extraWeaponRangeForEnemies : 0f) + extraAttackRange + extraAttackRange2;
			byte checkMask = byte.MaxValue;
			EnemyAttackPlayer(attackDamage, attackDistance, target != null && target.IsAPlayer(), byte.MaxValue);
			if (NetworkManager.IsMultiplayer && target != null && target.IsAPlayer())
			{
				// Layout: bytes 0–3 float damage, 4–7 float distance (BitConverter byte order),
				// byte 8 check mask; sent only for player targets in multiplayer.
				byte[] packet = new byte[9];
				System.Array.Copy(System.BitConverter.GetBytes(attackDamage), 0, packet, 0, 4);
				System.Array.Copy(System.BitConverter.GetBytes(attackDistance), 0, packet, 4, 4);
				packet[8] = checkMask;
				CharacterManager.SendEnemyPacket(reliable: true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyAttackPlayer, packet);
			}
		}
		// Second phase gives the animation up to 2 seconds to return to locomotion before the
		// attack is forced to stop.
		t = 2f;
		while (isAttacking && !isDead && !IsKnockedDown && t > 0f)
		{
			yield return null;
			if (!isEntangled)
			{
				t -= Time.deltaTime * 1f;
			}
			if (isDead)
			{
				break;
			}
			if (hasAnimator && IsInLocomotion())
			{
				StopAttacking();
			}
		}
		if (isAttacking && t <= 0f)
		{
			StopAttacking();
		}
	}

	protected override void SubclassKillVoxelElements()
	{
		base.SubclassKillVoxelElements();
		int numShieldElements = shieldElements.Length;
		for (int i = 0; i < numShieldElements; i++)
		{
			// Null entries are skipped; each shield element is unparented keeping its world
			// position, then exploded from its own position.
			if (shieldElements[i])
			{
				shieldElements[i].transform.SetParent(null, worldPositionStays: true);
				shieldElements[i].ExplodeDelayed(0f, 5f, 40f, shieldElements[i].transform.position);
			}
		}
	}
}
