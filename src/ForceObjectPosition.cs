using UnityEngine;

// Made to be a standalone "soft parenting" Behaviour,
//  similar in concept to NetworkTransformChild from UNET
//  (automatically sets position and rotation every LateUpdate)
[Beebyte.Obfuscator.Skip]
public class ForceObjectPosition : MonoBehaviour
{
	public Vector3 localPosition = new Vector3(0.0f, -1.62f, 0.0f);
	public Vector3 localRotation = new Vector3(270.0f, 0.0f, 0.0f);
	Quaternion localRotationQ = Quaternion.Euler(270.0f, 0.0f, 0.0f);
	public Transform actAsChildOf = null;

	void OnEnable()
	{
		// Re-derive the quaternion because localRotation may have been edited while disabled.
		localRotationQ = Quaternion.Euler(localRotation);
	}

	void OnValidate()
	{
		// Keeps the cached quaternion in step with Inspector edits.
		localRotationQ = Quaternion.Euler(localRotation);
	}
		
	// LateUpdate, rather than FixedUpdate, avoids 1 frame without correct position on spawn
	void LateUpdate()
	{
		SetPosition();
	}
	
	// Setting position when gun is parented is unnecessary
	// However, it's unavoidable to have this if we want to support the parent changing at runtime
	// To see why unnecessary, change localPosition at runtime
	// If actAsChildOf == null and you change localPosition, nothing happens
	// If actAsChildOf != null and you change localPosition, object moves
	void FixedUpdate()
	{
		SetPosition();
	}
	
	void SetPosition()
	{
		if (actAsChildOf == null)
		{
			transform.localPosition = localPosition;
			transform.localRotation = localRotationQ;
		}
		else
		{
			// TransformPoint applies the target's position, rotation and scale, like a real child;
			// rotation is composed parent-first.
			transform.position = actAsChildOf.TransformPoint(localPosition);
			transform.rotation = actAsChildOf.rotation * localRotationQ;
		}
	}
}
