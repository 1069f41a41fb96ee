/*
 * Pushes rigidbodies on the door layer away from this trigger's position, with a force of 50 on
 * entry and 2 on every physics step while they stay inside. The force is applied at the trigger's
 * position rather than at the centre of mass, so it also turns the door.
 */
using UnityEngine;

public class DoorForceTrigger : MonoBehaviour
{
	private const float ForceEnter = 50f;

	private const float ForceStart = 2f;

	private void OnTriggerEnter(Collider other)
	{
		if (other.gameObject.layer == LayerManager.DoorLayer)
		{
			Rigidbody attachedRigidbody = other.attachedRigidbody;
			if (attachedRigidbody)
			{
				Vector3 pushDirection = attachedRigidbody.worldCenterOfMass - base.transform.position;
				pushDirection.Normalize();
				attachedRigidbody.AddForceAtPosition(pushDirection * ForceEnter, base.transform.position);
			}
		}
	}

	private void OnTriggerStay(Collider other)
	{
		if (other.gameObject.layer == LayerManager.DoorLayer)
		{
			Rigidbody attachedRigidbody = other.attachedRigidbody;
			if (attachedRigidbody)
			{
				Vector3 pushDirection = attachedRigidbody.worldCenterOfMass - base.transform.position;
				pushDirection.Normalize();
				attachedRigidbody.AddForceAtPosition(pushDirection * ForceStart, base.transform.position);
			}
		}
	}
}
