/*
 * Damages players standing in the trigger and, on single player or host, strips and kills enemies
 * that touch it. Each enemy is handled once and shard lords are exempt. A collider that resolves
 * to a Bodypart is tried through its enemy. On a blood-tendril level, the first TrappedGiantMage
 * reached that way is killed once. Trigger colliders are ignored.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyPursuerTrigger : MonoBehaviour
{
    private bool doneTrappedGiantMage;

    /// <summary>
    /// Enemies already killed here; blocks repeat kills when more colliders of the same body enter.
    /// </summary>
    private List<Enemy> enemies = new List<Enemy>();

    private void OnTriggerEnter(Collider other)
    {
        if (other.isTrigger)
        {
            return;
        }

        Enemy enemy = null;
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            enemy = other.GetComponentInParent<Enemy>();
        }

        if (enemy && !enemy.shardLord && !enemies.Contains(enemy))
        {
            KillEnemy(enemy);
            enemies.Add(enemy);
            return;
        }

        Bodypart bodypart = null;
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            bodypart = other.GetComponentInParent<Bodypart>();
        }

        if (bodypart)
        {
            if (bodypart.enemy && !bodypart.enemy.shardLord && !bodypart.enemy.IsDeadOrWillDie() && !enemies.Contains(bodypart.enemy))
            {
                KillEnemy(bodypart.enemy);
                this.enemies.Add(bodypart.enemy);
                return;
            }
            if (!doneTrappedGiantMage && Beneath.LevelIsBloodTendril)
            {
                TrappedGiantMage trapped = other.GetComponentInParent<TrappedGiantMage>();
                if (trapped)
                {
                    doneTrappedGiantMage = true;
                    if (NetworkManager.IsSinglePlayerOrHost)
                    {
                        trapped.Kill();
                    }
                }
            }
        }
    }
    private void OnTriggerStay(Collider other)
    {
        if (other.isTrigger)
        {
            return;
        }

        PTTRPlayer player = other.GetComponent<PTTRPlayer>();
        if (player && player.health > 0f)
        {
            player.deathMethod = PTTRPlayer.DeathMethod.Pursuer;
            // Runs each physics step and is not gated on host, so health drops by 1.5 per second
            // of contact.
            player.SubtractHealth(Time.fixedDeltaTime * 1.5f);
        }
    }
    private void KillEnemy(Enemy enemy)
    {
        // Drops are zeroed and killedByPursuer is set before RemoveAllNonBone runs.
        enemy.goldDropAmount = 0;
        enemy.energyDropAmount = 0;
        enemy.killedByPursuer = true;
        enemy.RemoveAllNonBone(true);
    }
}
