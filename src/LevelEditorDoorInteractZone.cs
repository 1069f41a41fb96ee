/*
 * Shows an interaction prompt while a living player is inside the trigger, and unlocks the parent
 * door when the pick-up button is pressed while the player holds the matching key. Start finds the
 * door and builds both prompt strings. The localize event rebuilds them when the language changes,
 * so they stay translated.
 */
using System;
using I2.Loc;
using UnityEngine;

public class LevelEditorDoorInteractZone : MonoBehaviour
{
	private void OnEnable()
	{
		// Removing the handler before adding it keeps repeated OnEnable calls from subscribing it
		// twice.
		LocalizationManager.OnLocalizeEvent -= this.OnLocalize;
		LocalizationManager.OnLocalizeEvent += this.OnLocalize;
	}

	private void OnDisable()
	{
		LocalizationManager.OnLocalizeEvent -= this.OnLocalize;
	}

	public void OnLocalize()
	{
		this.SetupText();
	}

	private void SetupText()
	{
		this.interactionText = LocalisationManager.Translate("open door with {DOORKEYTYPE}");
		// If a translation lost the placeholder, the English text is used instead, so the key name
		// still gets inserted.
		if (!this.interactionText.Contains("{DOORKEYTYPE}"))
		{
			this.interactionText = "open door with {DOORKEYTYPE}";
		}
		// The placeholder becomes a rich-text label coloured with the key colour's hex code,
		// holding the translated colour name followed by the translated word Key.
		this.interactionText = this.interactionText.Replace("{DOORKEYTYPE}", "<color=#" + LevelEditorDoor.KeyColoursHex[(int)this.door.keyColour] + "> " + LocalisationManager.Translate(LevelEditorDoor.KeyColourNames[(int)this.door.keyColour]) + " " + LocalisationManager.Translate("Key") + "</color>");
		this.interactionTextNoKey = LocalisationManager.Translate("You need the {DOORKEYTYPE} to open this door");
		if (!this.interactionTextNoKey.Contains("{DOORKEYTYPE}"))
		{
			this.interactionTextNoKey = "You need the {DOORKEYTYPE} to open this door";
		}
		this.interactionTextNoKey = this.interactionTextNoKey.Replace("{DOORKEYTYPE}", "<color=#" + LevelEditorDoor.KeyColoursHex[(int)this.door.keyColour] + "> " + LocalisationManager.Translate(LevelEditorDoor.KeyColourNames[(int)this.door.keyColour]) + " " + LocalisationManager.Translate("Key") + "</color>");
	}

	private void Start()
	{
		if (this.door == null)
		{
			this.door = base.GetComponentInParent<LevelEditorDoor>();
		}
		if (this.door == null)
		{
			// Without a door, SetupText and Update would dereference null, so the component turns
			// itself off.
			base.enabled = false;
			return;
		}
		this.SetupText();
	}

	private void Update()
	{
		if (this.playerIsInside)
		{
			// The key is checked every frame, so picking up the key while inside switches the
			// prompt at once.
			if (CharacterManager.player.HasDoorKey(this.door.keyColour))
			{
				InteractUI.ShowInteract(this.interactionText, false, null, false);
				if (InputSystem.GetButtonDown(InputSystem.ActionPickUp))
				{
					this.door.Unlock(true);
					return;
				}
			}
			else
			{
				InteractUI.ShowInteract(this.interactionTextNoKey, false, null, false);
			}
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		PTTRPlayer player = other.GetComponent<PTTRPlayer>();
		// Only players with health above zero change the flag; a dead player neither sets it nor
		// clears it.
		if (player && player.health > 0f)
		{
			this.playerIsInside = true;
		}
	}

	private void OnTriggerExit(Collider other)
	{
		PTTRPlayer player = other.GetComponent<PTTRPlayer>();
		if (player && player.health > 0f)
		{
			this.playerIsInside = false;
		}
	}

	private const string DefaultInteractionText = "open door with {DOORKEYTYPE}";

	private const string DefaultInteractionTextNoKey = "You need the {DOORKEYTYPE} to open this door";

	private const string StringKeyReplace = "{DOORKEYTYPE}";

	public LevelEditorDoor door;

	private bool playerIsInside;

	private string interactionText;

	private string interactionTextNoKey;
}
