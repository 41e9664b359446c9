/*
 * Runs the church panel, where the player picks a rain or fertility prayer, donates cash, and a
 * random roll may start rain or add a lamb. Show reads the church building's level and uses
 * TownInfo's last-use and wait times to choose between the wait view and the prayer view.
 * HandlePrayer stores the wish and switches to donation items; HandleDonation charges cash and
 * calls EvaluatePrayer, which restarts the cooldown. HurryButtonTapped spends crystals to skip the
 * remaining wait, and an upgrade event refreshes the level and closes the panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;

public class ChurchMenu : MonoBehaviour 
{
	/// <summary>
	/// When true, Show skips the cooldown check and also leaves fertilityLockView in whatever state
	/// it was last set.
	/// </summary>
	public static bool SF_DEBUG_UNLIMITED_CHURCH = false;

	//UI
	public Text levelLabel;
	public Text titleLabel;
	public Text descriptionLabel;
	public Text hurryButtonLabel;
	public Text waitLabel;

	public Button hurryButton;

	public Image titleImage;

	public GameObject scrollView;
	public GameObject fertilityLockView;
	public GameObject rainHighlight;
	public GameObject fertilityHighlight;

	/// <summary>
	/// Prayer choices and donation buttons; ShowPrayerView and ShowDonationView always switch these
	/// two lists to opposite visibility.
	/// </summary>
	public List<GameObject> prayerItemList;
	public List<GameObject> donationList;

	public UpgradeTownBuilding upgradePanel;

	public enum Wish
	{
		Wish_Rain,
		Wish_Fertility,
		Wish_MAX,
	}
	/// <summary>
	/// Set by HandlePrayer and HandleDonation and read by EvaluatePrayer; if no prayer type was
	/// chosen, the wish is the enum default, Wish_Rain.
	/// </summary>
	private Wish _wishType;
	private int _donation;

	int level;

	public void Show() 
	{
		this.gameObject.SetActive(true);

		titleLabel.text = "What would you like to pray for?";
		descriptionLabel.text = "A quaint small town church";
		descriptionLabel.gameObject.SetActive(false);


		// Plot 4 is the church's building. UpgradeBuilding and upgradePanel.Init use the same ID.
		var buildingInfo = TownInfo.Instance.GetBuildingInfoForPlotID(4);
		level = syUtils.GetAsInt(buildingInfo["level"]);

		levelLabel.text = "Level " + level;

		//init upgrade panel
		upgradePanel.Init(4);


		if(SF_DEBUG_UNLIMITED_CHURCH)
		{
			ShowPrayerView();
		}
		else
		{

			ulong startTime = TownInfo.Instance.churchLastUsedTime;
			ulong waitTime = TownInfo.Instance.churchWaitTime;

			ulong absTime = Game.Instance.GetAbsoluteMachineTime();

			// Example: last used at 1000, wait 600, now 1300 gives 1300 < 1600, so the wait view
			// shows with 300 seconds left.
			if(absTime < startTime + waitTime)
			{
				ShowWaitView();
				return;
			}

			ShowPrayerView();

			// The fertility prayer needs the church at level 2 or above.
			if(level < 2)
			{
				//lock fertility
				fertilityLockView.SetActive(true);
			}
			else
			{
				fertilityLockView.SetActive(false);
			}
		}
	}

	public void Dismiss () 
	{
		this.gameObject.SetActive(false);
	}
	
	public void HandlePrayer(string type)
	{
		// An unrecognised type keeps the previously stored wish.
		if(type == "rain")
		{
			_wishType = Wish.Wish_Rain;
		}
		else if (type == "fertility")
		{
			_wishType = Wish.Wish_Fertility;
		}

		//show donation views
		ShowDonationView();
	}

	public void ShowPrayerView()
	{
		scrollView.SetActive(true);

		foreach(var item in prayerItemList)
		{
			item.SetActive(true);
		}

		foreach(var item in donationList)
		{
			item.SetActive(false);
		}
	}

	public void ShowDonationView()
	{
		scrollView.SetActive(true);

		foreach(var item in prayerItemList)
		{
			item.SetActive(false);
		}
		
		foreach(var item in donationList)
		{
			item.SetActive(true);
		}
	}

	public void ShowWaitView()
	{
		scrollView.SetActive(false);

		ulong startTime = TownInfo.Instance.churchLastUsedTime;
		ulong waitTime = TownInfo.Instance.churchWaitTime;

		ulong absTime = Game.Instance.GetAbsoluteMachineTime();

		// Show calls this only while absTime < startTime + waitTime, so delta is positive there;
		// it is cast to int for the time string and the crystal price.
		ulong delta = (startTime + waitTime) - absTime;
		string ds = syUtils.FormatSecondsToTimeString((int)delta);

		int cost = PlayerInfo.Instance.GemsForTime((int)delta);
		hurryButtonLabel.text = "Hurry! " + cost.ToString();

		waitLabel.text = "Closed! Come back in "+ds;
	}

	public void HandleDonation(int amount)
	{
		_donation = amount;

		// The panel closes afterwards whether or not the donation went through.
		if(PlayerInfo.Instance.cash < _donation)
		{
			GameManager.ShowCustomMessage("You don't have enough money to make a donation", null, null);
		}
		else
		{
			PlayerInfo.Instance.AddCash(-_donation);

			//evaluate
			EvaluatePrayer();
		}

		//close
		Dismiss();
	}

	void EvaluatePrayer()
	{
		int oddFactor = 10000;
		// UnityEngine.Random.Range(int, int) excludes the max: a donation of 50 rolls 1..9 (1 in 9
		// wins), 500 rolls 1..2 (1 in 2), and 1000 or more calls Range(1, 1), which returns 1, so
		// it always wins.
		if(_donation < 100)
		{oddFactor = 10;}
		else if (_donation < 1000)
		{oddFactor = 3;}
		else if (_donation >= 1000)
		{oddFactor = 1;}

		int roll = UnityEngine.Random.Range(1, oddFactor);
		bool didWin = (roll == 1);

    
    
		string message = "Nothing happened... but you left the church with a good feeling.";
		if(didWin)
		{
			switch(_wishType)
			{
			case Wish.Wish_Rain:
			{
				Weather.Instance.StartRaining();
				message = "A thunderstorm is coming!";
				break;
			}
			case Wish.Wish_Fertility:
			{
				// If no lamb is spawned, the "Nothing happened" message stays, but the sound below
				// still plays.
				bool spawnedSheep = Game.Instance.NewLambInField();
				if(spawnedSheep)
				{
					message = "Your prayer has been answered... your flock has produced a baby lamb!";	
				}
				break;
			}
			default:
				break;
			}

			//ok - do stuff..
			AudioManager.GetInstance().PlaySound("17_droppedSpecial");
		}

		//start wait timer
		TownInfo.Instance.UseChurch();

		//display message
		HUD.Instance.DisplayMessage(message);

		//update quest tracker
		QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_Pray, (int)_wishType, 1);
	}

	public void Highlight(string type)
	{
		AudioManager.GetInstance().PlayConfirmSound();

		descriptionLabel.gameObject.SetActive(true);
		// The upgrade panel is hidden so the description can show in its place.
		upgradePanel.gameObject.SetActive(false);


		if(type == "rain")
		{
			rainHighlight.SetActive(true);
			fertilityHighlight.SetActive(false);

			descriptionLabel.text = "Pray for rain to rejuvenate your grass field.";
		}
		else if (type == "fertility")
		{
			fertilityHighlight.SetActive(true);
			rainHighlight.SetActive(false);

			descriptionLabel.text = "Pray for your flock to grow.";
		}
	}

	public void HurryButtonTapped()
	{
		ulong startTime = TownInfo.Instance.churchLastUsedTime;
		ulong waitTime = TownInfo.Instance.churchWaitTime;

		ulong absTime = Game.Instance.GetAbsoluteMachineTime();

		// A wait view left open past the cooldown opens the prayers at no charge; the unsigned
		// difference below would wrap.
		if(absTime >= startTime + waitTime)
		{
			ShowPrayerView();
			return;
		}

		ulong delta = (startTime + waitTime) - absTime;

		// The price is recomputed from the current time, so it can be lower than the one shown on
		// the label by ShowWaitView.
		int cost = PlayerInfo.Instance.GemsForTime((int)delta);
		// The button stays disabled while the spend is pending and is re-enabled in the shortage
		// branch and in both callbacks, so a second tap cannot start a second spend.
		hurryButton.interactable = false;

		if(PlayerInfo.GetCrystalCount() < cost)
		{
			GameManager.ShowCustomMessage("You don't have enough crystals to speed this up", null, null);
			hurryButton.interactable = true;
		}
		else
		{
			NetworkManager.Instance.SpendCrystals(cost,()=>
			{
				AudioManager.GetInstance().PlaySound("17_droppedSpecial");
				ShowPrayerView();
				hurryButton.interactable = true;
			},
			()=>
			{ 
				Debug.Log("Failed to speed up church");
				hurryButton.interactable = true;
			});
		}
	}

	///////////////////////////////////////
	// Upgrade Building
	///////////////////////////////////////
	#region UpgradeBuilding
	
	void OnEnable()
	{
		// The static event is subscribed only while the menu is enabled, and OnDisable removes the
		// handler again.
		UpgradeTownBuilding .OnUpgraded += UpgradeBuilding;
	}
	
	void OnDisable() 
	{
		UpgradeTownBuilding .OnUpgraded -= UpgradeBuilding;
	}

	void UpgradeBuilding()
	{
		var buildingInfo = TownInfo.Instance.GetBuildingInfoForPlotID(4);
		level = syUtils.GetAsInt(buildingInfo["level"]);

		levelLabel.text = "Level " + level;

		//init upgrade panel
		upgradePanel.Init(4);

		// After an upgrade the panel closes; the next Show reads the new level and cooldown again.
		Dismiss();
	}
	#endregion
	
}
