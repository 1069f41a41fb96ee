/*
 * Drives the game from its main menu into scenario levels and the sandbox, then checks the static
 * rules those runs rest on: level modifiers, challenge difficulty, scroller-to-level mapping,
 * best-time stats, spawn caps and a ray-box test. OpenScenarioMenu, ScrollTo and PlayUntilBegun
 * are the shared path into a level and must run in that order: the menu is opened and set, then
 * played until the player has control. Modifiers, cheats, spawn counters, stats and the
 * leaderboard queue are static and outlive a test, so each test that touches them restores them in
 * a finally block.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// A scenario level and the sandbox from the main menu, and the rules they rest on.
public class ScenarioJobTests
{
    /// <summary>
    /// Returns the scenario menu with both scrollers set and five frames run. Level position 0
    /// leads to BikerBar and position 6 to the sandbox; with mode 0 the first test finds standard
    /// difficulty.
    /// </summary>
    internal static FinalMenuScenarios OpenScenarioMenu(int levelPosition, int mode)
    {
        Game.ToMainMenu();
        Object.FindObjectOfType<FinalMenuMainMenu>().ScenariosSolo();
        var menu = Object.FindObjectOfType<FinalMenuScenarios>();
        ScrollTo(menu.levelScroller, levelPosition);
        ScrollTo(menu.modeScroller, mode);
        EngineLoop.RunFrames(5);
        return menu;
    }

    // A scroller's arrow buttons, pressed until it shows the wanted position.
    internal static void ScrollTo(FinalMenuScrollerButton scroller, int index)
    {
        // Each press moves one step, with 1 when the target lies above and 0 otherwise, so going
        // from 0 to 6 takes six presses of 1. The limit of ten presses ends the loop if the index
        // is never reached, and the assert below then fails.
        for (int presses = 0; presses < 10 && scroller.index != index; presses++)
            scroller.ArrowButtonClicked(scroller.index < index ? 1 : 0);
        Assert.Equal(index, scroller.index);
    }

    /// <summary>
    /// Waits up to a limit of 1500 for the named scene to be loaded and past its beginning phase,
    /// then checks that the level was recorded as the last one played, that a player exists and
    /// that it can be controlled.
    /// </summary>
    internal static void PlayUntilBegun(FinalMenuScenarios menu, string scene)
    {
        menu.Play();
        Assert.True(Game.RunUntil(() => Game.Scene == scene && !NetSceneManager.BeginningLevel, 1500));
        Assert.Equal(scene, GameManager.LastGameLevel);
        Assert.NotNull(CharacterManager.player);
        Assert.True(PTTRPlayer.CanControl);
    }

    [Fact]
    public void ScenarioWithAModifierIsWonThroughTheExitZoneAndLeadsBackToTheMenu()
    {
        var menu = OpenScenarioMenu(0, 0);
        menu.OpenModifiers();
        // Setting the toggle directly stands in for a click; that ZeroG was registered is only
        // checked once the level has begun.
        Object.FindObjectsOfType<ModifierToggle>().Single(t => t.name == "Toggle-ZeroG").GetComponent<UnityEngine.UI.Toggle>().isOn = true;
        menu.CloseModifiers();
        // Marks where this test's log entries start, so the exception and achievement checks
        // ignore earlier output.
        int logStart = Game.Log.Count;
        try
        {
            PlayUntilBegun(menu, "BikerBar");
            Assert.DoesNotContain(Game.Log.Skip(logStart), l => l.StartsWith("Exception"));
            Assert.True(GameManager.IsScenario && DifficultyManager.StandardMode && !GameManager.IsSandbox);
            Assert.True(LevelModifiers.ZeroG);
            // With ZeroG active, gravity is the zero vector.
            Assert.Equal(Vector3.zero, Physics.gravity);

            EntityManager.StartCombat(); // what the player's first blow does
            EngineLoop.RunFrames(60);
            Assert.True(GameManager.LevelTimeInCombat > 0.5f);
            // The exit shows once every enemy is dead (the enemies are scene content); the player walks in.
            var exit = Object.FindObjectOfType<LevelExitZone>();
            exit.Show();
            // Calls the trigger handler directly with the player's capsule, the same call a
            // physics overlap would make.
            exit.SendMessage("OnTriggerEnter", CharacterManager.player.GetComponent<CapsuleCollider>());
            EngineLoop.RunFrames(40);
            Assert.True(GameManager.HasWon);
            var ui = Object.FindObjectOfType<WinLoseUI>();
            Assert.Equal(1f, ui.GetComponent<CanvasGroup>().alpha);
            Assert.True(ui.winText.enabled && !ui.loseText.enabled);
            Assert.EndsWith("0 / 0", ui.GetComponent<EndOfLevelStats>().leftSideValuesText.text);
            // This win must not log an unlock of the Sole Survivor achievement.
            Assert.DoesNotContain(Game.Log.Skip(logStart), l => l.Contains("UnlockAchievement: Sole Survivor"));

            ui.ResturnToMenu();
            Assert.True(Game.RunUntil(() => Game.Scene == "FinalMenu", 1500));
            Assert.True(GameManager.InMenu);
        }
        finally
        {
            // Clears ZeroG even when an assert fails, so later tests start without modifiers.
            LevelModifiers.ClearModifiers();
        }
    }

    [Fact]
    public void SandboxWorldButtonTogglesInvincibilityAndALossShowsTheLosePanel()
    {
        // Set before entering the sandbox; the checks below expect the sandbox to leave it unset.
        LevelModifiers.AddModifier(LevelModifiers.Modifier.ZeroG);
        try
        {
            PlayUntilBegun(OpenScenarioMenu(6, 0), "Sandbox");
            Assert.True(GameManager.IsSandbox && GameManager.IsScenario);
            Assert.False(LevelModifiers.ZeroG);
            Assert.False(LevelModifiers.IsModifierSet(LevelModifiers.Modifier.ZeroG));

            var button = Object.FindObjectsOfType<WorldButton>().Single(b => b.name == "WorldButtonInvincibility");
            button.PressButton();
            EngineLoop.RunFrames(40);
            Assert.True(CheatsManager.Invincibility);
            // With invincibility on, losing 1 health leaves the player alive; once it is off, the
            // same loss kills.
            CharacterManager.player.AddHealth(-1f);
            Assert.False(CharacterManager.player.IsDead());

            button.PressButton();
            EngineLoop.RunFrames(40);
            Assert.False(CheatsManager.Invincibility);
            CharacterManager.player.AddHealth(-1f);
            EngineLoop.RunFrames(5);
            // Five frames after the fatal hit, the game counts everyone dead and the lose panel is
            // fully visible.
            Assert.True(GameManager.AllDead);
            var ui = Object.FindObjectOfType<WinLoseUI>();
            Assert.True(ui.loseText.enabled && !ui.winText.enabled);
            Assert.Equal(1f, ui.GetComponent<CanvasGroup>().alpha);
        }
        finally
        {
            LevelModifiers.ClearModifiers();
            // Invincibility is static and would carry into the next test if left on.
            CheatsManager.Invincibility = false;
        }
        Game.ToMainMenu();
        // Returning to the menu clears the player's dead state.
        Assert.False(GameManager.IsDead);
    }

    [Fact]
    public void SandboxCheatButtonsToggleTheirCheatsAndCleanUpRemovesLeftovers()
    {
        // Each sandbox button name paired with a getter for the cheat it controls; every cheat
        // must start off.
        var cheats = new (string button, System.Func<bool> on)[]
        {
            ("WorldButtonUnlimitedPower", () => CheatsManager.UnlimitedPower),
            ("WorldButtonUnbreakableWeapons", () => CheatsManager.UnbreakableWeapons),
            ("WorldButtonAlwaysKOKick", () => CheatsManager.AlwaysKOKick),
            ("WorldButtonEnemiesIgnorePlayer", () => CheatsManager.EnemiesIgnorePlayer),
            ("WorldButtonEnemiesKillEachother", () => CheatsManager.EnemiesKillEachother),
        };
        try
        {
            PlayUntilBegun(OpenScenarioMenu(6, 0), "Sandbox");
            var buttons = Object.FindObjectsOfType<WorldButton>();
            // Each button is pressed twice, with 40 frames after every press, and must turn its
            // cheat on and then off again.
            foreach (var (name, on) in cheats)
            {
                var button = buttons.Single(b => b.name == name);
                Assert.False(on(), name);
                button.PressButton();
                EngineLoop.RunFrames(40);
                Assert.True(on(), name);
                button.PressButton();
                EngineLoop.RunFrames(40);
                Assert.False(on(), name);
            }

            // What fights leave behind: a severed body part with no enemy, a dropped staff; the spawn cap was reached.
            var bodypart = new GameObject("Leftover").AddComponent<Bodypart>();
            // A bare collider object under this name; the clean-up button is expected to destroy
            // it along with the body part.
            var staff = new GameObject("MinionStaff").AddComponent<BoxCollider>();
            // Puts the enemy counter at its cap so the test can show that clean-up resets it to 0.
            WorldButtonSpawner.SpawnedEnemyCount = WorldButtonSpawner.MaxEnemySpawns;
            buttons.Single(b => b.name == "WorldButtonCleanUpSandbox").PressButton();
            EngineLoop.RunFrames(40);
            // Unity's overloaded equality treats destroyed objects as null, so both leftovers must
            // be gone.
            Assert.True(bodypart == null && staff == null);
            Assert.Equal(0, WorldButtonSpawner.SpawnedEnemyCount);
        }
        finally
        {
            WorldButtonSpawner.SpawnedEnemyCount = 0;
            // Restores all cheats, not only the ones this test turned on.
            CheatsManager.ResetToDefaults();
        }
        Game.ToMainMenu();
    }
}

/// <summary>
/// Checks rules that mostly need no loaded level: modifier bits and names, challenge-mode values,
/// level indices, best times, the spawner cap and ray-box intersection.
/// </summary>
public class ScenarioRulesTests
{
    [Fact]
    public void ModifierBitsFollowTheActiveListUpToTheLastModifier()
    {
        try
        {
            // Adding Corrupted twice still gives one entry, so with TopDown the list holds 2.
            // Corrupted takes bit 31 and TopDown bit 16, and clearing Corrupted leaves only bit
            // 16.
            LevelModifiers.AddModifier(LevelModifiers.Modifier.Corrupted);
            LevelModifiers.AddModifier(LevelModifiers.Modifier.Corrupted);
            LevelModifiers.SetModifier(LevelModifiers.Modifier.TopDown, true);
            Assert.Equal((1UL << 31) | (1UL << 16), LevelModifiers.ModifiersBitmask);
            Assert.Equal(2, LevelModifiers.ActiveModifiers.Count);
            LevelModifiers.SetModifier(LevelModifiers.Modifier.Corrupted, false);
            Assert.Equal(1UL << 16, LevelModifiers.ModifiersBitmask);

            // The lookup accepts a name written in a different case, but not one with an added
            // space, which gives None.
            Assert.Equal(LevelModifiers.Modifier.ZeroG, LevelModifiers.FindModifierFromString("zerog"));
            Assert.Equal(LevelModifiers.Modifier.None, LevelModifiers.FindModifierFromString("Zero G"));
            LevelModifiers.AddModifier(LevelModifiers.Modifier.ZeroG);
            // With TopDown and ZeroG active, passing true yields a count of 1 with TopDown's name
            // first. The array is longer than the count, and the slot after the last name is null.
            string[] names = LevelModifiers.GetActiveNames(true, out int count);
            Assert.Equal(1, count);
            Assert.Equal(LevelModifiers.ModifierNames[(int)LevelModifiers.Modifier.TopDown], names[0]);
            Assert.Null(names[1]);
        }
        finally
        {
            LevelModifiers.ClearModifiers();
        }
    }

    [Fact]
    public void ChallengeModeSpeedsEnemiesUpAndTurnsModifiersOff()
    {
        Game.ToMainMenu();
        LevelModifiers.AddModifier(LevelModifiers.Modifier.Superhot);
        try
        {
            // Challenge mode is mode 1. It raises the standard max speed from 4 to 5.5, shortens
            // the minimum time between attacks from 0.4 to 0.32 and forbids modifiers on the
            // level. A stored modifier then reads unset, unless the second argument is true.
            DifficultyManager.SetMode(true);
            Assert.Equal(1, DifficultyManager.GetMode());
            Assert.Equal(5.5f, DifficultyManager.GetStandardMaxSpeedForMode());
            Assert.Equal(0.32f, Enemy.MinTimeBetweenAttacks);
            Assert.Equal(1.2f, Enemy.MaxTimeBetweenAttacksAngry);
            Assert.False(LevelModifiers.AreModifiersAllowedOnLevel());
            Assert.False(LevelModifiers.IsModifierSet(LevelModifiers.Modifier.Superhot));
            Assert.True(LevelModifiers.IsModifierSet(LevelModifiers.Modifier.Superhot, true));

            // Going back to standard mode reports the stored Superhot as set again, so challenge
            // mode hides modifiers without deleting them.
            DifficultyManager.SetMode(false);
            Assert.Equal(0, DifficultyManager.GetMode());
            Assert.Equal(4f, DifficultyManager.GetStandardMaxSpeedForMode());
            Assert.Equal(0.4f, Enemy.MinTimeBetweenAttacks);
            Assert.True(LevelModifiers.IsModifierSet(LevelModifiers.Modifier.Superhot));
        }
        finally
        {
            DifficultyManager.SetMode(false);
            LevelModifiers.ClearModifiers();
        }
    }

    [Fact]
    public void ScrollerPositionsAndSceneNamesMapToTheLevels()
    {
        // Scroller positions 0 to 7 give BikerBar, Disco, Prison, PirateCove twice, Saloon and
        // Sandbox twice. Position 4 is the only night Pirate Cove.
        string[] scenes = Enumerable.Range(0, 8).Select(i => PaintTheTownRed.GetLevelName(FinalMenuScenarios.LevelScrollerIndexToLevelIndex(i))).ToArray();
        Assert.Equal(new[] { "BikerBar", "Disco", "Prison", "PirateCove", "PirateCove", "Saloon", "Sandbox", "Sandbox" }, scenes);
        Assert.Equal(new[] { 4 }, Enumerable.Range(0, 8).Where(PaintTheTownRed.IsPirateCoveNightIndex));
        Assert.Equal("", PaintTheTownRed.GetLevelName(99));
        // Levels 0, 1, 2, 3 and 5 survive a round trip through their scene name and their scenario
        // id, and each has a challenge mode and a leaderboard.
        foreach (int level in new[] { 0, 1, 2, 3, 5 })
        {
            Assert.Equal(level, PaintTheTownRed.LevelIndexFromSceneName(PaintTheTownRed.SceneNameFromLevelIndex(level), out _));
            Assert.Equal(level, PaintTheTownRed.GetScenarioID(PaintTheTownRed.GetLevelName(level)));
            Assert.True(PaintTheTownRed.DoesLevelHaveChallengeMode(level) && Stats.IsLevelIndexALeaderboardLevel(level));
        }
        // The sandbox is a scenario with an id, but has no scene-name index, challenge mode or leaderboard.
        Assert.True(PaintTheTownRed.IsScenario("Sandbox"));
        Assert.Equal(4, PaintTheTownRed.GetScenarioID("Sandbox"));
        Assert.Equal(-1, PaintTheTownRed.LevelIndexFromSceneName("Sandbox", out _));
        Assert.False(PaintTheTownRed.DoesLevelHaveChallengeMode(4) || Stats.IsLevelIndexALeaderboardLevel(4));
        Assert.Null(PaintTheTownRed.SceneNameFromLevelIndex(4));
        // The night flag is static, so its value is saved here and restored in the finally block.
        bool night = PaintTheTownRed.PirateCoveNight;
        try
        {
            PaintTheTownRed.PirateCoveNight = true;
            // With the night flag set, PirateCove still maps to level 3 but reports night; Prison
            // reports no night.
            Assert.Equal(3, PaintTheTownRed.LevelIndexFromSceneName("PirateCove", out bool isNight));
            Assert.True(isNight);
            PaintTheTownRed.LevelIndexFromSceneName("Prison", out isNight);
            Assert.False(isNight);
        }
        finally
        {
            PaintTheTownRed.PirateCoveNight = night;
        }
    }

    [Fact]
    public void BestTimeIsKeptInMillisecondsOnlyWhenImproved()
    {
        // Booting creates the stats manager that the stat calls below need.
        Game.Boot();
        Assert.NotNull(StatsManager.Instance);
        const string stat = "Prison-Challenge-Time";
        // The stat starts at 0, and the first time given is stored over it.
        StatsManager.SetStat(stat, 0);
        int jobs = StatsManager.LeaderboardJobs.Count;
        try
        {
            // Times are given in seconds and stored in whole milliseconds. 120.0004 s is kept as
            // 120000, 130 s is slower and changes nothing, 100.5 s becomes 100500, and 0.001 s (1
            // ms) is not stored.
            Stats.SetTimeStatForLevelIfImproved(2, 120.0004f);
            Assert.Equal(120000, StatsManager.GetStatInt(stat));
            Stats.SetTimeStatForLevelIfImproved(2, 130f);
            Assert.Equal(120000, StatsManager.GetStatInt(stat));
            Stats.SetTimeStatForLevelIfImproved(2, 100.5f);
            Assert.Equal(100500, StatsManager.GetStatInt(stat));
            Stats.SetTimeStatForLevelIfImproved(2, 0.001f);
            Assert.Equal(100500, StatsManager.GetStatInt(stat));
            // Every time over 1 ms goes to the level's board, improved or not.
            Assert.Equal(jobs + 3, StatsManager.LeaderboardJobs.Count);
            Assert.Equal(Stats.GetLeaderboardNameForLevel(2), StatsManager.LeaderboardJobs.Last().leaderboardName);
            Assert.Equal(100500, StatsManager.LeaderboardJobs.Last().score);

            // Level 4 is the sandbox, which is rejected with a log line and no leaderboard job.
            Stats.SetTimeStatForLevelIfImproved(4, 50f);
            Assert.Contains(Game.Log, l => l.Contains("SetTimeStatForLevelIfImproved: invalid levelIndex == 4"));
            Assert.Equal(jobs + 3, StatsManager.LeaderboardJobs.Count);
        }
        finally
        {
            StatsManager.SetStat(stat, 0);
            // Keeps only the jobs that were queued before this test.
            StatsManager.LeaderboardJobs = new Queue<StatsManager.LeaderboardJob>(StatsManager.LeaderboardJobs.Take(jobs));
        }
    }

    // The Sandbox's spawner button, handed a weapon to spawn (its weapon prefabs are asset data): each press spawns up to
    // its count on its spawn area, but never past the shared cap.
    [Fact]
    public void SandboxSpawnerStopsAtTheCap()
    {
        ScenarioJobTests.PlayUntilBegun(ScenarioJobTests.OpenScenarioMenu(6, 0), "Sandbox");
        var button = Object.FindObjectsOfType<WorldButton>().Single(b => b.name == "WorldButtonSpawner");
        var spawner = button.GetComponent<WorldButtonSpawner>();
        // The template is kept inactive. The search below includes inactive objects, so the
        // template is left out by reference.
        var template = new GameObject("SpawnedTestWeapon");
        template.SetActive(false);
        var weapon = template.AddComponent<Weapon>();
        spawner.weapons = new[] { weapon };
        spawner.numWeaponsToSpawn = 5;
        try
        {
            // Two below the cap, so of the five requested only two spawn and the count lands
            // exactly on the cap.
            WorldButtonSpawner.SpawnedWeaponCount = WorldButtonSpawner.MaxWeaponSpawns - 2;
            button.PressButton();
            EngineLoop.RunFrames(80);
            Assert.Equal(WorldButtonSpawner.MaxWeaponSpawns, WorldButtonSpawner.SpawnedWeaponCount);
            var spawned = Object.FindObjectsOfType<Weapon>(true).Where(w => w != weapon && w.name.StartsWith("SpawnedTestWeapon")).ToList();
            Assert.Equal(2, spawned.Count);
            // Each spawned weapon sits 0.1 above the spawn area's position.
            Assert.All(spawned, w => Assert.Equal(spawner.spawnArea.transform.position + new Vector3(0, 0.1f, 0), w.transform.position));
            Assert.False(button.pressed);
            button.PressButton();
            EngineLoop.RunFrames(80);
            Assert.Equal(WorldButtonSpawner.MaxWeaponSpawns, WorldButtonSpawner.SpawnedWeaponCount);
            // A press at the cap spawns nothing: the three found are the template plus the two
            // spawned earlier.
            Assert.Equal(3, Object.FindObjectsOfType<Weapon>(true).Count(w => w.name.StartsWith("SpawnedTestWeapon")));
        }
        finally
        {
            WorldButtonSpawner.SpawnedWeaponCount = 0;
            // Removes the template and its copies, so later searches for weapons find none of
            // them.
            foreach (Weapon w in Object.FindObjectsOfType<Weapon>(true).Where(w => w.name.StartsWith("SpawnedTestWeapon")))
                Object.DestroyImmediate(w.gameObject);
        }
        Game.ToMainMenu();
    }

    // A swing's ray reaches a hard element's box only within the distance it travelled.
    [Fact]
    public void RayMeetsABoxOnlyWithinItsLength()
    {
        float distance = 0f;
        Vector3 point = default;
        // The box spans x from 4 to 6. A ray from the origin along +x enters it at x = 4, so a
        // 5-unit ray hits at distance 4 and a 3-unit ray misses.
        Vector3 min = new Vector3(4, -1, -1), max = new Vector3(6, 1, 1);
        Assert.True(PrideTor.AABBRayIntersection(Vector3.zero, Vector3.right, 5f, min, max, ref distance, ref point));
        Assert.Equal((4f, new Vector3(4, 0, 0)), (distance, point));
        Assert.False(PrideTor.AABBRayIntersection(Vector3.zero, Vector3.right, 3f, min, max, ref distance, ref point));
    }
}
