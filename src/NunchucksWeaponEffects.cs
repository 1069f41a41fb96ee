/*
 * Pushes the nunchucks' end stick along the holder's facing on each attack; the other overridden
 * events do nothing.
 */
using UnityEngine;

public class NunchucksWeaponEffects : WeaponEffect
{
    public Rigidbody nunchucksEndStick;
    public float force = 40.0f;

    public override void Attack()
    {
        // Requires weapon and its holding character to be set.
        Vector3 dir = weapon.characterHolding.GetTransform().forward;
        nunchucksEndStick.AddForce(dir * force);
    }
    
    public override void Swing()
    {
        
    }

    public override void Thrust()
    {
        
    }

    public override void Throw()
    {

    }

    public override void Drop()
    {

    }

    public override void PlayerPickUp()
    {

    }

    public override void EnemyPickUp()
    {

    }
}
