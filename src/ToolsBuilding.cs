/*
 * Holds a building's item inventory as a list of Item components, each living on its own
 * GameObject. Either Init overload creates the empty list, and the dictionary overload also
 * rebuilds items from saved data. Encode writes the items back out. AddItem enforces the per-level
 * capacity read from the game's building definitions. Items are looked up and removed by uid, and
 * OnDestroy destroys the GameObjects of items still in the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class ToolsBuilding : Building
{
    /// <summary>
    /// Created by Init, so every other member needs Init to have run first.
    /// </summary>
    private List<Item> _inventory;

    public ToolsBuilding() { }

    public override void Init(int unitTypeID, GameEntity.BuildStatus status, BuildRotation rotation, int level)
    {
        base.Init(unitTypeID, status, rotation, level);

        if (null == _inventory)
            _inventory = new List<Item>();
    }

    /// <summary>
    /// dict must contain an "inventory" key. Its value may be a typed list of dictionaries or a
    /// plain object list, and the two branches below handle each shape.
    /// </summary>
    public override void Init(Dictionary<string, object> dict)
    {
        base.Init(dict);

        if (null == _inventory)
            _inventory = new List<Item>();

        if (typeof(List<Dictionary<string, object>>) == dict["inventory"].GetType())
        {
            List<Dictionary<string, object>> itemDictList = (List<Dictionary<string, object>>)dict["inventory"];
            if (null != itemDictList)
            {
                foreach (Dictionary<string, object> itemDict in itemDictList)
                {
                    GameObject itemGO = new GameObject();
                    itemGO.AddComponent<Item>();
                    Item itemComponent = itemGO.GetComponent<Item>();
                    itemComponent.Init(itemDict);

                    // Entries with a typeID of zero or less are dropped with their GameObject.
                    if (itemComponent.typeID > 0)
                    {
                        // Give it a UID if it doesn't already have one
                        if (itemComponent.uid == 0)
                            itemComponent.uid = GameManager.GenerateUID();

                        _inventory.Add(itemComponent);
                    }
                    else
                    {
                        Destroy(itemGO);
                    }
                }
            }
        }
        else
        {
            // Here each element is cast to a dictionary as it is enumerated, so any non-dictionary
            // entry throws.
            List<object> itemDictList = (List<object>)dict["inventory"];
            if (null != itemDictList)
            {
                foreach (Dictionary<string, object> itemDict in itemDictList)
                {
                    GameObject itemGO = new GameObject();
                    itemGO.AddComponent<Item>();
                    Item itemComponent = itemGO.GetComponent<Item>();
                    itemComponent.Init(itemDict);

                    if (itemComponent.typeID > 0)
                    {
                        // Give it a UID if it doesn't already have one
                        if (itemComponent.uid == 0)
                            itemComponent.uid = GameManager.GenerateUID();

                        _inventory.Add(itemComponent);
                    }
                    else
                    {
                        Destroy(itemGO);
                    }
                }
            }
        }
    }

    public List<Item> GetInventory() {
        return _inventory;
    }

    /// <summary>
    /// Only items with typeID from 1 to 9999 and a category below Category_MAX are written; other
    /// entries, including nulls, are left out of the saved list.
    /// </summary>
    public override Dictionary<string, object> Encode()
    {
        Dictionary<string, object> dict = base.Encode();

        List<Dictionary<string, object>> itemsList = new List<Dictionary<string, object>>();
        foreach (Item item in _inventory)
        {
            if (null != item && item.typeID > 0 && item.typeID < 10000 && (int)item.category < (int)ItemCategory.Category_MAX)
            {
                Dictionary<string, object> itemDict = item.Encode();
                itemsList.Add(itemDict);
            }
        }

        dict.Add("inventory", itemsList);

        return dict;
    }

    void OnDestroy()
    {
        // Only items still in the list are destroyed; items taken out through RemoveItem are not.
        foreach (Item item in _inventory)
        {
            if (null != item)
                Destroy(item.gameObject);
        }
    }

    public override bool HasCapacity() {
        Dictionary<string, object> buildingDict = GameManager.Instance.GetBuildingDefinition(typeID);

        List<object> levels = (List<object>)buildingDict["levels"];
        // Levels are 1-based, so level 1 reads the first entry of the definition's "levels" list.
        Dictionary<string, object> data = (Dictionary<string, object>)levels[level - 1];

        int totalCapacity = syUtils.GetAsInt(data["capacity"]);

        // Count is compared strictly, so with a capacity of 5 a fifth item can still be added but
        // not a sixth.
        if (_inventory.Count < totalCapacity) {
            return true;
        }

        return false;
    }

    public bool AddItem(Item item)
    {
        if (!HasCapacity())
            return false;

        // The building's uid is recorded as the item's owner before it joins the list.
        item.owner = uid;
        _inventory.Add(item);

        return true;
    }

    public bool RemoveItem(Item item)
    {
        // Matches by uid and removes only the first match. The item's GameObject and owner are
        // left unchanged.
        for (int itemIndex = 0; itemIndex < _inventory.Count; itemIndex++)
        {
            if (null != _inventory[itemIndex])
            {
                Item storedItem = _inventory[itemIndex];
                if (storedItem.uid == item.uid)
                {
                    _inventory.RemoveAt(itemIndex);
                    return true;
                }
            }
        }

        return false;
    }

    public bool RemoveItem(ulong itemUID)
    {
        for (int itemIndex = 0; itemIndex < _inventory.Count; itemIndex++)
        {
            if (null != _inventory[itemIndex])
            {
                Item storedItem = _inventory[itemIndex];
                if (storedItem.uid == itemUID)
                {
                    _inventory.RemoveAt(itemIndex);
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the first item with a matching uid, or null if none matches.
    /// </summary>
    public Item GetItem(ulong itemUID) {
        for (int itemIndex = 0; itemIndex < _inventory.Count; itemIndex++) {
            if (null != _inventory[itemIndex]) {
                Item storedItem = _inventory[itemIndex];
                if (storedItem.uid == itemUID) {
                    return storedItem;
                }
            }
        }

        return null;
    }
}
