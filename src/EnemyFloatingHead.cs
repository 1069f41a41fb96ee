/*
 * Drives a hovering enemy that floats at a drifting height above its navigation agent, wanders or
 * closes on its target, and periodically charges at a predicted target position. Each frame
 * SubclassUpdate calls ChargeUpdate. ChargeUpdate starts a charge through AttemptChargeAtPoint,
 * runs a prepare phase that glows and turns the head, then flies by forcing the agent's velocity
 * while lerping the height, and finishes in EndCharge. The charging flag is shared by update, late
 * update and rotation code; the host sends its changes and the prepare direction to clients, which
 * replay the prepare visuals locally. Late update places the visible transform over the agent plus
 * a height chosen by SetNewTargetHeight. A coroutine runs blood drips, and portal spawns swap
 * materials and charge straight ahead.
 */
using FMODUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using System;

using Random = UnityEngine.Random;

using FMOD.Studio;
using FMOD.Studio.Unity;


public class EnemyFloatingHead : EnemyBeneathMelee
{
	// Time scales of the Enemy update code, all 1 (as the literal 1f in Enemy.Update.cs).
	private const float TimeMultiplier = 1f, ImpactMultiplier = 1f, TimeMultiplierGroundedLinear = 1f, TimeMultiplierMovingAngular = 1f;
	/// <summary>
	/// When true, ChargeUpdate never enters the airborne flight branch once the prepare phase has
	/// ended.
	/// </summary>
	public bool movesOnGround;

	/// <summary>
	/// Target position plus one second of its horizontal velocity, checked for walkability in
	/// AttemptChargeAtPoint.
	/// </summary>
	protected Vector3 targetEstimate;
	/// <summary>
	/// Most recent estimate that passed IsPointWalkable; it keeps its old value when neither
	/// estimate is walkable. The charge aims here, and it becomes the nav destination when flight
	/// starts.
	/// </summary>
	protected Vector3 lastValidTargetEstimate;
	/// <summary>
	/// Seconds spent preparing, counted from 0; reaching prepareTime hands over to flight.
	/// </summary>
	protected float timePreparing;
	/// <summary>
	/// Normalized flight progress from 0 to 1, advanced by chargeTSpeed per second; at 1 the charge
	/// ends.
	/// </summary>
	protected float timeCharging;
	/// <summary>
	/// True from the start of the prepare phase until flight ends, so it covers both phases.
	/// </summary>
	protected bool charging;
	/// <summary>
	/// Unit vector, first the aim from the body, then overwritten with the agent-level direction
	/// used as forced velocity.
	/// </summary>
	protected Vector3 chargeDirection;
	/// <summary>
	/// Body height above the agent when the charge starts; timeCharging lerps from this to
	/// endChargeYOffset.
	/// </summary>
	protected float startChargeYOffset;
	protected float endChargeYOffset;
	protected Quaternion startChargeRotation;
	/// <summary>
	/// Facing along the aim direction, approached gradually while preparing and applied outright
	/// each flight frame.
	/// </summary>
	protected Quaternion chargeRotation;
	/// <summary>
	/// Set on clients by a non-empty prepare packet and cleared by an empty one; while set, late
	/// update runs ClientChargePrepareUpdate.
	/// </summary>
	private bool clientDoChargePrepare;

	[Header("CHARGE")]
	public float chargeDistance = 10f;
	/// <summary>
	/// Flight progress rises at chargeSpeed divided by the aim distance, so an 8 unit aim at speed
	/// 2 gives 0.25 per second and a 4 second flight.
	/// </summary>
	public float chargeSpeed = 2f;
	/// <summary>
	/// Horizontal agent speed chosen so the agent covers its own distance in the same time the body
	/// covers the aim distance.
	/// </summary>
	protected float chargeSpeedXZ = 2f;
	/// <summary>
	/// Minimum seconds between charges; the timer in lastChargeTimeComplete is refreshed every
	/// charging frame, so the wait counts from the charge's end.
	/// </summary>
	public float chargeFrequency = 8f;
	public bool stopOnHit = true;
	/// <summary>
	/// Length of the prepare phase in seconds; an attack sound plays 0.95 seconds before it ends.
	/// </summary>
	public float prepareTime = 1;
	/// <summary>
	/// The -100 start lets the first charge happen at once; StartCombat resets it to now, except
	/// for portal spawns.
	/// </summary>
	protected float lastChargeTimeComplete = -100f;
	protected float chargeTSpeed = 1f;
	/// <summary>
	/// A hit needs the body within this 3D distance of the target point during flight.
	/// </summary>
	public float chargeHitDistance = 1f;
	public float chargeHitDamage = 2f;

	[Header("FLOATING HEAD")]
	public GameObject headVoxelElementOb;
	/// <summary>
	/// SubclassUpdate kills the enemy once this element has fewer than 30 active blocks.
	/// </summary>
	private VoxelElement headVoxelElement;

	public ParticleSystem[] livingParticles;
	public ParticleSystem[] chargeParticles;

	/// <summary>
	/// Progress from 0 to 1 along floatingHeightCurve between startFloatingHeight and
	/// targetFloatingHeight.
	/// </summary>
	private float floatingHeightT = 0f;
	public AnimationCurve floatingHeightCurve;
	private const float FloatingHeightChangeSpeed = 0.4f; // amount of distance/second to travel between heights
	/// <summary>
	/// Rate for floatingHeightT, derived in SetNewTargetHeight so the height moves at
	/// FloatingHeightChangeSpeed.
	/// </summary>
	private float floatingHeightSpeed = 1f;
	private float targetFloatingHeight = 2f;
	private float startFloatingHeight = 2f;
	public float minFloatingHeight = 1f;

	public Material emissiveMaterial;
	public Renderer[] emissiveRenderers;
	/// <summary>
	/// Per-enemy copy of emissiveMaterial, so changing its emission gain leaves other instances
	/// alone; cleanup destroys it.
	/// </summary>
	protected Material emissiveMaterialInstance;
	protected int shaderEmission;

	public ParticleSystem bloodSpillParticles;
	public BloodCollision bloodSpillParticlesCollision;
	public GameObject livingSound;

	/// <summary>
	/// Countdown that calls StopAttacking when it crosses zero; set to 0.5 when a charge ends, and
	/// any value at or below zero means idle.
	/// </summary>
	private float stopAttackingTime = -1f;
	/// <summary>
	/// -1 means normal behaviour; portal spawns set 2, and ChargeUpdate counts it down once per
	/// frame with a target and fires the charge at 0.
	/// </summary>
	private int chargeImmediately = -1;

	/// <summary>
	/// Head snap rotation from the last impact; DoLateUpdate blends it in by impactAnimationAmount.
	/// </summary>
	private Quaternion impactRotation = Quaternion.identity;
	private float impactAnimationAmount = 0f;
	/// <summary>
	/// Rest rotation of the head, turned 180 degrees around Y; impact snaps are applied on top of
	/// it.
	/// </summary>
	private Quaternion defaultHeadRotation = Quaternion.Euler(0f, 180f, 0f);
	private static Quaternion SnapLeftTurn = Quaternion.Euler(0f, -45f, 0f);
	private static Quaternion SnapBack = Quaternion.Euler(30f, 0f, 0f);
	private static Quaternion SnapLeftTilt = Quaternion.Euler(0f, 0f, -25f);
	/// <summary>
	/// Shared countdown, used first for the wait before a drip and then for the drip's length.
	/// </summary>
	private float bloodSpillTime;
	private const float BloodSpillTimeMin = 5f;
	private const float BloodSpillTimeMax = 20f;
	/// <summary>
	/// Same index as BloodSpillSounds, so one random pick chooses both the drip sound and how long
	/// the drip lasts.
	/// </summary>
	private static float[] BloodSpillActiveTimes = new float[] { 1f, 1.5f, 3.2f };
	private static string[] BloodSpillSounds = new string[] { /*ONESHOT*/"FloatingHeadDripShort", /*ONESHOT*/"FloatingHeadDripMedium", /*ONESHOT*/"FloatingHeadDripLong" };

	private const string SoundChargeStart = "FloatingHeadChargeStart"; // looping charge 1s
	private const string SoundCharge = "FloatingHeadCharge"; // looping charge
	private const string SoundChargeEnd = "FloatingHeadChargeEnd"; // explosion
	private const string SoundHit = "FloatingHeadHit";

	private JALVIRIOSoundSourceOneShot chargeSound1; // sound that goes away when charge ends
	private JALVIRIOSoundSource chargeSound2; // looping sound

	public override bool navAgentActivated
	{
		get { return _navAgentActivated; }
		set { _navAgentActivated = value; }
	}

	/// <summary>
	/// Entry i of each particle material array is assigned to portalModParticles[i] by
	/// ChangeToFromPortalMaterials.
	/// </summary>
	public Material[] nonPortalParticleMats;
	public Material[] portalParticleMats;
	public ParticleSystem[] portalModParticles;
	public Material nonPortalEyeMat;
	public Material portalEyeMat;
	public Renderer[] eyes;
	/// <summary>
	/// Set after a portal-spawn charge so the next ChargeUpdate jumps the prepare phase to its end
	/// and sends no prepare packet; cleared when flight starts.
	/// </summary>
	private bool skipChargePrepare = false;
	/// <summary>
	/// Local position recorded when a portal spawn initializes, restored when combat starts.
	/// </summary>
	private Vector3 specialStartPosition;
	/// <summary>
	/// Gives this enemy its own emissive material on the first two emissive renderers, enables
	/// emission on every charge particle system, and deactivates the first charge system's object
	/// until StartChargePrepare reactivates it. The first blood drip waits 5 to 20 seconds. Portal
	/// spawns record their position and set the two-frame charge countdown.
	/// </summary>
	protected override void SubclassEnemyInit()
	{
		shaderEmission = Shader.PropertyToID("_EmissionGain");
		emissiveMaterialInstance = new Material(emissiveMaterial);
		emissiveRenderers[0].sharedMaterial = emissiveMaterialInstance;
		emissiveRenderers[1].sharedMaterial = emissiveMaterialInstance;

		headVoxelElement = headVoxelElementOb.GetComponent<VoxelElement>();

		for (int i = 0; i < chargeParticles.Length; ++i)
		{
			if (chargeParticles[i])
			{
				ParticleSystem.EmissionModule em = chargeParticles[i].emission;
				em.enabled = true;
			}
		}
		chargeParticles[0].gameObject.SetActive(false);

		bloodSpillTime = Random.Range(BloodSpillTimeMin, BloodSpillTimeMax);
		StartCoroutine(BloodSpillRoutine());

		isHuman = false;
		applyAppearance = false;

		stopMovingToTargetOnceClose = false;

		canMove = true;
		deployed = false;
		startsDeployed = false;
		allowMovement = true;
		chasePlayer = false;

		alwaysExplodeOnDeath = true;

		if (leftHandPunchWeapon)
		{
			leftHandPunchWeapon.characterHolding = this;
			leftHandPunchWeapon.held = true;
			leftHandPunchWeapon.hasBeenHeld = true;
		}
		if (Enemy.SpawnStartTarget != null)
		{
			attackImmediately = Enemy.SpawnStartTarget;
		}

		if (Enemy.PortalSpawn)
		{
			specialStartPosition = transform.localPosition;
			chargeImmediately = 2;
		}
		if (SuperhotMaterials.DoSuperhot)
		{
			for (int i = 0, c = bodyRenderers.Length; i < c; ++i)
			{
				if (bodyRenderers[i]) bodyRenderers[i].sharedMaterial = EntityManager.Instance.superhotBody;
			}
		}
	}

	/// <summary>
	/// Probes straight down with ray lengths 2.5, 5, up to 47.5 and snaps the agent 0.025 above the
	/// first hit, teleporting the avoidance controller to match. For ground 7 units below, the 2.5
	/// and 5 rays miss and the 7.5 ray hits. With no hit the position is left alone.
	/// </summary>
	protected override void SubclassEnemyLateInit()
	{
		Vector3 localPos = navMeshAgentTransform.localPosition;
		for (float i = 2.5f; i < 50f; i += 2.5f)
		{
			if (Physics.Raycast(localPos, Vector3Down, out RaycastHit hitInfo, i, 1 << LayerManager.DefaultLayer | 1 << LayerManager.EnvironmentOnlyLayer | 1 << LayerManager.StaticDefaultLayer))
			{
				localPos.y = hitInfo.point.y + 0.025f;
				navMeshAgentTransform.localPosition = localPos;
				rvoController.Teleport(localPos);
				return;
			}
		}
	}

	protected override void SubclassEnemyCleanup()
	{
		if (emissiveMaterialInstance) DestroyImmediate(emissiveMaterialInstance);
	}

	/// <summary>
	/// Passes damage through unchanged; the charging and idle scaling happens in
	/// SubClassModifyDamage.
	/// </summary>
	protected override float SubclassDamageResponse(float amount, Vector3 hitPoint, Vector3 hitDirectionLocal, Vector3 force)
	{
		return amount;
	}

	protected override IEnumerator Start()
	{
		// Portal spawns begin the material swap before the base start routine runs.
		if (chargeImmediately > 0)
			StartCoroutine(ChangeToFromPortalMaterials());
		return base.Start();
	}

	/// <summary>
	/// Runs only on entering combat. Setting lastChargeTimeComplete to now makes a fresh fight wait
	/// chargeFrequency before the first charge. Only the host enables the agent and avoidance. A
	/// portal spawn returns to its recorded position and heads 12 units ahead at agent level, with
	/// the target float height set to the current vertical gap so it keeps altitude; a negative gap
	/// falls into SetNewTargetHeight's random branch.
	/// </summary>
	public override void StartCombat(float transitionTime = 0.3f, bool sync = true, float alertRange = 15)
	{
		if (!inCombat)
		{
			lastChargeTimeComplete = Time.time;

			if (!hasPlayedDetectionSound && hasTarget && !target.Equals(null) && target.IsAPlayer() && !isDead)
				PlayDetectionSound();
			inCombat = true;

			if (hasPlayedIdleSound)
			{
				loopSoundTypeParameterValues[3] = 1f; //Play Fast in Combat

				if (idleSound)
				{
					idleSound.FMODSetParameter(parameterLoopInCombatId, loopSoundTypeParameterValues[3]);
				}
			}

			if (NetworkManager.IsSinglePlayerOrHost)
			{
				if (rvoController)
					rvoController.enabled = true;
				if (navMeshAgent)
					navMeshAgent.enabled = true;
				navAgentActivated = true;
			}
			if (chargeImmediately > 0 && navMeshAgentTransform != null)
			{
				lastChargeTimeComplete = -100;
				transform.localPosition = specialStartPosition;
				Vector3 start = xform.localPosition + xform.forward * 12;
				SetNewTargetHeight(start.y - navMeshAgentTransform.localPosition.y);
				start.y = navMeshAgentTransform.localPosition.y;
				SetDestination(start);
			}
			if (sync) SyncEnemyState();
			if (GameManager.IsBeneath && alertRange > 2)
			{
				AlertEnemiesInRange(alertRange);
			}
		}
	}
	/// <summary>
	/// Clears inCombat on every peer; only the host disables navigation and syncs the state.
	/// </summary>
	public override void StopCombat(float transitionTime = 0.3f)
	{
		inCombat = false;

		if (NetworkManager.IsSinglePlayerOrHost)
		{
			if (navMeshAgent) navMeshAgent.enabled = false;
			if (rvoController)
				rvoController.enabled = false;
			navAgentActivated = false;

			SyncEnemyState();
		}
	}

	/// <summary>
	/// Empty override, so no movement animation is driven for this enemy.
	/// </summary>
	protected override void SetMovementAnimation()
	{
	}

	protected override void SubClassLODChanged()
	{
		// Drip collision sounds use the same LOD threshold, under 4, that BloodSpillRoutine needs
		// to count down.
		bloodSpillParticlesCollision.playSound = lodDistance < 4;
	}
	/// <summary>
	/// Ignored while stunned; on the host a damaging hit starts combat. InverseTransformPoint gives
	/// the hit source's local position, which is normalized into a direction, scaled by the amount
	/// and faded out by EndImpactAnimation.
	/// </summary>
	public override void AnimateImpact(bool impactHead, bool impactBody, float impactAnimationAmount, Vector3 hitFromPoint, float damage = 0f, int impactMeta = 0)
	{
		if (stunned) return;
		if (NetworkManager.IsSinglePlayerOrHost && !inCombat && damage > 0)
		{
			StartCombat();
		}
		impactAnimating = true;

		Vector3 hitDirectionLocal = transform.InverseTransformPoint(hitFromPoint);
		hitDirectionLocal.Normalize();
		SetImpactAnimation(hitDirectionLocal * impactAnimationAmount, impactHead, impactBody);

		StartCoroutine(EndImpactAnimation());
	}

	/// <summary>
	/// The x and y components and their product are each scaled by 5 and clamped to 0..1, so only
	/// positive components turn the head. For direction (0.3, 0.1) the product is 0.03, giving
	/// 0.15, x becomes 1 and y 0.5: yaw -45, pitch 15 and roll -3.75 degrees.
	/// </summary>
	protected override void SetImpactAnimation(Vector3 hitDirectionLocal, bool impactHead, bool impactBody)
	{
		float diag = hitDirectionLocal.x * hitDirectionLocal.y;
		diag = Mathf.Clamp01(diag * 5f);
		hitDirectionLocal.x = Mathf.Clamp01(hitDirectionLocal.x * 5f);
		hitDirectionLocal.y = Mathf.Clamp01(hitDirectionLocal.y * 5f);

		impactRotation = Quaternion.Euler(0f, -45f * hitDirectionLocal.x, 0f) * Quaternion.Euler(30f * hitDirectionLocal.y, 0f, 0f) * Quaternion.Euler(0f, 0f, -25f * diag);
		impactAnimationAmount = 1f;
	}

	/// <summary>
	/// Stores the weight as the head blend amount used in DoLateUpdate, not as an animator layer
	/// weight.
	/// </summary>
	protected override void ReduceImpactAnimationLayerWeight(float newWeight)
	{
		impactAnimationAmount = newWeight;
	}

	protected override bool IsAnimatorImpactLayerNotReadyToReduce()
	{
		return thisAnimator.GetCurrentAnimatorStateInfo(AnimationLayerImpact).normalizedTime < .99f;
	}
	/// <summary>
	/// Each call bumps impactAnimationCount; an older coroutine sees a larger count and exits, so
	/// only the newest fade runs. The weight drops 4 per second times stunnedSpeed, about 0.25
	/// seconds at speed 1, and only an uninterrupted fade clears impactAnimating.
	/// </summary>
	protected override IEnumerator EndImpactAnimation()
	{
		impactAnimationCount++;
		int iac = impactAnimationCount;
		yield return null;

		float t = 1f;
		while (t >= 0f)
		{
			if (t < 0f)
				t = 0f;
			ReduceImpactAnimationLayerWeight(t);
			t -= Time.deltaTime * 4f * ImpactMultiplier * stunnedSpeed;
			yield return null;
			if (iac < impactAnimationCount)
				yield break;
		}

		ReduceImpactAnimationLayerWeight(0f);
		impactAnimating = false;
	}

	/// <summary>
	/// ChargeUpdate runs first, and its result decides between wandering and approaching. Wandering
	/// picks a point within 10 units on X and Z and 1 on Y; approaching picks one within 4 units of
	/// the target on X and Z. A new point is picked only when the agent has no path or is within
	/// 0.5 of its end.
	/// </summary>
	protected override bool SubclassUpdate()
	{
		bool lastCharge = charging;
		bool allowRandomMoving = ChargeUpdate();

		if (stopAttackingTime > 0)
		{
			stopAttackingTime -= Time.deltaTime;
			if (stopAttackingTime <= 0)
			{
				StopAttacking();
			}
		}

		if (headVoxelElement.numActiveBlocks < 30)
		{
			// Lethal damage once the head has lost too many blocks.
			Damage(10000, PrideTor.Vector3Zero, PrideTor.Vector3Zero, PrideTor.Vector3Zero, null, false, false, false);
		}

		if (!charging)
		{
			if (!navMeshAgent.hasPath || navMeshAgent.remainingDistance < .5f)
			{
				if (allowRandomMoving)
				{
					Vector3 pos = transform.localPosition;
					pos.x += Random.Range(-10f, 10f);
					pos.y += Random.Range(-1f, 1f);
					pos.z += Random.Range(-10f, 10f);
					SetDestination(pos);
				}
				else
				{
					if (GetTarget() != null)
					{
						Vector3 us = GetTarget().GetTargetPosition();
						us.x += Random.Range(-4f, 4f);
						us.z += Random.Range(-4f, 4f);
						SetDestination(us);
					}
				}
			}
		}
		// Sends the one-byte charging flag to clients only on frames where it changed.
		if (lastCharge != charging) SyncSubState();
		return false;
	}

	public override void DoLateUpdateMultiplayerClient()
	{
		base.DoLateUpdateMultiplayerClient();
		if (clientDoChargePrepare) ClientChargePrepareUpdate();
	}

	/// <summary>
	/// Runs only when the agent moved more than 0.01 on X or Z. If ground snapping is on and the
	/// enemy is visible, a ray from 0.75 above, 2.5 long, rests the base on the ground. The float
	/// height then advances along the curve, a new target height is picked once it arrives, and the
	/// result is written to the visible transform.
	/// </summary>
	public override void DoLateUpdatePreCombat()
	{
		Vector3 localPos = navMeshAgentTransform.localPosition;

		if (Mathf.Abs(previousPosition.x - localPos.x) > 0.01f ||
			Mathf.Abs(previousPosition.z - localPos.z) > 0.01f)
		{
			if (snapToGround && lodIsVisible)
			{
				localPos.y += 0.75f;
				if (Physics.Raycast(localPos, Vector3Down, out RaycastHit hitInfo, 2.5f, 1 << LayerManager.DefaultLayer | 1 << LayerManager.EnvironmentOnlyLayer))
				{
					localPos.y = hitInfo.point.y + 0.025f;
				}
			}
			previousPosition.x = localPos.x;
			previousPosition.y = localPos.y;
			previousPosition.z = localPos.z;

			floatingHeightT = Mathf.Clamp01(floatingHeightT + floatingHeightSpeed * Time.deltaTime * TimeMultiplierGroundedLinear);
			float newHeightT = Mathf.Lerp(startFloatingHeight, targetFloatingHeight, floatingHeightCurve.Evaluate(floatingHeightT));
			if (floatingHeightT >= 1f || newHeightT == targetFloatingHeight)
				SetNewTargetHeight();
			localPos.y += newHeightT;

			xform.localPosition = localPos;
		}
	}

	public override void DoLateUpdate()
	{
		// hitForce must be zeroed each frame because hits only ever add to it.
		hitForce.x = 0;// accumulates per update, never removes, so you must reset it if you want to use it.
		hitForce.y = 0;// accumulates per update, never removes, so you must reset it if you want to use it.
		hitForce.z = 0;// accumulates per update, never removes, so you must reset it if you want to use it.

		// With the agent active, the visible transform follows it. Otherwise the agent is
		// teleported to the visible transform, so the avoidance controller tracks whatever moved
		// the body.
		if (navMeshAgent.enabled && !wasOnOffMeshLink)
		{
			Vector3 localPos = navMeshAgentTransform.localPosition;
			if (Mathf.Abs(previousPosition.x - localPos.x) > 0.01f ||
				Mathf.Abs(previousPosition.z - localPos.z) > 0.01f ||
				Mathf.Abs(previousPosition.y - localPos.y) > 0.01f)
			{
				previousPosition.x = localPos.x;
				previousPosition.y = localPos.y;
				previousPosition.z = localPos.z;

				// While charging, ChargeUpdate sets the body position itself, so the floating
				// height is not applied here.
				if (!charging)
				{
					floatingHeightT = Mathf.Clamp01(floatingHeightT + floatingHeightSpeed * Time.deltaTime * TimeMultiplierGroundedLinear);
					float newHeightT = Mathf.Lerp(startFloatingHeight, targetFloatingHeight, floatingHeightCurve.Evaluate(floatingHeightT));
					if (floatingHeightT >= 1f || newHeightT == targetFloatingHeight)
						SetNewTargetHeight();
					localPos.y += newHeightT;
					xform.localPosition = localPos;
				}
			}

			// Copies the agent's rotation only when not charging and either moving or without a
			// target; a stopped enemy with a target is turned by RotateWhileStoppedUpdate.
			if (!charging && (!stopped || target == null))
			{
				Quaternion rot = navMeshAgentTransform.localRotation;
				if (previousRotation.x != rot.x || previousRotation.z != rot.z || previousRotation.y != rot.y || previousRotation.w != rot.w)
				{
					xform.localRotation = rot;
					previousRotation.x = rot.x;
					previousRotation.y = rot.y;
					previousRotation.z = rot.z;
					previousRotation.w = rot.w;
				}
			}
		}
		else
		{
			rvoController.Teleport(xform.localPosition);
			navMeshAgentTransform.localRotation = xform.localRotation;
		}

		if (headTransform)
		{
			// Blends from the rest rotation to the rest rotation with the impact snap applied,
			// weighted by impactAnimationAmount.
			headTransform.localRotation = Quaternion.Slerp(defaultHeadRotation, defaultHeadRotation * impactRotation, impactAnimationAmount);
		}
	}

	/// <summary>
	/// Ends at once; this enemy attacks through the charge instead.
	/// </summary>
	protected override IEnumerator DoAttack(bool lunge)
	{
		yield break;
	}

	/// <summary>
	/// Turns a stopped, non-charging enemy toward its target on the XZ plane, normalizing by hand
	/// and skipping turns of 2 degrees or less.
	/// </summary>
	public override void RotateWhileStoppedUpdate()
	{
		if (stopped && !charging && !IsLunging && target != null && weaponToPickUp == null)
		{
			Vector3 targetPosition = target.GetTargetPosition();
			Vector3 position = transform.localPosition;
			dirToTarget.x = targetPosition.x - position.x;
			dirToTarget.y = 0;
			dirToTarget.z = targetPosition.z - position.z;

			if (dirToTarget.x != 0 || dirToTarget.z != 0)
			{
				float invMag = 1f / Mathf.Sqrt(dirToTarget.x * dirToTarget.x + dirToTarget.z * dirToTarget.z);
				dirToTarget.x *= invMag;
				dirToTarget.z *= invMag;

				Quaternion curRotation = transform.localRotation;
				Quaternion targetRotation = Quaternion.LookRotation(dirToTarget, PrideTor.Vector3Up);

				if (stopped)
				{
					if (Quaternion.Angle(curRotation, targetRotation) > 2)
					{
						Quaternion newTransformRotation = Quaternion.RotateTowards(curRotation, targetRotation, Time.deltaTime * navMeshAgent.rotationSpeed * stationaryRotationSpeedMultiplier * TimeMultiplierMovingAngular * stunnedSpeed);
						transform.localRotation = newTransformRotation;
					}
				}
				else
				{
					Quaternion newRotation = Quaternion.RotateTowards(curRotation, targetRotation, Time.deltaTime * navMeshAgent.rotationSpeed * stationaryRotationSpeedMultiplier * TimeMultiplierMovingAngular * stunnedSpeed);
					navMeshAgentTransform.localRotation = newRotation;
				}
			}
		}
	}

	public override void StopAttacking()
	{
		leftHandPunchWeapon.StopAttacking();
		isAttacking = false;
	}

	/// <summary>
	/// Damage taken is scaled by 2.25 while charging and 0.85 otherwise: a 10-point hit deals 22.5
	/// during a charge and 8.5 at other times.
	/// </summary>
	protected override float SubClassModifyDamage(float damage)
	{
		if (charging)
		{
			damage *= 2.25f;
		}
		else
		{
			damage *= 0.85f;
		}
		return damage;
	}

	/// <summary>
	/// Every element is detached from the living enemy before any explosion is queued. Each then
	/// explodes from a point 2 units opposite the accumulated hit force.
	/// </summary>
	protected override void SubclassKillVoxelElements()
	{
		float time = Time.time;
		int len = voxelElements.Length;
		for (int i = 0; i < len; ++i)
		{
			VoxelElement vox = voxelElements[i];
			if (vox)
			{
				vox.hasAliveEnemy = false;
				vox.IgnoreOthers(2);
				vox.clearTime = time + 15;
			}
		}
		for (int i = 0; i < len; ++i)
		{
			if (voxelElements[i])
			{
				voxelElements[i].ExplodeDelayed(0, 5, 40, voxelElements[i].transform.position - hitForce.normalized * 2, false, false, 0.5f, 0, false, true);
			}
		}
	}

	/// <summary>
	/// Makes the body physical and stops all particle emission, charge sounds and the living sound,
	/// and hides the glow.
	/// </summary>
	protected override void SubclassDoKill()
	{
		base.SubclassDoKill();
		if (thisRigidbody) thisRigidbody.isKinematic = false;
		for (int i = 0; i < livingParticles.Length; ++i)
		{
			if (livingParticles[i])
			{
				ParticleSystem.EmissionModule em = livingParticles[i].emission; em.enabled = false;
			}
		}
		for (int i = 0; i < chargeParticles.Length; ++i)
		{
			if (chargeParticles[i])
			{
				ParticleSystem.EmissionModule em = chargeParticles[i].emission; em.enabled = false;
			}
		}
		ParticleSystem.EmissionModule em_Blood = bloodSpillParticles.emission;
		em_Blood.enabled = false;

		if (chargeSound1 != null && chargeSound1.Exists())
			chargeSound1.Stop(true);
		if (chargeSound2) chargeSound2.Stop(true, true);
		if (livingSound) Destroy(livingSound);
		emissiveRenderers[0].enabled = false;
		emissiveRenderers[1].enabled = false;

	}

	/// <summary>
	/// Alternates a wait of 5 to 20 seconds with a drip. The wait counts down only while
	/// lodDistance is under 4, so far-away heads pause. Drip length is the chosen active time minus
	/// 0.2: 0.8, 1.3 or 3.0 seconds. It stops as soon as the enemy dies or is disabled.
	/// </summary>
	private IEnumerator BloodSpillRoutine()
	{
		ParticleSystem.EmissionModule emission = bloodSpillParticles.emission;
		emission.enabled = false;
		while (enabled && !isDead)
		{
			while (bloodSpillTime > 0)
			{
				if (lodDistance < 4)
				{
					bloodSpillTime -= Time.deltaTime;
				}

				if (isDead || !enabled) yield break;

				yield return null;
			}

			// The integer overload excludes the upper bound, so the index is 0, 1 or 2.
			int randIndex = Random.Range(0, 3);
			emission.enabled = true;
			JALVIRIOSoundManager.PlayOneShot(BloodSpillSounds[randIndex], transform.localPosition, transform, 1f, 1f, 80f, 1f, false, JALVIRIOSoundManager.SoundType.Effect, false);

			bloodSpillTime = BloodSpillActiveTimes[randIndex] - 0.2f;
			while (bloodSpillTime > 0)
			{
				bloodSpillTime -= Time.deltaTime;

				if (isDead || !enabled) yield break;

				yield return null;
			}
			bloodSpillTime = Random.Range(BloodSpillTimeMin, BloodSpillTimeMax);
			emission.enabled = false;
		}
	}

	/// <summary>
	/// Returns whether SubclassUpdate may wander: true with no target or while charging, otherwise
	/// only when the target is close and not in a shop.
	/// </summary>
	public virtual bool ChargeUpdate()
	{
		IEnemyTarget currentTarget = this.Target;
		bool hasTarget = currentTarget != null;
		if (charging || hasTarget)
		{
			Vector3 localPosition = xform.localPosition;
			Vector3 localNavPosition = navMeshAgentTransform.localPosition;

			float distanceToTarget = 0;
			if (hasTarget)
			{
				Vector3 targetPosition = currentTarget.GetTargetPosition();
				float distanceSqr = PrideTor.DistanceXZSqr(targetPosition, localNavPosition);
				// This holds the squared XZ distance, and the return value below compares it to
				// chargeDistance unsquared; with chargeDistance 10 the enemy wanders only within
				// about 3.16 units.
				distanceToTarget = distanceSqr;

				if (chargeImmediately > 0)
				{
					chargeImmediately--;
					// Tries points straight ahead at 10, 8, 6 and 4 units, stopping at the first
					// that starts a charge, and then skips the prepare phase.
					if (chargeImmediately == 0)
					{
						float dist = 10;
						for (int i = 0; i < 4; ++i)
						{
							Vector3 start = localPosition + base.transform.forward * dist;
							AttemptChargeAtPoint(localPosition, PrideTor.Vector3Zero, start, start, new Vector3(0, start.y, 0), localNavPosition, PrideTor.DistanceXZSqr(start, localNavPosition), false);
							dist -= 2;
							if (charging) break;
						}
						skipChargePrepare = true;
						chargeImmediately = -1;
					}
				}
				else if (chargeImmediately < 0 && distanceSqr <= chargeDistance * chargeDistance && Mathf.Abs(targetPosition.y - localNavPosition.y) < chargeDistance * 0.66f)
				{
					AttemptChargeAtPoint(localPosition, currentTarget.GetVelocity(), targetPosition, currentTarget.GetTargetPoint(), currentTarget.GetOffsetTargetPointToTargetPositionOffset(), localNavPosition, distanceToTarget, true);
				}
			}

			if (charging)
			{
				// Refreshed every charging frame, so the cooldown runs from the end of the charge.
				lastChargeTimeComplete = Time.time; // stop spam charge
				if (timePreparing < prepareTime)
				{
					// The sound fires once, on the frame timePreparing crosses prepareTime minus
					// 0.95: after 0.05 seconds when prepareTime is 1.
					bool littlebit = timePreparing < prepareTime - .95f;
					timePreparing += Time.deltaTime * TimeMultiplier;
					if (littlebit && timePreparing >= prepareTime - .95f)
					{
						PlayAttackSound(4, true);
					}
					bool startCharge = false;
					// Clamping to prepareTime ends the prepare branch from the next frame on.
					// Flight starts by resuming movement toward the estimate and making the punch
					// weapon start attacking.
					if (skipChargePrepare || timePreparing > prepareTime)
					{
						timePreparing = prepareTime;
						startCharge = true;
					}
					ChargePrepareUpdate();
					if (startCharge)
					{
						skipChargePrepare = false;
						StartMoving();
						SetDestination(lastValidTargetEstimate);
						navMeshAgent.useForcedVelocity = false;
						rvoController.doAvoidance = true;
						navMeshAgent.forcedVelocity.Set(0, 0, 0);
						EndChargePrepare();

						isAttacking = true;
						lastAttackTime = Time.time;
						leftHandPunchWeapon.StartAttackingEnemy();
					}
				}
				else if (!movesOnGround)
				{
					xform.localRotation = chargeRotation;
					// Body rotation is fixed to the aim while progress advances; past 1 the charge
					// ends and forced velocity is cleared.
					timeCharging += Time.deltaTime * chargeTSpeed * TimeMultiplier;
					bool stopCharge = false;
					if (timeCharging > 1f)
					{
						timeCharging = 1f;
						charging = false;
						stopCharge = true;
						stopAttackingTime = 0.5f;
						navMeshAgent.useForcedVelocity = false;
						rvoController.doAvoidance = true;
						navMeshAgent.forcedVelocity.Set(0, 0, 0);
					}
					else
					{
						navMeshAgent.useForcedVelocity = true;
						ResetImpactForce();
						rvoController.doAvoidance = false;
						navMeshAgent.forcedVelocity = chargeDirection * chargeSpeedXZ;
						Debug.DrawLine(transform.localPosition, transform.localPosition + chargeDirection, Color.cyan, 1);
					}

					// Body height is the agent height plus the lerped offset: start 2, end 0.5 and
					// progress 0.5 give 1.25 above the agent.
					Vector3 lerpPosition = new Vector3(localNavPosition.x, localNavPosition.y + Mathf.Lerp(startChargeYOffset, endChargeYOffset, timeCharging), localNavPosition.z);
					xform.localPosition = lerpPosition;

					// A hit or a lost target ends the flight early, with the same 0.5 second
					// stop-attacking delay.
					if (Target != null && charging && Vector3.Distance(xform.localPosition, Target.GetTargetPoint()) < chargeHitDistance)
					{
						ChargeHitTarget();
						timeCharging = 1f;
						charging = false;
						stopCharge = true;
						stopAttackingTime = 0.5f;
					}
					else if (charging && Target == null)
					{
						timeCharging = 1f;
						charging = false;
						stopCharge = true;
						stopAttackingTime = 0.5f;
					}

					// The agent is turned to the flattened forward direction, so later movement
					// continues from the charge heading.
					if (stopCharge)
					{
						EndCharge();
						navMeshAgent.useForcedVelocity = false;
						Vector3 flatForward = xform.forward;
						flatForward.y = 0;
						navMeshAgentTransform.localRotation = Quaternion.LookRotation(flatForward, PrideTor.Vector3Up);
					}
				}
				return true;
			}
			return hasTarget && distanceToTarget <= chargeDistance && !currentTarget.IsInShop();
		}
		return true;
	}

	/// <summary>
	/// Predicts the target one second ahead horizontally. If that point is not walkable and the
	/// target moves faster than 0.5 on X or Z, it tries half a second. A charge starts only when
	/// none is running, the cooldown has passed, and a ray toward the target point is clear to
	/// within 1 unit of it. During preparation each call recomputes the aim and the speeds.
	/// Example: an 8 unit aim at chargeSpeed 2 gives chargeTSpeed 0.25; an agent distance of 6 then
	/// gives chargeSpeedXZ 1.5, so both finish in 4 seconds.
	/// </summary>
	protected void AttemptChargeAtPoint(Vector3 localPosition, Vector3 targetVelocity, Vector3 targetPosition, Vector3 targetPoint, Vector3 targetOffset, Vector3 navAgentPosition, float distanceToTarget, bool playStartChargeSound)
	{
		Vector3 dirToTarget = targetPoint - localPosition;
		distanceToTarget = dirToTarget.magnitude;
		dirToTarget /= distanceToTarget;

		targetVelocity.y = 0;

		targetEstimate = targetPosition + targetVelocity;

		bool validPoint = ModuleLevelGenerator.IsPointWalkable(targetEstimate);
		if (validPoint)
		{
			lastValidTargetEstimate.Set(targetEstimate.x, targetEstimate.y, targetEstimate.z);
		}
		else if (Mathf.Abs(targetVelocity.x) > 0.5f || Mathf.Abs(targetVelocity.z) > 0.5f)
		{
			targetEstimate = targetPosition + targetVelocity * 0.5f;
			validPoint = ModuleLevelGenerator.IsPointWalkable(targetEstimate);
			if (validPoint)
			{
				lastValidTargetEstimate.Set(targetEstimate.x, targetEstimate.y, targetEstimate.z);
			}
		}
		Debug.DrawLine(localPosition, lastValidTargetEstimate, validPoint ? Color.magenta : Color.yellow, 2f);

		bool lastCharge = charging;
		if (!charging && lastChargeTimeComplete < Time.time - chargeFrequency && !Physics.Raycast(localPosition, dirToTarget, distanceToTarget - 1f, LayerManager.StaticAndDynamicDefaultAndDoorMask))
		{
			charging = true;
			ResetImpactForce();
			timePreparing = 0f;
			timeCharging = 0f;
			startChargeYOffset = localPosition.y - navAgentPosition.y;
			endChargeYOffset = targetOffset.y;
			startChargeRotation = navMeshAgentTransform.localRotation;
			StopMoving(false);
			StartChargePrepare(playStartChargeSound);
		}
		if (timePreparing < prepareTime)
		{
			chargeDirection = lastValidTargetEstimate - localPosition;
			distanceToTarget = chargeDirection.magnitude;
			chargeDirection /= distanceToTarget;
			// The host sends the compressed aim to clients on every prepare call; the call that
			// starts the charge passes true as the first argument, later updates pass false.
			if (!skipChargePrepare && NetworkManager.IsMultiplayerAndHost)
			{
				if (!lastCharge && charging)
					CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_FloatingHeadChargePrepare, BitConverter.GetBytes(JALVIRIOCompression.CompressDirectionVectorToUInt16(chargeDirection)));
				else if (charging)
					CharacterManager.SendEnemyPacket(false, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_FloatingHeadChargePrepare, BitConverter.GetBytes(JALVIRIOCompression.CompressDirectionVectorToUInt16(chargeDirection)));
			}
			chargeRotation = Quaternion.LookRotation(chargeDirection, PrideTor.Vector3Up);
			chargeTSpeed = chargeSpeed / distanceToTarget;

			// Removing the target offset from the destination keeps the agent on its own level
			// while the body's height is lerped separately.
			chargeDirection = lastValidTargetEstimate - targetOffset - navAgentPosition;
			distanceToTarget = chargeDirection.magnitude;
			chargeDirection /= distanceToTarget;
			chargeSpeedXZ = distanceToTarget * chargeTSpeed;
		}
	}

	/// <summary>
	/// Host only. A local player is damaged directly; a remote player gets a 9-byte packet with the
	/// damage float in bytes 0 to 3, the stun of 3 seconds in bytes 4 to 7 and direction 0 in byte
	/// 8.
	/// </summary>
	public virtual void ChargeHitTarget()
	{
		if (NetworkManager.IsSinglePlayerOrHost && target != null && !IsDeadOrWillDie())
		{
			float stun = 3.0f;
			byte directionEnum = 0;
			if (target.IsLocalPlayer())
			{
				EnemyAttackPlayer(chargeHitDamage, stun, target != null && target.IsAPlayer(), directionEnum, null);
			}
			else if (NetworkManager.IsMultiplayerAndHost && target != null && target.IsAPlayer())
			{
				byte[] buffer = new byte[9];
				Array.Copy(BitConverter.GetBytes(chargeHitDamage), 0, buffer, 0, 4);
				Array.Copy(BitConverter.GetBytes(stun), 0, buffer, 4, 4);
				buffer[8] = directionEnum;
				CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Specific, NetworkManager.Instance.GetNetPlayer(target.GetPlayerID()).implementationObject, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyAttackPlayer, buffer);
			}
		}
	}

	public void SyncSubState()
	{
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			byte[] buffer = new byte[1] { 0 };
			if (charging) buffer[0] |= 0x01;
			CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemySubStateSync, buffer);
		}
	}
	/// <summary>
	/// Reads bit 0 of the host's byte as the charging flag and sets netIgnoreRotation to match.
	/// </summary>
	public override void ClientSyncSubState(byte[] data)
	{
		charging = (data[0] & 1) == 1;
		netIgnoreRotation = charging;
	}

	/// <summary>
	/// Turns on the glow, swaps living particles for charge particles, and starts the loop 1 second
	/// after the start sound, or 0.1 seconds when no start sound plays.
	/// </summary>
	public virtual void StartChargePrepare(bool playSound)
	{
		if (isDead) return;

		emissiveRenderers[0].enabled = true;
		emissiveRenderers[1].enabled = true;

		for (int i = 0; i < livingParticles.Length; ++i)
		{
			if (livingParticles[i])
			{
				ParticleSystem.EmissionModule em = livingParticles[i].emission; em.enabled = false;
			}
		}
		chargeParticles[0].gameObject.SetActive(true);
		for (int i = 0; i < chargeParticles.Length; ++i)
		{
			if (chargeParticles[i])
			{
				ParticleSystem.EmissionModule em = chargeParticles[i].emission; em.enabled = true;
			}
		}

		PlayAttackSoundSimple(3);
		if (playSound)
		{
			chargeSound1 = JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundChargeStart), transform.localPosition, transform, false, null, null, true, false, null);
		}
		StartCoroutine(PlayChargeSound(playSound ? 1f : 0.1f));
	}

	/// <summary>
	/// Skips the loop if the enemy died during the delay; the stored source is stopped by EndCharge
	/// or on death.
	/// </summary>
	public virtual IEnumerator PlayChargeSound(float soundDelay)
	{
		float t_delay = soundDelay;
		while (t_delay > 0f)
		{
			t_delay -= Time.deltaTime;
			yield return null;
		}

		// fire loop after sound:
		if (isDead) yield break;
		chargeSound2 = JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound(SoundCharge), transform.localPosition, transform, 1f, 3f, 80f, 1f, true, JALVIRIOSoundManager.SoundType.Effect, true, false, null, null, true, true, false, null);
	}

	/// <summary>
	/// A non-empty packet carries a two-byte compressed direction: the first one starts the visuals
	/// and resets the local timer, and each one updates the aim. The empty packet from EndCharge
	/// ends the charge on the client.
	/// </summary>
	public void ClientDoChargePrepare(byte[] data, int dataLength)
	{
		if (isDead) return;
		if (data != null && dataLength > 0)
		{
			if (!clientDoChargePrepare)
			{
				StartChargePrepare(true);
				clientChargePrepareTime = 0f;
			}
			chargeDirection = JALVIRIOCompression.DecompressDirectionVectorFromUInt16(BitConverter.ToUInt16(data, 0));
			chargeRotation = Quaternion.LookRotation(chargeDirection, PrideTor.Vector3Up);
			clientDoChargePrepare = true;
		}
		else
		{
			EndCharge();
			clientDoChargePrepare = false;
		}
	}

	private float clientChargePrepareTime = 0f;
	/// <summary>
	/// Replays the prepare glow and turn on a local timer, then holds chargeRotation once
	/// prepareTime has passed.
	/// </summary>
	public virtual void ClientChargePrepareUpdate()
	{
		if (clientChargePrepareTime < prepareTime)
		{
			clientChargePrepareTime += Time.deltaTime;
			float interp = clientChargePrepareTime / prepareTime;
			emissiveMaterialInstance.SetFloat(shaderEmission, PrideTor.SmoothStep(0f, 0.6f, interp));
			xform.localRotation = Quaternion.RotateTowards(xform.localRotation, chargeRotation, 80f * Time.deltaTime * TimeMultiplier);
		}
		else
		{
			xform.localRotation = chargeRotation;
		}
	}

	/// <summary>
	/// Emission gain follows a smooth step of the prepare fraction, taken as 1 when preparation is
	/// skipped; the head turns toward the aim at up to 80 degrees per second.
	/// </summary>
	public virtual void ChargePrepareUpdate()
	{
		float interp = skipChargePrepare ? 1f : timePreparing / prepareTime;
		emissiveMaterialInstance.SetFloat(shaderEmission, PrideTor.SmoothStep(0f, 0.6f, interp));
		xform.localRotation = Quaternion.RotateTowards(xform.localRotation, chargeRotation, 80f * Time.deltaTime * TimeMultiplier);
	}
	/// <summary>
	/// Called once when preparation hands over to flight; it does nothing here.
	/// </summary>
	public virtual void EndChargePrepare()
	{
	}

	public virtual void StartCharge()
	{
	}

	/// <summary>
	/// The host's empty prepare packet tells clients the charge ended, and only the host picks a
	/// new float height. Restores living particles, stops the loop and plays the end sound.
	/// </summary>
	public virtual void EndCharge()
	{
		if (NetworkManager.IsMultiplayerAndHost)
			CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_FloatingHeadChargePrepare, CharacterManager.EmptyByteArray);
		if (NetworkManager.IsSinglePlayerOrHost)
			SetNewTargetHeight();
		navMeshAgent.useForcedVelocity = false;
		emissiveRenderers[0].enabled = false;
		emissiveRenderers[1].enabled = false;
		for (int i = 0; i < livingParticles.Length; ++i)
		{
			if (livingParticles[i])
			{
				ParticleSystem.EmissionModule em = livingParticles[i].emission; em.enabled = true;
			}
		}
		for (int i = 0; i < chargeParticles.Length; ++i)
		{
			if (chargeParticles[i])
			{
				ParticleSystem.EmissionModule em = chargeParticles[i].emission; em.enabled = false;
			}
		}
		if (chargeSound2) chargeSound2.Stop(true, true);
		JALVIRIOSoundManager.PlayOneShot(SoundChargeEnd, transform.localPosition, transform, 1f, 1.5f, 80f, 1f, true, JALVIRIOSoundManager.SoundType.Effect, false);
	}

	/// <summary>
	/// Starts from the current gap between body and agent. A non-negative explicit height is used
	/// as given; otherwise the height is random between 0.85 and 3.8. Going from 1 to 3 gives a 5
	/// second transition at rate 0.2. With a zero gap the rate is infinite, so the next height
	/// update clamps progress to 1 and picks a new height.
	/// </summary>
	private void SetNewTargetHeight(float explicitY = -1f)
	{
		floatingHeightT = 0f;
		startFloatingHeight = transform.localPosition.y - navMeshAgentTransform.localPosition.y;

		if (explicitY < 0f)
		{
			float maxHonestFloatingHeight = 3.8f;
			float minHonestFloatingHeight = 0.85f;
			targetFloatingHeight = Random.Range(minHonestFloatingHeight, maxHonestFloatingHeight);
		}
		else
		{
			targetFloatingHeight = explicitY;
		}


		floatingHeightSpeed = 1f / (Mathf.Abs(startFloatingHeight - targetFloatingHeight) / FloatingHeightChangeSpeed);
	}

	/// <summary>
	/// Shows portal voxel and particle materials with the eyes hidden for 0.7 seconds, disabling
	/// them again every frame, then restores voxel materials and eyes.
	/// </summary>
	private IEnumerator ChangeToFromPortalMaterials()
	{
		ChangeVoxelMaterials(EntityManager.Instance.voxelNoTexPortalMaterial);
		for (int i = 0; i < 4; ++i)
		{
			portalModParticles[i].GetComponent<Renderer>().sharedMaterial = portalParticleMats[i];
		}
		eyes[0].enabled = false;
		eyes[1].enabled = false;
		float t_time = 0.7f; // matching preview portal open/close time
		while (t_time > 0f)
		{
			t_time -= Time.deltaTime;
			yield return null;
			eyes[0].enabled = false;
			eyes[1].enabled = false;
		}

		ChangeVoxelMaterials(EntityManager.Instance.voxelNoTexMaterial);
		eyes[0].enabled = true;
		eyes[1].enabled = true;

		t_time = 1.2f;
		while (t_time > 0f)
		{
			t_time -= Time.deltaTime;
			yield return null;
		}
		// Particle materials switch back only after the voxel materials and a further
		// 1.2 seconds. Four portal particles are expected.
		for (int i = 0; i < 4; ++i)
		{
			portalModParticles[i].GetComponent<Renderer>().sharedMaterial = nonPortalParticleMats[i];
		}
	}
}
