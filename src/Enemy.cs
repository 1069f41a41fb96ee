/*
 * Runs one enemy's life inside this partial class: setup when it starts, a coroutine loop that
 * picks targets and destinations while in combat, appearance materials that load over several
 * frames, a delayed plant-bomb setup, and teardown on destroy. Start splits early. Multiplayer
 * clients that are not the host only fill the NetClientUpdate buffer and set animation state, then
 * stop. Every other case picks weapons, combat state and the first attack timer, then steers the
 * navMeshAgent about once a second. ApplyAppearance shows a transparent placeholder while
 * ApplyAppearanceTask loads materials, and the task is counted in
 * PTTRResourceManager.NumLoadingEnemyAppearances until it ends or OnDestroy removes it.
 * SetToExplode forwards itself to other peers when run on the host, then swaps voxel and face
 * materials for the ones GetCustomMaterial returns; OnDestroy destroys those custom materials.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using FMODUnity;
using UnityEngine;
using Math = System.Math;
using Rewired;
using Random = UnityEngine.Random;
using Rewired.ComponentControls.Effects;
using Object = UnityEngine.Object;

public partial class Enemy : MonoBehaviour, IEnemyTarget { 
    protected virtual void SubclassEnemyLateInit() {}

    /// <summary>
    /// Called last in OnDestroy, so an override runs after manager deregistration, material cleanup
    /// and sound stops have already happened.
    /// </summary>
    protected virtual void SubclassEnemyCleanup() {}
    
    /// <summary>
    /// The destroyed flag is set before anything else, so it is already true while the rest of the
    /// teardown runs.
    /// </summary>
    protected virtual void OnDestroy() {
        destroyed = true;
        CharacterManager.RemoveEnemy(this);
        // A lodIndex of -1 means no LOD slot is held. Resetting it after deregistering keeps the
        // slot from being released a second time.
        if (lodIndex >= 0) {
            LODCullingManager.DeregisterLODObject(lodIndex);
        }
        lodIndex = -1;
        // ApplyAppearanceTask increments the global loading count and only decrements it at its
        // own end. A coroutine cut off by destruction never gets there, so the increment is undone
        // here to keep the count balanced.
        if (applyingAppearance) {
            applyingAppearance = false;
            PTTRResourceManager.NumLoadingEnemyAppearances--;
        }
        // Null when no agent object exists; otherwise its whole game object is removed along with
        // the enemy.
        if (navMeshAgentTransform != null) {
            Destroy(navMeshAgentTransform.gameObject);
        }
        // Unity does not free Material objects with the GameObject that uses them. The entries in
        // customMaterials are therefore destroyed one by one, with null slots skipped;
        // SetToExplodeRoutine allocates both arrays with MaxCustomMaterials slots.
        if (hasCustomMaterials) {
            for (int i = 0; i < MaxCustomMaterials; i++) {
                if (customMaterials[i] != null) {
                    DestroyImmediate(customMaterials[i]);
                }
            }
        }
        customMaterialOriginals = null;
        customMaterials = null;
        // The plant-bomb loop sound is parented to this transform when it starts. It is stopped
        // here and the flag is cleared so it ends with the enemy.
        if (hasExplosionLoopSound && explosionLoopSound != null) {
            explosionLoopSound.Stop(true, true);
            explosionLoopSound = null;
            hasExplosionLoopSound = false;
        }
        // With hasAnimator cleared, SetAnimatorLayerWeight does nothing from now on, because it
        // checks that flag first.
        appearance = null;
        enemySettings = null;
        hasAnimator = false;
        // The fire loop is stopped only when the enemy is burning and that sound plays through the
        // FMOD path.
        if (onFire && fireLoopSound.usingFmodAudio) {
            fireLoopSound.Stop(true, false);
        }

        SubclassEnemyCleanup();
    }
    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine. The whole behaviour loop below therefore
    /// lives in this one routine and ends with the object.
    /// </summary>
    protected virtual IEnumerator Start() {
        hasRunStart = true;
        // Non-host clients seed every slot of the update buffer with the current time and pose, so
        // no slot starts empty. An existing buffer is reused. After that, only the animation setup
        // runs, and the host-side logic below never executes on these clients.
        if (NetworkManager.IsMultiplayerAndNotHost) {
            if (netClientUpdates == null) {
                netClientUpdates = new NetClientUpdate[NetClientUpdatesBufferLength];
            }
            for (int i = 0; i < NetClientUpdatesBufferLength; ++i) {
                netClientUpdates[i] = new NetClientUpdate(Time.realtimeSinceStartup, transform.localPosition, transform.localRotation, Vector3.zero, false);
            }
            childColliders = GetComponentsInChildren<BoxCollider>();
            if (isHuman) {
                SetAnimatorLayerWeight(1, 0.0f);
            }
            if (boxer && hasAnimator) {          
                thisAnimator.SetBool(AnimationBoxer, true);
            }
            
            if (!inCombat && nonCombatAnimaton) {
                StopCombat(0.0f);
            }
            yield break;
        }
        // Recorded before any snapping or movement, so it holds the spawn position.
        startPosition = transform.position;
        // With the RandomFriends modifier on, each enemy joins the special friendly faction on its
        // own roll with probability RandomFriendChance.
        if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.RandomFriends)) {
            if (Random.value < RandomFriendChance) {
                AddToSpecialFriendlyFaction();
            }
        }
        if (isHuman) {
            SetAnimatorLayerWeight(1, 0.0f);
        }
        childColliders = GetComponentsInChildren<BoxCollider>();
        // forceLeftHand wins outright. Otherwise forceRightHand makes the enemy right-handed, and
        // with neither flag set it is a 50/50 roll.
        leftHanded = forceLeftHand || (!forceRightHand && Random.value < 0.5f);
        // Without a starting weapon to pick up, the must-pick-up requirement is dropped, so it
        // can't refer to a weapon that doesn't exist.
        if (weaponToPickUpWhenStartingCombat == null && mustPickUpStartingWeapon) {
            mustPickUpStartingWeapon = false;
        }
        if (nonCombatAnimaton && nonCombatAnimaton.dontUseIfNoSittingWeapon) {
            // For humans, can't have a non-combat animation marked unless they have a weapon
            if (sittingOnWeapon == null || LevelModifiers.IsModifierSet(LevelModifiers.Modifier.NoWeapons) || LevelModifiers.IsModifierSet(LevelModifiers.Modifier.RandomWeapons)) {
                // Destroying the component and clearing the field makes the weapon setup below
                // fall through to the default weapon and shield.
                Destroy(nonCombatAnimaton);
                nonCombatAnimaton = null;
            }
        }

        if (willDoInitialNavSnap == false && GameManager.IsBeneath) {
            DoNavSnapDown();
        }

        // Combat needs EnemiesCanStartCombat. After that, ForcedCombat is enough on its own.
        // Otherwise EveryoneIsAngry starts combat unless the enemy waits for a trigger or for a
        // first hit. Example: EveryoneIsAngry true with waitForTrigger true gives false, unless
        // ForcedCombat is set.
        inCombat = EntityManager.EnemiesCanStartCombat && (CharacterManager.ForcedCombat || (EntityManager.EveryoneIsAngry && !waitForTrigger && !enterCombatOnceHit));
        // Both branches call StopCombat(0) first, so weapon setup always runs from the non-combat
        // state. The combat branch then calls StartCombat with the weapon already in hand.
        if (inCombat == false) {
            StopCombat(0.0f);
            // The sitting weapon's local position and forward direction are captured here, before
            // anything in this routine moves it.
            if (sittingOnWeapon != null) {
                sittingOnWeaponPosition = sittingOnWeapon.transform.localPosition;
                sittingOnWeaponForward = sittingOnWeapon.transform.forward;
            }
            // destructable enemies are set to runtimeCreated = false
            // Gimp-o-meters and diggers however are intentionally set to off
            if (runtimeCreated || LevelModifiers.IsModifierSet(LevelModifiers.Modifier.LivingDead) == false) {
                if (nonCombatAnimaton) {
                    nonCombatAnimaton.SetupWeapon(this, out hasShield);
                } else {
                    SetupWeapon(defaultWeapon, defaultWeaponString);
                    SetupShield(defaultShield, defaultShieldString);
                }
            }
        } else {
            StopCombat(0.0f);
            if (runtimeCreated || LevelModifiers.IsModifierSet(LevelModifiers.Modifier.LivingDead) == false) {
                if (nonCombatAnimaton) {
                    nonCombatAnimaton.SetupWeapon(this, out hasShield);
                } else {
                    SetupWeapon(defaultWeapon, defaultWeaponString);
                    SetupShield(defaultShield, defaultShieldString);
                }
            }
            StartCombat(0.0f, true, 15.0f);
        }
        // instantAttack makes the first attack immediate. Otherwise the delay is drawn from the
        // normal range or, for any non-Normal emotional state, from the angry range.
        if (instantAttack) {
            timeUntilNextAttack = 0.0f;
        } else {
            if (emotionalState == EmotionalState.Normal) {
                timeUntilNextAttack = UnityEngine.Random.Range(MinTimeBetweenAttacks, MaxTimeBetweenAttacks);
            } else {
                timeUntilNextAttack = UnityEngine.Random.Range(MinTimeBetweenAttacksAngry, MaxTimeBetweenAttacksAngry);
            }
        }
        // State is synced now and again after the wait below, so peers also see any changes made
        // by the ragdoll and boxer steps.
        SyncEnemyState();
        SyncEnemyBeneathData();
        // we should yield return null because enemies placed by mission pools call their Instantiate() after Awake() in the same frame
        // which means the vemc might not be set to the right values until then.
        // if you remove it and get a mission that has enemies from a mission pool and the vemc has visibility off, then it'll show up with the Start() hidden code.
        yield return null;
        // Same check as before the yield, run again now that values set after Awake in that frame
        // are in place.
        if (willDoInitialNavSnap == false && GameManager.IsBeneath) {
            willDoInitialNavSnap = false;
            DoNavSnapDown();
        }
        // Enemies spawned more than 3 seconds into the level wait a further 0.3 to 1.0 seconds.
        // This staggers the first loop pass of enemies that spawn together.
        if (Time.timeSinceLevelLoad > 3.0f) {
            float t = Random.Range(0.3f, 1.0f);
            while (t > 0.0f) {
                yield return null;
                t -= Time.deltaTime;
            }
        }

        if (boxer && hasAnimator) {          
            thisAnimator.SetBool(AnimationBoxer, true);
        }
        // The ragdoll is enabled with zero force and torque vectors, so the body starts limp
        // without being pushed.
        if (ragdolledAtStart) {
            EnableRagdoll(Vector3Zero, Vector3Zero, false);
        }
        SyncEnemyState();
        bool firstInCombatLoop = true;
        float timePrevious = Time.time;
        float t2;
        // Disabling the component ends this loop for good. Start runs only once, so enabling the
        // component again does not restart the loop.
        while (enabled) {
            // Uses the larger of the frame delta and the real time since the last pass, because a
            // pass sleeps for about a second. stunnedSpeed then scales it. Example: a 1.05 s sleep
            // with stunnedSpeed 0.5 gives dt = 0.525. Only the chase-give-up timer consumes it.
            float dt = Mathf.Max(Time.deltaTime, Time.time - timePrevious) * 1.0f * stunnedSpeed;
            float timeAtLoopStart = Time.time;
            timePrevious = timeAtLoopStart;
            // Out of combat the loop only polls, once per frame, until inCombat turns true.
            if (inCombat == false) {
                yield return null;
            } else if (firstInCombatLoop == false) {
                if (!GameManager.IsCredits) { // make sure you can see the credits parade after you finish the UGC credits
                    // Any of these conditions means the enemy should not keep attacking a player;
                    // one example is a UGC win where the target is gone or still standing. If its
                    // current target is a player, it retargets without preferring players.
                    if (LikesPlayerHost() == true || CheatsManager.EnemiesIgnorePlayer || CharacterManager.EnemiesIgnorePlayer || forcedIgnorePlayer || HasChaos() || (GameManager.IsUGC && GameManager.HasWon && (target == null || target.Equals(null) || target.GetTransform() == null || target.IsDown() == false))) {
                        if (IsFightingAPlayer()) {
                            FindNewTarget(false);
                        }
                    }
                    // find a new target (if you don't have one, if you can't get aggro onto the player, or sometimes if you're about to punch a downed player)
                    if (hasTarget == false || target == null || target.Equals(null) || target.GetTransform() == null || target.IsActive() == false || target.InCombat() == false || (target.IsDown() && Random.value < 0.15f)) {
                        FindNewTarget(true);
                    } else if (target != null && target.Equals(null) == false && target.IsFightingAPlayer() && target.IsDown()) {
                        CharacterManager.SetEnemyTarget(this, target.GetTarget());
                    }
                }
                // Set when the enemy has no target and is not picking up a weapon, so it picks its
                // own destination. The weapon and target steering below is then skipped.
                bool movingWithoutTarget = false;
                if (hasTarget == false && pickingUpWeapon == false) {
                    bool followingPlayerGold = GameManager.IsBeneath && LikesPlayer();
                    // A new destination is chosen when there is no path, when the agent is within
                    // 0.5 of its end, or when a player-follower last updated more than 5 seconds
                    // ago.
                    if (navMeshAgent.hasPath == false || navMeshAgent.remainingDistance < 0.5f || (followingPlayerGold && previousClosestPlayerFollowTime < timeAtLoopStart - 5.0f)) {
                        movingWithoutTarget = true;
                        if (stopped) {
                            StartMoving();
                        }
                        if (followingPlayerGold) {
                            Vector3 closestPlayerPos;
                            IEnemyTarget closestPlayer;
                            // The guarded player is preferred while it is active. Otherwise the
                            // closest player is used, and if there is none, the enemy's own
                            // position.
                            if (isGuardingPlayer && guardingPlayer.Equals(null) == false && guardingPlayer.IsActive()) {
                                closestPlayer = guardingPlayer;
                                closestPlayerPos = guardingPlayer.GetTargetPosition();
                            } else {
                                closestPlayer = CharacterManager.GetClosestPlayer(transform.localPosition);
                                if (closestPlayer != null && closestPlayer.Equals(null) == false) {
                                    closestPlayerPos = closestPlayer.GetTargetPosition();
                                } else {
                                    closestPlayerPos = GetTargetPosition();
                                }
                            }
                            // The follow point moves only when the player has moved more than 10
                            // units (squared 100) from the last recorded spot. The point sits 2
                            // units behind the player and up to 3 units to either side. Example: a
                            // player at (0,0,0) facing +Z gives a point between (-3,0,-2) and
                            // (3,0,-2).
                            if (closestPlayer != null && closestPlayer.Equals(null) == false && PrideTor.DistanceSqr(previousClosestPlayerPosForFollow, closestPlayerPos) > 10.0f * 10.0f) {
                                Vector3 followPosition = closestPlayerPos - closestPlayer.GetTransform().forward * 2.0f + closestPlayer.GetTransform().right * Random.Range(-3.0f, 3.0f);
                                if (isGuardingPlayer) {
                                    var myDistanceToPlayer = PrideTor.DistanceSqr(closestPlayerPos, GetTargetPosition());

                                    // A guard far enough from its player warps to 1.5 units below
                                    // the follow point. The teleport cooldown limits how often
                                    // this happens.
                                    if (Time.time - previousTeleportToPlayerFollowTime > MinTimeBetweenTeleportToPlayerFollow) {
                                        if (myDistanceToPlayer > MinDistanceSqrToTeleportToPlayerFollow) {
                                            previousTeleportToPlayerFollowTime = Time.time;
                                            WarpToPoint(followPosition - Vector3.up * 1.5f, 1.2f);
                                        }
                                    }
                                }

                                previousClosestPlayerFollowTime = timeAtLoopStart;
                                previousClosestPlayerPosForFollow = closestPlayerPos;
                                SetDestination(followPosition);
                            }
                        } else {
                            SetDestination(Level.GetRandomPosition());
                        }
                    }
                }
                // Picking up a weapon takes priority over steering toward the target.
                if (movingWithoutTarget == false) {
                    if (weaponToPickUp) {
                        // The enemy gives up at the deadline or when someone else holds the
                        // weapon. The claim is released only if nobody holds it, so another
                        // holder's claim stays intact.
                        if (stopTryingToPickUpWeaponTime < timeAtLoopStart || weaponToPickUp.characterHolding != null) {
                            if (weaponToPickUp.characterHolding == null) {
                                weaponToPickUp.claimed = false;
                            }
                            weaponToPickUp = null;
                        } else {
                            // Distance is measured from 1 unit above the feet.
                            // mustPickUpStartingWeapon skips the distance test entirely. Movement
                            // stops on every such pass, but the pickup coroutine starts only once
                            // the enemy faces the weapon.
                            Vector3 myTransformPos = transform.localPosition;
                            myTransformPos.y += 1.0f;
                            if (Vector3.SqrMagnitude(weaponToPickUp.transform.localPosition - myTransformPos) < MinDistanceBeforePickingUpWeaponSqr || mustPickUpStartingWeapon) {
                                if (facingWeapon) {
                                    StartCoroutine(PickUpWeapon());
                                }
                                StopMoving(true);
                            } else {
                                SetDestination(weaponToPickUp.transform.localPosition + Vector3UpHalf);
                                if (stopped) {
                                    StartMoving();
                                }
                            }
                        }
                    } else {
                        if (target != null && target.Equals(null) == false && target.IsActive()) {
                            Vector3 targetPosition = target.GetTargetPosition();
                            if (stopMovingToTargetOnceClose) {
                                Vector3 myTransformPos = transform.localPosition;
                                float m1TargetDistanceSqr = Vector3.SqrMagnitude(targetPosition - myTransformPos);
                                // Movement restarts only beyond the target's attack distance.
                                // Nothing here stops it again when the enemy is close.
                                if (m1TargetDistanceSqr > target.GetTargetAttackDistanceSqr()) {
                                    StartMoving();
                                }
                                if (target.IsAPlayer()) {
                                    // A shardLord warps to a player more than 30 units away
                                    // (squared 900) at most once every 20 seconds. It never does
                                    // this in Beneath area 5 or in either arena mode.
                                    if (shardLord && (!GameManager.IsBeneath || Beneath.CurrentArea != 5) && GameManager.IsArena == false && GameManager.IsEndlessArena == false && Time.time - lastWarpTime > 20.0f && m1TargetDistanceSqr > 30.0f*30.0f) {
                                        lastWarpTime = timeAtLoopStart;
                                        WarpToTarget(1.2f);
                                    }
                                    // A negative stopChasingPlayerAfterTime turns this off. The
                                    // timer counts down by dt only while the player is more than 3
                                    // units away, and at zero the enemy retargets.
                                    if (stopChasingPlayerAfterTime >= 0) {
                                        if (m1TargetDistanceSqr > 3.0f * 3.0f) {
                                            timeUntilStopChasingPlayer -= dt;
                                            if (timeUntilStopChasingPlayer <= 0.0f) {
                                                FindNewTarget(false);
                                            }
                                        }
                                    }
                                    // hasReachedPlayer latches true within 5 units. After that,
                                    // enemies that are not Angry drop a player who gets more than
                                    // 10 units away. targetPosition is refreshed only when
                                    // FindNewTarget reports success.
                                    if (hasReachedPlayer == false && m1TargetDistanceSqr < 5.0f * 5.0f) {
                                        hasReachedPlayer = true;
                                    } else if (emotionalState != EmotionalState.Angry && hasReachedPlayer && m1TargetDistanceSqr > 10.0f * 10.0f) {
                                        if (FindNewTarget(false)) {
                                            targetPosition = target.GetTargetPosition();
                                        }
                                    }
                                    // A player within 0.5 units horizontally and 0 to 3.5 units
                                    // above the enemy matches this case.
                                    if (hasReachedPlayer && PrideTor.DistanceXZSqr(targetPosition, myTransformPos) < 0.5f * 0.5f && targetPosition.y > myTransformPos.y && targetPosition.y < myTransformPos.y + 3.5f) {
                                        // they're in front of us when we're trying to
                                        // run in a straight line, this happens 
                                        // where the player circles an enemy
                                        targetPosition.x += Random.Range(-1.5f, 1.5f);
                                        targetPosition.z += Random.Range(-1.5f, 1.5f);
                                        if (stopped) {
                                            StartMoving();
                                        }
                                        // fixingPosition is true only on passes where the target
                                        // point was jittered.
                                        fixingPosition = true;
                                    } else {
                                        fixingPosition = false;
                                    }
                                }
                            }
                            
                            // A target in the Beneath shop is not chased. Instead the enemy
                            // wanders to a random point within 35 units of the shop.
                            if (GameManager.IsBeneath && target.IsInShop() && ModuleLevelGenerator.Instance != null) {
                                SetDestination(Level.GetRandomPositionWithinRange(Beneath.ShopPosition, 35.0f));
                            } else if (chasePlayer) { 
                                if (GameManager.IsBeneath) {
                                    if (target.IsInShop() == false) {
                                        SetDestination(targetPosition);
                                    } else {
                                        // Offsets are drawn from -12.5 to 12.5 on X and Z around
                                        // the enemy's own position.
                                        SetDestination(transform.localPosition + new Vector3((UnityEngine.Random.value - 0.5f) * 25.0f, 0.0f, (UnityEngine.Random.value - 0.5f) * 25.0f));
                                    }
                                } else {
                                    SetDestination(targetPosition);
                                }
                            } else if (avoidPlayer) {
                                // An avoiding enemy heads 5 units straight away from the target on
                                // each pass.
                                SetDestination(transform.localPosition + ((transform.localPosition - targetPosition).normalized * 5.0f));
                            }
                        }
                    }
                }
                // One random duration of 0.3 to 0.4 s is waited out three times, about 0.9 to 1.2
                // s per pass, with each wait ending on a frame boundary.
                t2 = Random.Range(0.3f, 0.4f);
                for (int i = 0; i < 3; ++i) {
                    for (float t = t2; t > 0.0f; t -= Time.deltaTime) {
                        yield return null;
                    }
                }
                // attackEnemyFirst is cleared only once a target exists.
                if (hasTarget) {
                    attackEnemyFirst = null;
                }
            } else {
                // The first combat pass only waits two frames, then the full logic runs from the
                // next pass on.
                firstInCombatLoop = false;
                yield return null;
                yield return null;
            }
        }
    }

    /// <summary>
    /// Both triggers are limited to this enemy only, need a raycast, and raise no other enemies.
    /// The cone is scaled by range/20, so a range of 40 gives scale 2. The sphere is scaled by its
    /// range directly, so a range of 5 gives scale 5.
    /// </summary>
    void SetupPlayerTriggers() {
        if (useVisionCone) {
            visionCone.isEnemyCreated = true;
            visionCone.enemies = new Enemy[] { this };
            visionCone.enterCombatWithOthers = false; // other guys shouldn't enter combat because one enemy was alarmed that it saw the player or something
            visionCone.requireRaycast = true;
            visionCone.raycastDistance = visionConeRange;
            // A trigger not marked active before combat becomes active only after combat.
            visionCone.onlyActivePostCombat = !visionConeActiveBeforeCombat;
            var chosenScale = visionConeRange / 20f;
            visionCone.scale = new Vector3(chosenScale, chosenScale, chosenScale);
            visionConeParent.SetActive(useVisionCone);
        }
        if (useProximitySphere) {
            proximitySphere.isEnemyCreated = true;
            proximitySphere.enemies = new Enemy[] { this };
            proximitySphere.enterCombatWithOthers = false; // other guys shouldn't enter combat because one enemy was alarmed that it saw the player or something
            proximitySphere.requireRaycast = true;
            proximitySphere.raycastDistance = proximitySphereRange;
            proximitySphere.onlyActivePostCombat = !proximitySphereActiveBeforeCombat;
            proximitySphere.scale = new Vector3(proximitySphereRange, proximitySphereRange, proximitySphereRange);
            proximitySphereParent.SetActive(useProximitySphere);
        }
    }

    public void SetAnimatorLayerWeight(int layer, float weight) {
        // Skipped when there is no animator or the enemy is dead, so calls during teardown or
        // death do nothing.
        if (hasAnimator && isDead == false && thisAnimator.layerCount >= layer) {
            thisAnimator.SetLayerWeight(layer, weight);
        }
    }

    public void SyncChangeAnimatorController(byte[] data) {
        // Only the first byte is read; it is an index resolved by AnimatorControllerFromIndex.
        ChangeAnimatorController(AnimatorControllerFromIndex(data[0]), false);
    }

    public void ChangeAnimatorControllerIfNeeded() {
        // A non-null animatorControllerToChangeTo marks a pending change, which is applied here
        // with the flag set to true.
        if (animatorControllerToChangeTo != null) {
            ChangeAnimatorController(animatorControllerToChangeTo, true);
        }
    }
    
    public void RebindAnimatorControllerIfNeeded() {
        if (requiresRebindAnimator) {
            RebindAnimator();
        }
    }

    public bool HasCustomAppearance() {
        return appearance != null && appearance.isCustom;
    }

    /// <summary>
    /// Until ApplyAppearanceTask finishes, every renderer shows the transparent enemy material and
    /// head renderers stay hidden. The task turns the heads back on once a face is loaded.
    /// </summary>
    public void ApplyAppearance() {
        if (headRenderers != null) {
            int headRenderersLength = headRenderers.Length;
            for (int i = 0; i < headRenderersLength; ++i) {
                if (headRenderers[i]) {
                    headRenderers[i].sharedMaterial = EntityManager.Instance.transparentEnemyMaterial;
                    headRenderers[i].enabled = false;
                }
            }
        }
        if (bodyRenderers != null) {
            int bodyRenderersLength = bodyRenderers.Length;
            for (int i = 0; i < bodyRenderersLength; ++i) {
                if (bodyRenderers[i]) {
                    bodyRenderers[i].sharedMaterial = EntityManager.Instance.transparentEnemyMaterial;
                }
            }
        }
        if (bodyNonVoxelRenderers != null) {
            int bodyNonVoxelRenderersLength = bodyNonVoxelRenderers.Length;
            for (int i = 0; i < bodyNonVoxelRenderersLength; ++i) {
                if (bodyNonVoxelRenderers[i]) {
                    bodyNonVoxelRenderers[i].sharedMaterial = EntityManager.Instance.transparentEnemyMaterial;
                }
            }
        }

        if (vemc) {
            vemc.SetMaterial(EntityManager.Instance.transparentEnemyMaterial);
        }

        
        StartCoroutine(ApplyAppearanceTask());
    }

    IEnumerator ApplyAppearanceTask() { 

        // This increment is matched by the decrement at the task's end or, if the enemy is
        // destroyed first, by the one in OnDestroy.
        applyingAppearance = true;
        PTTRResourceManager.NumLoadingEnemyAppearances++;

        headMaterialGroup = new HeadMaterialGroupInstance();
        if (eAppearance == EnemyAppearance.EnumEnemyAppearance.None) {
            eAppearance = EnemyAppearance.EnumEnemyAppearance.Biker;
        }
        if (eAppearance != EnemyAppearance.EnumEnemyAppearance.None) {
            appearance = PTTRResourceManager.GetEnemyAppearance(eAppearance);
            // When random faces are enabled, each enemy has a 20% chance to use the shared
            // random-face appearance instead.
            if (EntityManager.hasRandomFace || EntityManager.allowRandomFace) {
                if (Random.value < 0.2f) {
                    appearance = EntityManager.randomFaceAppearance;
                    eAppearance = EnemyAppearance.EnumEnemyAppearance.CustomAppearance0;
                }
            }
            overrideHeadMaterial = appearance.overrideHeadMaterial;
            // Every appearance (ArenaGuard and up, so not None) takes face and body materials from
            // the appearance; None keeps what the renderers had.
            if (eAppearance >= EnemyAppearance.EnumEnemyAppearance.ArenaGuard) {
                overrideBodyMaterial = appearance.overrideBodyMaterial;
                overrideBodyMaterialNonVoxel = appearance.overrideBodyMaterialNonVoxel;
            }
            // The loop waits a frame and calls GetMaterial again as long as a body material is
            // still null and its reference has a valid runtime key. It ends once both materials
            // are filled or no valid reference remains.
            while((overrideBodyMaterial == null && appearance.overrideBodyMaterialRef != null && appearance.overrideBodyMaterialRef.RuntimeKeyIsValid()) || (overrideBodyMaterialNonVoxel == null && appearance.overrideBodyMaterialNonVoxelRef != null && appearance.overrideBodyMaterialNonVoxelRef.RuntimeKeyIsValid())) {
                if (overrideBodyMaterial == null && appearance.overrideBodyMaterialRef.RuntimeKeyIsValid()) {
                    PTTRResourceManager.GetMaterial(appearance.overrideBodyMaterialRef, out overrideBodyMaterial, false);
                } 
                if (overrideBodyMaterialNonVoxel == null && appearance.overrideBodyMaterialNonVoxelRef.RuntimeKeyIsValid()) {
                    PTTRResourceManager.GetMaterial(appearance.overrideBodyMaterialNonVoxelRef, out overrideBodyMaterialNonVoxel, false);
                }
                yield return null;
            }
            
            // Any material that could not come from a reference falls back to the one stored
            // directly on the appearance.
            if (eAppearance >= EnemyAppearance.EnumEnemyAppearance.ArenaGuard) {
                if (overrideBodyMaterial == null) {
                    overrideBodyMaterial = appearance.overrideBodyMaterial;
                }
                if (overrideBodyMaterialNonVoxel == null) {
                    overrideBodyMaterialNonVoxel = appearance.overrideBodyMaterialNonVoxel;
                }
            }
        }
        


        int headRenderersLength = headRenderers.Length;

        // The head is picked with appearanceRNG rather than UnityEngine.Random, so the choice
        // follows that generator's own sequence.
        if (overrideHeadMaterial != null && overrideHeadMaterial.Length > 0) {
            var head = overrideHeadMaterial[appearanceRNG.Range(0, overrideHeadMaterial.Length)];
            if (eAppearance >= EnemyAppearance.EnumEnemyAppearance.ArenaGuard) {
                headMaterialGroup.face = head.face;
                headMaterialGroup.faceBlink = head.faceBlink;
                headMaterialGroup.faceDead = head.faceDead;
                headMaterialGroup.faceMad = head.faceMad;
                headMaterialGroup.facePain = head.facePain;
                headMaterialGroup.faceWince = head.faceWince;
            }
            // When no body material was set and the chosen head offers random bodies, one index is
            // picked, and the face is loaded together with that body. Otherwise only the head's
            // materials are loaded.
            if (overrideBodyMaterial == null && head.randomBodyMaterials != null && head.randomBodyMaterials.Length > 0) {
                var i = appearanceRNG.Range(0, head.randomBodyMaterials.Length);
                if (eAppearance >= EnemyAppearance.EnumEnemyAppearance.ArenaGuard) {
                    headMaterialGroup.bodyVoxel = head.randomBodyMaterials[i].voxelMaterial;
                    headMaterialGroup.bodyNonVoxel = head.randomBodyMaterials[i].nonVoxelMaterial;
                }
                if (head.faceRef != null && headMaterialGroup.face == null) {
                    // we haven't loaded this one yet, do that instead
                    yield return StartCoroutine(headMaterialGroup.LoadMaterialsPlusBody(head, i));
                }
                overrideBodyMaterial = headMaterialGroup.bodyVoxel;
                overrideBodyMaterialNonVoxel = headMaterialGroup.bodyNonVoxel;
            } else {
                yield return StartCoroutine(headMaterialGroup.LoadMaterials(head));
            }

            // Head renderers hidden by ApplyAppearance are shown again with the loaded face.
            for (int i = 0; i < headRenderersLength; ++i) {
                if (headRenderers[i]) {
                    headRenderers[i].enabled = true;
                    headRenderers[i].sharedMaterial = headMaterialGroup.face;
                }
            }
            overrideHeadMaterial = null;
        }

        // For Human variants
        if (checkFemaleAppearance && headMaterialGroup.face.name.Contains(String_Female)) {
            thisSubSoundType = SubSoundType.Female;
            soundTypeParameterValues[1] = (int)thisSubSoundType;
            killedSoundTypeParameterValues[1] = (int)thisSubSoundType;
            attackSoundTypeParameterValues[1] = (int)thisSubSoundType;
            loopSoundTypeParameterValues[1] = (int)thisSubSoundType;

            if (thisSoundType == SoundType.Human || thisSoundType == SoundType.BeneathHuman) {
                var randomSoundTypeVariant = UnityEngine.Random.Range(0, SoundSettings.NumHumanFemaleSoundVariants);
                soundTypeParameterValues[2] = randomSoundTypeVariant;
                killedSoundTypeParameterValues[2] = randomSoundTypeVariant;
                attackSoundTypeParameterValues[2] = randomSoundTypeVariant;
                loopSoundTypeParameterValues[2] = randomSoundTypeVariant;
            } else if (thisSoundType == SoundType.Zombie) {
                var randomSoundTypeVariant = UnityEngine.Random.Range(0, SoundSettings.NumZombieFemaleSoundVariants);
                soundTypeParameterValues[2] = randomSoundTypeVariant;
                killedSoundTypeParameterValues[2] = randomSoundTypeVariant;
                attackSoundTypeParameterValues[2] = randomSoundTypeVariant;
                loopSoundTypeParameterValues[2] = randomSoundTypeVariant;
            }
        }

        if (SuperhotMaterials.DoSuperhot) { // reapply the material in case the headMaterialGroup.face is a ToxicInfectedBio head that overrides it
            int headRenderersLength2 = headRenderers.Length;
            for (int i = 0; i < headRenderersLength2; ++i) {
                if (headRenderers[i]) {
                    headRenderers[i].enabled = true;
                    headRenderers[i].sharedMaterial = EntityManager.Instance.superhotBody;
                }
            }
        }

        // Body materials are applied only when both the voxel and the non-voxel material exist.
        // Otherwise bodies keep the transparent placeholder set by ApplyAppearance.
        if (overrideBodyMaterial != null && overrideBodyMaterialNonVoxel != null) {
            int bodyRenderersLength = bodyRenderers.Length;
            for (int i = 0; i < bodyRenderersLength; ++i) {
                if (bodyRenderers[i]) {
                    bodyRenderers[i].sharedMaterial = overrideBodyMaterial;
                }
            }
            int bodyRenderersLength2 = bodyNonVoxelRenderers.Length;
            for (int i = 0; i < bodyRenderersLength2; ++i) {
                if (bodyNonVoxelRenderers[i]) {
                    bodyNonVoxelRenderers[i].sharedMaterial = overrideBodyMaterialNonVoxel;
                }
            }
            if (vemc) {
                if (SuperhotMaterials.DoSuperhot) {
                    vemc.SetMaterial(EntityManager.Instance.superhotBody);
                } else {
                    vemc.SetMaterial(overrideBodyMaterial);
                }
            }
            overrideBodyMaterial = null;
        }

        if (SuperhotMaterials.DoSuperhot) { // reapply the material in case the overrideBodyMaterial is a ToxicInfectedBio body that overrides it
            int bodyRenderersLength = bodyRenderers.Length;
            for (int i = 0; i < bodyRenderersLength; ++i) {
                if (bodyRenderers[i]) {
                    bodyRenderers[i].sharedMaterial = EntityManager.Instance.superhotBody;
                }
            }
            int bodyRenderersLength2 = bodyNonVoxelRenderers.Length;
            for (int i = 0; i < bodyRenderersLength2; ++i) {
                if (bodyNonVoxelRenderers[i]) {
                    bodyNonVoxelRenderers[i].sharedMaterial = EntityManager.Instance.superhotBody;
                }
            }
        }

        // The decrement happens only while the flag is still set, so it cannot be counted twice
        // with OnDestroy.
        if (applyingAppearance) {
            PTTRResourceManager.NumLoadingEnemyAppearances--;
        }
        applyingAppearance = false;
        // The face is set from the emotional state after loading, because the head materials have
        // just been replaced.
        SetFace(emotionalState == EmotionalState.Normal ? Face.Normal : Face.Angry);
    }

    public void ClientSetToExplode() {
        // A client does not run the explosion itself; it sends the request reliably to the host.
        CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Host, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_SetToExplode, CharacterManager.EmptyByteArray);
    }

    [ContextMenu("Set To Explode")]
    public void SetToExplode() {
        // canPlantBombExplode works as a one-shot latch, so repeated calls do nothing. On the host
        // the request is also forwarded to the other peers.
        if (canPlantBombExplode == false) {
            return;
        }
        canPlantBombExplode = false;
        if (NetworkManager.IsMultiplayerAndHost) {
            CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_SetToExplode, CharacterManager.EmptyByteArray);
        }
        StartCoroutine(SetToExplodeRoutine());
    }

    /// <summary>
    /// There is a half-second delay before anything changes. Death during that time, or right after
    /// it, cancels the whole setup.
    /// </summary>
    protected IEnumerator SetToExplodeRoutine() {
        float t = 0.5f;
        while (t > 0.0f) {
            t -= Time.deltaTime;
            if (IsDeadOrWillDie()) {
                yield break;
            }
            yield return null;
        }
        if (IsDeadOrWillDie()) {
            yield break;
        }
        hasCustomMaterials = true;
        // explodeTime starts at 5 seconds, and new custom-material arrays replace any earlier
        // ones.
        explodeTime = 5.0f;
        customMaterialOriginals = new Material[MaxCustomMaterials];
        customMaterials = new Material[MaxCustomMaterials];

        // The loop sound starts only once. The FMOD parameter IDs for bomb time and flash are
        // looked up by name and stored in the explosion sound parameter ID fields.
        if (hasExplosionLoopSound == false) {
            hasExplosionLoopSound = true;

            var loopSound = SoundLibrary.GetSound("PlantBombLoop");
            SoundLibrary.PrepareSound(loopSound);
            explosionLoopSound = JALVIRIOSoundManager.PlayOneShot(loopSound, transform.position, transform, 1.0f, 1.0f, 200.0f, 1.0f, true, JALVIRIOSoundManager.SoundType.Effect, true, true, PlantBombLoopParamNames, new[] { 0, (float)1 });

            if (loopSound.hasFmodEventDescription) {
                FMOD.Studio.PARAMETER_DESCRIPTION tempEventBombTime;
                loopSound.fmodEventDescription.getParameterDescriptionByName(ExplosionSoundParamName_BombTime, out tempEventBombTime);
                ExplosionSoundParamID_BombTime = tempEventBombTime.id;
                FMOD.Studio.PARAMETER_DESCRIPTION tempEventBombFlash;
                loopSound.fmodEventDescription.getParameterDescriptionByName(ExplosionSoundParamName_BombFlash, out tempEventBombFlash);
                ExplosionSoundParamID_BombFlash = tempEventBombFlash.id;
            }
        }
        // Every voxel element's renderer gets the material that GetCustomMaterial returns for its
        // current shared material.
        int voxelElementsLength = voxelElements.Length;
        for (int i = 0; i < voxelElementsLength; ++i) {
            VoxelElement vem = voxelElements[i];
            if (vem) {
                var r = vem.GetComponent<Renderer>();
                if (r) {
                    Material customMaterialOriginal = r.sharedMaterial;
                    Material customMaterial = GetCustomMaterial(customMaterialOriginal);
                    r.sharedMaterial = customMaterial;
                }
            }
        }
        if (vemc && vemc.material) {
            vemc.SetMaterial(GetCustomMaterial(vemc.material));
        }
        // Every human face state is swapped too, so blinking, pain or death faces keep the custom
        // look.
        if (isHuman) {
            headMaterialGroup.face = GetCustomMaterial(headMaterialGroup.face);
            headMaterialGroup.faceWince = GetCustomMaterial(headMaterialGroup.faceWince);
            headMaterialGroup.faceMad = GetCustomMaterial(headMaterialGroup.faceMad);
            headMaterialGroup.faceDead = GetCustomMaterial(headMaterialGroup.faceDead);
            headMaterialGroup.faceBlink = GetCustomMaterial(headMaterialGroup.faceBlink);
            headMaterialGroup.facePain = GetCustomMaterial(headMaterialGroup.facePain);
        }
    }
}
