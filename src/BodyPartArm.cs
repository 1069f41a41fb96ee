/*
 * Arm part that passes hits on to its parent part while attached. On first severing, it makes a
 * living enemy react to losing that arm, or a dying one drop its weapon.
 */
using UnityEngine;

public class BodyPartArm : Bodypart
{
	public Bodypart parentBodyPart;

	public bool leftArm;

	protected override void OnEnable()
	{
		base.OnEnable();
	}

	public override void CopyFrom(Bodypart copyPart)
	{
		base.CopyFrom(copyPart);
		BodyPartArm bodyPartArm = (BodyPartArm)copyPart;
		parentBodyPart = bodyPartArm.parentBodyPart;
	}

	public override void Hit(float damage, Vector3 hitFromPoint, Vector3 hitPoint, Vector3 hitNormal, float knockbackForce, float impactAnimationAmount, WeaponBase weapon, bool noWeaponPlayerAttack = false)
	{
		if (!severed && parentBodyPart != null)
		{
			parentBodyPart.Hit(damage, hitFromPoint, hitPoint, hitNormal, knockbackForce, impactAnimationAmount, weapon, noWeaponPlayerAttack);
		}
		else
		{
			// Once the arm is severed or has no parent, it handles the hit itself. Half the
			// enemy's velocity is passed in place of the original hit origin.
			base.Hit(damage, enemy.Velocity * 0.5f, hitPoint, hitNormal, knockbackForce, impactAnimationAmount, weapon, noWeaponPlayerAttack);
		}
	}

	public override void Severing()
	{
		if (!severed)
		{
			severed = true;
			if (enemy)
			{
				if (!enemy.IsDeadOrWillDie())
				{
					enemy.ArmCutReaction(leftArm);
				}
				else
				{
					enemy.DropWeapon();
				}
			}
		}
	}
}
