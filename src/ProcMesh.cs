/*
 * Moves the four corners of a quad mesh over time, either on the CPU or with a compute shader, as
 * useCompute selects each frame. The compute path dispatches kernel 0 in Update and requests an
 * async GPU readback of computeBuffer into the same vertices array; LateUpdate uploads the result
 * to the mesh once it arrives. hasDataRequest marks a readback in flight: no new dispatch starts
 * while it is set, and both the CPU path and OnDestroy complete it before touching vertices.
 */
using UnityEngine;

public class ProcMesh : MonoBehaviour
{
    public int iterations = 1000;
    public bool useCompute;
    public bool allowAsync;

    /// <summary>
    /// Must be assigned before Awake, which binds computeBuffer to kernel 0 and sets the shader's
    /// parameters.
    /// </summary>
    public ComputeShader procMeshComputeShader;
    ComputeBuffer computeBuffer;
    GraphicsBuffer graphicsBuffer;

    int ShaderParam_Verts = Shader.PropertyToID("_Verts");
    int ShaderParam_VertInfo = Shader.PropertyToID("_VertInfo");
    int ShaderParam_Time = Shader.PropertyToID("_Time");
    int ShaderParam_Iterations = Shader.PropertyToID("_Iterations");
    Mesh mesh;
    Unity.Collections.NativeArray<Vector3> vertices;
    UnityEngine.Rendering.AsyncGPUReadbackRequest dataRequest;
    bool hasDataRequest;
    void Awake()
    {
        mesh = new Mesh();
        // Corners run bottom-left, top-left, top-right, bottom-right; the triangles 0-2-3 and
        // 0-1-2 below split the quad along the diagonal from corner 0 to corner 2.
        vertices = new Unity.Collections.NativeArray<Vector3>(4, Unity.Collections.Allocator.Persistent);
        vertices[0] = new Vector3(-0.5f, -0.5f, 0);
        vertices[1] = new Vector3(-0.5f, 0.5f, 0);
        vertices[2] = new Vector3(0.5f, 0.5f, 0);
        vertices[3] = new Vector3(0.5f, -0.5f, 0);

        mesh.SetVertices(vertices);
        mesh.SetTriangles(new int[] { 0, 2, 3, 0, 1, 2 }, 0);

        // A stride of 12 bytes matches one Vector3, so the buffer holds exactly the four corners
        // and reads back directly into vertices.
        computeBuffer = new ComputeBuffer(4, sizeof(float) * 3);
        computeBuffer.SetData(vertices);
        procMeshComputeShader.SetBuffer(0, ShaderParam_Verts, computeBuffer);
        // The w components 1, 0.74, 0.157 and 0.338 equal the per-corner time multipliers used by
        // the CPU path.
        procMeshComputeShader.SetVectorArray(ShaderParam_VertInfo, new Vector4[]
            {
                    new Vector4(-0.5f, -0.5f, 0f, 1f),
                    new Vector4(-0.5f, 0.5f, 0f, 0.74f),
                    new Vector4(0.5f, 0.5f, 0f, 0.157f),
                    new Vector4(0.5f, -0.5f, 0f, 0.338f),
            });
        procMeshComputeShader.SetFloat(ShaderParam_Time, Time.time);
        procMeshComputeShader.SetInt(ShaderParam_Iterations, iterations);

        gameObject.AddComponent<MeshRenderer>();
        gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
    }

    // Update is called once per frame
    void Update()
    {
        if(!useCompute)
        {
            if (hasDataRequest)
            {
                hasDataRequest = false;
                dataRequest.WaitForCompletion();
            }
            // Every iteration writes the same values, so iterations only scales CPU cost. At
            // Time.time 0 all sines are 0 and the corners sit at ±0.5; a sine of 1 moves corner 0
            // to (-0.3, -0.3).
            for (int i = 0; i < iterations; ++i)
            {
                vertices[0] = new Vector3(-0.5f + Mathf.Sin(Time.time) * 0.2f, -0.5f + Mathf.Sin(Time.time) * 0.2f, 0);
                vertices[1] = new Vector3(-0.5f + Mathf.Sin(Time.time * 0.74f) * 0.2f, 0.5f + Mathf.Sin(Time.time * 0.74f) * 0.2f, 0);
                vertices[2] = new Vector3(0.5f + Mathf.Sin(Time.time * 0.157f) * 0.2f, 0.5f + Mathf.Sin(Time.time * 0.157f) * 0.2f, 0);
                vertices[3] = new Vector3(0.5f + Mathf.Sin(Time.time * 0.338f) * 0.2f, -0.5f + Mathf.Sin(Time.time * 0.338f) * 0.2f, 0);
            }
            // Bounds are not recalculated, so they stay as computed from the unmoved quad in
            // Awake.
            mesh.SetVertices(vertices, 0, 4, UnityEngine.Rendering.MeshUpdateFlags.DontResetBoneBounds | UnityEngine.Rendering.MeshUpdateFlags.DontRecalculateBounds | UnityEngine.Rendering.MeshUpdateFlags.DontValidateIndices);
        }
        else
        {
            if(!hasDataRequest)
            {
                procMeshComputeShader.SetFloat(ShaderParam_Time, Time.time);
                procMeshComputeShader.SetInt(ShaderParam_Iterations, iterations);
                procMeshComputeShader.Dispatch(0, 1, 1, 1);
                dataRequest = UnityEngine.Rendering.AsyncGPUReadback.RequestIntoNativeArray(ref vertices, computeBuffer);
                hasDataRequest = true;
            }
        }
    }

    private void LateUpdate()
    {
        if(useCompute && hasDataRequest)
        {
            // With allowAsync, the upload waits for a later frame until the request is done or has
            // failed; without it, this frame blocks until the data arrives.
            if (!allowAsync || dataRequest.done || dataRequest.hasError)
            {
                hasDataRequest = false;
                if (!allowAsync)
                {
                    dataRequest.WaitForCompletion();
                }
                // On error the mesh keeps its previous corners, and the cleared flag lets the next
                // Update dispatch again.
                if (!dataRequest.hasError)
                {
                    mesh.SetVertices(vertices, 0, 4, UnityEngine.Rendering.MeshUpdateFlags.DontResetBoneBounds | UnityEngine.Rendering.MeshUpdateFlags.DontRecalculateBounds | UnityEngine.Rendering.MeshUpdateFlags.DontValidateIndices);
                }
            }
        }
    }

    private void OnDestroy()
    {
        if (hasDataRequest)
        {
            hasDataRequest = false;
            dataRequest.WaitForCompletion();
        }
        if (mesh)
        {
            GameObject.DestroyImmediate(mesh);
            mesh = null;
        }
        if(vertices.IsCreated)
        {
            vertices.Dispose();
        }
        if(computeBuffer != null && computeBuffer.IsValid())
        {
            computeBuffer.Dispose();
        }
    }
}
