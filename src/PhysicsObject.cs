/*
 * Applies the same operation to each listed child Rigidbody. Enabling releases all their
 * constraints, AddForce pushes each with the same force, ParentTo makes them kinematic before
 * reparenting the root, and UnParent makes them dynamic again and detaches the root. The
 * context-menu command fills the list from the children.
 */
using UnityEngine;

public class PhysicsObject : MonoBehaviour
{
    public Rigidbody[] childBodies;

	private void OnEnable ()
    {
        for (int i = 0, c = childBodies.Length; i < c; i++)
        {
            childBodies[i].constraints = RigidbodyConstraints.None;
        }
	}

    public void AddForce(Vector3 force)
    {
        for (int i = 0, c = childBodies.Length; i < c; i++)
        {
            // The full force goes to every body, so the total push grows with the number of
            // bodies.
            childBodies[i].AddForce(force);
        }
    }

    [ContextMenu("Find Child Bodies")]
    public void FindChildBodies()
    {
        childBodies = GetComponentsInChildren<Rigidbody>();
    }

    public void ParentTo(Transform newParent)
    {
        for (int i = 0, c = childBodies.Length; i < c; i++)
        {
            childBodies[i].isKinematic = true;
        }
        transform.parent = newParent;
    }

    public void UnParent()
    {
        for (int i = 0, c = childBodies.Length; i < c; i++)
        {
            childBodies[i].isKinematic = false;
        }
        transform.parent = null;
    }
}
