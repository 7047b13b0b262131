using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

[CollectionDefinition("Engine")]
public class EngineCollection { }

/// Each test starts from an empty world with its own persistent folder, signed in, with the start's
/// scenes registered.
[Collection("Engine")]
public abstract class EngineTest : IDisposable
{
    protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected EngineTest()
    {
        Host.Reset();
        Host.PersistentDataPath = DataDir;
        Scenes.Register();
        Host.Start();
        for (int i = 0; i < 120 && !Account.Ready.IsCompleted; i++) Host.Frame();
    }

    public void Dispose()
    {
        Host.Reset();
        if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
    }
}
