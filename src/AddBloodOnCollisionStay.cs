/*
 * Leaves blood decals along a path while this body stays in contact with other colliders, with at
 * least distanceBetweenDecals of movement between batches. Each contact chooses its target in
 * turn: a static level collider gets a zone decal, a voxel object gets blood written into its
 * voxels, an object with a decal system gets a decal in that system's parent, and anything else
 * gets a zone decal.
 */
using UnityEngine;

public class AddBloodOnCollisionStay : MonoBehaviour
{
	public float distanceBetweenDecals = 0.2f;

	/// <summary>
	/// Squared once in OnEnable so the movement check needs no square root; changing
	/// distanceBetweenDecals later has no effect until the component is enabled again.
	/// </summary>
	private float distanceBetweenDecalsSqr = 0.2f;

	private Vector3 lastDecalPosition;

	private void OnEnable()
	{
		distanceBetweenDecalsSqr = distanceBetweenDecals * distanceBetweenDecals;
		lastDecalPosition = base.transform.position;
	}

	private void OnCollisionStay(Collision collisionInfo)
	{
		// With the default 0.2 the threshold is 0.04, so moving 0.15 since the last batch (0.0225
		// squared) adds nothing.
		if (!base.enabled || Vector3.SqrMagnitude(lastDecalPosition - base.transform.position) < distanceBetweenDecalsSqr)
		{
			return;
		}
		// Set before the loop, so all contacts reported in this call count as one batch.
		lastDecalPosition = base.transform.position;
		for (int i = 0; i < collisionInfo.contactCount; i++)
		{
			ContactPoint contact = collisionInfo.GetContact(i);
			Collider otherCollider = contact.otherCollider;
			if (otherCollider)
			{
				if (CacheManager.IsStaticLevelCollider(otherCollider))
				{
					BloodDecalsManager.CreateDecal(contact.point, contact.normal, otherCollider, BloodDecalsManager.BloodColour());
					continue;
				}
				GameObject hitObject = collisionInfo.collider.gameObject;
				if (VoxelElement.GetVoxelElementFromGameObject(hitObject, out var voxelElement))
				{
					voxelElement.BloodCollide(contact.point, contact.point - contact.normal, 0.11f, EntityManager.BloodType.Normal, false, false);
					continue;
				}
				PTTRDecalSystem parentSystem = hitObject.GetComponent<PTTRDecalSystem>();
				if (parentSystem)
				{
					parentSystem = parentSystem.ParentSystem;
					if (!parentSystem.atCapacity)
					{
						BloodDecalsManager.CreateDecalInSystem(parentSystem, contact.point, contact.normal, parentSystem.transform, BloodDecalsManager.BloodColour(EntityManager.BloodType.Normal, !parentSystem.singleColour));
					}
					i++;
				}
				else
				{
					BloodDecalsManager.CreateDecal(contact.point, contact.normal, otherCollider, BloodDecalsManager.BloodColour());
				}
			}
		}
	}
}
