/*
 * Collects nearby enemies that are alive and not in combat, through trigger enter and exit events,
 * and lets AlertEnemies pull them into combat when they can see the player. It exists only in
 * Beneath mode and destroys its own GameObject otherwise. Colliders on an enemy or on any of its
 * Bodyparts count as that enemy, and the list never holds duplicates.
 */
using System.Collections.Generic;
using UnityEngine;

public class NearbyEnemyTriggerBeneath : MonoBehaviour
{
    public PTTRPlayer player;

    /// <summary>
    /// Each enemy appears once, however many of its colliders are inside the trigger.
    /// </summary>
    private List<Enemy> enemies = new List<Enemy>();

    private void Start()
    {
        if (!GameManager.IsBeneath)
        {
            Destroy(gameObject);
        }
    }

    private void OnTriggerEnter(Collider otherCollider)
    {
        Enemy ene = otherCollider.GetComponent<Enemy>();
        if (ene == null)
        {
            Bodypart bp = otherCollider.GetComponent<Bodypart>();
            if (bp)
            {
                ene = bp.enemy;
            }
        }
        if (ene != null && !ene.isDead && !ene.InCombat() && !this.enemies.Contains(ene))
        {
            this.enemies.Add(ene);
        }
    }

    /// <summary>
    /// Leaving with any of its colliders removes the enemy, even if other colliders are still
    /// inside.
    /// </summary>
    private void OnTriggerExit(Collider otherCollider)
    {
        Enemy ene = otherCollider.GetComponent<Enemy>();
        if (ene == null)
        {
            Bodypart bp = otherCollider.GetComponent<Bodypart>();
            if (bp)
            {
                ene = bp.enemy;
            }
        }
        if (ene != null && this.enemies.Contains(ene))
        {
            this.enemies.Remove(ene);
        }
    }

    /// <summary>
    /// Drops dead, destroyed or already fighting enemies, skips allies, then casts a ray from each
    /// enemy's look-at point toward the player's. An enemy is alerted when nothing blocks the ray
    /// or when the blocker is within 1 unit of the player. For example, at 8 units, a hit at 7.5
    /// still alerts, but a hit at 5 does not. Alerted enemies are removed from the list.
    /// </summary>
    public void AlertEnemies()
    {
        int enemyCount = this.enemies.Count;
        for (int i = 0; i < enemyCount; i++)
        {
            Enemy ene = this.enemies[i];
            if (!ene || ene.isDead || ene.InCombat())
            {
                // Stepping the index back after removal keeps the next enemy from being skipped.
                this.enemies.Remove(ene);
                i--;
                enemyCount--;
                continue;
            }

            if (ene.LikesPlayer())
            {
                continue;
            }

            Vector3 point = ene.GetTargetLookAtPosition();
            Vector3 ray = player.GetTargetLookAtPosition() - point;
            float logicOnIfDistanceToPlayerGreaterThanThis = ray.magnitude;
            if (!Physics.Raycast(point, ray / logicOnIfDistanceToPlayerGreaterThanThis,
                out RaycastHit hit, logicOnIfDistanceToPlayerGreaterThanThis, LayerManager.StaticAndDynamicDefaultAndDoorMask)
                || (logicOnIfDistanceToPlayerGreaterThanThis - hit.distance) < 1)//The distance to player is less than 1, they're right on the edge and might have slid
            {
                // The host or single player starts combat directly, while clients go through the
                // client-side call.
                if (NetworkManager.IsSinglePlayerOrHost)
                {
                    ene.StartCombat(0.3f, true);
                }
                else
                {
                    ene.StartCombatFromClient(0.3f, true);
                }
                this.enemies.Remove(ene);
                i--;
                enemyCount--;
            }
        }
    }
}
