/*
 * Checks the quest manager and tutorial, partly through the scene and partly with direct Notify
 * calls, against the quest chain in the summary. The helpers do the player's actions through
 * commands. NameTheSheep clicks the first sheep and reports whether the name field was already
 * open. BuildShed buys and drags a shed. BuySheep buys from the first store cell. PastTheTutorial
 * chains the two tutorial steps. Active lists quest ids sorted so they can be compared as arrays.
 * Progress reads one active quest's count.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Type = QuestManager.QuestRequireType;

/// <summary>Quests and the tutorial (issue 9), with the quests of data/definitions/quests.json: the tutorial
/// names a sheep (1) then buys one (2); then 3 build a shearing shed, 4 shear 2 sheep (after 3), 5 shed at level 2
/// (after 3, from player level 2), 6 accept a gift, 7 visit a friend, 8 pray, 9 earn 500 gold.</summary>
public class QuestTests : SceneTest
{
    static QuestManager Quests => QuestManager.Instance;
    /// <summary>
    /// Sorted so the comparisons do not depend on the manager's order.
    /// </summary>
    static int[] Active => Quests.GetActiveQuests().Select(q => q.questID).OrderBy(id => id).ToArray();
    static bool Done(int id) => Quests.IsCompleted(id);
    /// <summary>
    /// Single fails if the quest is not active, including once it is completed.
    /// </summary>
    static int Progress(int id) => Quests.GetActiveQuests().Single(q => q.questID == id).progress;
    /// <summary>
    /// Counts only components on active objects, the numbering that `tap Type[i]` uses.
    /// </summary>
    static int Index<T>(Func<T, bool> pick) where T : Component =>
        EngineHost.Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<T>()).ToList().FindIndex(c => pick(c));

    /// <summary>Taps the first sheep and names it; true when its detail came up with the name field open.</summary>
    bool NameTheSheep()
    {
        Vector3 at = Game.Instance._flock[0].transform.position;
        // Clicks the screen at the first sheep's position to open its detail.
        Do("click " + at.x + " " + at.y);
        InputField field = FarmScene.Canvas.GetComponentInChildren<SheepDetail>().nameField;
        // The flag is read before the name is typed, to show whether the field opened on its own.
        bool shown = field.gameObject.activeInHierarchy;
        field.text = "Dolly";
        Do("tap SheepDetail.UpdateName", "tap HUD.HideSheepDetailView");
        return shown;
    }

    /// <summary>A shearing shed bought from the build menu and placed.</summary>
    void BuildShed()
    {
        Do("tap HUD.ShowBuildMenu buildings");
        Do("tap ItemCell[" + Index<ItemCell>(c => c.itemID == 40) + "].buyButtonTapped");
        Vector3 at = EngineHost.Objects.Single(o => o.GetComponent<DraggingObject>() != null).transform.position;
        // Drags the placing object from its position to 600 1300, then confirms the placement.
        Do("drag " + at.x + " " + at.y + " 600 1300", "tap HUD.ConfirmPlacement");
    }

    void BuySheep() => Do("tap HUD.ShowBuySheepMenu", "tap StoreItemCell[0].buyButtonTapped", "tap CustomAlert.Confirm");

    /// <summary>A new game with its tutorial done through the scene.</summary>
    void PastTheTutorial()
    {
        NewGame();
        NameTheSheep();
        BuySheep();
        Assert.False(Quests.IsTutorialMode());
    }

    [Fact]
    public void NewGameRunsTheTutorialChainStepByStep()
    {
        NewGame();
        Assert.True(Quests.IsTutorialMode());
        Assert.Equal(Type.QuestRequirement_NameSheep, Quests.GetTutorialRequireType());
        // Only the naming quest is active while the tutorial runs.
        Assert.Equal(new[] { 1 }, Active);
        Assert.NotNull(Game.Instance._flock[0].transform.Find("TutorialArrow(Clone)"));

        // Buying a sheep is the next step, not this one: it completes nothing.
        BuySheep();
        Assert.False(Done(1) || Done(2));
        Assert.Equal(Type.QuestRequirement_NameSheep, Quests.GetTutorialRequireType());

        // The name step opens the name field by itself.
        Assert.True(NameTheSheep());
        Assert.True(Done(1));
        Assert.Equal(Type.QuestRequirement_BuySheep, Quests.GetTutorialRequireType());
        // After naming, the tutorial points at buying item 1, with the store arrow shown and the
        // sheep's arrow removed.
        Assert.Equal(1, Quests.GetTutorialBuildItemID());
        string screen = Do("screen");
        Assert.Contains("What a lovely name!", screen);
        Assert.Contains("buySheepArrow", screen);
        Assert.Null(Game.Instance._flock[0].transform.Find("TutorialArrow(Clone)"));

        BuySheep();
        Assert.True(Done(2));
        Assert.False(Quests.IsTutorialMode());
        Assert.DoesNotContain("buySheepArrow", Do("screen"));
        // The chain's first quests open after the tutorial; 4 and 5 wait for 3.
        Assert.Equal(new[] { 3, 6, 7, 8, 9 }, Active);
    }

    [Fact]
    public void TutorialTextPopsUpForEachStepAndGoesWhenDismissed()
    {
        NewGame();
        Assert.Contains("textLabel: Tap your sheep and give it a name!", Do("screen"));
        // Dismissing the text box closes it for the current step.
        Assert.DoesNotContain("open TutorialView", Do("tap TutorialView.Dismiss", "screen"));
        NameTheSheep();
        Assert.Contains("textLabel: Buy another sheep from the sheep store.", Do("screen"));
        // After the last step the box closes.
        BuySheep();
        Assert.DoesNotContain("open TutorialView", Do("screen"));
    }

    [Fact]
    public void ProgressCountsFinishedQuestShowsInTheMenuAndItsRewardIsCollected()
    {
        PastTheTutorial();
        Sheep sheep = Game.Instance._flock[1].GetComponent<Sheep>();
        int value = sheep.GetValue();
        Vector3 at = sheep.transform.position;
        // Selling the second sheep earns its value, which counts toward quest 9's 500.
        Do("click " + at.x + " " + at.y, "tap SheepDetail.Sell", "tap CustomAlert.Confirm");
        Assert.Equal(value, Progress(9));
        Assert.Contains("progressLabel: " + value + "/500", Do("tap HUD.ShowQuests", "screen", "tap QuestMenu.Dismiss"));

        // Building the shed completes quest 3 and shows its completion view.
        BuildShed();
        string screen = Do("screen");
        Assert.Contains("titleLabel: Quest Completed", screen);
        Assert.Contains("progressLabel: Completed!", screen);
        Assert.Contains("titleLabel: Build a shearing shed.", screen);

        int cell = Index<QuestItemCell>(c => c._questID == 3);
        Do("tap QuestItemCell[" + cell + "].Highlight");
        Assert.Contains("titleLabel: Now your sheep can be sheared.", Do("screen"));
        // Collecting marks the reward as collected, and the save file records it.
        Do("tap QuestItemCell[" + cell + "].CollectButtonTapped");
        Assert.True(Quests.GetCompletedQuests().Single(q => q.questID == 3).rewardCollected);
        string save = File.ReadAllText(Path.Combine(Application.persistentDataPath, PlayerInfo.Instance.uid + ".sav"));
        Assert.Contains("{\"id\":3,\"collected\":true}", save);
    }

    [Fact]
    public void QuestRewardsGiveExpLevelUpAndAchievements()
    {
        var log = new StringWriter();
        TextWriter was = Console.Out;
        Console.SetOut(log);
        // Console output is captured only during the tutorial, and the original writer is restored
        // even if it throws.
        try { PastTheTutorial(); }
        finally { Console.SetOut(was); }
        Assert.Contains("ReportProgress ACHIEVEMENT_ID_QUEST_2", log.ToString());
        Assert.Equal(10, PlayerInfo.Instance.exp);
        Assert.Equal(1, PlayerInfo.Instance.level);

        BuildShed();
        Assert.Equal(20, PlayerInfo.Instance.exp);
        // The shed quest adds 10 exp, reaching level 2, which also opens quest 5.
        Assert.Equal(2, PlayerInfo.Instance.level);
        string screen = Do("tap QuestMenu.Dismiss", "screen");
        Assert.Contains("You've reached level 2! Now you can build: ", screen);
        Assert.Contains("Bath House", screen);
        Assert.Contains(5, Active);
    }

    [Fact]
    public void QuestStateSurvivesSaveAndLoad()
    {
        PastTheTutorial();
        Quests.Notify(Type.QuestRequirement_EarnMoney, 0, 100);
        // Collecting gift 27 completes quest 6.
        Quests.Notify(Type.QuestRequirement_CollectGift, 27, 1);
        Quests.GetCompletedQuests().Single(q => q.questID == 6).rewardCollected = true;
        Do("quit");
        // A new process loads the save that quit wrote.
        Restart();
        Do("tap MainMenu.NewGameButtonTapped");
        RunUntil(() => Game.Instance.isInitialized);
        Assert.Equal(new[] { 1, 2, 6 }, Quests.GetCompletedQuests().Select(q => q.questID));
        Assert.Equal(new[] { false, false, true }, Quests.GetCompletedQuests().Select(q => q.rewardCollected));
        Assert.False(Quests.IsTutorialMode());
        Assert.Equal(100, Progress(9));
        // 15 is the tutorial's 10 plus the 5 that came with quest 6, kept across the restart.
        Assert.Equal(15, PlayerInfo.Instance.exp);
    }

    [Fact]
    public void DuringTheTutorialOtherQuestsWait()
    {
        NewGame();
        // During the tutorial, only a notify matching the current step counts.
        Quests.Notify(Type.QuestRequirement_EarnMoney, 0, 600);
        Quests.Notify(Type.QuestRequirement_BuySheep, 1, 1);
        Assert.Empty(Quests.GetCompletedQuests());
        Quests.Notify(Type.QuestRequirement_NameSheep, 1, 1);
        // After naming, buying item 2 does not match the step's item 1, so only quest 2 stays
        // active.
        Quests.Notify(Type.QuestRequirement_BuySheep, 2, 1);
        Assert.Equal(new[] { 2 }, Active);
        Quests.Notify(Type.QuestRequirement_BuySheep, 1, 1);
        // Money earned during the tutorial was not counted for quest 9.
        Assert.Equal(0, Progress(9));
    }

    [Fact]
    public void RulesMatchTypeAndItemCountUpAndChain()
    {
        PastTheTutorial();
        // Type and item must match; item 0 in a quest takes any item.
        Quests.Notify(Type.QuestRequirement_Decoration, 40, 1);
        Quests.Notify(Type.QuestRequirement_Building, 42, 1);
        Assert.False(Done(3));
        Assert.DoesNotContain(4, Active);
        Quests.Notify(Type.QuestRequirement_CollectGift, 27, 1);
        Assert.True(Done(6));

        // Counts add up to require_count.
        Quests.Notify(Type.QuestRequirement_EarnMoney, 0, 200);
        Assert.Equal(200, Progress(9));
        Quests.Notify(Type.QuestRequirement_EarnMoney, 0, 300);
        Assert.True(Done(9));

        // A chain: 4 waits for 3; 5 waits for 3 and player level 2; BuildingAtLevel keeps the highest level.
        Quests.Notify(Type.QuestRequirement_Building, 40, 1);
        Assert.Contains(4, Active);
        Quests.Notify(Type.QuestRequirement_UseBuilding, 40, 1);
        Assert.Equal(1, Progress(4));
        Quests.Notify(Type.QuestRequirement_UseBuilding, 40, 1);
        Assert.True(Done(4));
        Assert.Contains(5, Active);
        Quests.Notify(Type.QuestRequirement_BuildingAtLevel, 40, 1);
        Quests.Notify(Type.QuestRequirement_BuildingAtLevel, 40, 1);
        Assert.False(Done(5));
        // Two level-1 notices do not add up to 2; quest 5 completes only when level 2 itself is
        // reported.
        Quests.Notify(Type.QuestRequirement_BuildingAtLevel, 40, 2);
        Assert.True(Done(5));
    }
}
