/*
 * Drives the multiplayer menu by polling network state in Update each frame rather than reacting
 * to events. Each frame it toggles object groups for connected, client, host and disconnected
 * states and refreshes translated labels when the language changes. For the host it copies the
 * chosen level, visibility and player limit into ServerListManager.thisServer and the Steam lobby.
 * For a client it decodes the server's level info into mode text and details. While disconnected
 * it refreshes the lobby list every 15 seconds through ButtonRefresh, whose callback GotServerList
 * rebuilds rows cloned from a template. The static Instance, set in Awake and cleared in
 * OnDestroy, lets IsShowing be queried without a reference.
 */
using System;
using Beebyte.Obfuscator;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FinalMenuMultiplayer : MonoBehaviour
{
	private void Awake()
	{
		FinalMenuMultiplayer.Instance = this;
		// MaxPlayers is static and outlives this object, so it is clamped to 2..4 before driving
		// the scroller, whose index is offset by 2; for example 3 players gives index 1.
		if (FinalMenuMultiplayer.MaxPlayers < 2)
		{
			FinalMenuMultiplayer.MaxPlayers = 2;
		}
		else if (FinalMenuMultiplayer.MaxPlayers > 4)
		{
			FinalMenuMultiplayer.MaxPlayers = 4;
		}
		this.maxPlayersScroller.Index = FinalMenuMultiplayer.MaxPlayers - 2;
		this.serverInfoLevelName.text = "";
		this.serverInfoGameMode.text = "";
		this.challengeDetailsInfo.gameObject.SetActive(false);
		// The button components are cached so Update can lock both scrollers while the workshop
		// level panel is open.
		this.serverTypeScrollerJALVIRIOButton = this.serverTypeScroller.GetComponent<JALVIRIOButton>();
		this.maxPlayersScrollerJALVIRIOButton = this.maxPlayersScroller.GetComponent<JALVIRIOButton>();
		this.serverNameLabelText.text = GameManager.GetUsername() + "'s Game";
		this.beneathDetailsCanvasGroup.alpha = 0f;
	}

	private void OnDisable()
	{
		// Dropping the callback means a lobby search that completes after this menu is disabled no
		// longer calls GotServerList.
		NetworkManager.ServerListCompleteCallback = null;
	}

	private void OnDestroy()
	{
		FinalMenuMultiplayer.Instance = null;
	}

	public static bool IsShowing()
	{
		// Unity's bool conversion makes this false when no instance exists or it has been
		// destroyed.
		return FinalMenuMultiplayer.Instance && FinalMenuMultiplayer.Instance.verifyShowingTransition.Showing;
	}

	private void Update()
	{
		string currentLanguageCached = LocalisationManager.CurrentLanguageCached;
		// Translations are fetched again only when the language string changes; the labels set
		// later each frame use these cached strings.
		if (this.lastUsedLanguage != currentLanguageCached)
		{
			this.lastUsedLanguage = currentLanguageCached;
			this.translationBACK = LocalisationManager.Translate("BACK");
			this.translationDISCONNECT = LocalisationManager.Translate("DISCONNECT");
			this.translationBENEATH = LocalisationManager.Translate("BENEATH");
			this.translationARENA = LocalisationManager.Translate("ARENA");
			this.translationPLAYERCREATEDLEVEL = LocalisationManager.Translate("PLAYER CREATED LEVEL");
			this.translationSCENARIO = LocalisationManager.Translate("SCENARIO");
			this.translationREFRESHING = LocalisationManager.Translate("REFRESHING");
			this.translationREFRESH = LocalisationManager.Translate("REFRESH");
			this.translationSEARCHING = LocalisationManager.Translate("SEARCHING");
			this.translationQUICKJOIN = LocalisationManager.Translate("QUICK JOIN");
		}
		// Each group is compared with activeSelf first, so SetActive is called only when the state
		// really changes.
		for (int i = 0; i < this.connectedObjects.Length; i++)
		{
			if (this.connectedObjects[i].activeSelf != NetworkManager.IsMultiplayer)
			{
				this.connectedObjects[i].SetActive(NetworkManager.IsMultiplayer);
			}
		}
		for (int j = 0; j < this.connectedObjectsClient.Length; j++)
		{
			if (this.connectedObjectsClient[j].activeSelf != NetworkManager.IsMultiplayerAndNotHost)
			{
				this.connectedObjectsClient[j].SetActive(NetworkManager.IsMultiplayerAndNotHost);
			}
		}
		for (int k = 0; k < this.connectedObjectsHost.Length; k++)
		{
			if (this.connectedObjectsHost[k].activeSelf != NetworkManager.IsMultiplayerAndHost)
			{
				this.connectedObjectsHost[k].SetActive(NetworkManager.IsMultiplayerAndHost);
			}
		}
		for (int l = 0; l < this.connectedObjectsHostWithPlayers.Length; l++)
		{
			// The host's play objects need at least two players, all connected, and no scene
			// loading. The timer adds unscaled frame time and must reach 1 with exactly 2 players
			// or 4 with more. Any frame that fails the condition resets it to 0.
			bool showPlayButton = NetworkManager.IsMultiplayerAndHost && !NetSceneManager.Instance.IsLoading() && NetworkManager.Instance.numPlayers > 1 && NetworkManager.AllPlayersConnected;
			if (showPlayButton)
			{
				this.showPlayButtonTimer += Time.unscaledDeltaTime;
				if (NetworkManager.Instance.numPlayers == 2)
				{
					if (this.showPlayButtonTimer < 1f)
					{
						showPlayButton = false;
					}
				}
				else if (this.showPlayButtonTimer < 4f)
				{
					showPlayButton = false;
				}
			}
			else
			{
				this.showPlayButtonTimer = 0f;
			}
			if (this.connectedObjectsHostWithPlayers[l].activeSelf != showPlayButton)
			{
				this.connectedObjectsHostWithPlayers[l].SetActive(showPlayButton);
			}
		}
		for (int m = 0; m < this.disconnectedObjects.Length; m++)
		{
			if (this.disconnectedObjects[m].activeSelf != !NetworkManager.IsMultiplayer)
			{
				this.disconnectedObjects[m].SetActive(!NetworkManager.IsMultiplayer);
			}
		}
		for (int n = 0; n < this.connectedObjectsNotFull.Length; n++)
		{
			// Clients test the player count against a fixed 4, the host against the limit in
			// ServerListManager.thisServer.maxPlayers. Both hide these objects while a scene
			// loads.
			if (NetworkManager.IsMultiplayerAndNotHost)
			{
				if (this.connectedObjectsNotFull[n].activeSelf != (NetworkManager.IsMultiplayer && !NetSceneManager.Instance.IsLoading() && NetworkManager.Instance.numPlayers < 4))
				{
					this.connectedObjectsNotFull[n].SetActive(NetworkManager.IsMultiplayer && !NetSceneManager.Instance.IsLoading() && NetworkManager.Instance.numPlayers < 4);
				}
			}
			else if (this.connectedObjectsNotFull[n].activeSelf != (NetworkManager.IsMultiplayer && !NetSceneManager.Instance.IsLoading() && NetworkManager.Instance.numPlayers < ServerListManager.thisServer.maxPlayers))
			{
				this.connectedObjectsNotFull[n].SetActive(NetworkManager.IsMultiplayer && !NetSceneManager.Instance.IsLoading() && NetworkManager.Instance.numPlayers < ServerListManager.thisServer.maxPlayers);
			}
		}
		// This flips only when out of step: interactable is kept equal to the loading screen being
		// hidden, and raycast blocking follows it.
		if (LoadingScreen.IsShowing() == this.loadingScreenDependentGroup.interactable)
		{
			this.loadingScreenDependentGroup.interactable = !this.loadingScreenDependentGroup.interactable;
			this.loadingScreenDependentGroup.blocksRaycasts = this.loadingScreenDependentGroup.interactable;
		}
		if (!NetworkManager.IsMultiplayer || this.userLevelsForCoop.Showing)
		{
			this.backButton.Label = this.translationBACK;
		}
		else
		{
			this.backButton.Label = this.translationDISCONNECT;
		}
		bool isUGCLevel = this.anyLevelSelect.IsUGCLevel();
		if (isUGCLevel != this.downloadFailHint.activeSelf)
		{
			this.downloadFailHint.SetActive(isUGCLevel);
		}
		if (NetworkManager.IsMultiplayer)
		{
			// On the first multiplayer frame the server name field is reset to the default name.
			if (!this.wasInMultiplayer)
			{
				this.serverNameLabelText.text = GameManager.GetUsername() + "'s Game";
			}
			this.CheckServerDetailsChanged();
			// An empty level label marks the info panel as not yet filled for this session. The
			// disconnect branch below clears it, so the next session fills it again.
			if (string.IsNullOrEmpty(this.serverInfoLevelName.text))
			{
				string serverData = NetworkManager.GetServerData("serverName");
				this.serverInfoServerName.text = ((serverData != null) ? serverData : "");
				this.serverInfoPlayers.text = NetworkManager.CurrentServerMaxPlayers.ToString();
				string currentServerLevelName = NetworkManager.CurrentServerLevelName;
				this.serverInfoLevelName.text = ((currentServerLevelName != null) ? PaintTheTownRed.LevelNameForDisplay(currentServerLevelName, false, NetworkManager.CurrentServerLevelInfo, NetworkManager.CurrentServerUGCLevelInfo) : "");
				this.serverInfoLevelName.enabled = !NetworkManager.IsHost;
			}
			if (NetworkManager.IsMultiplayerAndNotHost)
			{
				// Clients have the first two tabs hidden on every frame.
				this.tabMenu.tabObjects[0].SetActive(false);
				this.tabMenu.tabObjects[1].SetActive(false);
				// Level text, mode and details are rebuilt only when the server's level name,
				// level info or UGC info differs from the values cached here.
				if (NetworkManager.CurrentServerLevelName != this.previousFrameServerLevelName || NetworkManager.CurrentServerLevelInfo != this.previousFrameServerLevelInfo || NetworkManager.CurrentServerUGCLevelInfo != this.previousFrameServerLevelUGCInfo)
				{
					this.previousFrameServerLevelName = NetworkManager.CurrentServerLevelName;
					this.previousFrameServerLevelInfo = NetworkManager.CurrentServerLevelInfo;
					this.previousFrameServerLevelUGCInfo = NetworkManager.CurrentServerUGCLevelInfo;
					this.serverInfoLevelName.text = ((this.previousFrameServerLevelName != null) ? PaintTheTownRed.LevelNameForDisplay(this.previousFrameServerLevelName, false, NetworkManager.CurrentServerLevelInfo, NetworkManager.CurrentServerUGCLevelInfo) : "");
					// Mode is chosen in this order: level info 254 shows BENEATH, any other
					// non-negative value ARENA, a negative value with a nonzero UGC id PLAYER
					// CREATED LEVEL, and otherwise SCENARIO.
					if (NetworkManager.CurrentServerLevelInfo == 254)
					{
						this.serverInfoGameMode.text = this.translationBENEATH;
					}
					else if (NetworkManager.CurrentServerLevelInfo >= 0)
					{
						this.serverInfoGameMode.text = this.translationARENA;
					}
					else if (NetworkManager.CurrentServerUGCLevelInfo > 0UL)
					{
						this.serverInfoGameMode.text = this.translationPLAYERCREATEDLEVEL;
					}
					else
					{
						this.serverInfoGameMode.text = this.translationSCENARIO;
					}
					if (NetworkManager.CurrentServerLevelInfo == 254)
					{
						this.challengeDetailsInfo.gameObject.SetActive(false);
						this.beneathDetailsCanvasGroup.alpha = 1f;
						// For level info 254 the UGC field holds packed bits. Bits 0 to 3 choose
						// the beaten or unbeaten images, bits 8 to 13 give the first count and
						// bits 14 to 18 the second. For example 0x4A0F sets all four images to
						// beaten; 0x4A0F>>8 is 74, and 74 & 63 is 10; 0x4A0F>>14 is 1, giving
						// 10/45 and 1/21.
						bool boss1Beaten = (NetworkManager.CurrentServerUGCLevelInfo & 1UL) == 1UL;
						bool boss2Beaten = (NetworkManager.CurrentServerUGCLevelInfo & 2UL) == 2UL;
						bool boss3Beaten = (NetworkManager.CurrentServerUGCLevelInfo & 4UL) == 4UL;
						bool boss4Beaten = (NetworkManager.CurrentServerUGCLevelInfo & 8UL) == 8UL;
						int energyUpgrades = (int)((uint)(NetworkManager.CurrentServerUGCLevelInfo >> 8) & 63U);
						int shardUpgrades = (int)((uint)(NetworkManager.CurrentServerUGCLevelInfo >> 14) & 31U);
						this.bossesUnbeaten[0].enabled = !boss1Beaten;
						this.bossesUnbeaten[1].enabled = !boss2Beaten;
						this.bossesUnbeaten[2].enabled = !boss3Beaten;
						this.bossesUnbeaten[3].enabled = !boss4Beaten;
						this.bossesBeaten[0].enabled = boss1Beaten;
						this.bossesBeaten[1].enabled = boss2Beaten;
						this.bossesBeaten[2].enabled = boss3Beaten;
						this.bossesBeaten[3].enabled = boss4Beaten;
						this.beneathEnergyUpgrades.text = energyUpgrades.ToString() + "/45";
						this.beneathShardUpgrades.text = shardUpgrades.ToString() + "/21";
					}
					else if (NetworkManager.CurrentServerLevelInfo >= 0)
					{
						this.beneathDetailsCanvasGroup.alpha = 0f;
						this.challengeDetailsInfo.gameObject.SetActive(true);
						// A non-negative level info is passed on as the challenge index for the
						// details panel.
						this.challengeDetailsInfo.challengeIndex = NetworkManager.CurrentServerLevelInfo;
						this.challengeDetailsInfo.Setup();
					}
					else
					{
						this.beneathDetailsCanvasGroup.alpha = 0f;
						this.challengeDetailsInfo.gameObject.SetActive(false);
					}
					this.serverInfoPlayers.text = NetworkManager.CurrentServerMaxPlayers.ToString();
				}
			}
			else if (NetworkManager.IsHost)
			{
				// The host's limit follows the scroller (index + 2). The shared server record and
				// the Steam lobby limit are updated only when it changes.
				int maxPlayers = FinalMenuMultiplayer.MaxPlayers;
				FinalMenuMultiplayer.MaxPlayers = this.maxPlayersScroller.index + 2;
				if (maxPlayers != FinalMenuMultiplayer.MaxPlayers)
				{
					ServerListManager.thisServer.maxPlayers = (ushort)FinalMenuMultiplayer.MaxPlayers;
					SteamNetworkManager.SetLobbyMemberLimit(FinalMenuMultiplayer.MaxPlayers);
				}
				// The visibility byte and the Steam lobby type are resent only when the scroller
				// index differs from the last value sent.
				if (this.previousServerVisibility != this.serverTypeScroller.index)
				{
					this.previousServerVisibility = this.serverTypeScroller.index;
					ServerListManager.thisServer.serverVisibility = (byte)this.serverTypeScroller.index;
					SteamNetworkManager.SetLobbyType(SteamNetworkManager.SteamLobbyTypeFromVisibility(ServerListManager.thisServer.serverVisibility));
				}
				// Testing the current interactable state first means the scrollers are only
				// written when the workshop panel opens or closes.
				if (this.anyLevelSelect.ugcPanelShowing && this.serverTypeScrollerJALVIRIOButton.interactable)
				{
					this.serverTypeScrollerJALVIRIOButton.interactable = false;
					this.maxPlayersScrollerJALVIRIOButton.interactable = false;
				}
				else if (!this.anyLevelSelect.ugcPanelShowing && !this.serverTypeScrollerJALVIRIOButton.interactable)
				{
					this.serverTypeScrollerJALVIRIOButton.interactable = true;
					this.maxPlayersScrollerJALVIRIOButton.interactable = true;
				}
			}
		}
		else if (!NetworkManager.IsMultiplayer)
		{
			// On the first frame after leaving multiplayer the labels are reset. Emptying
			// serverInfoLevelName lets the next connection refill the panel.
			if (this.wasInMultiplayer)
			{
				this.backButton.Label = this.translationBACK;
				this.serverInfoServerName.text = "";
				this.serverInfoLevelName.text = "";
				this.serverInfoPlayers.text = "";
			}
			if (ServerListManager.IsDownloadingList)
			{
				this.refreshButton.Label = this.translationREFRESHING + "...";
			}
			else
			{
				this.refreshButton.Label = this.translationREFRESH;
				// The list refreshes automatically once more than 15 seconds have passed.
				// lastServerRefreshTime starts at -100, so the first disconnected frame refreshes
				// at once.
				if (this.lastServerRefreshTime < Time.realtimeSinceStartup - RefreshServerFrequency)
				{
					this.ButtonRefresh();
					this.lastServerRefreshTime = Time.realtimeSinceStartup;
				}
			}
			if (this.tabMenu.currentTabIndex == 0 && !this.tabMenu.tabObjects[0].activeSelf)
			{
				this.tabMenu.tabObjects[0].SetActive(true);
			}
		}
		if (NetworkManager.Instance.IsTryingToConnect)
		{
			string searchingLabel = this.translationSEARCHING;
			// The dot count cycles 1, 2, 3 with whole seconds since startup; for example at 7.4 s,
			// 7 % 3 + 1 gives 2 dots.
			int numDots = (int)Time.realtimeSinceStartup % 3 + 1;
			for (int i = 0; i < numDots; i++)
			{
				searchingLabel += ".";
			}
			this.findGameButton.Label = searchingLabel;
		}
		else
		{
			this.findGameButton.Label = this.translationQUICKJOIN;
		}
		if (SteamManager.Initialized && FinalMenuMultiplayer.IsShowing())
		{
			// Workshop subscriptions are polled while this menu shows: every 7.5 s, or every 15 s
			// while a level downloads. The timer starts at 1, so the first poll comes about a
			// second after showing.
			this.checkWorkshopTime -= Time.deltaTime;
			if (this.checkWorkshopTime < 0f)
			{
				this.checkWorkshopTime = (JALVIRIOSteamUGC.IsDownloadingLevel ? 15f : 7.5f);
				JALVIRIOSteamUGC.GetSubscribedLevels();
			}
		}
		// In single player the list is emptied. Otherwise it is rebuilt when the player count
		// changes or NetworkManager reports a connection state change.
		if (NetworkManager.IsSinglePlayer)
		{
			this.numPlayersInServer = 0;
			this.ClearPlayerList();
		}
		else if (NetworkManager.Instance.numPlayers != this.numPlayersInServer || NetworkManager.PlayerConnectionStateChange)
		{
			this.numPlayersInServer = NetworkManager.Instance.numPlayers;
			this.PopulatePlayerList();
		}
		// This is recorded last, so the next frame can detect entering or leaving multiplayer.
		this.wasInMultiplayer = NetworkManager.IsMultiplayer;
	}

	private void JoinServer()
	{
		// Joins the Steam lobby whose id is stored in the static JoinServerID, cast to CSteamID.
		if (FinalMenuMultiplayer.JoinServerID != null)
		{
			SteamNetworkManager.JoinLobby((Steamworks.CSteamID)FinalMenuMultiplayer.JoinServerID);
			return;
		}
		Debug.LogError("Could not find with server id " + FinalMenuMultiplayer.JoinServerID);
	}

	[SkipRename]
	public void ButtonQuickJoin()
	{
		// Ignored while a connection attempt is already running, so repeated presses start no
		// second search.
		if (!NetworkManager.Instance.IsTryingToConnect)
		{
			SteamNetworkManager.FindAndJoinClosestLobby();
		}
	}

	[SkipRename]
	public void ButtonHost()
	{
		this.serverNameLabelText.text = GameManager.GetUsername() + "'s Game";
	}

	[SkipRename]
	public void ButtonHostPublic()
	{
		// Hosting uses the trimmed name, the scroller's visibility, the current level selection
		// and MaxPlayers. previousServerVisibility is set first so Update does not resend the same
		// lobby type.
		string serverName = this.serverNameLabelText.text.Trim();
		int levelId;
		ulong ugcId;
		string levelName = this.LevelNameFromLevelSelect(out levelId, out ugcId);
		this.previousServerVisibility = this.serverTypeScroller.index;
		NetworkManager.Instance.StartServer((byte)this.serverTypeScroller.index, serverName, 1, levelName, (ushort)FinalMenuMultiplayer.MaxPlayers, null, levelId, ugcId);
		InputSystem.SelectUIObject(this.anyLevelSelect.scrollerMode.gameObject);
	}

	[SkipRename]
	public void ButtonPlay()
	{
		// Loading is refused while a scene loads or the loading screen shows, so repeated presses
		// start only one load.
		if (!NetSceneManager.Instance.IsLoading() && !LoadingScreen.IsShowing())
		{
			this.anyLevelSelect.LoadLevel();
		}
	}

	[SkipRename]
	public void ButtonBack()
	{
		// Back is handled in priority order: first close the co-op level panel, else disconnect,
		// else return to the main menu.
		if (this.userLevelsForCoop.Showing)
		{
			this.userLevelsForCoop.GetComponent<CanvasGroup>().alpha = 0f;
			this.userLevelsForCoop.GetComponent<CanvasGroup>().interactable = false;
			this.userLevelsForCoop.GetComponent<CanvasGroup>().blocksRaycasts = false;
			this.userLevelsForCoop.TransitionOff();
			return;
		}
		if (NetworkManager.IsMultiplayer)
		{
			NetworkManager.Instance.Disconnect();
			return;
		}
		FindObjectOfType<FinalMenuMainMenu>().Show();
	}

	private string LevelNameFromLevelSelect(out int arenaId, out ulong ugcId)
	{
		// Both outputs are preset before GetLevelName assigns them.
		arenaId = -1;
		ugcId = 0UL;
		return this.anyLevelSelect.GetLevelName(out arenaId, out ugcId);
	}

	[SkipRename]
	public void ButtonRefresh()
	{
		// Refreshes only when not connected and no list is downloading. The callback is registered
		// before the Steam lobby search so GotServerList receives its result.
		if (!NetworkManager.Instance.IsConnected && !ServerListManager.IsDownloadingList)
		{
			NetworkManager.ServerListCompleteCallback = new NetworkManager.ServerListCallback(this.GotServerList);
			if (SteamManager.Initialized)
			{
				SteamNetworkManager.FindLobbies();
			}
		}
	}

	[SkipRename]
	public void ButtonInvite()
	{
		SteamNetworkManager.ShowInviteDialog();
	}

	public void ButtonJoinServer()
	{
		this.JoinServer();
	}

	[SkipRename]
	public void ButtonDisconnect()
	{
		Debug.Log("ButtonDisconnect");
		NetworkManager.Instance.Disconnect();
	}

	[SkipRename]
	public void ButtonCancel()
	{
	}

	public void CheckServerDetailsChanged()
	{
		if (NetworkManager.IsMultiplayerAndHost)
		{
			int levelId;
			ulong ugcId;
			string levelName = this.LevelNameFromLevelSelect(out levelId, out ugcId);
			// The selection is compared with the shared server record. On any difference the
			// record is updated, the arena challenge index is set (-1 for level info 254), and
			// session info is sent.
			if (levelId != ServerListManager.thisServer.levelInfo || ugcId != ServerListManager.thisServer.ugcLevelInfo || ServerListManager.thisServer.levelName != levelName)
			{
				ServerListManager.thisServer.levelName = levelName;
				ServerListManager.thisServer.levelInfo = levelId;
				ServerListManager.thisServer.ugcLevelInfo = ugcId;
				Arena.CurrentChallengeIndex = ((levelId == 254) ? -1 : levelId);
				NetworkManager.SendSessionInfo();
			}
		}
	}

	[SkipRename]
	public void GotServerList(bool success, ServerInfo[] servers)
	{
		// On failure the stored list is emptied, but PopulateServerList is not called, so the rows
		// already shown stay on screen.
		if (!success)
		{
			Debug.LogError("Failed to retrieve server list");
			this.serverList = new ServerInfo[0];
			return;
		}
		this.serverList = servers;
		this.PopulateServerList();
	}

	private void ClearServerList()
	{
		if (this.serverEntryObjects != null)
		{
			for (int i = 0; i < this.serverEntryObjects.Length; i++)
			{
				UnityEngine.Object.Destroy(this.serverEntryObjects[i]);
			}
		}
		Vector2 sizeDelta = this.serverListScrollContent.GetComponent<RectTransform>().sizeDelta;
		// The scroll content shrinks back to its base height of 20.
		sizeDelta.y = 20f;
		this.serverListScrollContent.GetComponent<RectTransform>().sizeDelta = sizeDelta;
		this.serverEntryObjects = null;
	}

	private void PopulateServerList()
	{
		this.ClearServerList();
		if (this.serverList != null)
		{
			int serverCount = this.serverList.Length;
			this.serverEntryObjects = new GameObject[serverCount];
			for (int i = 0; i < serverCount; i++)
			{
				// Each row is cloned from the template, placed under the template's parent, and
				// offset 75 lower per index.
				RectTransform templateRect = this.serverEntryTemplate.GetComponent<RectTransform>();
				this.serverEntryObjects[i] = UnityEngine.Object.Instantiate<GameObject>(this.serverEntryTemplate);
				RectTransform entryRect = this.serverEntryObjects[i].GetComponent<RectTransform>();
				this.serverEntryObjects[i].SetActive(true);
				entryRect.SetParent(templateRect.parent);
				Vector2 anchoredPosition = templateRect.anchoredPosition;
				anchoredPosition.y += -75f * i;
				entryRect.anchoredPosition = anchoredPosition;
				entryRect.sizeDelta = templateRect.sizeDelta;
				entryRect.right = templateRect.right;
				entryRect.localScale = templateRect.localScale;
				FinalMenuServerEntryUI entryUI = this.serverEntryObjects[i].GetComponent<FinalMenuServerEntryUI>();
				string name = this.serverList[i].serverName;
				string error = "";
				// A server whose version differs from RuntimeVersion gets an error text naming its
				// version.
				if (this.serverList[i].version != PaintTheTownRed.RuntimeVersion)
				{
					error = "Wrong Version (" + this.serverList[i].version + ")";
				}
				// The last argument is true only when the versions match.
				entryUI.Set(name, error, this.serverList[i].levelName, this.serverList[i].numPlayers, this.serverList[i].maxPlayers, this.serverList[i].ping, this.serverList[i].data, this, this.serverList[i].version == PaintTheTownRed.RuntimeVersion);
			}
			Vector2 sizeDelta = this.serverListScrollContent.GetComponent<RectTransform>().sizeDelta;
			// The height grows by 75 per entry plus 20, matching the row spacing, e.g. 3 servers
			// give 245.
			sizeDelta.y = serverCount * 75f + 20f;
			this.serverListScrollContent.GetComponent<RectTransform>().sizeDelta = sizeDelta;
		}
	}

	private void ClearPlayerList()
	{
		if (this.playerListEntryObjects != null)
		{
			for (int i = 0; i < this.playerListEntryObjects.Length; i++)
			{
				UnityEngine.Object.Destroy(this.playerListEntryObjects[i]);
			}
		}
		this.playerListEntryObjects = null;
	}

	private void PopulatePlayerList()
	{
		this.ClearPlayerList();
		// The flag starts true and is cleared by any player not in the Connected state.
		this.allPlayersConnected = true;
		int numPlayers = NetworkManager.Instance.numPlayers;
		if (numPlayers > 0)
		{
			this.playerListEntryObjects = new GameObject[numPlayers];
			for (int i = 0; i < numPlayers; i++)
			{
				// Reads connectedPlayers from index 0 up to numPlayers - 1.
				NetworkManager.NetPlayer netPlayer = NetworkManager.Instance.connectedPlayers[i];
				RectTransform templateRect = this.playerListEntryTemplate.GetComponent<RectTransform>();
				this.playerListEntryObjects[i] = UnityEngine.Object.Instantiate<GameObject>(this.playerListEntryTemplate);
				RectTransform entryRect = this.playerListEntryObjects[i].GetComponent<RectTransform>();
				this.playerListEntryObjects[i].SetActive(true);
				entryRect.SetParent(templateRect.parent);
				Vector2 anchoredPosition = templateRect.anchoredPosition;
				// Player rows sit 40 apart below the template.
				anchoredPosition.y += -40f * i;
				entryRect.anchoredPosition = anchoredPosition;
				entryRect.sizeDelta = templateRect.sizeDelta;
				entryRect.right = templateRect.right;
				entryRect.localScale = templateRect.localScale;
				// The second argument is true for a player not yet connected.
				this.playerListEntryObjects[i].GetComponent<ConnectedPlayerEntryUI>().Set(netPlayer.playerName, netPlayer.state != NetworkManager.NetPlayer.State.Connected);
				if (netPlayer.state != NetworkManager.NetPlayer.State.Connected)
				{
					this.allPlayersConnected = false;
				}
			}
		}
	}

	public GameObject[] connectedObjects;

	public GameObject[] connectedObjectsHost;

	public GameObject[] connectedObjectsHostWithPlayers;

	public GameObject[] connectedObjectsClient;

	/// <summary>
	/// Shown while a player slot is free and no scene is loading.
	/// </summary>
	public GameObject[] connectedObjectsNotFull;

	public GameObject[] disconnectedObjects;

	public GameObject[] disconnectedObjectsHost;

	public GameObject[] disconnectedObjectsClient;

	public TabMenu tabMenu;

	public FinalMenuTransition userLevelsForCoop;

	public FinalMenuAnyLevelSelect anyLevelSelect;

	/// <summary>
	/// Holds the lobby id JoinServer casts to CSteamID.
	/// </summary>
	public static object JoinServerID;

	public GameObject serverEntryTemplate;

	private GameObject[] serverEntryObjects;

	public Transform serverListScrollContent;

	public GameObject playerListEntryTemplate;

	private GameObject[] playerListEntryObjects;

	/// <summary>
	/// Player count at the last list rebuild, compared each frame to detect changes.
	/// </summary>
	private int numPlayersInServer;

	public Text serverNameLabelText;

	public Text serverInfoServerName;

	public Text serverInfoPlayers;

	public Text serverInfoLevelName;

	public Text serverInfoGameMode;

	public FinalMenuTransition verifyShowingTransition;

	public CanvasGroup loadingScreenDependentGroup;

	public GameObject downloadFailHint;

	public ChallengeOption challengeDetailsInfo;

	public CanvasGroup beneathDetailsCanvasGroup;

	public Image[] bossesUnbeaten;

	public Image[] bossesBeaten;

	public Text beneathEnergyUpgrades;

	public Text beneathShardUpgrades;

	public FinalMenuStandardButton backButton;

	public FinalMenuStandardButton findGameButton;

	public FinalMenuStandardButton refreshButton;

	public FinalMenuScrollerButton serverTypeScroller;

	public FinalMenuScrollerButton maxPlayersScroller;

	private JALVIRIOButton serverTypeScrollerJALVIRIOButton;

	private JALVIRIOButton maxPlayersScrollerJALVIRIOButton;

	public ServerInfo[] serverList = new ServerInfo[0];

	private static bool InCoopMode = false;

	private const float ConnectedPlayerListOffsetY = -40f;

	private const float serverListOffsetY = -75f;

	private const float RefreshServerFrequency = 15f;

	/// <summary>
	/// Real time of the last automatic refresh.
	/// </summary>
	private float lastServerRefreshTime = -100f;

	/// <summary>
	/// Server level name, info and UGC id last shown to a client.
	/// </summary>
	private string previousFrameServerLevelName = "";

	private int previousFrameServerLevelInfo = -1;

	/// <summary>
	/// Countdown in seconds until the next workshop subscription poll.
	/// </summary>
	private float checkWorkshopTime = 1f;

	private bool allPlayersConnected;

	private bool wasInMultiplayer;

	private ulong previousFrameServerLevelUGCInfo;

	/// <summary>
	/// Last visibility index sent to the lobby.
	/// </summary>
	private int previousServerVisibility;

	/// <summary>
	/// Player limit, kept between 2 and 4 and equal to the scroller index plus 2.
	/// </summary>
	private static int MaxPlayers = 2;

	private string lastUsedLanguage = "";

	private string translationBACK = "BACK";

	private string translationDISCONNECT = "DISCONNECT";

	private string translationBENEATH = "BENEATH";

	private string translationARENA = "ARENA";

	private string translationPLAYERCREATEDLEVEL = "PLAYER CREATED LEVEL";

	private string translationSCENARIO = "SCENARIO";

	private string translationREFRESHING = "REFRESHING";

	private string translationREFRESH = "REFRESH";

	private bool inScenarioArea;

	private bool inArenaArea;

	private string translationSEARCHING = "SEARCHING";

	private string translationQUICKJOIN = "QUICK JOING";

	private static FinalMenuMultiplayer Instance;

	private const float WaitTimeBeforeShowPlayButton2Players = 1f;

	private const float WaitTimeBeforeShowPlayButton = 4f;

	/// <summary>
	/// Time accumulated while the play button's conditions hold.
	/// </summary>
	private float showPlayButtonTimer;
}
