/*
 * An Enemy subclass covering zombie, fast zombie, tentacle mutant and skeleton variants, chosen by
 * boolean flags. Init randomizes scale and sets animator flags, and StartCombat raises speed per
 * variant. Skeletons bypass base culling and only toggle lodIsVisible. ZombieClimb suspends
 * navigation and hides renderers for a special animation; DoUpdateReactionAnimation later ends it
 * through StopSpecialAnimation when its time runs out. DoAttack is a coroutine that picks a hand,
 * plays the attack, and waits for the damage moment or a timeout. It applies damage on the single
 * player or host and sends it to other peers in multiplayer.
 */
using System;
using System.Collections;
using UnityEngine;

public class EnemyZombie : Enemy
{
	[Header("ZOMBIE")]
	public bool zombie;
	public bool zombieFast;
	public bool tentacleMutant;
	public bool tentacleMutantFlip;
	public bool skeleton;
	public VoxelWeapon[] tentacleArmVoxelWeapons;

	protected override void SubclassEnemyInit()
	{
		float scale;
		if (this.zombie || this.zombieFast)
		{
			// The scale lerps between the bounds at SmoothCos of a random value. Zombies use 0.9
			// to 1.02, others 1.02 to 1.08; an eased value of 0.5 gives 0.96 for a zombie.
			scale = PrideTor.Lerp(0.9f, 1.02f, Enemy.SmoothCos(UnityEngine.Random.value));
		}
		else
		{
			scale = PrideTor.Lerp(1.02f, 1.08f, Enemy.SmoothCos(UnityEngine.Random.value));
		}
		base.transform.localScale = new Vector3(scale, scale, scale);
		// Zombie flags win over tentacle flags; ZombieFast is set in addition to Zombie.
		if (this.zombie || this.zombieFast)
		{
			base.GetComponent<Animator>().SetBool("Zombie", true);
		}
		else if (this.tentacleMutant)
		{
			base.GetComponent<Animator>().SetBool("TentacleMutant", true);
		}
		else if (this.tentacleMutantFlip)
		{
			base.GetComponent<Animator>().SetBool("TentacleMutantFlip", true);
		}
		if (this.zombieFast)
		{
			base.GetComponent<Animator>().SetBool("ZombieFast", true);
		}
		// Speed for these variants is set in StartCombat instead of by the difficulty manager.
		this.getMaxSpeedFromDifficultyManager = false;
		this.minPauseBetweenPreCombatMoves = 2f;
		this.minPauseBetweenPreCombatMoves = 20f;
		// The first pre-combat pause is random between the min and max pause fields.
		this.preCombatMovePauseTimeRemaining = UnityEngine.Random.Range(this.minPauseBetweenPreCombatMoves, this.maxPauseBetweenPreCombatMoves);
		this.playHurtSoundWhenKOed = true;
	}

	protected override void SubclassAnimatorBinds()
	{
		this.thisAnimator.SetBool(Enemy.AnimationZombie, this.zombie);
		this.thisAnimator.SetBool(Enemy.AnimationZombieFast, this.zombieFast);
		this.thisAnimator.SetBool(Enemy.AnimationTentacleMutant, this.tentacleMutant);
		this.thisAnimator.SetBool(Enemy.AnimationTentacleMutantFlip, this.tentacleMutantFlip);
	}

	/// <summary>
	/// Left empty, so face changes have no visible effect on these enemies.
	/// </summary>
	protected override void SetFace(byte faceType)
	{
	}

	/// <summary>
	/// Skeletons only drop lodIsVisible, skipping everything the base Cull does.
	/// </summary>
	protected override void Cull(bool full)
	{
		if (this.skeleton)
		{
			this.lodIsVisible = false;
		}
		else
		{
			base.Cull(full);
		}
	}

	protected override void UnCull()
	{
		if (this.skeleton)
		{
			this.lodIsVisible = true;
		}
		else
		{
			base.UnCull();
		}
	}

	/// <summary>
	/// doCull is written straight to renderer enabled, so true shows renderers and false hides
	/// them. Skeletons leave head renderers untouched.
	/// </summary>
	public void CullRenderer(bool doCull = true)
	{
		if (this.vemc)
		{
			this.vemc.SetRendererVisibility(doCull, false);
		}
		if (!this.skeleton)
		{
			int numHeadRenderers = this.headRenderers.Length;
			for (int i = 0; i < numHeadRenderers; i++)
			{
				if (this.headRenderers[i])
				{
					this.headRenderers[i].enabled = doCull;
				}
			}
		}
	}

	public void ZombieClimbRoutine()
	{
		this.ZombieClimb();
	}

	/// <summary>
	/// Waits one frame before climbing, for callers that start it as a coroutine.
	/// </summary>
	public IEnumerator DoZombieClimbRoutine()
	{
		yield return null;
		this.ZombieClimb();
	}

	/// <summary>
	/// Finishes any off-mesh link traversal and releases the claimed path. Then it clears and
	/// disables the nav agent and RVO controller so navigation doesn't move the body during the
	/// climb animation.
	/// </summary>
	[ContextMenu("Zombie Climb")]
	public void ZombieClimb()
	{
		if (this.navMeshAgent)
		{
			if (this.wasOnOffMeshLink)
			{
				this.navMeshAgent.CompleteLinkTraversal();
				this.wasOnOffMeshLink = false;
			}
			if (this.navSeeker)
			{
				this.navSeeker.ReleaseClaimedPath();
			}
			this.navMeshAgent.ClearPath();
			this.navMeshAgent.enabled = false;
			this.navAgentActivated = false;
		}
		if (this.rvoController)
		{
			this.rvoController.enabled = false;
		}
		this.SpecialAnimation();
		// Hides the body and head renderers for the climb.
		this.CullRenderer(false);
	}

	/// <summary>
	/// The inSpecialAnimation guard makes a second call a no-op, so movement is not restarted
	/// twice.
	/// </summary>
	public override void StopSpecialAnimation()
	{
		if (this.inSpecialAnimation)
		{
			this.inSpecialAnimation = false;
			if (this.rvoController)
			{
				this.rvoController.enabled = true;
			}
			if (this.navMeshAgent)
			{
				this.navMeshAgent.enabled = true;
			}
			this.navAgentActivated = true;
			this.StartMoving();
		}
	}

	/// <summary>
	/// On the single player or host a shock is lethal. A tiny hit credited to
	/// CharacterManager.player, then Kill, then a 500-force Explode.
	/// </summary>
	protected override void DoShock(float shockTime)
	{
		base.DoShock(shockTime);
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			this.Damage(0.001f, base.transform.position, PrideTor.Vector3Zero, PrideTor.Vector3Zero, CharacterManager.player, false, false, false);
			this.Kill(true);
			this.Explode(500f, 500f, PrideTor.Vector3Zero, true, false, 1f, 0f);
		}
	}

	/// <summary>
	/// Fast zombies get a fixed speed of 5.5 that also becomes standardSpeed, with MaxSpeedRCP
	/// about 0.18. Plain zombies double standardSpeed: 2 becomes 4 with MaxSpeedRCP 0.25. Other
	/// variants keep their speed.
	/// </summary>
	public override void StartCombat(float transitionTime = 0.3f, bool sync = true, float alertRange = 15f)
	{
		if (this.zombieFast)
		{
			this.maxSpeed = 5.5f;
			this.standardSpeed = this.maxSpeed;
			this.MaxSpeedRCP = 1f / this.maxSpeed;
		}
		else if (this.zombie)
		{
			this.maxSpeed = this.standardSpeed * 2f;
			this.MaxSpeedRCP = 1f / this.maxSpeed;
		}
		base.StartCombat(transitionTime, sync, alertRange);
	}

	/// <summary>
	/// Returns whether per-frame reaction updates are still needed, and clears
	/// setToUpdateReactionAnimations once they aren't.
	/// </summary>
	public override bool DoUpdateReactionAnimation()
	{
		// knockedDown is true while knocked down; detached hands then do not count as an arm loss.
		bool knockedDown = this.knockedDownTime > 0f;
		bool keepUpdating = false;
		if (this.hadSeverOrDamage > 0)
		{
			// Consumes one pending sever event and checks for an arm loss, left arm first,
			// handling at most one arm per call.
			this.hadSeverOrDamage--;
			if (this.leftArmInTact && (this.leftArmCut || !knockedDown && (this.handTransformLeft == null || !this.handTransformLeft.IsChildOf(base.transform))))
			{
				if (this.usingCombatAnimator || !this.doAnimatorControllerChanges)
				{
					this.DoArmCutReaction(true);
				}
				else
				{
					// The animator can't take the reaction yet, so the event is put back to retry
					// on a later call.
					this.hadSeverOrDamage++;
				}
			}
			else if (this.rightArmInTact && (this.rightArmCut || !knockedDown && (this.handTransformRight == null || !this.handTransformRight.IsChildOf(base.transform))))
			{
				if (this.usingCombatAnimator || !this.doAnimatorControllerChanges)
				{
					this.DoArmCutReaction(false);
				}
				else
				{
					this.hadSeverOrDamage++;
				}
			}
			if (this.hadSeverOrDamage > 0)
			{
				keepUpdating = true;
			}
		}
		// Only the first active reaction animation in this order is timed out per call: arm cut,
		// face clutch, shield stagger, special.
		if (this.inArmCutAnimation)
		{
			if (Time.time > this.forceStopArmCutAnimationTime)
			{
				this.inArmCutAnimation = false;
			}
			else
			{
				keepUpdating = true;
			}
		}
		else if (this.inFaceClutchAnimation)
		{
			if (Time.time > this.forceStopFaceClutchAnimationTime)
			{
				this.inFaceClutchAnimation = false;
			}
			else
			{
				keepUpdating = true;
			}
		}
		else if (this.inShieldStaggerAnimation)
		{
			if (Time.time > this.forceStopShieldStaggerAnimationTime)
			{
				this.inShieldStaggerAnimation = false;
			}
			else
			{
				keepUpdating = true;
			}
		}
		else if (this.inSpecialAnimation)
		{
			if (Time.time > this.forceStopSpecialAnimationTime)
			{
				this.StopSpecialAnimation();
			}
			else
			{
				keepUpdating = true;
			}
		}
		if (!keepUpdating)
		{
			this.setToUpdateReactionAnimations = false;
		}
		return keepUpdating;
	}

	/// <summary>
	/// Acts only on an arm still marked intact, so repeated cuts of the same arm do nothing.
	/// </summary>
	protected override void DoArmCutReaction(bool left)
	{
		if ((left && this.leftArmInTact) || (!left && this.rightArmInTact))
		{
			if (left)
			{
				this.leftArmCut = false;
			}
			if (!left)
			{
				this.rightArmCut = false;
			}
			// A two-handed weapon is dropped whichever arm goes. Otherwise the weapon drops if its
			// hand was lost, or the shield if the other hand was lost.
			if (this.hasWeapon && (this.weapon.weaponHoldType == Weapon.WeaponHoldType.TwoHandedThick || this.weapon.weaponHoldType == Weapon.WeaponHoldType.TwoHandedThin))
			{
				this.DropWeapon();
			}
			else if (this.leftHanded == left && this.weapon)
			{
				this.DropWeapon();
			}
			else if (this.leftHanded != left && this.shield)
			{
				this.DropShield();
			}
			// When one arm remains, SetHandedness is called with true after the left arm goes and
			// false after the right arm goes.
			if (left)
			{
				this.leftArmInTact = false;
				if (this.rightArmInTact)
				{
					this.SetHandedness(true);
				}
			}
			else if (!left)
			{
				this.rightArmInTact = false;
				if (this.leftArmInTact)
				{
					this.SetHandedness(false);
				}
			}
			// Losing both arms cuts attack damage once by 0.4, e.g. a multiplier of 1 becomes 0.4.
			if (!this.rightArmInTact && !this.leftArmInTact)
			{
				this.attackDamageMultiplier *= 0.4f;
			}
		}
	}

	/// <summary>
	/// Coroutine for one attack with two waits. The first lasts until the damage moment, death,
	/// knockdown or MaxAttackDamageWaitTime. The second lasts up to 2 s of recovery. Both
	/// countdowns are scaled by stunnedSpeed.
	/// </summary>
	protected override IEnumerator DoAttack(bool lunge)
	{
		this.isAttacking = true;
		this.lastAttackTime = Time.time;
		this.thisAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
		this.waitingForAttackDamage = true;
		if (this.hasWeapon)
		{
			this.weapon.isAttacking = true;
		}
		else
		{
			// A random hand is picked only when no hand is forced, there is no shield, not a
			// boxer, and both arms are intact.
			if (!this.forceLeftHand && !this.forceRightHand && !this.shield && !this.boxer && this.leftArmInTact && this.rightArmInTact)
			{
				this.SetHandedness(UnityEngine.Random.value < 0.5f);
			}
			// One punch weapon serves both hands: its voxelWeapons are swapped to the attacking
			// hand. Tentacle mutants use tentacle arm pieces on the left.
			if (!this.tentacleMutant)
			{
				if (this.leftHanded)
				{
					this.leftHandPunchWeapon.voxelWeapons = this.leftHandVoxelWeapons;
				}
				else
				{
					this.leftHandPunchWeapon.voxelWeapons = this.rightHandVoxelWeapons;
				}
			}
			else if (this.leftHanded)
			{
				this.leftHandPunchWeapon.voxelWeapons = this.tentacleArmVoxelWeapons;
			}
			else
			{
				this.leftHandPunchWeapon.voxelWeapons = this.rightHandVoxelWeapons;
			}
			this.leftHandPunchWeapon.isAttacking = true;
		}
		float attackDamage = this.leftHandPunchWeapon.damageAmountForEnemies;
		// Sound index: 2 for a lunge, 1 when armed, 0 when unarmed.
		this.PlayAttackSound((!lunge) ? ((!this.hasWeapon) ? 0 : 1) : 2, true);
		// Non-one-handed weapons use weapon damage and choose an attack type only when not
		// lunging. Otherwise damage comes from any weapon, or the punch weapon, with a random
		// attack type.
		if (this.hasWeapon && this.weapon.weaponHoldType != Weapon.WeaponHoldType.OneHanded)
		{
			attackDamage = this.weapon.damageAmountForEnemies;
			if (!lunge)
			{
				if (UnityEngine.Random.value < 0.5f)
				{
					this.SetAnimationTrigger(Enemy.AnimationAttackType1, true);
				}
				else
				{
					this.SetAnimationTrigger(Enemy.AnimationAttackType2, true);
				}
			}
		}
		else
		{
			attackDamage = ((!this.weapon) ? this.leftHandPunchWeapon.damageAmountForEnemies : this.weapon.damageAmountForEnemies);
			if (UnityEngine.Random.value < 0.5f)
			{
				this.SetAnimationTrigger(Enemy.AnimationAttackType1, true);
			}
			else
			{
				this.SetAnimationTrigger(Enemy.AnimationAttackType2, true);
			}
		}
		// Scales by the arm-loss multiplier, e.g. 10 damage becomes 4 after both arms are cut.
		attackDamage *= this.attackDamageMultiplier;
		this.SetAnimationTrigger(Enemy.AnimationAttackTrigger, true);
		float extraAttackRange2 = 0f;
		this.SetAnimationTrigger(Enemy.AnimationAttackStandard, true);
		bool transitionedFromLocomotion = false;
		float timeProperty = Enemy.MaxAttackDamageWaitTime;
		while (this.isAttacking && !this.isDead && !this.IsKnockedDown && this.waitingForAttackDamage && timeProperty > 0f)
		{
			yield return null;
			timeProperty -= Time.deltaTime * 1f * this.stunnedSpeed;
			if (this.hasAnimator)
			{
				// Leaving locomotion and then returning to it means the attack animation finished
				// early, so the attack stops.
				if (!this.IsInLocomotion())
				{
					transitionedFromLocomotion = true;
				}
				else if (transitionedFromLocomotion)
				{
					this.StopAttacking();
				}
			}
		}
		if (timeProperty <= 0f && this.isAttacking)
		{
			this.StopAttacking();
		}
		this.waitingForAttackDamage = false;
		// Only the single player or host applies damage, and only if the attack survived the wait.
		// Reach adds the target's attack distance, any weapon extra range and this enemy's
		// extraAttackRange.
		if (NetworkManager.IsSinglePlayerOrHost && this.target != null && !this.IsDeadOrWillDie() && this.isAttacking && !this.IsKnockedDown)
		{
			float extraAttackRange = this.target.GetTargetAttackDistance() + ((!this.weapon) ? 0f : this.weapon.extraWeaponRangeForEnemies) + this.extraAttackRange + extraAttackRange2;
			byte checkMask = 255;
			this.EnemyAttackPlayer(attackDamage, extraAttackRange, this.target != null && this.target.IsAPlayer(), 255, null);
			if (NetworkManager.IsMultiplayer && this.target != null && this.target.IsAPlayer())
			{
				// Nine-byte packet: damage float in bytes 0-3, range float in 4-7, check mask in
				// byte 8, each float in machine byte order.
				byte[] packet = new byte[9];
				Array.Copy(BitConverter.GetBytes(attackDamage), 0, packet, 0, 4);
				Array.Copy(BitConverter.GetBytes(extraAttackRange), 0, packet, 4, 4);
				packet[8] = checkMask;
				CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, this.enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyAttackPlayer, packet);
			}
		}
		// Recovery window of 2 seconds, ended early when the animator returns to locomotion.
		timeProperty = 2f;
		while (this.isAttacking && !this.isDead && !this.IsKnockedDown && timeProperty > 0f)
		{
			yield return null;
			timeProperty -= Time.deltaTime * 1f * this.stunnedSpeed;
			if (this.hasAnimator && this.IsInLocomotion())
			{
				this.StopAttacking();
			}
		}
		if (this.isAttacking && timeProperty <= 0f)
		{
			this.StopAttacking();
		}
		yield break;
	}
}
