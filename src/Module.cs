/*
 * Describes one placeable level piece: its exits, a square grid of tile types for its base level
 * with optional stacked grids above and below, and runtime-only state such as floor, room index,
 * room flags and enemies that is not saved. OnValidate keeps the editor data consistent. It snaps
 * the object to a 5-unit grid, normalises exit directions and sizes each level's grid to size*size
 * cells with an odd size. SetupExitsForRotation and SetupTilesForRotation bake the object's
 * current rotation into exit directions and tile grids, and calling either a second time rotates
 * again. The coroutines CreateDecoration and CreatePostNavmeshObject spawn Addressables content at
 * the module origin and raise a busy flag while they wait. They also register the spawned
 * ObjectVisibility components with the module's PortalCullingRoom.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// SelectionBase makes a Scene view click on any child select this module object instead.
/// </summary>
[SelectionBase]
public class Module : MonoBehaviour
{
    /// <summary>
    /// Matches the 13 TileType values 0 to 12 and the length of TileTypeColours.
    /// </summary>
    public const int NumTileTypes = 13;

    /// <summary>
    /// Values are stored in the tile arrays and also index TileTypeColours, so a new value needs a
    /// matching colour entry and a larger NumTileTypes.
    /// </summary>
    public enum TileType
    {
        Blank = 0,
        Room = 1,
        Door = 2,
        Corridor = 3,
        Wall = 4,
        LevelEdge = 5,
        SpecialRed = 6,
        SpecialGreen = 7,
        SpecialGreenWall = 8,
        SpecialRed20 = 9,
        SpecialRed40 = 10,
        SpecialRed60 = 11,
        SpecialRed80 = 12,
    }

    /// <summary>
    /// Positions are local to the module and go through TransformPoint in the gizmo; directions are
    /// normalised by OnValidate and rotated in place by SetupExitsForRotation.
    /// </summary>
    public ModuleExit[] exits = new ModuleExit[0];
    [HideInInspector]
    public Vector3 axis = -Vector3.right;
    /// <summary>
    /// Level 0 grid of size*size cells, read as index x*size + z by SetupTilesForRotation.
    /// </summary>
    public TileType[] tileTypes = new TileType[0];
    /// <summary>
    /// Holds numExtraLevels grids back to back; level n (n &gt;= 1) starts at (n-1)*size*size.
    /// OnValidate sets it to null when numExtraLevels is 0.
    /// </summary>
    public TileType[] tileTypesLevels = new TileType[0];
    /// <summary>
    /// Holds numExtraLevelsUnder grids back to back with the deepest level first: with 3 levels
    /// under and size 5, level -1 starts at (3-1)*25 = 50 and level -3 at 0. OnValidate sets it to
    /// null when numExtraLevelsUnder is 0.
    /// </summary>
    public TileType[] tileTypesLevelsUnder = new TileType[0];
    /// <summary>
    /// Edge length of every tile grid; OnValidate caps it at 99 and bumps even values to the next
    /// odd one.
    /// </summary>
    public int size = 5;
    /// <summary>
    /// Level edited by the two context-menu tile tools; negative values address the levels under.
    /// </summary>
    public int showLevel = 0;
    public bool straight = false;
    public int numExtraLevels = 0;
    public int numExtraLevelsUnder = 0;

    /// <summary>
    /// NonSerialized fields are not saved with the object, so they start at their initialisers; -1
    /// here marks an unset floor.
    /// </summary>
    [System.NonSerialized]
    public int levelFloor = -1;
    [System.NonSerialized]
    public Vector3 levelPosition;

    [System.NonSerialized]
    public Color32 fogColour = new Color32(0, 0, 0, 0);
    [System.NonSerialized]
    public bool doneFog = false;

    /// <summary>
    /// -1 means no room index has been assigned.
    /// </summary>
    [System.NonSerialized]
    public int roomIndex = -1;

    public List<Vector3> exitLevelPositions = new List<Vector3>(8);

    public GameObject[] prePathfindingOnly;
    public GameObject[] postPathfindingOnly;

    public bool[] exitEndCaps;

    public Transform specialStartPosition;
    public Transform[] specialStartPositionCoops;
    public Transform specialExitPosition;
    public Transform specialStartPosition2;

    public Transform resetPosition;

    public BoxVolume boxVolume;

    public ModuleDecoration[] decorationOptions = null;
    public string[] decorationOptionPaths;
    public bool forceNavmeshInclude = false;
    public GameObject postNavmeshObject = null;
    public AssetReference postNavmeshObjectRef = null;
    public GameObject deletePostNavmeshObject = null;

    public SoundOcclusionZone soundOcclusionZone;

    public Transform[] challengeSpawnPoints;
    public int disallowChallengeType = -1;

    [System.NonSerialized]
    public ModuleDecorationData currentDecorationData;
    [System.NonSerialized]
    public ModuleDecorationParent decorationParent;

    [System.NonSerialized]
    public EnemyTriggerZone enemyTriggerZone;

    [System.NonSerialized]
    public List<Enemy> enemies = new List<Enemy>();

    [System.NonSerialized]
    public bool isShop = false;
    [System.NonSerialized]
    public bool isStartingRoom = false;
    [System.NonSerialized]
    public bool isBossRoom = false;
    [System.NonSerialized]
    public bool isChallengeRoom = false;
    [System.NonSerialized]
    public bool isShardLordRoom = false;
    [System.NonSerialized]
    public bool isCaptiveRoom = false;
    [System.NonSerialized]
    public bool isStairs = false;

    /// <summary>
    /// -1 means unset.
    /// </summary>
    [System.NonSerialized]
    public int specialRoomConnectedFromIndex = -1;

    /// <summary>
    /// True only while CreateDecoration runs, so polling it tells when the spawned decoration is in
    /// place.
    /// </summary>
    [System.NonSerialized]
    public bool creatingDecoration = false;
    /// <summary>
    /// True only while CreatePostNavmeshObject runs.
    /// </summary>
    [System.NonSerialized]
    public bool creatingPostNavmeshObject = false;

    /// <summary>
    /// Written only by OnValidate and exposed read-only through TwoWayStraight.
    /// </summary>
    [SerializeField, HideInInspector]
    bool twoWayStraight = false;
    public bool TwoWayStraight { get { return twoWayStraight; } }

    /// <summary>
    /// Indexed by (int)TileType, so its order must follow the enum. Entries from Blank through
    /// LevelEdge have alpha 0.4 and the special ones alpha 1.
    /// </summary>
    public static Color[] TileTypeColours = new Color[(int)TileType.SpecialRed80 + 1]
    {
		// Blank
		new Color(1, 1, 1, 0.4F),
		// Gameplay
		new Color(1, 0, 0, 0.4F), // Room
		new Color(0, 1, 0, 0.4F), // Door
		new Color(0, 1, 1, 0.4F), // Corridor
		new Color(1, 1, 0, 0.4F), // Wall
		new Color(0.3F, 0.3F, 0.3F, 0.4F), // Level Edge
		new Color(0.5F, 0, 0, 1), // Special Red
		new Color(0, 0.5F, 0, 1), // Special Green
		new Color(0.5F, 1, 0, 1), // Special Green Wall
		new Color(0.95F, 0, 0, 1), // Special Red 20
		new Color(0.85F, 0, 0, 1), // Special Red 40
		new Color(0.65F, 0, 0, 1), // Special Red 60
		new Color(0.75F, 0, 0, 1), // Special Red 80
    };

    #region MonoBehaviour
    /// <summary>
    /// Registers the zone and each of its contained portals with SoundOcclusionManager. A missing
    /// zone skips everything, and a null portal array skips only the portals.
    /// </summary>
    void Awake()
    {
        if (soundOcclusionZone)
        {
            SoundOcclusionManager.AddZone(soundOcclusionZone);

            if (soundOcclusionZone.containedPortals != null)
            {
                for (int i = 0; i < soundOcclusionZone.containedPortals.Length; ++i)
                {
                    SoundOcclusionManager.AddPortal(soundOcclusionZone.containedPortals[i]);
                }
            }
        }
    }

    // On validate indicates that a code or inspector property has changed.
    void OnValidate()
    {
        // Runs on each validate, so x and z stay on multiples of 5 after any inspector change.
        SnapToGrid();

        // Simplify two-way straights
        if (exits.Length == 2)
        {
            // True when the two exits line up on x or z; for example, exits at (0,0,-2) and
            // (0,0,2) share x = 0. Exact float equality is used, so the coordinates must match
            // exactly.
            twoWayStraight = exits[0].position.x == exits[1].position.x || exits[0].position.z == exits[1].position.z;
        }

        // Validate exits directions
        for (int i = 0, imax = exits.Length; i < imax; ++i)
        {
            // A zero direction cannot be normalised to a unit vector, so it is first replaced by
            // +x.
            if (exits[i].direction.magnitude == 0)
            {
                exits[i].direction.x = 1;
            }
            exits[i].direction.Normalize();
        }

        // Validate tile types
        if (tileTypes == null)
        {
            // A missing grid is rebuilt with every cell set to Room.
            tileTypes = new TileType[size * size];
            for (int i = 0; i < tileTypes.Length; ++i)
            {
                tileTypes[i] = TileType.Room;
            }
        }
        else if (tileTypes.Length != size * size)
        {
            // Array.Resize keeps existing cells in flat order and fills added cells with Blank
            // (value 0); cells are not moved to new row positions.
            System.Array.Resize(ref tileTypes, size * size);
        }

        // The cap is applied after the resize above.
        if (size > 99)
        {
            size = 99;
        }

        // Odd numbers only
        if (size % 2 == 0)
        {
            // An even size such as 6 becomes 7, and the grid is resized to 49 cells.
            size++;
            System.Array.Resize(ref tileTypes, size * size);
        }

        if (numExtraLevels == 0)
        {
            // The upper-levels array is dropped entirely, so TileTypesForLevel returns null for
            // positive levels.
            tileTypesLevels = null;
        }
        else if (tileTypesLevels == null)
        {
            // New upper levels start with every cell set to Room.
            tileTypesLevels = new TileType[numExtraLevels * size * size];
            for (int i = 0; i < tileTypesLevels.Length; ++i)
            {
                tileTypesLevels[i] = TileType.Room;
            }
        }
        else if (tileTypesLevels.Length != numExtraLevels * size * size)
        {
            // Existing upper-level cells keep their flat positions; added cells become Blank.
            System.Array.Resize(ref tileTypesLevels, numExtraLevels * size * size);
        }

        // Levels under
        if (numExtraLevelsUnder == 0)
        {
            // This is the last block of OnValidate, so the return only skips the under-level
            // sizing.
            tileTypesLevelsUnder = null;
            return;
        }

        if (tileTypesLevelsUnder == null)
        {
            tileTypesLevelsUnder = new TileType[numExtraLevelsUnder * size * size];
            for (int i = 0; i < tileTypesLevelsUnder.Length; ++i)
            {
                tileTypesLevelsUnder[i] = TileType.Room;
            }
        }
        else if (tileTypesLevelsUnder.Length != numExtraLevelsUnder * size * size)
        {
            System.Array.Resize(ref tileTypesLevelsUnder, numExtraLevelsUnder * size * size);
        }
    }

    /// <summary>
    /// Returns the whole backing array for a level, not a slice. For nonzero levels, the caller
    /// must add the offset that the other overload returns.
    /// </summary>
    public TileType[] TileTypesForLevel(int level)
    {
        if (level == 0)
        {
            return tileTypes;
        }
        else if (level > 0)
        {
            return tileTypesLevels;
        }

        return tileTypesLevelsUnder;
    }

    /// <summary>
    /// Example with size 5 and numExtraLevelsUnder 2: level 2 gives offset 25 into tileTypesLevels,
    /// level -2 gives 0 and level -1 gives 25 into tileTypesLevelsUnder, and level 0 gives 0.
    /// </summary>
    public TileType[] TileTypesForLevel(int level, out int offset)
    {
        if (level < 0)
        {
            // Indexing level -1, -2, -3, ...
            offset = (numExtraLevelsUnder + level) * size * size;
        }
        else
        {
            // Indexing level 0, 1, 2, 3, ...
            offset = (level > 0 ? level - 1 : level) * size * size;
        }

        if (level == 0)
        {
            return tileTypes;
        }
        else if (level > 0)
        {
            return tileTypesLevels;
        }

        return tileTypesLevelsUnder;
    }

    /// <summary>
    /// index is the cell within one size*size grid; the level's grid offset is added here with the
    /// same formulas as TileTypesForLevel.
    /// </summary>
    public TileType GetTileType(int level, int index)
    {
        TileType[] tileTypes = TileTypesForLevel(level);

        if (level > 0)
        {
            return tileTypes[(level - 1) * size * size + index];
        }
        else if (level < 0)
        {
            return tileTypes[(numExtraLevelsUnder + level) * size * size + index];
        }

        return tileTypes[index];
    }

    /// <summary>
    /// Coroutine; decorationOptions must be non-empty. The choice comes from levelRNG, and the same
    /// levelRNG is then passed to DestroyPropsRandomly.
    /// </summary>
    public IEnumerator CreateDecoration(LevelRNG levelRNG)
    {
        creatingDecoration = true;

        // create decoration
        var moduleDecoration = decorationOptions[levelRNG.Range(0, decorationOptions.Length)];
        var asyncDecoration = Addressables.InstantiateAsync(moduleDecoration.moduleDecorationRef, transform.position, transform.rotation);
        // Polls once per frame until the Addressables instantiation finishes.
        while (!asyncDecoration.IsDone) { yield return null; }
        var decorationObject = asyncDecoration.Result;
        currentDecorationData = decorationObject.GetComponent<ModuleDecorationData>();

        Transform parentDecoration = decorationObject.transform;
        // Parenting and then zeroing the local pose pins the decoration to the module's origin and
        // rotation.
        parentDecoration.parent = transform;
        parentDecoration.localPosition = Vector3.zero;
        parentDecoration.localRotation = Quaternion.identity;

        decorationParent = decorationObject.GetComponent<ModuleDecorationParent>();
        if (decorationParent)
        {
            decorationParent.DestroyPropsRandomly(levelRNG);
        }

        ObjectVisibility[] childrenObjectVis = decorationObject.GetComponentsInChildren<ObjectVisibility>();
        PortalCullingRoom culling = GetComponent<PortalCullingRoom>();
        if (culling)
        {
            // Each spawned ObjectVisibility takes the bounds of the room's first contained object
            // before being added, so the new objects share that object's bounds for culling.
            if (culling.containedObjects.Count > 0)
            {
                for (int i = 0, imax = childrenObjectVis.Length; i < imax; ++i)
                {
                    childrenObjectVis[i].objectBounds = culling.containedObjects[0].objectBounds;
                }
            }

            culling.AddObjects(childrenObjectVis);
        }

        // Hide the decoration volume
        if (boxVolume)
        {
            // The decoration volume is switched off once a decoration has been spawned.
            boxVolume.gameObject.SetActive(false);
        }

        // Forces a full garbage collection each time a decoration is created.
        System.GC.Collect();

        creatingDecoration = false;
    }

    /// <summary>
    /// Coroutine: first destroys deletePostNavmeshObject, then spawns postNavmeshObjectRef at the
    /// module origin only when its runtime key is valid. The culling setup matches
    /// CreateDecoration.
    /// </summary>
    public IEnumerator CreatePostNavmeshObject()
    {
        creatingPostNavmeshObject = true;
        if (deletePostNavmeshObject != null)
        {
            Destroy(deletePostNavmeshObject);
            deletePostNavmeshObject = null;
        }

        if (postNavmeshObjectRef != null && postNavmeshObjectRef.RuntimeKeyIsValid())
        {
            var handle = Addressables.InstantiateAsync(postNavmeshObjectRef, transform.position, transform.rotation);
            // Stops waiting when the handle completes or is no longer valid.
            while (handle.IsValid() && !handle.IsDone) { yield return null; }
            var postNavmeshModel = handle.Result;
            Transform postNavmesh = postNavmeshModel.transform;
            postNavmesh.SetParent(this.transform);
            postNavmesh.localPosition = Vector3.zero;
            postNavmesh.localRotation = Quaternion.identity;

            ObjectVisibility[] childrenObjectVis = postNavmeshModel.GetComponentsInChildren<ObjectVisibility>();
            PortalCullingRoom culling = GetComponent<PortalCullingRoom>();
            if (culling)
            {
                if (culling.containedObjects.Count > 0)
                {
                    for (int i = 0, imax = childrenObjectVis.Length; i < imax; ++i)
                    {
                        childrenObjectVis[i].objectBounds = culling.containedObjects[0].objectBounds;
                    }
                }

                culling.AddObjects(childrenObjectVis);
            }

            System.GC.Collect();
        }

        creatingPostNavmeshObject = false;
    }
    #endregion

    public void SetupEnemyTrigger()
    {
    }

    /// <summary>
    /// Returns only active CrystalCrabSwap components on this object and its children, in a new
    /// list on each call.
    /// </summary>
    public List<CrystalCrabSwap> GetCrabSwapList()
    {
        List<CrystalCrabSwap> crabList = new List<CrystalCrabSwap>();
        GetComponentsInChildren<CrystalCrabSwap>(false, crabList);

        return crabList;
    }

    /// <summary>
    /// Swaps the first BeneathChallengeChest found under the module for a spawned chestPrefab when
    /// a challenge room is given. Otherwise it just removes that chest, and with no chest present
    /// it does nothing.
    /// </summary>
    public IEnumerator SetupChallengeChests(ChallengeRoom challengeRoom, AssetReference chestPrefab)
    {
        BeneathChallengeChest chest = GetComponentInChildren<BeneathChallengeChest>();
        if (chest)
        {
            if (challengeRoom != null)
            {
                // The replacement takes the placeholder's world position, rotation and parent.
                var handle = Addressables.InstantiateAsync(chestPrefab, chest.transform.position, chest.transform.rotation, chest.transform.parent);
                while (handle.IsValid() && !handle.IsDone) { yield return null; }
                var newChest = handle.Result.GetComponent<BeneathChallengeChest>();

                // Remove the placeholder
                GameObject.Destroy(chest.gameObject);

                chest = newChest;
                // challengeRoom then points at the spawned chest, not the destroyed placeholder.
                challengeRoom.chest = chest;
            }
            else
            {
                GameObject.Destroy(chest.gameObject);
            }
        }
    }

    /// <summary>
    /// Snaps x and z down to the nearest multiple of 5 at or below and leaves y alone: x = 12.3
    /// gives floor(2.46)*5 = 10, and x = -1 gives floor(-0.2)*5 = -5.
    /// </summary>
    [ContextMenu("Snap To Grid")]
    void SnapToGrid()
    {
        Vector3 position = transform.position;
        position.x = Mathf.Floor(position.x * 0.2F) * 5;
        position.z = Mathf.Floor(position.z * 0.2F) * 5;
        transform.position = position;
    }

    /// <summary>
    /// Overwrites the showLevel grid with a copy of level 0. The first out offset is discarded, and
    /// only the showLevel offset is used; with showLevel 0 the grid is copied onto itself.
    /// </summary>
    [ContextMenu("CopyTilesFrom0ToShowLevel")]
    void CopyTilesFrom0ToN2()
    {
        int offset = 0;
        TileType[] baseTiles = TileTypesForLevel(0, out offset);
        TileType[] copyTo = TileTypesForLevel(showLevel, out offset);
        for (int i = 0; i < baseTiles.Length; ++i)
        {
            copyTo[offset + i] = baseTiles[i];
        }
    }

    /// <summary>
    /// Turns every non-Blank cell of the showLevel grid into Wall and leaves Blank cells as they
    /// are.
    /// </summary>
    [ContextMenu("Make All ShowLevel Tiles Walls")]
    void MakeAllCShowLevelTilesWalls()
    {
        int offset = 0;
        TileType[] baseTiles = TileTypesForLevel(showLevel, out offset);
        for (int i = 0; i < size * size; ++i)
        {
            if (baseTiles[offset + i] != TileType.Blank)
            {
                baseTiles[offset + i] = TileType.Wall;
            }
        }
    }

    /// <summary>
    /// Applies the current world rotation to each exit direction in place; a second call applies
    /// the rotation again.
    /// </summary>
    public void SetupExitsForRotation()
    {
        for (int i = 0; i < exits.Length; ++i)
        {
            exits[i].direction = transform.rotation * exits[i].direction;
        }
    }

    /// <summary>
    /// Creates an empty child at the module origin as the reset point, only when none is assigned.
    /// </summary>
    public void SetupResetPoint()
    {
        if (resetPosition == null)
        {
            GameObject go = new GameObject();
            go.transform.SetParent(transform);
            go.transform.localPosition = Vector3.zero;

            resetPosition = go.transform;
        }
    }

    /// <summary>
    /// For every level from the deepest under-level to the top extra level, rewrites that level's
    /// grid so it matches transform.forward. A second call rotates the already rotated grids again.
    /// </summary>
    public void SetupTilesForRotation()
    {
        for (int level = -numExtraLevelsUnder; level <= numExtraLevels; ++level)
        {
            // A fresh buffer, so writes never disturb cells still to be read. It is sized from
            // tileTypes, which OnValidate keeps at size*size.
            TileType[] copyTo = new TileType[tileTypes.Length];
            TileType[] copyFrom = level == 0 ? tileTypes : (level > 0 ? tileTypesLevels : tileTypesLevelsUnder);
            int offset = 0;
            // Same offsets as TileTypesForLevel; level 0 keeps offset 0.
            if (level < 0)
            {
                offset = (numExtraLevelsUnder + level) * size * size;
            }
            else if (level > 0)
            {
                offset = (level > 0 ? level - 1 : level) * size * size;
            }

            Vector3 forward = transform.forward;
            // Facing +x: rows run from z = size-1 down, each reading x upward. With size 3, cells
            // 0, 1 and 2 come from source 2, 5 and 8, and cell 3 from source 1.
            if (forward.x > 0.1f)
            {
                int xMin = 0,
                    xMax = size,
                    zMin = 0,
                    zMax = size;
                int cell = 0;
                for (int z = zMax - 1; z >= zMin; --z)
                {
                    for (int x = xMin; x < xMax; ++x)
                    {
                        copyTo[cell] = copyFrom[offset + x * size + z];
                        ++cell;
                    }
                }
            }
            else if (forward.z < -0.1f)
            {
                // Facing -z reads x and z both descending, which reverses the grid: with size 3,
                // cell 0 gets source 8 and cell 8 gets source 0.
                int xMin = 0,
                    xMax = size,
                    zMin = 0,
                    zMax = size;
                int cell = 0;
                for (int x = xMax - 1; x >= xMin; --x)
                {
                    for (int z = zMax - 1; z >= zMin; --z)
                    {
                        copyTo[cell] = copyFrom[offset + x * size + z];
                        ++cell;
                    }
                }
            }
            else if (forward.x < -0.1f)
            {
                // Facing -x: z ascending, x descending; with size 3, cells 0, 1 and 2 come from
                // source 6, 3 and 0.
                int xMin = 0,
                    xMax = size,
                    zMin = 0,
                    zMax = size;
                int cell = 0;
                for (int z = zMin; z < zMax; ++z)
                {
                    for (int x = xMax - 1; x >= xMin; --x)
                    {
                        copyTo[cell] = copyFrom[offset + x * size + z];
                        ++cell;
                    }
                }
            }
            else // forward.z > 0.1f
            {
                // Any other facing, including +z or a forward with small x and z, copies the grid
                // unchanged.
                int xMin = 0,
                    xMax = size,
                    zMin = 0,
                    zMax = size;
                int cell = 0;
                for (int x = xMin; x < xMax; ++x)
                {
                    for (int z = zMin; z < zMax; ++z)
                    {
                        copyTo[cell] = copyFrom[offset + x * size + z];
                        ++cell;
                    }
                }
            }

            // Level 0 swaps in the new array; other levels copy back into their own slice of the
            // shared array at the same offset.
            if (level == 0)
            {
                tileTypes = copyTo;
            }
            else if (level > 0)
            {
                System.Array.Copy(copyTo, 0, tileTypesLevels, offset, size * size);
            }
            else
            {
                System.Array.Copy(copyTo, 0, tileTypesLevelsUnder, offset, size * size);
            }
        }
    }

    void OnDrawGizmosSelected()
    {
        Transform t = transform;

        Vector3 exitLineSize = new Vector3(0.3F, 0.3F, 0.3F);
        Vector3 heightOffset = new Vector3(0f, 0.15f, 0.0f);

        for (int i = 0, imax = exits.Length; i < imax; ++i)
        {
            Gizmos.color = Color.white;
            var v0 = t.TransformPoint(exits[i].position);
            // The cube is lifted 0.15 above the exit point so it stays visible over the floor.
            Gizmos.DrawCube(v0 + heightOffset, exitLineSize);

            Gizmos.color = Color.yellow;
            // The line is 1 + offset*5 units long, for example 2 units for offset 0.2. Unlike the
            // position, the direction is not transformed.
            Gizmos.DrawLine(v0, v0 + exits[i].direction * (1 + exits[i].offset * 5.0F));
        }
    }
}
