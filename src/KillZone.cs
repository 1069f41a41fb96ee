/*
 * Kills what enters this trigger and can add a splash effect. Bullets are ignored. On the host or
 * in single player, enemies are killed once each and their body parts are destroyed. A living
 * player dies or, in one Beneath level, is reset to safety. Splashes sit at a fixed height and are
 * mirrored to other clients through SyncSplash.
 */
using UnityEngine;
using TNet;

public class KillZone : MonoBehaviour
{
    public bool killPlayer = true;

    public bool blackScreenOnPlayerKill = true;

    public bool killEnemies = true;

    public GameObject splash;

    public bool triWater;

    public bool firLava;

    private TNObject tnObject;

    /// <summary>
    /// Enemies already killed here, so Kill runs once per enemy even when several of its colliders
    /// enter.
    /// </summary>
    private System.Collections.Generic.List<Enemy> enemies = new System.Collections.Generic.List<Enemy>();

    private void OnEnable()
    {
        tnObject = GetComponent<TNObject>();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.GetComponent<Bullet>())
        {
            return;
        }
        Enemy enemy = null;
        // Enemy lookups only run on the host or in single player, so clients skip straight to the
        // player check.
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            enemy = other.GetComponentInParent<Enemy>();
        }
        if (enemy && !enemies.Contains(enemy))
        {
            // The splash goes where the hips are when the enemy has them, otherwise at the enemy's
            // root.
            Vector3 enemyPosition = enemy.transform.position;
            if (enemy.hips)
            {
                enemyPosition = enemy.hipsTransform.position;
            }
            enemy.Kill(enemy.RecentlyDamagedByPlayer());
            if (splash)
            {
                // Height is forced to -0.2 so the splash sits at the same level wherever the enemy
                // was.
                enemyPosition.y = -0.2f;
                Object.Instantiate(splash, enemyPosition, splash.transform.rotation);
                JALVIRIOSoundManager.PlayOneShot("EnemySplash", enemyPosition);
                if (NetworkManager.IsMultiplayer)
                {
                    NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_SyncSplash, new object[1] { enemyPosition });
                }
            }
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
            if (bodypart.enemy && !enemies.Contains(bodypart.enemy))
            {
                Vector3 bodypartEnemyPosition = bodypart.enemy.transform.position;
                if (bodypart.enemy.hips)
                {
                    bodypartEnemyPosition = bodypart.enemy.hipsTransform.position;
                }
                bodypart.enemy.Kill(bodypart.enemy.RecentlyDamagedByPlayer());
                if (splash)
                {
                    bodypartEnemyPosition.y = -0.2f;
                    Object.Instantiate(splash, bodypartEnemyPosition, splash.transform.rotation);
                    JALVIRIOSoundManager.PlayOneShot("EnemySplash", bodypartEnemyPosition);
                    if (NetworkManager.IsMultiplayer)
                    {
                        NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_SyncSplash, new object[1] { bodypartEnemyPosition });
                    }
                }
                enemies.Add(bodypart.enemy);
            }
            // The body part is destroyed even when its enemy was already killed or it has none.
            if (bodypart && bodypart.gameObject)
            {
                Object.Destroy(bodypart.gameObject);
            }
            return;
        }
        PTTRPlayer player = other.GetComponent<PTTRPlayer>();
        if (!player || !(player.health > 0f))
        {
            return;
        }
        Vector3 position = player.transform.position;
        if (splash)
        {
            JALVIRIOSoundManager.PlayOneShot2D("EnemySplash", position);
        }
        {
            // In area 5, level 1, outside the boss fight, the player is only moved back to the
            // last valid position; elsewhere they die, and the death method records lava or water.
            if (Beneath.CurrentArea == 5 && Beneath.CurrentLevel == 1 && !Beneath.InBossFight)
            {
                CharacterManager.player.ResetToMostRecentValidPosition();
            }
            else
            {
                player.SetHealth(0f);
                if (firLava)
                {
                    CharacterManager.player.deathMethod = PTTRPlayer.DeathMethod.BloodLava;
                }
                else if (triWater)
                {
                    CharacterManager.player.deathMethod = PTTRPlayer.DeathMethod.TricksterWater;
                }
                position.y = -0.2f;
            }
        }
        // Single player may black out the screen; in multiplayer the splash position goes to the
        // others, at -0.2 height only when the player was killed.
        if (NetworkManager.IsSinglePlayer && blackScreenOnPlayerKill)
        {
            player.BlackScreen();
        }
        else if (NetworkManager.IsMultiplayer && splash)
        {
            NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, tnObject, PTTRNet.RFC_SyncSplash, new object[1] { position });
        }
    }

    /// <summary>
    /// Runs on other clients to reproduce a splash; senders only call it when splash is set.
    /// </summary>
    [RFC(115)]
    private void SyncSplash(Vector3 position)
    {
        Object.Instantiate(splash, position, splash.transform.rotation);
        JALVIRIOSoundManager.PlayOneShot("EnemySplash", position);
    }
}
