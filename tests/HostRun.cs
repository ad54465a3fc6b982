using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the host on a fresh data folder of the test's own, as a player starts the game.
public abstract class HostRun : IDisposable
{
    protected readonly string data = Directory.CreateTempSubdirectory("game-test-").FullName;

    protected string Run(params string[] actions)
    {
        string shown = "";
        foreach (string action in actions) shown += Host.Do(action);
        return shown;
    }

    protected void Start(params string[] actions)
    {
        // As a new run of the game starts: a test that ends within two frames of a load leaves the load's flags on
        // (GameManager.deactivateLoading clears one two frames later), and a home town named in a test's menu stays named
        // so; the next test's game would read them.
        SaveGame.loading = GameManager.loadGame = false;
        GameManager.homeTownname = "Hometown";
        GameManager.homeTownnameShortcut = "Ho";
        Host.Start(data);
        Run(actions);
    }

    public void Dispose()
    {
        Engine.Reset();
        Directory.Delete(data, true);
    }
}
