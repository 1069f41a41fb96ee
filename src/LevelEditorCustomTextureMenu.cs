/*
 * Binds four texture-pack slots and twelve appearance rows of the edited level to the UI.
 * Dropdowns list NONE plus the subscribed packs. SetPack loads or unloads a pack, shows its
 * preview images and toggles, and stores its Steam ID in headSteamID. Setup reads the level back:
 * selected packs, per-appearance head and body bits, and each appearance's fallback dropdown. User
 * changes record state and recreate the editor's characters.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LevelEditorCustomTextureMenu : MonoBehaviour
{
	public Dropdown[] packDropdowns;
	public LevelEditorCustomTextureAppearance[] appearances;
	public LevelEditorCustomTexturePackImages[] packImages;
	public Dropdown[] fallbacks;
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
		SetupFallbacks();

		for (int i = 0; i < 4; i++)
		{
			this.ClearPackElements(i);
		}

		for (int i = 0; i < 12; i++)
		{
			// Init runs before Clear so that each row's label and toggle back-references are set
			// even if its Awake has not run yet.
			this.appearances[i].Init();
			this.appearances[i].Clear();
		}
	}

	public void UpdatePackDropdowns()
	{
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
			JALVIRIOSteamUGC.UGCInstalled packInstall = JALVIRIOSteamUGC.GetSubscribedTexturePack(ugcLevel.customCharacterTextures[i].headSteamID, out subscribedIndex);
			UGCTexturePack texturePack = LevelEditor.texturePacks[i];
			if (packInstall != null && texturePack != null)
			{
				packDropdowns[i].value = subscribedIndex + 1;
				packImages[i].Set(texturePack);
				for (int j = 0; j < 12; j++)
				{
					// Set shows the pack's toggles with all of them off, so the stored bits must
					// be applied after it.
					appearances[j].Set(texturePack, i);
					for (int k = 0; k < 5; k++)
					{
						bool enabled = ugcLevel.customAppearanceData[j].IsHeadSet(i, k);
						appearances[j].SetHeadToggle(i, k, enabled);
					}
					for (int k = 0; k < 5; k++)
					{
						bool enabled = ugcLevel.customAppearanceData[j].IsBodySet(i, k);
						appearances[j].SetBodyToggle(i, k, enabled);
					}
				}
			}
			else
			{
				ClearPackElements(i);
				for (int j = 0; j < 12; j++)
				{
					appearances[j].Clear(i);
				}
			}
		}

		for (int i = 0; i < 12; i++)
		{
			fallbacks[i].value = ugcLevel.customAppearanceData[i].fallbackAppearance;
			// For a slot with no loaded pack, the hidden toggles are off. Their bits therefore
			// drop out of the masks that TogglesChanged writes, unless UpdatingGameSettings is
			// set.
			appearances[i].TogglesChanged();
		}
	}

	public void ClearPackElements(int index)
	{
		packImages[index].Clear();
	}

	public void SetPack(int index, int pack)
	{
		ulong packSteamdId = 0UL;
		if (pack < 0)
		{
			if (LevelEditor.texturePacks[index] != null)
			{
				LevelEditor.UnloadTexturePack(index);
			}
			packImages[index].Clear();
			for (int i = 0; i < 12; i++)
			{
				appearances[i].Clear(index);
			}
		}
		else
		{
			JALVIRIOSteamUGC.UGCInstalled packInstall = JALVIRIOSteamUGC.GetSubscribedTexturePackFromIndex(pack);
			bool havePack = packInstall != null && packInstall.IsAvailable() && packInstall.IsTexturePack();
			if (LevelEditor.texturePacks[index] != null)
			{
				if (!havePack || LevelEditor.texturePacks[index].steamId != packInstall.publishedFileId.m_PublishedFileId)
				{
					LevelEditor.UnloadTexturePack(index);
				}
			}
			if (havePack)
			{
				packSteamdId = packInstall.publishedFileId.m_PublishedFileId;
				LevelEditor.LoadTexturePack(index, packInstall);
			}
			// This checks the loaded slot rather than havePack, so a load that leaves the slot
			// empty still shows cleared elements.
			if (LevelEditor.texturePacks[index] == null)
			{
				packImages[index].Clear();
				for (int i = 0; i < 12; i++)
				{
					appearances[i].Clear(index);
				}
			}
			else
			{
				packImages[index].Set(LevelEditor.texturePacks[index]);
				for (int i = 0; i < 12; i++)
				{
					appearances[i].Set(LevelEditor.texturePacks[index], index);
				}
			}
		}
		if (LevelEditor.Instance.ugcLevel.customCharacterTextures[index].headSteamID != packSteamdId)
		{
			LevelEditor.Instance.ugcLevel.customCharacterTextures[index].headSteamID = packSteamdId;
			LevelEditor.Instance.ugcLevel.RecordState();
			LevelEditor.Instance.RecreateCharacters();
		}
	}

	public void SetupPackDropdowns()
	{
		JALVIRIOSteamUGC.BuildTexturePackList();

		List<string> options = new List<string>();
		options.Add("NONE");
		options.AddRange(JALVIRIOSteamUGC.SubscribedTexturePackNames);
		for (int i = 0; i < packDropdowns.Length; i++)
		{
			packDropdowns[i].ClearOptions();
			packDropdowns[i].AddOptions(options);
		}
	}

	public void SetupFallbacks()
	{
		// Fallback options come from EntityManager's editor appearance list, and dropdown i starts
		// on option i.
		int amount = EntityManager.Instance.enemyAppearancesForEditorEnums.Length;
		List<string> options = new List<string>(amount);
		for (int i = 0; i < amount; i++)
		{
			options.Add(EnemyAppearance.EnemyApparanceEnumCleanName(EntityManager.Instance.enemyAppearancesForEditorEnums[i]));
		}
		for (int i = 0; i < fallbacks.Length; i++)
		{
			fallbacks[i].ClearOptions();
			fallbacks[i].AddOptions(options);
			fallbacks[i].value = i;
		}
	}

	[Beebyte.Obfuscator.SkipRenameAttribute]
	public void PackChanged(int index)
	{
		int value = packDropdowns[index].value;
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
	public void FallbackAppearanceChanged(int index)
	{
		// The value is cast to ushort and compared with the stored one; the level is written only
		// on a real change and never while UpdatingGameSettings is set.
		if (!LevelEditorUI.UpdatingGameSettings && LevelEditor.Instance.ugcLevel.customAppearanceData[index].fallbackAppearance != (ushort)this.fallbacks[index].value)
		{
			LevelEditor.Instance.ugcLevel.customAppearanceData[index].fallbackAppearance = (ushort)this.fallbacks[index].value;
			LevelEditor.Instance.RecordState();
			LevelEditor.Instance.RecreateCharacters();
		}
	}

	[Beebyte.Obfuscator.SkipRenameAttribute]
	public void ButtonCustomTexturePack(int index)
	{
		CustomTextureManager.GetWorkshopPackList();
	}
}
