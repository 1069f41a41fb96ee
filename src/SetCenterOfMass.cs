/*
 * On Start, applies the inspector center of mass, and optionally the inertia tensor, to the
 * assigned Rigidbody, or to this object's Rigidbody if none is assigned. By default it then
 * removes itself.
 */
using UnityEngine;

public class SetCenterOfMass : MonoBehaviour
{
    new public Rigidbody rigidbody;
    public Vector3 centerOfMass;
    public bool setInertiaTensor;

    public Vector3 inertiaTensor;

    public bool setCenterOfMass = true;
    public bool destroyAfterInit = true;

    private void Start()
    {
        if(!rigidbody)
        {
            rigidbody = GetComponent<Rigidbody>();
        }
        if(setCenterOfMass)
        {
            rigidbody.centerOfMass = centerOfMass;
        }
        if (setInertiaTensor)
        {
            rigidbody.inertiaTensor = inertiaTensor;
        }

        // Keeping the component after Start only matters for its gizmos, since Start runs once.
        if(destroyAfterInit)
            Destroy(this);
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(transform.TransformPoint(centerOfMass), 0.2f);
        Gizmos.color = Color.magenta;
        // The inertia tensor vector is drawn as a local offset from the center of mass.
        Gizmos.DrawWireSphere(transform.TransformPoint(inertiaTensor + centerOfMass), 0.2f);
    }
}
