/*
 * Pressing G passes the whole cut plane array to the voxel object's plane slicing.
 */
using UnityEngine;

public class SlicePlaneTest : MonoBehaviour
{
    public VoxelSlicePlane[] cutPlanes;

    public VoxelObject voxelObject;

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.G))
        {
            voxelObject.SliceByPlane(cutPlanes);
        }
    }
}
