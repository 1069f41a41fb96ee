/*
 * In each LateUpdate outside menus, runs the shared voxel element late-update pass.
 */
using UnityEngine;

public class VoxelManager : MonoBehaviour
{
    public void LateUpdate()
    {
        if (!GameManager.InMenu)
        {
            VoxelElement.LateUpdateVoxelElements();
        }
    }
}
