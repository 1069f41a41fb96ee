/*
 * Drives the texture pack upload panel. Setup shows the pack's name, preview and name-check state
 * from CustomTextureMenu, then starts a Steam hash lookup. That lookup's callback,
 * HashCheckResult, decides whether a matching pack already exists. The upload button becomes
 * usable only when the lookup reports no match and UploadAllowed holds, and UpdateNameCheck
 * applies the same rule again whenever the name check changes. Call Setup before the other
 * methods, because it resets hashCheck and the indicators they depend on.
 */
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.UI;

public class CustomTextureUploadUI : MonoBehaviour
{
	public JALVIRIOButton uploadButton;

	public JALVIRIOButton updateButton;

	public Text levelNameText;

	public GameObject checkingUniqueName;

	public GameObject errorUniqueName;

	public GameObject checkingHash;

	public GameObject errorHashMatch;

	public GameObject requiresSave;

	public FinalMenuScrollerButton scrollerLevel;

	public FinalMenuScrollerButton scrollerPreview;

	public GameObject[] extraUpdateObjects;

	public Text updateLevelNameText;

	public InputField changeInfo;

	public RawImage screenshot;

	public Texture2D noScreenshotTexture;

	/// <summary>
	/// Result of the hash lookup; it stays Checking until HashCheckResult runs.
	/// </summary>
	public HashMatch hashCheck;

	private const float HeightWithoutUpdate = 570f;

	private const float HeightWithUpdate = 770f;

	/// <summary>
	/// Workshop id shared across instances; zero means no pack is chosen, so the workshop button
	/// does nothing.
	/// </summary>
	public static ulong TexturePackToUpdate;

	public void Setup()
	{
		UGCTexturePack info = CustomTextureMenu.Instance.texturePack;
		checkingUniqueName.SetActive(CustomTextureMenu.CurrentNameUniqueness == CustomTextureMenu.NameCheckResult.Checking);
		errorUniqueName.SetActive(CustomTextureMenu.CurrentNameUniqueness == CustomTextureMenu.NameCheckResult.NotUnique);
		levelNameText.enabled = CustomTextureMenu.CurrentNameUniqueness == CustomTextureMenu.NameCheckResult.Unique;
		levelNameText.text = info.name;
		screenshot.texture = info.previewImage ?? noScreenshotTexture;
		// Both buttons start disabled; upload is enabled only once the hash check finds no match.
		uploadButton.interactable = false;
		updateButton.interactable = false;
		hashCheck = HashMatch.Checking;
		checkingHash.SetActive(value: true);
		errorHashMatch.SetActive(value: false);
		// Without Steam no lookup runs, so hashCheck stays Checking and the upload button stays
		// disabled.
		if (SteamManager.Initialized)
		{
			JALVIRIOSteamUGC.IsTexturePackHashUsed(info.md5Hash, HashCheckResult);
		}
	}

	public void UpdateNameCheck()
	{
		checkingUniqueName.SetActive(CustomTextureMenu.CurrentNameUniqueness == CustomTextureMenu.NameCheckResult.Checking);
		errorUniqueName.SetActive(CustomTextureMenu.CurrentNameUniqueness == CustomTextureMenu.NameCheckResult.NotUnique);
		levelNameText.text = CustomTextureMenu.Instance.texturePack.name;
		levelNameText.enabled = CustomTextureMenu.CurrentNameUniqueness == CustomTextureMenu.NameCheckResult.Unique;
		// While the hash check is pending or has found a match, a name change alone never enables
		// upload.
		if (hashCheck == HashMatch.NotFound)
		{
			uploadButton.interactable = UploadAllowed();
		}
	}

	private void HashCheckResult(JALVIRIOSteamUGC.UGCQueryResult result, bool success)
	{
		// Any nonzero match count, such as 1, counts as an existing pack with the same hash.
		hashCheck = ((result.totalMatchingResults != 0) ? HashMatch.Found : HashMatch.NotFound);
		checkingHash.SetActive(value: false);
		if (hashCheck == HashMatch.Found)
		{
			uploadButton.interactable = false;
			errorHashMatch.SetActive(value: true);
		}
		else
		{
			uploadButton.interactable = UploadAllowed();
		}
	}

	[SkipRename]
	public void ButtonUpload()
	{
		// Checked again here because the name or the preview may have changed since the button was
		// enabled.
		if (UploadAllowed())
		{
			CustomTextureMenu.Instance.UploadTexturePack();
			CustomTextureMenu.Instance.ShowUploadingPanel();
		}
	}

	[SkipRename]
	public void ButtonUpdate()
	{
	}

	[SkipRename]
	public void ButtonDoUpdate()
	{
	}

	[SkipRename]
	public void ButtonOpenWorkshopToUpdateLevel()
	{
		if (TexturePackToUpdate > 0)
		{
			JALVIRIOSteamUGC.OpenWorkshopToLevel(TexturePackToUpdate);
		}
	}

	/// <summary>
	/// True only when the name check returned Unique and the current preview image exists.
	/// </summary>
	public bool UploadAllowed()
	{
		if (CustomTextureMenu.CurrentNameUniqueness == CustomTextureMenu.NameCheckResult.Unique)
		{
			return CustomTextureMenu.Instance.DoesCurrentPreviewImageExist();
		}
		return false;
	}

	/// <summary>
	/// Unlike UploadAllowed, this ignores name uniqueness and needs only the preview image.
	/// </summary>
	public bool UpdateAllowed()
	{
		return CustomTextureMenu.Instance.DoesCurrentPreviewImageExist();
	}

	public enum HashMatch
	{
		Checking = 0,
		Found = 1,
		NotFound = 2
	}
}
