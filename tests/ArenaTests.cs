/*
 * Each arena test resets the stats it depends on with StatsStore and opens the arena screen from
 * the main menu with ArenaScreen. It then presses Play and drives frames with Game.RunUntil until
 * the scene and the wave stats panel appear. StatsShown is the shared signal for that panel: it
 * counts the panel as shown once its CanvasGroup alpha is above zero. Tests that change stored
 * stats or settings zero them again at the end and return to the main menu, so the next test
 * starts from the same state.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The arena screen's Play in its two modes, a challenge's waves to the end, the endless arena's
// clock, and the rules they rest on.
public class ArenaTests
{
    // The game's stats store, made on its first use (the game's own start makes it only once Steam is up).
    static void StatsStore(params int[] clearChallenges)
    {
        Assert.NotNull(StatsManager.Instance);
        // Each listed challenge number has both its progress and its completed stat zeroed, so no
        // earlier run leaves it completed; with no arguments only the store is created.
        foreach (int n in clearChallenges)
        {
            StatsManager.SetStat("ChallengeProgress-" + n, 0);
            StatsManager.SetStat("Challenge-" + n, 0);
        }
    }

    static FinalMenuArena ArenaScreen()
    {
        // Ten frames after ArenaSolo let the arena screen come up before it is looked up;
        // FindObjectOfType gives null if it has not.
        Game.ToMainMenu();
        Object.FindObjectOfType<FinalMenuMainMenu>().ArenaSolo();
        EngineLoop.RunFrames(10);
        return Object.FindObjectOfType<FinalMenuArena>();
    }

    /// <summary>
    /// The type pattern makes this false while no ArenaStatsUI exists yet, so a RunUntil wait keeps
    /// polling during the scene load instead of throwing.
    /// </summary>
    static bool StatsShown() => Object.FindObjectOfType<ArenaStatsUI>() is ArenaStatsUI s && s.GetComponent<CanvasGroup>().alpha > 0f;

    [Fact]
    public void ArenaChallengeRunsItsWavesToTheEndAndCountsAsCompleted()
    {
        StatsStore(2);
        // Zeroed first so that the 8 read back at the end can only come from this run.
        SettingsManager.SaveSetting(SettingsManager.SettingKeys.Arena2Progress, 0);
        var screen = ArenaScreen();
        // Challenge II: one step along the challenge scroller.
        screen.challengeScroller.ArrowButtonClicked(1);
        // Log length before Play, so the achievement check below looks only at entries written by
        // this run.
        int logStart = Game.Log.Count;
        screen.Play();
        Assert.True(Game.RunUntil(() => Game.Scene == "Arena" && StatsShown(), 3000));
        // One scroller step gives index 1, which is challenge number 2, the one whose
        // Arena2Progress setting is checked.
        Assert.Equal(1, Arena.CurrentChallengeIndex);
        var stats = Object.FindObjectOfType<ArenaStatsUI>();
        // Seven presses: before each, the fight index trails the wave counter by one. Each press
        // hides the panel, and the panel returns when the next wave ends. After the seventh, the
        // fight index is 7, the eighth wave.
        for (int wave = 1; wave < 8; wave++)
        {
            Assert.Equal(wave - 1, Arena.CurrentFightIndex);
            Assert.True(stats.nextWaveButton.activeSelf);
            stats.NextWave();
            Assert.True(Game.RunUntil(() => !StatsShown(), 60));
            Assert.True(Game.RunUntil(StatsShown, 3000));
        }
        Assert.Equal(7, Arena.CurrentFightIndex);
        // On the last wave the next-wave button is gone and the won return button stands in its
        // place.
        Assert.False(stats.nextWaveButton.activeSelf);
        Assert.True(stats.returnToMenuWonButton.activeSelf);
        // The stored progress is the wave count, 8, which is the count at which challenge 2 counts
        // as completed.
        Assert.Equal(8, SettingsManager.GetInt(SettingsManager.SettingKeys.Arena2Progress));
        Assert.True(Stats.HasCompletedArenaChallenge(2));
        Assert.Contains("Log: UnlockAchievement: Arena Challenger", Game.Log.Skip(logStart));
        // Wave time and total time on two lines, both zero here; the compact format drops minutes
        // and hours when they are zero.
        Assert.Equal("00.000\n00.000", stats.GetComponent<EndOfArenaWaveStats>().leftSideText.text);

        StatsStore(2);
        SettingsManager.SaveSetting(SettingsManager.SettingKeys.Arena2Progress, 0);
        Game.ToMainMenu();
    }

    [Fact]
    public void EndlessArenaClockRunsAfterTheCountdownSlowsWithoutKillsAndKeepsTheBestTime()
    {
        StatsStore();
        StatsManager.SetStat("EndlessArena-Challenge-Time", 0);
        var screen = ArenaScreen();
        // One step on the mode scroller selects the endless arena, index 1.
        screen.modeScroller.ArrowButtonClicked(1);
        Assert.Equal(1, screen.modeScroller.index);
        screen.Play();
        Assert.True(Game.RunUntil(() => Game.Scene == "EndlessArena" && EndlessArena.Instance != null, 3000));
        var endless = EndlessArena.Instance;
        Assert.True(GameManager.IsEndlessArena);
        // The arena's age stays at zero through the countdown, so this first wait marks the clock
        // starting.
        Assert.True(Game.RunUntil(() => endless.age > 0f, 600));
        Assert.True(Game.RunUntil(() => endless.age >= 25f, 3000));
        // Full speed for 10 s without a kill, then the clock slows: shown time falls behind the arena's age.
        Assert.InRange(GameManager.LevelTimeInCombat, 20f, endless.age - 1f);
        // The timer shows whole seconds, floored, after a zero minute field: 23.7 s in combat
        // reads "00:23".
        int secs = Mathf.FloorToInt(GameManager.LevelTimeInCombat);
        Assert.Equal("00:" + secs.ToString("00"), endless.timerText.text);

        // Zero health ends the run; the 120 frames let the end-of-run code store the time and
        // queue the score.
        EntityManager.MainPlayer.SetHealth(0f, false);
        EngineLoop.RunFrames(120);
        // The best time is kept in milliseconds, rounded: 23.7 s is stored as 23700.
        int best = Mathf.RoundToInt(GameManager.LevelTimeInCombat * 1000f);
        Assert.Equal(best, StatsManager.GetStatInt("EndlessArena-Challenge-Time"));
        // The score upload waits in the queue: only a signed-in Steam takes jobs out of it.
        Assert.Contains(StatsManager.LeaderboardJobs, j => j.uploadScore && j.score == best && j.leaderboardName == Stats.GetLeaderboardNameForEndlessArena());

        StatsManager.SetStat("EndlessArena-Challenge-Time", 0);
        Game.ToMainMenu();
        // Leaving for the main menu clears the endless-arena flag.
        Assert.False(GameManager.IsEndlessArena);
    }

    [Fact]
    public void ChallengeCountsAsCompletedOnlyAtItsWaveCountAndAchievementsFollowTheCount()
    {
        Game.Boot();
        StatsStore(1, 2, 3, 4, 5);
        int logStart = Game.Log.Count;
        // A progress of 9 is below challenge 1's completion count of 10. The later 4 is ignored
        // because only improvements are stored.
        Stats.SetProgressStatForChallengeIfImproved(1, 9);
        Assert.False(Stats.HasCompletedArenaChallenge(1));
        Stats.SetProgressStatForChallengeIfImproved(1, 10);
        Stats.SetProgressStatForChallengeIfImproved(1, 4);
        Assert.Equal(10, Stats.GetProgressStatForChallenge(1));
        Assert.True(Stats.HasCompletedArenaChallenge(1));
        Stats.SetProgressStatForChallengeIfImproved(2, 8);
        // With challenges 1 and 2 completed, Arena Challenger is the one unlock logged.
        Arena.CheckArenaChallengeAchievements();
        var unlocks = Game.Log.Skip(logStart).Where(l => l.StartsWith("Log: UnlockAchievement: ")).ToList();
        Assert.Equal(new[] { "Log: UnlockAchievement: Arena Challenger" }, unlocks);
        Stats.SetProgressStatForChallengeIfImproved(3, 7);
        logStart = Game.Log.Count;
        // A third completed challenge unlocks Arena Gladiator but not Arena Champion.
        Arena.CheckArenaChallengeAchievements();
        Assert.Contains("Log: UnlockAchievement: Arena Gladiator", Game.Log.Skip(logStart));
        Assert.DoesNotContain("Log: UnlockAchievement: Arena Champion", Game.Log.Skip(logStart));

        // The harmless mistake: challenge number 0 (an index passed as a number) records nothing.
        Stats.SetProgressStatForChallengeIfImproved(0, 10);
        Assert.False(Stats.HasCompletedArenaChallenge(0));
        // The zero number is rejected with a logged error instead of being written.
        Assert.Contains("Error: SetProgressStatForChallengeIfImproved: challengeNumber == 0", Game.Log);
        StatsStore(1, 2, 3, 4, 5);
    }

    [Fact]
    public void EnemiesWalkOutToDistinctNearestStartsUnlessTheyStayPut()
    {
        var enemies = new List<Arena.ChallengeEnemy>
        {
            new Arena.ChallengeEnemy { position = new Vector3(0, 0, 33) },
            new Arena.ChallengeEnemy { position = new Vector3(0, 0, 33) },
            new Arena.ChallengeEnemy { position = new Vector3(5, 1, 5), noWalkout = true },
            new Arena.ChallengeEnemy { position = new Vector3(0.1f, 0, 32) },
        };
        // Starts are given in list order. The first enemy at z 33 gets z 32, and its twin, finding
        // that taken, gets z 34. The noWalkout enemy keeps its own position. The last enemy is
        // nearest the taken z 32 start and gets x 2 beside it.
        Vector3[] starts = ArenaSetup.FindStartPositionsForEnemies(enemies);
        Assert.Equal(new Vector3(0, 0, 32), starts[0]);
        Assert.Equal(new Vector3(0, 0, 34), starts[1]);
        Assert.Equal(new Vector3(5, 1, 5), starts[2]);
        Assert.Equal(new Vector3(2, 0, 32), starts[3]);
    }

    [Fact]
    public void WaveStatsShowWaveAndTotalTimeCompact()
    {
        StatsStore();
        ArenaScreen().Play();
        Assert.True(Game.RunUntil(() => Game.Scene == "Arena" && StatsShown(), 3000));
        var waveStats = Object.FindObjectOfType<EndOfArenaWaveStats>();
        // The real times are saved so they can be put back after the forced values are shown.
        float wave = Arena.WaveTime, total = Arena.TotalTime;
        Arena.WaveTime = 65.5f;
        Arena.TotalTime = 3725.25f;
        waveStats.ShowStats();
        // 65.5 s is 1 min 5.5 s, and 3725.25 s is 1 h 2 min 5.25 s; each field is padded to two
        // digits with three decimals.
        Assert.Equal("01:05.500\n01:02:05.250", waveStats.leftSideText.text);
        Arena.WaveTime = wave;
        Arena.TotalTime = total;
        Game.ToMainMenu();
    }
}
