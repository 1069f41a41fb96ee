using System;
using UnityEngine;

/*
 * This is a small script that acts as a hitbox for a weapon collider hitting another weapon collider
 * when all you can get is the collider.
 */
public class HardElementHitCollider : MonoBehaviour, VoxelWeaponHittable
{
	/// <summary>
	/// Caches the local pose and collider. The radius set here comes from the unscaled collider, so
	/// GetRadius is usable before Start rescales it.
	/// </summary>
	private void Awake()
	{
		this.localPosition = base.transform.localPosition;
		this.localRotation = base.transform.localRotation;
		this.thisCollider = base.GetComponent<Collider>();
		for (int i = 0; i < this.ignoreCollisionWith.Length; i++)
		{
			Physics.IgnoreCollision(this.thisCollider, this.ignoreCollisionWith[i]);
		}
		SphereCollider sphereCollider = this.thisCollider as SphereCollider;
		if (sphereCollider != null)
		{
			this.radius = sphereCollider.radius;
			return;
		}
		BoxCollider boxCollider = this.thisCollider as BoxCollider;
		if (boxCollider != null)
		{
			// The box radius is the half-diagonal. For example, size (2,2,1) gives magnitude 3 and
			// a radius of 1.5.
			this.radius = boxCollider.size.magnitude * 0.5f;
			this.usesBoxCollider = true;
			return;
		}
		// Collider types other than sphere or box fall back to a radius of 1.
		this.radius = 1f;
	}

	/// <summary>
	/// Start rescales the radius by world scale. The sphere uses only the x scale, so radius 0.5 at
	/// scale x 2 gives 1.
	/// </summary>
	private void Start()
	{
		if (!this.usesBoxCollider)
		{
			SphereCollider sphereCollider = this.thisCollider as SphereCollider;
			if (sphereCollider)
			{
				this.radius = sphereCollider.radius * base.transform.lossyScale.x;
				return;
			}
		}
		else
		{
			BoxCollider boxCollider = this.thisCollider as BoxCollider;
			if (boxCollider)
			{
				// For example, size (2,2,1) scaled by (2,2,2) becomes (4,4,2), with magnitude 6
				// and a radius of 3.
				this.radius = Vector3.Scale(base.transform.lossyScale, boxCollider.size).magnitude * 0.5f;
			}
		}
	}

	private void OnEnable()
	{
		SpatialPartitioning.UpdateHardElementHitCollider(this);
		this.active = true;
	}

	/// <summary>
	/// An spZone of -1 means the collider is not registered. Resetting it stops a later OnDisable
	/// or OnDestroy from removing it twice.
	/// </summary>
	private void OnDisable()
	{
		this.active = false;
		if (this.spZone != -1)
		{
			SpatialPartitioning.RemoveHardElementHitCollider(this.spZone, this);
			this.spZone = -1;
		}
	}

	private void OnDestroy()
	{
		this.active = false;
		if (this.spZone != -1)
		{
			SpatialPartitioning.RemoveHardElementHitCollider(this.spZone, this);
			this.spZone = -1;
		}
	}

	/// <summary>
	/// Re-registering every frame keeps the partition zone in step with movement.
	/// </summary>
	private void LateUpdate()
	{
		SpatialPartitioning.UpdateHardElementHitCollider(this);
	}

	/// <summary>
	/// Returns true when the weapon's path this frame touches the element. The hit goes to the
	/// parent weapon at minDamage. Only held or thrown weapons count, and never one held by the
	/// character in enemy.
	/// </summary>
	public bool WeaponHit(VoxelWeapon voxelWeapon)
	{
		WeaponBase parentWeapon = voxelWeapon.parentWeapon;
		if (!this.usesBoxCollider)
		{
			if (voxelWeapon.hasParentWeapon && (parentWeapon.held || parentWeapon.thrown) && (this.enemy == null || this.enemy != parentWeapon.characterHolding))
			{
				Vector3 position = base.transform.position;
				if (voxelWeapon.usePointLineTest)
				{
					Vector3 currentPosition = voxelWeapon.CurrentPosition;
					Vector3 previousPosition = voxelWeapon.PreviousPosition;
					float radius = this.radius;
					// Squared distances are compared, so no square root is needed. For example,
					// radius 0.5 plus damageRadius 0.1 gives a threshold of 0.36.
					float num = (radius + voxelWeapon.damageRadius) * (radius + voxelWeapon.damageRadius);
					Vector3 vector = PrideTor.ClosestPointOnLineSegment(previousPosition, currentPosition, position);
					if (PrideTor.DistanceSqr(position, vector) < num)
					{
						// The hit direction points from the element centre towards the weapon's
						// previous position.
						parentWeapon.HitHardElement(this, parentWeapon.minDamage, vector, (previousPosition - position).normalized);
						if (voxelWeapon.hasBullet)
						{
							// A projectile is stopped: it plays its surface hit, loses its force
							// and is removed next frame.
							voxelWeapon.bullet.PlayProjectileHit(WeaponSoundData.GetProjectileHitValues(voxelWeapon.bullet.soundType, false, this.soundSurface, true));
							voxelWeapon.bullet.hitForce = 0f;
							voxelWeapon.bullet.DestroyNextFrame();
						}
						// The 0.2 second cooldown matches blockSoundFrequency. Hits inside that
						// window stay silent but still count.
						if (this.playBlockSoundOnHit && this.lastBlockSound < Time.time - 0.2f)
						{
							this.lastBlockSound = Time.time;
							JALVIRIOSoundManager.PlayOneShotSimple(WeaponSoundData.SoundWeaponBlock, base.transform.position, base.transform, true, WeaponSoundData.WeaponBlockParams, WeaponSoundData.GetBlockValues(this.soundBlock, 0f, false), false, false, null);
						}
						return true;
					}
				}
				else
				{
					Vector3[] array = voxelWeapon.TriangleTestPoints();
					Vector3 vector2;
					if (!voxelWeapon.hasBullet)
					{
						// For melee, the direction starts at the midpoint of the first two test
						// points; a bullet uses the first point.
						vector2 = array[0] * 0.5f + array[1] * 0.5f;
					}
					else
					{
						vector2 = array[0];
					}
					float radius2 = this.radius;
					float num2 = (radius2 + voxelWeapon.damageRadius) * (radius2 + voxelWeapon.damageRadius);
					Vector3 vector3 = PrideTor.ClosestPointOnTriangle(position, array[0], array[3], array[2]);
					Vector3 vector4 = PrideTor.ClosestPointOnTriangle(position, array[0], array[1], array[3]);
					float num3 = PrideTor.DistanceSqr(position, vector3);
					float num4 = PrideTor.DistanceSqr(position, vector4);
					Vector3 vector5;
					float num;
					if (num3 < num4)
					{
						vector5 = vector3;
						num = num3;
					}
					else
					{
						vector5 = vector4;
						num = num4;
					}
					if (num < num2)
					{
						parentWeapon.HitHardElement(this, parentWeapon.minDamage, vector5, (vector2 - position).normalized);
						if (voxelWeapon.hasBullet)
						{
							voxelWeapon.bullet.PlayProjectileHit(WeaponSoundData.GetProjectileHitValues(voxelWeapon.bullet.soundType, false, this.soundSurface, true));
							voxelWeapon.bullet.hitForce = 0f;
							voxelWeapon.bullet.DestroyNextFrame();
						}
						if (this.playBlockSoundOnHit && this.lastBlockSound < Time.time - 0.2f)
						{
							this.lastBlockSound = Time.time;
							JALVIRIOSoundManager.PlayOneShotSimple(WeaponSoundData.SoundWeaponBlock, base.transform.position, base.transform, true, WeaponSoundData.WeaponBlockParams, WeaponSoundData.GetBlockValues(this.soundBlock, 0f, false), false, false, null);
						}
						return true;
					}
				}
			}
		}
		else if (voxelWeapon.hasParentWeapon && (parentWeapon.held || parentWeapon.thrown) && (this.enemy == null || this.enemy != parentWeapon.characterHolding))
		{
			Vector3 position2 = base.transform.position;
			BoxCollider boxCollider = this.thisCollider as BoxCollider;
			if (voxelWeapon.usePointLineTest)
			{
				Vector3 vector6 = voxelWeapon.CurrentPosition;
				Vector3 vector7 = voxelWeapon.PreviousPosition;
				Vector3 fromPosition = vector7;
				// The test runs in the box's local space so the box is axis-aligned. The
				// damageRadius is divided by the x scale to give local units, and then it grows
				// every half-extent.
				vector6 = base.transform.InverseTransformPoint(vector6);
				vector7 = base.transform.InverseTransformPoint(vector7);
				Vector3 vector8 = boxCollider.size * 0.5f;
				float num5 = voxelWeapon.damageRadius / base.transform.lossyScale.x;
				vector8.x += num5;
				vector8.y += num5;
				vector8.z += num5;
				Vector3 lbound = -vector8;
				Vector3 vector9 = default(Vector3);
				float num6 = 0f;
				Vector3 direction5 = vector6 - vector7;
				float num13 = direction5.magnitude;
				// The normalized direction plus the length limits the ray to the distance
				// travelled this frame.
				direction5 /= num13;
				if (PrideTor.AABBRayIntersection(vector7, direction5, num13, lbound, vector8, ref num6, ref vector9))
				{
					// The hit point comes back from local space into world space.
					Vector3 vector10 = base.transform.TransformPoint(vector9);
					parentWeapon.HitHardElement(this, parentWeapon.minDamage, vector10, (fromPosition - position2).normalized);
					if (voxelWeapon.hasBullet)
					{
						voxelWeapon.bullet.PlayProjectileHit(WeaponSoundData.GetProjectileHitValues(voxelWeapon.bullet.soundType, false, this.soundSurface, true));
						voxelWeapon.bullet.hitForce = 0f;
						voxelWeapon.bullet.DestroyNextFrame();
					}
					if (this.playBlockSoundOnHit && this.lastBlockSound < Time.time - 0.2f)
					{
						this.lastBlockSound = Time.time;
						JALVIRIOSoundManager.PlayOneShotSimple(WeaponSoundData.SoundWeaponBlock, base.transform.position, base.transform, true, WeaponSoundData.WeaponBlockParams, WeaponSoundData.GetBlockValues(this.soundBlock, 0f, false), false, false, null);
					}
					return true;
				}
			}
			else
			{
				// The blade is four rays from base to tip: previous, current, and two in between
				// at 0.33 and 0.66, so a fast swing is caught between frames.
				Vector3 vector11 = voxelWeapon.CurrentPosition;
				Vector3 vector12 = voxelWeapon.CurrentPosition + voxelWeapon.CurrentUp * voxelWeapon.damageHeight;
				Vector3 vector13 = voxelWeapon.PreviousPosition;
				Vector3 vector14 = voxelWeapon.PreviousPosition + voxelWeapon.PreviousUp * voxelWeapon.damageHeight;
				Vector3 fromPosition2;
				if (!voxelWeapon.hasBullet)
				{
					fromPosition2 = vector13 * 0.5f + vector14 * 0.5f;
				}
				else
				{
					fromPosition2 = vector13;
				}
				vector11 = base.transform.InverseTransformPoint(vector11);
				vector12 = base.transform.InverseTransformPoint(vector12);
				vector13 = base.transform.InverseTransformPoint(vector13);
				vector14 = base.transform.InverseTransformPoint(vector14);
				// This branch tests the bare box and does not grow it by damageRadius.
				Vector3 vector15 = boxCollider.size * 0.5f;
				Vector3 lbound2 = -vector15;
				Vector3 vector16 = default(Vector3);
				float num12 = 0f;
				Vector3 direction = vector14 - vector13;
				float num8 = direction.magnitude;
				direction /= num8;
				Vector3 direction2 = vector12 - vector11;
				float num9 = direction2.magnitude;
				direction2 /= num9;
				Vector3 fromPosition3 = Vector3.LerpUnclamped(vector13, vector11, 0.33f);
				Vector3 direction3 = Vector3.LerpUnclamped(vector14, vector12, 0.33f) - fromPosition3;
				float num10 = direction3.magnitude;
				direction3 /= num10;
				Vector3 fromPosition4 = Vector3.LerpUnclamped(vector13, vector11, 0.66f);
				Vector3 direction4 = Vector3.LerpUnclamped(vector14, vector12, 0.66f) - fromPosition4;
				float num11 = direction4.magnitude;
				direction4 /= num11;
				if (PrideTor.AABBRayIntersection(vector13, direction, num8, lbound2, vector15, ref num12, ref vector16) || PrideTor.AABBRayIntersection(vector11, direction2, num9, lbound2, vector15, ref num12, ref vector16) || PrideTor.AABBRayIntersection(fromPosition3, direction3, num10, lbound2, vector15, ref num12, ref vector16) || PrideTor.AABBRayIntersection(fromPosition4, direction4, num11, lbound2, vector15, ref num12, ref vector16))
				{
					vector16 = base.transform.TransformPoint(vector16);
					// The direction runs from the world hit point towards the swing's origin.
					parentWeapon.HitHardElement(this, parentWeapon.minDamage, vector16, (fromPosition2 - vector16).normalized);
					if (voxelWeapon.hasBullet)
					{
						voxelWeapon.bullet.PlayProjectileHit(WeaponSoundData.GetProjectileHitValues(voxelWeapon.bullet.soundType, false, this.soundSurface, true));
						voxelWeapon.bullet.hitForce = 0f;
						voxelWeapon.bullet.DestroyNextFrame();
					}
					if (this.playBlockSoundOnHit && this.lastBlockSound < Time.time - 0.2f)
					{
						this.lastBlockSound = Time.time;
						JALVIRIOSoundManager.PlayOneShotSimple(WeaponSoundData.SoundWeaponBlock, base.transform.position, base.transform, true, WeaponSoundData.WeaponBlockParams, WeaponSoundData.GetBlockValues(this.soundBlock, 0f, false), false, false, null);
					}
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// This element is never voxel based, so GetVoxelElement returns null.
	/// </summary>
	public bool IsVoxelElement()
	{
		return false;
	}

	public VoxelElement GetVoxelElement()
	{
		return null;
	}

	public Vector3 GetWorldCenter()
	{
		return base.transform.position;
	}

	public float GetRadius()
	{
		return this.radius;
	}

	/// <summary>
	/// This stays false from OnDisable until the next OnEnable.
	/// </summary>
	public bool IsHittable()
	{
		return this.active;
	}

	private Vector3 localPosition;

	private Quaternion localRotation;

	public float damageMod = 1f;

	private Collider thisCollider;

	private bool usesBoxCollider;

	private bool active;

	public Enemy enemy;

	public WeaponHitImpact weaponHitImpact;

	public EnemyGhost ghost;

	public Collider[] ignoreCollisionWith;

	public SoundSurface.SurfaceType soundSurface = SoundSurface.SurfaceType.Metal;

	public WeaponSoundData.BlockSound soundBlock = WeaponSoundData.BlockSound.MetalLarge;

	public bool playBlockSoundOnHit;

	private const float blockSoundFrequency = 0.2f;

	private float lastBlockSound;

	[NonSerialized]
	public int spZone = -1;

	[NonSerialized]
	public Vector3 previousSPUpdatePosition = new Vector3(-1000f, 200f, 100f);

	private float radius;
}
