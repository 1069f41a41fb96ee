/*
 * Drives a worm enemy through a timed state machine: surfaced Idle, Decend, hidden Moving, Chasing
 * when it has a target, then Breach back to Idle. From Idle, a target within 7 units horizontally
 * leads to Burrowing instead, and a burrow strike. SubclassUpdate adds frame time to
 * currentStateTime and switches state when it reaches currentStateTimeLimit. Each DoState method
 * sets the state and movement flags, and on the host it sends a reliable packet so that clients
 * run the matching ClientDoState method. partsVisible records whether the worm is above ground,
 * and it blocks damage, fire, poison, shock and voxel damage while the worm is hidden.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemyBoreWorm : EnemyBeneathMelee
{
	/// <summary>
	/// SubclassDoKill disables every entry without a null check, so the array must not contain
	/// empty slots.
	/// </summary>
	[Header("BORE WORM")]
	public Renderer[] disableOnDeath;

	//--- Anim Integers ---
	protected static readonly int	AnimationImpactHeadLeftRight		= Animator.StringToHash("HeadLeftRight");
	protected static readonly int	AnimationImpactHeadBackForward		= Animator.StringToHash("HeadBackForward");
	/// <summary>
	/// These hashes are filled in by SubclassAnimatorSetup and stay zero until it runs.
	/// </summary>
	protected int	AnimBreach;
	protected int	AnimDecend;
	protected int	AnimAttack1;
	protected int	AnimAttack2;
	protected int	AnimBurrowStrike;

	public enum State
	{
		Idle,
		Moving,
		Chasing,
		Breach,
		Decend,
		Attacking,
		Burrowing,
	}

	/// <summary>
	/// Durations in seconds. The min/max pairs feed Random.Range when a state begins.
	/// </summary>
	private float idleTimeMin = 12f;
	private float idleTimeMax = 16f;
	private float movingTimeMin = 5f;
	private float movingTimeMax = 10f;
	private float movingTimeWithTargetMin = 5f;
	private float movingTimeWithTargetMax = 10f;
	private float decentTime = 1.5f;
	private float breachTime = 2f;
	private float chasingTime = 16f;

	private State currentState;
	private float currentStateTime;
	/// <summary>
	/// When currentStateTime reaches this limit, SubclassUpdate switches state. Setting
	/// currentStateTime to the limit forces the switch on the next update.
	/// </summary>
	private float currentStateTimeLimit = 1f;
	private float powerUpT;
	/// <summary>
	/// Starts above 8, so a target found during the first Idle ends that Idle at once.
	/// </summary>
	private float timeWithNoTarget = 10f;
	private float burrowingTime = 4f;

	private float movingRotationSpeed = 60f;
	private float attackRotationSpeed = 15f;

	//--- Particle Systems ---
	public ParticleSystem[] tunnelingParticles;
	/// <summary>
	/// Mirrors the emission state so emission is toggled only when it changes. The loops that use
	/// it assume tunnelingParticles has at least two entries.
	/// </summary>
	private bool tunnelingParticlesActive = false;

	//--- GameObjects ---
	public GameObject[] voxelElementsClipAttack;

	//--- Particle Systems ---
	public ParticleSystemRenderer particles1;
	public ParticleSystemRenderer particles2;
  
	//--- Particle Materials ---
	public Material particles1MatDirt;
	public Material particles2MatDirt;

	public JALVIRIOSoundSource soundMoving;

	private bool wasStoppedBeforeEntangle;
	private bool attackFromHost;

	/// <summary>
	/// Seconds until the clip-attack elements return to the animating layer. The countdown only
	/// runs while not attacking, and any value of zero or less means nothing is pending.
	/// </summary>
	private float timeUntilClip = -1f;
	/// <summary>
	/// False while the worm travels hidden underground (Moving and Chasing), true once it breaches.
	/// </summary>
	private bool partsVisible = true;
	
  private const string SoundBurrowStrike = "BoreWormBurrowStrike";
  private const string SoundBite = "BoreWormBite";
  private const string SoundSlam = "BoreWormSlam";

  private const string SoundEmerge = "BoreWormEmerge";
  private const string SoundDescend = "BoreWormDescend";

  private const string SoundBoreWormBurrowStrikeHit = "BoreWormBurrowStrikeHit";
  private const string SoundBoreWormBiteHit = "BoreWormBiteHit";
  private const string SoundBoreWormSlamHit = "BoreWormSlamHit";
  private const string SoundBoreWormSlamHitGround = "BoreWormSlamHitGround";
  
	protected override void SubclassEnemyInit()
	{
		base.SubclassEnemyInit();
		// The worm begins Idle for a random 12 to 16 seconds.
		currentStateTimeLimit = Random.Range(idleTimeMin, idleTimeMax);

		chasePlayer = false;
		canMoveWhileStopped = true;
		moveToInFrontOfPlayer = true;
		moveToInFrontOfPlayerDistance = 2f;
		canMove = false;
		canEntangle = true;

		rotationSpeed = attackRotationSpeed;

		StopMoving(true);

		if (GameManager.IsBeneath)
		{
			// Outside area 1 of the Beneath levels, the dust particles are switched to the dirt
			// materials.
			if (Beneath.CurrentArea != 1)
			{
				//--- Update Particle Material ---
				if (particles1 && particles1MatDirt)
				{
					particles1.sharedMaterial = particles1MatDirt;
				}

				//--- Update Particle Material ---
				if (particles2 && particles2MatDirt)
				{
					particles2.sharedMaterial = particles2MatDirt;
				}
			}
		}
	}

	protected override void SubclassAnimatorSetup()
	{
		AnimBreach = Animator.StringToHash("breach");
		AnimDecend = Animator.StringToHash("decend");
		AnimAttack1 = Animator.StringToHash("attack1");
		AnimAttack2 = Animator.StringToHash("attack2");
		AnimBurrowStrike = Animator.StringToHash("burrow_strike");
	}

	protected override void SubclassEntangle()
	{
		// Remembered so that SubclassUnentangle restarts movement only if the worm was moving
		// before.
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
		// Freezes the animation while entangled. The attack coroutines also stop advancing their
		// timers during this time.
		thisAnimator.speed = 0f;
	}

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
	/// Called on the host from SubclassUpdate and on clients from DoUpdateMuliplayerClient, so both
	/// sides restore clip layers and toggle particles alike.
	/// </summary>
	protected void UpdateHostAndClient()
  {
    if (!isAttacking && timeUntilClip > 0f)
    {
      timeUntilClip -= Time.deltaTime;

      if(timeUntilClip <= 0f)
      {
        for (int i = 0; i < voxelElementsClipAttack.Length; i++)
        {
          if (voxelElementsClipAttack[i] != null && voxelElementsClipAttack[i])
          {
				voxelElementsClipAttack[i].layer = LayerManager.VoxelObjectAnimatingLayer;
          }
        }
      }
    }

		//--- Particle Effects ---
		if (!partsVisible)
		{
			// This is a squared speed, compared directly against the 0.15 threshold.
			float forwardSpeed = Velocity.sqrMagnitude;
			// Example: a speed of 0.4 gives 0.16, which turns emission on, while 0.38 gives about
			// 0.144, which turns it off.
			if (forwardSpeed >= 0.15f && !tunnelingParticlesActive)
			{
				tunnelingParticlesActive = true;

				//--- Tunneling Particles ---
				for (int i = 0; i < 2; i++)
				{
					ParticleSystem.EmissionModule particleEmission = tunnelingParticles[i].emission;
					particleEmission.enabled = true;
				}
			}
			else if (forwardSpeed < 0.15f && tunnelingParticlesActive)
			{
				tunnelingParticlesActive = false;
			
				//--- Tunneling Particles ---
				for (int i = 0; i < 2; i++)
				{
					ParticleSystem.EmissionModule particleEmission = tunnelingParticles[i].emission;
					particleEmission.enabled = false;
				}
			}
		}
		else if (tunnelingParticlesActive)
		{
			tunnelingParticlesActive = false;
			
			//--- Tunneling Particles ---
			for (int i = 0; i < 2; i++)
			{
				ParticleSystem.EmissionModule particleEmission = tunnelingParticles[i].emission;
				particleEmission.enabled = false;
			}
		}
	}
	
	public override void DoUpdateMuliplayerClient()
	{
		base.DoUpdateMuliplayerClient();
		UpdateHostAndClient();
	}

	protected override bool SubclassUpdate()
	{
		if (Target != null)
		{
			// A target found after more than 8 seconds without one ends Idle on the spot.
			if (timeWithNoTarget > 8f)
			{
				if (currentState == State.Idle)
				{
					currentStateTime = currentStateTimeLimit;
				}
			}
			timeWithNoTarget = 0f;
			// A target more than 10 units away makes Idle run six times faster (five extra plus
			// the normal step below). A 12-second Idle then ends after about 2 seconds.
			if (currentState == State.Idle && PrideTor.DistanceSqr(target.GetTargetPosition(), GetTargetPosition()) > 100f)
			{
				currentStateTime += Time.deltaTime * 5f;
			}
			else if (currentState == State.Moving && PrideTor.DistanceSqr(target.GetTargetPosition(), GetTargetPosition()) > 100f)
			{
				currentStateTime += Time.deltaTime * 3f;
			}
		}
		else
		{
			timeWithNoTarget += Time.deltaTime;
		}

		UpdateHostAndClient();

		currentStateTime += Time.deltaTime;
		// Each switch resets currentStateTime to zero, so a state that does not change waits a
		// full limit again.
		if (currentStateTime >= currentStateTimeLimit)
		{
			currentStateTime = 0f;
			if (currentState == State.Breach)
			{
				currentState = State.Idle;
				currentStateTimeLimit = Random.Range(idleTimeMin, idleTimeMax);
				canMove = false;
				chasePlayer = false;
				canEntangle = true;
				rotationSpeed = attackRotationSpeed;
				// navMeshAgent is used here without a null check, so the worm needs one.
				navMeshAgent.rotationSpeed = rotationSpeed;
				StopMoving(true);
			}
			else if (currentState == State.Idle)
			{
				// 49 is 7 squared, which compares horizontal distance only.
				if (Target != null && PrideTor.DistanceXZSqr(transform.localPosition, Target.GetTargetPosition()) < 49f)
				{
					currentState = State.Burrowing;
					currentStateTimeLimit = burrowingTime;
					canMove = false;
					chasePlayer = false;
					canEntangle = false;
					StopMoving(true);
				}
				else
				{
					DoStateDescend();
				}
			}
			else if (currentState == State.Burrowing)
			{
				// If an attack is still running, Burrowing waits another burrowingTime before
				// descending.
				if (!isAttacking) { DoStateDescend(); }
			}
			else if (currentState == State.Decend)
			{
				DoStateMoving();
			}
			else if (currentState == State.Moving)
			{
				// With a target, the hidden worm chases for up to 16 seconds at ten times speed.
				// Without one, it surfaces.
				if (Target != null)
				{
					currentState = State.Chasing;
					currentStateTimeLimit = chasingTime;
					canMove = true;
					chasePlayer = true;
					canEntangle = false;
					speedMod = 10f;
					rotationSpeed = movingRotationSpeed;
					navMeshAgent.rotationSpeed = rotationSpeed;
					StartMoving();
				}
				else
				{
					DoStateBreach();
				}
			}
			else if (currentState == State.Chasing)
			{
				DoStateBreach();
			}
		}

		if (currentState == State.Chasing)
		{
			if (Target != null)
			{
				// Chasing ends early once the worm is within 1.5 units horizontally of its last
				// destination and either within 2 units of the target or more than 4 seconds into
				// the chase.
				if ((Vector3.SqrMagnitude((Target.GetTargetPosition() - transform.localPosition)) < 4f || currentStateTime > 4f) && PrideTor.DistanceXZSqr(lastDestinationUsed, transform.localPosition) < 2.25f)
				{
					currentStateTime = currentStateTimeLimit;
				}
			}
		}
		else if (currentState == State.Moving)
		{
			// Wanders by choosing a random point up to 10 units away horizontally and 1 unit
			// vertically whenever it has no path or is within 0.5 of the end.
			if (!navMeshAgent.hasPath || navMeshAgent.remainingDistance < 0.5f)
			{
				Vector3 random = transform.localPosition;
				random.x += Random.Range(-10f, 10f);
				random.y += Random.Range(-1f, 1f);
				random.z += Random.Range(-10f, 10f);
				SetDestination(random);
			}
		}

		// Returns true only in Idle and Burrowing.
		return (currentState == State.Idle || currentState == State.Burrowing);
	}

	/// <summary>
	/// Called on clients when the host's breach packet arrives. The host check inside DoStateBreach
	/// keeps clients from sending the packet again.
	/// </summary>
	public void ClientDoStateBreach()
	{
		DoStateBreach();
	}

	private void DoStateBreach()
	{
		if (NetworkManager.IsMultiplayerAndHost)
		{
			CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_BoreWormBreach, CharacterManager.EmptyByteArray);
		}

		currentState = State.Breach;

		timeUntilClip = 2f;
		// Moves the clip elements to the ignore-others layer and sets timeUntilClip to 1 second.
		NoClip();

		JALVIRIOSoundManager.PlayOneShot(SoundEmerge, transform.position, JALVIRIOSoundManager.SoundType.Effect);

		// Stops the underground moving loop while the worm is above ground.
		soundMoving.Stop(true);

		currentStateTimeLimit = breachTime;
		canMove = false;
		chasePlayer = false;
		canEntangle = false;
		StopMoving(true);
		SetAnimationTrigger(AnimBreach);

		//--- Make Parts Visible ---
		SetVisibility(true);

		//--- Effects ---
		StartCoroutine(BoreWormExplodeEffect(0.3f, transform.localPosition));
	}

	public void ClientDoStateMoving()
	{
		DoStateMoving();
	}

	private void DoStateMoving()
	{
		if (NetworkManager.IsMultiplayerAndHost)
		{
			CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_BoreWormMoving, CharacterManager.EmptyByteArray);
		}

		currentState = State.Moving;

    soundMoving.Play();

		currentStateTimeLimit = hasTarget ? Random.Range(movingTimeWithTargetMin, movingTimeWithTargetMax) : Random.Range(movingTimeMin, movingTimeMax);
		canMove = true;
		chasePlayer = false;
		canEntangle = false;
		// Resets the tenfold speed left over from Chasing.
		speedMod = 1f;
		StartMoving();

		//--- Turn of Parts Visible ---
		SetVisibility(false);
	}

	public void ClientDoStateDescend()
	{
		DoStateDescend();
	}

	private void DoStateDescend()
	{
		if (NetworkManager.IsMultiplayerAndHost)
		{
			CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_BoreWormDescend, CharacterManager.EmptyByteArray);
		}

		currentState = State.Decend;

    JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundDescend), transform.position);

		currentStateTimeLimit = decentTime;
		canMove = false;
		chasePlayer = false;
		canEntangle = false;
		StopMoving(true);
		SetAnimationTrigger(AnimDecend);

		//--- Effects ---
		StartCoroutine(BoreWormExplodeSimpleEffect(1f, transform.localPosition + (transform.forward * 1.1f)));
	}

	protected override bool SubClassEnemyUpdateWithTarget()
	{
		return false;
	}

	protected override void SetMovementAnimation() {}

	protected override void SubclassAnimatorBinds() {}

	protected override void SetImpactAnimation(Vector3 hitDirectionLocal, bool impactHead, bool impactBody)
	{
		hitDirectionLocal.x *= 5f;
		// x is scaled by 5, clamped, then negated. An input of 0.1 gives -0.5, and 0.4 gives -1.
		hitDirectionLocal.x = -Mathf.Clamp(hitDirectionLocal.x, -1f, 1f);
		hitDirectionLocal.z = Mathf.Clamp(hitDirectionLocal.z, -1f, 1f);
		thisAnimator.SetFloat(AnimationImpactHeadLeftRight, hitDirectionLocal.x);
		thisAnimator.SetFloat(AnimationImpactHeadBackForward, hitDirectionLocal.z);

		SetAnimatorLayerWeight(AnimationLayerImpact, 1f);
	}

	protected override bool IsAnimatorImpactLayerNotReadyToReduce()
	{
		return false;    
	}

	protected override float SubClassModifyDamage(float damage)
	{
		// While hidden underground, every hit deals zero damage.
		if (!partsVisible)
		{
			damage = 0f;
		}

		return damage;
	}

	protected override float SubclassDamageResponse(float amount, Vector3 hitPoint, Vector3 hitDirectionLocal, Vector3 force)
	{
		if (currentState == State.Idle)
		{
			// Being hit while Idle ends Idle on the next update, which leads to Decend or
			// Burrowing.
			currentStateTime = currentStateTimeLimit;
		}
		return amount;
	}

	public override void ClientDoAttack(byte[] data, int dataLength)
	{
		// The first byte is 0 for a bite, 1 for a lunge and 2 for a burrow strike, matching what
		// the host sends in DoAttack.
		if (dataLength > 0)
		{
			if (data[0] == 2)
			{
				currentState = State.Burrowing;
			}
			if (!isDead)
			{
				// The flag only needs to cover the part of the coroutine that runs before its
				// first yield, because that is where the lunge choice is read.
				attackFromHost = true;
				StartCoroutine(DoAttack(data[0] == 1));
				attackFromHost = false;
			}
		}
	}

	protected override IEnumerator DoAttack(bool lunge)
	{
		isAttacking = true;
		lastAttackTime = Time.time;

		// Must be read before currentState is changed to Attacking below.
		bool burrowStrike = currentState == State.Burrowing;
		if (!burrowStrike && !attackFromHost)
		{
			// Outside a burrow strike the host chooses lunge or bite at random; the result is
			// sent to clients in the packet that follows, and clients keep that choice.
			lunge = (Random.value < 0.5f);
		}

		currentState = State.Attacking;

		waitingForAttackDamage = true;
		canEntangle = true;

		if (NetworkManager.IsMultiplayerAndHost)
		{
			// Byte 2 stands for a burrow strike, 1 for a lunge and 0 for a bite.
			CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_SyncDoAttack, burrowStrike ? CharacterManager.ByteArray2 : (lunge ? CharacterManager.ByteArray1 : CharacterManager.ByteArray0));
		}

		leftHandPunchWeapon.isAttacking = true;
		StopMoving(true);
		// Restored after the attack ends, along every path.
		canMoveWhileStopped = false;

		NoClip();

		if (burrowStrike)
		{
			leftHandPunchWeapon.customHitSound = SoundBoreWormBurrowStrikeHit;
			PlayAttackSound(3);
			SetAnimationTrigger(AnimBurrowStrike);
      JALVIRIOSoundManager.PlayOneShot(SoundBurrowStrike, transform.position, JALVIRIOSoundManager.SoundType.Effect);

      float t = 0f;
			// t advances only while the worm is not entangled, so entanglement pauses the strike.
			// The woosh plays at 0.66, the hit check at 0.86 and the dust burst at 1.06.
			while (t < 0.66f)
			{
				if (!isEntangled)
				{
					t += Time.deltaTime;
				}
				if (isDead) { break; }
				yield return null;
			}
			DoWooshSound(1f);
			while (t < 0.86f)
			{
				if (!isEntangled)
				{
					t += Time.deltaTime;
				}
				if (isDead) { break; }
				yield return null;
			}
			CheckPlayerHit(1f);
			while (t < 1.06f)
			{
				if (!isEntangled)
				{
					t += Time.deltaTime;
				}
				if (isDead) { break; }
				yield return null;
			}

			//--- Effects ---
			StartCoroutine(BoreWormExplodeSimpleEffect(0f, transform.localPosition + (transform.forward * 1.1f)));
		}
		else
		{
			IEnumerator co = DoAttackWooshAndDamage(lunge);
			// DoAttack waits for the lunge or bite coroutine to finish before it cleans up.
			yield return StartCoroutine(co);
		}

		canMoveWhileStopped = true;
		if (isDead) 
		{ 
			yield break; 
		}
		
		// isAttacking may already have been cleared by an earlier StopAttacking.
		if (isAttacking)
		{
			StopAttacking();
		}

		// StopAttacking has just set Idle, but a burrow strike goes straight back to hidden Moving
		// with the same settings as DoStateMoving and no packet. Clients reach this point by
		// running the same coroutine.
		if (burrowStrike)
		{
			currentState = State.Moving;

      soundMoving.Play();

      currentStateTimeLimit = hasTarget ? Random.Range(movingTimeWithTargetMin, movingTimeWithTargetMax) : Random.Range(movingTimeMin, movingTimeMax);
			canMove = true;
			chasePlayer = false;
			canEntangle = false;
			speedMod = 1f;
			StartMoving();

			//--- Turn of Parts Visible ---
			SetVisibility(false);
		}
	}

	protected override IEnumerator DoAttackWooshAndDamage(bool lunge)
	{
		float t = 0f;
		
		// Lunge timeline: the woosh plays at 0.63 and the hit check at 0.86. Bite timeline: the
		// woosh plays at 0.3 and the hit check at 0.6. Both pause while entangled.
		if (lunge)
		{
			leftHandPunchWeapon.customHitSound = SoundBoreWormSlamHit;
			PlayAttackSound(4);
			SetAnimationTrigger(AnimAttack1);
      JALVIRIOSoundManager.PlayOneShot(SoundSlam, transform.position, JALVIRIOSoundManager.SoundType.Effect);

      while (t < 0.63f)
			{
				if (!isEntangled)
				{
					t += Time.deltaTime;
				}
				if (isDead) { break; }
				yield return null;
			}
			DoWooshSound(1f);
			while (t < 0.86f)
			{
				if (!isEntangled)
				{
					t += Time.deltaTime;
				}
				if (isDead) { break; }
				yield return null;
			}

			// A missed slam keeps waiting until t reaches 0.9, then plays the ground
			// impact at the head if it has one.
			if (!CheckPlayerHit(1f))
			{
				while (t < 0.9f)
				{
					if (!isEntangled)
					{
						t += Time.deltaTime;
					}
					if (isDead) { break; }
					yield return null;
				}

        if (headTransform)
				{
          JALVIRIOSoundManager.PlayOneShot(SoundBoreWormSlamHitGround, headTransform.position, JALVIRIOSoundManager.SoundType.Effect);
        }
        else
        {
          JALVIRIOSoundManager.PlayOneShot(SoundBoreWormSlamHitGround, transform.position, JALVIRIOSoundManager.SoundType.Effect);
        }
			}
		}
		else
		{
			leftHandPunchWeapon.customHitSound = SoundBoreWormBiteHit;
			PlayAttackSound(5);
			SetAnimationTrigger(AnimAttack2);
      JALVIRIOSoundManager.PlayOneShot(SoundBite, transform.position, JALVIRIOSoundManager.SoundType.Effect);

      while (t < 0.3f)
			{
				if (!isEntangled)
				{
					t += Time.deltaTime;
				}
				if (isDead) { break; }
				yield return null;
			}
			DoWooshSound(1f);
			while (t < 0.6f)
			{
				if (!isEntangled)
				{
					t += Time.deltaTime;
				}
				if (isDead) { break; }
				yield return null;
			}
			CheckPlayerHit(1f);
		}
	}

	public override void StopAttacking()
	{
		isAttacking = false;
		leftHandPunchWeapon.StopAttacking();
		currentState = State.Idle;
		
		// The clip elements return to the animating layer one second after the attack ends.
		timeUntilClip = 1f;
	}

	private void NoClip()
	{
		// Lets the attacking parts pass through other voxel objects. timeUntilClip undoes this
		// later.
		for (int i = 0; i < voxelElementsClipAttack.Length; i++)
    {
      if (voxelElementsClipAttack[i] != null && voxelElementsClipAttack[i])
      {
        voxelElementsClipAttack[i].layer = LayerManager.VoxelObjectIgnoreOthersLayer;
      }
    }

    timeUntilClip = 1f;
	}

	protected override void SubclassKillVoxelElements()
	{
		float clearTime = Time.time;
		for (int i = 0; i < voxelElements.Length; i++)
		{
			VoxelElement element = voxelElements[i];
			if (element)
			{
				// Each voxel piece of the dead worm is cleared 15 seconds after death.
				element.clearTime = clearTime + 15f;
			}
		}
	}

	protected override void SubclassDoKill()
	{
		for (int d = 0; d < disableOnDeath.Length; d++)
		{
			disableOnDeath[d].enabled = false;
		}

		//--- Tunneling Particles ---
		for (int i = 0; i < 2; i++)
		{
			if (tunnelingParticles[i])
			{
				ParticleSystem.EmissionModule particleEmission = tunnelingParticles[i].emission;
				particleEmission.enabled = false;
			}
		}

		if (soundMoving)
		{
			soundMoving.Stop(true);
		}
	}

	protected override void UnCull()
	{
		for (int i = 0; i < lodRenderers.Length; i++)
		{
			if (lodRenderers[i])
			{
				lodRenderers[i].enabled = true;
			}
		}

		// Unlike a plain uncull, the part renderers stay hidden while the worm is underground.
		if (partsVisible && vemc && vemc.enabled)
		{
			vemc.SetRendererVisibility(true);
		}

		lodIsVisible	= true;
		fullCulled		= false;

		if (inCombat == false || animatorCulled == true)
		{
			AnimatorCull(false);
		}
	}

	private void SetVisibility(bool visible)
	{
		partsVisible = visible;

		if (!visible)
		{
			StopShock();
		}

		// If the element mesh controller is active, it handles all renderers. Otherwise each
		// bodypart renderer is switched, and severed ones are skipped.
		if (vemc && vemc.enabled)
		{
			vemc.SetRendererVisibility(visible);
			return;
		}
		for (int i = 0; i < voxelElements.Length; i++)
		{
			VoxelElement element = voxelElements[i];
			if (element != null)
			{
				Bodypart bodypart = element.GetComponent<Bodypart>();
				if (bodypart && !bodypart.severed)
				{
					Renderer renderer = bodypart.GetComponent<Renderer>();
					if (renderer)
					{
						renderer.enabled = visible;
					}
				}
			}
		}
	}

	private IEnumerator BoreWormExplodeEffect(float delay, Vector3 position)
	{
		// Counts the delay down by frame time, then spawns the explosion at the worm's current
		// localPosition with a random yaw.
		float t = delay;
		while (t > 0f)
		{
			t -= Time.deltaTime;
			yield return null;
		}

		if (GameManager.IsBeneath && Beneath.CurrentArea != 1)
		{
				EntityManager.CreateBoreWormExplosionDirt(transform.localPosition, Quaternion.Euler(0f, Random.value * 360f, 0f), true); 
		}
		else
		{
				EntityManager.CreateBoreWormExplosion(transform.localPosition, Quaternion.Euler(0f, Random.value * 360f, 0f), true); 
		}
	}

	private IEnumerator BoreWormExplodeSimpleEffect(float delay, Vector3 position)
	{
		float t = delay;
		while (t > 0f)
		{
			t -= Time.deltaTime;
			yield return null;
		}

		// Outside area 1 of the Beneath levels, the dirt variant of the simple explosion is used.
		if (GameManager.IsBeneath && Beneath.CurrentArea != 1)
		{
				EntityManager.CreateBoreWormExplosionSimpleDirt(transform.localPosition, Quaternion.Euler(0f, Random.value * 360f, 0f), true);
		}
		else
		{
				EntityManager.CreateBoreWormExplosionSimple(transform.localPosition, Quaternion.Euler(0f, Random.value * 360f, 0f), true);
		}
	}

	public override bool CanDamageVoxels()
	{
		// The worm only damages voxels while it is above ground.
		return partsVisible;
	}

	public override void SetOnFire()
	{
		// A hidden worm cannot be set on fire.
		if (!partsVisible)
		{
			return;
		}
		base.SetOnFire();
	}

	[ContextMenu("Text Shock")]
	public override void Shock(float shockTime = 2.3f)
	{
		// A hidden worm cannot be shocked.
		if (!partsVisible)
		{
			return;
		}
		base.Shock(shockTime);
	}

	public override void FireUpdate()
	{
		if (onFire)
		{
			if (!isDead && partsVisible)
			{
				Damage(fireDamagePerSecond * fireDamageReceivedMultiplier * Time.deltaTime, transform.localPosition, PrideTor.Vector3Zero, PrideTor.Vector3Zero, null);
			}
			fireTimeRemaining -= Time.deltaTime;
			// Fire goes out as soon as the worm hides, burrows or descends, even with time
			// remaining. Otherwise outer blocks are burned once per second.
			if (fireTimeRemaining <= 0f || !partsVisible || currentState == State.Burrowing || currentState == State.Decend)
			{
				StopFire();
			}
			else
			{
				fireTimeUntilBurn -= Time.deltaTime;
				if (fireTimeUntilBurn < 0f)
				{
					fireTimeUntilBurn = 1f;
					for (int i = 0; i < voxelElements.Length; i++)
					{
						if (voxelElements[i])
						{
							voxelElements[i].SetBurnOnOuterBlocks();
						}
					}
				}
			}
		}
	}

	public override void PoisonUpdate()
	{
		if (poisoned)
		{
			if (!isDead && partsVisible)
			{
				Damage(poisonDamagePerSecond * poisonDamageReceivedMultiplier * Time.deltaTime, transform.localPosition, PrideTor.Vector3Zero, PrideTor.Vector3Zero, null);
			}

			poisonTimeRemaining -= Time.deltaTime;
			// Poison ends under the same conditions as fire. Its once-per-second timer only resets
			// here and triggers nothing else.
			if (poisonTimeRemaining <= 0f || !partsVisible || currentState == State.Burrowing || currentState == State.Decend)
			{
				StopPoison();
			}
			else
			{
				poisonTimeUntilBurn -= Time.deltaTime;
				if (poisonTimeUntilBurn < 0f)
				{
					poisonTimeUntilBurn = 1f;
				}
			}
		}
	}
}
