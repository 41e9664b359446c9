/*
 * Drives the build menu, the shearing shed's job list and each town plot's menu through the
 * scene's text commands, then checks what `screen` prints and the game state behind it. Tap turns
 * a component predicate into the index that a `tap Type[i].Method` command expects, so a test can
 * hit one particular cell. OpenPlot starts a game, waits for the crystal balance, sets a plot's
 * level and opens that plot. AddBuilding and Store put buildings and items straight into the game
 * without using the menus. Each test gets a fresh scene from the base constructor, so tests share
 * no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The build menu, the shearing shed's job list, the town and its buildings' menus, through the scene.</summary>
public class MenuTests : SceneTest
{
    // Index of the live cell that `tap Type[i].Method` reaches.
    static int Index<T>(Func<T, bool> which) where T : Component =>
        EngineHost.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<T>()).ToList().FindIndex(c => which(c));

    /// <summary>
    /// Index counts only components on active objects, in EngineHost.Objects order, which is the
    /// numbering the tap command uses. The assert gives a failure that names the type instead of
    /// sending a tap to index -1. The return value is the `screen` output after the tap.
    /// </summary>
    string Tap<T>(Func<T, bool> which, string method) where T : Component
    {
        int i = Index(which);
        Assert.True(i >= 0, "no such " + typeof(T).Name);
        return Do("tap " + typeof(T).Name + "[" + i + "]." + method, "screen");
    }

    /// <summary>
    /// Unlike Index, this also covers inactive objects, so it can reach hidden views such as lock
    /// overlays. Its array positions can differ from tap indexes, so use Tap rather than an index
    /// into All.
    /// </summary>
    static T[] All<T>() where T : Component => EngineHost.Objects.SelectMany(o => o.GetComponents<T>()).ToArray();

    /// <summary>
    /// Looks up a town plot's info dictionary by id; the tests read "level" and "build_status" from
    /// it and set "level" before opening a plot.
    /// </summary>
    static Dictionary<string, object> Plot(int id) => TownInfo.Instance.GetBuildingInfoForPlotID(id);

    // A new game at the farm, with its crystals known and the town open at the given plot.
    string OpenPlot(int plot, int level = 1)
    {
        NewGame();
        // Crystal buys and hurries check this balance, so the test waits until the server has sent
        // a nonzero balance before going on.
        RunUntil(() => PlayerInfo.GetCrystalCount() > 0);
        // The level is set before the town opens; a level-0 plot opens its upgrade view instead of
        // the menu, as TownShowsPlotsAndOpensEachMenu checks.
        Plot(plot)["level"] = level;
        return Do("tap HUD.ShowTown", "tap TownMenu.PlotTapped " + plot, "screen");
    }

    static Building AddBuilding(int type)
    {
        GameObject go = Game.Instance.NewBuildingOfType(type, 1);
        // The new building is registered in the game's building list, so lookups such as
        // GetBuildings and the warehouse counts can find it; it is never placed through the menu.
        Game.Instance._buildings.Add(go);
        return go.GetComponent<Building>();
    }

    static void Store(int item, int count)
    {
        // Items are stored one at a time and each store must succeed, so a full store fails the
        // test at that item instead of silently storing fewer; a count of 0 stores nothing.
        for (int i = 0; i < count; i++) Assert.True(Item.CreateAndStoreNewItem(item));
    }

    /// <summary>
    /// Covers a locked cell, buying and placing a building, each tab's contents, item and dog
    /// purchases, too few crystals, and a crystal purchase that finds the tool shed full.
    /// </summary>
    [Fact]
    public void BuildMenuListsTabsAndBuys()
    {
        NewGame();
        RunUntil(() => PlayerInfo.GetCrystalCount() > 0);
        string shown = Do("tap HUD.ShowBuildMenu buildings", "screen");
        Assert.Contains("nameLabel: Shearing Shed", shown);
        ItemCell bath = All<ItemCell>().First(c => c.nameLabel.text == "Bath House");
        Assert.True(bath.lockView.activeSelf);
        // The Bath House is locked until level 2; tapping buy only shows the requirement and
        // leaves the HUD in normal mode.
        Assert.Contains("Requires level 2", Tap<ItemCell>(c => c == bath, "buyButtonTapped"));
        Assert.Equal(HUD.InteractionMode.Mode_Normal, HUD.Instance.interactionMode);

        int cash = PlayerInfo.Instance.cash;
        // Buying the shed puts the HUD into placing mode with a dragging object that must sit on a
        // valid spot before placement is confirmed.
        Tap<ItemCell>(c => c.nameLabel.text == "Shearing Shed", "buyButtonTapped");
        Assert.Equal(HUD.InteractionMode.Mode_Placing, HUD.Instance.interactionMode);
        GameObject shed = All<DraggingObject>()[0].gameObject;    // moved to a free spot, as a drag would
        // Tries up to 256 spots on a 16-column grid with cells 128 apart starting at 192, until
        // placement is valid. For example, i = 17 gives (320, 320). The z of -1 is kept on every
        // try.
        for (int i = 0; i < 256 && !Game.Instance.IsPlacementValid(shed.GetComponent<GameEntity>()); i++)
            shed.transform.position = new Vector3(192 + 128 * (i % 16), 192 + 128 * (i / 16), -1);
        Do("tap HUD.ConfirmPlacement");
        // Type 40 is the shearing shed bought above, and the price of 300 is taken from cash.
        Assert.Contains(Game.Instance._buildings, b => b.GetComponent<Building>().typeID == 40);
        Assert.Equal(cash - 300, PlayerInfo.Instance.cash);

        // Each tab is checked by one item it must list.
        foreach (var (tab, name) in new[] { ("trees", "Birch Tree"), ("supplies", "Dog Food"), ("boosters", "Female Booster"), ("food", "Clover") })
            Assert.Contains("nameLabel: " + name, Do("tap HUD.ShowBuildMenu " + tab, "screen"));
        Tap<ItemCell>(c => c.nameLabel.text == "Clover", "buyButtonTapped");
        // Buying Clover starts placing an item of type 20; it is cancelled so nothing is spent on
        // it.
        Assert.Equal(20, All<DraggingObject>()[0].GetComponent<Item>().typeID);
        Do("tap HUD.CancelPlacement", "tap HUD.ShowBuildMenu dogs");
        Tap<ItemCell>(c => c.nameLabel.text == "Collie", "buyButtonTapped");
        Assert.Single(Game.Instance._dogs);
        // 1310 is counted from the cash before the shed, so it includes the shed's 300 as well as
        // the Collie.
        Assert.Equal(cash - 1310, PlayerInfo.Instance.cash);
        Do("tap HUD.ShowBuildMenu dogs");      // 300 crystals, a new account has 50
        Assert.Contains("You don't have enough crystals", Tap<ItemCell>(c => c.nameLabel.text == "Shepherd", "buyButtonTapped"));
        Assert.Single(Game.Instance._dogs);

        // Steroids (10 crystals) bought with one slot left in the tool shed, which a watering can fills while the spend is answered.
        AddBuilding(44);
        Store(2, 5);
        // Cancel closes the crystal alert left by the Shepherd tap before the supplies tab opens.
        Do("tap CustomAlert.Cancel", "tap HUD.ShowBuildMenu supplies");
        Tap<ItemCell>(c => c.itemID == 72, "buyButtonTapped");
        // The second buy fills the last tool-shed slot while the first buy's crystal spend is
        // still waiting for the server's answer.
        Tap<ItemCell>(c => c.itemID == 2, "buyButtonTapped");
        // The balance goes from 50 to 40 once the 10-crystal spend is answered; only after that
        // can the space message be seen.
        RunUntil(() => PlayerInfo.GetCrystalCount() == 40);
        shown = Do("screen");
        Assert.Contains("You don't have enough space in your toolshed", shown);
        // The spend is answered, but the item is not delivered because the shed is full by then.
        Assert.DoesNotContain("Steroids is now in your toolshed", shown);
    }

    [Fact]
    public void ShearMenuFinishesAndHurriesJobs()
    {
        NewGame();
        RunUntil(() => PlayerInfo.GetCrystalCount() > 0);
        // The shed is added directly, so its jobs can be started without the build menu.
        ShearBuilding shed = (ShearBuilding)AddBuilding(40);
        foreach (int type in new[] { 1, 1 }) Game.Instance.NewSheep(type, SheepGender.Gender_Female);
        // Gives the two new sheep time to appear in the flock before they are read back.
        EngineHost.Run(0.2f);
        foreach (GameObject s in Game.Instance._flock.Take(2))
        {
            // wooliness is set before each sheep is handed to the shed, and each of the two sheep
            // becomes one job.
            s.GetComponent<Sheep>().wooliness = 5;
            shed.AddSheep(s.GetComponent<Sheep>());
        }
        Assert.Equal(2, shed.GetJobsInProgress().Count);
        Do("tap HUD.ShowBuildMenu buildings", "tap BuildMenu.Dismiss");
        // The menu is shown for this shed directly; the step after it lets the menu build its
        // cells before they are read.
        All<ShearMenu>()[0].Show(shed);
        EngineHost.Step(0.05f);
        JobItemCell[] cells = All<JobItemCell>();
        Assert.Equal(4, cells.Length);          // two jobs; capacity 2 now, 4 at the last level: 2 locked
        Assert.Contains("Hurry", cells[0].hurryButtonLabel.text);

        int crystals = PlayerInfo.GetCrystalCount();
        Do("tap JobItemCell[0].HurryButtonTapped");
        // Waits for both the job count and the crystal count, because the hurry finishes the job
        // and spends crystals through the server.
        RunUntil(() => shed.GetJobsInProgress().Count == 1 && crystals > PlayerInfo.GetCrystalCount());
        Assert.Equal("Done!", cells[0].timeLabel.text);

        Game.Instance.serverTimeStamp += 20;    // the other job's time runs out
        // Running frames after the clock jump lets the shed finish the job and the cell update its
        // label.
        EngineHost.Run(0.2f);
        Assert.Empty(shed.GetJobsInProgress());
        Assert.Equal("Done!", cells[1].timeLabel.text);
    }

    [Fact]
    public void TownShowsPlotsAndOpensEachMenu()
    {
        OpenPlot(4);
        TownMenu town = All<TownMenu>()[0];
        // The visible flag of each plot's object, in plot order, after OpenPlot has set plot 4 to
        // level 1.
        Assert.Equal(new[] { true, false, false, true, false, true }, town.plots.Select(p => p.gameObject.activeSelf));
        string[] menus = { "PostOfficeMenu", "CraftsMenu", "FairMenu", "ChurchMenu", "CityHallMenu", "TradingPostMenu" };
        // Plot numbers start at 1, so menus[plot - 1] is that plot's menu; a level-0 plot shows
        // the upgrade offer instead.
        for (int plot = 1; plot <= 6; plot++)
        {
            string shown = Do("tap TownMenu.PlotTapped " + plot, "screen");
            if (syUtils.GetAsInt(Plot(plot)["level"]) == 0)
                Assert.Contains("Upgrade to Level 1", shown);
            else
                Assert.Contains("open " + menus[plot - 1], shown);
            Do("tap " + menus[plot - 1] + ".Dismiss");
        }
    }

    [Fact]
    public void UpgradePlotFinishesAndNeedsCoins()
    {
        // Level 0 makes the plot open its upgrade view.
        OpenPlot(3, 0);
        PlayerInfo.Instance.cash = 500;
        Assert.Contains("You don't have enough coins", Do("tap UpgradeTownBuilding.UpgradeButtonTapped", "screen"));
        // The refused upgrade leaves the build status at 0.
        Assert.Equal(0, syUtils.GetAsInt(Plot(3)["build_status"]));

        PlayerInfo.Instance.cash = 1500;
        Assert.Contains("Upgrading to Level 1", Do("tap CustomAlert.Cancel", "tap UpgradeTownBuilding.UpgradeButtonTapped", "screen"));
        // The upgrade cost 1000: cash goes from 1500 to 500.
        Assert.Equal(500, PlayerInfo.Instance.cash);
        Game.Instance.serverTimeStamp += 11;    // the fair ground's build time is 10 s
        // `wait 1` lets the game notice that the build time has passed and finish the upgrade.
        string shown = Do("wait 1", "screen");
        Assert.Equal(1, syUtils.GetAsInt(Plot(3)["level"]));
        Assert.Contains("Upgrade to Level 2", shown);
        // plots is indexed from 0, so plots[2] is plot 3.
        Assert.True(All<TownMenu>()[0].plots[2].gameObject.activeSelf);
    }

    [Fact]
    public void ChurchWishCooldownAndHurry()
    {
        Assert.Contains("levelLabel: Level 1", OpenPlot(4));
        Assert.True(All<ChurchMenu>()[0].fertilityLockView.activeSelf);
        PlayerInfo.Instance.cash = 50;
        // A donation of 100 with only 50 cash is refused, so the church's last-used time stays 0.
        Assert.Contains("You don't have enough money", Do("tap ChurchMenu.Highlight rain", "tap ChurchMenu.HandlePrayer rain", "tap ChurchMenu.HandleDonation 100", "screen"));
        Assert.Equal(0ul, TownInfo.Instance.churchLastUsedTime);

        PlayerInfo.Instance.cash = 5000;
        Do("tap CustomAlert.Cancel", "tap TownMenu.PlotTapped 4", "tap ChurchMenu.HandlePrayer rain", "tap ChurchMenu.HandleDonation 1000");
        // The 1000 donation is taken from cash: 5000 becomes 4000, and the rain wish starts.
        Assert.Equal(4000, PlayerInfo.Instance.cash);
        Assert.True(TownInfo.Instance.churchLastUsedTime > 0);
        Assert.True(Weather.Instance.IsRaining());

        // Reopening the plot during the cooldown shows the wait view.
        Assert.Contains("Closed! Come back in", Do("tap TownMenu.PlotTapped 4", "screen"));
        int crystals = PlayerInfo.GetCrystalCount();    // 50: three hours cost 180
        Assert.Contains("You don't have enough crystals", Do("tap ChurchMenu.HurryButtonTapped", "screen"));
        // Leaves two minutes of the three-hour cooldown, so a hurry is charged and the crystal
        // count drops.
        Game.Instance.serverTimeStamp += 3 * 3600 - 120;
        // The church is closed and reopened so that the wait view reads the new clock.
        Do("tap CustomAlert.Cancel", "tap ChurchMenu.Dismiss", "tap TownMenu.PlotTapped 4");
        Do("tap ChurchMenu.HurryButtonTapped");
        RunUntil(() => PlayerInfo.GetCrystalCount() < crystals);
        Assert.True(All<ChurchMenu>()[0].scrollView.activeSelf);
    }

    [Fact]
    public void ChurchWaitViewLeftOpenPastTheCooldownOpensTheWishesFree()
    {
        OpenPlot(4);
        PlayerInfo.Instance.cash = 5000;
        // Makes one wish, then reopens the church on its wait view.
        Do("tap ChurchMenu.HandlePrayer rain", "tap ChurchMenu.HandleDonation 1000", "tap TownMenu.PlotTapped 4");
        int crystals = PlayerInfo.GetCrystalCount();
        // The cooldown is now 60 s past its end while the wait view is still open.
        Game.Instance.serverTimeStamp += 3 * 3600 + 60;
        Do("tap ChurchMenu.HurryButtonTapped");
        RunUntil(() => All<ChurchMenu>()[0].hurryButton.interactable);
        Assert.True(All<ChurchMenu>()[0].scrollView.activeSelf);
        // The hurry opened the wishes without spending any crystals.
        Assert.Equal(crystals, PlayerInfo.GetCrystalCount());
    }

    [Fact]
    public void PostOfficeSendsGiftToTheFacebookFriendsThenWaits()
    {
        OpenPlot(1);
        // Signed in to Facebook as Ann (100), whose friend Bob (200) has an account.
        Server.Call("/login", "{\"uid\":\"bob\",\"fbid\":\"200\"}");
        // The sign-in and friend list are read from these variables, which are cleared in the
        // finally block so later tests start signed out.
        Environment.SetEnvironmentVariable("FACEBOOK_USER", "100:Ann");
        Environment.SetEnvironmentVariable("FACEBOOK_FRIENDS", "200:Bob");
        try { Do("tap HUD.ShowSocial", "tap SocialMenu.ConnectToFBButtonTapped", "tap SocialMenu.Dismiss"); }
        finally
        {
            Environment.SetEnvironmentVariable("FACEBOOK_USER", null);
            Environment.SetEnvironmentVariable("FACEBOOK_FRIENDS", null);
        }
        // Item 29 needs post office level 2, and the refusal leaves the post office unused.
        Assert.Contains("Upgrade the post office to level 2", Tap<StoreItemCell>(c => c.itemID == 29, "buyButtonTapped"));
        Assert.Equal(0ul, TownInfo.Instance.postOfficeLastUsedTime);

        Tap<StoreItemCell>(c => c.itemID == 27, "Highlight");
        Assert.Contains("has been sent to your friends", Tap<StoreItemCell>(c => c.itemID == 27, "buyButtonTapped"));
        Assert.True(TownInfo.Instance.postOfficeLastUsedTime > 0);
        // The regex accepts 6h and 5h 59m 59s because a second may pass between the send and this
        // check.
        Assert.Matches("Closed! Come back in (6h|5h 59m 59s)", Do("tap PostOfficeMenu.Dismiss", "tap TownMenu.PlotTapped 1", "screen"));    // a second may have passed
        // -1 means no store cell is active while the post office is closed.
        Assert.Equal(-1, Index<StoreItemCell>(c => true));
        // Waits for the server to put a gift of item 27 from user id 100 into the friend's inbox.
        RunUntil(() => Server.Call("/inbox?uid=bob")["inbox"].ToJsonString().Contains("\"fr\":\"100\",\"giftid\":[27]"));

        // Bob's gift in return shows in the inbox as his.
        Server.Call("/inbox/send", "{\"uid\":\"" + PlayerInfo.Instance.uid + "\",\"fr\":\"200\",\"giftid\":27}");
        // Passes 61 s of game time in one call before waiting for the single gift to reach the
        // game's inbox list.
        EngineHost.Run(61);
        RunUntil(() => GameManager.Instance.inboxItems != null && GameManager.Instance.inboxItems.Count == 1);
        Assert.Contains("friendNameLabel: Bob", Do("tap HUD.ShowInbox", "screen"));
    }

    [Fact]
    public void CraftHouseBuysMaterialAndCrafts()
    {
        NewGame();
        AddBuilding(42);
        // Puts three of item 1 into the warehouse that was just added, as crafting material.
        Store(1, 3);
        Plot(2)["level"] = 1;
        Do("tap HUD.ShowTown", "tap TownMenu.PlotTapped 2");
        Assert.True(All<CraftItem>().First(c => c.itemID == 3).lockView.activeSelf);
        Tap<CraftItem>(c => c.itemID == 1, "Highlight");
        // Item 1 cannot be crafted yet because the material bought below is still missing.
        Assert.Contains("You don't have enough materials", Do("tap CraftsMenu.CraftButtonTapped", "screen"));

        int cash = PlayerInfo.Instance.cash;
        Tap<StoreItemCell>(c => c.itemID == 120, "buyButtonTapped");
        // Buying material 120 costs 15 and puts it in the warehouse.
        Assert.Equal(cash - 15, PlayerInfo.Instance.cash);
        Assert.Equal(1, Game.Instance.GetWarehouseItemCount(120));

        Tap<CraftItem>(c => c.itemID == 1, "Highlight");
        Assert.Contains("Wool Sweater has been sent", Do("tap CraftsMenu.CraftButtonTapped", "screen"));
        Assert.Equal(1, Game.Instance.GetWarehouseItemCount(121));
        // Crafting uses up all three of item 1 and the bought 120, and produces one 121.
        Assert.Equal(0, Game.Instance.GetWarehouseItemCount(1) + Game.Instance.GetWarehouseItemCount(120));
        Assert.True(TownInfo.Instance.craftLastUsedTime > 0);
    }

    [Fact]
    public void FairTrainsDog()
    {
        NewGame();
        // Adds one dog for the fair to train, and plot 3 is set to level 1 so the fair opens.
        Game.Instance.NewDog(1);
        Plot(3)["level"] = 1;
        Do("tap HUD.ShowTown", "tap TownMenu.PlotTapped 3", "tap DogItemCell.Highlight");
        PlayerInfo.Instance.cash = 50;
        Assert.Contains("You don't have enough coins", Do("tap FairMenu.TrainButtonTapped", "screen"));

        PlayerInfo.Instance.cash = 1000;
        Dog dog = Game.Instance._dogs[0].GetComponent<Dog>();
        Assert.Contains("learned to Sit", Do("tap CustomAlert.Cancel", "tap FairMenu.TrainButtonTapped", "screen"));
        Assert.Equal(1, dog.trainingLevel);
        // A successful training raises the dog to level 1 and costs 100: cash goes from 1000 to
        // 900.
        Assert.Equal(900, PlayerInfo.Instance.cash);
        Assert.Contains("Closed! Come back in", Do("tap FairMenu.Dismiss", "tap TownMenu.PlotTapped 3", "screen"));

        // Clearing the last-used time ends the cooldown, so the next refusal shows only the level
        // requirement.
        TownInfo.Instance.fairLastUsedTime = 0;
        Do("tap FairMenu.Dismiss", "tap TownMenu.PlotTapped 3", "tap DogItemCell.Highlight");
        Assert.Contains("Upgrade the fair ground to level 2", Do("tap FairMenu.TrainButtonTapped", "screen"));
        Assert.Equal(1, dog.trainingLevel);
    }

    [Fact]
    public void GrandHallBuysAndSwitchesFarms()
    {
        OpenPlot(5);
        Tap<CraftItem>(c => c.itemID == 2, "Highlight");
        // Farm item 2 needs Grand Hall level 2.
        Assert.Contains("Upgrade the Grand Hall to level 2", Do("tap CityHallMenu.FarmButtonTapped", "screen"));

        int cash = PlayerInfo.Instance.cash;
        int sheep = Game.Instance._flock.Count;
        Tap<CraftItem>(c => c.itemID == 1, "Highlight");
        Do("tap CityHallMenu.FarmButtonTapped");
        // Switching to farm 1 costs 10000, leaves a new farm with no flock, and keeps farm 0 in
        // the farms list.
        Assert.Equal(1, PlayerInfo.Instance.currentFarmIndex);
        Assert.Equal(cash - 10000, PlayerInfo.Instance.cash);
        Assert.Empty(Game.Instance._flock);
        Assert.NotNull(PlayerInfo.Instance.farms[0]);

        Do("tap TownMenu.PlotTapped 5");
        Tap<CraftItem>(c => c.itemID == 0, "Highlight");
        Do("tap CityHallMenu.FarmButtonTapped");
        Assert.Equal(0, PlayerInfo.Instance.currentFarmIndex);
        // Switching back to farm 0 restores its sheep count and costs nothing more.
        Assert.Equal(sheep, Game.Instance._flock.Count);
        Assert.Equal(cash - 10000, PlayerInfo.Instance.cash);
    }

    [Fact]
    public void TradingPostFillsOrderFromWarehouse()
    {
        NewGame();
        // This warehouse is the only building, which is why GetBuildings()[0] is used below.
        AddBuilding(42);
        Do("tap HUD.ShowTown", "tap TownMenu.PlotTapped 6");
        Assert.Equal(3, PlayerInfo.Instance.GetCurrentOrders().Count);
        Do("tap OrderItem[0].Highlight");
        Dictionary<string, object> order = PlayerInfo.Instance.GetCurrentOrders()[0];
        Assert.Contains("You don't have enough items", Do("tap TradingPostMenu.FillOrderButtonTapped", "screen"));
        // The refused order stays in the current orders.
        Assert.Contains(order, PlayerInfo.Instance.GetCurrentOrders());

        // Stores exactly the items and counts the order asks for.
        foreach (Dictionary<string, object> need in (List<object>)order["items"])
            Store(syUtils.GetAsInt(need["id"]), syUtils.GetAsInt(need["count"]));
        int cash = PlayerInfo.Instance.cash, exp = PlayerInfo.Instance.exp;
        Do("tap TradingPostMenu.FillOrderButtonTapped");
        Assert.Equal(cash + syUtils.GetAsInt(order["cash"]), PlayerInfo.Instance.cash);
        Assert.True(PlayerInfo.Instance.exp > exp);
        Assert.DoesNotContain(order, PlayerInfo.Instance.GetCurrentOrders());
        // Filling the order takes every stored item, leaving the warehouse empty.
        Assert.Empty(Game.Instance.GetBuildings()[0].GetComponent<WarehouseBuilding>().GetInventory());
    }
}
