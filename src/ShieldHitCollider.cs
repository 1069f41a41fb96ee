/*
 * Lets a shield held by a non-player character block voxel weapons and bullets through a box
 * collider. Awake and Start size a bounding radius from the box, and OnEnable, FixedUpdate and the
 * disable and destroy handlers keep it registered in SpatialPartitioning. FixedUpdate also pins
 * the collider to its stored local pose, switches its layer depending on whether the shield is
 * thrown or held by the player, and destroys the collider once its shield is gone. WeaponHit tests
 * the weapon's motion against the box grown by the weapon's radius, and on a hit calls HitShield
 * and stops any bullet.
 */
using System;
using UnityEngine;

/*
 * this is the collider on the shield
 */
public class ShieldHitCollider : MonoBehaviour, VoxelWeaponHittable
{
	/// <summary>
	/// Stores the authored local pose, which FixedUpdate restores each step. It also sets a first
	/// radius of half the box diagonal (1 for any other shape), which Start rescales by lossyScale.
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
		BoxCollider boxCollider = this.thisCollider as BoxCollider;
		if (boxCollider != null)
		{
			this.radius = boxCollider.size.magnitude * 0.5f;
			return;
		}
		this.radius = 1f;
	}

	private void Start()
	{
		BoxCollider boxCollider = this.thisCollider as BoxCollider;
		if (boxCollider)
		{
			this.radius = Vector3.Scale(base.transform.lossyScale, boxCollider.size).magnitude * 0.5f;
		}
	}

	private void OnEnable()
	{
		SpatialPartitioning.UpdateShieldHitCollider(this);
		this.active = true;
	}

	private void OnDisable()
	{
		this.active = false;
		if (this.spZone != -1)
		{
			SpatialPartitioning.RemoveShieldHitCollider(this.spZone, this);
			this.spZone = -1;
		}
	}

	private void OnDestroy()
	{
		this.active = false;
		if (this.spZone != -1)
		{
			SpatialPartitioning.RemoveShieldHitCollider(this.spZone, this);
			this.spZone = -1;
		}
	}

	/// <summary>
	/// shield is compared with Unity's null check, so a destroyed shield also removes this
	/// collider.
	/// </summary>
	private void FixedUpdate()
	{
		if (this.shield == null)
		{
			this.active = false;
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		// hasCollision records which layer was last set, so the layer changes only when the state
		// changes. It is TransparentFXLayer while the shield is thrown or held by the player, and
		// VoxelWeaponOnlyLayer otherwise.
		if ((this.shield.thrown || this.shield.heldByPlayer) && this.hasCollision)
		{
			this.hasCollision = false;
			base.gameObject.layer = LayerManager.TransparentFXLayer;
		}
		else if (!this.shield.thrown && !this.shield.heldByPlayer && !this.hasCollision)
		{
			this.hasCollision = true;
			base.gameObject.layer = LayerManager.VoxelWeaponOnlyLayer;
		}
		// Resets the local pose every physics step, keeping the collider fixed relative to its
		// parent.
		base.transform.localPosition = this.localPosition;
		base.transform.localRotation = this.localRotation;
		SpatialPartitioning.UpdateShieldHitCollider(this);
	}

	public bool WeaponHit(VoxelWeapon voxelWeapon)
	{
		WeaponBase parentWeapon = voxelWeapon.parentWeapon;
		// A hit needs a held or thrown attacking weapon and a held shield. The shield's holder
		// must differ from the attacker's holder and must not be a player, so shields carried by
		// players never register here.
		if (voxelWeapon.hasParentWeapon && (parentWeapon.held || parentWeapon.thrown) && this.shield && this.shield.held && this.shield.characterHolding != parentWeapon.characterHolding && !this.shield.characterHolding.IsAPlayer())
		{
			BoxCollider boxCollider = this.thisCollider as BoxCollider;
			if (voxelWeapon.usePointLineTest)
			{
				Vector3 currentPoint = voxelWeapon.CurrentPosition;
				Vector3 previousPoint = voxelWeapon.PreviousPosition;
				currentPoint = base.transform.InverseTransformPoint(currentPoint);
				previousPoint = base.transform.InverseTransformPoint(previousPoint);
				// In local space the box has half extents of size/2, each grown by damageRadius
				// divided by lossyScale.x so the test covers the weapon's thickness.
				Vector3 boxMax = boxCollider.size * 0.5f;
				float localRadius = voxelWeapon.damageRadius / base.transform.lossyScale.x;
				boxMax.x += localRadius;
				boxMax.y += localRadius;
				boxMax.z += localRadius;
				Vector3 boxMin = -boxMax;
				if (PrideTor.AABBLineIntersection(previousPoint, currentPoint, boxMin, boxMax))
				{
					// Reports the hit to the weapon at its minimum damage. A bullet has its force
					// zeroed and is destroyed on the next frame.
					parentWeapon.HitShield(this.shield, parentWeapon.minDamage, false);
					if (voxelWeapon.hasBullet)
					{
						voxelWeapon.bullet.hitForce = 0f;
						voxelWeapon.bullet.DestroyNextFrame();
					}
					return true;
				}
			}
			else
			{
				// Approximates the blade's sweep with four base-to-tip segments: the previous
				// pose, the current pose, and poses one and two thirds of the way between. Any
				// intersection counts as a hit.
				Vector3 currentBase = voxelWeapon.CurrentPosition;
				Vector3 currentTip = voxelWeapon.CurrentPosition + voxelWeapon.CurrentUp * voxelWeapon.damageHeight;
				Vector3 previousBase = voxelWeapon.PreviousPosition;
				Vector3 previousTip = voxelWeapon.PreviousPosition + voxelWeapon.PreviousUp * voxelWeapon.damageHeight;
				currentBase = base.transform.InverseTransformPoint(currentBase);
				currentTip = base.transform.InverseTransformPoint(currentTip);
				previousBase = base.transform.InverseTransformPoint(previousBase);
				previousTip = base.transform.InverseTransformPoint(previousTip);
				Vector3 boxMax = boxCollider.size * 0.5f;
				float localRadius = voxelWeapon.damageRadius / base.transform.lossyScale.x;
				boxMax.x += localRadius;
				boxMax.y += localRadius;
				boxMax.z += localRadius;
				Vector3 boxMin = -boxMax;
				if (PrideTor.AABBLineIntersection(previousBase, previousTip, boxMin, boxMax) || PrideTor.AABBLineIntersection(currentBase, currentTip, boxMin, boxMax) || PrideTor.AABBLineIntersection(Vector3.LerpUnclamped(previousBase, currentBase, 0.33f), Vector3.LerpUnclamped(previousTip, currentTip, 0.33f), boxMin, boxMax) || PrideTor.AABBLineIntersection(Vector3.LerpUnclamped(previousBase, currentBase, 0.66f), Vector3.LerpUnclamped(previousTip, currentTip, 0.66f), boxMin, boxMax))
				{
					parentWeapon.HitShield(this.shield, parentWeapon.minDamage, false);
					if (voxelWeapon.hasBullet)
					{
						voxelWeapon.bullet.hitForce = 0f;
						voxelWeapon.bullet.DestroyNextFrame();
					}
					return true;
				}
			}
		}
		return false;
	}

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
	/// Cleared on disable or destroy, and when the shield is gone.
	/// </summary>
	public bool IsHittable()
	{
		return this.active;
	}

	public Shield shield;

	private Vector3 localPosition;

	private Quaternion localRotation;

	private Collider thisCollider;

	private bool active;

	private bool hasCollision = true;

	public Collider[] ignoreCollisionWith;

	[NonSerialized]
	public int spZone = -1;

	[NonSerialized]
	public Vector3 previousSPUpdatePosition = new Vector3(-1000f, 200f, 100f);

	private float radius;
}
