/*
 * Sets the weight of animator layer 4 in proportion to how far the camera looks down, reaching 1
 * straight down.
 */
using UnityEngine;

public class PlayerRightLeg : MonoBehaviour
{
    public Transform cameraTransform;

    public Animator playerAnimator;

    private void LateUpdate()
    {
        float lookAngle = cameraTransform.forward.y;

        if (lookAngle < 0)
        {
            playerAnimator.SetLayerWeight(4, -lookAngle);
        }
    }
}
