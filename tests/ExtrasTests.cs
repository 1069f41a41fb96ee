/*
 * Drives the booted game from its main menu through stats, leaderboards, GIF replays, level
 * previews, bug reports and credits, and checks what each feature leaves behind. Each test starts
 * with Game.ToMainMenu, and the tests share one running game with static managers and save data.
 * Stats, saved values, achievements and the cheat flag are therefore put back in finally blocks.
 * Small helpers reach into shared state: TakeJobs and CompleteDownload pull jobs out of
 * StatsManager.LeaderboardJobs, and CompleteDownload answers a download as the platform would.
 * ReadGif and DecodeLzw parse the written GIF far enough to count its frames and pixels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Steamworks;
using UnityEngine;
using Xunit;

// Stats and leaderboards, GIF replays, screenshots, bug reports and credits, from the main menu.
public class ExtrasStatsTests
{
    /// <summary>
    /// Level index 0 is the level whose time stat SetTimeStatForLevelIfImproved(0, …) writes as
    /// "BikerBar-Challenge-Time", so this is the Biker Bar board.
    /// </summary>
    static string BikerBarBoard => Stats.GetLeaderboardNameForLevel(0);

    /// <summary>
    /// Removes the jobs that match from the shared queue and returns them, so a test can inspect
    /// its own uploads without leaving them for later tests.
    /// </summary>
    static List<StatsManager.LeaderboardJob> TakeJobs(Func<StatsManager.LeaderboardJob, bool> match)
    {
        var taken = StatsManager.LeaderboardJobs.Where(match).ToList();
        // The queue is rebuilt instead of dequeued because matching jobs can sit anywhere in it;
        // the jobs that remain keep their order.
        StatsManager.LeaderboardJobs = new Queue<StatsManager.LeaderboardJob>(StatsManager.LeaderboardJobs.Where(j => !taken.Contains(j)));
        return taken;
    }

    // Puts the achievements back as they were before a test unlocked some.
    static Action KeepAchievements()
    {
        // Snapshot of the achievement objects that are unlocked now, taken before the test changes
        // anything.
        var had = StatsManager.GameAchievements.Values.Where(a => a.achieved).ToList();
        // Sets achieved to true only for the snapshot's members. This clears unlocks the test made
        // and restores ones it cleared, such as after ClearAchievementStatus.
        return () => { foreach (var a in StatsManager.GameAchievements.Values) a.achieved = had.Contains(a); };
    }

    // Stats: the tables, a challenge time that becomes a stat and a queued score upload, and the unlocks
    // rebuilt from a Beneath save slot.
    [Fact]
    public void ExtrasStats_TablesScoreJobsAndUnlocksFromSavedProgress()
    {
        Game.ToMainMenu();
        Assert.NotNull(StatsManager.Instance);
        // The table has 30 achievements, and Hero's xboxID is 30.
        Assert.Equal(30, StatsManager.GameAchievements.Count);
        Assert.Equal(30, StatsManager.GameAchievements[StatsManager.AchTitle_Hero].xboxID);
        Assert.Contains("ChallengeProgress-25", StatsManager.GameStats.Keys);
        // Original values are kept so the finally block can undo the stat and the save slot 0
        // writes.
        int before = StatsManager.GetStatInt("BikerBar-Challenge-Time");
        Beneath.PersistantProgression slot = SaveManager.BeneathSlotProgressions[0];
        int runs = Beneath.GetSavedValueInt(Beneath.SavedValues.NumRuns, slot);
        int cry = Beneath.GetSavedValueInt(Beneath.SavedValues.TimesReachedCRY, slot);
        // Jobs already queued before this test, so TakeJobs below picks only the ones these calls
        // add.
        var earlier = StatsManager.LeaderboardJobs.ToList();
        Action restore = KeepAchievements();
        try
        {
            // Times go in as seconds and are stored as milliseconds (200f becomes 200000); the
            // later 250f is slower, so the stat stays at 200000.
            Stats.SetTimeStatForLevelIfImproved(0, 200f);
            Stats.SetTimeStatForLevelIfImproved(0, 250f);
            Assert.Equal(200000, StatsManager.GetStatInt("BikerBar-Challenge-Time"));
            var jobs = TakeJobs(j => !earlier.Contains(j));
            Assert.All(jobs, j => Assert.True(j.uploadScore && j.leaderboardName == BikerBarBoard));
            // Both calls queued an upload, including the slower 250000, so an upload job is made
            // even when the stat is not improved.
            Assert.Equal(new[] { 200000, 250000 }, jobs.Select(j => j.score));
            // Job numbers rise by one per queued job.
            Assert.Equal(jobs[0].jobNumber + 1, jobs[1].jobNumber);

            // Starts from no achievements so only what the saved values unlock is seen.
            StatsManager.ClearAchievementStatus();
            // Two runs and one CRY arrival in slot 0 are enough for GoBeneath, Inevitable and
            // Progress, but not Hero.
            Beneath.SetSavedValue(Beneath.SavedValues.NumRuns, 2, slot);
            Beneath.SetSavedValue(Beneath.SavedValues.TimesReachedCRY, 1, slot);
            StatsManager.CheckAchievementUnlocks();
            var achieved = StatsManager.GameAchievements.Values.Where(a => a.achieved).Select(a => a.name).ToList();
            Assert.Contains(StatsManager.AchTitle_GoBeneath, achieved);
            Assert.Contains(StatsManager.AchTitle_Inevitable, achieved);
            Assert.Contains(StatsManager.AchTitle_Progress, achieved);
            Assert.DoesNotContain(StatsManager.AchTitle_Hero, achieved);
        }
        finally
        {
            // Restores the save slot and stat before the achievements, undoing every write this
            // test made.
            Beneath.SetSavedValue(Beneath.SavedValues.NumRuns, runs, slot);
            Beneath.SetSavedValue(Beneath.SavedValues.TimesReachedCRY, cry, slot);
            StatsManager.SetStat("BikerBar-Challenge-Time", before);
            restore();
        }
    }

    // While cheating is on record, no stat, score or leaderboard write gets through; it warns once.
    [Fact]
    public void ExtrasStats_CheatRecordBlocksStatAndScoreWrites()
    {
        Game.ToMainMenu();
        Assert.NotNull(StatsManager.Instance);
        // The cheat flag is private and static, so reflection is the way to clear it after the
        // test.
        FieldInfo cheat = typeof(UAlyticsRec).GetField("cheatDetected", BindingFlags.NonPublic | BindingFlags.Static);
        int kills = StatsManager.GetStatInt("Kills");
        int queued = StatsManager.LeaderboardJobs.Count;
        try
        {
            // Records cheating; from here the four write paths below are expected to be refused.
            UAlyticsRec.CheatDetected();
            StatsManager.SetStat("Kills", kills + 5);
            Stats.SetTimeStatForLevelIfImproved(0, 1f);
            Stats.SetTimeStatForChallengeIfImproved(1, 1f);
            Stats.SetLeaderboardScoreForEndlessArena(5000);
            Assert.Equal(kills, StatsManager.GetStatInt("Kills"));
            Assert.Equal(queued, StatsManager.LeaderboardJobs.Count);
            // The log handler adds lines under the same lock, so it is taken while reading; a
            // single "Cheat detected" line means four refused writes warned once.
            lock (Game.Log)
                Assert.Single(Game.Log, l => l.Contains("Cheat detected"));
        }
        finally
        {
            // Cleared in finally so a failed assertion cannot leave later tests unable to write
            // stats.
            cheat.SetValue(null, false);
        }
        // With the flag cleared the same write goes through, showing the block came from the cheat
        // record alone; the stat is then put back.
        StatsManager.SetStat("Kills", kills + 5);
        Assert.Equal(kills + 5, StatsManager.GetStatInt("Kills"));
        StatsManager.SetStat("Kills", kills);
    }

    // The game started without Steam: a Steam user signing in later gets no stats or achievements,
    // because every Steam write waits for SteamManager; unlocks still count locally.
    [Fact]
    public void ExtrasStats_SteamWritesWaitForSteamManagerEvenWhenSignedIn()
    {
        Game.ToMainMenu();
        Assert.NotNull(StatsManager.Instance);
        // Signs a Steam user in while SteamManager stays uninitialized, the state the test name
        // describes.
        SteamAPI.SignInForTests(480, 76561190000000001UL, "Tester");
        int kills = StatsManager.GetStatInt("Kills");
        Action restore = KeepAchievements();
        try
        {
            Assert.False(SteamManager.Initialized);
            StatsManager.SetStat("Kills", kills + 3);
            StatsManager.UnlockAchievement(StatsManager.AchTitle_Hero);
            // StoreStats and Update are where stats would be pushed to Steam; the assertions below
            // show nothing reached it.
            StatsManager.StoreStats(true);
            StatsManager.Update();
            Assert.Equal(kills + 3, StatsManager.GetStatInt("Kills"));
            Assert.True(StatsManager.GameAchievements[StatsManager.AchTitle_Hero].achieved);
            // The local stat and unlock took effect, but Steam has no Kills stat and reports Hero
            // as not achieved.
            Assert.False(SteamUserStats.GetStat("Kills", out int steamKills));
            Assert.True(SteamUserStats.GetAchievement(StatsManager.AchSteam_Hero, out bool steamHero));
            Assert.False(steamHero);
        }
        finally
        {
            SteamAPI.SignOutForTests();
            StatsManager.SetStat("Kills", kills);
            restore();
        }
    }
}

public class ExtrasLeaderboardTests
{
    /// <summary>
    /// The leaderboard UI owned by the scenario menu, found fresh each time because scenes reload
    /// between tests.
    /// </summary>
    static FinalMenuLeaderboardUI ScenarioLeaderboard() => UnityEngine.Object.FindObjectOfType<FinalMenuScenarios>().leaderboardUI;

    // What the platform does when a download finishes: the entries go back through the job's callback.
    static void CompleteDownload(string board, bool success, params (string name, int ms)[] rows)
    {
        // Takes the newest download (not upload) for the board, the one the UI most recently asked
        // for.
        var job = StatsManager.LeaderboardJobs.LastOrDefault(j => !j.uploadScore && j.leaderboardName == board);
        // On failure the message lists the queue as jobNumber:board followed by U for upload or D
        // for download.
        Assert.True(job != null, "no download queued for " + board + "; queue: " + string.Join(", ", StatsManager.LeaderboardJobs.Select(j => j.jobNumber + ":" + j.leaderboardName + (j.uploadScore ? "U" : "D"))));
        // Removes only that job so other pending jobs stay queued.
        StatsManager.LeaderboardJobs = new Queue<StatsManager.LeaderboardJob>(StatsManager.LeaderboardJobs.Where(j => j != job));
        // Rows become entries ranked 1..n in the order given, with user IDs 1..n and scores in
        // milliseconds.
        job.leaderboardEntries = rows.Select((r, i) => new StatsManager.LeaderboardEntry { userID = (ulong)(i + 1), username = r.name, globalRank = i + 1, score = r.ms }).ToArray();
        // Calling the job's callback is how the UI learns the download finished, with success or
        // failure.
        job.callback(job, success);
    }

    // The rows on screen once the frame's destroyed rows are gone.
    static string[] ShownRows()
    {
        // Runs a frame first so rows destroyed by the last redraw are gone before counting.
        EngineLoop.RunFrame();
        // Sorted by descending anchored y so the top row comes first; each row reads as name then
        // number.
        return UnityEngine.Object.FindObjectsOfType<LeaderboardEntryUI>()
        .OrderBy(e => -((RectTransform)e.transform).anchoredPosition.y).Select(e => e.textName.text + " " + e.textNumber.text).ToArray();
    }

    // Leaderboard: the scenario menu's leaderboard asks for the Biker Bar scores at the start; once they arrive
    // it shows them as rows, top rank first.
    [Fact]
    public void ExtrasLeaderboard_ScenarioMenuShowsDownloadedScores()
    {
        Game.ToMainMenu();
        UnityEngine.Object.FindObjectOfType<FinalMenuMainMenu>().ScenariosSolo();
        FinalMenuLeaderboardUI ui = ScenarioLeaderboard();
        // Opening the scenario menu starts a download for the Biker Bar board at once.
        Assert.True(ui.loadingData);
        CompleteDownload(Stats.GetLeaderboardNameForLevel(0), true, ("alice", 83500), ("bob", 90000), ("carol", 99000));
        Assert.False(ui.loadingData);
        // The number column shows the rank, not the score.
        Assert.Equal(new[] { "alice 1", "bob 2", "carol 3" }, ShownRows());
        Assert.Equal(140f, ui.scrollContent.GetComponent<RectTransform>().sizeDelta.y);
        // The downloaded entries are also kept in Leaderboards as the global board's data.
        Assert.Equal(3, Leaderboards.GetLeaderboard(Stats.GetLeaderboardNameForLevel(0), Leaderboards.Type.Global).entries.Length);
    }

    // Fresh scores are shown again without a new download; each scope has its own board and job; a
    // failed download shows nothing.
    [Fact]
    public void ExtrasLeaderboard_CachedScopesAndFailedDownloads()
    {
        Game.ToMainMenu();
        FinalMenuLeaderboardUI ui = ScenarioLeaderboard();
        // Uses level 2's board so this test is not served by level 0's entries from the other
        // test.
        string board = Stats.GetLeaderboardNameForLevel(2);
        ui.ShowLeaderboardType(board);
        CompleteDownload(board, true, ("dave", 70000));
        int queued = StatsManager.LeaderboardJobs.Count;
        // Showing the same board again reuses the stored entries: no new job is queued and the row
        // is still shown.
        ui.ShowLeaderboardType(board);
        Assert.Equal(queued, StatsManager.LeaderboardJobs.Count);
        Assert.Equal(new[] { "dave 1" }, ShownRows());

        // The friends scope is a separate board, so it shows nothing until its own download
        // arrives.
        Assert.True(ui.SetDisplayType(FinalMenuLeaderboardUI.DisplayType.Friends));
        ui.ShowLeaderboardType(board);
        Assert.Empty(ShownRows());
        // The friends request is its own job, flagged downloadScoresFriends.
        Assert.Contains(StatsManager.LeaderboardJobs, j => j.downloadScoresFriends && j.leaderboardName == board);
        // A failed download ends loading and leaves the rows empty.
        CompleteDownload(board, false);
        Assert.False(ui.loadingData);
        Assert.Empty(ShownRows());
        // Puts the display back to Global, the scope the other leaderboard test reads.
        ui.SetDisplayType(FinalMenuLeaderboardUI.DisplayType.Global);
    }
}

public class ExtrasReplayTests
{
    // Frames of a GIF file: the logical screen size and each image's pixel count after LZW decoding.
    static (int w, int h, List<int> framePixels) ReadGif(byte[] gif)
    {
        Assert.Equal("GIF89a", System.Text.Encoding.ASCII.GetString(gif, 0, 6));
        // Width and height are little-endian at bytes 6–9; data starts at 13, after the 6-byte
        // header and 7-byte screen descriptor.
        int w = gif[6] | gif[7] << 8, h = gif[8] | gif[9] << 8, p = 13;
        // When bit 0x80 is set a global colour table follows, of 3 << (n + 1) bytes for low bits
        // n; for n = 7 that is 3 << 8 = 768.
        if ((gif[10] & 0x80) != 0) p += 3 << ((gif[10] & 7) + 1);
        var frames = new List<int>();
        // 0x3B is the trailer that ends the file.
        while (gif[p] != 0x3B)
        {
            // An extension (0x21) is skipped: its introducer and label, then sub-blocks until the
            // zero-length terminator.
            if (gif[p] == 0x21) { p += 2; while (gif[p] != 0) p += gif[p] + 1; p++; continue; }
            Assert.Equal(0x2C, gif[p]);
            // Frame width and height sit at offsets 5–8 of the image descriptor, and the byte
            // after its 10 bytes is the LZW minimum code size.
            int fw = gif[p + 5] | gif[p + 6] << 8, fh = gif[p + 7] | gif[p + 8] << 8;
            int minCode = gif[p + 10];
            p += 11;
            var data = new List<byte>();
            // Image data comes as length-prefixed sub-blocks, joined here before decoding.
            while (gif[p] != 0) { data.AddRange(gif.Skip(p + 1).Take(gif[p])); p += gif[p] + 1; }
            p++;
            frames.Add(DecodeLzw(data.ToArray(), minCode));
            // The decoded pixel count has to equal the frame's area.
            Assert.Equal(fw * fh, frames[^1]);
        }
        return (w, h, frames);
    }

    /// <summary>
    /// Counts output pixels without rebuilding strings: lengths[code] holds how many pixels each
    /// dictionary entry expands to.
    /// </summary>
    static int DecodeLzw(byte[] data, int minCode)
    {
        // For minCode 8: clear code 256, end code 257, first free code 258, and codes start 9 bits
        // wide.
        int clear = 1 << minCode, size = minCode + 1, next = clear + 2, count = 0, bit = 0;
        var lengths = new List<int>();
        int prev = -1;
        while (bit + size <= data.Length * 8)
        {
            int code = 0;
            for (int i = 0; i < size; i++, bit++)
                code |= (data[bit >> 3] >> (bit & 7) & 1) << i;
            // A clear code resets the code width and table; roots expand to one pixel each.
            if (code == clear) { size = minCode + 1; next = clear + 2; prev = -1; lengths = Enumerable.Repeat(1, clear + 2).ToList(); continue; }
            if (code == clear + 1) break;
            // A stream that does not start with a clear code still gets the root table.
            if (lengths.Count == 0) lengths = Enumerable.Repeat(1, clear + 2).ToList();
            // A code not yet in the table is the entry about to be made, one pixel longer than the
            // previous code's.
            int len = code < lengths.Count ? lengths[code] : lengths[prev] + 1;
            count += len;
            // Each code after the first adds an entry one longer than the previous code. The width
            // grows when next reaches 2^size, for example 512 at 9 bits, with at most 12 bits and
            // 4096 entries.
            if (prev >= 0 && next < 4096) { lengths.Add(lengths[prev] + 1); next++; if (next == 1 << size && size < 12) size++; }
            prev = code;
        }
        return count;
    }

    // GIF replays: with GIF capture switched on in a level's pause menu GIF maker, the player camera's frames are
    // collected (the engine hands each rendered frame to the camera's components), and the paused game's Create GIF
    // writes a looping GIF of the chosen range.
    [Fact]
    public void ExtrasGif_ReplayMenuWritesCapturedFramesAsGif()
    {
        Game.ToMainMenu();
        GameManager.LoadLevel("Sandbox");
        // Waits up to 3000 frames for the level to finish starting and its pause menu to exist.
        Assert.True(Game.RunUntil(() => Game.Scene == "Sandbox" && !NetSceneManager.BeginningLevel && UnityEngine.Object.FindObjectOfType<PauseMenu>() != null, 3000));
        var camera = EntityManager.MainPlayer.GetComponent<PTTRPlayer>().mainCamera.GetComponent<GifCapture>();
        var replay = UnityEngine.Object.FindObjectOfType<PauseMenu>().gifMakerGroup.GetComponent<DisplayReplayTextures>();
        // OnRenderImage is private and is called here by reflection with a source and a null
        // destination after each frame.
        MethodInfo render = typeof(GifCapture).GetMethod("OnRenderImage", BindingFlags.NonPublic | BindingFlags.Instance);
        try
        {
            // Switching off first makes the next toggle turn capture on whatever earlier tests
            // left.
            if (GifCapture.CaptureEnabled)
                replay.ToggleGifCapture();
            replay.ToggleGifCapture();
            Assert.True(GifCapture.CaptureEnabled);
            // A full-size source frame; the GIF size asserted later is the capture size, not
            // 1920x1080.
            var source = new RenderTexture(1920, 1080, 24);
            for (int frame = 0; frame < 60; frame++)
            {
                EngineLoop.RunFrame();
                render.Invoke(camera, new object[] { source, null });
            }
            // Sixty rendered frames yield 19 or 20 captures; topping up to exactly 20 makes the
            // chosen range's frame count fixed.
            Assert.InRange(GifCapture.FramesCaptured, 19, 20);
            while (GifCapture.FramesCaptured < 20)
                render.Invoke(camera, new object[] { source, null });

            // Setting the end slider to half picks the range whose GIF the count of 11 frames
            // below checks.
            replay.endSlider.value = 0.5f;
            EngineLoop.RunFrame();
            // Outside the pause menu CreateGif does nothing.
            replay.CreateGif();
            Assert.False(GifEncode.CreatingGif); // only from the pause menu
            GameManager.Pause();
            replay.CreateGif();
            Assert.True(GifEncode.CreatingGif);
            // Encoding runs over frames and is given up to 100 to finish.
            Assert.True(Game.RunUntil(() => !GifEncode.CreatingGif, 100));
            // Single() requires exactly one GIF in the local directory.
            string file = Directory.GetFiles(SaveManager.LocalGifDirectory(), "PTTRGif_*.gif").Single();
            var (w, h, frames) = ReadGif(File.ReadAllBytes(file));
            Assert.Equal((GifCapture.CaptureWidth, GifCapture.CaptureHeight), (w, h));
            Assert.Equal(11, frames.Count);
        }
        finally
        {
            // Unpauses, switches capture off and returns to the menu even if an assertion failed.
            GameManager.UnPause();
            if (GifCapture.CaptureEnabled)
                replay.ToggleGifCapture();
            Game.ToMainMenu();
        }
    }
}

public class ExtrasScreenshotTests
{
    // Level preview: in test-play the screenshot key captures the screen as the level's temporary preview (the
    // key is the only way in, so the test makes the capture the key makes); back in the editor the
    // level's load turns it into its 1280x720 JPG preview.
    [Fact]
    public void ExtrasScreenshot_TestPlayScreenshotBecomesTheLevelPreview()
    {
        Game.ToMainMenu();
        UnityEngine.Object.FindObjectOfType<FinalMenuMainMenu>().LevelEditor();
        Assert.True(Game.RunUntil(() => Game.Scene == "LevelEditor" && LevelEditor.Instance != null, 3000));
        EngineLoop.RunFrames(5);
        // Adds a room so the level has content before it is saved and played.
        LevelEditor.Instance.AddRoom(new Vector3(20f, 0f, 0f), new Vector3(30f, 0f, 12f), 6f);
        EngineLoop.RunFrames(3);
        // A random 8-character suffix gives a new level name, so no preview exists for it yet.
        LevelEditor.Instance.SaveLevel("ExtrasShot" + Guid.NewGuid().ToString("N").Substring(0, 8));
        Assert.False(LevelEditor.Instance.DoesCurrentPreviewImageExist());
        LevelEditorUI.Instance.ButtonDoPlay();
        Assert.True(Game.RunUntil(() => Game.Scene == "LevelEditorPlay" && LevelEditorPlay.Instance != null, 3000));
        Assert.True(GameManager.IsUGC && LevelEditor.TestingLevel);

        // The temporary preview path is the previews directory plus the level's simple name and
        // ".png.tmp".
        string shot = Path.Combine(SaveManager.LocalCreatedLevelPreviewsDirectory(), LevelEditor.CurrentLevelSimpleName + ".png.tmp");
        ScreenCapture.CaptureScreenshot(shot);
        Assert.True(File.Exists(shot));

        // Pausing then loading the editor returns from test-play the way the game does.
        GameManager.Pause();
        GameManager.LoadLevelEditor();
        Assert.True(Game.RunUntil(() => Game.Scene == "LevelEditor" && LevelEditor.Instance != null, 3000));
        EngineLoop.RunFrames(5);
        // The temporary file is used up by the editor's load and replaced by the saved preview.
        Assert.False(File.Exists(shot));
        Assert.True(LevelEditor.Instance.DoesCurrentPreviewImageExist());
        var preview = new Texture2D(2, 2);
        Assert.True(preview.LoadImage(File.ReadAllBytes(LevelEditor.Instance.GetCurrentPreviewImagePath())));
        Assert.Equal((LevelEditor.PreviewImageWidth, LevelEditor.PreviewImageHeight), (preview.width, preview.height));
    }
}

public class ExtrasReportTests
{
    // Bug report: a bug report sent from a level's pause menu flushes the session log with its marker; the next start rotates that log into
    // PreviousLog.txt, the menu then offers it, and sending it hides the offer.
    [Fact]
    public void ExtrasReports_BugReportLogRotationAndErrorLogOffer()
    {
        Game.ToMainMenu();
        string newest = Path.Combine(Application.persistentDataPath, "NewestLog.txt");
        string previous = Path.Combine(Application.persistentDataPath, "PreviousLog.txt");
        Assert.True(File.Exists(newest));
        // The boot's fresh data folder has no previous log yet.
        Assert.False(SaveManager.HasPreviousLogFile());

        // The report form in a level's pause menu, shown while paused; its send button.
        GameManager.LoadLevel("Sandbox");
        Assert.True(Game.RunUntil(() => Game.Scene == "Sandbox" && !NetSceneManager.BeginningLevel && UnityEngine.Object.FindObjectOfType<PauseMenu>() != null, 3000));
        // The report form in the pause menu is only visible while paused.
        GameManager.Pause();
        EngineLoop.RunFrames(2);
        var reporter = UnityEngine.Object.FindObjectOfType<PauseMenu>().GetComponentInChildren<BugReporter>();
        var form = reporter.GetComponent<CanvasGroup>();
        Assert.Equal(1f, form.alpha);
        // A known line logged before the report, to find in the flushed file.
        Debug.Log("extras: before the report");
        reporter.reportDetails.text = "The door\nwould not open";
        reporter.SubmitBugReport();
        // Sending clears the details, and two frames later the form is hidden.
        Assert.Equal("", reporter.reportDetails.text);
        EngineLoop.RunFrames(2);
        Assert.Equal(0f, form.alpha);
        // Reading the file on disk proves the report flushed the session log.
        string session = File.ReadAllText(newest);
        Assert.Contains("extras: before the report", session);
        Assert.Contains("***** SENDING BUG REPORT *****", session);
        GameManager.UnPause();

        // Runs the start's log setup directly, which rotates the session log.
        SaveManager.SetupSessionLogFile();
        Assert.True(SaveManager.HasPreviousLogFile());
        // StartsWith allows the previous log to hold lines written after the read above.
        Assert.StartsWith(session, File.ReadAllText(previous));
        // The new session log starts empty.
        Assert.Equal(0, new FileInfo(newest).Length);

        GameManager.LoadMenu(true, true);
        Assert.True(Game.RunUntil(() => Game.Scene == "FinalMenu" && UnityEngine.Object.FindObjectOfType<FinalMenuMainMenu>() != null, 3000));
        EngineLoop.RunFrames(5);
        var menu = UnityEngine.Object.FindObjectOfType<FinalMenuMainMenu>();
        // With a previous log present, the menu shows the offer to send it.
        Assert.True(menu.errorLogGroup.gameObject.activeSelf);
        menu.SubmitErrorLog();
        Assert.False(menu.errorLogGroup.gameObject.activeSelf);
        Assert.True(menu.errorLogGroupSubmitted.gameObject.activeSelf);
    }
}

public class ExtrasCreditsTests
{
    // Credits: the main menu's Credits loads the credits scene, whose Back returns to the main menu.
    [Fact]
    public void ExtrasCredits_MainMenuCreditsLoadAndReturn()
    {
        Game.ToMainMenu();
        var menu = UnityEngine.Object.FindObjectOfType<FinalMenuMainMenu>();
        menu.Credits();
        Assert.True(Game.RunUntil(() => Game.Scene == "CoveCreditsScene" && UnityEngine.Object.FindObjectOfType<CreditsSceneMenu>() != null, 3000));
        // Lets the credits scene run 30 frames before checking the game's flags.
        EngineLoop.RunFrames(30);
        Assert.True(GameManager.IsCredits);
        Assert.True(GameManager.InMenu);
        UnityEngine.Object.FindObjectOfType<CreditsSceneMenu>().ReturnToMenu();
        Assert.True(Game.RunUntil(() => Game.Scene == "FinalMenu" && UnityEngine.Object.FindObjectOfType<FinalMenuMainMenu>() != null, 3000));
        // Returning clears IsCredits.
        Assert.False(GameManager.IsCredits);
    }
}
