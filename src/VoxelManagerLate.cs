/*
 * Outside menus, runs the second voxel element pass once whenever doLateRecreation is set,
 * clearing the flag first.
 */
using UnityEngine;

public class VoxelManagerLate : MonoBehaviour
{
    public static bool doLateRecreation;

    public void LateUpdate()
    {
        if (!GameManager.InMenu && doLateRecreation)
        {
            doLateRecreation = false;
            VoxelElement.LateUpdateVoxelElements2();
        }
    }
}
