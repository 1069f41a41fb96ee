/*
 * Gives a solid, non-voxel part a hit test against voxel weapons and bullets through its own
 * collider, and reports each hit back to the weapon that struck it. Awake and Start derive a
 * bounding radius from a sphere or box collider. OnEnable, LateUpdate and the disable and destroy
 * handlers keep the part registered in SpatialPartitioning, with spZone holding its last zone.
 * WeaponHit is the entry point: it skips weapons that are neither held nor thrown and weapons held
 * by this part's own enemy. It then runs one of four geometric tests, chosen by collider shape and
 * the weapon's test mode, and on a hit calls HitHardElement, stops any bullet and may play a
 * throttled block sound.
 */
using System;
using UnityEngine;

/*
 * This is a small script that acts as a hitbox for a weapon collider hitting another weapon collider
 * when all you can get is the collider.
 */
public class HardElementHitCollider : MonoBehaviour, VoxelWeaponHittable
{
	/// <summary>
	/// Caches the collider and a first radius taken from its unscaled size, which Start later
	/// rescales. For a box of size (2,2,1) the magnitude is 3, so the radius is 1.5. Any other
	/// collider shape falls back to a radius of 1.
	/// </summary>
	private void Awake()
	{
		this.localPosition = base.transform.localPosition;
		this.localRotation = base.transform.localRotation;
		this.thisCollider = base.GetComponent<Collider>();
		// ignoreCollisionWith must be assigned, though an empty array is fine; each listed
		// collider stops colliding physically with this one.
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
			this.radius = boxCollider.size.magnitude * 0.5f;
			this.usesBoxCollider = true;
			return;
		}
		this.radius = 1f;
	}

	/// <summary>
	/// Recomputes the radius in world units using the transform's scale. A box of size (2,2,1) with
	/// lossyScale (2,1,1) scales to (4,2,1), whose magnitude is about 4.58, giving a radius of
	/// about 2.29.
	/// </summary>
	private void Start()
	{
		if (!this.usesBoxCollider)
		{
			SphereCollider sphereCollider = this.thisCollider as SphereCollider;
			if (sphereCollider)
			{
				// Only the x component of lossyScale is used, so this matches the world-space
				// sphere only under uniform scale.
				this.radius = sphereCollider.radius * base.transform.lossyScale.x;
				return;
			}
		}
		else
		{
			BoxCollider boxCollider = this.thisCollider as BoxCollider;
			if (boxCollider)
			{
				this.radius = Vector3.Scale(base.transform.lossyScale, boxCollider.size).magnitude * 0.5f;
			}
		}
	}

	/// <summary>
	/// Registers with the partitioning first, then marks the part hittable.
	/// </summary>
	private void OnEnable()
	{
		SpatialPartitioning.UpdateHardElementHitCollider(this);
		this.active = true;
	}

	private void OnDisable()
	{
		this.active = false;
		// An spZone of -1 means no zone is recorded, so removal is skipped. Resetting it
		// afterwards stops a later OnDestroy from removing the same entry a second time.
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
	/// Re-registers every frame so the partitioning follows the part as it moves.
	/// </summary>
	private void LateUpdate()
	{
		SpatialPartitioning.UpdateHardElementHitCollider(this);
	}

	/// <summary>
	/// Returns true only when a hit was registered. Both collider branches share the same three
	/// gates: the weapon has a parent weapon, that weapon is held or thrown, and its holder is not
	/// this part's enemy.
	/// </summary>
	public bool WeaponHit(VoxelWeapon voxelWeapon)
	{
		WeaponBase parentWeapon = voxelWeapon.parentWeapon;
		if (!this.usesBoxCollider)
		{
			if (voxelWeapon.hasParentWeapon && (parentWeapon.held || parentWeapon.thrown) && (this.enemy == null || this.enemy != parentWeapon.characterHolding))
			{
				Vector3 position = base.transform.position;
				// Point-line mode treats the weapon as the segment from its previous to its
				// current position. It hits when that segment passes closer to this center than
				// the two radii combined, and comparing squared distances avoids square roots.
				// With radius 0.5 and damageRadius 0.25, hitRadiusSqr is 0.5625, so a closest
				// distance of 0.7 (0.49 squared) hits.
				if (voxelWeapon.usePointLineTest)
				{
					Vector3 currentPosition = voxelWeapon.CurrentPosition;
					Vector3 previousPosition = voxelWeapon.PreviousPosition;
					float radius = this.radius;
					float hitRadiusSqr = (radius + voxelWeapon.damageRadius) * (radius + voxelWeapon.damageRadius);
					Vector3 closestPoint = PrideTor.ClosestPointOnLineSegment(previousPosition, currentPosition, position);
					if (PrideTor.DistanceSqr(position, closestPoint) < hitRadiusSqr)
					{
						parentWeapon.HitHardElement(this, parentWeapon.minDamage, closestPoint, (previousPosition - position).normalized);
						if (voxelWeapon.hasBullet)
						{
							voxelWeapon.bullet.PlayProjectileHit(WeaponSoundData.GetProjectileHitValues(voxelWeapon.bullet.soundType, false, this.soundSurface, true));
							voxelWeapon.bullet.hitForce = 0f;
							voxelWeapon.bullet.DestroyNextFrame();
						}
						// Allows at most one block sound per 0.2 seconds. If the last one played
						// at 5.0, a hit at 5.15 stays silent and a hit at 5.25 plays.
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
					// The four test points are handled as a quad, split along the diagonal from
					// point 0 to point 3 into two triangles. Whichever triangle's closest point is
					// nearer decides the hit.
					Vector3[] testPoints = voxelWeapon.TriangleTestPoints();
					Vector3 hitOrigin;
					// Sets the reference for the hit direction: the midpoint of points 0 and 1 for
					// a melee weapon, or point 0 alone for a bullet.
					if (!voxelWeapon.hasBullet)
					{
						hitOrigin = testPoints[0] * 0.5f + testPoints[1] * 0.5f;
					}
					else
					{
						hitOrigin = testPoints[0];
					}
					float radius = this.radius;
					float hitRadiusSqr = (radius + voxelWeapon.damageRadius) * (radius + voxelWeapon.damageRadius);
					Vector3 closestPointA = PrideTor.ClosestPointOnTriangle(position, testPoints[0], testPoints[3], testPoints[2]);
					Vector3 closestPointB = PrideTor.ClosestPointOnTriangle(position, testPoints[0], testPoints[1], testPoints[3]);
					float distanceSqrA = PrideTor.DistanceSqr(position, closestPointA);
					float distanceSqrB = PrideTor.DistanceSqr(position, closestPointB);
					Vector3 closestPoint;
					float closestDistanceSqr;
					if (distanceSqrA < distanceSqrB)
					{
						closestPoint = closestPointA;
						closestDistanceSqr = distanceSqrA;
					}
					else
					{
						closestPoint = closestPointB;
						closestDistanceSqr = distanceSqrB;
					}
					if (closestDistanceSqr < hitRadiusSqr)
					{
						parentWeapon.HitHardElement(this, parentWeapon.minDamage, closestPoint, (hitOrigin - position).normalized);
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
			// Box tests run in the box's local space, where the collider is an axis-aligned box
			// centred on the origin with half extents of size/2. The hit point is then mapped back
			// to world space.
			Vector3 position2 = base.transform.position;
			BoxCollider boxCollider = this.thisCollider as BoxCollider;
			if (voxelWeapon.usePointLineTest)
			{
				Vector3 currentPosition = voxelWeapon.CurrentPosition;
				Vector3 previousPosition = voxelWeapon.PreviousPosition;
				// Keeps the world-space previous position for the hit direction, because the
				// points below are converted to local space.
				Vector3 fromPosition = previousPosition;
				currentPosition = base.transform.InverseTransformPoint(currentPosition);
				previousPosition = base.transform.InverseTransformPoint(previousPosition);
				Vector3 halfExtents = boxCollider.size * 0.5f;
				// Converts damageRadius to local units by dividing by lossyScale.x, then adds it
				// to every half extent so the ray is tested against a box grown by the weapon's
				// radius. For example, a damageRadius of 0.5 at scale 2 adds 0.25 per axis.
				float localDamageRadius = voxelWeapon.damageRadius / base.transform.lossyScale.x;
				halfExtents.x += localDamageRadius;
				halfExtents.y += localDamageRadius;
				halfExtents.z += localDamageRadius;
				Vector3 lbound = -halfExtents;
				Vector3 hitPoint = default(Vector3);
				float hitDistance = 0f;
				// Splits the motion into a unit direction and a length, so the ray test covers
				// exactly the distance travelled this step.
				Vector3 direction = currentPosition - previousPosition;
				float travelDistance = direction.magnitude;
				direction /= travelDistance;
				if (PrideTor.AABBRayIntersection(previousPosition, direction, travelDistance, lbound, halfExtents, ref hitDistance, ref hitPoint))
				{
					Vector3 worldHitPoint = base.transform.TransformPoint(hitPoint);
					parentWeapon.HitHardElement(this, parentWeapon.minDamage, worldHitPoint, (fromPosition - position2).normalized);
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
				// Without point-line mode the weapon is a blade running from its position along
				// its Up vector for damageHeight. Its sweep is approximated by four base-to-tip
				// rays: at the previous pose, the current pose, and poses one and two thirds of
				// the way between.
				Vector3 baseCurrent = voxelWeapon.CurrentPosition;
				Vector3 tipCurrent = voxelWeapon.CurrentPosition + voxelWeapon.CurrentUp * voxelWeapon.damageHeight;
				Vector3 basePrevious = voxelWeapon.PreviousPosition;
				Vector3 tipPrevious = voxelWeapon.PreviousPosition + voxelWeapon.PreviousUp * voxelWeapon.damageHeight;
				Vector3 fromPosition2;
				if (!voxelWeapon.hasBullet)
				{
					fromPosition2 = basePrevious * 0.5f + tipPrevious * 0.5f;
				}
				else
				{
					fromPosition2 = basePrevious;
				}
				baseCurrent = base.transform.InverseTransformPoint(baseCurrent);
				tipCurrent = base.transform.InverseTransformPoint(tipCurrent);
				basePrevious = base.transform.InverseTransformPoint(basePrevious);
				tipPrevious = base.transform.InverseTransformPoint(tipPrevious);
				Vector3 halfExtents = boxCollider.size * 0.5f;
				Vector3 lbound2 = -halfExtents;
				Vector3 hitPoint = default(Vector3);
				float hitDistance = 0f;
				Vector3 direction = tipPrevious - basePrevious;
				float previousLength = direction.magnitude;
				direction /= previousLength;
				Vector3 direction2 = tipCurrent - baseCurrent;
				float currentLength = direction2.magnitude;
				direction2 /= currentLength;
				Vector3 fromPosition3 = Vector3.LerpUnclamped(basePrevious, baseCurrent, 0.33f);
				Vector3 direction3 = Vector3.LerpUnclamped(tipPrevious, tipCurrent, 0.33f) - fromPosition3;
				float thirdLength = direction3.magnitude;
				direction3 /= thirdLength;
				Vector3 fromPosition4 = Vector3.LerpUnclamped(basePrevious, baseCurrent, 0.66f);
				Vector3 direction4 = Vector3.LerpUnclamped(tipPrevious, tipCurrent, 0.66f) - fromPosition4;
				float twoThirdsLength = direction4.magnitude;
				direction4 /= twoThirdsLength;
				// The OR stops at the first ray that intersects, so hitPoint holds that ray's hit.
				if (PrideTor.AABBRayIntersection(basePrevious, direction, previousLength, lbound2, halfExtents, ref hitDistance, ref hitPoint) || PrideTor.AABBRayIntersection(baseCurrent, direction2, currentLength, lbound2, halfExtents, ref hitDistance, ref hitPoint) || PrideTor.AABBRayIntersection(fromPosition3, direction3, thirdLength, lbound2, halfExtents, ref hitDistance, ref hitPoint) || PrideTor.AABBRayIntersection(fromPosition4, direction4, twoThirdsLength, lbound2, halfExtents, ref hitDistance, ref hitPoint))
				{
					hitPoint = base.transform.TransformPoint(hitPoint);
					// Here the hit direction runs from the blade's previous midpoint (or its
					// previous base, for a bullet) to the world hit point, not from the collider's
					// center.
					parentWeapon.HitHardElement(this, parentWeapon.minDamage, hitPoint, (fromPosition2 - hitPoint).normalized);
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
	/// This part is not a voxel element, so GetVoxelElement returns null and only the center and
	/// radius describe its bounds.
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
	/// False from OnDisable or OnDestroy until OnEnable runs again.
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

	/// <summary>
	/// Weapons held by this character never hit the part; when it is null, any holder can.
	/// </summary>
	public Enemy enemy;

	public WeaponHitImpact weaponHitImpact;

	public EnemyGhost ghost;

	public Collider[] ignoreCollisionWith;

	public SoundSurface.SurfaceType soundSurface = SoundSurface.SurfaceType.Metal;

	public WeaponSoundData.BlockSound soundBlock = WeaponSoundData.BlockSound.MetalLarge;

	public bool playBlockSoundOnHit;

	private const float blockSoundFrequency = 0.2f;

	/// <summary>
	/// Time of the last block sound, compared against Time.time using the 0.2 second window.
	/// </summary>
	private float lastBlockSound;

	/// <summary>
	/// This class only ever resets the value to -1, which it treats as not registered in any zone.
	/// </summary>
	[NonSerialized]
	public int spZone = -1;

	[NonSerialized]
	public Vector3 previousSPUpdatePosition = new Vector3(-1000f, 200f, 100f);

	private float radius;
}
