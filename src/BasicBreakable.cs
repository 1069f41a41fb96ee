/*
 * When its joint breaks, the object moves to the unused-weapon layer and gets
 * RemovePhysicsAndCollision added.
 */
using UnityEngine;

public class BasicBreakable : MonoBehaviour
{
	void OnEnable()
	{
	}

	void OnJointBreak(float breakForce)
	{
		gameObject.layer = LayerManager.UnusedWeaponLayer;
		gameObject.AddComponent<RemovePhysicsAndCollision>();
		Destroy(this);
	}
}
