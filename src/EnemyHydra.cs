/*
 * Runs a three-headed voxel enemy whose heads break apart and regenerate, and which can die only
 * once all three heads are worn down. Each frame SubclassUpdate checks the heads' regeneration
 * state through AreAllHeadsIntact. From that and the target's distance it chooses chase, hold or
 * retreat, and whether an attack may start. DoAttack then runs either a bite from one surviving
 * head or, when all heads are whole and the target is outside bite range, a charged flame beam. On
 * multiplayer the host sends head flags and the chosen attack as one-byte bitmasks, which clients
 * decode into the same fields before running the same coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Pathfinding;
using Beebyte.Obfuscator;
using FMODUnity;

public class EnemyHydra : EnemyBeneathMelee
{
	private const string SoundHydraFlamePrepare = "HydraFlamePrepare";
	private SoundLibrary.Sound soundHydraFlamePrepareObject;

	private enum State
	{
		Idle,
		Combat,
		Melee,
		FireAttack
	}

	/// <summary>
	/// Animator layer indices for the per-head impact layers. Middle is 3 and right is 2, so the
	/// index order differs from the left-to-right head order.
	/// </summary>
	private const int AnimationLayerImpactLeftHead = 1;
	private const int AnimationLayerImpactMiddleHead = 3;
	private const int AnimationLayerImpactRightHead = 2;
	protected static readonly int AnimatorInCombat = Animator.StringToHash("InCombat");
	protected static readonly int AnimatorAttackMelee1 = Animator.StringToHash("AttackHead1");
	protected static readonly int AnimatorAttackMelee2 = Animator.StringToHash("AttackHead2");
	protected static readonly int AnimatorAttackMelee3 = Animator.StringToHash("AttackHead3");
	protected static readonly int AnimatorAttackFire = Animator.StringToHash("AttackFire");
	protected static readonly int AnimatorHeadLeftSnapLeftRight = Animator.StringToHash("HeadLeftSnapLeftRight");
	protected static readonly int AnimatorHeadLeftSnapBackForward = Animator.StringToHash("HeadLeftSnapBackForward");
	protected static readonly int AnimatorHeadMiddleSnapLeftRight = Animator.StringToHash("HeadMiddleSnapLeftRight");
	protected static readonly int AnimatorHeadMiddleSnapBackForward = Animator.StringToHash("HeadMiddleSnapBackForward");
	protected static readonly int AnimatorHeadRightSnapLeftRight = Animator.StringToHash("HeadRightSnapLeftRight");
	protected static readonly int AnimatorHeadRightSnapBackForward = Animator.StringToHash("HeadRightSnapBackForward");
	/// <summary>
	/// Bite range. SubclassUpdate also uses it as attackRange whenever any head is regenerating.
	/// </summary>
	private const float AttackRangeMelee = 4.3f;
	/// <summary>
	/// Flame range, used as attackRange only while all three heads are whole.
	/// </summary>
	private const float AttackRangeRanged = 10f;
	/// <summary>
	/// Only Combat and FireAttack are assigned here. RotateWhileStoppedUpdate reads FireAttack so
	/// the body does not turn while the beam is aimed.
	/// </summary>
	[Header("HYDRA")]
	private State state;
	/// <summary>
	/// Built from the matching *Ob arrays in SubclassEnemyInit. Index 2 is the element whose active
	/// block count decides death and fallback shooting, and index 3 must exist for ExplodeHeads.
	/// </summary>
	private VoxelElement[] regenElementsHead1;
	private VoxelElement[] regenElementsHead2;
	private VoxelElement[] regenElementsHead3;
	public GameObject[] regenElementsHead1Ob;
	public GameObject[] regenElementsHead2Ob;
	public GameObject[] regenElementsHead3Ob;
	public VoxelWeapon[] head1VoxelWeapon;
	public VoxelWeapon[] head2VoxelWeapon;
	public VoxelWeapon[] head3VoxelWeapon;
	public Transform head1Point;
	public Transform head2Point;
	public Transform head3Point;
	public Transform beamLook;
	private Quaternion beamLookDefaultRotation;
	public WeaponGun shootyWeapon;
	public GameObject beamObject;
	private Transform beamObjectTransform;
	public ParticleSystem[] beamParticles;
	private Vector3 lastShotDirection;
	/// <summary>
	/// SetTimeUntilNextAttack uses this 10 s gap after a flame attack and the 3 s
	/// MinTimeBetweenMelee after a bite, written there as literals.
	/// </summary>
	private const float MinTimeBetweenShots = 10f;
	public ParticleSystem[] chargeParticles;
	private const float MinTimeBetweenMelee = 3f;
	private bool inMeleeRange;
	private bool lastAttackWasMelee;
	/// <summary>
	/// Recomputed by AreAllHeadsIntact on the host and overwritten from the sync byte on clients. A
	/// head counts as present only while none of its elements is regenerating.
	/// </summary>
	private bool hasHead1 = true;
	private bool hasHead2 = true;
	private bool hasHead3 = true;
	public Transform head1ShootPoint;
	public Transform head2ShootPoint;
	public Transform head3ShootPoint;
	public Light flameLight;
	public Transform flameLightPos1;
	public Transform flameLightPos2;
	public AnimationCurve flameLightRange;
	public AnimationCurve flameLightPos;
	public JALVIRIOSoundSource regenerateSound;
	public JALVIRIOSoundSource flameSound;
	private JALVIRIOSoundSource flamePrepareSound;
	/// <summary>
	/// Tracks whether the regeneration loop is playing, so Play and Stop are issued only when the
	/// head state changes, not every frame.
	/// </summary>
	private bool playingRegenSound;
	/// <summary>
	/// Set by every damage response and cleared only when SubclassUpdate finds ShouldDie true, so a
	/// death check keeps running after hits until the heads are low enough.
	/// </summary>
	private bool justDamaged;
	private bool wasStoppedBeforeEntangle;
	/// <summary>
	/// Attack choice decoded by ClientDoAttack and consumed by DoAttack on non-host clients in
	/// place of their own random pick.
	/// </summary>
	private int clientAttackR;
	private bool clientDoMelee;
	private const string SoundHydraBite = "HydraBite";
	/// <summary>
	/// Converts the inspector GameObject arrays into VoxelElement arrays and then nulls the
	/// GameObject arrays, so this must run only once: a second call would dereference a null array.
	/// All three arrays are sized by the head-1 array, so the head-2 and head-3 arrays need at
	/// least as many entries.
	/// </summary>
	protected override void SubclassEnemyInit()
	{
		thisAnimator = beAnimator;
		soundHydraFlamePrepareObject = SoundLibrary.GetSound(SoundHydraFlamePrepare);
		if (shootyWeapon)
		{
			shootyWeapon.characterHolding = this;
			shootyWeapon.SetHeld(true);
		}
		beamObjectTransform = beamObject.transform;
		// A target given at spawn makes the hydra attack at once instead of waiting to detect
		// someone.
		if (Enemy.SpawnStartTarget != null)
		{
			attackImmediately = Enemy.SpawnStartTarget;
		}
		isHuman = false;
		applyAppearance = false;
		deployed = false;
		avoidPlayer = false;
		chasePlayer = true;
		hasPreFootstepSound = true;
		thisAnimator = beAnimator;
		beamLookDefaultRotation = beamLook.localRotation;
		int numElements = regenElementsHead1Ob.Length;
		regenElementsHead1 = new VoxelElement[numElements];
		regenElementsHead2 = new VoxelElement[numElements];
		regenElementsHead3 = new VoxelElement[numElements];
		for (int i = 0; i < numElements; i++)
		{
			regenElementsHead1[i] = regenElementsHead1Ob[i].GetComponent<VoxelElement>();
			regenElementsHead2[i] = regenElementsHead2Ob[i].GetComponent<VoxelElement>();
			regenElementsHead3[i] = regenElementsHead3Ob[i].GetComponent<VoxelElement>();
		}
		regenElementsHead1Ob = null;
		regenElementsHead2Ob = null;
		regenElementsHead3Ob = null;
	}

	/// <summary>
	/// Turns off the flame light so it is not left lit, then destroys every remaining voxel element
	/// component.
	/// </summary>
	protected override void SubclassEnemyCleanup()
	{
		if (flameLight)
		{
			flameLight.enabled = false;
		}
		for (int i = 0; i < voxelElements.Length; i++)
		{
			if (voxelElements[i])
			{
				Object.Destroy(voxelElements[i]);
			}
		}
	}

	/// <summary>
	/// Freezes the hydra in place. It remembers whether it was already stopped, finishes any
	/// off-mesh link so the agent is not left mid-link, releases and clears the path, disables both
	/// movement components and sets animator speed to 0 to freeze the pose.
	/// </summary>
	protected override void SubclassEntangle()
	{
		wasStoppedBeforeEntangle = stopped;
		if (!stopped)
		{
			StopMoving(true);
		}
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
		thisAnimator.speed = 0f;
	}

	/// <summary>
	/// Reverses SubclassEntangle. It resumes movement only if the hydra was moving before the
	/// entangle, and it sets navAgentActivated even when there is no navMeshAgent.
	/// </summary>
	protected override void SubclassUnentangle()
	{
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
	/// Host only. It packs head presence into one byte (bit 0 head 1, bit 1 head 2, bit 2 head 3),
	/// so all heads present sends 7. It runs every SubclassUpdate in which a target exists and no
	/// attack is running.
	/// </summary>
	public void SyncSubState()
	{
		if (NetworkManager.IsMultiplayerAndHost)
		{
			byte[] cachedByteArray = PTTRNet.GetCachedByteArray(1, false);
			if (hasHead1)
			{
				cachedByteArray[0] |= 1;
			}
			if (hasHead2)
			{
				cachedByteArray[0] |= 2;
			}
			if (hasHead3)
			{
				cachedByteArray[0] |= 4;
			}
			CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemySubStateSync, cachedByteArray);
		}
	}

	/// <summary>
	/// Decodes the SyncSubState bitmask. For example, 5 sets heads 1 and 3 present and head 2
	/// missing.
	/// </summary>
	public override void ClientSyncSubState(byte[] data)
	{
		hasHead1 = (data[0] & 1) == 1;
		hasHead2 = ((data[0] & 2) == 2);
		hasHead3 = ((data[0] & 4) == 4);
	}

	/// <summary>
	/// Host and single-player brain. The returned flag is true only when the target is within 10
	/// units and either inside 4.3 with at least one head, or outside 4.3 with all three heads.
	/// </summary>
	protected override bool SubclassUpdate()
	{
		bool result = false;
		// Delayed kill. Damage responses are zeroed while heads remain, so once ShouldDie holds a
		// token hit is replayed with the stored hit point and force, and SubclassDamageResponse
		// raises it to 1000.
		if (justDamaged && !isDead && ShouldDie())
		{
			justDamaged = false;
			float magnitude = hitForce.magnitude;
			Damage(0.001f, hitPoint, -hitForce / magnitude, hitForce, CharacterManager.player);
		}
		if (Target != null && !isAttacking)
		{
			bool allHeadsIntact = AreAllHeadsIntact();
			if (NetworkManager.IsMultiplayerAndHost)
			{
				SyncSubState();
			}
			if (allHeadsIntact && playingRegenSound)
			{
				regenerateSound.Stop();
				playingRegenSound = false;
			}
			else if (!allHeadsIntact && !playingRegenSound)
			{
				regenerateSound.Play();
				playingRegenSound = true;
			}
			// hasAnyHead means at least one head is whole; melee needs only one head, while the ranged
			// fire attack needs all three.
			bool hasAnyHead = allHeadsIntact || hasHead1 || hasHead2 || hasHead3;
			float targetDistance = PrideTor.Distance(GetTargetPosition(), target.GetTargetPosition());
			bool inAttackDistance = targetDistance < AttackRangeRanged;
			inMeleeRange = targetDistance < AttackRangeMelee;
			if (inAttackDistance)
			{
				result = ((!inMeleeRange) ? allHeadsIntact : hasAnyHead);
			}
			// All heads whole and target inside 7 units: the hydra holds position to use the
			// flame. This branch also catches targets in bite range, so the StartMoving call below
			// is not reached then.
			if (allHeadsIntact && targetDistance < 7f)
			{
				chasePlayer = false;
				avoidPlayer = false;
			}
			else if (!inMeleeRange && hasAnyHead)
			{
				chasePlayer = true;
				avoidPlayer = false;
			}
			else if (!inMeleeRange && !hasAnyHead && inAttackDistance)
			{
				chasePlayer = false;
				avoidPlayer = true;
			}
			else if (inMeleeRange)
			{
				chasePlayer = false;
				avoidPlayer = !hasAnyHead;
				if (stopped)
				{
					StartMoving();
				}
			}
			else
			{
				chasePlayer = true;
				avoidPlayer = false;
			}
			attackRange = (allHeadsIntact ? AttackRangeRanged : AttackRangeMelee);
		}
		return result;
	}

	/// <summary>
	/// Clients do not own the voxel elements' regeneration logic, so the regeneration loop follows
	/// the head flags received from the host instead of AreAllHeadsIntact.
	/// </summary>
	public override void DoUpdateMuliplayerClient()
	{
		base.DoUpdateMuliplayerClient();
		bool allHeadsIntact = hasHead1 && hasHead2 && hasHead3;
		if (allHeadsIntact && playingRegenSound)
		{
			regenerateSound.Stop();
			playingRegenSound = false;
		}
		else if (!allHeadsIntact && !playingRegenSound)
		{
			regenerateSound.Play();
			playingRegenSound = true;
		}
	}

	/// <summary>
	/// Direct damage never lowers health while the heads stand: any hit becomes 0 until ShouldDie
	/// holds, then becomes 1000. Every call sets justDamaged so SubclassUpdate rechecks death.
	/// </summary>
	protected override float SubclassDamageResponse(float amount, Vector3 hitPoint, Vector3 hitDirectionLocal, Vector3 force)
	{
		if (ShouldDie())
		{
			amount = 1000f;
		}
		else
		{
			amount = 0f;
		}
		justDamaged = true;
		return amount;
	}

	/// <summary>
	/// Decodes the host's attack byte. Bit 0 means bite, bit 2 selects surviving-head index 2 and
	/// bit 1 index 1, and bit 2 wins if both are set. A flame attack arrives with no bits set.
	/// </summary>
	public override void ClientDoAttack(byte[] data, int dataLength)
	{
		if (base.transform != null && !isDead)
		{
			byte attackFlags = data[0];
			if ((attackFlags & 4) == 4)
			{
				clientAttackR = 2;
			}
			else if ((attackFlags & 2) == 2)
			{
				clientAttackR = 1;
			}
			else
			{
				clientAttackR = 0;
			}
			clientDoMelee = ((attackFlags & 1) == 1);
			StartCoroutine(DoAttack(false));
		}
	}

	/// <summary>
	/// Runs one attack, bite or flame, and clears isAttacking when done. On the host the choice is
	/// random and sent to clients. On a client the decoded clientAttackR and clientDoMelee replace
	/// it so both sides play the same head.
	/// </summary>
	protected override IEnumerator DoAttack(bool lunge)
	{
		isAttacking = true;
		lastAttackTime = Time.time;
		waitingForAttackDamage = true;
		int numHeads = 0;
		if (hasHead1)
		{
			numHeads++;
		}
		if (hasHead2)
		{
			numHeads++;
		}
		if (hasHead3)
		{
			numHeads++;
		}
		// Index into the surviving heads, 0 to numHeads-1. With no heads Random.Range(0, 0)
		// returns 0.
		int attackR = Random.Range(0, numHeads);
		// The flame runs only when all three heads exist and the target is outside bite range. Any
		// missing head forces a bite.
		bool doMelee = inMeleeRange || numHeads < 3;
		if (NetworkManager.IsMultiplayerAndHost)
		{
			byte[] data = PTTRNet.GetCachedByteArray(1, false);
			if (doMelee)
			{
				data[0] |= 1;
				if (attackR == 1)
				{
					data[0] |= 2;
				}
				if (attackR == 2)
				{
					data[0] |= 4;
				}
			}
			CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_SyncDoAttack, data);
		}
		else if (NetworkManager.IsMultiplayer)
		{
			attackR = clientAttackR;
			doMelee = clientDoMelee;
		}
		if (doMelee)
		{
			leftHandPunchWeapon.hasCustomHitSound = true;
			lastAttackWasMelee = true;
			leftHandPunchWeapon.isAttacking = true;
			// attackR picks the n-th surviving head in order 1, 2, 3. For example, with heads 2
			// and 3 left, attackR 1 bites with head 3. In this first branch head 3 is reachable
			// only when all three heads exist and attackR is 2.
			if (hasHead1 && hasHead2)
			{
				if (attackR == 0)
				{
					SetAnimationTrigger(AnimatorAttackMelee1);
					leftHandPunchWeapon.voxelWeapons = head1VoxelWeapon;
					PlayAttackSound(3, head1Point.position, head1Point);
					JALVIRIOSoundManager.PlayOneShot("HydraBite", head1Point.position);
				}
				else if (attackR == 1)
				{
					SetAnimationTrigger(AnimatorAttackMelee2);
					leftHandPunchWeapon.voxelWeapons = head2VoxelWeapon;
					PlayAttackSound(3, head2Point.position, head2Point);
					JALVIRIOSoundManager.PlayOneShot("HydraBite", head2Point.position);
				}
				else
				{
					SetAnimationTrigger(AnimatorAttackMelee3);
					leftHandPunchWeapon.voxelWeapons = head3VoxelWeapon;
					PlayAttackSound(3, head3Point.position, head3Point);
					JALVIRIOSoundManager.PlayOneShot("HydraBite", head3Point.position);
				}
			}
			else if (hasHead1 && hasHead3)
			{
				if (attackR == 0)
				{
					SetAnimationTrigger(AnimatorAttackMelee1);
					leftHandPunchWeapon.voxelWeapons = head1VoxelWeapon;
					PlayAttackSound(3, head1Point.position, head1Point);
					JALVIRIOSoundManager.PlayOneShot("HydraBite", head1Point.position);
				}
				else if (attackR == 1)
				{
					SetAnimationTrigger(AnimatorAttackMelee3);
					leftHandPunchWeapon.voxelWeapons = head3VoxelWeapon;
					PlayAttackSound(3, head3Point.position, head3Point);
					JALVIRIOSoundManager.PlayOneShot("HydraBite", head3Point.position);
				}
			}
			else if (hasHead1)
			{
				SetAnimationTrigger(AnimatorAttackMelee1);
				leftHandPunchWeapon.voxelWeapons = head1VoxelWeapon;
				PlayAttackSound(3, head1Point.position, head1Point);
				JALVIRIOSoundManager.PlayOneShot("HydraBite", head1Point.position);
			}
			else if (hasHead2 && hasHead3)
			{
				if (attackR == 0)
				{
					SetAnimationTrigger(AnimatorAttackMelee2);
					leftHandPunchWeapon.voxelWeapons = head2VoxelWeapon;
					PlayAttackSound(3, head2Point.position, head2Point);
					JALVIRIOSoundManager.PlayOneShot("HydraBite", head2Point.position);
				}
				else if (attackR == 1)
				{
					SetAnimationTrigger(AnimatorAttackMelee3);
					leftHandPunchWeapon.voxelWeapons = head3VoxelWeapon;
					PlayAttackSound(3, head3Point.position, head3Point);
					JALVIRIOSoundManager.PlayOneShot("HydraBite", head3Point.position);
				}
			}
			else if (hasHead2)
			{
				SetAnimationTrigger(AnimatorAttackMelee2);
				leftHandPunchWeapon.voxelWeapons = head2VoxelWeapon;
				PlayAttackSound(3, head2Point.position, head2Point);
				JALVIRIOSoundManager.PlayOneShot("HydraBite", head2Point.position);
			}
			else
			{
				SetAnimationTrigger(AnimatorAttackMelee3);
				leftHandPunchWeapon.voxelWeapons = head3VoxelWeapon;
				PlayAttackSound(3, head3Point.position, head3Point);
				JALVIRIOSoundManager.PlayOneShot("HydraBite", head3Point.position);
			}

			// Waits for the bite's timing coroutine to finish, then ends the attack unless the
			// hydra died during it.
			IEnumerator specificWooshAndDamage = DoAttackWooshAndDamage(lunge);
			yield return StartCoroutine(specificWooshAndDamage);
			if (specificWooshAndDamage != null)
			{
				StopCoroutine(specificWooshAndDamage);
			}
			if (!isDead)
			{
				if (isAttacking)
				{
					StopAttacking();
				}
				yield break;
			}
			yield break;
		}
		// Flame path. The body may still turn during the 2.4 s charge, because state becomes
		// FireAttack only once the beam starts.
		lastAttackWasMelee = false;
		canRotate = true;
		StopMoving(true);
		PlayAttackSound(4, false);
		flamePrepareSound = JALVIRIOSoundManager.PlayOneShot(soundHydraFlamePrepareObject, this.transform.localPosition, head2Point, 1f, 3f, 80f);
		SetAnimationTrigger(AnimatorAttackFire);
		StartCoroutine(StartFireChargeEffect());
		GameObject shot = null;
		leftHandPunchWeapon.hasCustomHitSound = false;
		shootyWeapon.currentHitForce = shootyWeapon.hitForce;
		float emissionAmount = 2.4f;
		float t = 2.4f;
		// Charge phase of 2.4 s of unentangled time: the countdown pauses while entangled and ends
		// early on death.
		while (t > 0f)
		{
			if (!isEntangled)
			{
				t -= Time.deltaTime * 1f;
				emissionAmount -= Time.deltaTime * 1f;
			}
			if (emissionAmount < 0f)
			{
				emissionAmount = 0f;
			}
			if (isDead)
			{
				break;
			}
			yield return null;
		}
		if (flamePrepareSound)
		{
			flamePrepareSound.Stop(true, true);
			flamePrepareSound = null;
		}
		// Death during the charge aborts before any beam, leaving isAttacking as it was.
		if (isDead)
		{
			yield break;
		}
		PlayAttackSound(5, false);
		flameSound.Play();
		StartCoroutine(StartBeamEffect());
		state = State.FireAttack;
		float timeUntilShoot;
		if (target != null && !IsDeadOrWillDie())
		{
			// The first shot comes 0.05 s into the 1 s beam, then one about every 0.1 s. That
			// gives about 10 shots, but never more than one per frame, so low frame rates fire
			// fewer.
			timeUntilShoot = 0.05f;
			t = 1f;
			StartCoroutine(FlameLightRoutine());
			while (t > 0f)
			{
				t -= Time.deltaTime * 1f;
				timeUntilShoot -= Time.deltaTime * 1f;
				emissionAmount -= Time.deltaTime * 1f;
				if (emissionAmount < 0f)
				{
					emissionAmount = 0f;
				}
				if (target != null)
				{
					Vector3 targetShootPosition = target.GetTargetShootPosition();
					// The aim point lies along beamLook's forward at the target's distance but at
					// the target's height. The beam's heading therefore follows beamLook while its
					// pitch tracks the target, turning at up to 60 degrees per second.
					Vector3 aimPoint = beamLook.position + beamLook.forward * PrideTor.Distance(targetShootPosition, beamObjectTransform.position);
					aimPoint.y = targetShootPosition.y;
					beamObjectTransform.rotation = Quaternion.RotateTowards(beamObjectTransform.rotation, Quaternion.LookRotation(aimPoint - beamLook.position), Time.deltaTime * 1f * 60f);
				}
				if (timeUntilShoot < 0f)
				{
					shootyWeapon.currentHitForce = shootyWeapon.hitForce;
					shootyWeapon.StartAttacking();
					timeUntilShoot += 0.1f;
				}
				if (isDead)
				{
					break;
				}
				yield return null;
			}
			// Locks rotation for a 0.1 s hold after firing before the beam is shut off.
			canRotate = false;
			t = 0.1f;
			while (t > 0f)
			{
				t -= Time.deltaTime * 1f;
				if (isDead)
				{
					break;
				}
				yield return null;
			}
		}
		// The beam is switched off here even if the target was missing or dying and the firing
		// loop was skipped.
		StartCoroutine(StopBeamEffect());
		flameSound.Stop();
		if (!isDead)
		{
			timeUntilShoot = 1f - emissionAmount * 0.41666666f;
			t = 1f;
			while (t > 0f && !isDead)
			{
				if (!isEntangled)
				{
					t -= Time.deltaTime * 1f;
					timeUntilShoot -= Time.deltaTime * 2f * 1f;
				}
				if (timeUntilShoot < 0f)
				{
					timeUntilShoot = 0f;
				}
				if (isDead)
				{
					break;
				}
				yield return null;
			}
		}
		if (shot != null)
		{
			shot.transform.SetParent(null);
			shot.AddComponent<DestroySelf>().SetLifetime(3f);
		}
		// Final 1 s recovery, paused while entangled, before rotation is unlocked and the state
		// returns to Combat.
		t = 1f;
		while (t > 0f)
		{
			if (!isEntangled)
			{
				t -= Time.deltaTime * 1f;
			}
			if (isDead)
			{
				break;
			}
			yield return null;
		}
		canRotate = true;
		state = State.Combat;
		if (isAttacking)
		{
			StopAttacking();
		}
	}

	/// <summary>
	/// Lights the flame by moving the light from flameLightPos1 to flameLightPos2 and setting its
	/// range, both shaped by their curves over t. Since t rises at 0.66 per second, the light lasts
	/// about 1.5 s, longer than the 1 s beam.
	/// </summary>
	private IEnumerator FlameLightRoutine()
	{
		flameLight.transform.position = flameLightPos1.position;
		flameLight.range = 0f;
		flameLight.enabled = true;
		float t = 0f;
		while (t < 1f)
		{
			t += Time.deltaTime * 0.66f;
			if (t > 1f)
			{
				t = 1f;
			}
			flameLight.transform.position = Vector3.Lerp(flameLightPos1.position, flameLightPos2.position, flameLightPos.Evaluate(t));
			flameLight.range = flameLightRange.Evaluate(t);
			yield return null;
		}
		flameLight.enabled = false;
	}

	/// <summary>
	/// Bite timing on one clock that stops while entangled: the woosh at 0.16 s, the hit check at
	/// 0.33 s and the end at 1 s. Death at any point aborts the remaining steps.
	/// </summary>
	protected override IEnumerator DoAttackWooshAndDamage(bool lunge)
	{
		float t = 0f;
		while (t < 0.16f)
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
		DoWooshSound(1f);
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
		CheckPlayerHit(1f);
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
	}

	[SkipRename]
	public override void DoAttackDamage(float damage)
	{
		if (damage > 0f)
		{
			waitingForAttackDamage = false;
		}
	}

	[SkipRename]
	public override void DoWooshSound(float sound)
	{
		if (isAttacking && !IsKnockedDown && sound > 0f && leftHandPunchWeapon.isAttacking)
		{
			leftHandPunchWeapon.StartAttackingEnemy();
		}
	}

	/// <summary>
	/// Left empty, so fire effects are never applied to the hydra.
	/// </summary>
	public override void SetOnFire()
	{
	}

	/// <summary>
	/// Runs only on the transition into combat, so repeated calls do nothing. Navigation is
	/// switched on only on single player or host, while clients leave movement to the host's sync.
	/// </summary>
	public override void StartCombat(float transitionTime = 0.3f, bool sync = true, float alertRange = 15f)
	{
		if (!inCombat)
		{
			thisAnimator.SetBool("InCombat", true);
			CharacterManager.EnemyStartedCombat(this);
			if (deployed)
			{
				Deploy();
			}
			if (!hasPlayedDetectionSound && hasTarget && target.IsAPlayer() && !isDead)
			{
				PlayDetectionSound();
			}
			inCombat = true;
			if (hasPlayedIdleSound)
			{
				// Slot 3 of the loop sound parameters holds the in-combat value given to the idle
				// loop.
				loopSoundTypeParameterValues[3] = 1f;
				idleSound.FMODSetParameter(parameterLoopInCombatId, loopSoundTypeParameterValues[3]);
			}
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
			if (GameManager.IsBeneath && alertRange > 2f)
			{
				AlertEnemiesInRange(alertRange);
			}
		}
	}

	/// <summary>
	/// Unlike StartCombat it always clears inCombat. Only single player or host disables navigation
	/// and sends the state.
	/// </summary>
	public override void StopCombat(float transitionTime = 0.3f)
	{
		if (inCombat)
		{
			thisAnimator.SetBool("InCombat", false);
		}
		inCombat = false;
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			if (navMeshAgent)
			{
				navMeshAgent.enabled = false;
			}
			if (rvoController)
			{
				rvoController.enabled = false;
			}
			navAgentActivated = false;
			SyncEnemyState();
		}
	}

	/// <summary>
	/// Turns the stopped hydra toward the target on the horizontal plane. It skips during the flame
	/// beam, a lunge or a weapon pickup, when rotation is locked, or when the target is straight
	/// above or below.
	/// </summary>
	public override void RotateWhileStoppedUpdate()
	{
		if (!stopped || state == State.FireAttack || IsLunging || target == null || weaponToPickUp != null)
		{
			return;
		}
		Vector3 targetPosition = target.GetTargetPosition();
		Vector3 localPosition = base.transform.localPosition;
		dirToTarget.x = targetPosition.x - localPosition.x;
		dirToTarget.y = 0f;
		dirToTarget.z = targetPosition.z - localPosition.z;
		if (!canRotate || (!(dirToTarget.x != 0f) && !(dirToTarget.z != 0f)))
		{
			return;
		}
		float inverseLength = 1f / Mathf.Sqrt(dirToTarget.x * dirToTarget.x + dirToTarget.z * dirToTarget.z);
		dirToTarget.x *= inverseLength;
		dirToTarget.z *= inverseLength;
		Quaternion localRotation = base.transform.localRotation;
		Quaternion targetRotation = Quaternion.LookRotation(dirToTarget, PrideTor.Vector3Up);
		// A 2 degree dead zone stops small corrections every frame. The lerp factor scales the
		// agent's rotation speed by 0.2 and by rotationRatioWhileAttacking during attacks.
		if (Quaternion.Angle(localRotation, targetRotation) > 2f)
		{
			Quaternion newRotation = Quaternion.Lerp(localRotation, targetRotation, Time.deltaTime * navMeshAgent.rotationSpeed * 0.2f * ((!isAttacking) ? 1f : rotationRatioWhileAttacking) * 1f);
			base.transform.localRotation = newRotation;
		}
	}

	protected override void SetMovementAnimation()
	{
		if (!hasAnimator)
		{
			return;
		}
		// Restores normal speed here as well, since SubclassEntangle freezes the animator at 0.
		if (1f != thisAnimator.speed)
		{
			thisAnimator.speed = 1f;
		}
		Vector3 hostVelocity = rvoController.hostVelocity;
		float sqrMagnitude = hostVelocity.sqrMagnitude;
		// Speeds under 0.1 (squared 0.01) count as standing still.
		if (sqrMagnitude < 0.01f)
		{
			if (thisAnimator.isInitialized)
			{
				animatorVelocity = 0f;
				thisAnimator.SetFloat(AnimationVelocity, animatorVelocity);
			}
		}
		else
		{
			currentAnimationVelocity = Mathf.Lerp(currentAnimationVelocity, Mathf.Sqrt(sqrMagnitude) * MaxSpeedRCP, 10f * Time.deltaTime);
			if (thisAnimator.isInitialized)
			{
				// Eases the smoothed speed fraction with 1-(1-v)^2. For example, v = 0.5 gives
				// 0.75, so walk animations ramp up quickly at low speed.
				animatorVelocity = 1f - Mathf.Pow(1f - currentAnimationVelocity, 2f);
				thisAnimator.SetFloat(AnimationVelocity, animatorVelocity);
			}
		}
	}

	/// <summary>
	/// impactMeta picks the head hit: 0 left, 1 middle, 2 right. The left and right hit sources are
	/// nudged toward the hydra's left by 0.1 and 0.3 before the direction is taken.
	/// </summary>
	public override void AnimateImpact(bool impactHead, bool impactBody, float impactAnimationAmount, Vector3 hitFromPoint, float damage = 0f, int impactMeta = 0)
	{
		if (stunned)
		{
			return;
		}
		if (NetworkManager.IsSinglePlayerOrHost && !inCombat && damage > 0f)
		{
			StartCombat(0.3f, true, 15f);
		}
		if (!IsKnockedDown && hasAnimator && thisAnimator.isInitialized)
		{
			impactAnimating = true;
			if (impactMeta == 0)
			{
				hitFromPoint += base.transform.right * -0.1f;
			}
			else if (impactMeta == 2)
			{
				hitFromPoint += base.transform.right * -0.3f;
			}
			// The hit source's position in local space, flattened and normalized, serves as the
			// direction of the snap.
			Vector3 localHitDirection = base.transform.InverseTransformPoint(hitFromPoint);
			localHitDirection.y = 0f;
			localHitDirection.Normalize();
			SetImpactAnimationHydra(localHitDirection * impactAnimationAmount, impactMeta);
			StartCoroutine(EndImpactAnimation());
		}
	}

	/// <summary>
	/// Turns a local hit direction into head-snap blend values. Sideways is amplified 7 times,
	/// depth 2 times, then both are clamped to [-1, 1] and negated. For example, (0.2, 0, 0.98)
	/// becomes x = -1 and z = -1.
	/// </summary>
	protected void SetImpactAnimationHydra(Vector3 hitDirectionLocal, int impactMeta)
	{
		hitDirectionLocal.x *= 7f;
		hitDirectionLocal.z *= 2f;
		hitDirectionLocal.x = 0f - Mathf.Clamp(hitDirectionLocal.x, -1f, 1f);
		hitDirectionLocal.z = 0f - Mathf.Clamp(hitDirectionLocal.z, -1f, 1f);
		if (impactMeta == 0)
		{
			thisAnimator.SetFloat(AnimatorHeadLeftSnapLeftRight, hitDirectionLocal.x);
			thisAnimator.SetFloat(AnimatorHeadLeftSnapBackForward, hitDirectionLocal.z);
			SetAnimatorLayerWeight(AnimationLayerImpactLeftHead, 1f);
		}
		else if (impactMeta == 1)
		{
			thisAnimator.SetFloat(AnimatorHeadMiddleSnapLeftRight, hitDirectionLocal.x);
			thisAnimator.SetFloat(AnimatorHeadMiddleSnapBackForward, hitDirectionLocal.z);
			SetAnimatorLayerWeight(AnimationLayerImpactMiddleHead, 1f);
		}
		else if (impactMeta == 2)
		{
			thisAnimator.SetFloat(AnimatorHeadRightSnapLeftRight, hitDirectionLocal.x);
			thisAnimator.SetFloat(AnimatorHeadRightSnapBackForward, hitDirectionLocal.z);
			SetAnimatorLayerWeight(AnimationLayerImpactRightHead, 1f);
		}
	}

	/// <summary>
	/// Each impact layer is only ever lowered toward newWeight, never raised, so a layer already
	/// below it stays put.
	/// </summary>
	protected override void ReduceImpactAnimationLayerWeight(float newWeight)
	{
		SetAnimatorLayerWeight(AnimationLayerImpactLeftHead, Mathf.Min(thisAnimator.GetLayerWeight(AnimationLayerImpactLeftHead), newWeight));
		SetAnimatorLayerWeight(AnimationLayerImpactMiddleHead, Mathf.Min(thisAnimator.GetLayerWeight(AnimationLayerImpactMiddleHead), newWeight));
		SetAnimatorLayerWeight(AnimationLayerImpactRightHead, Mathf.Min(thisAnimator.GetLayerWeight(AnimationLayerImpactRightHead), newWeight));
	}

	/// <summary>
	/// Always false, so impact layers may fade at once.
	/// </summary>
	protected override bool IsAnimatorImpactLayerNotReadyToReduce()
	{
		return false;
	}

	protected override void SetTimeUntilNextAttack()
	{
		timeUntilNextAttack = ((!lastAttackWasMelee) ? 10f : 3f);
	}

	/// <summary>
	/// Damage from the flame weapon's shots. attackMeta works out to 0 here, because every flag
	/// feeding it is a false local constant.
	/// </summary>
	public override void BulletHitPlayer(PTTRPlayer player)
	{
		int num = 0;
		bool lunge = false;
		bool extraForce = false;
		byte attackMeta = (byte)((uint)((num == 0) ? 0 : 1) | (lunge ? 2u : 0u) | (extraForce ? 4u : 0u));
		EnemyAttackPlayer(shootyWeapon.damageAmountForEnemies, 1f, true, attackMeta, shootyWeapon);
	}

	/// <summary>
	/// Clears the EXPLODE keyword on all 24 custom material slots and stops any explosion loop. If
	/// not yet dead it applies a token hit and kills the hydra, then shatters every head and
	/// triggers the area explosion at the hydra's position.
	/// </summary>
	public override void ExplodeFromItem(bool alreadyDead = false)
	{
		if (hasCustomMaterials)
		{
			for (int i = 0; i < 24; i++)
			{
				if (customMaterials[i] != null)
				{
					customMaterials[i].DisableKeyword("EXPLODE");
				}
			}
		}
		if (hasExplosionLoopSound && explosionLoopSound != null)
		{
			explosionLoopSound.Stop(true, true);
			explosionLoopSound = null;
			hasExplosionLoopSound = false;
		}
		Vector3 position = base.transform.position;
		if (!alreadyDead)
		{
			Damage(0.001f, position, Vector3.zero, Vector3.zero, CharacterManager.player);
			Kill(true);
		}
		ExplodeHeads();
		EntityManager.GeneralExplosion(position, 7f, false, false, true, true, 300f, 10f, 50f, this, false, 2.3f, false, false, 0f, 0f);
		EntityManager.CreateExplosionEffect(position, Quaternion.identity, true);
	}

	/// <summary>
	/// Switches beam emission on. The following 1 s loop only waits, and since DoAttack does not
	/// yield on this coroutine it adds no delay.
	/// </summary>
	public IEnumerator StartBeamEffect()
	{
		for (int i = 0; i < beamParticles.Length; i++)
		{
			ParticleSystem.EmissionModule emission = beamParticles[i].emission;
			emission.enabled = true;
		}
		float t;
		for (t = 0f; t < 1f; t += Time.deltaTime)
		{
			yield return null;
		}
	}

	public IEnumerator StopBeamEffect()
	{
		for (int i = 0; i < beamParticles.Length; i++)
		{
			ParticleSystem.EmissionModule emission = beamParticles[i].emission;
			emission.enabled = false;
		}
		float t;
		for (t = 0f; t < 1f; t += Time.deltaTime)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Starts charge particles 0.4 s into the 2.4 s charge and stops them 1.1 s later, about 1.5 s
	/// in.
	/// </summary>
	public IEnumerator StartFireChargeEffect()
	{
		float t;
		for (t = 0f; t < 0.4f; t += Time.deltaTime)
		{
			yield return null;
		}
		for (int i = 0; i < chargeParticles.Length; i++)
		{
			ParticleSystem.EmissionModule emission = chargeParticles[i].emission;
			emission.enabled = true;
		}
		t = 0f;
		while (t < 1.1f)
		{
			t += Time.deltaTime;
			yield return null;
		}
		for (int j = 0; j < chargeParticles.Length; j++)
		{
			ParticleSystem.EmissionModule emission = chargeParticles[j].emission;
			emission.enabled = false;
		}
	}

	/// <summary>
	/// Both a query and an update: it resets and rewrites the three hasHead flags and picks
	/// shootPosition. The middle head is preferred, then head 1, then head 3.
	/// </summary>
	private bool AreAllHeadsIntact()
	{
		hasHead1 = true;
		hasHead2 = true;
		hasHead3 = true;
		int numElements = regenElementsHead1.Length;
		for (int i = 0; i < numElements; i++)
		{
			if (regenElementsHead1[i].isRegenerating)
			{
				hasHead1 = false;
				break;
			}
		}
		for (int j = 0; j < numElements; j++)
		{
			if (regenElementsHead2[j].isRegenerating)
			{
				hasHead2 = false;
				break;
			}
		}
		for (int k = 0; k < numElements; k++)
		{
			if (regenElementsHead3[k].isRegenerating)
			{
				hasHead3 = false;
				break;
			}
		}
		if (hasHead2)
		{
			shootPosition = head2ShootPoint;
		}
		else if (hasHead1)
		{
			shootPosition = head1ShootPoint;
		}
		else if (hasHead3)
		{
			shootPosition = head3ShootPoint;
		}
		else
		{
			// With every head regenerating, the head whose element 2 has the most active blocks is
			// used, and ties fall to head 1 or 3. For example, counts 20, 50, 50 for heads 1, 2, 3
			// choose head 3, because head 2 is not strictly above head 3.
			int head1ActiveBlocks = regenElementsHead1[2].numActiveBlocks;
			int head2ActiveBlocks = regenElementsHead2[2].numActiveBlocks;
			int head3ActiveBlocks = regenElementsHead3[2].numActiveBlocks;
			if (head2ActiveBlocks > head1ActiveBlocks && head2ActiveBlocks > head3ActiveBlocks)
			{
				shootPosition = head2ShootPoint;
			}
			else if (head3ActiveBlocks > head1ActiveBlocks)
			{
				shootPosition = head3ShootPoint;
			}
			else
			{
				shootPosition = head1ShootPoint;
			}
		}
		return hasHead1 && hasHead2 && hasHead3;
	}

	/// <summary>
	/// Shatters elements 3 down to 0 of each head outward from the hydra's position, so each head
	/// array needs at least four elements.
	/// </summary>
	public void ExplodeHeads()
	{
		Vector3 position = base.transform.position;
		for (int elementIndex = 3; elementIndex >= 0; elementIndex--)
		{
			regenElementsHead1[elementIndex].ExplodeIntoChunks(100f, 400f, position, false, false, 1f, 0f, false, false);
		}
		for (int elementIndex = 3; elementIndex >= 0; elementIndex--)
		{
			regenElementsHead2[elementIndex].ExplodeIntoChunks(100f, 400f, position, false, false, 1f, 0f, false, false);
		}
		for (int elementIndex = 3; elementIndex >= 0; elementIndex--)
		{
			regenElementsHead3[elementIndex].ExplodeIntoChunks(100f, 400f, position, false, false, 1f, 0f, false, false);
		}
	}

	/// <summary>
	/// Death needs all three heads' element 2 under 35 active blocks. One head at 35 or more keeps
	/// the hydra alive.
	/// </summary>
	private bool ShouldDie()
	{
		if (regenElementsHead1[2].numActiveBlocks < 35 && regenElementsHead2[2].numActiveBlocks < 35)
		{
			return regenElementsHead3[2].numActiveBlocks < 35;
		}
		return false;
	}

	/// <summary>
	/// Stops the charge and regeneration sounds so neither keeps playing after death.
	/// </summary>
	protected override void SubclassDoKill()
	{
		if (flamePrepareSound)
		{
			flamePrepareSound.Stop(true, true);
			flamePrepareSound = null;
		}
		if (playingRegenSound)
		{
			regenerateSound.Stop();
			playingRegenSound = false;
		}
	}

	/// <summary>
	/// Turns off regeneration on every head element before the base kill runs, so destroyed heads
	/// do not rebuild on the corpse.
	/// </summary>
	protected override void SubclassKillVoxelElements()
	{
		int numElements = regenElementsHead1.Length;
		for (int i = 0; i < numElements; i++)
		{
			if (regenElementsHead1[i])
			{
				regenElementsHead1[i].canRegenerate = false;
				regenElementsHead1[i].isRegenerating = false;
			}
		}
		for (int j = 0; j < numElements; j++)
		{
			if (regenElementsHead2[j])
			{
				regenElementsHead2[j].canRegenerate = false;
				regenElementsHead2[j].isRegenerating = false;
			}
		}
		for (int k = 0; k < numElements; k++)
		{
			if (regenElementsHead3[k])
			{
				regenElementsHead3[k].canRegenerate = false;
				regenElementsHead3[k].isRegenerating = false;
			}
		}
		base.SubclassKillVoxelElements();
	}
}
