/*
 * Each frame, shows or hides a CanvasGroup based on GameManager.Paused. It is visible while
 * paused, or while unpaused when hideWhenPaused is set, and can optionally toggle interactable and
 * raycast blocking as well.
 */
using Rewired;
using UnityEngine;

public class PauseBasedVisibility : MonoBehaviour
{
	private void OnEnable()
	{
		// Without a CanvasGroup the component disables itself, so Update cannot dereference a
		// missing group.
		if (this.canvasGroup == null)
		{
			base.enabled = false;
		}
	}

	private void Update()
	{
		if (this.hideWhenPaused ? (!GameManager.Paused) : GameManager.Paused)
		{
			this.canvasGroup.alpha = 1f;
			if (this.setInteractable)
			{
				this.canvasGroup.interactable = true;
			}
			if (this.setBlocksRaycast)
			{
				this.canvasGroup.blocksRaycasts = true;
			}
		}
		else
		{
			this.canvasGroup.alpha = 0f;
			if (this.setInteractable)
			{
				this.canvasGroup.interactable = false;
			}
			if (this.setBlocksRaycast)
			{
				this.canvasGroup.blocksRaycasts = false;
			}
		}
	}

	public CanvasGroup canvasGroup;
	public bool hideWhenPaused;
	public bool setInteractable;
	public bool setBlocksRaycast;
}
