/*
 * Drives a tentacled melee enemy that chases its target, switches between a roaming pose and a
 * combat pose by distance, and lashes randomly chosen tentacles at targets supplied by a trigger.
 * SubclassUpdate looks for off-mesh shortcuts, toggles the pose through SetCombatPose, launches
 * tentacle attacks and ticks each Tentacle's Update. On multiplayer clients,
 * DoUpdateMuliplayerClient only ticks tentacles and blinks, and pose and attack changes arrive
 * through ClientSyncSubState and SyncTentacleAttackPoint. Each Tentacle blends a CCD IK reach
 * against its animator layer. DoLateUpdate copies nav agent motion onto the body, or moves the
 * body directly during an off-mesh jump.
 */
using RootMotion.FinalIK;
using System;
using System.Collections;
using UnityEngine;

public class EnemyObserver : EnemyBeneathMelee
{

    // Sounds
    private const string SoundCombatState = "ObserverAttackState";
    private const string SoundMoveState = "ObserverMove";
    private const string SoundBite = "ObserverMeleeBite";
    private const string SoundTentacleAttack = "ObserverTentacleAttack";
    // Sound Indices
    private const byte SoundIndex_SoundBite = 2;


    /// <summary>
    /// One tentacle's rig and attack cycle; the outer class calls Setup once, then Update every
    /// frame, and AttackPoint only when the tentacle is neither inUse nor severed.
    /// </summary>
    [System.Serializable]
    public class Tentacle
    {
        public Transform xform;
        public Animator animator;
        /// <summary>
        /// Checked by CheckForSeveredTentacles: when it is missing, has no active blocks or is no
        /// longer under the body, the tentacle counts as severed.
        /// </summary>
        public VoxelElement requiredElement;
        /// <summary>
        /// Once set it is never cleared here; severed tentacles are skipped for attacks and their
        /// IK is disabled.
        /// </summary>
        public bool severed;
        public CCDIK ccdIK;
        public ArmsWeapon weapon;
        public ObserverTentaclePlayerHitter playerHitter;

        /// <summary>
        /// True from AttackPoint until the Animating phase finishes, so a busy tentacle is not
        /// picked for a new attack.
        /// </summary>
        public bool inUse;
        private Quaternion attackRotation;
        private Quaternion movementRotation;
        private Transform attackPoint;
        private float attackT;
        /// <summary>
        /// 0 holds attackRotation (the rotation captured in Setup) and 1 holds a 90 degree yaw;
        /// Update keeps it within 0..1.
        /// </summary>
        private float rotationT;
        /// <summary>
        /// Not saved by Unity serialization; it changes only through SetToCombatPose.
        /// </summary>
        [NonSerialized]
        public bool inCombatPose;
        private AttackState attackState;

        public void Setup()
        {
            // IK starts with no influence, so the animator alone poses the tentacle until an
            // attack ramps the weight up.
            ccdIK.solver.IKPositionWeight = 0f;
            // Random.value lies in 0..1, so each tentacle gets its own IdleTime value.
            animator.SetFloat("IdleTime", UnityEngine.Random.value);

            // The local rotation at setup becomes the combat-pose rotation that Update lerps back
            // to.
            attackRotation = xform.localRotation;
            movementRotation = Quaternion.Euler(0f, 90f, 0f);

            playerHitter.tentacle = this;
        }
        public void AttackPoint(Vector3 point)
        {
            // The target transform is created on the first attack and reused for every later one.
            if (attackPoint == null)
            {
                attackPoint = new GameObject().transform;
            }
            attackPoint.position = point;

            attackT = 0f;
            // Restarts the three-phase cycle in Update from Attacking with attackT at 0.
            attackState = AttackState.Attacking;
            inUse = true;
            weapon.StartAttacking();
            // The hitter's collider is on only while an attack runs; Update turns it off again at
            // the end of Returning and of Animating.
            if (playerHitter.collider)
            {
                playerHitter.collider.enabled = true;
            }
            // The IK chain reaches for the moved target as Update raises its weight.
            ccdIK.solver.target = attackPoint;

            JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundTentacleAttack), xform.position, xform, false, null, null, false, false, null);
        }
        public void SetToCombatPose(bool doCombatPose)
        {
            if (doCombatPose)
            {
                inCombatPose = true;
                if (animator)
                {
                    animator.SetBool(AnimCombatPose, true);
                }
            }
            else
            {
                inCombatPose = false;
                if (animator)
                {
                    animator.SetBool(AnimCombatPose, false);
                }
            }
        }
        /// <summary>
        /// Advances the attack cycle, then the pose rotation. Attacking: attackT rises 3 per second
        /// (about 0.33 s) while IK weight goes 0 to 1 and animator layer 1 goes 1 to 0. Returning:
        /// 0.7 per second (about 1.43 s), with IK weight (1 - t)^3. Animating: 2 per second (0.5 s)
        /// while layer 1 returns to full. After that, the weapon stops and inUse clears.
        /// </summary>
        public void Update()
        {
            if (inUse)
            {
                if (attackState == AttackState.Attacking)
                {
                    attackT += Time.deltaTime * 3f;
                    if (attackT >= 1f)
                    {
                        attackT = 0f;
                        attackState = AttackState.Returning;
                        // Layer 1 is forced to 0 on the switch, so the return phase starts fully
                        // under IK.
                        animator.SetLayerWeight(1, 0f);
                    }
                }
                else if (attackState == AttackState.Returning)
                {
                    attackT += Time.deltaTime * 0.7f;
                    if (attackT >= 1f)
                    {
                        attackT = 0f;
                        attackState = AttackState.Animating;
                        // IK is fully off before the animator layer is faded back in.
                        ccdIK.solver.IKPositionWeight = 0f;
                        if (playerHitter.collider)
                        {
                            playerHitter.collider.enabled = false;
                        }
                    }
                }
                else if (attackState == AttackState.Animating)
                {
                    attackT += Time.deltaTime * 2f;
                    if (attackT >= 1f)
                    {
                        // Held at 1 rather than reset, so the weight code below leaves layer 1 at
                        // full weight on the final frame.
                        attackT = 1f;
                        inUse = false;
                        weapon.StopAttacking();
                        if (playerHitter.collider)
                        {
                            playerHitter.collider.enabled = false;
                        }
                    }
                }

                if (attackState == AttackState.Attacking)
                {
                    ccdIK.solver.IKPositionWeight = attackT;
                    animator.SetLayerWeight(1, 1f - attackT);
                }
                else if (attackState == AttackState.Returning)
                {
                    // Cubic falloff of the reach: at t = 0.2 the weight is 0.512 and at t = 0.5 it
                    // is 0.125, so most of the release happens early.
                    ccdIK.solver.IKPositionWeight = Mathf.Pow(1f - attackT, 3);
                }
                else
                {
                    animator.SetLayerWeight(1, attackT);
                }
            }

            // In combat, rotationT falls 1.25 per second (0.8 s from 1 to 0) toward
            // attackRotation; out of combat it rises 1 per second toward movementRotation. Both
            // directions are clamped, so LerpUnclamped never extrapolates. rotationT starts at 0,
            // so the first non-combat updates turn the tentacle away from its setup rotation.
            if (inCombatPose && rotationT > 0)
            {
                rotationT -= Time.deltaTime * 1.25f;
                if (rotationT < 0)
                {
                    rotationT = 0;
                }

                xform.localRotation = Quaternion.LerpUnclamped(attackRotation, movementRotation, rotationT);
            }
            else if (!inCombatPose && rotationT < 1)
            {
                rotationT += Time.deltaTime;
                if (rotationT > 1f)
                {
                    rotationT = 1f;
                }
                xform.localRotation = Quaternion.LerpUnclamped(attackRotation, movementRotation, rotationT);
            }
        }

        private enum AttackState {
            Attacking,
            Returning,
            Animating
        }
    }

    /// <summary>
    /// Array positions matter: they are sent in tentacle attack packets and stored on tentacle bone
    /// VoxelElements.
    /// </summary>
    [Header("OBSERVER")]
    public Tentacle[] tentacles;

    /// <summary>
    /// Supplies the random targets for tentacle attacks in SubclassUpdate.
    /// </summary>
    public ObserverTentacleEnemyTrigger tentacleTrigger;
    private float observerNextBlinkTime;

    // sub states
    private bool inCombatPose = false;
    // offmesh
    private Vector3 offMeshTargetPosition;
    /// <summary>
    /// While true, the nav agent and RVO controller are off and DoLateUpdate moves the body
    /// straight toward offMeshTargetPosition.
    /// </summary>
    private bool offMeshTraversal;
    /// <summary>
    /// Set on each FindSpotToTravelTo call, so searches are at least 7 seconds apart even when no
    /// spot is found.
    /// </summary>
    private float lastOffMeshCheckTime;
    private const float TimeBetweenOffMeshChecks = 7f;

    // tentacle
    private float nextTentacleAttackTime;
    /// <summary>
    /// A new delay is drawn from this range each time the timer expires, whether or not an attack
    /// fires.
    /// </summary>
    private const float TimeBetweenTentacleAttackMin = 0.3f;
    private const float TimeBetweenTentacleAttackMax = 1.3f;

    // CONSTS
    private const float CombatPoseRangeSqr = 225f;

    // SOUND
    public JALVIRIOSoundSource soundMoveState;
    /// <summary>
    /// Tracks the loop, so SetCombatPose never restarts a running loop or stops a stopped one.
    /// </summary>
    private bool soundMoveStatePlaying;
    public JALVIRIOSoundSource soundCombatState;
    private bool soundCombatStatePlaying;

    // ANIMATOR
    private const string AnimCombatPose = "CombatPose";
    private const string AnimBlink = "Blink";
    private const string AnimMoveLeftRight = "MoveLeftRight";
    /// <summary>
    /// 0.5 is centered; RotateWhileStoppedUpdate drives it between 0 and 1.
    /// </summary>
    private float currentLeftRightAmount = 0.5f;
    protected static readonly int AnimationImpactHeadLeftRight = Animator.StringToHash("SnapLeftRight");
    protected static readonly int AnimationImpactHeadBackForward = Animator.StringToHash("SnapBackForward");
    /// <summary>
    /// Impact layer index on each tentacle animator, separate from the body's AnimationLayerImpact.
    /// </summary>
    public const int AnimationLayerImpactTentacle = 2;
    protected static readonly int AnimationMelee = Animator.StringToHash("MeleeBite");

    /// <summary>
    /// Enabling the agent first snaps the enemy onto the nearest walkable point; DoLateUpdate
    /// relies on this to put the body back on the navigation surface after an off-mesh traversal.
    /// </summary>
    public override bool navAgentActivated
    {
        get
        {
            return _navAgentActivated;
        }
        set
        {
            _navAgentActivated = value;
            if (value)
            {
                Vector3 pos = ModuleLevelGenerator.GetNearestWalkablePoint(transform.position);
                Teleport(pos);
            }
        }
    }
    /// <summary>
    /// Links the trigger and each tentacle's hitter to this enemy, marks each tentacle weapon as
    /// held by it, and tags every IK bone's VoxelElement with the tentacle's array index. Bones are
    /// tagged only when the tentacle has a weapon. Ends in SetCombatPose(false), which starts the
    /// movement loop sound.
    /// </summary>
    protected override void SubclassEnemyInit()
    {
        base.SubclassEnemyInit();
        chasePlayer = true;
        avoidPlayer = false;
        canMoveWhileStopped = true;
        tentacleTrigger.observer = this;

        // thisAnimator must be set before SetCombatPose below, which checks hasAnimator.
        thisAnimator = beAnimator;
        hasAnimator = (thisAnimator != null);
        for (int i = 0; i < tentacles.Length; i++)
        {
            tentacles[i].Setup();
            tentacles[i].playerHitter.observer = this;

            if (tentacles[i].weapon)
            {
                tentacles[i].weapon.characterHolding = this;
                tentacles[i].weapon.held = true;
                tentacles[i].weapon.hasBeenHeld = true;
                foreach (IKSolver.Bone bone in tentacles[i].ccdIK.solver.bones)
                {
                    Transform t = bone.transform;
                    if (t != null)
                    {
                        VoxelElement ve = t.GetComponent<VoxelElement>();
                        if (ve)
                        {
                            ve.tentacleIndex = i;
                            ve.observer = this;
                            ve.isTentacle = true;
                        }
                    }
                }
            }
        }
        // The first blink lands 1 to 8 seconds after init; later blinks are rescheduled in the
        // same range.
        observerNextBlinkTime = UnityEngine.Random.Range(1f, 8f);
        SetCombatPose(false);
    }
    protected override void SubclassAnimatorSetup()
    {
    }
    protected override bool SubclassUpdate()
    {
        // The thresholds below are squares (10 * 10 and 225 = 15 squared). Without a live target,
        // dist falls back to 100. A held but dead target therefore enters or keeps the combat pose
        // (100 < 225) and fails the off-mesh test (not > 100).
        float dist = hasTarget && !(Target.IsDead()) ? PrideTor.DistanceSqr(Target.GetTargetPosition(), GetTargetPosition()) : 100f;
        // A shortcut is searched for only when the target is over 10 units away, the agent's path
        // has more than 40 units left, and 7 seconds have passed since the last search.
        if (!offMeshTraversal && hasTarget && dist > 10 * 10 && navMeshAgent.hasPath && navMeshAgent.remainingDistance > 40f && Time.time - lastOffMeshCheckTime > TimeBetweenOffMeshChecks)
        {
            FindSpotToTravelTo();
        }
        // Enters the pose inside the range and leaves it when the target is lost or beyond the
        // range; a value of exactly 225 keeps the current pose.
        if (!inCombatPose && hasTarget && dist < CombatPoseRangeSqr)
        {
            SetCombatPose(true);
        }
        else
            if (inCombatPose)
        {
            if (!hasTarget || dist > CombatPoseRangeSqr)
            {
                SetCombatPose(false);
            }
        }

        // The timer counts down whether or not the pose is active; only an expiry while in combat
        // pose can launch an attack.
        nextTentacleAttackTime -= Time.deltaTime;
        if (nextTentacleAttackTime <= 0)
        {
            nextTentacleAttackTime = UnityEngine.Random.Range(TimeBetweenTentacleAttackMin, TimeBetweenTentacleAttackMax);
            if (inCombatPose)
            {
                bool foundTarget = false;
                IEnemyTarget target;

                if (tentacleTrigger.GetRandomTarget(out target))
                {
                    foundTarget = true;
                }
                if (foundTarget)
                {
                    if (!target.Equals(null))
                    {
                        int lengthTentacles = this.tentacles.Length;
                        // Up to 10 random picks from 0 to Length - 1 look for an idle, unsevered
                        // tentacle; if all 10 land on busy or severed ones, no attack happens this
                        // round.
                        for (int i = 10; i > 0; i--)
                        {
                            int tentacleIndex = UnityEngine.Random.Range(0, lengthTentacles);
                            Tentacle tenCache = this.tentacles[tentacleIndex];
                            if (!tenCache.inUse && !tenCache.severed)
                            {
                                Vector3 pos = target.GetTargetShootPosition();
                                tenCache.AttackPoint(pos);
                                // ---------------------
                                if (NetworkManager.IsMultiplayerAndHost)
                                {
                                    // Packet layout: byte 0 is the tentacle index and bytes 1 to 6
                                    // the compressed position, the same layout
                                    // SyncTentacleAttackPoint reads.
                                    byte[] bytes = new byte[7];
                                    bytes[0] = (byte)tentacleIndex;
                                    JALVIRIOCompression.CompressVector3To6Bytes(pos, ref bytes, 1);
                                    CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_ObserverTentacleAttack, bytes);
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }


        // All tentacles tick every frame, idle ones included, so their pose rotation keeps
        // blending.
        for (int i = 0; i < tentacles.Length; i++)
        {
            tentacles[i].Update();
        }

        observerNextBlinkTime -= Time.deltaTime;
        if (observerNextBlinkTime < 0)
        {
            observerNextBlinkTime = UnityEngine.Random.Range(1f, 8f);
            thisAnimator.SetTrigger(AnimBlink);
        }

        // Returns false while an off-mesh traversal is running.
        return !offMeshTraversal;
    }

    /// <summary>
    /// Pushes the current pose to the body animator and to every tentacle that has an animator.
    /// </summary>
    protected override void SubclassAnimatorBinds()
    {
        if (this.thisAnimator)
        {
            this.thisAnimator.SetBool(AnimCombatPose, inCombatPose);
        }
        for (int i = 0; i < tentacles.Length; i++)
        {
            Tentacle ten = tentacles[i];
            if (ten.animator)
            {
                ten.SetToCombatPose(inCombatPose);
            }
        }
    }

    /// <summary>
    /// No targeting or attack selection runs here; the client only advances tentacle animation and
    /// blinks, while attacks and pose arrive through SyncTentacleAttackPoint and
    /// ClientSyncSubState.
    /// </summary>
    public override void DoUpdateMuliplayerClient()
    {
        base.DoUpdateMuliplayerClient();

        for (int i = 0; i < tentacles.Length; i++)
        {
            tentacles[i].Update();
        }

        observerNextBlinkTime -= Time.deltaTime;
        if (observerNextBlinkTime < 0)
        {
            observerNextBlinkTime = UnityEngine.Random.Range(1f, 8f);
            if (hasAnimator)
            {
                thisAnimator.SetTrigger(AnimBlink);
            }
        }
    }
    public override void DoLateUpdate()
    {
        this.hitForce.x = 0f;
        this.hitForce.y = 0f;
        this.hitForce.z = 0f;
        if (this.navMeshAgent.enabled && !this.wasOnOffMeshLink)
        {
            Vector3 localPosition = this.navMeshAgentTransform.localPosition;
            // Position is copied only when some axis moved more than 0.01, which keeps tiny
            // changes off the body.
            if (Mathf.Abs(this.previousPosition.x - localPosition.x) > 0.01f || Mathf.Abs(this.previousPosition.z - localPosition.z) > 0.01f || Mathf.Abs(this.previousPosition.y - localPosition.y) > 0.01f)
            {
                this.previousPosition.x = localPosition.x;
                this.previousPosition.y = localPosition.y;
                this.previousPosition.z = localPosition.z;
                this.xform.localPosition = localPosition;
            }
            // SubclassEnemyInit sets canMoveWhileStopped to true, so whenever canRotate holds, the
            // custom rotation runs and the agent rotation copy below is skipped.
            if (this.canRotate)
            {
                if (this.canMoveWhileStopped || !this.stopped || this.target == null)
                {
                    this.RotateWhileStoppedUpdate();
                    return;
                }
            }
            // Reached only when rotation was not handled above; copies the agent rotation if any
            // component changed.
            Quaternion localRotation = this.navMeshAgentTransform.localRotation;
            if (this.previousRotation.x != localRotation.x || this.previousRotation.z != localRotation.z || this.previousRotation.y != localRotation.y || this.previousRotation.w != localRotation.w)
            {
                this.xform.localRotation = localRotation;
                this.previousRotation.x = localRotation.x;
                this.previousRotation.y = localRotation.y;
                this.previousRotation.z = localRotation.z;
                this.previousRotation.w = localRotation.w;
                return;
            }
        }
        else
        {
            // Reached when the agent is disabled or on an off-mesh link. During a traversal, the
            // body moves at standardSpeed times speedMod (2.5 from FindSpotToTravelTo) per second.
            // Within about 0.45 units (squared distance under 0.2), it re-enables agent and RVO,
            // restores speedMod to 1 and teleports onto the target.
            if (offMeshTraversal)
            {
                xform.localPosition = Vector3.MoveTowards(xform.localPosition, offMeshTargetPosition, standardSpeed * speedMod * Time.deltaTime);
                if (PrideTor.DistanceSqr(xform.localPosition, offMeshTargetPosition) < 0.2f)
                {
                    offMeshTraversal = false;
                    navAgentActivated = true;
                    speedMod = 1f;
                    if (navMeshAgent)
                    {
                        navMeshAgent.enabled = true;
                    }
                    if (rvoController)
                    {
                        rvoController.enabled = true;
                    }
                    Teleport(offMeshTargetPosition);
                }
            }
            // The RVO controller and agent transform follow the body, so they resume from where it
            // actually is.
            rvoController.Teleport(xform.localPosition);
            navMeshAgentTransform.localRotation = xform.localRotation;
        }
    }
    /// <summary>
    /// Turns the body toward the target, or along its velocity when there is none, ignoring height.
    /// Turns under 2 degrees are skipped; otherwise rotation lerps by deltaTime times 20% of the
    /// agent's rotationSpeed.
    /// </summary>
    public override void RotateWhileStoppedUpdate()
    {
        if (this.canMoveWhileStopped || !this.stopped)
        {
            if (!this.IsLunging)
            {
                if (this.target == null)
                {
                    this.dirToTarget = this.Velocity;
                    this.dirToTarget.y = 0f;
                    this.dirToTarget.Normalize();
                }
                else
                {
                    Vector3 targetPosition = this.target.GetTargetPosition();
                    Vector3 localPosition = base.transform.localPosition;
                    this.dirToTarget.x = targetPosition.x - localPosition.x;
                    this.dirToTarget.y = 0f;
                    this.dirToTarget.z = targetPosition.z - localPosition.z;
                }
                // A zero horizontal direction skips both the turn and the left-right blend for
                // this frame.
                if (this.dirToTarget.x != 0f || this.dirToTarget.z != 0f)
                {
                    // construct unit vector direction
                    float mag = 1f / Mathf.Sqrt(this.dirToTarget.x * this.dirToTarget.x + this.dirToTarget.z * this.dirToTarget.z);
                    this.dirToTarget.x *= mag;
                    this.dirToTarget.z *= mag;

                    Quaternion currentRotation = base.transform.localRotation;
                    Quaternion targetRotation = Quaternion.LookRotation(this.dirToTarget, PrideTor.Vector3Up);
                    // The angle is measured before this frame's turn and also drives the
                    // left-right blend below.
                    float angle = Quaternion.Angle(currentRotation, targetRotation);
                    if (Quaternion.Angle(currentRotation, targetRotation) > 2f)
                    {
                        Quaternion q = Quaternion.Lerp(currentRotation, targetRotation, Time.deltaTime * (this.navMeshAgent.rotationSpeed * 0.2f) * 1f);
                        base.transform.localRotation = q;
                    }
                    if (!inCombatPose)
                    {
                        Vector3 dirTargetLocal = base.transform.InverseTransformDirection(dirToTarget);
                        // 0.5 means straight ahead; the angle saturates at 30 degrees and the side
                        // comes from the sign of local x. Example: 15 degrees to the right gives
                        // 0.5 * 1 * 0.5 + 0.5 = 0.75, while 45 degrees to the left gives 0.
                        // Mathf.Sign(0) is 1, but a zero angle still yields 0.5.
                        float amount = Mathf.Clamp01(angle / 30f) * Mathf.Sign(dirTargetLocal.x) * 0.5f + 0.5f;
                        // Eases toward the new value by 5 times deltaTime per frame, so sudden
                        // turns blend in.
                        amount = Mathf.Lerp(currentLeftRightAmount, amount, 5 * Time.deltaTime);
                        currentLeftRightAmount = amount;
                        if (hasAnimator)
                        {
                            this.thisAnimator.SetFloat(AnimMoveLeftRight, amount);
                            for (int i = 0; i < tentacles.Length; i++)
                            {
                                tentacles[i].animator.SetFloat(AnimMoveLeftRight, amount);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Searches for a gap in the floor between the body and the target and, if found, sets up a
    /// straight move to the first ground beyond it.
    /// </summary>
    private void FindSpotToTravelTo()
    {
        lastOffMeshCheckTime = Time.time;
        Vector3 pos = xform.position;
        // Rays start 1 unit above the body, and the target is flattened to that height, so the
        // search runs horizontally.
        pos.y++;
        Vector3 tPos = target.GetTargetPosition();
        tPos.y = pos.y;
        Vector3 dir = tPos - pos;
        float mag = dir.magnitude;
        dir /= mag;
        Vector3 endPoint = pos;

        // A wall in the way ends the search 2 units before the hit. If the hit is 2 units or
        // closer, endPoint stays at the start, len is 0 and nothing is found. With no hit, the
        // search runs all the way to the target.
        if (Physics.Raycast(pos, dir, out RaycastHit hit, mag, LayerManager.StaticAndDynamicDefaultMask))
        {
            if (hit.distance > 2f)
            {
                endPoint = pos + dir * (hit.distance - 2f);
            }
        }
        else
        {
            endPoint = tPos;
        }
        // Number of whole 1-unit steps across the horizontal distance; for example, 7.8 units
        // gives 7 steps.
        int len = (int)Mathf.Floor(Mathf.Sqrt(PrideTor.DistanceXZSqr(endPoint.x, endPoint.z, pos.x, pos.z)));
        bool wo = false;
        bool found = false;
        // Each step casts 3 units down for static ground. A step without ground sets wo, and the
        // first grounded step after it becomes the endpoint. Example: ground at steps 1 to 3, none
        // at 4 and 5, ground at 6 gives step 6. Ground at every step, or no ground after the gap,
        // finds nothing.
        for (int i = 0; i < len; i++)
        {
            Vector3 p = pos + dir * (i + 1);
            if (!Physics.Raycast(p, Vector3.down, 3f, LayerManager.StaticDefaultMask))
            {
                wo = true;
            }
            else if (wo)
            {
                endPoint = p;
                found = true;
                break;
            }
        }
        // The point is snapped to walkable ground, the path cleared and agent and RVO disabled, so
        // DoLateUpdate can carry the body there at 2.5 times speed.
        if (found)
        {
            speedMod = 2.5f;
            endPoint = ModuleLevelGenerator.GetNearestWalkablePoint(endPoint);
            offMeshTraversal = true;
            ClearPath();
            navAgentActivated = false;
            if (navMeshAgent)
            {
                navMeshAgent.enabled = false;
            }
            if (rvoController)
            {
                rvoController.enabled = false;
            }
            offMeshTargetPosition = endPoint;
        }
    }

    /// <summary>
    /// Scales the local hit direction (x by 3, z by 4) and clamps it to -1..1 for the body and
    /// tentacle impact blends; for example, x = 0.2 becomes 0.6 and x = 0.5 becomes 1.5, clamped to
    /// 1. Impact layers go to full weight, and ReduceImpactAnimationLayerWeight lowers all of them
    /// together.
    /// </summary>
    protected override void SetImpactAnimation(Vector3 hitDirectionLocal, bool impactHead, bool impactBody)
    {
        hitDirectionLocal.x *= 3f;
        hitDirectionLocal.z *= 4f;
        hitDirectionLocal.x = Mathf.Clamp(hitDirectionLocal.x, -1f, 1f);
        hitDirectionLocal.z = Mathf.Clamp(hitDirectionLocal.z, -1f, 1f);
        if (hasAnimator)
        {
            thisAnimator.SetFloat(AnimationImpactHeadLeftRight, hitDirectionLocal.x);
            thisAnimator.SetFloat(AnimationImpactHeadBackForward, hitDirectionLocal.z);
            SetAnimatorLayerWeight(AnimationLayerImpact, 1f);
        }
        for (int i = 0; i < tentacles.Length; i++)
        {
            Animator ten = tentacles[i].animator;
            if (ten)
            {
                ten.SetFloat(AnimationImpactHeadLeftRight, hitDirectionLocal.x);
                ten.SetFloat(AnimationImpactHeadBackForward, hitDirectionLocal.z);
                ten.SetLayerWeight(AnimationLayerImpactTentacle, 1f);
            }
        }
    }

    protected override void ReduceImpactAnimationLayerWeight(float newWeight)
    {
        SetAnimatorLayerWeight(AnimationLayerImpact, newWeight);
        for (int i = 0; i < tentacles.Length; i++)
        {
            tentacles[i].animator.SetLayerWeight(AnimationLayerImpactTentacle, newWeight);
        }
    }
    /// <summary>
    /// Returns false in every case.
    /// </summary>
    protected override bool IsAnimatorImpactLayerNotReadyToReduce()
    {
        return false;
    }

    /// <summary>
    /// The only method that changes the pose: it sets the flag, updates each tentacle and the body
    /// animator, and swaps the looping move and combat sounds. On a multiplayer host with
    /// enemyIndex of 0 or more, it also sends the new pose to others.
    /// </summary>
    private void SetCombatPose(bool combatPose)
    {
        inCombatPose = combatPose;
        for (int i = 0; i < this.tentacles.Length; i++)
        {
            this.tentacles[i].SetToCombatPose(inCombatPose);
        }
        if (hasAnimator && thisAnimator)
        {
            this.thisAnimator.SetBool(AnimCombatPose, inCombatPose);
        }
        if (!combatPose)
        {
            if (!soundMoveStatePlaying)
            {
                soundMoveState.Play();
            }
            soundMoveStatePlaying = true;
            if (soundCombatStatePlaying)
            {
                soundCombatState.Stop(true, false);
            }
            soundCombatStatePlaying = false;
        }
        else
        {
            if (soundMoveStatePlaying)
            {
                soundMoveState.Stop(true, false);
            }
            soundMoveStatePlaying = false;
            if (!soundCombatStatePlaying)
            {
                soundCombatState.Play();
            }
            soundCombatStatePlaying = true;
        }
        if (NetworkManager.IsMultiplayerAndHost && enemyIndex >= 0)
        {
            SyncSubState();
        }
    }
    /// <summary>
    /// One byte with bit 0 set when in combat pose; ClientSyncSubState reads the same bit.
    /// </summary>
    public void SyncSubState()
    {
        byte[] bytes = PTTRNet.GetCachedByteArray(1, true);
        if (inCombatPose)
        {
            bytes[0] |= 1;
        }

        CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemySubStateSync, bytes);
    }

    public override void ClientSyncSubState(byte[] data)
    {
        bool inCombatPose = (data[0] & 1) == 1;
        // Calls SetCombatPose only on a real change, so repeated packets do not reset sounds or
        // animators.
        if (this.inCombatPose != inCombatPose)
        {
            this.SetCombatPose(inCombatPose);
        }
    }

    /// <summary>
    /// Data needs at least 7 bytes (index, then a 6-byte position); an out-of-range index, or a
    /// tentacle that is busy or severed on this machine, is ignored.
    /// </summary>
    public void SyncTentacleAttackPoint(byte[] data, int dataLength)
    {
        if (dataLength >= 7)
        {
            byte tentacleIndex = data[0];
            Vector3 pos = JALVIRIOCompression.DecompressVector3From6Bytes(data, 1);

            if (tentacleIndex >= 0 && tentacleIndex < tentacles.Length)
            {
                Tentacle tenCache = this.tentacles[tentacleIndex];
                if (!tenCache.inUse && !tenCache.severed)
                {
                    tenCache.AttackPoint(pos);
                }
            }
        }
    }

    // Inherited Stuff
    protected override void SetMovementAnimation()
    {
    }
    public override void ClientPlaySound(byte[] data, int dataLength)
    {
        // Only SoundIndex_SoundBite plays anything; other indices fall through the switch.
        byte soundIndex = data[0];
        switch (soundIndex)
        {
            case SoundIndex_SoundBite:
                JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundBite), transform.position, transform, false, null, null, false, false, null);
                break;
        }
    }
    /// <summary>
    /// Phase one waits up to MaxAttackDamageWaitTime and ends early when isAttacking or
    /// waitingForAttackDamage goes false or the enemy dies. Damage is then applied on single player
    /// or host. Phase two waits up to 2 seconds. Both timers pause while entangled, and both phases
    /// stop the attack when the animator is in locomotion.
    /// </summary>
    protected override IEnumerator DoAttack(bool lunge)
    {
        isAttacking = true;
        lastAttackTime = Time.time;
        waitingForAttackDamage = true;
        leftHandPunchWeapon.isAttacking = true;
        float attackDamage = leftHandPunchWeapon.damageAmountForEnemies;
        attackDamage *= attackDamageMultiplier;
        PlayAttackSound(3, true);
        SetAnimationTrigger(AnimationMelee, true);
        leftHandPunchWeapon.voxelWeapons = leftHandVoxelWeapons;
        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundBite), transform.position, transform, false, null, null, false, false, null);
        SyncSound(SoundIndex_SoundBite);
        float extraAttackRange = 0f;
        // In phase one, locomotion counts as an interruption only after the animator has been seen
        // outside it, so frames before the bite animation starts do not cancel it.
        bool transitionedFromLocomotion = false;
        float t2 = MaxAttackDamageWaitTime;
        while (isAttacking && !isDead && waitingForAttackDamage && t2 > 0f)
        {
            yield return null;
            if (!isEntangled)
            {
                t2 -= Time.deltaTime * 1f;
            }
            if (isDead)
            {
                break;
            }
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
        if (t2 <= 0f && isAttacking)
        {
            StopAttacking();
        }

        this.waitingForAttackDamage = false;
        if (NetworkManager.IsSinglePlayerOrHost && target != null && !IsDeadOrWillDie() && this.isAttacking && !this.IsKnockedDown)
        {
            // Sums the target's attack distance, the weapon's extra enemy range, the field
            // extraAttackRange and the local one, which stays 0.
            float range = this.target.GetTargetAttackDistance() + (this.weapon ? this.weapon.extraWeaponRangeForEnemies : 0f) + this.extraAttackRange + extraAttackRange;
            byte bitPack = byte.MaxValue;
            this.EnemyAttackPlayer(attackDamage, range, target != null && target.IsAPlayer(), byte.MaxValue, null);
            if (NetworkManager.IsMultiplayer && target != null && target.IsAPlayer())
            {
                // 9-byte packet: bytes 0-3 hold damage and 4-7 hold range as BitConverter floats
                // in machine byte order, and byte 8 holds bitPack (255).
                byte[] attackPacket = new byte[9];
                Array.Copy(BitConverter.GetBytes(attackDamage), 0, attackPacket, 0, 4);
                Array.Copy(BitConverter.GetBytes(range), 0, attackPacket, 4, 4);
                attackPacket[8] = bitPack;
                CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, this.enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyAttackPlayer, attackPacket);
            }
        }

        t2 = 2f;
        while (this.isAttacking && !this.isDead && !this.IsKnockedDown && t2 > 0f)
        {
            yield return null;
            if (!this.isEntangled)
            {
                t2 -= Time.deltaTime * 1f;
            }
            if (this.isDead)
            {
                break;
            }
            if (this.hasAnimator && this.IsInLocomotion())
            {
                this.StopAttacking();
            }
        }
        if (this.isAttacking && t2 <= 0f)
        {
            this.StopAttacking();
        }
        yield break;
    }

    /// <summary>
    /// Applies the tentacle weapon's enemy damage with a range of 1. All three flags are fixed, so
    /// bitPack evaluates to 0.
    /// </summary>
    public void TentacleHitPlayer(PTTRPlayer player, Tentacle tentacle)
    {
        int turnoutIndex = 0;
        bool tryAttackWhileTurningOut = false;
        bool stopAttackWhileTurningOut = false;
        byte bitPack = (byte)((turnoutIndex != 0 ? 1 : 0) | (byte)(tryAttackWhileTurningOut ? 2 : 0) | (byte)(stopAttackWhileTurningOut ? 4 : 0));
        this.EnemyAttackPlayer(tentacle.weapon.damageAmountForEnemies, 1f, true, bitPack, tentacle.weapon);
    }

    /// <summary>
    /// Marks a tentacle severed when the element is null, has no active blocks or is no longer
    /// under this body, then clears its IK target and disables the solver; nothing here un-severs a
    /// tentacle.
    /// </summary>
    public void TentacleChanged(int index, VoxelElement ve)
    {
        Tentacle tentacle = tentacles[index];
        if (!tentacle.severed)
        {
            if (ve == null || ve.numActiveBlocks <= 0 || !ve.transform.IsChildOf(base.transform))
            {
                tentacle.severed = true;
                if (tentacle.ccdIK)
                {
                    tentacle.ccdIK.solver.target = null;
                    tentacle.ccdIK.enabled = false;
                }
            }
        }
    }
    /// <summary>
    /// Applies the same severing test as TentacleChanged to each tentacle's requiredElement.
    /// </summary>
    private void CheckForSeveredTentacles()
    {
        for (int i = 0; i < this.tentacles.Length; i++)
        {
            if (!this.tentacles[i].severed)
            {
                if (this.tentacles[i].requiredElement == null || this.tentacles[i].requiredElement.numActiveBlocks <= 0 || !this.tentacles[i].requiredElement.transform.IsChildOf(base.transform))
                {
                    this.tentacles[i].severed = true;
                    this.tentacles[i].ccdIK.solver.target = null;
                    this.tentacles[i].ccdIK.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// On death, stops both loops and destroys each tentacle's animator, hitter, weapon, first
    /// voxel weapon and IK solver.
    /// </summary>
    protected override void SubclassDoKill()
    {
        base.SubclassDoKill();
        if (soundMoveStatePlaying && soundMoveState)
        {
            soundMoveState.Stop(true, true);
        }
        if (soundCombatStatePlaying && soundCombatState)
        {
            soundCombatState.Stop(true, true);
        }
        for (int i = 0; i < this.tentacles.Length; i++)
        {
            if (tentacles[i].animator)
            {
                UnityEngine.Object.Destroy(tentacles[i].animator);
            }
            if (tentacles[i].playerHitter)
            {
                UnityEngine.Object.Destroy(tentacles[i].playerHitter.gameObject);
            }
            if (tentacles[i].weapon)
            {
                if (tentacles[i].weapon.voxelWeapons[0])
                {
                    UnityEngine.Object.Destroy(tentacles[i].weapon.voxelWeapons[0].gameObject);
                }
                UnityEngine.Object.Destroy(tentacles[i].weapon.gameObject);
            }
            if (tentacles[i].ccdIK)
            {
                int count = tentacles[i].ccdIK.solver.bones.Length;
                for (int x = 0; x < count; x++)
                {
                    if (tentacles[i].ccdIK.solver.bones[x].transform)
                    {
                        // SetParent with true keeps world position, so the detached bones stay
                        // where they were.
                        tentacles[i].ccdIK.solver.bones[x].transform.SetParent(null, true);
                    }
                }
                UnityEngine.Object.Destroy(tentacles[i].ccdIK);
            }
        }
    }

}
