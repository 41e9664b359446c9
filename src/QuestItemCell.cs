using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the quest menu: the quest's text, its progress or "Completed!", the exp it gives and,
/// for a completed quest, the button that collects it.
/// </summary>
public class QuestItemCell : MonoBehaviour
{
    public Text titleLabel;
    public Text progressLabel;
    public Text rewardLabel;
    public Button collectButton;
    public GameObject highlightView;

    public int _questID;
    public QuestMenu _delegate;
    private bool _isCompleted;

    public void InitWithQuestID(int questID, bool isCompleted, bool highlight)
    {
        _questID = questID;
        _isCompleted = isCompleted;
        Dictionary<string, object> def = GameManager.Instance.GetQuestDefinition(questID);
        object text;
        titleLabel.text = def.TryGetValue("start_text", out text) ? text.ToString() : string.Empty;
        rewardLabel.text = "+" + syUtils.GetAsInt(def["reward_exp_count"]) + " exp";
        if (isCompleted)
        {
            progressLabel.text = "Completed!";
        }
        else
        {
            QuestInfo qi = QuestManager.Instance.GetActiveQuests().Find(q => q.questID == questID);
            progressLabel.text = (qi == null ? 0 : qi.progress) + "/" + QuestManager.Instance.GetRequiredCount(questID);
        }
        collectButton.gameObject.SetActive(isCompleted);
        highlightView.SetActive(false);
        if (highlight)
            Highlight();
    }

    /// <summary>
    /// A tap on the row: the menu title shows the quest's end text when completed, else its start text.
    /// </summary>
    public void Highlight()
    {
        _delegate.HighLight(this);
        highlightView.SetActive(true);
        if (_isCompleted)
            _delegate.ShowEndTextForQuest(_questID);
        else
            _delegate.ShowRewardForQuest(_questID);
    }

    public void Deselect()
    {
        highlightView.SetActive(false);
    }

    public void CollectButtonTapped()
    {
        _delegate.CollectReward(this);
    }
}
