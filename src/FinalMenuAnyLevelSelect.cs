/*
 * Level picker driven by scrollerMode, whose index selects one of four modes: 0 scenario, 1 arena
 * challenge, 2 user-made (UGC) level, 3 Beneath save. LateUpdate polls the scrollers and refreshes
 * the visible widgets and detail panels; a UGC choice arrives through the static
 * FinalMenuUGCLevels.SelectedLevel and NewLevelSelected fields. GetLevelName and LoadLevel turn
 * the current scroller state into a scene name plus an arena or content id, and SetToCurrentLevel
 * does the reverse from GameManager.CurrentLevel. SelectUGCLevel and CloseSelectUGCLevel move
 * interactivity between this panel and the subscribed-levels panel.
 */
using System;
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.UI;

public class FinalMenuAnyLevelSelect : MonoBehaviour
{
	/// <summary>
	/// Scroller entries 0 to 3 map to the same level index, entry 4 also maps to level 3 (the night
	/// entry, per LevelIndexToLevelScrollerIndex), and any other value maps to 5. For example, 4
	/// gives 3.
	/// </summary>
	public static int LevelScrollerIndexToLevelIndex(int inIndex)
	{
		if (inIndex == 0)
		{
			return 0;
		}
		if (inIndex == 1)
		{
			return 1;
		}
		if (inIndex == 2)
		{
			return 2;
		}
		if (inIndex == 3)
		{
			return 3;
		}
		if (inIndex == 4)
		{
			return 3;
		}
		return 5;
	}

	/// <summary>
	/// Inverse of LevelScrollerIndexToLevelIndex: isNight only matters for level 3, choosing entry
	/// 3 or 4. Any other level index, including 4, gives 5. Round trip: entry 4 gives level 3, and
	/// level 3 with isNight true gives entry 4.
	/// </summary>
	public static int LevelIndexToLevelScrollerIndex(int inIndex, bool isNight)
	{
		if (inIndex == 0)
		{
			return 0;
		}
		if (inIndex == 1)
		{
			return 1;
		}
		if (inIndex == 2)
		{
			return 2;
		}
		if (inIndex == 3 && !isNight)
		{
			return 3;
		}
		if (inIndex == 3 && isNight)
		{
			return 4;
		}
		return 5;
	}

	private void OnEnable()
	{
		// previousMode is synced here so the next LateUpdate does not refresh a second time.
		this.previousMode = this.scrollerMode.index;
		this.SetVisibleButtons();
		// The UGC panel starts invisible and blocks no clicks, and the name label stays empty
		// until a selection arrives.
		this.subscribedUGCPanel.GetComponent<CanvasGroup>().alpha = 0f;
		this.subscribedUGCPanel.GetComponent<CanvasGroup>().interactable = false;
		this.subscribedUGCPanel.GetComponent<CanvasGroup>().blocksRaycasts = false;
		this.ugcLevelName.text = "";
		// Lines the UGC button up with the mode scroller's x position while keeping its own y.
		this.buttonUGC.GetComponent<RectTransform>().anchoredPosition = new Vector2(this.scrollerMode.GetComponent<RectTransform>().anchoredPosition.x, this.buttonUGC.GetComponent<RectTransform>().anchoredPosition.y);
	}

	private void LateUpdate()
	{
		// Mode changes are found by polling the scroller index each frame rather than by an event.
		if (this.previousMode != this.scrollerMode.index)
		{
			this.previousMode = this.scrollerMode.index;
			this.SetVisibleButtons();
		}
		// NewLevelSelected is consumed here exactly once. MenuElementUGCLevel.Play in select-only
		// mode and SetToCurrentLevel both set it, and clearing it after the label update stops
		// this branch from repeating.
		if (FinalMenuUGCLevels.NewLevelSelected)
		{
			if (this.ugcPanelShowing)
			{
				this.CloseSelectUGCLevel();
			}
			if (FinalMenuUGCLevels.SelectedLevel != null)
			{
				this.ugcLevelName.text = FinalMenuUGCLevels.SelectedLevel.title;
			}
			else
			{
				this.ugcLevelName.text = "";
			}
			FinalMenuUGCLevels.NewLevelSelected = false;
		}
		// Challenge and Beneath details are refreshed only while SteamManager.Initialized is true,
		// and Beneath details only for single player or a host. The previous* fields start at -1,
		// so index 0 still triggers the first setup.
		if (SteamManager.Initialized)
		{
			if (this.previousChallenge != this.scrollerChallenge.index)
			{
				this.previousChallenge = this.scrollerChallenge.index;
				this.SetupChallengeDetails(this.previousChallenge);
			}
			if (NetworkManager.IsSinglePlayerOrHost && this.previousBeneath != this.scrollerBeneathSaves.index)
			{
				this.previousBeneath = this.scrollerBeneathSaves.index;
				this.SetupBeneathDetails(this.previousBeneath);
			}
		}
	}

	public bool IsUGCLevel()
	{
		return this.scrollerMode.index == 2;
	}

	public string GetLevelName(out int arenaId, out ulong ugcId)
	{
		arenaId = -1;
		ugcId = 0UL;
		string result = null;
		// Mode 3 packs the current Beneath slot into ugcId. Bits 0 to 3 are boss flags (1 if
		// beaten at least once), bits 4 to 7 stay zero, bits 8 to 13 hold energy upgrades and bits
		// 14 and up hold shard upgrades. Example: 2 shards, 5 energy, bosses 1 and 3 beaten gives
		// 32768 + 1280 + 4 + 1 = 34053.
		if (this.scrollerMode.index == 3)
		{
			result = "BeneathHub";
			arenaId = 254;
			int beatenBoss1 = SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot].GetValue(Beneath.SavedValues.TimesBeatenBoss1).intValue.GetValue() > 0 ? 1 : 0;
			int beatenBoss2 = SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot].GetValue(Beneath.SavedValues.TimesBeatenBoss2).intValue.GetValue() > 0 ? 1 : 0;
			int beatenBoss3 = SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot].GetValue(Beneath.SavedValues.TimesBeatenBoss3).intValue.GetValue() > 0 ? 1 : 0;
			int beatenBoss4 = SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot].GetValue(Beneath.SavedValues.TimesBeatenBoss4).intValue.GetValue() > 0 ? 1 : 0;
			int numEnergyUpgrades = SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot].numEnergyUpgrades;
			int numShardUpgrades = SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot].numShardUpgrades;
			int reservedBits = 0;
			ugcId = (ulong)(numShardUpgrades << 14 | numEnergyUpgrades << 8 | reservedBits << 4 | beatenBoss4 << 3 | beatenBoss3 << 2 | beatenBoss2 << 1 | beatenBoss1);
		}
		else if (this.scrollerMode.index == 2)
		{
			// With no UGC selection the name stays "LevelEditorPlay" and ugcId stays 0; otherwise
			// the title and published file id are used.
			result = "LevelEditorPlay";
			if (FinalMenuUGCLevels.SelectedLevel != null)
			{
				ugcId = FinalMenuUGCLevels.SelectedLevel.publishedFileId.m_PublishedFileId;
				result = FinalMenuUGCLevels.SelectedLevel.title;
			}
		}
		else if (this.scrollerMode.index == 1)
		{
			// In arena mode the arena id is simply the challenge scroller index.
			result = "Arena";
			arenaId = this.scrollerChallenge.index;
		}
		else
		{
			// Any mode index other than 1, 2 or 3 is treated as a scenario.
			result = PaintTheTownRed.SceneNameFromLevelIndex(FinalMenuAnyLevelSelect.LevelScrollerIndexToLevelIndex(this.scrollerScenario.index));
		}
		return result;
	}

	public void SetToCurrentLevel()
	{
		DifficultyManager.GetMode();
		string currentLevel = GameManager.CurrentLevel;
		if (PaintTheTownRed.IsBeneath(currentLevel))
		{
			this.scrollerMode.Index = 3;
		}
		else if (PaintTheTownRed.IsArena(currentLevel))
		{
			this.scrollerMode.Index = 1;
			// Only an in-range challenge index is applied; otherwise the challenge scroller keeps
			// its position.
			if (Arena.CurrentChallengeIndex >= 0 && Arena.CurrentChallengeIndex < this.scrollerChallenge.labels.Length)
			{
				this.scrollerChallenge.Index = Arena.CurrentChallengeIndex;
			}
		}
		else if (PaintTheTownRed.IsScenario(currentLevel))
		{
			this.scrollerMode.Index = 0;
			bool isNight;
			int scenarioIndex = PaintTheTownRed.LevelIndexFromSceneName(currentLevel, out isNight);
			this.scrollerScenario.Index = FinalMenuAnyLevelSelect.LevelIndexToLevelScrollerIndex(scenarioIndex, isNight);
		}
		else
		{
			// Any level that is not Beneath, arena or scenario is treated as UGC. Setting
			// NewLevelSelected makes LateUpdate fill in the name label.
			this.scrollerMode.Index = 2;
			FinalMenuUGCLevels.SelectedLevel = GameManager.LastPlayedUGCLevel;
			FinalMenuUGCLevels.NewLevelSelected = true;
		}
		// Widgets are refreshed now instead of waiting for LateUpdate to notice the mode change.
		this.SetVisibleButtons();
	}

	public void LoadLevel()
	{
		// Only a multiplayer host acts here; for anyone else this method does nothing.
		if (NetworkManager.IsMultiplayerAndHost)
		{
			DifficultyManager.SetMode(true);
			int arenaIndex = -1;
			string levelName = null;
			// UGC mode with no selected level loads nothing and sends no session info.
			if (this.scrollerMode.index == 2)
			{
				arenaIndex = -1;
				levelName = null;
				if (FinalMenuUGCLevels.SelectedLevel != null)
				{
					levelName = FinalMenuUGCLevels.SelectedLevel.title;
					// The session gets the UGC title with levelInfo -1 before PlayUGCLevel starts
					// the level.
					ServerListManager.thisServer.levelName = levelName;
					ServerListManager.thisServer.levelInfo = -1;
					NetworkManager.SendSessionInfo();
					GameManager.PlayUGCLevel(FinalMenuUGCLevels.SelectedLevel);
					return;
				}
			}
			else
			{
				if (this.scrollerMode.index == 0)
				{
					arenaIndex = -1;
					levelName = PaintTheTownRed.GetLevelName(FinalMenuAnyLevelSelect.LevelScrollerIndexToLevelIndex(this.scrollerScenario.index));
				}
				else if (this.scrollerMode.index == 1)
				{
					arenaIndex = this.scrollerChallenge.index;
					levelName = "Arena";
				}
				else if (this.scrollerMode.index == 3)
				{
					arenaIndex = -1;
					levelName = "BeneathHub";
				}
				// Recomputed on every non-UGC load from the scenario scroller, so it is true only
				// when entry 4 is chosen.
				PaintTheTownRed.PirateCoveNight = (this.scrollerScenario.index == 4);
				// The server entry is updated and sent before GameManager.LoadLevel, so clients
				// receive the level name and arena index first.
				ServerListManager.thisServer.levelName = levelName;
				ServerListManager.thisServer.levelInfo = arenaIndex;
				NetworkManager.SendSessionInfo();
				DifficultyManager.GetMode();
				GameManager.LoadLevel(levelName, false, arenaIndex, 0UL);
			}
		}
	}

	private void SetVisibleButtons()
	{
		// Each mode shows only its own widgets; Beneath details are hidden through alpha instead
		// of SetActive.
		this.scrollerScenario.gameObject.SetActive(this.scrollerMode.index == 0);
		this.scrollerChallenge.gameObject.SetActive(this.scrollerMode.index == 1);
		this.challengeDetails.gameObject.SetActive(this.scrollerMode.index == 1);
		this.buttonUGC.gameObject.SetActive(this.scrollerMode.index == 2);
		this.ugcLevelName.gameObject.SetActive(this.scrollerMode.index == 2);
		this.scrollerBeneathSaves.gameObject.SetActive(this.scrollerMode.index == 3);
		this.beneathDetailsCanvasGroup.alpha = ((this.scrollerMode.index == 3) ? 1f : 0f);
	}

	private void SetupChallengeDetails(int challengeIndex)
	{
		this.challengeDetails.challengeIndex = challengeIndex;
		this.challengeDetails.Setup();
	}

	private void SetupBeneathDetails(int beneathSave)
	{
		// Save scroller entries map to slots offset by 3 (entry 0 is slot 3). Beneath.progression
		// is also pointed at that slot, so choosing a save changes the active slot for other code.
		SaveManager.CurrentBeneathSlot = beneathSave + 3;
		Beneath.progression = SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot];
		// A boss shows its unbeaten icon when its count is zero or less, and the beaten icon
		// otherwise; both arrays need at least four entries.
		this.bossesUnbeaten[0].enabled = (SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot].GetValue(Beneath.SavedValues.TimesBeatenBoss1).intValue.GetValue() <= 0);
		this.bossesUnbeaten[1].enabled = (SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot].GetValue(Beneath.SavedValues.TimesBeatenBoss2).intValue.GetValue() <= 0);
		this.bossesUnbeaten[2].enabled = (SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot].GetValue(Beneath.SavedValues.TimesBeatenBoss3).intValue.GetValue() <= 0);
		this.bossesUnbeaten[3].enabled = (SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot].GetValue(Beneath.SavedValues.TimesBeatenBoss4).intValue.GetValue() <= 0);
		this.bossesBeaten[0].enabled = !this.bossesUnbeaten[0].enabled;
		this.bossesBeaten[1].enabled = !this.bossesUnbeaten[1].enabled;
		this.bossesBeaten[2].enabled = !this.bossesUnbeaten[2].enabled;
		this.bossesBeaten[3].enabled = !this.bossesUnbeaten[3].enabled;
		// Shows the slot's upgrade counts against fixed totals.
		this.beneathEnergyUpgrades.text = SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot].numEnergyUpgrades.ToString() + "/46";
		this.beneathShardUpgrades.text = SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot].numShardUpgrades.ToString() + "/21";
	}

	[SkipRename]
	public void SelectUGCLevel()
	{
		this.ugcPanelShowing = true;
		// The parent panel stops taking input while the UGC panel is open; CloseSelectUGCLevel
		// gives it back.
		base.transform.parent.GetComponent<CanvasGroup>().interactable = false;
		this.subscribedUGCPanel.GetComponent<CanvasGroup>().alpha = 1f;
		this.subscribedUGCPanel.GetComponent<CanvasGroup>().interactable = true;
		this.subscribedUGCPanel.GetComponent<CanvasGroup>().blocksRaycasts = true;
		this.subscribedUGCPanel.GetComponent<FinalMenuTransition>().TransitionOn();
		// The multiplayer back button is optional and hidden only when it is assigned.
		if (this.multiplayerMenuBackButtonCanvasGroup)
		{
			this.multiplayerMenuBackButtonCanvasGroup.alpha = 0f;
			this.multiplayerMenuBackButtonCanvasGroup.interactable = false;
			this.multiplayerMenuBackButtonCanvasGroup.blocksRaycasts = false;
		}
		// Gives controller focus to the first scroller button inside the UGC panel.
		FinalMenuScrollerButton componentInChildren = this.subscribedUGCPanel.GetComponentInChildren<FinalMenuScrollerButton>();
		if (componentInChildren)
		{
			InputSystem.SelectUIObject(componentInChildren.gameObject);
		}
	}

	[SkipRename]
	public void CloseSelectUGCLevel()
	{
		this.ugcPanelShowing = false;
		base.transform.parent.GetComponent<CanvasGroup>().interactable = true;
		this.subscribedUGCPanel.GetComponent<CanvasGroup>().interactable = false;
		this.subscribedUGCPanel.GetComponent<CanvasGroup>().blocksRaycasts = false;
		this.subscribedUGCPanel.GetComponent<FinalMenuTransition>().TransitionOff();
		if (this.multiplayerMenuBackButtonCanvasGroup)
		{
			this.multiplayerMenuBackButtonCanvasGroup.alpha = 1f;
			this.multiplayerMenuBackButtonCanvasGroup.interactable = true;
			this.multiplayerMenuBackButtonCanvasGroup.blocksRaycasts = true;
		}
		// Focus returns to the UGC button so controller navigation carries on from where the panel
		// was opened.
		InputSystem.SelectUIObject(this.buttonUGC.gameObject);
	}

	/// <summary>
	/// -1 means no value seen yet, so the first comparison with a real index always counts as a
	/// change.
	/// </summary>
	private int previousMode = -1;

	private int previousScenario = -1;

	private int previousChallenge = -1;

	private int previousBeneath = -1;

	public FinalMenuScrollerButton scrollerMode;

	public FinalMenuScrollerButton scrollerScenario;

	public FinalMenuScrollerButton scrollerChallenge;

	public FinalMenuScrollerButton scrollerBeneathSaves;

	public ChallengeOption challengeDetails;

	public FinalMenuStandardButton buttonUGC;

	public Text ugcLevelName;

	public CanvasGroup beneathDetailsCanvasGroup;

	public Image[] bossesUnbeaten;

	public Image[] bossesBeaten;

	public Text beneathEnergyUpgrades;

	public Text beneathShardUpgrades;

	public GameObject subscribedUGCPanel;

	/// <summary>
	/// Runtime-only flag; LateUpdate reads it to decide whether a new selection should close the
	/// panel.
	/// </summary>
	[NonSerialized]
	public bool ugcPanelShowing;

	public CanvasGroup multiplayerMenuBackButtonCanvasGroup;
}
