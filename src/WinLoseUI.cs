/*
 * Drives the end-of-level panel that appears once players have won or all died, outside arena
 * mode. LateUpdate polls the game state each frame; on the first such frame it records showTime,
 * shows stats, makes the CanvasGroup visible and picks which buttons exist and which gets focus
 * for single player, multiplayer host or client. The button handlers only act while the group's
 * alpha is above zero, so they rely on OnEnable having cached the CanvasGroup.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class WinLoseUI : MonoBehaviour
{
	private const string ButtonText_ReturnToEditor = "RETURN TO EDITOR";

	public GameObject firstOption;

	public Text winText;

	public Text loseText;

	private CanvasGroup canvasGroup;

	public GameObject restartButton;

	public GameObject nextLevelButton;

	public FinalMenuStandardButton returnToMenuText;

	public Dropdown levelDropdown;

	public GameObject[] multiplayerObjects;

	private const float SinglePlayerHeight = 280f;
	private const float MultiplayerHeight = 450f;

	private bool showing;

	private float showTime;
	
	public FinalMenuAnyLevelSelect anyLevelSelect;

	private void OnEnable()
	{
		// Cached here and read by every handler below, so this object must carry a CanvasGroup.
		canvasGroup = GetComponent<CanvasGroup>();
		
		if (!anyLevelSelect)
			anyLevelSelect = GetComponentInChildren<FinalMenuAnyLevelSelect>();

		if (GameManager.IsUGC && LevelEditor.TestingLevel)
		{
			returnToMenuText.Label = LocalisationManager.Translate("RETURN TO EDITOR");
		}

		// In the Beneath modes the panel removes its own GameObject, so none of the end-of-level
		// logic runs there.
		if (GameManager.IsBeneath || GameManager.IsBeneathHub)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	private void LateUpdate()
	{
		if (GameManager.DeadOrWon && !GameManager.IsArena)
		{
			// showing is set here and never cleared in this class, so this setup runs at most once
			// per instance.
			if (!showing)
			{
				showTime = Time.unscaledTime;
				showing = true;
				if (GameManager.IsEndlessArena)
				{
					GetComponent<EndOfLevelStats>().ShowStats(-1f);
				}
				else
				{
					GetComponent<EndOfLevelStats>().ShowStats(-1f);
				}
				ShowGroup();

				if (NetworkManager.IsMultiplayerAndHost)
				{
					anyLevelSelect.SetToCurrentLevel();
					
					restartButton.SetActive(false);
					nextLevelButton.SetActive(true);
					
					InputSystem.SelectUIObject(anyLevelSelect.scrollerMode.gameObject);
				}
				else if (NetworkManager.IsMultiplayerAndNotHost)
				{
					restartButton.SetActive(false);
					nextLevelButton.SetActive(false);
					InputSystem.SelectUIObject(returnToMenuText.gameObject);
				}
				else
				{
					restartButton.SetActive(true);
					nextLevelButton.SetActive(false);
					InputSystem.SelectUIObject(restartButton);
				}
				winText.enabled = GameManager.HasWon;
				loseText.enabled = GameManager.AllDead;
			}
			// Re-checked every frame for the host: the button hides only when the scroller index
			// is 2 and no UGC level is selected; at index 0 it always shows.
			if (NetworkManager.IsMultiplayerAndHost)
			{
				nextLevelButton.SetActive(anyLevelSelect.scrollerMode.index != 2 || FinalMenuUGCLevels.SelectedLevel != null);
			}
		}
		else
		{
			// HideGroup returns early when alpha is already zero.
			HideGroup();
		}
	}

    [Beebyte.Obfuscator.SkipRenameAttribute]
	public void RestartLevel()
	{
		// Ignores clicks while hidden; a multiplayer client matches neither branch and nothing
		// happens.
		if (canvasGroup.alpha > 0f)
		{
			if (NetworkManager.IsMultiplayerAndHost)
			{
				anyLevelSelect.LoadLevel();
				return;
			}
			if (NetworkManager.IsSinglePlayer)
			{
				GameManager.RestartLevel();
			}
		}
	}

    [Beebyte.Obfuscator.SkipRenameAttribute]
	public void ResturnToMenu()
	{
		// The half-second guard ignores input right after the panel appears, e.g. shown at 10.0s,
		// accepted only after 10.5s.
		if (canvasGroup.alpha > 0f && showTime < Time.unscaledTime - 0.5f)
		{
			// A level-editor playtest strips these two modifiers before returning to the editor.
			if (LevelEditor.TestingLevel && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "LevelEditorPlay")
			{
				LevelModifiers.RemoveModifier(LevelModifiers.Modifier.WeakEnemies);
				LevelModifiers.RemoveModifier(LevelModifiers.Modifier.UnlimitedPower);
				GameManager.LoadLevelEditor();
			}
			else
			{
				GameManager.LoadMenu(true, false);
			}
		}
	}

	private void HideGroup()
	{
		if (canvasGroup.alpha > 0f)
		{
			canvasGroup.alpha = 0f;
			canvasGroup.blocksRaycasts = false;
			canvasGroup.interactable = false;
		}
	}

	private void ShowGroup()
	{
		if (canvasGroup.alpha < 1f)
		{
			canvasGroup.alpha = 1f;
			canvasGroup.blocksRaycasts = true;
			canvasGroup.interactable = true;
			// Only the height changes: 450 for the host with multiplayer objects active, 280
			// otherwise with them deactivated; the width is kept.
			if (NetworkManager.IsMultiplayerAndHost)
			{
				ObjectUtils.ActivateGameobjects(multiplayerObjects);
				RectTransform panelRect = GetComponent<RectTransform>();
				Vector2 sizeDelta = panelRect.sizeDelta;
				sizeDelta.y = MultiplayerHeight;
				panelRect.sizeDelta = sizeDelta;
			}
			else
			{
				ObjectUtils.DeactivateGameobjects(multiplayerObjects);
				RectTransform panelRect = GetComponent<RectTransform>();
				Vector2 sizeDelta = panelRect.sizeDelta;
				sizeDelta.y = SinglePlayerHeight;
				panelRect.sizeDelta = sizeDelta;
			}
		}
	}
}
