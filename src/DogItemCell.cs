/*
 * Fills one list cell for a dog with its icon, type name, gender icon, health bar, sick marker,
 * and a "Knows:" line built from its training level. Highlight plays a sound, shows the highlight
 * image, and tells a FairMenu on the delegate object, when there is one, which cell was chosen.
 * Deselect only hides the highlight image.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;

public class DogItemCell : MonoBehaviour {
    public Image dogIcon;
    public Image statusIcon;
    public Image genderIcon;
    public Image highLight;

    public Text tricksLabel;
    public Text nameLabel;

    public Slider healthBar;

    public Text typeLabel;

    public Dog _dog;
    public Sprite femaleIcon;
    public Sprite maleIcon;

    public GameObject _delegate;

    public void InitWithDog(Dog dog)
    {
        _dog = dog;

        DogTypeDefinition definition = GameManager.Instance.GetDogDefinition(dog.typeID);
        // When there is no definition, the icon and type label keep whatever they showed before.
        if (definition != null)
        {
            // Only the bare file name is kept and looked up under Resources/Textures. For example,
            // "art/collie.png" becomes "Textures/collie".
            string iconFName = Path.GetFileNameWithoutExtension(definition.iconName);
            iconFName = "Textures/" + iconFName;
            dogIcon.sprite = Resources.Load(iconFName, typeof(Sprite)) as Sprite;
            typeLabel.text = definition.name;
        }

        if(dog.gender == SheepGender.Gender_Male){
            genderIcon.sprite = maleIcon;
        }else{
            genderIcon.sprite = femaleIcon;
        }

        float percentage = dog.health / 100.0f;
        healthBar.value = percentage;

        nameLabel.text = dog._name;

        if (dog.isSick == true)
        {
            statusIcon.gameObject.SetActive(true);
        }
        else
        {
            statusIcon.gameObject.SetActive(false);
        }

        String tricksStr = "Knows: ";
        int level = dog.trainingLevel;
        if(level > 0)
        {
            int nTricks = 0;
            // Tricks are the enum values 1 through the training level. Level 2 gives "Knows: "
            // plus trick 1's name, a comma, then trick 2's name, and level 0 leaves just "Knows:
            // ".
            for(int i = 1; i <= level; i++)
            {
                DogTricks trick = (DogTricks)i;
                // The loop stops early if a cast value equals DogTrick_None.
                if(trick == DogTricks.DogTrick_None){
                    break;
                }
                string trickName = Dog.NameForDogTrick(trick);
                if(nTricks == 0)
                {
                    tricksStr = tricksStr + trickName;
                }
                else
                {
                    tricksStr = tricksStr +", "+trickName;
                }
                nTricks++;
            }
        }
        tricksLabel.text = tricksStr;
    }

    public void Highlight(){
        AudioManager.GetInstance().PlayConfirmSound();

        highLight.gameObject.SetActive(true);

        if (_delegate != null)
        {
            FairMenu menu = _delegate.GetComponent<FairMenu>();
            if (menu != null)
            {
                menu.Highlight(this.gameObject);
            }
        }
    }

    public void Deselect()
    {
        highLight.gameObject.SetActive(false);
    }
}
