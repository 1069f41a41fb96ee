/*
 * Slowly drifts the camera around its starting local position while it keeps looking at a fixed
 * point lookAtPointDistance ahead of where it started. Start records the origin and the look-at
 * point in the parent's space, and LateUpdate moves toward a random target in the plane of the
 * starting right and up directions. A new target is chosen when the camera gets within about 0.16
 * units of it or after maxTargetTime seconds. The object needs a parent transform.
 */
using UnityEngine;

public class PauseMenuCamera : MonoBehaviour
{
    public float lookAtPointDistance = 5;
    public float moveRadius = 0.3f;
    public float moveSpeed = 0.01f;
    private Vector3 targetPos;

    private Vector3 origin;
    private Vector3 right;
    private Vector3 up;
    private Vector3 lookAtPoint;

    private Vector3 moveVector = new Vector3(0, 0, 1);
    private float maxTargetTime = 10;
    private float timeTime = 0;

    // Use this for initialization
    void Start () 
	{
        origin = transform.localPosition;
        right = transform.right;
        up = transform.up;
        lookAtPoint = transform.position + transform.forward * lookAtPointDistance;
        // Stored in parent space so the look-at point follows the parent if the parent moves.
        lookAtPoint = transform.parent.InverseTransformPoint(lookAtPoint);
        SetNewTarget();
    }

    private void LateUpdate () 
	{
        timeTime += Time.deltaTime;
        moveVector = Vector3.RotateTowards(moveVector, (targetPos - transform.position).normalized, 1 * Time.deltaTime, moveSpeed * Time.deltaTime);
        moveVector = (targetPos - transform.position).normalized;
        if (moveVector.magnitude > 1)
        {
            moveVector.Normalize();
        }
        // Moves moveSpeed units per second regardless of distance. At the default 0.01, a move of
        // 0.6 units would take 60 s, so the 10 s timer usually picks a new target first.
        transform.position += moveVector * moveSpeed * Time.deltaTime;
        transform.rotation = Quaternion.LookRotation(transform.parent.TransformPoint(lookAtPoint) - transform.position);
        
        // The 0.025 threshold is a squared distance, roughly 0.16 units.
        if (timeTime >= maxTargetTime || Vector3.SqrMagnitude(transform.position - targetPos) < 0.025f)
        {
            SetNewTarget();
        }
	}
	
    void SetNewTarget ()
    {
        timeTime = 0;
        // The circle's radius is twice moveRadius, so the default 0.3 allows up to 0.6 units from
        // the origin.
        Vector2 rnd = Random.insideUnitCircle * (moveRadius * 2);
        // right and up are world directions captured at Start, so the plane of drift does not turn
        // if the parent later rotates.
        targetPos = transform.parent.TransformPoint(origin) + (right * rnd.x) + (up * rnd.y);
    }

    private void OnDrawGizmos() 
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawLine(transform.position, transform.position + transform.forward * lookAtPointDistance);
    }
}
