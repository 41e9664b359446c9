/*
 * Building menu for a shearing building. It lists one row per job in progress, then empty slots up
 * to the current level's capacity, then locked slots up to the top level's capacity. It listens to
 * JobItemCell's static OnFinishJob and OnHurryJob events only while enabled. Finishing a job edits
 * the building's live job data, and hurrying first spends crystals through NetworkManager, then
 * finishes the job and saves.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShearMenu : BuildingMenu {
	public GameObject jobItemPrefab;

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps one handler pair per enabled menu and
    /// sends no callbacks while the menu is disabled.
    /// </summary>
    void OnEnable() {
        JobItemCell.OnFinishJob += FinishJob;
        JobItemCell.OnHurryJob += HurryJob;
    }

    void OnDisable() {
        JobItemCell.OnFinishJob -= FinishJob;
        JobItemCell.OnHurryJob -= HurryJob;
    }

	public override void Show(GameEntity building)
	{
		base.Show(building);

		ShearBuilding shearBuilding = building.GetComponent<ShearBuilding>();
		List<object> jobs = shearBuilding.GetJobsInProgress();

		Dictionary<string, object> buildingDef = GameManager.Instance.GetBuildingDefinition(shearBuilding.typeID);
		List<object> levels = (List<object>)buildingDef["levels"];
		// level counts from 1, so level 1 reads levels[0].
		Dictionary<string, object> currentLevelDef = (Dictionary<string, object>)levels[shearBuilding.level-1];
		int capacity = syUtils.GetAsInt(currentLevelDef["capacity"]);

		Dictionary<string, object> lastLevelDef = (Dictionary<string, object>)levels[levels.Count-1];
		int max = syUtils.GetAsInt(lastLevelDef["capacity"]);

		for (int i = 0; i < jobs.Count; ++i) {
			Dictionary<string, object> job = (Dictionary<string, object>)jobs[i];
			GameObject newobj = Instantiate(jobItemPrefab);
			newobj.GetComponent<JobItemCell>().InitWithShearingJob(job);
			newobj.transform.SetParent(scrollView.transform);
			newobj.transform.localScale = Vector3.one;
			newobj.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
		}

		// Example: a capacity of 3 at this level, 5 at the last level and 1 job give 1 job row, 2
		// empty and 2 locked, 5 rows in all; a negative count adds none.
		int emptyToAdd = capacity - jobs.Count;
		for (int i = 0; i < emptyToAdd; ++i) {
            GameObject newobj = Instantiate(jobItemPrefab);
            newobj.GetComponent<JobItemCell>().InitWithShearingEmptySlot();
            newobj.transform.SetParent(scrollView.transform);
            newobj.transform.localScale = Vector3.one;
            newobj.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
		}

        int lockedToAdd = max - capacity;
        for (int i = 0; i < lockedToAdd; ++i) {
            GameObject newobj = Instantiate(jobItemPrefab);
            newobj.GetComponent<JobItemCell>().InitWithShearingLockedSlot();
            newobj.transform.SetParent(scrollView.transform);
            newobj.transform.localScale = Vector3.one;
            newobj.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
        }
	}

	public void FinishJob(Dictionary<string, object> job) {
        if (job != null) {
            ShearBuilding shearBuilding = _building.GetComponent<ShearBuilding>();
            List<object> jobs = shearBuilding.GetJobsInProgress();

            // Jobs are matched by their client value, and only the first match is changed.
            ulong jobclient = syUtils.GetAsLong(job["client"]);

            foreach (Dictionary<string, object> j in jobs) {
                ulong client = syUtils.GetAsLong(j["client"]);
                
                if (jobclient == client) {
                    j["duration"] = 1;
                    return;
                }
            }
        }
	}

	public void HurryJob(Dictionary<string, object> job, int requiredGems, JobItemCell itemCell)
	{
        // All follow-up work sits in the callback, so nothing changes until SpendCrystals invokes
        // it.
        NetworkManager.Instance.SpendCrystals(requiredGems, () => {
            FinishJob(job);
            AudioManager.GetInstance().PlaySound("17_droppedSpecial");
            if (null != itemCell) {
                itemCell.HurryCompleted();
            }
            GameManager.Instance.SaveGame();
        }, null);
	}
}
