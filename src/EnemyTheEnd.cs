/*
 * Runs a two-form boss: a large form that takes no damage and whose voxel parts are
 * indestructible, and a smaller form that can be damaged and is shown for timed windows. The host,
 * pre-combat and client update paths each count down smallGuyTime and switch back to the large
 * form when it runs out. DoUpdate closes the distance to the target and starts the DoAttack
 * coroutine when the target is in range. On the host, DoAttack picks a special attack (meteor
 * shower, overhead beam swing or explosion) once timeUntilAbleToDoSpecial has run out, and one of
 * three melee variants otherwise, then sends attackMode and lastAttackType to clients before
 * animating. Attack triggers and most locomotion velocity writes go to both thisAnimator and
 * otherAnimator, so the two rigs stay in step. While firBossSetup reports fightingLords, movement
 * is pinned to its bossPos and the targeting and combat-start logic is skipped.
 */
using Beebyte.Obfuscator;
using System;
using System.Collections;
using UnityEngine;

public class EnemyTheEnd : Enemy
{
    /// <summary>
    /// Marks the current form. It starts true, but SubclassEnemyLateInit sets it false and a 0.1
    /// second countdown then calls ShowBigGuy, which sets it true again. While it is true,
    /// SubClassModifyDamage returns zero. While it is false, 3 units are taken off the attack range
    /// in DoUpdate and DoAttack.
    /// </summary>
    public bool isBigGuy = true;
    [Header("THE END")]
    private const float SpecialAttackRange = 25f;
    /// <summary>
    /// Second animator, kept in step with thisAnimator. It gets the same attack triggers and
    /// velocity floats, and it is the only animator that receives the Stand, Sit and Stand2
    /// triggers.
    /// </summary>
    public Animator otherAnimator;
    public TricksterHeadLate tricksterHeadTurn;
    /// <summary>
    /// When assigned and its fightingLords flag is set, every SetDestination goes to bossPos, RVO
    /// avoidance is turned off, DoUpdate skips target attacks and StartCombat does nothing.
    /// </summary>
    public FIRBossSetup firBossSetup;

    /// <summary>
    /// Seconds left in the small form. Each of the three update paths subtracts frame time while it
    /// is positive and calls ShowBigGuy once it reaches zero or less.
    /// </summary>
    private float smallGuyTime;
    /// <summary>
    /// Set only by ShowSmallGuy with a time above 1000, and nothing in this class clears it. Once
    /// set, melee attacks and woosh hits use leftHandPunchWeapon and smallGuySwordWeapon instead of
    /// the big-form weapons.
    /// </summary>
    private bool bigGuyFinished;
    /// <summary>
    /// While true, SetDestination ignores every request and RotateWhileStoppedUpdate turns toward
    /// the target at one tenth of its normal rate, whatever the other stop conditions are.
    /// </summary>
    public bool throneSit;
    public Renderer[] smallGuyRenderers;
    public Renderer[] bigGuyRenderers;
    public GameObject[] swords;
    public GameObject[] swordsSpinning;
    private Vector3[] swordOriginalPos = new Vector3[2];
    private Quaternion[] swordOriginalRot = new Quaternion[2];
    public GameObject shieldObject;
    public GameObject shotgun;
    public GameObject cannonGround;
    public GameObject cannonHand;
    public Renderer[] boxingHands;
    public Material boxerMat;
    private Material regularMat;
    public GameObject swordsDamager;

    /// <summary>
    /// Punch and kick weapon for the large form. SubclassEnemyInit marks it held by this enemy and
    /// copies its first two voxel weapons into the per-hand arrays below.
    /// </summary>
    public WeaponBase bigGuyWeapon;
    /// <summary>
    /// One-element arrays built in SubclassEnemyInit from bigGuyWeapon.voxelWeapons[0] (left) and
    /// [1] (right). They stay null when bigGuyWeapon is not assigned.
    /// </summary>
    protected VoxelWeapon[] leftHandVoxelWeaponsBG;
    protected VoxelWeapon[] rightHandVoxelWeaponsBG;
    /// <summary>
    /// Sword used by melee variants 0 and 1 until bigGuyFinished is set. From then on
    /// smallGuySwordWeapon takes its place. SubclassEnemyInit sets up both swords without a null
    /// check, so both must be assigned.
    /// </summary>
    public WeaponBase bigGuySwordWeapon;
    public WeaponBase smallGuySwordWeapon;
    public GameObject mageShield;

    /// <summary>
    /// If assigned, SubclassEnemyInit gives this enemy the cannon as a held weapon through
    /// SetHeld(true). The same happens for shotgunWeapon.
    /// </summary>
    public WeaponGun cannonWeapon;
    public ParticleSystem[] cannonShootParticles;
    public GameObject[] cannonShootGameobjects;
    /// <summary>
    /// Besides being held, this weapon supplies the damage value that BulletHitPlayer passes to
    /// EnemyAttackPlayer.
    /// </summary>
    public WeaponGun shotgunWeapon;
    public ParticleSystem[] shotgunShootParticles;
    public GameObject[] shotgunShootGameobjects;
    public ParticleSystem[] swordSpinParticles;

    public GameObject explosionEffect;

    /// <summary>
    /// Seconds assigned to timeUntilAbleToDoSpecial at start and each time DoAttack picks a
    /// special. SetTimeUntilNextAttack keeps it there, because its floor of 4 is lower.
    /// </summary>
    private const float MinTimeBetweenSpecial = 15f;
    /// <summary>
    /// Scales the agent's speed into the animator's 0 to 1 range in SetAnimatorVelocity. For
    /// example, a speed of 0.1 targets 0.7, and any speed of about 0.143 or more targets the
    /// clamped maximum of 1.
    /// </summary>
    private const float TheEndMaxSpeedRCP = 7f;
    /// <summary>
    /// Counts down only while no attack is running, by the same scaled amount as
    /// timeUntilNextAttack, not by raw seconds. When it reaches zero or less, the attack range
    /// widens to SpecialAttackRange and the next host DoAttack picks a special.
    /// </summary>
    private float timeUntilAbleToDoSpecial = MinTimeBetweenSpecial;
    /// <summary>
    /// Chosen on the host at the start of DoAttack and sent to clients as a byte in SyncSubState.
    /// It is set back to Melee on every host attack before a special may replace it.
    /// </summary>
    private AttackMode attackMode;
    /// <summary>
    /// Index of the last special pick: 0 for overhead swing, 1 for meteor shower, 2 for explode.
    /// Starting at -1 means the first special is never re-rolled as a repeat.
    /// </summary>
    private int previousSpecialAttack = -1;
    /// <summary>
    /// Melee variant of the last attack: 0 and 1 are sword swings, 2 is the kick. It starts at -1
    /// and is sent as a byte, so -1 goes over the wire as 255 and ClientSyncSubState reads it back
    /// through sbyte as -1.
    /// </summary>
    private int lastAttackType = -1;
    /// <summary>
    /// Handle for the looping explosion charge sound. Together with the flag below, DoAttack or
    /// SubclassDoKill uses it to stop the sound, so the charge does not keep playing after the
    /// charge phase or after death.
    /// </summary>
    private JALVIRIOSoundSource soundExplodeCharge;
    private bool soundExplodeChargePlaying;
    /// <summary>
    /// Meteor shower counterpart of the explosion charge handle, stopped at the end of the 2 second
    /// charge or in SubclassDoKill.
    /// </summary>
    private JALVIRIOSoundSource soundMeteorCharge;
    private bool soundMeteorChargePlaying;

    /// <summary>
    /// Horizontal (XZ) distance to the target, refreshed in DoUpdate each frame the attack logic
    /// runs.
    /// </summary>
    private float distanceToTarget;

    /// <summary>
    /// Sent to clients as its numeric byte (Melee 0, MeteorShower 1, OverheadSwing 2, Explode 3),
    /// so host and client must share this order.
    /// </summary>
    private enum AttackMode
    {
        Melee,
        MeteorShower,
        OverheadSwing,
        Explode
    }

    /// <summary>
    /// Trigger hashes for otherAnimator. The Human set below is the matching trigger set sent to
    /// thisAnimator through SetAnimationTrigger, and each attack fires one trigger from each set.
    /// </summary>
    private static int Anim_TheEndMelee1 = Animator.StringToHash("Melee1");
    private static int Anim_TheEndMelee2 = Animator.StringToHash("Melee2");
    private static int Anim_TheEndMelee3 = Animator.StringToHash("Melee3");
    private static int Anim_TheEndOverheadGroundStrike = Animator.StringToHash("OverheadGroundStrike");
    private static int Anim_Explode = Animator.StringToHash("Explode");
    private static int Anim_ExplodeEnd = Animator.StringToHash("ExplodeEnd");
    private static int Anim_MeteorShower = Animator.StringToHash("MeteorShower");

    private static int Anim_HumanTheEndMelee1 = Animator.StringToHash("TheEndMelee1");
    private static int Anim_HumanTheEndMelee2 = Animator.StringToHash("TheEndMelee2");
    private static int Anim_HumanTheEndMelee3 = Animator.StringToHash("TheEndMelee3");
    private static int Anim_HumanTheEndOverheadGroundStrike = Animator.StringToHash("TheEndOverheadGroundStrike");
    private static int Anim_HumanExplode = Animator.StringToHash("TheEndExplode");
    private static int Anim_HumanExplodeEnd = Animator.StringToHash("TheEndExplodeEnd");
    private static int Anim_HumanMeteorShower = Animator.StringToHash("TheEndMeteorShower");

    /// <summary>
    /// Sets up movement, sound and status-effect flags, then links the built-in weapons to this
    /// enemy. SubclassEnemyLateInit runs afterwards to start the form countdown.
    /// </summary>
    protected override void SubclassEnemyInit()
    {
        // Keeps the base class from overriding max speed with a difficulty value. Speed here comes
        // from speedMod and SetSpeed in the update paths.
        getMaxSpeedFromDifficultyManager = false;

        maxLODDistanceForAttackSound = 10;

        minPauseBetweenPreCombatMoves = 2;
        minPauseBetweenPreCombatMoves = 20f;
        // The first pre-combat pause is a random time between the minimum and maximum pause.
        // DoUpdatePreCombat draws a new one after each random move.
        preCombatMovePauseTimeRemaining = UnityEngine.Random.Range(minPauseBetweenPreCombatMoves, maxPauseBetweenPreCombatMoves);

        hasPreFootstepSound = true;
        forceFootstepSound = true;

        // Turns off poison, shock, entangle, fire and plant-bomb effects. SetOnFire is also
        // overridden to do nothing.
        canPoison = false;
        canShock = false;
        canEntangle = false;
        canSetOnFire = false;
        canPlantBombExplode = false;

        // Only assigned ranged weapons are wired up. A missing cannon or shotgun is skipped
        // without error.
        if (cannonWeapon)
        {
            cannonWeapon.characterHolding = this;
            cannonWeapon.SetHeld(true);
        }

        if (shotgunWeapon)
        {
            shotgunWeapon.characterHolding = this;
            shotgunWeapon.SetHeld(true);
        }

        // Outside Beneath mode, the second animator gets its Stand trigger as soon as the enemy
        // starts.
        if (!GameManager.IsBeneath)
        {
            otherAnimator.SetTrigger("Stand");
        }

        if (bigGuyWeapon)
        {

            // Takes voxelWeapons[0] as the left hand and [1] as the right, so bigGuyWeapon needs
            // at least two voxel weapons.
            leftHandVoxelWeaponsBG = new VoxelWeapon[1] { bigGuyWeapon.voxelWeapons[0] };
            rightHandVoxelWeaponsBG = new VoxelWeapon[1] { bigGuyWeapon.voxelWeapons[1] };
            bigGuyWeapon.characterHolding = this;
            bigGuyWeapon.held = true;
            bigGuyWeapon.hasBeenHeld = true;
        }
        // Marking the swords held with hasBeenHeld set ties them to this enemy. DoAttack only sets
        // their isAttacking flag, and DoWooshSound opens their hit window.
        bigGuySwordWeapon.characterHolding = this;
        bigGuySwordWeapon.held = true;
        bigGuySwordWeapon.hasBeenHeld = true;

        smallGuySwordWeapon.characterHolding = this;
        smallGuySwordWeapon.held = true;
        smallGuySwordWeapon.hasBeenHeld = true;
    }

    /// <summary>
    /// Starts in the small form with 0.1 seconds left. The first update path to run the countdown
    /// then calls ShowBigGuy, which turns on the big renderers and makes the voxel elements
    /// indestructible, so the boss settles into the big form shortly after start.
    /// </summary>
    protected override void SubclassEnemyLateInit() //called once on start... should be the last function to be called when enemy wakes up on start... mainly should be called on start... but dont think it is possible to guarantee that it will execute last
    {
        isBigGuy = false;

        smallGuyTime = .1f;
    }

    /// <summary>
    /// No extra animator parameters are bound for this boss; the hashes above are static.
    /// </summary>
    protected override void SubclassAnimatorBinds()
    {
    }

    /// <summary>
    /// Every movement request goes through here, including pre-combat move points and random moves.
    /// On the throne nothing moves. During fightingLords any destination is replaced by bossPos, so
    /// the boss always walks back to that post.
    /// </summary>
    public override void SetDestination(Vector3 destination)
    {
        if (throneSit)
        {
            return;
        }
        if (firBossSetup && firBossSetup.fightingLords)
        {
            base.SetDestination(firBossSetup.bossPos.position);
        }
        else
        {
            base.SetDestination(destination);
        }
    }

    /// <summary>
    /// Public trigger hooks on otherAnimator only, for callers outside this class. Sit and
    /// StandFast below work the same way.
    /// </summary>
    public void Stand()
    {
        otherAnimator.SetTrigger("Stand");
    }

    /// <summary>
    /// Pre-combat movement is allowed only during the fightingLords phase. This gates the
    /// navigation block in DoUpdatePreCombat.
    /// </summary>
    public override bool WillMoveBeforeCombat()
    {
        if (firBossSetup && firBossSetup.fightingLords)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Runs before combat. It drives the form countdown, checks every combat-start condition
    /// (global anger, linked enemies, watched weapons, a disturbed sitting weapon), runs pre-combat
    /// navigation while fightingLords, and sets the locomotion value on both animators.
    /// </summary>
    public override void DoUpdatePreCombat(float deltaTime)
    {
        // Same countdown as in DoUpdate, so the form still switches back to the big boss before
        // combat has started.
        if (smallGuyTime > 0f)
        {
            isBigGuy = false;
            smallGuyTime -= deltaTime;
            if (smallGuyTime <= 0f)
            {
                ShowBigGuy();
            }
        }
        // When everyone is angry and nothing holds this enemy back, combat starts at once and the
        // rest of the pre-combat work is skipped for this frame.
        if (EntityManager.EveryoneIsAngry&&!waitForTrigger && !enterCombatOnceHit)
        {
            StartCombat(.3f, true, 15f);
            ragdolledAtStart = false;
        }
        else
        {
            // Chaos runs out here as well. When it expires the target is cleared, so a new one is
            // chosen later.
            if (chaosTime > 0f)//Shouldn't be chaos when not in combat
            {
                chaosTime -= deltaTime;
                if (chaosTime <= 0f)
                {
                    Target = null;
                }
            }
            // Combat starts as soon as any linked enemy is dead or in combat. Null entries are
            // skipped, and only the first match counts because of the break.
            if (enterCombatWithOthers != null)
            {
                for (int i = 0, len = enterCombatWithOthers.Length; i < len; i++)
                {
                    if (enterCombatWithOthers[i] != null)
                    {
                        if (enterCombatWithOthers[i].isDead || enterCombatWithOthers[i].InCombat())
                        {
                            StartCombat(.3f, true, 15f);
                            EntityManager.StartCombat();

                            // With attackPlayerFirst or attackEnemyFirst the current target is
                            // kept; otherwise it is cleared and a fresh search is forced.
                            if (attackPlayerFirst || attackEnemyFirst)
                            {
                                //NOP if the target is predetermined the combat should skip to the attack phase
                            }
                            else
                            {
                                Target = null;
                                FindNewTarget(true);
                            }
                            break;
                        }

                    }
                }
            }
            // Combat starts once any watched weapon is held by anyone. Entries are not
            // null-checked, so every slot must be filled.
            if (enterCombatWhenWeaponPickedUp != null)
            {
                for (int i2 = 0, len = enterCombatWhenWeaponPickedUp.Length; i2 < len; i2++)
                {
                    if (enterCombatWhenWeaponPickedUp[i2].held)
                    {
                        StartCombat(.3f, true, 15f);
                        EntityManager.StartCombat();
                        break;
                    }
                }
            }
            if (sittingOnWeapon != null)
            {
                // Combat starts when the weapon being sat on is picked up, moved more than 0.3
                // units from where it was (0.09 is 0.3 squared), or turned more than 10 degrees.
                if (sittingOnWeapon.held || Vector3.SqrMagnitude(sittingOnWeapon.xform.localPosition - sittingOnWeaponPosition) > .09f || Vector3.Angle(sittingOnWeapon.xform.forward, sittingOnWeaponForward) > 10f)
                {
                    StartCombat(0f, true, 15f);
                    if (10f - UnityEngine.Random.value > 0f)
                    {
                        // Knocks the boss down along its own forward direction with a random force
                        // between 20 and 50, applied at its position.
                        Knockdown(xform.forward * UnityEngine.Random.Range(20f, 50f), xform.localPosition, false);
                    }
                    sittingOnWeapon = null;
                    EntityManager.StartCombat();
                }
            }

            bool rotateWhileWaiting = false;
            // Pre-combat movement only runs when the LOD distance layer is 5 or less and
            // WillMoveBeforeCombat allows it, which here means during fightingLords.
            if (!inCombat && lodDistance <= 5 && WillMoveBeforeCombat())
            {
                // One-time setup. With no start target, no random roaming, no external control and
                // no move points, navigation is never enabled and point following is switched off.
                if (!setupPreCombatMove)
                {
                    setupPreCombatMove = true;
                    bool setupNav = true;
                    if (startTarget == null && !randomlyMoveBeforeCombat && !externallyControlledPreCombatMovement)
                    {
                        if (preCombatMovePoints.Length == 0)
                        {
                            followPreCombatMovePoints = false;
                            setupNav = false;
                        }
                    }
                    if (setupNav)
                    {
                        if (rvoController)
                        {
                            rvoController.enabled = true;
                        }

                        if (navMeshAgent)
                        {
                            navMeshAgent.enabled = true;
                        }

                        navAgentActivated = true;
                        StartMoving();
                        SetSpeed(speedMod);

                        // The combat animation blends in over 0.3 seconds outside arena mode and
                        // switches instantly in arena mode.
                        if (!GameManager.IsArena)
                        {
                            StartCombatAnimation(.3f, true);
                        }
                        else
                        {
                            StartCombatAnimation(0f, true);
                        }
                    }

                }
                // Waypoints are checked at most every 0.2 unscaled seconds, and only while moving
                // and not externally controlled.
                if (!stopped && !externallyControlledPreCombatMovement && Time.unscaledTime - lastPreCombatMoveChangeTime > .2f)
                {
                    bool changePoint = false;
                    if (!navMeshAgent.hasPath)
                    {
                        changePoint = true;
                    }
                    else
                    {
                        // A point counts as reached within 0.75 units when roaming and within 0.25
                        // units when heading for a start target. Reaching the start target clears
                        // it, ends the combat animation outside arena mode and zeroes the velocity
                        // parameter.
                        if (navMeshAgent.remainingDistance < (startTarget == null ? 0.75f : .25f))
                        {
                            changePoint = true;

                            if (startTarget != null)
                            {
                                startTarget = null;
                                if (!GameManager.IsArena)
                                {
                                    StopCombat(.3f);
                                }
                                if (thisAnimator.isInitialized)
                                {
                                    animatorVelocity = 0f;
                                    thisAnimator.SetFloat(AnimationVelocity, animatorVelocity);
                                }
                            }
                        }
                    }

                    // Roaming waits out a pause before picking the next point. The pause drops by
                    // frame time on each frame it is checked, because lastPreCombatMoveChangeTime
                    // only moves forward when a point is actually chosen, so the 0.2 second gate
                    // stays open while waiting.
                    if (changePoint && startTarget == null && !followPreCombatMovePoints && randomlyMoveBeforeCombat)
                    {
                        preCombatMovePauseTimeRemaining -= deltaTime;
                        if (preCombatMovePauseTimeRemaining > 0)
                        {
                            changePoint = false;
                        }
                    }
                    if (changePoint)
                    {
                        if (startTarget != null)
                        {
                            SetDestination(startTarget.localPosition);
                        }
                        else if (followPreCombatMovePoints)
                        {
                            // After the last move point, the path either restarts at
                            // loopPreCombatMovePointsIndex or ends: following stops, the combat
                            // animation ends outside arena mode and the velocity parameter is
                            // zeroed.
                            if (preCombatMoveIndex >= preCombatMovePoints.Length)
                            {
                                if (loopPreCombatMovePoints)
                                {
                                    preCombatMoveIndex = loopPreCombatMovePointsIndex;
                                }
                                else
                                {
                                    followPreCombatMovePoints = false;
                                    if (!GameManager.IsArena)
                                    {
                                        StopCombat(.3f);
                                    }
                                    if (thisAnimator.isInitialized)
                                    {
                                        animatorVelocity = 0f;
                                        thisAnimator.SetFloat(AnimationVelocity, animatorVelocity);
                                    }
                                }
                            }
                            if (followPreCombatMovePoints)
                            {
                                SetDestination(preCombatMovePoints[preCombatMoveIndex]);
                                preCombatMoveIndex++;
                            }
                        }
                        else
                        if (randomlyMoveBeforeCombat)
                        {
                            // Picks a uniformly random point inside the box between
                            // randomMoveBoundsMin and randomMoveBoundsMax, then draws the next
                            // pause.
                            SetDestination(new Vector3(UnityEngine.Random.Range(this.randomMoveBoundsMin.x, this.randomMoveBoundsMax.x), UnityEngine.Random.Range(this.randomMoveBoundsMin.y, this.randomMoveBoundsMax.y), UnityEngine.Random.Range(this.randomMoveBoundsMin.z, this.randomMoveBoundsMax.z)));
                            preCombatMovePauseTimeRemaining = UnityEngine.Random.Range(minPauseBetweenPreCombatMoves, maxPauseBetweenPreCombatMoves);
                        }

                        lastPreCombatMoveChangeTime = Time.unscaledTime;
                    }
                }
                // Marks this frame as waiting, so the velocity block below still drives the idle
                // or walk animation.
                RotateWhileStoppedUpdate();
                rotateWhileWaiting = true;
            }
            if (hasAnimator)
            {
                // Freezes the animator while stunned or entangled and restores normal speed
                // otherwise, writing speed only when it differs from 1.
                if (stunned || isEntangled)
                {
                    thisAnimator.speed = 0f;
                }
                else if (1f != thisAnimator.speed)
                {
                    thisAnimator.speed = 1f;
                }
                if (rotateWhileWaiting || (hasMoved && rvoController.hostVelocity.sqrMagnitude > 0f))//If we are waiting on a combat trigger, show some idle movement anyway
                {
                    if (!stunned)
                    {
                        float sqrMag = rvoController.hostVelocity.sqrMagnitude;
                        // Speeds under 0.1 (squared 0.01) count as standing still and write zero
                        // to both animators.
                        if (sqrMag < .01f)
                        {
                            if (thisAnimator.isInitialized)
                            {
                                animatorVelocity = 0f;
                                thisAnimator.SetFloat(AnimationVelocity, animatorVelocity);
                                otherAnimator.SetFloat(AnimationVelocity, animatorVelocity);
                            }
                        }
                        else
                        {
                            // Eases the stored velocity toward speed times MaxSpeedRCP at a rate
                            // of 10 times frame time. The next step bends it with 1 - (1 - v)
                            // squared, so v = 0.5 becomes 0.75.
                            currentAnimationVelocity = Mathf.Lerp(currentAnimationVelocity, Mathf.Sqrt(sqrMag) * MaxSpeedRCP, 10f * deltaTime);

                            if (thisAnimator.isInitialized)
                            {
                                animatorVelocity = 1f - Mathf.Pow(1f - currentAnimationVelocity, 2f);
                                thisAnimator.SetFloat(AnimationVelocity, animatorVelocity);
                                otherAnimator.SetFloat(AnimationVelocity, animatorVelocity);
                            }
                        }
                    }
                }
                else
                {
                    if (thisAnimator.isInitialized)
                    {
                        animatorVelocity = 0f;
                        thisAnimator.SetFloat(AnimationVelocity, animatorVelocity);
                        otherAnimator.SetFloat(AnimationVelocity, animatorVelocity);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Main combat update. It handles the form countdown, explosion and chaos timers, knockdown
    /// drain, weapon pickup search, off-mesh-link jumps, range checks that start DoAttack, speed
    /// selection (including lunges), the shield pose blend, and finally the animator velocity.
    /// </summary>
    public override void DoUpdate(float deltaTime)
    {
        bool kd = (knockedDownTime > 0f);

        if (smallGuyTime > 0f)
        {
            isBigGuy = false;
            smallGuyTime -= deltaTime;
            if (smallGuyTime <= 0f)
            {
                ShowBigGuy();
            }
        }

        // Advances a pending explosion each frame while its timer is positive.
        if (explodeTime > 0f)
        {

            ExplodeUpdate(deltaTime, true);
        }
        if (chaosTime > 0f)
        {
            chaosTime -= deltaTime;
            if (chaosTime <= 0f)
            {
                Target = null;
            }
        }

        // While knocked down and not stuck, only the knockdown timer drains, scaled by the
        // always-update multiplier and stunnedSpeed. Everything below waits until it reaches zero.
        if (kd && !IsStuck())
        {
            knockedDownTime -= deltaTime * UpdateTimeAlwaysMultiplier * stunnedSpeed;
        }
        else
        {
            // While ragdolled nothing else is updated this frame.
            if (hasRagdoll && ragdoll.Ragdolled)
            {
            }
            else
            {
                if (!isEntangled)
                {
                    // RVO avoidance is turned off while fightingLords and on otherwise. It is set
                    // every frame, so it follows the phase flag right away.
                    if (firBossSetup && firBossSetup.fightingLords)
                    {
                        rvoController.doAvoidance = false;
                    }
                    else
                    {
                        rvoController.doAvoidance = true;
                    }

                    // The pickup search runs with no weapon, or with a weapon that can be held
                    // with a shield while a shield is carried. A candidate already held by someone
                    // is dropped, and the chance to look and the next check interval depend on
                    // emotional state.
                    if (!hasWeapon || (weapon.canHoldWithShield && hasShield))
                    {
                        if (canPickUpWeapons)
                        {
                            if (nextCheckForWeaponTime < Time.time)
                            {
                                if (weaponToPickUp && weaponToPickUp.characterHolding != null)
                                {
                                    weaponToPickUp = null;
                                }

                                if (!weaponToPickUp)
                                {
                                    if (UnityEngine.Random.value < (emotionalState == EmotionalState.Angry ? chanceToPickUpWeaponAngry : chanceToPickUpWeaponNormal))
                                    {
                                        FindWeaponToPickup(hasWeapon && leftArmInTact && rightArmInTact);
                                    }
                                }
                                nextCheckForWeaponTime = Time.time + (emotionalState == EmotionalState.Normal ? SearchForWeaponFrequency : SearchForWeaponFrequencyMad);
                            }
                        }
                    }
                    // The first frame on an off-mesh link fires the jump trigger and starts a 1.1
                    // second completion routine. wasOnOffMeshLink keeps this from firing again.
                    if (!wasOnOffMeshLink && navMeshAgent.TraversingLink)
                    {
                        wasOnOffMeshLink = true;
                        SetAnimationTrigger(AnimationJump, true);
                        StartCoroutine(CompleteOffMeshLink(1.1f));
                    }

                    // A delayed hurt sound plays once its timer crosses zero.
                    if (timeUntilHurtSound > 0f)
                    {
                        timeUntilHurtSound -= deltaTime;
                        if (timeUntilHurtSound <= 0f)
                        {
                            PlayHurtSoundInstant(hurtSoundDamageAmount);
                        }
                    }


                    // forceStop stays true when there is no live target. That clears the forced
                    // nav velocity further down, so a finished lunge does not keep pushing the
                    // agent.
                    bool forceStop = true;
                    if (hasTarget && !target.IsDead())
                    {
                        // During fightingLords no range check or attack happens; the boss only
                        // holds its post.
                        if (firBossSetup && firBossSetup.fightingLords)
                        {
                        }
                        else
                        {

                            Vector3 playerPos = target.GetTargetPosition();
                            Vector3 xformPos = xform.localPosition;

                            // After these subtractions playerPos holds the offset from the boss to
                            // the target, not a position.
                            playerPos.x -= xformPos.x;
                            playerPos.y -= xformPos.y;
                            playerPos.z -= xformPos.z;

                            forceStop = SubClassEnemyUpdateWithTarget();
                            // Within 10 units (squared 100) of the local player, the player is
                            // told that combat is near.
                            if (target.IsLocalPlayer() && playerPos.sqrMagnitude < 100f)
                            {
                                CharacterManager.player.CombatInfluence();
                            }

                            if (forceStop)
                            {
                                bool forceAttack = false;
                                // The forced-swing timer only runs while idle and not in any
                                // reaction or special animation. Each time it elapses it is topped
                                // up by swingEverySeconds and one attack is forced.
                                if (!isAttacking && swingEverySeconds > 0f && !inArmCutAnimation && !inFaceClutchAnimation && !inShieldStaggerAnimation && !inSpecialAnimation)
                                {
                                    timeUntilForcedSwing -= deltaTime * UpdateTimeAlwaysMultiplier * stunnedSpeed;
                                    if (timeUntilForcedSwing <= 0f)
                                    {
                                        timeUntilForcedSwing += swingEverySeconds;
                                        forceAttack = true;
                                    }
                                }

                                bool lunging = false;
                                float heightDiff = Mathf.Abs(playerPos.y);

                                float distanceXZSqr = playerPos.x * playerPos.x + playerPos.z * playerPos.z;
                                distanceToTarget = Mathf.Sqrt(distanceXZSqr);
                                // Attack range is 25 once a special is ready. Otherwise it is 0.5
                                // + extraAttackRange + the target's attack distance + extra weapon
                                // range, minus 3 in the small form. For example, 0 + 1.5 + 1 gives
                                // 3 units for the big form and 0 for the small one.
                                float toAttackRange = timeUntilAbleToDoSpecial <= 0f ? SpecialAttackRange : 0.5f + extraAttackRange + (target.GetTargetAttackDistance() + ExtraWeaponRange()) - (isBigGuy ? 0f : 3f);

                                float attackRangeSqr = toAttackRange * toAttackRange;
                                float toStopRange = toAttackRange * StopMovingRangeMultiplier;
                                // An attack needs a forced swing, or a height gap under 2.5 with
                                // the target in range (or a valid lunge), and in every case the
                                // boss must be facing the target.
                                if (forceAttack || (heightDiff < 2.5f && (distanceXZSqr < attackRangeSqr || (allowLunge && CheckLungeConditions(distanceXZSqr, out lunging))) && IsFacingTargetForAttack()))
                                {
                                    if (!stopped && !fixingPosition && distanceXZSqr < toStopRange * toStopRange)//We always want to stop moving if we are going to attack, this will keep the enemy from stopping at the wrong time and then starting to walk again before an attack
                                    {
                                        StopMoving(true);
                                    }

                                    // Once the attack cooldown has run out, DoAttack starts and
                                    // runs up to its first yield, so on the host a special has
                                    // already reset timeUntilAbleToDoSpecial before
                                    // SetTimeUntilNextAttack reads it.
                                    if (!isAttacking && timeUntilNextAttack <= 0f)
                                    {
                                        wasInRange = true;
                                        if (!isAttacking)
                                        {
                                            StartCoroutine(DoAttack(false));
                                            SetTimeUntilNextAttack();
                                        }
                                    }
                                    else if (!isAttacking)
                                    {
                                        // The cooldown and the special timer both drop by frame
                                        // time scaled by MaxAttackDamageWaitTime, attack speed,
                                        // the update multiplier and stunnedSpeed, and only while
                                        // no attack is running.
                                        float attackWaitAdvanceAmount = deltaTime * MaxAttackDamageWaitTime * attackSpeedMultiplier * UpdateTimeAlwaysMultiplier * stunnedSpeed;
                                        timeUntilNextAttack -= attackWaitAdvanceAmount;
                                        timeUntilAbleToDoSpecial -= attackWaitAdvanceAmount;
                                    }
                                }
                                else
                                {
                                    // Out of range: walking resumes once the target is beyond the
                                    // stop range, and both timers keep draining as above.
                                    wasInRange = false;
                                    if (!isAttacking && stopped && !fixingPosition && distanceXZSqr > toStopRange * toStopRange)
                                    {
                                        StartMoving();
                                    }

                                    if (!isAttacking)
                                    {
                                        float attackWaitAdvanceAmount = deltaTime * MaxAttackDamageWaitTime * attackSpeedMultiplier * UpdateTimeAlwaysMultiplier * stunnedSpeed;
                                        timeUntilNextAttack -= attackWaitAdvanceAmount;
                                        timeUntilAbleToDoSpecial -= attackWaitAdvanceAmount;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // With no live target the boss keeps walking.
                        if (stopped)
                        {
                            StartMoving();
                        }
                    }

                    //This is a little hack so that the enemy doesn't get bounced around since we can't guarantee that the target was for attack or not (lots of condition checks so brain washing with conditionals seems unnecessary)
                    if (forceStop)
                    {
                        // Clears any forced velocity left over from a lunge whenever no target is
                        // being attacked this frame.
                        navMeshAgent.useForcedVelocity = false;
                    }

                    // Speed is zero during reaction animations, special animations, or while
                    // canMove is false, which DoAttack sets for the whole of each special.
                    if (inArmCutAnimation || inFaceClutchAnimation || inShieldStaggerAnimation || inSpecialAnimation || !canMove)
                    {
                        if (!stopped)
                        {
                            SetSpeed(0f);
                        }
                    }
                    else if (impactAnimating)
                    {
                        if (!stopped)
                        {
                            SetSpeed(MinSpeedMod);
                        }
                    }
                    else if (lungeTime < 1f)
                    {
                        // The lunge moves along a curve. Velocity is the change in the curve value
                        // divided by frame time, times 3.5. For example, going from 0.2 to 0.3
                        // over 0.02 seconds gives 5 × 3.5 = 17.5 units per second along
                        // lungeDirection.
                        lungeTime += deltaTime * LungeMovementSpeed;
                        if (lungeTime > 1f)
                        {
                            lungeTime = 1f;
                        }

                        float t = lungeMovement.Evaluate(lungeTime);
                        Vector3 lungeAmount = lungeDirection * ((t - lungeTLastFrame) / deltaTime) * (4f - .5f);
                        lungeAmountLastFrame = lungeAmount;
                        lungeTLastFrame = t;
                        navMeshAgent.useForcedVelocity = true;
                        navMeshAgent.forcedVelocity = lungeAmount;
                    }
                    else
                    {
                        if (!stopped)
                        {
                            if(EntityManager.EveryoneIsAngry)
                            {
                                if (target != null && navMeshAgent.hasPath)
                                {
                                    float dist = PrideTor.Distance(target.GetTargetPosition(), GetTargetPosition());
                                    // When everyone is angry, speed scales with distance to the
                                    // target: 4 units or less gives 0.5, 12 or more gives 1.0, and
                                    // 8 gives 0.75, because InverseLerp clamps its result to 0 to
                                    // 1.
                                    float targetSpeedMod = Mathf.LerpUnclamped(.5f, 1.0f, Mathf.InverseLerp(4f, 12f, dist));
                                    speedMod = targetSpeedMod;
                                    SetSpeed(speedMod);
                                }
                                else
                                {
                                    speedMod = 0.5f;
                                    SetSpeed(speedMod);
                                }
                            }
                            else
                            {
                                // When not everyone is angry the boss walks at the minimum speed
                                // modifier.
                                SetSpeed(MinSpeedMod);
                            }
                            
                        }
                        RotateWhileStoppedUpdate();
                    }
                    // The shield pose layer blends at 5 per second, so it takes 0.2 seconds to go
                    // fully in or out. It goes in only with a shield, no weapon and no attack
                    // running.
                    if (hasShield)
                    {
                        if (!hasWeapon && !isAttacking)
                        {
                            if (shieldPoseLayerWeight < 1f)
                            {
                                shieldPoseLayerWeight += deltaTime * 5f;
                                if (shieldPoseLayerWeight > 1f)
                                {
                                    shieldPoseLayerWeight = 1f;
                                }
                                SetAnimatorLayerWeight(AnimationLayerShieldPose, shieldPoseLayerWeight * MaxAnimationLayerWeightShieldPose);
                            }
                        }
                        else
                        {
                            if (shieldPoseLayerWeight > 0f)
                            {
                                shieldPoseLayerWeight -= deltaTime * 5f;
                                if (shieldPoseLayerWeight < 0f)
                                {
                                    shieldPoseLayerWeight = 0f;
                                }
                                SetAnimatorLayerWeight(AnimationLayerShieldPose, shieldPoseLayerWeight * MaxAnimationLayerWeightShieldPose);
                            }
                        }
                    }

                    if (hasAnimator)
                    {
                        // Feeds the RVO host velocity into this class's SetAnimatorVelocity, which
                        // writes to both animators.
                        SetAnimatorVelocity(rvoController.hostVelocity.sqrMagnitude);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Client path: runs the same form countdown with Time.deltaTime, so clients switch back to the
    /// big form on the same timer, then hands over to the base client update.
    /// </summary>
    public override void DoUpdateMuliplayerClient()
    {
        if (smallGuyTime > 0f)
        {
            isBigGuy = false;
            smallGuyTime -= Time.deltaTime;
            if (smallGuyTime <= 0f)
            {
                ShowBigGuy();
            }
        }
        base.DoUpdateMuliplayerClient();
    }

    /// <summary>
    /// Turns the boss on the spot toward its target. It only acts when stopped, or always while
    /// throneSit is set.
    /// </summary>
    public override void RotateWhileStoppedUpdate()
    {
        if (throneSit || (!stunned && stopped && !IsLunging && !changingTargetWhileAttacking && hasTarget && !pickingUpWeapon && !mustPickUpStartingWeapon))
        {
            if (target != null)
            {
                Vector3 targetPosition = target.GetTargetPosition();
                Vector3 localPosition = base.transform.localPosition;
                this.dirToTarget.x = targetPosition.x - localPosition.x;
                this.dirToTarget.y = 0f;
                this.dirToTarget.z = targetPosition.z - localPosition.z;
                // During fightingLords, standing within 1 unit of bossPos (squared distance under
                // 1) makes the boss face bossPos's flattened forward direction instead of the
                // target.
                if (firBossSetup && firBossSetup.fightingLords)
                {
                    if (PrideTor.DistanceSqr(firBossSetup.bossPos.position, base.transform.localPosition) < 1f)
                    {
                        dirToTarget = firBossSetup.bossPos.forward;
                        dirToTarget.y = 0f;
                    }
                }
                // A zero horizontal direction is skipped, which avoids dividing by zero when
                // normalising.
                if (this.dirToTarget.x != 0f || this.dirToTarget.z != 0f)
                {
                    float inverseLength = 1f / Mathf.Sqrt(this.dirToTarget.x * this.dirToTarget.x + this.dirToTarget.z * this.dirToTarget.z);
                    this.dirToTarget.x *= inverseLength;
                    this.dirToTarget.z *= inverseLength;
                    Quaternion localRotation = base.transform.localRotation;
                    Quaternion to = Quaternion.LookRotation(this.dirToTarget, PrideTor.Vector3Up);
                    if (this.stopped)
                    {
                        // A dot product close to ±1 means the rotation is already reached (q and
                        // -q are the same rotation), so turning stops there.
                        float dot = Quaternion.Dot(localRotation, to);
                        if (dot < 0.9998f && dot > -0.9998f)
                        {
                            // Turns at most frame time × agent rotationSpeed ×
                            // stationaryRotationSpeedMultiplier × stunnedSpeed degrees per frame,
                            // and one tenth of that on the throne.
                            Quaternion localRotation2 = Quaternion.RotateTowards(localRotation, to, (Time.deltaTime * base.navMeshAgent.rotationSpeed * this.stationaryRotationSpeedMultiplier * (throneSit ? .1f : 1f)) * stunnedSpeed);
                            base.transform.localRotation = localRotation2;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Freezes or restores animator speed, then writes the locomotion value to both animators. It
    /// is zero below a speed of 0.1; above that the value eases toward speed × 7, is clamped to 0
    /// to 1, curved, and scaled by 1.72.
    /// </summary>
    protected override void SetAnimatorVelocity(float velocitySqr)
    {
        if (stunned || isEntangled)
        {
            thisAnimator.speed = 0f;
        }
        else if (1f != thisAnimator.speed)
        {
            thisAnimator.speed = 1f;
        }
        if (!stunned && !isEntangled)
        {
            if (velocitySqr < .01f)
            {
                if (thisAnimator.isInitialized)
                {
                    animatorVelocity = 0f;
                    thisAnimator.SetFloat(AnimationVelocity, animatorVelocity);
                    otherAnimator.SetFloat(AnimationVelocity, animatorVelocity);
                }
            }
            else
            {
                var deltaTime = Time.deltaTime;
                float targetAnimationVelocity = Mathf.Sqrt(velocitySqr);
                // Clamp01 keeps the eased value at 1 or less, so with the curve the written value
                // peaks at 1.72. For example, v = 0.5 gives 0.75 × 1.72 = 1.29.
                currentAnimationVelocity = Mathf.Clamp01(Mathf.Lerp(currentAnimationVelocity, targetAnimationVelocity*TheEndMaxSpeedRCP, 10f * deltaTime));
                if (thisAnimator.isInitialized)
                {
                    animatorVelocity = (1f - Mathf.Pow(1f - currentAnimationVelocity, 2f))* 1.72f;
                    thisAnimator.SetFloat(AnimationVelocity, animatorVelocity);
                    otherAnimator.SetFloat(AnimationVelocity, animatorVelocity);
                }
            }
        }
    }

    /// <summary>
    /// A pending instant attack is used once and lets the next attack start right away. Otherwise
    /// the next attack waits 2.8 to 3.3 seconds, and the special timer is raised to at least 4: a
    /// melee attack with 1.2 left leaves 4, and a special just reset to 15 stays at 15.
    /// </summary>
    protected override void SetTimeUntilNextAttack()
    {
        if (instantAttack)
        {
            instantAttack = false;
            timeUntilNextAttack = 0f;
        }
        else
        {
            timeUntilNextAttack = UnityEngine.Random.Range(2.8f, 3.3f);
            timeUntilAbleToDoSpecial = Mathf.Max(4, timeUntilAbleToDoSpecial);
        }
    }

    /// <summary>
    /// Applies the navigation agent's movement to the visible transform after the other updates.
    /// Position is copied, with optional ground snapping, when it changes by more than 0.01 in X or
    /// Z. Rotation is copied, or replaced by facing a pickup, while moving, fetching a weapon or
    /// without a target.
    /// </summary>
    public override void DoLateUpdate()
    {
        hitForce.x = 0f;
        hitForce.y = 0f;
        hitForce.z = 0f;

        // Registers once for reaction-animation updates. DoUpdateReactionAnimation clears the flag
        // when nothing is left to do, which lets a later frame register again.
        if (!setToUpdateReactionAnimations && RequiresReactionAnimationUpdate())
        {
            setToUpdateReactionAnimations = true;
            EnemyManager.EnemiesRequiringReactionAnimationUpdate.Add(this);
        }
        if (navAgentActivated && !wasOnOffMeshLink)
        {
            Vector3 newPosition = navMeshAgentTransform.localPosition;
            if (Mathf.Abs(previousPosition.x - newPosition.x) > 0.01f || Mathf.Abs(previousPosition.z - newPosition.z) > 0.01f)
            {
                if (snapToGround && lodIsVisible)
                {
                    // Casts down from 0.75 above the new position, for a
                    // length of 2.5, and rests the body 0.025 above the
                    // ground hit; with no hit the nav height is kept.
                    newPosition.y += 0.75f;
                    if (Physics.Raycast(newPosition, Vector3Down, out var raycastHit, 2.5f, (1 << LayerManager.DefaultLayer) | (1 << LayerManager.EnvironmentOnlyLayer)))
                    {
                        newPosition.y = raycastHit.point.y + 0.025f;
                    }
                }
                xform.localPosition = newPosition;
                previousPosition.x = newPosition.x;
                previousPosition.y = newPosition.y;
                previousPosition.z = newPosition.z;
            }
            if (!stopped || pickingUpWeapon || weaponToPickUp || target == null)
            {
                // Turning toward a pickup is only tried when heading to a weapon and not yet
                // picking it up. It is skipped when the boss already holds a weapon and the pickup
                // is not a shield, or already has a shield and the pickup is one.
                bool trySetRot = !pickingUpWeapon && weaponToPickUp;
                if (trySetRot)
                {
                    if (weapon && !weaponToPickUp.isShield || (hasShield && weaponToPickUp.isShield))
                    {
                        trySetRot = false;
                    }
                }
                if (trySetRot)
                {
                    trySetRot = RotateToFacePickup();
                }
                if (!trySetRot)
                {
                    if (!pickingUpWeapon)
                    {
                        Quaternion rot = navMeshAgentTransform.localRotation;

                        // The rotation is written only when a component has changed, and
                        // previousRotation keeps the last value written.
                        if (previousRotation.x != rot.x || previousRotation.z != rot.z || previousRotation.y != rot.y || previousRotation.w != rot.w)
                        {
                            xform.localRotation = rot;
                            previousRotation.x = rot.x;
                            previousRotation.y = rot.y;
                            previousRotation.z = rot.z;
                            previousRotation.w = rot.w;
                        }
                    }
                }
            }
        }
        else
        {
            // Reached while on an off-mesh link with navigation active. The agent is moved back to
            // the visible transform and takes its rotation, the reverse of the usual copy.
            if (navAgentActivated)
            {
                Teleport(xform.localPosition);
                navMeshAgentTransform.localRotation = xform.localRotation;
            }
        }
    }
    protected override void SetFace(byte faceType)
    {
        //BODY DOES NOT HAVE FACIAL EXPRESSIONS
    }
    /// <summary>
    /// Processes pending limb-cut reactions and expires arm-cut, face-clutch and shield-stagger
    /// animations by their force-stop times. It returns true while any of these still needs
    /// updates, and clears the registration flag once nothing does.
    /// </summary>
    public override bool DoUpdateReactionAnimation()
    {
        bool kd = knockedDownTime > 0f;
        bool result = false;
        if (hadSeverOrDamage > 0)
        {
            // Each call uses up one pending sever. If the current animator cannot play the arm-cut
            // reaction yet, the count is put back so the next call tries again.
            hadSeverOrDamage--;
            if (leftArmInTact && (leftArmCut || (!kd && (handTransformLeft == null || !handTransformLeft.IsChildOf(transform)))))//if the enemy is using an anim controller that doesn't have anims for limb cut RIGHT NOW... but will have anims when the arm comes off
            {
                if (usingCombatAnimator || !doAnimatorControllerChanges)
                {
                    DoArmCutReaction(true);
                }
                else
                {
                    hadSeverOrDamage++;
                }
            }
            else if (rightArmInTact && (rightArmCut || (!kd && (handTransformRight == null || !handTransformRight.IsChildOf(transform)))))
            {
                if (usingCombatAnimator || !doAnimatorControllerChanges)
                {
                    DoArmCutReaction(false);
                }
                else
                {
                    hadSeverOrDamage++;
                }
            }
            if (hadSeverOrDamage > 0)
            {
                result = true;
            }
        }
        // Only one of the three reaction animations is checked per call, in the order arm cut,
        // face clutch, shield stagger. Each ends once Time.time passes its force-stop time.
        if (inArmCutAnimation)
        {
            if (Time.time > forceStopArmCutAnimationTime)
            {
                inArmCutAnimation = false;
            }
            else
            {
                result = true;
            }
        }
        else if (inFaceClutchAnimation)
        {
            if (Time.time > forceStopFaceClutchAnimationTime)
            {
                inFaceClutchAnimation = false;
            }
            else
            {
                result = true;
            }
        }
        else if (inShieldStaggerAnimation)
        {
            if (Time.time > forceStopShieldStaggerAnimationTime)
            {
                inShieldStaggerAnimation = false;
            }
            else
            {
                result = true;
            }
        }
        if (result == false)
        {
            setToUpdateReactionAnimations = false;
        }
        return result;
    }
    /// <summary>
    /// Handles losing an arm. A two-handed weapon is always dropped. Otherwise the weapon is
    /// dropped when the lost arm is the weapon hand, and the shield when it is the other hand. The
    /// remaining arm takes over handedness, and losing both arms multiplies attack damage by 0.4
    /// (50 becomes 20).
    /// </summary>
    protected override void DoArmCutReaction(bool left)
    {
        if (left && leftArmInTact || (!left && rightArmInTact))
        {
            if (left)
            {
                leftArmCut = false;
            }
            if (!left)
            {
                rightArmCut = false;
            }
            if (hasWeapon && (this.weapon.weaponHoldType == Weapon.WeaponHoldType.TwoHandedThick || weapon.weaponHoldType == Weapon.WeaponHoldType.TwoHandedThin))
            {
                DropWeapon();
            }
            else
            {
                if (this.leftHanded == left)
                {
                    if (weapon)
                    {
                        DropWeapon();
                    }
                }
                else
                if (this.leftHanded != left)
                {
                    if (shield)
                    {
                        DropShield();
                    }
                }
            }
            if (left)
            {
                leftArmInTact = false;
                if (rightArmInTact)
                {
                    SetHandedness(true);
                }
            }
            else
            {
                if (!left)
                {
                    rightArmInTact = false;
                    if (leftArmInTact)
                    {
                        SetHandedness(false);
                    }
                }
            }
            if (!rightArmInTact && !leftArmInTact)
            {
                attackDamageMultiplier *= 0.4f;
            }
        }
    }

    /// <summary>
    /// Ends any attack. Without a held weapon, each built-in weapon that is still attacking is
    /// stopped. The animator goes back to full culling only beyond LOD distance layer 5, since
    /// DoAttack switched it to AlwaysAnimate.
    /// </summary>
    public override void StopAttacking()
    {
        if (hasWeapon)
        {
            weapon.StopAttacking();// Don't include shield, could mess up hand
        }
        else
        {
            if (this.leftHandPunchWeapon.isAttacking)
            {
                this.leftHandPunchWeapon.StopAttacking();
            }
            if (bigGuyWeapon.isAttacking)
            {
                bigGuyWeapon.StopAttacking();
            }
            if (bigGuySwordWeapon.isAttacking)
            {
                bigGuySwordWeapon.StopAttacking();
            }
            if (smallGuySwordWeapon.isAttacking)
            {
                smallGuySwordWeapon.StopAttacking();
            }
        }
        changingTargetWhileAttacking = false;
        isAttacking = false;
        if (hasAnimator && lodDistance > 5)
        {
            thisAnimator.cullingMode = Enemy.EnemyFullCullMode;
        }
    }

    public void Sit()
    {
        otherAnimator.SetTrigger("Sit");
    }

    public void StandFast()
    {
        otherAnimator.SetTrigger("Stand2");
    }

    /// <summary>
    /// Enters combat. The non-combat animation weight target is cleared on every call, but the rest
    /// runs only on the first call and never during fightingLords, so inCombat stays false in that
    /// phase.
    /// </summary>
    public override void StartCombat(float transitionTime = 0.3f, bool sync = true, float alertRange = 15f)
    {
        nonCombatAnimationWeightTarget = 0f;
        if (!inCombat)
        {
            if (!firBossSetup || !firBossSetup.fightingLords)
            {
                CharacterManager.EnemyStartedCombat(this);

                if (!hasPlayedDetectionSound && !IsKnockedDown && hasTarget && target.IsAPlayer() && !isDead)
                {
                    PlayDetectionSound();
                }
                inCombat = true;
                if (hasPlayedIdleSound)
                {
                    // Slot 3 of the loop-sound parameters marks in-combat. It is pushed to the
                    // idle sound only if that sound has already played.
                    loopSoundTypeParameterValues[3] = 1f;
                    idleSound.FMODSetParameter(parameterLoopInCombatId, loopSoundTypeParameterValues[3]);
                }
                if (hasAnimator)
                {
                    this.thisAnimator.SetBool(Enemy.AnimationInCombat, this.inCombat);
                }
                // Only the host or a single-player game switches on navigation here. The RVO
                // controller is moved to the current position first, so it does not start from a
                // stale position.
                if (NetworkManager.IsSinglePlayerOrHost)
                {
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
                StartCombatAnimation(transitionTime, false);
                if (nonCombatAnimaton)
                {
                    nonCombatAnimaton.StopAnimation(thisAnimator);

                    if (nonCombatStaticWeapon)
                    {
                        nonCombatStaticWeapon.SetActive(false);
                        if (weapon)
                        {
                            weapon.gameObject.SetActive(true);
                        }
                    }
                }
                if (!hasAnimator)
                {
                    thisAnimator = this.GetComponent<Animator>();
                }
                if (hasAnimator)
                {
                    if (thisAnimator.isInitialized)
                    {
                        SetHandedness(!leftHanded);
                    }
                }
                if (weapon)
                {
                    weapon.SetHandHold(true, true, !leftHanded);
                    Transform mainWeaponXform = this.HandTransform;

                    weapon.SetHandHoldPosition(mainWeaponXform.position, mainWeaponXform.forward, mainWeaponXform.up);
                }
                if (shield)
                {
                    shield.SetHandHold(true, true, leftHanded);
                    Transform offWeaponXform = this.OffHandTransform;

                    shield.SetHandHoldPosition(offWeaponXform.position, offWeaponXform.forward, offWeaponXform.up);
                }

                // An enemy that starts ragdolled drops its navigation and starts the knockdown
                // recovery routine instead of walking straight away.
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

                    knockedDownTime = -1;
                    recoverFromKnockdownRoutine = StartCoroutine(this.RecoverFromKnockdown());
                }
                ragdolledAtStart = false;
                if (sync)
                {
                    SyncEnemyState();
                }
                // Nearby enemies are alerted only in Beneath or Sandbox modes, and only when the
                // alert range is above 2.
                if (GameManager.IsBeneath || GameManager.IsSandbox)
                {
                    if (alertRange > 2f)
                    {
                        AlertEnemiesInRange(alertRange);
                    }
                }
            }
        }
    }

    [SkipRename]
    public override void DoWooshSound(float sound)
    {
        if (isAttacking || NetworkManager.IsMultiplayerAndNotHost)
        {
            if (!IsKnockedDown)
            {
                if (sound > 0f)
                {
                    if (this.hasWeapon && this.weapon.isAttacking)
                    {
                        this.weapon.StartAttackingEnemy();
                        weapon.PlayWooshSound(WeaponSoundData.SwingType.Swing);
                    }
                    else
                    {
                        if (this.leftHandPunchWeapon.isAttacking || bigGuyWeapon.isAttacking)
                        {
                            if (bigGuyFinished)
                            {
                                this.leftHandPunchWeapon.StartAttackingEnemy();
                                leftHandPunchWeapon.PlayWooshSound(WeaponSoundData.SwingType.Swing);
                            }
                            else
                            {
                                bigGuyWeapon.StartAttackingEnemy();
                                bigGuyWeapon.PlayWooshSound(WeaponSoundData.SwingType.Swing);
                            }
                        }
                        else
                        {
                            if (bigGuySwordWeapon.isAttacking || smallGuySwordWeapon.isAttacking)
                            {
                                if (bigGuyFinished)
                                {
                                    smallGuySwordWeapon.StartAttackingEnemy();
                                    smallGuySwordWeapon.PlayWooshSound(WeaponSoundData.SwingType.Swing);
                                }
                                else
                                {
                                    bigGuySwordWeapon.StartAttackingEnemy();
                                    bigGuySwordWeapon.PlayWooshSound(WeaponSoundData.SwingType.Swing);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fire has no effect on this boss.
    /// </summary>
    public override void SetOnFire()
    {
    }

    /// <summary>
    /// The big form takes no damage at all: a hit of 30 becomes 0 while isBigGuy is true and stays
    /// 30 in the small form.
    /// </summary>
    protected override float SubClassModifyDamage(float damage)
    {
        if (isBigGuy)
        {
            damage = 0;
        }
        return damage;
    }

    /// <summary>
    /// Host only: sends a reliable two-byte packet to the other peers, with byte 0 the attackMode
    /// and byte 1 the melee variant (255 when it is still -1).
    /// </summary>
    public void SyncSubState()
    {
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            byte[] data = PTTRNet.GetCachedByteArray(2, true);

            data[0] = (byte)attackMode;
            data[1] = (byte)lastAttackType;
            CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemySubStateSync, data);
        }
    }

    public override void ClientSyncSubState(byte[] data)
    {
        // Both the mode and the melee variant (lastAttackType) are applied here, so a client's
        // melee variant matches the host's.
        attackMode = (AttackMode)data[0];
        // Reading through sbyte turns 255 back into -1, so a client that has not seen a melee
        // attack yet matches the host's -1.
        lastAttackType = (sbyte)data[1];
    }

    /// <summary>
    /// Runs one attack from start to finish. On the host it picks a special or a melee variant,
    /// syncs the choice to clients, plays matching triggers on both animators and waits out each
    /// phase with per-frame yields. Specials freeze movement with canMove; melee waits for the
    /// damage point, applies damage on the host, then waits up to 2 seconds to recover.
    /// </summary>
    protected override IEnumerator DoAttack(bool lunge)
    {
        isAttacking = true;
        lastAttackTime = Time.time;
        // The animator must keep animating during the attack even when off screen, because the
        // damage timing depends on animator state. StopAttacking puts culling back.
        thisAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        waitingForAttackDamage = true;


        StopMoving(true);
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            attackMode = AttackMode.Melee;
            // A special is taken only once its timer has run out, and the timer goes back to 15 as
            // soon as one is chosen.
            if (timeUntilAbleToDoSpecial <= 0f)
            {
                timeUntilAbleToDoSpecial = MinTimeBetweenSpecial;
                // While the boss is exposed, the choice is overhead swing (random 0 or 1, two in
                // three) or explode (one in three). Repeating the last special is re-rolled with a
                // two-in-three chance on each pass.
                if (FIRBossSetup.BossExposed())
                {
                    int attackModeInt;
                    do
                    {
                        int rnd = UnityEngine.Random.Range(0, 3);
                        if (rnd < 2)
                        {
                            attackModeInt = 0;
                        }
                        else
                        {
                            attackModeInt = 2;
                        }
                    } while (previousSpecialAttack == attackModeInt && UnityEngine.Random.Range(0, 3) < 2);

                    previousSpecialAttack = attackModeInt;
                    switch (attackModeInt)
                    {
                        case 0:
                            attackMode = AttackMode.OverheadSwing;
                            break;
                        default:
                            attackMode = AttackMode.Explode;
                            break;
                    }
                }
                else
                {
                    int attackModeInt;
                    do
                    {
                        // Otherwise draws 0 to 8: 0 to 3 gives overhead swing (4 in 9), 4 to 6
                        // meteor shower (3 in 9), 7 to 8 explode (2 in 9). The same re-roll
                        // against repeats applies.
                        int rnd = UnityEngine.Random.Range(0, 9);
                        if (rnd < 4)
                        {
                            attackModeInt = 0;
                        }
                        else if (rnd < 7)
                        {
                            attackModeInt = 1;
                        }
                        else
                        {
                            attackModeInt = 2;
                        }
                    } while (previousSpecialAttack == attackModeInt && UnityEngine.Random.Range(0, 3) < 2);

                    previousSpecialAttack = attackModeInt;
                    switch (attackModeInt)
                    {
                        case 0:
                            attackMode = AttackMode.OverheadSwing;
                            break;
                        case 1:
                            attackMode = AttackMode.MeteorShower;
                            break;
                        default:
                            attackMode = AttackMode.Explode;
                            break;
                    }
                }
            }
        }
        float t;
        if (attackMode == AttackMode.MeteorShower)
        {
            // The sub-state packet goes out before the attack packet, both reliable, so clients
            // get the chosen mode alongside the attack.
            if (NetworkManager.IsMultiplayerAndHost)
            {
                SyncSubState();
                CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_SyncDoAttack, CharacterManager.EmptyByteArray);
            }
            SetAnimationTrigger(Anim_HumanMeteorShower, false);
            otherAnimator.SetTrigger(Anim_MeteorShower);

            StopMoving(true);
            // canMove false makes DoUpdate hold speed at zero for the whole special. Each special
            // branch sets it back to true at its end.
            canMove = false;
            PlayAttackSound(3, false);
            soundMeteorCharge = JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound("EndBossMeteorShowerCharge"), transform.position, transform, 1f, 1f, 200f, 1f, true, JALVIRIOSoundManager.SoundType.Effect, true, false, null, null, true, false, false, null);
            soundMeteorChargePlaying = true;
            t = 2;
            while (t > 0)
            {
                t -= Time.deltaTime;
                yield return null;
            }
            if (soundMeteorChargePlaying && soundMeteorCharge != null)
            {
                soundMeteorCharge.Stop(true, true);
            }
            soundMeteorChargePlaying = false;
            // After a 2 second charge, 24 meteors spawn 0.2 seconds apart (4.8 seconds), followed
            // by 2 more seconds, about 8.8 seconds in total. Every peer runs the timing, but only
            // the host spawns meteors.
            int numMeteors = 24;

            for (int i = 0; i < numMeteors; i++)
            {
                t = .2f;
                while (t > 0)
                {
                    t -= Time.deltaTime;
                    yield return null;
                }
                if (NetworkManager.IsSinglePlayerOrHost)
                {
                    Vector2 circle = UnityEngine.Random.insideUnitCircle;
                    // Meteor positions come from the unit circle stretched to 25 units in X and 45
                    // in Z (25 × 1.8), at height 0, without adding the boss's position.
                    EntityManager.CreateMeteor(new Vector3(circle.x * 25f, 0f, circle.y * 25f * 1.8f), Quaternion.identity, true);
                }
            }
            t = 2f;
            while (t > 0f)
            {
                t -= Time.deltaTime;
                yield return null;
            }
            canMove = true;
            StartMoving();
            if (isAttacking)
            {
                StopAttacking();
            }
        }
        else if (attackMode == AttackMode.OverheadSwing)
        {
            if (NetworkManager.IsMultiplayerAndHost)
            {
                SyncSubState();
                CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_SyncDoAttack, CharacterManager.EmptyByteArray);
            }
            SetAnimationTrigger(Anim_HumanTheEndOverheadGroundStrike, false);
            otherAnimator.SetTrigger(Anim_TheEndOverheadGroundStrike);
            PlayAttackSound(4, false);
            JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("EndBossOverheadSwing"), this.leftHandPunchWeapon.voxelWeapons[0].transform.position, this.leftHandPunchWeapon.voxelWeapons[0].transform, false, null, null, false, false, null);

            StopMoving(true);
            canMove = false;
            // After a 0.85 second wind-up, the beam coroutine starts on its own and the impact
            // sound plays 1 unit in front of the boss. The attack then holds for 2 more seconds.
            t = .85f;
            while (t > 0f)
            {
                t -= Time.deltaTime;
                yield return null;
            }
            StartCoroutine(OverheadSwingBeam());
            JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("EndBossOverheadSwingImpact"), this.transform.position + (this.transform.forward * 1f), null, false, null, null, false, false, null);

            t = 2f;
            while (t > 0f)
            {
                t -= Time.deltaTime;
                yield return null;
            }
            canMove = true;
            StartMoving();
            if (isAttacking)
            {
                StopAttacking();
            }
        }
        else if (attackMode == AttackMode.Explode)
        {
            if (NetworkManager.IsMultiplayerAndHost)
            {
                SyncSubState();
                CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_SyncDoAttack, CharacterManager.EmptyByteArray);
            }
            PlayAttackSound(5, false);
            SetAnimationTrigger(Anim_HumanExplode, false);
            otherAnimator.SetTrigger(Anim_Explode);
            soundExplodeCharge = JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound("EndBossExplodeCharge"), transform.position, transform, 1f, 1f, 200f, 1f, true, JALVIRIOSoundManager.SoundType.Effect, true, false, null, null, true, false, false, null);
            soundExplodeChargePlaying = true;
            StopMoving(true);
            canMove = false;
            // The charge lasts 2.5 seconds, and after the blast the boss waits another
            // 2.5 seconds before the end animation.
            t = 2.5f;
            while (t > 0f)
            {
                t -= Time.deltaTime;
                yield return null;
            }
            if (soundExplodeChargePlaying && soundExplodeCharge != null)
            {
                soundExplodeCharge.Stop(true, true);
            }
            soundExplodeChargePlaying = false;

            // The blast spawns one unit up and one unit forward from the boss. Unlike the meteors
            // it is not limited to the host, so every peer running this branch calls it.
            EntityManager.CreateTheEndExplosion(transform.position + Vector3.up + transform.forward, Quaternion.identity, true);
            t = 2.5f;
            while (t > 0f)
            {
                t -= Time.deltaTime;
                yield return null;
            }
            SetAnimationTrigger(Anim_HumanExplodeEnd, false);
            otherAnimator.SetTrigger(Anim_ExplodeEnd);

            t = 1f;
            while (t > 0f)
            {
                t -= Time.deltaTime;
                yield return null;
            }
            canMove = true;
            StartMoving();
            if (isAttacking)
            {
                StopAttacking();
            }
        }
        else
        {


            if (NetworkManager.IsSinglePlayerOrHost)
            {
                int attackType;

                // The melee variant is drawn at most twice. A repeat of the last variant is
                // re-drawn once and then kept, so a repeat happens with chance 1/3 × 1/3 = 1/9.
                int sameTypeCount = 0;
                do
                {
                    attackType = UnityEngine.Random.Range(0, 3);
                    sameTypeCount++;
                } while (lastAttackType == attackType && sameTypeCount < 2);

                lastAttackType = attackType;
            }


            if (NetworkManager.IsMultiplayerAndHost)
            {
                SyncSubState();
                CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_SyncDoAttack, CharacterManager.EmptyByteArray);
            }


            // All three variants take their base damage from leftHandPunchWeapon, scaled below by
            // attackDamageMultiplier (0.4 after both arms are lost).
            t = this.leftHandPunchWeapon.damageAmountForEnemies;

            // Variants 0 and 1 flag a sword as attacking and variant 2 flags the punch/kick
            // weapon. Before bigGuyFinished the big-form sword or weapon is used, after it the
            // small-form one. DoWooshSound later opens the matching hit window.
            if (lastAttackType == 0)
            {
                if (bigGuyFinished)
                {
                    smallGuySwordWeapon.isAttacking = true;
                }
                else
                {
                    bigGuySwordWeapon.isAttacking = true;
                }
                PlayAttackSound(7, false);
                t = this.leftHandPunchWeapon.damageAmountForEnemies;
                SetAnimationTrigger(Anim_HumanTheEndMelee1, false);
                otherAnimator.SetTrigger(Anim_TheEndMelee1);
                JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("EndBossMeleeSword1"), this.leftHandPunchWeapon.voxelWeapons[0].transform.position, this.leftHandPunchWeapon.voxelWeapons[0].transform, false, null, null, false, false, null);
            }
            else if (lastAttackType == 1)
            {
                if (bigGuyFinished)
                {
                    smallGuySwordWeapon.isAttacking = true;
                }
                else
                {
                    bigGuySwordWeapon.isAttacking = true;
                }
                PlayAttackSound(7, false);
                t = this.leftHandPunchWeapon.damageAmountForEnemies;
                SetAnimationTrigger(Anim_HumanTheEndMelee2, false);
                otherAnimator.SetTrigger(Anim_TheEndMelee2);
                JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("EndBossMeleeSword2"), this.leftHandPunchWeapon.voxelWeapons[0].transform.position, this.leftHandPunchWeapon.voxelWeapons[0].transform, false, null, null, false, false, null);
            }
            else
            {
                if (bigGuyFinished)
                {
                    this.leftHandPunchWeapon.isAttacking = true;
                }
                else
                {
                    this.bigGuyWeapon.isAttacking = true;
                }
                PlayAttackSound(7, false);
                SetAnimationTrigger(Anim_HumanTheEndMelee3, false);
                otherAnimator.SetTrigger(Anim_TheEndMelee3);
                JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("EndBossMeleeKick"), this.leftHandPunchWeapon.voxelWeapons[0].transform.position, this.leftHandPunchWeapon.voxelWeapons[0].transform, false, null, null, false, false, null);
            }

            t *= attackDamageMultiplier;
            float extraAttackRange2 = 0; bool transitionedFromLocomotion = false;

            // Waits up to MaxAttackDamageWaitTime (scaled by stunnedSpeed) for the damage point.
            // The wait ends early on death, knockdown or stopped attacking.
            // transitionedFromLocomotion makes sure a first frame still in locomotion does not
            // cancel the attack; only a return to locomotion after leaving it does.
            float waitTime = MaxAttackDamageWaitTime;
            while (isAttacking && !isDead && !IsKnockedDown && waitingForAttackDamage && waitTime > 0f)
            {
                yield return null;
                waitTime -= Time.deltaTime * 1f * stunnedSpeed;
                if (hasAnimator)
                {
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
            }
            waitingForAttackDamage = false;

            if (NetworkManager.IsSinglePlayerOrHost)
            {
                if (target != null)
                {
                    // Only the host applies damage. Reach uses the same formula as the approach
                    // range, including the 3 unit reduction in the small form.
                    if (!IsDeadOrWillDie() && isAttacking && !IsKnockedDown)
                    {
                        float attackDist = target.GetTargetAttackDistance() + (weapon ? weapon.extraWeaponRangeForEnemies : 0f) + extraAttackRange + extraAttackRange2 - (isBigGuy ? 0f : 3f);
                        byte weaponPackedData = byte.MaxValue;
                        EnemyAttackPlayer(t, attackDist, target != null && target.IsAPlayer(), byte.MaxValue, null);
                        if (NetworkManager.IsMultiplayer && target != null && target.IsAPlayer())
                        {
                            // Nine-byte packet: bytes 0 to 3 hold the damage float, 4 to 7 the
                            // attack distance float, and byte 8 the weapon byte (255, as passed to
                            // EnemyAttackPlayer). BitConverter writes in the machine's byte order.
                            byte[] data = new byte[4 + 4 + 1];
                            Array.Copy(BitConverter.GetBytes(t), 0, data, 0, 4);
                            Array.Copy(BitConverter.GetBytes(attackDist), 0, data, 4, 4);
                            data[8] = weaponPackedData;
                            CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyAttackPlayer, data);
                        }
                    }
                }
            }


            waitTime = 2f;

            // Recovery: the attack ends as soon as the animator is back in locomotion, or after 2
            // seconds if it is still running then.
            while (isAttacking && !isDead && !IsKnockedDown && waitTime > 0f)
            {
                yield return null;
                waitTime -= Time.deltaTime * 1f * stunnedSpeed;
                if (hasAnimator)
                {
                    if (IsInLocomotion())
                    {
                        StopAttacking();
                    }
                }
            }


            if (isAttacking && waitTime <= 0f)
            {
                StopAttacking();
            }
        }
    }

    private IEnumerator OverheadSwingBeam()
    {
        // Position and facing are captured once, so the beam line stays fixed even if the boss
        // turns. Twenty effects spawn 0.2 seconds apart, at 2, 4, … up to 40 units ahead (i = 19
        // gives 20 × 2), over 4 seconds in all.
        Vector3 ePos = transform.position;
        Vector3 eFor = transform.forward;
        int numBeams = 20;

        for (int i = 0; i < numBeams; i++)
        {
            float t = .2f;
            while (t > 0f)
            {
                t -= Time.deltaTime;
                yield return null;
            }

            EntityManager.CreateTheEndSwordBeamEffect(ePos + (eFor * ((i + 1) * 2f)), Quaternion.identity, true);
        }
    }

    public override void BulletHitPlayer(PTTRPlayer player)
    {
        int hitVal = 0;
        bool instakill = false;
        bool chainBullet = false;
        // With all three flags false the packed hit value is 0. Damage comes from the shotgun,
        // with an attack distance of 1.
        byte packedHitValue = (byte)((hitVal == 0 ? 0 : 1) | (instakill ? 2 : 0) | (chainBullet ? 4 : 0));
        EnemyAttackPlayer(shotgunWeapon.damageAmountForEnemies, 1f, true, packedHitValue, shotgunWeapon);
    }

    /// <summary>
    /// Switches to the small vulnerable form for the given number of seconds; the per-frame
    /// countdown in DoUpdate, DoUpdatePreCombat and DoUpdateMuliplayerClient calls ShowBigGuy when
    /// it runs out. A time above 1000 seconds also sets bigGuyFinished, which from then on routes
    /// melee through the small-form weapons (leftHandPunchWeapon and smallGuySwordWeapon) in DoAttack
    /// and DoWooshSound.
    /// </summary>
    public void ShowSmallGuy(float time)
    {
        smallGuyTime = time;
        isBigGuy = false;
        // ShowSmallGuy(5) opens a 5 second window. A time above 1000, such as 9999, keeps the
        // small form for good in practice and sets bigGuyFinished.
        if (time > 1000f)
        {
            bigGuyFinished = true;

        }
        int i, len;
        for (i = 0, len = smallGuyRenderers.Length; i < len; i += 1)
        {
            smallGuyRenderers[i].enabled = true;
        }
        for (i = 0, len = bigGuyRenderers.Length; i < len; i += 1)
        {
            bigGuyRenderers[i].enabled = false;
        }
        // Voxel elements become destructible in the small form. ShowBigGuy makes them
        // indestructible again, which pairs with the zero damage in SubClassModifyDamage.
        for (int i2 = 0; i2 < voxelElements.Length; i2++)
        {
            if (voxelElements[i2])
            {
                voxelElements[i2].indestructible = false;
            }
        }
    }

    /// <summary>
    /// Called when smallGuyTime runs out, and callable directly. It zeroes the countdown so no path
    /// calls it again, swaps the renderers back and locks the voxel elements. bigGuyFinished is
    /// left as it is.
    /// </summary>
    public void ShowBigGuy()
    {
        smallGuyTime = 0f;
        isBigGuy = true;
        int i, len;
        for (i = 0, len = smallGuyRenderers.Length; i < len; i += 1)
        {
            smallGuyRenderers[i].enabled = false;
        }
        for (i = 0, len = bigGuyRenderers.Length; i < len; i += 1)
        {
            bigGuyRenderers[i].enabled = true;
        }
        for (int i2 = 0; i2 < voxelElements.Length; i2++)
        {
            if (voxelElements[i2])
            {
                voxelElements[i2].indestructible = true;
            }
        }
    }

    /// <summary>
    /// Culling and LOD changes are ignored, so the boss stays fully active at any distance.
    /// </summary>
    protected override void Cull(bool full)
    {
    }

    [SkipRename]
    public override void LODStateChanged(bool isVisible, int distanceLayer)
    {
    }

    protected override void SubclassDoKill()
    {
        // Any charge sound still playing is stopped before the base kill logic runs. In Beneath
        // mode the run is then told that boss 3 was killed.
        if (soundExplodeChargePlaying && soundExplodeCharge != null)
        {
            soundExplodeCharge.Stop(true, true);
            soundExplodeChargePlaying = false;
        }
        if (soundMeteorChargePlaying && soundMeteorCharge != null)
        {
            soundMeteorCharge.Stop(true, true);
            soundMeteorChargePlaying = false;
        }
        base.SubclassDoKill();

        if (GameManager.IsBeneath)
        {
            Beneath.BossKilled(3);
        }
    }
}
