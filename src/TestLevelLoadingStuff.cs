/*
 * A persistent load-test driver that steps through a list of levels, loading the next one after
 * more than a second of settled play. It displays the load counts and memory figures in a Text
 * object named TextFPSLoadTest. The static counters survive scene loads, and the Awake/OnDestroy
 * pair keeps a single live instance.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Profiling;

public class TestLevelLoadingStuff : MonoBehaviour {

    public string[] levels = { "LoadTest1", "LoadTest2" };

    public bool loop = true;

    bool loadingLevels = true;

    public static int LevelIndex = 0;
    public static int Iterations = 1;
    public static int LevelLoads = 0;

    float timeSinceLoad = 0f;


    static TestLevelLoadingStuff Instance;

    /// <summary>
    /// If another copy arrives with a newly loaded scene, that copy destroys itself, so only the
    /// first instance survives loads.
    /// </summary>
    void Awake()
    {
        if (Instance)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void OnDestroy()
    {
        if(Instance == this)
        {
            Instance = null;
        }
    }

    public void Update()
    {
        if (loadingLevels)
        {
            if (!GameManager.Instance || !GameManager.LoadingNewLevel)
            {
                if (!GameManager.IsBeneath || (!ModuleLevelGenerator.GeneratingLevel && ModuleLevelGenerator.StartedFadingIntoLevel))
                {
                    // Time only accumulates while no load or level generation is in progress.
                    // Frames longer than 0.3 s are ignored, so hitches right after a load do not
                    // count toward the one-second wait.
                    if (Time.deltaTime < 0.3f) // hitching test
                        timeSinceLoad += Time.deltaTime;
                }
            }

            if (timeSinceLoad > 1f)
            {
                timeSinceLoad = 0f;
                // With two levels, the index goes 0 → 1 → 0. Wrapping to 0 either stops the test
                // (when loop is false, before LevelLoads is counted) or starts a new iteration.
                LevelIndex = (LevelIndex + 1) % levels.Length;
                if(LevelIndex == 0)
                {
                    if (!loop)
                    {
                        loadingLevels = false;
                        return;
                    }
                    Iterations++;
                }

                LevelLoads++;

                string levelStr = levels[LevelIndex];

                // Menu names go through LoadMenu, and the three named areas set a forced area
                // value before starting a run. Any other name uses GameManager when it exists and
                // falls back to a plain scene load.
                if (levelStr == "FinalMenu" || levelStr == "Menu")
                {
                    GameManager.LoadMenu();
                } else if (levelStr == "Caves" || levelStr == "Ruins" || levelStr == "Islands")
                {
                    if (levelStr == "Caves"){
                        GameManager.TestLoadingBeneathForce = 0;
                    }
                    else if (levelStr == "Ruins")
                    {
                        GameManager.TestLoadingBeneathForce = 2;
                    }
                    else if (levelStr == "Islands")
                    {
                        GameManager.TestLoadingBeneathForce = 3;
                    }
                    Beneath.SetupNewRun(false);
                    Beneath.LoadArea(0, 0);
                } else if(GameManager.Instance)
                {
                    GameManager.LoadLevel(levelStr, false);
                }else
                {
                    SceneManager.LoadScene(levelStr);
                }
            }
        }

        // systemMemorySize is in MB, and the allocated bytes are divided by 1024² to match. For
        // example, 8192 MB of system memory with 512 MB allocated reports 7680.00MB remaining.
        float free = SystemInfo.systemMemorySize - (Profiler.GetTotalAllocatedMemoryLong() / (1024f * 1024f));

        string memoryReport = string.Format("{0}\n{1} Remaining\nTotal Allocated: {2}\nTotal Reserved: {3}\nTotal Reserved Unused: {4}\nAllocated Graphics RAM: {5}",
            Iterations + "," + LevelLoads, (free.ToString("0.00MB")),
            (Profiler.GetTotalAllocatedMemoryLong() / (1024f * 1024f)).ToString("0.00MB"), (Profiler.GetTotalReservedMemoryLong() / (1024f * 1024f)).ToString("0.00MB"),
            (Profiler.GetTotalUnusedReservedMemoryLong() / (1024f * 1024f)).ToString("0.00MB"), "-");

        // FindObjectOfType returns only one Text, so the report is written only when that one is
        // the TextFPSLoadTest object.
        Text fpsText = FindObjectOfType<Text>();

        if (fpsText && fpsText.name == "TextFPSLoadTest")
        {
            fpsText.text = memoryReport;
        }
    }

}
