/*
 * Implements a ranged minion enemy that charges a glowing staff, sprays a beam at its target for a
 * few seconds, then cools down. SubclassEnemyInit caches animation states, a per-instance emissive
 * material and a helper transform that the other members rely on. DoAttack drives the timed
 * charge, beam and cooldown sequence: it starts and stops the beam coroutines and repeatedly fires
 * the held gun. Damage is applied in EffectSettings_CollisionEnter on the host or in single
 * player, which aims attackHelper and calls EnemyAttackPlayer; in multiplayer it also sends a
 * 9-byte packet that EnemyAttackPlayerSync replays on other peers. Hit reactions pose four
 * additive snap animations, which EndImpactAnimation then fades out.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;

public class EnemyMinionShardLord : EnemyBeneathMelee
{
    public EnemyMinionShardLord()
    {
    }

    protected override void SubclassEnemyInit()
    {
        // The material is copied so that the glow colour changes made during attacks affect only
        // this enemy and not every renderer sharing emissiveMaterial. Slot 2 of the renderer's
        // material array is replaced, so the renderer needs at least three materials. The copy is
        // destroyed in SubclassEnemyCleanup.
        emissiveMaterialInstance = new Material(emissiveMaterial);
        Material[] emissiveMaterials = emissiveRenderer.sharedMaterials;
        emissiveMaterials[2] = emissiveMaterialInstance;
        emissiveRenderer.sharedMaterials = emissiveMaterials;
        animStateIdle = thisAnimation["idle"];
        animStateWalk = thisAnimation["minion_walk"];
        animStateShoot = thisAnimation["shoot"];
        animStateShootIdle = thisAnimation["shoot_idle"];
        animStateShield = thisAnimation["shield"];
        animStateSnapLeft = thisAnimation["minion_SnapLeft"];
        animStateSnapRight = thisAnimation["minion_SnapRight"];
        animStateSnapBack = thisAnimation["minion_SnapBack"];
        animStateSnapForward = thisAnimation["minion_SnapForward"];
        // Only the shoot idle state is forced to loop, because DoAttack holds it for the whole
        // beam phase of several seconds.
        animStateShootIdle.wrapMode = WrapMode.Loop;
        if (shootyWeapon)
        {
            shootyWeapon.characterHolding = this;
            shootyWeapon.SetHeld(true);
        }
        // An empty transform is created here. It is later moved to just short of each hit point
        // and turned along the shot direction, and passed to GetPunched as the origin of the hit.
        attackHelper = new GameObject().transform;
        beamObjectTransform = beamObject.transform;
        staffLight.intensity = 0f;
        if (SpawnStartTarget != null)
        {
            attackImmediately = SpawnStartTarget;
        }
        isHuman = false;
        applyAppearance = false;
        deployed = false;
        onlyStopWhenAttacking = true;
        // The rest rotation is stored so that DoAttack can return the beam to it when the target
        // is lost mid-attack.
        beamLookDefaultRotation = beamLook.localRotation;
    }

    protected override void SubclassEnemyCleanup()
    {
        // Unity does not free a material created with new when the object goes away, so the
        // instance is destroyed here explicitly.
        if (emissiveMaterialInstance)
        {
            DestroyImmediate(emissiveMaterialInstance);
        }
        if (flamethrowerSoundPlaying && flamethrowerSound)
        {
            flamethrowerSound.Stop(true, false);
            flamethrowerSoundPlaying = false;
        }
        if (beamAttackVoiceSoundPlaying)
        {
            StopBeamAttackVoice();
        }
    }

    /// <summary>
    /// Keeps the enemy inside a band around attackRange, with a gap between thresholds so it does
    /// not flip every frame. With attackRange 10 it chases beyond 12, backs off inside 7, and holds
    /// position between 7 and 12. The result is true only while there is a target that is not in a
    /// shop.
    /// </summary>
    protected override bool SubclassUpdate()
    {
        bool result = false;
        if (Target != null)
        {
            float targetDistance = PrideTor.Distance(GetTargetPosition(), target.GetTargetPosition());
            if (targetDistance > attackRange + 2f)
            {
                avoidPlayer = false;
                chasePlayer = true;
            }
            else if (targetDistance < attackRange - 3f)
            {
                avoidPlayer = true;
                chasePlayer = false;
            }
            else
            {
                avoidPlayer = false;
                chasePlayer = false;
            }
            result = !Target.IsInShop();
        }
        if (flamethrowerSoundPlaying)
        {
            Transform cameraTransform = CameraManager.MainCameraTransform();
            if (cameraTransform)
            {
                // The looping flamethrower sound is moved to the point on a 10-unit segment along
                // the beam that is closest to the camera, so the listener hears the beam from its
                // nearest part.
                flamethrowerSound.transform.position = PrideTor.ClosestPointOnLineSegment(beamLook.position, beamLook.position + beamLook.forward * 10f, cameraTransform.position);
            }
        }
        return result;
    }

    protected override void SetMovementAnimation()
    {
        if (!isAttacking)
        {
            // While the enemy is attacking, nothing here runs, so DoAttack keeps full control of
            // the animation.
            if (!stopped && Velocity.sqrMagnitude > 0.01f)
            {
                float walkPhase = animStateWalk.normalizedTime % 1f;
                // A drop of the walk phase from above 0.5 to below 0.5 means the cycle wrapped,
                // and this records the time as lastWalkSound. Because lastNormalizedTime starts at
                // 1, the first walking frame also counts as a wrap.
                if (walkPhase < 0.5f && lastNormalizedTime > 0.5f)
                {
                    lastWalkSound = Time.time;
                }
                lastNormalizedTime = walkPhase;
                animStateIdle.enabled = false;
                animStateIdle.weight = 0f;
                animStateIdle.speed = 0f;
                animStateWalk.enabled = true;
                animStateWalk.weight = 1f;
                animStateWalk.normalizedSpeed = 1f;
                // Movement speed follows the walk cycle, read 0.1 ahead. At phase 0.2 the value is
                // 0.3, which divides to 0.3/0.35 ≈ 0.86 times speedMod. At phase 0.5 the value 0.6
                // becomes 0.35−0.6 = −0.25, then −0.71, and the floor lifts it to 0.05. At phase
                // 0.65 the value 0.75 is above 0.7, so speed is 0.05 with no speedMod applied.
                float walkSpeed = (lastNormalizedTime + 0.1f) % 1f;
                if (walkSpeed > 0.7f)
                {
                    walkSpeed = 0.05f;
                    SetSpeed(walkSpeed);
                    return;
                }
                if (walkSpeed > 0.35f)
                {
                    walkSpeed = 0.35f - walkSpeed;
                }
                walkSpeed /= 0.35f;
                walkSpeed = Mathf.Max(0.05f, walkSpeed);
                SetSpeed(walkSpeed * speedMod);
                return;
            }
            else if (animStateWalk.enabled)
            {
                // The cross-fade runs only when the walk state is still enabled, so it fires when
                // the enemy stops and is not restarted on every idle frame.
                thisAnimation.CrossFade("idle", 1f, PlayMode.StopSameLayer);
            }
        }
    }

    public override void AnimateImpact(bool impactHead, bool impactBody, float impactAnimationAmount, Vector3 hitFromPoint, float damage = 0f, int impactMeta = 0)
    {
        if (stunned)
        {
            return;
        }
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            // Only the authoritative peer starts combat from damage; a hit with zero damage does
            // not pull the enemy into combat.
            if (!inCombat && damage > 0f)
            {
                StartCombat(0.3f, true, 15f);
            }
        }
        if (!IsKnockedDown && bodyPartHead)
        {
            impactAnimating = true;
            // The hit point is made local to the enemy, nudged 0.1 behind along its forward,
            // flattened to the ground plane and normalised. The result is a horizontal direction
            // that chooses the snap poses.
            Vector3 localHitDirection = base.transform.InverseTransformPoint(hitFromPoint - base.transform.forward * 0.1f);
            localHitDirection.y = 0f;
            localHitDirection.Normalize();
            SetImpactAnimation(localHitDirection * impactAnimationAmount, impactHead, impactBody);
            base.StartCoroutine(EndImpactAnimation());
        }
    }

    protected override void SetImpactAnimation(Vector3 hitDirectionLocal, bool impactHead, bool impactBody)
    {
        // x is scaled by 5 and z by 2 before clamping, so sideways hits reach full weight sooner.
        // For example, local direction (0.6, 0, −0.8) with amount 1 gives x = 3 → 1 and z = −1.6 →
        // −1. That sets SnapLeft and SnapForward to weight 1 and the other two poses to 0.
        hitDirectionLocal.x = Mathf.Clamp(hitDirectionLocal.x * 5f, -1f, 1f);
        hitDirectionLocal.z = Mathf.Clamp(hitDirectionLocal.z * 2f, -1f, 1f);
        animStateSnapRight.weight = ((hitDirectionLocal.x < 0f) ? (-hitDirectionLocal.x) : 0f);
        animStateSnapLeft.weight = ((hitDirectionLocal.x > 0f) ? hitDirectionLocal.x : 0f);
        animStateSnapForward.weight = ((hitDirectionLocal.z < 0f) ? (-hitDirectionLocal.z) : 0f);
        animStateSnapBack.weight = ((hitDirectionLocal.z > 0f) ? hitDirectionLocal.z : 0f);
        animStateSnapLeft.layer = 2;
        animStateSnapRight.layer = 2;
        animStateSnapForward.layer = 2;
        animStateSnapBack.layer = 2;
        animStateSnapLeft.blendMode = AnimationBlendMode.Additive;
        animStateSnapRight.blendMode = AnimationBlendMode.Additive;
        animStateSnapForward.blendMode = AnimationBlendMode.Additive;
        animStateSnapBack.blendMode = AnimationBlendMode.Additive;
        animStateSnapLeft.wrapMode = WrapMode.ClampForever;
        animStateSnapRight.wrapMode = WrapMode.ClampForever;
        animStateSnapForward.wrapMode = WrapMode.ClampForever;
        animStateSnapBack.wrapMode = WrapMode.ClampForever;
        // Each pose is held at its last frame with speed 0 on additive layer 2. The weights alone
        // then set how far the body leans, and EndImpactAnimation fades them out.
        animStateSnapLeft.normalizedTime = 1f;
        animStateSnapLeft.speed = 0f;
        animStateSnapRight.normalizedTime = 1f;
        animStateSnapRight.speed = 0f;
        animStateSnapBack.normalizedTime = 1f;
        animStateSnapBack.speed = 0f;
        animStateSnapForward.normalizedTime = 1f;
        animStateSnapForward.speed = 0f;
        animStateSnapRight.enabled = true;
        animStateSnapLeft.enabled = true;
        animStateSnapForward.enabled = true;
        animStateSnapBack.enabled = true;
    }

    protected override void ReduceImpactAnimationLayerWeight(float newWeight)
    {
        // Mathf.Min means this can only lower each weight, so a fade step never brings back a pose
        // that a direction had set to 0.
        animStateSnapLeft.weight = Mathf.Min(animStateSnapLeft.weight, newWeight);
        animStateSnapRight.weight = Mathf.Min(animStateSnapRight.weight, newWeight);
        animStateSnapBack.weight = Mathf.Min(animStateSnapBack.weight, newWeight);
        animStateSnapForward.weight = Mathf.Min(animStateSnapForward.weight, newWeight);
    }

    protected override bool IsAnimatorImpactLayerNotReadyToReduce()
    {
        // Returning false means the wait loop in EndImpactAnimation ends at once and the fade
        // begins after a single frame.
        return false;
    }

    protected override IEnumerator EndImpactAnimation()
    {
        // Each impact increments the shared counter and keeps its own copy. When a newer impact
        // starts, the older coroutine sees a larger count and exits, so only the latest fade
        // touches the weights.
        impactAnimationCount++;
        int iac = impactAnimationCount;
        yield return null;
        while (IsAnimatorImpactLayerNotReadyToReduce())
        {
            yield return null;
            if (iac < impactAnimationCount)
            {
                yield break;
            }
        }
        float layerWeight = 1f;
        while (layerWeight >= 0f)
        {
            if (layerWeight < 0f)
            {
                layerWeight = 0f;
            }
            ReduceImpactAnimationLayerWeight(layerWeight);
            // The weight falls by 4 × stunnedSpeed per second. At stunnedSpeed 1 the snap poses
            // fade from 1 to 0 in about 0.25 seconds.
            layerWeight -= Time.deltaTime * 4f * 1f * stunnedSpeed;
            yield return null;
            if (iac < impactAnimationCount)
            {
                yield break;
            }
        }
        // After the loop the weight is forced to exactly 0 and the states are disabled, because
        // the last step may leave a small positive weight.
        ReduceImpactAnimationLayerWeight(0f);
        impactAnimating = false;
        animStateSnapRight.enabled = false;
        animStateSnapLeft.enabled = false;
        animStateSnapForward.enabled = false;
        animStateSnapBack.enabled = false;
        yield break;
    }

    public override void RotateWhileStoppedUpdate()
    {
        if (stopped && !IsLunging && target != null && weaponToPickUp == null)
        {
            Vector3 targetPosition = target.GetTargetPosition();
            Vector3 localPosition = transform.localPosition;
            dirToTarget.x = targetPosition.x - localPosition.x;
            dirToTarget.y = 0f;
            dirToTarget.z = targetPosition.z - localPosition.z;
            // A target directly above or below gives a zero horizontal vector, which would make
            // LookRotation invalid, so turning is skipped in that case.
            if (dirToTarget.x != 0f || dirToTarget.z != 0f)
            {
                float d = 1f / Mathf.Sqrt(dirToTarget.x * dirToTarget.x + dirToTarget.z * dirToTarget.z);
                dirToTarget.x *= d;
                dirToTarget.z *= d;
                Quaternion localRotation = base.transform.localRotation;
                Quaternion to = Quaternion.LookRotation(dirToTarget, PrideTor.Vector3Up);
                // The outer check already requires stopped, so the else branch runs when canRotate
                // is false. That branch turns navMeshAgentTransform instead of this transform. The
                // first branch also ignores differences of 2 degrees or less.
                if (stopped && canRotate)
                {
                    if (Quaternion.Angle(localRotation, to) > 2f)
                    {
                        Quaternion newRotation = Quaternion.RotateTowards(localRotation, to, Time.deltaTime * navMeshAgent.rotationSpeed * stationaryRotationSpeedMultiplier * 1f * stunnedSpeed);
                        base.transform.localRotation = newRotation;
                        return;
                    }
                }
                else
                {
                    Quaternion newRotation = Quaternion.RotateTowards(localRotation, to, Time.deltaTime * navMeshAgent.rotationSpeed * stationaryRotationSpeedMultiplier * 1f * stunnedSpeed);
                    navMeshAgentTransform.localRotation = newRotation;
                }
            }
        }
    }

    private void EffectSettings_CollisionEnter(object sender, CollisionInfo e)
    {
        // The impact sound plays on every peer where the collision fires. Damage below is resolved
        // only in single player or on the host.
        JALVIRIOSoundManager.PlayOneShot("ShardLordMinionFireDamage", e.Hit.point, null, 1f, 1.5f, 80f, 1f, true, JALVIRIOSoundManager.SoundType.Effect, false);
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            float attackDamage = 0.7f;
            Collider collider = e.Hit.collider;
            ShieldHitCollider shieldHitCollider = null;
            WeaponBase weaponBase = null;
            if (collider && collider.attachedRigidbody)
            {
                shieldHitCollider = collider.attachedRigidbody.GetComponent<ShieldHitCollider>();
                // When a shield is struck, the shield takes the damage and becomes the weapon of
                // interest. Otherwise any weapon on the hit rigidbody is used.
                if (shieldHitCollider)
                {
                    weaponBase = shieldHitCollider.shield;
                    shootyWeapon.HitShield(shieldHitCollider.shield, attackDamage, false);
                }
                else
                {
                    weaponBase = collider.attachedRigidbody.GetComponent<WeaponBase>();
                }
            }
            // This local shadows the attackRange field used for chasing and backing off. Here it
            // is only the 0.4 reach passed with the hit.
            float attackRange = 0.4f;
            int checkRange = 0;
            bool checkBlock = true;
            bool checkFacing = true;
            // If the struck weapon is held, the hit is aimed at its holder's position rather than
            // at the contact point. attackHelper is then placed 0.1 short of that point, facing
            // along the shot.
            Vector3 point = (weaponBase != null && weaponBase.held) ? weaponBase.characterHolding.GetTransform().position : e.Hit.point;
            Vector3 position = shotPoint.position;
            Vector3 shotDirection = (point - position).normalized;
            // The direction is kept because EnemyAttackPlayer passes lastShotDirection to
            // GetPunched. That includes calls from BulletHitPlayer.
            lastShotDirection = shotDirection;
            attackHelper.position = point - shotDirection * 0.1f;
            attackHelper.rotation = Quaternion.LookRotation(shotDirection);
            // Bit 0 is set when checkRange is nonzero, bit 1 by checkBlock and bit 2 by checkFacing. Here checkRange is 0
            // and both flags are true, so the mask is 6.
            byte checkMask = (byte)(((checkRange == 0) ? 0 : 1) | (checkBlock ? 2 : 0) | (checkFacing ? 4 : 0));
            this.EnemyAttackPlayer(attackDamage, attackRange, true, checkMask, null);
            if (NetworkManager.IsMultiplayer)
            {
                // Packet layout is damage float in bytes 0–3, range float in bytes 4–7 and the
                // check mask in byte 8. EnemyAttackPlayerSync reads it back at the same offsets.
                byte[] packet = new byte[9];
                Array.Copy(BitConverter.GetBytes(attackDamage), 0, packet, 0, 4);
                Array.Copy(BitConverter.GetBytes(attackRange), 0, packet, 4, 4);
                packet[8] = checkMask;
                CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemyAttackPlayer, packet);
            }
        }
    }

    public override bool EnemyAttackPlayer(float attackDamage, float attackRange, bool targetIsPlayer, byte checkMask = 255, WeaponBase forceWeapon = null)
    {
        bool result = false;
        // Only the local main player is tested. With no main player the method returns false and
        // deals no damage.
        if (EntityManager.MainPlayer)
        {
            result = EntityManager.MainPlayer.GetPunched(attackHelper, attackDamage, 0.2f, attackRange, this.weapon, lastShotDirection, checkMask, 5f, this);
        }
        return result;
    }

    public override void EnemyAttackPlayerSync(byte[] data)
    {
        float attackDamage = BitConverter.ToSingle(data, 0);
        float attackRange = BitConverter.ToSingle(data, 4);
        byte checkMask = data[8];
        // Receivers do not get the hit point, so they rebuild the aim. They use the target's shoot
        // position, or one unit ahead of the beam when there is no target, and pass this fresh
        // direction instead of lastShotDirection.
        Vector3 point = target != null ? target.GetTargetShootPosition() : shotPoint.position + beamLook.forward;
        Vector3 position = shotPoint.position;
        Vector3 shotDirection = (point - position).normalized;
        attackHelper.position = point - shotDirection * 0.1f;
        attackHelper.rotation = Quaternion.LookRotation(shotDirection);
        if (EntityManager.MainPlayer)
        {
            EntityManager.MainPlayer.GetPunched(attackHelper, attackDamage, 0.2f, attackRange, this.weapon, shotDirection, checkMask, 5f, this);
        }
    }

    private void PlayBeamAttackVoice(int voiceIndex)
    {
        // Slot 3 of the attack sound parameter array carries the voice index. The returned source
        // is kept so that StopBeamAttackVoice, cleanup and death can stop this voice.
        attackSoundTypeParameterValues[3] = voiceIndex;
        beamAttackVoiceSource = JALVIRIOSoundManager.PlayOneShot(Enemy.enemyAttackSoundObject, Vector3.zero, headTransform, 1f, 1f, 200f, 1f, true, JALVIRIOSoundManager.SoundType.Effect, true, true, Enemy.AttackSoundTypeParameterNames, attackSoundTypeParameterValues, true, true, false, null);
        beamAttackVoiceSoundPlaying = true;
    }

    private void StopBeamAttackVoice()
    {
        if (beamAttackVoiceSource)
        {
            beamAttackVoiceSource.Stop(true, false);
        }
        beamAttackVoiceSoundPlaying = false;
    }

    /// <summary>
    /// Runs about 6.3 seconds in total: 0.8 s charge, 3.4 s beam, 0.1 s hold, 1 s glow fade and 1 s
    /// idle. Only the host or single player sends the sync packet, so other peers start the same
    /// routine from it. Movement stops and automatic movement stays off until StopAttacking.
    /// </summary>
    protected override IEnumerator DoAttack(bool lunge)
    {
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_SyncDoAttack, CharacterManager.EmptyByteArray);
        }
        isAttacking = true;
        lastAttackTime = Time.time;
        waitingForAttackDamage = true;
        canRotate = true;
        canAutoStartMoving = false;
        StopMoving(true);
        thisAnimation.CrossFade("shoot", 0.15f, PlayMode.StopSameLayer);
        chargeParticles.SetActive(true);
        shootyWeapon.currentHitForce = shootyWeapon.hitForce;
        emissiveMaterialInstance.SetColor(shaderEmissionColour, staffGlowColour * 0f);
        float emissionAmount = 0.8f;
        PlayBeamAttackVoice(3);
        float time;
        float waitTime = 0.8f;
        while (waitTime > 0f)
        {
            waitTime -= Time.deltaTime;
            emissionAmount -= Time.deltaTime;
            if (emissionAmount < 0f)
            {
                emissionAmount = 0f;
            }
            if (emissiveMaterialInstance)
            {
                // emissionAmount starts at 0.8 and drops 1 per second, so time = 1 −
                // emissionAmount × 1.25 ramps from 0 to 1 over the charge. Glow reaches colour ×
                // 10 and the light reaches staffLightShootIntensity.
                time = 1f - emissionAmount * 1.25f;
                emissiveMaterialInstance.SetColor(shaderEmissionColour, staffGlowColour * 10f * time);
                staffLight.intensity = staffLightShootIntensity * time;
            }
            yield return null;
        }
        thisAnimation.Play(AnimShootIdle, PlayMode.StopSameLayer);
        // A death during the charge darkens the staff and exits before the beam or its sounds
        // start.
        if (isDead)
        {
            emissiveMaterialInstance.SetColor(shaderEmissionColour, staffGlowColour * 0f);
            staffLight.intensity = 0f;
            yield break;
        }
        JALVIRIOSoundManager.PlayOneShot("ShardLordMinionFlameThrowerStart", xform.position, JALVIRIOSoundManager.SoundType.Effect);
        base.StartCoroutine(StartBeamEffect());
        flamethrowerSound.Play();
        flamethrowerSoundPlaying = true;
        float timeUntilShoot;
        // Without a target, or when death is pending, the beam and sound are started and then
        // stopped again right away below.
        if (target != null && !IsDeadOrWillDie())
        {
            timeUntilShoot = 0.05f;
            waitTime = 3.4f;
            while (waitTime > 0f)
            {
                waitTime -= Time.deltaTime;
                timeUntilShoot -= Time.deltaTime;
                emissionAmount -= Time.deltaTime;
                if (emissionAmount < 0f)
                {
                    emissionAmount = 0f;
                }
                if (emissiveMaterialInstance)
                {
                    time = 1f - emissionAmount * 1.25f;
                    // Glow uses time squared here. Since emissionAmount is already 0 after a full
                    // charge, time stays at 1.
                    emissiveMaterialInstance.SetColor(shaderEmissionColour, staffGlowColour * 10f * (time * time));
                    staffLight.intensity = staffLightShootIntensity * time;
                }
                if (target != null)
                {
                    Vector3 targetShootPosition = target.GetTargetShootPosition();
                    beamLook.LookAt(targetShootPosition);
                }
                else
                {
                    beamLook.localRotation = beamLookDefaultRotation;
                }
                // The first shot comes after 0.05 s and later shots every 0.1 s, about 34 gun
                // attacks over the 3.4 s beam. Adding 0.1 rather than resetting keeps the rate
                // steady when frames are long.
                if (timeUntilShoot < 0f)
                {
                    shootyWeapon.currentHitForce = shootyWeapon.hitForce;
                    shootyWeapon.StartAttacking();
                    timeUntilShoot += 0.1f;
                }
                if (isDead)
                {
                    break;
                }
                yield return null;
            }
            // Turning is locked for the final 0.1 s so the beam does not swing as it ends.
            canRotate = false;
            waitTime = 0.1f;
            while (waitTime > 0f)
            {
                waitTime -= Time.deltaTime;
                if (isDead)
                {
                    break;
                }
                yield return null;
            }
        }
        if (beamAttackVoiceSoundPlaying)
        {
            StopBeamAttackVoice();
        }
        flamethrowerSoundPlaying = false;
        flamethrowerSound.Stop(true, false);
        base.StartCoroutine(StopBeamEffect());
        if (!isDead)
        {
            // timeUntilShoot is reused as the glow level for the fade. It starts at 1 after a full
            // charge and falls 2 per second, so glow and light reach 0 after 0.5 s of the 1 s
            // wait.
            timeUntilShoot = 1f - emissionAmount * 1.25f;
            waitTime = 1f;
            while (waitTime > 0f && !isDead)
            {
                waitTime -= Time.deltaTime;
                timeUntilShoot -= Time.deltaTime * 2f;
                if (timeUntilShoot < 0f)
                {
                    timeUntilShoot = 0f;
                }
                if (emissiveMaterialInstance)
                {
                    emissiveMaterialInstance.SetColor(shaderEmissionColour, staffGlowColour * 10f * timeUntilShoot);
                    staffLight.intensity = staffLightShootIntensity * timeUntilShoot;
                }
                if (isDead)
                {
                    break;
                }
                yield return null;
            }
        }
        emissiveMaterialInstance.SetColor(shaderEmissionColour, staffGlowColour * 0f);
        staffLight.intensity = 0f;
        thisAnimation.CrossFade("idle", 1f, PlayMode.StopSameLayer);
        waitTime = 1f;
        while (waitTime > 0f)
        {
            waitTime -= Time.deltaTime;
            yield return null;
        }
        canRotate = true;
        chargeParticles.SetActive(false);
        // The check avoids restarting movement if something else already ended the attack during
        // the routine.
        if (isAttacking)
        {
            StopAttacking();
        }
        yield break;
    }

    public override void StopAttacking()
    {
        // Clearing the hit force goes with isAttacking = false; DoAttack sets the force again on
        // each shot.
        shootyWeapon.currentHitForce = 0f;
        isAttacking = false;
        canAutoStartMoving = true;
        StartMoving();
    }

    public override void StartCombat(float transitionTime = 0.3f, bool sync = true, float alertRange = 15f)
    {
        // All of the setup runs only on the first call while out of combat, so repeated calls do
        // nothing.
        if (!inCombat)
        {
            lastWarpTime = Time.time;
            CharacterManager.EnemyStartedCombat(this);
            if (!hasPlayedDetectionSound && hasTarget && target.IsAPlayer() && !isDead)
            {
                PlayDetectionSound();
            }
            // Deploy runs only when deployed is already true; SubclassEnemyInit sets it to false.
            if (deployed)
            {
                Deploy();
            }
            if (NetworkManager.IsSinglePlayerOrHost)
            {
                SetOnFire();
            }
            inCombat = true;
            if (hasPlayedIdleSound)
            {
                // Slot 3 of the loop parameters is set to 1 and pushed to the idle sound. This is
                // done only if that sound has played.
                loopSoundTypeParameterValues[3] = 1f;
                idleSound.FMODSetParameter(parameterLoopInCombatId, loopSoundTypeParameterValues[3]);
            }
            if (NetworkManager.IsSinglePlayerOrHost)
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
            }
            if (sync)
            {
                SyncEnemyState();
            }
            // Nearby enemies are alerted only when GameManager.IsBeneath is true and the range is
            // over 2.
            if (GameManager.IsBeneath && alertRange > 2f)
            {
                AlertEnemiesInRange(alertRange);
            }
        }
    }

    public override void StopCombat(float transitionTime = 0.3f)
    {
        // StopFire runs only when leaving combat. On the host, navigation is disabled and state is
        // synced on every call, even if the enemy was not in combat.
        if (inCombat)
        {
            StopFire();
        }
        inCombat = false;
        if (NetworkManager.IsSinglePlayerOrHost)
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
            SyncEnemyState();
        }
    }

    /// <summary>
    /// This does not call the base method, so no per-frame fire logic runs for this enemy.
    /// </summary>
    public override void FireUpdate()
    {
    }

    protected override void SetTimeUntilNextAttack()
    {
        // The fixed 10 s between attacks is longer than the roughly 6.3 s DoAttack sequence.
        timeUntilNextAttack = 10f;
    }

    public override void BulletHitPlayer(PTTRPlayer player)
    {
        int checkRange = 0;
        bool checkBlock = false;
        bool checkFacing = false;
        // With all three checks off the mask is 0, so this hit uses the weapon's enemy damage with
        // range 1 and no block or facing tests.
        byte checkMask = (byte)(((checkRange == 0) ? 0 : 1) | (checkBlock ? 2 : 0) | (checkFacing ? 4 : 0));
        this.EnemyAttackPlayer(shootyWeapon.damageAmountForEnemies, 1f, true, checkMask, null);
    }

    protected override void SubclassDoKill()
    {
        if (beamAttackVoiceSoundPlaying && beamAttackVoiceSource != null)
        {
            beamAttackVoiceSoundPlaying = false;
            beamAttackVoiceSource.Stop(true, false);
        }
        // Each staff piece is detached while keeping its world pose. It gets a new Rigidbody wired
        // into RemovePhysicsAndCollision so it falls on its own after death.
        for (int i = 0; i < staffElements.Length; i++)
        {
            staffElements[i].transform.SetParent(null, true);
            ImpactEffects impactEffects = staffElements[i].GetComponent<ImpactEffects>();
            if (impactEffects)
            {
                impactEffects.enabled = true;
            }
            Rigidbody rigidbody = staffElements[i].AddComponent<Rigidbody>();
            RemovePhysicsAndCollision removePhysicsAndCollision = staffElements[i].AddComponent<RemovePhysicsAndCollision>();
            removePhysicsAndCollision.rbody = rigidbody;
            removePhysicsAndCollision.skipStatic = true;
            removePhysicsAndCollision.resetRigidbody = true;
        }
        if (flamethrowerSoundPlaying && flamethrowerSound)
        {
            flamethrowerSound.Stop(true, false);
            flamethrowerSoundPlaying = false;
        }
        StopFire();
        emissiveMaterialInstance.SetColor(shaderEmissionColour, staffGlowColour * 0f);
        if (staffLight)
        {
            staffLight.intensity = 0f;
        }
    }

    /// <summary>
    /// Turns the beam on and enables emission on every beam particle system. The loop afterwards
    /// only waits about one second.
    /// </summary>
    public IEnumerator StartBeamEffect()
    {
        beamObject.SetActive(true);
        for (int i = 0; i < beamParticles.Length; i++)
        {
            ParticleSystem.EmissionModule emission = beamParticles[i].emission;
            emission.enabled = true;
        }
        float amount = 0f;
        while (amount < 1f)
        {
            amount += Time.deltaTime;
            if (amount > 1f)
            {
                amount = 1f;
            }
            yield return null;
        }
        yield break;
    }

    /// <summary>
    /// Emission is stopped first. Particles already emitted keep playing for about one second
    /// before the beam object is deactivated.
    /// </summary>
    public IEnumerator StopBeamEffect()
    {
        for (int i = 0; i < beamParticles.Length; i++)
        {
            ParticleSystem.EmissionModule emission = beamParticles[i].emission;
            emission.enabled = false;
        }
        float amount = 0f;
        while (amount < 1f)
        {
            amount += Time.deltaTime;
            if (amount > 1f)
            {
                amount = 1f;
            }
            yield return null;
        }
        beamObject.SetActive(false);
        yield break;
    }

    /// <summary>
    /// Peak intensity of staffLight during the attack. DoAttack multiplies it by the 0–1 ramp.
    /// </summary>
    protected float staffLightShootIntensity = 4f;

    /// <summary>
    /// The shader property ID is looked up once and shared by all instances for the emission colour
    /// calls.
    /// </summary>
    private static int shaderEmissionColour = Shader.PropertyToID("_EmissionColor");

    private const string SoundFlameThrowerStart = "ShardLordMinionFlameThrowerStart";

    private const string SoundFireDamage = "ShardLordMinionFireDamage";

    [Header("Minion Shard Lord")]
    private const float ShotImpactForce = 5f;

    public Transform testTarget;

    public Transform beamLook;

    private Quaternion beamLookDefaultRotation;

    public GameObject chargeParticles;

    public Transform shotPoint;

    public Transform shotTarget;

    public GameObject shotPrefab;

    public Material emissiveMaterial;

    public Renderer emissiveRenderer;

    public Light staffLight;

    public WeaponGun shootyWeapon;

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

    public GameObject[] staffElements;

    public JALVIRIOSoundSource flamethrowerSound;

    /// <summary>
    /// Tracks the looping flamethrower sound so that SubclassUpdate positions it only while it
    /// plays, and cleanup and death stop it only once.
    /// </summary>
    private bool flamethrowerSoundPlaying;

    /// <summary>
    /// Set by the host collision handler and read by EnemyAttackPlayer as the hit direction.
    /// </summary>
    private Vector3 lastShotDirection;

    private const float StaffGlowMax = 10f;

    private const float MinTimeBetweenShots = 10f;

    protected Transform attackHelper;

    private const string AnimIdle = "idle";

    private const string AnimShoot = "shoot";

    private const string AnimShootIdle = "shoot_idle";

    private const string AnimShield = "shield";

    private const float AttackBlockModifier = 0.2f;

    private JALVIRIOSoundSource beamAttackVoiceSource;

    /// <summary>
    /// True from PlayBeamAttackVoice until the voice is stopped. Cleanup, DoAttack and death check
    /// it before stopping the voice.
    /// </summary>
    private bool beamAttackVoiceSoundPlaying;

    /// <summary>
    /// Last walk phase from SetMovementAnimation, kept for detecting the cycle wrap. Its starting
    /// value of 1 makes the first walking frame count as a wrap.
    /// </summary>
    private float lastNormalizedTime = 1f;
}
