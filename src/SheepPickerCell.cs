/*
 * Draws one sheep's row in the picker: name, gender, sick and ribbon icons, health, mood and
 * energy sliders, and wool icons. A tap calls Highlight, which toggles the highlight and reports
 * to the SheepPicker on the GameObject given to SetDelegate. The picker calls Deselect to turn the
 * highlight off without a report back.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SheepPickerCell : MonoBehaviour {

    public Text nameLabel;
    public Image sheepIcon;
    public Image genderIcon;
    public Image sickIcon;
    public Image ribbonIcon;
    
    public Sprite femaleIcon;
    public Sprite maleIcon;
    public GameObject highlight;
    public Sheep selectedSheep;
    
    public Text attributesLabel;

    public Slider healthSlider;
    public Slider moodSlider;
    public Slider energySlider;

    public List<Image> woolLevels;



    public Sprite redFillSprite;
    public Sprite greenFillSprite;

    public List<Sprite> ribbonIcons;


    /// <summary>
    /// The picker's GameObject. It must be set before Highlight runs.
    /// </summary>
    private GameObject _delegate;



    public void InitWithSheep( Sheep sheep){
        selectedSheep = sheep;
        nameLabel.text = sheep._name;
        highlight.SetActive(false);
        
        // A gender other than male or female leaves the prefab's sprite in place.
        if ( sheep.gender == SheepGender.Gender_Male){
			genderIcon.sprite = maleIcon;
		}
		
		if ( sheep.gender == SheepGender.Gender_Female){
			genderIcon.sprite = femaleIcon;
		}

		if ( sheep.isSick ){
            sickIcon.gameObject.SetActive(true);
		}else{
            sickIcon.gameObject.SetActive(false);		
		}

        // ribbon
        int ranking  = sheep.contestRanking;
        // The ribbon shows only for rankings 1 to 3, indexed from 0: ranking 2 uses
        // ribbonIcons[1].
        ribbonIcon.gameObject.SetActive(false);
        if ( ranking > 0 && ranking <= 3){
            ribbonIcon.gameObject.SetActive(true);
            ribbonIcon.sprite = ribbonIcons[ranking - 1];
        }

        // stats
        
        float health = sheep.health/ 100.0f; // 0 to 1
        healthSlider.value = health;
        // Thresholds match the detail panel: health is red below 0.3, and mood and energy are red
        // at 0.3 or less.
        if ( health < 0.3f)
        {
            healthSlider.fillRect.GetComponent<Image>().sprite = redFillSprite;
        }
        else
        {
            healthSlider.fillRect.GetComponent<Image>().sprite = greenFillSprite;
        }

        float mood = sheep.mood / 100.0f;
        moodSlider.value = mood;
        if ( mood <= 0.3f)
        {
            moodSlider.fillRect.GetComponent<Image>().sprite = redFillSprite;
        }
        else
        {
            moodSlider.fillRect.GetComponent<Image>().sprite = greenFillSprite;
        }

        // Energy inverts tireness: tireness 75 gives 0.25, which is shown red.
        float energy = 1.0f - sheep.tireness / 100.0f;
        energySlider.value = energy;
        if (energy <= 0.3f)
        {
            energySlider.fillRect.GetComponent<Image>().sprite = redFillSprite;
        }
        else
        {
            energySlider.fillRect.GetComponent<Image>().sprite = greenFillSprite;

        }
        
        // woolLevels must hold at least five images.
        int woolLvl = sheep.wooliness;
        // Icon i is shown when wooliness is above i: one icon a level, none at 0.
        for(int i=0;i<5;i++)
        {
            if ( woolLvl >i)
            {
                woolLevels[i].gameObject.SetActive(true);
            }
            else
            {
                woolLevels[i].gameObject.SetActive(false);
            }
        }
    }

        public void SetDelegate(GameObject obj){
			_delegate = obj;
		}

		public void Highlight(){
			// A second tap on a lit cell clears the picker's selection; otherwise the cell lights
			// up and becomes the selection.
			if ( highlight.active){
				highlight.SetActive(false);

				_delegate.GetComponent< SheepPicker >().DeselectSheep(this);
			}else{
				highlight.SetActive(true);
				_delegate.GetComponent< SheepPicker >().HighlightSheep(this);
			
			}
			
		}
	public void Deselect(){
		highlight.SetActive(false);
	}
}
