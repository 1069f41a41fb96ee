/*
 * Turns roll about its z axis from its enable-time rotation by 0 to 90 degrees over each second,
 * snapping back as t wraps, while thing keeps the forward direction it had when enabled.
 */
using UnityEngine;

public class RollThing : MonoBehaviour
{
    public Transform roll;
    public Transform thing;


    Quaternion startR;
    Vector3 dir;
    float t;

    void OnEnable()
    {
        startR = roll.rotation;
        dir = thing.forward;
    }

    // Update is called once per frame
    void Update()
    {
        t += Time.deltaTime;
        while(t > 1.0f)
        {
            t -= 1.0f;
        }
        roll.rotation = startR * Quaternion.Euler(0, 0, 90 * t);
        thing.rotation = Quaternion.LookRotation(dir);
    }
}
