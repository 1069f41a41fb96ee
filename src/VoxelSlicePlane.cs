/*
 * Makes a scene object act as a cutting plane for voxel objects. Pressing Space asks
 * testVoxelObject to slice itself along this transform's up axis through its position. A static
 * helper clears every filled block whose center lies on the positive side of a given Plane, and
 * editor gizmos draw the plane.
 */
using UnityEngine;

public class VoxelSlicePlane : MonoBehaviour {
    public VoxelObject testVoxelObject;

    void Update () {
        if(Input.GetKeyDown(KeyCode.Space)) {
            testVoxelObject.SliceByPlane(transform.up, transform.position);
        }
    }

    public static void SliceVoxelObject(VoxelObject voxelObject, Plane slicePlane) {
        for(int x = 0; x < voxelObject.width; x++) {
            for(int y = 0; y < voxelObject.height; y++) {
                for(int z = 0; z < voxelObject.depth; z++) {

                    // Blocks are stored flat with z varying fastest; with heightTimesDepth 12 and
                    // depth 4, block (1,2,3) sits at 12 + 8 + 3 = 23.
                    int index = x * voxelObject.heightTimesDepth + y * voxelObject.depth + z;

                    //If filled, see if it's on the side of the slice plane that should be removed
                    if(voxelObject.blocks[index] > 0) {
                        //Get the world position of the center of this block
                        Vector3 blockPosition = voxelObject.BlockToWorldPosition(x, y, z);

                        // Plane.GetSide is true only for points strictly on the side the normal
                        // points to, so blocks exactly on the plane or behind it are kept.
                        if(slicePlane.GetSide(blockPosition)) {
                            voxelObject.SetBlock(x, y, z, 0);
                        }
                    }
                }
            }
        }
    }

    //Plane is 5x5 that indicated the slice plane
    void OnDrawGizmos () {
        float scale = 5f;

        // Drawing in local space makes the thin square follow the object's rotation, and the short
        // line marks local up, which is the slice normal passed in Update.
        Gizmos.matrix = transform.localToWorldMatrix;

        Gizmos.color = new Color(1f, 0.1f, 0f, 0.2f);
        Gizmos.DrawCube(Vector3.zero, new Vector3(scale, 0.001f, scale));

        Gizmos.color = new Color(1f, 0.1f, 0f, 0.5f);
        Gizmos.DrawWireCube(Vector3.zero, new Vector3(scale, 0.001f, scale));

        Gizmos.color = new Color(1f, 0.75f, 0.5f, 0.5f);
        Gizmos.DrawLine(Vector3.zero, Vector3.up * 0.3f);
        Gizmos.DrawLine(Vector3.forward * -scale * 0.5f, Vector3.forward * scale * 0.5f);
        Gizmos.DrawLine(Vector3.right * -scale * 0.5f, Vector3.right * scale * 0.5f);

        Gizmos.matrix = Matrix4x4.identity;
    }
}
