/*
 * Each LateUpdate turns the object toward target by at most rotationSpeed degrees per second. It
 * then translates the object in local space by PrideTor.Vector3Forward times moveSpeed per second.
 */
using UnityEngine;

public class SeekerMissile : MonoBehaviour
{
    public float rotationSpeed = 20.0f;
    public float moveSpeed = 10.0f;
    public Transform target;

    public void LateUpdate()
    {
        Quaternion targetRotation = Quaternion.LookRotation(target.position - transform.position);
        transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, rotationSpeed * Time.deltaTime);
        transform.Translate(PrideTor.Vector3Forward * moveSpeed * Time.deltaTime, Space.Self);
    }
}
