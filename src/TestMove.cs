/*
 * Each frame, slides the object back and forth along its forward axis around its starting
 * position.
 */
using UnityEngine;

public class TestMove : MonoBehaviour
{
    public float amount = 1f;
    private Vector3 startPos;

    void Awake()
    {
        startPos = transform.position;
    }

    void Update()
    {
        // The sine keeps the offset between minus amount and plus amount.
        transform.position = startPos + transform.forward * Mathf.Sin(Time.time) * amount;
    }
}
