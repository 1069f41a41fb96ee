/*
 * Base hooks for weapon effects: every virtual method is empty, so subclasses override only the
 * events they react to.
 */
using System;
using UnityEngine;

//parent class for all weapon effects, should never be used directly
public class WeaponEffect : MonoBehaviour
{
    /// <summary>
    /// Not serialized, so it is not saved with the component and must be assigned at runtime before
    /// hooks read it.
    /// </summary>
    [NonSerialized]
    public Weapon weapon;

    public virtual void Init()
    {

    }

    public virtual void PostSpawn(Weapon weapon)
    {

    }

    public virtual void Attack()
    {

    }

    public virtual void Swing()
    {
        
    }
    
    public virtual void Thrust()
    {
        
    }

    public virtual void Throw()
    {

    }

    public virtual void Drop()
    {

    }

    public virtual void Break()
    {

    }

    public virtual void PlayerPickUp()
    {

    }

    public virtual void EnemyPickUp()
    {

    }

}
