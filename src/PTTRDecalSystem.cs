/*
 * Projects decals onto meshes by clipping cached triangles of a hit mesh against a box around the
 * hit point, then appending the surviving polygons to one growing mesh that a child renderer
 * draws. The first CreateDecal runs on the caller's thread: it resolves the hit object's mesh to
 * cached MeshData, builds the matrices and queues a DecalJob. The second CreateDecal takes that
 * prepared data and the job's scratch arrays. It does the clipping under threadLock, writing into
 * native vertex, normal and colour arrays and a ushort index list. UpdateMesh later uploads those
 * arrays to the Unity Mesh once no clipping pass is in flight, ClearMeshData frees the arrays
 * after an idle period, and LoadMeshData rebuilds them from the uploaded mesh before the next
 * decal. Setup must run before any of these, and CreateDecal calls Setup or LoadMeshData as
 * needed.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Rendering;

using Unity.Collections;
using System.Threading;
using System;
using Unity.Collections.LowLevel.Unsafe;

public class PTTRDecalSystem : MonoBehaviour
{
	/// <summary>
	/// Only the field initializer of normalOffset reads this value, and Setup always replaces
	/// normalOffset afterwards.
	/// </summary>
	public const float OffsetAlongNormal = 0.005f;
	public const float OffsetAlongNormalDynamic = 0.0025f;
	/// <summary>
	/// A negative value selects OffsetAlongNormalDynamic in Setup; zero or more is copied into
	/// normalOffset as it is.
	/// </summary>
	public float customNormalOffset = -1;
	public float allowedNormalAngle = 90.0f;

    /// <summary>
    /// Capacity of the native vertex, normal and colour arrays, not the count in use. Setup sets it
    /// to min(2000, MaxVertices), and GrowArrays raises it by 1000 at a time.
    /// </summary>
    private int currentVertexArrayLength = 1000;
    /// <summary>
    /// Index budget checked by AddPolygon. The List grows on its own, so this is only a limit, kept
    /// at three times the vertex capacity by Setup and GrowArrays.
    /// </summary>
    private int currentTriangleArrayLength = 1000; //Used to keep track of mesh array size.

    /// <summary>
    /// Ceiling enforced by GrowArrays. Indices are stored as ushort, so vertex positions above
    /// 65535 could not be addressed.
    /// </summary>
    public int MaxVertices = 64000;
    [NonSerialized]
    public float normalOffset = OffsetAlongNormal;
    public bool doubleBuffer = true;
    public bool singleColour;
    public bool ignoreThis = false;
    public Material decalMaterial;

    private const string ResourceDelimiter = "-_-";

    /// <summary>
    /// When set, clipping works in this object's space and the results are left there instead of
    /// being converted to world space. The upload also skips bound recalculation, so the bounds
    /// come from SetBounds.
    /// </summary>
    public bool dynamic;
    /// <summary>
    /// When set, UpdateMesh reapplies fixedBounds after every upload, overriding whatever Unity
    /// computed.
    /// </summary>
    bool hasFixedBounds;
    Bounds fixedBounds;
    /// <summary>
    /// Set when GrowArrays cannot grow further. Both CreateDecal overloads return at once
    /// afterwards, and nothing here clears it.
    /// </summary>
    [NonSerialized]
    public bool atCapacity;

    /// <summary>
    /// Number of vertices written so far; AddPolygon appends at this offset.
    /// </summary>
    int vertexCount;
    /// <summary>
    /// Number of indices written, kept in step with triangles.Count by AddPolygon.
    /// </summary>
    int indexCount;

    public const int GlobalMaxVertices = 64000;

    /// <summary>
    /// True while the native arrays are allocated. ClearMeshData clears it, and Setup or
    /// LoadMeshData set it.
    /// </summary>
    bool hasMeshData;
    bool hadMeshData;
    NativeArray<Vector3> vertices;
    NativeArray<Vector3> normals;
    NativeArray<Color32> colours;
    /// <summary>
    /// Triangle indices fanned by AddPolygon. The list is created once and survives ClearMeshData
    /// as an emptied list.
    /// </summary>
    List<ushort> triangles;

    static bool HasGlobals;

    /// <summary>
    /// Guards the native arrays and the clipping scratch fields between the clipping pass,
    /// UpdateMesh and ClearMeshData.
    /// </summary>
    object threadLock = new object();
    /// <summary>
    /// Set after each clipping pass and cleared by UpdateMesh when it uploads. ClearMeshData will
    /// not free the data while it is set.
    /// </summary>
    bool hasChanged = false;
    /// <summary>
    /// numUpdates counts clipping passes started and numUpdatesAtLastChange counts those finished,
    /// so the two differ only while a pass is running.
    /// </summary>
    int numUpdatesAtLastChange;
    int numUpdates = 0;

    /// <summary>
    /// Time of the last decal request or upload; ClearMeshData measures idleness from it.
    /// </summary>
    float lastTimeUpdate;

    /// <summary>
    /// Mesh shown through the child renderer's MeshFilter. It is taken from the prefab or created
    /// in Setup, and destroyed in OnDestroy.
    /// </summary>
    Mesh currentMesh;

    /// <summary>
    /// Set in OnDestroy. UpdateMesh checks it inside the lock, so a late upload does not touch the
    /// destroyed mesh.
    /// </summary>
    [NonSerialized]
    public bool destroyed;
    bool meshCompressed;

    public static void InitGlobals()
    {
        if (!PTTRDecalSystem.HasGlobals)
        {
            PTTRDecalSystem.HasGlobals = true;
        }
    }

    public static void CleanupGlobals()
    {
        if (PTTRDecalSystem.HasGlobals)
        {
        }
    }

    /// <summary>
    /// When assigned, Setup returns at once for this object, and ParentSystem reports the parent
    /// instead of this object.
    /// </summary>
    public PTTRDecalSystem parentSystem;

    public PTTRDecalSystem ParentSystem
    {
        get
        {
            if (this.parentSystem == null)
            {
                return this;
            }
            else
            {
                return this.parentSystem;
            }
        }
    }

    /// <summary>
    /// The IsCreated checks cover arrays that ClearMeshData has already freed. The mesh is
    /// destroyed before destroyed is set, and UpdateMesh then skips any further upload.
    /// </summary>
    void OnDestroy()
    {
        if (setup || hasMeshData)
        {
            if (vertices.IsCreated)
            {
                vertices.Dispose();
            }
            if (normals.IsCreated)
            {
                normals.Dispose();
            }
            if (colours.IsCreated)
            {
                colours.Dispose();
            }
        }

        if (this.currentMesh != null)
        {
            UnityEngine.Object.DestroyImmediate(this.currentMesh);
        }
        this.currentMesh = null;

        destroyed = true;
    }

    /// <summary>
    /// Filter on the instantiated child renderer, not on this object; UpdateMesh assigns
    /// currentMesh to it.
    /// </summary>
    MeshFilter thisMeshFilter;

    bool setup = false;
    public void Setup()
    {
        // This uses Unity's object truth test, so a destroyed parent counts as unset and the
        // system sets itself up.
        if (parentSystem || setup)
        {
            return;
        }

        setup = true;

        // With the default customNormalOffset of -1, this selects OffsetAlongNormalDynamic, which
        // is 0.0025.
        normalOffset = customNormalOffset < 0 ? OffsetAlongNormalDynamic : customNormalOffset;
        // With the default MaxVertices of 64000, capacity starts at 2000 vertices and the index
        // budget at 6000.
        currentVertexArrayLength = Mathf.Min(2000, MaxVertices);
        hasMeshData = true;
        vertices = new NativeArray<Vector3>(currentVertexArrayLength, Allocator.Persistent);
        normals = new NativeArray<Vector3>(currentVertexArrayLength, Allocator.Persistent);
        colours = new NativeArray<Color32>(currentVertexArrayLength, Allocator.Persistent);
        currentTriangleArrayLength = currentVertexArrayLength * 3;
        if (triangles == null)
        {
            triangles = new List<ushort>(currentTriangleArrayLength);
        }

        BloodDecalsManager.DecalSystemsWithStoredData.Add(this);

        // The renderer is a child with an identity local transform, so the mesh vertices are drawn
        // in this object's space.
        var decalInstance = Instantiate<GameObject>(BloodDecalsManager.Instance.bloodDecalSytemRendererTemplatePrefab, this.transform, false);
        var decalTransform = decalInstance.transform;
        decalTransform.localPosition = PrideTor.Vector3Zero;
        decalTransform.localRotation = PrideTor.QuaternionIdentity;
        decalTransform.localScale = PrideTor.Vector3One;
        thisMeshFilter = decalTransform.GetComponent<MeshFilter>();
        decalTransform.GetComponent<MeshRenderer>().sharedMaterial = EntityManager.DecalMaterial;

        // The prefab's mesh is reused after clearing it; otherwise a new mesh is made.
        currentMesh = thisMeshFilter.sharedMesh;
        if (currentMesh == null)
        {
            currentMesh = new Mesh();
        }
        else
        {
            currentMesh.Clear();
        }

        MeshFilter mf = GetComponent<MeshFilter>();
        // A dynamic system takes its fixed bounds from this object's own mesh, because its uploads
        // do not recalculate bounds.
        if (dynamic && mf && mf.sharedMesh)
        {
            SetBounds(mf.sharedMesh.bounds);
        }

        // The six planes start zeroed, and SetupPlanes fills them for each decal.
        m_LeftPlane = new PTTRPlane();
        m_RightPlane = new PTTRPlane();
        m_TopPlane = new PTTRPlane();
        m_BottomPlane = new PTTRPlane();
        m_FrontPlane = new PTTRPlane();
        m_BackPlane = new PTTRPlane();
    }

	/// <summary>
	/// Uploads the native arrays to currentMesh when a clipping pass has finished since the last
	/// upload.
	/// </summary>
	public void UpdateMesh()
	{
		if ( hasChanged )
        {
            // The exchange writes numUpdates back onto itself, so it only reads the value
            // atomically. Equality means no CreateDecal pass sits between its two increments. For
            // example, with numUpdates at 5 and numUpdatesAtLastChange at 4, the upload is
            // skipped.
            if (Interlocked.CompareExchange(ref numUpdates, numUpdates, numUpdatesAtLastChange) == numUpdatesAtLastChange)
            {
                // hasChanged is cleared before the lock is taken. A pass that finishes after this
                // point sets it again, so the next call uploads again.
                hasChanged = false;
                // The lock covers only the if statement and block that follow.
                lock (threadLock)
                if (!destroyed && hasMeshData)
                {
                    // The whole capacity of each array is uploaded, not just vertexCount entries.
                    // No index refers to the entries past vertexCount.
                    currentMesh.Clear();

                    if (dynamic)
                    {
                        //we don't want to write to the bounds every single time which unity does by default
                        currentMesh.SetVertices(vertices, 0, vertices.Length, MeshUpdateFlags.DontNotifyMeshUsers | MeshUpdateFlags.DontRecalculateBounds);
                    }
                    else
                    {
                        // The static path also skips index validation and the bone bounds reset;
                        // its bounds come from the SetTriangles call below.
                        currentMesh.SetVertices(vertices, 0, vertices.Length, MeshUpdateFlags.DontNotifyMeshUsers | MeshUpdateFlags.DontRecalculateBounds | MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontResetBoneBounds);
                    }

                    currentMesh.SetNormals(normals);
                    currentMesh.SetColors(colours);

                    // Bounds are calculated only for non-dynamic systems, and fixed bounds replace
                    // them when they are set.
                    currentMesh.SetTriangles(triangles, 0, !dynamic, 0);
                    if (hasFixedBounds)
                    {
                        currentMesh.bounds = fixedBounds;
                    }

                    if (thisMeshFilter)
                    {
                        thisMeshFilter.sharedMesh = currentMesh;
                    }

                    // This upload time restarts the idle timer that ClearMeshData reads.
                    lastTimeUpdate = Time.time;
                }
            }
        }
	}

	/// <summary>
	/// Frees the native arrays once the system has been idle longer than ClearMeshDataAfterTime
	/// with no upload pending, and returns true only in that case. For example, lastTimeUpdate 10
	/// and time 26 give 16 &gt; 15, so the data is freed. currentMesh, vertexCount and indexCount
	/// are left as they are.
	/// </summary>
	public bool ClearMeshData(float time)
	{
		lock (threadLock)
		if( hasMeshData && !hasChanged && time - lastTimeUpdate > ClearMeshDataAfterTime )
		{
			hasMeshData = false;
            
            if (vertices.IsCreated)
            {
                vertices.Dispose();
            }
            if (normals.IsCreated)
            {
                normals.Dispose();
            }
            if (colours.IsCreated)
            {
                colours.Dispose();
            }

            // LoadMeshData refills this list from currentMesh.
            triangles.Clear();

            return true;
		}
        return false;
	}

	/// <summary>
	/// Rebuilds the native arrays and the index list from currentMesh after ClearMeshData, so new
	/// decals append after the existing ones. Every branch allocates fresh arrays of
	/// currentVertexArrayLength. The capacity is first raised to the mesh's vertex count when that
	/// count is larger.
	/// </summary>
	public void LoadMeshData()
	{
		hasMeshData = true;
        // With applyBaseVertex true, this appends submesh 0's indices into the emptied list.
        currentMesh.GetTriangles(triangles, 0, true);

        int newVertexCount = currentMesh.vertexCount;
        int newIndexCount = indexCount;
        
        if (newVertexCount > currentVertexArrayLength || newIndexCount > currentTriangleArrayLength)
        {
            currentVertexArrayLength = newVertexCount;
            // Reached when only the stored index count exceeds the budget and the mesh has no
            // vertices. The capacity returns to the Setup default and the index list is emptied.
            if (currentVertexArrayLength == 0)
            {
                currentVertexArrayLength = Mathf.Min(2000, MaxVertices);
                vertices = new NativeArray<Vector3>(currentVertexArrayLength, Allocator.Persistent);
                normals = new NativeArray<Vector3>(currentVertexArrayLength, Allocator.Persistent);
                colours = new NativeArray<Color32>(currentVertexArrayLength, Allocator.Persistent);
                triangles.Clear();
            }
            else
            {
                vertices = new NativeArray<Vector3>(currentVertexArrayLength, Allocator.Persistent);
                normals = new NativeArray<Vector3>(currentVertexArrayLength, Allocator.Persistent);
                colours = new NativeArray<Color32>(currentVertexArrayLength, Allocator.Persistent);

                Unmanaged.CopyDataTo(vertices, currentMesh.vertices, 0, newVertexCount);
                Unmanaged.CopyDataTo(normals, currentMesh.normals, 0, newVertexCount);
                Unmanaged.CopyDataTo(colours, currentMesh.colors32, 0, newVertexCount);
            }
        }
        else
        {
            // The capacity already suffices, so the arrays keep their size and the mesh's vertices
            // fill their start.
            vertices = new NativeArray<Vector3>(currentVertexArrayLength, Allocator.Persistent);
            normals = new NativeArray<Vector3>(currentVertexArrayLength, Allocator.Persistent);
            colours = new NativeArray<Color32>(currentVertexArrayLength, Allocator.Persistent);
            Unmanaged.CopyDataTo(vertices, currentMesh.vertices, 0, newVertexCount);
            Unmanaged.CopyDataTo(normals, currentMesh.normals, 0, newVertexCount);
            Unmanaged.CopyDataTo(colours, currentMesh.colors32, 0, newVertexCount);
        }
        
        BloodDecalsManager.DecalSystemsWithStoredData.Add(this);

    }

    /// <summary>
    /// Extends vertex capacity by 1000 and the index budget by 3000, copying the old contents into
    /// new arrays. It fails and sets atCapacity when the new capacity would pass MaxVertices. With
    /// the defaults, 2000 → 3000 → … → 64000 all succeed, and then 65000 fails. The caller holds
    /// threadLock, so UpdateMesh never sees the arrays mid-swap.
    /// </summary>
    private bool GrowArrays()
    {
        int oldVertexArrayLength = currentVertexArrayLength;
        int newVertexArrayLength = currentVertexArrayLength + 1000;
        if (newVertexArrayLength >  MaxVertices)
        {
            atCapacity = true;
            return false;
        }

        int newTriangleArrayLength = currentTriangleArrayLength + 3000;

        NativeArray<Vector3> oldVertices = vertices;
        NativeArray<Vector3> oldNormals = normals;
        NativeArray<Color32> oldColours = colours;

        vertices = new NativeArray<Vector3>(newVertexArrayLength, Allocator.Persistent);
        normals = new NativeArray<Vector3>(newVertexArrayLength, Allocator.Persistent);
        colours = new NativeArray<Color32>(newVertexArrayLength, Allocator.Persistent);

        NativeArray<Vector3>.Copy(oldVertices, vertices, oldVertexArrayLength);
        NativeArray<Vector3>.Copy(oldNormals, normals, oldVertexArrayLength);
        NativeArray<Color32>.Copy(oldColours, colours, oldVertexArrayLength);

        // The old arrays are disposed only after the copy has read them.
        oldVertices.Dispose();
        oldNormals.Dispose();
        oldColours.Dispose();

        currentVertexArrayLength = newVertexArrayLength;
        currentTriangleArrayLength = newTriangleArrayLength;
        return true;
    }

    /// <summary>
    /// Stores bounds that UpdateMesh reapplies after every upload, and applies them to the mesh
    /// now. currentMesh must already exist, so Setup has to run first.
    /// </summary>
    public void SetBounds( Bounds bounds )
    {
        hasFixedBounds = true;
        fixedBounds = bounds;
        currentMesh.bounds = bounds;
    }

    public void CreateDecal(Transform hitTransform, Vector3 position, Vector3 normal, Vector3 tangent, Vector3 size, Color colour)
    {
        if (atCapacity)
        {
            return;
        }
        // The first decal sets the system up; after ClearMeshData, the arrays are rebuilt before
        // anything is queued.
        if(!setup)
        {
            Setup();
        }
        else if(!hasMeshData)
        {
            LoadMeshData();
        }
		
        string name = null;
        bool success = false;

        CacheManager.MeshData md = null;
        // Transform-to-mesh lookups are cached by instance ID. A transform with neither a
        // MeshFilter mesh nor a MeshCollider mesh is stored as -1, and every later hit on it
        // returns early.
        int instanceID = hitTransform.GetInstanceID();
        int meshInstanceID = -1;
        Mesh m = null;
        if (!BloodDecalsManager.TransformToMeshMap.TryGetValue(instanceID, out meshInstanceID))
        {
            // The rendered mesh takes precedence over the collider mesh.
            MeshFilter mf = hitTransform.GetComponent<MeshFilter>();
            if (mf)
            {
                m = mf.sharedMesh;
            }
            if (!m)
            {
                MeshCollider mc = hitTransform.GetComponent<MeshCollider>();
                if (mc)
                {
                    m = mc.sharedMesh;
                }
            }

            //first time, try to add it
            if (m)
            {
                meshInstanceID = m.GetInstanceID();
            }

            BloodDecalsManager.TransformToMeshMap[instanceID] = meshInstanceID;

        }
        if(meshInstanceID == -1) { return; }

        int cacheIndex = -1;
        // When the mesh ID came from TransformToMeshMap, m is still null here. A mesh missing from
        // MeshToMeshDataMap then skips the else-if branch, and success stays false.
        if(CacheManager.MeshToMeshDataMap.TryGetValue(meshInstanceID, out cacheIndex))
        {
            bool readableCheck;
            CacheManager.MeshToClearedCheckMap.TryGetValue(meshInstanceID, out readableCheck);
            // A missing entry reads as false, so a mesh without a cleared flag goes straight to
            // the cached data at cacheIndex.
            if (!readableCheck)
            {
                md = CacheManager.GetCachedMeshData(cacheIndex, out success);
            }
            else
            {
                // When the stored index equals the mesh's own ID, the mesh is fetched again from
                // the transform and read directly. Any other stored value is passed on as the
                // cache index to reload from.
                if(cacheIndex == meshInstanceID)
                {
                    MeshFilter mf = hitTransform.GetComponent<MeshFilter>();
                    if (mf)
                    {
                        m = mf.sharedMesh;
                    }
                    if (!m)
                    {
                        MeshCollider mc = hitTransform.GetComponent<MeshCollider>();
                        if (mc)
                        {
                            m = mc.sharedMesh;
                        }
                    }
                    if (m)
                    {
                        meshInstanceID = m.GetInstanceID();
                    }
                    md = CacheManager.GetCachedMeshData(m);
                    success = md != null;
                }
                else
                {
                    md = CacheManager.LoadMeshDataToCache(meshInstanceID, cacheIndex, out success);
                }
            }
        }
        else if(m)
        {
            // An unreadable mesh's vertex data cannot be read on the CPU, so its data is loaded
            // from the cache index after the last ResourceDelimiter in its name. For example,
            // "Mesh-_-42" has the delimiter at 4, giving index 7 and loading 42. With no
            // delimiter, LastIndexOf gives -1, index becomes 2, and nothing loads. The suffix must
            // parse as an int.
            if (!m.isReadable)
            {
                name = m.name;
                int index = name.LastIndexOf(ResourceDelimiter) + 3;
                if (index > 2)
                {
                    name = name.Substring(index, name.Length - index);
                    md = CacheManager.LoadMeshDataToCache(meshInstanceID, int.Parse(name), out success);
                }
            }
            else
            {
                md = CacheManager.GetCachedMeshData(m);
                success = md != null;
            }
        }

        // Every path that found no mesh data ends here without a decal.
        if (!success) { return; }

        float currentTime = Time.time;
        md.lastUsed = currentTime;

        bool treatAsDynamic = dynamic;

        Matrix4x4 localToWorldMatrix;
        Matrix4x4 worldToLocalMatrix;
        bool applyScale = false;
        // Static systems clip in the hit object's local space and convert the results to world
        // space. Dynamic ones clip in this object's space and keep the results there through an
        // identity output matrix.
        if (!treatAsDynamic)
        {
            localToWorldMatrix = hitTransform.localToWorldMatrix;
            worldToLocalMatrix = hitTransform.worldToLocalMatrix;
        }
        else
        {
            localToWorldMatrix = Matrix4x4.identity;
            worldToLocalMatrix = this.transform.worldToLocalMatrix;
        }

        Vector3 scale = hitTransform.lossyScale;
        // A lossyScale component more than 0.3 away from 1, for example 1.5, switches to the hit
        // object's inverse matrix, also for dynamic systems, and passes the real scale on.
        // Otherwise the scale is taken as exactly one.
        if (Mathf.Abs(scale.x - 1) > 0.3f || Mathf.Abs(scale.y - 1) > 0.3f || Mathf.Abs(scale.z - 1) > 0.3f)
        {
            worldToLocalMatrix = hitTransform.worldToLocalMatrix;
            applyScale = true;
        }
        else
        {
            scale = new Vector3(1, 1, 1);
        }

        lastTimeUpdate = currentTime;


        // The job carries every input for the second CreateDecal. If the queue refuses it, its
        // references are dropped and it returns to the pool only if it came from there.
        DecalJob pJob = BloodDecalsManager.GetJobFromPool();
        pJob.Prepare(this, md, position, normal, tangent, size, treatAsDynamic, applyScale, scale, localToWorldMatrix, worldToLocalMatrix, colour);

        if (JALVIRIOThreadManager.AddJobToQueue(0, pJob))
        {
            return;
        }
        else
        {
            pJob.ClearReferences();
            if (pJob.fromPool)
            {
                BloodDecalsManager.AddJobToPool(pJob);
            }
            else
            {
                pJob = null;
            }

        }
    }

	/// <summary>
	/// Per-decal scratch state, written under threadLock by the second CreateDecal and read by
	/// SetupPlanes and ClipMesh.
	/// </summary>
	Vector3 m_Center;
	Vector3 m_Normal;
	Vector3 m_Tangent;
	Vector3 m_Binormal;

	Vector3 m_Direction;
	PTTRPlane m_LeftPlane;
	PTTRPlane m_RightPlane;
	PTTRPlane m_TopPlane;
	PTTRPlane m_BottomPlane;
	PTTRPlane m_FrontPlane;
	PTTRPlane m_BackPlane;

	private const float ClearMeshDataAfterTime = 15;

    /// <summary>
    /// Second stage of a decal, which takes the prepared inputs and uses the DecalJob's arrays as
    /// scratch space. The centre and axes are moved into clip space by worldToLocalMatrix; only its
    /// rotation is applied to the directions.
    /// </summary>
    public void CreateDecal(CacheManager.MeshData meshData, Vector3 position, Vector3 normal, Vector3 tangent, Vector3 size, bool treatAsDynamic, bool applyScale, Vector3 scale, Matrix4x4 localToWorldMatrix, Matrix4x4 worldToLocalMatrix, Color32 vertexColour, DecalJob cacheData)
    {
        if (atCapacity)
        {
            return;
        }

        // numUpdates rises before the lock and numUpdatesAtLastChange after it. UpdateMesh uploads
        // only when the two match, so it never uploads halfway through this pass.
        Interlocked.Increment(ref numUpdates);

        lock (threadLock)
        {
            this.m_Center = worldToLocalMatrix.MultiplyPoint(position);
            var inverseRotation = worldToLocalMatrix.rotation;
            this.m_Normal = inverseRotation * normal;
            this.m_Tangent = inverseRotation * tangent;
            this.m_Binormal = Vector3.Cross(this.m_Normal, this.m_Tangent);

            if (applyScale)
            {
                // The axes are multiplied componentwise and not renormalised, so both their
                // direction and length change before SetupPlanes uses them.
                this.m_Normal.x *= scale.x;
                this.m_Normal.y *= scale.y;
                this.m_Normal.z *= scale.z;

                this.m_Tangent.x *= scale.x;
                this.m_Tangent.y *= scale.y;
                this.m_Tangent.z *= scale.z;

                this.m_Binormal.x *= scale.x;
                this.m_Binormal.y *= scale.y;
                this.m_Binormal.z *= scale.z;
            }

            SetupPlanes(size);
            // The length of the scaled size vector is the box's half-diagonal, which serves as the
            // radius in ClipMesh's sphere test. For example, size (0.5, 0.5, 0.5) at unit scale
            // gives about 0.866.
            float maxSize = Vector3.Scale(size, scale).magnitude;

            ClipMesh(meshData, this.m_Center, maxSize, treatAsDynamic, localToWorldMatrix, worldToLocalMatrix, vertexColour, cacheData);

        }
        Interlocked.Increment(ref numUpdatesAtLastChange);
        // hasChanged is set outside the lock, after the counters match again.
        hasChanged = true;
        BloodDecalsManager.AddModifiedDecalSystem(this);
    }

    /// <summary>
    /// A plane of the form dot(normal, p) + distance, where points giving zero or more count as
    /// inside.
    /// </summary>
    public struct PTTRPlane
    {
        public Vector3 normal;
        public float distance;
        public PTTRPlane(Vector3 normal, float distance)
        {
            this.normal = normal;
            this.distance = distance;
        }
        /// <summary>
        /// Returns the distance along rayDirection to the plane. It returns false with enter 0 when
        /// the ray is parallel within Mathf.Epsilon, and false with a negative enter when the plane
        /// lies behind the origin. enter is a true distance only for a unit direction.
        /// </summary>
        public bool Raycast(Vector3 rayOrigin, Vector3 rayDirection, out float enter)
        {
            float normalDotDirection = this.normal.x * rayDirection.x + this.normal.y * rayDirection.y + this.normal.z * rayDirection.z;
            bool result;
            if (Mathf.Abs(normalDotDirection) < Mathf.Epsilon)
            {
                enter = 0f;
                result = false;
            }
            else
            {
                float originDistance = this.normal.x * rayOrigin.x + this.normal.y * rayOrigin.y + this.normal.z * rayOrigin.z + this.distance;
                enter = -(originDistance / normalDotDirection);
                result = (enter >= 0f);
            }
            return result;
        }

        public bool GetSide(Vector3 point)
        {
            float signedDistance = this.normal.x * point.x + this.normal.y * point.y + this.normal.z * point.z + this.distance;
            // Points exactly on the plane count as the kept side.
            return signedDistance >= 0d;
        }
    }


    /// <summary>
    /// Sets up the clipping planes, assuming the transform is the orgin and uses the normal as the forward direction.
    /// </summary>
    /// <param name="size"></param>
    public void SetupPlanes(Vector3 size)
    {
        // Each pair of planes limits a point's projection onto one axis to the centre's projection
        // ± size, so size acts as a half-extent. For example, a centre projecting to 2 on the
        // tangent with size.x 0.5 gives a left plane that keeps projections ≥ 1.5 and a right
        // plane that keeps ≤ 2.5.
        float x = Vector3.Dot(this.m_Center, this.m_Tangent);
        m_LeftPlane.normal = this.m_Tangent;
        this.m_LeftPlane.distance = size.x - x;

        this.m_RightPlane.normal = -this.m_Tangent;
        this.m_RightPlane.distance = size.x + x;

        float y = Vector3.Dot(this.m_Center, this.m_Binormal);
        this.m_BottomPlane.normal = this.m_Binormal;
        this.m_BottomPlane.distance = size.y - y;

        this.m_TopPlane.normal = -this.m_Binormal;
        this.m_TopPlane.distance = size.y + y;

        // The front and back planes bound depth along the normal the same way, covering size.z on
        // both sides of the surface.
        float z = Vector3.Dot(this.m_Center, this.m_Normal);
        this.m_FrontPlane.normal = -this.m_Normal;
        this.m_FrontPlane.distance = size.z + z;

        this.m_BackPlane.normal = this.m_Normal;
        this.m_BackPlane.distance = size.z - z;
    }

    /// <summary>
    /// Clips the mesh data with regards to the clipping planes
    /// </summary>
    private void ClipMesh(CacheManager.MeshData meshData,Vector3 position, float boundsRadius, bool treatAsDynamic, Matrix4x4 localToWorldMatrix, Matrix4x4 worldToLocalMatrix, Color32 vertexColour, DecalJob cacheData)
    {

        // Tests each triangle of the cached mesh, cheapest check first: the bounding sphere, then
        // facing, then a vertex inside every plane, and finally exact clipping and appending.
        var vertices = meshData.vertices;
        var normals = meshData.normals;
        var indices = meshData.triangles;
        // triData holds one Vector4 per triangle; xyz is used as a centre and w as the radius
        // around it.
        var triData = meshData.triData;



        int a2t = indices.Length;

        Quaternion iTWRot = localToWorldMatrix.rotation;
        float x = position.x;
        float y = position.y;
        float z = position.z;
        int j = 0;
        for (int k = 0; k < a2t; k += 3)
        {
            // Keeps room for 9 more vertices, the most a triangle can become after six planes each
            // add at most one. When growth is refused, the rest of the mesh is skipped.
            if (vertexCount + 9 >= currentVertexArrayLength)
            {
                if (!GrowArrays())
                {
                    break;
                }
            }

            Vector4 tData = triData[j];
            float bCentersqrMag = PrideTor.DistanceSqr(tData.x, tData.y, tData.z, x, y, z);
            float centersBoundsRadiusSqr = tData.w + boundsRadius;
            // j advances before any skip, so it stays equal to the triangle number k / 3.
            j++;
            // Squared distances avoid a square root. For example, radius 0.2, boundsRadius 0.5 and
            // a centre distance of 1 give 0.7² = 0.49 < 1, so the triangle is skipped.
            if (centersBoundsRadiusSqr * centersBoundsRadiusSqr < bCentersqrMag)
            {
                continue;
            }

            int a = indices[k];
            int b = indices[k + 1];
            int c = indices[k + 2];

            var a_ = vertices[a];
            var b_ = vertices[b];
            var c_ = vertices[c];

            cacheData.new_vertex[0].x = a_.x;
            cacheData.new_vertex[0].y = a_.y;
            cacheData.new_vertex[0].z = a_.z;

            cacheData.new_vertex[1].x = b_.x;
            cacheData.new_vertex[1].y = b_.y;
            cacheData.new_vertex[1].z = b_.z;

            cacheData.new_vertex[2].x = c_.x;
            cacheData.new_vertex[2].y = c_.y;
            cacheData.new_vertex[2].z = c_.z;

            #region cross product
            // Unnormalised face normal from the cross product of two edges.
            cacheData.vec3CrossCache.x = (b_.y - a_.y) * (c_.z - a_.z) - (b_.z - a_.z) * (c_.y - a_.y);
            cacheData.vec3CrossCache.y = (b_.z - a_.z) * (c_.x - a_.x) - (b_.x - a_.x) * (c_.z - a_.z);
            cacheData.vec3CrossCache.z = (b_.x - a_.x) * (c_.y - a_.y) - (b_.y - a_.y) * (c_.x - a_.x);
            #endregion
            var dotBackfaceCheckResult = m_Normal.x * cacheData.vec3CrossCache.x + m_Normal.y * cacheData.vec3CrossCache.y + m_Normal.z * cacheData.vec3CrossCache.z;

            // Only triangles facing along the decal normal pass. The cross product is not
            // normalised, so the threshold also drops very small triangles.
            if (dotBackfaceCheckResult > 0.01f)
            {
                // A triangle whose three vertices all lie outside one plane cannot touch the box,
                // so the nesting stops before the costlier clip.
                if (m_LeftPlane.GetSide(a_) || m_LeftPlane.GetSide(b_) || m_LeftPlane.GetSide(c_))
                {
                    if (m_RightPlane.GetSide(a_) || m_RightPlane.GetSide(b_) || m_RightPlane.GetSide(c_))
                    {
                        if (m_TopPlane.GetSide(a_) || m_TopPlane.GetSide(b_) || m_TopPlane.GetSide(c_))
                        {
                            if (m_BottomPlane.GetSide(a_) || m_BottomPlane.GetSide(b_) || m_BottomPlane.GetSide(c_))
                            {
                                if (m_FrontPlane.GetSide(a_) || m_FrontPlane.GetSide(b_) || m_FrontPlane.GetSide(c_))
                                {
                                    if (m_BackPlane.GetSide(a_) || m_BackPlane.GetSide(b_) || m_BackPlane.GetSide(c_))
                                    {
                                        var tempNN = normals[a];
                                        cacheData.new_normal[0].x = tempNN.x;
                                        cacheData.new_normal[0].y = tempNN.y;
                                        cacheData.new_normal[0].z = tempNN.z;

                                        tempNN = normals[b];
                                        cacheData.new_normal[1].x = tempNN.x;
                                        cacheData.new_normal[1].y = tempNN.y;
                                        cacheData.new_normal[1].z = tempNN.z;

                                        tempNN = normals[c];
                                        cacheData.new_normal[2].x = tempNN.x;
                                        cacheData.new_normal[2].y = tempNN.y;
                                        cacheData.new_normal[2].z = tempNN.z;

                                        // The same arrays are passed as input and output.
                                        // ClipPolygon's first pass writes to the temp arrays, so
                                        // no pass reads and writes the same array.
                                        int count = ClipPolygon(3, ref cacheData.new_vertex, ref cacheData.new_normal, ref cacheData.new_vertex, ref cacheData.new_normal, cacheData);


                                        if (count != 0)
                                        {
                                            // A failed append means capacity ran out, so the
                                            // remaining triangles are skipped.
                                            if (!AddPolygon(count, cacheData.new_vertex, cacheData.new_normal, treatAsDynamic, localToWorldMatrix, worldToLocalMatrix, vertexColour, iTWRot))
                                            {
                                                break;
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs six plane clips that alternate between the caller's output arrays and the job's temp
    /// arrays. With an even number of passes, the result lands in new_vertex. A count of zero at
    /// any stage stops early and returns 0.
    /// </summary>
    private int ClipPolygon(int vertex_count,
                            ref Vector3[] vertex,
                            ref Vector3[] normal,
                            ref Vector3[] new_vertex,
                            ref Vector3[] new_normal, DecalJob cacheData)
    {

        // Clip a polygon against all 6 planes.
        // We store intermediate results in temp_vertex / temp_normal arrays
        // to avoid unnecessary copying.

        int new_count = 0;




        new_count = ClipPolygonAgainstPlane(m_LeftPlane, vertex_count, ref vertex, ref normal, ref cacheData.temp_vertex, ref cacheData.temp_normal, cacheData);

        if (new_count != 0)
        {
            new_count = ClipPolygonAgainstPlane(m_RightPlane, new_count, ref cacheData.temp_vertex, ref cacheData.temp_normal, ref new_vertex, ref new_normal, cacheData);
            if (new_count != 0)
            {
                new_count = ClipPolygonAgainstPlane(m_BottomPlane, new_count, ref new_vertex,       ref new_normal,    ref cacheData.temp_vertex, ref cacheData.temp_normal, cacheData);
                if (new_count != 0)
                {
                    new_count = ClipPolygonAgainstPlane(m_TopPlane, new_count, ref cacheData.temp_vertex, ref cacheData.temp_normal, ref new_vertex,       ref new_normal, cacheData);
                    if (new_count != 0)
                    {
                        new_count = ClipPolygonAgainstPlane(m_BackPlane, new_count, ref new_vertex,        ref new_normal,    ref cacheData.temp_vertex, ref cacheData.temp_normal, cacheData);
                        if (new_count != 0)
                        {
                            new_count = ClipPolygonAgainstPlane(m_FrontPlane, new_count, ref cacheData.temp_vertex, ref cacheData.temp_normal, ref new_vertex,       ref new_normal, cacheData);
                        }
                    }
                }
            }
        }

        return new_count;
    }

    /// <summary>
    /// Appends a convex polygon as a fan of vertex_count - 2 triangles sharing its first vertex,
    /// then writes its vertices. For example, 5 vertices at startVertex 100 give (100,101,102),
    /// (100,102,103) and (100,103,104). Returns false without writing when either capacity check
    /// fails; each check keeps one slot spare.
    /// </summary>
    private bool AddPolygon( int vertex_count, 
                              Vector3[] vertex,
                              Vector3[] normal,
                              bool treatAsDynamic, Matrix4x4 localToWorldMatrix, Matrix4x4 worldToLocalMatrix, Color32 vertexColour, Quaternion lTWRot)
    {
        int startVertex = vertexCount;
        if (startVertex + vertex_count >= currentVertexArrayLength - 1)
        {
            return false;
        }
        int startIndex = indexCount;
        if (startIndex + (vertex_count - 2) * 3 >= currentTriangleArrayLength - 1)
        {
            return false;
        }

        for (int i = 2; i < vertex_count; i++)
        {
            // The ushort cast holds only while vertex positions stay at or below 65535.
            triangles.Add((ushort)(startVertex));
            triangles.Add((ushort)(startVertex + i - 1));
            triangles.Add((ushort)(startVertex + i));

            startIndex += 3;
        }
        indexCount = startIndex;
        // Each colour unit adds 0.000025 to the push along the normal, so decals of different
        // colours sit at different heights. For example, white (255,255,255) adds 765 × 0.000025 =
        // 0.019125 on top of normalOffset.
        var normalColourScale = normalOffset + vertexColour.r * 0.000025f + vertexColour.g * 0.000025f + vertexColour.b * 0.000025f;
        if (singleColour)
        {
            normalColourScale = normalOffset;
        }

        for (int i = 0; i < vertex_count; i++)
        {
            var n = normal[i];
            // For static systems, the normal is rotated and the point moved into world space. A
            // normal whose y exceeds 0.7 is snapped to straight up.
            if (!treatAsDynamic)
            {
                n = lTWRot * n;
                const float finalNormalY = 0.7f;
                if (n.y > finalNormalY)
                {
                    n.x = 0;
                    n.y = 1f;
                    n.z = 0;
                }
                vertex[i] = localToWorldMatrix.MultiplyPoint3x4(vertex[i]);
            }
            // The vertex is lifted off the surface along its final normal.
            vertices[startVertex + i] = vertex[i] + n * normalColourScale;
            normals[startVertex + i] = n;
            colours[startVertex + i] = vertexColour;
        }
        vertexCount = startVertex + vertex_count;
        return true;
    }

    /// <summary>
    /// Keeps the part of a convex polygon on the plane's inside, walking each edge from the
    /// previous vertex to the current one. An inside vertex is kept, preceded by the crossing point
    /// when the previous vertex was outside. An outside vertex after an inside one adds only the
    /// crossing point. For example, a triangle with one vertex outside becomes a quadrilateral.
    /// </summary>
    private int ClipPolygonAgainstPlane(PTTRPlane plane, int vertex_count,
                                        ref Vector3[] vertex,
                                        ref Vector3[] normal,
                                        ref Vector3[] new_vertex,
                                        ref Vector3[] new_normal, DecalJob cacheData)
    {
        // This algorithm can be described in plain english as following:
        //
        // Enumerate the vertices of the polygon.
        // If a vertex is rejected by the clipping plane, we cut it off.
        // Cutting off a vertex is done by finding the intersection point on the edge,
        // and replacing the vertex with that point.

        int c = 0;
        for (int i = 0; i < vertex_count; ++i)
        {
            bool notClip = !plane.GetSide(vertex[i]);
            // negative marks vertices on the side being cut away.
            cacheData.negative[i] = notClip;
            if (notClip)
            {
                ++c;
            }
        }


        // Then we build the clipped polygon.
        int new_count = 0;

        for (int i = 0; i < vertex_count; ++i)
        {
            // Vertex 0's predecessor wraps around to the last vertex, which closes the polygon.
            int prev_vert = (i > 0) ? (i - 1) : (vertex_count - 1);

            if (cacheData.negative[i])
            {
                // Both crossing branches cast from the inside vertex toward the outside one along
                // a unit direction, so d is the distance along the edge to the plane.
                if (!cacheData.negative[prev_vert])
                {
                    Vector3 v0 = vertex[prev_vert];
                    Vector3 v1 = vertex[i];



                    #region Vector3 Dir = (v1 - v0).normalized;
                    cacheData.vec3DirCache.x = v1.x - v0.x;
                    cacheData.vec3DirCache.y = v1.y - v0.y;
                    cacheData.vec3DirCache.z = v1.z - v0.z;
                    float NormalizeValue = 1f / Mathf.Sqrt(cacheData.vec3DirCache.x * cacheData.vec3DirCache.x + 
                                                            cacheData.vec3DirCache.y * cacheData.vec3DirCache.y + 
                                                            cacheData.vec3DirCache.z * cacheData.vec3DirCache.z);
                    cacheData.vec3DirCache.x *= NormalizeValue;
                    cacheData.vec3DirCache.y *= NormalizeValue;
                    cacheData.vec3DirCache.z *= NormalizeValue;
                    #endregion

                    float d;
                    plane.Raycast(v0, cacheData.vec3DirCache, out d);

                    #region new_vertex[new_count] = v0 + Dir * d;
                    cacheData.vec3LerpCache.x = v0.x + cacheData.vec3DirCache.x * d;
                    cacheData.vec3LerpCache.y = v0.y + cacheData.vec3DirCache.y * d;
                    cacheData.vec3LerpCache.z = v0.z + cacheData.vec3DirCache.z * d;

                    new_vertex[new_count] = cacheData.vec3LerpCache;
                    #endregion

                    Vector3 n0 = normal[prev_vert];
                    Vector3 n1 = normal[i];

                    #region  new_normal[new_count] = Vector3.Lerp(n0, n1, d);
                    float preRevD = 1.0f - d;

                    cacheData.vec3LerpCache.x = preRevD * n0.x + d * n1.x;
                    cacheData.vec3LerpCache.y = preRevD * n0.y + d * n1.y;
                    cacheData.vec3LerpCache.z = preRevD * n0.z + d * n1.z;

                    new_normal[new_count] = cacheData.vec3LerpCache;
                    #endregion

                    ++new_count;
                }
            }
            else
            {
                if (cacheData.negative[prev_vert])
                {
                    Vector3 v0 = vertex[i];
                    Vector3 v1 = vertex[prev_vert];


                    #region Vector3 dir = (v1 - v0).normalized;
                    cacheData.vec3DirCache.x = v1.x - v0.x;
                    cacheData.vec3DirCache.y = v1.y - v0.y;
                    cacheData.vec3DirCache.z = v1.z - v0.z;
                    float NormalizeValue = 1f / Mathf.Sqrt(cacheData.vec3DirCache.x * cacheData.vec3DirCache.x +
                                                            cacheData.vec3DirCache.y * cacheData.vec3DirCache.y +
                                                            cacheData.vec3DirCache.z * cacheData.vec3DirCache.z);
                    cacheData.vec3DirCache.x *= NormalizeValue;
                    cacheData.vec3DirCache.y *= NormalizeValue;
                    cacheData.vec3DirCache.z *= NormalizeValue;
                    #endregion

                    float d;
                    plane.Raycast(v0, cacheData.vec3DirCache, out d);

                    #region new_vertex[new_count] = v0 + dir * d;
                    cacheData.vec3LerpCache.x = v0.x + cacheData.vec3DirCache.x * d;
                    cacheData.vec3LerpCache.y = v0.y + cacheData.vec3DirCache.y * d;
                    cacheData.vec3LerpCache.z = v0.z + cacheData.vec3DirCache.z * d;

                    new_vertex[new_count] = cacheData.vec3LerpCache;
                    #endregion

                    Vector3 n0 = normal[i];
                    Vector3 n1 = normal[prev_vert];

                    #region new_normal[new_count] = Vector3.Lerp(n0, n1, d);
                    float preRevD = 1.0f - d;

                    cacheData.vec3LerpCache.x = preRevD * n0.x + d * n1.x;
                    cacheData.vec3LerpCache.y = preRevD * n0.y + d * n1.y;
                    cacheData.vec3LerpCache.z = preRevD * n0.z + d * n1.z;

                    new_normal[new_count] = cacheData.vec3LerpCache;
                    #endregion

                    ++new_count;
                }
                // The inside vertex follows any crossing point, which keeps the polygon's winding
                // order.
                new_vertex[new_count] = vertex[i];
                new_normal[new_count] = normal[i];
                ++new_count;
            }
        }

        return new_count;
    }
}
