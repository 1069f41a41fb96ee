/*
 * Reads voxel models in the chunked VOX format, from a file path or an assigned text asset, and
 * turns them into a VoxelElement's block grid. FromMagica walks the chunks to fill a VoxData with
 * size, voxels, palette and materials. VoxData.Optimise then trims the grid to the voxels'
 * bounding box and renumbers colours into a compact range. ReadAndApplyVoxFile runs from Start or
 * the context menu and chains these steps. It writes the palette into shared palette slot 1, fills
 * the element's block buffers and builds its meshes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class VoxFile : MonoBehaviour
{
    /// <summary>
    /// Holds one parsed model; x, y and z here are Unity axes, already reordered from the file's
    /// byte order by the readers below.
    /// </summary>
    public class VoxData
    {
        public MagicaVoxelData[] voxelData;

        public MagicaMaterialData[] materialData;

        public Color[] colours;

        /// <summary>
        /// Filled by Optimise with the distinct 0-based palette indices in order of first use, or
        /// with 0..n-1 once a custom palette has been compacted.
        /// </summary>
        public byte[] usedColours;

        /// <summary>
        /// Filled by Optimise and indexed by original 0-based palette index; it holds the compact
        /// index when the palette is optimised, otherwise the index itself.
        /// </summary>
        public byte[] colourMap;

        public bool hasCustomPalette;

        public int sizeX;

        public int sizeY;

        public int sizeZ;

        /// <summary>
        /// In one pass it finds the voxel bounding box and the distinct colours. It then shifts
        /// voxels to start at 0 and, with optimisePalette, rewrites voxel colours as 1-based ranks
        /// of first appearance. Example: voxels with colours 5, 9, 5 become 1, 2, 1, usedColours
        /// becomes [4, 8], and colourMap[4] = 0 and colourMap[8] = 1.
        /// </summary>
        public void Optimise(bool optimisePalette = true, bool logOptimisation = false)
        {
            // Bounds start outside the byte range so the first voxel sets both min and max; with
            // no voxels they keep these values and each size comes out as -1 - 256 + 1 = -256.
            int minX = 256;
            int minY = 256;
            int minZ = 256;
            int maxX = -1;
            int maxY = -1;
            int maxZ = -1;
            int oldSizeX = sizeX;
            int oldSizeY = sizeY;
            int oldSizeZ = sizeZ;
            usedColours = new byte[256];
            colourMap = new byte[256];
            int colourCount = 0;
            int voxelCount = voxelData.Length;
            for (int i = 0; i < voxelCount; i++)
            {
                if (voxelData[i].x < minX)
                {
                    minX = voxelData[i].x;
                }
                if (voxelData[i].y < minY)
                {
                    minY = voxelData[i].y;
                }
                if (voxelData[i].z < minZ)
                {
                    minZ = voxelData[i].z;
                }
                if (voxelData[i].x > maxX)
                {
                    maxX = voxelData[i].x;
                }
                if (voxelData[i].y > maxY)
                {
                    maxY = voxelData[i].y;
                }
                if (voxelData[i].z > maxZ)
                {
                    maxZ = voxelData[i].z;
                }
                byte colour = voxelData[i].color;
                bool colourSeen = false;
                // Linear search over the colours seen so far; usedColours keeps palette indices
                // 0-based, hence the colour - 1.
                for (int j = 0; j < colourCount; j++)
                {
                    if (usedColours[j] == colour - 1)
                    {
                        if (optimisePalette)
                        {
                            voxelData[i].color = (byte)(j + 1);
                        }
                        colourSeen = true;
                        break;
                    }
                }
                // A new colour takes the next compact slot, colourCount, and the voxel stores it
                // as colourCount + 1 so that 0 can stay empty.
                if (!colourSeen)
                {
                    usedColours[colourCount] = (byte)(colour - 1);
                    if (optimisePalette)
                    {
                        colourMap[colour - 1] = (byte)colourCount;
                        voxelData[i].color = (byte)(colourCount + 1);
                    }
                    else
                    {
                        colourMap[colour - 1] = (byte)(voxelData[i].color - 1);
                    }
                    colourCount++;
                }
            }
            // The extent is inclusive: x from 3 to 7 gives sizeX 5, and the loop below moves those
            // voxels to 0..4.
            sizeX = maxX - minX + 1;
            sizeY = maxY - minY + 1;
            sizeZ = maxZ - minZ + 1;
            for (int k = 0; k < voxelCount; k++)
            {
                // Each coordinate is at least its minimum, so the byte subtraction lands in
                // 0..size-1.
                voxelData[k].x -= (byte)minX;
                voxelData[k].y -= (byte)minY;
                voxelData[k].z -= (byte)minZ;
            }
            // With a custom palette, the colour table is cut to the used entries in compact order,
            // so entry l now holds the colour of usedColours[l]; usedColours then becomes 0..n-1.
            if (hasCustomPalette && optimisePalette)
            {
                byte[] compactUsedColours = new byte[colourCount];
                Color[] compactColours = new Color[colourCount];
                for (int l = 0; l < colourCount; l++)
                {
                    compactColours[l] = colours[usedColours[l]];
                    compactUsedColours[l] = (byte)l;
                }
                colours = compactColours;
                usedColours = compactUsedColours;
            }
            else
            {
                // Otherwise only the unused tail of usedColours is dropped, and colours keeps all
                // of its entries.
                Array.Resize(ref usedColours, colourCount);
            }
            if (logOptimisation && hasCustomPalette)
            {
                Debug.Log($"Size Optimisation: {sizeX}/{oldSizeX}, {sizeY}/{oldSizeY}, {sizeZ}/{oldSizeZ}. Colour Optimisation: {colourCount}/256");
            }
            else if (logOptimisation)
            {
                Debug.Log($"Size Optimisation: {sizeX}/{oldSizeX}, {sizeY}/{oldSizeY}, {sizeZ}/{oldSizeZ}");
            }
        }
    }

    /// <summary>
    /// One voxel as four file bytes, position then palette index; ReadAndApplyVoxFile treats colour
    /// 0 as an empty cell.
    /// </summary>
    public struct MagicaVoxelData
    {
        public byte x;

        public byte y;

        public byte z;

        public byte color;

        public MagicaVoxelData(byte[] bytes, int offset)
        {
            // The file's second byte goes into z and the third into y, so the file's second and
            // third axes land in Unity's z and y; SIZE is read in the same order.
            x = bytes[offset];
            z = bytes[offset + 1];
            y = bytes[offset + 2];
            color = bytes[offset + 3];
        }
    }

    /// <summary>
    /// Parses one material chunk body. The reads must follow the stream exactly, because each
    /// optional float is present only when its type or flag bit says so.
    /// </summary>
    public struct MagicaMaterialData
    {
        public byte color;

        public byte type;

        public float metal;

        public float glass;

        public float emissive;

        public float rough;

        public float specular;

        public float refract;

        public float attenuate;

        public float power;

        public float glow;

        public bool plastic;

        public bool total;

        public MagicaMaterialData(BinaryReader stream, int size)
        {
            // Colour and type are each read as one byte followed by three skipped bytes.
            color = stream.ReadByte();
            stream.ReadByte();
            stream.ReadByte();
            stream.ReadByte();
            type = stream.ReadByte();
            stream.ReadByte();
            stream.ReadByte();
            stream.ReadByte();
            // Only the value selected by type is read; type 0 or any type above 3 reads nothing
            // and leaves all three at 0.
            metal = (glass = (emissive = 0f));
            if (type > 0)
            {
                if (type == 1)
                {
                    metal = stream.ReadSingle();
                }
                else if (type == 2)
                {
                    glass = stream.ReadSingle();
                }
                else if (type == 3)
                {
                    emissive = stream.ReadSingle();
                }
            }
            // Each set bit of this flag byte means one more float follows, in bit order. For
            // example, flags 6 (2 | 4) read rough and then specular and leave the others at 0.
            byte propertyFlags = stream.ReadByte();
            stream.ReadByte();
            stream.ReadByte();
            stream.ReadByte();
            // Bits 1 and 0x80 carry no float, only a yes/no.
            plastic = (propertyFlags & 1) == 1;
            rough = (((propertyFlags & 2) == 2) ? stream.ReadSingle() : 0f);
            specular = (((propertyFlags & 4) == 4) ? stream.ReadSingle() : 0f);
            refract = (((propertyFlags & 8) == 8) ? stream.ReadSingle() : 0f);
            attenuate = (((propertyFlags & 0x10) == 16) ? stream.ReadSingle() : 0f);
            power = (((propertyFlags & 0x20) == 32) ? stream.ReadSingle() : 0f);
            glow = (((propertyFlags & 0x40) == 64) ? stream.ReadSingle() : 0f);
            total = (propertyFlags & 0x80) == 128;
        }
    }

    /// <summary>
    /// Static, so every instance shares it; the first Awake sets it.
    /// </summary>
    private static bool GlobalInitialised;

    public float voxelSize = 0.04f;

    private VoxData voxData;

    public TextAsset voxFile;

    public Material templateMaterial;

    private Material[] customMaterials;

    public Material defaultMaterial;

    public float defaultRoughness = 0.75f;

    public float defaultSpecular = 0.2f;

    private static void InitialiseGlobals()
    {
        GlobalInitialised = true;
    }

    /// <summary>
    /// Returns null when the path doesn't exist; otherwise it parses the file and, by default,
    /// optimises it with palette compaction.
    /// </summary>
    public static VoxData VoxDataFromFile(string file, bool optimise = true)
    {
        VoxData voxData = null;
        if (File.Exists(file))
        {
            using (FileStream input = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader stream = new BinaryReader(input))
                {
                    voxData = FromMagica(stream);
                    stream.Close();
                }
                input.Close();
            }
            if (optimise && voxData != null)
            {
                voxData.Optimise();
            }
        }
        return voxData;
    }

    private void Awake()
    {
        if (!GlobalInitialised)
        {
            InitialiseGlobals();
        }
    }

    /// <summary>
    /// Loads the assigned asset when the component starts, so voxFile must be set by then.
    /// </summary>
    private void Start()
    {
        ReadAndApplyVoxFile();
    }

    [ContextMenu("Read VOX")]
    public unsafe void ReadAndApplyVoxFile()
    {
        using (MemoryStream input = new MemoryStream(voxFile.bytes))
        {
            using (BinaryReader stream = new BinaryReader(input))
            {
                voxData = FromMagica(stream);
                stream.Close();
            }
            input.Close();
        }
        if (voxData == null)
        {
            return;
        }
        // Runs with palette compaction, so voxel colours become 1-based compact indices and
        // colourMap maps original indices to them.
        voxData.Optimise();
        int paletteSize = 256;
        int materialCount = voxData.materialData.Length;
        // One entry per palette slot, with x = specular and y = 1 - roughness; slots without a
        // material keep the manager's default. For example, specular 0.2 and rough 0.75 give (0.2,
        // 0.25).
        Vector2[] specGloss = new Vector2[paletteSize];
        for (int i = 0; i < paletteSize; i++)
        {
            specGloss[i] = VoxelElementManager.DefaultSpecGloss;
        }
        for (int j = 0; j < materialCount; j++)
        {
            specGloss[voxData.materialData[j].color] = new Vector2(voxData.materialData[j].specular, 1f - voxData.materialData[j].rough);
        }
        // Slot 1 of the shared palette table is overwritten on every call, so the last model
        // loaded decides the colours of any element using palette 1.
        VoxelElementManager.ColourPalettes[1] = (voxData.hasCustomPalette ? VoxelAsset.Color32Array(voxData.colours) : VoxelElementManager.DefaultPalette);
        VoxelElement voxelElement = GetComponent<VoxelElement>();
        if (!voxelElement)
        {
            voxelElement = base.gameObject.AddComponent<VoxelElement>();
        }
        voxelElement.palette = 1;
        int gridWidth = voxData.sizeX;
        int gridHeight = voxData.sizeY;
        int gridDepth = voxData.sizeZ;
        // Blocks are laid out x-major: index = x * (height * depth) + y * depth + z. For example,
        // height 4, depth 5 and voxel (2, 1, 3) give 2 * 20 + 1 * 5 + 3 = 48.
        int sliceSize = gridHeight * gridDepth;
        voxelElement.width = gridWidth;
        voxelElement.height = gridHeight;
        voxelElement.depth = gridDepth;
        int voxelCount = voxData.voxelData.Length;
        voxelElement.blocksArrayLength = gridWidth * sliceSize;
        int blockCount = voxelElement.blocksArrayLength;
        voxelElement.blocksArrayLength = blockCount;
        // Both buffers hold one byte per cell and the loop below zeroes them, so every cell starts
        // empty before any voxel is written.
        voxelElement.blocks = (byte*)Unmanaged.New(blockCount, 1, 4);
        voxelElement.blockEffects = (byte*)Unmanaged.New(blockCount, 1, 4);
        for (int k = 0; k < blockCount; k++)
        {
            voxelElement.blocks[k] = 0;
            voxelElement.blockEffects[k] = 0;
        }
        voxelElement.ownBlocksAllocation = true;
        voxelElement.hasBlocksArray = true;
        for (int l = 0; l < voxelCount; l++)
        {
            MagicaVoxelData magicaVoxelData = voxData.voxelData[l];
            // Colour 0 leaves the cell empty.
            if (magicaVoxelData.color <= 0)
            {
                continue;
            }
            int blockIndex = magicaVoxelData.x * sliceSize + magicaVoxelData.y * gridDepth + magicaVoxelData.z;
            voxelElement.blocks[blockIndex] = magicaVoxelData.color;
        }
        // The element receives the same colourMap array instance as voxData, which translates
        // original palette indices to compact ones.
        voxelElement.colourMap = voxData.colourMap;
        // An existing renderer keeps its material unless it has none; a missing renderer is added
        // with defaultMaterial.
        if (voxelElement.GetComponent<MeshRenderer>())
        {
            if (voxelElement.GetComponent<MeshRenderer>().sharedMaterial == null)
            {
                voxelElement.GetComponent<MeshRenderer>().sharedMaterial = defaultMaterial;
            }
        }
        else
        {
            voxelElement.gameObject.AddComponent<MeshRenderer>().sharedMaterial = defaultMaterial;
        }
        // Meshes are built only after the blocks, palette and renderer are in place.
        voxelElement.CreateMeshes();
    }

    private void OnDestroy()
    {
        // Returns at once when the array is null or empty.
        if (customMaterials == null || customMaterials.Length == 0)
        {
            return;
        }
        for (int i = 0; i < 256; i++)
        {
            if (customMaterials[i] != null)
            {
                UnityEngine.Object.DestroyImmediate(customMaterials[i]);
            }
        }
    }

    /// <summary>
    /// Reads the 4-character magic and one discarded int, then walks chunks until the stream ends.
    /// With any other magic it returns a VoxData with no voxels, palette or materials.
    /// </summary>
    public static VoxData FromMagica(BinaryReader stream, bool zForward = true, bool flipForward = false)
    {
        VoxData voxData = new VoxData();
        string magic = new string(stream.ReadChars(4));
        stream.ReadInt32();
        if (magic == "VOX ")
        {
            voxData.sizeX = (voxData.sizeY = (voxData.sizeZ = 0));
            List<MagicaMaterialData> materials = new List<MagicaMaterialData>(10);
            while (stream.BaseStream.Position < stream.BaseStream.Length)
            {
                // Each chunk header is an id, a content size and a third, discarded int, so chunks
                // nested after a header are read by this same loop as if they were top-level.
                string chunkId = new string(stream.ReadChars(4));
                int chunkSize = stream.ReadInt32();
                stream.ReadInt32();
                // SIZE reads its 12 bytes here and skips the rest of its content; it must come
                // before XYZI for the axis options there to use the model's depth.
                if (chunkId == "SIZE")
                {
                    voxData.sizeX = stream.ReadInt32();
                    voxData.sizeZ = stream.ReadInt32();
                    voxData.sizeY = stream.ReadInt32();
                    stream.ReadBytes(chunkSize - 12);
                    continue;
                }
                switch (chunkId)
                {
                    case "XYZI":
                        {
                            // Each voxel takes 4 bytes; a second XYZI chunk replaces the first.
                            int voxelCount = stream.ReadInt32();
                            byte[] bytes = stream.ReadBytes(voxelCount * 4);
                            voxData.voxelData = new MagicaVoxelData[voxelCount];
                            for (int i = 0; i < voxelCount; i++)
                            {
                                voxData.voxelData[i] = new MagicaVoxelData(bytes, i * 4);
                                // With zForward false, the new z is the old y and the new y is
                                // sizeZ minus the old z; for example, sizeZ 10 and z 3 give y 7.
                                if (!zForward)
                                {
                                    byte z = voxData.voxelData[i].z;
                                    byte y = voxData.voxelData[i].y;
                                    voxData.voxelData[i].z = y;
                                    voxData.voxelData[i].y = (byte)(voxData.sizeZ - z);
                                }
                                // Mirrors y across sizeZ after any swap; for example, y 7 with
                                // sizeZ 10 becomes 3.
                                if (flipForward)
                                {
                                    voxData.voxelData[i].y = (byte)(voxData.sizeZ - voxData.voxelData[i].y);
                                }
                            }
                            break;
                        }
                    case "RGBA":
                        {
                            // The palette holds 256 four-byte entries; the fourth byte is read
                            // past, alpha is set to 0, and each channel is converted from gamma to
                            // linear space.
                            voxData.colours = new Color[256];
                            voxData.hasCustomPalette = true;
                            byte[] paletteBytes = stream.ReadBytes(1024);
                            for (int j = 0; j < 256; j++)
                            {
                                byte red = paletteBytes[j * 4];
                                byte green = paletteBytes[j * 4 + 1];
                                byte blue = paletteBytes[j * 4 + 2];
                                _ = paletteBytes[j * 4 + 3];
                                voxData.colours[j] = new Color(Mathf.GammaToLinearSpace(red / 255f), Mathf.GammaToLinearSpace(green / 255f), Mathf.GammaToLinearSpace(blue / 255f), 0f);
                            }
                            break;
                        }
                    case "MATT":
                        {
                            // The material is read through the stream, then whatever part of
                            // chunkSize it left unread is skipped; chunkSize 40 with 28 bytes
                            // consumed skips 12.
                            long chunkStart = stream.BaseStream.Position;
                            MagicaMaterialData material = new MagicaMaterialData(stream, chunkSize);
                            materials.Add(material);
                            long chunkEnd = stream.BaseStream.Position;
                            stream.ReadBytes(chunkSize - (int)(chunkEnd - chunkStart));
                            break;
                        }
                    default:
                        // Unknown chunks are skipped by their content size only.
                        stream.ReadBytes(chunkSize);
                        break;
                }
            }
            voxData.materialData = materials.ToArray();
        }
        return voxData;
    }
}
