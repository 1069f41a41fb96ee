/*
 * Holds the shared static state and nested types of the partial EntityManager. This includes the
 * spawn and sync flags, a pair of string/ushort lookup maps, appearance material tables, and the
 * weapon highlight lists. It also holds the fixed-size gold and energy pickup arrays, the
 * static-weapon mesh caches and the blood pools. WeaponAssignment records a weapon waiting to be
 * handed to a player or an enemy, and Assign finds that recipient when it is called.
 * StoredMeshData snapshots a mesh's arrays, its per-submesh triangles, its bounds and its world
 * transform.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public partial class EntityManager : MonoBehaviour
{
    /// <summary>
    /// Names at most one recipient: a nonzero playerID is checked first, and enemyID is consulted
    /// only when playerID is zero.
    /// </summary>
    public struct WeaponAssignment
    {
        public Weapon weapon;
        public ulong playerID;
        public uint enemyID;
        public bool asStore;

        public WeaponAssignment(Weapon weapon, ulong playerID, uint enemyID, bool asStore = false)
        {
            this.weapon = weapon;
            this.playerID = playerID;
            this.enemyID = enemyID;
            this.asStore = asStore;
        }

        /// <summary>
        /// Resets all four fields, whereas Assign clears only the weapon reference.
        /// </summary>
        public void Clear()
        {
            weapon = null;
            playerID = 0;
            enemyID = 0u;
            asStore = false;
        }

        /// <summary>
        /// Zero means unset for both IDs. For example, playerID 0 and enemyID 7 resolve the enemy
        /// whose object has ID 7, while both at zero hand the weapon to no one.
        /// </summary>
        public void Assign()
        {
            if (weapon != null)
            {
                if (playerID > 0)
                {
                    // The local player goes through its WeaponAttack component; every other player
                    // ID is looked up as a network player.
                    if (NetworkManager.PlayerID == playerID)
                    {
                        if (EntityManager.MainPlayer)
                        {
                            WeaponAttack weaponAttack = EntityManager.MainPlayer.GetComponent<WeaponAttack>();
                            if (weaponAttack != null)
                            {
                                // PickUpWeapon is bracketed by two SwapStoreWeapon calls, so
                                // removing either call leaves the slots swapped once.
                                if (asStore)
                                {
                                    weaponAttack.SwapStoreWeapon();
                                }

                                weaponAttack.PickUpWeapon(weapon);
                                if (asStore)
                                {
                                    weaponAttack.SwapStoreWeapon();
                                }
                            }
                        }
                    }
                    else
                    {
                        // If the network player or its model is missing, nothing happens and the
                        // weapon object is left in place.
                        NetworkManager.NetPlayer netPlayer = NetworkManager.Instance.GetNetPlayer(playerID);
                        if (netPlayer != null && netPlayer.netPlayerModel != null)
                        {
                            netPlayer.netPlayerModel.PickUpWeapon(weapon);
                        }
                    }
                }
                else if (enemyID > 0)
                {
                    GameObject gameObjectFromTNetID = EntityManager.GetGameObjectFromTNetID(enemyID);
                    Enemy enemy = null;
                    if (gameObjectFromTNetID != null)
                    {
                        enemy = gameObjectFromTNetID.GetComponent<Enemy>();
                    }

                    // Only this enemy branch destroys the weapon when no recipient is found; the
                    // player branches leave it alive.
                    if (enemy != null)
                    {
                        enemy.PickUpWeapon(weapon, true);
                    }
                    else
                    {
                        Debug.LogWarning("Could not find enemy with enemyIDToPickUp in OnNetWeaponSpawn " + enemyID);
                        UnityEngine.Object.Destroy(weapon.gameObject);
                    }
                }
            }

            // Runs on every path, including when no recipient matched. As a struct, this changes
            // only the instance Assign was called on.
            weapon = null;
        }
    }
    public enum BloodType
    {
        Normal,
        Blue,
        Green,
        Orange
    }

    public enum ImpactEffect
    {
        Dirt,
        Rock,
        Generic,
        Golem,
        CrystalEntity,
        BloodSplatter,
        MouthBlood,
        Hydra,
        Bone,
        BoneDark,
        Dust
    }

    /// <summary>
    /// These static flags are shared by all EntityManager instances and keep their values until
    /// code resets them.
    /// </summary>
    public static bool DontSyncEnemy = false;

    public static bool FirstRun = true;

    public static NetworkManager.NetPlayer LastBodyguardSpawner = null;

    public static bool EveryoneIsLooking = false;
    public static bool EveryoneIsAngryVal = false;

    public static bool EnemiesCanStartCombat = false;

    public static bool CanSpawnEnemies = true;

    public static bool CanSpawnWeapons = true;

    /// <summary>
    /// The two maps are meant as inverses of each other, so an entry added to one needs its
    /// counterpart in the other.
    /// </summary>
    public static Dictionary<string, ushort> CommonStrings = new Dictionary<string, ushort>();
    public static Dictionary<ushort, string> CommonStringsIDs = new Dictionary<ushort, string>();

    //Costume/Appearance section

    [NonSerialized]
    public static EnemyAppearance[] customAppearances = new EnemyAppearance[12];
    /// <summary>
    /// The eight material arrays below have 20 slots each, while customAppearances has 12.
    /// </summary>
    [NonSerialized]
    public static Material[] customAppearancesHeadMaterials = new Material[20];
    [NonSerialized]
    public static Material[] customAppearancesAngryMaterials = new Material[20];
    [NonSerialized]
    public static Material[] customAppearancesBlinkMaterials = new Material[20];
    [NonSerialized]
    public static Material[] customAppearancesDeadMaterials = new Material[20];
    [NonSerialized]
    public static Material[] customAppearancesWinceMaterials = new Material[20];
    [NonSerialized]
    public static Material[] customAppearancesPainMaterials = new Material[20];
    [NonSerialized]
    public static Material[] customAppearancesBodyMaterials = new Material[20];
    [NonSerialized]
    public static Material[] customAppearancesBodyNonVoxelMaterials = new Material[20];

    [NonSerialized]
    public static bool hasRandomFace = false;

    private static bool _allowRandomFace = false;

    //Weapon Highlight Section

    public static Weapon[] OutlinedWeapon = new Weapon[2];

    public static WorldButton HighlightedButton = null;

    public static List<WeaponBase> HighlightedWeapons = new List<WeaponBase>(10);
    public static List<GameObject[]> HighlightedWeaponsObjects = new List<GameObject[]>(10);

    /// <summary>
    /// Starts as an empty array rather than null, so code can read its length before any highlight
    /// exists.
    /// </summary>
    private static GameObject[] HighlightObjects = new GameObject[0];
    /// <summary>
    /// Has two rows, matching the two slots of OutlinedWeapon; each inner array is null until
    /// assigned.
    /// </summary>
    private static GameObject[][] OutlineObjects = new GameObject[2][];

    private static int HighlightLayer = 0;

    //This makes sure the networked weapons get assigned correctly
    private static List<WeaponAssignment> WeaponAssignments = new List<WeaponAssignment>();

    private static List<WeaponBase> ChargedWeapons = new List<WeaponBase>();

    private static Vector3 SimpleScale = new Vector3(1.15f, 1.15f, 1.15f);
    private static Vector3 SimpleScaleChild = new Vector3(0.975f, 0.975f, 0.975f);

    //Gold Section

    public static int GoldPoolCount = 0;
    /// <summary>
    /// The arrays are fixed at 500 slots and do not grow; GoldPoolCount is the separate counter
    /// kept alongside them.
    /// </summary>
    public static Pickup[] GoldPool = new Pickup[500];

    //Energy Section

    public static int EnergyPoolCount = 0;
    /// <summary>
    /// Fixed at 50 slots, with EnergyPoolCount as its separate counter.
    /// </summary>
    public static Pickup[] EnergyPool = new Pickup[50];

    //Static Weapons

    public static List<GameObject> StaticWeaponsOriginals = new List<GameObject>();
    public static Dictionary<ulong, List<GameObject>> StaticWeaponBuffer = new Dictionary<ulong, List<GameObject>>();
    public static Dictionary<ulong, MeshFilter[]> StaticWeaponMeshes = new Dictionary<ulong, MeshFilter[]>();
    public static List<Mesh> StaticWeaponMeshList = new List<Mesh>();
    public static List<MeshFilter> StaticMeshFiltersCreated = new List<MeshFilter>();

    /// <summary>
    /// These three collections start with a capacity of 32; the two dictionaries are keyed by the
    /// weapon GameObject.
    /// </summary>
    public static List<GameObject> RecordedStaticWeapons = new List<GameObject>(32);
    public static Dictionary<GameObject, StoredMeshData[]> StaticWeaponData = new Dictionary<GameObject, StoredMeshData[]>(32);
    public static Dictionary<GameObject, Material[][]> StaticWeaponMaterialData = new Dictionary<GameObject, Material[][]>(32);

    public struct StoredMeshData
    {
        public int vertexLength;
        public int normalsLength;
        public int coloursLength;
        public int triLength;
        public int submeshCount;
        public Vector3[] vertices;
        public Vector3[] normals;
        public Vector4[] tangents;
        public Color[] colours;
        public Vector2[] uv;
        public int[][] triangles;
        public Bounds bounds;
        public Matrix4x4 offset;

        /// <summary>
        /// vertexLength and triLength are stored as passed and are not checked against the arrays.
        /// normalsLength and coloursLength come from the arrays, with 0 for null. The arrays are
        /// kept by reference, and triangles gets one GetTriangles result per submesh, so
        /// submeshCount 3 gives three index arrays.
        /// </summary>
        public StoredMeshData(int vertexLength, int triLength, int submeshCount, Vector3[] vertices, Vector3[] normals, Vector4[] tangents, Color[] colours, Vector2[] uv, Mesh mesh, Transform xform)
        {
            this.vertexLength = vertexLength;
            normalsLength = normals == null ? 0 : normals.Length;
            coloursLength = colours == null ? 0 : colours.Length;
            this.triLength = triLength;
            this.submeshCount = submeshCount;
            this.vertices = vertices;
            this.normals = normals;
            this.tangents = tangents;
            this.colours = colours;
            this.uv = uv;

            triangles = new int[submeshCount][];

            for (int i = 0; i < submeshCount; i++)
            {
                triangles[i] = mesh.GetTriangles(i);
            }

            bounds = mesh.bounds;
            // A default Matrix4x4 is all zeros; SetTRS then fills it from the transform's world
            // position, rotation and lossyScale.
            offset = default(Matrix4x4);
            offset.SetTRS(xform.position, xform.rotation, xform.lossyScale);
        }

        /// <summary>
        /// Drops only the array references; the stored lengths, submeshCount, bounds and offset
        /// stay unchanged.
        /// </summary>
        public void Clear()
        {
            vertices = (normals = null);
            tangents = null;
            colours = null;
            uv = null;
            triangles = null;
        }
    }

    //Blood Pools

    public static Dictionary<BloodSpurtSoundBasic.BloodPoolType, Queue<GameObject>> BloodPool = new Dictionary<BloodSpurtSoundBasic.BloodPoolType, Queue<GameObject>>();
    /// <summary>
    /// Records whether BloodPool has been filled, so setup can be skipped after the first time.
    /// </summary>
    private static bool HasInitialisedBloodPool = false;
}
