/*
 * CaptureMovement saves the current position, then snaps the object back to where Awake found it.
 */
using UnityEngine;

public class AmplifyMotionFake : MonoBehaviour
{
    Vector3 prevPos;
    Vector3 movedPos;

    void Awake()
    {
        prevPos = transform.position;
    }

    public void CaptureMovement()
    {
        movedPos = transform.position;

        transform.position = prevPos;
    }
}
