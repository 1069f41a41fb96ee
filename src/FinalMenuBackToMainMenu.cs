/*
 * Handles backing out of a final-menu page. While its FinalMenuTransition shows, a UI cancel press
 * closes the open UGC panel if there is one and otherwise runs DoClose, with a back sound either
 * way; the press is ignored while a popup blocks input. DoClose picks its close action from the
 * inspector flags.
 */
using UnityEngine;
using Beebyte.Obfuscator;

public class FinalMenuBackToMainMenu : MonoBehaviour {

	private FinalMenuTransition transition;

	public bool closeModifiers;
	public bool disconnectIfMP;
	public FinalMenuTransition closeFirstIfOpen;
    public FinalMenuAnyLevelSelect closeMPUGCIfOpen;

    private void OnEnable()
	{
		transition = GetComponent<FinalMenuTransition>();
	}

	void Update()
	{
		// This is written every frame from this page's showing state.
		GamepadBackButton.AllowBackButton = transition.Showing;
		
		if(transition.Showing && InputSystem.GetButtonDown(InputSystem.ActionUICancel) && !InputSystem.IsPopupPreventingInput())
		{
            if(closeMPUGCIfOpen && closeMPUGCIfOpen.ugcPanelShowing)
            {
                closeMPUGCIfOpen.CloseSelectUGCLevel();
                FinalMenu.BackSound();
            }
            else
            {
                DoClose();
                FinalMenu.BackSound();
            }
		}
	}

	[SkipRename]
	public void DoClose()
	{
		// With closeModifiers set, an interactable modifiers group is closed first. The main menu
		// is shown only when that group is absent or not interactable.
		if(closeModifiers)
		{
			FinalMenuScenarios finalMenuScenarios = FindObjectOfType<FinalMenuScenarios>();
			if(finalMenuScenarios && finalMenuScenarios.modifiersGroup && finalMenuScenarios.modifiersGroup.interactable)
			{
				finalMenuScenarios.CloseModifiers();
			}
			else
			{
				FinalMenuMainMenu finalMenuMainMenu = FindObjectOfType<FinalMenuMainMenu>();
				if(finalMenuMainMenu)
				{
					finalMenuMainMenu.Show();
					return;
				}
			}
		}
		else
		{
			// The secondary panel is hidden at once through its CanvasGroup before its transition
			// starts, and this page stays open.
			if(closeFirstIfOpen != null && closeFirstIfOpen.Showing)
			{
				CanvasGroup cg = closeFirstIfOpen.GetComponent<CanvasGroup>();
				if(cg)
				{
					cg.alpha = 0;
					cg.interactable = false;
					cg.blocksRaycasts = false;
				}
				closeFirstIfOpen.TransitionOff();
			}
			else
			{
				if(disconnectIfMP)
				{
					// In multiplayer this branch only requests a disconnect and does not show the
					// main menu.
					if(NetworkManager.IsMultiplayer)
					{
						NetworkManager.Instance.Disconnect();
					}
					else
					{
						FinalMenuMainMenu finalMenuMainMenu = FindObjectOfType<FinalMenuMainMenu>();
						if(finalMenuMainMenu)
						{
							finalMenuMainMenu.Show();
						}
					}
				}
				else
				{
					FinalMenuMainMenu finalMenuMainMenu = FindObjectOfType<FinalMenuMainMenu>();
					if(finalMenuMainMenu)
					{
						finalMenuMainMenu.Show();
					}
				}
			}
		}
	}
}
