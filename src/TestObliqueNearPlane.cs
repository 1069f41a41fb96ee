/*
 * Each frame, makes the camera's near clip plane oblique, using a downward-facing plane through
 * height nearClipHeight built by CameraManager helpers.
 */
using UnityEngine;

public class TestObliqueNearPlane : MonoBehaviour
{
    public float nearClipHeight = 5f;
    void Update()
    {
        // A Camera must be on this object.
        Camera cam = GetComponent<Camera>();

        Matrix4x4 obliqueMatrix = cam.projectionMatrix;

        CameraManager.CalculateObliqueMatrix(ref obliqueMatrix, CameraManager.CameraSpacePlane(cam, new Vector3(0, nearClipHeight, 0), Vector3.down, 1, 0.07f));
        cam.projectionMatrix = obliqueMatrix;
    }
}
