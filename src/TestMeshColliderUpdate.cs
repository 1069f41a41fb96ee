/*
 * Builds a dynamic cube mesh on enable, assigns it to this object's MeshCollider, and in every
 * LateUpdate moves one corner and reassigns the mesh so the collider follows the deformed shape;
 * OnDestroy frees the mesh.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestMeshColliderUpdate : MonoBehaviour
{
    void OnEnable()
    {
        mesh = new Mesh();
        mesh.MarkDynamic();

        float halfSize = 0.5f;

        Vector3[] vertices = new Vector3[8];
        vertices[0].x = -halfSize; vertices[0].y = -halfSize; vertices[0].z = -halfSize;
        vertices[1].x = halfSize; vertices[1].y = -halfSize; vertices[1].z = -halfSize;
        vertices[2].x = halfSize; vertices[2].y = halfSize; vertices[2].z = -halfSize;
        vertices[3].x = halfSize; vertices[3].y = -halfSize; vertices[3].z = halfSize;
        vertices[4].x = halfSize; vertices[4].y = halfSize; vertices[4].z = halfSize;
        vertices[5].x = -halfSize; vertices[5].y = halfSize; vertices[5].z = -halfSize;
        vertices[6].x = -halfSize; vertices[6].y = halfSize; vertices[6].z = halfSize;
        vertices[7].x = -halfSize; vertices[7].y = -halfSize; vertices[7].z = halfSize;


        // The 8 corners are shared, so the 12 triangles (two per face) reuse indices; the winding
        // order decides which side of each face points outward.
        int[] triangles = new int[36] {
                0, 2, 1, //face front
                0, 5 ,2,
                3, 6, 7, // face back
                3, 4, 6,
                1, 4 ,3, // face right
                1, 2, 4,
                7, 5, 0, // face left
                7, 6, 5,
                7, 1, 3, // face bottom
                7, 0, 1,
                5, 4, 2, // face top
                5, 6 ,4
            };

        this.mesh.hideFlags = HideFlags.DontSave;
        this.mesh.vertices = vertices;
        this.mesh.triangles = triangles;
        this.mesh.RecalculateBounds();
        // Cooking options are turned off, which changes the work done when the mesh is reassigned
        // on every frame.
        GetComponent<MeshCollider>().cookingOptions = MeshColliderCookingOptions.None;
        GetComponent<MeshCollider>().sharedMesh = mesh;
    }

    void OnDestroy()
    {
        if (mesh)
        {
            DestroyImmediate(mesh);
        }
    }

    void LateUpdate()
    {
        Vector3[] vertices = mesh.vertices;
        // Corner 0's x swings between -1.5 and 0.5; for example, Time.time = π/2 gives -0.5 + 1 =
        // 0.5. The collider is only refreshed because sharedMesh is assigned again.
        vertices[0].x = -0.5f + Mathf.Sin(Time.time);
        mesh.vertices = vertices;
        GetComponent<MeshCollider>().sharedMesh = mesh;
    }

    private Mesh mesh;
}
