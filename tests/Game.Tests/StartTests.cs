/*
 * Covers the main menu, the debug launch switches, camera gestures, and the logging of movie and
 * link calls, all driven through text commands. The debug variables are cleared before the base
 * teardown, so one test's settings cannot reach the next.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The start: the main menu, the first taps, quitting, and the camera under a finger.</summary>
public class StartTests : SceneTest
{
    public override void Dispose()
    {
        foreach (string s in new[] { "DEBUG_FORCE_NEW_GAME", "DEBUG_LOAD_GAME", "DEBUG_GAME_UID" }) Environment.SetEnvironmentVariable(s, null);
        base.Dispose();
    }

    [Fact]
    public void MainMenuShowsNewGameAndAsksForFacebook()
    {
        string screen = Do("screen");
        Assert.Contains("playButtonLabel: New Game", screen);
        Assert.Contains("splashScreen", screen);
        Assert.Contains("playButton", screen);

        screen = Do("tap MainMenu.NewGameButtonTapped", "screen");
        Assert.Contains("Connect with Facebook", screen);
        Assert.Contains("open CustomAlert", screen);
    }

    [Fact]
    public void DebugSettingsForceANewGameOrLoadTheGivenOne()
    {
        // DEBUG_LOAD_GAME is set without DEBUG_GAME_UID, so a normal new game is expected.
        Environment.SetEnvironmentVariable("DEBUG_LOAD_GAME", "1");    // with no uid: the normal path
        Restart();
        NewGame();
        string uid = PlayerInfo.Instance.uid;
        Do("pause");    // saved on the device and the server
        // Waits until saving has finished, so the server has the farm before the restarts.
        RunUntil(() => !GameManager.isSaving);

        Environment.SetEnvironmentVariable("DEBUG_FORCE_NEW_GAME", "1");
        Restart();
        // Forcing a new game shows New Game even though a save exists.
        Assert.Contains("playButtonLabel: New Game", Do("screen"));

        // A new device's new game loads that one's farm and inbox from the server.
        Server.Call("/inbox/send", "{\"uid\":\"" + uid + "\",\"fr\":\"0\",\"giftid\":27}");
        Environment.SetEnvironmentVariable("DEBUG_GAME_UID", uid);
        // Deleting the device files makes this a fresh device, so the farm and inbox for
        // DEBUG_GAME_UID can only come from the server.
        foreach (string f in Directory.GetFiles(Server.Device)) File.Delete(f);
        Restart();
        NewGame();
        // inboxItems is checked for null first, because it may not exist until the server answers.
        RunUntil(() => GameManager.Instance.inboxItems != null && GameManager.Instance.inboxItems.Count == 1);
        Assert.Equal(uid, PlayerInfo.Instance.uid);
        Assert.Single(Game.Instance._flock);
    }

    [Fact]
    public void DragPansAndPinchZoomsWithinTheField()
    {
        NewGame();
        Camera camera = Camera.main;
        Vector3 before = camera.transform.position;
        Do("drag 1000 1000 900 950");
        Assert.NotEqual(before, camera.transform.position);

        float size = camera.orthographicSize;
        Do("pinch 2");
        // A pinch factor of 2 zooms in, which shrinks the orthographic size.
        Assert.True(camera.orthographicSize < size);
        for (int i = 0; i < 10; i++) Do("pinch 0.3");
        // Ten pinches of 0.3 zoom out past the limit, and the size must stop exactly at zoomMax.
        Assert.Equal(Camera.main.GetComponent<CameraMovement>().zoomMax, camera.orthographicSize);

        for (int i = 0; i < 20; i++) Do("drag 200 200 2000 2000");
        // Twenty large drags in one direction must leave the camera within −256 to 2304 on both
        // axes.
        Assert.InRange(camera.transform.position.x, -256, 2304);
        Assert.InRange(camera.transform.position.y, -256, 2304);
    }

    [Fact]
    public void MovieAndLinksAreLogged()
    {
        var log = new StringWriter();
        TextWriter was = Console.Out;
        Console.SetOut(log);
        try
        {
            Do("tap MainMenu.PlayMovie", "tap ShowMoreGames.Show", "tap HUD.ShowAbout", "tap AboutMenu.OpenURL http://example.org");
            FarmScene.Canvas.AddComponent<MovieQuad>();
            EngineHost.Step(0.05f);
        }
        finally { Console.SetOut(was); }
        Assert.Contains("PlayFullScreenMovie", log.ToString());
        Assert.Contains("OpenURL", log.ToString());
        Assert.Contains("OpenURL: http://example.org", log.ToString());    // the about screen's link
    }
}
