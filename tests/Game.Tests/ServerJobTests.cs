/*
 * Drives the farm scene through text commands and checks both what the game shows and what the
 * server has recorded, reading the server's side back through the fixture's Call requests. Most
 * tests begin with NewGame and then wait with RunUntil, because the game's requests finish on
 * later frames rather than within the command that sent them. Several tests change server state
 * directly by spending crystals, sending gifts or writing saves, to show that the game follows the
 * server and not its own cache. Environment variables set by a test are cleared in finally blocks,
 * so later tests take the default path.
 */
using System;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

/// <summary>The jobs that go through the game's server (issue 4), against the server stand-in.</summary>
public class ServerJobTests : SceneTest
{
    string Uid { get { return PlayerInfo.Instance.uid; } }
    /// <summary>
    /// The device save the tests look for is named after the player's uid, as uid plus ".sav",
    /// under the persistent data path.
    /// </summary>
    string SavePath { get { return Path.Combine(Application.persistentDataPath, Uid + ".sav"); } }
    int ServerBalance() { return (int)Server.Call("/crystals?uid=" + Uid)["balance"]; }

    /// <summary>
    /// Returns the first component of type T on an active object that matches pick; First throws if
    /// nothing matches, so a missing cell fails the test at this call.
    /// </summary>
    static T Cell<T>(Func<T, bool> pick) where T : Component
    {
        return EngineHost.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<T>()).First(pick);
    }

    [Fact]
    public void BootBringsDefinitionsProductsAndTheMenuButtons()
    {
        Assert.NotNull(GameManager.Instance.GetBuildingDefinition(45));
        // Once the products arrive, exactly three are expected.
        RunUntil(() => GameManager.s_IapDefs != null);    // products come in their own reply
        Assert.Equal(3, GameManager.s_IapDefs.Count);
        Assert.True(Menu.playButton.activeInHierarchy && Menu.returningButton.activeInHierarchy);
        Assert.DoesNotContain("check your internet", Do("screen"));
    }

    static MainMenu Menu { get { return FarmScene.Canvas.transform.Find("MainMenu").GetComponent<MainMenu>(); } }

    [Fact]
    public void WithTheServerDownTheButtonsStillShowAndTheConnectionIsChecked()
    {
        // Dispose runs first, so the rebuilt scene boots with no server to answer its requests.
        Dispose();
        FarmScene.Build();
        RunUntil(() => Do("screen").Contains("check your internet connection"));
        Assert.False(GameManager.Instance.gotDefinitions);
        Assert.True(Menu.playButton.activeInHierarchy && Menu.returningButton.activeInHierarchy);
    }

    [Fact]
    public void NewGameDecliningFacebookCreatesTheAccountWithItsFirstSheep()
    {
        NewGame();
        Assert.Single(Game.Instance._flock);
        RunUntil(() => PlayerInfo.GetCrystalCount() == 50);
        Assert.Equal(50, ServerBalance());
        Assert.True(Game.Instance.GetAbsoluteMachineTime() < 4000000000UL);
        Game.Instance.serverTimestampUpdateTime += 3600;    // the device's clock set back an hour: no time has passed
        // With the update time moved forward, the result must equal serverTimeStamp exactly, so
        // the elapsed time counts as zero and never as negative.
        Assert.Equal(Game.Instance.serverTimeStamp, Game.Instance.GetAbsoluteMachineTime());
    }

    [Fact]
    public void NewGameWithFacebookLinksTheAccountToTheFacebookId()
    {
        Environment.SetEnvironmentVariable("FACEBOOK_USER", "100:Ann");
        try
        {
            // Confirming the alert accepts the account link, and FACEBOOK_USER supplies the id 100
            // and a display name.
            Do("tap MainMenu.NewGameButtonTapped", "tap CustomAlert.Confirm");
            RunUntil(() => Game.Instance.isInitialized);
        }
        finally { Environment.SetEnvironmentVariable("FACEBOOK_USER", null); }
        Assert.Single(Game.Instance._flock);
        // Single fails unless exactly one account on the server carries that id.
        JsonArray accounts = (JsonArray)Server.Call("/accounts/find", "{\"fbid\":\"100\"}")["accounts"];
        Assert.Equal(Uid, (string)accounts.Single()["id"]);
    }

    [Fact]
    public void CrystalsAreFetchedAndSpentOnTheServerToHurryAnUpgrade()
    {
        NewGame();
        RunUntil(() => PlayerInfo.GetCrystalCount() == 50);
        Do("tap TutorialView.Dismiss", "tap HUD.StartPlacement 1 500 0");
        GameObject barn = Cell<DraggingObject>(d => true).gameObject;
        // Moves the barn over a grid four columns wide in steps of 120 from (900, 900) until
        // placement is valid; for example, i = 5 gives (1020, 1020).
        for (int i = 0; !Game.Instance.IsPlacementValid(barn.GetComponent<GameEntity>()); i++)
            barn.transform.position = new Vector3(900 + 120 * (i % 4), 900 + 120 * (i / 4), 0);
        Vector3 at = barn.GetComponent<BoxCollider2D>().bounds.center;
        // The invariant culture keeps a decimal point in the coordinates on machines whose locale
        // writes a comma.
        string click = string.Format(CultureInfo.InvariantCulture, "click {0} {1}", at.x, at.y);
        // Clicking the placed barn opens its building menu, from which the upgrade starts.
        Do("wait 0.1", "tap HUD.ConfirmPlacement", click, "tap BuildingMenu.UpgradeButtonTapped");
        Building building = barn.GetComponent<Building>();
        Assert.Equal(GameEntity.BuildStatus.BuildStatus_Building, building.buildStatus);

        // A second click reopens the menu for the barn, which is now building, so the hurry prompt
        // can be checked.
        Assert.Contains("Use 1 crystals to hurry this upgrade?", Do(click, "tap BuildingMenu.HurryUpgradeButtonTapped", "screen"));
        Do("tap CustomAlert.Confirm");
        RunUntil(() => building.level == 2);
        // The one-crystal hurry takes the balance from 50 to 49 on the server and in the game's
        // cached count alike.
        Assert.Equal(49, ServerBalance());
        Assert.Equal(49, PlayerInfo.GetCrystalCount());
    }

    [Fact]
    public void GoldIsBoughtWithCrystalsAndTheServerRefusesMoreThanTheBalance()
    {
        NewGame();
        RunUntil(() => PlayerInfo.GetCrystalCount() == 50);
        int cash = PlayerInfo.Instance.cash;
        Do("tap HUD.ShowStore gold");
        // Three quick buys, and 5 spent elsewhere once the server took them (their replies wait for the next frame):
        // whichever reply comes back last, the cached balance ends as the server's.
        Do("tap StoreItemCell[0].buyButtonTapped", "tap StoreItemCell[0].buyButtonTapped", "tap StoreItemCell[0].buyButtonTapped");
        // Polls the server for up to 500 × 10 ms until all three buys have landed: 50 − 3 × 10 =
        // 20, so each buy of this item costs 10.
        for (int i = 0; i < 500 && ServerBalance() != 20; i++) System.Threading.Thread.Sleep(10);
        Server.Call("/crystals/spend", "{\"uid\":\"" + Uid + "\",\"amount\":5}");
        // Three buys give 3000 gold in all, 1000 each.
        RunUntil(() => PlayerInfo.Instance.cash == cash + 3000);
        RunUntil(() => PlayerInfo.GetCrystalCount() == 15, 2);     // long before the game's own poll (180 s of game time)

        // With 15 crystals cached, this second item is expected to be refused.
        Do("tap StoreItemCell[1].buyButtonTapped");
        Assert.Contains("don't have enough crystals to buy this", Do("screen"));

        // Spent elsewhere: the game's cached 15 would allow 10, the server's 5 does not.
        Server.Call("/crystals/spend", "{\"uid\":\"" + Uid + "\",\"amount\":10}");
        // The game's cache still reads 15, but the server holds only 5, so this buy of 10 fails
        // there and the cached count is corrected down to 5.
        Do("tap StoreItemCell[0].buyButtonTapped");
        RunUntil(() => PlayerInfo.GetCrystalCount() == 5);
        // Gold is unchanged because the server refused the buy.
        Assert.Equal(cash + 3000, PlayerInfo.Instance.cash);
        Assert.Equal(5, ServerBalance());
    }

    /// <summary>
    /// Returns null while the server has no save for that uid, which is what the waits below test
    /// for.
    /// </summary>
    JsonNode ServerSave(string uid) { return Server.Call("/save?uid=" + uid)["save"]; }

    [Fact]
    public void SavesEvery30SecondsOnPauseAndOnQuitToTheDeviceAndTheServer()
    {
        NewGame();
        File.Delete(SavePath);
        // Steps at most 700 × 0.05 = 35 s of game time until a save appears, so the timing below
        // starts right after a save.
        for (int i = 0; i < 700 && !File.Exists(SavePath); i++) EngineHost.Step(0.05f);
        File.Delete(SavePath);
        // No save within 29.5 s and one by 30.5 s pins the automatic save to the 30-second
        // interval.
        EngineHost.Run(29.5f);
        Assert.False(File.Exists(SavePath));
        EngineHost.Run(1);
        Assert.True(File.Exists(SavePath));
        RunUntil(() => ServerSave(Uid) != null);

        PlayerInfo.Instance.AddCash(7);
        // Pausing saves again, and the server's copy must then carry the added cash.
        EngineHost.SendApplicationPause(true);
        RunUntil(() => (int)ServerSave(Uid)["cash"] == PlayerInfo.Instance.cash);
        PlayerInfo.Instance.AddCash(7);
        int cash = PlayerInfo.Instance.cash;
        Assert.False(Player.Execute("quit"));
        RunUntil(() => (int)ServerSave(Uid)["cash"] == cash);
        // Quitting writes the same cash to the device file as well.
        Assert.Contains("\"cash\":" + cash, File.ReadAllText(SavePath));
    }

    [Fact]
    public void ContinuesFromTheDeviceAndOffersTheServersNewerSave()
    {
        NewGame();
        string uid = Uid;
        int cash = PlayerInfo.Instance.cash;
        Player.Execute("quit");
        RunUntil(() => ServerSave(uid) != null);

        Restart();
        // The label reads Play because a device save exists for this player.
        Assert.Contains("playButtonLabel: Play", Do("screen"));
        Do("tap MainMenu.NewGameButtonTapped");
        RunUntil(() => Game.Instance.isInitialized);
        Assert.Equal(uid, Uid);
        Assert.Equal(cash, PlayerInfo.Instance.cash);
        Assert.Single(Game.Instance._flock);
        // The server's save carries the same timestamp, so no newer game is offered.
        Assert.DoesNotContain("newer saved game", Do("screen"));

        JsonNode newer = ServerSave(uid);
        // Raising save_timestamp by 1000 makes the server's copy newer than the device's, and the
        // distinct cash shows which save was loaded.
        newer["save_timestamp"] = (ulong)newer["save_timestamp"] + 1000;
        newer["cash"] = 12345;
        Server.Call("/save?uid=" + uid, newer.ToJsonString());
        Restart();
        Do("tap MainMenu.NewGameButtonTapped");
        RunUntil(() => Do("screen").Contains("newer saved game on the server"));
        Do("tap CustomAlert.Confirm");
        RunUntil(() => PlayerInfo.Instance.cash == 12345);
    }

    [Fact]
    public void WithNoSaveOnTheDeviceOrTheServerTheGameOffersANewOne()
    {
        // The store is empty, so this id has a save neither on the device nor on the server.
        PlayerPrefs.SetString("Sheep_PlayerID", "lost-1");
        PlayerPrefs.Save();
        Restart();
        Do("tap MainMenu.NewGameButtonTapped");
        RunUntil(() => Do("screen").Contains("Failed to load previous game from server"));
        Assert.Contains("playButtonLabel: New Game", Do("screen"));
    }

    [Fact]
    public void AGiftInTheInboxShowsAndAcceptingItGrantsItAndClearsItOnTheServer()
    {
        NewGame();
        int cash = PlayerInfo.Instance.cash;
        Server.Call("/inbox/send", "{\"uid\":\"" + Uid + "\",\"fr\":\"0\",\"giftid\":27}");
        EngineHost.Run(61);
        RunUntil(() => GameManager.Instance.inboxItems.Count == 1);
        Assert.Contains("Sent you a gift of 100 Gold", Do("tap HUD.ShowInbox", "screen"));

        Do("tap InboxItem.AcceptButtonTapped");
        // The gift is applied at once, without waiting, while the inbox on the server is only
        // cleared later and has to be awaited.
        Assert.Equal(cash + 100, PlayerInfo.Instance.cash);
        Assert.Empty(GameManager.Instance.inboxItems);
        RunUntil(() => ((JsonArray)Server.Call("/inbox?uid=" + Uid)["inbox"]).Count == 0);
    }

    [Fact]
    public void VisitingAFriendShowsTheirFarmAndReturningBringsBackOwnFarmAndCash()
    {
        Environment.SetEnvironmentVariable("FACEBOOK_USER", "100:Ann");
        Environment.SetEnvironmentVariable("FACEBOOK_FRIENDS", "200:Bob");
        try
        {
            Do("tap MainMenu.NewGameButtonTapped", "tap CustomAlert.Confirm");
            RunUntil(() => Game.Instance.isInitialized);
        }
        finally
        {
            Environment.SetEnvironmentVariable("FACEBOOK_USER", null);
            Environment.SetEnvironmentVariable("FACEBOOK_FRIENDS", null);
        }
        GameManager.Instance.SaveGame();
        JsonNode friendSave = JsonNode.Parse(File.ReadAllText(SavePath));
        // The friend's farm is a copy of this player's farm with its first farm's decorations
        // emptied, so a count of zero shows that the friend's farm is the one loaded.
        friendSave["farm"][0]["decorations"] = new JsonArray();
        // The friend's account uses id 200, which matches the friend list given in
        // FACEBOOK_FRIENDS.
        Server.Call("/login", "{\"uid\":\"bob\",\"fbid\":\"200\"}");
        Server.Call("/save?uid=bob", friendSave.ToJsonString());
        int cash = PlayerInfo.Instance.cash, decorations = Game.Instance._decorations.Count;

        Do("tap FriendsMenu.DebugVistFriend");     // a friend the server has no farm for
        RunUntil(() => Do("screen").Contains("Can't load this friend's farm"));
        // After the failed visit the game goes back to its own farm, with the decoration count as
        // before.
        RunUntil(() => !GameManager.Instance.isVisiting && Game.Instance._decorations.Count == decorations);

        Do("tap HUD.ShowFriends", "tap FriendCell.VisitFriend");
        RunUntil(() => GameManager.Instance.isVisiting && Game.Instance._decorations.Count == 0);
        Do("tap HUD.ReturnToFarm");
        RunUntil(() => !GameManager.Instance.isVisiting && Game.Instance._decorations.Count == decorations);
        // Visiting and returning leave the player's cash unchanged.
        Assert.Equal(cash, PlayerInfo.Instance.cash);
    }
}
