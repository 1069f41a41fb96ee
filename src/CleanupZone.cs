/*
 * Disposes of whatever enters this trigger. The local player dies, loses health or is sent back to
 * a safe spot depending on the area, while networked players and cameras are ignored. Enemies and
 * body parts go through DestroyEnemy. Anything else is destroyed unless it belongs to a player or
 * camera, is a held or static Weapon, or sits under a level editor primitive.
 */
using UnityEngine;
using System.Collections.Generic;

public class CleanupZone : MonoBehaviour
{
    /// <summary>
    /// Enemies already killed here, so an enemy whose several colliders enter the zone has Kill
    /// called only once.
    /// </summary>
    private List<Enemy> enemies = new List<Enemy>();

    private void OnTriggerEnter(Collider otherCollider)
    {
        PTTRPlayer playerAtCollider = otherCollider.gameObject.GetComponent<PTTRPlayer>();
        NetPlayerModel otherNetPlayer = otherCollider.gameObject.GetComponent<NetPlayerModel>();
        var cameraAtCollider = otherCollider.gameObject.GetComponent<Camera>();

        // Any player, networked player model or camera returns here, so the destruction below
        // never touches them.
        if (playerAtCollider || otherNetPlayer || cameraAtCollider)
        {
            if (playerAtCollider)
            {
                // Outside Beneath a fall always kills; inside it, area 3 kills, area 4 costs
                // health and other areas only reset position.
                if (!GameManager.IsBeneath)
                {
                    playerAtCollider.SetHealth(0f);
                }
                else if (Beneath.CurrentArea == 3)
                {
                    playerAtCollider.deathMethod = PTTRPlayer.DeathMethod.ISLFall;
                    playerAtCollider.SetHealth(0f);
                }
                else if (Beneath.CurrentArea == 4)
                {
                    playerAtCollider.deathMethod = PTTRPlayer.DeathMethod.TRIFall;
                    // Each fall removes 0.34 health; from 1.0 that goes 0.66, 0.32, then -0.02, so
                    // the third fall kills and no reset follows.
                    playerAtCollider.SubtractHealth(0.34f);
                    if (playerAtCollider.health > 0f)
                    {
                        playerAtCollider.ResetToMostRecentValidPosition();
                    }
                }
                else
                {
                    playerAtCollider.ResetToMostRecentValidPosition();
                }
            }
            return;
        }
        else if (DestroyEnemy(otherCollider))
        {
            return;
        }

        if (!(otherCollider.gameObject.GetComponentInParent<PTTRPlayer>() == null) || !(otherCollider.gameObject.GetComponentInParent<PTTRCamera>() == null))
        {
            return;
        }

        Rigidbody attachedRigidbody = otherCollider.attachedRigidbody;
        // An object with a Rigidbody is removed whole by destroying the Rigidbody's GameObject.
        if (attachedRigidbody && attachedRigidbody.gameObject.GetComponentInParent<PTTRPlayer>() == null && attachedRigidbody.gameObject.GetComponentInParent<PTTRCamera>() == null)
        {
            bool isHeldWeapon = false;
            Weapon weapon = otherCollider.gameObject.GetComponentInParent<Weapon>();
            if (weapon && (weapon.isStaticNonWeapon || weapon.held))
            {
                isHeldWeapon = true;
            }
            if (!isHeldWeapon && otherCollider.gameObject.GetComponentInParent<LevelEditorPrimitive>())
            {
                isHeldWeapon = true;
            }
            if (!isHeldWeapon)
            {
                Object.Destroy(attachedRigidbody.gameObject);
            }
            return;
        }

        bool specialCase = false;
        Weapon weapon2 = otherCollider.gameObject.GetComponentInParent<Weapon>();
        if (weapon2 && (weapon2.isStaticNonWeapon || weapon2.held))
        {
            specialCase = true;
        }
        if (!specialCase && otherCollider.gameObject.GetComponentInParent<LevelEditorPrimitive>())
        {
            specialCase = true;
        }
        if (!specialCase)
        {
            Object.Destroy(otherCollider.gameObject);
        }
    }

    /// <summary>
    /// Returns true when the collider belonged to an enemy or body part; lookups only happen on the
    /// host or in single player.
    /// </summary>
    private bool DestroyEnemy(Collider other)
    {
        bool result = false;
        Enemy enemy = null;
        if (NetworkManager.IsSinglePlayerOrHost)
        {
            enemy = other.GetComponentInParent<Enemy>();
        }
        if (enemy && !enemies.Contains(enemy))
        {
            enemy.Kill(enemy.RecentlyDamagedByPlayer());
            enemies.Add(enemy);
            result = true;
        }
        else
        {
            Bodypart bodypart = null;
            if (NetworkManager.IsSinglePlayerOrHost)
            {
                bodypart = other.GetComponentInParent<Bodypart>();
            }
            if (bodypart)
            {
                // A severed part no longer kills its enemy, but it is still destroyed below and
                // still counts as handled.
                if (bodypart.enemy && !bodypart.severed && !enemies.Contains(bodypart.enemy))
                {
                    bodypart.enemy.Kill(bodypart.enemy.RecentlyDamagedByPlayer());
                    enemies.Add(bodypart.enemy);
                }
                if (bodypart && bodypart.gameObject)
                {
                    Object.Destroy(bodypart.gameObject);
                }
                result = true;
            }
        }
        return result;
    }
}
