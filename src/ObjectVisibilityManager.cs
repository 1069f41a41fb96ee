/*
 * Collects ObjectVisibility instances whose shown state must flip and applies them all in one
 * LateUpdate pass, then empties the list. The list is static, so OnDestroy clears it to stop
 * entries outliving the manager.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectVisibilityManager : MonoBehaviour
{
    public static List<ObjectVisibility> objectsChangedThisFrame = new List<ObjectVisibility>();

    private void OnDestroy()
    {
        int length = objectsChangedThisFrame.Count;

        for (int i = 0; i < length; i++)
        {
            objectsChangedThisFrame[i] = null;
        }

        objectsChangedThisFrame.Clear();
    }

    private void LateUpdate()
    {
        int length = objectsChangedThisFrame.Count;

        for (int i = 0; i < length; i++)
        {
            objectsChangedThisFrame[i].UpdateVisibility();
        }

        objectsChangedThisFrame.Clear();
    }

    public static void ObjectChanged(ObjectVisibility objectVisibility)
    {
        objectsChangedThisFrame.Add(objectVisibility);
    }
}
