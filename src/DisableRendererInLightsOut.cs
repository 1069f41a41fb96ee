/*
 * Hides the assigned renderer when the LightsOut level modifier is set, checking in both Awake and
 * Start, then removes this component once Start has run.
 */
using UnityEngine;

public class DisableRendererInLightsOut : MonoBehaviour
{
    public Renderer renderer;

    void Awake()
    {
        if (renderer && LevelModifiers.IsModifierSet(LevelModifiers.Modifier.LightsOut))
        {
            renderer.enabled = false;
        }
    }

    void Start()
    {
        if (renderer && LevelModifiers.IsModifierSet(LevelModifiers.Modifier.LightsOut))
        {
            renderer.enabled = false;
        }
        Destroy(this);
    }
}
