/*
 * Switches an enemy into and out of combat, and handles the hit reactions and weapon pickups that
 * go with it. StartCombat and StopCombat flip inCombat, turn the navigation agents on or off on
 * the host or in single player, reset hand holds, and call StartCombatAnimation or
 * StartNonCombatAnimation. Those either swap animator controllers at once or run
 * TransitionCombatAnimations, which blends layers 2 and 3 on the complete controller and then
 * settles on the target controller. Reactions set one in-animation flag, clear the others they
 * name, store a force-stop time and fire a trigger. Weapon pickups run on the host and reach
 * clients as packets carrying the weapon's 4-byte network uid.
 */
using Beebyte.Obfuscator;
using FMOD.Studio;
using FMODUnity;
using Pathfinding.RVO;
using System;
using System.Collections;
using System.Collections.Generic;
using TNet;
using UnityEngine;
using UnityEngine.AI;

public partial class Enemy : MonoBehaviour, IEnemyTarget
{
	/// <summary>
	/// Enters combat. Apart from zeroing the non-combat weight target, the body runs only when the
	/// enemy is not already in combat, not dead and not destroyed, so repeated calls are harmless.
	/// On the host or in single player it activates the navigation agents; on a client it drops the
	/// non-combat hand props instead. Pass sync=false to skip the final SyncEnemyState. An
	/// alertRange of 2 or less never alerts neighbours.
	/// </summary>
	public virtual void StartCombat(float transitionTime = 0.3f, bool sync = true, float alertRange = 15f)
	{
		// This is set before the guard, so even a rejected call points any pending blend toward
		// combat.
		nonCombatAnimationWeightTarget = 0f;

		if (!inCombat && !isDead && !destroyed)
		{
			lastWarpTime = Time.time;

			CharacterManager.EnemyStartedCombat(this);

			if (ambientMusicOnStartCombat)
			{
				// The ambient change uses 30 on the one level named in the check and 10 everywhere
				// else.
				LevelMusic.StopPlayingMusicAndDoAmbientChange((GameManager.CurrentLevel == "BikerBar") ? 30f : 10f);
			}

			// The detection sound plays once per enemy, and only against a player target while the
			// enemy is standing.
			if (!hasPlayedDetectionSound && !IsKnockedDown && hasTarget && target.IsAPlayer() && !isDead)
			{
				PlayDetectionSound();
			}

			inCombat = true;

			if (hasPlayedIdleSound)
			{
				// Slot 3 of loopSoundTypeParameterValues holds the in-combat loop value. It is
				// stored and then pushed to the idle sound that is already playing.
				loopSoundTypeParameterValues[3] = 1f;
				idleSound.FMODSetParameter(parameterLoopInCombatId, loopSoundTypeParameterValues[3]);
			}

			// Resolves the Animator here if it has not been cached yet, so the combat bool below
			// can still be set.
			if (!hasAnimator)
			{
				thisAnimator = GetComponent<Animator>();
				hasAnimator = thisAnimator != null;
			}

			if (hasAnimator)
			{
				thisAnimator.SetBool(AnimationInCombat, inCombat);
			}

			if (NetworkManager.IsSinglePlayerOrHost)
			{
				// navAgentActivated stops repeated activation. The RVO controller is teleported to
				// the current local position so avoidance starts from where the enemy stands.
				if (!navAgentActivated)
				{
					if (rvoController)
					{
						rvoController.enabled = true;
						rvoController.Teleport(transform.localPosition);
					}

					if (navMeshAgent)
					{
						navMeshAgent.enabled = true;
					}

					navAgentActivated = true;
				}
			}
			else if (nonCombatAnimatonClient != null)
			{
				nonCombatAnimatonClient.DropHandProps();
			}

			forceBlinkFace = false;

			// sync is false here because this method does its own single SyncEnemyState at the
			// end.
			StartCombatAnimation(transitionTime, false);

			// Stops the non-combat animation. If it used a static prop weapon, the prop is hidden
			// and the real weapon is shown.
			if (nonCombatAnimaton)
			{
				if (hasAnimator && thisAnimator.isInitialized)
				{
					nonCombatAnimaton.StopAnimation(thisAnimator);
				}

				if (nonCombatStaticWeapon)
				{
					nonCombatStaticWeapon.SetActive(false);
					if (weapon)
					{
						weapon.gameObject.SetActive(true);
					}
				}
			}

			if (hasAnimator && thisAnimator.isInitialized)
			{
				// Handedness is reapplied with the negated leftHanded flag, the same value the
				// weapon hand hold receives below.
				SetHandedness(!leftHanded);
			}

			// A negative originalCapsuleHeight means no height was stored; otherwise the collider
			// height is restored.
			if (originalCapsuleHeight >= 0f && hasCapsuleCollider)
			{
				capsuleCollider.height = originalCapsuleHeight;
			}

			if (weapon)
			{
				weapon.SetHandHold(true, true, !leftHanded);
				Transform handTransform = HandTransform;
				weapon.SetHandHoldPosition(handTransform.position, handTransform.forward, handTransform.up);
			}

			if (shield)
			{
				shield.SetHandHold(true, true, leftHanded);
				Transform offHandTransform = OffHandTransform;
				shield.SetHandHoldPosition(offHandTransform.position, offHandTransform.forward, offHandTransform.up);
			}

			// If either hand is empty and a starting weapon is assigned, that weapon is claimed as
			// the pickup target and the attempt is given 5 seconds.
			if (!weapon || !shield)
			{
				if (weaponToPickUpWhenStartingCombat)
				{
					weaponToPickUp = weaponToPickUpWhenStartingCombat;
					weaponToPickUp.claimed = true;
					stopTryingToPickUpWeaponTime = Time.time + 5f;
				}
			}

			// An enemy that began ragdolled keeps its agents off and gets up through
			// RecoverFromKnockdown. ragdolledAtStart is then cleared, so this branch runs on the
			// first StartCombat at most.
			if (ragdolledAtStart && ragdoll.state == Ragdoll.RagdollState.ragdolled)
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
				knockedDownTime = -1f;
				recoverFromKnockdownRoutine = StartCoroutine(RecoverFromKnockdown());
			}
			ragdolledAtStart = false;

			if (sync)
			{
				SyncEnemyState();
			}

			// Alerting neighbours happens only in Beneath, and never in area 4.
			if (GameManager.IsBeneath && Beneath.CurrentArea != 4 && alertRange > 2f)
			{
				AlertEnemiesInRange(alertRange);
			}
		}
	}

	/// <summary>
	/// Leaves combat. Unlike StartCombat it has no inCombat guard; only a destroyed enemy is
	/// skipped. The host or single player disables the agents unless a pre-combat move is set up or
	/// pending, starts the non-combat animation, resets hand holds and syncs. A client only runs
	/// its non-combat client setup.
	/// </summary>
	public virtual void StopCombat(float transitionTime = 0.3f)
	{
		if (!destroyed)
		{
			inCombat = false;

			if (hasAnimator)
			{
				thisAnimator.SetBool(AnimationInCombat, inCombat);
			}

			if (NetworkManager.IsSinglePlayerOrHost)
			{
				if (!setupPreCombatMove && !WillMoveBeforeCombat())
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
				}

				// While the LivingDead modifier is set, the enemy keeps its combat animation and
				// only handedness is reapplied.
				if (!LevelModifiers.IsModifierSet(LevelModifiers.Modifier.LivingDead, false))
				{
					StartNonCombatAnimation(transitionTime);

					if (nonCombatAnimaton)
					{
						nonCombatAnimaton.hasStarted = true;
						nonCombatAnimaton.StartAnimation(this, thisAnimator);
					}
					else
					{
						SetHandedness(!leftHanded);
					}
				}
				else
				{
					SetHandedness(!leftHanded);
				}

				if (weapon)
				{
					// The first SetHandHold argument is the non-combat animation's
					// dontUseNonCombatHold, or false when there is none. StartCombat passes true
					// in this position.
					weapon.SetHandHold((NetworkManager.IsMultiplayerAndNotHost) ? clientDontUseNonCombatHold : (nonCombatAnimaton && nonCombatAnimaton.dontUseNonCombatHold), true, !leftHanded);
					Transform handTransform = HandTransform;
					weapon.SetHandHoldPosition(handTransform.position, handTransform.forward, handTransform.up);
				}

				if (shield)
				{
					shield.SetHandHold((NetworkManager.IsMultiplayerAndNotHost) ? clientDontUseNonCombatHold : (nonCombatAnimaton && nonCombatAnimaton.dontUseNonCombatHold), true, leftHanded);
					Transform offHandTransform = OffHandTransform;
					shield.SetHandHoldPosition(offHandTransform.position, offHandTransform.forward, offHandTransform.up);
				}

				SyncEnemyState();
			}
			else if (nonCombatAnimatonClient != null)
			{
				nonCombatAnimatonClient.DoAnimationSetupOnClient(this, thisAnimator);
			}
		}
	}

	public virtual void SetAnimatorCullingMode(AnimatorCullingMode cullingMode)
	{
		thisAnimator.cullingMode = cullingMode;
	}

	/// <summary>
	/// Snaps straight to the combat controller with no blend and cancels any running transition.
	/// Unlike StartCombatAnimation it also runs on clients, and it syncs only as a multiplayer
	/// host. The controller is swapped only when a different one is loaded, and layers 2 and 3 are
	/// zeroed before the swap.
	/// </summary>
	public void ImmediateCombatAnimation(bool sync = true)
	{
		if (enumeratorTransitionToCombatAnimation != null)
		{
			StopCoroutine(enumeratorTransitionToCombatAnimation);
		}
		if (enumeratorTransitionToNonCombatAnimation != null)
		{
			StopCoroutine(enumeratorTransitionToNonCombatAnimation);
		}

		// An enemy holding a shield gets the shield variant of the combat controller.
		RuntimeAnimatorController animatorControllerChange = (!HasShield()) ? animatorControllerCombat : animatorControllerCombatShield;

		if (hasAnimator && thisAnimator && thisAnimator.runtimeAnimatorController && thisAnimator.runtimeAnimatorController != animatorControllerChange)
		{
			if (doAnimatorControllerChanges)
			{
				SetAnimatorLayerWeight(2, 0f);
				SetAnimatorLayerWeight(3, 0f);
				ChangeAnimatorController(animatorControllerChange, false);
			}
			usingCombatAnimator = true;
		}

		if (HasShield())
		{
			shieldPoseLayerWeight = 1f;
			SetAnimatorLayerWeight(AnimationLayerShieldPose, shieldPoseLayerWeight * MaxAnimationLayerWeightShieldPose);
		}

		if (NetworkManager.IsMultiplayerAndHost && sync)
		{
			SyncEnemyState();
		}
	}

	/// <summary>
	/// Host-side only. A positive transitionTime starts the blend coroutine, and only when
	/// doAnimatorControllerChanges is set. Zero or a negative time applies the combat controller
	/// and shield pose at once.
	/// </summary>
	public void StartCombatAnimation(float transitionTime = 0.3f, bool sync = true)
	{
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			return;
		}

		// Both transition enumerators are stopped, so two blends never run together and fight over
		// layers 2 and 3.
		if (enumeratorTransitionToCombatAnimation != null)
		{
			StopCoroutine(enumeratorTransitionToCombatAnimation);
		}
		if (enumeratorTransitionToNonCombatAnimation != null)
		{
			StopCoroutine(enumeratorTransitionToNonCombatAnimation);
		}

		nonCombatAnimationWeightTarget = 0f;

		if (transitionTime > 0f)
		{
			if (doAnimatorControllerChanges)
			{
				enumeratorTransitionToCombatAnimation = TransitionCombatAnimations(1f, 0f, transitionTime);
				enumeratorTransitionToNonCombatAnimation = null;
				StartCoroutine(enumeratorTransitionToCombatAnimation);
			}
		}
		else
		{
			enumeratorTransitionToCombatAnimation = null;
			enumeratorTransitionToNonCombatAnimation = null;
			if (doAnimatorControllerChanges)
			{
				SetAnimatorLayerWeight(2, 0f);
				SetAnimatorLayerWeight(3, 0f);
				ChangeAnimatorController((!HasShield()) ? animatorControllerCombat : animatorControllerCombatShield, false);
			}
			usingCombatAnimator = true;

			if (HasShield())
			{
				shieldPoseLayerWeight = 1f;
				SetAnimatorLayerWeight(AnimationLayerShieldPose, shieldPoseLayerWeight * MaxAnimationLayerWeightShieldPose);
			}
		}

		if (sync)
		{
			SyncEnemyState();
		}
	}

	/// <summary>
	/// Mirrors StartCombatAnimation toward the non-combat state, with a weight target of 1. On the
	/// immediate path the non-combat controller is loaded before layers 2 and 3 are raised to 1;
	/// the combat path zeroes the layers before its swap. There is no sync call here.
	/// </summary>
	public void StartNonCombatAnimation(float transitionTime = 0.3f)
	{
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			return;
		}

		if (enumeratorTransitionToCombatAnimation != null)
		{
			StopCoroutine(enumeratorTransitionToCombatAnimation);
		}
		if (enumeratorTransitionToNonCombatAnimation != null)
		{
			StopCoroutine(enumeratorTransitionToNonCombatAnimation);
		}

		nonCombatAnimationWeightTarget = 1f;

		if (transitionTime > 0f)
		{
			if (doAnimatorControllerChanges)
			{
				enumeratorTransitionToCombatAnimation = null;
				enumeratorTransitionToNonCombatAnimation = TransitionCombatAnimations(0f, 1f, transitionTime);
				StartCoroutine(enumeratorTransitionToNonCombatAnimation);
			}
		}
		else
		{
			enumeratorTransitionToCombatAnimation = null;
			enumeratorTransitionToNonCombatAnimation = null;
			if (doAnimatorControllerChanges)
			{
				ChangeAnimatorController(animatorControllerNonCombat, false);
				SetAnimatorLayerWeight(2, 1f);
				SetAnimatorLayerWeight(3, 1f);
			}
		}

	}

	/// <summary>
	/// Blend coroutine. If the current controller is the complete or non-combat one, it reads layer
	/// 2's weight as the start value; otherwise the start is 0. It then loads the complete
	/// controller and lerps layers 2 and 3 from that start toward nonCombatWeightGoal while t
	/// counts down. At the end it loads the final controller, stores the weight target and syncs.
	/// </summary>
	protected IEnumerator TransitionCombatAnimations(float combatWeightGoal, float nonCombatWeightGoal, float t)
	{
		if (!hasAnimator)
		{
			thisAnimator = GetComponent<Animator>();
		}

		if (hasAnimator)
		{
			float nonCombatWeightStart = 0f;
			if (thisAnimator.runtimeAnimatorController == animatorControllerComplete)
			{
				nonCombatWeightStart = thisAnimator.GetLayerWeight(2);
			}
			else if (thisAnimator.runtimeAnimatorController == animatorControllerNonCombat)
			{
				nonCombatWeightStart = thisAnimator.GetLayerWeight(2);
			}

			if (thisAnimator.runtimeAnimatorController != animatorControllerComplete)
			{
				ChangeAnimatorController(animatorControllerComplete, false);
			}

			// Progress is 1 - remaining/original. Example: t=0.3, stunnedSpeed 1, 0.1 s frames
			// give progress 0, 0.333 and 0.667. The loop then exits and the end state below
			// supplies the final weights.
			float tRecip = 1f / t;
			while (t > 0f)
			{
				float transitionProgress = 1f - t * tRecip;
				// Once hasChangedToCombatAnimation is set, the layer weights stop changing for the
				// rest of the blend.
				if (hasAnimator && doAnimatorControllerChanges && !hasChangedToCombatAnimation)
				{
					SetAnimatorLayerWeight(2, Mathf.LerpUnclamped(nonCombatWeightStart, nonCombatWeightGoal, transitionProgress));
					SetAnimatorLayerWeight(3, Mathf.LerpUnclamped(nonCombatWeightStart, nonCombatWeightGoal, transitionProgress));
				}

				// The countdown is scaled by stunnedSpeed, so a value of 0.5 doubles the real-time
				// length of the blend.
				t -= Time.deltaTime * 1f * stunnedSpeed;

				yield return null;
			}

			if (hasAnimator)
			{
				// A goal of exactly 1 settles on the non-combat controller; any other goal settles
				// on combat.
				if (nonCombatWeightGoal == 1f)
				{
					if (doAnimatorControllerChanges)
					{
						ChangeAnimatorController(animatorControllerNonCombat, false);
						SetAnimatorLayerWeight(2, 1f);
						SetAnimatorLayerWeight(3, 1f);
					}
				}
				else
				{
					if (doAnimatorControllerChanges && !hasChangedToCombatAnimation)
					{
						SetAnimatorLayerWeight(2, 0f);
						SetAnimatorLayerWeight(3, 0f);
						ChangeAnimatorController((!HasShield()) ? animatorControllerCombat : animatorControllerCombatShield, false);
					}
					usingCombatAnimator = true;

					if (HasShield())
					{
						shieldPoseLayerWeight = 1f;
						// With both a weapon and a shield, layer 2 is zeroed instead of raising
						// the shield pose layer. PickUpWeapon uses the same rule.
						if (!hasWeapon)
						{
							SetAnimatorLayerWeight(AnimationLayerShieldPose, shieldPoseLayerWeight * MaxAnimationLayerWeightShieldPose);
						}
						else
						{
							SetAnimatorLayerWeight(2, 0f);
						}
					}
				}
			}

			nonCombatAnimationWeightTarget = nonCombatWeightGoal;

			SyncEnemyState();
		}

		yield break;
	}

	/// <summary>
	/// The host or single player applies the stagger directly; a client sends a reliable packet
	/// with an empty payload to the host. Nothing happens while a stagger is already running.
	/// </summary>
	public void ShieldStaggerReaction()
	{
		if (!inShieldStaggerAnimation)
		{
			if (NetworkManager.IsSinglePlayerOrHost)
			{
				DoShieldStaggerReaction();
			}
			else
			{
				CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Host, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_SyncShieldStagger, new byte[0]);
			}
		}
	}
	public void DoShieldStaggerReaction()
	{
		// Skipped while dying, while already staggering, or during a knockdown animation on a
		// ragdoll enemy. The force-stop time is set 10 seconds ahead.
		if (!IsDeadOrWillDie() && !inShieldStaggerAnimation && (!hasRagdoll || !isInKnockdownAnimation))
		{
			inArmCutAnimation = false;
			inFaceClutchAnimation = false;
			inShieldStaggerAnimation = true;
			forceStopShieldStaggerAnimationTime = Time.time + 10f;
			if (NetworkManager.IsSinglePlayerOrHost && hasAnimator && thisAnimator.isInitialized)
			{
				SetAnimationTrigger(AnimationShieldStagger, true);
			}
		}
	}

	public void SpecialAnimation()
	{
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			DoSpecialAnimation();
		}
		else
		{
			CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Host, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_SyncSpecialAnimation, new byte[0]);
		}
	}
	/// <summary>
	/// Clears the arm-cut, face-clutch and shield-stagger flags, sets the special flag with a
	/// force-stop time 3.667 seconds ahead, and fires the climb trigger on the host.
	/// </summary>
	public virtual void DoSpecialAnimation()
	{
		if (!IsDeadOrWillDie() && (!hasRagdoll || !isInKnockdownAnimation))
		{
			inArmCutAnimation = false;
			inFaceClutchAnimation = false;
			inShieldStaggerAnimation = false;
			inSpecialAnimation = true;
			forceStopSpecialAnimationTime = Time.time + 3.667f;
			if (NetworkManager.IsSinglePlayerOrHost && hasAnimator && thisAnimator.isInitialized)
			{
				SetAnimationTrigger(AnimationZombieClimb, true);
			}
		}
	}

	/// <summary>
	/// Deferred while the combat animator is not in use: requiresFaceClutchAnimation records the
	/// request and the method returns. The flags and the 10-second force-stop are set even when no
	/// trigger matches below.
	/// </summary>
	public void FaceClutchReaction()
	{
		if (!usingCombatAnimator)
		{
			requiresFaceClutchAnimation = true;
			return;
		}

		requiresFaceClutchAnimation = false;

		if (canFaceHold && !IsDeadOrWillDie() && (!hasRagdoll || !isInKnockdownAnimation))
		{
			inArmCutAnimation = false;
			inShieldStaggerAnimation = false;
			inFaceClutchAnimation = true;
			forceStopFaceClutchAnimationTime = Time.time + 10f;
			// Unarmed enemies use both hands if both arms are intact and the right can hold;
			// otherwise the left hand if that arm is intact, then the right.
			if (!hasWeapon)
			{
				if (thisAnimator.isInitialized)
				{
					if (leftArmInTact && rightArmInTact && rightArmCanHoldWeapon)
					{
						thisAnimator.SetTrigger(AnimationFaceClutchReactionBothHands);
					}
					else if (leftArmInTact)
					{
						thisAnimator.SetTrigger(AnimationFaceClutchReactionLeftHand);
					}
					else if (rightArmInTact && rightArmCanHoldWeapon)
					{
						thisAnimator.SetTrigger(AnimationFaceClutchReactionRightHand);
					}
				}
			}
			else if (weapon.weaponHoldType == Weapon.WeaponHoldType.OneHanded || weapon.weaponHoldType == Weapon.WeaponHoldType.TwoHandedThin)
			{
				if (!hasShield && thisAnimator.isInitialized)
				{
					if (leftHanded && rightArmInTact && rightArmCanHoldWeapon)
					{
						thisAnimator.SetTrigger(AnimationFaceClutchReactionRightHand);
					}
					else if (!leftHanded && leftArmInTact)
					{
						thisAnimator.SetTrigger(AnimationFaceClutchReactionLeftHand);
					}
				}
			}
		}
	}
	/// <summary>
	/// Counts every sever. The first sever out of combat starts combat here, and also combat across
	/// all entities unless everyoneIgnoresThisGuy is set.
	/// </summary>
	public void ElementSevered(VoxelElement elementSevered)
	{
		hadSeverOrDamage++;
		if (!isDead && !inCombat)
		{
			StartCombat();
			if (!everyoneIgnoresThisGuy)
			{
				EntityManager.StartCombat();
			}
		}
	}

	/// <summary>
	/// Only records which arm was cut; DoArmCutReaction clears the flag for that side when it
	/// reacts.
	/// </summary>
	public void ArmCutReaction(bool left)
	{
		if (left)
		{
			leftArmCut = true;
		}
		else
		{
			rightArmCut = true;
		}
	}
	/// <summary>
	/// Reacts only if arm-cut reactions are allowed and the named arm is still intact, so a second
	/// cut on the same side does nothing.
	/// </summary>
	protected virtual void DoArmCutReaction(bool left)
	{
		if (canArmCutReact && ((left && leftArmInTact) || (!left && rightArmInTact)))
		{
			if (left)
			{
				leftArmCut = false;
			}
			if (!left)
			{
				rightArmCut = false;
			}
			inFaceClutchAnimation = false;
			inShieldStaggerAnimation = false;
			inArmCutAnimation = true;
			forceStopArmCutAnimationTime = Time.time + 6f;
			weaponToPickUp = null;
			if (NetworkManager.IsSinglePlayerOrHost && hasAnimator && thisAnimator.isInitialized)
			{
				SetAnimationTrigger((!left) ? AnimationArmCutReactionRight : AnimationArmCutReactionLeft, true);
			}
			// Any two-handed weapon is dropped. Otherwise the weapon is dropped when leftHanded
			// equals the cut side, and the shield when it does not.
			if (hasWeapon && (weapon.weaponHoldType == Weapon.WeaponHoldType.TwoHandedThick || weapon.weaponHoldType == Weapon.WeaponHoldType.TwoHandedThin))
			{
				DropWeapon();
			}
			else if (leftHanded == left && weapon)
			{
				DropWeapon();
			}
			else if (leftHanded != left && shield)
			{
				DropShield();
			}
			// The cut arm is marked lost and handedness moves to the remaining arm. Losing both
			// arms kills the enemy on the host or in single player.
			if (left)
			{
				leftArmInTact = false;
				if (rightArmInTact)
				{
					SetHandedness(true);
				}
			}
			else if (!left)
			{
				rightArmInTact = false;
				if (leftArmInTact)
				{
					SetHandedness(false);
				}
			}
			if (NetworkManager.IsSinglePlayerOrHost && !leftArmInTact && !rightArmInTact)
			{
				Kill(VeryRecentlyDamagedByPlayer());
			}
		}
	}

	/// <summary>
	/// Accepts a one-handed weapon, or any weapon if both arms are intact. A weapon not yet in the
	/// scene is created from the references by its type id, with this enemy's tnObject uid among
	/// the arguments; one already in the scene is picked up directly. On rejection the claimed
	/// pickup target is released. Every path clears the starting-weapon fields.
	/// </summary>
	public void AddWeapon(Weapon weapon)
	{
		if (weapon != null && (weapon.weaponHoldType == Weapon.WeaponHoldType.OneHanded || (leftArmInTact && rightArmInTact)))
		{
			if (!weapon.existsInScene)
			{
				EntityManager.CreateWeapon(EntityManager.Instance.weaponReferences[weapon.weaponTypeID], PrideTor.Vector3Zero, PrideTor.QuaternionIdentity, PrideTor.Vector3Zero, 0uL, tnObject.uid, 0u, 0, false, false, false, true, false, false, false, false, false, 0, 0);
			}
			else
			{
				PickUpWeapon(weapon);
			}
		}
		else
		{
			if (weaponToPickUp)
			{
				weaponToPickUp.claimed = false;
			}
			weaponToPickUp = null;
			pickingUpWeapon = false;
		}
		weaponToPickUpWhenStartingCombat = null;
		mustPickUpStartingWeapon = false;
	}

	/// <summary>
	/// Same acceptance rule, but a new weapon is always created from the info's asset reference.
	/// </summary>
	public void AddWeapon(WeaponInfo weapon)
	{
		if (weapon != null && (weapon.weaponHoldType == Weapon.WeaponHoldType.OneHanded || (leftArmInTact && rightArmInTact)))
		{
			EntityManager.CreateWeapon(weapon.assetRef, PrideTor.Vector3Zero, PrideTor.QuaternionIdentity, PrideTor.Vector3Zero, 0uL, tnObject.uid, 0u, 0, false, false, false, true, false, false, false, false, false, 0, 0);
		}
		else
		{
			if (weaponToPickUp)
			{
				weaponToPickUp.claimed = false;
			}
			weaponToPickUp = null;
			pickingUpWeapon = false;
		}
		weaponToPickUpWhenStartingCombat = null;
		mustPickUpStartingWeapon = false;
	}

	/// <summary>
	/// Same rule, using the Beneath info's inner weapon info for the hold type and type id.
	/// </summary>
	public void AddWeapon(BeneathWeaponInfo weaponInfo)
	{
		if (weaponInfo != null && (weaponInfo.weaponInfo.weaponHoldType == Weapon.WeaponHoldType.OneHanded || (leftArmInTact && rightArmInTact)))
		{
			EntityManager.CreateWeapon(EntityManager.Instance.weaponReferences[weaponInfo.weaponInfo.weaponTypeID], PrideTor.Vector3Zero, PrideTor.QuaternionIdentity, PrideTor.Vector3Zero, 0uL, tnObject.uid, 0u, 0, false, false, false, true, false, false, false, false, false, 0, 0);
		}
		else
		{
			if (weaponToPickUp)
			{
				weaponToPickUp.claimed = false;
			}
			weaponToPickUp = null;
			pickingUpWeapon = false;
		}
		weaponToPickUpWhenStartingCombat = null;
		mustPickUpStartingWeapon = false;
	}

	/// <summary>
	/// Unlike the other overloads, this one requires both arms intact whatever the weapon is.
	/// </summary>
	public void AddWeapon(string weaponString)
	{
		if (weaponString != null && leftArmInTact && rightArmInTact)
		{
			EntityManager.CreateWeapon(weaponString, PrideTor.Vector3Zero, PrideTor.QuaternionIdentity, PrideTor.Vector3Zero, 0uL, tnObject.uid, 0u, 0, false, false, false, true, false, false, false, 0f, 0, 0, 0, false, false, false, 0, 0);
		}
		else
		{
			if (weaponToPickUp)
			{
				weaponToPickUp.claimed = false;
			}
			weaponToPickUp = null;
			pickingUpWeapon = false;
		}
		weaponToPickUpWhenStartingCombat = null;
		mustPickUpStartingWeapon = false;
	}

	/// <summary>
	/// The host sends the pickup to the other players and then performs it locally. A client
	/// returns unless forceOnClient is set, which ClientPickUpWeapon uses to apply the host's
	/// packet. The isShield flag decides which slot and which hand transform are used.
	/// </summary>
	public void PickUpWeapon(Weapon weaponPickingUp, bool forceOnClient = false)
	{
		if (NetworkManager.IsMultiplayerAndHost)
		{
			if (weaponPickingUp.tnObject.uid == 0u)
			{
				Debug.LogWarning("Weapon uid is zero: " + weaponPickingUp);
			}
			// A uid of 0 is logged because ClientPickUpWeapon reads 0 as "drop weapon".
			CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyPickUpWeapon, BitConverter.GetBytes(weaponPickingUp.tnObject.uid));
		}
		else if (NetworkManager.IsMultiplayerAndNotHost && !forceOnClient)
		{
			return;
		}
		Transform holdTransform;
		if (!weaponPickingUp.isShield)
		{
			hasWeapon = true;
			weapon = weaponPickingUp;
			holdTransform = HandTransform;
		}
		else
		{
			hasShield = true;
			shield = (Shield)weaponPickingUp;
			holdTransform = OffHandTransform;
		}
		weaponPickingUp.PickUp(this, holdTransform, null, true, false);
		// Releases the previous pickup target before claiming the new weapon, so at most one
		// weapon stays claimed by this enemy.
		if (weaponToPickUp)
		{
			weaponToPickUp.claimed = false;
		}
		weaponToPickUp = null;
		weaponPickingUp.claimed = true;
		if (inCombat)
		{
			weaponPickingUp.SetHandHold(true, true, weaponPickingUp.isShield ? leftHanded : (!leftHanded));
		}
		else if (NetworkManager.IsMultiplayerAndNotHost)
		{
			weaponPickingUp.SetHandHold(clientDontUseNonCombatHold, true, weaponPickingUp.isShield ? leftHanded : (!leftHanded));
		}
		else
		{
			weaponPickingUp.SetHandHold((bool)nonCombatAnimaton && nonCombatAnimaton.dontUseNonCombatHold, true, weaponPickingUp.isShield ? leftHanded : (!leftHanded));
		}
		if (holdTransform)
		{
			weaponPickingUp.SetHandHoldPosition(holdTransform.position, holdTransform.forward, holdTransform.up);
		}
		if (!weaponPickingUp.isShield)
		{
			StartCoroutine(IgnoreCollisionWithWeapon());
			if (hasAnimator && thisAnimator)
			{
				thisAnimator.SetBool(AnimatorParamTwoHandedWeaponThin, weaponPickingUp.weaponHoldType == Weapon.WeaponHoldType.TwoHandedThin);
				thisAnimator.SetBool(AnimatorParamTwoHandedWeaponThick, weaponPickingUp.weaponHoldType == Weapon.WeaponHoldType.TwoHandedThick);
				thisAnimator.SetBool(AnimatorParamHasWeapon, true);
			}
		}
		else
		{
			StartCoroutine(IgnoreCollisionWithShield());
			// The shield combat controller is loaded even out of combat.
			ChangeAnimatorController(animatorControllerCombatShield, false);
			shieldPoseLayerWeight = 1f;
			if (!hasWeapon)
			{
				SetAnimatorLayerWeight(AnimationLayerShieldPose, shieldPoseLayerWeight * MaxAnimationLayerWeightShieldPose);
			}
			else
			{
				SetAnimatorLayerWeight(2, 0f);
			}
		}
		// SetSpeed is run again with the current speedMod after every pickup, whenever a
		// NavMeshAgent exists.
		if (navMeshAgent)
		{
			SetSpeed(speedMod);
		}
	}

	/// <summary>
	/// Decodes the 4-byte uid. 0 drops the weapon and uint.MaxValue drops the shield. A weapon not
	/// spawned yet is stored in weaponToAssign and hasWeaponToAssign, which the Weapon overload
	/// clears once it picks it up.
	/// </summary>
	public void ClientPickUpWeapon(byte[] data)
	{
		uint weaponId = BitConverter.ToUInt32(data, 0);
		if (weaponId == 0)
		{
			ClientDropWeapon();
		}
		else if (weaponId == uint.MaxValue)
		{
			ClientDropShield();
		}
		else
		{
			GameObject weaponObject = EntityManager.GetGameObjectFromTNetID(weaponId);
			if (weaponObject != null && weaponObject.GetComponent<Weapon>())
			{
				PickUpWeapon(weaponObject.GetComponent<Weapon>(), true);
			}
			else
			{
				hasWeaponToAssign = true;
				weaponToAssign = weaponId;
			}
		}
	}

	public void ClientPickUpWeapon(Weapon weapon)
	{
		if (weapon != null)
		{
			PickUpWeapon(weapon, true);
			hasWeaponToAssign = false;
			weaponToAssign = 0u;
		}
	}

	/// <summary>
	/// Waits one frame and then the next fixed update before pairing colliders. It snaps the weapon
	/// to the hand, ignores collisions between every enabled enemy collider and every enabled
	/// weapon collider, and snaps again one frame later.
	/// </summary>
	protected IEnumerator IgnoreCollisionWithWeapon()
	{
		yield return null;
		yield return new WaitForFixedUpdate();

		Transform handTransform = HandTransform;
		if (weapon)
		{
			if (weapon && handTransform)
			{
				weapon.SetHandHoldPosition(handTransform.position, handTransform.forward, handTransform.up);
			}

			int weaponColliderCount = weapon.childColliders.Length;
			int colliderCount = childColliders.Length;
			for (int i = 0; i < colliderCount; i++)
			{
				Collider collider = childColliders[i];
				// Enemy colliders on objects with a VoxelElement are skipped, so those parts still
				// collide with the weapon.
				if (collider != null && collider.gameObject != null && (collider.enabled && !VoxelElement.DoesGameObjectHaveVoxelElement(collider.gameObject)))
				{
					for (int j = 0; j < weaponColliderCount; j++)
					{
						Collider otherCollider = weapon.childColliders[j];

						if (collider.enabled && otherCollider.gameObject != null && otherCollider != null && otherCollider.enabled)
						{
							Physics.IgnoreCollision(collider, otherCollider, true);
						}
					}
				}
			}
		}

		yield return null;
		if (weapon && handTransform)
		{
			weapon.SetHandHoldPosition(handTransform.position, handTransform.forward, handTransform.up);
		}
	}

	/// <summary>
	/// Same sequence as IgnoreCollisionWithWeapon, using the shield and the off hand.
	/// </summary>
	protected IEnumerator IgnoreCollisionWithShield()
	{
		yield return null;
		yield return new WaitForFixedUpdate();

		Transform offHandTransform = OffHandTransform;
		if (shield)
		{
			if (shield && offHandTransform)
			{
				shield.SetHandHoldPosition(offHandTransform.position, offHandTransform.forward, offHandTransform.up);
			}

			int shieldColliderCount = shield.childColliders.Length;
			int colliderCount = childColliders.Length;
			for (int i = 0; i < colliderCount; i++)
			{
				Collider collider = childColliders[i];
				if (collider != null && collider.gameObject != null && (collider.enabled && !VoxelElement.DoesGameObjectHaveVoxelElement(collider.gameObject)))
				{
					for (int j = 0; j < shieldColliderCount; j++)
					{
						Collider otherCollider = shield.childColliders[j];

						if (collider.enabled && otherCollider.gameObject != null && otherCollider != null && otherCollider.enabled)
						{
							Physics.IgnoreCollision(collider, otherCollider, true);
						}
					}
				}
			}
		}

		yield return null;
		if (shield && offHandTransform)
		{
			shield.SetHandHoldPosition(offHandTransform.position, offHandTransform.forward, offHandTransform.up);
		}
	}

	/// <summary>
	/// A positive damage value clears waitingForAttackDamage; zero or a negative value changes
	/// nothing.
	/// </summary>
	[SkipRename]
	public virtual void DoAttackDamage(float damage)
	{
		if (damage > 0f)
		{
			waitingForAttackDamage = false;
		}
	}

	/// <summary>
	/// Plays the swing woosh while attacking, or always on a client, but not when knocked down,
	/// dead, or given a sound value of 0 or less. The held weapon is used if it is attacking;
	/// otherwise the left-hand punch weapon is tried.
	/// </summary>
	[SkipRename]
	public virtual void DoWooshSound(float sound)
	{
		if ((isAttacking || NetworkManager.IsMultiplayerAndNotHost) && !IsKnockedDown && !isDead && sound > 0f)
		{
			if (hasWeapon && weapon != null && (weapon.isAttacking || NetworkManager.IsMultiplayerAndNotHost))
			{
				weapon.StartAttackingEnemy();
				weapon.PlayWooshSound(WeaponSoundData.SwingType.Swing);
			}
			else if (leftHandPunchWeapon.isAttacking || NetworkManager.IsMultiplayerAndNotHost)
			{
				leftHandPunchWeapon.StartAttackingEnemy();
				leftHandPunchWeapon.PlayWooshSound(WeaponSoundData.SwingType.Swing);
			}
		}
	}
}
