/*
 * Disables and destroys itself in Awake; its other methods are empty.
 */
using UnityEngine;

public class BloodDecalsDynamicObject : MonoBehaviour
{
	private void NextUVRectangleIndex()
	{
	}

	private void Awake()
	{
		base.enabled = false;
		Object.Destroy(this);
	}

	private void Start()
	{
	}

	public void AddDecalProjector(Vector3 point, Vector3 normal, Collider otherCollider)
	{
	}
}
