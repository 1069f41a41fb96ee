/*
 * Holds the level editor's state as fields of a partial MonoBehaviour class. Static members are
 * shared by every LevelEditor instance and outlive any one editor object. Instance lists hold the
 * open level's rooms, platforms, stairs, zones, proxy objects and current selections. The nested
 * enums name the editor's modes and the stages of a name check and an upload, and PropSelector
 * pairs a sphere collider with the ids of what it selects.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class LevelEditor : MonoBehaviour
{
    public static string LevelFileToPlay = "";

    public static string AutoSetLevelSimpleName = "";

    public static string AutoLoadFile = "";

    public static string LoadingLevelName = "";

    public static string LoadingLevelCreator = "";

    public static LevelEditor.SubMode CurrentSubMode = LevelEditor.SubMode.EditRooms;

    public static bool TestingLevel = false;

    public static bool TestingWithCheats = false;

    /// <summary>
    /// Both custom music arrays have 56 slots, and every slot starts as null.
    /// </summary>
    public static string[] CustomMusicNames = new string[56];

    public static string[] CustomMusicFiles = new string[56];

    public static bool UnsavedChanges = false;

    public static LevelEditor.NameCheckResult CurrentNameUniqueness = LevelEditor.NameCheckResult.Checking;

    public List<LevelEditorRoom> rooms = new List<LevelEditorRoom>();

    public List<LevelEditorPlatform> platforms = new List<LevelEditorPlatform>();

    public List<LevelEditorStairs> stairs = new List<LevelEditorStairs>();

    public List<GameObject> proxyProps = new List<GameObject>();

    public List<GameObject> proxyWeapons = new List<GameObject>();

    public List<GameObject> proxyCharacters = new List<GameObject>();

    public List<GameObject> proxyPlayers = new List<GameObject>();

    public static string md5Hash = "";

    public List<LevelEditorPlatform> zones = new List<LevelEditorPlatform>();

    public List<LevelEditorCharacter> selectedCharacters = new List<LevelEditorCharacter>();

    public List<LevelEditorProp> selectedProps = new List<LevelEditorProp>();

    public List<LevelEditorWeapon> selectedWeapons = new List<LevelEditorWeapon>();

    private List<LevelEditor.PropSelector> propSelectors = new List<LevelEditor.PropSelector>();

    public List<GameObject> proxyDoors = new List<GameObject>();

    /// <summary>
    /// The 5 is only the starting capacity; both lists can grow past it.
    /// </summary>
    public static List<string> SuccessfulLevelPlays = new List<string>(5);

    public static List<string> UploadedLevels = new List<string>(5);

    /// <summary>
    /// The four Created level arrays start empty rather than null, so their Length can be read
    /// before anything fills them.
    /// </summary>
    public static string[] CreatedLevelFiles = new string[0];

    public static string[] CreatedLevelSimpleNames = new string[0];

    public static string[] CreatedLevelBackups = new string[0];

    public static string[] CreatedLevelLastSuccessBackups = new string[0];

    public static string CurrentLevelFile = "";

    public static string CurrentLevelSimpleName = "NewLevel";

    public static string LastWorkshopLink = "";

    public static LevelEditor.UploadStatus CurrentUploadStatus = LevelEditor.UploadStatus.NotUploading;

    /// <summary>
    /// Starts at -1, which is outside the range of any array index.
    /// </summary>
    private int currentMusicIndex = -1;

    /// <summary>
    /// Both arrays have 100 slots; the ints start at 0 and the materials at null.
    /// </summary>
    public static int[] customPaintMaterialsIndices = new int[100];

    public static Material[] CustomMaterials = new Material[100];

    /// <summary>
    /// Four slots each for texture and music packs, all null at first.
    /// </summary>
    public static UGCTexturePack[] texturePacks = new UGCTexturePack[4];

    public static UGCMusicPack[] musicPacks = new UGCMusicPack[4];

    /// <summary>
    /// White at 30 percent alpha, 0.3 of a full 1.
    /// </summary>
    private static Color WaypointPathColour = new Color(1f, 1f, 1f, 0.3f);

    private static List<Vector3[]> SavedPathPoints = new List<Vector3[]>();

    public enum EditMode
    {
        Rooms,
        Props,
        Characters,
        Logic,
        Platforms,
        Stairs
    }

    public enum SubMode
    {
        AddRooms,
        EditRooms,
        PaintRooms
    }

    public enum CamMode
    {
        Iso,
        Free
    }

    public enum NameCheckResult
    {
        Checking,
        Unique,
        NotUnique
    }

    public enum UploadStatus
    {
        NotUploading,
        Uploading,
        UploadFailed,
        UploadSuccess
    }

    /// <summary>
    /// Both snap ids start at ushort.MaxValue, 65535, the top of their range.
    /// </summary>
    private ushort snapPropId = ushort.MaxValue;

    private ushort snapWeaponId = ushort.MaxValue;

    private class PropSelector
    {
        /// <summary>
        /// Any id that is not passed stays -1, so a selector made only for a character has
        /// spawnerId, propId and doorId at -1.
        /// </summary>
        public PropSelector(SphereCollider sphereCollider, int spawnerId = -1, int characterId = -1, int propId = -1, int doorId = -1)
        {
            this.collider = sphereCollider;
            this.spawnerId = spawnerId;
            this.characterId = characterId;
            this.propId = propId;
            this.doorId = doorId;
        }

        public SphereCollider collider;

        public int spawnerId;

        public int characterId;

        public int propId;

        public int doorId;
    }
}
