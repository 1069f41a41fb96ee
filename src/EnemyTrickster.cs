using System; // for System.Array.Copy
using System.Collections;
using UnityEngine;

/// <summary>
/// Extends Enemy and overrides its update, attack, rotation and kill paths. The public fields
/// appear under the TRICKSTER header in the Unity inspector and hold the objects for all four modes
/// at once; only the set belonging to tricksterMode is active at any time.
/// </summary>
public class EnemyTrickster : Enemy {
    private const string SoundTricksterConstructGlitch = "TricksterConstructGlitch";
    /// <summary>
    /// Animator parameter hashes, computed once so the per-frame SetInteger, SetFloat and trigger
    /// calls avoid string lookups. Anim_TricksterFace is an integer set to 0 to 3 in the same order
    /// as TricksterMode, Anim_TricksterShotgunBackwards is a float, and the rest are triggers.
    /// </summary>
    private static int Anim_TricksterFace = Animator.StringToHash("TricksterFace");
    private static int Anim_TricksterFace1 = Animator.StringToHash("TricksterFace1");
    private static int Anim_TricksterFace2 = Animator.StringToHash("TricksterFace2");
    private static int Anim_TricksterFace3 = Animator.StringToHash("TricksterFace3");
    private static int Anim_TricksterFace4 = Animator.StringToHash("TricksterFace4");
    private static int Anim_TricksterDrawSwords = Animator.StringToHash("TricksterDrawSwords");
    private static int Anim_TricksterSpawnShotgun = Animator.StringToHash("TricksterSpawnShotgun");
    private static int Anim_TricksterStartBoxer = Animator.StringToHash("TricksterStartBoxer");
    private static int Anim_TricksterSpawnCannon = Animator.StringToHash("TricksterSpawnCannon");
    private static int Anim_TricksterStartSpin = Animator.StringToHash("TricksterStartSpin");
    private static int Anim_TricksterEndSpin = Animator.StringToHash("TricksterEndSpin");
    private static int Anim_TricksterShotgunShoot = Animator.StringToHash("TricksterShotgunShoot");
    private static int Anim_TricksterCannonShoot = Animator.StringToHash("TricksterCannonShoot");
    private static int Anim_TricksterCannonSlam = Animator.StringToHash("TricksterCannonSlam");
    private static int Anim_TricksterCannonSwing = Animator.StringToHash("TricksterCannonSwing");
    private static int Anim_TricksterShotgunBackwards = Animator.StringToHash("TricksterShotgunBackwards");
    private static int Anim_TricksterDeath = Animator.StringToHash("TricksterDeath");

    [Header("TRICKSTER")]
    public TricksterHeadLate tricksterHeadTurn;
    public TRIBossSetup tricksterBossSetup;
    public GameObject[] swords;
    public GameObject[] swordsSpinning;
    public GameObject shieldObject;
    public GameObject shotgun;
    public GameObject cannonGround;
    public GameObject cannonHand;
    public WeaponBase katanaWeapon;
    public Renderer[] boxingHands;
    public Material boxerMat;
    /// <summary>
    /// Captured from boxingHands[0] on the first StartCombat call, before the boxer face can swap
    /// in boxerMat, so BoxerFaceEndRoutine can put the hands' first material back.
    /// </summary>
    private Material regularMat;
    public GameObject swordsDamager;
    public WeaponGun cannonWeapon;
    public ParticleSystem[] cannonShootParticles;
    public GameObject[] cannonShootGameobjects;
    public WeaponBase cannonSlamWeapon;
    public WeaponGun shotgunWeapon;
    public ParticleSystem[] shotgunShootParticles;
    public GameObject[] shotgunShootGameobjects;
    public ParticleSystem[] swordSpinParticles;
    public ParticleSystem powerPulse;
    private GameObject powerButton;

    /// <summary>
    /// Rest poses of swords[0] and swords[1], recorded in SubclassEnemyInit. The spin attack lerps
    /// out from these and back to them, and SwordsFaceEndRoutine restores them, so both arrays must
    /// stay two long to match the two swords.
    /// </summary>
    private Vector3[] swordOriginalPos = new Vector3[2];
    private Quaternion[] swordOriginalRot = new Quaternion[2];
    /// <summary>
    /// DoUpdate advances headTurnT toward 1 each frame and eases tricksterHeadTurn.rotationAmount
    /// from headTurnStart to headTurnGoal with a bounce curve; once headTurnT reaches 1 the head
    /// stops updating.
    /// </summary>
    private float headTurnT;
    private float headTurnStart;
    private float headTurnGoal;
    /// <summary>
    /// Set to true by every SetToFace method and cleared only at the end of the matching face
    /// routine. While it is true DoUpdate skips all attack logic, and the boxer damage wait loop in
    /// DoAttack exits early.
    /// </summary>
    private bool transitioningMode = false;
    /// <summary>
    /// Horizontal XZ distance to the target, computed in DoUpdate. DoAttack on the host reads it to
    /// choose between a cannon melee attack (under CannonSlamRange) and a cannon shot.
    /// </summary>
    private float distanceToTarget;
    /// <summary>
    /// Cannon and shotgun cooldowns in seconds. DoUpdate only counts them down while there is a
    /// live target and the matching mode is active, so they pause during other faces and whenever
    /// there is no target.
    /// </summary>
    private float timeUntilAbleToCannonShoot;
    private const float MinTimeBetweenCannonShots = 6;
    private float timeUntilCanCannonSlam;
    private const float MinTimeBetweenCannonSlams = 4;
    private const float CannonSlamRange = 4;
    private float timeUntilAbleToShotgunShoot;
    private const float MinTimeBetweenShotgunShots = 6;
    /// <summary>
    /// Flipped at the start of every cannon melee attack, so slams and swings alternate. Because it
    /// starts true, the first close-range cannon attack is a swing.
    /// </summary>
    private bool lastCannonAttackWasSlam = true;
    /// <summary>
    /// While false, Kill never lets the boss die; each lethal hit refills health and moves it to
    /// the next face. SetDestination ignores every request once it becomes true.
    /// </summary>
    public bool killForReal;
    /// <summary>
    /// Set once the final death starts. It stops face changes, aborts transition coroutines, stops
    /// target handling in DoUpdate and makes SubClassModifyDamage return zero.
    /// </summary>
    private bool killing = false;
    private const float MinTimeUntilHeadChange = 20;
    private const float MaxTimeUntilHeadChange = 40;
    /// <summary>
    /// Fades from 1 to 0 over one second and is written as the w component of the global
    /// _PursuerPos shader vector. After it reaches 0 the vector is no longer updated.
    /// </summary>
    private float spotLightTime = 1;
    /// <summary>
    /// Seconds until the next automatic face change. It starts at 30 and is reset by NextFace to a
    /// random value between 20 and 40.
    /// </summary>
    private float timeUntilHeadChange = 30;
    private BeneathTriBossEnvironment triEnviro;
    private TricksterMode tricksterMode;
    /// <summary>
    /// The numeric order matters: SyncSubState casts the mode to a byte, and the Anim_TricksterFace
    /// integer set in each SetToFace method follows the same 0 to 3 order.
    /// </summary>
    enum TricksterMode {
        Swords,
        Shotgun,
        Boxer,
        Cannon
    }

    /// <summary>
    /// Sets up weapons and effects before combat. The cannon, shotgun, slam and katana weapons are
    /// all marked as held by this enemy so their damage is credited to it, the swords' rest poses
    /// are recorded, and the scene environment is looked up.
    /// </summary>
    protected override void SubclassEnemyInit() {
        getMaxSpeedFromDifficultyManager = false;
        maxLODDistanceForAttackSound = 10;
        minPauseBetweenPreCombatMoves = 2;
        minPauseBetweenPreCombatMoves = MinTimeUntilHeadChange;
        // The first pre-combat pause is picked at random between the minimum and maximum pause,
        // using the minimum set just above.
        preCombatMovePauseTimeRemaining = UnityEngine.Random.Range(minPauseBetweenPreCombatMoves, maxPauseBetweenPreCombatMoves);
        if (cannonWeapon) {
            cannonWeapon.characterHolding = this;
            cannonWeapon.SetHeld(true);
        }
        if (shotgunWeapon) {
            shotgunWeapon.characterHolding = this;
            shotgunWeapon.SetHeld(true);
        }
        // Moves the matrix grid effect's focus to this enemy's position and sets the _PursuerPos
        // shader vector with w equal to 1, the full value that spotLightTime later fades down.
        // DoUpdate keeps customPosition current each frame.
        if (MatrixGridEffect.Instance) {
            MatrixGridEffect.Instance.useCustomPosition = true;
            Vector3 localPos = transform.localPosition;
            MatrixGridEffect.Instance.customPosition = localPos;
            Shader.SetGlobalVector("_PursuerPos", new Vector4(localPos.x, localPos.y, localPos.z, 1));
        }

        // The slam and katana weapons have held and hasBeenHeld set directly instead of through
        // SetHeld, as the two guns above use.
        cannonSlamWeapon.characterHolding = this;
        cannonSlamWeapon.held = true;
        cannonSlamWeapon.hasBeenHeld = true;

        katanaWeapon.characterHolding = this;
        katanaWeapon.held = true;
        katanaWeapon.hasBeenHeld = true;
        // The swords' damage volume stays off until the spin attack switches it on.
        swordsDamager.SetActive(false);
        swordOriginalPos[0] = swords[0].transform.localPosition;
        swordOriginalPos[1] = swords[1].transform.localPosition;
        swordOriginalRot[0] = swords[0].transform.localRotation;
        swordOriginalRot[1] = swords[1].transform.localRotation;

        // FindObjectOfType returns null when the scene has no BeneathTriBossEnvironment; most
        // later uses check triEnviro before touching it.
        triEnviro = FindObjectOfType<BeneathTriBossEnvironment>();
    }

    //------------------------------------------------------------------------------------
    public override void AnimatorCull(bool cull) {
        // The requested value is overwritten, so the animator stays enabled whenever hasAnimator
        // is set, whatever culling asks for.
        cull = false;
        animatorCulled = cull;
        if (hasAnimator) {
            thisAnimator.enabled = animatorCulled == false;
        }
    }
    //------------------------------------------------------------------------------------
    protected override void SubclassAnimatorBinds() {
        // Not used since this animator is unique
    }
    //------------------------------------------------------------------------------------

    protected override void SubclassEnemyCleanup() {
        // The looping spin sound is stopped only when the source is using FMOD; in every case the
        // flag is cleared so later ramps start a new sound.
        if (playingSpinSound) {
            if (spinSound && spinSound.usingFmodAudio) {
                spinSound.Stop();
            }
            playingSpinSound = false;
        }
    }

    /// <summary>
    /// Called from StartCombat the first time combat starts. It freezes movement and turns on the
    /// power pulse particles that mark a transition, then enters the swords face. Writing enabled
    /// on the EmissionModule copy changes the particle system itself, because Unity's module
    /// structs act on the system they came from.
    /// </summary>
    public void StartFirstFace() {
        StopMoving(true);
        canMove = false;

        ParticleSystem.EmissionModule particleSystemEmmision = powerPulse.emission;
        particleSystemEmmision.enabled = true;

        SetToFace1();
    }

    /// <summary>
    /// Advances to the next face unless the death sequence is running. Each end coroutine finishes
    /// its work before its yield break, so StartCoroutine runs it to completion within this call,
    /// before the next SetToFace method starts its own props.
    /// </summary>
    public void NextFace(bool force = false) {
        if (killing) {
            return;
        }

        // A fresh random interval between 20 and 40 seconds, so a face reached through Kill also
        // gets a full timer.
        timeUntilHeadChange = UnityEngine.Random.Range(MinTimeUntilHeadChange, MaxTimeUntilHeadChange);
        switch (tricksterMode) {
            case TricksterMode.Swords: {
                StartCoroutine(SwordsFaceEndRoutine());
                break;
            }
            case TricksterMode.Shotgun: {
                StartCoroutine(ShotgunFaceEndRoutine());
                break;
            }
            case TricksterMode.Boxer: {
                StartCoroutine(BoxerFaceEndRoutine());
                break;
            }
            case TricksterMode.Cannon: {
                StartCoroutine(CannonFaceEndRoutine());
                break;
            }
        }

        // Movement stays frozen until the new face's routine calls StartMoving; the boxer routine
        // does this partway through its transition.
        StopMoving(true);
        canMove = false;

        ParticleSystem.EmissionModule particleSystemEmmision = powerPulse.emission;
        particleSystemEmmision.enabled = true;
        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundTricksterConstructGlitch), transform.position, transform);

        // Stops the spin sound right away, without the ramp down used after a normal spin.
        if (playingSpinSound) {
            if (spinSound) {
                spinSound.Stop();
            }
            playingSpinSound = false;
        }
        // Picks the next face from the current one, giving the fixed cycle Swords, Shotgun, Boxer,
        // Cannon, then back to Swords. For example, leaving Shotgun calls SetToFace3, which enters
        // Boxer.
        if (tricksterMode == TricksterMode.Cannon) {
            SetToFace1();
        } else if (tricksterMode == TricksterMode.Swords) {
            SetToFace2();
        } else if (tricksterMode == TricksterMode.Shotgun) {
            SetToFace3();
        } else {
            SetToFace4();
        }

        // Only the host or single player sends this. Each client's ClientSyncSubState calls
        // NextFace in turn, so clients step through the same cycle locally rather than being told
        // which mode to enter.
        SyncSubState(true);

        // Once death is coming, the floor collider is forced back on even if the new face is the
        // cannon one, which turns it off.
        if (IsDeadOrWillDie()) {
            triEnviro.floorCollider.SetActive(true);
        }
    }

    /// <summary>
    /// Each SetToFace method follows the same steps: set the environment preset index and floor
    /// collider, cancel any attack, switch tricksterMode and the animator face integer, set the
    /// mode's base attack range, flag the transition and start the face routine. The ranges are 4
    /// for swords, 12 for shotgun, 1 for boxer and 30 for cannon.
    /// </summary>
    private void SetToFace1() {
        if (triEnviro) {
            triEnviro.currentEnviroSettingsIndex = 1;
            triEnviro.floorCollider.SetActive(true);
        }
        if (isAttacking) {
            StopAttacking();
        }
        tricksterMode = TricksterMode.Swords;
        thisAnimator.SetInteger(Anim_TricksterFace, 0);
        extraAttackRange = 4;
        transitioningMode = true;
        StartCoroutine(SwordsFaceRoutine());
    }

    private void SetToFace2() {
        if (triEnviro) {
            triEnviro.currentEnviroSettingsIndex = 3;
            triEnviro.floorCollider.SetActive(true);
        }
        if (isAttacking) {
            StopAttacking();
        }
        tricksterMode = TricksterMode.Shotgun;
        thisAnimator.SetInteger(Anim_TricksterFace, 1);
        extraAttackRange = 12;
        transitioningMode = true;
        StartCoroutine(ShotgunFaceRoutine());
    }

    private void SetToFace3() {
        if (triEnviro) {
            triEnviro.currentEnviroSettingsIndex = 2;
            triEnviro.floorCollider.SetActive(true);
        }
        if (isAttacking) {
            StopAttacking();
        }
        tricksterMode = TricksterMode.Boxer;
        thisAnimator.SetInteger(Anim_TricksterFace, 2);
        extraAttackRange = 1;
        transitioningMode = true;
        StartCoroutine(BoxerFaceRoutine());
    }

    /// <summary>
    /// The cannon face is the only one that turns off the floor collider. It also warps the boss to
    /// the local origin, where DoUpdate and SetDestination keep it for as long as this mode lasts.
    /// </summary>
    private void SetToFace4() {
        if (triEnviro) {
            triEnviro.currentEnviroSettingsIndex = 0;
            triEnviro.floorCollider.SetActive(false);
        }
        EntityManager.CreateWarpOut(Vector3.zero + Vector3.up, Quaternion.identity, this, true);
        EntityManager.CreateWarpIn(Vector3.zero, Quaternion.identity, true);
        Teleport(Vector3.zero);
        transform.localPosition = Vector3.zero;
        if (isAttacking) {
            StopAttacking();
        }
        tricksterMode = TricksterMode.Cannon;
        thisAnimator.SetInteger(Anim_TricksterFace, 3);
        extraAttackRange = 30;
        transitioningMode = true;
        StartCoroutine(CannonFaceRoutine());
    }

    /// <summary>
    /// Restores the voxel blocks of every non-null element, so damage taken in one face is repaired
    /// as the next face's weapon appears.
    /// </summary>
    private void ResetBlocks() {
        for (int i = 0, iMax = voxelElements.Length; i < iMax; ++i) {
            VoxelElement ve = voxelElements[i];
            if (ve) {
                ve.ResetBlocks(true);
            }
        }
    }

    /// <summary>
    /// Waits about 1.33 seconds (t grows by 0.75 per second) for the face animation, then 0.5
    /// seconds for the draw, before showing the swords and letting the boss move. It snaps the boss
    /// to the grounded height before and after each wait. The mode and killing checks after each
    /// wait let a later face change or the death sequence abandon this routine.
    /// </summary>
    IEnumerator SwordsFaceRoutine() {
        Vector3 groundedPos = transform.position;
        groundedPos.y = 0.02f;
        Teleport(groundedPos);
        SetAnimationTrigger(Anim_TricksterFace1, true);
        float t = 0;
        while (t < 1) {
            t += Time.deltaTime * 0.75f;
            yield return null;
        }
        groundedPos = transform.position;
        groundedPos.y = 0.02f;
        Teleport(groundedPos);
        if (tricksterMode != TricksterMode.Swords || killing) {
            yield break;
        }

        ResetBlocks();
        SetAnimationTrigger(Anim_TricksterDrawSwords, true);
        t = 0;
        while (t < 1) {
            t += Time.deltaTime * 2;
            yield return null;
        }
        groundedPos = transform.position;
        groundedPos.y = 0.02f;
        Teleport(groundedPos);
        if (tricksterMode != TricksterMode.Swords || killing) {
            yield break;
        }

        // Hands control back to DoUpdate: movement resumes, transitioningMode clears so attacks
        // can start, and the pulse particles stop.
        swords[0].SetActive(true);
        swords[1].SetActive(true);
        StartMoving();
        canMove = true;
        transitioningMode = false;
        ParticleSystem.EmissionModule particleSystemEmmision = powerPulse.emission;
        particleSystemEmmision.enabled = false;
    }

    /// <summary>
    /// Undoes everything the spin attack may have left on: spin particles, damage volume, visible
    /// and spinning sword objects, sword poses and the looping spin sound. This lets a face change
    /// in the middle of a spin leave nothing behind.
    /// </summary>
    IEnumerator SwordsFaceEndRoutine() {
        for (int i = 0; i < swordSpinParticles.Length; ++i) {
            ParticleSystem.EmissionModule pem = swordSpinParticles[i].emission;
            pem.enabled = false;
        }
        swordsDamager.SetActive(false);
        swords[0].SetActive(false);
        swords[1].SetActive(false);
        swordsSpinning[0].SetActive(false);
        swordsSpinning[1].SetActive(false);
        swords[0].transform.localPosition = swordOriginalPos[0];
        swords[1].transform.localPosition = swordOriginalPos[1];
        swords[0].transform.localRotation = swordOriginalRot[0];
        swords[1].transform.localRotation = swordOriginalRot[1];
        if (playingSpinSound) {
            if (spinSound) {
                spinSound.Stop();
            }
            playingSpinSound = false;
        }
        yield break;
    }

    /// <summary>
    /// Four timed steps, about 1.33, 0.5, 0.67 and 0.25 seconds long, reveal the shotgun and then
    /// the shield, for roughly 2.75 seconds in all before movement resumes. It checks the mode and
    /// killing after every step so a newer face can cut it short.
    /// </summary>
    IEnumerator ShotgunFaceRoutine() {
        SetAnimationTrigger(Anim_TricksterFace2, true);
        float t = 0;
        while (t < 1) {
            t += Time.deltaTime * 0.75f;
            yield return null;
        }
        if (tricksterMode != TricksterMode.Shotgun || killing) {
            yield break;
        }

        ResetBlocks();
        SetAnimationTrigger(Anim_TricksterSpawnShotgun, true);
        t = 0;
        while (t < 1) {
            t += Time.deltaTime * 2;
            yield return null;
        }
        if (tricksterMode != TricksterMode.Shotgun || killing) {
            yield break;
        }

        shotgun.SetActive(true);
        t = 0;
        while (t < 1) {
            t += Time.deltaTime * 1.5f;
            yield return null;
        }
        if (tricksterMode != TricksterMode.Shotgun || killing) {
            yield break;
        }

        shieldObject.SetActive(true);
        t = 0;
        while (t < 1) {
            t += Time.deltaTime * 4;
            yield return null;
        }
        if (tricksterMode != TricksterMode.Shotgun || killing) {
            yield break;
        }

        StartMoving();
        canMove = true;
        transitioningMode = false;
        ParticleSystem.EmissionModule particleSystemEmmision = powerPulse.emission;
        particleSystemEmmision.enabled = false;
    }

    /// <summary>
    /// Hides the shotgun and the shield shown by ShotgunFaceRoutine; like the other end routines,
    /// it finishes within the StartCoroutine call.
    /// </summary>
    IEnumerator ShotgunFaceEndRoutine() {
        shotgun.SetActive(false);
        shieldObject.SetActive(false);
        yield break;
    }

    /// <summary>
    /// Unlike the other faces, movement resumes after the first wait, so the boxer can walk during
    /// the StartBoxer animation. Only after a further 0.5 seconds are the hands enlarged and given
    /// the boxer material.
    /// </summary>
    IEnumerator BoxerFaceRoutine() {
        SetAnimationTrigger(Anim_TricksterFace3, true);
        float t = 0;
        while (t < 1) {
            t += Time.deltaTime * 0.75f;
            yield return null;
        }
        if (tricksterMode != TricksterMode.Boxer || killing) {
            yield break;
        }

        StartMoving();
        canMove = true;
        SetAnimationTrigger(Anim_TricksterStartBoxer, true);
        t = 0;
        while (t < 1) {
            t += Time.deltaTime * 2;
            yield return null;
        }
        if (tricksterMode != TricksterMode.Boxer || killing) {
            yield break;
        }

        ResetBlocks();
        // Hand bones come from the humanoid rig. The loop indexes boxingHands 0 to 3, so the array
        // needs at least four entries; null slots are skipped.
        Transform leftHand = thisAnimator.GetBoneTransform(HumanBodyBones.LeftHand);
        Transform rightHand = thisAnimator.GetBoneTransform(HumanBodyBones.RightHand);
        leftHand.localScale = BoxerHandScale;
        rightHand.localScale = BoxerHandScale;
        for (int i = 0; i < 4; ++i) {
            if (boxingHands[i] != null) {
                boxingHands[i].sharedMaterial = boxerMat;
            }
        }
        transitioningMode = false;
        ParticleSystem.EmissionModule particleSystemEmmision = powerPulse.emission;
        particleSystemEmmision.enabled = false;
    }

    /// <summary>
    /// Sets the hand bones back to unit scale and puts the material saved in StartCombat on all
    /// four boxing hand renderers.
    /// </summary>
    IEnumerator BoxerFaceEndRoutine() {
        Transform leftHand = thisAnimator.GetBoneTransform(HumanBodyBones.LeftHand);
        Transform rightHand = thisAnimator.GetBoneTransform(HumanBodyBones.RightHand);
        leftHand.localScale = Vector3.one;
        rightHand.localScale = Vector3.one;
        boxingHands[0].sharedMaterial = regularMat;
        boxingHands[1].sharedMaterial = regularMat;
        boxingHands[2].sharedMaterial = regularMat;
        boxingHands[3].sharedMaterial = regularMat;
        yield break;
    }

    /// <summary>
    /// Switches the environment rock to the static default layer, then raises a cannon out of the
    /// ground, holds it and moves it into the hand. Each stage checks the mode and killing so a
    /// newer face or the death sequence can stop it at any frame.
    /// </summary>
    IEnumerator CannonFaceRoutine() {
        if (triEnviro) {
            triEnviro.rock.layer = LayerManager.StaticDefaultLayer;
        }
        SetAnimationTrigger(Anim_TricksterFace4, true);
        // Sets the opening cooldowns. The slam waits 8 seconds; the shot waits max(6, previous +
        // 5) + 4, so a previous value of 0 gives max(6, 5) + 4 = 10 seconds, and a previous 3
        // gives 8 + 4 = 12.
        timeUntilCanCannonSlam = 8;
        timeUntilAbleToCannonShoot = Mathf.Max(MinTimeBetweenCannonShots, timeUntilAbleToCannonShoot + 5) + 4;
        float t = 0;
        while (t < 1) {
            t += Time.deltaTime * 0.75f;
            yield return null;
        }
        if (tricksterMode != TricksterMode.Cannon || killing) {
            yield break;
        }

        ResetBlocks();
        // The ground cannon starts just below the floor at local height -0.2 and rises to height 2
        // over about one second, using a deceleration curve.
        Vector3 groundPos1 = new Vector3(0.516f, -0.2f, 0);
        Vector3 groundPos2 = new Vector3(0.516f, 2, 0);
        cannonGround.transform.localPosition = groundPos1;
        cannonGround.transform.localRotation = Quaternion.identity;
        cannonGround.SetActive(true);
        SetAnimationTrigger(Anim_TricksterSpawnCannon, true);
        t = 0;
        while (t < 1) {
            t += Time.deltaTime * 2;
            yield return null;
        }
        if (tricksterMode != TricksterMode.Cannon || killing) {
            yield break;
        }

        // Raise the cannon out of the ground
        t = 0;
        while (t < 1) {
            t += Time.deltaTime;
            if (tricksterMode != TricksterMode.Cannon || killing) {
                yield break;
            }
            cannonGround.transform.localPosition = Vector3.Lerp(groundPos1, groundPos2, PrideTor.Deceleration(0, 1, t));
            yield return null;
        }

        // A pause of about 1.02 seconds with the cannon held above the ground.
        t = 0;
        while (t < 1) {
            t += Time.deltaTime * 0.98f;
            yield return null;
        }
        if (tricksterMode != TricksterMode.Cannon || killing) {
            yield break;
        }

        // Move the cannon into the hand
        t = 0;
        Vector3 pos = cannonGround.transform.position;
        Quaternion rot = cannonGround.transform.rotation;
        while (t < 1) {
            t += Time.deltaTime * 3;
            if (tricksterMode != TricksterMode.Cannon || killing) {
                yield break;
            }
            cannonGround.transform.position = Vector3.Lerp(pos, cannonHand.transform.position, t);
            cannonGround.transform.rotation = Quaternion.Lerp(rot, cannonHand.transform.rotation, t);
            yield return null;
        }
        if (tricksterMode != TricksterMode.Cannon || killing) {
            yield break;
        }

        // The ground copy is swapped for the hand-held one, and the water kill zone is turned on
        // for as long as this face lasts. canMoveWhileStopped is set here and cleared by
        // CannonFaceEndRoutine.
        cannonGround.SetActive(false);
        cannonHand.SetActive(true);
        if (triEnviro) {
            triEnviro.waterKillZone.SetActive(true);
        }
        canMoveWhileStopped = true;
        transitioningMode = false;
        ParticleSystem.EmissionModule particleSystemEmmision = powerPulse.emission;
        particleSystemEmmision.enabled = false;
    }

    /// <summary>
    /// Reverses CannonFaceRoutine's changes, including putting the rock back on the ignore-raycast
    /// layer.
    /// </summary>
    IEnumerator CannonFaceEndRoutine() {
        cannonHand.SetActive(false);
        cannonGround.SetActive(false);
        canMoveWhileStopped = false;
        if (triEnviro) {
            triEnviro.waterKillZone.SetActive(false);
            triEnviro.rock.layer = LayerManager.IgnoreRaycastLayer;
        }
        yield break;
    }

    /// <summary>
    /// Only the first entry into combat saves the hands' normal material and starts the first face.
    /// The base class call always runs.
    /// </summary>
    public override void StartCombat(float transitionTime = 0.3F, bool sync = true, float alertRange = 15) {
        if (inCombat == false) {
            regularMat = boxingHands[0].sharedMaterial;
            StartFirstFace();
        }
        base.StartCombat(transitionTime, sync, alertRange);
    }

    /// <summary>
    /// Once killForReal is set every destination is dropped. In cannon mode any destination is
    /// replaced by the local origin, which keeps the cannon face pinned in place.
    /// </summary>
    public override void SetDestination(Vector3 destination) {
        if (killForReal == false) {
            if (tricksterMode == TricksterMode.Cannon) {
                destination = Vector3.zero;
            }
            base.SetDestination(destination);
        }
    }

    /// <summary>
    /// Sends a 2-byte payload: byte 0 is the TricksterMode value and bit 0 of byte 1 marks a face
    /// change. For example, leaving Boxer sends {2, 1}, since Boxer is the third enum value.
    /// </summary>
    public void SyncSubState(bool nextFace) {
        if (NetworkManager.IsSinglePlayerOrHost) {
            byte[] data = new byte[2];
            data[0] = (byte)tricksterMode;
            if (nextFace) {
                data[1] |= 1;
            }
            CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemySubStateSync, data);
        }
    }

    /// <summary>
    /// Only the face-change bit is read; the mode byte is ignored because each client works out its
    /// next face through its own NextFace cycle.
    /// </summary>
    public override void ClientSyncSubState(byte[] data) {
        bool nextFace = (data[1] & 1) == 1;    // data[1] will equal 1 if it is the next face push
        if (nextFace) {
            NextFace();
            return;
        }
    }

    //------------------------------------------------------------------------------------
    public override void DoUpdate(float deltaTime) {
        bool isKnockedDown = knockedDownTime > 0;

        // When the timer runs out NextFace resets it; during the death sequence NextFace returns
        // at once, so this stays at zero or below and the call repeats harmlessly each frame.
        timeUntilHeadChange -= deltaTime;
        if (timeUntilHeadChange <= 0) {
            NextFace();
        }

        if (MatrixGridEffect.Instance) {
            if (powerButton) {
                MatrixGridEffect.Instance.customPosition = powerButton.transform.localPosition;
            } else {
                MatrixGridEffect.Instance.customPosition = transform.localPosition;
            }
        }

        // Holds the cannon face at the origin every frame, whatever the nav agent or physics do to
        // it.
        if (killing == false && tricksterMode == TricksterMode.Cannon) {
            Teleport(Vector3.zero);
        }

        Vector3 localPos = transform.localPosition;
        // The shader vector stops updating once spotLightTime reaches 0. A frame whose step would
        // take it below 0 is clamped, so a final w of 0 is always written.
        if (spotLightTime > 0) {
            spotLightTime -= Time.deltaTime;
            if (spotLightTime < 0) {
                spotLightTime = 0;
            }
            Shader.SetGlobalVector("_PursuerPos", new Vector4(localPos.x, localPos.y, localPos.z, Mathf.Clamp01(spotLightTime)));
        }

        // Stops the boss from ending up below local height 0.
        if (localPos.y < 0) {
            transform.localPosition = new Vector3(localPos.x, 0, localPos.z);
        }

        if (headTurnT < 1) {
            headTurnT += Time.deltaTime;
            if (headTurnT > 1) {
                headTurnT = 1;
            }
            // rotationAmount eases from headTurnStart to headTurnGoal over one second, since
            // headTurnT gains Time.deltaTime per frame.
            tricksterHeadTurn.rotationAmount = PrideTor.Lerp(headTurnStart, headTurnGoal, PrideTor.EaseOutBounce(headTurnT, 0.3f));
        }

        if (explodeTime > 0) {
            ExplodeUpdate(deltaTime, NetworkManager.IsSinglePlayerOrHost);
        }
        if (chaosTime > 0) {
            chaosTime -= deltaTime;
            if (chaosTime <= 0) {
                Target = null;
            }
        }

        // In cannon mode, and in shotgun mode while backing away, RVO steering does not turn the
        // boss. RotateWhileStoppedUpdate keeps it facing the target instead, so it can walk
        // backwards while aiming.
        if (tricksterMode == TricksterMode.Cannon || (tricksterMode == TricksterMode.Shotgun && avoidPlayer)) {
            rvoController.enableRotation = false;
        } else {
            rvoController.enableRotation = true;
        }

        // While knocked down and not stuck, only the knockdown timer runs; the rest of the update
        // is skipped that frame.
        if (isKnockedDown && IsStuck() == false) {
            knockedDownTime -= deltaTime * UpdateTimeAlwaysMultiplier * stunnedSpeed;
            return;
        }
        
        if ((hasRagdoll && ragdoll.Ragdolled == true)) {
            return;
        }
        if (isEntangled) {
            return;
        }
        // Looks for a weapon to pick up only when unarmed, or when the weapon allows a shield and
        // one is held. It checks every 5 seconds in the default emotional state and every 3
        // seconds otherwise, and drops a pickup candidate that someone else has already taken.
        if (hasWeapon == false || (weapon.canHoldWithShield && hasShield)) {
            if (canPickUpWeapons && nextCheckForWeaponTime < Time.time) {
                if (weaponToPickUp && weaponToPickUp.characterHolding != null) {
                    weaponToPickUp = null;
                }
                if (!weaponToPickUp) {
                    if (UnityEngine.Random.value < (emotionalState == EmotionalState.Angry ? chanceToPickUpWeaponAngry : chanceToPickUpWeaponNormal)) {
                        FindWeaponToPickup(hasWeapon && leftArmInTact && rightArmInTact);
                    }
                }
                nextCheckForWeaponTime = Time.time + (emotionalState == default(EmotionalState) ? 5 : 3);
            }
        }

        // Triggers the jump animation once per off-mesh link; wasOnOffMeshLink keeps it from
        // firing again until CompleteOffMeshLink ends the link.
        if (!wasOnOffMeshLink && navMeshAgent.TraversingLink)
        {
            wasOnOffMeshLink = true;
            SetAnimationTrigger(AnimationJump, true);
            StartCoroutine(CompleteOffMeshLink(1.1f));
        }
        if (timeUntilHurtSound > 0) {
            timeUntilHurtSound -= deltaTime;
            if (timeUntilHurtSound <= 0) {
                PlayHurtSoundInstant(hurtSoundDamageAmount);
            }
        }

        bool resetIdle = true;
        // targetPos becomes the offset from this enemy to the target. Its y part is later used for
        // the vertical check, and x and z for the horizontal distance.
        if (hasTarget && !target.IsDead() && !killing) {
            // Calculate direction towards target
            Vector3 targetPos = target.GetTargetPosition();
            Vector3 myPos = xform.localPosition;
            targetPos.x -= myPos.x;
            targetPos.y -= myPos.y;
            targetPos.z -= myPos.z;

            // During a face transition resetIdle is false, which skips the whole attack block
            // below and leaves the forced nav velocity in place.
            resetIdle = SubClassEnemyUpdateWithTarget() && transitioningMode == false;
            // A squared offset under 100 means the local player target is within 10 units,
            // counting height.
            if (target.IsLocalPlayer() 
            && targetPos.sqrMagnitude < 100) {
                CharacterManager.player.CombatInfluence();
            }

            // These cooldowns only count down while the boss has a live target in the matching
            // mode.
            if (tricksterMode == TricksterMode.Cannon) {
                timeUntilAbleToCannonShoot -= Time.deltaTime;
                timeUntilCanCannonSlam -= Time.deltaTime;
            }
            if (tricksterMode == TricksterMode.Shotgun) {
                timeUntilAbleToShotgunShoot -= Time.deltaTime;
            }

            if (resetIdle) {
                bool forceAttack = false;
                // Forced swings come every swingEverySeconds. The remainder is carried over, so a
                // frame that overshoots by 0.1 seconds shortens the next wait by 0.1.
                if (isAttacking == false && swingEverySeconds > 0 && inArmCutAnimation == false
                    && inFaceClutchAnimation == false && inShieldStaggerAnimation == false) {
                    timeUntilForcedSwing -= deltaTime * UpdateTimeAlwaysMultiplier * stunnedSpeed;
                    if (timeUntilForcedSwing <= 0) {
                        timeUntilForcedSwing += swingEverySeconds;
                        forceAttack = true;
                    }
                }

                bool lungingWithHorizontalSpeed = false;
                float absYToTargetPos = Mathf.Abs(targetPos.y);
                float distanceToTargetSq = targetPos.x * targetPos.x + targetPos.z * targetPos.z;
                distanceToTarget = Mathf.Sqrt(distanceToTargetSq);
                // The shotgun keeps its distance in bands. Over 16 units it chases, under 8 it
                // backs away, and between them it holds still. At 10 units both flags are false,
                // so the player has to close in. The XZ dot of velocity with facing drives the
                // backwards-walk blend.
                if (tricksterMode == TricksterMode.Shotgun) {
                    // 0-8 Avoid. 8-16 Nothing. Player must come to us.
                    if (distanceToTarget > 16.0f) {
                        avoidPlayer = false;
                        chasePlayer = true;
                    } else if (distanceToTarget < 8.0f) {
                        avoidPlayer = true;
                        chasePlayer = false;
                    } else {
                        avoidPlayer = false;
                        chasePlayer = false;
                    }

                    float dot = PrideTor.DotProductXZ(VelocityHost, this.transform.forward);
                    thisAnimator.SetFloat(Anim_TricksterShotgunBackwards, dot);
                } else {
                    avoidPlayer = false;
                    chasePlayer = true;
                }
                // The attack range adds a base of 0.5, the mode range, any weapon range and the
                // target's own attack distance. For example, swords (4) with no weapon bonus
                // against a target distance of 0.5 give 5, so sqrAttackRange is 25 and stopRange
                // is 5 × StopMovingRangeMultiplier − 1.
                float extraAttackRangeThisFrame = extraAttackRange + ExtraWeaponRange();
                float attackRange = 0.5f + extraAttackRangeThisFrame + target.GetTargetAttackDistance();
                float sqrAttackRange = attackRange * attackRange;
                float stopRange = attackRange * StopMovingRangeMultiplier - (tricksterMode == TricksterMode.Swords ? 1.0f : 0.0f);
                bool inAttackRange = false;
                // Swords and boxer may always attack; shotgun waits for its cooldown. In cannon
                // mode the distance picks the cooldown: under 4 units the slam cooldown must be
                // done, from 4 units up the shot cooldown. At 3 units with 1 second of slam
                // cooldown left, no attack is allowed.
                if ((tricksterMode == TricksterMode.Cannon && ((distanceToTarget < CannonSlamRange && timeUntilCanCannonSlam <= 0)
                    || (distanceToTarget >= CannonSlamRange && timeUntilAbleToCannonShoot <= 0)))
                    || tricksterMode == TricksterMode.Swords || ((tricksterMode == TricksterMode.Shotgun && timeUntilAbleToShotgunShoot <= 0) 
                    || tricksterMode == TricksterMode.Boxer)) {

                    // Beyond a forced swing, an attack needs the target within 2.5 units of
                    // height, inside the range (or a lunge allowed by CheckLungeConditions) and
                    // the boss facing it.
                    if (forceAttack || (absYToTargetPos < 2.5f
                        && (distanceToTargetSq < sqrAttackRange
                        || (allowLunge && CheckLungeConditions(distanceToTargetSq, out lungingWithHorizontalSpeed)))
                        && IsFacingTargetForAttack())) {

                        // If within range then attack
                        if (stopped == false && fixingPosition == false && distanceToTargetSq < stopRange * stopRange) {
                            StopMoving(true);
                        }
                        if (isAttacking) {
                            //nothing we can do until attack completes
                        } else if (timeUntilNextAttack <= 0) {
                            wasInRange = true;
                            StartCoroutine(DoAttack());
                            SetTimeUntilNextAttack();
                        } else {
                            // The attack timer drops at a rate scaled by MaxAttackDamageWaitTime,
                            // attack speed, update-time and stun multipliers, not at plain real
                            // time.
                            timeUntilNextAttack -= deltaTime * MaxAttackDamageWaitTime * attackSpeedMultiplier * UpdateTimeAlwaysMultiplier * stunnedSpeed;
                        }
                        inAttackRange = true;
                    }
                }

                // Out of range, the boss starts moving again once the target is past stopRange,
                // and the attack timer keeps counting down so an attack can start as soon as the
                // target is back in range.
                if (inAttackRange == false) {
                    wasInRange = false;

                    if (isAttacking == false && stopped && fixingPosition == false && distanceToTargetSq > stopRange * stopRange) {
                        StartMoving();
                    }
                    if (isAttacking == false) {
                        timeUntilNextAttack -= deltaTime * MaxAttackDamageWaitTime * attackSpeedMultiplier * UpdateTimeAlwaysMultiplier * stunnedSpeed;
                    }
                }
            }
        } else if (stopped) {
            StartMoving();
        }

        if (resetIdle) {
            navMeshAgent.useForcedVelocity = false;
        }


        // Picks the movement speed: held at zero during reaction animations or while movement is
        // locked, at the minimum during impact, driven by the lunge curve while lunging, otherwise
        // set from the path.
        if (inArmCutAnimation || inFaceClutchAnimation || inShieldStaggerAnimation || canMove == false) {
            if (!stopped) {
                SetSpeed(0);
            }

            // The cannon face never moves but still turns toward the target while movement is
            // locked.
            if (canMove == false && tricksterMode == TricksterMode.Cannon) {
                RotateWhileStoppedUpdate();
            }
        } else if (impactAnimating) {
            if (!stopped) {
                SetSpeed(MinSpeedMod);
            }
        } else if (lungeTime < 1f) {
            lungeTime += deltaTime * LungeMovementSpeed * UpdateTimeAlwaysMultiplier;
            if (lungeTime > 1f) {
                lungeTime = 1f;
            }
            float medianAll = lungeMovement.Evaluate(lungeTime);
            // The lunge velocity is the curve's change since last frame divided by the frame time,
            // times LungeDistance. For example, a curve step from 0.4 to 0.5 over 0.02 seconds
            // gives lungeDirection × 5 × LungeDistance.
            Vector3 forcedVelocity = lungeDirection * ((medianAll - lungeTLastFrame) / (deltaTime * UpdateTimeAlwaysMultiplier)) * LungeDistance;
            lungeAmountLastFrame = forcedVelocity;
            lungeTLastFrame = medianAll;        
            
            navMeshAgent.useForcedVelocity = true;
            navMeshAgent.forcedVelocity = forcedVelocity;
        } else {
            if (stopped == false) {
                if (EntityManager.EveryoneIsAngry) {
                    if (target != null && navMeshAgent.hasPath) {
                        float remainingDistance = navMeshAgent.remainingDistance;
                        // When everyone is angry, speed rises with the path's remaining distance
                        // beyond 5 units: at 15 units the lerp factor is (15 − 5) × 0.05 = 0.5.
                        // Under 5 units it eases between 0.7 and 1 by distance × 0.2, so 2.5 units
                        // gives 0.85. Either way it never drops below speedMod.
                        if (remainingDistance > 5) {
                            SetSpeed(Mathf.Max(speedMod, Mathf.Lerp(MinSpeedMod, 1.0f, (remainingDistance - 5) * 0.05f)));
                        } else if (remainingDistance < 5) {
                            SetSpeedAltAcceleration(Mathf.Max(speedMod, Mathf.Lerp(0.7f, 1.0f, remainingDistance * 0.2f)), speedMod);
                        } else {
                            SetSpeed(speedMod);
                        }
                    } else {
                        SetSpeed(speedMod);
                    }
                } else {
                    SetSpeed(MinSpeedMod);
                }
            }

            RotateWhileStoppedUpdate();
        }

        
        // The shield pose layer blends out at 5 per second while a weapon is held or an attack is
        // running, and back in otherwise, taking 0.2 seconds for a full change.
        if (hasShield) {
            if (hasWeapon || isAttacking) {
                if (shieldPoseLayerWeight > 0) {
                    shieldPoseLayerWeight -= deltaTime * 5 * UpdateTimeAlwaysMultiplier;
                    if (shieldPoseLayerWeight < 0) {
                        shieldPoseLayerWeight = 0;
                    }
                    SetAnimatorLayerWeight(AnimationLayerShieldPose, shieldPoseLayerWeight * MaxAnimationLayerWeightShieldPose);
                }
            } else {
                if (!hasWeapon && isAttacking == false && shieldPoseLayerWeight < 1) {
                    shieldPoseLayerWeight += deltaTime * 5 * UpdateTimeAlwaysMultiplier;
                    if (shieldPoseLayerWeight > 1) {
                        shieldPoseLayerWeight = 1;
                    }
                    SetAnimatorLayerWeight(AnimationLayerShieldPose, shieldPoseLayerWeight * MaxAnimationLayerWeightShieldPose);
                }
            }
        }

        if (hasAnimator) {
            SetAnimatorVelocity(rvoController.hostVelocity.sqrMagnitude);   // sqrMagnitude to keep most equations!
        }
    }

    /// <summary>
    /// Client-side update: no targeting or attacks, only explosion, animator velocity, relation
    /// icon and the grid and spotlight visuals. Unlike the host path, the spotlight fade here only
    /// advances while in combat.
    /// </summary>
    public override void DoUpdateMuliplayerClient() {

        if (clientLevelHasBegun == false && LoadingScreen.IsShowing() == false) {
            clientLevelHasBegun = true;
        }

        if (explodeTime > 0) {
            ExplodeUpdate(Time.deltaTime, false);
        }
        if (hasAnimator) {
            SetAnimatorVelocity(netClientVelocity.sqrMagnitude);   // sqrMagnitude to keep most equations the same!
        }

        UpdateRelationIcon(playerRelation);

        if (MatrixGridEffect.Instance) {
            if (powerButton) {
                MatrixGridEffect.Instance.customPosition = powerButton.transform.localPosition;
            } else {
                MatrixGridEffect.Instance.customPosition = transform.localPosition;
            }
        }

        Vector3 localPos = transform.localPosition;
        if (spotLightTime > 0) {
            if (InCombat()) {
                spotLightTime -= Time.deltaTime;
                if (spotLightTime < 0) {
                    spotLightTime = 0;
                }
                Shader.SetGlobalVector("_PursuerPos", new Vector4(localPos.x, localPos.y, localPos.z, Mathf.Clamp01(spotLightTime)));
            }
        }
    }

    /// <summary>
    /// Swords draw a uniform time between the normal minimum and maximum. Other modes use the angry
    /// range with the random value raised to 1.35, which favours shorter waits (0.5 becomes about
    /// 0.39), and then scale it by BoxerTimeBetweenAttacksMod.
    /// </summary>
    protected override void SetTimeUntilNextAttack() {
        if (instantAttack) {
            instantAttack = false;
            timeUntilNextAttack = 0;
        } else if (tricksterMode == TricksterMode.Swords) {
            timeUntilNextAttack = Mathf.Lerp(MinTimeBetweenAttacks, MaxTimeBetweenAttacks, UnityEngine.Random.value);
        } else {
            timeUntilNextAttack = Mathf.Lerp(MinTimeBetweenAttacksAngry, MaxTimeBetweenAttacksAngry, Mathf.Pow(UnityEngine.Random.value, 1.35f));
            timeUntilNextAttack *= BoxerTimeBetweenAttacksMod;
        }
    }

    /// <summary>
    /// Copies the nav agent's position onto the visible transform, but only when it moved more than
    /// 0.01 on x or z. When snapping is on and the model is visible, a raycast from 0.75 above,
    /// reaching 2.5 down, places it 0.025 above the ground hit.
    /// </summary>
    public override void DoLateUpdate() {
        hitForce.x = 0;
        hitForce.y = 0;
        hitForce.z = 0;

        if (setToUpdateReactionAnimations == false) {
            if (RequiresReactionAnimationUpdate()) {
                setToUpdateReactionAnimations = true;
                EnemyManager.EnemiesRequiringReactionAnimationUpdate.Add(this);
            }
        }

        if (navAgentActivated && !wasOnOffMeshLink) {
            Vector3 localPos = navMeshAgentTransform.localPosition;
            if (Math.Abs(previousPosition.x - localPos.x) > 0.01f || Math.Abs(previousPosition.z - localPos.z) > 0.01f) {
                if (snapToGround && lodIsVisible) {
                    localPos.y += 0.75f;
                    RaycastHit rch;
                    if (Physics.Raycast(localPos, Vector3Down, out rch, 2.5f, (1 << LayerManager.DefaultLayer)
                        | (1 << LayerManager.EnvironmentOnlyLayer))) {
                        localPos.y = rch.point.y + 0.025f;
                    }
                }
                xform.localPosition = localPos;
                previousPosition.x = localPos.x;
                previousPosition.y = localPos.y;
                previousPosition.z = localPos.z;
            }

            if (stopped == false || pickingUpWeapon || weaponToPickUp || target == null) {
                bool rotateToPickup = pickingUpWeapon == false && weaponToPickUp;
                if (rotateToPickup) {
                    if ((weapon && weaponToPickUp.isShield == false) || (hasShield && weaponToPickUp.isShield)) {
                        rotateToPickup = false;
                    }
                }
                if (rotateToPickup) {
                    rotateToPickup = RotateToFacePickup();
                }

                // Rotation follows the nav agent except in shotgun mode, where
                // RotateWhileStoppedUpdate keeps the boss facing the target. It is copied only
                // when some quaternion component changed.
                if (rotateToPickup == false && pickingUpWeapon == false && tricksterMode != TricksterMode.Shotgun) {
                    Quaternion localRot = navMeshAgentTransform.localRotation;
                    if (previousRotation.x != localRot.x || previousRotation.z != localRot.z || previousRotation.y != localRot.y || previousRotation.w != localRot.w) {
                        xform.localRotation = localRot;
                        previousRotation.x = localRot.x;
                        previousRotation.y = localRot.y;
                        previousRotation.z = localRot.z;
                        previousRotation.w = localRot.w;
                    }
                }
            }
        } else if (navAgentActivated) {
            Teleport(xform.localPosition);
            navMeshAgentTransform.localRotation = xform.localRotation;
        }
    }

    /// <summary>
    /// The face change from the base class is left out; this enemy's faces come from its own modes.
    /// </summary>
    protected override void SetFace(byte faceType) {
    }

    /// <summary>
    /// Returns whether reaction updates are still needed; once it returns false the enemy is
    /// dropped from the update list on the next DoLateUpdate check. hadSeverOrDamage counts pending
    /// checks. When the animator cannot react yet, the count is put back so the same arm is tried
    /// on the next call. Only one arm is handled per call.
    /// </summary>
    public override bool DoUpdateReactionAnimation() {
        bool isKnockedDown = knockedDownTime > 0;
        bool requireReactionUpdates = false;

        if (hadSeverOrDamage > 0) {
            hadSeverOrDamage--;

            // Arm cuts
            if ((leftArmInTact && 
                (leftArmCut || (isKnockedDown == false && (handTransformLeft == null 
                    || handTransformLeft.IsChildOf(this.transform) == false))))) {
                if (usingCombatAnimator || doAnimatorControllerChanges == false) {
                    DoArmCutReaction(true);
                } else {
                    hadSeverOrDamage++;
                }
            } else if ((rightArmInTact &&
                (rightArmCut || (isKnockedDown == false && (handTransformRight == null
                || handTransformRight.IsChildOf(this.transform) == false))))) {
                if (usingCombatAnimator || doAnimatorControllerChanges == false) {
                    DoArmCutReaction(false);
                } else {
                    hadSeverOrDamage++;
                }
            }
            

            if (hadSeverOrDamage > 0) {
                requireReactionUpdates = true;
            }
        }


        // Each reaction animation ends at its forced stop time; until then updates keep being
        // requested.
        if (inArmCutAnimation) {
            if (Time.time > forceStopArmCutAnimationTime) {
                inArmCutAnimation = false;
            } else {
                requireReactionUpdates = true;
            }
        } else if (inFaceClutchAnimation) {
            if (Time.time > forceStopFaceClutchAnimationTime) {
                inFaceClutchAnimation = false;
            } else {
                requireReactionUpdates = true;
            }
        } else if (inShieldStaggerAnimation) {
            if (Time.time > forceStopShieldStaggerAnimationTime) {
                inShieldStaggerAnimation = false;
            } else {
                requireReactionUpdates = true;
            }
        }


        if (requireReactionUpdates == false) {
            setToUpdateReactionAnimations = false;
        }

        return requireReactionUpdates;
    }

    /// <summary>
    /// Acts only on an arm that is still intact. A two-handed weapon is dropped for either arm, a
    /// one-handed weapon only when its own hand goes, and a shield when the other hand goes.
    /// Handedness moves to the remaining arm, and losing both arms cuts attack damage to 40%.
    /// </summary>
    protected override void DoArmCutReaction(bool left) {
        if ((left && leftArmInTact) || (!left && rightArmInTact)) {
            if (left) {
                leftArmCut = false;
            }
            if (!left) {
                rightArmCut = false;
            }

            if (hasWeapon && (weapon.weaponHoldType == Weapon.WeaponHoldType.TwoHandedThick || weapon.weaponHoldType == Weapon.WeaponHoldType.TwoHandedThin)) {
                DropWeapon();
            } else if (leftHanded == left && weapon) {
                DropWeapon();
            } else if (leftHanded != left && shield) {
                DropShield();
            }

            if (left) {
                leftArmInTact = false;
                if (rightArmInTact) {
                    SetHandedness(true);
                }
            } else if (!left) {
                rightArmInTact = false;
                if (leftArmInTact) {
                    SetHandedness(false);
                }
            }


            if (rightArmInTact == false && leftArmInTact == false) {
                attackDamageMultiplier *= 0.4f;
            }
        }
    }

    /// <summary>
    /// State for the looping sword spin sound. spinSoundValue is the array handed to FMOD for the
    /// trickster_spin_rate parameter. A spinSoundPlayCount above zero tells
    /// StopAndRampSpinSoundDown to leave the sound playing.
    /// </summary>
    private bool playingSpinSound;
    private int spinSoundPlayCount;
    private static string[] SpinSoundParams = new string[] { "trickster_spin_rate" };
    private float[] spinSoundValue = new float[1];
    private JALVIRIOSoundSource spinSound;
    /// <summary>
    /// After 0.2 seconds, in swords mode, it either reuses the playing spin sound (bumping the play
    /// count and resetting the rate to 0) or starts a new looping one with a count of 0. It then
    /// ramps the rate parameter from 0 to 1 over about 0.91 seconds, at 1.1 per second.
    /// </summary>
    IEnumerator PlayAndRampSpinSoundUp() {
        float t = 0;
        while (t < 0.2f) {
            t += Time.deltaTime;
            yield return null;
        }

        if (tricksterMode == TricksterMode.Swords) {
            spinSoundValue[0] = 0.0f;
            if (playingSpinSound && spinSound != null) {
                ++spinSoundPlayCount;
                spinSound.FMODSetParameter(SpinSoundParams[0], spinSoundValue[0]);
            } else {
                spinSoundPlayCount = 0;
                spinSound = JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound("TricksterSpin"), transform.position, transform, 1.0f, 1.0f, 200f, 1f, true, JALVIRIOSoundManager.SoundType.Effect, true, true, SpinSoundParams, spinSoundValue);
                playingSpinSound = true;
            }
        }
        
        t = 0;
        while (t < 1) {
            t += Time.deltaTime * 1.1f;
            if (t > 1) {
                t = 1;
            }
            if (tricksterMode == TricksterMode.Swords) {
                spinSoundValue[0] = t;
                if (spinSound) {
                    spinSound.FMODSetParameter(SpinSoundParams[0], spinSoundValue[0]);
                }
            }
            yield return null;
        }
    }
    /// <summary>
    /// Ramps the rate parameter from 1 to 0 over one second of scaled time, then stops the sound.
    /// It exits early without stopping whenever the play count is above zero.
    /// </summary>
    IEnumerator StopAndRampSpinSoundDown() {
        float t = 1;
        while (t > 0) {
            t -= Time.deltaTime * UpdateTimeAlwaysMultiplier * 1f;
            if (t < 0) {
                t = 0;
            }
            if (spinSoundPlayCount > 0) {
                break;
            }

            spinSoundValue[0] = t;
            if (spinSound) {
                spinSound.FMODSetParameter(SpinSoundParams[0], spinSoundValue[0]);
            }
            yield return null;
        }

        if (spinSoundPlayCount > 0) {
            yield break;
        }

        if (playingSpinSound) {
            if (spinSound) {
                spinSound.Stop();
            }
            playingSpinSound = false;
        }
    }

    /// <summary>
    /// Attack variant bytes received by ClientDoAttack for the next DoAttack on a client. For the
    /// cannon, 0 is a swing, 1 a slam and 2 a shot; for the boxer it is the punch type.
    /// </summary>
    int clientCannonAttack;
    int clientPunchType;
    //Different! There is a unique ClientDoAttack for all enemy multiplayer. We do some additional things.
    public override void ClientDoAttack(byte[] data, int dataLength) {
        if (transform != null && isDead == false) {
            if (tricksterMode == TricksterMode.Cannon) {
                clientCannonAttack = data[0];
            } else if (tricksterMode == TricksterMode.Boxer) {
                clientPunchType = data[0];
            }

            StartCoroutine(DoAttack());
        }
    }

    /// <summary>
    /// Runs one attack for the current mode and ends it with StopAttacking. The host sends each
    /// attack to clients first, and all damage to players is applied on the host or single player.
    /// Every wait is followed by a mode check so a face change cancels the attack.
    /// </summary>
    protected override IEnumerator DoAttack(bool lunge = false) {
        isAttacking = true;
        lastAttackTime = Time.time;

        // The animator always animates while attacking; StopAttacking puts the cull mode back when
        // the enemy is more than 5 LOD units away.
        thisAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        waitingForAttackDamage = true;

        // The sword spin lasts about 5 seconds: 0.7 seconds moving the swords out to the spinning
        // poses, 0.3 seconds of wait, 3.3 seconds with the katana and damage volume active, then
        // 0.7 seconds back to the rest poses.
        if (tricksterMode == TricksterMode.Swords) {
            if (NetworkManager.IsMultiplayerAndHost) {
                CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_SyncDoAttack, CharacterManager.EmptyByteArray);
            }
            SetAnimationTrigger(Anim_TricksterStartSpin, false);
            StartCoroutine(PlayAndRampSpinSoundUp());
            PlayAttackSound(3);
            for (int i = 0; i < swordSpinParticles.Length; ++i) {
                ParticleSystem.EmissionModule pem = swordSpinParticles[i].emission;
                pem.enabled = true;
            }

            
            float t = 0.7f;
            while (t > 0) {
                t -= Time.deltaTime;
                yield return null;

                if (tricksterMode != TricksterMode.Swords) {
                    if (isAttacking) {
                        StopAttacking();
                    }
                    yield break;
                }

                // The lerp weight goes from 0 to 1 as t counts down. At t = 0.35 it is 0.5,
                // halfway. The last frame can push t below 0 and the weight above 1, which
                // Vector3.Lerp and Quaternion.Lerp clamp to the target.
                float medianAll = 1 - t / 0.7f;
                swords[0].transform.localPosition = Vector3.Lerp(swordOriginalPos[0], swordsSpinning[0].transform.localPosition, medianAll);
                swords[1].transform.localPosition = Vector3.Lerp(swordOriginalPos[1], swordsSpinning[1].transform.localPosition, medianAll);
                swords[0].transform.localRotation = Quaternion.Lerp(swordOriginalRot[0], swordsSpinning[0].transform.localRotation, medianAll);
                swords[1].transform.localRotation = Quaternion.Lerp(swordOriginalRot[1], swordsSpinning[1].transform.localRotation, medianAll);
            }

            yield return new WaitForSeconds(0.3f);
            if (tricksterMode != TricksterMode.Swords) {
                if (isAttacking) {
                    StopAttacking();
                }
                yield break;
            }

            // Damage is dealt only during this 3.3-second window; the katana and the damage volume
            // are both switched off again after the swords return.
            katanaWeapon.isAttacking = true;
            katanaWeapon.StartAttackingEnemy();
            swordsDamager.SetActive(true);

            yield return new WaitForSeconds(3.3f);
            if (tricksterMode != TricksterMode.Swords) {
                if (isAttacking) {
                    StopAttacking();
                }
                yield break;
            }

            t = 0.7f;
            while (t > 0) {
                t -= Time.deltaTime;
                yield return null;

                if (tricksterMode != TricksterMode.Swords) {
                    if (isAttacking) {
                        StopAttacking();
                    }
                    yield break;
                }

                float medianAll = 1 - t / 0.7f;
                swords[0].transform.localPosition = Vector3.Lerp(swordsSpinning[0].transform.localPosition, swordOriginalPos[0], medianAll);
                swords[1].transform.localPosition = Vector3.Lerp(swordsSpinning[1].transform.localPosition, swordOriginalPos[1], medianAll);
                swords[0].transform.localRotation = Quaternion.Lerp(swordsSpinning[0].transform.localRotation, swordOriginalRot[0], medianAll);
                swords[1].transform.localRotation = Quaternion.Lerp(swordsSpinning[1].transform.localRotation, swordOriginalRot[1], medianAll);
            }

            for (int i = 0; i < swordSpinParticles.Length; ++i) {
                ParticleSystem.EmissionModule pem = swordSpinParticles[i].emission;
                pem.enabled = false;
            }
            swordsDamager.SetActive(false);
            if (katanaWeapon.isAttacking) {
                katanaWeapon.StopAttacking();
            }

            SetAnimationTrigger(Anim_TricksterEndSpin, false);
            StartCoroutine(StopAndRampSpinSoundDown());
            if (isAttacking) {
                StopAttacking();
            }
        } else if (tricksterMode == TricksterMode.Shotgun) {
            if (NetworkManager.IsMultiplayerAndHost) {
                CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_SyncDoAttack, CharacterManager.EmptyByteArray);
            }
            SetAnimationTrigger(Anim_TricksterShotgunShoot, false);
            // The cooldown restarts at 6 seconds as the shot begins, so the 2.5 seconds of the
            // attack count toward it only through DoUpdate's countdown afterwards.
            timeUntilAbleToShotgunShoot = MinTimeBetweenShotgunShots;

            float t = 0.2f;
            PlayAttackSound(4);
            while (t > 0) {
                t -= Time.deltaTime;
                yield return null;
            }

            // The shot sound plays 0.2 seconds after the trigger, and the projectile is fired 0.3
            // seconds after that.
            JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("TricksterShoot"), shotgunWeapon.shootPoint.position);

            t = 0.3f;
            while (t > 0) {
                t -= Time.deltaTime;
                yield return null;
            }
            if (tricksterMode != TricksterMode.Shotgun) {
                if (isAttacking) {
                    StopAttacking();
                }
                yield break;
            }

            for (int i = 0; i < shotgunShootParticles.Length; ++i) {
                ParticleSystem.EmissionModule pem = shotgunShootParticles[i].emission;
                pem.enabled = true;
            }
            for (int i = 0; i < shotgunShootGameobjects.Length; ++i) {
                shotgunShootGameobjects[i].SetActive(true);
            }
            
            // The shoot point is aimed at the target's shoot position right before firing, so the
            // shot follows wherever the target is at that moment.
            shotgunWeapon.shootPoint.LookAt(Target.GetTargetShootPosition());
            shotgunWeapon.currentHitForce = shotgunWeapon.hitForce;
            shotgunWeapon.StartAttacking();

            t = 2.0f;
            while (t > 0) {
                t -= Time.deltaTime;
                yield return null;
            }
            if (tricksterMode != TricksterMode.Shotgun) {
                if (isAttacking) {
                    StopAttacking();
                }
                yield break;
            }

            for (int i = 0; i < shotgunShootParticles.Length; ++i) {
                ParticleSystem.EmissionModule pem = shotgunShootParticles[i].emission;
                pem.enabled = false;
            }
            for (int i = 0; i < shotgunShootGameobjects.Length; ++i) {
                shotgunShootGameobjects[i].SetActive(false);
            }
            if (isAttacking) {
                StopAttacking();
            }
        } else {    // Cannon and boxer share these mode variables
            float extraAttackRangeThisAttack = 0;
            float t;

            // On a client the variant comes from the host's byte (below 2 means melee). On the
            // host or single player it comes from distanceToTarget being under 4 units.
            if (tricksterMode == TricksterMode.Cannon) {
                if ((NetworkManager.IsMultiplayerAndNotHost && clientCannonAttack < 2)
                    || (NetworkManager.IsSinglePlayerOrHost && distanceToTarget < CannonSlamRange)) {
                    // The host toggles and sends 1 for a slam or 0 for a swing; a client toggles
                    // too but then takes the host's value, so both sides play the same variant.
                    lastCannonAttackWasSlam = !lastCannonAttackWasSlam;
                    if (NetworkManager.IsMultiplayerAndHost) {
                        byte[] rangeMod = PTTRNet.GetCachedByteArray(1, true);
                        rangeMod[0] = lastCannonAttackWasSlam ? (byte)1 : (byte)0;
                        CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_SyncDoAttack, rangeMod);
                    } else if (NetworkManager.IsMultiplayer) {
                        lastCannonAttackWasSlam = clientCannonAttack == 1;
                    }

                    timeUntilCanCannonSlam = MinTimeBetweenCannonSlams;
                    // The shot cooldown is held at least 5 seconds behind the next slam. For
                    // example, with 2 seconds left it becomes max(6, 2 + 4 + 1) = 7.
                    timeUntilAbleToCannonShoot = Mathf.Max(MinTimeBetweenCannonShots, timeUntilAbleToCannonShoot + MinTimeBetweenCannonSlams + 1);

                    cannonSlamWeapon.isAttacking = true;
                    // t is reused as the damage amount: the slam weapon's enemy damage times
                    // attackDamageMultiplier.
                    t = cannonSlamWeapon.damageAmountForEnemies;
                    t *= attackDamageMultiplier;
                    PlayAttackSound(5);

                    if (lastCannonAttackWasSlam) {
                        SetAnimationTrigger(Anim_TricksterCannonSlam, false);
                        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("TricksterCannonSlam"), cannonHand.transform.position, cannonHand.transform);
                    } else {
                        SetAnimationTrigger(Anim_TricksterCannonSwing, false);
                        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("TricksterCannonSwing"), cannonHand.transform.position, cannonHand.transform);
                    }

                    extraAttackRangeThisAttack = 0;
                    float delay;
                    // Slam: a 0.5-second wind-up, the weapon's damage window, then after another
                    // 0.5 seconds a slam effect spawns one unit in front of the boss, and the
                    // attack ends there.
                    if (lastCannonAttackWasSlam) {
                        delay = 0.5f;
                        while (delay > 0) {
                            delay -= Time.deltaTime;
                            yield return null;
                        }

                        cannonSlamWeapon.StartAttackingEnemy();
                        delay = 0.5f;
                        while (delay > 0) {
                            delay -= Time.deltaTime;
                            yield return null;
                        }
                        if (tricksterMode != TricksterMode.Cannon) {
                            if (isAttacking) {
                                StopAttacking();
                            }
                            yield break;
                        }

                        EntityManager.CreateTricksterSlam(transform.position + transform.forward, true);
                        StopAttacking();
                        waitingForAttackDamage = false;
                        // done. No more damage checks. The ground does a lot of the damage.
                    } else {
                        delay = 0.5f;
                        while (delay > 0) {
                            delay -= Time.deltaTime;
                            yield return null;
                        }

                        cannonSlamWeapon.StartAttackingEnemy();
                        delay = 1f;
                        while (delay > 0) {
                            delay -= Time.deltaTime;
                            yield return null;
                        }
                        if (tricksterMode != TricksterMode.Cannon) {
                            if (isAttacking) {
                                StopAttacking();
                            }
                            yield break;
                        }

                        waitingForAttackDamage = false;

                        if (NetworkManager.IsSinglePlayerOrHost && target != null && IsDeadOrWillDie() == false 
                            && isAttacking && IsKnockedDown == false) {
                            // The hit reach adds the target's attack distance, the slam weapon's
                            // range, the mode's base range of 30 and this attack's extra range,
                            // which is 0 here.
                            float attackRange = target.GetTargetAttackDistance() + cannonSlamWeapon.extraWeaponRangeForEnemies + extraAttackRange + extraAttackRangeThisAttack;
                            byte multiplayerHitModifiers = 255;
                            EnemyAttackPlayer(t, attackRange, target != null && target.IsAPlayer(), 255, cannonSlamWeapon);

                            if (NetworkManager.IsMultiplayer && target != null && target.IsAPlayer()) {
                                // Nine bytes: the damage as a 4-byte float, the reach as a 4-byte
                                // float, then the hit modifier byte.
                                byte[] d = new byte[9];
                                Array.Copy(BitConverter.GetBytes(t), 0, d, 0, 4);
                                Array.Copy(BitConverter.GetBytes(attackRange), 0, d, 4, 4);
                                d[8] = multiplayerHitModifiers;
                                CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyAttackPlayer, d);
                            }
                        }
                        if (cannonSlamWeapon.isAttacking) {
                            cannonSlamWeapon.StopAttacking();
                        }

                        delay = 0.5f;
                        while (delay > 0) {
                            delay -= Time.deltaTime;
                            yield return null;
                        }
                    }

                    // common ending
                    t = 2;
                    while (isAttacking && isDead == false && IsKnockedDown == false && t > 0) {
                        yield return null;
                        if (tricksterMode != TricksterMode.Cannon) {
                            if (isAttacking) {
                                StopAttacking();
                            }
                            yield break;
                        }

                        t -= Time.deltaTime * UpdateTimeAlwaysMultiplier * 1f;
                        if (hasAnimator && IsInLocomotion()) {
                            StopAttacking();
                        }
                    }
                    if (isAttacking && t <= 0) {
                        StopAttacking();
                    }
                } else {
                    if (NetworkManager.IsMultiplayerAndHost) {
                        byte[] attackReach = PTTRNet.GetCachedByteArray(1, true);
                        attackReach[0] = 2;
                        CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_SyncDoAttack, attackReach);
                    }
                    SetAnimationTrigger(Anim_TricksterCannonShoot, false);
                    timeUntilAbleToCannonShoot = MinTimeBetweenCannonShots;
                    timeUntilCanCannonSlam += MinTimeBetweenCannonShots / 2;

                    t = 0;
                    PlayAttackSound(6);
                    while (t > 0) {
                        t -= Time.deltaTime;
                        yield return null;
                    }
                    if (tricksterMode != TricksterMode.Cannon) {
                        if (isAttacking) {
                            StopAttacking();
                        }
                        yield break;
                    }

                    // Muzzle particles and objects come on when the shell is fired and go off 2
                    // seconds later.
                    for (int i = 0; i < cannonShootParticles.Length; ++i) {
                        ParticleSystem.EmissionModule pem = cannonShootParticles[i].emission;
                        pem.enabled = true;
                    }
                    for (int i = 0; i < cannonShootGameobjects.Length; ++i) {
                        cannonShootGameobjects[i].SetActive(true);
                    }

                    cannonWeapon.shootPoint.LookAt(Target.GetTargetShootPosition());
                    cannonWeapon.currentHitForce = cannonWeapon.hitForce;
                    cannonWeapon.StartAttacking();
                    JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("TricksterCannonShoot"), cannonWeapon.shootPoint.position);

                    t = 2.0f;
                    while (t > 0) {
                        t -= Time.deltaTime;
                        yield return null;
                    }

                    for (int i = 0; i < cannonShootParticles.Length; ++i) {
                        ParticleSystem.EmissionModule pem = cannonShootParticles[i].emission;
                        pem.enabled = false;
                    }
                    for (int i = 0; i < cannonShootGameobjects.Length; ++i) {
                        cannonShootGameobjects[i].SetActive(false);
                    }

                    if (isAttacking) {
                        StopAttacking();
                    }
                }
            } else {
                // On the host the punch type is drawn from 0, 1 and 2, since the integer
                // Random.Range excludes its maximum; clients use the type the host sent.
                int punchType;
                if (NetworkManager.IsSinglePlayerOrHost) {
                    punchType = UnityEngine.Random.Range(0, 3);
                } else {
                    punchType = clientPunchType;
                }
                if (NetworkManager.IsMultiplayerAndHost) {
                    byte[] attackReach = PTTRNet.GetCachedByteArray(1, true);
                    attackReach[0] = (byte)punchType;
                    CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_SyncDoAttack, attackReach);
                }

                t = leftHandPunchWeapon.damageAmountForEnemies;

                if (punchType == 0) {
                    leftHandPunchWeapon.voxelWeapons = leftHandVoxelWeapons;
                    PlayAttackSound(7);
                    // Type 0 deals 70% of punch damage, type 1 scales by
                    // 0.9 and type 2 deals full damage. The result is
                    // multiplied by attackDamageMultiplier.
                    t = leftHandPunchWeapon.damageAmountForEnemies * 0.7f;
                    thisAnimator.SetInteger("TricksterPunchType", 0);
                } else if (punchType == 1) {
                    leftHandPunchWeapon.voxelWeapons = rightHandVoxelWeapons;
                    PlayAttackSound(7);
                    t = leftHandPunchWeapon.damageAmountForEnemies * 0.9f;
                    thisAnimator.SetInteger("TricksterPunchType", 2);
                } else {
                    leftHandPunchWeapon.voxelWeapons = rightHandVoxelWeapons;
                    PlayAttackSound(7);
                    thisAnimator.SetInteger("TricksterPunchType", 1);
                }
                leftHandPunchWeapon.isAttacking = true;
                t *= attackDamageMultiplier;
                SetAnimationTrigger(AnimationAttackTrigger, false);

                extraAttackRangeThisAttack = 0;
                SetAnimationTrigger(AnimationAttackStandard, false);
                // The damage wait ends when the attack stops, the boss dies or is knocked down,
                // waitingForAttackDamage is cleared, MaxAttackDamageWaitTime runs out, or a face
                // transition starts. It also stops the attack once the animator has left
                // locomotion and then returned to it.
                bool hasntTransitionedToLocomotion = false;  // Entry/Exit time is not working. Quick hack.
                float waitTime = MaxAttackDamageWaitTime;
                while (isAttacking && isDead == false && IsKnockedDown == false && waitingForAttackDamage == true && waitTime > 0
                    && transitioningMode == false) {

                    yield return null;

                    waitTime -= Time.deltaTime * UpdateTimeAlwaysMultiplier * 1f * stunnedSpeed;

                    if (hasAnimator) {
                        if (IsInLocomotion()) {
                            if (hasntTransitionedToLocomotion) {
                                StopAttacking();
                            }
                        } else {
                            hasntTransitionedToLocomotion = true;
                        }
                    }
                }
                waitingForAttackDamage = false;

                // The host applies the punch directly with no weapon passed, using the reach of
                // the current weapon if any plus the base boxer range of 1, and then sends the
                // same 9-byte hit packet as the cannon swing.
                if (NetworkManager.IsSinglePlayerOrHost && target != null && IsDeadOrWillDie() == false 
                    && isAttacking && IsKnockedDown == false) {
                    float attackRange = target.GetTargetAttackDistance()
                        + (weapon ? weapon.extraWeaponRangeForEnemies : 0)
                        + extraAttackRange + extraAttackRangeThisAttack;
                    byte multiplayerHitModifiers = 255;
                    EnemyAttackPlayer(t, attackRange, target != null && target.IsAPlayer()
                        , 255, null);

                    if (NetworkManager.IsMultiplayer && target != null && target.IsAPlayer()) {
                        byte[] d = new byte[9];
                        Array.Copy(BitConverter.GetBytes(t), 0, d, 0, 4);
                        Array.Copy(BitConverter.GetBytes(attackRange), 0, d, 4, 4);
                        d[8] = multiplayerHitModifiers;
                        CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyAttackPlayer, d);
                    }
                }

                t = 2;
                while (isAttacking && isDead == false && IsKnockedDown == false && t > 0) {
                    yield return null;

                    t -= Time.deltaTime * UpdateTimeAlwaysMultiplier * 1f * stunnedSpeed;
                    if (hasAnimator && IsInLocomotion()) {
                        StopAttacking();
                    }
                }
                if (isAttacking && t <= 0) {
                    StopAttacking();
                }
            }
        }
    }

    /// <summary>
    /// Stops the three melee weapons if they are attacking, then clears the attack flags so
    /// DoUpdate can plan the next attack.
    /// </summary>
    public override void StopAttacking() {
        if (cannonSlamWeapon.isAttacking) {
            cannonSlamWeapon.StopAttacking();
        }
        if (leftHandPunchWeapon.isAttacking) {
            leftHandPunchWeapon.StopAttacking();
        }
        if (katanaWeapon.isAttacking) {
            katanaWeapon.StopAttacking();
        }

        changingTargetWhileAttacking = false;
        isAttacking = false;

        if (hasAnimator && lodDistance > 5) {
            thisAnimator.cullingMode = EnemyFullCullMode;
        }
    }

    //Trickster has a head, so we have to calculate the true forward direction it is on. So no base
    public override void RotateWhileStoppedUpdate() {
        if (stunned) {
            return;
        }
        // Cannon and shotgun always turn to face the target; swords and boxer only while stopped.
        // The direction is flattened to XZ and normalized by hand, and a zero offset is skipped to
        // avoid dividing by zero.
        if ((stopped || (tricksterMode == TricksterMode.Cannon || tricksterMode == TricksterMode.Shotgun))) {
            if (!IsLunging && changingTargetWhileAttacking == false && hasTarget && pickingUpWeapon == false && mustPickUpStartingWeapon == false) {
                Vector3 targetPos = target.GetTargetPosition();
                Vector3 localPos = transform.localPosition;
                dirToTarget.x = targetPos.x - localPos.x;
                dirToTarget.y = 0;
                dirToTarget.z = targetPos.z - localPos.z;
                if (dirToTarget.x != 0 || dirToTarget.z != 0) {
                    float w = 1.0f / Mathf.Sqrt(dirToTarget.x * dirToTarget.x + dirToTarget.z * dirToTarget.z);
                    dirToTarget.x *= w;
                    dirToTarget.z *= w;
                    Quaternion oldRotation = transform.localRotation;
                    Quaternion newRotation = Quaternion.LookRotation(dirToTarget, Vector3.up);
                    float dotResult = Quaternion.Dot(oldRotation, newRotation);  // there's some bugs associated with equal rotations
                    // Only turns when the two rotations differ enough, so near-equal or
                    // opposite-sign equal quaternions are left alone. The turn speed is the
                    // agent's rotation speed scaled by the stationary, update-time and stun
                    // multipliers.
                    if (dotResult < 0.9998f && dotResult > -0.9998f) {
                        Quaternion rot = Quaternion.RotateTowards(oldRotation, newRotation, Time.deltaTime * navMeshAgent.rotationSpeed * stationaryRotationSpeedMultiplier * UpdateTimeAlwaysMultiplier * 1f * stunnedSpeed);
                        transform.localRotation = rot;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A projectile that hits a player deals the cannon's damage in cannon mode and the shotgun's
    /// in every other mode. With all three flags false, the modifier byte is 0.
    /// </summary>
    public override void BulletHitPlayer(PTTRPlayer player) {
        bool petDamage;
        bool chachingBool;
        byte armorHitModifers;
        if (tricksterMode == TricksterMode.Cannon) {
            int modifier = 0;
            petDamage = false;
            chachingBool = false;
            armorHitModifers = (byte)((modifier == 0 ? 0 : 1) | (petDamage ? 2 : 0) | (chachingBool ? 4 : 0));
            EnemyAttackPlayer(cannonWeapon.damageAmountForEnemies, 1, true, armorHitModifers, cannonWeapon);
        } else {
            int modifier = 0;
            petDamage = false;
            chachingBool = false;
            armorHitModifers = (byte)((modifier == 0 ? 0 : 1) | (petDamage ? 2 : 0) | (chachingBool ? 4 : 0));
            EnemyAttackPlayer(shotgunWeapon.damageAmountForEnemies, 1, true, armorHitModifers, shotgunWeapon);
        }
    }

    /// <summary>
    /// A kill request from a client does nothing; the death only starts through the host's Kill.
    /// </summary>
    public override void KillByClient() {
        
    }

    /// <summary>
    /// Reads the kill packet. A single byte carries only the player-benefit flag. The 9-byte form
    /// adds, at offsets 1, 3, 5 and 7, a compressed direction and a half-float length for the hit
    /// point, then the same pair for the force, matching the layout KillRoutine writes.
    /// </summary>
    public override void SyncKill(byte[] data, int dataLength) {
        bool playerBenefitDeath;
        Vector3 hitPoint, applyForce;
        if(dataLength == 1) {
            playerBenefitDeath = data[0] == 1;
            hitPoint = Vector3.zero;
            applyForce = Vector3.zero;
        } else {
            playerBenefitDeath = data[0] == 1;
            hitPoint = JALVIRIOCompression.DecompressDirectionVectorFromUInt16(BitConverter.ToUInt16(data, 1)) * Mathf.HalfToFloat(BitConverter.ToUInt16(data, 3));
            applyForce = JALVIRIOCompression.DecompressDirectionVectorFromUInt16(BitConverter.ToUInt16(data, 5)) * Mathf.HalfToFloat(BitConverter.ToUInt16(data, 7));
        }
        if (NetworkManager.IsMultiplayerAndHost) {  // This also adjust for forces. No client should send this packet...
            Debug.Log("SYNC KILL KILL FROM CLIENT IS BAD");
            CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyKill, data);
        }

        DoKill(playerBenefitDeath, hitPoint, applyForce);
    }

    /// <summary>
    /// Only the host or single player decides deaths. Until killForReal is set, a lethal hit
    /// refills health, spawns the power button and moves to the next face. The boxer also heads for
    /// the center. Once killForReal is set, the first call starts the death sequence and tells
    /// clients to start theirs.
    /// </summary>
    public override void Kill(bool playerBenefitDeath, Vector3 hitPoint, Vector3 applyForce) {
        if (NetworkManager.IsSinglePlayerOrHost) {
            if (killForReal == false) {
                health = originalHealth;
                if (tricksterBossSetup) {
                    tricksterBossSetup.CreatePowerButton();

                    //We can't pick any weapons, so we go to this center point.
                    if (tricksterMode == TricksterMode.Boxer) {
                        SetDestination(Vector3.zero);
                    }
                }
                NextFace(true);
                return;
            }
            if (killing == false) {
                killing = true;
                NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(Beneath.BeneathSyncID_EndBossFight3Routine, PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);

                StartCoroutine(KillRoutine());
            }
        }
    }

    /// <summary>
    /// Entry point for clients to run the same death sequence when the host's message arrives.
    /// </summary>
    public void ClientKillRoutine() {
        StartCoroutine(KillRoutine());
    }

    /// <summary>
    /// Runs on host and clients. It stops the music and head tracking, plays the death animation,
    /// and runs the current mode's end routine to put its props away. It then shrinks the boss from
    /// 1.7 to normal scale over 6 seconds, sets health to 0, waits 2 seconds, removes all voxel
    /// protection and explodes it. Only the host or single player then calls DoKill and ends the
    /// boss fight.
    /// </summary>
    public IEnumerator KillRoutine() {
        Beneath.BossStopMusic = true;
        killing = true;
        HeadLookAt hla = GetComponentInChildren<HeadLookAt>();
        if (hla) {
            hla.enabled = false;
        }
        SetAnimationTrigger(Anim_TricksterDeath, false);
        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("TricksterHeadSpinDeath"), transform.position, transform);

        LateUpdateTransform lut = GetComponentInChildren<LateUpdateTransform>();

        switch (tricksterMode) {
            case TricksterMode.Swords: {
                StartCoroutine(SwordsFaceEndRoutine());
                break;
            }
            case TricksterMode.Shotgun: {
                StartCoroutine(ShotgunFaceEndRoutine());
                break;
            }
            case TricksterMode.Boxer: {
                StartCoroutine(BoxerFaceEndRoutine());
                break;
            }
            case TricksterMode.Cannon: {
                StartCoroutine(CannonFaceEndRoutine());
                break;
            }
        }
        if (triEnviro) {
            triEnviro.floorCollider.SetActive(true);
            // Preset 0 belongs to the cannon face, so a death during that face switches the
            // environment to preset 2.
            if (triEnviro.currentEnviroSettingsIndex == 0) {
                triEnviro.currentEnviroSettingsIndex = 2;
            }
        }

        float t = 0;
        while (t < 1) {
            t += Time.deltaTime / 6;
            if (t > 1) {
                t = 1;
            }

            // t is clamped to 1 above, so the unclamped lerps end exactly at normal scale and zero
            // offset.
            transform.localScale = Vector3.LerpUnclamped(new Vector3(1.7f, 1.7f, 1.7f), Vector3.one, t);
            if (lut) {
                lut.translate = Vector3.LerpUnclamped(new Vector3(0.078f, 0, 0), Vector3.zero, t);
            }
            yield return null;
        }

        health = 0;

        t = 0;
        while (t < 2) {
            t += Time.deltaTime;
            yield return null;
        }

        Vector3 applyForce = Vector3.zero;


        // The host sends the 9-byte kill packet that SyncKill unpacks: flag 1, then a direction
        // and a half-float length for the hit point and for the force, which is zero here.
        if (NetworkManager.IsMultiplayerAndHost) {
            byte[] d = new byte[9];
            d[0] = 1;
            Array.Copy(BitConverter.GetBytes(JALVIRIOCompression.CompressDirectionVectorToUInt16(hitPoint.normalized)), 0, d, 1, 2);
            Array.Copy(BitConverter.GetBytes(Mathf.FloatToHalf(hitPoint.magnitude)), 0, d, 3, 2);
            Array.Copy(BitConverter.GetBytes(JALVIRIOCompression.CompressDirectionVectorToUInt16(applyForce.normalized)), 0, d, 5, 2);
            Array.Copy(BitConverter.GetBytes(Mathf.FloatToHalf(applyForce.magnitude)), 0, d, 7, 2);
            
            CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, false, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyKill, d);
        }

        // Clears every kind of voxel protection, so the explosion below can break the whole body.
        bonesCantBreakWhileAlive = false; 
        if (voxelElements != null) {
            for (int i = 0, iMax = voxelElements.Length; i < iMax; ++i) {
                VoxelElement ve = voxelElements[i];
                if (ve) {
                    ve.indestructibleBones = false;
                    ve.forceSuperficialDamage = false;
                    ve.indestructibleBaseBlocks = false;
                    ve.indestructible = false;
                }
            }
        }

        JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound("TricksterDeathExplode"), transform.position, transform);

        Explode(500, 500, Vector3.zero);

        EntityManager.BloodExplosionEffect(transform.position + Vector3.up, false, EntityManager.BloodType.Normal);

        if (NetworkManager.IsSinglePlayerOrHost) {
            DoKill(true, hitPoint, applyForce);

            if (GameManager.IsBeneath) {
                Beneath.BossKilled(2);
            }

            if (NetworkManager.IsMultiplayerAndHost) {
                NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.OneByteArray(Beneath.BeneathSyncID_EndBossFight3, PTTRNet.MessageTypeBeneathSync), PTTRNet.MessageTypeBeneathSync);
            }

            if (tricksterBossSetup) {
                tricksterBossSetup.End();
            }
        } else {
            Beneath.BossStopMusic = false;
        }
    }

    /// <summary>
    /// Damage is ignored once the death sequence has begun, so hits cannot interrupt the scripted
    /// shrink and explosion.
    /// </summary>
    protected override float SubClassModifyDamage(float damage) {
        if (killing) {
            damage = 0;
        }
        return damage;
    }
}
