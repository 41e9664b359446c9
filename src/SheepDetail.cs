/*
 * Fills the sheep detail panel from one Sheep and handles the panel's buttons. InitWithSheep must
 * run first: it stores the sheep in _sheep, which UseElixir, Grow, UseMedicine, Sell, EditName and
 * UpdateName all act on. It also sets the labels, stat sliders, ribbon, favourite food and wool
 * icons. A sick or dying sheep gets a medicine button in place of the sell button. In tutorial
 * mode the panel may open the name field or animate the elixir button.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SheepDetail : MonoBehaviour {

    public Image genderIcon;
    public Text nameLabel;
    public Text birthLabel;
    public Text typeLabel;
    public Text text1Label;
    public Text text2Label;
    public InputField nameField;

    public Slider healthSlider;
    public Slider hungerSlider;
    public Slider energySlider;
    public Slider moodSlider;

    public Sprite redFillSprite;
    public Sprite greenFillSprite;

    public Image foodIcon;

    public Image ribbonIcon;
    public Sprite femaleSprite;
    public Sprite maleSprite;
    public List<Sprite> ribbonSprites;
    public List<Image> woolIcons;
    public Button sellButton;
    public Button elixirButton;
    public Button medicineButton;
    public Animator elixirButtonAnim;


    public Sheep _sheep;

	static CustomAlert.cancelBlock aul;

    public void InitWithSheep(Sheep sheep)
    {
		_sheep = sheep;    
		SheepTypeDefinition def = GameManager.Instance.GetSheepDefinition(_sheep.typeID);
        string prefix = (_sheep.isBaby) ? "Baby" : "Adult";
        string suffix = def.name;
        typeLabel.text = prefix + " " + suffix;

		nameLabel.text = _sheep._name;
        birthLabel.text = "Born: "+_sheep._birthDate;
        if (_sheep.gender == SheepGender.Gender_Male)
        {
            genderIcon.sprite = maleSprite;

        }
        else
        {
            genderIcon.sprite = femaleSprite;
        }


        // stats
        if ( sheep.contestRanking > 0)
        {
            // Rankings map to sprite indices 0 to 2, and any ranking above 3 uses the third
            // ribbon: ranking 1 gives index 0, ranking 5 gives index 2.
            int idx = Mathf.Clamp(sheep.contestRanking - 1, 0, 2);
            ribbonIcon.gameObject.SetActive(true);
            ribbonIcon.sprite = ribbonSprites[idx];
        }
        else
        {
            ribbonIcon.gameObject.SetActive(false);
        }


		
		// Stats run 0 to 100. Health turns red only below 0.3, while mood and energy also turn red
		// at exactly 0.3.
		float health = sheep.health/ 100.0f; // 0 to 1
        healthSlider.value = health;
        if (health < 0.3f)
        {
            healthSlider.fillRect.GetComponent<Image>().sprite = redFillSprite;
        }
        else
        {
            healthSlider.fillRect.GetComponent<Image>().sprite = greenFillSprite;
        }

        float mood = sheep.mood / 100.0f;
        
        moodSlider.value = mood;
        if (mood <= 0.3f)
        {
            moodSlider.fillRect.GetComponent<Image>().sprite = redFillSprite;
        }
        else
        {
            moodSlider.fillRect.GetComponent<Image>().sprite = greenFillSprite;
        }




        // Hunger rises as the sheep needs food, so its bar turns red when hunger is high: hunger
        // 70 gives 0.7 and a red fill.
        float hunger = sheep.hunger/ 100.0f;
        hungerSlider.value = hunger;
        if (hunger >= 0.7f)
        {
            hungerSlider.fillRect.GetComponent<Image>().sprite = redFillSprite;
        }
        else
        {
            hungerSlider.fillRect.GetComponent<Image>().sprite = greenFillSprite;
        }

        // Energy is the inverse of tireness: tireness 80 gives energy 0.2, which is red.
        float energy = 1.0f - sheep.tireness/ 100.0f;
        energySlider.value = energy;
        if (energy <= 0.3f)
        {
            energySlider.fillRect.GetComponent<Image>().sprite = redFillSprite;
        }
        else
        {
            energySlider.fillRect.GetComponent<Image>().sprite = greenFillSprite;

        }


        int favID = sheep.favFoodTypeID;
        // The favourite food's item definition must carry a textureName. The sprite is loaded from
        // Resources/Textures, and a missing texture leaves the icon with no sprite.
        Dictionary<string, object> item = GameManager.Instance.GetItemDefinition(favID);
        string textureName = item["textureName"].ToString();
        Sprite sprite = Resources.Load("Textures/" + textureName, typeof(Sprite)) as Sprite;      
        foodIcon.sprite = sprite;

        // woolIcons must hold at least five images, and any wooliness above 5 shows all five.
        int woolLvl = sheep.wooliness;
        // Icon i is shown when wooliness is above i: one icon a level, none at 0.
        for(int i=0;i<5;i++)
        {
            if ( woolLvl >i)
            {
                woolIcons[i].gameObject.SetActive(true);
            }
            else
            {
                woolIcons[i].gameObject.SetActive(false);
            }
        }

        /* 
         * if sheepc condition is threatening
         * the button should be hidden
         */
        if ( sheep.isSick || sheep.isDying){
            sellButton.gameObject.SetActive(false);
            medicineButton.gameObject.SetActive(true);
        }else{
            sellButton.gameObject.SetActive(true);
            medicineButton.gameObject.SetActive(false);
        }

        // Elixir
        if ( sheep.isInvincible){
            // An invincible sheep's elixir button is disabled, the same state UseElixir leaves it
            // in.
            elixirButton.interactable = false;
        }else{
            elixirButton.interactable = true;
        }
        

        // The pulse is switched off first, so it plays only when the tutorial step below asks for
        // it.
        elixirButtonAnim.enabled = false;
        // tutorial

        if (QuestManager.Instance.IsTutorialMode())
        {
             if ( QuestManager.Instance.GetTutorialRequireType() == QuestManager.QuestRequireType.QuestRequirement_NameSheep)
             {
                 // name sheep                 
                 EditName();
             }

             if (   QuestManager.Instance.GetTutorialRequireType() == QuestManager.QuestRequireType.QuestRequirement_UseItem
                    && QuestManager.Instance.GetTutorialBuildItemID() == 10)
             {
                 elixirButtonAnim.enabled = true;
             }

        }


    }

    /// <summary>
    /// Game applies the elixir, then the button stops pulsing and is disabled for this sheep.
    /// </summary>
    public void UseElixir()
    {
        Game.Instance.UseElixir(_sheep);
        elixirButtonAnim.enabled = false;
        elixirButton.interactable = false; // can't use it any more
    }

    public void Grow()
    {
        Game.Instance.UseInstaGrow(_sheep);
    }

    public void UseMedicine()
    {
        Game.Instance.UseMedicine(_sheep);
    }

    public void Sell()
    {
    	// The price is read before the sick check and captured by the confirm callback, so the
    	// cash added equals the price shown in the prompt.
    	int value = _sheep.GetValue();
		if ( _sheep.isDying || _sheep.isSick){
			GameManager.ShowCustomMessage("You can't sell a sick sheep", null, null);
			return;
		}

		GameManager.ShowCustomMessage("Are you sure you want to sell this sheep for $"+value.ToString()+"?",
                                      delegate (){
				// On confirm, the sheep is removed from the game before its GameObject is
				// destroyed. One sale and the value earned are reported to the quest manager, and
				// the panel closes.
				Game.Instance.RemoveSheep(_sheep);
                AudioManager.GetInstance().PlaySound("12_sellingConfirm");
				PlayerInfo.Instance.AddCash(value);
                QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_SellItem, 0, 1);
                QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_EarnMoney, 0, value);
                Destroy (_sheep.gameObject);
                HUD.Instance.HideSheepDetailView();

			},delegate ()
                                      {
				// do nothing
			}
		);
    }

    /// <summary>
    /// Copies the typed name onto the sheep and the label, hides the field, reports the naming
    /// quest step, and saves so the name persists.
    /// </summary>
    public void UpdateName()
    {
        _sheep._name = nameField.text;
        nameLabel.text = _sheep._name;
        nameField.gameObject.SetActive(false);

        // handle quest
        QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_NameSheep, 1, 1);
        GameManager.Instance.SaveGame();
    }

    public void EditName()
    {
        // The field is shown and focused before its text is set to the current name, so editing
        // starts from that name.
        nameField.gameObject.SetActive(true);
        nameField.ActivateInputField();
        nameField.text = _sheep._name;
    }
}
