/*
 * Popup for one tapped building that shows its level and upgrade state and runs the move, rotate,
 * bulldoze, upgrade and hurry actions. Show stores the entity and fills the upgrade panel from the
 * building definition's "level_count" and "levels". While an upgrade runs, the panel shows a
 * countdown and a hurry price in crystals; otherwise it shows a cash or crystal cost. Finished
 * actions call Dismiss, which only sets a flag; LateUpdate then clears scrollView, plays the
 * cancel sound and deactivates the object. Crystal spending asks for confirmation, then calls
 * NetworkManager.SpendCrystals and changes the building only in the success callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class BuildingMenu : MonoBehaviour
{
    /// <summary>
    /// Shows "Level N" for the building passed to Show.
    /// </summary>
    public Text levelLabel;

    // Building menu buttons
    public GameEntity _building = null;

    // Upgrade panel object
    public GameObject upgradePanel;
    public GameObject requirementsPanel;
    public GameObject scrollView;

    // Hurry button object
    public Button hurryButton;

    // Upgrade button object
    public Button upgradeButton;

    public Text timeLeftLabel;
    public Text hurryButtonLabel;
    public Text hurryButtonLabels;
    public Text upgradeButtonLabel;
    public Text upgradeCount1;
    public Text upgradeCount2;

    public Image upgradeIcon1;
    public Image upgradeIcon2;
    public Text upgradeLabel;

    public Sprite cashIcon;
    public Sprite crystalIcon;

    /// <summary>
    /// Deferred hide request. LateUpdate acts on it after the frame's other updates, such as button
    /// callbacks, and Show clears it.
    /// </summary>
    private bool willDismiss = false;

    /// <summary>
    /// Reactivates the menu, cancels any pending dismissal, then fills the level label and the
    /// upgrade panel for the given building.
    /// </summary>
    public virtual void Show(GameEntity building)
    {
        willDismiss = false;

        this.gameObject.SetActive(true);
        _building = building;

        // Set upgrade label
        Building bld = building.GetComponent<Building>();
        levelLabel.text = "Level " + bld.level;

        ShowUpgradeRequirements();
    }

    public void Dismiss()
    {
        willDismiss = true;
    }

    /// <summary>
    /// When the dismiss flag is set, this destroys scrollView's children, plays the cancel sound
    /// and deactivates the menu. Once inactive, LateUpdate no longer runs until the next Show.
    /// </summary>
    public void LateUpdate()
    {
        if (willDismiss)
        {
            if (scrollView != null)
            {
                //first loop to remove item
                foreach (Transform child in scrollView.transform)
                {
                    Destroy(child.gameObject);
                }
            }
            AudioManager.GetInstance().PlayCancelSound();
            this.gameObject.SetActive(false);
        }
    }

    IEnumerator CheckFadedOut()
    {
        yield return new WaitForSeconds(0.1f);
    }

    public void buttonTapped(string type)
    {
        // Type strings other than these three do nothing. Bulldoze runs only after the player
        // confirms, and cancel does nothing.
        if (type == "move")
            MoveBuilding();
        else if (type == "rotate")
            RotateBuilding();
        else if (type == "bulldoze")
        {
            GameManager.ShowCustomMessage("Are you sure you want to bulldoze this object?",
                     delegate {
                         BulldozeBuilding();
                     },
                     delegate {
                     });
        }
    }

    /// <summary>
    /// Removes the building from the game, calls its OnBulldoze, and then saves, so the save is
    /// written after the removal.
    /// </summary>
    public virtual void BulldozeBuilding()
    {
        AudioManager.GetInstance().PlaySound("05_placebuilding_01");

        // Deleting the building
        Game.Instance.RemoveBuilding(_building.gameObject);

        Building bld = _building.GetComponent<Building>();
        bld.OnBulldoze();

        GameManager.Instance.SaveGame();

        Dismiss();
    }

    private void MoveBuilding()
    {
        // Setting the selected building
        HUD.Instance._selected = _building.gameObject;

        // Prepares the selected object
        HUD.Instance.MoveItem();

        Dismiss();
    }

    private void RotateBuilding()
    {
        Building building = (Building)_building;
        // Toggles between Rotate_L and Rotate_R; any rotation other than Rotate_L becomes
        // Rotate_L.
        Building.BuildRotation rotation = building._rotate == Building.BuildRotation.Rotate_L ? Building.BuildRotation.Rotate_R : Building.BuildRotation.Rotate_L;

        building.SetRotation(rotation);
        AudioManager.GetInstance().PlaySound("05_placebuilding_01");

        Dismiss();
    }

    private void ShowUpgradeRequirements()
    {
        // With no building set, the panel keeps whatever it showed before.
        if (_building == null)
            return;

        Building building = (Building)_building;

        upgradePanel.SetActive(true);

        // Max level
        int max_level_count = syUtils.GetAsInt(GameManager.Instance.GetBuildingDefinition(building.typeID)["level_count"]);

        int curLevel = building.level;

        if (curLevel < max_level_count)
        {
            int nextLevel = curLevel + 1; //for the next upgrade

            // Building is still in the process of being built
            if (building.buildStatus == GameEntity.BuildStatus.BuildStatus_Building)
            {
                // Show upgrade label
                upgradeLabel.text = "Upgrading to Level " + nextLevel;
                upgradeIcon1.gameObject.SetActive(false);
                upgradeIcon2.gameObject.SetActive(false);
                upgradeCount1.gameObject.SetActive(false);
                upgradeCount2.gameObject.SetActive(false);
                timeLeftLabel.gameObject.SetActive(true);

                // Hide upgrade button
                upgradeButton.gameObject.SetActive(false);

                // Calculate time left for upgrading
                ulong endTime = building.GetBuildEndTime();
                // Remaining seconds are computed in signed arithmetic and clamped, so an end time
                // of 1000 with a server time of 1030 gives 0 instead of a wrapped unsigned value.
                ulong timeNow = Game.Instance.serverCurrentTime;
                long timeDifference = (long)endTime - (long)timeNow;
                if (timeDifference < 0)
                    timeDifference = 0;

                // Convert total time left to a string
                string timeLeftString = syUtils.FormatSecondsToTimeString((int)timeDifference);
                timeLeftLabel.text = "Done in " + timeLeftString;

                // Show hurry button
                hurryButton.gameObject.SetActive(true);

                // Calculate hurry button price
                int price = PlayerInfo.Instance.GemsForTime((int)timeDifference);
                hurryButtonLabel.text = "Hurry " + price;
                hurryButtonLabels.text = "Hurry " + price;
            }
            else
            {
                bool can_afford = false; //default

                // "levels" is indexed by target level minus one. For example, a level 2 building
                // reads levels[2] for its upgrade to level 3.
                List<object> levels = (List<object>)GameManager.Instance.GetBuildingDefinition(building.typeID)["levels"];

                if (levels.Count > 0) //has upgrades
                {
                    Dictionary<string, object> levelInfo = (Dictionary<string, object>)levels[nextLevel-1];
                    // Check building price

                    int price = syUtils.GetAsInt(levelInfo["cash"]);

                    // A positive cash price wins, and favors are then ignored. Crystals are used
                    // only when cash is 0 and favors is above 0.
                    if (price > 0) //buy with crash
                    {
                        upgradeIcon1.sprite = cashIcon;

                        can_afford = PlayerInfo.Instance.cash >= price ? true : false;
                    }

                    // price_c is the amount displayed: the cash price, or the favors cost when
                    // paying with crystals.
                    int price_c = price; //copy

                    int cost_c = syUtils.GetAsInt(levelInfo["favors"]);

                    if (price_c == 0 && cost_c > 0 )   //buy with crytals
                    {
                        price_c = cost_c;

                        upgradeIcon1.sprite = crystalIcon;

                        can_afford = PlayerInfo.GetCrystalCount() >= cost_c ? true : false;
                    }


                    hurryButton.gameObject.SetActive(false);

                    timeLeftLabel.gameObject.SetActive(false);

                    requirementsPanel.SetActive(true);

                    upgradeIcon2.gameObject.SetActive(false);

                    upgradeCount2.gameObject.SetActive(false);

                    upgradeLabel.text = "Upgrade to Level " + (nextLevel);

                    // Player can afford the building
                    if (can_afford)
                    {
                        // Upgrade available
                        upgradeButton.gameObject.SetActive(true);
                        upgradeButton.interactable = true;

                        upgradeIcon1.gameObject.SetActive(true);
                        upgradeCount1.gameObject.SetActive(true);
                        upgradeCount1.color = Color.gray;

                        // When affordable, the full price is shown on both sides, such as
                        // "500/500" in gray.
                        upgradeCount1.text = price_c + "/" + price_c;
                    }
                    // Player can't afford the building
                    else
                    {
                        // Upgrade not available
                        upgradeButton.gameObject.SetActive(true);
                        upgradeButton.interactable = false;

                        upgradeIcon1.gameObject.SetActive(true);

                        upgradeCount1.gameObject.SetActive(true);
                        upgradeCount1.color = Color.red;

                        // When not affordable, the player's balance in the matching currency is
                        // shown over the price, e.g. 120 cash against 500 gives "120/500" in red.
                        int amt_curr = price == 0 && cost_c > 0 ? PlayerInfo.GetCrystalCount() : PlayerInfo.Instance.cash;
                        upgradeCount1.text = amt_curr + "/" + price_c;
                    }
                }
            }
        }
        else
        {
            // No upgrades available
            upgradeLabel.text = "Fully Upgraded";
            requirementsPanel.SetActive(false);
            hurryButton.gameObject.SetActive(false);
            upgradeButton.gameObject.SetActive(false);
            timeLeftLabel.gameObject.SetActive(false);
        }

    }

    /// <summary>
    /// Level and build status are checked again at tap time instead of trusting the panel, since
    /// the upgrade may have finished while the menu was open.
    /// </summary>
    public void HurryUpgradeButtonTapped()
    {

        Building building = _building.GetComponent<Building>();

        // Max level
        int max_level_count = syUtils.GetAsInt(GameManager.Instance.GetBuildingDefinition(building.typeID)["level_count"]);

        int curLevel = building.level;
        if (curLevel < max_level_count)
        {
            // Building is still in the process of being built
            if (building.buildStatus == GameEntity.BuildStatus.BuildStatus_Building)
            {
                // Calculate time left for upgrading
                ulong endTime = building.GetBuildEndTime();
                ulong timeNow = Game.Instance.serverCurrentTime;
                long timeDifference = (long)endTime - (long)timeNow;
                if (timeDifference < 0)
                    timeDifference = 0;

                int gemsToHurry = PlayerInfo.Instance.GemsForTime((int)timeDifference);
                // The crystal balance is checked locally first; the actual spend is done by
                // NetworkManager after confirmation.
                if (gemsToHurry <= PlayerInfo.GetCrystalCount())
                {
                    // Show hurry dialog
                    string alert_msg = "Use " + gemsToHurry + " crystals to hurry this upgrade?";

                    GameManager.ShowCustomMessage(alert_msg,
                             delegate
                             {
                                 // The hurry button is disabled while the spend request is
                                 // pending, and both callbacks enable it again.
                                 hurryButton.interactable = false;
                                 NetworkManager.Instance.SpendCrystals(gemsToHurry,
                                     delegate
                                     {
                                         // The upgrade is finished only after the spend succeeds.
                                         _building.GetComponent<Building>().EndUpgrade();

                                         hurryButton.interactable = true;
                                         Dismiss();
                                     },
                                     delegate
                                     {
                                         hurryButton.interactable = true;

                                         GameManager.ShowCustomMessage("Failed to upgrade, please check your internet connection.",
                                                 null,
                                                 null
                                             );

                                     }
                                 );

                             }, null
                         );
                }
                else
                    HUD.Instance.ShowNotEnoughCrystalsAlert(null);
            }
            else
            {
                // Reached when the building is no longer in its building state, e.g. the timer ran
                // out while the menu was open.
                GameManager.ShowCustomMessage("Building has finished upgrading",
                         null,
                         null
                        );
            }

        }
    }

    /// <summary>
    /// Uses the same pricing as ShowUpgradeRequirements: cash when "cash" is above 0, otherwise
    /// crystals from "favors" after a confirmation dialog.
    /// </summary>
    public void UpgradeButtonTapped()
    {
        if (null == _building) { return; }

        Building thisBuilding = _building.GetComponent<Building>();

        Dictionary<string, object> currBuilding = GameManager.Instance.GetBuildingDefinition(thisBuilding.typeID);

        // CanUpgrade is checked before the level and the price.
        if (!thisBuilding.CanUpgrade())
        {
            GameManager.ShowCustomMessage("Can't upgrade while building is in use",
                        null,
                        null);
            return;
        }
        int curLevel = thisBuilding.level;

        if (curLevel < syUtils.GetAsInt(currBuilding["level_count"]))
        {
            int nextLevel = curLevel + 1;

            List<object> levels = (List<object>)currBuilding["levels"];
            if (levels.Count > 0)
            {
                Dictionary<string, object> levelInfo = levels[nextLevel - 1] as Dictionary<string, object>;
                // Check building price
                int price = syUtils.GetAsInt(levelInfo["cash"]);

                // Cash is deducted locally, then the upgrade starts and the game is saved. If the
                // player lacks the cash, nothing happens and the menu stays open.
                if (price > 0)
                {
                    if (PlayerInfo.Instance.cash >= price)
                    {
                        // Take the cash out
                        PlayerInfo.Instance.AddCash(-price);
                        thisBuilding.StartUpgrade();

                        AudioManager.GetInstance().PlaySound("05_placebuilding_01");

                        GameManager.Instance.SaveGame();
                        Dismiss();
                    }
                }
                else
                {
                    int crystalCost = syUtils.GetAsInt(levelInfo["favors"]);
                    if (PlayerInfo.GetCrystalCount() >= crystalCost)
                    {
                        string alert_msg = "Use " + crystalCost + " crystals to upgrade this building?";

                        GameManager.ShowCustomMessage(alert_msg,
                                 delegate
                                 {
                                     upgradeButton.interactable = false;
                                     // The upgrade starts and the game is saved only in the
                                     // success callback of the crystal spend.
                                     NetworkManager.Instance.SpendCrystals(crystalCost,
                                         delegate            //good callback
                                        {
                                            AudioManager.GetInstance().PlaySound("05_placebuilding_01");

                                            thisBuilding.StartUpgrade();

                                            GameManager.Instance.SaveGame();

                                            upgradeButton.interactable = true;
                                            Dismiss();
                                        }
                                        ,
                                         null
                                    );
                                 },
                                 delegate
                                 {
                                     upgradeButton.interactable = true;
                                 }
                             );
                    }
                    else
                        HUD.Instance.ShowNotEnoughCrystalsAlert(null);
                }
            }
        }

    }
}
