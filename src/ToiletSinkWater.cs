/*
 * Waits until the plug is missing or has moved more than 0.1 units from where it was on enable. It
 * then plays a drain sound, lowers the water 0.5 units along an easing curve, and destroys the
 * object.
 */
using UnityEngine;

public class ToiletSinkWater : MonoBehaviour
{
	float speed = 0.2f;

    public Transform plug;
    Vector3 plugPosition;
    const float plugMinDistance = 0.1f;
    /// <summary>
    /// The threshold is squared so it can be compared with SqrMagnitude without a square root.
    /// </summary>
    const float plugMinDistanceSqr = plugMinDistance*plugMinDistance;

    public string sinkDrainSound;

    Vector3 position;
    Vector3 positionTarget;
    bool draining;
    float t;

    void OnEnable()
    {
        position = transform.position;
        positionTarget = position;
        positionTarget.y -= 0.5f;

        if (plug)
        {
            plugPosition = plug.position;
        }
    }

    void Update()
    {
        if (draining)
        {
            // At speed 0.2 the drain takes five seconds, and t*t makes it start slowly and speed
            // up.
            t += Time.deltaTime * speed;
            if (t >= 1)
            {
                transform.position = positionTarget;
                Destroy(gameObject);
            }
            else
            {
                transform.position = Vector3.Lerp(position, positionTarget, t*t);
            }
        }
        else if(!plug || Vector3.SqrMagnitude(plug.position - plugPosition) > plugMinDistanceSqr)
        {
            draining = true;
            JALVIRIOSoundManager.PlayOneShot(sinkDrainSound, transform.position);
        }
    }
}
