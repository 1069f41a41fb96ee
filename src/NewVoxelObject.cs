/*
 * Models an object as a grid of voxel cells, splits that grid into groups of touching cells, and
 * writes per-face quad geometry into shared static buffers. InitGlobals allocates the static pools
 * once, and Awake calls it. GetMeshInfo reads the attached mesh's bounds and corner UVs so that
 * voxel faces line up with that mesh and its texture. SeparateChunks calls BuildChunkList to group
 * solid cells by adjacency and by the connections anchored in them. It then drops connections that
 * no group reached and clones the object once per group, relinking neighbours through
 * ReplaceConnection. AddLowQualityMeshDataForFace appends one quad at the static
 * vertIndex/indexIndex cursors, so every instance shares those buffers and must write its faces
 * one object at a time.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Object = UnityEngine.Object;

public class NewVoxelObject : MonoBehaviour
{
	/// <summary>
	/// Cleared when the parent link is removed by either RemoveConnection overload. After that,
	/// GetEnemy returns null even though enemy is still set.
	/// </summary>
	public bool connectedToEnemy = true;
    
	public int width = 10;
	public int height = 10;
	public int depth = 10;
	/// <summary>
	/// Must equal height * depth, because a cell's index is x * heightTimesDepth + y * depth + z.
	/// With the defaults that is 10 * 10 = 100, so x advances in steps of 100.
	/// </summary>
	public int heightTimesDepth = 100;
	/// <summary>
	/// Edge length of one voxel in local units. Each face vertex is an offset plus a cell index or
	/// index + 1 times this. GetMeshInfo overwrites it from the mesh's z extent when
	/// desiredVoxelSize is zero or less.
	/// </summary>
	public float blockSize = 0.1f;
	public float xLength = 1f;
	public float yLength = 1f;
	public float zLength = 1f;
	/// <summary>
	/// When false, GetMeshInfo returns at once. GetMeshInfo also sets it false itself when no
	/// baseMesh is assigned and the object has no MeshFilter.
	/// </summary>
	public bool useParentsMesh = true; 
	/// <summary>
	/// Per-face UV offsets, used only when there is no baseMesh. The slots are 0 = -x, 1 = +x, 2 =
	/// -y, 3 = +y, 4 = -z and 5 = +z, and each offset is added after the matching multiplier.
	/// </summary>
	public Vector2[] uvOffsets = new Vector2[6];
	/// <summary>
	/// Per-face UV scales in the same slot order as uvOffsets. The default of 1 on both axes leaves
	/// the grid UVs unchanged.
	/// </summary>
	public Vector2[] uvMultipliers = new Vector2[]
		{new Vector2(1f,1f),new Vector2(1f,1f),new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(1f, 1f)};
    
	/// <summary>
	/// Link to another voxel object. ScanConnections logs an error when more than one link has
	/// otherIsParent set. Clone moves the transform of a link marked otherIsTransformChild under
	/// the new clone.
	/// </summary>
	[Serializable]
	public class Connection
	{
		public NewVoxelObject other;
		public bool otherIsParent;
		public bool otherIsTransformChild;
        
		/// <summary>
		/// Destroyed by DeleteReliantObjects when this link is removed. The array itself must be
		/// non-null because its Length is read without a check.
		/// </summary>
		public GameObject[] connectionReliantGameObjects;
	}

	/// <summary>
	/// Jagged pools built in InitGlobals with 64 buckets each. Bucket i holds (i + 1) * 1024
	/// elements, so sizes run from 1024 up to 65536.
	/// </summary>
	public static Vector2[][] Vector2ArrayCache;
	public static Vector2[][] Vector2ArrayCache2;
	public static Vector3[][] Vector3ArrayCache;
	public static Vector4[][] Vector4ArrayCache;
	public static Color[][] ColorArrayCache;
	/// <summary>
	/// Built with 256 buckets, where bucket i holds (i + 1) * 512 * 3 ints. For example, bucket 0
	/// has 1536 ints and bucket 255 has 393216.
	/// </summary>
	public static int[][] IndexArrayCache;
	/// <summary>
	/// Each face takes 4 vertices and 6 indices. The vertex arrays therefore fill after 60000 / 4 =
	/// 15000 faces, while the 120000-entry index array would last 20000 faces.
	/// </summary>
	const int CachedVertexArraysLength = 60000;
	const int CachedIndexArraysLength = CachedVertexArraysLength * 2;

	/// <summary>
	/// Flat buffers shared by every instance. AddLowQualityMeshDataForFace writes into them at the
	/// static vertIndex and indexIndex cursors.
	/// </summary>
	public static Vector2[] arrayCacheUVs;
	public static Vector2[] arrayCacheUV2s;
	public static Vector3[] arrayCacheVertices;
	public static Vector3[] arrayCacheNormals;
	public static Vector4[] arrayCacheTangents;
	public static Color[] arrayCacheColors;
	public static int[] arrayCacheIndices;
    
	/// <summary>
	/// Removed links are set to null and never compacted, so every loop over this array checks each
	/// entry for null.
	/// </summary>
	public Connection[] connections;
	/// <summary>
	/// Taken from connections.Length in Awake, so connections must already be assigned when the
	/// component wakes. It stays equal to the array length even after entries are nulled.
	/// </summary>
	int numConnections;

	public UnityEngine.Joint joint;
	public Enemy enemy;
	/// <summary>
	/// hasParent and numChildren are recomputed from connections by ScanConnections. Removing a
	/// parent link also clears hasParent.
	/// </summary>
	public bool hasParent;
	public int numChildren;

	/// <summary>
	/// Local-space position of the grid's minimum corner. GetMeshInfo sets it to the mesh bounds
	/// minimum unless onlyUseParentMeshUVs is true.
	/// </summary>
	public float xOffset, yOffset, zOffset;
	Vector3 halfBlock;
	/// <summary>
	/// Multiplying a cell coordinate by these gives a fraction across a face. For instance, uvModZ
	/// = 0.1 maps cell z = 3 to the span 0.3 to 0.4.
	/// </summary>
	public float uvModX, uvModY, uvModZ;

	/// <summary>
	/// Guards InitGlobals so that the static pools are allocated only once per process.
	/// </summary>
	private static bool GlobalsInitialised = false;

	public int numBlocks, numActiveBlocks;
	/// <summary>
	/// One byte per cell, laid out as x * heightTimesDepth + y * depth + z. BuildChunkList treats a
	/// zero byte as an empty cell and skips it.
	/// </summary>
	public byte[] blocks, blockEffects;
	/// <summary>
	/// Parallel arrays: baseBlocks[j] is a cell index, and baseBlocksConnections[j] is the index in
	/// connections of the link anchored at that cell.
	/// </summary>
	public int[] baseBlocks, baseBlocksConnections;
	public ushort[] palette;

	/// <summary>
	/// For each of the six bounding-box faces, these hold the UVs the mesh has at that face's two
	/// diagonal corners. GetMeshInfo fills them, and the face writer lerps between them.
	/// </summary>
	Vector2 baseMeshUVFaceXPosMin, baseMeshUVFaceXPosMax, baseMeshUVFaceXNegMin, baseMeshUVFaceXNegMax,
		baseMeshUVFaceYPosMin, baseMeshUVFaceYPosMax, baseMeshUVFaceYNegMin, baseMeshUVFaceYNegMax,
		baseMeshUVFaceZPosMin, baseMeshUVFaceZPosMax, baseMeshUVFaceZNegMin, baseMeshUVFaceZNegMax;
	/// <summary>
	/// On the -y face, an opaque voxel (alpha above 0.9) gets alpha 0.4 and uses the grid UV path
	/// even when a baseMesh exists.
	/// </summary>
	public bool hasDetailTexture;
	/// <summary>
	/// When true, GetMeshInfo still reads the corner UVs but leaves the offsets, centerOffset and
	/// box collider unchanged.
	/// </summary>
	public bool onlyUseParentMeshUVs;
	public Mesh baseMesh;
	/// <summary>
	/// Midpoint of the mesh bounds in local space. It stays zero until GetMeshInfo sets it, and
	/// CenterPosition turns it into a world point.
	/// </summary>
	Vector3 centerOffset;

	/// <summary>
	/// Each flag swaps U and V for that face's corner UVs in GetMeshInfo. It also picks a matching
	/// rotated corner assignment in AddLowQualityMeshDataForFace, so the two must stay in step.
	/// </summary>
	public bool messWithPosXUV,messWithNegXUV,messWithPosYUV,messWithNegYUV,messWithPosZUV,messWithNegZUV;

	Mesh voxelMesh;
	MeshFilter thisMeshFilter;
	MeshRenderer thisMeshRenderer;
	Rigidbody thisRigidbody;
	public MeshCollider thisMeshCollider;
	/// <summary>
	/// When assigned, GetMeshInfo resizes this collider to the mesh bounds.
	/// </summary>
	public BoxCollider thisBoxCollider;
	Ragdoll ragdoll;

	/// <summary>
	/// The static buffers must exist before any instance writes faces, so InitGlobals runs first.
	/// </summary>
	void Awake()
	{
		InitGlobals();
		numConnections = connections.Length;
	}

	/// <summary>
	/// Public and static, so callers can build the pools before any instance wakes; repeat calls do
	/// nothing.
	/// </summary>
	public static void InitGlobals()
	{
		if (GlobalsInitialised == false)
		{
			GlobalsInitialised = true;
			Vector2ArrayCache = new Vector2[64][];
			Vector2ArrayCache2 = new Vector2[64][];
			Vector3ArrayCache = new Vector3[64][];
			Vector4ArrayCache = new Vector4[64][];
			ColorArrayCache = new Color[64][];
			IndexArrayCache = new int[256][];
			for (int i = 0; i < 64; i++)
			{
				// Shifting left by 10 multiplies by 1024. For example, i = 0 gives 1024 and i = 63
				// gives 65536.
				int size = (i + 1) << 10;
				Vector2ArrayCache[i] = new Vector2[size];
				Vector2ArrayCache2[i] = new Vector2[size];
				Vector3ArrayCache[i] = new Vector3[size];
				Vector4ArrayCache[i] = new Vector4[size];
				ColorArrayCache[i] = new Color[size];
			}
			for (int i = 0; i < 256; i++)
			{
				// Shifting by 9 gives 512 triangles per step, and each triangle needs 3 ints.
				int iarraySize = (i + 1) << 9;
				IndexArrayCache[i] = new int[iarraySize * 3];
			}

			arrayCacheUVs = new Vector2[CachedVertexArraysLength];
			arrayCacheUV2s = new Vector2[CachedVertexArraysLength];
			arrayCacheVertices = new Vector3[CachedVertexArraysLength];
			arrayCacheNormals = new Vector3[CachedVertexArraysLength];
			arrayCacheTangents = new Vector4[CachedVertexArraysLength];
			arrayCacheColors = new Color[CachedVertexArraysLength];
			arrayCacheIndices = new int[CachedIndexArraysLength];
			// Pre-fills the chunk pool with 50 full-size chunks, so BuildChunkList normally
			// dequeues chunks instead of allocating them.
			for (int i = 0; i < 50; i++)
			{
				BlockChunk newBlockGroup = new BlockChunk();
				newBlockGroup.blocks = new int[BlockChunk.MaxBlocksInObject];
				BlockGroupsCache.Enqueue(newBlockGroup);
			}
		}
	}

	/// <summary>
	/// Counts parents and children first and then caches the Joint. GetComponent returns null when
	/// there is no Joint, and the removal code checks for that with if (joint).
	/// </summary>
	void Init()
	{
		ScanConnections();
		joint = GetComponent<Joint>();
	}

	/// <summary>
	/// Maps centerOffset to world space. Before GetMeshInfo runs, centerOffset is zero, so this
	/// returns the object's own world position.
	/// </summary>
	public Vector3 CenterPosition
	{
		get
		{
			return transform.TransformPoint(centerOffset);
		}
	}

	/// <summary>
	/// Works in four steps: find the mesh's bounds, read the UV at each face's two diagonal
	/// corners, apply the UV swaps, then derive blockSize, offsets and collider from the bounds.
	/// desiredVoxelSize is only compared against zero.
	/// </summary>
	void GetMeshInfo(float desiredVoxelSize)
	{
		if (useParentsMesh == false)
		{
			return;
		}

		// With no mesh assigned, this falls back to the sharedMesh of a MeshFilter on the same
		// object.
		if (!baseMesh)
		{
			MeshFilter baseMeshFilter = transform.GetComponent<MeshFilter>();
			if (baseMeshFilter)
			{
				baseMesh = baseMeshFilter.sharedMesh;
			}
			else
			{
				useParentsMesh = false;
			}
		}

		if (!baseMesh)
		{
			return;
		}

		// The test compares squared distances, so 0.01 means a vertex must lie within 0.1 units of
		// a corner.
		float epsilon = 0.01f;
		Vector3[] verts = baseMesh.vertices;
		Vector3[] normals = baseMesh.normals;
		Vector2[] uvs = baseMesh.uv;
		int numVerts = verts.Length;

		// Starting from the infinities lets the first vertex set both bounds on every axis.
		Vector3 min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
		Vector3 max = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);

		for (int i = 0; i < numVerts; i++)
		{
			Vector3 vertex = verts[i];

			if (vertex.x <= min.x)
				min.x = vertex.x;
			if (vertex.x >= max.x)
				max.x = vertex.x;

			if (vertex.y <= min.y)
				min.y = vertex.y;
			if (vertex.y >= max.y)
				max.y = vertex.y;

			if (vertex.z <= min.z)
				min.z = vertex.z;
			if (vertex.z >= max.z)
				max.z = vertex.z;
		}
        
		// Corners of the bounding box. Each face is identified by a min corner and a max corner,
		// and several faces share minCorner and maxCorner.
		Vector3 minCorner = new Vector3(min.x, min.y, min.z);
		// Each face's min and max corners lie diagonally on that face's plane. For example, the -x
		// face uses (min.x, min.y, min.z) and (min.x, max.y, max.z), both on the plane x = min.x.
		Vector3 xNegMaxCorner = new Vector3(min.x, max.y, max.z);
		Vector3 xPosMinCorner = new Vector3(max.x, min.y, min.z);
		Vector3 maxCorner = new Vector3(max.x, max.y, max.z);
		Vector3 yNegMaxCorner = new Vector3(max.x, min.y, max.z);
		Vector3 yPosMinCorner = new Vector3(min.x, max.y, min.z);
		Vector3 zNegMaxCorner = new Vector3(max.x, max.y, min.z);
		Vector3 zPosMinCorner = new Vector3(min.x, min.y, max.z);

		// The same corner position can appear once per face that meets there, each copy with its
		// own normal and UV. The normal test (more than 0.9 along that axis) picks which face's
		// slot the UV goes into. Because this is an else-if chain, each vertex fills at most one
		// slot; when several vertices match one slot the last one wins, and a slot no vertex
		// matches keeps its earlier value.
		for (int i = 0; i < numVerts; i++)
		{
			Vector3 vertex = verts[i];
			// Normalizing makes the 0.9 threshold valid even for meshes whose stored normals are
			// not unit length.
			Vector3 vertexNormal = normals[i].normalized;
			Vector2 uv = uvs[i]; 

			if (Vector3.SqrMagnitude(vertex - minCorner) < epsilon && vertexNormal.x < -0.9f)
			{
				baseMeshUVFaceXNegMin = uv;
			}
			else if (Vector3.SqrMagnitude(vertex - xNegMaxCorner) < epsilon && vertexNormal.x < -0.9f)
			{
				baseMeshUVFaceXNegMax = uv;
			}
			else if (Vector3.SqrMagnitude(vertex - xPosMinCorner) < epsilon && vertexNormal.x > 0.9f)
			{
				baseMeshUVFaceXPosMin = uv;
			}
			else if (Vector3.SqrMagnitude(vertex - maxCorner) < epsilon && vertexNormal.x > 0.9f)
			{
				baseMeshUVFaceXPosMax = uv;
			}
			else if (Vector3.SqrMagnitude(vertex - minCorner) < epsilon && vertexNormal.y < -0.9f)
			{
				baseMeshUVFaceYNegMin = uv;
			}
			else if (Vector3.SqrMagnitude(vertex - yNegMaxCorner) < epsilon && vertexNormal.y < -0.9f)
			{
				baseMeshUVFaceYNegMax = uv;
			}
			else if (Vector3.SqrMagnitude(vertex - yPosMinCorner) < epsilon && vertexNormal.y > 0.9f)
			{
				baseMeshUVFaceYPosMin = uv;
			}
			else if (Vector3.SqrMagnitude(vertex - maxCorner) < epsilon && vertexNormal.y > 0.9f)
			{
				baseMeshUVFaceYPosMax = uv;
			}
			else if (Vector3.SqrMagnitude(vertex - minCorner) < epsilon && vertexNormal.z < -0.9f)
			{
				baseMeshUVFaceZNegMin = uv;
			}
			else if (Vector3.SqrMagnitude(vertex - zNegMaxCorner) < epsilon && vertexNormal.z < -0.9f)
			{
				baseMeshUVFaceZNegMax = uv;
			}
			else if (Vector3.SqrMagnitude(vertex - zPosMinCorner) < epsilon && vertexNormal.z > 0.9f)
			{
				baseMeshUVFaceZPosMin = uv;
			}
			else if (Vector3.SqrMagnitude(vertex - maxCorner) < epsilon && vertexNormal.z > 0.9f)
			{
				baseMeshUVFaceZPosMax = uv;
            }
		}

		// Swaps the U and V axes of the +z corners. For example, min (0,0) and max (1,1) become
		// min (1,0) and max (0,1).
		if (messWithPosZUV)
		{
			float newMinU = baseMeshUVFaceZPosMax.y;
			float newMaxU = baseMeshUVFaceZPosMin.y;
			float newMinV = baseMeshUVFaceZPosMin.x;
			float newMaxV = baseMeshUVFaceZPosMax.x;
			baseMeshUVFaceZPosMin.x = newMinU;
			baseMeshUVFaceZPosMin.y = newMinV;
			baseMeshUVFaceZPosMax.x = newMaxU;
			baseMeshUVFaceZPosMax.y = newMaxV;
        }

		// This is the -z version of the swap, and it reverses the other pair of ends. For example,
		// min (0,0) and max (1,1) become min (0,1) and max (1,0).
		if (messWithNegZUV)
		{
			float newMinU = baseMeshUVFaceZNegMin.y;
			float newMaxU = baseMeshUVFaceZNegMax.y;
			float newMinV = baseMeshUVFaceZNegMax.x;
			float newMaxV = baseMeshUVFaceZNegMin.x;
			baseMeshUVFaceZNegMin.x = newMinU;
			baseMeshUVFaceZNegMin.y = newMinV;
			baseMeshUVFaceZNegMax.x = newMaxU;
			baseMeshUVFaceZNegMax.y = newMaxV;
        }

		// The y and x variants below follow the same pattern. Each one reverses a different end,
		// and the face writer's matching messWith branch depends on that.
		if (messWithPosYUV)
		{
			float newMinU = baseMeshUVFaceYPosMin.y;
			float newMaxU = baseMeshUVFaceYPosMax.y;
			float newMinV = baseMeshUVFaceYPosMax.x;
			float newMaxV = baseMeshUVFaceYPosMin.x;
			baseMeshUVFaceYPosMin.x = newMinU;
			baseMeshUVFaceYPosMin.y = newMinV;
			baseMeshUVFaceYPosMax.x = newMaxU;
			baseMeshUVFaceYPosMax.y = newMaxV;
        }

		if (messWithNegYUV)
		{
			float newMinU = baseMeshUVFaceYNegMax.y;
			float newMaxU = baseMeshUVFaceYNegMin.y;
			float newMinV = baseMeshUVFaceYNegMin.x;
			float newMaxV = baseMeshUVFaceYNegMax.x;
			baseMeshUVFaceYNegMin.x = newMinU;
			baseMeshUVFaceYNegMin.y = newMinV;
			baseMeshUVFaceYNegMax.x = newMaxU;
			baseMeshUVFaceYNegMax.y = newMaxV;
        }

		if (messWithPosXUV)
		{
			float newMinU = baseMeshUVFaceXPosMax.y;
			float newMaxU = baseMeshUVFaceXPosMin.y;
			float newMinV = baseMeshUVFaceXPosMin.x;
			float newMaxV = baseMeshUVFaceXPosMax.x;
			baseMeshUVFaceXPosMin.x = newMinU;
			baseMeshUVFaceXPosMin.y = newMinV;
			baseMeshUVFaceXPosMax.x = newMaxU;
			baseMeshUVFaceXPosMax.y = newMaxV;
        }

		if (messWithNegXUV)
		{
			float newMinU = baseMeshUVFaceXNegMin.y;
			float newMaxU = baseMeshUVFaceXNegMax.y;
			float newMinV = baseMeshUVFaceXNegMax.x;
			float newMaxV = baseMeshUVFaceXNegMin.x;
			baseMeshUVFaceXNegMin.x = newMinU;
			baseMeshUVFaceXNegMin.y = newMinV;
			baseMeshUVFaceXNegMax.x = newMaxU;
			baseMeshUVFaceXNegMax.y = newMaxV;
        }
        
		// Voxels are treated as cubes sized from the z extent alone. For example, a z extent of 2
		// with depth 20 gives a blockSize of 0.1 on every axis.
		if (desiredVoxelSize <= 0)
		{
			blockSize = Mathf.Abs(max.z - min.z) / depth;
        }
        
		// Placing the grid origin at the bounds minimum lines the voxel faces up with the mesh
		// surface.
		if (!onlyUseParentMeshUVs)
		{
			xOffset = min.x;
			yOffset = min.y;
			zOffset = min.z;
			centerOffset = Vector3.Lerp(min, max, 0.5f);
        }
        
		// The collider takes the mesh bounds. For example, min (-0.5,-0.5,-0.5) and max
		// (0.5,0.5,0.5) give center zero and size 1 on each axis.
		if (thisBoxCollider && !onlyUseParentMeshUVs)
		{
			thisBoxCollider.center = centerOffset;
			thisBoxCollider.size = new Vector3(max.x - min.x, max.y - min.y, max.z - min.z);
        }
	}

	/// <summary>
	/// Recounts hasParent and numChildren from scratch. Entries whose other object no longer exists
	/// are nulled here, so later loops skip them.
	/// </summary>
	void ScanConnections()
	{
		hasParent = false;
		numChildren = 0;
		for (int i = 0; i < numConnections; i++)
		{
			if (connections[i] != null)
			{
				if (connections[i].other == null)
				{
					Debug.LogError("null Connection. This shouldn't happen here");
					connections[i] = null;
					continue;
				}

				if (connections[i].otherIsParent)
				{
					// A second parent is logged but still counted the same way, so hasParent
					// simply stays true.
					if (hasParent)
						Debug.LogError("Multiple parents aren't allowed for voxel objects");
					hasParent = true;
				}
				else
				{
					numChildren++;
				}
			}
		}
	}

	/// <summary>
	/// Steps run in order: group the cells, remove every connection that no group claimed, then
	/// clone once per group with that group's connections. A group with no connections still gets a
	/// clone, passed a count of zero.
	/// </summary>
	public void SeparateChunks()
	{
		BuildChunkList();
		if (NumSeparateGroups > 0)
		{
			for (int i = 0; i < numConnections; i++)
			{
				// A null slot means the connection had no anchor cell in any group, for example
				// because that cell's byte is zero. Removing it also unlinks the other side.
				if (ConnectionGroups[i] == null)
					RemoveConnection(i);
			}

			for (int groupIndex = 0; groupIndex < NumSeparateGroups; groupIndex++)
			{
				int numConnectionsPer = 0;

				for (int connectionIndex = 0; connectionIndex < numConnections; connectionIndex++)
				{
					if (ConnectionGroups[connectionIndex] == BlockGroups[groupIndex])
					{
						// ConnectionCache is static, holds 10 entries and is reused for each
						// group, so only its first numConnectionsPer entries belong to the current
						// group.
						ConnectionCache[numConnectionsPer] = connectionIndex;
						numConnectionsPer++;
                    }
				}

				// Clone reads the indices back through the same connections array, so they must be
				// indices into this object's connections.
				NewVoxelObject newVoxelObject = Clone(ConnectionCache, numConnectionsPer);

				newVoxelObject.CreateMesh();
			}
		}
	}

	/// <summary>
	/// Scans cells in x, then y, then z order. Each solid cell joins the groups that hold its -x,
	/// -y or -z neighbour; those neighbours were scanned earlier, so these three checks are enough
	/// to link touching cells. Example: cells (0,1,0) and (1,0,0) start groups 0 and 1. Cell
	/// (1,1,0) then touches both, so group 1 is merged into group 0.
	/// </summary>
	void BuildChunkList()
	{
		int numSeparateGroups = 0;

		for (int i = 0; i < numConnections; i++)
		{
			// ConnectionGroups has 64 slots, so an object can have at most 64 connections here.
			ConnectionGroups[i] = null;
		}

		BlockGroups.Clear();

		int numBaseBlocks = baseBlocks.Length;

		// Sized to the current group count, which is zero at this point. The array is replaced
		// further down whenever the count changes.
		bool[] BlocksAdjacent = new bool[numSeparateGroups];

		for (int x = 0; x < width; x++)
		{
			// hasXNeighbour, hasYNeighbour and hasZNeighbour stop the neighbour test at the low edges, where cell - heightTimesDepth,
			// cell - depth or cell - 1 would point at a cell in another row or column.
			bool hasXNeighbour = x > 0;
			for (int y = 0; y < height; y++)
			{
				bool hasYNeighbour = y > 0;
				for (int z = 0; z < depth; z++)
				{
					bool hasZNeighbour = z > 0;

					// Uses the same layout as blocks, so this cell number is also what baseBlocks
					// stores.
					int cell = (x * heightTimesDepth) + (y * depth) + z;
					if (blocks[cell] == 0)
						continue;

					// The flags are reused from the previous cell, so they are cleared before each
					// new test.
					for (int groupIndex = 0; groupIndex < numSeparateGroups; groupIndex++)
					{
						BlocksAdjacent[groupIndex] = false;
					}

					// Block indices of the -x and -y neighbours. For cell = 234 in a 10x10x10 grid,
					// left is 134 and back is 224.
					int left = cell - heightTimesDepth;
					int back = cell - depth;

					int numAdjacentBlockGroups = 0;

					for (int groupIndex = 0; groupIndex < numSeparateGroups; groupIndex++)
					{
						int[] CurrentBlocksInGroup = BlockGroups[groupIndex].blocks;
						int NumBlocksInGroup = BlockGroups[groupIndex].numBlocks;
						for (int blockIndex = 0; blockIndex < NumBlocksInGroup; blockIndex++)
						{
							int groupBlock = CurrentBlocksInGroup[blockIndex];

							// Each flag check compares against every block of every group, so the
							// cost grows with blocks times groups. The break records each group at
							// most once per cell.
							if ((hasXNeighbour && (groupBlock == left)) || (hasYNeighbour && (groupBlock == back)) || (hasZNeighbour && (groupBlock == cell - 1)))
							{
								BlocksAdjacent[groupIndex] = true;
								numAdjacentBlockGroups++;
								break;
                            }
						}
					}

					//have we found any adjacent blocks? 
					//if we have we need to check if we link two sets of blocks together
					int chunkA = -1;

					// Snapshot taken before any merge, so the loop walks the original flags even
					// while BlockGroups shrinks.
					int numGroups = numSeparateGroups;
					int index = 0;
					if (numAdjacentBlockGroups > 0)
					{
						for (int groupIndex = 0; groupIndex < numGroups; groupIndex++)
						{
							if (BlocksAdjacent[groupIndex])
							{
								if (chunkA < 0)
								{
									// The first adjacent group becomes the target that every other
									// adjacent group is merged into.
									chunkA = index;
								}
								else
								{
									BlockChunk groupA = BlockGroups[chunkA];
									BlockChunk groupB = BlockGroups[index];
									// groupA's fixed capacity, MaxBlocksInObject, has to hold the
									// combined block count of both groups.
									groupA.BlocksAddRange(groupB.blocks, groupB.numBlocks);
									// Points every connection that owned groupB at groupA, so no
									// slot is left referring to a chunk that goes back into the
									// pool.
									for (int c = 0; c < numConnections; c++)
									{
										if (ConnectionGroups[c] == groupB)
											ConnectionGroups[c] = groupA;
									}
									// The merged group goes back to the pool. Stepping index back
									// keeps it in line with BlockGroups after RemoveAt, while groupIndex
									// keeps stepping through the old flags.
									BlockGroupsCache.Enqueue(BlockGroups[index]);
                                    BlockGroups.RemoveAt(index);
									numSeparateGroups--;
									index--;
								}
							}

							index++;
						}
					}

					// No neighbour was found, so a fresh group is started. Its index equals the
					// old count because Add appends it at the end.
					if (chunkA < 0)
					{
						chunkA = numSeparateGroups;
						BlockChunk newBlockGroup = null;
						// A new BlockChunk has no array yet, and Init allocates one. A pooled
						// chunk keeps its array, and Init only resets it.
						if (BlockGroupsCache.Count == 0)
						{
							newBlockGroup = new BlockChunk();
						}
						else
						{
							newBlockGroup = BlockGroupsCache.Dequeue();
                        }
						newBlockGroup.Init();
						BlockGroups.Add(newBlockGroup);
						numSeparateGroups++;
					}

					// A merge or a new group changes the count, so the flag array is reallocated
					// (all false) to match it.
					if (numGroups != numSeparateGroups)
					{
						BlocksAdjacent = new bool[numSeparateGroups];
					}

					BlockChunk thisGroup = BlockGroups[chunkA];
					thisGroup.BlocksAdd(cell);

					// Linear search for an anchor at this cell. Only the first matching entry is
					// used.
					for (int j = 0; j < numBaseBlocks; j++)
					{
						if (baseBlocks[j] == cell)
						{
							int connectionGroupIndex = baseBlocksConnections[j];

							// If the connection already belongs to another group, this cell's
							// group is folded into that group and removed from the list. Otherwise
							// the connection claims this group.
							if (ConnectionGroups[connectionGroupIndex] != null && ConnectionGroups[connectionGroupIndex] != thisGroup)
							{
								BlockChunk connPerGroup = ConnectionGroups[connectionGroupIndex];
								BlockChunk thisBlockGroup = BlockGroups[chunkA];
								connPerGroup.BlocksAddRange(thisBlockGroup.blocks, thisBlockGroup.numBlocks);
								for (int c = 0; c < numConnections; c++)
								{
									if (ConnectionGroups[c] == thisBlockGroup)
										ConnectionGroups[c] = connPerGroup;
								}
								BlockGroupsCache.Enqueue(BlockGroups[chunkA]);
                                BlockGroups.RemoveAt(chunkA);
								numSeparateGroups--;
							}
							else
							{
								ConnectionGroups[connectionGroupIndex] = thisGroup;
							}

							break;
						}
					}
				}
			}
		}

		// Publishes the count to the static field that SeparateChunks reads next.
		NumSeparateGroups = numSeparateGroups;
	}

	/// <summary>
	/// Order matters here. Linked child transforms are first moved to the shared parent so
	/// Instantiate does not copy them. The copy is then placed at the same local pose, the children
	/// are moved under it, and each linked non-parent object is told to refer to the clone instead
	/// of this object.
	/// </summary>
	public NewVoxelObject Clone(int[] connectionsInClone, int numConnectionsInClone)
	{
		Transform parent = transform.parent;
		int cloneChildCount = transform.childCount;
		Transform[] cloneChildren = null;
		if (numConnectionsInClone > 0)
		{
			// Parallel to connectionsInClone. Slots whose link is not a transform child stay null,
			// and the second loop only reads slots that were filled.
			cloneChildren = new Transform[numConnectionsInClone];
			for (int i = 0; i < numConnectionsInClone; i++)
			{
				Connection thisConnection = connections[connectionsInClone[i]];
				if (thisConnection.otherIsParent == false && thisConnection.otherIsTransformChild)
				{
					Transform thisTransform = thisConnection.other.transform;
					cloneChildren[i] = thisTransform;
					thisTransform.parent = parent;
				}
			}
        }

		GameObject newCloneObj = Instantiate(this.gameObject);
		NewVoxelObject newClone = newCloneObj.GetComponent<NewVoxelObject>();
		Transform transClone = newCloneObj.transform;
		transClone.parent = parent;

		// The clone is re-parented first, so copying local values puts it exactly where the source
		// sits.
		transClone.localPosition = transform.localPosition;
		transClone.localRotation = transform.localRotation;

		if (numConnectionsInClone > 0)
		{
			for (int i = 0; i < numConnectionsInClone; i++)
			{
				Connection thisConnection = connections[connectionsInClone[i]];
				if (thisConnection.otherIsParent == false)
				{
					if (thisConnection.otherIsTransformChild)
					{
						cloneChildren[i].parent = transClone;
					}
					
					// Redirects the other object's link to the clone. ReplaceConnection changes
					// only the first link it finds pointing at this object.
					thisConnection.other.ReplaceConnection(this, newClone);
				}
			}
		}

		return newClone;
	}

	/// <summary>
	/// Replaces the first live link to oldVoxelObject and stops there. Links whose other object no
	/// longer exists are nulled along the way.
	/// </summary>
	public void ReplaceConnection(NewVoxelObject oldVoxelObject, NewVoxelObject newVoxelObject)
	{
		for (int i = 0; i < numConnections; i++)
		{
			if (connections[i] != null)
			{
				if (connections[i].other == null)
				{
					Debug.LogError("null Connection. This shouldn't happen here");
					connections[i] = null;
					continue;
				}

				if (connections[i].other == oldVoxelObject)
				{
					connections[i].other = newVoxelObject;
					return;
				}
			}
		}
	}

	/// <summary>
	/// Removes the first link to connectionObject on this side only and does not call back. The int
	/// overload calls this one on the far side, so a two-sided removal ends after two calls instead
	/// of recursing.
	/// </summary>
	public void RemoveConnection(NewVoxelObject connectionObject)
	{
		for (int i = 0; i < numConnections; i++)
		{
			Connection thisConnection = connections[i];
			
			if (thisConnection != null)
			{
				if (thisConnection.other == null)
				{
					Debug.LogError("null Connection. This shouldn't happen here");
					thisConnection = null;
					continue;
				}

				if (thisConnection.other == connectionObject)
				{
					DeleteReliantObjects(thisConnection);

					// Losing the parent link detaches the object: the joint is destroyed, the
					// transform moves to the scene root, and GetEnemy starts returning null.
					if (thisConnection.otherIsParent)
					{
						connectedToEnemy = false;
						if (joint)
						{
							Destroy(joint);
						}
						transform.parent = null;
						hasParent = false;
					}

					connections[i] = null;
					return;
				}
			}
		}
	}

	/// <summary>
	/// Removes a link on both sides. Reliant objects are destroyed first, then the other object
	/// drops its link back to this one, then the parent-specific state is cleared.
	/// </summary>
	public void RemoveConnection(int connectionIndex)
	{
		Connection thisConnection = connections[connectionIndex];

		if (thisConnection != null)
		{
			if (thisConnection.other == null)
			{
				Debug.LogError("null Connection. This shouldn't happen here");
                thisConnection = null;
				return;
            }
			
			DeleteReliantObjects(thisConnection);

			thisConnection.other.RemoveConnection(this);

			if (thisConnection.otherIsParent)
			{
				connectedToEnemy = false;
				if (joint)
				{
					Destroy(joint);
				}
				transform.parent = null;
				hasParent = false;
			}
			connections[connectionIndex] = null;
		}
	}

	/// <summary>
	/// Destroys each non-null reliant object. Unity's Destroy defers the actual removal until the
	/// end of the current frame.
	/// </summary>
	private void DeleteReliantObjects(Connection connection)
	{
		GameObject[] conRels = connection.connectionReliantGameObjects;
		int numRel = conRels.Length;
		for (int j = 0; j < numRel; j++)
		{
			GameObject thisObj = conRels[j];
                    
			if (thisObj != null)
			{
				Destroy(thisObj);
			}
		}
	}

	/// <summary>
	/// Returns the stored enemy only while the parent link still exists.
	/// </summary>
	public Enemy GetEnemy()
	{
		if (!connectedToEnemy)
			return null;
		return enemy;
	}

	public void CreateMesh()
	{
	}

	/// <summary>
	/// Writes one quad for one face of the cell at blockPosition. The branch is chosen by a
	/// component of faceNormal being exactly -1 or 1, so faceNormal must be one of the six axis
	/// unit vectors. voxelColour is a struct copy, so the alpha changes below do not reach the
	/// caller.
	/// </summary>
	public void AddLowQualityMeshDataForFace(Vector3 blockPosition, Vector3 faceNormal, Color voxelColour, Vector2 voxelUV2, bool doUVs)
	{
		// Corners are numbered from the shared cursor, so this quad uses vertices vertIndex to
		// vertIndex + 3.
		int cachedIndexA = vertIndex;
		int cachedIndexB = vertIndex + 1;
		int cachedIndexC = vertIndex + 2;
		int cachedIndexD = vertIndex + 3;
		if (faceNormal.x == -1)
		{
			// Example: blockPosition (2,3,4), blockSize 0.1 and zero offsets put this face on the
			// plane x = 0.2, spanning y 0.3 to 0.4 and z 0.4 to 0.5.
			arrayCacheVertices[cachedIndexB].x = xOffset + (blockPosition.x * blockSize);
			arrayCacheVertices[cachedIndexB].y = yOffset + ((blockPosition.y + 1) * blockSize);
			arrayCacheVertices[cachedIndexB].z = zOffset + ((blockPosition.z + 1) * blockSize);

			arrayCacheVertices[cachedIndexA].x = xOffset + (blockPosition.x * blockSize);
			arrayCacheVertices[cachedIndexA].y = yOffset + (blockPosition.y * blockSize);
			arrayCacheVertices[cachedIndexA].z = zOffset + ((blockPosition.z + 1) * blockSize);

			arrayCacheVertices[cachedIndexD].x = xOffset + (blockPosition.x * blockSize);
			arrayCacheVertices[cachedIndexD].y = yOffset + (blockPosition.y * blockSize);
			arrayCacheVertices[cachedIndexD].z = zOffset + (blockPosition.z * blockSize);

			arrayCacheVertices[cachedIndexC].x = xOffset + (blockPosition.x * blockSize);
			arrayCacheVertices[cachedIndexC].y = yOffset + ((blockPosition.y + 1) * blockSize);
			arrayCacheVertices[cachedIndexC].z = zOffset + (blockPosition.z * blockSize);
			
			if (doUVs)
			{
				// Alpha above 0.9 is kept, and anything lower becomes 0. The same rule appears in
				// every branch except -y, which has its own detail-texture case.
				if (voxelColour.a <= 0.9f)
				{
					voxelColour.a = 0;
				}
				// Grid UVs: the cell span times uvMod, mirrored for this face, then scaled by
				// uvMultipliers[0] and shifted by uvOffsets[0]. Example: z = 3 and uvModZ = 0.1
				// give tmpX0 = 1 - 0.4 = 0.6 and tmpX1 = 0.7.
				if (!baseMesh)
				{
					float tmpX0 = ((blockPosition.z + 1) * uvModZ);
					float tmpY0 = blockPosition.y * uvModY;
					float tmpX1 = (blockPosition.z * uvModZ);
					float tmpY1 = ((blockPosition.y + 1) * uvModY);

					// reverse if it's facing towards negative x
					tmpX0 = 1f - tmpX0;
					tmpX1 = 1f - tmpX1;
                            
					tmpX0 *= uvMultipliers[0].x;
			        tmpY0 *= uvMultipliers[0].y;
			        tmpX1 *= uvMultipliers[0].x;
			        tmpY1 *= uvMultipliers[0].y;
			        
			        tmpX0 += uvOffsets[0].x;
					tmpY0 += uvOffsets[0].y;
					tmpX1 += uvOffsets[0].x;
					tmpY1 += uvOffsets[0].y;
                        
					// tempVec2 is static scratch. Each assignment changes only one component, so
					// each corner inherits the other component from the corner written before it.
					tempVec2.x = tmpX0;
					tempVec2.y = tmpY1;
					arrayCacheUVs[cachedIndexB].x = tempVec2.x;
					arrayCacheUVs[cachedIndexB].y = tempVec2.y;

					tempVec2.y = tmpY0;
					arrayCacheUVs[cachedIndexA].x = tempVec2.x;
					arrayCacheUVs[cachedIndexA].y = tempVec2.y;

					tempVec2.x = tmpX1;
					arrayCacheUVs[cachedIndexD].x = tempVec2.x;
					arrayCacheUVs[cachedIndexD].y = tempVec2.y;

					tempVec2.y = tmpY1;
					arrayCacheUVs[cachedIndexC].x = tempVec2.x;
					arrayCacheUVs[cachedIndexC].y = tempVec2.y;
				}
				else
				{
					// Mesh UVs: the cell fraction is lerped between this face's corner UVs. The
					// messWith branch swaps which result goes into U and which into V, to match
					// the swap made in GetMeshInfo.
					if (messWithNegXUV)
					{
						float lerpBValY = (blockPosition.y) * uvModY;
						float lerpBValZ = 1f - ((blockPosition.z + 1) * uvModZ);
						float lerpAValY = (blockPosition.y + 1) * uvModY;
						float lerpAValZ = 1f - (blockPosition.z * uvModZ);

						// Example: corner x values 0.2 and 0.4 with a fraction of 0.3 give 0.2 +
						// 0.3 * 0.2 = 0.26.
						float tmpXB = Mathf.Lerp(baseMeshUVFaceXNegMin.x, baseMeshUVFaceXNegMax.x, lerpBValY);
						float tmpYB = Mathf.Lerp(baseMeshUVFaceXNegMin.y, baseMeshUVFaceXNegMax.y, lerpBValZ);
						float tmpXA = Mathf.Lerp(baseMeshUVFaceXNegMin.x, baseMeshUVFaceXNegMax.x, lerpAValY);
						float tmpYA = Mathf.Lerp(baseMeshUVFaceXNegMin.y, baseMeshUVFaceXNegMax.y, lerpAValZ);

						arrayCacheUVs[cachedIndexC].x = tmpYA;
						arrayCacheUVs[cachedIndexC].y = tmpXA;

						arrayCacheUVs[cachedIndexB].x = tmpYB;
						arrayCacheUVs[cachedIndexB].y = tmpXA;

						arrayCacheUVs[cachedIndexA].x = tmpYB;
						arrayCacheUVs[cachedIndexA].y = tmpXB;

						arrayCacheUVs[cachedIndexD].x = tmpYA;
						arrayCacheUVs[cachedIndexD].y = tmpXB;
                        
					}
					else
					{
						float lerpBValY = (blockPosition.y) * uvModY;
						float lerpBValZ = (blockPosition.z) * uvModZ;
						float lerpAValY = (blockPosition.y + 1) * uvModY;
						float lerpAValZ = (blockPosition.z + 1) * uvModZ;

						float tmpXB = Mathf.Lerp(baseMeshUVFaceXNegMin.x, baseMeshUVFaceXNegMax.x, lerpBValY);
						float tmpYB = Mathf.Lerp(baseMeshUVFaceXNegMin.y, baseMeshUVFaceXNegMax.y, lerpBValZ);
						float tmpXA = Mathf.Lerp(baseMeshUVFaceXNegMin.x, baseMeshUVFaceXNegMax.x, lerpAValY);
						float tmpYA = Mathf.Lerp(baseMeshUVFaceXNegMin.y, baseMeshUVFaceXNegMax.y, lerpAValZ);

						arrayCacheUVs[cachedIndexB].x = tmpXA;
						arrayCacheUVs[cachedIndexB].y = tmpYA;

						arrayCacheUVs[cachedIndexA].x = tmpXB;
						arrayCacheUVs[cachedIndexA].y = tmpYA;

						arrayCacheUVs[cachedIndexD].x = tmpXB;
						arrayCacheUVs[cachedIndexD].y = tmpYB;

						arrayCacheUVs[cachedIndexC].x = tmpXA;
						arrayCacheUVs[cachedIndexC].y = tmpYB;
                        
					}
				}
			}

			// The tangent is the same on all four corners, since the whole quad lies in one plane.
			arrayCacheTangents[cachedIndexA] = BlockMath.FaceTangentLeft;
			arrayCacheTangents[cachedIndexB] = BlockMath.FaceTangentLeft;
			arrayCacheTangents[cachedIndexC] = BlockMath.FaceTangentLeft;
			arrayCacheTangents[cachedIndexD] = BlockMath.FaceTangentLeft;

			// Two triangles, (A,B,C) and (A,C,D), share the A-C diagonal. Each branch orders its
			// corners differently, and that order sets which way the triangles wind for its side.
			arrayCacheIndices[indexIndex] = cachedIndexA;
			arrayCacheIndices[indexIndex + 1] = cachedIndexB;
			arrayCacheIndices[indexIndex + 2] = cachedIndexC;

			arrayCacheIndices[indexIndex + 3] = cachedIndexA;
			arrayCacheIndices[indexIndex + 4] = cachedIndexC;
			arrayCacheIndices[indexIndex + 5] = cachedIndexD;
		}
		else
		if (faceNormal.x == 1)
		{
			// The +x face sits at x + 1, the far side of the cell.
			arrayCacheVertices[cachedIndexA].x = xOffset + ((blockPosition.x + 1) * blockSize);
			arrayCacheVertices[cachedIndexA].y = yOffset + ((blockPosition.y + 1) * blockSize);
			arrayCacheVertices[cachedIndexA].z = zOffset + ((blockPosition.z + 1) * blockSize);
				
			arrayCacheVertices[cachedIndexB].x = xOffset + ((blockPosition.x + 1) * blockSize);
			arrayCacheVertices[cachedIndexB].y = yOffset + (blockPosition.y * blockSize);
			arrayCacheVertices[cachedIndexB].z = zOffset + ((blockPosition.z + 1) * blockSize);

			arrayCacheVertices[cachedIndexC].x = xOffset + ((blockPosition.x + 1) * blockSize);
			arrayCacheVertices[cachedIndexC].y = yOffset + (blockPosition.y * blockSize);
			arrayCacheVertices[cachedIndexC].z = zOffset + (blockPosition.z * blockSize);

			arrayCacheVertices[cachedIndexD].x = xOffset + ((blockPosition.x + 1) * blockSize);
			arrayCacheVertices[cachedIndexD].y = yOffset + ((blockPosition.y + 1) * blockSize);
			arrayCacheVertices[cachedIndexD].z = zOffset + (blockPosition.z * blockSize);

			if (doUVs)
			{
				if (voxelColour.a <= 0.9f)
				{
					voxelColour.a = 0;
				}
				if (!baseMesh)
				{
					// The +x grid UVs are not mirrored, unlike the -x face.
					float tmpX0 = blockPosition.z * uvModZ;
					float tmpY0 = blockPosition.y * uvModY;
					float tmpX1 = ((blockPosition.z + 1) * uvModZ);
					float tmpY1 = ((blockPosition.y + 1) * uvModY);

					tmpX0 *= uvMultipliers[1].x;
			        tmpY0 *= uvMultipliers[1].y;
			        tmpX1 *= uvMultipliers[1].x;
			        tmpY1 *= uvMultipliers[1].y;
			        
			        tmpX0 += uvOffsets[1].x;
					tmpY0 += uvOffsets[1].y;
					tmpX1 += uvOffsets[1].x;
					tmpY1 += uvOffsets[1].y;

					tempVec2.x = tmpX1;
					tempVec2.y = tmpY1;
					arrayCacheUVs[cachedIndexA].x = tempVec2.x;
					arrayCacheUVs[cachedIndexA].y = tempVec2.y;

					tempVec2.y = tmpY0;
					arrayCacheUVs[cachedIndexB].x = tempVec2.x;
					arrayCacheUVs[cachedIndexB].y = tempVec2.y;

					tempVec2.x = tmpX0;
					arrayCacheUVs[cachedIndexC].x = tempVec2.x;
					arrayCacheUVs[cachedIndexC].y = tempVec2.y;

					tempVec2.y = tmpY1;
					arrayCacheUVs[cachedIndexD].x = tempVec2.x;
					arrayCacheUVs[cachedIndexD].y = tempVec2.y;

				}
				else
				{
					// The unswapped case writes U from the y fraction and V from the z fraction,
					// in direct corner order.
					if (messWithPosXUV == false)
					{
						float lerpBValY = (blockPosition.y) * uvModY;
						float lerpBValZ = blockPosition.z * uvModZ;
						float lerpAValY = (blockPosition.y + 1) * uvModY;
						float lerpAValZ = (blockPosition.z + 1) * uvModZ;
						
						float tmpX0 = Mathf.Lerp(baseMeshUVFaceXPosMin.x, baseMeshUVFaceXPosMax.x, lerpBValY);
						float tmpY0 = Mathf.Lerp(baseMeshUVFaceXPosMin.y, baseMeshUVFaceXPosMax.y, lerpBValZ);
						float tmpX1 = Mathf.Lerp(baseMeshUVFaceXPosMin.x, baseMeshUVFaceXPosMax.x, lerpAValY);
						float tmpY1 = Mathf.Lerp(baseMeshUVFaceXPosMin.y, baseMeshUVFaceXPosMax.y, lerpAValZ);
						
						arrayCacheUVs[cachedIndexA].x = tmpX1;
						arrayCacheUVs[cachedIndexA].y = tmpY1;

						arrayCacheUVs[cachedIndexB].x = tmpX0;
						arrayCacheUVs[cachedIndexB].y = tmpY1;

						arrayCacheUVs[cachedIndexC].x = tmpX0;
						arrayCacheUVs[cachedIndexC].y = tmpY0;

						arrayCacheUVs[cachedIndexD].x = tmpX1;
						arrayCacheUVs[cachedIndexD].y = tmpY0;
                        
					}
					else
					{
						// The swapped case takes its fractions from 1 minus the cell span,
						// reverses the ends and writes them into the rotated corners.
						float lerpBValY = 1f - (blockPosition.y * uvModY);
						float lerpBValZ = (blockPosition.z + 1) * uvModZ;
						float lerpAValY = 1f - ((blockPosition.y + 1) * uvModY);
						float lerpAValZ = blockPosition.z * uvModZ;
						
						float tmpX0 = Mathf.Lerp(baseMeshUVFaceXPosMin.x, baseMeshUVFaceXPosMax.x, lerpBValY);
						float tmpY0 = Mathf.Lerp(baseMeshUVFaceXPosMin.y, baseMeshUVFaceXPosMax.y, lerpBValZ);
						float tmpX1 = Mathf.Lerp(baseMeshUVFaceXPosMin.x, baseMeshUVFaceXPosMax.x, lerpAValY);
						float tmpY1 = Mathf.Lerp(baseMeshUVFaceXPosMin.y, baseMeshUVFaceXPosMax.y, lerpAValZ);
						
						arrayCacheUVs[cachedIndexD].x = tmpY1;
						arrayCacheUVs[cachedIndexD].y = tmpX1;

						arrayCacheUVs[cachedIndexA].x = tmpY0;
						arrayCacheUVs[cachedIndexA].y = tmpX1;

						arrayCacheUVs[cachedIndexB].x = tmpY0;
						arrayCacheUVs[cachedIndexB].y = tmpX0;

						arrayCacheUVs[cachedIndexC].x = tmpY1;
						arrayCacheUVs[cachedIndexC].y = tmpX0;
					}
				}
			}

			arrayCacheTangents[cachedIndexA] = BlockMath.FaceTangentRight;
			arrayCacheTangents[cachedIndexB] = BlockMath.FaceTangentRight;
			arrayCacheTangents[cachedIndexC] = BlockMath.FaceTangentRight;
			arrayCacheTangents[cachedIndexD] = BlockMath.FaceTangentRight;

			arrayCacheIndices[indexIndex] = cachedIndexA;
			arrayCacheIndices[indexIndex + 1] = cachedIndexB;
			arrayCacheIndices[indexIndex + 2] = cachedIndexC;

			arrayCacheIndices[indexIndex + 3] = cachedIndexA;
			arrayCacheIndices[indexIndex + 4] = cachedIndexC;
			arrayCacheIndices[indexIndex + 5] = cachedIndexD;
        }
		else
		if (faceNormal.y == -1) //down
		{
			arrayCacheVertices[cachedIndexA].x = xOffset + ((blockPosition.x + 1) * blockSize);
			arrayCacheVertices[cachedIndexA].y = yOffset + (blockPosition.y * blockSize);
			arrayCacheVertices[cachedIndexA].z = zOffset + ((blockPosition.z + 1) * blockSize);

			arrayCacheVertices[cachedIndexB].x = xOffset + ((blockPosition.x) * blockSize);
			arrayCacheVertices[cachedIndexB].y = yOffset + (blockPosition.y * blockSize);
			arrayCacheVertices[cachedIndexB].z = zOffset + ((blockPosition.z + 1) * blockSize);
			
			arrayCacheVertices[cachedIndexC].x = xOffset + ((blockPosition.x) * blockSize);
			arrayCacheVertices[cachedIndexC].y = yOffset + (blockPosition.y * blockSize);
			arrayCacheVertices[cachedIndexC].z = zOffset + (blockPosition.z * blockSize);

			arrayCacheVertices[cachedIndexD].x = xOffset + ((blockPosition.x + 1) * blockSize);
			arrayCacheVertices[cachedIndexD].y = yOffset + (blockPosition.y * blockSize);
			arrayCacheVertices[cachedIndexD].z = zOffset + (blockPosition.z * blockSize);

			if (doUVs)
			{
				// An opaque voxel on a detail-textured object keeps a partial alpha of 0.4 and
				// switches to the grid UVs below.
				bool detailTexture = false;
				if (hasDetailTexture && voxelColour.a > 0.9f)
				{
					detailTexture = true;
					voxelColour.a = 0.4f;
				}
				else if (voxelColour.a <= 0.9f)
					voxelColour.a = 0;
                
				// A detail texture forces the grid UVs even when a baseMesh exists.
				if (!baseMesh || detailTexture)
				{
					float tmpX0 = ((blockPosition.x + 1) * uvModX);
					float tmpY0 = blockPosition.z * uvModZ;
					float tmpX1 = (blockPosition.x * uvModX);
					float tmpY1 = ((blockPosition.z + 1) * uvModZ);
					
					// reverse if it's facing towards negative y
					tmpX0 = 1f - tmpX0;
					tmpX1 = 1f - tmpX1;
					
					tmpX0 *= uvMultipliers[2].x;
			        tmpY0 *= uvMultipliers[2].y;
			        tmpX1 *= uvMultipliers[2].x;
			        tmpY1 *= uvMultipliers[2].y;
			        
			        tmpX0 += uvOffsets[2].x;
					tmpY0 += uvOffsets[2].y;
					tmpX1 += uvOffsets[2].x;
					tmpY1 += uvOffsets[2].y;
                        
					tempVec2.x = tmpX1;
					tempVec2.y = tmpY1;
					arrayCacheUVs[cachedIndexB].x = tempVec2.x;
					arrayCacheUVs[cachedIndexB].y = tempVec2.y;

					tempVec2.x = tmpX0;
					arrayCacheUVs[cachedIndexA].x = tempVec2.x;
					arrayCacheUVs[cachedIndexA].y = tempVec2.y;
                            
					tempVec2.y = tmpY0;
					arrayCacheUVs[cachedIndexD].x = tempVec2.x;
					arrayCacheUVs[cachedIndexD].y = tempVec2.y;
                            
					tempVec2.x = tmpX1;
					arrayCacheUVs[cachedIndexC].x = tempVec2.x;
					arrayCacheUVs[cachedIndexC].y = tempVec2.y;
				}
				else
				{
					if (messWithNegYUV)
					{
						float lerpBValX = 1f - ((blockPosition.x) * uvModX);
						float lerpBValZ = 1f - ((blockPosition.z) * uvModZ);
						float lerpAValX = 1f - ((blockPosition.x + 1) * uvModX);
						float lerpAValZ = 1f - ((blockPosition.z + 1) * uvModZ);

						float tmpX0 = Mathf.Lerp(baseMeshUVFaceYPosMin.x, baseMeshUVFaceYPosMax.x, lerpBValX);
						float tmpY0 = Mathf.Lerp(baseMeshUVFaceYPosMin.y, baseMeshUVFaceYPosMax.y, lerpBValZ);
						float tmpX1 = Mathf.Lerp(baseMeshUVFaceYPosMin.x, baseMeshUVFaceYPosMax.x, lerpAValX);
						float tmpY1 = Mathf.Lerp(baseMeshUVFaceYPosMin.y, baseMeshUVFaceYPosMax.y, lerpAValZ);

						arrayCacheUVs[cachedIndexA].x = tmpY1;
						arrayCacheUVs[cachedIndexA].y = tmpX1;

						arrayCacheUVs[cachedIndexD].x = tmpY0;
						arrayCacheUVs[cachedIndexD].y = tmpX1;

						arrayCacheUVs[cachedIndexC].x = tmpY0;
						arrayCacheUVs[cachedIndexC].y = tmpX0;

						arrayCacheUVs[cachedIndexB].x = tmpY1;
						arrayCacheUVs[cachedIndexB].y = tmpX0;
                        
					}
					else
					{
						// Each corner still gets exactly one U and one V; only the order of the
						// writes is mixed. For example, D ends up as (tmpX1, tmpY0).
						float lerpBValX = blockPosition.x * uvModX;
						float lerpBValZ = blockPosition.z * uvModZ;
						float lerpAValX = (blockPosition.x + 1) * uvModX;
						float lerpAValZ = (blockPosition.z + 1) * uvModZ;
						
						float tmpX0 = Mathf.Lerp(baseMeshUVFaceYNegMin.x, baseMeshUVFaceYNegMax.x, lerpBValX);
						float tmpY0 = Mathf.Lerp(baseMeshUVFaceYNegMin.y, baseMeshUVFaceYNegMax.y, lerpBValZ);
						float tmpX1 = Mathf.Lerp(baseMeshUVFaceYNegMin.x, baseMeshUVFaceYNegMax.x, lerpAValX);
						float tmpY1 = Mathf.Lerp(baseMeshUVFaceYNegMin.y, baseMeshUVFaceYNegMax.y, lerpAValZ);

						arrayCacheUVs[cachedIndexD].x = tmpX1;
						arrayCacheUVs[cachedIndexB].y = tmpY1;

						arrayCacheUVs[cachedIndexC].x = tmpX0;
						arrayCacheUVs[cachedIndexA].y = tmpY1;

						arrayCacheUVs[cachedIndexB].x = tmpX0;
						arrayCacheUVs[cachedIndexD].y = tmpY0;

						arrayCacheUVs[cachedIndexA].x = tmpX1;
						arrayCacheUVs[cachedIndexC].y = tmpY0;
                        
					}
				}
			}

			arrayCacheTangents[cachedIndexA] = BlockMath.FaceTangentDown;
			arrayCacheTangents[cachedIndexB] = BlockMath.FaceTangentDown;
			arrayCacheTangents[cachedIndexC] = BlockMath.FaceTangentDown;
			arrayCacheTangents[cachedIndexD] = BlockMath.FaceTangentDown;

			arrayCacheIndices[indexIndex] = cachedIndexA;
			arrayCacheIndices[indexIndex + 1] = cachedIndexB;
			arrayCacheIndices[indexIndex + 2] = cachedIndexC;

			arrayCacheIndices[indexIndex + 3] = cachedIndexA;
			arrayCacheIndices[indexIndex + 4] = cachedIndexC;
			arrayCacheIndices[indexIndex + 5] = cachedIndexD;
        }
		else
		if (faceNormal.y == 1) //up
		{
			arrayCacheVertices[cachedIndexB].x = xOffset + ((blockPosition.x + 1) * blockSize);
			arrayCacheVertices[cachedIndexB].y = yOffset + ((blockPosition.y + 1) * blockSize);
			arrayCacheVertices[cachedIndexB].z = zOffset + ((blockPosition.z + 1) * blockSize);

			arrayCacheVertices[cachedIndexA].x = xOffset + (blockPosition.x * blockSize);
			arrayCacheVertices[cachedIndexA].y = yOffset + ((blockPosition.y + 1) * blockSize);
			arrayCacheVertices[cachedIndexA].z = zOffset + ((blockPosition.z + 1) * blockSize);

			arrayCacheVertices[cachedIndexD].x = xOffset + (blockPosition.x * blockSize);
			arrayCacheVertices[cachedIndexD].y = yOffset + ((blockPosition.y + 1) * blockSize);
			arrayCacheVertices[cachedIndexD].z = zOffset + (blockPosition.z * blockSize);
		
			arrayCacheVertices[cachedIndexC].x = xOffset + ((blockPosition.x + 1) * blockSize);
			arrayCacheVertices[cachedIndexC].y = yOffset + ((blockPosition.y + 1) * blockSize);
			arrayCacheVertices[cachedIndexC].z = zOffset + (blockPosition.z * blockSize);

			if (doUVs)
			{
				if (voxelColour.a <= 0.9f)
				{
					voxelColour.a = 0;
				}
				if (!baseMesh)
				{
					// The +y grid UVs are mirrored on both axes. Example: x = 2 and uvModX = 0.1
					// give tmpX0 = 1 - 0.3 = 0.7 and tmpX1 = 0.8.
					float tmpX0 = (blockPosition.x + 1) * uvModX;
					float tmpY0 = (blockPosition.z + 1) * uvModZ;
					float tmpX1 = blockPosition.x * uvModX;
					float tmpY1 = blockPosition.z * uvModZ;

					// reverse if it's facing towards positive y
					tmpX0 = 1f - tmpX0;
					tmpY0 = 1f - tmpY0;
					tmpX1 = 1f - tmpX1;
					tmpY1 = 1f - tmpY1;
                            
					tmpX0 *= uvMultipliers[3].x;
			        tmpY0 *= uvMultipliers[3].y;
			        tmpX1 *= uvMultipliers[3].x;
			        tmpY1 *= uvMultipliers[3].y;
			        
			        tmpX0 += uvOffsets[3].x;
					tmpY0 += uvOffsets[3].y;
					tmpX1 += uvOffsets[3].x;
					tmpY1 += uvOffsets[3].y;
                        
					tempVec2.x = tmpX1;
					tempVec2.y = tmpY1;
					arrayCacheUVs[cachedIndexD].x = tempVec2.x;
					arrayCacheUVs[cachedIndexD].y = tempVec2.y;

					tempVec2.x = tmpX0;
					arrayCacheUVs[cachedIndexC].x = tempVec2.x;
					arrayCacheUVs[cachedIndexC].y = tempVec2.y;
                            
					tempVec2.y = tmpY0;
					arrayCacheUVs[cachedIndexB].x = tempVec2.x;
					arrayCacheUVs[cachedIndexB].y = tempVec2.y;
                            
					tempVec2.x = tmpX1;
					arrayCacheUVs[cachedIndexA].x = tempVec2.x;
					arrayCacheUVs[cachedIndexA].y = tempVec2.y;
				}
				else
				{
					if (messWithPosYUV)
					{
						float lerpBValX = (blockPosition.x) * uvModX;
						float lerpBValZ = 1f - ((blockPosition.z + 1) * uvModZ);
						float lerpAValX = (blockPosition.x + 1) * uvModX;
						float lerpAValZ = 1f - (blockPosition.z * uvModZ);

						float tmpX0 = Mathf.Lerp(baseMeshUVFaceYPosMin.x, baseMeshUVFaceYPosMax.x, lerpBValX);
						float tmpY0 = Mathf.Lerp(baseMeshUVFaceYPosMin.y, baseMeshUVFaceYPosMax.y, lerpBValZ);
						float tmpX1 = Mathf.Lerp(baseMeshUVFaceYPosMin.x, baseMeshUVFaceYPosMax.x, lerpAValX);
						float tmpY1 = Mathf.Lerp(baseMeshUVFaceYPosMin.y, baseMeshUVFaceYPosMax.y, lerpAValZ);

						arrayCacheUVs[cachedIndexC].x = tmpY1;
						arrayCacheUVs[cachedIndexC].y = tmpX1;

						arrayCacheUVs[cachedIndexB].x = tmpY0;
						arrayCacheUVs[cachedIndexB].y = tmpX1;

						arrayCacheUVs[cachedIndexA].x = tmpY0;
						arrayCacheUVs[cachedIndexA].y = tmpX0;

						arrayCacheUVs[cachedIndexD].x = tmpY1;
						arrayCacheUVs[cachedIndexD].y = tmpX0;
                        
					}
					else
					{
						float lerpBValX = blockPosition.x * uvModX;
						float lerpBValZ = blockPosition.z * uvModZ;
						float lerpAValX = (blockPosition.x + 1) * uvModX;
						float lerpAValZ = (blockPosition.z + 1) * uvModZ;

						float tmpX0 = Mathf.Lerp(baseMeshUVFaceYPosMin.x, baseMeshUVFaceYPosMax.x, lerpBValX);
						float tmpY0 = Mathf.Lerp(baseMeshUVFaceYPosMin.y, baseMeshUVFaceYPosMax.y, lerpBValZ);
						float tmpX1 = Mathf.Lerp(baseMeshUVFaceYPosMin.x, baseMeshUVFaceYPosMax.x, lerpAValX);
						float tmpY1 = Mathf.Lerp(baseMeshUVFaceYPosMin.y, baseMeshUVFaceYPosMax.y, lerpAValZ);
						
						arrayCacheUVs[cachedIndexB].x = tmpX1;
						arrayCacheUVs[cachedIndexB].y = tmpY1;

						arrayCacheUVs[cachedIndexA].x = tmpX0;
						arrayCacheUVs[cachedIndexA].y = tmpY1;

						arrayCacheUVs[cachedIndexD].x = tmpX0;
						arrayCacheUVs[cachedIndexD].y = tmpY0;

						arrayCacheUVs[cachedIndexC].x = tmpX1;
						arrayCacheUVs[cachedIndexC].y = tmpY0;
					}
				}
			}

			arrayCacheTangents[cachedIndexA] = BlockMath.FaceTangentUp;
			arrayCacheTangents[cachedIndexB] = BlockMath.FaceTangentUp;
			arrayCacheTangents[cachedIndexC] = BlockMath.FaceTangentUp;
			arrayCacheTangents[cachedIndexD] = BlockMath.FaceTangentUp;

			arrayCacheIndices[indexIndex] = cachedIndexA;
			arrayCacheIndices[indexIndex + 1] = cachedIndexB;
			arrayCacheIndices[indexIndex + 2] = cachedIndexC;

			arrayCacheIndices[indexIndex + 3] = cachedIndexA;
			arrayCacheIndices[indexIndex + 4] = cachedIndexC;
			arrayCacheIndices[indexIndex + 5] = cachedIndexD;
		}
		else
		if (faceNormal.z == -1)
		{
			arrayCacheVertices[cachedIndexB].x = xOffset + ((blockPosition.x + 1) * blockSize);
			arrayCacheVertices[cachedIndexB].y = yOffset + ((blockPosition.y + 1) * blockSize);
			arrayCacheVertices[cachedIndexB].z = zOffset + ((blockPosition.z) * blockSize);

			arrayCacheVertices[cachedIndexA].x = xOffset + ((blockPosition.x) * blockSize);
			arrayCacheVertices[cachedIndexA].y = yOffset + ((blockPosition.y + 1) * blockSize);
			arrayCacheVertices[cachedIndexA].z = zOffset + ((blockPosition.z) * blockSize);

			arrayCacheVertices[cachedIndexD].x = xOffset + ((blockPosition.x) * blockSize);
			arrayCacheVertices[cachedIndexD].y = yOffset + ((blockPosition.y) * blockSize);
			arrayCacheVertices[cachedIndexD].z = zOffset + ((blockPosition.z) * blockSize);

			arrayCacheVertices[cachedIndexC].x = xOffset + ((blockPosition.x + 1) * blockSize);
			arrayCacheVertices[cachedIndexC].y = yOffset + ((blockPosition.y) * blockSize);
			arrayCacheVertices[cachedIndexC].z = zOffset + ((blockPosition.z) * blockSize);

			if (doUVs)
			{
				if (voxelColour.a <= 0.9f)
				{
					voxelColour.a = 0;
				}
				if (!baseMesh)
				{
					// The -z grid UVs use the x and y spans without mirroring.
					float tmpX0 = blockPosition.x * uvModX;
					float tmpY0 = blockPosition.y * uvModY;
					float tmpX1 = (blockPosition.x + 1) * uvModX;
					float tmpY1 = (blockPosition.y + 1) * uvModY;
                            
					tmpX0 *= uvMultipliers[4].x;
			        tmpY0 *= uvMultipliers[4].y;
			        tmpX1 *= uvMultipliers[4].x;
			        tmpY1 *= uvMultipliers[4].y;
			        
			        tmpX0 += uvOffsets[4].x;
					tmpY0 += uvOffsets[4].y;
					tmpX1 += uvOffsets[4].x;
					tmpY1 += uvOffsets[4].y;
                        
					tempVec2.x = tmpX1;
					tempVec2.y = tmpY1;
					arrayCacheUVs[cachedIndexB].x = tempVec2.x;
					arrayCacheUVs[cachedIndexB].y = tempVec2.y;

					tempVec2.x = tmpX0;
					arrayCacheUVs[cachedIndexA].x = tempVec2.x;
					arrayCacheUVs[cachedIndexA].y = tempVec2.y;
                            
					tempVec2.y = tmpY0;
					arrayCacheUVs[cachedIndexD].x = tempVec2.x;
					arrayCacheUVs[cachedIndexD].y = tempVec2.y;
                            
					tempVec2.x = tmpX1;
					arrayCacheUVs[cachedIndexC].x = tempVec2.x;
					arrayCacheUVs[cachedIndexC].y = tempVec2.y;

				}
				else
				{
					if (messWithNegZUV)
					{
						float lerpBValX = blockPosition.x * uvModX;
						float lerpBValY = 1f - ((blockPosition.y + 1) * uvModY);
						float lerpAValX = (blockPosition.x + 1) * uvModX;
						float lerpAValY = 1f - (blockPosition.y * uvModY);

						float tmpX0 = Mathf.Lerp(baseMeshUVFaceZNegMin.x, baseMeshUVFaceZNegMax.x, lerpBValX);
						float tmpY0 = Mathf.Lerp(baseMeshUVFaceZNegMin.y, baseMeshUVFaceZNegMax.y, lerpBValY);
						float tmpX1 = Mathf.Lerp(baseMeshUVFaceZNegMin.x, baseMeshUVFaceZNegMax.x, lerpAValX);
						float tmpY1 = Mathf.Lerp(baseMeshUVFaceZNegMin.y, baseMeshUVFaceZNegMax.y, lerpAValY);

						arrayCacheUVs[cachedIndexC].x = tmpY1;
						arrayCacheUVs[cachedIndexC].y = tmpX1;

						arrayCacheUVs[cachedIndexB].x = tmpY0;
						arrayCacheUVs[cachedIndexB].y = tmpX1;

						arrayCacheUVs[cachedIndexA].x = tmpY0;
						arrayCacheUVs[cachedIndexA].y = tmpX0;

						arrayCacheUVs[cachedIndexD].x = tmpY1;
						arrayCacheUVs[cachedIndexD].y = tmpX0;
                        
					}
					else
					{
						float lerpBValX = blockPosition.x * uvModX;
						float lerpBValY = blockPosition.y * uvModY;
						float lerpAValX = (blockPosition.x + 1) * uvModX;
						float lerpAValY = (blockPosition.y + 1) * uvModY;
                        
						float tmpX0 = Mathf.Lerp(baseMeshUVFaceZNegMin.x, baseMeshUVFaceZNegMax.x, lerpBValX);
						float tmpY0 = Mathf.Lerp(baseMeshUVFaceZNegMin.y, baseMeshUVFaceZNegMax.y, lerpBValY);
						float tmpX1 = Mathf.Lerp(baseMeshUVFaceZNegMin.x, baseMeshUVFaceZNegMax.x, lerpAValX);
						float tmpY1 = Mathf.Lerp(baseMeshUVFaceZNegMin.y, baseMeshUVFaceZNegMax.y, lerpAValY);

						arrayCacheUVs[cachedIndexB].x = tmpX1;
						arrayCacheUVs[cachedIndexB].y = tmpY1;

						arrayCacheUVs[cachedIndexA].x = tmpX0;
						arrayCacheUVs[cachedIndexA].y = tmpY1;

						arrayCacheUVs[cachedIndexD].x = tmpX0;
						arrayCacheUVs[cachedIndexD].y = tmpY0;

						arrayCacheUVs[cachedIndexC].x = tmpX1;
						arrayCacheUVs[cachedIndexC].y = tmpY0;
					}
				}
			}

			arrayCacheTangents[cachedIndexA] = BlockMath.FaceTangentBack;
			arrayCacheTangents[cachedIndexB] = BlockMath.FaceTangentBack;
			arrayCacheTangents[cachedIndexC] = BlockMath.FaceTangentBack;
			arrayCacheTangents[cachedIndexD] = BlockMath.FaceTangentBack;

			arrayCacheIndices[indexIndex] = cachedIndexA;
			arrayCacheIndices[indexIndex + 1] = cachedIndexB;
			arrayCacheIndices[indexIndex + 2] = cachedIndexC;

			arrayCacheIndices[indexIndex + 3] = cachedIndexA;
			arrayCacheIndices[indexIndex + 4] = cachedIndexC;
			arrayCacheIndices[indexIndex + 5] = cachedIndexD;
        }
		else
		if (faceNormal.z == 1) {
			arrayCacheVertices[cachedIndexA].x = xOffset + ((blockPosition.x + 1) * blockSize);
			arrayCacheVertices[cachedIndexA].y = yOffset + ((blockPosition.y + 1) * blockSize);
			arrayCacheVertices[cachedIndexA].z = zOffset + ((blockPosition.z + 1) * blockSize);

			arrayCacheVertices[cachedIndexB].x = xOffset + ((blockPosition.x) * blockSize);
			arrayCacheVertices[cachedIndexB].y = yOffset + ((blockPosition.y + 1) * blockSize);
			arrayCacheVertices[cachedIndexB].z = zOffset + ((blockPosition.z + 1) * blockSize);

			arrayCacheVertices[cachedIndexC].x = xOffset + ((blockPosition.x) * blockSize);
			arrayCacheVertices[cachedIndexC].y = yOffset + ((blockPosition.y) * blockSize);
			arrayCacheVertices[cachedIndexC].z = zOffset + ((blockPosition.z + 1) * blockSize);

			arrayCacheVertices[cachedIndexD].x = xOffset + ((blockPosition.x + 1) * blockSize);
			arrayCacheVertices[cachedIndexD].y = yOffset + ((blockPosition.y) * blockSize);
			arrayCacheVertices[cachedIndexD].z = zOffset + ((blockPosition.z + 1) * blockSize);

			if (doUVs)
			{
				if (voxelColour.a <= 0.9f)
				{
					voxelColour.a = 0;
				}
				if (!baseMesh)
				{
					// The +z grid UVs mirror only the x span.
					float tmpX0 = ((blockPosition.x + 1) * uvModX);
					float tmpY0 = blockPosition.y * uvModY;
					float tmpX1 = (blockPosition.x * uvModX);
					float tmpY1 = ((blockPosition.y + 1) * uvModY);

					// reverse if it's facing towards positive z
					tmpX0 = 1f - tmpX0;
					tmpX1 = 1f - tmpX1;

					tmpX0 *= uvMultipliers[5].x;
			        tmpY0 *= uvMultipliers[5].y;
			        tmpX1 *= uvMultipliers[5].x;
			        tmpY1 *= uvMultipliers[5].y;
			        
			        tmpX0 += uvOffsets[5].x;
					tmpY0 += uvOffsets[5].y;
					tmpX1 += uvOffsets[5].x;
					tmpY1 += uvOffsets[5].y;
                        
					tempVec2.x = tmpX0;
					tempVec2.y = tmpY1;
					arrayCacheUVs[cachedIndexA].x = tempVec2.x;
					arrayCacheUVs[cachedIndexA].y = tempVec2.y;

					tempVec2.x = tmpX1;
					arrayCacheUVs[cachedIndexB].x = tempVec2.x;
					arrayCacheUVs[cachedIndexB].y = tempVec2.y;
                            
					tempVec2.y = tmpY0;
					arrayCacheUVs[cachedIndexC].x = tempVec2.x;
					arrayCacheUVs[cachedIndexC].y = tempVec2.y;
                            
					tempVec2.x = tmpX0;
					arrayCacheUVs[cachedIndexD].x = tempVec2.x;
					arrayCacheUVs[cachedIndexD].y = tempVec2.y;
				}
				else
				{
					if (messWithPosZUV)
					{
						float lerpBValX = 1f - (blockPosition.x * uvModX);
						float lerpBValY = 1f - ((blockPosition.y + 1) * uvModY);
						float lerpAValX = 1f - ((blockPosition.x + 1) * uvModX);
						float lerpAValY = 1f - (blockPosition.y * uvModY);

						float tmpX0 = Mathf.Lerp(baseMeshUVFaceZPosMin.x, baseMeshUVFaceZPosMax.x, lerpBValX);
						// In this swapped +z case the V lerp runs from the max corner to the min
						// corner.
						float tmpY0 = Mathf.Lerp(baseMeshUVFaceZPosMax.y, baseMeshUVFaceZPosMin.y, lerpBValY);
						float tmpX1 = Mathf.Lerp(baseMeshUVFaceZPosMin.x, baseMeshUVFaceZPosMax.x, lerpAValX);
						float tmpY1 = Mathf.Lerp(baseMeshUVFaceZPosMax.y, baseMeshUVFaceZPosMin.y, lerpAValY);

						arrayCacheUVs[cachedIndexD].x = tmpY1;
						arrayCacheUVs[cachedIndexD].y = tmpX1;

						arrayCacheUVs[cachedIndexA].x = tmpY0;
						arrayCacheUVs[cachedIndexA].y = tmpX1;

						arrayCacheUVs[cachedIndexB].x = tmpY0;
						arrayCacheUVs[cachedIndexB].y = tmpX0;

						arrayCacheUVs[cachedIndexC].x = tmpY1;
						arrayCacheUVs[cachedIndexC].y = tmpX0;

					}
					else
					{
						float lerpBValX = blockPosition.x * uvModX;
						float lerpBValY = blockPosition.y * uvModY;
						float lerpAValX = (blockPosition.x + 1) * uvModX;
						float lerpAValY = (blockPosition.y + 1) * uvModY;

						float tmpX0 = Mathf.Lerp(baseMeshUVFaceZPosMin.x, baseMeshUVFaceZPosMax.x, lerpBValX);
						float tmpY0 = Mathf.Lerp(baseMeshUVFaceZPosMin.y, baseMeshUVFaceZPosMax.y, lerpBValY);
						float tmpX1 = Mathf.Lerp(baseMeshUVFaceZPosMin.x, baseMeshUVFaceZPosMax.x, lerpAValX);
						float tmpY1 = Mathf.Lerp(baseMeshUVFaceZPosMin.y, baseMeshUVFaceZPosMax.y, lerpAValY);
                        
						arrayCacheUVs[cachedIndexA].x = tmpX1;
						arrayCacheUVs[cachedIndexA].y = tmpY1;

						arrayCacheUVs[cachedIndexB].x = tmpX0;
						arrayCacheUVs[cachedIndexB].y = tmpY1;

						arrayCacheUVs[cachedIndexC].x = tmpX0;
						arrayCacheUVs[cachedIndexC].y = tmpY0;

						arrayCacheUVs[cachedIndexD].x = tmpX1;
						arrayCacheUVs[cachedIndexD].y = tmpY0;
					}
				}
			}

			arrayCacheTangents[cachedIndexA] = BlockMath.FaceTangentForward;
			arrayCacheTangents[cachedIndexB] = BlockMath.FaceTangentForward;
			arrayCacheTangents[cachedIndexC] = BlockMath.FaceTangentForward;
			arrayCacheTangents[cachedIndexD] = BlockMath.FaceTangentForward;

			arrayCacheIndices[indexIndex] = cachedIndexA;
			arrayCacheIndices[indexIndex + 1] = cachedIndexB;
			arrayCacheIndices[indexIndex + 2] = cachedIndexC;

			arrayCacheIndices[indexIndex + 3] = cachedIndexA;
			arrayCacheIndices[indexIndex + 4] = cachedIndexC;
			arrayCacheIndices[indexIndex + 5] = cachedIndexD;
		}

		// These per-vertex values are the same for all six faces, so they are written once after
		// the branch.
		arrayCacheNormals[cachedIndexA] = faceNormal;
		arrayCacheNormals[cachedIndexB] = faceNormal;
		arrayCacheNormals[cachedIndexC] = faceNormal;
		arrayCacheNormals[cachedIndexD] = faceNormal;

		arrayCacheColors[cachedIndexA] = voxelColour;
		arrayCacheColors[cachedIndexB] = voxelColour;
		arrayCacheColors[cachedIndexC] = voxelColour;
		arrayCacheColors[cachedIndexD] = voxelColour;

		arrayCacheUV2s[cachedIndexA] = voxelUV2;
		arrayCacheUV2s[cachedIndexB] = voxelUV2;
		arrayCacheUV2s[cachedIndexC] = voxelUV2;
		arrayCacheUV2s[cachedIndexD] = voxelUV2;
        
		// Moves the cursors past this quad. Because the cursors are static, the caller must reset
		// them between meshes and keep the total under 15000 faces, the vertex buffer's capacity.
		vertIndex += 4;
		indexIndex += 6;
	}
    
	/// <summary>
	/// Cursors shared by every instance into the static buffers.
	/// </summary>
	static int vertIndex = 0;
	static int indexIndex = 0;

	/// <summary>
	/// Static grouping state, filled by BuildChunkList and read by SeparateChunks. Only one object
	/// can be split at a time.
	/// </summary>
	static int NumSeparateGroups = 0;
	static BlockChunk[] ConnectionGroups = new BlockChunk[64];
	static List<BlockChunk> BlockGroups = new List<BlockChunk>(5);
	
	/// <summary>
	/// A fixed-capacity list of cell indices that is recycled through BlockGroupsCache.
	/// </summary>
	private class BlockChunk
	{
		public int[] blocks;
		public int numBlocks;
		/// <summary>
		/// Capacity of every blocks array allocated in this file.
		/// </summary>
		public const int MaxBlocksInObject = 1848;

		public List<int> connections = new List<int>(4);

		/// <summary>
		/// Reuses an existing array and resets only the count. Old entries past numBlocks are left
		/// in place and ignored.
		/// </summary>
		public void Init()
		{
			if (blocks == null)
			{
				blocks = new int[MaxBlocksInObject];
			}
			numBlocks = 0;
			connections.Clear();
		}
        
		/// <summary>
		/// Appends one cell without a capacity check. Adding more than MaxBlocksInObject cells
		/// throws IndexOutOfRangeException.
		/// </summary>
		public void BlocksAdd(int add)
		{
            blocks[numBlocks] = add;
			numBlocks++;
        }

		/// <summary>
		/// Appends the first addAmount entries of addBlocks. Array.Copy throws when the combined
		/// count exceeds this chunk's capacity.
		/// </summary>
		public void BlocksAddRange(int[] addBlocks, int addAmount)
		{
			Array.Copy(addBlocks, 0, blocks, numBlocks, addAmount);
			numBlocks += addAmount;
        }
	}

	/// <summary>
	/// Chunks return here when merged away and are dequeued for new groups. Chunks still in
	/// BlockGroups when a split ends are not put back here.
	/// </summary>
	static Queue<BlockChunk> BlockGroupsCache = new Queue<BlockChunk>(50);
	
	/// <summary>
	/// Holds the connection indices of one group during SeparateChunks. Up to 10 indices fit.
	/// </summary>
	static int[] ConnectionCache = new int[10];

	/// <summary>
	/// Scratch value reused by the face writer for building grid UVs.
	/// </summary>
	static Vector3 tempVec2 = new Vector3();
}
