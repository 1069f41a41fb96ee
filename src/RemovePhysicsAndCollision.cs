/*
 * Removes physics from an object once it settles. If resetRigidbody is set, it first waits one
 * frame and then resets the Rigidbody's center of mass and inertia. With skipStatic it removes
 * only itself after that. Otherwise it waits timeUntilStatic seconds, then until the body sleeps,
 * and then destroys the Collider, the Rigidbody, any ImpactEffects and itself.
 */
using UnityEngine;
using System.Collections;

public class RemovePhysicsAndCollision : MonoBehaviour
{
    public float timeUntilStatic = 5f;

    public bool resetRigidbody;
    public bool skipStatic;
    public Rigidbody rbody;

    private IEnumerator Start()
    {
        if(resetRigidbody)
        {
            yield return null;
            rbody.ResetCenterOfMass();
            rbody.ResetInertiaTensor();
        }

        if (skipStatic)
        {
            Destroy(this);
            yield break;
        }
        
        yield return new WaitForSeconds(timeUntilStatic);

        // The inspector reference is used if it is assigned, otherwise the Rigidbody on this
        // object is fetched.
        if (!rbody)
            rbody = GetComponent<Rigidbody>();

        // The loop also stops if the body is missing or has been destroyed, so cleanup still runs.
        while (rbody && !rbody.IsSleeping())
            yield return null;
            
        Collider collider = GetComponent<Collider>();
        
        if (collider)
            Destroy(collider);

        if (rbody)
            Destroy(rbody);

        ImpactEffects ie = GetComponent<ImpactEffects>();
        if(ie)
            Destroy(ie);

        Destroy(this);
    }

    [ContextMenu("FindRbody")]
    private void FindRigidbody()
    {
        rbody = GetComponent<Rigidbody>();
    }
}
