/*
 * Controls HUD visibility in LateUpdate. While paused, dead or on the upgrade screen it keeps a
 * menu element selected. It hides the HUD on death or win, and in the arena before combat starts
 * or after it ends. Otherwise it sets alpha from the screen fade and the HUD opacity setting.
 */
using UnityEngine;

public class GameHUD : MonoBehaviour
{
    private bool isShowing = true;
    private CanvasGroup canvasGroup;
    private void OnEnable()
    {
        this.canvasGroup = GetComponent<CanvasGroup>();
    }

    private void LateUpdate()
    {
        if (GameManager.Paused || GameManager.IsDead || PersistentUpgradeUI.Show)
        {
            if (InputSystem.SelectedUIObject() == null || FinalMenuSelectElement.RequireCheck)
            {
                FinalMenuSelectElement.SelectElement();
            }
        }
        // The hide and show branches fire only on a change of state, tracked by isShowing; the
        // show test is the exact negation of the hide test.
        if (isShowing && (GameManager.DeadOrWon || GameManager.IsArena && (GameManager.ArenaEnd || !Arena.CombatStarted)))
        {
            this.canvasGroup.alpha = 0f;
            isShowing = false;
        }
        else if (isShowing == false && GameManager.DeadOrWon == false && (GameManager.IsArena == false || GameManager.ArenaEnd == false && Arena.CombatStarted))
        {
            this.canvasGroup.alpha = 1f;
            isShowing = true;
        }

        if(isShowing)
        {
            float fadeValue = Mathf.Clamp(FadeScreen.FadeValue, 0f, 0.5f) * 2f;
            // Fade values from 0 to 0.5 map to 0 to 1. A fade of 0.25 gives (1 - 0.5)^2 = 0.25
            // times the opacity setting, and a fade of 0.5 or more gives 0. This also replaces the
            // 1 set just above in the same frame.
            this.canvasGroup.alpha = Mathf.Pow(1f - fadeValue, 2f) * SettingsManager.GetFloat(SettingsManager.SettingKeys.HUDOpacity);
        }
    }
}
