/*
 * At Start, hides every renderer on this object and its children, leaving the object itself in
 * place.
 */
using UnityEngine;

public class LogicWaypoint : MonoBehaviour
{
    private void Start()
    {
        Renderer[] componentsInChildren = GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in componentsInChildren)
        {
            renderer.enabled = false;
        }
    }
}
