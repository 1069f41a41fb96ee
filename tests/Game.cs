using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game booted once for the whole test run, as the start program boots it, in a data folder of its own.
public static class Game
{
    public static readonly List<string> Log = new List<string>();
    public static string DataPath { get; private set; }
    // The log lines of the boot itself, before any test drove the game.
    public static List<string> BootLog { get; private set; }
    public static string BootScene { get; private set; }
    static bool booted;

    public static void Boot()
    {
        if (booted)
            return;
        booted = true;
        DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataPath);
        Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", DataPath);
        Application.logMessageReceived += (message, stack, type) => { lock (Log) Log.Add(type + ": " + message + (type == LogType.Exception ? " @ " + stack.Trim().Split('\n')[0] : "")); };
        GameBoot.Start();
        Assert.True(RunUntil(() => Scene == "FinalMenu" && UnityEngine.Object.FindObjectOfType<FinalMenuMainMenu>() != null, 3000));
        EngineLoop.RunFrames(120);
        lock (Log) BootLog = new List<string>(Log);
        BootScene = Scene;
    }

    public static string Scene => SceneManager.GetActiveScene().name;

    public static bool RunUntil(Func<bool> done, int maxFrames)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            if (done())
                return true;
            EngineLoop.RunFrame();
        }
        return done();
    }

    // Back at the main menu through the game's own menu load.
    public static void ToMainMenu()
    {
        Boot();
        if (Scene == "FinalMenu")
            return;
        GameManager.LoadMenu();
        Assert.True(RunUntil(() => Scene == "FinalMenu", 3000));
        EngineLoop.RunFrames(60);
    }
}
