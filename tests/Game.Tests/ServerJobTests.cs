using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

/// <summary>The jobs that go through the game's server (issue 4), against the server stand-in.</summary>
public class ServerJobTests : SceneTest
{
    string Uid { get { return PlayerInfo.Instance.uid; } }
    string SavePath { get { return Path.Combine(Application.persistentDataPath, Uid + ".sav"); } }
    int ServerBalance() { return (int)Server.Call("/crystals?uid=" + Uid)["balance"]; }

    /// <summary>The game started again on the same device and server: a new process.</summary>
    void Restart()
    {
        EngineHost.Reset();
        typeof(SceneTest).GetMethod("ClearStatics", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        FarmScene.Build();
        RunUntil(() => GameManager.Instance.gotDefinitions);
    }

    static T Cell<T>(Func<T, bool> pick) where T : Component
    {
        return EngineHost.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<T>()).First(pick);
    }

    void Tap(Action tap)
    {
        tap();
        EngineHost.Step(0.05f);
    }

    [Fact]
    public void BootBringsDefinitionsProductsAndTheMenuButtons()
    {
        Assert.NotNull(GameManager.Instance.GetBuildingDefinition(45));
        Assert.Equal(3, GameManager.s_IapDefs.Count);
        string screen = Do("screen");
        Assert.Contains("playButtonLabel: New Game", screen);
        Assert.DoesNotContain("check your internet", screen);
    }

    [Fact]
    public void WithTheServerDownTheButtonsStillShowAndTheConnectionIsChecked()
    {
        Dispose();
        FarmScene.Build();
        RunUntil(() => Do("screen").Contains("check your internet connection"));
        Assert.False(GameManager.Instance.gotDefinitions);
        Assert.True(FarmScene.Canvas.transform.Find("MainMenu").GetComponent<MainMenu>().playButton.activeInHierarchy);
    }

    [Fact]
    public void NewGameDecliningFacebookCreatesTheAccountWithItsFirstSheep()
    {
        NewGame();
        Assert.Single(Game.Instance._flock);
        RunUntil(() => PlayerInfo.GetCrystalCount() == 50);
        Assert.Equal(50, ServerBalance());
        Assert.True(Game.Instance.GetAbsoluteMachineTime() < 4000000000UL);
    }

    [Fact]
    public void NewGameWithFacebookLinksTheAccountToTheFacebookId()
    {
        Environment.SetEnvironmentVariable("FACEBOOK_USER", "100:Ann");
        try
        {
            Do("tap MainMenu.NewGameButtonTapped", "tap CustomAlert.Confirm");
            RunUntil(() => Game.Instance.isInitialized);
        }
        finally { Environment.SetEnvironmentVariable("FACEBOOK_USER", null); }
        Assert.Single(Game.Instance._flock);
        JsonArray accounts = (JsonArray)Server.Call("/accounts/find", "{\"fbid\":\"100\"}")["accounts"];
        Assert.Equal(Uid, (string)accounts.Single()["id"]);
    }
}
