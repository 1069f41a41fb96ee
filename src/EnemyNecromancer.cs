/*
 * Runs a boss enemy that picks one of four attacks: melee strikes, a staff slam, a three-shot
 * ranged volley, or a portal that raises dead enemies nearby. While minions shield it, it takes no
 * damage and no status effects. Each frame SubclassUpdate counts down one cooldown per attack,
 * sets the attack range from whichever attack is ready, and reports whether the target is in
 * reach. DoAttack then uses the same cooldowns and distance to pick the attack and runs it as a
 * coroutine. The host makes every decision and sends packets for shield state, portals, volleys,
 * sounds and melee hits, which the client-side methods replay. The staff gem uses a material copy
 * for this instance, animated by the portal and shoot coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gets its melee weapon, attack loop and network helpers from EnemyBeneathMelee. Minions register
/// as shielders through AddMinion and RemoveMinion, and the shield queries near the end report the
/// resulting state.
/// </summary>
public class EnemyNecromancer : EnemyBeneathMelee, MinionShieldable
{
    private const string SoundRanged = "BossNecromancerRanged";
    private const string SoundMeleePunch = "BossNecromancerMeleePunch";
    private const string SoundMeleeStaff = "BossNecromancerMeleeStaff";
    private const string SoundMeleeKick = "BossNecromancerMeleeKick";
    private const string SoundResurrect = "BossNecromancerResurrect";
    private const string SoundPunchHit = "BossNecromancerPunchHit";
    private const string SoundStaffHit = "BossNecromancerStaffHit";
    private const string SoundKickHit = "BossNecromancerKickHit";
    /// <summary>
    /// Sound index bytes that SyncSound sends and ClientPlaySound matches; a byte with no matching
    /// index plays nothing on the client.
    /// </summary>
    private const byte SoundIndex_SoundMeleePunch = 1;
    private const byte SoundIndex_SoundMeleeStaff = 2;
    private const byte SoundIndex_SoundMeleeKick = 3;
    private const float StaffGlowMin = 0.1f;
    /// <summary>
    /// Peak emission multipliers for the gem colour: 25 at full portal charge and 15 at full shot
    /// charge. The two light intensities below are the matching peaks for the portal light and the
    /// shoot light.
    /// </summary>
    private const float StaffPortalGlowMax = 25f;
    private const float StaffShootGlowMax = 15f;
    private const float StaffPortalLightIntensity = 3f;
    private const float StaffShootLightIntensity = 1.7f;
    private const float MaxMinionRange = 24f;

    protected static readonly int AnimationSpeedZ = Animator.StringToHash("SpeedZ");
    protected static readonly int AnimationStartPortal = Animator.StringToHash("StartPortal");
    protected static readonly int AnimationFirePortal = Animator.StringToHash("FirePortal");
    protected static readonly int AnimationShoot = Animator.StringToHash("Shoot");
    protected static readonly int AnimationMelee1 = Animator.StringToHash("Melee1");
    protected static readonly int AnimationMelee2 = Animator.StringToHash("Melee2");
    protected static readonly int AnimationStaffSlam = Animator.StringToHash("StaffSlam");
    protected static readonly int AnimationInterrupt = Animator.StringToHash("Interrupt");
    /// <summary>
    /// Shader property IDs are looked up once so the per-frame SetColor calls don't hash strings.
    /// </summary>
    private static int shaderEmissionColour = Shader.PropertyToID("_EmissionColor");
    private static int shaderColour = Shader.PropertyToID("_Color");
    /// <summary>
    /// Opaque black is written as the emission colour to switch the gem glow off.
    /// </summary>
    private static Color Black = new Color(0f, 0f, 0f, 1f);

    [Header("NECROMANCER")]
    public Transform staffPoint;
    public Transform staffSlamPoint;
    public Transform shootPointsParent;
    public WeaponGun shootyWeapon;
    public ParticleSystem[] preShootParticles;
    public GameObject[] preShootGameobjects;
    public ParticleSystem[] portalStartParticles;
    public GameObject[] portalStartGameobjects;
    public ParticleSystem[] portalChargeParticles;
    public GameObject[] portalChargeGameobjects;
    public ParticleSystem[] portalShootParticles;
    public Light portalChargeLight;
    public Light shootLight;
    public GameObject bubbleShield;
    public VoxelWeapon[] staffVoxelWeapon;
    public Renderer staffGlowRenderer;

    public Color staffStandardColour;
    public Color staffShootColour;
    /// <summary>
    /// Copy of slot 2 of staffGlowRenderer, made in SubclassEnemyInit, so colour changes reach only
    /// this boss and not other users of the shared material.
    /// </summary>
    Material staffGemMaterial;

    /// <summary>
    /// True on host or single player while CreatePortalRoutine runs; it stops rotation and makes
    /// SubclassUpdate report no attack.
    /// </summary>
    private bool creatingPortal;
    /// <summary>
    /// Set through ClientInterruptPortal; the 2-second charge loop checks it every frame and aborts
    /// the portal when it is true.
    /// </summary>
    private bool interruptPortal;

    /// <summary>
    /// When set, whichever update path runs next (pre-combat, in-combat or client) clears it and
    /// strips head voxel blocks whose damage is below 0.1.
    /// </summary>
    public bool removeArmour;

    //Bubble
    private bool clientIsShielded;
    public InterceptorTargets interceptorTargets;

    public GameObject[] staffObjects;


    public NecromancerBossSetup necromancerBossSetup;

    float timeUntilCanAttack = 1f;
    /// <summary>
    /// The host's list of minions currently shielding; a non-empty list means shielded. The same
    /// minion added twice is held twice.
    /// </summary>
    private List<EnemyMinion> minionsShielding = new List<EnemyMinion>(10);

    /// <summary>
    /// First portal can't happen until 10 seconds of non-attacking time have passed.
    /// </summary>
    private float timeUntilAbleToCreatePortal = 10;
    private float attackRangeRanged = 100;
    private float attackRangeMelee = 4;
    private float attackRangeSlam = 7;
    /// <summary>
    /// Not added to anything in this file; DoAttack only allows a portal when the target is farther
    /// than 6 units.
    /// </summary>
    private float attackRangePortal = 6; // number added on

    private int numPortalsCreated;

    /// <summary>
    /// Cooldown after a volley. A portal pushes it to 14, and it starts at 0, so a volley is
    /// available at once.
    /// </summary>
    private float minTimeBetweenShots = 12f; //12
    private float timeUntilAbleToShoot;

    private float minTimeBetweenSlams = 5;
    private float timeUntilAbleToSlam;

    /// <summary>
    /// Cooldown after a punch or kick; a slam does not reset it.
    /// </summary>
    private float timeBetweenRegularAttacks = 3; //has 3, can attack multiple times before switch, but current animation is continuous, so will look weird if attack before one end
    /// <summary>
    /// Portal cooldown indexed by the portal count after incrementing, capped at the last entry.
    /// First portal gives index 1, so 25 s; second gives 40; third and later give 60. Entry 0 is
    /// never read.
    /// </summary>
    private static float[] MinTimeBetweenPortals = { 5, 25, 40, 60 };


    private float timeUntilAlertEnemies = 2f;
    private float distanceToTarget;

    public VoxelWeapon[] customLeftHandVoxelWeapons;

    /// <summary>
    /// Kind of the previous non-slam melee strike, used to lower the odds of repeating it.
    /// </summary>
    private bool lastWasStaffHit;

    /// <summary>
    /// Copies the gem material, sets the movement and attack flags, binds the gun, and registers in
    /// CharacterManager.giantMages; SubclassEnemyCleanup undoes the registration and destroys the
    /// material copy.
    /// </summary>
    protected override void SubclassEnemyInit()
    {
        base.SubclassEnemyInit();
        maxLODDistanceForAttackSound = 10;

        // Reads slot 2, so staffGlowRenderer needs at least three materials. The array is assigned
        // back because Unity's sharedMaterials getter returns a copy of the array.
        Material[] mats = staffGlowRenderer.sharedMaterials;
        staffGemMaterial = new Material(mats[2]);
        mats[2] = staffGemMaterial;
        staffGlowRenderer.sharedMaterials = mats;

        // These hold only until the first SubclassUpdate, which sets chasing on and avoiding off
        // every frame.
        chasePlayer = false;
        avoidPlayer = true;

        handleAttackTimingBySelf = true;
        
        // Sets the melee cooldown; the other cooldowns keep their field values.
        timeUntilCanAttack = 4;

        forceFootstepSound = true;

        // Marks the gun as held by this boss before any volley calls StartAttacking on it.
        if (shootyWeapon) {
            shootyWeapon.characterHolding = this;
            shootyWeapon.SetHeld(true);
        }

        CharacterManager.giantMages.Add(this);
    }

    protected override void SubclassEnemyLateInit() {
        base.SubclassEnemyLateInit();
    }

    protected override void SubclassEnemyCleanup()
    {
        base.SubclassEnemyCleanup();
        CharacterManager.giantMages.Remove(this);

        // The copy is destroyed here, since nothing else owns it; setting null keeps a second
        // cleanup from touching it.
        if (staffGemMaterial != null) {
            DestroyImmediate(staffGemMaterial);
            staffGemMaterial = null;
        }
    }

    protected override void SubclassAnimatorSetup()
    {
    }


    /// <summary>
    /// Same armour check as in SubclassUpdate and DoUpdateMuliplayerClient, so the armour is
    /// removed whichever update path runs first.
    /// </summary>
    public override void DoUpdatePreCombat(float deltaTime) {
        if (removeArmour) {
            removeArmour = false;
            headTransform.GetComponent<VoxelElement>().RemoveAllBlocksWithDamageBelow(0.1f);
        }
        base.DoUpdatePreCombat(deltaTime);
    }

    /// <summary>
    /// Returns true when the target is within the range of the attack most ready and no portal is
    /// being made; DoAttack then makes the final choice. Alerts enemies within 15 units 2 seconds
    /// after a target is first seen, then every 10 seconds.
    /// </summary>
    protected override bool SubclassUpdate() {
        if (removeArmour) {
            removeArmour = false;
            headTransform.GetComponent<VoxelElement>().RemoveAllBlocksWithDamageBelow(0.1f); //Old save so remove armour is never made false. So put it here instead!
        }
        float deltaTime = Time.deltaTime;
        if (Target != null) {
            timeUntilAlertEnemies -= deltaTime;
            if (timeUntilAlertEnemies < 0) {
                timeUntilAlertEnemies = 10;

                AlertEnemiesInRange(15f);
            }
        }

        // The host drops the bubble once nothing keeps it up or every registered minion is dead or
        // destroyed.
        if (NetworkManager.IsSinglePlayerOrHost) {
            if (bubbleShield.activeSelf) {
                if (!IsShielded() || AreAllMinionsDead()) {
                    ForceStopShield();
                }
            }
        }

        // Moves at 30% speed while anything occupies the interceptor targets.
        if (interceptorTargets.numOccupiers>0) {
            speedMod = 0.3f;
        }
        else {
            speedMod = 1f;
        }


        avoidPlayer = false;
        chasePlayer = true;

        canRotate = !creatingPortal;

        bool attacking = false;
        if (!creatingPortal) {
            string X = "";
            // Cooldowns only run while not attacking, so the time an attack takes doesn't count
            // toward the next one.
            if (!isAttacking) {
                timeUntilCanAttack -= deltaTime;

                if (Target != null) {
                    // When the target is more than 3 units higher, the volley cooldown runs at
                    // double speed; a 12-second cooldown then ends in 6 seconds of such frames.
                    if (Target.GetTargetPosition().y - GetTargetPosition().y > 3) {
                        X += Time.frameCount + ": target inaccessible";
                        timeUntilAbleToShoot -= deltaTime*2; //move faster to get in the right place
                    }
                    else {
                        X += Time.frameCount + ": target accessible";
                        timeUntilAbleToShoot -= deltaTime;
                    }
                }
                else {
                    timeUntilAbleToShoot -= deltaTime;
                }

                timeUntilAbleToSlam -= deltaTime;
                timeUntilAbleToCreatePortal -= deltaTime;
            }


            // The earliest of the four cooldowns, exposed to the base class as
            // timeUntilNextAttack.
            timeUntilNextAttack = Mathf.Min(timeUntilCanAttack, timeUntilAbleToShoot, timeUntilAbleToSlam, timeUntilAbleToCreatePortal);

            if (Target != null) {
                distanceToTarget = PrideTor.Distance(GetTargetPosition(), Target.GetTargetPosition());
                // Once a volley or portal is ready, height difference and facing stop blocking the
                // attack, since neither needs the target in melee reach.
                if (timeUntilAbleToShoot <= 0 || timeUntilAbleToCreatePortal <= 0) {
                    ignoreHeightDifference = true;
                    needsToFaceTargetToAttack = false;
                }
                else {
                    ignoreHeightDifference = false;
                    needsToFaceTargetToAttack = true;
                }

                // The range is 100 if a volley is ready, else 7 if a slam is ready, else 4.
                // Example: volley 3 s away, slam ready, target 6 units away gives range 7, so this
                // frame reports attacking. Portal readiness doesn't change the range.
                attackRange = timeUntilAbleToShoot <= 0 ? attackRangeRanged : (timeUntilAbleToSlam <= 0 ? attackRangeSlam :  attackRangeMelee);
                attacking = distanceToTarget < attackRange;
            }
        }
        return attacking && !creatingPortal;
    }

    public override void DoUpdateMuliplayerClient() {
        if (removeArmour) {
            removeArmour = false;
            headTransform.GetComponent<VoxelElement>().RemoveAllBlocksWithDamageBelow(0.1f);
        }
        base.DoUpdateMuliplayerClient();
    }

    protected override bool SubClassEnemyUpdateWithTarget() {

        return false;
    }


    /// <summary>
    /// Host only. Status effects are blocked at once, while the bubble appears after ShowShield's
    /// 1-second delay. The delay starts on the first minion or whenever the bubble is hidden, so
    /// several ShowShield coroutines can overlap.
    /// </summary>
    public void AddMinion(EnemyMinion minion) {
        if (NetworkManager.IsSinglePlayerOrHost) {
            minionsShielding.Add(minion);
            if (minionsShielding.Count == 1 || !bubbleShield.activeSelf) {
                StartCoroutine(ShowShield());

                canSetOnFire = false;
                canPoison = false;
                canEntangle = false;
                canShock = false;
            }
        }
    }

    /// <summary>
    /// Waits 1 second, then shows the bubble only if still shielded. It tells clients only when the
    /// bubble was hidden, so overlapping runs send one packet.
    /// </summary>
    private IEnumerator ShowShield()
    {
        float timer = 1f;
        while (timer > 0) {
            timer -= Time.deltaTime;
            yield return null;
        }

        if (IsShielded()) {
            // Byte value 1 means shielded; ClientSyncSubState reads bit 0.
            if (!bubbleShield.activeSelf && NetworkManager.IsMultiplayerAndHost) {
                CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemySubStateSync, new byte[1] { 1 });
            }
            bubbleShield.SetActive(true);
        }
    }

    /// <summary>
    /// Removes one entry for the minion. Only when the list empties does it hide the bubble, notify
    /// clients with a zero byte and re-enable status effects.
    /// </summary>
    public void RemoveMinion(EnemyMinion minion) {
        minionsShielding.Remove(minion);
        if (minionsShielding.Count == 0) {
            bubbleShield.SetActive(false);
            if (NetworkManager.IsMultiplayerAndHost) {
                CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemySubStateSync, new byte[1]);
            }
            canSetOnFire = true;
            canPoison = true;
            canEntangle = true;
            canShock = true;
        }
    }

    /// <summary>
    /// Calls ForceStopShielding on only the first entry that exists and isn't destroyed, then
    /// empties the whole list and hides the bubble for everyone.
    /// </summary>
    private void ForceStopShield() {
        for (int i = 0; i < minionsShielding.Count; i++) {
            EnemyMinion minion = minionsShielding[i];
            // The Equals(null) test catches Unity objects that were destroyed but are still
            // referenced.
            if (minion != null && !minion.Equals(null)) {
                minion.ForceStopShielding();
                break;
            }
        }
        minionsShielding.Clear();

        bubbleShield.SetActive(false);
        if (NetworkManager.IsMultiplayerAndHost) {
            CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemySubStateSync, new byte[1]);
        }

    }

    /// <summary>
    /// Returns true for an empty list; destroyed entries count as dead.
    /// </summary>
    private bool AreAllMinionsDead() {
        bool allDead = true;
        for (int i = 0; i < minionsShielding.Count; i++) {
            EnemyMinion minion = minionsShielding[i];
            if (minion != null && !minion.Equals(null) && !minion.IsDead()) {
                allDead = false;
                break;
            }
        }
        return allDead;
    }

    public Vector3 ShieldCenter() {
        Vector3 pos;
        if (bubbleShield) {
            pos = bubbleShield.transform.position;
            // Raises the centre by 1.5 on both paths: from the bubble shield when there is one,
            // otherwise from the boss.
            pos.y += 1.5f;
        }
        else {
            pos = transform.position;
            pos.y += 1.5f;
        }
        return pos;
    }

    public bool IsShielded() {
        return (minionsShielding.Count > 0 || clientIsShielded);
    }

    /// <summary>
    /// Always accepts new shielders.
    /// </summary>
    public bool CanBeShielded() {
        return true;
    }

    /// <summary>
    /// Ignored while a portal is already in progress. Otherwise it pushes the volley cooldown to 14
    /// s, sets the next portal cooldown from MinTimeBetweenPortals, and starts the routine.
    /// </summary>
    [ContextMenu("CreatePortal")]
    public void DoCreatePortal() {
        if (!creatingPortal) {
            timeUntilAbleToShoot = minTimeBetweenShots+2; //14f

            numPortalsCreated++;
            timeUntilAbleToCreatePortal = MinTimeBetweenPortals[Mathf.Min(numPortalsCreated, MinTimeBetweenPortals.Length - 1)];

            StartCoroutine(CreatePortalRoutine());
        }
    }
    
    /// <summary>
    /// Client entry point: runs the routine's visuals without touching cooldowns; the host-only
    /// steps inside are skipped.
    /// </summary>
    public void ClientCreatePortalRoutine() {
        StartCoroutine(CreatePortalRoutine());
    }

    public void ClientInterruptPortal() {
        interruptPortal = true;
    }

    /// <summary>
    /// Phases: 1 s start effects, 2 s charge ramp, fire trigger, 0.2 s throw, enemy raising, and a
    /// 1 s fade. Death or interrupt during the charge ends the routine early with the glow off.
    /// Only an interrupt gives back movement and clears creatingPortal.
    /// </summary>
    protected IEnumerator CreatePortalRoutine() {
        bool singlePlayerOrHost = NetworkManager.IsSinglePlayerOrHost;

        // The host tells clients to play the same routine.
        if (NetworkManager.IsMultiplayerAndHost) {
            CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_NecromancerCreatePortalRoutine, CharacterManager.EmptyByteArray);
        }

        // Only the authoritative side locks movement and marks the portal in progress; clients
        // just show effects.
        if (singlePlayerOrHost) {
            interruptPortal = false;
            creatingPortal = true;
            StopMoving(true);
            canMove = false;
        }

        PlayAttackSound(7);
        SetAnimationTrigger(AnimationStartPortal, true);
        CreatePortalStartEffects();
        CreatePortalChargeEffects();
        JALVIRIOSoundManager.PlayOneShot("BossNecromancerResurrect", transform.position, JALVIRIOSoundManager.SoundType.Effect);

        //New gem colour on staff
        float timer = 1f;
        while (timer > 0) {
            timer -= Time.deltaTime;
            yield return null;
        }

        staffGemMaterial.SetColor(shaderColour, staffStandardColour);
        staffGemMaterial.SetColor(shaderEmissionColour, Black);
        portalChargeLight.intensity = 0f;
        portalChargeLight.enabled = true;

        //New colour is displayed while staff lights up
        timer = 2f;
        while (timer > 0 && !isDead && !interruptPortal) {
            // Squared ramp. Timer 2 gives ratio 0, timer 1 gives 0.25 (emission 6.25, light 0.75),
            // timer 0 gives 1 (emission 25, light 3).
            float ratio = Mathf.Pow(1f - timer * 0.5f, 2f);
            staffGemMaterial.SetColor(shaderEmissionColour, staffStandardColour * (StaffPortalGlowMax * ratio));
            portalChargeLight.intensity = StaffPortalLightIntensity * ratio;

            timer -= Time.deltaTime;
            yield return null;
        }
        // Clients only learn of an interrupt from the packet sent below; the charge effects are
        // stopped on both the death and interrupt paths.
        if (isDead || interruptPortal) {
            if (interruptPortal && NetworkManager.IsMultiplayerAndHost) {
                CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_NecromancerInterruptPortal, CharacterManager.EmptyByteArray);
            }
            //Not Forgotten - could end up in here if interrupted
            CreatePortalShootEffects();
            staffGemMaterial.SetColor(shaderEmissionColour, Black);
            portalChargeLight.intensity = 0f;
            // Undoes the host-side lock and ends any attack that started the portal, so normal
            // attack choice resumes.
            if (interruptPortal) {
                canMove = true;
                StartMoving();
                SetAnimationTrigger(AnimationInterrupt, true);

                interruptPortal = false;
                creatingPortal = false;
                if (isAttacking) {
                    StopAttacking();
                }
            }
            yield break;
        }

        //im here charging up!
        staffGemMaterial.SetColor(shaderEmissionColour, staffStandardColour * (StaffPortalGlowMax));
        CreatePortalShootEffects();

        // Only the authoritative side triggers the throw animation.
        if (singlePlayerOrHost) {
            SetAnimationTrigger(AnimationFirePortal, true);
        }
        //Wait for animation to throw staff
        timer = 0.2f;
        while (timer > 0 && !isDead) {
            timer -= Time.deltaTime;
            yield return null;
        }
        if (isDead) {
            //Not Forgotten - get killed after animation is thrown
            staffGemMaterial.SetColor(shaderEmissionColour, Black);
            portalChargeLight.intensity = 0f;
            yield break;
        }
        // Only host or single player raises enemies and spawns the effect; the boss setup is
        // passed along when one is assigned.
        if (singlePlayerOrHost) {
            if (necromancerBossSetup) {
                CharacterManager.ResurrectEnemies(2.7f, transform.position, 15f, 5, (short)faction, necromancerBossSetup);
            }
            else {
                CharacterManager.ResurrectEnemies(2.7f, transform.position, 15f, 5, (short)faction);
            }
            EntityManager.CreateRessurectEffect(transform.position, Quaternion.identity, true);
        }

        timer = 1f;
        while (timer > 0 && !isDead) {
            // Fade is the timer squared: timer 1 gives full glow, timer 0.5 gives 0.25, timer 0
            // gives nothing.
            float ratio = Mathf.Pow(timer * 1f, 2f);
            staffGemMaterial.SetColor(shaderEmissionColour, staffStandardColour * (StaffPortalGlowMax * ratio));
            portalChargeLight.intensity = StaffPortalLightIntensity * ratio;

            timer -= Time.deltaTime;
            yield return null;
        }
        portalChargeLight.intensity = 0f;
        portalChargeLight.enabled = false;
        staffGemMaterial.SetColor(shaderEmissionColour, Black);
        if (isDead) {
            //Not Forgotten - get killed after his portal
            yield break;
        }

        // Normal end: restores movement and ends the attack that started the portal.
        if (singlePlayerOrHost) {
            canMove = true;
            StartMoving();
            creatingPortal = false;

            if (isAttacking) {
                StopAttacking();
            }
        }
    }

    /// <summary>
    /// First stage: switches the start particles and objects on.
    /// </summary>
    void CreatePortalStartEffects() {
        for (int i = 0; i < portalStartParticles.Length; i++) {
            var emission = portalStartParticles[i].emission;
            emission.enabled = true;
        }
        for (int i = 0; i < portalStartGameobjects.Length; i++) {
            portalStartGameobjects[i].SetActive(true);
        }
    }

    /// <summary>
    /// Second stage: swaps the start effects off and the charge effects on.
    /// </summary>
    void CreatePortalChargeEffects() {
        for (int i = 0; i < portalStartParticles.Length; i++) {
            var emission = portalStartParticles[i].emission;
            emission.enabled = false;
        }
        for (int i = 0; i < portalStartGameobjects.Length; i++) {
            portalStartGameobjects[i].SetActive(false);
        }

        for (int i = 0; i < portalChargeParticles.Length; i++) {
            var emission = portalChargeParticles[i].emission;
            emission.enabled = true;
        }
        for (int i = 0; i < portalChargeGameobjects.Length; i++) {
            portalChargeGameobjects[i].SetActive(true);
        }
    }

    /// <summary>
    /// Last stage: switches the charge effects off; portalShootParticles is not touched here.
    /// </summary>
    void CreatePortalShootEffects() {
        for (int i = 0; i < portalChargeParticles.Length; i++) {
            var emission = portalChargeParticles[i].emission;
            emission.enabled = false;
        }
        for (int i = 0; i < portalChargeGameobjects.Length; i++) {
            portalChargeGameobjects[i].SetActive(false);
        }
    }

    /// <summary>
    /// Bit 0 of the single byte carries the shield state.
    /// </summary>
    public void SyncSubState() {
        if (NetworkManager.IsSinglePlayerOrHost) {
            byte[] data = new byte[1];
            if (IsShielded()) {
                data[0] |= 1;
            }
            CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemySubStateSync, data);
        }
    }

    /// <summary>
    /// Acts only on a change. It mirrors the host: the bubble shows and status effects are blocked
    /// while shielded.
    /// </summary>
    public override void ClientSyncSubState(byte[] data) {
        bool newIsShielded = (data[0] & 1) == 1;

        if (clientIsShielded != newIsShielded) {
            clientIsShielded = newIsShielded;
            bubbleShield.SetActive(newIsShielded);

            canSetOnFire = !newIsShielded;
            canPoison = !newIsShielded;
            canEntangle = !newIsShielded;
            canShock = !newIsShielded;
        }
    }

    /// <summary>
    /// Forces animator speed 1. Below a speed of 0.1 (squared 0.01) it writes 0 without updating
    /// currentAnimationVelocity, so the next movement blends from the last value.
    /// </summary>
    protected override void SetMovementAnimation() {
        if (hasAnimator) {
            if (1f != thisAnimator.speed) {
                thisAnimator.speed = 1f;
            }

            Vector3 velocity = Velocity;
            float sqrMagnitude = velocity.sqrMagnitude;
            if (sqrMagnitude < 0.01f) {
                if (thisAnimator.isInitialized) {
                    animatorVelocity = 0;
                    thisAnimator.SetFloat(Enemy.AnimationVelocity, animatorVelocity);
                    return;
                }
            }
            else {
                // Moves 10×deltaTime of the way toward speed times MaxSpeedRCP each frame.
                currentAnimationVelocity = Mathf.Lerp(currentAnimationVelocity, Mathf.Sqrt(sqrMagnitude) * MaxSpeedRCP, 10f * Time.deltaTime);

                if (thisAnimator.isInitialized) {
                    // Ease-out curve: a blended value of 0.5 gives 1 − 0.25 = 0.75.
                    animatorVelocity = (1 - Mathf.Pow(1-currentAnimationVelocity, 2)); //You should do this because the curve looks better
                    thisAnimator.SetFloat(Enemy.AnimationVelocity, animatorVelocity);
                }
            }
        }
    }

    protected override void SubclassAnimatorBinds() {
    }

    /// <summary>
    /// Called from animation
    /// </summary>
    [Beebyte.Obfuscator.SkipRename]
    public override void DoAttackDamage(float damage) {
        // Any positive value ends the wait in DoAttack's melee branch; the damage itself is
        // computed and dealt there, not here.
        if (damage > 0) {
            waitingForAttackDamage = false;
        }
    }

    /// <summary>
    /// Called from animation
    /// </summary>
    [Beebyte.Obfuscator.SkipRename]
    public override void DoWooshSound(float sound) {
        // On positive values it starts the left-hand weapon's enemy attack, unless knocked down.
        // On the host this needs the boss and that weapon both attacking; on clients it always
        // starts.
        if (isAttacking || NetworkManager.IsMultiplayerAndNotHost) {
            if (!IsKnockedDown && sound > 0) {
                if (leftHandPunchWeapon.isAttacking || NetworkManager.IsMultiplayerAndNotHost) {
                    leftHandPunchWeapon.StartAttackingEnemy();
                }
            }
        }
    }

    public override void SetDestination(Vector3 destination) {
        if (necromancerBossSetup) {
            // Clamps every destination to the boss setup's move range when one is assigned.
            Vector3 bestPoint = necromancerBossSetup.bossMoveRange.GetClosestPointForDestination(destination);
            //if distance to destination > 1.5 then is outside spawn point and needs new destination
            if (PrideTor.DistanceSqr(bestPoint, destination) > 1.5f*1.5f) {
                customTargetPosition = bestPoint; //Helps him not get stuck outside the area
                hasCustomTargetPosition = true;
            }
            else {
                hasCustomTargetPosition = false;
            }
            destination = bestPoint;
        }
        base.SetDestination(destination);
    }

    /// <summary>
    /// Clients play all three melee sounds at the staff point, while the host plays kick and punch
    /// at the boss position.
    /// </summary>
    public override void ClientPlaySound(byte[] data, int dataLength) {
        if (data[0] == SoundIndex_SoundMeleeKick) {
            JALVIRIOSoundManager.PlayOneShot(SoundMeleeKick, staffPoint.position, JALVIRIOSoundManager.SoundType.Effect);
        }
        else if (data[0] == SoundIndex_SoundMeleePunch) {
            JALVIRIOSoundManager.PlayOneShot(SoundMeleePunch, staffPoint.position, JALVIRIOSoundManager.SoundType.Effect);
        }
        else if (data[0] == SoundIndex_SoundMeleeStaff) {
            JALVIRIOSoundManager.PlayOneShot(SoundMeleeStaff, staffPoint.position, JALVIRIOSoundManager.SoundType.Effect);
        }
    }

    /// <summary>
    /// Priority is portal, then volley, then melee. Example: portal and volley ready at distance 10
    /// means a portal (10 &gt; 6). At distance 5 with portal and slam ready, portal and volley fail
    /// (5 ≤ 6, 5 ≤ 7), so a slam runs.
    /// </summary>
    protected override IEnumerator DoAttack(bool lunge) {
        isAttacking = true;
        lastAttackTime = Time.time;
        waitingForAttackDamage = true;


        bool portalingAtTarget = timeUntilAbleToCreatePortal <= 0 && distanceToTarget > attackRangePortal;
        bool slamming = timeUntilAbleToSlam <= 0 && distanceToTarget <= attackRangeSlam;
        bool shootingAtTarget = timeUntilAbleToShoot <= 0 && distanceToTarget > attackRangeSlam;

        // On clients every DoAttack plays the volley.
        if (NetworkManager.IsMultiplayerAndNotHost) {
            portalingAtTarget = false;
            slamming = false;
            shootingAtTarget = true;
        }

        // Every cooldown is raised to at least 1 second so no attack fires again right after this
        // one, whichever branch runs.
        if (timeUntilAbleToCreatePortal < 1) {
            timeUntilAbleToCreatePortal = 1;
        }
        if (timeUntilAbleToSlam < 1) {
            timeUntilAbleToSlam = 1;
        }
        if (timeUntilAbleToShoot < 1) {
            timeUntilAbleToShoot = 1;
        }
        if (timeUntilCanAttack < 1) {
            timeUntilCanAttack = 1;
        }

        // The portal routine, not this coroutine, clears isAttacking when it finishes.
        if (portalingAtTarget) {
            DoCreatePortal();
        }
        else if (shootingAtTarget) {
            // Tells clients to run DoAttack, which on a client always takes this volley branch.
            if (NetworkManager.IsMultiplayerAndHost) {
                CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_SyncDoAttack, CharacterManager.EmptyByteArray);
            }

            timeUntilAbleToShoot = minTimeBetweenShots;

            PlayAttackSound(4);
            thisAnimator.SetTrigger(AnimationShoot);

            JALVIRIOSoundManager.PlayOneShot(SoundRanged, staffPoint.position, JALVIRIOSoundManager.SoundType.Effect);

            staffGemMaterial.SetColor(shaderColour, staffStandardColour);
            staffGemMaterial.SetColor(shaderEmissionColour, Black);
            shootLight.intensity = 0;
            shootLight.enabled = true;
            //New gem colour on staff
            float timer = 0.5f;
            while (timer > 0) {
                timer -= Time.deltaTime;
                yield return null;
            }

            //WOO gonna shoot, initiate pre-effects
            for (int i = 0; i < preShootParticles.Length; i++) {
                var emission = preShootParticles[i].emission;
                emission.enabled = true;
            }
            for (int i = 0; i < preShootGameobjects.Length; i++) {
                preShootGameobjects[i].SetActive(true);
            }

            //Stare at target
            timer = 0.65f;
            while (timer > 0 && !isDead) {
                // Ratio goes from 0 to 1 over 0.65 s. At timer 0.325 it is 0.5, so the colour is
                // halfway and the light is 1.7 × 0.25 = 0.425.
                float ratio = 1 - timer * (1/0.65f);
                Color c = Color.LerpUnclamped(staffStandardColour, staffShootColour, ratio);
                staffGemMaterial.SetColor(shaderColour, c);
                staffGemMaterial.SetColor(shaderEmissionColour, c * (StaffShootGlowMax * ratio));
                shootLight.intensity = StaffShootLightIntensity * Mathf.Pow(ratio, 2);

                timer -= Time.deltaTime;
                yield return null;
            }
            //Light up - while still tracking target
            if (isDead) {
                //Not Forgotten - Something killed him before he could flashor shoot
                staffGemMaterial.SetColor(shaderEmissionColour, Black);
                shootLight.intensity = 0;
                yield break;
            }

            shootLight.intensity = StaffShootLightIntensity;
            staffGemMaterial.SetColor(shaderColour, staffShootColour);
            staffGemMaterial.SetColor(shaderEmissionColour, staffShootColour * StaffShootGlowMax);


            timer = 0.45f;
            while (timer > 0) {

                timer -= Time.deltaTime;
                yield return null;
            }

            if (isDead) {
                //Not Forgotten - interrupted just as he lit up
                staffGemMaterial.SetColor(shaderEmissionColour, Black);
                shootLight.intensity = 0;
                yield break;
            }

            timer = 0.2f;
            while (timer > 0 && !isDead) {
                timer -= Time.deltaTime;
                yield return null;
            }
            if (isDead) {
                //Not Forgotten - interrupted just before shots fired
                staffGemMaterial.SetColor(shaderEmissionColour, Black);
                shootLight.intensity = 0;
                yield break;
            }


            //Shoot ice + lose light
            shootyWeapon.currentHitForce = shootyWeapon.hitForce;
            shootyWeapon.StartAttacking();

            timer = 0.1f;
            while (timer > 0) {
                timer -= Time.deltaTime;
                yield return null;
            }

            // Turns the shoot points 20° about their local z between shots, so the three shots
            // leave at angles 20° apart.
            shootPointsParent.Rotate(0, 0, 20, Space.Self);
            shootyWeapon.StartAttacking();

            timer = 0.1f;
            while (timer > 0) {
                timer -= Time.deltaTime;
                yield return null;
            }

            shootPointsParent.Rotate(0, 0, 20, Space.Self);
            shootyWeapon.StartAttacking();


            //Snap back to original colour after a bit
            float effectT = 1f;
            timer = 0.5f;
            while (timer > 0 && !isDead) {
                Color c = Color.LerpUnclamped(staffStandardColour, staffShootColour, effectT);
                staffGemMaterial.SetColor(shaderColour, c);
                staffGemMaterial.SetColor(shaderEmissionColour, c * (StaffShootGlowMax * effectT));
                shootLight.intensity = StaffShootLightIntensity * Mathf.Pow(effectT, 2);

                timer -= Time.deltaTime;
                effectT -= Time.deltaTime * 2f; //wow hard coded again!  0.25f seconds for spin down
                if (effectT < 0) {
                    effectT = 0;
                }
                yield return null;
            }

            if (isDead) {
                //Not Forgotten - killed as he was moving back to normal //but after he shot, hence this location
                staffGemMaterial.SetColor(shaderEmissionColour, Black);
                shootLight.intensity = 0;
                yield break;
            }
            staffGemMaterial.SetColor(shaderColour, staffStandardColour);
            staffGemMaterial.SetColor(shaderEmissionColour, Black);
            shootLight.intensity = 0;
            shootLight.enabled = false;

            if (isDead) {
                yield break;
            }

            for (int i = 0; i < preShootParticles.Length; i++) {
                var emission = preShootParticles[i].emission;
                emission.enabled = false;
            }
            for (int i = 0; i < preShootGameobjects.Length; i++) {
                preShootGameobjects[i].SetActive(false);
            }


            //Post delay
            timer = 1.5f;
            while (timer > 0) {
                timer -= Time.deltaTime;
                yield return null;
            }

            if (isAttacking) {
                StopAttacking();
            }
        }
        else {
            // Any pick that matches the previous strike gets one re-roll, so a repeat has a 25%
            // chance and a switch 75%.
            bool staffHit = UnityEngine.Random.value > 0.5f;
            float extraRange = 0;
            if (!slamming) {
                if (staffHit && lastWasStaffHit) {
                    staffHit = UnityEngine.Random.value > 0.5f;
                }
                else if (!staffHit && !lastWasStaffHit) {
                    staffHit = UnityEngine.Random.value > 0.5f;
                }
                lastWasStaffHit = staffHit;

                // Only punches and kicks reset the regular cooldown; a slam sets its own 5-second
                // slam cooldown below.
                timeUntilCanAttack = timeBetweenRegularAttacks;
            }
            if (slamming) {
                // The shared left-hand weapon gets the voxel set for this strike; the slam also
                // reaches 2.5 units farther.
                leftHandPunchWeapon.voxelWeapons = staffVoxelWeapon;
                timeUntilAbleToSlam = 5;
                extraRange = 2.5f;
            }
            else if (!staffHit) {
                leftHandPunchWeapon.voxelWeapons = customLeftHandVoxelWeapons;
            }
            else {
                leftHandPunchWeapon.voxelWeapons = rightHandVoxelWeapons;
            }

            leftHandPunchWeapon.isAttacking = true;
            // Damage is read before the wait, so later changes to the weapon don't affect this
            // hit.
            float damage = leftHandPunchWeapon.damageAmountForEnemies;
            damage *= attackDamageMultiplier;

            if (slamming) {
                leftHandPunchWeapon.customHitSound = SoundStaffHit;
                PlayAttackSound(3, true);
                SetAnimationTrigger(AnimationStaffSlam, true);
                JALVIRIOSoundManager.PlayOneShot(SoundMeleeStaff, staffPoint.position, JALVIRIOSoundManager.SoundType.Effect);
                SyncSound(SoundIndex_SoundMeleeStaff);
            } else if (staffHit) {
                leftHandPunchWeapon.customHitSound = SoundKickHit;
                PlayAttackSound(5, true);
                SetAnimationTrigger(AnimationMelee1, true);
                JALVIRIOSoundManager.PlayOneShot(SoundMeleeKick, transform.position, JALVIRIOSoundManager.SoundType.Effect);
                SyncSound(SoundIndex_SoundMeleeKick);
            }
            else {
                leftHandPunchWeapon.customHitSound = SoundPunchHit;
                PlayAttackSound(6, true);
                SetAnimationTrigger(AnimationMelee2, true);
                JALVIRIOSoundManager.PlayOneShot(SoundMeleePunch, transform.position, JALVIRIOSoundManager.SoundType.Effect);
                SyncSound(SoundIndex_SoundMeleePunch);
            }

            // Waits for the animation event, death, a stop or MaxAttackDamageWaitTime.
            // transitionedFromLocomotion makes sure only a return to locomotion counts, not the
            // frames before the attack state began.
            bool transitionedFromLocomotion = false;
            float timer = MaxAttackDamageWaitTime;
            while (isAttacking && !isDead && waitingForAttackDamage && timer > 0) {
                yield return null;
                timer -= Time.deltaTime * 1f;

                if (hasAnimator) { //This is used to make the enemy be hit, instead of just playing attack, but actually never doing damage /then/ never attacking again
                    if (IsInLocomotion()) {
                        if (transitionedFromLocomotion) {
                            StopAttacking();
                            //No need to stop coroutine - we'll be not attacking 
                        }
                    }
                    else {
                        transitionedFromLocomotion = true;
                    }
                }
            }
            // On timeout the attack is stopped, so no damage is dealt below.
            if (timer <= 0 && isAttacking) { 
                StopAttacking();
            }
            waitingForAttackDamage = false; //Only needed if he failed to attack (and hence didn't disable waitingForAttackDamage)
            // Damage lands only if the attack survived the wait, meaning the animation event came
            // before the timeout or a stop.
            if (NetworkManager.IsSinglePlayerOrHost && target != null && !IsDeadOrWillDie() && isAttacking && !IsKnockedDown) { //Warning: if you're not 1m tall, this wont hit
                // Reach is the target's attack distance plus the weapon, enemy and slam extras.
                float attackDistance = target.GetTargetAttackDistance() + (weapon ? weapon.extraWeaponRangeForEnemies : 0) + extraAttackRange + extraRange; //NOT FORGOTTEN: If an enemy isn't properly attacking when you're only small, try upping this number
                byte attackFlags = 255; //1, 2 and 4, hit, ignore invulnerability, ignore block
                EnemyAttackPlayer(damage, attackDistance, target != null && target.IsAPlayer(), 255);

                if (NetworkManager.IsMultiplayer && target != null && target.IsAPlayer()) {
                    //WHOA IF you send an attack blow packet always, enemies will lose health!!!
                    byte[] data = new byte[9];
                    Array.Copy(BitConverter.GetBytes(damage), 0, data, 0, 4);
                    Array.Copy(BitConverter.GetBytes(attackDistance), 0, data, 4, 4);
                    data[8] = attackFlags;
                    CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyAttackPlayer, data);
                }
            }

            // Gives the recovery up to 2 seconds; returning to locomotion ends it early.
            timer = 2; //Stop the timer because if he doesn't right away he's DODGY
            while (isAttacking && !isDead && !IsKnockedDown && timer > 0) {
                yield return null;
                timer -= Time.deltaTime * 1f;

                if (hasAnimator && IsInLocomotion()) {
                    StopAttacking();
                    //No need to stop coroutine - we'll be not attacking
                }
            }
            if (isAttacking && timer <= 0) {
                StopAttacking();
            }
        }
    }

    /// <summary>
    /// Voxel damage is off while shielded.
    /// </summary>
    public override bool CanDamageVoxels() {
        return !IsShielded();
    }

    protected override float SubClassModifyDamage(float damage) {
        // Any incoming damage becomes 0 while shielded, on host or client.
        if (IsShielded()) {
            damage = 0;
        }
        return damage;
    }

    /// <summary>
    /// Bullet hits use flag 0 (no skip, block and invulnerability both honoured) and a distance of
    /// 1, with the gun's damage.
    /// </summary>
    public override void BulletHitPlayer(PTTRPlayer player) {
        bool skipDelay = false;
        bool ignoreBlock = false;
        bool ignoreInvulnerability = false;
        byte flags = (byte)((skipDelay ? 1 : 0) | (ignoreInvulnerability ? 2 : 0) | (ignoreBlock ? 4 : 0));
        EnemyAttackPlayer(shootyWeapon.damageAmountForEnemies, 1, true, flags, shootyWeapon);
    }

    /// <summary>
    /// Switches every glow and light off, destroys the interceptor targets, drops the staff pieces
    /// as loose physics objects, and reports the kill when in the Beneath mode.
    /// </summary>
    protected override void SubclassDoKill() {
        base.SubclassDoKill();

        staffGemMaterial.SetColor(shaderEmissionColour, Black);
        portalChargeLight.intensity = 0;
        shootLight.intensity = 0;

        if (interceptorTargets) {
            Destroy(interceptorTargets);
        }

        // Each piece is detached with its world pose kept. It gets a convex MeshCollider, which
        // Unity needs on a non-kinematic Rigidbody, plus a remover component set up with that
        // body.
        for (int i = 0, l = staffObjects.Length; i < l; i++) {
            staffObjects[i].transform.SetParent(null, true);
            MeshCollider collider = staffObjects[i].AddComponent<MeshCollider>();
            collider.convex = true;
            ImpactEffects impactEffects = staffObjects[i].GetComponent<ImpactEffects>();
            if (impactEffects) {
                impactEffects.enabled = true;
            }
            Rigidbody rigidbody = staffObjects[i].AddComponent<Rigidbody>();
            RemovePhysicsAndCollision remover = staffObjects[i].AddComponent<RemovePhysicsAndCollision>();
            remover.rbody = rigidbody;
            remover.skipStatic = true;
            remover.resetRigidbody = true;
        }

        if (GameManager.IsBeneath) {
            Beneath.BossKilled(0);
        }
    }

    /// <summary>
    /// Reports the boss's own death state to shield users.
    /// </summary>
    public bool IsShieldedDead() {
        return isDead;
    }

    public InterceptorTargets InterceptorTargets() {
        return interceptorTargets;
    }

    public Enemy GetEnemyObject() {
        return this;
    }
}
