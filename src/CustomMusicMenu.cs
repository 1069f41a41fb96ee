/*
 * Builds a music pack from audio files in the local custom-music folder, shows it as up to 14 slot
 * rows, previews tracks through a sound source, and uploads the pack to the Steam Workshop.
 * Picking a file adds it to parallel path/name arrays, and then SetMusicsInPack compacts those
 * arrays, totals their size and redraws the rows. A coroutine then test-opens the file with FMOD
 * and removes it if that fails. Before upload, the files and a manifest are copied into a fresh
 * temp folder and a preview screenshot is captured. Static fields (Instance, upload and name-check
 * status, temp folder path, workshop link) are shared with the upload UI classes, and the temp
 * folder is deleted after an upload result and on destroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Beebyte.Obfuscator;
using FMOD;
using FMODUnity;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

public class CustomMusicMenu : MonoBehaviour
{
	/// <summary>
	/// Returns returnThis so a caller can report and return in one statement. ErrorText
	/// dereferences Instance, so this is only usable while a menu exists (set in Awake, cleared in
	/// OnDestroy).
	/// </summary>
	public static bool DisplayError(string message, bool returnThis)
	{
		UnityEngine.Debug.Log("DisplayError: " + message);
		CustomMusicMenu.ErrorText(message);
		return returnThis;
	}

	public static bool DisplayWarning(string message, bool returnThis)
	{
		UnityEngine.Debug.Log("DisplayWarning: " + message);
		CustomMusicMenu.WarningText(message);
		return returnThis;
	}

	/// <summary>
	/// Instance is set before anything else so that the static text helpers work. The cached
	/// colours start fully transparent; WarningText and ErrorText raise their alpha to 1, and
	/// UpdateInfoTexts fades it back down.
	/// </summary>
	public void Awake()
	{
		FadeScreen.SnapToValue(1f);
		FadeScreen.CrossFadeTarget = 0f;
		CustomMusicMenu.Instance = this;
		this.menuOverlay.SetActive(false);
		this.musicPack = new UGCMusicPack();
		InputField inputField = this.packName;
		// The validator is combined with any existing one, so every typed character passes through
		// PackNameValidate.
		inputField.onValidateInput = (InputField.OnValidateInput)Delegate.Combine(inputField.onValidateInput, new InputField.OnValidateInput((string input, int charIndex, char addedChar) => this.PackNameValidate(addedChar)));
		// At startup the trimmed field is usually empty, which ChangePackName rejects, so the name
		// falls back to "Unnamed Pack".
		this.PackNameChanged();
		this.warningTextColour = this.warningText.color;
		this.errorTextColour = this.errorText.color;
		this.warningTextColour.a = 0f;
		this.errorTextColour.a = 0f;
		this.AddReadme();
		SaveManager.LocalCustomMusicsDirectory();
	}

	private void Start()
	{
		this.SetMusicsInPack();
	}

	/// <summary>
	/// Releases the pack, stops the preview and removes the temp upload folder. Once Instance is
	/// nulled, the static text helpers would dereference null until another menu wakes.
	/// </summary>
	public void OnDestroy()
	{
		if (this.musicPack != null)
		{
			this.musicPack.Unload();
			this.musicPack = null;
		}
		// Unity's bool conversion is also false for a destroyed component, not only for null.
		if (this.musicSource)
		{
			this.musicSource.Stop(true, false);
		}
		if (!string.IsNullOrEmpty(CustomMusicMenu.CurrentMusicPackFolder) && Directory.Exists(CustomMusicMenu.CurrentMusicPackFolder))
		{
			SaveManager.DeleteDirectory(CustomMusicMenu.CurrentMusicPackFolder, true);
		}
		CustomMusicMenu.Instance = null;
	}

	public void Update()
	{
		// Re-checked every frame so the button follows added or removed files and name edits.
		this.uploadButton.interactable = this.PackIsValidForUpload();
	}

	private bool PackIsValidForUpload()
	{
		// Requires at least one file, a total strictly below MaxPackSize and a non-blank name; for
		// example, a pack of exactly 104857600 bytes is rejected.
		return this.numLoadedMusic >= 1 && this.packSize < MaxPackSize && this.packName.text.Trim().Length > 0;
	}

	private void LateUpdate()
	{
		this.UpdateInfoTexts();
	}

	/// <summary>
	/// Stamps the current frame; UpdateInfoTexts shows info text only on the frame it was set, so a
	/// caller must call this every frame to keep it visible.
	/// </summary>
	public static void InfoText(string text)
	{
		CustomMusicMenu.Instance.infoTextFrame = Time.frameCount;
		CustomMusicMenu.Instance.infoText.text = text;
	}

	public static void WarningText(string text)
	{
		CustomMusicMenu.Instance.warningText.text = text;
		CustomMusicMenu.Instance.warningTextColour.a = 1f;
	}

	public static void ErrorText(string text)
	{
		CustomMusicMenu.Instance.errorText.text = text;
		CustomMusicMenu.Instance.errorTextColour.a = 1f;
	}

	/// <summary>
	/// Priority is error, then warning, then info. Alpha drops by 0.3 per second, so a message set
	/// to alpha 1 fades out in about 3.3 seconds and then its text is cleared. While an error is
	/// showing, a pending warning keeps fading in the background.
	/// </summary>
	private void UpdateInfoTexts()
	{
		if (this.errorText.text != "")
		{
			this.errorTextColour.a = this.errorTextColour.a - Time.deltaTime * ErrorTextFadeSpeed;
			this.infoText.enabled = false;
			this.warningText.enabled = false;
			this.errorText.enabled = true;
			if (this.warningText.text != "")
			{
				this.warningTextColour.a = this.warningTextColour.a - Time.deltaTime * WarningTextFadeSpeed;
			}
			// Clearing the text ends this branch, so on the next frame a warning or info text can
			// show.
			if (this.errorTextColour.a <= 0f)
			{
				this.errorTextColour.a = 0f;
				this.errorText.text = "";
			}
			this.errorText.color = this.errorTextColour;
			return;
		}
		if (this.warningText.text != "")
		{
			this.warningTextColour.a = this.warningTextColour.a - Time.deltaTime * WarningTextFadeSpeed;
			this.infoText.enabled = false;
			this.warningText.enabled = true;
			this.errorText.enabled = false;
			if (this.warningTextColour.a <= 0f)
			{
				this.warningTextColour.a = 0f;
				this.warningText.text = "";
			}
			this.warningText.color = this.warningTextColour;
			return;
		}
		if (this.infoTextFrame == Time.frameCount)
		{
			this.infoText.enabled = true;
			this.warningText.enabled = false;
			this.errorText.enabled = false;
			return;
		}
		this.infoText.enabled = false;
		this.warningText.enabled = false;
		this.errorText.enabled = false;
	}

	/// <summary>
	/// Lists files in the local folder that are not already in the pack. Names are compared
	/// case-insensitively via ToLower and the list is then sorted. LoadMusicFile indexes this list,
	/// so it must match the buttons built from it.
	/// </summary>
	public void FindAllLocalMusics()
	{
		this.validMusicFiles.Clear();
		string[] musicFiles = SaveManager.GetAllFilesOfType(SaveManager.LocalCustomMusicsDirectory(), "*.wav|*.WAV|*.ogg|*.OGG|*.mp3|*.MP3|*.flac|*.FLAC", false);
		// Only bare file names are kept; LoadMusicFile joins them back onto the folder path.
		musicFiles = SaveManager.StripPaths(musicFiles);
		int fileCount = musicFiles.Length;
		for (int i = 0; i < fileCount; i++)
		{
			string value = musicFiles[i];
			string lowerName = value.ToLower();
			bool alreadyLoaded = false;
			for (int j = 0; j < this.numLoadedMusic; j++)
			{
				if (lowerName == this.loadedMusicNames[j].ToLower())
				{
					alreadyLoaded = true;
					break;
				}
			}
			if (!alreadyLoaded)
			{
				this.validMusicFiles.Add(value);
			}
		}
		this.validMusicFiles.Sort();
	}

	/// <summary>
	/// Rejects names containing '#' or '+', then appends the file at index numLoadedMusic. The
	/// overlay closes in every case, including a rejected name.
	/// </summary>
	public void LoadMusicFile(int index)
	{
		string fileName = this.validMusicFiles[index];
		bool validName = true;
		if (fileName.Contains("#"))
		{
			CustomMusicMenu.DisplayError("File cannot contain '#' character", false);
			validName = false;
		}
		else if (fileName.Contains("+"))
		{
			CustomMusicMenu.DisplayError("File cannot contain '+' character", false);
			validName = false;
		}
		if (validName)
		{
			string filePath = Path.Combine(SaveManager.LocalCustomMusicsDirectory(), fileName);
			if (File.Exists(filePath))
			{
				this.loadedMusicNames[this.numLoadedMusic] = fileName;
				this.loadedMusic[this.numLoadedMusic] = filePath;
				this.numLoadedMusic++;
			}
			// The row appears at once, and the check below may then remove it. LoadAndCheckMusic
			// has no yield before it ends, so StartCoroutine runs it to completion right here.
			this.SetMusicsInPack();
			base.StartCoroutine(this.LoadAndCheckMusic(filePath));
		}
		this.ButtonCloseMenuOverlay();
	}

	/// <summary>
	/// Copies every slot that has a name and an existing file, in order, into new arrays. This
	/// drops nulled or deleted entries: slots [A, null, B] become [A, B] with count 2, rows 0–1
	/// show A and B, and row 2 shows the add row. packSize is re-summed from the file lengths on
	/// disk. RemoveMusic relies on this by nulling an entry and calling here.
	/// </summary>
	private void SetMusicsInPack()
	{
		string[] packedMusic = new string[14];
		string[] packedNames = new string[14];
		int packedCount = 0;
		this.packSize = 0L;
		this.packSizeTooLarge.SetActive(false);
		for (int i = 0; i < 14; i++)
		{
			// Every row is cleared first, so rows past the compacted count stay blank.
			this.listElements[i].Clear();
			if (!string.IsNullOrEmpty(this.loadedMusicNames[i]) && File.Exists(this.loadedMusic[i]))
			{
				packedMusic[packedCount] = this.loadedMusic[i];
				packedNames[packedCount] = this.loadedMusicNames[i];
				this.listElements[packedCount].Set(packedCount, this.loadedMusicNames[i]);
				this.packSize += new FileInfo(this.loadedMusic[i]).Length;
				packedCount++;
			}
		}
		// The add row appears only while a slot is free; with 14 files there is none.
		if (packedCount < 14)
		{
			this.listElements[packedCount].SetAdd();
		}
		if (this.packSize > MaxPackSize)
		{
			this.packSizeTooLarge.SetActive(true);
		}
		this.loadedMusic = packedMusic;
		this.loadedMusicNames = packedNames;
		this.numLoadedMusic = packedCount;
		// Compaction can move the playing track to another row index, so its marker is reapplied
		// or playback stops.
		this.StopMusicIfNotInList();
	}

	/// <summary>
	/// Matches the playing file by full path. If no remaining slot holds it, the preview is
	/// stopped.
	/// </summary>
	private void StopMusicIfNotInList()
	{
		if (this.loadedClip != null)
		{
			for (int i = 0; i < this.numLoadedMusic; i++)
			{
				if (this.loadedMusic[i] == this.loadedClip)
				{
					this.listElements[i].SetIsPlaying();
					return;
				}
			}
			this.musicSource.Stop(true, false);
		}
	}

	/// <summary>
	/// Without Steam, the status goes straight to UploadFailed, which ends the uploading panel's
	/// wait loop. The pack is prepared again here so the copied files match the current list.
	/// </summary>
	public void UploadMusicPack()
	{
		if (SteamManager.Initialized)
		{
			this.PrepareMusicPackForUpload();
			if (this.PackIsValidForUpload())
			{
				CustomMusicMenu.CurrentUploadStatus = CustomMusicMenu.UploadStatus.Uploading;
				JALVIRIOSteamUGC.UploadMusicPack(this.musicPack, CustomMusicMenu.CurrentMusicPackFolder, this.GetCurrentPreviewImagePath(), new JALVIRIOSteamUGC.UGCUploadData.CompleteCallback(this.UploadMusicPackResult));
			}
			else
			{
				CustomMusicMenu.DisplayError("Something is invalid in the pack", false);
			}
		}
		else
		{
			CustomMusicMenu.CurrentUploadStatus = CustomMusicMenu.UploadStatus.UploadFailed;
		}
	}

	/// <summary>
	/// Order matters: compact the list, check validity, capture the preview, replace the previous
	/// temp folder with a new random one, write the manifest, copy the files under their bare names
	/// (overwriting), then point musicPack at the folder. An invalid pack leaves the previous
	/// folder and musicPack.directory untouched.
	/// </summary>
	public void PrepareMusicPackForUpload()
	{
		this.SetMusicsInPack();
		if (this.PackIsValidForUpload())
		{
			this.CreatePreviewTexture();
			if (!string.IsNullOrEmpty(CustomMusicMenu.CurrentMusicPackFolder) && Directory.Exists(CustomMusicMenu.CurrentMusicPackFolder))
			{
				SaveManager.DeleteDirectory(CustomMusicMenu.CurrentMusicPackFolder, true);
			}
			CustomMusicMenu.CurrentMusicPackFolder = SaveManager.GetRandomTempSubDirectory();
			this.AddManifest(CustomMusicMenu.CurrentMusicPackFolder);
			for (int i = 0; i < this.numLoadedMusic; i++)
			{
				File.Copy(this.loadedMusic[i], Path.Combine(CustomMusicMenu.CurrentMusicPackFolder, SaveManager.StripPath(this.loadedMusic[i])), true);
			}
			this.musicPack.directory = CustomMusicMenu.CurrentMusicPackFolder;
			this.musicPack.name = this.packName.text;
		}
	}

	public void UpdateMusicPack(ulong fileId, bool setPreview, string changeInfo)
	{
	}

	public void UploadMusicPackResult(JALVIRIOSteamUGC.UGCUploadData data, bool success)
	{
		if (success)
		{
			CustomMusicMenu.CurrentUploadStatus = CustomMusicMenu.UploadStatus.UploadSuccess;
			CustomMusicMenu.InfoText("Music Pack Uploaded Successfully");
			CustomMusicMenu.LastWorkshopLink = "steam://url/CommunityFilePage/" + data.publishedFileId.ToString();
			GameManager.OpenURL(CustomMusicMenu.LastWorkshopLink);
			this.ShowUploadedPanel();
			CustomMusicManager.UploadedMusicPacks.Add(this.musicPack.md5Hash);
		}
		else
		{
			CustomMusicMenu.CurrentUploadStatus = CustomMusicMenu.UploadStatus.UploadFailed;
			CustomMusicMenu.ErrorText("Failed to upload texture pack: " + data.result.ToString());
			this.ShowUploadedFailedPanel();
		}
		if (!string.IsNullOrEmpty(CustomMusicMenu.CurrentMusicPackFolder) && Directory.Exists(CustomMusicMenu.CurrentMusicPackFolder))
		{
			SaveManager.DeleteDirectory(CustomMusicMenu.CurrentMusicPackFolder, true);
		}
	}

	[SkipRename]
	public void ButtonOpenLastWorkshopLink()
	{
		if (!string.IsNullOrEmpty(CustomMusicMenu.LastWorkshopLink))
		{
			GameManager.OpenURL(CustomMusicMenu.LastWorkshopLink);
		}
	}

	/// <summary>
	/// Hides the main canvas and shows the preview canvas with the pack name. It forces a camera
	/// render and captures the screen to a texture. That texture is scaled to 1280x720, saved as
	/// JPG quality 84 to the preview path, and then the canvases are restored. The previous texture
	/// is destroyed before being replaced. CustomMusicUploadUI.UploadAllowed requires this file to
	/// exist.
	/// </summary>
	public void CreatePreviewTexture()
	{
		this.canvas.alpha = 0f;
		this.previewCanvas.alpha = 1f;
		this.previewPackName.text = this.packName.text;
		Camera.main.Render();
		if (this.musicPack.previewImage != null)
		{
			UnityEngine.Object.DestroyImmediate(this.musicPack.previewImage);
			this.musicPack.previewImage = null;
		}
		this.musicPack.previewImage = ScreenCapture.CaptureScreenshotAsTexture();
		TextureScale.Bilinear(this.musicPack.previewImage, 1280, 720);
		byte[] bytes = this.musicPack.previewImage.EncodeToJPG(84);
		File.WriteAllBytes(this.GetCurrentPreviewImagePath(), bytes);
		this.previewCanvas.alpha = 0f;
		this.canvas.alpha = 1f;
	}

	public string GetCurrentPreviewImagePath()
	{
		return SaveManager.LocalCreatedMusicPackPreviewTempFile();
	}

	public bool DoesCurrentPreviewImageExist()
	{
		return File.Exists(this.GetCurrentPreviewImagePath());
	}

	/// <summary>
	/// Returns '\0' for characters outside the allowed set; Unity's InputField does not insert a
	/// character when the validator returns '\0'.
	/// </summary>
	private char PackNameValidate(char charToValidate)
	{
		string value = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789_ ()[]{}&!%$#@^<>.,'/\\-+*:";
		if (value.IndexOf(charToValidate) < 0)
		{
			charToValidate = '\0';
		}
		return charToValidate;
	}

	/// <summary>
	/// Uses the same character set as PackNameValidate and also rejects an empty name. An accepted
	/// name resets the uniqueness status to Checking. Without Steam no query is sent, so the status
	/// stays Checking and UploadAllowed stays false.
	/// </summary>
	public bool ChangePackName(string newName)
	{
		bool result = true;
		string value = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789_ ()[]{}&!%$#@^<>.,'/\\-+*:";
		for (int i = 0; i < newName.Length; i++)
		{
			if (value.IndexOf(newName[i]) < 0)
			{
				result = false;
				break;
			}
		}
		if (string.IsNullOrEmpty(newName))
		{
			result = false;
		}
		if (result)
		{
			this.musicPack.name = newName;
			CustomMusicMenu.CurrentNameUniqueness = CustomMusicMenu.NameCheckResult.Checking;
			if (SteamManager.Initialized)
			{
				JALVIRIOSteamUGC.IsMusicPackNameAvailable(newName, new JALVIRIOSteamUGC.UGCQueryResult.CompleteCallback(this.MusicPackCheckResult));
			}
		}
		return result;
	}

	public void MusicPackCheckResult(JALVIRIOSteamUGC.UGCQueryResult result, bool success)
	{
		// Only the match count decides: zero results means Unique, and any match means NotUnique.
		CustomMusicMenu.CurrentNameUniqueness = ((result.totalMatchingResults == 0u) ? CustomMusicMenu.NameCheckResult.Unique : CustomMusicMenu.NameCheckResult.NotUnique);
		// The panel is refreshed only if it is visible; otherwise its Setup reads the status when
		// it opens.
		if (this.uploadOverlayPanel != null)
		{
			CustomMusicUploadUI uploadUI = this.uploadOverlayPanel.GetComponent<CustomMusicUploadUI>();
			if (uploadUI != null && uploadUI.gameObject.activeInHierarchy)
			{
				uploadUI.UpdateNameCheck();
			}
		}
	}

	/// <summary>
	/// Trims the field and, if the name is rejected, restores the last accepted name. For example,
	/// "   " trims to "", fails, and the field goes back to the previous name, or to "Unnamed Pack"
	/// if there was none.
	/// </summary>
	[SkipRename]
	public void PackNameChanged()
	{
		this.packName.text = this.packName.text.Trim();
		if (!this.ChangePackName(this.packName.text))
		{
			if (string.IsNullOrEmpty(this.musicPack.name))
			{
				this.musicPack.name = "Unnamed Pack";
			}
			this.packName.text = this.musicPack.name;
		}
	}

	[SkipRename]
	public void ButtonOpenFolder()
	{
		this.AddReadme();
		Application.OpenURL("file://" + SaveManager.LocalCustomMusicsDirectory());
	}

	/// <summary>
	/// Rewrites the readme from scratch each time it is called (on Awake and before opening the
	/// folder). Its stated extensions and limits mirror the FindAllLocalMusics filter, the 14 slots
	/// and MaxPackSize.
	/// </summary>
	public void AddReadme()
	{
		string path = Path.Combine(SaveManager.LocalCustomMusicsDirectory(), "_Readme.txt");
		if (File.Exists(path))
		{
			File.Delete(path);
		}
		StreamWriter streamWriter = new StreamWriter(path, false);
		streamWriter.WriteLine("Music Pack Requirements");
		streamWriter.WriteLine("");
		streamWriter.WriteLine("Add music files to this folder so they can be selected in game.");
		streamWriter.WriteLine("");
		streamWriter.WriteLine("Valid music file formats/extensions are: .mp3/.MP3, .flac/.FLAC, .wav/.WAV, .ogg/.OGG");
		streamWriter.WriteLine("You'll typically want to use MP3 or OGG files as they are compressed and much smaller than WAV files.");
		streamWriter.WriteLine("");
		streamWriter.WriteLine("Total music pack sizes are restricted to 100MB and to a maximum of 14 music files.");
		streamWriter.AutoFlush = true;
		streamWriter.Close();
		streamWriter.Dispose();
	}

	/// <summary>
	/// Writes a header line, the value 1, the file count, then one file name per line in slot
	/// order. It must run after SetMusicsInPack so the count and names match the files copied next
	/// to it.
	/// </summary>
	public void AddManifest(string directory)
	{
		string path = Path.Combine(directory, "_manifest.dat");
		if (File.Exists(path))
		{
			File.Delete(path);
		}
		StreamWriter streamWriter = new StreamWriter(path, false);
		streamWriter.WriteLine("// Don't modify this manifest file or the pack will load incorrectly");
		streamWriter.WriteLine(1.ToString());
		streamWriter.WriteLine(this.numLoadedMusic.ToString());
		for (int i = 0; i < this.numLoadedMusic; i++)
		{
			streamWriter.WriteLine(this.loadedMusicNames[i]);
		}
		streamWriter.AutoFlush = true;
		streamWriter.Close();
		streamWriter.Dispose();
	}

	[SkipRename]
	public void ButtonReloadMusics()
	{
	}

	/// <summary>
	/// The pack is prepared before Setup so the upload panel reads the current name and the freshly
	/// written preview image.
	/// </summary>
	[SkipRename]
	public void ButtonUpload()
	{
		this.PrepareMusicPackForUpload();
		this.uploadOverlayPanel.GetComponent<CustomMusicUploadUI>().Setup();
		this.menuOverlay.SetActive(true);
		this.uploadOverlayPanel.SetActive(true);
		this.loadOverlayPanel.SetActive(false);
		this.uploadedOverlayPanel.SetActive(false);
		this.uploadedFailedOverlayPanel.SetActive(false);
		this.uploadingOverlayPanel.SetActive(false);
		this.updateOverlayPanel.SetActive(false);
	}

	/// <summary>
	/// Rescans the folder and rebuilds the picker buttons, then shows only the load panel.
	/// </summary>
	public void LoadMusic()
	{
		int num = 1;
		this.FindAllLocalMusics();
		this.loadUI.SetupLevelButtons(this.validMusicFiles);
		if (num != 0)
		{
			this.menuOverlay.SetActive(true);
			this.uploadOverlayPanel.SetActive(false);
			this.loadOverlayPanel.SetActive(true);
			this.uploadedOverlayPanel.SetActive(false);
			this.uploadedFailedOverlayPanel.SetActive(false);
			this.uploadingOverlayPanel.SetActive(false);
			this.updateOverlayPanel.SetActive(false);
		}
	}

	public void Unload()
	{
		for (int i = 0; i < 12; i++)
		{
			this.loadedMusic[i] = null;
		}
	}

	[SkipRename]
	public void BackToMenu()
	{
		GameManager.LoadMenu(true, false);
	}

	[SkipRename]
	public void ShowUploadedPanel()
	{
		this.menuOverlay.SetActive(true);
		this.uploadOverlayPanel.SetActive(false);
		this.loadOverlayPanel.SetActive(false);
		this.uploadedOverlayPanel.SetActive(true);
		this.uploadedFailedOverlayPanel.SetActive(false);
		this.uploadingOverlayPanel.SetActive(false);
		this.updateOverlayPanel.SetActive(false);
	}

	[SkipRename]
	public void ShowUploadedFailedPanel()
	{
		this.menuOverlay.SetActive(true);
		this.uploadOverlayPanel.SetActive(false);
		this.loadOverlayPanel.SetActive(false);
		this.uploadedOverlayPanel.SetActive(false);
		this.uploadedFailedOverlayPanel.SetActive(true);
		this.uploadingOverlayPanel.SetActive(false);
		this.updateOverlayPanel.SetActive(false);
	}

	[SkipRename]
	public void ShowUploadingPanel()
	{
		this.menuOverlay.SetActive(true);
		this.uploadOverlayPanel.SetActive(false);
		this.loadOverlayPanel.SetActive(false);
		this.uploadedOverlayPanel.SetActive(false);
		this.uploadedFailedOverlayPanel.SetActive(false);
		this.uploadingOverlayPanel.SetActive(true);
		this.updateOverlayPanel.SetActive(false);
		this.uploadingOverlayPanel.GetComponent<CustomMusicUploadingUI>().Setup();
	}

	[SkipRename]
	public void ShowUpdatePanel()
	{
		this.menuOverlay.SetActive(true);
		this.uploadOverlayPanel.SetActive(false);
		this.loadOverlayPanel.SetActive(false);
		this.uploadedOverlayPanel.SetActive(false);
		this.uploadedFailedOverlayPanel.SetActive(false);
		this.uploadingOverlayPanel.SetActive(false);
		this.updateOverlayPanel.SetActive(true);
	}

	[SkipRename]
	public void ButtonCloseMenuOverlay()
	{
		this.menuOverlay.SetActive(false);
		InputSystem.SelectUIObject(null);
	}

	/// <summary>
	/// StopMusic first clears every row's playing marker. loadedClip keeps the path so
	/// StopMusicIfNotInList can find the track after rows are reordered.
	/// </summary>
	[SkipRename]
	public void PlayMusic(int index)
	{
		this.StopMusic();
		string musicPath = this.loadedMusic[index];
		this.loadedClip = musicPath;
		this.musicSource.FMODStreamFile(musicPath, false, false);
	}

	/// <summary>
	/// Opens the file as an FMOD stream only to test that it decodes; the sound is released on
	/// success and its handle cleared in both cases. On failure, the first slot holding this path
	/// is removed.
	/// </summary>
	private IEnumerator LoadAndCheckMusic(string file)
	{
		bool failedToLoadSong = false;
		Sound sound;
		RESULT result = RuntimeManager.CoreSystem.createStream(file, MODE.CREATESTREAM, out sound);
		if (result != RESULT.OK)
		{
			failedToLoadSong = true;
		}
		else
		{
			sound.release();
		}
		sound.clearHandle();
		if (failedToLoadSong)
		{
			UnityEngine.Debug.LogError("Song load error: " + result.ToString());
			CustomMusicMenu.DisplayError("Failed to load file. If converted to OGG, try another conversion tool.", false);
			for (int i = 0; i < this.numLoadedMusic; i++)
			{
				if (this.loadedMusic[i] == file)
				{
					this.RemoveMusic(i);
					break;
				}
			}
		}
		yield break;
	}

	[SkipRename]
	public void StopMusic()
	{
		this.musicSource.Stop(true, false);
		this.loadedClip = null;
		for (int i = 0; i < this.numLoadedMusic; i++)
		{
			this.listElements[i].SetNotPlaying();
		}
	}

	[SkipRename]
	public void AddMusic(int index)
	{
		this.activeRow = index;
		this.LoadMusic();
	}

	/// <summary>
	/// Nulling the slot is enough, because SetMusicsInPack compacts the arrays: removing index 1 of
	/// [A, B, C] leaves [A, C].
	/// </summary>
	[SkipRename]
	public void RemoveMusic(int index)
	{
		this.loadedMusic[index] = null;
		this.loadedMusicNames[index] = null;
		this.SetMusicsInPack();
	}

	/// <summary>
	/// 100 * 1024 * 1024 bytes, compared against the summed file lengths in packSize.
	/// </summary>
	private const int MaxPackSize = 104857600;

	public static CustomMusicMenu Instance;

	/// <summary>
	/// Temp folder holding the copied pack; an empty string means none has been created.
	/// </summary>
	public static string CurrentMusicPackFolder = "";

	public static string CurrentMusicPackSimpleName = "NewPack";

	public UGCMusicPack musicPack;

	public static string LastWorkshopLink = "";

	public InputField packName;

	public GameObject menuOverlay;

	public GameObject uploadOverlayPanel;

	public GameObject loadOverlayPanel;

	public GameObject uploadedOverlayPanel;

	public GameObject uploadedFailedOverlayPanel;

	public GameObject uploadingOverlayPanel;

	public GameObject updateOverlayPanel;

	public JALVIRIOButton uploadButton;

	public CustomMusicLoadUI loadUI;

	public static CustomMusicMenu.UploadStatus CurrentUploadStatus = CustomMusicMenu.UploadStatus.NotUploading;

	public static CustomMusicMenu.NameCheckResult CurrentNameUniqueness = CustomMusicMenu.NameCheckResult.Checking;

	public GameObject packSizeTooLarge;

	public CanvasGroup canvas;

	public CanvasGroup previewCanvas;

	public Text previewPackName;

	private List<string> validMusicFiles = new List<string>();

	/// <summary>
	/// Parallel to loadedMusicNames: full paths here, bare file names there. After SetMusicsInPack,
	/// only entries [0, numLoadedMusic) are filled.
	/// </summary>
	private string[] loadedMusic = new string[14];

	private string[] loadedMusicNames = new string[14];

	public CustomMusicListElement[] listElements;

	private int numLoadedMusic;

	private long packSize;

	private const string EmptyString = "";

	/// <summary>
	/// Path of the track being previewed, or null when nothing is playing.
	/// </summary>
	private string loadedClip;

	public JALVIRIOSoundSource musicSource;

	private int activeRow;

	/// <summary>
	/// Starts at -1 so no frame matches before InfoText is first called.
	/// </summary>
	private int infoTextFrame = -1;

	private const float WarningTextFadeSpeed = 0.3f;

	private const float ErrorTextFadeSpeed = 0.3f;

	public Text infoText;

	public Text warningText;

	public Text errorText;

	private Color warningTextColour;

	private Color errorTextColour;

	public enum NameCheckResult
	{
		Checking,
		Unique,
		NotUnique
	}

	public enum UploadStatus
	{
		NotUploading,
		Uploading,
		UploadFailed,
		UploadSuccess
	}
}
