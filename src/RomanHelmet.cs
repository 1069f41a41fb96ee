/*
 * Turns weapon hits on a helmet into enemy reactions, with a 0.75-second cooldown, using the same
 * checks on the Bodypart and its enemy. Combat always starts through StartCombat. Collision hits
 * animate only when their direction passes a world-z test. Trigger hits always animate, at a
 * random nearby point.
 */
using UnityEngine;

public class RomanHelmet : MonoBehaviour
{
    private Bodypart bodypart;

    private void Start()
    {
        bodypart = GetComponentInParent<Bodypart>();
    }

    const float MinTimeBetweenReactions = 0.75F;
    float lastReactionTime;

    void OnCollisionEnter(Collision collisionInfo)
    {
        if (Time.time - lastReactionTime > MinTimeBetweenReactions)
        {
            // This tests collisionInfo.gameObject, not the collider's own object.
            if (collisionInfo.gameObject.layer == LayerManager.VoxelWeaponLayer)
            {
                if (bodypart && !bodypart.severed && bodypart.enemy && !bodypart.enemy.isDead && collisionInfo.contactCount > 0)
                {
                    ContactPoint contact = collisionInfo.GetContact(0);
                    // Placed one unit out from the contact along the contact normal.
                    Vector3 contactPoint = contact.point + contact.normal;

                    // Combat starts even when the direction test below rejects the animation and
                    // leaves the cooldown untouched.
                    if (!bodypart.enemy.inCombat)
                    {
                        EntityManager.StartCombat();
                        bodypart.enemy.StartCombat(0f, true, 15f);
                    }

                    // Only points whose direction from the helmet has a world z below 0.4 animate,
                    // and only those reset the cooldown.
                    if ((contactPoint - transform.position).normalized.z < 0.4f)
                    {
                        lastReactionTime = Time.time;
                        bodypart.enemy.AnimateImpact(true, false, 0.4f, contactPoint, 0f, 0);
                    }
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
                        bodypart.enemy.StartCombat(0f, true, 15f);
                    }

                    // A trigger gives no contact point, so a random point one unit from the helmet
                    // is used.
                    bodypart.enemy.AnimateImpact(true, false, 0.4f, transform.position + Random.onUnitSphere, 0f, 0);
                }
            }
        }
    }

}
