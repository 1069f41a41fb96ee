/*
 * Holds the shared state for building a level from addressable modules, and sets up and tears down
 * global game state around it. OnEnable registers the component as the static Instance and resets
 * global flags, choosing where progression comes from: data downloaded from the host for non-host
 * multiplayer clients, or the current save slot otherwise. Module prefabs load asynchronously
 * through LoadModule and are cached in LoadedModules, which GetModuleResource checks first. The
 * static random helpers draw every value from the one levelRNG on Instance. OnDestroy releases
 * every loaded module and the background sprite handle, clears caches and static references, and
 * restores global flags so a later generator starts fresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.Mathematics;
using Rewired;
using FMODUnity;
using UnityEngine.Playables;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

using UnityEngine.UI;

public partial class ModuleLevelGenerator : MonoBehaviour
{
    public const float TileSize = 5f;
    public const string BeneathAreaEditorPref = "BeneathForceArea";
    /// <summary>
    /// Set in OnEnable and cleared in OnDestroy; the static random helpers dereference it, so they
    /// work only while a generator is enabled.
    /// </summary>
    public static ModuleLevelGenerator Instance = null;

    /// <summary>
    /// Jagged array of placed modules; OnDestroy nulls each entry, then each row, then the array
    /// itself.
    /// </summary>
    Module[][] sceneModules;
    Transform corridorParent;

    int[] numStandardRooms;
    int numStandardModules = -1;

    private Vector3 spawnPointForPursuer = Vector3.zero;

    public AssetReference backupModuleCollectionRef;
    public AssetReference[] areaModuleCollectionsRefs;

    public bool noEnemies = false;

    ModuleCollection useModuleCollection = null;
    public BeneathEnemyInfo forceEnemy = null;
    public AssetReference[] transitionModulesRefs;
    public BeneathLevel level = null;
    public GameObject[] cavAreaObjects;
    public GameObject[] cryAreaObjects;
    public GameObject[] ruiAreaObjects;
    public GameObject[] islAreaObjects;
    public GameObject[] triAreaObjects;
    public GameObject[] firAreaObjects;
    public GameObject[] firBossAreaObjects;

    public AssetReference cavesBackgroundAssetRef;
    public AssetReference caves2BackgroundAssetRef;
    public AssetReference caves3BackgroundAssetRef;
    public AssetReference crystalCavernsBackgroundAssetRef;
    public AssetReference crystalCaverns2BackgroundAssetRef;
    public AssetReference ruinsBackgroundAssetRef;
    public AssetReference ruins2BackgroundAssetRef;
    public AssetReference ruins3BackgroundAssetRef;
    public AssetReference islandsBackgroundAssetRef;
    public AssetReference islands2BackgroundAssetRef;
    public AssetReference constructBackgroundAssetRef;
    public AssetReference fireAndBloodBackgroundAssetRef;
    public AssetReference fireAndBlood2BackgroundAssetRef;

    public Canvas loadingCanvas;
    public CanvasGroup loadingCanvasGroup;
    public Image loadingBackground1;
    public Image loadingBackground2;
    /// <summary>
    /// Released in OnDestroy when loadedBackground is set or the handle is still valid, and
    /// loadedBackground is then reset.
    /// </summary>
    AsyncOperationHandle<Sprite> backgroundAssetHandle;
    bool loadedBackground = false;

    /// <summary>
    /// OnEnable assigns this array to the static RandomVolumeColours, so both names refer to the
    /// same array object rather than a copy.
    /// </summary>
    public Color[] randomVolumeColours = new Color[16];
    public static Color[] RandomVolumeColours;
    public GameObject[] islandNodePrefab;
    public Light upLight;
    public Light downLight;
    public Compass compass;
    public JALVIRIOSoundSource ambientSound;
    public GameObject pursuer;
    public GuidingLight guidingLight;
    public BeneathEnemyInfo goldenGlovesInfo;
    public BeneathEnemyInfo gremlinInfo;
    public Material[] tendrilMaterials;
    public BeneathWeaponInfo[] startWeaponsWeak;
    public BeneathWeaponInfo[] startWeaponsMedium;
    public BeneathWeaponInfo[] startWeaponsStrong;
    public BeneathWeaponInfo[] startShieldsWeak;
    public BeneathWeaponInfo[] startShieldsStrong;
    public GameObject textExit;
    public GameObject invisibleExit;
    public GameObject sacrificialChest;
    GameObject sacrificialChestInstance = null;
    public GameObject pursuerPortal;
    GameObject pursuerPortalInstance = null;
    Vector3 pursuerSpawnPosition;
    PursuerPortal pursuerPortalComponent = null;
    public BeneathWeaponInfo pursuerTrap;
    public BeneathWeaponInfo islandArtifact;
    public GameObject islandAltar;
    ISLPortal islPortal;
    int islSpecialEnemiesAdded = 0;
    public Material triSkybox;
    Material triSkyboxInstance = null;
    private const string triSkyboxColourParam = "_SkyTint";
    Vector3 triPursuerPos;
    public EnemySettings tricksterPurserSettings;
    public WeaponInfo tricksterPursuerWeaponInfo;
    CaptiveRoom captiveRoom = null;
    bool lowerAndDestroyISLStuff = false;
    float lowerAndDestroyISLStuffTime = 0f;
    bool destroyRUIStuff = false;
    public GameObject[] firPursuers;
    float firPursuerTimer = 0f;
    int firPursuerIndex = -1;
    Vector3[] firPlatformSoundPoints;
    NecromancerBossSetup necromancerBossSetup = null;
    ISLBossSetup islBossSetup = null;
    TRIBossSetup tricksterBossSetup = null;
    FIRBossSetup firBossSetup = null;
    StartRoom startRoom = null;
    Transform levelTransform;

    /// <summary>
    /// Returns 0 when the spawned enemy list has not been created yet, so callers never need a null
    /// check.
    /// </summary>
    public int GetNumSpawnedEnemies()
    {
        if (spawnedEnemies != null)
        {
            return spawnedEnemies.Count;
        }

        return 0;
    }

    int[] randomObserverSpecials;
    int[] specialEnemiesIndices = null;
    int numStandardEnemySpecials = 0;
    int numObserverSpecials = 0;
    int numObserversSpawned = 0;
    int numObserversPreSpawned = 0;
    int enemyIndex = 0;
    bool stopProcessingEnemySpawns = false;
    const int NumTilesInARowForLongCorridor = 18;

    Vector3 levelMinPoint;
    Vector3 levelMaxPoint;
    bool hasLoadedSavedPlayerData = false;
    bool completedSpawningPickupInstances = false;
    bool loadingModules = false;
    public const int NumNoteworthAttemptsToMake = 10000;

    const string BeneathModulesStr = "BeneathModules/";

    float timePlayingLevel = 0f;
    /// <summary>
    /// Starts an asynchronous load and stores the wrapper in LoadedModules under its location
    /// before the load completes, so the returned module may still be loading. Dictionary.Add
    /// throws on a duplicate key, so callers must check the cache first, as GetModuleResource does.
    /// It also sets loadingModules.
    /// </summary>
    public ModuleLevelGenerator.AddressableModule LoadModule(string moduleLocation)
    {
        ModuleLevelGenerator.AddressableModule module;
        loadingModules = true;
        module = new ModuleLevelGenerator.AddressableModule(Addressables.LoadAssetAsync<GameObject>(moduleLocation));
        LoadedModules.Add(moduleLocation, module);
        return module;
    }

    int[][] roomTypesForLevel;

    /// <summary>
    /// All three static helpers pull from the same levelRNG, so each call advances one shared
    /// sequence and changing the order or number of calls changes every later value. Calling them
    /// while Instance is null throws a NullReferenceException.
    /// </summary>
    public static float GetRandomRange(float min, float max)
    {
        return Instance.levelRNG.Range(min, max);
    }

    public static int GetRandomRange(int min, int max)
    {
        return Instance.levelRNG.Range(min, max);
    }

    public static float GetRandomValue()
    {
        return Instance.levelRNG.Value;
    }

    bool routineFailed = false;

    /// <summary>
    /// Returns the cached module for moduleStr when present, otherwise starts a new load through
    /// LoadModule, which also caches it. Repeated requests for one location therefore share one
    /// handle, and OnDestroy releases that handle once.
    /// </summary>
    private ModuleLevelGenerator.AddressableModule GetModuleResource(string stringBase, string moduleStr)
    {
        ModuleLevelGenerator.AddressableModule module = null;
        if (LoadedModules.TryGetValue(moduleStr, out module) == false)
        {
            module = LoadModule(moduleStr);
        }

        return module;
    }

    float blah = 0f;
    const string SoundPlatformCollapse = "PlatformCollapse";
    const string SoundPlatformSurface = "PlatformSurface";

    /// <summary>
    /// level is a UnityEngine.Object, so the implicit bool test also treats a destroyed level as
    /// absent and returns Vector3.zero.
    /// </summary>
    public Vector3 EndPosition()
    {
        if (level)
        {
            return level.exitPosition;
        }
        return Vector3.zero;
    }

    private int largestPathAreaSize;
    const int MinWalkableAreaSize = 200;
    const int MinFirAreaNavSize = 70;

    float chancesTotal;
    float chancesTotalUnlockables;
    float unlockableChance;
    List<BeneathWeaponInfo> availableWeapons;
    List<BeneathWeaponInfo> availableWeaponsUnlocked;
    List<BeneathWeaponInfo> availableWeaponsDefault;
    int numAvailableWeapons;
    int numAvailableWeaponsUnlocked;
    int numAvailableWeaponsDefault;

    ModuleFIR currentEnteredFirRoom = null;
    int numFirRoomsEntered = 0;
    int totalNumRooms;
    int noEnemyAreasCount = 0;
    int[] numEnemiesInRooms;
    BeneathEnemyInfo[][] enemiesForRooms;
    const int NNConstaintTags = -3;

    /// <summary>
    /// Instance is cleared first, so the static random helpers stop working as teardown begins.
    /// Exiting is set before the save, the in-progress save data is then cleared, and the runtime
    /// module collection copy is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        Instance = null;
        Beneath.Exiting = true;
        Beneath.SaveIfChanged(true);
        Beneath.ClearInProgressSaveData();
        if (useModuleCollection)
        {
            Destroy(useModuleCollection);
            useModuleCollection = null;
        }

        if (loadedBackground || backgroundAssetHandle.IsValid())
        {
            Addressables.Release(backgroundAssetHandle);
            loadedBackground = false;
        }
        DestroyAllOriginalEnemies = false;
        DestroyAllSpawnedEnemies = false;
        corridorModules.Clear();
        // Each nested row is emptied before it is dropped, leaving no path from a stale reference
        // to the placed modules.
        if (sceneModules != null)
        {
            for (int i = 0; i < sceneModules.Length; i++)
            {
                if (sceneModules[i] != null)
                {
                    for (int j = 0; j < sceneModules[i].Length; j++)
                    {
                        sceneModules[i][j] = null;
                    }

                    sceneModules[i] = null;
                }
            }
        }

        sceneModules = null;
        sceneModulesProgressOrder.Clear();
        specialModules.Clear();
        CurrentGraph = null;
        challengeRooms.Clear();
        islandNodePrefab = null;
        goldenGlovesInfo = null;
        gremlinInfo = null;
        tendrilMaterials = null;
        startWeaponsWeak = null;
        startWeaponsMedium = null;
        startWeaponsStrong = null;
        startShieldsWeak = null;
        startShieldsStrong = null;
        tricksterPurserSettings = null;
        necromancerBossSetup = null;
        islBossSetup = null;
        tricksterBossSetup = null;
        firBossSetup = null;
        startRoom = null;
        captiveRoom = null;
        sacrificialChestInstance = null;

        // Every cached module handle is released exactly once, since each location has one
        // dictionary entry; null entries are skipped. The dictionary is cleared afterwards so the
        // next level cannot reuse released handles.
        foreach (KeyValuePair<string, ModuleLevelGenerator.AddressableModule> module in LoadedModules)
        {
            if (module.Value != null)
            {
                Addressables.Release(module.Value.handle);
            }
        }

        LoadedModules.Clear();
        ModulesForEnemies.Clear();
        AreasForEnemies.Clear();

        // Just to make sure it's not tidied up weirdly
        RandomVolumeColours = null;

        // The skybox material instance is destroyed immediately rather than at the end of the
        // frame.
        if (triSkyboxInstance)
        {
            DestroyImmediate(triSkyboxInstance);
            triSkyboxInstance = null;
        }

        Beneath.InBossFightIntro = false;
        Beneath.InBossFight = false;
        Beneath.BossStopMusic = false;
        Beneath.BossKilledThisLevel = false;
        Beneath.HasPurchasedGuidingLight = false;
        Beneath.ForceGuidingLight = false;

        // Restores the standard downward gravity of 9.81 so the next scene starts from the default
        // physics setting.
        Physics.gravity = new Vector3(0, -9.81f, 0);

        // Pathfinding globals and the A* object are cleared so that no graph from this level
        // survives into the next one.
        JALVIRIO.LevelGenPathfinder.ClearGlobals();
        GeneratingLevel = false;
        StartedFadingIntoLevel = false;

        CurrentGraph = null;
        if (AstarPath.active != null)
        {
            Destroy(AstarPath.active.gameObject);
        }
    }

    /// <summary>
    /// Sets Instance before any other step so that static helpers and other components can reach
    /// the generator during setup. GeneratingLevel is raised and enemies are kept from starting
    /// combat until generation finishes.
    /// </summary>
    private void OnEnable()
    {
        Instance = this;
        Beneath.Exiting = false;
        RequiresNavmeshUpdate = false;
        GeneratingLevel = true;
        StartedFadingIntoLevel = false;
        EntityManager.EnemiesCanStartCombat = false;
        RandomVolumeColours = randomVolumeColours;
        NavmeshInclusiveBounds.Clear();
        ClientLoadWaiting = true;
        // Clears the global shader vector for the pursuer position so materials start without a
        // pursuer from an earlier level.
        Shader.SetGlobalVector("_PursuerPos", Vector4.zero);

        // A non-host client takes the progression downloaded from the host and nulls the download,
        // so it is used once; if nothing was downloaded, the current progression is kept. The host
        // and single-player take the progression of the current save slot.
        if (NetworkManager.IsMultiplayerAndNotHost )
        {
            if (NetSceneManager.DownloadedBeneathProgression != null)
            {
                Beneath.progression = NetSceneManager.DownloadedBeneathProgression;
                NetSceneManager.DownloadedBeneathProgression = null;
            }
        }
        else
        {
            Beneath.progression = SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot];
        }

        enemyIndex = 0;
        // Only area 5, level 1 starts the enemy index at 1; every other area and level starts at
        // 0.
        if (Beneath.CurrentArea == 5 && Beneath.CurrentLevel == 1)
        {
            enemyIndex = 1;
        }
        // The screen is snapped to the faded value at once, with no transition, while the level is
        // built behind it.
        FadeScreen.SnapToValue(1f);

        GameManager.IsBeneath = true;
        // Player gravity and control stay off until the level has been generated.
        PTTRPlayer.UseGravity = false;
        PTTRPlayer.CanControl = false;

        levelTransform = level.transform;

        TestingNecromancer = false;

        // Area and level overrides are considered only within the first 25 seconds of real time
        // after the application starts.
        if (Time.realtimeSinceStartup < 25f)
        {
            if (ForceArea >= 0)
            {
                forceArea = ForceArea;
            }

            forceArea = -1;
            forceLevel = -1;

            if (forceArea >= 0)
            {
                Beneath.CurrentArea = forceArea;
            }

            if (forceLevel >= 0)
            {
                Beneath.CurrentLevel = forceLevel;
            }

            if (TestingNecromancer)
            {
                Beneath.CurrentArea = 2;
                Beneath.CurrentLevel = 2;
            }
        }
    }

    bool hasEnteredLevel = false;
}
