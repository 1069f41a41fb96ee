/*
 * Runs a crab-like enemy that starts hidden and dormant, deploys by sliding and turning from its
 * spawn pose to a spot on walkable ground once combat starts, then alternates between a
 * close-range melee strike and a charged crystal shot. On the single-player or host side, DoUpdate
 * drives targeting, attack cooldowns and movement speed, and starts the DoAttack coroutine. A
 * multiplayer client only animates and runs explosions. SetMovementAnimation runs on both sides
 * and plays the walk, hidden and deploy poses; it also moves the crab along the deploy path. Hit
 * reactions are additive animation layers that EndImpactAnimation fades out. A per-instance
 * emissive material and a light brighten while a shot charges.
 */
using System.Collections;
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.AI;

public class EnemyCrystalCrab : EnemyBeneathMelee
{
	private const string SoundDeploy = "CrystalCrabDeploy";

	private const string SoundAttackCharge = "CrystalCrabAttackCharge";

	private const string SoundAttackShoot = "CrystalCrabAttackShoot";

	private const string SoundAttackMeleeRear = "CrystalCrabMeleeRear";

	private const string SoundAttackMeleeAttack = "CrystalCrabMeleeAttack";

	private const string SoundAttackMeleeStomp = "CrystalCrabMeleeStomp";

	[Header("CRYSTAL CRAB")]
	public GameObject chargeParticles;

	public Transform shotPoint;

	public Transform shotTarget;

	/// <summary>
	/// Extra aim points, created only for a shardLord crab; CreateShotVisuals places one for each
	/// of the four side shots in its spread.
	/// </summary>
	private Transform[] shotTargets;

	public GameObject shotPrefab;

	public Material emissiveMaterial;

	public Renderer emissiveRenderer;

	public GameObject hiddenLight;

	public AdvancedLight crabLight;

	/// <summary>
	/// Peak light intensity while charging; the charge factor, from 0 to 1, multiplies it.
	/// </summary>
	protected float crabLightShootIntensity = 4f;

	public WeaponGun shootyWeapon;

	private const float ShotImpactForce = 5f;

	private const float MeleeImpactForce = 5f;

	public GameObject deployEffect;

	public Collider[] shotsDontCollideWithThese;

	public Renderer hidingRenderer;

	public Renderer[] legRenderers;

	/// <summary>
	/// Reciprocal of deployLerpDuration, set by CalculateDeployPosition, so deployInterpProgress
	/// reaches 1 after that many seconds.
	/// </summary>
	protected float deployLerpTSpeed = 1f;

	private Vector3 lastShotDirection;

	protected AnimationState animStateWalk;

	protected AnimationState animStateDeploy;

	protected AnimationState animStateShoot;

	protected AnimationState animStatePowerup;

	protected AnimationState animStateMeleeStart;

	protected AnimationState animStateMeleeEnd;

	protected AnimationState animStateSnapLeft;

	protected AnimationState animStateSnapRight;

	protected AnimationState animStateSnapBack;

	protected AnimationState animStateSnapForward;

	private const string anim_melee_start = "melee_start";

	private const string anim_melee_ennd = "melee_ennd";

	private const string anim_powerup = "powerup";

	private const string anim_shoot = "shoot";

	/// <summary>
	/// Per-crab copy of emissiveMaterial, so the charge glow of one crab does not change the
	/// others; SubclassEnemyCleanup destroys it.
	/// </summary>
	protected Material emissiveMaterialInstance;

	protected int shaderEmission;

	protected bool willMoveOnDeploy;

	protected float rotationAmountOnDeploy;

	protected Vector3 originalPosition;

	protected Vector3 deployToPosition;

	protected Quaternion originalRotation;

	protected Quaternion postDeployRotation;

	protected float deployLerpDuration;

	protected float deployInterpProgress;

	protected Transform attackHelper;

	private const float MeleeRange = 2.45f;

	private const float RangedRange = 10f;

	/// <summary>
	/// Chooses the next cooldown in SetTimeUntilNextAttack: 6 s after a shot, 2.5 s after a melee
	/// strike.
	/// </summary>
	private bool lastAttackWasShot;

	public JALVIRIOSoundSource soundMoving;

	private bool playingMovingSound;

	/// <summary>
	/// Set by ArmsWeaponHitAVoxelElement during a melee strike; if neither it nor the player hit is
	/// set, the stomp sound plays.
	/// </summary>
	private bool meleeAttackHitSomething;

	/// <summary>
	/// Lets SubclassUnentangle restart movement only if the crab was moving when it was entangled.
	/// </summary>
	private bool wasStoppedBeforeEntangle;

	private const float MeleeBlockModifier = 0.5f;

	private const float RangedBlockModifier = 0.25f;

	/// <summary>
	/// Instance melee reach, scaled in SubclassEnemyInit by body scale relative to 1.3; the 2.45
	/// base matches MeleeRange.
	/// </summary>
	protected float meleeRange = 2.45f;

	public float scaleMin = 1.3f;

	public float scaleMax = 1.5f;

	public override bool navAgentActivated
	{
		get
		{
			return _navAgentActivated;
		}
		set
		{
			_navAgentActivated = value;
		}
	}

	protected override void SubclassEnemyInit()
	{
		if (!shardLord)
		{
			// A random uniform scale in [scaleMin, scaleMax]; a shardLord keeps its prefab scale.
			float scale = Random.Range(scaleMin, scaleMax);
			base.transform.localScale = new Vector3(scale, scale, scale);
		}
		// Reach grows with size: at scale 1.5 it becomes 2.45 × 1.5 / 1.3 ≈ 2.83; at scale 1.3 it
		// stays 2.45.
		meleeRange *= base.transform.localScale.x / 1.3f;
		syncFullRotation = true;
		shaderEmission = Shader.PropertyToID("_Emission");
		// Slot 1 of the renderer's shared materials is replaced by the copy, and the array is
		// assigned back, so only this renderer gets the copy.
		emissiveMaterialInstance = new Material(emissiveMaterial);
		Material[] sharedMaterials = emissiveRenderer.sharedMaterials;
		sharedMaterials[1] = emissiveMaterialInstance;
		emissiveRenderer.sharedMaterials = sharedMaterials;
		animStateIdle = thisAnimation["idle"];
		animStateWalk = thisAnimation["crystal_crab_walk"];
		animStateDeploy = thisAnimation["deploy"];
		animStateShoot = thisAnimation["shoot"];
		animStatePowerup = thisAnimation["powerup"];
		animStateMeleeStart = thisAnimation["melee_start"];
		animStateMeleeEnd = thisAnimation["melee_ennd"];
		animStateSnapLeft = thisAnimation["hit_reaction_left"];
		animStateSnapRight = thisAnimation["hit_reaction_right"];
		animStateSnapBack = thisAnimation["hit_reaction_back"];
		animStateSnapForward = thisAnimation["hit_reaction_front"];
		animStateMeleeStart.wrapMode = WrapMode.ClampForever;
		animStatePowerup.wrapMode = WrapMode.ClampForever;
		animStateDeploy.wrapMode = WrapMode.ClampForever;
		// On a multiplayer client the shoot clip plays once; on the host it holds its last frame
		// until DoAttack fades its weight.
		animStateShoot.wrapMode = ((!NetworkManager.IsMultiplayerAndNotHost) ? WrapMode.ClampForever : WrapMode.Once);
		animStateIdle.layer = 0;
		animStateIdle.enabled = true;
		animStateIdle.weight = 1f;
		animStateIdle.speed = 1f;
		// Action clips sit on layer 1 above idle on layer 0, so any of them overrides idle while
		// it has weight.
		animStateWalk.layer = 1;
		animStateDeploy.layer = 1;
		animStateShoot.layer = 1;
		animStatePowerup.layer = 1;
		animStateMeleeStart.layer = 1;
		animStateMeleeEnd.layer = 1;
		if (shootyWeapon)
		{
			shootyWeapon.characterHolding = this;
			shootyWeapon.SetHeld(true);
		}
		attackHelper = new GameObject().transform;
		originalPosition = xform.position;
		originalRotation = xform.rotation;
		willDoInitialNavSnap = false;
		hiding = true;
		if (hiding)
		{
			randomlyMoveBeforeCombat = false;
			attackTriggerer = true;
			// For a portal spawn, the crab deploys a further 2–4 units out along its up axis,
			// flattened to the horizontal plane.
			Vector3 deployOffset = default(Vector3);
			if (Enemy.PortalSpawn)
			{
				deployOffset += base.transform.up * Random.Range(2f, 4f);
				deployOffset.y = 0f;
			}
			CalculateDeployPosition(deployOffset);
			if (vemc)
			{
				// While hidden, the body renderers are off and only hidingRenderer shows;
				// StartCombat reverses this.
				vemc.SetRendererVisibility(false, false);
			}
			hidingRenderer.enabled = true;
		}
		else
		{
			crabLight.m_Intensity = 0f;
		}
		if (Enemy.SpawnStartTarget != null)
		{
			attackImmediately = Enemy.SpawnStartTarget;
		}
		isHuman = false;
		applyAppearance = false;
		canMoveWhileStopped = true;
		if (!shardLord)
		{
			return;
		}
		// Four extra aim transforms share shotTarget's parent; only shardLord crabs reach this,
		// since others return above.
		shotTargets = new Transform[4];
		for (int i = 0; i < 4; i++)
		{
			GameObject targetObject = new GameObject();
			shotTargets[i] = targetObject.transform;
			shotTargets[i].SetParent(shotTarget.parent);
		}
	}

	protected override void SubclassEnemyLateInit()
	{
		// Applies only to a hidden crab that uses a proximity sphere.
		if (!hiding || !useProximitySphere)
		{
			return;
		}
		Vector3 up = xform.up;
		// Only tilted crabs continue (up.y below 0.7, e.g. on a wall or ceiling); an upright crab
		// returns.
		if (!(up.y < 0.7f))
		{
			return;
		}
		RaycastHit hitInfo;
		if (Physics.Raycast(originalPosition + up * 0.5f, PrideTor.Vector3Down, out hitInfo, 30f, LayerManager.StaticDefaultAndNoParticlesMask) && hitInfo.distance > 6f)
		{
			CreateAdditionalProximityZone(hitInfo.point);
		}
	}

	protected override void SubclassEnemyCleanup()
	{
		if (emissiveMaterialInstance)
		{
			Object.DestroyImmediate(emissiveMaterialInstance);
		}
	}

	/// <summary>
	/// Finds where the crab lands when it deploys, and how long the slide takes.
	/// </summary>
	public void CalculateDeployPosition(Vector3 additionalDistance)
	{
		Vector3 up = base.transform.up;
		Vector3 horizontal = new Vector3(up.x, 0f, up.z);
		// When up.y is below 0.5 (wall or ceiling), the target starts 2 units outward along the
		// flattened up direction, and a 10-unit ray drops it to the floor; if the ray misses, it
		// is simply lowered by 10.
		if (up.y < 0.5f)
		{
			deployToPosition = base.transform.position + horizontal * 2f + additionalDistance;
			RaycastHit hitInfo;
			if (Physics.Raycast(deployToPosition, PrideTor.Vector3Down, out hitInfo, 10f, LayerManager.StaticDefaultAndNoParticlesMask))
			{
				deployToPosition = hitInfo.point;
			}
			else
			{
				deployToPosition.y -= 10f;
			}
		}
		else
		{
			deployToPosition = base.transform.position;
		}
		// The point is then moved to the nearest walkable point and re-snapped to ground found
		// within 4.5 units below a spot 0.5 above it.
		deployToPosition = ModuleLevelGenerator.GetNearestWalkablePoint(deployToPosition);
		RaycastHit groundHit;
		if (Physics.Raycast(deployToPosition + PrideTor.Vector3Up * 0.5f, PrideTor.Vector3Down, out groundHit, 4.5f, LayerManager.StaticDefaultAndNoParticlesMask))
		{
			deployToPosition = groundHit.point;
		}
		float fallDistance = Mathf.Abs(deployToPosition.y - originalPosition.y);
		// Duration is the fall time for the height change, capped at the deploy clip length; for
		// example, a duration of 0.8 s gives a lerp speed of 1.25 per second.
		deployLerpDuration = Mathf.Min(PrideTor.TimeToMoveDistance(fallDistance, 9.8f), animStateDeploy.length);
		deployLerpTSpeed = 1f / deployLerpDuration;
	}

	private void CalculateDeployRotation()
	{
		// With a target, the crab ends facing it on the horizontal plane at the landing height.
		if (Target != null && !Target.Equals(null))
		{
			Vector3 targetPosition = Target.GetTargetPosition();
			targetPosition.y = deployToPosition.y;
			postDeployRotation = Quaternion.LookRotation(targetPosition - deployToPosition);
			return;
		}
		Vector3 forward = base.transform.forward;
		// A forward pointing straight up or down has no horizontal heading, so Random.value is
		// used as the yaw angle; otherwise the forward is flattened and normalized.
		if (Mathf.Approximately(forward.y, -1f) || Mathf.Approximately(forward.y, 1f))
		{
			postDeployRotation = Quaternion.Euler(0f, Random.value, 0f);
			return;
		}
		forward.y = 0f;
		forward.Normalize();
		postDeployRotation = Quaternion.LookRotation(forward);
	}

	public override void StartCombat(float transitionTime = 0.3f, bool sync = true, float alertRange = 15f)
	{
		if (inCombat)
		{
			return;
		}
		// Runs once per combat; a second call returns at the inCombat check.
		lastWarpTime = Time.time;
		if (animatorCulled)
		{
			AnimatorCull(cull: false);
		}
		CharacterManager.EnemyStartedCombat(this);
		if (vemc)
		{
			vemc.SetRendererVisibility(true, false);
		}
		hidingRenderer.enabled = false;
		// A hidden crab begins deploying. The rotation is computed now, so it faces whatever
		// Target is set at this moment; SetMovementAnimation carries the deploy through.
		if (hiding)
		{
			JALVIRIOSoundManager.PlayOneShot("CrystalCrabDeploy", xform.position, xform, 1f, 1f, 200f);
			deployEffect.SetActive(true);
			deploying = true;
			deployInterpProgress = 0f;
			CalculateDeployRotation();
			hiding = false;
		}
		inCombat = true;
		if (hasPlayedIdleSound)
		{
			loopSoundTypeParameterValues[3] = 1f;
			idleSound.FMODSetParameter(parameterLoopInCombatId, loopSoundTypeParameterValues[3]);
		}
		// Only the authoritative side turns navigation on; clients follow synced state.
		if (NetworkManager.IsSinglePlayerOrHost)
		{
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
		if (sync)
		{
			SyncEnemyState();
		}
		// In Beneath, nearby enemies are alerted unless alertRange is 2 or less.
		if (GameManager.IsBeneath && alertRange > 2f)
		{
			AlertEnemiesInRange(alertRange);
		}
	}

	protected override void SubclassEntangle()
	{
		wasStoppedBeforeEntangle = stopped;
		if (!stopped)
		{
			StopMoving(true);
		}
		if (navMeshAgent)
		{
			// An off-mesh link in progress is completed first, and the claimed path is released,
			// before the agent is disabled.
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
		// Disabling the Animation component freezes the current pose until SubclassUnentangle
		// re-enables it.
		thisAnimation.enabled = false;
	}

	protected override void SubclassUnentangle()
	{
		thisAnimation.enabled = true;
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

	public override void DoUpdate(float deltaTime)
	{
		if (explodeTime > 0f)
		{
			ExplodeUpdate(deltaTime, isSinglePlayerOrHost: true);
		}
		// When the chaos timer runs out, the target is cleared so the crab picks a new one.
		if (chaosTime > 0f)
		{
			chaosTime -= deltaTime;
			if (chaosTime <= 0f)
			{
				Target = null;
			}
		}
		// Entangled crabs skip all targeting, attacking and speed logic, including the
		// movement-animation call at the end.
		if (isEntangled)
		{
			return;
		}
		if (timeUntilHurtSound > 0f)
		{
			timeUntilHurtSound -= deltaTime;
			if (timeUntilHurtSound <= 0f)
			{
				PlayHurtSoundInstant(hurtSoundDamageAmount);
			}
		}
		if (target != null && !target.Equals(null) && !target.Exists())
		{
			target = null;
		}
		// Attacks are considered only after deploying finishes and while the target is alive.
		if (target != null && !target.Equals(null) && !deploying && !hiding && !target.IsDead())
		{
			Vector3 targetPosition = target.GetTargetPosition();
			// targetPosition becomes the offset from the crab to the target, computed from its
			// local position.
			Vector3 position = xform.localPosition;
			targetPosition.x -= position.x;
			targetPosition.y -= position.y;
			targetPosition.z -= position.z;
			bool forceSwing = false;
			// A forced swing fires every swingEverySeconds while not attacking; the overshoot
			// carries into the next interval.
			if (!isAttacking && swingEverySeconds > 0f)
			{
				timeUntilForcedSwing -= deltaTime * UpdateTimeAlwaysMultiplier;
				if (timeUntilForcedSwing <= 0f)
				{
					timeUntilForcedSwing += swingEverySeconds;
					forceSwing = true;
				}
			}
			bool lunge = false;
			float verticalDistance = Mathf.Abs(targetPosition.y);
			float horizontalDistanceSqr = (targetPosition.x * targetPosition.x + targetPosition.z * targetPosition.z);
			// A target in a shop can only be hit in melee reach; otherwise the crab engages within
			// 10 units.
			float attackRange = (target.IsInShop() ? meleeRange : 10f);
			float attackRangeSqr = attackRange * attackRange;
			float meleeRangeSqr = meleeRange * meleeRange;
			float stopRange = attackRange * StopMovingRangeMultiplier;
			// In range when the vertical gap is under 80% of the range and the horizontal gap is
			// within range (or a lunge check passes); e.g. at range 10 the target must be less
			// than 8 units above or below.
			if (forceSwing || (verticalDistance < attackRange * 0.8f && (horizontalDistanceSqr < attackRangeSqr || CheckLungeConditions(horizontalDistanceSqr, out lunge))))
			{
				if (!stopped && !fixingPosition && horizontalDistanceSqr < stopRange * stopRange)
				{
					StopMoving(true);
				}
				if (!isAttacking)
				{
					if (forceSwing)
					{
						timeUntilNextAttack = 0f;
					}
					else
					{
						timeUntilNextAttack -= Time.deltaTime * attackSpeedMultiplier * UpdateTimeAlwaysMultiplier;
					}
				}
				// A boxer entering range waits at least 0.5 s before its first attack.
				if (!wasInRange && boxer && timeUntilNextAttack < 0.5f)
				{
					timeUntilNextAttack = 0.5f;
					wasInRange = true;
				}
				if (!isAttacking && timeUntilNextAttack <= 0f)
				{
					wasInRange = true;
					// A melee strike is chosen when the target is in a shop or within meleeRange
					// horizontally; otherwise the crab shoots.
					StartCoroutine(DoAttack(target.IsInShop() || horizontalDistanceSqr < meleeRangeSqr));
					SetTimeUntilNextAttack();
				}
			}
			else
			{
				wasInRange = false;
				if (!isAttacking && stopped && !fixingPosition && horizontalDistanceSqr > stopRange * stopRange)
				{
					StartMoving();
				}
				// Out of range, the cooldown runs at full rate only when Angry and at 10%
				// otherwise; a 6 s cooldown takes 60 s at multiplier 1.
				if (!isAttacking)
				{
					if (emotionalState == EmotionalState.Angry)
					{
						timeUntilNextAttack -= Time.deltaTime * attackSpeedMultiplier * UpdateTimeAlwaysMultiplier;
					}
					else
					{
						timeUntilNextAttack -= Time.deltaTime * attackSpeedMultiplier * 0.1f * UpdateTimeAlwaysMultiplier;
					}
				}
			}
		}
		else if (stopped && canAutoStartMoving)
		{
			StartMoving();
		}
		navMeshAgent.useForcedVelocity = false;
		// No movement while unable to move, deploying or hidden; minimum speed while a hit
		// reaction plays.
		if (!canMove || deploying || hiding)
		{
			if (!stopped)
			{
				SetSpeed(0f);
			}
		}
		else if (impactAnimating)
		{
			if (!stopped)
			{
				SetSpeed(MinSpeedMod);
			}
		}
		else
		{
			if (!stopped)
			{
				if (EntityManager.EveryoneIsAngry)
				{
					if (target != null && navMeshAgent.hasPath)
					{
						float remainingDistance = navMeshAgent.remainingDistance;
						// Far from the goal, speed rises from MinSpeedMod toward 1 as the
						// remaining distance goes from 5 to 25 (factor (d−5)×0.05; at d = 15 it is
						// halfway), and never drops below speedMod.
						if (remainingDistance > 5f)
						{
							SetSpeed(Mathf.Max(speedMod, Mathf.Lerp(MinSpeedMod, 1f, (remainingDistance - 5f) * 0.05f)));
						}
						else if (remainingDistance < 5f)
						{
							// Near the goal, speed is lerped from CloseSpeedMod toward 1 by
							// distance, also floored at speedMod, with a separate acceleration.
							SetSpeedAltAcceleration(Mathf.Max(speedMod, Mathf.Lerp(CloseSpeedMod, 1f, remainingDistance * CloseSlowMoveRangeRecip)), speedMod);
						}
						else
						{
							SetSpeed(speedMod);
						}
					}
					else
					{
						SetSpeed(speedMod);
					}
				}
				else
				{
					SetSpeed(MinSpeedMod);
				}
			}
			RotateWhileStoppedUpdate();
		}
		SetMovementAnimation();
	}

	/// <summary>
	/// Client side: no AI runs here; only explosion timing, animation and the relation icon update,
	/// with position and attacks coming from the host.
	/// </summary>
	public override void DoUpdateMuliplayerClient()
	{
		if (!clientLevelHasBegun && !LoadingScreen.IsShowing())
		{
			clientLevelHasBegun = true;
		}
		if (explodeTime > 0f)
		{
			ExplodeUpdate(Time.deltaTime, isSinglePlayerOrHost: false);
		}
		SetMovementAnimation();
		UpdateRelationIcon(playerRelation);
	}

	protected override void SetTimeUntilNextAttack()
	{
		timeUntilNextAttack = ((!lastAttackWasShot) ? 2.5f : 6f);
	}

	public override void DoLateUpdatePreCombat()
	{
		if (hiding)
		{
			return;
		}
		// Copies the nav agent's local position to the crab only after it moves more than 0.01
		// horizontally, avoiding a raycast every frame.
		Vector3 localPosition = navMeshAgentTransform.localPosition;
		if (Mathf.Abs(previousPosition.x - localPosition.x) > 0.01f || Mathf.Abs(previousPosition.z - localPosition.z) > 0.01f)
		{
			if (snapToGround && lodIsVisible)
			{
				// The ground ray starts 0.75 above and reaches 2.5 down on the default and
				// environment layers; the crab sits 0.025 above the hit.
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
	}

	protected override void SetMovementAnimation()
	{
		if (isEntangled)
		{
			return;
		}
		// After a charge, the crab light fades by 1 intensity unit per second while the crab is
		// not hidden.
		if (!hiding && crabLight.m_Intensity > 0f)
		{
			float intensity = crabLight.m_Intensity - Time.deltaTime * 1f;
			if (intensity < 0f)
			{
				intensity = 0f;
			}
			crabLight.m_Intensity = intensity;
		}
		if (!hiding && !deploying && !isAttacking)
		{
			// Speed fraction is velocity over min(2, standardSpeed), clamped to 0–1; with
			// standardSpeed 3 and velocity 1 it is 0.5.
			float speedFraction = Mathf.Clamp(Velocity.magnitude, 0f, Mathf.Min(2f, standardSpeed)) / Mathf.Min(2f, standardSpeed);
			if (speedFraction > 0.05f)
			{
				// The looping move sound and a pre-step footstep start once when motion begins,
				// and stop once when it falls to 0.05 or below.
				if (!playingMovingSound)
				{
					playingMovingSound = true;
					soundMoving.Play();
					JALVIRIOSoundManager.PlayFootPreStepAudio(base.transform.position, JALVIRIOSoundManager.FootstepMoveState.Walk, thisSoundType, thisSubSoundType, false);
				}
				animStateWalk.enabled = true;
				if (speedFraction < 0.15f)
				{
					animStateWalk.weight = 1f;
				}
				else
				{
					animStateWalk.weight = 1f;
				}
				// (f − 0.05) × 1.0526316 equals (f − 0.05) / 0.95, mapping 0.05–1 to 0–1 before
				// smoothing; f = 0.5 gives about 0.47.
				animStateWalk.speed = PrideTor.SmoothStep(0f, 1f, (speedFraction - 0.05f) * 1.0526316f);
			}
			else
			{
				if (playingMovingSound)
				{
					playingMovingSound = false;
					soundMoving.Stop(true, false);
				}
				animStateWalk.enabled = false;
				animStateWalk.weight = Mathf.Clamp01(animStateWalk.weight - Time.deltaTime * 3f);
				animStateWalk.speed = 0f;
			}
		}
		else if (hiding)
		{
			// While hidden, the deploy clip is held at its first frame.
			animStateWalk.enabled = false;
			animStateWalk.weight = 0f;
			animStateDeploy.enabled = true;
			animStateDeploy.weight = 1f;
			animStateDeploy.speed = 0f;
			animStateDeploy.time = 0f;
		}
		else
		{
			if (!deploying)
			{
				return;
			}
			animStateWalk.enabled = false;
			animStateWalk.weight = 0f;
			animStateDeploy.enabled = true;
			animStateDeploy.weight = 1f;
			animStateDeploy.speed = 1f;
			// Deploying ends when the deploy clip finishes. The slide is timed separately by
			// deployInterpProgress and can finish earlier.
			if (animStateDeploy.normalizedTime >= 1f)
			{
				deploying = false;
				animStateDeploy.enabled = false;
				animStateDeploy.weight = 0f;
			}
			deployInterpProgress += Time.deltaTime * deployLerpTSpeed;
			if (deployInterpProgress < 1f)
			{
				Teleport(PrideTor.Acceleration(originalPosition, deployToPosition, deployInterpProgress));
				base.transform.rotation = Quaternion.Slerp(originalRotation, postDeployRotation, deployInterpProgress);
			}
			else
			{
				// At the end, the crab snaps exactly to the landing pose, and the nav agent
				// transform is given the same rotation.
				Teleport(deployToPosition);
				base.transform.rotation = postDeployRotation;
				navMeshAgentTransform.localRotation = postDeployRotation;
			}
		}
	}

	public override void AnimateImpact(bool impactHead, bool impactBody, float impactAnimationAmount, Vector3 hitFromPoint, float damage = 0f, int impactMeta = 0)
	{
		if (!stunned && !isDead && !isEntangled)
		{
			// Damage to a crab not yet in combat starts combat on the authoritative side, which
			// also triggers its deploy.
			if (NetworkManager.IsSinglePlayerOrHost && !inCombat && damage > 0f)
			{
				StartCombat();
			}
			if (!IsKnockedDown && bodyPartHead)
			{
				impactAnimating = true;
				// The hit point is brought into local space and flattened, so only its horizontal
				// direction chooses the reaction clips.
				Vector3 hitDirection = base.transform.InverseTransformPoint(hitFromPoint);
				hitDirection.y = 0f;
				hitDirection.Normalize();
				SetImpactAnimation(hitDirection * impactAnimationAmount, impactHead, impactBody);
				StartCoroutine(EndImpactAnimation());
			}
		}
	}

	protected override void SetImpactAnimation(Vector3 hitDirectionLocal, bool impactHead, bool impactBody)
	{
		if (isDead || isEntangled)
		{
			return;
		}
		// Components are scaled by 2.5 and clamped to ±1, then split by sign: e.g. (0.3, 0, −0.2)
		// becomes x 0.75 → left weight 0.75, and z −0.5 → forward weight 0.5.
		hitDirectionLocal.x = Mathf.Clamp(hitDirectionLocal.x * 2.5f, -1f, 1f);
		hitDirectionLocal.z = Mathf.Clamp(hitDirectionLocal.z * 2.5f, -1f, 1f);
		animStateSnapRight.weight = ((!(hitDirectionLocal.x < 0f)) ? 0f : (0f - hitDirectionLocal.x));
		animStateSnapLeft.weight = ((!(hitDirectionLocal.x > 0f)) ? 0f : hitDirectionLocal.x);
		animStateSnapForward.weight = ((!(hitDirectionLocal.z < 0f)) ? 0f : (0f - hitDirectionLocal.z));
		animStateSnapBack.weight = ((!(hitDirectionLocal.z > 0f)) ? 0f : hitDirectionLocal.z);
		animStateSnapLeft.layer = 2;
		animStateSnapRight.layer = 2;
		animStateSnapForward.layer = 2;
		animStateSnapBack.layer = 2;
		animStateSnapLeft.blendMode = AnimationBlendMode.Additive;
		animStateSnapRight.blendMode = AnimationBlendMode.Additive;
		animStateSnapForward.blendMode = AnimationBlendMode.Additive;
		animStateSnapBack.blendMode = AnimationBlendMode.Additive;
		animStateSnapLeft.wrapMode = WrapMode.ClampForever;
		animStateSnapRight.wrapMode = WrapMode.ClampForever;
		animStateSnapForward.wrapMode = WrapMode.ClampForever;
		animStateSnapBack.wrapMode = WrapMode.ClampForever;
		// Each reaction is frozen at its last frame on an additive layer 2, so its weight alone
		// sets how far the body leans.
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
		if (!isDead && !isEntangled)
		{
			// Min only ever lowers weights, so fading never brightens a weaker reaction.
			animStateSnapLeft.weight = Mathf.Min(animStateSnapLeft.weight, newWeight);
			animStateSnapRight.weight = Mathf.Min(animStateSnapRight.weight, newWeight);
			animStateSnapBack.weight = Mathf.Min(animStateSnapBack.weight, newWeight);
			animStateSnapForward.weight = Mathf.Min(animStateSnapForward.weight, newWeight);
		}
	}

	protected override bool IsAnimatorImpactLayerNotReadyToReduce()
	{
		// Always ready, so EndImpactAnimation begins fading one frame after the hit.
		return false;
	}

	protected override IEnumerator EndImpactAnimation()
	{
		// Each hit bumps the counter; an older coroutine sees a higher count and quits, leaving
		// the newest one to fade.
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
			// Weight falls 4 × stunnedSpeed per second, so at stunnedSpeed 1 the lean fades in
			// about 0.25 s.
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

	public override bool EnemyAttackPlayer(float attackDamage, float attackRange, bool targetIsPlayer, byte checkMask = byte.MaxValue, WeaponBase forceWeapon = null)
	{
		bool result = false;
		if (EntityManager.MainPlayer)
		{
			// Melee hit: comes from the crab's own transform, with block modifier 0.5 (the value
			// of MeleeBlockModifier) and impact force 5.
			result = EntityManager.MainPlayer.GetPunched(base.transform, attackDamage, 0.5f, attackRange, leftHandPunchWeapon, lastShotDirection, checkMask, 5f, this);
		}
		return result;
	}

	public bool EnemyAttackPlayerRanged(float attackDamage, float attackRange, bool targetIsPlayer, byte checkMask = byte.MaxValue, WeaponBase forceWeapon = null)
	{
		bool result = false;
		if (EntityManager.MainPlayer)
		{
			// Ranged hit: comes from attackHelper, with block modifier 0.25 (the value of
			// RangedBlockModifier).
			result = EntityManager.MainPlayer.GetPunched(attackHelper, attackDamage, 0.25f, attackRange, weapon, lastShotDirection, checkMask, 5f, this);
		}
		return result;
	}

	public override void ArmsWeaponHitAVoxelElement()
	{
		meleeAttackHitSomething = true;
	}

	protected override bool CheckPlayerHit(float damageMultiplier = 1f)
	{
		bool result = false;
		if (NetworkManager.IsSinglePlayerOrHost && target != null && !IsDeadOrWillDie() && isAttacking && !IsKnockedDown)
		{
			float damage = leftHandPunchWeapon.damageAmountForEnemies * damageMultiplier;
			// Reach is 0.1 short of meleeRange.
			float attackRange = meleeRange - 0.1f;
			byte data = 127;
			result = EnemyAttackPlayer(damage, attackRange, target != null && target.IsAPlayer());
			if (NetworkManager.IsMultiplayer && target != null && target.IsAPlayer())
			{
				// 9-byte packet: damage as a float in bytes 0–3, range in bytes 4–7, and the check
				// byte 127 in byte 8.
				byte[] packet = new byte[9];
				System.Array.Copy(System.BitConverter.GetBytes(damage), 0, packet, 0, 4);
				System.Array.Copy(System.BitConverter.GetBytes(attackRange), 0, packet, 4, 4);
				packet[8] = data;
				CharacterManager.SendEnemyPacket(reliable: true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyAttackPlayer, packet);
			}
		}
		return result;
	}

	protected override string GetAnimationStringFromIndex(int animationIndex)
	{
		// Index and name mapping for synced animations: 0 melee_start, 1 melee_ennd, 2 powerup, 3
		// shoot. An unknown index gives an empty name.
		if (animationIndex == 0)
		{
			return "melee_start";
		}
		if (animationIndex == 1)
		{
			return "melee_ennd";
		}
		if (animationIndex == 2)
		{
			return "powerup";
		}
		if (animationIndex == 3)
		{
			return "shoot";
		}
		return "";
	}

	protected override int GetAnimationIndexFromString(string animationString)
	{
		if (animationString == "melee_start")
		{
			return 0;
		}
		if (animationString == "melee_ennd")
		{
			return 1;
		}
		if (animationString == "powerup")
		{
			return 2;
		}
		if (animationString == "shoot")
		{
			return 3;
		}
		// An unknown name maps to 0.
		return 0;
	}

	protected override IEnumerator DoAttack(bool lunge)
	{
		isAttacking = true;
		lastAttackTime = Time.time;
		waitingForAttackDamage = true;
		canRotate = true;
		StopMoving(true);
		// The host tells clients which attack kind began (1 for melee, 0 for ranged).
		if (NetworkManager.IsMultiplayerAndHost)
		{
			CharacterManager.SendEnemyPacket(reliable: true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_SyncDoAttack, lunge ? CharacterManager.ByteArray1 : CharacterManager.ByteArray0);
		}
		if (lunge)
		{
			lastAttackWasShot = false;
			float t = 0f;
			leftHandPunchWeapon.isAttacking = true;
			PlayAttackSound(4, sync: false);
			JALVIRIOSoundManager.PlayOneShot("CrystalCrabMeleeRear", xform.position, JALVIRIOSoundManager.SoundType.Effect);
			meleeAttackHitSomething = false;
			PlayAnimation("melee_start", PlayMode.StopSameLayer, 0.15f, false);
			// Melee rear-up lasts 1 s of non-entangled time; the timer pauses while entangled, and
			// death ends the coroutine.
			while (t < 1f)
			{
				if (!isEntangled)
				{
					t += Time.deltaTime;
				}
				if (isDead)
				{
					break;
				}
				yield return null;
			}
			if (isDead)
			{
				yield break;
			}
			JALVIRIOSoundManager.PlayOneShot("CrystalCrabMeleeAttack", xform.position, JALVIRIOSoundManager.SoundType.Effect);
			PlayAnimation("melee_ennd", PlayMode.StopSameLayer, 0f, false);
			// Rotation locks for the strike: a 0.33 s swing, the hit check, then a 0.01 s pause
			// before deciding on the stomp sound.
			canRotate = false;
			DoWooshSound(1f);
			t = 0f;
			while (t < 0.33f)
			{
				if (!isEntangled)
				{
					t += Time.deltaTime;
				}
				if (isDead)
				{
					break;
				}
				yield return null;
			}
			if (isDead)
			{
				yield break;
			}
			bool hitPlayer = CheckPlayerHit(1f);
			t = 0f;
			while (t < 0.01f)
			{
				if (!isEntangled)
				{
					t += Time.deltaTime;
				}
				if (isDead)
				{
					break;
				}
				yield return null;
			}
			if (!meleeAttackHitSomething && !hitPlayer)
			{
				JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("CrystalCrabMeleeStomp"), xform.position);
			}
			t = 0f;
			// A 1 s recovery follows before the attack ends and the crab may rotate again.
			while (t < 1f)
			{
				if (!isEntangled)
				{
					t += Time.deltaTime;
				}
				if (isDead)
				{
					break;
				}
				yield return null;
			}
			if (isAttacking)
			{
				StopAttacking();
			}
			canRotate = true;
			yield break;
		}
		// Ranged attack: chargeTime 1.4 counts down through the 0.8 s and 0.4 s charge phases, and
		// emission = 1 − chargeTime / 1.4 (0.71428573 is 1/1.4).
		lastAttackWasShot = true;
		PlayAttackSound(3, sync: false);
		JALVIRIOSoundManager.PlayOneShot("CrystalCrabAttackCharge", xform.position, null, 1f, 1.5f, 80f);
		PlayAnimation("powerup", PlayMode.StopSameLayer, 0.15f, false);
		chargeParticles.SetActive(value: true);
		emissiveMaterialInstance.SetFloat(shaderEmission, 0f);
		float chargeTime = 1.4f;
		float timer = 0.8f;
		while (timer > 0f)
		{
			timer -= Time.deltaTime * 1f;
			chargeTime -= Time.deltaTime * 1f;
			if (chargeTime < 0f)
			{
				chargeTime = 0f;
			}
			if (emissiveMaterialInstance)
			{
				float emission = 1f - chargeTime * 0.71428573f;
				// Shader emission is lerped from 0.2 to 2; after 0.8 s, emission = 1 − 0.6/1.4 ≈
				// 0.43.
				emissiveMaterialInstance.SetFloat(shaderEmission, PrideTor.Lerp(0.2f, 2f, emission));
				crabLight.m_Intensity = crabLightShootIntensity * emission;
			}
			yield return null;
		}
		// Death or entanglement during the charge dims the glow; FinishChargeOnRelease then waits
		// for release before ending the attack.
		if (isDead || isEntangled)
		{
			emissiveMaterialInstance.SetFloat(shaderEmission, 0.04f);
			crabLight.m_Intensity = 0f;
			yield return FinishChargeOnRelease();
			yield break;
		}
		if (target != null && !IsDeadOrWillDie())
		{
			if (shardLord)
			{
				// Aim leads the target by half a second of its current velocity; a shardLord fires
				// a five-shot spread.
				Vector3 targetPosition = Target.GetTargetShootPosition() + Target.GetVelocity() * 0.5f;
				CreateShotVisuals(targetPosition);
			}
			else
			{
				Vector3 position = Target.GetTargetShootPosition() + Target.GetVelocity() * 0.5f;
				shotTarget.position = position;
				CreateShotVisual(shotTarget);
			}
			timer = 0.4f;
			while (timer > 0f)
			{
				timer -= Time.deltaTime * 1f;
				chargeTime -= Time.deltaTime * 1f;
				if (chargeTime < 0f)
				{
					chargeTime = 0f;
				}
				if (emissiveMaterialInstance)
				{
					float emission = 1f - chargeTime * 0.71428573f;
					emissiveMaterialInstance.SetFloat(shaderEmission, PrideTor.Lerp(0.2f, 2f, emission));
					crabLight.m_Intensity = crabLightShootIntensity * emission;
				}
				yield return null;
				if (isDead || isEntangled)
				{
					emissiveMaterialInstance.SetFloat(shaderEmission, 0.04f);
					crabLight.m_Intensity = 0f;
					yield return FinishChargeOnRelease();
					yield break;
				}
			}
			// After 1.2 s of charge, emission is about 0.86. Rotation then locks for a 0.1 s hold
			// before firing.
			canRotate = false;
			timer = 0.1f;
			while (timer > 0f)
			{
				timer -= Time.deltaTime * 1f;
				yield return null;
				if (isDead || isEntangled)
				{
					emissiveMaterialInstance.SetFloat(shaderEmission, 0.04f);
					crabLight.m_Intensity = 0f;
					yield return FinishChargeOnRelease();
					yield break;
				}
			}
			if (!isDead && !isEntangled)
			{
				shootyWeapon.currentHitForce = shootyWeapon.hitForce;
				// The gun fires toward shotTarget, which both branches above have placed at the
				// aim point.
				shootyWeapon.shootPoint.LookAt(shotTarget.position);
				shootyWeapon.StartAttacking();
				PlayAnimation("shoot", PlayMode.StopSameLayer, 0f, false);
				JALVIRIOSoundManager.PlayOneShot("CrystalCrabAttackShoot", xform.position, null, 1f, 8f, 80f);
			}
		}
		// This fade also runs when there was no target and nothing fired.
		if (!isDead && !isEntangled)
		{
			float emmAmt = 1f - chargeTime * 0.71428573f;
			timer = 1f;
			while (timer > 0f && !isDead && !isEntangled)
			{
				timer -= Time.deltaTime * 1f;
				// Glow falls 2 per second from its peak, e.g. about 0.86 reaches 0 in about 0.43
				// s, inside the 1 s timer.
				emmAmt -= Time.deltaTime * 2f * 1f;
				if (emmAmt < 0f)
				{
					emmAmt = 0f;
				}
				if (emissiveMaterialInstance)
				{
					emissiveMaterialInstance.SetFloat(shaderEmission, PrideTor.Lerp(0.2f, 2f, emmAmt));
					crabLight.m_Intensity = crabLightShootIntensity * emmAmt;
				}
				if (isDead || isEntangled)
				{
					break;
				}
				yield return null;
			}
		}
		if (isDead || isEntangled)
		{
			emissiveMaterialInstance.SetFloat(shaderEmission, 0.04f);
			crabLight.m_Intensity = 0f;
		}
		float animWeight = 1f;
		// The shoot clip's weight then drops 1 per second (pausing while entangled) until the clip
		// is disabled.
		while (animWeight > 0f)
		{
			if (isDead)
			{
				break;
			}
			if (!isEntangled)
			{
				animWeight -= Time.deltaTime;
			}
			if (animWeight <= 0f)
			{
				animWeight = 0f;
				animStateShoot.enabled = false;
			}
			else
			{
				animStateShoot.weight = animWeight;
			}
			yield return null;
		}
		chargeParticles.SetActive(value: false);
		canRotate = true;
		if (isAttacking)
		{
			StopAttacking();
		}
	}

	/// <summary>
	/// A charge cut short by entanglement ends once the crab is released: the charge particles go
	/// off and the attack stops, so the crab can rotate, move and attack again.
	/// </summary>
	private IEnumerator FinishChargeOnRelease()
	{
		// Waits one frame at a time; if the crab dies meanwhile, nothing is reset here.
		while (isEntangled && !isDead)
		{
			yield return null;
		}
		if (!isDead)
		{
			chargeParticles.SetActive(value: false);
			canRotate = true;
			if (isAttacking)
			{
				StopAttacking();
			}
		}
	}

	public override void StopAttacking()
	{
		// Clearing the gun's hit force and the punch weapon's attack state means stray hits after
		// an attack carry no force; movement then resumes.
		shootyWeapon.currentHitForce = 0f;
		leftHandPunchWeapon.StopAttacking();
		isAttacking = false;
		StartMoving();
	}

	public GameObject CreateShotVisual(Transform shotTargetXform)
	{
		// The shot spawns at shotPoint's world pose and is then unparented, so it does not follow
		// the crab; it destroys itself after 6 s.
		GameObject shot = Object.Instantiate(shotPrefab, shotPoint.position, shotPoint.rotation, shotPoint);
		shot.GetComponent<EffectSettings>().Target = shotTargetXform.gameObject;
		shot.transform.SetParent(null);
		shot.AddComponent<DestroySelf>().SetLifetime(6f);
		return shot;
	}

	public void SyncCreateShotVisual(byte[] data)
	{
		// The aim point is read from 6 compressed bytes at offset 0 of the packet.
		Vector3 position = JALVIRIOCompression.DecompressVector3From6Bytes(data, 0);
		shotTarget.position = position;
		CreateShotVisual(shotTarget);
	}

	public void CreateShotVisuals(Vector3 shootAtPoint)
	{
		shotTarget.position = shootAtPoint;
		GameObject firstShot = CreateShotVisual(shotTarget);
		// Side shots keep the first shot's distance and turn its direction around the vertical
		// axis: +10, +10, −30 and −10 degrees in turn, giving +10, +20, −10 and −20 degrees from
		// the center shot.
		Vector3 direction = shotTarget.position - firstShot.transform.position;
		float magnitude = direction.magnitude;
		direction /= magnitude;
		direction = Quaternion.Euler(0f, 10f, 0f) * direction;
		shotTargets[0].position = firstShot.transform.position + direction * magnitude;
		CreateShotVisual(shotTargets[0]);
		direction = Quaternion.Euler(0f, 10f, 0f) * direction;
		shotTargets[1].position = firstShot.transform.position + direction * magnitude;
		CreateShotVisual(shotTargets[1]);
		direction = Quaternion.Euler(0f, -30f, 0f) * direction;
		shotTargets[2].position = firstShot.transform.position + direction * magnitude;
		CreateShotVisual(shotTargets[2]);
		direction = Quaternion.Euler(0f, -10f, 0f) * direction;
		shotTargets[3].position = firstShot.transform.position + direction * magnitude;
		CreateShotVisual(shotTargets[3]);
	}

	public void SyncCreateShotVisuals(byte[] data)
	{
		Vector3 shootAtPoint = JALVIRIOCompression.DecompressVector3From6Bytes(data, 0);
		CreateShotVisuals(shootAtPoint);
	}

	public override void BulletHitPlayer(PTTRPlayer player)
	{
		int firstBit = 0;
		bool secondBit = false;
		bool thirdBit = false;
		// All three flags are false, so checkMask is 0 for bullet hits.
		byte checkMask = (byte)((firstBit != 0 ? 1 : 0) | (secondBit ? 2 : 0) | (thirdBit ? 4 : 0));
		EnemyAttackPlayer(shootyWeapon.damageAmountForEnemies, 1f, targetIsPlayer: true, checkMask);
	}

	protected override void SubclassDoKill()
	{
		base.SubclassDoKill();
		if (emissiveMaterialInstance)
		{
			emissiveMaterialInstance.SetFloat(shaderEmission, 0.04f);
		}
		if (crabLight)
		{
			crabLight.m_Intensity = 0f;
		}
		// The move sound is stopped and its object destroyed on death, so it cannot restart.
		soundMoving.Stop(true, false);
		Object.Destroy(soundMoving.gameObject);
	}

	public void CreateAdditionalProximityZone(Vector3 position)
	{
		// Added only before combat, and only when a proximity sphere prefab exists.
		if (!inCombat && proximitySphereParent != null)
		{
			Object.Instantiate(proximitySphereParent, position, Quaternion.identity);
		}
	}

	public override void ClearArenaStuff()
	{
		if (emissiveRenderer)
		{
			Object.Destroy(emissiveRenderer.gameObject);
		}
	}

	[SkipRename]
	public override void LODStateChanged(bool isVisible, int distanceLayer)
	{
		// Because isVisible is forced to true, only a distance layer above 5 hides the non-voxel
		// renderers, and a layer of 5 or less shows them.
		isVisible = true;
		if ((lodIsVisible || lodDistance <= 5) && (!isVisible || distanceLayer > 5))
		{
			if (bodyNonVoxelRenderers != null)
			{
				int count = bodyNonVoxelRenderers.Length;
				for (int i = 0; i < count; i++)
				{
					if (bodyNonVoxelRenderers[i])
					{
						bodyNonVoxelRenderers[i].enabled = false;
					}
				}
			}
			lodIsVisible = false;
			if (!inCombat)
			{
				AnimatorCull(cull: true);
			}
		}
		else if ((!lodIsVisible || lodDistance > 5) && (isVisible || distanceLayer <= 5))
		{
			if (bodyNonVoxelRenderers != null)
			{
				int count = bodyNonVoxelRenderers.Length;
				for (int j = 0; j < count; j++)
				{
					if (bodyNonVoxelRenderers[j])
					{
						bodyNonVoxelRenderers[j].enabled = true;
					}
				}
			}
			lodIsVisible = true;
			if (!inCombat)
			{
				AnimatorCull(cull: false);
			}
		}
		if (lodDistance != distanceLayer)
		{
			lodDistance = distanceLayer;
			if (hasAnimator && thisAnimator)
			{
				// The animator is fully culled only while far away (layer above 5) and attacking;
				// otherwise it always animates.
				if (lodDistance > 5 && isAttacking)
				{
					thisAnimator.cullingMode = Enemy.EnemyFullCullMode;
				}
				else
				{
					thisAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
				}
			}
			// Far crabs drop their rigidbody unless knocked down, and it is recreated once they
			// come back within layer 5.
			if (lodDistance > 5 && thisRigidbody && !IsKnockedDown)
			{
				Object.Destroy(thisRigidbody);
				thisRigidbody = null;
			}
			else if (lodDistance <= 5 && !thisRigidbody)
			{
				RecreateRigidbody();
			}
			if (!inCombat)
			{
				// Outside combat, the vision cone and proximity sphere colliders turn off beyond
				// layer 4; within it they come back only if they want to be active.
				if (lodDistance > 4)
				{
					if (useVisionCone && visionCone)
					{
						visionCone.thisCollider.enabled = false;
						visionCone.cullCollider = true;
					}
					if (useProximitySphere && proximitySphere)
					{
						proximitySphere.thisCollider.enabled = false;
						proximitySphere.cullCollider = true;
					}
				}
				else if (lodDistance <= 4)
				{
					if (useVisionCone && visionCone)
					{
						if (visionCone.colliderWantsToBeActive)
						{
							visionCone.thisCollider.enabled = true;
						}
						visionCone.cullCollider = false;
					}
					if (useProximitySphere && proximitySphere)
					{
						if (proximitySphere.colliderWantsToBeActive)
						{
							proximitySphere.thisCollider.enabled = true;
						}
						proximitySphere.cullCollider = false;
					}
				}
			}
			// An aura appears within layer 4 only in Beneath, and only when the player holds
			// TheSight; this is checked just when the distance layer changes.
			if (!GameManager.IsBeneath || !CharacterManager.player || !CharacterManager.player.HasItem(Beneath.Item.TheSight))
			{
				return;
			}
			if (lodDistance < 4f && !hasAura)
			{
				aura = Object.Instantiate(EntityManager.Instance.auraEffect, GetTargetShootPosition(), Quaternion.identity, base.transform);
				hasAura = true;
			}
			else if (lodDistance >= 4f && hasAura)
			{
				if (aura)
				{
					Object.Destroy(aura);
				}
				hasAura = false;
			}
		}
	}
}
