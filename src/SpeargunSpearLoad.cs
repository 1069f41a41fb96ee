/*
 * Slides the object from loadStartPoint's local position to where it sat when enabled, taking
 * 1/speed seconds; a speed of 2 gives 0.5 s.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpeargunSpearLoad : MonoBehaviour
{
    public Transform loadStartPoint;
    public Transform loadEndPoint;
    public float speed = 1.0f;

    void OnEnable()
    {
        StartCoroutine(LoadAnim());
    }
    
    void OnDisable()
    {
        // Snapping to loadEndPoint on disable means the next enable uses it as the end position,
        // even if the slide was cut short.
        transform.localPosition = loadEndPoint.localPosition;
    }
    
    private IEnumerator LoadAnim()
    {
        float t = 0;
        Vector3 startPos = loadStartPoint.localPosition;
        Vector3 endPos = transform.localPosition;

        while (t < 1)
        {
            t += Time.deltaTime * speed;

            if (t > 1)
            {
                t = 1;
            }

            transform.localPosition = Vector3.LerpUnclamped(startPos, endPos, t);
            yield return null;
        }
    }
}
