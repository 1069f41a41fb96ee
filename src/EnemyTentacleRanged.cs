/*
 * Drives a ranged tentacle enemy through a timed cycle. It sits Idle above ground, descends,
 * travels hidden Underground, then breaches and returns to Idle, each phase ending when
 * currentStateTime reaches currentStateTimeLimit. SubclassUpdate and DoUpdatePreCombat advance
 * that cycle, while DoAttack takes over the state with Load and Fling before firing shootyWeapon.
 * SetVisibility records in partsVisible whether the body is shown, and culling, fire, poison,
 * shock and voxel damage all check that flag. The host plays sounds and attacks locally and sends
 * a sound index or attack packet so that clients repeat them.
 */
using System;
using System.Collections;
using UnityEngine;

public class EnemyTentacleRanged : EnemyBeneathMelee
{
	[Header("Tentacle Ranged")]
	private float idleTimeMin = 7f;

	private float idleTimeMax = 13f;

	private float movingTimeMin = 5f;

	private float movingTimeMax = 10f;

	private float decentTime = 1.5f;

	private float breachTime = 2f;

	private float chasingTime = 8f;

	/// <summary>
	/// Seconds the current phase may last. SubclassEnemyInit replaces the starting 1 with an idle
	/// duration between 7 and 13 seconds.
	/// </summary>
	private float currentStateTimeLimit = 1f;

	private const string SoundDescend = "TentacleRangedDescend";

	private const string SoundBreach = "TentacleRangedBreach";

	private const string SoundShoot = "TentacleRangedShoot";

	private const string SoundIncoming = "TentacleRangedIncoming";

	/// <summary>
	/// Byte values sent through SyncSound and matched again in ClientPlaySound, so the two must
	/// stay in step.
	/// </summary>
	private const byte SoundIndex_SoundDescend = 0;

	private const byte SoundIndex_SoundBreach = 1;

	private float timeWithNoTarget = 10f;

	private float burrowingTime = 4f;

	private float movingRotationSpeed = 60f;

	private float attackRotationSpeed = 15f;

	public Renderer[] disableOnDeath;

	public WeaponGun shootyWeapon;

	protected int AnimBreach;

	protected int AnimDecend;

	protected int AnimLoad;

	protected int AnimFling;

	/// <summary>
	/// False while the body is hidden underground.
	/// </summary>
	private bool partsVisible = true;

	private EnemyTentacleRanged.State currentState;

	private float currentStateTime;

	private float powerUpT;

	/// <summary>
	/// Only the first two entries are toggled, so the array must hold at least two systems.
	/// </summary>
	public ParticleSystem[] tunnelingParticles;

	private bool tunnelingParticlesActive;

	protected override void SubclassEnemyInit()
	{
		base.SubclassEnemyInit();
		currentStateTimeLimit = UnityEngine.Random.Range(idleTimeMin, idleTimeMax);
		chasePlayer = false;
		canMoveWhileStopped = true;
		canMove = false;
		chasePlayer = false;
		// The gun is marked as held by this enemy so that DoAttack can fire it later through
		// StartAttacking.
		if (shootyWeapon)
		{
			shootyWeapon.characterHolding = this;
			shootyWeapon.SetHeld(true);
		}
	}

	protected override void SubclassAnimatorSetup()
	{
		AnimBreach = Animator.StringToHash("breach");
		AnimDecend = Animator.StringToHash("decend");
		AnimLoad = Animator.StringToHash("load");
		AnimFling = Animator.StringToHash("fling");
	}

	public override void DoUpdatePreCombat(float deltaTime)
	{
		base.DoUpdatePreCombat(deltaTime);
		currentStateTime += deltaTime;
		// Outside combat only Idle and Decend move the cycle forward. From any other state the
		// code below just rerolls an idle-length limit, so an Underground tentacle stays
		// underground until SubclassUpdate takes over.
		if (currentStateTime >= currentStateTimeLimit)
		{
			currentStateTime = 0f;
			if (currentState == EnemyTentacleRanged.State.Idle)
			{
				currentState = EnemyTentacleRanged.State.Decend;
				JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("TentacleRangedDescend"), base.transform.position, null);
				SyncSound(SoundIndex_SoundDescend);
				currentStateTimeLimit = decentTime;
				canMove = false;
				chasePlayer = false;
				StopMoving(true);
				SetAnimationTrigger(AnimDecend, true);
				return;
			}
			if (currentState == EnemyTentacleRanged.State.Decend)
			{
				currentState = EnemyTentacleRanged.State.Underground;
				currentStateTimeLimit = UnityEngine.Random.Range(movingTimeMin, movingTimeMax);
				canMove = false;
				chasePlayer = false;
				speedMod = 1f;
				StartMoving();
				// Hides the body for the whole Underground phase. The breach branch in
				// SubclassUpdate shows it again.
				SetVisibility(false);
				return;
			}
			currentStateTimeLimit = UnityEngine.Random.Range(idleTimeMin, idleTimeMax);
		}
	}

	protected override bool SubclassUpdate()
	{
		// The timer does not advance while an attack runs, so the idle time left over is still
		// there after the shot.
		if (!isAttacking)
		{
			currentStateTime += Time.deltaTime;
		}
		if (currentStateTime >= currentStateTimeLimit)
		{
			currentStateTime = 0f;
			if (currentState == EnemyTentacleRanged.State.Breach)
			{
				currentState = EnemyTentacleRanged.State.Idle;
				currentStateTimeLimit = UnityEngine.Random.Range(idleTimeMin, idleTimeMax);
				canMove = false;
				chasePlayer = false;
				rotationSpeed = attackRotationSpeed;
				navMeshAgent.rotationSpeed = rotationSpeed;
				StopMoving(true);
			}
			else if (currentState == EnemyTentacleRanged.State.Idle)
			{
				currentState = EnemyTentacleRanged.State.Decend;
				JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("TentacleRangedDescend"), base.transform.position, null);
				SyncSound(SoundIndex_SoundDescend);
				currentStateTimeLimit = decentTime;
				canMove = false;
				chasePlayer = false;
				StopMoving(true);
				SetAnimationTrigger(AnimDecend, true);
				// Spawns the smaller dirt effect at once (delay 0) where the tentacle sinks. The
				// full effect is kept for the breach.
				StartCoroutine(BoreWormExplodeSimpleEffect(0f, base.transform.localPosition));
			}
			else if (currentState == EnemyTentacleRanged.State.Decend)
			{
				currentState = EnemyTentacleRanged.State.Underground;
				currentStateTimeLimit = UnityEngine.Random.Range(movingTimeMin, movingTimeMax);
				canMove = false;
				chasePlayer = false;
				speedMod = 1f;
				StartMoving();
				SetVisibility(false);
			}
			else if (currentState == EnemyTentacleRanged.State.Underground)
			{
				// In a Beneath level outside the boss intro and the boss fight, the timer is
				// cleared so the tentacle stays underground and rechecks after another full phase
				// length.
				if (GameManager.IsBeneath && !Beneath.InBossFightIntro && !Beneath.InBossFight)
				{
					currentStateTime = 0f;
				}
				else
				{
					currentState = EnemyTentacleRanged.State.Breach;
					JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("TentacleRangedBreach"), base.transform.position, null);
					SyncSound(SoundIndex_SoundBreach);
					currentStateTimeLimit = breachTime;
					canMove = false;
					chasePlayer = false;
					StopMoving(true);
					SetAnimationTrigger(AnimBreach, true);
					SetVisibility(true);
					StartCoroutine(BoreWormExplodeEffect(0f, base.transform.localPosition));
				}
			}
		}
		if (!partsVisible)
		{
			// The threshold compares squared speed, so 0.15 corresponds to a speed of about 0.39.
			// For example, a speed of 0.4 gives 0.16 and starts the dirt trail, and a speed of 0.3
			// gives 0.09 and stops it.
			float sqrMagnitude = Velocity.sqrMagnitude;
			if (sqrMagnitude >= 0.15f && !tunnelingParticlesActive)
			{
				tunnelingParticlesActive = true;
				for (int i = 0; i < 2; i++)
				{
					ParticleSystem.EmissionModule emission = tunnelingParticles[i].emission;
					emission.enabled = true;
				}
			}
			else if (sqrMagnitude < 0.15f && tunnelingParticlesActive)
			{
				tunnelingParticlesActive = false;
				for (int j = 0; j < 2; j++)
				{
					ParticleSystem.EmissionModule emission2 = tunnelingParticles[j].emission;
					emission2.enabled = false;
				}
			}
		}
		else if (tunnelingParticlesActive)
		{
			tunnelingParticlesActive = false;
			for (int k = 0; k < 2; k++)
			{
				ParticleSystem.EmissionModule emission3 = tunnelingParticles[k].emission;
				emission3.enabled = false;
			}
		}
		// Reports true only while the tentacle is Idle above ground.
		return currentState == EnemyTentacleRanged.State.Idle;
	}

	protected override bool SubClassEnemyUpdateWithTarget()
	{
		return false;
	}

	protected override void SetMovementAnimation()
	{
	}

	protected override void SubclassAnimatorBinds()
	{
	}

	protected override float SubClassModifyDamage(float damage)
	{
		return damage;
	}

	protected override float SubclassDamageResponse(float amount, Vector3 hitPoint, Vector3 hitDirectionLocal, Vector3 force)
	{
		// A hit while Idle pushes the timer to its limit, so the next SubclassUpdate makes the
		// tentacle descend at once. Damage itself passes through unchanged.
		if (currentState == EnemyTentacleRanged.State.Idle)
		{
			currentStateTime = currentStateTimeLimit;
		}
		return amount;
	}

	protected override void SetTimeUntilNextAttack()
	{
		// The next attack comes at a random delay from 4 to 7 seconds.
		timeUntilNextAttack = UnityEngine.Random.Range(4f, 7f);
	}

	public override void ClientPlaySound(byte[] data, int dataLength)
	{
		// Maps the index sent with SyncSound back to the same sound the host played. Any other
		// value plays nothing.
		if (data[0] == SoundIndex_SoundDescend)
		{
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("TentacleRangedDescend"), base.transform.position, null);
		}
		else if (data[0] == SoundIndex_SoundBreach)
		{
			JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("TentacleRangedBreach"), base.transform.position, null);
		}
	}

	public override void ClientDoAttack(byte[] data, int dataLength)
	{
		if (base.transform != null && !isDead)
		{
			StartCoroutine(DoAttack(false));
		}
	}

	protected override IEnumerator DoAttack(bool lunge)
	{
		// The host tells the other players to run the same sequence, and their ClientDoAttack
		// calls this method with lunge false.
		if (NetworkManager.IsMultiplayerAndHost)
		{
			CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_SyncDoAttack, CharacterManager.ByteArray0);
		}
		isAttacking = true;
		lastAttackTime = Time.time;
		SetAnimationTrigger(AnimLoad, true);
		currentState = EnemyTentacleRanged.State.Load;
		waitingForAttackDamage = true;
		leftHandPunchWeapon.isAttacking = true;
		StopMoving(true);
		// The Load animation runs for 6 seconds before the fling. Together with the 0.8 and 0.2
		// second waits below, one attack lasts about 7 seconds.
		for (float currentTime = 0f; currentTime < 6f; currentTime += Time.deltaTime)
		{
			yield return null;
		}
		// Death during the long load cancels the fling and the shot, and the state stays at Load.
		if (isDead)
		{
			yield break;
		}
		currentState = EnemyTentacleRanged.State.Fling;
		SetAnimationTrigger(AnimFling, true);
		JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("TentacleRangedShoot"), base.transform.position, null);
		for (float currentTime2 = 0f; currentTime2 < 0.8f; currentTime2 += Time.deltaTime)
		{
			yield return null;
		}
		// The gun's hit force is reset to its base value just before firing, about 0.8 seconds
		// after the shoot sound.
		shootyWeapon.currentHitForce = shootyWeapon.hitForce;
		shootyWeapon.StartAttacking();
		for (float currentTime3 = 0f; currentTime3 < 0.2f; currentTime3 += Time.deltaTime)
		{
			yield return null;
		}
		// The state returns to Idle even if StopAttacking is skipped below.
		currentState = EnemyTentacleRanged.State.Idle;
		canMoveWhileStopped = true;
		if (isDead)
		{
			yield break;
		}
		if (isAttacking)
		{
			StopAttacking();
		}
		yield break;
	}

	public override void StopAttacking()
	{
		isAttacking = false;
		currentState = EnemyTentacleRanged.State.Idle;
	}

	public override void BulletHitPlayer(PTTRPlayer player)
	{
		int hit = 0;
		bool hitScan = false;
		bool hitRock = false;
		// With all three inputs false the flags byte is 0. The bullet hit applies the gun's enemy
		// damage with a distance of 1.
		byte hitPlayerFlags = (byte)(((hit != 0) ? 1 : 0) | (hitScan ? 2 : 0) | (hitRock ? 4 : 0));
		EnemyAttackPlayer(shootyWeapon.damageAmountForEnemies, 1f, true, hitPlayerFlags, shootyWeapon);
	}

	protected void CheckPlayerHit2(float damageMultiplier, bool checkDirection)
	{
		if (NetworkManager.IsSinglePlayerOrHost && target != null && !IsDeadOrWillDie() && isAttacking && !IsKnockedDown)
		{
			float damage = leftHandPunchWeapon.damageAmountForEnemies * damageMultiplier;
			float attackDistance = target.GetTargetAttackDistance() + (weapon ? weapon.extraWeaponRangeForEnemies : 0f) + extraAttackRange;
			int hit = 1;
			bool hitScan = true;
			// Flags packed as bit 1 = hit, bit 2 = hit scan, bit 4 = check direction; with hit =
			// 1 and hitScan true the byte is 3, or 7 when checkDirection is set.
			byte hitPlayerFlags = (byte)(((hit != 0) ? 1 : 0) | (hitScan ? 2 : 0) | (checkDirection ? 4 : 0));
			EnemyAttackPlayer(damage, attackDistance, target != null && target.IsAPlayer(), byte.MaxValue, null);
			if (NetworkManager.IsMultiplayer && target != null && target.IsAPlayer())
			{
				// The packet is 9 bytes: the damage float in bytes 0 to 3, the attack distance
				// float in bytes 4 to 7, and the flags in byte 8.
				byte[] packet = new byte[9];
				Array.Copy(BitConverter.GetBytes(damage), 0, packet, 0, 4);
				Array.Copy(BitConverter.GetBytes(attackDistance), 0, packet, 4, 4);
				packet[8] = hitPlayerFlags;
				CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyAttackPlayer, packet);
			}
		}
	}

	protected override void SubclassKillVoxelElements()
	{
	}

	protected override void SubclassDoKill()
	{
		base.SubclassDoKill();
		// Every renderer listed in disableOnDeath is switched off. The loop has no null check, so
		// an empty slot in the array would throw.
		for (int i = 0; i < disableOnDeath.Length; i++)
		{
			disableOnDeath[i].enabled = false;
		}
		// Blood sprays and a camera shake play only when an ISLBossSetup instance exists. The
		// shake's last argument is a random value from 1 to 2.
		if (ISLBossSetup.Instance)
		{
			ISLBossSetup.Instance.BloodSprays();
			CameraEffects.Shake(0.03f, 0.05f, UnityEngine.Random.Range(1f, 2f));
		}
	}

	protected override void UnCull()
	{
		int numLodRenderers = lodRenderers.Length;
		for (int i = 0; i < numLodRenderers; i++)
		{
			if (lodRenderers[i])
			{
				lodRenderers[i].enabled = true;
			}
		}
		// When the body is hidden, the visual component is left invisible so that unculling does
		// not reveal an underground tentacle. The LOD renderers above are still enabled.
		if (partsVisible && vemc && vemc.enabled)
		{
			vemc.SetRendererVisibility(true, false);
		}
		lodIsVisible = true;
		fullCulled = false;
		if (!inCombat || animatorCulled)
		{
			AnimatorCull(false);
		}
	}

	private void SetVisibility(bool visible)
	{
		partsVisible = visible;
		// When the visual component is active it handles visibility alone. Otherwise the renderer
		// of each unsevered body part is toggled, so severed parts keep their current state.
		if (vemc && vemc.enabled)
		{
			vemc.SetRendererVisibility(visible, false);
			return;
		}
		int numVoxelElements = voxelElements.Length;
		for (int i = 0; i < numVoxelElements; i++)
		{
			VoxelElement voxelElement = voxelElements[i];
			if (voxelElement != null)
			{
				Bodypart bodypart = voxelElement.GetComponent<Bodypart>();
				if (bodypart && !bodypart.severed)
				{
					Renderer bodypartRenderer = bodypart.GetComponent<Renderer>();
					if (bodypartRenderer)
					{
						bodypartRenderer.enabled = visible;
					}
				}
			}
		}
	}

	private IEnumerator BoreWormExplodeEffect(float delay, Vector3 position)
	{
		// With a delay of 0 the loop is skipped, and the dirt effect spawns in the same frame the
		// coroutine starts.
		float currentTime = delay;
		while (currentTime > 0f)
		{
			currentTime -= Time.deltaTime;
			yield return null;
		}
		EntityManager.CreateBoreWormExplosionDirt(position, Quaternion.Euler(0f, UnityEngine.Random.value * 360f, 0f), true);
		yield break;
	}

	private IEnumerator BoreWormExplodeSimpleEffect(float delay, Vector3 position)
	{
		float currentTime = delay;
		while (currentTime > 0f)
		{
			currentTime -= Time.deltaTime;
			yield return null;
		}
		EntityManager.CreateBoreWormExplosionSimpleDirt(position, Quaternion.Euler(0f, UnityEngine.Random.value * 360f, 0f), true);
		yield break;
	}

	/// <summary>
	/// Voxel damage is dealt only while the body is above ground.
	/// </summary>
	public override bool CanDamageVoxels()
	{
		return partsVisible;
	}

	public override void SetOnFire()
	{
		if (!partsVisible)
		{
			return;
		}
		base.SetOnFire();
	}

	[ContextMenu("Text Shock")]
	public override void Shock(float shockTime = 2.3f)
	{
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
				Damage(fireDamagePerSecond * fireDamageReceivedMultiplier * Time.deltaTime, base.transform.localPosition, PrideTor.Vector3Zero, PrideTor.Vector3Zero, null, true, false, false);
			}
			fireTimeRemaining -= Time.deltaTime;
			// Burning ends early once the tentacle is hidden, descending or underground, so fire
			// cannot carry through a burrow. Damage above is also skipped while it is hidden.
			if (fireTimeRemaining <= 0f || !partsVisible || currentState == EnemyTentacleRanged.State.Underground || currentState == EnemyTentacleRanged.State.Decend)
			{
				StopFire();
				return;
			}
			fireTimeUntilBurn -= Time.deltaTime;
			// Once a second the outer blocks of every voxel element are set burning.
			if (fireTimeUntilBurn < 0f)
			{
				fireTimeUntilBurn = 1f;
				int numVoxelElements = voxelElements.Length;
				for (int i = 0; i < numVoxelElements; i++)
				{
					if (voxelElements[i])
					{
						voxelElements[i].SetBurnOnOuterBlocks();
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
				Damage(poisonDamagePerSecond * poisonDamageReceivedMultiplier * Time.deltaTime, base.transform.localPosition, PrideTor.Vector3Zero, PrideTor.Vector3Zero, null, true, false, false);
			}
			poisonTimeRemaining -= Time.deltaTime;
			// Poison follows the same rules as fire: it ends on timeout or when the tentacle
			// hides, descends or goes underground.
			if (poisonTimeRemaining <= 0f || !partsVisible || currentState == EnemyTentacleRanged.State.Underground || currentState == EnemyTentacleRanged.State.Decend)
			{
				StopPoison();
				return;
			}
			poisonTimeUntilBurn -= Time.deltaTime;
			if (poisonTimeUntilBurn < 0f)
			{
				poisonTimeUntilBurn = 1f;
			}
		}
	}

	/// <summary>
	/// Idle, Decend, Underground and Breach make up the timed cycle. Load and Fling are set only by
	/// DoAttack, and the timer branches do not handle them.
	/// </summary>
	public enum State
	{
		Idle,
		Underground,
		Breach,
		Decend,
		Load,
		Fling
	}
}
