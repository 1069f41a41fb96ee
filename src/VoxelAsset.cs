/*
 * Builds a voxel model from a MagicaVoxel file stored in a text asset and loads it into a
 * VoxelElement component on a given object. ReadAndApplyVoxFile parses the bytes and caches the
 * result in VoxelElementManager.LoadedVoxDatas under an id. It then registers a colour palette
 * under that same id. Next it writes voxel colours into the element's flat block array and copies
 * this asset's render settings, optionally building meshes. BlockType holds per-material settings
 * edited in the inspector.
 */
using FMODUnity;
using System.IO;
using UnityEngine;
using Debug = UnityEngine.Debug;

public unsafe class VoxelAsset : ScriptableObject
{
    public TextAsset voxFile;
    public float blockSize = 0.04f;

    public bool hasSkin;
    public bool textured;
    public bool secondTexture;
    public VoxelElement.UVType uvType;
    public BlockType[] blockTypes;
    public bool flipForward;

    /// <summary>
    /// A negative value means the text asset's instance id is used as the cache and palette key;
    /// otherwise this value is used.
    /// </summary>
    public int customFileID = -1;



    [System.Serializable]
    public class BlockType
    {
        public enum Group
        {
            None, Flesh, Bone, Brain, Special
        }
        /// <summary>
        /// Holds the Group member names in declaration order, so a Group cast to int indexes its
        /// own name.
        /// </summary>
        public static string[] GroupNames = { "None", "Flesh", "Bone", "Brain", "Special" };

        public Group group;
        public bool hasBlood = true;
        public byte[] colours;
        [Range(0, 1)]
        public float specular = 0.05f;
        [Range(0, 1)]
        public float smoothness = 0.001f;
        public float strength = 1;
        public float damage = 1;
        public bool visible = true;

        public bool brain;
        public bool bone;
        public bool hair;
        public bool noSkin;
        public bool canBruise;
        public bool changeColours;
        public Color minColour;
        public Color maxColour;
    }

    /// <summary>
    /// Converts each Color to Color32 in order; the result has the same length as the input.
    /// </summary>
    public static Color32[] Color32Array(Color[] colours)
    {
        int colourCount = colours.Length;
        Color32[] color32s = new Color32[colourCount];
        for (int i = 0; i < colours.Length; i++)
        {
            color32s[i] = (Color32)colours[i];
        }
        return color32s;
    }

    public VoxelElement ReadAndApplyVoxFile(GameObject parentObject, bool zUp = false, bool createMeshes = true)
    {
        if (voxFile != null)
        {
            // This id keys both the parsed-data cache and the palette slot, so assets sharing a
            // customFileID share both.
            int voxDataID = customFileID < 0 ? voxFile.GetInstanceID() : customFileID;
            VoxFile.VoxData voxData = null;
            bool useVoxCache = true;

            // On a cache hit, parsing and Optimise are both skipped.
            if (!useVoxCache || !VoxelElementManager.LoadedVoxDatas.TryGetValue(voxDataID, out voxData))
            {
                using (Stream voxStream = new MemoryStream(voxFile.bytes))
                {
                    using (BinaryReader binaryReader = new BinaryReader(voxStream))
                    {
                        voxData = VoxFile.FromMagica(binaryReader, !zUp, flipForward);
                        binaryReader.Close();
                    }
                    voxStream.Close();
                }

                if (useVoxCache)
                {
                    VoxelElementManager.LoadedVoxDatas.Add(voxDataID, voxData);
                }

                // Runs after the cache insert on the same object, so later cache hits receive data
                // that is already optimised.
                voxData.Optimise(true, false);
            }

            if (voxData != null)
            {
                int size = 256;
                int max = voxData.materialData.Length;
                // All 256 palette slots start with the default spec/gloss, then each material
                // overwrites its colour slot; specular 0.3 and rough 0.2 on colour 5 gives (0.3,
                // 0.8).
                Vector2[] specGloss = new Vector2[size];
                for (int i = 0; i < size; i++)
                {
                    specGloss[i] = VoxelElementManager.DefaultSpecGloss;
                }
                for (int i = 0; i < max; i++)
                {
                    specGloss[voxData.materialData[i].color] = new Vector2(voxData.materialData[i].specular, 1 - voxData.materialData[i].rough);
                }

                int index = voxDataID;
                // An id of 0 is not used as a palette slot; a fresh index is taken and an error is
                // logged.
                if (index == 0)
                {
                    index = VoxelElementManager.GetNextPaletteIndex();
                    Debug.LogError("No palette found for voxel asset " + name);
                }
                VoxelElementManager.ColourPalettes[index] = voxData.hasCustomPalette ? Color32Array(voxData.colours) : VoxelElementManager.DefaultPalette;


                VoxelElement voxelElement = parentObject.GetComponent<VoxelElement>();
                if (!voxelElement)
                    voxelElement = parentObject.AddComponent<VoxelElement>();

                // OnEnable is called by hand when thisMeshFilter is not set yet, so the element is
                // initialised before its fields are filled.
                if (!voxelElement.thisMeshFilter)
                    voxelElement.OnEnable();

                voxelElement.palette = index;


                int sizeX = voxData.sizeX;
                int sizeY = voxData.sizeY;
                int sizeZ = voxData.sizeZ;
                int sizeYZ = sizeY * sizeZ;

                voxelElement.width = sizeX;
                voxelElement.height = sizeY;
                voxelElement.depth = sizeZ;

                int subL = voxData.voxelData.Length;
                int voxelCount = sizeX * (sizeYZ);
                VoxelElement.GetBlocksArray(voxelElement, voxelCount);

                for (int j = 0; j < subL; j++)
                {
                    VoxFile.MagicaVoxelData subD = voxData.voxelData[j];

                    if (subD.color > 0)
                    {
                        // The flat index is x-major: in a 10x4x3 model sizeYZ is 12, so voxel
                        // (2,1,2) lands at 2*12+1*3+2 = 29. Colour 0 entries are skipped and stay
                        // empty.
                        int pos = subD.x * sizeYZ + subD.y * sizeZ + subD.z;
                        voxelElement.blocks[pos] = subD.color;
                    }
                }

                // Empty cells on the outer faces of the bounding box are set to 255, while empty
                // inner cells stay 0.
                for (int j = 0; j < voxelCount; j++)
                {
                    if (voxelElement.blocks[j] == 0)
                    {
                        // Recovers the coordinates from the flat index; index 29 in 10x4x3 gives
                        // x=2, y=(29-24)/3=1 and z=29-24-3=2.
                        int x = (int)(j / (float)sizeYZ);
                        int y = (int)((j - ((float)x * sizeYZ)) / sizeZ);
                        int z = j - (x * sizeYZ) - (y * sizeZ);
                        if (x == 0 || x == sizeX - 1 || y == 0 || y == sizeY - 1 || z == 0 || z == sizeZ - 1)
                        {
                            voxelElement.blocks[j] = 255;
                        }
                    }
                }

                voxelElement.colourMap = voxData.colourMap;

                voxelElement.uvType = uvType;
                voxelElement.hasSkin = hasSkin;
                voxelElement.textured = textured;
                voxelElement.secondTexture = secondTexture;

                voxelElement.blockSize = blockSize;
                // When createMeshes is false, the element is filled but no meshes are built.
                if (createMeshes)
                    voxelElement.CreateMeshes(false, true);

                return voxelElement;
            }

        }
        // Reached when no vox file is assigned.
        return null;
    }
}
