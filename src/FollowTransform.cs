/*
 * On each late update, places this object at a fixed local offset and rotation relative to
 * followTransform. Optionally it then drops the position onto the nearest raycast hit, offset by
 * raycastHitOffset.
 */
using UnityEngine;

public class FollowTransform : MonoBehaviour
{
	public Transform followTransform;
	public Vector3 localPosition;
	public Quaternion localRotation;

	public bool raycast = false;
	public LayerMask raycastMask;
	public Vector3 raycastDirection = new Vector3(0, -1, 0);
	public float raycastDistance = 30;
	public Vector3 raycastHitOffset;

	/// <summary>
	/// Shared by all instances; RaycastNonAlloc fills at most 16 hits, so only those are
	/// considered.
	/// </summary>
	public static RaycastHit[] RaycastHits = new RaycastHit[16];
	public static void ClearCache()
	{
		RaycastHits = null;
		RaycastHits = new RaycastHit[16];
	}

	public void Set(Transform followTransform, Vector3 localPosition, Quaternion localRotation)
	{
		this.followTransform = followTransform;
		this.localPosition = localPosition;
		this.localRotation = localRotation;
	}

	void LateUpdate()
	{
		// Nothing moves while the target is missing or destroyed.
		if(followTransform)
		{
			Vector3 pos = followTransform.TransformPoint(localPosition);
			followTransform.TransformPoint(localPosition);
			transform.rotation = followTransform.rotation * localRotation;

			// Optionally drops the point onto the nearest hit. The rotation still follows
			// the target.
			int hitCount = raycast ? Physics.RaycastNonAlloc(pos, raycastDirection, RaycastHits, raycastDistance, raycastMask) : 0;
			if (hitCount > 0)
			{
				// RaycastNonAlloc returns hits in no guaranteed order, so the nearest one is found
				// by comparing distances.
				int nearest = 0;
				for (int i = 1; i < hitCount; i++)
					if (RaycastHits[i].distance < RaycastHits[nearest].distance)
						nearest = i;
				pos = RaycastHits[nearest].point + raycastHitOffset;
			}
			transform.position = pos;
		}
	}
}
