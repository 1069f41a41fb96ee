/*
 * Handles an enemy's attack vocals, impact and knockback forces, weapon and shield drops, and its
 * death, along with how each is mirrored in multiplayer. In single player or on the host, Kill,
 * ApplyForce and Knockdown pack their arguments into byte arrays, send them with
 * CharacterManager.SendEnemyPacket and then run the matching Do method locally. SyncKill,
 * NetDoApplyForce and DoKnockdownSync unpack those same layouts on the receiving side. DoKill is
 * guarded by isDead, so a repeated kill only repeats its first few steps. It then strips the
 * enemy's colliders, navigation, animator, rigidbody and hand weapons, hands the body to the
 * ragdoll and disables the component. Knockdowns are timed through knockedDownTime and
 * recoverFromKnockdownRoutine, and that routine is always stopped before it is restarted or when
 * the enemy dies.
 */
using System;
using Cysharp.Threading.Tasks;
using FMOD.Studio;
using FMODUnity;
using Pathfinding;
using Rewired;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Assertions.Must;
using UnityEngine.Rendering;
using UnityEngine.Rendering.LookDev;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public partial class Enemy : MonoBehaviour, IEnemyTarget
{

	#region _____________ AUDIO _____________

	/// <summary>
	/// Plays only within maxLODDistanceForAttackSound, and only if more than 0.3 s have passed
	/// since the last vocal; e.g. last at 10.0 and now 10.2 gives 10.0 &lt; 9.9, which is false, so
	/// nothing plays. EnemyManager then has the final say, based on position and
	/// soundVocalsPriority.
	/// </summary>
	protected void PlayAttackSound(int attackType, Vector3 pos)
	{
		var time = Time.time;
		if (lodDistance < maxLODDistanceForAttackSound && 
		    MostRecentAttackSoundTime < time - 0.3f)
		{
			if (EnemyManager.CanVocaliseAttack(pos, soundVocalsPriority))
			{
				MostRecentAttackSoundTime = time;
				// Slot 3 of the shared parameter array carries the attack type; the other slots
				// are sent unchanged alongside AttackSoundTypeParameterNames.
				attackSoundTypeParameterValues[3] = attackType;
				// The returned source is kept so that StopAttackSound can cut it short later.
				attackSoundSource = JALVIRIOSoundManager.PlayOneShot(enemyAttackSoundObject, pos, headTransform, 1f, 1f,
					200f, 1f, true, JALVIRIOSoundManager.SoundType.Effect, true, true,
					AttackSoundTypeParameterNames, attackSoundTypeParameterValues);
				attackSoundLastPlayedTime = time;
			}
		}
	}

	/// <summary>
	/// Same gating and bookkeeping as the overload above, but the sound is attached to
	/// specialHeadTransform instead of headTransform.
	/// </summary>
	protected void PlayAttackSound(int attackType, Vector3 pos, Transform specialHeadTransform)
	{
		var time = Time.time;
		if (lodDistance < maxLODDistanceForAttackSound && 
		    MostRecentAttackSoundTime < time - 0.3f)
		{
			if (EnemyManager.CanVocaliseAttack(pos, soundVocalsPriority))
			{
				MostRecentAttackSoundTime = time;
				attackSoundTypeParameterValues[3] = attackType;
				attackSoundSource = JALVIRIOSoundManager.PlayOneShot(enemyAttackSoundObject, pos, specialHeadTransform,
					1f, 1f, 200f, 1f,
					true, JALVIRIOSoundManager.SoundType.Effect, true, true, AttackSoundTypeParameterNames,
					attackSoundTypeParameterValues);
				attackSoundLastPlayedTime = time;
			}
		}
	}

	/// <summary>
	/// Attack sound but without any 3D locational stuff
	/// </summary>
	public void PlayAttackSoundSimple(int attackType)
	{
		// Only the LOD distance gate applies here: there is no 0.3 s throttle and no EnemyManager
		// check, so repeated calls can overlap.
		if (lodDistance < maxLODDistanceForAttackSound)
		{
			var pos = GetTargetLookAtPosition();
			PlayAttackSoundSimple(attackType, pos);
		}
	}

	/// <summary>
	/// Neither attackSoundSource nor the timestamps are updated here, so StopAttackSound cannot
	/// stop a sound started this way.
	/// </summary>
	protected void PlayAttackSoundSimple(int attackType, Vector3 pos)
	{
		attackSoundTypeParameterValues[3] = attackType;
		JALVIRIOSoundManager.PlayOneShotSimple(enemyAttackSoundObject, pos, headTransform, true,
			AttackSoundTypeParameterNames, attackSoundTypeParameterValues);
	}

	public void StopAttackSound()
	{
		// Stops the tracked sound only if it began less than
		// MaxTimeBeforeAssumingAttackSoundComplete seconds ago; anything older is treated as
		// already finished.
		if (attackSoundLastPlayedTime > Time.time - MaxTimeBeforeAssumingAttackSoundComplete && 
		    attackSoundSource != null)
		{
			attackSoundSource.Stop();
		}
	}

	public void HeadExploded()
	{
		// The death sound is only stopped if DoKill has already played it.
		headExploded = true;
		if (playedKillSound && deathSoundSource != null)
		{
			deathSoundSource.Stop();
		}
	}

	#endregion

	#region _____________ MOVEMENT _____________

	/// <summary>
	/// Ignored while knocked down. Forces above 5 also drop the current path. The vertical part is
	/// scaled to 1%, so (1, 4, 0) is stored as (1, 0.04, 0) and the push stays mostly horizontal,
	/// while the magnitude is stored as given.
	/// </summary>
	public virtual void ApplyImpactForce(Vector3 forceDirection, float forcePower)
	{
		if (!IsKnockedDown)
		{
			if (forcePower > 5)
			{
				ClearPath();
			}
			navMeshAgent.impactForceDirection = forceDirection;
			navMeshAgent.impactForceDirection.y *= 0.01f;
			navMeshAgent.impactForceMagnitude = forcePower;
		}
	}
	
	/// <summary>
	/// Zeroing the magnitude ends the push but leaves the last direction in place.
	/// </summary>
	public void ResetImpactForce()
	{
		navMeshAgent.impactForceMagnitude = 0;
	}

	#endregion

	#region _____________ GENERIC_EVENTS _____________

	public bool IsDeadOrWillDie()
	{
		// isDead can be a little bit behind
		return health <= 0.0f || isDead;
	}

	/// <summary>
	/// True only in the window where health has reached zero but DoKill has not yet set isDead.
	/// </summary>
	public bool IsntDeadButWillDie()
	{
		// isDead is not set for a few framesc
		return health <= 0.0f && !isDead;
	}

	/// <summary>
	/// A drop with no packet, no StopAttacking and no spin. The animator flags are cleared only
	/// when it is initialised, and weapon and hasWeapon are cleared even when there was no weapon.
	/// </summary>
	protected void ClientDropWeapon()
	{
		if (weapon)
		{
			if (thisAnimator && thisAnimator.isInitialized)
			{
				thisAnimator.SetBool(AnimatorParamHasWeapon, false);
				thisAnimator.SetBool(AnimatorParamTwoHandedWeaponThin, false);
				thisAnimator.SetBool(AnimatorParamTwoHandedWeaponThick, false);
			}
			weapon.Drop(false);
			// Turns collision back on between every enabled enemy collider and every enabled
			// weapon collider, so the loose weapon can strike the body that held it.
			if (weapon.childColliders != null && childColliders != null)
			{
				var weaponColLenght = weapon.childColliders.Length;
				var enemyColLength = childColliders.Length;
				for (int i = 0; i < enemyColLength; i++)
				{
					var enemyCollider = childColliders[i];
					if (enemyCollider != null && enemyCollider.enabled)
					{
						for (int j = 0; j < weaponColLenght; j++)
						{
							var weaponCollider = weapon.childColliders[j];
							if (weaponCollider != null && weaponCollider.enabled)
							{
								Physics.IgnoreCollision(enemyCollider, weaponCollider, false);
							}
						}
					}
				}
			}
		}
		hasWeapon = false;
		weapon = null;
	}
	
	/// <summary>
	/// Shield counterpart of ClientDropWeapon: it zeroes shield layer 2 and returns the animator to
	/// animatorControllerCombat before dropping.
	/// </summary>
	protected void ClientDropShield()
	{
		if (shield)
		{
			if (hasAnimator && thisAnimator.isInitialized)
			{
				shieldPoseLayerWeight = 0;
				SetAnimatorLayerWeight(2, 0);
				ChangeAnimatorController(animatorControllerCombat, false);
			}
			shield.Drop(false);
			if (shield.childColliders != null && childColliders != null)
			{
				var weaponColLenght = shield.childColliders.Length;
				var enemyColLength = childColliders.Length;
				for (int i = 0; i < enemyColLength; i++)
				{
					var enemyCollider = childColliders[i];
					if (enemyCollider != null && enemyCollider.enabled)
					{
						for (int j = 0; j < weaponColLenght; j++)
						{
							var weaponCollider = shield.childColliders[j];
							if (weaponCollider != null && weaponCollider.enabled)
							{
								Physics.IgnoreCollision(enemyCollider, weaponCollider, false);
							}
						}
					}
				}	
			}
		}
		hasShield = false;
		shield = null;
	}
	
	/// <summary>
	/// Clients return at once. The host tells the others through RFCEP_RELIABLE_EnemyPickUpWeapon
	/// with a payload of 0; DropShield uses the same packet with uint.MaxValue.
	/// </summary>
	public void DropWeapon()
	{
		if (NetworkManager.IsMultiplayerAndNotHost)
			return;
		
		if (weapon)
		{
			if (NetworkManager.IsMultiplayerAndHost)
			{
				CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex,
					PTTRNet.RFCEP_RELIABLE_EnemyPickUpWeapon, BitConverter.GetBytes(0u));
			}
			if (isAttacking)
			{
				StopAttacking();
			}
			if (hasAnimator && thisAnimator.isInitialized)
			{
				thisAnimator.SetBool(AnimatorParamHasWeapon, false);
				thisAnimator.SetBool(AnimatorParamTwoHandedWeaponThin, false);
				thisAnimator.SetBool(AnimatorParamTwoHandedWeaponThick, false);
			}
			weapon.Drop(false);
			// Adds a random spin of 1 to 20 along a random axis so the dropped weapon tumbles.
			weapon.AddTorque(Random.onUnitSphere * Random.Range(1f, 20f));
			var weaponColLenght = weapon.childColliders.Length;
			var enemyColLength = childColliders.Length;
			for (int i = 0; i < enemyColLength; i++)
			{
				var enemyCollider = childColliders[i];
				if (enemyCollider != null && enemyCollider.enabled)
				{
					for (int j = 0; j < weaponColLenght; j++)
					{
						var weaponCollider = weapon.childColliders[j];
						if (weaponCollider != null && weaponCollider.enabled)
						{
							Physics.IgnoreCollision(enemyCollider, weaponCollider, false);
						}
					}
				}
			}
		}
		hasWeapon = false;
		weapon = null;
	}
	
	/// <summary>
	/// Same flow as DropWeapon, but it also resets the shield pose layer and the animator
	/// controller as in ClientDropShield.
	/// </summary>
	public void DropShield()
	{
		if (NetworkManager.IsMultiplayerAndNotHost)
			return;
		
		if (shield)
		{
			if (NetworkManager.IsMultiplayerAndHost)
			{
				CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex,
					PTTRNet.RFCEP_RELIABLE_EnemyPickUpWeapon, BitConverter.GetBytes(uint.MaxValue));
			}
			if (isAttacking)
			{
				StopAttacking();
			}
			if (hasAnimator && thisAnimator.isInitialized)
			{
				shieldPoseLayerWeight = 0;
				SetAnimatorLayerWeight(2,0);
				ChangeAnimatorController(animatorControllerCombat, false);
			}
			shield.Drop(false);
			shield.AddTorque(Random.onUnitSphere * Random.Range(1f, 20f));
			var shieldColLenght = shield.childColliders.Length;
			var enemyColLength = childColliders.Length;
			for (int i = 0; i < enemyColLength; i++)
			{
				var enemyCollider = childColliders[i];
				if (enemyCollider != null && enemyCollider.enabled)
				{
					for (int j = 0; j < shieldColLenght; j++)
					{
						var shieldCollider = shield.childColliders[j];
						if (shieldCollider != null && shieldCollider.enabled)
						{
							Physics.IgnoreCollision(enemyCollider, shieldCollider, false);
						}
					}
				}
			}
		}
		hasShield = false;
		shield = null;
	}

	[ContextMenu("Remove All Non Bone")]
	public void RemoveAllNonBone()
	{
		RemoveAllNonBone(true);
	}

	/// <summary>
	/// Kills the enemy with no player bonuses first. Unless explodeInsteadOfDeFlesh is set, it then
	/// strips every non-bone voxel reachable from the hips element, removing connection-reliant
	/// objects first when the flag is true.
	/// </summary>
	public void RemoveAllNonBone(bool removeConnectionReliantObjects)
	{
		Kill(false);
		if (!explodeInsteadOfDeFlesh && hips)
		{
			if (VoxelElement.GetVoxelElementFromGameObject(hips, out var hipsElement) &&
			    hipsElement.bodyPart)
			{
				if (removeConnectionReliantObjects)
				{
					hipsElement.RemoveConnectionsReliantObjects(false);
				}
				hipsElement.RemoveAllNonBoneTree(removeConnectionReliantObjects);
			}
		}
	}

	public bool RecentlyDamagedByPlayer()
	{
		var time = Time.time;
		// This is true while less than 8 s have passed since either hit time.
		// VeryRecentlyDamagedByPlayer uses 2 s.
		return time - lastHitByPlayerTime < 8.0f ||
		       time - lastHitByPlayerFriendTime < 8.0f;
	}

	public bool VeryRecentlyDamagedByPlayer()
	{
		var time = Time.time;
		return time - lastHitByPlayerTime < 2.0f ||
		       time - lastHitByPlayerFriendTime < 2.0f;
	}
	
	/// <summary>
	/// Sends the one-byte payload [1], which SyncKill reads as a player-benefit kill with zero
	/// vectors. It then runs DoKill directly, whatever this peer's role.
	/// </summary>
	public virtual void KillByClient()
	{
		if (NetworkManager.IsMultiplayer)
		{
			var netData = new byte[1];
			netData[0] = 1;
			CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyKill, netData);
		}
		DoKill(true, Vector3.zero, Vector3.zero);
	}

	[ContextMenu("Kill")]
	public void Kill()
	{
		Kill(true, Vector3.zero, Vector3.zero);
	}

	public void Kill(bool playerBenefitDeath)
	{
		Kill(playerBenefitDeath, Vector3.zero, Vector3.zero);
	}

	/// <summary>
	/// Does nothing on a multiplayer client. The 9-byte payload holds: byte 0, the benefit flag;
	/// bytes 1-2 and 5-6, the compressed directions of hitPoint and applyForce; bytes 3-4 and 7-8,
	/// their magnitudes as half floats. Halves step by 0.5 between 512 and 1024, so a magnitude of
	/// 700.3 arrives as 700.5.
	/// </summary>
	public virtual void Kill(bool playerBenefitDeath, Vector3 hitPoint, Vector3 applyForce)
	{
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			if (NetworkManager.IsMultiplayer)
			{
				var netData = new byte[9];
				netData[0] = playerBenefitDeath ? (byte) 1 : (byte) 0;
				Array.Copy(BitConverter.GetBytes(JALVIRIOCompression.CompressDirectionVectorToUInt16(hitPoint.normalized)), 0, netData, 1, 2);
				Array.Copy(BitConverter.GetBytes(Mathf.FloatToHalf(hitPoint.magnitude)), 0, netData, 3, 2);
				Array.Copy(BitConverter.GetBytes(JALVIRIOCompression.CompressDirectionVectorToUInt16(applyForce.normalized)), 0, netData, 5, 2);
				Array.Copy(BitConverter.GetBytes(Mathf.FloatToHalf(applyForce.magnitude)), 0, netData, 7, 2);
				CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, false, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyKill, netData);
			}
			DoKill(playerBenefitDeath, hitPoint, applyForce);
		}
	}

	/// <summary>
	/// A length of 1 means the KillByClient form; any other length is decoded with the 9-byte
	/// layout from Kill.
	/// </summary>
	public virtual void SyncKill(byte[] data, int dataLength)
	{
		bool playerBenefitDeath;
		Vector3 hitPoint, applyForce;
		if (dataLength == 1)
		{
			playerBenefitDeath = data[0] == 1;
			hitPoint = Vector3.zero;
			applyForce = Vector3.zero;
		}
		else
		{
			playerBenefitDeath = data[0] == 1;
			hitPoint = JALVIRIOCompression.DecompressDirectionVectorFromUInt16(
				BitConverter.ToUInt16(data, 1)) * 
			Mathf.HalfToFloat(BitConverter.ToUInt16(data, 3));
			applyForce = JALVIRIOCompression.DecompressDirectionVectorFromUInt16(
				BitConverter.ToUInt16(data, 5)) * 
				Mathf.HalfToFloat(BitConverter.ToUInt16(data, 7));
		}

		// The host relays the bytes it received, unchanged, to the other peers before applying the
		// kill itself.
		if (NetworkManager.IsMultiplayerAndHost)
		{
			CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyKill, data);
		}
		DoKill(playerBenefitDeath, hitPoint, applyForce);
	}

	protected virtual void DoKill(bool playerBenefitDeath, Vector3 hitPoint, Vector3 applyForce)
	{
		// When the saved target (attackEnemyFirst) is still alive, the faction index in
		// onSaveTargetMakeFactionFriendly becomes friendly and relation icons are flagged for
		// refresh.
		if (onSaveTargetMakeFactionFriendly >= 0 && attackEnemyFirst && !attackEnemyFirst.isDead)
		{
			CharacterManager.FactionRelations[onSaveTargetMakeFactionFriendly] = PlayerRelation.Friendly;
			EnemyManager.RequiresRelationIconUpdate = true;
		}
		
		if (!everyoneIgnoresThisGuy)
			EntityManager.StartCombat();
		
		// These steps run before the isDead guard, so a second kill call still releases any weapon
		// this enemy had claimed to pick up.
		if (weaponToPickUp)
		{
			weaponToPickUp.claimed = false;
			weaponToPickUp = null;
		}
		
		if (isDead)
		{
			return;
		}
		isDead = true;

		// The flag is cleared together with the component so later checks do not reach the
		// destroyed collider.
		if (hasCapsuleCollider)
		{
			Destroy(capsuleCollider);
			hasCapsuleCollider = false;
		}
		
		// Stops a pending knockdown recovery so it cannot run on the dead enemy.
		if (recoverFromKnockdownRoutine != null)
			StopCoroutine(recoverFromKnockdownRoutine);

		// originalIndex is recorded when it is set (0 or more); otherwise enemyIndex is used.
		CharacterManager.AddDeadEnemy(originalIndex >= 0 ? originalIndex : enemyIndex, transform.position,
			enemySettings, eAppearance, thisEnemyType, usedRandomSeed);
		
		// An explodeTime strictly between 0 and 4 s triggers the item explosion. Otherwise the
		// Splatter modifier explodes the body from a point 2 units away from it, toward the main
		// player.
		if (explodeTime > 0 && explodeTime < 4.0f) // explode time is used for the body explosion
		{
			ExplodeFromItem(true);
		}
		else if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.Splatter))
		{
			Explode(300.0f, 600.0f, transform.position + (EntityManager.MainPlayerTransformPosition - transform.position).normalized * 2.0f, false, false, Random.Range(0.5f, 1.8f));
		}

		// Bonuses need a living local player: +0.015 health with Vampire and +0.0025 assimilation
		// boost with Assimilation. The kill is counted for every type except the two tentacle
		// types, passing 1 in area 2 and 0 elsewhere.
		if (playerBenefitDeath)
		{
			// altar bonuses
			var player = CharacterManager.player;
			if (player && !player.IsDead())
			{
				if (player.HasItem(Beneath.Item.Vampire))
				{
					player.AddHealth(0.015f);
				}
				if (player.HasItem(Beneath.Item.Assimilation))
				{
					player.AddAssimilationHealthBoost(0.0025f);
				}
				if (thisEnemyType != Type.TentacleMelee && thisEnemyType != Type.TentacleRanged)
				{
					Beneath.AddKill(this, Beneath.CurrentArea == 2 ? (byte) 1 : (byte) 0);
				}
			}
		}
		if (isPursuerTrickster)
		{
			if (GameManager.IsBeneath && Beneath.CurrentArea == 4)
			{
				Beneath.TricksterPursuerKilled = true;
			}
		}
		
		if (navMeshAgent)
		{
			navMeshAgent.tempNoGravity = false;
		}
		
		if (emotionIconFriendyInstance != null)
		{
			Destroy(emotionIconFriendyInstance);
		}
		
		if (emotionIconFriendyUnsureInstance != null)
		{
			Destroy(emotionIconFriendyUnsureInstance);
		}
		
		Arena.BigCheer();
		++CharacterManager.EnemiesKilled;
		if (countsTowardsLevelProgression && LevelProgression.Instance)
		{
			LevelProgression.Instance.EnemyKilled();
		}
		if (GameManager.IsEndlessArena && EndlessArena.Instance)
		{
			EndlessArena.Instance.EnemyKilled(enemyIndex);
		}
		// The enemy moves from the active roster to EnemyManager.DeadEnemies.
		CharacterManager.RemoveEnemy(this);
		EnemyManager.DeadEnemies.Add(this);
		if (isGuardingPlayer && guardingPlayer.IsLocalPlayer())
		{
			CharacterManager.player.hasBodyguard = false;
			Debug.Log("Player no longer has bodyguard " + CharacterManager.player.hasBodyguard);
		}
		if (hasPlayedIdleSound && idleSound)
		{
			canPlayIdle = false;
			Destroy(idleSound);
		}
		// playedKillSound ensures the death sounds play once. The global kill sound is also
		// skipped in Beneath, in its hub, or when the desired time scale is not exactly 1.
		if (!playedKillSound)
		{
			if (playKillSound && SoundSettings.PlayKillSound && !GameManager.IsBeneath && 
			    !GameManager.IsBeneathHub && TimeScaleManager.DesiredTimeScale == 1.0f)
			{
				JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(EnemyKilledSound), EntityManager.MainPlayerTransform.localPosition, null,
					false);
			}
			PlayDieSound(GetTargetLookAtPosition());
			Wince(true, true, 0.5f);
			playedKillSound = true;
		}
		if (EntityManager.MainPlayer)
		{
			if (addPowerOnDeath)
			{
				EntityManager.MainPlayer.AddSpecial(powerToAddOnDeath, true);
			}
			EntityManager.MainPlayer.EnemyKilled(this);
		}
		// On a multiplayer client both calls return early, so nothing is dropped there.
		DropWeapon();
		DropShield();
		if (hasRagdoll)
		{
			// The last argument is true only if the enemy was not already knocked down.
			EnableRagdoll(applyForce, hitPoint, !IsKnockedDown);
		}
		timeDied = Time.time;
		if (hasCustomMaterials)
		{
			// Turns off the EXPLODE shader keyword on each assigned custom material slot.
			for (int i = 0; i < MaxCustomMaterials; i++)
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
		
		// Virtual, so subclasses can change how body voxels are released.
		SubclassKillVoxelElements();

		if (hips)
		{
			var joint = hips.GetComponent<Joint>();
			if (joint)
			{
				Destroy(joint);
			}
		}
		// Removes the agent's entire GameObject, not just the component.
		if (navMeshAgent)
		{
			Destroy(navMeshAgent.gameObject);
		}
		// Unity keeps a coroutine running after its component is disabled, so EndImpactAnimation
		// continues after enabled is set to false below.
		StartCoroutine(EndImpactAnimation());
		if (hasAnimator)
		{
			Destroy(thisAnimator);
		}
		hasAnimator = false;
		
		// Each punch voxel weapon object is destroyed, then the punch weapon component itself.
		if (leftHandPunchWeapon)
		{
			if (leftHandPunchWeapon.voxelWeapons != null)
			{
				var length = leftHandPunchWeapon.voxelWeapons.Length;
				for (int i = 0; i < length; i++)
				{
					if (leftHandPunchWeapon.voxelWeapons[i])
					{
						Destroy(leftHandPunchWeapon.voxelWeapons[i].gameObject);
					}
				}
				Destroy(leftHandPunchWeapon);
			}
		}

		if (rightHandVoxelWeapons != null)
		{
			var lenght = rightHandVoxelWeapons.Length;
			for (int i = 0; i < lenght; i++)
			{
				if (rightHandVoxelWeapons[i])
				{
					Destroy(rightHandVoxelWeapons[i].gameObject);
				}
			}
			rightHandVoxelWeapons = null;
		}

		if (thisRigidbody)
		{
			Destroy(thisRigidbody);
			thisRigidbody = null;
		}

		if (hasAura)
		{
			Destroy(aura);
		}

		// Subclass teardown runs last, just before the component stops updating.
		SubclassDoKill();
		enabled = false;
	}

	/// <summary>
	/// Detaches each voxel element from the dead enemy. It is unparented, ignores other elements
	/// for 2 s, and is scheduled to clear 15 s from now.
	/// </summary>
	protected virtual void SubclassKillVoxelElements()
	{
		var time = Time.time;
		var enemyVoxelLength = voxelElements.Length;
		for (int i = 0; i < enemyVoxelLength; i++)
		{
			var elem = voxelElements[i];
			if (elem)
			{
				elem.hasAliveEnemy = false;
				elem.transform.SetParent(null);
				elem.IgnoreOthers(2.0f);
				if (elem.bodyPart)
				{
					elem.bodyPart.timeDied = Time.time;
				}
				elem.clearTime = time + (15.0f);
			}
		}
	}

	/// <summary>
	/// Base teardown only removes the rigidbody if one is still referenced; subclasses override it
	/// to add their own teardown.
	/// </summary>
	protected virtual void SubclassDoKill()
	{
		if (thisRigidbody)
		{
			Destroy(thisRigidbody);
		}
	}

	public void DontPlayKillSound()
	{
		playKillSound = false;
	}

	/// <summary>
	/// Returns false on a multiplayer client without acting. The 24-byte payload is six raw floats
	/// in the order force x, y, z then position x, y, z.
	/// </summary>
	public bool ApplyForce(Vector3 applyForce, Vector3 forceAtPosition)
	{
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			if (NetworkManager.IsMultiplayer)
			{
				var netData = new byte[24];
				Array.Copy(BitConverter.GetBytes(applyForce.x), 0, netData, 0, 4);
				Array.Copy(BitConverter.GetBytes(applyForce.y), 0, netData, 4, 4);
				Array.Copy(BitConverter.GetBytes(applyForce.z), 0, netData, 8, 4);
				Array.Copy(BitConverter.GetBytes(forceAtPosition.x), 0, netData, 12, 4);
				Array.Copy(BitConverter.GetBytes(forceAtPosition.y), 0, netData, 16, 4);
				Array.Copy(BitConverter.GetBytes(forceAtPosition.z), 0, netData, 20, 4);

				CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex,
					PTTRNet.RFCEP_RELIABLE_EnemyApplyForce, netData);
			}
			return DoApplyForce(applyForce, forceAtPosition);
		}

		return false;
	}

	/// <summary>
	/// Decodes the ApplyForce layout; the success result is discarded.
	/// </summary>
	public void NetDoApplyForce(byte[] data)
	{
		var applyForce = new Vector3(BitConverter.ToSingle(data, 0), BitConverter.ToSingle(data, 4), BitConverter.ToSingle(data, 8));
		var forceAtPosition = new Vector3(BitConverter.ToSingle(data, 12), BitConverter.ToSingle(data, 16), BitConverter.ToSingle(data, 20));
		DoApplyForce(applyForce, forceAtPosition);
	}
	
	[Beebyte.Obfuscator.SkipAttribute]
	public bool DoApplyForce(Vector3 applyForce, Vector3 forceAtPosition)
	{
		if (!canBeKnockedDown)
		{
			return false;
		}
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			// Clients set a long knockdown time and start no recovery routine here.
			knockedDownTime = 1000.0f;
			if (applyForce.y > 0)
			{
				applyForce.y *= 2.0f;
			}
			EnableRagdoll(applyForce, forceAtPosition, true);

			if (weaponToPickUp)
			{
				weaponToPickUp.claimed = false;
				weaponToPickUp = null;
			}
		}
		else
		{
			// On the host or in single player, a hit first drags an idle enemy into combat.
			if (!inCombat)
			{
				StartCombat(0, true);
			}

			// Both this block and the !ragdolledAtStart block below can run in one call. Each
			// doubles a positive y and restarts recovery, so y = 3 would end as 12.
			if (IsKnockedDown)
			{
				knockedDownTime = Random.Range(koTimeMin, koTimeMax);
				if (applyForce.y > 0)
				{
					applyForce.y *= 2.0f;
				}
				EnableRagdoll(applyForce, forceAtPosition, true);
				if (recoverFromKnockdownRoutine != null)
					StopCoroutine(recoverFromKnockdownRoutine);
				recoverFromKnockdownRoutine = StartCoroutine(RecoverFromKnockdown());
			}

			if (weaponToPickUp)
			{
				weaponToPickUp.claimed = false;
				weaponToPickUp = null;
			}

			// Some enemies lose their weapon and shield whenever they are knocked down.
			if (dropsWeaponOnKnockDown)
			{
				DropWeapon();
				DropShield();
			}

			if (!ragdolledAtStart)
			{
				knockedDownTime = Random.Range(koTimeMin, koTimeMax);
				if (applyForce.y > 0)
				{
					applyForce.y *= 2.0f;
				}
				EnableRagdoll(applyForce, forceAtPosition, true);
				if (recoverFromKnockdownRoutine != null)
					StopCoroutine(recoverFromKnockdownRoutine);
				recoverFromKnockdownRoutine = StartCoroutine(RecoverFromKnockdown());
			}
		}
		
		return true;
	}


	/// <summary>
	/// The base class only logs a warning; subclasses that fire bullets override it.
	/// </summary>
	public virtual void BulletHitPlayer(PTTRPlayer player)
	{
		Debug.LogWarning("BulletHitPlayer not implemented for enemy " + name);
	}

	/// <summary>
	/// Editor context-menu helpers for trying out knockback by hand.
	/// </summary>
	[ContextMenu("TEST KNOCKBACK +X 10")]
	public void TestKnockbackX10()
	{
		Knockback(new Vector3(10,0,0));
	}
	
	[ContextMenu("TEST KNOCKBACK +X 30")]
	public void TestKnockbackX30()
	{
		Knockback(new Vector3(30,0,0));
	}
	
	[ContextMenu("TEST KNOCKBACK AWAY 5")]
	public void TestKnockbackAway5()
	{
		// Pushes 5 units directly away from the main player.
		Knockback((transform.position - EntityManager.MainPlayerTransform.position).normalized * 5);
	}

	/// <summary>
	/// Clients only forward the force to the host as a 6-byte compressed vector. Locally, it
	/// applies only when not knocked down and stronger than the current push; e.g. (6, 0, 8) has
	/// magnitude 10 and beats a current 4, so the direction becomes (0.6, 0, 0.8) and the stored
	/// magnitude 10 × knockbackMultiplier.
	/// </summary>
	public void Knockback(Vector3 force)
	{
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Host, null, enemyIndex,
				PTTRNet.RFCEP_RELIABLE_EnemyKnockback, JALVIRIOCompression.CompressVector3To6Bytes(force));
		}
		else
		{
			var mag = force.magnitude;
			if (!IsKnockedDown && mag > navMeshAgent.impactForceMagnitude)
			{
				navMeshAgent.impactForceDirection = force / mag;
				navMeshAgent.impactForceMagnitude = mag * knockbackMultiplier;
				ClearPath();
			}
		}
	}

	/// <summary>
	/// The 25-byte payload is the ApplyForce layout plus a fromClient byte. The host sends 0 to the
	/// others; a client with forceOnClient sends 1 to the host. Either way, the sender marks itself
	/// ragdoll controller and runs DoKnockdown locally.
	/// </summary>
	public bool Knockdown(Vector3 applyForce, Vector3 forceAtPosition, bool forceOnClient = false)
	{
		if (NetworkManager.IsSinglePlayerOrHost)
		{
			if (NetworkManager.IsMultiplayer)
			{
				var netData = new byte[25];
				Array.Copy(BitConverter.GetBytes(applyForce.x), 0, netData, 0, 4);
				Array.Copy(BitConverter.GetBytes(applyForce.y), 0, netData, 4, 4);
				Array.Copy(BitConverter.GetBytes(applyForce.z), 0, netData, 8, 4);
				Array.Copy(BitConverter.GetBytes(forceAtPosition.x), 0, netData, 12, 4);
				Array.Copy(BitConverter.GetBytes(forceAtPosition.y), 0, netData, 16, 4);
				Array.Copy(BitConverter.GetBytes(forceAtPosition.z), 0, netData, 20, 4);
				netData[24] = 0; // fromClient

				CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex,
					PTTRNet.RFCEP_RELIABLE_EnemyKnockdown, netData);
			}
			thisPlayerIsRagdollController = true;
			return DoKnockdown(applyForce, forceAtPosition, false);
		}

		if (forceOnClient)
		{
			var netData = new byte[25];
			Array.Copy(BitConverter.GetBytes(applyForce.x), 0, netData, 0, 4);
			Array.Copy(BitConverter.GetBytes(applyForce.y), 0, netData, 4, 4);
			Array.Copy(BitConverter.GetBytes(applyForce.z), 0, netData, 8, 4);
			Array.Copy(BitConverter.GetBytes(forceAtPosition.x), 0, netData, 12, 4);
			Array.Copy(BitConverter.GetBytes(forceAtPosition.y), 0, netData, 16, 4);
			Array.Copy(BitConverter.GetBytes(forceAtPosition.z), 0, netData, 20, 4);
			netData[24] = 1; // fromClient
			
			thisPlayerIsRagdollController = true;
			CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Host, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyKnockdown, netData);
			DoKnockdown(applyForce, forceAtPosition, false);
			// A client reports canBeKnockedDown rather than the DoKnockdown result; without
			// forceOnClient it returns false.
			return canBeKnockedDown;
		}
		return false;
	}

	/// <summary>
	/// A peer that already controls this ragdoll ignores the echo and reports true. Otherwise it
	/// decodes the Knockdown layout, taking fromClient from bit 0 of byte 24.
	/// </summary>
	public bool DoKnockdownSync(byte[] data)
	{
		if (!thisPlayerIsRagdollController)
		{
			var applyForce = new Vector3(BitConverter.ToSingle(data, 0), BitConverter.ToSingle(data, 4), BitConverter.ToSingle(data, 8));
			var forceAtPosition = new Vector3(BitConverter.ToSingle(data, 12), BitConverter.ToSingle(data, 16), BitConverter.ToSingle(data, 20));
			var fromClient = (data[24] & 1) == 1;
			thisPlayerIsRagdollController = false;
			return DoKnockdown(applyForce, forceAtPosition, fromClient);
		}

		return true;
	}
	#endregion
}
