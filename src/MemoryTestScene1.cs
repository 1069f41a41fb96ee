/*
 * Allocates a configurable load of dynamic meshes and one raw native block in Start, holds them
 * while the scene runs, and releases both in OnDestroy. Unused assets are unloaded and a garbage
 * collection is forced around both phases. After three seconds, Space or any of five gamepad
 * buttons loads the scene named by loadLevel, which destroys this component and so triggers the
 * release.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Rewired;
using Unity.Collections.LowLevel.Unsafe;

public class MemoryTestScene1 : MonoBehaviour {
    public int numMeshes = 100;
    public int vertexCount = 100000;
    public int indexCount = 30000;
    public string loadLevel = "MemoryTest2";

    /// <summary>
    /// Static, so the array outlives the component until OnDestroy clears it.
    /// </summary>
    public static Mesh[] meshes;

    /// <summary>
    /// Set only when numBytes is above zero; Start requests 4-byte alignment from the Persistent
    /// allocator, and OnDestroy frees it with that same allocator.
    /// </summary>
    public unsafe void* byteArray;
    public int numBytes;

    float timer = 0;

    // Start is called before the first frame update
    unsafe void Start()
    {
		Resources.UnloadUnusedAssets();
		System.GC.Collect();

		if (numMeshes > 0)
		{
			meshes = new Mesh[numMeshes];
			for (int meshIdx = 0; meshIdx < numMeshes; ++ meshIdx)
			{
				Mesh mesh = new Mesh();
				// With the defaults, each mesh's source arrays take 72 bytes per vertex
				// (12+12+16+16+8+8), about 7.2 MB for 100000 vertices, plus 120000 bytes of
				// indices.
				Vector3[] vertices = new Vector3[vertexCount];
				Vector3[] normals = new Vector3[vertexCount];
				Vector4[] tangents = new Vector4[vertexCount];
				Color[] colours = new Color[vertexCount];
				Vector2[] uv0 = new Vector2[vertexCount];
				Vector2[] uv1 = new Vector2[vertexCount];
				int[] indices = new int[indexCount];
				mesh.MarkDynamic();
				mesh.vertices = vertices;
				mesh.normals = normals;
				mesh.tangents = tangents;
				mesh.colors = colours;
				mesh.uv = uv0;
				mesh.uv2 = uv1;
				// The index array is left all zero, so every triangle is degenerate and only its
				// size matters.
				mesh.triangles = indices;
				meshes[meshIdx] = mesh;
			}
		}

        if (numBytes > 0)
        {
            byteArray = UnsafeUtility.Malloc(numBytes, 4, Unity.Collections.Allocator.Persistent);
        }
	}

    unsafe void OnDestroy()
    {
        if(meshes != null)
        {
            for (int i = 0; i < meshes.Length; i++)
            {
                Mesh mesh = meshes[i];
                if (mesh != null)
                {
                    // DestroyImmediate releases the mesh now rather than at the end of the frame,
                    // so the unload and collection below run after it is gone.
                    DestroyImmediate(mesh);
                    mesh = null;
                }
                meshes[i] = null;
            }
            meshes = null;
        }
        if(numBytes > 0)
        {
            UnsafeUtility.Free(byteArray, Unity.Collections.Allocator.Persistent);
        }

		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}

    // Update is called once per frame
    void Update()
    {
        timer += Time.deltaTime;
        if(timer > 3)
        {
            bool input = Input.GetKeyDown(KeyCode.Space);
            IList<IGamepadTemplate> gamepads = ReInput.controllers.GetControllerTemplates<IGamepadTemplate>();
            for (int i = 0; i < gamepads.Count; ++i)
            {
                input |= gamepads[i].actionBottomRow1.value;
                input |= gamepads[i].actionBottomRow2.value;
                input |= gamepads[i].actionTopRow1.value;
                input |= gamepads[i].center2.value;
                input |= gamepads[i].center1.value;
            }
            if (input)
            {
                SceneManager.LoadScene(loadLevel);
            }
        }   
    }
}
