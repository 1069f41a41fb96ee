/*
 * Runs the per-frame behaviour of an Enemy in three modes. DoUpdatePreCombat handles the time
 * before a fight: several triggers that can start combat, optional walking (to a start target,
 * along move points, or at random), and animator speed. DoUpdate runs the fight when this machine
 * simulates the enemy. It advances timers, stops early while knocked down, ragdolled or entangled,
 * then handles weapon pickup, attack reach and timing, lunges, movement speed and shield pose.
 * DoUpdateMuliplayerClient only animates from networked velocity, and the Sync and ClientSync
 * methods turn received data into a target or a buffered pose. Both the pre-combat and combat
 * paths share the chaosTime, blink and animator-velocity fields.
 */
using System;
using FMODUnity;
using Pathfinding;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Animations;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
public partial class Enemy : MonoBehaviour, IEnemyTarget {
    /// <summary>
    /// Checks in order the conditions that pull this enemy into combat, then runs pre-combat
    /// movement and animator updates. The global-anger case returns at once, so nothing else runs
    /// that frame.
    /// </summary>
    public virtual void DoUpdatePreCombat(float deltaTime) {
        // When everyone is angry, the enemy joins combat unless it waits for a trigger or only
        // joins once it is hit.
        if (EntityManager.EveryoneIsAngry && !this.waitForTrigger && !this.enterCombatOnceHit)
        {
            this.StartCombat(0.3f, true, 15f);
            this.ragdolledAtStart = false;
            return;
        }
        // The frame this countdown reaches or passes zero, Target is set to null once. For
        // example, 0.05 left with deltaTime 0.1 gives -0.05 and clears the target; later frames
        // skip the block.
        if (this.chaosTime > 0f)
        {
            this.chaosTime -= deltaTime;
            if (this.chaosTime <= 0f)
            {
                this.Target = null;
            }
        }
        // Only humans that are not stunned blink.
        if (this.isHuman && !this.stunned)
        {
            this.BlinkUpdate(deltaTime);
        }
        // Null entries are skipped. The first companion that is dead or already fighting starts
        // combat, and the break keeps this check to one StartCombat per frame.
        if (this.enterCombatWithOthers != null)
        {
            int companionCount = this.enterCombatWithOthers.Length;
            int companionIndex = 0;
            while (companionIndex < companionCount)
            {
                if (this.enterCombatWithOthers[companionIndex] != null)
                {
                    if (this.enterCombatWithOthers[companionIndex].isDead || this.enterCombatWithOthers[companionIndex].InCombat())
                    {
                        this.StartCombat(0.3f, true, 15f);
                        // Unless everyoneIgnoresThisGuy is set, the start of combat is also raised
                        // globally through EntityManager.
                        if (!this.everyoneIgnoresThisGuy)
                        {
                            EntityManager.StartCombat();
                        }
                        // With no forced first target (the player or a set enemy), the current
                        // target is cleared so that FindNewTarget(true) picks one afresh.
                        if (!this.attackPlayerFirst && this.attackEnemyFirst == null)
                        {
                            this.Target = null;
                            this.FindNewTarget(true);
                        }
                        break;
                    }
                }
                companionIndex++;
            }
        }
        // Entries must be non-null because there is no null check. Only the first held weapon
        // starts combat. The global EntityManager call is skipped for an ignored enemy.
        if (this.enterCombatWhenWeaponPickedUp != null)
        {
            int watchedWeaponCount = this.enterCombatWhenWeaponPickedUp.Length;
            for (int j = 0; j < watchedWeaponCount; j++)
            {
                if (this.enterCombatWhenWeaponPickedUp[j].held)
                {
                    this.StartCombat(0.3f, true, 15f);
                    if (this.everyoneIgnoresThisGuy)
                    {
                        break;
                    }
                    EntityManager.StartCombat();
                    break;
                }
            }
        }
        // The enemy reacts when the weapon it sits on is held, moves more than 0.3 units from its
        // recorded local position (0.09 is 0.3 squared), or turns more than 10 degrees from its
        // recorded forward. Nulling sittingOnWeapon afterwards makes this fire once.
        if (this.sittingOnWeapon != null)
        {
            if (this.sittingOnWeapon.held || Vector3.SqrMagnitude(this.sittingOnWeapon.xform.localPosition - this.sittingOnWeaponPosition) > 0.09f || Vector3.Angle(this.sittingOnWeapon.xform.forward, this.sittingOnWeaponForward) > 10f)
            {
                this.StartCombat(0f, true, 15f);
                if (10f - UnityEngine.Random.value > 0f)
                {
                    // Knockdown gets the enemy's forward vector scaled by a random value from 20
                    // to 50, applied at its own position.
                    this.Knockdown(this.xform.forward * UnityEngine.Random.Range(20f, 50f), this.xform.localPosition, false);
                }
                this.sittingOnWeapon = null;
                if (!this.everyoneIgnoresThisGuy)
                {
                    EntityManager.StartCombat();
                }
            }
        }
        // Tells the animator block below to drive velocity from the RVO controller even when
        // hasMoved is false.
        bool doingPreCombatMove = false;
        // Pre-combat movement needs three things: the enemy is out of combat, lodDistance is 5 or
        // less, and WillMoveBeforeCombat returns true.
        if (!this.inCombat && this.lodDistance <= 5 && this.WillMoveBeforeCombat())
        {
            // This is one-time setup guarded by setupPreCombatMove. When there is nowhere to go
            // (no start target, no random movement, no external control, no move points),
            // following is turned off and nothing is enabled. The flag is still set, so setup is
            // never retried.
            if (!this.setupPreCombatMove)
            {
                bool canMoveToTarget = true;
                if (this.startTarget == null && !this.randomlyMoveBeforeCombat && !this.externallyControlledPreCombatMovement && this.preCombatMovePoints.Length == 0)
                {
                    this.followPreCombatMovePoints = false;
                    canMoveToTarget = false;
                }
                if (canMoveToTarget)
                {
                    // The RVO controller and NavMeshAgent are switched on, if present, before
                    // StartMoving and SetSpeed run.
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
                    this.SetSpeed(this.speedMod);
                    // Arenas pass 0 to StartCombatAnimation; other levels pass 0.3.
                    if (!GameManager.IsArena)
                    {
                        this.StartCombatAnimation(0.3f, true);
                    }
                    else
                    {
                        this.StartCombatAnimation(0f, true);
                    }
                }
                this.setupPreCombatMove = true;
            }
            // New destinations are considered at most once per 0.2 s of unscaled time, so
            // Time.timeScale does not change this rate. External control and a stopped enemy skip
            // it entirely.
            if (!this.stopped && !this.externallyControlledPreCombatMovement && Time.unscaledTime - this.lastPreCombatMoveChangeTime > 0.2f)
            {
                bool pickNewDestination = false;
                // A new destination is wanted when the agent has no path, or when it is within
                // 0.25 units of its end with a start target, or within 0.75 units without one.
                if (!this.navMeshAgent.hasPath)
                {
                    pickNewDestination = true;
                }
                else if (this.navMeshAgent.remainingDistance < (this.startTarget == null ? 0.75f : 0.25f))
                {
                    pickNewDestination = true;
                    // Reaching the start target uses it up. Outside arenas StopCombat is called,
                    // and the animator velocity is zeroed so the walk animation ends.
                    if (this.startTarget != null)
                    {
                        this.startTarget = null;
                        if (!GameManager.IsArena)
                        {
                            this.StopCombat(0.3f);
                        }
                        if (this.hasAnimator && this.thisAnimator.isInitialized)
                        {
                            this.animatorVelocity = 0f;
                            this.thisAnimator.SetFloat(Enemy.AnimationVelocity, this.animatorVelocity);
                        }
                    }
                }
                // Random wandering waits out a pause first. The pause only counts down on frames
                // that want a new destination, and a pick is held back until the pause reaches
                // zero.
                if (pickNewDestination && this.startTarget == null && !this.followPreCombatMovePoints && this.randomlyMoveBeforeCombat)
                {
                    this.preCombatMovePauseTimeRemaining -= deltaTime;
                    if (this.preCombatMovePauseTimeRemaining > 0f)
                    {
                        pickNewDestination = false;
                    }
                }
                if (pickNewDestination)
                {
                    if (this.startTarget != null)
                    {
                        this.SetDestination(this.startTarget.localPosition);
                    }
                    else if (this.followPreCombatMovePoints)
                    {
                        // When the index runs past the last point, looping rewinds to
                        // loopPreCombatMovePointsIndex. For example, three points with loop index
                        // 1 are visited as 0, 1, 2, 1, 2, 1… Without looping, following stops and
                        // the animator velocity is zeroed.
                        if (this.preCombatMoveIndex >= this.preCombatMovePoints.Length)
                        {
                            if (this.loopPreCombatMovePoints)
                            {
                                this.preCombatMoveIndex = this.loopPreCombatMovePointsIndex;
                            }
                            else
                            {
                                this.followPreCombatMovePoints = false;
                                if (!GameManager.IsArena)
                                {
                                    this.StopCombat(0.3f);
                                }
                                if (this.hasAnimator && this.thisAnimator.isInitialized)
                                {
                                    this.animatorVelocity = 0f;
                                    this.thisAnimator.SetFloat(Enemy.AnimationVelocity, this.animatorVelocity);
                                }
                            }
                        }
                        // This is checked again because the block above may have just turned
                        // following off.
                        if (this.followPreCombatMovePoints)
                        {
                            this.SetDestination(this.preCombatMovePoints[this.preCombatMoveIndex]);
                            this.preCombatMoveIndex++;
                        }
                    }
                    else if (this.randomlyMoveBeforeCombat)
                    {
                        // Each axis of the destination is drawn separately inside the box from
                        // randomMoveBoundsMin to randomMoveBoundsMax. The next pause is drawn from
                        // minPauseBetweenPreCombatMoves to maxPauseBetweenPreCombatMoves.
                        this.SetDestination(new Vector3(UnityEngine.Random.Range(this.randomMoveBoundsMin.x, this.randomMoveBoundsMax.x), UnityEngine.Random.Range(this.randomMoveBoundsMin.y, this.randomMoveBoundsMax.y), UnityEngine.Random.Range(this.randomMoveBoundsMin.z, this.randomMoveBoundsMax.z)));
                        this.preCombatMovePauseTimeRemaining = UnityEngine.Random.Range(this.minPauseBetweenPreCombatMoves, this.maxPauseBetweenPreCombatMoves);
                    }
                    // Stamps the time of the last pick, which restarts the 0.2 s gate above.
                    this.lastPreCombatMoveChangeTime = Time.unscaledTime;
                }
            }
            // This is set even when setup found nowhere to go, so the animator block below still
            // samples velocity.
            doingPreCombatMove = true;
        }
        // Animator speed is frozen at 0 while stunned or entangled and set back to 1 otherwise.
        // The cached thisAnimatorSpeed avoids writing the same speed every frame.
        if (this.hasAnimator)
        {
            if (this.stunned || this.isEntangled)
            {
                this.thisAnimatorSpeed = 0f;
                this.thisAnimator.speed = this.thisAnimatorSpeed;
            }
            else if (1f != this.thisAnimatorSpeed)
            {
                this.thisAnimatorSpeed = 1f;
                this.thisAnimator.speed = this.thisAnimatorSpeed;
            }
            // Velocity feeds the animator during a pre-combat move, or after the enemy has moved
            // while the RVO host velocity is nonzero. Otherwise the else branch zeroes it.
            if (doingPreCombatMove || (this.hasMoved && this.rvoController.hostVelocity.sqrMagnitude > 0f))
            {
                if (!this.stunned)
                {
                    float sqrMagnitude = this.rvoController.hostVelocity.sqrMagnitude;
                    // A squared speed below 0.01 (0.1 units per second) snaps the animator
                    // parameter to 0 with no smoothing.
                    if (sqrMagnitude < 0.01f)
                    {
                        if (this.thisAnimator.isInitialized)
                        {
                            this.animatorVelocity = 0f;
                            this.thisAnimator.SetFloat(Enemy.AnimationVelocity, this.animatorVelocity);
                        }
                    }
                    else if (sqrMagnitude != this.mostRecentVelocitySqr)
                    {
                        // Recomputed only when the squared speed changed since the last frame. The
                        // speed times MaxSpeedRCP is lerped in at rate 10·deltaTime and then eased
                        // as 1−(1−v)². For example, from 0 toward 0.5 with deltaTime 0.02 the lerp
                        // gives 0.1, and the animator gets 1−0.81 = 0.19.
                        this.currentAnimationVelocity = Mathf.Lerp(this.currentAnimationVelocity, Mathf.Sqrt(sqrMagnitude) * this.MaxSpeedRCP, 10f * deltaTime);
                        if (this.thisAnimator.isInitialized)
                        {
                            this.animatorVelocity = 1f - Mathf.Pow(1f - this.currentAnimationVelocity, 2f);
                            this.thisAnimator.SetFloat(Enemy.AnimationVelocity, this.animatorVelocity);
                        }
                    }
                    this.mostRecentVelocitySqr = sqrMagnitude;
                    // Slot 4 of loopSoundTypeParameterValues caches the value sent for
                    // parameterLoopMovingId. It is 1 at a squared speed of 0.1 or more and 0 below
                    // that, and it goes to FMOD only when it changes.
                    if (this.hasPlayedIdleSound)
                    {
                        float movingParameter = (sqrMagnitude >= 0.1f) ? 1f : 0f;
                        if (this.loopSoundTypeParameterValues[4] != movingParameter)
                        {
                            this.loopSoundTypeParameterValues[4] = movingParameter;
                            this.idleSound.FMODSetParameter(this.parameterLoopMovingId, this.loopSoundTypeParameterValues[4]);
                        }
                    }
                }
            }
            else
            {
                // When not moving, both the animator velocity and the loop sound's moving
                // parameter are forced to 0. The parameter is sent only if it was not already 0.
                if (this.thisAnimator.isInitialized)
                {
                    this.animatorVelocity = 0f;
                    this.thisAnimator.SetFloat(Enemy.AnimationVelocity, this.animatorVelocity);
                }
                if (this.hasPlayedIdleSound && this.loopSoundTypeParameterValues[4] != 0f)
                {
                    this.loopSoundTypeParameterValues[4] = 0f;
                    this.idleSound.FMODSetParameter(this.parameterLoopMovingId, this.loopSoundTypeParameterValues[4]);
                }
            }
        }
    }
    /// <summary>
    /// Places the enemy at the level's enemyResetPoint, matching the rotation of both the enemy and
    /// its nav-agent transforms. It then teleports there and has the NavMeshAgent update its path
    /// from the agent transform's local position. forcePositionReset is cleared first.
    /// </summary>
    public void MoveToResetPoint() {
        Debug.Log("Living enemy fell through world. Setting to reset point");
        this.forcePositionReset = false;
        Transform enemyResetPoint = Level.Instance.enemyResetPoint;
        this.xform.localPosition = enemyResetPoint.position;
        this.xform.localRotation = enemyResetPoint.rotation;
        this.navMeshAgentTransform.localRotation = enemyResetPoint.rotation;
        this.Teleport(enemyResetPoint.position);
        this.navMeshAgent.UpdatePath(this.navMeshAgentTransform.localPosition);
    }
    protected bool RequiresReactionAnimationUpdate() {
        // True while any state that DoUpdateReactionAnimation handles is pending: sever or damage
        // reactions still queued, or a timed reaction animation still running.
        return this.hadSeverOrDamage > 0 || this.inArmCutAnimation || this.inFaceClutchAnimation || this.inShieldStaggerAnimation || this.inSpecialAnimation;
    }
    /// <summary>
    /// Handles at most one queued sever or damage reaction per call, then checks timed reaction
    /// animations. It returns whether any reaction is still active, and clears
    /// setToUpdateReactionAnimations when none is.
    /// </summary>
    public virtual bool DoUpdateReactionAnimation() {
        bool knockedDown = this.knockedDownTime > 0f || this.isInKnockdownAnimation;
        bool stillReacting = false;
        if (this.hadSeverOrDamage > 0)
        {
            // The count drops first. When an arm reaction cannot play yet, because the combat
            // animator is not in use while doAnimatorControllerChanges is on, the count is
            // restored and the reaction is retried on the next call.
            this.hadSeverOrDamage--;
            // An arm reacts while it still counts as intact and either is marked cut, or, when not
            // knocked down, its hand transform is missing or no longer under this enemy's
            // transform. The left arm is tested before the right, so one arm reacts per call.
            if (this.canArmCutReact && this.leftArmInTact && (this.leftArmCut || (!knockedDown && (this.handTransformLeft == null || !this.handTransformLeft.IsChildOf(base.transform)))))
            {
                if (this.usingCombatAnimator || !this.doAnimatorControllerChanges)
                {
                    this.DoArmCutReaction(true);
                }
                else
                {
                    this.hadSeverOrDamage++;
                }
            }
            else if (this.canArmCutReact && this.rightArmInTact && (this.rightArmCut || (!knockedDown && (this.handTransformRight == null || !this.handTransformRight.IsChildOf(base.transform)))))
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
            // Any reactions still queued keep the reaction update alive.
            if (this.hadSeverOrDamage > 0)
            {
                stillReacting = true;
            }
        }
        // Timed reactions only advance when not knocked down. Only the first active one, in the
        // order arm cut, face clutch, shield stagger, special, is checked per call. Each ends once
        // Time.time passes its force-stop time.
        if (!knockedDown)
        {
            // A required face-clutch reaction only starts while the combat animator is in use.
            if (this.requiresFaceClutchAnimation && this.usingCombatAnimator)
            {
                this.FaceClutchReaction();
            }
            if (this.inArmCutAnimation)
            {
                if (Time.time > this.forceStopArmCutAnimationTime)
                {
                    this.inArmCutAnimation = false;
                }
                else
                {
                    stillReacting = true;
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
                    stillReacting = true;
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
                    stillReacting = true;
                }
            }
            else if (this.inSpecialAnimation)
            {
                if (Time.time > this.forceStopSpecialAnimationTime)
                {
                    // The special animation ends through the virtual StopSpecialAnimation, so
                    // subclasses can add their own cleanup; the other reactions just clear their
                    // flag.
                    this.StopSpecialAnimation();
                }
                else
                {
                    stillReacting = true;
                }
            }
        }
        // Clearing this flag is the only way this method leaves the reaction-update state.
        if (!stillReacting)
        {
            this.setToUpdateReactionAnimations = false;
        }
        return stillReacting;
    }
    public virtual void StopSpecialAnimation() {
        if (this.inSpecialAnimation)
        {
            this.inSpecialAnimation = false;
        }
    }
    public virtual bool IsFacingTargetForAttack() {
        // Attacking is allowed when facing is not required, or when the target position, taken
        // into this transform's local space, gives an absolute PrideTor.GetXZPlaneAngle below
        // maxAttackAngleRads.
        return !this.needsToFaceTargetToAttack || Mathf.Abs(PrideTor.GetXZPlaneAngle(base.transform.InverseTransformPoint(this.target.GetTargetPosition()))) < this.maxAttackAngleRads;
    }
    public virtual void EntangleUpdate() {
        // Uses Time.deltaTime rather than a passed delta. UnEntangle runs once, on the frame the
        // timer reaches or passes zero.
        if (this.entangleTime > 0f)
        {
            this.entangleTime -= Time.deltaTime;
            if (this.entangleTime <= 0f)
            {
                this.UnEntangle();
            }
        }
    }
    /// <summary>
    /// Toggles between an open face and a blink. When blinkTimer passes nextBlinkTime (not wincing,
    /// health above zero), a Normal or Angry face turns to Blink, held for BlinkTime. A Blink face
    /// turns back to Normal or Angry by emotional state, with the next gap drawn from
    /// BlinkFrequencyMin to BlinkFrequencyMax. The timer resets even when no face changed.
    /// </summary>
    private void BlinkUpdate(float deltaTime) {
        this.blinkTimer += deltaTime * 1f;
        if (this.blinkTimer > this.nextBlinkTime && !this.isWincing && this.health > 0f)
        {
            if (this.currentFaceType == Face.Normal || this.currentFaceType == Face.Angry)
            {
                this.SetFace(Face.Blink);
                this.nextBlinkTime = BlinkTime;
            }
            else if (this.currentFaceType == Face.Blink && !this.forceBlinkFace && !this.IsDeadOrWillDie())
            {
                this.SetFace((this.emotionalState == Enemy.EmotionalState.Normal) ? Face.Normal : Face.Angry);
                this.nextBlinkTime = UnityEngine.Random.Range(BlinkFrequencyMin, BlinkFrequencyMax);
            }
            this.blinkTimer = 0f;
        }
    }
    /// <summary>
    /// Combat update for the machine that simulates the enemy. The explode, chaos and hurt-sound
    /// timers run before the knockdown, ragdoll and entangle early returns, so they keep ticking
    /// while the enemy is down.
    /// </summary>
    public virtual void DoUpdate(float deltaTime) {
        bool knockedDown = this.knockedDownTime > 0f;
        if (this.explodeTime > 0f)
        {
            // true marks this as single-player or host, so ExplodeUpdate may detonate.
            this.ExplodeUpdate(deltaTime, true);
        }
        if (this.chaosTime > 0f)
        {
            this.chaosTime -= deltaTime;
            if (this.chaosTime <= 0f)
            {
                this.Target = null;
            }
        }
        if (this.timeUntilHurtSound > 0f)
        {
            this.timeUntilHurtSound -= deltaTime;
            // The delayed hurt sound plays when its timer expires. A knocked-out human stays
            // silent unless playHurtSoundWhenKOed is set.
            if (this.timeUntilHurtSound <= 0f && (!this.IsKnockedDown || this.playHurtSoundWhenKOed || !this.isHuman))
            {
                this.PlayHurtSoundInstant(this.hurtSoundDamageAmount);
            }
        }
        // While knocked down and not stuck, only the knockdown timer advances, scaled by
        // UpdateTimeAlwaysMultiplier and stunnedSpeed, and the rest of the update is skipped. A
        // stuck enemy carries on with the update below.
        if (knockedDown && !this.IsStuck())
        {
            this.knockedDownTime -= deltaTime * UpdateTimeAlwaysMultiplier * this.stunnedSpeed;
            return;
        }
        // A ragdolled or entangled enemy does nothing more this frame.
        if ((this.hasRagdoll && this.ragdoll.Ragdolled) || this.isEntangled)
        {
            return;
        }
        if (this.isHuman && !this.stunned)
        {
            this.BlinkUpdate(deltaTime);
        }
        // Weapon search runs when unarmed, or when the current weapon can be held together with a
        // shield. It also needs the check timer to have elapsed and a usable arm.
        if (!this.hasWeapon || (this.weapon.canHoldWithShield && this.hasShield))
        {
            if (this.canPickUpWeapons && this.nextCheckForWeaponTime < Time.time && (this.leftArmInTact || (this.rightArmInTact && this.rightArmCanHoldWeapon)))
            {
                // A chosen weapon that another character now holds is dropped as a choice.
                if (this.weaponToPickUp && this.weaponToPickUp.characterHolding != null)
                {
                    this.weaponToPickUp = null;
                }
                // The search chance depends on whether the enemy is angry. FindWeaponToPickup gets
                // true only when the enemy is already armed, both arms are intact and the right
                // arm can hold a weapon.
                if (!this.weaponToPickUp && UnityEngine.Random.value < ((this.emotionalState == Enemy.EmotionalState.Angry) ? Enemy.chanceToPickUpWeaponAngry : Enemy.chanceToPickUpWeaponNormal))
                {
                    this.FindWeaponToPickup((this.hasWeapon && this.leftArmInTact && this.rightArmInTact && this.rightArmCanHoldWeapon) ? true : false);
                }
                // The next check is scheduled whether or not a search happened, using the normal
                // or the angry interval.
                this.nextCheckForWeaponTime = Time.time + ((this.emotionalState == Enemy.EmotionalState.Normal) ? Enemy.SearchForWeaponFrequency : Enemy.SearchForWeaponFrequencyMad);
            }
        }
        // On the first frame the agent traverses a special path, the jump trigger fires and
        // CompleteOffMeshLink starts with 1.1. wasOnOffMeshLink stops it from firing again.
        if (!this.wasOnOffMeshLink && this.navMeshAgent.traversingSpecialPath)
        {
            this.wasOnOffMeshLink = true;
            this.SetAnimationTrigger(Enemy.AnimationJump, true);
            base.StartCoroutine(this.CompleteOffMeshLink(1.1f));
        }
        bool continueUpdate = true;
        if (this.hasTarget && !this.target.IsDead())
        {
            // toTarget points from this enemy to the target's attack position.
            Vector3 toTarget = this.target.GetTargetPosition() - this.xform.localPosition;
            // A subclass returning false skips the built-in attack logic for this frame, and also
            // leaves useForcedVelocity as it was.
            continueUpdate = this.SubClassEnemyUpdateWithTarget();
            // The local player within 10 units (100 squared) gets CombatInfluence each frame.
            if (this.target.IsLocalPlayer() && toTarget.sqrMagnitude < 100f)
            {
                CharacterManager.player.CombatInfluence();
            }
            if (continueUpdate)
            {
                bool forcedSwing = false;
                // The forced-swing timer runs only while not attacking and not in a reaction
                // animation. Adding swingEverySeconds keeps any overshoot; for example, a timer at
                // −0.02 with a 3 s interval becomes 2.98. forcedSwing skips the range test below.
                if (!this.isAttacking && this.swingEverySeconds > 0f && !this.inArmCutAnimation && !this.inFaceClutchAnimation && !this.inShieldStaggerAnimation&& !this.inSpecialAnimation)
                {
                    this.timeUntilForcedSwing -= deltaTime * UpdateTimeAlwaysMultiplier * this.stunnedSpeed;
                    if (this.timeUntilForcedSwing <= 0f)
                    {
                        this.timeUntilForcedSwing += this.swingEverySeconds;
                        forcedSwing = true;
                    }
                }
                bool doZapAttack = false;
                // The target counts as in reach when the vertical gap is under
                // 2.5, the flat (XZ) distance is under the reach or a lunge
                // is allowed, and the target is within the facing angle.
                float verticalGap = Mathf.Abs(toTarget.y);
                float flatDistanceSqr = toTarget.x * toTarget.x + toTarget.z * toTarget.z;
                // Reach adds 0.5, extraAttackRange, the target's attack distance and the weapon's
                // extra range. For example, 0 + 0.7 + 0.3 gives 1.5, squared 2.25, and stopRange
                // is 1.5 × StopMovingRangeMultiplier.
                float attackReach = 0.5f + this.extraAttackRange + (this.target.GetTargetAttackDistance() + this.ExtraWeaponRange());
                float attackReachSqr = attackReach * attackReach;
                float stopRange = attackReach * Enemy.StopMovingRangeMultiplier;
                // Thanks to short-circuiting, CheckLungeConditions runs only when the target is
                // out of flat reach and lunges are allowed. It may set doZapAttack through its out
                // parameter.
                if (forcedSwing || (verticalGap < 2.5f && (flatDistanceSqr < attackReachSqr || (this.allowLunge && this.CheckLungeConditions(flatDistanceSqr, out doZapAttack))) && this.IsFacingTargetForAttack()))
                {
                    // Movement stops once inside stopRange, unless the enemy is fixing its
                    // position.
                    if (!this.stopped && !this.fixingPosition && flatDistanceSqr < stopRange * stopRange)
                    {
                        this.StopMoving(true);
                    }
                    // The attack countdown runs only when the enemy is free of attacks and
                    // reaction animations. A forced swing zeroes it so the attack starts this
                    // frame.
                    if (!this.isAttacking && !this.inArmCutAnimation && !this.inFaceClutchAnimation && !this.inShieldStaggerAnimation && !this.inSpecialAnimation)
                    {
                        if (forcedSwing)
                        {
                            this.timeUntilNextAttack = 0f;
                        }
                        else
                        {
                            this.timeUntilNextAttack -= deltaTime * this.attackSpeedMultiplier * UpdateTimeAlwaysMultiplier * this.stunnedSpeed;
                        }
                    }
                    // A boxer entering range gets at least 0.5 s before its first attack.
                    // wasInRange makes this happen once per entry.
                    if (!this.wasInRange && this.boxer && this.timeUntilNextAttack < 0.5f)
                    {
                        this.timeUntilNextAttack = 0.5f;
                        this.wasInRange = true;
                    }
                    if (!this.isAttacking && this.timeUntilNextAttack <= 0f)
                    {
                        this.wasInRange = true;
                        // The attack runs as a coroutine, and SetTimeUntilNextAttack re-arms the
                        // countdown straight away. isAttacking then blocks further starts until it
                        // ends.
                        base.StartCoroutine(this.DoAttack(doZapAttack));
                        this.SetTimeUntilNextAttack();
                    }
                }
                else
                {
                    // Out of reach, the enemy moves again beyond stopRange. The countdown keeps
                    // running, at full rate when angry or when quickPrepareAttackOutsideRange is
                    // set, and otherwise at a tenth: 0.01 per 0.1 s frame with all multipliers at
                    // 1.
                    this.wasInRange = false;
                    if (!this.isAttacking && this.stopped && !this.fixingPosition && flatDistanceSqr > stopRange * stopRange)
                    {
                        this.StartMoving();
                    }
                    if (!this.isAttacking)
                    {
                        if (this.emotionalState == Enemy.EmotionalState.Angry || this.quickPrepareAttackOutsideRange)
                        {
                            this.timeUntilNextAttack -= deltaTime * this.attackSpeedMultiplier * UpdateTimeAlwaysMultiplier * this.stunnedSpeed;
                        }
                        else
                        {
                            this.timeUntilNextAttack -= deltaTime * this.attackSpeedMultiplier * 0.1f * UpdateTimeAlwaysMultiplier * this.stunnedSpeed;
                        }
                    }
                }
            }
        }
        else if (this.stopped)
        {
            // With no live target, a stopped enemy is set moving again.
            this.StartMoving();
        }
        if (continueUpdate)
        {
            // Forced velocity is cleared each frame; the lunge branch below turns it on again
            // while a lunge lasts.
            this.navMeshAgent.useForcedVelocity = false;
        }
        // Speed is chosen in priority order: 0 during reactions or when the enemy cannot move,
        // MinSpeedMod during an impact animation, forced lunge velocity while a lunge runs, and
        // otherwise normal chase speed.
        if (this.inArmCutAnimation || this.inFaceClutchAnimation || this.inShieldStaggerAnimation|| this.inSpecialAnimation|| !this.canMove)
        {
            if (!this.stopped)
            {
                this.SetSpeed(0f);
            }
        }
        else if (this.impactAnimating)
        {
            if (!this.stopped)
            {
                this.SetSpeed(Enemy.MinSpeedMod);
            }
        }
        else if (this.lungeTime < 1f)
        {
            // lungeTime runs from 0 to 1 at LungeMovementSpeed and is clamped at 1, which ends the
            // lunge branch.
            this.lungeTime += deltaTime * Enemy.LungeMovementSpeed * 1f;
            if (this.lungeTime > 1f)
            {
                this.lungeTime = 1f;
            }
            float lungeT = this.lungeMovement.Evaluate(this.lungeTime);
            // Velocity is the curve's change this frame divided by deltaTime, so the motion adds
            // up to LungeDistance times the curve's total change. For example, the curve going
            // from 0.2 to 0.3 in 0.02 s gives 5 × LungeDistance per second.
            Vector3 lungeVelocity = this.lungeDirection * ((lungeT - this.lungeTLastFrame) / (deltaTime * 1f)) * Enemy.LungeDistance;
            this.lungeAmountLastFrame = lungeVelocity;
            this.lungeTLastFrame = lungeT;
            this.navMeshAgent.useForcedVelocity = true;
            this.navMeshAgent.forcedVelocity = lungeVelocity;
        }
        else
        {
            if (!this.stopped)
            {
                // When everyone is angry, speed follows the remaining path length and never drops
                // below speedMod. Beyond 5 units it lerps from MinSpeedMod to 1 over 5 to 25
                // units, so 15 gives halfway. Under 5 units it lerps up from CloseSpeedMod by
                // remaining × CloseSlowMoveRangeRecip. Exactly 5 uses speedMod.
                if (EntityManager.EveryoneIsAngry)
                {
                    if (this.target != null && !this.target.Equals(null) && this.navMeshAgent.hasPath)
                    {
                        float remainingDistance = this.navMeshAgent.remainingDistance;
                        if (remainingDistance > 5f)
                        {
                            this.SetSpeed(Mathf.Max(this.speedMod, Mathf.Lerp(Enemy.MinSpeedMod, 1f, (remainingDistance - 5f) * 0.05f)));
                        }
                        else if (remainingDistance < 5f)
                        {
                            this.SetSpeedAltAcceleration(Mathf.Max(this.speedMod, Mathf.Lerp(CloseSpeedMod, 1f, remainingDistance * CloseSlowMoveRangeRecip)), this.speedMod);
                        }
                        else
                        {
                            this.SetSpeed(this.speedMod);
                        }
                    }
                    else
                    {
                        this.SetSpeed(this.speedMod);
                    }
                }
                else
                {
                    // Outside global anger, a moving enemy uses MinSpeedMod.
                    this.SetSpeed(Enemy.MinSpeedMod);
                }
            }
            // RotateWhileStoppedUpdate runs only in this free-movement branch, not during
            // reactions, impacts or lunges.
            this.RotateWhileStoppedUpdate();
        }
        // The shield pose layer fades out at 5 per second (full to empty in 0.2 s) while the enemy
        // is armed or attacking, and fades back in otherwise. It is clamped to 0–1, scaled by
        // MaxAnimationLayerWeightShieldPose, and written only while changing.
        if (this.hasShield)
        {
            if (this.hasWeapon || this.isAttacking)
            {
                if (this.shieldPoseLayerWeight > 0f)
                {
                    this.shieldPoseLayerWeight -= deltaTime * 5f * 1f;
                    if (this.shieldPoseLayerWeight < 0f)
                    {
                        this.shieldPoseLayerWeight = 0f;
                    }
                    this.SetAnimatorLayerWeight(AnimationLayerShieldPose, this.shieldPoseLayerWeight * MaxAnimationLayerWeightShieldPose);
                }
            }
            else if (!this.hasWeapon && !this.isAttacking && this.shieldPoseLayerWeight < 1f)
            {
                this.shieldPoseLayerWeight += deltaTime * 5f * 1f;
                if (this.shieldPoseLayerWeight > 1f)
                {
                    this.shieldPoseLayerWeight = 1f;
                }
                this.SetAnimatorLayerWeight(AnimationLayerShieldPose, this.shieldPoseLayerWeight * MaxAnimationLayerWeightShieldPose);
            }
        }
        if (this.hasAnimator)
        {
            // Animator velocity comes from the RVO controller's host velocity.
            this.SetAnimatorVelocity(this.rvoController.hostVelocity.sqrMagnitude);
        }
    }
    protected virtual bool SubClassEnemyUpdateWithTarget() {
        // The base enemy always lets DoUpdate's built-in attack logic run.
        return true;
    }
    /// <summary>
    /// Same velocity-to-animator logic as in DoUpdatePreCombat, but it reads Time.deltaTime itself.
    /// It updates mostRecentVelocitySqr only on the smoothing path, and it zeroes the moving sound
    /// parameter while stunned or entangled.
    /// </summary>
    protected virtual void SetAnimatorVelocity(float velocitySqr) {
        if (this.stunned || this.isEntangled)
        {
            this.thisAnimatorSpeed = 0f;
            this.thisAnimator.speed = this.thisAnimatorSpeed;
        }
        else if (1f != this.thisAnimatorSpeed)
        {
            this.thisAnimatorSpeed = 1f;
            this.thisAnimator.speed = this.thisAnimatorSpeed;
        }
        if (!this.stunned && !this.isEntangled)
        {
            if (velocitySqr < 0.01f)
            {
                if (this.thisAnimator.isInitialized)
                {
                    this.animatorVelocity = 0f;
                    this.thisAnimator.SetFloat(Enemy.AnimationVelocity, this.animatorVelocity);
                }
                if (this.hasPlayedIdleSound)
                {
                    if (this.loopSoundTypeParameterValues[4] != 0f)
                    {
                        this.loopSoundTypeParameterValues[4] = 0f;
                        this.idleSound.FMODSetParameter(this.parameterLoopMovingId, this.loopSoundTypeParameterValues[4]);
                        // The return only skips the rest of the method, which has nothing left to
                        // run on this path.
                        return;
                    }
                }
            }
            else if (this.mostRecentVelocitySqr != velocitySqr)
            {
                float deltaTime = Time.deltaTime;
                this.mostRecentVelocitySqr = velocitySqr;
                this.currentAnimationVelocity = Mathf.Lerp(this.currentAnimationVelocity, Mathf.Sqrt(velocitySqr) * this.MaxSpeedRCP, 10f * deltaTime);
                if (this.thisAnimator.isInitialized)
                {
                    this.animatorVelocity = 1f - Mathf.Pow(1f - this.currentAnimationVelocity, 2f);
                    this.thisAnimator.SetFloat(Enemy.AnimationVelocity, this.animatorVelocity);
                }
                if (this.hasPlayedIdleSound)
                {
                    float movingParameter = (velocitySqr >= 0.1f) ? 1f : 0f;
                    if (this.loopSoundTypeParameterValues[4] != movingParameter)
                    {
                        this.loopSoundTypeParameterValues[4] = movingParameter;
                        this.idleSound.FMODSetParameter(this.parameterLoopMovingId, this.loopSoundTypeParameterValues[4]);
                        return;
                    }
                }
            }
        }
        else if (this.hasPlayedIdleSound && this.loopSoundTypeParameterValues[4] != 0f)
        {
            this.loopSoundTypeParameterValues[4] = 0f;
            this.idleSound.FMODSetParameter(this.parameterLoopMovingId, this.loopSoundTypeParameterValues[4]);
        }
    }
    /// <summary>
    /// The flash speeds up as the timer nears zero. countdownProgress is 0 at 5 s left, 0.5 at 2.5 s and close to
    /// 1 at the end. The decay rate 3^(0.1+2·countdownProgress) goes from about 1.1 to about 10 per second.
    /// </summary>
    protected virtual void ExplodeUpdate(float deltaTime, bool isSinglePlayerOrHost)
    {
        // The countdown keeps decreasing on every call.
        this.explodeTime -= deltaTime;
        if (this.explodeTime <= 0f)
        {
            // Only single-player or host detonates, and returns. A client's timer keeps going
            // negative, and DoUpdateMuliplayerClient stops calling this once explodeTime is not
            // positive.
            if (isSinglePlayerOrHost)
            {
                this.ExplodeFromItem(false);
                return;
            }
        }
        else
        {
            float countdownProgress = 1f - this.explodeTime * 0.2f;
            this.explodeFlash -= deltaTime * Mathf.Pow(3f, 0.1f + countdownProgress * 2f);
            if (this.explodeFlash < 0f)
            {
                this.explodeFlash = 0f;
            }
            // Every non-null custom material slot gets the current flash value.
            for (int i = 0; i < MaxCustomMaterials; i++)
            {
                if (this.customMaterials[i] != null)
                {
                    this.customMaterials[i].SetFloat(Enemy.ShaderParam_ExplodeTime, this.explodeFlash);
                }
            }
            // The flash is reset after the materials are written, so they see 0 at the end of each
            // pulse while FMOD sees the restarted 1.
            if (this.explodeFlash <= 0f)
            {
                this.explodeFlash = 1f;
            }
            // FMOD gets both the flash pulse and the countdown progress.
            this.explosionLoopSound.FMODSetParameter(this.ExplosionSoundParamID_BombFlash, this.explodeFlash);
            this.explosionLoopSound.FMODSetParameter(this.ExplosionSoundParamID_BombTime, countdownProgress);
        }
    }
    /// <summary>
    /// Client-side update with no AI. It marks the level as begun once the loading screen is gone,
    /// runs the explode visuals without detonation, fades the shield pose scaled by stunnedSpeed,
    /// blinks and animates from netClientVelocity, then refreshes the relation icon.
    /// </summary>
    public virtual void DoUpdateMuliplayerClient() {
        if (!this.clientLevelHasBegun && !LoadingScreen.IsShowing())
        {
            this.clientLevelHasBegun = true;
        }
        float deltaTime = Time.deltaTime;
        if (this.explodeTime > 0f)
        {
            this.ExplodeUpdate(deltaTime, false);
        }
        if (this.HasShield())
        {
            if (this.hasWeapon || this.isAttacking)
            {
                if (this.shieldPoseLayerWeight > 0f)
                {
                    this.shieldPoseLayerWeight -= deltaTime * 5f * 1f * this.stunnedSpeed;
                    if (this.shieldPoseLayerWeight < 0f)
                    {
                        this.shieldPoseLayerWeight = 0f;
                    }
                    this.SetAnimatorLayerWeight(AnimationLayerShieldPose, this.shieldPoseLayerWeight * MaxAnimationLayerWeightShieldPose);
                }
            }
            else if (!this.hasWeapon && !this.isAttacking && this.shieldPoseLayerWeight < 1f)
            {
                this.shieldPoseLayerWeight += deltaTime * 5f * 1f * this.stunnedSpeed;
                if (this.shieldPoseLayerWeight > 1f)
                {
                    this.shieldPoseLayerWeight = 1f;
                }
                this.SetAnimatorLayerWeight(AnimationLayerShieldPose, this.shieldPoseLayerWeight * MaxAnimationLayerWeightShieldPose);
            }
        }
        // This path has no early returns, so blinking is checked here against being stuck,
        // ragdolled and entangled.
        if (this.isHuman && !this.stunned && !this.IsStuck() && (!this.hasRagdoll || !this.ragdoll.Ragdolled) && !this.isEntangled)
        {
            this.BlinkUpdate(deltaTime);
        }
        this.SetAnimatorVelocity(this.netClientVelocity.sqrMagnitude);
        this.UpdateRelationIcon(this.playerRelation);
    }
    /// <summary>
    /// Keeps at most one relation icon, friendly or unsure, parented to headTransform at local
    /// height 2.3; Angry removes both. The Friendly and FriendlyUnsure branches run only when their
    /// icon instance is missing. Any change is sent on by a multiplayer host through
    /// SyncEnemyPlayerRelation.
    /// </summary>
    public void UpdateRelationIcon(Enemy.PlayerRelation currentPlayerRelaction) {
        bool iconChanged = false;
        if (currentPlayerRelaction == Enemy.PlayerRelation.Angry)
        {
            // Angry relation moves faction 26 to -1.
            if (this.faction == 26)
            {
                this.faction = -1;
            }
            if (this.hasEmotionIconFriendy)
            {
                if (this.emotionIconFriendyInstance)
                {
                    UnityEngine.Object.Destroy(this.emotionIconFriendyInstance);
                    this.emotionIconFriendyInstance = null;
                }
                this.hasEmotionIconFriendy = false;
                iconChanged = true;
            }
            if (this.hasEmotionIconUnsure)
            {
                if (this.emotionIconFriendyUnsureInstance)
                {
                    UnityEngine.Object.Destroy(this.emotionIconFriendyUnsureInstance);
                    this.emotionIconFriendyUnsureInstance = null;
                }
                this.hasEmotionIconUnsure = false;
                iconChanged = true;
            }
        }
        else if (currentPlayerRelaction == Enemy.PlayerRelation.Friendly && this.emotionIconFriendyInstance == null)
        {
            if (this.emotionIconFriendy)
            {
                this.emotionIconFriendyInstance = UnityEngine.Object.Instantiate<GameObject>(this.emotionIconFriendy, this.headTransform);
                this.emotionIconFriendyInstance.transform.localPosition = new Vector3(0f, 2.3f, 0f);
            }
            // The has-flag is set even when no prefab is assigned and no icon is created.
            this.hasEmotionIconFriendy = true;
            if (this.emotionIconFriendyUnsureInstance)
            {
                UnityEngine.Object.Destroy(this.emotionIconFriendyUnsureInstance);
                this.emotionIconFriendyUnsureInstance = null;
                this.hasEmotionIconUnsure = false;
            }
            iconChanged = true;
        }
        else if (currentPlayerRelaction == Enemy.PlayerRelation.FriendlyUnsure && this.emotionIconFriendyUnsureInstance == null)
        {
            if (this.emotionIconFriendyUnsure)
            {
                this.emotionIconFriendyUnsureInstance = UnityEngine.Object.Instantiate<GameObject>(this.emotionIconFriendyUnsure, this.headTransform);
                this.emotionIconFriendyUnsureInstance.transform.localPosition = new Vector3(0f, 2.3f, 0f);
            }
            this.hasEmotionIconUnsure = true;
            if (this.emotionIconFriendyInstance)
            {
                UnityEngine.Object.Destroy(this.emotionIconFriendyInstance);
                this.emotionIconFriendyInstance = null;
                this.hasEmotionIconFriendy = false;
            }
            iconChanged = true;
        }
        if (iconChanged && NetworkManager.IsMultiplayerAndHost)
        {
            this.SyncEnemyPlayerRelation();
        }
    }
    /// <summary>
    /// The payload length picks the format. 8 bytes is a player id matched against the local player
    /// and then the net players; 4 bytes is a network object id; any other length clears Target.
    /// BitConverter reads in this machine's byte order, so sender and receiver must share it.
    /// </summary>
    public void SyncEnemyTarget(byte[] data, int dataLength) {
        if (dataLength == 8)
        {
            ulong playerId = BitConverter.ToUInt64(data, 0);
            if (playerId == NetworkManager.PlayerID)
            {
                // The 8-byte path writes the target field directly, while the other paths go
                // through the Target property.
                this.target = CharacterManager.player;
                return;
            }
            NetworkManager.NetPlayer netPlayer = NetworkManager.Instance.GetNetPlayer(playerId);
            if (netPlayer != null && netPlayer.netPlayerModel != null)
            {
                this.target = netPlayer.netPlayerModel;
                return;
            }
            // An unknown player id, or one without a player model, clears the target field.
            this.target = null;
            return;
        }
        else
        {
            if (dataLength != 4)
            {
                this.Target = null;
                return;
            }
            uint netObjectId = BitConverter.ToUInt32(data, 0);
            // In single player the 4-byte form changes nothing. In multiplayer, id 0 clears
            // Target, and an id with no object leaves the target unchanged.
            if (NetworkManager.IsMultiplayer)
            {
                if (netObjectId == 0U)
                {
                    this.Target = null;
                    return;
                }
                GameObject gameObjectFromTNetID = EntityManager.GetGameObjectFromTNetID(netObjectId);
                if (gameObjectFromTNetID)
                {
                    // Components are looked up in order Enemy, PTTRPlayer, NetPlayerModel, and the
                    // first found becomes Target.
                    IEnemyTarget enemyTarget = gameObjectFromTNetID.GetComponent<Enemy>();
                    if (enemyTarget == null)
                    {
                        enemyTarget = gameObjectFromTNetID.GetComponent<PTTRPlayer>();
                        if (enemyTarget == null)
                        {
                            enemyTarget = gameObjectFromTNetID.GetComponent<NetPlayerModel>();
                        }
                    }
                    this.Target = enemyTarget;
                }
            }
            return;
        }
    }
    /// <summary>
    /// Handles a "no change" movement message by writing the last received pose, with zero
    /// velocity, into the client ring buffer. The buffer must be allocated, which is tested through
    /// its first slot. netClientLastUpdateBufferIndex remembers the slot written.
    /// </summary>
    public void ClientSyncEnemyMovementNoChange(float receivedTime) {
        if (this.netClientUpdates != null && this.netClientUpdates[0] != null)
        {
            this.netClientLastUpdateBufferIndex = this.netClientUpdateBufferIndex;
            Enemy.NetClientUpdate netClientUpdate = this.netClientUpdates[this.netClientUpdateBufferIndex];
            // If the last real update carried ragdoll data, the stored hips position is repeated
            // as well, so interpolation keeps the ragdoll pose.
            if (!this.netClientLastUpdateHadRagdoll)
            {
                netClientUpdate.Set(receivedTime, this.lastReceivedPosition, this.lastReceivedRotation, PrideTor.Vector3Zero, false);
                netClientUpdate.hasBasicRagdollData = false;
            }
            else
            {
                Vector3 hipsPosition = new Vector3(this.netUpdateLastHipsX, this.netUpdateLastHipsY, this.netUpdateLastHipsZ);
                netClientUpdate.Set(receivedTime, this.lastReceivedPosition, this.lastReceivedRotation, PrideTor.Vector3Zero, true, hipsPosition);
                netClientUpdate.hasBasicRagdollData = true;
            }
            // The index wraps modulo NetClientUpdatesBufferLength; with length 4, index 3 advances
            // to 0.
            int nextBufferIndex = (this.netClientUpdateBufferIndex + 1) % NetClientUpdatesBufferLength;
            this.netClientUpdateBufferIndex = nextBufferIndex;
            this.numClientUpdatesReceived++;
        }
    }
}
