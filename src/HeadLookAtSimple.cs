/*
 * Turns this transform in LateUpdate to face the main camera, or straight ahead when
 * GameManager.IsDead, while the target is within left-right and down-up angle limits. OnEnable
 * saves the rest local rotation and creates a helper transform beside it, turned by
 * angleForForwardCorrection, in whose local space the target's angles are measured. Each frame the
 * applied rotation moves toward the wanted one by at most speed times the unpaused unscaled frame
 * time, in degrees. OnDisable destroys the helper and snaps back to the rest rotation.
 */
using UnityEngine;

public class HeadLookAtSimple : MonoBehaviour, BeneathCull
{
    public float speed = 70f;

    public float leftRightMaxAngleRads = 1f;

    public float downUpMaxAngleRads = 0.8f;

    public Vector3 angleForForwardCorrection = new Vector3(90f, 0f, 0f);

    public Vector3 leftRightAxis = new Vector3(0f, 1f, 0f);

    public Vector3 downUpAxis = new Vector3(1f, 0f, 0f);

    private bool doUpdate = true;

    private bool doLook = true;

    private Quaternion headRotation = Quaternion.identity;

    private Quaternion forwardLookRotation = Quaternion.identity;

    private Quaternion lastLookRotation = Quaternion.identity;

    private const float HalfPI = Mathf.PI / 2f;

    private Transform mainCameraTransform;

    private Transform helper;

    private void OnEnable()
    {
        mainCameraTransform = Camera.main.transform;
        // The helper shares this transform's parent and local pose, so it follows the parent's
        // motion and gives a stable reference frame.
        GameObject helperObject = new GameObject();
        helper = helperObject.transform;
        helper.SetParent(base.transform.parent);
        helper.localPosition = base.transform.localPosition;
        helper.localRotation = base.transform.localRotation;
        helper.rotation *= Quaternion.Euler(angleForForwardCorrection);
        forwardLookRotation = base.transform.localRotation;
        lastLookRotation = forwardLookRotation;
    }

    private void OnDisable()
    {
        Object.Destroy(helper.gameObject);
        base.transform.localRotation = forwardLookRotation;
    }

    private void LateUpdate()
    {
        if (doUpdate)
        {
            if (doLook)
            {
                Vector3 position = mainCameraTransform.position;
                if (GameManager.IsDead)
                {
                    position = base.transform.position + base.transform.forward;
                }
                Vector3 localTarget = helper.InverseTransformPoint(position);
                localTarget.Normalize();
                // Both angles are zero when the target lies along the helper's +z axis. For
                // example, a target at local (1,0,1), once normalized, gives atan2(0.707, 0.707) =
                // π/4, and minus π/2 gives -π/4.
                float leftRightAngle = Mathf.Atan2(localTarget.z, localTarget.x) - HalfPI;
                float downUpAngle = Mathf.Atan2(localTarget.z, 0f - localTarget.y) - HalfPI;
                // Outside either limit the head returns to rest instead of clamping. Inside, each
                // angle is divided by its limit before conversion, so 0.4 rad down-up with a 0.8
                // limit turns 0.5 × 57.3 ≈ 28.6 degrees, not 22.9.
                if (Mathf.Abs(leftRightAngle) < leftRightMaxAngleRads && Mathf.Abs(downUpAngle) < downUpMaxAngleRads)
                {
                    headRotation = forwardLookRotation * Quaternion.Euler(leftRightAxis * (leftRightAngle / leftRightMaxAngleRads) * Mathf.Rad2Deg) * Quaternion.Euler(downUpAxis * (downUpAngle / downUpMaxAngleRads) * Mathf.Rad2Deg);
                }
                else
                {
                    headRotation = forwardLookRotation;
                }
            }
            else
            {
                headRotation = forwardLookRotation;
            }
        }
        // Runs even when doUpdate is false, so the head keeps easing toward the last headRotation
        // it computed.
        lastLookRotation = Quaternion.RotateTowards(lastLookRotation, headRotation, TimeScaleManager.UnscaledUnPausedDeltaTime * speed);
        base.transform.localRotation = lastLookRotation;
    }
}
