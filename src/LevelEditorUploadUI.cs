/*
 * Drives the upload panel. Setup reads the editor's current level and shows indicators for save
 * state, name uniqueness, completion, screenshot and hash. It resizes the panel to hide or show
 * the update section, depending on whether the user has created levels before, and may start an
 * asynchronous hash lookup. Setup disables both buttons, and only HashCheckResult enables them
 * again. The button handlers check their conditions again before calling into LevelEditor.
 * ButtonUpdate stores the chosen level id in LevelToUpdate, and ButtonDoUpdate then sends the
 * update for it.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelEditorUploadUI : MonoBehaviour
{
    public JALVIRIOButton uploadButton;
    public JALVIRIOButton updateButton;

    public Text levelNameText;
    public GameObject checkingUniqueName;
    public GameObject errorUniqueName;
    public GameObject errorNoScreenshot;
    public GameObject errorNotCompleted;
    public GameObject checkingHash;
    public GameObject errorHashMatch;
    public GameObject requiresSave;

    public FinalMenuScrollerButton scrollerLevel;
    public FinalMenuScrollerButton scrollerPreview;

    public GameObject[] extraUpdateObjects;
    public Text updateLevelNameText;
    public InputField changeInfo;
    public Toggle allowReuse;

    public RawImage screenshot;
    public Texture2D noScreenshotTexture;

    /// <summary>
    /// Indexed in step with scrollerLevel.Labels, so CreatedLevels and CreatedLevelNames must list
    /// the same levels in the same order.
    /// </summary>
    private ulong[] scrollerLevelIds;

    /// <summary>
    /// Panel heights: 570 when the update section is hidden, 770 when it is shown.
    /// </summary>
    private const float heightWithoutUpdate = 570.0f;
    private const float heightWithUpdate = 770.0f;

    /// <summary>
    /// Static, so the id chosen in ButtonUpdate is still there for ButtonDoUpdate and the workshop
    /// button. Zero means no level has been chosen.
    /// </summary>
    public static ulong LevelToUpdate;
    public HashMatch hashCheck;
    public enum HashMatch
    {
        Checking,
        Found,
        NotFound
    }

    public void Setup()
    {
        UGCLevel ugcLevel = LevelEditor.Instance.ugcLevel;
        bool levelCompleted = LevelEditor.HasLevelBeenCompleted(ugcLevel);
        bool levelSaved = LevelEditor.Instance.IsLevelSavedAsCurrent();

        requiresSave.SetActive(!levelSaved);

        checkingUniqueName.SetActive(LevelEditor.CurrentNameUniqueness == LevelEditor.NameCheckResult.Checking);
        errorUniqueName.SetActive(levelCompleted && LevelEditor.CurrentNameUniqueness == LevelEditor.NameCheckResult.NotUnique);
        levelNameText.enabled = levelCompleted && LevelEditor.CurrentNameUniqueness == LevelEditor.NameCheckResult.Unique;
        levelNameText.text = ugcLevel.levelName;

        errorNoScreenshot.SetActive(ugcLevel.previewImage == null);
        errorNotCompleted.SetActive(!levelCompleted);
        screenshot.texture = ugcLevel.previewImage ?? noScreenshotTexture;

        // If the lookup is never started, or the hash is already known, nothing enables these
        // buttons again.
        uploadButton.interactable = false;
        updateButton.interactable = false;

        scrollerLevelIds = JALVIRIOSteamUGC.CreatedLevels.ToArray();
        // No created levels means nothing to update, so the update controls are hidden.
        if (scrollerLevelIds.Length == 0)
        {
            GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, heightWithoutUpdate);
            updateButton.gameObject.SetActive(false);
            scrollerPreview.gameObject.SetActive(false);
            scrollerLevel.gameObject.SetActive(false);
            for (int i = 0; i < extraUpdateObjects.Length; i++)
            {
                extraUpdateObjects[i].SetActive(false);
            }
        }
        else
        {
            GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, heightWithUpdate);

            scrollerLevel.Labels = JALVIRIOSteamUGC.CreatedLevelNames.ToArray();
            // Preselects the first created level whose name matches. If none matches, Index is
            // left unchanged.
            for (int i = 0; i < JALVIRIOSteamUGC.CreatedLevelNames.Count; i++)
            {
                if (JALVIRIOSteamUGC.CreatedLevelNames[i] == ugcLevel.levelName)
                {
                    scrollerLevel.Index = i;
                    break;
                }
            }
        }

        // A hash recorded as uploaded is reported at once, without a query.
        if (!LevelEditor.UploadedLevels.Contains(ugcLevel.md5Hash))
        {
            hashCheck = HashMatch.Checking;
            checkingHash.SetActive(true);
            errorHashMatch.SetActive(false);
            // Queries only when Steam is running and the level is saved. Otherwise hashCheck stays
            // Checking and its indicator stays visible.
            if (SteamManager.Initialized && levelSaved)
            {
                JALVIRIOSteamUGC.IsLevelHashUsed(ugcLevel.md5Hash, HashCheckResult);
            }
        }
        else
        {
            hashCheck = HashMatch.Found;
            checkingHash.SetActive(false);
            errorHashMatch.SetActive(true);
        }
    }

    void HashCheckResult(JALVIRIOSteamUGC.UGCQueryResult result, bool success)
    {
        // Any matching result counts as a match. The success flag is not read.
        hashCheck = result.totalMatchingResults == 0 ? HashMatch.NotFound : HashMatch.Found;
        checkingHash.SetActive(false);
        if (hashCheck == HashMatch.Found)
        {
            uploadButton.interactable = false;
            updateButton.interactable = false;
            errorHashMatch.SetActive(true);
        }
        else
        {
            // Conditions are checked again at callback time, since the level state may have
            // changed while the query ran.
            uploadButton.interactable = UploadAllowed();
            updateButton.interactable = UpdateAllowed();
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonUpload()
    {
        if (UploadAllowed())
        {
            LevelEditor.Instance.UploadLevel(allowReuse.isOn);

            LevelEditorUI.Instance.ShowUploadingPanel();
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonUpdate()
    {
        if (UpdateAllowed())
        {
            // Records the level picked in the scroller, then opens the confirmation panel.
            LevelToUpdate = scrollerLevelIds[scrollerLevel.Index];
            updateLevelNameText.text = scrollerLevel.Labels[scrollerLevel.Index];
            LevelEditorUI.Instance.ShowUpdatePanel();
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonDoUpdate()
    {
        if (UpdateAllowed())
        {
            // Passes true when the preview scroller is on its first entry.
            LevelEditor.Instance.UpdateLevel(LevelToUpdate, scrollerPreview.Index == 0, changeInfo.text, allowReuse.isOn);
            LevelEditorUI.Instance.ShowUploadingPanel();
        }
    }

    [Beebyte.Obfuscator.SkipRenameAttribute]
    public void ButtonOpenWorkshopToUpdateLevel()
    {
        // ulong.MinValue is 0, so this skips when no level has been chosen.
        if (LevelToUpdate > ulong.MinValue)
        {
            JALVIRIOSteamUGC.OpenWorkshopToLevel(LevelToUpdate);
        }
    }

    public bool UploadAllowed()
    {
        // Same as UpdateAllowed, but also requires a name already confirmed as unique.
        return LevelEditor.CurrentNameUniqueness == LevelEditor.NameCheckResult.Unique && LevelEditor.HasLevelBeenCompleted(LevelEditor.Instance.ugcLevel) && LevelEditor.Instance.DoesCurrentPreviewImageExist() && LevelEditor.Instance.IsLevelSavedAsCurrent();
    }

    public bool UpdateAllowed()
    {
        return LevelEditor.HasLevelBeenCompleted(LevelEditor.Instance.ugcLevel) && LevelEditor.Instance.DoesCurrentPreviewImageExist() && LevelEditor.Instance.IsLevelSavedAsCurrent();
    }
}
