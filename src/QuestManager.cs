using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the player's quests: the active ones with their progress and the completed ones. Quest
/// definitions come from GameManager ("quests"): questid, require_type, require_itemid,
/// require_count, reward_exp_count, level_required, prereq (questid to finish first), tutorial (1 =
/// step of the tutorial chain), start_text, end_text. While a tutorial step is unfinished it is the
/// only active quest.
/// </summary>
public class QuestManager : MonoBehaviour
{
    // The numbers are the quests' "require_type" in the definitions.
    public enum QuestRequireType
    {
        QuestRequirement_CollectGift = 1, QuestRequirement_NameSheep, QuestRequirement_UseItem, QuestRequirement_SellItem,
        QuestRequirement_EarnMoney, QuestRequirement_WaterGrass, QuestRequirement_VisitFriend, QuestRequirement_Decoration,
        QuestRequirement_Building, QuestRequirement_Food, QuestRequirement_DogCount, QuestRequirement_SheepCount,
        QuestRequirement_CureSickSheep, QuestRequirement_HurryBreeding, QuestRequirement_UseBuilding, QuestRequirement_BuyItem,
        QuestRequirement_BuySheep, QuestRequirement_BabyLamb, QuestRequirement_BuildingAtLevel, QuestRequirement_Pray
    }

    public static QuestManager Instance;

    // TutorialView shown with each tutorial step's start_text, under the HUD.
    public GameObject tutorialViewPrefab;

    private List<QuestInfo> _active = new List<QuestInfo>();
    private List<QuestInfo> _completed = new List<QuestInfo>();
    private QuestInfo _tutorial;
    private int _startedTutorialID;
    private GameObject _tutorialView;

    void Awake()
    {
        Instance = this;
    }

    public void InitQuests()
    {
        _active.Clear();
        _completed.Clear();
        _startedTutorialID = 0;
        UpdateActiveQuests();
    }

    public void Load(Dictionary<string, object> dict)
    {
        _active.Clear();
        _completed.Clear();
        _startedTutorialID = 0;
        object obj;
        if (dict.TryGetValue("completed", out obj))
            foreach (Dictionary<string, object> d in (List<object>)obj)
                _completed.Add(new QuestInfo { questID = syUtils.GetAsInt(d["id"]), rewardCollected = syUtils.GetAsBool(d["collected"]) });
        if (dict.TryGetValue("active", out obj))
            foreach (Dictionary<string, object> d in (List<object>)obj)
                _active.Add(new QuestInfo { questID = syUtils.GetAsInt(d["id"]), progress = syUtils.GetAsInt(d["progress"]) });
        UpdateActiveQuests();
    }

    public Dictionary<string, object> Encode()
    {
        List<object> active = new List<object>();
        foreach (QuestInfo qi in _active)
            active.Add(new Dictionary<string, object> { { "id", qi.questID }, { "progress", qi.progress } });
        List<object> completed = new List<object>();
        foreach (QuestInfo qi in _completed)
            completed.Add(new Dictionary<string, object> { { "id", qi.questID }, { "collected", qi.rewardCollected } });
        return new Dictionary<string, object> { { "active", active }, { "completed", completed } };
    }

    public List<QuestInfo> GetActiveQuests()
    {
        return _active;
    }

    public List<QuestInfo> GetCompletedQuests()
    {
        return _completed;
    }

    public bool IsTutorialMode()
    {
        return _tutorial != null;
    }

    public QuestRequireType GetTutorialRequireType()
    {
        return _tutorial == null ? 0 : (QuestRequireType)DefInt(_tutorial.questID, "require_type", 0);
    }

    public int GetTutorialBuildItemID()
    {
        return _tutorial == null ? 0 : DefInt(_tutorial.questID, "require_itemid", 0);
    }

    /// <summary>
    /// Quests count up to require_count (1 if absent); for BuildingAtLevel, count is the level reached.
    /// </summary>
    public int GetRequiredCount(int questID)
    {
        return DefInt(questID, "require_count", 1);
    }

    public bool IsCompleted(int questID)
    {
        return _completed.Exists(q => q.questID == questID);
    }

    /// <summary>
    /// Active: not completed, its prereq completed, the player's level reached. While the tutorial
    /// runs only its first unfinished step is active; a new step shows its arrows and text, and
    /// the text goes when no step is left.
    /// </summary>
    public void UpdateActiveQuests()
    {
        List<object> defs = GameManager.Instance.GetQuestDefinitions();
        if (defs == null)
            return;
        List<QuestInfo> active = new List<QuestInfo>();
        QuestInfo tutorial = null;
        foreach (Dictionary<string, object> def in defs)
        {
            int id = syUtils.GetAsInt(def["questid"]);
            int prereq = DefInt(id, "prereq", 0);
            if (IsCompleted(id) || (prereq != 0 && !IsCompleted(prereq)) || DefInt(id, "level_required", 0) > PlayerInfo.Instance.level)
                continue;
            QuestInfo qi = _active.Find(q => q.questID == id) ?? new QuestInfo { questID = id };
            if (DefInt(id, "tutorial", 0) != 1)
                active.Add(qi);
            else if (tutorial == null)
                tutorial = qi;
        }
        _tutorial = tutorial;
        _active = tutorial != null ? new List<QuestInfo> { tutorial } : active;

        if (tutorial != null && tutorial.questID != _startedTutorialID)
        {
            _startedTutorialID = tutorial.questID;
            Game.Instance.StartTutorialQuest(tutorial.questID);
            object text;
            if (tutorialViewPrefab != null && GameManager.Instance.GetQuestDefinition(tutorial.questID).TryGetValue("start_text", out text))
            {
                if (_tutorialView != null)
                    Destroy(_tutorialView);
                _tutorialView = Instantiate(tutorialViewPrefab);
                _tutorialView.transform.SetParent(HUD.Instance.transform, false);
                _tutorialView.GetComponent<TutorialView>().ShowWithMessage(text.ToString());
            }
        }
        else if (tutorial == null && _tutorialView != null)
            Destroy(_tutorialView);
    }

    /// <summary>
    /// Advances every active quest of this type whose require_itemid is 0 or itemID. A finished quest
    /// gives its reward_exp_count at once; its reward in the quest menu only marks it collected.
    /// </summary>
    public void Notify(QuestRequireType type, int itemID, int count)
    {
        List<QuestInfo> done = new List<QuestInfo>();
        foreach (QuestInfo qi in _active.ToArray())
        {
            int reqItem = DefInt(qi.questID, "require_itemid", 0);
            if (DefInt(qi.questID, "require_type", 0) != (int)type || (reqItem != 0 && reqItem != itemID))
                continue;
            qi.progress = type == QuestRequireType.QuestRequirement_BuildingAtLevel ? Mathf.Max(qi.progress, count) : qi.progress + count;
            if (qi.progress >= GetRequiredCount(qi.questID))
                done.Add(qi);
        }
        if (done.Count == 0)
            return;

        foreach (QuestInfo qi in done)
        {
            _active.Remove(qi);
            _completed.Add(qi);
            Dictionary<string, object> def = GameManager.Instance.GetQuestDefinition(qi.questID);
            if (DefInt(qi.questID, "tutorial", 0) == 1)
            {
                Game.Instance.EndTutorialQuest(qi.questID);
                object text;
                if (def.TryGetValue("end_text", out text))
                    HUD.Instance.DisplayMessage(text.ToString());
            }
            PlayerInfo.Instance.AddExp(syUtils.GetAsInt(def["reward_exp_count"]));
            GooglePlayHelper.UpdateAchievement(qi.questID);
        }
        UpdateActiveQuests();
        foreach (QuestInfo qi in done)
            if (DefInt(qi.questID, "tutorial", 0) != 1)
                HUD.Instance.questMenu.ShowCompletedQuest(qi.questID);
        GameManager.Instance.SaveGame();
    }

    private int DefInt(int questID, string key, int defaultValue)
    {
        Dictionary<string, object> def = GameManager.Instance.GetQuestDefinition(questID);
        object val;
        return def != null && def.TryGetValue(key, out val) ? syUtils.GetAsInt(val) : defaultValue;
    }
}

public class QuestInfo
{
    public int questID;
    public bool rewardCollected;
    public int progress;
}
