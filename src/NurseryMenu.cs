/*
 * Drives the nursery building's menu. Show resets the panel and calls UpdateDetails, which reads
 * the nursery's current or first in-progress breeding job and fills the parent slots, time left,
 * colour odds and success estimate; Update keeps only the countdown ticking. Booster slots are
 * drawn from the nursery's level and stored slot items. Tapping a slot records it in
 * _boosterSlotSelected and opens an inventory list rebuilt from item definitions. Highlight
 * decides whether the select button selects or buys, and HurryJob and BuyItem finish their work
 * only inside NetworkManager success callbacks.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Menu for a nursery; it expects the inspected building to carry a NurseryBuilding component, read
/// through the inherited _building field.
/// </summary>
public class NurseryMenu : BuildingMenu
{
	public GameObject statsView;
	public GameObject boosterInventory;
	public GameObject boosterScrollview;
	public Text inventoryDescription;
	public Button boosterSelectButton;

	/// <summary>
	/// Inventory cells made by UpdateBoosterInventory, kept so the next rebuild can destroy them
	/// before creating new ones.
	/// </summary>
	private List<GameObject> boosterItems;

	public GameObject inventoryItemPrefab;
		
	/// <summary>
	/// UpdateBoosterSlots indexes entries 0 to 3 directly and expects each entry to carry a Button,
	/// a BoosterSlot and a child Text.
	/// </summary>
	public GameObject[] boostSlots;
	public Button[] boostButtons;
	public Button speedupBreedButton;

	/*	Owned sheep	*/
	public Image[] sheepIcons;
	public Image[] sheepGenderIcons;
	public Image[] backgrounds;
	public Image heartIcon;

	public Text instructions;

	public Text timeLabel;
	public Image timeIcon;

	/// <summary>
	/// Index 0 shows the first parent's type and index 1 the second's; index 1 is hidden when both
	/// parents share a type.
	/// </summary>
	public Image[] colorSheepIcons;
	public Text successProbLabel;
	public Text attribLabel;
	public Text colorProbLabel;

	public Sprite maleSprite;
	public Sprite femaleSprite;
	public Sprite occupiedBGSprite;
	public Sprite emptyBGSprite;

	public Animator hurryButtonAnim;

	public Sprite cashSprite;
	public Sprite crystalSprite;
	public Sprite normalSprite;

	/// <summary>
	/// Starts from the empty-nursery instruction with the hurry button and stats hidden, then lets
	/// UpdateDetails redraw from the job.
	/// </summary>
	public override void Show(GameEntity building)
	{
		base.Show (building);

		instructions.text = "Drag 1 male and 1 female sheep here to start breeding";
		speedupBreedButton.gameObject.SetActive (false);
		statsView.SetActive (false);

		UpdateDetails (building.GetComponent<Building>());
	}

	/// <summary>
	/// Hides every slot widget first, then turns back on only what the job supports. With one
	/// parent it shows that parent's icon and gender and asks for the other gender. With both
	/// parents it shows the timer, odds and hurry button. A job without client1 or client2, or
	/// whose sheep UID no longer resolves, leaves that slot empty.
	/// </summary>
	private void UpdateDetails(Building building) 
	{
		ulong mt = Game.Instance.GetAbsoluteMachineTime ();

		// The nursery comes from the inherited _building field, not from the building argument.
		NurseryBuilding nofBuilding = _building.GetComponent<NurseryBuilding> ();

		Dictionary<string, object> currentJob = nofBuilding.GetCurrentJob ();

		//get booster and juice slots
		UpdateBoosterSlots();

		// When GetCurrentJob returns nothing, the first in-progress job stands in for it; with
		// neither, only the reset widgets below apply and the instructions keep their existing
		// text.
		if (currentJob == null) {

			List<object> jobs = nofBuilding.GetJobsInProgress ();
			if (jobs.Count > 0) {
				currentJob = (Dictionary<string, object>)jobs [0];
			}
				
		}

		sheepIcons [0].sprite = null;
		sheepIcons [1].sprite = null;
		backgrounds [0].sprite = emptyBGSprite;
		backgrounds [1].sprite = emptyBGSprite;

		heartIcon.gameObject.SetActive (false);
		timeLabel.gameObject.SetActive (false);
		timeIcon.gameObject.SetActive (false);
		sheepGenderIcons [0].gameObject.SetActive (false);
		sheepGenderIcons [1].gameObject.SetActive (false);
		speedupBreedButton.gameObject.SetActive (false);

		instructions.gameObject.SetActive (true);

		sheepIcons[0].gameObject.SetActive(false);
		sheepIcons[1].gameObject.SetActive(false);



		if( currentJob != null ) {

			Sheep sheep1 = null;
			Sheep sheep2 = null;
			if (currentJob.ContainsKey ("client1")) {
			
				GameObject sheepObj1 = Game.Instance.GetSheepWithUID (syUtils.GetAsLong(currentJob["client1"]));
				if( null != sheepObj1 )
				sheep1 = sheepObj1.GetComponent<Sheep>();
			}
			if (currentJob.ContainsKey ("client2")) {
				GameObject sheepObj2 = Game.Instance.GetSheepWithUID(syUtils.GetAsLong(currentJob["client2"]));
				if( null != sheepObj2 )
				sheep2 = sheepObj2.GetComponent<Sheep>();
			}

			timeLabel.gameObject.SetActive(false);
			heartIcon.gameObject.SetActive (false);

			if (sheep1 != null) {

				sheepIcons [0].gameObject.SetActive (true);

				// The sprite is loaded from Resources under Textures/ using the icon file name
				// without folder or extension, so an iconName of art/sheep_a.png gives
				// Textures/sheep_a.
				SheepTypeDefinition db =  GameManager.Instance.GetSheepDefinition( sheep1.typeID );

				//icon
				string key = System.IO.Path.GetFileNameWithoutExtension( db.iconName );
				key = "Textures/" + key;

				Sprite sheep1Sprite =  Resources.Load(key, typeof(Sprite)) as Sprite ;
				sheepIcons[0].sprite = sheep1Sprite;
			
				//gender
				sheepGenderIcons [0].gameObject.SetActive (true);

				backgrounds [0].sprite = occupiedBGSprite;

				// Asks for the gender opposite to the parent in place; when both slots are filled,
				// the second slot's text wins but is then hidden.
				if (sheep1.gender == SheepGender.Gender_Male) {
					sheepGenderIcons [0].sprite = maleSprite;
					instructions.text = "Drag a female sheep here to start breeding";
				} else {
					sheepGenderIcons [0].sprite = femaleSprite;
					instructions.text = "Drag a male sheep here to start breeding";
				}
			
			} else {

				sheepIcons [0].sprite = null;
				sheepIcons[0].gameObject.SetActive (false);

				backgrounds [0].sprite = emptyBGSprite;
			}

			if (null != sheep2) {
				sheepIcons[1].gameObject.SetActive (true);

				SheepTypeDefinition db =  GameManager.Instance.GetSheepDefinition( sheep2.typeID );

				//icon
				string key = System.IO.Path.GetFileNameWithoutExtension( db.iconName );
				key = "Textures/" + key;

				Sprite sheep2Sprite =  Resources.Load(key, typeof(Sprite)) as Sprite ;
				sheepIcons[1].sprite = sheep2Sprite;

				//gender
				sheepGenderIcons [1].gameObject.SetActive (true);

				backgrounds [1].sprite = occupiedBGSprite;

				if (sheep2.gender == SheepGender.Gender_Male) {
					sheepGenderIcons[1].sprite = maleSprite;

					instructions.text = "Drag a female sheep here to start breeding";

				} else {
					sheepGenderIcons[1].sprite = femaleSprite;

					instructions.text = "Drag a male sheep here to start breeding";

				}
			
			} else {
				sheepIcons[1].gameObject.SetActive (false);

				sheepIcons [1].sprite = null;
				backgrounds [1].sprite = emptyBGSprite;
			}


			// With both parents present the job is treated as running, so its startTime and
			// duration keys must exist.
			if (null != sheep2 && null != sheep1) {
				upgradePanel.SetActive (false);


				heartIcon.gameObject.SetActive (true);

				timeLabel.gameObject.SetActive (true);
				timeIcon.gameObject.SetActive(true);

				instructions.gameObject.SetActive (false);

				statsView.gameObject.SetActive (true);

				ulong startTime = syUtils.GetAsLong (currentJob ["startTime"]);
				ulong jobDuration = syUtils.GetAsLong (currentJob ["duration"]);


				// Seconds left until startTime + duration. A job whose end has passed is clamped
				// to 0 by the next line, which also keeps the hurry button off below.
				int timeLeft = (int)(startTime + jobDuration - mt);

				timeLeft = Mathf.Max (0, timeLeft);

				timeLabel.text = syUtils.FormatSecondsToTimeString( timeLeft );

				SheepTypeDefinition db2 =  GameManager.Instance.GetSheepDefinition( sheep2.typeID );

				SheepTypeDefinition db1 = GameManager.Instance.GetSheepDefinition (sheep1.typeID);

				if (sheep2.typeID == sheep1.typeID) {
					colorSheepIcons [1].gameObject.SetActive (false);
				} else {
					colorSheepIcons [1].gameObject.SetActive (true);
				}
					

				string key1 = System.IO.Path.GetFileNameWithoutExtension( db1.iconName );
				key1 = "Textures/" + key1;
				colorSheepIcons[0].sprite  =  Resources.Load(key1, typeof(Sprite)) as Sprite ;
				key1 = System.IO.Path.GetFileNameWithoutExtension( db2.iconName );
				key1 = "Textures/" + key1;
				colorSheepIcons[1].sprite  =  Resources.Load(key1, typeof(Sprite)) as Sprite ;


				// breedProb is stored in thousandths, so 250 becomes 0.25. With a rare booster and
				// unequal odds, the lower odds gain 0.1: 300 and 500 become 0.4 and 0.5, shown as
				// about 40% and 50%.
				float pr2 = db2.breedProb / 1000f;
				float pr1 = db1.breedProb / 1000f;

				if( pr1 != pr2 && nofBuilding.HasRareBooster ) {
					if( pr1 < pr2 ) {
						pr1 += 0.1f;
					} else {
						pr2 += 0.1f;
					}
				}

				pr1 *= 100f;
				pr2 *= 100f;

				colorProbLabel.text = pr1.ToString() + "%\t\t\t" + pr2.ToString() + "%";


                // Parents of the same type always show 100% on both sides, but the success
                // estimate below still uses the pr1 and pr2 computed above.
                if (sheep2.typeID == sheep1.typeID) {

                    colorProbLabel.text = "100%\t\t100%";
                }


				// Mood and health modifiers in percentage points. Each parent above 90 adds 5, and
				// each at or below the low cut-off (10 for mood, 30 for health) subtracts 5, so
				// each modifier ranges from -10 to +10.
				int att = 0;
				if (sheep2.mood > 90) {
					att += 5;
				}

				if (sheep1.mood > 90) {
					att += 5;
				}

				if (sheep2.mood <= 10) {
					att -= 5;
				}

				if (sheep1.mood <= 10) {
					att -= 5;
				}

				int h = 0;
				if (sheep2.health > 90) {
					h += 5;
				}

				if (sheep1.health > 90) {
					h += 5;
				}

				if (sheep2.health <= 30) {
					h -= 5;
				}

				if (sheep1.health <= 30) {
					h -= 5;
				}


				string ap = string.Empty;

				// Non-negative values get an explicit plus sign; negative ones carry their own
				// minus from ToString.
				if (att >= 0) {
					ap = "Mood +" + att.ToString () + "%";
				}
				else {
					ap = "Mood " + att.ToString () + "%";
				}

                string hs = string.Empty;
                if (h >= 0) {
                    
                    hs = "Health +" + h.ToString () + "%";
				} else {

                    hs = "Health " + h + "%";
				}


				// Averages the two colour percentages, adds 20 with a success booster, adds the
				// mood and health points, then clamps to 0–100. Example: 40 and 50 average 45, the
				// booster makes 65, and mood 0 with health +10 gives 75.
				float prob =  ( pr1 + pr2 ) /2f ;

				if (nofBuilding.HasSuccessBooster) {
					prob += 20;
				}


				prob += (att + h); 

				prob = Mathf.Max(0f, Mathf.Min(prob, 100f));
				successProbLabel.text = prob.ToString() ;
				successProbLabel.text += "%";
				attribLabel.text = ap + "\n" + hs;


				// The hurry button appears only while time remains, priced by GemsForTime for the
				// remaining seconds.
				if (timeLeft > 0) {
					//quick time hurry!
					int gems = PlayerInfo.Instance.GemsForTime (timeLeft);
					speedupBreedButton.gameObject.SetActive (true);
					hurryButtonLabel.text = "Hurry! " + gems.ToString ();
					hurryButtonLabels.text = "Hurry! " + gems.ToString ();
					speedupBreedButton.gameObject.SetActive (true);
				} else {
					speedupBreedButton.gameObject.SetActive (false);

				}

			} else {
				statsView.gameObject.SetActive (false);

			}
					
		}

		// The hurry button's animator is switched off on every redraw and back on only while the
		// tutorial asks for hurried breeding.
		EnableHurryButtonFlash (false);
		if (QuestManager.Instance.IsTutorialMode ()) {
			QuestManager qm = QuestManager.Instance;
			if (qm.GetTutorialRequireType () == QuestManager.QuestRequireType.QuestRequirement_HurryBreeding) {
				EnableHurryButtonFlash (true);
			}
		}
	}

	/// <summary>
	/// Refreshes only the countdown each frame while the nursery reports breeding, using the first
	/// in-progress job; the other stats stay as UpdateDetails last drew them.
	/// </summary>
	void Update() {
		NurseryBuilding nofBuilding = _building.GetComponent<NurseryBuilding>();
		if (null != nofBuilding && nofBuilding.buildStatus == GameEntity.BuildStatus.BuildStatus_Breeding ) {
			List<object> jobs =  nofBuilding.GetJobsInProgress();
			if (jobs.Count > 0) {
				Dictionary<string, object> currentJob = (Dictionary<string, object>)jobs[0];
				
				ulong startTime = syUtils.GetAsLong( currentJob["startTime"] );
				ulong jobDuration = syUtils.GetAsLong( currentJob["duration"] );
				ulong mt = Game.Instance.GetAbsoluteMachineTime ();

				// The unsigned difference is shown only when the end is still ahead, so a finished
				// job shows 0s instead of a wrapped value.
				ulong timeLeft = (startTime + jobDuration) - mt;


				if ( startTime + jobDuration > mt ) {
					timeLabel.text = syUtils.FormatSecondsToTimeString( (int)timeLeft );

				} else {
					timeLabel.text = "0s";
				}
			} else {
				timeLabel.text = "0s";
			}
		}
	}

	/// <summary>
	/// Shows one more booster slot for each nursery level from 2 to 5. It fills the icons from
	/// GetBoosterSlots, which must hold an entry for each slot object; an item ID of 0 or less
	/// means the slot is empty.
	/// </summary>
	private void UpdateBoosterSlots() {
		if (null == _building)
			return;
		
		NurseryBuilding nofBuilding = _building.GetComponent<NurseryBuilding> ();

		foreach (GameObject slot in boostSlots) {
			slot.SetActive (false);
		}

		if (nofBuilding.level >= 2) {
			boostSlots [0].SetActive (true);
		}
		if (nofBuilding.level >= 3) {
			boostSlots [1].SetActive (true);
		}

		if (nofBuilding.level >= 4) {
			boostSlots [2].SetActive (true);
		}

		if (nofBuilding.level >= 5) {
			boostSlots [3].SetActive (true);
		}

		//get all booster slots
		List<int> slots = nofBuilding.GetBoosterSlots ();

		// While breeding, the slots are blank and cannot be tapped, and their icons are left as
		// they were.
		if (nofBuilding.IsBreeding) {
			for (int i = 0; i < boostSlots.Length; i++) {
				boostSlots [i].GetComponentInChildren<Text> (true).text = string.Empty;
				boostSlots [i].GetComponent<Button> ().interactable = false;
			}

		} else {
			for (int i = 0; i < boostSlots.Length; i++) {
				boostSlots [i].GetComponentInChildren<Text> (true).text = "Tap to Boost";
				boostSlots [i].GetComponent<Button> ().interactable = true;
			}

			for (int i = 0; i < boostSlots.Length; i++) {
				int itemID = slots [i];
				BoosterSlot bs = boostSlots [i].GetComponent<BoosterSlot> ();

				if (itemID > 0) {

					Dictionary<string,object> itemDef = GameManager.Instance.GetItemDefinition (itemID);

					string key = System.IO.Path.GetFileNameWithoutExtension (itemDef ["iconName"].ToString ());

					key = "Textures/" + key;

					Sprite itemSprite = Resources.Load (key, typeof(Sprite)) as Sprite;
					bs.icon.gameObject.SetActive (true);
					bs.icon.sprite = itemSprite;

					bs.titleLabel.text = string.Empty;
				} else {
					bs.icon.gameObject.SetActive (false);
					bs.icon.sprite = null;

				}

			}

		
		}

	}

	/// <summary>
	/// Index of the slot whose booster is being chosen; -1 until a slot is tapped, and never reset
	/// after a choice.
	/// </summary>
	private int _boosterSlotSelected = -1;

	/// <summary>
	/// Slot taps are ignored while any job is in progress, so boosters can only change between
	/// breedings.
	/// </summary>
	public void BoosterSlotTapped(int slotID) {
		NurseryBuilding nofBuilding = _building.GetComponent<NurseryBuilding> ();
		List<object> jobs = nofBuilding.GetJobsInProgress ();

		//only allow boosters while no job is in progress
		if (jobs.Count > 0) {
			return;
		}

		_boosterSlotSelected = slotID;

		ShowBoosterInventory ();
	}
		
	/// <summary>
	/// Stores the chosen item in the remembered slot and redraws the slots; with no slot
	/// remembered, the choice is dropped. The None entry's ID 0 is passed through unchanged.
	/// </summary>
	public void ItemSelected( int itemID ) {
		int slotID = -1;

		if (_boosterSlotSelected >= 0) {
			slotID = _boosterSlotSelected;

		}

		if (slotID < 0) {
			return;
		}


		NurseryBuilding nofBuilding = _building.GetComponent<NurseryBuilding> ();

		nofBuilding.SetBoosterSlot (slotID, itemID);

		UpdateBoosterSlots ();

	}

	/// <summary>
	/// Spends crystals to finish the first in-progress job early. It returns without spending when
	/// there is no job, when the job has already ended, or when the player has fewer crystals than
	/// GemsForTime asks.
	/// </summary>
	public void HurryJob() {

		NurseryBuilding nursery = _building.GetComponent<NurseryBuilding> ();

		List<object> jobs =  nursery.GetJobsInProgress();
		Dictionary<string, object> currentJob = null;
		if (jobs.Count > 0) {
			currentJob = (Dictionary<string, object>)jobs[0];
		}

		if (null != currentJob) {

			ulong startTime = syUtils.GetAsLong (currentJob ["startTime"]);
			ulong jobDuration = syUtils.GetAsLong (currentJob ["duration"]);
			ulong mt = Game.Instance.GetAbsoluteMachineTime ();

			ulong timeLeft = (startTime + jobDuration) - mt;
			if (startTime + jobDuration <= mt) {
				//already done
				return;
			}


			int gems = PlayerInfo.Instance.GemsForTime ((int)timeLeft);

			if (PlayerInfo.GetCrystalCount () < gems) {
				//not enough gems show dialog
				HUD.Instance.ShowNotEnoughCrystalsAlert ();

				return;
			}

			//disable button
			speedupBreedButton.interactable = false;

			NetworkManager.Instance.SpendCrystals (gems, () => {
				// On success the duration drops to 1 second, moving the stored end to startTime +
				// 1 before Collect runs; the instruction reports success when the job holds a baby
				// key.
				currentJob ["duration"] = 1;
				jobs [0] = currentJob;
				timeLabel.text = "0s";
				speedupBreedButton.interactable = true;
				speedupBreedButton.gameObject.SetActive (false);
				instructions.gameObject.SetActive (true);
				if (currentJob.ContainsKey ("baby")) {
					instructions.text = "Breeding succeeded!";

				} else {
					instructions.text = "Breeding failed...";
				}
				nursery.Collect ();
				UpdateBoosterSlots ();

				//let the quest manager know too
				QuestManager.Instance.Notify (QuestManager.QuestRequireType.QuestRequirement_HurryBreeding, 0, 1);
			}, () => {
				speedupBreedButton.interactable = true;
			});
		}
	}



	/// <summary>
	/// Opens the inventory without choosing a slot, so a later selection goes to the slot
	/// remembered from the last indexed tap, or nowhere if no slot was tapped.
	/// </summary>
	public void BoosterSlotTapped() {
		NurseryBuilding nofBuilding = _building.GetComponent<NurseryBuilding> ();
		List<object> jobs = nofBuilding.GetJobsInProgress ();

		//only allow boosters while no job is in progress
		if (jobs.Count > 0) {
			return;
		}

		ShowBoosterInventory ();
	}




	public void ShowBoosterInventory() {
		boosterInventory.gameObject.SetActive (true);
		UpdateBoosterInventory ();
	}

	/// <summary>
	/// Rebuilds the list with a None entry (ID 0) first, then every item definition in the booster
	/// category, whether or not the warehouse holds any. Each cell shows the warehouse count, which
	/// can be 0, and Highlight then offers to buy that item.
	/// </summary>
	public void UpdateBoosterInventory() {
		//populate the inventory based on what the user has in the warehouse

		List<int> itemIDsToShow = new List<int> ();

		//add "none" first
		itemIDsToShow.Add (0);
		//add all booster items
		List<object> defs = GameManager.Instance.GetItemDefinitions ();
		foreach (Dictionary<string,object> def in defs) {
			int category = syUtils.GetAsInt (def ["category"]);

			if (category == (int)GameEntity.ItemCategory.Category_Boosters) {
				//category 8 is booster
				itemIDsToShow.Add (syUtils.GetAsInt (def ["uid"]));
			}
		}

		//remove items before we re-populate
		if (null != boosterItems) {
			foreach (GameObject obj in boosterItems) {
				Destroy (obj);
			}
		}

		boosterItems = new List<GameObject> ();

		foreach (int itemID in itemIDsToShow) {
			//instantiate objects and assign data for each one
			GameObject invItem = Instantiate (inventoryItemPrefab);
			InventoryItem invItemCS = invItem.GetComponent<InventoryItem> ();

			if (itemID > 0) {
				int count = Game.Instance.GetWarehouseItemCount (itemID);
				Dictionary < string, object> itemDef = GameManager.Instance.GetItemDefinition (itemID);


				invItemCS.itemTypeID = itemID;
				invItemCS.itemUID = 0;
				invItemCS.icon.gameObject.SetActive (true);
				//load an icon
				string key = System.IO.Path.GetFileNameWithoutExtension (itemDef ["iconName"].ToString ());

				key = "Textures/" + key;

				Sprite itemSprite = Resources.Load (key, typeof(Sprite)) as Sprite;
				invItemCS.icon.sprite = itemSprite;
				invItemCS.valueLabel.text =  count.ToString() ;

			} else {

				invItemCS.icon.gameObject.SetActive (false);
				invItemCS.valueLabel.text = "None";
			}

			//set the scroll view as the parent of the cell we created with no place, need to set rect transform ouch!
			invItem.transform.SetParent(boosterScrollview.transform);
			invItem.transform.localScale = Vector3.one;
			invItem.GetComponent<RectTransform>().sizeDelta = Vector2.zero;

			boosterItems.Add(invItem);
		}


	}

	public void HideBoosterInventory() {
		boosterInventory.gameObject.SetActive (false);
	}

	/// <summary>
	/// The last highlighted cell, and whether the select button currently buys rather than selects;
	/// Highlight sets both and SelectButtonTapped reads them.
	/// </summary>
	private InventoryItem _highLighted = null;
	private bool _buyMode = false;

	/// <summary>
	/// Highlight receives InventoryItem.OnHighlight only while this menu is enabled.
	/// </summary>
	void OnEnable() {
		InventoryItem.OnHighlight += Highlight;

	}

	void OnDisable() {
		InventoryItem.OnHighlight -= Highlight;

	}

	/// <summary>
	/// Deselects the previously highlighted cell and sets up the select button. An owned booster
	/// gets Select; one with a count of 0 switches to buy mode, priced in cash if that price is
	/// above 0 and otherwise in crystals, and disabled when unaffordable. ID 0 describes an empty
	/// slot.
	/// </summary>
	public void Highlight( InventoryItem item ) {
		AudioManager.GetInstance().PlayConfirmSound();
		if( null != _highLighted && _highLighted != item ) {
			_highLighted.Deselect();
		}

		_highLighted = item;

		if (_highLighted.itemTypeID != 0) {
			Dictionary<string,object> itemDef = GameManager.Instance.GetItemDefinition (_highLighted.itemTypeID);

			string nm = itemDef ["name"].ToString ();
			string descr = itemDef ["description"].ToString ();
		

			inventoryDescription.gameObject.SetActive (true);
			boosterSelectButton.gameObject.SetActive (true);

			int count = Game.Instance.GetWarehouseItemCount (_highLighted.itemTypeID);
			if (count == 0) {
				inventoryDescription.text = "You don't have any of this, buy one?";

				boosterSelectButton.GetComponentInChildren<Text> ().text = "Buy";
				_buyMode = true;

				int cash = syUtils.GetAsInt (itemDef ["cash"]); 
				int crystals = syUtils.GetAsInt (itemDef ["crystals"]);

				// Cash takes priority over crystals; when both prices are 0, the button keeps the
				// Buy label and its previous sprite and interactable state.
				if (cash > 0) {

					boosterSelectButton.GetComponentInChildren<Text> ().text = cash.ToString();
					boosterSelectButton.GetComponent<Image>().sprite = cashSprite;
					if (PlayerInfo.Instance.cash < cash) {
						boosterSelectButton.interactable = false;
					} else {
						boosterSelectButton.interactable = true;
					}
				} else if( crystals > 0 ) {
					boosterSelectButton.GetComponentInChildren<Text> ().text = crystals.ToString();
					boosterSelectButton.GetComponent<Image>().sprite = crystalSprite;
					if (PlayerInfo.GetCrystalCount () < crystals) {
						boosterSelectButton.interactable = false;
					} else {
						boosterSelectButton.interactable = true;
					}
					
				}

			} else {
				boosterSelectButton.GetComponentInChildren<Text> ().text = "Select";
				boosterSelectButton.GetComponent<Image>().sprite = normalSprite;
				boosterSelectButton.interactable = true;

				_buyMode = false;

			}
				
			inventoryDescription.text = nm + " - " + descr;

		} else {

			boosterSelectButton.GetComponentInChildren<Text> ().text = "Select";
				boosterSelectButton.GetComponent<Image>().sprite = normalSprite;
			boosterSelectButton.interactable = true;
			_buyMode = false;

			inventoryDescription.text = "Empty Slot";
		}
	}

	/// <summary>
	/// Buying keeps the inventory open so the refreshed count shows; selecting assigns the item and
	/// closes the inventory.
	/// </summary>
	public void SelectButtonTapped() {
		if (null != _highLighted) {
			int itemID = _highLighted.itemTypeID;
			if (_buyMode) {
				//user wants to buy it
				BuyItem (itemID);

			} else {
				ItemSelected (itemID);
				HideBoosterInventory ();
			}
		}
	}

	/// <summary>
	/// Buys one unit of the item. It checks both the cash and crystal prices unless the debug
	/// unlock flag is set. Items outside category 9 with a non-zero storage_type need a building
	/// with room from CheckAvailableStorage; otherwise a message shows and nothing is spent.
	/// </summary>
	public void BuyItem( int itemID ) {
		Dictionary<string, object> itemDef = GameManager.Instance.GetItemDefinition (itemID);
		int cash = syUtils.GetAsInt(itemDef["cash"]);
		int crystals = syUtils.GetAsInt(itemDef["crystals"]); 

		if ((PlayerInfo.Instance.cash >= cash && PlayerInfo.GetCrystalCount () >= crystals) || BuildMenu.SF_DEBUG_UNLOCK_ALL) {

			Building targetBuilding = null;
	



			int category = syUtils.GetAsInt (itemDef ["category"]);

			//JUICE DOESNT NEED CHECKS
			if (category != 9 ) {
				int storeType = syUtils.GetAsInt (itemDef ["storage_type"]);
				if (storeType != 0) {
					targetBuilding = Game.Instance.CheckAvailableStorage (storeType);

					if (null == targetBuilding) {
						//display a message to let them know...
						string name = (storeType == 1) ? "warehouse" : "toolshed";

						string msg = "You don't have enough space in your " + name + " to store this. Build or upgrade a " + name + " to get more space";
						GameManager.ShowCustomMessage (msg);
						return;
					}

				} 
			} 
				
			

			// Cash is deducted locally and the purchase finishes at once. A crystal price finishes
			// only inside the NetworkManager success callback, and no failure callback is passed.
			if ( cash > 0 ) {
				PlayerInfo.Instance.AddCash (-cash);
				FinishPurchasing (itemID, 1,targetBuilding);

				Dictionary<string, object> eventProperties = new Dictionary<string, object> { 
					{ "type", "item" }, { "typeid", itemID } 
				};
				Amplitude.Instance.logEvent("spend_gold", eventProperties);
					
			}

			if (crystals > 0) {
				NetworkManager.Instance.SpendCrystals( crystals, () => {
					FinishPurchasing(itemID, 1, targetBuilding);

					Dictionary<string, object> eventProperties = new Dictionary<string, object> { 
						{ "type", "item" }, { "typeid", itemID } 
					};
					Amplitude.Instance.logEvent("spend_crystals", eventProperties);

				}, null);

			}
				
		} else {

			// A cash shortage is reported first; the crystal alert shows only when there was
			// enough cash.
			if( PlayerInfo.Instance.cash < cash ) {
				HUD.Instance.ShowNotEnoughCoinsAlert();
			} else if( PlayerInfo.GetCrystalCount() < crystals ) {
				HUD.Instance.ShowNotEnoughCrystalsAlert();
			}
	
		}
	}

	//this is called after validation of purchase takes place (or crystals are deducted in iap)
	private void FinishPurchasing(int purchaseItemID, int count, Building targetBuilding ) {

		//play confirmation sound
		AudioManager.GetInstance().PlaySound("11_buyingConfirm");


		// Creates a new Item with a fresh UID and 100 passed to Init, then places it in the
		// warehouse (storage_type 1) or toolshed (2). For those two types, targetBuilding must be
		// the building found in BuyItem.
		Dictionary<string, object> itemDef = GameManager.Instance.GetItemDefinition (purchaseItemID);

		GameObject newItemObj = new GameObject ();
		newItemObj.AddComponent<Item> ();
		Item newItem = newItemObj.GetComponent<Item> ();
		newItem.Init (purchaseItemID, 100, GameManager.GenerateUID());

		int storeType = syUtils.GetAsInt(itemDef["storage_type"]);


		bool stored = true;
		if (storeType == 1) {
			WarehouseBuilding warehouse = targetBuilding.GetComponent<WarehouseBuilding> ();
			stored = warehouse.AddItem (newItem);

		} else if (storeType == 2) {		
			ToolsBuilding toolshed = targetBuilding.GetComponent<ToolsBuilding> ();
			stored = toolshed.AddItem (newItem);

		}  
			
		// The game is saved whether or not AddItem accepted the item.
		GameManager.Instance.SaveGame ();

		string name = (storeType == 1) ? "warehouse" : "toolshed";

		string msg = "Thank you! This item is now in your " + name;
		// The storage filled up while a crystal spend was being answered.
		if (!stored) {
			msg = "You don't have enough space in your " + name + " to store this. Build or upgrade a " + name + " to get more space";
		}
		HUD.Instance.DisplayMessage(msg);

		//let the quest manager know too
		QuestManager.Instance.Notify (QuestManager.QuestRequireType.QuestRequirement_BuyItem, purchaseItemID, count);


		// Redraws the list so the bought booster's count is current.
		UpdateBoosterInventory ();
	}

	/// <summary>
	/// Switches the hurry button's Animator on or off, which starts or stops its animation.
	/// </summary>
	public void EnableHurryButtonFlash( bool enable ) {
		if (enable) {
			hurryButtonAnim.enabled = true;
		} else {
			hurryButtonAnim.enabled = false;
		}
	}
}
