/*
 * Drives a gremlin that never fights: when combat starts it plays a startle animation, waits 1.2
 * seconds and runs to the farthest of five walkable points it tests. After a random 8–13 seconds,
 * or once fewer than 3 units of path remain, it opens a portal ahead of itself, heads for a point
 * past it and deletes itself. Each hit drops part of its gold and energy, and entangling freezes
 * its navigation and animation until it is released. Deletion is sent to clients as a sub-state
 * byte of 1, which makes them delete their copy too.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Beebyte.Obfuscator;
using Pathfinding;
using Pathfinding.RVO;
using Rewired;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering.PostProcessing;
using Random = UnityEngine.Random;

public class EnemyGremlin : EnemyBeneathMelee
{
    [Header("Gremlin")]

    public GameObject sack;

    /// <summary>
    /// The four axis directions tested in StartRunning alongside the direction away from the
    /// player.
    /// </summary>
    private static UnityEngine.Vector3[] TestDirections = new Vector3[4]{Vector3.forward, Vector3.right, Vector3.left, Vector3.back};

    #region init

    protected override void SubclassEnemyInit()
    {
        isHuman = false;
        applyAppearance = false;
        deployed = false;
        thisAnimator = beAnimator;
        avoidPlayer = false;
        chasePlayer = false;

        // Each gremlin gets its own vanish time between 8 and 13 seconds, which only counts down
        // during combat.
        timeUntilVanish = Random.Range(8.0f, 13.0f);
    }

    public override bool WillMoveBeforeCombat()
    {
        return false;
    }

    protected override void SubclassEnemyCleanup()
    {
    }

    /// <summary>
    /// Remembers whether it was already stopped so that unentangling restarts movement only when it
    /// was moving before; completes any off-mesh link and clears the path before disabling the
    /// agent.
    /// </summary>
    protected override void SubclassEntangle()
    {
        wasStoppedBeforeEntangle = stopped;
        if (stopped == false)
        {
            StopMoving(true);
        }
        if (navMeshAgent)
        {
            if (wasOnOffMeshLink)
            {
                navMeshAgent.CompleteLinkTraversal();
                wasOnOffMeshLink = false;
            }
            if (navSeeker)
            {
                navSeeker.ReleaseClaimedPath();
            }
            navMeshAgent.ClearPath();
            navMeshAgent.enabled = false;
            navAgentActivated = false;
        }
        if (rvoController)
        {
            rvoController.enabled = false;
        }
        // Animator speed 0 freezes the pose while entangled.
        thisAnimator.speed = 0f;
    }

    // this let's the gremlin start moving again
    protected override void SubclassUnentangle()
    {
        thisAnimator.speed = 1f;
        if (wasStoppedBeforeEntangle == false)
        {
            StartMoving();
        }
        if (rvoController)
        {
            rvoController.enabled = true;
        }
        if (navMeshAgent)
        {
            navMeshAgent.enabled = true;
        }
        navAgentActivated = true;
        // Resumes the run toward the flee point chosen in StartRunning.
        SetDestination(pointToRunTo);
    }

    private float timeUntilVanish = 10.0f;
    #endregion

    #region updates

    /// <summary>
    /// Runs only in combat, in single player or on the host, and while not entangled; it returns
    /// false in every case, so it never reports an attack.
    /// </summary>
    protected override bool SubclassUpdate()
    {
        if (inCombat && NetworkManager.IsSinglePlayerOrHost && isEntangled == false)
        {
            timeUntilVanish -= Time.deltaTime;

            if (createdPortal == false && HasPath() && RemainingPathDistance() < 3.0f)
            {
                // 0.299 is just under the 0.3 portal threshold, so the portal opens this frame and
                // the gremlin deletes itself about 0.3 seconds later.
                timeUntilVanish = 0.299f; //exit portal after we reached our destination
            }

            if (createdPortal == false && timeUntilVanish < 0.3f)
            {
                createdPortal = true;
                // The portal is placed 2.2 units ahead and raised 0.7, and the gremlin is sent to
                // a walkable point 5 units ahead, past the portal.
                Vector3 entryPoint = ModuleLevelGenerator.GetNearestWalkablePoint(transform.localPosition + transform.forward * 2.2f) + Vector3.up * 0.7f;
                Vector3 exitPoint = ModuleLevelGenerator.GetNearestWalkablePoint(transform.localPosition + transform.forward * 5.0f);

                EntityManager.CreateGremlinPortal(entryPoint, transform.localRotation);

                SetDestination(exitPoint);
            }

            if (timeUntilVanish <= 0.0f)
            {
                DeleteGremlin();
            }
        }

        return false;
    }

    private bool createdPortal;
    private Vector3 pointToRunTo;
    private bool startedRunning;
    private bool wasStoppedBeforeEntangle = false;
    #endregion

    protected override float SubclassDamageResponse(float amount, Vector3 hitPoint, Vector3 hitDirectionLocal, Vector3 force)
    {
        // Each hit releases at most 50 gold and 1 energy of what is left; with goldDropAmount 120,
        // successive hits drop 50, 50, 20, then nothing.
        var amountOfGoldToDrop = Mathf.Min(goldDropAmount - goldAlreadyDropped, 50);
        goldAlreadyDropped += amountOfGoldToDrop;

        if (amountOfGoldToDrop > 0)
        {
            EntityManager.SpawnGold(transform.localPosition, amountOfGoldToDrop);
        }


        var amountOfEnergyToDrop = Mathf.Min(energyDropAmount - energyAlreadyDropped, 1);

        energyAlreadyDropped += amountOfEnergyToDrop;

        // The host syncs the full drop data, while a client sends only this hit's amounts.
        if (NetworkManager.IsMultiplayerAndHost)
        {
            SyncEnemyBeneathData();
        }
        else if (NetworkManager.IsMultiplayerAndNotHost)
        {
            ClientSyncEnemyBeneathDataDelta(amountOfGoldToDrop, amountOfEnergyToDrop);
        }

        if (amountOfEnergyToDrop > 0)
        {
            EntityManager.SpawnEnergy(transform.localPosition, amountOfEnergyToDrop);
        }

        return amount;
    }

    /// <summary>
    /// In single player or on the host it first tells clients to delete their copy, then frees any
    /// weapon it had claimed.
    /// </summary>
    public void DeleteGremlin()
    {
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            var data = new byte[1];
            data[0] = 1;
            CharacterManager.SendEnemyPacket(true, NetworkManager.SendTarget.Others, null, enemyIndex, PTTRNet.RFCEP_RELIABLE_EnemySubStateSync, data);
        }

        if (weaponToPickUp)
        {
            weaponToPickUp.claimed = false;
            weaponToPickUp = null;
        }

        // The isDead check makes repeated calls harmless after the first one.
        if (isDead) return;

        isDead = true;

        if (navMeshAgent)
        {
            // Destroys the whole GameObject that holds the nav agent, not only the component, then
            // disables this script and queues it for removal.
            Destroy(navMeshAgent.gameObject);
        }
        if (thisRigidbody)
        {
            Destroy(thisRigidbody);
        }

        enabled = false;
        EnemyManager.EnemiesToDestroy.Add(this);

    }

    public override void ClientSyncSubState(byte[] data)
    {
        if (data[0] == 1)
        {
            DeleteGremlin();
        }
    }

    public override void StartCombat(float transitionTime = 0.3f, bool sync = true, float alertRange = 15f)
    {
        if (inCombat == false && isDead == false)
        {
            CharacterManager.EnemyStartedCombat(this);
            if (deployed)
            {
                Deploy();
            }
            inCombat = true;
            if (hasPlayedIdleSound)
            {
                loopSoundTypeParameterValues[3] = 1.0f;
                idleSound.FMODSetParameter(parameterLoopInCombatId, loopSoundTypeParameterValues[3]);
            }
            // Only single player or the host startles the gremlin and starts its run; clients
            // follow through state sync.
            if (NetworkManager.IsSinglePlayerOrHost)
            {
                SetAnimationTrigger(AnimationStartle);
                StartCoroutine(StartRunning());
            }

            if (sync)
            {
                SyncEnemyState();
            }

            // alert ALL enemies near this one because they are beneath
            if (GameManager.IsBeneath)
            {
                if (alertRange > 2.0f)
                {
                    AlertEnemiesInRange(alertRange);
                }
            }
        }
    }

    /// <summary>
    /// The 1.2-second delay pauses while entangled and is abandoned if the gremlin dies.
    /// </summary>
    private IEnumerator StartRunning()
    {
        var delay = 1.2f;

        var t = delay;

        while (t > 0.0f)
        {
            if (isEntangled == false)
            {
                t -= Time.deltaTime;
            }

            if (isDead)
            {
                yield break;
            }

            yield return null;
        }

        if (IsDeadOrWillDie())
        {
            yield break;
        }

        if (rvoController)
        {
            rvoController.enabled = true;
        }
        if (navMeshAgent)
        {
            navMeshAgent.enabled = true;
        }
        navAgentActivated = true;

        startedRunning = true;

        var directionFromPlayer = this.transform.localPosition - CharacterManager.player.GetTargetPosition();
        directionFromPlayer.y = 0.0f;
        directionFromPlayer.Normalize();

        // Flees from the local player, not from its target: it first tries a point 150 units
        // directly away, snapped to the nearest walkable spot.
        pointToRunTo = ModuleLevelGenerator.GetNearestWalkablePoint(this.transform.localPosition + directionFromPlayer * 150.0f);

        var furthestDistance = PrideTor.Distance(pointToRunTo, this.transform.localPosition);

        // Each axis direction is tested 140 units out; if the away point snaps to 20 units away
        // but the forward one reaches 90, the forward point is used.
        for (int i = 0; i < 4; ++i)
        {
            var otherTest = ModuleLevelGenerator.GetNearestWalkablePoint(this.transform.localPosition + TestDirections[i] * 140.0f);

            var otherDistance = PrideTor.Distance(otherTest, this.transform.localPosition);

            if (otherDistance > furthestDistance)
            {
                furthestDistance = otherDistance;
                pointToRunTo = otherTest;
            }
        }

        SetDestination(pointToRunTo);
    }

    #region animation

    protected static readonly int AnimationSpeedZ = Animator.StringToHash("SpeedZ");
    protected static readonly int AnimationStartle = Animator.StringToHash("Startle");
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
            if (sqrMagnitude < 0.01f)
            {
                if (thisAnimator.isInitialized)
                {
                    // Both branches give 1 once running has started and 0 before, whatever the
                    // actual speed.
                    animatorVelocity = startedRunning ? 1f : 0f;
                    thisAnimator.SetFloat(Enemy.AnimationVelocity, animatorVelocity);
                }
            }
            else
            {
                if (thisAnimator.isInitialized)
                {
                    animatorVelocity = startedRunning ? 1f : 0f;
                    thisAnimator.SetFloat(Enemy.AnimationVelocity, animatorVelocity);
                }
            }
            if (hasPlayedIdleSound)
            {
                // The loop sound's moving parameter uses a 0.1 squared-speed threshold, separate
                // from the animator's.
                loopSoundTypeParameterValues[4] = sqrMagnitude < 0.1f ? 0f : 1f;
                idleSound.FMODSetParameter(parameterLoopMovingId, loopSoundTypeParameterValues[4]);
            }
        }
    }

    protected override void SubclassDoKill()
    {
        // Only the sack object is destroyed on death.
        Destroy(sack);
    }
    #endregion
}
