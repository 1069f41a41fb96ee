/*
 * Makes a trigger collider act as a switch that toggles or sets a list of logic triggers when a
 * player enters it, or leaves it if triggerWhenEnter is off. It can also kill enemies or
 * CharacterManager.player on contact. In multiplayer, a client's Trigger sends an RFC to the host.
 * The host checks that the zone is enabled and, for onlyActivePostCombat, that combat has started,
 * then relays the call to the other peers, and each receiver applies the logic changes. On the
 * host or single player, Start can hold the collider off until combat starts and can fire the zone
 * when combat begins.
 */
using System.Collections;
using TNet;
using UnityEngine;

[RequireComponent(typeof(TNObject))]
public class LogicTriggerZone : MonoBehaviour
{
    public LogicTrigger[] logics;
    public bool onlyActivePostCombat;
    public bool triggerWhenCombatStarts;
    public bool triggerWhenEnter = true;
    public bool toggleLogic = true;
    public bool setsLogicsToOn = true;
    public bool worksOnce;

    public bool killsEnemies;
    public bool killsPlayers;

    private TNObject tnObject;

    private void Awake()
    {
        // Forces this object's collider to be a trigger on the EnemyCollide layer, so a Collider
        // must be present here.
        tnObject = GetComponent<TNObject>();

        Collider myCollider = GetComponent<Collider>();
        myCollider.isTrigger = true;
        myCollider.gameObject.layer = LayerMask.NameToLayer("EnemyCollide");
    }

    private IEnumerator Start()
    {
        // Only single player or the host waits for combat, so on clients the collider keeps its
        // configured state.
        if (!NetworkManager.IsSinglePlayerOrHost) 
            yield break;

        if (onlyActivePostCombat || triggerWhenCombatStarts)
        {
            if (onlyActivePostCombat)
                GetComponent<Collider>().enabled = false;

            while (!EntityManager.EveryoneIsAngry)
                yield return null;

            if (onlyActivePostCombat)
                GetComponent<Collider>().enabled = true;

            if (triggerWhenCombatStarts)
                Trigger();
        }
    }

    public void Trigger()
    {
        // A disabled zone, including a worksOnce zone that has already fired, ignores Trigger.
        if (!enabled)
            return;

        if (NetworkManager.IsSinglePlayerOrHost)
        {
            // Single player or the host applies the zone directly. A client asks the host, which
            // runs the RFC below.
            PlayerEnteredTrigger(NetworkManager.PlayerID);
        }
        else
        {
            NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Host, false, null, tnObject, PTTRNet.RFC_PlayerEnteredLogicTriggerZone, new object[] { NetworkManager.PlayerID });
        }
    }

    /// <summary>
    /// Runs directly on single player or the host, and as an RFC on the host and other peers. The
    /// enabled and post-combat checks run only in the host-or-single-player branch.
    /// </summary>
    [RFC(47)]
    void PlayerEnteredTrigger(ulong playerID)
    {
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            if (!enabled || (onlyActivePostCombat && !EntityManager.EveryoneIsAngry))
                return;

            // Receivers skip the host-only branch, so they apply the logic without relaying it
            // again.
            if (NetworkManager.IsMultiplayer)
            {
                //Tell everyone to trigger
                NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_PlayerEnteredLogicTriggerZone, new object[] { NetworkManager.PlayerID });

            }
        }

        if (logics != null)
        {
            int count = logics.Length;
            for (int i = 0; i < count; i++)
            {
                if (logics[i])
                {
                    // Toggle flips each logic. Otherwise every logic is set to setsLogicsToOn.
                    if (toggleLogic)
                    {
                        logics[i].Toggle();
                    }
                    else
                    {
                        logics[i].Set(setsLogicsToOn);
                    }
                }
            }
        }

        // Disabling the component makes later Trigger calls return early.
        if (worksOnce)
        {
            enabled = false;
        }
    }

    void OnTriggerEnter(Collider otherCollider)
    {
        if (triggerWhenEnter)
        {
            // Any collider carrying PTTRPlayer fires the zone. killsPlayers then sets
            // CharacterManager.player's health to 0 on the peer that saw the contact.
            if (otherCollider.GetComponent<PTTRPlayer>())
            {
                Trigger();

                if (killsPlayers)
                {
                    CharacterManager.player.SetHealth(0f, true);
                }
            }
            else if (NetworkManager.IsSinglePlayerOrHost && killsEnemies)
            {
                // Enemies are killed only on single player or the host. The Enemy is found on the
                // collider's parents, falling back to a Bodypart's enemy, and dead enemies are
                // left alone.
                Enemy e = otherCollider.GetComponentInParent<Enemy>();

                if (e)
                {
                    if (!e.isDead)
                    {
                        e.Kill(e.RecentlyDamagedByPlayer());
                    }
                }
                else
                {
                    Bodypart bodypart = otherCollider.GetComponentInParent<Bodypart>();
                
                    if (bodypart && bodypart.enemy && !bodypart.enemy.isDead)
                    {
                        bodypart.enemy.Kill(bodypart.enemy.RecentlyDamagedByPlayer());
                    }
                }
            }
        }
    }

    void OnTriggerExit(Collider otherCollider)
    {
        // Mirrors OnTriggerEnter for zones with triggerWhenEnter off, so they fire when something
        // leaves instead.
        if (!triggerWhenEnter)
        {
            if (otherCollider.GetComponent<PTTRPlayer>())
            {
                Trigger();
                if (killsPlayers)
                {
                    CharacterManager.player.SetHealth(0f, true);
                }
            }
            else if (NetworkManager.IsSinglePlayerOrHost && killsEnemies)
            {
                Enemy e = otherCollider.GetComponentInParent<Enemy>();

                if (e)
                {
                    if (!e.isDead)
                    {
                        e.Kill(e.RecentlyDamagedByPlayer());
                    }
                }
                else
                {
                    Bodypart bodypart = otherCollider.GetComponentInParent<Bodypart>();

                    if (bodypart && bodypart.enemy && !bodypart.enemy.isDead)
                    {
                        bodypart.enemy.Kill(bodypart.enemy.RecentlyDamagedByPlayer());
                    }
                }
            }
        }
    }
}
