/*
 * Destroys its own GameObject at start when the LightsOut level modifier is set.
 */
using UnityEngine;

public class RemoveFromLightsOut : MonoBehaviour
{
    private void Start()
    {
        // Remove if lights out
        if (LevelModifiers.IsModifierSet(LevelModifiers.Modifier.LightsOut)) Destroy(gameObject);
    }
}
