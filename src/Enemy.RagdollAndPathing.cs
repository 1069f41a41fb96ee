/*
 * Runs an enemy's knockdown and recovery cycle, its face materials and its nav-agent movement.
 * DoKnockdown turns the physics ragdoll on through DoEnableRagdoll. On the host or in single
 * player it also starts RecoverFromKnockdown, which waits out knockedDownTime and the hips'
 * motion, then calls DisableRagdoll. DisableRagdoll, which in multiplayer also tells the other
 * peers, leads to DoDisableRagdoll and the ResumeCharacter coroutine that hands control back to
 * the nav agent. Path requests go through SetDestination and RecalculatePath, which only the host
 * or a single-player game may run, and faces are byte ids from Face chosen by SetFace and the
 * wince coroutine.
 */
using System.Collections;
using UnityEngine;

public partial class Enemy : MonoBehaviour, IEnemyTarget
{
    /// <summary>
    /// Starts a knockdown and reports whether it was taken locally. It returns false when the enemy
    /// can't be knocked down and isn't entangled, or isn't human, and also on the two client-origin
    /// multiplayer paths below; every other path returns true. An entangled enemy that can't be
    /// knocked down is only frozen in place, not ragdolled.
    /// </summary>
    [Beebyte.Obfuscator.Skip]
    protected bool DoKnockdown(Vector3 applyForce, Vector3 forceAtPosition, bool fromClient)
    {
        // Reads as (!canBeKnockedDown && !isEntangled) || !isHuman, since && binds tighter than
        // ||: a non-human is always refused, and a human is accepted if either flag allows it.
        if (!canBeKnockedDown && !isEntangled || !isHuman)
            return false;

        if (canBeKnockedDown)
        {
            // A client-raised knockdown on a non-host peer is not acted on here.
            if (fromClient && NetworkManager.IsMultiplayerAndNotHost)
                return false;

            // On the host, a knockdown reported by a client is passed to Knockdown with fromClient
            // set to false, and this peer is marked as not controlling the ragdoll; the method
            // still returns false.
            if (fromClient && NetworkManager.IsMultiplayerAndHost)
            {
                Knockdown(applyForce, forceAtPosition, false);
                thisPlayerIsRagdollController = false;
                return false;
            }

            // Under the zero-gravity modifier a knockdown kills the enemy, and the rest of the
            // method still runs afterwards.
            if (LevelModifiers.ZeroG)
                Kill();

            Arena.SmallCheer(); //cheer

            // Drops the claim on any weapon this enemy meant to pick up and forgets it.
            if (weaponToPickUp)
            {
                weaponToPickUp.claimed = false;
                weaponToPickUp = null;
            }

            // A client only shows the ragdoll. It sets no random KO time and starts no recovery
            // coroutine, since RecoverFromKnockdown and DisableRagdoll act only on the host or in
            // single player.
            if(NetworkManager.IsMultiplayerAndNotHost)
            {
                knockedDownTime = 1000f;   //long hack for immediate kievmode.  will be reset when actually needed either resume or server update
                EnableRagdoll(applyForce, forceAtPosition, true);
            } else
            {
                // On the host or in single player, being knocked down pulls the enemy into combat,
                // and unless everyone ignores it, the EntityManager combat state too.
                if (!inCombat)
                    StartCombat(0, true);

                if(!everyoneIgnoresThisGuy)
                    EntityManager.StartCombat();

                ResetImpactForce();

                // Weapon and shield are dropped only when dropsWeaponOnKnockDown is set, which
                // defaults to true.
                if (dropsWeaponOnKnockDown)
                {
                    DropWeapon();
                    DropShield();
                }

                // An enemy that was ragdolled at start gets no KO timer, force or recovery routine
                // here.
                if(!ragdolledAtStart)
                {
                    // With the default koTimeMin 4 and koTimeMax 7, the enemy stays down for a
                    // random 4 to 7 seconds before RecoverFromKnockdown may let it up.
                    knockedDownTime = Random.Range(koTimeMin, koTimeMax);

                    // Only upward force is scaled by 1.5. Downward and
                    // horizontal components pass through unchanged.
                    if (applyForce.y > 0)
                        applyForce.y *= 1.5f;

                    // force true makes DoEnableRagdoll run its full setup even if the ragdoll is
                    // already on.
                    EnableRagdoll(applyForce, forceAtPosition, true);

                    //start routine to get up
                    if (recoverFromKnockdownRoutine != null)
                        StopCoroutine(recoverFromKnockdownRoutine);
                    // The handle is kept so a later knockdown can stop this routine before
                    // starting its own, so the count restarts from the new knockedDownTime.
                    recoverFromKnockdownRoutine = StartCoroutine(RecoverFromKnockdown());
                }
            }

        } else //just stop them and let them be taken out
        {
            if (weaponToPickUp)
            {
                weaponToPickUp.claimed = false;
                weaponToPickUp = null;
            }

            knockedDownTime = 1000; //long hack for immediate kievmode.  will be reset when actually needed either resume or server update

            // Speed 0 freezes the current pose instead of ragdolling, and the cached
            // thisAnimatorSpeed is set to match.
            if (thisAnimator)
            {
                thisAnimatorSpeed = 0;
                thisAnimator.speed = thisAnimatorSpeed;
            }

            // Any off-mesh link traversal is completed before the claimed path is released and the
            // path cleared, then the agent is switched off so it no longer moves the body.
            // DoEnableRagdoll, StopMoving and ClearPath use the same order.
            if (navMeshAgent)
            {
                if (wasOnOffMeshLink)
                {
                    navMeshAgent.CompleteLinkTraversal();
                    wasOnOffMeshLink = false;
                }

                if (navSeeker)
                    navSeeker.ReleaseClaimedPath();

                navMeshAgent.ClearPath();
                navMeshAgent.enabled = false;
                navAgentActivated = false;
            }

            // ResumeCharacter is the place in this file that turns the avoidance controller and
            // agent back on.
            if (rvoController)
                rvoController.enabled = false;
        }

        return true;
    }

    /// <summary>
    /// Only acts when the enemy has a capsule collider; otherwise the call does nothing.
    /// </summary>
    public void SetCapsuleCollider(bool turnOn)
    {
        if (hasCapsuleCollider)
            capsuleCollider.enabled = turnOn;
    }

    /// <summary>
    /// Makes every intact body-part voxel collide physically for a short time.
    /// disableForcedProximityCollisionInFrames is set to 2, voxels outside player range get
    /// proximity collision switched on, and every intact voxel gets SetForceTempPhysicsCollision
    /// with 5. Severed parts and null entries are skipped.
    /// </summary>
    public void ForceEnableProximityCollision()
    {
        disableForcedProximityCollisionInFrames = 2;

        if(voxelElements != null)
        {
            for (int i = 0, l = voxelElements.Length; i < l; i++)
            {
                VoxelElement voxel = voxelElements[i];

                if (!voxel)
                    continue;

                if(voxel.bodyPart && !voxel.bodyPart.severed)
                {
                    if (!voxel.inPlayerRange)
                        voxel.EnableProximityCollision();

                    voxel.SetForceTempPhysicsCollision(5f);
                }
            }
        }
    }

    /// <summary>
    /// Thin wrapper that forwards all arguments to DoEnableRagdoll.
    /// </summary>
    protected void EnableRagdoll(Vector3 applyForce, Vector3 forceAtPosition, bool force = false)
    {
        DoEnableRagdoll(applyForce, forceAtPosition, force);
    }

    /// <summary>
    /// Puts the enemy into ragdoll. Attack and reaction flags are cleared and the knockdown flag
    /// and animator bool are set first, so they hold even on the early-return path. A second call
    /// without force while already ragdolled only adds the new force, skipping the collider, voxel,
    /// face and nav changes.
    /// </summary>
    [Beebyte.Obfuscator.Skip]
    protected void DoEnableRagdoll(Vector3 applyForce, Vector3 forceAtPosition, bool force = false)
    {
        if (isAttacking)
            StopAttacking();

        inFaceClutchAnimation = false;
        inArmCutAnimation = false;
        inShieldStaggerAnimation = false;
        isInKnockdownAnimation = true;

        if(hasAnimator && thisAnimator.isActiveAndEnabled)
            thisAnimator.SetBool(AnimationInKnockdown, true);

        navMeshAgent.tempNoGravity = true;

        // At an LOD level above 5 the main rigidbody can be missing, and it is rebuilt here when
        // it is.
        if (lodDistance > 5 && thisRigidbody == null)
            RecreateRigidbody();

        if (!force && ragdoll.state == Ragdoll.RagdollState.ragdolled)
        {
            if(applyForce.sqrMagnitude != 0)
                ragdoll.ApplyForceToRagdoll(applyForce, forceAtPosition);

            ImmediateCombatAnimation(true);
            return;
        }

        // The character capsule is switched off while the limbs simulate.
        SetCapsuleCollider(false);

        if (voxelElements != null)
        {
            for (int i = 0, l = voxelElements.Length; i < l; i++)
            {
                VoxelElement voxel = voxelElements[i];

                if (!voxel)
                    continue;

                if (voxel.bodyPart && !voxel.bodyPart.severed)
                {
                    // Each intact part separates its extra objects, and parts outside player range
                    // get proximity collision switched on.
                    voxel.SeparateExtraObjects();

                    if (!voxel.inPlayerRange)
                        voxel.EnableProximityCollision();
                }
            }
        }

        if (!force)
            ragdoll.Ragdolled = true;
        else
            ragdoll.ForceRagdoll();

        // A zero force vector is skipped rather than applied; sqrMagnitude avoids a square root.
        if (applyForce.sqrMagnitude != 0)
            ragdoll.ApplyForceToRagdoll(applyForce, forceAtPosition);

        // A running wince keeps its own face; otherwise the face shows dead or hit depending on
        // isDead.
        if(!isWincing)
            SetFace(isDead ? Face.Dead : Face.Hit);

        if (navMeshAgent)
        {
            if (wasOnOffMeshLink)
            {
                navMeshAgent.CompleteLinkTraversal();
                wasOnOffMeshLink = false;
            }

            if (navSeeker)
                navSeeker.ReleaseClaimedPath();

            navMeshAgent.ClearPath();
            navMeshAgent.enabled = false;
            navAgentActivated = false;
        }

        if (rvoController)
            rvoController.enabled = false;

        ImmediateCombatAnimation(true);
    }

    /// <summary>
    /// Ends a knockdown. Only the host or a single-player game acts. In multiplayer the host first
    /// sends a reliable EnemyDisableRagdoll packet with an empty payload to the other peers, then
    /// runs DoDisableRagdoll locally. On a client the call does nothing.
    /// </summary>
    protected void DisableRagdoll()
    {
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            if(NetworkManager.IsMultiplayer)
                CharacterManager.SendEnemyPacket(true,
                                                 NetworkManager.SendTarget.Others,
                                                 null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyDisableRagdoll, CharacterManager.EmptyByteArray);

            DoDisableRagdoll();
        }
    }

    /// <summary>
    /// Returns the enemy from ragdoll to animation. knockedDownTime is zeroed, the ragdoll is
    /// turned off, agent gravity is restored and ResumeCharacter is started to hand control back
    /// once the blend is done. Intact voxels outside player range have their proximity collision
    /// switched off again, undoing what DoEnableRagdoll turned on.
    /// </summary>
    [Beebyte.Obfuscator.Skip]
    public void DoDisableRagdoll()
    {
        thisPlayerIsRagdollController = false;
        knockedDownTime = 0;

        if (hasRagdoll)
            ragdoll.Ragdolled = false;

        if (navMeshAgent)
            navMeshAgent.tempNoGravity = false;

        StartCoroutine(ResumeCharacter());

        // The handedness bool is set from leftHanded each time the enemy gets up.
        if (hasAnimator && thisAnimator.isActiveAndEnabled)
            thisAnimator.SetBool(AnimatorParamRightHanded, !leftHanded);

        if (voxelElements != null)
        {
            for (int i = 0, l = voxelElements.Length; i < l; i++)
            {
                if (voxelElements[i] && voxelElements[i].bodyPart && !voxelElements[i].bodyPart.severed && !voxelElements[i].inPlayerRange)
                    voxelElements[i].DisableProximityCollision();
            }
        }
    }

    /// <summary>
    /// Host-side timer that keeps the enemy down. With hips, it waits until knockedDownTime is used
    /// up and the hips have slowed below MinVelocityMagSqrForRecover; without hips, only the timer
    /// counts. It stops without getting up if the enemy dies, and otherwise ends with
    /// DisableRagdoll.
    /// </summary>
    protected IEnumerator RecoverFromKnockdown()
    {
        if (NetworkManager.IsMultiplayerAndNotHost)
        {
            Debug.Log("client shouldnt get here (RecoverFromKnockdown)");
            yield break;
        }

        SetTimeUntilNextAttack();

        // The hips rigidbody is looked up again on each run, and it is set to null when there are
        // no hips.
        if (hips != null)
            hipsRigidbody = hips.GetComponent<Rigidbody>();
        else
            hipsRigidbody = null;

        if (hipsRigidbody != null)
        {
            // Escape limit for a body that never settles. With koTimeMax 7 this is -14, so once
            // knockedDownTime has fallen below -14 the loop ends even while the hips still move.
            float forceBreakTime = koTimeMax * -2f;

            while (knockedDownTime > 0f || (hipsRigidbody.velocity.sqrMagnitude > MinVelocityMagSqrForRecover))
            {
                if (knockedDownTime < forceBreakTime)
                    break;

                yield return null;

                // Checked after the yield because the enemy can die, or its hips rigidbody can be
                // destroyed, during the frame.
                if (isDead || hipsRigidbody == null)
                    yield break;
            }
        } else
        {
            while (knockedDownTime > 0f)
            {
                if (isDead) //check just in case for bad particle ragdoll hips
                    yield break;

                yield return null;
            }
        }

        if (isDead)
            yield break;

        DisableRagdoll();
    }

    /// <summary>
    /// Runs after DoDisableRagdoll. It waits frame by frame for the ragdoll to report the animated
    /// state, then waits the delay below before giving control back, and it stops early if the
    /// enemy dies.
    /// </summary>
    protected IEnumerator ResumeCharacter()
    {
        while (ragdoll.state != Ragdoll.RagdollState.animated)
        {
            if (isDead)
                yield break;

            yield return null;
        }

        // After the ragdoll blends back, the enemy waits 1.5 seconds before
        // clearing the knockdown animation.
        yield return new WaitForSeconds(1.5f);

        isInKnockdownAnimation = false;

        if(hasAnimator && thisAnimator.isActiveAndEnabled)
            thisAnimator.SetBool(AnimationInKnockdown, false);

        if (isDead)
            yield break;

        // The ragdoll may have been turned back on during the 1.5 second wait, so the agent and
        // avoidance are re-enabled only if it is still animated. The host restores pathing, while
        // a client instead teleports to its current local position.
        if (ragdoll.state == Ragdoll.RagdollState.animated)
        {
            Vector3 restingPos = transform.localPosition;

            SetFace(emotionalState == EmotionalState.Normal ? Face.Normal : Face.Angry);

            if (NetworkManager.IsSinglePlayerOrHost)
            {
                if (rvoController)
                    rvoController.enabled = true;

                if (navMeshAgent)
                    navMeshAgent.enabled = true;

                navAgentActivated = true;
            } else
            {
                Teleport(restingPos);
            }
        }

        // The path is recomputed from the agent transform whether or not the state check above
        // passed.
        if (navMeshAgent)
            navMeshAgent.UpdatePath(navMeshAgentTransform.localPosition);

        // A detection sound plays only for a living enemy in combat whose target is a player.
        if (inCombat && !isDead && hasTarget && target.IsAPlayer())
            PlayDetectionSound();
    }

    /// <summary>
    /// Shows a hit or pain face for a random time plus extraTime. The remaining time is replaced,
    /// not added, so a new wince can shorten one in progress. A new WinceFace coroutine starts only
    /// when none is running, when allowDead is set, or to upgrade a running plain wince to the pain
    /// face; otherwise the running coroutine just reads the new time. Dead enemies are ignored
    /// unless allowDead is set.
    /// </summary>
    public void Wince(bool painFace = false, bool allowDead = false, float extraTime = 0f)
    {
        if (isDead && !allowDead)
            return;

        winceTimeRemaining = (painFace ? Random.Range(WincePainTimeMin, WincePainTimeMax) : Random.Range(WinceTimeMin, WinceTimeMax)) + extraTime;

        if (!isWincing || allowDead || (painFace && !isWincingWithSound))
        {
            if(isWincing)
                StopCoroutine(winceRoutine);

            winceRoutine = StartCoroutine(WinceFace(painFace, allowDead));
        }
    }

    /// <summary>
    /// Counts winceTimeRemaining down by deltaTime times stunnedSpeed, so at stunnedSpeed 0.5 a 1
    /// second wince lasts 2 seconds. At the end, a standing living enemy returns to its normal or
    /// angry face, a knocked-down one keeps the hit face, and a dead one gets the dead face.
    /// </summary>
    protected IEnumerator WinceFace(bool painFace, bool allowDead)
    {
        isWincing = true;
        isWincingWithSound = painFace;

        SetFace(painFace ? Face.Pain : Face.Hit);

        while (winceTimeRemaining > 0f)
        {
            if (isDead && !allowDead)
                yield break;

            winceTimeRemaining -= Time.deltaTime * 1f * stunnedSpeed;

            yield return null;
        }

        if (!isDead && !IsKnockedDown)
            SetFace(emotionalState == EmotionalState.Normal ? Face.Normal : Face.Angry);
        else
            SetFace(IsKnockedDown ? Face.Hit : Face.Dead);

        isWincing = false;
    }

    /// <summary>
    /// Face ids (currentFaceType): the order of the face slots face, faceWince, faceMad, faceDead,
    /// faceBlink and facePain. BlinkUpdate uses 0, 2 and 4 directly.
    /// </summary>
    public static class Face
    {
        public const byte Normal = 0, Hit = 1, Angry = 2, Dead = 3, Blink = 4, Pain = 5;
    }

    /// <summary>
    /// Sets the face locally; in multiplayer the host also calls SyncEnemyEmotionalState so the
    /// change reaches the peers.
    /// </summary>
    protected virtual void SetFace(byte faceType)
    {
        DoSetFace(faceType);

        if (NetworkManager.IsMultiplayerAndHost)
            SyncEnemyEmotionalState();
    }

    /// <summary>
    /// Swaps the shared material on every head renderer to the one for faceType. Nothing changes,
    /// not even currentFaceType, while SuperhotMaterials.DoSuperhot or applyingAppearance is set.
    /// An id outside 0 to 5 is stored but changes no material.
    /// </summary>
    protected virtual void DoSetFace(byte faceType)
    {
        if (SuperhotMaterials.DoSuperhot || applyingAppearance)
            return;

        currentFaceType = faceType;

        for (int i = 0, l = headRenderers.Length; i < l; i++)
        {
            Renderer headRend = headRenderers[i];

            if (!headRend)
                continue;

            if (faceType == Face.Normal)
                headRend.sharedMaterial = headMaterialGroup.face;
            else if (faceType == Face.Hit)
                headRend.sharedMaterial = headMaterialGroup.faceWince;
            else if (faceType == Face.Angry)
                headRend.sharedMaterial = headMaterialGroup.faceMad;
            else if (faceType == Face.Dead)
                headRend.sharedMaterial = headMaterialGroup.faceDead;
            else if (faceType == Face.Blink)
                headRend.sharedMaterial = headMaterialGroup.faceBlink;
            else if (faceType == Face.Pain)
                headRend.sharedMaterial = headMaterialGroup.facePain;
        }
    }
    
    /// <summary>
    /// Assigns one shared material to every voxel element's renderer, skipping elements that have
    /// no renderer.
    /// </summary>
    public void ChangeVoxelMaterials(Material material)
    {
        for (int i = 0, l = voxelElements.Length; i < l; i++)
        {
            // set to renderer
            Renderer voxelRend = voxelElements[i].GetComponent<Renderer>();

            if(voxelRend)
                voxelRend.sharedMaterial = material;
        }
    }

    /// <summary>
    /// Requests a move to destination when the agent is enabled. When GameManager.IsBeneath is set,
    /// enemies far from the players are held first. The path is rebuilt only when destination has
    /// moved more than 0.1 units from the one last sent by RecalculatePath; otherwise a fast fall
    /// is handled.
    /// </summary>
    public virtual void SetDestination(Vector3 destination)
    {
        if (navMeshAgent && navMeshAgent.enabled)
        {
            if (GameManager.IsBeneath) //if beneath and too far from the other players, don't move
            {
                Vector3 myPos = transform.localPosition;
                // Squared distance to the nearest other player. An LOD level under 5 counts as
                // close. In single player at LOD 5 or more no players are checked, so the distance
                // stays infinite and the enemy is treated as out of range.
                float plDistSqr = float.PositiveInfinity;

                if (lodDistance < 5)
                {
                    plDistSqr = 0;
                } else if (NetworkManager.IsMultiplayer)
                {
                    for (int i = 0, l = NetworkManager.Instance.numPlayers; i < l; i++)
                    {
                        if (i == NetworkManager.OurPlayerListIndex)
                            continue;

                        Vector3 pos = NetworkManager.ConstantPlayerPositions[i];
                        float dist = PrideTor.DistanceSqr(myPos.x, myPos.y, myPos.z,
                                                         pos.x, pos.y, pos.z);

                        if (dist < plDistSqr)
                            plDistSqr = dist;
                    }
                }

                // 8100 is 90 squared, so the limit is 90 units. Beyond it the enemy drops a player
                // target, locks its avoidance controller and returns without storing destination.
                if (plDistSqr > 8100)
                {
                    outsideMoveRange = true;

                    if (hasTarget && Target.IsAPlayer())
                        Target = null;

                    if (rvoController)
                        rvoController.locked = true;

                    return;
                }
                else
                {
                    if (rvoController)
                        rvoController.locked = false;

                    outsideMoveRange = false;
                }
            }

            // Compared with lastDestinationUsed, which only RecalculatePath updates, so small
            // changes add up against the last destination actually sent. From (0,0,0) to
            // (0.05,0,0.05) the squared distance is 0.005, under 0.01, so no new path is made; a
            // later call at (0.1,0,0.1) gives 0.02 and does recalculate.
            float xDiff = destination.x - lastDestinationUsed.x;
            float yDiff = destination.y - lastDestinationUsed.y;
            float zDiff = destination.z - lastDestinationUsed.z;

            hasMoved = true;
            this.destination = destination;

            if ((xDiff*xDiff + yDiff*yDiff + zDiff*zDiff) > 0.1f * 0.1f)
            {
                RecalculatePath();
            }
            else
            {
                Vector3 currentVelocity = navMeshAgent.Velocity;

                // For a downward speed above 20 while still moving sideways, the enemy is nudged
                // 0.1 to 0.3 units along its horizontal velocity and 0.05 to 0.2 units up, then
                // the path is rebuilt.
                if(currentVelocity.y < -20f)
                {
                    if (Mathf.Abs(currentVelocity.x) > 0.01f || Mathf.Abs(currentVelocity.z) > 0.01f)
                    {
                        currentVelocity.y = 0;
                        Vector3 teleportPos = transform.localPosition + (currentVelocity.normalized * Random.Range(0.1f, 0.3f));
                        teleportPos.y += Random.Range(0.05f, 0.2f);
                        Teleport(teleportPos);
                        RecalculatePath();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resumes movement at speedMod unless the enemy is entangled.
    /// </summary>
    public virtual void StartMoving()
    {
        //don't want to move when entangled
        if (isEntangled)
            return;

        hasMoved = true;

        if (stopped) //wait until afer this so we move away a little
            SyncEnemyState();

        stopped = false;

        // The agent transform takes the body's current rotation, so movement starts from the way
        // the enemy already faces.
        if (navMeshAgentTransform)
            navMeshAgentTransform.localRotation = transform.localRotation;

        if (navMeshAgent)
            SetSpeed(speedMod);
    }

    /// <summary>
    /// Halts the agent with speed 0. With clearPath false the path is kept, but the off-mesh link
    /// is still completed and the claimed path released.
    /// </summary>
    public void StopMoving(bool clearPath = true)
    {
        stopped = true;

        if (navMeshAgent)
        {
            SetSpeed(0);

            if (wasOnOffMeshLink)
            {
                navMeshAgent.CompleteLinkTraversal();
                wasOnOffMeshLink = false;
            }

            if (navSeeker)
                navSeeker.ReleaseClaimedPath();

            if(clearPath)
                navMeshAgent.ClearPath();
        }
    }

    /// <summary>
    /// Drops the current path without changing speed or the stopped flag, in the same link, claim,
    /// clear order as StopMoving.
    /// </summary>
    public void ClearPath()
    {
        if (navMeshAgent)
        {
            if (wasOnOffMeshLink)
            {
                navMeshAgent.CompleteLinkTraversal();
                wasOnOffMeshLink = false;
            }

            if (navSeeker)
                navSeeker.ReleaseClaimedPath();

            navMeshAgent.ClearPath();
        }
    }

    /// <summary>
    /// Host only. Sets the agent's target to destination, updates the path from the agent
    /// transform's local position, and records destination as lastDestinationUsed for
    /// SetDestination's 0.1 unit check. Nothing happens while the agent is disabled.
    /// </summary>
    public void RecalculatePath()
    {
        if (NetworkManager.IsMultiplayerAndNotHost)
        {
            Debug.LogError("Enemy code shouldn't reach RecalculatePath if not host");
            return;
        }

        if (navMeshAgent.enabled)
        {
            navMeshAgent.useTargetPosition = true;
            navMeshAgent.targetPosition = destination;

            navMeshAgent.UpdatePath(navMeshAgentTransform.localPosition);

            lastDestinationUsed = destination;
        }
    }

    /// <summary>
    /// Empty handler that takes a finished path and does nothing with it.
    /// </summary>
    [Beebyte.Obfuscator.SkipRename]
    protected void OnPathCalculationComplete(Pathfinding.Path p)
    {
    }

    /// <summary>
    /// Turns a stopped enemy on the spot toward its target, in the horizontal plane only. It does
    /// nothing while the enemy is stunned, moving, lunging, switching target mid-attack, picking up
    /// a weapon or without a target.
    /// </summary>
    public virtual void RotateWhileStoppedUpdate()
    {
        if (!stunned && stopped && !IsLunging && !changingTargetWhileAttacking && (hasTarget) && !pickingUpWeapon && !mustPickUpStartingWeapon)
        {
            Vector3 targetPos = target.GetTargetPosition();
            Vector3 myPos = transform.localPosition;

            dirToTarget.x = (targetPos.x - myPos.x);
            dirToTarget.y = 0;
            dirToTarget.z = (targetPos.z - myPos.z);

            // A zero horizontal offset is skipped, since there is no direction to normalise or
            // look along.
            if (dirToTarget.x != 0 || dirToTarget.z != 0)
            {
                float normal = 1f / Mathf.Sqrt(dirToTarget.x * dirToTarget.x + dirToTarget.z * dirToTarget.z);
                dirToTarget.x *= normal;
                dirToTarget.z *= normal;

                Quaternion currentRot = transform.localRotation;
                Quaternion lookTarget = Quaternion.LookRotation(dirToTarget, PrideTor.Vector3Up);

                if (stopped)
                {
                    float dot = Quaternion.Dot(currentRot, lookTarget);

                    // q and -q are the same rotation, so a dot near either +1 or -1 means the
                    // enemy already faces the target; inside that band it turns. The step in
                    // degrees is deltaTime times the agent's rotationSpeed times 3 times
                    // stunnedSpeed, so an agent rotationSpeed of 120 turns 360 degrees a second at
                    // stunnedSpeed 1.
                    if (dot < 0.9998f && dot > -0.9998f)
                    {
                        Quaternion newRot = Quaternion.RotateTowards(currentRot, lookTarget, Time.deltaTime * navMeshAgent.rotationSpeed * stationaryRotationSpeedMultiplier * 1f * stunnedSpeed);

                        transform.localRotation = newRot;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pulls nearby idle enemies into combat. Colliders on the animating voxel layer within range
    /// go into the shared AlertEnemiesBuffer, so the number of hits is limited by its size. Each
    /// living enemy not yet in combat is alerted when no static geometry lies between the two
    /// look-at positions.
    /// </summary>
    protected virtual void AlertEnemiesInRange(float range)
    {
        Vector3 myPos = GetTargetLookAtPosition();
        int hits = Physics.OverlapSphereNonAlloc(myPos, range, AlertEnemiesBuffer, LayerManager.VoxelObjectAnimatingMask, QueryTriggerInteraction.Ignore);

        for (int i = 0; i < hits; i++)
        {
            Collider hitCol = AlertEnemiesBuffer[i];
            Rigidbody hitRB = hitCol.attachedRigidbody;

            if (hitRB)
            {
                Enemy en = hitRB.GetComponent<Enemy>();

                if (en && !en.isDead && !en.InCombat())
                {
                    Vector3 targetPos = en.GetTargetLookAtPosition();
                    Vector3 difference = (targetPos - myPos);
                    float distance = difference.magnitude;
                    difference /= distance;

                    // The ray stops 1 unit short of the other enemy. The host calls StartCombat
                    // and a client uses StartCombatFromClient; both get 0.3 as the first argument
                    // and 60 percent of the range, so range 10 passes 6.
                    if (!Physics.Raycast(myPos, difference, distance - 1f, LayerManager.StaticDefaultMask, QueryTriggerInteraction.Ignore))
                    {
                        if(NetworkManager.IsSinglePlayerOrHost)
                            en.StartCombat(0.3f, true, range * 0.6f);
                        else
                            en.StartCombatFromClient(0.3f, true, range * 0.6f);
                    }
                }
            }
        }
    }

    public virtual void ClearArenaStuff()
    {
    }

    /// <summary>
    /// Sets the layer on the object and its children in GetComponentsInChildren order, root first.
    /// The first transform with a VoxelWeapon ends the whole walk, so it and every transform after
    /// it keep their layer; if the root holds one, nothing changes.
    /// </summary>
    protected static void SetLayerRecursive(GameObject gameobject, int layer)
    {
        Transform[] children = gameobject.GetComponentsInChildren<Transform>();

        for (int i = 0, l = children.Length; i < l; i++)
        {
            if (children[i].GetComponent<VoxelWeapon>())
                return;
            children[i].gameObject.layer = layer;
        }
    }

    /// <summary>
    /// Editor context-menu action that calls Setup on every connected transform of every
    /// VoxelObject below this enemy.
    /// </summary>
    [ContextMenu("SetupVoxelObjectValues")]
    protected void SetupVoxelObjectValues()
    {
        var voxelObjects = GetComponentsInChildren<VoxelObject>();

        for (int k = 0, vol = voxelObjects.Length; k < vol; k++)
        {
            for (int i = 0; i < voxelObjects[k].connectedTransforms.Length; i++)
                voxelObjects[k].connectedTransforms[i].Setup();
        }
    }

    /// <summary>
    /// Debug drawing. In play mode an enemy hidden by LOD shows a red unit cube, and a visible one
    /// shows a sphere coloured by DebugColours[lodDistance] with radius 1.3, or 2 when dead or
    /// knocked down, times boundingSphereScale. In edit mode a magenta line joins the head, or the
    /// enemy itself, to sittingOnWeapon.
    /// </summary>
    protected virtual void OnDrawGizmos()
    {
        bool isPlaying = Application.isPlaying;

        if (isPlaying)
        {
            if (!lodIsVisible)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawWireCube(centerPoint, Vector3.one);
            }
            else if (lodDistance >= 0)
            {
                Gizmos.color = DebugColours[lodDistance];
                Gizmos.DrawWireSphere(centerPoint, ((isDead || IsKnockedDown ? 2f : 1.3f)) * boundingSphereScale);
            }
        }

        if (!isPlaying && sittingOnWeapon)
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawLine((headTransform ?? transform).position, sittingOnWeapon.transform.position);
        }
    }
    
    /// <summary>
    /// Equals (1 - cos 2πt) / 2, a smooth bump that repeats every 1: t 0 gives 0, t 0.25 gives 0.5,
    /// t 0.5 gives 1, and t 1 is back to 0.
    /// </summary>
    protected static float SmoothCos(float t)
    {
        return 1f - (Mathf.Cos((t + 1f) * Mathf.PI * 2f) + 1f) * 0.5f;
    }

    protected bool getMaxSpeedFromDifficultyManager = true;
    public float maxSpeed = DifficultyManager.StandardEnemyMoveSpeed;
    /// <summary>
    /// Equals 1 / 5.5, matching standardSpeed below.
    /// </summary>
    protected float MaxSpeedRCP = 0.18181819f;

    private EnemyAppearanceRNG appearanceRNG = new EnemyAppearanceRNG();

    public int faction = -1;
    public int onFirstKillMakeFactionFriendly = -1;
    public int onSaveTargetMakeFactionFriendly = -1;

    [System.NonSerialized]
    public float health = 1;
    [System.NonSerialized]
    public float overrideSpeed = -1;
    [System.NonSerialized]
    public float attackDamageMultiplier = 1;
    [System.NonSerialized]
    public float attackSpeedMultiplier = 1;
    [System.NonSerialized]
    public float thrownDamageMultiplier = 1;
    [System.NonSerialized]
    public float enemyReceivedDamageMultiplier = 1;
    [System.NonSerialized]
    public float fireDamageReceivedMultiplier = 1;
    [System.NonSerialized]
    public float poisonDamageReceivedMultiplier = 1;
    [System.NonSerialized]
    public bool canBeKnockedDown = true;
    [System.NonSerialized]
    public float knockbackMultiplier = 1;
    [System.NonSerialized]
    public bool dropsWeaponOnKnockDown = true;
    [System.NonSerialized]
    public bool canPickUpWeapons = true;
    [System.NonSerialized]
    public bool addPowerOnDeath = true;
    [System.NonSerialized]
    public float swingEverySeconds = -1f;
    protected float timeUntilForcedSwing = -1f;
    [System.NonSerialized]
    public float stopChasingPlayerAfterTime = -1f;
    [System.NonSerialized]
    public float timeUntilStopChasingPlayer = -1f;
    [System.NonSerialized]
    public float powerToAddOnDeath = 2;
    [System.NonSerialized]
    public int energyDropMin = 1;
    [System.NonSerialized]
    public int energyDropMax = 1;

    /// <summary>
    /// Random knockdown duration range in seconds used by DoKnockdown; koTimeMax also sets
    /// RecoverFromKnockdown's escape limit at -2 times koTimeMax.
    /// </summary>
    [System.NonSerialized]
    public float koTimeMin = 4.0f;
    [System.NonSerialized]
    public float koTimeMax = 7.0f;

    [System.NonSerialized]
    public float visionConeRange = 20f;
    [System.NonSerialized]
    public float proximitySphereRange = 5f;

    [System.NonSerialized]
    public bool canFaceHold = true;

    [System.NonSerialized]
    public bool canArmCutReact = true;

    [System.NonSerialized]
    public float rotationSpeed = 120f;

    [System.NonSerialized]
    public int beneathIntensityTier = 3;

    [System.NonSerialized]
    public bool canPlantBombExplode = true;
    
    [System.NonSerialized]
    public bool canKnockdownFromImpacter = true;
    
    /// <summary>
    /// Time scale for the wince countdown and stationary turning, where 1 is normal speed.
    /// </summary>
    [System.NonSerialized]
    public float stunnedSpeed = 1f;
    
    private float nextBlinkTime = 1.0f;
    
    [System.NonSerialized]
    public float hammerDamageMultiplier = 1;
    
    public bool allowLunge = true;
    
    public float maxAttackAngle = 45f;
    
    private float maxAttackAngleRads = 1f;
    
    public bool needsToFaceTargetToAttack = true;
        
    public bool canEntangle = true;
    
    public bool countsTowardsLevelProgression = true;

    protected float[] soundTypeParameterValues = new float[4];
    protected float[] killedSoundTypeParameterValues = new float[3];
    protected float[] attackSoundTypeParameterValues = new float[4];
    protected float[] loopSoundTypeParameterValues = new float[5];

    public float soundVocalsPriority = 1.0f;

    public bool canTarget = true;
    
    /// <summary>
    /// Multiplies the agent's rotation speed when RotateWhileStoppedUpdate turns a stopped enemy.
    /// </summary>
    protected float stationaryRotationSpeedMultiplier = 3.0f;
    
    protected bool leftArmInTact = true;
    
    protected bool rightArmInTact = true;
    
    public bool rightArmCanHoldWeapon = true;


    public float boundingSphereScale = 1f;

    [System.NonSerialized]
    public int disableForcedProximityCollisionInFrames = -1;

    protected float originalCapsuleHeight = -1;
    
    /// <summary>
    /// Cached animator speed, set to 0 when an entangled enemy is frozen.
    /// </summary>
    protected float thisAnimatorSpeed = 1.0f;
    protected float rigidbodyMass = 1.0f;

    public short enemyIndex = -1;
    [System.NonSerialized]
    public short originalIndex = -1;

    protected int usedRandomSeed = -1;


    public bool fastRagdollSync = true;
    
    public int defaultRandomSeed = -1;
    
    [System.NonSerialized]
    public float speedMod = 1;
    
    protected float standardSpeed = 5.5f;
    
    protected float shieldSpeedMod = 0.2f;
    
    protected float combatSpeedMod = 1.0f;
    
    [System.NonSerialized]
    public float timeDied = -1f;
    
    public float onFireTimeMin = 6f;
    
    public float onFireTimeMax = 10f;
    
    protected float fireDamagePerSecond = 0.1f;
    
    protected float fireTimeUntilBurn = 1f;

    public float poisonTimeMin = 17f;
    
    public float poisonTimeMax = 20f;
    
    protected float poisonDamagePerSecond = 0.05f;
    
    protected float poisonTimeUntilBurn = 1f;

    [System.NonSerialized]
    public bool canExplode = true;

    
    public bool allowHeadLook = true;
    
    public bool animationUpdated = true;

    public bool canPlayDieSound = true;
    protected bool playKillSound = true;

    public bool canPlayDetection = true;
    
    public bool canPlayIdle = true;
    
    protected float MaxTimeBeforeAssumingAttackSoundComplete = 4f;

    protected float nonCombatAnimationWeightTarget = 1f;

    protected bool stopMovingToTargetOnceClose = true;
    
    protected float maxLODDistanceForAttackSound = 3f;


    [System.NonSerialized]
    public float playerDistanceSqr = 50000f;

    [System.NonSerialized]
    public int spZone = -1;
    [System.NonSerialized]
    public Vector3 previousSPUpdatePosition = new Vector3(-1000, 5000, 0);
    [System.NonSerialized]
    public bool canDespawn = true;

    public bool canMove = true;
    protected bool chasePlayer = true;
    protected float moveToInFrontOfPlayerDistance = 1f;
    
    [System.NonSerialized]
    public bool isHuman = true;
    
    protected bool applyAppearance = true;

    protected bool playHurtSoundWhenKOed = true;
    protected float mostRecentVelocitySqr = -1f;

    protected bool canPoison = true;
    
    protected bool canSetOnFire = true;
    
    protected bool canShock = true;

    protected float lastWarpTime = -15f;

    public float damageMultiplierFromKOCollisions = 1f;

    
    protected float lastHitTime = -1000f;

    [System.NonSerialized]
    private float _lastAttackTime = -100f;
    
    [System.NonSerialized]
    public float lastHitByPlayerTime = -100f;
    
    [System.NonSerialized]
    public float lastHitByPlayerFriendTime = -100f;

    protected float shieldPoseLayerWeight = 1f;

    [System.NonSerialized]
    public float originalHealth = 1f;

    [System.NonSerialized]
    public float lastSmiteTime = -10f;
    [System.NonSerialized]
    public float lastRagdollCollisionDamageTime = -10f;

    [System.NonSerialized]
    public bool lodIsVisible = true;

    protected Quaternion lastReceivedRotation = Quaternion.identity;

    protected ushort netUpdateLastPositionZone = ushort.MaxValue - 3;
    protected ushort netUpdateLastPositionX = ushort.MaxValue - 3;
    protected ushort netUpdateLastPositionY = ushort.MaxValue - 3;
    protected ushort netUpdateLastPositionZ = ushort.MaxValue - 3;
    protected ushort netUpdateLastRotationX = ushort.MaxValue - 3;
    protected ushort netUpdateLastRotationY = ushort.MaxValue - 3;
    protected ushort netUpdateLastRotationZ = ushort.MaxValue - 3;
    protected float netUpdateLastHipsX = ushort.MaxValue - 3;
    protected float netUpdateLastHipsY = ushort.MaxValue - 3;
    protected float netUpdateLastHipsZ = ushort.MaxValue - 3;
    protected float hitEnemyRange = 1.1f;
    /// <summary>
    /// Squared form of hitEnemyRange, written out separately, so a change to one needs the same
    /// change to the other.
    /// </summary>
    protected float hitEnemyRangeSqr = 1.1f * 1.1f;

    protected Vector3[] netRagdollPositions = new Vector3[0];
    protected ushort[] netRagdollRotations = new ushort[0];
    protected ushort[] netRagdollVelocities = new ushort[0];
    protected ushort[] netRagdollAngularVelocities = new ushort[0];
    
    
    public bool doAnimatorControllerChanges = true;

    public Vector3[] preCombatMovePoints = new Vector3[0];
    
    protected float lastPreCombatMoveChangeTime = -1f;

    public float randomMoveDistanceXZFromStart = 10f;
        
    public float randomMoveDistanceYFromStart = 2f;

    protected bool canLunge = true;
    protected float lungeTime = 1f;
    protected float lungeNonAngryChance = 0.1f;

    protected byte lastStateSyncMask = byte.MaxValue;
    protected byte lastStateSyncFaction = byte.MaxValue - 1;
    protected byte lastStateSyncRelation = byte.MaxValue - 1;
    protected byte lastStateSyncEmotionalState = byte.MaxValue - 1;

    protected Vector3 Vector3Zero = Vector3.zero;
    
    private byte[] hurtSoundBytes = new byte[3];
    
    private float lastDetectionSoundTime = -10f;
    
    private byte[] attackSoundBytes = new byte[2] { 1, 0 };
}
