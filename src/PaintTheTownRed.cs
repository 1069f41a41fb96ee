/*
 * Holds static game-wide data: build and version info, level indices, scene names and the
 * conversions between them. ReadBuildInfo runs its body once per process. It loads the build ID
 * and runtime version from the "BuildID" text resource, remembers the version stored from the
 * previous run, and then saves the current version in its place. FirstRunOfVersion and
 * LastRunVersionWasEarlierThan call ReadBuildInfo themselves, so callers need no set call order.
 * The remaining methods are pure lookups that map scene names to indices, menu groups and
 * translated display names.
 */
using UnityEngine;

public class PaintTheTownRed : MonoBehaviour
{
    public static string Version = "1.0.3";
    public const string ServerURL = "http://game.example/paintthetownred/";

    public const string UsersStatsSubDir = "userstats/"; // when uploading/downloading, A body of a user's stats eg. level leaderboards are stored in this folder
    public const string LeaderboardSetPage = "lbup.php"; // level leadboard upload script

	// different versions for testing 
    public static string EarlyAccessVersionNumber = "14";
    /// <summary>
    /// Replaced by the second line of the BuildID resource when ReadBuildInfo finds one, and this
    /// is the value the version checks compare against.
    /// </summary>
    public static string RuntimeVersion = "1.0.3";
    public static string ConsoleVersion = "1.0.4";
    public static string XboxBuildVersion = "1.0.3.0";

    // Build Settings
    public static string RuntimeBuildID = "Unknown";
	/// <summary>
	/// Stays 0 until a successful parse of the first resource line. A failed parse also leaves 0,
	/// because TryParse writes the default on failure.
	/// </summary>
	public static int RuntimeBuildIDInteger = 0;
    private static bool HasReadBuildInfo = false;
    /// <summary>
    /// Stays null when no LastBuildRan setting existed at the first ReadBuildInfo call, and both
    /// version checks treat that as a first run.
    /// </summary>
    private static string LastRunVersion = null;

    public const string LastBuildRanSetting = "LastBuildRan";

    public static void ReadBuildInfo()
    {
        // The guard makes later calls do nothing, so the setting below is written only once per
        // process.
        if (!HasReadBuildInfo)
        {
            RuntimeBuildID = "Unknown Build ID";
            TextAsset txt = Resources.Load("BuildID") as TextAsset;
            if (txt != null) 
            {
                string[] lines = txt.text.Split ('\n');
                // A resource with fewer than two lines keeps the placeholder ID and the
                // compiled-in RuntimeVersion.
                if (lines.Length > 1)
				{
					RuntimeBuildID = lines[0];
                   	RuntimeVersion = lines[1];
					if(!int.TryParse(RuntimeBuildID, out RuntimeBuildIDInteger))
						Debug.Log("Failed to parse Build ID as an integer");
				}
            }

            // The previous version must be read before the save below overwrites it with the
            // current one. In the other order, every run would look like a repeat of the same
            // version.
            if (SettingsManager.HasSetting (SettingsManager.SettingKeys.LastBuildRan))
            {
                LastRunVersion = SettingsManager.GetString (SettingsManager.SettingKeys.LastBuildRan);
                Debug.Log("Last Run Version: " + LastRunVersion);
            }
            SettingsManager.SaveSetting (SettingsManager.SettingKeys.LastBuildRan, RuntimeVersion);
            
            HasReadBuildInfo = true;         
        }
    }

    public static bool FirstRunOfVersion()
    {
        ReadBuildInfo();
        // For example, a stored "1.0.2" while running "1.0.3" gives true; a stored "1.0.3" gives
        // false.
        return LastRunVersion == null || LastRunVersion != RuntimeVersion;
    }

    /// <summary>
    /// Compares the two versions part by part, splitting on '.' and parsing each part as an
    /// integer. Examples: "1.0.3" against "1.1" finds 0 &lt; 1 in the second part and returns true.
    /// "1.0.3" against "1.0" runs out of compare parts and returns false. "1.0" against "1.0.3"
    /// ends its own parts with all of them equal and returns false. A part that isn't an integer in
    /// either string returns true, and a negative part returns false.
    /// </summary>
    public static bool LastRunVersionWasEarlierThan (string compareToVersion)
    {
        ReadBuildInfo();
        
        if (LastRunVersion != null)
        {
            string[] LastRunVersionSplit = LastRunVersion.Split ('.');
            string[] compareToVersionSplit = compareToVersion.Split ('.');

            int LastRunVersionChunks = LastRunVersionSplit.Length;
            int compareToVersionChunks = compareToVersionSplit.Length;

            for (int i = 0; i < LastRunVersionChunks; i++)
            {
                if (i >= compareToVersionChunks)
                {
                    return false; // they match upto the points that compareToVersion is specified eg. 1.0.3 == 1.0
                }
                else
                {
                    int LastRunVersionValue;
                    if (int.TryParse (LastRunVersionSplit[i], out LastRunVersionValue))
                    {
                        int compareToVersionValue;
                        {
                            if (int.TryParse (compareToVersionSplit[i], out compareToVersionValue))
                            {
                                if (LastRunVersionValue < 0 || compareToVersionValue < 0)
                                {
                                    return false;
                                }
                                if (LastRunVersionValue < compareToVersionValue)
                                {
                                    return true; // we are less than the compared to version
                                }
                                else if (LastRunVersionValue > compareToVersionValue)
                                {
                                    return false; // we are greater than the compared version
                                }
                            }
                            else
                            {
                                return true;
                            }
                        }                        
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            
            // when we get to the end, all pieces are equal
            return false;
        }
        
        // With no stored previous version, any compareToVersion counts as later.
        return true;
    }

    /// <summary>
    /// Scenario levels use 0–5, the values the switches below and GetScenarioID return, while Menu
    /// and Arena sit outside that range.
    /// </summary>
    public const int LevelIndex_Menu = 10;
    public const int LevelIndex_Arena = 20;
    public const int LevelIndex_BikerBar = 0;
    public const int LevelIndex_Disco = 1;
    public const int LevelIndex_Prison = 2;
    public const int LevelIndex_PirateCove = 3;
    public const int LevelIndex_Sandbox = 4;
    public const int LevelIndex_Saloon = 5;

    public const int PlayMode_Standard = 0;
    public const int PlayMode_Challenge = 1;

    public const int MultiplayerMode_SinglePlayer = 0;
    public const int MultiplayerMode_Coop = 1;

    public const string LevelName_LoadingScene = "LoadingScene";
    public const string LevelName_Bootstrap = "Bootstrap";
    public const string LevelName_Splash = "Splash";
    public const string LevelName_ConsoleUserSelect = "ConsoleUserSelect";
    public const string LevelName_Menu = "BaseMenu";
    public const string LevelName_CustomTexture = "CustomTextureMenu";
    public const string LevelName_CustomMusic = "CustomMusicMenu";

    public const string LevelName_Arena = "Arena";
    public const string LevelName_EndlessArena = "EndlessArena";
    public const string LevelName_FinalMenu = "FinalMenu";
    
    public const string LevelName_Credits = "CoveCreditsScene";

    public const string LevelName_LevelEditor = "LevelEditor";
    public const string LevelName_LevelEditorPlay = "LevelEditorPlay";

    public const string LevelName_BikerBar = "BikerBar";
    public const string LevelName_Disco = "Disco";
    public const string LevelName_Prison = "Prison";
    public const string LevelName_PirateCove = "PirateCove";
    /// <summary>
    /// Read by LevelIndexFromSceneName to report night for Pirate Cove scenes.
    /// </summary>
    public static bool PirateCoveNight = false;
    public const string LevelName_Saloon = "Saloon";
    public const string LevelName_Sandbox = "Sandbox";
    public const string LevelName_BeneathHub = "BeneathHub";
    public const string LevelName_BeneathLevel = "BeneathLevel";
    public const string LevelName_BeneathTesting = "BeneathTesting";

    public static string GetLevelName(int levelIndex)
    {
        // Arena, whose index has no case, and any unknown index return this empty string. Menu
        // maps to the FinalMenu scene, not BaseMenu.
        string levelName = "";

        switch (levelIndex)
        {
            case LevelIndex_Menu:
                levelName = LevelName_FinalMenu;
                break;
            case LevelIndex_BikerBar:
                levelName = LevelName_BikerBar;
                break;
            case LevelIndex_Disco:
                levelName = LevelName_Disco;
                break;
            case LevelIndex_Prison:
                levelName = LevelName_Prison;
                break;
            case LevelIndex_PirateCove:
                levelName = LevelName_PirateCove;
                break;
            case LevelIndex_Sandbox:
                levelName = LevelName_Sandbox;
                break;
            case LevelIndex_Saloon:
                levelName = LevelName_Saloon;
                break;
        }

        return levelName;
    }

    public static bool IsPirateCoveNightIndex (int index)
    {
        return index == 4;
    }

    public static string GetPlayModeSuffix (int playMode)
    {
        // The default label shares the Challenge case, so any value other than Standard, such as 7
        // or -1, gets the challenge suffix.
        switch (playMode)
        {
            case PlayMode_Standard:
                return "-Standard";
            default:
            case PlayMode_Challenge:
                return "-Challenge";
        }        
    }

    public static bool DoesLevelHaveChallengeMode (int levelIndex)
    {
        switch (levelIndex)
        {
            case PaintTheTownRed.LevelIndex_BikerBar:
                return true;
            case PaintTheTownRed.LevelIndex_Disco:
                return true;
            case PaintTheTownRed.LevelIndex_Prison:
                return true;
            case PaintTheTownRed.LevelIndex_PirateCove:
                return true;            
            case PaintTheTownRed.LevelIndex_Saloon:
                return true;
        }
        
        // Sandbox, Menu, Arena and any other index come here.
        return false;
    }

    /// <summary>
    /// Covers the six scenario scenes, Sandbox included, by exact and case-sensitive comparison.
    /// </summary>
    public static bool IsLevelAddressable(string levelName)
    {
        if (levelName == LevelName_BikerBar)
            return true;
        if (levelName == LevelName_Disco)
            return true;
        if (levelName == LevelName_Prison)
            return true;
        if (levelName == LevelName_PirateCove)
            return true;
        if (levelName == LevelName_Sandbox)
            return true;
        if (levelName == LevelName_Saloon)
            return true;

        return false;
    }

    /// <summary>
    /// Matches by prefix, so any scene name beginning with a level name maps to that level. Sandbox
    /// is not checked, so it gives -1 like an unknown name, and a null sceneName throws.
    /// </summary>
    public static int LevelIndexFromSceneName(string sceneName, out bool isNight)
    {
        isNight = false;
        if (sceneName.StartsWith(LevelName_BikerBar))
            return PaintTheTownRed.LevelIndex_BikerBar;
        else if (sceneName.StartsWith(LevelName_Disco))
            return PaintTheTownRed.LevelIndex_Disco;
        else if (sceneName.StartsWith(LevelName_Prison))
            return PaintTheTownRed.LevelIndex_Prison;
        else if (sceneName.StartsWith(LevelName_PirateCove))
        {
            // Night comes from the static flag, not from the scene name.
            if (PirateCoveNight) { isNight = true; }
            return PaintTheTownRed.LevelIndex_PirateCove;
        }
        else if (sceneName.StartsWith(LevelName_Saloon))
            return PaintTheTownRed.LevelIndex_Saloon;

        return -1;
    }

    /// <summary>
    /// The inverse of LevelIndexFromSceneName for the five challenge levels; Sandbox and every
    /// other index give null.
    /// </summary>
    public static string SceneNameFromLevelIndex (int index)
    {
        switch (index)
        {
            case PaintTheTownRed.LevelIndex_BikerBar:
                return PaintTheTownRed.LevelName_BikerBar;
            case PaintTheTownRed.LevelIndex_Disco:
                return PaintTheTownRed.LevelName_Disco;
            case PaintTheTownRed.LevelIndex_Prison:
                return PaintTheTownRed.LevelName_Prison;
            case PaintTheTownRed.LevelIndex_PirateCove:
                return PaintTheTownRed.LevelName_PirateCove;
            case PaintTheTownRed.LevelIndex_Saloon:
                return PaintTheTownRed.LevelName_Saloon;
            default:
                return null;
        }    
    }
    
    /// <summary>
    /// Accepts the same six names as IsLevelAddressable.
    /// </summary>
    public static bool IsScenario (string levelName)
    {
        if (levelName == LevelName_BikerBar)
        {
            return true;
        }
        else if (levelName == LevelName_Disco)
        {
            return true;
        }
        else if (levelName == LevelName_Prison)
        {
            return true;
        }
        else if (levelName == LevelName_PirateCove)
        {
            return true;
        }
        else if (levelName == LevelName_Sandbox)
        {
            return true;
        }
        else if (levelName == LevelName_Saloon)
        {
            return true;
        }
        return false;
    }

    public static bool IsArena (string levelName)
    {
        if (levelName == LevelName_Arena)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// BeneathTesting is not included.
    /// </summary>
    public static bool IsBeneath (string levelName)
    {
        if (levelName == LevelName_BeneathHub)
        {
            return true;    
        }
        else if (levelName == LevelName_BeneathLevel)
        {
            return true;    
        }
        return false;
    }

    /// <summary>
    /// LoadingScene and ConsoleUserSelect are not menus here, although DisplayLoadingScreenForLevel
    /// also skips them.
    /// </summary>
    public static bool IsMenu (string levelName)
    {
        if (levelName == LevelName_Menu)
        {
            return true;
        }
        else if (levelName == LevelName_FinalMenu)
        {
            return true;
        }
        else if (levelName == LevelName_Splash)
        {
            return true;
        }
        else if (levelName == LevelName_Bootstrap)
        {
            return true;
        }
        else if (levelName == LevelName_CustomTexture)
        {
            return true;
        }
        else if (levelName == LevelName_CustomMusic)
        {
            return true;
        }
        else if (levelName == LevelName_Credits)
        {
            return true;
        }
        
        return false;
    }

    public const int MenuGameMode_Scenario = 0;
    public const int MenuGameMode_Arena = 1;
    public const int MenuGameMode_Beneath = 2;

    /// <summary>
    /// Like LevelIndexFromSceneName, but it needs an exact match and includes Sandbox (4). Every
    /// other name gives -1.
    /// </summary>
    public static int GetScenarioID (string levelName)
    {
        if (levelName == LevelName_BikerBar)
        {
            return PaintTheTownRed.LevelIndex_BikerBar;
        }
        else if (levelName == LevelName_Disco)
        {
            return PaintTheTownRed.LevelIndex_Disco;
        }
        else if (levelName == LevelName_Prison)
        {
            return PaintTheTownRed.LevelIndex_Prison;
        }
        else if (levelName == LevelName_PirateCove)
        {
            return PaintTheTownRed.LevelIndex_PirateCove;
        }
        else if (levelName == LevelName_Sandbox)
        {
            return PaintTheTownRed.LevelIndex_Sandbox;
        }
        else if (levelName == LevelName_Saloon)
        {
            return PaintTheTownRed.LevelIndex_Saloon;
        }
        return -1;
    }

    /// <summary>
    /// Any name outside these six gets a loading screen, including null or empty. For example,
    /// "Disco" gives true and "Splash" gives false.
    /// </summary>
    public static bool DisplayLoadingScreenForLevel (string levelName)
    {
        bool shouldDisplay = false;
        if (levelName != PaintTheTownRed.LevelName_FinalMenu &&
            levelName != PaintTheTownRed.LevelName_Menu &&
            levelName != PaintTheTownRed.LevelName_Splash &&
            levelName != PaintTheTownRed.LevelName_LoadingScene &&
            levelName != PaintTheTownRed.LevelName_Bootstrap &&
            levelName != PaintTheTownRed.LevelName_ConsoleUserSelect
            )
        {
            shouldDisplay = true;
        }
        return shouldDisplay;
    }

    // display name converters
    public static string LevelNameForDisplay (string levelName, bool showPlayMode, int arenaChallengeIndex = -1, ulong ugcLevel = 0)
    {
        int playMode = -1;
        // A player-created level with no name gets a fixed label that is not translated. An empty
        // name with ugcLevel 0 comes back unchanged.
        if (ugcLevel > 0 && string.IsNullOrEmpty(levelName))
        {
            levelName = "Unknown Player Created Level";
        }
        else if (!string.IsNullOrEmpty (levelName))
        {
            levelName = FriendlyLevelName (levelName, arenaChallengeIndex);
            if (showPlayMode)
            {
                if (playMode == PlayMode_Standard)
                {
                    levelName = levelName + " - " + LocalisationManager.Translate("Standard");
                }
                else if (playMode == PlayMode_Challenge)
                {
                    levelName = levelName + " - " + LocalisationManager.Translate("Challenge");
                }
            }
        }

        return levelName;
    }

    static string FriendlyLevelName (string levelName, int arenaChallengeIndex = -1)
    {
        if (levelName == LevelName_Arena)
        {
            // Shown 1-based, so arenaChallengeIndex 2 displays 3, and the default -1 displays 0.
            levelName = LocalisationManager.Translate("Arena Challenge") + " " + (arenaChallengeIndex + 1).ToString();
        }
        else
        {
            // Names not listed below pass through unchanged and are then translated as they stand.
            if (levelName == LevelName_BikerBar)
            {
                levelName = "Biker Bar";
            }
            else if (levelName == LevelName_Disco)
            {
                levelName = PaintTheTownRed.LevelName_Disco;
            }
            else if (levelName == LevelName_Prison)
            {
                levelName = PaintTheTownRed.LevelName_Prison;
            }
            else if (levelName == LevelName_PirateCove)
            {
                levelName = "Pirate Cove";
            }            
            else if (levelName == LevelName_Saloon)
            {
                levelName = PaintTheTownRed.LevelName_Saloon;
            }
            else if (levelName == LevelName_EndlessArena)
            {
                levelName = "Endless Arena";
            }
            else if (levelName == LevelName_LevelEditor)
            {
                levelName = "Level Editor";
            }
            else if (levelName == LevelName_CustomTexture)
            {
                levelName = "Texture Pack Creator";
            }
            else if (levelName == LevelName_CustomMusic)
            {
                levelName = "Music Pack Creator";
            }
            else if (levelName == LevelName_BeneathHub)
            {
                levelName = "Beneath - Facility";
            }
            else if (levelName == LevelName_BeneathLevel)
            {
                // An empty result skips translation, so the caller receives an empty string for
                // this scene and for Credits.
                levelName = "";
            }
            else if (levelName == LevelName_Credits)
            {
                levelName = "";
            }

            if (!string.IsNullOrEmpty (levelName))
            {
                levelName = LocalisationManager.Translate(levelName);
            }
        }
        return levelName;
    }
    
    public static bool FramerateLimitedScene (string sceneName)
    {
        // Returns false for every scene name.
        return false;
    }

    public static bool CompatibleMultiplayerVersion (string version1, string version2)
    {
        if (version1 == version2)
        {
            return true;
        }
        return false;
    }

}
