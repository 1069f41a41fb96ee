/*
 * Runs the level editor's life cycle and its level file work: opening, creating, saving, loading,
 * backing up and uploading levels, plus loading the texture and music packs a level refers to.
 * OnEnable builds the material tables, then either loads AutoLoadFile or builds a default level,
 * rebuilds every scene object from ugcLevel and records the first undo state; OnDestroy releases
 * packs, music and the preview texture. Most methods share state with the rest of the partial
 * class: ugcLevel, CurrentLevelFile, CurrentLevelSimpleName, UnsavedChanges and the parallel
 * CreatedLevel* arrays filled by FindAllLevelFiles. Uploads go through JALVIRIOSteamUGC and report
 * back through UploadLevelResult.
 */
using UnityEngine;
using Rewired;
using System.IO;
using System;
using FMODUnity;
using FMOD;

using System.Security.Cryptography;
using Steamworks;
using Random = UnityEngine.Random;
using Debug = UnityEngine.Debug;
using RTEditor;

public partial class LevelEditor : MonoBehaviour {
    /// <summary>
    /// Format version number written with saved levels.
    /// </summary>
    public const byte CurrentVersion = 8;
    /// <summary>
    /// Every preview texture and the converted thumbnail are sized to 1280 by 720.
    /// </summary>
    public const int PreviewImageWidth = 1280;
    public const int PreviewImageHeight = 720;
    //Files
    public const string LevelBackupExtension = ".bkp";
    public const string LevelLastSuccessBackupExtension = ".lsb";
    public const string TempLevelFile = "_TempLevel.tmp.lev";

    public const int CustomAppearanceStart = 500;
    public const int MaxCustomMaterials = 100;

    public IsoCamera isoCamera;
    public EditorObjectSelection editorObjectSelection;
    /// <summary>
    /// Set in OnEnable and cleared in OnDestroy, so it is null while no editor is active.
    /// </summary>
    public static LevelEditor Instance;  //The instance of this object
    public EditorCamera gizmosEditorCamera;
    public RotationGizmo rotationGizmo;
    public TranslationGizmo translationGizmo;
    public ScaleGizmo scaleGizmo;

    public CamMode camMode;

    public static EditMode CurrentMainMode = EditMode.Platforms;
    public LevelEditorRoom selectedRoom;
    public LevelEditorPlatform selectedPlatform;
    public LevelEditorStairs selectedStairs;
    public LevelEditorPlatform selectedZone;
    public LevelEditorCharacter selectedCharacter;
    public LevelEditorProp selectedProp;
    public LevelEditorWeapon selectedWeapon;
    public bool multipleCharacters;
    public bool multipleProps;
    public bool multipleWeapons;

    [HideInInspector]
    public bool connectingLogic;

    public UGCLevel ugcLevel;

    public Material highlightRoomMaterial;
    public Material invalidRoomMaterial;
    public Material highlightPlatformMaterial;
    public Material highlightStairsMaterial;
    public Material highlightZoneMaterial;
    public Material zoneMaterial;
    public Material zoneEndZoneMaterial;
    public GameObject[] factionObjects;
    public GameObject factionPlayer;
    public GameObject[] factionIDPlatforms;
    public GameObject factionIDPlatformPlayer;

    public GameObject enemySelector;
    public GameObject propSelector;
    private SphereCollider selectedPropGizmo;
    private bool propSelectorsCreated;
    public Material enemySelectorSelectedMaterial;
    public Material enemySelectorUnselectedMaterial;

    public LevelEditorPaintMaterials paintMaterials;
    public LevelEditorWeapons weapons;
    public LevelEditorProps props;
    public LevelEditorCharacters characters;
    public LevelEditorDoors doors;
    public LevelEditorMusic music;
    public Shader standardSpecShader;
    
    public const int CustomMusicStartIndex = 100;
    public GameObject missingObjectPrefab;
    public GameObject wallCornerSelectorPrefab;
    public GameObject wallCenterSelectorPrefab;

    public LevelEditorRoomPlacer roomPlacer;
    private Vector3 startAddRoomPosition;
    private Vector3 startAddPlatformPosition;
    private Vector3 startAddZonePosition;
    /// <summary>
    /// Whitelist of the characters a level name may contain.
    /// </summary>
    public const string ValidLevelNameChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789_ ()[]{}&!%$#@^<>.,'/\\-+*:";

    public JALVIRIOSoundSource musicSource;
    int[] prefabsIndices;
    string[] prefabFiles;
    int cursorChangedCount;

    /// <summary>
    /// The material tables must exist before any level is loaded, and the level must be loaded
    /// before the Recreate* calls build scene objects from ugcLevel.
    /// </summary>
    private void OnEnable() {
        FadeScreen.SnapToValue(1f);
        FadeScreen.CrossFadeTarget = 0f;

        Instance = this;
        LevelModifiers.ClearModifiers();

        LevelEditorUI.Instance = GetComponent<LevelEditorUI>();
        SetupCustomMaterialsIndices();
        CreateCustomMaterials(standardSpecShader);
        UGCExtraItemInfo.SetupDefaults();
        FindAllLevelFiles();
        FindAllPrefabFiles();

        // Starts as true and is cleared by a successful LoadLevel, or set from the hash comparison
        // below.
        UnsavedChanges = true;
        bool LevelExisted = false;
        if(!string.IsNullOrEmpty(AutoLoadFile)) {
            LevelExisted = LoadLevel(AutoLoadFile);
        } else {
            CreateNewLevel();
        }

        // A simple name that differs from the loaded file and has no ".lev" ending names a level
        // that was not picked from a file, so the path is built as SubDirectory/Name/Name.lev.
        if (AutoLoadFile != AutoSetLevelSimpleName && !string.IsNullOrEmpty(AutoSetLevelSimpleName) && !AutoSetLevelSimpleName.EndsWith(".lev")) {
            CurrentLevelSimpleName = AutoSetLevelSimpleName; //There isn't a level file yet but the user gave a file name for it (bake room -> editor)
            CurrentLevelFile = Path.Combine(SaveManager.LocalCreatedLevelSubDirectory(AutoSetLevelSimpleName), AutoSetLevelSimpleName + ".lev");
            if (File.Exists(CurrentLevelFile)) {
                // Compares the level in memory with the file on disk by hash and level name, so a
                // level that matches the file is not flagged as changed.
                UnsavedChanges = !IsLevelSavedAsCurrent(); //Check if the level is already saved. If it is we don't want to report unchanged levels as changed :)

                //Overwritting level with the new one, we can safely backup the success
                if (LevelExisted) {
                    // Only runs when AutoLoadFile loaded successfully; the file about to be
                    // overwritten is kept as the last-success backup.
                    BackupUGCLevelFileAsLastSuccess(CurrentLevelFile);
                }
            }
        }
        // Both static hand-over values are cleared, so the next enable creates a new level unless
        // a caller sets them again.
        AutoLoadFile = null;
        AutoSetLevelSimpleName = null;

        gizmosEditorCamera.Background.IsVisible = false;

        RecreateRooms(true);
        RecreatePlatforms();
        RecreateStairs();
        RecreateObjects(true);
        RecreateCharacters();

        LevelEditorUI.Instance.UpdateLevelInfo();

        RuntimeEditorApplication.RequiresUpdate = true;
        RuntimeEditorApplication.RequiresObjectClear = true;

        RecordState();

        // Forcing Iso first means ChangeCamMode always starts from Iso, whatever camMode held
        // before.
        camMode = CamMode.Iso;
        ChangeCamMode(CamMode.Free);

        SetMode(EditMode.Rooms, SubMode.EditRooms);
    }
    /// <summary>
    /// Texture packs and the preview texture are released here because they are not children of
    /// this object.
    /// </summary>
    private void OnDestroy() {
        Instance = null;

        if (musicSource && musicSource.IsPlaying) {
            musicSource.Stop(true, false);
        }
        for (int i = 0; i < texturePacks.Length; i++) {
            if(texturePacks[i] != null) {
                texturePacks[i].Unload();
                texturePacks[i] = null;
            }
        }
        if (ugcLevel != null && ugcLevel.previewImage) {
            DestroyImmediate(ugcLevel.previewImage);
        }
    }
    private void Start() {
        // Object selection and gizmos are turned off in the Rooms, Platforms and Logic modes and
        // on in every other mode.
        Instance.editorObjectSelection.enabled = CurrentMainMode != EditMode.Rooms && CurrentMainMode != EditMode.Platforms && CurrentMainMode != EditMode.Logic;
        LevelEditorUI.Instance.ModeChanged();
        LevelEditorUI.Instance.UpdateLevelSettingsOptions();

        // Workshop lists are only requested when the Steam client initialised; offline the editor
        // runs without them.
        if (SteamManager.Initialized) {
            JALVIRIOSteamUGC.GetCreatedLevels();
            JALVIRIOSteamUGC.BuildTexturePackList();
            JALVIRIOSteamUGC.BuildMusicPackList();
        }
    }

    /// <summary>
    /// Replaces ugcLevel with a fresh level holding one 30 by 45 room (x -15..15, z -15..30, wall
    /// height 8) and a small end zone at its far z edge.
    /// </summary>
    public void CreateNewLevel() {
        if (ugcLevel != null && ugcLevel.previewImage) {
            DestroyImmediate(ugcLevel.previewImage);
        }
        CurrentLevelFile = "";
        CurrentLevelSimpleName = "NewLevel" + Random.Range(0, 1000);
        ugcLevel = new UGCLevel();

        RecreateRooms(true);

        ugcLevel.levelName = "Unnamed Level";
        LevelEditorUI.Instance.levelName.text = ugcLevel.levelName;

        AddRoom(new Vector3(-15f, 0, -15f), new Vector3(15f, 0, 30f), 8f, true);
        AddZone(new Vector3(-2, 0, 28), new Vector3(2, 4, 30), 4f, true);
        // zoneStates[0] is taken to be the zone just added; it is set to end the level and not to
        // start combat.
        ugcLevel.zoneStates[0].StartCombat = false;
        ugcLevel.zoneStates[0].EndZone = true;

        ugcLevel.changed = true;
        ugcLevel.recreate = false;


        RuntimeEditorApplication.RequiresObjectClear = true;
        // Draws new random names until one is free, for at most ten draws; for example, if
        // "NewLevel42" is taken, a new number is drawn, and after ten taken names the last one is
        // kept.
        int tries = 10;
        while (!IsUniqueLevelSaveName(CurrentLevelSimpleName)) {
            tries--;
            CurrentLevelSimpleName = "NewLevel" + Random.Range(0, 1000);
            if (tries == 0) {
                break;
            }
        }
        if (SteamManager.Initialized) {
            JALVIRIOSteamUGC.IsLevelNameAvailable(ugcLevel.levelName, LevelCheckResult);
        }
    }

    /// <summary>
    /// Returns true only when a file path is set, the level in memory has both a hash and a name,
    /// and the file's stored hash and name equal them; any empty value gives false.
    /// </summary>
    public bool IsLevelSavedAsCurrent() {
        bool IsSaved = false;
        if (!string.IsNullOrEmpty(CurrentLevelFile)) {
            if (!string.IsNullOrEmpty(ugcLevel.md5Hash) && !string.IsNullOrEmpty(ugcLevel.levelName)) {
                string savedLevelName;
                string md5Hash = GetHashFromFile(CurrentLevelFile, out savedLevelName);
                if (ugcLevel.md5Hash == md5Hash && ugcLevel.levelName == savedLevelName) {
                    IsSaved = true;
                }
            }
        }
        return IsSaved;
    }

    public void SaveCurrentLevel() {
        if (!string.IsNullOrEmpty(CurrentLevelFile)) {
            // The file on disk is copied to a backup before it is overwritten; the level lists are
            // rescanned only when such a file existed.
            bool levelExisted = BackupExistingUGCLevelFile(CurrentLevelFile);
            SaveUGCLevelToFile(ugcLevel, CurrentLevelFile);
            UnsavedChanges = false;
            if (levelExisted) {
                FindAllLevelFiles();
            }
        } else {
            // Quick save needs a path from an earlier SaveLevel or LoadLevel; a new level has an
            // empty path.
            Debug.Log("Attempted quick save without a saved level");
            LevelEditorUI.WarningText("You must save the level manually before quick saving");
        }
    }

    /// <summary>
    /// Saves under a new simple name and moves the preview image with it. The old preview path is
    /// read before CurrentLevelSimpleName changes, because both paths derive from that name.
    /// </summary>
    public void SaveLevel(string levelSaveName) {
        string oldPreviewFile = GetCurrentPreviewImagePath();

        // The simple name takes the argument as given, before ".lev" is added, and it also picks
        // the sub-directory.
        CurrentLevelSimpleName = levelSaveName;
        if (!levelSaveName.EndsWith(".lev")) {
            levelSaveName = levelSaveName + ".lev";
        }
        levelSaveName = Path.Combine(SaveManager.LocalCreatedLevelSubDirectory(CurrentLevelSimpleName), levelSaveName);
        CurrentLevelFile = levelSaveName;

        SaveUGCLevelToFile(ugcLevel, levelSaveName);

        // Example: saving "NewLevel42" as "Castle" copies NewLevel42.jpg to Castle.jpg, then loads
        // Castle.jpg into a new preview texture. When the name is unchanged, the copy is skipped
        // and the same file is reloaded.
        if(File.Exists(oldPreviewFile)) {
            if(ugcLevel.previewImage) {
                DestroyImmediate(ugcLevel.previewImage);
            }
            if (oldPreviewFile != GetCurrentPreviewImagePath()) {
                File.Copy(oldPreviewFile, GetCurrentPreviewImagePath(), true);
            }
            ugcLevel.previewImage = new Texture2D(PreviewImageWidth, PreviewImageHeight);
            ugcLevel.previewImage.LoadImage(File.ReadAllBytes(GetCurrentPreviewImagePath()));
        }

        FindAllLevelFiles();
        UnsavedChanges = false;
    }

    /// <summary>
    /// The index refers to CreatedLevelFiles, which runs in parallel with CreatedLevelSimpleNames
    /// and the two backup arrays.
    /// </summary>
    public bool LoadLevel(int index, out string levelFile) {
        levelFile = CreatedLevelFiles[index];
        return LoadLevel(levelFile);
    }
    public void LoadLevelBackup(int index) {
        // An empty entry means this level has no backup, and nothing is loaded.
        if(!string.IsNullOrEmpty(CreatedLevelBackups[index])) {
            LoadLevel(CreatedLevelFiles[index], true);
        }
    }
    public void LoadLevelLastSuccessBackup(int index) {
        if(!string.IsNullOrEmpty(CreatedLevelLastSuccessBackups[index])) {
            LoadLevel(CreatedLevelFiles[index], false, true);
        }
    }
    /// <summary>
    /// The preview is destroyed and the current path and name are switched before the file is read,
    /// so they keep the new values even when the read fails. The path is only switched when the
    /// file appears in CreatedLevelFiles.
    /// </summary>
    public bool LoadLevel(string file, bool loadBackup = false, bool loadLastSuccessBackup = false) {
        if(ugcLevel.previewImage) {
            DestroyImmediate(ugcLevel.previewImage);
        }

        for (int i = 0; i < CreatedLevelFiles.Length; i++) {
            if (CreatedLevelFiles[i] == file) {
                CurrentLevelFile = file;
                CurrentLevelSimpleName = CreatedLevelSimpleNames[i];
                break;
            }
        }

        // The suffix is added after the lookup, so the lookup matches the main level file while
        // the backup content is read.
        if (loadBackup) {
            file += LevelBackupExtension;
        } else if(loadLastSuccessBackup) {
            file += LevelLastSuccessBackupExtension;
        }

        if (LoadUGCLevelFromFile(file, ref ugcLevel)) {
            LevelEditorUI.Instance.UpdateLevelInfo();

            if (SteamManager.Initialized) {
                JALVIRIOSteamUGC.IsLevelNameAvailable(ugcLevel.levelName, LevelCheckResult);
            }

            // A .png.tmp thumbnail, if present, is scaled to 1280x720, written as the .jpg preview
            // at quality 87 and deleted, so later loads take the .jpg branch.
            string oldThumbFile = Path.Combine(SaveManager.LocalCreatedLevelPreviewsDirectory(), CurrentLevelSimpleName + ".png.tmp"); //Old single temp thumb
            string previewFile = GetCurrentPreviewImagePath();
            if (File.Exists(oldThumbFile)) {
                ugcLevel.previewImage = new Texture2D(Screen.width, Screen.height);
                ugcLevel.previewImage.LoadImage(File.ReadAllBytes(oldThumbFile));
                TextureScale.Bilinear(ugcLevel.previewImage, PreviewImageWidth, PreviewImageHeight);
                File.WriteAllBytes(previewFile, ugcLevel.previewImage.EncodeToJPG(87));
                File.Delete(oldThumbFile);
            } else if (File.Exists(previewFile)) {
                ugcLevel.previewImage = new Texture2D(PreviewImageWidth, PreviewImageHeight);
                ugcLevel.previewImage.LoadImage(File.ReadAllBytes(previewFile));
            }
            // Records the loaded state as the saved state and clears UnsavedChanges.
            ugcLevel.RecordState();
            UnsavedChanges = false;

            // requireAllPacks is false, so each available pack loads even when others are missing.
            LoadTexturePacks(ugcLevel, false);
            LoadMusicPacks(ugcLevel);

            LevelEditorUI.Instance.UpdateLevelSettingsOptions();
            return true;
        } else {
            Debug.LogError("Could not load level: " + file);
            LevelEditorUI.ErrorText("Failed to load level. Check for game updates");
            return false;
        }
    }
    /// <summary>
    /// Checks four texture slots, each chosen by the head Steam ID of
    /// customCharacterTextures[0..3]. An ID of 0 empties the slot, and an ID without a subscribed
    /// pack also empties it. With requireAllPacks true, a single missing pack empties all four
    /// slots.
    /// </summary>
    public static void LoadTexturePacks(UGCLevel ugcLevel, bool requireAllPacks = true) {
        if (!requireAllPacks || HasAllCustomTexturePacksAvailable(ugcLevel)) {
            ulong steamIdHead = ugcLevel.customCharacterTextures[0].headSteamID;
            ulong steamIdHead1 = ugcLevel.customCharacterTextures[1].headSteamID;
            ulong steamIdHead2 = ugcLevel.customCharacterTextures[2].headSteamID;
            ulong steamIdHead3 = ugcLevel.customCharacterTextures[3].headSteamID;

            if (steamIdHead > 0) {
                JALVIRIOSteamUGC.UGCInstalled ugc0 = JALVIRIOSteamUGC.GetSubscribedTexturePack(steamIdHead);
                if (ugc0 == null) {
                    // With requireAllPacks true, the availability check above already passed, so a
                    // missing pack here is only logged as an error.
                    if (requireAllPacks) {
                        Debug.LogError("Should not happen that ugcData is null inside LoadTexturePacks at this stage: 0 : " + steamIdHead);
                    }
                    UnloadTexturePack(0);
                } else {
                    LoadTexturePack(0, ugc0);
                }
            } else {
                UnloadTexturePack(0);
            }

            if (steamIdHead1 > 0) {
                JALVIRIOSteamUGC.UGCInstalled ugc1 = JALVIRIOSteamUGC.GetSubscribedTexturePack(steamIdHead1);
                if (ugc1 == null) {
                    if (requireAllPacks) {
                        Debug.LogError("Should not happen that ugcData is null inside LoadTexturePacks at this stage: 1 : " + steamIdHead1);
                    }
                    UnloadTexturePack(1);
                } else {
                    LoadTexturePack(1, ugc1);
                }
            } else {
                UnloadTexturePack(1);
            }

            if (steamIdHead2 > 0) {
                JALVIRIOSteamUGC.UGCInstalled ugc2 = JALVIRIOSteamUGC.GetSubscribedTexturePack(steamIdHead2);
                if (ugc2 == null) {
                    if (requireAllPacks) {
                        Debug.LogError("Should not happen that ugcData is null inside LoadTexturePacks at this stage: 2 : " + steamIdHead2);
                    }
                    UnloadTexturePack(2);
                } else {
                    LoadTexturePack(2, ugc2);
                }
            } else {
                UnloadTexturePack(2);
            }

            if (steamIdHead3 > 0) {
                JALVIRIOSteamUGC.UGCInstalled ugc3 = JALVIRIOSteamUGC.GetSubscribedTexturePack(steamIdHead3);
                if (ugc3 == null) {
                    if (requireAllPacks) {
                        Debug.LogError("Should not happen that ugcData is null inside LoadTexturePacks at this stage: 3 : " + steamIdHead3);
                    }
                    UnloadTexturePack(3);
                } else {
                    LoadTexturePack(3, ugc3);
                }
            } else {
                UnloadTexturePack(3);
            }
        } else {
            Debug.Log("unloading all packs");
            UnloadTexturePack(0);
            UnloadTexturePack(1);
            UnloadTexturePack(2);
            UnloadTexturePack(3);
        }
        // Custom appearances are rebuilt after the slots change, so they use the packs now loaded.
        SetupCustomAppearances(ugcLevel, false);
    }
    /// <summary>
    /// Music packs use the same four customCharacterTextures entries as texture packs, but read
    /// bodySteamID; an ID of 0 or one without a subscribed pack empties that music slot.
    /// </summary>
    public static void LoadMusicPacks(UGCLevel ugcLevel) {
        HasAllCustomMusicPacksAvailable(ugcLevel);
        ulong steamIdHead = ugcLevel.customCharacterTextures[0].bodySteamID;
        ulong steamIdHead1 = ugcLevel.customCharacterTextures[1].bodySteamID;
        ulong steamIdHead2 = ugcLevel.customCharacterTextures[2].bodySteamID;
        ulong steamIdHead3 = ugcLevel.customCharacterTextures[3].bodySteamID;

        if (steamIdHead > 0) {
            JALVIRIOSteamUGC.UGCInstalled ugc0 = JALVIRIOSteamUGC.GetSubscribedMusicPack(steamIdHead);
            if (ugc0 == null) {
                UnloadMusicPack(0);
            } else {
                LoadMusicPack(0, ugc0);
            }
        } else {
            UnloadMusicPack(0);
        }

        if (steamIdHead1 > 0) {
            JALVIRIOSteamUGC.UGCInstalled ugc1 = JALVIRIOSteamUGC.GetSubscribedMusicPack(steamIdHead1);
            if (ugc1 == null) {
                UnloadMusicPack(1);
            } else {
                LoadMusicPack(1, ugc1);
            }
        } else {
            UnloadMusicPack(1);
        }

        if (steamIdHead2 > 0) {
            JALVIRIOSteamUGC.UGCInstalled ugc2 = JALVIRIOSteamUGC.GetSubscribedMusicPack(steamIdHead2);
            if (ugc2 == null) {
                UnloadMusicPack(2);
            } else {
                LoadMusicPack(2, ugc2);
            }
        } else {
            UnloadMusicPack(2);
        }

        if (steamIdHead3 > 0) {
            JALVIRIOSteamUGC.UGCInstalled ugc3 = JALVIRIOSteamUGC.GetSubscribedMusicPack(steamIdHead3);
            if (ugc3 == null) {
                UnloadMusicPack(3);
            } else {
                LoadMusicPack(3, ugc3);
            }
        } else {
            UnloadMusicPack(3);
        }

        // LevelEditorUI.Instance is checked because this static method can run while no editor UI
        // exists.
        if(LevelEditorUI.Instance) {
            LevelEditorUI.Instance.SetupMusicForLists();
        }
    }
    /// <summary>
    /// With Steam available the status stays Uploading until UploadLevelResult is called; without
    /// it the upload fails at once.
    /// </summary>
    public void UploadLevel(bool allowReuse) {
        Debug.Log("UploadLevel " + SteamManager.Initialized + " : " + allowReuse);
        if (SteamManager.Initialized) {
            CurrentUploadStatus = UploadStatus.Uploading;
            // The reuse choice is stored in the level before upload, so it is sent with the level
            // data.
            ugcLevel.approvedForOtherPlatforms = allowReuse;
            JALVIRIOSteamUGC.UploadLevel(ugcLevel, CurrentLevelFile, GetCurrentPreviewImagePath(), UploadLevelResult);
        } else {
            CurrentUploadStatus = UploadStatus.UploadFailed;
        }
    }
    public void UpdateLevel(ulong fileId, bool setPreview, string changeInfo, bool allowReuse) {
        if (SteamManager.Initialized) {
            CurrentUploadStatus = UploadStatus.Uploading;
            ugcLevel.approvedForOtherPlatforms = allowReuse;
            // Passing null for the preview path when setPreview is false leaves the published
            // preview image as it is.
            JALVIRIOSteamUGC.UpdateLevel(ugcLevel, fileId, changeInfo, CurrentLevelFile, setPreview ? GetCurrentPreviewImagePath() : null, UploadLevelResult);
        } else {
            CurrentUploadStatus = UploadStatus.UploadFailed;
        }
    }
    /// <summary>
    /// Callback for both new uploads and updates. On success the level's hash goes into
    /// UploadedLevels and the item page for publishedFileId is opened.
    /// </summary>
    public void UploadLevelResult(JALVIRIOSteamUGC.UGCUploadData data, bool success) {
        if (success) {
            CurrentUploadStatus = UploadStatus.UploadSuccess;
            LevelEditorUI.InfoText("Level Uploaded Successfully");
            LastWorkshopLink = "steam://url/CommunityFilePage/" + data.publishedFileId;
            Debug.Log("Successfully uploaded level " + LastWorkshopLink);
            GameManager.OpenURL(LastWorkshopLink);
            LevelEditorUI.Instance.ShowUploadedPanel();
            UploadedLevels.Add(ugcLevel.md5Hash);
        } else {
            Debug.Log("Failed to upload level " + data.result);
            CurrentUploadStatus = UploadStatus.UploadFailed;
            LevelEditorUI.ErrorText("Failed to upload level: " + data.result);
            LevelEditorUI.Instance.ShowUploadedFailedPanel();
        }
    }
    /// <summary>
    /// The preview path comes from the simple name alone, for example "Castle" gives Castle.jpg in
    /// the previews directory.
    /// </summary>
    public string GetCurrentPreviewImagePath() {
        return Path.Combine(SaveManager.LocalCreatedLevelPreviewsDirectory(), CurrentLevelSimpleName + ".jpg");
    }
    public bool DoesCurrentPreviewImageExist() {
        bool exists = false;
        if (File.Exists(GetCurrentPreviewImagePath())) {
            exists = true;
        }
        return exists;
    }
    /// <summary>
    /// A level counts as completed when its md5Hash appears in SuccessfulLevelPlays; the match is
    /// by content hash, not by file name.
    /// </summary>
    public static bool HasLevelBeenCompleted(UGCLevel level) {
        bool completed = false;
        for (int i = SuccessfulLevelPlays.Count - 1; i >= 0; i--) {
            if (SuccessfulLevelPlays[i] == level.md5Hash) {
                completed = true;
            }
        }
        return completed;
    }
}
