using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The game screen (issue 8): its buttons, taps on the field, placing and moving, items in hand, alerts.</summary>
public class HudTests : SceneTest
{
    /// <summary>
    /// First component of type T on an active object that passes pick, or any when pick is null;
    /// null when none does.
    /// </summary>
    static T Live<T>(Func<T, bool> pick = null) where T : Component =>
        EngineHost.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<T>()).FirstOrDefault(c => pick == null || pick(c));
    static int Index<T>(Func<T, bool> pick) where T : Component =>
        EngineHost.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<T>()).ToList().FindIndex(c => pick(c));
    /// <summary>
    /// Only x and y, as click and drag take them; (600, 1300, 0) gives "600 1300".
    /// </summary>
    static string At(Vector3 p) => p.x + " " + p.y;
    static string At(GameObject g) => At(g.transform.position);

    /// <summary>A new game with the first tutorial text dismissed, once its crystal balance is there.</summary>
    void Start()
    {
        NewGame();
        // Later checks start from this balance of 50, e.g. the crystal label and the rose bush
        // spend.
        RunUntil(() => PlayerInfo.GetCrystalCount() == 50);
        Do("tap TutorialView.Dismiss");
    }

    /// <summary>Buys from the build menu's tab, drags the floating thing to (x, y) and confirms.</summary>
    GameObject Place(string tab, int typeID, float x, float y, bool confirm = true)
    {
        Buy(tab, typeID);
        GameObject placed = Live<DraggingObject>().gameObject;
        Do("drag " + At(placed) + " " + x + " " + y);
        // Without confirm the thing stays floating in Mode_Placing for the caller to cancel.
        if (confirm) Do("tap HUD.ConfirmPlacement");
        return placed;
    }

    void Buy(string tab, int itemID)
    {
        Do("tap HUD.ShowBuildMenu " + tab);
        // Index counts only active objects, so it is taken after the tab is shown and its cells
        // are live.
        Do("tap ItemCell[" + Index<ItemCell>(c => c.itemID == itemID) + "].buyButtonTapped");
    }

    /// <summary>The floating thing moved to a free spot away from the sheep, as a drag would.</summary>
    static GameObject OnAFreeSpot()
    {
        GameObject go = Live<DraggingObject>().gameObject;
        // Tries a grid of 6 columns 96 apart from (300, 1500) until the spot is valid; e.g. i = 7
        // gives (396, 1596). The current spot is tested first and there is no cap on tries.
        for (int i = 0; !Game.Instance.IsPlacementValid(go.GetComponent<GameEntity>()); i++)
            go.transform.position = new Vector3(300 + 96 * (i % 6), 1500 + 96 * (i / 6), 0);
        return go;
    }

    /// <summary>Picks the tool from the tool shed's menu: it goes in hand.</summary>
    void TakeTool(int itemID)
    {
        GameObject shed = Game.Instance._buildings.First(b => b.GetComponent<ToolsBuilding>() != null
            && b.GetComponent<ToolsBuilding>().GetInventory().Any(i => i.typeID == itemID));
        // A previous TakeTool leaves a tool in hand, and the build menu may be open; both are
        // cleared before the shed is clicked.
        Do("tap BuildMenu.Dismiss", "tap HUD.HideActiveItem", "click " + At(shed));
        Do("tap InventoryItem[" + Index<InventoryItem>(i => i.itemTypeID == itemID) + "].Highlight", "tap ToolsMenu.UseButtonTapped");
        Assert.Equal(itemID, Game.Instance.activeItem.typeID);
        // With a tool in hand the mode is Mode_None, so the next click on the field uses the tool.
        Assert.Equal(HUD.InteractionMode.Mode_None, HUD.Instance.interactionMode);
    }

    [Fact]
    public void BuildingsAndDecorationsAreBoughtAndPlaced()
    {
        Start();
        int cash = PlayerInfo.Instance.cash;
        GameObject shed = Place("buildings", 40, 600, 1300);
        Assert.Equal(40, Game.Instance._buildings.Single().GetComponent<Building>().typeID);
        // The shearing shed (40) costs 300 coins.
        Assert.Equal(cash - 300, PlayerInfo.Instance.cash);
        Assert.Equal(HUD.InteractionMode.Mode_Normal, HUD.Instance.interactionMode);
        Assert.DoesNotContain("placementPanel", Do("screen"));
        // On the shed's spot confirm is refused and the new shed stays under the finger.
        Place("buildings", 40, 600, 1300);
        Assert.Contains("placementPanel", Do("screen"));
        Assert.Equal(HUD.InteractionMode.Mode_Placing, HUD.Instance.interactionMode);
        Assert.Single(Game.Instance._buildings);
        // Leaves placing mode so the next Place starts from the build menu.
        Do("tap HUD.CancelPlacement");

        // Cancelled: nothing placed, nothing paid.
        GameObject barn = Place("buildings", 1, 1400, 1300, false);
        // The wait lets a destroy take effect at the end of the frame before the check.
        Do("tap HUD.CancelPlacement", "wait 0.1");
        // A cancelled object is either destroyed, which Unity's overloaded null check reports, or
        // left inactive; either passes.
        Assert.False(barn != null && barn.activeInHierarchy);
        Assert.Single(Game.Instance._buildings);
        Assert.Equal(cash - 300, PlayerInfo.Instance.cash);

        int decorations = Game.Instance._decorations.Count;
        Do("tap HUD.ShowBuildMenu trees");
        // Whatever decoration the trees tab lists first, so the test needs no decoration ID.
        int decoration = Live<ItemCell>().itemID;
        Place("trees", decoration, 1400, 800);
        Assert.Equal(decorations + 1, Game.Instance._decorations.Count);

        // A rose bush's crystals are spent on confirm; refused by the server (spent elsewhere meanwhile), it isn't placed.
        RunUntil(() => PlayerInfo.GetCrystalCount() == 50);
        Buy("special", 122);
        GameObject rose = OnAFreeSpot();
        // Spends 45 of the 50 crystals on the server alone, so the client still offers the rose
        // bush and the server refuses the spend on confirm.
        Server.Call("/crystals/spend", "{\"uid\":\"" + PlayerInfo.Instance.uid + "\",\"amount\":45}");
        Do("tap HUD.ConfirmPlacement");
        // The refusal comes with the server's answer, so the test waits for the alert rather than
        // checking at once.
        RunUntil(() => Do("screen").Contains("You don't have enough crystals"));
        Assert.False(rose != null && rose.activeInHierarchy);
        Assert.Equal(decorations + 1, Game.Instance._decorations.Count);
    }

    [Fact]
    public void TappedBuildingIsMovedRotatedUpgradedHurriedAndBulldozed()
    {
        Start();
        GameObject store = Place("buildings", 42, 1400, 1300);
        Assert.Contains("open BuildingMenu", Do("click " + At(store), "screen"));
        Do("tap BuildingMenu.buttonTapped move");
        Assert.Equal(HUD.InteractionMode.Mode_MoveBuilding, HUD.Instance.interactionMode);
        Do("drag " + At(store) + " 1500 900", "tap HUD.ConfirmPlacement");
        Assert.Equal(new Vector3(1500, 900, 0), store.transform.position);

        Building building = store.GetComponent<Building>();
        // The menu is opened again for each action.
        Do("click " + At(store), "tap BuildingMenu.buttonTapped rotate");
        Assert.Equal(Building.BuildRotation.Rotate_R, building._rotate);

        Do("click " + At(store), "tap BuildingMenu.UpgradeButtonTapped");
        // The upgrade must be underway before it can be hurried.
        RunUntil(() => building.buildStatus == GameEntity.BuildStatus.BuildStatus_Building);
        Do("click " + At(store), "tap BuildingMenu.HurryUpgradeButtonTapped", "tap CustomAlert.Confirm");
        RunUntil(() => building.level == 2);

        Do("click " + At(store), "tap BuildingMenu.buttonTapped bulldoze", "tap CustomAlert.Confirm");
        Assert.Empty(Game.Instance._buildings);
    }

    [Fact]
    public void TappedSheepShowsItsDetailToRenameHealAndSell()
    {
        Start();
        GameObject shed = Place("buildings", 44, 1400, 1300);
        Buy("supplies", 35);
        Sheep sheep = Game.Instance._flock[0].GetComponent<Sheep>();
        Assert.Contains("open SheepDetail", Do("tap BuildMenu.Dismiss", "click " + At(sheep.gameObject), "screen"));
        Live<SheepDetail>().nameField.text = "Dolly";
        Do("tap SheepDetail.UpdateName");
        Assert.Equal("Dolly", sheep._name);

        sheep.BecomeSick();
        Do("tap SheepDetail.UseMedicine");
        Assert.False(sheep.isSick);
        // One dose leaves 2 in the shed's single stack.
        Assert.Equal(2, shed.GetComponent<ToolsBuilding>().GetInventory().Single().value);

        Do("tap HUD.HideActiveItem");
        // Read before the sale, which removes the sheep.
        int cash = PlayerInfo.Instance.cash, value = sheep.GetValue();
        string screen = Do("tap SheepDetail.Sell", "tap CustomAlert.Confirm", "screen");
        Assert.DoesNotContain("open SheepDetail", screen);
        Assert.Empty(Game.Instance._flock);
        Assert.Equal(cash + value, PlayerInfo.Instance.cash);
    }

    [Fact]
    public void TappedDogShowsItsDetail()
    {
        Start();
        Buy("dogs", 115);
        Dog dog = Game.Instance._dogs.Single().GetComponent<Dog>();
        Assert.Contains("open DogDetail", Do("wait 0.2", "click " + At(dog.gameObject), "screen"));
        Assert.DoesNotContain("open DogDetail", Do("tap HUD.HideDogDetailView", "screen"));
    }

    [Fact]
    public void ToolsFromTheShedAreUsedOnGrassSheepDecorationsAndWolves()
    {
        Start();
        Place("buildings", 44, 1400, 1300);
        Do("tap HUD.ShowBuildMenu trees");
        Place("trees", Live<ItemCell>().itemID, 700, 1300);
        foreach (int tool in new[] { 2, 34, 32, 36, 105 }) Buy("supplies", tool);

        TakeTool(2);
        Do("click 700 700");
        // One use on grass leaves 9 in the watering can.
        Assert.Equal(9, Game.Instance.activeItem.value);

        TakeTool(34);
        Sheep sheep = Game.Instance._flock[0].GetComponent<Sheep>();
        sheep.dirtiness = 50;
        Do("click " + At(sheep.gameObject));
        Assert.Equal(0, sheep.dirtiness);

        TakeTool(32);
        Do("click " + At(Game.Instance._decorations[0]));
        Assert.Equal(HUD.InteractionMode.Mode_MoveBuilding, HUD.Instance.interactionMode);
        Do("tap HUD.CancelPlacement");    // the tree keeps its spot in pathing
        Assert.Same(Game.Instance._decorations[0], Grass.Instance.Pathing.FindNodeAt(Game.Instance._decorations[0].transform.position).occupier);

        Grass.Instance.Pathing.InsertSheep(sheep.gameObject, sheep.transform.position);    // the wolf finds it (else it leaves at once)
        Game.Instance.SpawnWolf();
        Assert.Contains("wolfAlertButton", Do("screen"));
        float x = Camera.main.transform.position.x;
        Do("tap HUD.WolfAlertTapped");    // the view glides toward the wolf at the left edge, as far as the field lets it
        RunUntil(() => Camera.main.GetComponent<CameraMovement>()._targetReached);
        // The view must have moved more than 300 to the left.
        Assert.True(Camera.main.transform.position.x < x - 300);
        TakeTool(36);
        Do("click " + At(Game.Instance._wolves[0]));
        Assert.Equal(2, Game.Instance.activeItem.value);

        // The ice melter melts a snow decoration, and does nothing on grass or another decoration.
        Buy("misc", 157);
        GameObject snow = OnAFreeSpot();
        Do("tap HUD.ConfirmPlacement");
        int decorations = Game.Instance._decorations.Count;
        TakeTool(105);
        Do("click 700 700", "click " + At(Game.Instance._decorations[0]));
        Assert.Equal(decorations, Game.Instance._decorations.Count);
        // The wait lets the melted decoration be removed.
        Do("click " + At(snow), "wait 0.1");
        Assert.Equal(decorations - 1, Game.Instance._decorations.Count);
        Assert.DoesNotContain(snow, Game.Instance._decorations);
        Do("tap HUD.HideActiveItem");
        Assert.Equal(HUD.InteractionMode.Mode_Normal, HUD.Instance.interactionMode);
    }

    [Fact]
    public void DroppedWoolIsCollectedIntoTheWarehouse()
    {
        Start();
        GameObject shed = Place("buildings", 40, 600, 1300);
        GameObject store = Place("buildings", 42, 1400, 1300);
        Sheep sheep = Game.Instance._flock[0].GetComponent<Sheep>();
        // Gives the sheep wool before it goes into the shed.
        sheep.wooliness = 5;
        shed.GetComponent<ShearBuilding>().AddSheep(sheep);
        Do("click " + At(shed), "tap JobItemCell[0].HurryButtonTapped", "tap ShearMenu.Dismiss");
        RunUntil(() => shed.GetComponent<ShearBuilding>().GetFinishedJobs().Count > 0);
        // Clicking the shed with a finished job drops the wool on the field.
        Do("click " + At(shed));
        // The dropped wool is the live Item with a 2D box collider.
        Item wool = Live<Item>(i => i.GetComponent<BoxCollider2D>() != null);
        // Three seconds for the wool to reach the warehouse.
        Do("click " + At(wool.gameObject), "wait 3");
        Assert.Equal(wool.typeID, store.GetComponent<WarehouseBuilding>().GetInventory().Single().typeID);
    }

    [Fact]
    public void EveryMenuOpensFromItsButton()
    {
        Start();
        var buttons = new[] {
            ("ShowStore gold", "StoreMenu"), ("ShowStore crystals", "StoreMenu"), ("ShowBuySheepMenu", "BuySheepMenu"),
            ("ShowInbox", "InboxMenu"), ("ShowQuests", "QuestMenu"), ("ShowSocial", "SocialMenu"), ("ShowFriends", "FriendsMenu"),
            ("ShowSettings", "settingsPanel"), ("ShowAbout", "AboutMenu"), ("ShowTown", "TownMenu") };
        foreach (var (handler, panel) in buttons)
            Assert.Contains(panel, Do("tap HUD." + handler, "screen"));
        Assert.DoesNotContain("AboutMenu", Do("tap AboutMenu.DismissAbout", "screen"));
        Do("tap HUD.ShowBuildMenu buildings");
        // isHidden false on the animator means the build menu is showing.
        Assert.False(Live<BuildMenu>().GetComponent<Animator>().GetBool("isHidden"));
        bool shown = HUD.Instance.buttonPanel.activeSelf;
        Do("tap HUD.ToggleMenu");
        // ToggleMenu flips the panel either way, so only the change is checked.
        Assert.NotEqual(shown, HUD.Instance.buttonPanel.activeSelf);
    }

    [Fact]
    public void NotEnoughCoinsOrCrystalsOffersTheStore()
    {
        Start();
        PlayerInfo.Instance.cash = 0;
        Buy("buildings", 40);
        Assert.Contains("You don't have enough coins", Do("screen"));
        Assert.Contains("open StoreMenu", Do("tap CustomAlert.Confirm", "screen"));
        // The new account holds 50 crystals; the youth potion costs 1000.
        Do("tap StoreMenu.Dismiss");
        Buy("supplies", 73);
        Assert.Contains("You don't have enough crystals", Do("screen"));
        Assert.Contains("open StoreMenu", Do("tap CustomAlert.Confirm", "screen"));
    }

    [Fact]
    public void CoinsAndCrystalsShowAndFollowTheBalance()
    {
        Start();
        int cash = PlayerInfo.Instance.cash;
        // The wait lets the labels catch up with the balance.
        string screen = Do("wait 0.1", "screen");
        Assert.Contains("cashLabel: " + cash, screen);
        Assert.Contains("crystalsLabel: 50", screen);
        Do("tap HUD.ShowBuySheepMenu", "tap StoreItemCell[0].buyButtonTapped", "tap CustomAlert.Confirm");
        Do("tap HUD.ShowBuySheepMenu", "tap StoreItemCell[1].buyButtonTapped");
        RunUntil(() => PlayerInfo.GetCrystalCount() == 45);
        screen = Do("wait 0.1", "screen");
        // The first sheep cost 100 coins and the second 5 crystals.
        Assert.Contains("cashLabel: " + (cash - 100), screen);
        Assert.Contains("crystalsLabel: 45", screen);
    }

    [Fact]
    public void MessagesShowAndGo()
    {
        Start();
        HUD.Instance.DisplayMessage("Hello farmer");
        Assert.Contains("messageLabel: Hello farmer", Do("wait 1", "screen"));
        // Shown after 1 s, gone 2 s later.
        Assert.DoesNotContain("Hello farmer", Do("wait 2", "screen"));
        // The about screen's links float up as text at the screen centre.
        Assert.Contains("messageLabel: http://example.org", Do("tap HUD.ShowAbout", "tap AboutMenu.OpenURL http://example.org", "screen"));
    }
}
