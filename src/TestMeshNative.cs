/*
 * Builds a three-vertex mesh with position, normal, tangent and uv data, acquires read-only mesh
 * data for it, and reads vertex stream 0 through a raw pointer cast to MeshData. It logs the raw
 * floats, the vertex attribute layout and each pointer position beside the managed vertices, so
 * the layout can be checked. Gizmos draw the pointer positions while playing, and OnDestroy
 * disposes the mesh data and the mesh.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Unity.Collections.LowLevel.Unsafe;

public class TestMeshNative : MonoBehaviour {

    /// <summary>
    /// The field order and sizes must match stream 0's interleaved layout: 3+3+4+2 = 12 floats (48
    /// bytes) per vertex. Only then does meshPtr[i] line up with vertex i.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1812")]
    public struct MeshData
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Vector2 uv;
    }

    unsafe MeshData* meshPtr;
    Mesh.MeshDataArray meshDataArray;

    public Mesh mesh;
    int numVertices;
    Mesh mesh2;

    unsafe void Start () {
        mesh2 = new Mesh();
        mesh2.MarkDynamic();
        mesh2.vertices = new Vector3[]
        {
            new Vector3(1f,2f,3f),
            new Vector3(4f,5f,6f),
            new Vector3(7f,8f,9f)};
        mesh2.normals = new Vector3[]
        {
            new Vector3(1,0,0),
            new Vector3(0,1,0),
            new Vector3(0,0,1) };
        mesh2.tangents = new Vector4[]
        {
            new Vector4(1, 0, 0, 1),
            new Vector4(0, 1, 0, 1),
            new Vector4(0, 0, 1, 1)
        };
        mesh2.uv = new Vector2[]
        {
            new Vector2(1,0),
            new Vector2(0,1),
            new Vector2(1,1)
        };

        if (mesh.colors32.Length == 0) Debug.Log("no colours");
        if (mesh.uv2.Length == 0) Debug.Log("no uv2");
        if (mesh.uv.Length == 0) Debug.Log("no uv");
        if (mesh.normals.Length == 0) Debug.Log("no normals");
        if (mesh.tangents.Length == 0) Debug.Log("no tangent");

        // meshPtr points into meshDataArray, so it is valid only until the array is disposed in
        // OnDestroy.
        meshDataArray = Mesh.AcquireReadOnlyMeshData(mesh2);
        meshPtr = (MeshData*)NativeArrayUnsafeUtility.GetUnsafeReadOnlyPtr(meshDataArray[0].GetVertexData<MeshData>(0));
        var floatptr = (float*)meshPtr;
        this.numVertices = mesh2.vertexCount;


        // Twenty floats cover vertex 0 and most of vertex 1. If the layout matches MeshData,
        // indices 0..2 read 1,2,3, then 1,0,0 for the normal, 1,0,0,1 for the tangent, 1,0 for the
        // uv, and 4,5,6 at indices 12..14.
        for(int i = 0; i < 20; i++)
        {
            Debug.Log(i + ": " + floatptr[i]);
        }

        Debug.Log("mesh.vertexBufferCount: " + mesh2.vertexBufferCount);
        Debug.Log("mesh.vertexAttributeCount: " + mesh2.vertexAttributeCount);
        for(int i = 0; i < mesh2.vertexAttributeCount; i++) {
            var attr = mesh2.GetVertexAttribute(i);
            Debug.Log(attr.attribute + ", " + attr.dimension + ", " + attr.format + ", " + attr.stream);
        }

        var realVerticies = mesh2.vertices;
        for (int i = 0; i < this.numVertices; i++)
        {
            Debug.Log(meshPtr[i].position.ToString() + " =?= " + realVerticies[i].ToString());
        }

    }

    unsafe void OnDestroy()
    {
        // A non-null pointer means Start acquired the mesh data, so the pointer is used as the
        // sign that there is an array to dispose.
        if (meshPtr != null)
        {
            meshDataArray.Dispose();
            meshPtr = null;
        }
        if (mesh2)
        {
            DestroyImmediate(mesh2);
        }
    }

    unsafe void OnDrawGizmos()
    {
        if (Application.isPlaying)
        {
            // numVertices stays 0 until Start sets it, so no pointer is read before the data is
            // acquired.
            for (int i = 0; i < this.numVertices; ++i)
            {
                Gizmos.DrawCube(meshPtr[i].position, Vector3.one * 0.03f);
            }
        }
    }
}
