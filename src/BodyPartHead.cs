/*
 * Head part that marks itself as the head and runs the base hit handling first. It may then
 * trigger a face-clutch reaction and spawn mouth blood on the side the hit came from. A full
 * explosion tells the enemy its head blew up before the shared explosion logic runs.
 */
using UnityEngine;

public class BodyPartHead : Bodypart
{
	public GameObject neckBlood;

	public GameObject explodeBlood;

	public float knockOffForce = 500f;

	/// <summary>
	/// Negative infinity lets the first low hit always qualify for a face clutch.
	/// </summary>
	private float faceClutchTime = float.NegativeInfinity;

	private const float MinTimeBetweenFaceClutch = 30f;

	public bool blackBlood;

	public Transform mouthBloodLeft;

	public Transform mouthBloodRight;

	protected override void OnEnable()
	{
		base.OnEnable();
		isHead = true;
	}

	public override void CopyFrom(Bodypart copyPart)
	{
		base.CopyFrom(copyPart);
		BodyPartHead bodyPartHead = (BodyPartHead)copyPart;
		neckBlood = bodyPartHead.neckBlood;
		explodeBlood = bodyPartHead.explodeBlood;
		knockOffForce = bodyPartHead.knockOffForce;
		severed = bodyPartHead.severed;
	}

	public override void Hit(float damage, Vector3 hitFromPoint, Vector3 hitPoint, Vector3 hitNormal, float knockbackForce, float impactAnimationAmount, WeaponBase weapon, bool noWeaponPlayerAttack = false)
	{
		base.Hit(damage, hitFromPoint, hitPoint, hitNormal, knockbackForce, impactAnimationAmount, weapon, noWeaponPlayerAttack);
		if (severed || enemy.isDead || enemy.IsKnockedDown)
		{
			return;
		}
		Vector3 localHitFrom = base.transform.InverseTransformPoint(hitFromPoint);
		// A weapon that hurts the face and is not thrown triggers a clutch every time. Otherwise
		// only a hit from below local y -0.3 qualifies, at most once every 30 seconds.
		if (!noWeaponPlayerAttack && ((!weapon.thrown && weapon.hurtsFace) || (Time.time - faceClutchTime > MinTimeBetweenFaceClutch && localHitFrom.y < -0.3f)))
		{
			faceClutchTime = Time.time;
			enemy.FaceClutchReaction();
		}
		// Mouth blood needs mouthBloodLeft. A hit from positive local x spawns at the left anchor;
		// any other hit spawns at the right anchor.
		if (!mouthBloodLeft)
		{
			return;
		}
		if (localHitFrom.x > 0f)
		{
			// blackBlood takes priority over bloodType. Orange is the only colour with its own
			// mouth blood here; every other type uses the regular kind.
			if (!blackBlood)
			{
				if (bloodType == EntityManager.BloodType.Orange)
				{
					EntityManager.CreateLocalBloodPoolObject(BloodSpurtSoundBasic.BloodPoolType.MouthBlood_Orange, mouthBloodLeft.position, mouthBloodLeft.rotation);
				}
				else
				{
					EntityManager.CreateLocalBloodPoolObject(BloodSpurtSoundBasic.BloodPoolType.MouthBlood, mouthBloodLeft.position, mouthBloodLeft.rotation);
				}
			}
			else
			{
				EntityManager.CreateLocalBloodPoolObject(BloodSpurtSoundBasic.BloodPoolType.MouthBlood_Black, mouthBloodLeft.position, mouthBloodLeft.rotation);
			}
		}
		else if (!blackBlood)
		{
			if (bloodType == EntityManager.BloodType.Orange)
			{
				EntityManager.CreateLocalBloodPoolObject(BloodSpurtSoundBasic.BloodPoolType.MouthBlood_Orange, mouthBloodRight.position, mouthBloodRight.rotation);
			}
			else
			{
				EntityManager.CreateLocalBloodPoolObject(BloodSpurtSoundBasic.BloodPoolType.MouthBlood, mouthBloodRight.position, mouthBloodRight.rotation);
			}
		}
		else
		{
			EntityManager.CreateLocalBloodPoolObject(BloodSpurtSoundBasic.BloodPoolType.MouthBlood_Black, mouthBloodRight.position, mouthBloodRight.rotation);
		}
	}

	[ContextMenu("Explode")]
	public void Explode()
	{
		Explode(0f, 0f, base.transform.position);
	}

	public override void Explode(float forceMin, float forceMax, Vector3 explosionCenter, bool keepSkeleton = false, bool keepBrain = false, float sizeModifier = 1f, float keepAmount = 0f)
	{
		// HeadExploded runs before the base call, so it still runs if the base returns early for a
		// missing voxel element.
		if (keepAmount == 0f)
		{
			enemy.HeadExploded();
		}
		base.Explode(forceMin, forceMax, explosionCenter, keepSkeleton, keepBrain, sizeModifier, keepAmount);
	}
}
