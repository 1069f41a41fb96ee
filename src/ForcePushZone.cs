/*
 * Pushes every rigidbody inside this trigger along the zone's up axis with a constant force on
 * each physics step.
 */
using UnityEngine;

public class ForcePushZone : MonoBehaviour {

    public float force = 5f;

    private void OnTriggerStay(Collider otherCollider) {

        Rigidbody attachedRB = otherCollider.attachedRigidbody;

        if (attachedRB) {
            attachedRB.AddForce(transform.up * force);
        }
    }
}
