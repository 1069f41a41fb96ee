/*
 * Drives the multiplayer panel of the main menu. Each frame, Update moves the shared panels into
 * whichever arena or scenario container is active. It then branches on whether a networked session
 * exists. In a session it shows the info area: the host gets an auto-start countdown for a full
 * lobby, and clients follow the host's level. Outside a session it shows the server browser and
 * refreshes it every 15 seconds. Button handlers switch among three areas (list, setup, info),
 * only one of which is shown at a time, and call into the networking layer. Server results arrive
 * asynchronously through GotServerList, which rebuilds the list rows from a template.
 */
using Steamworks;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MultiplayerMenu : MonoBehaviour {

	/// <summary>
	/// JoinServer casts this to CSteamID, so it must hold a boxed CSteamID or null.
	/// </summary>
	public static System.Object JoinServerID;

	/// <summary>
	/// Vertical step between cloned rows, negative so each row sits below the previous one; both
	/// the server list and the player list use it.
	/// </summary>
	const float serverListOffsetY = -40;
	const float ConnectedPlayerListOffsetY = -40;
	/// <summary>
	/// Seconds of real time between automatic server-list refreshes while not in a session.
	/// </summary>
	const float RefreshServerFrequency = 15;

	/// <summary>
	/// Static, so the coop flag outlives this component; DropdownServerTypeChanged reads it to
	/// decide whether a level change should also switch menu areas.
	/// </summary>
	static bool InCoopMode = false;

	public GameObject[] activateWhenCoop;

	public GameObject serverListArea;
	public GameObject serverSetupArea;
	public GameObject serverInfoArea;
	public GameObject serverEntryTemplate;
	/// <summary>
	/// Clones made by PopulateServerList; null after ClearServerList.
	/// </summary>
	GameObject[] serverEntryObjects;
	public Transform serverListScrollContent;
	public GameObject playerListEntryTemplate;
	GameObject[] playerListEntryObjects;
	/// <summary>
	/// Player count the current player list was built for; Update rebuilds the list when the live
	/// count differs.
	/// </summary>
	int numPlayersInServer = 0;

	public ServerInfo[] serverList = new ServerInfo[0];

	public CanvasGroup quickJoinButtonGroup;

	public Text serverNameLabelText;
	public Text serverInfoServerName;
	public Text serverInfoPlayers;
	public Text serverInfoLevelName;
	public Dropdown serverInfoDropdownLevel;
	public Text findGameButtonText;
	public Text refreshButtonText;

	public Dropdown dropdownLevel;
	public Dropdown dropdownServerType;

	public GameObject findGameFail;

	public GameObject bottomServerInfo;
	
	[Beebyte.Obfuscator.SkipRename]
	public void ButtonMaxPlayersDecrease() {
		// Kept within 2..4; Update hides each arrow button when its end of the range is reached.
		MaxPlayers--;
		if (MaxPlayers < 2) {
			MaxPlayers = 2;
		}
		maxPlayersText.text = MaxPlayers.ToString();
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ButtonMaxPlayersIncrease() {
		MaxPlayers++;
		if (MaxPlayers > 4) {
			MaxPlayers = 4;
		}
		maxPlayersText.text = MaxPlayers.ToString();
	}

	public GameObject buttonMaxPlayersLess;
	public GameObject buttonMaxPlayersMore;
	public Text maxPlayersText;

	/// <summary>
	/// Static, so the chosen cap carries over to later menu instances; Awake clamps it again.
	/// </summary>
	private static int MaxPlayers = 2;

	private bool allPlayersConnected = false;
	
	private void Awake() {
		// An empty level label is the signal Update uses to fill the session info once after
		// entering multiplayer, so it must start blank.
		serverInfoServerName.text = "";
		serverInfoPlayers.text = "";
		serverInfoLevelName.text = "";

		timeWithFullPlayerCount = 0;

		if (MaxPlayers < 2) {
			MaxPlayers = 2;
		}
		else if (MaxPlayers > 4) {
			MaxPlayers = 4;
		}
		maxPlayersText.text = MaxPlayers.ToString();

		baseMenu = GameObject.FindObjectOfType<BaseMenu>();
	}

	private void Update() {

		// Moves the shared panels only on the frame a different container becomes active; the two
		// flags stop the reparent from repeating every frame. World position is kept, then the
		// anchored position is zeroed to snap the panel to the new parent's anchor.
		if (inArenaArea == false && mainAreaParentArena.gameObject.activeInHierarchy) {
			inScenarioArea = false;
			inArenaArea = true;
			mainAreaTransform.SetParent(mainAreaParentArena, true);
			((RectTransform)mainAreaTransform).anchoredPosition = Vector2.zero;
			bottomAreaTransform.SetParent(bottomAreaParentArena, true);
		}
		else if (inScenarioArea == false && mainAreaParentScenario.gameObject.activeInHierarchy) {
			inScenarioArea = true;
			inArenaArea = false;
			mainAreaTransform.SetParent(mainAreaParentScenario, true);
			((RectTransform)mainAreaTransform).anchoredPosition = Vector2.zero;
			bottomAreaTransform.SetParent(bottomAreaParentScenario, true);
		}

		if (NetworkManager.IsMultiplayer) {
			if (!bottomServerInfo.activeSelf) {
				bottomServerInfo.SetActive(true);
			}
			// Runs once per session because the label is only empty after Awake or after leaving
			// multiplayer. For the host, it selects the dropdown option whose text equals the
			// level's display name; if none matches, the dropdown keeps its current value.
			if (string.IsNullOrEmpty(serverInfoLevelName.text)) {
				serverInfoServerName.text = NetworkManager.GetServerData("serverName") ?? "";
				serverInfoPlayers.text = NetworkManager.CurrentServerMaxPlayers.ToString();
				string levelName = NetworkManager.CurrentServerLevelName;
				serverInfoLevelName.text = levelName == null ? "" : PaintTheTownRed.LevelNameForDisplay(levelName, false, NetworkManager.CurrentServerLevelInfo, NetworkManager.CurrentServerUGCLevelInfo);
				// The host edits the level through the dropdown, while clients only see the
				// read-only label.
				serverInfoLevelName.enabled = !NetworkManager.IsHost;
				if (NetworkManager.IsHost) {
					string dropdownValue = PaintTheTownRed.LevelNameForDisplay(levelName, false, NetworkManager.CurrentServerLevelInfo, NetworkManager.CurrentServerUGCLevelInfo);
					serverInfoDropdownLevel.gameObject.SetActive(true);

					for (int i = 0; i < serverInfoDropdownLevel.options.Count; i++) {
						if (serverInfoDropdownLevel.options[i].text == dropdownValue) {
							serverInfoDropdownLevel.value = i;
							break;
						}
					}
				}
				else {
					serverInfoDropdownLevel.gameObject.SetActive(false);
					// Clients jump to the arena or scenario menu area that matches the host's
					// level.
					if (PaintTheTownRed.IsArena(NetworkManager.CurrentServerLevelName) && !baseMenu.IsCurrentMenuArea("ArenaFirst")) {
						baseMenu.SwitchToArena();
					}
					else if (!PaintTheTownRed.IsArena(NetworkManager.CurrentServerLevelName) && !baseMenu.IsCurrentMenuArea("ScenarioLevelSelect")) {
						baseMenu.SwitchToScenarios();
					}
				}
				// Seeds the last-seen name so the client check below does not fire again on the
				// next frame.
				previousFrameServerLevelName = NetworkManager.CurrentServerLevelName;
			}
			if (NetworkManager.IsMultiplayerAndNotHost) {
				// Clients detect a host level change by comparing with last frame's name, then
				// refresh the label and switch menu area.
				if (NetworkManager.CurrentServerLevelName != previousFrameServerLevelName) {
					previousFrameServerLevelName = NetworkManager.CurrentServerLevelName;
					string levelName = previousFrameServerLevelName;
					serverInfoLevelName.text = levelName == null ? "" : PaintTheTownRed.LevelNameForDisplay(levelName, false, NetworkManager.CurrentServerLevelInfo, NetworkManager.CurrentServerUGCLevelInfo);
					if (PaintTheTownRed.IsArena(NetworkManager.CurrentServerLevelName) && !baseMenu.IsCurrentMenuArea("ArenaFirst")) {
						baseMenu.SwitchToArena();
					}
					else if (!PaintTheTownRed.IsArena(NetworkManager.CurrentServerLevelName) && !baseMenu.IsCurrentMenuArea("ScenarioLevelSelect")) {
						baseMenu.SwitchToScenarios();
					}
				}
			}
			else if (NetworkManager.IsHost) {
				// Counts only while everyone is connected and the lobby is at its maximum; any
				// frame that fails this resets the count, so the countdown starts over.
				if (NetworkManager.AllPlayersConnected && NetworkManager.Instance.numPlayers == ServerListManager.thisServer.maxPlayers) {
					if (!autoStartImage.gameObject.activeSelf) {
						autoStartImage.gameObject.SetActive(true);
					}
					// Remaining time before and after this frame. A warning fires on the frame the
					// remaining time crosses a mark: for example, 10.01 before and 9.99 after
					// sends the 10-second notice once per countdown.
					float prevCounted = AutoStartFullMatchAfterTime - timeWithFullPlayerCount;
					timeWithFullPlayerCount += Time.deltaTime;
					float currentCounted = AutoStartFullMatchAfterTime - timeWithFullPlayerCount;
					autoStartImage.fillAmount = Mathf.Clamp01(timeWithFullPlayerCount / AutoStartFullMatchAfterTime);
					// At 15 seconds the counter resets, then Play is called on the arena or
					// scenario menu, chosen by which container currently holds the panel.
					if (timeWithFullPlayerCount >= AutoStartFullMatchAfterTime) {
						timeWithFullPlayerCount = 0;
						if (inArenaArea) {
							GameObject.FindObjectOfType<ArenaMenu>().Play();
						}
						else {
							GameObject.FindObjectOfType<ScenarioMenu>().Play();
						}
					}
					else {
						if (prevCounted > 10 && currentCounted <= 10) {
							NetChat.AddChatNotification("Auto-start in 10 seconds", Color.yellow);
							NetworkManager.SendChatNotification("Auto-start in 10 seconds", Color.yellow);
						}
						if (prevCounted > 5 && currentCounted <= 5) {
							NetChat.AddChatNotification("Auto-start in 5 seconds", Color.yellow);
							NetworkManager.SendChatNotification("Auto-start in 5 seconds", Color.yellow);
						}
					}
				}
				else {
					timeWithFullPlayerCount = 0;
				}
			}
			// While in a session, the info area is forced visible and the other two are hidden.
			if (!serverInfoArea.activeSelf) {
				serverListArea.SetActive(false);
				serverSetupArea.SetActive(false);
				serverInfoArea.SetActive(true);
			}
		}
		else if (!NetworkManager.IsMultiplayer) {
			if (bottomServerInfo.activeSelf) {
				bottomServerInfo.SetActive(false);
			}
			if (autoStartImage.gameObject.activeSelf) {
				autoStartImage.gameObject.SetActive(false);
			}

			// Leaving a session always cancels any pending auto-start.
			timeWithFullPlayerCount = 0;

			// wasInMultiplayer is last frame's state, so the labels are cleared on the first frame
			// after leaving, which also re-arms the one-time fill above.
			if (wasInMultiplayer) {
				serverInfoServerName.text = "";
				serverInfoLevelName.text = "";
				serverInfoPlayers.text = "";
			}
			
			if (ServerListManager.IsDownloadingList) {
				refreshButtonText.text = "REFRESHING...";
			}
			else {
				refreshButtonText.text = "REFRESH";
				// lastServerRefreshTime starts at -100, so the first frame outside a session
				// refreshes at once, then every 15 seconds. The timestamp advances even if
				// ButtonRefresh starts no request.
				if (lastServerRefreshTime < Time.realtimeSinceStartup - RefreshServerFrequency) {
					ButtonRefresh();
					lastServerRefreshTime = Time.realtimeSinceStartup;
				}
			}

			// The arrow buttons are shown or hidden to match the 2..4 range only while the setup
			// area is open.
			if (serverSetupArea.activeSelf) {
				if (MaxPlayers == 2 && buttonMaxPlayersLess.activeSelf) {
					buttonMaxPlayersLess.SetActive(false);
				}
				else if (MaxPlayers > 2 && !buttonMaxPlayersLess.activeSelf) {
					buttonMaxPlayersLess.SetActive(true);
				}

				if (MaxPlayers == 4 && buttonMaxPlayersMore.activeSelf) {
					buttonMaxPlayersMore.SetActive(false);
				}
				else if (MaxPlayers < 4 && !buttonMaxPlayersMore.activeSelf) {
					buttonMaxPlayersMore.SetActive(true);
				}
			}
		}
		if (NetworkManager.Instance.IsTryingToConnect) {
			string s = "SEARCHING";
			// Cycles one to three dots once per second: at 7.4 seconds, 7 % 3 = 1, which gives two
			// dots.
			for (int i = ((int)Time.realtimeSinceStartup % 3) + 1, j = 0; j < i; j++) {
				s += ".";
			}
			findGameButtonText.text = s;
		}
		else {
			findGameButtonText.text = "QUICK JOIN";
		}
		// The failure notice shows only after an attempt has finished without finding a match.
		findGameFail.SetActive(!NetworkManager.Instance.IsTryingToConnect && NetworkManager.FailedToFindMatchOnLastAttempt);


		// In single player the count is zeroed, so the player list rebuilds as soon as a session
		// starts; a visible info area is swapped back to the server list.
		if (NetworkManager.IsSinglePlayer) {
			numPlayersInServer = 0;
			ClearPlayerList();
			if (serverInfoArea.activeSelf) {
				serverListArea.SetActive(true);
				serverSetupArea.SetActive(false);
				serverInfoArea.SetActive(false);
			}
		}
		else if (NetworkManager.Instance.numPlayers != numPlayersInServer || NetworkManager.PlayerConnectionStateChange) {
			numPlayersInServer = NetworkManager.Instance.numPlayers;
			PopulatePlayerList();
		}

		// Stored last so that the next frame can detect the step out of multiplayer.
		wasInMultiplayer = NetworkManager.IsMultiplayer;
	}

	public void SetVisibilityOfCoopElements(bool visible) {
		if (visible) {
			ObjectUtils.ActivateGameobjects(activateWhenCoop);
		}
		else {
			ObjectUtils.DeactivateGameobjects(activateWhenCoop);
		}
		InCoopMode = visible;
	}

	/// <summary>
	/// A null id only produces a log entry and no join attempt.
	/// </summary>
	private void JoinServer() {
		if (JoinServerID != null) {
			SteamNetworkManager.JoinLobby((CSteamID)JoinServerID);
		}
		else {
			Debug.LogError("Could not find with server id " + JoinServerID);
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ButtonQuickJoin() {
		// Clicks are ignored while a connection attempt is already running.
		if (!NetworkManager.Instance.IsTryingToConnect) {
			SteamNetworkManager.FindAndJoinClosestLobby();
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ButtonHost() {
		serverListArea.SetActive(false);
		serverSetupArea.SetActive(true);
		serverInfoArea.SetActive(false);

		// Opens the setup area with a default server name built from the local username.
		serverNameLabelText.text = GameManager.GetUsername() + "'s Game";
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ButtonHostPublic() {
		// The setup choice is copied into the info dropdown, and the info area is shown before
		// LevelNameFromDropdown runs, so it reads that copied value. The server name is trimmed,
		// and the player cap is the clamped static value.
		serverInfoDropdownLevel.value = dropdownLevel.value;
		serverListArea.SetActive(false);
		serverSetupArea.SetActive(false);
		serverInfoArea.SetActive(true);

		string serverName = serverNameLabelText.text.Trim();
		int arenaId;
		NetworkManager.Instance.StartServer((byte)dropdownServerType.value, serverName, 1, LevelNameFromDropdown(out arenaId), (ushort)MaxPlayers, null, arenaId, 0);
	}
	
	private string LevelNameFromDropdown(out int arenaId) {
		// Reads the info-area dropdown while that area is visible, and the setup dropdown
		// otherwise.
		return GetLevelNameFromDropdownIndex(serverInfoArea.activeSelf ? serverInfoDropdownLevel.value : dropdownLevel.value, out arenaId);
	}

	/// <summary>
	/// Indices 0-3 are scenarios with arenaId -1; 4 and 5 both name Arena, with arenaId 0 and 1.
	/// Any other index falls back to the first entry. The mapping must mirror
	/// LevelDropdownIndexFromLevelName and the order of the dropdown options.
	/// </summary>
	public static string GetLevelNameFromDropdownIndex(int index, out int arenaId) {
		arenaId = -1;
		switch (index) {
		case 0:
			return "BikerBar";
		case 1:
			return "Disco";
		case 2:
			return "Prison";
		case 3:
			return "PirateCove";
		case 4:
			arenaId = 0;
			return "Arena";
		case 5:
			arenaId = 1;
			return "Arena";
		}
		return "BikerBar";
	}

	/// <summary>
	/// Inverse of GetLevelNameFromDropdownIndex: unknown names, and Arena with an id other than 0
	/// or 1, map to index 0.
	/// </summary>
	public static int LevelDropdownIndexFromLevelName(string levelName, int arenaID = -1) {
		var difficultyMode = DifficultyManager.GetMode();

		if (levelName == "Disco") {
			return 1;
		}
		else if (levelName == "Prison") {
			return 2;
		}
		else if (levelName == "PirateCove") {
			return 3;
		}
		else if (levelName == "Arena" && (arenaID == 0)) {
			return 4;
		}
		else if (levelName == "Arena" && (arenaID == 1)) {
			return 5;
		}
		return 0;
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ButtonRefresh() {
		// Starts a lobby search only when not connected and no download is running. GotServerList
		// is registered as the completion callback first; without an initialized Steam client, no
		// search is started.
		if (!NetworkManager.Instance.IsConnected && !ServerListManager.IsDownloadingList) {
			NetworkManager.ServerListCompleteCallback = GotServerList;
			if (SteamManager.Initialized) {
				SteamNetworkManager.FindLobbies();
			}
		}
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ButtonInvite() {
		SteamNetworkManager.ShowInviteDialog();
	}
	public void ButtonJoinServer() {
		JoinServer();
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ButtonDisconnect() {
		// The UI returns to the server list before the disconnect call.
		serverListArea.SetActive(true);
		serverSetupArea.SetActive(false);
		serverInfoArea.SetActive(false);

		Debug.Log("ButtonDisconnect");

		NetworkManager.Instance.Disconnect();
	}

	[Beebyte.Obfuscator.SkipRename]
	public void ButtonCancel() {
		serverListArea.SetActive(true);
		serverSetupArea.SetActive(false);
		serverInfoArea.SetActive(false);
	}

	[Beebyte.Obfuscator.SkipRename]
	public void DropdownServerTypeChanged() {
		// Handles a level change from either dropdown. A host in a session writes the level name
		// and arena id into its server record and the challenge index, then broadcasts session
		// info. Otherwise the info dropdown is kept in step with the setup dropdown.
		int arenaId;
		var levelName = LevelNameFromDropdown(out arenaId);
		if (serverInfoArea.activeSelf && NetworkManager.IsMultiplayerAndHost) {
			ServerListManager.thisServer.levelName = levelName;
			ServerListManager.thisServer.levelInfo = arenaId;
			Arena.CurrentChallengeIndex = arenaId;
			NetworkManager.SendSessionInfo();
		}
		else {
			serverInfoDropdownLevel.value = dropdownLevel.value;
		}
		// In coop, the sign of the arena id picks the arena or scenario area. The open dropdown is
		// hidden and its spawned list child destroyed, so no list remains open after the area
		// switch.
		if (InCoopMode) {
			if (arenaId >= 0 && !baseMenu.IsCurrentMenuArea("ArenaFirst")) {
				ArenaMenu.StartInCoop = true;
				dropdownLevel.Hide();
				baseMenu.SwitchToArena();
				Transform child = dropdownLevel.transform.Find("Dropdown List");
				if (child) {
					Destroy(child.gameObject);
				}
			}
			else if (arenaId < 0 && !baseMenu.IsCurrentMenuArea("ScenarioLevelSelect")) {
				ScenarioMenu.StartInCoop = true;
				dropdownLevel.Hide();
				baseMenu.SwitchToScenarios();
				Transform child = dropdownLevel.transform.Find("Dropdown List");
				if (child) {
					Destroy(child.gameObject);
				}
			}
		}
	}
	
	[Beebyte.Obfuscator.SkipRename]
	public void GotServerList(bool success, ServerInfo[] servers) {
		// On failure the stored list is emptied, but the rows already on screen are left in place.
		if (!success) {
			Debug.LogError("Failed to retrieve server list");
			serverList = new ServerInfo[0];
			return;
		}

		serverList = servers;
		
		PopulateServerList();
	}

	private void ClearServerList() {
		if (serverEntryObjects != null) {
			for (int i = 0; i < serverEntryObjects.Length; i++) {
				Destroy(serverEntryObjects[i]);
			}
		}
		// Resets the scroll content to a 20-unit height, the same as an empty list after
		// PopulateServerList.
		Vector2 newSize = serverListScrollContent.GetComponent<RectTransform>().sizeDelta;
		newSize.y = 20;
		serverListScrollContent.GetComponent<RectTransform>().sizeDelta = newSize;
		serverEntryObjects = null;
	}

	/// <summary>
	/// Each clone copies the template's parent, size, orientation and scale, and sits 40 units
	/// lower per index. A server whose version differs gets a red prefix, and false is passed as
	/// the entry's last argument.
	/// </summary>
	private void PopulateServerList() {
		ClearServerList();

		if (serverList != null) {
			int serverCount = serverList.Length;
			serverEntryObjects = new GameObject[serverCount];
			for (int i = 0; i < serverCount; i++) {
				RectTransform templateRT = serverEntryTemplate.GetComponent<RectTransform>();
				serverEntryObjects[i] = Instantiate(serverEntryTemplate);
				RectTransform rt = serverEntryObjects[i].GetComponent<RectTransform>();
				serverEntryObjects[i].SetActive(true);
				rt.SetParent(templateRT.parent);
				Vector2 pos = templateRT.anchoredPosition;
				pos.y += (serverListOffsetY * i);
				rt.anchoredPosition = pos;
				rt.sizeDelta = templateRT.sizeDelta;
				rt.right = templateRT.right;
				rt.localScale = templateRT.localScale;

				// Set up Server Entry UI
				ServerEntryUI entryUI = serverEntryObjects[i].GetComponent<ServerEntryUI>();
				string serverName = serverList[i].serverName;
				if (serverList[i].version != PaintTheTownRed.RuntimeVersion) {
					serverName = "<size=22><color=red>Wrong Version (" + serverList[i].version + ")</color></size> <size=18>" + serverName + "</size>";
				}
				entryUI.Set(serverName, serverList[i].levelName, serverList[i].numPlayers, serverList[i].maxPlayers, serverList[i].ping, serverList[i].data, this, serverList[i].version == PaintTheTownRed.RuntimeVersion);
			}
			Vector2 newSize = serverListScrollContent.GetComponent<RectTransform>().sizeDelta;
			// Height is count × 40 + 20; for example, 3 servers give 140, which covers every row
			// plus half a row of margin.
			newSize.y = serverCount * -serverListOffsetY + (-serverListOffsetY / 2f);
			serverListScrollContent.GetComponent<RectTransform>().sizeDelta = newSize;
		}
	}
	
	private void ClearPlayerList() {
		if (playerListEntryObjects != null) {
			for (int i = 0; i < playerListEntryObjects.Length; i++) {
				Destroy(playerListEntryObjects[i]);
			}
		}
		playerListEntryObjects = null;
	}

	/// <summary>
	/// Starts far in the past so the first check in Update refreshes immediately.
	/// </summary>
	private float lastServerRefreshTime = -100;

	/// <summary>
	/// Level name seen on the previous check; clients compare against it to notice the host
	/// changing level.
	/// </summary>
	private string previousFrameServerLevelName = "";

	/// <summary>
	/// Seconds the lobby has been full with every player connected; reset whenever that stops
	/// holding.
	/// </summary>
	private float timeWithFullPlayerCount = 0;
	private const float AutoStartFullMatchAfterTime = 15;

	public Image autoStartImage;

	#region scroll

	public Transform mainAreaTransform;
	public Transform mainAreaParentScenario;
	public Transform mainAreaParentArena;

	public Transform bottomAreaTransform;
	public Transform bottomAreaParentScenario;
	public Transform bottomAreaParentArena;
	
	/// <summary>
	/// Tracks which container the shared panels were last moved into; also picks the menu whose
	/// Play the auto-start calls.
	/// </summary>
	private bool inScenarioArea = false;
	private bool inArenaArea = false;

	private BaseMenu baseMenu;

	#endregion

	/// <summary>
	/// Builds one row per entry among the first numPlayers of connectedPlayers, laid out like the
	/// server rows. Any player not in the Connected state is flagged on its row and clears
	/// allPlayersConnected.
	/// </summary>
	private void PopulatePlayerList() {
		ClearPlayerList();

		allPlayersConnected = true;

		int numPlayers = NetworkManager.Instance.numPlayers;
		if (numPlayers > 0) {
			playerListEntryObjects = new GameObject[numPlayers];
			for (int i = 0; i < numPlayers; i++) {
				NetworkManager.NetPlayer p = NetworkManager.Instance.connectedPlayers[i];
				RectTransform templateRT = playerListEntryTemplate.GetComponent<RectTransform>();
				playerListEntryObjects[i] = Instantiate(playerListEntryTemplate);
				RectTransform rt = playerListEntryObjects[i].GetComponent<RectTransform>();
				playerListEntryObjects[i].SetActive(true);
				rt.SetParent(templateRT.parent);
				Vector2 pos = templateRT.anchoredPosition;
				pos.y += (serverListOffsetY * i);
				rt.anchoredPosition = pos;
				rt.sizeDelta = templateRT.sizeDelta;
				rt.right = templateRT.right;
				rt.localScale = templateRT.localScale;

				// Set up Player Entry UI
				ConnectedPlayerEntryUI entryUI = playerListEntryObjects[i].GetComponent<ConnectedPlayerEntryUI>();
				entryUI.Set(p.playerName, p.state != NetworkManager.NetPlayer.State.Connected);
				if (p.state != NetworkManager.NetPlayer.State.Connected) {
					allPlayersConnected = false;
				}
			}
		}
	}

	/// <summary>
	/// Multiplayer state from the previous Update, used to clear the info labels once after
	/// leaving.
	/// </summary>
	private bool wasInMultiplayer;
}
