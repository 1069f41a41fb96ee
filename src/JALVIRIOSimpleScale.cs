/*
 * Adds addScalePerSecond to the local scale every frame, scaled by scaled or unscaled frame time,
 * without any limit.
 */
using UnityEngine;

public class JALVIRIOSimpleScale : MonoBehaviour
{
    public Vector3 addScalePerSecond;
    public bool ignoreTimeScale = false;

    private void Update()
    {
        var timeStep = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        transform.localScale += addScalePerSecond * timeStep;
    }
}
