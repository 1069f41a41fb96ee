/*
 * Reports a player hit for a bullet's parent weapon. While the weapon's currentHitForce is
 * positive, the first contact on a PTTRPlayer zeroes that force and, if an Enemy holds the weapon,
 * calls BulletHitPlayer.
 */
using UnityEngine;

public class EnemyBulletHandler : MonoBehaviour
{
    public Bullet bullet;

    public void OnCollisionEnter(Collision collisionInfo)
    {
        if (bullet.parentWeapon.currentHitForce > 0f)
        {
            int contactCount = collisionInfo.contactCount;

            for (int i = 0; i < contactCount; i++)
            {
                ContactPoint contactPoint = collisionInfo.GetContact(i);
                PTTRPlayer player = contactPoint.otherCollider.GetComponent<PTTRPlayer>();
                if (player)
                {
                    // Zeroing the weapon's hit force stops later collisions from reporting again
                    // until something raises it.
                    bullet.parentWeapon.currentHitForce = 0f;

                    if (bullet.parentWeapon.characterHolding is Enemy)
                    {
                        ((Enemy)bullet.parentWeapon.characterHolding).BulletHitPlayer(player);
                    }
                    break;
                }
            }
        }
    }
}
