/*
 * Shows on-screen control hints in two texts. The first lists context actions: weapon attacks, the
 * highlighted button or weapon, the class ability and the power. The second lists general moves
 * and fades out shortly after a level starts. The on/off choice is persisted through
 * SettingsManager as 1 or 0. Update copies player state into fields such as playerHasWeapon and
 * powerAvailable, and rebuilds the first text only when one of them changes. SetControlsText and
 * SetControlsText2 build their strings from those stored fields, not from the player. While
 * paused, both texts stay up at reduced alpha.
 */
using System;
using System.Collections;
using System.Text;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ControlsHelp : MonoBehaviour
{
	public CanvasGroup canvasGroup;

	public TextMeshProUGUI controlTextTM;

	public TextMeshProUGUI controlText2TM;

	private Color colour = new Color(1f, 1f, 1f, 1f);

	public const string ControlsHelpSetting = "ControlsHelp";

	private const string Delimiter = " - ";

	private const string TextThrow = "THROW (HOLD TO CHARGE)";

	private const string TextDrop = "DROP WEAPON";

	private const string TextPickUp = "PICK UP WEAPON";

	private const string TextPressButton = "PRESS BUTTON";

	private const string TextPower = "USE POWER";

	private const string TextKick = "KICK";

	private const string TextThrust = "THRUST (TAP)";

	private const string TextSwing = "SWING (HOLD)";

	private const string TextBlock = "BLOCK";

	private const string TextJump = "JUMP";

	private const string TextCrouch = "CROUCH";

	private const string TextRun = "RUN";

	private const string NewLine = "\n";

	private const string DPad = "DPAD";

	private const float Text2StartShowTime = 8f;

	private const float Text2FadeTime = 1.5f;

	private const float Text2FadeTimeRecip = 0.6666667f;

	private static bool _ShowControlsHelp;

	private bool powerAvailable;

	private bool playerHasWeapon;

	private bool wasPaused;

	private float timeSincePaused;

	private int prevNumKicks;

	private bool wasControllerFocused;

	private bool wasButtonHighlighted;

	private bool wasWeaponHighlighted;

	public static bool ShowControlsHelpActual => _ShowControlsHelp;

	/// <summary>
	/// Returns the stored flag only when not beneath the hub, so help is hidden there without
	/// changing the saved choice. ShowControlsHelpActual returns the stored flag alone.
	/// </summary>
	public static bool ShowControlsHelp
	{
		get
		{
			if (_ShowControlsHelp)
			{
				return !GameManager.IsBeneathHub;
			}
			return false;
		}
		set
		{
			_ShowControlsHelp = value;
		}
	}

	private void OnEnable()
	{
		// The setting is stored as an int, and only the value 1 turns help on.
		ShowControlsHelp = SettingsManager.GetInt(SettingsManager.SettingKeys.ControlsHelp) == 1;
		controlTextTM.enabled = ShowControlsHelp;
		controlText2TM.enabled = false;
		SetControlsText();
		SetControlsText2();
	}

	/// <summary>
	/// Rebuilds both texts twice after startup: first after at least 10 frames, then after at least
	/// 50 more. Each wait also lasts until the game is neither paused nor using menu controls, plus
	/// one extra frame.
	/// </summary>
	private IEnumerator Start()
	{
		int i = 0;
		while (i < 10 || GameManager.Paused || GameManager.UsingMenuControls)
		{
			yield return null;
			i++;
		}
		yield return null;
		SetControlsText();
		SetControlsText2();
		i = 0;
		while (i < 50 || GameManager.Paused || GameManager.UsingMenuControls)
		{
			yield return null;
			i++;
		}
		yield return null;
		SetControlsText();
		SetControlsText2();
	}

	public static void SetHelpVisibility(bool show)
	{
		ShowControlsHelp = show;
		// Saves the raw flag rather than ShowControlsHelp, so a call made beneath the hub still
		// stores the chosen value.
		SettingsManager.SaveSetting(SettingsManager.SettingKeys.ControlsHelp, (ShowControlsHelpActual ? 1 : 0));
	}

	private void Update()
	{
		// While paused, both texts show at canvas alpha 0.7 with the second text opaque. Resetting
		// timeSincePaused and setting wasPaused makes the texts rebuild, and the second text's
		// fade restart from full, once play resumes.
		if (GameManager.Paused)
		{
			timeSincePaused = 0f;
			wasPaused = true;
			if (!ShowControlsHelp)
			{
				canvasGroup.alpha = 0f;
				if (controlTextTM.enabled)
				{
					controlTextTM.enabled = false;
				}
				if (controlText2TM.enabled)
				{
					controlText2TM.enabled = false;
				}
			}
			else
			{
				canvasGroup.alpha = 0.7f;
				if (!controlTextTM.enabled)
				{
					controlTextTM.enabled = true;
				}
				if (!controlText2TM.enabled)
				{
					controlText2TM.enabled = true;
				}
				colour.a = 1f;
				controlText2TM.color = colour;
			}
		}
		else if (GameManager.IsBeneath)
		{
			canvasGroup.alpha = 0f;
			if (controlTextTM.enabled)
			{
				controlTextTM.enabled = false;
			}
			if (controlText2TM.enabled)
			{
				controlText2TM.enabled = false;
			}
		}
		else
		{
			if (ShowControlsHelp != controlTextTM.enabled)
			{
				controlTextTM.enabled = ShowControlsHelp;
			}
			if (ShowControlsHelp)
			{
				int numKicks = EntityManager.MainPlayer.numKicks;
				bool hasWeapon = EntityManager.MainPlayer.HasWeapon();
				// Power counts as available once the player's power reaches the requirement of the
				// class's first power.
				bool hasPowerAvailable = EntityManager.MainPlayer.power >= CharacterManager.player.playerClassObj.powers[0].powerRequirement;
				// Rebuilds only when a tracked value changes. Kicks trigger only when crossing
				// from below 2 to 2 or more: 1 to 2 does, 2 to 3 does not. That is the point where
				// SetControlsText drops the ability line. The fields are stored before the call
				// because SetControlsText reads them.
				if (hasPowerAvailable != powerAvailable || hasWeapon != playerHasWeapon || (prevNumKicks < 2 && numKicks >= 2) || wasButtonHighlighted != (EntityManager.HighlightedButton != null) || wasWeaponHighlighted != (EntityManager.HighlightedWeapon != null))
				{
					prevNumKicks = numKicks;
					playerHasWeapon = hasWeapon;
					wasButtonHighlighted = EntityManager.HighlightedButton != null;
					wasWeaponHighlighted = EntityManager.HighlightedWeapon != null;
					powerAvailable = hasPowerAvailable;
					SetControlsText();
				}
				else if (wasPaused || wasControllerFocused != InputSystem.ControllerFocused)
				{
					SetControlsText();
					SetControlsText2();
				}
			}
			wasPaused = false;
			if (ShowControlsHelp)
			{
				// For the first 8 s of level time the second text stays opaque and its fade clock
				// is held at 0. After that it fades over 1.5 s of unscaled time and is then
				// disabled.
				if (GameManager.LevelTime < Text2StartShowTime)
				{
					if (!controlText2TM.enabled)
					{
						controlText2TM.enabled = true;
					}
					colour.a = 1f;
					controlText2TM.color = colour;
					timeSincePaused = 0f;
				}
				else
				{
					timeSincePaused += Time.unscaledDeltaTime;
					if (timeSincePaused < Text2FadeTime)
					{
						if (!controlText2TM.enabled)
						{
							controlText2TM.enabled = true;
						}
						// Quadratic fade over 1.5 s of unscaled time: at 0.75 s, fadeRemaining = 0.5 and
						// alpha = 0.25.
						float fadeRemaining = 1f - timeSincePaused * Text2FadeTimeRecip;
						colour.a = fadeRemaining * fadeRemaining;
						controlText2TM.color = colour;
					}
					else if (controlText2TM.enabled)
					{
						controlText2TM.enabled = false;
					}
				}
			}
			else if (controlText2TM.enabled)
			{
				controlText2TM.enabled = false;
			}
		}
	}

	/// <summary>
	/// Records the current controller focus so Update can spot a later change.
	/// </summary>
	private void SetControlsText()
	{
		wasControllerFocused = InputSystem.ControllerFocused;
		StringBuilder stringBuilder = new StringBuilder();
		if (playerHasWeapon)
		{
			// SwapAttackThrow swaps the attack and throw inputs (5 and 2). The attack input gets
			// its own line, with the thrust and swing actions indented beneath it.
			string inputNameOrSpriteName = (InputSystem.SwapAttackThrow ? InputSystem.GetInputNameOrSpriteName(5) : InputSystem.GetInputNameOrSpriteName(2));
			stringBuilder.Append(inputNameOrSpriteName);
			stringBuilder.Append("\n");
			stringBuilder.Append(" - ");
			stringBuilder.Append(LocalisationManager.Translate("THRUST (TAP)").ToUpper());
			stringBuilder.Append("\n");
			stringBuilder.Append(" - ");
			stringBuilder.Append(LocalisationManager.Translate("SWING (HOLD)").ToUpper());
			stringBuilder.Append("\n");
			stringBuilder.Append(InputSystem.GetInputNameOrSpriteName(4));
			stringBuilder.Append(" - ");
			stringBuilder.Append(LocalisationManager.Translate("DROP WEAPON").ToUpper());
			stringBuilder.Append("\n");
			if (!InputSystem.SwapAttackThrow)
			{
				stringBuilder.Append(InputSystem.GetInputNameOrSpriteName(5));
			}
			else
			{
				stringBuilder.Append(InputSystem.GetInputNameOrSpriteName(2));
			}
			stringBuilder.Append(" - ");
			stringBuilder.Append(LocalisationManager.Translate("THROW (HOLD TO CHARGE)").ToUpper());
			// The newline is added only when the ability line follows, so this block adds no
			// trailing newline of its own.
			if (CharacterManager.player && CharacterManager.player.numKicks < 2)
			{
				stringBuilder.Append("\n");
			}
		}
		else if (EntityManager.HighlightedButton || EntityManager.HighlightedWeapon)
		{
			stringBuilder.Append(InputSystem.GetInputNameOrSpriteName(3));
			stringBuilder.Append(" - ");
			// A highlighted button takes precedence over a highlighted weapon, and both use input
			// 3.
			if (EntityManager.HighlightedButton)
			{
				stringBuilder.Append(LocalisationManager.Translate("PRESS BUTTON"));
			}
			else
			{
				stringBuilder.Append(LocalisationManager.Translate("PICK UP WEAPON"));
			}
			if (CharacterManager.player && CharacterManager.player.numKicks < 2)
			{
				stringBuilder.Append("\n");
			}
		}
		// The ability line appears here only while the player has fewer than 2 kicks. From 2 on,
		// SetControlsText2 shows it instead.
		if (CharacterManager.player && CharacterManager.player.numKicks < 2)
		{
			stringBuilder.Append(InputSystem.GetInputNameOrSpriteName(6));
			stringBuilder.Append(" - ");
			stringBuilder.Append(LocalisationManager.Translate(CharacterManager.player.playerClassObj.abilityName).ToUpper());
		}
		if (powerAvailable)
		{
			stringBuilder.Append("\n");
			// With controller focus the power line names the translated DPAD text; otherwise it
			// shows input 18.
			if (wasControllerFocused)
			{
				stringBuilder.Append(LocalisationManager.Translate("DPAD").ToUpper());
			}
			else
			{
				stringBuilder.Append(InputSystem.GetInputNameOrSpriteName(18));
			}
			stringBuilder.Append(" - ");
			stringBuilder.Append(LocalisationManager.Translate("USE POWER").ToUpper());
		}
		controlTextTM.text = stringBuilder.ToString();
	}

	/// <summary>
	/// Builds the general-move list. When unarmed, thrust and swing are both listed against the
	/// same attack input. SwapBlockRun swaps inputs 7 and 10 between BLOCK and RUN. The final RUN
	/// line has no trailing newline.
	/// </summary>
	private void SetControlsText2()
	{
		wasControllerFocused = InputSystem.ControllerFocused;
		StringBuilder stringBuilder = new StringBuilder();
		if (CharacterManager.player && CharacterManager.player.numKicks >= 2)
		{
			stringBuilder.Append(InputSystem.GetInputNameOrSpriteName(6));
			stringBuilder.Append(" - ");
			stringBuilder.Append(LocalisationManager.Translate(CharacterManager.player.playerClassObj.abilityName).ToUpper());
			stringBuilder.Append("\n");
		}
		if (!playerHasWeapon)
		{
			string inputNameOrSpriteName = (InputSystem.SwapAttackThrow ? InputSystem.GetInputNameOrSpriteName(5) : InputSystem.GetInputNameOrSpriteName(2));
			stringBuilder.Append(inputNameOrSpriteName);
			stringBuilder.Append(" - ");
			stringBuilder.Append(LocalisationManager.Translate("THRUST (TAP)").ToUpper());
			stringBuilder.Append("\n");
			stringBuilder.Append(inputNameOrSpriteName);
			stringBuilder.Append(" - ");
			stringBuilder.Append(LocalisationManager.Translate("SWING (HOLD)").ToUpper());
			stringBuilder.Append("\n");
		}
		if (InputSystem.SwapBlockRun)
		{
			stringBuilder.Append(InputSystem.GetInputNameOrSpriteName(10));
		}
		else
		{
			stringBuilder.Append(InputSystem.GetInputNameOrSpriteName(7));
		}
		stringBuilder.Append(" - ");
		stringBuilder.Append(LocalisationManager.Translate("BLOCK").ToUpper());
		stringBuilder.Append("\n");
		stringBuilder.Append(InputSystem.GetInputNameOrSpriteName(11));
		stringBuilder.Append(" - ");
		stringBuilder.Append(LocalisationManager.Translate("JUMP").ToUpper());
		stringBuilder.Append("\n");
		stringBuilder.Append(InputSystem.GetInputNameOrSpriteName(23));
		stringBuilder.Append(" - ");
		stringBuilder.Append(LocalisationManager.Translate("CROUCH").ToUpper());
		stringBuilder.Append("\n");
		if (InputSystem.SwapBlockRun)
		{
			stringBuilder.Append(InputSystem.GetInputNameOrSpriteName(7));
		}
		else
		{
			stringBuilder.Append(InputSystem.GetInputNameOrSpriteName(10));
		}
		stringBuilder.Append(" - ");
		stringBuilder.Append(LocalisationManager.Translate("RUN").ToUpper());
		controlText2TM.text = stringBuilder.ToString();
	}
}
