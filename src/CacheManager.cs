/*
 * Keeps scene-wide caches of mesh geometry, read either from a live Mesh or from a packed binary
 * TextAsset, along with per-triangle centre and radius data and a set of colliders treated as
 * static level geometry. Each MeshData copies its geometry into persistent native arrays, so every
 * entry has to be disposed; eviction and ClearCache do this. CachedMeshData holds the entries,
 * MeshToMeshDataMap links a mesh instance ID to its entry's key, and MeshToClearedCheckMap records
 * whether that entry was evicted. Non-static entries count toward DynamicMeshCacheTotal, and any
 * insert that would push it past MaxDynamicMeshCache first evicts idle entries. Awake and
 * OnDestroy reset all of this static state, so it lasts only as long as this component's scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.SceneManagement;

//Caches mesh data to be used when creating dynamic meshes for decal data in the game
public class CacheManager : MonoBehaviour
{
	public class StoredEnemy
	{
		public Vector3 position;
		public Quaternion rotation;
		public short enemySettingsIndex;
		public short enemyAppearanceIndex;
		public short faction;
		public short weapon;
		public short shield;
		public Enemy.Type bodyType;
		public int enemyIndex;
		public int randomSeed;
		public short originalIndex;
		public bool hasSpawned;
		public int lastValidFrame;
		public float timeSpawned;
		public float health;
		public Vector3 crystalCrabPosition;
		public Vector3 crystalCrabRotation;
		public bool inCombat;
	}
	public struct StoredWeapon
	{
		private Vector3 position;
		private Quaternion rotation;
		private short weaponInfoIndex;
	}

	/// <summary>
	/// One cached mesh whose arrays use Allocator.Persistent, so the owner must call Dispose; the
	/// finalizer only runs Dispose(false) as a fallback.
	/// </summary>
	public class MeshData : IDisposable
	{
		/// <summary>
		/// The two constructors that report a size through an out parameter add this to
		/// sizeInBytes; the first constructor does not.
		/// </summary>
		private const int ExtraDataSize = 12;

		public NativeArray<Vector3> vertices;
		public NativeArray<Vector3> normals;
		public NativeArray<int> triangles;
		/// <summary>
		/// For each triangle, xyz holds the mean of its three corners and w holds the square root
		/// of the largest PrideTor.DistanceSqr from that mean to a corner; see GetTriData.
		/// </summary>
		public NativeArray<Vector4> triData;

		/// <summary>
		/// Mesh instance ID this entry belongs to. ClearSpaceInCache uses it as the key into
		/// MeshToMeshDataMap, and it can differ from the entry's own CachedMeshData key.
		/// </summary>
		public int associatedMeshId = -1;

		/// <summary>
		/// ClearSpaceInCache compares this with Time.time to decide whether the entry has been idle
		/// long enough to evict.
		/// </summary>
		public float lastUsed;

		/// <summary>
		/// Estimated footprint. It is summed into DynamicMeshCacheTotal and into the freed amount
		/// during eviction, and Dispose(true) sets it to zero.
		/// </summary>
		public int sizeInBytes;

		/// <summary>
		/// LevelEditorPlayCache sets this flag; ClearSpaceInCache skips flagged entries, and that
		/// path does not add them to DynamicMeshCacheTotal.
		/// </summary>
		public bool isStatic;

		private const float oneOverThree = 1.0f / 3.0f;

		/// <summary>
		/// Copies the mesh arrays as they are and reports no size, which suits
		/// LevelEditorPlayCache, where static meshes are kept outside the dynamic budget.
		/// </summary>
		public MeshData(Mesh mesh, int associatedMeshId)
		{
			vertices = new NativeArray<Vector3>(mesh.vertices, Allocator.Persistent);
			normals = new NativeArray<Vector3>(mesh.normals, Allocator.Persistent);
			triangles = new NativeArray<int>(mesh.triangles, Allocator.Persistent);

			int numTriangles = triangles.Length;
			// numTriangles is really the index count, so dividing by 3 gives the triangle count;
			// GetTriData fills one entry per triangle and leaves the extra last slot as allocated.
			int numTriArrayEntries = numTriangles / 3;

			//Logically this would add 1 but is only allocing for a leftover triangle because we have an extra int to store the number of valid triangles
			numTriArrayEntries++;
			GetTriData(numTriArrayEntries);

			// For 100 vertices and 300 indices: 100*24 (a 12-byte position plus a 12-byte normal)
			// + 300*4 + 101*16 = 2400 + 1200 + 1616 = 5216 bytes.
			this.sizeInBytes = vertices.Length * 24 + numTriangles * 4 + numTriArrayEntries * 16; // Each Vector3 is 3 floats, each triangle is an int, each Vector4 is 4 floats
			this.associatedMeshId = associatedMeshId;
		}

		/// <summary>
		/// Does the same copy as the first constructor but also returns the size, so
		/// GetCachedMeshData can budget it before inserting; the 100-vertex example comes to 5216 +
		/// 12 = 5228.
		/// </summary>
		public MeshData(Mesh mesh, int associatedMeshId, out int size)
		{
			vertices = new NativeArray<Vector3>(mesh.vertices, Allocator.Persistent);
			normals = new NativeArray<Vector3>(mesh.normals, Allocator.Persistent);
			triangles = new NativeArray<int>(mesh.triangles, Allocator.Persistent);

			int numTriangles = triangles.Length;
			int numTriArrayEntries = numTriangles / 3;

			//Logically this would add 1 but is only allocing for a leftover triangle because we have an extra int to store the number of valid triangles
			numTriArrayEntries++;
			GetTriData(numTriArrayEntries);

			this.sizeInBytes = vertices.Length * 24 + numTriangles * 4 + numTriArrayEntries * 16 + ExtraDataSize; // Each Vector3 is 3 floats, each triangle is an int, each Vector4 is 4 floats
			size = this.sizeInBytes;
			this.associatedMeshId = associatedMeshId;
		}

		/// <summary>
		/// Layout: byte 0 is 1 when indices are 4-byte ints, bytes 1-4 hold the vertex count, bytes
		/// 5-8 the index count, then each vertex takes 8 bytes (a 6-byte position and a 2-byte
		/// normal), and the indices follow.
		/// </summary>
		public MeshData(TextAsset meshData, int associatedMeshId, out int size)
		{
			//Reuses A LOT of the code in DecalMesh.cs in order to read in the data
			byte[] bytes = meshData.bytes;
			bool indicesStoredAsInts = (bytes[0] == 1);
			int numVertices = BitConverter.ToInt32(bytes, 1);
			int numTriangles = BitConverter.ToInt32(bytes, 5);
			int numTriArrayEntries = (numTriangles / 3) + 1;

			// UninitializedMemory is fine here because the loop below writes every element.
			vertices = new NativeArray<Vector3>(numVertices, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
			normals = new NativeArray<Vector3>(numVertices, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
			// Data begins after the 9-byte header; with 100 vertices the indices start at 9 +
			// 100*8 = 809.
			int currentInd = 9;
			for (int i = 0; i < numVertices; i++)
			{
				vertices[i] = JALVIRIOCompression.DecompressVector3From6Bytes(bytes, currentInd);
				currentInd += 6;
				normals[i] = JALVIRIOCompression.DecompressDirectionVectorFromUInt16(BitConverter.ToUInt16(bytes, currentInd));
				currentInd += 2;
			}

			triangles = new NativeArray<int>(numTriangles, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
			// The header flag chooses between 4-byte ints and unsigned 2-byte values widened to
			// int.
			if (indicesStoredAsInts)
			{
				for (int j = 0; j < numTriangles; j++)
				{
					triangles[j] = BitConverter.ToInt32(bytes, currentInd);
					currentInd += 4;
				}
			}
			else
			{
				for (int k = 0; k < numTriangles; k++)
				{
					triangles[k] = BitConverter.ToUInt16(bytes, currentInd);
					currentInd += 2;
				}
			}

			GetTriData(numTriArrayEntries);
			this.sizeInBytes = numVertices * 24 + numTriangles * 4 + numTriArrayEntries * 16 + ExtraDataSize; // Each Vector3 is 3 floats, each triangle is an int, each Vector4 is 4 floats
			this.associatedMeshId = associatedMeshId;
			size = this.sizeInBytes;
		}

		/// <summary>
		/// Allocates numTris entries but fills only triangles.Length / 3 of them, so vertices and
		/// triangles must already be filled. Example: corners (0,0,0), (3,0,0) and (0,3,0) give the
		/// centre (1,1,0).
		/// </summary>
		private void GetTriData(int numTris)
		{
			int numTriangles = triangles.Length;
			triData = new NativeArray<Vector4>(numTris, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
			int triDataIndex = 0;
			for (int i = 0; i < numTriangles; i += 3)
			{
				Vector3 posA = vertices[triangles[i]];
				Vector3 posB = vertices[triangles[i + 1]];
				Vector3 posC = vertices[triangles[i + 2]];

				float triangleX = (posA.x + posB.x + posC.x) * oneOverThree;
				float triangleY = (posA.y + posB.y + posC.y) * oneOverThree;
				float triangleZ = (posA.z + posB.z + posC.z) * oneOverThree;
				float maxDistanceSqr = Mathf.Max(PrideTor.DistanceSqr(posA, triangleX, triangleY, triangleZ),
					PrideTor.DistanceSqr(posB, triangleX, triangleY, triangleZ),
					PrideTor.DistanceSqr(posC, triangleX, triangleY, triangleZ));

				triData[triDataIndex] = new Vector4(triangleX, triangleY, triangleZ, Mathf.Sqrt(maxDistanceSqr));
				triDataIndex++;
			}
		}

		/// <summary>
		/// Reads only positions and indices from the same layout. The Persistent arrays it returns
		/// are not stored anywhere, so the caller must dispose them.
		/// </summary>
		public static void ReadVertexAndTriangleArrays(TextAsset meshData, out NativeArray<Vector3> vertices, out NativeArray<int> triangles)
		{
			//Reuses A LOT of the code in DecalMesh.cs in order to read in the data
			byte[] bytes = meshData.bytes;
			bool indicesStoredAsInts = (bytes[0] == 1);
			int numVertices = BitConverter.ToInt32(bytes, 1);
			int numTriangles = BitConverter.ToInt32(bytes, 5);

			vertices = new NativeArray<Vector3>(numVertices, Allocator.Persistent, NativeArrayOptions.ClearMemory);
			int currentInd = 9;
			for (int i = 0; i < numVertices; i++)
			{
				vertices[i] = JALVIRIOCompression.DecompressVector3From6Bytes(bytes, currentInd);
				// Steps 8 bytes, which skips the 2-byte normal after each 6-byte position.
				currentInd += 8;
			}

			triangles = new NativeArray<int>(numTriangles, Allocator.Persistent, NativeArrayOptions.ClearMemory);
			if (indicesStoredAsInts)
			{
				for (int j = 0; j < numTriangles; j++)
				{
					triangles[j] = BitConverter.ToInt32(bytes, currentInd);
					currentInd += 4;
				}
			}
			else
			{
				for (int k = 0; k < numTriangles; k++)
				{
					triangles[k] = BitConverter.ToUInt16(bytes, currentInd);
					currentInd += 2;
				}
			}
		}

		#region IDisposable Support

		private bool disposedValue;

		/// <summary>
		/// disposedValue turns repeat calls into no-ops. The native arrays are released on both the
		/// explicit and the finalizer path, but sizeInBytes is reset only on the explicit one.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					this.sizeInBytes = 0;
				}

				this.vertices.Dispose();
				this.normals.Dispose();
				this.triangles.Dispose();
				this.triData.Dispose();

				this.disposedValue = true;
			}
		}

		~MeshData()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
			Dispose(false);
		}

		public void Dispose()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}

	/// <summary>
	/// Keys are mesh instance IDs for meshes read from a Mesh, and mesh data IDs for assets loaded
	/// by LoadMeshDataToCache.
	/// </summary>
	public static Dictionary<int, MeshData> CachedMeshData = new Dictionary<int, MeshData>(32);
	/// <summary>
	/// Maps a mesh instance ID to its CachedMeshData key; for meshes read directly the key is the
	/// ID itself.
	/// </summary>
	public static Dictionary<int, int> MeshToMeshDataMap = new Dictionary<int, int>(32);
	/// <summary>
	/// Set to false when a mesh's entry is added and to true when ClearSpaceInCache evicts it; only
	/// ClearCache removes keys.
	/// </summary>
	public static Dictionary<int, bool> MeshToClearedCheckMap = new Dictionary<int, bool>(32);

	/// <summary>
	/// Sum of sizeInBytes for entries added by GetCachedMeshData(Mesh) and LoadMeshDataToCache,
	/// minus whatever eviction reports as freed.
	/// </summary>
	public static int DynamicMeshCacheTotal = 0;
	/// <summary>
	/// Added to the overflow amount each eviction asks for, so one pass frees room beyond the
	/// single insert that triggered it.
	/// </summary>
	private const int AdditionalClearBuffer = 4194304; // 4 MB

	//Max mesh cache size for dynamic (non-static) mesh data. 24 MB
	public const int MaxDynamicMeshCache = 25165824;

	//Static level colliders. This cache assumes that none of the static meshes used in the level will change over the course of gameplay
	public static HashSet<Collider> StaticLevelColliders = new HashSet<Collider>();
	/// <summary>
	/// Inspector-assigned colliders; Awake copies them into StaticLevelColliders and then drops the
	/// array.
	/// </summary>
	public Collider[] staticLevelColliders;
	private const string MeshDataDir = "MeshDataForDecals/";

	/// <summary>
	/// The static dictionaries outlive scenes, so they and the byte total are reset first. In
	/// LevelEditorPlay the level is generated at runtime, so a coroutine gathers it instead of
	/// reading the inspector array.
	/// </summary>
	private void Awake()
	{
		ClearCache();
		DynamicMeshCacheTotal = 0;
		if (SceneManager.GetActiveScene().name == "LevelEditorPlay")
		{
			StartCoroutine(LevelEditorPlayCache());
		}
		else
		{
			for (int i = 0, count = staticLevelColliders.Length; i < count; i++)
			{
				if (staticLevelColliders[i] != null)
					StaticLevelColliders.Add(staticLevelColliders[i]);
			}
			staticLevelColliders = null;
		}
	}

	/// <summary>
	/// Logs the dynamic total in megabytes, then disposes every entry so that no native arrays
	/// outlive the scene.
	/// </summary>
	private void OnDestroy()
	{
		Debug.Log("Dynamic Cache was at " + (DynamicMeshCacheTotal * 0.0000009536743f).ToString() + "MB for " + SceneManager.GetActiveScene().name);
		ClearCache();
		DynamicMeshCacheTotal = 0;
	}

	public static void AddMeshes(Mesh[] addMeshes)
	{

	}

	/// <summary>
	/// Caches every mesh and collider on LayerManager.StaticDefaultLayer as static data.
	/// </summary>
	private IEnumerator LevelEditorPlayCache()
	{
		//Have to wait a frame for the level to be generated
		yield return null;

		int numMeshesCached = 0;
		int numColliders = 0;
		MeshFilter[] meshFilters = FindObjectsOfType<MeshFilter>();
		for (int m = 0, numSize = meshFilters.Length; m < numSize; m++)
		{
			int layer = meshFilters[m].gameObject.layer;

			//Static layer
			if (layer == LayerManager.StaticDefaultLayer)
			{
				if (meshFilters[m].sharedMesh)
				{
					int mId = meshFilters[m].sharedMesh.GetInstanceID();
					// A mesh shared by several filters is converted only once, but numMeshesCached
					// still counts every filter that has a mesh.
					if (!CachedMeshData.ContainsKey(mId))
						CachedMeshData[mId] = new MeshData(meshFilters[m].sharedMesh, mId) { isStatic = true };
					MeshToMeshDataMap[mId] = mId;
					MeshToClearedCheckMap[mId] = false;
					numMeshesCached++;
				}

				Collider col = meshFilters[m].GetComponent<Collider>();
				if (col)
				{
					StaticLevelColliders.Add(col);
					numColliders++;
				}
			}
		}

		Debug.Log(string.Format("Found {0} static meshes and {1} static colliders to cache", numMeshesCached, numColliders));
	}



	/// <summary>
	/// Returns the entry keyed by the mesh's instance ID, and builds and budgets one on a miss. The
	/// new entry is created before eviction runs, so it is not yet in CachedMeshData and cannot be
	/// evicted by its own insert.
	/// </summary>
	public static MeshData GetCachedMeshData(Mesh mesh)
	{
		MeshData meshData = null;
		int meshId = mesh.GetInstanceID();
		if (!CachedMeshData.TryGetValue(meshId, out meshData))
		{
			meshData = new MeshData(mesh, meshId, out int size);

			if (DynamicMeshCacheTotal + size > MaxDynamicMeshCache)
			{
				// Example: a total of 24,000,000 plus a size of 2,000,000 is 834,176 over the
				// 25,165,824 limit; adding the 4,194,304 buffer gives a request of 5,028,480
				// bytes. The total drops only by what is actually freed, which can be less.
				DynamicMeshCacheTotal -= ClearSpaceInCache(DynamicMeshCacheTotal + size - MaxDynamicMeshCache + AdditionalClearBuffer);
			}

			CachedMeshData[meshId] = meshData;
			MeshToMeshDataMap[meshId] = meshId;
			MeshToClearedCheckMap[meshId] = false;
			DynamicMeshCacheTotal += size;
		}
		return meshData;
	}

	/// <summary>
	/// Loads MeshDataForDecals/&lt;meshDataID&gt; from Resources, caches it under meshDataID and
	/// maps meshID to that key. If the asset is missing it logs an error and returns null with
	/// found set to false, leaving the cache unchanged.
	/// </summary>
	public static MeshData LoadMeshDataToCache(int meshID, int meshDataID, out bool found)
	{
		MeshData meshData = null;
		found = false;
		string meshDataName = MeshDataDir + meshDataID;
		TextAsset meshDataAsset = (TextAsset)Resources.Load(meshDataName);
		if (meshDataAsset)
		{
			meshData = new MeshData(meshDataAsset, meshID, out int size);
			// The bytes are already parsed into native arrays, so the asset is unloaded straight
			// away.
			Resources.UnloadAsset(meshDataAsset);

			if (DynamicMeshCacheTotal + size > MaxDynamicMeshCache)
			{
				DynamicMeshCacheTotal -= ClearSpaceInCache(DynamicMeshCacheTotal + size - MaxDynamicMeshCache + AdditionalClearBuffer);
			}

			CachedMeshData[meshDataID] = meshData;
			MeshToMeshDataMap[meshID] = meshDataID;
			MeshToClearedCheckMap[meshID] = false;
			DynamicMeshCacheTotal += size;
			found = true;
		}
		else
		{
			Debug.LogError("COULDN'T FIND: " + meshDataName);
		}

		return meshData;
	}

	/// <summary>
	/// Looks up by mesh data ID only and never loads anything, so a miss returns null with found
	/// set to false.
	/// </summary>
	public static MeshData GetCachedMeshData(int meshDataID, out bool found)
	{
		MeshData meshData = null;
		found = false;
		if (CachedMeshData.TryGetValue(meshDataID, out meshData))
		{
			found = true;
		}
		return meshData;
	}

	const float FirstClearTime = 60;
	const float SecondClearTime = 20;
	const float ThirdClearTime = 40;
	const int FirstClearSizeThreshold = 1048576; //1MB
	const int SecondClearSizeThreshold = 102400; //100KB
	/// <summary>
	/// An entry qualifies if it has been idle over 60 s, over 20 s and larger than 1 MB, or over 40
	/// s and larger than 100 KB; static entries never qualify. A 500 KB entry idle for 45 s
	/// qualifies, but idle for 30 s it does not. Entries are taken in dictionary order, not by age,
	/// until the freed total reaches the request, and the method returns the sum of their
	/// sizeInBytes.
	/// </summary>
	private static int ClearSpaceInCache(int requiredSpaceToClear)
	{
		int numCleared = 0;
		float currentTime = Time.time;
		List<int> meshIdsToRemove = new List<int>(10);
		foreach (MeshData meshData in CachedMeshData.Values)
		{
			if (meshData.isStatic)
				continue;
			float timeSinceLastUsed = currentTime - meshData.lastUsed;
			bool shouldClear = (timeSinceLastUsed > FirstClearTime);
			shouldClear = (shouldClear || (timeSinceLastUsed > SecondClearTime && meshData.sizeInBytes > FirstClearSizeThreshold));
			shouldClear = (shouldClear || (timeSinceLastUsed > ThirdClearTime && meshData.sizeInBytes > SecondClearSizeThreshold));
			if (shouldClear)
			{
				// IDs are collected now and removed after the loop, because changing a Dictionary
				// while enumerating it throws.
				meshIdsToRemove.Add(meshData.associatedMeshId);
				numCleared += meshData.sizeInBytes;
				if (numCleared >= requiredSpaceToClear)
					break;
			}
		}

		int numMeshIdsToRemove = meshIdsToRemove.Count;
		for (int i = 0; i < numMeshIdsToRemove; i++)
		{
			int meshId = meshIdsToRemove[i];
			// Eviction works on mesh IDs, so each one is translated to its CachedMeshData key;
			// this is how entries loaded under a mesh data ID are found.
			int meshDataId = MeshToMeshDataMap[meshId];
			MeshToClearedCheckMap[meshId] = true;
			if (CachedMeshData.TryGetValue(meshDataId, out MeshData meshData))
			{
				meshData.Dispose();
				CachedMeshData.Remove(meshDataId);
			}
		}

		return numCleared;
	}

	/// <summary>
	/// Tests membership in the set filled by Awake or LevelEditorPlayCache.
	/// </summary>
	public static bool IsStaticLevelCollider(Collider collider)
	{
		return StaticLevelColliders.Contains(collider);
	}

	/// <summary>
	/// Disposes every cached MeshData before clearing the maps; callers reset DynamicMeshCacheTotal
	/// themselves.
	/// </summary>
	public static void ClearCache()
	{
		StaticLevelColliders.Clear();
		foreach (MeshData meshData in CachedMeshData.Values)
		{
			if (meshData != null)
				meshData.Dispose();
		}
		CachedMeshData.Clear();
		MeshToMeshDataMap.Clear();
		MeshToClearedCheckMap.Clear();
	}
}
