/*
 * Keeps this object at an offset from a followed transform each frame, copying its rotation and
 * snapping the height to ground levels that depend on the current area. Start picks the camera
 * transform from CameraManager, or the main player transform if that is null, when no target is
 * set, and Set replaces the target and offsets at runtime.
 */
using UnityEngine;

public class FollowPlayerOnGround : MonoBehaviour
{
    public Transform followTransform;
    public Vector3 localPosition;
    public Quaternion localRotation;
    public float groundOffset;
    public bool fireWater;

    void Start()
    {
        if (!followTransform)
        {
            followTransform = CameraManager.MainCameraTransform() ?? EntityManager.MainPlayerTransform;
        }
    }

    public void Set(Transform followTransform, Vector3 localPosition, Quaternion localRotation)
    {
        this.followTransform = followTransform;
        this.localPosition = localPosition;
        this.localRotation = localRotation;
    }
    
    void LateUpdate()
    {
        // Running in LateUpdate picks up the target's position after this frame's Update calls
        // have moved it.
        if (followTransform)
        {
            Vector3 wp = followTransform.TransformPoint(localPosition);
            Vector3 pos = followTransform.TransformPoint(localPosition);
            transform.rotation = followTransform.rotation * localRotation;
            // Areas 1 and 0 have two floor levels: above 20 (area 1) or 15 (area 0) the upper
            // floor height plus offset is used, otherwise the offset alone; for example, wp.y 23
            // in area 1 gives 20 + groundOffset.
            if (Beneath.CurrentArea == 1)
            {
                if (wp.y > 20)
                {
                    wp.y = 20 + groundOffset;
                }
                else
                {
                    wp.y = groundOffset;
                }
            }
            else if (Beneath.CurrentArea == 0)
            {
                if (wp.y > 15)
                {
                    wp.y = 15 + groundOffset;
                }
                else
                {
                    wp.y = groundOffset;
                }
            }
            else if (Beneath.CurrentArea == 5)
            {
                // In area 5 only fire-water objects are adjusted, snapped down to whole-unit X and
                // Z at ground height; others keep the raw followed position.
                if (fireWater)
                {
                    wp.x = Mathf.Floor(wp.x);
                    wp.z = Mathf.Floor(wp.z);
                    wp.y = groundOffset;
                }
            }
            else
            {
                // Any other area uses a single ground level at groundOffset.
                wp.y = groundOffset;
            }
            transform.position = wp;
        }
    }
}
