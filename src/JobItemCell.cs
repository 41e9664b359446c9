using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One slot of a building's job list (ShearMenu): a running job with its countdown and hurry price,
/// an empty slot, or a slot locked until an upgrade. Requests go out through the static events.
/// </summary>
public class JobItemCell : MonoBehaviour
{
	public delegate void FinishJobDelegate(Dictionary<string, object> job);
	public delegate void HurryJobDelegate(Dictionary<string, object> job, int requiredGems, JobItemCell cell);

	public static event FinishJobDelegate OnFinishJob;
	public static event HurryJobDelegate OnHurryJob;

	public Text nameLabel;
	public Text timeLabel;
	public Text hurryButtonLabel;
	public Button hurryButton;
	public GameObject lockView;

	Dictionary<string, object> _job;

	public void InitWithShearingJob(Dictionary<string, object> job)
	{
		_job = job;
		GameObject sheep = Game.Instance.GetSheepWithUID(syUtils.GetAsLong(job["client"]));
		nameLabel.text = sheep != null ? sheep.GetComponent<Sheep>()._name : string.Empty;
		lockView.SetActive(false);
		hurryButton.gameObject.SetActive(true);
		Update();
	}

	public void InitWithShearingEmptySlot()
	{
		Show(string.Empty, "Empty", false);
	}

	public void InitWithShearingLockedSlot()
	{
		Show(string.Empty, "Upgrade to unlock", true);
	}

	void Show(string title, string text, bool locked)
	{
		_job = null;
		nameLabel.text = title;
		timeLabel.text = text;
		lockView.SetActive(locked);
		hurryButton.gameObject.SetActive(false);
	}

	int SecondsLeft()
	{
		long end = (long)(syUtils.GetAsLong(_job["startTime"]) + syUtils.GetAsLong(_job["duration"]));
		return (int)Mathf.Max(0, end - (long)Game.Instance.GetAbsoluteMachineTime());
	}

	void Update()
	{
		if (_job == null)
			return;
		int left = SecondsLeft();
		// When the time is up the menu is asked to finish the job, and the cell shows it done.
		if (left == 0)
		{
			if (OnFinishJob != null)
				OnFinishJob(_job);
			HurryCompleted();
			return;
		}
		timeLabel.text = syUtils.FormatSecondsToTimeString(left);
		hurryButtonLabel.text = "Hurry " + PlayerInfo.Instance.GemsForTime(left);
	}

	public void HurryButtonTapped()
	{
		if (_job != null && OnHurryJob != null)
			OnHurryJob(_job, PlayerInfo.Instance.GemsForTime(SecondsLeft()), this);
	}

	public void HurryCompleted()
	{
		_job = null;
		timeLabel.text = "Done!";
		hurryButton.gameObject.SetActive(false);
	}
}
