/*
 * Shows the showInTopDown objects at start only in top-down camera mode, and not when LightsOut is
 * set while allowWithLightsOut is cleared; otherwise it hides them.
 */
using UnityEngine;

public class TopDownOnly : MonoBehaviour
{
    public bool allowWithLightsOut = true;
    public GameObject[] showInTopDown;
    private void Start()
    {
        if (CameraManager.TopDownMode && (allowWithLightsOut || !LevelModifiers.IsModifierSet(LevelModifiers.Modifier.LightsOut)))
        {
            ObjectUtils.ActivateGameobjects(showInTopDown);
        }
        else
        {
            ObjectUtils.DeactivateGameobjects(showInTopDown);
        }
    }
}
