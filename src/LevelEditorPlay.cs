/*
 * Rebuilds a user-made level at play time from its saved description and runs it. Start loads the
 * level file and sets up music and lighting. It then rebuilds room, platform, stair and zone
 * geometry, spawns props, weapons and enemies, builds or loads the pathfinding graph, and wires
 * zones and logic props to the enemies and props they control. In multiplayer the host creates
 * objects first and clients follow in a fixed order, so network IDs and door indices line up
 * across peers. Both sides exchange loaded and weapon-count messages before play starts.
 * Afterwards Update checks the win condition, and the static lookups and sync methods serve other
 * components through the shared Instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Pathfinding;
using Pathfinding.Serialization;
using Pathfinding.Util;
using TNObject = TNet.TNObject;
using UnityEngine;
using UnityEngine.Rendering;

public class LevelEditorPlay : MonoBehaviour
{
	/// <summary>
	/// Set in OnEnable and cleared in OnDestroy. Every static lookup below dereferences it, so they
	/// work only while this component is alive.
	/// </summary>
	public static LevelEditorPlay Instance;

	[System.NonSerialized]
	public UGCLevel ugcLevel;

	public LevelEditorPaintMaterials paintMaterials;
	public LevelEditorWeapons weapons;
	public LevelEditorProps props;
    public LevelEditorCharacters characters;
    public LevelEditorDoors doors;
    public LevelEditorMusic music;

    public Shader standardSpecShader;

    private LevelProgression levelProgression;

    /// <summary>
    /// Starts as a one-unit box at spawn position 0 and grows to take in each room and every
    /// character. Start then doubles it, and the result sizes both the pathfinding area and the
    /// octree.
    /// </summary>
    private Bounds levelBounds;

    private List<LevelEditorRoom> rooms = new List<LevelEditorRoom>();
    /// <summary>
    /// Rebuilt by RecreatePlatforms and RecreateStairs and read by SetupNode, so both must exist
    /// before GenerateNavMesh runs.
    /// </summary>
    private List<LevelEditorPlatform> platforms;
    /// <summary>
    /// Runtime zone objects built by RecreateZones, in the same order as ugcLevel.zoneStates. The
    /// enemy and logic trigger setup walks them later.
    /// </summary>
    public List<LevelEditorPlatform> zones = new List<LevelEditorPlatform>();
    private List<LevelEditorStairs> stairs;

    public static bool ClientLevelLoaded = false;
    /// <summary>
    /// One flag per connected-player slot, set by ClientLoadStateSync when a client reports it has
    /// loaded. The host's Start polls it.
    /// </summary>
    public static bool[] PlayerLoadedLevel = new bool[NetworkManager.MaxPlayers];

    public static bool StartedPlaying = false;

    public Material endZoneMaterial;

    public GameObject missingObjectPrefab;
    public Material[] lockMaterials;

    /// <summary>
    /// Hold the ID and object index of the level item being created right now. They are written
    /// just before each Instantiate or CreateWeapon call.
    /// </summary>
    public static int LastCreatedItemID = -1;
    public static int LastCreatedItemIndex = -1;

    /// <summary>
    /// True while RecreateObjects is running and false again once it finishes.
    /// </summary>
    public static bool CreatingObjects = false;
    /// <summary>
    /// The host counts the static weapon props it requested, and clients receive that count through
    /// CheckFinaliseWeapons. NumStaticWeaponPropsCreated is compared against it, and both wait
    /// loops end when it catches up or time runs out.
    /// </summary>
    public static int NumStaticWeaponPropsToBeCreated = 0;
    public static int NumStaticWeaponPropsCreated = 0;

    /// <summary>
    /// Parallel to ugcLevel.characters: slot i holds the enemy spawned for character i, filled by
    /// SetupEnemy. GetEnemyByID relies on this alignment.
    /// </summary>
    private Enemy[] enemies;

    /// <summary>
    /// Incremented by SetupEnemy for each enemy that lands in a valid slot. Start waits until it
    /// reaches the character count.
    /// </summary>
    public int enemiesCreated = 0;

    /// <summary>
    /// Parallel to ugcLevel.props. RecreateObjects adds exactly one entry per prop, a
    /// missing-object marker when the index is unknown, so index i always belongs to prop i.
    /// </summary>
    private List<GameObject> propInstances = new List<GameObject>();
    private List<ReflectionProbe> reflectionProbes = new List<ReflectionProbe>();
    /// <summary>
    /// Locked doors in creation order. A door's position here is the index that the unlock packets
    /// carry.
    /// </summary>
    private List<LevelEditorDoor> sceneDoors = new List<LevelEditorDoor>();

    private GameObject[] sceneKeys;
    private int numMusicStored;

    /// <summary>
    /// Set when any zone is an end zone. Update then leaves victory to the exit zone if the level
    /// requires one.
    /// </summary>
    private bool hasExitZone;
    public bool forceVictoryCondition;
    private LevelMusic levelMusic;

    public Cubemap superhotReflectionMap;

    public Pathfinding.TileHandlerHelper tileHandlerHelper;

    /// <summary>
    /// Written into every cache file and compared on load, so raising it invalidates all existing
    /// caches.
    /// </summary>
    private const byte PathfindingCacheVersion = 1;
    /// <summary>
    /// Cache file layout: bytes 0–9 must match the header table exactly, byte 10 holds the
    /// pathfinding version, byte 11 the level version, and bytes 12–15 the hash length as an Int32.
    /// The UTF-8 hash starts at byte 16, and the serialized graph follows it. With a 32-byte hash,
    /// the graph therefore begins at byte 48.
    /// </summary>
    private const int NumLevelCacheHeaderBytes = 16;
    private const int NumLevelCacheHeaderFixedBytes = 10;
    private const int LevelCacheHeaderPathfindingVersionIndex = 10;
    private const int LevelCacheHeaderLevelVersionIndex = 11;
    private const int LevelCacheHeaderHashLengthIndex = 12;
    private const int LevelCacheHashIndex = 16;

    /// <summary>
    /// Template for the 16-byte header. CachePathfinding overwrites bytes 10–15 in this shared
    /// static array before each save, and CacheFileIsValid compares only bytes 0–9 against it.
    /// </summary>
    private static byte[] LevelEditorCacheHeaderBytes = new byte[]
    {
        0xFF, 0x2A, 0x41, 0x57, 0xFA, 0xFA, 2, 0, 1, 2, 0, 0, 0, 0, 0, 0
    };

    /// <summary>
    /// Runs before Start. The tile handler stays off until GenerateNavMesh has a finished graph,
    /// and the playing flags are reset so Update does nothing during loading.
    /// </summary>
    private void OnEnable()
    {
        Instance = this;
        LevelEditor.CreateCustomMaterials(standardSpecShader);
        UGCExtraItemInfo.SetupDefaults();
        StartedPlaying = false;
        CreatingObjects = false;
        tileHandlerHelper.enabled = false;
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    /// <summary>
    /// Runs as a coroutine over many frames. Its step order matters: geometry first, then objects
    /// and characters, then navmesh, then logic wiring. The logic steps look up props and enemies
    /// by ID, so they only work once those exist.
    /// </summary>
    private IEnumerator Start()
    {
        SoundOcclusionListener.SetLevelDefaultRoomSize(SoundOcclusionZone.ReverbRoomSize.None, false);

        ugcLevel = new UGCLevel();

        // If the level file cannot be read, the player is sent back to the menu and nothing else
        // is built.
        if (!LevelEditor.LoadUGCLevelFromFile(LevelEditor.LevelFileToPlay, ref ugcLevel))
        {
	        GameManager.LoadMenu(true, false);
	        yield break;
        }

        string pathCacheFile = null;

        // Only real plays get a pathfinding cache path. In test mode pathCacheFile stays null, so
        // GenerateNavMesh always scans and never writes a cache.
        if (!LevelEditor.TestingLevel)
        {
	        pathCacheFile = LevelEditor.LevelFileToPlay + ".lcache";
            LevelEditor.AutoLoadFile = null;
            LevelEditor.AutoSetLevelSimpleName = null;
        }

        // The player cannot move until loading finishes; the controller is re-enabled near the end
        // of Start.
        EntityManager.MainPlayer.DisableCharacterController(true);

        // Copies each saved spawn into the scene's start-position arrays, which must be at least
        // as long as playerSpawns.
        for (int i = 0; i < ugcLevel.playerSpawns.Length; i++)
        {
            PlayerStartPositions.Instance.positions[i] = ugcLevel.playerSpawns[i].position;
            PlayerStartPositions.Instance.rotations[i] = ugcLevel.playerSpawns[i].rotation;
        }

        LevelEditor.UnloadAllTexturePacks();
        LevelEditor.LoadTexturePacks(ugcLevel, false);
        LevelEditor.SetupCustomAppearances(ugcLevel, false);

        LevelEditor.UnloadAllMusicPacks();
        LevelEditor.LoadMusicPacks(ugcLevel);

        levelMusic = FindObjectOfType<LevelMusic>();

        // Music values use one rule: 0 means none, 1–99 index the built-in event list, and 100 and
        // up index the custom music files after subtracting 100. For example, 103 selects
        // CustomMusicFiles[3].
        if (ugcLevel.preCombatMusic > 0)
        {
	        LevelMusic.Music preCombatMusic = new LevelMusic.Music();

	        if (ugcLevel.preCombatMusic < 100)
	        {
		        preCombatMusic.eventName = music.fmodEvents[ugcLevel.preCombatMusic];
		        levelMusic.preCombatMusic = new LevelMusic.Music[] { preCombatMusic };
	        }
	        else
	        {
		        preCombatMusic.clipFile = LevelEditor.CustomMusicFiles[ugcLevel.preCombatMusic - 100];

		        // If the custom file entry is null, the list is set empty rather than holding a
		        // track with no clip.
		        if (preCombatMusic.clipFile != null)
		        {
			        levelMusic.preCombatMusic = new LevelMusic.Music[] { preCombatMusic };
		        }
		        else
		        {
			        levelMusic.preCombatMusic = new LevelMusic.Music[] { };
		        }
	        }
        }
        else
        {
	        levelMusic.preCombatMusic = new LevelMusic.Music[] { };
        }

        if (ugcLevel.combatMusic > 0)
        {
	        LevelMusic.Music combatMusic = new LevelMusic.Music();

	        if (ugcLevel.combatMusic < 100)
	        {
		        combatMusic.eventName = music.fmodEvents[ugcLevel.combatMusic];
		        levelMusic.combatMusic = new LevelMusic.Music[] { combatMusic };
	        }
	        else
	        {
		        combatMusic.clipFile = LevelEditor.CustomMusicFiles[ugcLevel.combatMusic - 100];

		        if (combatMusic.clipFile != null)
		        {
			        levelMusic.combatMusic = new LevelMusic.Music[] { combatMusic };
		        }
		        else
		        {
			        levelMusic.combatMusic = new LevelMusic.Music[] { };
		        }
	        }
        }
        else
        {
	        levelMusic.combatMusic = new LevelMusic.Music[] { };
        }

        // colorGrading is resolved with the same index rule as the two music fields above, and the
        // result fills the ambient music list.
        if (ugcLevel.colorGrading > 0)
        {
	        LevelMusic.Music colorGradingMusic = new LevelMusic.Music();

	        if (ugcLevel.colorGrading < 100)
	        {
		        colorGradingMusic.eventName = music.fmodEvents[ugcLevel.colorGrading];
		        levelMusic.ambientMusic = new LevelMusic.Music[] { colorGradingMusic };
	        }
	        else
	        {
		        colorGradingMusic.clipFile = LevelEditor.CustomMusicFiles[ugcLevel.colorGrading - 100];

		        if (colorGradingMusic.clipFile != null)
		        {
			        levelMusic.ambientMusic = new LevelMusic.Music[] { colorGradingMusic };
		        }
		        else
		        {
			        levelMusic.ambientMusic = new LevelMusic.Music[] { };
		        }
	        }
        }
        else
        {
	        levelMusic.ambientMusic = new LevelMusic.Music[] { };
        }

        Debug.Log($"{LevelEditor.LoadingLevelName}: Level info: Req All Kill ({ugcLevel.GameModeAllKill}), Req End Zone ({ugcLevel.GameModeEndZone}), Friends Turn ({ugcLevel.GameModeFriendsTurn}), Player Fall Damage ({ugcLevel.GameModePlayerFallDamage}), Enemy Fall Damage ({ugcLevel.GameModeEnemyFallDamage})");

        // Trilight ambient colours come from one saved colour. The equator is 80% and the ground
        // 65% of the sky colour, so ambientR 200 gives 200, 160 and 130.
        RenderSettings.ambientMode = AmbientMode.Trilight;
        RenderSettings.ambientSkyColor = new Color32(ugcLevel.ambientR, ugcLevel.ambientG, ugcLevel.ambientB, 255);
        RenderSettings.ambientEquatorColor = new Color32((byte)(ugcLevel.ambientR * 0.8f), (byte)(ugcLevel.ambientG * 0.8f), (byte)(ugcLevel.ambientB * 0.8f), 255);
        RenderSettings.ambientGroundColor = new Color32((byte)(ugcLevel.ambientR * 0.65f), (byte)(ugcLevel.ambientG * 0.65f), (byte)(ugcLevel.ambientB * 0.65f), 255);
        RenderSettings.ambientLight = new Color32(ugcLevel.ambientR, ugcLevel.ambientG, ugcLevel.ambientB, 255);
        RenderSettings.fogColor = new Color32(ugcLevel.fogR, ugcLevel.fogG, ugcLevel.fogB, 255);

        levelProgression = FindObjectOfType<LevelProgression>();
        // One level-complete camera slot per room, filled by RecreateRooms at the same index.
        levelProgression.levelCompleteCameraPositions = new Transform[ugcLevel.roomStates.Count];

        Level level = FindObjectOfType<Level>();

        // The bounds are seeded at the first spawn so an empty level still has a valid, non-zero
        // box.
        levelBounds = new Bounds(PlayerStartPositions.Instance.positions[0], Vector3.one);

        hasExitZone = false;

        // Rooms must be built first: RecreateRooms fills the camera slots and reflection probes
        // and grows the bounds. RecreatePlatforms then adds character positions to the bounds. On
        // clients, zones are built later, after the characters.
        RecreateRooms();
        RecreatePlatforms();
        RecreateStairs();

        if (NetworkManager.IsSinglePlayerOrHost)
        {
            RecreateZones();
        }

        // Doubling the size keeps the centre, so the pathfinding and octree areas get a margin
        // around the built geometry.
        levelBounds.size *= 2f;
        FindObjectOfType<ScenePathfindingSettings>().center = levelBounds.center;
        FindObjectOfType<ScenePathfindingSettings>().size = levelBounds.size;

        // The octree origin is the minimum corner of the bounds, with cells of 8 by 4 by 8 units.
        // A 40 × 10 × 24 box gives 5, 3 and 3 zones.
        Octree octree = FindObjectOfType<Octree>();
        if (octree)
        {
	        octree.transform.position = levelBounds.center - levelBounds.extents;
	        octree.numZonesX = Mathf.CeilToInt(levelBounds.size.x / 8f);
	        octree.numZonesY = Mathf.CeilToInt(levelBounds.size.y / 4f);
	        octree.numZonesZ = Mathf.CeilToInt(levelBounds.size.z / 8f);

	        if (BloodDecalsManager.Instance)
	        {
		        BloodDecalsManager.Instance.Setup();
	        }
	        else
	        {
		        FindObjectOfType<BloodDecalsManager>().Setup();
	        }
        }

        // Probes are rendered once here with the fog colour as background. With Superhot materials
        // on, RecreateRooms creates no probes.
        if (!SuperhotMaterials.DoSuperhot)
        {
	        for (int i = 0; i < reflectionProbes.Count; i++)
	        {
		        reflectionProbes[i].backgroundColor = new Color32(ugcLevel.fogR, ugcLevel.fogG, ugcLevel.fogB, 255);
		        reflectionProbes[i].resolution = 256;
		        reflectionProbes[i].hdr = true;
		        reflectionProbes[i].refreshMode = ReflectionProbeRefreshMode.OnAwake;
		        reflectionProbes[i].mode = ReflectionProbeMode.Realtime;
		        reflectionProbes[i].RenderProbe();
	        }
        }

        // Waits one frame before objects are created.
        yield return null;

        if (SuperhotMaterials.DoSuperhot)
        {
	        for (int i = 0; i < reflectionProbes.Count; i++)
	        {
		        if (reflectionProbes[i])
		        {
			        reflectionProbes[i].enabled = false;
		        }
	        }
        }

        if (NetworkManager.IsSinglePlayerOrHost)
        {
            // The host waits for RecreateObjects to finish, including its wait for static weapons,
            // before building the navmesh.
            yield return StartCoroutine(RecreateObjects());
        }

        if (NetworkManager.IsSinglePlayerOrHost)
        {
            GenerateNavMesh(pathCacheFile);
        }

        // Runs on every peer so the enemies array is sized, but only the host spawns characters
        // inside it.
        RecreateCharacters();

        PTTRPlayer pTTRPlayer = FindObjectOfType<PTTRPlayer>();

        PlayerStartPositions.SetToPosition(pTTRPlayer, PlayerStartPositions.StartPositionIndex);

        // Sky value 0 means no skybox: the camera clears to the fog colour.
        if (ugcLevel.sky == 0)
        {
            pTTRPlayer.mainCamera.backgroundColor = new Color32(ugcLevel.fogR, ugcLevel.fogG, ugcLevel.fogB, 255);
            pTTRPlayer.mainCamera.clearFlags = CameraClearFlags.SolidColor;
        }

        // The enemy reset point takes the player's position and rotation after they have been
        // placed at their start position.
        level.enemyResetPoint.position = pTTRPlayer.transform.position;
        level.enemyResetPoint.rotation = pTTRPlayer.transform.rotation;

        if (NetworkManager.IsMultiplayerAndNotHost)
        {
	        ClientLevelLoaded = true;
        }

        // On clients RecreateCharacters spawns nothing, so this waits until SetupEnemy has counted
        // one enemy per saved character.
        while (enemiesCreated < ugcLevel.characters.Count)
        {
            yield return null;
        }

        // Crystal crab deploy positions are worked out only after every enemy exists.
        if (NetworkManager.IsSinglePlayerOrHost)
        {
	        for (int i = 0; i < CharacterManager.enemies.Count; i++)
	        {
		        Enemy enemy = CharacterManager.enemies[i];
		        if (enemy is EnemyCrystalCrab)
		        {
			        EnemyCrystalCrab crystalCrab = (EnemyCrystalCrab)enemy;
			        crystalCrab.CalculateDeployPosition(Vector3.zero);
		        }
	        }
        }

        // Client order: zones, then objects (not awaited), then a bounded wait for the static
        // weapon count, then the navmesh.
        if (NetworkManager.IsMultiplayerAndNotHost)
        {
            RecreateZones();

            StartCoroutine(RecreateObjects());

            // The wait is capped at 20 seconds of real time, so a missing weapon cannot block
            // loading forever.
            float stopWaitingForStaticWeaponsAtTime = Time.realtimeSinceStartup + 20f;
            while (NumStaticWeaponPropsToBeCreated > NumStaticWeaponPropsCreated && Time.realtimeSinceStartup < stopWaitingForStaticWeaponsAtTime)
            {
                yield return null;
            }

            EntityManager.FinaliseStaticWeapons();

            GenerateNavMesh(pathCacheFile);
        }

        // These three steps look up enemies and prop instances by ID, so they must come after
        // characters and objects exist on this peer.
        SetupEnemyArraysForZones();
		SetupLogicZones();
		SetupLogicProps();

        if (SuperhotMaterials.DoSuperhot)
        {
	        for (int i = 0; i < reflectionProbes.Count; i++)
	        {
		        if (reflectionProbes[i])
		        {
			        reflectionProbes[i].enabled = true;
		        }
	        }

	        RenderSettings.skybox = null;
	        RenderSettings.defaultReflectionMode = DefaultReflectionMode.Custom;
	        RenderSettings.customReflection = superhotReflectionMap;
	        // Reflection intensity follows the brightest channel of the ambient light, so ambient
	        // (0.4, 0.6, 0.2) gives 0.6.
	        RenderSettings.reflectionIntensity = RenderSettings.ambientLight.maxColorComponent;
        }

        // A client waits up to 15 seconds for enemy appearances to finish loading, then tells the
        // host it is ready.
        if (NetworkManager.IsMultiplayerAndNotHost)
        {
	        float stopWaitingForStaticWeaponsAtTime = 15f;
	        while (stopWaitingForStaticWeaponsAtTime > 0f && PTTRResourceManager.NumLoadingEnemyAppearances > 0)
	        {
		        stopWaitingForStaticWeaponsAtTime -= Time.deltaTime;
		        yield return null;
	        }

	        NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Host, null, PTTRNet.ZeroByteArray(PTTRNet.MessageTypeUGCClientLoaded), PTTRNet.MessageTypeUGCClientLoaded);
        }
        else if (NetworkManager.IsMultiplayerAndHost)
        {
	        // The host waits up to 30 seconds, leaving early once every connected remote player
	        // has reported loading.
	        float stopWaitingForPlayersToLoad = 30f;
	        while (stopWaitingForPlayersToLoad > 0f)
	        {
		        stopWaitingForPlayersToLoad -= Time.deltaTime;
		        bool allPlayersReady = true;

		        for (int i = 0; i < NetworkManager.MaxPlayers; i++)
		        {
			        // Slots past the end of connectedPlayers are skipped, so fewer players than
			        // MaxPlayers is fine.
			        if (NetworkManager.Instance.connectedPlayers.Count > i)
			        {
				        NetworkManager.NetPlayer p = NetworkManager.Instance.connectedPlayers[i];
				        // The host's own entry and players not in the Connected state are not
				        // waited for.
				        if (p != null && !p.self && p.state == NetworkManager.NetPlayer.State.Connected)
				        {
					        if (!PlayerLoadedLevel[i])
					        {
						        allPlayersReady = false;
						        break;
					        }
				        }
			        }
		        }

		        if (allPlayersReady)
		        {
			        break;
		        }

		        yield return null;
	        }
        }

        EntityManager.MainPlayer.EnableCharacterController();

        // From here Update starts its win and fall checks, and AreAllEnemiesDead stops returning
        // false.
        StartedPlaying = true;

        if (SuperhotMaterials.DoSuperhot)
        {
	        for (int i = 0; i < reflectionProbes.Count; i++)
	        {
		        if (reflectionProbes[i])
		        {
			        reflectionProbes[i].enabled = false;
		        }
	        }

	        yield return null;

	        for (int i = 0; i < reflectionProbes.Count; i++)
	        {
		        if (reflectionProbes[i])
		        {
			        reflectionProbes[i].enabled = true;
		        }
	        }
        }
    }

    /// <summary>
    /// Handles a client's loaded message on the host by matching the packet sender against each
    /// connected-player slot and marking that slot in PlayerLoadedLevel.
    /// </summary>
    public static void ClientLoadStateSync()
    {
	    Debug.Log("Received client message that level has been loaded: " + NetworkManager.Instance.CurrentPacketSender.playerName);
	    for (int i = 0; i < NetworkManager.MaxPlayers; i++)
	    {
		    if (NetworkManager.Instance.connectedPlayers.Count > i)
		    {
			    if (NetworkManager.Instance.CurrentPacketSender == NetworkManager.Instance.connectedPlayers[i])
			    {
				    PlayerLoadedLevel[i] = true;
			    }
		    }
	    }
    }

    /// <summary>
    /// Loads the pathfinding graph from the cache file when one is present and valid, and scans
    /// otherwise. Either way, nodes under platforms and closed stairs are then marked unwalkable,
    /// and a freshly scanned graph is saved as the new cache.
    /// </summary>
    private void GenerateNavMesh(string pathCacheFile)
    {
        bool loadedPathCacheFile = false;

        if (pathCacheFile != null && File.Exists(pathCacheFile))
        {
            // Blocks until the pathfinding path queue is blocked, so the graphs can be replaced by
            // the cached ones.
            AstarPath.active.BlockUntilPathQueueBlocked();
            byte[] fileContents = File.ReadAllBytes(pathCacheFile);
            if (fileContents != null && fileContents.Length > 0)
            {
	            byte[] cacheBytes;
                // Cache bytes are used only if the header, both versions and the level hash all
                // match. Otherwise the graph is scanned again.
                if (CacheFileIsValid(ugcLevel.version, ugcLevel.md5Hash, fileContents, out cacheBytes))
                {
                    AstarPath.active.astarData.DeserializeGraphs(cacheBytes);
                    GraphModifier.TriggerEvent(GraphModifier.EventType.PostCacheLoad);
                    loadedPathCacheFile = true;
                }
                else
                {
                    Debug.Log("Cache file not used. " + ugcLevel.levelName);
                }
            }
            else
            {
                Debug.LogError("Can't load from cache since the cache is empty. " + ugcLevel.levelName);
            }
        }

        // The first graph is treated as the recast graph. Its forced bounds set the area that the
        // update below covers.
        RecastGraph recastGraph = (RecastGraph)AstarPath.active.graphs[0];
        if (!loadedPathCacheFile)
        {
            AstarPath.active.Scan();
        }

        // Runs SetupNode on every node. This happens even after a cache load, so the walkable
        // flags always match the current platforms and stairs.
        recastGraph.GetNodes(SetupNode);
        // Pushes an update over the whole graph area without re-checking physics, then flushes it
        // and flood fills so connected areas reflect the new walkable flags.
        GraphUpdateObject guo = new GraphUpdateObject(recastGraph.forcedBounds);
        guo.updatePhysics = false;
        AstarPath.active.UpdateGraphs(guo);
        AstarPath.active.FlushGraphUpdates();
        AstarPath.active.FloodFill();

        // A scan result is cached only when a cache path exists. An existing valid cache is never
        // rewritten.
        if (!loadedPathCacheFile && pathCacheFile != null && !CachePathfinding(ugcLevel, pathCacheFile))
        {
	        Debug.LogError("Failed to save cache file for level " + ugcLevel.levelName);
        }

        // Enabled last, only once the graph is final.
        tileHandlerHelper.enabled = true;
    }

    /// <summary>
    /// Serializes all graphs, nodes included, and writes them behind the versioned header and the
    /// level hash. It returns false only when ugcLevel is null.
    /// </summary>
    public static bool CachePathfinding(UGCLevel ugcLevel, string cacheFile)
    {
	    if (ugcLevel != null)
	    {
			SerializeSettings settings = new SerializeSettings();
			settings.nodes = true;
			byte[] recastCache = AstarPath.active.astarData.SerializeGraphs(settings);
			int recastCacheLength = recastCache.Length;

			// These writes change the shared header template; bytes 0–9 are left untouched.
			LevelEditorCacheHeaderBytes[LevelCacheHeaderPathfindingVersionIndex] = PathfindingCacheVersion;
			LevelEditorCacheHeaderBytes[LevelCacheHeaderLevelVersionIndex] = ugcLevel.version;

			// The hash is stored as UTF-8 with its byte length in bytes 12–15. BitConverter uses
			// the machine's byte order, and CacheFileIsValid reads it back the same way.
			byte[] levelHashBytes = new UTF8Encoding().GetBytes(ugcLevel.md5Hash);
			int levelHashLength = levelHashBytes.Length;
			Array.Copy(BitConverter.GetBytes(levelHashLength), 0, LevelEditorCacheHeaderBytes, LevelCacheHeaderHashLengthIndex, 4);

			// Total size is header plus hash plus graph: a 32-byte hash and a 1000-byte graph give
			// 1048 bytes.
			byte[] outBytes = new byte[NumLevelCacheHeaderBytes + levelHashLength + recastCacheLength];

			Array.Copy(LevelEditorCacheHeaderBytes, 0, outBytes, 0, NumLevelCacheHeaderBytes);
			Array.Copy(levelHashBytes, 0, outBytes, LevelCacheHashIndex, levelHashLength);
			Array.Copy(recastCache, 0, outBytes, LevelCacheHashIndex + levelHashLength, recastCacheLength);

			File.WriteAllBytes(cacheFile, outBytes);
			return true;
	    }
	    return false;
    }

    /// <summary>
    /// Checks a cache file's header against the given level version and hash. On success it returns
    /// only the graph bytes after the hash; otherwise cacheBytes stays null.
    /// </summary>
    public static bool CacheFileIsValid(byte levelVersion, string levelHash, byte[] cacheFileBytes, out byte[] cacheBytes)
    {
	    cacheBytes = null;
	    int totalBytes = cacheFileBytes.Length;

	    // At least 18 bytes are needed: the 10 fixed bytes, the two version bytes, the 4-byte hash
	    // length and 2 more.
	    if (totalBytes < NumLevelCacheHeaderFixedBytes + 8)
	    {
		    Debug.Log("Path Cache file is not large enough");
		    return false;
	    }

	    // Only the fixed part is compared, since bytes 10–15 differ per save.
	    for (int i = 0; i < NumLevelCacheHeaderFixedBytes; i++)
	    {
		    if (cacheFileBytes[i] != LevelEditorCacheHeaderBytes[i])
		    {
			    Debug.Log("Fixed bytes don't match in Path Cache file");
			    return false;
		    }
	    }

	    byte cachePathfindingVersion = cacheFileBytes[LevelCacheHeaderPathfindingVersionIndex];
	    byte cacheLevelVersion = cacheFileBytes[LevelCacheHeaderLevelVersionIndex];

	    if (cachePathfindingVersion != PathfindingCacheVersion)
	    {
		    Debug.Log("Pathfinding Cache Version mismatch");
		    return false;
	    }

	    if (cacheLevelVersion != levelVersion)
	    {
		    Debug.Log("Level version mismatch with cache");
		    return false;
	    }

	    // The hash length is read with the same byte order CachePathfinding used to write it.
	    int cacheLevelHashLength = BitConverter.ToInt32(cacheFileBytes, LevelCacheHeaderHashLengthIndex);

	    // The file must hold the whole hash before it is read.
	    if (totalBytes < NumLevelCacheHeaderBytes + cacheLevelHashLength)
	    {
		    Debug.Log("Path Cache file is not large enough to read hash");
		    return false;
	    }

	    string cacheLevelHash = new UTF8Encoding().GetString(cacheFileBytes, NumLevelCacheHeaderBytes, cacheLevelHashLength);

	    if (cacheLevelHash != levelHash)
	    {
		    Debug.Log("Path Cache file's hash does not match level hash");
		    return false;
	    }

	    // Everything after the hash is graph data: a 1048-byte file with a 32-byte hash yields
	    // 1000 graph bytes.
	    int cacheBytesSize = totalBytes - NumLevelCacheHeaderBytes - cacheLevelHashLength;
	    cacheBytes = new byte[cacheBytesSize];

	    Array.Copy(cacheFileBytes, NumLevelCacheHeaderBytes + cacheLevelHashLength, cacheBytes, 0, cacheBytesSize);
	    return true;
    }

    /// <summary>
    /// Plays music by index with the given volume, looping and layer. Below 100 it uses the
    /// built-in list; from 100 up it uses the custom file at index minus 100, so 102 selects
    /// CustomMusicFiles[2]. An index with no matching entry plays nothing.
    /// </summary>
    public void PlayMusic(byte musicIndex, float volume, bool loops, bool restartSelf, int layer)
	{
		LevelMusic.Music music = new LevelMusic.Music();

		if (musicIndex < 100)
		{
			if (Instance.music.clips != null && Instance.music.clips.Length > musicIndex && musicIndex >= 0)
			{
				music.loop = loops;
				music.volume = volume;
				this.levelMusic.PlayMusic(music, restartSelf, layer);
				return;
			}

			if (Instance.music.fmodEvents != null && Instance.music.fmodEvents.Length > musicIndex && musicIndex >= 0)
			{
				music.eventName = Instance.music.fmodEvents[musicIndex];
				music.loop = loops;
				music.volume = volume;
				this.levelMusic.PlayMusic(music, restartSelf, layer);
				return;
			}
		}
		else
		{
			int fileIndex = musicIndex - 100;
			if (LevelEditor.CustomMusicFiles != null && LevelEditor.CustomMusicFiles.Length > fileIndex && fileIndex >= 0)
			{
				music.clipFile = LevelEditor.CustomMusicFiles[musicIndex - 100];
				music.loop = loops;
				music.volume = volume;
				this.levelMusic.PlayMusic(music, restartSelf, layer);
				return;
			}
		}

	}

	/// <summary>
	/// Marks a navmesh triangle unwalkable when its first vertex lies inside any platform or any
	/// stairs that are not open underneath. Testing only one vertex keeps the check cheap.
	/// </summary>
	bool SetupNode(GraphNode node)
    {
        node.Walkable = true;

		Vector3 vertex0 = (Vector3)((TriangleMeshNode)node).GetVertex(((TriangleMeshNode)node).v0);

		// The loop condition stops as soon as the node is marked unwalkable, so the remaining
		// shapes are skipped.
		for (int i = 0; i < platforms.Count && node.Walkable; i++)
        {
	        if (platforms[i].ContainsWorldSpacePoint(vertex0))
	        {
		        node.Walkable = false;
	        }
        }

		// Stairs with openUnder set never block the floor beneath them.
		for (int i = 0; i < stairs.Count && node.Walkable; i++)
		{
			if (!stairs[i].stairsInfo.openUnder && stairs[i].ContainsWorldSpacePoint(vertex0))
			{
				node.Walkable = false;
			}
		}

        // Returning true lets the graph continue to the next node.
        return true;
    }

	/// <summary>
	/// Runs only after Start has finished. The host checks the win condition, and in the first five
	/// seconds every peer checks whether the player spawned with no ground under them.
	/// </summary>
	private void Update()
	{
		if (StartedPlaying)
		{
			// The five-second delay keeps a level from counting as won before anything has had
			// time to happen.
			if (NetworkManager.IsSinglePlayerOrHost && GameManager.LevelTime > 5f)
			{
				// The level is won when no end zone decides it (there is no exit zone or it is not
				// required), the game is not already won, and any of these holds: victory is
				// forced, LevelProgression reports all enemies dead, killing all enemies is not
				// required, or AreAllEnemiesDead is true.
				if ((!hasExitZone || !ugcLevel.GameModeEndZone) && !GameManager.HasWon && (forceVictoryCondition || levelProgression.AreAllEnemiesDead() || !ugcLevel.GameModeAllKill || AreAllEnemiesDead()))
				{
					if (NetworkManager.IsMultiplayer)
					{
						NetSceneManager.SendLevelWonPacket(false, false, false, false);
					}

					NetSceneManager.Instance.LevelWon(false, false, false, false, -2);
				}
			}

			// When a downward ray from the player finds no static geometry, a second ray is cast
			// from 2 units higher.
			if (GameManager.LevelTime > 0.01f && GameManager.LevelTime < 5f && !Physics.Raycast(EntityManager.MainPlayerTransform.position, Vector3.down, out RaycastHit hit, Mathf.Infinity, LayerManager.StaticDefaultMask))
			{
				if (Physics.Raycast(EntityManager.MainPlayerTransform.position + new Vector3(0, 2, 0), Vector3.down, out hit, Mathf.Infinity, LayerManager.StaticDefaultMask))
				{
					Debug.Log(Vector3.up);
					new GameObject("HERE").transform.position = hit.point;
					// If something is found, the player is moved 3.5 units above the hit point.
					EntityManager.MainPlayer.CorrectiveTeleport(hit.point + Vector3.up * 3.5f);
				}
				else
				{
					// If nothing is found even from the higher point, the player goes back to
					// spawn 0.
					PlayerStartPositions.SetToPosition(EntityManager.MainPlayer, 0);
				}
			}
		}
	}

	/// <summary>
	/// Returns true when every enemy is dead. It also returns true when every living enemy has
	/// faction 26 and the friends-turn mode is off. Before play starts, or when the enemies array
	/// is null, it returns false.
	/// </summary>
	public bool AreAllEnemiesDead()
	{
		if (!StartedPlaying)
		{
			return false;
		}

		bool allEnemiesFriendly = false;
		bool friendlyFactionExists = true;
		bool allEnemiesKilled = true;
		if (enemies != null)
		{
			int lenEnemies = enemies.Length;
			for (int i = 0; i < lenEnemies; i++)
			{
                if (!enemies[i].isDead)
                {
	                allEnemiesKilled = false;
	                // Faction 26 is the value RecreateCharacters assigns when a saved faction is
	                // above 6. Any living enemy with another faction makes the second condition
	                // fail, and the scan stops there.
	                if (enemies[i].faction != 26)
	                {
		                friendlyFactionExists = false;
		                break;
	                }
                }
			}
		}
		else
		{
			allEnemiesKilled = false;
			friendlyFactionExists = false;
		}

		allEnemiesFriendly = allEnemiesKilled;

		// Example: one dead enemy and one living enemy of faction 26, with friends-turn off, gives
		// true. With friends-turn on it gives false. An empty array counts as all killed.
		if (!allEnemiesFriendly && friendlyFactionExists && !ugcLevel.GameModeFriendsTurn)
		{
			allEnemiesFriendly = true;
		}

		return allEnemiesFriendly;
	}

    /// <summary>
    /// Returns a point inside the level: the first room's centre, or else the centre of the first
    /// platform's top. With neither, it returns the origin.
    /// </summary>
    public Vector3 GetSafePosition()
    {
	    Vector3 safePosition = new Vector3();
	    if (ugcLevel != null)
	    {
		    if (ugcLevel.roomStates.Count > 0)
		    {
			    UGCLevel.RoomState room = ugcLevel.roomStates[0];
			    Vector3 roomCenter;
			    // Once rooms are built, the walls' render bounds give the centre. Before that, it
			    // falls back to the average of the saved corners.
			    if (rooms.Count > 0)
			    {
				    roomCenter = rooms[0].wallsRenderer.bounds.center;
			    }
			    else
			    {
				    roomCenter = Vector3.zero;
				    // Corner x and y map to world x and z. Corners (0,0), (4,0), (4,2), (0,2) give
				    // x 2 and z 1, and y is then set to the room's floor height.
				    int cornersLen = room.corners.Count;
				    for (int i = 0; i < cornersLen; i++)
				    {
					    roomCenter.x += room.corners[i].x;
					    roomCenter.z += room.corners[i].y;
				    }
				    roomCenter /= cornersLen;
				    roomCenter.y = room.roomInfo.yPosition;
			    }

			    safePosition.x = roomCenter.x;
			    safePosition.y = roomCenter.y;
			    safePosition.z = roomCenter.z;
		    }
		    else if (ugcLevel.platformStates.Count > 0)
		    {
			    UGCLevel.PlatformState platform = ugcLevel.platformStates[0];
			    Vector3 plarformCenter = Vector3.zero;
			    int cornersLen = platform.corners.Count;
			    for (int i = 0; i < cornersLen; i++)
			    {
				    plarformCenter.x += platform.corners[i].x;
				    plarformCenter.z += platform.corners[i].y;
			    }
			    plarformCenter /= cornersLen;
			    // The platform centre is raised to floor height plus wall height, which puts it on
			    // top of the platform.
			    plarformCenter.y = platform.roomInfo.yPosition + platform.roomInfo.wallHeight;

			    safePosition.x = plarformCenter.x;
			    safePosition.y = plarformCenter.y;
			    safePosition.z = plarformCenter.z;
		    }
	    }
	    return safePosition;
    }

    /// <summary>
    /// Maps playerTexture values 0–4 to a level name. Any other value falls back to the same name
    /// as 0.
    /// </summary>
    public string GetPlayerTextureLevelName()
    {
	    if (ugcLevel.playerTexture == 0)
	    {
		    return "BikerBar";
	    }

	    if (ugcLevel.playerTexture == 1)
	    {
		    return "Disco";
	    }

	    if (ugcLevel.playerTexture == 2)
	    {
		    return "Prison";
	    }

	    if (ugcLevel.playerTexture == 3)
	    {
		    return "PirateCove";
	    }

	    if (ugcLevel.playerTexture == 4)
	    {
		    return "Arena";
	    }

	    return "BikerBar";
    }

    /// <summary>
    /// Records the level's hash in the list of successfully played levels, adding it only once.
    /// </summary>
    public void LevelWon()
    {
	    if (ugcLevel != null && ugcLevel.md5Hash != null)
	    {
		    if (!LevelEditor.SuccessfulLevelPlays.Contains(ugcLevel.md5Hash))
		    {
			    LevelEditor.SuccessfulLevelPlays.Add(ugcLevel.md5Hash);
		    }
	    }
    }

    /// <summary>
    /// Linear search over the built rooms by saved room ID. ID 255 is never searched and returns
    /// null.
    /// </summary>
    public static LevelEditorRoom GetRoomByID(byte id)
    {
	    if (id < 255)
	    {
		    for (int i = 0; i < Instance.rooms.Count; i++)
		    {
			    if (Instance.rooms[i].roomState.roomID == id)
			    {
				    return Instance.rooms[i];
			    }
		    }
	    }
	    return null;
    }

    /// <summary>
    /// Finds the character with this saved ID and returns the enemy at the same index in the
    /// enemies array. ID 255 returns null, as does an empty slot.
    /// </summary>
    public static Enemy GetEnemyByID(byte id)
    {
	    if (id < 255)
	    {
		    for (int i = 0; i < Instance.ugcLevel.characters.Count; i++)
		    {
			    if (Instance.ugcLevel.characters[i].id == id)
			    {
				    return Instance.enemies[i];
			    }
		    }
	    }

	    return null;
    }

    /// <summary>
    /// Finds the prop with this saved ID and returns its instance from the parallel propInstances
    /// list. ID 65535 returns null.
    /// </summary>
    public static GameObject GetPropInstanceByID(ushort id)
    {
	    if (id < 65535)
	    {
		    for (int i = 0; i < Instance.ugcLevel.props.Count; i++)
		    {
			    if (Instance.ugcLevel.props[i].id == id)
			    {
				    return Instance.propInstances[i];
			    }
		    }
	    }
	    return null;
    }

    /// <summary>
    /// Same lookup as GetPropInstanceByID, but returns the instance's LogicTrigger, or null if it
    /// has none.
    /// </summary>
    public static LogicTrigger GetPropLogicByID(ushort id)
    {
	    if (id < 65535)
	    {
		    for (int i = 0; i < Instance.ugcLevel.props.Count; i++)
		    {
			    if (Instance.ugcLevel.props[i].id == id)
			    {
				    return Instance.propInstances[i].GetComponent<LogicTrigger>();
			    }
		    }
	    }
	    return null;
    }

    /// <summary>
    /// Places a door on a room wall when doorProp names a door proxy and a door prefab. Locked
    /// doors are colour-coded and kept in sceneDoors.
    /// </summary>
    public void CreateDoor(byte doorProp, LevelEditorRoom room, int wallCorner)
    {
	    if (doors.proxies[doorProp] != null)
	    {
		    // The room supplies the door's position, rotation and a prop value. The prop value
		    // alone decides whether the door is locked.
		    room.GetPositionAndRotationForDoor(wallCorner, out var pos, out var rot, out var prop);

		    GameObject doorOb;
		    if (doorProp < doors.all.Length)
		    {
			    doorOb = Instantiate(doors.all[doorProp], pos, rot);

				if (SuperhotMaterials.DoSuperhot)
				{
					SuperhotMaterials.ReplaceMaterials(doorOb, EntityManager.Instance.superhotBlack);
				}

				// Prop 4 or 7 locks red, 5 or 8 locks blue, and 6 or 9 locks yellow; any other
				// value leaves the door unlocked and out of sceneDoors.
				if (prop == 7 || prop == 8 || prop == 9 || prop == 4 || prop == 5 || prop == 6)
			    {
				    var doorScript = doorOb.GetComponent<LevelEditorDoor>();
				    if (doorScript)
				    {
					    if (prop == 7 || prop == 4)
						    doorScript.SetLocked(LevelEditorDoor.KeyColour.Red);
					    else if (prop == 8 || prop == 5)
						    doorScript.SetLocked(LevelEditorDoor.KeyColour.Blue);
					    else if (prop == 9 || prop == 6)
						    doorScript.SetLocked(LevelEditorDoor.KeyColour.Yellow);
					    // The door's index is its position in sceneDoors. Unlock packets carry
					    // this index, so peers must create locked doors in the same room and wall
					    // order.
					    doorScript.doorIndex = sceneDoors.Count;
					    sceneDoors.Add(doorScript);
				    }
			    }
		    }
	    }
    }

	/// <summary>
	/// Builds every room in two passes: first all room objects, then regeneration, doors,
	/// reflection probes, bounds and a level-complete camera for each.
	/// </summary>
	public void RecreateRooms()
	{
        for (int i = 0; i < ugcLevel.roomStates.Count; i++)
        {
	        GameObject roomOb = new GameObject();
	        LevelEditorRoom room = roomOb.AddComponent<LevelEditorRoom>();
			room.playing = true;

			room.roomState = ugcLevel.roomStates[i];
	        roomOb.transform.position = new Vector3(0, room.roomState.roomInfo.yPosition, 0);
	        room.ugcLevel = ugcLevel;

	        rooms.Add(room);
        }

        // By the second pass all rooms exist, so each room's wall connections can be checked
        // against the full set.
        for (int i = 0; i < rooms.Count; i++)
        {
	        LevelEditorRoom room = rooms[i];
	        room.FullRegenerate();
	        
	        if (room.HasAWallConnection(true))
	        {
		        for (int j = 0; j < room.roomState.wallConnections.Count; j++)
		        {
			        if (room.roomState.wallConnections[j].NeedsDoor())
			        {
				        // A connection between two rooms is seen from both sides. Only the master
				        // room creates the door, so each door appears once.
				        if (room.roomState.wallConnections[j].ThisRoomIsMaster(room, j))
				        {
					        CreateDoor(room.roomState.wallConnections[j].doorProp, room, j);
				        }
			        }
		        }
	        }

	        // The probe sits at the centre of the room's wall bounds.
	        GameObject reflectionProbeObject = new GameObject();
	        reflectionProbeObject.transform.position = room.wallsRenderer.bounds.center;

            if (!SuperhotMaterials.DoSuperhot)
	        {
		        ReflectionProbe probe = reflectionProbeObject.AddComponent<ReflectionProbe>();
		        probe.size = room.wallsRenderer.bounds.size;
		        probe.boxProjection = true;
		        // The far clip plane reaches the corners of the box plus one unit: extents (5,2,4)
		        // give about 6.7 + 1 = 7.7.
		        probe.farClipPlane = room.wallsRenderer.bounds.extents.magnitude + 1;
		        reflectionProbes.Add(probe);
	        }

	        // Each room's wall bounds are added to the level bounds.
	        levelBounds.Encapsulate(room.wallsRenderer.bounds);

	        GameObject cameraPosition = new GameObject();

	        // The camera starts at a random corner at ceiling height and looks at the room centre.
	        // It then drops 0.25 units and moves 0.4 units forward, into the room.
	        var point = room.roomState.corners[UnityEngine.Random.Range(0, room.roomState.corners.Count)];
	        cameraPosition.transform.position = new Vector3(point.x, room.roomState.roomInfo.yPosition + room.roomState.roomInfo.wallHeight, point.y);
	        cameraPosition.transform.LookAt(reflectionProbeObject.transform.position);
	        cameraPosition.transform.position += new Vector3(0, -0.25f, 0);
	        cameraPosition.transform.position += cameraPosition.transform.forward * 0.4f;

	        levelProgression.levelCompleteCameraPositions[i] = cameraPosition.transform;

	        // Turned off once built, so the room no longer updates at runtime.
	        room.enabled = false;
        }
	}

	/// <summary>
	/// Builds every platform and then regenerates it. It also allocates the enemies array and adds
	/// each character, padded by one unit on each axis, to the level bounds.
	/// </summary>
	public void RecreatePlatforms()
	{
		platforms = new List<LevelEditorPlatform>(ugcLevel.platformStates.Count);

		for (int i = 0; i < ugcLevel.platformStates.Count; i++)
		{
			GameObject platformOb = new GameObject();
			LevelEditorPlatform platform = platformOb.AddComponent<LevelEditorPlatform>();
			platform.playing = true;

			platform.platformState = ugcLevel.platformStates[i];
			platform.roomInfo = ugcLevel.platformStates[i].roomInfo;
			platformOb.transform.position = new Vector3(0, platform.platformState.roomInfo.yPosition, 0);
			platform.ugcLevel = ugcLevel;

			platforms.Add(platform);
		}
        
		for (int i = 0; i < platforms.Count; i++)
		{
			platforms[i].FullRegenerate();
			platforms[i].enabled = false;
		}

		// Encapsulating position ± (1,1,1) adds a 2-unit box around each character.
		int numEnemies = ugcLevel.characters.Count;
		enemies = new Enemy[numEnemies];
		for (int i = 0; i < numEnemies; i++)
		{
			var character = ugcLevel.characters[i];
			levelBounds.Encapsulate(character.position + Vector3.one);
			levelBounds.Encapsulate(character.position - Vector3.one);
		}
	}

	/// <summary>
	/// Builds trigger volumes for every saved zone. Each gets the end-zone material, and an end
	/// zone also gets a LevelExitZone and sets hasExitZone.
	/// </summary>
	public void RecreateZones()
	{
		for (int i = 0; i < ugcLevel.zoneStates.Count; i++)
		{
			GameObject zoneOb = new GameObject();
			LevelEditorPlatform zone = zoneOb.AddComponent<LevelEditorPlatform>();
			zone.playing = true;

			zone.zoneState = ugcLevel.zoneStates[i];
			zone.roomInfo = zone.zoneState.roomInfo;
			zoneOb.transform.position = new Vector3(0, zone.roomInfo.yPosition, 0);

			zone.forceConvex = true;
			zone.ugcLevel = ugcLevel;
			zone.lastStateCorners = zone.corners.ToArray();

			if (zone.zoneState.EndZone)
			{
				hasExitZone = true;
				LevelExitZone lexZone = zoneOb.AddComponent<LevelExitZone>();
				// The exit zone is given the zone's wall highlight, ceiling and floor renderers.
				lexZone.alternateRenderers = new Renderer[]{zone.wallsHighlightRenderer, zone.ceilingRenderer, zone.floorRenderer};
			}

			zone.wallsHighlightRenderer.sharedMaterial = endZoneMaterial;
			zone.ceilingRenderer.sharedMaterial = endZoneMaterial;
			zone.floorRenderer.sharedMaterial = endZoneMaterial;

			zone.GenerateZoneForRuntime();

			zones.Add(zone);
		}
	}

	/// <summary>
	/// Adds an EnemyTriggerZone to zones that start combat or list characters, filling its enemies
	/// by saved character ID. It runs on every peer, in zone order.
	/// </summary>
	public void SetupEnemyArraysForZones()
	{
		for (int i = 0; i < zones.Count; i++)
		{
			LevelEditorPlatform zone = zones[i];

			if (zone.zoneState.StartCombat || zone.zoneState.characters.Count > 0)
			{
				var zoneTrigger = zone.wallsCollider.gameObject.AddComponent<EnemyTriggerZone>();
				zoneTrigger.triggerWhenEnter = zone.zoneState.OnEnter;
				TNObject objOnObject = zoneTrigger.GetComponent<TNObject>();
				if (objOnObject)
				{
					// Common unique IDs are handed out in call order. The same zones must get IDs
					// in the same order on every peer for their network objects to match.
					objOnObject.uid = NetObjectManager.Instance.GetCommonUniqueIDForInstantiated();
					objOnObject.Register();
				}

				if (zone.zoneState.characters.Count > 0)
				{
					zoneTrigger.enemies = new Enemy[zone.zoneState.characters.Count];
					for (int j = 0; j < zoneTrigger.enemies.Length; j++)
					{
						zoneTrigger.enemies[j] = GetEnemyByID(zone.zoneState.characters[j]);
					}

					// Only called when the zone lists characters; a start-combat zone with no
					// characters keeps an unset enemies array.
					zoneTrigger.SetupEnemiesArray();
				}
			}

			zone.enabled = false;
		}
	}

	/// <summary>
	/// Adds a LogicTriggerZone to zones that kill enemies or players or that list props, doors or
	/// spawners. Its flags come from the zone state, and its logics are the listed props'
	/// LogicTriggers.
	/// </summary>
	public void SetupLogicZones()
	{
		for (int i = 0; i < zones.Count; i++)
		{
			LevelEditorPlatform zone = zones[i];

			if (zone.zoneState.KillEnemies || zone.zoneState.KillPlayers || zone.zoneState.props.Count > 0 || zone.zoneState.doors.Count > 0 || zone.zoneState.spawners.Count > 0)
			{
				var zoneTrigger = zone.wallsCollider.gameObject.AddComponent<LogicTriggerZone>();
				zoneTrigger.toggleLogic = zone.zoneState.LogicToggle;
				zoneTrigger.setsLogicsToOn = zone.zoneState.LogicOn;
				zoneTrigger.triggerWhenEnter = zone.zoneState.OnEnter;
				zoneTrigger.worksOnce = zone.zoneState.WorksOnce;
				zoneTrigger.killsEnemies = zone.zoneState.KillEnemies;
				zoneTrigger.killsPlayers = zone.zoneState.KillPlayers;

				TNObject objOnObject = zoneTrigger.GetComponent<TNObject>();
				// The object may already have a TNObject that SetupEnemyArraysForZones registered.
				// A nonzero uid means it already has an ID, so it is not given a second one.
				if (objOnObject && objOnObject.uid == 0)
				{
					objOnObject.uid = NetObjectManager.Instance.GetCommonUniqueIDForInstantiated();
					objOnObject.Register();
				}

				// Prop IDs with no instance, or whose instance has no LogicTrigger, are left out
				// of the array.
				List<LogicTrigger> propLogicTriggers = new List<LogicTrigger>();
				for (int j = 0; j < zone.zoneState.props.Count; j++)
				{
					LogicTrigger propLogicTrigger = GetPropLogicByID(zone.zoneState.props[j]);
					if (propLogicTrigger)
					{
						propLogicTriggers.Add(propLogicTrigger);
					}
				}

				zoneTrigger.logics = propLogicTriggers.ToArray();
			}

			zone.enabled = false;
		}
	}

	/// <summary>
	/// For each logic connection, configures the source prop according to the first component it
	/// has: a world button, a timer, a waypoint or an enemy tracker. Connections whose source prop
	/// has no instance are skipped.
	/// </summary>
	public void SetupLogicProps()
	{
		int numLogicConnections = ugcLevel.logicConnections.Count;
		for (int i = 0; i < numLogicConnections; i++)
		{
			var con = ugcLevel.logicConnections[i];
			var from = con.fromProp;
			GameObject fromLogicPropInstance = GetPropInstanceByID(from);
			if (fromLogicPropInstance)
			{
				// Buttons and timers get the toggle/on flags, the listed props' LogicTriggers, and
				// the listed enemies.
				WorldButtonLevelEditorLogic wb = fromLogicPropInstance.GetComponent<WorldButtonLevelEditorLogic>();
				if (wb != null)
                {
	                wb.ToggleLogic = con.LogicToggle;
	                wb.setsLogicsToOn = con.LogicOn;
	                wb.CanUnpress = con.LogicCanUnpress;

	                List<LogicTrigger> propLogicTriggers = new List<LogicTrigger>();
	                for (int j = 0; j < con.props.Count; j++)
	                {
		                LogicTrigger propLogicTrigger = GetPropLogicByID(con.props[j]);
		                if (propLogicTrigger)
		                {
			                propLogicTriggers.Add(propLogicTrigger);
		                }
	                }

	                wb.logics = propLogicTriggers.ToArray();

	                if (con.characters.Count > 0)
	                {
		                wb.enemies = new Enemy[con.characters.Count];
		                for (int j = 0; j < wb.enemies.Length; j++)
		                {
			                wb.enemies[j] = GetEnemyByID(con.characters[j]);
		                }
	                }
                }
				else
				{
					LogicTimer tm = fromLogicPropInstance.GetComponent<LogicTimer>();
					if (tm != null)
					{
						tm.toggleLogic = con.LogicToggle;
						tm.setsLogicsToOn = con.LogicOn;

						List<LogicTrigger> propLogicTriggers = new List<LogicTrigger>();
						for (int j = 0; j < con.props.Count; j++)
						{
							LogicTrigger propLogicTrigger = GetPropLogicByID(con.props[j]);
							if (propLogicTrigger)
							{
								propLogicTriggers.Add(propLogicTrigger);
							}
						}

						tm.logics = propLogicTriggers.ToArray();

						if (con.characters.Count > 0)
						{
							tm.enemies = new Enemy[con.characters.Count];
							for (int j = 0; j < tm.enemies.Length; j++)
							{
								tm.enemies[j] = GetEnemyByID(con.characters[j]);
							}
						}
					}
					else
					{
						// A waypoint builds a path by following the chain of waypoint-to-waypoint
						// connections, then hands it to the listed enemies and moving primitives.
						LogicWaypoint wpt = fromLogicPropInstance.GetComponent<LogicWaypoint>();
						if (wpt != null)
						{
							int numChars = con.characters.Count;
							int numProps = con.props.Count;

							// A waypoint connection with no characters and no props does nothing.
							if (numChars > 0 || numProps > 0)
							{
								var curCon = con;
								bool loop = false;
								int loopIndex = 0;

								List<ushort> chainedWaypointIDs = new List<ushort>();
								List<Vector3> followPoints = new List<Vector3>();
								List<Quaternion> followRotations = new List<Quaternion>();
								followPoints.Add(fromLogicPropInstance.transform.position);
								followRotations.Add(fromLogicPropInstance.transform.rotation);
								chainedWaypointIDs.Add(from);

								// Walks the chain. Each followed waypoint adds its position and
								// rotation, and the walk moves on to the connection whose source
								// is that waypoint. It stops when no such connection exists or
								// when a waypoint repeats.
								while (curCon.props.Count > 0)
								{
									bool found = false;
									for (int j = 0; j < curCon.props.Count; j++)
									{
										var follow = curCon.props[j];
										GameObject followProp = GetPropInstanceByID(follow);
										if (followProp != null && followProp.GetComponent<LogicWaypoint>())
										{
											for (int k = 0; k < chainedWaypointIDs.Count; k++)
											{
												// Meeting a waypoint already in the chain marks a
												// loop that restarts at its index. For A→B→C→B the
												// points are A, B, C, with loop index 1.
												if (follow == chainedWaypointIDs[k])
												{
													loop = true;
													loopIndex = k;
													found = false;
													break;
												}
											}

											if (!loop)
											{
												followPoints.Add(followProp.transform.position);
												followRotations.Add(followProp.transform.rotation);
												chainedWaypointIDs.Add(follow);

												for (int k = 0; k < numLogicConnections; k++)
												{
													curCon = ugcLevel.logicConnections[k];
													if (curCon.fromProp == follow)
													{
														found = true;
														break;
													}
													curCon = null;
												}

												// A waypoint with no outgoing connection ends the
												// path there.
												if (curCon == null)
												{
													found = false;
													break;
												}
											}
										}
									}

									if (!found)
									{
										break;
									}
								}

								var followPointArray = followPoints.ToArray();

								// Enemies get the point array without the closing repeat. They are
								// told to follow it and, if it loops, where the loop restarts.
								for (int j = 0; j < numChars; j++)
								{
									var enemy = GetEnemyByID(con.characters[j]);
									enemy.preCombatMovePoints = followPointArray;
									enemy.loopPreCombatMovePoints = loop;
									enemy.loopPreCombatMovePointsIndex = loopIndex;
									enemy.followPreCombatMovePoints = true;
								}

								if (followPoints.Count > 0)
								{
									// For moving primitives a looping path is closed by repeating
									// the loop start, so A→B→C→B becomes A, B, C, B.
									if (loop)
									{
										followPoints.Add(followPoints[loopIndex]);
										followRotations.Add(followRotations[loopIndex]);
									}

									followPointArray = followPoints.ToArray();
									var followRotationArray = followRotations.ToArray();

									for (int j = 0; j < numProps; j++)
									{
										var logicTrigger = GetPropLogicByID(con.props[j]);
										// Only listed props whose LogicTrigger is a
										// LevelEditorPrimitive get the path; others are ignored.
										if (logicTrigger is LevelEditorPrimitive pathingPrimitive)
										{
											pathingPrimitive.followPath = followPointArray;
											pathingPrimitive.followPathRotations = followRotationArray;
											pathingPrimitive.SetupPathing();
										}
									}
								}
							}
						}
						else
						{
							LogicEnemyTracker enTracker = fromLogicPropInstance.GetComponent<LogicEnemyTracker>();
							if (enTracker != null)
							{
								List<LogicTrigger> propLogicTriggers = new List<LogicTrigger>();
								for (int j = 0; j < con.props.Count; j++)
								{
									LogicTrigger propLogicTrigger = GetPropLogicByID(con.props[j]);
									if (propLogicTrigger)
									{
										propLogicTriggers.Add(propLogicTrigger);
									}
								}

								enTracker.logics = propLogicTriggers.ToArray();

								if (con.characters.Count > 0)
								{
									enTracker.enemies = new Enemy[con.characters.Count];
									for (int j = 0; j < enTracker.enemies.Length; j++)
									{
										enTracker.enemies[j] = GetEnemyByID(con.characters[j]);
									}
								}

								// The tracker's enemy count is the number of listed character IDs,
								// even when some of them resolve to null.
								enTracker.enemyCount = con.characters.Count;
								enTracker.hasEnemiesSet = true;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Builds every stairs object at its saved position and rotation, then regenerates each and
	/// disables it.
	/// </summary>
	public void RecreateStairs()
	{
		stairs = new List<LevelEditorStairs>(ugcLevel.stairs.Count);

		for (int i = 0; i < ugcLevel.stairs.Count; i++)
		{
			GameObject stairsOb = new GameObject();
			LevelEditorStairs lvlStairs = stairsOb.AddComponent<LevelEditorStairs>();
			lvlStairs.playing = true;

			lvlStairs.stairsInfo = ugcLevel.stairs[i];
			stairsOb.transform.position = lvlStairs.stairsInfo.position;
			stairsOb.transform.rotation = lvlStairs.stairsInfo.rotation;
			stairs.Add(lvlStairs);
		}

		for (int i = 0; i < stairs.Count; i++)
		{
			stairs[i].FullRegenerate();
			stairs[i].enabled = false;
		}
	}

	/// <summary>
	/// Sets the number of static weapons a client must wait for, taken from the host's finalise
	/// message, so clients do not sit out the full 20-second timeout.
	/// </summary>
	public void CheckFinaliseWeapons(uint numStaticWeapons)
	{
		NumStaticWeaponPropsToBeCreated = (int)numStaticWeapons;
	}
    
	/// <summary>
	/// Instantiates props on every peer, then either creates weapons on the host or places
	/// missing-object markers on clients. It finishes with prop parenting, per-prop layer fixes and
	/// Superhot materials.
	/// </summary>
	public IEnumerator RecreateObjects()
	{
        CreatingObjects = true;

        // In multiplayer every network object inside each prop gets a common ID in instantiation
        // order, so the same prop list gives matching IDs on every peer.
        if (NetworkManager.IsMultiplayer)
        {
	        for (int i = 0; i < ugcLevel.props.Count; i++)
	        {
		        LastCreatedItemID = ugcLevel.props[i].id;
		        ushort propIndex = ugcLevel.props[i].objectIndex;
		        LastCreatedItemIndex = propIndex;
		        if (propIndex < props.all.Length)
		        {
			        GameObject prop = Instantiate(props.all[propIndex], ugcLevel.props[i].position, ugcLevel.props[i].rotation);
			        ugcLevel.props[i].gameObject = prop;
			        propInstances.Add(prop);

			        TNObject[] tNObjects = prop.GetComponentsInChildren<TNObject>();
			        int len = tNObjects.Length;
			        for (int j = 0; j < len; j++)
			        {
				        tNObjects[j].uid = NetObjectManager.Instance.GetCommonUniqueIDForInstantiated();
				        tNObjects[j].Register();
			        }
		        }
		        else
		        {
			        // Unknown object indices still get an entry, so propInstances stays aligned
			        // with ugcLevel.props.
			        propInstances.Add(Instantiate(missingObjectPrefab, ugcLevel.props[i].position, Quaternion.identity));
		        }
	        }
        }
        else
        {
	        for (int i = 0; i < ugcLevel.props.Count; i++)
	        {
		        LastCreatedItemID = ugcLevel.props[i].id;
		        ushort propIndex = ugcLevel.props[i].objectIndex;
		        LastCreatedItemIndex = propIndex;
		        if (propIndex < props.all.Length)
		        {
			        GameObject prop = Instantiate(props.all[propIndex], ugcLevel.props[i].position, ugcLevel.props[i].rotation);
			        ugcLevel.props[i].gameObject = prop;
			        propInstances.Add(prop);
		        }
		        else
		        {
			        propInstances.Add(Instantiate(missingObjectPrefab, ugcLevel.props[i].position, Quaternion.identity));
		        }
	        }
        }

        if (NetworkManager.IsSinglePlayerOrHost)
        {
	        // With the no-weapons modifier set, only static weapon props are created; ordinary
	        // weapons are skipped.
	        bool noWeaponsModifierSet = LevelModifiers.IsModifierSet(LevelModifiers.Modifier.NoWeapons, false);
	        NumStaticWeaponPropsToBeCreated = 0;

			for (int i = 0; i < ugcLevel.weapons.Count; i++)
	        {
		        ushort weaponIndex = ugcLevel.weapons[i].objectIndex;
		        LastCreatedItemIndex = weaponIndex;
		        if (weaponIndex < weapons.allI.Length)
		        {
			        Quaternion rot = ugcLevel.weapons[i].rotation;
			        // An all-zero quaternion is not a valid rotation, so it is replaced with
			        // identity.
			        if (rot.w == 0 && rot.x == 0 && rot.z == 0 && rot.y == 0)
			        {
				        rot = Quaternion.identity;
			        }

			        bool isStaticWeaponProp = ugcLevel.weapons[i].staticWeaponProp;

			        if (isStaticWeaponProp || !noWeaponsModifierSet)
			        {
				        EntityManager.CreateWeapon(weapons.allI[weaponIndex].assetRef, ugcLevel.weapons[i].position, rot, Vector3.zero, 0, 0, 0, 0, false, ugcLevel.weapons[i].fixedInPlace, ugcLevel.weapons[i].fixedInPlace, ugcLevel.weapons[i].canBePickedUpByEnemies, ugcLevel.weapons[i].unbreakable, isStaticWeaponProp, false, false, false, ugcLevel.weapons[i].id, weaponIndex);

			        	if (isStaticWeaponProp)
			        	{
			        		NumStaticWeaponPropsToBeCreated++;
			        	}
			        }
		        }
		        else
		        {
			        Instantiate(missingObjectPrefab, ugcLevel.weapons[i].position, Quaternion.identity);
		        }
	        }

	        // Waits up to 20 real-time seconds for the static weapon props to be counted as
	        // created.
	        float stopWaitingForStaticWeaponsAtTime = Time.realtimeSinceStartup + 20f;
	        while (NumStaticWeaponPropsToBeCreated > NumStaticWeaponPropsCreated && Time.realtimeSinceStartup < stopWaitingForStaticWeaponsAtTime)
	        {
		        yield return null;
	        }

	        // Clients receive the host's count so their own wait can end as soon as their count
	        // matches.
	        if (NetworkManager.IsMultiplayer)
	        {
		        //Forces/syncs all clients with an accurate number of static weapons so they don't have to wait for 20s to finish
		        NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, PTTRNet.UIntByteArray((uint)NumStaticWeaponPropsToBeCreated, PTTRNet.MessageTypeWorkshopLevelFinaliseWeapons), 0);
	        }

	        EntityManager.FinaliseStaticWeapons();
        }
        else
        {
	        // Clients create no weapons here; they only mark weapons whose object index is
	        // unknown.
	        for (int i = 0; i < ugcLevel.weapons.Count; i++)
	        {
		        LastCreatedItemID = ugcLevel.weapons[i].id;
		        ushort weaponIndex = ugcLevel.weapons[i].objectIndex;
		        LastCreatedItemIndex = weaponIndex;
		        if (weaponIndex >= weapons.allI.Length)
		        {
			        Instantiate(missingObjectPrefab, ugcLevel.weapons[i].position, Quaternion.identity);
		        }
	        }
        }

        LevelEditor.DoPropParenting(ugcLevel);

        // propInstances is indexed by prop order, so the same index gives each prop's saved ID.
        for (int i = 0; i < ugcLevel.props.Count; i++)
        {
	        GameObject propOb = propInstances[i];

	        if (propOb)
	        {
		        ushort propId = ugcLevel.props[i].id;

		        SetNonStaticIfRequired(propOb, propId);

				if (SuperhotMaterials.DoSuperhot)
				{
					var worldButton = propOb.GetComponent<WorldButton>();
					if (worldButton)
					{
						// Key pickups keep their materials. Other buttons recolour only their
						// button renderers when they have any, and the whole object otherwise.
						if (!propOb.GetComponent<KeyPickup>())
						{
							if (worldButton.buttonRenderers != null && worldButton.buttonRenderers.Length > 0)
							{
								SuperhotMaterials.ReplaceMaterials(propOb, worldButton.buttonRenderers, EntityManager.Instance.superhotWhite);
							}
							else
							{
								SuperhotMaterials.ReplaceMaterials(propOb, EntityManager.Instance.superhotWhite);
							}
						}
					}
					else
					{
						SuperhotMaterials.ReplaceMaterials(propOb, EntityManager.Instance.superhotWhite);
					}
				}
	        }
        }

        CreatingObjects = false;
    }

	/// <summary>
	/// Allocates the enemies array on every peer. On the host it also resets level progression to
	/// the character count and spawns each character with its weapon, shield, appearance, faction
	/// and idle animation.
	/// </summary>
	public void RecreateCharacters()
	{
		int numEnemies = ugcLevel.characters.Count;
		enemies = new Enemy[numEnemies];

		if (NetworkManager.IsSinglePlayerOrHost)
		{
			bool noWeaponsModifierSet = LevelModifiers.IsModifierSet(LevelModifiers.Modifier.NoWeapons, false);

			LevelProgression.Instance.Reset();
			LevelProgression.Instance.SetNumEnemies(numEnemies, 0);

			if (NetworkManager.IsMultiplayer)
			{
				NetSceneManager.Instance.MatchInfoSync();
			}

			for (int i = 0; i < numEnemies; i++)
			{
				var character = ugcLevel.characters[i];
				WeaponInfo weapon = null;
				// Weapon and shield values are 1-based, with 0 meaning none: Weapon 3 selects
				// weapons.allI[2].
				if (!noWeaponsModifierSet && character.Weapon > 0 && character.Weapon - 1 < weapons.indicesAllNoShields.Length)
				{
					weapon = weapons.allI[character.Weapon - 1];
				}
				WeaponInfo shield = null;
				// A shield is given only when there is no weapon or the weapon allows a shield.
				if (!noWeaponsModifierSet && (!weapon || weapon.canHoldWithShield) && character.Shield > 0 && character.Shield - 1 < weapons.shieldsI.Length)
				{
					shield = weapons.shieldsI[character.Shield - 1];
				}

				// An enemy type beyond the list falls back to type 0.
				if (character.enemyType >= Instance.characters.enemyTypes.Length)
				{
					character.enemyType = 0;
				}

				// Body types below 5 spawn as that Enemy.Type with weapon and shield. Types 5 and
				// 6 use the first beneath option with the enemy type's settings and no weapons.
				// Types 7 and up take both settings and appearance from the beneath option.
				if (character.bodyType < 5)
				{
					EnemySettings settings = Instance.characters.enemyTypes[character.enemyType].settings;
					EnemyAppearance.EnumEnemyAppearance appearance = Instance.characters.enemyTypes[character.enemyType].eAppearance;
					if (character.appearance > 0)
					{
						var appearanceTypeId = character.appearance;
						var parsedAppearance = EntityManager.Instance.EnemyEditorAppearanceFromIndex((short)(appearanceTypeId - 1));
						if (parsedAppearance != EnemyAppearance.EnumEnemyAppearance.None)
						{
							appearance = parsedAppearance;
						}
					}

					Enemy.AdditionalSpawnInfo extraInfo = new Enemy.AdditionalSpawnInfo();

					// Saved faction values above 6 become 26, and the rest are shifted down by
					// one, so 3 becomes 2 and 0 becomes -1.
					if (character.faction > 6)
					{
						extraInfo.faction = 26;
					}
					else
					{
						extraInfo.faction = (short)(character.faction - 1);
					}

					// Animation 0, or an index past the editor list, lets the enemy pick its own
					// idle animation. Otherwise the value is 1-based into that list.
					if (character.nonCombatAnimation == 0 || character.nonCombatAnimation - 1 >= EntityManager.Instance.nonCombatAnimationsForEditor.Length)
					{
						extraInfo.nonCombatAnimation = Enemy.AdditionalSpawnInfo.NON_COMBAT_ANIMATION_ROLL_FOR_IT;
					}
					else
					{
						extraInfo.nonCombatAnimation = (short)EntityManager.Instance.nonCombatAnimationsForEditor[character.nonCombatAnimation - 1];
					}

					// The character's index i is passed through so SetupEnemy can store the enemy
					// in slot i. The random value is drawn from 1 to 19999.
					EntityManager.SpawnEnemy(character.position, character.rotation, settings, appearance, extraInfo, weapon ? weapon.weaponTypeID : (short)-1, shield ? shield.shieldTypeID : (short)-1, (Enemy.Type)character.bodyType, i, UnityEngine.Random.Range(1, 20000));
				}
				else if (character.bodyType < 7)
				{
					EnemySettings settings = Instance.characters.enemyTypes[character.enemyType].settings;
					EnemyAppearance.EnumEnemyAppearance appearance = Instance.characters.enemyTypes[character.enemyType].eAppearance;
					if (character.appearance > 0)
					{
						var appearanceTypeId = character.appearance;
						var parsedAppearance = EntityManager.Instance.EnemyEditorAppearanceFromIndex((short)(appearanceTypeId - 1));
						if (parsedAppearance != EnemyAppearance.EnumEnemyAppearance.None)
						{
							appearance = parsedAppearance;
						}
					}

					Enemy.AdditionalSpawnInfo extraInfo = new Enemy.AdditionalSpawnInfo();
					
					if (character.faction > 6)
					{
						extraInfo.faction = 26;
					}
					else
					{
						extraInfo.faction = (short)(character.faction - 1);
					}

					if (character.nonCombatAnimation == 0 || character.nonCombatAnimation - 1 >= EntityManager.Instance.nonCombatAnimationsForEditor.Length)
					{
						extraInfo.nonCombatAnimation = Enemy.AdditionalSpawnInfo.NON_COMBAT_ANIMATION_ROLL_FOR_IT;
					}
					else
					{
						extraInfo.nonCombatAnimation = (short)EntityManager.Instance.nonCombatAnimationsForEditor[character.nonCombatAnimation - 1];
					}

					if (character.bodyType < 7)
					{
						EntityManager.SpawnEnemy(character.position, character.rotation, settings, appearance, extraInfo, -1, -1, Instance.characters.beneathOptions[character.bodyType].enemyType[0], i, UnityEngine.Random.Range(1, 20000));
					}
					else
					{
						EntityManager.SpawnEnemy(character.position, character.rotation, settings, appearance, extraInfo, weapon ? weapon.weaponTypeID : (short)-1, shield ? shield.shieldTypeID : (short)-1, Instance.characters.beneathOptions[character.bodyType].enemyType[0], i, UnityEngine.Random.Range(1, 20000));
					}
				}
				else
				{
					EnemySettings settings = Instance.characters.beneathOptions[character.bodyType].enemySettings[0];
					EnemyAppearance.EnumEnemyAppearance appearance = settings.enemyInstanceSettings.eAppearance;

					if (Instance.characters.beneathOptions[character.bodyType].enemyAppearanceOptions != null && Instance.characters.beneathOptions[character.bodyType].enemyAppearanceOptions.Length > 0)
					{
						appearance = Instance.characters.beneathOptions[character.bodyType].enemyAppearanceOptions[0];
					}

					Enemy.AdditionalSpawnInfo extraInfo = new Enemy.AdditionalSpawnInfo();

					if (character.faction > 6)
					{
						extraInfo.faction = 26;
					}
					else
					{
						extraInfo.faction = (short)(character.faction - 1);
					}

					EntityManager.SpawnEnemy(character.position, character.rotation, settings, appearance, extraInfo, -1, -1, Instance.characters.beneathOptions[character.bodyType].enemyType[0], i, UnityEngine.Random.Range(1, 20000));
				}
			}
		}
	}

	/// <summary>
	/// A primitive prop that a waypoint connection targets is moved to the default layer and made
	/// non-static throughout its hierarchy, so it can follow the path set later in SetupLogicProps.
	/// Any other primitive loses its decal system.
	/// </summary>
	void SetNonStaticIfRequired(GameObject propOb, ushort propId)
	{
		var propPrim = propOb.GetComponent<LevelEditorPrimitive>();
		if (propPrim != null)
		{
			bool handled = false;

			int numLogicConnections = ugcLevel.logicConnections.Count;
			for (int i = 0; i < numLogicConnections; i++)
			{
				var con = ugcLevel.logicConnections[i];
				GameObject fromLogicPropInstance = GetPropInstanceByID(con.fromProp);

				if (fromLogicPropInstance)
				{
					LogicWaypoint wpt = fromLogicPropInstance.GetComponent<LogicWaypoint>();
					if (wpt != null)
					{
						int len = con.props.Count;
						for (int j = 0; j < len; j++)
						{
							if (con.props[j] == propId)
							{
								SetLayerAndStaticRecursively(propOb, LayerManager.DefaultLayer, false);
								handled = true;
							}
						}
					}
				}
			}

			if (!handled)
			{
				var decalSystem = propPrim.GetComponent<PTTRDecalSystem>();
				if (decalSystem)
				{
					Destroy(decalSystem);
				}
			}
		}
	}

	/// <summary>
	/// Applies the layer and static flag to the object and, depth first, to every descendant.
	/// </summary>
	public static void SetLayerAndStaticRecursively(GameObject go, int layer, bool isStatic)
	{
		go.layer = layer;
		go.isStatic = isStatic;
		Transform t = go.transform;
		int childCount = t.childCount;
		for (int i = 0; i < childCount; i++)
		{
			SetLayerAndStaticRecursively(t.GetChild(i).gameObject, layer, isStatic);
		}
	}

	/// <summary>
	/// Returns the paint material at this index, or material 0 when the index is out of range.
	/// </summary>
	public static Material GetMaterial(ushort index)
	{
		if (index < Instance.paintMaterials.all.Length)
		{
			return Instance.paintMaterials.all[index];
		}
		else
		{
			return Instance.paintMaterials.all[0];
		}
	}

	/// <summary>
	/// Fills the shared Enemy.instanceSettings from a saved character before it spawns. A
	/// non-negative originalIndex takes priority over enemyIndex, and an index out of range changes
	/// nothing.
	/// </summary>
	public static void SetupSettingsForEnemy(int enemyIndex, short originalIndex)
	{
		int index = (originalIndex >= 0 ? originalIndex : enemyIndex);
		if (Instance.ugcLevel.characters.Count > index && index >= 0)
		{
			UGCLevel.Character character = Instance.ugcLevel.characters[index];

			// These settings are static and shared, so they must be filled right before the
			// matching enemy reads them.
			Enemy.readFromInstanceSettings = true;
			Enemy.instanceSettings.attackPlayerFirst = character.AttackPlayerFirst;
			Enemy.instanceSettings.canBeKnockedDown = character.CanBeKnockedDown;
			Enemy.instanceSettings.survivesBrainDamage = character.SurvivesBrainDamage;
			Enemy.instanceSettings.dropsWeaponOnKnockDown = character.DropsWeaponOnKnockdown;
			Enemy.instanceSettings.canPickUpWeapons = character.CanPickUpWeapons;
			Enemy.instanceSettings.explodeOnHits = character.ExplodesOnKills;
			Enemy.instanceSettings.randomlyMoveBeforeCombat = character.RandomlyMoveBeforeCombat;
			Enemy.instanceSettings.bonesCantBreakWhileAlive = character.UnbreakableBones;
			Enemy.instanceSettings.health = character.health;
			Enemy.instanceSettings.attackDamageMultiplier = character.damageMultiplier;
			Enemy.instanceSettings.attackSpeedMultiplier = character.speedMultiplier;
			Enemy.instanceSettings.useProximitySphere = character.useProximityTrigger;
			// A range above 0 means the proximity sphere and vision cone are active before combat;
			// a range of 0 turns that off.
			Enemy.instanceSettings.proximitySphereActiveBeforeCombat = character.proximityTriggerRange > 0;
			Enemy.instanceSettings.proximitySphereRange = character.proximityTriggerRange;
			Enemy.instanceSettings.useVisionCone = character.useVisionCone;
			Enemy.instanceSettings.visionConeActiveBeforeCombat = character.visionConeRange > 0;
			Enemy.instanceSettings.visionConeRange = character.visionConeRange;
			Enemy.instanceSettings.useCustomScale = character.customScale == 1;
			Enemy.instanceSettings.customScaleMin = character.minScale;
			Enemy.instanceSettings.customScaleMax = character.maxScale;

			// Starts from the enemy type's appearance and switches to the saved 1-based appearance
			// when that one loads.
			EnemyAppearance editorAppearance = PTTRResourceManager.GetEnemyAppearance(Instance.characters.enemyTypes[character.enemyType].eAppearance);
			if (character.appearance > 0)
			{
				var appearanceTypeId = character.appearance;
				var loadAppearance = PTTRResourceManager.GetEnemyAppearance(EntityManager.Instance.EnemyEditorAppearanceFromIndex((short)(appearanceTypeId - 1)));
				if (loadAppearance != null)
				{
					editorAppearance = loadAppearance;
				}
			}

			if (editorAppearance != null && editorAppearance.forcedExtraObjects != null && editorAppearance.forcedExtraObjects.Length > 0)
			{
				for (int i = 0; i < editorAppearance.forcedExtraObjects.Length; i++)
				{
					Enemy.ExtraObject toAdd = editorAppearance.forcedExtraObjects[i];
					// When no extra objects are set, the appearance's array itself is used.
					// Array.Resize always makes a new array, so a later append never grows the
					// appearance's copy.
					if (Enemy.instanceSettings.extraObjects == null || Enemy.instanceSettings.extraObjects.Length == 0)
					{
						Enemy.instanceSettings.extraObjects = editorAppearance.forcedExtraObjects;
					}
					else
					{
						bool exists = false;
						for (int j = 0; j < Enemy.instanceSettings.extraObjects.Length; j++)
						{
							if (Enemy.instanceSettings.extraObjects[j].extraEnemyObject == toAdd.extraEnemyObject)
							{
								exists = true;
								break;
							}
						}

						if (!exists)
						{
							// Forced extras are added only if no existing entry has the same extra
							// object, so repeated calls do not add duplicates.
							Array.Resize(ref Enemy.instanceSettings.extraObjects, Enemy.instanceSettings.extraObjects.Length + 1);
							Enemy.instanceSettings.extraObjects[Enemy.instanceSettings.extraObjects.Length - 1] = toAdd;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Stores a spawned enemy in its slot and counts it toward the loading wait. An enemy with an
	/// out-of-range index does not count toward level progression. A non-negative originalIndex is
	/// kept; otherwise the enemy's own index is kept.
	/// </summary>
	public static void SetupEnemy(int enemyIndex, Enemy enemy, short originalIndex)
	{
		if (enemyIndex < Instance.enemies.Length && enemyIndex >= 0)
		{
			Instance.enemies[enemyIndex] = enemy;
			Instance.enemiesCreated++;
		}
		else
		{
			enemy.countsTowardsLevelProgression = false;
		}
		enemy.originalIndex = (originalIndex >= 0 ? originalIndex : (short)enemyIndex);
	}

	public void DestroyKeySync(int keyIndex) //network message to destory a key on all clients
	{
		if (NetworkManager.IsMultiplayer && keyIndex >= 0 && keyIndex < sceneKeys.Length && sceneKeys[keyIndex] != null)
		{
			// The state-change packet is 6 bytes: message ID, the Int32 key index in bytes 1–4,
			// and the level packet ID in byte 5.
			byte[] b = new byte[6];
			b[0] = (byte)NetworkManager.MessageIDs.DestroyKey;
			Array.Copy(BitConverter.GetBytes(keyIndex), 0, b, 1, 4);
			b[5] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeUGCStateChange);
			NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, b, PTTRNet.MessageTypeUGCStateChange);
		}
	}
	/// <summary>
	/// Destroys the key at this index and clears its slot, so a repeated message for the same key
	/// does nothing.
	/// </summary>
	public void DestroyKey(int keyIndex)
	{
		if (keyIndex >= 0 && keyIndex < sceneKeys.Length && sceneKeys[keyIndex] != null)
		{
			Destroy(sceneKeys[keyIndex]);
			sceneKeys[keyIndex] = null;
		}
	}

	public void UnlockDoorSync(int doorIndex) //network message to unlock a door on all clients
	{
		if (NetworkManager.IsMultiplayer && doorIndex >= 0 && doorIndex < sceneDoors.Count && sceneDoors[doorIndex] != null)
		{
			// Uses the same 6-byte layout as DestroyKeySync, carrying the door's sceneDoors index.
			byte[] b = new byte[6];
			b[0] = (byte)NetworkManager.MessageIDs.UnlockDoor;
			Array.Copy(BitConverter.GetBytes(doorIndex), 0, b, 1, 4);
			b[5] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeUGCStateChange);
			NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, b, PTTRNet.MessageTypeUGCStateChange);
		}
	}
	/// <summary>
	/// Unlocks the door at this sceneDoors index; invalid or empty indices are ignored.
	/// </summary>
	public void UnlockDoor(int doorIndex)
	{
		if (doorIndex >= 0 && doorIndex < sceneDoors.Count && sceneDoors[doorIndex] != null)
		{
			sceneDoors[doorIndex].Unlock(false);
		}
	}

	/// <summary>
	/// Sends a received state-change packet to the matching handler by its first byte. It reads the
	/// Int32 index at byte 1 only when at least 5 bytes are present.
	/// </summary>
	public void HandleStateChangePacket(byte[] bytes)
	{
		if (bytes.Length > 0)
		{
			if (bytes[0] == (int)NetworkManager.MessageIDs.DestroyKey)
			{
				if (bytes.Length > 4)
				{
					this.DestroyKey(BitConverter.ToInt32(bytes, 1));
				}
			}
			else if (bytes[0] == (int)NetworkManager.MessageIDs.UnlockDoor)
			{
				if (bytes.Length > 4)
				{
					this.UnlockDoor(BitConverter.ToInt32(bytes, 1));
				}
			}
		}
	}

}
