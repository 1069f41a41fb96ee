/*
 * Merges a character's mesh filter parts and its voxel elements into one mesh on meshRoot. That
 * mesh is drawn by a single renderer and posed from per-bone positions and rotations, which are
 * sent through a material property block. Awake gives each part and then each element a bone slot.
 * CreateMesh fills the shared VoxelElement global lists in that same order and records where each
 * element's vertices and indices landed. LateUpdate later rebuilds only queued elements, through
 * DoMeshUpdate or the cheaper colour-and-UV2 path, and uploads bone transforms at a rate set by
 * the LOD table. Instances with the same commonBaseMeshID can share one mesh through static
 * ref-counted dictionaries, and an instance moves to a private copy before its first edit.
 * InitGlobals must run before any mesh is built, because every instance uses the scratch lists and
 * UV2 block it creates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using System.Runtime.InteropServices;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using AdvancedCullingSystem.StaticEvents;
using System.Collections;
using Unity.Jobs;
using UnityEngine.Jobs;
using static UnityEngine.Mesh;
using Unity.Mathematics;

public class VoxelElementMeshCombined : MonoBehaviour
{
    /// <summary>
    /// Skips index validation, bone bounds reset, user notification and bounds recalculation on
    /// each buffer write. Bounds are instead assigned from the bounds field, so culling of the
    /// combined mesh depends on that field.
    /// </summary>
    private const MeshUpdateFlags MINIMAL_UPDATE = MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontResetBoneBounds | MeshUpdateFlags.DontNotifyMeshUsers | MeshUpdateFlags.DontRecalculateBounds;
    /// <summary>
    /// When true, a shared mesh whose reference count falls to zero or below is queued for
    /// RemoveUnusedCommonMeshes. When false, it stays in the cache.
    /// </summary>
    private static bool DestroyHiddenMeshes = true;

    /// <summary>
    /// Declares one interleaved stream (stream 0) in the order position, colour, UV0, UV1.
    /// CombinedSkinnedMeshVertex mirrors this order field for field, so the two must change
    /// together. Each vertex takes 12 + 4 + 8 + 8 = 32 bytes.
    /// </summary>
    private readonly VertexAttributeDescriptor[] VertexLayout = new VertexAttributeDescriptor[]
    {
        new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 3, 0),
        new VertexAttributeDescriptor(VertexAttribute.Color, VertexAttributeFormat.UNorm8, 4, 0),
        new VertexAttributeDescriptor(VertexAttribute.TexCoord0, VertexAttributeFormat.Float32, 2, 0),
        new VertexAttributeDescriptor(VertexAttribute.TexCoord1, VertexAttributeFormat.Float32, 2, 0)
    };

    /// <summary>
    /// A queued request to rebuild one element: its index into elements, and whether only its
    /// effect data (the colours and UV2 that DoMeshUpdateEffectsOnly rewrites) changed. UpdateMesh
    /// fills elementsToUpdate with these, and LateUpdate consumes them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]


    public struct ElementUpdate
    {
        public int index;
        public bool effectsOnly;
        private ElementUpdate(int index, bool effectsOnly)
        {
            this.index = index;
            this.effectsOnly = effectsOnly;
        }
        public void Set(int index, bool effectsOnly)
        {
            this.index = index;
            this.effectsOnly = effectsOnly;
        }
    }

    /// <summary>
    /// Records where one element's data sits in the combined mesh: its first vertex and vertex
    /// count, its first entry and entry count in the triangle list, and its bone slot. cleared
    /// keeps the element out of every later build. recreate marks an element that must build its
    /// own mesh after the current DoMeshUpdate has finished.
    /// </summary>
    public class ElementData
    {
        public int vertexIndex;
        public int vertexLength;
        public int triangleIndex;
        public int triangleLength;
        public bool cleared;
        public bool recreate;
        public byte boneIndex;
    }

    /// <summary>
    /// Each mesh filter part puts exactly this many vertices at the front of the combined mesh, and
    /// DoMeshUpdate moves this many index entries per part. Part meshes have to match these counts
    /// for the ranges to line up.
    /// </summary>
    private const int NumVerticesInNonVoxelElement = 24;
    private const int NumTrianglesInNonVoxelElement = 36;
    /// <summary>
    /// CPU-side image of one vertex in VertexLayout order. It is filled from the global lists and
    /// handed to SetVertexBufferData as raw bytes.
    /// </summary>
    private struct CombinedSkinnedMeshVertex
    {
        public Vector3 pos;
        public byte colourR;
        public byte colourG;
        public byte colourB;
        public byte colourA;
        public Vector2 uv;
        public Vector2 uv2;
    }

    // This is setting the UV2 value used to multiply the conforming vertex amount in the shader
    private static NativeArray<Vector2> NonVoxelUV2Array;
    /// <summary>
    /// Raw pointer into NonVoxelUV2Array, kept so that CreateMesh can copy a part's 24 UV2 values
    /// in one MemCpy. It is set by InitGlobals and nulled by CleanupGlobals.
    /// </summary>
    private unsafe static void* NonVoxelUV2ArrayPtr;

    [Tooltip("First element needs to be the characterBase")]
    public VoxelElement[] elements;
    /// <summary>
    /// Parallel to elements: entry i describes elements[i] and is created in Awake.
    /// </summary>
    private ElementData[] elementData;

    public MeshFilter[] meshFilters;
    /// <summary>
    /// toRemoveMeshFilters marks parts requested by RemoveMeshFilter. The next full rebuild drops
    /// those parts and moves the flag to removedMeshFilters. That flag keeps them out of every
    /// later rebuild and out of the renderer re-enable in TellVoxelElementsToRecreate.
    /// </summary>
    private bool[] toRemoveMeshFilters;
    private bool[] removedMeshFilters;

    private int numElements;
    /// <summary>
    /// Decremented each time DoMeshUpdate clears an element. When it reaches zero, the combined
    /// mesh is destroyed and this component turns off.
    /// </summary>
    private int numActiveElements;
    private int numMeshFilters;
    /// <summary>
    /// One slot per part followed by one per element, so element i uses slot numMeshFilters + i.
    /// Example: 2 parts and 3 elements give 5 bones, and element 1 uses slot 3.
    /// </summary>
    private int numBones;

    public Transform meshRoot;
    private Transform[] bones;
    private bool[] bonesRemoved;
    /// <summary>
    /// Element index for each bone slot. It is -1 for part slots and for elements found destroyed
    /// during the bone upload.
    /// </summary>
    private short[] boneToVoxelElement;
    /// <summary>
    /// bonePos holds the world position in xyz and lossyScale.x - 1 in w. boneRot holds the world
    /// rotation quaternion as xyzw. Both are sent to the material as _BonesPos and _BonesRot.
    /// </summary>
    private Vector4[] bonePos;
    private Vector4[] boneRot;

    public bool processHead = false;
    public VoxelElement head;

    public Bounds bounds;

    public Material material;

    /// <summary>
    /// Has one slot per element. UpdateMesh never stores the same index twice, so the queue cannot
    /// hold more entries than there are elements.
    /// </summary>
    private ElementUpdate[] elementsToUpdate;
    private int numElementsToUpdate;
    /// <summary>
    /// Makes the next visible LateUpdate rebuild the mesh filter parts as well. RemoveMeshFilter
    /// sets it, and LateUpdate sets it when leaving a shared mesh.
    /// </summary>
    private bool forceFullUpdate;
    /// <summary>
    /// Index of the first element vertex and of the first element triangle-list entry, i.e.
    /// everything used by parts. With 3 parts these are 72 and 108. A full rebuild recounts them
    /// without the removed parts.
    /// </summary>
    private int firstVoxelVertex;
    private int firstVoxelTriangle;
    private int totalVertices;
    /// <summary>
    /// hasCreatedMesh means CreateMesh has run for the current mesh. hasMesh means currentMesh is
    /// held, either owned or as a counted shared reference, and must be released or destroyed.
    /// </summary>
    private bool hasCreatedMesh;
    private bool hasCreatedSMR;
    private bool usingCommonBaseMesh;

    private MeshRenderer meshRenderer;
    private MeshFilter meshFilter;
    private Mesh currentMesh;

    private MaterialPropertyBlock materialPropertyBlock;

    private bool hasMesh;

    private readonly static int ShaderParam_RootMatrix = Shader.PropertyToID("_RootMatrix");
    private readonly static int ShaderParam_Bones = Shader.PropertyToID("_Bones");
    private readonly static int ShaderParam_BonesPos = Shader.PropertyToID("_BonesPos");
    private readonly static int ShaderParam_BonesRot = Shader.PropertyToID("_BonesRot");
    private bool hasDestroyed;

    [NonSerialized] public int lodBand = 0;

    public bool destroyIfDisabled;// If set, will destroy when disabled

    /// <summary>
    /// Process-wide cache of shared meshes keyed by commonBaseMeshID, with user counts, the element
    /// ranges recorded by the building instance, and the IDs waiting for RemoveUnusedCommonMeshes.
    /// </summary>
    public static Dictionary<int, Mesh> CommonBaseMeshes = new Dictionary<int, Mesh>();
    public static Dictionary<int, int> CommonBaseMeshesRefCount = new Dictionary<int, int>();
    public static Dictionary<int, ElementData[]> CommonBaseMeshElementData = new Dictionary<int, ElementData[]>();
    public static Dictionary<int, int> CommonBaseMeshVertexTotals = new Dictionary<int, int>();
    public static List<int> CheckCommonMeshesForRemove = new List<int>();
    /// <summary>
    /// -1 means this instance builds and owns its mesh. Any other value means the first build tries
    /// the shared cache under that ID.
    /// </summary>
    public int commonBaseMeshID = -1;
    public bool visible = true;// set to false after creating if not visible yet to avoid the capsule when the entity disables/enables

    private bool requiresUpdateOnVisible;
    /// <summary>
    /// Frame of the last geometry rebuild, starting well in the past so the first check never
    /// blocks.
    /// </summary>
    private int lastUpdateFrame = -100;
    private const int IndexOffset = 0;
    private const int FramesBetweenUpdates = 0;
    /// <summary>
    /// Real time of the last bone upload, compared against the LODAnimationFramerates interval.
    /// </summary>
    private float lastAnimationUpdateTime;
 
    /// <summary>
    /// Destroys every cached shared mesh and empties all registry dictionaries and the removal
    /// queue, whatever the reference counts are.
    /// </summary>
    public static void ClearCurrentBaseMeshes()
    {
        foreach (var mesh in CommonBaseMeshes)
        {
            if (mesh.Value != null)
                GameObject.DestroyImmediate(mesh.Value);
        }

        CommonBaseMeshes.Clear();
        CommonBaseMeshesRefCount.Clear();

        for (int i = 0; i < CommonBaseMeshElementData.Count; i++)
        {
            if (CommonBaseMeshElementData.ContainsKey(i))
                CommonBaseMeshElementData[i] = null;
        }

        CommonBaseMeshElementData.Clear();
        CommonBaseMeshVertexTotals.Clear();
        CheckCommonMeshesForRemove.Clear();
    }

    /// <summary>
    /// Looks up a shared mesh and, when found, counts the caller as one more user. When not found,
    /// mesh is null and no count changes. Each true result should be matched by one
    /// RemoveCommonBaseMeshReference.
    /// </summary>
    public static bool GetCommonBaseMesh(int commonMeshID, out Mesh mesh)
    {
        if (CommonBaseMeshes.TryGetValue(commonMeshID, out mesh))
        {
            // increment ref count
            if (CommonBaseMeshesRefCount.TryGetValue(commonMeshID, out int refCount))
                CommonBaseMeshesRefCount[commonMeshID] = refCount + 1;
            else
                CommonBaseMeshesRefCount[commonMeshID] = 1;

            return true;
        }

        mesh = null;
        return false;
    }

    /// <summary>
    /// Stores or replaces the mesh for an ID and counts the caller as a user, starting the count at
    /// 1 for a new ID.
    /// </summary>
    public static void SetCommonBaseMesh(int commonMeshID, Mesh mesh)
    {
        CommonBaseMeshes[commonMeshID] = mesh;

        if (CommonBaseMeshesRefCount.TryGetValue(commonMeshID, out int refCount))
            CommonBaseMeshesRefCount[commonMeshID] = refCount + 1;
        else
            CommonBaseMeshesRefCount[commonMeshID] = 1;
    }

    /// <summary>
    /// Drops one user. When the count reaches zero or below, the ID is only queued, and the mesh
    /// stays usable until RemoveUnusedCommonMeshes runs. IDs with no count entry are ignored.
    /// </summary>
    public static void RemoveCommonBaseMeshReference(int commonMeshID)
    {
        if (CommonBaseMeshesRefCount.TryGetValue(commonMeshID, out int refCount))
        {
            refCount--;
            CommonBaseMeshesRefCount[commonMeshID] = refCount;

            if (refCount <= 0)
            {
                if (DestroyHiddenMeshes)
                    CheckCommonMeshesForRemove.Add(commonMeshID);
            }
        }
    }

    /// <summary>
    /// Destroys queued meshes whose count is still zero or below when this runs. An ID picked up
    /// again by GetCommonBaseMesh between queueing and this call therefore survives. A duplicate
    /// queue entry finds its dictionary entries already gone and does nothing. The queue is emptied
    /// either way.
    /// </summary>
    public static void RemoveUnusedCommonMeshes()
    {
        int checkCount = CheckCommonMeshesForRemove.Count;

        for (int i = 0; i < checkCount; i++)
        {
            int checkID = CheckCommonMeshesForRemove[i];

            if (CommonBaseMeshesRefCount.TryGetValue(checkID, out int refCount) && refCount <= 0)
            {
                if (CommonBaseMeshes.TryGetValue(checkID, out Mesh mesh))
                {
                    if (mesh != null)
                        GameObject.DestroyImmediate(mesh);
                }

                CommonBaseMeshes.Remove(checkID);
                CommonBaseMeshesRefCount.Remove(checkID);
            }
        }

        CheckCommonMeshesForRemove.Clear();
    }

    private static bool SetupGlobals = false;
    /// <summary>
    /// Allocates the scratch shared by all instances: a persistent 24-entry UV2 block copied into
    /// every part, its cached pointer, and the Copy lists that meshes are read back into. Every
    /// entry of the UV2 block holds the same value.
    /// </summary>
    public static unsafe void InitGlobals()
    {
        Debug.Log("VoxelElementMeshCombined.InitGlobals");
        SetupGlobals = true;
        NonVoxelUV2Array = new NativeArray<Vector2>(NumVerticesInNonVoxelElement, Allocator.Persistent, NativeArrayOptions.ClearMemory);
        for (int v = 0; v < NumVerticesInNonVoxelElement; v++)
        {
            NonVoxelUV2Array[v] = new Vector2(.08f, 0.0001f);
        }
        NonVoxelUV2ArrayPtr = NonVoxelUV2Array.GetUnsafePtr();

        // These are only starting capacities. Mesh.GetVertices and the related calls resize the
        // lists to fit the mesh being read.
        CopyUVList = new List<Vector2>(240000);
        CopyUV2List = new List<Vector2>(240000);
        CopyVertexList = new List<Vector3>(240000);
        CopyNormalList = new List<Vector3>(NumVerticesInNonVoxelElement);
        CopyColourList = new List<Color32>(240000);
        CopyTriangleList = new List<int>(120000 * 3);
    }

    /// <summary>
    /// Frees the native UV2 block and drops the scratch lists. A mesh build after this needs
    /// InitGlobals to have run again.
    /// </summary>
    public static unsafe void CleanupGlobals()
    {
        Debug.Log("VoxelElementMeshCombined.CleanupGlobals");
        if (SetupGlobals)
        {
            NonVoxelUV2ArrayPtr = null;
            NonVoxelUV2Array.Dispose();

            CopyUVList = null;
            CopyUV2List = null;
            CopyVertexList = null;
            CopyNormalList = null;
            CopyColourList = null;
            CopyTriangleList = null;
        }
    }

    /// <summary>
    /// RGB given to every part vertex. CreateMesh replaces the alpha with a per-part value.
    /// </summary>
    private static Color32 NonVoxelColour = new Color32(255, 255, 255, 255);

    /// <summary>
    /// Sets up the bone slots and bookkeeping whose order the rest of the class depends on. Parts
    /// take slots 0 to numMeshFilters-1, then elements follow. Voxel geometry starts right after
    /// the parts' 24 vertices each. Example: 2 parts place the first voxel vertex at 48.
    /// </summary>
    private void Awake()
    {
        // If disabled at Awake, none of the arrays are built. The instance then either removes
        // itself or stays without any state.
        if (!enabled)
        {
            if (destroyIfDisabled)
                Destroy(this);

            return;
        }

        // Without a root there is no renderer host and no matrix to pose bones against, so the
        // component turns itself off.
        if (meshRoot == null)
        {
            enabled = false;
            return;
        }

        numElements = elements.Length;
        numActiveElements = numElements;
        
        elementData = new ElementData[numElements];
        elementsToUpdate = new ElementUpdate[numElements];

        numMeshFilters = meshFilters.Length;

        toRemoveMeshFilters = new bool[numMeshFilters];
        removedMeshFilters = new bool[numMeshFilters];

        numBones = numElements + numMeshFilters;
        bones = new Transform[numBones];
        bonesRemoved = new bool[numBones];
        boneToVoxelElement = new short[numBones];
        bonePos = new Vector4[numBones];
        boneRot = new Vector4[numBones];

        firstVoxelVertex = numMeshFilters * NumVerticesInNonVoxelElement;
        firstVoxelTriangle = numMeshFilters * NumTrianglesInNonVoxelElement;

        // Get bones
        for (int i = 0; i < numMeshFilters; i++)
        {
            int boneIndex = i;
            // A missing part follows meshRoot so its bone slot still has a transform to read.
            if (meshFilters[i] == null)
            {
                bones[boneIndex] = meshRoot;
            }
            else
            {
                var trans = meshFilters[i].transform;
                // The part's own renderer is hidden because its geometry is drawn through the
                // combined mesh instead.
                trans.GetComponent<MeshRenderer>().enabled = false;
                bones[boneIndex] = trans;
            }
            boneToVoxelElement[boneIndex] = -1;
        }

        for (int i = 0; i < numElements; i++)
        {
            elementData[i] = new ElementData();

            int boneIndex = numMeshFilters + i;

            // Stored so that every later CreateMeshes call for this element passes the same bone
            // slot.
            elementData[i].boneIndex = (byte)boneIndex;

            if (elements[i] == null)
            {
                bones[boneIndex] = meshRoot;
            }
            else
            {
                var ve = elements[i];
                // For the character base or managing elements, the linked enemy is flagged as
                // drawn through a combined mesh.
                if (ve.characterBase || ve.manageEnemy)
                {
                    if (ve.enemy != null)
                    {
                        ve.enemy.usesCombinedMesh = true;
                    }
                }

                var boneTransform = elements[i].transform;
                // Folling lines call a recreate of the element if it had made it's own mesh.
                ve.controlledByCombinedMesh = true;
                ve.controllingCombinedMesh = this;
                ve.combinedMeshIndex = i;
                bones[boneIndex] = boneTransform;
                boneToVoxelElement[boneIndex] = (short)i;
            }
            // Pre-fills the queue slot. Only the first numElementsToUpdate entries are ever read.
            elementsToUpdate[i] = new ElementUpdate();
        }
        
        // Gets or adds the renderer and filter on meshRoot. SetRendererVisibility repeats this
        // when Awake has not done it.
        if (!hasCreatedSMR)
        {
            meshRenderer = meshRoot.GetComponent<MeshRenderer>();
            if (!meshRenderer)
            {
                meshRenderer = meshRoot.gameObject.AddComponent<MeshRenderer>();
            }

            meshFilter = meshRoot.GetComponent<MeshFilter>();
            if (!meshFilter)
            {
                meshFilter = meshRoot.gameObject.AddComponent<MeshFilter>();
            }

            // With no material assigned, the manager's untextured voxel material is used.
            // Otherwise, when the global material flag is on, the manager's body material replaces
            // the assigned one.
            if (material == null && EntityManager.Instance)
                material = EntityManager.Instance.voxelNoTexMaterial;
            else if (EntityManager.Instance && SuperhotMaterials.DoSuperhot)
                material = EntityManager.Instance.superhotBody;

            meshRenderer.sharedMaterial = material;
            meshRenderer.enabled = true;
            hasCreatedSMR = true;
        }

        materialPropertyBlock = new MaterialPropertyBlock();
    }

    /// <summary>
    /// A shared mesh is only released by reference count and is never destroyed here, while a
    /// private mesh is destroyed at once. The fade materials are freed, and the elements are handed
    /// back so they draw themselves again.
    /// </summary>
    void OnDestroy()
    {
        hasDestroyed = true;

        if (commonBaseMeshID >= 0 && hasMesh)
        {
            RemoveCommonBaseMeshReference(commonBaseMeshID);
        }
        else
        {
            DestroyImmediate(currentMesh);
        }

        if (teleportDissolveMat != null)
        {
            DestroyImmediate(teleportDissolveMat);
            teleportDissolveMat = null;
        }
        if (dissolveMat != null)
        {
            DestroyImmediate(dissolveMat);
            dissolveMat = null;
        }

        TellVoxelElementsToRecreate();

        materialPropertyBlock = null;
        currentMesh = null;
        hasMesh = false;
    }

    /// <summary>
    /// Destroys only a mesh this instance built and still holds. Afterwards, the next visible
    /// LateUpdate with pending work calls CreateMesh again.
    /// </summary>
    public void DestroyMesh()
    {
        if (hasMesh && hasCreatedMesh)
        {
            DestroyImmediate(currentMesh);
            currentMesh = null;
            hasMesh = false;
            hasCreatedMesh = false;
        }
    }

    /// <summary>
    /// Keeps the field in step with the renderer, so a renderer created later by
    /// SetRendererVisibility gets the same material.
    /// </summary>
    public void SetMaterial(Material material)
    {
        this.material = material;
        if (meshRenderer)
        {
            meshRenderer.sharedMaterial = material;
        }
    }

    public void SetMotionVectors(bool useMotionVectors)
    {
    }

    /// <summary>
    /// Stores the visibility flag that gates rebuilds and bone uploads in LateUpdate. It creates
    /// the renderer and filter on meshRoot first if Awake never did, then shows or hides the
    /// renderer. If no renderer exists even after that, the component removes itself. After
    /// destruction only the flag is stored.
    /// </summary>
    public void SetRendererVisibility(bool visible, bool destroyMesh = false)
    {
        this.visible = visible;
        if (hasDestroyed)
            return;

        if (!hasCreatedSMR)
        {
            meshRenderer = meshRoot.GetComponent<MeshRenderer>();
            if (meshRenderer == null)
            {
                meshRenderer = meshRoot.gameObject.AddComponent<MeshRenderer>();
            }
            meshFilter = meshRoot.GetComponent<MeshFilter>();
            if (meshFilter == null)
            {
                meshFilter = meshRoot.gameObject.AddComponent<MeshFilter>();
            }
            if (material == null && EntityManager.Instance)
                material = EntityManager.Instance.voxelNoTexMaterial;
            else if (EntityManager.Instance && SuperhotMaterials.DoSuperhot)
                material = EntityManager.Instance.superhotBody;

            meshRenderer.sharedMaterial = material;
            hasCreatedSMR = true;
        }

        if (meshRenderer == null)
        {
            Destroy(this);
            return;
        }

        meshRenderer.enabled = visible;
        if (!visible & destroyMesh)
        {
            if (visible && !hasCreatedMesh && DestroyHiddenMeshes)
            {
                if (!visible && hasCreatedMesh)
                {
                    if (commonBaseMeshID >= 0)
                    {
                        if (hasMesh)
                        {
                            RemoveCommonBaseMeshReference(commonBaseMeshID);
                        }
                        currentMesh = null;
                        hasCreatedMesh = false;
                        hasMesh = false;
                    }
                    else
                        DestroyMesh();
                    meshFilter.sharedMesh = null;
                    return;
                }
                if (visible)
                {
                    forceFullUpdate = true;
                }
            }
        }
    }

    /// <summary>
    /// Runs after animation, so bones are read in their final pose for the frame. It first applies
    /// queued geometry changes, then uploads bone transforms no more often than the LOD table
    /// allows. Both steps are skipped while not visible, so queued work waits until the instance
    /// becomes visible.
    /// </summary>
    private void LateUpdate()
    {
        if (hasDestroyed)
            return;

        if (!forceFullUpdate)
        {
            if (hasCreatedMesh && Time.frameCount - lastUpdateFrame < 0)// No updates wanted this frame, ignore.
                return;
        }

        if (visible)
        {
            if (forceFullUpdate || numElementsToUpdate > 0)
            {
                if (!hasCreatedMesh)
                {
                    // The first build happens on the first visible frame with pending work, not in
                    // Awake.
                    CreateMesh();
                }
                else
                {
                    // Before the first edit to a shared mesh, the instance releases its reference
                    // and switches to a full rebuild into a fresh private mesh, so other users
                    // keep the shared one as it was. Clearing the ID makes this happen only once.
                    bool replaceWithNewMesh = false;
                    if (commonBaseMeshID >= 0)
                    {
                        if (hasMesh)
                        {
                            RemoveCommonBaseMeshReference(commonBaseMeshID);
                        }
                        commonBaseMeshID = -1;
                        replaceWithNewMesh = true;
                        forceFullUpdate = true;
                    }
                    
                    if (forceFullUpdate)
                    {
                        DoMeshUpdate(true, replaceWithNewMesh); 
                    }
                    else
                    {
                        // The effects-only path is taken only when every queued entry asks for it.
                        // One full request makes the whole pass a full rebuild.
                        bool allUpdatesAreEffectOnly = true;
                        for (int i = 0;  i < numElementsToUpdate; i++)
                        {
                            if (!elementsToUpdate[i].effectsOnly)
                            {
                                allUpdatesAreEffectOnly = false;
                                break;
                            }
                        }
                        if (allUpdatesAreEffectOnly)
                            DoMeshUpdateEffectsOnly();
                        else
                            DoMeshUpdate();
                    }

                }
                // The queue is consumed even when some entries pointed at elements that were
                // cleared or missing.
                numElementsToUpdate = 0;
                forceFullUpdate = false;
                lastUpdateFrame = Time.frameCount;
            }
        }

        // A rebuild above may have destroyed the mesh because nothing was left, so bones are not
        // uploaded then.
        if (hasDestroyed)
            return;

        float t = Time.realtimeSinceStartup;
        // Example: AnimationFramerateSetting 1 and lodBand 3 give 1/30 s, so bones are uploaded at
        // most about 30 times a second. lodBand has to stay within 0 to 6 and the setting within 0
        // to 2.
        if (visible && (t - lastAnimationUpdateTime > LODAnimationFramerates[AnimationFramerateSetting][lodBand]))
        {
            lastAnimationUpdateTime = t;
            if (meshRoot)
            {
                var toMeshRoot = meshRoot.worldToLocalMatrix;
                for (int i = 0; i < numBones; i++)
                {
                    if (!bonesRemoved[i])
                    {
                        var trans = bones[i];
                        if (trans != null)
                        {
                            var pos = trans.position;
                            bonePos[i].x = pos.x;
                            bonePos[i].y = pos.y;
                            bonePos[i].z = pos.z;
                            // w is read only while it is zero. A unit scale gives 0, so it is read
                            // again on each upload.
                            if (bonePos[i].w == 0f)
                            {
                                bonePos[i].w = trans.lossyScale.x - 1f;
                            }
                            var rot = trans.rotation;
                            boneRot[i].x = rot.x;
                            boneRot[i].y = rot.y;
                            boneRot[i].z = rot.z;
                            boneRot[i].w = rot.w;

                            var ve = boneToVoxelElement[i];
                            // Element bones also keep the spatial partition up to date. An element
                            // found destroyed loses its link and is not looked up again.
                            if (ve >= 0)
                            {
                                var voxelElement = elements[ve];
                                if (voxelElement != null)
                                    SpatialPartitioning.UpdateVoxelElement(voxelElement, pos, rot, -10000f);
                                else
                                    boneToVoxelElement[i] = -1;
                            }
                        }
                        else
                        {
                            bonesRemoved[i] = true;
                        }
                    }
                }
                // Vertices are never moved on the CPU. The pose reaches the renderer only through
                // the root matrix and the two per-bone arrays set here.
                materialPropertyBlock.SetMatrix(ShaderParam_RootMatrix, toMeshRoot);
                materialPropertyBlock.SetVectorArray(ShaderParam_BonesPos, bonePos);
                materialPropertyBlock.SetVectorArray(ShaderParam_BonesRot, boneRot);
                meshRenderer.SetPropertyBlock(materialPropertyBlock);
            }
            else
            {
                // meshRoot is gone: the mesh is destroyed, the elements draw themselves again, and
                // this component stops running.
                if (currentMesh)
                {
                    DestroyImmediate(currentMesh);
                    currentMesh = null;
                    hasMesh = false;
                    hasDestroyed = true;
                    TellVoxelElementsToRecreate();
                }
                this.enabled = false;
            }
        }
    }

    /// <summary>
    /// Undoes the takeover done in Awake. Part renderers come back unless the part was removed or
    /// marked for removal.
    /// </summary>
    private void TellVoxelElementsToRecreate()
    {
        // Re-enable the renderers of mesh filters that were not removed
        for (int i = 0; i < numMeshFilters; i++)
        {
            if (!removedMeshFilters[i] && !toRemoveMeshFilters[i])
            {
                var mf = meshFilters[i];
                if (mf)
                {
                    var r = mf.GetComponent<MeshRenderer>();
                    if (r)
                        r.enabled = true;
                }
            }
        }

        // Elements that already built their own mesh are left alone. Every other live element is
        // released, marked dirty and recreated, and a late recreation pass is requested if any
        // were.
        var hasARetired = false;
        for (int i = 0; i < numElements; i++)
        {
            var element = elements[i];
            if (element && !element.hasCreatedOwnMesh)
            {
                hasARetired = true;
                element.controlledByCombinedMesh = false;
                element.modified = true;
                element.blocksChangedThisFrame = true;
                element.Recreate = true;
                if (!element.hidingRenderer && element.thisMeshRenderer)
                {
                    element.thisMeshRenderer.enabled = true;
                }
                VoxelElement.RecreateVoxelElement(element); 
            }
        }

        if (hasARetired)
        {
            VoxelManagerLate.doLateRecreation = true;
        }
    }

    /// <summary>
    /// Queues an element for the next LateUpdate. A second request for an index already queued is
    /// merged by AND. Example: true followed by false gives false, so a full rebuild request is
    /// never lost. elementIndex has to be within 0 to numElements-1.
    /// </summary>
    public void UpdateMesh(int elementIndex, bool effectsOnly)
    {
        for (int i = 0; i < numElementsToUpdate; i++)
        {
            if (elementsToUpdate[i].index == elementIndex)// state changes may get called twice for some reason
            {
                elementsToUpdate[i].effectsOnly = elementsToUpdate[i].effectsOnly && effectsOnly;
                return;
            }
        }

        elementsToUpdate[numElementsToUpdate].Set(elementIndex, effectsOnly);
        numElementsToUpdate++;
    }

    /// <summary>
    /// Acts only before the first CreateMesh. The element is left out of the initial build, and the
    /// instance stops asking for a shared mesh because its element set no longer matches.
    /// </summary>
    public void VoxelElementRemoved(int elementIndex)
    {
        // At this point the element is removed
        if (!hasCreatedMesh)
        {
            commonBaseMeshID = -1;
            elementData[elementIndex].cleared = true;
        }
    }
    /// <summary>
    /// Only marks the part. The next LateUpdate runs a full rebuild that drops its 24 vertices and
    /// 36 index entries and shifts everything after them. Filters not in the list are ignored.
    /// </summary>
    public void RemoveMeshFilter(MeshFilter mf)
    {
        for (int i = 0; i < numMeshFilters; i++)
        {
            if (meshFilters[i] == mf)
            {
                toRemoveMeshFilters[i] = true;
                forceFullUpdate = true;
                return;
            }
        }
    }

    /// <summary>
    /// Builds the first combined mesh in one of three ways. If the shared ID is already cached, it
    /// takes that mesh and copies the element ranges recorded by the building instance. If the ID
    /// is not yet cached, it builds a new mesh, registers it and stores a copy of its ranges. With
    /// no ID, it builds a private mesh. Geometry is written to the VoxelElement global lists, which
    /// all instances share, with parts first and elements after.
    /// </summary>
    [ContextMenu("Create Mesh")]
    private unsafe void CreateMesh()
    {
        bool getCommonBaseMesh = false;
        bool reUsingGetCommonBaseMesh = false;
        if (commonBaseMeshID >= 0)
        {
            if (!GetCommonBaseMesh(commonBaseMeshID, out currentMesh))
            {
                getCommonBaseMesh = true;
            }
            else
            {
                hasCreatedMesh = true;
                hasMesh = true;

                meshFilter.sharedMesh = currentMesh;

                reUsingGetCommonBaseMesh = true;
            }
        }

        if (!reUsingGetCommonBaseMesh)
        {
            if (currentMesh == null)
            {
                currentMesh = new Mesh();
                currentMesh.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
                if (getCommonBaseMesh)
                    SetCommonBaseMesh(commonBaseMeshID, currentMesh);
            }
            else
            {
                currentMesh.Clear();
            }

            hasCreatedMesh = true;
            hasMesh = true;
        }

        // Every build starts the shared global lists from empty, whatever a previous instance left
        // there.
        VoxelElement.GlobalVertexListLength = 0;
        VoxelElement.GlobalUVListLength = 0;
        VoxelElement.GlobalTriangleListLength = 0;
        VoxelElement.GlobalUV2ListLength = 0;
        VoxelElement.GlobalColourListLength = 0;

        int vertexCount = 0;

        if (!reUsingGetCommonBaseMesh)
        {
            // All part vertices share one RGB. Each part's alpha is 128 plus its index, so part 2
            // gets 130, which is its bone slot offset by 128.
            var boneCol = new Color32(NonVoxelColour.r, NonVoxelColour.g, NonVoxelColour.b, 0);
            for (int i = 0; i < numMeshFilters; i++)
            {
                int copyIndex = i;
                var meshFilter = meshFilters[i];
                if (meshFilter)
                {
                    var msh = meshFilter.sharedMesh;

                    // Only the first 24 vertices of each part mesh are taken, while every index
                    // entry of its first submesh is copied.
                    int vertexNum = NumVerticesInNonVoxelElement;
                    msh.GetVertices(CopyVertexList);
                    msh.GetNormals(CopyNormalList);
                    msh.GetUVs(0, CopyUVList);

                    boneCol.a = (byte)(copyIndex + 128);
                    for (int j = 0; j < NumVerticesInNonVoxelElement; j++)
                    {
                        VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = CopyVertexList[j];
                        VoxelElement.GlobalVertexListLength++;

                        VoxelElement.GlobalColourList[VoxelElement.GlobalColourListLength] = boneCol;
                        VoxelElement.GlobalColourListLength++;

                        // this is a cheeky way to pass information about a voxelfaces direction once
                        VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = CopyUVList[j];
                        // VertexLayout has no normal attribute, so the face direction index from
                        // BlockMath is added onto u instead.
                        VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength].x += BlockMath.IndexOfNormalDirection(CopyNormalList[j]);

                        VoxelElement.GlobalUVListLength++;
                    }

                    // Copies the 24 preset UV2 values in one block, 24 × 8 = 192 bytes.
                    UnsafeUtility.MemCpy(VoxelElement.GlobalUV2List + VoxelElement.GlobalUV2ListLength, NonVoxelUV2ArrayPtr, NumVerticesInNonVoxelElement * sizeof(Vector2));
                    VoxelElement.GlobalUV2ListLength += NumVerticesInNonVoxelElement;


                    msh.GetIndices(CopyTriangleList, 0);
                    {
                        int copyTriangleNum = CopyTriangleList.Count;
                        for (int j = 0; j < copyTriangleNum; j++)
                        {
                            // Part indices are local to the part mesh, so they are shifted by the
                            // vertices already written. The second part's index 0 becomes 24.
                            VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength] = CopyTriangleList[j] + vertexCount;
                            VoxelElement.GlobalTriangleListLength++;
                        }
                    }
                    vertexCount += vertexNum;
                }
            }

            for (int i = 0; i < numElements; i++)
            {
                VoxelElement element = elements[i];
                ElementData data = elementData[i];

                if (!data.cleared)
                {
                    // Elements that were never initialised are initialised here. Those not sitting
                    // on meshRoot have their own renderer hidden.
                    if (!element.hasRunInit)
                    {
                        element.Init();
                        if (element.transform != this.meshRoot)
                        {
                            element.GetComponent<MeshRenderer>().enabled = false;
                        }
                    }
                    int firstTriangle = VoxelElement.GlobalTriangleListLength;
                    // CreateMeshes appends the element's data to the global lists, using
                    // vertexCount as its first vertex and data.boneIndex as its bone, and returns
                    // how many vertices it added. The number of index entries is measured from how
                    // far the triangle list grew.
                    int numVertices = element.CreateMeshes(false, false, false, vertexCount, data.boneIndex);
                    int lastTriangle = VoxelElement.GlobalTriangleListLength;
                    data.vertexIndex = vertexCount;
                    data.vertexLength = numVertices;
                    int numTriangles = lastTriangle - firstTriangle;
                    data.triangleIndex = firstTriangle;
                    data.triangleLength = numTriangles;

                    vertexCount += numVertices;
                }
            }

            // Copies only the ranges into new objects, so this instance's later edits and its
            // cleared and recreate flags never reach other instances.
            if (getCommonBaseMesh)
            {
                int numElementData = elementData.Length;
                var commonElementData = new ElementData[numElementData];
                for (int i = 0; i < numElementData; i++)
                {
                    commonElementData[i] = new ElementData()
                    {
                        vertexIndex = elementData[i].vertexIndex,
                        vertexLength = elementData[i].vertexLength,
                        triangleIndex = elementData[i].triangleIndex,
                        triangleLength = elementData[i].triangleLength
                    };
                }
                CommonBaseMeshElementData[commonBaseMeshID] = commonElementData;
            }

            if (!reUsingGetCommonBaseMesh)
            {
                totalVertices = VoxelElement.GlobalVertexListLength;
                IndexFormat indexFormat = totalVertices >= 64535 ? IndexFormat.UInt32 : IndexFormat.UInt16;

                if (currentMesh.indexFormat != indexFormat)
                {
                    currentMesh.indexFormat = indexFormat;
                }

                currentMesh.SetVertexBufferParams(totalVertices, VertexLayout);

                // Interleaves the separate global lists into one temporary buffer laid out as
                // VertexLayout, for a single vertex upload.
                var vertexData = new NativeArray<CombinedSkinnedMeshVertex>(totalVertices, Allocator.Temp, NativeArrayOptions.UninitializedMemory);
                CombinedSkinnedMeshVertex* data = (CombinedSkinnedMeshVertex*)vertexData.GetUnsafePtr();

                for (int v = 0; v < totalVertices; v++)
                {
                    var col = VoxelElement.GlobalColourList[v];
                    data[v].pos = VoxelElement.GlobalVertexList[v];
                    data[v].uv = VoxelElement.GlobalUVList[v];
                    data[v].uv2 = VoxelElement.GlobalUV2List[v];
                    data[v].colourR = col.r;
                    data[v].colourG = col.g;
                    data[v].colourB = col.b;
                    data[v].colourA = col.a;
                }

                currentMesh.SetVertexBufferData(vertexData, 0, 0, totalVertices, 0, MINIMAL_UPDATE);

                int numIndices = VoxelElement.GlobalTriangleListLength;

                // The index buffer is declared as 32-bit to match the int values of
                // NAGlobalTriangleList it is filled from.
                currentMesh.SetIndexBufferParams(numIndices, IndexFormat.UInt32);
                currentMesh.SetIndexBufferData(VoxelElement.NAGlobalTriangleList, 0, 0, numIndices, MINIMAL_UPDATE);

                currentMesh.subMeshCount = 1;
                currentMesh.SetSubMesh(0, new SubMeshDescriptor()
                {
                    topology = MeshTopology.Triangles,
                    vertexCount = vertexData.Length,
                    indexCount = numIndices,
                    bounds = bounds,

                }, MINIMAL_UPDATE);

                currentMesh.bounds = bounds;
                // Passing false keeps a CPU-readable copy. DoMeshUpdate and
                // DoMeshUpdateEffectsOnly depend on that copy to read the mesh back.
                currentMesh.UploadMeshData(false);

                data = null;
                vertexData.Dispose();

                meshFilter.sharedMesh = currentMesh;
            }
        }
        else
        {
            // Reuse path: elements are still initialised and hidden, but no geometry is generated,
            // since the cached mesh already holds it.
            var commonElementData = CommonBaseMeshElementData[commonBaseMeshID];
            for (int i = 0; i < numElements; i++)
            {
                VoxelElement element = elements[i];
                ElementData data = elementData[i];

                if (!element.hasRunInit)
                {
                    element.Init();
                    if (element.transform != this.meshRoot)
                    {
                        element.GetComponent<MeshRenderer>().enabled = false;
                    }
                }

                data.vertexIndex = commonElementData[i].vertexIndex;
                data.vertexLength = commonElementData[i].vertexLength;
                data.triangleIndex = commonElementData[i].triangleIndex;
                data.triangleLength = commonElementData[i].triangleLength;
            }
        }
    }

    /// <summary>
    /// Rebuilds the mesh by reading the current mesh back into the Copy lists and writing a new
    /// sequence into the global lists, with parts first and then elements in order. Unchanged data
    /// is copied from its old place, queued elements are regenerated, and dropped ones are skipped.
    /// vertexOffset and triangleOffset carry the running difference between old and new positions,
    /// so every later range and every copied index shifts by it. updateMeshFilters also rebuilds
    /// the parts; replaceWithNewMesh regenerates every element into a new Mesh.
    /// </summary>
    private unsafe void DoMeshUpdate(bool updateMeshFilters = false, bool replaceWithNewMesh = false)
    {
        if (!hasMesh)
        {
            return;
        }

        // Vertices are copied before doing anything, and put back after
        // This can be slow when the mesh is heavy and there's been a lot of changes
        // All meshes should use the minimal mesh update using the MINIMAL_UPDATE flag
        currentMesh.GetVertices(CopyVertexList);
        currentMesh.GetUVs(0, CopyUVList);
        currentMesh.GetUVs(1, CopyUV2List);
        currentMesh.GetColors(CopyColourList);
        currentMesh.GetTriangles(CopyTriangleList, 0);


        // The read-back above came from the previous, possibly shared, mesh. A fresh mesh is
        // created only after that, so the shared one is never written.
        if (replaceWithNewMesh)
        {
            currentMesh = new Mesh();
            currentMesh.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
        }

        // Take the voxel elements in that order and re-fill the mesh
        VoxelElement.GlobalVertexListLength = 0;
        VoxelElement.GlobalUVListLength = 0;
        VoxelElement.GlobalTriangleListLength = 0;
        VoxelElement.GlobalUV2ListLength = 0;
        VoxelElement.GlobalColourListLength = 0;

        int vertexOffset = 0, triangleOffset = 0;
        // Parts are copied unchanged here, so both offsets stay 0 for the elements that follow.
        if (!updateMeshFilters)
        {
            for (int i = 0; i < firstVoxelVertex; i++)
            {
                VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = CopyVertexList[i];
                VoxelElement.GlobalVertexListLength++;

                VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = CopyUVList[i];
                VoxelElement.GlobalUVListLength++;

                VoxelElement.GlobalUV2List[VoxelElement.GlobalUV2ListLength] = CopyUV2List[i];
                VoxelElement.GlobalUV2ListLength++;

                VoxelElement.GlobalColourList[VoxelElement.GlobalColourListLength] = CopyColourList[i];
                VoxelElement.GlobalColourListLength++;
            }

            // Get BONES triangles
            for (int i = 0; i < firstVoxelTriangle; i++)
            {
                VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength] = CopyTriangleList[i];
                VoxelElement.GlobalTriangleListLength++;
            }

        }
        else
        {
            // Full update of bones, need to recalculate IDs
            firstVoxelVertex = 0;
            firstVoxelTriangle = 0;
            // Example with two parts where part 0 is marked: the offsets become -24 and -36. Part
            // 1 then reads old vertices 24 to 47, writes them at 0 to 23, and has its indices
            // lowered by 24.
            for (int i = 0; i < numMeshFilters; i++)
            {
                if (removedMeshFilters[i])
                {
                    continue;
                }
                else if (!toRemoveMeshFilters[i] && meshFilters[i] != null)
                {
                    // Get bones vertices
                    for (int j = 0; j < NumVerticesInNonVoxelElement; j++)
                    {
                        // The read position is the new write position minus the (negative) offset,
                        // which is where this vertex sat in the old mesh.
                        VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = CopyVertexList[firstVoxelVertex + j - vertexOffset];
                        VoxelElement.GlobalVertexListLength++;

                        VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = CopyUVList[firstVoxelVertex + j - vertexOffset];
                        VoxelElement.GlobalUVListLength++;

                        VoxelElement.GlobalUV2List[VoxelElement.GlobalUV2ListLength] = CopyUV2List[firstVoxelVertex + j - vertexOffset];
                        VoxelElement.GlobalUV2ListLength++;

                        VoxelElement.GlobalColourList[VoxelElement.GlobalColourListLength] = CopyColourList[firstVoxelVertex + j - vertexOffset];
                        VoxelElement.GlobalColourListLength++;
                    }

                    firstVoxelVertex += NumVerticesInNonVoxelElement;

                    // Get BONES triangles
                    for (int j = 0; j < NumTrianglesInNonVoxelElement; j++)
                    {
                        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength] = CopyTriangleList[firstVoxelTriangle + j - triangleOffset] + vertexOffset;
                        VoxelElement.GlobalTriangleListLength++;
                    }
                    firstVoxelTriangle += NumTrianglesInNonVoxelElement;
                }
                else
                {
                    // Remove it from the list
                    vertexOffset -= NumVerticesInNonVoxelElement;
                    triangleOffset -= NumTrianglesInNonVoxelElement;
                    removedMeshFilters[i] = true;
                    toRemoveMeshFilters[i] = false;
                }
            }
        }
        
        bool needsRecreateUpdate = false;
        // Elements are written starting just after the parts that were kept.
        int vertexNum = firstVoxelVertex;
        int numPrevUpdated = 0;
        for (int i = 0; i < numElements; i++)
        {
            VoxelElement ve = elements[i];
            bool veIsNull = ve == null;
            bool doRefresh = false;
            bool effectsOnly = false;
            // A new private mesh has to regenerate every element, since nothing is copied from the
            // shared one.
            if (replaceWithNewMesh)
            {
                doRefresh = true;
                effectsOnly = false;
            }
            else if (!veIsNull)
            {
                for (int j = 0; j < numElementsToUpdate; j++)
                {
                    if (elementsToUpdate[j].index == i)
                    {
                        effectsOnly = elementsToUpdate[j].effectsOnly;
                        doRefresh = true;
                        break;
                    }
                }
            }
            else
            {
                // A destroyed element counts as refreshed, so the branch below drops its range.
                doRefresh = true;
            }

            ElementData data = elementData[i];
            
            if (!data.cleared)
            {
                if (doRefresh)
                {
                    if (!effectsOnly)
                    {
                        if (!veIsNull && !ve.clearedFromCombinedMesh)
                        {
                            int newTriangleIndex = VoxelElement.GlobalTriangleListLength;
                            int numNewVertices = ve.CreateMeshes(effectsOnly, false, false, vertexNum, data.boneIndex);
                            // A negative count from CreateMeshes means the element no longer
                            // belongs in the combined mesh, so its old range is dropped.
                            if (numNewVertices >= 0)
                            {
                                int triangleListEnd = VoxelElement.GlobalTriangleListLength;
                                // The offset grows by the change in size. Example: an element that
                                // went from 100 to 130 vertices moves every later element 30
                                // vertices on.
                                vertexOffset += numNewVertices - data.vertexLength;
                                data.vertexIndex = vertexNum;
                                data.vertexLength = numNewVertices;

                                int numNewTriangles = triangleListEnd - newTriangleIndex;
                                triangleOffset += numNewTriangles - data.triangleLength;
                                data.triangleIndex = newTriangleIndex;
                                data.triangleLength = numNewTriangles;

                                vertexNum += numNewVertices;
                            }
                            else
                            {
                                ve.controlledByCombinedMesh = false;
                                vertexOffset -= data.vertexLength;
                                triangleOffset -= data.triangleLength;
                                data.cleared = true;
                                numActiveElements--;
                            }
                        }
                        else
                        {
                            // A missing or cleared-from-combined element gives up its range. If it
                            // still has active blocks, it is scheduled to build its own mesh once
                            // this pass has finished.
                            if (!veIsNull)
                            {
                                ve.controlledByCombinedMesh = false;
                                if (ve.numActiveBlocks > 0 && !ve.hasCreatedOwnMesh && ve.isActiveAndEnabled)
                                {
                                    data.recreate = true;
                                    needsRecreateUpdate = true;
                                }
                            }

                            vertexOffset -= data.vertexLength;
                            triangleOffset -= data.triangleLength;
                            data.cleared = true;
                            numActiveElements--;
                        }
                        numPrevUpdated++;
                    }
                    else
                    {
                        // Effects only
                        int vertexOldIndex, vertexOldLength;
                        // Only positions and UVs are copied below. This element's colour and UV2
                        // entries for the range come from this CreateMeshes call.
                        ve.CreateMeshes(true, false, false, vertexNum, data.boneIndex);

                        vertexOldIndex = data.vertexIndex;
                        vertexOldLength = data.vertexLength;
                        // The range moves by the offset built up so far, and the copied indices
                        // shift by the same amount.
                        data.vertexIndex += vertexOffset;
                        for (int j = 0; j < vertexOldLength; j++)
                        {
                            VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = CopyVertexList[vertexOldIndex + j];
                            VoxelElement.GlobalVertexListLength++;

                            VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = CopyUVList[vertexOldIndex + j];
                            VoxelElement.GlobalUVListLength++;
                        }

                        vertexOldIndex = data.triangleIndex;
                        int triangleOldLength = data.triangleLength;
                        data.triangleIndex += triangleOffset;
                        for (int j = 0; j < triangleOldLength; j++)
                        {
                            VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength] = CopyTriangleList[vertexOldIndex + j] + vertexOffset;
                            VoxelElement.GlobalTriangleListLength++;
                        }
                        vertexNum += vertexOldLength;
                        numPrevUpdated++;
                    }
                }
                else
                {
                    // Normal
                    int vertexOldIndex = data.vertexIndex;
                    int vertexOldLength = data.vertexLength;

                    // Untouched elements copy all four attributes and their indices from the old
                    // place. Example: an element at old vertex 200, after an earlier one that grew
                    // by 30, now starts at 230, and its index 205 becomes 235.
                    data.vertexIndex += vertexOffset;
                    for (int j = 0; j < vertexOldLength; j++)
                    {
                        VoxelElement.GlobalVertexList[VoxelElement.GlobalVertexListLength] = CopyVertexList[vertexOldIndex + j];
                        VoxelElement.GlobalVertexListLength++;

                        VoxelElement.GlobalUVList[VoxelElement.GlobalUVListLength] = CopyUVList[vertexOldIndex + j];
                        VoxelElement.GlobalUVListLength++;

                        VoxelElement.GlobalUV2List[VoxelElement.GlobalUV2ListLength] = CopyUV2List[vertexOldIndex + j];
                        VoxelElement.GlobalUV2ListLength++;

                        VoxelElement.GlobalColourList[VoxelElement.GlobalColourListLength] = CopyColourList[vertexOldIndex + j];
                        VoxelElement.GlobalColourListLength++;
                    }

                    vertexOldIndex = data.triangleIndex;
                    int triangleOldLength = data.triangleLength;
                    data.triangleIndex += triangleOffset;
                    for (int j = 0; j < triangleOldLength; j++)
                    {
                        VoxelElement.GlobalTriangleList[VoxelElement.GlobalTriangleListLength] = CopyTriangleList[vertexOldIndex + j] + vertexOffset;
                        VoxelElement.GlobalTriangleListLength++;
                    }
                    vertexNum += vertexOldLength;
                }
            }
        }

        // Nothing is left to draw: the mesh is destroyed, the elements are handed back, and the
        // component turns itself off.
        if (numActiveElements == 0 || VoxelElement.GlobalTriangleListLength == 0)
        {
            if (currentMesh)
            {
                DestroyImmediate(currentMesh);
                currentMesh = null;
                hasMesh = false;
                hasDestroyed = true;
                TellVoxelElementsToRecreate();
            }
            if (meshRenderer != null)
                meshRenderer.SetPropertyBlock(null);
            this.enabled = false;
        }
        else
        {
            // Clearing first lets the vertex count and index format change freely before the
            // buffers are written again.
            currentMesh.Clear();

            totalVertices = VoxelElement.GlobalVertexListLength;

            currentMesh.indexFormat = totalVertices >= 64535 ? IndexFormat.UInt32 : IndexFormat.UInt16;

            currentMesh.SetVertexBufferParams(totalVertices, VertexLayout);

            var vertexData = new NativeArray<CombinedSkinnedMeshVertex>(totalVertices, Allocator.Temp, NativeArrayOptions.UninitializedMemory);

            CombinedSkinnedMeshVertex* data = (CombinedSkinnedMeshVertex*)vertexData.GetUnsafePtr();
            for (int v = 0; v < totalVertices; v++)
            {
                var col = VoxelElement.GlobalColourList[v];
                data[v].pos = VoxelElement.GlobalVertexList[v];
                data[v].uv = VoxelElement.GlobalUVList[v];
                data[v].uv2 = VoxelElement.GlobalUV2List[v];
                data[v].colourR = col.r;
                data[v].colourG = col.g;
                data[v].colourB = col.b;
                data[v].colourA = col.a;
            }

            currentMesh.SetVertexBufferData(vertexData, 0, 0, totalVertices, 0, MINIMAL_UPDATE);

            int numIndices = VoxelElement.GlobalTriangleListLength;

            currentMesh.SetIndexBufferParams(numIndices, IndexFormat.UInt32);
            currentMesh.SetIndexBufferData(VoxelElement.NAGlobalTriangleList, 0, 0, numIndices, MINIMAL_UPDATE);

            currentMesh.subMeshCount = 1;
            currentMesh.SetSubMesh(0, new SubMeshDescriptor()
            {
                topology = MeshTopology.Triangles,
                vertexCount = vertexData.Length,
                indexCount = numIndices,
                bounds = bounds,

            }, MINIMAL_UPDATE);

            currentMesh.UploadMeshData(false);

            data = null;
            vertexData.Dispose();

            // Clearing the mesh dropped its bounds, so they are set again. A replaced mesh is
            // also new to the filter.
            currentMesh.bounds = bounds;
            if (replaceWithNewMesh)
            {
                meshFilter.sharedMesh = currentMesh;
            }
        }

        // Elements dropped in this pass that still have blocks build their own mesh only now,
        // after the combined mesh has been rewritten. They pass base vertex 0 and a different
        // second flag to CreateMeshes.
        if (needsRecreateUpdate)
        {
            for (int i = 0; i < numElements; i++)
            {
                if (elementData[i].recreate)
                {
                    var v = elements[i];
                    if (v)
                    {
                        v.CreateMeshes(false, true, false, 0 , elementData[i].boneIndex);
                    }

                    elementData[i].recreate = false;
                }
            }
        }
    }

    /// <summary>
    /// Cheaper path, used when every queued change is effects-only. Positions, UVs and indices stay
    /// as uploaded, and only UV2 and colours are read back, patched and sent again. Each queued
    /// element calls CreateMeshes with the third flag set and its current first vertex. Vertex
    /// counts do not change, so vertexNum advances by each stored length.
    /// </summary>
    private unsafe void DoMeshUpdateEffectsOnly()
    {
        currentMesh.GetUVs(1, CopyUV2List);
        currentMesh.GetColors(CopyColourList);

        // Take the voxel elements in that order and re-fill the mesh
        // Only need to re-do the UV2 and Colours
        VoxelElement.GlobalUV2ListLength = 0;
        VoxelElement.GlobalColourListLength = 0;

        int numVertices = CopyUV2List.Count;
        for (int i = 0; i < numVertices; i++)
        {
            VoxelElement.GlobalUV2List[VoxelElement.GlobalUV2ListLength] = CopyUV2List[i];
            VoxelElement.GlobalUV2ListLength++;

            VoxelElement.GlobalColourList[VoxelElement.GlobalColourListLength] = CopyColourList[i];
            VoxelElement.GlobalColourListLength++;
        }

        int vertexNum = firstVoxelVertex;
        int numNewVertices;
        int numUpdated = 0;
        for (int i = 0; i < numElements; i++)
        {
            bool doRefresh = false;
            // Once every queued element has been found, the search is skipped for the remaining
            // elements.
            if (numUpdated < numElementsToUpdate)
            {
                for (int j = 0; j < numElementsToUpdate; j++)
                {
                    if (elementsToUpdate[j].index == i)
                    {
                        doRefresh = true;
                        break;
                    }
                }
            }

            VoxelElement ve = elements[i];
            ElementData data = elementData[i];
            if (!data.cleared)
            {
                if (doRefresh)
                {
                    ve.CreateMeshes(true, false, true, vertexNum, data.boneIndex);
                    vertexNum += data.vertexLength;
                    numUpdated++;
                }
                else
                {
                    numNewVertices = data.vertexLength;
                    vertexNum += numNewVertices;
                }
            }
        }

        // PartialArray limits the upload to the filled part of the native global lists, which is
        // exactly one entry per vertex.
        var nativeColours = VoxelElement.PartialArray(VoxelElement.NAGlobalColourList, 0, VoxelElement.GlobalColourListLength);
        var nativeUV2s = VoxelElement.PartialArray(VoxelElement.NAGlobalUV2List, 0, VoxelElement.GlobalUV2ListLength);
        currentMesh.SetColors(nativeColours);
        currentMesh.SetUVs(1, nativeUV2s);
    }

    /// <summary>
    /// Editor helper that fills elements from the children, putting the first character base in
    /// slot 0 as the tooltip requires. The array is sized to all elements found. If none is a
    /// character base, the others start at slot 0 and the last slot stays null.
    /// </summary>
    [ContextMenu("Add Voxel Elements")]
    private void AddVoxelElements()
    {
        VoxelElement[] allVoxelElements = GetComponentsInChildren<VoxelElement>();
        elements = new VoxelElement[allVoxelElements.Length];
        int numVoxelElements = 0;
        for (int i = 0; i < allVoxelElements.Length; i++)
        {
            if (allVoxelElements[i].characterBase)
            {
                elements[0] = allVoxelElements[i];
                numVoxelElements++;
                break;
            }
        }
        for (int i = 0; i < allVoxelElements.Length; i++)
        {
            if (!allVoxelElements[i].characterBase)
            {
                elements[numVoxelElements] = allVoxelElements[i];
                numVoxelElements++;
            }
        }
    }

    /// <summary>
    /// Editor helper that collects child mesh filters, excluding this object's own filter and any
    /// that sit on a voxel element.
    /// </summary>
    [ContextMenu("Add MeshFilters")]
    private void AddMeshFilters()
    {
        var mfs = GetComponentsInChildren<MeshFilter>();
        List<MeshFilter> mfList = new List<MeshFilter>();

        for (int i = 0; i < mfs.Length; i++)
        {
            if (mfs[i].transform != this.transform)
            {
                if (!mfs[i].GetComponent<VoxelElement>())
                {
                    mfList.Add(mfs[i]);
                }
            }
        }
        meshFilters = mfList.ToArray();
    }
    /// <summary>
    /// Runs the teleport fade on this component. The enemy decides whether the fade stops early and
    /// how the fade ends.
    /// </summary>
    public void TeleporterFade(Enemy enemy, float speed = 1f)
    {
        StartCoroutine(TeleporterFadeRoutine(speed, enemy));
    }
    /// <summary>
    /// The fade is recorded as started dead when the enemy is missing or already dead. Otherwise
    /// each phase below stops early if the enemy dies.
    /// </summary>
    IEnumerator TeleporterFadeRoutine(float speed, Enemy enemy)
    {
        if (meshRenderer)
        {
            var startedDead = enemy == null || enemy.IsDead();
            var originalMaterial = meshRenderer.sharedMaterial;
            meshRenderer.sharedMaterials = new Material[] { originalMaterial, teleportDissolveMat = new Material(EntityManager.Instance.teleporterFadeMaterial) };

            var col = teleportDissolveMat.color;
            col.a = 0;
            teleportDissolveMat.color = col;

            var t = 0f;
            // Phase one draws the fade material on top with alpha t², where t rises by 0.5 × speed
            // per second. At speed 1 this takes about 2 s.
            while (t < 1 && (startedDead || enemy != null && !enemy.IsDead()))
            {
                t += Time.deltaTime * .5f * speed;
                if (t > 1)
                    t = 1;
                col.a = t * t;
                if (!teleportDissolveMat)
                    break;
                teleportDissolveMat.color = col;
                yield return null;
            }

            if (teleportDissolveMat && meshRenderer)
            {
                if (startedDead || enemy != null && !enemy.IsDead())
                {
                    // Phase two draws only the fade material and raises _Cutoff from 0 to 1 at 0.4
                    // × speed per second, about 2.5 s at speed 1. A short hold of about 1/3 s
                    // follows.
                    meshRenderer.sharedMaterials = new Material[] { teleportDissolveMat };
                    var cutoutID = Shader.PropertyToID("_Cutoff");
                    t = 0f;
                    while (t < 1 && (startedDead || (enemy != null && !enemy.IsDead())))
                    {
                        t += Time.deltaTime * .4f * speed;
                        if (t > 1)
                            t = 1;
                        if (!teleportDissolveMat)
                            break;
                        teleportDissolveMat.SetFloat(cutoutID, t);
                        yield return null;
                    }

                    t = 0f;
                    while (t < 1 && (startedDead || enemy != null && !enemy.IsDead()))
                    {
                        t += Time.deltaTime * 3f * speed;
                        yield return null;
                    }
                }
            }

            // A fade that started alive ends with the original material restored. One that started
            // dead removes the renderer and this component.
            if (!startedDead)
            {
                if (meshRenderer)
                    meshRenderer.sharedMaterials = new Material[] { originalMaterial };
            }
            else
            {
                if (meshRenderer)
                    Destroy(meshRenderer);

                Destroy(this);
            }

            if (teleportDissolveMat != null)
            {
                DestroyImmediate(teleportDissolveMat);
                teleportDissolveMat = null;
            }
        }
    }

    /// <summary>
    /// Plays a two-phase dissolve and then removes the renderer and this component.
    /// </summary>
    public void DissolveAndDestroy()
    {
        StartCoroutine(DissolveAndDestroyRoutine());
    }
    /// <summary>
    /// Phase one overlays the dissolve material and lowers _Cutoff from 1 to 0, about 1.33 s at
    /// 0.75 per second. Phase two draws the dissolve material alone and raises _Cutoff back to 1
    /// over the same time.
    /// </summary>
    IEnumerator DissolveAndDestroyRoutine()
    {
        if (meshRenderer)
        {
            var cutoutID = Shader.PropertyToID("_Cutoff");
            var originalMaterial = meshRenderer.sharedMaterial;
            meshRenderer.sharedMaterials = new Material[] { originalMaterial, dissolveMat = new Material(EntityManager.Instance.ressurectDissolveMaterial) };
            float t = 0;
            while (t < 1)
            {
                t += Time.deltaTime * .75f;
                if (t > 1)
                    t = 1;
                dissolveMat.SetFloat(cutoutID, 1 - t);
                yield return null;
            }

            meshRenderer.sharedMaterials = new Material[] { dissolveMat };
            t = 0;

            while (t < 1)
            {
                t += Time.deltaTime * .75f;
                if (t > 1)
                    t = 1;
                dissolveMat.SetFloat(cutoutID, t);
                yield return null;
            }

            if (dissolveMat != null)
            {
                DestroyImmediate(dissolveMat);
                dissolveMat = null;
            }

            if (meshRenderer)
                Destroy(meshRenderer);

            Destroy(this);
        }
    }

    /// <summary>
    /// Seconds between bone uploads: the row is picked by AnimationFramerateSetting and the column
    /// by lodBand. Higher bands wait longer; band 0 is always 1/120 s.
    /// </summary>
    private static readonly float[][] LODAnimationFramerates = new float[][]
    {
        new float[] {1f / 120f, 1f / 60f, 1f / 30f, 1f / 15f, 1f/5f, 1f/5f, 1f/5f },
        new float[] {1f / 120f, 1f / 60f, 1f / 45f, 1f / 30f, 1f / 15f, 1f/10f, 1f/5f },
        new float[] {1f / 120f, 1f / 80f, 1f / 60f, 1f / 45f, 1f / 25f, 1f / 12f, 1f/7f }
    };

    /// <summary>
    /// Chooses the row of LODAnimationFramerates for all instances. The default 1 uses the middle
    /// row.
    /// </summary>
    public static int AnimationFramerateSetting = 1;

    /// <summary>
    /// Static scratch that every instance reads meshes back into. It is created by InitGlobals and
    /// shared, so builds must not overlap.
    /// </summary>
    public static List<Vector2> CopyUVList;
    public static List<Vector2> CopyUV2List;
    public static List<Vector3> CopyVertexList;
    public static List<Vector3> CopyNormalList;
    public static List<Color32> CopyColourList;
    public static List<int> CopyTriangleList;

    /// <summary>
    /// Per-instance copies made by the fade routines. They are destroyed when a routine finishes
    /// and in OnDestroy.
    /// </summary>
    private Material teleportDissolveMat;
    private Material dissolveMat;
}
