/*
 * Shows a tool building's inventory as a grid of cells and lets the player pick one item to use.
 * Show rebuilds the grid from the building's inventory and its level definitions. Cells raise
 * InventoryItem.OnHighlight, which reaches Highlight only while this menu is enabled. Highlight
 * fills the description and decides whether the Use button appears or flashes. UseButtonTapped
 * fetches the chosen item from the building by uid, hands it to the HUD and closes the menu.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.IO;


public class ToolsMenu : BuildingMenu
{
    public GameObject inventoryItemPrefab = null;
    /// <summary>
    /// The cell last selected. UseButtonTapped reads its itemUID, so a cell must be highlighted
    /// before Use is tapped.
    /// </summary>
    private InventoryItem _highLighted = null;
    public GameObject descriptionPanel = null;
    public Button useButton = null;
    public Text useButtonLabel = null;
    public Text description = null;

    public Animator useButtonAnimator = null;

    /// <summary>
    /// Subscribing on enable and unsubscribing on disable keeps a hidden menu from reacting to
    /// highlight events raised through the static event.
    /// </summary>
    private void OnEnable()
    {
        InventoryItem.OnHighlight += Highlight;
    }

    private void OnDisable()
    {
        InventoryItem.OnHighlight -= Highlight;
    }

    public override void Show (GameEntity building)
    {
        base.Show (building);

        descriptionPanel.gameObject.SetActive (false);
        UpdateTable ();
    }

    /// <summary>
    /// Builds the grid in three runs: one cell per valid item, then empty cells up to the current
    /// level's capacity, then up to three locked cells. The current level reads levels[level - 1],
    /// so level 1 uses the first entry, and the last entry's capacity is taken as the most the
    /// building can reach.
    /// </summary>
    public void UpdateTable ()
    {
        // Delete all previous cells
        if (scrollView != null)
        {
            foreach (Transform child in scrollView.transform)
            {
                // Unity destroys these at the end of the frame, so the old cells are still
                // children while the new ones are added after them.
                Destroy (child.gameObject);
            }
        }

        // Add the cells to display the inventory
        ToolsBuilding building = _building.GetComponent<ToolsBuilding> ();
        List<Item> items = building.GetInventory ();

        Dictionary<string, object> toolShedDefinition = GameManager.Instance.GetBuildingDefinition (building.typeID);
        List<object> levels = (List<object>)toolShedDefinition ["levels"];
        Dictionary<string, object> level = (Dictionary<string, object>)levels [building.level - 1];
        // Pull the capacity value out of the building definition.
        int capacity = syUtils.GetAsInt(level ["capacity"]); 

        // Determine how many view boxes we can show.
        Dictionary<string, object> lastLevel = (Dictionary<string, object>)levels [levels.Count - 1];
        int max_slot_count = syUtils.GetAsInt(lastLevel ["capacity"]);

        // Loop through the actual filled view boxed from the back-end.
        for (int i = 0; i < items.Count; i++)
        {
            Item item = items [i];
            // Items with a type ID outside 1 to 10000, or a category at or past Category_MAX, get
            // no cell but still count in items.Count for the empty-cell total below.
            if ((item.typeID < 1) || (item.typeID > 10000) || (item.category >= Item.ItemCategory.Category_MAX))
            {
                continue;
            }
            GameObject go = Instantiate (inventoryItemPrefab);
            go.transform.SetParent (scrollView.transform);
            go.transform.localScale = Vector3.one;
            go.GetComponent<RectTransform> ().sizeDelta = Vector2.zero;
            Dictionary<string, object> def = GameManager.Instance.GetItemDefinition (item.typeID);
            InventoryItem invItem = go.GetComponent<InventoryItem> ();
            invItem.itemTypeID = item.typeID;
            invItem.itemUID = item.uid;
            invItem.valueLabel.gameObject.SetActive(true);
            invItem.icon.gameObject.SetActive(true);
            invItem.lockView.gameObject.SetActive(false);

            // Only the file name of iconName is kept, without its extension, and loaded from a
            // Textures folder under Resources; for example "ui/hammer.png" becomes
            // "Textures/hammer".
            String itemIconImagePath = "Textures/" + Path.GetFileNameWithoutExtension(def["iconName"].ToString());
            Sprite itemIconImage = Resources.Load(itemIconImagePath, typeof(Sprite)) as Sprite;
            invItem.icon.sprite = itemIconImage;

            invItem.valueLabel.text = item.value.ToString () + " uses";

            // Highlight important item if it's corresponding quest get required. 
            QuestManager questMgr = QuestManager.Instance;
            // In the tutorial, the cell for the item that the current sell or use step asks for
            // flashes, as does the item with type ID 2 during the water-grass step.
            if (questMgr.IsTutorialMode()) {
                if ((questMgr.GetTutorialRequireType() == QuestManager.QuestRequireType.QuestRequirement_SellItem) ||
                    (questMgr.GetTutorialRequireType() == QuestManager.QuestRequireType.QuestRequirement_UseItem)) {
                    if (item.typeID == questMgr.GetTutorialBuildItemID()) {
                        invItem.EnableFlashing(true);
                    }
                }
                if (questMgr.GetTutorialRequireType() == QuestManager.QuestRequireType.QuestRequirement_WaterGrass && 
                    item.typeID == 2) {
                    invItem.EnableFlashing(true);
                }
            }
        }

        // Example: capacity 8 with 5 items gives 3 empty cells. If items outnumber capacity the
        // result is negative and the loop adds none.
        int num_empty_boxes = capacity - items.Count;

        // Now loop through the remaining number of boxes that have no items.
        for (int i = 0; i < num_empty_boxes; i++)
        {
            GameObject go = Instantiate(inventoryItemPrefab);
            go.transform.SetParent(scrollView.transform);
            go.transform.localScale = Vector3.one;
            go.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
            InventoryItem invItem = go.GetComponent<InventoryItem>();
            invItem.icon.gameObject.SetActive(false);
            invItem.valueLabel.gameObject.SetActive(false);
            invItem.lockView.gameObject.SetActive(false);
        }

        // Determine the number of locked boxes we need (upgradable).
        int max_locked_boxes = Mathf.Min(3, max_slot_count - capacity);

        // Loop through the max.
        for (int i = 0; i < max_locked_boxes; i++)
        {
            // With capacity 6 and a last-level capacity of 12, Mathf.Min gives 3 locked cells;
            // with capacity 11 it gives 1, and at the top level 0.
            GameObject go = Instantiate(inventoryItemPrefab);
            go.transform.SetParent(scrollView.transform);
            go.transform.localScale = Vector3.one;
            go.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
            InventoryItem invItem = go.GetComponent<InventoryItem>();
            invItem.icon.gameObject.SetActive(false);
            invItem.valueLabel.gameObject.SetActive(false);
            invItem.lockView.SetActive(true);
        }
    }

    /// <summary>
    /// The previous cell is deselected only when a different one is chosen. Flashing is always
    /// switched off first and turned on again only if the new item qualifies.
    /// </summary>
    public void Highlight (InventoryItem item)
    {
        AudioManager.GetInstance ().PlayConfirmSound ();

        if (_highLighted != null && _highLighted != item)
        {
            _highLighted.Deselect ();
        }
        UseButtonFlashEnable (false);
        _highLighted = item;

        // Check if item is not empty.
        if (_highLighted.itemTypeID != 0)
        {
            // A non-zero itemTypeID marks a cell holding an item, so the upgrade panel is swapped
            // for the description and the Use button is shown.
            upgradePanel.gameObject.SetActive (false);
            descriptionPanel.gameObject.SetActive (true);
            useButton.gameObject.SetActive (true);

            Dictionary<string, object> def = GameManager.Instance.GetItemDefinition (_highLighted.itemTypeID);
            description.text = def ["name"] + " - " + def ["description"];
            useButtonLabel.text = "Use";

            // Highlight use button for userful items.
            QuestManager questMgr = QuestManager.Instance;
            // These are the same tutorial rules UpdateTable uses for cell flashing, so the Use
            // button flashes for exactly those items.
            if (questMgr.IsTutorialMode()) {
                if ((questMgr.GetTutorialRequireType() == QuestManager.QuestRequireType.QuestRequirement_SellItem) ||
                    (questMgr.GetTutorialRequireType() == QuestManager.QuestRequireType.QuestRequirement_UseItem)) {
                    if (questMgr.GetTutorialBuildItemID() == item.itemTypeID) {
                        UseButtonFlashEnable(true);
                    }
                }
                if (questMgr.GetTutorialRequireType() == QuestManager.QuestRequireType.QuestRequirement_WaterGrass && 
                    item.itemTypeID == 2) {
                    UseButtonFlashEnable(true);
                }
            }
        }
        else
        {
            // An itemTypeID of 0 shows Empty and hides the Use button, so Use cannot be tapped for
            // a cell with no item.
            description.text = "Empty";
            upgradePanel.gameObject.SetActive (false);
            descriptionPanel.gameObject.SetActive (true);
            useButton.gameObject.SetActive (false);
        }
    }

    /// <summary>
    /// Blocks demolition while the building holds any items and shows a message instead of calling
    /// the base bulldoze.
    /// </summary>
    public override void BulldozeBuilding ()
    {
        ToolsBuilding building = _building.GetComponent<ToolsBuilding> ();
        List<Item> items = building.GetInventory ();
        if (items.Count > 0)
        {
            GameManager.ShowCustomMessage ("Can't bulldoze building while there are items inside.");
            return;
        }
        base.BulldozeBuilding ();
    }

    public void UseButtonTapped ()
    {
        ToolsBuilding building = _building.GetComponent<ToolsBuilding> ();
        Item item = building.GetItem (_highLighted.itemUID);
        HUD.Instance.UseItem (item);
        Dismiss ();
    }

    /// <summary>
    /// Flashing is driven by the Animator alone. Turning it off also sets the button image color,
    /// so the button does not keep the last animated tint.
    /// </summary>
    public void UseButtonFlashEnable(bool enable) {
        if (enable) {
            useButtonAnimator.enabled = true;
        }
        else {
            useButtonAnimator.enabled = false;
            useButton.GetComponent<Image>().color = new Color(255f, 255f, 255f, 255f);
        }
    }
}
