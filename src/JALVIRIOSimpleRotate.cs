/*
 * Rotates the object every frame by eulerAnglePerSecond scaled by the frame time, in local or
 * world space.
 */
using UnityEngine;

public class JALVIRIOSimpleRotate : MonoBehaviour
{
    public Vector3 eulerAnglePerSecond;
    public bool localSpace = true;
    public bool ignoreTimeScale = false;

    private void Update()
    {
        // Unscaled time keeps the rotation going while Time.timeScale is zero.
        var timeStep = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;

        transform.Rotate(eulerAnglePerSecond * timeStep, localSpace ? Space.Self : Space.World);
    }
}
