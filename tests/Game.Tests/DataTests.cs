using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>data/ (issue 5): the definitions the server hands out reach InitGameDefinitions and fill every menu that lists them.</summary>
public class DataTests : SceneTest
{
    static Component Menu(string name) { return FarmScene.Canvas.transform.Find(name).GetComponents<Component>().Last(); }

    int Cells<T>(string menu, params string[] taps) where T : Component
    {
        string shown = Do(taps);
        Assert.DoesNotContain("error:", shown);
        Assert.DoesNotContain("nothing to tap", shown);
        return Menu(menu).GetComponentsInChildren<T>().Length;
    }

    Building Add(int type)
    {
        GameObject go = Game.Instance.NewBuildingOfType(type, 1);
        Game.Instance._buildings.Add(go);
        Do("wait 0.1");
        return go.GetComponent<Building>();
    }

    [Fact]
    public void EveryMenuThatListsDefinitionsOpensWithEntries()
    {
        Assert.Equal(5, GameManager.Instance.GetMaxLevel());
        NewGame();
        foreach (string tab in new[] { "buildings", "trees", "bushes", "fences", "misc", "special", "food", "supplies", "boosters", "dogs" })
            Assert.True(Cells<ItemCell>("BuildMenu", "tap HUD.ShowBuildMenu " + tab) > 0, tab);
        Assert.Equal(2, Cells<StoreItemCell>("StoreMenu", "tap BuildMenu.Dismiss", "tap HUD.ShowStore gold"));
        Assert.True(Cells<StoreItemCell>("StoreMenu", "tap StoreMenu.TabPressed crystals") >= 3);
        Assert.Equal(0, Cells<StoreItemCell>("StoreMenu", "tap StoreMenu.TabPressed other", "wait 0.1"));    // the restore button only
        Assert.Equal(4, Cells<StoreItemCell>("BuySheepMenu", "tap StoreMenu.Dismiss", "tap HUD.ShowBuySheepMenu"));
        Assert.True(Cells<QuestItemCell>("QuestMenu", "tap BuySheepMenu.Dismiss", "tap HUD.ShowQuests") > 0);

        ((ToolsMenu)Menu("ToolsMenu")).Show(Add(44));
        Assert.True(Cells<InventoryItem>("ToolsMenu", "wait 0.1") > 0);
        Do("tap ToolsMenu.Dismiss");
        ((NurseryMenu)Menu("NurseryMenu")).Show(Add(45));
        Assert.True(Cells<InventoryItem>("NurseryMenu", "tap NurseryMenu.BoosterSlotTapped 0") >= 5);
        Do("tap NurseryMenu.Dismiss");

        Assert.Equal(3, Cells<TownBuilding>("TownMenu", "tap HUD.ShowTown"));
        Assert.Contains("open ChurchMenu", Do("tap TownMenu.PlotTapped 4", "screen"));
    }
}
