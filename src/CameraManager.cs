using UnityEngine;

public class CameraManager
{
    public static bool TopDownMode;
    public static bool TopDownFlippedCam;

    public static Vector3 LastSpectatedPlayerPosition = Vector3.zero;

    public static Transform MainCameraTransform()
    {
        if (Camera.main)
        {
            return Camera.main.transform;
        }
        return null;
    }

    public static Transform MainCameraTransform(out bool found)
    {
        if (Camera.main)
        {
            found = true;
            return Camera.main.transform;
        }
        found = false;
        return null;
    }

    public static void RemovePhysicsFromCamera()
    {
        if (EntityManager.MainPlayer)
        {
            EntityManager.MainPlayer.RemovePhysicsFromCamera();
        }
    }

    public static void SeparateCameraFromPlayer()
    {
        if (EntityManager.MainPlayer)
        {
            EntityManager.MainPlayer.SeparateCameraAndHide();
        }
    }

    /// <summary>
    /// Returns Vector3.zero when there is no main player or it has no camera, so callers cannot
    /// tell that case apart from a camera sitting at the world origin.
    /// </summary>
    public static Vector3 GetCameraPosition()
    {
        if (EntityManager.MainPlayer && EntityManager.MainPlayer.mainCamera)
        {
            return EntityManager.MainPlayer.mainCamera.transform.position;
        }
        return Vector3.zero;
    }

    public static void SetCameraPosition(Transform copyTransform)
    {
        if (copyTransform)
        {
            SetCameraPosition(copyTransform.position, copyTransform.rotation);
        }
    }

    public static void SetCameraPosition(Vector3 position, Quaternion rotation)
    {
        var c = Camera.main;
        if (c)
        {
            Transform camTrans = c.transform;
            // Detaching the camera first means the world position and rotation set below stay put
            // instead of then following a former parent.
            camTrans.parent = null;
            camTrans.position = position;
            camTrans.rotation = rotation;
        }
    }

    public static void LerpCameraPosition(Transform copyTransform, float t = 3f)
    {
        LerpCameraPosition(copyTransform.position, copyTransform.rotation, t);
    }

    /// <summary>
    /// t goes straight into Lerp and Slerp, which clamp it to 0..1, so the default of 3 moves the
    /// camera fully onto the target in one call, while a value like 0.1 moves it a tenth of the
    /// remaining way per call.
    /// </summary>
    public static void LerpCameraPosition(Vector3 position, Quaternion rotation, float t = 3)
    {
        var camTrans = Camera.main.transform;
        camTrans.parent = null;
        camTrans.position = Vector3.Lerp(camTrans.position, position, t);
        camTrans.rotation = Quaternion.Slerp(camTrans.rotation, rotation, t);
    }

    /// <summary>
    /// Casts from minPoint toward goalPoint against static geometry and returns a point 0.5 units
    /// before any hit, never behind minPoint. For example, with the goal 10 units away and a hit at
    /// 4, the result is 3.5 units along; a hit at 0.3 gives minPoint itself.
    /// </summary>
    public static Vector3 FindValidCameraPoint(Vector3 minPoint, Vector3 goalPoint)
    {
        var camDir = goalPoint - minPoint;
        var squareDistance = camDir.magnitude;
        camDir /= squareDistance;
        if (Physics.Raycast(minPoint, camDir, out var ray, squareDistance, LayerManager.StaticDefaultMask))
        {
            return minPoint + Mathf.Max(0, (ray.distance - .5f)) * camDir;
        }
        return goalPoint;
    }

    public static void SetCameraPlanes(float nearClip, float farClip)
    {
        // Acts on the first PTTRPlayer found in the scene and does nothing if there is none.
        var player = Object.FindObjectOfType<PTTRPlayer>();
        if (player)
        {
            player.mainCamera.nearClipPlane = nearClip;
            player.mainCamera.farClipPlane = farClip;
        }
    }

    /// <summary>
    /// Yields a camera-space plane (normal, w) where w = -dot(point, normal), so points on the
    /// plane evaluate to 0; sideSign flips which side faces forward, and the offset nudges the
    /// plane along its normal.
    /// </summary>
    public static Vector4 CameraSpacePlane(Camera cam, Vector3 pos, Vector3 normal, float sideSign, float clipPlaneOffset = 0.07f)
    {
        Vector3 offsetPos = pos + normal * clipPlaneOffset;
        Matrix4x4 m = cam.worldToCameraMatrix;
        Vector3 cpos = m.MultiplyPoint(offsetPos);
        Vector3 cnormal = m.MultiplyVector(normal).normalized * sideSign;
        return new Vector4(cnormal.x, cnormal.y, cnormal.z, -Vector3.Dot(cpos, cnormal));
    }

    public static void CalculateObliqueMatrix(ref Matrix4x4 projection, Vector4 clipPlane)
    {
        // q is the frustum corner opposite the plane, picked through the signs of the plane's x
        // and y.
        Vector4 q = projection.inverse * new Vector4(
            sgn(clipPlane.x),
            sgn(clipPlane.y),
            1.0f,
            1.0f
        );
        Vector4 c = clipPlane * (2.0F / (Vector4.Dot(clipPlane, q)));
        // Indices 2, 6, 10 and 14 are the third row in column-major order; setting it to c minus
        // the fourth row makes the near clip plane match clipPlane.
        projection[2] = c.x - projection[3];
        projection[6] = c.y - projection[7];
        projection[10] = c.z - projection[11];
        projection[14] = c.w - projection[15];
    }

    static float sgn(float a)
    {
        // Returns 0 for an exact zero, which leaves that axis of q at 0.
        if (a > 0.0f) return 1.0f;
        if (a < 0.0f) return -1.0f;
        return 0.0f;
    }
}
