/*
 * Base for level maintenance steps. Order and RunMaintenance are overridable defaults, and the
 * context menu runs RunMaintenance. SetAdvancedLightStaticInfo marks each found AdvancedLight as
 * wontMove when its GameObject is static.
 */
using UnityEngine;

public class LevelMaintainer : MonoBehaviour
{
    public virtual int Order
    {
        get
        {
            return 0;
        }
    }

    [ContextMenu("Run Maintenance")]
    public void EditorRunMaintenance()
    {
        RunMaintenance();
    }

    public virtual void RunMaintenance()
    {
    }

    public static void RegisterTNObjects()
    {
    }

    public static void SetAdvancedLightStaticInfo()
    {
        AdvancedLight[] advancedLights = Object.FindObjectsOfType<AdvancedLight>();
        foreach (AdvancedLight advancedLight in advancedLights)
        {
            advancedLight.wontMove = advancedLight.gameObject.isStatic;
        }
    }
}
