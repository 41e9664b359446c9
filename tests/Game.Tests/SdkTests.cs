/*
 * Exercises sign-in, friends, store billing, videos, reminders and rating prompts. The sign-ins
 * are set up through environment variables, and the SDK helpers then answer with the users they
 * name. Dispose clears these variables and the scheduled notifications before the base class
 * resets, so nothing carries over even when a test fails. SaveThenNewDevice saves to the server,
 * empties the device folder and restarts, so the next sign-in can only find the game on the
 * server. Logged captures console output to check the messages the game logs.
 */
using System;
using System.IO;
using System.Linq;
using Assets.SimpleAndroidNotifications;
using UnityEngine;
using Xunit;

/// <summary>The jobs that run through the outside SDKs: sign-in, friends, the store's billing and video, reminders.</summary>
public class SdkTests : SceneTest
{
    /// <summary>
    /// These are the variables the tests set; each is cleared in Dispose.
    /// </summary>
    static readonly string[] Settings = { "FACEBOOK_USER", "FACEBOOK_FRIENDS", "GOOGLE_PLAY_USER", "GOOGLE_PLAY_FRIENDS", "DEBUG_GAME_UID" };

    public override void Dispose()
    {
        // Clearing runs before base.Dispose so that a test that failed midway cannot leave a
        // signed-in user for the next test.
        foreach (string s in Settings) Environment.SetEnvironmentVariable(s, null);
        NotificationManager.Scheduled.Clear();
        base.Dispose();
    }

    /// <summary>Saves the game to the server, then starts the app again on a new device.</summary>
    string SaveThenNewDevice()
    {
        RunUntil(() => Game.Instance != null && Game.Instance.isInitialized);
        string uid = PlayerInfo.Instance.uid;
        GameManager.Instance.SaveGame();
        // Waits for the save to finish before the device folder is emptied, so the server holds
        // the game.
        RunUntil(() => !GameManager.isSaving);
        // Deleting the device's files removes the local save; the assert below checks that the
        // restart offers New Game.
        foreach (string f in Directory.GetFiles(Server.Device)) File.Delete(f);
        Restart();
        Assert.Contains("playButtonLabel: New Game", Do("screen"));
        return uid;
    }

    [Fact]
    public void ContinueThroughFacebook()
    {
        Environment.SetEnvironmentVariable("FACEBOOK_USER", "1001:Ann");
        // Confirm accepts the Facebook offer, so the new game is tied to the Facebook user.
        Do("tap MainMenu.NewGameButtonTapped", "tap CustomAlert.Confirm");
        string uid = SaveThenNewDevice();
        Do("tap MainMenu.ReturningButtonTapped", "tap MainMenu.FacebookButtonTapped");
        RunUntil(() => Game.Instance.isInitialized);
        Assert.Equal(uid, PlayerInfo.Instance.uid);
        Assert.False(PlayerInfo.Instance.isNewPlayer);
    }

    [Fact]
    public void ContinueThroughGooglePlay()
    {
        // No game yet for this player: the message, then a new game tied to the Google Play id.
        Environment.SetEnvironmentVariable("GOOGLE_PLAY_USER", "g42:Ann");
        Do("tap MainMenu.ReturningButtonTapped", "tap MainMenu.GooglePlaybuttonTapped");
        // Waits until the not-found message appears, since the lookup goes through the server.
        RunUntil(() => Do("screen").Contains("Cannot find any games tied to this Google Play account."));
        Do("tap CustomAlert.Confirm");
        // This new game declines Facebook but is still tied to the Google Play id set above.
        NewGame();
        string uid = SaveThenNewDevice();
        Do("tap MainMenu.ReturningButtonTapped", "tap MainMenu.GooglePlaybuttonTapped");
        RunUntil(() => Game.Instance.isInitialized);
        Assert.Equal(uid, PlayerInfo.Instance.uid);
        Assert.Equal("g42", PlayerInfo.Instance.googlePlayID);
    }

    [Fact]
    public void ContinueWithNoUserOrNoServerFindsNoGame()
    {
        // With no user set, the Facebook sign-in finds no game and stays signed out.
        string screen = Do("tap MainMenu.ReturningButtonTapped", "tap MainMenu.FacebookButtonTapped", "screen");
        Assert.Contains("Cannot find any games tied to this Facebook account.", screen);
        Assert.Contains("playButton returningButton", screen);
        Assert.False(FacebookHelper.loggedIn);

        screen = Do("tap CustomAlert.Confirm", "tap MainMenu.ReturningButtonTapped", "tap MainMenu.GooglePlaybuttonTapped", "screen");
        Assert.Contains("open MainMenu: playButton returningButton splashScreen", screen);

        Environment.SetEnvironmentVariable("FACEBOOK_USER", "1001:Ann");
        Server.Server.Stop();    // signed in, but the account lookup gets no answer
        Do("tap MainMenu.ReturningButtonTapped", "tap MainMenu.FacebookButtonTapped");
        // Without an answer from the server, the game returns to the main menu.
        RunUntil(() => Do("screen").Contains("open MainMenu: playButton returningButton splashScreen"));
    }

    [Fact]
    public void SocialMenuConnectsToFacebookAndListsFriends()
    {
        NewGame();
        Environment.SetEnvironmentVariable("FACEBOOK_USER", "1001:Ann");
        Environment.SetEnvironmentVariable("FACEBOOK_FRIENDS", "1002:Bob,1003:Cid");
        string screen = Do("tap HUD.ShowSocial", "screen");
        Assert.Contains("connectToFacebookButton", screen);
        Assert.DoesNotContain("loadingAnim", screen);
        screen = Do("tap SocialMenu.ConnectToFBButtonTapped", "screen");
        Assert.Contains("titleLabel: Bob", screen);
        Assert.Contains("titleLabel: Cid", screen);
        Assert.DoesNotContain("connectToFacebookButton", screen);
        // Once signed in, reopening the menu lists the friends without another connect.
        screen = Do("tap SocialMenu.Dismiss", "tap HUD.ShowSocial", "screen");    // signed in: the list at once
        Assert.Contains("titleLabel: Bob", screen);
    }

    /// <summary>What the game logged while the action ran.</summary>
    static string Logged(Action action)
    {
        var log = new StringWriter();
        TextWriter was = Console.Out;
        Console.SetOut(log);
        // The finally restores the console even if the action throws.
        try { action(); }
        finally { Console.SetOut(was); }
        return log.ToString();
    }

    [Fact]
    public void AchievementsAndLeaderboardShowWhenSignedInToGooglePlay()
    {
        NewGame();
        string log = Logged(() => Do("tap HUD.ShowAchievements", "tap HUD.ShowLeaderboard"));
        Assert.Contains("Google Play: achievements UI refused: not signed in", log);
        Assert.Contains("Google Play: leaderboard UI refused: not signed in", log);
        Environment.SetEnvironmentVariable("GOOGLE_PLAY_USER", "g42:Ann");
        // Connecting from the Google Play friends view signs in to Google Play.
        Do("tap HUD.ShowSocial", "tap SocialMenu.ShowGooglePlayFriends", "tap SocialMenu.ConnectToFBButtonTapped", "tap SocialMenu.Dismiss");
        log = Logged(() => Do("tap HUD.ShowAchievements", "tap HUD.ShowLeaderboard"));
        Assert.Contains("Google Play: achievements UI", log);
        Assert.Contains("Google Play: leaderboard UI", log);
        Assert.DoesNotContain("refused", log);
    }

    [Fact]
    public void CrystalPackIsRefusedAsUnpaid()
    {
        NewGame();
        RunUntil(() => GameManager.Instance.GetIAPDefinitions() != null);
        string screen = Do("tap HUD.ShowStore crystals", "screen");
        Assert.Contains("buttonText: $0.99", screen);
        RunUntil(() => PlayerInfo.GetCrystalCount() == 50);
        // The second store cell is a crystal pack; the purchase is logged as unpaid.
        string log = Logged(() => Do("tap StoreItemCell[1].buyButtonTapped", "wait 1"));
        Assert.Contains("purchase of crystals_100 not paid", log);
        Assert.Equal(50, PlayerInfo.GetCrystalCount());
        // Both the game and the server keep the 50 crystals.
        Assert.Equal(50, (int)Server.Call("/crystals?uid=" + PlayerInfo.Instance.uid)["balance"]);
    }

    [Fact]
    public void StoreVideoCellShowsTheVideo()
    {
        NewGame();
        string screen = Do("tap HUD.ShowStore crystals", "screen");
        Assert.Contains("buttonText: Video", screen);
        int shown = AppLovinHelper.videosShown;
        Do("tap StoreItemCell[0].buyButtonTapped");
        // One tap shows exactly one more video.
        Assert.Equal(shown + 1, AppLovinHelper.videosShown);
    }

    [Fact]
    public void IAPTestScreenShowsTheDebugAccountLogsInAndBuys()
    {
        // The screen of its own that the start builds with `-- IAPTest`, for the debug account (40 crystals here).
        Server.Call("/login", "{\"uid\":\"debug1\"}");
        // The debug account starts with 50 crystals, and this spend of 10 leaves the 40 checked
        // below.
        Server.Call("/crystals/spend", "{\"uid\":\"debug1\",\"amount\":10}");
        Environment.SetEnvironmentVariable("DEBUG_GAME_UID", "debug1");
        Restart(FarmScene.BuildIAPTest);
        RunUntil(() => GameManager.Instance.GetIAPDefinitions() != null && PlayerInfo.GetCrystalCount() == 40);
        string screen = Do("wait 0.1", "screen");
        Assert.Contains("accountLabel: UID: debug1", screen);
        Assert.Contains("crystalsLabel: Crystals: 40", screen);

        Environment.SetEnvironmentVariable("FACEBOOK_USER", "1001:Ann");
        Do("tap IAPTest.FBLogin");
        Assert.Equal("1001", FacebookHelper.fbID);
        // A purchase from this screen is also refused as unpaid.
        Assert.Contains("purchase of crystals_550 not paid", Logged(() => Do("tap IAPTest.Buy 1", "wait 1")));
    }

    [Fact]
    public void PauseAndResumeSaveAndScheduleReminders()
    {
        Assert.DoesNotContain("Saving Game", Logged(() => Do("pause", "resume")));    // at the main menu: nothing to save
        NewGame();
        NotificationManager.Scheduled.Clear();
        Do("pause");
        Assert.Empty(NotificationManager.Scheduled);    // the first sheep's wool is full

        Sheep sheep = Game.Instance._flock[0].GetComponent<Sheep>();
        // Shaving makes the wool grow again, so pausing now schedules a wool reminder.
        sheep.Shave();
        ulong now = Game.Instance.GetAbsoluteMachineTime();
        Assert.Contains("Saving Game", Logged(() => Do("pause")));
        ScheduledNotification wool = Assert.Single(NotificationManager.Scheduled);
        Assert.Equal("Your sheep's wool has fully grown and is waiting to be sheared!", wool.message);
        // The delay is the time until harvest, but at least 900 s. For example, a harvest 600 s
        // away gives a delay of 900.
        Assert.Equal(Math.Max(900, (double)(sheep.GetWoolHarvestTime() - now)), wool.delay.TotalSeconds, 1.0);

        NotificationManager.Scheduled.Clear();
        Do("resume", "resume");  // the second replaces the first's reminders
        // The return reminders come at 1, 3 and 10 days.
        Assert.Equal(new[] { 1.0, 3, 10 }, NotificationManager.Scheduled.Select(n => n.delay.TotalDays));
        Assert.All(NotificationManager.Scheduled, n => Assert.Equal("Your Sheep misses you!", n.message));
        int id = PlayerPrefs.GetInt("last_login");    // the game clock at the focus gain, kept to cancel them by
        // The ids run on from the stored last_login value, one per reminder.
        Assert.Equal(new[] { id, id + 1, id + 2 }, NotificationManager.Scheduled.Select(n => n.id));
        Assert.InRange((ulong)id, now, Game.Instance.GetAbsoluteMachineTime());
    }

    [Fact]
    public void EveryTenthFocusGainAsksForARating()
    {
        for (int i = 1; i < 9; i++) Restart();    // each launch is a focus gain: nine so far
        NewGame();
        Assert.DoesNotContain("Rate Us", Do("screen"));
        // This tenth focus gain brings up the rating request.
        EngineHost.SendApplicationFocus(true);
        Assert.Contains("Please Rate Us 5 Stars", Do("screen"));
        int cash = PlayerInfo.Instance.cash;
        Do("tap CustomAlert.Confirm");
        // Confirming the rating request adds 100 cash.
        Assert.Equal(cash + 100, PlayerInfo.Instance.cash);
        for (int i = 0; i < 10; i++) EngineHost.SendApplicationFocus(true);
        Assert.DoesNotContain("Rate Us", Do("screen"));
    }
}
