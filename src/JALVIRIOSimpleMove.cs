/*
 * Makes this object oscillate around the position it had when enabled. The offset is a sine or
 * cosine of Time.time * speed + phase, scaled by moveAmount, in either world or local space.
 * OnEnable captures the centre and the phase, and Update then overwrites the position every frame.
 */
using UnityEngine;


public class JALVIRIOSimpleMove : MonoBehaviour
{
    public float speed = 1f;
    public bool sinCurve = false;
    public bool cosCurve = false;
    public bool localSpace = false;
    public float offset = 0f;
    public bool randomiseOffset = false;
    public Vector3 moveAmount = new Vector3(0f, 0f, 0f);

    private Vector3 originalPosition;
    private float phase;


    private void OnEnable()
    {
        // The centre is captured again on every enable, so re-enabling the object while it is
        // displaced shifts the centre of the motion.
        originalPosition = localSpace ? transform.localPosition : transform.position;
        if (randomiseOffset)
        {
            offset = UnityEngine.Random.value;
        }
        // The phase is in radians. A randomised offset in 0..1 gives a phase in 0..2 radians,
        // which staggers objects that share the same settings.
        phase = offset * 2.0f;
    }


    private void Update()
    {
        if (localSpace)
        {
            if (sinCurve)
            {
                // For example, with moveAmount (0,1,0), speed 1 and phase 0, the object is one
                // unit above its centre when Time.time is about 1.57.
                transform.localPosition = originalPosition + Mathf.Sin(Time.time * speed + phase) * moveAmount;
            }
            if (cosCurve)
            {
                // If both curves are enabled, this cosine assignment runs after the sine one and
                // replaces it.
                transform.localPosition = originalPosition + Mathf.Cos(Time.time * speed + phase) * moveAmount;
            }
        }
        else
        {
            if (sinCurve)
            {
                transform.position = originalPosition + Mathf.Sin(Time.time * speed + phase) * moveAmount;
            }
            if (cosCurve)
            {
                transform.position = originalPosition + Mathf.Cos(Time.time * speed + phase) * moveAmount;
            }
        }
    }
}
