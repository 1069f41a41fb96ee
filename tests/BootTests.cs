/*
 * Boots the game offline and checks that it reaches the main menu, with Steam and authorization
 * off and the settings file written.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class BootTests
{
    [Fact]
    public void BootReachesTheMainMenuOfflineWithSettingsOnDisk()
    {
        Game.Boot();
        Assert.Equal("FinalMenu", Game.BootScene);
        Assert.True(GameManager.LoadedCorrectly);
        Game.ToMainMenu();
        Assert.True(GameManager.InMenu);
        Assert.False(SteamManager.Initialized);
        Assert.False(GameManager.IsUserAuthorized());
        Assert.NotNull(Object.FindObjectOfType<FinalMenuMainMenu>());
        Assert.True(File.Exists(Path.Combine(Game.DataPath, "Settings", "settings.dat")));
        // BootLog is the log copied when boot finished, so later tests' exceptions don't count
        // here.
        Assert.DoesNotContain(Game.BootLog, l => l.StartsWith("Exception"));
    }
}
