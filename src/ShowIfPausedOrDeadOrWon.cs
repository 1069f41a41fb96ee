using UnityEngine;

public class ShowIfPausedOrDeadOrWon : MonoBehaviour
{
	public CanvasGroup canvasGroup;
	public bool controllerOnly = true;

	#if !PTTR_PAID_ONLY
	public void Update()
	{
		bool show = (GameManager.Paused || GameManager.HasWon || GameManager.IsDead) && (!controllerOnly || InputSystem.ControllerFocused);
		if(canvasGroup.alpha == 0f && show)
		{
			canvasGroup.alpha = 1f;
		}
		else if(canvasGroup.alpha == 1f && !show)
		{
			canvasGroup.alpha = 0f;
		}
	}
	#endif
}
