using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using Steamworks;
#if UNITY_POST_PROCESSING_STACK_V2
using UnityEngine.Rendering.PostProcessing;
#endif
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Rendering;
using Rewired;

public class GameManager : MonoBehaviour
{
	public static bool IsQuitting = false;

	public static bool InMenu = false;
	public static bool UsingRadialMenu = false;

	public static bool Paused = false;

	public static int PausedFrame = 0;

	public static bool PausedFromOverlay = false;

	public static bool IsDead = false;
	public static bool HasWon = false;
	private bool isPlaying;

	public GameObject chatPrefab;

	public static bool IsScenario = false;
	public static bool IsArena = false;
	public static bool IsEndlessArena = false;
	public static bool IsBeneath = false;
	public static bool IsBeneathHub = false;
	public static bool IsSandbox = false;
	public static bool IsUGC = false;
	public static bool IsPirateCove = false;
	public static bool IsCredits = false;

	public static bool InNonCombatZone = false;

	public static bool ArenaEnd = false;

	public static bool AllowCollisionSounds = false;

	public static bool LoadedCorrectly = false;

	public static int NumLevelLoads = 0;

	public static bool LoadingNewLevel = false;

	public static float LevelTime = 0.0f;
	public static float LevelTimeInCombat = 0.0f;

	public static string LastGameLevel = "";
	public static JALVIRIOSteamUGC.UGCInstalled LastPlayedUGCLevel = null;

	public static bool HasLoadedAnyLevel = false;
	public static bool HasNotFinishedLoadingNewLevel = false;

	public static bool AllDead
	{
		get
		{
			if (NetworkManager.IsSinglePlayer)
			{
				return GameManager.IsDead;
			}
			if (!GameManager.IsDead)
			{
				return false;
			}
			for (int i = 0; i < NetworkManager.Instance.numPlayers; i++)
			{
				if (!NetworkManager.Instance.connectedPlayers[i].self && !NetworkManager.Instance.connectedPlayers[i].netPlayerModel.IsDead())
				{
					return false;
				}
			}
			return true;
		}
	}

	public static bool DeadOrWon
	{
		get
		{
			return GameManager.AllDead || GameManager.HasWon;
		}
	}

	public static string CurrentLevel
	{
		get
		{
			return SceneManager.GetActiveScene().name;
		}
	}

	public static GameManager Instance = null;

	public static bool UsingMenuControls = false;

	public static List<ulong> PlayedUGCLevels = new List<ulong>();

	public static bool MustLoadMenu = false;

	private void Awake()
	{
		Debug.Log(Time.realtimeSinceStartup + " GameManager.Awake start");
		MainThread = Thread.CurrentThread;

		customLogging = true;
		customNetLogging = true;
		string[] args = Environment.GetCommandLineArgs();
		string argString = "";
		for (int i = 0; i < args.Length; i++)
		{
			argString += args[i];
			if (args[i].ToLower() == "-nocustomlog")
			{
				customLogging = false;
				customNetLogging = false;
			}
		}

		if (customLogging)
		{
			SaveManager.SetupSessionLogFile();
			Application.logMessageReceivedThreaded += HandleLog;
		}

		Debug.Log(string.Format("Unity Version: {0}\nGame Version: {1}", Application.unityVersion, Application.version));
		Debug.Log(string.Format("GPU Device: {0}\nGPU Device Type: {1}\nGPU Device Vender: {2}\nGPU Device Version: {3}\nGPU Memory: {4}\nGPU Shader Level: {5}\n", new object[] { SystemInfo.graphicsDeviceName, SystemInfo.graphicsDeviceType, SystemInfo.graphicsDeviceVendor, SystemInfo.graphicsDeviceVersion, SystemInfo.graphicsMemorySize, SystemInfo.graphicsShaderLevel }));
		Debug.Log("\n\nLaunch Arguments: " + argString);
		Debug.Log(string.Format("Version: {0}\nRevision: {1}", PaintTheTownRed.RuntimeVersion, PaintTheTownRed.RuntimeBuildID));
		Debug.Log(string.Format("CPU: {0}\nCPU Count: {1}\nOS: {2}\nSystem Memory: {3}\nMTRendering: {4}\n", new object[] { SystemInfo.processorType, SystemInfo.processorCount, SystemInfo.operatingSystem, SystemInfo.systemMemorySize, SystemInfo.graphicsMultiThreaded }));
		
		Debug.Log(String.Format("Graphics Tier: {0}\nSupports 2D Texture Arrays:{1}", Graphics.activeTier, SystemInfo.supports2DArrayTextures));

		Debug.Log("System Info:" +
			"\nSystemInfo.processorCount = " + SystemInfo.processorCount.ToString() +
			"\nSystem.Environment.ProcessorCount = " + System.Environment.ProcessorCount.ToString() +
			"\nSystemInfo.processorFrequency = " + SystemInfo.processorFrequency.ToString() +
			"\nSystemInfo.systemMemorySize = " + SystemInfo.systemMemorySize.ToString() +
			"\nSystemInfo.graphicsMemorySize = " + SystemInfo.graphicsMemorySize.ToString() +
			"\nSystemInfo.graphicsShaderLevel = " + SystemInfo.graphicsShaderLevel.ToString() +
			"\nSystemInfo.supports2DArrayTextures = " + SystemInfo.supports2DArrayTextures.ToString());

		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
		SettingsManager.Init();

		// default language
		SettingsManager.SetDefaultSetting(SettingsManager.SettingKeys.HasSetLanguage, false);
		SettingsManager.SetDefaultSetting(SettingsManager.SettingKeys.SetLanguage, 0);
		if (SettingsManager.GetBool(SettingsManager.SettingKeys.HasSetLanguage))
		{
			LocalisationManager.SetLanguage(SettingsManager.GetInt(SettingsManager.SettingKeys.SetLanguage));
		}

		PaintTheTownRed.ReadBuildInfo();
		JALVIRIORandom.Init((int)DateTime.Now.Ticks);
		UnityEngine.Random.InitState((int)DateTime.Now.Ticks);
		Debug.Log("Init Speedrunning DLL");
		Speedrunning.Init();
		if (Application.isPlaying)
		{
			if (!VoxelElement.GlobalsInitialised)
				VoxelElement.InitGlobals();
			PTTRDecalSystem.InitGlobals();
		}
		Debug.Log("\n\nWelcome to the log for Paint the Town Red. Hopefully you're viewing this out of curiousity and not because something went wrong.\n" +
		"If something did go wrong then please send this log to contact@studio.example along with a description of the problem.\n" +
		"You can also go to the Steam Community for the game and post about your bug there. http://steamcommunity.com//app/337320/ \n\n");

		// Make list of previously played levels
		PlayedUGCLevels.AddRange(JALVIRIOSteamUGC.GetPlayedLevelsArray());

		// Thread queue
		JALVIRIOThreadManager.Init(2, 1);
		EnemyAppearance.InitEnemyAppearances();
		SpatialPartitioning.StartThread();
		Debug.Log(Time.realtimeSinceStartup + " GameManager.Awake end");
	}

	private void OnEnable()
	{
		Instance = this;
		LoadedCorrectly = true;

		Application.targetFrameRate = -1;

		UAlyticsRec.Init();
		UAlyticsRec.Cheating(false);

		// Controls help
		SettingsManager.SetDefaultSetting(SettingsManager.SettingKeys.ControlsHelp, 1);
		ControlsHelp.ShowControlsHelp = SettingsManager.GetInt(SettingsManager.SettingKeys.ControlsHelp) == 1;

		SaveManager.LoadGame(false);
		Beneath.progression = SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot];
	}

	private void OnDestroy()
	{
		CleanUp();
	}

	private void OnApplicationQuit()
	{
		if (!GameManager.IsQuitting)
		{
			GameManager.Quit();
		}
	}

	private void CleanUp()
	{
		if (cleanedUp)
		{
			return;
		}
		Debug.Log("GameManager CleanUp start");

		Time.timeScale = 1f;
		cleanedUp = true;
		GameManager.Instance = null;

		Debug.Log("Cleanup SettingsManager");
		SettingsManager.CleanUp();

		Debug.Log("Cleanup VoxelElement.CleanupUnmanagedBuffers");
		VoxelElement.CleanupUnmanagedBuffers();

		Debug.Log("Cleanup PTTRDecalSystem.CleanupGlobals");
		PTTRDecalSystem.CleanupGlobals();

		Debug.Log("Cleanup JALVIRIO.LevelGenPathfinder.ClearGlobals");
		JALVIRIO.LevelGenPathfinder.ClearGlobals();

		Debug.Log("Cleanup JALVIRIO.SoundOcclusionPathfinder.ClearGlobals");
		JALVIRIO.SoundOcclusionPathfinder.ClearGlobals();

		Debug.Log("Cleanup JALVIRIOThreadManager.End");
		JALVIRIOThreadManager.End();

		if (customLogging)
		{
			Application.logMessageReceivedThreaded -= HandleLog;
		}
		Debug.Log("GameManager CleanUp complete");
	}

	private void HandleLog(string logString, string stackTrace, LogType type)
	{
		if (type == LogType.Exception)
		{
			SaveManager.AppendLogToFile(logString, stackTrace, type);
			if (!hasLoggedException && customNetLogging && Thread.CurrentThread == MainThread)
			{
				hasLoggedException = true;

				logString = logString.Replace("\n\r", "  |newline|   ");
				logString = logString.Replace("\r\n", "  |newline|   ");
				logString = logString.Replace("\n", "  |newline|   ");
				logString = logString.Replace("\r", "  |newline|   ");

				stackTrace = stackTrace.Replace("\n\r", "  |newline|   ");
				stackTrace = stackTrace.Replace("\r\n", "  |newline|   ");
				stackTrace = stackTrace.Replace("\n", "  |newline|   ");
				stackTrace = stackTrace.Replace("\r", "  |newline|   ");

				string systemInfo = string.Format("CPU: {0} CPU Count: {1} OS: {2} GPU: {3} MTRendering: {4} RAM: {5}", new object[] { SystemInfo.processorType, SystemInfo.processorCount, SystemInfo.operatingSystem, SystemInfo.graphicsDeviceName, SystemInfo.graphicsMultiThreaded, SystemInfo.systemMemorySize });

				string url = string.Format("http://logs.example/paintthetownred/logs/addexception.php?logString={0}&stackTrace={1}&username={2}&version={3}&level={4}&timeSinceStartup={5}&systemInfo={6}", new object[]
				{
					NetUtils.URLEncode(logString),
					NetUtils.URLEncode(stackTrace),
					NetUtils.URLEncode(GetUsername()),
					NetUtils.URLEncode(PaintTheTownRed.RuntimeVersion),
					NetUtils.URLEncode((NetworkManager.IsMultiplayer ? (NetworkManager.IsHost ? "MPH" : "MPC") : "SP") + "|" + GameManager.CurrentLevel + "|" + LevelEditor.LoadingLevelName),
					NetUtils.URLEncode(Time.realtimeSinceStartup.ToString()),
					NetUtils.URLEncode(systemInfo)
				});
				this.StartCoroutine(SendExceptionLog(url));
			}
		}
		else if (type == LogType.Warning || type == LogType.Log)
		{
			SaveManager.AppendLogToFile(logString, stackTrace, type, false, false);
		}
		else if (type == LogType.Error)
		{
			SaveManager.AppendLogToFile(logString, stackTrace, type);
		}
	}

	private IEnumerator SendExceptionLog(string uri)
	{
		yield break;
	}

	public IEnumerator SendErrorReport(string uri, WWWForm form)
	{
		yield break;
	}

	public IEnumerator SendBugReport(string uri, WWWForm form)
	{
		yield break;
	}

	public static void ResetValuesBeforeLevelLoad(string levelName)
	{
		EntityManager.EveryoneIsAngry = false;
		EntityManager.EnemiesCanStartCombat = true;
		EntityManager.ClearPickupPools();
		GameManager.LevelTime = 0.0f;
		GameManager.LevelTimeInCombat = 0.0f;

		GameManager.IsDead = false;
		GameManager.HasWon = false;
		GameManager.ArenaEnd = false;
		GameManager.LoadingNewLevel = true;
		GameManager.NumLevelLoads++;

		GameManager.IsScenario = false;
		GameManager.IsArena = false;
		GameManager.IsEndlessArena = false;
		GameManager.IsBeneath = false;
		GameManager.IsBeneathHub = false;
		GameManager.IsSandbox = false;
		GameManager.IsUGC = false;
		GameManager.IsPirateCove = false;
		GameManager.IsCredits = false;

		GameManager.InNonCombatZone = false;

		GameManager.UnPause(false);

		LevelEditor.ClearCustomMaterials();

		LevelEditorPlay.NumStaticWeaponPropsToBeCreated = int.MaxValue;
		LevelEditorPlay.NumStaticWeaponPropsCreated = 0;
		LevelEditorPlay.ClientLevelLoaded = false;
		LevelEditorPlay.PlayerLoadedLevel[0] = false;
		LevelEditorPlay.PlayerLoadedLevel[1] = false;
		LevelEditorPlay.PlayerLoadedLevel[2] = false;
		LevelEditorPlay.PlayerLoadedLevel[3] = false;

		LevelSetup.DefaultSurfaceType = SoundSurface.SurfaceType.Concrete;

		Beneath.SaveIfChanged(false);
		ModuleLevelGenerator.CurrentGraph = null;

		CheatsManager.ResetToDefaults();

		JALVIRIOSoundManager.StopAllFmodSounds(true, true);
		JALVIRIOSoundManager.SetLoadVolumeSFX(0.0f);
		JALVIRIOSoundManager.StopGameOverSnapshot();
		JALVIRIOSoundManager.StopPauseSnapshot();
		JALVIRIOSoundManager.StopWaveCompleteSnapshot();

		PTTRPlayer.UIPreventingMovement = false;
		NetSceneManager.BeginningLevel = false;

		EntityManager.UnloadingLevel();

		FadeScreenUI.DoWhite = false;

		Pathfinding.RVO.RVOController.ClearStatic();

		CameraManager.TopDownFlippedCam = levelName != "LevelEditorPlay";

		VoxelElement.DestroyCachedVoxelElements();
		SuperhotMaterials.DoSuperhot = false;
		TimeScaleManager.MaxTimeScale = 1.0f;

		if(levelName != "LevelEditorPlay")
        {
			LevelEditor.TestingLevel = false;
        }

		Resources.UnloadUnusedAssets();
		GC.Collect();

		SaveManager.AppendLogToFile("**** New Level Load ****", null, LogType.Log, false);
	}

	public static void ResetValuesDuringLevelUnload()
	{
		if (GameManager.IsQuitting)
		{
			return;
		}
		Debug.Log(Time.frameCount + ": GameManager ResetValuesDuringLevelUnload");
		EntityManager.EndLevel();
		EnemyManager.EndLevel();
		VoxelWeaponManager.ResetValues(false);
		LightCuller.lights.Clear();
		GraphicsManager.ClearSceneDelegates();
		CharacterManager.EndLevel();
		VoxelElement.ClearStaticDataForNewLevel();
		VoxelElementManager.ClearReferences();
		VoxelElementMeshCombined.ClearCurrentBaseMeshes();

		LoadingIndicator.Loading = false;

		Level.HasLowestPosition = false;
		SlidingDoors.SceneSlidingDoors.Clear();

		JALVIRIOThreadManager.NullAllJobs();
		Enemy.CleanupStaticData();
		Beneath.ClearStaticData();
		FMODUnity.RuntimeManager.ClearAttachedInstances();

		LightCuller.ClearReferences();
		FollowTransform.ClearCache();

		Pathfinding.RecastGraph.DisposeAndResetCache();

		Enemy.EnemyRequestedIndex = -1;

		SoundOcclusionManager.NewLevel();

		FadeScreenUI.DoWhite = false;

		Pathfinding.PathHandler.ClearGlobalData();

		Pathfinding.RVO.RVOController.ClearStatic();

		PTTRResourceManager.NumLoadingEnemyAppearances = 0;
		SuperhotMaterials.DoSuperhot = false;
		TimeScaleManager.MaxTimeScale = 1.0f;

		FadeScreen.CrossFadeSpeed = 1.0f;

		NetPlayerManager.ClearNetPlayerModels();
		PTTRResourceManager.UnloadAllResources();
		Pathfinding.PathPool.EmptyPool();
		Resources.UnloadUnusedAssets();
		GC.Collect();
		System.GC.WaitForPendingFinalizers();
	}

	public static void ResetValuesAfterLevelLoad(string levelName)
	{
		if (GameManager.IsQuitting)
		{
			return;
		}
		Debug.Log("ResetValuesAfterLevelLoad: " + levelName);
		new GameObject("___LevelHelper___", new Type[]
		{
			typeof(LevelHelperScript)
		});
		Resources.UnloadUnusedAssets();
		GC.Collect();
		System.GC.WaitForPendingFinalizers();

		Shader.SetGlobalVectorArray("_BonesPos", zeroArray);
		Shader.SetGlobalVectorArray("_BonesRot", zeroArray);
		Shader.SetGlobalMatrix("_RootMatrix", Matrix4x4.identity);

		GameManager.IsDead = false;
		GameManager.HasWon = false;

		GameManager.IsScenario = PaintTheTownRed.IsScenario(levelName);
		GameManager.IsArena = (levelName == "Arena");
		GameManager.IsEndlessArena = (levelName == "EndlessArena");
		GameManager.IsBeneath = (levelName == "BeneathLevel");
		GameManager.IsBeneathHub = (levelName == "BeneathHub");
		GameManager.IsSandbox = (levelName == "Sandbox");
		GameManager.IsUGC = (levelName == "LevelEditorPlay");

		CameraManager.TopDownFlippedCam = !GameManager.IsUGC;

		GameManager.IsPirateCove = (levelName == "PirateCove");
		GameManager.IsCredits = (levelName == "CoveCreditsScene");

		GameManager.InMenu = PaintTheTownRed.IsMenu(levelName);
		if (GameManager.InMenu && LoadingScreen.Instance)
        {
			LoadingScreen.Hide();
        }

		GameManager.ArenaEnd = false;
		GameManager.PausedFromOverlay = false;
		GameManager.LevelTime = 0.0f;
		GameManager.LevelTimeInCombat = 0.0f;

		TimeScaleManager.TransitionSpeed = 5.0f;
		ModuleLevelGenerator.CurrentGraph = null;

		EnemyManager.EnemySlowTime = false;

		VoxelObject.DontAddToNetObjectManager = false;

		VoxelWeaponManager.ResetValues(true);

		JALVIRIOSteamUGC.UnloadAllPreviewImages();

		FMODUnity.RuntimeManager.ClearAttachedInstances();

		SoundOcclusionManager.NewLevel();

		FadeScreenUI.DoWhite = false;

		if ((GameManager.IsScenario || GameManager.IsUGC) && LevelModifiers.IsModifierSet(LevelModifiers.Modifier.Superhot))
		{
			SuperhotMaterials.DoSuperhot = true;
		}
		else
		{
			SuperhotMaterials.DoSuperhot = false;
		}

		if ((GameManager.IsScenario || GameManager.IsUGC) && LevelModifiers.IsModifierSet(LevelModifiers.Modifier.TopDown))
		{
			CameraManager.TopDownMode = true;
		}
		else
		{
			CameraManager.TopDownMode = false;
		}

		if (GameManager.IsScenario && LevelModifiers.IsModifierSet(LevelModifiers.Modifier.ZeroG))
        {
			LevelModifiers.ZeroG = true;
			Physics.gravity = new Vector3(0.0f, 0.0f, 0.0f);
		}
		else
        {
			LevelModifiers.ZeroG = false;
			Physics.gravity = new Vector3(0.0f, -9.81f, 0.0f);
		}

		NetObjectManager.NewLevel();
		SpatialPartitioning.Reset();
		Resources.UnloadUnusedAssets();
		GC.Collect();
		System.GC.WaitForPendingFinalizers();
		EntityManager.NewLevel();
		PortalCullingManager.SkipCulling = false;
		CharacterManager.NewLevel();
		EnemyManager.NewLevel();
		JALVIRIOSoundManager.NewLevel();
		StatsManager.NewLevel();
		VoxelElementManager.SetupForNewLevel();

		CheatsManager.ResetToDefaults();

		ChatUI.WasTyping = false;
		SettingsUI.SettingsShowing = false;

		PTTRMusicManager.ResetAmbientSoundParameters();

		GameManager.SetRichPresenceForNewLevel(levelName);

		LoadingNewLevel = false;

		NetPlayerManager.NewLevel();
		TestLoadingCountdown = TestLoadingWaitTime;
	}

	private void InitialiseMiscellaneous()
	{

	}

	private IEnumerator Start()
	{
		yield return null;
		if (Screen.currentResolution.width < 80 || Screen.currentResolution.height < 79)
		{
			Debug.LogWarning("Started with too low of a resolution. Setting to screen native resolution");

			int nativeWidth = 1920;
			int nativeHeight = 1080;
			GraphicsManager.GetNativeResolutionint(ref nativeWidth, ref nativeHeight);
			GraphicsManager.SetResolution(nativeWidth, nativeHeight, Screen.fullScreen, -1, false);
		}
		while (!SteamManager.Initialized)
		{
			yield return null;
		}
		if (SteamManager.Initialized)
		{
			m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
			Leaderboards.DownloadScores(Stats.GetLeaderboardNameForLevel(0), Leaderboards.Type.Global);
			Leaderboards.DownloadScores(Stats.GetLeaderboardNameForLevel(1), Leaderboards.Type.Global);
			Leaderboards.DownloadScores(Stats.GetLeaderboardNameForLevel(2), Leaderboards.Type.Global);
			Leaderboards.DownloadScores(Stats.GetLeaderboardNameForLevel(3), Leaderboards.Type.Global);
			Leaderboards.DownloadScores(Stats.GetLeaderboardNameForLevel(5), Leaderboards.Type.Global);
			Leaderboards.DownloadScores(Stats.GetLeaderboardNameForArenaChallenge(1), Leaderboards.Type.Global);
			Leaderboards.DownloadScores(Stats.GetLeaderboardNameForArenaChallenge(2), Leaderboards.Type.Global);
			Leaderboards.DownloadScores(Stats.GetLeaderboardNameForArenaChallenge(3), Leaderboards.Type.Global);
			Leaderboards.DownloadScores(Stats.GetLeaderboardNameForEndlessArena(), Leaderboards.Type.Global);

			JALVIRIOSteamUGC.RegisterSubscribedLevelChange(new JALVIRIOSteamUGC.SubscribedLevelsChanged(SubscribedLevelsChanged));
			JALVIRIOSteamUGC.Instance.ToString();
		}
		if (StatsManager.Instance != null)
		{
			while (SteamManager.Initialized)
			{
				StatsManager.Update();
				JALVIRIOSteamUGC.Update();
				yield return null;
			}
		}
		yield break;
	}

	public static void EnteredLobby()
	{
		if (!GameManager.InMenu || LevelEditor.Instance != null)
		{
			GameManager.LoadMenu(false, false);
		}
	}

	public static bool TestLoadingScenes = false;

	public static float TestLoadingWaitTime = 5f;
	public static float TestLoadingCountdown = TestLoadingWaitTime;

	public static int TestLoadingScenesSandboxCount = 0;

	public static int TestLoadingBeneathForce = -1;

	public static bool TestLoadingBeneathNoEnemies = false;

	private void Update()
	{
		if (MustLoadMenu)
        {
			MustLoadMenu = false;
			LoadMenu(true, true);
        }

		if (Paused)
        {
			PausedFrame = Time.frameCount;
        }

		SpatialPartitioning.MostRecentTime = Time.time;

		PTTRResourceManager.UpdateLoadedResources();

		if (!GameManager.InMenu)
		{
			if (!GameManager.DeadOrWon && !GameManager.ArenaEnd)
			{
				if (!Paused &&(NetworkManager.IsSinglePlayer || !IsDead) && UsingMenuControls)
                {
					DisableGameMenu();
                }
				else if(!UsingMenuControls && NetworkManager.IsMultiplayer && IsDead)
				{
					EnableGameMenu();
				}
				if (!ChatUI.WasTyping && InputSystem.GetButtonDown(InputSystem.ActionPause) && !Paused)
				{
					GameManager.Pause();
				}

				if (SteamManager.Initialized && !GameManager.IsUGC && !GameManager.LoadingNewLevel)
				{
					JALVIRIOSteamUGC.StopAllPlaytimeTracking();
				}
			}
			else if (!UsingMenuControls)
			{
				EnableGameMenu();
			}
			if (!GameManager.LoadingNewLevel && !NetSceneManager.BeginningLevel && (!GameManager.IsBeneath || ModuleLevelGenerator.StartedFadingIntoLevel))
			{
				GameManager.LevelTime += Time.deltaTime;
				GameManager.AllowCollisionSounds = (GameManager.LevelTime > 2f);
				if (EntityManager.EveryoneIsAngry && !GameManager.IsEndlessArena)
				{
					GameManager.LevelTimeInCombat += Time.deltaTime;
				}
			}

			if (NetworkManager.IsSinglePlayerOrHost)
			{
				if (IsUGC && CharacterManager.AllowFriendly && !EntityManager.EveryoneIsAngry && LevelEditorPlay.StartedPlaying)
				{
					CharacterManager.CheckIfAllEnemiesAreFriendly();
				}
				CharacterManager.Update();
			}
			else
            {
				// All players need to update to adjust their friendly labels
				CharacterManager.UpdateClient();
			}
		}
		else if (!UsingMenuControls)
		{
			EnableGameMenu();
		}

		// Take Screenshot
		if (Input.GetKeyDown(KeyCode.F8) || Input.GetKeyDown(KeyCode.P))
		{
			if (IsUGC && LevelEditor.TestingLevel)
            {
				string path = Path.Combine(SaveManager.LocalCreatedLevelPreviewsDirectory(), LevelEditor.CurrentLevelSimpleName + ".png.tmp");
				Canvas[] canvases = FindObjectsOfType<Canvas>();
				reenableCanvasesThisFrame = new Canvas[canvases.Length];
				for (int i = 0; i < canvases.Length; i++)
                {
					reenableCanvasesThisFrame[i] = canvases[i].enabled ? canvases[i] : null;
					canvases[i].enabled = false;
                }
				ScreenCapture.CaptureScreenshot(path);
				StartCoroutine(ReenableCanvases());
			}
        }

		// Take Screenshot
		if (Input.GetKey(KeyCode.F10))
		{
			String fileFolder = Path.Combine(Application.persistentDataPath, "Screenshots");
			fileFolder = fileFolder.Replace("\\", "/");
			if (!Directory.Exists(fileFolder))
			{
				Directory.CreateDirectory(fileFolder);
			}
			DateTime dateTime = DateTime.Now;
			string monthText = dateTime.Month.ToString();
			if (monthText.Length == 1)
			{
				monthText = "0" + monthText;
			}
			string dayText = dateTime.Day.ToString();
			if (dayText.Length == 1)
			{
				dayText = "0" + dayText;
			}
			string hourText = dateTime.Hour.ToString();
			if (hourText.Length == 1)
			{
				hourText = "0" + hourText;
			}
			string minuteText = dateTime.Minute.ToString();
			if (minuteText.Length == 1)
			{
				minuteText = "0" + minuteText;
			}
			string secondText = dateTime.Second.ToString();
			if (secondText.Length == 1)
			{
				secondText = "0" + secondText;
			}
			string millisecondText = dateTime.Millisecond.ToString();
			while (millisecondText.Length < 4)
			{
				millisecondText = "0" + millisecondText;
			}
			string timestamp = string.Format("{0}-{1}-{2}_{3}-{4}-{5}_{6}", new object[]
			{
				dateTime.Year.ToString(),
				monthText,
				dayText,
				hourText,
				minuteText,
				secondText,
				millisecondText
			});
			string filePath = Path.Combine(fileFolder, "PTTR_" + timestamp + ".png");
			filePath = filePath.Replace("\\", "/");
			ScreenCapture.CaptureScreenshot(filePath, 3);
			return;
		}
	}

	private IEnumerator ReenableCanvases()
    {
		yield return new WaitForEndOfFrame();
		if (reenableCanvasesThisFrame != null)
        {
			for (int i = 0; i < reenableCanvasesThisFrame.Length; i++)
            {
				if (reenableCanvasesThisFrame[i])
                {
					reenableCanvasesThisFrame[i].enabled = true;
                }
            }
        }
    }

	private void LateUpdate()
	{
		Speedrunning.UpdateValues();

		if (Paused)
        {
			PausedFrame = Time.frameCount;
        }

		if (SettingsManager.HasChanged)
		{
			SettingsManager.WriteChanges();
		}
		if (SettingsManager.HasChangedSaveElements)
		{
			SettingsManager.WriteChangesToSaveElements();
		}
		SetCursorAppropriate(false);

		if (!InMenu && !Paused && !LoadingNewLevel)
		{
			SpatialPartitioning.ClearUnusedZonesAndCache();
		}
	}

	public static void AddChatUI()
	{
		Instantiate(Instance.chatPrefab);
	}

	private static void EnableGameMenu()
	{
		UsingMenuControls = true;
		InputSystem.DisableGameplayControls();
		InputSystem.EnableMenuControls();

		MainGameCanvas menu = FindObjectOfType<MainGameCanvas>();
		if (menu)
		{
			UnityEngine.UI.GraphicRaycaster gr = menu.GetComponent<UnityEngine.UI.GraphicRaycaster>();
			if (gr)
			{
				gr.enabled = true;
			}
		}
	}

	private static void DisableGameMenu()
	{
		UsingMenuControls = false;
		InputSystem.EnableGameplayControls();
		InputSystem.DisableMenuControls();

		MainGameCanvas menu = FindObjectOfType<MainGameCanvas>();
		if (menu)
		{
			UnityEngine.UI.GraphicRaycaster gr = menu.GetComponent<UnityEngine.UI.GraphicRaycaster>();
			if (gr)
			{
				gr.enabled = false;
			}
		}
	}

	public static void PlayUGCLevel(JALVIRIOSteamUGC.UGCInstalled level)
	{
		LevelEditor.TestingLevel = false;
		LevelEditor.LevelFileToPlay = level.levelFile;

		byte edtiorVerion;
		LevelEditor.LoadingLevelName = LevelEditor.GetLevelNameFromFile(LevelEditor.LevelFileToPlay, out edtiorVerion);
		LevelEditor.LoadingLevelName = level.title;
		LevelEditor.LoadingLevelCreator = SteamManager.GetUsername(level.ownerId);

		if (edtiorVerion == 0 || edtiorVerion > 8)
		{
			//Editor not supported.
			Debug.LogError($"Attempted to load level from a future version of the editor that is not supported in this version. Please update to the latest version of Paint the Town Red.\nCurrent Editor Version: {8}, Level Editor Version: {edtiorVerion}");
			return;
		}

		if (LevelEditor.LevelFileToPlay != null)
		{
			Debug.Log("Setting level as played: " + level.title);
			JALVIRIOSteamUGC.SetLevelAsPlayed(level.publishedFileId.m_PublishedFileId);
			JALVIRIOSteamUGC.StartPlaytimeTracking(level.publishedFileId);
			GameManager.PlayedUGCLevels.Add(level.publishedFileId.m_PublishedFileId);
			LastPlayedUGCLevel = level;
			GameManager.LoadLevel("LevelEditorPlay", false, -1, level.publishedFileId.m_PublishedFileId);
		}
		else
		{
			Debug.LogError("Could not find subscribed level file");
		}
	}

	public static void DoLoadLevel(string levelName, int arenaID = -1, ulong ugcId = 0ul)
	{
		HasNotFinishedLoadingNewLevel = true;
		if (LoadingScreen.Instance)
		{
			LoadingScreen.Instance.LoadLevel(levelName);
		}
		else
		{
			UnityEngine.AddressableAssets.Addressables.LoadSceneAsync(levelName);
		}
	}

	public static void LoadLevel(string levelName, bool force = false, int arenaID = -1, ulong ugcId = 0ul)
	{
		if (!force && NetSceneManager.Instance.IsLoading() && NetworkManager.IsSinglePlayerOrHost)
		{
			return;
		}
		Debug.Log("LoadLevel A");
		ResetValuesBeforeLevelLoad(levelName);

		if (force)
		{
			PTTRMusicManager.PlayMainMusic();
			DoLoadLevel(levelName, arenaID, ugcId);
			return;
		}

		if (levelName != "BeneathLevel" && levelName != "BeneathHub")
		{
			PTTRMusicManager.SetState(PTTRMusicManager.State.LoadingScenario);
		}
		else
		{
			PTTRMusicManager.SetState(PTTRMusicManager.State.Loading);
		}
		PTTRMusicManager.PlayMainMusic();
		if (EntityManager.MainPlayer)
		{
			if (EntityManager.MainPlayer.highlightCamera)
			{
				EntityManager.MainPlayer.highlightCamera.enabled = false;
			}
			if (EntityManager.MainPlayer.mainCamera)
			{
				EntityManager.MainPlayer.mainCamera.enabled = false;
			}
		}

		if(GameManager.CurrentLevel == "FinalMenu" && FinalMenu.Instance && FinalMenu.Instance.canvasGameObject)
        {
			FinalMenu.Instance.canvasGameObject.SetActive(false);
        }

		LoadingScreen.Reset();

		NetSceneManager.Instance.LoadLevel(levelName, arenaID, ugcId);
		FadeScreen.SnapToValue(1f);
		UnityEngine.AddressableAssets.Addressables.LoadSceneAsync("LoadingScene");
	}

	public static void RestartLevel()
	{
		Debug.Log("Attempt to restart level " + GameManager.LastGameLevel);

		EntityManager.EveryoneIsAngry = false;
		EntityManager.EnemiesCanStartCombat = true;
		GameManager.LevelTime = 0f;
		GameManager.LevelTimeInCombat = 0f;

		GameManager.IsDead = false;
		GameManager.HasWon = false;
		GameManager.ArenaEnd = false;

		GameManager.IsScenario = false;
		GameManager.IsArena = false;
		GameManager.IsEndlessArena = false;
		GameManager.IsBeneath = false;
		GameManager.IsBeneathHub = false;
		GameManager.IsSandbox = false;
		GameManager.IsUGC = false;
		GameManager.IsPirateCove = false;
		GameManager.IsCredits = false;

		GameManager.InNonCombatZone = false;

		GameManager.UnPause();
		Beneath.SetupNewRun(false);
		TimeScaleManager.DesiredTimeScale = 1.0f;

		GameManager.LoadLevel(GameManager.LastGameLevel);
	}

	public static void LoadMenu(bool disconnect = true, bool force = false)
	{
		if (GameManager.UnPause(false))
		{
			if (force || SceneManager.GetActiveScene().name != "FinalMenu")
			{
				Debug.Log("LoadMenu");
				if (disconnect && NetworkManager.IsMultiplayer)
				{
					NetworkManager.Instance.Disconnect();
				}

				if (SteamManager.Initialized)
				{
					JALVIRIOSteamUGC.StopAllPlaytimeTracking();
				}

				HasNotFinishedLoadingNewLevel = true;

				PTTRMusicManager.SetState(PTTRMusicManager.State.Loading);
				PTTRMusicManager.PlayMainMusic();

				GameManager.IsDead = false;
				GameManager.InMenu = true;
				GameManager.HasWon = false;
				GameManager.ArenaEnd = false;
				GameManager.LoadingNewLevel = true;

				GameManager.IsScenario = false;
				GameManager.IsArena = false;
				GameManager.IsEndlessArena = false;
				GameManager.IsBeneath = false;
				GameManager.IsBeneathHub = false;
				GameManager.IsSandbox = false;
				GameManager.IsUGC = false;
				GameManager.IsPirateCove = false;
				GameManager.IsCredits = false;
				GameManager.InNonCombatZone = false;

				LevelEditor.TestingWithCheats = false;
				NetSceneManager.WaitingForLevelDownload = 0UL;
				NetSceneManager.Instance.CancelLoadLevel();
				TimeScaleManager.SetTimeScale(0.0f);
				TimeScaleManager.MaxTimeScale = 1.0f;
				LoadingScreen.Hide();

				JALVIRIOSoundManager.StopAllFmodSounds(true, true);
				JALVIRIOSoundManager.StopGameOverSnapshot();
				JALVIRIOSoundManager.StopPauseSnapshot();
				JALVIRIOSoundManager.StopWaveCompleteSnapshot();
				EntityManager.ClearPickupPools();
				NetSceneManager.Instance.LoadMenu();
				GameManager.SetRichPresenceForNewLevel("FinalMenu");
			}
		}
	}

	public static void LoadConsoleUserSelect(bool disconnect = true)
	{
		if (GameManager.UnPause(false))
		{
			if (SceneManager.GetActiveScene().name != "ConsoleUserSelect")
			{
				Debug.Log("LoadConsoleUserSelect");
				if (disconnect && NetworkManager.IsMultiplayer)
				{
					NetworkManager.Instance.Disconnect();
				}

				if (SteamManager.Initialized)
				{
					JALVIRIOSteamUGC.StopAllPlaytimeTracking();
				}

				HasNotFinishedLoadingNewLevel = true;

				PTTRMusicManager.SetState(PTTRMusicManager.State.Loading);
				PTTRMusicManager.PlayMainMusic();

				GameManager.IsDead = false;
				GameManager.InMenu = true;
				GameManager.HasWon = false;
				GameManager.ArenaEnd = false;
				GameManager.LoadingNewLevel = true;

				GameManager.IsScenario = false;
				GameManager.IsArena = false;
				GameManager.IsEndlessArena = false;
				GameManager.IsBeneath = false;
				GameManager.IsBeneathHub = false;
				GameManager.IsSandbox = false;
				GameManager.IsUGC = false;
				GameManager.IsPirateCove = false;
				GameManager.IsCredits = false;
				GameManager.InNonCombatZone = false;

				LevelEditor.TestingWithCheats = false;
				NetSceneManager.WaitingForLevelDownload = 0UL;
				NetSceneManager.Instance.CancelLoadLevel();
				TimeScaleManager.SetTimeScale(0.0f);
				TimeScaleManager.MaxTimeScale = 1.0f;
				LoadingScreen.Hide();

				JALVIRIOSoundManager.StopAllFmodSounds(true, true);
				JALVIRIOSoundManager.StopGameOverSnapshot();
				JALVIRIOSoundManager.StopPauseSnapshot();
				JALVIRIOSoundManager.StopWaveCompleteSnapshot();
				EntityManager.ClearPickupPools();
				NetSceneManager.Instance.LoadConsoleUserSelect();
				GameManager.SetRichPresenceForNewLevel("FinalMenu");
			}
		}
	}

	public static void LoadLevelEditor()
	{
		if (GameManager.UnPause(true))
		{
			if (SceneManager.GetActiveScene().name != "LevelEditor")
			{
				Debug.Log("Load Level Editor");
				if (NetworkManager.IsMultiplayer)
				{
					NetworkManager.Instance.Disconnect();
				}
				GameManager.LoadLevel("LevelEditor");
			}
		}
	}

	public static void Pause()
	{
		GameManager.Paused = true;
		if (!NetworkManager.IsMultiplayer)
		{
			TimeScaleManager.SetTimeScale(0f);
			JALVIRIOSoundManager.StartPauseSnapshot();
		}
		EnableGameMenu();
	}

	public static bool UnPause(bool allowResume = true)
	{
		if (GifEncode.CreatingGif)
		{
			return false;
		}
		GameManager.Paused = false;
		PausedFromOverlay = false;
		if (!NetworkManager.IsMultiplayer)
		{
			JALVIRIOSoundManager.StopPauseSnapshot();
		}
		if (allowResume && !NetSceneManager.Instance.IsLoading())
		{
			if(EntityManager.MainPlayer && !EntityManager.MainPlayer.IsDead())
            {
				if (EntityManager.MainPlayer.raging && !LevelModifiers.IsModifierSet(LevelModifiers.Modifier.NoSlowMo))
				{
					TimeScaleManager.SetTimeScale((NetworkManager.IsMultiplayer ? 1.0f : 0.2f));
				}
				else if (EntityManager.MainPlayer.sniping && !LevelModifiers.IsModifierSet(LevelModifiers.Modifier.NoSlowMo))
				{
					TimeScaleManager.SetTimeScale((NetworkManager.IsMultiplayer ? 1.0f : 0.1f));
				}
				else if (EnemyManager.EnemySlowTime)
				{
					TimeScaleManager.SetTimeScale(0.4f);
				}
				else
				{
					TimeScaleManager.SetTimeScale(1f);
					GameManager.DisableGameMenu();
				}
			}
			else
            {
				TimeScaleManager.SetTimeScale(1f);
				GameManager.EnableGameMenu();
			}
		}
		return true;
	}

	private void OnApplicationFocus(bool focusStatus)
	{
		SetCursorAppropriate(!focusStatus);
	}

	public void SetCursorVisibility(bool visible)
	{
		Cursor.visible = visible;
	}

	[Beebyte.Obfuscator.SkipRenameAttribute]
	public void ResolutionChanged(int width, int height)
	{
		Cursor.lockState = CursorLockMode.None;
	}

	private void SetCursorAppropriate(bool overrideShowCursor = false)
	{
		bool normalCursor = !InputSystem.ControllerFocused && (Paused || InMenu || IsDead || HasWon || ArenaEnd);
		if (normalCursor)
		{
			Cursor.lockState = InputSystem.ConfineCursor ? CursorLockMode.Confined : CursorLockMode.None;
		}
		else if (!normalCursor)
		{
			if (UsingRadialMenu)
			{
				Cursor.lockState = CursorLockMode.Confined;
			}
			else
			{
				Cursor.lockState = CursorLockMode.Locked;
			}
		}
		if (overrideShowCursor)
		{
			Cursor.visible = true;
			return;
		}
		Cursor.visible = normalCursor;
	}

	public static void Quit()
	{
		if (GameManager.IsQuitting)
        {
			return;
        }

		Debug.Log("Starting Quitting");
		GameManager.IsQuitting = true;

		SaveManager.SaveGame(-1);
		StatsManager.StoreStats(true);
		SaveManager.AppendLogToFile("**** Clean Exit ****", null, LogType.Log, false, true);

		if (GameManager.Instance)
		{
			Debug.Log("Starting CleanUp");
			GameManager.Instance.CleanUp();
		}
		else
		{
			Debug.Log("No GameManager Instance to CleanUp");
		}

		Thread thread = new Thread(new ThreadStart(ForceQuitThread));
		thread.Start();

		Application.Quit();
	}

	private static void ForceQuitThread()
	{
		Thread.Sleep(1500);

		System.Diagnostics.Process.GetCurrentProcess().Kill();
	}

	public static string GetUsername()
	{
		string str = NonSteamName;
		if (SteamManager.Initialized)
		{
			str = SteamFriends.GetPersonaName();
		}
		return str;
	}

	public static string GetUserID()
	{
		string str = NonSteamID;
		if (SteamManager.Initialized)
		{
			str = SteamUser.GetSteamID().ToString();
		}
		return str;
	}

	public static bool IsUserAuthorized()
	{
		return SteamManager.Initialized;
	}

	public static void OpenURL(string url)
	{
		if (string.IsNullOrEmpty(url))
		{
			return;
		}
		Debug.Log("Open URL: " + url);
		if (SteamManager.Initialized && !Application.isEditor)
		{
			SteamFriends.ActivateGameOverlayToWebPage(url);
			return;
		}
		Application.OpenURL(url);
	}

	public static bool HasPlayedUGCLevel(ulong levelId)
	{
		return GameManager.PlayedUGCLevels.IndexOf(levelId) >= 0;
	}

	private const string NonSteamName = "NonSteam";

	private const string NonSteamID = "NonSteamID";

	private static UnityEngine.Vector4[] zeroArray = new UnityEngine.Vector4[32];

	protected Callback<GameOverlayActivated_t> m_GameOverlayActivated;

	private Canvas[] reenableCanvasesThisFrame;

	public static Thread MainThread;

	private bool customLogging;
	private bool customNetLogging;

	public Font[] includeFonts;

	private bool cleanedUp;

	private bool hasLoggedException;

	private void OnGameOverlayActivated(GameOverlayActivated_t pCallback)
	{
		if (pCallback.m_bActive != 0)
		{
			if (!Paused && !InMenu && !IsDead && !HasWon && !ArenaEnd)
			{
				PausedFromOverlay = true;
				GameManager.Pause();
			}
		}
		else
		{
			if (PausedFromOverlay && !InMenu && !IsDead && !HasWon && !ArenaEnd && Paused)
			{
				GameManager.UnPause(true);
			}
		}
	}

	private void SubscribedLevelsChanged()
	{
		string str = "Subscribed to levels: ";
		for (int i = 0; i < JALVIRIOSteamUGC.SubscribedLevels.Length; i++)
		{
			str = str + JALVIRIOSteamUGC.SubscribedLevels[i] + " | ";
		}
		Debug.Log(str);
		JALVIRIOSteamUGC.DeregisterSubscribedLevelChange(new JALVIRIOSteamUGC.SubscribedLevelsChanged(this.SubscribedLevelsChanged));
	}

	public static bool PlayerHasRunStamina()
    {
		return IsBeneath;
    }

	// Steam Rich Presence
	public static void SetRichPresenceForNewLevel(string levelName)
	{
		if (GameManager.IsSandbox)
		{
			SetRichPresence("#StatusSandbox");
		}
		else if (GameManager.IsArena)
		{
			SetRichPresenceKeyValue("arenaChallenge", (NetSceneManager.LoadInfoArenaID + 1).ToString());
			SetRichPresence("#StatusArena");
		}
		else if (GameManager.IsEndlessArena)
		{
			SetRichPresence("#StatusEndlessArena");
		}
		else if (GameManager.IsBeneathHub)
		{
			SetRichPresence("#StatusBeneathHub");
		}
		else if (GameManager.IsBeneath)
		{
			SetRichPresence("#StatusBeneath");
		}
		else if (GameManager.IsUGC)
		{
			if (LevelEditor.TestingLevel)
			{
				SetRichPresence("#StatusLevelEditorTest");
			}
			else
			{
				SetRichPresence("#StatusWorkshopLevel");
			}
		}
		else if (levelName == "LevelEditor")
		{
			SetRichPresence("#StatusLevelEditor");
		}
		else if (levelName == "CustomMusicMenu")
		{
			SetRichPresence("#StatusCustomMusic");
		}
		else if (levelName == "CustomTextureMenu")
		{
			SetRichPresence("#StatusCustomTextures");
		}
		else if (PaintTheTownRed.IsScenario(levelName))
		{
			SetRichPresenceKeyValue("levelName", PaintTheTownRed.LevelNameForDisplay(levelName, false, -1, 0));
			SetRichPresence("#StatusScenario");
		}
		else if (InMenu)
		{
			SetRichPresence("#StatusMainMenu");
		}
	}

	public static void ClearRichPresence()
	{
		if (SteamManager.Initialized)
		{
			SteamFriends.ClearRichPresence();
		}
	}

	public static void SetRichPresence(string info)
	{
		if (SteamManager.Initialized)
		{
			if (info.Length <= 256)
			{
				SteamFriends.SetRichPresence("steam_display", info);
				return;
			}
			Debug.LogError("SetRichPresence: " + info + " has too many characters");
		}
	}

	public static void SetRichPresenceGroup(string groupID, int groupSize)
	{
		if (SteamManager.Initialized)
		{
			SteamFriends.SetRichPresence("steam_player_group", groupID);
			SteamFriends.SetRichPresence("steam_player_group_size", groupSize.ToString());
		}
	}

	public static void SetRichPresenceKeyValue(string key, string value)
	{
		if (SteamManager.Initialized)
		{
			if (value.Length <= 256)
			{
				if (key.Length <= 64)
				{
					SteamFriends.SetRichPresence(key, value);
					return;
				}
				Debug.LogError("SetRichPresence: " + key + " has too many characters");
				return;
			}
			else
			{
				Debug.LogError("SetRichPresence: " + value + " has too many characters");
			}
		}
	}
}
