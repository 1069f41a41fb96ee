/*
 * A giant mage enemy that keeps close to its target and picks between summoning a portal, a staff
 * slam, a ranged staff shot and two melee swings, using cooldown timers and distance to the
 * target. SubclassUpdate counts the cooldowns down while no attack or portal is running, sets the
 * attack range from whichever cooldown is ready, and reports when the target is inside that range;
 * DoAttack then runs the chosen attack as a coroutine that drives the staff glow, lights and
 * particles frame by frame. A portal is built by two coroutines: CreatePortalRoutineA charges and
 * fires, and CreatePortalRoutineB places the portal. In multiplayer the host sends packets so that
 * clients replay both stages, and B on a client receives the host's chosen end point. A minion
 * registered through AddMinion shields the mage, which zeroes its damage and blocks status
 * effects, and the shield state reaches clients as a one-byte sub-state packet.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Implements MinionShieldable, so a minion can attach through AddMinion and RemoveMinion and query
/// ShieldCenter, IsShieldedDead and InterceptorTargets.
/// </summary>
public class EnemyGiantMage : EnemyBeneathMelee, MinionShieldable
{
	[HeaderAttribute("GIANT MAGE")]

	public Transform staffPoint;
	public Transform staffSlamPoint;
	public WeaponGun shootyWeapon;

	public ParticleSystem[] preShootParticles;
	public GameObject[] preShootGameobjects;
	public ParticleSystem[] portalStartParticles;
	public GameObject[] portalStartGameobjects;
	public ParticleSystem[] portalChargeParticles;
	public GameObject[] portalChargeGameobjects;
	public ParticleSystem[] portalShootParticles;
	public Light portalChargeLight;
	public JALVIRIOSoundSource[] portalChargeSounds;
	public Light shootLight;

	public ParticleSystem[] staffParticles;

	public GameObject bubbleShield;
	public Renderer staffGlowRenderer;
	public Color staffStandardColour;
	public Color staffShootColour;
	/// <summary>
	/// Per-instance copy of the staff renderer's second material, made in SubclassEnemyInit so that
	/// glow changes touch only this mage; it is destroyed in SubclassEnemyCleanup.
	/// </summary>
	private Material staffGemMaterial;

	/// <summary>
	/// True from the start of CreatePortalRoutineA until routine B finishes or an interrupt ends
	/// the charge. While it is set, cooldowns and rotation are frozen and SubclassUpdate never asks
	/// to attack.
	/// </summary>
	private bool creatingPortal = false;
	/// <summary>
	/// Set by SubClassModifyDamage or ClientInterruptPortal, and polled by the 8-second charge loop
	/// in CreatePortalRoutineA.
	/// </summary>
	private bool interruptPortal = false;

	/// <summary>
	/// Shield state received from the host. minionShielding is only assigned on the host, so
	/// IsShielded checks both.
	/// </summary>
	private bool clientIsShielded = false;
	private EnemyMinion minionShielding;

	public InterceptorTargets interceptorTargets;
	public GameObject[] staffObjects;

	private const string SoundSlam = "GiantMageSlam";
	private const string SoundRanged = "GiantMageRanged";
	private const string SoundMeleePunch = "GiantMageMeleePunch";
	private const string SoundMeleeStaff = "GiantMageMeleeStaff";
	private const string SoundPortalFire = "GiantMagePortalFire";
	private const string SoundGiantMageStaffHit = "GiantMageStaffHit";
	private const string SoundGiantMagePunchHit = "GiantMagePunchHit";

	protected readonly static int AnimationSpeedZ = Animator.StringToHash("SpeedZ");
	protected readonly static int AnimationStartPortal = Animator.StringToHash("StartPortal");
	protected readonly static int AnimationFirePortal = Animator.StringToHash("FirePortal");
	protected readonly static int AnimationShoot = Animator.StringToHash("Shoot");
	protected readonly static int AnimationMelee1 = Animator.StringToHash("Melee1");
	protected readonly static int AnimationMelee2 = Animator.StringToHash("Melee2");
	protected readonly static int AnimationStaffSlam = Animator.StringToHash("StaffSlam");
	protected readonly static int AnimationImpactHeadLeftRight = Animator.StringToHash("SnapLeftRight");
	protected readonly static int AnimationImpactHeadBack = Animator.StringToHash("SnapBack");
	protected readonly static int AnimationInterrupt = Animator.StringToHash("Interrupt");

	/// <summary>
	/// These indices are sent through SyncSound and matched in ClientPlaySound.
	/// </summary>
	private const byte SoundIndex_SoundSlam = 0;
	private const byte SoundIndex_SoundMeleePunch = 2;
	private const byte SoundIndex_SoundMeleeStaff = 3;

	const float StaffGlowMin = 0.1f;
	const float StaffPortalGlowMax = 25f;
	const float StaffShootGlowMax = 15f;
	const float StaffPortalLightIntensity = 3f;
	const float StaffShootLightIntensity = 1.7f;

	private static int shaderEmissionColour = Shader.PropertyToID("_EmissionColor");
	private static int shaderColour = Shader.PropertyToID("_Color");

	private static Color Black = new Color(0f, 0f, 0f, 1f);

	private float timeUntilCanAttack = 1f;

	private const float AttackRangeRanged = 25f;
	private const float AttackRangeMelee = 5f;
	private const float AttackRangeSlam = 10f;
	private const float AttackRangePortal = 5f;

	private int numPortalsCreated = 0;

	/// <summary>
	/// Looked up with the portal count after it is incremented, clamped to the last index: the
	/// first portal gives a 60-second wait, the second 120, and the third and every later one 150.
	/// </summary>
	private static float[] MinTimeBetweenPortals = new float[] { 10f, 60f, 120f, 150f };
	private float timeUntilAbleToCreatePortal = 10f;
	private const float MinTimeBetweenShots = 12f;
	private float timeUntilAbleToShoot = 0f;
	private const float MinTimeBetweenSlams = 10f;
	private float timeUntilAbleToSlam = 0f;
	private const float TimeBetweenRegularAttacks = 3f;

	private float timeUntilAlertEnemies = 2f;

	private float distanceToTarget = 0f;
	public VoxelWeapon[] customLeftHandVoxelWeapons;
	private bool wasStoppedBeforeEntangle;

	private JALVIRIOSoundSource chargeAttackSource;
	private bool chargeAttackSoundPlaying = false;

	/// <summary>
	/// SetDestination rejects any destination farther than this from the shielding minion.
	/// </summary>
	private const float MaxMinionRange = 24f;

	protected override void SubclassEnemyInit()
	{
		base.SubclassEnemyInit();

		// sharedMaterials hands back an array, so slot 1 is swapped for the new copy and the whole
		// array is assigned back to the renderer.
		Material[] glowMaterials = staffGlowRenderer.sharedMaterials;
		staffGemMaterial = new Material(glowMaterials[1]);
		glowMaterials[1] = staffGemMaterial;
		staffGlowRenderer.sharedMaterials = glowMaterials;

		// SubclassUpdate overwrites avoidPlayer and chasePlayer every frame, so these values only
		// hold until the first update.
		chasePlayer = false;
		avoidPlayer = true;
		// The mage runs its own cooldowns in SubclassUpdate and DoAttack, and this sets the first
		// general attack delay to 4 seconds.
		handleAttackTimingBySelf = true;
		timeUntilCanAttack = 4f;

		forceFootstepSound = true;

		resumeMovingIfFarFromTarget = true;

		if (shootyWeapon)
		{
			// Links the held gun to this enemy before marking it held; the ranged attack fires it
			// with StartAttacking.
			shootyWeapon.characterHolding = this;
			shootyWeapon.SetHeld(true);
		}

		// Registered here and removed in SubclassEnemyCleanup.
		CharacterManager.giantMages.Add(this);
	}

	protected override void SubclassEnemyCleanup()
	{
		base.SubclassEnemyCleanup();

		CharacterManager.giantMages.Remove(this);

		if (staffGemMaterial != null)
		{
			DestroyImmediate(staffGemMaterial);
			staffGemMaterial = null;
		}
	}

	protected override void SubclassAnimatorSetup()
	{

	}

	protected override void SubclassEntangle()
	{
		// Records whether the mage was already stopped, so that SubclassUnentangle only resumes
		// movement if it was moving before.
		wasStoppedBeforeEntangle = stopped;

		if (stopped == false)
		{
			StopMoving(true);
		}

		if (navMeshAgent)
		{
			// An active off-mesh link traversal is completed before the path is released and the
			// agent disabled.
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

		// Freezes the pose. The coroutine timers in this class also pause while isEntangled is
		// true.
		thisAnimator.speed = 0f;
	}

	protected override void SubclassUnentangle()
	{
		thisAnimator.speed = 1f;

		if (wasStoppedBeforeEntangle == false)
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

	protected override bool SubclassUpdate()
	{
		float deltaTime = Time.deltaTime;

		if (Target != null)
		{
			// Nearby enemies are first alerted 2 seconds after a target appears, then every 10
			// seconds.
			timeUntilAlertEnemies -= deltaTime;
			if (timeUntilAlertEnemies < 0f)
			{
				timeUntilAlertEnemies = 10f;
				AlertEnemiesInRange(15f);
			}
		}

		// Movement drops to 30% speed while anything occupies the interceptor targets.
		if (interceptorTargets.numOccupiers > 0)
		{
			speedMod = 0.3f;
		}
		else
		{
			speedMod = 1f;
		}

		avoidPlayer = false;
		chasePlayer = true;
		canRotate = !creatingPortal;

		var outReturn = false;
		if (creatingPortal == false)
		{
			// The cooldowns only count down while no attack is running, so the time spent
			// attacking does not count toward them.
			if (isAttacking == false)
			{
				timeUntilCanAttack -= deltaTime;
				timeUntilAbleToShoot -= deltaTime;
				timeUntilAbleToSlam -= deltaTime;
				timeUntilAbleToCreatePortal -= deltaTime;
			}

			timeUntilNextAttack = Mathf.Min(timeUntilCanAttack, timeUntilAbleToShoot, timeUntilAbleToSlam, timeUntilAbleToCreatePortal);

			if (Target != null)
			{
				distanceToTarget = PrideTor.Distance(GetTargetPosition(), target.GetTargetPosition());

				// The range is 25 if the shot is ready, otherwise 10 if the slam is ready,
				// otherwise 5. Example: the shot is cooling, the slam is ready and the target is 8
				// away, so the range is 10 and the method returns true.
				attackRange = timeUntilAbleToShoot <= 0f ? AttackRangeRanged : (timeUntilAbleToSlam <= 0f ? AttackRangeSlam : AttackRangeMelee);

				outReturn = distanceToTarget < attackRange;
			}
		}

		// Always false while a portal is in progress.
		return outReturn && creatingPortal == false;
	}

	protected override bool SubClassEnemyUpdateWithTarget()
	{
		return false;
	}

	public override void AnimateImpact(bool impactHead, bool impactBody, float impactAnimationAmount,
	   Vector3 hitFromPoint, float damage = 0, int impactMeta = 0)
	{
		// Impacts are ignored entirely while stunned, including the combat start below.
		if (stunned)
		{
			return;
		}

		// On the host or in single player, the first damaging hit starts combat.
		if (NetworkManager.IsSinglePlayerOrHost && !inCombat && damage > 0)
		{
			StartCombat(0.3f, true, 15f);
		}

		if (!IsKnockedDown && hasAnimator && thisAnimator.isInitialized)
		{
			impactAnimating = true;
			// The hit point is nudged 0.4 forward, converted to local space, flattened and
			// normalised to get a horizontal hit direction.
			Vector3 hitDirectionLocalSpace = transform.InverseTransformPoint(hitFromPoint + transform.forward * 0.4f);
			hitDirectionLocalSpace.y = 0f;
			hitDirectionLocalSpace.Normalize();
			SetImpactAnimation(hitDirectionLocalSpace * impactAnimationAmount, impactHead, impactBody);
			StartCoroutine(EndImpactAnimation());
		}
	}

	protected override void SetImpactAnimation(Vector3 hitDirectionLocal, bool impactHead, bool impactBody)
	{
		// Sideways hits are amplified and mirrored. Example: a local x of 0.2 becomes 0.8 and is
		// then sent as -0.8. A negative z, meaning a hit from behind, is clamped to 0.
		hitDirectionLocal.x *= 4f;
		hitDirectionLocal.x = -Mathf.Clamp(hitDirectionLocal.x, -1f, 1f);
		hitDirectionLocal.z = Mathf.Clamp(hitDirectionLocal.z, 0f, 1f);
		thisAnimator.SetFloat(AnimationImpactHeadLeftRight, hitDirectionLocal.x);
		thisAnimator.SetFloat(AnimationImpactHeadBack, hitDirectionLocal.z);
		SetAnimatorLayerWeight(AnimationLayerImpact, 1f);
	}

	protected override bool IsAnimatorImpactLayerNotReadyToReduce()
	{
		return false;
	}

	//we can be shielded
	public void AddMinion(EnemyMinion minion)
	{
		// Only the host records the minion. Clients learn the shield state from the sub-state
		// packet.
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			minionShielding = minion;

			StartCoroutine(ShowShield());

			canSetOnFire = false;
			canPoison = false;
			canEntangle = false;
			canShock = false;
		}
	}

	IEnumerator ShowShield()
	{
		// Waits one second before showing the bubble; if the minion is removed during that second,
		// IsShielded is false and nothing is shown.
		float t = 1f;
		while (t > 0)
		{
			t -= Time.deltaTime;
			yield return null;
		}

		if (IsShielded())
		{
			// The packet is only sent when the bubble is currently hidden, so a bubble that is
			// already visible is not synced again.
			if (bubbleShield.activeSelf == false && NetworkManager.IsMultiplayerAndHost)
			{
				byte[] data = new byte[] { 1 };
				CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemySubStateSync, data);
			}

			bubbleShield.SetActive(true);
		}
	}

	public void RemoveMinion(EnemyMinion minion)
	{
		// Unlike AddMinion, this runs on any peer. It hides the bubble and re-enables the status
		// effects, and the host also notifies clients.
		minionShielding = null;

		bubbleShield.SetActive(false);

		if (NetworkManager.IsMultiplayerAndHost)
		{
			byte[] data = new byte[] { 0 };
			CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemySubStateSync, data);
		}

		canSetOnFire = true;
		canPoison = true;
		canEntangle = true;
		canShock = true;
	}

	public Vector3 ShieldCenter()
	{
		Vector3 pos;
		if (bubbleShield)
		{
			pos = bubbleShield.transform.position;
			pos.y += 1f;
		}
		else
		{
			pos = transform.position;
			pos.y += 1f;
		}
		return pos;
	}

	public bool IsShielded()
	{
		return minionShielding != null || clientIsShielded;
	}

	/// <summary>
	/// Only one minion can shield the mage at a time.
	/// </summary>
	public bool CanBeShielded()
	{
		return minionShielding == null;
	}

	[ContextMenu("CreatePortal")]
	public void DoCreatePortal()
	{
		// A call while a portal is already in progress is ignored. The shot is pushed back 14
		// seconds so that it cannot fire right after the portal.
		if (creatingPortal == false)
		{
			timeUntilAbleToShoot = MinTimeBetweenShots + 2f;
			numPortalsCreated++;
			// Example: when numPortalsCreated becomes 1, the index is min(1, 3) = 1, so the next
			// portal waits 60 seconds.
			timeUntilAbleToCreatePortal = MinTimeBetweenPortals[Mathf.Min(numPortalsCreated, MinTimeBetweenPortals.Length - 1)];

			StartCoroutine(CreatePortalRoutineA());
		}
	}

	private void PlayChargeAttackVoice()
	{
		// Sets attack parameter slot 3 to 7 before playing. The returned source is kept so that
		// StopChargeAttackVoice and SubclassDoKill can stop it.
		attackSoundTypeParameterValues[3] = 7f;
		chargeAttackSource = JALVIRIOSoundManager.PlayOneShot(Enemy.enemyAttackSoundObject, Vector3.zero, headTransform, 1f, 1f, 200f, 1f, true,
		   JALVIRIOSoundManager.SoundType.Effect, true, true, Enemy.AttackSoundTypeParameterNames, attackSoundTypeParameterValues, true, true, false, null);
		chargeAttackSoundPlaying = true;
	}

	private void StopChargeAttackVoice()
	{
		if (chargeAttackSource)
		{
			chargeAttackSource.Stop(true, false);
		}
		chargeAttackSoundPlaying = false;
	}

	/// <summary>
	/// These three are client entry points that replay the host's portal stages from packets.
	/// </summary>
	public void ClientCreatePortalRoutineA()
	{
		StartCoroutine(CreatePortalRoutineA(true));
	}

	public void ClientCreatePortalRoutineB(byte[] data)
	{
		// Reads the portal end point that the host packed into 6 bytes in CreatePortalRoutineB.
		Vector3 usePortalPosition = JALVIRIOCompression.DecompressVector3From6Bytes(data, 0);
		StartCoroutine(CreatePortalRoutineB(usePortalPosition, true));
	}

	public void ClientInterruptPortal()
	{
		interruptPortal = true;
	}

	/// <summary>
	/// The stages run in order: a 1-second wind-up, an 8-second charge with rising glow, the fire
	/// trigger, a 1-second wait, then routine B. With precalcedPosition true (clients), B is not
	/// started here and waits for the host's packet.
	/// </summary>
	protected IEnumerator CreatePortalRoutineA(bool precalcedPosition = false)
	{
		if (NetworkManager.IsMultiplayerAndHost)
		{
			CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex,
			   PTTRNet.RFCEP_RELIABLE_GiantMageCreatePortalRoutineA, CharacterManager.EmptyByteArray);
		}

		interruptPortal = false;
		creatingPortal = true;

		// The mage stands still and cannot move for the whole portal sequence; movement returns
		// only in the interrupt branch or at the end of B.
		StopMoving(true);

		canMove = false;
		PlayChargeAttackVoice();

		SetAnimationTrigger(AnimationStartPortal);

		CreatePortalStartEffects();
		CreatePortalChargeEffects();
		portalChargeSounds[0].Play();

		float t = 1f;
		while (t > 0f)
		{
			if (isEntangled == false)
			{
				t -= Time.deltaTime;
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

		staffGemMaterial.SetColor(shaderColour, staffStandardColour);
		staffGemMaterial.SetColor(shaderEmissionColour, Black);
		portalChargeLight.intensity = 0f;
		portalChargeLight.enabled = true;

		t = 8f;
		while (t > 0f)
		{
			if (isDead || interruptPortal)
			{
				break;
			}

			// Quadratic ramp of the glow. Example: t=8 gives 0, t=4 gives 0.25 and t=0 gives 1.
			float mod = Mathf.Pow(1f - t * 0.125f, 2f);
			staffGemMaterial.SetColor(shaderEmissionColour, staffStandardColour * StaffPortalGlowMax * mod);
			portalChargeLight.intensity = StaffPortalLightIntensity * mod;

			if (isEntangled == false)
			{
				t -= Time.deltaTime;
			}
			if (isDead)
			{
				break;
			}
			yield return null;
		}

		// Interrupt or death ends the routine. Only an interrupt while alive restores movement and
		// clears creatingPortal; on death those flags are left as they are.
		if (isDead || interruptPortal)
		{
			if (interruptPortal && NetworkManager.IsMultiplayerAndHost)
			{
				CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex,
				   PTTRNet.RFCEP_RELIABLE_GiantMageInterruptPortal, CharacterManager.EmptyByteArray);
			}

			staffGemMaterial.SetColor(shaderEmissionColour, Black);
			portalChargeLight.intensity = 0f;
			if (interruptPortal && !isDead)
			{
				if (hasAnimator)
				{
					SetAnimationTrigger(AnimationInterrupt);
				}

				// Here it only switches off the charge particles and objects.
				CreatePortalShootEffects();

				canMove = true;
				StartMoving();

				portalChargeSounds[0].Stop(true, false);

				interruptPortal = false;
				creatingPortal = false;

				if (isAttacking)
				{
					StopAttacking();
				}

				StopChargeAttackVoice();
			}
			yield break;
		}

		staffGemMaterial.SetColor(shaderEmissionColour, staffStandardColour * StaffPortalGlowMax);

		StopChargeAttackVoice();

		SetAnimationTrigger(AnimationFirePortal);
		JALVIRIOSoundManager.PlayOneShot(SoundPortalFire, staffPoint.position, JALVIRIOSoundManager.SoundType.Effect);

		t = 1f;
		while (t > 0)
		{
			if (isEntangled == false)
			{
				t -= Time.deltaTime;
			}
			if (isDead)
			{
				break;
			}
			yield return null;
		}

		if (isDead)
		{
			staffGemMaterial.SetColor(shaderEmissionColour, Black);
			portalChargeLight.intensity = 0f;
			yield break;
		}

		// Clients skip this step and start B from ClientCreatePortalRoutineB with the host's
		// point.
		if (precalcedPosition == false)
		{
			StartCoroutine(CreatePortalRoutineB(PrideTor.Vector3Zero, precalcedPosition));
		}
	}

	protected IEnumerator CreatePortalRoutineB(Vector3 usePortalPosition, bool precalcedPosition = false)
	{
		// Chosen locally on each peer. It only affects placement on the host and which portal
		// entity the host spawns.
		bool isSky = UnityEngine.Random.value < 0.5f;

		CreatePortalShootEffects();

		Vector3 portalStart = staffPoint.position;
		Vector3 portalEnd;
		Vector3 direction;

		if (precalcedPosition)
		{
			portalEnd = usePortalPosition;
			direction = portalEnd - portalStart;
			float dist = direction.magnitude;
			direction /= dist;
		}
		else
		{
			// Picks a random point in front of the staff: 1 to 5 forward and up to 4 to either
			// side, plus 1 to 3 up for sky portals. Ground portals are instead snapped to the
			// nearest walkable point and raised by 1.
			bool outsideMap = false;
			do
			{
				if (isSky)
				{
					portalEnd = portalStart
						+ transform.forward * (UnityEngine.Random.Range(1f, 5f)) + transform.up * (UnityEngine.Random.Range(1f, 3f))
						+ transform.right * (UnityEngine.Random.Range(-4f, 4f));
				}
				else
				{
					portalEnd = portalStart
						+ transform.forward * (UnityEngine.Random.Range(1f, 5f))
						+ transform.right * (UnityEngine.Random.Range(-4f, 4f));
					portalEnd = ModuleLevelGenerator.GetNearestWalkablePoint(portalEnd)
						+ new Vector3(0f, 1f, 0f);
				}

				direction = portalEnd - portalStart;
				float dist = direction.magnitude;
				direction /= dist;

				outsideMap = false;

				RaycastHit hit;
				// A blocking hit within 4 units makes the loop wait a frame and try a new random
				// point. A hit beyond 4 units recomputes portalEnd from the hit distance.
				if (Physics.Raycast(portalStart + transform.forward * 0.3f, direction, out hit, dist, LayerManager.StaticAndDynamicDefaultAndDoorMask))
				{
					if (hit.distance > 4f)
					{
						portalEnd = portalStart + (direction * hit.distance * -1f);
					}
					else
					{
						outsideMap = true;
						yield return null;
					}
				}
			}
			while (outsideMap);

			// The host sends the final end point so that clients place the beam at the same spot.
			if (NetworkManager.IsMultiplayerAndHost)
			{
				CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex,
				   PTTRNet.RFCEP_RELIABLE_GiantMageCreatePortalRoutineB, JALVIRIOCompression.CompressVector3To6Bytes(portalEnd));
			}
		}

		// The beam is created on every peer; the portal entity below is created only on the host
		// or in single player.
		EntityManager.CreateGiantMagePortalBeam(portalStart, portalEnd, false);

		// The portal is rotated to face away from the target on the horizontal plane. Without a
		// target it uses the flattened beam direction.
		if (Target != null)
		{
			direction = Target.GetTargetPosition() - portalEnd;
			direction.Normalize();
		}
		direction.y = 0f;

		if (NetworkManager.IsSinglePlayerOrHost)
		{
			if (isSky)
			{
				EntityManager.CreateGiantMagePortalSky(portalEnd, Quaternion.LookRotation(-direction), this, faction, true);
			}
			else
			{
				EntityManager.CreateGiantMagePortalGround(portalEnd, Quaternion.LookRotation(-direction), this, faction, true);
			}
		}

		portalChargeSounds[0].Stop(true, false);

		float t = 3f;
		while (t > 0)
		{
			// Quadratic fade over 3 seconds. Example: t=3 gives 1, t=1.5 gives 0.25 and t=0 gives
			// 0.
			float mod = Mathf.Pow(t * 0.33333334f, 2f);
			staffGemMaterial.SetColor(shaderEmissionColour, staffStandardColour * StaffPortalGlowMax * mod);
			portalChargeLight.intensity = StaffPortalLightIntensity * mod;
			if (isEntangled == false)
			{
				t -= Time.deltaTime;
			}
			if (isDead)
			{
				break;
			}
			yield return null;
		}

		portalChargeLight.intensity = 0f;
		portalChargeLight.enabled = false;
		staffGemMaterial.SetColor(shaderEmissionColour, Black);

		if (isDead)
		{
			yield break;
		}

		// The normal end of the portal sequence. This StopAttacking call ends the attack that
		// DoAttack started when it chose the portal.
		canMove = true;
		StartMoving();
		creatingPortal = false;
		if (isAttacking)
		{
			StopAttacking();
		}
	}


	/// <summary>
	/// Effects switch through three phases. Each of the two later methods switches off the previous
	/// phase's emission and objects.
	/// </summary>
	private void CreatePortalStartEffects()
	{
		for (int i = 0; i < portalStartParticles.Length; i++)
		{
			ParticleSystem.EmissionModule em = portalStartParticles[i].emission;
			em.enabled = true;
		}
		for (int i = 0; i < portalStartGameobjects.Length; i++)
		{
			portalStartGameobjects[i].SetActive(true);
		}
	}

	private void CreatePortalChargeEffects()
	{
		for (int i = 0; i < portalStartParticles.Length; i++)
		{
			ParticleSystem.EmissionModule em = portalStartParticles[i].emission;
			em.enabled = false;
		}
		for (int i = 0; i < portalStartGameobjects.Length; i++)
		{
			portalStartGameobjects[i].SetActive(false);
		}

		for (int i = 0; i < portalChargeParticles.Length; i++)
		{
			ParticleSystem.EmissionModule em = portalChargeParticles[i].emission;
			em.enabled = true;
		}
		for (int i = 0; i < portalChargeGameobjects.Length; i++)
		{
			portalChargeGameobjects[i].SetActive(true);
		}
	}

	private void CreatePortalShootEffects()
	{
		for (int i = 0; i < portalChargeParticles.Length; i++)
		{
			ParticleSystem.EmissionModule em = portalChargeParticles[i].emission;
			em.enabled = false;
		}
		for (int i = 0; i < portalChargeGameobjects.Length; i++)
		{
			portalChargeGameobjects[i].SetActive(false);
		}
	}

	public void SyncSubState()
	{
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			// Bit 0 holds the shield flag; ClientSyncSubState reads the same bit.
			byte[] data = new byte[1];

			if (IsShielded())
			{
				data[0] |= 1;
			}

			CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemySubStateSync, data);
		}
	}

	public override void ClientSyncSubState(byte[] data)
	{
		// The client only applies a change, so repeated packets with the same state do nothing.
		bool newShieldState = (data[0] & 1) == 1;

		if (clientIsShielded != newShieldState)
		{
			clientIsShielded = newShieldState;
			bubbleShield.SetActive(newShieldState);
			
			canSetOnFire = !newShieldState;
			canPoison = !newShieldState;
			canEntangle = !newShieldState;
			canShock = !newShieldState;
		}
	}

	protected override void SetMovementAnimation()
	{
		if (hasAnimator)
		{
			if (1f != thisAnimator.speed)
			{
				thisAnimator.speed = 1f;
			}

			Vector3 vel = Velocity;
			float sqrMag = vel.sqrMagnitude;

			if (sqrMag < 0.01f)
			{
				if (thisAnimator.isInitialized)
				{
					animatorVelocity = 0f;
					thisAnimator.SetFloat(AnimationVelocity, animatorVelocity);
				}
			}
			else
			{
				// The animation speed eases toward the actual speed times MaxSpeedRCP at a rate of
				// 10 per second, then passes through the curve 1-(1-v)^2. Example: v=0.5 gives
				// 0.75.
				currentAnimationVelocity = Mathf.Lerp(currentAnimationVelocity, Mathf.Sqrt(sqrMag) * MaxSpeedRCP, 10f * Time.deltaTime);
				if (thisAnimator.isInitialized)
				{
					animatorVelocity = 1f - Mathf.Pow(1f - currentAnimationVelocity, 2f);
					thisAnimator.SetFloat(AnimationVelocity, animatorVelocity);
				}
			}
		}
	}

	protected override void SubclassAnimatorBinds()
	{

	}

	[Beebyte.Obfuscator.SkipRenameAttribute]
	public override void DoAttackDamage(float damage)
	{
		if (damage > 0)
		{
			waitingForAttackDamage = false;
		}
	}

	[Beebyte.Obfuscator.SkipRenameAttribute]
	public override void DoWooshSound(float sound)
	{
		// On the host or in single player the sound is skipped when no attack is running. Clients
		// always continue, and for them the punch weapon is started whenever the value is
		// positive.
		if (isAttacking == false && NetworkManager.IsMultiplayerAndNotHost == false)
		{
			return;
		}

		if (IsKnockedDown == false)
		{
			if (sound > 0)
			{
				if (leftHandPunchWeapon.isAttacking || NetworkManager.IsMultiplayerAndNotHost)
				{
					leftHandPunchWeapon.StartAttackingEnemy();
				}
			}
		}
	}

	public override void SetDestination(Vector3 destination)
	{
		// Keeps the mage within 24 units of its shielding minion by refusing destinations beyond
		// that.
		if (minionShielding != null && PrideTor.Distance(destination, minionShielding.GetTargetPosition()) > MaxMinionRange)
		{
			return;
		}

		base.SetDestination(destination);
	}

	public override void ClientPlaySound(byte[] data, int dataLength)
	{
		// Maps the synced index to a sound; any other value plays nothing.
		if (data[0] == SoundIndex_SoundSlam)
		{
			JALVIRIOSoundManager.PlayOneShot(SoundSlam, staffPoint.position, JALVIRIOSoundManager.SoundType.Effect);
		}
		else if (data[0] == SoundIndex_SoundMeleePunch)
		{
			JALVIRIOSoundManager.PlayOneShot(SoundMeleePunch, staffPoint.position, JALVIRIOSoundManager.SoundType.Effect);
		}
		else if (data[0] == SoundIndex_SoundMeleeStaff)
		{
			JALVIRIOSoundManager.PlayOneShot(SoundMeleeStaff, staffPoint.position, JALVIRIOSoundManager.SoundType.Effect);
		}
	}

	protected override IEnumerator DoAttack(bool lunge)
	{
		isAttacking = true;

		lastAttackTime = Time.time;
		waitingForAttackDamage = true;

		// The checks run in order: portal if ready and the target is beyond 5; else slam if ready
		// and the target is within 10; else the shot if ready and the target is beyond 10; else
		// melee. Example: at 20 units with the portal cooling and both slam and shot ready, the
		// slam check fails and the ranged shot runs.
		bool createPortal = (timeUntilAbleToCreatePortal <= 0) && distanceToTarget > AttackRangeMelee;
		bool slamAttack = (timeUntilAbleToSlam <= 0) && distanceToTarget <= AttackRangeSlam;
		bool rangedAttack = (timeUntilAbleToShoot <= 0) && distanceToTarget > AttackRangeSlam;

		// On a non-host peer every attack runs as the ranged branch.
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			createPortal = false;
			slamAttack = false;
			rangedAttack = true;
		}

		// Each cooldown is raised to at least 1 second, so no other attack becomes ready the
		// moment this one ends.
		if (timeUntilAbleToCreatePortal < 1f) { timeUntilAbleToCreatePortal = 1f; }
		if (timeUntilAbleToSlam < 1f) { timeUntilAbleToSlam = 1f; }
		if (timeUntilAbleToShoot < 1f) { timeUntilAbleToShoot = 1f; }

		if (timeUntilCanAttack < 1f) { timeUntilCanAttack = 1f; }

		if (createPortal)
		{
			// DoAttack returns right away, but isAttacking stays set until the portal routines
			// call StopAttacking.
			DoCreatePortal();
		}
		else
		{
			float t;
			float effectT;
			float delayForceT;

			if (slamAttack)
			{
				// The slam takes about 0.2 seconds of wait, a 0.1-second glow ramp, two 0.1-second
				// holds, the slam effect, a 0.2-second fade, 0.2 seconds more, the explosion, then
				// 1.5 seconds of recovery.
				timeUntilAbleToSlam = MinTimeBetweenSlams;

				PlayAttackSound(3, true);

				SetAnimationTrigger(AnimationStaffSlam, true);

				JALVIRIOSoundManager.PlayOneShot(SoundSlam, staffSlamPoint.position, JALVIRIOSoundManager.SoundType.Effect);
				SyncSound(SoundIndex_SoundSlam);

				staffGemMaterial.SetColor(shaderColour, staffStandardColour);
				staffGemMaterial.SetColor(shaderEmissionColour, Black);
				shootLight.intensity = 0f;
				shootLight.enabled = true;

				t = 0.2f;
				while (t > 0)
				{
					if (isEntangled == false)
					{
						t -= Time.deltaTime;
					}
					if (isDead)
					{
						break;
					}
					yield return null;
				}

				for (int i = 0; i < preShootParticles.Length; i++)
				{
					ParticleSystem.EmissionModule em = preShootParticles[i].emission;
					em.enabled = true;
				}
				for (int i = 0; i < preShootGameobjects.Length; i++)
				{
					preShootGameobjects[i].SetActive(true);
				}

				t = 0.1f;
				while (t > 0)
				{
					if (isDead)
					{
						break;
					}

					// Example: t=0.1 gives 0, t=0.05 gives 0.5 and t=0 gives 1, blending the gem
					// toward the shoot colour.
					float mod = (1f - t * 10f);
					Color col = Color.LerpUnclamped(staffStandardColour, staffShootColour, mod);
					staffGemMaterial.SetColor(shaderColour, col);
					staffGemMaterial.SetColor(shaderEmissionColour, col * (StaffShootGlowMax * mod));

					shootLight.intensity = StaffShootLightIntensity * Mathf.Pow(mod, 2f);

					if (isEntangled == false)
					{
						t -= Time.deltaTime;
					}

					if (isDead)
					{
						break;
					}

					yield return null;
				}

				if (isDead)
				{
					staffGemMaterial.SetColor(shaderEmissionColour, Black);
					shootLight.intensity = 0f;
					yield break;
				}

				shootLight.intensity = StaffShootLightIntensity;
				staffGemMaterial.SetColor(shaderColour, staffShootColour);
				staffGemMaterial.SetColor(shaderEmissionColour, staffShootColour * StaffShootGlowMax);

				t = 0.1f;
				while (t > 0)
				{
					if (isEntangled == false)
					{
						t -= Time.deltaTime;
					}
					if (isDead)
					{
						break;
					}
					yield return null;
				}

				if (isDead)
				{
					staffGemMaterial.SetColor(shaderEmissionColour, Black);
					shootLight.intensity = 0f;
					yield break;
				}

				t = 0.1f;
				while (t > 0)
				{
					if (isEntangled == false)
					{
						t -= Time.deltaTime;
					}
					if (isDead)
					{
						break;
					}
					yield return null;
				}

				if (isDead)
				{
					staffGemMaterial.SetColor(shaderEmissionColour, Black);
					shootLight.intensity = 0f;
					yield break;
				}

				EntityManager.CreateGiantMageSlam(staffSlamPoint.position, true);

				effectT = 1f;
				t = 0.2f;
				while (t > 0)
				{
					Color col = Color.LerpUnclamped(staffStandardColour, staffShootColour, effectT);
					staffGemMaterial.SetColor(shaderColour, col);
					staffGemMaterial.SetColor(shaderEmissionColour, col * (StaffShootGlowMax * effectT));

					shootLight.intensity = StaffShootLightIntensity * Mathf.Pow(effectT, 2f);

					if (isEntangled == false)
					{
						t -= Time.deltaTime;
					}

					if (isDead)
					{
						break;
					}

					// Falls at 5 per second, so the glow reaches 0 by the end of the 0.2-second
					// loop.
					effectT -= (Time.deltaTime * 5f);
					if (effectT < 0f) { effectT = 0f; }

					yield return null;
				}

				delayForceT = 0.2f;
				while (delayForceT > 0)
				{
					if (isEntangled == false)
					{
						delayForceT -= Time.deltaTime;
					}
					if (isDead)
					{
						break;
					}
					yield return null;
				}

				if (isDead)
				{
					staffGemMaterial.SetColor(shaderEmissionColour, Black);
					shootLight.intensity = 0f;
					yield break;
				}

				// The damaging explosion lands about 0.2 seconds after the slam effect, with this
				// mage passed as its source.
				EntityManager.GeneralExplosion(staffSlamPoint.position, 10f, false, true, false,
				   false, 0f, 20f, 15f, this, false, 2.3f, false, false, 0f, 0f);

				staffGemMaterial.SetColor(shaderColour, staffStandardColour);
				staffGemMaterial.SetColor(shaderEmissionColour, Black);
				shootLight.intensity = 0f;
				shootLight.enabled = false;

				if (isDead)
				{
					yield break;
				}

				for (int i = 0; i < preShootParticles.Length; i++)
				{
					ParticleSystem.EmissionModule em = preShootParticles[i].emission;
					em.enabled = false;
				}
				for (int i = 0; i < preShootGameobjects.Length; i++)
				{
					preShootGameobjects[i].SetActive(false);
				}

				t = 1.5f;
				while (t > 0)
				{
					if (isEntangled == false)
					{
						t -= Time.deltaTime;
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

			}
			else if (rangedAttack)
			{
				// The host tells clients to run the attack. Clients always take this ranged
				// branch.
				if (NetworkManager.IsMultiplayerAndHost)
				{
					CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, 
						PTTRNet.RFCEP_RELIABLE_SyncDoAttack, CharacterManager.EmptyByteArray);
				}

				// The shot takes 0.5 seconds of wait, a 0.65-second glow ramp, a 0.45-second hold,
				// 0.2 seconds more, the shot, a 0.5-second fade, then 1.5 seconds of recovery.
				timeUntilAbleToShoot = MinTimeBetweenShots;

				PlayAttackSound(4);

				thisAnimator.SetTrigger(AnimationShoot);

				JALVIRIOSoundManager.PlayOneShot(SoundRanged, staffPoint.position, JALVIRIOSoundManager.SoundType.Effect);

				staffGemMaterial.SetColor(shaderColour, staffStandardColour);
				staffGemMaterial.SetColor(shaderEmissionColour, Black);
				shootLight.intensity = 0f;
				shootLight.enabled = true;

				delayForceT = 0.5f;
				while (delayForceT > 0)
				{
					if (isEntangled == false)
					{
						delayForceT -= Time.deltaTime;
					}
					if (isDead)
					{
						break;
					}
					yield return null;
				}

				if (isDead)
				{
					shootLight.enabled = false;
					yield break;
				}

				for (int i = 0; i < preShootParticles.Length; i++)
				{
					ParticleSystem.EmissionModule em = preShootParticles[i].emission;
					em.enabled = true;
				}
				for (int i = 0; i < preShootGameobjects.Length; i++)
				{
					preShootGameobjects[i].SetActive(true);
				}

				delayForceT = 0.65f;
				while (delayForceT > 0)
				{
					if (isDead)
					{
						break;
					}

					// 1.5384616 is 1/0.65, so mod climbs from 0 to 1 across the 0.65-second ramp.
					float mod = (1f - delayForceT * 1.5384616f);
					Color col = Color.LerpUnclamped(staffStandardColour, staffShootColour, mod);
					staffGemMaterial.SetColor(shaderColour, col);
					staffGemMaterial.SetColor(shaderEmissionColour, col * (StaffShootGlowMax * mod));

					shootLight.intensity = StaffShootLightIntensity * Mathf.Pow(mod, 2f);

					if (isEntangled == false)
					{
						delayForceT -= Time.deltaTime;
					}

					if (isDead)
					{
						break;
					}

					yield return null;
				}

				if (isDead)
				{
					staffGemMaterial.SetColor(shaderEmissionColour, Black);
					shootLight.intensity = 0f;
					shootLight.enabled = false;
					yield break;
				}

				shootLight.intensity = StaffShootLightIntensity;
				staffGemMaterial.SetColor(shaderColour, staffShootColour);
				staffGemMaterial.SetColor(shaderEmissionColour, staffShootColour * StaffShootGlowMax);

				delayForceT = 0.45f;
				while (delayForceT > 0)
				{
					if (isEntangled == false)
					{
						delayForceT -= Time.deltaTime;
					}

					if (isDead)
					{
						break;
					}

					yield return null;
				}

				if (isDead)
				{
					staffGemMaterial.SetColor(shaderEmissionColour, Black);
					shootLight.intensity = 0f;
					shootLight.enabled = false;
					yield break;
				}

				delayForceT = 0.2f;
				while (delayForceT > 0)
				{
					if (isEntangled == false)
					{
						delayForceT -= Time.deltaTime;
					}
					if (isDead)
					{
						break;
					}
					yield return null;
				}

				if (isDead)
				{
					staffGemMaterial.SetColor(shaderEmissionColour, Black);
					shootLight.intensity = 0f;
					shootLight.enabled = false;
					yield break;
				}

				// Fires the held gun; bullet hits on players arrive in BulletHitPlayer.
				shootyWeapon.currentHitForce = shootyWeapon.hitForce;
				shootyWeapon.StartAttacking();

				effectT = 1f;
				delayForceT = 0.5f;
				while (delayForceT > 0)
				{
					if (isDead)
					{
						break;
					}

					Color col = Color.LerpUnclamped(staffStandardColour, staffShootColour, effectT);
					staffGemMaterial.SetColor(shaderColour, col);
					staffGemMaterial.SetColor(shaderEmissionColour, col * (StaffShootGlowMax * effectT));

					shootLight.intensity = StaffShootLightIntensity * Mathf.Pow(effectT, 2f);

					if (isEntangled == false)
					{
						delayForceT -= Time.deltaTime;
					}

					if (isDead)
					{
						break;
					}

					// Falls at 2 per second, reaching 0 exactly as the 0.5-second loop ends.
					effectT -= (Time.deltaTime * 2f);
					if (effectT < 0f) { effectT = 0f; }

					yield return null;
				}

				if (isDead)
				{
					staffGemMaterial.SetColor(shaderEmissionColour, Black);
					shootLight.intensity = 0f;
					shootLight.enabled = false;
					yield break;
				}

				staffGemMaterial.SetColor(shaderColour, staffStandardColour);
				staffGemMaterial.SetColor(shaderEmissionColour, Black);
				shootLight.intensity = 0f;
				shootLight.enabled = false;

				if (isDead)
				{
					yield break;
				}

				for (int i = 0; i < preShootParticles.Length; i++)
				{
					ParticleSystem.EmissionModule em = preShootParticles[i].emission;
					em.enabled = false;
				}
				for (int i = 0; i < preShootGameobjects.Length; i++)
				{
					preShootGameobjects[i].SetActive(false);
				}

				delayForceT = 1.5f;
				while (delayForceT > 0)
				{
					if (isEntangled == false)
					{
						delayForceT -= Time.deltaTime;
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
			}
			else
			{
				// A coin flip picks a staff swing or a punch, and swaps the punch weapon's voxel
				// weapons to match.
				timeUntilCanAttack = TimeBetweenRegularAttacks;

				bool useStaff = UnityEngine.Random.value > 0.5f;
				if (useStaff == false)
				{
					leftHandPunchWeapon.voxelWeapons = customLeftHandVoxelWeapons;
				}
				else
				{
					leftHandPunchWeapon.voxelWeapons = rightHandVoxelWeapons;
				}
				leftHandPunchWeapon.isAttacking = true;

				float attackDamage = leftHandPunchWeapon.damageAmountForEnemies;
				attackDamage *= attackDamageMultiplier;

				if (isDead == false && hasAnimator)
				{
					if (useStaff)
					{
						leftHandPunchWeapon.customHitSound = SoundGiantMageStaffHit;
						PlayAttackSound(5, true);
						SetAnimationTrigger(AnimationMelee1, true);
						JALVIRIOSoundManager.PlayOneShot(SoundMeleeStaff, staffPoint.position, JALVIRIOSoundManager.SoundType.Effect);
						SyncSound(SoundIndex_SoundMeleeStaff);
					}
					else
					{
						leftHandPunchWeapon.customHitSound = SoundGiantMagePunchHit;
						PlayAttackSound(6, true);
						SetAnimationTrigger(AnimationMelee2, true);
						JALVIRIOSoundManager.PlayOneShot(SoundMeleePunch, transform.position, JALVIRIOSoundManager.SoundType.Effect);
						SyncSound(SoundIndex_SoundMeleePunch);
					}
				}

				delayForceT = 0f;

				bool transitionedFromLocomotion = false;
				t = MaxAttackDamageWaitTime;
				// Waits until DoAttackDamage clears the flag, the attack stops, the mage dies or
				// MaxAttackDamageWaitTime runs out. The attack also stops if the animator returns
				// to locomotion after having left it.
				while (isAttacking && isDead == false && waitingForAttackDamage && t > 0)
				{
					yield return null;

					if (isEntangled == false)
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

				if (t <= 0 && isAttacking)
				{
					StopAttacking();
				}

				waitingForAttackDamage = false;

				// The host deals the damage. The range is the target's attack distance plus the
				// weapon's extra range, extraAttackRange and delayForceT, which is 0 in this
				// branch.
				if (NetworkManager.IsSinglePlayerOrHost && target != null && ! IsDeadOrWillDie() && isAttacking && ! IsKnockedDown)
				{
					float range = target.GetTargetAttackDistance()
						+ (weapon ? weapon.extraWeaponRangeForEnemies : 0f)
						+ extraAttackRange + delayForceT;
					byte meta = 0xFF;
					EnemyAttackPlayer(attackDamage, range, target != null && target.IsAPlayer(), 0xFF, null);
					if (NetworkManager.IsMultiplayer && target != null && target.IsAPlayer())
					{
						// The packet layout is a 4-byte float for damage, a 4-byte float for
						// range, then one meta byte. BitConverter writes in the machine's byte
						// order.
						byte[] data = new byte[9];
						Array.Copy(BitConverter.GetBytes(attackDamage), 0, data, 0, 4);
						Array.Copy(BitConverter.GetBytes(range), 0, data, 4, 4);
						data[8] = meta;
						CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, 
							PTTRNet.RFCEP_RELIABLE_EnemyAttackPlayer, data);
					}
				}

				// Gives up to 2 more seconds for the animation to return to locomotion before the
				// attack is ended.
				t = 2f;
				while (isAttacking && isDead == false && IsKnockedDown == false && t > 0)
				{
					yield return null;

					if (isEntangled == false)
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
							StopAttacking();
						}
					}
				}

				if (isAttacking && t <= 0f)
				{
					StopAttacking();
				}
			}
		}
	}

	public override bool CanDamageVoxels()
	{
		// A shielded mage does not damage voxels.
		return IsShielded() == false;
	}

	protected override float SubClassModifyDamage(float damage)
	{
		// Damage is zeroed before the interrupt check, so a shielded mage's portal charge cannot
		// be interrupted. Unshielded, any hit above 0.05 stops the charge.
		if (IsShielded())
		{
			damage = 0f;
		}

		if (creatingPortal && damage > 0.05f)
		{
			interruptPortal = true;
		}

		return damage;
	}

	public override void BulletHitPlayer(PTTRPlayer player)
	{
		// Bullet hits use a fixed range of 1 and pass the gun as the weapon.
		EnemyAttackPlayer(shootyWeapon.damageAmountForEnemies, 1f, true, 0, shootyWeapon);
	}

	protected override void SubclassDoKill()
	{
		base.SubclassDoKill();

		for (int i = 0; i < staffParticles.Length; i++)
		{
			if (staffParticles[i])
			{
				ParticleSystem.EmissionModule em = staffParticles[i].emission;
				em.enabled = false;
				// Emission stops at once; the particle objects are destroyed 4 seconds later so
				// that live particles can fade.
				staffParticles[i].gameObject.AddComponent<DestroyThis>().destroyAfterTime = 4f;
			}
		}

		if ( chargeAttackSoundPlaying && chargeAttackSource != null )
		{
			chargeAttackSoundPlaying = false;
			chargeAttackSource.Stop(true, false );
		}

		// Clears any glow, light or charge sound that a running coroutine left on when it bailed
		// out on death.
		staffGemMaterial.SetColor(shaderEmissionColour, Black);
		portalChargeLight.intensity = 0f;
		shootLight.intensity = 0f;
		portalChargeSounds[0].Stop(true, false);

		if (interceptorTargets)
		{
			Destroy(interceptorTargets);
		}
		int countStaffObject = staffObjects.Length;
		for (int i = 0; i < countStaffObject; i++)
		{
			// Detaches each staff piece, keeping its world position, and turns it into a loose
			// physics prop. The mesh collider is convex because Unity needs that for a
			// non-kinematic rigidbody.
			staffObjects[i].transform.SetParent(null, true);
			staffObjects[i].AddComponent<MeshCollider>().convex = true;
			ImpactEffects impactFX = staffObjects[i].GetComponent<ImpactEffects>();
			if (impactFX)
			{
				impactFX.enabled = true;
			}
			Rigidbody rb = staffObjects[i].AddComponent<Rigidbody>();
			RemovePhysicsAndCollision rpc = staffObjects[i].AddComponent<RemovePhysicsAndCollision>();
			rpc.rbody = rb;
			rpc.skipStatic = true;
			rpc.resetRigidbody = true;
		}
	}

	public bool IsShieldedDead()
	{
		// Lets the shielding minion see whether the mage has died.
		return isDead;
	}

	public InterceptorTargets InterceptorTargets()
	{
		return interceptorTargets;
	}

	public Enemy GetEnemyObject()
	{
		return this;
	}
}
