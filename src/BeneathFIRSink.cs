/*
 * Moves its object down at 0.5 units per second in world space and destroys it after 30 seconds,
 * which is a total drop of 15 units. It also offers a static recursive layer setter.
 */
using System;
using UnityEngine;

public class BeneathFIRSink : MonoBehaviour
{
    private void OnEnable()
    {
    }

    private void Update()
    {
        base.transform.Translate(0f, -Time.deltaTime * 0.5f, 0f, Space.World);
        this.t += Time.deltaTime;
        if (this.t > 30f)
        {
            UnityEngine.Object.Destroy(base.gameObject);
        }
    }

    /// <summary>
    /// Sets the layer on the object, then recurses depth-first through every child, so all
    /// descendants get the same layer.
    /// </summary>
    public static void SetLayerRecursively(GameObject go, int layer)
    {
        go.layer = layer;
        Transform objectTransform = go.transform;
        int childCount = objectTransform.childCount;
        for (int i = 0; i < childCount; i++)
        {
            BeneathFIRSink.SetLayerRecursively(objectTransform.GetChild(i).gameObject, layer);
        }
    }

    private float t;
}
