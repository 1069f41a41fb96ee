/*
 * Offsets the object's local position in proportion to how far the camera looks down, and removes
 * itself in top-down mode.
 */
using UnityEngine;

public class PlayerPunchWeapons : MonoBehaviour
{
    public Transform cameraTransform;

    private Vector3 defaultPosition;

    public Vector3 offsetMax;

    private void Awake()
    {
        if (CameraManager.TopDownMode)
        {
            Destroy(this);
            return;
        }

        defaultPosition = transform.localPosition;
    }

    private void LateUpdate()
    {
        float lookAngle = cameraTransform.forward.y;

        if (lookAngle < 0)
        {
            // forward.y runs from 0 when level to -1 straight down, so looking 30 degrees down
            // (-0.5) applies half of offsetMax.
            transform.localPosition = defaultPosition + (offsetMax * -lookAngle);
            return;
        }

        transform.localPosition = defaultPosition;
    }
}
