/*
 * Drives the options screen, the settings file and the in-level pause, lose and quit flows through
 * the game's own widgets and managers, then checks both memory and the settings.dat lines on disk.
 * Every test starts from Game.ToMainMenu, and the file and SettingsManager values are shared by
 * all tests, so each test that changes them puts the old values back in its finally block. The
 * quit test runs the game in a child process with its own data folder because quitting ends the
 * process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Keys = SettingsManager.SettingKeys;

// Options, pause / restart / leave / quit, from the main menu the start boots.
public class OptionsAndPauseTests
{
    static string SettingsFile => Path.Combine(Game.DataPath, "Settings", "settings.dat");

    /// <summary>
    /// Matches on the GameObject's name and returns the first match; First throws if no widget of
    /// that name is found.
    /// </summary>
    static T Widget<T>(string name) where T : Component =>
        UnityEngine.Object.FindObjectsOfType<T>().First(w => w.name == name);

    /// <summary>
    /// The space after the key stops one key from matching a longer key that begins with it; the
    /// result is null when the key has no line.
    /// </summary>
    static string Line(string key) => File.ReadAllLines(SettingsFile).FirstOrDefault(l => l.StartsWith(key + " "));

    // The player's changes through the options widgets, written to settings.dat by the game's LateUpdate.
    static void SetOptions(int motionBlur, bool invert, bool vibration, float master, float music, int language)
    {
        var blur = Widget<FinalMenuScrollerButton>("MotionBlur");
        // One arrow click moves the scroller by one step, which is enough because callers only ask
        // for 0 or 1.
        if (blur.index != motionBlur)
            blur.ArrowButtonClicked(motionBlur > blur.index ? 1 : 0);
        Widget<JALVIRIOToggle>("InvertYLook").isOn = invert;
        Widget<JALVIRIOToggle>("GamepadVibration").isOn = vibration;
        Widget<SettingSlider>("VolumeMaster").slider.value = master;
        Widget<SettingSlider>("VolumeMusic").slider.value = music;
        Widget<LocalisationDropdown>("Language").dropdown.value = language;
        EngineLoop.RunFrames(3);
    }

    [Fact]
    public void OptionsMenuChangesAreSavedAndReadBackByTheNextBoot()
    {
        Game.ToMainMenu();
        var menu = UnityEngine.Object.FindObjectOfType<FinalMenuMainMenu>();
        menu.Options();
        Assert.True(menu.optionsGroup.interactable);
        Assert.Equal(27, Widget<LocalisationDropdown>("Language").dropdown.options.Count);

        // The current motion-blur state is reduced to 0 or 1 so that 1 - blur flips it; for
        // example, 0 becomes 1 and the finally block sets 0 again.
        int blur = GraphicsManager.GetGraphicsOptionQuality(50) < 1 ? 0 : 1;
        bool invert = InputSystem.ControlsInverted, vibration = InputSystem.AllowVibration;
        float master = SettingsManager.GetFloat(Keys.VolumeMaster), music = SettingsManager.GetFloat(Keys.VolumeMusic);
        try
        {
            SetOptions(1 - blur, !invert, !vibration, 0.25f, 0.5f, 2);
            Assert.Equal("German", LocalisationManager.CurrentLanguage);
            // HasChanged being false shows the LateUpdate write has already emptied the pending
            // changes, so the file lines below are current.
            Assert.False(SettingsManager.HasChanged);
            Assert.Equal("MotionBlur " + (1 - blur), Line("MotionBlur"));
            // Booleans are written as 1 or 0, and the test flipped the value; with invert true,
            // the expected line is "InvertControls 0".
            Assert.Equal("InvertControls " + (invert ? 0 : 1), Line("InvertControls"));
            Assert.Equal("AllowVibration " + (vibration ? 0 : 1), Line("AllowVibration"));
            Assert.Equal("VolumeMaster " + 0.25f, Line("VolumeMaster"));
            Assert.Equal("VolumeMusic " + 0.5f, Line("VolumeMusic"));
            Assert.Equal("SetLanguage 2", Line("SetLanguage"));
            Assert.Equal("HasSetLanguage 1", Line("HasSetLanguage"));

            // The next boot: the values in memory are the old ones, then the game reads the file.
            SettingsManager.SaveSetting(Keys.InvertControls, invert, true);
            // These three SaveSetting calls put the old values back in memory only, so the later
            // asserts can pass only if ReadSettings takes them from the file.
            SettingsManager.SaveSetting(Keys.VolumeMaster, master, true);
            SettingsManager.SaveSetting(Keys.SetLanguage, 0, true);
            // InputSystem keeps its own copy of the inversion flag, so it is reset as well; the
            // assert below checks that reading the file updates it.
            InputSystem.ControlsInverted = invert;
            SaveManager.ReadSettings();
            Assert.Equal(!invert, InputSystem.ControlsInverted);
            Assert.Equal(0.25f, SettingsManager.GetFloat(Keys.VolumeMaster));
            Assert.Equal(2, SettingsManager.GetInt(Keys.SetLanguage));
            Assert.Equal(1 - blur, SettingsManager.GetInt(Keys.MotionBlur));
        }
        finally
        {
            // Language 0 restores English, and the check after the finally block depends on it.
            SetOptions(blur, invert, vibration, master, music, 0);
            menu.Show();
        }
        Assert.Equal("English", LocalisationManager.CurrentLanguage);
    }

    // A settings file with a broken line, an unknown key and an unreadable value: the good lines are read,
    // the rest leave the values as they were. A language index outside the table changes nothing.
    [Fact]
    public void OptionsAndPauseCorruptSettingsLinesAndBadLanguageAreIgnored()
    {
        Game.ToMainMenu();
        // The whole file is kept as text and written back in the finally block.
        string saved = File.ReadAllText(SettingsFile);
        float brightness = SettingsManager.GetFloat(Keys.Brightness);
        float fov = SettingsManager.GetFloat(Keys.VerticalFOV);
        try
        {
            // Only the first line is well formed; the rest are an unparsable value, an unknown
            // key, a key with no value, a blank line and a line starting with a space.
            File.WriteAllText(SettingsFile, "Brightness 1.5\nVerticalFOV wide\nNoSuchSetting 3\nInvertControls\n\n garbage\n");
            SaveManager.ReadSettings();
            Assert.Equal(1.5f, SettingsManager.GetFloat(Keys.Brightness));
            // The FOV keeps the value it had before the read because "wide" does not parse.
            Assert.Equal(fov, SettingsManager.GetFloat(Keys.VerticalFOV));

            // The dropdown has 27 entries, so index 99 is out of range; an unknown name is also
            // refused, and neither call changes the language.
            Assert.False(LocalisationManager.SetLanguage(99));
            Assert.False(LocalisationManager.SetLanguage("Klingon"));
            Assert.Equal("English", LocalisationManager.CurrentLanguage);
        }
        finally
        {
            File.WriteAllText(SettingsFile, saved);
            // The brightness is reset in memory as well as the file restored, so the final assert
            // holds whether or not the restored file has a Brightness line.
            SettingsManager.SaveSetting(Keys.Brightness, brightness, true);
            SaveManager.ReadSettings();
        }
        Assert.Equal(brightness, SettingsManager.GetFloat(Keys.Brightness));
    }

    // The rules the options rest on: defaults set at boot, which keys go to settings.dat (not to the save
    // file), the console / mobile exclusion lists, and the version compare on the last version run.
    [Fact]
    public void OptionsAndPauseSettingsKeysDefaultsPlatformListsAndVersionCompare()
    {
        Game.ToMainMenu();
        Assert.Equal(1f, SettingsManager.GetFloat(Keys.HUDOpacity));
        Assert.Equal(60, SettingsManager.GetInt(Keys.MaxFramerate));
        Assert.Equal(0.5f, SettingsManager.GetFloat(Keys.EditorPropDuplicationOffsetX));
        // Each line's first space-separated token is its key.
        string[] written = File.ReadAllLines(SettingsFile).Select(l => l.Split(' ')[0]).ToArray();
        string[] saveFileKeys = { "PlayedLevels", "Arena1Progress", "Arena5Progress", "BestTimeDisco", "BestTimeEndlessArena" };
        Assert.Empty(written.Intersect(saveFileKeys));
        // Distinct keys are counted, so a repeated line counts once; 17 of the Keys names must
        // never reach settings.dat.
        Assert.Equal(Enum.GetNames(typeof(Keys)).Length - 17, written.Distinct().Count());

        foreach (string key in Enum.GetNames(typeof(Keys)))
            Assert.Equal(SaveManager.CanSaveSettingOnConsole(key), SaveManager.CanSaveSettingOnMobile(key));
        Assert.False(SaveManager.CanSaveSettingOnConsole("Bloom"));
        Assert.True(SaveManager.CanSaveSettingOnConsole("VolumeMaster"));
        Assert.True(SaveManager.CanSaveSettingOnPS4("MotionBlur"));
        Assert.False(SaveManager.CanSaveSettingOnSwitch("MotionBlur"));
        Assert.False(SaveManager.CanSaveSettingOnXboxOne("AnimationLOD"));

        // LastRunVersion is private and static, so it is set through reflection and restored in
        // the finally block.
        FieldInfo lastRun = typeof(PaintTheTownRed).GetField("LastRunVersion", BindingFlags.NonPublic | BindingFlags.Static);
        object before = lastRun.GetValue(null);
        try
        {
            lastRun.SetValue(null, "1.0.9");
            // Traced: "1.0.9" is earlier than "1.1", but not earlier than "1.0" or "1.0.2".
            Assert.True(PaintTheTownRed.LastRunVersionWasEarlierThan("1.1"));
            Assert.False(PaintTheTownRed.LastRunVersionWasEarlierThan("1.0"));
            Assert.False(PaintTheTownRed.LastRunVersionWasEarlierThan("1.0.2"));
            Assert.True(PaintTheTownRed.FirstRunOfVersion());
            lastRun.SetValue(null, PaintTheTownRed.RuntimeVersion);
            Assert.False(PaintTheTownRed.FirstRunOfVersion());
            lastRun.SetValue(null, null);
            // A null last-run version counts as earlier than any version given.
            Assert.True(PaintTheTownRed.LastRunVersionWasEarlierThan("0.1"));
        }
        finally
        {
            lastRun.SetValue(null, before);
        }
    }

    static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    // The level (re)loaded through the game's load: the old level's pause menu is gone, a new one is up.
    static void LevelBegins(PauseMenu old)
    {
        // Unity's overloaded equality makes a destroyed PauseMenu compare equal to null, so this
        // waits for the old level to be gone; a null argument makes that part true at once.
        Assert.True(Game.RunUntil(() => old == null && Game.Scene == "Sandbox" && !GameManager.InMenu && !NetSceneManager.BeginningLevel && Find<PauseMenu>() != null, 3000));
        Assert.Equal("Sandbox", GameManager.LastGameLevel);
        Assert.False(GameManager.Paused || GameManager.AllDead);
    }

    static void Lose()
    {
        // Taking away the full health of 1 kills the player.
        CharacterManager.player.AddHealth(-1f);
        // The 40 frames give the lose panel time to become fully visible before its alpha is
        // checked.
        EngineLoop.RunFrames(40);
        Assert.True(GameManager.AllDead);
        Assert.Equal(1f, Find<WinLoseUI>().GetComponent<CanvasGroup>().alpha);
    }

    // In a level the player pauses and resumes, restarts from the pause menu and from the lose panel,
    // and leaves to the main menu from both.
    [Fact]
    public void OptionsAndPausePauseResumeRestartAndLeaveToMenu()
    {
        Game.ToMainMenu();
        try
        {
            GameManager.LoadLevel("Sandbox");
            LevelBegins(null);
            var pauseMenu = Find<PauseMenu>();

            GameManager.Pause();
            EngineLoop.RunFrames(2);
            Assert.True(GameManager.Paused);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(pauseMenu.GetComponent<CanvasGroup>().interactable);
            pauseMenu.ResumeGame();
            EngineLoop.RunFrames(2);
            Assert.False(GameManager.Paused);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(pauseMenu.GetComponent<CanvasGroup>().interactable);

            GameManager.Pause();
            // Restarting is a pause-menu action, so the game is paused first as a player would do.
            pauseMenu.RestartLevel();
            LevelBegins(pauseMenu);

            // The reload replaced the pause menu, and the stale reference is destroyed, so a fresh
            // one is fetched.
            pauseMenu = Find<PauseMenu>();
            Lose();
            Find<WinLoseUI>().RestartLevel();
            LevelBegins(pauseMenu);

            Lose();
            Find<WinLoseUI>().ResturnToMenu();
            Assert.True(Game.RunUntil(() => Game.Scene == "FinalMenu", 3000));
            Assert.True(GameManager.InMenu);

            GameManager.LoadLevel("Sandbox");
            LevelBegins(null);
            GameManager.Pause();
            Find<PauseMenu>().QuitToMenu();
            Assert.True(Game.RunUntil(() => Game.Scene == "FinalMenu", 3000));
            Assert.True(GameManager.InMenu);
            Assert.False(GameManager.Paused);
        }
        finally
        {
            // A failure part-way through can leave the game paused, so it is unpaused before the
            // return to the menu.
            if (GameManager.Paused)
                GameManager.UnPause();
            Game.ToMainMenu();
        }
    }

    // Quit, in a process of its own since the game's quit ends the process: the start runs to the menu,
    // the window closes, and the game quits cleanly, writes its save and ends its log with the clean exit.
    [Fact]
    public void OptionsAndPauseQuitSavesAndEndsTheGame()
    {
        // A fresh temporary folder per run keeps the child's save file and log apart from this
        // process's data.
        string data = Path.Combine(Path.GetTempPath(), "game-quit-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        psi.ArgumentList.Add(typeof(Program).Assembly.Location);
        psi.ArgumentList.Add("--frames");
        psi.ArgumentList.Add("900");
        // The child reads its data folder from this variable, so savedata.dat and NewestLog.txt
        // are written under the temporary folder.
        psi.Environment["UNITY_STANDIN_DATA"] = data;
        using Process p = Process.Start(psi);
        // Reading stderr asynchronously while stdout is read to the end keeps either pipe from
        // filling and blocking the child.
        var stderr = p.StandardError.ReadToEndAsync();
        string output = p.StandardOutput.ReadToEnd();
        Assert.True(p.WaitForExit(120000));
        // On failure, the message carries both output streams.
        Assert.True(p.ExitCode == 0, output + stderr.Result);
        Assert.Contains("Main menu up: True", output);
        Assert.Contains("Starting Quitting", output);
        Assert.Contains("GameManager CleanUp complete", output);
        Assert.True(File.Exists(Path.Combine(data, "SaveData", "savedata.dat")));
        // The save file's first byte holds the save format version.
        Assert.Equal(SaveManager.Version, File.ReadAllBytes(Path.Combine(data, "SaveData", "savedata.dat"))[0]);
        Assert.Contains("**** Clean Exit ****", File.ReadAllText(Path.Combine(data, "NewestLog.txt")));
    }

    // Controls help is an int entry (1 on, 0 off): the boot reads it from that value, and restoring the
    // defaults turns it back on in that value.
    [Fact]
    public void OptionsAndPauseRestoreDefaultsTurnsControlsHelpBackOn()
    {
        Game.ToMainMenu();
        // The boot's help flag must agree with the stored int being 1.
        Assert.Equal(SettingsManager.GetInt(Keys.ControlsHelp) == 1, ControlsHelp.ShowControlsHelpActual);
        // Each setting's three values and its isDefault flag are taken before the restore of the
        // defaults changes them.
        var saved = SettingsManager.Settings.Values.Select(s => (s, s.valueInt, s.valueFloat, s.valueBool, s.isDefault)).ToList();
        bool help = ControlsHelp.ShowControlsHelpActual;
        try
        {
            ControlsHelp.SetHelpVisibility(false);
            SettingsManager.XboxRestoreDefaults();
            Assert.Equal(1, SettingsManager.GetInt(Keys.ControlsHelp));
        }
        finally
        {
            // Each setting is written back through the SaveSetting overload for its type, and then
            // its isDefault flag is set to match the snapshot.
            foreach (var (s, i, f, b, d) in saved)
            {
                if (s.type == SettingsManager.Setting.Type.Int) SettingsManager.SaveSetting(s.key, i, true);
                else if (s.type == SettingsManager.Setting.Type.Float) SettingsManager.SaveSetting(s.key, f, true);
                else if (s.type == SettingsManager.Setting.Type.Bool) SettingsManager.SaveSetting(s.key, b, true);
                s.isDefault = d;
            }
            // The visibility that SetHelpVisibility(false) changed is put back.
            ControlsHelp.ShowControlsHelp = help;
        }
    }
}
