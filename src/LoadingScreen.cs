/*
 * Runs the loading-screen scene. Awake registers the static Instance and keeps the object alive
 * across scene loads. It also picks a per-level background sprite, fades it in through
 * Addressables and fills the level-name texts. LoadLevel then waits for that background, loads the
 * target scene through Addressables without activating it, and activates it one frame after the
 * load completes. Other code controls what is visible through static members: SetState swaps
 * between the preload, download and network-wait groups, DownloadProgress and TimeoutProgress feed
 * the bars in LateUpdate, and Hide destroys the screen.
 */
using FMODUnity;
using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using TMPro;

public class LoadingScreen : MonoBehaviour
{
    const string LevelBikerBar = "BikerBar";
    const string LevelDisco = "Disco";
    const string LevelPirateCove = "PirateCove";
    const string LevelPrison = "Prison";
    const string LevelSaloon = "Saloon";
    const string LevelArena = "Arena";
    const string LevelUGC = "LevelEditorPlay";
    const string LevelUGCEditor = "LevelEditor";
    const string LevelEndlessArena = "EndlessArena";
    const string LevelBeneathHub = "BeneathHub";
    const string LevelBeneathLevel = "BeneathLevel";
    const string LevelCoveCredits = "CoveCreditsScene";
    public GameObject[] preloadObjects;
    public GameObject[] netWaitObjects;
    public GameObject[] downloadObjects;

    public AssetReference generalBackgroundAssetRef;
    public AssetReference bikerBarBackgroundAssetRef;
    public AssetReference discoBackgroundAssetRef;
    public AssetReference prisonBackgroundAssetRef;
    public AssetReference pirateCoveBackgroundAssetRef;
    public AssetReference saloonBackgroundAssetRef;
    public AssetReference arenaBackgroundAssetRef;
    public AssetReference ugcBackgroundAssetRef;
    public AssetReference beneathBackgroundAssetRef;

    public Image logo;
    public Image bar;
    public Image backgroundImage1;
    public Image backgroundImage2;
    AsyncOperationHandle<Sprite> backgroundAssetHandle;
    bool loadedBackground;
    bool loadingBackground;

    public Image[] loadingCircle;
    public TextMeshProUGUI[] levelNameTexts;

    public GameObject timeouts;
    public Text timeoutText;
    public Image timeoutBar;
    bool timeoutShowing;
    public Image downloadBar;

    public static LoadingScreen Instance = null;
    /// <summary>
    /// Shown in every level-name text; it persists between loads until Reset, and SetLevelName
    /// replaces it only when its conditions hold.
    /// </summary>
    static string DisplayLevelNameWereLoading = "";

    bool isLoading;
    bool loadingAddressable;
    AsyncOperation asyncLoad;
    AsyncOperationHandle<SceneInstance> asyncLoadAddressable;
    GameObject cameraObject;
    int loadTick;
    float loadingTime;

    public static float DownloadProgress = 0;
    public static float TimeoutProgress = 0;
    public static float MaxTimeout = 1;

    /// <summary>
    /// Clears the static progress, level name and state so a new load starts from None; the screen
    /// object itself is not touched.
    /// </summary>
    public static void Reset()
    {
        DisplayLevelNameWereLoading = "";
        DownloadProgress = 0;
        TimeoutProgress = 0;
        CurrentState = State.None;
        MaxTimeout = NetworkManager.IsSinglePlayerOrHost ? 55 : 55;
    }

    public enum State
    {
        None,
        Loading,
        Downloading,
        Waiting,
    }

    /// <summary>
    /// Static so other code can set the state before the screen exists; see SetState.
    /// </summary>
    static State CurrentState = State.None;
    // Use this for initialization
    void Awake()
    {
        Debug.Log("Loading Scene loaded");

        FadeScreen.SnapToValue(0);
        Instance = this;
        HideTimeout();

        ObjectUtils.DeactivateGameobjects(Instance.downloadObjects);
        ObjectUtils.DeactivateGameobjects(Instance.netWaitObjects);
        ObjectUtils.DeactivateGameobjects(Instance.preloadObjects);
        JALVIRIOSoundManager.StartLoadingSnapshot();
        
        // Lets the object survive the Single-mode scene load that LoadAsyncScene starts; otherwise
        // Unity would unload it together with its running coroutines. It then lives until Hide or
        // another Destroy.
        DontDestroyOnLoad(gameObject);
        Camera camera = FindObjectOfType<Camera>();
        if (camera)
        {
            cameraObject = camera.gameObject;
        }

        // Must run before the texts are filled below.
        SetLevelName();

        // The background depends on the level being loaded: BeneathLevel gets none, and the
        // credits scene gets the general one only when CreditsScene.JustWon is false. With no
        // background started, loadingBackground stays false and LoadAsyncScene does not wait.
        if (NetSceneManager.LevelWeAreLoading == LevelUGC || NetSceneManager.LevelWeAreLoading == LevelUGCEditor)
        {
            StartCoroutine(LoadBackgroundImage(ugcBackgroundAssetRef));
        }
        else if (NetSceneManager.LevelWeAreLoading == LevelBikerBar)
        {
            StartCoroutine(LoadBackgroundImage(bikerBarBackgroundAssetRef));
        }
        else if (NetSceneManager.LevelWeAreLoading == LevelDisco)
        {
            StartCoroutine(LoadBackgroundImage(discoBackgroundAssetRef));
        }
        else if (NetSceneManager.LevelWeAreLoading == LevelPrison)
        {
            StartCoroutine(LoadBackgroundImage(prisonBackgroundAssetRef));
        }
        else if (NetSceneManager.LevelWeAreLoading == LevelPirateCove)
        {
            StartCoroutine(LoadBackgroundImage(pirateCoveBackgroundAssetRef));
        }
        else if (NetSceneManager.LevelWeAreLoading == LevelSaloon)
        {
            StartCoroutine(LoadBackgroundImage(saloonBackgroundAssetRef));
        }
        else if (NetSceneManager.LevelWeAreLoading == LevelBeneathHub)
        {
            StartCoroutine(LoadBackgroundImage(beneathBackgroundAssetRef));
        }
        else if (NetSceneManager.LevelWeAreLoading == LevelBeneathLevel)
        {
        }
        else if (NetSceneManager.LevelWeAreLoading == LevelArena || 
                    NetSceneManager.LevelWeAreLoading == LevelEndlessArena)
        {
            StartCoroutine(LoadBackgroundImage(arenaBackgroundAssetRef));
        }
        else if (NetSceneManager.LevelWeAreLoading == LevelCoveCredits)
        {
            if (CreditsScene.JustWon == false)
            {
                StartCoroutine(LoadBackgroundImage(generalBackgroundAssetRef));
            }
        }
        else
        {
            StartCoroutine(LoadBackgroundImage(generalBackgroundAssetRef));
        }

        for(int i = 0; i < levelNameTexts.Length; i++)
        {
            if(levelNameTexts[i])
                levelNameTexts[i].text = DisplayLevelNameWereLoading;
        }
        
        
        
        // Both circles start hidden; Update shows them one at a time once loading begins.
        if (loadingCircle.Length>0)
        {
            loadingCircle[0].enabled = false;
        }
        if (loadingCircle.Length > 1)
        {
            loadingCircle[1].enabled = false;
        }

        Resources.UnloadUnusedAssets();
    }

    void OnDestroy()
    {
        // For BeneathLevel the loading audio snapshot is left running here.
        if (NetSceneManager.LevelWeAreLoading != LevelBeneathLevel)
        {
            JALVIRIOSoundManager.StopLoadingSnapshot();
        }
        // The handle exists once a background load has started; releasing it frees the sprite both
        // images show.
        if (loadedBackground || backgroundAssetHandle.IsValid())
        {
            Addressables.Release(backgroundAssetHandle);
        }
        Instance = null;
    }

    /// <summary>
    /// Hides both background images, starts the Addressables sprite load, then fades them in once
    /// it completes.
    /// </summary>
    IEnumerator LoadBackgroundImage(AssetReference assetRef)
    {
        Color colour = Color.white;
        colour.a = 0;
        backgroundImage1.color = colour;
        backgroundImage2.color = colour;
        loadingBackground = true;

        backgroundAssetHandle = Addressables.LoadAssetAsync<Sprite>(assetRef);
        backgroundAssetHandle.Completed += (AsyncOperationHandle<Sprite> h) =>
        {
            if (h.Status == AsyncOperationStatus.Failed)
            {
                Debug.LogError("Failed to load background image " + assetRef + " : " + assetRef.RuntimeKeyIsValid() );
                // Marked loaded even on failure so LoadAsyncScene stops waiting; the fade then
                // runs with whatever sprite the images already had.
                loadedBackground = true;
            }
            else
            {
                backgroundImage1.sprite = h.Result;
                backgroundImage2.sprite = h.Result;
                loadedBackground = true;
            }
        };

        // Once loaded, alpha rises 0.3 per unscaled second, about 3.3 s to full. The loop ends at
        // 1, when the component is disabled, or when the handle is no longer valid.
        float t = 0;
        while (t < 1 && enabled)
        {
            if (backgroundAssetHandle.IsValid() == false)
            {
                break;
            }
            if (loadedBackground)
            {
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 0.3f);
            }
            else
            {
                t = 0;
            }

            colour.a = t;
            backgroundImage1.color = colour;
            backgroundImage2.color = colour;
            yield return null;
        }
    }

    public static void SetLevelName()
    {
        // Updates the name only while the loading scene is active and the level shows a loading
        // screen; otherwise the previous name stays.
        if (SceneManager.GetActiveScene().name == "LoadingScene" && PaintTheTownRed.DisplayLoadingScreenForLevel(NetSceneManager.LevelWeAreLoading))
        {
            if (NetSceneManager.LevelWeAreLoading == LevelUGC)
            {
                // Editor-made levels use the name from LevelEditor and no arena ID.
                DisplayLevelNameWereLoading = PaintTheTownRed.LevelNameForDisplay(LevelEditor.LoadingLevelName, false, -1, 0);
            }
            else
            {
                DisplayLevelNameWereLoading = PaintTheTownRed.LevelNameForDisplay(NetSceneManager.LevelWeAreLoading, false, NetSceneManager.LoadInfoArenaID, 0);
            }
        }
    }
    
    /// <summary>
    /// Instance must already exist, since the work runs as a coroutine on this object.
    /// </summary>
    public void LoadLevel(string levelName)
    {
        StartCoroutine(LoadAsyncScene(levelName));
    }

    IEnumerator LoadAsyncScene(string levelName)
    {
        yield return null;

        // Waits for a started background to finish, with success or failure, so the scene load
        // begins only after the backdrop is ready.
        while (loadingBackground && loadedBackground == false)
        {
            yield return null;
        }
        // Turns on the spinner in Update.
        isLoading = true;

        // activateOnLoad is false, so the scene loads but stays inactive until ActivateNewScene
        // calls ActivateAsync.
        asyncLoadAddressable = Addressables.LoadSceneAsync(levelName, LoadSceneMode.Single, false);
        asyncLoadAddressable.Completed += OnAddressableLoadCompleted;

        while (asyncLoadAddressable.IsDone == false)
        {
            yield return null;
        }
            
        Debug.Log("Async load completed " + levelName);
    }

    void OnAddressableLoadCompleted(AsyncOperationHandle<SceneInstance> handle)
    {
        StartCoroutine(ActivateNewScene(handle.Result));
    }

    IEnumerator ActivateNewScene(SceneInstance sceneInstance)
    {
        // Music is stopped before activation except when entering BeneathLevel, matching the
        // snapshot rule in OnDestroy.
        if (NetSceneManager.LevelWeAreLoading != LevelBeneathLevel)
        {
            PTTRMusicManager.SetState(PTTRMusicManager.State.Stop);
        }

        yield return null;

        sceneInstance.ActivateAsync();
    }

    // Update is called once per frame
    void Update()
    {
        if (isLoading)
        {
            float progress = 0;
            if (asyncLoad != null)
            {
                progress = asyncLoad.progress;
            }

            loadingTime += Time.deltaTime;
            // Every 0.2 s of scaled time the two circles swap and the newly shown one turns a
            // further 90 degrees; this indexing needs at least two entries in loadingCircle.
            if (loadingTime > 0.2f)
            {
                loadingCircle[loadTick].enabled = false;
                loadTick++;
                loadTick = loadTick % 2;
                loadingCircle[loadTick].enabled = true;
                loadingCircle[loadTick].rectTransform.Rotate(0, 0, -90f, Space.Self);
                loadingTime = 0;
            }

            // Unity holds AsyncOperation.progress at 0.9 while allowSceneActivation is false, so
            // 0.9 means only activation remains.
            if (progress >= 0.9f && loadingAddressable == false)
            {
                if (asyncLoad != null)
                {
                    asyncLoad.allowSceneActivation = true;
                }
            }
        }
    }

    void LateUpdate()
    {
        // Downloading updates the download bar. Waiting shows the timeout bar only while
        // TimeoutProgress is above 0. Any other state refreshes the level-name texts every frame,
        // picking up later SetLevelName changes.
        if (CurrentState == State.Downloading)
        {
            downloadBar.fillAmount = DownloadProgress;
        }
        else if (CurrentState == State.Waiting)
        {
            if (TimeoutProgress > 0)
            {
                if (!timeoutShowing)
                {
                    ShowTimeout();
                }
                timeoutBar.fillAmount = TimeoutProgress;
            }
            else if (timeoutShowing)
            {
                HideTimeout();
            }
        }
        else
        {
            for (int i = 0; i < levelNameTexts.Length; i++)
            {
                if (levelNameTexts[i])
                    levelNameTexts[i].text = DisplayLevelNameWereLoading;
            }
        }
    }

    /// <summary>
    /// True from Awake until Hide or OnDestroy clears Instance.
    /// </summary>
    public static bool IsShowing()
    {
        return Instance != null;
    }

    /// <summary>
    /// Does nothing when no screen exists.
    /// </summary>
    public static void Hide()
    {
        if (Instance)
        {
            Destroy(Instance.gameObject);
            Instance = null;
        }
    }

    public static void SetState(State newState, bool force = false)
    {
        // Repeated calls with the same state are ignored unless force is set. With no Instance
        // only CurrentState changes, and Awake deactivates every group without reading it, so a
        // later call needs force or a different state to show them.
        if (newState != CurrentState || force)
        {
            CurrentState = newState;
            if (Instance)
            {
                if (CurrentState == State.Loading)
                {
                    ObjectUtils.DeactivateGameobjects(Instance.netWaitObjects);
                    ObjectUtils.DeactivateGameobjects(Instance.downloadObjects);
                    // BeneathLevel shows no preload group and hides the logo and bar instead.
                    if (NetSceneManager.LevelWeAreLoading != LevelBeneathLevel)
                    {
                        ObjectUtils.ActivateGameobjects(Instance.preloadObjects);
                    }
                    else
                    {
                        Instance.logo.gameObject.SetActive(false);
                        Instance.bar.gameObject.SetActive(false);
                    }
                }
                else if (CurrentState == State.Downloading)
                {
                    ObjectUtils.DeactivateGameobjects(Instance.netWaitObjects);
                    ObjectUtils.ActivateGameobjects(Instance.downloadObjects);
                    ObjectUtils.DeactivateGameobjects(Instance.preloadObjects);
                }
                else if (CurrentState == State.Waiting)
                {
                    ObjectUtils.ActivateGameobjects(Instance.netWaitObjects);
                    ObjectUtils.DeactivateGameobjects(Instance.downloadObjects);
                    ObjectUtils.DeactivateGameobjects(Instance.preloadObjects);
                }
            }
        }
    }
    
    public void ShowTimeout()
    {
        timeoutShowing = true;
        timeouts.SetActive(true);
    }

    public void HideTimeout()
    {
        timeoutShowing = false;
        timeouts.SetActive(false);
    }
}
