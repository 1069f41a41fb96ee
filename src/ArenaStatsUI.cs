/*
 * Runs the end-of-wave stats panel in arena play. It picks which menu buttons are active from the
 * match state and the network role, shows or hides the panel through its CanvasGroup, and sends
 * button presses to wave, level and menu actions. OnEnable sets a first button layout from
 * GameManager.AllDead. Show later rebuilds the layout from its two flags, asks EndOfArenaWaveStats
 * for the numbers, reveals the group and focuses one button. NextWave and ResturnToMenu check the
 * group's alpha, so they do nothing after Hide.
 */
using UnityEngine; // MonoBehaviour, GameObject, CanvasGroup, RectTransform
using UnityEngine.UI; // Text
using Beebyte.Obfuscator; // SkipRename

public class ArenaStatsUI : MonoBehaviour
{
	public GameObject firstOption;
	public GameObject nextWaveButton;
	public GameObject nextLevelButton;
	public GameObject quitToMenuButton;
	public GameObject restartChallengeButton;
	public GameObject returnToMenuButton;
	public GameObject returnToMenuWonButton;
	public FinalMenuAnyLevelSelect anyLevelSelect;
	public GameObject[] multiplayerObjects;
	
	/// <summary>
	/// Panel heights that ShowGroup applies to the RectTransform: the taller one when the host sees
	/// the multiplayer level options, the shorter one in every other case.
	/// </summary>
	private const float SinglePlayerHeight = 180f;
	private const float MultiplayerHeight = 340f;
	
	public Text statsLeftText;
	
	private CanvasGroup canvasGroup;
	private bool showing;
	/// <summary>
	/// Unscaled time of the last Show call; ResturnToMenu ignores presses within 0.5 seconds of it.
	/// </summary>
	private float showTime;
	
	private void OnEnable()
	{
		this.nextWaveButton.SetActive(!GameManager.AllDead && NetworkManager.IsSinglePlayerOrHost);
		this.quitToMenuButton.SetActive(!GameManager.AllDead);
		this.restartChallengeButton.SetActive(GameManager.AllDead && NetworkManager.IsSinglePlayer);
		this.anyLevelSelect.gameObject.SetActive(GameManager.AllDead && NetworkManager.IsMultiplayerAndHost);
		this.nextLevelButton.SetActive(GameManager.AllDead && NetworkManager.IsMultiplayerAndHost);
		this.returnToMenuButton.SetActive(GameManager.AllDead);
		this.returnToMenuWonButton.SetActive(false);
		
		this.canvasGroup = this.GetComponent<CanvasGroup>();
		
		this.statsLeftText.text = LocalisationManager.Translate("WAVE TIME") + ":\n" + LocalisationManager.Translate("TOTAL TIME") + ":";
	}
	
	private void OnDisable()
	{
	}
	
	/// <summary>
	/// Argument 'endChallenge' is true when the challenge is over
	/// Argument 'wonChallenge' is true when the challenge was completed
	/// </summary>
	public void Show(bool endChallenge, bool wonChallenge)
	{
		this.showTime = Time.unscaledTime;
		this.showing = true;
		
		// Only a single player or the host can count the challenge as won. A client with
		// wonChallenge true is handled as not won, so it gets the client buttons.
		wonChallenge = NetworkManager.IsSinglePlayerOrHost && wonChallenge;
		
		this.nextWaveButton.SetActive(!wonChallenge && !endChallenge && NetworkManager.IsSinglePlayerOrHost);
		this.quitToMenuButton.SetActive(!wonChallenge && !endChallenge);
		this.restartChallengeButton.SetActive(!wonChallenge && endChallenge && NetworkManager.IsSinglePlayer);
		this.anyLevelSelect.gameObject.SetActive(!wonChallenge && endChallenge && NetworkManager.IsMultiplayerAndHost);
		this.nextLevelButton.SetActive((wonChallenge || endChallenge) && NetworkManager.IsMultiplayerAndHost);
		// Return to menu shows in three cases: a single player whose challenge ended without a
		// win, the host at any finish (won or ended), or a client once the challenge ended.
		// Example: a host with wonChallenge true and endChallenge false still gets it through the
		// middle term.
		this.returnToMenuButton.SetActive((!wonChallenge && endChallenge && NetworkManager.IsSinglePlayer) || ((wonChallenge || endChallenge) && NetworkManager.IsMultiplayerAndHost) || (endChallenge && NetworkManager.IsMultiplayerAndNotHost));
		this.returnToMenuWonButton.SetActive(wonChallenge && NetworkManager.IsSinglePlayer);
		
		this.GetComponent<EndOfArenaWaveStats>().ShowStats();
		
		this.ShowGroup(endChallenge);
		
		// Select the most relevant option
		if (wonChallenge)
		{
			InputSystem.SelectUIObject(this.returnToMenuWonButton);
			return;
		}
		
		// On an ended challenge the host's focus goes to the level picker's scroller so a level
		// can be chosen; otherwise it goes to the next wave button.
		if (NetworkManager.IsMultiplayerAndHost)
		{
			if (endChallenge)
			{
				InputSystem.SelectUIObject(this.anyLevelSelect.scrollerMode.gameObject);
				return;
			}
			
			InputSystem.SelectUIObject(this.nextWaveButton);
			return;
		}
		
		if (NetworkManager.IsMultiplayerAndNotHost)
		{
			InputSystem.SelectUIObject(endChallenge ? this.returnToMenuButton : this.quitToMenuButton);
			return;
		}
		
		if (!endChallenge)
		{
			InputSystem.SelectUIObject(this.nextWaveButton);
			return;
		}
		
		InputSystem.SelectUIObject(this.restartChallengeButton);
	}
	
	public void Hide()
	{
		this.HideGroup();
		this.showing = false;
	}
	
	[SkipRename]
	public void RestartChallenge()
	{
		// The host restarts by loading the level chosen in the level selector, and a single player
		// reloads the current level. A client does nothing here.
		if (NetworkManager.IsMultiplayerAndHost)
		{
			this.anyLevelSelect.LoadLevel();
			return;
		}
		
		if (NetworkManager.IsSinglePlayer)
			GameManager.RestartLevel();
	}
	
	[SkipRename]
	public void NextWave()
	{
		if (this.canvasGroup.alpha > 0f && NetworkManager.IsSinglePlayerOrHost)
			FindObjectOfType<Arena>().BeginNextWave();
	}
	
	[SkipRename]
	public void ResturnToMenu()
	{
		if (this.canvasGroup.alpha > 0f && this.showTime < Time.unscaledTime - 0.5f)
			GameManager.LoadMenu(true, false);
	}
	
	private void HideGroup()
	{
		if (this.canvasGroup.alpha > 0f)
		{
			this.canvasGroup.alpha = 0f;
			this.canvasGroup.blocksRaycasts = false;
			this.canvasGroup.interactable = false;
		}
	}
	
	private void ShowGroup(bool showLevelOptions)
	{
		// Skipped when the panel is already fully visible, so the level selector reset and the
		// height choice only happen on the first Show after a hide.
		if (this.canvasGroup.alpha < 1f)
		{
			this.anyLevelSelect.SetToCurrentLevel();
			
			this.canvasGroup.alpha = 1f;
			this.canvasGroup.blocksRaycasts = true;
			this.canvasGroup.interactable = true;
			
			RectTransform rectTransform = this.GetComponent<RectTransform>();
			Vector2 size = rectTransform.sizeDelta;
			
			if (NetworkManager.IsMultiplayerAndHost && showLevelOptions)
			{
				ObjectUtils.ActivateGameobjects(this.multiplayerObjects);
				size.y = MultiplayerHeight;
				rectTransform.sizeDelta = size;
				return;
			}
			
			ObjectUtils.DeactivateGameobjects(this.multiplayerObjects);
			size.y = SinglePlayerHeight;
			rectTransform.sizeDelta = size;
		}
	}
}
