/*
 * Starts a new game from the start's scene, places buildings through StartUnitPlacement and the
 * HUD's confirm, and drags sheep onto them. Each drag starts at a point where the sheep is the
 * first thing hit. Timed jobs are finished by raising the server clock, then the tests check sheep
 * flags, build status, warehouse inventory, cash and crystals, and the alert text returned by the
 * "screen" command. Crystal balances are awaited with RunUntil rather than read at once. Index and
 * Flock read the live scene, so their results match the scene at the moment they are called.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The farm buildings' jobs and buying sheep, from the start's scene: sheep dragged onto buildings.</summary>
public class BuildingTests : SceneTest
{
    /// <summary>A building placed as the build menu places it: floated, moved to a free spot away from the first
    /// sheep in the middle, confirmed.</summary>
    T Build<T>(int typeID, int level = 1) where T : Building
    {
        GameObject go = Game.Instance.StartUnitPlacement(typeID, level);
        // The loop runs at least once (i == 0), placing at 500,760 and then walking a grid seven
        // columns wide at 160-unit steps, e.g. i = 8 gives 660,920, until the placement is valid.
        for (int i = 0; i == 0 || !Game.Instance.IsPlacementValid(go.GetComponent<GameEntity>()); i++)
            go.transform.position = new Vector3(500 + 160 * (i % 7), 760 + 160 * (i / 7), 0);
        Do("wait 0.1", "tap HUD.ConfirmPlacement");
        Assert.Contains(go, Game.Instance._buildings);
        return go.GetComponent<T>();
    }

    static string At(Vector3 p) { return string.Format(CultureInfo.InvariantCulture, "{0} {1}", p.x, p.y); }

    /// <summary>A finger on the sheep (where it is on top) drags it there and lets go.</summary>
    string DragSheep(Sheep sheep, Vector3 to)
    {
        Bounds b = sheep.GetComponent<BoxCollider2D>().bounds;
        // 64 points on an 8×8 grid, 8 units apart and starting 4 in from the collider's corner,
        // are tried; the first whose first ray hit is this sheep is used, so an overlapping
        // collider cannot take the drag.
        Vector3 from = Enumerable.Range(0, 64).Select(i => b.min + new Vector3(4 + 8 * (i % 8), 4 + 8 * (i / 8), 0))
            .First(p => Physics2D.GetRayIntersectionAll(new Ray(p, new Vector3(0, 0, 1)))[0].collider.gameObject == sheep.gameObject);
        return Do("drag " + At(from) + " " + At(to), "screen");
    }

    /// <summary>Let go on the middle of the building.</summary>
    string DropOn(Sheep sheep, Building building)
    {
        // Released at the building collider's centre.
        return DragSheep(sheep, building.GetComponent<BoxCollider2D>().bounds.center);
    }

    string Click(Component c) { return Do("click " + At(c.GetComponent<BoxCollider2D>().bounds.center), "screen"); }

    /// <summary>The clock moves on (the buildings' jobs run on the server's clock).</summary>
    void Later(ulong seconds)
    {
        // The building timers read the server clock; half a second of running lets them see the
        // new time.
        Game.Instance.serverTimeStamp += seconds;
        EngineHost.Run(0.5f);
    }

    /// <summary>The index `tap Type[i]` gives the live cell that matches.</summary>
    static int Index<T>(Func<T, bool> match) where T : Component
    {
        // -1 when no live cell matches.
        return EngineHost.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<T>()).ToList().FindIndex(c => match(c));
    }

    Sheep[] Flock() { return Game.Instance._flock.Select(s => s.GetComponent<Sheep>()).ToArray(); }

    Sheep[] BuySheep(int cell)
    {
        Do("tap HUD.ShowBuySheepMenu", "tap StoreItemCell[" + cell + "].buyButtonTapped");
        return Flock();
    }

    [Fact]
    public void BuySheepWithCoinsAndCrystals()
    {
        NewGame();
        // The balance must first read 50 so later crystal checks start from a known value.
        RunUntil(() => PlayerInfo.GetCrystalCount() == 50);
        int cash = PlayerInfo.Instance.cash;
        Assert.Equal(2, BuySheep(0).Length);
        // Store cell 0 costs 100 coins.
        Assert.Equal(cash - 100, PlayerInfo.Instance.cash);
        Assert.Contains("Well done! You've added a sheep to your flock!", Do("screen"));

        BuySheep(1);
        RunUntil(() => Flock().Length == 3);
        // Cell 1 gives a ewe for 5 crystals, 50 down to 45.
        Assert.Equal(SheepGender.Gender_Female, Flock()[2].gender);
        RunUntil(() => PlayerInfo.GetCrystalCount() == 45);   // a balance asked before the spend may answer after it

        BuySheep(3);    // the golden sheep costs 500 crystals
        // A second passes before the refusal is read from the screen, and the flock stays at
        // three.
        Assert.Contains("You don't have enough crystals", Do("wait 1", "screen"));
        Assert.Equal(3, Flock().Length);
    }

    [Fact]
    public void ShearingShedShearsGrownWoolIntoTheWarehouse()
    {
        NewGame();
        WarehouseBuilding warehouse = Build<WarehouseBuilding>(42);
        ShearBuilding shed = Build<ShearBuilding>(40);
        Sheep sheep = Flock()[0];
        Assert.Equal(5, sheep.wooliness);    // a new sheep's wool grows at once
        DropOn(sheep, shed);
        Assert.True(sheep.isInBuilding);
        // Twenty seconds on the server clock finish the shearing.
        Later(20);
        Assert.Equal(GameEntity.BuildStatus.BuildStatus_ShearingDone, shed.buildStatus);

        // Tapping the finished shed lets the sheep out with less wool, and a wool item of type 1
        // appears under "Items"; tapping that item moves it into the warehouse.
        Click(shed);
        Assert.False(sheep.isInBuilding);
        Assert.True(sheep.wooliness < 5);
        Assert.Contains("Wait until wool is fully grown before shearing", DropOn(sheep, shed));
        Assert.False(sheep.isInBuilding);

        Item wool = GameObject.Find("Items").GetComponentsInChildren<Item>().Single();
        Assert.Equal(1, wool.typeID);
        Click(wool);
        Assert.Equal(1, warehouse.GetInventory().Single().typeID);
    }

    [Fact]
    public void BathWashesADirtySheepAndBarnRestsATiredOne()
    {
        NewGame();
        BathBuilding bath = Build<BathBuilding>(43);
        BarnBuilding barn = Build<BarnBuilding>(1);
        Sheep sheep = Flock()[0];
        sheep.dirtiness = 80;    // as walking, rain or a wolf leaves it
        DropOn(sheep, bath);
        Assert.True(sheep.isInBuilding);
        // Thirty seconds in the bath leave the sheep clean, after which a new bath is refused.
        Later(30);
        Assert.False(sheep.isInBuilding);
        Assert.Equal(0, sheep.dirtiness);
        Assert.Contains("This sheep doesn't need a bath.", DropOn(sheep, bath));

        sheep.tireness = 80;     // as walking leaves it
        DropOn(sheep, barn);
        Assert.True(sheep.isInBuilding);
        // Thirty seconds in the barn take tireness below 1.
        Later(30);
        Assert.False(sheep.isInBuilding);
        Assert.True(sheep.tireness < 1);
    }

    [Fact]
    public void NurseryBreedsAPairWithABoosterAndAPaidHurry()
    {
        NewGame();
        RunUntil(() => PlayerInfo.GetCrystalCount() == 50);
        BuySheep(0);
        Sheep[] flock = BuySheep(2);    // the ram: now two rams and a ewe
        Sheep ewe = flock.Single(s => s.gender == SheepGender.Gender_Female);
        Sheep[] rams = flock.Where(s => s.gender == SheepGender.Gender_Male).ToArray();
        // Two of the flock are moved up to y 1250 before the warehouse and nursery are placed.
        DragSheep(flock[2], new Vector3(900, 1250, 0));
        DragSheep(flock[1], new Vector3(1250, 1250, 0));
        WarehouseBuilding warehouse = Build<WarehouseBuilding>(42);
        NurseryBuilding nursery = Build<NurseryBuilding>(45, 2);    // a booster slot from level 2

        Click(nursery);
        // After this first selection the warehouse holds one item of type 111; the second
        // selection puts 111 in booster slot 0 and empties the warehouse.
        Do("tap NurseryMenu.BoosterSlotTapped 0", "tap InventoryItem[3].Highlight", "tap NurseryMenu.SelectButtonTapped");
        Assert.Equal(111, warehouse.GetInventory().Single().typeID);
        Do("tap InventoryItem[3].Highlight", "tap NurseryMenu.SelectButtonTapped", "tap NurseryMenu.Dismiss");
        Assert.Equal(111, nursery.GetBoosterSlots()[0]);
        Assert.Empty(warehouse.GetInventory());
        for (int i = 0; i < 10; i++) Item.CreateAndStoreNewItem(109);    // cleared while the warehouse is full, it stays
        Click(nursery);
        // Taking the booster out while the warehouse holds ten items is refused, and the slot
        // keeps 111.
        Assert.Contains("You don't have enough space in your warehouse", Do("tap NurseryMenu.BoosterSlotTapped 0", "tap InventoryItem[0].Highlight", "tap NurseryMenu.SelectButtonTapped", "screen"));
        Assert.Equal(111, nursery.GetBoosterSlots()[0]);
        Do("tap CustomAlert.Confirm", "tap NurseryMenu.Dismiss");

        DropOn(rams[0], nursery);
        // A ram alone in the nursery turns away a second ram; a ewe then starts breeding.
        Assert.Contains("A female sheep is needed here", DropOn(rams[1], nursery));
        Assert.False(rams[1].isInBuilding);
        DropOn(ewe, nursery);
        Assert.Equal(GameEntity.BuildStatus.BuildStatus_Breeding, nursery.buildStatus);
        DropOn(rams[1], nursery);    // one pair at a time
        Assert.False(rams[1].isInBuilding);

        // A full breeding run is 3 × 3600 = 10800 seconds, so this leaves 630.
        Later(3 * 3600 - 630);    // 10 minutes and a half left: 10 crystals
        Click(nursery);
        Assert.Contains("Hurry! 10", Do("tap NurseryMenu.HurryJob", "screen"));
        RunUntil(() => PlayerInfo.GetCrystalCount() == 40);
        // The lamb is the fourth flock member; collecting it costs nothing more, leaving 40
        // crystals, and both parents are let out.
        Assert.Contains("The mating was successful!", Click(nursery));    // the lamb is collected
        Assert.True(Flock()[3].isBaby);
        Assert.Equal(40, PlayerInfo.GetCrystalCount());
        Assert.False(ewe.isInBuilding || rams[0].isInBuilding);
    }

    [Fact]
    public void NurseryLetsOutEverySheepItHolds()
    {
        NewGame();
        RunUntil(() => PlayerInfo.GetCrystalCount() == 50);
        BuySheep(0);
        Sheep[] flock = BuySheep(2);
        Sheep ewe = flock.Single(s => s.gender == SheepGender.Gender_Female);
        Sheep[] rams = flock.Where(s => s.gender == SheepGender.Gender_Male).ToArray();
        DragSheep(flock[2], new Vector3(900, 1250, 0));
        DragSheep(flock[1], new Vector3(1250, 1250, 0));
        NurseryBuilding nursery = Build<NurseryBuilding>(45);

        DropOn(ewe, nursery);    // waiting for a ram
        Click(nursery);
        // Upgrading is refused while the ewe is inside; bulldozing lets her out.
        Assert.Contains("Can't upgrade while building is in use", Do("tap NurseryMenu.UpgradeButtonTapped", "screen"));
        Do("tap NurseryMenu.BulldozeBuilding");    // confirmed
        Assert.False(ewe.isInBuilding);

        nursery = Build<NurseryBuilding>(45);
        DropOn(rams[0], nursery);
        nursery.buildStatus = GameEntity.BuildStatus.BuildStatus_MaleNeeded;    // as games saved when a ram asked for a ram
        DropOn(rams[1], nursery);
        // After a full three hours, tapping the nursery lets out both rams.
        Later(3 * 3600);
        Click(nursery);
        Assert.False(rams[0].isInBuilding || rams[1].isInBuilding);
    }

    [Fact]
    public void ABuildingIsTappedAnywhereOnItsSprite()
    {
        NewGame();
        Bounds sprite = Build<WarehouseBuilding>(42).GetComponent<SpriteRenderer>().bounds;
        // The click lands a quarter of the sprite's size in from its lower corner, away from the
        // centre, and still opens the building menu.
        Assert.Contains("open BuildingMenu", Do("click " + At(sprite.min + sprite.extents / 2), "screen"));
    }

    [Fact]
    public void ToolShedListsItsToolsAndOneIsUsed()
    {
        NewGame();
        ToolsBuilding shed = Build<ToolsBuilding>(44);
        Do("tap HUD.ShowBuildMenu supplies");
        // Item 2 from the supplies tab goes into the tool shed as a watering can with 10 uses.
        Do("tap ItemCell[" + Index<ItemCell>(c => c.itemID == 2) + "].buyButtonTapped");
        Item can = shed.GetInventory().Single();
        Assert.Equal(2, can.typeID);
        string screen = Click(shed);
        Assert.Contains("open ToolsMenu", screen);
        Assert.Contains("valueLabel: 10 uses", screen);

        Assert.Contains("Watering Can - Waters grass.", Do("tap InventoryItem[0].Highlight", "screen"));
        Do("tap ToolsMenu.UseButtonTapped");
        Assert.Same(can, Game.Instance.activeItem);
        // Searches a 20×10 grid of points 64 apart from 480,720 for one where every ray hit is a
        // grass patch, so the click falls on bare grass.
        Vector3 grass = Enumerable.Range(0, 200).Select(i => new Vector3(480 + 64 * (i % 20), 720 + 64 * (i / 20), 0))
            .First(p => Physics2D.GetRayIntersectionAll(new Ray(p, new Vector3(0, 0, 1))).All(h => h.collider.GetComponent<GrassPatch>() != null));
        Do("click " + At(grass));
        // Watering spends one of the can's ten uses.
        Assert.Equal(9, can.value);
    }

    [Fact]
    public void WarehouseStoresSellsAndRefusesWhenFull()
    {
        NewGame();
        WarehouseBuilding warehouse = Build<WarehouseBuilding>(42);
        Do("tap HUD.ShowBuildMenu boosters");
        string buy = "tap ItemCell[" + Index<ItemCell>(c => c.itemID == 109) + "].buyButtonTapped";
        // Ten boosters fill the warehouse, and an eleventh is refused.
        for (int i = 0; i < 10; i++) Do(buy);
        Assert.Equal(10, warehouse.GetInventory().Count);
        Assert.Contains("You don't have enough space in your warehouse", Do(buy, "screen"));
        Assert.Equal(10, warehouse.GetInventory().Count);

        int cash = PlayerInfo.Instance.cash;
        Item booster = warehouse.GetInventory()[0];
        Game.Instance.SellItem(booster, true);    // no screen in src sells from the warehouse
        Assert.Equal(9, warehouse.GetInventory().Count);
        // Selling adds the booster's value to cash and frees one place.
        Assert.Equal(cash + booster.value, PlayerInfo.Instance.cash);
    }
}
