/*
 * Every frame, after movement, keeps this object at a set distance from the camera, opposite the
 * moon transform's forward direction.
 */
using UnityEngine;

public class Moon : MonoBehaviour {

    public Transform moonTransform;
    public Transform playerCamera;
    public float distance = 100;

    private void LateUpdate()
    {
        transform.position = playerCamera.position - (moonTransform.forward * distance);
    }
}
