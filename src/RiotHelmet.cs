/*
 * Turns weapon hits on a helmet into enemy reactions. A collision or trigger with an object on the
 * voxel weapon layer starts combat if the enemy is not yet in combat, and then plays an impact
 * animation. This happens at most once every 0.75 seconds. Nothing happens if the Bodypart found
 * at Start is missing or severed, or if its enemy is missing or dead. On a multiplayer client that
 * is not the host, combat starts through StartCombatFromClient instead.
 */
using UnityEngine;

public class RiotHelmet : MonoBehaviour
{
    private Bodypart bodypart;

    private void Start()
    {
        bodypart = GetComponentInParent<Bodypart>();
    }

    const float MinTimeBetweenReactions = 0.75F;
    /// <summary>
    /// This starts at 0, so no hit reacts until game time passes 0.75 seconds.
    /// </summary>
    float lastReactionTime;

    void OnCollisionEnter(Collision collisionInfo)
    {
        if (Time.time - lastReactionTime > MinTimeBetweenReactions)
        {
            // Tests the layer of the object that owns the collider that was hit.
            if( collisionInfo.collider.gameObject.layer == LayerManager.VoxelWeaponLayer)
            {
                if (bodypart && !bodypart.severed && bodypart.enemy && !bodypart.enemy.isDead && collisionInfo.contactCount > 0)
                {
                    // The cooldown is stamped before reacting, so hits in the next 0.75 seconds
                    // are ignored.
                    lastReactionTime = Time.time;
                    ContactPoint contact = collisionInfo.GetContact(0);

                    if (!bodypart.enemy.inCombat)
                    {
                        EntityManager.StartCombat();

                        if (NetworkManager.IsMultiplayerAndNotHost)
                        {
                            bodypart.enemy.StartCombatFromClient(0f, true, 15f, true);
                        }
                        else
                        {
                            bodypart.enemy.StartCombat(0f, true, 15f);
                        }
                    }

                    // The impact point is placed one unit out from the contact point along the
                    // contact normal.
                    bodypart.enemy.AnimateImpact(true, false, 0.4f, contact.point + contact.normal, 0f, 0);
                }
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (Time.time - lastReactionTime > MinTimeBetweenReactions)
        {
            if (other.gameObject.layer == LayerManager.VoxelWeaponLayer)
            {
                if (bodypart && !bodypart.severed && bodypart.enemy && !bodypart.enemy.isDead)
                {
                    lastReactionTime = Time.time;

                    if (!bodypart.enemy.inCombat)
                    {
                        EntityManager.StartCombat();

                        if (NetworkManager.IsMultiplayerAndNotHost)
                        {
                            bodypart.enemy.StartCombatFromClient(0f, true, 15f, true);
                        }
                        else
                        {
                            bodypart.enemy.StartCombat(0f, true, 15f);
                        }
                    }

                    // A trigger gives no contact point, so a random point one unit from the helmet
                    // is used.
                    bodypart.enemy.AnimateImpact(true, false, 0.4f, transform.position + Random.onUnitSphere, 0f, 0);
                }
            }
        }
    }

}
