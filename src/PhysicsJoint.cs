/*
 * Holds an object at the local position it had when enabled. A collision whose relative speed
 * exceeds breakForce detaches it from its parent, turns off its gravity and removes this
 * component.
 */
using UnityEngine;

public class PhysicsJoint : MonoBehaviour {
    public float breakForce = 10f;
    private float breakForceSqr = 100f;

    private Vector3 localPosition;
    private Rigidbody thisRigidbody;

	void OnEnable()
    {
        thisRigidbody = GetComponent<Rigidbody>();
        localPosition = transform.localPosition;
        // Squared so it can be compared with sqrMagnitude; a breakForce of 10 gives 100.
        breakForceSqr = breakForce * breakForce;
    }

    void OnCollisionEnter(Collision collision)
    {
        // For example, a relative speed of 11 gives 121, which is over 100, so the joint breaks.
        if (collision.relativeVelocity.sqrMagnitude > breakForceSqr)
        {
            transform.parent = null;
            thisRigidbody.useGravity = false;
            enabled = false;
            Destroy(this);
        }
    }

    void LateUpdate()
    {
        if (enabled)
        {
            transform.localPosition = localPosition;
        }
    }

}
