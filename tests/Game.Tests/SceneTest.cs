using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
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

    static List<(FieldInfo field, object value)> initial;

    /// <summary>The game's, the SDKs' and the signed-in platform's static fields as the process starts, before any test runs.</summary>
    [ModuleInitializer]
    internal static void RememberStatics()
    {
        initial = new[] { typeof(Game), typeof(FacebookHelper) }.SelectMany(t => t.Assembly.GetTypes()).Append(typeof(Social))
            .Where(t => !t.ContainsGenericParameters)
            .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(f => !f.IsLiteral && !f.IsInitOnly)
            .Select(f => (f, f.GetValue(null))).ToList();
    }

    /// <summary>What a new process starts with: those fields set back, with new empty collections.</summary>
    protected static void ClearStatics()
    {
        foreach ((FieldInfo field, object value) in initial)
            field.SetValue(null, value == null || value is string || value.GetType().IsValueType ? value
                : value.GetType().GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(value.GetType()) : value);
    }

    /// <summary>The game started again on the same device and server: a new process (building the farm, or the given screen).</summary>
    protected void Restart(Action build = null)
    {
        EngineHost.Reset();
        ClearStatics();
        (build ?? FarmScene.Build)();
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

    /// <summary>A new game, declining Facebook, run until the farm is there; the plants it grew on random cells
    /// are cleared unless kept, so that the tests' fixed spots are free.</summary>
    protected void NewGame(bool keepPlants = false)
    {
        Do("tap MainMenu.NewGameButtonTapped", "tap CustomAlert.Cancel");
        RunUntil(() => Game.Instance != null && Game.Instance.isInitialized);
        if (!keepPlants)
            foreach (GameObject plant in Game.Instance._decorations.ToArray()) Game.Instance.RemoveDecoration(plant);
        EngineHost.Run(0.5f);
    }
}
