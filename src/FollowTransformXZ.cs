/*
 * Each late update copies the target's x and z onto this object, keeps its own y, and removes the
 * component once the target is gone.
 */
using UnityEngine;

public class FollowTransformXZ : MonoBehaviour
{
	public Transform followTransform;

	private void LateUpdate()
	{
		Vector3 thisPos = transform.position;
		if (followTransform == null)
		{
			Destroy(this);
			return;
		}
		Vector3 pos = followTransform.position;
		thisPos.x = pos.x;
		thisPos.z = pos.z;
		transform.position = thisPos;
	}
}
