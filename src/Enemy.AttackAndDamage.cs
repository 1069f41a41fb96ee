/*
 * Runs an enemy's melee attack, the damage it takes and the sounds around both, and keeps host and
 * clients in step through enemy packets. The host or single-player game runs DoAttack, which picks
 * animation triggers and a damage value, waits for the damage point or a timeout, then hits the
 * local player and sends damage and range so each client applies them to its own player through
 * EnemyAttackPlayerSync. On a client, Damage only forwards the main player's own hits to the host
 * in a 32-byte packet read by HostDamageFromClient and predicts health locally; the host applies
 * the full response and broadcasts health, stored by SyncHealthFromHost. Impact reactions raise an
 * animator layer and fade it out, and a counter lets a newer hit cancel an older fade.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FMOD;
using FMOD.Studio;
using Pathfinding;
using Pathfinding.Util;
using TriangulationLibrary;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Animations;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.UI;

public partial class Enemy : MonoBehaviour, IEnemyTarget
{
	[Beebyte.Obfuscator.SkipRename()]
	public virtual void LeftFootSound(AnimationEvent evt)
	{
		// Footsteps are skipped for dead enemies and at an lodDistance of 4 or more.
		if (!isDead && lodDistance < 4)
		{
			// Only legacy events, or events from a clip carrying more than half the blend weight,
			// play a step, so a clip that is fading out in a blend does not add a second sound.
			if (evt.isFiredByLegacy || evt.animatorClipInfo.weight > 0.5f)
			{
				// An animatorVelocity above 0.75 picks the running footstep; anything else,
				// including exactly 0.75, is a walk.
				JALVIRIOSoundManager.FootstepMoveState moveState = ((animatorVelocity > 0.75f) ? JALVIRIOSoundManager.FootstepMoveState.Run : JALVIRIOSoundManager.FootstepMoveState.Walk);
				JALVIRIOSoundManager.PlayFootStepAudio(leftFootTransform.position, moveState, thisSoundType, thisSubSoundType, forceFootstepSound);
				// The pre-footstep sound is played from the opposite foot's position with the same
				// move state.
				if (hasPreFootstepSound)
				{
					JALVIRIOSoundManager.PlayFootPreStepAudio(rightFootTransform.position, moveState, thisSoundType, thisSubSoundType, forceFootstepSound);
				}
			}
		}
	}

	/// <summary>
	/// Mirror of LeftFootSound: the step sounds at the right foot and the pre-step at the left.
	/// </summary>
	[Beebyte.Obfuscator.SkipRename()]
	public virtual void RightFootSound(AnimationEvent evt)
	{
		if (!isDead && lodDistance < 4)
		{
			if (evt.isFiredByLegacy || evt.animatorClipInfo.weight > 0.5f)
			{
				JALVIRIOSoundManager.FootstepMoveState moveState = ((animatorVelocity > 0.75f) ? JALVIRIOSoundManager.FootstepMoveState.Run : JALVIRIOSoundManager.FootstepMoveState.Walk);
				JALVIRIOSoundManager.PlayFootStepAudio(rightFootTransform.position, moveState, thisSoundType, thisSubSoundType, forceFootstepSound);
				if (hasPreFootstepSound)
				{
					JALVIRIOSoundManager.PlayFootPreStepAudio(leftFootTransform.position, moveState, thisSoundType, thisSubSoundType, forceFootstepSound);
				}
			}
		}
	}

	/// <summary>
	/// Coroutine spanning many frames: it sets up the swing, waits until waitingForAttackDamage is
	/// cleared or the timeout runs out, resolves damage once on the host, then allows up to two
	/// more seconds for the animator to return to locomotion.
	/// </summary>
	protected virtual IEnumerator DoAttack(bool lunge)
	{
		isAttacking = true;
		lastAttackTime = Time.time;
		// AlwaysAnimate keeps the animator updating while off screen, so the attack still plays
		// through and the IsInLocomotion checks below keep seeing state changes.
		thisAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
		// The first wait loop ends when this flag is cleared, which lets the damage step run once
		// per attack.
		waitingForAttackDamage = true;
		// Records whether handedness was switched for this attack, so it can be set again at the
		// end.
		bool tempChangedHand = false;
		bool originalHandWasLeftHanded = leftHanded;
		if (hasWeapon)
		{
			weapon.isAttacking = true;
		}
		else
		{
			// Unarmed enemies with no shield, no boxer stance and both arms roll a random hand;
			// losing an arm, a shield or boxing keeps the current hand.
			if (!shield && !boxer && leftArmInTact && rightArmInTact)
			{
				bool randomHand = UnityEngine.Random.value < 0.5f;
				if (randomHand == leftHanded)
				{
					tempChangedHand = true;
					SetHandedness(randomHand);
				}
			}
			// The single punch weapon serves both hands, so its voxel weapon set is swapped to
			// match the hand in use.
			if (leftHanded)
			{
				leftHandPunchWeapon.voxelWeapons = leftHandVoxelWeapons;
			}
			else
			{
				leftHandPunchWeapon.voxelWeapons = rightHandVoxelWeapons;
			}
			leftHandPunchWeapon.isAttacking = true;
		}
		// Starts from the punch weapon's damage; the branches below may replace it.
		float attackDamage = leftHandPunchWeapon.damageAmountForEnemies;
		// Sound index 2 for a lunge, 1 when armed, 0 unarmed; on a multiplayer host the index is
		// also sent to clients.
		PlayAttackSound(lunge ? 2 : (hasWeapon ? 1 : 0), sync: true);
		// A held weapon whose weaponHoldType is 0 takes the boxer or fallback branch instead of
		// this one.
		if (hasWeapon && weapon.weaponHoldType != 0)
		{
			attackDamage = weapon.damageAmountForEnemies;
			// Standard attacks pick either variant with equal odds; lunges choose their variant
			// further down.
			if (!lunge)
			{
				if (UnityEngine.Random.value < 0.5f)
				{
					SetAnimationTrigger(AnimationAttackType1);
				}
				else
				{
					SetAnimationTrigger(AnimationAttackType2);
				}
			}
		}
		else if (boxer)
		{
			// Boxers jab with probability BoxerJabChance for BoxerJabDamage; otherwise the second
			// variant deals a fixed 0.25.
			if (UnityEngine.Random.value < BoxerJabChance)
			{
				SetAnimationTrigger(AnimationAttackType1);
				attackDamage = BoxerJabDamage;
			}
			else
			{
				SetAnimationTrigger(AnimationAttackType2);
				attackDamage = 0.25f;
			}
			// The rolled value is written into the punch weapon's min, max and enemy damage, so
			// all three match it until the next boxer roll.
			leftHandPunchWeapon.minDamage = attackDamage;
			leftHandPunchWeapon.maxDamage = attackDamage;
			leftHandPunchWeapon.damageAmountForEnemies = attackDamage;
		}
		else
		{
			// An armed enemy with hold type 0 still uses its weapon's damage here; both variant
			// parameters are set to false so neither variant is requested.
			attackDamage = (weapon ? weapon.damageAmountForEnemies : leftHandPunchWeapon.damageAmountForEnemies);
			thisAnimator.SetBool(AnimationAttackType1, value: false);
			thisAnimator.SetBool(AnimationAttackType2, value: false);
		}
		// For example, punch damage 0.5 with a multiplier of 1.5 gives 0.75.
		attackDamage *= attackDamageMultiplier;
		SetAnimationTrigger(AnimationAttackTrigger);
		// Extra reach added to the hit test, nonzero only if a lunge actually happens.
		float lungeAttackRange = 0f;
		if (!lunge)
		{
			SetAnimationTrigger(AnimationAttackStandard);
		}
		else
		{
			// Armed lunges depend on the weapon: lunge-stab maps to variant 1, lunge-swing to
			// variant 2, and a weapon able to do both gets a coin flip.
			if (hasWeapon)
			{
				if (weapon.canLungeStab && weapon.canLungeSwing)
				{
					if (UnityEngine.Random.value < 0.5f)
					{
						SetAnimationTrigger(AnimationAttackType1);
					}
					else
					{
						SetAnimationTrigger(AnimationAttackType2);
					}
				}
				else if (weapon.canLungeStab)
				{
					SetAnimationTrigger(AnimationAttackType1);
				}
				else if (weapon.canLungeSwing)
				{
					SetAnimationTrigger(AnimationAttackType2);
				}
				else
				{
					// A weapon that can do neither still gets a random variant, but lunge is
					// cleared, so no lunge trigger, extra range or facing change follows.
					if (UnityEngine.Random.value < 0.5f)
					{
						SetAnimationTrigger(AnimationAttackType1);
					}
					else
					{
						SetAnimationTrigger(AnimationAttackType2);
					}
					lunge = false;
				}
			}
			// Unarmed enemies always go through with a requested lunge.
			if (lunge)
			{
				lungeAttackRange = 0.4f;
				SetAnimationTrigger(AnimationAttackLunge);
				// Lunge progress counters start from zero for this lunge.
				lungeTime = 0f;
				lungeTLastFrame = 0f;
				lungeAmountLastFrame.Set(0f, 0f, 0f);
				// The direction is flattened before normalising so the enemy stays upright; a
				// target offset of (3, 1, 4) becomes (0.6, 0, 0.8).
				lungeDirection = target.GetTargetPosition() - base.transform.localPosition;
				lungeDirection.y = 0f;
				lungeDirection.Normalize();
				base.transform.localRotation = Quaternion.LookRotation(lungeDirection);
				// The nav mesh agent's transform is turned as well, so both rotations match.
				navMeshAgentTransform.localRotation = base.transform.localRotation;
			}
		}
		// The attack counts as interrupted only after the animator has left locomotion and then
		// returned to it; without this flag the first frame, still in locomotion, would stop the
		// attack at once.
		bool transitionedFromLocomotion = false;
		// stunnedSpeed scales the countdown, so a value of 0.5 doubles the real wait before timing
		// out.
		float attackDamageTimeout = MaxAttackDamageWaitTime;
		while (isAttacking && !isDead && !IsKnockedDown && waitingForAttackDamage && attackDamageTimeout > 0f)
		{
			yield return null;
			attackDamageTimeout -= Time.deltaTime * 1f * stunnedSpeed;
			// Without an animator, only the timeout or the flags in the loop condition can end the
			// wait.
			if (!hasAnimator)
			{
				continue;
			}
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
		// Timing out while still attacking stops the attack, so the isAttacking check below skips
		// the damage.
		if (attackDamageTimeout <= 0f && isAttacking)
		{
			StopAttacking();
		}
		waitingForAttackDamage = false;
		// Only the host or single-player game resolves the hit; Equals(null) also catches a
		// destroyed Unity object behind the interface reference, which a plain null test on the
		// interface would miss.
		if (NetworkManager.IsSinglePlayerOrHost && target != null && !target.Equals(null))
		{
			if (!IsDeadOrWillDie() && isAttacking && !IsKnockedDown)
			{
				// Reach is the target's attack distance plus the weapon's extra range,
				// extraAttackRange and any lunge bonus; for example 1.2 + 0.3 + 0 + 0.4 = 1.9.
				float attackRange = target.GetTargetAttackDistance() + (weapon ? weapon.extraWeaponRangeForEnemies : 0f) + extraAttackRange + lungeAttackRange;
				byte checkMask = byte.MaxValue;
				// Hits this machine's main player when the target is a player; on multiplayer, the
				// packet below lets each client test the hit against its own main player.
				EnemyAttackPlayer(attackDamage, attackRange, target != null && !target.Equals(null) && target.IsAPlayer(), byte.MaxValue);
				if (NetworkManager.IsMultiplayer && target != null && !target.Equals(null) && target.IsAPlayer())
				{
					// Layout: damage float at 0, range float at 4, check mask at 8, matching what
					// EnemyAttackPlayerSync reads.
					byte[] packet = new byte[9];
					Array.Copy(BitConverter.GetBytes(attackDamage), 0, packet, 0, 4);
					Array.Copy(BitConverter.GetBytes(attackRange), 0, packet, 4, 4);
					packet[8] = checkMask;
					CharacterManager.SendEnemyPacket(reliable: true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyAttackPlayer, packet);
				}
			}
		}
		// After damage, up to two seconds, scaled by stunnedSpeed, are allowed for the animator to
		// reach locomotion before the attack is forced to stop.
		float t = 2f;
		while (isAttacking && !isDead && !IsKnockedDown && t > 0f)
		{
			yield return null;
			t -= Time.deltaTime * 1f * stunnedSpeed;
			if (hasAnimator && IsInLocomotion())
			{
				StopAttacking();
			}
		}
		if (isAttacking && t <= 0f)
		{
			StopAttacking();
		}
		// Runs only when the hand was switched at the start of this attack.
		if (tempChangedHand)
		{
			SetHandedness(!originalHandWasLeftHanded);
		}
	}

	/// <summary>
	/// The first byte of the payload is a lunge flag where 1 means lunge, and an empty payload
	/// means a standard attack. On a client, sync-guarded triggers and the damage step do nothing,
	/// so this mostly tracks attack state and plays the attack sound locally.
	/// </summary>
	public virtual void ClientDoAttack(byte[] data, int dataLength)
	{
		if (base.transform != null && !isDead)
		{
			bool lunge = dataLength > 0 && data[0] == 1;
			StartCoroutine(DoAttack(lunge));
		}
	}

	/// <summary>
	/// Hits only this machine's main player, and returns false when there is none or the target is
	/// not a player. forceWeapon defaults to the held weapon, or else the punch weapon, and
	/// GetPunched's result is returned.
	/// </summary>
	public virtual bool EnemyAttackPlayer(float attackDamage, float attackRange, bool targetIsPlayer, byte checkMask = byte.MaxValue, WeaponBase forceWeapon = null)
	{
		if (EntityManager.MainPlayer && base.transform != null && targetIsPlayer)
		{
			if (forceWeapon == null)
			{
				if (weapon != null)
				{
					forceWeapon = weapon;
				}
				else
				{
					forceWeapon = leftHandPunchWeapon;
				}
			}
			return EntityManager.MainPlayer.GetPunched(base.transform, attackDamage, 1f, attackRange, forceWeapon, PrideTor.Vector3Zero, checkMask, baseImpactForce, this);
		}
		return false;
	}

	/// <summary>
	/// Client side of the attack packet; expects at least the 9 bytes written in DoAttack and
	/// applies them to the local main player without checking the target.
	/// </summary>
	public virtual void EnemyAttackPlayerSync(byte[] data)
	{
		float damage = System.BitConverter.ToSingle(data, 0);
		float attackRange = System.BitConverter.ToSingle(data, 4);
		byte checkMask = data[8];
		if (EntityManager.MainPlayer && base.transform != null)
		{
			WeaponBase forceWeapon;
			if (weapon != null)
			{
				forceWeapon = weapon;
			}
			else
			{
				forceWeapon = leftHandPunchWeapon;
			}
			EntityManager.MainPlayer.GetPunched(base.transform, damage, 1f, attackRange, forceWeapon, PrideTor.Vector3Zero, checkMask, baseImpactForce, this);
		}
	}

	public virtual void EnemyHitClientPlayer(byte[] data, int dataLength)
	{
	}

	/// <summary>
	/// With sync set, only the host or single-player game fires the trigger, and a multiplayer host
	/// also sends the 4-byte hash; with sync false, any peer fires it locally and nothing is sent.
	/// </summary>
	public void SetAnimationTrigger(int animationHash, bool sync = true)
	{
		if (!sync || NetworkManager.IsSinglePlayerOrHost)
		{
			if (hasAnimator && thisAnimator)
			{
				thisAnimator.SetTrigger(animationHash);
				if (sync && NetworkManager.IsMultiplayerAndHost)
				{
					byte[] intBytes = BitConverter.GetBytes(animationHash);
					CharacterManager.SendEnemyPacket(reliable: true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyAnimationTrigger, intBytes);
				}
			}
		}
	}

	/// <summary>
	/// Replays a host trigger from the 4-byte hash at the start of the payload.
	/// </summary>
	public void ClientSetAnimationTrigger(byte[] data)
	{
		int animationHash = System.BitConverter.ToInt32(data, 0);
		if (hasAnimator)
		{
			thisAnimator.SetTrigger(animationHash);
		}
	}

	/// <summary>
	/// Only a multiplayer host sends anything; the one-byte payload is the sound index.
	/// </summary>
	public void SyncSound(byte soundIndex)
	{
		if (NetworkManager.IsMultiplayerAndHost)
		{
			byte[] cachedByteArray = PTTRNet.GetCachedByteArray(1, zero: false);
			cachedByteArray[0] = soundIndex;
			CharacterManager.SendEnemyPacket(reliable: true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyPlaySound, cachedByteArray);
		}
	}

	public virtual void ClientPlaySound(byte[] data, int dataLength)
	{
	}

	/// <summary>
	/// Same gating as SetAnimationTrigger, but with no hasAnimator check, so thisAnimator must
	/// exist. The packet is the hash followed by the value, each in BitConverter's machine byte
	/// order.
	/// </summary>
	public void SetAnimationInt(int animationHash, int value, bool sync = true)
	{
		if (!sync || NetworkManager.IsSinglePlayerOrHost)
		{
			thisAnimator.SetInteger(animationHash, value);
			byte[] packet = new byte[8];
			byte[] hashBytes = BitConverter.GetBytes(animationHash);
			byte[] valueBytes = BitConverter.GetBytes(value);
			packet[0] = hashBytes[0];
			packet[1] = hashBytes[1];
			packet[2] = hashBytes[2];
			packet[3] = hashBytes[3];
			packet[4] = valueBytes[0];
			packet[5] = valueBytes[1];
			packet[6] = valueBytes[2];
			packet[7] = valueBytes[3];
			if (sync && NetworkManager.IsMultiplayerAndHost)
			{
				CharacterManager.SendEnemyPacket(reliable: true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyAnimationInt, packet);
			}
		}
	}

	/// <summary>
	/// Reads the 8-byte hash-then-value layout built by SetAnimationInt.
	/// </summary>
	public void ClientSetAnimationInt(byte[] data)
	{
		int animationHash = System.BitConverter.ToInt32(data, 0);
		int value = System.BitConverter.ToInt32(data, 4);
		if (hasAnimator)
		{
			thisAnimator.SetInteger(animationHash, value);
		}
	}

	public virtual void ClientPlayAnimation(byte[] data)
	{
	}

	/// <summary>
	/// Compares the tag of the current state on base layer 0 with the shared locomotion tag; during
	/// a transition the current state is still the source state.
	/// </summary>
	public bool IsInLocomotion()
	{
		return thisAnimator.GetCurrentAnimatorStateInfo(0).tagHash == EnemyManager.LocomotionHash;
	}

	/// <summary>
	/// Clients report the velocity received from the host; the host reads the RVO controller
	/// whenever a navMeshAgent reference exists, and otherwise returns zero.
	/// </summary>
	public Vector3 Velocity
	{
		get
		{
			if (NetworkManager.IsMultiplayerAndNotHost)
			{
				return netClientVelocity;
			}
			if (navMeshAgent != null)
			{
				return rvoController.hostVelocity;
			}
			return Vector3Zero;
		}
	}

	/// <summary>
	/// Ignores network role, so on a client this gives the local controller's value rather than the
	/// host's.
	/// </summary>
	public Vector3 VelocityHost
	{
		get
		{
			if (navMeshAgent != null)
			{
				return rvoController.hostVelocity;
			}
			return Vector3Zero;
		}
	}

	/// <summary>
	/// A stunned enemy skips all of this, including being pulled into combat.
	/// </summary>
	public virtual void AnimateImpact(bool impactHead, bool impactBody, float impactAnimationAmount, Vector3 hitFromPoint, float damage = 0f, int impactMeta = 0)
	{
		if (stunned)
		{
			return;
		}
		// A damaging hit pulls an idle enemy into combat on the host even if the animation below
		// is skipped.
		if (NetworkManager.IsSinglePlayerOrHost && !inCombat && damage > 0f)
		{
			StartCombat(0.3f, sync: true, 15f);
		}
		if (IsKnockedDown || !(bodyPartHead != null) || !hasAnimator || !thisAnimator.isInitialized)
		{
			return;
		}
		impactAnimating = true;
		// Local space puts the hit origin in front of the enemy at positive z.
		Vector3 hitDirectionLocal = base.transform.InverseTransformPoint(hitFromPoint);
		// For head hits from the front that start more than 0.2 below head height, z grows by
		// twice the gap; with the hit at y 1.3 and the head at 1.7, the gap is 0.2 and z gains
		// 0.4.
		if (impactHead && hitDirectionLocal.z > 0f && hitFromPoint.y + 0.2f < bodyPartHead.transform.position.y)
		{
			float headHeightGap = Mathf.Abs(hitFromPoint.y + 0.2f - bodyPartHead.transform.position.y);
			hitDirectionLocal.z += Mathf.Abs(headHeightGap * 2f);
		}
		// Only the horizontal direction is kept, scaled by impactAnimationAmount.
		hitDirectionLocal.y = 0f;
		hitDirectionLocal.Normalize();
		SetImpactAnimation(hitDirectionLocal * impactAnimationAmount, impactHead, impactBody);
		StartCoroutine(EndImpactAnimation());
	}

	/// <summary>
	/// Writes the direction into the blend floats. A head hit takes precedence over a body hit, and
	/// the impact layer goes to full weight either way.
	/// </summary>
	protected virtual void SetImpactAnimation(Vector3 hitDirectionLocal, bool impactHead, bool impactBody)
	{
		thisAnimator.SetFloat(AnimationImpactX, hitDirectionLocal.x);
		thisAnimator.SetFloat(AnimationImpactZ, hitDirectionLocal.z);
		if (impactHead)
		{
			thisAnimator.SetTrigger(AnimationImpactTrigger);
		}
		else if (impactBody)
		{
			thisAnimator.SetTrigger(AnimationImpactBodyTrigger);
		}
		SetAnimatorLayerWeight(AnimationLayerImpact, 1f);
	}

	protected virtual void ReduceImpactAnimationLayerWeight(float newWeight)
	{
		SetAnimatorLayerWeight(AnimationLayerImpact, newWeight);
	}

	/// <summary>
	/// The layer counts as ready once its current state has played 99% of its normalized time.
	/// </summary>
	protected virtual bool IsAnimatorImpactLayerNotReadyToReduce()
	{
		return thisAnimator.GetCurrentAnimatorStateInfo(AnimationLayerImpact).normalizedTime < 0.99f;
	}

	/// <summary>
	/// Each call takes a ticket from impactAnimationCount. A later impact raises the counter, so an
	/// older coroutine quits at its next check and leaves the layer to the newest one.
	/// </summary>
	protected virtual IEnumerator EndImpactAnimation()
	{
		impactAnimationCount++;
		int thisImpactAnimationCount = impactAnimationCount;
		// Waiting one frame means the triggered state's progress is read after an animator update.
		yield return null;
		while (hasAnimator && !isDead && IsAnimatorImpactLayerNotReadyToReduce())
		{
			yield return null;
			if (thisImpactAnimationCount < impactAnimationCount)
			{
				yield break;
			}
		}
		// Death ends the reaction without fading the layer.
		if (isDead)
		{
			impactAnimating = false;
			yield break;
		}
		// The weight falls by 4 per second times stunnedSpeed, which is about 0.25 s at a
		// stunnedSpeed of 1.
		float weight = 1f;
		while (weight >= 0f)
		{
			if (weight < 0f)
			{
				weight = 0f;
			}
			if (hasAnimator)
			{
				ReduceImpactAnimationLayerWeight(weight);
			}
			weight -= Time.deltaTime * 4f * 1f * stunnedSpeed;
			yield return null;
			if (thisImpactAnimationCount < impactAnimationCount)
			{
				yield break;
			}
		}
		// The loop exits with the weight just below zero, so the final call pins it at exactly 0.
		if (hasAnimator)
		{
			ReduceImpactAnimationLayerWeight(0f);
		}
		impactAnimating = false;
	}

	/// <summary>
	/// Only non-host clients take the host's health value.
	/// </summary>
	public void SyncHealthFromHost(byte[] data)
	{
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			health = BitConverter.ToSingle(data, 0);
		}
	}

	/// <summary>
	/// Host side of the client damage packet built in Damage. Packets shorter than 32 bytes and
	/// NaN, infinite or negative damage are dropped. The layout is damage, hit point and local
	/// direction as floats, then the force direction and magnitude as 16-bit values.
	/// </summary>
	public void HostDamageFromClient(byte[] data)
	{
		if (data == null || data.Length < 32)
		{
			return;
		}
		float damageAmount = BitConverter.ToSingle(data, 0);
		if (float.IsNaN(damageAmount) || float.IsInfinity(damageAmount) || damageAmount < 0f)
		{
			return;
		}
		Vector3 receivedHitPoint = new Vector3(BitConverter.ToSingle(data, 4), BitConverter.ToSingle(data, 8), BitConverter.ToSingle(data, 12));
		Vector3 hitDirectionLocal = new Vector3(BitConverter.ToSingle(data, 16), BitConverter.ToSingle(data, 20), BitConverter.ToSingle(data, 24));
		ushort packedForceDirection = BitConverter.ToUInt16(data, 28);
		ushort packedForceMagnitude = BitConverter.ToUInt16(data, 30);
		// The attacking player is identified by the packet sender, not by anything in the payload.
		ulong playerID = NetworkManager.Instance.CurrentPacketSender.playerID;
		// The force is rebuilt from a 16-bit direction and a half-precision magnitude, so it only
		// approximates the client's value.
		Vector3 force = JALVIRIOCompression.DecompressDirectionVectorFromUInt16(packedForceDirection) * Mathf.HalfToFloat(packedForceMagnitude);
		Damage(damageAmount, receivedHitPoint, hitDirectionLocal, force, NetworkManager.Instance.GetNetPlayer(playerID).netPlayerModel);
	}

	public virtual bool CanDamageVoxels()
	{
		return true;
	}

	public virtual void ArmsWeaponHitAVoxelElement()
	{
	}

	protected virtual float SubClassModifyDamage(float damage)
	{
		return damage;
	}

	public void Damage(float amount, Vector3 hitPoint, Vector3 hitDirectionLocal, Vector3 force, IEnemyTarget hittingCharacter = null, bool doHurtSound = true, bool forceHurtWeakSound = false, bool forceHurtStrongSound = false)
	{
		// The subclass adjustment runs first, so the immunity check and everything after it see
		// the modified amount.
		amount = SubClassModifyDamage(amount);
		Enemy enemy = hittingCharacter?.GetEnemy();
		// A same-faction enemy of a listed type deals no damage, and the method returns before any
		// combat, sound or network effect.
		if (amount > 0f && enemy != null && enemy.faction == faction && cantBeHurtByFriendlyEnemiesOfType != null && cantBeHurtByFriendlyEnemiesOfType.Length != 0)
		{
			int immuneTypeCount = cantBeHurtByFriendlyEnemiesOfType.Length;
			for (int i = 0; i < immuneTypeCount; i++)
			{
				if (cantBeHurtByFriendlyEnemiesOfType[i] == enemy.thisEnemyType)
				{
					amount = 0f;
					return;
				}
			}
		}
		// A zero amount, including one produced by the subclass, ends here; negative amounts
		// continue.
		if (amount == 0f)
		{
			return;
		}
		hadSeverOrDamage++;
		// A hit cuts off an attack sound started within MaxTimeBeforeAssumingAttackSoundComplete.
		if (attackSoundLastPlayedTime > Time.time - MaxTimeBeforeAssumingAttackSoundComplete && attackSoundSource != null)
		{
			attackSoundSource.Stop(allowFadeout: true, attemptDestroy: false);
		}
		bool hitByMainPlayer = hittingCharacter == EntityManager.MainPlayer;
		if (hitByMainPlayer)
		{
			thisPlayerDamage += amount;
		}
		// A client handles only hits from its own main player: it reports them to the host and
		// applies them locally until SyncHealthFromHost overwrites health.
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			if (hitByMainPlayer)
			{
				// The layout here must match the reads in HostDamageFromClient.
				byte[] packet = new byte[32];
				Array.Copy(BitConverter.GetBytes(amount), 0, packet, 0, 4);
				Array.Copy(BitConverter.GetBytes(hitPoint.x), 0, packet, 4, 4);
				Array.Copy(BitConverter.GetBytes(hitPoint.y), 0, packet, 8, 4);
				Array.Copy(BitConverter.GetBytes(hitPoint.z), 0, packet, 12, 4);
				Array.Copy(BitConverter.GetBytes(hitDirectionLocal.x), 0, packet, 16, 4);
				Array.Copy(BitConverter.GetBytes(hitDirectionLocal.y), 0, packet, 20, 4);
				Array.Copy(BitConverter.GetBytes(hitDirectionLocal.z), 0, packet, 24, 4);
				Array.Copy(BitConverter.GetBytes(JALVIRIOCompression.CompressDirectionVectorToUInt16(force.normalized)), 0, packet, 28, 2);
				Array.Copy(BitConverter.GetBytes(Mathf.FloatToHalf(force.magnitude)), 0, packet, 30, 2);
				CharacterManager.SendEnemyPacket(reliable: true, NetworkManager.SendTarget.Host, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyDamage, packet);
				// The cheat is applied after sending, so the host receives the real amount.
				if (CheatsManager.WeakEnemies)
				{
					amount = 10000f;
				}
				health -= amount;
				health = ((health < 0f) ? 0f : health);
				lastHitByPlayerTime = Time.time;
				// playedKillSound limits the kill and death sounds to once on this client.
				if (health <= 0f && !playedKillSound)
				{
					if (playKillSound && SoundSettings.PlayKillSound && !GameManager.IsBeneath && !GameManager.IsBeneathHub && TimeScaleManager.DesiredTimeScale == 1f)
					{
						JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(EnemyKilledSound), EntityManager.MainPlayerTransform.localPosition);
					}
					PlayDieSound(GetTargetLookAtPosition());
					playedKillSound = true;
				}
				return;
			}
			UnityEngine.Debug.LogWarning("Client should not have enemy damage from anyone/anything but himself");
		}
		else
		{
			// Host or single-player path. Front hits from non-player attackers on a shielded enemy
			// lose blockStrength × 0.129, clamped at zero; for example 1.0 with blockStrength 5
			// leaves 0.355.
			if (hittingCharacter != null && !hittingCharacter.IsAPlayer() && HasShield() && hitDirectionLocal.z > 0f)
			{
				if (shield != null)
				{
					amount -= shield.blockStrength * 0.129f;
				}
				if (amount < 0f)
				{
					amount = 0f;
				}
				shield.PlayBlockSound();
				// When DamageWeapon returns true, the shield is checked for breaking, and a hit
				// with force above 1 and amount above 0.7 has a 50% chance to stagger.
				if (shield.DamageWeapon(shield.weaponDamageAmountOnBlock))
				{
					shield.CheckForBreak(-base.transform.forward);
					if (force.magnitude > 1f && amount > 0.7f && UnityEngine.Random.value > 0.5f)
					{
						ShieldStaggerReaction();
					}
				}
			}
			timesHit++;
			lastHitTime = Time.time;
			// A pending starting weapon is taken at once if mandatory; otherwise, during the first
			// two hits, the claim on a weapon being fetched is dropped and the next search is
			// rescheduled.
			if (weaponToPickUpWhenStartingCombat != null)
			{
				if (mustPickUpStartingWeapon)
				{
					AddWeapon(weaponToPickUpWhenStartingCombat);
					if (weaponToPickUp != null && weaponToPickUp == weaponToPickUpWhenStartingCombat)
					{
						weaponToPickUp.claimed = false;
						weaponToPickUp = null;
					}
				}
				else if (weaponToPickUp && timesHit < 3)
				{
					weaponToPickUp.claimed = false;
					weaponToPickUp = null;
					nextCheckForWeaponTime = Time.time + ((emotionalState == 0) ? SearchForWeaponFrequency : SearchForWeaponFrequencyMad);
				}
			}
			// Enemies that start ragdolled enter combat with no delay instead of 0.3.
			if (ragdolledAtStart)
			{
				StartCombat(0f, sync: true);
			}
			else
			{
				StartCombat(0.3f, sync: true);
			}
			if (!everyoneIgnoresThisGuy)
			{
				EntityManager.StartCombat();
			}
			if (hittingCharacter != null)
			{
				if (hittingCharacter.IsAPlayer())
				{
					// Hits from the local player go through HitEnemy, whose return value replaces
					// the amount.
					if (hittingCharacter.IsLocalPlayer())
					{
						amount = CharacterManager.player.HitEnemy(this, amount);
						lastHitByPlayerTime = lastHitTime;
					}
					else
					{
						lastHitByPlayerFriendTime = lastHitTime;
					}
					if (LikesPlayerHost() && !GameManager.IsBeneath)
					{
						CharacterManager.HitFriendly(faction);
					}
				}
				else if (hittingCharacter.GetFaction() == 26)
				{
					// Attackers of faction 26 set the friend-hit time just as remote players do.
					lastHitByPlayerFriendTime = lastHitTime;
				}
			}
			// Retargets to the attacker unless the attacker is of the same faction. A non-player
			// attacker steals the target only if the enemy has no target, its target is not a
			// player, or the attacking enemy likes the host player.
			if (hittingCharacter != null && (hittingCharacter.IsAPlayer() || !hasTarget || !target.IsAPlayer() || (enemy && enemy.LikesPlayerHost())) && (!enemy || faction != hittingCharacter.GetFaction()))
			{
				// Both values are captured before SetEnemyTarget runs so the old target state
				// decides the detection sound.
				bool needToPlayDetectionSound = hasTarget && !target.IsAPlayer();
				bool hadPlayedDetectionSound = hasPlayedDetectionSound;
				CharacterManager.SetEnemyTarget(this, hittingCharacter);
				if (needToPlayDetectionSound && hittingCharacter.IsAPlayer())
				{
					if (hadPlayedDetectionSound && !isDead)
					{
						PlayDetectionSound();
					}
				}
			}
			// A hit pushes back an attack that is due within 0.15 s, by up to 0.25 s, or up to 0.1
			// s for boxers.
			if (!boxer)
			{
				if (timeUntilNextAttack < 0.15f)
				{
					timeUntilNextAttack += UnityEngine.Random.value * 0.25f;
				}
			}
			else if (timeUntilNextAttack < 0.15f)
			{
				timeUntilNextAttack += UnityEngine.Random.value * 0.1f;
			}
			// Keeps the strongest force received along with its hit point.
			if (force.sqrMagnitude > hitForce.sqrMagnitude)
			{
				this.hitPoint = hitPoint;
				hitForce = force;
			}
			// Enemy-on-enemy damage is scaled by enemyReceivedDamageMultiplier.
			if (enemy)
			{
				amount *= enemyReceivedDamageMultiplier;
			}
			if (CheatsManager.WeakEnemies)
			{
				amount = 10000f;
			}
			// The subclass response is the last change before health is reduced, and health is
			// clamped at zero.
			amount = SubclassDamageResponse(amount, hitPoint, hitDirectionLocal, force);
			health -= amount;
			health = ((health < 0f) ? 0f : health);
			if (health > 0f)
			{
				PlayHurtSound(amount);
				// Below MaxHealthBeforeAngry, the anger chance is interpolated from
				// AngerChangeAtZero at zero health to AngerChanceAtMax at the threshold; at half
				// the threshold it is midway between the two.
				if (emotionalState == 0 && health < MaxHealthBeforeAngry && UnityEngine.Random.value < Mathf.LerpUnclamped(AngerChangeAtZero, AngerChanceAtMax, health * MaxHealthBeforeAngryRecip))
				{
					emotionalState = EmotionalState.Angry;
					speedMod = 1f;
					if (!weaponToPickUp)
					{
						nextCheckForWeaponTime -= 2f;
					}
				}
			}
			// The resulting health is sent to other peers after every nonzero hit on this path.
			CharacterManager.SendEnemyPacket(reliable: true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemySyncHealth, System.BitConverter.GetBytes(health));
		}
	}

	protected virtual float SubclassDamageResponse(float amount, Vector3 hitPoint, Vector3 hitDirectionLocal, Vector3 force)
	{
		return amount;
	}

	/// <summary>
	/// Schedules the hurt sound after a random 0.08–0.18 s and records the amount, rather than
	/// playing it now. It returns false when nothing is scheduled: when knocked down with vocals
	/// blocked, while a previous sound is still pending, or while wincing with sound.
	/// </summary>
	public bool PlayHurtSound(float damageAmount = 1f)
	{
		bool result = true;
		if (!IsKnockedDown || playHurtSoundWhenKOed || !isHuman)
		{
			if (timeUntilHurtSound <= 0f)
			{
				if (!isWincing || (isWincing && !isWincingWithSound))
				{
					if (damageAmount < 0.25f)
					{
						// Damage below 0.25 on sound type 0 schedules a sound 40% of the time;
						// otherwise the enemy winces silently unless already wincing.
						if (thisSoundType != 0 || UnityEngine.Random.value < 0.4f)
						{
							timeUntilHurtSound = UnityEngine.Random.Range(0.08f, 0.18f);
							hurtSoundDamageAmount = damageAmount;
						}
						else if (!isWincing)
						{
							result = false;
							Wince();
						}
					}
					else
					{
						timeUntilHurtSound = UnityEngine.Random.Range(0.08f, 0.18f);
						hurtSoundDamageAmount = damageAmount;
					}
				}
				else
				{
					result = false;
				}
			}
			else
			{
				result = false;
			}
		}
		else
		{
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Plays at once and winces with a pain face. A multiplayer host also sends the damage as a
	/// half float in bytes 1 and 2 of hurtSoundBytes.
	/// </summary>
	public void PlayHurtSoundInstant(float damage)
	{
		DoPlayHurtSound(GetTargetLookAtPosition(), damage);
		Wince(painFace: true);
		if (NetworkManager.IsMultiplayerAndHost)
		{
			byte[] bytes = BitConverter.GetBytes(Mathf.FloatToHalf(damage));
			hurtSoundBytes[1] = bytes[0];
			hurtSoundBytes[2] = bytes[1];
			CharacterManager.SendEnemyPacket(reliable: true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemySound, hurtSoundBytes);
		}
	}

	protected void DoPlayHurtSound(Vector3 pos, float damage)
	{
		if (EnemyManager.CanVocaliseHurt(pos, soundVocalsPriority))
		{
			// Rounds the damage to tenths before it reaches the sound parameter; 0.347 becomes
			// 0.3.
			damage = Mathf.RoundToInt(damage * 10f) * 0.1f;
			soundTypeParameterValues[3] = damage;
			JALVIRIOSoundManager.PlayOneShotSimple(enemyHurtSoundObject, pos, headTransform, hasParams: true, HurtSoundTypeParameterNames, soundTypeParameterValues);
		}
	}

	protected void PlayDieSound(Vector3 pos)
	{
		// The die sound is skipped only when both headExploded and canPlayDieSound are true.
		if (!headExploded || !canPlayDieSound)
		{
			if (EnemyManager.CanVocaliseDie(pos, soundVocalsPriority))
			{
				deathSoundSource = JALVIRIOSoundManager.PlayOneShot(enemyDieSoundObject, pos, headTransform, 1f, 1f, 200f, 1f, soundOcclusion: true, JALVIRIOSoundManager.SoundType.Effect, requireSoundSource: true, hasParams: true, SoundTypeParameterNames, killedSoundTypeParameterValues);
			}
		}
	}

	public void ClientPlayDetectionSound(byte[] data, int dataLength)
	{
		// Clients ignore detection packets that arrive within 5 seconds of the last detection
		// sound.
		if (NetworkManager.IsMultiplayerAndNotHost && lastDetectionSoundTime + 5f < Time.time)
		{
			PlayDetectionSound();
		}
	}

	public void PlayDetectionSound()
	{
		if (!IsKnockedDown && canPlayDetection)
		{
			Vector3 targetLookAtPosition = GetTargetLookAtPosition();
			if (EnemyManager.CanVocaliseDetect(targetLookAtPosition, soundVocalsPriority))
			{
				// hasPlayedDetectionSound is set only if the manager allowed the vocalisation.
				hasPlayedDetectionSound = true;
				JALVIRIOSoundManager.PlayOneShotSimple(enemyDetectSoundObject, targetLookAtPosition, headTransform, hasParams: true, SoundTypeParameterNames, killedSoundTypeParameterValues);
				lastDetectionSoundTime = Time.time;
				if (NetworkManager.IsMultiplayerAndHost)
				{
					CharacterManager.SendEnemyPacket(reliable: true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyDetectionSound, CharacterManager.EmptyByteArray);
				}
			}
		}
	}

	/// <summary>
	/// Builds the looping idle sound once. It stays blocked at an lodDistance of 4 or more, or when
	/// already created.
	/// </summary>
	public void CreateIdleSound()
	{
		if (!canPlayIdle || lodDistance >= 4 || hasPlayedIdleSound)
		{
			return;
		}
		hasPlayedIdleSound = true;
		GameObject idleSoundObject = new GameObject(String_LoopSound);
		// The object is built inactive so the source's settings are in place before Unity runs its
		// Awake and OnEnable on activation.
		idleSoundObject.SetActive(value: false);
		idleSoundObject.transform.SetParent(headTransform);
		idleSoundObject.transform.localPosition = default(Vector3);
		idleSound = idleSoundObject.AddComponent<JALVIRIOSoundSource>();
		idleSound.playOnAwake = false;
		idleSound.updateOcclusion = true;
		idleSound.usingSoundOcclusion = true;
		idleSound.isStatic = false;
		idleSoundObject.SetActive(value: true);
		idleSound.Play(enemyLoopSoundObject, headTransform, 1f, hasParams: true, LoopSoundTypeParameterNames, loopSoundTypeParameterValues, true);
		// Caches the FMOD parameter ids for loop parameter names 3 and 4, so later updates can set
		// them by id.
		EventDescription eventDescription = default(EventDescription);
		idleSound.fmodEventInstance.getDescription(out eventDescription);
		PARAMETER_DESCRIPTION parameterDescription = default(PARAMETER_DESCRIPTION);
		eventDescription.getParameterDescriptionByName(LoopSoundTypeParameterNames[3], out parameterDescription);
		parameterLoopInCombatId = parameterDescription.id;
		eventDescription.getParameterDescriptionByName(LoopSoundTypeParameterNames[4], out parameterDescription);
		parameterLoopMovingId = parameterDescription.id;
	}

	public void PlayIdleSound()
	{
		if (!hasPlayedIdleSound)
		{
			CreateIdleSound();
		}
	}

	/// <summary>
	/// Destroying the object and clearing the flag lets CreateIdleSound build it again.
	/// </summary>
	public void StopIdleSound()
	{
		if (canPlayIdle && hasPlayedIdleSound && idleSound != null)
		{
			UnityEngine.Object.Destroy(idleSound.gameObject);
			idleSound = null;
			hasPlayedIdleSound = false;
		}
	}

	/// <summary>
	/// Plays locally at the look-at position. A multiplayer host also sends the attack type in byte
	/// 1 of attackSoundBytes, on the unreliable channel.
	/// </summary>
	protected void PlayAttackSound(int attackType, bool sync = false)
	{
		Vector3 targetLookAtPosition = GetTargetLookAtPosition();
		PlayAttackSound(attackType, targetLookAtPosition);
		if (sync && NetworkManager.IsMultiplayerAndHost)
		{
			attackSoundBytes[1] = (byte)attackType;
			CharacterManager.SendEnemyPacket(reliable: false, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemySound, attackSoundBytes);
		}
	}
}
