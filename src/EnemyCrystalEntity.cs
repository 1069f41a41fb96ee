/*
 * Drives a melee enemy through a timed cycle. It wanders to random nearby points, charges up a
 * glowing effect once it has a target, then rushes the target at raised speed with its punch
 * weapon active, and finally pauses before wandering again. DoUpdate runs on the host each frame
 * and calls SubclassUpdate to advance the cycle; that call's result decides whether the inherited
 * range-and-facing attack check runs. The host mirrors sounds, power level and effect position to
 * other players through enemy packets, and the Client* methods apply those packets on the
 * receiving side. Entangle and unentangle work as a pair to freeze and restore navigation,
 * avoidance and animation.
 */
using UnityEngine;
using System;
using System.Collections;
using FMODUnity;

public class EnemyCrystalEntity : EnemyBeneathMelee
{
    /// <summary>
    /// Turn speed written to the nav agent when the power-up phase ends, whether it moves on to
    /// attacking or to hitting.
    /// </summary>
    public float movingRotationSpeed = 100f;
    /// <summary>
    /// Slower turn speed written to the nav agent on entering the power-up phase.
    /// </summary>
    public float powerUpRotationSpeed = 20f;

    /// <summary>
    /// Animator float hashes that receive the clamped, negated hit direction in SetImpactAnimation.
    /// </summary>
    protected static readonly int AnimationImpactSnapLeftRight = Animator.StringToHash("SnapLeftRight");
    protected static readonly int AnimationImpactSnapBackForward = Animator.StringToHash("SnapBackForward");

    /// <summary>
    /// Event names played through JALVIRIOSoundManager.PlayOneShot on the host and replayed by
    /// ClientPlaySound.
    /// </summary>
    private const string SoundPrepare = "CrystalEntityPrepare";
    private const string SoundCharge = "CrystalEntityCharge";
    private const string SoundChargeEnd = "CrystalEntityChargeEnd";
    private const string SoundAttack = "CrystalEntityAttack";

    /// <summary>
    /// Byte codes sent by SyncSound and matched in ClientPlaySound, so host and client must agree
    /// on them. Codes 4 and 5 have no event name because they start and stop the looping
    /// soundMoving source.
    /// </summary>
    private const int SoundIndex_SoundPrepare = 0; // CrystalEntityPrepare
    private const int SoundIndex_SoundCharge = 1; // CrystalEntityCharge
    private const int SoundIndex_SoundChargeEnd = 2; // CrystalEntityChargeEnd
    private const int SoundIndex_SoundAttack = 3; // CrystalEntityAttack
    private const int SoundIndex_SoundMoveStart = 4;
    private const int SoundIndex_SoundMoveEnd = 5;

    [Header("CRYSTAL ENTITY")]
    public Renderer[] disableOnDeath;

    /// <summary>
    /// The cycle runs Wandering to PowerUp to Attacking to Hitting and back to Wandering. PowerUp
    /// skips straight to Hitting if the target is gone when it ends.
    /// </summary>
    public enum State
    {
        Wandering,
        PowerUp,
        Attacking,
        Hitting
    }

    /// <summary>
    /// Trigger hashes filled in by SubclassAnimatorSetup.
    /// </summary>
    protected int AnimPowerUp;
    protected int AnimMove;
    protected int AnimRetreat;
    protected int AnimIdle;

    /// <summary>
    /// Effect object shown while charged. Its particle scale and light brightness follow the power
    /// level, and SetPowerPos moves it between powerPos1 and powerPos2.
    /// </summary>
    public GameObject powerUpParent;
    public Transform powerUpParticlesParent;
    public JALVIRIOSoundSource[] powerUpSounds;
    public Light powerUpLight;
    public Transform powerPos1;
    public Transform powerPos2;

    /// <summary>
    /// currentStateTime counts up each frame. When it reaches currentStateTimeLimit, the state
    /// advances and the counter resets to zero.
    /// </summary>
    private State currentState;
    private float currentStateTime = 0f;
    /// <summary>
    /// Phase lengths in seconds; each wandering phase draws a random length between the min and the
    /// max.
    /// </summary>
    private float wanderTimeMin = 8f;
    private float wanderTimeMax = 12f;
    private float powerUpTime = 5f;
    private float attackTime = 10f;
    private float hittingTime = 2f;
    private float currentStateTimeLimit = 1f;
    /// <summary>
    /// Starts above the 8-second threshold checked in SubclassUpdate, so a target seen during the
    /// first wandering phase ends that phase at once.
    /// </summary>
    private float timeWithNoTarget = 10f;
    /// <summary>
    /// Last power level applied to the effect, from 0 to 1. It is stored only while the enemy is
    /// alive and the effect objects exist.
    /// </summary>
    private float powerUpT = 0f;
    public JALVIRIOSoundSource soundMoving;
    public JALVIRIOSoundSource chargeSound;
    /// <summary>
    /// Starts true so that the first SubclassUpdate starts the moving loop and tells clients about
    /// it.
    /// </summary>
    private bool needToPlayMoveSound = true;

    /// <summary>
    /// Lets SubclassUnentangle restart movement only if entangling is what stopped it.
    /// </summary>
    private bool wasStoppedBeforeEntangle = false;

    /// <summary>
    /// Handle and live flag for the charge voice. Both are checked before calling Stop, so a voice
    /// that was never started is skipped.
    /// </summary>
    private JALVIRIOSoundSource chargeAttackVoiceSource = null;
    private bool chargeAttackVoiceSoundPlaying = false;

    /// <summary>
    /// Sets the power level to 0, which hides the effect object. No packet is sent here because
    /// powerUpT already holds 0.
    /// </summary>
    protected override void SubclassEnemyInit()
    {
        base.SubclassEnemyInit();
        currentStateTimeLimit = UnityEngine.Random.Range(wanderTimeMin, wanderTimeMax);

        chasePlayer = false;
        canRotate = true;

        thisAnimator = beAnimator;

        this.SetPowerUpState(0f);
    }

    /// <summary>
    /// The voice flag is cleared whether or not a source was present.
    /// </summary>
    protected override void SubclassEnemyCleanup()
    {
        if (chargeAttackVoiceSoundPlaying && chargeAttackVoiceSource)
        {
            chargeAttackVoiceSource.Stop();
        }
        chargeAttackVoiceSoundPlaying = false;
        if (soundMoving)
            soundMoving.Stop();
        if (chargeSound)
            chargeSound.Stop();
    }

    protected override void SubclassAnimatorSetup()
    {
        AnimPowerUp = Animator.StringToHash("powerup");
        AnimMove = Animator.StringToHash("move");
        AnimRetreat = Animator.StringToHash("retreat");
        AnimIdle = Animator.StringToHash("idle");
    }

    /// <summary>
    /// DoUpdate returns early while isEntangled, so this state holds until SubclassUnentangle
    /// reverses it.
    /// </summary>
    protected override void SubclassEntangle()
    {
        this.wasStoppedBeforeEntangle = this.stopped;
        if (!this.stopped)
        {
            this.StopMoving();
        }
        if (navMeshAgent)
        {
            // Finishes any off-mesh link before the agent is disabled, so the agent is not left
            // partway along a link.
            if (wasOnOffMeshLink)
            {
                navMeshAgent.CompleteLinkTraversal();
                wasOnOffMeshLink = false;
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

        this.thisAnimator.speed = 0;
    }

    /// <summary>
    /// Movement restarts only if the enemy was moving when it was entangled. This keeps an enemy
    /// that was stopped for an attack or a phase change standing still.
    /// </summary>
    protected override void SubclassUnentangle()
    {
        this.thisAnimator.speed = 1;
        if (!this.wasStoppedBeforeEntangle)
        {
            this.StartMoving();
        }
        if (this.rvoController)
        {
            this.rvoController.enabled = true;
        }
        if (navMeshAgent)
        {
            this.navMeshAgent.enabled = true;
        }
        this.navAgentActivated = true;
    }

    /// <summary>
    /// When sync is set on a multiplayer host, the voice index goes out in a one-byte packet. The
    /// sound is then played attached to the head, and its source is kept so that
    /// StopChargeAttackVoice can end it.
    /// </summary>
    public void PlayChargeAttackVoice(int voiceIndex, bool sync = true)
    {
        if (sync && NetworkManager.IsMultiplayerAndHost)
        {
            var voiceSoundPacket = PTTRNet.GetCachedByteArray(1);
            voiceSoundPacket[0] = (byte)voiceIndex;
            CharacterManager.SendEnemyPacket(false, NetworkManager.SendTarget.Others, null, this.enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyCrystalEntityChargeSound, voiceSoundPacket);
        }

        // Slot 3 of the attack-sound parameter array carries the chosen voice into the played
        // event.
        attackSoundTypeParameterValues[3] = voiceIndex;
        chargeAttackVoiceSource = JALVIRIOSoundManager.PlayOneShot(Enemy.enemyAttackSoundObject, Vector3.zero, this.headTransform, 1f, 1f, 200f, 1f, true, JALVIRIOSoundManager.SoundType.Effect
            , true, true, AttackSoundTypeParameterNames, this.attackSoundTypeParameterValues);
        chargeAttackVoiceSoundPlaying = true; 
    }

    /// <summary>
    /// The host sends the same packet id as PlayChargeAttackVoice, but with an empty payload.
    /// </summary>
    public void StopChargeAttackVoice(bool sync = true)
    {
        if (sync && NetworkManager.IsMultiplayerAndHost)
        {
            CharacterManager.SendEnemyPacket(false, NetworkManager.SendTarget.Others, null, this.enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyCrystalEntityChargeSound, PTTRNet.EmptyByteArray);
        }

        if (chargeAttackVoiceSoundPlaying && chargeAttackVoiceSource)
        {
            chargeAttackVoiceSource.Stop();
        }
        chargeAttackVoiceSoundPlaying = false;
    }

    /// <summary>
    /// Host-side frame update. In order, it handles entanglement, drops a vanished target, runs the
    /// explosion, chaos and hurt-sound timers, advances the cycle, runs the attack check and then
    /// picks a movement speed.
    /// </summary>
    public override void DoUpdate(float deltaTime)
    {
        if (this.isEntangled)
        {
            return;
        }


        // A target that no longer exists is dropped before any later step reads it.
        if (this.target != null && !this.target.Exists())
        {
            this.target = null;
        }

        if (explodeTime > 0f)
        {
            ExplodeUpdate(deltaTime, true);
        }

        if (chaosTime > 0f)
        {
            chaosTime -= deltaTime;
            if (chaosTime <= 0f)
            {
                // When chaos time runs out, the target is cleared through the Target property
                // rather than the field.
                this.Target = null;
            }
        }


        bool isAttackable = true;
        if (timeUntilHurtSound > 0f)
        {
            timeUntilHurtSound -= deltaTime;
            if (timeUntilHurtSound <= 0f)
            {
                PlayHurtSoundInstant(hurtSoundDamageAmount);
            }
        }

        // SubclassUpdate returns true only in the Attacking state, so the attack check below runs
        // only during the charge.
        isAttackable = this.SubclassUpdate();

        


        if (this.target != null && !deploying && !deployed && !target.IsDead())
        {
            if (isAttackable && allowAttack)
            {
                // The offset to the target uses localPosition, so both positions are compared in
                // the enemy's parent space.
                Vector3 targetPos = hasCustomTargetPosition ? this.customTargetPosition : this.target.GetTargetPosition();

                Vector3 pos = this.xform.localPosition;
                targetPos.x -= pos.x;
                targetPos.y -= pos.y;
                targetPos.z -= pos.z;

                bool hasForcedSwingTime = false;
                if (!isAttacking && swingEverySeconds > 0f)
                {
                    timeUntilForcedSwing -= deltaTime * UpdateTimeAlwaysMultiplier;
                    if (timeUntilForcedSwing <= 0f)
                    {
                        // Adding the interval, rather than resetting to it, keeps any overshoot.
                        // With a 3-second interval and a timer at -0.1, the next swing comes in
                        // 2.9 seconds.
                        timeUntilForcedSwing += swingEverySeconds;
                        hasForcedSwingTime = true;
                    }
                }
                bool lunge = UnityEngine.Random.value < this.attack2Chance;

                float heightDifference = Mathf.Abs(targetPos.y);
                // Squared horizontal distance, compared against squared ranges to avoid a square
                // root. Height is checked separately through heightDifference.
                float distance = targetPos.x * targetPos.x + targetPos.z * targetPos.z;
                float attackRangeSqr = this.attackRange * this.attackRange;
                // This range is linear and is squared where it is compared. For example,
                // attackRange 2 gives attackRangeSqr 4, and a target at x 1, z 1.5 gives distance
                // 3.25, which is in range.
                float stopMovingRange = this.attackRange * Enemy.StopMovingRangeMultiplier;

                // The 2.5 height limit applies only when ignoreHeightDifference is true; otherwise
                // height is not checked.
                if (hasForcedSwingTime || (
                    (!this.ignoreHeightDifference || heightDifference < 2.5f) &&
                    distance < attackRangeSqr &&
                    this.IsFacingTargetForAttack()))
                {
                    if (!isAttacking && !handleAttackTimingBySelf)
                    {
                        if (hasForcedSwingTime)
                        {
                            timeUntilNextAttack = 0;
                        }
                        else
                        {
                            timeUntilNextAttack -= deltaTime * attackSpeedMultiplier * UpdateTimeAlwaysMultiplier;
                        }
                    }

                    // Because this is true, every in-range frame starts a DoAttack coroutine and
                    // resets the attack timer.
                    bool playerInMeleeRange = true;

                    if (!stopped && !fixingPosition && allowStopForAttack &&
                        (!onlyStopWhenAttacking || playerInMeleeRange) &&
                        distance < stopMovingRange * stopMovingRange)
                    {
                        StopMoving();
                    }

                    if (playerInMeleeRange)
                    {
                        this.wasInRange = true;
                        StartCoroutine(DoAttack(lunge));
                        this.SetTimeUntilNextAttack();
                    }
                }
                else
                {
                    // Once out of range, movement resumes only beyond the stop range. The attack
                    // timer counts down at full rate when angry and at a tenth otherwise: with
                    // deltaTime 0.1 and all multipliers at 1, that is 0.1 or 0.01.
                    this.wasInRange = false;

                    if (!isAttacking && stopped && !fixingPosition && distance > stopMovingRange * stopMovingRange)
                    {
                        StartMoving();
                    }

                    if (!isAttacking && !handleAttackTimingBySelf)
                    {
                        if (emotionalState == EmotionalState.Angry)
                        {
                            timeUntilNextAttack -= deltaTime * attackSpeedMultiplier * UpdateTimeAlwaysMultiplier;
                        }
                        else
                        {
                            timeUntilNextAttack -= deltaTime * attackSpeedMultiplier * 0.1f * UpdateTimeAlwaysMultiplier;
                        }
                    }
                }
            }
        }
        else if (stopped && this.canAutoStartMoving)
        {
            StartMoving();
        }

        // Speed is chosen in priority order: frozen at 0, slowed to MinSpeedMod during an impact
        // animation, or the normal speed rules.
        if (!this.canMove || !this.allowMovement || this.deploying || this.deployed)
        {
            if (!stopped)
            {
                this.SetSpeed(0f);
            }

            if (this.canMoveWhileStopped)
            {
                this.RotateWhileStoppedUpdate();
            }
        }
        else if (this.impactAnimating)
        {
            if (!stopped)
            {
                this.SetSpeed(MinSpeedMod);
            }
        }
        else
        {
            if (!stopped)
            {
                // Max with speedMod makes speedMod a floor, so the 2.5 charge speed is kept.
                // Beyond 5 m the speed ramps up and reaches 1 at 25 m: at 15 m it is halfway
                // between MinSpeedMod and 1. Below 5 m it is Lerp(0.7, 1, d*0.2), so 2.5 m gives
                // 0.85. At exactly 5 m, speedMod is used.
                if (EntityManager.EveryoneIsAngry)
                {
                    if (this.target != null && this.navMeshAgent.hasPath)
                    {
                        float pathRemaining = this.navMeshAgent.remainingDistance;                    
                        if (pathRemaining > 5f)
                        {
                            this.SetSpeed(Mathf.Max(this.speedMod, Mathf.Lerp(MinSpeedMod, 1f, (pathRemaining - 5) * 0.05f)));
                        }
                        else if (pathRemaining < 5f)
                        {
                            this.SetSpeedAltAcceleration(Mathf.Max(this.speedMod, Mathf.Lerp(0.7f, 1f, pathRemaining * 0.2f)), this.speedMod);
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
                    // When not everyone is angry, the enemy moves at minimum speed.
                    this.SetSpeed(Enemy.MinSpeedMod);
                }
            }

            this.RotateWhileStoppedUpdate();
        }

        // This override is empty; animation velocity is set in SubclassUpdate instead.
        SetMovementAnimation();            
    }

    /// <summary>
    /// Applies the host's sound code from the first byte. A code with no match does nothing.
    /// </summary>
    public override void ClientPlaySound(byte[] data, int dataLength)
    {
        if (data[0] == SoundIndex_SoundPrepare)
        {
            JALVIRIOSoundManager.PlayOneShot(SoundPrepare, transform.position, this.transform, 1f);
            return;
        }
        if (data[0] == SoundIndex_SoundChargeEnd)
        {
            // The charge-end code also stops the looping charge sound, matching what the host does
            // on this transition.
            chargeSound.Stop();
            JALVIRIOSoundManager.PlayOneShot(SoundChargeEnd, transform.position, this.transform, 1f);
            return;
        }
        if (data[0] == SoundIndex_SoundCharge)
        {
            chargeSound.Play();
            return;
        }
        if (data[0] == SoundIndex_SoundAttack)
        {
            JALVIRIOSoundManager.PlayOneShot(SoundAttack, transform.position, this.transform, 1f);
            return;
        }
        if (data[0] == SoundIndex_SoundMoveStart)
        {
            soundMoving.Play();
            return;
        }
        if (data[0] == SoundIndex_SoundMoveEnd)
        {
            soundMoving.Stop();
            return;
        }
    }

    /// <summary>
    /// Advances the cycle using Time.deltaTime rather than DoUpdate's deltaTime. It returns true
    /// only while charging.
    /// </summary>
    protected override bool SubclassUpdate()
    {
        if (this.Target != null)
        {
            // Gaining a target after more than 8 seconds without one ends wandering in this same
            // frame. The timer is set to the limit and then incremented below, so it passes the
            // check.
            if (timeWithNoTarget > 8f && currentState == State.Wandering)
            {
                currentStateTime = currentStateTimeLimit;
            }

            timeWithNoTarget = 0;
        }
        else
        {
            timeWithNoTarget += UnityEngine.Time.deltaTime;
        }

        // Runs only once, on the first update.
        if (needToPlayMoveSound)
        {
            needToPlayMoveSound = false;
            soundMoving.Play();
            SyncSound(SoundIndex_SoundMoveStart);
        }

        if (currentState == State.Attacking)
        {
            // The charge ends this frame once the punch weapon is no longer attacking, or its hit
            // force has dropped below full.
            if (!leftHandPunchWeapon.isAttacking || leftHandPunchWeapon.currentHitForce < leftHandPunchWeapon.hitForce)
            {
                currentStateTime = currentStateTimeLimit;
            }
        }

        currentStateTime += UnityEngine.Time.deltaTime;
        if (currentStateTime >= currentStateTimeLimit)
        {
            currentStateTime = 0;

            // The timed end of a charge: stop the charge sounds, pause for hittingTime, and stop
            // attacking.
            if (currentState == State.Attacking)
            {
                currentState = State.Hitting;
                StopChargeAttackVoice();
                chargeSound.Stop();
                JALVIRIOSoundManager.PlayOneShot(SoundChargeEnd, transform.position, this.transform, 1f);
                SyncSound(SoundIndex_SoundChargeEnd);
                currentStateTimeLimit = hittingTime;
                canMove = false;
                StopMoving(false);
                SetAnimationTrigger(AnimIdle);

                if (isAttacking)
                {
                    StopAttacking();
                }
            }
            else if (currentState == State.Hitting)
            {
                currentState = State.Wandering;
                soundMoving.Play();
                SyncSound(SoundIndex_SoundMoveStart);
                currentStateTimeLimit = UnityEngine.Random.Range(wanderTimeMin, wanderTimeMax);
                canMove = true;
                chasePlayer = false;
                speedMod = 1f;
                StartMoving();
                SetAnimationTrigger(AnimRetreat);
            }
            else if (currentState == State.Wandering)
            {

                // Without a target, the counter has already reset and the limit is unchanged, so
                // another wandering period of the same length runs.
                if (this.Target != null)
                {
                    currentState = State.PowerUp;
                    PlayAttackSound(4);
                    JALVIRIOSoundManager.PlayOneShot(SoundPrepare, transform.position, this.transform, 1f);
                    SyncSound(SoundIndex_SoundPrepare);
                    soundMoving.Stop();
                    SyncSound(SoundIndex_SoundMoveEnd);
                    currentStateTimeLimit = powerUpTime;
                    canMove = false;
                    StopMoving(false);
                    SetAnimationTrigger(AnimPowerUp);
                    SetPowerPos(false);
                    rotationSpeed = this.powerUpRotationSpeed;
                    navMeshAgent.rotationSpeed = rotationSpeed;              
                }
            }
            else if (currentState == State.PowerUp)
            {
                if (this.Target != null)
                {
                    currentState = State.Attacking;
                    // Passes 3 as the voice index written into the attack-sound parameters.
                    PlayChargeAttackVoice(SoundIndex_SoundAttack);
                    chargeSound.Play();
                    SyncSound(SoundIndex_SoundCharge);
                    currentStateTimeLimit = attackTime;
                    chasePlayer = true;
                    canMove = true;
                    // The charge runs at 2.5 times the normal speed.
                    speedMod = 2.5f;
                    StartMoving();

                    this.SetDestination(this.Target.GetTargetPosition());
                    SetAnimationTrigger(AnimMove);
                    SetPowerPos(true);

                    // Marks the weapon as attacking so that contact during the charge counts as a
                    // hit.
                    isAttacking = true;
                    lastAttackTime = Time.time;
                    leftHandPunchWeapon.isAttacking = true;
                    leftHandPunchWeapon.StartAttackingEnemy();
                }
                else
                {
                    // The target was lost while powering up, so the enemy goes straight to the
                    // pause without charging.
                    currentState = State.Hitting;
                    currentStateTimeLimit = hittingTime;
                    canMove = false;
                    StopMoving(false);
                    SetAnimationTrigger(AnimIdle);

                    if (isAttacking)
                    {
                        StopAttacking();
                    }
                }
                rotationSpeed = this.movingRotationSpeed;
                navMeshAgent.rotationSpeed = rotationSpeed;
            }
        }

        // Animation
        if (currentState == State.Wandering || currentState == State.Hitting)
        {
            float speedSqr = this.rvoController.hostVelocity.sqrMagnitude;
            // Smooths toward speed times MaxSpeedRCP at a rate of 10 per second. It is then eased
            // by 1-(1-v)^2, so v 0.5 gives 0.75.
            this.currentAnimationVelocity = Mathf.Lerp(this.currentAnimationVelocity, Mathf.Sqrt(speedSqr) * this.MaxSpeedRCP, 10f * UnityEngine.Time.deltaTime);
            if (thisAnimator.isInitialized)
            {
                this.animatorVelocity = 1f - Mathf.Pow(1f - this.currentAnimationVelocity, 2f);
                this.thisAnimator.SetFloat(Enemy.AnimationVelocity, this.animatorVelocity);
            }
        }

        // Random Destination
        if (currentState == State.Wandering)
        {
            // A new random point is picked within ±10 horizontally and ±1 vertically once the path
            // is missing or less than 0.5 away.
            if (!this.navMeshAgent.hasPath || this.navMeshAgent.remainingDistance < 0.5f)
            {
                Vector3 newDestination = base.transform.localPosition;
                newDestination.x += UnityEngine.Random.Range(-10f, 10);
                newDestination.y += UnityEngine.Random.Range(-1f, 1);
                newDestination.z += UnityEngine.Random.Range(-10f, 10);
                this.SetDestination(newDestination);
            }
        }
        else if (currentState == State.PowerUp)
        {
            // Power grows linearly through the phase. At 2.5 of 5 seconds the level is 0.5:
            // particle scale 0.5 and light intensity 0.75.
            SetPowerUpState(Mathf.Clamp01(currentStateTime / currentStateTimeLimit));
        }

        // Outside PowerUp and Attacking, power fades by deltaTime per frame, so a full charge
        // takes about one second to vanish. During Attacking it holds its last value.
        if (powerUpT > 0f && currentState != State.PowerUp && currentState != State.Attacking)
        {
            SetPowerUpState(Mathf.Clamp01(powerUpT - UnityEngine.Time.deltaTime));
        }

        return currentState == State.Attacking;
    }

    /// <summary>
    /// Client-side frame update. It drives animation from the network velocity rather than from the
    /// state machine.
    /// </summary>
    public override void DoUpdateMuliplayerClient()
    {
        if (!this.clientLevelHasBegun)
        {
            if (!LoadingScreen.IsShowing())
            {
                this.clientLevelHasBegun = true;
            }
        }


        if (explodeTime > 0f)
        {
            ExplodeUpdate(UnityEngine.Time.deltaTime, false);
        }

        if (this.HasShield())
        {
            if (this.weapon != null || this.isAttacking)
            {
                if (this.shieldPoseLayerWeight > 0f)
                {
                    // The shield pose layer blends at 5 per second, so going from 0 to 1 takes 0.2
                    // seconds.
                    this.shieldPoseLayerWeight -= UnityEngine.Time.deltaTime * 5f * 1f;
                    if (this.shieldPoseLayerWeight < 0f)
                    {
                        this.shieldPoseLayerWeight = 0f;
                    }
                    this.SetAnimatorLayerWeight(AnimationLayerShieldPose, this.shieldPoseLayerWeight * MaxAnimationLayerWeightShieldPose);
                }
            }
            else if (this.weapon == null && !this.isAttacking && this.shieldPoseLayerWeight < 1f)
            {
                this.shieldPoseLayerWeight += UnityEngine.Time.deltaTime * 5f * 1f;
                if (this.shieldPoseLayerWeight > 1f)
                {
                    this.shieldPoseLayerWeight = 1f;
                }
                this.SetAnimatorLayerWeight(AnimationLayerShieldPose, this.shieldPoseLayerWeight * MaxAnimationLayerWeightShieldPose);
            }
        }

        float speedSqr = netClientVelocity.sqrMagnitude;
        // A squared speed below 0.01, meaning a speed under 0.1, snaps the animation velocity to
        // zero instead of smoothing it.
        if (speedSqr < 0.01f)
        {
            if (thisAnimator.isInitialized)
            {
                this.animatorVelocity = 0;
                this.thisAnimator.SetFloat(Enemy.AnimationVelocity, this.animatorVelocity);
            }
        }
        else
        {
            this.currentAnimationVelocity = Mathf.Lerp(this.currentAnimationVelocity, Mathf.Sqrt(speedSqr) * this.MaxSpeedRCP, 10f * UnityEngine.Time.deltaTime);
            if (thisAnimator.isInitialized)
            {
                this.animatorVelocity = 1f - Mathf.Pow(1f - this.currentAnimationVelocity, 2f);
                this.thisAnimator.SetFloat(Enemy.AnimationVelocity, this.animatorVelocity);
            }
        }

        UpdateRelationIcon(this.playerRelation);
    }

    protected override bool SubClassEnemyUpdateWithTarget()
    {
        return false;
    }

    protected override void SetMovementAnimation()
    {
        
    }

    public override void RebindAnimator()
    {
        // Clears the flag without rebinding, so the rebind call in StopAttacking only resets this
        // flag.
        requiresRebindAnimator = false;
    }

    protected override void SubclassAnimatorBinds()
    {
    }

    /// <summary>
    /// Ignored while stunned. On the host or in single player, a damaging hit outside combat starts
    /// combat first.
    /// </summary>
    public override void AnimateImpact(bool impactHead, bool impactBody, float impactAnimationAmount, Vector3 hitFromPoint, float damage = 0f, int impactMeta = 0)
    {
        if (stunned)
        {
            return;
        }

        if (NetworkManager.IsSinglePlayerOrHost && !inCombat && damage > 0f)
        {
            StartCombat(0.3f, true, 15f);
        }

        if (!IsKnockedDown)
        {
            if (this.hasAnimator && this.thisAnimator.isInitialized)
            {
                this.impactAnimating = true;
                // The hit point is moved into local space, flattened onto the ground plane and
                // normalized before being scaled by the impact amount.
                Vector3 localHitDirection = base.transform.InverseTransformPoint(hitFromPoint);
                localHitDirection.y = 0f;
                localHitDirection.Normalize();
                this.SetImpactAnimation(localHitDirection * impactAnimationAmount, impactHead, impactBody);
                StartCoroutine(EndImpactAnimation());
            }
        }
    }

    protected override void SetImpactAnimation(Vector3 hitDirectionLocal, bool impactHead, bool impactBody)
    {
        // For a local direction of (0.2, 0, 0.5), x becomes 0.6 and then -0.6, and z becomes 0.75
        // and then -0.75. For (0.6, 0, 0.8), both saturate to -1.
        hitDirectionLocal.x *= 3f;
        // Front/back impact is scaled by 1.5; sideways impact is scaled by 3.
        // Both are then clamped to ±1 and negated.
        hitDirectionLocal.z *= 1.5f;
        hitDirectionLocal.x = -Mathf.Clamp(hitDirectionLocal.x, -1f, 1f);
        hitDirectionLocal.z = -Mathf.Clamp(hitDirectionLocal.z, -1f, 1f);

        this.thisAnimator.SetFloat(AnimationImpactSnapLeftRight, hitDirectionLocal.x);
        this.thisAnimator.SetFloat(AnimationImpactSnapBackForward, hitDirectionLocal.z);
        this.SetAnimatorLayerWeight(AnimationLayerImpact, 1f);
    }

    protected override bool IsAnimatorImpactLayerNotReadyToReduce()
    {
        return false;
    }

    /// <summary>
    /// Runs to completion in one call with no yield before it ends. It marks the weapon as
    /// attacking, stops movement and tests for a hit, and always finishes with attacking stopped.
    /// </summary>
    protected override IEnumerator DoAttack(bool lunge)
    {
        this.isAttacking = true;
        this.lastAttackTime = Time.time;
        waitingForAttackDamage = true;
        this.leftHandPunchWeapon.isAttacking = true;

        if (!stopped)
        {
            this.StopMoving(false);
        }

        bool hitPlayer = CheckPlayerHit(1f);
        if (isDead)
        {
            yield break;
        }

        // A landed hit cuts the charge short. It makes the same transition as the timed end, plus
        // the attack one-shot, and resets currentStateTime as SubclassUpdate would.
        if (hitPlayer)
        {
            currentState = State.Hitting;
            StopChargeAttackVoice();
            currentStateTime = 0;
            currentStateTimeLimit = hittingTime;
            canMove = false;
            StopMoving(false);
            chargeSound.Stop();
            JALVIRIOSoundManager.PlayOneShot(SoundChargeEnd, transform.position, this.transform, 1f);
            SyncSound(SoundIndex_SoundChargeEnd);
            SetAnimationTrigger(AnimIdle);
            JALVIRIOSoundManager.PlayOneShot(SoundAttack, transform.position, this.transform, 1f);
            SyncSound(SoundIndex_SoundAttack);
            if (isAttacking)
            {
                StopAttacking();
            }
        }

        if (isAttacking)
        {
            StopAttacking();
        }
        yield break;
    }

    public override void StopAttacking()
    {
        this.isAttacking = false;
        leftHandPunchWeapon.StopAttacking();
        if (this.hasAnimator && this.requiresRebindAnimator)
        {
            this.RebindAnimator();
        }
    }

    /// <summary>
    /// Each present element stops counting as part of a live enemy, breaks into chunks and is
    /// scheduled for removal 15 seconds after death.
    /// </summary>
    protected override void SubclassKillVoxelElements()
    {
        float killTime = Time.time;
        int k = 0;
        int numElements = this.voxelElements.Length;
        while (k < numElements)
        {
            VoxelElement voxelElement = this.voxelElements[k];
            if (voxelElement)
            {
                voxelElement.hasAliveEnemy = false;
                voxelElement.ExplodeIntoChunks(5f, 40f, voxelElements[k].transform.position, false, false, 0.5f, 0f, false, false);
                voxelElement.clearTime = killTime + 15f;
            }
            k++;
        }
    }

    /// <summary>
    /// The voice is stopped locally without sending a packet. After the effect object is destroyed,
    /// SetPowerUpState skips all visual updates.
    /// </summary>
    protected override void SubclassDoKill()
    {
        StopChargeAttackVoice(false);
        if (soundMoving)
            soundMoving.Stop();
        if (chargeSound)
            chargeSound.Stop();
        JALVIRIOSoundManager.PlayOneShot(SoundChargeEnd, transform.position, this.transform, 1f);
        base.SubclassDoKill();
        for (int i = 0; i < this.disableOnDeath.Length; i++)
        {
            this.disableOnDeath[i].enabled = false;
        }

        UnityEngine.Object.Destroy(powerUpParent);
    }

    public void ClientSetPowerState(byte[] data)
    {
        // Turns the byte back into 0 to 1; for example, 128 gives about 0.502.
        this.SetPowerUpState(data[0] / 255f);
    }

    /// <summary>
    /// The host sends a packet only when t differs from the stored level, quantized to a byte: 0.5
    /// becomes 128. Light intensity is t squared times 3, so full power gives 3 and half power
    /// gives 0.75.
    /// </summary>
    public void SetPowerUpState(float t)
    {
        if (this.powerUpT != t)
        {
            if (NetworkManager.IsMultiplayerAndHost)
            {
                CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_CrystalEntityPowerState,
                    new byte[]
                    {
                        (byte)Mathf.RoundToInt(t * 255f)
                    });
            }
        }

        if (!isDead && powerUpParent != null && powerUpParticlesParent != null && powerUpLight != null)
        {
            powerUpT = t;
            if (t <= 0f)
            {
                if (powerUpParent.activeSelf)
                {
                    powerUpParent.SetActive(false);
                }
            }
            else
            {
                if (!powerUpParent.activeSelf)
                {
                    powerUpParent.SetActive(true);
                }

                powerUpParticlesParent.localScale = new Vector3(t, t, t);
                powerUpLight.intensity = t * t * 3f;
            }
        }
    }

    public void ClientSetPowerPos(byte[] data)
    {
        if (!isDead)
        {
            // The value 1 selects the outer position, powerPos2.
            SetPowerPos(data[0] == 1);
        }
    }

    /// <summary>
    /// Unlike SetPowerUpState, this sends a packet on every call. The effect object takes the local
    /// position of the chosen marker.
    /// </summary>
    public void SetPowerPos(bool outerPos)
    {
        if (NetworkManager.IsMultiplayerAndHost)
        {
            CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_CrystalEntityPowerPos, new byte[]
            {
                outerPos ? (byte)1 : (byte)0
            });
        }

        if (powerUpParent)
        {
            if (!outerPos)
            {
                powerUpParent.transform.localPosition = powerPos1.localPosition;
            }
            else
            {
                powerUpParent.transform.localPosition = powerPos2.localPosition;
            }
        }
    }
}
