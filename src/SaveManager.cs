/*
 * Saves settings and game progress to disk and to Steam Remote Storage, and supplies folder path
 * helpers, session log rotation and log or bug report upload. Settings are split by each entry's
 * isForSaveFile flag. Flagged entries go as UTF-8 "key value" lines into a binary save file with a
 * 13-byte header, and the rest go into a plain settings text file. Beneath progress for six slots
 * is kept in parallel static arrays indexed by slot and written to per-slot files with a 9-byte
 * header. LoadGame reads each known save file from local disk and the cloud, keeps the copy with
 * the newer header timestamp, and fills the settings and slot arrays; it runs once unless forced.
 * SetupSessionLogFile must run before AppendLogToFile writes anything.
 */
using Steamworks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;

public class SaveManager
{

    /// <summary>
    /// Written as byte 0 of every file SaveGame produces; ReadBeneathSave and
    /// ProgressionFromBeneathSave accept header versions 1 through 3.
    /// </summary>
    public const byte Version = 3;
    /// <summary>
    /// Order matters: index 0 is the main save, and LoadGame maps index i to Beneath slot i - 1.
    /// Indices 1-3 become single-player slots 0-2, and indices 4-6 become multiplayer slots 3-5.
    /// Building the array from the consts below works because consts are compile-time values.
    /// </summary>
    static string[] PossibleSaveFiles = new string[]
    {
        SaveFileName,
        string.Format(SaveFileNameBeneathSP, 0),
        string.Format(SaveFileNameBeneathSP, 1),
        string.Format(SaveFileNameBeneathSP, 2),
        string.Format(SaveFileNameBeneathMP, 0),
        string.Format(SaveFileNameBeneathMP, 1),
        string.Format(SaveFileNameBeneathMP, 2)
    };

    /// <summary>
    /// Used as the entry separator in the uploaded GIF list and as one of the line breaks replaced
    /// before logs are uploaded.
    /// </summary>
    private const string NewLine = "\r\n";

    private const string LocalGifSubDirectory = "Gifs";
    private const string LocalGifAtlasSubDirectory = "GifAtlases";
    private const string LocalCreatedLevelsSubDirectory = "CreatedLevels";
    private const string LocalCreatedLevelPreviewsSubDirectory = "CreatedLevelPreviews";
    private const string LocalLevelEditorPrefabsSubDirectory = "LevelEditorPrefabs";
    private const string LocalLevelPreviewsSubDirectory = "LevelPreviews";
    private const string LocalTempFilesSubDirectory = "TempFiles";
    private const string LocalTestDataSubDirectory = "TestData";
    private const string LocalDownloadedLevelsSubDirectory = "DownloadedLevels";
    private const string LocalCustomTextureDirectory = "CustomTextures";
    private const string LocalTexturePacksDirectory = "TexturePacks";
    private const string LocalTexturePackPreviewsSubDirectory = "TexturePackPreviews";
    private const string LocalCustomMusicDirectory = "CustomMusic";
    private const string LocalMusicPacksDirectory = "MusicPacks";
    private const string LocalMusicPackPreviewsSubDirectory = "MusicPackPreviews";
    private const string LocalSaveDataSubDirectory = "SaveData";
    private const string LocalSettingsSubDirectory = "Settings";
    private const string LocalRandomFaceDirectory = "RandomFace";

    private const string UploadedGifsFile = "UploadedGIFs.txt";
    private const string PreviousLogFile = "PreviousLog.txt";
    private const string CurrentLogFile = "NewestLog.txt";
    /// <summary>
    /// Read by UploadPreviousLogToServer in preference to PreviousLogFile whenever it exists.
    /// </summary>
    private const string PreviousLogFilePreferred = "Player-prev.log"; //UNITY LOG FILE
    private const string SaveFileBackupExtension = ".bkp";
    private const string SettingsFileBackupExtension = ".bkp";

    /// <summary>
    /// Matches the six Beneath entries in PossibleSaveFiles and sizes every per-slot array below.
    /// </summary>
    private const int TotalNumBeneathSlots = 6;

    private const string SaveFileName = "savedata.dat";
    private const string SettingsFileName = "settings.dat";
    /// <summary>
    /// {0} is filled with 0 to 2. GetBeneathFilenameForSlot reduces a slot with % 3, so slots 3-5
    /// reuse these digits under the mp pattern.
    /// </summary>
    private const string SaveFileNameBeneathSP = "beneathsavesp{0}.dat";
    private const string SaveFileNameBeneathMP = "beneathsavemp{0}.dat";

    /// <summary>
    /// Slot that SaveGame writes when called without an explicit slot; ClearAllSaveData resets it
    /// to 0.
    /// </summary>
    public static int CurrentBeneathSlot = 0;
    /// <summary>
    /// Chooses between the mp and sp filename patterns; SaveGame sets it from
    /// NetworkManager.IsMultiplayer just before naming a Beneath file.
    /// </summary>
    public static bool PlayingBeneathAsMultiplayer = false;

    /// <summary>
    /// Per-slot caches filled by PersistantProgression.ReadSavedData in SaveGame and
    /// ReadBeneathSave. Each index is a Beneath slot from 0 to 5, and ClearBeneathProgressions
    /// replaces all of these arrays with new ones.
    /// </summary>
    public static byte[][] BeneathSavedItemsBytes = new byte[TotalNumBeneathSlots][];
    public static byte[][] BeneathSavedValuesBytes = new byte[TotalNumBeneathSlots][];
    public static bool[][] BeneathSavedValuesWasLoaded = new bool[TotalNumBeneathSlots][];
    public static byte[][] BeneathInProgressSaveBytes = new byte[TotalNumBeneathSlots][];
    /// <summary>
    /// -1 marks a slot with no in-progress level; LoadGame sets every entry to -1 before reading
    /// any file.
    /// </summary>
    public static int[] BeneathInProgressLevel = new int[TotalNumBeneathSlots];
    /// <summary>
    /// A null entry means the slot has no progression yet. LoadGame and DefaultBeneathProgressions
    /// fill null entries with new instances and call Load with the slot index.
    /// </summary>
    public static Beneath.PersistantProgression[] BeneathSlotProgressions = new Beneath.PersistantProgression[TotalNumBeneathSlots];

    public static string GetBeneathFilenameForCurrent()
    {
        // Uses CurrentBeneathSlot as it is, without the % 3 applied in GetBeneathFilenameForSlot;
        // slot 1 in single-player gives beneathsavesp1.dat.
        return string.Format(PlayingBeneathAsMultiplayer ? SaveFileNameBeneathMP : SaveFileNameBeneathSP, CurrentBeneathSlot);
    }
    public static string GetBeneathFilenameForSlot(int slot)
    {
        // Example: slot 4 with PlayingBeneathAsMultiplayer true gives beneathsavemp1.dat, because
        // 4 % 3 is 1.
        return string.Format(PlayingBeneathAsMultiplayer ? SaveFileNameBeneathMP : SaveFileNameBeneathSP, slot % 3);
    }

    public static long GetUnixEpochTimestamp()
    {
        // Seconds since the Unix epoch in UTC. Convert.ToInt64 on the double rounds to the nearest
        // second instead of truncating. The value goes into bytes 1-8 of each save, and LoadGame
        // compares it to choose between the local and cloud copies.
        return Convert.ToInt64((System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).TotalSeconds);
    }

    /// <summary>
    /// Writes each setting whose isForSaveFile is false as one "key value" line, after copying the
    /// existing file to a .bkp backup. Returns false only when the final write throws; a failed
    /// backup is logged and the write still goes ahead.
    /// </summary>
    public static bool WriteSettings()
    {
        bool result = true;
        var strBuilder = new StringBuilder();

        foreach (var setting in SettingsManager.Settings)
        {
            // Settings flagged for the save file go through SerializeSaveElements instead, so the
            // flag decides which of the two files a setting is stored in.
            if (!setting.Value.isForSaveFile)
            {
                string key = setting.Value.key.ToString();
                strBuilder.Append(key);
                strBuilder.Append(' ');
                strBuilder.Append(setting.Value.ValueAsString());
                // Lines end in a bare '\n'; File.ReadAllLines on the reading side also splits on
                // that.
                strBuilder.Append('\n');
            }
        }
        string settingsStr = strBuilder.ToString();

        //save settings
        var settingsFile = Path.Combine(LocalSettingsDirectory(), SettingsFileName);
        if (File.Exists(settingsFile))
        {
            try
            {
                // Overwrites any earlier backup, so only the most recent previous version is kept.
                File.Copy(settingsFile, settingsFile + SettingsFileBackupExtension, true);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        try
        {
            File.WriteAllText(settingsFile, settingsStr);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            result = false;
        }

        return result;
    }

    /// <summary>
    /// Loads the settings file into SettingsManager line by line, or falls back to PlayerPrefs when
    /// the file is missing. It then copies the input-related values into the ControlsHelp and
    /// InputSystem statics. The result variable is never set to false, so the method returns true
    /// whenever it finishes.
    /// </summary>
    public static bool ReadSettings()
    {

        bool result = true;

        var settingsFile = Path.Combine(LocalSettingsDirectory(), SettingsFileName);
        if (File.Exists(settingsFile))
        {
            var lines = File.ReadAllLines(settingsFile);
            for (int i = 0, len = lines.Length; i < len; i++)
            {
                var line = lines[i];
                int lineLength = line.Length;
                // Example: "MouseSensitivity 1.5" has its first space at index 16 and length 20.
                // 20 > 17, so the key is "MouseSensitivity" and the value is "1.5". Lines with no
                // space, a leading space or nothing after the space are skipped.
                int firstSpaceIndex = line.IndexOf(' ');
                //Make sure key isnt too small
                if (firstSpaceIndex > 0 && lineLength > (firstSpaceIndex + 1))
                {
                    string key = line.Substring(0, firstSpaceIndex);
                    string valueStr = line.Substring(firstSpaceIndex + 1, lineLength - (firstSpaceIndex + 1));

                    //Temporarily give our values names and enums
                    SettingsManager.AssignSettingValueFromFile(key, valueStr);
                }
            }
        }
        else
        {
            Debug.Log("No Settings file found so check for old PlayerPrefs values to load");
            SettingsManager.ReadPlayerPrefs();
        }

        // Runs after both the file path and the PlayerPrefs path, so these statics follow
        // whichever source was loaded. ControlsHelp is stored as an int, and only the value 1
        // turns it on.
        ControlsHelp.ShowControlsHelp = SettingsManager.GetInt(SettingsManager.SettingKeys.ControlsHelp) == 1;
        InputSystem.AllowVibration = SettingsManager.GetBool(SettingsManager.SettingKeys.AllowVibration);
        InputSystem.ControlsInverted = SettingsManager.GetBool(SettingsManager.SettingKeys.InvertControls);
        InputSystem.PermanentCrosshair = SettingsManager.GetBool(SettingsManager.SettingKeys.PermanentCrosshair);
        InputSystem.ConfineCursor = SettingsManager.GetBool(SettingsManager.SettingKeys.ConfineCursor);
        InputSystem.MouseSensitivity = SettingsManager.GetFloat(SettingsManager.SettingKeys.MouseSensitivity);
        InputSystem.SwapAttackThrow = SettingsManager.GetBool(SettingsManager.SettingKeys.SwapAttackThrow);
        InputSystem.SwapBlockRun = SettingsManager.GetBool(SettingsManager.SettingKeys.SwapBlockRun);

        return result;
    }

    /// <summary>
    /// Adds MotionBlur to the console exclusions. Keys are compared as strings against the enum
    /// member names, so a key spelled differently from every member is allowed.
    /// </summary>
    public static bool CanSaveSettingOnSwitch(string key)
    {
        if(key == SettingsManager.SettingKeys.MotionBlur.ToString())
        {
            return false;
        }
        if(!CanSaveSettingOnConsole(key))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Adds no rule beyond CanSaveSettingOnConsole; the PS4 and PS5 variants below do the same.
    /// </summary>
    public static bool CanSaveSettingOnXboxOne(string key)
    {
        if(!CanSaveSettingOnConsole(key))
        {
            return false;
        }
        return true;
    }

    public static bool CanSaveSettingOnPS4(string key)
    {
        if(!CanSaveSettingOnConsole(key))
        {
            return false;
        }
        return true;
    }

    public static bool CanSaveSettingOnPS5(string key)
    {
        if(!CanSaveSettingOnConsole(key))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Rejects fifteen graphics- and capture-related keys by exact string match with the enum name.
    /// Any other key, unknown ones included, returns true.
    /// </summary>
    public static bool CanSaveSettingOnConsole(string key)
    {
        if(key == SettingsManager.SettingKeys.DynamicReflections.ToString())
        {
            return false;
        }
        if(key == SettingsManager.SettingKeys.Bloom.ToString())
        {
            return false;
        }
        if(key == SettingsManager.SettingKeys.Noise.ToString())
        {
            return false;
        }
        if(key == SettingsManager.SettingKeys.VSync.ToString())
        {
            return false;
        }
        if(key == SettingsManager.SettingKeys.Shadows.ToString())
        {
            return false;
        }
        if(key == SettingsManager.SettingKeys.AntiAliasing.ToString())
        {
            return false;
        }
        if(key == SettingsManager.SettingKeys.Vignette.ToString())
        {
            return false;
        }
        if(key == SettingsManager.SettingKeys.TextureResolution.ToString())
        {
            return false;
        }
        if(key == SettingsManager.SettingKeys.SSAO.ToString())
        {
            return false;
        }
        if(key == SettingsManager.SettingKeys.AllowSmallChunks.ToString())
        {
            return false;
        }
        if(key == SettingsManager.SettingKeys.GIFCapture.ToString())
        {
            return false;
        }
        if(key == SettingsManager.SettingKeys.VerticalFOV.ToString())
        {
            return false;
        }
        if(key == SettingsManager.SettingKeys.DynamicOptimiser.ToString())
        {
            return false;
        }
        if(key == SettingsManager.SettingKeys.DynamicOptimiserFirstTime.ToString())
        {
            return false;
        }
        if(key == SettingsManager.SettingKeys.AnimationLOD.ToString())
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Checks the same fifteen keys as CanSaveSettingOnConsole as a separate copy, so editing one
    /// list leaves the other unchanged.
    /// </summary>
    public static bool CanSaveSettingOnMobile(string key)
    {
        if(key == SettingsManager.SettingKeys.DynamicReflections.ToString())
        {
            return false;
        }
        if(key == SettingsManager.SettingKeys.Bloom.ToString())
        {
            return false;
        }
        if(key == SettingsManager.SettingKeys.Noise.ToString())
        {
            return false;
        }
        if(key == SettingsManager.SettingKeys.VSync.ToString())
        {
            return false;
        }
        if(key == SettingsManager.SettingKeys.Shadows.ToString())
        {
            return false;
        }
        if(key == SettingsManager.SettingKeys.AntiAliasing.ToString())
        {
            return false;
        }
        if(key == SettingsManager.SettingKeys.Vignette.ToString())
        {
            return false;
        }
        if(key == SettingsManager.SettingKeys.TextureResolution.ToString())
        {
            return false;
        }
        if(key == SettingsManager.SettingKeys.SSAO.ToString())
        {
            return false;
        }
        if(key == SettingsManager.SettingKeys.AllowSmallChunks.ToString())
        {
            return false;
        }
        if(key == SettingsManager.SettingKeys.GIFCapture.ToString())
        {
            return false;
        }
        if(key == SettingsManager.SettingKeys.VerticalFOV.ToString())
        {
            return false;
        }
        if(key == SettingsManager.SettingKeys.DynamicOptimiser.ToString())
        {
            return false;
        }
        if(key == SettingsManager.SettingKeys.DynamicOptimiserFirstTime.ToString())
        {
            return false;
        }
        if(key == SettingsManager.SettingKeys.AnimationLOD.ToString())
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Resets only the in-memory progress values and Beneath slots; nothing reaches disk until
    /// SaveGame runs.
    /// </summary>
    public static void ClearAllSaveData()
    {
        Debug.Log("ClearAllSaveData");
        SettingsManager.Settings[SettingsManager.SettingKeys.PlayedLevels].valueString = "";
        SettingsManager.Settings[SettingsManager.SettingKeys.Arena1Progress].valueInt = 0;
        SettingsManager.Settings[SettingsManager.SettingKeys.Arena2Progress].valueInt = 0;
        SettingsManager.Settings[SettingsManager.SettingKeys.Arena3Progress].valueInt = 0;
        SettingsManager.Settings[SettingsManager.SettingKeys.Arena4Progress].valueInt = 0;
        SettingsManager.Settings[SettingsManager.SettingKeys.Arena5Progress].valueInt = 0;

        // The clear must come first: DefaultBeneathProgressions only fills null slots, so without
        // the clear the old progressions would be kept.
        ClearBeneathProgressions();
        DefaultBeneathProgressions();
        CurrentBeneathSlot = 0;
        // Points the active progression at the same instance held in slot 0.
        Beneath.progression = BeneathSlotProgressions[CurrentBeneathSlot];
    }

    /// <summary>
    /// Builds the UTF-8 body of the main save with one "key value" line per setting that has
    /// isForSaveFile set. length is the byte count, which exceeds the character count when values
    /// contain non-ASCII text.
    /// </summary>
    public static byte[] SerializeSaveElements(out int length)
    {
        var strBuilder = new StringBuilder();

        foreach (var setting in SettingsManager.Settings)
        {
            if (setting.Value.isForSaveFile)
            {
                strBuilder.Append(setting.Value.key.ToString());
                strBuilder.Append(' ');
                strBuilder.Append(setting.Value.ValueAsString());
                strBuilder.Append('\n');
            }
        }
        string settingsStr = strBuilder.ToString();

        byte[] result = System.Text.Encoding.UTF8.GetBytes(settingsStr);
        length = result.Length;
        return result;
    }

    /// <summary>
    /// Parses the settings file, not the save file, using the same line rules as ReadSettings but
    /// without updating the input statics.
    /// </summary>
    public static bool ReadSaveElements()
    {
        bool result = true;

        var settingsFile = Path.Combine(LocalSettingsDirectory(), SettingsFileName);
        if (File.Exists(settingsFile))
        {
            var lines = File.ReadAllLines(settingsFile);
            for (int i = 0, len = lines.Length; i < len; i++)
            {
                var line = lines[i];
                int lineLength = line.Length;
                int firstSpaceIndex = line.IndexOf(' ');
                //Make sure key isnt too small
                if (firstSpaceIndex > 0 && lineLength > (firstSpaceIndex + 1))
                {
                    string key = line.Substring(0, firstSpaceIndex);
                    string valueStr = line.Substring(firstSpaceIndex + 1, lineLength - (firstSpaceIndex + 1));

                    //Temporarily give our values names and enums
                    SettingsManager.AssignSettingValueFromFile(key, valueStr);
                }
            }
        }
        else
        {
            Debug.Log("No Settings file found so check for old PlayerPrefs values to load");
            SettingsManager.ReadPlayerPrefs();
        }

        return result;
    }

    /// <summary>
    /// Writes the main save and then, during Beneath play or when a slot is given, that slot's
    /// progress. Main layout: byte 0 Version, bytes 1-8 timestamp, bytes 9-12 body length, then the
    /// body, so a 40-byte body gives newByteLength 53. Each file is backed up to .bkp before it is
    /// overwritten and is also sent to Steam Remote Storage when Steam is initialized. Write
    /// failures are only logged.
    /// </summary>
    public static void SaveGame(int beneathSaveSlot = -1)
    {
        long timeStamp = GetUnixEpochTimestamp();
        int length;
        byte[] serializedSaveElements = SerializeSaveElements(out length);
        int newByteLength = 13 + length;
        byte[] saveBytes = new byte[newByteLength];

        saveBytes[0] = Version;
        // BitConverter uses the machine's byte order; ReadSave and LoadGame read these fields back
        // with BitConverter as well.
        Array.Copy(BitConverter.GetBytes(timeStamp), 0, saveBytes, 1, 8);
        Array.Copy(BitConverter.GetBytes(length), 0, saveBytes, 9, 4);
        Array.Copy(serializedSaveElements, 0, saveBytes, 13, length);

        var saveFile = Path.Combine(LocalSaveDataDirectory(), SaveFileName);
        if (File.Exists(saveFile))
        {
            try
            {
                File.Copy(saveFile, saveFile + SaveFileBackupExtension, true);
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }
        try
        {
            File.WriteAllBytes(saveFile, saveBytes);
        }
        catch(Exception e)
        {
            Debug.LogException(e);
        }

        if (SteamManager.Initialized)
        {
            SteamRemoteStorage.FileWrite(SaveFileName, saveBytes, newByteLength);
        }

        // An explicit slot forces the Beneath write even outside Beneath scenes. The check below
        // then limits the write to single-player or the host.
        if (GameManager.IsBeneath || GameManager.IsBeneathHub || beneathSaveSlot >= 0)
        {
            if (NetworkManager.IsSinglePlayerOrHost)
            {
                if(beneathSaveSlot < 0)
                {
                    beneathSaveSlot = CurrentBeneathSlot;
                }
                //Write Beneath Save Bytes
                byte[] persistentBytes;
                // Precondition: the slot must already hold a progression, which LoadGame or
                // DefaultBeneathProgressions supply.
                bool result = BeneathSlotProgressions[beneathSaveSlot].SaveToBytes(out persistentBytes, false);
                if (!result)
                {
                    Debug.LogError("Failed to save Beneath progress data");
                }

                if (result)
                {
                    int inProgressLvl;
                    // Parses the new bytes from offset 0 so the per-slot caches match what is
                    // about to be written. On disk the same data sits after the 9-byte header,
                    // which is why ReadBeneathSave parses from offset 9.
                    Beneath.PersistantProgression.ReadSavedData(Version, persistentBytes, 0, out BeneathSavedItemsBytes[beneathSaveSlot], out BeneathSavedValuesBytes[beneathSaveSlot], out BeneathSavedValuesWasLoaded[beneathSaveSlot], out BeneathInProgressSaveBytes[beneathSaveSlot], out inProgressLvl);
                    BeneathInProgressLevel[beneathSaveSlot] = inProgressLvl;

                    // The Beneath layout has no length field: byte 0 Version, bytes 1-8 the same
                    // timestamp as the main save, then the progress bytes. For example, 100
                    // progress bytes give a 109-byte file.
                    newByteLength = persistentBytes.Length + 9;
                    saveBytes = new byte[(newByteLength)];

                    saveBytes[0] = Version;
                    Array.Copy(BitConverter.GetBytes(timeStamp), 0, saveBytes, 1, 8);
                    Array.Copy(persistentBytes, 0, saveBytes, 9, persistentBytes.Length);

                    // Set before the file is named, so the sp or mp pattern matches the current
                    // session.
                    PlayingBeneathAsMultiplayer = NetworkManager.IsMultiplayer;

                    var beneathSaveFile = GetBeneathFilenameForSlot(beneathSaveSlot);

                    saveFile = Path.Combine(LocalSaveDataDirectory(), beneathSaveFile);
                    if (File.Exists(saveFile))
                    {
                        try
                        {
                            File.Copy(saveFile, saveFile + SaveFileBackupExtension, true);
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                    Debug.Log("Saving file " + saveFile);
                    try
                    {
                        File.WriteAllBytes(saveFile, saveBytes);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    if (SteamManager.Initialized)
                    {
                        SteamRemoteStorage.FileWrite(beneathSaveFile, saveBytes, newByteLength);
                    }
                }
            }
        }
    }

    private static byte[] saveBytes = null;
    /// <summary>
    /// Together with force, this decides whether LoadGame does any work; it becomes true only at
    /// the end of a full pass.
    /// </summary>
    private static bool HasLoaded = false;
    /// <summary>
    /// Collects up to two copies of every name in PossibleSaveFiles, one from Steam Remote Storage
    /// and one from the local SaveData folder. For each name it keeps one copy and passes it to
    /// ReadSave for the main file or ReadBeneathSave for slot files. Any slot still without a
    /// progression then gets a new one.
    /// </summary>
    public static void LoadGame(bool force = false)
    {
        if (!HasLoaded || force)
        {
            saveBytes = null;
            int numFiles = PossibleSaveFiles.Length;

            for (int i = 0; i < TotalNumBeneathSlots; i++)
            {
                // -1 remains for every slot whose file is missing or carries no in-progress data.
                BeneathInProgressLevel[i] = -1;
            }

            var localSaveBytes = new byte[numFiles][];
            var cloudSaveBytes = new byte[numFiles][];

            //Setup Steam & get any save bytes from there
            if (SteamManager.Initialized)
            {
                //Handle loading cloud files
                int fileCount = SteamRemoteStorage.GetFileCount();
                // Parallel to PossibleSaveFiles: index k records whether that name exists in the
                // cloud and how large it is.
                bool[] foundCloudFile = new bool[numFiles];
                int[] cloudFileSize = new int[numFiles];
                bool foundAnyCloudFiles = false;
                int fileSize = 0;

                var foundFilesInCloudString = "Found files on Cloud: ";

                // Walks every cloud file; names that are not in PossibleSaveFiles only appear in
                // the debug string.
                for (int j = 0; j < fileCount; j++)
                {
                    var fileName = SteamRemoteStorage.GetFileNameAndSize(j, out fileSize);

                    foundFilesInCloudString += fileName + "(" + fileSize + "), ";

                    for (var k = 0; k < PossibleSaveFiles.Length; k++)
                    {
                        if (PossibleSaveFiles[k] == fileName)
                        {
                            foundCloudFile[k] = true;
                            cloudFileSize[k] = fileSize;
                            foundAnyCloudFiles = true;
                            break;
                        }
                    }
                }

                if (foundAnyCloudFiles)
                {
                    for (int i = 0; i < numFiles; i++)
                    {
                        fileSize = cloudFileSize[i];
                        string fileName = PossibleSaveFiles[i];
                        // Names not found in the cloud keep size 0 and take the else branch, which
                        // leaves them null. Cloud bytes are read only when at least one known name
                        // was found.
                        if (fileSize >= 8)
                        {
                            cloudSaveBytes[i] = new byte[fileSize];
                            SteamRemoteStorage.FileRead(fileName, cloudSaveBytes[i], fileSize);
                        }
                        else
                        {
                            Debug.LogError("Save File on Steam Cloud is not a sufficient size: " + fileSize + " : " + fileName);
                            cloudSaveBytes[i] = null;
                        }
                    }
                }

            }

            for (int i = 0; i < numFiles; i++)
            {
                var fileName = Path.Combine(LocalSaveDataDirectory(), PossibleSaveFiles[i]);

                //Try clear local save data and then load from local storage on the machine
                if (File.Exists(fileName))
                {
                    try
                    {
                        localSaveBytes[i] = File.ReadAllBytes(fileName);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        localSaveBytes[i] = null;
                    }

                    if (localSaveBytes[i] != null)
                    {
                        // A local file needs more than 8 bytes. Nine bytes is the minimum that
                        // holds the version byte and the timestamp read in the comparison below.
                        if (localSaveBytes[i].Length <= 8)
                        {
                            Debug.LogError("Save File on local machine is not a sufficient size: " + localSaveBytes[i].Length + " : " + fileName);
                            localSaveBytes[i] = null;
                        }
                    }

                }
            }
            // Picks one source per name: neither gives null, a single copy is used as it is, and
            // when both exist the header timestamps decide.
            for (int i = 0; i < numFiles; i++)
            {
                byte[] saveBytes = null;

                if (localSaveBytes[i] == null && cloudSaveBytes[i] == null)
                {
                    Debug.Log("No save data found locally or on Steam Cloud for " + PossibleSaveFiles[i]);
                }
                else if (localSaveBytes[i] == null && cloudSaveBytes[i] != null)
                {
                    saveBytes = cloudSaveBytes[i];
                    Debug.Log("Loading Steam Cloud save file. Did not find local save file for " + PossibleSaveFiles[i]);
                }
                else if (localSaveBytes[i] != null && cloudSaveBytes[i] == null)
                {
                    saveBytes = localSaveBytes[i];
                    Debug.Log("Loading local save file. Did not find Steam Cloud save file for " + PossibleSaveFiles[i]);
                }
                else if (localSaveBytes[i] != null && cloudSaveBytes[i] != null)
                {
                    // Both layouts keep the timestamp at offset 1. Example: local 1700 and cloud
                    // 1650 picks the local copy, and equal stamps pick the cloud copy.
                    long local_timeStamp = BitConverter.ToInt64(localSaveBytes[i], 1);
                    long steamCloud_timeStamp = BitConverter.ToInt64(cloudSaveBytes[i], 1);
                    if (local_timeStamp == steamCloud_timeStamp)
                    {
                        saveBytes = cloudSaveBytes[i];
                        Debug.Log("Same save file timestamp for Steam Cloud and local for " + PossibleSaveFiles[i]);
                    }
                    else if (local_timeStamp > steamCloud_timeStamp)
                    {
                        saveBytes = localSaveBytes[i];
                        Debug.Log("Local save file is more recent than Steam Cloud save file for " + PossibleSaveFiles[i]);
                    }
                    else
                    {
                        saveBytes = cloudSaveBytes[i];
                        Debug.Log("Steam Cloud save file is more recent than local save file for " + PossibleSaveFiles[i]);
                    }

                }

                // The main save always goes to ReadSave, even when null, which ReadSave ignores.
                // Beneath files are read only when bytes were found.
                if (PossibleSaveFiles[i] == SaveFileName)
                {
                    ReadSave(saveBytes);
                }
                else
                {
                    if (saveBytes != null)
                    {
                        Debug.Log("Attempting to read Beneath save file: " + PossibleSaveFiles[i]);
                        // i - 1 turns the file index into a slot: beneathsavesp0.dat at index 1
                        // becomes slot 0, and beneathsavemp0.dat at index 4 becomes slot 3.
                        ReadBeneathSave(i - 1, saveBytes);
                    }
                }
            }

            // Fills every slot the reads above left null, whether its file was missing or it had
            // no in-progress bytes.
            for (int i = 0; i < TotalNumBeneathSlots; i++)
            {
                if (BeneathSlotProgressions[i] == null)
                {
                    Debug.Log("Attempting to load Beneath slot progression"+i);
                    BeneathSlotProgressions[i] = new Beneath.PersistantProgression();
                    BeneathSlotProgressions[i].Load(i);
                }
            }

            // Set only after a complete pass, so an exception above leaves it false and the next
            // call tries again.
            HasLoaded = true;
        }
    }

    /// <summary>
    /// Drops every slot and replaces the cache arrays with new empty ones. BeneathInProgressLevel
    /// entries become 0 here, while LoadGame uses -1 for "none".
    /// </summary>
    public static void ClearBeneathProgressions()
    {
        Beneath.progression = null;
        for (int i = 0; i < TotalNumBeneathSlots; i++)
        {
            BeneathSlotProgressions[i] = null;
        }
        BeneathSavedItemsBytes = new byte[TotalNumBeneathSlots][];
        BeneathSavedValuesBytes = new byte[TotalNumBeneathSlots][];
        BeneathSavedValuesWasLoaded = new bool[TotalNumBeneathSlots][];
        BeneathInProgressSaveBytes = new byte[TotalNumBeneathSlots][];
        BeneathInProgressLevel = new int[TotalNumBeneathSlots];
    }
    /// <summary>
    /// Only null slots are filled, so progressions already present are kept.
    /// </summary>
    public static void DefaultBeneathProgressions()
    {
        for(int i = 0; i< TotalNumBeneathSlots; i++)
        {
            if(BeneathSlotProgressions[i] == null)
            {
                BeneathSlotProgressions[i] = new Beneath.PersistantProgression();
                BeneathSlotProgressions[i].Load(i);
            }
        }
    }

    /// <summary>
    /// Parses the main save layout written by SaveGame. The body is read only when the length field
    /// is positive and the array holds all of it; a 53-byte file with length 40 passes because 53
    /// &gt;= 13 + 40. A positive length with too few bytes logs "Bad save file". A length of zero,
    /// or a header shorter than 13 bytes, is ignored without a message.
    /// </summary>
    public static void ReadSave(byte[] bytes)
    {
        if (bytes != null)
        {
            int len = bytes.Length;
            byte version;
            //Ensure save has at least the following
            //byte  Version
            //long TimeStamp
            if (len >= 1)
            {
                version = bytes[0];
            }
            if (len >= 9)
            {
                long timeStamp = BitConverter.ToInt64(bytes, 1);
            }
            int totalSaveBytes = 0;
            if (len >= 13)
            {
                totalSaveBytes = BitConverter.ToInt32(bytes, 9);
            }
            if (totalSaveBytes > 0 && len >= 13 + totalSaveBytes)
            {
                // Sized to every byte after the header, while only totalSaveBytes are copied, so
                // any extra bytes stay zero.
                byte[] subBytes = new byte[len - 13];
                Array.Copy(bytes, 13, subBytes, 0, totalSaveBytes);
                string txt = System.Text.Encoding.UTF8.GetString(subBytes);

                // Same key/value rule as ReadSettings: split at the first space, and skip lines
                // without a key or a value.
                var lines = txt.Split('\n');
                for (int k = 0, numLines = lines.Length; k < numLines; k++)
                {
                    var line = lines[k];
                    int lineLength = line.Length;
                    int firstSpaceIndex = line.IndexOf(' ');
                    //Make sure key isnt too small
                    if (firstSpaceIndex > 0 && lineLength > (firstSpaceIndex + 1))
                    {
                        string key = line.Substring(0, firstSpaceIndex);
                        string valueStr = line.Substring(firstSpaceIndex + 1, lineLength - (firstSpaceIndex + 1));

                        //Temporarily give our values names and enums
                        SettingsManager.AssignSettingValueFromFile(key, valueStr);
                    }
                }
            }
            else if (totalSaveBytes > 0)
            {
                Debug.LogError("Bad save file");
            }
        }
    }

    /// <summary>
    /// Expects a complete Beneath file, header included, as a non-null, non-empty array; LoadGame
    /// calls it only when bytes were found.
    /// </summary>
    public static void ReadBeneathSave(int slotIndex, byte[] bytes)
    {
        //Read the beneath save bytes
        byte beneathByteVersion = bytes[0];
        // Versions 1 to 3 are parsed. Version 0 or anything above 3 resets the slot to a new
        // progression with no in-progress level.
        if (beneathByteVersion > 0 && beneathByteVersion <= 3)
        {

            int inProgressLvl = -1;
            //To Get all the values we first load into the local unsaved bytes
            Beneath.PersistantProgression.ReadSavedData(beneathByteVersion, bytes, 9, out BeneathSavedItemsBytes[slotIndex], out BeneathSavedValuesBytes[slotIndex], out BeneathSavedValuesWasLoaded[slotIndex], out BeneathInProgressSaveBytes[slotIndex], out inProgressLvl);

            // A progression is created only when in-progress data exists. Otherwise the slot keeps
            // its current value, and LoadGame's final loop fills it if it is null.
            if (BeneathInProgressSaveBytes[slotIndex] != null)
            {
                BeneathInProgressLevel[slotIndex] = inProgressLvl;
                BeneathSlotProgressions[slotIndex] = new Beneath.PersistantProgression();
                BeneathSlotProgressions[slotIndex].Load(slotIndex);
            }

        }
        else
        {
            BeneathInProgressLevel[slotIndex] = -1;
            BeneathSlotProgressions[slotIndex] = new Beneath.PersistantProgression();
            BeneathSlotProgressions[slotIndex].Load(slotIndex);
        }
    }

    /// <summary>
    /// Builds a standalone progression from Beneath bytes without touching the static per-slot
    /// caches, because the local arrays below shadow the static fields of the same names. With
    /// skipHeader true the bytes start with progress data: parsing begins at 0 and the version
    /// check is skipped, though bytes[0] is still passed as the version. Returns null when a headed
    /// buffer has an unsupported version.
    /// </summary>
    public static Beneath.PersistantProgression ProgressionFromBeneathSave(byte[] bytes, bool skipHeader)
    {
        byte beneathByteVersion = bytes[0];
        if (skipHeader || (beneathByteVersion > 0 && beneathByteVersion <= 3))
        {
            int inProgressLvl = -1;
            //To Get all the values we first load into the local unsaved bytes

            byte[] BeneathSavedItemsBytes, BeneathSavedValuesBytes;
            bool[] BeneathSavedValuesWasLoaded;
            byte[] BeneathInProgressSaveBytes;
            Beneath.PersistantProgression.ReadSavedData(beneathByteVersion, bytes, skipHeader ? 0 : 9, out BeneathSavedItemsBytes, out BeneathSavedValuesBytes, out BeneathSavedValuesWasLoaded, out BeneathInProgressSaveBytes, out inProgressLvl);

            var progData = new Beneath.PersistantProgression();
            progData.Load(BeneathSavedItemsBytes, BeneathSavedValuesBytes, BeneathSavedValuesWasLoaded);
            return progData;
        }
        else
        {
            Debug.LogError("Failed to do progression load from byte array " + beneathByteVersion + " : " + SaveManager.Version);
            return null;
        }
    }

    /// <summary>
    /// True only after SetupSessionLogFile succeeded and copied an existing log over
    /// PreviousLog.txt.
    /// </summary>
    public static bool HasPreviousLogFile()
    {
        return LogSetup && CopiedLogFileToPrevious;
    }
    public static string NewLogFile = "";
    public static string OldLogFile = "";
    /// <summary>
    /// The field initializer reads Application.persistentDataPath when the class is first used.
    /// </summary>
    public static string OldLogFilePreferred = Path.Combine(Application.persistentDataPath, PreviousLogFilePreferred);
    public static bool LogSetup = false;
    private static bool CopiedLogFileToPrevious = false;
    /// <summary>
    /// Holds log text until it reaches MaxLogCacheLength characters or a write is forced.
    /// </summary>
    public static StringBuilder LogCache = new StringBuilder();
    /// <summary>
    /// 5 * 1024 = 5120 characters.
    /// </summary>
    private const int MaxLogCacheLength = 5 * 1024;
    /// <summary>
    /// Indexed by (int)LogType, whose Unity order is Error, Assert, Warning, Log, Exception, so
    /// plain Log entries get no prefix.
    /// </summary>
    public static string[] LogPrefixes = new string[]
    {
        "ERROR: ",
        "ASSERT: ",
        "WARNING: ",
        "",
        "EXCEPTION: "
    };
    /// <summary>
    /// Does nothing until SetupSessionLogFile has set LogSetup. Each entry is the prefix, the
    /// message, an optional stack trace, and a blank line. If the append throws, the cache is not
    /// cleared, so the text is kept and written at the next flush.
    /// </summary>
    public static void AppendLogToFile(string log, string stacktrace, LogType type, bool includeStackTrace = true, bool forceWrite = false)
    {
        if (LogSetup)
        {
            LogCache.Append(LogPrefixes[(int)type]);
            LogCache.Append(log);
            LogCache.Append(Environment.NewLine);
            if (includeStackTrace)
            {
                LogCache.Append(stacktrace);
                LogCache.Append(Environment.NewLine);
            }
            LogCache.Append(Environment.NewLine);
            try
            {
                if (forceWrite || LogCache.Length >= MaxLogCacheLength)
                {
                    File.AppendAllText(NewLogFile, LogCache.ToString());
                    LogCache.Clear();
                }
            }
            catch (Exception)
            {
                //Ignore so whole game doesnt crash
            }
        }
    }

    /// <summary>
    /// Like each Local...Directory helper below, this builds a path under
    /// Application.persistentDataPath and creates the folder on first use, so callers can write
    /// into the returned path directly.
    /// </summary>
    public static string LocalGifDirectory()
    {
        string directory = Path.Combine(Application.persistentDataPath, LocalGifSubDirectory);
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        return directory;
    }

    public static string LocalAtlasGifDirectory()
    {
        string directory = Path.Combine(Application.persistentDataPath, LocalGifAtlasSubDirectory);
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        return directory;
    }

    public static string LocalTempFilesDirectory()
    {
        string directory = Path.Combine(Application.persistentDataPath, LocalTempFilesSubDirectory);
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        return directory;
    }

    public static string GetRandomTempSubDirectory()
    {
        string directory = Path.Combine(Application.persistentDataPath, LocalTempFilesSubDirectory);
        // Range with int arguments excludes the maximum, so the name is a five-digit number from
        // 10000 to 99999. An existing folder with that number is reused rather than replaced.
        directory = Path.Combine(directory, UnityEngine.Random.Range(10000, 100000).ToString());

        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        return directory;
    }

    public static string LocalSaveDataDirectory()
    {
        string directory = Path.Combine(Application.persistentDataPath, LocalSaveDataSubDirectory);
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        return directory;
    }

    public static string LocalSettingsDirectory()
    {
        string directory = Path.Combine(Application.persistentDataPath, LocalSettingsSubDirectory);
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        return directory;
    }

    public static string LocalTestDataDirectory()
    {
        string directory = Path.Combine(Application.persistentDataPath, LocalTestDataSubDirectory);
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        return directory;
    }

    public static string LocalCreatedLevelsDirectory()
    {
        string directory = Path.Combine(Application.persistentDataPath, LocalCreatedLevelsSubDirectory);
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        return directory;
    }

    public static string LocalCreatedLevelPreviewsDirectory()
    {
        string directory = Path.Combine(Application.persistentDataPath, LocalCreatedLevelPreviewsSubDirectory);
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        return directory;
    }

    public static string LocalLevelEditorPrefabsDirectory()
    {
        string directory = Path.Combine(Application.persistentDataPath, LocalLevelEditorPrefabsSubDirectory);
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        return directory;
    }

    public static string LocalLevelPreviewsDirectory()
    {
        string directory = Path.Combine(Application.persistentDataPath, LocalLevelPreviewsSubDirectory);
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        return directory;
    }

    public static string LocalDownloadedLevelsDirectory()
    {
        // Only this helper turns backslashes into forward slashes, so on Windows its separators
        // differ from the other helpers.
        string directory = Path.Combine(Application.persistentDataPath, LocalDownloadedLevelsSubDirectory).Replace('\\', '/');
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        return directory;
    }

    public static string LocalCreatedLevelSubDirectory(string levelSaveName)
    {
        // levelSaveName is combined as given; a rooted name makes Path.Combine return that name
        // instead of a subfolder.
        string directory = Path.Combine(LocalCreatedLevelsDirectory(), levelSaveName);
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        return directory;
    }

    public static string LocalCreatedTexturePackSubDirectory()
    {
        // A fixed folder inside the temp folder, created on demand like the others.
        string directory = Path.Combine(LocalTempFilesDirectory(), "TexPackUpload");
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        return directory;
    }

    public static string LocalCustomTexturesDirectory()
    {
        string directory = Path.Combine(Application.persistentDataPath, LocalCustomTextureDirectory);
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        return directory;
    }

    public static string LocalRandomFacesDirectory()
    {
        string directory = Path.Combine(Application.persistentDataPath, LocalRandomFaceDirectory);

        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        return directory;
    }

    public static string LocalCustomMusicsDirectory()
    {
        string directory = Path.Combine(Application.persistentDataPath, LocalCustomMusicDirectory);
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        return directory;
    }

    public static string LocalCreatedTexturePackPreviewTempFile()
    {
        // Only builds the path; unlike the directory helpers, nothing is created.
        string file = Path.Combine(LocalTempFilesDirectory(), "TexPackPreview.jpg");
        return file;
    }

    public static string LocalCreatedMusicPackPreviewTempFile()
    {
        string file = Path.Combine(LocalTempFilesDirectory(), "MusicPackPreview.jpg");
        return file;
    }

    /// <summary>
    /// Creates an empty file on first use, then appends each entry as CRLF, the local short date,
    /// ": " and the URL. Because the separator comes first, the file begins with an empty line.
    /// </summary>
    public static void AppendURLToUploadedGifsFile(string url)
    {
        string file = Path.Combine(LocalGifDirectory(), UploadedGifsFile);
        if (!File.Exists(file))
        {
            // Create a file to write to.
            try
            {
                using (FileStream fs = File.Create(file))
                {
                    fs.Close();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        if (File.Exists(file))
        {
            // Not wrapped in a try, so a failed append reaches the caller.
            File.AppendAllText(file, NewLine + DateTime.Now.ToShortDateString() + ": " + url);
        }

    }

    /// <summary>
    /// Rotates logs at the start of a session. An existing NewestLog.txt is copied over
    /// PreviousLog.txt and then truncated to zero length; if none exists, an empty one is created.
    /// Any failure leaves LogSetup false, which disables AppendLogToFile for the session.
    /// </summary>
    public static void SetupSessionLogFile()
    {
        OldLogFile = Path.Combine(Application.persistentDataPath, PreviousLogFile);
        NewLogFile = Path.Combine(Application.persistentDataPath, CurrentLogFile);

        bool cleanupFailed = false;
        //Create current file
        if (!File.Exists(NewLogFile))
        {
            // Create a file to write to.
            try
            {
                using (FileStream fs = File.Create(NewLogFile))
                {
                    fs.Close();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                cleanupFailed = true;
            }
        }
        else //Else we need to move the Current file to the previous file and overwrite and create a new current log file
        {
            //Copy current to previous - Overwrite previous
            try
            {
                File.Copy(NewLogFile, OldLogFile, true);
                // Set before truncation, so a successful copy still counts even if the truncation
                // then fails.
                CopiedLogFileToPrevious = true;
                //Overwrite current file
                using (FileStream fs = File.Open(NewLogFile, FileMode.Open))
                {
                    fs.SetLength(0);
                    fs.Close();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                cleanupFailed = true;
            }
        }

        LogSetup = !cleanupFailed;
    }

    /// <summary>
    /// Sends the previous session's log as a crash report. It uses Player-prev.log when present,
    /// otherwise PreviousLog.txt if rotation copied it this session.
    /// </summary>
    public static void UploadPreviousLogToServer()
    {
        bool preferred = File.Exists(OldLogFilePreferred);
        string oldLogFile = preferred ? OldLogFilePreferred : OldLogFile;

        if (preferred || (HasPreviousLogFile() && File.Exists(OldLogFile)))
        {
            string logData = File.ReadAllText(oldLogFile);

            // Order matters: "\n\r" and "\r\n" are replaced before the single characters, so each
            // two-character break becomes one token instead of two.
            logData = logData.Replace("\n\r", "||newline||");
            logData = logData.Replace(SaveManager.NewLine, "||newline||");
            logData = logData.Replace("\n", "||newline||");
            logData = logData.Replace("\r", "||newline||");
            // Over 40960 characters, keeps the first 8192 and the last 32768 with a marker between
            // them; a 50000-character log loses its middle 9040.
            if (logData.Length > (10 * 4096)) //Is logString over 40K
            {
                string strHead = logData.Substring(0, 8192); //Get top 8K
                string strTail = logData.Substring(logData.Length - (8192 * 4)); //Get tail 32K
                logData = strHead + "\n************* EDIT *************\n" + strTail;
            }

            // Uploads only when a GameManager exists and this runs on its recorded main thread,
            // because the upload starts a coroutine on that instance; otherwise nothing is sent.
            if (GameManager.Instance && Thread.CurrentThread == GameManager.MainThread)
            {
                string systemInfo = string.Format("CPU: {0} CPU Count: {1} OS: {2} GPU: {3} MTRendering: {4} RAM: {5}",
                  SystemInfo.processorType,
                  SystemInfo.processorCount,
                  SystemInfo.operatingSystem,
                  SystemInfo.graphicsDeviceName,
                  SystemInfo.graphicsMultiThreaded,
                  SystemInfo.systemMemorySize);

                WWWForm form = new WWWForm();
                // Every field is URL-encoded with NetUtils before it is added to the form.
                form.AddField("logString", NetUtils.URLEncode(logData));
                form.AddField("username", NetUtils.URLEncode(GameManager.GetUsername()));
                form.AddField("version", NetUtils.URLEncode(PaintTheTownRed.RuntimeVersion));
                form.AddField("systemInfo", NetUtils.URLEncode(systemInfo));

                GameManager.Instance.StartCoroutine(
                    GameManager.Instance.SendErrorReport("http://reports.example/paintthetownred/logs/addcrashreport.php", form)
                );
            }
        }
    }

    /// <summary>
    /// Works like UploadPreviousLogToServer but sends the current session's log. It adds the
    /// details text with its line breaks tokenized the same way, the network role and level, and
    /// the time since startup.
    /// </summary>
    public static void UploadBugReportToServer(string details)
    {
        if (File.Exists(SaveManager.NewLogFile))
        {
            string logData = File.ReadAllText(SaveManager.NewLogFile);

            logData = logData.Replace("\n\r", "||newline||");
            logData = logData.Replace(SaveManager.NewLine, "||newline||");
            logData = logData.Replace("\n", "||newline||");
            logData = logData.Replace("\r", "||newline||");

            details = details.Replace("\n\r", "||newline||");
            details = details.Replace(SaveManager.NewLine, "||newline||");
            details = details.Replace("\n", "||newline||");
            details = details.Replace("\r", "||newline||");

            if (logData.Length > (10 * 4096)) //Is logString over 40K
            {
                string strHead = logData.Substring(0, 8192); //Get top 8K
                string strTail = logData.Substring(logData.Length - (8192 * 4)); //Get tail 32K
                logData = strHead + "\n************* EDIT *************\n" + strTail;
            }

            if (GameManager.Instance && Thread.CurrentThread == GameManager.MainThread)
            {
                string systemInfo = string.Format("CPU: {0} CPU Count: {1} OS: {2} GPU: {3} MTRendering: {4} RAM: {5}",
                  SystemInfo.processorType,
                  SystemInfo.processorCount,
                  SystemInfo.operatingSystem,
                  SystemInfo.graphicsDeviceName,
                  SystemInfo.graphicsMultiThreaded,
                  SystemInfo.systemMemorySize);


                WWWForm form = new WWWForm();
                form.AddField("logString", NetUtils.URLEncode(logData));
                form.AddField("details", NetUtils.URLEncode(details));
                form.AddField("username", NetUtils.URLEncode(GameManager.GetUsername()));
                form.AddField("version", NetUtils.URLEncode(PaintTheTownRed.RuntimeVersion));
                form.AddField("systemInfo", NetUtils.URLEncode(systemInfo));
                // Format: "SP", "MPH" for host or "MPC" for client, then "|", the current level,
                // "|" and the name of the level being loaded.
                form.AddField("level", NetUtils.URLEncode((NetworkManager.IsMultiplayer ? (NetworkManager.IsHost ? "MPH" : "MPC") : "SP") + "|" + GameManager.CurrentLevel + "|" + LevelEditor.LoadingLevelName));
                form.AddField("timeSinceStartup", NetUtils.URLEncode(Time.realtimeSinceStartup.ToString()));

                GameManager.Instance.StartCoroutine(
                    GameManager.Instance.SendBugReport("http://reports.example/paintthetownred/logs/addbugreport.php", form)
                );
            }
        }
    }

    /// <summary>
    /// Returns the cached JPG path for a level preview id, or null when no such file exists.
    /// </summary>
    public static string GetPreviewTextureFile(ulong fileID)
    {
        string file = Path.Combine(LocalLevelPreviewsDirectory(), fileID + ".jpg");
        if (File.Exists(file))
        {
            return file;
        }
        return null;
    }

    /// <summary>
    /// Encodes the texture as JPG under the preview folder, named with the id so that
    /// GetPreviewTextureFile finds it. The return value is always null.
    /// </summary>
    public static string SavePreviewTextureFile(ulong fileID, Texture2D tex)
    {
        File.WriteAllBytes(Path.Combine(LocalLevelPreviewsDirectory(), fileID + ".jpg"), tex.EncodeToJPG());
        return null;
    }

    /// <summary>
    /// searchPattern may hold several patterns joined by '|', such as "*.png|*.jpg". The results
    /// are merged in pattern order without repeats. Returns null, not an empty array, when path is
    /// empty or does not exist.
    /// </summary>
    public static string[] GetAllFilesOfType(string path, string searchPattern, bool recursive = false)
    {
        string[] result = null;
        if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
        {
            if (searchPattern.IndexOf('|') >= 0)
            {
                string[] substr = searchPattern.Split('|');
                int substrLength = substr.Length;
                //List of all the found files (will likely include duplicates because of the nature of the search pattern)
                List<string> allFiles = new List<string>();
                allFiles.AddRange(Directory.GetFiles(path, substr[0], recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly));
                for (int i = 1; i < substrLength; i++)
                {
                    string[] newFiles = Directory.GetFiles(path, substr[i], recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
                    for (int j = 0, len = newFiles.Length; j < len; j++)
                    {
                        // A file matched by more than one pattern is kept once, at the position of
                        // its first match.
                        if (!allFiles.Contains(newFiles[j]))
                        {
                            allFiles.Add(newFiles[j]);
                        }
                    }
                }
                result = allFiles.ToArray();
            }
            else
            {
                result = Directory.GetFiles(path, searchPattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
            }

        }
        return result;
    }

    private static char[] SlashChars = new char[] { '/', '\\' };
    /// <summary>
    /// Returns the text after the last '/' or '\\': "a/b\\c.txt" gives "c.txt", and a trailing
    /// slash gives an empty string.
    /// </summary>
    public static string StripPath(string file)
    {
        string result;
        int slashIndex = file.LastIndexOfAny(SlashChars);
        if (slashIndex >= 0)
        {
            result = file.Substring(slashIndex + 1, file.Length - slashIndex - 1);
        }
        else
        {
            result = file;
        }
        return result;
    }
    /// <summary>
    /// Applies the StripPath rule to each entry and writes the results into a new array, leaving
    /// the input array unchanged.
    /// </summary>
    public static string[] StripPaths(string[] files)
    {
        string[] result;
        int len = files.Length;
        result = new string[len];
        for (int i = 0; i < len; i++)
        {
            string file = files[i];
            int slashIndex = file.LastIndexOfAny(SlashChars);
            if (slashIndex >= 0)
            {
                result[i] = file.Substring(slashIndex + 1, file.Length - slashIndex - 1);
            }
            else
            {
                result[i] = file;
            }
        }
        return result;
    }

    /// <summary>
    /// Cuts at the last '.' anywhere in the string, folder names included: "a.b/c" gives "a", while
    /// "c.txt" gives "c".
    /// </summary>
    public static string StripExtension(string file)
    {
        string result;
        int dotIndex = file.LastIndexOf('.');
        if (dotIndex >= 0)
        {
            result = file.Substring(0, dotIndex);
        }
        else
        {
            result = file;
        }
        return result;
    }
    public static string[] StripExtensions(string[] files)
    {
        string[] result;
        int len = files.Length;
        result = new string[len];
        for (int i = 0; i < len; i++)
        {
            string file = files[i];
            int dotIndex = file.LastIndexOf('.');
            if (dotIndex >= 0)
            {
                result[i] = file.Substring(0, dotIndex);
            }
            else
            {
                result[i] = file;
            }
        }
        return result;
    }

    /// <summary>
    /// Deletes depth-first: subfolders first when recursive, then files, then the folder itself.
    /// Read-only files have that bit cleared first because File.Delete fails on them. With
    /// recursive false, a folder that still has subfolders makes Directory.Delete throw.
    /// </summary>
    public static void DeleteDirectory(string path, bool recursive)
    {
        if (Directory.Exists(path))
        {
            if (recursive)
            {
                foreach (string subDir in Directory.GetDirectories(path))
                {
                    DeleteDirectory(subDir, recursive);
                }
            }
            foreach (string filePath in Directory.GetFiles(path))
            {
                FileAttributes attr = File.GetAttributes(filePath);
                if ((attr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    File.SetAttributes(filePath, attr ^ FileAttributes.ReadOnly);
                }
                File.Delete(filePath);
            }
            Directory.Delete(path);
        }
    }
}
