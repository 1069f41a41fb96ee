/*
 * Runs this enemy's status effects (shock, entanglement, stun, fire and poison), its search for,
 * turn toward and pickup of weapons on the ground, explosion into chunks, LOD bounds and eased
 * off-mesh-link jumps, and syncs these over the network. In multiplayer the host or single-player
 * instance changes the state, registers the enemy in the CharacterManager lists and sends reliable
 * enemy packets to the others. Clients either ask the host with a packet or apply what arrives
 * through the Sync and Client methods. Per-part effects live in arrays that run parallel to
 * voxelElements by index. FindWeaponToPickup picks and claims weaponToPickUp, which
 * RotateToFacePickup and the PickUpWeapon coroutine then read.
 */
using Pathfinding;
using System;
using System.Collections;
using UnityEngine;

public partial class Enemy : MonoBehaviour, IEnemyTarget
{
    /// <summary>
    /// Pushes the current world position and rotation of each live voxel element to
    /// SpatialPartitioning, with a fixed last argument. Null slots and elements flagged
    /// controlledByCombinedMesh are skipped.
    /// </summary>
    public void UpdateSpatialPartitioningForVoxelElements()
    {
        int numElements = this.voxelElements.Length;
        for (int i = 0; i < numElements; i++)
        {
            VoxelElement voxelElement = this.voxelElements[i];
            if (voxelElement && !voxelElement.controlledByCombinedMesh)
            {
                Transform elementTransform = voxelElement.transform;
                SpatialPartitioning.UpdateVoxelElement(voxelElement, elementTransform.position, elementTransform.rotation, -10000.0f);
            }
        }
    }

    public void StartAvoiding()
    {
        // The RVO controller weighs neighbours only within neighbourDist, so 6 turns local
        // avoidance on, and the 0 set by StopAvoiding leaves no neighbour in range.
        this.rvoController.neighbourDist = 6f;
    }

    public void StopAvoiding()
    {
        this.rvoController.neighbourDist = 0f;
    }

    public void NavSnapDown(bool doSnap)
    {
        this.snapToGround = doSnap;
    }

    /// <summary>
    /// Raises lungeTime to at least 1 and never lowers it: 0.4 becomes 1, while 1.5 stays 1.5.
    /// </summary>
    public void StopLunging()
    {
        if (this.lungeTime < 1f)
            this.lungeTime = 1f;
    }

    [ContextMenu("Test Shock")]
    public virtual void Shock(float shockTime = 2.3f)
    {
        if (!this.canShock)
            return;
        this.DoShock(shockTime);
        if (!NetworkManager.IsMultiplayer)
            return;
        CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, this.enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyShock, BitConverter.GetBytes(shockTime));
    }

    public void SyncShock(byte[] data)
    {
        float shockTime = BitConverter.ToSingle(data, 0);
        this.DoShock(shockTime);
    }

    /// <summary>
    /// The first byte selects the sound. Selector 0 plays the hurt sound with a volume decoded as a
    /// half-precision value from the first two bytes. Selector 1 plays the attack sound whose index
    /// is in the second byte. Payloads of one byte or less, and any other selector, are ignored.
    /// </summary>
    public void SyncPlaySound(byte[] data, int dataLength)
    {
        if (dataLength <= 1)
            return;
        if (data[0] == 0)
        {
            float volume = Mathf.HalfToFloat(BitConverter.ToUInt16(data, 0));
            this.PlayHurtSoundInstant(volume);
        }
        else
        {
            if (data[0] != 1)
                return;
            this.PlayAttackSound(data[1], false);
        }
    }

    /// <summary>
    /// Plays the shock sound attached to the enemy. It then shocks every voxel element that has an
    /// unsevered body part, so severed limbs lying around stay still. With no voxel element array
    /// only the sound plays.
    /// </summary>
    protected virtual void DoShock(float shockTime)
    {
        JALVIRIOSoundManager.PlayOneShot(Enemy.EnemyShockedSound, this.transform.localPosition, this.transform, 1f, 1f, 200f, 1f, true, JALVIRIOSoundManager.SoundType.Effect, false);
        if (this.voxelElements == null)
            return;
        int length = this.voxelElements.Length;
        for (int index = 0; index < length; ++index)
        {
            if (this.voxelElements[index] && this.voxelElements[index].bodyPart && !this.voxelElements[index].bodyPart.severed)
                this.voxelElements[index].Shock(shockTime, false);
        }
    }

    /// <summary>
    /// Ends the shock early by zeroing shockTime on attached, unsevered elements that still have
    /// time left. Severed parts keep any shock they had.
    /// </summary>
    protected virtual void StopShock()
    {
        if (this.voxelElements == null)
            return;
        int length = this.voxelElements.Length;
        for (int index = 0; index < length; ++index)
        {
            if (this.voxelElements[index] && this.voxelElements[index].bodyPart && !this.voxelElements[index].bodyPart.severed && this.voxelElements[index].shockTime > 0f)
                this.voxelElements[index].shockTime = 0.0f;
        }
    }

    [ContextMenu("Entangle")]
    public virtual void Entangle()
    {
        // The context-menu and parameterless form entangles for 15 seconds.
        this.Entangle(15f);
    }

    /// <summary>
    /// Expects exactly two bytes holding a half-precision duration. Entangle sends packets only on
    /// the host, so a client applying this does not echo it back.
    /// </summary>
    public void SyncEntangle(byte[] bytes, int dataLength)
    {
        if (dataLength != 2)
            return;
        this.Entangle(Mathf.HalfToFloat(BitConverter.ToUInt16(bytes, 0)));
    }

    /// <summary>
    /// Roots the enemy with five spears. Only the host broadcasts the half-precision duration. The
    /// enemy joins CharacterManager.enemiesStunned until UnEntangle removes it. Dead, already
    /// entangled or non-entangleable enemies are left alone.
    /// </summary>
    public virtual void Entangle(float duration)
    {
        if (!this.canEntangle || this.isEntangled || this.isDead)
            return;
        if (NetworkManager.IsMultiplayerAndHost)
            CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, this.enemyIndex, PTTRNet.RFCEP_RELIABLE_Entangle, BitConverter.GetBytes(Mathf.FloatToHalf(duration)));
        this.entangleTime = duration;
        this.isEntangled = true;
        CharacterManager.enemiesStunned.Add(this);
        int numSpears = 5;
        int numSpearPositions = 0;
        Vector3[] spearPositions = new Vector3[numSpears];
        int length = this.voxelElements.Length;
        // Draws random elements until five draws qualify: present, entangleable and not severed.
        // The same element can be drawn more than once, which gives two spears at one spot.
        while (numSpearPositions < numSpears)
        {
            VoxelElement voxelElement = this.voxelElements[UnityEngine.Random.Range(0, length)];
            if (voxelElement && voxelElement.bodyPart && voxelElement.bodyPart.canEntangle && !voxelElement.bodyPart.severed)
            {
                // Only ragdolled enemies have the chosen elements stuck in place. Without a
                // ragdoll only the positions are used.
                if (this.hasRagdoll)
                    voxelElement.Stick();
                spearPositions[numSpearPositions] = voxelElement.transform.position;
                ++numSpearPositions;
            }
        }
        this.SubclassEntangle();
        this.PlayHurtSound(0.5f);
        // The spear array is allocated once with five slots and reused by later entanglements.
        // UnEntangle reads the same slots.
        if (this.entangleSpears == null)
            this.entangleSpears = new GameObject[5];
        bool playedStartSound = false;
        for (int spearIndex = 0; spearIndex < numSpears; ++spearIndex)
        {
            // The start sound plays only for the first spear of each entanglement. The static
            // FirstEntangle flag, shared by every enemy, picks a different clip for the very first
            // entanglement of the session and is cleared afterwards.
            if (!playedStartSound)
            {
                playedStartSound = true;
                JALVIRIOSoundManager.PlayOneShot(Enemy.FirstEntangle ? "EntangleSpearsStartFirst" : "EntangleSpearsStart", spearPositions[spearIndex], JALVIRIOSoundManager.SoundType.Effect);
                Enemy.FirstEntangle = false;
            }
            // Each spear is tilted by a random angle of -30 to 30 degrees about X and by
            // another about Z.
            this.entangleSpears[spearIndex] = EntityManager.CreateEntangleSpear(spearPositions[spearIndex], Quaternion.LookRotation(Quaternion.Euler(UnityEngine.Random.Range(-30f, 30f), 0.0f, UnityEngine.Random.Range(-30f, 30f)) * Vector3.up), false);
        }
    }

    /// <summary>
    /// Empty hook that an overriding class can use to react once the spears are placed.
    /// </summary>
    protected virtual void SubclassEntangle()
    {
    }

    /// <summary>
    /// Reverses Entangle. Spears are flagged for removal through their EntangleSpear component
    /// rather than destroyed here, and the end sound plays once at the first spear still present.
    /// Every element is unstuck even if it was never stuck. Dead enemies stop before
    /// SubclassUnentangle, so they do not get their navigation or attack timer back.
    /// </summary>
    public virtual void UnEntangle()
    {
        if (!this.isEntangled)
            return;
        bool playedEndSound = false;
        this.entangleTime = 0.0f;
        this.isEntangled = false;
        CharacterManager.enemiesStunned.Remove(this);
        for (int spearIndex = 0; spearIndex < 5; ++spearIndex)
        {
            if (this.entangleSpears[spearIndex] != null)
            {
                if (!playedEndSound)
                {
                    playedEndSound = true;
                    JALVIRIOSoundManager.PlayOneShot("EntangleSpearsEnd", this.entangleSpears[spearIndex].transform.position, JALVIRIOSoundManager.SoundType.Effect);
                }
                this.entangleSpears[spearIndex].GetComponent<EntangleSpear>().remove = true;
            }
        }
        int length = this.voxelElements.Length;
        for (int elementIndex = 0; elementIndex < length; ++elementIndex)
        {
            VoxelElement voxelElement = this.voxelElements[elementIndex];
            if (voxelElement)
                voxelElement.UnStick();
        }
        if (this.isDead)
            return;
        this.SubclassUnentangle();
    }

    /// <summary>
    /// Enemies that can be knocked down get nothing here. Otherwise this restores normal behaviour:
    /// it rolls a new attack delay, puts the animator back to speed 1, clears knockdown time,
    /// re-enables RVO and the nav agent, and recomputes the path from the agent transform's
    /// position.
    /// </summary>
    protected virtual void SubclassUnentangle()
    {
        if (this.canBeKnockedDown)
            return;
        this.SetTimeUntilNextAttack();
        this.thisAnimatorSpeed = 1f;
        this.thisAnimator.speed = this.thisAnimatorSpeed;
        this.knockedDownTime = 0.0f;
        if (this.rvoController)
            this.rvoController.enabled = true;
        if (this.navMeshAgent)
            this.navMeshAgent.enabled = true;
        this.navAgentActivated = true;
        if (!this.navMeshAgent)
            return;
        this.navMeshAgent.UpdatePath(this.navMeshAgentTransform.localPosition);
    }

    /// <summary>
    /// On the host, the entering player is passed to the proximity sphere if one is in use, else to
    /// the vision cone. On every peer the detectors are then retired. Outside UGC it destroys the
    /// proximity sphere's object, or the vision cone's when there is no sphere, so a sphere present
    /// leaves the cone alive. In UGC both are only disabled.
    /// </summary>
    public void ZoneTrigger(ulong playerID)
    {
        if (NetworkManager.IsMultiplayerAndHost)
        {
            if (this.useProximitySphere && this.proximitySphere)
                this.proximitySphere.PlayerEnteredTrigger(playerID);
            else if (this.useVisionCone && this.visionCone)
                this.visionCone.PlayerEnteredTrigger(playerID);
        }
        if (!GameManager.IsUGC)
        {
            if (this.proximitySphere)
            {
                UnityEngine.Object.Destroy(this.proximitySphere.gameObject);
                return;
            }
            if (!this.visionCone)
                return;
            UnityEngine.Object.Destroy(this.visionCone.gameObject);
        }
        else
        {
            if (this.proximitySphere)
                this.proximitySphere.enabled = false;
            if (!this.visionCone)
                return;
            this.visionCone.enabled = false;
        }
    }

    public VoxelElement[] GetVoxelElements()
    {
        // Returns the enemy's own array rather than a copy, so callers that write to it change
        // this enemy's elements.
        return this.voxelElements;
    }

    /// <summary>
    /// An instantAttack request is one-shot: it gives a zero delay and is cleared. In any
    /// non-Normal emotional state the delay is a Lerp between the angry bounds at t = random^1.35,
    /// which skews toward the minimum. A roll of 0.5 gives t ≈ 0.39, so the delay lands 39% of the
    /// way up. Boxers scale the result. Only the Normal state re-rolls the lunge chance. In other
    /// states allowLungeNextAttack keeps its last value.
    /// </summary>
    protected virtual void SetTimeUntilNextAttack()
    {
        if (this.instantAttack)
        {
            this.instantAttack = false;
            this.timeUntilNextAttack = 0.0f;
        }
        else
        {
            this.timeUntilNextAttack = this.emotionalState != Enemy.EmotionalState.Normal ? Mathf.Lerp(Enemy.MinTimeBetweenAttacksAngry, Enemy.MaxTimeBetweenAttacksAngry, Mathf.Pow(UnityEngine.Random.value, 1.35f)) : UnityEngine.Random.Range(Enemy.MinTimeBetweenAttacks, Enemy.MaxTimeBetweenAttacks);
            if (this.boxer)
                this.timeUntilNextAttack *= Enemy.BoxerTimeBetweenAttacksMod;
        }
        if (this.emotionalState != Enemy.EmotionalState.Normal)
            return;
        this.allowLungeNextAttack = UnityEngine.Random.value < this.lungeNonAngryChance;
    }

    protected float ExtraWeaponRange()
    {
        // Unarmed enemies add no range. Armed ones add their weapon's extraWeaponRangeForEnemies.
        return !this.hasWeapon ? 0.0f : this.weapon.extraWeaponRangeForEnemies;
    }

    public virtual void StopAttacking()
    {
        // Enemies without a weapon attack through their left-hand punch weapon, so that one is the
        // one stopped.
        if (this.hasWeapon)
            this.weapon.StopAttacking();
        else
            this.leftHandPunchWeapon.StopAttacking();
        this.changingTargetWhileAttacking = false;
        this.isAttacking = false;
        // Humans and enemies without an animator keep their current culling mode. Other enemies
        // switch to EnemyFullCullMode once they stop attacking.
        if (!this.hasAnimator || this.isHuman)
            return;
        this.SetAnimatorCullingMode(Enemy.EnemyFullCullMode);
    }

    /// <summary>
    /// Returns false when the enemy should give up turning: the weapon is 2 m or more away on the
    /// ground plane (squared distance 4) and it is not a required starting weapon. Otherwise it
    /// returns true and sets facingWeapon once the enemy faces the weapon. A weapon already
    /// parented under this enemy counts as faced at once.
    /// </summary>
    protected bool RotateToFacePickup()
    {
        if (this.weaponToPickUp.transform.IsChildOf(this.transform))
        {
            this.facingWeapon = true;
            return true;
        }
        Vector3 toWeapon = this.weaponToPickUp.transform.localPosition - this.transform.localPosition;
        if (toWeapon.x * toWeapon.x + toWeapon.z * toWeapon.z >= 4f && !this.mustPickUpStartingWeapon)
            return false;
        Vector3 weaponPosition = this.weaponToPickUp.transform.localPosition;
        Vector3 ownPosition = this.transform.localPosition;
        this.dirToTarget.x = weaponPosition.x - ownPosition.x;
        this.dirToTarget.y = 0.0f;
        this.dirToTarget.z = weaponPosition.z - ownPosition.z;
        // The direction is flattened to the XZ plane and normalised by hand, so it does not depend
        // on height.
        float inverseLength = 1f / Mathf.Sqrt(this.dirToTarget.x * this.dirToTarget.x + this.dirToTarget.z * this.dirToTarget.z);
        this.dirToTarget.x *= inverseLength;
        this.dirToTarget.z *= inverseLength;
        Vector3 forward = this.transform.forward;
        // A dot product under 0.85 means the weapon is more than about 32 degrees off the forward
        // axis. The enemy then turns toward it by a step of deltaTime × agent rotation speed ×
        // stationary multiplier × stunnedSpeed degrees, so a stunned enemy, whose stunnedSpeed is
        // 0, does not turn.
        if (this.dirToTarget.x * (double)forward.x + this.dirToTarget.z * (double)forward.z < 0.85000002384185791)
        {
            if (this.dirToTarget.x != 0f || this.dirToTarget.z != 0f)
                this.transform.localRotation = Quaternion.RotateTowards(this.transform.localRotation, Quaternion.LookRotation(this.dirToTarget, PrideTor.Vector3Up), (float)((double)Time.deltaTime * this.navMeshAgent.rotationSpeed * this.stationaryRotationSpeedMultiplier * 1.0 * this.stunnedSpeed));
        }
        else
            this.facingWeapon = true;
        return true;
    }

    /// <summary>
    /// Coroutine that plays a pickup animation matched to the height of the hand-hold point, waits
    /// for it, then attaches the weapon. If the weapon is missing or already held at the start,
    /// nothing happens and pickingUpWeapon is left unchanged.
    /// </summary>
    protected IEnumerator PickUpWeapon()
    {
        if (this.weaponToPickUp != null && this.weaponToPickUp.characterHolding == null)
        {
            this.pickingUpWeapon = true;
            this.facingWeapon = false;
            Vector3 localPosition = this.transform.localPosition;
            ++localPosition.y;
            // Uses handHoldEnemyRight for a right-handed enemy picking up a weapon, or a
            // left-handed one picking up a shield. All other cases use handHoldEnemy.
            Vector3 handHoldPosition = (!this.weaponToPickUp.isShield && !this.leftHanded || this.weaponToPickUp.isShield && this.leftHanded ? this.weaponToPickUp.handHoldEnemyRight : this.weaponToPickUp.handHoldEnemy).position;
            float handHeightDifference = handHoldPosition.y - localPosition.y;
            // The hold height is compared with a point 1 unit above the enemy's origin. Within
            // 0.33 it plays the medium animation with packet code 1 and a 0.5 s wait, below it
            // plays low with code 0, and above it plays high with code 2, both with a 0.7 s wait.
            // For an enemy at y = 0 with the hold at y = 0.5, the difference is −0.5, so it plays
            // low.
            if (Mathf.Abs(handHeightDifference) < 0.33f)
            {
                Debug.DrawLine(localPosition, handHoldPosition, UnityEngine.Color.yellow, 1f);
                if (this.hasAnimator && this.thisAnimator)
                    this.thisAnimator.SetTrigger(Enemy.AnimationPickUpMedium);
                if (NetworkManager.IsMultiplayerAndHost)
                    CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, this.enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyPickupAnimation, new byte[1] { 1 });
                yield return new WaitForSeconds(0.5f);
            }
            else if (handHeightDifference < 0f)
            {
                Debug.DrawLine(localPosition, handHoldPosition, UnityEngine.Color.cyan, 1f);
                if (this.hasAnimator && this.thisAnimator)
                    this.thisAnimator.SetTrigger(Enemy.AnimationPickUpLow);
                if (NetworkManager.IsMultiplayerAndHost)
                    CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, this.enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyPickupAnimation, new byte[1]);
                yield return new WaitForSeconds(0.7f);
            }
            else
            {
                Debug.DrawLine(localPosition, handHoldPosition, UnityEngine.Color.magenta, 1f);
                if (this.hasAnimator && this.thisAnimator)
                    this.thisAnimator.SetTrigger(Enemy.AnimationPickUpHigh);
                if (NetworkManager.IsMultiplayerAndHost)
                    CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, this.enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyPickupAnimation, new byte[1] { 2 });
                yield return new WaitForSeconds(0.7f);
            }
            // Checks again after the wait, because the weapon can be destroyed or taken during the
            // animation. pickingUpWeapon is cleared either way.
            if (this.weaponToPickUp == null || this.weaponToPickUp.characterHolding != null)
            {
                this.pickingUpWeapon = false;
            }
            else
            {
                this.AddWeapon(this.weaponToPickUp);
                this.pickingUpWeapon = false;
            }
        }
    }

    /// <summary>
    /// Client side of the pickup packet: code 0 plays the low animation, 1 the medium one, and any
    /// other value the high one, matching the codes PickUpWeapon sends.
    /// </summary>
    public void ClientPlayerPickupAnimation(byte[] data)
    {
        switch (data[0])
        {
            case 0:
                if (!this.hasAnimator)
                    break;
                this.thisAnimator.SetTrigger(Enemy.AnimationPickUpLow);
                break;
            case 1:
                if (!this.hasAnimator)
                    break;
                this.thisAnimator.SetTrigger(Enemy.AnimationPickUpMedium);
                break;
            default:
                if (!this.hasAnimator)
                    break;
                this.thisAnimator.SetTrigger(Enemy.AnimationPickUpHigh);
                break;
        }
    }

    /// <summary>
    /// Chooses the best unclaimed weapon, or shield when findShield is set, within 5 m of a point
    /// 0.5 above the enemy, ignoring triggers, and claims it.
    /// </summary>
    protected void FindWeaponToPickup(bool findShield = false)
    {
        Vector3 localPosition = this.transform.localPosition;
        localPosition.y += 0.5f;
        Collider[] all = Physics.OverlapSphere(localPosition, 5f, LayerManager.UnusedWeaponsAndUnusedWeaponsCollidableMask, QueryTriggerInteraction.Ignore);
        int length = all.Length;
        int numFoundWeapons = 0;
        this.weaponToPickUp = null;
        float bestScore = 10000f;
        for (int colliderIndex = 0; colliderIndex < length; ++colliderIndex)
        {
            Weapon weapon;
            if (!findShield)
            {
                weapon = all[colliderIndex].GetComponentInParent<Weapon>();
            }
            else
            {
                weapon = all[colliderIndex].GetComponentInParent<Shield>();
            }
            // One-handed weapons, usable by either hand, are always allowed; other weapons need both arms
            // intact and a right arm that can hold a weapon.
            if (weapon && weapon.canBePickedUpByEnemies && !weapon.claimed && (weapon.weaponHoldType == Weapon.WeaponHoldType.OneHanded || this.leftArmInTact && this.rightArmInTact && this.rightArmCanHoldWeapon))
            {
                // One weapon can own several colliders, so the static foundWeapons scratch array
                // removes duplicates. The scan stops after 100 unique weapons.
                bool alreadyScored = false;
                for (int foundIndex = 0; foundIndex < numFoundWeapons; ++foundIndex)
                {
                    if (Enemy.foundWeapons[foundIndex] == weapon)
                    {
                        alreadyScored = true;
                        break;
                    }
                }
                if (!alreadyScored)
                {
                    Vector3 position = weapon.transform.position;
                    Enemy.weaponToEnemy.x = position.x - localPosition.x;
                    Enemy.weaponToEnemy.y = position.y - localPosition.y;
                    Enemy.weaponToEnemy.z = position.z - localPosition.z;
                    float horizontalDistance = Mathf.Sqrt(Enemy.weaponToEnemy.x * Enemy.weaponToEnemy.x + Enemy.weaponToEnemy.z * Enemy.weaponToEnemy.z);
                    float y = Enemy.weaponToEnemy.y;
                    float num2 = 0.0f;
                    // Lower scores win: horizontal distance plus three times the height
                    // difference, so weapons below the enemy are favoured. A weapon 2 m away and
                    // 0.5 below scores 2 − 1.5 = 0.5 and beats one 1 m away and 0.5 above, which
                    // scores 1 + 1.5 = 2.5.
                    float score = (float)((double)horizontalDistance + (double)y * 3.0 + (double)num2);
                    localPosition.y += 0.5f;
                    // A candidate also needs a clear line to it: no static geometry hit within the
                    // horizontal distance less 0.05.
                    if (score < bestScore && !Physics.Raycast(localPosition, Enemy.weaponToEnemy.normalized, horizontalDistance - 0.05f, LayerManager.StaticDefaultMask, QueryTriggerInteraction.Ignore))
                    {
                        bestScore = score;
                        this.weaponToPickUp = weapon;
                    }
                    Enemy.foundWeapons[numFoundWeapons] = weapon;
                    ++numFoundWeapons;
                    if (numFoundWeapons >= 100)
                        break;
                }
            }
        }
        // Clears the scratch slots that were used, so the shared static array holds no weapon
        // references between calls.
        for (int foundIndex = 0; foundIndex < numFoundWeapons; ++foundIndex)
            Enemy.foundWeapons[foundIndex] = null;
        if (this.weaponToPickUp == null)
            return;
        // The chosen weapon is marked claimed, so the claimed check above makes later searches by
        // other enemies skip it. The enemy gets a 5-second deadline to pick it up.
        this.facingWeapon = false;
        this.stopTryingToPickUpWeaponTime = Time.time + 5f;
        this.weaponToPickUp.claimed = true;
    }

    [ContextMenu("Explode")]
    public void Explode()
    {
        // Context-menu tests use a fixed force of 500 centred midway between the enemy's origin
        // and its shootPosition.
        this.Explode(500f, 500f, (this.transform.position + this.shootPosition.position) * 0.5f, false, false, 1f);
    }

    [ContextMenu("Explode Keep Skeleton")]
    public void ExplodeKeepSkeleton()
    {
        this.Explode(500f, 500f, (this.transform.position + this.shootPosition.position) * 0.5f, true, false, 1f);
    }

    /// <summary>
    /// Explodes the body tree rooted at the hips' voxel element into chunks, if hips exist and the
    /// enemy can explode. A nonzero keepAmount only chunks parts of the body: it skips renderer
    /// cleanup, head explosion, killing and removing vemc. Arena.BigCheer runs in every case, even
    /// when the guard fails.
    /// </summary>
    public virtual void Explode(float forceMin, float forceMax, Vector3 explosionCenter, bool keepSkeleton = false, bool keepBrain = false, float sizeModifier = 1f, float keepAmount = 0.0f)
    {
        if (this.hips && this.canExplode)
        {
            VoxelElement voxelElement;
            if (VoxelElement.GetVoxelElementFromGameObject(this.hips, out voxelElement) && voxelElement.bodyPart)
                voxelElement.ExplodeTreeIntoChunks(forceMin, forceMax, explosionCenter, keepSkeleton, keepBrain, sizeModifier, keepAmount);
            // When the skeleton is kept, non-voxel renderers are hidden. Those without children
            // are destroyed, and the array is swapped for an empty one so later passes find
            // nothing.
            if (keepSkeleton && keepAmount == 0f)
            {
                int length = this.bodyNonVoxelRenderers.Length;
                for (int index = 0; index < length; ++index)
                {
                    if (this.bodyNonVoxelRenderers[index])
                    {
                        this.bodyNonVoxelRenderers[index].enabled = false;
                        if (this.bodyNonVoxelRenderers[index].transform.childCount == 0)
                            UnityEngine.Object.Destroy(this.bodyNonVoxelRenderers[index].gameObject);
                    }
                }
                this.bodyNonVoxelRenderers = new Renderer[0];
            }
            if (keepAmount == 0f)
            {
                this.HeadExploded();
                if (!this.IsDeadOrWillDie())
                    this.Kill();
                if (this.vemc)
                {
                    UnityEngine.Object.Destroy(this.vemc);
                    this.vemc = null;
                }
            }
        }
        Arena.BigCheer();
    }

    [ContextMenu("Stun")]
    public void Stun()
    {
        // Only the first stun sets stunnedSpeed to 0, which freezes turning and link traversal
        // here, and adds the enemy to the stunned list. Every call resets stunTime to 10 and stops
        // the animator, so a repeated stun refreshes the timer without a duplicate list entry.
        if (!this.stunned)
        {
            this.stunned = true;
            this.stunnedSpeed = 0.0f;
            CharacterManager.enemiesStunned.Add(this);
        }
        this.stunTime = 10f;
        this.thisAnimatorSpeed = 0.0f;
        this.thisAnimator.speed = this.thisAnimatorSpeed;
    }

    /// <summary>
    /// Every peer clears the stun locally. Only the host or single-player instance syncs the state
    /// and removes the enemy from the stunned list.
    /// </summary>
    public void EndStun()
    {
        this.stunned = false;
        this.stunnedSpeed = 1f;
        this.stunTime = 0.0f;
        if (!NetworkManager.IsSinglePlayerOrHost)
            return;
        this.SyncEnemyState();
        CharacterManager.enemiesStunned.Remove(this);
    }

    /// <summary>
    /// Clients cannot ignite directly, so they send an empty-payload request to the host.
    /// </summary>
    public virtual void SetOnFireClient()
    {
        CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Host, null, this.enemyIndex, PTTRNet.RFCEP_RELIABLE_SetOnFire, CharacterManager.EmptyByteArray);
    }

    [ContextMenu("Set on Fire")]
    public virtual void SetOnFire()
    {
        if (!this.canSetOnFire)
            return;
        bool fireImmuneInArena = GameManager.IsArena && this.fireDamageReceivedMultiplier == 0.0;
        this.fireTimeRemaining = fireImmuneInArena ? UnityEngine.Random.Range(this.onFireTimeMin * 0.1f, this.onFireTimeMax * 0.1f) : UnityEngine.Random.Range(this.onFireTimeMin, this.onFireTimeMax);
        if (this.onFire)
            return;
        this.onFire = true;
        this.fireTimeUntilBurn = 1f;
        // Only the first ignition on the host or in single player registers the enemy as burning,
        // makes it angry, starts combat if it is alive and not already fighting, and syncs the
        // state. Visuals below are created on every peer.
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            CharacterManager.enemiesOnFire.Add(this);
            this.emotionalState = Enemy.EmotionalState.Angry;
            if (!this.isDead && !this.inCombat)
                this.StartCombat(0.3f);
            this.SyncEnemyState();
        }
        GameObject bodypartFire = EntityManager.Instance.bodypartFire;
        GameObject fireSmall = EntityManager.Instance.bodypartFireSmall;
        GameObject fireTiny = EntityManager.Instance.bodypartFireTiny;
        Transform bestPositionTransform = this.GetBestPositionTransform();
        if (bestPositionTransform)
        {
            JALVIRIOSoundManager.PlayOneShotSimple(Enemy.enemyFireStartSoundObject, bestPositionTransform.position, bestPositionTransform, false, null, null, false, false, null);
            // The looping fire sound is kept so StopFire can stop it.
            this.fireLoopSound = JALVIRIOSoundManager.PlayOneShot(Enemy.enemyFireSoundObject, bestPositionTransform.position, bestPositionTransform, 1f, 1f, 200f, 1f, true, JALVIRIOSoundManager.SoundType.Effect, true, false, null, null, true, true, false, null);
        }
        int length = this.voxelElements.Length;
        // bodypartFires is allocated once with the element count and is indexed like
        // voxelElements. StopFire nulls the slots so the array can be reused.
        if (this.bodypartFires == null)
            this.bodypartFires = new BodypartFire[length];
        for (int index = 0; index < length; ++index)
        {
            Bodypart bodyPart = this.voxelElements[index].bodyPart;
            if (bodyPart && !bodyPart.severed && (!fireImmuneInArena || bodyPart.largeFire))
            {
                // A normal enemy gets the large effect on largeFire parts and the tiny or small
                // effect elsewhere. A fire-immune arena enemy burns only its largeFire parts, and
                // those get the tiny or small effect instead of the large one.
                Transform fireTransform = UnityEngine.Object.Instantiate<GameObject>(!fireImmuneInArena && bodyPart.largeFire ? bodypartFire : (!bodyPart.tinyFire ? fireSmall : fireTiny)).transform;
                fireTransform.transform.parent = this.voxelElements[index].transform;
                fireTransform.transform.localPosition = PrideTor.Vector3Zero;
                BodypartFire elementFire = fireTransform.GetComponent<BodypartFire>();
                elementFire.SetMeshRenderer(this.voxelElements[index].GetComponent<MeshRenderer>());
                this.bodypartFires[index] = elementFire;
                this.voxelElements[index].SetOnFire();
            }
        }
    }

    [ContextMenu("Stop Fire")]
    public void StopFire()
    {
        if (!this.onFire)
            return;
        this.onFire = false;
        this.fireTimeRemaining = 0.0f;
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            this.SyncEnemyState();
            CharacterManager.enemiesOnFire.Remove(this);
        }
        this.fireLoopSound.Stop(true, false);
        Transform bestPositionTransform = this.GetBestPositionTransform();
        if (bestPositionTransform)
            JALVIRIOSoundManager.PlayOneShotSimple(Enemy.enemyFireEndSoundObject, bestPositionTransform.position, bestPositionTransform, false, null, null, false, false, null);
        int length = this.bodypartFires.Length;
        for (int index = 0; index < length; ++index)
        {
            if (this.bodypartFires[index])
            {
                this.bodypartFires[index].CleanUp();
                if (this.voxelElements[index])
                    this.voxelElements[index].onFire = false;
            }
            this.bodypartFires[index] = null;
        }
    }

    /// <summary>
    /// Client request to poison, sent to the host with an empty payload, in the same way
    /// SetOnFireClient asks for fire.
    /// </summary>
    public void ClientSetPoisoned()
    {
        CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Host, null, this.enemyIndex, PTTRNet.RFCEP_RELIABLE_SetPoisoned, CharacterManager.EmptyByteArray);
    }

    [ContextMenu("Set Poisoned")]
    public virtual void SetPoisoned()
    {
        if (!this.canPoison)
            return;
        bool poisonImmuneInArena = GameManager.IsArena && this.poisonDamageReceivedMultiplier == 0.0;
        this.poisonTimeRemaining = poisonImmuneInArena ? UnityEngine.Random.Range(this.poisonTimeMin * 0.1f, this.poisonTimeMax * 0.1f) : UnityEngine.Random.Range(this.poisonTimeMin, this.poisonTimeMax);
        if (this.poisoned)
            return;
        this.poisoned = true;
        this.poisonTimeUntilBurn = 1f;
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            CharacterManager.enemiesPoisoned.Add(this);
            this.emotionalState = Enemy.EmotionalState.Angry;
            if (!this.isDead && !this.inCombat)
                this.StartCombat(0.3f);
            this.SyncEnemyState();
        }
        GameObject bodypartPoison = EntityManager.Instance.bodypartPoison;
        GameObject poisonSmall = EntityManager.Instance.bodypartPoisonSmall;
        GameObject poisonTiny = EntityManager.Instance.bodypartPoisonTiny;
        int length = this.voxelElements.Length;
        if (this.bodypartPoisons == null)
            this.bodypartPoisons = new BodypartFire[length];
        for (int index = 0; index < length; ++index)
        {
            Bodypart bodyPart = this.voxelElements[index].bodyPart;
            if (bodyPart && !bodyPart.severed && (!poisonImmuneInArena || bodyPart.largeFire))
            {
                Transform poisonTransform = UnityEngine.Object.Instantiate<GameObject>(!poisonImmuneInArena && bodyPart.largeFire ? bodypartPoison : (!bodyPart.tinyFire ? poisonSmall : poisonTiny)).transform;
                poisonTransform.transform.parent = this.voxelElements[index].transform;
                poisonTransform.transform.localPosition = PrideTor.Vector3Zero;
                BodypartFire elementPoison = poisonTransform.GetComponent<BodypartFire>();
                elementPoison.SetMeshRenderer(this.voxelElements[index].GetComponent<MeshRenderer>());
                this.bodypartPoisons[index] = elementPoison;
                this.voxelElements[index].poisoned = true;
            }
        }
    }

    [ContextMenu("Stop Poison")]
    public void StopPoison()
    {
        if (!this.poisoned)
            return;
        this.poisoned = false;
        this.poisonTimeRemaining = 0.0f;
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            this.SyncEnemyState();
            CharacterManager.enemiesPoisoned.Remove(this);
        }
        int length = this.bodypartPoisons.Length;
        for (int index = 0; index < length; ++index)
        {
            if (this.bodypartPoisons[index])
            {
                this.bodypartPoisons[index].CleanUp();
                if (this.voxelElements[index])
                    this.voxelElements[index].poisoned = false;
            }
            this.bodypartPoisons[index] = null;
        }
    }

    /// <summary>
    /// A negative lodIndex means no bounding sphere is assigned. Otherwise the sphere follows
    /// centerPoint, with radius 2 when dead or knocked down and 1.3 otherwise, times
    /// boundingSphereScale: 1.95 and 3 at a scale of 1.5.
    /// </summary>
    public void UpdateLOD()
    {
        if (this.lodIndex < 0)
            return;
        LODCullingManager.BoundingSpheres[this.lodIndex].position = this.centerPoint;
        LODCullingManager.BoundingSpheres[this.lodIndex].radius = (this.isDead || this.IsKnockedDown ? 2f : 1.3f) * this.boundingSphereScale;
    }

    /// <summary>
    /// Clears the pending flag and has LODCullingManager re-evaluate this enemy's sphere at once.
    /// </summary>
    public void ForceCheckLOD()
    {
        this.forceCheckLOD = false;
        LODCullingManager.ForceUpdateSphere(this.lodIndex);
    }

    public virtual void WasSpawnedIn()
    {
        this.wasSpawnedIn = true;
    }

    /// <summary>
    /// Coroutine that carries the enemy across the current off-mesh link in waitTime seconds. It
    /// eases in position and adds a small hop, then hands the link back to the agent.
    /// </summary>
    protected IEnumerator CompleteOffMeshLink(float waitTime)
    {
        if (this.wasOnOffMeshLink)
        {
            RichSpecial currentLink = this.navMeshAgent.currentLink;
            Vector3 startPos = this.transform.localPosition;
            Vector3 endPos = currentLink.second.position;
            Vector3 vector3_1 = endPos - startPos;
            vector3_1.y = 0.0f;
            // The enemy takes the agent's rotation only when the horizontal offset is nonzero on
            // both the X and Z axes.
            if (vector3_1.x != 0.0 && vector3_1.z != 0.0)
                this.transform.localRotation = this.navMeshAgentTransform.localRotation;
            float valueReciprocal = 1f / waitTime;
            float t = waitTime;
            while (t > 0f)
            {
                yield return null;
                // The countdown is scaled by stunnedSpeed, so a stunned enemy stalls mid-jump.
                t -= Time.deltaTime * this.stunnedSpeed;
                // time is (t/waitTime)^2, going from 1 to 0, and Lerp(end, start, time) moves
                // quickly at first and slows near the end. With waitTime 1, after 0.3 s time is
                // 0.49, so the enemy is 51% of the way across.
                float time = Mathf.Pow(t * valueReciprocal, 2f);
                Vector3 source = Vector3.Lerp(endPos, startPos, time);
                // The hop rises by time up to 0.5 and falls by 1 − time after that, peaking 0.5
                // units up at the halfway value.
                if (time <= 0.5f)
                    source.y += time;
                else if (time < 1f)
                    source.y += 1f - time;
                if (this.navMeshAgentTransform)
                    this.Teleport(source);
                this.transform.localPosition = source;
            }
            // Snaps exactly to the link end, since the last frame can overshoot. The agent is told
            // the traversal is complete only if it is present and enabled.
            this.Teleport(endPos);
            if (this.navMeshAgent && this.navMeshAgent.enabled)
                this.navMeshAgent.CompleteLinkTraversal();
            this.wasOnOffMeshLink = false;
        }
    }

    public void MoveToTarget(Vector3 position)
    {
    }

    /// <summary>
    /// The handedness flag is always stored but reaches the animator only once it exists and is
    /// initialized.
    /// </summary>
    public void SetHandedness(bool rightHanded)
    {
        this.leftHanded = !rightHanded;
        if (!this.thisAnimator || !this.thisAnimator.isInitialized)
            return;
        this.thisAnimator.SetBool(Enemy.AnimatorParamRightHanded, rightHanded);
    }

    public virtual void ClientSyncSubState(byte[] data)
    {
        // The base version only logs a warning. An overriding class has to handle its own
        // sub-state payload.
        Debug.LogWarning("ClientSyncSubState not implemented for " + this.gameObject?.ToString());
    }

    /// <summary>
    /// Packs six bytes for the host. Bytes 0–1 hold the half-precision transition time, byte 2 the
    /// sync flag, byte 3 the global-combat flag and bytes 4–5 the half-precision alert range. Half
    /// precision rounds 0.3 to about 0.30005, while 15 survives exactly.
    /// </summary>
    public void StartCombatFromClient(float transitionTime = 0.3f, bool sync = true, float alertRange = 15f, bool startGlobalCombat = true)
    {
        byte[] numArray = new byte[6];
        Array.Copy(BitConverter.GetBytes(Mathf.FloatToHalf(transitionTime)), 0, numArray, 0, 2);
        numArray[2] = sync ? (byte)1 : (byte)0;
        numArray[3] = startGlobalCombat ? (byte)1 : (byte)0;
        Array.Copy(BitConverter.GetBytes(Mathf.FloatToHalf(alertRange)), 0, numArray, 4, 2);
        CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Host, null, this.enemyIndex, PTTRNet.RFCEP_RELIABLE_SyncStartCombat, numArray);
    }

    public void SyncStartCombat(byte[] data)
    {
        // Unpacks the layout built by StartCombatFromClient. A 1 in byte 3 also starts combat
        // globally after this enemy's own StartCombat.
        this.StartCombat(Mathf.HalfToFloat(BitConverter.ToUInt16(data, 0)), data[2] == 1, Mathf.HalfToFloat(BitConverter.ToUInt16(data, 4)));
        if (data[3] == 1)
            EntityManager.StartCombat();
    }
}
