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
        // As in a new process: a save picked in an earlier run and never played is no longer loading.
        SaveGame.loading = false;
        Host.Start(data);
        Run(actions);
    }

    public void Dispose()
    {
        Engine.Reset();
        Directory.Delete(data, true);
    }
}
