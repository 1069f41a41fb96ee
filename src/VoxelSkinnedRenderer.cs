/*
 * Builds a two-copy mesh from testMesh for shader-side skinning. The second copy is marked by
 * uv.x, and each copy has its own triangle set. The vertices are packed into a compact custom
 * layout and uploaded to the GPU. Meshes are shared through a static reference-counted cache keyed
 * by commonMeshID. Every frame, bone matrices relative to rootBone are written into the instance's
 * own material.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;

public class VoxelSkinnedRenderer : MonoBehaviour {
	/// <summary>
	/// A negative value means no sharing, so the instance builds and owns its mesh.
	/// </summary>
	public int commonMeshID = -1;

	/// <summary>
	/// The cache is static and shared by all instances; CachedMeshUses holds how many live
	/// instances use each cached mesh.
	/// </summary>
	static Dictionary<int, Mesh> CachedMeshes = new Dictionary<int, Mesh>();
	static Dictionary<int, int> CachedMeshUses = new Dictionary<int, int>();
	
	public Mesh testMesh;
	public Material testMaterial;

	private Mesh mesh;
	private Material material;
	
	public Transform[] bones;
	public Transform rootBone;

	/// <summary>
	/// Field order and sizes must match VertexLayout: position 12 bytes, normal 12, tangent 4
	/// SNorm8 bytes, and two half UVs, for 32 bytes per vertex.
	/// </summary>
	struct VoxelSkinnedMeshVertex {
		public Vector3 pos;
		public Vector3 normal;
		public byte tangentX, tangentY, tangentZ, tangentW;
		public Unity.Mathematics.half2 uv;
	}

	readonly VertexAttributeDescriptor[] VertexLayout = new[] {
		new VertexAttributeDescriptor(attribute: VertexAttribute.Position, dimension: 3),
		new VertexAttributeDescriptor(attribute: VertexAttribute.Normal, dimension: 3),
		new VertexAttributeDescriptor(attribute: VertexAttribute.Tangent, format: VertexAttributeFormat.SNorm8, dimension: 4),
		new VertexAttributeDescriptor(attribute: VertexAttribute.TexCoord0, format: VertexAttributeFormat.Float16, dimension: 2),
	};

	private static byte FloatToSNormByte(float v) {
		// Maps [-1, 1] to [-127, 127] and stores the signed value's bits. For example, 0.5 becomes
		// 64, and -1 becomes -127, stored as 129.
		return unchecked((byte)(sbyte)Mathf.RoundToInt(Mathf.Clamp(v, -1f, 1f) * 127f));
	}

	private void Awake() {
		// On a cache hit, TryGetValue fills mesh directly and the build is skipped.
		if (commonMeshID < 0 || !CachedMeshes.TryGetValue(commonMeshID, out mesh)) {
			var bounds = new Bounds(Vector3.zero, Vector3.one * 10);

			// testMesh must have normals, tangents and UVs for every vertex, or indexing past the
			// end of those arrays throws.
			Vector3[] baseVerts = testMesh.vertices;
			Vector3[] baseNormals = testMesh.normals;
			int[] baseTris = testMesh.triangles;
			Vector2[] baseUVs = testMesh.uv;
			Vector4[] baseTangents = testMesh.tangents;

			NativeArray<VoxelSkinnedMeshVertex> verts = new NativeArray<VoxelSkinnedMeshVertex>(baseVerts.Length * 2, Allocator.Temp);
			NativeArray<int> tris = new NativeArray<int>(baseTris.Length * 2, Allocator.Temp);

			for (int i = 0; i < baseVerts.Length; i++) {
				var tangent = baseTangents[i];
				var vert = new VoxelSkinnedMeshVertex {
					pos = baseVerts[i], normal = baseNormals[i],
					tangentX = FloatToSNormByte(tangent.x), tangentY = FloatToSNormByte(tangent.y), tangentZ = FloatToSNormByte(tangent.z), tangentW = FloatToSNormByte(tangent.w),
					uv = new Unity.Mathematics.half2(baseUVs[i])
				};
				// Only the original uv.y is kept; uv.x is overwritten with 0 for the first copy
				// and 1 for the second.
				vert.uv.x = (Unity.Mathematics.half)0;
				verts[i] = vert;
				vert.uv.x = (Unity.Mathematics.half)1;
				verts[i + baseVerts.Length] = vert;
			}

			for (int i = 0; i < baseTris.Length; i++) {
				tris[i] = baseTris[i];
				// Second-copy indices are offset by the base vertex count, so with 24 base
				// vertices index 5 becomes 29.
				tris[i + baseTris.Length] = baseTris[i] + baseVerts.Length;
			}

			// Validation and bounds recalculation are skipped, and the fixed 10-unit box centred
			// at the origin is used as the bounds instead.
			var updateFlags = MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontResetBoneBounds | MeshUpdateFlags.DontRecalculateBounds;

			mesh = new Mesh();
			mesh.Clear(keepVertexLayout: true);
			mesh.SetVertexBufferParams(verts.Length, VertexLayout);
			mesh.SetVertexBufferData(verts, 0, 0, verts.Length, 0, updateFlags);
			// 32-bit indices keep the doubled vertex count addressable beyond 65535.
			mesh.SetIndexBufferParams(tris.Length, IndexFormat.UInt32);
			mesh.SetIndexBufferData(tris, 0, 0, tris.Length, updateFlags);

			mesh.subMeshCount = 1;
			mesh.SetSubMesh(0, new SubMeshDescriptor {
				topology = MeshTopology.Triangles,
				vertexCount = verts.Length,
				indexCount = tris.Length,
				bounds = bounds
			}, updateFlags);

			mesh.bounds = bounds;

			// Frees the CPU-side copy, so the mesh data can no longer be read from script.
			mesh.UploadMeshData(markNoLongerReadable: true);
			verts.Dispose();
			tris.Dispose();

			if (commonMeshID >= 0) {
				CachedMeshes[commonMeshID] = mesh;
				// The use count starts at 1 for this first user.
				CachedMeshUses[commonMeshID] = 1;
			}
		} else if (commonMeshID >= 0) {
			CachedMeshUses[commonMeshID]++;
		}
		
		var filter = gameObject.AddComponent<MeshFilter>();
		var meshRenderer = gameObject.AddComponent<MeshRenderer>();

		filter.sharedMesh = mesh;
		// Each instance copies the material, so each one's _Bones values stay separate from the
		// others.
		material = new Material(testMaterial);
		meshRenderer.sharedMaterial = material;
	}

	void LateUpdate() {
		Matrix4x4 worldToRoot = rootBone.worldToLocalMatrix;

		Matrix4x4[] boneMatrices = new Matrix4x4[bones.Length];
		
		for (int i = 0; i < bones.Length; i++) {
			// Expresses each bone's transform in rootBone's local space.
			boneMatrices[i] = worldToRoot * bones[i].localToWorldMatrix;
		}

		material.SetMatrixArray("_Bones", boneMatrices);
	}

	private void OnDestroy() {
		if (commonMeshID >= 0) {
			// Decrements the shared count and destroys the cached mesh once the last user is gone;
			// this assumes Awake registered the same ID.
			var uses = CachedMeshUses[commonMeshID];
			uses--;
			CachedMeshUses[commonMeshID] = uses;

			if (uses <= 0) {
				DestroyImmediate(CachedMeshes[commonMeshID]);
				CachedMeshes.Remove(commonMeshID);
			}
		} else if (mesh) {
			// An unshared mesh belongs to this instance alone and is destroyed directly.
			DestroyImmediate(mesh);
		}
		mesh = null;
		if (material) {
			DestroyImmediate(material);
		}
		material = null;
	}
}
