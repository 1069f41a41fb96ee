/*
 * Keeps a static table of typed game settings keyed by the SettingKeys enum, each held in a
 * Setting object with an int, float, string or bool slot chosen by its type. Init builds every
 * entry once, lets SaveManager read settings and load the game, then applies defaults only to
 * entries still flagged as default; each getter, SaveSetting and SetDefaultSetting call runs Init
 * first if needed. SaveSetting stores a changed value, raises one of two dirty flags depending on
 * whether the entry belongs to the save file, and calls handlers registered for that key.
 * WriteChanges and WriteChangesToSaveElements hand the data to SaveManager and clear those flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SettingsManager
{
    /// <summary>
    /// Each member's name is the text AssignSettingValueFromFile matches, and its numeric value is
    /// what that method's index scan reaches, so renaming or reordering members changes which
    /// stored entries are found.
    /// </summary>
    [Serializable]
    public enum SettingKeys
    {
        MotionBlur,
        DynamicReflections,
        Bloom,
        Noise,
        VSync,
        Shadows,
        AntiAliasing,
        Vignette,
        TextureResolution,
        SSAO,
        AllowSmallChunks,

        InvertControls,
        AllowVibration,
        PermanentCrosshair,
        InputSettingsVersion,
        ConfineCursor,
        MouseSensitivity,
        ControlsHelp,

        LastBuildRan,

        PlayedLevels,

        GIFCapture,
        VerticalFOV,
        DynamicOptimiser,
        DynamicOptimiserFirstTime,
        VolumeMaster,
        VolumeEffects,
        VolumeMusic,
        VolumeNotifications,
        HasSetLanguage,
        SetLanguage,
        EditorPropDuplicationOffsetX,
        EditorPropDuplicationOffsetY,
        EditorPropDuplicationOffsetZ,
        Brightness,

        Arena1Progress,
        Arena2Progress,
        Arena3Progress,
        Arena4Progress,
        Arena5Progress,

        HUDOpacity,

        AnimationLOD,

        UseMaxFramerate,
        MaxFramerate,

        BestTimeBikerBar,
        BestTimeDisco,
        BestTimePrison,
        BestTimePirateCove,
        BestTimeSaloon,

        BestTimeArena1,
        BestTimeArena2,
        BestTimeArena3,
        BestTimeArena4,
        BestTimeArena5,
        BestTimeEndlessArena,

        LookSensitivityMode,
        LookSensitivity,
        BrightnessHandheld,

        VolumeVoice,
        VolumeUI,

        SwapAttackThrow,
        SwapBlockRun,

        ModePerformanceResolution,
    }

    /// <summary>
    /// Handlers receive the values boxed as object, typed by whichever SaveSetting overload made
    /// the change: int, float, string or bool.
    /// </summary>
    public delegate void HandleSettingModified(SettingKeys key, object oldValue, object newValue);

    /// <summary>
    /// One registry entry; only the value field matching type is meaningful, and the Get methods
    /// read their field without checking type, so GetFloat on an Int entry returns valueFloat,
    /// which stays 0 unless written.
    /// </summary>
    public class Setting
    {
        public enum Type
        {
            Int,
            Float,
            String,
            Bool
        }

        public Setting(SettingKeys key, string playerPrefsKey, Type type, bool isForSaveFile = false)
        {
            // Each construction bumps the outer NumSettings counter, which Init resets to 0 first,
            // so after Init it equals the number of entries built, 62.
            NumSettings++;
            this.key = key;
            oldPlayerPrefsKey = playerPrefsKey;
            this.type = type;
            this.isForSaveFile = isForSaveFile;
        }

        /// <summary>
        /// Int and float use ToString with the current culture; bools become "1" or "0", the form
        /// AssignSettingValueFromFile reads back, where only 1 means true. A String entry never set
        /// returns null, except PlayedLevels, which Init sets to an empty string.
        /// </summary>
        public string ValueAsString()
        {
            switch (type)
            {
                case Type.Int:
                    return valueInt.ToString();
                case Type.Float:
                    return valueFloat.ToString();
                case Type.String:
                    return valueString;
                case Type.Bool:
                    return valueBool ? "1" : "0";
                default:
                    return valueInt.ToString();
            }
        }

        public SettingKeys key;
        /// <summary>
        /// Key read from Unity PlayerPrefs by ReadPlayerPrefs; AssignSettingValueFromFile matches
        /// the enum name instead, so the two keys differ for some entries, e.g. Bloom is "GFX-52"
        /// in PlayerPrefs.
        /// </summary>
        public string oldPlayerPrefsKey;
        public Type type;
        /// <summary>
        /// Chooses which dirty flag a non-default save raises: HasChangedSaveElements when true,
        /// HasChanged when false.
        /// </summary>
        public bool isForSaveFile;
        public int valueInt;
        public float valueFloat;
        public bool valueBool;
        public string valueString;

        /// <summary>
        /// Starts true and is cleared by a file assignment or a save without setAsDefault;
        /// SetDefaultSetting writes only while it is true, and a setAsDefault save sets it back to
        /// true.
        /// </summary>
        public bool isDefault = true;
    }

    public static byte Version = 2;
    /// <summary>
    /// Holds one multicast delegate per key; RegisterHandler combines several handlers into it and
    /// DeregisterHandler can leave a null value behind.
    /// </summary>
    public static Dictionary<SettingKeys, HandleSettingModified> settingChangeHandlers = new Dictionary<SettingKeys, HandleSettingModified>();

    public static Dictionary<SettingKeys, Setting> Settings = new Dictionary<SettingKeys, Setting>();

    /// <summary>
    /// Counts Setting constructions; AssignSettingValueFromFile uses it as the upper bound of its
    /// enum index scan.
    /// </summary>
    private static int NumSettings;

    /// <summary>
    /// Raised by non-default saves to entries outside the save file and cleared by WriteChanges.
    /// </summary>
    public static bool HasChanged = false;

    public static bool HasChangedSaveElements = false;

    private static bool HasInitialised = false;

    public static void WriteChanges()
    {
        // The flag is cleared only after SaveManager.WriteSettings returns, so if that call
        // throws, HasChanged stays true.
        SaveManager.WriteSettings();
        HasChanged = false;
    }

    public static void WriteChangesToSaveElements()
    {
        // Same pattern for save-file entries: HasChangedSaveElements is cleared only once
        // SaveManager.SaveGame returns.
        SaveManager.SaveGame(-1);
        HasChangedSaveElements = false;
    }

    public static void Init()
    {
        // The flag is set before anything else, so a getter or SaveSetting reached while entries
        // are built or loaded sees it and does not re-enter Init.
        if (HasInitialised)
        {
            return;
        }
        else
        {
            HasInitialised = true;
        }
        // Reset because each Setting constructor increments it; the count must end equal to the
        // number of entries for the file-key scan to reach every member.
        NumSettings = 0;

        // The GFX entries here and LastBuildRan are the ones whose PlayerPrefs key differs from
        // their enum name.
        Settings[SettingKeys.MotionBlur] = new Setting(SettingKeys.MotionBlur, "GFX-50", Setting.Type.Int);
        Settings[SettingKeys.DynamicReflections] = new Setting(SettingKeys.DynamicReflections, "GFX-51", Setting.Type.Int);
        Settings[SettingKeys.Bloom] = new Setting(SettingKeys.Bloom, "GFX-52", Setting.Type.Int);
        Settings[SettingKeys.Noise] = new Setting(SettingKeys.Noise, "GFX-53", Setting.Type.Int);
        Settings[SettingKeys.VSync] = new Setting(SettingKeys.VSync, "GFX-54", Setting.Type.Int);
        Settings[SettingKeys.Shadows] = new Setting(SettingKeys.Shadows, "GFX-55", Setting.Type.Int);
        Settings[SettingKeys.AntiAliasing] = new Setting(SettingKeys.AntiAliasing, "GFX-56", Setting.Type.Int);
        Settings[SettingKeys.Vignette] = new Setting(SettingKeys.Vignette, "GFX-57", Setting.Type.Int);
        Settings[SettingKeys.TextureResolution] = new Setting(SettingKeys.TextureResolution, "GFX-58", Setting.Type.Int);
        Settings[SettingKeys.SSAO] = new Setting(SettingKeys.SSAO, "GFX-59", Setting.Type.Int);
        Settings[SettingKeys.AllowSmallChunks] = new Setting(SettingKeys.AllowSmallChunks, "GFX-60", Setting.Type.Int);

        Settings[SettingKeys.InvertControls] = new Setting(SettingKeys.InvertControls, "InvertControls", Setting.Type.Bool);
        Settings[SettingKeys.AllowVibration] = new Setting(SettingKeys.AllowVibration, "AllowVibration", Setting.Type.Bool);
        Settings[SettingKeys.PermanentCrosshair] = new Setting(SettingKeys.PermanentCrosshair, "PermanentCrosshair", Setting.Type.Bool);
        Settings[SettingKeys.InputSettingsVersion] = new Setting(SettingKeys.InputSettingsVersion, "InputSettingsVersion", Setting.Type.Int);
        Settings[SettingKeys.ConfineCursor] = new Setting(SettingKeys.ConfineCursor, "ConfineCursor", Setting.Type.Bool);
        Settings[SettingKeys.MouseSensitivity] = new Setting(SettingKeys.MouseSensitivity, "MouseSensitivity", Setting.Type.Float);
        Settings[SettingKeys.ControlsHelp] = new Setting(SettingKeys.ControlsHelp, "ControlsHelp", Setting.Type.Int);

        Settings[SettingKeys.LastBuildRan] = new Setting(SettingKeys.LastBuildRan, "LastBuildRanSetting", Setting.Type.String);

        Settings[SettingKeys.GIFCapture] = new Setting(SettingKeys.GIFCapture, "GIFCapture", Setting.Type.Bool);
        Settings[SettingKeys.VerticalFOV] = new Setting(SettingKeys.VerticalFOV, "VerticalFOV", Setting.Type.Float);

        Settings[SettingKeys.DynamicOptimiser] = new Setting(SettingKeys.DynamicOptimiser, "DynamicOptimiser", Setting.Type.Bool);
        Settings[SettingKeys.DynamicOptimiserFirstTime] = new Setting(SettingKeys.DynamicOptimiserFirstTime, "DynamicOptimiserFirstTime", Setting.Type.Bool);

        Settings[SettingKeys.VolumeMaster] = new Setting(SettingKeys.VolumeMaster, "VolumeMaster", Setting.Type.Float);
        Settings[SettingKeys.VolumeEffects] = new Setting(SettingKeys.VolumeEffects, "VolumeEffects", Setting.Type.Float);
        Settings[SettingKeys.VolumeMusic] = new Setting(SettingKeys.VolumeMusic, "VolumeMusic", Setting.Type.Float);
        Settings[SettingKeys.VolumeNotifications] = new Setting(SettingKeys.VolumeNotifications, "VolumeNotifications", Setting.Type.Float);

        Settings[SettingKeys.HasSetLanguage] = new Setting(SettingKeys.HasSetLanguage, "HasSetLanguage", Setting.Type.Bool);
        Settings[SettingKeys.SetLanguage] = new Setting(SettingKeys.SetLanguage, "SetLanguage", Setting.Type.Int);

        Settings[SettingKeys.EditorPropDuplicationOffsetX] = new Setting(SettingKeys.EditorPropDuplicationOffsetX, "EditorPropDuplicationOffsetX", Setting.Type.Float);
        Settings[SettingKeys.EditorPropDuplicationOffsetY] = new Setting(SettingKeys.EditorPropDuplicationOffsetY, "EditorPropDuplicationOffsetY", Setting.Type.Float);
        Settings[SettingKeys.EditorPropDuplicationOffsetZ] = new Setting(SettingKeys.EditorPropDuplicationOffsetZ, "EditorPropDuplicationOffsetZ", Setting.Type.Float);
        Settings[SettingKeys.Brightness] = new Setting(SettingKeys.Brightness, "Brightness", Setting.Type.Float);

        Settings[SettingKeys.HUDOpacity] = new Setting(SettingKeys.HUDOpacity, "HUDOpacity", Setting.Type.Float);

        Settings[SettingKeys.AnimationLOD] = new Setting(SettingKeys.AnimationLOD, "AnimationLOD", Setting.Type.Int);

        Settings[SettingKeys.UseMaxFramerate] = new Setting(SettingKeys.UseMaxFramerate, "UseMaxFramerate", Setting.Type.Bool);
        Settings[SettingKeys.MaxFramerate] = new Setting(SettingKeys.MaxFramerate, "MaxFramerate", Setting.Type.Int);

        Settings[SettingKeys.LookSensitivity] = new Setting(SettingKeys.LookSensitivity, "LookSensitivity", Setting.Type.Float);

        Settings[SettingKeys.LookSensitivityMode] = new Setting(SettingKeys.LookSensitivityMode, "LookSensitivityMode", Setting.Type.Bool);

        Settings[SettingKeys.BrightnessHandheld] = new Setting(SettingKeys.BrightnessHandheld, "BrightnessHandheld", Setting.Type.Float);

        Settings[SettingKeys.VolumeUI] = new Setting(SettingKeys.VolumeUI, "VolumeUI", Setting.Type.Float);
        Settings[SettingKeys.VolumeVoice] = new Setting(SettingKeys.VolumeVoice, "VolumeVoice", Setting.Type.Float);

        Settings[SettingKeys.SwapAttackThrow] = new Setting(SettingKeys.SwapAttackThrow, "SwapAttackThrow", Setting.Type.Bool);
        Settings[SettingKeys.SwapBlockRun] = new Setting(SettingKeys.SwapBlockRun, "SwapBlockRun", Setting.Type.Bool);

        Settings[SettingKeys.ModePerformanceResolution] = new Setting(SettingKeys.ModePerformanceResolution, "ModePerformanceResolution", Setting.Type.Int);

        // Entries built with isForSaveFile true, PlayedLevels and the arena progress and best-time
        // ints, report changes through HasChangedSaveElements instead of HasChanged.
        Settings[SettingKeys.PlayedLevels] = new Setting(SettingKeys.PlayedLevels, "PlayedLevels", Setting.Type.String, true);
        // GetString therefore returns "" rather than null for this entry before anything is
        // loaded.
        Settings[SettingKeys.PlayedLevels].valueString = "";

        Settings[SettingKeys.Arena1Progress] = new Setting(SettingKeys.Arena1Progress, "Arena1Progress", Setting.Type.Int, true);
        Settings[SettingKeys.Arena2Progress] = new Setting(SettingKeys.Arena2Progress, "Arena2Progress", Setting.Type.Int, true);
        Settings[SettingKeys.Arena3Progress] = new Setting(SettingKeys.Arena3Progress, "Arena3Progress", Setting.Type.Int, true);
        Settings[SettingKeys.Arena4Progress] = new Setting(SettingKeys.Arena4Progress, "Arena4Progress", Setting.Type.Int, true);
        Settings[SettingKeys.Arena5Progress] = new Setting(SettingKeys.Arena5Progress, "Arena5Progress", Setting.Type.Int, true);

        Settings[SettingKeys.BestTimeBikerBar] = new Setting(SettingKeys.BestTimeBikerBar, "BestTimeBikerBar", Setting.Type.Int, true);
        Settings[SettingKeys.BestTimeDisco] = new Setting(SettingKeys.BestTimeDisco, "BestTimeDisco", Setting.Type.Int, true);
        Settings[SettingKeys.BestTimePrison] = new Setting(SettingKeys.BestTimePrison, "BestTimePrison", Setting.Type.Int, true);
        Settings[SettingKeys.BestTimePirateCove] = new Setting(SettingKeys.BestTimePirateCove, "BestTimePirateCove", Setting.Type.Int, true);
        Settings[SettingKeys.BestTimeSaloon] = new Setting(SettingKeys.BestTimeSaloon, "BestTimeSaloon", Setting.Type.Int, true);

        Settings[SettingKeys.BestTimeArena1] = new Setting(SettingKeys.BestTimeArena1, "BestTimeArena1", Setting.Type.Int, true);
        Settings[SettingKeys.BestTimeArena2] = new Setting(SettingKeys.BestTimeArena2, "BestTimeArena2", Setting.Type.Int, true);
        Settings[SettingKeys.BestTimeArena3] = new Setting(SettingKeys.BestTimeArena3, "BestTimeArena3", Setting.Type.Int, true);
        Settings[SettingKeys.BestTimeArena4] = new Setting(SettingKeys.BestTimeArena4, "BestTimeArena4", Setting.Type.Int, true);
        Settings[SettingKeys.BestTimeArena5] = new Setting(SettingKeys.BestTimeArena5, "BestTimeArena5", Setting.Type.Int, true);
        Settings[SettingKeys.BestTimeEndlessArena] = new Setting(SettingKeys.BestTimeEndlessArena, "BestTimeEndlessArena", Setting.Type.Int, true);

        // All entries exist before SaveManager reads settings and loads the game, and the defaults
        // below come only afterwards, so a default reaches an entry only if its isDefault is still
        // true after loading.
        SaveManager.ReadSettings();
        SaveManager.LoadGame(false);

        // Entries given no default here keep 0, 0f, false or null until something loads or saves
        // them.
        SetDefaultSetting(SettingKeys.EditorPropDuplicationOffsetX, 0.5f);
        SetDefaultSetting(SettingKeys.EditorPropDuplicationOffsetY, 0f);
        SetDefaultSetting(SettingKeys.EditorPropDuplicationOffsetZ, 0.5f);
        SetDefaultSetting(SettingKeys.Brightness, 1f);
        SetDefaultSetting(SettingKeys.HUDOpacity, 1f);

        SetDefaultSetting(SettingKeys.UseMaxFramerate, false);
        // Example: if no stored MaxFramerate was assigned, isDefault is still true and valueInt
        // becomes 60; if any value was assigned, the 60 is skipped.
        SetDefaultSetting(SettingKeys.MaxFramerate, 60);

        SetDefaultSetting(SettingKeys.BrightnessHandheld, 1f);
    }

    public static void CleanUp()
    {
    }

    /// <summary>
    /// Resets entries through SaveSetting with setAsDefault true, so no dirty flag is raised,
    /// isDefault becomes true and handlers still fire; an entry already equal to its target is
    /// skipped entirely and keeps its current isDefault.
    /// </summary>
    public static void XboxRestoreDefaults()
    {
        // Int-typed entry, so the default is passed as an int to reach valueInt.
        SaveSetting(SettingKeys.MotionBlur, 0, true);

        // The remaining literals follow each entry's type the same way: 1f writes valueFloat for
        // the volume entries, and true or false writes valueBool.
        SaveSetting(SettingKeys.ControlsHelp, 1, true);
        SaveSetting(SettingKeys.VolumeMaster, 1f, true);
        SaveSetting(SettingKeys.VolumeEffects, 1f, true);
        SaveSetting(SettingKeys.VolumeMusic, 1f, true);
        SaveSetting(SettingKeys.VolumeNotifications, 1f, true);
        SaveSetting(SettingKeys.VolumeVoice, 1f, true);
        SaveSetting(SettingKeys.VolumeUI, 1f, true);

        SaveSetting(SettingKeys.AllowVibration, true, true);
        SaveSetting(SettingKeys.InvertControls, false, true);
        SaveSetting(SettingKeys.PermanentCrosshair, true, true);

        SaveSetting(SettingKeys.HasSetLanguage, false, true);
        SaveSetting(SettingKeys.SetLanguage, 0, true);

        SaveSetting(SettingKeys.UseMaxFramerate, true, true);
        SaveSetting(SettingKeys.Brightness, 1f, true);
        SaveSetting(SettingKeys.HUDOpacity, 1f, true);
        SaveSetting(SettingKeys.Brightness, 1f, true);
        SaveSetting(SettingKeys.BrightnessHandheld, 1f, true);

        // Progress and best times are save-file entries, but with setAsDefault true
        // HasChangedSaveElements is not raised by these calls.
        SaveSetting(SettingKeys.Arena1Progress, 0, true);
        SaveSetting(SettingKeys.Arena2Progress, 0, true);
        SaveSetting(SettingKeys.Arena3Progress, 0, true);
        SaveSetting(SettingKeys.Arena4Progress, 0, true);
        SaveSetting(SettingKeys.Arena5Progress, 0, true);

        SaveSetting(SettingKeys.BestTimeBikerBar, 0, true);
        SaveSetting(SettingKeys.BestTimeDisco, 0, true);
        SaveSetting(SettingKeys.BestTimePrison, 0, true);
        SaveSetting(SettingKeys.BestTimePirateCove, 0, true);
        SaveSetting(SettingKeys.BestTimeSaloon, 0, true);

        SaveSetting(SettingKeys.BestTimeArena1, 0, true);
        SaveSetting(SettingKeys.BestTimeArena2, 0, true);
        SaveSetting(SettingKeys.BestTimeArena3, 0, true);
        SaveSetting(SettingKeys.BestTimeArena4, 0, true);
        SaveSetting(SettingKeys.BestTimeArena5, 0, true);
        SaveSetting(SettingKeys.BestTimeEndlessArena, 0, true);

        SaveSetting(SettingKeys.LookSensitivityMode, false, true);
        SaveSetting(SettingKeys.LookSensitivity, 1f, true);

        SaveSetting(SettingKeys.SwapAttackThrow, false, true);
        SaveSetting(SettingKeys.SwapBlockRun, false, true);

        // Int-typed entry, so the default is passed as an int to reach valueInt.
        SaveSetting(SettingKeys.ModePerformanceResolution, 0, true);
    }

    /// <summary>
    /// Matches key against each enum member's name by scanning indices 0 to NumSettings-1, so with
    /// 62 entries for 62 members every name can be found; an unknown key changes nothing. Unlike
    /// SaveSetting, it raises no dirty flag and calls no handlers.
    /// </summary>
    public static void AssignSettingValueFromFile(string key, string value)
    {
        for (int i = 0; i < NumSettings; ++i)
        {
            if (((SettingKeys)i).ToString() == key)
            {
                Setting loadedSetting = Settings[(SettingKeys)i];
                // isDefault is cleared as soon as the name matches, before parsing, so even an
                // unparsable or unchanged value stops a later SetDefaultSetting from replacing the
                // current one.
                loadedSetting.isDefault = false;

                switch (loadedSetting.type)
                {
                    case Setting.Type.Int:
                        int intVal;
                        // TryParse uses the current culture, as ValueAsString's ToString does;
                        // text that fails to parse leaves valueInt as it is.
                        if (int.TryParse(value, out intVal) && loadedSetting.valueInt != intVal)
                        {
                            loadedSetting.valueInt = intVal;
                            loadedSetting.isDefault = false;
                        }
                        break;
                    case Setting.Type.Float:
                        float floatVal;
                        if (float.TryParse(value, out floatVal) && loadedSetting.valueFloat != floatVal)
                        {
                            loadedSetting.valueFloat = floatVal;
                            loadedSetting.isDefault = false;
                        }
                        break;
                    case Setting.Type.String:
                        if (loadedSetting.valueString != value)
                        {
                            loadedSetting.valueString = value;
                            loadedSetting.isDefault = false;
                        }
                        break;
                    case Setting.Type.Bool:
                        // Bools are stored as integers: "1" gives true, any other integer such as
                        // "0" or "2" gives false, and non-numeric text is ignored.
                        if (int.TryParse(value, out intVal) && loadedSetting.valueBool != (intVal == 1))
                        {
                            loadedSetting.valueBool = (intVal == 1);
                            loadedSetting.isDefault = false;
                        }
                        break;
                }

                return;
            }
        }
    }

    /// <summary>
    /// Copies each entry whose oldPlayerPrefsKey exists in Unity PlayerPrefs through the matching
    /// SaveSetting overload, so a differing value clears isDefault, raises a dirty flag and fires
    /// handlers. Example: PlayerPrefs "GFX-52" = 1 while Bloom holds 0 sets Bloom to 1 and
    /// HasChanged to true.
    /// </summary>
    public static void ReadPlayerPrefs()
    {
        // Init is not called here, so before Init the dictionary is empty and the loop does
        // nothing. SaveSetting only changes fields of existing Setting objects, so calling it
        // inside the loop does not alter the dictionary being enumerated.
        foreach (var kvp in Settings)
        {
            if (PlayerPrefs.HasKey(kvp.Value.oldPlayerPrefsKey))
            {
                switch (kvp.Value.type)
                {
                    case Setting.Type.Int:
                        SaveSetting(kvp.Key, PlayerPrefs.GetInt(kvp.Value.oldPlayerPrefsKey), false);
                        break;
                    case Setting.Type.Float:
                        SaveSetting(kvp.Key, PlayerPrefs.GetFloat(kvp.Value.oldPlayerPrefsKey), false);
                        break;
                    case Setting.Type.String:
                        SaveSetting(kvp.Key, PlayerPrefs.GetString(kvp.Value.oldPlayerPrefsKey));
                        break;
                    case Setting.Type.Bool:
                        // Bools are kept in PlayerPrefs as ints, where only 1 reads as true.
                        SaveSetting(kvp.Key, PlayerPrefs.GetInt(kvp.Value.oldPlayerPrefsKey) == 1);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// An equal value, compared exactly with !=, returns without touching isDefault, flags or
    /// handlers. Otherwise the value is stored before handlers run, so a handler calling GetFloat
    /// sees it. NaN never equals itself, so saving NaN always counts as a change.
    /// </summary>
    public static void SaveSetting(SettingKeys setting, float value, bool setAsDefault = false)
    {
        if (!HasInitialised)
        {
            Init();
        }

        float oldValue = GetFloat(setting);
        if (oldValue != value)
        {
            Settings[setting].valueFloat = value;
            // setAsDefault true marks the entry default and raises no dirty flag; false clears
            // isDefault and raises the flag chosen by isForSaveFile.
            if (!setAsDefault)
            {
                Settings[setting].isDefault = false;

                if (!Settings[setting].isForSaveFile)
                {
                    HasChanged = true;
                }
                else
                {
                    HasChangedSaveElements = true;
                }
            }
            else
            {
                Settings[setting].isDefault = true;
            }
            ChangedSetting(setting, oldValue, value);
        }
    }

    /// <summary>
    /// Same flow as the float overload for valueInt; an int literal passed for a Float entry lands
    /// here and writes valueInt, not valueFloat.
    /// </summary>
    public static void SaveSetting(SettingKeys setting, int value, bool setAsDefault = false)
    {
        if (!HasInitialised)
        {
            Init();
        }

        int oldValue = GetInt(setting);
        if (oldValue != value)
        {
            Settings[setting].valueInt = value;
            if (!setAsDefault)
            {
                Settings[setting].isDefault = false;

                if (!Settings[setting].isForSaveFile)
                {
                    HasChanged = true;
                }
                else
                {
                    HasChangedSaveElements = true;
                }
            }
            else
            {
                Settings[setting].isDefault = true;
            }
            ChangedSetting(setting, oldValue, value);
        }
    }

    /// <summary>
    /// Has no setAsDefault parameter, so any change clears isDefault and raises a dirty flag.
    /// Strings compare by content, and null differs from an empty string.
    /// </summary>
    public static void SaveSetting(SettingKeys setting, string value)
    {
        if (!HasInitialised)
        {
            Init();
        }

        string oldValue = GetString(setting);
        if (oldValue != value)
        {
            Settings[setting].valueString = value;
            Settings[setting].isDefault = false;

            if (!Settings[setting].isForSaveFile)
            {
                HasChanged = true;
            }
            else
            {
                HasChangedSaveElements = true;
            }
            ChangedSetting(setting, oldValue, value);
        }
    }

    /// <summary>
    /// Same flow as the numeric overloads for valueBool; handlers get the old and new bools boxed.
    /// </summary>
    public static void SaveSetting(SettingKeys setting, bool value, bool setAsDefault = false)
    {
        if (!HasInitialised)
        {
            Init();
        }

        bool oldValue = GetBool(setting);
        if (oldValue != value)
        {
            Settings[setting].valueBool = value;
            if (!setAsDefault)
            {
                Settings[setting].isDefault = false;
                if (!Settings[setting].isForSaveFile)
                {
                    HasChanged = true;
                }
                else
                {
                    HasChangedSaveElements = true;
                }
            }
            else
            {
                Settings[setting].isDefault = true;
            }
            ChangedSetting(setting, oldValue, value);
        }
    }

    /// <summary>
    /// After Init every defined key has an entry, so the indexer throws KeyNotFoundException only
    /// for a value cast outside the enum.
    /// </summary>
    public static float GetFloat(SettingKeys setting)
    {
        if (!HasInitialised)
        {
            Init();
        }
        return Settings[setting].valueFloat;
    }

    /// <summary>
    /// Reads valueInt without checking type, so on a Bool entry it returns 0 unless valueInt was
    /// written.
    /// </summary>
    public static int GetInt(SettingKeys setting)
    {
        if (!HasInitialised)
        {
            Init();
        }

        return Settings[setting].valueInt;
    }

    /// <summary>
    /// Returns null for a String entry never set, apart from PlayedLevels.
    /// </summary>
    public static string GetString(SettingKeys setting)
    {
        if (!HasInitialised)
        {
            Init();
        }
        return Settings[setting].valueString;
    }

    public static bool GetBool(SettingKeys setting)
    {
        if (!HasInitialised)
        {
            Init();
        }

        return Settings[setting].valueBool;
    }

    /// <summary>
    /// Init builds an entry for every SettingKeys member, so after the lazy Init this is true for
    /// any defined member.
    /// </summary>
    public static bool HasSetting(SettingKeys setting)
    {
        if (!HasInitialised)
        {
            Init();
        }

        return Settings.ContainsKey(setting);
    }

    /// <summary>
    /// Writes only while isDefault is true and leaves isDefault set, so a later default can still
    /// replace it; it raises no dirty flag and calls no handlers.
    /// </summary>
    public static void SetDefaultSetting(SettingKeys setting, float defaultValue)
    {
        if (!HasInitialised)
        {
            Init();
        }

        if (Settings[setting].isDefault)
            Settings[setting].valueFloat = defaultValue;
    }

    /// <summary>
    /// As with SaveSetting, the literal's type picks which of these overloads runs and so which
    /// field is written.
    /// </summary>
    public static void SetDefaultSetting(SettingKeys setting, int defaultValue)
    {
        if (!HasInitialised)
        {
            Init();
        }

        if (Settings[setting].isDefault)
            Settings[setting].valueInt = defaultValue;
    }

    public static void SetDefaultSetting(SettingKeys setting, string defaultValue)
    {
        if (!HasInitialised)
        {
            Init();
        }

        if (Settings[setting].isDefault)
            Settings[setting].valueString = defaultValue;
    }

    public static void SetDefaultSetting(SettingKeys setting, bool defaultValue)
    {
        if (!HasInitialised)
        {
            Init();
        }

        if (Settings[setting].isDefault)
            Settings[setting].valueBool = defaultValue;
    }

    /// <summary>
    /// The first handler for a key is stored directly because += on the indexer would first read
    /// the missing key and throw; later ones are combined and run in registration order.
    /// </summary>
    public static void RegisterHandler(SettingKeys key, HandleSettingModified settingHandler)
    {
        if (!settingChangeHandlers.ContainsKey(key))
        {
            settingChangeHandlers[key] = settingHandler;
        }
        else
        {
            settingChangeHandlers[key] += settingHandler;
        }
    }

    /// <summary>
    /// The key must already be in the dictionary, or the indexer read throws KeyNotFoundException;
    /// removing the last handler stores null rather than deleting the key.
    /// </summary>
    public static void DeregisterHandler(SettingKeys key, HandleSettingModified settingHandler)
    {
        settingChangeHandlers[key] -= settingHandler;
    }

    /// <summary>
    /// Runs synchronously from SaveSetting after the value and flags are updated; the null check
    /// covers keys whose handlers were all removed. A handler exception propagates out of
    /// SaveSetting and stops later handlers, but the stored value stays changed.
    /// </summary>
    private static void ChangedSetting(SettingKeys key, object oldValue, object newValue)
    {
        if (settingChangeHandlers.TryGetValue(key, out HandleSettingModified theHandle))
        {
            if (theHandle != null)
            {
                theHandle(key, oldValue, newValue);
            }
        }
    }

}
