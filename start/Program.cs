// Starts the game on the engine stand-in: the boot, then the frame loop for a set number of frames.
// Usage: dotnet run --project start [-- --frames N]
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main(string[] args)
    {
        int frames = 900;
        int at = Array.IndexOf(args, "--frames");
        if (at >= 0 && at + 1 < args.Length)
            frames = int.Parse(args[at + 1]);

        GameBoot.Start();
        EngineLoop.RunFrames(frames);

        Debug.Log("Scene: " + SceneManager.GetActiveScene().name + " after " + Time.frameCount + " frames");
        Debug.Log("Steam initialised: " + SteamManager.Initialized + ", user authorised: " + GameManager.IsUserAuthorized());
        Debug.Log("GameManager.LoadedCorrectly: " + GameManager.LoadedCorrectly + ", InMenu: " + GameManager.InMenu);
        Debug.Log("Save folder: " + Application.persistentDataPath);
        Debug.Log("Main menu up: " + (UnityEngine.Object.FindObjectOfType<FinalMenuMainMenu>() != null));
        // The window closes at the end of the run: the engine sends the game its quit messages (as when the player
        // closes the window) and the process ends, whatever threads the game left running.
        Application.Quit();
        Environment.Exit(0);
        return 0;
    }
}
