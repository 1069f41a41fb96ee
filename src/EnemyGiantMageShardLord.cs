/*
 * Drives a giant mage enemy that fights in melee range, choosing between a staff slam with a timed
 * glow build-up and a random staff or punch melee swing, and can be shielded by a minion.
 * SubclassUpdate counts down the attack and slam timers, measures the target distance and reports
 * whether the target is within melee range; DoAttack reads that stored distance and the slam timer
 * to pick an attack. The shield state lives in minionShielding on the host and in clientIsShielded
 * on clients, kept in step by one-byte sub-state packets. While shielded, damage is zeroed, voxel
 * damage and status effects are disabled, and movement is held within 24 units of the shielding
 * minion. On death the staff pieces are detached and turned into physics debris.
 */
using System;
using System.Collections;
using Beebyte.Obfuscator;
using Rewired;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering.PostProcessing;
using Random = UnityEngine.Random;

public class EnemyGiantMageShardLord : EnemyBeneathMelee, MinionShieldable
{
    [Header("GIANT MAGE SHARD LORD")]

    public Transform staffPoint;
    public Transform staffSlamPoint;
    /// <summary>
    /// Set as held by this character during init; its damageAmountForEnemies is the damage applied
    /// in BulletHitPlayer.
    /// </summary>
    public WeaponGun shootyWeapon;

    public ParticleSystem[] preShootParticles;
    public GameObject[] preShootGameobjects;
    public ParticleSystem[] portalStartParticles;
    public GameObject[] portalStartGameobjects;
    public ParticleSystem[] portalChargeParticles;
    public GameObject[] portalChargeGameobjects;
    public ParticleSystem[] portalShootParticles;

    public Light portalChargeLight;
    public JALVIRIOSoundSource[] portalChargeSounds;
    public Light shootLight;

    public GameObject bubbleShield;

    public Renderer staffGlowRenderer;

    public Color staffStandardColour;
    public Color staffShootColour;
    /// <summary>
    /// A per-instance copy of the staff renderer's second material, so glow changes made during
    /// attacks do not show on every mage that shares the original material.
    /// </summary>
    private Material staffGemMaterial;

    /// <summary>
    /// While true, rotation is disabled, the attack timers stop counting and SubclassUpdate never
    /// reports an attack.
    /// </summary>
    private bool creatingPortal;
    /// <summary>
    /// Set by SubClassModifyDamage when a hit above 0.05 lands while a portal is being created.
    /// </summary>
    private bool interruptPortal;
    /// <summary>
    /// The shield flag that clients receive in ClientSyncSubState; the host works from
    /// minionShielding instead.
    /// </summary>
    public bool clientIsShielded;
    private EnemyMinion minionShielding;
    /// <summary>
    /// When anything occupies these targets, movement speed drops to 30%; destroyed on death.
    /// </summary>
    public InterceptorTargets interceptorTargets;

    public GameObject[] staffObjects;

    /// <summary>
    /// Shader property IDs and a reusable opaque black, cached once for every material colour
    /// change below.
    /// </summary>
    private static int shaderEmissionColour = Shader.PropertyToID("_EmissionColor");
    private static int shaderColour = Shader.PropertyToID("_Color");
    private static Color Black = new Color(0f, 0f, 0f, 1f);

    #region setup

    protected override void SubclassEnemyInit()
    {
        base.SubclassEnemyInit();

        // Replaces slot 1 with a copy, so the renderer must have at least two materials; the copy
        // is released with DestroyImmediate in SubclassEnemyCleanup.
        var materials = staffGlowRenderer.sharedMaterials;
        staffGemMaterial = new Material(materials[1]);
        materials[1] = staffGemMaterial;
        staffGlowRenderer.sharedMaterials = materials;

        handleAttackTimingBySelf = true;
        // Overrides the field's starting value of 1, so the first attack timer starts at 4
        // seconds.
        timeUntilCanAttack = 4.0f + 0.0f;

        forceFootstepSound = true;
        resumeMovingIfFarFromTarget = true;

        if (shootyWeapon)
        {
            shootyWeapon.characterHolding = this;
            shootyWeapon.SetHeld(true);
        }

        // Registered here and removed in SubclassEnemyCleanup, so each init must be paired with a
        // cleanup.
        CharacterManager.giantMages.Add(this);
    }

    protected override void SubclassEnemyCleanup()
    {
        base.SubclassEnemyCleanup();

        CharacterManager.giantMages.Remove(this);

        if (staffGemMaterial != null)
        {
            DestroyImmediate(staffGemMaterial);
            staffGemMaterial = null;
        }
    }

    protected override void SubclassAnimatorSetup()
    {
    }

    #endregion

    #region updates

    protected override bool SubclassUpdate()
    {
        var deltaTime = Time.deltaTime;
        // While there is a target, nearby enemies are alerted every 10 seconds, the first time 2
        // seconds after init because of the field's starting value.
        if (Target != null)
        {
            timeUntilAlertEnemies -= deltaTime;
            if (timeUntilAlertEnemies < 0.0f)
            {
                timeUntilAlertEnemies = 10.0f;
                AlertEnemiesInRange(15.0f);
            }
        }

        if (interceptorTargets.numOccupiers > 0)
        {
            speedMod = 0.3f;
        }
        else
        {
            speedMod = 1.0f;
        }

        // Rotation is frozen for the whole portal creation.
        canRotate = !creatingPortal;

        var willAttack = false;
        if (!creatingPortal)
        {
            if (!isAttacking)
            {
                timeUntilCanAttack -= deltaTime;
                // Between attacks the slam cooldown counts down, so DoAttack can slam once it has
                // reached 0.
                timeUntilAbleToSlam -= deltaTime;
            }

            // Copied every frame, including while attacking, so timeUntilNextAttack always matches
            // the self-managed timer.
            timeUntilNextAttack = timeUntilCanAttack;

            if (Target != null)
            {
                // Stored for DoAttack, which compares it with the 10-unit slam range.
                distanceToTarget = PrideTor.Distance(GetTargetPosition(), target.GetTargetPosition());

                attackRange = AttackRangeMelee;
                willAttack = distanceToTarget < attackRange;
            }
        }

        // True only when the target is closer than 5 units and no portal is being created.
        return willAttack && !creatingPortal;
    }

    protected override bool SubClassEnemyUpdateWithTarget()
    {
        return false;
    }

    #endregion

    #region Damage Response

    public override void AnimateImpact(bool impactHead,  bool impactBody, float impactAnimationAmount, Vector3 hitFromPoint, float damage = 0.0f, int impactMeta = 0)
    {
        // A stunned mage neither starts combat nor plays an impact animation.
        if (stunned) return;

        if (NetworkManager.IsSinglePlayerOrHost)
        {
            if (!inCombat && damage > 0.0f)
            {
                StartCombat(alertRange: 15.0f);
            }
        }

        if (IsKnockedDown == false && hasAnimator && thisAnimator.isInitialized)
        {
            impactAnimating = true;
            // The hit point is pushed 0.4 units along the mage's forward before conversion, then
            // flattened and normalized; with unit scale, a hit from the mage's own position gives
            // a local point of (0, 0, 0.4), which normalizes to (0, 0, 1), a full snap back.
            var localPoint =
                transform.InverseTransformPoint(hitFromPoint + transform.forward * 0.4f);
            localPoint.y = 0.0f;
            localPoint.Normalize();
            SetImpactAnimation(localPoint * impactAnimationAmount, impactHead, impactBody);
            StartCoroutine(EndImpactAnimation());
        }
    }

    protected override void SetImpactAnimation(Vector3 hitDirectionLocal,  bool impactHead, bool impactBody)
    {
        // Left-right is scaled by 4 and clamped, then flipped; back snap is clamped to 0..1, so
        // hits with a negative local z give no back snap. Example: local direction (0.2, 0, 0.98)
        // gives SnapLeftRight -0.8 and SnapBack 0.98.
        hitDirectionLocal.x *= 4.0f;
        hitDirectionLocal.x = -Mathf.Clamp(hitDirectionLocal.x, -1.0f, 1.0f);
        hitDirectionLocal.z = Mathf.Clamp(hitDirectionLocal.z, 0.0f, 1.0f);
        thisAnimator.SetFloat(AnimationImpactHeadLeftRight, hitDirectionLocal.x);
        thisAnimator.SetFloat(AnimationImpactHeadBack, hitDirectionLocal.z);

        SetAnimatorLayerWeight(AnimationLayerImpact, 1.0f);
    }

    protected override bool IsAnimatorImpactLayerNotReadyToReduce()
    {
        return false;
    }

    /// <summary>
    /// Records the shielding minion, shows the bubble after a one-second delay and immediately
    /// disables fire, poison, entangle and shock.
    /// </summary>
    public void AddMinion(EnemyMinion minion)
    {
        minionShielding = minion;

        StartCoroutine(ShowShield());

        canSetOnFire = false;
        canPoison = false;
        canEntangle = false;
        canShock = false;
    }

    /// <summary>
    /// Waits one second before showing the bubble, then checks IsShielded again so a minion removed
    /// during the wait does not leave the bubble visible.
    /// </summary>
    private IEnumerator ShowShield()
    {
        const float delay = 1.0f;
        var t = delay;
        while (t > 0.0f)
        {
            t -= Time.deltaTime;
            yield return null;
        }

        if (IsShielded())
        {
            // The shield-on packet goes out only when the bubble is not already active, so
            // repeated calls do not resend it.
            if (!bubbleShield.activeSelf)
            {
                if (NetworkManager.IsMultiplayerAndHost)
                {
                    CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemySubStateSync, new byte[] { 1 });
                }
            }
            bubbleShield.SetActive(true);
        }
    }

    /// <summary>
    /// Hides the bubble and restores all four status effects; in multiplayer the host sends a
    /// shield-off byte of 0, whether or not the bubble was visible.
    /// </summary>
    public void RemoveMinion(EnemyMinion minion)
    {
        minionShielding = null;

        bubbleShield.SetActive(false);
        if (NetworkManager.IsMultiplayerAndHost)
        {
            CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemySubStateSync, new byte[] { 0 });
        }

        canSetOnFire = true;
        canPoison = true;
        canEntangle = true;
        canShock = true;
    }

    public Vector3 ShieldCenter()
    {
        Vector3 shieldCenter;

        // Without a bubble object, the centre is taken from the mage's own position.
        if (bubbleShield)
        {
            shieldCenter = bubbleShield.transform.position;
            // Raises the centre by 1.5. This is the same offset whether or not
            // a bubble object exists.
            shieldCenter.y += 1.5f;
        }
        else
        {
            shieldCenter = transform.position;
            shieldCenter.y += 1.5f;
        }

        return shieldCenter;
    }

    /// <summary>
    /// Host-side shielding comes from minionShielding and client-side shielding from
    /// clientIsShielded, so either one being set counts.
    /// </summary>
    public bool IsShielded()
    {
        return minionShielding != null || clientIsShielded;
    }

    /// <summary>
    /// Only one minion can shield the mage at a time.
    /// </summary>
    public bool CanBeShielded()
    {
        return minionShielding == null;
    }

    /// <summary>
    /// Packs the shield state into bit 0 of a single byte, the same format ShowShield and
    /// RemoveMinion send and ClientSyncSubState reads.
    /// </summary>
    public void SyncSubState()
    {
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            var data = new byte[1];
            if (IsShielded())
            {
                data[0] |= 0x01;
            }

            CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemySubStateSync, data);
        }
    }

    public override void ClientSyncSubState(byte[] data)
    {
        // Only bit 0 is read, so a packet of {1} means shielded and {0} means unshielded.
        var shielded = (data[0] & 0x01) == 0x01;

        // State changes only when the received flag differs, so duplicate packets leave the bubble
        // and effect flags untouched.
        if (clientIsShielded != shielded)
        {
            clientIsShielded = shielded;
            bubbleShield.SetActive(shielded);

            canSetOnFire = !shielded;
            canPoison = !shielded;
            canEntangle = !shielded;
            canShock = !shielded;
        }
    }

    #endregion

    #region animation

    protected static readonly int AnimationSpeedZ = Animator.StringToHash("SpeedZ");
    protected static readonly int AnimationStartPortal = Animator.StringToHash("StartPortal");
    protected static readonly int AnimationFirePortal = Animator.StringToHash("FirePortal");
    protected static readonly int AnimationShoot = Animator.StringToHash("Shoot");
    protected static readonly int AnimationMelee1 = Animator.StringToHash("Melee1");
    protected static readonly int AnimationMelee2 = Animator.StringToHash("Melee2");
    protected static readonly int AnimationStaffSlam = Animator.StringToHash("StaffSlam");
    protected static readonly int AnimationImpactHeadLeftRight = Animator.StringToHash("SnapLeftRight");
    protected static readonly int AnimationImpactHeadBack = Animator.StringToHash("SnapBack");

    protected override void SetMovementAnimation()
    {
        if (hasAnimator)
        {
            if (thisAnimator.speed != 1f)
            {
                thisAnimator.speed = 1f;
            }
            var velocity = Velocity;
            var sqrMagnitude = velocity.sqrMagnitude;
            // Speeds below 0.1 units per second (squared 0.01) snap the velocity parameter
            // straight to 0.
            if (sqrMagnitude < 0.01f)
            {
                if (thisAnimator.isInitialized)
                {
                    animatorVelocity = 0f;
                    thisAnimator.SetFloat(AnimationVelocity, animatorVelocity);
                }
            }
            else
            {
                // Eases toward the speed multiplied by MaxSpeedRCP at a rate of 10 per second, so
                // sudden speed changes blend over a few frames.
                currentAnimationVelocity = Mathf.Lerp(currentAnimationVelocity, Mathf.Sqrt(sqrMagnitude) * MaxSpeedRCP, 10f * Time.deltaTime);
                if (thisAnimator.isInitialized)
                {
                    // An ease-out curve: a smoothed value of 0.5 gives 1 - 0.5² = 0.75, which
                    // pushes mid speeds toward the full run blend.
                    animatorVelocity = 1f - Mathf.Pow(1f - currentAnimationVelocity, 2);
                    thisAnimator.SetFloat(AnimationVelocity, animatorVelocity);
                }
            }
        }
    }

    protected override void SubclassAnimatorBinds()
    {

    }

    /// <summary>
    /// Called by name with a positive value to clear waitingForAttackDamage, which ends the first
    /// wait loop of a melee attack in DoAttack.
    /// </summary>
    [SkipRename]
    public override void DoAttackDamage(float damage)
    {
        if (damage > 0.0f)
        {
            waitingForAttackDamage = false;
        }
    }

    /// <summary>
    /// Starts the left-hand weapon's attack on the attacking mage when that weapon is already
    /// attacking, or on any non-host client, as long as the value is positive and the mage is not
    /// knocked down.
    /// </summary>
    [SkipRename]
    public override void DoWooshSound(float sound)
    {
        if (isAttacking || NetworkManager.IsMultiplayerAndNotHost)
        {
            if (IsKnockedDown == false && sound > 0.0f)
            {
                if (leftHandPunchWeapon.isAttacking|| NetworkManager.IsMultiplayerAndNotHost)
                {
                    leftHandPunchWeapon.StartAttackingEnemy();
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// While a minion shields the mage, SetDestination ignores targets more than this far from that
    /// minion; a destination 30 units from the minion is dropped and the current one kept.
    /// </summary>
    private const float MaxMinionRange = 24.0f;

    public override void SetDestination(Vector3 destination)
    {
        if (minionShielding != null)
        {
            if (PrideTor.Distance(destination, minionShielding.GetTargetPosition()) > MaxMinionRange)
            {
                return;
            }
        }

        base.SetDestination(destination);
    }

    private const string SoundSlam = "GiantMageSlam";
    private const string SoundMeleePunch = "GiantMageMeleePunch";
    private const string SoundMeleeStaff = "ShardLordGiantMageMeleeStaff";
    private const string SoundGiantMageSwordHit = "ShardLordGiantMageSwordHit";
    private const string SoundGiantMagePunchHit = "ShardLordGiantMagePunchHit";

    /// <summary>
    /// Indexes sent with SyncSound and matched in ClientPlaySound; any other value plays nothing on
    /// clients.
    /// </summary>
    private const byte SoundIndex_SoundSlam = 0;
    private const byte SoundIndex_SoundMeleePunch = 2;
    private const byte SoundIndex_SoundMeleeStaff = 3;

    public override void ClientPlaySound(byte[] data, int dataLength)
    {
        if (data[0] == SoundIndex_SoundSlam)
        {
            JALVIRIOSoundManager.PlayOneShot(SoundSlam, staffPoint.position);
        }
        else if (data[0] == SoundIndex_SoundMeleePunch)
        {
            JALVIRIOSoundManager.PlayOneShot(SoundMeleePunch, staffPoint.position);
        }
        else if (data[0] == SoundIndex_SoundMeleeStaff)
        {
            JALVIRIOSoundManager.PlayOneShot(SoundMeleeStaff, staffPoint.position);
        }
    }

    #region attacks

    /// <summary>
    /// The shoot glow peak and light intensity are the ones used by the slam build-up; the portal
    /// values are not read by the code here.
    /// </summary>
    private const float StaffGlowMin = 0.1f;
    private const float StaffPortalGlowMax = 25.0f;
    private const float StaffShootGlowMax = 15.0f;
    private const float StaffPortalLightIntensity = 3.0f;
    private const float StaffShootLightIntensity = 1.7f;

    private const float AttackRangeMelee = 5.0f;
    private const float AttackRangeSlam = 10.0f;
    private const float MinTimeBetweenSlams = 10.0f;
    private const float TimeBetweenRegularAttacks = 3.0f;
    private float timeUntilAbleToSlam;
    private float distanceToTarget;
    /// <summary>
    /// The slam timer starts at 0, so a slam is possible as soon as the target is within 10 units.
    /// </summary>
    private float timeUntilCanAttack = 1.0f;
    private float timeUntilAlertEnemies = 2.0f;

    /// <summary>
    /// Swapped onto the left-hand weapon for the punch variant of the melee attack; the staff
    /// variant uses rightHandVoxelWeapons.
    /// </summary>
    public VoxelWeapon[] customLeftHandVoxelWeapons;

    /// <summary>
    /// Runs one attack as a coroutine; the slam branch ends with StopAttacking after about 2.3
    /// seconds, and the melee branch ends when the animator returns to locomotion or a timeout
    /// passes.
    /// </summary>
    protected override IEnumerator DoAttack(bool lunge)
    {
        isAttacking = true;
        lastAttackTime = Time.time;

        waitingForAttackDamage = true;

        // A slam needs an expired slam timer and a target within 10 units; otherwise the attack is
        // a melee swing.
        var doSlam = timeUntilAbleToSlam <= 0.0f && distanceToTarget <= AttackRangeSlam;
        // Both timers are raised to at least 1 second before the branch sets its own cooldown, so
        // no attack can follow sooner than that.
        if (timeUntilAbleToSlam < 1.0f)
        {
            timeUntilAbleToSlam = 1.0f;
        }

        if (timeUntilCanAttack < 1.0f)
        {
            timeUntilCanAttack = 1.0f;
        }

        if (doSlam)
        {
            timeUntilAbleToSlam = MinTimeBetweenSlams;

            PlayAttackSound(MonsterAttackType0);
            SetAnimationTrigger(AnimationStaffSlam);
            JALVIRIOSoundManager.PlayOneShot(SoundSlam, staffSlamPoint.position);
            SyncSound(SoundIndex_SoundSlam);
            staffGemMaterial.SetColor(shaderColour, staffStandardColour);
            staffGemMaterial.SetColor(shaderEmissionColour, Black);
            shootLight.intensity = 0.0f;
            shootLight.enabled = true;

            // A 0.2-second wind-up before the pre-shoot effects switch on.
            var t = 0.2f;
            while (t > 0.0f)
            {
                t -= Time.deltaTime;
                yield return null;
            }

            for (var i = 0; i < preShootParticles.Length; i++)
            {
                var emissionModule = preShootParticles[i].emission;
                emissionModule.enabled = true;
            }

            for (var i = 0; i < preShootGameobjects.Length; i++)
            {
                preShootGameobjects[i].SetActive(true);
            }


            // With t running from 0.1 down to 0, percentDone = 1 - t·10 rises from 0 to 1; at t =
            // 0.05 the gem is halfway between the two colours, emission is 7.5 times the colour
            // and the light is at 1.7·0.25 = 0.425.
            t = StaffGlowMin;
            while (t > 0.0f && !isDead)
            {
                var percentDone = 1.0f - t * 10.0f;
                var colour = Color.LerpUnclamped(staffStandardColour, staffShootColour, percentDone);
                staffGemMaterial.SetColor(shaderColour, colour);
                staffGemMaterial.SetColor(shaderEmissionColour, colour * (StaffShootGlowMax * percentDone));
                shootLight.intensity = StaffShootLightIntensity * Mathf.Pow(percentDone, 2.0f);

                t -= Time.deltaTime;
                yield return null;
            }

            // On death the glow and light are cleared before leaving, and each later death check
            // does the same.
            if (isDead)
            {
                staffGemMaterial.SetColor(shaderEmissionColour, Black);
                shootLight.intensity = 0.0f;
                yield break;
            }


            // Holds the full glow for 0.1 seconds, then waits another 0.1 seconds before the slam.
            shootLight.intensity = StaffShootLightIntensity;

            staffGemMaterial.SetColor(shaderColour, staffShootColour);
            staffGemMaterial.SetColor(shaderEmissionColour, staffShootColour * StaffShootGlowMax);
            t = StaffGlowMin;
            while (t > 0.0f)
            {
                t -= Time.deltaTime;
                yield return null;
            }

            if (isDead)
            {
                staffGemMaterial.SetColor(shaderEmissionColour, Black);
                shootLight.intensity = 0.0f;
                yield break;
            }

            t = StaffGlowMin;
            while (t > 0.0f && !isDead)
            {
                t -= Time.deltaTime;
                yield return null;
            }

            if (isDead)
            {
                staffGemMaterial.SetColor(shaderEmissionColour, Black);
                shootLight.intensity = 0.0f;
                yield break;
            }

            EntityManager.CreateGiantMageSlam(staffSlamPoint.position);

            // effectT drops 5 per second, so over the 0.2-second fade the glow goes from full to
            // 0; after 0.1 seconds it is 0.5, giving emission 7.5 times the colour and light
            // 0.425.
            var effectT = 1.0f;
            t = 0.2f;
            while (t > 0.0f && !isDead)
            {
                var colour = Color.LerpUnclamped(staffStandardColour, staffShootColour, effectT);
                staffGemMaterial.SetColor(shaderColour, colour);
                staffGemMaterial.SetColor(shaderEmissionColour, colour * (StaffShootGlowMax * effectT));
                shootLight.intensity = StaffShootLightIntensity * Mathf.Pow(effectT, 2.0f);

                t -= Time.deltaTime;
                effectT -= Time.deltaTime * 5.0f;
                if (effectT < 0.0f)
                {
                    effectT = 0.0f;
                }

                yield return null;
            }

            if (isDead)
            {
                staffGemMaterial.SetColor(shaderEmissionColour, Black);
                shootLight.intensity = 0.0f;
                yield break;
            }

            staffGemMaterial.SetColor(shaderColour, staffStandardColour);
            staffGemMaterial.SetColor(shaderEmissionColour, Black);;
            shootLight.intensity = 0.0f;
            shootLight.enabled = false;

            if (isDead)
            {
                yield break;
            }


            for (var i = 0; i < preShootParticles.Length; i++)
            {
                var emissionModule = preShootParticles[i].emission;
                emissionModule.enabled = false;
            }

            for (var i = 0; i < preShootGameobjects.Length; i++)
            {
                preShootGameobjects[i].SetActive(false);
            }

            // A 1.5-second recovery, after which the attack ends only if it has not already been
            // stopped elsewhere.
            t = 1.5f;
            while (t > 0.0f)
            {
                t -= Time.deltaTime;
                yield return null;
            }

            if (isAttacking)
            {
                StopAttacking();
            }
        }
        else
        {
            // melee
            timeUntilCanAttack = TimeBetweenRegularAttacks;

            // Staff swing and punch are equally likely; each one sets its own voxel weapons, hit
            // sound, animation trigger and synced sound index.
            var useStaffMelee = Random.value > 0.5f;
            if (!useStaffMelee)
            {
                leftHandPunchWeapon.voxelWeapons = customLeftHandVoxelWeapons;
            }
            else
            {
                leftHandPunchWeapon.voxelWeapons = rightHandVoxelWeapons;
            }
            leftHandPunchWeapon.isAttacking = true;

            // The damage amount is fixed here, before the swing plays out.
            var damageAmount = leftHandPunchWeapon.damageAmountForEnemies;
            damageAmount *= attackDamageMultiplier;

            if (useStaffMelee)
            {
                leftHandPunchWeapon.customHitSound = SoundGiantMageSwordHit;
                PlayAttackSound(MonsterAttackType2);
                SetAnimationTrigger(AnimationMelee1);
                JALVIRIOSoundManager.PlayOneShot(SoundMeleeStaff, staffPoint.position);
                SyncSound(SoundIndex_SoundMeleeStaff);
            }
            else
            {
                leftHandPunchWeapon.customHitSound = SoundGiantMagePunchHit;
                PlayAttackSound(MonsterAttackType3);
                SetAnimationTrigger(AnimationMelee2);
                JALVIRIOSoundManager.PlayOneShot(SoundMeleePunch, staffPoint.position);
                SyncSound(SoundIndex_SoundMeleePunch);
            }

            var t = 0.0f;
            var transitionedFromLocomotion = false;


            // Waits until the damage event clears waitingForAttackDamage, the mage dies, the
            // attack stops, or MaxAttackDamageWaitTime runs out.
            var attackEndTime = MaxAttackDamageWaitTime;

            while (isAttacking && isDead == false && waitingForAttackDamage && attackEndTime > 0.0f)
            {
                yield return null;

                attackEndTime -= Time.deltaTime * 1.0f;

                if (hasAnimator)
                {
                    // The attack is stopped on a return to locomotion only after the animator has
                    // been seen outside it, so the first frames before the attack animation starts
                    // do not end the swing.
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
            if (attackEndTime <= 0.0f && isAttacking)
            {
                StopAttacking();
            }

            waitingForAttackDamage = false;

            // In single player or on the host, damage lands only if the mage is still attacking,
            // alive, not knocked down and has a target.
            if (NetworkManager.IsSinglePlayerOrHost)
            {
                if (target != null && IsDeadOrWillDie() == false && isAttacking && IsKnockedDown == false)
                {
                    // Example: a target attack distance of 2, a weapon extra range of 0.5 and
                    // extraAttackRange of 0 give a reach of 2.5.
                    var thisAttackRange = target.GetTargetAttackDistance() + (weapon ? weapon.extraWeaponRangeForEnemies : 0.0f) + extraAttackRange + t;
                    const byte extraBits = 0xFF;
                    EnemyAttackPlayer(damageAmount, thisAttackRange, target != null && target.IsAPlayer(), extraBits);

                    if (NetworkManager.IsMultiplayer)
                    {
                        if (target != null && target.IsAPlayer())
                        {
                            // Packet layout: bytes 0–3 hold the damage float, bytes 4–7 the range
                            // float, and byte 8 the extra bits.
                            var data = new byte[9];
                            Array.Copy(BitConverter.GetBytes(damageAmount), 0, data, 0, 4);
                            Array.Copy(BitConverter.GetBytes(thisAttackRange), 0, data, 4, 4);
                            data[8] = extraBits;

                            CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyAttackPlayer, data);
                        }
                    }
                }
            }

            // A second wait of up to 2 seconds lets the swing animation finish, ending early once
            // the animator is back in locomotion.
            attackEndTime = 2.0f;
            while (isAttacking && isDead == false && IsKnockedDown == false && attackEndTime > 0.0f)
            {
                yield return null;

                attackEndTime -= Time.deltaTime * 1.0f;

                if (hasAnimator)
                {
                    if (IsInLocomotion())
                    {
                        StopAttacking();
                    }
                }
            }

            if (isAttacking && attackEndTime <= 0.0f)
            {
                StopAttacking();
            }
        }
    }

    #endregion

    /// <summary>
    /// A shielded mage cannot break voxels.
    /// </summary>
    public override bool CanDamageVoxels()
    {
        return !IsShielded();
    }

    /// <summary>
    /// The shield zeroes damage before the portal check, so hits on a shielded mage never set
    /// interruptPortal; unshielded hits above 0.05 do.
    /// </summary>
    protected override float SubClassModifyDamage(float damage)
    {
        if (IsShielded())
        {
            damage = 0.0f;
        }

        if (creatingPortal)
        {
            if (damage > 0.05f)
            {
                interruptPortal = true;
            }
        }

        return damage;
    }

    public override void BulletHitPlayer(PTTRPlayer player)
    {
        const int weaponHeldByAggressor = 0;
        const bool critical = false;
        const bool resisted = false;
        // Bit 0 marks a weapon held by the aggressor, bit 1 a critical and bit 2 a resisted hit;
        // with all three constants off, the byte is 0.
        var extraBits = (byte)(((weaponHeldByAggressor == 0) ? 0 : 1) | ((critical) ? 2 : 0) | ((resisted) ? 4 : 0));
        EnemyAttackPlayer(shootyWeapon.damageAmountForEnemies, 1.0f, true, extraBits, shootyWeapon);
    }

    /// <summary>
    /// Clears the glow and both lights, fades the portal charge sounds over 1 second, removes the
    /// interceptor targets and turns each staff object into loose physics debris.
    /// </summary>
    protected override void SubclassDoKill()
    {
        base.SubclassDoKill();

        const float fadeOutTime = 1.0f;
        staffGemMaterial.SetColor(shaderEmissionColour, Black);
        portalChargeLight.intensity = 0.0f;
        shootLight.intensity = 0.0f;

        for (int i = 0; i < portalChargeSounds.Length; i++)
        {
            portalChargeSounds[i].FadeOut(fadeOutTime);
        }

        if (interceptorTargets)
        {
            Destroy(interceptorTargets);
        }

        var numStaffObjs = staffObjects.Length;
        for (int i = 0; i < numStaffObjs; ++i)
        {
            // Detached with its world position kept, so the piece stays where it was when the mage
            // died.
            staffObjects[i].transform.SetParent(null, true);
            var mc = staffObjects[i].AddComponent<MeshCollider>();
            // Unity needs a convex MeshCollider to collide while attached to a non-kinematic
            // Rigidbody.
            mc.convex = true;
            var imf = staffObjects[i].GetComponent<ImpactEffects>();
            if (imf)
            {
                imf.enabled = true;
            }
            var rb = staffObjects[i].AddComponent<Rigidbody>();
            // Hands the new Rigidbody to this component, configured with skipStatic and
            // resetRigidbody.
            var rpac = staffObjects[i].AddComponent<RemovePhysicsAndCollision>();
            rpac.rbody = rb;
            rpac.skipStatic = true;
            rpac.resetRigidbody = true;
        }
    }

    #region shielding
    /// <summary>
    /// These accessors expose the death state, the interceptor targets and the enemy object to code
    /// that works with the MinionShieldable type.
    /// </summary>
    public bool IsShieldedDead()
    {
        return isDead;
    }

    public InterceptorTargets InterceptorTargets()
    {
        return interceptorTargets;
    }

    public Enemy GetEnemyObject()
    {
        return this;
    }
    #endregion
}
