/*
 * Represents one appearance row of the texture menu, holding one toggle group per texture-pack
 * slot. TogglesChanged packs every head and body toggle into two bitmasks and stores them in the
 * level's customAppearanceData entry for appearanceIndex. It then records state and rebuilds
 * characters, unless the UI is being repopulated.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LevelEditorCustomTextureAppearance : MonoBehaviour
{
	public int appearanceIndex;
	public Text label;
	public LevelEditorCustomTexturePackToggle[] packToggles;

	private bool hasInitialised = false;


	private void Awake()
	{
		Init();
	}

	public void Init()
	{
		if (!hasInitialised)
		{
			hasInitialised = true;
			// The label number is 1-based, so appearanceIndex 0 shows as 1.
			this.label.text = LocalisationManager.Translate("Appearance") + " " + (this.appearanceIndex + 1);
			for (int i = 0; i < packToggles.Length; i++)
			{
				packToggles[i].SetAllToOff();
				// This back-reference is what lets a toggle change reach TogglesChanged.
				packToggles[i].appearance = this;
			}
		}
	}

	/// <summary>
	/// The default of -1 hides all four pack groups; a non-negative index hides only that pack's
	/// group.
	/// </summary>
	public void Clear(int index = -1)
	{
		if (index >= 0)
		{
			packToggles[index].Hide();
		}
		else
		{
			for (int i = 0; i < 4; i++)
			{
				packToggles[i].Hide();
			}
		}
	}

	/// <summary>
	/// A negative index does nothing.
	/// </summary>
	public void Set(UGCTexturePack texturePack, int index = -1)
	{
		if (index >= 0)
		{
			packToggles[index].Show(texturePack);
		}
	}

	public void SetHeadToggle(int packI, int headI, bool setOn)
	{
		packToggles[packI].SetHeadToggle(headI, setOn);
	}

	public void SetBodyToggle(int packI, int bodyI, bool setOn)
	{
		packToggles[packI].SetBodyToggle(bodyI, setOn);
	}

	public void TogglesChanged()
	{
		ulong heads = 0UL;
		ulong bodies = 0UL;

		ulong curHeads = LevelEditor.Instance.ugcLevel.customAppearanceData[this.appearanceIndex].heads;
		ulong curBodies = LevelEditor.Instance.ugcLevel.customAppearanceData[this.appearanceIndex].bodies;
		bool changed = false;

		for (int i = 0; i < 4; i++)
		{
			for (int j = 0; j < 5; j++)
			{
				// Each pack owns five consecutive bits. Pack 2, entry 3 gives bit 13, which is
				// 8192, and only bits 0..19 are used.
				int index = (i * 5) + j;
				ulong value = (ulong)(1 << index);

				if (this.packToggles[i].headToggles[j].isOn)
				{
					heads |= value;
				}

				if (this.packToggles[i].bodyToggles[j].isOn)
				{
					bodies |= value;
				}
			}
		}

		if (heads != curHeads || bodies != curBodies)
		{
			changed = true;
		}

		if (changed)
		{
			// While UpdatingGameSettings is set, the level stays the source of truth and the
			// toggle state is not written back.
			if (!LevelEditorUI.UpdatingGameSettings)
			{
				LevelEditor.Instance.ugcLevel.customAppearanceData[this.appearanceIndex].heads = heads;
				LevelEditor.Instance.ugcLevel.customAppearanceData[this.appearanceIndex].bodies = bodies;
				LevelEditor.Instance.RecordState();
				LevelEditor.Instance.RecreateCharacters();
			}
		}
	}
}
