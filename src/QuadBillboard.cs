/*
 * Each late update turns the object to face away from the main camera, optionally only about the
 * vertical axis. It can first pin the local position, and then adds a world offset.
 */
using UnityEngine;

public class QuadBillboard : MonoBehaviour
{
    public bool ignoreY;
    public bool forceLocalPosition;
    public Vector3 localPosition;

    public bool forceWorldOffset;
    public bool useParentScaleInWorldOffset;
    public Vector3 worldOffset;
    
    void LateUpdate () 
    {
        if (forceLocalPosition)
        {
            transform.localPosition = localPosition;
        }

        Camera cam = Camera.main;
        if (cam)
        {
            Vector3 camPos = cam.transform.position;
            Vector3 sparePos = transform.position;
            if (ignoreY)
            {
                // Matching heights makes the look direction horizontal.
                camPos.y = sparePos.y;
            }

            Vector3 forwardDir = (sparePos - camPos).normalized;
            transform.rotation = Quaternion.LookRotation(forwardDir);
        }
        
        // Do non billboard things
        
        if (forceWorldOffset) 
        {
           // The offset is added every frame, so it stays fixed only when forceLocalPosition
           // resets the position first. For example, offset y 1 with parent scale y 2 moves the
           // object 2 units.
           if (useParentScaleInWorldOffset && transform.parent)
           {
               transform.position += worldOffset * transform.parent.localScale.y;
           }
           else
           {
               transform.position += worldOffset;
           }
        }
    }
}
