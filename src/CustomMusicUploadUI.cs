/*
 * Fills the upload confirmation panel from CustomMusicMenu's shared state: the name-check status,
 * the pack name and the preview image. Upload is enabled only while UploadAllowed holds.
 * CustomMusicMenu calls UpdateNameCheck when its Steam name query returns. ButtonUpload hands off
 * to CustomMusicMenu to start the upload and switch to the uploading panel.
 */
using Beebyte.Obfuscator;
using UnityEngine;
using UnityEngine.UI;

public class CustomMusicUploadUI : MonoBehaviour
{
	public void Setup()
	{
		UGCMusicPack musicPack = CustomMusicMenu.Instance.musicPack;
		this.checkingUniqueName.SetActive(CustomMusicMenu.CurrentNameUniqueness == CustomMusicMenu.NameCheckResult.Checking);
		this.errorUniqueName.SetActive(CustomMusicMenu.CurrentNameUniqueness == CustomMusicMenu.NameCheckResult.NotUnique);
		this.levelNameText.enabled = (CustomMusicMenu.CurrentNameUniqueness == CustomMusicMenu.NameCheckResult.Unique);
		this.levelNameText.text = musicPack.name;
		// Falls back to the placeholder texture when no preview has been captured.
		this.screenshot.texture = (musicPack.previewImage ?? this.noScreenshotTexture);
		this.uploadButton.interactable = this.UploadAllowed();
		this.updateButton.interactable = false;
	}

	public void UpdateNameCheck()
	{
		this.checkingUniqueName.SetActive(CustomMusicMenu.CurrentNameUniqueness == CustomMusicMenu.NameCheckResult.Checking);
		this.errorUniqueName.SetActive(CustomMusicMenu.CurrentNameUniqueness == CustomMusicMenu.NameCheckResult.NotUnique);
		this.levelNameText.text = CustomMusicMenu.Instance.musicPack.name;
		this.levelNameText.enabled = (CustomMusicMenu.CurrentNameUniqueness == CustomMusicMenu.NameCheckResult.Unique);
		this.uploadButton.interactable = this.UploadAllowed();
	}

	/// <summary>
	/// A matching hash disables upload and shows the hash error. No match re-applies the usual
	/// upload rules.
	/// </summary>
	private void HashCheckResult(JALVIRIOSteamUGC.UGCQueryResult result, bool success)
	{
		this.hashCheck = ((result.totalMatchingResults == 0u) ? CustomMusicUploadUI.HashMatch.NotFound : CustomMusicUploadUI.HashMatch.Found);
		this.checkingHash.SetActive(false);
		if (this.hashCheck == CustomMusicUploadUI.HashMatch.Found)
		{
			this.uploadButton.interactable = false;
			this.errorHashMatch.SetActive(true);
			return;
		}
		this.uploadButton.interactable = this.UploadAllowed();
	}

	[SkipRename]
	public void ButtonUpload()
	{
		if (this.UploadAllowed())
		{
			CustomMusicMenu.Instance.UploadMusicPack();
			CustomMusicMenu.Instance.ShowUploadingPanel();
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
		// Zero means no pack has been chosen for updating.
		if (CustomMusicUploadUI.MusicPackToUpdate > 0UL)
		{
			JALVIRIOSteamUGC.OpenWorkshopToLevel(CustomMusicUploadUI.MusicPackToUpdate);
		}
	}

	public bool UploadAllowed()
	{
		// Upload needs a unique name, no matching hash and a preview image file on disk.
		return CustomMusicMenu.CurrentNameUniqueness == CustomMusicMenu.NameCheckResult.Unique && this.hashCheck != CustomMusicUploadUI.HashMatch.Found && CustomMusicMenu.Instance.DoesCurrentPreviewImageExist();
	}

	public bool UpdateAllowed()
	{
		return CustomMusicMenu.Instance.DoesCurrentPreviewImageExist();
	}

	private const float HeightWithoutUpdate = 570f;

	private const float HeightWithUpdate = 770f;

	public static ulong MusicPackToUpdate;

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
	/// The default value is Checking, which does not block UploadAllowed, since only Found does.
	/// </summary>
	public CustomMusicUploadUI.HashMatch hashCheck;

	public enum HashMatch
	{
		Checking,
		Found,
		NotFound
	}
}
