/*
 * Builds a cube mesh over the blocks of the assigned VoxelElement whose type info has the 2 bit
 * set, renders it with EntityManager.SkeletonFlashMaterial, and shakes the element's Rigidbody
 * with random impulses while it lives. Its lifetime is the element's shockTime: Update decrements
 * it each frame and destroys this object once it reaches zero, so raising shockTime lengthens the
 * effect. voxelElement must be assigned before Start runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class DrawSkeletonVE : MonoBehaviour {
    public Material material;
    public float shockForce = 7f;
    public float shockTorque = 80f;
    public VoxelElement voxelElement;
    const float ShockForceFreqMin = 0.02f;
    const float ShockForceFreqMax = 0.1f;
    float nextShockTime;
    Mesh newMesh;
    Rigidbody voxelObjectRigidbody;

    unsafe void Start()
    {
        nextShockTime = Time.time + Random.Range(ShockForceFreqMin, ShockForceFreqMax);
        var a = voxelElement.blockSize;
        var pos = new Vector3();

        var heightTimesDepth = voxelElement.heightTimesDepth;
        // Reciprocals are computed here from the element's sizes, so the per-block decode below
        // multiplies instead of dividing.
        var heightTimesDepthRecip = 1f / voxelElement.heightTimesDepth;

        var depth = voxelElement.depth;
        var depthRecip = 1f / depth;

        var xOffset = voxelElement.xOffset;
        var yOffset = voxelElement.yOffset;
        var zOffset = voxelElement.zOffset;

        List<Vector3> verts = new List<Vector3>();
        List<int> tris = new List<int>();
        // Covers every cell of the width by height by depth grid.
        var size = voxelElement.width * heightTimesDepth;
        int offset = 0;
        for (int i = 0; i < size; i++)
        {
            byte blockType = voxelElement.blocks[i];

            // Types 0 and 255 are skipped before the lookup; type 0 would otherwise read
            // blockTypeInfo[-1].
            if (blockType == 0 || blockType == 255)
                continue;
            
            // Type info is indexed from type 1; e.g. type 5 reads blockTypeInfo[4], where info 6
            // (bits 4 and 2) passes and info 5 (bits 4 and 1) does not.
            if ((voxelElement.blockTypeInfo[blockType - 1] & 2) == 2)
            {
                // The same twelve triangles as the VoxelObject version: two per face, over corners
                // 0-3 on the bottom square and 4-7 directly above.
                tris.Add(offset);
                tris.Add(offset + 1);
                tris.Add(offset + 2);

                tris.Add(offset);
                tris.Add(offset + 2);
                tris.Add(offset + 3);

                tris.Add(offset + 4);
                tris.Add(offset + 6);
                tris.Add(offset + 5);

                tris.Add(offset + 4);
                tris.Add(offset + 7);
                tris.Add(offset + 6);

                tris.Add(offset + 3);
                tris.Add(offset + 4);
                tris.Add(offset);

                tris.Add(offset + 3);
                tris.Add(offset + 7);
                tris.Add(offset + 4);

                tris.Add(offset + 2);
                tris.Add(offset + 1);
                tris.Add(offset + 5);

                tris.Add(offset + 2);
                tris.Add(offset + 5);
                tris.Add(offset + 6);

                tris.Add(offset + 3);
                tris.Add(offset + 6);
                tris.Add(offset + 7);

                tris.Add(offset + 3);
                tris.Add(offset + 2);
                tris.Add(offset + 6);

                tris.Add(offset + 0);
                tris.Add(offset + 4);
                tris.Add(offset + 5);

                tris.Add(offset + 0);
                tris.Add(offset + 5);
                tris.Add(offset + 1);

                // With heightTimesDepth 16 and depth 4, i 37 maps to h 2, d 1, w 1, which are
                // placed on x, y and z respectively.
                int h = Mathf.FloorToInt(i * heightTimesDepthRecip);
                int d = Mathf.FloorToInt((i - h * heightTimesDepth) * depthRecip);
                int w = i - h * heightTimesDepth - d * depth;
                pos.x = h * a + xOffset;
                pos.y = d * a + yOffset;
                pos.z = w * a + zOffset;

                verts.Add(pos);
                pos.x += a;
                verts.Add(pos);
                pos.z += a;
                verts.Add(pos);
                pos.x -= a;
                verts.Add(pos);

                pos.y += a;
                pos.z -= a;
                verts.Add(pos);
                pos.x += a;
                verts.Add(pos);
                pos.z += a;
                verts.Add(pos);
                pos.x -= a;
                verts.Add(pos);

                // Advancing by 8 keeps each block's indices aligned with the eight corners just
                // added.
                offset += 8;
            }
        }
        newMesh = new Mesh();
        newMesh.vertices = verts.ToArray();
        newMesh.triangles = tris.ToArray();
        var meshFilter = gameObject.AddComponent<MeshFilter>();
        var meshRen = gameObject.AddComponent<MeshRenderer>();
        if (meshFilter != null && newMesh != null)
        {
            meshFilter.sharedMesh = newMesh;
            meshRen.sharedMaterial = EntityManager.SkeletonFlashMaterial;
        }
        else
        {
            // Zeroes shockTime before destroying, the same state Update reaches when the countdown
            // runs out.
            voxelElement.shockTime = 0;
            Destroy(gameObject);
        }
    }

    void OnDestroy()
    {
        if (newMesh != null)
            DestroyImmediate(newMesh);
    }

    void Update()
    {
        // The countdown is shared with the element: with shockTime 0.5 at 60 frames per second,
        // the object lasts about 30 frames.
        voxelElement.shockTime -= Time.deltaTime;
        if (voxelElement.shockTime <= 0)
            Destroy(gameObject);
    }

    void FixedUpdate()
    {
        // Fires on the first fixed step after the scheduled time, then reschedules 0.02 to 0.1
        // seconds ahead, so at most one impulse pair lands per step.
        if (shockForce > 0 && voxelElement != null && nextShockTime < Time.time)
        {
            nextShockTime = Time.time + Random.Range(ShockForceFreqMin, ShockForceFreqMax);
            // The Rigidbody is looked up on the element's GameObject and cached once found.
            if (voxelObjectRigidbody == null)
                voxelObjectRigidbody = voxelElement.GetComponent<Rigidbody>();
            if (voxelObjectRigidbody != null)
            {
                // A force at a point within one unit of the center of mass also spins the body, on
                // top of the random torque.
                voxelObjectRigidbody.AddForceAtPosition(Random.insideUnitSphere * shockForce, voxelObjectRigidbody.worldCenterOfMass + Random.insideUnitSphere, ForceMode.Impulse);
                voxelObjectRigidbody.AddTorque(Random.insideUnitSphere * shockTorque, ForceMode.Impulse);
            }
        }
    }
}
