/*
 * Shows a localized buy-upgrades prompt while a living player stands in the trigger, and opens
 * PersistentUpgradeUI when button 3 is pressed. The text is built in Start and rebuilt on every
 * localization change.
 */
using UnityEngine;

public class PersistentUpgradeZone : MonoBehaviour
{
	private string interactionText = "";

	private bool playerIsInside;

	private bool playerWasInside;

	private void OnEnable()
	{
		// Removing the handler before adding it keeps it from being registered twice when the
		// component is re-enabled.
		I2.Loc.LocalizationManager.OnLocalizeEvent -= OnLocalize;
		I2.Loc.LocalizationManager.OnLocalizeEvent += OnLocalize;
	}

	private void OnDisable()
	{
		I2.Loc.LocalizationManager.OnLocalizeEvent -= OnLocalize;
	}

	public void OnLocalize()
	{
		SetupText();
	}

	private void Start()
	{
		SetupText();
	}

	private void SetupText()
	{
		// Right-to-left languages put the coloured word first. The colour is the shard colour in
		// the Beneath hub and the energy colour elsewhere.
		if (LocalisationManager.IsCurrentLanguageRightToLeft())
		{
			interactionText = "<color=#" + (GameManager.IsBeneathHub ? Beneath.ShardColourHex : Beneath.EnergyColourHex) + ">" + LocalisationManager.Translate("Upgrades") + "</color> " + LocalisationManager.Translate("buy");
		}
		else
		{
			interactionText = LocalisationManager.Translate("buy") + " <color=#" + (GameManager.IsBeneathHub ? Beneath.ShardColourHex : Beneath.EnergyColourHex) + ">" + LocalisationManager.Translate("Upgrades") + "</color>";
		}
	}

	private void Update()
	{
		if (playerIsInside && !PersistentUpgradeUI.Show)
		{
			// The last argument is true only on the first frame inside, because playerWasInside
			// lags playerIsInside by one frame.
			InteractUI.ShowInteract(interactionText, overrideAllText: false, null, !playerWasInside);
			if (InputSystem.GetButtonDown(3))
			{
				PersistentUpgradeUI.Show = true;
			}
		}
		playerWasInside = playerIsInside;
	}

	private void OnTriggerEnter(Collider other)
	{
		PTTRPlayer player = other.GetComponent<PTTRPlayer>();
		if (player != null && player.health > 0f)
		{
			playerIsInside = true;
		}
	}

	private void OnTriggerExit(Collider other)
	{
		PTTRPlayer player = other.GetComponent<PTTRPlayer>();
		if (player != null && player.health > 0f)
		{
			playerIsInside = false;
		}
	}
}
