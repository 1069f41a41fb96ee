/*
 * Marks a box from its transform's position and scale, with random sampling inside the box and an
 * axis-aligned containment test; OnValidate resets the rotation to identity in the editor.
 */
using UnityEngine;

public class BeneathWeaponArea : MonoBehaviour
{
    private Bounds bounds;

    protected static Color gizmoColor = new Color(0.2f, 0.3f, 0.7f, 0.3f);

    protected virtual void OnEnable()
    {
        SetupBounds();
    }

    public void SetupBounds()
    {
        // A forward x part above 0.1 means the object is turned about Y, so the x and z scales
        // trade places to keep the axis-aligned bounds matching. The bounds are only computed here
        // and on enable, so moving the area needs another SetupBounds call.
        if (Mathf.Abs(transform.forward.x) > 0.1f)
        {
            Vector3 scale = transform.localScale;
            float x = scale.x;
            scale.x = scale.z;
            scale.z = x;
            bounds = new Bounds(transform.position, scale);
        }
        else
        {
            bounds = new Bounds(transform.position, transform.localScale);
        }
    }

    public void OnValidate()
    {
        transform.rotation = Quaternion.identity;
    }

    public virtual Vector3 GetRandomPosition()
    {
        float qx = transform.localScale.x * 0.5f;
        float qy = transform.localScale.y * 0.5f;
        float qz = transform.localScale.z * 0.5f;
        // Samples along the transform's own axes, whereas IsPointInsideArea checks the
        // axis-aligned bounds.
        return transform.position + transform.right * Random.Range(-qx, qx) + transform.up * Random.Range(-qy, qy) + transform.forward * Random.Range(-qz, qz);
    }

    public virtual Vector3 GetRandomPositionXZ()
    {
        float qx = transform.localScale.x * 0.5f;
        float qz = transform.localScale.z * 0.5f;
        return transform.position + transform.right * Random.Range(-qx, qx) + transform.forward * Random.Range(-qz, qz);
    }

    public virtual bool IsPointInsideArea(Vector3 point)
    {
        return bounds.Contains(point);
    }

    protected virtual void OnDrawGizmosSelected()
    {
        Gizmos.color = gizmoColor;
        Gizmos.matrix = transform.localToWorldMatrix;
        // Drawing a unit cube under the local-to-world matrix shows the box at the area's scale.
        Gizmos.DrawCube(Vector3.zero, Vector3.one);
        Gizmos.matrix = Matrix4x4.identity;
    }
}
