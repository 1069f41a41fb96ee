using UnityEngine;

// VFX doesn't cope well with zero time between transform updates, so copy transformation in LateUpdate

public class LateCopyPositionRotation : MonoBehaviour
{
	public Transform copy;
	public Transform paste;

	/// <summary>
	/// Both fields must be assigned because there is no null check.
	/// </summary>
	void LateUpdate()
	{
		paste.position = copy.position;
		paste.rotation = copy.rotation;
	}
}
