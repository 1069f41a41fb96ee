/*
 * Binds four music-pack slots of the edited level to dropdowns. SetupPackDropdowns fills each
 * dropdown with NONE at index 0 followed by the subscribed pack names, so dropdown value v means
 * subscribed pack v-1. PackChanged rejects a pack already chosen in another slot, then SetPack
 * loads or unloads the pack through LevelEditor and stores its Steam ID in the slot's bodySteamID
 * field. Setup does the reverse, reading the level's stored IDs back into the dropdowns.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LevelEditorCustomMusicMenu : MonoBehaviour
{
	public Dropdown[] packDropdowns;
	private bool isInitialised = false;


	public void Start()
	{
		if (!this.isInitialised)
		{
			this.Init();
		}
	}

	public void Init()
	{
		this.isInitialised = true;

		SetupPackDropdowns();
	}

	public void UpdatePackDropdowns()
	{
		// The flag is set while the dropdowns are repopulated so that handlers checking it do not
		// write to the level. Restoring the cached value rather than false keeps the state of any
		// outer caller.
		bool cachedState = LevelEditorUI.UpdatingGameSettings;
		LevelEditorUI.UpdatingGameSettings = true;
		SetupPackDropdowns();
		Setup(LevelEditor.Instance.ugcLevel);
		LevelEditorUI.UpdatingGameSettings = cachedState;
	}

	public void Setup(UGCLevel ugcLevel)
	{
		if (!this.isInitialised)
		{
			this.Init();
		}
		for (int i = 0; i < 4; i++)
		{
			int subscribedIndex;
			JALVIRIOSteamUGC.UGCInstalled packInstall = JALVIRIOSteamUGC.GetSubscribedMusicPack(ugcLevel.customCharacterTextures[i].bodySteamID, out subscribedIndex);
			UGCMusicPack musicPack = LevelEditor.musicPacks[i];
			// A dropdown is changed only when the subscription is found and the slot's pack is
			// loaded; otherwise it keeps its current value.
			if (packInstall != null && musicPack != null)
			{
				packDropdowns[i].value = subscribedIndex + 1;
			}
		}
	}

	public void SetPack(int index, int pack)
	{
		// This stays 0 when NONE is chosen or the pack is unavailable, so the slot records 0.
		ulong packSteamdId = 0UL;
		if (pack < 0)
		{
			if (LevelEditor.musicPacks[index] != null)
			{
				LevelEditor.UnloadMusicPack(index);
			}
		}
		else
		{
			JALVIRIOSteamUGC.UGCInstalled packInstall = JALVIRIOSteamUGC.GetSubscribedMusicPackFromIndex(pack);
			bool havePack = packInstall != null && packInstall.IsAvailable() && packInstall.IsMusicPack();
			if (LevelEditor.musicPacks[index] != null)
			{
				// A loaded pack is unloaded when the new choice is unavailable or has a different
				// Steam ID.
				if (!havePack || LevelEditor.musicPacks[index].steamId != packInstall.publishedFileId.m_PublishedFileId)
				{
					LevelEditor.UnloadMusicPack(index);
				}
			}
			if (havePack)
			{
				packSteamdId = packInstall.publishedFileId.m_PublishedFileId;
				LevelEditor.LoadMusicPack(index, packInstall);
			}
		}
		// The level is written only when the ID actually changes, so choosing the same pack again
		// records no new state.
		if (LevelEditor.Instance.ugcLevel.customCharacterTextures[index].bodySteamID != packSteamdId)
		{
			LevelEditor.Instance.ugcLevel.customCharacterTextures[index].bodySteamID = packSteamdId;
			LevelEditor.Instance.ugcLevel.RecordState();
			LevelEditorUI.Instance.SetupMusicForLists();
		}
	}

	public void SetupPackDropdowns()
	{
		JALVIRIOSteamUGC.BuildMusicPackList();

		List<string> options = new List<string>();
		options.Add("NONE");
		options.AddRange(JALVIRIOSteamUGC.SubscribedMusicPackNames);

		for (int i = 0; i < packDropdowns.Length; i++)
		{
			packDropdowns[i].ClearOptions();
			packDropdowns[i].AddOptions(options);
		}
	}

	[Beebyte.Obfuscator.SkipRenameAttribute]
	public void PackChanged(int index)
	{
		int value = packDropdowns[index].value;
		// Example: slot 0 holds value 2 and the user picks 2 in slot 1. Slot 1 is reset to NONE
		// (0), and SetPack then receives -1.
		if (value > 0)
		{
			for (int i = 0; i < 4; i++)
			{
				if (i != index && packDropdowns[i].value == value)
				{
					packDropdowns[index].value = 0; // Set to NONE
					break;
				}
			}
		}

		SetPack(index, packDropdowns[index].value - 1);
	}

	[Beebyte.Obfuscator.SkipRenameAttribute]
	public void ButtonCustomMusicPack(int index)
	{
		CustomMusicManager.GetWorkshopPackList();
	}
}
