/*
 * Drives every scene change for single player, a multiplayer host and its clients through one
 * LoadState machine that Update advances each frame, keyed on the last scene name that Unity's
 * sceneLoaded event reported. The host picks a level, shuffles start slots and sends each client a
 * LevelToLoad message, then waits until every client reports ClientComplete before loading itself.
 * After that it broadcasts HostComplete and then BeginPlaying. Clients may first fetch a workshop
 * level from Steam, or from the host after repeated failures, or the Beneath save data before
 * loading. Much of the state is static and shared, so one load must finish or be cancelled before
 * the next begins. When a load finishes, BeginningLevel hands off to BeginLevelUpdate, which
 * unpauses play once resources are ready.
 */
using Beebyte.Obfuscator;
using System;
using System.Collections.Generic;
using System.IO;
using Steamworks;
using TNet;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

/// <summary>
/// Static Instance points at the enabled component, so the static message handlers below act on
/// that one object's loadState and player lists.
/// </summary>
public class NetSceneManager : MonoBehaviour
		{
		/// <summary>
		/// Seconds the host waits for clients, measured against TimeWaiting, which sums
		/// unscaledDeltaTime so a zero time scale doesn't stop it. Subtracting from TimeWaiting
		/// elsewhere extends this budget, e.g. -30 allows 85 seconds.
		/// </summary>
		public const float MaxWaitTime = 55f;

		/// <summary>
		/// Client-side counterpart of MaxWaitTime, used for both the download phase and the wait
		/// for the host.
		/// </summary>
		public const float ClientMaxWaitTime = 55f;

		/// <summary>
		/// File name, under the local temp directory, where a level received straight from the host
		/// is written.
		/// </summary>
		public const string TempDownloadedLevelFile = "TempLevelTransfer.lev";

		/// <summary>
		/// Host refuses to send a level file of 393216 bytes (384 KiB) or more.
		/// </summary>
		private const int MaxLevelFileSizeToTransfer = 393216;

		/// <summary>
		/// TNet object found on the same GameObject in OnEnable; every RFC send below goes through
		/// it.
		/// </summary>
		[NonSerialized]
		public TNObject tnObject;

		/// <summary>
		/// Host only: clients that still owe a ClientComplete message for the current load. The
		/// host starts its own load only once this list is empty.
		/// </summary>
		private System.Collections.Generic.List<NetworkManager.NetPlayer> waitingOnPlayers = new System.Collections.Generic.List<NetworkManager.NetPlayer>(4);

		/// <summary>
		/// Host only: clients that have already been sent the level file during this load, so a
		/// repeated request is refused. LoadLevel clears it.
		/// </summary>
		private System.Collections.Generic.List<NetworkManager.NetPlayer> clientLevelTransfers = new System.Collections.Generic.List<NetworkManager.NetPlayer>(4);

		/// <summary>
		/// Level packet ID the host announces in byte 1 of LevelToLoad. It is 1 when
		/// CurrentLevelPacketID is 0 and 0 otherwise, so each load flips it.
		/// </summary>
		private byte newLevelID;

		/// <summary>
		/// Workshop ID the client is still waiting to obtain; 0 means no download is pending.
		/// </summary>
		public static ulong WaitingForLevelDownload = 0;

		/// <summary>
		/// Steam download retries made for the current workshop download. At 3 the client asks the
		/// host for the file instead.
		/// </summary>
		private static int NumDownloadReattempts = 0;

		/// <summary>
		/// True while a client waits for the host's Beneath save before it may load a Beneath
		/// scene.
		/// </summary>
		public static bool WaitingForBeneathSaveDownload = false;

		/// <summary>
		/// Progression decoded from the host's Beneath save; a non-null value ends the client's
		/// wait in ClientDownloading.
		/// </summary>
		public static Beneath.PersistantProgression DownloadedBeneathProgression = null;

		/// <summary>
		/// Current step of the load state machine. Any value other than Loaded makes Update run
		/// LevelLoadUpdate.
		/// </summary>
		private NetSceneManager.LoadState loadState;

		public static NetSceneManager Instance = null;

		/// <summary>
		/// Set when a load completes; while true, Update polls BeginLevelUpdate until the level can
		/// start.
		/// </summary>
		public static bool BeginningLevel = false;

		/// <summary>
		/// Name of the scene most recently reported by sceneLoaded. The state machine compares it
		/// with "LoadingScene" and with LevelWeAreLoading to detect each stage.
		/// </summary>
		private static string LoadedSceneName = null;

		/// <summary>
		/// Scene name targeted by the current load. It is null when nothing is loading or a load
		/// was cancelled.
		/// </summary>
		public static string LevelWeAreLoading = null;

		/// <summary>
		/// -1 when the level isn't a scenario; otherwise it is sent as byte 3 of LevelToLoad.
		/// </summary>
		public static int LoadInfoScenarioID;

		/// <summary>
		/// Arena index, or one of the markers 254 (BeneathHub), 253 (BeneathLevel) or 252
		/// (CoveCreditsScene). The client reads values 252 to 255 in byte 4 as these markers or as
		/// workshop, so real arena IDs must stay below 252.
		/// </summary>
		public static int LoadInfoArenaID;

		public static int LoadInfoPlayMode;

		/// <summary>
		/// Workshop level ID, with 0 meaning none. In the network message it is written as 8 bytes
		/// starting at offset 5.
		/// </summary>
		private static ulong LoadInfoUGCID;

		public static bool WaitingOnBeneathSaveData = false;

		/// <summary>
		/// The NetLevelLoadType values are what byte 0 of a level-load message holds; the senders
		/// and LevelLoadNetMessage use the same numbers as literals.
		/// </summary>
		private const byte NetLevelLoadType_LevelToLoad = 0;

		private const byte NetLevelLoadType_ClientComplete = 1;

		private const byte NetLevelLoadType_HostStartingLoad = 2;

		private const byte NetLevelLoadType_HostComplete = 3;

		private const byte NetLevelLoadType_BeginPlaying = 4;

		private const byte NetLevelLoadType_HostCancelLoad = 5;

		/// <summary>
		/// Frame on which the loaded scene was detected. Later steps wait a few frames after it
		/// before they go on.
		/// </summary>
		private static int LevelLoadedOnFrame = 0;

		private static float TimeWaiting = 0f;

		/// <summary>
		/// Client flag set by the HostComplete message (type 3) and read in ClientWaitingForHost.
		/// </summary>
		private static bool HostLoadComplete = false;

		/// <summary>
		/// Client flag set by the BeginPlaying message (type 4). It releases ClientStartLevel into
		/// play.
		/// </summary>
		private static bool HostSentStartLevel = false;

		/// <summary>
		/// Client flag meaning the target scene has appeared and the client is counting frames
		/// before it reports completion.
		/// </summary>
		private static bool ClientWaitingFramesToInformHost = false;

		/// <summary>
		/// Start slot for each index in connectedPlayers, refilled by ShuffleStartPositionOrder on
		/// every host load.
		/// </summary>
		private static int[] RandomStartPositions = new int[NetworkManager.MaxPlayers];

		/// <summary>
		/// Registers as the static Instance and subscribes to sceneLoaded, which is how every
		/// LoadedSceneName check gets its value.
		/// </summary>
		private void OnEnable()
		{
			NetSceneManager.Instance = this;
			this.tnObject = base.GetComponent<TNObject>();
			SceneManager.sceneLoaded += new UnityEngine.Events.UnityAction<Scene, LoadSceneMode>(this.SceneLoaded);
		}

		/// <summary>
		/// Undoes OnEnable's subscription so the static event no longer references a destroyed
		/// component.
		/// </summary>
		private void OnDestroy()
		{
			SceneManager.sceneLoaded -= new UnityEngine.Events.UnityAction<Scene, LoadSceneMode>(this.SceneLoaded);
			NetSceneManager.Instance = null;
		}

		/// <summary>
		/// Stores only the scene name; LevelLoadUpdate polls it rather than reacting inside the
		/// event.
		/// </summary>
		[SkipRename]
		private void SceneLoaded(Scene scene, LoadSceneMode sceneMode)
		{
			NetSceneManager.LoadedSceneName = scene.name;
		}

		/// <summary>
		/// Starts a load for the local role. Single player and the host move to a pre-load state
		/// and then wait for "LoadingScene". A client only prepares here and waits for the host's
		/// LevelToLoad message to set its state. arenaID below 0 means "use the current challenge",
		/// and ugcID 0 means no workshop level.
		/// </summary>
		public void LoadLevel(string levelName, int arenaID = -1, ulong ugcID = 0)
		{
			// Every load starts with a fresh timeout budget, and later steps subtract from it to
			// extend it.
			NetSceneManager.TimeWaiting = 0f;
			if (PaintTheTownRed.IsArena(levelName) && arenaID < 0)
			{
				arenaID = Arena.CurrentChallengeIndex;
			}
			// Fills LevelWeAreLoading and the LoadInfo fields, which the host sends and which the
			// later GameManager.LoadLevel calls use.
			this.GetLevelLoadInfo(levelName, arenaID, ugcID);
			if (NetSceneManager.LevelWeAreLoading == "LevelEditorPlay")
			{
				// Editor-played and workshop levels get 30 extra seconds before the host's wait
				// times out.
				NetSceneManager.TimeWaiting -= 30f;
			}
			if (NetworkManager.IsSinglePlayer)
			{
				PlayerStartPositions.StartPositionIndex = 0;
				NetworkManager.DelayLevelSpecificRFCs = false;
				this.loadState = NetSceneManager.LoadState.SinglePlayerPreLoad;
			}
			else if (NetworkManager.IsMultiplayerAndHost)
			{
				// The host locks the session and snapshots the connected players before anyone
				// starts loading.
				NetworkManager.Instance.SetGameToBeUnjoinable();
				NetworkManager.SendSessionInfo();
				NetObjectManager.PrepareForNewLevelLoad();
				NetworkManager.SetupConstantPlayerIDArray();
				NetworkManager.DelayLevelSpecificRFCs = false;
				DifficultyManager.SetMode(true);
				this.loadState = NetSceneManager.LoadState.HostInitiateLoad;
				// The wait list is every connected player except the local one. The host never
				// sends itself ClientComplete, so keeping itself in the list would stall the wait
				// until timeout.
				this.clientLevelTransfers.Clear();
				this.waitingOnPlayers.Clear();
				this.waitingOnPlayers.AddRange(NetworkManager.Instance.connectedPlayers);
				for (int i = 0; i < this.waitingOnPlayers.Count; i++)
				{
					if (this.waitingOnPlayers[i].self)
					{
						this.waitingOnPlayers.RemoveAt(i);
						break;
					}
				}
				// Example: CurrentLevelPacketID 0 gives newLevelID 1. LevelLoadUpdate later swaps
				// the ID and expects 256 to pair with 1.
				this.newLevelID = (NetworkManager.CurrentLevelPacketID == 0U) ? (byte)1 : (byte)0;
				// Shuffling must come before both the host's own slot lookup and the send, because
				// both read RandomStartPositions.
				NetSceneManager.ShuffleStartPositionOrder();
				PlayerStartPositions.StartPositionIndex = NetSceneManager.RandomStartPositions[NetworkManager.OurPlayerListIndex];
				// The host's own state now waits in HostInitiateLoad until "LoadingScene" appears.
				NetSceneManager.SendNetMessageLevelToLoad();
			}
			else if (NetworkManager.IsMultiplayerAndNotHost)
			{
				NetObjectManager.PrepareForNewLevelLoad();
				NetworkManager.SetupConstantPlayerIDArray();
				// Clients hold level-specific RFCs until the host reports its load complete;
				// ClientWaitingForHost sets this back to false.
				NetworkManager.DelayLevelSpecificRFCs = true;
				DifficultyManager.SetMode(true);
			}
		}

		/// <summary>
		/// Turns a requested name into the scene to load plus the identifiers that describe it on
		/// the wire. Arena requests become the "Arena" scene, and workshop or editor requests
		/// become "LevelEditorPlay". Beneath and credits scenes are tagged with the reserved arena
		/// markers.
		/// </summary>
		private void GetLevelLoadInfo(string levelName, int arenaID = -1, ulong ugcID = 0)
		{
			// All outputs are reset first, so fields left over from the previous load never leak
			// into this one.
			NetSceneManager.LevelWeAreLoading = null;
			NetSceneManager.LoadInfoScenarioID = -1;
			NetSceneManager.LoadInfoArenaID = -1;
			NetSceneManager.LoadInfoUGCID = 0UL;
			// Scenario levels keep their own scene name and are identified to clients by scenario
			// ID alone.
			if (PaintTheTownRed.IsScenario(levelName))
			{
				NetSceneManager.LoadInfoScenarioID = PaintTheTownRed.GetScenarioID(levelName);
				NetSceneManager.LevelWeAreLoading = levelName;
				if (SteamManager.Initialized)
				{
					JALVIRIOSteamUGC.StopAllPlaytimeTracking();
				}
			}
			else if (PaintTheTownRed.IsArena(levelName))
			{
				NetSceneManager.LoadInfoArenaID = arenaID;
				// Every arena challenge shares one scene, so only LoadInfoArenaID tells them
				// apart.
				levelName = "Arena";
				DifficultyManager.SetMode(true);
				Arena.CurrentFightIndex = 0;
				// A negative index falls back to challenge 0, so the message byte never holds a
				// negative cast.
				if (NetSceneManager.LoadInfoArenaID < 0)
				{
					NetSceneManager.LoadInfoArenaID = 0;
				}
				Arena.CurrentChallengeIndex = NetSceneManager.LoadInfoArenaID;
				NetSceneManager.LevelWeAreLoading = levelName;
				if (SteamManager.Initialized)
				{
					JALVIRIOSteamUGC.StopAllPlaytimeTracking();
				}
			}
			else
			{
				// A nonzero ugcID sends any name to "LevelEditorPlay", and the method returns
				// before the Steam playtime stop that the scenario and arena paths do.
				if (levelName == "LevelEditorPlay" || ugcID > 0UL)
				{
					DifficultyManager.SetMode(false);
					NetSceneManager.LoadInfoUGCID = ugcID;
					NetSceneManager.LevelWeAreLoading = "LevelEditorPlay";
					return;
				}
				if (levelName == "BeneathHub" || levelName == "BeneathLevel")
				{
					// The markers 254 and 253 go into byte 4 of LevelToLoad, where the client maps
					// them back to these two scene names.
					NetSceneManager.LoadInfoArenaID = ((levelName == "BeneathHub") ? 254 : 253);
					NetSceneManager.LevelWeAreLoading = levelName;
					// Shown here as set; the client-side flag that gates on the save transfer is
					// WaitingForBeneathSaveDownload.
					NetSceneManager.WaitingOnBeneathSaveData = true;
					return;
				}
				// The credits scene travels as marker 252, with no other data.
				if (levelName == "CoveCreditsScene")
				{
					NetSceneManager.LoadInfoArenaID = 252;
					NetSceneManager.LevelWeAreLoading = levelName;
					return;
				}
				NetSceneManager.LevelWeAreLoading = levelName;
			}
		}

		/// <summary>
		/// Points LevelEditor at an installed workshop level and marks it as played. It returns
		/// false, after an error popup, when the entry is null, the level file path is null, or the
		/// file's editor version is 0 or above 8. LevelLoadNetMessage turns false into error code 4
		/// and disconnects.
		/// </summary>
		private static bool ClientSetupUGCLevelForPlay(JALVIRIOSteamUGC.UGCInstalled ugcLevel)
		{
			if (ugcLevel == null)
			{
				Debug.LogError("Could not find level file");
				DebugManager.PopupError("Error", "Workshop level not found.");
				return false;
			}
			LevelEditor.TestingLevel = false;
			LevelEditor.LevelFileToPlay = ugcLevel.levelFile;
			byte editorVersion;
			// The out parameter supplies editorVersion. The name this call returns is replaced by
			// the workshop title on the next line.
			LevelEditor.LoadingLevelName = LevelEditor.GetLevelNameFromFile(LevelEditor.LevelFileToPlay, out editorVersion);
			LevelEditor.LoadingLevelName = ugcLevel.title;
			LevelEditor.LoadingLevelCreator = SteamManager.GetUsername(ugcLevel.ownerId);
			// Version 8 is the newest editor format accepted here, and 0 is rejected as well.
			if (editorVersion == 0 || editorVersion > 8)
			{
				Debug.LogError("Attempted to load level from a future version of the editor that is not supported in this version. Please update to the latest version of Paint the Town Red.\nCurrent Editor Version: " + 8.ToString() + ", Level Editor Version: " + editorVersion.ToString());
				DebugManager.PopupError("Error", "This Workshop level is from a later version of Paint the Town Red than you have installed");
				return false;
			}
			if (LevelEditor.LevelFileToPlay == null)
			{
				Debug.LogError("Could not find subscribed level file");
				DebugManager.PopupError("Error", "Workshop level should be installed, but the file could not be found.");
				return false;
			}
			// The played mark is recorded both with Steam and in GameManager's local set.
			Debug.Log("Setting level as played: " + ugcLevel.title);
			JALVIRIOSteamUGC.SetLevelAsPlayed((ulong)ugcLevel.publishedFileId);
			GameManager.PlayedUGCLevels.Add(ugcLevel.publishedFileId.m_PublishedFileId);
			return true;
		}

		/// <summary>
		/// Returns straight to Loaded without sending anything or disconnecting.
		/// </summary>
		public void CancelLoadLevel()
		{
			NetSceneManager.LevelWeAreLoading = null;
			this.loadState = NetSceneManager.LoadState.Loaded;
			NetSceneManager.TimeWaiting = 0f;
		}

		/// <summary>
		/// Loaded is the enum's first value, 0, so any other state counts as loading.
		/// </summary>
		public bool IsLoading()
		{
			return this.loadState > NetSceneManager.LoadState.Loaded;
		}

		/// <summary>
		/// True only after the scene is in place, in Loaded or a start-level state, and before
		/// BeginningLevel is raised.
		/// </summary>
		public bool IsLoadedOrBeginningLevel()
		{
			return (this.loadState == NetSceneManager.LoadState.Loaded || this.loadState == NetSceneManager.LoadState.ClientStartLevel || this.loadState == NetSceneManager.LoadState.HostStartLevel) && !NetSceneManager.BeginningLevel;
		}

		/// <summary>
		/// The two pollers are independent. A load that ends in Loaded raises BeginningLevel on the
		/// same frame, so BeginLevelUpdate starts checking that frame.
		/// </summary>
		private void Update()
		{
			if (this.loadState != NetSceneManager.LoadState.Loaded)
			{
				this.LevelLoadUpdate();
			}
			if (NetSceneManager.BeginningLevel)
			{
				this.BeginLevelUpdate();
			}
		}

		/// <summary>
		/// Reuses SinglePlayerLoading as a guard, so a second request during a menu load is
		/// ignored. The state is never set back here; the load of the menu scene replaces this
		/// flow.
		/// </summary>
		public void LoadMenu()
		{
			if (this.loadState == NetSceneManager.LoadState.SinglePlayerLoading)
			{
				return;
			}
			CreditsScene.JustWon = false;
			NetSceneManager.LevelWeAreLoading = "FinalMenu";
			this.loadState = NetSceneManager.LoadState.SinglePlayerLoading;
			base.StartCoroutine(this.LoadMenuRoutine());
		}

		/// <summary>
		/// Loads the menu through Addressables with activation deferred (activateOnLoad false,
		/// priority 100), fading in meanwhile. LoadMenuCompleted activates the scene.
		/// </summary>
		private System.Collections.IEnumerator LoadMenuRoutine()
		{
			AsyncOperationHandle<SceneInstance> asyncLoadAddressable;
			asyncLoadAddressable = Addressables.LoadSceneAsync("FinalMenu", LoadSceneMode.Single, false, 100);
			asyncLoadAddressable.Completed += this.LoadMenuCompleted;
			float timedFadeIn = 0f;
			while (!asyncLoadAddressable.IsDone)
			{
				timedFadeIn += Time.unscaledDeltaTime * 2f;
				// The fade uses whichever is larger: a timer reaching 1 after 0.5 s, or load
				// progress mapped from 0.9–1.0 onto 0–1. For example, PercentComplete 0.95 gives
				// 0.5.
				float completedFadeIn = Mathf.Clamp01((asyncLoadAddressable.PercentComplete - 0.9f) * 10f);
				FadeScreen.SnapToValue(Mathf.Clamp01(Mathf.Max(timedFadeIn, completedFadeIn)));
				yield return null;
			}
			yield break;
		}

		/// <summary>
		/// The scene was loaded with activateOnLoad false, so it stays hidden until this
		/// activation.
		/// </summary>
		private void LoadMenuCompleted(AsyncOperationHandle<SceneInstance> handle)
		{
			handle.Result.ActivateAsync();
		}

		/// <summary>
		/// Same guard and flow as LoadMenu, for the console user-select scene.
		/// </summary>
		public void LoadConsoleUserSelect()
		{
			if (this.loadState == NetSceneManager.LoadState.SinglePlayerLoading)
			{
				return;
			}
			CreditsScene.JustWon = false;
			NetSceneManager.LevelWeAreLoading = "ConsoleUserSelect";
			this.loadState = NetSceneManager.LoadState.SinglePlayerLoading;
			base.StartCoroutine(this.LoadConsoleUserSelectRoutine());
		}

		/// <summary>
		/// Same fade and deferred activation as LoadMenuRoutine.
		/// </summary>
		private System.Collections.IEnumerator LoadConsoleUserSelectRoutine()
		{
			AsyncOperationHandle<SceneInstance> asyncLoadAddressable;
			asyncLoadAddressable = Addressables.LoadSceneAsync("ConsoleUserSelect", LoadSceneMode.Single, false, 100);
			asyncLoadAddressable.Completed += this.LoadConsoleUserSelectCompleted;
			float timedFadeIn = 0f;
			while (!asyncLoadAddressable.IsDone)
			{
				timedFadeIn += Time.unscaledDeltaTime * 2f;
				float completedFadeIn = Mathf.Clamp01((asyncLoadAddressable.PercentComplete - 0.9f) * 10f);
				FadeScreen.SnapToValue(Mathf.Clamp01(Mathf.Max(timedFadeIn, completedFadeIn)));
				yield return null;
			}
			yield break;
		}

		private void LoadConsoleUserSelectCompleted(AsyncOperationHandle<SceneInstance> handle)
		{
			handle.Result.ActivateAsync();
		}

		/// <summary>
		/// Tells the other peers the level was won in a 3-byte message: portal bit flags, the next
		/// trickster room, and the packet type tagged with the level packet ID.
		/// </summary>
		public static void SendLevelWonPacket(bool beneathBloodPortal = false, bool beneathIslandPortal = false, bool beneathCryPortal = false, bool beneathRuiPortal = false)
		{
			// Bits: 1 blood, 2 island, 4 cry, 8 rui. For example, blood plus cry gives 5.
			byte portalFlags = 0;
			if (beneathBloodPortal)
			{
				portalFlags |= 1;
			}
			if (beneathIslandPortal)
			{
				portalFlags |= 2;
			}
			if (beneathCryPortal)
			{
				portalFlags |= 4;
			}
			if (beneathRuiPortal)
			{
				portalFlags |= 8;
			}
			// A negative NextTricksterRoom is sent as 255; a value above 255 would wrap in the
			// byte cast.
			byte[] data = new byte[]
			{
				portalFlags,
				(Beneath.NextTricksterRoom < 0) ? byte.MaxValue : ((byte)Beneath.NextTricksterRoom),
				NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeLevelComplete)
			};
			NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, data, 0);
		}

		/// <summary>
		/// Runs the local win sequence once per level, guarded by GameManager.HasWon.
		/// nextTricksterRoom -2 means "not supplied", and only a host applies values of -1 or more.
		/// Beneath levels save state and chain to the next level, then return before the
		/// achievement and analytics steps.
		/// </summary>
		public void LevelWon(bool beneathBloodPortal = false, bool beneathIslandPortal = false, bool beneathCryPortal = false, bool beneathRuiPortal = false, int nextTricksterRoom = -2)
		{
			if (GameManager.HasWon)
			{
				return;
			}
			// Both object checks return before HasWon is set, so a later call on an active object
			// can still run.
			if (!base.gameObject)
			{
				return;
			}
			if (!base.gameObject.activeInHierarchy)
			{
				return;
			}
			Scene activeScene = SceneManager.GetActiveScene();
			string name = SceneManager.GetActiveScene().name;
			Debug.Log("LevelWon");
			GameManager.HasWon = true;
			// Only the host decides the next trickster room; clients keep whatever value they
			// already had.
			if (NetworkManager.IsMultiplayerAndHost && nextTricksterRoom >= -1)
			{
				Beneath.NextTricksterRoom = nextTricksterRoom;
			}
			if (name == "BeneathLevel")
			{
				// Only single player or the host writes the carried-over Beneath state, and only
				// when a player object exists.
				if (NetworkManager.IsSinglePlayerOrHost)
				{
					Beneath.ClearInProgressSaveData();
					if (CharacterManager.player)
					{
						Beneath.SaveHeldWeapons(CharacterManager.player);
						Beneath.SavePlayerBoosts(CharacterManager.player);
						Beneath.SavePlayerHealthAndPower(CharacterManager.player);
						Beneath.SaveItems(CharacterManager.player);
					}
				}
				// The cleared-room array is written only for indices 0–3, so -1 or 255 markers are
				// skipped.
				if (Beneath.CurrentTricksterRoom >= 0 && Beneath.CurrentTricksterRoom < 4)
				{
					Beneath.TricksterRoomsCleared[Beneath.CurrentTricksterRoom] = true;
				}
				Beneath.CurrentTricksterRoom = Beneath.NextTricksterRoom;
			}
			else if (PaintTheTownRed.IsScenario(name))
			{
				PTTRMusicManager.SetState(PTTRMusicManager.State.Success);
			}
			else if (GameManager.IsUGC && LevelMusic.Instance && LevelMusic.Instance.ambientMusic != null && LevelMusic.Instance.ambientMusic.Length > 0)
			{
				LevelMusic.Instance.PlayMusic(LevelMusic.Instance.ambientMusic[0], true, 0);
			}
			bool isBeneathLevel = name == "BeneathLevel";
			// On Beneath levels clients skip the win routine, because the host drives the
			// transition.
			if (!isBeneathLevel || NetworkManager.IsSinglePlayerOrHost)
			{
				if (LevelProgression.Instance)
				{
					LevelProgression.Instance.StartWinRoutine();
				}
			}
			if (SteamManager.Initialized)
			{
				JALVIRIOSteamUGC.StopAllPlaytimeTracking();
			}
			if (isBeneathLevel)
			{
				if (NetworkManager.IsSinglePlayerOrHost)
				{
					Debug.Log(string.Concat(new object[]
					{
						"Load next Beneath level ",
						Beneath.NextTricksterRoom,
						" : ",
						Beneath.CurrentArea,
						" : ",
						Beneath.CurrentLevel,
						" : ",
						Beneath.NumTricksterRoomsCleared,
						" : ",
						Beneath.CurrentTricksterRoom
					}));
					Beneath.LoadNextLevel(beneathBloodPortal, beneathIslandPortal, beneathCryPortal, beneathRuiPortal);
				}
				// Every Beneath path returns here, so Beneath wins unlock no achievements and send
				// no analytics.
				return;
			}
			if (GameManager.IsUGC && LevelEditor.TestingLevel && LevelEditorPlay.Instance)
			{
				LevelEditorPlay.Instance.LevelWon();
			}
			// Challenge-mode achievements are single-player only and are keyed by level index.
			// Time limits are combat seconds: 210 is 3:30 and 150 is 2:30.
			if (NetworkManager.IsSinglePlayer && DifficultyManager.ChallengeMode)
			{
				bool useBossRushDefaultLevels;
				// The out flag is required by the signature but isn't used here.
				int levelIndex = PaintTheTownRed.LevelIndexFromSceneName(name, out useBossRushDefaultLevels);
				Stats.SetTimeStatForLevelIfImproved(levelIndex, GameManager.LevelTimeInCombat);
				if (levelIndex == 0)
				{
					StatsManager.UnlockAchievement("Bar Brawler");
					if (GameManager.LevelTimeInCombat <= 210f)
					{
						StatsManager.UnlockAchievement("Biker Bar Speedrun");
					}
				}
				else if (levelIndex == 1)
				{
					StatsManager.UnlockAchievement("Blood on the Dance Floor");
				}
				else if (levelIndex == 2)
				{
					StatsManager.UnlockAchievement("Jail Break");
					if (GameManager.LevelTimeInCombat <= 150f)
					{
						StatsManager.UnlockAchievement("Prison Speedrun");
					}
				}
				else if (levelIndex == 3)
				{
					StatsManager.UnlockAchievement("Swabbed the Deck");
				}
				else if (levelIndex == 5)
				{
					StatsManager.UnlockAchievement("Rag Time");
					if (GameManager.LevelTimeInCombat <= 210f)
					{
						StatsManager.UnlockAchievement("Saloon Speedrun");
					}
				}
			}
			else if (NetworkManager.IsSinglePlayer && !DifficultyManager.ChallengeMode && "Sandbox" != name && PaintTheTownRed.IsScenario(name) && !LevelModifiers.AreAnyModifiersActive())
			{
				StatsManager.UnlockAchievement("Sole Survivor");
			}
			// Analytics failures are logged and swallowed, so they cannot abort the win handling
			// above.
			try
			{
				string eventName = NetworkManager.IsSinglePlayer ? "LevelWon" : "MPLevelWon";
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				dictionary.Add("LevelName", name);
				dictionary.Add("GameTime", GameManager.LevelTimeInCombat);
				JALVIRIOAnalytics.LogUnityEvent(eventName, dictionary);
				string eventId = NetworkManager.IsSinglePlayer ? "LevelWon" : "MPLevelWon";
				JALVIRIOAnalytics.LogGoogleEvent(eventId, name, (int)GameManager.LevelTimeInCombat);
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		/// <summary>
		/// Host side of a ClientComplete message: drops the sender from waitingOnPlayers, matched
		/// by playerID. An unknown ID changes nothing. The first log prints the count from before
		/// the removal.
		/// </summary>
		private void ClientLoadedLevel(ulong playerID)
		{
			int remainingCount = this.waitingOnPlayers.Count;
			for (int i = 0; i < remainingCount; i++)
			{
				if (this.waitingOnPlayers[i].playerID == playerID)
				{
					// Runs only for a matched player; the count is decremented right after removal
					// to keep the summary log accurate.
					NetworkManager.MakeAllHandshakesCurrent();
					Debug.Log(string.Format("Client {0} completed load of level. {1} remaining", this.waitingOnPlayers[i].playerName, remainingCount));
					this.waitingOnPlayers.RemoveAt(i);
					remainingCount--;
					break;
				}
			}
			Debug.Log("ClientLoadedLevel " + playerID.ToString() + ". Remaining count: " + remainingCount.ToString());
		}

		/// <summary>
		/// Drops a player from the wait list without a completion message, so the host's count can
		/// still reach zero. Absent players are ignored.
		/// </summary>
		public void RemoveWaitingPlayer(NetworkManager.NetPlayer netPlayer)
		{
			if (!this.waitingOnPlayers.Contains(netPlayer))
			{
				return;
			}
			this.waitingOnPlayers.Remove(netPlayer);
			Debug.Log("RemoveWaitingPlayer. Remaining count: " + this.waitingOnPlayers.Count.ToString());
		}

		/// <summary>
		/// Sends everyone-angry state and enemy counts to the other peers. Counts outside 0–499 go
		/// as -1, which the receiver treats as "leave counts alone". For example, 12 remaining of
		/// 40 sends (angry, 12, 40).
		/// </summary>
		public void MatchInfoSync()
		{
			if (LevelProgression.EnemiesRemaining >= 0 && LevelProgression.EnemiesRemaining < 500)
			{
				NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, this.tnObject, PTTRNet.RFC_SyncMatchInfo, new object[]
				{
					EntityManager.EveryoneIsAngry,
					(short)LevelProgression.EnemiesRemaining,
					(ushort)LevelProgression.TotalEnemies
				});
				return;
			}
			NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, this.tnObject, PTTRNet.RFC_SyncMatchInfo, new object[]
			{
				EntityManager.EveryoneIsAngry,
				(short)(-1),
				(ushort)LevelProgression.TotalEnemies
			});
		}

		/// <summary>
		/// Receiver of MatchInfoSync. The anger flag always applies, while the counts apply only
		/// when enemiesRemaining is not negative.
		/// </summary>
		[SkipRename]
		[RFC(219)]
		public void DoEntityManagerSync(bool everyoneIsAngry, short enemiesRemaining, ushort totalEnemies)
		{
			EntityManager.SetEveryoneIsAngryForClient(everyoneIsAngry);
			if (enemiesRemaining >= 0)
			{
				LevelProgression.SetClientEnemiesRemaining(enemiesRemaining, totalEnemies);
			}
		}

		/// <summary>
		/// Shared RFC for workshop file transfer. On the host, a client's request, whose payload is
		/// ignored, triggers one send of the raw level file bytes to that client. On a client, the
		/// received bytes are written to the temp file and exposed through DownloadedLevel, which
		/// the ClientDownloading state polls.
		/// </summary>
		[SkipRename]
		[RFC(235)]
		public void TransferUGCLevel(byte[] compressedLevelBytes)
		{
			if (NetworkManager.IsMultiplayerAndHost)
			{
				NetworkManager.MakeAllHandshakesCurrent();
				// Without the sender's connection object there is no target for a specific send.
				if (NetworkManager.Instance.CurrentPacketSender.implementationObject == null)
				{
					return;
				}
				// Each client gets the file at most once per load; LoadLevel clears this list.
				if (this.clientLevelTransfers.Contains(NetworkManager.Instance.CurrentPacketSender))
				{
					Debug.LogError("Already sending level to requesting client " + NetworkManager.Instance.CurrentPacketSender.playerName);
					return;
				}
				if (LevelEditor.LevelFileToPlay == null)
				{
					Debug.LogError("Could not send level bytes to client. Could not find level file");
					return;
				}
				if (File.Exists(LevelEditor.LevelFileToPlay))
				{
					byte[] levelBytes = File.ReadAllBytes(LevelEditor.LevelFileToPlay);
					// Only files under 384 KiB are sent; larger ones are logged and the client is
					// left to time out.
					if (levelBytes.Length < NetSceneManager.MaxLevelFileSizeToTransfer)
					{
						this.clientLevelTransfers.Add(NetworkManager.Instance.CurrentPacketSender);
						// The host extends its own client-wait budget by 10 seconds for each
						// transfer.
						NetSceneManager.TimeWaiting -= 10f;
						Debug.Log("Transferring UGC level to client: " + LevelEditor.LoadingLevelName);
						NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Specific, false, NetworkManager.Instance.CurrentPacketSender.implementationObject, this.tnObject, PTTRNet.RFC_UGCLevelTransfer, new object[]
						{
							levelBytes
						});
					}
					else
					{
						Debug.LogError("Could not send level bytes to client. Level file is too large: " + levelBytes.Length.ToString() + " bytes");
					}
				}
				else
				{
					Debug.LogError("Could not send level bytes to client. Could not find level file");
				}
			}
			else if (NetworkManager.IsMultiplayerAndNotHost)
			{
				NetworkManager.MakeAllHandshakesCurrent();
				// Bytes that arrive when no download is pending are ignored.
				if (NetSceneManager.WaitingForLevelDownload <= 0UL)
				{
					return;
				}
				// If Steam already produced the level, either staged or complete, the host's copy
				// is discarded.
				if (JALVIRIOSteamUGC.DownloadedLevelStaging == null && JALVIRIOSteamUGC.DownloadedLevel == null)
				{
					JALVIRIOSteamUGC.DownloadedLevel = new JALVIRIOSteamUGC.UGCInstalled();
					JALVIRIOSteamUGC.DownloadedLevel.publishedFileId = new PublishedFileId_t(NetSceneManager.WaitingForLevelDownload);
					// The bytes are written unchanged to the temp file. The title comes from the
					// server's level name, because the transfer carries no metadata.
					string tempLevelPath = Path.Combine(SaveManager.LocalTempFilesDirectory(), "TempLevelTransfer.lev");
					File.WriteAllBytes(tempLevelPath, compressedLevelBytes);
					JALVIRIOSteamUGC.DownloadedLevel.levelFile = tempLevelPath;
					JALVIRIOSteamUGC.DownloadedLevel.title = NetworkManager.CurrentServerLevelName;
					LevelEditor.LoadingLevelCreator = "";
					Debug.Log(string.Concat(new object[]
					{
						"Received level transfer from host and now loading it. ",
						tempLevelPath,
						" := ",
						NetworkManager.CurrentServerLevelName
					}));
				}
				else
				{
					Debug.Log("Received level transfer from host but we already got it from Steam");
				}
			}
		}

		/// <summary>
		/// Shared RFC for the Beneath save. The host calls it locally with null and serializes,
		/// LZ4-compresses and broadcasts its progression, ignoring the argument. A client
		/// decompresses the payload and publishes it as DownloadedBeneathProgression, which ends
		/// its ClientDownloading wait.
		/// </summary>
		[SkipRename]
		[RFC(236)]
		public void TransferBeneathSaveData(byte[] compressedSaveData)
		{
			if (NetworkManager.IsMultiplayerAndHost)
			{
				NetworkManager.MakeAllHandshakesCurrent();
				byte[] bytes;
				// The true flag is passed through to SaveToBytes unchanged.
				if (!Beneath.progression.SaveToBytes(out bytes, true))
				{
					Debug.LogError("Failed to serialized Beneath save to bytes for transfer to multiplayer clients");
					return;
				}
				byte[] data = new byte[0];
				if (!LZ4.compressBuffer(bytes, ref data, 8, true))
				{
					Debug.LogError("Failed to compress data for TransferBeneathSaveData");
					return;
				}
				NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Others, false, null, this.tnObject, PTTRNet.RFC_BeneathSaveTransfer, new object[]
				{
					data
				});
			}
			else if (NetworkManager.IsMultiplayerAndNotHost)
			{
				Debug.Log("TransferBeneathSaveData packet received " + compressedSaveData.Length.ToString());
				NetworkManager.MakeAllHandshakesCurrent();
				byte[] buffer = new byte[0];
				// A failed decompression returns silently and leaves DownloadedBeneathProgression
				// unchanged, so the client's download wait continues until its timeout.
				if (!LZ4.decompressBuffer(compressedSaveData, ref buffer, true, 0))
				{
					return;
				}
				Debug.Log(string.Concat(new object[]
				{
					"TransferBeneathSaveData decompression ",
					buffer.Length,
					" : ",
					NetSceneManager.WaitingForBeneathSaveDownload
				}));
				// Also written straight into Beneath.progression here; the download state assigns
				// it again when it advances.
				NetSceneManager.DownloadedBeneathProgression = SaveManager.ProgressionFromBeneathSave(buffer, true);
				Beneath.progression = NetSceneManager.DownloadedBeneathProgression;
			}
		}

		/// <summary>
		/// One step of the load state machine, branched first by role and then by loadState. Each
		/// branch waits on a condition, such as a scene name, an empty wait list, a host flag or a
		/// frame count, and then moves to the next state. Single player: PreLoad, then Loading,
		/// then Loaded. Host: InitiateLoad, WaitForClients, Loading, StartLevel, then Loaded.
		/// Client: Downloading (optional), PreLoad, Loading, WaitingForHost, StartLevel, then
		/// Loaded.
		/// </summary>
		private void LevelLoadUpdate()
		{
			if (NetworkManager.IsSinglePlayer)
			{
				if (this.loadState == NetSceneManager.LoadState.SinglePlayerPreLoad)
				{
					// "LoadingScene" must be active before the real level load is requested.
					if (NetSceneManager.LoadedSceneName == "LoadingScene")
					{
						this.loadState = NetSceneManager.LoadState.SinglePlayerLoading;
						LoadingScreen.SetState(LoadingScreen.State.Loading, false);
						// The game is paused for the whole load; BeginLevelUpdate restores scale
						// 1.
						TimeScaleManager.SetTimeScale(0f);
						GameManager.LoadLevel(NetSceneManager.LevelWeAreLoading, true, NetSceneManager.LoadInfoArenaID, NetSceneManager.LoadInfoUGCID);
					}
				}
				else if (this.loadState == NetSceneManager.LoadState.SinglePlayerLoading && NetSceneManager.LoadedSceneName == NetSceneManager.LevelWeAreLoading)
				{
					// The loaded frame is recorded and BeginLevelRoutine raises BeginningLevel for
					// the final readiness checks.
					this.loadState = NetSceneManager.LoadState.Loaded;
					NetSceneManager.LevelLoadedOnFrame = Time.frameCount;
					this.BeginLevelRoutine();
				}
			}
			else if (NetworkManager.IsMultiplayerAndHost)
			{
				if (this.loadState == NetSceneManager.LoadState.HostInitiateLoad)
				{
					// The host shows the waiting screen only once "LoadingScene" is up; clients
					// are still loading at this point.
					if (NetSceneManager.LoadedSceneName == "LoadingScene")
					{
						this.loadState = NetSceneManager.LoadState.HostWaitForClients;
						LoadingScreen.SetState(LoadingScreen.State.Waiting, false);
					}
				}
				else if (this.loadState == NetSceneManager.LoadState.HostWaitForClients)
				{
					// Only this wait and the client waits accumulate TimeWaiting, and each earlier
					// subtraction lengthens it.
					NetSceneManager.TimeWaiting += Time.unscaledDeltaTime;
					// An empty list means every client reported complete or was removed; only then
					// does the host announce and start its own load.
					if (this.waitingOnPlayers.Count <= 0)
					{
						this.loadState = NetSceneManager.LoadState.HostLoading;
						LoadingScreen.SetState(LoadingScreen.State.Loading, false);
						NetSceneManager.SendNetMessageHostStartingLoad();
						// The swap comes after HostStartingLoad was sent. The check below expects
						// packet ID 0 to pair with newLevelID 0, and 256 with newLevelID 1.
						NetworkManager.SwapCurrentLevelPacketID();
						if (NetworkManager.CurrentLevelPacketID == 0U && this.newLevelID != 0 || NetworkManager.CurrentLevelPacketID == 256U && this.newLevelID != 1)
						{
							Debug.LogError("NetworkManager.CurrentLevelPacketID != newLevelID ???");
						}
						// The lobby is left once loading is committed, and the session was already
						// set unjoinable in LoadLevel.
						SteamNetworkManager.LeaveLobby();
						TimeScaleManager.SetTimeScale(0f);
						GameManager.LoadLevel(NetSceneManager.LevelWeAreLoading, true, NetSceneManager.LoadInfoArenaID, NetSceneManager.LoadInfoUGCID);
					}
					else if (NetSceneManager.TimeWaiting > NetSceneManager.MaxWaitTime)
					{
						// On timeout the host clears the load target, drops download state,
						// disconnects and returns to the menu, ending in Loaded.
						Debug.LogWarning("Timed out waiting for clients to load level: " + NetSceneManager.LevelWeAreLoading + ". Disconnecting.");
						NetSceneManager.LevelWeAreLoading = null;
						NetSceneManager.TimeWaiting = 0f;
						NetSceneManager.WaitingForLevelDownload = 0UL;
						NetSceneManager.SendNetMessageHostCancelLoad();
						NetworkManager.Instance.Disconnect();
						if (!GameManager.InMenu)
						{
							GameManager.LoadMenu(true, false);
						}
						this.loadState = NetSceneManager.LoadState.Loaded;
					}
				}
				else if (this.loadState == NetSceneManager.LoadState.HostLoading)
				{
					// Once the host's own scene is up, clients learn through HostComplete that
					// they may leave their waiting state.
					if (NetSceneManager.LoadedSceneName == NetSceneManager.LevelWeAreLoading)
					{
						this.loadState = NetSceneManager.LoadState.HostStartLevel;
						NetSceneManager.LevelLoadedOnFrame = Time.frameCount;
						NetSceneManager.SendNetMessageHostComplete();
						FadeScreen.SnapToValue(1f);
						TimeScaleManager.SetTimeScale(0f);
					}
				}
				else if (this.loadState == NetSceneManager.LoadState.HostStartLevel && Time.frameCount - NetSceneManager.LevelLoadedOnFrame > 3 && (!GameManager.IsUGC || !LevelEditorPlay.Instance || LevelEditorPlay.StartedPlaying))
				{
					// This runs more than 3 frames after the load, and for editor levels after
					// LevelEditorPlay starts. The host places its player at its shuffled slot,
					// then tells clients to begin.
					this.loadState = NetSceneManager.LoadState.Loaded;
					if (EntityManager.MainPlayer)
					{
						PlayerStartPositions.SetToPosition(EntityManager.MainPlayer, PlayerStartPositions.StartPositionIndex);
						EntityManager.MainPlayer.SendPositionAsTeleport();
					}
					NetSceneManager.SendNetMessageBeginPlaying();
					this.BeginLevelRoutine();
				}
			}
			else if (NetworkManager.IsMultiplayerAndNotHost)
			{
				// The client stays here until either the workshop level or the Beneath save is
				// available, or ClientMaxWaitTime passes.
				if (this.loadState == NetSceneManager.LoadState.ClientDownloading)
				{
					NetSceneManager.TimeWaiting += Time.unscaledDeltaTime;
					// A pending workshop download; a nonzero value also means the Beneath branch
					// below is not checked.
					if (NetSceneManager.WaitingForLevelDownload > 0UL)
					{
						// DownloadedLevel is filled either by the Steam download or by the host's
						// direct transfer in TransferUGCLevel.
						if (JALVIRIOSteamUGC.DownloadedLevel != null)
						{
							Debug.Log("Level download complete. Loading level: " + JALVIRIOSteamUGC.DownloadedLevel.title);
							LevelEditor.TestingLevel = false;
							LevelEditor.LoadingLevelName = JALVIRIOSteamUGC.DownloadedLevel.title;
							LevelEditor.LevelFileToPlay = JALVIRIOSteamUGC.DownloadedLevel.levelFile;
							LevelEditor.LoadingLevelCreator = "";
							NetSceneManager.LoadInfoUGCID = (ulong)JALVIRIOSteamUGC.DownloadedLevel.publishedFileId;
							NetSceneManager.WaitingForLevelDownload = 0UL;
							LoadingScreen.SetLevelName();
							// Setting -30 rather than subtracting gives a fresh 85-second budget
							// for the later wait on the host.
							NetSceneManager.TimeWaiting = -30f;
							this.loadState = NetSceneManager.LoadState.ClientPreLoad;
							LoadingScreen.SetState(LoadingScreen.State.Loading, false);
						}
						else if (JALVIRIOSteamUGC.DownloadedLevelStaging != null)
						{
							// A staged level is treated as fully downloaded for the progress bar
							// while the client waits for it to become DownloadedLevel.
							LoadingScreen.DownloadProgress = 1f;
						}
						else
						{
							// A new Steam download starts only when none is running, with at most
							// 3 attempts in total.
							if (NetSceneManager.NumDownloadReattempts < 3 && !JALVIRIOSteamUGC.IsItemDownloading(NetSceneManager.WaitingForLevelDownload))
							{
								JALVIRIOSteamUGC.DownloadLevel(new PublishedFileId_t(NetSceneManager.WaitingForLevelDownload), true, false);
								NetSceneManager.NumDownloadReattempts++;
								// On the third attempt the client also asks the host for the file;
								// the 1-byte payload is a placeholder the host ignores.
								if (NetSceneManager.NumDownloadReattempts == 3)
								{
									Debug.Log("Failed to download level from Steam. Requesting level file directly from host");
									NetworkManager.Instance.TNObjectSendMessage(true, NetworkManager.SendTarget.Host, false, null, this.tnObject, PTTRNet.RFC_UGCLevelTransfer, new object[]
									{
										new byte[1]
									});
								}
							}
							LoadingScreen.DownloadProgress = JALVIRIOSteamUGC.GetDownloadProgress(NetSceneManager.WaitingForLevelDownload);
						}
					}
					else if (NetSceneManager.WaitingForBeneathSaveDownload)
					{
						// Set by TransferBeneathSaveData once the host's save is decoded.
						if (NetSceneManager.DownloadedBeneathProgression != null)
						{
							Debug.Log("Beneath save data download complete. Loading ");
							NetSceneManager.WaitingForBeneathSaveDownload = false;
							NetSceneManager.WaitingForLevelDownload = 0UL;
							// Same fresh 85-second budget as the workshop path.
							NetSceneManager.TimeWaiting = -30f;
							this.loadState = NetSceneManager.LoadState.ClientPreLoad;
							Beneath.progression = NetSceneManager.DownloadedBeneathProgression;
							LoadingScreen.SetState(LoadingScreen.State.Loading, false);
						}
					}
					else
					{
						Debug.LogError("In level download state in loading, but no level is downloading. Disconnecting and returning to menu");
						DebugManager.PopupError("Disconnected", "Failed to download level correctly");
					}
					// The loadState check skips the timeout on the frame a download finished and
					// the state moved to ClientPreLoad.
					if (this.loadState == NetSceneManager.LoadState.ClientDownloading && NetSceneManager.TimeWaiting > NetSceneManager.ClientMaxWaitTime)
					{
						Debug.LogWarning("Timed out waiting for level to download: " + NetSceneManager.LevelWeAreLoading + ". Disconnecting.");
						NetSceneManager.LevelWeAreLoading = null;
						NetSceneManager.TimeWaiting = 0f;
						NetSceneManager.WaitingForLevelDownload = 0UL;
						NetSceneManager.WaitingForBeneathSaveDownload = false;
						NetworkManager.Instance.Disconnect();
						if (!GameManager.InMenu)
						{
							GameManager.LoadMenu(true, false);
						}
						this.loadState = NetSceneManager.LoadState.Loaded;
					}
				}
				else if (this.loadState == NetSceneManager.LoadState.ClientPreLoad)
				{
					// The client waits for "LoadingScene", just as single player and the host do,
					// before loading the level.
					if (NetSceneManager.LoadedSceneName == "LoadingScene")
					{
						this.loadState = NetSceneManager.LoadState.ClientLoading;
						LoadingScreen.SetState(LoadingScreen.State.Loading, false);
						NetSceneManager.ClientWaitingFramesToInformHost = false;
						TimeScaleManager.SetTimeScale(0f);
						GameManager.LoadLevel(NetSceneManager.LevelWeAreLoading, true, NetSceneManager.LoadInfoArenaID, NetSceneManager.LoadInfoUGCID);
					}
				}
				else if (this.loadState == NetSceneManager.LoadState.ClientLoading)
				{
					// The first frame the target scene is seen only starts the count.
					// HostLoadComplete is cleared here before ClientComplete goes out, and the
					// host sends HostComplete only after every client has reported.
					if (!NetSceneManager.ClientWaitingFramesToInformHost && NetSceneManager.LoadedSceneName == NetSceneManager.LevelWeAreLoading)
					{
						NetSceneManager.ClientWaitingFramesToInformHost = true;
						NetSceneManager.LevelLoadedOnFrame = Time.frameCount;
						NetSceneManager.HostLoadComplete = false;
					}
					else if (NetSceneManager.ClientWaitingFramesToInformHost && Time.frameCount - NetSceneManager.LevelLoadedOnFrame > 1 && (!GameManager.IsUGC || LevelEditorPlay.Instance == null || LevelEditorPlay.ClientLevelLoaded))
					{
						// This runs more than one frame after the scene appeared, and for editor
						// levels after LevelEditorPlay reports the client level loaded. The client
						// then reports to the host and leaves the lobby.
						this.loadState = NetSceneManager.LoadState.ClientWaitingForHost;
						LoadingScreen.SetState(LoadingScreen.State.Waiting, false);
						NetSceneManager.SendNetMessageClientComplete();
						NetworkManager.MakeAllHandshakesCurrent();
						SteamNetworkManager.LeaveLobby();
						FadeScreen.SnapToValue(1f);
					}
				}
				else if (this.loadState == NetSceneManager.LoadState.ClientWaitingForHost)
				{
					// Host completion re-enables level-specific RFCs and places the player at the
					// start slot the host assigned in byte 2 of LevelToLoad.
					NetSceneManager.TimeWaiting += Time.unscaledDeltaTime;
					if (NetSceneManager.HostLoadComplete)
					{
						this.loadState = NetSceneManager.LoadState.ClientStartLevel;
						NetworkManager.DelayLevelSpecificRFCs = false;
						if (EntityManager.MainPlayer)
						{
							PlayerStartPositions.SetToPosition(EntityManager.MainPlayer, PlayerStartPositions.StartPositionIndex);
							EntityManager.MainPlayer.SendPositionAsTeleport();
						}
					}
					else if (NetSceneManager.TimeWaiting > NetSceneManager.ClientMaxWaitTime)
					{
						// Same teardown as the download timeout, triggered when the host never
						// reports completion.
						Debug.LogWarning("Timed out waiting for host to load: " + NetSceneManager.LevelWeAreLoading + ". Disconnecting.");
						NetSceneManager.LevelWeAreLoading = null;
						NetSceneManager.TimeWaiting = 0f;
						NetSceneManager.WaitingForLevelDownload = 0UL;
						NetSceneManager.WaitingForBeneathSaveDownload = false;
						NetworkManager.Instance.Disconnect();
						if (!GameManager.InMenu)
						{
							GameManager.LoadMenu(true, false);
						}
						this.loadState = NetSceneManager.LoadState.Loaded;
					}
				}
				else if (this.loadState == NetSceneManager.LoadState.ClientStartLevel && NetSceneManager.HostSentStartLevel)
				{
					// The client starts play only after the host's BeginPlaying, so both begin
					// from the same signal.
					this.loadState = NetSceneManager.LoadState.Loaded;
					this.BeginLevelRoutine();
				}
			}
		}

		/// <summary>
		/// Builds and sends LevelToLoad to each client. Layout: [0] type 0, [1] newLevelID, [2]
		/// start slot per recipient, [3] scenario ID or 255, [4] night flag or arena marker or 255,
		/// then extra data, and the packet type in the last byte. Lengths are 6 for a scenario or
		/// arena, 13 for Beneath, and 15 for workshop levels.
		/// </summary>
		public static void SendNetMessageLevelToLoad()
		{
			bool isBeneath = NetSceneManager.LoadInfoArenaID == 254 || NetSceneManager.LoadInfoArenaID == 253;
			// Example: a workshop level uses 15 bytes, with the 8 ID bytes at offsets 5–12, byte
			// 13 unused (0), and the packet type at 14.
			int loadMessageLength = isBeneath ? 13 : ((NetSceneManager.LoadInfoScenarioID >= 0) ? 6 : ((NetSceneManager.LoadInfoArenaID >= 0) ? 6 : 15));
			byte[] loadMessage = new byte[loadMessageLength];
			loadMessage[0] = 0;
			loadMessage[1] = NetSceneManager.Instance.newLevelID;
			// Scenario ID must fit a byte and differ from 255, since 255 in byte 3 means "not a
			// scenario".
			if (NetSceneManager.LoadInfoScenarioID >= 0)
			{
				loadMessage[3] = (byte)NetSceneManager.LoadInfoScenarioID;
				loadMessage[4] = (PaintTheTownRed.PirateCoveNight ? (byte)1 : (byte)0);
			}
			else if (NetSceneManager.LoadInfoArenaID >= 0)
			{
				loadMessage[3] = byte.MaxValue;
				loadMessage[4] = (byte)NetSceneManager.LoadInfoArenaID;
				if (isBeneath)
				{
					Beneath.GetBeneathLevelLoadData(loadMessage, 5);
				}
			}
			else
			{
				loadMessage[3] = byte.MaxValue;
				loadMessage[4] = byte.MaxValue;
				// Written in BitConverter's byte order; the client reads it back with
				// BitConverter.ToUInt64 at offset 5.
				Array.Copy(BitConverter.GetBytes(NetSceneManager.LoadInfoUGCID), 0, loadMessage, 5, 8);
			}
			loadMessage[loadMessageLength - 1] = NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeLevelLoad);
			// One buffer is reused; only byte 2 changes per recipient, set to the shuffled slot at
			// that player's index in connectedPlayers.
			for (int i = 0; i < NetworkManager.Instance.numPlayers; i++)
			{
				NetworkManager.NetPlayer netPlayer = NetworkManager.Instance.connectedPlayers[i];
				if (netPlayer != null && !netPlayer.self)
				{
					loadMessage[2] = (byte)NetSceneManager.RandomStartPositions[i];
					NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Specific, netPlayer.implementationObject, loadMessage, PTTRNet.MessageTypeLevelLoad);
				}
			}
			Debug.Log("Sent Level Load message to clients. " + NetSceneManager.LevelWeAreLoading);
			// Beneath clients cannot finish loading without the save, so it follows the load
			// message right away.
			if (isBeneath)
			{
				Debug.Log("Level is a Beneath level so send the save data to the clients");
				NetSceneManager.Instance.TransferBeneathSaveData(null);
			}
		}

		/// <summary>
		/// The ClientComplete, HostStartingLoad, HostComplete and BeginPlaying messages are 2 bytes
		/// each: the type number, then the packet type tagged with the current level packet ID.
		/// </summary>
		public static void SendNetMessageClientComplete()
		{
			byte[] data = new byte[]
			{
				1,
				NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeLevelLoad)
			};
			NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Host, null, data, PTTRNet.MessageTypeLevelLoad);
			Debug.Log("Sent Client Load Complete message to Host. " + NetSceneManager.LoadedSceneName);
		}

		/// <summary>
		/// Sent just before the host swaps its level packet ID, so this message carries the old ID.
		/// </summary>
		public static void SendNetMessageHostStartingLoad()
		{
			byte[] data = new byte[]
			{
				2,
				NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeLevelLoad)
			};
			NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, data, PTTRNet.MessageTypeLevelLoad);
			Debug.Log("Sent Host Starting Load message to Clients. " + NetSceneManager.LevelWeAreLoading);
		}

		public static void SendNetMessageHostComplete()
		{
			byte[] data = new byte[]
			{
				3,
				NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeLevelLoad)
			};
			NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, data, PTTRNet.MessageTypeLevelLoad);
			Debug.Log("Sent Host Load Complete message to clients. " + NetSceneManager.LevelWeAreLoading);
		}

		public static void SendNetMessageBeginPlaying()
		{
			byte[] data = new byte[]
			{
				4,
				NetworkManager.InsertLevelPacketIDIntoUpperBit(PTTRNet.MessageTypeLevelLoad)
			};
			NetworkManager.Instance.SendBasicMessage(true, NetworkManager.SendTarget.Others, null, data, PTTRNet.MessageTypeLevelLoad);
			Debug.Log("Sent Begin Play message to Clients. " + NetSceneManager.LevelWeAreLoading);
		}

		/// <summary>
		/// Acts locally only: clears the target, disconnects, loads the menu and resets loadState.
		/// No message goes out.
		/// </summary>
		public static void SendNetMessageHostCancelLoad()
		{
			Debug.Log("Host sent level load cancel. Disconnecting.");
			NetSceneManager.LevelWeAreLoading = null;
			NetworkManager.Instance.Disconnect();
			GameManager.LoadMenu(true, false);
			NetSceneManager.Instance.loadState = NetSceneManager.LoadState.Loaded;
		}

		/// <summary>
		/// Dispatches on byte 0 of a level-load message and logs a message when it arrives at the
		/// wrong role. Type 0 on a client parses the level description, then either starts the load
		/// directly or enters ClientDownloading for a workshop level or Beneath save. A nonzero
		/// errorCode disconnects and returns to Loaded.
		/// </summary>
		public static void LevelLoadNetMessage(byte[] message, int messageLength)
		{
			int errorCode = 0;
			byte loadType = message[0];
			if (loadType != 0)
			{
				if (loadType == 1)
				{
					if (NetworkManager.IsMultiplayerAndHost)
					{
						NetworkManager.MakeAllHandshakesCurrent();
						Debug.Log("Received Client load complete message");
						ulong playerID = NetworkManager.Instance.CurrentPacketSender.playerID;
						NetSceneManager.Instance.ClientLoadedLevel(playerID);
					}
					else
					{
						Debug.Log("Only host should receieve NetLevelLoadType_ClientComplete message");
					}
				}
				else if (loadType == 2)
				{
					if (NetworkManager.IsMultiplayerAndNotHost)
					{
						// The host has started its own load, so the client gets 20 extra seconds
						// of waiting.
						NetSceneManager.TimeWaiting -= 20f;
						NetworkManager.MakeAllHandshakesCurrent();
					}
					else
					{
						Debug.Log("Only clients should receieve NetLevelLoadType_HostStartingLoad message");
					}
				}
				else if (loadType == 3)
				{
					if (NetworkManager.IsMultiplayerAndNotHost)
					{
						NetSceneManager.HostLoadComplete = true;
						NetworkManager.MakeAllHandshakesCurrent();
						Debug.Log("Received Host Complete load message");
					}
					else
					{
						Debug.Log("Only clients should receieve NetLevelLoadType_HostComplete message");
					}
				}
				else if (loadType == 4)
				{
					if (NetworkManager.IsMultiplayerAndNotHost)
					{
						NetSceneManager.HostSentStartLevel = true;
						NetworkManager.MakeAllHandshakesCurrent();
						Debug.Log("Received Begin Play message from host");
					}
					else
					{
						Debug.Log("Only clients should receieve NetLevelLoadType_BeginPlaying message");
					}
				}
			}
			else if (NetworkManager.IsMultiplayerAndNotHost)
			{
				// The state and the LoadInfo fields are reset before parsing, so a failed parse
				// leaves no stale IDs.
				NetSceneManager.Instance.loadState = NetSceneManager.LoadState.ClientPreLoad;
				NetSceneManager.LoadInfoScenarioID = -1;
				NetSceneManager.LoadInfoArenaID = -1;
				NetSceneManager.LoadInfoUGCID = 0UL;
				bool isBeneath = false;
				if (messageLength <= 4)
				{
					errorCode = 1;
				}
				else
				{
					// Byte 1 maps 0 to packet ID 0 and any other value to 256, pairing with the
					// host's newLevelID.
					NetworkManager.CurrentLevelPacketID = ((message[1] == 0) ? 0U : 256U);
					PlayerStartPositions.StartPositionIndex = message[2];
					int scenarioId = message[3];
					// Example: [0,1,2,3,0,t] sets packet ID 256, start slot 2 and scenario 3 in
					// day mode, and loads GetLevelName(3).
					if (scenarioId == 255)
					{
						if (messageLength <= 4)
						{
							errorCode = 2;
						}
						else
						{
							int arenaId = message[4];
							// Byte 4 equal to 255 after byte 3 equal to 255 marks a workshop
							// level, which needs at least 14 bytes to read the 8-byte ID at offset
							// 5.
							if (arenaId == 255)
							{
								if (messageLength <= 13)
								{
									errorCode = 3;
								}
								else
								{
									NetSceneManager.HostLoadComplete = false;
									NetSceneManager.HostSentStartLevel = false;
									NetSceneManager.LoadInfoUGCID = BitConverter.ToUInt64(message, 5);
									NetSceneManager.LevelWeAreLoading = "LevelEditorPlay";
								}
							}
							else
							{
								NetSceneManager.HostLoadComplete = false;
								NetSceneManager.HostSentStartLevel = false;
								// Markers 254, 253 and 252 select fixed scenes, and any other
								// value is an arena challenge index.
								if (arenaId == 254)
								{
									NetSceneManager.LevelWeAreLoading = "BeneathHub";
									isBeneath = true;
								}
								else if (arenaId == 253)
								{
									NetSceneManager.LevelWeAreLoading = "BeneathLevel";
									isBeneath = true;
								}
								else if (arenaId == 252)
								{
									NetSceneManager.LevelWeAreLoading = "CoveCreditsScene";
								}
								else
								{
									NetSceneManager.LoadInfoArenaID = arenaId;
									NetSceneManager.LevelWeAreLoading = "Arena";
								}
							}
						}
					}
					else
					{
						NetSceneManager.HostLoadComplete = false;
						NetSceneManager.HostSentStartLevel = false;
						NetSceneManager.LoadInfoScenarioID = scenarioId;
						// Only the value 1 turns the night flag on.
						PaintTheTownRed.PirateCoveNight = (message[4] == 1);
						NetSceneManager.LevelWeAreLoading = PaintTheTownRed.GetLevelName(scenarioId);
					}
				}
				if (errorCode == 0)
				{
					// A nonzero UGC ID means a workshop level; a missing or unsubscribed entry is
					// downloaded first.
					if (NetSceneManager.LoadInfoUGCID > 0UL)
					{
						JALVIRIOSteamUGC.UGCInstalled ugcinstalled = JALVIRIOSteamUGC.GetUGCInstalled(new PublishedFileId_t(NetSceneManager.LoadInfoUGCID));
						if (ugcinstalled == null || !ugcinstalled.isSubscribed)
						{
							NetSceneManager.WaitingForLevelDownload = NetSceneManager.LoadInfoUGCID;
							NetSceneManager.NumDownloadReattempts = 0;
							// The client's own load is requested at the same time as the download,
							// and the level becomes playable once LevelLoadUpdate sees
							// DownloadedLevel.
							JALVIRIOSteamUGC.DownloadLevel(new PublishedFileId_t((ulong)NetSceneManager.LoadInfoUGCID), true, true);
							GameManager.LoadLevel(NetSceneManager.LevelWeAreLoading, false, NetSceneManager.LoadInfoArenaID, NetSceneManager.LoadInfoUGCID);
							NetSceneManager.Instance.loadState = NetSceneManager.LoadState.ClientDownloading;
							LoadingScreen.SetState(LoadingScreen.State.Downloading, false);
							// 30 extra seconds for the download on top of ClientMaxWaitTime.
							NetSceneManager.TimeWaiting -= 30f;
						}
						else
						{
							LevelEditor.LoadingLevelName = ugcinstalled.title;
							// A level installed but unusable (wrong version or missing file)
							// becomes error 4 and disconnects.
							if (!NetSceneManager.ClientSetupUGCLevelForPlay(ugcinstalled))
							{
								errorCode = 4;
							}
							else
							{
								GameManager.LoadLevel(NetSceneManager.LevelWeAreLoading, false, NetSceneManager.LoadInfoArenaID, NetSceneManager.LoadInfoUGCID);
							}
						}
					}
					else if (isBeneath)
					{
						// When the host data cannot be applied, the client saves its own current
						// level state instead.
						if (!Beneath.SetBeneathLevelDataFromHost(message, 5))
						{
							Beneath.SaveClientCurrentLevelState();
						}
						// Beneath loads wait in ClientDownloading until the host's save arrives
						// through TransferBeneathSaveData.
						NetSceneManager.Instance.loadState = NetSceneManager.LoadState.ClientDownloading;
						NetSceneManager.WaitingForBeneathSaveDownload = true;
						Debug.Log("Detected Beneath level load from host. Waiting for save data " + (NetSceneManager.DownloadedBeneathProgression != null).ToString());
						GameManager.LoadLevel(NetSceneManager.LevelWeAreLoading, false, NetSceneManager.LoadInfoArenaID, NetSceneManager.LoadInfoUGCID);
					}
					else
					{
						GameManager.LoadLevel(NetSceneManager.LevelWeAreLoading, false, NetSceneManager.LoadInfoArenaID, NetSceneManager.LoadInfoUGCID);
					}
				}
			}
			else
			{
				Debug.Log("Only clients should receieve NetLevelLoadType_LevelToLoad message");
			}
			// Every failing path in the type-0 branch ends here; the other types never set
			// errorCode.
			if (errorCode > 0)
			{
				Debug.Log("Error in LevelLoadNetMessage: " + errorCode.ToString());
				NetworkManager.Instance.Disconnect();
				NetSceneManager.Instance.loadState = NetSceneManager.LoadState.Loaded;
			}
		}

		/// <summary>
		/// Raises the flag that makes Update poll BeginLevelUpdate each frame.
		/// </summary>
		private void BeginLevelRoutine()
		{
			Debug.Log("Begin Level " + GameManager.CurrentLevel);
			NetSceneManager.BeginningLevel = true;
		}

		/// <summary>
		/// Returns early each frame until the level is ready: no new level loading, scenario and
		/// Beneath hub resources finished, and an editor level started. It then fades in, sends the
		/// player sync in multiplayer, restores time scale 1, hides the loading screen and enables
		/// player control.
		/// </summary>
		private void BeginLevelUpdate()
		{
			if (GameManager.LoadingNewLevel)
			{
				return;
			}
			// Scenarios and the Beneath hub wait on enemy appearance and material loads that other
			// levels skip.
			if ((GameManager.IsScenario || GameManager.IsBeneathHub) && (PTTRResourceManager.NumLoadingEnemyAppearances > 0 || PTTRResourceManager.NumLoadingMaterialResources > 0))
			{
				return;
			}
			if (GameManager.IsUGC && !LevelEditorPlay.StartedPlaying)
			{
				return;
			}
			Debug.Log("Level ready to begin");
			// Beneath levels skip the fade-in and instead release the level generator's client
			// wait.
			if (!GameManager.IsBeneath)
			{
				FadeScreen.SnapToValue(1f);
				FadeScreen.CrossFadeTarget = 0f;
			}
			else
			{
				ModuleLevelGenerator.ClientLoadWaiting = false;
			}
			if (NetworkManager.IsMultiplayer && CharacterManager.player)
			{
				NetPlayerManager.Instance.SendPlayerBeneathSync((ushort)CharacterManager.player.playerClass, (byte)CharacterManager.player.gender, (byte)CharacterManager.player.skinColour, CharacterManager.player.randomAppearanceIndex, CharacterManager.player.health);
			}
			TimeScaleManager.SetTimeScale(1f);
			LoadingScreen.Hide();
			PTTRPlayer.UseGravity = true;
			// Control stays off in arenas and in Beneath while the level is still generating.
			PTTRPlayer.CanControl = !GameManager.IsArena && (!GameManager.IsBeneath || !ModuleLevelGenerator.GeneratingLevel);
			NetSceneManager.BeginningLevel = false;
		}

		/// <summary>
		/// Fills RandomStartPositions with 0..MaxPlayers-1 and then swaps each index with a random
		/// one. Swaps only reorder, so the array stays a permutation and no two players share a
		/// slot. For example, with 4 players it can become [2,0,3,1].
		/// </summary>
		private static void ShuffleStartPositionOrder()
		{
			for (int i = 0; i < NetworkManager.MaxPlayers; i++)
			{
				NetSceneManager.RandomStartPositions[i] = i;
			}
			for (int j = 0; j < NetworkManager.MaxPlayers; j++)
			{
				int swapIndex = UnityEngine.Random.Range(0, NetworkManager.MaxPlayers);
				int swappedPosition = NetSceneManager.RandomStartPositions[swapIndex];
				NetSceneManager.RandomStartPositions[swapIndex] = NetSceneManager.RandomStartPositions[j];
				NetSceneManager.RandomStartPositions[j] = swappedPosition;
			}
		}

		/// <summary>
		/// Loaded must remain the first value (0); IsLoading relies on every other state comparing
		/// greater than it.
		/// </summary>
		private enum LoadState
		{
			Loaded,
			SinglePlayerPreLoad,
			SinglePlayerLoading,
			HostInitiateLoad,
			HostWaitForClients,
			HostLoading,
			HostStartLevel,
			ClientDownloading,
			ClientPreLoad,
			ClientLoading,
			ClientWaitingForHost,
			ClientStartLevel
		}
	}
