/*
 * Builds a cube mesh over every block of the parent VoxelObject whose value is 3, renders it with
 * EntityManager.SkeletonFlashMaterial, and removes itself when a lifetime countdown ends. Start
 * does the one-time mesh build and starts the countdown coroutine. Meanwhile FixedUpdate kicks the
 * parent's Rigidbody with random force and torque impulses at short random intervals, and
 * OnDestroy releases the generated mesh.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DrawSkeleton : MonoBehaviour {
    public Material material;
    public float lifetime = 2.3f;
    public float shockForce = 7f;
    public float shockTorque = 80f;
    const float ShockForceFreqMin = 0.02f;
    const float ShockForceFreqMax = 0.1f;
    float nextShockTime;
    Mesh newMesh;
    VoxelObject voxelObject;
    Rigidbody voxelObjectRigidbody;

    void Start () {
        voxelObject = GetComponentInParent<VoxelObject>();
        nextShockTime = Time.time + Random.Range(ShockForceFreqMin, ShockForceFreqMax);
        var a = voxelObject.blockSize;
		var pos = new Vector3();

		var heightTimesDepth = voxelObject.heightTimesDepth;
        var heightTimesDepthRecip = voxelObject.heightTimesDepthRecip;
        
        var depth = voxelObject.depth;
        var depthRecip = voxelObject.depthRecip;
        
        var xOffset = voxelObject.xOffset;
        var yOffset = voxelObject.yOffset;
        var zOffset = voxelObject.zOffset;
        
		List<Vector3> verts = new List<Vector3>();
		List<int> tris = new List<int>();
		var size = voxelObject.numBlocks;
		int offset = 0;
		// offset counts the vertices emitted so far; each matching block adds 8, so the triangle
		// indices below point at that block's own corners.
		for (int i = 0; i < size; i++)
        {
			if (voxelObject.blocks [i] == 3)
            {
				// Twelve triangles, two per cube face, over corners 0-3 (the bottom square) and
				// 4-7 (the same square one block higher).
				tris.Add(offset);
				tris.Add(offset+1);
				tris.Add(offset+2);
				
				tris.Add(offset);
				tris.Add(offset+2);
				tris.Add(offset+3);
				
				tris.Add(offset+4);
				tris.Add(offset+6);
				tris.Add(offset+5);
				
				tris.Add(offset+4);
				tris.Add(offset+7);
				tris.Add(offset+6);
				
				tris.Add(offset+3);
				tris.Add(offset+4);
				tris.Add(offset);
				
				tris.Add(offset+3);
				tris.Add(offset+7);
				tris.Add(offset+4);
				
				tris.Add(offset+2);
				tris.Add(offset+1);
				tris.Add(offset+5);
				
				tris.Add(offset+2);
				tris.Add(offset+5);
				tris.Add(offset+6);
				
				tris.Add(offset+3);
				tris.Add(offset+6);
				tris.Add(offset+7);
				
				tris.Add(offset+3);
				tris.Add(offset+2);
				tris.Add(offset+6);
				
				tris.Add(offset+0);
				tris.Add(offset+4);
				tris.Add(offset+5);
				
				tris.Add(offset+0);
				tris.Add(offset+5);
				tris.Add(offset+1);

                // Decodes the flat index as i = h * heightTimesDepth + d * depth + w, with h on x,
                // d on y and w on z; e.g. heightTimesDepth 16, depth 4 and i 37 give h 2, d 1, w
                // 1.
                int h = Mathf.FloorToInt(i * heightTimesDepthRecip);
                int d = Mathf.FloorToInt((i - h * heightTimesDepth) * depthRecip);
                int w = i - h * heightTimesDepth - d * depth;
				pos.x = h*a + xOffset;
				pos.y = d*a + yOffset;
				pos.z = w*a + zOffset;

				// The bottom corners go in the order (x,z), (x+a,z), (x+a,z+a), (x,z+a), then the
				// same four repeat one block up.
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
				
				offset += 8;
			}
		}
		newMesh = new Mesh();
		newMesh.vertices = verts.ToArray();
		newMesh.triangles = tris.ToArray();
		var meshFilter = gameObject.AddComponent<MeshFilter>();
		var meshRen = gameObject.AddComponent<MeshRenderer>();
		// If setup fails, the object is removed at once instead of waiting out the lifetime.
		if (meshFilter != null && newMesh != null) {
			meshFilter.sharedMesh = newMesh;
			meshRen.sharedMaterial = EntityManager.SkeletonFlashMaterial;
            StartCoroutine(DestroyAfterTime(lifetime));
        }
        else
            Destroy(gameObject);
    }

    void OnDestroy()
    {
        if (newMesh != null)
            DestroyImmediate(newMesh);
    }

    void FixedUpdate()
    {
        // The strict less-than fires the shock on the first fixed step after the scheduled time;
        // the parent's Rigidbody is looked up lazily and looked up again on later shocks while
        // none is found.
        if (shockForce > 0 && voxelObject != null && nextShockTime < Time.time)
        {
            nextShockTime = Time.time + Random.Range(ShockForceFreqMin, ShockForceFreqMax);
            if (voxelObjectRigidbody == null)
                voxelObjectRigidbody = voxelObject.GetComponent<Rigidbody>();
            if (voxelObjectRigidbody != null)
            {
                // Applying the impulse at a point up to one unit from the center of mass adds spin
                // on top of the separate random torque.
                voxelObjectRigidbody.AddForceAtPosition(Random.insideUnitSphere * shockForce, voxelObjectRigidbody.worldCenterOfMass + Random.insideUnitSphere, ForceMode.Impulse);
                voxelObjectRigidbody.AddTorque(Random.insideUnitSphere * shockTorque, ForceMode.Impulse);
            }
        }
    }

    IEnumerator DestroyAfterTime(float time)
    {
        // Counts down by scaled frame time, so a zero time scale also pauses the countdown.
        while (time > 0)
        {
            time -= Time.deltaTime;
            yield return null;
        }
        Destroy(gameObject);
    }
}
