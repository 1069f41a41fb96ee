/*
 * Declares the nested data types and the shared static state of the partial VoxelElement
 * behaviour. BlockChunk owns an unmanaged, growable array of ints and widens an integer bounding
 * box as entries are appended. Connection holds per-link settings and can make a partial copy of
 * itself. BlocksBufferSpace keeps spans as three parallel lists that share one index, and it
 * raises a static flag whenever a span is marked unavailable. The static tables hold per-effect
 * colours and spec/gloss pairs, plus six-entry per-face UV sets for a cube map and for each human
 * body part.
 */
using System;
using System.Collections.Generic;
using LibNoise.Unity.Generator;
using UnityEngine;

public partial class VoxelElement : MonoBehaviour, VoxelWeaponHittable
{
  [Serializable]
  public class Connection
  {
    public Transform other;
    public Transform otherExtra;
    public bool otherIsParent;
    public bool otherIsTransformChild;
    public bool removed;
    public GameObject[] connectionReliantGameObjects;
    public float explodeThisWhenParentExplodesChance;
    public float removeOnExplodeChance;
    public bool dontRagdollSever;
    public bool dontSeverIfThisIsLost;

    /// <summary>
    /// Copies only six of the ten fields. The two chance floats and the two dontSever flags keep
    /// their defaults (0 and false) in the copy. The connectionReliantGameObjects array is assigned
    /// by reference, so both objects share one array instance.
    /// </summary>
    public Connection Copy()
    {
      return new Connection
      {
        other = other,
        otherExtra = otherExtra,
        otherIsParent = otherIsParent,
        otherIsTransformChild = otherIsTransformChild,
        removed = removed,
        connectionReliantGameObjects = connectionReliantGameObjects
      };
    }
  }

  /// <summary>
  /// Owns unmanaged memory that the garbage collector does not track, so it must be released
  /// through Clear or Dispose. The finalizer releases it if neither was called.
  /// </summary>
  public unsafe class BlockChunk : IDisposable
  {
    public unsafe BlockChunk()
    {
    }

    /// <summary>
    /// Allocates MaxBlocksInObject ints only while the pointer is null, so calling Init again
    /// reuses the existing buffer at whatever capacity it has grown to. Each min is reset to
    /// int.MaxValue so the first added coordinate replaces it. Each max is reset to 0, so it never
    /// drops below 0: adding only x = -3 leaves xMin = -3 and xMax = 0.
    /// </summary>
    public unsafe void Init()
    {
      if ((IntPtr)blocks == IntPtr.Zero)
      {
        blocks = (int*)Unmanaged.NewAndInit(MaxBlocksInObject, 4, 4);
        blockArrayLength = MaxBlocksInObject;
      }

      numBlocks = 0;
      xMin = int.MaxValue;
      yMin = int.MaxValue;
      zMin = int.MaxValue;
      xMax = 0;
      yMax = 0;
      zMax = 0;
    }

    /// <summary>
    /// Frees the buffer and nulls the pointer, unlike Init, which keeps the buffer. Init has to run
    /// again to get a fresh allocation. Clear does not set disposedValue.
    /// </summary>
    public unsafe void Clear()
    {
      if (blockArrayLength > 0 && (IntPtr)blocks != IntPtr.Zero)
        Unmanaged.Free(blocks, blockArrayLength * 4);
      blocks = null;
      blockArrayLength = 0;
      numBlocks = 0;
      xMin = int.MaxValue;
      yMin = int.MaxValue;
      zMin = int.MaxValue;
      xMax = 0;
      yMax = 0;
      zMax = 0;
    }

    /// <summary>
    /// When the array is full, capacity grows by a fixed MaxBlocksInObject step rather than
    /// doubling: 1024 entries full becomes 2048, then 3072. The old contents are copied into the
    /// new buffer before the old one is freed, so existing entries keep their indices.
    /// </summary>
    public unsafe void BlocksAdd(int add, int x, int y, int z)
    {
      if (numBlocks == blockArrayLength)
      {
        var newLength = blockArrayLength + MaxBlocksInObject;
        void* newArray = Unmanaged.NewAndInit(newLength, 4, 4);
        Unmanaged.CopyMemory(newArray, blocks, (ulong)(blockArrayLength * 4));
        Unmanaged.Free(blocks, blockArrayLength * 4);
        blocks = (int*)newArray;
        blockArrayLength = newLength;
      }

      // The value is appended at the end. The bounding box is then widened by this entry's own
      // coordinates.
      blocks[numBlocks] = add;
      ++numBlocks;
      if (x < xMin)
        xMin = x;
      if (x > xMax)
        xMax = x;
      if (y < yMin)
        yMin = y;
      if (y > yMax)
        yMax = y;
      if (z < zMin)
        zMin = z;
      if (z > zMax)
        zMax = z;
    }

    /// <summary>
    /// Grows when the result would reach or exceed capacity. The new capacity is the larger of one
    /// extra step and the exact size needed. For example, 1000 used of 1024 plus 500 added gives
    /// max(2048, 1500) = 2048, while 1000 used plus 3000 added gives 4000.
    /// </summary>
    public unsafe void BlocksAddRange(int* addBlocks, int addAmount, BlockChunk otherChunk)
    {
      if (numBlocks + addAmount >= blockArrayLength)
      {
        var newLength = Mathf.Max(blockArrayLength + MaxBlocksInObject, numBlocks + addAmount);
        void* newArray = Unmanaged.NewAndInit(newLength, 4, 4);
        Unmanaged.CopyMemory(newArray, blocks, (ulong)(blockArrayLength * 4));
        Unmanaged.Free(blocks, blockArrayLength * 4);
        blocks = (int*)newArray;
        blockArrayLength = newLength;
      }

      // Appends addAmount ints directly after the current last entry with a raw memory copy.
      Unmanaged.CopyMemory(blocks + numBlocks, addBlocks, (ulong)(addAmount * 4));
      numBlocks += addAmount;
      // The bounds are merged from otherChunk's box, not computed from the copied ints. The caller
      // must pass a chunk whose box covers addBlocks, or this box will be too small.
      if (otherChunk.xMin < xMin)
        xMin = otherChunk.xMin;
      if (otherChunk.yMin < yMin)
        yMin = otherChunk.yMin;
      if (otherChunk.zMin < zMin)
        zMin = otherChunk.zMin;
      if (otherChunk.xMax > xMax)
        xMax = otherChunk.xMax;
      if (otherChunk.yMax > yMax)
        yMax = otherChunk.yMax;
      if (otherChunk.zMax > zMax)
        zMax = otherChunk.zMax;
    }

    /// <summary>
    /// disposedValue makes later calls no-ops, so Dispose followed by the finalizer cannot free the
    /// buffer twice. The same free runs whether or not disposing is true, because the buffer is
    /// unmanaged.
    /// </summary>
    protected virtual unsafe void Dispose(bool disposing)
    {
      if (!disposedValue)
      {
        if (blockArrayLength > 0 && (IntPtr)blocks != IntPtr.Zero)
        {
          Unmanaged.Free(blocks, blockArrayLength * 4);
          blockArrayLength = 0;
          blocks = null;
        }

        disposedValue = true;
      }
    }

    ~BlockChunk()
    {
      Dispose(false);
    }

    /// <summary>
    /// Suppressing finalization after the explicit free stops the finalizer from running a second,
    /// redundant Dispose.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Sets the initial capacity in Init and the growth step used by both add methods.
    /// </summary>
    public const int MaxBlocksInObject = 1024;
    /// <summary>
    /// Points to the first of blockArrayLength allocated ints. Only the first numBlocks of them
    /// hold added values.
    /// </summary>
    public unsafe int* blocks = null;
    public int blockArrayLength;
    public int numBlocks;
    /// <summary>
    /// Mins start at int.MaxValue so that the first added coordinate always replaces them.
    /// </summary>
    public int xMin = int.MaxValue;
    public int xMax;
    public int yMin = int.MaxValue;
    public int yMax;
    public int zMin = int.MaxValue;
    public int zMax;
    private bool disposedValue;
  }

  [Serializable]
  public struct UVFixes
  {
    public bool swapNegX;
    public bool swapPosX;
    public bool swapNegY;
    public bool swapPosY;
    public bool swapNegZ;
    public bool swapPosZ;
    public bool flipPosX;
  }

  /// <summary>
  /// Entry i across starts, lengths and available describes one span. Every mutation touches all
  /// three lists at the same index, and Count is kept equal to their length by hand.
  /// </summary>
  private class BlocksBufferSpace
  {
    /// <summary>
    /// Appending a span that is not available sets the static BlocksBufferSpacesUpdated flag.
    /// Appending an available span leaves the flag as it was; it never clears it.
    /// </summary>
    public void Add(int start, int length, bool makeAvailable)
    {
      starts.Add(start);
      lengths.Add(length);
      available.Add(makeAvailable);
      if (!makeAvailable)
        BlocksBufferSpacesUpdated = true;
      ++Count;
    }

    /// <summary>
    /// Extends an existing span in place without changing its start. The span's availability is
    /// overwritten with the new value rather than combined with the old one.
    /// </summary>
    public void AddToLength(int index, int length, bool makeAvailable)
    {
      lengths[index] += length;
      available[index] = makeAvailable;
      if (!makeAvailable)
        BlocksBufferSpacesUpdated = true;
    }

    /// <summary>
    /// Removes the same index from all three lists, so later spans shift down by one index
    /// together.
    /// </summary>
    public void RemoveAt(int index)
    {
      starts.RemoveAt(index);
      lengths.RemoveAt(index);
      available.RemoveAt(index);
      --Count;
    }

    public List<int> starts = new List<int>();
    public List<int> lengths = new List<int>();
    public List<bool> available = new List<bool>();
    public int Count;
  }

  public enum UVType
  {
    CubeMap,
    HumanHead,
    HumanBody,
    HumanLeftArm,
    HumanRightArm,
    HumanLowerLeftArm,
    HumanLowerRightArm,
    HumanLeftLeg,
    HumanRightLeg,
    HumanLowerLeftLeg,
    HumanLowerRightLeg,
    HumanHips
  }

  /// <summary>
  /// Two minimum chunk sizes, a smaller one and a normal one. AllowSmallChunks is a public switch
  /// that can be toggled at runtime.
  /// </summary>
  private static int MinChunkSizeSmall = 3;
  private static int MinChunkSize = 5;
  public static bool AllowSmallChunks = true;
  /// <summary>
  /// Has eleven entries, the same count as effectColoursMin, effectColoursMax and effectSpecGloss,
  /// so all four tables can be read with one shared effect index.
  /// </summary>
  public static readonly float[] VoxelEffectSubtractStrengths = { 0, 0, 0.5f, 0.5f, 0.5f, 0, 0, 0.5f, 0.5f, 0, 0.5f };

  /// <summary>
  /// Pairs entry by entry with effectColoursMax. Alpha is 0.5 in every entry of both tables except
  /// entry 4 of the max table, which has 0.85.
  /// </summary>
  public static readonly Color[] effectColoursMin =
  {
    new(0f, 0f, 0f, 0.5f), new(0.9f, 0f, 0f, 0.5f), new(0.15f, 0f, 0.1f, 0.5f), new(0.85f, 0f, 0.05f, 0.5f),
    new(0.08f, 0.06f, 0.06f, 0.5f), new(0f, 0f, 0.9f, 0.5f), new(0f, 0.9f, 0f, 0.5f), new(0.1f, 0f, 0.85f, 0.5f),
    new(0.1f, 0.85f, 0f, 0.5f), new(0.65f, 0.321f, 0f, 0.5f), new(0.68f, 0.55f, 0.2f, 0.5f)
  };

  public static readonly Color[] effectColoursMax =
  {
    new(0f, 0f, 0f, 0.5f),
    new(1f, 0f, 0f, 0.5f),
    new(0.5f, 0.1f, 0.4f, 0.5f),
    new(1f, 0.1f, 0.3f, 0.5f),
    new(0.1f, 0.08f, 0.08f, 0.85f),
    new(0f, 0f, 1f, 0.5f),
    new(0f, 1f, 0f, 0.5f),
    new(0.1f, 0.05f, 1, 0.5f),
    new(0.1f, 1, 0.05f, 0.5f),
    new(0.874f, 0.451f, 0.035f, 0.5f),
    new(0.9f, 0.6f, 0.25f, 0.5f)
  };

  public static readonly Vector2[] effectSpecGloss =
  {
    new(0f, 0f),
    new(0.09f, 0.06f),
    new(0.07f, 0.04f),
    new(0.08f, 0.05f),
    new(0.07f, 0.04f),
    new(0.09f, 0.06f),
    new(0.09f, 0.06f),
    new(0.08f, 0.05f),
    new(0.08f, 0.05f),
    new(0.09f, 0.06f),
    new(0.08f, 0.05f)
  };

  private static readonly Color32 ColorWhite = new(255, 255, 255, 255);
  private static Voronoi voronoi = new();
  /// <summary>
  /// Keyed by double, with initial capacity 50, and maps a key to a reusable BlockChunk.
  /// </summary>
  private static Dictionary<double, BlockChunk> voronoiGroups = new(50);
  public static float ExplosionForceMin = 0f, ExplosionForceMax = 0f;
  public static Vector3 ExplosionPosition = new();
  public static float ExplosionRadius = 2f;
  public static float ExplosionUpwardsModifier = 0f;
  /// <summary>
  /// Thirteen mesh slots, with a parallel thirteen-entry flag array that records which slots have
  /// been created.
  /// </summary>
  public static Mesh[] CommonVoxelTypeMeshes = new Mesh[13];
  public static bool[] CommonVoxelTypeMeshesCreated = new bool[13];
  public static List<VoxelElement> NewClones = new(10);
  private static Transform CacheVoxelElementObjectsParent = null;
  private static int CacheVoxelElementObjectsAddedLastFrame = 0;
  private static int CacheVoxelElementObjectsCount = 0;
  /// <summary>
  /// A queue of VoxelElement objects, starting at capacity 100, together with a count and a
  /// per-frame added counter.
  /// </summary>
  private static Queue<VoxelElement> CacheVoxelElementObjects = new(100);

  /// <summary>
  /// Sized 1024 to match MaxBlockGroupsArrayLength. ConnectionGroupsNotNull is sized 64 to match
  /// ConnectionGroups.
  /// </summary>
  private static bool[] touchingGroup = new bool[1024];
  private static bool[] ConnectionGroupsNotNull = new bool[64];

  private static unsafe int* GroupsBlocksAreIn = null;

  private static int lastUsedPalette = -1;
  private static byte lastUsedBlockType = 0;
  private static Color32 lastUsedBlockColour = Color.white;
  private static Vector2 Vector2Zero = new();
  /// <summary>
  /// Maps a GameObject to its VoxelElement component.
  /// </summary>
  public static Dictionary<GameObject, VoxelElement> VoxelElementsMap = new();
  private static bool IsInRecreationLoop = false;
  private static float LastModifiedResetTime = -10f;
  /// <summary>
  /// Two recreate lists, a primary and an alternate, plus a flag that records whether the alternate
  /// list holds anything.
  /// </summary>
  private static List<VoxelElement> VoxelElementsToRecreate = new();
  private static List<VoxelElement> VoxelElementsToRecreateAlt = new();
  private static bool HasVoxelElementInAltRecreateList = false;
  private static List<VoxelElement> VoxelElementsToRegenerate = new();
  private static List<VoxelElement> VoxelElementsToResetModified = new();
  public static List<VoxelElement> VoxelElementsDissolving = new();
  private static List<VoxelElement> AllVoxelElements = new();
  private static int AllVoxelElementsUpdateIndex = 0;
  private static Vector3[] NetSendWeaponLocalData = new Vector3[4];

  /// <summary>
  /// Unmanaged scratch buffers held in statics, with a tracked length for bnlReturnBlocks.
  /// </summary>
  private static unsafe int* bnlReturnBlocks = null;
  private static int bnlReturnBlocksLength = 0;
  private static unsafe int* hitBlocksCache = null;

  /// <summary>
  /// A fixed array of 55000 squared magnitudes. It is preallocated once and not resized here.
  /// </summary>
  private static float[] sqrMagnitudes = new float[55000];

  public static bool HasBlocksBuffer = false;
  private static VoxelElement.BlocksBufferSpace BlocksBufferSpaces = new VoxelElement.BlocksBufferSpace();
  /// <summary>
  /// Two registration flags, one for each of the two slots in BlockEmptyOuterIndices.
  /// </summary>
  public static bool[] BlockEmptyOuterIndicesRegistered = new bool[2];
  public static ushort[][] BlockEmptyOuterIndices = new ushort[2][];

  public static bool BlocksBufferSpacesUpdated = false;
  public static int BlocksBufferAllocated = 0;

  public static bool GlobalsInitialised = false;
  /// <summary>
  /// Tracked lengths for the global vertex, UV, UV2, colour and triangle lists, all starting at 0
  /// until globals are initialised.
  /// </summary>
  public static int GlobalVertexListLength = 0;
  public static int GlobalUVListLength = 0;
  public static int GlobalUV2ListLength = 0;
  public static int GlobalColourListLength = 0;
  public static int GlobalTriangleListLength = 0;

  private static int NumSeparateGroups = 0;
  /// <summary>
  /// Sixty-four connection groups. NumSeparateGroups starts at 0.
  /// </summary>
  private static BlockChunk[] ConnectionGroups = new BlockChunk[64];
  private static int MaxBlockGroupsArrayLength = 1024;
  /// <summary>
  /// BlockGroups and BlockGroupsUtilised are parallel arrays of length MaxBlockGroupsArrayLength.
  /// BlockGroupsArrayLength starts at 0.
  /// </summary>
  private static BlockChunk[] BlockGroups = new BlockChunk[MaxBlockGroupsArrayLength];
  private static bool[] BlockGroupsUtilised = new bool[MaxBlockGroupsArrayLength];
  private static int BlockGroupsArrayLength = 0;
  private static int[] ConnectionCache = new int[14];
  private static int vertIndex = 0;
  private static int indexIndex = 0;

  /// <summary>
  /// One Vector4 per face, in the face order given by the inline comments. Negative z or w entries
  /// appear where a face's mapping runs in the reverse direction.
  /// </summary>
  public static Vector4[] BasicCubeMapUV =
  {
    new(0.625f, 0, -0.25f, 0.25f), //neg X
    new(0.625f, 0.25f, -0.25f, 0.25f), //pos X
    new(0.625f, 0.75f, -0.25f, -0.25f), //neg Y
    new(0.625f, 1, -0.25f, -0.25f), //pos Y
    new(0.875f, 0.25f, -0.25f, 0.25f), //neg Z
    new(0.125f, 0.25f, 0.25f, 0.25f) //pos Z
  };

  /// <summary>
  /// Six entries, the same count as BasicCubeMapUV. The UVType enum has twelve members, one for
  /// each of the twelve UV tables declared here.
  /// </summary>
  public static Vector4[] HumanHeadUV =
  {
    new(0.3764036f, 0.01377079f, 0.2577205f, 0.23831832f),
    new(0.6341241f, 0.2521020f, -0.2577209f, 0.2462950f),
    new(0.6341005f, 0.4984094f, -0.25769728f, 0.23837322f),
    new(0.6341005f, 0.9831323f, -0.25769278f, -0.24634969f),
    new(0.8724815f, 0.2520772f, -0.23835742f, 0.2463198f),
    new(0.1380699f, 0.2521020f, 0.23833331f, 0.24630642f)
  };

  public static Vector4[] HumanBodyUV =
  {
    new(0.3106068f, 0.6353741f, -0.1728507f, 0.2150366f),
    new(0.3104901f, 0.8504107f, -0.1729142f, 0.1344968f),
    new(0.4450181f, 0.6354703f, 0.1727483f, 0.2149404f),
    new(0.3106068f, 0.6353741f, -0.1725636f, -0.1347860f),
    new(0.445018f, 0.6353741f, -0.1344112f, 0.2150366f),
    new(0.1379117f, 0.635342f, -0.1345625f, 0.2150687f)
  };

  public static Vector4[] HumanUpperLeftArmUV =
  {
    new(0.5332277f, 0.3420486f, -0.1443908f, -0.04813045f),
    new(0.3405303f, 0.3906311f, 0.04873383f, 0.04891968f),
    new(0.5332604f, 0.390526f, -0.1439962f, 0.04902482f),
    new(0.5332277f, 0.3420486f, 0.04813004f, 0.04837221f),
    new(0.5332277f, 0.3420486f, -0.144358f, 0.04847735f),
    new(0.5340167f, 0.4887128f, -0.1447525f, -0.04916203f)
  };

  public static Vector4[] HumanUpperRightArmUV =
  {
    new(0.5887170f, 0.188392f, -0.1462750f, -0.04859024f),
    new(0.3939481f, 0.2374812f, 0.04896879f, 0.04872382f),
    new(0.5889031f, 0.2374210f, -0.1459862f, 0.04878408f),
    new(0.5887170f, 0.188392f, 0.04872406f, 0.04896873f),
    new(0.5887170f, 0.188392f, -0.1459861f, 0.04902899f),
    new(0.5886143f, 0.1398016f, -0.1462753f, -0.04883498f)
  };

  public static Vector4[] HumanLowerLeftArmUV =
  {
    new(0.5360563f, 0.2930812f, 0.04882169f, 0.04645646f),
    new(0.5847960f, 0.2929954f, 0.1592425f, 0.04626203f),
    new(0.7448102f, 0.4358017f, 0.04865766f, -0.04662788f),
    new(0.5856495f, 0.4360821f, 0.1588774f, -0.04724312f),
    new(0.5856495f, 0.4360821f, 0.1592467f, 0.04845953f),
    new(0.5852658f, 0.3889086f, 0.1587727f, -0.04965115f)
  };

  public static Vector4[] HumanLowerRightArmUV =
  {
    new(0.8543995f, 0.08846205f, -0.0501442f, 0.04782695f),
    new(0.8042837f, 0.08843225f, -0.1636834f, 0.04775989f),
    new(0.5927139f, 0.1862799f, 0.04788637f, -0.05008775f),
    new(0.8040000f, 0.2342583f, -0.1635468f, -0.04788750f),
    new(0.8040000f, 0.2342583f, -0.1636453f, 0.05014777f),
    new(0.8041082f, 0.1864033f, -0.1635079f, -0.05021113f)
  };

  public static Vector4[] HumanUpperLeftLegUV =
  {
    new(0.2143059f, 0.3206446f, -0.05430639f, 0.1734458f),
    new(0.05606324f, 0.5444521f, 0.05422503f, -0.05036753f),
    new(0.05606324f, 0.3221092f, 0.05422503f, 0.1719754f),
    new(0.05606324f, 0.2724795f, 0.05422503f, 0.04889166f),
    new(0.006433672f, 0.3221092f, 0.04962957f, 0.1727133f),
    new(0.15999950f, 0.3206388f, -0.04971122f, 0.1734457f)
  };

  public static Vector4[] HumanUpperRightLegUV =
  {
    new(0.8649859f, 0.7051567f, -0.05401051f, 0.1718565f),
    new(0.7075973f, 0.9264355f, 0.05393887f, -0.04936779f),
    new(0.7075973f, 0.7052656f, 0.05393887f, 0.1718020f),
    new(0.7075973f, 0.6558979f, 0.05393887f, 0.04936773f),
    new(0.6582295f, 0.7052656f, 0.04936779f, 0.1718020f),
    new(0.8109756f, 0.7052112f, -0.04943943f, 0.1718565f)
  };

  public static Vector4[] HumanLowerLeftLegUV =
  {
    new(0.1853023f, 0.2245972f, -0.04704306f, -0.04488321f),
    new(0.1853554f, 0.1796428f, 0.1619848f, -0.04711409f),
    new(0.3472341f, 0.2245972f, 0.04488298f, 0.0470428f),
    new(0.1853023f, 0.2245972f, 0.1619318f, 0.0470428f),
    new(0.1853023f, 0.2245972f, 0.1619848f, -0.04495437f),
    new(0.1853023f, 0.2716400f, 0.1619318f, 0.04488319f)
  };

  public static Vector4[] HumanLowerRightLegUV =
  {
    new(0.9452378f, 0.6003127f, 0.04845881f, -0.04623401f),
    new(0.9454656f, 0.5541507f, -0.1665772f, -0.04838657f),
    new(0.7784327f, 0.6003126f, -0.04623419f, 0.04845881f),
    new(0.9452378f, 0.6003127f, -0.1668050f, 0.0484587f),
    new(0.9452378f, 0.6003127f, -0.1665773f, -0.04616201f),
    new(0.9452378f, 0.6487714f, -0.1668050f, 0.04623401f)
  };

  /// <summary>
  /// This is the last of the eleven human tables. Like all the others, it holds exactly six Vector4
  /// entries.
  /// </summary>
  public static Vector4[] HumanHipsUV =
  {
    new(0.1340669f, 0.08147838f, -0.1309517f, 0.04047816f),
    new(0.1340669f, 0.1219565f, -0.1309517f, 0.07797626f),
    new(0.2120431f, 0.08147838f, 0.1309517f, 0.04047816f),
    new(0.1340669f, 0.08147838f, -0.1309517f, -0.07797609f),
    new(0.1340669f, 0.08147838f, 0.07797618f, 0.04047816f),
    new(0.4209711f, 0.08147838f, -0.07797632f, 0.04047816f)
  };
}
