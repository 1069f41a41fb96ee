/*
 * Lets a caller hide an assigned child renderer by disabling it.
 */
using UnityEngine;

public class RendererParent : MonoBehaviour
{
    public Renderer childRenderer;

    public void HideChild()
    {
        childRenderer.enabled = false;
    }
}
