/*
 * Shows and edits one dog in a detail panel. InitWithDog fills the labels, gender icon, health and
 * hunger sliders, and enables trick and medicine buttons from the dog's state. HandleButtonTap
 * dispatches a string key to the dog, to Game or to Sell, then hides the panel through HUD.
 * Selling goes through a confirmation message whose callback removes the dog, credits cash,
 * notifies quests and destroys the dog object. Renaming takes two calls: EditName opens the input
 * field and UpdateName commits the text and saves the game.
 */
using UnityEngine;
using UnityEngine.UI;

public class DogDetail : MonoBehaviour {
    public Image genderIcon;
    public Text nameLabel;
    public InputField nameField;
    public Text birthLabel;
    public Text typeLabel;
    public Text textLabel;
    public Slider healthSlider;
    public Slider hungerSlider;
    public Sprite redFillSprite;
    public Sprite greenFillSprite;
    
    public Button sitButton;
    public Button sheepButton;
    public Button wolfButton;
    public Button sellButton;
    public Button feedButton;
    public Button medicineButton;
    
    public Sprite femaleSprite;
    public Sprite maleSprite;
    public Dog dog;

    public void InitWithDog(Dog _dog)
    {
        dog = _dog;
        
        DogTypeDefinition definition = GameManager.Instance.GetDogDefinition(dog.typeID);

        string baby = dog.isBaby ? "Baby" : "Adult";
        string typeName = definition.name;
        typeLabel.text = baby + " " + typeName;

        nameLabel.text = dog._name;
        birthLabel.text = "Born: "+dog._birthDate;
        
        if (dog.gender == SheepGender.Gender_Male)
        {
            genderIcon.sprite = maleSprite;
        }
        else
        {
            genderIcon.sprite = femaleSprite;
        }

        // Health is read on a 0 to 100 scale. For example, health 25 gives 0.25, which is below
        // 0.3, so the fill turns red.
        float percentage = dog.health / 100.0f;
        healthSlider.value = percentage;
        if (percentage < 0.3f)
        {
            healthSlider.fillRect.GetComponent<Image>().sprite = redFillSprite;
        }
        else
        {
            healthSlider.fillRect.GetComponent<Image>().sprite = greenFillSprite;
        }

        // Here a high value is the bad case. Hunger 70 gives 0.7, which turns the bar red, while
        // 69 stays green.
        percentage = dog.hunger / 100.0f;
        hungerSlider.value = percentage;
        if (percentage >= 0.7f)
        {
            hungerSlider.fillRect.GetComponent<Image>().sprite = redFillSprite;
        }
        else
        {
            hungerSlider.fillRect.GetComponent<Image>().sprite = greenFillSprite;
        }

        //set buttons
        sitButton.interactable = false;
        // All three trick buttons are reset before being enabled, so a panel reused from a
        // better-trained dog does not keep extra buttons active.
        sheepButton.interactable = false;
        wolfButton.interactable = false;
        // The levels are cumulative. For example, level 2 enables sit and sheep but not wolf.
        if (dog.trainingLevel >= 1)
        {
            sitButton.interactable = true;
        }
        if (dog.trainingLevel >= 2)
        {
            sheepButton.interactable = true;
        }
        if (dog.trainingLevel >= 3)
        {
            wolfButton.interactable = true;
        }
        if (dog.isSick == true)
        {
            medicineButton.interactable = true;
        }else{
            medicineButton.interactable = false;
        }
    }

    /// <summary>
    /// An unmatched key runs no action, but it still reaches the hide call at the end.
    /// </summary>
    public void HandleButtonTap(string button)
    {
        if (button == "sell")
        {
            Sell();
        }
        else if(button == "cure")
        {
            dog.Cure();
        }
        else if(button == "feed")
        {
            Game.Instance.FeedDog(dog);
        }
        else if(button == "sit")
        {
            dog.Sit();
        }
        else if(button == "sheep")
        {
            dog.FindLostSheep();
        }
        else if(button == "wolf")
        {
            dog.ChaseWolf();
        }
        // This also runs after "sell", right after Sell has shown its dialog and before the player
        // answers it.
        HUD.Instance.HideDogDetailView();
    }

    public void Sell()
    {
        // The value is computed once and captured by the confirm lambda, so the price shown equals
        // the cash credited.
        int value = dog.GetValue();
        if (dog.isSick)
        {
            GameManager.ShowCustomMessage("You can't sell a sick dog", null, null);
        }
        else
        {
            GameManager.ShowCustomMessage("Are you sure you want to sell this dog for $"+value.ToString()+"?", () => {
                Game.Instance.RemoveDog(dog);
                AudioManager.GetInstance().PlaySound("12_sellingConfirm");
                PlayerInfo.Instance.AddCash(value);
                QuestManager.Instance.Notify(QuestManager.QuestRequireType.QuestRequirement_EarnMoney, 0, value);
                // The object is destroyed only after every step that still uses the dog has run.
                Destroy(dog.gameObject);
                HUD.Instance.HideDogDetailView();
            }, () => {});
        }
    }

    public void UpdateName()
    {
        dog._name = nameField.text;
        nameLabel.text = dog._name;
        nameField.gameObject.SetActive(false);
        GameManager.Instance.SaveGame();
    }

    public void EditName()
    {
        this.nameField.gameObject.SetActive(true);
        // The field is prefilled with the current name, so UpdateName keeps it unchanged if the
        // player edits nothing.
        this.nameField.text = dog._name;
    }
}
