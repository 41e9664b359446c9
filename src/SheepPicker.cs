/*
 * Lists each flock GameObject that has a Sheep as a SheepPickerCell under scrollView and tracks at
 * most one selected cell. Cells call HighlightSheep or DeselectSheep, and enterButton is
 * interactable only while a cell is selected.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SheepPicker : MonoBehaviour {

    public GameObject scrollView;
    private List<GameObject> itemsList;
	public Button enterButton;
	private SheepPickerCell _selected;
	
	public GameObject sheepCellPrefab;

    void Awake()
    {
        itemsList = new List<GameObject>();
			enterButton.interactable = false;		
	}

    /// <summary>
    /// Disabling the picker destroys its cells, so UpdateTable rebuilds them each time.
    /// </summary>
    void OnDisable()
    {
        Clear();
    }
    
    public void UpdateTable()
    {
        // Guards calls made before Awake has created the list.
        if (null == itemsList)
        {
            itemsList = new List<GameObject>();
        }

        Clear();
        List<GameObject> flock = Game.Instance._flock;
        foreach ( GameObject go in flock)
        {
            Sheep s = go.GetComponent< Sheep >();
            if ( null == s){
                continue;
            }
			GameObject sheepCell = GameObject.Instantiate(sheepCellPrefab);
            sheepCell.transform.SetParent(scrollView.transform);
			sheepCell.transform.localScale = Vector3.one;
			// A zero sizeDelta makes the cell's rect match its anchors inside the scroll content.
			sheepCell.GetComponent< RectTransform > ().sizeDelta = Vector2.zero;
			itemsList.Add(sheepCell);
			sheepCell.GetComponent< SheepPickerCell >().InitWithSheep(s);
			sheepCell.GetComponent< SheepPickerCell >().SetDelegate(this.gameObject);
			
        }
    }
    
    public void Clear()
    {
        for (int i = 0; i < itemsList.Count; i++)
        {
            GameObject.Destroy(itemsList[i]);
        }
        itemsList.Clear();
        // The selected cell is gone with them.
        _selected = null;
        enterButton.interactable = false;
    }
    
		public void HighlightSheep(SheepPickerCell sheepCell){
			
			// Only one cell stays lit: the previous cell is turned off before the new one is
			// stored.
			if ( null != _selected)
			{
				_selected.Deselect();
			}
			_selected = sheepCell;
			
			enterButton.interactable = true;		
		}
	
		public void DeselectSheep(SheepPickerCell sheepCell){
			if ( null != _selected)
			{
				_selected.Deselect();
			}
			_selected = null;
			
			enterButton.interactable = false;		
		}
		
		public Sheep GetSelectedSheep(){
			return _selected.selectedSheep;
		}
}
