/*
 * Lists what the player can build or buy under the selected tab. TabPressed marks the tab through
 * its animator and, when the tab name changes, calls UpdateTable. UpdateTable destroys the old
 * cells and creates one ItemCell per active definition that matches the tab. The supplies, food,
 * boosters and dogs tabs read item definitions filtered by ItemCategory. Every other tab reads
 * building definitions, filtered by category and by a "sorttype" that is compared with
 * BuildCategory. Each cell gets this menu as its delegate, HighLight shows the chosen cell's text,
 * and the "isHidden" animator bool shows or hides the menu.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class BuildMenu : MonoBehaviour
{
    public Text description;
    public GameObject scrollView;
    public GameObject itemCellPrefab;

    /// <summary>
    /// Cells currently under scrollView. The list is created in Start, so UpdateTable needs Start
    /// to have run first.
    /// </summary>
    private List<GameObject> itemsList;
    /// <summary>
    /// The cell whose text is shown in description. It is deselected when a different cell is
    /// highlighted.
    /// </summary>
    private GameObject _highlighted;
    private GameObject _selectedTab;

    public List<GameObject> tabsList;

    /// <summary>
    /// Tab name currently listed, which also picks item or building definitions. Because it starts
    /// as "buildings", a first TabPressed("buildings") does not rebuild the table by itself.
    /// </summary>
    private string _viewingCategory = "buildings";

    public static bool SF_DEBUG_UNLOCK_ALL = false;

    /// <summary>
    /// These values are compared with a building definition's "sorttype" field. For example, a
    /// definition with sorttype 1 is listed under the "trees" tab.
    /// </summary>
    private enum BuildCategory
    {
        BuildType_Building = 0,
        BuildType_Trees = 1,
        BuildType_Bushes = 2,
        BuildType_Fences = 3,
        BuildType_Misc = 4,
        BuildType_Special = 5,
        BuildType_Food = 6,
        BuildType_Supplies = 7,
        BuildType_Boosters = 8,
        BuildType_Dogs = 9,
    }

    /// <summary>
    /// These values are compared with the "category" field of both item and building definitions.
    /// </summary>
    public enum ItemCategory
    {
        Category_Building = 0,
        Category_Decoration = 1,
        Category_Food = 2,
        Category_TownBuildings = 3,
        Category_Resource = 4,
        Category_Supplies = 5,
        Category_Crafts = 6,
        Category_Materials = 7,
        Category_Boosters = 8,
        Category_Dogs = 9,
        Category_MAX = 10,
    }

    void Start()
    {
        itemsList = new List<GameObject>();
    }

    /// <summary>
    /// Tab names map in order to tabsList indexes 0 to 9, so tabsList needs ten entries. An unknown
    /// name animates no tab but still becomes the viewing category and rebuilds the table.
    /// </summary>
    public void TabPressed(string type)
    {
        switch (type)
        {
            case "buildings":
                animateTab(tabsList[0]);
                break;
            case "trees":
                animateTab(tabsList[1]);
                break;
            case "bushes":
                animateTab(tabsList[2]);
                break;
            case "fences":
                animateTab(tabsList[3]);
                break;
            case "misc":
                animateTab(tabsList[4]);
                break;
            case "special":
                animateTab(tabsList[5]);
                break;
            case "food":
                animateTab(tabsList[6]);
                break;
            case "supplies":
                animateTab(tabsList[7]);
                break;
            case "boosters":
                animateTab(tabsList[8]);
                break;
            case "dogs":
                animateTab(tabsList[9]);
                break;
        }

        string category = type;
        // The table is rebuilt only on a change, so pressing the current tab again keeps the
        // existing cells.
        if (category != _viewingCategory)
        {
            _viewingCategory = category;
            UpdateTable();
        }
    }

    /// <summary>
    /// The animator is enabled before the bool is set, so the hide transition plays even if the
    /// animator had been switched off.
    /// </summary>
    public void Dismiss()
    {
        this.gameObject.GetComponent<Animator>().enabled = true;
        this.gameObject.GetComponent<Animator>().SetBool("isHidden", true);
    }

    public void Show(string tabToShow)
    {
        // TabPressed rebuilds only when the tab changes. This explicit call makes reopening the
        // menu on the same tab rebuild the cells as well.
        TabPressed(tabToShow);
        UpdateTable();
        this.gameObject.GetComponent<Animator>().enabled = true;
        this.gameObject.GetComponent<Animator>().SetBool("isHidden", false);
    }

    /// <summary>
    /// These four tab names list item definitions; all other names list building definitions.
    /// </summary>
    private bool IsItemCategory()
    {
        return _viewingCategory == "supplies" || _viewingCategory == "food" || _viewingCategory == "boosters" || _viewingCategory == "dogs";
    }

    public void HighLight(GameObject item)
    {
        // Only a different previous cell is deselected, so highlighting the same cell again leaves
        // it selected.
        if (_highlighted != null && _highlighted != item)
            _highlighted.GetComponent<ItemCell>().Deselect();

        _highlighted = item;
        ItemCell cell = item.GetComponent<ItemCell>();

        // Items and buildings keep their definitions in different tables
        Dictionary<string, object> def = IsItemCategory()
            ? GameManager.Instance.GetItemDefinition(cell.itemID)
            : GameManager.Instance.GetBuildingDefinition(cell.itemID);

        // An empty description falls back to the definition's name. A null definition leaves the
        // previous text on screen.
        if (def != null)
        {
            string text = def["description"].ToString();
            if (text.Length == 0)
                text = def["name"].ToString();
            description.text = text;
        }
    }

    /// <summary>
    /// The old tab's "isSelected" is cleared before the new tab's is set. Passing null only clears
    /// the old tab and leaves _selectedTab null.
    /// </summary>
    public void animateTab(GameObject tab)
    {
        if (tab != _selectedTab)
        {
            if (_selectedTab)
                _selectedTab.GetComponent<Animator>().SetBool("isSelected", false);
            _selectedTab = tab;
        }

        if (tab != null)
        {
            tab.GetComponent<Animator>().SetBool("isSelected", true);
            _selectedTab = tab;
        }
    }

    private void AddCell(Dictionary<string, object> def, bool isItem)
    {
        // SetParent keeps the world position by default, which can change the cell's scale. Scale
        // is reset to one and sizeDelta to zero so the cell is sized under the scroll view.
        GameObject cell = Instantiate(itemCellPrefab);
        cell.transform.SetParent(scrollView.transform);
        cell.transform.localScale = Vector3.one;
        cell.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
        itemsList.Add(cell);

        if (isItem)
            cell.GetComponent<ItemCell>().InitWithItemDef(def);
        else
            cell.GetComponent<ItemCell>().InitWithBuildingDef(def);

        // Hands the cell this menu's object so the cell can call back into the menu.
        cell.GetComponent<ItemCell>().SetDelegate(this.gameObject);
    }

    public void UpdateTable()
    {
        // Remove the old cells
        for (int i = 0; i < itemsList.Count; i++)
            Destroy(itemsList[i].gameObject);
        // The list is cleared after destroying, so no destroyed cells stay referenced.
        itemsList.Clear();

        if (IsItemCategory())
        {
            List<object> itemDefs = GameManager.Instance.GetItemDefinitions();
            for (int i = 0; i < itemDefs.Count; i++)
            {
                Dictionary<string, object> itemDef = (Dictionary<string, object>)itemDefs[i];
                int category = syUtils.GetAsInt(itemDef["category"]);
                bool active = syUtils.GetAsInt(itemDef["active"]) == 1;

                // The Building default is never used here, because IsItemCategory limits this
                // branch to the four tabs in the switch.
                int wantedCategory = (int)ItemCategory.Category_Building;
                switch (_viewingCategory)
                {
                    case "food":
                        wantedCategory = (int)ItemCategory.Category_Food;
                        break;
                    case "supplies":
                        wantedCategory = (int)ItemCategory.Category_Supplies;
                        break;
                    case "boosters":
                        wantedCategory = (int)ItemCategory.Category_Boosters;
                        break;
                    case "dogs":
                        wantedCategory = (int)ItemCategory.Category_Dogs;
                        break;
                }

                // Items must match the tab's category and have "active" equal to 1. For example,
                // the food tab keeps definitions with category 2 and active 1.
                if (wantedCategory == category && active)
                    AddCell(itemDef, true);
            }
        }
        else
        {
            List<object> buildingDefs = GameManager.Instance.GetBuildingDefinitions();
            for (int i = 0; i < buildingDefs.Count; i++)
            {
                Dictionary<string, object> buildingDef = (Dictionary<string, object>)buildingDefs[i];
                int category = syUtils.GetAsInt(buildingDef["category"]);
                // Only Building (0) and Decoration (1) definitions are placed from this menu;
                // every other category is skipped.
                if (category != (int)ItemCategory.Category_Building && category != (int)ItemCategory.Category_Decoration)
                    continue;

                object value;
                int sortType = 0;
                // A definition without "sorttype" counts as 0, so it appears under the "buildings"
                // tab.
                if (buildingDef.TryGetValue("sorttype", out value))
                    sortType = syUtils.GetAsInt(value);

                bool active = true;
                // A missing "inactive" key means the definition is active.
                if (buildingDef.TryGetValue("inactive", out value))
                    active = !syUtils.GetAsBool(value);

                // For example, "fences" maps to 3, so only active definitions with sorttype 3 get
                // a cell.
                if (GetBuildCategoryByName(_viewingCategory) != sortType || !active)
                    continue;

                AddCell(buildingDef, false);
            }
        }
    }

    /// <summary>
    /// Returns the BuildCategory value for a tab name. Any other name, including "dogs", logs an
    /// error and returns -1, which matches no sorttype.
    /// </summary>
    public int GetBuildCategoryByName(string name)
    {
        switch (name)
        {
            case "buildings":
                return (int)BuildCategory.BuildType_Building;
            case "trees":
                return (int)BuildCategory.BuildType_Trees;
            case "bushes":
                return (int)BuildCategory.BuildType_Bushes;
            case "fences":
                return (int)BuildCategory.BuildType_Fences;
            case "misc":
                return (int)BuildCategory.BuildType_Misc;
            case "special":
                return (int)BuildCategory.BuildType_Special;
            case "food":
                return (int)BuildCategory.BuildType_Food;
            case "supplies":
                return (int)BuildCategory.BuildType_Supplies;
            case "boosters":
                return (int)BuildCategory.BuildType_Boosters;
        }

        Debug.Log("ERROR - category name not found");
        return -1;
    }
}
