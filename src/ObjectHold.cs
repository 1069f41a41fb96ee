/*
 * Spawns testPrefab one unit in front of this transform, holds it as a child, and throws it
 * forward with throwStrength. O spawns and holds, Space throws what is held, and a left click with
 * nothing held spawns and throws at once.
 */
using UnityEngine;

public class ObjectHold : MonoBehaviour
{
    public PhysicsObject heldObject;
    public float throwStrength = 50f;
    public GameObject testPrefab;

    void OnEnable()
    {
        
    }

    void Update()
    {
        if(!heldObject && Input.GetKeyUp(KeyCode.O))
        {
            CreateObject();
        }

        if(heldObject && Input.GetKeyDown(KeyCode.Space))
        {
            ThrowObject(throwStrength);
        }

        if(!heldObject && Input.GetMouseButtonDown(0))
        {
            CreateObject();
            ThrowObject(throwStrength);
        }
    }

    /// <summary>
    /// Needs a held object, since heldObject is used without a null check; it is cleared after the
    /// throw so a new one can be spawned.
    /// </summary>
    public void ThrowObject(float power)
    {
        heldObject.UnParent();
        heldObject.AddForce(transform.forward * power);
        heldObject = null;
    }

    private void CreateObject()
    {
        heldObject = Instantiate(testPrefab, transform.position + transform.forward, transform.rotation).GetComponent<PhysicsObject>();
        heldObject.ParentTo(transform);
    }
}
