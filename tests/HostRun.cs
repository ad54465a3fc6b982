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
        // As a new run of the game starts: a test that ends within two frames of a load leaves the load's flag on
        // (GameManager.deactivateLoading clears it two frames later), and the game manager's settings (the home town's
        // name the menu typed, the seed) stay as the test before left them; the next test's game would read them.
        SaveGame.loading = false;
        typeof(GameManager).TypeInitializer.Invoke(null, null);
        Host.Start(data);
        Run(actions);
    }

    public void Dispose()
    {
        Engine.Reset();
        Directory.Delete(data, true);
    }
}
