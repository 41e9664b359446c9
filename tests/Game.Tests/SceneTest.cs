using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A test through the scene that the start builds: a server stand-in of its own, a fresh device folder, the
/// scene built by FarmScene and driven by the start's commands (Player), game time passing at once.
/// </summary>
public abstract class SceneTest : IDisposable
{
    protected readonly ServerFixture Server = new ServerFixture();
    protected readonly StringWriter Screen = new StringWriter();
    protected readonly PlayerCommands Player;

    protected SceneTest()
    {
        EngineHost.Reset();
        ClearStatics();
        FarmScene.Build();
        Player = new PlayerCommands(Screen);
        RunUntil(() => GameManager.Instance.gotDefinitions);
    }

    public virtual void Dispose()
    {
        EngineHost.Reset();
        ClearStatics();
        Server.Dispose();
    }

    /// <summary>What a new process starts with: no live singletons, no listeners on the game's static events.</summary>
    protected static void ClearStatics()
    {
        foreach (Type t in typeof(Game).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition))
            foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.IsInitOnly && !f.IsLiteral && (typeof(Delegate).IsAssignableFrom(f.FieldType) || typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType)))
                    f.SetValue(null, null);
    }

    /// <summary>The game started again on the same device and server: a new process.</summary>
    protected void Restart()
    {
        EngineHost.Reset();
        ClearStatics();
        FarmScene.Build();
        RunUntil(() => GameManager.Instance.gotDefinitions);
    }

    /// <summary>Runs frames until the condition holds, giving the server time to answer; fails after 10 s.</summary>
    protected void RunUntil(Func<bool> condition, float seconds = 10)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out waiting");
            EngineHost.Step(0.05f);
            Thread.Sleep(2);
        }
    }

    /// <summary>Runs the start's commands, one a line; returns what `screen` printed.</summary>
    protected string Do(params string[] lines)
    {
        Screen.GetStringBuilder().Clear();
        foreach (string line in lines) Player.Execute(line);
        return Screen.ToString();
    }

    /// <summary>A new game, declining Facebook, run until the farm is there.</summary>
    protected void NewGame()
    {
        Do("tap MainMenu.NewGameButtonTapped", "tap CustomAlert.Cancel");
        RunUntil(() => Game.Instance != null && Game.Instance.isInitialized);
        EngineHost.Run(0.5f);
    }
}
