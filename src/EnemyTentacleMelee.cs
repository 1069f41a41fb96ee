/*
 * Runs a burrowing tentacle enemy as a timed state machine. A counter climbs toward a randomly
 * rolled limit, and each time it gets there the state moves on through idle, descend, underground
 * and breach. The visible parts are hidden while it is below ground. Attacks run as coroutines:
 * the host or single player rolls one of three attacks and sends the choice to clients, which
 * replay the same timing, while only the host checks for damage. The partsVisible flag also blocks
 * fire, poison, shock and voxel damage while the tentacle is buried. Sounds play locally and are
 * sent to other peers as byte indices.
 */
using System;
using System.Collections;
using UnityEngine;

public class EnemyTentacleMelee : EnemyBeneathMelee {
    [Header("Tentacle Melee")]
    private const string SoundDescend = "TentacleMeleeDescend";
    private const string SoundBreach = "TentacleMeleeBreach";
    private const string SoundSwipe = "TentacleMeleeSwipe";
    private const string SoundSlam = "TentacleMeleeSlam";
    private const string SoundSpin = "TentacleMeleeSpin";
    private const string SoundImpact = "TentacleMeleeImpactGround";
    /// <summary>
    /// ClientPlaySound maps these same byte values back to the descend and breach sounds, so the
    /// two must stay in step with the values passed to SyncSound.
    /// </summary>
    private const byte SoundIndex_SoundDescend = 0;
    private const byte SoundIndex_SoundBreach = 1;

    /// <summary>
    /// SubclassDoKill disables each entry without a null check, so every slot must hold a renderer.
    /// </summary>
    public Renderer[] disableOnDeath;

    /// <summary>
    /// Trigger hashes are filled by SubclassAnimatorSetup from the animator parameter names and
    /// used by the state changes and the three attacks.
    /// </summary>
    protected int AnimBreach;
    protected int AnimDecend;
    protected int AnimAttack1;
    protected int AnimAttack2;
    protected int AnimAttack3;

    // State
    private State currentState = State.Idle;
    /// <summary>
    /// The normal cycle is Idle → Decend → Underground → Breach → Idle. Attacking is entered by
    /// DoAttack and left through StopAttacking, which sets Idle.
    /// </summary>
    public enum State {
        Idle,
        Underground,
        Breach,
        Decend,
        Attacking,
    }
    /// <summary>
    /// The idle and moving pairs are the bounds for Random.Range rolls of a state's length in
    /// seconds. decentTime and breachTime are the fixed lengths of those two transitions.
    /// </summary>
    private float idleTimeMin = 8, idleTimeMax = 12, movingTimeMin = 5, movingTimeMax = 10, decentTime = 1.5f, breachTime = 2f,
        chasingTime = 8f;

    /// <summary>
    /// currentStateTime counts up each update. When it reaches currentStateTimeLimit it resets to 0
    /// and the state advances. SubclassEnemyInit replaces the starting limit of 1.
    /// </summary>
    private float currentStateTimeLimit = 1f, currentStateTime = 0f;

    private float timeWithNoTarget = 10f;
    private float powerUpT = 0f;
    private float burrowingTime = 4f;
    
    /// <summary>
    /// Only attackRotationSpeed is used here: it is copied to rotationSpeed and to the agent when a
    /// breach ends.
    /// </summary>
    private float movingRotationSpeed = 60f, attackRotationSpeed = 15f;

    /// <summary>
    /// Only indices 0 and 1 are toggled, so the array needs at least two systems.
    /// </summary>
    public ParticleSystem[] tunnelingParticles;
    /// <summary>
    /// Lets emission be switched only when movement crosses the threshold, not on every frame.
    /// </summary>
    private bool tunnelingParticlesActive = false;

    /// <summary>
    /// False while underground. SetVisibility and UnCull read it for rendering, and the fire,
    /// poison, shock and voxel-damage overrides check it.
    /// </summary>
    private bool partsVisible = true;
    
    // Attack stuff
    private bool meleeAttackHitSomething = false;
    /// <summary>
    /// Set by ClientDoAttack. A non-host client uses it in place of its own random roll, so it
    /// plays the attack the host picked.
    /// </summary>
    private float clientRV = 0f;

    
    /// <summary>
    /// Starts in Idle with an 8–12 s limit and with every movement flag off. Navigation starts only
    /// when the tentacle goes underground.
    /// </summary>
    protected override void SubclassEnemyInit() {
        base.SubclassEnemyInit();

        currentStateTimeLimit = UnityEngine.Random.Range(idleTimeMin, idleTimeMax);
        chasePlayer = false;
        canMoveWhileStopped = false;
        canMove = false;
        chasePlayer = false;
    }

    protected override void SubclassAnimatorSetup() {
        AnimBreach = Animator.StringToHash("breach");
        AnimDecend = Animator.StringToHash("decend");
        AnimAttack1 = Animator.StringToHash("attack1");
        AnimAttack2 = Animator.StringToHash("attack2");
        AnimAttack3 = Animator.StringToHash("attack3");
    }

    /// <summary>
    /// Before combat only Idle → Decend → Underground runs. Any other state, including Underground,
    /// just rolls a fresh idle-length limit and stays where it is, so the tentacle stays buried
    /// until SubclassUpdate takes over.
    /// </summary>
    public override void DoUpdatePreCombat(float deltaTime) {
        base.DoUpdatePreCombat(deltaTime);

        currentStateTime += deltaTime;
        if ( currentStateTime >= currentStateTimeLimit ) {
            currentStateTime = 0f;

            if ( currentState == State.Idle ) {
                currentState = State.Decend;
                // Plays the sound locally, and SyncSound sends the index so other peers play it
                // through ClientPlaySound.
                JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundDescend), transform.position);
                SyncSound(SoundIndex_SoundDescend);
                currentStateTimeLimit = decentTime;
                canMove = false;
                chasePlayer = false;
                StopMoving();
                SetAnimationTrigger(AnimDecend);
            } else if ( currentState == State.Decend ) {
                currentState = State.Underground;
                currentStateTimeLimit = UnityEngine.Random.Range(movingTimeMin, movingTimeMax);
                canMove = false;
                chasePlayer = false;
                speedMod = 1f;
                StartMoving();
                SetVisibility(false);
            } else {
                currentStateTimeLimit = UnityEngine.Random.Range(idleTimeMin, idleTimeMax);
            }
        }
    }


    /// <summary>
    /// The combat-time state machine, timed with Time.deltaTime. It returns true only while Idle.
    /// The particle block below runs on every frame, whether or not the state changed.
    /// </summary>
    protected override bool SubclassUpdate() {
        currentStateTime += Time.deltaTime;

        if ( currentStateTime >= currentStateTimeLimit ) {
            currentStateTime = 0f;

            if ( currentState == State.Breach ) {
                currentState = State.Idle;
                currentStateTimeLimit = UnityEngine.Random.Range(idleTimeMin, idleTimeMax);
                canMove = false;
                chasePlayer = false;
                // Sets rotation for the coming idle and attack phase and pushes it to the agent so
                // both agree.
                rotationSpeed = attackRotationSpeed;
                navMeshAgent.rotationSpeed = rotationSpeed;
                StopMoving();
            } else if ( currentState == State.Idle ) {
                currentState = State.Decend;
                JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundDescend), transform.position);
                SyncSound(SoundIndex_SoundDescend);
                currentStateTimeLimit = decentTime;
                canMove = false;
                chasePlayer = false;
                StopMoving();
                SetAnimationTrigger(AnimDecend);
                // Spawns the light dirt effect at once, since the delay is 0, at the current local
                // position.
                StartCoroutine(BoreWormExplodeSimpleEffect(0f, transform.localPosition));
            } else if ( currentState == State.Decend ) {
                currentState = State.Underground;
                currentStateTimeLimit = UnityEngine.Random.Range(movingTimeMin, movingTimeMax);
                canMove = false;
                chasePlayer = false;
                speedMod = 1f;
                StartMoving();
                SetVisibility(false);
            } else if ( currentState == State.Underground ) {
                // In the Beneath, outside the boss intro and fight, Underground never ends. Each
                // expiry only resets the timer, and the limit stays the rolled moving time. For
                // example, with a limit of 7 the state is checked again every 7 s and the tentacle
                // keeps tunnelling.
                if ( GameManager.IsBeneath && !Beneath.InBossFightIntro && !Beneath.InBossFight ) {
                    currentStateTime = 0f;
                } else {
                    // Breaching shows the parts, spawns the full dirt effect, and holds for
                    // breachTime (2 s) before going back to Idle.
                    currentState = State.Breach;
                    JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundBreach), transform.position);
                    SyncSound(SoundIndex_SoundBreach);
                    currentStateTimeLimit = breachTime;
                    canMove = false;
                    chasePlayer = false;
                    StopMoving();
                    SetAnimationTrigger(AnimBreach);
                    SetVisibility(true);
                    StartCoroutine(BoreWormExplodeEffect(0f, transform.localPosition));
                }
            }
        }

        // Tunnel particles follow speed only while hidden. Once the parts are visible, any active
        // emission is switched off.
        if ( !partsVisible ) {
            // Compares squared speed against 0.15, so the threshold is in squared units.
            if ( Velocity.sqrMagnitude >= 0.15f && !tunnelingParticlesActive ) {
                tunnelingParticlesActive = true;
                for ( int i = 0; i < 2; i++ ) {
                    ParticleSystem.EmissionModule em =
                        tunnelingParticles[i].emission;
                    em.enabled = true;
                }
            } else if ( Velocity.sqrMagnitude < 0.15f && tunnelingParticlesActive ) {
                tunnelingParticlesActive = false;
                for ( int i = 0; i < 2; i++ ) {
                    ParticleSystem.EmissionModule em =
                        tunnelingParticles[i].emission;
                    em.enabled = false;
                }
            }
        } else if ( tunnelingParticlesActive ) {
            tunnelingParticlesActive = false;
            for ( int i = 0; i < 2; i++ ) {
                ParticleSystem.EmissionModule em =
                    tunnelingParticles[i].emission;
                em.enabled = false;
            }
        }


        return currentState == State.Idle;
    }

    protected override bool SubClassEnemyUpdateWithTarget() {
        return false;
    }

    protected override void SetMovementAnimation() {

    }

    protected override void SubclassAnimatorBinds() {
        
    }

    protected override float SubClassModifyDamage(float damage) {
        return damage;
    }

    /// <summary>
    /// A hit while Idle sets the timer to its limit, so the next SubclassUpdate ends Idle and
    /// starts descending. For example, with a limit of 10 and a time of 3, the time becomes 10 and
    /// the next frame goes to Decend. The damage itself passes through unchanged.
    /// </summary>
    protected override float SubclassDamageResponse(float amount, Vector3 hitPoint, Vector3 hitDirectionLocal, Vector3 force) {
        if ( currentState == State.Idle ) {
            currentStateTime = currentStateTimeLimit;
        }
        return amount;
    }

    /// <summary>
    /// Flags the attack, stops movement and waits for the whole attack coroutine. StopAttacking is
    /// skipped if the tentacle died meanwhile, and is called only if isAttacking is still set,
    /// because it may already have run.
    /// </summary>
    protected override IEnumerator DoAttack(bool lunge) {
                
        isAttacking = true;
        lastAttackTime = Time.time;
        currentState = State.Attacking;
        waitingForAttackDamage = true;
        
        leftHandPunchWeapon.isAttacking = true;
        
        StopMoving();
        canMoveWhileStopped = false;
        
        // Yielding the nested coroutine pauses here until the attack's last wait is over.
        yield return StartCoroutine(DoAttackWooshAndDamage(lunge));

        canMoveWhileStopped = true;
        
        if ( isDead ) {
            yield break;
        }

        if ( isAttacking ) {
            StopAttacking();
        }

    }

    /// <summary>
    /// The slam clears this flag before its hit check. It is used only to decide whether to play
    /// the ground-impact sound.
    /// </summary>
    public override void ArmsWeaponHitAVoxelElement() {
        meleeAttackHitSomething = true;
    }
    
    /// <summary>
    /// Client side of the host's hit packet, which has nine bytes. A float at offset 0 is the
    /// damage, the float at offset 4 is passed as the impact force, and byte 8 holds the direction
    /// flags. If GetPunched returns false, the impact sound plays one unit in front of the
    /// tentacle.
    /// </summary>
    public override void EnemyAttackPlayerSync(byte[] data) {

        float amount = BitConverter.ToSingle(data, 0);
        float impactForce = BitConverter.ToSingle(data, 4);
        byte dirFlags = data[8];
        
        if (EntityManager.MainPlayer && transform != null) {
            if ( !EntityManager.MainPlayer.GetPunched(transform, amount, 1f, impactForce, weapon != null ? weapon : leftHandPunchWeapon, PrideTor.Vector3Zero, dirFlags, baseImpactForce, 
                    this) ) {
                JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundImpact), transform.position + transform.forward);
            }
        }
    }

    /// <summary>
    /// Indices other than the two sound constants are ignored.
    /// </summary>
    public override void ClientPlaySound(byte[] data, int dataLength) {
        if ( data[0] == SoundIndex_SoundDescend ) {
            JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundDescend), transform.position);
        } else if ( data[0] == SoundIndex_SoundBreach ) {
            JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundBreach), transform.position);
        }
    }

    /// <summary>
    /// Ignored when the tentacle is dead, its transform is gone, or the packet is empty.
    /// </summary>
    public override void ClientDoAttack(byte[] data, int dataLength) {
        if ( transform != null && !isDead && dataLength > 0 ) {
            // Byte values follow the host's choice of array: 2 selects swipe (0.3 < 0.33), 1
            // selects slam (0.6), and anything else selects spin (1.0). These values only work if
            // the slam threshold 0.67 lies above 0.6 and at or below 1.
            if ( data[0] == 2 ) {
                clientRV = 0.3f;
            } else if ( data[0] == 1 ) {
                clientRV = 0.6f;
            } else {
                clientRV = 1f;
            }

            StartCoroutine(DoAttack(false));
        }
    }

    /// <summary>
    /// t adds up frame time. Each while loop waits until t passes the next mark, so every mark is
    /// measured from the trigger. A long frame can overshoot a mark but never skips its action. The
    /// swipe lasts 2.5 s, the slam 2.9 s and the spin 3 s.
    /// </summary>
    protected override IEnumerator DoAttackWooshAndDamage(bool lunge) {

        float t = 0f;
        
        // Host and single player roll here; rv below 0.33 gives a swipe, below 0.67 a
        // slam, otherwise a spin.
        float rv = UnityEngine.Random.value;
        // The host sends only a single choice byte. Clients with the host's byte get the same
        // branch because their clientRV values fall inside the host's ranges.
        if ( NetworkManager.IsMultiplayerAndHost ) {
            CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others,
                null, enemyIndex, PTTRNet.RFCEP_RELIABLE_SyncDoAttack,
                       rv < 0.33f ? CharacterManager.ByteArray2 : 
                           rv < 0.67f ? CharacterManager.ByteArray1 : CharacterManager.ByteArray0);
        } else if ( NetworkManager.IsMultiplayerAndNotHost ) {
            rv = clientRV;
        }
        
        // Swipe: a woosh at 0.73 s, one hit check at 0.9 s on the host or single player only, and
        // the weapon stops at 1.5 s.
        if ( rv < 0.33f ) {
            SetAnimationTrigger(AnimAttack1, false);
            JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundSwipe), transform.position);
            while ( t < 0.73f ) {
                t += Time.deltaTime;
                yield return null;
            }

            DoWooshSound(1f);
            
            while ( t < 0.9f ) {
                t += Time.deltaTime;
                yield return null;
            }

            if ( NetworkManager.IsSinglePlayerOrHost ) {
                CheckPlayerHit();
            }

            while ( t < 1.5f ) {
                t += Time.deltaTime;
                yield return null;
            }

            leftHandPunchWeapon.StopAttacking();

            while ( t < 2.5f ) {
                t += Time.deltaTime;
                yield return null;
            }
        } else if ( rv < 0.67f ) {
            SetAnimationTrigger(AnimAttack2, false);
            // Cleared before the slam lands, so only voxel hits from this attack can suppress the
            // impact sound.
            meleeAttackHitSomething = false;
            JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundSlam), transform.position);
            while ( t < 0.9f ) {
                t += Time.deltaTime;
                yield return null;
            }

            DoWooshSound(1f);

            // Unlike the swipe, CheckPlayerHit is called on every peer here. The miss sound plays
            // only on the host or single player, and only when neither voxels nor the player were
            // hit.
            bool hit = CheckPlayerHit();
            
            if ( NetworkManager.IsSinglePlayerOrHost && !meleeAttackHitSomething && !hit ) {
                JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundImpact), transform.position + transform.forward);
            }

            // With the wait to 1.5 right after, these two loops act as a single wait until 1.5 s.
            while ( t < 1.05f ) {
                t += Time.deltaTime;
                yield return null;
            }
            
            while ( t < 1.5f ) {
                t += Time.deltaTime;
                yield return null;
            }

            leftHandPunchWeapon.StopAttacking();
            
            while ( t < 2.9f ) {
                t += Time.deltaTime;
                yield return null;
            }
        } else {
            SetAnimationTrigger(AnimAttack3, false);
            JALVIRIOSoundManager.PlayOneShotSimple(SoundLibrary.GetSound(SoundSpin), transform.position);
            while ( t < 1f ) {
                t += Time.deltaTime;
                yield return null;
            }

            DoWooshSound(1f);

            while ( t < 1.25f ) {
                t += Time.deltaTime;
                yield return null;
            }

            // The spin deals 0.3 of weapon damage at three moments: at 1.25s, at
            // 1.5s and at 1.75s.
            CheckPlayerHit2(0.3f, false);

            while ( t < 1.5f ) {
                t += Time.deltaTime;
                yield return null;
            }

            // Second spin tick. Each tick goes through CheckPlayerHit2, so it needs the attack to
            // still be active.
            CheckPlayerHit2(0.3f, false);

            while ( t < 1.75f ) {
                t += Time.deltaTime;
                yield return null;
            }

            CheckPlayerHit2(0.3f, false);

            while ( t < 2f ) {
                t += Time.deltaTime;
                yield return null;
            }

            leftHandPunchWeapon.StopAttacking();

            while ( t < 3f ) {
                t += Time.deltaTime;
                yield return null;
            }
        }
    }

    /// <summary>
    /// Returns to Idle without resetting currentStateTime or its limit. The timer kept running
    /// during Attacking, so the next Idle ends on whatever limit is already set.
    /// </summary>
    public override void StopAttacking() {
        isAttacking = false;

        if ( leftHandPunchWeapon.isAttacking) {
            leftHandPunchWeapon.StopAttacking();
        }

        currentState = State.Idle;
    }

    /// <summary>
    /// Runs only on the host or single player, with a target, while alive, attacking and not
    /// knocked down. Damage is the weapon's enemy damage times the multiplier, so 20 × 0.3 gives 6.
    /// Reach is the target's attack distance plus the weapon's extra range and extraAttackRange.
    /// </summary>
    protected void CheckPlayerHit2(float damageMultiplier, bool checkDirection) {
        if ( NetworkManager.IsSinglePlayerOrHost && target != null && !IsDeadOrWillDie() && isAttacking && !IsKnockedDown ) {
            float punchDamage = leftHandPunchWeapon.damageAmountForEnemies * damageMultiplier;
            float attackReach = target.GetTargetAttackDistance() + (weapon ? weapon.extraWeaponRangeForEnemies : 0f) + extraAttackRange;
            // Bits 0 and 1 are always set and bit 2 follows checkDirection, so passing false gives
            // the value 3.
            byte dirRequirementFlags = (byte) (((1) << 0) | ((true ? 1 : 0) << 1) | ((checkDirection ? 1 : 0) << 2));

            EnemyAttackPlayer(punchDamage, attackReach, target != null && target.IsAPlayer(), 255, null);
            
            // In multiplayer against a player, the same values go out as a nine-byte packet:
            // damage at 0, reach at 4, flags at 8.
            if ( NetworkManager.IsMultiplayer && target != null && target.IsAPlayer() ) {
                byte[] data = new byte[9];
                Array.Copy(BitConverter.GetBytes(punchDamage), 0, data, 0, 4);
                Array.Copy(BitConverter.GetBytes(attackReach), 0, data, 4, 4);
                data[8] = dirRequirementFlags;
                CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, 
                    null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyAttackPlayer, data);
            }
        }
    }

    protected override void SubclassKillVoxelElements() {

    }

    /// <summary>
    /// Turns off the listed renderers. When a boss setup instance exists, it also triggers its
    /// blood sprays and a camera shake whose third argument is rolled between 1 and 2.
    /// </summary>
    protected override void SubclassDoKill() {
        base.SubclassDoKill();
        for ( int i = 0; i < disableOnDeath.Length; i++ ) {
            disableOnDeath[i].enabled = false;
        }

        if ( ISLBossSetup.Instance ) {
            ISLBossSetup.Instance.BloodSprays();
            CameraEffects.Shake(0.03f, 0.05f, UnityEngine.Random.Range(1f, 2f));
        }
    }

    /// <summary>
    /// Re-enables LOD renderers, but restores vemc visibility only if partsVisible, so unculling
    /// does not show a buried tentacle. The animator is unculled when out of combat or when it was
    /// culled.
    /// </summary>
    protected override void UnCull() {
        int rendererCount = lodRenderers.Length;
        for ( int i = 0; i < rendererCount; i = i + 1 ) {
            if ( lodRenderers[i] ) {
                lodRenderers[i].enabled = true;
            }
        }

        if ( partsVisible && vemc && vemc.enabled ) {
            vemc.SetRendererVisibility(true);
        }
        
        lodIsVisible = true;
        fullCulled = false;
        if ( !inCombat || animatorCulled ) {
            AnimatorCull(false);
        }
    }

    /// <summary>
    /// Uses vemc when it is present and enabled. Otherwise it toggles the renderer of each
    /// non-severed body part found on the voxel elements, so severed parts keep their current
    /// state.
    /// </summary>
    private void SetVisibility(bool visible) {
        partsVisible = visible;
        
        if ( vemc && vemc.enabled ) {
            vemc.SetRendererVisibility(visible);
        } else {
            int voxelElementCount = voxelElements.Length;
            for ( int i = 0; i < voxelElementCount; i = i + 1 ) {
                VoxelElement voxelElement = voxelElements[i];
                if ( voxelElement != null ) {
                    Bodypart bodypart = voxelElement.GetComponent<Bodypart>();
                    if ( bodypart && !bodypart.severed ) {
                        Renderer bodypartRenderer = bodypart.GetComponent<Renderer>();
                        if ( bodypartRenderer ) {
                            bodypartRenderer.enabled = visible;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Waits delay seconds, then spawns the full dirt effect with a random yaw. With a delay of 0
    /// the loop is skipped and the effect spawns during the StartCoroutine call.
    /// </summary>
    private IEnumerator BoreWormExplodeEffect(float delay, Vector3 position) {
        float timeLeft = delay;
        while ( timeLeft > 0f ) {
            timeLeft -= Time.deltaTime;
            yield return null;
        }

        EntityManager.CreateBoreWormExplosionDirt(position, Quaternion.Euler(0f, UnityEngine.Random.value * 360f, 0f));
        yield break;
    }

    /// <summary>
    /// Same wait as the full effect, but spawns the simpler dirt effect used when descending.
    /// </summary>
    private IEnumerator BoreWormExplodeSimpleEffect(float delay, Vector3 position) {
        float timeLeft = delay;
        while ( timeLeft > 0f ) {
            timeLeft -= Time.deltaTime;
            yield return null;
        }

        EntityManager.CreateBoreWormExplosionSimpleDirt(position,
            Quaternion.Euler(0f, UnityEngine.Random.value * 360f, 0f));
        yield break;
    }

    /// <summary>
    /// Voxel damage is possible only while the parts are shown.
    /// </summary>
    public override bool CanDamageVoxels() {
        return partsVisible;
    }
    
    /// <summary>
    /// Fire cannot start while hidden.
    /// </summary>
    public override void SetOnFire() {
        if ( !partsVisible ) {
            return;
        }
        base.SetOnFire();
    }

    [ContextMenu("Text Shock")]
    public override void Shock(float shockTime = 2.3f) {
        if ( !partsVisible ) {
            return;
        }
        base.Shock(shockTime);
    }
    
    /// <summary>
    /// Burn damage applies only while alive and visible. Fire ends on timeout, when hidden, or in
    /// Underground or Decend. Otherwise the outer blocks of each voxel element are set burning once
    /// per second.
    /// </summary>
    public override void FireUpdate() {
        if ( onFire ) {
            if ( !isDead && partsVisible) {
                Damage(fireDamagePerSecond * fireDamageReceivedMultiplier * Time.deltaTime, transform.localPosition, PrideTor.Vector3Zero,
                    PrideTor.Vector3Zero, null);
            }
            fireTimeRemaining -= Time.deltaTime;

            if ( fireTimeRemaining <= 0f || !partsVisible || currentState == State.Underground || currentState == State.Decend ) {
                StopFire();
            } else {
                fireTimeUntilBurn -= Time.deltaTime;
                if ( fireTimeUntilBurn < 0f ) {
                    fireTimeUntilBurn = 1f;
                    int voxelElementCount = voxelElements.Length;
                    for ( int i = 0; i < voxelElementCount; i = i + 1 ) {
                        if ( voxelElements[i] ) {
                            voxelElements[i].SetBurnOnOuterBlocks();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Works like FireUpdate, but the once-per-second timer only resets and burns nothing.
    /// </summary>
    public override void PoisonUpdate() {
        if ( poisoned ) {
            if ( !isDead && partsVisible) {
                Damage(poisonDamagePerSecond * poisonDamageReceivedMultiplier * Time.deltaTime, transform.localPosition, PrideTor.Vector3Zero,
                    PrideTor.Vector3Zero, null);
            }
            
            poisonTimeRemaining -= Time.deltaTime;

            if ( poisonTimeRemaining <= 0f || !partsVisible || currentState == State.Underground || currentState == State.Decend ) {
                StopPoison();
            } else {
                poisonTimeUntilBurn -= Time.deltaTime;
                if ( poisonTimeUntilBurn < 0f ) {
                    poisonTimeUntilBurn = 1f;
                }
            }
        }
    }
}
