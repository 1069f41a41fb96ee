/*
 * Turns a held button or a stick into a four-slot radial power menu for the main player. While it
 * is open, Update slows time in single player, reads a direction and maps its angle to a slot;
 * HighlightPower marks the slot and the power's cost on NewPowerHUD. Releasing the input closes
 * the menu and UseHighlightedPower fires the chosen power if still allowed; pressing attack also
 * closes it and then blocks reopening until the input is released. SetImages redraws icons, labels
 * and locks.
 */
using System;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class PowersRadialMenu : MonoBehaviour
{
	private void OnEnable()
	{
		// Maps each power type value 0-29 to the first icon declaring it; types with no icon stay
		// at 0 and show icons[0].
		GameManager.UsingRadialMenu = false;
		int numIcons = this.icons.Length;
		int numPowerTypes = 30;
		this.iconMap = new int[numPowerTypes];
		for (int i = 0; i < numPowerTypes; i++)
		{
			for (int j = 0; j < numIcons; j++)
			{
				if (this.icons[j].power == (PTTRPlayer.PowerType)i)
				{
					this.iconMap[i] = j;
					break;
				}
			}
		}
	}

	private void Start()
	{
		this.group.alpha = 0f;
		this.SetImages();
		this.previousClass = EntityManager.MainPlayer.playerClass;
	}

	private void Update()
	{
		// After attack closes the menu, it stays shut until button 18 is released and both axes
		// are back inside the 0.1 dead zone.
		if (this.requireActionPowerRaise && !InputSystem.GetButton(18) && Mathf.Abs(InputSystem.GetAxis(21)) < 0.1f && Mathf.Abs(InputSystem.GetAxis(22)) < 0.1f)
		{
			this.requireActionPowerRaise = false;
		}
		bool attackPressed = PTTRPlayer.CanControl && ((InputSystem.SwapAttackThrow ? InputSystem.GetButtonDown(5) : InputSystem.GetButtonDown(2)) ? 1 : 0) != 0;
		bool usingRadialMenu;
		if (PTTRPlayer.CanControl && ((!GameManager.IsBeneath && !GameManager.IsBeneathHub) || !PersistentUpgradeUI.Show) && !this.requireActionPowerRaise)
		{
			if (!InputSystem.GetButton(18))
			{
				usingRadialMenu = (Mathf.Abs(InputSystem.GetAxis(21)) > 0.1f || Mathf.Abs(InputSystem.GetAxis(22)) > 0.1f);
			}
			else
			{
				usingRadialMenu = true;
			}
		}
		else
		{
			usingRadialMenu = false;
		}
		if (!EntityManager.MainPlayer.inPowerEffect && usingRadialMenu && !attackPressed)
		{
			if (!NetworkManager.IsMultiplayer && !LevelModifiers.IsModifierSet(LevelModifiers.Modifier.NoSlowMo, false))
			{
				TimeScaleManager.DesiredTimeScale = 0.2f;
			}
			if (!GameManager.UsingRadialMenu)
			{
				this.SetImages();
			}
			GameManager.UsingRadialMenu = true;
			this.group.alpha = 0.9f;
			Vector2 selectInput;
			// Mouse input must reach a magnitude of 5 and the stick 0.5 before a direction counts;
			// the vector is then normalised.
			float selectThreshold = 5f;
			if (InputSystem.GetButton(18))
			{
				selectInput = new Vector2(ReInput.controllers.Mouse.GetAxisRaw(0), ReInput.controllers.Mouse.GetAxisRaw(1));
			}
			else
			{
				selectThreshold = 0.5f;
				selectInput = new Vector2(InputSystem.GetAxis(22), InputSystem.GetAxis(21));
			}
			PTTRPlayer mainPlayer = EntityManager.MainPlayer;
			if (this.previousPower != mainPlayer.power || this.previousClass != mainPlayer.playerClass)
			{
				this.SetImages();
			}
			this.previousPower = mainPlayer.power;
			this.previousClass = mainPlayer.playerClass;
			float inputMagnitude = selectInput.magnitude;
			if (inputMagnitude >= selectThreshold)
			{
				selectInput /= inputMagnitude;
				// Atan2(x, y) measures clockwise from up: up 0, right 90, down 180, left 270 once
				// negatives are shifted by 360; a stick pushed left gives -90, stored as 270.
				float selectAngle = Mathf.Atan2(selectInput.x, selectInput.y) * Mathf.Rad2Deg;
				if (selectAngle < 0f)
				{
					selectAngle = 360f + selectAngle;
				}
				// Each slot spans 60 degrees: up selects power 2, right power 3, down the empty
				// slot 0, left power 1. Angles between sectors, or toward a power that cannot be
				// used now, leave the selection unchanged.
				if (mainPlayer.CanDoPower2() && (selectAngle > 330f || Mathf.Abs(selectAngle - 0f) <= 30f))
				{
					if (this.powerSelected != 2)
					{
						this.HighlightPower(mainPlayer, 2);
					}
				}
				else if (mainPlayer.CanDoPower3() && Mathf.Abs(selectAngle - 90f) <= 30f)
				{
					if (this.powerSelected != 3)
					{
						this.HighlightPower(mainPlayer, 3);
					}
				}
				else if (Mathf.Abs(selectAngle - 180f) <= 30f)
				{
					if (this.powerSelected != 0)
					{
						this.HighlightPower(mainPlayer, 0);
					}
				}
				else if (mainPlayer.CanDoPower1() && Mathf.Abs(selectAngle - 270f) <= 30f && this.powerSelected != 1)
				{
					this.HighlightPower(mainPlayer, 1);
				}
			}
			return;
		}
		if (GameManager.UsingRadialMenu)
		{
			if (attackPressed)
			{
				this.requireActionPowerRaise = true;
			}
			if (NetworkManager.IsMultiplayer || (!EntityManager.MainPlayer.sniping && !EntityManager.MainPlayer.raging))
			{
				TimeScaleManager.DesiredTimeScale = 1f;
			}
			// The power fires on closing, not on selecting, so moving the direction only changes
			// the highlight.
			this.UseHighlightedPower();
			this.SetImages();
		}
		GameManager.UsingRadialMenu = false;
		this.group.alpha = 0f;
	}

	private void SetImages()
	{
		PTTRPlayer mainPlayer = EntityManager.MainPlayer;
		for (int i = 0; i < 4; i++)
		{
			// Slot 0 has no power; slots 1 to 3 show powers[0] to powers[2], and only they have
			// locks touched.
			bool hasPower = i > 0;
			if (hasPower)
			{
				PTTRPlayer.Power power = mainPlayer.playerClassObj.powers[i - 1];
				PowersRadialMenu.Icon icon = this.icons[this.iconMap[(int)power.powerType]];
				this.powerIcons[i].sprite = icon.icon;
				this.powerIcons[i].rectTransform.anchoredPosition = icon.offset;
				this.powerTexts[i].text = power.name.ToUpper();
			}
			// An unavailable power shows the locked look even when selected; otherwise the
			// selected slot is highlighted.
			if (hasPower && !mainPlayer.CanDoPower(i - 1))
			{
				this.powerBackgrounds[i].sprite = this.powerBGUnavailable;
				this.powerIcons[i].color = this.unavailableIconColor;
				this.powerTexts[i].color = this.unavailableTextColor;
				this.powerLocks[i].enabled = true;
			}
			else if (this.powerSelected != i)
			{
				this.powerBackgrounds[i].sprite = this.powerBGNormal;
				this.powerIcons[i].color = (hasPower ? this.normalIconColor : this.normalNoPowerIconColor);
				this.powerTexts[i].color = this.normalTextColor;
				if (hasPower)
				{
					this.powerLocks[i].enabled = false;
				}
			}
			else
			{
				this.powerBackgrounds[i].sprite = this.powerBGHighlight;
				this.powerIcons[i].color = (hasPower ? this.highlightIconColor : this.highlightNoPowerIconColor);
				this.powerTexts[i].color = this.highlightTextColor;
				if (hasPower)
				{
					this.powerLocks[i].enabled = false;
				}
			}
		}
	}

	public PowersRadialMenu.Icon GetIconForPower(PTTRPlayer.PowerType powerType)
	{
		return this.icons[this.iconMap[(int)powerType]];
	}

	private void UseHighlightedPower()
	{
		NewPowerHUD.Instance.UnHighlightAllBits();
		PTTRPlayer mainPlayer = EntityManager.MainPlayer;
		// Availability is checked again here, so a power that became unusable while the menu was
		// open does not fire.
		if (this.powerSelected == 1 && mainPlayer.CanDoPower1())
		{
			mainPlayer.Power1();
		}
		else if (this.powerSelected == 2 && mainPlayer.CanDoPower2())
		{
			mainPlayer.Power2();
		}
		else if (this.powerSelected == 3 && mainPlayer.CanDoPower3())
		{
			mainPlayer.Power3();
		}
		this.powerSelected = 0;
	}

	private void HighlightPower(PTTRPlayer player, int powerIndex)
	{
		JALVIRIOSoundManager.PlayOneShot2D(PowersRadialMenu.PowerHighlightedSound, base.transform.position, JALVIRIOSoundManager.SoundType.Notification);
		NewPowerHUD.Instance.UnHighlightAllBits();
		if (powerIndex > 0)
		{
			PTTRPlayer.Power power = player.playerClassObj.powers[powerIndex - 1];
			// Highlights the bits the power's cost would use: requirement 20 and usage 10
			// highlight bits 10 to 19.
			NewPowerHUD.Instance.HighlightBits(Mathf.RoundToInt(power.powerRequirement - power.powerUsage), Mathf.RoundToInt(power.powerRequirement));
		}
		this.powerSelected = powerIndex;
		this.SetImages();
	}

	private const float MinAngle = 30f;

	private const string PowerHighlightedSound = "HighlightPower";

	public CanvasGroup group;

	public Sprite powerBGNormal;

	public Sprite powerBGHighlight;

	public Sprite powerBGUnavailable;

	public Color normalIconColor;

	public Color normalTextColor;

	public Color highlightIconColor;

	public Color highlightTextColor;

	public Color unavailableIconColor;

	public Color unavailableTextColor;

	public Color normalNoPowerIconColor;

	public Color highlightNoPowerIconColor;

	public PowersRadialMenu.Icon[] icons;

	private int[] iconMap;

	public Image[] powerBackgrounds;

	public Image[] powerIcons;

	public Image[] powerLocks;

	public Text[] powerTexts;

	/// <summary>
	/// Selected slot 0-3; 0 is the empty slot and fires nothing on close.
	/// </summary>
	private int powerSelected;

	private Color colour;

	private float previousPower;

	private PTTRPlayer.PlayerClass previousClass;

	private bool requireActionPowerRaise;

	[Serializable]
	public struct Icon
	{
		public PTTRPlayer.PowerType power;

		public Sprite icon;

		public Sprite iconOn;

		public Vector2 offset;

		public Vector2 offsetOn;
	}
}
