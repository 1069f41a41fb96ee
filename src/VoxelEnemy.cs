/*
 * Builds an enemy's voxel parts from a list of element settings, choosing for each part between
 * its main asset and its alternates. CreateElements destroys earlier instances and draws the
 * alternate choices from a seeded random stream. It then loads each chosen asset onto its parent
 * transform, copies offsets, tint and UV settings, and builds or refreshes the mesh. In
 * multiplayer the seed comes from the enemy's seeds and index, so matching inputs give matching
 * choices; otherwise it comes from the clock and position.
 */
using System;
using UnityEngine;

public class VoxelEnemy : MonoBehaviour
{
    /// <summary>
    /// Per-part settings; altVoxelAssets may be empty, and a null alternate falls back to
    /// voxelAsset.
    /// </summary>
    [Serializable]
    public class Element
    {
        public VoxelAsset voxelAsset;

        public VoxelAsset[] altVoxelAssets;

        public Transform parentTransform;

        public Material defaultMaterial;

        public Material replaceMaterial;

        public Vector3 offset;

        public bool zUp;

        public bool zUpTex;

        public Color colourTint = Color.white;

        public VoxelElement.UVFixes uvFixes;
    }

    public Element[] elements;

    /// <summary>
    /// Built at runtime and not serialized, so it is null until CreateElements runs.
    /// </summary>
    [NonSerialized]
    public VoxelElement[] elementInstances;

    public ushort paletteIndex;

    public float voxelStrengthMod = 1f;

    public float voxelSizeMod = 1f;

    public Color colourTint = Color.white;

    /// <summary>
    /// When both limits are 0 or more, between min and max parts inclusive are marked to use an
    /// alternate; otherwise each part with alternates picks on its own.
    /// </summary>
    public int minAltVoxelElements = -1;

    public int maxAltVoxelElements = -1;

    private Enemy enemy;

    private void Start()
    {
        // CreateElements reads enemy for seeding, so this assignment must come first.
        enemy = GetComponent<Enemy>();
        CreateElements();
    }

    public void CreateElements()
    {
        int elementCount = elements.Length;
        DestroyElementInstances();
        elementInstances = new VoxelElement[elementCount];
        int altElementCount = -1;
        bool[] useAltAsset = null;
        if (minAltVoxelElements >= 0 && maxAltVoxelElements >= 0)
        {
            if (NetworkManager.IsMultiplayer)
            {
                UnityEngine.Random.InitState(Mathf.Abs(enemy.defaultRandomSeed * NetworkManager.SessionRandomSeed + enemy.enemyIndex));
            }
            else
            {
                Vector3 localPosition = base.transform.localPosition;
                UnityEngine.Random.InitState(Mathf.Abs((int)DateTime.Now.Ticks + (int)localPosition.x + (int)localPosition.z));
            }
            // Integer Range excludes its top, hence the +1: min 1 and max 3 draw 1, 2 or 3.
            altElementCount = UnityEngine.Random.Range(minAltVoxelElements, maxAltVoxelElements + 1);
            useAltAsset = new bool[elementCount];
            // Slots are drawn with repeats, so fewer parts than altElementCount may end up marked.
            for (int i = 0; i < altElementCount; i++)
            {
                useAltAsset[UnityEngine.Random.Range(0, elementCount)] = true;
            }
        }
        for (int j = 0; j < elementCount; j++)
        {
            VoxelAsset voxelAsset = elements[j].voxelAsset;
            if (altElementCount >= 0)
            {
                if (useAltAsset[j] && elements[j].altVoxelAssets != null && elements[j].altVoxelAssets.Length != 0)
                {
                    if (Application.isPlaying && enemy != null)
                    {
                        if (NetworkManager.IsMultiplayer)
                        {
                            // Each part reseeds with j + 1 mixed in, so the parts draw from
                            // different streams.
                            UnityEngine.Random.InitState(Mathf.Abs(enemy.defaultRandomSeed * NetworkManager.SessionRandomSeed + enemy.enemyIndex) + (j + 1));
                        }
                        else
                        {
                            UnityEngine.Random.InitState(Mathf.Abs((int)DateTime.Now.Ticks * (j + 1)));
                        }
                    }
                    // A marked part picks uniformly among its alternates and never keeps the main
                    // asset unless the chosen entry is null.
                    int altIndex = UnityEngine.Random.Range(0, elements[j].altVoxelAssets.Length);
                    voxelAsset = elements[j].altVoxelAssets[altIndex];
                    if (voxelAsset == null)
                    {
                        voxelAsset = elements[j].voxelAsset;
                    }
                }
            }
            else if (elements[j].altVoxelAssets != null && elements[j].altVoxelAssets.Length != 0)
            {
                if (Application.isPlaying && enemy != null)
                {
                    if (NetworkManager.IsMultiplayer)
                    {
                        UnityEngine.Random.InitState(Mathf.Abs(enemy.defaultRandomSeed * NetworkManager.SessionRandomSeed + enemy.enemyIndex) + (j + 1));
                    }
                    else
                    {
                        UnityEngine.Random.InitState(Mathf.Abs((int)DateTime.Now.Ticks * (j + 1)));
                    }
                }
                // The main asset counts as choice 0: with two alternates the draw is 0, 1 or 2,
                // and 2 picks altVoxelAssets[1].
                int assetChoice = UnityEngine.Random.Range(0, elements[j].altVoxelAssets.Length + 1);
                if (assetChoice > 0)
                {
                    voxelAsset = elements[j].altVoxelAssets[assetChoice - 1];
                    if (voxelAsset == null)
                    {
                        voxelAsset = elements[j].voxelAsset;
                    }
                }
            }
            // Builds the VoxelElement for the chosen asset on the part's parent object and returns
            // it, passing zUp through.
            VoxelElement voxelElement = voxelAsset.ReadAndApplyVoxFile(elements[j].parentTransform.gameObject, elements[j].zUp);
            voxelElement.SetBlockTypeInfo(voxelAsset, voxelStrengthMod);
            voxelElement.xOffset = elements[j].offset.x;
            voxelElement.yOffset = elements[j].offset.y;
            voxelElement.zOffset = elements[j].offset.z;
            voxelElement.zUp = elements[j].zUp;
            voxelElement.zUpTex = elements[j].zUpTex;
            voxelElement.uvFixes = elements[j].uvFixes;
            // Scales the block size that came from the asset by voxelSizeMod.
            voxelElement.blockSize *= voxelSizeMod;
            Color colourTint = elements[j].colourTint;
            voxelElement.colourTint = elements[j].colourTint;
            // The tint flag is set when either the component's or the part's tint differs from
            // white in r, g or b; alpha is ignored. The stored tint is their product, so (1, 0.5,
            // 1) times (0.5, 1, 1) gives (0.5, 0.5, 1).
            if (this.colourTint.r != 1f || this.colourTint.g != 1f || this.colourTint.b != 1f || colourTint.r != 1f || colourTint.g != 1f || colourTint.b != 1f)
            {
                voxelElement.hasColourTint = true;
            }
            else
            {
                voxelElement.hasColourTint = false;
            }
            voxelElement.colourTint = this.colourTint * colourTint;
            // Materials are assigned only outside play mode and only when the part has a default
            // material; replaceMaterial wins when it is set.
            if (!Application.isPlaying && elements[j].defaultMaterial != null)
            {
                if (voxelElement.GetComponent<MeshRenderer>())
                {
                    voxelElement.GetComponent<MeshRenderer>().sharedMaterial = ((elements[j].replaceMaterial != null) ? elements[j].replaceMaterial : elements[j].defaultMaterial);
                }
                else
                {
                    voxelElement.gameObject.AddComponent<MeshRenderer>().sharedMaterial = ((elements[j].replaceMaterial != null) ? elements[j].replaceMaterial : elements[j].defaultMaterial);
                }
            }
            // An element drawn through a combined mesh only refreshes its slot there instead of
            // building its own meshes.
            if (!voxelElement.controlledByCombinedMesh)
            {
                voxelElement.CreateMeshes();
            }
            else
            {
                voxelElement.controllingCombinedMesh.UpdateMesh(voxelElement.combinedMeshIndex, effectsOnly: false);
            }
            elementInstances[j] = voxelElement;
        }
    }

    /// <summary>
    /// Destroy on a VoxelElement removes that component, not its GameObject, at the end of the
    /// frame, while the array is dropped at once.
    /// </summary>
    public void DestroyElementInstances()
    {
        if (elementInstances != null)
        {
            int instanceCount = elementInstances.Length;
            for (int i = 0; i < instanceCount; i++)
            {
                if (elementInstances[i])
                {
                    UnityEngine.Object.Destroy(elementInstances[i]);
                }
            }
            elementInstances = null;
        }
    }
}
