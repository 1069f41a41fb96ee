/*
 * Keeps a boss's movement target within a range around this object, and draws that range as a flat
 * circle when selected in the editor.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class BossMoveRange : MonoBehaviour
{
    [FormerlySerializedAs("moveRadius")] public float radius = 10;

    public Vector3 GetClosestPointForDestination(Vector3 destination)
    {
        Vector3 position = transform.position;
        // Puts the destination at the range centre's height before the sphere query.
        destination.y = position.y;
        return PrideTor.ClosestPointOnSphere(position, radius, destination);
    }
    
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        // Squashing Y to near zero makes the wire sphere draw as a flat circle; the matrix is
        // reset afterwards so other gizmos are unaffected.
        Gizmos.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1, 0.001f, 1));
        Gizmos.DrawWireSphere(transform.position, radius);
        Gizmos.matrix = Matrix4x4.identity;
    }
}
