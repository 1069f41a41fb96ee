/*
 * Handles an enemy's item-triggered explosion, its temporary explode-effect materials, animator
 * controller switching, host-to-client state sync, distance-based culling, fire, poison and stun
 * ticking, and weapon setup. GetCustomMaterial clones materials into two parallel arrays, and
 * ExplodeFromItem uses GetOriginalMaterialFromCustom to restore the originals before destroying
 * the clones. The host packs state into small byte packets and sends them only when values change;
 * clients decode them in the ClientReceive methods and apply the changes through the same local
 * methods the host uses. Gold and energy flow both ways: clients send deltas to the host, which
 * adds them up and rebroadcasts the totals.
 */
using System;
using UnityEngine;
using Beebyte.Obfuscator;
using Pathfinding.RVO;
using Pathfinding;
using FMODUnity;
using Valve.VR;
using FMOD.Studio;
using FMOD;

public partial class Enemy : MonoBehaviour, IEnemyTarget
{
	/// <summary>
	/// Runs at most once per enemy because of the flag below. The host broadcasts the explosion
	/// first so clients run the same path. Fire and poison are stopped and the original materials
	/// are restored before the clones are destroyed, so no renderer is left pointing at a destroyed
	/// material. Only then does the enemy die and explode.
	/// </summary>
	public virtual void ExplodeFromItem(bool alreadyDead = false)
	{
		if (hasExplodedFromItem)
		{
			return;
		}
		hasExplodedFromItem = true;
		explodeTime = -1f;
		if (NetworkManager.IsMultiplayerAndHost)
		{
			CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_ExplodeFromItem, CharacterManager.EmptyByteArray);
		}
		if (onFire)
		{
			StopFire();
		}
		if (poisoned)
		{
			StopPoison();
		}
		if (hasCustomMaterials)
		{
			if (vemc)
			{
				// GetOriginalMaterialFromCustom returns null when vemc's material is not one of
				// the clones, and the material is then left alone. The component is destroyed
				// either way.
				Material material = GetOriginalMaterialFromCustom(vemc.material);
				if (material)
				{
					vemc.SetMaterial(material);
				}
				Destroy(vemc);
				vemc = null;
			}
			int voxelElementCount = voxelElements.Length;
			for (int i = 0; i < voxelElementCount; i++)
			{
				VoxelElement voxelElement = voxelElements[i];
				if (voxelElement)
				{
					Renderer voxelRenderer = voxelElement.GetComponent<Renderer>();
					Material origMat;
					// Renderers whose shared material is not a clone get null from the lookup and
					// keep their current material.
					if (voxelRenderer && (origMat = GetOriginalMaterialFromCustom(voxelRenderer.sharedMaterial)))
					{
						voxelRenderer.sharedMaterial = origMat;
					}
				}
			}
			if (isHuman)
			{
				// Every face slot is swapped back through the reverse lookup, because the head
				// renderers below are reassigned from these slots.
				headMaterialGroup.face = GetOriginalMaterialFromCustom(headMaterialGroup.face);
				headMaterialGroup.faceWince = GetOriginalMaterialFromCustom(headMaterialGroup.faceWince);
				headMaterialGroup.faceMad = GetOriginalMaterialFromCustom(headMaterialGroup.faceMad);
				headMaterialGroup.faceDead = GetOriginalMaterialFromCustom(headMaterialGroup.faceDead);
				headMaterialGroup.faceBlink = GetOriginalMaterialFromCustom(headMaterialGroup.faceBlink);
				headMaterialGroup.facePain = GetOriginalMaterialFromCustom(headMaterialGroup.facePain);
				int headRendererCount = headRenderers.Length;
				for (int j = 0; j < headRendererCount; j++)
				{
					Renderer renderer = headRenderers[j];
					if (renderer)
					{
						// The head renderers still hold clone materials, so each one is given the
						// restored slot that matches the face being shown.
						if (currentFaceType == Face.Normal)
						{
							renderer.sharedMaterial = headMaterialGroup.face;
						}
						else if (currentFaceType == Face.Hit)
						{
							renderer.sharedMaterial = headMaterialGroup.faceWince;
						}
						else if (currentFaceType == Face.Angry)
						{
							renderer.sharedMaterial = headMaterialGroup.faceMad;
						}
						else if (currentFaceType == Face.Dead)
						{
							renderer.sharedMaterial = headMaterialGroup.faceDead;
						}
						else if (currentFaceType == Face.Blink)
						{
							renderer.sharedMaterial = headMaterialGroup.faceBlink;
						}
						else if (currentFaceType == Face.Pain)
						{
							renderer.sharedMaterial = headMaterialGroup.facePain;
						}
					}
				}
			}
			// Clones are destroyed only after every renderer has been pointed back at an original.
			// Clearing each slot keeps later reverse lookups from matching a destroyed material.
			for (int k = 0; k < MaxCustomMaterials; k++)
			{
				bool hasCustomMaterial = customMaterials[k] != null;
				if (hasCustomMaterial)
				{
					DestroyImmediate(customMaterials[k]);
					customMaterials[k] = null;
				}
			}
		}
		// The loop sound is stopped and both the reference and its flag are cleared, so this
		// branch cannot run again.
		if (hasExplosionLoopSound && explosionLoopSound != null)
		{
			explosionLoopSound.Stop(true, true);
			explosionLoopSound = null;
			hasExplosionLoopSound = false;
		}
		// The blast point is taken from the first of these that exists: the hips transform, the
		// hips object, the head, then the root.
		Vector3 position;
		if (hipsTransform)
		{
			position = hipsTransform.position;
		}
		else if (hips)
		{
			position = hips.transform.position;
		}
		else if (headTransform)
		{
			position = headTransform.position;
		}
		else
		{
			position = base.transform.position;
		}
		// A living enemy is first hit for a negligible amount with CharacterManager.player as the
		// source, then killed, so the explosion never acts on a still-living body.
		if (!alreadyDead && !isDead)
		{
			Damage(0.001f, position, PrideTor.Vector3Zero, PrideTor.Vector3Zero, CharacterManager.player, false, false, false);
			Kill(true);
		}
		// Comparing Random.value against 0.5 gives a coin flip for the fourth argument.
		Explode(500f, 500f, PrideTor.Vector3Zero, UnityEngine.Random.value > 0.5f, false, 1f, 0f);
		EntityManager.GeneralExplosion(position, 7f, false, false, true, true, 300f, 10f, 50f, this, false, 2.3f, false, false, 0f, 0f);
		EntityManager.CreateExplosionEffect(position, Quaternion.identity, true);
	}

	/// <summary>
	/// Returns an explode-effect clone of origMat and caches it. A linear scan first looks for an
	/// existing clone of the same original, so repeated requests share one clone. When all
	/// MaxCustomMaterials slots are used, origMat is returned unchanged and gets no effect. For
	/// example, after originals A, B and C fill slots 0 to 2, asking for B again returns the slot 1
	/// clone. Making a new clone also resets explodeFlash to 1.
	/// </summary>
	protected Material GetCustomMaterial(Material origMat)
	{
		for (int i = 0; i < MaxCustomMaterials; i++)
		{
			if (customMaterialOriginals[i] != null && customMaterialOriginals[i] == origMat)
			{
				return customMaterials[i];
			}
		}
		if (customMaterialIndex >= MaxCustomMaterials)
		{
			return origMat;
		}
		Material material = new Material(origMat);
		material.EnableKeyword("EXPLODE");
		explodeFlash = 1f;
		material.SetFloat(ShaderParam_ExplodeTime, explodeFlash);
		// These hide flags keep the runtime clone from being unloaded as an unused asset or saved
		// with the scene.
		material.hideFlags = (HideFlags.DontUnloadUnusedAsset | HideFlags.DontSave);
		customMaterials[customMaterialIndex] = material;
		customMaterialOriginals[customMaterialIndex] = origMat;
		customMaterialIndex++;
		return material;
	}

	/// <summary>
	/// Reverse of GetCustomMaterial. It returns null when newMat is not a cached clone, and callers
	/// test for that.
	/// </summary>
	public Material GetOriginalMaterialFromCustom(Material newMat)
	{
		for (int i = 0; i < MaxCustomMaterials; i++)
		{
			if (customMaterialOriginals[i] != null && customMaterials[i] == newMat)
			{
				return customMaterialOriginals[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Changes are ignored when changes are disabled or the enemy is dying. While the ragdoll is
	/// active and force is false, the controller is stored in animatorControllerToChangeTo to be
	/// applied later instead. The host sends a packet only when the controller actually differs,
	/// encoded as one byte by AnimatorControllerIndex.
	/// </summary>
	public void ChangeAnimatorController(RuntimeAnimatorController newController, bool force = false)
	{
		if (!doAnimatorControllerChanges || IsDeadOrWillDie())
		{
			return;
		}
		if (hasRagdoll && ragdoll && ragdoll.Ragdolled && !force)
		{
			animatorControllerToChangeTo = newController;
			return;
		}
		animatorControllerToChangeTo = null;
		if (hasAnimator && thisAnimator)
		{
			if (NetworkManager.IsMultiplayerAndHost && (thisAnimator.runtimeAnimatorController != newController))
			{
				CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemySyncChangeAnimController, AnimatorControllerIndex(newController));
			}
			// Both the plain and shield combat controllers count as combat animation. Every other
			// controller clears the flag.
			if (newController == animatorControllerCombat || newController == animatorControllerCombatShield)
			{
				hasChangedToCombatAnimation = true;
			}
			else
			{
				hasChangedToCombatAnimation = false;
			}
			// Parameters are set again after the swap so the new controller starts with the
			// current handedness, weapon grip, boxer and combat values.
			thisAnimator.runtimeAnimatorController = newController;
			thisAnimator.SetBool(Enemy.AnimatorParamRightHanded, !leftHanded);
			thisAnimator.SetBool(Enemy.AnimatorParamHasWeapon, weapon != null);
			thisAnimator.SetBool(Enemy.AnimatorParamTwoHandedWeaponThin, weapon != null && weapon.weaponHoldType == Weapon.WeaponHoldType.TwoHandedThin);
			thisAnimator.SetBool(Enemy.AnimatorParamTwoHandedWeaponThick, weapon != null && weapon.weaponHoldType == Weapon.WeaponHoldType.TwoHandedThick);
			thisAnimator.SetBool(Enemy.AnimationBoxer, boxer);
			thisAnimator.SetBool(Enemy.AnimationInCombat, inCombat);
			SubclassAnimatorBinds();
		}
	}
    /// <summary>
    /// Follows the same ragdoll deferral as ChangeAnimatorController, but uses the
    /// requiresRebindAnimator flag. After Rebind, it sets the same parameter set again so the
    /// rebuilt animator matches the enemy's current state.
    /// </summary>
    public virtual void RebindAnimator() {
        if (hasRagdoll&&ragdoll.Ragdolled)
        {
            requiresRebindAnimator = true;
            return;
        }
        requiresRebindAnimator = false;
        if (hasAnimator&&canRebind)
        {
            thisAnimator.Rebind();
            thisAnimator.SetBool(Enemy.AnimatorParamRightHanded, !leftHanded);
            thisAnimator.SetBool(Enemy.AnimatorParamHasWeapon, weapon != null);
            thisAnimator.SetBool(Enemy.AnimatorParamTwoHandedWeaponThin, weapon != null && weapon.weaponHoldType == Weapon.WeaponHoldType.TwoHandedThin);
            thisAnimator.SetBool(Enemy.AnimatorParamTwoHandedWeaponThick, weapon != null && weapon.weaponHoldType == Weapon.WeaponHoldType.TwoHandedThick);
            thisAnimator.SetBool(Enemy.AnimationBoxer, boxer);
            thisAnimator.SetBool(Enemy.AnimationInCombat, inCombat);
            SubclassAnimatorBinds();
        }
    }
	/// <summary>
	/// Clears parameters that belong to specific enemy kinds. Subclasses can override this to set
	/// their own. It runs after every controller change, rebind and animator uncull.
	/// </summary>
	protected virtual void SubclassAnimatorBinds()
	{
		thisAnimator.SetBool(Enemy.AnimationZombie, false);
		thisAnimator.SetBool(Enemy.AnimationTentacleMutant, false);
		thisAnimator.SetBool(Enemy.AnimationTentacleMutantFlip, false);
	}
	/// <summary>
	/// Encodes a controller as a one-byte payload. Anything that is not one of the three named
	/// controllers maps to the complete byte, and AnimatorControllerFromIndex maps unknown bytes
	/// back to the complete controller. The four controllers therefore survive a network round
	/// trip. If two fields hold the same asset, the first check that matches wins.
	/// </summary>
	public byte[] AnimatorControllerIndex(RuntimeAnimatorController animController)
	{
		if (animController == animatorControllerCombat)
		{
			return AnimatorControllerCombatByte;
		}
		if (animController == animatorControllerCombatShield)
		{
			return AnimatorControllerCombatShieldByte;
		}
		if (animController == animatorControllerNonCombat)
		{
			return AnimatorControllerNonCombatByte;
		}
		return AnimatorControllerCompleteByte;
	}

	public RuntimeAnimatorController AnimatorControllerFromIndex(byte index)
	{
		if (index == Enemy.AnimatorControllerCombatByte[0])
		{
			return animatorControllerCombat;
		}
		if (index == Enemy.AnimatorControllerCombatShieldByte[0])
		{
			return animatorControllerCombatShield;
		}
		if (index == Enemy.AnimatorControllerNonCombatByte[0])
		{
			return animatorControllerNonCombat;
		}
		return animatorControllerComplete;
	}

	/// <summary>
	/// Host only. Eight flags are packed into one byte and sent together with a faction byte. A
	/// packet goes out only when either byte differs from the last one sent. For example, an enemy
	/// that is in combat and on fire sends InCombat | OnFire.
	/// </summary>
	protected void SyncEnemyState()
	{
		if (NetworkManager.IsMultiplayerAndHost)
		{
			byte stateMask = 0;
			if (inCombat)
			{
				stateMask |= EnemyStateBools1_InCombat;
			}
			if (leftHanded)
			{
				stateMask |= EnemyStateBools1_LeftHanded;
			}
			if (nonCombatAnimaton && nonCombatAnimaton.dontUseNonCombatHold)
			{
				stateMask |= EnemyStateBools1_CombatHoldInNonCombat;
			}
			// The non-combat animation flag is set only once the target weight reaches 1. Partial
			// blends are reported as off.
			if (nonCombatAnimationWeightTarget >= 1f)
			{
				stateMask |= EnemyStateBools1_DoNonCombatAnimation;
			}
			if (onFire)
			{
				stateMask |= EnemyStateBools1_OnFire;
			}
			if (IsFightingAPlayer())
			{
				stateMask |= EnemyStateBools1_TargettingPlayer;
			}
			if (nonCombatAnimaton && !nonCombatAnimaton.canHeadLook)
			{
				stateMask |= EnemyStateBools1_InNoHeadLookAnim;
			}
			if (poisoned)
			{
				stateMask |= EnemyStateBools1_Poisoned;
			}
			// Faction -1 is sent as 255, and factions 0 to 254 are sent as they are. Faction 255
			// or higher logs an error and is sent as 0, because 255 is reserved for -1.
			byte factionByte = 0;
			if (faction == -1)
			{
				factionByte = 255;
			}
			else if (faction < 255)
			{
				factionByte = (byte)faction;
			}
			else
			{
				UnityEngine.Debug.LogError(name + ": faction is outside byte range and not -1!: " + faction.ToString());
			}
			if (lastStateSyncMask != stateMask || lastStateSyncFaction != factionByte)
			{
				CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_SyncEnemyState, new byte[]
				{
					stateMask,
					factionByte
				});
				lastStateSyncMask = stateMask;
				lastStateSyncFaction = factionByte;
			}
		}
	}

	/// <summary>
	/// Host only, and sent on every call with no change check. Layout: bytes 0-1 hold gold to drop
	/// and bytes 2-3 hold energy to drop, as Int16 in machine byte order. Bytes 4-7 carry the
	/// amounts already dropped, and only when either is nonzero. The 4-byte form therefore means
	/// nothing has been dropped yet. Values are cast to short, so anything above 32767 wraps.
	/// </summary>
	protected void SyncEnemyBeneathData()
	{
		if (NetworkManager.IsMultiplayerAndHost)
		{
			byte[] goldToDropBytes = BitConverter.GetBytes((short)goldDropAmount);
			byte[] energyToDropBytes = BitConverter.GetBytes((short)energyDropAmount);
			byte[] packet;
			if (goldAlreadyDropped > 0 || energyAlreadyDropped > 0)
			{
				packet = new byte[8];
				byte[] goldDroppedBytes = BitConverter.GetBytes((short)goldAlreadyDropped);
				packet[4] = goldDroppedBytes[0];
				packet[5] = goldDroppedBytes[1];
				byte[] energyDroppedBytes = BitConverter.GetBytes((short)energyAlreadyDropped);
				packet[6] = energyDroppedBytes[0];
				packet[7] = energyDroppedBytes[1];
			}
			else
			{
				packet = new byte[4];
			}
			packet[0] = goldToDropBytes[0];
			packet[1] = goldToDropBytes[1];
			packet[2] = energyToDropBytes[0];
			packet[3] = energyToDropBytes[1];
			CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_SyncEnemyBeneathData, packet);
		}
	}

	/// <summary>
	/// A client reports how much it dropped, using the same 4-byte layout and packet id. The host
	/// tells it apart from a full state packet by its own role.
	/// </summary>
	protected void ClientSyncEnemyBeneathDataDelta(int goldDropped, int energyDropped)
	{
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			byte[] goldBytes = BitConverter.GetBytes((short)goldDropped);
			byte[] energyBytes = BitConverter.GetBytes((short)energyDropped);
			CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Host, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_SyncEnemyBeneathData, new byte[]
			{
				goldBytes[0],
				goldBytes[1],
				energyBytes[0],
				energyBytes[1]
			});
		}
	}

	/// <summary>
	/// On the host, only 4-byte deltas are accepted; they are added to the running totals, and the
	/// full state is rebroadcast. For example, 10 gold already dropped plus a reported 5 becomes
	/// 15, then an 8-byte packet goes out. On the host, other lengths are ignored. On a client, the
	/// drop amounts are overwritten, and the already-dropped values are read only from packets of 8
	/// or more bytes.
	/// </summary>
	public void ClientReceiveEnemyBeneathData(byte[] data, int dataLength)
	{
		if (NetworkManager.IsMultiplayerAndHost)
		{
			if (dataLength == 4)
			{
				goldAlreadyDropped += BitConverter.ToInt16(data, 0);
				energyAlreadyDropped += BitConverter.ToInt16(data, 2);
				SyncEnemyBeneathData();
				return;
			}
		}
		else
		{
			goldDropAmount = BitConverter.ToInt16(data, 0);
			energyDropAmount = BitConverter.ToInt16(data, 2);
			if (dataLength > 7)
			{
				goldAlreadyDropped = BitConverter.ToInt16(data, 4);
				energyAlreadyDropped = BitConverter.ToInt16(data, 6);
			}
		}
	}

	/// <summary>
	/// The high bit (128) marks this byte as a player relation. SyncEnemyEmotionalState uses the
	/// same packet id without that bit, and ClientReceiveEnemyPlayerRelation splits the two by
	/// testing it. For example, relation 2 is sent as 130 and masked back to 2.
	/// </summary>
	protected void SyncEnemyPlayerRelation()
	{
		if (lastStateSyncRelation != (byte)CurrentPlayerRelation && NetworkManager.IsMultiplayerAndHost)
		{
			CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_SyncEnemyPlayerRelation, new byte[]
			{
				(byte)(128 | (byte)CurrentPlayerRelation)
			});
			lastStateSyncRelation = (byte)CurrentPlayerRelation;
		}
	}

	/// <summary>
	/// Sent as the raw enum byte. The receiver treats any value below 128 as an emotional state.
	/// </summary>
	protected void SyncEnemyEmotionalState()
	{
		if (lastStateSyncEmotionalState != (byte)emotionalState && NetworkManager.IsMultiplayerAndHost)
		{
			CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_SyncEnemyPlayerRelation, new byte[]
			{
				(byte)emotionalState
			});
			lastStateSyncEmotionalState = (byte)emotionalState;
		}
	}

	/// <summary>
	/// Decodes the bytes built by SyncEnemyState and applies each change through the normal local
	/// methods.
	/// </summary>
	public void ClientReceiveEnemyState(byte[] data)
	{
		byte stateMask = data[0];
		byte factionByte = data[1];
		bool inCombatBit = (stateMask & EnemyStateBools1_InCombat) == EnemyStateBools1_InCombat;
		bool isLeftHanded = (stateMask & EnemyStateBools1_LeftHanded) == EnemyStateBools1_LeftHanded;
		bool wasDontUseNonCombatHold = clientDontUseNonCombatHold;
		clientDontUseNonCombatHold = ((stateMask & EnemyStateBools1_CombatHoldInNonCombat) == EnemyStateBools1_CombatHoldInNonCombat);
		bool nonCombatWeightFull = (stateMask & EnemyStateBools1_DoNonCombatAnimation) == EnemyStateBools1_DoNonCombatAnimation;
		bool isOnFire = (stateMask & EnemyStateBools1_OnFire) == EnemyStateBools1_OnFire;
		bool isFightingPlayer = (stateMask & EnemyStateBools1_TargettingPlayer) == EnemyStateBools1_TargettingPlayer;
		// The no-head-look flag only counts while the non-combat animation flag is also set.
		netClientNoHeadLookAnim = (nonCombatWeightFull && (stateMask & EnemyStateBools1_InNoHeadLookAnim) == EnemyStateBools1_InNoHeadLookAnim);
		bool isPoisoned = (stateMask & EnemyStateBools1_Poisoned) == EnemyStateBools1_Poisoned;
		leftHanded = isLeftHanded;
		// When not in combat, the weapon is re-seated in the hand only if the hold-style flag
		// changed since the last packet.
		if (inCombatBit)
		{
			StartCombat(0f, true, 15f);
		}
		else if (weapon && wasDontUseNonCombatHold != clientDontUseNonCombatHold)
		{
			bool dontUseNonCombatHold = clientDontUseNonCombatHold;
			weapon.SetHandHold(dontUseNonCombatHold, true, !isLeftHanded);
			Transform handTransform = HandTransform;
			if (handTransform)
			{
				weapon.SetHandHoldPosition(handTransform.position, handTransform.forward, handTransform.up);
			}
		}
		if (factionByte == 255)
		{
			faction = -1;
		}
		else
		{
			faction = factionByte;
		}
		// Faction 26 is the value that AddToSpecialFriendlyFaction assigns, and it also turns off
		// attacking the player first.
		if (faction == 26)
		{
			attackPlayerFirst = false;
		}
		// Fire and poison are started or stopped only on a change of state, so repeated packets do
		// not restart an effect that is already running.
		if (isOnFire && !onFire)
		{
			SetOnFire();
		}
		else if (!isOnFire && onFire)
		{
			StopFire();
		}

		if (isPoisoned && !poisoned)
		{
			SetPoisoned();
		}
		else if (!isPoisoned && poisoned)
		{
			StopPoison();
		}
		clientIsFightingAPlayer = isFightingPlayer;
		if (hasAnimator)
		{
			// A full non-combat blend uses the non-combat controller with layers 2 and 3 at full
			// weight and skips the combat handling below.
			if (!inCombatBit && nonCombatWeightFull)
			{
				ChangeAnimatorController(animatorControllerNonCombat, false);
				SetAnimatorLayerWeight(2, 1f);
				SetAnimatorLayerWeight(3, 1f);
				return;
			}
			// Otherwise the client switches to the shield or plain combat controller, and layers 2
			// and 3 are zeroed only when a switch is needed.
			if (thisAnimator && ((HasShield() ? animatorControllerCombatShield : animatorControllerCombat) != thisAnimator.runtimeAnimatorController))
			{
				SetAnimatorLayerWeight(2, 0f);
				SetAnimatorLayerWeight(3, 0f);
				ChangeAnimatorController(HasShield() ? animatorControllerCombatShield : animatorControllerCombat, false);
			}
			// With a shield but no weapon, the shield pose layer is driven. With a weapon as well,
			// only layer 2 is zeroed.
			if (HasShield())
			{
				shieldPoseLayerWeight = 1f;
				if (!hasWeapon)
				{
					SetAnimatorLayerWeight(AnimationLayerShieldPose, shieldPoseLayerWeight * MaxAnimationLayerWeightShieldPose);
					return;
				}
				SetAnimatorLayerWeight(2, 0f);
			}
		}
	}

	/// <summary>
	/// The high bit selects the field: with it set, the low 7 bits are the player relation; without
	/// it, the whole byte is the emotional state.
	/// </summary>
	public void ClientReceiveEnemyPlayerRelation(byte[] data)
	{
		if ((data[0] & 128) == 128)
		{
			playerRelation = (Enemy.PlayerRelation)(data[0] & 127);
			return;
		}
		emotionalState = (Enemy.EmotionalState)data[0];
	}

	/// <summary>
	/// The pathing agent and the RVO controller get the same limit, so they do not fight each
	/// other. For example, standardSpeed 4 with speed 0.5 and shieldSpeedMod 0.8 gives 1.6.
	/// </summary>
	public void SetSpeed(float speed)
	{
		float scaledSpeed = standardSpeed * speed * (hasShield ? shieldSpeedMod : 1f);
		navMeshAgent.maxSpeed = scaledSpeed;
		rvoController.maxSpeed = scaledSpeed;
	}

	/// <summary>
	/// Gives the same limit as SetSpeed but leaves out the shield modifier.
	/// </summary>
	public void SetSpeedAltAcceleration(float speed, float speedForAcceleration)
	{
		float scaledSpeed = standardSpeed * speed;
		navMeshAgent.maxSpeed = scaledSpeed;
		rvoController.maxSpeed = scaledSpeed;
	}

	/// <summary>
	/// Targets are chosen in this order: players first while attackPlayerFirst holds, then a living
	/// attackEnemyFirst, then a general search through CharacterManager. Every path increments
	/// timesSearchedForTarget. Returns whether a usable target is now set.
	/// </summary>
	protected bool FindNewTarget(bool attackPlayerIfFewEnemies)
	{
		timeUntilStopChasingPlayer = stopChasingPlayerAfterTime;
		if (attackPlayerFirst)
		{
			// Enemies in faction 26, and user-made levels that are already won, never open by
			// going for a player.
			if (faction == 26 || (GameManager.IsUGC && GameManager.HasWon))
			{
				attackPlayerFirst = false;
			}
		}
		if (attackPlayerFirst)
		{
			// A specific player is used once and then cleared. Later searches pick a random
			// player.
			if (specificPlayerToTarget != null && specificPlayerToTarget.IsActive() && specificPlayerToTarget.GetTransform())
			{
				CharacterManager.SetEnemyTarget(this, specificPlayerToTarget);
				specificPlayerToTarget = null;
			}
			else
			{
				CharacterManager.SetEnemyTarget(this, CharacterManager.GetRandomPlayerTarget());
			}
			// If no usable player could be set, the player-first mode ends, so the next search
			// falls through to the other options.
			if (!hasTarget || target == null || target.GetTransform() == null || target.IsDown())
			{
				attackPlayerFirst = false;
			}
			timesSearchedForTarget++;
			// Equals(null) is also checked because the target is held through an interface, where
			// a plain reference check misses a destroyed Unity object.
			return target != null && !target.Equals(null);
		}
		if (attackEnemyFirst != null && !attackEnemyFirst.isDead)
		{
			CharacterManager.SetEnemyTarget(this, attackEnemyFirst);
			timesSearchedForTarget++;
			return target != null && !target.Equals(null);
		}
		attackEnemyFirst = null;
		IEnemyTarget previousTarget = target;
		// The random-target and provoke rolls happen only on the first search, because
		// timesSearchedForTarget is 0 only then. The last argument is a much smaller value in
		// Beneath mode.
		bool pickRandomTarget = timesSearchedForTarget == 0 && UnityEngine.Random.value < Level.Instance.enemiesPickRandomTargetsFirstChange;
		bool increasesTimesSearchedForTarget = timesSearchedForTarget == 0 && UnityEngine.Random.value < (pickRandomTarget ? Level.Instance.enemiesProvokeInitialRandomTargetChance : Level.Instance.enemiesProvokeInitialNonRandomTargetChance);
		CharacterManager.FindTargetForEnemy(this, pickRandomTarget, increasesTimesSearchedForTarget, attackPlayerIfFewEnemies, GameManager.IsBeneath ? 8100f : 250000f);
		timesSearchedForTarget++;
		hasReachedPlayer = false;
		return (previousTarget != target) ? (target != null && !target.Equals(null)) : (target != null && !target.Equals(null));
	}

	public void TimeSlow()
	{
	}

	public void TimeNormal()
	{
	}

	/// <summary>
	/// The animator is disabled while culled. Turning it back on reapplies the subclass bools.
	/// </summary>
	public virtual void AnimatorCull(bool cull)
	{
		animatorCulled = cull;
		if (hasAnimator)
		{
			thisAnimator.enabled = (!animatorCulled);
			if (!cull)
			{
				SubclassAnimatorBinds();
			}
		}
	}

	/// <summary>
	/// Renderers are hidden only while the enemy is alive. vemc is told whether this is a full
	/// cull. The animator stops only out of combat, so fighting enemies keep animating when unseen.
	/// </summary>
	protected virtual void Cull(bool full)
	{
		if (!isDead)
		{
			int rendererCount = lodRenderers.Length;
			for (int i = 0; i < rendererCount; i++)
			{
				if (lodRenderers[i])
				{
					lodRenderers[i].enabled = false;
				}
			}
		}
		if (vemc)
		{
			vemc.SetRendererVisibility(false, full);
		}
		lodIsVisible = false;
		fullCulled = full;
		if (!inCombat)
		{
			AnimatorCull(true);
		}
	}

	/// <summary>
	/// Undoes Cull. The animator is re-enabled when out of combat, or whenever it was culled.
	/// </summary>
	protected virtual void UnCull()
	{
		int rendererCount = lodRenderers.Length;
		for (int i = 0; i < rendererCount; i++)
		{
			if (lodRenderers[i])
			{
				lodRenderers[i].enabled = true;
			}
		}
		if (vemc)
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

	/// <summary>
	/// An enemy is culled when it is out of view at layer 1 or above, or at any layer above 5. It
	/// is fully culled only when it is both out of view and above 5. For example, a visible enemy
	/// at layer 6 gets Cull(false), and one out of view at layer 0 stays drawn. The steps after the
	/// early return run only when the layer actually changes.
	/// </summary>
	[SkipRename]
	public virtual void LODStateChanged(bool isVisible, int distanceLayer)
	{
		bool shouldCull = !isVisible && distanceLayer >= 1 || distanceLayer > 5;
		bool shouldFullCull = !isVisible && distanceLayer > 5;
		if (!fullCulled && shouldFullCull)
		{
			Cull(true);
		}
		else if (lodIsVisible && shouldCull)
		{
			Cull(false);
		}
		else if (!lodIsVisible && !shouldCull)
		{
			UnCull();
		}
		if (lodDistance == distanceLayer)
		{
			return;
		}
		lodDistance = distanceLayer;
		if (canPlayIdle)
		{
			// Idle sounds play only at layer 3 or closer.
			if (lodDistance > 3)
			{
				StopIdleSound();
			}
			else
			{
				PlayIdleSound();
			}
		}
		// Beyond layer 5, the rigidbody is removed unless the enemy is knocked down. It is rebuilt
		// on the way back in.
		if (lodDistance > 5 && thisRigidbody && !IsKnockedDown)
		{
			Destroy(thisRigidbody);
			thisRigidbody = null;
		}
		else if (lodDistance <= 5 && !thisRigidbody)
		{
			RecreateRigidbody();
		}
		// Out of combat, beyond layer 4 the sensing colliders are switched off and marked as
		// culled. Closer in, they come back only if their owner still wants them active.
		if (!inCombat)
		{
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
		if (vemc)
		{
			// Teleporter types use a shifted band: layer 5 gives 4, 4 gives 3, 3 gives 2, 2 gives
			// 1, and 0 or 1 stay the same. Other types use the layer directly.
			if (thisEnemyType == Type.Teleporter || thisEnemyType == Type.ShardLordTeleporter || thisEnemyType == Type.ShardLordTeleporterFake)
			{
				if (lodDistance > 3)
				{
					vemc.lodBand = lodDistance - 1;
				}
				else if (lodDistance == 3)
				{
					vemc.lodBand = 2;
				}
				else if (lodDistance == 2)
				{
					vemc.lodBand = 1;
				}
				else
				{
					vemc.lodBand = lodDistance;
				}
			}
			else
			{
				vemc.lodBand = lodDistance;
			}
			// Motion vectors are kept only at layers 0 and 1.
			vemc.SetMotionVectors(lodDistance <= 1);
		}
		// While the player holds TheSight in Beneath mode, a living enemy gets an aura within
		// layer 3, and it is removed from layer 4 outward.
		if (!isDead && GameManager.IsBeneath && CharacterManager.player && CharacterManager.player.HasItem(Beneath.Item.TheSight))
		{
			if (lodDistance < 4f && !hasAura && EntityManager.Instance)
			{
				aura = Instantiate<GameObject>(EntityManager.Instance.auraEffect, GetTargetShootPosition(), Quaternion.identity, base.transform);
				hasAura = true;
			}
			else if (lodDistance >= 4f && hasAura)
			{
				if (aura)
				{
					Destroy(aura);
				}
				hasAura = false;
			}
		}
		SubClassLODChanged();
	}

	protected virtual void SubClassLODChanged()
	{
	}

	/// <summary>
	/// Reuses a Rigidbody that is already present, or adds a new one, then makes it kinematic. The
	/// ragdoll is given the new body because LODStateChanged may have destroyed the old one.
	/// </summary>
	protected void RecreateRigidbody()
	{
		thisRigidbody = base.gameObject.GetComponent<Rigidbody>();
		if (!thisRigidbody)
		{
			thisRigidbody = base.gameObject.AddComponent<Rigidbody>();
		}
		thisRigidbody.isKinematic = true;
		thisRigidbody.drag = 0f;
		thisRigidbody.mass = rigidbodyMass;
		thisRigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
		if (hasRagdoll && ragdoll)
		{
			ragdoll.thisRigidbody = thisRigidbody;
		}
	}

	/// <summary>
	/// On a non-host client, CurrentPlayerRelation uses the synced playerRelation. LikesPlayerHost
	/// always applies the host's faction rule. A dead enemy likes no one.
	/// </summary>
	public bool LikesPlayer()
	{
		if (!isDead)
		{
			Enemy.PlayerRelation currentPlayerRelation = CurrentPlayerRelation;
			return currentPlayerRelation == Enemy.PlayerRelation.Friendly || currentPlayerRelation == Enemy.PlayerRelation.FriendlyUnsure;
		}
		return false;
	}

	public bool LikesPlayerHost()
	{
		if (!isDead)
		{
			Enemy.PlayerRelation currentPlayerRelationHost = CurrentPlayerRelationHost;
			return currentPlayerRelationHost == Enemy.PlayerRelation.Friendly || currentPlayerRelationHost == Enemy.PlayerRelation.FriendlyUnsure;
		}
		return false;
	}

	public Enemy.PlayerRelation CurrentPlayerRelation
	{
		get
		{
			if (NetworkManager.IsMultiplayerAndNotHost)
			{
				return playerRelation;
			}
			// A negative faction means the enemy has no faction, so its own playerRelation is used
			// instead of the shared faction table.
			if (faction < 0)
			{
				return playerRelation;
			}
			return CharacterManager.FactionRelations[faction];
		}
	}

	public Enemy.PlayerRelation CurrentPlayerRelationHost
	{
		get
		{
			if (faction < 0)
			{
				return playerRelation;
			}
			return CharacterManager.FactionRelations[faction];
		}
	}

	/// <summary>
	/// Faction 26 is the value that FindNewTarget and ClientReceiveEnemyState check to drop the
	/// player-first mode.
	/// </summary>
	public void AddToSpecialFriendlyFaction()
	{
		faction = 26;
		attackPlayerFirst = false;
	}

	/// <summary>
	/// Called each frame. Damage scales with deltaTime, so 10 per second with a multiplier of 1 at
	/// 0.02 s per frame deals 0.2. Burning ends when the remaining time runs out. About once a
	/// second while it lasts, the outer voxel blocks are marked burnt.
	/// </summary>
	public virtual void FireUpdate()
	{
		if (onFire)
		{
			float deltaTime = Time.deltaTime;
			if (!isDead)
			{
				Damage(fireDamagePerSecond * fireDamageReceivedMultiplier * deltaTime, base.transform.localPosition, PrideTor.Vector3Zero, PrideTor.Vector3Zero, null, true, false, false);
			}
			fireTimeRemaining -= deltaTime;
			if (fireTimeRemaining <= 0f)
			{
				StopFire();
				return;
			}
			fireTimeUntilBurn -= deltaTime;
			if (fireTimeUntilBurn < 0f)
			{
				fireTimeUntilBurn = 1f;
				int voxelElementCount = voxelElements.Length;
				for (int i = 0; i < voxelElementCount; i++)
				{
					if (voxelElements[i])
					{
						voxelElements[i].SetBurnOnOuterBlocks();
					}
				}
			}
		}
	}

	/// <summary>
	/// Works like FireUpdate, but without the voxel burn effect. Its one-second timer only resets
	/// itself.
	/// </summary>
	public virtual void PoisonUpdate()
	{
		if (poisoned)
		{
			float deltaTime = Time.deltaTime;
			if (!isDead)
			{
				Damage(poisonDamagePerSecond * poisonDamageReceivedMultiplier * deltaTime, base.transform.localPosition, PrideTor.Vector3Zero, PrideTor.Vector3Zero, null, true, false, false);
			}
			poisonTimeRemaining -= deltaTime;
			if (poisonTimeRemaining <= 0f)
			{
				StopPoison();
				return;
			}
			poisonTimeUntilBurn -= deltaTime;
			if (poisonTimeUntilBurn < 0f)
			{
				poisonTimeUntilBurn = 1f;
			}
		}
	}

	/// <summary>
	/// Counts the stun down and ends it once the time reaches zero.
	/// </summary>
	public void StunUpdate()
	{
		if (stunned)
		{
			stunTime -= Time.deltaTime;
			if (stunTime <= 0f)
			{
				EndStun();
			}
		}
	}

	/// <summary>
	/// The MacheteTime modifier replaces the given weapon: TentacleMutant gets none, and every
	/// other type gets the machete name from EntityManager. A weapon object takes priority over a
	/// weapon name.
	/// </summary>
	public void SetupWeapon(Weapon requiredWeapon, string requiredWeaponString)
	{
		if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.MacheteTime, false))
		{
			if (thisEnemyType == Type.TentacleMutant)
			{
				requiredWeaponString = null;
			}
			else
			{
				requiredWeaponString = EntityManager.GetMachete();
			}
			requiredWeapon = null;
		}
		SetHandedness(!leftHanded);
		if (requiredWeapon)
		{
			AddWeapon(requiredWeapon);
			return;
		}
		if (requiredWeaponString != null)
		{
			AddWeapon(requiredWeaponString);
		}
	}

	/// <summary>
	/// Under MacheteTime, shields are removed entirely. Otherwise a shield object takes priority
	/// over a shield name.
	/// </summary>
	public void SetupShield(Shield requiredShield, string requiredShieldString)
	{
		if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.MacheteTime, false))
		{
			requiredShield = null;
			requiredShieldString = null;
		}
		SetHandedness(!leftHanded);
		if (requiredShield)
		{
			AddWeapon(requiredShield);
			return;
		}
		if (requiredShieldString != null)
		{
			AddWeapon(requiredShieldString);
		}
	}

	/// <summary>
	/// Subclasses can override this to report attacks that the isAttacking field does not cover.
	/// </summary>
	public virtual bool IsAttacking()
	{
		return isAttacking;
	}
}
