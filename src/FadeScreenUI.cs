/*
 * Shows the shared FadeScreen fade as a full-screen image. Each LateUpdate first sets the canvas
 * sort order by game mode. Then, when FadeValue has changed or a white overlay is returning to
 * black, it updates the image colour and alpha and turns the canvas on or off. DoWhite survives
 * only in the beneath modes while not all players are dead, and ReturnToBlack darkens a white
 * overlay to black.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FadeScreenUI : MonoBehaviour
{
	private void LateUpdate()
	{
		if (GameManager.IsBeneath || GameManager.IsBeneathHub)
		{
			if (GameManager.AllDead)
			{
				FadeScreenUI.DoWhite = false;
			}
			if (this.canvas.sortingOrder != -11)
			{
				this.canvas.sortingOrder = -11;
			}
		}
		else if (GameManager.IsArena)
		{
			FadeScreenUI.DoWhite = false;
			if (this.canvas.sortingOrder != -1)
			{
				this.canvas.sortingOrder = -1;
			}
		}
		else
		{
			FadeScreenUI.DoWhite = false;
			if (this.canvas.sortingOrder != 1000)
			{
				this.canvas.sortingOrder = 1000;
			}
		}
		if (FadeScreen.FadeValue != this.fadeScreenValue || (FadeScreenUI.DoWhite && FadeScreenUI.ReturnToBlack))
		{
			if (FadeScreenUI.DoWhite && FadeScreenUI.ReturnToBlack)
			{
				// RGB drops by 3 per second, so full white reaches black in about a third of a
				// second, which ends white mode.
				this.imageColour.r = this.imageColour.r - Time.deltaTime * 3f;
				this.imageColour.g = this.imageColour.g - Time.deltaTime * 3f;
				this.imageColour.b = this.imageColour.b - Time.deltaTime * 3f;
				if (this.imageColour.b <= 0f)
				{
					this.imageColour.r = 0f;
					this.imageColour.g = 0f;
					this.imageColour.b = 0f;
					FadeScreenUI.DoWhite = false;
					this.doingWhite = false;
				}
			}
			else if (FadeScreenUI.DoWhite != this.doingWhite)
			{
				if (FadeScreenUI.DoWhite)
				{
					this.imageColour = FadeScreenUI.ColourWhite;
				}
				else
				{
					this.imageColour = FadeScreenUI.ColourBlack;
				}
				this.doingWhite = FadeScreenUI.DoWhite;
			}
			// The canvas is switched on only if the fade was at zero before this update, and
			// switched off again if the new value is zero or below.
			if (this.fadeScreenValue <= 0f)
			{
				this.canvas.enabled = true;
				this.blackImage.enabled = true;
			}
			this.fadeScreenValue = FadeScreen.FadeValue;
			this.imageColour.a = PrideTor.SmoothStep(0f, 1f, this.fadeScreenValue);
			this.blackImage.color = this.imageColour;
			if (this.fadeScreenValue <= 0f)
			{
				this.blackImage.enabled = false;
				this.canvas.enabled = false;
			}
		}
	}

	public static void ChangeToBlack()
	{
		FadeScreenUI.DoWhite = false;
		FadeScreenUI fadeScreenUI = UnityEngine.Object.FindObjectOfType<FadeScreenUI>();
		if (fadeScreenUI)
		{
			// The alpha is kept so that switching to black does not change how far the fade has
			// gone.
			float alpha = fadeScreenUI.imageColour.a;
			fadeScreenUI.imageColour = FadeScreenUI.ColourBlack;
			fadeScreenUI.imageColour.a = alpha;
			fadeScreenUI.blackImage.color = fadeScreenUI.imageColour;
		}
	}

	public static bool DoWhite = false;

	public static bool ReturnToBlack = false;

	private static Color ColourWhite = new Color(1f, 1f, 1f, 0f);

	private static Color ColourBlack = new Color(0f, 0f, 0f, 0f);

	private Color imageColour = new Color(0f, 0f, 0f, 0f);

	public Canvas canvas;

	public Image blackImage;

	private bool doingWhite;

	private float fadeScreenValue;
}
