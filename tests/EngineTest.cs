using System;
using System.IO;
using StandIn;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: a fresh stand-in engine with the start's scenes registered, and a temp data folder.
/// </summary>
public abstract class EngineTest : IDisposable
{
    protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected EngineTest()
    {
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
        Engine.Reset();
        Scenes.RegisterAll();
    }

    public void Dispose()
    {
        Engine.Reset();
        if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
    }

    protected static void Step(int frames = 1) => Engine.Step(frames);

    /// <summary>Holds the named buttons (and Axis=value pairs) for the given frames, then releases them.</summary>
    protected static void Hold(string input, int frames = 1)
    {
        Program.ApplyInput(input);
        Engine.Step(frames);
        HostInput.ReleaseAll();
    }
}
