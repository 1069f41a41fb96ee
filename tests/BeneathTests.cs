/*
 * BeneathGame holds the path the tests share from the main menu into a run. PlayFromMenu reaches
 * the hub through the Beneath screen, and GoBeneath, called after it, starts a new run and loads
 * area 0, level 0. The test classes check the run's start, hub upgrades bought with energy and
 * their save file, and the coupon in the shop. They also check rules that need no level: seed
 * tables, grid paths, level indices, save bytes and slot file names. Shared statics in SaveManager
 * and Beneath are put back by each test, mostly by setting the slot's in-progress level to -1
 * before playing and returning to the main menu after.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// A Beneath run and its progression and save slots, started from the main menu.
static class BeneathGame
{
    /// <summary>
    /// The current slot's progression object; tests use Assert.Same against it to show a run works
    /// on that object itself.
    /// </summary>
    public static Beneath.PersistantProgression Slot => SaveManager.BeneathSlotProgressions[SaveManager.CurrentBeneathSlot];

    // The main menu's Beneath button, then the Beneath screen's Play button.
    public static void PlayFromMenu()
    {
        Game.ToMainMenu();
        var menu = UnityEngine.Object.FindObjectOfType<FinalMenuMainMenu>();
        menu.Beneath();
        // The Beneath screen must accept input before its Play button is pressed.
        Assert.True(menu.beneathGroup.interactable);
        menu.beneathGroup.GetComponent<FinalMenuBeneath>().Play();
        Assert.True(Game.RunUntil(() => Game.Scene == "BeneathHub", 3000));
        EngineLoop.RunFrames(30);
    }

    // What the hub's RunStartZone does when the player presses interact in it.
    public static void GoBeneath()
    {
        // No resume: a fresh run is set up, then the first area's first level is loaded, and the
        // frames let the level scene start.
        Beneath.SetupNewRun(false);
        Beneath.LoadArea(0, 0);
        Assert.True(Game.RunUntil(() => Game.Scene == "BeneathLevel", 3000));
        EngineLoop.RunFrames(60);
    }
}

public class BeneathRunTests
{
    [Fact]
    public void MenuPlayGoesThroughTheHubIntoTheFirstLevelWithTheSavedClassAndASeedTable()
    {
        Game.ToMainMenu();
        // -1 marks no run in progress, so Play takes the player to the hub rather than resuming a
        // level.
        SaveManager.BeneathInProgressLevel[SaveManager.CurrentBeneathSlot] = -1;
        // The slot's class is kept here and written back at the end of the test.
        int savedClass = Beneath.GetSavedValueInt(Beneath.SavedValues.CurrentClass, BeneathGame.Slot);
        Beneath.SetSavedValue(Beneath.SavedValues.CurrentClass, (int)PTTRPlayer.PlayerClass.Brawler, BeneathGame.Slot);

        BeneathGame.PlayFromMenu();
        Assert.True(GameManager.IsBeneathHub);
        Assert.Equal(PTTRPlayer.PlayerClass.Brawler, Beneath.CurrentClass);
        Assert.Same(BeneathGame.Slot, Beneath.progression);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<RunStartZone>());

        BeneathGame.GoBeneath();
        Assert.True(GameManager.IsBeneath);
        Assert.Equal(0, Beneath.CurrentArea);
        Assert.Equal(0, Beneath.CurrentLevel);
        Assert.True(Beneath.AliveInRun);
        Assert.False(ModuleLevelGenerator.ResumingRun);
        Assert.NotEqual(0, Beneath.CurrentMasterSeed);
        // The run's master seed is both nonzero and written into the slot's saved values.
        Assert.Equal(Beneath.CurrentMasterSeed, Beneath.GetSavedValueInt(Beneath.SavedValues.CurrentSeed));
        Assert.NotNull(ModuleLevelGenerator.Instance);
        Assert.Same(BeneathGame.Slot, Beneath.progression);
        // The level is built from module collections (asset data, absent): generation stops there.
        Assert.True(ModuleLevelGenerator.GeneratingLevel);

        Game.ToMainMenu();
        // Returning to the menu clears the generating flag that the missing module data left set.
        Assert.False(ModuleLevelGenerator.GeneratingLevel);
        Beneath.SetSavedValue(Beneath.SavedValues.CurrentClass, savedClass, BeneathGame.Slot);
    }
}

public class BeneathProgressionTests
{
    [Fact]
    public void HubShopSpendsEnergyOnInheritanceWhichTheNextRunKeepsAndClearProgressForgets()
    {
        SaveManager.BeneathInProgressLevel[SaveManager.CurrentBeneathSlot] = -1;
        BeneathGame.PlayFromMenu();
        // The slot's save file on disk, read back below to check what was written, not just what
        // is in memory.
        string file = Path.Combine(SaveManager.LocalSaveDataDirectory(), SaveManager.GetBeneathFilenameForSlot(SaveManager.CurrentBeneathSlot));
        var entry = UnityEngine.Object.FindObjectOfType<PersistentUpgradeButton>();
        var inheritance = Beneath.GetUpgrade(Beneath.ProgressionUpgrades.Inheritance1);

        // Energy brought back from a run; each click of the entry spends one.
        Beneath.Energy = 35;
        for (int i = 0; i < 30; i++)
            entry.GetComponentInChildren<JALVIRIOButton>().onClick.Invoke();
        Assert.True(inheritance.IsUnlocked());
        Assert.Equal(5, Beneath.Energy);
        // The entry has moved on to Inheritance II; without enough energy a click spends nothing.
        Beneath.Energy = 0;
        // With zero energy the spend does nothing, and Inheritance II's progress stays at 0.
        entry.SpendEnergy(1);
        Assert.Equal(0, Beneath.GetUpgradeProgress(Beneath.ProgressionUpgrades.Inheritance2));

        // The save is written, then parsed back from the file's bytes to confirm the unlock
        // reached disk.
        Beneath.SaveIfChanged();
        var saved = SaveManager.ProgressionFromBeneathSave(File.ReadAllBytes(file), false);
        Assert.True(Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.Inheritance1, saved));

        // Inheritance I: the new run starts with 10% of the gold and 5% of the energy left from the last.
        Beneath.SetSavedValue(Beneath.SavedValues.CurrentGold, 200);
        Beneath.SetSavedValue(Beneath.SavedValues.CurrentEnergy, 100);
        // 10% of 200 gold is 20 and 5% of 100 energy is 5, both read once the new run has loaded.
        BeneathGame.GoBeneath();
        Assert.Equal(20, Beneath.Gold);
        Assert.Equal(5, Beneath.Energy);

        // The Beneath screen's save-management button opens the popup; its Clear Progress button clears the slot.
        Game.ToMainMenu();
        var menu = UnityEngine.Object.FindObjectOfType<FinalMenuMainMenu>();
        menu.Beneath();
        var screen = menu.beneathGroup.GetComponent<FinalMenuBeneath>();
        screen.SaveManagement();
        // One frame lets the popup appear before it is looked up.
        EngineLoop.RunFrame();
        var popup = UnityEngine.Object.FindObjectOfType<BeneathSaveManagementPopup>();
        Assert.True(BeneathSaveManagementPopup.IsShowing);
        // Slots are shown counted from 1, so slot index 0 reads "SAVE STATE 1".
        Assert.Equal("SAVE STATE " + (SaveManager.CurrentBeneathSlot + 1), popup.saveStateText.text);
        popup.ButtonClearProgress();
        // After clearing, the screen's energy count reads zero, the upgrade is locked again, and
        // no level is left in progress.
        Assert.StartsWith("0/46 ", screen.energyText.text);
        Assert.False(Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.Inheritance1, BeneathGame.Slot));
        Assert.True(SaveManager.BeneathInProgressLevel[SaveManager.CurrentBeneathSlot] <= 0);
        // The clear also reaches the file: it is read back with no unlock and no gold.
        saved = SaveManager.ProgressionFromBeneathSave(File.ReadAllBytes(file), false);
        Assert.False(Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.Inheritance1, saved));
        Assert.Equal(0, saved.GetValue(Beneath.SavedValues.CurrentGold).GetInt());
        // Close hides it the frame after, and the menu takes input again.
        popup.ButtonClose();
        EngineLoop.RunFrames(2);
        Assert.False(BeneathSaveManagementPopup.IsShowing);
        Assert.Null(UnityEngine.Object.FindObjectOfType<BeneathSaveManagementPopup>());
        // Beneath.progression is pointed back at the slot's progression object for the tests that
        // follow.
        Beneath.progression = BeneathGame.Slot;
    }

    [Fact]
    public void ACouponPaysForOneShopItemOnlyAndTheNextItemCostsGold()
    {
        SaveManager.BeneathInProgressLevel[SaveManager.CurrentBeneathSlot] = -1;
        BeneathGame.PlayFromMenu();
        BeneathGame.GoBeneath();
        var player = CharacterManager.player;
        player.AddItem(Beneath.Item.Coupon);
        Beneath.Gold = 1000;

        // What the press on a shop item calls (WeaponAttack): BuyItem with the item's type.
        Assert.True(Beneath.BuyItem(Beneath.Item.BrickWallI));
        // The coupon pays for this first item: gold is unchanged and the coupon is used up.
        Assert.Equal(1000, Beneath.Gold);
        Assert.False(player.HasItem(Beneath.Item.Coupon));
        // The next item's price must be positive, so the second purchase really draws on gold.
        int cost = Beneath.GetItemCost();
        Assert.True(cost > 0);
        Assert.True(Beneath.BuyItem(Beneath.Item.FlamingTouchI));
        Assert.Equal(1000 - cost, Beneath.Gold);
        Game.ToMainMenu();
    }
}

public class BeneathRuleTests
{
    /// <summary>
    /// Each area's array is cloned, so a later rebuild of the table cannot change the snapshot.
    /// </summary>
    static int[][] SeedTable() => Beneath.CurrentAreasSeeds.Select(a => (int[])a.Clone()).ToArray();

    // The client's path: the host's master seed alone rebuilds the run's area seed table.
    static void TableFromMasterSeed(int masterSeed)
    {
        Beneath.CurrentMasterSeed = masterSeed;
        // The private static method is reached through reflection and invoked with no instance and
        // no arguments.
        typeof(ModuleLevelGenerator).GetMethod("SetupRunRandomInfoFromMasterSeed", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
    }

    [Fact]
    public void SameMasterSeedGivesTheSameAreaSeedTableAndGoldenGlovesLevel()
    {
        ModuleLevelGenerator.GenerateNewSeeds();
        int master = Beneath.CurrentMasterSeed;
        int[][] table = SeedTable();
        Assert.NotEqual(0, master);
        // All 18 seeds in a fresh table are distinct.
        Assert.Equal(18, table.SelectMany(a => a).Distinct().Count());

        // A different master seed changes the table, and the original one rebuilds it exactly, so
        // the table depends only on the master seed.
        TableFromMasterSeed(master + 1);
        Assert.NotEqual(table[0][0], Beneath.CurrentAreasSeeds[0][0]);
        TableFromMasterSeed(master);
        Assert.Equal(table, SeedTable());

        TableFromMasterSeed(12345);
        // With master seed 12345 the Golden Gloves land on area 1, level 0.
        Assert.Equal(1, ModuleLevelGenerator.GoldenGlovesArea);
        Assert.Equal(0, ModuleLevelGenerator.GoldenGlovesLevel);
    }

    [Fact]
    public void CorridorPathOnALevelGridGoesThroughTheGapInAWallTheSameWayEachTime()
    {
        // The grid of the BeneathLevel scene's level; its rooms are asset data, so the test lays the walls.
        SaveManager.BeneathInProgressLevel[SaveManager.CurrentBeneathSlot] = -1;
        BeneathGame.PlayFromMenu();
        BeneathGame.GoBeneath();
        var level = ModuleLevelGenerator.Instance.level;
        // A fresh grid for this test; it is initialised again at the end to remove the walls laid
        // here.
        level.Init(1);
        for (int z = 60; z <= 140; z++)
            BeneathLevel.tileTypes[0][100, z] = z == 108 ? Module.TileType.Door : Module.TileType.Wall;
        level.levelMinMax[0] = new[] { 95, 105, 90, 110 };
        var settings = JALVIRIO.LevelGenPathfinderSettings.Standard;

        var path = JALVIRIO.LevelGenPathfinder.FindPath(level, 0, new Vector3(95, 0, 100), new Vector3(105, 0, 100), settings, out bool failed);
        // A second search with the same inputs checks that the same nodes come back.
        var again = JALVIRIO.LevelGenPathfinder.FindPath(level, 0, new Vector3(95, 0, 100), new Vector3(105, 0, 100), settings, out _);
        Assert.False(failed);
        Assert.Contains(path.pathNodes, n => n.positionX == 100 && n.positionZ == 108);
        Assert.DoesNotContain(path.pathNodes, n => BeneathLevel.tileTypes[0][n.positionX, n.positionZ] == Module.TileType.Wall);
        Assert.Equal(path.pathNodes.Select(n => (n.positionX, n.positionZ)), again.pathNodes.Select(n => (n.positionX, n.positionZ)));

        // Closing the door leaves no way through: the search returns null and reports failure.
        BeneathLevel.tileTypes[0][100, 108] = Module.TileType.Wall;
        Assert.Null(JALVIRIO.LevelGenPathfinder.FindPath(level, 0, new Vector3(95, 0, 100), new Vector3(105, 0, 100), settings, out failed));
        Assert.True(failed);
        level.Init(1);
        Game.ToMainMenu();
    }

    [Fact]
    public void LevelIndexMapsBothWaysOverAllAreasAndRejectsIndicesOutsideTheRun()
    {
        // 3+2+3+2+2+3 gives 15 levels, so valid indices run 0 to 14.
        int[] levelsPerArea = { 3, 2, 3, 2, 2, 3 };
        int index = 0;
        for (int area = 0; area < 6; area++)
        {
            for (int level = 0; level < levelsPerArea[area]; level++, index++)
            {
                Assert.Equal(index, Beneath.GetLevelIndex(area, level));
                Assert.True(Beneath.GetAreaAndLevelFromLevelIndex(index, out int a, out int l));
                Assert.Equal((area, level), (a, l));
            }
        }
        Assert.Equal(15, index);
        Assert.False(Beneath.GetAreaAndLevelFromLevelIndex(15, out _, out _));
        // A rejected index still sets both outputs, to area 0 and level 0.
        Assert.False(Beneath.GetAreaAndLevelFromLevelIndex(-1, out int area0, out int level0));
        Assert.Equal((0, 0), (area0, level0));
    }

    [Fact]
    public void ProgressionSaveBytesRoundTripAndAVersionOneSaveDropsItsBossCounts()
    {
        var progression = new Beneath.PersistantProgression();
        // Loading with no data gives a progression with default values.
        progression.Load(null, null, null);
        Beneath.SetSavedValue(Beneath.SavedValues.TimesBeatenBoss1, 2, progression);
        // After boss 1 has been beaten twice, the rank read back below is 1.
        Beneath.SetRank(progression);
        Beneath.SetSavedValue(Beneath.SavedValues.StoredShards, 17, progression);
        Beneath.SetSavedValue(Beneath.SavedValues.RunBeatBossRUI, 0, progression);
        progression.SetUpgradeProgress(Beneath.ProgressionUpgrades.HealthUpgrade1, 50);
        progression.SetUpgradeProgress(Beneath.ProgressionUpgrades.Inheritance2, 12);
        Assert.True(progression.SaveToBytes(out byte[] bytes, true));

        // Read as the current version, a progression-only save yields no in-progress data and
        // level -1, and prints the same as the original.
        Beneath.PersistantProgression.ReadSavedData(SaveManager.Version, bytes, 0, out byte[] items, out byte[] values, out bool[] loaded, out byte[] inProgress, out int inProgressLevel);
        var back = new Beneath.PersistantProgression();
        back.Load(items, values, loaded);
        Assert.Null(inProgress);
        Assert.Equal(-1, inProgressLevel);
        Assert.Equal(progression.PrintSaveData(), back.PrintSaveData());
        Assert.True(Beneath.IsUpgradeUnlocked(Beneath.ProgressionUpgrades.HealthUpgrade1, back));
        Assert.Equal(12, back.GetItem(Beneath.ProgressionUpgrades.Inheritance2).progress.GetValue());
        Assert.Equal(1, back.rank);
        Assert.Equal(0, back.GetValue(Beneath.SavedValues.RunBeatBossRUI).GetInt());

        // Read as version 1, the same bytes lose the boss count but keep the 17 shards.
        Beneath.PersistantProgression.ReadSavedData(1, bytes, 0, out items, out values, out loaded, out _, out _);
        back.Load(items, values, loaded);
        Assert.Equal(0, back.GetValue(Beneath.SavedValues.TimesBeatenBoss1).GetInt());
        Assert.Equal(17, back.GetValue(Beneath.SavedValues.StoredShards).GetInt());
    }

    [Fact]
    public void EachOfTheSixSlotsSavesToTheFileLoadGameReadsBackIntoIt()
    {
        // The private file-name array; entry 0 is not a Beneath slot, so slot n maps to entry n +
        // 1.
        string[] files = (string[])typeof(SaveManager).GetField("PossibleSaveFiles", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        bool multiplayer = SaveManager.PlayingBeneathAsMultiplayer;
        try
        {
            for (int slot = 0; slot < 6; slot++)
            {
                // Slots 3 to 5 are named only while multiplayer is on; slots 0 to 2 with it off.
                SaveManager.PlayingBeneathAsMultiplayer = slot >= 3;
                Assert.Equal(files[slot + 1], SaveManager.GetBeneathFilenameForSlot(slot));
            }
            SaveManager.PlayingBeneathAsMultiplayer = false;
            // The three single-player slot files, in slot order.
            Assert.Equal(new[] { "beneathsavesp0.dat", "beneathsavesp1.dat", "beneathsavesp2.dat" }, files.Skip(1).Take(3));
        }
        finally
        {
            SaveManager.PlayingBeneathAsMultiplayer = multiplayer;
        }
    }

    [Fact]
    public void CorruptSlotFileGivesAFreshSlotAndABadInProgressIndexResumesInTheHub()
    {
        Game.ToMainMenu();
        // The last multiplayer slot, never played in these tests.
        SaveManager.BeneathInProgressLevel[5] = 3;
        // A short byte array the reader rejects leaves slot 5 with no saved data and resets its
        // in-progress level to -1.
        SaveManager.ReadBeneathSave(5, new byte[] { 200, 1, 2, 3, 4, 5, 6, 7, 8, 9 });
        Assert.False(SaveManager.BeneathSlotProgressions[5].hasSavedData);
        Assert.Equal(-1, SaveManager.BeneathInProgressLevel[5]);

        int slot = SaveManager.CurrentBeneathSlot;
        var before = SaveManager.BeneathSlotProgressions[slot];
        try
        {

            // 40 lies outside the valid level indices 0 to 14, so Play logs an error and falls
            // back to the hub.
            SaveManager.BeneathInProgressLevel[slot] = 40;
            int logStart = Game.Log.Count;
            BeneathGame.PlayFromMenu();
            Assert.Contains(Game.Log.Skip(logStart), l => l.StartsWith("Error: Invalid level index: 40"));
            Assert.True(GameManager.IsBeneathHub);
        }
        finally
        {
            // The slot's original progression and a clear in-progress level are put back even if
            // an assert failed.
            SaveManager.BeneathSlotProgressions[slot] = before;
            SaveManager.BeneathInProgressLevel[slot] = -1;
            Beneath.progression = before;
            Game.ToMainMenu();
        }
    }
}
