/*
 * Drives a ranged minion enemy that either fires a sustained beam from its staff at its target or
 * walks to a nearby giant mage and links a shield beam to it. SubclassUpdate is a per-frame state
 * machine over State: the Normal branch sets chase and avoid flags and periodically calls
 * LookForMageToShield, which feeds StartShielding, while MovingToShield, Shielding and
 * StoppingShielding grow, hold and retract the shield beam using the shared timeShielding timer.
 * DoAttack is a coroutine that charges the staff glow, fires the held weapon repeatedly while
 * steering the beam, then fades out and calls StopAttacking; StartBeamEffect and StopBeamEffect
 * run beside it for visuals and looping sounds. Shield and attack changes are sent to other peers
 * as enemy packets, and SyncMinionShielding, ClientDoAttack and EnemyAttackPlayerSync replay them
 * on the receiving side.
 */
using System.Collections;
using UnityEngine;
using BitConverter = System.BitConverter;

public class EnemyMinion : EnemyBeneathMelee
{
    /// <summary>
    /// Normal covers chasing, keeping distance, attacking and searching for a mage. MovingToShield
    /// walks toward a mage, Shielding holds the beam on it, and StoppingShielding is a one-second
    /// retraction of the beam before the minion returns to Normal.
    /// </summary>
    public enum State
    {
        Normal = 0,
        Shielding = 1,
        StoppingShielding = 2,
        MovingToShield = 3
    }

    private const string SoundShielding = "MinionShielding";
    private const string SoundBeamActivate = "MinionBeamActivate";
    private const string SoundBeamEnd = "MinionBeamEnd";
    private const string SoundShoot = "MinionShoot";
    private const string SoundBeamLoop = "MinionBeamLoop";
    private const string SoundBeamImpactLoop = "MinionBeamHitLoop";

    private const string AnimIdle = "idle";
    private const string AnimShoot = "shoot";
    private const string AnimShootIdle = "shoot_idle";
    private const string AnimShield = "shield";

    [Header("Minion")]
    private const float ShotImpactForce = 5f;
    public Transform testTarget;
    public Transform beamLook;
    public Transform shieldBeam;

    private State currentState = State.Normal;
    public MinionShieldable giantMageShielding;
    private bool isShieldingSomething = false;
    /// <summary>
    /// Reused by three states: it grows the beam in Shielding, shrinks it in StoppingShielding and
    /// counts re-path time in MovingToShield. Each transition between those states resets it to 0.
    /// </summary>
    private float timeShielding = 0f;
    /// <summary>
    /// Seconds left before the Normal branch searches for a mage again; counts down only while not
    /// attacking and not already tied to a mage.
    /// </summary>
    private float timeUntilCheckForGiantMage = 0f;
    /// <summary>
    /// Last measured beam length, kept after the mage is gone so StopShieldOnClient,
    /// StopBeamFromDeath and the StoppingShielding branch can shrink the beam from its final
    /// length.
    /// </summary>
    private float shieldBeamLength = 0;
    /// <summary>
    /// Set by StartShielding; a forced shield skips the 25-unit break-off distance test in the
    /// Shielding branch of SubclassUpdate.
    /// </summary>
    private bool shieldingForced = false;

    public GameObject chargeParticles;
    public Transform shotPoint;
    public Transform shotTarget;
    public GameObject shotPrefab;
    public Material emissiveMaterial;
    public Renderer emissiveRenderer;
    public Light staffLight;
    /// <summary>
    /// Peak intensity of the staff light in DoAttack; each phase multiplies it by a 0..1 glow
    /// factor.
    /// </summary>
    protected float staffLightShootIntensity = 4f;

    public WeaponGun shootyWeapon;

    /// <summary>
    /// Resolved once and shared by every minion, so each SetColor call avoids a lookup by property
    /// name.
    /// </summary>
    private static int shaderEmissionColour = Shader.PropertyToID("_EmissionColor");

    public JALVIRIOSoundSource beamSound;
    private bool playingBeamSound = false;

    protected AnimationState animStateWalk;
    protected AnimationState animStateShootIdle;
    protected AnimationState animStateShoot;
    protected AnimationState animStateShield;
    protected AnimationState animStateSnapLeft;
    protected AnimationState animStateSnapRight;
    protected AnimationState animStateSnapBack;
    protected AnimationState animStateSnapForward;

    protected Material emissiveMaterialInstance;
    public Color staffGlowColour;
    public GameObject beamObject;
    private Transform beamObjectTransform;
    public ParticleSystem[] beamParticles;
    public LineRenderer beamLineRenderer;
    /// <summary>
    /// Starts at 1 so that a first walk frame whose normalized time is below 0.5 already counts as
    /// a step for lastWalkSound.
    /// </summary>
    private float lastNormalizedTime = 1f;
    private const float BeamWidth = 0.5f;
    public GameObject[] staffElements;
    /// <summary>
    /// Direction from shotPoint to the last attack point, written by EnemyAttackPlayer and used to
    /// orient attackHelper.
    /// </summary>
    private Vector3 lastShotDirection;

    private const float StaffGlowMax = 10f;
    private const float MinTimeBetweenShots = 10f;

    /// <summary>
    /// Empty transform created in SubclassEnemyInit and moved before each hit so GetPunched
    /// receives a source position and facing along the shot.
    /// </summary>
    protected Transform attackHelper;

    private JALVIRIOSoundSource shieldingSound;
    private bool playingShieldingSound = false;

    /// <summary>
    /// Remembers whether the minion was already stopped when entangled, so SubclassUnentangle
    /// restarts movement only if entangling stopped it.
    /// </summary>
    private bool wasStoppedBeforeEntangle = false;

    /// <summary>
    /// Block modifier handed to GetPunched by both EnemyAttackPlayer and EnemyAttackPlayerSync, so
    /// local and synced hits are blocked the same way.
    /// </summary>
    private const float AttackBlockModifier = 0.2f;

    private JALVIRIOSoundSource beamAttackVoiceSource;
    private bool beamAttackVoiceSoundPlaying = false;

    protected override void SubclassEnemyInit()
    {
        // Copying the material lets DoAttack change the emission colour of this minion alone
        // without touching others that share the asset.
        emissiveMaterialInstance = new Material(emissiveMaterial);
        var emissionMaterials = emissiveRenderer.sharedMaterials;
        // Slot 2 must exist, so the renderer needs at least three materials; the array is written
        // back because sharedMaterials returns a copy, and editing the copy alone would change
        // nothing.
        emissionMaterials[2] = emissiveMaterialInstance;
        emissiveRenderer.sharedMaterials = emissionMaterials;

        animStateIdle = thisAnimation[AnimIdle];
        animStateWalk = thisAnimation["minion_walk"];
        animStateShoot = thisAnimation[AnimShoot];
        animStateShootIdle = thisAnimation[AnimShootIdle];
        animStateShield = thisAnimation[AnimShield];
        animStateSnapLeft = thisAnimation["minion_SnapLeft"];
        animStateSnapRight = thisAnimation["minion_SnapRight"];
        animStateSnapBack = thisAnimation["minion_SnapBack"];
        animStateSnapForward = thisAnimation["minion_SnapForward"];

        // Looping keeps the aiming pose held for the whole beam phase after DoAttack calls Play on
        // it.
        animStateShootIdle.wrapMode = WrapMode.Loop;

        // The weapon is marked as held by this minion so the shots DoAttack starts are attributed
        // to it.
        if(shootyWeapon)
        {
            shootyWeapon.characterHolding = this;
            shootyWeapon.SetHeld(true);
        }

        attackHelper = new GameObject().transform;

        beamObjectTransform = beamObject.transform;
        // The light starts dark; only DoAttack raises it, and every exit path of DoAttack sets it
        // back to 0.
        staffLight.intensity = 0;

        // A random first delay of 0 to 5 seconds staggers mage searches among minions spawned
        // together; later searches repeat every 10 seconds.
        timeUntilCheckForGiantMage = Random.Range(0f, 5f);

        if(Enemy.SpawnStartTarget != null)
            attackImmediately = Enemy.SpawnStartTarget;

        isHuman = false;
        applyAppearance = false;
        deployed = false;
        onlyStopWhenAttacking = true;
        explodeInsteadOfDeFlesh = true;

        if(Enemy.PortalSpawn)
            forceStartCombat = true;
    }

    protected override void SubclassEnemyCleanup()
    {
        // Only the instance made in SubclassEnemyInit is destroyed, not the shared
        // emissiveMaterial asset.
        if(emissiveMaterialInstance)
            DestroyImmediate(emissiveMaterialInstance);

        if(beamAttackVoiceSoundPlaying)
            StopBeamAttackVoice();

		// Each looping sound is stopped only if its flag says it is playing and the source still
		// exists, and the flag is cleared so a later stop path does not stop it twice.
		if(playingBeamLoopSound && beamLoop != null)
        {
			beamLoop.Stop(true, true);
			playingBeamLoopSound = false;
        }

		if(playingBeamImpactLoop && beamImpactLoop != null)
        {
			beamImpactLoop.Stop(true, true);
			playingBeamImpactLoop = false;
        }
    }

    /// <summary>
    /// Sends an empty payload, which SyncMinionShielding reads as a stop request, then detaches
    /// from the mage and enters StoppingShielding, where SubclassUpdate shrinks the beam over one
    /// second before going back to Normal.
    /// </summary>
    public void StopShielding()
    {
        if(NetworkManager.IsMultiplayerAndHost)
        {
            CharacterManager.SendEnemyPacket(
                true,
                NetworkManager.SendTarget.Others,
                null,
                enemyIndex,
                PTTRNet.RFCEP_RELIABLE_MinionShielding,
                CharacterManager.EmptyByteArray
            );
        }

        currentState = State.StoppingShielding;

        // RemoveMinion is called only when the reference passes both null tests; the state change
        // above happens either way.
        if (giantMageShielding != null && !giantMageShielding.Equals(null))
            giantMageShielding.RemoveMinion(this);

        giantMageShielding = null;

        isShieldingSomething = false;
        thisAnimation.CrossFade(AnimIdle, 1f);
        timeShielding = 0f;

        if(beamAttackVoiceSoundPlaying)
            StopBeamAttackVoice();
    }

    /// <summary>
    /// Same as StopShielding except that it does not call RemoveMinion, so the mage's own minion
    /// list is left for the caller to handle.
    /// </summary>
    public void ForceStopShielding()
    {
        if(NetworkManager.IsMultiplayerAndHost)
        {
            CharacterManager.SendEnemyPacket(
                true,
                NetworkManager.SendTarget.Others,
                null,
                enemyIndex,
                PTTRNet.RFCEP_RELIABLE_MinionShielding,
                CharacterManager.EmptyByteArray
            );
        }

        currentState = State.StoppingShielding;

        giantMageShielding = null;

        isShieldingSomething = false;
        thisAnimation.CrossFade(AnimIdle, 1f);
        timeShielding = 0f;

        if(beamAttackVoiceSoundPlaying)
            StopBeamAttackVoice();
    }

    /// <summary>
    /// Without force the minion only paths toward the mage and SubclassUpdate attaches it once it
    /// is within 20 units. With force it attaches at once, tells other peers, starts the beam and
    /// sound, and is exempt from the distance break-off.
    /// </summary>
    public void StartShielding(MinionShieldable giantMagetoShield, bool force = false)
    {
        giantMageShielding = giantMagetoShield;
        isShieldingSomething = true;

        timeShielding = 0f;

        shieldingForced = force;

        if(!force)
        {
            currentState = State.MovingToShield;

            // The path is refreshed later by the MovingToShield branch, since the mage can move.
            SetDestination(giantMageShielding.GetTargetPosition());
        }
        else
        {
            // The payload is the mage's enemy index, which SyncMinionShielding reads back as a
            // 16-bit id.
            if(NetworkManager.IsMultiplayerAndHost)
            {
                CharacterManager.SendEnemyPacket(
                    true,
                    NetworkManager.SendTarget.Others,
                    null,
                    enemyIndex,
                    PTTRNet.RFCEP_RELIABLE_MinionShielding,
                    BitConverter.GetBytes(giantMageShielding.GetEnemyObject().enemyIndex)
                );
            }

            giantMageShielding.AddMinion(this);
            currentState = State.Shielding;
            canAutoStartMoving = false;
            shieldBeam.gameObject.SetActive(true);
            // The beam starts at zero length; the Shielding branch then grows it to full length
            // over one second.
            shieldBeam.localScale = new Vector3(1, 1, 0);
            // canAutoStartMoving is cleared first so the movement code does not restart walking
            // while shielding.
            StopMoving(true);
            thisAnimation.CrossFade(AnimShield, 1f);

            shieldingSound = JALVIRIOSoundManager.PlayOneShot(
                SoundLibrary.GetSound(SoundShielding), 
                transform.localPosition, 
                transform,
                1f,
                1f, 
                200f, 
                1f, 
                true, 
                JALVIRIOSoundManager.SoundType.Effect, 
                true, 
                false,
                null,
                null,
                true,
                false,
                false,
                null
            );

            playingShieldingSound = true;

            // Voice index 4 selects the shielding variation; DoAttack plays index 3 for the beam
            // attack.
            PlayBeamAttackVoice(4);
        }
    }

    /// <summary>
    /// Starts a non-forced shield only when CharacterManager returns a mage for this position and
    /// faction; otherwise nothing changes and the next search waits another 10 seconds.
    /// </summary>
    public void LookForMageToShield()
    {
        MinionShieldable giantMageToShield = CharacterManager.GetNearbyGiantMageToShield(transform.position, faction);

        if (giantMageToShield != null)
        {
            StartShielding(giantMageToShield);
        }
    }

    /// <summary>
    /// Returns whether the base class should turn the minion toward its target; only the Normal
    /// branch can return true.
    /// </summary>
    protected override bool SubclassUpdate()
    {
        bool needToLookAtTarget = false;

        // Retraction: after one second the minion returns to Normal and resumes movement; before
        // that the beam length scales by 1 - timeShielding.
        if(currentState == State.StoppingShielding)
        {
            timeShielding += Time.deltaTime;

            if(timeShielding >= 1f)
            {
                currentState = State.Normal;
                canAutoStartMoving = true;
                StartMoving();
                shieldBeam.gameObject.SetActive(false);

                if(playingShieldingSound)
                {
                    if(shieldingSound)
                        shieldingSound.Stop(true, true);

                    playingShieldingSound = false;
                }
            }
            else
            {
                // With shieldBeamLength 10 and timeShielding 0.25, the beam depth is 0.75 * 10 =
                // 7.5.
                shieldBeam.localScale = new Vector3(1, 1, (1f - timeShielding) * shieldBeamLength);
            }
        }
        else if(currentState == State.MovingToShield)
        {
            // Gives up walking if the shield is cancelled, the mage is gone, already shielded or
            // dead, or the minion has joined the special friendly faction.
            if(!isShieldingSomething || 
                giantMageShielding == null || 
                giantMageShielding.Equals(null) ||
                giantMageShielding.IsShielded() ||
                giantMageShielding.IsDead() ||
                faction == CharacterManager.SpecialFriendlyFaction)
            {
                StopShielding();
            }
            else if(PrideTor.DistanceXZSqr(transform.position, giantMageShielding.GetTargetPosition()) < 20 * 20)
            {
                // Reached when within 20 units on the XZ plane (squared 400). The break-off test
                // in Shielding uses 25 units, so a minion that just attached is not dropped for
                // small movements of either party.
                giantMageShielding.AddMinion(this);
                currentState = State.Shielding;

                if(NetworkManager.IsMultiplayerAndHost)
                {
                    CharacterManager.SendEnemyPacket(
                        true,
                        NetworkManager.SendTarget.Others,
                        null,
                        enemyIndex,
                        PTTRNet.RFCEP_RELIABLE_MinionShielding,
                        BitConverter.GetBytes(giantMageShielding.GetEnemyObject().enemyIndex)
                    );
                }

                shieldBeam.gameObject.SetActive(true);
                shieldBeam.localScale = new Vector3(1, 1, 0);
                StopMoving(true);
                thisAnimation.CrossFade(AnimShield, 1f);

                shieldingSound = JALVIRIOSoundManager.PlayOneShot(
                    SoundLibrary.GetSound(SoundShielding), 
                    transform.localPosition, 
                    transform,
                    1f,
                    1f, 
                    200f, 
                    1f, 
                    true, 
                    JALVIRIOSoundManager.SoundType.Effect, 
                    true, 
                    false,
                    null,
                    null,
                    true,
                    false,
                    false,
                    null
                );

                playingShieldingSound = true;

                PlayBeamAttackVoice(4);

                // Reset so the Shielding branch grows the beam from zero over its first second.
                timeShielding = 0f;
            }
            else
            {
                // redo the path every second
                timeShielding += Time.deltaTime;

                if(timeShielding > 1f)
                {
                    timeShielding -= Time.deltaTime;

                    SetDestination(giantMageShielding.GetTargetPosition());
                }
            }
        }
        else if(currentState == State.Shielding)
        {
            // Breaks off for the same reasons as MovingToShield except the shielded test, plus
            // distance: 625 is 25 squared on the XZ plane, checked only for unforced shields.
            if(!isShieldingSomething || 
                giantMageShielding == null || 
                giantMageShielding.Equals(null) ||
                giantMageShielding.IsDead() ||
                faction == CharacterManager.SpecialFriendlyFaction ||
                (!shieldingForced && 
                PrideTor.DistanceXZSqr(transform.position, giantMageShielding.GetTargetPosition()) > 625f))
            {
                StopShielding();
            }
            else
            {
                // The beam is aimed at the shield centre, not the mage's target position used for
                // pathing.
                Vector3 shieldPosition = giantMageShielding.ShieldCenter();

                shieldBeam.LookAt(shieldPosition);

                timeShielding += Time.deltaTime;

                // Two units are taken off so the beam stops short of the centre. At 12 units away
                // the length is 10, and at timeShielding 0.5 the beam depth is 0.5 * 10 = 5.
                shieldBeamLength = PrideTor.Distance(shieldPosition, shieldBeam.position) - 2f;

                shieldBeam.localScale = new Vector3(1, 1, Mathf.Clamp01(timeShielding) * shieldBeamLength);
            }
        }
        else
        {
            // Distance bands with hysteresis: with attackRange 15 the minion chases beyond 17,
            // backs away inside 12 and holds position between 12 and 17.
            if(Target != null)
            {
                float distToTargetSqr = PrideTor.Distance(GetTargetPosition(), target.GetTargetPosition());

                if (distToTargetSqr > attackRange + 2)
                {
                    avoidPlayer = false;
                    chasePlayer = true;
                }
                else if(distToTargetSqr < attackRange - 3)
                {
                    avoidPlayer = true;
                    chasePlayer = false;
                }
                else
                {
                    avoidPlayer = false;
                    chasePlayer = false;
                }

                // The minion does not turn toward a target that is in a shop.
                needToLookAtTarget = !Target.IsInShop();

                if(playingBeamLoopSound)
                {
                    Transform camXform = CameraManager.MainCameraTransform();

                    if(camXform)
                    {
                        // The beam loop sound is moved to the point on the first 30 units of the
                        // beam closest to the camera, so it is heard from along the beam instead
                        // of from the staff.
                        beamLoop.transform.position = PrideTor.ClosestPointOnLineSegment(beamObjectTransform.position, beamObjectTransform.position + beamObjectTransform.forward * 30, camXform.position);                        
                    }
                }
            }

            // Mage searches run only while idle in Normal: not attacking, not tied to a mage and
            // not in the special friendly faction.
            if(!isAttacking && giantMageShielding == null && faction != CharacterManager.SpecialFriendlyFaction)
            {
                if(timeUntilCheckForGiantMage <= 0)
                {
                    timeUntilCheckForGiantMage = 10f;

                    LookForMageToShield();
                }

                timeUntilCheckForGiantMage -= Time.deltaTime;
            }
        }

        return needToLookAtTarget;
    }

    /// <summary>
    /// Mirrors the beam growth of the Shielding branch for receivers of SyncMinionShielding, using
    /// the same formula but none of the break-off checks.
    /// </summary>
    public override void DoUpdateMuliplayerClient()
    {
        base.DoUpdateMuliplayerClient();

        if(currentState == State.Shielding && giantMageShielding != null && !giantMageShielding.Equals(null))
        {
            Vector3 shieldPosition = giantMageShielding.ShieldCenter();            

            shieldBeam.LookAt(shieldPosition);

            timeShielding += Time.deltaTime;

            shieldBeamLength = PrideTor.Distance(shieldPosition, shieldBeam.position) - 2f;

            shieldBeam.localScale = new Vector3(1, 1, Mathf.Clamp01(timeShielding) * shieldBeamLength);
        }
    }

    /// <summary>
    /// An empty payload retracts the beam through StopShieldOnClient. Otherwise the first two bytes
    /// are read as the mage's enemy id, the beam and sounds start, and the mage is looked up; if
    /// the lookup fails an error is logged and the beam is shown with no mage to aim at.
    /// </summary>
    public void SyncMinionShielding(byte[] data, int dataLength)
    {
        // no data = stop shielding
        if(dataLength == 0)
        {
            StartCoroutine(StopShieldOnClient());
        }
        else
        {
            short giantMageEnemyId = BitConverter.ToInt16(data, 0);

            currentState = State.Shielding;

            timeShielding = 0f;
            shieldBeam.gameObject.SetActive(true);
            shieldBeam.localScale = new Vector3(1, 1, 0);
            thisAnimation.CrossFade(AnimShield, 1f);

            shieldingSound = JALVIRIOSoundManager.PlayOneShot(
                SoundLibrary.GetSound(SoundShielding), 
                transform.localPosition, 
                transform,
                1f,
                1f, 
                200f, 
                1f, 
                true, 
                JALVIRIOSoundManager.SoundType.Effect, 
                true, 
                false,
                null,
                null,
                true,
                false,
                false,
                null
            );

            playingShieldingSound = true;

            PlayBeamAttackVoice(4);

            timeShielding = 0f;

            Enemy enemyObj;

            if(CharacterManager.GetEnemyByID(giantMageEnemyId, out enemyObj))
            {
                // The cast requires the found enemy to be a MinionShieldable; any other enemy type
                // would throw here.
                giantMageShielding = (MinionShieldable)enemyObj;
            }
            else
            {
                Debug.LogError("Could not find giant mage id for the minion to shield");
            }
        }
    }

/// <summary>
/// Shrinks the beam from shieldBeamLength to zero over one second, then returns to Normal, hides
/// the beam and stops the shielding sound.
/// </summary>
private System.Collections.IEnumerator StopShieldOnClient()
{
    float t = 1f;

    // Death ends the shrink early, but the steps after the loop still run, so the beam is hidden
    // and the sound stopped either way.
    while (!isDead && t > 0f)
    {
        t -= Time.deltaTime;

        if (t < 0f) t = 0f;

        shieldBeam.localScale = new Vector3(1, 1, t * shieldBeamLength);

        yield return null;
    }

    thisAnimation.CrossFade(AnimIdle, 1f);
    currentState = State.Normal;
    shieldBeam.gameObject.SetActive(false);

    if(playingShieldingSound)
    {
        if(shieldingSound)
            shieldingSound.Stop(true, true);

        playingShieldingSound = false;
    }
}

    /// <summary>
    /// Freezes the minion in place: movement stops, any off-mesh link is finished before the path
    /// is cleared, the claimed path is released, and navigation, avoidance and animation are
    /// disabled.
    /// </summary>
    protected override void SubclassEntangle()
    {
        wasStoppedBeforeEntangle = stopped;

        if(!stopped)
            StopMoving(true);

        if(navMeshAgent)
        {
            if (wasOnOffMeshLink)
            {
                // Completing the link before disabling the agent keeps it from resuming halfway
                // across the link when it is enabled again.
                navMeshAgent.CompleteLinkTraversal();
                wasOnOffMeshLink = false;
            }

            if(navSeeker)
                navSeeker.ReleaseClaimedPath();

            navMeshAgent.ClearPath();
            navMeshAgent.enabled = false;
            navAgentActivated = false;
        }

        if(rvoController)
            rvoController.enabled = false;

        thisAnimation.enabled = false;
    }

    /// <summary>
    /// Reverses SubclassEntangle, but restarts movement only if the minion was moving before it was
    /// entangled.
    /// </summary>
    protected override void SubclassUnentangle()
    {
        if (thisAnimation)
            thisAnimation.enabled = true;

        if (!wasStoppedBeforeEntangle)
            StartMoving();

        if(rvoController)
            rvoController.enabled = true;

        if(navMeshAgent)
            navMeshAgent.enabled = true;

        navAgentActivated = true;
    }

    /// <summary>
    /// While moving, the walk clip drives movement speed so the body surges and slows in step with
    /// the gait; when still in Normal it fades back to idle. Attacking skips both, since DoAttack
    /// controls the animation.
    /// </summary>
    protected override void SetMovementAnimation()
    {
        if (isAttacking)
        {
            return;
        }

        if(!stopped && Velocity.sqrMagnitude > 0.01f)
        {
            float normalizedTime = animStateWalk.normalizedTime % 1;

            // A drop from above 0.5 to below it marks a footfall, for example 0.8 then 0.1 or 0.6
            // then 0.4, and the time is stored in lastWalkSound.
            if (normalizedTime < 0.5f && lastNormalizedTime > 0.5f)
                lastWalkSound = Time.time;

            lastNormalizedTime = normalizedTime;

            animStateIdle.enabled = false;
            animStateIdle.weight = 0;
            animStateIdle.speed = 0;

            animStateWalk.enabled = true;
            animStateWalk.weight = 1;
            animStateWalk.normalizedSpeed = 1;

            // The phase is shifted by 0.1 and wrapped. From 0.7 up the speed is 0.05; from 0 to
            // 0.35 it ramps as phase/0.35, for example 0.3 gives 0.857 * speedMod; between 0.35
            // and 0.7 the value goes negative and Mathf.Max raises it to 0.05.
            float newSpeed = (lastNormalizedTime + 0.1f) % 1;

            if (newSpeed > 0.7f)
            {
                newSpeed = 0.05f;
                SetSpeed(newSpeed);
            }
            else
            {
                if (newSpeed > 0.35f)
                {
                    newSpeed = 0.35f - newSpeed;
                }

                newSpeed /= 0.35f;

                newSpeed = Mathf.Max(0.05f, newSpeed);
                SetSpeed(newSpeed * speedMod);
            }
        }
        else if(currentState == State.Normal)
        {
            // Crossfading only when the walk state is still enabled avoids restarting the idle
            // fade on every frame.
            if(animStateWalk.enabled)
            {
                thisAnimation.CrossFade(AnimIdle, 1f);
            }
        }
    }

    /// <summary>
    /// Turns on the XZ plane only, toward the target or, while shielding, toward the mage. When
    /// stopped it rotates the minion itself; when moving it rotates navMeshAgentTransform instead.
    /// </summary>
    public override void RotateWhileStoppedUpdate()
    {
        //handle rotating Enemy while stopped
        if(currentState == State.Shielding || (!stunned && stopped && !IsLunging && hasTarget && !pickingUpWeapon && !mustPickUpStartingWeapon))
        {
            // The zero vector only stands in when there is no target, which is possible only in
            // the Shielding case, where the next step replaces it.
            var targetPos = hasTarget ? target.GetTargetPosition() : Vector3.zero;
            var pos = transform.localPosition;

            if(currentState == State.Shielding)
            {
                targetPos = giantMageShielding.GetTargetPosition();
            }

            dirToTarget.x = targetPos.x - pos.x;
            dirToTarget.y = 0;
            dirToTarget.z = targetPos.z - pos.z;

            //prevent any situations where it cant normalize direction
            if(dirToTarget.x != 0 || dirToTarget.z != 0)
            {
                // Manual normalisation of the flattened direction; the guard above prevents
                // dividing by zero when the minion stands on the target's XZ position.
                var inverse = 1f / Mathf.Sqrt(dirToTarget.x * dirToTarget.x + dirToTarget.z * dirToTarget.z);

                dirToTarget.x *= inverse;
                dirToTarget.z *= inverse;

                var startRot = transform.localRotation;
                var endRot = Quaternion.LookRotation(dirToTarget, PrideTor.Vector3Up);

                if(stopped)
                {
                    // Differences of 1 degree or less are ignored to avoid jitter.
                    if(Quaternion.Angle(startRot, endRot) > 1f)
                    {
                        if(isAttacking)
                        {
                            // While attacking, the step is not scaled by deltaTime; the Slerp then
                            // moves 15 * deltaTime of the way toward it each frame.
                            var rotInterimTarget = Quaternion.RotateTowards(startRot, endRot, navMeshAgent.rotationSpeed * stationaryRotationSpeedMultiplier * 1f);
                            transform.localRotation = Quaternion.Slerp(transform.localRotation, rotInterimTarget, 15f * Time.deltaTime);
                        }
                        else
                        {
                            var nextRot = Quaternion.RotateTowards(startRot, endRot, Time.deltaTime * navMeshAgent.rotationSpeed * stationaryRotationSpeedMultiplier * 1f);
                            transform.localRotation = nextRot;
                        }
                    }
                }
                else
                {
                    // Reached only while shielding and still moving, where the agent transform is
                    // turned rather than the minion.
                    var nextRot = Quaternion.RotateTowards(startRot, endRot, Time.deltaTime * navMeshAgent.rotationSpeed * stationaryRotationSpeedMultiplier * 1f);
                    navMeshAgentTransform.localRotation = nextRot;
                }
            }
        }
    }

    /// <summary>
    /// Ignored when dead, stunned or entangled. On the single player or host side, damage taken
    /// outside combat starts combat; a head hit when not knocked down plays a directional flinch
    /// that EndImpactAnimation fades out.
    /// </summary>
    public override void AnimateImpact(bool impactHead, bool impactBody, float impactAnimationAmount, Vector3 hitFromPoint, float damage = 0f, int impactMeta = 0)
    {
        if(isDead || stunned || isEntangled)
            return;

        if(NetworkManager.IsSinglePlayerOrHost && !inCombat && damage > 0)
        {
            StartCombat(0.3f, true, 15f);
        }

        if (!IsKnockedDown && bodyPartHead)
        {
            impactAnimating = true;

            // The hit point is converted into local space and flattened, so only left, right,
            // forward and back matter for the snap direction.
            var pos = transform.InverseTransformPoint(hitFromPoint - transform.forward * 0.1f);
            pos.y = 0;
            pos.Normalize();

            SetImpactAnimation(pos * impactAnimationAmount, impactHead, impactBody);

            StartCoroutine(EndImpactAnimation());
        }
    }

    /// <summary>
    /// Maps the local hit direction onto four snap poses on layer 2. Each axis is scaled by 2.5 and
    /// clamped to [-1, 1]: x 0.3 gives SnapLeft weight 0.75, and x -0.6 gives -1.5, clamped to -1,
    /// so SnapRight weight 1.
    /// </summary>
    protected override void SetImpactAnimation(Vector3 hitDirectionLocal, bool impactHead, bool impactBody)
    {
        if (isDead || isEntangled)
            return;

        hitDirectionLocal.x = Mathf.Clamp(hitDirectionLocal.x * 2.5f, -1, 1);
        hitDirectionLocal.z = Mathf.Clamp(hitDirectionLocal.z * 2.5f, -1, 1);

        animStateSnapRight.weight = hitDirectionLocal.x < 0 ? -hitDirectionLocal.x : 0;
        animStateSnapLeft.weight = hitDirectionLocal.x > 0 ? hitDirectionLocal.x : 0;
        animStateSnapForward.weight = hitDirectionLocal.z < 0 ? -hitDirectionLocal.z : 0;
        animStateSnapBack.weight = hitDirectionLocal.z > 0 ? hitDirectionLocal.z : 0;

        animStateSnapLeft.layer = 2;
        animStateSnapRight.layer = 2;
        animStateSnapForward.layer = 2;
        animStateSnapBack.layer = 2;
        animStateSnapLeft.blendMode = AnimationBlendMode.Blend;
        animStateSnapRight.blendMode = AnimationBlendMode.Blend;
        animStateSnapForward.blendMode = AnimationBlendMode.Blend;
        animStateSnapBack.blendMode = AnimationBlendMode.Blend;
        animStateSnapLeft.wrapMode = WrapMode.ClampForever;
        animStateSnapRight.wrapMode = WrapMode.ClampForever;
        animStateSnapForward.wrapMode = WrapMode.ClampForever;
        animStateSnapBack.wrapMode = WrapMode.ClampForever;

        // Each pose is parked on its last frame with speed 0, so the weight alone sets how far the
        // minion is snapped.
        animStateSnapLeft.normalizedTime = 1;
        animStateSnapLeft.speed = 0;
        animStateSnapRight.normalizedTime = 1;
        animStateSnapRight.speed = 0;
        animStateSnapBack.normalizedTime = 1;
        animStateSnapBack.speed = 0;
        animStateSnapForward.normalizedTime = 1;
        animStateSnapForward.speed = 0;

        // set animations to be enabled
        animStateSnapRight.enabled = true;
        animStateSnapLeft.enabled = true;
        animStateSnapForward.enabled = true;
        animStateSnapBack.enabled = true;
    }

    protected override void ReduceImpactAnimationLayerWeight(float newWeight)
    {
        // Mathf.Min only lowers weights, so a fade never strengthens a pose that a newer impact
        // set lower.
        animStateSnapLeft.weight = Mathf.Min(animStateSnapLeft.weight, newWeight);
        animStateSnapRight.weight = Mathf.Min(animStateSnapRight.weight, newWeight);
        animStateSnapBack.weight = Mathf.Min(animStateSnapBack.weight, newWeight);
        animStateSnapForward.weight = Mathf.Min(animStateSnapForward.weight, newWeight);
    }

    /// <summary>
    /// Returning false means EndImpactAnimation starts fading one frame after the impact with no
    /// further waiting.
    /// </summary>
    protected override bool IsAnimatorImpactLayerNotReadyToReduce()
    {
        return false;
    }

    /// <summary>
    /// The shared counter lets a newer impact cancel this fade: after each yield, a count higher
    /// than this coroutine's own value ends it early.
    /// </summary>
    protected override System.Collections.IEnumerator EndImpactAnimation()
    {
        impactAnimationCount++;
        int thisImpactCount = impactAnimationCount;

        yield return null;

        while(IsAnimatorImpactLayerNotReadyToReduce())
        {
            yield return null;

            if(thisImpactCount < impactAnimationCount)
                yield break;
        }
        
        // t falls from 1 at 4 * stunnedSpeed per second, so with stunnedSpeed 1 the weights reach
        // zero after about 0.25 seconds.
        float t = 1f;

        while (t >= 0f)
        {
            if (t < 0f) t = 0f;

            ReduceImpactAnimationLayerWeight(t);

            t -= Time.deltaTime * 4 * stunnedSpeed;

            yield return null;

            if(thisImpactCount < impactAnimationCount)
                yield break;
        }

        // A final zero weight is applied because the loop can exit with t just below zero without
        // calling the reduce step for it.
        ReduceImpactAnimationLayerWeight(0);

        impactAnimating = false;

        animStateSnapRight.enabled = false;
        animStateSnapLeft.enabled = false;
        animStateSnapForward.enabled = false;
        animStateSnapBack.enabled = false;
    }

    /// <summary>
    /// Aims at the target's shoot position, or one unit ahead along the beam when there is no
    /// target, then places attackHelper 0.1 units short of that point facing along the shot and
    /// passes it to the main player's GetPunched.
    /// </summary>
    public override bool EnemyAttackPlayer(float attackDamage, float attackRange, bool targetIsPlayer, byte checkMask = 255, WeaponBase forceWeapon = null)
    {
        bool didDamage = false;

        var attackPoint = target != null ? target.GetTargetShootPosition() : shotPoint.position + beamObjectTransform.forward;
        lastShotDirection = (attackPoint - shotPoint.position).normalized;

        attackHelper.position = attackPoint - lastShotDirection * 0.1f;
        attackHelper.rotation = Quaternion.LookRotation(lastShotDirection);

        if(EntityManager.MainPlayer)
            didDamage = EntityManager.MainPlayer.GetPunched(attackHelper, attackDamage, AttackBlockModifier, attackRange, weapon, lastShotDirection, checkMask, ShotImpactForce, this);

        return didDamage;
    }

    /// <summary>
    /// Payload layout: bytes 0-3 damage, 4-7 range, 8-19 the attack point as three floats, byte 20
    /// the check mask, so at least 21 bytes are needed.
    /// </summary>
    public override void EnemyAttackPlayerSync(byte[] data)
    {
        //damage amount
        float attackDamage = BitConverter.ToSingle(data, 0);
        //attack range
        float attackRange = BitConverter.ToSingle(data, 4);
        float atkTargetPosX = BitConverter.ToSingle(data, 8);
        float atkTargetPosY = BitConverter.ToSingle(data, 12);
        float atkTargetPosZ = BitConverter.ToSingle(data, 16);
        byte checkMask = data[20];

        var attackPoint = new Vector3(atkTargetPosX, atkTargetPosY, atkTargetPosZ);
        var startPoint = shotPoint.position;
        var direction = (attackPoint - startPoint).normalized;

        // Same helper placement as EnemyAttackPlayer, but the direction is rebuilt from the
        // received point and the local shotPoint.
        attackHelper.position = attackPoint - direction * 0.1f;
        attackHelper.rotation = Quaternion.LookRotation(direction);

        if(EntityManager.MainPlayer)
            EntityManager.MainPlayer.GetPunched(attackHelper, attackDamage, AttackBlockModifier, attackRange, weapon, direction, checkMask, ShotImpactForce, this);
    }

    /// <summary>
    /// Slot 3 of the attack sound parameters selects the voice variation; the sound follows
    /// headTransform.
    /// </summary>
    private void PlayBeamAttackVoice(int voiceIndex)
    {
        attackSoundTypeParameterValues[3] = voiceIndex;

        beamAttackVoiceSource = JALVIRIOSoundManager.PlayOneShot(
            Enemy.enemyAttackSoundObject,
            Vector3.zero,
            headTransform,
            1.0f, 1.0f,
            200f,
            1f,
            true,
            JALVIRIOSoundManager.SoundType.Effect,
            true,
            true,
            Enemy.AttackSoundTypeParameterNames,
            attackSoundTypeParameterValues,
            true,
            true,
            false,
            null
        );

        beamAttackVoiceSoundPlaying = true;
    }

    private void StopBeamAttackVoice()
    {
        if(beamAttackVoiceSource)
            beamAttackVoiceSource.Stop(true, false);

        beamAttackVoiceSoundPlaying = false;
    }

    /// <summary>
    /// Timeline: 0.8 s charge, 3.4 s beam with shots starting after one second, 0.1 s hold, up to 1
    /// s fade, then 1 s recovery before StopAttacking. Death or entangling cuts phases short, and
    /// the charge-phase check exits without the beam at all.
    /// </summary>
    protected override System.Collections.IEnumerator DoAttack(bool lunge)
    {
        // On the single player or host side, others are told to run the same coroutine through
        // ClientDoAttack.
        if(NetworkManager.IsSinglePlayerOrHost)
        {
            CharacterManager.SendEnemyPacket(
                true,
                NetworkManager.SendTarget.Others,
                null,
                enemyIndex,
                PTTRNet.RFCEP_RELIABLE_SyncDoAttack,
                CharacterManager.EmptyByteArray
            );
        }

        isAttacking = true;
        lastAttackTime = Time.time;

        waitingForAttackDamage = true;
        canRotate = true;
        canAutoStartMoving = false;
        StopMoving(true);

        thisAnimation.CrossFade(AnimShoot, 0.15f);

        chargeParticles.SetActive(true);

        // Restores the weapon's hit force, which StopAttacking sets to 0.
        shootyWeapon.currentHitForce = shootyWeapon.hitForce;

        emissiveMaterialInstance.SetColor(shaderEmissionColour, staffGlowColour * 0);

        PlayBeamAttackVoice(3);

        // charge up the staff glow
        float emissionAmount = 0.8f;
        float t = 0.8f;

        while(t > 0)
        {
            t -= Time.deltaTime;
            emissionAmount -= Time.deltaTime;

            if(emissionAmount < 0)
                emissionAmount = 0;

            if(emissiveMaterialInstance)
            {
                // glow runs from 1 - 0.8 * 1.25 = 0 at the start to 1 when emissionAmount reaches
                // 0, so the staff brightens linearly over the 0.8 second charge.
                float glow = 1f - emissionAmount * 1.25f;

                emissiveMaterialInstance.SetColor(shaderEmissionColour, staffGlowColour * 10f * glow);

                staffLight.intensity = staffLightShootIntensity * glow;
            }

            yield return null;
        }
        
        // Switches to the looping aim pose set up in SubclassEnemyInit.
        thisAnimation.Play(AnimShootIdle);
        
        // If the minion died or was entangled during the charge, the glow, light and particles are
        // reset and the attack ends before the beam starts.
        if(isDead || isEntangled)
        {
            emissiveMaterialInstance.SetColor(shaderEmissionColour, staffGlowColour * 0);
            staffLight.intensity = 0;
            canRotate = true;
            chargeParticles.SetActive(false);

            if(isAttacking)
                StopAttacking();

            yield break;
        }

        JALVIRIOSoundManager.PlayOneShot(SoundBeamActivate, xform.position, JALVIRIOSoundManager.SoundType.Effect);

        // The beam visuals and loop sound run as a separate coroutine so they grow while this one
        // keeps counting.
        StartCoroutine(StartBeamEffect());

        float timeUntilShoot;

        if(target != null && !IsDeadOrWillDie() && !isEntangled)
        {
            // The first shot comes one second into the 3.4 second beam phase.
            timeUntilShoot = 1f;

            //shoot
            t = 3.4f;
            
            while(t > 0)
            {
                t -= Time.deltaTime;
                timeUntilShoot -= Time.deltaTime;
                emissionAmount -= Time.deltaTime;

                if(emissionAmount < 0)
                    emissionAmount = 0;

                if(emissiveMaterialInstance)
                {
                    float glow = 1f - emissionAmount * 1.25f;

                    emissiveMaterialInstance.SetColor(shaderEmissionColour, staffGlowColour * 10f * (glow * glow));

                    staffLight.intensity = staffLightShootIntensity * glow;
                }
                
                if(target != null)
                {
                    Vector3 playerTargetPosition = target.GetTargetShootPosition();

                    // Takes a point along beamLook at the target's distance but at the target's
                    // height, so the beam turns toward the target's height at up to 60 degrees per
                    // second rather than snapping to it.
                    Vector3 pos = beamLook.position + beamLook.forward * PrideTor.Distance(playerTargetPosition, beamObjectTransform.position);

                    pos.y = playerTargetPosition.y;

                    beamObjectTransform.rotation = Quaternion.RotateTowards(beamObjectTransform.rotation, Quaternion.LookRotation(pos - beamLook.position), Time.deltaTime * 60);
                }

                // At most one shot fires per frame; after the first, another is due every 0.1
                // seconds, so about 24 fire over the remaining 2.4 seconds at high frame rates and
                // fewer at low ones.
                if(timeUntilShoot < 0)
                {
                    shootyWeapon.currentHitForce = shootyWeapon.hitForce;

                    // The shot fired on the frame the timer runs out reports its impact to
                    // LastBulletImpact, which stops the impact loop; earlier shots go to
                    // BulletImpact, which starts or moves it.
                    if(t <= 0)
                    {
                        shootyWeapon.nextBulletDoImpactCall = true;
                        shootyWeapon.bulletImpacted = LastBulletImpact;
                    }
                    else
                    {
                        shootyWeapon.nextBulletDoImpactCall = true;
                        shootyWeapon.bulletImpacted = BulletImpact;
                    }

                    shootyWeapon.StartAttacking();
                    timeUntilShoot += 0.1f;
                }

                if(isDead || isEntangled)
                    break;
                
                yield return null;
            }

            // Rotation is locked for the short 0.1 second hold after the last shot.
            canRotate = false;

            t = 0.1f;

            while(t > 0)
            {
                t -= Time.deltaTime;

                if(isDead || isEntangled)
                    break;

                yield return null;
            }
        }

        if(beamAttackVoiceSoundPlaying)
            StopBeamAttackVoice();

        JALVIRIOSoundManager.PlayOneShot(SoundBeamEnd, xform.position, JALVIRIOSoundManager.SoundType.Effect);

        StartCoroutine(StopBeamEffect());

        if(!isDead || isEntangled)
        {
            // With emissionAmount at 0 this starts at 1 and falls at 2 per second, so the glow and
            // light fade out in about 0.5 seconds of the 1 second loop.
            timeUntilShoot = 1f - emissionAmount * 1.25f;

            t = 1f;
            while(t > 0 && !isDead)
            {
                t -= Time.deltaTime;
                timeUntilShoot -= Time.deltaTime * 2f;

                if(timeUntilShoot < 0)
                    timeUntilShoot = 0;

                if(emissiveMaterialInstance)
                {
                    emissiveMaterialInstance.SetColor(shaderEmissionColour, staffGlowColour * 10f * timeUntilShoot);

                    staffLight.intensity = staffLightShootIntensity * timeUntilShoot;
                }

                if(isDead || isEntangled)
                    break;

                yield return null;
            }
        }
        
        // Forced to zero here because the fade loop can end early on death or entangling.
        staffLight.intensity = 0;
        emissiveMaterialInstance.SetColor(shaderEmissionColour, staffGlowColour * 0);

        // recover from attack
        //      crossfade to anim not attacking
        thisAnimation.CrossFade(AnimIdle, 1f);
        // One second of recovery while the idle crossfade plays, before movement is allowed again.
        t = 1f;
        while (t > 0)
        {
            t -= Time.deltaTime;

            yield return null;
        }


        // finished setting up
        // turn back on normal
        canRotate = true;
        chargeParticles.SetActive(false);

        // Checked so a StopAttacking that already ran is not repeated.
        if(isAttacking)
            StopAttacking();
    }

    /// <summary>
    /// Zeroes the weapon's hit force so shots no longer push, then lets the movement code take over
    /// again.
    /// </summary>
    public override void StopAttacking()
    {
        shootyWeapon.currentHitForce = 0f;
        isAttacking = false;
        canAutoStartMoving = true;
        StartMoving();
    }

    /// <summary>
    /// Runs the same attack coroutine locally on receipt of the attack packet; the data is not
    /// read.
    /// </summary>
    public override void ClientDoAttack(byte[] data, int dataLength)
    {
        if(transform != null && !isDead)
            StartCoroutine(DoAttack(true));
    }

    /// <summary>
    /// Looping sound for the attack beam, started by StartBeamEffect and stopped by StopBeamEffect,
    /// SubclassDoKill or SubclassEnemyCleanup.
    /// </summary>
    private JALVIRIOSoundSource beamLoop;
    private bool playingBeamLoopSound = false;

    /// <summary>
    /// Looping sound where the beam hits, started by the first BulletImpact of an attack and
    /// stopped by LastBulletImpact or the same stop paths as beamLoop.
    /// </summary>
    private JALVIRIOSoundSource beamImpactLoop;
    private bool playingBeamImpactLoop = false;

    /// <summary>
    /// The first impact starts the loop at the beam's origin; later impacts move it to where the
    /// bullet landed.
    /// </summary>
    public void BulletImpact(Vector3 position)
    {
        if(beamObjectTransform)
        {
            if(!playingBeamImpactLoop)
            {
                beamImpactLoop = JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound(SoundBeamImpactLoop), beamObjectTransform.position, null, 1f, 1f, 200f, 1f, true, JALVIRIOSoundManager.SoundType.Effect, true, false, null, null, true, true, false, null);
                playingBeamImpactLoop = true;
            }
            else if(beamImpactLoop != null)
            {
                beamImpactLoop.transform.position = position;
            }
        }
    }

    public void LastBulletImpact(Vector3 position)
    {
        if(playingBeamImpactLoop && beamImpactLoop != null)
        {
            beamImpactLoop.Stop(true, true);
            playingBeamImpactLoop = false;
        }
    }

    /// <summary>
    /// Ten seconds between attacks, counted by the base class through timeUntilNextAttack.
    /// </summary>
    protected override void SetTimeUntilNextAttack()
    {
        timeUntilNextAttack = MinTimeBetweenShots;
    }

    public override void BulletHitPlayer(PTTRPlayer player)
    {
        int enemyAttackBlockHeight = 0;
        bool hasLethalForce = false;
        bool blockedByEntangle = false;
        // With these fixed locals every bit is clear, so the mask is 0.
        byte checkMask = (byte)((enemyAttackBlockHeight == 0 ? 0 : 1) | (hasLethalForce ? 2 : 0) | (blockedByEntangle ? 4 : 0));

        // Uses the weapon's damage against enemies with an attack range of 1.
        EnemyAttackPlayer(shootyWeapon.damageAmountForEnemies, 1, true, checkMask);
    }

    /// <summary>
    /// Detaches from the mage, stops voice and loop sounds, turns the staff parts into loose
    /// physics objects, retracts any shield beam and turns off the glow.
    /// </summary>
    protected override void SubclassDoKill()
    {
        if(isShieldingSomething)
            giantMageShielding.RemoveMinion(this);

		if(beamAttackVoiceSoundPlaying && beamAttackVoiceSource != null)
        {
			beamAttackVoiceSoundPlaying = false;
			beamAttackVoiceSource.Stop(true, false);
        }

		if(playingBeamLoopSound && beamLoop != null)
        {
			beamLoop.Stop(true, true);
			playingBeamLoopSound = false;
        }

        if(playingBeamImpactLoop && beamImpactLoop != null)
        {
            beamImpactLoop.Stop(true, true);
            playingBeamImpactLoop = false;
        }

        for(int i = 0; i < staffElements.Length; i++)
        {
            // The staff parts are unparented while keeping their world pose so they fall where
            // they were.
            staffElements[i].transform.SetParent(null, true);

            var impactEffects = staffElements[i].GetComponent<ImpactEffects>();

            if(impactEffects)
                impactEffects.enabled = true;

            // Each part gets a Rigidbody, and a RemovePhysicsAndCollision component is set up to
            // manage that body.
            var rbody = staffElements[i].AddComponent<Rigidbody>();
            var rph = staffElements[i].AddComponent<RemovePhysicsAndCollision>();
            rph.rbody = rbody;
            rph.skipStatic = true;
            rph.resetRigidbody = true;
        }

        StartCoroutine(StopBeamFromDeath());

        emissiveMaterialInstance.SetColor(shaderEmissionColour, staffGlowColour * 0);

        if(staffLight)
            staffLight.intensity = 0;
    }

    /// <summary>
    /// Retracts the shield beam three times faster than a normal stop, in about a third of a
    /// second, but only when the minion was shielding or already retracting.
    /// </summary>
    public IEnumerator StopBeamFromDeath()
    {
        if(currentState == State.Shielding || currentState == State.StoppingShielding)
        {
            float tt = 1f;

            while(tt > 0)
            {
                tt -= Time.deltaTime * 3;

                if(tt < 0)
                    tt = 0;

                shieldBeam.localScale = new Vector3(1, 1, tt * shieldBeamLength);

                yield return null;
            }

            shieldBeam.gameObject.SetActive(false);

            if(playingShieldingSound)
            {
                if(shieldingSound)
                    shieldingSound.Stop(true, true);

                playingShieldingSound = false;
            }
        }
    }

    /// <summary>
    /// Shows the beam, turns on its particles, starts the loop sound at the beam's origin, and
    /// widens the line from 0 to BeamWidth.
    /// </summary>
    public IEnumerator StartBeamEffect()
    {
        beamObject.SetActive(true);

        for(int i = 0; i < beamParticles.Length; i++)
        {
            var emissionModule = beamParticles[i].emission;
            emissionModule.enabled = true;
        }

        if(beamObjectTransform)
        {
            beamLoop = JALVIRIOSoundManager.PlayOneShot(SoundLibrary.GetSound(SoundBeamLoop), beamObjectTransform.position, null, 1f, 1f, 200f, 1f, true, JALVIRIOSoundManager.SoundType.Effect, true, false, null, null, true, true, false, null);
            playingBeamLoopSound = true;
        }

        float t = 0f;

        while(t < 1)
        {
            // At 0.33 per second the beam reaches its full 0.5 width after about three seconds,
            // near the end of the 3.4 second beam phase in DoAttack.
            t += Time.deltaTime * 0.33f;

            if(t > 1)
                t = 1;

            beamLineRenderer.widthMultiplier = t*BeamWidth;

            yield return null;
        }
    }

    /// <summary>
    /// Order matters here: particles stop first, the line narrows to zero over one second, the beam
    /// object is hidden and its loop sound stopped, and one more second passes before the impact
    /// loop is stopped.
    /// </summary>
    public IEnumerator StopBeamEffect()
    {
        for(int i = 0; i < beamParticles.Length; i++)
        {
            var emissionModule = beamParticles[i].emission;
            emissionModule.enabled = false;
        }
        
        float t = 0f;

        while(t < 1)
        {
            t += Time.deltaTime;

            if(t > 1)
                t = 1;

            // Width falls linearly, so halfway through the one second shrink it is 0.25.
            beamLineRenderer.widthMultiplier = (1f - t)*BeamWidth;

            yield return null;
        }

        beamObject.SetActive(false);

		if(playingBeamLoopSound && beamLoop != null)
        {
			beamLoop.Stop(true, true);
			playingBeamLoopSound = false;
        }
        
        // An extra second of waiting before the impact loop is stopped, if it is still playing.
        t = 0f;

        while(t < 1)
        {
            t += Time.deltaTime;

            yield return null;
        }

        if(playingBeamImpactLoop && beamImpactLoop != null)
        {
            beamImpactLoop.Stop(true, true);
            playingBeamImpactLoop = false;
        }
    }
}
