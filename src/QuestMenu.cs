/*
 * Quest list panel that rebuilds its rows from QuestManager each time it is shown. Completed
 * quests whose reward is still uncollected come first, then active quests. Each row is a
 * questItemPrefab instance held in questItemArray and given this menu as its _delegate. Collecting
 * a reward marks the quest, saves the game and removes the row, and the panel dismisses itself
 * when no rows remain. The Animator's isHidden flag drives hiding, and the object is deactivated
 * shortly after.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class QuestMenu : MonoBehaviour {

    public GameObject questItemPrefab;
    /// <summary>
    /// Created lazily by the first UpdateCurrentQuests call.
    /// </summary>
    private List<GameObject> questItemArray;
    public GameObject scrollView;
    public ScrollRect scrollrect;
    public Text titleLabel;

    private QuestItemCell _highLighted;        

	public void Dismiss() {
        ClearItems();

        Animator anim = GetComponent<Animator>();
        anim.SetBool("isHidden", true);
        StartCoroutine("CheckFadedOut");
    }

    IEnumerator CheckFadedOut () {
        // Gives the isHidden animation 0.1 s to play before the object is deactivated.
        yield return new WaitForSeconds(0.1f);
        gameObject.SetActive(false);
    }

    private void ClearItems() {
        foreach (GameObject qo in questItemArray) {
            Destroy(qo);
        }
        questItemArray.Clear();
    }

    public void UpdateCurrentQuests() {
        if (null == questItemArray) {
            questItemArray = new List<GameObject>();
        }
        else {
            ClearItems();
        }

        List<QuestInfo> completedQuests = QuestManager.Instance.GetCompletedQuests();

        // Walks the completed list from its end, so later entries appear first.
        for (int i = completedQuests.Count - 1; i >= 0; --i) {
            QuestInfo qi = completedQuests[i];

            if (qi.rewardCollected) {
                continue;
            }

            GameObject newobj = Instantiate(questItemPrefab);
            newobj.transform.SetParent(scrollView.transform);
            // SetParent keeps world space by default, so after parenting the scale is reset to one
            // and sizeDelta is set to zero.
            newobj.transform.localScale = Vector3.one;
            newobj.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
            newobj.GetComponent<QuestItemCell>()._delegate = this;
            newobj.GetComponent<QuestItemCell>().InitWithQuestID(qi.questID, true, false);

            questItemArray.Add(newobj);
        }

        List<QuestInfo> activeQuests = QuestManager.Instance.GetActiveQuests();

        foreach (QuestInfo qi in activeQuests) {
            GameObject newobj = Instantiate(questItemPrefab);
            newobj.transform.SetParent(scrollView.transform);
            newobj.transform.localScale = Vector3.one;
            newobj.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
            newobj.GetComponent<QuestItemCell>()._delegate = this;
            newobj.GetComponent<QuestItemCell>().InitWithQuestID(qi.questID, false, false);

            questItemArray.Add(newobj);
        }
    }

    public void ShowCurrentQuests() {
        gameObject.SetActive(true);

        titleLabel.text = "Current Objectives";
        UpdateCurrentQuests();

        Animator anim = GetComponent<Animator>();
        anim.SetBool("isHidden", false);
    }

    /// <summary>
    /// questID is not used.
    /// </summary>
    public void ShowCompletedQuest(int questID) {
        gameObject.SetActive(true);

        titleLabel.text = "Quest Completed";
        UpdateCurrentQuests();
        // A normalized vertical position of 1 scrolls the list to its top.
        scrollrect.verticalNormalizedPosition = 1.0f;

        GetComponent<Animator>().SetBool("isHidden", false);
    }

    public void ShowRewardForQuest(int questID) {
        Dictionary<string, object> questDef = GameManager.Instance.GetQuestDefinition(questID);

        // A missing definition or key leaves the title as it was.
        if (null != questDef) {
            if (questDef.ContainsKey("start_text")) {
                titleLabel.text = questDef["start_text"].ToString();
            }
        }
    }

    public void ShowEndTextForQuest(int questID) {
        Dictionary<string, object> questDef = GameManager.Instance.GetQuestDefinition(questID);

        if (null != questDef) {
            if (questDef.ContainsKey("end_text")) {
                titleLabel.text = questDef["end_text"].ToString();
            }
        }
    }

    public void HighLight(QuestItemCell item) {
        // Only the previous cell is deselected; the newly stored cell is not selected here.
        if (null != _highLighted) {
            _highLighted.Deselect();
        }

        _highLighted = item;
    }

    public void CollectReward(QuestItemCell questItem) {
        List<QuestInfo> completedQuests = QuestManager.Instance.GetCompletedQuests();
        // Stops at the first quest with the cell's ID.
        foreach (QuestInfo qi in completedQuests) {
            if (qi.questID == questItem._questID) {
                qi.rewardCollected = true;
                break;
            }
        }

        // Active quests are refreshed and the game saved right after the flag is set, so the
        // collected state is stored.
        QuestManager.Instance.UpdateActiveQuests();
        GameManager.Instance.SaveGame();

        if (null != questItemArray) {
            questItemArray.Remove(questItem.gameObject);
        }

        Destroy(questItem.gameObject);

        // Dismiss runs once the last row is gone.
        if (questItemArray.Count == 0) {
            Dismiss();
        }
    }
}
